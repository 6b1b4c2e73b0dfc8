/*
 * Backs the player bar: its commands forward play, pause, skip, seek and fullscreen to the shared
 * IMediaPlayerService, and its computed properties read that service's state. OnLoad subscribes to
 * the service's state and progress streams on the main thread and raises change notifications for
 * the computed properties on every state change. OnUnload disposes both subscriptions. The child
 * ItemsViewModel supplies the selected album for the player image, and dialogs and closing are
 * forwarded to the parent MainMenuViewModel.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;
using CalvaVio;
using System;
using System.Reactive.Linq;
using System.Reactive;

namespace Brararen
{
	[ViewModel(typeof(MediaPlayerView))]
	public class MediaPlayerViewModel : BaseViewModel
	{
		public MediaItemsViewModel ItemsViewModel
		{
			get
			{
                return (MediaItemsViewModel)GetChildViewModel("ItemsViewModel");
			}
			set
			{
				SetChildViewModel("ItemsViewModel", value);
			}
		}

		public BaseViewModel DialogViewModel
		{
			get { return ((MainMenuViewModel)ParentViewModel).DialogViewModel; }
			set { ((MainMenuViewModel)ParentViewModel).DialogViewModel = value; }
		}

		private float progress;
		public float Progress
		{
			get { return progress; }
			set { progress = value; OnPropertyChanged("Progress"); }
		}

		private BasicFile playerImage;
		public BasicFile PlayerImage
		{
			get { return playerImage; }
			set
			{
				// Change notifications, including the one for IsPlayerImageVisible, fire only when
				// a different file reference is assigned.
				if (value != playerImage)
				{
					playerImage = value;
					OnPropertyChanged("PlayerImage");
					OnPropertyChanged("IsPlayerImageVisible");
				}
			}
		}

		public bool IsPlayerImageVisible
		{
			get { return mediaPlayerService.IsStarted && !mediaPlayerService.IsPlayingVideo; }
		}

		public string PlayButtonImage
		{
			get
			{
				return (!mediaPlayerService.IsStarted || mediaPlayerService.IsPaused) ? "btn_play" : "btn_pause";
			}
		}

		public bool IsFullscreenEnabled
		{
            get { return mediaPlayerService.IsStarted && mediaPlayerService.IsPlayingVideo; }
		}

		public Command PlayCommand { get; }
		public Command NextCommand { get; }
		public Command PreviousCommand { get; }
		public Command FullscreenCommand { get; }
		public Command CloseCommand { get; }
        public Command SeekCommand { get; }

        private readonly IMediaPlayerService mediaPlayerService;

		public MediaPlayerViewModel(MediaItemsViewModel itemsViewModel)
		{
			ItemsViewModel = itemsViewModel;

			mediaPlayerService = SelnenoInjector.GetService<IMediaPlayerService>();

			// Each playback command does nothing until the service has started. Play toggles the
			// paused flag rather than starting playback.
			PlayCommand = new Command(() =>
			{
				if (!mediaPlayerService.IsStarted)
					return;

				mediaPlayerService.IsPaused = !mediaPlayerService.IsPaused;
			});

			NextCommand = new Command(() =>
			{
				if (!mediaPlayerService.IsStarted)
					return;

				mediaPlayerService.StartNext();
			});

			PreviousCommand = new Command(() =>
			{
				if (!mediaPlayerService.IsStarted)
					return;

				mediaPlayerService.StartPrevious();
			});

			FullscreenCommand = new Command(() =>
			{
                if (!mediaPlayerService.IsStarted || !mediaPlayerService.IsPlayingVideo)
                    return;
                
                Navigation.Push(new FullscreenMediaPlayerViewModel(), true);
			});

            CloseCommand = new Command(() =>
           {
                var closeCommand = ((MainMenuViewModel)ParentViewModel)?.CloseOpenedContentCommand;
                if (closeCommand != null && closeCommand.CanExecute(null))
                    closeCommand.Execute(null);
           });

            // Built as a Command<float> and exposed through the Command-typed property; the bound
            // float is written straight to the service as the new progress.
            SeekCommand = new Command<float>(progress =>
            {
                mediaPlayerService.Progress = progress;
            });
		}

		public override void OnLoad()
		{
			base.OnLoad();
			mediaStateSubscription = mediaPlayerService.StateObservable.ObserveOn(MainThreadScheduler.Default)
													 .Subscribe(
				state =>
				{
					// While playback is started, audio shows the selected album's first image
					// track in its default version, or null if the album has none, and video
					// clears the image. A state that is not started leaves the last image in
					// place.
					if (state.IsStarted)
					{
						if (!mediaPlayerService.IsPlayingVideo)
							PlayerImage = ItemsViewModel?.SelectedAlbum?.ImageTracks?.Count > 0 ? ItemsViewModel.SelectedAlbum.ImageTracks[0].Image["default"] : null;

						else
							PlayerImage = null;
					}

					OnPropertyChanged("PlayButtonImage");
					OnPropertyChanged("IsFullscreenEnabled");
					OnPropertyChanged("IsPlayerImageVisible");
				});

			mediaProgressSubscription = mediaPlayerService.ProgressObservable.ObserveOn(MainThreadScheduler.Default)
															.Subscribe(
				progress =>
				{
					Progress = progress.Progress;
				});
		}

		public override void OnUnload()
		{
			mediaProgressSubscription?.Dispose();
			mediaStateSubscription?.Dispose();

			// Only video playback is stopped on unload; audio keeps running in the service.
			if (mediaPlayerService.IsPlayingVideo)
				mediaPlayerService.Stop();

			base.OnUnload();
		}

		/// <summary>
		/// The video target is attached after the base preparation, and OnUnprepareView detaches it
		/// before the base teardown.
		/// </summary>
		public override void OnPrepareView(View view)
		{
			base.OnPrepareView(view);
			(view as MediaPlayerView).SetVideoTargetView();
		}

		public override void OnUnprepareView(View view)
		{
			(view as MediaPlayerView).UnsetVideoTargetView();
			base.OnUnprepareView(view);
		}

		private IDisposable mediaStateSubscription;
		private IDisposable mediaProgressSubscription;
	}
}
