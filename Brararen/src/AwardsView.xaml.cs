/*
 * Forwards each tapped list item to the bound view model's ItemCommand, then clears the selection.
 */
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Brararen
{
	public partial class AwardsView : ContentView
	{
		public AwardsView()
		{
			InitializeComponent();

            listView.ItemSelected += (sender, e) => 
            {
                // Clearing the selection below raises this event again with null, and that call is
                // skipped here.
                if(e.SelectedItem == null) return; 
                var cmd = ((AwardsViewModel)BindingContext).ItemCommand;
                if(cmd.CanExecute(e.SelectedItem))
                    cmd.Execute(e.SelectedItem);
                listView.SelectedItem=null;
            };
        }
	}
}
