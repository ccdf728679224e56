/*
 * Used when no platform service is registered: purchases, cancels and setup do nothing, and
 * queries return an empty list or empty strings.
 */
using System.Collections;
using System.Collections.Generic;

namespace Pelrania
{
	public class NullBillingService : BillingService 
	{
		private NullBillingService()
		{
			Platform = "null";
		}
		
		public override void Purchase(string sku)
		{
		}

		public override void Cancel(string sku)
		{
		}
		
		public override List<string> GetProductList()
		{
			return new List<string>();
		}

		public override void SetupProductList(IList ids)
		{}

		public override string GetProductName(string sku)
		{
			return "";
		}
		
		public override string GetProductPrice(string sku)
		{
			return "";
		}
	}
}
