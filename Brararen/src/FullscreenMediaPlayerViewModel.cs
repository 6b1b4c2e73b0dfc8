/*
 * Fullscreen media player screen that turns its commands into calls on an injected media player
 * service and mirrors the service's play state and progress back to bound properties. OnLoad
 * subscribes to the service's state and progress streams, delivered on the main thread scheduler,
 * and OnUnload disposes both subscriptions, so the two calls are meant to come in pairs.
 * OnPrepareView and OnUnprepareView attach and detach the view's video target.
 */
using System;
using CalvaVio;
using System.Reactive.Linq;

namespace Brararen
{
    [ViewModel (typeof(FullscreenMediaPlayerView))]
    public class FullscreenMediaPlayerViewModel : BaseViewModel
    {
        float progress;
        public float Progress
        {
            get
            {
                return progress;
            }
            set
            {
                progress = value;
                // Raises the change notification each time the progress subscription assigns a
                // value, so bound controls follow playback.
                OnPropertyChanged ();
            }
        }

        IDisposable mediaStateSubscription;
        IDisposable mediaProgressSubscription;
		readonly IMediaPlayerService mediaPlayerService;

		public FullscreenMediaPlayerViewModel ()
		{
			mediaPlayerService = SelnenoInjector.GetService<IMediaPlayerService>();

			CloseCommand = new Xamarin.Forms.Command(() => Navigation.Pop(true));
			PlayCommand = new Xamarin.Forms.Command(() => 
			{ 
				// Toggles pause on the service only; PlayButtonImage is refreshed when the state
				// stream emits, not here.
				mediaPlayerService.IsPaused = !mediaPlayerService.IsPaused;
			});
			NextCommand = new Xamarin.Forms.Command(() => mediaPlayerService.StartNext());
			PreviousCommand = new Xamarin.Forms.Command(() => mediaPlayerService.StartPrevious());
            SeekCommand = new Xamarin.Forms.Command<float>((progress) =>
            {
                mediaPlayerService.Progress = progress;
            });
		}

		public string PlayButtonImage
		{
			get
			{
				// A paused player shows the play image and a playing one shows the pause image.
				return mediaPlayerService.IsPaused ? "btn_play" : "btn_pause";	
			}
		}

        public Xamarin.Forms.Command CloseCommand
        {
            get;
        }

        public Xamarin.Forms.Command PlayCommand
        {
            get;
        }

        public Xamarin.Forms.Command NextCommand
        {
            get;
        }

        public Xamarin.Forms.Command PreviousCommand
        {
            get;
        }

        public Xamarin.Forms.Command SeekCommand
        {
            get;
        }

        //use OnLoad to start activity
        public override void OnLoad()
        {
            base.OnLoad();

			// Each state emission only re-raises PlayButtonImage; the emitted state value itself
			// is not read.
			mediaStateSubscription = mediaPlayerService.StateObservable
													   .ObserveOn(MainThreadScheduler.Default)
													   .Subscribe((state) => OnPropertyChanged("PlayButtonImage"));

			mediaProgressSubscription = mediaPlayerService.ProgressObservable
						                                  .ObserveOn(MainThreadScheduler.Default)
														  .Subscribe((progress) => Progress = progress.Progress);
        }

        public override void OnUnload()
        {
			// The null-conditional calls make unloading without a prior load do nothing here.
			mediaStateSubscription?.Dispose();
			mediaProgressSubscription?.Dispose();
            base.OnUnload();
        }

        public override void OnPrepareView(Xamarin.Forms.View view)
        {
			base.OnPrepareView(view);

			(view as FullscreenMediaPlayerView).SetVideoTargetView();
        }

        public override void OnUnprepareView(Xamarin.Forms.View view)
        {
			(view as FullscreenMediaPlayerView).UnsetVideoTargetView();

			base.OnUnprepareView(view);
        }
    }
}
