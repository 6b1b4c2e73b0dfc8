/*
 * A bindable view with an image source, a command and a parameter, where clicks raised through
 * SendClicked run the command. It mirrors ActionButton, with an image in place of a title.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Brararen
{
    public class IconButton : View
    {
	    public static readonly BindableProperty SourceProperty =
	        BindableProperty.Create("Source", typeof (FileImageSource), typeof (IconButton), null, BindingMode.OneWay);

        public FileImageSource Source
        {
	        get { return (FileImageSource)GetValue(SourceProperty); }
	        set { SetValue(SourceProperty, value); }
	    }

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create("Command", typeof (ICommand), typeof (IconButton), null, BindingMode.OneWay);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create("CommandParameter", typeof(object), typeof(IconButton), null, BindingMode.OneWay);

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public event EventHandler Clicked;

        public IconButton()
            : base()
        {
            // CanExecute is checked with the same parameter later passed to Execute, so a command
            // can refuse per parameter. Without a command nothing runs.
            Clicked += (sender, e) =>
            {
                if (this.Command != null && this.Command.CanExecute(this.CommandParameter))
                {
                    this.Command.Execute(this.CommandParameter);
                }
            };
        }

        /// <summary>
        /// Invokes every Clicked subscriber, including the constructor's handler. With no
        /// subscribers the null-conditional call does nothing.
        /// </summary>
        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
