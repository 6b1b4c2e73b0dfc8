/*
 * Adds a replaceable item list to the headered loading view model and reloads, remote first, when
 * purchases arrive. Bursts are throttled, so only the last event before a 650 ms quiet gap
 * triggers a load.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using CalvaVio;
using Xamarin.Forms;

namespace Brararen
{
	public abstract class HeaderedListViewModel<T> : HeaderedViewModel where T : class
	{
		List<T> items = new List<T>();

		public List<T> Items {
			get {
				return items;
			}
			set {
				items = value;
				OnPropertyChanged ("Items");
			}
		}

        /// <summary>
        /// Held outside Subscriptions, since PerformLoad disposes that list and would cancel this
        /// feed on the first reload it causes.
        /// </summary>
        IDisposable purchaseSubscription;

        public override void OnLoad()
        {
            base.OnLoad();

			purchaseSubscription = SyncLogic.PurchasesObservable
                .ObserveOn(MainThreadScheduler.Default)
                .Throttle(TimeSpan.FromMilliseconds(650))
                .Subscribe(purchase =>
                {
                    PerformLoad(SyncMode.TryRemoteFallbackLocal);
                });
        }

        public override void OnUnload()
        {
            purchaseSubscription?.Dispose();

            base.OnUnload();
        }
	}
}
