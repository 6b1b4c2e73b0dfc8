/*
 * Shows either a loading state (message, spinner, optional percentage) or an error state (error
 * message, retry button) inside a StackLayout whose child controls come from XAML. Callers set six
 * bindable properties, and OnPropertyChanged copies each change onto those controls. HasError
 * picks which text is shown and which controls are visible. Both commands are passed straight to
 * their buttons.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalvaVio;

namespace Brararen
{
    public partial class LoadingView : StackLayout
    {
        public LoadingView()
        {
            InitializeComponent();
            // HasError starts false and an unchanged default raises no change callback, so the
            // retry button has to be hidden here.
            retryButton.IsVisible = false;
        }

        public static readonly BindableProperty LoadingTextProperty =BindableProperty.Create<LoadingView, string>(p => p.LoadingText, "");

        public string LoadingText
        {
            get { return (string)GetValue(LoadingTextProperty); }
            set { SetValue(LoadingTextProperty, value); }
        }

        public static readonly BindableProperty ErrorTextProperty =BindableProperty.Create<LoadingView, string>(p => p.ErrorText, "");

        public string ErrorText
        {
            get { return (string)GetValue(ErrorTextProperty); }
            set { SetValue(ErrorTextProperty, value); }
        }

        /// <summary>
        /// Any negative value, including this default of -1, keeps the percentage label hidden.
        /// </summary>
        public static readonly BindableProperty ProgressProperty =BindableProperty.Create<LoadingView, double>(p => p.Progress, -1);

        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        public static readonly BindableProperty HasErrorProperty = BindableProperty.Create<LoadingView, bool>(p => p.HasError, false);

        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            set { SetValue(HasErrorProperty, value); }
        }

        public static readonly BindableProperty RetryCommandProperty =BindableProperty.Create<LoadingView, Command>(p => p.RetryCommand, null);

        public Command RetryCommand
        {
            get { return (Command)GetValue(RetryCommandProperty); }
            set { SetValue(RetryCommandProperty, value); }
        }

        public static readonly BindableProperty CloseCommandProperty =BindableProperty.Create<LoadingView, Command>(p => p.CloseCommand, null);

        public Command CloseCommand
        {
            get { return (Command)GetValue(CloseCommandProperty); }
            set { SetValue(CloseCommandProperty, value); }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // These are plain string comparisons, so renaming a property without updating these
            // names stops its changes reaching the controls.
            if (propertyName == "LoadingText" || propertyName == "ErrorText" || propertyName == "HasError")
            {
                textLabel.Text = HasError ? ErrorText : LoadingText;
                retryButton.IsVisible = HasError;
                loadingIndicator.IsVisible = !HasError;
                // This is recomputed here so that leaving the error state brings the percentage
                // back when Progress is still non-negative.
                progressLabel.IsVisible = !HasError && Progress >= 0;
            }
            else if (propertyName == "Progress")
            {
                progressLabel.IsVisible = !HasError && Progress >= 0;
                // A fraction is expected, and the cast truncates: 0.42 gives "42%", and 0.999
                // gives "99%".
                progressLabel.Text = (int)(Progress * 100) + "%";
            }
            else if (propertyName == "RetryCommand")
            {
                retryButton.Command = RetryCommand;
            }
            else if (propertyName == "CloseCommand")
            {
                closeButton.Command = CloseCommand;
            }
        }
    }
}
