/*
 * Describes a menu button as an image source, a command and a command parameter. It has no drawing
 * code of its own. A click comes in through SendClicked, which raises Clicked. The constructor
 * subscribes first to Clicked, so the command runs before any handler added later.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Brararen
{	
	public class MenuButton : View
	{	
		public static readonly BindableProperty SourceProperty =
			BindableProperty.Create<MenuButton, FileImageSource>(w => w.Source, default(FileImageSource), BindingMode.OneWay);

		public FileImageSource Source { 
			get { return (FileImageSource)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		public static readonly BindableProperty CommandProperty =
			BindableProperty.Create<MenuButton, ICommand>(w => w.Command, default(ICommand), BindingMode.OneWay);

		public ICommand Command { 
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		public static readonly BindableProperty CommandParameterProperty =
			BindableProperty.Create<MenuButton, object>(w => w.CommandParameter, default(object), BindingMode.OneWay);

		public object CommandParameter { 
			get { return GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value); }
		}

		public event EventHandler Clicked;

		/// <summary>
		/// A null Command, or one whose CanExecute returns false for the current parameter, makes
		/// the click a no-op for the command. Other Clicked subscribers still fire.
		/// </summary>
		public MenuButton ()
		{
			this.Clicked += (sender, e) => {
				if (this.Command != null && this.Command.CanExecute (this.CommandParameter)) {
					this.Command.Execute(this.CommandParameter);
				}
			};		
		}

		/// <summary>
		/// Callers must invoke this to simulate or forward a tap. Setting Command alone never
		/// triggers execution.
		/// </summary>
		public void SendClicked ()
		{	
			if (this.Clicked != null) {
				this.Clicked (this, EventArgs.Empty);
			}
		}
	}	
}
