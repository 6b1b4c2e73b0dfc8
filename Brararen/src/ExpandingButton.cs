/*
 * Wraps a bindable image source, command and command parameter in a view whose only click signal
 * is the Clicked event, raised through SendClicked. The constructor subscribes a handler that runs
 * the bound Command with CommandParameter, but only when a command is set and its CanExecute
 * returns true for that parameter.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Brararen
{
    public class ExpandingButton:View
    {
        // Bindable properties
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(FileImageSource), typeof(ExpandingButton), null, BindingMode.OneWay);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(ExpandingButton), null, BindingMode.OneWay);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(ExpandingButton), null, BindingMode.OneWay);
        
        // Members
        public FileImageSource Source
        {
            get { return (FileImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
        
        public ExpandingButton()
        {
            // This handler is added in the constructor, so it runs before any handler attached
            // later; when Command is null nothing is executed and no error is raised.
            Clicked += (object sender, EventArgs e) => {
                if (Command != null && Command.CanExecute(CommandParameter))
                {
                    Command.Execute(CommandParameter);
                }
            };
        }

        public event EventHandler Clicked;

        /// <summary>
        /// Clicked is raised only through this method; the null-conditional call makes it a no-op
        /// if every handler has been removed.
        /// </summary>
        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
        }

    }
}
