/*
 * An abstract Xamarin.Forms Android activity. On creation it starts the optional Fabric and
 * Facebook SDKs, builds the Ninject module list and initializes the injector, then starts the
 * purchases and media-player services resolved from it. It then sets window flags and the
 * requested orientation, and hands control to the subclass through LoadApp. The three values
 * passed to the constructor fix these choices for the activity's lifetime. The purchases service
 * also receives every activity result, and both services are deinitialized on destroy before the
 * base teardown.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using AnswersKit;
using CrashlyticsKit;
using FabricSdk;
using FFImageLoading.Forms.Droid;
using Ninject.Modules;
using Xamarin.Facebook;
using Xamarin.Facebook.AppEvents;
using Bundle = Android.OS.Bundle;

namespace CalvaVio.Android
{
    public enum InterfaceMode
    {
        Normal,
        Fullscreen,
        Translucent
    }

    public enum InterfaceOrientation
    {
        Portrait,
        Landscape,
        PortraitAndLandscape
    }

    /// <summary>
    /// Values are single bits so they can be combined; for example Fabric | Facebook is 3 and
    /// enables both SDK branches in OnCreate.
    /// </summary>
    [System.Flags]
    public enum AnalyticsFlags
    {
        None = 0,
        Fabric = 1 << 0,
        Facebook = 1 << 1
    }

    public abstract class SelnenoMainActivity : Xamarin.Forms.Platform.Android.FormsApplicationActivity
    {
        private readonly InterfaceMode interfaceMode;
        private readonly InterfaceOrientation interfaceOrientation;
        private readonly AnalyticsFlags analyticsFlags;

        private PurchasesInitService purchasesInitService;
        private MediaPlayerInitService mediaPlayerInitService;

        protected abstract string ApiUrl { get; }
        protected abstract string ApiKey { get; }
        protected abstract bool IsDebug { get; }

        protected abstract void LoadApp(Bundle bundle);

        public SelnenoMainActivity(InterfaceMode interfaceMode, InterfaceOrientation interfaceOrientation, AnalyticsFlags analyticsFlags)
        {
            this.interfaceMode = interfaceMode;
            this.interfaceOrientation = interfaceOrientation;
            this.analyticsFlags = analyticsFlags;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            if (analyticsFlags.HasFlag(AnalyticsFlags.Fabric))
            {
                CrashlyticsKit.Initializer.Initialize(Crashlytics.Instance);
                // Debug is set after the Crashlytics kit is initialized but before Fabric itself
                // is initialized.
                Fabric.Instance.Debug = IsDebug;
                FabricSdk.Initializer.Initialize(Fabric.Instance, this);
                AnswersKit.Initializer.Initialize(Answers.Instance, this);
            }
            
            if (analyticsFlags.HasFlag(AnalyticsFlags.Facebook))
            {
                FacebookSdk.SdkInitialize(this);
            }

            var modules = new List<INinjectModule>();
            var extraModules = GetExtraInjectorModules();
            // The Android module built from this activity and the subclass's ApiUrl and ApiKey
            // always comes first, and subclass modules are appended after it.
            modules.Add(new AndroidSynclibModule(this, ApiUrl, ApiKey));

            // A null return from GetExtraInjectorModules means no extra modules are added.
            if (extraModules != null)
            {
                modules.AddRange(extraModules);
            }

            // The injector must be initialized before the GetService calls below can resolve the
            // purchases and media-player services.
            SelnenoInjector.Init(modules.ToArray());

            purchasesInitService = SelnenoInjector.GetService<PurchasesInitService>();
            purchasesInitService.Init(this);

            mediaPlayerInitService = SelnenoInjector.GetService<MediaPlayerInitService>();
            mediaPlayerInitService.Init(this);

            CachedImageRenderer.Init();

            // Normal clears all three window flags, while the other modes only add flags and leave
            // any flags already set in place.
            if (interfaceMode == InterfaceMode.Normal)
            {
                Window.ClearFlags(WindowManagerFlags.Fullscreen);
                Window.ClearFlags(WindowManagerFlags.TranslucentNavigation);
                Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            }
            else if (interfaceMode == InterfaceMode.Fullscreen)
            {
                Window.AddFlags(WindowManagerFlags.Fullscreen);
            }
            else if (interfaceMode == InterfaceMode.Translucent)
            {
                Window.AddFlags(WindowManagerFlags.TranslucentNavigation);
                Window.AddFlags(WindowManagerFlags.TranslucentStatus);
            }

            if (interfaceOrientation == InterfaceOrientation.Portrait)
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }
            else if (interfaceOrientation == InterfaceOrientation.Landscape)
            {
                RequestedOrientation = ScreenOrientation.Landscape;
            }
            else if (interfaceOrientation == InterfaceOrientation.PortraitAndLandscape)
            {
                RequestedOrientation = ScreenOrientation.FullSensor;
            }
            
            // The subclass loads its app only after injection, the services and window setup are
            // done, and the Fabric and Facebook events below are logged after it.
            LoadApp(bundle);

            if (analyticsFlags.HasFlag(AnalyticsFlags.Fabric))
            {
                Answers.Instance.LogContentView(name: "App", contentType: "", contentId: "", customAttributes: null);
            }

            if (analyticsFlags.HasFlag(AnalyticsFlags.Facebook))
            {
                AppEventsLogger.ActivateApp(Application);
            }
        }

        /// <summary>
        /// Subclasses override this to contribute Ninject modules; returning null or an empty array
        /// adds none.
        /// </summary>
        protected virtual INinjectModule[] GetExtraInjectorModules()
        {
            return null;
        }

        /// <summary>
        /// Deinitializes the services in the reverse order of their initialization, before the base
        /// class tears down.
        /// </summary>
        protected override void OnDestroy()
        {
            mediaPlayerInitService.Deinit();
            purchasesInitService.Deinit();
            base.OnDestroy();
        }

        /// <summary>
        /// Every activity result, whatever its request code, is passed to the purchases service
        /// after the base handling.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            purchasesInitService.ProcessPurchase(requestCode, resultCode, data);
        }
    }
}
