/*
 * Drives a NavigationPage stack of view-model-backed pages. Init builds the root page. Push
 * creates a view for a view model, calls OnPrepareView, pushes a BaseViewModelPage, then binds the
 * real view model and calls OnLoad. Pop reads the view model back from the current page's content
 * binding context, calls OnUnprepareView, pops the page, calls OnUnload and releases the view.
 * viewModelViews links each live view model to its view from acquireView until releaseView. Init
 * must run first, because Push, Pop and CanPop all use targetPage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Reflection;

using Xamarin.Forms;

namespace CalvaVio
{
    public class NavigationServiceImpl: INavigationService
    {
        /// <summary>
        /// Released views, stacked by view type.
        /// </summary>
        private readonly IDictionary<Type, Stack<View>> viewsCache = new Dictionary<Type, Stack<View>>();
        private readonly IDictionary<BaseViewModel, View> viewModelViews = new Dictionary<BaseViewModel, View>();

        internal NavigationPage targetPage;
        private BaseViewModel rootViewModel;
        /// <summary>
        /// Here OnLoad runs before the real binding context is set, which is the reverse of Push.
        /// </summary>
        public NavigationPage Init(BaseViewModel rootViewModel)
        {
            this.rootViewModel = rootViewModel;
            View view = acquireView(rootViewModel); // We know view isn't in cache yet, so no need to preload.
            rootViewModel.OnPrepareView(view);
            rootViewModel.OnLoad();
            targetPage = new NavigationPage(new BaseViewModelPage(this, view));
            view.BindingContext = rootViewModel;
            return targetPage;
        }



        public async Task Push(BaseViewModel viewModel, bool animated = true)
        {
            View view = acquireView(viewModel);
            viewModel.OnPrepareView(view);
            await targetPage.PushAsync(new BaseViewModelPage(this, view), animated);
            // Until this point the view still holds the animation binding context set in
            // acquireView.
            view.BindingContext = viewModel;// Attach binding context after push to allow animation bindings to initialize.
            viewModel.OnLoad();
        }

        public async Task<BaseViewModel> Pop(bool animated = true)
        {
            // Assumes every page on the stack is a BaseViewModelPage whose content is bound to its
            // view model.
            BaseViewModelPage currentPage = (BaseViewModelPage)targetPage.CurrentPage;
            BaseViewModel viewModel = (BaseViewModel)currentPage.Content.BindingContext;
            viewModel.OnUnprepareView(currentPage.Content);
            await targetPage.PopAsync(animated);
            // OnUnload runs only after the pop animation finishes; then the view is let go.
            viewModel.OnUnload();
            releaseView(viewModel);
            return viewModel;
        }

        public bool CanPop()
        {
            // A count above one means the root page can never be popped.
            return targetPage.Navigation.NavigationStack.Count > 1;
        }


        /// <summary>
        /// Builds a view of the view model's attributed view type through its parameterless
        /// constructor. It gives the view the animation binding context and records the pair so
        /// releaseView can find it later.
        /// </summary>
        private View acquireView(BaseViewModel viewModel)
        {
            View view = null;
            Type viewType = getViewType(viewModel);
            if (viewsCache.ContainsKey(viewType) && viewsCache[viewType].Count > 0)
            {
                view = viewsCache[viewType].Pop();
            }
            view = (View)Activator.CreateInstance(viewType);
            view.BindingContext = viewModel.CreateAnimationBindingContext();
            viewModelViews[viewModel] = view;
            return view;
        }

        private void releaseView(BaseViewModel viewModel)
        {

            // Throws KeyNotFoundException if the view model was never acquired or has already been
            // released.
            View view = viewModelViews[viewModel];
            Type viewType = getViewType(viewModel);
            if (!viewsCache.ContainsKey(viewType))
            {
                viewsCache[viewType] = new Stack<View>();
            }
            view.BindingContext = null; // We have to set the binding context to null before queueing the item in the cache, that way the queued item won't block subsequent binding on another view model.
            viewModelViews.Remove(viewModel);
            viewsCache[viewType].Push(view);
        }

        private Type getViewType(BaseViewModel viewModel)
        {
            ViewModelAttribute attribute = viewModel.GetType().GetTypeInfo().GetCustomAttribute<ViewModelAttribute>();
            return attribute.ViewType;
        }
    }

    /// <summary>
    /// Page wrapper that hides the navigation bar and routes the hardware Back button through the
    /// view model first.
    /// </summary>
    class BaseViewModelPage : ContentPage
    {
        private readonly NavigationServiceImpl navigationService;

        public BaseViewModelPage(NavigationServiceImpl navigationService, View content)
        {
            this.navigationService = navigationService;
            NavigationPage.SetHasNavigationBar(this, false);

            Content = content;
        }

        protected override bool OnBackButtonPressed()
        {
            // Back goes first to the view model. If it returns true, nothing else happens.
            // Otherwise the page is popped when more than the root remains, and only on the root
            // does default handling run.
            BaseViewModel viewModel = (BaseViewModel)Content.BindingContext;
            if (viewModel.OnBackPressed())
            {
                // View model intercepted Back Press.
                return true;
            }
            else if (this.navigationService.CanPop())
            {
                this.navigationService.Pop();
                return true;
            }

            return base.OnBackButtonPressed();
        }
    }
}
