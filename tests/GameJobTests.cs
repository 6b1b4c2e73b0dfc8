using System;
using System.Linq;
using CalvaVio;
using Xamarin.Forms;
using Xunit;
using static Brararen.Tests.AppDriver;

namespace Brararen.Tests
{
    /// <summary>
    /// The games list, the memory-card game and the fullscreen video: pages pushed over the main menu.
    /// </summary>
    public class GameJobTests
    {
        private static void Tap(PexesoImageView card)
        {
            Run(() => ((TapGestureRecognizer)card.GestureRecognizers[0]).SendTapped(card));
        }

        [Fact]
        public void GamesListOffersBuyForALockedGameAndOpensAnUnlockedOne()
        {
            using (new AppDriver())
            {
                Press("btn_menu_games");
                WaitFor(() => (MainMenu.RightViewModel as GameItemsViewModel)?.Items.Count == 2);
                Assert.Equal(new[] { "Animals:False", "Instruments:True" }, Run(() => ((GameItemsViewModel)MainMenu.RightViewModel).Items.Select(game => game.Title + ":" + game.IsLocked)));
                TapRow<IGameItemViewModel>(game => game.Title == "Instruments");
                WaitFor(() => MainMenu.DialogViewModel != null);
                Assert.Equal(new[] { "Buy 0,99 €" }, Run(() => ((ActionDialogViewModel)MainMenu.DialogViewModel).Entries.Select(entry => entry.Title)));
                Assert.Equal("Instruments", Run(() => ((ActionDialogViewModel)MainMenu.DialogViewModel).TitleText));

                Press("btn_close", Find<ActionDialogView>());
                TapRow<IGameItemViewModel>(game => game.Title == "Animals");
                WaitFor(() => CurrentPage.Content is PexesoGameView);
            }
        }

        [Fact]
        public void MemoryCardGameDealsMatchesHidesPlaysSoundsAndFinishesWithRecords()
        {
            using (new AppDriver())
            {
                Press("btn_menu_games");
                WaitFor(() => (MainMenu.RightViewModel as GameItemsViewModel)?.Items.Count == 2);
                TapRow<IGameItemViewModel>(game => game.Title == "Animals");
                WaitFor(() => CurrentPage.Content is PexesoGameView && !((PexesoGameViewModel)CurrentPage.Content.BindingContext).IsLoading);
                var game = Run(() => (PexesoGameViewModel)CurrentPage.Content.BindingContext);
                Assert.Equal(1f, Run(() => game.Progress));
                var board = Run(() => ((PexesoGameView)CurrentPage.Content).PexesoBoard);
                WaitFor(() => board.Children.Count == 24);
                var cards = Run(() => board.Children.Cast<PexesoImageView>().ToList());
                var faces = Run(() => board.Cards.Select(card => card.Item2).ToList());
                Func<int, int> twin = index => Enumerable.Range(0, 24).Single(other => other != index && faces[other] == faces[index]);

                var stranger = Enumerable.Range(1, 23).First(index => faces[index] != faces[0]);
                Tap(cards[0]);
                Tap(cards[stranger]);
                WaitFor(() => cards[0].IsRevealed && cards[stranger].IsRevealed);
                Assert.Equal(2, Log.Count(line => line.StartsWith("sound pool: playing")));
                WaitFor(() => !cards[0].IsRevealed && !cards[stranger].IsRevealed, 3);

                Press("btn_sound_on");
                var matched = new System.Collections.Generic.HashSet<int>();
                for (var index = 0; index < 24; index++)
                {
                    if (matched.Add(index) && matched.Add(twin(index)))
                    {
                        Tap(cards[index]);
                        Tap(cards[twin(index)]);
                    }
                }
                Assert.Equal(2, Log.Count(line => line.StartsWith("sound pool: playing")));
                WaitFor(() => game.DialogViewModel is ActionDialogViewModel);
                var records = Run(() => (ActionDialogViewModel)game.DialogViewModel);
                Assert.Equal("Records", records.TitleText);
                Assert.Equal("Fewest pairs turned: 13", records.InfoText);
                WaitFor(() => cards.All(card => card.IsRevealed));

                PressText("Back to start");
                WaitFor(() => CurrentPage.Content is MainMenuView);
            }
        }

        [Fact]
        public void FullscreenVideoHidesItsControlsAndCloseReturns()
        {
            using (new AppDriver())
            {
                Press("btn_menu_player");
                WaitFor(() => Items?.Items.Count == 4);
                TapRow<IMediaItemViewModel>(item => item.Title == "Animal Videos");
                WaitFor(() => Items.SelectedAlbum != null && Items.Items.Count == 2);
                Press("btn_options_small", null, Run(() => Items.Items[0]));
                PressText("Download");
                WaitFor(() => Items.Items[0].DataFile.HasDownloaded);
                TapRow<IMediaItemViewModel>(item => item.Title == "The Cat");
                WaitFor(() => ((MediaPlayerViewModel)MainMenu.MainViewModel).IsFullscreenEnabled);

                Press("btn_fullscreen");
                WaitFor(() => CurrentPage.Content is FullscreenMediaPlayerView);
                Press("btn_pause");
                WaitFor(() => SelnenoInjector.GetService<IMediaPlayerService>().IsPaused);
                WaitFor(() => Find<RelativeLayout>(view => view.StyleId == "topControlsLayout").TranslationY < 0, 5);
                Assert.Contains("media player: drawing on a surface", Log);

                Android.App.Host.PressBack();
                WaitFor(() => CurrentPage.Content is MainMenuView);
                Press("btn_fullscreen");
                WaitFor(() => CurrentPage.Content is FullscreenMediaPlayerView);
                Press("btn_close");
                WaitFor(() => CurrentPage.Content is MainMenuView);
            }
        }
    }
}
