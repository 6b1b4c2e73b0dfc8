/*
 * A bindable view with a title, a command and its parameter. A click raised through SendClicked
 * runs the command. The constructor attaches the command-running handler to Clicked, so whatever
 * calls SendClicked drives the command.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Brararen
{
	public class ActionButton : View
	{
		public static readonly BindableProperty TitleProperty =
			BindableProperty.Create("Title", typeof (string), typeof (ActionButton), null, BindingMode.OneWay);

		public string Title
		{
	        get { return (string)GetValue(TitleProperty); }
	        set { SetValue(TitleProperty, value); }
	    }

		public static readonly BindableProperty CommandProperty =
			BindableProperty.Create("Command", typeof (ICommand), typeof (ActionButton), null, BindingMode.OneWay);

		public ICommand Command
		{
	        get { return (ICommand)GetValue(CommandProperty); }
	        set { SetValue(CommandProperty, value); }
	    }

		public static readonly BindableProperty CommandParameterProperty =
			BindableProperty.Create("CommandParameter", typeof(object), typeof(ActionButton), null, BindingMode.OneWay);

		public object CommandParameter
		{
	        get { return GetValue(CommandParameterProperty); }
	        set { SetValue(CommandParameterProperty, value); }
	    }

		public event EventHandler Clicked;

		public ActionButton() : base()
		{
			// Runs Command only when it is set and CanExecute accepts the current
			// CommandParameter. With no command, the click does nothing beyond other Clicked
			// subscribers.
			Clicked += (sender, e) =>
			{
				if (this.Command != null && this.Command.CanExecute(this.CommandParameter))
				{
					this.Command.Execute(this.CommandParameter);
				}
			};
		}

		public void SendClicked ()
		{
			Clicked?.Invoke(this, EventArgs.Empty);
		}
	}
}
