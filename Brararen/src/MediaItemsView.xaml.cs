/*
 * Forwards each list selection to the bound view model's tap command, then clears the selection.
 */
using Xamarin.Forms;

namespace Brararen
{
	public partial class MediaItemsView : global::Xamarin.Forms.ContentView
	{
		public MediaItemsView ()
		{
			this.InitializeComponent ();
			listView.ItemSelected += (sender, e) => {
				// Clearing the selection below raises this event again with a null item, which is
				// ignored here.
				if (e.SelectedItem == null) {
					return;
				}
				if (((MediaItemsViewModel)BindingContext).ItemTappedCommand.CanExecute (e.SelectedItem)) {
					((MediaItemsViewModel)BindingContext).ItemTappedCommand.Execute (e.SelectedItem);
				}

				listView.SelectedItem = null;
			};
		}
	}
}
