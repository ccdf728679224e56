/*
 * Holds the current sort key, job and order; ResetAll sets Category, Warrior and Descending, and
 * the constructor applies it.
 */
namespace Pelrania {
	using UnityEngine;

	//頨思??
	public class BazaarSortSetting {
		public BazaarSortKeyType SortKeyType { get; set; }
		public PlayerJob SortJob { get; set; }
		public BazaarSortOrderType SortOrderType { get; set; }

		public BazaarSortSetting() {
			ResetAll();
		}
		
		public void ResetAll() {
			SortKeyType = BazaarSortKeyType.Category;
			SortJob = PlayerJob.Warrior;
			SortOrderType = BazaarSortOrderType.Descending;
		}
	}
}
