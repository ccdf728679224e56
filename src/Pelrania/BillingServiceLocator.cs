/*
 * Keeps one GameObject that holds the active billing component and returns a do-nothing service
 * until Startup registers the Android one.
 */
using UnityEngine;
using UnionAssets.FLE;
using solritor;

namespace Pelrania
{
	public class BillingServiceLocator 
	{
		static BillingService Service;
		static GameObject gameObject = new GameObject("BillingService");
		static BillingService NullService = gameObject.AddComponent<NullBillingService>();
		
		public static BillingService GetService() 
		{
			return (Service == null) ? NullService : Service;
		}
		
		public static void Startup()
		{
			RegisterService<AndroidBillingService>();
		}
		
		static void RegisterService<T>() where T : BillingService
		{
			// Removes the BillingService component already on the object, the null service at
			// first, before adding the new type.
			Object.Destroy(gameObject.GetComponent<BillingService>());
			Service = (T)gameObject.AddComponent<T>();
		}
		
		static void UnregisterService()
		{
			Object.Destroy(Service);
			Service = null;
		}
	}
}
