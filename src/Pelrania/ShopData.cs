/*
 * Keeps an in-memory registry of shop stock, keyed by shop ID and built from parsed server data.
 * AddShopData reads one shop's consumable, equipment and ingredient IDs and keeps only the IDs
 * that DataLoader has data for. It replaces any entry with the same ID and stamps the new entry
 * with the current UTC time. An entry counts as fresh for one hour after that stamp.
 * GetCategorizedData can require freshness, and it groups the stored IDs into named lists by ID
 * prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelrania
{
    public class ShopData
    {
        /// <summary>
        /// Private, so instances come only from AddShopData. The timestamp taken here is what
        /// IsValid measures against.
        /// </summary>
        private ShopData()
        {
            ConsumableItems = new List<string>();
            EquipmentItems = new List<string>();
            IngredientItems = new List<string>();
            Timestamp = DateTime.UtcNow;
        }

        public static Dictionary<string, ShopData> ShopList { get; private set; }
        private static readonly TimeSpan ValidTime;

        static ShopData()
        {
            ValidTime = new TimeSpan(1, 0, 0); // 有効時間は1時間

            ShopList = new Dictionary<string, ShopData>();
        }


        /// <summary>
        /// Expects data["shop"] to hold "consumables", "equipment" and "ingredients" lists, plus
        /// "markup" and "id". An ID is kept only if its data lookup returns non-null; otherwise a
        /// warning is logged and the ID is dropped. Each list therefore keeps the source order,
        /// minus unknown entries. A shop sent again replaces the old object, which also restarts
        /// its one-hour window.
        /// </summary>
        public static void AddShopData(IDictionary<string, object> data)
        {
            var shopData = data["shop"] as System.Collections.IDictionary;
            var instance = new ShopData();
            foreach (var itemObj in (shopData["consumables"] as System.Collections.IList))
            {
                var item = itemObj.ToString();
                var itemData = DataLoader.GetData<ConsumableItemData>(item);
                if (itemData != null)
                {
                    instance.ConsumableItems.Add(item);
                }
                else
                {
                    solritor.Debug.Warning("ShopData: no data for consumable \"" + item + "\"");
                }
            }
            foreach (var itemObj in (shopData["equipment"] as System.Collections.IList))
            {
                var item = itemObj.ToString();
                var itemData = DataLoader.GetData<EquipmentItemData>(item);
                if (itemData != null)
                {
                    instance.EquipmentItems.Add(item);
                }
                else
                {
                    solritor.Debug.Warning("ShopData: no data for equipment \"" + item + "\"");
                }
            }
            foreach (var itemObj in (shopData["ingredients"] as System.Collections.IList))
            {
                var item = itemObj.ToString();
                var itemData = DataLoader.GetData<IngredientItemData>(item);
                if (itemData != null)
                {
                    instance.IngredientItems.Add(item);
                }
                else
                {
                    solritor.Debug.Warning("ShopData: no data for ingredient \"" + item + "\"");
                }
            }
            instance.Markup = float.Parse(shopData["markup"].ToString());
            instance.ID = shopData["id"].ToString();
            // Removing first lets Add succeed for a repeated ID. Add alone would throw on the
            // duplicate key.
            if (ShopList.ContainsKey(instance.ID))
                ShopList.Remove(instance.ID);

            ShopList.Add(instance.ID, instance);
        }

        /// <summary>
        /// False both for an unknown ID and for an entry older than ValidTime.
        /// </summary>
        public static bool ValidDataExists(string shopID)
        {
            return ShopList.ContainsKey(shopID) && ShopList[shopID].IsValid();
        }

        /// <summary>
        /// With validCheck set, a stale or unknown shop gives null. Without it, a stale shop still
        /// returns data, and only an unknown ID gives null. A category key appears only when its
        /// flag is on and its source list is non-empty. Equipment always adds both Weapon and
        /// Protector, and either may be empty. Items are filtered by case-insensitive prefix, so an
        /// equipment ID such as "ring_01" lands in neither list.
        /// </summary>
        public static Dictionary<string, List<string>> GetCategorizedData(string shopID, bool validCheck, bool useEquipment = true, bool useConsumable = true, bool useIngredient = true)
        {
            if(validCheck && (!ValidDataExists(shopID))) return null;

            if (ShopList.ContainsKey(shopID))
            {
                var instance = ShopList[shopID];
                var result   = new Dictionary<string, List<string>>();
                if(useEquipment && instance.EquipmentItems.Count > 0){
                    result.Add("Weapon", instance.EquipmentItems.Where(x => x.StartsWith("weapon_", StringComparison.OrdinalIgnoreCase)).ToList());
                    result.Add("Protector", instance.EquipmentItems.Where(x =>  x.StartsWith("armor_", StringComparison.OrdinalIgnoreCase) ||
                                                                                x.StartsWith("shield_", StringComparison.OrdinalIgnoreCase)
                                                                               ).ToList());
                }
                if(useConsumable && instance.ConsumableItems.Count > 0){
                    result.Add("Consumable", instance.ConsumableItems.Where(x => x.StartsWith("consumable_", StringComparison.OrdinalIgnoreCase)).ToList());
                }
                if(useIngredient && instance.IngredientItems.Count > 0){
                    result.Add("Ingredient", instance.IngredientItems.Where(x => x.StartsWith("ingredient_", StringComparison.OrdinalIgnoreCase)).ToList());
                }
                return result;
            }
            return null;
        }

        public bool IsValid()
        {
            // The edge is inclusive. Stamped at 10:00 UTC, an entry stays valid through exactly
            // 11:00 UTC and becomes invalid one tick later.
            return DateTime.UtcNow.Subtract(Timestamp).CompareTo(ValidTime) <= 0;
        }
        public string ID { get; private set; }
        public List<string> ConsumableItems { get; private set; }
        public List<string> EquipmentItems { get; private set; }
        public List<string> IngredientItems { get; private set; }
        public float Markup { get; private set; }
        private DateTime Timestamp;
    }
}
