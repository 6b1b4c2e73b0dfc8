/*
 * Each scheduled action is posted to the main thread, at once or after a Task.Delay, and the
 * returned disposable both cancels a pending run and disposes what the action returned.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CalvaVio
{
	/// <summary>
	/// Rx scheduler that runs its work on Xamarin.Forms' main thread.
	/// </summary>
	public class MainThreadScheduler : LocalScheduler
	{
		public static readonly MainThreadScheduler Default = new MainThreadScheduler();

		public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
		{
			var work = new SingleAssignmentDisposable();
			var cancel = new BooleanDisposable();
			Action run = () => Device.BeginInvokeOnMainThread(() =>
			{
				if (!cancel.IsDisposed)
				{
					work.Disposable = action(this, state);
				}
			});

			// Normalize turns a negative due time into zero.
			var due = Scheduler.Normalize(dueTime);
			if (due == TimeSpan.Zero)
			{
				run();
			}
			else
			{
				Task.Delay(due).ContinueWith(task => run());
			}
			return new CompositeDisposable(cancel, work);
		}
	}
}
