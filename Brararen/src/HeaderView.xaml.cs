/*
 * Builds a header from its XAML layout and exposes Title and BackCommand as bindable properties.
 * It copies each value onto the inner title label or back button whenever that property changes.
 * Both properties bind one way, with null as the default.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalvaVio;

namespace Brararen
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HeaderView : BgContainerView
	{	
		public static readonly BindableProperty BackCommandProperty =
			BindableProperty.Create<HeaderView, Command>(w => w.BackCommand, default(Command), BindingMode.OneWay);

		public Command BackCommand { 
			get { return (Command)GetValue(BackCommandProperty); }
			set { SetValue(BackCommandProperty, value); }
		}

		public static readonly BindableProperty TitleProperty =
			BindableProperty.Create<HeaderView, string>(w => w.Title, default(string), BindingMode.OneWay);

		public string Title { 
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		public HeaderView()
		{	
			InitializeComponent();
		}

		/// <summary>
		/// This runs only on changes, so the controls keep their XAML state until a value is set or
		/// bound. They exist only after InitializeComponent has run.
		/// </summary>
		protected override void OnPropertyChanged (string propertyName = null)
		{
			base.OnPropertyChanged (propertyName);

			if (propertyName == BackCommandProperty.PropertyName) {
				backButton.Command = BackCommand;
			} else if (propertyName == TitleProperty.PropertyName) {
				titleLabel.Text = Title;
			}
		}
	}
}
