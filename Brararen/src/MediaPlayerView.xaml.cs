/*
 * Connects a media player control's tap gesture and progress slider to its MediaPlayerViewModel
 * and routes the player service's video output into this view. Progress and the slider mirror each
 * other: Progress changes move the slider, and user slider moves become normalized seek commands.
 * Call SetVideoTargetView before UnsetVideoTargetView, since the latter restores what the former
 * saved.
 */
using System;
using CalvaVio;
using Xamarin.Forms;

namespace Brararen
{
    public partial class MediaPlayerView : ContentView
    {
        #region BindableProperties


        /// <summary>
        /// Two-way, so a bound view model value flows in and changes made here flow back; defaults
        /// to 0.
        /// </summary>
        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create<MediaPlayerView, float>(p => p.Progress, 0,
                                                            BindingMode.TwoWay);

        public float Progress
        {
            get { return (float)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        #endregion

        #region Private variables

        /// <summary>
        /// True while OnPropertyChanged writes the slider, so the resulting ValueChanged does not
        /// issue a seek.
        /// </summary>
        bool skipProgressChanges;
        MediaPlayerVideoView oldVideoTargetView;

        #endregion

        public MediaPlayerView()
        {
            InitializeComponent();
            var fullscreenTap = new TapGestureRecognizer();
            fullscreenTap.Tapped += (sender, e) =>
            {
                // Assumes BindingContext is a MediaPlayerViewModel; the cast throws otherwise.
                var command = ((MediaPlayerViewModel)BindingContext).FullscreenCommand;
                if (command.CanExecute(null))
                    command.Execute(null);
            };

            videoLayout.GestureRecognizers.Add(fullscreenTap);

            //Value on slider changed
            progressSlider.ValueChanged += (sender, e) =>
            {
                if (skipProgressChanges)
                    return;

                var viewModel = BindingContext as MediaPlayerViewModel;
                // Normalizes the slider position to a fraction, e.g. 50 on a Maximum of 200 sends
                // 0.25.
                viewModel.SeekCommand.Execute((float)(e.NewValue / progressSlider.Maximum));
            };
        }


        public void SetVideoTargetView()
        {
            var playerService = SelnenoInjector.GetService<IMediaPlayerService>();
            // Saved so UnsetVideoTargetView can restore it.
            oldVideoTargetView = playerService.TargetView;
            playerService.TargetView = videoTargetView;
        }

        public void UnsetVideoTargetView()
        {
            var playerService = SelnenoInjector.GetService<IMediaPlayerService>();
            playerService.TargetView = oldVideoTargetView;
            oldVideoTargetView = null;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if(propertyName == ProgressProperty.PropertyName)
            {
                skipProgressChanges = true;
                // Scales the fraction to slider units and truncates, e.g. 0.257 with Maximum 200
                // gives 51.
                this.progressSlider.Value = (Int32)(this.Progress * (float)this.progressSlider.Maximum);
                skipProgressChanges = false;
            }
        }

    }
}
