/*
 * Init binds the store's billing service for an activity, BillingConnection fills the service
 * field once the connection is up, and every query or buy goes through getBillingService, which
 * throws until then. Store replies are bundles checked by checkResponse, and purchase JSON becomes
 * a PlayStorePurchase in toPurchase. A buy has two halves: StartPurchase opens the store's screen
 * and returns a waiting task, and ProcessPurchase completes that task from the activity result.
 * The query methods run synchronously and return already finished tasks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Com.Android.Vending.Billing;
using Newtonsoft.Json.Linq;
using Object = Java.Lang.Object;

namespace CalvaVio.Android
{
	/// <summary>
	/// Binds the store's billing service for the activity and runs purchases through it; a buy ends
	/// in the activity result that the activity hands to ProcessPurchase.
	/// </summary>
	public class PurchasesInitService : IPurchasesService
	{
		/// <summary>
		/// Version 3 of the billing interface is requested in every call.
		/// </summary>
		private static readonly int API_VERSION = 3;
		/// <summary>
		/// Tags the buy launched by StartPurchase so ProcessPurchase can tell its result from other
		/// activity results.
		/// </summary>
		private static readonly int REQUEST_CODE = 1001;
		/// <summary>
		/// The response code treated as success in every store reply.
		/// </summary>
		private static readonly int RESULT_OK = 0;
		private static readonly string ITEM_TYPE = "inapp";
		private static readonly string BILLING_DESCRIPTOR = "com.android.vending.billing.IInAppBillingService";

		private readonly BillingConnection connection;
		private Activity activity;
		private IInAppBillingService billingService;
		/// <summary>
		/// Set by StartPurchase, taken and cleared by ProcessPurchase; null while no buy is
		/// waiting.
		/// </summary>
		private TaskCompletionSource<StorePurchase> purchaseCompletion;

		public PurchasesInitService()
		{
			connection = new BillingConnection(this);
		}

		public void Init(Activity activity)
		{
			// A repeated Init first unbinds the earlier activity, so only one connection is held.
			Deinit();
			this.activity = activity;
			activity.BindService(new Intent("com.android.vending.billing.InAppBillingService.BIND").SetPackage("com.android.vending"), connection, Bind.AutoCreate);
		}

		public void Deinit()
		{
			if (activity != null)
			{
				activity.UnbindService(connection);
				activity = null;
				// Android does not call OnServiceDisconnected on an unbind, so the service is
				// cleared here.
				billingService = null;
			}
		}

		/// <summary>
		/// A cancelled or failed buy ends the waiting purchase with none.
		/// </summary>
		public void ProcessPurchase(int requestCode, Result resultCode, Intent data)
		{
			if (requestCode != REQUEST_CODE || purchaseCompletion == null)
			{
				return;
			}
			var completion = purchaseCompletion;
			// Cleared before completing, so a second result with the same request code is ignored.
			purchaseCompletion = null;
			if (resultCode != Result.Ok || data == null || data.GetIntExtra("RESPONSE_CODE", -1) != RESULT_OK)
			{
				completion.SetResult(null);
				return;
			}
			// The purchase JSON and its signature are kept as received.
			completion.SetResult(toPurchase(data.GetStringExtra("INAPP_PURCHASE_DATA"), data.GetStringExtra("INAPP_DATA_SIGNATURE")));
		}

		public Task<Dictionary<ContentLocker, StoreProduct>> GetStoreProducts(List<ContentLocker> contentLockers)
		{
			var products = new Dictionary<ContentLocker, StoreProduct>();
			// Blank ids are dropped and repeats merged: lockers A and B with id x and C with none
			// ask only for x; A and B then map to the same StoreProduct and C gets no entry.
			var skus = contentLockers.Where(locker => !string.IsNullOrEmpty(locker.PlayStoreId)).Select(locker => locker.PlayStoreId).Distinct().ToList();
			// With no ids the store is not asked, so this works even without a connection.
			if (skus.Count == 0)
			{
				return Task.FromResult(products);
			}
			var query = new Bundle();
			query.PutStringArrayList("ITEM_ID_LIST", skus);
			var details = checkResponse(getBillingService().GetSkuDetails(API_VERSION, activity.PackageName, ITEM_TYPE, query));
			// Each detail entry is JSON; its productId keys the map and its price text becomes the
			// product's price.
			var productsBySku = details.GetStringArrayList("DETAILS_LIST").Select(JObject.Parse)
				.ToDictionary(detail => (string)detail["productId"], detail => new StoreProduct { Price = (string)detail["price"] });
			// Lockers whose id the store did not return are left out of the result.
			foreach (var locker in contentLockers.Where(locker => locker.PlayStoreId != null && productsBySku.ContainsKey(locker.PlayStoreId)))
			{
				products[locker] = productsBySku[locker.PlayStoreId];
			}
			return Task.FromResult(products);
		}

		public Task<StorePurchase> StartPurchase(ContentLocker contentLocker)
		{
			var buyIntent = checkResponse(getBillingService().GetBuyIntent(API_VERSION, activity.PackageName, contentLocker.PlayStoreId, ITEM_TYPE, ""));
			var completion = purchaseCompletion = new TaskCompletionSource<StorePurchase>();
			var pendingIntent = (PendingIntent)buyIntent.GetParcelable("BUY_INTENT");
			// The store's screen runs outside this method; the returned task completes only when
			// ProcessPurchase gets the matching result.
			activity.StartIntentSenderForResult(pendingIntent.IntentSender, REQUEST_CODE, new Intent(), 0, 0, 0);
			return completion.Task;
		}

		/// <summary>
		/// Bought content stays owned, so nothing is consumed.
		/// </summary>
		public Task FinishPurchase(StorePurchase purchase)
		{
			return Task.FromResult(true);
		}

		public Task<List<StorePurchase>> RestorePurchases()
		{
			var purchases = new List<StorePurchase>();
			string continuationToken = null;
			// Owned items come in pages; each reply's continuation token asks for the next page,
			// and null ends the loop.
			do
			{
				var owned = checkResponse(getBillingService().GetPurchases(API_VERSION, activity.PackageName, ITEM_TYPE, continuationToken));
				var data = owned.GetStringArrayList("INAPP_PURCHASE_DATA_LIST");
				var signatures = owned.GetStringArrayList("INAPP_DATA_SIGNATURE_LIST");
				// The data and signature lists are paired by index.
				for (var i = 0; i < data.Count; i++)
				{
					purchases.Add(toPurchase(data[i], signatures[i]));
				}
				continuationToken = owned.GetString("INAPP_CONTINUATION_TOKEN");
			}
			while (continuationToken != null);
			return Task.FromResult(purchases);
		}

		private IInAppBillingService getBillingService()
		{
			if (billingService == null)
			{
				throw new PurchaseException("The store's billing service is not connected");
			}
			return billingService;
		}

		private static Bundle checkResponse(Bundle bundle)
		{
			var responseCode = bundle.GetInt("RESPONSE_CODE");
			if (responseCode != RESULT_OK)
			{
				throw new PurchaseException("The store answered " + responseCode);
			}
			return bundle;
		}

		private static StorePurchase toPurchase(string purchaseData, string signature)
		{
			var purchase = JObject.Parse(purchaseData);
			return new PlayStorePurchase
			{
				ProductId = (string)purchase["productId"],
				PurchaseToken = (string)purchase["purchaseToken"],
				PurchaseData = purchaseData,
				DataSignature = signature
			};
		}

		/// <summary>
		/// Extends Java.Lang.Object because Android calls the connection through a Java peer
		/// object.
		/// </summary>
		private class BillingConnection : Object, IServiceConnection
		{
			private readonly PurchasesInitService purchasesInitService;

			public BillingConnection(PurchasesInitService purchasesInitService)
			{
				this.purchasesInitService = purchasesInitService;
			}

			public void OnServiceConnected(ComponentName name, IBinder service)
			{
				// Publishes the service to the outer instance; getBillingService reads this field.
				purchasesInitService.billingService = service.QueryLocalInterface(BILLING_DESCRIPTOR) as IInAppBillingService;
			}

			public void OnServiceDisconnected(ComponentName name)
			{
				purchasesInitService.billingService = null;
			}
		}
	}
}
