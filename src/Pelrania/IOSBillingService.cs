/*
 * Implements billing on iOS through IOSInAppPurchaseManager. Awake subscribes to transaction
 * completion and store initialisation and requests the product list over the network service. Each
 * completed transaction sends its receipt; the response callback runs the purchase hook and then
 * sets gold from the returned total.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnionAssets.FLE;
using solritor;

namespace Pelrania
{
	public class IOSBillingService : BillingService 
	{
		private IOSBillingService()
		{
			Platform = "ios";
		}

		private void Awake()
		{
			IOSInAppPurchaseManager.instance.addEventListener ("transaction_complete", OnProductPurchased);
			IOSInAppPurchaseManager.instance.addEventListener ("store_kit_initialized", OnBillingConnected);
			NetServiceLocator.GetService().SendRequest(NetRequestFactory.BuildGetProductListRequest(string.Empty, string.Empty));
		}

		public override void Purchase(string sku)
		{
			IOSInAppPurchaseManager.instance.buyProduct (sku);
		}
		
		public override void Cancel(string sku)
		{
		}
		
		public override List<string> GetProductList()
		{
			// Orders SKUs by price parsed as a long, so the store's price strings must be plain
			// integers.
			return IOSInAppPurchaseManager.instance.products.Select(x => x.id).ToList().OrderBy(x => long.Parse(IOSInAppPurchaseManager.instance.GetProductById(x).price)).ToList();
		}
		
		public override void SetupProductList(IList ids)
		{
			foreach (string sku in ids)
			{
				IOSInAppPurchaseManager.instance.addProductId(sku);
			}
			
			IOSInAppPurchaseManager.instance.loadStore();
		}

		public override string GetProductName(string sku)
		{
			return IOSInAppPurchaseManager.instance.GetProductById(sku).title;
		}
		
		public override string GetProductPrice(string sku)
		{
			return IOSInAppPurchaseManager.instance.GetProductById(sku).price;
		}
		
		protected override void LogBillingResponse(string title, string response, bool success = true)
		{
			base.LogBillingResponse(title, response, success);
		}
		
		protected override void OnProcessingPurchasedProduct(object obj)
		{
			base.OnProcessingPurchasedProduct(obj);
		}
			
		/// <summary>
		/// The request goes out and the purchase is logged as successful at once, before any
		/// response; the hook and the gold update wait for the callback.
		/// </summary>
		protected override void OnProductPurchased(CEvent e)
		{
			IOSStoreKitResponse result = e.data as IOSStoreKitResponse;
			NetRequest req = NetRequestFactory.BuildProcessPurchaseRequest(result.receipt);
			req.Callback += response =>
			{
				OnProcessingPurchasedProduct(result);
				UpdateGold(int.Parse(response["gold"].ToString()));
			};
			NetServiceLocator.GetService().SendRequest(req);
			LogBillingResponse("Purchase response", (result.productIdentifier + " " + result.receipt), true);
		}
		
		/// <summary>
		/// Shows the store's error description in a native message after the base hook.
		/// </summary>
		protected override void OnPurchaseFailed(CEvent e)
		{
			base.OnPurchaseFailed(e);
			IOSStoreKitResponse result = e.data as IOSStoreKitResponse;
			IOSMessage.Create("error", result.error.description);
		}

		/// <summary>
		/// Unsubscribes so the connection is logged once per subscription.
		/// </summary>
		protected override void OnBillingConnected(CEvent e)
		{
			IOSInAppPurchaseManager.instance.removeEventListener("store_kit_initialized", OnBillingConnected);
			LogBillingResponse("Connection response", string.Empty, true);
		}
	}
}
