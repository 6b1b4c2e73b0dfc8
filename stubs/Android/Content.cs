// Stand-in for Android.Content, Android.Content.PM, Android.Content.Res and Android.Util: contexts
// whose folders lie under a folder that an environment setting names, intents, service connections
// and a fixed tablet screen.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
	/// <summary>
	/// Contexts get their folders, package name and binding through Host. Intents carry an action
	/// or a component type plus typed extras. Resources reports a fixed 2560 x 1600 screen at
	/// density 2.
	/// </summary>
	public enum Bind
	{
		AutoCreate = 1
	}

	public abstract class Context : Java.Lang.Object
	{
		public const string PowerService = "power";

		public Resources Resources { get; } = new Resources();

		public string PackageName { get { return Host.PackageName; } }

		public Java.IO.File FilesDir { get { return Host.DataDir("files"); } }

		public Java.IO.File CacheDir { get { return Host.DataDir("cache"); } }

		/// <summary>
		/// The type argument is ignored, so every type shares one external folder, where Android
		/// gives each type its own subfolder.
		/// </summary>
		public Java.IO.File GetExternalFilesDir(string type)
		{
			return Host.DataDir("external");
		}

		/// <summary>
		/// Only the power service exists here; any other name gives null, unlike Android, which
		/// supplies its system services.
		/// </summary>
		public Java.Lang.Object GetSystemService(string name)
		{
			return name == PowerService ? new PowerManager() : null;
		}

		public bool BindService(Intent service, IServiceConnection conn, Bind flags)
		{
			return Host.BindService(service, conn);
		}

		public void UnbindService(IServiceConnection conn)
		{
			Host.UnbindService(conn);
		}
	}

	public class Intent : Java.Lang.Object
	{
		private readonly Dictionary<string, object> extras = new Dictionary<string, object>();

		public string Action { get; }
		internal Type ComponentType { get; }

		public Intent()
		{
		}

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(Context context, Type type)
		{
			ComponentType = type;
		}

		/// <summary>
		/// The host finds a service by the intent's action alone.
		/// </summary>
		public Intent SetPackage(string packageName)
		{
			return this;
		}

		public Intent PutExtra(string name, int value)
		{
			extras[name] = value;
			return this;
		}

		public Intent PutExtra(string name, string value)
		{
			extras[name] = value;
			return this;
		}

		public int GetIntExtra(string name, int defaultValue)
		{
			return extras.TryGetValue(name, out var value) ? (int)value : defaultValue;
		}

		public string GetStringExtra(string name)
		{
			return extras.TryGetValue(name, out var value) ? (string)value : null;
		}
	}

	/// <summary>
	/// What a pending intent starts; the stand-in that made it answers with the activity result.
	/// </summary>
	public class IntentSender : Java.Lang.Object
	{
		internal readonly Func<Tuple<Result, Intent>> Send;

		public IntentSender(Func<Tuple<Result, Intent>> send)
		{
			Send = send;
		}
	}

	public class ComponentName : Java.Lang.Object
	{
		public string ClassName { get; }

		public ComponentName(string className)
		{
			ClassName = className;
		}
	}

	public interface IServiceConnection : Android.Runtime.IJavaObject
	{
		void OnServiceConnected(ComponentName name, IBinder service);
		void OnServiceDisconnected(ComponentName name);
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Unspecified = -1,
		Landscape = 0,
		Portrait = 1,
		SensorLandscape = 6,
		FullSensor = 10
	}
}

namespace Android.Content.Res
{
	/// <summary>
	/// The screen of a 10" tablet: 2560 x 1600 pixels at density 2.
	/// </summary>
	public class Resources : Java.Lang.Object
	{
		private static readonly Dictionary<string, float> dimensions = new Dictionary<string, float>
		{
			{ "status_bar_height", 48 },
			{ "navigation_bar_height", 96 }
		};
		private static readonly List<string> dimensionNames = new List<string>(dimensions.Keys);

		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics { WidthPixels = 2560, HeightPixels = 1600, Density = 2 };

		public int GetIdentifier(string name, string defType, string defPackage)
		{
			return defType == "dimen" && defPackage == "android" ? dimensionNames.IndexOf(name) + 1 : 0;
		}

		public float GetDimension(int id)
		{
			return dimensions[dimensionNames[id - 1]];
		}
	}
}

namespace Android.Util
{
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
		public float Density { get; set; }
	}
}
