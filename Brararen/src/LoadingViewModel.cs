/*
 * Base for view models that load data. It keeps loading and error flags for binding, and offers a
 * first load on screen entry and a manual reload, both through PerformLoad. PerformLoad and
 * OnUnload each dispose the current load subscription and every registered subscription before
 * going further.
 */
using System;
using System.Collections.Generic;
using CalvaVio;
using Xamarin.Forms;

namespace Brararen
{
	public abstract class LoadingViewModel : BaseViewModel
    {
        /// <summary>
        /// Disposed and emptied on every reload and on unload; anything that must outlive a reload
        /// belongs elsewhere.
        /// </summary>
        readonly protected List<IDisposable> Subscriptions = new List<IDisposable> ();
        protected IDisposable LoadSubscription;

        bool isLoading;
        public bool IsLoading
        {
            get { return isLoading; }
		    set
		    {
		        isLoading = value;
		        // Raises both names because IsNotLoading is derived from this field and has no
		        // notification of its own.
		        OnPropertyChanged("IsLoading");
                OnPropertyChanged("IsNotLoading");
		    }
        }

	    public bool IsNotLoading
	    {
	        get { return !IsLoading; }
	        set { IsLoading = !value; }
	    }

        bool hasError;
        public bool HasError
        {
            get { return hasError; }
            set
            {
                hasError = value;
                OnPropertyChanged("HasError");
            }
        }

        public Command ReloadCommand { get; private set; }

	    protected LoadingViewModel()
	    {
	        // A manual reload tries the service first, while the first load on screen entry tries
	        // the local copy first.
	        this.ReloadCommand = new Command(() =>
	        {
	            this.PerformLoad(SyncMode.TryRemoteFallbackLocal);
	        });
	    }

	    public override void OnLoad()
        {
            base.OnLoad();
            this.PerformLoad(SyncMode.TryLocalThanRemote);
	    }

	    public override void OnUnload()
	    {
	        if (LoadSubscription != null)
	        {
	            LoadSubscription.Dispose();
	            LoadSubscription = null;
	        }
            foreach (IDisposable disposable in Subscriptions)
            {
                disposable.Dispose();
            }
            Subscriptions.Clear();

            base.OnUnload();
	    }

	    /// <summary>
	    /// The base only resets state. It starts no work and never sets IsLoading back to false,
	    /// leaving both to overriding code.
	    /// </summary>
	    protected virtual void PerformLoad(SyncMode preferredSyncMode)
	    {
            if (LoadSubscription != null)
            {
                LoadSubscription.Dispose();
                LoadSubscription = null;
            }
            foreach (IDisposable disposable in Subscriptions)
            {
                disposable.Dispose();
            }
            Subscriptions.Clear();

            HasError = false;
            IsLoading = true;
	    }
	}
}
