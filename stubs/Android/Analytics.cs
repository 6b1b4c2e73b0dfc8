// Stand-in for the analytics SDKs (Fabric with Crashlytics and Answers, and Facebook's SDK): the
// called members, printing what they would send.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace FabricSdk
{
	/// <summary>
	/// Imitates the entry points of the Fabric, Crashlytics, Answers and Facebook SDKs; each call
	/// here only prints a line through Host.Print and sends nothing.
	/// </summary>
	public class Fabric
	{
		public static Fabric Instance { get; } = new Fabric();
		public bool Debug { get; set; }
	}

	public static class Initializer
	{
		public static void Initialize(Fabric fabric, Context context)
		{
			Host.Print("fabric: initialized (debug " + fabric.Debug + ")");
		}
	}
}

namespace CrashlyticsKit
{
	public class Crashlytics
	{
		public static Crashlytics Instance { get; } = new Crashlytics();
	}

	public static class Initializer
	{
		public static void Initialize(Crashlytics crashlytics)
		{
			Host.Print("crashlytics: initialized");
		}
	}
}

namespace AnswersKit
{
	public class Answers
	{
		public static Answers Instance { get; } = new Answers();

		public void LogContentView(string name, string contentType, string contentId, IDictionary<string, string> customAttributes)
		{
			Host.Print("answers: content view " + name);
		}
	}

	public static class Initializer
	{
		public static void Initialize(Answers answers, Context context)
		{
			Host.Print("answers: initialized");
		}
	}
}

namespace Xamarin.Facebook
{
	public static class FacebookSdk
	{
		public static void SdkInitialize(Context context)
		{
			Host.Print("facebook: sdk initialized");
		}
	}
}

namespace Xamarin.Facebook.AppEvents
{
	public static class AppEventsLogger
	{
		public static void ActivateApp(Application application)
		{
			Host.Print("facebook: app activated");
		}
	}
}
