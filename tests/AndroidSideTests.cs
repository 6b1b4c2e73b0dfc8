using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using CalvaVio;
using Xunit;
using static Brararen.Tests.AppDriver;

namespace Brararen.Tests
{
    /// <summary>
    /// The library's Android side on the stand-in host: the player's playlist and message loop, and
    /// the store's purchase flow.
    /// </summary>
    public class AndroidSideTests
    {
        private class Track : IPlayableModel
        {
            public string LocalPlayablePath { get; }

            public Track(string file)
            {
                // An empty name becomes a path of one space, so the playlist holds blank entries
                // that the player has to skip.
                LocalPlayablePath = file == "" ? " " : Path.Combine(AppContext.BaseDirectory, "data", "files", file);
            }
        }

        private static IMediaPlayerService Player => SelnenoInjector.GetService<IMediaPlayerService>();

        [Fact]
        public void PlaylistSkipsBlankPathsKeepsItsBoundsAndPlaysTheNextAtAnEnd()
        {
            using (new AppDriver())
            {
                var first = new Track("sound1.wav");
                var last = new Track("song2.wav");
                // The start index -3 is out of range. The player is expected to clamp it, pass
                // over the blank first entry and play sound1, then song2.
                Run(() => Player.Start(new List<IPlayableModel> { new Track(""), first, new Track(""), last }, -3));
                WaitFor(() => Log.Contains("media player: completed sound1.wav"));
                WaitFor(() => Player.CurrentModel == last && Player.IsStarted && Log.Last().StartsWith("media player: playing song2.wav"));

                // StartNext on the last entry must keep the current track rather than run past the
                // end.
                Run(() => Player.StartNext());
                Assert.Same(last, Run(() => Player.CurrentModel));
                Run(() => Player.StartPrevious());
                WaitFor(() => Player.CurrentModel == first && Log.Contains("media player: playing sound1.wav from 0 ms"));
                // After sound1 the player goes on to song2 by itself, then stops at the list's
                // end.
                WaitFor(() => !Player.IsStarted && Log.Contains("media player: completed song2.wav"), 5);

                Run(() => Player.Start(new List<IPlayableModel> { last, first }, 0));
                WaitFor(() => Player.IsStarted && !Player.IsPaused);
                Assert.Same(last, Run(() => Player.CurrentModel));
                Run(() => Player.IsPaused = true);
                WaitFor(() => Player.IsPaused);
                Run(() => Player.Progress = 0.5f);
                // 750 ms is half of the 1500 ms duration.
                WaitFor(() => Log.Contains("media player: seek to 750 ms") && Math.Abs(Player.Progress - 0.5f) < 0.01);
                Assert.Equal(1500, Run(() => Player.Duration));

                var service = new CalvaVio.Android.MediaPlayerNativeService();
                var binder = (CalvaVio.Android.MediaPlayerNativeService.LocalBinder)service.OnBind(null);
                // Handler is read on another task before OnCreate runs. The sleep lets that read
                // start early, and the assert expects it to end with a handler once OnCreate has
                // run.
                var handler = System.Threading.Tasks.Task.Run(() => binder.Handler);
                System.Threading.Thread.Sleep(100);
                service.OnCreate();
                Assert.NotNull(handler.Result);
                service.OnDestroy();
            }
        }

        [Fact]
        public void AnUnpaidBuyEndsInPurchaseException()
        {
            using (var app = new AppDriver())
            {
                var locker = Run(() => new ContentLocker { Id = 30, PlayStoreId = "game_instruments", Locked = true });
                Assert.Throws<PurchaseException>(() => SelnenoInjector.GetService<ISyncLogic>().Purchase(false, locker).Wait());
                // The stub store cancels any buy that was not approved, so no purchase reaches the
                // content service.
                Assert.Empty(app.Server.Purchases);
            }
        }
    }
}
