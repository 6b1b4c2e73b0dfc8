// Stand-in for Android.App: activities and services with their lifecycle calls, service binding and
// activity results. Host does the part of Android itself: it runs the main looper on its thread,
// starts an activity, binds services, passes back presses and answers intent senders.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
	/// <summary>
	/// Host plays the system: Launch starts a thread that prepares the main looper, creates the
	/// activity through OnCreate, OnStart and OnResume, and then loops. Run posts work to that
	/// thread and waits up to 30 seconds for it. Services bind by component type or by an action
	/// given to RegisterService.
	/// </summary>
	public enum Result
	{
		Canceled = 0,
		FirstUser = 1,
		Ok = -1
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ServiceAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
	}

	public class Application : Context
	{
	}

	public abstract class Service : Context
	{
		public virtual void OnCreate()
		{
		}

		public virtual void OnDestroy()
		{
		}

		public abstract IBinder OnBind(Intent intent);
	}

	public class PendingIntent : Java.Lang.Object
	{
		public IntentSender IntentSender { get; }

		public PendingIntent(IntentSender intentSender)
		{
			IntentSender = intentSender;
		}
	}

	public class Activity : Context
	{
		private ScreenOrientation requestedOrientation = ScreenOrientation.Unspecified;

		public Window Window { get; } = new Window();

		/// <summary>
		/// Each activity makes its own Application here, while Android gives all activities of a
		/// process one shared Application object.
		/// </summary>
		public Application Application { get; } = new Application();

		public bool IsFinishing { get; private set; }

		public ScreenOrientation RequestedOrientation
		{
			get { return requestedOrientation; }
			set
			{
				requestedOrientation = value;
				Host.Print("activity: orientation " + value);
			}
		}

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

		public virtual void OnBackPressed()
		{
			Finish();
		}

		/// <summary>
		/// Here Finish only sets IsFinishing and prints; Android would go on to pause, stop and
		/// destroy the activity.
		/// </summary>
		public void Finish()
		{
			IsFinishing = true;
			Host.Print("activity: finishing");
		}

		/// <summary>
		/// Android launches what the sender names. This stub instead calls the sender's function on
		/// the main looper and passes its result straight to OnActivityResult, ignoring the fill-in
		/// intent and the flags.
		/// </summary>
		public void StartIntentSenderForResult(IntentSender intent, int requestCode, Intent fillInIntent, int flagsMask, int flagsValues, int extraFlags)
		{
			Host.Print("activity: starting intent sender for request " + requestCode);
			Host.Post(() =>
			{
				var result = intent.Send();
				OnActivityResult(requestCode, result.Item1, result.Item2);
			});
		}

		internal void Create() { OnCreate(null); OnStart(); OnResume(); }
		internal void Destroy() { OnPause(); OnStop(); OnDestroy(); }
	}

	/// <summary>
	/// Android's own part: the main thread, the running activity and the services bound to it.
	/// </summary>
	public static class Host
	{
		public static readonly Stopwatch Clock = Stopwatch.StartNew();

		private static readonly List<string> log = new List<string>();
		private static readonly List<Exception> errors = new List<Exception>();
		private static readonly Dictionary<string, Func<Service>> registeredServices = new Dictionary<string, Func<Service>>();
		private static readonly Dictionary<IServiceConnection, Service> boundServices = new Dictionary<IServiceConnection, Service>();
		private static Handler mainHandler;

		public static string PackageName { get; set; } = "com.brararen";

		public static Activity Activity { get; private set; }

		/// <summary>
		/// The folder under which contexts keep their files: ANDROID_DATA_DIR, else one in the
		/// temporary folder.
		/// </summary>
		public static string DataRoot
		{
			get { return Environment.GetEnvironmentVariable("ANDROID_DATA_DIR") ?? Path.Combine(Path.GetTempPath(), "brararen-android"); }
		}

		public static List<string> Log
		{
			get { lock (log) { return new List<string>(log); } }
		}

		public static List<Exception> Errors
		{
			get { lock (errors) { return new List<Exception>(errors); } }
		}

		public static void Print(string line)
		{
			lock (log)
			{
				log.Add(line);
			}
			Console.WriteLine(line);
		}

		internal static void Fail(Exception e)
		{
			lock (errors)
			{
				errors.Add(e);
			}
			Print("FATAL EXCEPTION: " + e);
		}

		internal static Java.IO.File DataDir(string name)
		{
			var path = Path.Combine(DataRoot, name);
			Directory.CreateDirectory(path);
			return new Java.IO.File(path);
		}

		/// <summary>
		/// Makes a service that other packages provide, such as the store's billing service,
		/// bindable by its intent action.
		/// </summary>
		public static void RegisterService(string action, Func<Service> create)
		{
			registeredServices[action] = create;
		}

		/// <summary>
		/// Each bind makes a new service instance and calls OnCreate and OnBind at once on the
		/// caller's thread, whereas Android reuses a running service and runs its callbacks on the
		/// main thread.
		/// </summary>
		internal static bool BindService(Intent intent, IServiceConnection conn)
		{
			Service service = null;
			if (intent.ComponentType != null)
			{
				service = (Service)Activator.CreateInstance(intent.ComponentType);
			}
			else if (intent.Action != null && registeredServices.ContainsKey(intent.Action))
			{
				service = registeredServices[intent.Action]();
			}
			if (service == null)
			{
				Print("host: no service for " + intent.Action);
				return false;
			}
			Print("host: binding " + service.GetType().Name);
			service.OnCreate();
			var binder = service.OnBind(intent);
			boundServices[conn] = service;
			Post(() => conn.OnServiceConnected(new ComponentName(service.GetType().FullName), binder));
			return true;
		}

		internal static void UnbindService(IServiceConnection conn)
		{
			if (boundServices.TryGetValue(conn, out var service))
			{
				boundServices.Remove(conn);
				Print("host: unbinding " + service.GetType().Name);
				service.OnDestroy();
			}
		}

		public static void Post(Action action)
		{
			mainHandler.Post(action);
		}

		/// <summary>
		/// Starts the main thread and the activity on it, as the launcher does when the app is
		/// opened.
		/// </summary>
		public static T Launch<T>() where T : Activity, new()
		{
			Exception failure = null;
			var started = new ManualResetEventSlim();
			var thread = new Thread(() =>
			{
				Looper.PrepareMainLooper();
				mainHandler = new Handler(Looper.MainLooper);
				SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext());
				try
				{
					Activity = new T();
					Print("host: starting " + typeof(T).Name);
					Activity.Create();
				}
				catch (Exception e)
				{
					failure = e;
				}
				started.Set();
				if (failure == null)
				{
					Looper.Loop();
				}
			}) { IsBackground = true, Name = "main" };
			thread.Start();
			started.Wait();
			if (failure != null)
			{
				throw failure;
			}
			return (T)Activity;
		}

		/// <summary>
		/// Runs a call on the main thread and waits for it, as a touch would.
		/// </summary>
		public static TResult Run<TResult>(Func<TResult> call)
		{
			if (Looper.MyLooper() == Looper.MainLooper)
			{
				return call();
			}
			var done = new ManualResetEventSlim();
			var result = default(TResult);
			Exception failure = null;
			Post(() =>
			{
				try
				{
					result = call();
				}
				catch (Exception e)
				{
					failure = e;
				}
				done.Set();
			});
			if (!done.Wait(TimeSpan.FromSeconds(30)))
			{
				throw new TimeoutException("The main thread did not answer.");
			}
			if (failure != null)
			{
				throw failure;
			}
			return result;
		}

		public static void Run(Action call)
		{
			Run(() => { call(); return true; });
		}

		public static void PressBack()
		{
			Print("host: back pressed");
			Run(() => Activity.OnBackPressed());
		}

		public static void Stop()
		{
			Run(() => Activity.Destroy());
			Looper.MainLooper.Quit();
		}

		private class LooperSynchronizationContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state)
			{
				Host.Post(() => d(state));
			}

			public override void Send(SendOrPostCallback d, object state)
			{
				Run(() => d(state));
			}
		}
	}
}
