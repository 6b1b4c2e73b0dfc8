using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using CalvaVio.Android;
using Xamarin.Forms.Platform.Android;

namespace Brararen.Droid
{
	/// <summary>
	/// The app's start: a fullscreen landscape activity. BRARAREN_API_URL points it at another
	/// content service than App.API_URL.
	/// </summary>
	[Activity(Label = "Brararen", MainLauncher = true, ScreenOrientation = ScreenOrientation.SensorLandscape)]
	public class MainActivity : SelnenoMainActivity
	{
		public MainActivity() : base(InterfaceMode.Fullscreen, InterfaceOrientation.Landscape, AnalyticsFlags.Fabric)
		{
		}

		protected override string ApiUrl => Environment.GetEnvironmentVariable("BRARAREN_API_URL") ?? App.API_URL;

		protected override string ApiKey => App.API_KEY;

		protected override bool IsDebug => App.IS_DEBUG;

		protected override void LoadApp(Bundle bundle)
		{
			Forms.Init(this, bundle);
			LoadApplication(new App());
		}
	}
}
