/*
 * Runs a memory card game as one observable. It downloads a game's model and files, reports
 * progress, and builds and shuffles the board. It then turns timer ticks and card taps into
 * reveal, hide and finish events. A 100 ms interval feeds timeSubject on the main thread scheduler
 * for the object's lifetime, each card's tap action feeds cardClickSubject, and DownloadAndStart
 * merges both once the download ends. Per-game state lives in local variables captured by the
 * lambdas, and every board change is posted to the main thread.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using CalvaVio.Model.Implementation.Pexeso;
using Xamarin.Forms;

namespace CalvaVio
{	
	public class PexesoLogicImpl : IPexesoLogic
	{	
		private readonly ISyncLogic syncLogic;
		private readonly ISoundPlayerService soundPlayerService;
		private readonly IDisposable timeSubscription;
		/// <summary>
		/// BehaviorSubject replays its latest value to new subscribers, which is why
		/// DownloadAndStart first pushes null into both subjects.
		/// </summary>
		private readonly BehaviorSubject<IPexesoLogicInfo> timeSubject = new BehaviorSubject<IPexesoLogicInfo>(null);
		private readonly BehaviorSubject<IPexesoLogicInfo> cardClickSubject = new BehaviorSubject<IPexesoLogicInfo>(null);

		public bool IsSoundEnabled { get; set; }

		public PexesoLogicImpl(ISyncLogic syncLogic, ISoundPlayerService soundPlayerService)
		{
			this.syncLogic = syncLogic;
			this.soundPlayerService = soundPlayerService;

			this.IsSoundEnabled = true;

			// Ticks carry no data; the game reads the clock itself when it handles a
			// PexesoLogicTimeInfo.
			this.timeSubscription = Observable.Interval(TimeSpan.FromMilliseconds(100), TaskPoolScheduler.Default)
				.Select(time => new PexesoLogicTimeInfo())
				.ObserveOn(MainThreadScheduler.Default)
				.Subscribe(this.timeSubject);
		}

		/// <summary>
		/// The finalizer stops the interval subscription.
		/// </summary>
		~PexesoLogicImpl()
		{
			if (this.timeSubscription != null)
			{
				this.timeSubscription.Dispose();
			}
		}

		/// <summary>
		/// Gathers the back image, the default sound and every card image and sound, drops nulls,
		/// and downloads the rest. Both counts are shifted up by one, so 3 of 10 files is reported
		/// as 4 of 11.
		/// </summary>
		public IObservable<PexesoLogicProgressInfo> Download(int id)
		{
			return this.syncLogic.GetModel<PexesoGame>(id, SyncMode.TryRemoteFallbackLocal)
				.SelectMany(game => Observable.Return(game.BackImage)
					.Concat(Observable.Return(game.DefaultSound))
					.Concat(game.Cards.ToObservable().Select(card => card.Image))
					.Concat(game.Cards.ToObservable().Select(card => card.Sound)).Where(file => file != null)
					.ToArray()
					.SelectMany(files => this.syncLogic.DownloadFiles(false, false, files))
					.Select(filesProgress => new PexesoLogicProgressInfo(filesProgress.Done + 1, filesProgress.Total + 1, game)));
		}

		public IObservable<IPexesoLogicInfo> DownloadAndStart(int id, int cardsCount, PexesoBoardView pexesoBoard)
		{
			// The nulls overwrite values left from an earlier game so they are not replayed; the
			// Where after the merge filters them out.
			this.timeSubject.OnNext(null);
			this.cardClickSubject.OnNext(null);

			var revealedIndex1 = -1;
			var revealedIndex2 = -1;

			PexesoCard revealedCard1 = null;
			PexesoCard revealedCard2 = null;

			var revealTime = 0;

			var revealedIndices = new HashSet<int>();
			var turnedPairs = 0;

			PexesoLogicProgressInfo pexesoDownloadProgress = null;

			// Materialize turns the download's completion into a value. Progress items pass
			// through and update pexesoDownloadProgress, and completion builds the start info from
			// the last one, so at least one progress value must have arrived first.
			return this.Download(id).Materialize().Select(progressNotif =>
			{
				if (progressNotif.Kind == NotificationKind.OnCompleted)
				{
					var backPath = pexesoDownloadProgress.PexesoGame.BackImage.LocalFilePath;

					// Picks cardsCount / 2 random distinct cards, adds each twice, shuffles again
					// and numbers the positions: 12 gives 6 pairs, while 7 gives 3 pairs and 6
					// positions. Both copies share one PexesoCard instance, which is what the
					// match test compares.
					var cards = pexesoDownloadProgress.PexesoGame.Cards.OrderBy(card => Guid.NewGuid()).Take(cardsCount / 2)
						.SelectMany(card =>
						{
							var imagePath = card.Image.LocalFilePath;

							return new List<Tuple<PexesoCard, string, string>>
							{
								new Tuple<PexesoCard, string, string>(card, imagePath, backPath), 
								new Tuple<PexesoCard, string, string>(card, imagePath, backPath)
							};
						})
						.OrderBy(t => Guid.NewGuid())
						.Select((t, index) => new Tuple<int, string, string, Action>(index, t.Item2, t.Item3, () =>
							{
								// Each position's tap action pushes its own index and card into
								// the click stream.
								this.cardClickSubject.OnNext(new PexesoLogicCardInfo(index, t.Item1));
							}))
						.ToList();

					return (IPexesoLogicInfo) new PexesoLogicStartInfo(pexesoDownloadProgress.PexesoGame, cards);
				}
				else if (progressNotif.Kind == NotificationKind.OnError)
				{
					// Rethrowing inside Select turns the materialized error back into an error of
					// the returned sequence.
					throw progressNotif.Exception;
				}
				else
				{
					pexesoDownloadProgress = progressNotif.Value;

					return pexesoDownloadProgress;
				}
			})
			.Do(info =>
			{
				if (info is PexesoLogicStartInfo)
				{
					// Sounds are preloaded and the board is filled before the tick and tap stream
					// is subscribed.
					foreach (var path in this.getAllSoundPaths(((PexesoLogicStartInfo)info).PexesoGame))
					{
						this.soundPlayerService.Load(path);	
					}

					Device.BeginInvokeOnMainThread(() => {						
						pexesoBoard.Cards = ((PexesoLogicStartInfo)info).Cards;
					});
				}
			})
			.Concat(this.timeSubject.Merge(this.cardClickSubject).Where(info => info != null))
			.Select(info =>
			{
				// Ticks and taps arrive only after the download sequence completes. On a tick, two
				// different revealed cards are hidden once at least 1500 ms of
				// Environment.TickCount have passed since the last accepted tap.
				if (info is PexesoLogicTimeInfo)
				{
					var time = Environment.TickCount;

					if (revealedIndex1 != -1 && revealedIndex2 != -1 && revealedCard1 != revealedCard2 &&
						time - revealTime >= 1500)
					{									
						var index1 = revealedIndex1;
						var index2 = revealedIndex2;

						revealedIndex1 = -1;
						revealedCard1 = null;

						Device.BeginInvokeOnMainThread(() => {							
							pexesoBoard.UnrevealCard(index1);
						});

						revealedIndex2 = -1;
						revealedCard2 = null;

						Device.BeginInvokeOnMainThread(() => {							
							pexesoBoard.UnrevealCard(index2);							
						});
					}
				}
				else if (info is PexesoLogicCardInfo)
				{
					var game = pexesoDownloadProgress.PexesoGame;

					var index = ((PexesoLogicCardInfo)info).CardIndex;
					var card = ((PexesoLogicCardInfo)info).PexesoCard;

					// play apropriate sound
					var sound = card.Sound == null ? game.DefaultSound : card.Sound;

					// The sound plays even for taps that the next check then ignores.
					if (sound != null && this.IsSoundEnabled)
					{
						this.soundPlayerService.Play(sound.LocalFilePath);	
					}										

					// A tap on a card already face up or already matched changes no state.
					if (revealedIndex1 == index || revealedIndex2 == index || revealedIndices.Contains(index))
					{
						return info;
					}

					// If slot one is empty, the card becomes the first card. If slot two is empty,
					// it becomes the second and counts one turn. If both are full with a mismatch
					// still showing, both are hidden and this card starts a new pair.
					if (revealedIndex1 == -1)
					{
						revealedIndex1 = index;
						revealedCard1 = card;

						Device.BeginInvokeOnMainThread(() =>
						{							
							pexesoBoard.RevealCard(index);
						});
					}
					else if (revealedIndex2 == -1)
					{
						revealedIndex2 = index;
						revealedCard2 = card;
						turnedPairs++;

						Device.BeginInvokeOnMainThread(() =>
						{
							pexesoBoard.RevealCard(index);
						});
					}
					else
					{
						var oldIndex1 = revealedIndex1;
						var oldIndex2 = revealedIndex2;

						revealedIndex2 = revealedIndex1 = -1;
						revealedCard2 = revealedCard1 = null;

						Device.BeginInvokeOnMainThread(() => {
							pexesoBoard.UnrevealCard(oldIndex1);
						});
						Device.BeginInvokeOnMainThread(() => {
							pexesoBoard.UnrevealCard(oldIndex2);
						});


						revealedIndex1 = index;
						revealedCard1 = card;

						Device.BeginInvokeOnMainThread(() => {
							pexesoBoard.RevealCard(index);							
						});
					}

					// Restarting the clock on each accepted tap gives the player a fresh 1500 ms
					// before a mismatch is hidden.
					revealTime = Environment.TickCount;

					// Uses reference equality; with only slot one filled, slot two is null, so
					// there is no match. A match records both positions and clears the slots. Once
					// every board position is matched, finished info is emitted with the turn
					// count; with 12 positions, that happens when 12 indices have been recorded.
					if (revealedCard1 == revealedCard2)
					{
						revealedIndices.Add(revealedIndex1);
						revealedIndices.Add(revealedIndex2);

						revealedIndex2 = revealedIndex1 = -1;
						revealedCard2 = revealedCard1 = null;

						if (revealedIndices.Count == pexesoBoard.Cards.Count())
						{
							return new PexesoLogicFinishedInfo(game, turnedPairs);
						}
					}
				}

				return info;
			});
		}

		/// <summary>
		/// Returns card sounds plus the default sound, without nulls, as local paths; a file used
		/// by several cards appears once per card.
		/// </summary>
		private IEnumerable<string> getAllSoundPaths(PexesoGame game)
		{
			return game.Cards.Select(card => card.Sound).Concat(new List<BasicFile>() { game.DefaultSound })
				.Where(sound => sound != null)
				.Select(sound => sound.LocalFilePath);
		}
	}	
}
