/*
 * Shows video fullscreen with top and bottom control bars that slide away after a pause and come
 * back on tap. SetVideoTargetView borrows the media player service's render target and
 * UnsetVideoTargetView hands back the saved one, so they are called as a pair. The slider and the
 * bindable Progress value feed each other, and a flag stops a bound update from turning into a
 * seek. Show and hide wait on the shared animation task and cancel any pending delayed hide before
 * moving the bars.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using CalvaVio;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brararen
{
    public partial class FullscreenMediaPlayerView : AbsoluteLayout
    {
        /// <summary>
        /// Milliseconds, as passed to Task.Delay, that the controls stay up before sliding away.
        /// </summary>
        private static readonly int CONTROLS_DELAY = 2500;

        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create("Progress", typeof(float), typeof(MediaPlayerView), 0f, BindingMode.TwoWay);

        public float Progress
        {
            get => (float)GetValue(ProgressProperty);
            set => SetValue(ProgressProperty, value);
        }

        /// <summary>
        /// controlsVisible starts true because the bars begin on screen.
        /// </summary>
        private bool skipProgressChanges, controlsVisible = true;
        private MediaPlayerVideoView oldVideoTargetView;
        /// <summary>
        /// Starts as a completed task so the first show or hide awaits nothing.
        /// </summary>
        private Task controlsAnimTask = Task.FromResult(false);
        /// <summary>
        /// Replaced by each delayed hide, so cancelling it stops only the latest pending hide.
        /// </summary>
        private CancellationTokenSource controlsAnimCancel;

        public FullscreenMediaPlayerView()
        {
            InitializeComponent();

            TapGestureRecognizer controlsTap = new TapGestureRecognizer();
            controlsTap.Tapped += async (sender, e) => {
                if (controlsVisible)
                    await hideControls();
                else
                    await showControls();
            };
            controlsLayout.GestureRecognizers.Add(controlsTap);

            // Turns the slider position into a fraction for SeekCommand: a value of 250 with
            // Maximum 1000 seeks to 0.25. Changes written from Progress are ignored, so a reported
            // position is not sent back as a seek.
            progressSlider.ValueChanged += (sender, e) => {
                if (skipProgressChanges)
                    return;

                (BindingContext as FullscreenMediaPlayerViewModel).SeekCommand.Execute((float)(e.NewValue / progressSlider.Maximum));
            };
        }

        public async void SetVideoTargetView()
        {
            var mediaPlayerService = SelnenoInjector.GetService<IMediaPlayerService>();
            // Kept so UnsetVideoTargetView can put the previous target back.
            oldVideoTargetView = mediaPlayerService.TargetView;
            mediaPlayerService.TargetView = videoTargetView;
            await hideControlsDelayed();
        }

        public void UnsetVideoTargetView()
        {
            var mediaPlayerService = SelnenoInjector.GetService<IMediaPlayerService>();
            mediaPlayerService.TargetView = oldVideoTargetView;
            oldVideoTargetView = null;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == ProgressProperty.PropertyName)
            {
                skipProgressChanges = true;
                // Truncates to a whole step: with Maximum 1000, a Progress of 0.2567 sets the
                // slider to 256.
                progressSlider.Value = (int)(Progress * (float)progressSlider.Maximum);
                skipProgressChanges = false;
            }
        }

        private async Task showControls()
        {
            // Waiting for any running slide stops two animations from moving the bars at once. The
            // cancel then stops a pending delayed hide from firing just after the bars are shown.
            await controlsAnimTask;
            controlsAnimCancel?.Cancel();

            if (!controlsVisible)
            {
                controlsAnimTask = Task.WhenAll(
                    topControlsLayout.TranslateTo(0, 0),
                    bottomControlsLayout.TranslateTo(0, 0)
                );
                await controlsAnimTask;
                controlsVisible = true;
            }

            // Shown controls always get a fresh countdown, even if they were already visible.
            await hideControlsDelayed();
        }

        private async Task hideControls()
        {
            await controlsAnimTask;
            controlsAnimCancel?.Cancel();

            if (controlsVisible)
            {
                // Moves each bar by its own height: the top bar past the upper edge, the bottom
                // bar past the lower edge.
                controlsAnimTask = Task.WhenAll(
                    topControlsLayout.TranslateTo(0, -topControlsLayout.Height),
                    bottomControlsLayout.TranslateTo(0, bottomControlsLayout.Height)
                );
                await controlsAnimTask;
                controlsVisible = false;
            }
        }

        private async Task hideControlsDelayed()
        {
            try
            {
                controlsAnimCancel = new CancellationTokenSource();
                // A cancel from show or hide makes this throw TaskCanceledException. The catch
                // swallows it, so the skipped hide simply ends.
                await Task.Delay(CONTROLS_DELAY, controlsAnimCancel.Token);
                await hideControls();
            }
            catch (TaskCanceledException) { }
        }
    }
}
