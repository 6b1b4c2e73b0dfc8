/*
 * Wraps a video track model for a media list. It exposes the default localization's title and
 * video file, the medium cover image, a fallback image from the video set chosen by track Id,
 * download progress and lock state.
 */
using CalvaVio;
using System.Windows.Input;

namespace Brararen
{
	public class VideoTrackViewModel : SelnenoModelViewModel<VideoTrack>, IMediaItemViewModel
	{
		public double dataProgress = -1;

		public string Title
		{
			get { return Model.Localizations.Default.Title; }
		}

		public BasicFile CoverImage
		{
			get { return Model.CoverImage?["medium"]; }
		}

		public string FallbackImage
		{
			get
			{
				// Id modulo the array length keeps the index in range for non-negative Ids, so
				// with 3 images, Id 7 picks index 1.
				return MediaItemsViewModel.VIDEO_LIST_IMAGES[Model.Id % MediaItemsViewModel.VIDEO_LIST_IMAGES.Length];
			}
		}

		public VersionedBasicFile DataFile
		{
			get { return Model.Localizations.Default.Video; }
		}

		public double DataProgress
		{
			get { return dataProgress; }
			set
			{
				dataProgress = value;
				OnPropertyChanged(nameof(DataProgress));
				OnPropertyChanged(nameof(IsProgressVisible));
			}
		}

		public bool IsProgressVisible
		{
			get { return dataProgress >= 0; }
		}

		public bool IsLocked
		{
			get { return Model.IsLocked; }
		}

		public bool IsNotLocked
		{
			get { return !IsLocked; }
		}

		public ICommand OpenOptionsCommand { get; protected set; }

		public VideoTrackViewModel(VideoTrack model, ICommand optionsCommand) : base(model)
		{
			OpenOptionsCommand = optionsCommand;
		}
	}
}
