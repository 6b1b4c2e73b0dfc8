/*
 * Keeps a playlist of playable models and drives the player handler held by MediaPlayerInitService
 * by posting messages to it. Reads come from the handler's last known values and fall back to
 * defaults while no handler is bound. Start copies the list, picks the clamped index and
 * subscribes to the shared state subject so that a stop of a changed item advances to the next
 * model. StartNext and StartPrevious step through the list, skipping models with no local path,
 * and Stop clears the list and index. The state and progress streams tag each value with the model
 * that is current when it passes through.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Java.Util;

namespace CalvaVio.Android
{
	public class AndroidMediaPlayerService : IMediaPlayerService
	{
		private readonly MediaPlayerInitService mediaPlayerInitService;

		/// <summary>
		/// Only one subscription to the state subject is kept at a time; Start replaces it.
		/// </summary>
		private IDisposable handlerSubscription;

		public bool IsStarted
		{
			get { return playerHandler?.Started ?? false; }
		}

		public bool IsPaused
		{
			get { return playerHandler?.Paused ?? false; }
			// Setting posts a pause or resume to the handler thread, so the getter shows the
			// change only after that message has run.
			set { playerHandler?.SendMessage(playerHandler.ObtainMessage(MediaPlayerNativeService.PAUSE_MSG_ID, new Java.Lang.Boolean(value))); }
		}

		public int Duration
		{
			get { return playerHandler?.LastDuration ?? 0; }
		}

		public float Progress
		{
			get { return playerHandler?.LastProgress ?? 0; }
			// Progress is a fraction of the duration; the handler multiplies it by the duration to
			// seek, e.g. 0.5 of 200000 ms seeks to 100000 ms.
			set { playerHandler?.SendMessage(playerHandler.ObtainMessage(MediaPlayerNativeService.SEEK_MSG_ID, new Java.Lang.Float(value))); }
		}

		public bool IsPlayingVideo
		{
			get { return playerHandler?.IsPlayingVideo ?? false; }
		}

		public IPlayableModel CurrentModel { get; private set; }

		public MediaPlayerVideoView TargetView
		{
			get { return mediaPlayerInitService.TargetView; }
			set { mediaPlayerInitService.TargetView = value; }
		}

		public IObservable<MediaPlayerState> StateObservable
		{
			get { return mediaPlayerInitService.StateSubject.Select(state => state.WithModel(CurrentModel)); }
		}

		public IObservable<MediaPlayerProgress> ProgressObservable
		{
			get { return mediaPlayerInitService.ProgressSubject.Select(progress => progress.WithModel(CurrentModel)); }
		}

		private MediaPlayerNativeService.PlayerHandler playerHandler => mediaPlayerInitService.PlayerHandler;

		/// <summary>
		/// -1 means no playlist, and while it holds, StartNext and StartPrevious return without
		/// doing anything.
		/// </summary>
		private int playingIndex = -1;

		private readonly List<IPlayableModel> playableModels = new List<IPlayableModel>();

		public AndroidMediaPlayerService(MediaPlayerInitService mediaPlayerInitService)
		{
			this.mediaPlayerInitService = mediaPlayerInitService;
		}

		public void Start(List<IPlayableModel> models, int index = 0)
		{
			// An empty list has nothing to play.
			if (playerHandler == null || models.Count == 0)
			{
				return;
			}

			playableModels.Clear();
			playableModels.AddRange(models);

			// Clamps the start index into the list, e.g. index 7 with 3 models becomes 2.
			index = Math.Min(Math.Max(0, index), models.Count - 1);
			playingIndex = index;
			CurrentModel = models[index];

			// The earlier subscription is disposed first so one completion never advances the list
			// twice. The new one is made before the item starts, so the state it replays, which
			// belongs to the earlier item, is skipped, and a stop of the new item is not.
			handlerSubscription?.Dispose();
			handlerSubscription = mediaPlayerInitService.StateSubject.Skip(1).ObserveOn(MainThreadScheduler.Default).Subscribe(state =>
			{
				if (!state.IsStarted && state.IsItemChanged)
				{
					StartNext();
				}
			});

			var path = CurrentModel.LocalPlayablePath;

			if (!string.IsNullOrWhiteSpace(path))
			{
				startPlaying(path);
			}
			else
			{
				// A model with no local path is passed over; StartNext then tries the following
				// models and stops at the end of the list.
				StartNext();
			}
		}

		public void StartPrevious()
		{
			if (playerHandler == null)
			{
				return;
			}

			// Going back past models without a path recurses until one has a path or index 0 is
			// reached.
			if (playingIndex <= 0 || playingIndex - 1 >= playableModels.Count)
			{
				return;
			}

			playingIndex--;
			CurrentModel = playableModels[playingIndex];

			var path = CurrentModel.LocalPlayablePath;

			if (!string.IsNullOrWhiteSpace(path))
			{
				startPlaying(path);
			}
			else
			{
				StartPrevious();
			}
		}

		public void StartNext()
		{
			if (playerHandler == null)
			{
				return;
			}

			if (playingIndex < 0 || playingIndex + 1 >= playableModels.Count)
			{
				return;
			}

			playingIndex++;
			CurrentModel = playableModels[playingIndex];

			var path = CurrentModel.LocalPlayablePath;

			if (!string.IsNullOrWhiteSpace(path))
			{
				startPlaying(path);
			}
			else
			{
				StartNext();
			}
		}

		public void Stop()
		{
			if (playerHandler == null)
			{
				return;
			}

			// With the index at -1, a StartNext triggered later by the state subscription does
			// nothing, so the stop ends the playlist instead of moving on.
			playingIndex = -1;
			CurrentModel = null;
			playableModels.Clear();

			playerHandler.SendEmptyMessage(MediaPlayerNativeService.STOP_MSG_ID);
		}

		private void startPlaying(string path)
		{
			// A message object must be a Java object, so the path is wrapped in a Java string.
			playerHandler.SendMessage(playerHandler.ObtainMessage(MediaPlayerNativeService.START_MSG_ID, new Java.Lang.String(path)));
		}
	}
}
