// Stand-in for Stan's Assets' Android billing (not the library, no Google Play): AndroidInAppPurchaseManager keeps
// the products and purchases of this run. A purchase answers unpaid (user cancelled) unless a test sets
// TestPurchaseSucceeds; consuming works on owned purchases. Events are dispatched at once.
using System;
using System.Collections.Generic;
using System.Linq;

public class AndroidInAppPurchaseManager : SA_Singleton<AndroidInAppPurchaseManager>
{
	/// <summary>Stand-in only, for tests: true lets purchase pay. Nothing else sets it.</summary>
	public static bool TestPurchaseSucceeds;

	private readonly List<string> skus_ = new List<string>();
	private bool connected_;

	public readonly AndroidInventory inventory = new AndroidInventory();

	public void addProduct(string sku)
	{
		if (!skus_.Contains(sku)) skus_.Add(sku);
	}

	public void loadStore()
	{
		connected_ = true;
		dispatch("on_billing_setup_finished", new BillingResult(0, "Setup successful."));
	}

	/// <summary>
	/// Fills the inventory with a detail entry per added SKU. No store catalogue exists here, so a SKU's
	/// description is the SKU itself and its price is zero.
	/// </summary>
	public void retrieveProducDetails()
	{
		if (!connected_)
		{
			dispatch("on_retrieve_produc_finished", new BillingResult(3, "Billing service unavailable."));
			return;
		}
		inventory.products.Clear();
		inventory.products.AddRange(skus_.Select(sku => new GoogleProductTemplate { SKU = sku, description = sku, price = "0", priceAmountMicros = "0" }));
		dispatch("on_retrieve_produc_finished", new BillingResult(0, "Inventory refresh successful."));
	}

	public void purchase(string sku)
	{
		BillingResult result;
		if (inventory.GetProductDetails(sku) == null) result = new BillingResult(4, "Item unavailable.");
		else if (inventory.purchases.Any(p => p.SKU == sku)) result = new BillingResult(7, "Item already owned.");
		else if (!TestPurchaseSucceeds) result = new BillingResult(-1005, "User canceled.");
		else
		{
			GooglePurchaseTemplate p = new GooglePurchaseTemplate { SKU = sku };
			p.originalJson = MiniJSON.Json.Serialize(new Dictionary<string, object> {
				{ "orderId", Guid.NewGuid().ToString("N") }, { "packageName", AndroidAppInfoLoader.instance.PacakgeInfo.packageName },
				{ "productId", sku }, { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() }, { "purchaseState", 0 },
				{ "purchaseToken", Guid.NewGuid().ToString("N") } });
			inventory.purchases.Add(p);
			result = new BillingResult(0, "Success", p);
		}
		dispatch("on_product_purchased", result);
	}

	public void consume(string sku)
	{
		GooglePurchaseTemplate p = inventory.purchases.FirstOrDefault(x => x.SKU == sku);
		if (p != null) inventory.purchases.Remove(p);
		dispatch("on_product_consumed", p == null ? new BillingResult(8, "Item not owned.") : new BillingResult(0, "Successful consume of sku " + sku, p));
	}
}

public class AndroidInventory
{
	public readonly List<GoogleProductTemplate> products = new List<GoogleProductTemplate>();
	public readonly List<GooglePurchaseTemplate> purchases = new List<GooglePurchaseTemplate>();

	/// <summary>Null for a SKU without details.</summary>
	public GoogleProductTemplate GetProductDetails(string sku)
	{
		return products.FirstOrDefault(p => p.SKU == sku);
	}
}

public class GoogleProductTemplate
{
	public string SKU;
	public string description;
	public string price;
	public string priceAmountMicros;
}

public class GooglePurchaseTemplate
{
	public string SKU;
	public string originalJson;
}

public class BillingResult
{
	public BillingResult(int response, string message, GooglePurchaseTemplate purchase = null)
	{
		this.response = response;
		this.message = message;
		this.purchase = purchase;
	}

	public int response { get; private set; }
	public string message { get; private set; }
	public GooglePurchaseTemplate purchase { get; private set; }
	public bool isSuccess { get { return response == 0; } }
}
