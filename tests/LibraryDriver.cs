using System;
using System.IO;
using Android.App;
using CalvaVio;
using CalvaVio.Android;

namespace Brararen.Tests
{
    /// <summary>
    /// The library joined as the Android module joins it, against the content service replacement,
    /// without the app's screens.
    /// </summary>
    public sealed class LibraryDriver : IDisposable
    {
        public readonly ContentServer.ContentServer Server;

        public LibraryDriver(int fileDelay = 0)
        {
            Server = new ContentServer.ContentServer(0, App.API_KEY, Path.Combine(AppContext.BaseDirectory, "data")) { FileDelay = fileDelay };
            Environment.SetEnvironmentVariable("ANDROID_DATA_DIR", Directory.CreateTempSubdirectory("brararen-library").FullName);
            SelnenoInjector.Init(new AndroidSynclibModule(new Activity(), Server.ApiUrl, App.API_KEY));
        }

        public ISyncLogic Sync => SelnenoInjector.GetService<ISyncLogic>();

        public IRestService Rest => SelnenoInjector.GetService<IRestService>();

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
