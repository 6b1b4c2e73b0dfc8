/*
 * Wraps an audio track model for a media list. It exposes the default localization's title and
 * audio file, the medium cover image, a fallback image picked from the track Id, download progress
 * and lock state. The constructor's tale flag chooses between the tale and video fallback image
 * sets, and the caller supplies the options command.
 */
using CalvaVio;
using System.Windows.Input;

namespace Brararen
{
	public class AudioTrackViewModel : SelnenoModelViewModel<AudioTrack>, IMediaItemViewModel
	{
		/// <summary>
		/// A negative value hides progress. Only the DataProgress setter raises change events for
		/// both progress properties.
		/// </summary>
		public double dataProgress = -1;
		private bool tale;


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
				// Id modulo the array length wraps a non-negative Id into range, so with 3 images,
				// Id 7 picks index 1.
				if (tale)
				{
					return MediaItemsViewModel.TALE_LIST_IMAGES[Model.Id % MediaItemsViewModel.TALE_LIST_IMAGES.Length];
				}
				else
				{
					return MediaItemsViewModel.VIDEO_LIST_IMAGES[Model.Id % MediaItemsViewModel.VIDEO_LIST_IMAGES.Length];
				}
			}
		}

		public VersionedBasicFile DataFile
		{
			get { return Model.Localizations.Default.Audio; }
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

		public AudioTrackViewModel(bool tale, AudioTrack model, ICommand optionsCommand) : base(model)
		{
			this.tale = tale;
			OpenOptionsCommand = optionsCommand;
		}
	}
}
