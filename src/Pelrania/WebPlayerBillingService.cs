/*
 * Implements billing for the web build through Facebook payments. Awake subscribes to payment
 * completion, asks the Graph API for the user's currency and then requests the product list for
 * the current locale and that currency. SetupProductList turns the returned entries into
 * ProductDetails keyed by id, and Purchase opens a payment for the product's URL. A completed
 * payment with no error fields goes to verification, whose response sets the gold total.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnionAssets.FLE;
using solritor;

namespace Pelrania
{
	public class WebPlayerBillingService : BillingService 
	{
		private Dictionary<string, ProductDetails> Products = new Dictionary<string, ProductDetails>();
		/// <summary>
		/// Kept when the currency lookup fails or returns no user_currency.
		/// </summary>
		private string Currency = "USD";
		
		private WebPlayerBillingService()
		{
			Platform = "web";
		}

		private void Awake()
		{
			SA_Singleton<SPFacebook>.instance.OnPaymentCompleteAction += OnPaymentComplete;
			FB.API("/me?fields=currency", Facebook.HttpMethod.GET, (FBResult result) => 
			{
				if (result.Error == null)
				{
					UnityEngine.Debug.Log(result.Text);
					IDictionary dic = (IDictionary)MiniJSON.Json.Deserialize(result.Text);
					if (dic.Contains("currency") && dic["currency"] != null)
					{
						IDictionary currencyDic	= (IDictionary)dic["currency"];
						if (currencyDic.Contains("user_currency") && currencyDic["user_currency"] != null)
						{
							Currency = currencyDic["user_currency"].ToString();
						}
					}
				}
				else
				{
					UnityEngine.Debug.Log("error: " + result.Error);
				}
				// Sent in both branches, so the product list is requested even when the currency
				// lookup fails.
				NetServiceLocator.GetService().SendRequest(NetRequestFactory.BuildGetProductListRequest(FacebookServiceLocator.GetService().Locale, Currency));
			});
		}

		public override void Purchase(string sku)
		{
			// The sku must be a key loaded by SetupProductList, or the dictionary lookup throws
			// KeyNotFoundException.
			SA_Singleton<SPFacebook>.instance.Pay(Products[sku].URL, 1);
		}
		
		private void OnPaymentComplete(FBResult result)
		{
			if (result.Error == null)
			{
				IDictionary dic = (IDictionary)MiniJSON.Json.Deserialize (result.Text);
				// A result whose JSON holds error_code or error_message is dropped without
				// verification.
				if (!dic.Contains("error_code") && !dic.Contains("error_message"))
				{
					VerifyPurchaseWithServer(result.Text);
				}
			}
			else
			{
			}
		}
		
		private void VerifyPurchaseWithServer(string json)
		{
			NetRequest req = NetRequestFactory.BuildProcessPurchaseRequest(json);
			req.Callback += response =>
			{
				UpdateGold(int.Parse(response["gold"].ToString()));
			};
			NetServiceLocator.GetService().SendRequest(req);
		}

		public override void Cancel(string sku)
		{
		}

		public override List<string> GetProductList()
		{
			return Products.Keys.ToList();
		}

		public override void SetupProductList(IList products)
		{
			// Replaces the whole dictionary; each element must be a dictionary holding the five
			// keys ProductDetails reads, and a repeated id makes ToDictionary throw.
			Products = products.Cast<object>().Select(obj => new ProductDetails(obj as IDictionary)).ToDictionary(details => details.ID);
		}

		public override string GetProductName(string sku)
		{
			return Products[sku].Title;
		}
		
		public string GetProductDescription(string sku)
		{
			return Products[sku].Description;
		}
		
		public override string GetProductPrice(string sku)
		{
			return Products[sku].PriceString;
		}
	}

	/// <summary>
	/// Reads one product entry, asserting that each key exists before taking its string form.
	/// </summary>
	public class ProductDetails
	{
		public ProductDetails(IDictionary dic)
		{
			solritor.Debug.Assert(dic.Contains("id"));
			solritor.Debug.Assert(dic.Contains("url"));
			solritor.Debug.Assert(dic.Contains("title"));
			solritor.Debug.Assert(dic.Contains("description"));
			solritor.Debug.Assert(dic.Contains("priceString"));
			
			ID = dic["id"].ToString();
			URL = dic["url"].ToString();
			Title = dic["title"].ToString();
			Description = dic["description"].ToString();
			PriceString = dic["priceString"].ToString();
		}
		
		public string ID 
		{
			get;
			private set;
		}
		public string URL
		{
			get;
			private set;
		}
		public string Title
		{
			get;
			private set;
		}
		public string Description
		{
			get;
			private set;
		}
		public string PriceString
		{
			get;
			private set;
		}
	}
}
