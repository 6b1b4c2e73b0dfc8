/*
 * Shows a dialog whose action buttons are rebuilt from the bindable Entries list whenever that
 * property is set. Each button sends its own entry as the parameter to the EntryCommand it binds
 * from the inherited binding context, and backdrop taps run the context's close command.
 */
using System.Collections.Generic;
using Xamarin.Forms;

using CalvaVio;

namespace Brararen
{
	public partial class ActionDialogView : ContentView
	{
		/// <summary>
		/// Only assigning a new list raises a property change, so adding items to the current list
		/// does not rebuild the buttons.
		/// </summary>
		public static readonly BindableProperty EntriesProperty = BindableProperty.Create("Entries", typeof(List<SelnenoActionDialogViewModel.Entry>), typeof(ActionDialogView), new List<SelnenoActionDialogViewModel.Entry>(), BindingMode.OneWay, null, null);
		public List<SelnenoActionDialogViewModel.Entry> Entries
		{
			get { return (List<SelnenoActionDialogViewModel.Entry>)GetValue(EntriesProperty); }
			set { SetValue(EntriesProperty, value); }
		}
		public ActionDialogView()
		{
			InitializeComponent();
			// close dialog when tapping outside inner content
			var closeTapGesture = new TapGestureRecognizer();
			closeTapGesture.Tapped += (sender, e) => {
				// Requires the BindingContext to be an ActionDialogViewModel; any other context
				// makes this cast yield null.
				var command = (this.BindingContext as ActionDialogViewModel).CloseCommand;
				if (command.CanExecute(null)) command.Execute(null);
			};
			closeView.GestureRecognizers.Add(closeTapGesture);
			// nothing happens when tapping on inner content
			TapGestureRecognizer noCloseTapGesture = new TapGestureRecognizer();
			noCloseTapGesture.Tapped += (sender, e) => { };
			noClosableView.GestureRecognizers.Add(noCloseTapGesture);
			// Builds buttons for the default list, since setting no value raises no property
			// change.
			refreshEntries();
		}
		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == EntriesProperty.PropertyName) refreshEntries();
		}
		private void refreshEntries()
		{
			// Clearing first keeps repeated refreshes from stacking duplicate buttons.
			entriesLayout.Children.Clear();
			foreach(var entry in Entries) {
				var button = new ActionButton() { Title = entry.Title, CommandParameter = entry, HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true) };
				button.SetBinding(ActionButton.CommandProperty, "EntryCommand");
				entriesLayout.Children.Add(button);
				InvalidateMeasure();
				InvalidateLayout();
			}
		}
	}
}
