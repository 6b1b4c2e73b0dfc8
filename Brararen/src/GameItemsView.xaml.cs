/*
 * Passes each row chosen in the list to the bound view model's tap command, then clears the
 * selection so the same row can be chosen again.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brararen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GameItemsView : ContentView
    {
        public GameItemsView()
        {
            InitializeComponent();

            listView.ItemSelected += (sender, e) =>
            {
                // Setting SelectedItem to null below raises this event again with a null item, and
                // this check keeps that second event from running the command.
                if (e.SelectedItem == null)
                    return;

                // BindingContext must be a GameItemsViewModel here, or the cast throws.
                var command = ((GameItemsViewModel)BindingContext).ItemTappedCommand;
                if (command.CanExecute(e.SelectedItem))
                    command.Execute(e.SelectedItem);

                listView.SelectedItem = null;
            };
        }
    }
}
