/*
 * Loads pexeso game stubs, wraps each in an item view model and publishes the list on the main
 * thread. Tapping an unlocked pexeso item pushes its game view model. Tapping a locked one opens
 * an action dialog, which may hold a purchase entry. Dialogs are set through the parent view
 * model, so the parent must be a MainMenuViewModel.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Xamarin.Forms;
using CalvaVio;
using Brararen.Properties;
using System;
using System.Windows.Input;

namespace Brararen {
	[ViewModel (typeof (GameItemsView))]
	public class GameItemsViewModel : HeaderedListViewModel<IGameItemViewModel> {
		public ICommand ItemTappedCommand { get; private set; }

		public BaseViewModel DialogViewModel {
			get {
				// The cast throws if the parent is not a MainMenuViewModel.
				return ((MainMenuViewModel)ParentViewModel).DialogViewModel;
			}
			set {
				((MainMenuViewModel)ParentViewModel).DialogViewModel = value;
			}
		}

		public GameItemsViewModel () {
			ItemTappedCommand = new Command ((viewModel) => {
				// Only pexeso items react to taps; any other item does nothing.
				if (viewModel is PexesoItemViewModel) {
					if (!(viewModel as PexesoItemViewModel).Model.IsLocked)
						Navigation.Push ((viewModel as PexesoItemViewModel).PlayGameViewModel, animated: true);
					else
						DialogViewModel = CreateActionDialog (viewModel as PexesoItemViewModel);
				}
			});
		}

		protected override void	PerformLoad (SyncMode preferredSyncMode) {
			base.PerformLoad (preferredSyncMode);

			// Each emitted stub list is mapped to a new list of item view models.
			var pexesoStubsObservable = SyncLogic.GetStubs<PexesoGameStub> (new List<string> (), preferredSyncMode)
				.Select (pexesoStubs => pexesoStubs.Select (item => new PexesoItemViewModel (item) as IGameItemViewModel).ToList ());

			// Items and IsLoading are set on the main thread because the view binds to them.
			LoadSubscription = pexesoStubsObservable
				.ObserveOn (MainThreadScheduler.Default)
				.Subscribe (items => {
					Items = items;
					IsLoading = false;
				}, error => {
					HasError = true;
				});

		}

		protected ActionDialogViewModel CreateActionDialog (IGameItemViewModel viewModel) {
			var entries = new List<SelnenoActionDialogViewModel.Entry> ();

			// The buy entry is added only for a locked locker with a store product; otherwise the
			// dialog has no entries.
			if (viewModel.ContentLocker != null && viewModel.ContentLocker.Locked && viewModel.ContentLocker.StoreProduct != null) {
				// The label joins the buy text and the product price with a space.
				entries.Add (new SelnenoActionDialogViewModel.Entry (Strings.ButtonBuy + " " + viewModel.ContentLocker.StoreProduct.Price, () => {
					SyncLogic.Purchase (true, viewModel.ContentLocker);
				}, ""));
			}
			return new ActionDialogViewModel (viewModel.Title, entries, true);
		}
	}
}
