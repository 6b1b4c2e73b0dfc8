/*
 * Tests the main menu's remaining circles and buttons through AppDriver: the calendar, settings,
 * the shop link, buying a locked game, closing panels and leaving the app. It also covers reading
 * cached lists offline and the anonymous login. Several tests stop or replace the ContentServer
 * and call Restart, to check what the app keeps in local storage between runs.
 */
using System;
using System.Linq;
using CalvaVio;
using PlayStore;
using Xamarin.Forms;
using Xunit;
using static Brararen.Tests.AppDriver;

namespace Brararen.Tests
{
    /// <summary>
    /// The main menu's other circles and buttons, buying, closing and going back, offline use and login.
    /// </summary>
    public class MenuJobTests
    {
        /// <summary>
        /// Null while the right panel holds no games list, so waits on it read false instead of
        /// throwing.
        /// </summary>
        private static GameItemsViewModel Games => Run(() => MainMenu.RightViewModel as GameItemsViewModel);

        private static void OpenGames()
        {
            Press("btn_menu_games");
            WaitFor(() => Games?.Items.Count == 2);
        }

        [Fact]
        public void CalendarListsTheMainEventsWithDateAndPlace()
        {
            using (new AppDriver())
            {
                Press("btn_menu_calendar");
                WaitFor(() => (MainMenu.LeftViewModel as CalendarViewModel)?.Items.Count > 0);
                // Each row joins the event's date text and place text with a bar.
                var events = Run(() => ((CalendarViewModel)MainMenu.LeftViewModel).Items.Select(item => item.DateText + " | " + item.PlaceText).ToArray());
                // The expected times are built in UTC and converted to local time in the same
                // format, so the comparison holds in any time zone.
                Assert.Equal(new[]
                {
                    new DateTime(2027, 1, 15, 16, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString("dd. MM. yyyy HH:mm") + " | Town Hall, Main Square 1",
                    new DateTime(2027, 2, 20, 10, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString("dd. MM. yyyy HH:mm") + " | Online sing-along with the band",
                    new DateTime(2027, 3, 5, 9, 30, 0, DateTimeKind.Utc).ToLocalTime().ToString("dd. MM. yyyy HH:mm") + " | City Library"
                }, events);
            }
        }

        [Fact]
        public void SettingsRestorePurchasesShowsItsResult()
        {
            using (new AppDriver())
            {
                Press("btn_settings");
                WaitFor(() => (MainMenu.RightViewModel as AwardsViewModel)?.Items.Count == 1);
                // Settings shows a single row, and tapping it writes the restore result into that
                // row's ErrorText.
                TapRow<AwardViewModel>(item => item.Title == "Restore purchases");
                WaitFor(() => ((AwardsViewModel)MainMenu.RightViewModel).Items[0].ErrorText == "Purchases restored");
                // The log confirms the store was asked and reported no owned purchases.
                Assert.Contains("store: 0 purchases owned", Log);
            }
        }

        [Fact]
        public void ShopOpensTheShopsWebPage()
        {
            using (new AppDriver())
            {
                Press("btn_menu_web");
                WaitFor(() => Log.Contains("browser: opening http://www.songshop.example/"));
            }
        }

        [Fact]
        public void UnpaidBuyKeepsTheGameLockedAndAPurchaseUnlocksIt()
        {
            using (var app = new AppDriver())
            {
                OpenGames();
                TapRow<IGameItemViewModel>(game => game.Title == "Instruments");
                WaitFor(() => MainMenu.DialogViewModel != null);
                PressText("Buy 0,99 €");
                // The first buy goes unpaid, so the game stays locked and the server records no
                // purchase.
                WaitFor(() => Log.Contains("store: purchase of game_instruments cancelled, nothing paid"));
                Assert.True(Run(() => Games.Items.Single(game => game.Title == "Instruments").IsLocked));
                Assert.Empty(app.Server.Purchases);

                // Approving the next purchase makes the following buy succeed, which unlocks the
                // game and sends its product id to the server.
                PlayStoreBillingService.ApproveNextPurchase();
                TapRow<IGameItemViewModel>(game => game.Title == "Instruments");
                WaitFor(() => MainMenu.DialogViewModel != null);
                PressText("Buy 0,99 €");
                WaitFor(() => !Games.Items.Single(game => game.Title == "Instruments").IsLocked);
                Assert.Equal(new[] { "game_instruments" }, app.Server.Purchases);
            }
        }

        [Fact]
        public void BackAndTheOverlayClosePanelsThenBackLeavesTheApp()
        {
            using (new AppDriver())
            {
                Press("btn_menu_calendar");
                OpenGames();
                // Calendar and games panels are open together; one back press closes both and
                // removes every BoxView overlay.
                Android.App.Host.PressBack();
                WaitFor(() => MainMenu.LeftViewModel == null && MainMenu.RightViewModel == null && FindAll<BoxView>().Count == 0);

                Press("btn_menu_tales");
                // Tapping the overlay BoxView through its first recognizer closes the tales panel.
                WaitForOne<BoxView>(view => true, overlay => ((TapGestureRecognizer)overlay.GestureRecognizers[0]).SendTapped(overlay));
                WaitFor(() => MainMenu.MainViewModel == null);

                // With no panel open, back finishes the activity.
                Android.App.Host.PressBack();
                Assert.True(Android.App.Host.Activity.IsFinishing);
            }
        }

        [Fact]
        public void ListsLoadedBeforeComeFromTheCacheOffline()
        {
            using (var app = new AppDriver())
            {
                Press("btn_menu_tales");
                WaitFor(() => Items?.Items.Count == 2);
                // The server stops before the restart, so the tales list can only come from what
                // the first run stored. The player list was never loaded, so it shows an error.
                app.Server.Dispose();
                app.Restart();
                Press("btn_menu_tales");
                WaitFor(() => Items?.Items.Count == 2);
                Press("btn_menu_player");
                WaitFor(() => Items.HasError);
            }
        }

        [Fact]
        public void LoginIsAnonymousStoredAndRenewedWhenTheServiceForgetsIt()
        {
            using (var app = new AppDriver())
            {
                var auth = SelnenoInjector.GetService<IAuthenticationService>();
                Press("btn_menu_tales");
                // The first start logs in anonymously and keeps the token for the comparisons
                // below.
                WaitFor(() => auth.Credentials != null && Items?.Items.Count == 2);
                var token = auth.Credentials.Token;

                app.Restart();
                Press("btn_menu_tales");
                WaitFor(() => SelnenoInjector.GetService<IAuthenticationService>().Credentials != null && Items?.Items.Count == 2);
                // After a restart the stored token is reused rather than replaced.
                Assert.Equal(token, SelnenoInjector.GetService<IAuthenticationService>().Credentials.Token);

                var port = app.Server.Port;
                app.Server.Dispose();
                // A new server on the same port holds none of the earlier logins, so the app must
                // log in again and ends up with a different token.
                using (new ContentServer.ContentServer(port, App.API_KEY, System.IO.Path.Combine(AppContext.BaseDirectory, "data")))
                {
                    app.Restart();
                    Press("btn_menu_player");
                    WaitFor(() => Items?.Items.Count == 4);
                    Assert.NotEqual(token, SelnenoInjector.GetService<IAuthenticationService>().Credentials.Token);
                }
            }
        }
    }
}
