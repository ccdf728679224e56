/*
 * Base component for platform billing. Subclasses implement store queries and purchases and
 * override the event hooks, which do nothing here. It also supplies the shared response logging
 * and UpdateGold, which applies a gold total from a server response.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnionAssets.FLE;
using solritor;

namespace Pelrania
{
	public abstract class BillingService : MonoBehaviour 
	{
		public string Platform
		{
			get;
			protected set;
		}
		
		protected BillingService()
		{
		}
		
		public abstract void Purchase(string sku);
		public abstract void Cancel(string sku);
		public abstract List<string> GetProductList();
		public abstract void SetupProductList(IList ids);
		public abstract string GetProductName(string sku);
		public abstract string GetProductPrice(string sku);
		
		protected virtual void OnProcessingPurchasedProduct(object obj)
		{}
			
		protected virtual void OnProductPurchased(CEvent e)
		{}

		protected virtual void OnPurchaseFailed(CEvent e)
		{}

		protected virtual void OnBillingConnected(CEvent e)
		{}
		
		protected virtual void OnRetriveProductsFinised(CEvent e)
		{}
		
		protected virtual void UpdateStoreData()
		{}
		
		protected virtual void LogBillingResponse(string title, string response, bool success = true)
		{
			// Colours the line green or red by success and strips newlines so each response prints
			// on one line.
			solritor.Debug.Print("BILLING: " + (success ? "<color=green>" : "<color=red>") + (title + ": " + response).Replace("\n", string.Empty) + "</color>");
		}

		/// <summary>
		/// Sets gold to the given total, then refreshes the inventory list on the current sequence,
		/// which must be a TownSeqObj or the cast throws.
		/// </summary>
		protected void UpdateGold(int gold)
		{
			InventoryData.Inventory.Gold = gold;
			TownSeqObj currentSeq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			currentSeq.SetupInventoryList();
		}
		
		private void OnApplicationQuit()
		{
		}
	}
}
