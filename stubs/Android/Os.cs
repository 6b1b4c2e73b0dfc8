// Stand-in for Android.OS: a message loop that really queues and delays messages on its thread,
// binders, bundles and the power manager's wake lock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;

namespace Android.OS
{
	/// <summary>
	/// Handlers put messages on their looper's queue, ordered by a scaled due time with a sequence
	/// number for ties. Loop takes them on its thread, waiting for the head's due time, until Quit.
	/// Bundle and WakeLock keep their values in memory.
	/// </summary>
	public class Message
	{
		public int What;
		public object Obj;
		internal Handler Target;
		internal Action Callback;
		internal long When;
	}

	/// <summary>
	/// Runs the messages of one thread in the order of their due times.
	/// </summary>
	public class Looper
	{
		[ThreadStatic]
		private static Looper current;

		private readonly List<Message> queue = new List<Message>();
		private long sequence;
		private bool quitting;

		public static Looper MainLooper { get; private set; }

		/// <summary>
		/// A second Prepare on one thread replaces its looper here; Android throws, allowing one
		/// looper per thread.
		/// </summary>
		public static void Prepare()
		{
			current = new Looper();
		}

		public static void PrepareMainLooper()
		{
			Prepare();
			MainLooper = current;
		}

		public static Looper MyLooper()
		{
			return current;
		}

		public static void Loop()
		{
			var looper = current;
			Message message;
			while ((message = looper.next()) != null)
			{
				try
				{
					if (message.Callback != null)
					{
						message.Callback();
					}
					else
					{
						message.Target.HandleMessage(message);
					}
				}
				catch (Exception e)
				{
					// Android lets such an exception end the thread; here it is recorded through
					// Host.Fail and the loop goes on.
					Host.Fail(e);
				}
			}
		}

		public void Quit()
		{
			lock (queue)
			{
				quitting = true;
				Monitor.PulseAll(queue);
			}
		}

		internal void Enqueue(Message message, long delayMillis)
		{
			lock (queue)
			{
				// Ties keep their posting order: the due time is scaled and a sequence number added.
				message.When = (Host.Clock.ElapsedMilliseconds + Math.Max(0, delayMillis)) * 1000000 + (sequence++ % 1000000);
				var index = queue.FindIndex(m => m.When > message.When);
				queue.Insert(index < 0 ? queue.Count : index, message);
				Monitor.PulseAll(queue);
			}
		}

		private Message next()
		{
			lock (queue)
			{
				while (true)
				{
					if (quitting)
					{
						return null;
					}
					var now = Host.Clock.ElapsedMilliseconds * 1000000 + 999999;
					if (queue.Count > 0 && queue[0].When <= now)
					{
						var message = queue[0];
						queue.RemoveAt(0);
						return message;
					}
					var wait = queue.Count > 0 ? (int)Math.Max(1, (queue[0].When - now) / 1000000) : Timeout.Infinite;
					Monitor.Wait(queue, wait);
				}
			}
		}
	}

	public class Handler : Java.Lang.Object
	{
		public Looper Looper { get; }

		public Handler() : this(Looper.MyLooper())
		{
		}

		public Handler(Looper looper)
		{
			Looper = looper;
		}

		public virtual void HandleMessage(Message msg)
		{
		}

		public Message ObtainMessage(int what, object obj)
		{
			return new Message { What = what, Obj = obj, Target = this };
		}

		public bool SendMessage(Message msg)
		{
			msg.Target = this;
			Looper.Enqueue(msg, 0);
			return true;
		}

		public bool SendEmptyMessage(int what)
		{
			return SendEmptyMessageDelayed(what, 0);
		}

		public bool SendEmptyMessageDelayed(int what, long delayMillis)
		{
			Looper.Enqueue(new Message { What = what, Target = this }, delayMillis);
			return true;
		}

		public bool Post(Action action)
		{
			return PostDelayed(action, 0);
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			Looper.Enqueue(new Message { Callback = action, Target = this }, delayMillis);
			return true;
		}
	}

	public interface IInterface : Android.Runtime.IJavaObject
	{
		IBinder AsBinder();
	}

	public interface IBinder : Android.Runtime.IJavaObject
	{
		IInterface QueryLocalInterface(string descriptor);
	}

	public class Binder : Java.Lang.Object, IBinder
	{
		private IInterface owner;
		private string descriptor;

		public void AttachInterface(IInterface owner, string descriptor)
		{
			this.owner = owner;
			this.descriptor = descriptor;
		}

		public IInterface QueryLocalInterface(string descriptor)
		{
			return descriptor == this.descriptor ? owner : null;
		}
	}

	public class Bundle : Java.Lang.Object
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public void PutInt(string key, int value) { values[key] = value; }
		public int GetInt(string key, int defaultValue = 0) { return values.TryGetValue(key, out var value) ? (int)value : defaultValue; }
		public void PutString(string key, string value) { values[key] = value; }
		public string GetString(string key) { return values.TryGetValue(key, out var value) ? (string)value : null; }
		public void PutStringArrayList(string key, IList<string> value) { values[key] = value.ToList(); }
		public IList<string> GetStringArrayList(string key) { return values.TryGetValue(key, out var value) ? (IList<string>)value : null; }
		public void PutParcelable(string key, Java.Lang.Object value) { values[key] = value; }
		public Java.Lang.Object GetParcelable(string key) { return values.TryGetValue(key, out var value) ? (Java.Lang.Object)value : null; }
	}

	[Flags]
	public enum WakeLockFlags
	{
		Partial = 1,
		ScreenDim = 6,
		ScreenBright = 10,
		Full = 26
	}

	public class PowerManager : Java.Lang.Object
	{
		public WakeLock NewWakeLock(WakeLockFlags flags, string tag)
		{
			return new WakeLock(tag);
		}

		public class WakeLock : Java.Lang.Object
		{
			private readonly string tag;

			public bool IsHeld { get; private set; }

			internal WakeLock(string tag)
			{
				this.tag = tag;
			}

			public void Acquire()
			{
				IsHeld = true;
				Host.Print("power: wake lock " + tag + " acquired");
			}

			/// <summary>
			/// One Release clears IsHeld however many Acquire calls came first; Android's wake
			/// locks count acquires by default.
			/// </summary>
			public void Release()
			{
				IsHeld = false;
				Host.Print("power: wake lock " + tag + " released");
			}
		}
	}
}
