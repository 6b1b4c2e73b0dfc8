/*
 * Two list-item view models wrap game stubs, one for pexeso and one for quiz, and expose what a
 * game list cell shows: title, lock state, content locker, a medium cover image and a fallback
 * image picked by id. The pexeso item reads its locker from the model and builds a playable view
 * model from the model id. The quiz item takes its locker from the caller and offers no view model
 * to launch.
 */
using System.Collections.Generic;
using CalvaVio;
using Xamarin.Forms;

namespace Brararen {
	public class PexesoItemViewModel : SelnenoModelViewModel<PexesoGameStub>, IGameItemViewModel {
		public string Title { get { return Model.Localizations.Default.Title; } }
		public bool IsLocked { get { return Model.IsLocked; } }
		public ContentLocker ContentLocker { get { return Model.ContentLocker; } }
		/// <summary>
		/// Yields null when the model or its cover image set is null; otherwise takes the "medium"
		/// entry.
		/// </summary>
		public BasicFile CoverImage { get { return Model?.CoverImage? ["medium"]; } }
		/// <summary>
		/// The id picks a fixed image in rotation, e.g. id 7 with 5 images gives index 2.
		/// </summary>
		public string FallbackImage { get { return MediaItemsViewModel.TALE_LIST_IMAGES [Model.Id % MediaItemsViewModel.TALE_LIST_IMAGES.Length]; } }

		/// <summary>
		/// Each read builds a new game view model for this stub's id.
		/// </summary>
		public BaseViewModel PlayGameViewModel { get { return new PexesoGameViewModel (Model.Id); } }
		public BaseViewModel PlayPreviewGameViewModel { get { return null; } }

		public PexesoItemViewModel (PexesoGameStub model) : base (model) {}
	}

	public class QuizItemViewModel : SelnenoModelViewModel<QuizGameStub>, IGameItemViewModel {
		ContentLocker locker;
		readonly List<int> ids;

		public string Title { get { return Model.Localizations.Default.Title; } }
		public bool IsLocked { get { return Model.IsLocked; } }
		/// <summary>
		/// Comes from the constructor argument rather than from the model, unlike the pexeso item.
		/// </summary>
		public ContentLocker ContentLocker { get { return locker; } }
		public BasicFile CoverImage { get { return Model?.CoverImage? ["medium"]; } }
		public string FallbackImage { get { return MediaItemsViewModel.TALE_LIST_IMAGES [Model.Id % MediaItemsViewModel.TALE_LIST_IMAGES.Length]; } }

		public BaseViewModel PlayGameViewModel { get { return null; } }
		public BaseViewModel PlayPreviewGameViewModel { get { return null; } }

		public QuizItemViewModel (QuizGameStub model, ContentLocker locker, List<int> ids) : base (model) {
			this.ids = ids;
			this.locker = locker;
		}
    }

}
