/*
 * Shows either a loading message or an error message with a retry button, switching between them
 * through four bindable properties. Each public accessor reads and writes through the
 * Xamarin.Forms binding store, and OnPropertyChanged copies changes into the child views declared
 * in the XAML. HasError decides which text the single label shows and whether the indicator or the
 * retry button is visible.
 */
using Xamarin.Forms;
using Brararen.Properties;
using Xamarin.Forms.Xaml;

namespace Brararen
{
	public partial class EmbeddedLoadingView : StackLayout
	{
		/// <summary>
		/// Defaults to an empty string and binds one way; no validation, coercion or change
		/// callbacks are given, so all reaction to changes lives in OnPropertyChanged.
		/// </summary>
		public static readonly BindableProperty LoadingTextProperty = BindableProperty.Create (
			                                                              propertyName: "LoadingText",
			                                                              returnType: typeof(string),
			                                                              declaringType: typeof(EmbeddedLoadingView),
			                                                              defaultValue: string.Empty, 
			                                                              defaultBindingMode: BindingMode.OneWay,
																		  validateValue: null,
																		  propertyChanged: null,
																		  propertyChanging: null,
			                                                              coerceValue: null,
                                                                          defaultValueCreator: null);
        
		public static readonly BindableProperty ErrorTextProperty = BindableProperty.Create (
			                                                            propertyName: "ErrorText",
			                                                            returnType: typeof(string),
			                                                            declaringType: typeof(EmbeddedLoadingView),
			                                                            defaultValue: string.Empty, 
			                                                            defaultBindingMode: BindingMode.OneWay);
		
		/// <summary>
		/// Defaults to false, so a new view starts in loading mode.
		/// </summary>
		public static readonly BindableProperty HasErrorProperty = BindableProperty.Create (
			propertyName: "HasError",
			returnType: typeof(bool),
			declaringType: typeof(EmbeddedLoadingView),
			defaultValue: false, 
			defaultBindingMode: BindingMode.OneWay);
		
		public static readonly BindableProperty RetryCommandProperty = BindableProperty.Create (
		                                                                   "RetryCommand", typeof(Command), typeof(EmbeddedLoadingView), null, BindingMode.OneWay);
		
		public string LoadingText {
			get { return (string)GetValue (LoadingTextProperty); }
			set { SetValue (LoadingTextProperty, value); }
		}
		
		public string ErrorText {
			get { return (string)GetValue (ErrorTextProperty); }
			set { SetValue (ErrorTextProperty, value); }
		}
		
		public bool HasError {
			get { return (bool)GetValue (HasErrorProperty); }
			set { SetValue (HasErrorProperty, value); }
		}
		
		public Command RetryCommand {
			get { return (Command)GetValue (RetryCommandProperty); }
			set { SetValue (RetryCommandProperty, value); }
		}

		public EmbeddedLoadingView()
		{
			InitializeComponent ();
			// Default values raise no property change, so the retry button is hidden here to match
			// the initial HasError of false.
			retryButton.IsVisible = false;
		}

		protected override void OnPropertyChanged(string propertyName = null) {
			base.OnPropertyChanged(propertyName);
			if (propertyName == LoadingTextProperty.PropertyName) {
				// While HasError is true, a new LoadingText is stored but not shown; it appears
				// once HasError turns false.
				if (!HasError) {
					textView.Text = LoadingText;
				}
			}else if (propertyName == ErrorTextProperty.PropertyName) {
				if (HasError) {
					textView.Text = ErrorText;
				}
			}else if (propertyName == HasErrorProperty.PropertyName) {
				// Switching modes re-reads both texts, so for example an ErrorText set earlier in
				// loading mode is shown as soon as HasError becomes true.
				textView.Text = HasError ? ErrorText : LoadingText;
				indicatorView.IsVisible = !HasError;
				retryButton.IsVisible = HasError;
			}else if (propertyName == RetryCommandProperty.PropertyName) {
				// RetryCommand reaches the button only through this branch.
				retryButton.Command = RetryCommand;
		    }
		}
	}
}
