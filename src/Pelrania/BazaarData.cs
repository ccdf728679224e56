/*
 * Holds the exchange-listing state in one shared instance, which the static constructor creates.
 * The state covers the raw and parsed listings for the public offers and for the player's own
 * offers, plus the fee rate and the sort and filter settings. The two Setup methods pass server
 * dictionaries through ParseToOfferingItems, which fills the matching pair of dictionaries.
 * GetSortedOfferingEquipmentItems orders the public equipment by SortSetting. The fee methods turn
 * Fee into a surcharge that is rounded up.
 */
namespace Pelrania {
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;

	public class BazaarData {
		/// <summary>
		/// Rate that GetFeePrice multiplies a price by, such as 0.05. It starts at zero, so every
		/// fee is 0 until it is set.
		/// </summary>
		public float Fee {
			get; set;
		}
		/// <summary>
		/// Every listing value by key, including values that are not dictionaries and so get no
		/// EquipmentData entry.
		/// </summary>
		public Dictionary<string, object> OfferingItems {
			get; private set;
		}
		public Dictionary<string, EquipmentData> OfferingEquipmentItems { 
			get; private set; 
		}
		public Dictionary<string, object> MyOfferingItems {
			get; private set;
		}
		public Dictionary<string, EquipmentData> MyOfferingEquipmentItems { 
			get; private set; 
		}
		public BazaarSortSetting SortSetting {
			get; private set;
		}
		public BazaarFilterSetting FilterSetting {
			get; private set;
		}

		// 隞賢敦
		public static BazaarData Bazaar;
		/// <summary>
		/// Private, so the static Bazaar field holds the only instance. Every collection starts
		/// empty rather than null.
		/// </summary>
		private BazaarData() {
			Fee = 0;
			OfferingItems = new Dictionary<string, object>();
			OfferingEquipmentItems = new Dictionary<string, EquipmentData>();
			MyOfferingItems = new Dictionary<string, object>();
			MyOfferingEquipmentItems = new Dictionary<string, EquipmentData>();
			SortSetting = new BazaarSortSetting();
			FilterSetting = new BazaarFilterSetting();
		}
		
		// 銝??
		static BazaarData() {
			Bazaar = new BazaarData();
		}

		// 頨怠?
		public static void SetupOfferingItems( IDictionary<string, object> offerDic, bool isAdditive) {
			// Feeds the public listings; SetupMyOfferingItems below does the same for the player's
			// own listings.
			ParseToOfferingItems( offerDic, isAdditive, Bazaar.OfferingItems, Bazaar.OfferingEquipmentItems );
		}
		public static void SetupMyOfferingItems( IDictionary<string, object> offerDic, bool isAdditive) {
			ParseToOfferingItems( offerDic, isAdditive, Bazaar.MyOfferingItems, Bazaar.MyOfferingEquipmentItems );
		}

		// ??頤盟?
		public Dictionary<string, EquipmentData> GetSortedOfferingEquipmentItems() {
			// Only the public equipment is sorted. The result is a new dictionary filled in sorted
			// order, and OfferingEquipmentItems is left untouched.
			List<KeyValuePair<string, EquipmentData>> keyValuePairList = new List<KeyValuePair<string,EquipmentData>>();
			
			foreach( KeyValuePair<string, EquipmentData> keyValuePair in OfferingEquipmentItems ) {
				keyValuePairList.Add( keyValuePair );
			}
			keyValuePairList.Sort((pair1, pair2) => {
				EquipmentData equipData1 = pair1.Value;
				EquipmentData equipData2 = pair2.Value;
				
				int ret = 0;
				bool isEquID = false;
				switch( SortSetting.SortKeyType ) {
				default:
				case BazaarSortKeyType.Category:
				case BazaarSortKeyType.SubCategory:
				case BazaarSortKeyType.EquipItemType:
					{
						// Ranks the kind of ID: 0 for equipment, 1 for a consumable, 2 for
						// anything else.
						int idValue1 = equipData1.IsValidID() ? 0 : ( ConsumableItemData.IsValidID( equipData1.EquipmentID ) ? 1 : 2 );
						int idValue2 = equipData2.IsValidID() ? 0 : ( ConsumableItemData.IsValidID( equipData2.EquipmentID ) ? 1 : 2 );
						// Negated so the default Descending order yields rank 0 first. For
						// equipment against other, ret = -(0-2) = 2, and flipping it gives -2.
						ret = -(idValue1 - idValue2);
					}
					break;
				case BazaarSortKeyType.Essence:
					ret = -((int)equipData1.Essence - (int)equipData2.Essence);
					break;
				case BazaarSortKeyType.Rarity:
					ret = equipData1.Rarity - equipData2.Rarity;
					break;
				case BazaarSortKeyType.HP:
					ret = equipData1.HP - equipData2.HP;
					break;
				case BazaarSortKeyType.Attack:
					ret = equipData1.Attack - equipData2.Attack;
					break;
				case BazaarSortKeyType.Defense:
					ret = equipData1.Defense - equipData2.Defense;
					break;
				case BazaarSortKeyType.Magic:
					ret = equipData1.Magic - equipData2.Magic;
					break;
				case BazaarSortKeyType.Agility:
					ret = equipData1.Speed - equipData2.Speed;
					break;
				case BazaarSortKeyType.EnhanceLevel:
					ret = equipData1.Level - equipData2.Level;
					break;
				case BazaarSortKeyType.EquipLevel:
					ret = equipData1.GetLevelReq( SortSetting.SortJob ) - equipData2.GetLevelReq( SortSetting.SortJob );
					break;
				case BazaarSortKeyType.Quantity:
					ret = equipData1.Quantity - equipData2.Quantity;
					break;
				case BazaarSortKeyType.Price:
					ret = equipData1.Price - equipData2.Price;
					break;
				case BazaarSortKeyType.DaysLeft:
					// A long tick difference can overflow an int, so only its sign is kept.
					long ticks = equipData1.OfferedDate.Ticks - equipData2.OfferedDate.Ticks;
					ret = ticks > 0 ? 1 : ( ticks < 0 ? -1 : 0 );
					break;
				}
				
				// On a tie under any key but Category, the ID rank decides, equipment first.
				// isEquID stops the order setting from flipping this.
				if ( ret == 0 && SortSetting.SortKeyType != BazaarSortKeyType.Category ) {
					int idValue1 = equipData1.IsValidID() ? 0 : ( ConsumableItemData.IsValidID( equipData1.EquipmentID ) ? 1 : 2 );
					int idValue2 = equipData2.IsValidID() ? 0 : ( ConsumableItemData.IsValidID( equipData2.EquipmentID ) ? 1 : 2 );
					ret = idValue1 - idValue2;
					isEquID = true;
				}
				
				// Last resort is the ID, ordinal and case-insensitive, always ascending.
				if ( ret == 0 ) {
					ret = string.Compare( equipData1.EquipmentID, equipData2.EquipmentID, System.StringComparison.OrdinalIgnoreCase );
					isEquID = true;
				}
				
				if ( isEquID )
					return ret; // ID隞賢??皞???????
				return ( SortSetting.SortOrderType == BazaarSortOrderType.Ascending ) ? ret : -ret;
			});
			
			Dictionary<string, EquipmentData> sortedDic = new Dictionary<string, EquipmentData>();
			foreach( KeyValuePair<string, EquipmentData> keyValuePair in keyValuePairList ) {
				sortedDic.Add( keyValuePair.Key, keyValuePair.Value );
			}
			return sortedDic;
		}

		// 隢嚙??嚙踝蕭?蝯?頧W嚙??嚙踝蕭?
		public int GetFeePrice( int price ) {
			return GetFeePrice( price, Fee );
		}

		// 隢嚙??嚙踝蕭?蝯?頧W嚙?雿行撿嚙??嚙踝蕭?
		public int GetFeeAddedPrice( int price ) {
			return GetFeeAddedPrice( price, Fee );
		}

		// 摰儔閰脣??嚙踝蕭?蝯?頧W嚙??嚙踝蕭?
		public int GetFeePrice( int price, float fee ) {
			// Truncates and then adds 1 when any fraction above 0.000001 remains. For 50 at 0.05f,
			// 2.5000001 becomes 3. For 100 at 0.05f, the float product is exactly 5, so the result
			// stays 5.
			float fPrice = price * fee;
			int ans = (int)fPrice;
			if ( (fPrice - ans) >= 0.000001f ) // 暻潔?隤芣瑞銝?隞仿迤摰儔閰脣?銝? EX. 50 * 0.05f == 2.50000095f *100 = 250.000095000 因為計算的關係不會正好是 250.000 
				ans += 1;
			return ans;
		}

		// 摰儔閰脣?蝯?頧W嚙?雿行撿嚙??嚙踝蕭?
		public int GetFeeAddedPrice( int price, float fee ) {
			// For 50 at 0.05f this gives 50 + 3 = 53.
			return price + GetFeePrice( price, fee );
		}

		private static void ParseToOfferingItems( IDictionary<string, object> offerDic, bool isAdditive, Dictionary<string, object> offerItems, Dictionary<string, EquipmentData> offerEquipItems ) {
			if ( offerDic == null )
				return;
			// With isAdditive false, both dictionaries are emptied first. A null offerDic returns
			// before this, so it keeps old data even when not additive.
			if ( isAdditive == false ) {
				offerItems.Clear();
				offerEquipItems.Clear();
			}
			
			foreach( KeyValuePair<string, object> keyValuePair in offerDic ) {
				// Keys already present keep their earlier value; a later duplicate is ignored.
				if ( offerItems.ContainsKey(keyValuePair.Key) == false )
					offerItems.Add(keyValuePair.Key, keyValuePair.Value);
				
				Dictionary<string, object> equipDic = keyValuePair.Value as Dictionary<string, object>;
				if ( equipDic != null && offerEquipItems.ContainsKey(keyValuePair.Key) == false ) {
					EquipmentData equipData = EquipmentData.ParseEquipment(equipDic, true);// 頨怠? true 隞蝞?偏??嚙?
					// The parsed item records its listing key so it can be traced back to the
					// listing.
					equipData.ArticleKey = keyValuePair.Key; //摰儔閬﨑?閬???ID
					offerEquipItems.Add( keyValuePair.Key, equipData );
				}
			}
		}
	}
}
