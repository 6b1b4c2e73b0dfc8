// Stand-in for the store's in-app billing service, bound through the stand-in host for the billing
// intent. It answers unpaid: nothing is owned and a buy ends cancelled. Only a test's own call to
// ApproveNextPurchase makes the next buy succeed.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Com.Android.Vending.Billing;

namespace PlayStore
{
	public class PlayStoreBillingService : Service
	{
		/// <summary>
		/// Every call to IsBillingSupported, GetSkuDetails, GetBuyIntent and GetPurchases answers
		/// 0, whatever the version or type. GetSkuDetails gives every SKU the same made-up price.
		/// The real service can refuse.
		/// </summary>
		public static readonly string BIND_ACTION = "com.android.vending.billing.InAppBillingService.BIND";

		private static readonly List<string> ownedPurchases = new List<string>();
		private static bool approveNextPurchase;

		public static void ApproveNextPurchase()
		{
			approveNextPurchase = true;
		}

		public override IBinder OnBind(Intent intent)
		{
			var binder = new Binder();
			binder.AttachInterface(new Billing(binder), "com.android.vending.billing.IInAppBillingService");
			return binder;
		}

		private class Billing : Java.Lang.Object, IInAppBillingService
		{
			private const int RESULT_OK = 0;
			private const int RESULT_USER_CANCELED = 1;

			private readonly IBinder binder;

			public Billing(IBinder binder)
			{
				this.binder = binder;
			}

			public IBinder AsBinder()
			{
				return binder;
			}

			public int IsBillingSupported(int apiVersion, string packageName, string type)
			{
				return RESULT_OK;
			}

			public Bundle GetSkuDetails(int apiVersion, string packageName, string type, Bundle skusBundle)
			{
				var details = skusBundle.GetStringArrayList("ITEM_ID_LIST")
					.Select(sku => "{\"productId\":\"" + sku + "\",\"type\":\"" + type + "\",\"price\":\"0,99 €\",\"title\":\"" + sku + "\"}")
					.ToList();
				var bundle = response(RESULT_OK);
				bundle.PutStringArrayList("DETAILS_LIST", details);
				return bundle;
			}

			public Bundle GetBuyIntent(int apiVersion, string packageName, string sku, string type, string developerPayload)
			{
				var bundle = response(RESULT_OK);
				bundle.PutParcelable("BUY_INTENT", new PendingIntent(new IntentSender(() => buy(packageName, sku))));
				return bundle;
			}

			public Bundle GetPurchases(int apiVersion, string packageName, string type, string continuationToken)
			{
				var bundle = response(RESULT_OK);
				lock (ownedPurchases)
				{
					bundle.PutStringArrayList("INAPP_PURCHASE_DATA_LIST", ownedPurchases.ToList());
					// Each signature is an empty string. The real store signs every purchase's
					// data with the app's key.
					bundle.PutStringArrayList("INAPP_DATA_SIGNATURE_LIST", ownedPurchases.Select(purchase => "").ToList());
				}
				Host.Print("store: " + ownedPurchases.Count + " purchases owned");
				return bundle;
			}

			public int ConsumePurchase(int apiVersion, string packageName, string purchaseToken)
			{
				lock (ownedPurchases)
				{
					ownedPurchases.RemoveAll(purchase => purchase.Contains("\"" + purchaseToken + "\""));
				}
				return RESULT_OK;
			}

			private static System.Tuple<Result, Intent> buy(string packageName, string sku)
			{
				if (!approveNextPurchase)
				{
					Host.Print("store: purchase of " + sku + " cancelled, nothing paid");
					return System.Tuple.Create(Result.Canceled, new Intent().PutExtra("RESPONSE_CODE", RESULT_USER_CANCELED));
				}
				approveNextPurchase = false;
				var purchase = "{\"packageName\":\"" + packageName + "\",\"productId\":\"" + sku + "\",\"purchaseToken\":\"token-" + System.Guid.NewGuid() + "\",\"purchaseState\":0}";
				lock (ownedPurchases)
				{
					ownedPurchases.Add(purchase);
				}
				Host.Print("store: purchased " + sku);
				return System.Tuple.Create(Result.Ok, new Intent().PutExtra("RESPONSE_CODE", RESULT_OK).PutExtra("INAPP_PURCHASE_DATA", purchase).PutExtra("INAPP_DATA_SIGNATURE", ""));
			}

			private static Bundle response(int code)
			{
				var bundle = new Bundle();
				bundle.PutInt("RESPONSE_CODE", code);
				return bundle;
			}
		}
	}
}
