/*
 * Hosts one child view per view-model type, stacked in the same rectangle, and swaps which one
 * shows whenever ViewModel changes. Each change runs under a one-slot semaphore: it calls
 * OnUnprepareView on the visible views' view models, runs the hide animation and hides every view.
 * It then fetches or creates the view for the new view model's type and shows it with the show
 * animation. During the show animation the view is bound to an animation binding context, and the
 * real view model is bound only afterwards. Animations come from the ShowAnimation and
 * HideAnimation delegates, or from a 250 ms fade of the whole container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace CalvaVio
{
	public class ChildContainerView: Layout<View>
	{
		/// <summary>
		/// Two-way bindable view model; every change to it starts the swap sequence in
		/// OnPropertyChanged.
		/// </summary>
		public static readonly BindableProperty ViewModelProperty = BindableProperty.Create("ViewModel", typeof(BaseViewModel), typeof(ChildContainerView), null, BindingMode.TwoWay);
		public BaseViewModel ViewModel
		{
			get{ return (BaseViewModel)GetValue(ViewModelProperty); }
			set{ SetValue(ViewModelProperty, value);}
		}

		/// <summary>
		/// Defaults to Custom, which awaits the ShowAnimation and HideAnimation delegates. Fade
		/// animates this container's Opacity instead.
		/// </summary>
		public static readonly BindableProperty AnimationProperty = BindableProperty.Create("Animation", typeof(ChildContainerAnimation), typeof(ChildContainerView), ChildContainerAnimation.Custom, BindingMode.TwoWay);
		public ChildContainerAnimation Animation
		{
			get{ return (ChildContainerAnimation)GetValue(AnimationProperty); }
			set{ SetValue(AnimationProperty, value);}
		}

        /// <summary>
        /// With one slot, only one swap runs at a time. OnPropertyChanged is async void, so a
        /// second ViewModel change that arrives during an animation waits here instead of
        /// interleaving.
        /// </summary>
        private readonly SemaphoreSlim viewModelChangeSemaphore;
        /// <summary>
        /// Keeps one view instance per view type; every entry is also in Children.
        /// </summary>
        private readonly IDictionary<Type,View> loadedViews;

        public ChildContainerView()
		{
            viewModelChangeSemaphore = new SemaphoreSlim(1);
            loadedViews = new Dictionary<Type, View>();

            // Stays hidden until the first ViewModel change makes it visible.
            IsVisible = false;

			if(Device.RuntimePlatform == Device.Android)
			{
				GestureRecognizers.Add(new TapGestureRecognizer());
			}
		}

		/// <summary>
		/// Awaited only when Animation is Custom; a null delegate skips that animation.
		/// </summary>
		public Func<Task> ShowAnimation;
		public Func<Task> HideAnimation;

		/// <summary>
		/// Returns the cached view for the type if there is one. Otherwise it builds the view
		/// through its parameterless constructor, adds it to Children hidden and caches it, so
		/// later calls reuse the same instance.
		/// </summary>
		public View PreloadView(Type type)
        { // This method does nothing if the view is already loaded.
			if (loadedViews.ContainsKey(type))
			{
				return loadedViews[type];
			}

			View view = (View)Activator.CreateInstance(type);
			Children.Add(view);
			view.IsVisible = false;

			loadedViews[type] = view;
			return view;
		}

		/// <summary>
		/// Every child gets the full rectangle, so the views sit on top of each other and
		/// visibility picks which one is seen.
		/// </summary>
		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			foreach (var child in Children)
			{
				child.Layout(new Xamarin.Forms.Rectangle(x, y, width, height));
			}
		}

		protected async override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
            if(propertyName == ViewModelProperty.PropertyName)
            {
                try
                {
                    await viewModelChangeSemaphore.WaitAsync();

                    // Made visible first so the hide and show animations can be seen.
                    IsVisible = true;
                    if (loadedViews.Values.FirstOrDefault(v => v.IsVisible) != null)
                    { // Something is visible, so we need to animate its removal.
                        foreach (View visibleView in loadedViews.Values)
                        {
                            if (visibleView.IsVisible)
                            {
                                ((BaseViewModel)visibleView.BindingContext).OnUnprepareView(visibleView);
                            }
                        }
                        // The hide animation runs only after every visible view model has been
                        // told via OnUnprepareView.
                        await performHideAnimation();
                        // Hides every cached view, not just the ones that were visible.
                        foreach (View visibleView in loadedViews.Values)
                        {
                            visibleView.IsVisible = false;
                        }
                    }
                    if (ViewModel != null)
                    {
                        // A newer view model set during the animation must not be bound to this view.
                        var viewModel = ViewModel;
                        // The view gets the animation binding context while its show animation
                        // plays; the real view model is bound only afterwards.
                        View view = PreloadView(getViewType(ViewModel));
                        view.BindingContext = ViewModel.CreateAnimationBindingContext();
                        ViewModel.OnPrepareView(view);
                        view.IsVisible = true;
                        await performShowAnimation();
                        view.BindingContext = viewModel;
                    }
                    // Collapses the container when the swap ends with no view model.
                    IsVisible = ViewModel != null;
                }
                catch (NullReferenceException) { // This shouldn't happen anymore, but better safe than sorry.
                    foreach (View views in loadedViews.Values)
                    {
                        views.IsVisible = false;
                    }
                    await performHideAnimation();
                    IsVisible = false;
                }
                finally
                {
                    // Released in finally, so an exception does not leave later ViewModel changes
                    // waiting forever.
                    viewModelChangeSemaphore.Release();
                }
            }
		}

		/// <summary>
		/// Every view model class shown here must carry ViewModelAttribute; without it, attribute
		/// is null and the next line throws.
		/// </summary>
		private static Type getViewType(BaseViewModel viewModel)
		{
            ViewModelAttribute attribute = viewModel.GetType().GetTypeInfo().GetCustomAttribute<ViewModelAttribute>();
            return attribute.ViewType;
		}

		private async Task performShowAnimation()
		{
            switch(Animation){
                case ChildContainerAnimation.Custom:
                    if(ShowAnimation != null){
                        await ShowAnimation();
                    }
                    break;
                case ChildContainerAnimation.Fade:
                    // Opacity is reset to 0 so the fade to 1 over 250 ms always starts from
                    // transparent.
                    Opacity = 0;
                    await this.FadeTo(1, 250);
                    break;
            }
		}

		private async Task performHideAnimation()
		{
            switch (Animation){
                case ChildContainerAnimation.Custom:
                    if(HideAnimation != null){
                        await HideAnimation();
                    }
                    break;
                case ChildContainerAnimation.Fade:
                    // Opacity is reset to 1 so the fade out to 0 starts from opaque.
                    Opacity = 1;
                    await this.FadeTo(0, 250);
                    break;
            }
		}
	}
}
