/*
 * Declares in-app billing calls as a bound Java interface: checking support, querying SKU details,
 * getting a buy intent, listing purchases page by page with a continuation token, and consuming a
 * purchase.
 */
using System;
using Android.OS;
using Android.Runtime;

namespace Com.Android.Vending.Billing
{
	public interface IInAppBillingService : IInterface, IJavaObject, IDisposable
	{
        int IsBillingSupported(int apiVersion, string packageName, string type);
        Bundle GetSkuDetails(int apiVersion, string packageName, string type, Bundle skusBundle);
        Bundle GetBuyIntent(int apiVersion, string packageName, string sku, string type, string developerPayload);
        Bundle GetPurchases(int apiVersion, string packageName, string type, string continuationToken);
        int ConsumePurchase(int apiVersion, string packageName, string purchaseToken);
	}
}
