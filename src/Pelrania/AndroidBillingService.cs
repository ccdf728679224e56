/*
 * Implements billing on Android through the AndroidInAppPurchaseManager singleton. Awake
 * subscribes to purchase, consume and setup events and requests the product list over the network
 * service. When setup succeeds it requests product details, and once they arrive every purchase in
 * the store inventory is sent for verification. Verification sends the purchase's original JSON;
 * its response consumes the item in the store and sets gold to the returned total.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnionAssets.FLE;
using solritor;

namespace Pelrania
{
	public class AndroidBillingService : BillingService 
	{
		private AndroidBillingService()
		{
			Platform = "android";
		}

		private void Awake()
		{
			SA_Singleton<AndroidInAppPurchaseManager>.instance.addEventListener("on_product_purchased", OnProductPurchased);
			SA_Singleton<AndroidInAppPurchaseManager>.instance.addEventListener("on_product_consumed", OnProductConsumed);
			SA_Singleton<AndroidInAppPurchaseManager>.instance.addEventListener("on_billing_setup_finished", OnBillingConnected);
			// Locale and currency go out as empty strings here, while the web service fills both.
			NetServiceLocator.GetService().SendRequest(NetRequestFactory.BuildGetProductListRequest(string.Empty, string.Empty));
		}
		
		public override void Purchase(string sku)
		{
			SA_Singleton<AndroidInAppPurchaseManager>.instance.purchase(sku);
		}
		
		private void Consume(string sku)
		{
			SA_Singleton<AndroidInAppPurchaseManager>.instance.consume(sku);
		}
		
		public override void Cancel(string sku)
		{
		}
		
		public override List<string> GetProductList()
		{
			// Returns SKUs in ascending order of priceAmountMicros parsed as a long, so a 990000
			// product comes before a 4900000 one.
			return SA_Singleton<AndroidInAppPurchaseManager>.instance.inventory.products.Select(x => x.SKU).ToList().OrderBy(x => long.Parse(SA_Singleton<AndroidInAppPurchaseManager>.instance.inventory.GetProductDetails(x).priceAmountMicros)).ToList();
		}

		/// <summary>
		/// Registers each id with the store and then loads it; each element of ids must be a string
		/// because foreach casts it.
		/// </summary>
		public override void SetupProductList(IList ids)
		{
			foreach (string sku in ids)
			{
				SA_Singleton<AndroidInAppPurchaseManager>.instance.addProduct(sku);
			}
			SA_Singleton<AndroidInAppPurchaseManager>.instance.loadStore();
		}

		public override string GetProductName(string sku)
		{
			// The store's description text serves as the product name.
			return SA_Singleton<AndroidInAppPurchaseManager>.instance.inventory.GetProductDetails(sku).description;
		}
		
		public override string GetProductPrice(string sku)
		{
			return SA_Singleton<AndroidInAppPurchaseManager>.instance.inventory.GetProductDetails(sku).price;
		}
		
		protected override void LogBillingResponse(string title, string response, bool success = true)
		{
			base.LogBillingResponse(title, response, success);
		}
		
		/// <summary>
		/// Expects a GooglePurchaseTemplate; the base hook runs before the purchase goes out for
		/// verification.
		/// </summary>
		protected override void OnProcessingPurchasedProduct(object obj)
		{
			GooglePurchaseTemplate purchase = obj as GooglePurchaseTemplate;
			base.OnProcessingPurchasedProduct(obj);
			VerifyPurchaseWithServer(purchase);
		}
		
		protected void OnProcessingConsumeProduct(object obj)
		{}
			
		/// <summary>
		/// On success the purchase goes on to verification; response -1005 goes to
		/// OnPurchaseFailed, and any other failure shows a native message. Every outcome is logged.
		/// </summary>
		protected override void OnProductPurchased(CEvent e)
		{
			BillingResult result = e.data as BillingResult;
			if (result.isSuccess)
			{
				OnProcessingPurchasedProduct(result.purchase);
			}
			else
			{
				if (result.response == -1005)
				{
					OnPurchaseFailed(e);
				}
				else
				{
					AndroidMessage.Create("Product purchase failed", result.response + " " + result.message);
				}
			}
			LogBillingResponse("Purchase response", result.response + " " + result.message, result.isSuccess);
		}
		
		protected void OnProductConsumed(CEvent e)
		{
			BillingResult result = e.data as BillingResult;
			if (result.isSuccess)
			{
			}
			else
			{
				AndroidMessage.Create("Product consume failed", result.response + " " + result.message);
			}
			LogBillingResponse("Consume response", result.response + " " + result.message, result.isSuccess);
		}
		
		/// <summary>
		/// Removes itself so it handles setup once per subscription; on success it subscribes to
		/// the details event before requesting details, so the completion event is not missed.
		/// </summary>
		protected override void OnBillingConnected(CEvent e)
		{
			BillingResult result = e.data as BillingResult;
			SA_Singleton<AndroidInAppPurchaseManager>.instance.removeEventListener("on_billing_setup_finished", OnBillingConnected);
			if (result.isSuccess)
			{
				SA_Singleton<AndroidInAppPurchaseManager>.instance.addEventListener("on_retrieve_produc_finished", OnRetriveProductsFinised);
				SA_Singleton<AndroidInAppPurchaseManager>.instance.retrieveProducDetails();
			}
			LogBillingResponse("Connection response", result.response + " " + result.message, result.isSuccess);
		}
		
		/// <summary>
		/// Unsubscribes after one result; only success goes on to resend inventory purchases.
		/// </summary>
		protected override void OnRetriveProductsFinised(CEvent e)
		{
			BillingResult result = e.data as BillingResult;
			SA_Singleton<AndroidInAppPurchaseManager>.instance.removeEventListener("on_retrieve_produc_finished", OnRetriveProductsFinised);
			if (result.isSuccess)
			{
				UpdateStoreData();
			}
			else
			{
				AndroidMessage.Create("Retrieve products response", result.response + " " + result.message);
			}
			LogBillingResponse("Retrieve products response", result.response + " " + result.message, result.isSuccess);
		}
		
		protected override void UpdateStoreData()
		{
			foreach (GooglePurchaseTemplate purchase in SA_Singleton<AndroidInAppPurchaseManager>.instance.inventory.purchases)
			{
				VerifyPurchaseWithServer(purchase);
			}
		}

		/// <summary>
		/// Consume and the gold update run only in the request callback, so the item stays in the
		/// store inventory until the response arrives; the response's gold value replaces the
		/// current gold rather than adding to it.
		/// </summary>
		protected void VerifyPurchaseWithServer(GooglePurchaseTemplate purchase)
		{
			NetRequest req = NetRequestFactory.BuildConsumePurchaseRequest(purchase.originalJson);
			req.Callback += response =>
			{
				Consume(purchase.SKU);
				UpdateGold(int.Parse(response["gold"].ToString()));
			};
			NetServiceLocator.GetService().SendRequest(req);
		}
	}
}
