// Stand-in for Stan's Assets' iOS Native plugin (not the library, no StoreKit): the store lists the added product
// ids and every purchase ends as a transaction cancelled by the user, without a receipt; alerts are logged.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class IOSInAppPurchaseManager : SA_Singleton<IOSInAppPurchaseManager>
{
	private readonly List<string> ids_ = new List<string>();

	public readonly List<IOSProductTemplate> products = new List<IOSProductTemplate>();

	public void addProductId(string id)
	{
		if (!ids_.Contains(id)) ids_.Add(id);
	}

	/// <summary>No store catalogue exists here: a product's title is its id and its price is zero.</summary>
	public void loadStore()
	{
		products.Clear();
		products.AddRange(ids_.Select(id => new IOSProductTemplate { id = id, title = id, price = "0" }));
		dispatch("store_kit_initialized");
	}

	/// <summary>Null for an id the store did not load.</summary>
	public IOSProductTemplate GetProductById(string id)
	{
		return products.FirstOrDefault(p => p.id == id);
	}

	public void buyProduct(string id)
	{
		dispatch("transaction_complete", new IOSStoreKitResponse { productIdentifier = id, receipt = string.Empty, error = new IOSStoreKitError { description = GetProductById(id) == null ? "Invalid product id." : "Cancelled by the user." } });
	}
}

public class IOSProductTemplate
{
	public string id;
	public string title;
	public string price;
}

public class IOSStoreKitResponse
{
	public string productIdentifier;
	public string receipt;
	public IOSStoreKitError error;
}

public class IOSStoreKitError
{
	public string description;
}

public class IOSMessage
{
	public string title { get; private set; }
	public string message { get; private set; }

	public static IOSMessage Create(string title, string message)
	{
		Debug.Log("IOSMessage: " + title + ": " + message);
		return new IOSMessage { title = title, message = message };
	}
}
