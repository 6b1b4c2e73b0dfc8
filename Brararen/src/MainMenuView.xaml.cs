/*
 * Wires the menu's containers to fade animations, closes opened content through the view model
 * when the overlay is tapped, and preloads views into each container. The left, right and main
 * containers all fade the same containersView, while the dialog container fades only itself.
 */
using System;
using System.Threading.Tasks;
using CalvaVio;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Brararen
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class MainMenuView : ContentView
	{
	    public MainMenuView()
	    {
	        this.InitializeComponent ();

	        // The three content containers share one wrapper view, so a show or hide from any of
	        // them animates containersView.
	        this.leftContainer.ShowAnimation += () => this.showAnimation(this.containersView);
	        this.leftContainer.HideAnimation += () => this.hideAnimation(this.containersView); 
            this.rightContainer.ShowAnimation += () => this.showAnimation(this.containersView);
            this.rightContainer.HideAnimation += () => this.hideAnimation(this.containersView);
            this.mainContainer.ShowAnimation += () => this.showAnimation(this.containersView);
            this.mainContainer.HideAnimation += () => this.hideAnimation(this.containersView);

	        this.dialogContainer.ShowAnimation += () => this.showAnimation(this.dialogContainer);
	        this.dialogContainer.HideAnimation += () => this.hideAnimation(this.dialogContainer);

            var tapGestureRecognizer = new TapGestureRecognizer ();
            tapGestureRecognizer.Tapped += (s, e) =>
			{
				// The BindingContext must be a MainMenuViewModel when a tap arrives; checking
				// CanExecute first makes a tap do nothing while the command is disabled.
				var command = ((MainMenuViewModel)this.BindingContext).CloseOpenedContentCommand;
				if(command.CanExecute (null))
				{
					command.Execute (null);
				}
			};
			this.contentOverlay.GestureRecognizers.Add (tapGestureRecognizer);

			this.leftContainer.PreloadView (typeof(CalendarView));
			this.rightContainer.PreloadView (typeof(AwardsView));
			this.rightContainer.PreloadView (typeof(GameItemsView));
			this.mainContainer.PreloadView (typeof(MediaPlayerView));
			this.dialogContainer.PreloadView (typeof(ActionDialogView));
	    }

		async Task showAnimation(View view)
		{
			view.IsVisible = true;
			// Starting from zero opacity makes each show a full fade-in, even if the view was
			// already partly visible.
			view.Opacity = 0;
			await view.FadeTo (1);
		}

		async Task hideAnimation(View view)
		{
			// Resetting to visible and opaque makes every hide start from a fully shown view.
			view.IsVisible = true;
			view.Opacity = 1;
			// Hiding after the fade keeps the invisible overlay from catching taps; a fade cut off
			// by a newer show or hide leaves the view to that one.
			if (!await view.FadeTo (0))
				view.IsVisible = false;
		}
	}
}
