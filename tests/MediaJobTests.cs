/*
 * Tests the music and tales panels through AppDriver: albums and their tracks, the options dialog
 * of each track, downloading, cancelling and deleting files, and the player controls. Small
 * helpers read the current media list, the open action dialog and the player service. OpenAlbum,
 * Options and Download chain together, so a test names a circle, an album and a track and reaches
 * the dialog or file it needs. The dialog entries change with the track's state: locked offers a
 * buy, not downloaded offers Download and Download all, downloading offers Cancel download, and
 * downloaded offers Play and Delete.
 */
using System.Linq;
using CalvaVio;
using Xamarin.Forms;
using Xunit;
using static Brararen.Tests.AppDriver;

namespace Brararen.Tests
{
    /// <summary>
    /// Music and tales from the main menu: albums, tracks, their options, downloads and playing.
    /// </summary>
    public class MediaJobTests
    {
        private static IMediaPlayerService Player => SelnenoInjector.GetService<IMediaPlayerService>();

        /// <summary>
        /// Null when no dialog is open or the open one is another kind; tests wait on this to see a
        /// dialog close.
        /// </summary>
        private static ActionDialogViewModel Dialog => Run(() => MainMenu.DialogViewModel as ActionDialogViewModel);

        private static string[] DialogEntries => Run(() => Dialog.Entries.Select(entry => entry.Title).ToArray());

        /// <summary>
        /// First throws if no row has that title, so callers wait for the album to load before
        /// asking.
        /// </summary>
        private static IMediaItemViewModel Row(string title) => Run(() => Items.Items.First(item => item.Title == title));

        private static void OpenAlbum(string circle, string album)
        {
            // When a main panel is already open, the circle is not pressed again and the open list
            // is used.
            if (Run(() => MainMenu.MainViewModel == null))
            {
                Press(circle);
            }
            // The == true turns a null list into false, so the wait keeps polling until the album
            // row appears.
            WaitFor(() => Items?.Items.Any(item => item.Title == album) == true);
            TapRow<IMediaItemViewModel>(item => item.Title == album);
            // An album counts as open once SelectedAlbum is set and its tracks are listed.
            WaitFor(() => Items.SelectedAlbum != null && Items.Items.Count > 0);
        }

        /// <summary>
        /// A locked track's row shows no options button, so its row is tapped.
        /// </summary>
        private static void Options(string track)
        {
            if (Run(() => Row(track).IsLocked))
            {
                TapRow<IMediaItemViewModel>(item => item.Title == track);
            }
            else
            {
                Press("btn_options_small", null, track);
            }
            // Waits for both the dialog model and an ActionDialogView bound to it, so PressText
            // can find its entries on screen.
            WaitFor(() => Dialog != null && FindAll<ActionDialogView>().Any(view => view.BindingContext == Dialog));
        }

        private static void Download(string track)
        {
            Options(track);
            PressText("Download");
            // A download is finished only when the file is stored and the row's progress bar is
            // hidden again.
            WaitFor(() => Row(track).DataFile.HasDownloaded && !Row(track).IsProgressVisible);
        }

        [Fact]
        public void TalesCircleListsTheTalesAlbums()
        {
            using (new AppDriver())
            {
                Press("btn_menu_tales");
                WaitFor(() => Items?.Items.Count > 0);
                Assert.Equal(new[] { "Forest Tales", "Sea Tales" }, Run(() => Items.Items.Select(item => item.Title)));
                Assert.Equal("Tales", Run(() => Items.Title));
            }
        }

        [Fact]
        public void AlbumListsVideosFirstAndCloseGoesBackThenCloses()
        {
            using (new AppDriver())
            {
                OpenAlbum("btn_menu_player", "Dancing Videos");
                // The two videos are listed before the song in this album.
                Assert.Equal(new[] { "Jump and Clap", "Spin Around", "Dance Song" }, Run(() => Items.Items.Select(item => item.Title)));
                Assert.Equal("Dancing Videos", Run(() => Items.Title));

                // The first close goes back from the album to the album list, titled Music; the
                // second closes the panel.
                Press("btn_close", Find<MediaItemsView>());
                WaitFor(() => Items.SelectedAlbumStub == null && Items.Items.Count == 4);
                Assert.Equal("Music", Run(() => Items.Title));

                Press("btn_close", Find<MediaItemsView>());
                WaitFor(() => MainMenu.MainViewModel == null);
            }
        }

        [Fact]
        public void LockedTracksOfferTheTrackOrTheAlbumWithPrice()
        {
            using (new AppDriver())
            {
                OpenAlbum("btn_menu_player", "Evening Songs");
                Options("Lullaby");
                // Lullaby can be bought on its own, while Sleepy Moon is offered only with the
                // whole album.
                Assert.Equal(new[] { "Buy 0,99 €" }, DialogEntries);
                Press("btn_close", Find<ActionDialogView>());
                WaitFor(() => Dialog == null);

                Options("Sleepy Moon");
                Assert.Equal(new[] { "Buy the whole album 0,99 €" }, DialogEntries);
                // Taps the closeView layout's recognizer directly, with a null sender, as a second
                // way to close the dialog.
                Run(() => ((TapGestureRecognizer)Find<StackLayout>(view => view.StyleId == "closeView").GestureRecognizers[0]).SendTapped(null));
                WaitFor(() => Dialog == null);
            }
        }

        [Fact]
        public void DownloadShowsProgressAndIsKeptAcrossRestarts()
        {
            // The file delay keeps the download going long enough to reopen the options dialog
            // while it runs.
            using (var app = new AppDriver(fileDelay: 150))
            {
                OpenAlbum("btn_menu_player", "Morning Songs");
                Options("Sunny Day");
                Assert.Equal(new[] { "Download", "Download all" }, DialogEntries);
                PressText("Download");
                WaitFor(() => Row("Sunny Day").IsProgressVisible);
                Options("Sunny Day");
                Assert.Equal(new[] { "Cancel download" }, DialogEntries);
                // The back button closes the dialog but leaves the download running, and the
                // download then completes.
                Android.App.Host.PressBack();
                WaitFor(() => Dialog == null);
                WaitFor(() => Row("Sunny Day").DataFile.HasDownloaded && !Row("Sunny Day").IsProgressVisible);

                // After Restart the stored file is still known, so the track offers Play and
                // Delete.
                app.Restart();
                OpenAlbum("btn_menu_player", "Morning Songs");
                Options("Sunny Day");
                Assert.Equal(new[] { "Play", "Delete" }, DialogEntries);
            }
        }

        [Fact]
        public void DownloadAllAsksFirstThenFetchesEveryTrack()
        {
            using (new AppDriver())
            {
                OpenAlbum("btn_menu_tales", "Sea Tales");
                Options("The Whale");
                PressText("Download all");
                // Download all first asks for confirmation inside the same dialog; only ic_yes
                // starts fetching every track.
                Assert.True(Run(() => Dialog.IsConfirmationVisible));
                Assert.Equal("Download all the tracks of this album?", Run(() => Dialog.ConfirmationText));
                Press("ic_yes");
                WaitFor(() => Items.Items.All(item => item.DataFile.HasDownloaded));
            }
        }

        [Fact]
        public void CancelStopsADownload()
        {
            // The longer file delay leaves time to cancel before the file arrives.
            using (new AppDriver(fileDelay: 400))
            {
                OpenAlbum("btn_menu_player", "Morning Songs");
                Options("Little Bird");
                PressText("Download");
                WaitFor(() => Row("Little Bird").IsProgressVisible);
                Options("Little Bird");
                PressText("Cancel download");
                WaitFor(() => !Row("Little Bird").IsProgressVisible);
                // A cancelled download leaves no file, and the options go back to the
                // not-downloaded set.
                Assert.False(Run(() => Row("Little Bird").DataFile.HasDownloaded));
                Options("Little Bird");
                Assert.Equal(new[] { "Download", "Download all" }, DialogEntries);
            }
        }

        [Fact]
        public void DeleteAsksFirstThenRemovesTheFile()
        {
            using (new AppDriver())
            {
                OpenAlbum("btn_menu_player", "Morning Songs");
                Download("Rain Drops");
                Options("Rain Drops");
                PressText("Delete");
                // Delete also asks first, and the file is removed only after ic_yes.
                Assert.Equal("Really delete this track?", Run(() => Dialog.ConfirmationText));
                Press("ic_yes");
                WaitFor(() => Dialog == null);
                Assert.False(Run(() => Row("Rain Drops").DataFile.HasDownloaded));
            }
        }

        [Fact]
        public void PlayingRunsTheUnlockedDownloadedTracksWithControls()
        {
            using (new AppDriver())
            {
                Press("btn_menu_player");
                WaitFor(() => Items != null);
                Press("btn_play");
                // Play with no track chosen must not start the player.
                Assert.False(Run(() => Player.IsStarted));
                // The player panel is already open, so OpenAlbum only taps the album row.
                OpenAlbum("btn_menu_player", "Morning Songs");
                Download("Sunny Day");
                Download("Rain Drops");
                TapRow<IMediaItemViewModel>(item => item.Title == "Sunny Day");
                WaitFor(() => Player.IsStarted && !Player.IsPaused);
                var player = Run(() => (MediaPlayerViewModel)MainMenu.MainViewModel);
                Assert.Equal("Sunny Day", ((AudioTrack)Player.CurrentModel).Localizations.Default.Title);
                // While a track plays, the panel shows its image and the play button shows the
                // pause image.
                WaitFor(() => player.IsPlayerImageVisible && player.PlayerImage != null && player.PlayButtonImage == "btn_pause");

                Press("btn_pause");
                WaitFor(() => Player.IsPaused && player.PlayButtonImage == "btn_play");
                Press("btn_play");
                WaitFor(() => !Player.IsPaused);

                Run(() => Find<Slider>(null, Find<MediaPlayerView>()).Value = 5000);
                // Moving the slider must reach the player as a seek, found in the log by its line
                // prefix.
                WaitFor(() => Log.Any(line => line.StartsWith("media player: seek to 750")));

                PressAndHear("btn_next", "Rain Drops");
                PressAndHear("btn_previous", "Sunny Day");

                // With no further press, playback must move on to Rain Drops after Sunny Day and
                // stay started.
                WaitFor(() => ((AudioTrack)Player.CurrentModel).Localizations.Default.Title == "Rain Drops" && Player.IsStarted);
            }
        }

        /// <summary>
        /// Presses a player button and waits until the player has begun the track, as a person
        /// hears it.
        /// </summary>
        private static void PressAndHear(string button, string title)
        {
            // The count of playing lines taken before the press lets the wait require a new one,
            // so a track already playing with that title does not satisfy it.
            var started = Log.Count(line => line.StartsWith("media player: playing"));
            Press(button);
            WaitFor(() => ((AudioTrack)Player.CurrentModel).Localizations.Default.Title == title && Log.Count(line => line.StartsWith("media player: playing")) > started);
        }
    }
}
