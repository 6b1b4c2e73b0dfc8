/*
 * Drives the games list, the memory-card game and the fullscreen video through AppDriver's press,
 * tap and wait helpers, and checks view models, card views and the log. OpenGame opens the free
 * game and returns three things: its view model, the 24 card views in board order, and a twin
 * function that maps a card index to the one other index with the same face. FinishGame uses that
 * function to turn every remaining pair and returns the records text. Each game test therefore
 * calls OpenGame first and hands its outputs to FinishGame.
 */
using System;
using System.Collections.Generic;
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
        /// <summary>
        /// Sends a tap through the card's first gesture recognizer, cast to TapGestureRecognizer,
        /// so a card whose first recognizer is of another type throws here.
        /// </summary>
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
                // The as-cast makes the wait read null rather than throw while the right panel is
                // empty or holds another view model.
                WaitFor(() => (MainMenu.RightViewModel as GameItemsViewModel)?.Items.Count == 2);
                // Each entry is Title:IsLocked: Animals is free and Instruments is locked, which
                // the two taps below rely on.
                Assert.Equal(new[] { "Animals:False", "Instruments:True" }, Run(() => ((GameItemsViewModel)MainMenu.RightViewModel).Items.Select(game => game.Title + ":" + game.IsLocked)));
                // Tapping a locked game opens an action dialog on the main menu instead of the
                // game, titled with the game's name and holding one buy entry.
                TapRow<IGameItemViewModel>(game => game.Title == "Instruments");
                WaitFor(() => MainMenu.DialogViewModel != null);
                Assert.Equal(new[] { "Buy 0,99 €" }, Run(() => ((ActionDialogViewModel)MainMenu.DialogViewModel).Entries.Select(entry => entry.Title)));
                Assert.Equal("Instruments", Run(() => ((ActionDialogViewModel)MainMenu.DialogViewModel).TitleText));

                // The close button is looked up inside the ActionDialogView, not elsewhere on the
                // page; once the dialog is closed, tapping the free game pushes the game page.
                Press("btn_close", Find<ActionDialogView>());
                TapRow<IGameItemViewModel>(game => game.Title == "Animals");
                WaitFor(() => CurrentPage.Content is PexesoGameView);
            }
        }

        /// <summary>
        /// Opens the free game from the games list and waits for its 24 cards.
        /// </summary>
        private static PexesoGameViewModel OpenGame(out List<PexesoImageView> cards, out Func<int, int> twin)
        {
            // When a later game is opened after going back, the games list may still be open, so
            // the circle is pressed only while the right panel is empty.
            if (Run(() => MainMenu.RightViewModel == null))
            {
                Press("btn_menu_games");
            }
            WaitFor(() => (MainMenu.RightViewModel as GameItemsViewModel)?.Items.Count == 2);
            TapRow<IGameItemViewModel>(game => game.Title == "Animals");
            // The view model must finish loading before the board is read.
            WaitFor(() => CurrentPage.Content is PexesoGameView && !((PexesoGameViewModel)CurrentPage.Content.BindingContext).IsLoading);
            var board = Run(() => ((PexesoGameView)CurrentPage.Content).PexesoBoard);
            // 24 cards make 12 pairs, and both the twin lookup and FinishGame's loop assume this
            // count.
            WaitFor(() => board.Children.Count == 24);
            cards = Run(() => board.Children.Cast<PexesoImageView>().ToList());
            var faces = Run(() => board.Cards.Select(card => card.Item2).ToList());
            // Single throws unless exactly one other card shares the face, so a deal with three
            // equal faces or a card without a partner fails when twin is called. Example: if faces
            // 0 and 7 are equal, twin(0) is 7 and twin(7) is 0.
            twin = index => Enumerable.Range(0, 24).Single(other => other != index && faces[other] == faces[index]);
            return Run(() => (PexesoGameViewModel)CurrentPage.Content.BindingContext);
        }

        /// <summary>
        /// Turns over every pair not yet matched, then waits for the records dialog and its text.
        /// </summary>
        private static string FinishGame(PexesoGameViewModel game, List<PexesoImageView> cards, Func<int, int> twin, params int[] matched)
        {
            // Indices the caller has already matched start as done, so their pair is not turned
            // again.
            var done = new HashSet<int>(matched);
            for (var index = 0; index < 24; index++)
            {
                // Both Add calls must succeed, which skips an index already done and turns each
                // pair once. Example: if twin(0) is 5, index 0 adds 0 and 5 and taps both. At
                // index 5 the first Add fails and nothing is tapped.
                if (done.Add(index) && done.Add(twin(index)))
                {
                    Tap(cards[index]);
                    Tap(cards[twin(index)]);
                }
            }
            // After the last pair the game's dialog becomes the records dialog, whose InfoText
            // carries the fewest-pairs line that callers compare.
            WaitFor(() => game.DialogViewModel is ActionDialogViewModel);
            Assert.Equal("Records", Run(() => ((ActionDialogViewModel)game.DialogViewModel).TitleText));
            return Run(() => ((ActionDialogViewModel)game.DialogViewModel).InfoText);
        }

        [Fact]
        public void MemoryCardGameDealsMatchesHidesPlaysSoundsAndFinishesWithRecords()
        {
            using (new AppDriver())
            {
                var game = OpenGame(out var cards, out var twin);
                var gameView = Run(() => CurrentPage.Content);
                // Progress reads 1 once loading is over, before any card is turned.
                Assert.Equal(1f, Run(() => game.Progress));
                // The first index from 1 that is not card 0's twin, so the two taps below never
                // make a pair.
                var stranger = Enumerable.Range(1, 23).First(index => index != twin(0));
                Tap(cards[0]);
                Tap(cards[stranger]);
                WaitFor(() => cards[0].IsRevealed && cards[stranger].IsRevealed);
                // Each of the two turned cards plays one sound, counted by the log line prefix.
                Assert.Equal(2, Log.Count(line => line.StartsWith("sound pool: playing")));
                // A mismatched pair turns face down again on its own; the extra WaitFor argument
                // is given for that delay.
                WaitFor(() => !cards[0].IsRevealed && !cards[stranger].IsRevealed, 3);

                // After btn_sound_on is pressed, the sound count must stay at 2 while the 12
                // remaining pairs are turned.
                Press("btn_sound_on");
                // 13 = the one mismatched pair plus the 12 matching pairs FinishGame turns.
                Assert.Equal("Fewest pairs turned: 13", FinishGame(game, cards, twin));
                Assert.Equal(2, Log.Count(line => line.StartsWith("sound pool: playing")));
                WaitFor(() => cards.All(card => card.IsRevealed));

                // Leaving through the records dialog must clear the binding context of the game
                // view captured before.
                PressText("Back to start");
                WaitFor(() => CurrentPage.Content is MainMenuView);
                Assert.Null(Run(() => gameView.BindingContext));
            }
        }

        [Fact]
        public void ThirdTapHidesTheShownPairAndRecordsKeepTheFewestPairs()
        {
            using (new AppDriver())
            {
                var game = OpenGame(out var cards, out var twin);
                var second = Enumerable.Range(1, 23).First(index => index != twin(0));
                // third is neither card 0, nor the second card, nor either of their twins, so none
                // of the three taps makes a pair.
                var third = Enumerable.Range(1, 23).First(index => index != second && index != twin(0) && index != twin(second));
                Tap(cards[0]);
                Tap(cards[second]);
                Tap(cards[third]);
                // The third tap hides both shown cards and leaves only the third one face up.
                WaitFor(() => !cards[0].IsRevealed && !cards[second].IsRevealed && cards[third].IsRevealed, 1);
                Tap(cards[twin(third)]);
                // Completing third's pair means it is passed as already matched. The mismatched
                // pair, this pair and the 11 pairs FinishGame turns make 13.
                Assert.Equal("Fewest pairs turned: 13", FinishGame(game, cards, twin, third, twin(third)));
                PressText("Back to start");
                WaitFor(() => CurrentPage.Content is MainMenuView);

                game = OpenGame(out cards, out twin);
                // A game with no mismatch turns 12 pairs, so the record drops to 12.
                Assert.Equal("Fewest pairs turned: 12", FinishGame(game, cards, twin));
                PressText("Back to start");
                WaitFor(() => CurrentPage.Content is MainMenuView);

                game = OpenGame(out cards, out twin);
                Tap(cards[0]);
                Tap(cards[Enumerable.Range(1, 23).First(index => index != twin(0))]);
                WaitFor(() => cards[0].IsRevealed);
                WaitFor(() => !cards[0].IsRevealed, 3);
                // This game has one mismatch and turns 13 pairs, but the record stays 12 because
                // it keeps the fewest.
                Assert.Equal("Fewest pairs turned: 12", FinishGame(game, cards, twin));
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
                // The small options button is found by its row title; downloading The Cat is what
                // lets it play below.
                Press("btn_options_small", null, "The Cat");
                PressText("Download");
                WaitFor(() => Items.Items[0].DataFile.HasDownloaded);
                TapRow<IMediaItemViewModel>(item => item.Title == "The Cat");
                // Fullscreen is offered only once the downloaded video plays in the player panel.
                WaitFor(() => ((MediaPlayerViewModel)MainMenu.MainViewModel).IsFullscreenEnabled);

                Press("btn_fullscreen");
                WaitFor(() => CurrentPage.Content is FullscreenMediaPlayerView);
                Press("btn_pause");
                WaitFor(() => SelnenoInjector.GetService<IMediaPlayerService>().IsPaused);
                // Hidden controls show as a negative TranslationY on the top layout, reached some
                // time after the pause.
                WaitFor(() => Find<RelativeLayout>(view => view.StyleId == "topControlsLayout").TranslationY < 0, 5);
                Assert.Contains("media player: drawing on a surface", Log);

                // The system back button leaves fullscreen just as the close button does
                // afterwards.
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
