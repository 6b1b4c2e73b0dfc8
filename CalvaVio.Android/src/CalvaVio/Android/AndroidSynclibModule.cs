/*
 * Ninject module that wires the library for one Android activity: the activity serves as the
 * Context, two named strings carry the service address and the app token, and each interface maps
 * to a shared or Android-specific implementation.
 */
using Android.App;
using Android.Content;
using Ninject;
using Ninject.Modules;

namespace CalvaVio.Android
{
	/// <summary>
	/// Binds the service URL, the app token and every service of the library to its implementation;
	/// services whose callers share state are single instances.
	/// </summary>
	public class AndroidSynclibModule : NinjectModule
	{
		private readonly Activity activity;
		private readonly string apiUrl;
		private readonly string apiKey;

		public AndroidSynclibModule(Activity activity, string apiUrl, string apiKey)
		{
			this.activity = activity;
			this.apiUrl = apiUrl;
			this.apiKey = apiKey;
		}

		public override void Load()
		{
			Bind<Context>().ToConstant(activity);
			// Named bindings let a string be resolved by name, keeping the address and the token
			// apart.
			Bind<string>().ToConstant(apiUrl).Named("BaseUrl");
			Bind<string>().ToConstant(apiKey).Named("AppToken");

			// Bindings without a scope give a new instance on each resolve.
			Bind<IRestService>().To<RestServiceImpl>();
			Bind<ISyncLogic>().To<SyncLogicImpl>().InSingletonScope();
			Bind<IModelStreamSerializer>().To<JsonModelStreamSerializer>();
			Bind<IModelDataService>().To<LocalModelDataService>().InSingletonScope();
			Bind<IAuthenticationService>().To<AuthenticationServiceImpl>().InSingletonScope();
			Bind<INavigationService>().To<NavigationServiceImpl>().InSingletonScope();
			Bind<IPexesoLogic>().To<PexesoLogicImpl>().InSingletonScope();
			Bind<IQuizLogic>().To<QuizLogicImpl>();

			Bind<IFileManager>().To<AndroidFileManager>();
			Bind<ILocalPathService>().To<AndroidLocalPathService>();
			Bind<IDeviceInfoService>().To<AndroidDeviceInfoService>();
			Bind<ISoundPlayerService>().To<AndroidSoundPlayerService>().InSingletonScope();
			Bind<MediaPlayerInitService>().ToSelf().InSingletonScope();
			Bind<IMediaPlayerService>().To<AndroidMediaPlayerService>().InSingletonScope();
			Bind<PurchasesInitService>().ToSelf().InSingletonScope();
			// IPurchasesService resolves to the single PurchasesInitService, so Init called on
			// that concrete type sets up the same object IPurchasesService users get.
			Bind<IPurchasesService>().ToMethod(context => context.Kernel.Get<PurchasesInitService>());
		}
	}
}
