/*
 * Derives shop IDs and synthesis-slot IDs from town and spot types. It reads a slot's synthesis
 * end time from the inventory to classify the slot as idle, running or finished. It also picks
 * which bazaar keys to offer. GetShopID feeds GetShopSlotSynthesisEndDateTime, which in turn feeds
 * GetShopSlotSynthesisState, and a DateTime of zero ticks means no synthesis. The bazaar methods
 * walk every BazaarSortKeyType value in the order Enum.GetValues returns them and keep a subset.
 */
using System;
using System.Collections.Generic;

namespace Pelrania
{
    public class ShopDataHelper
    {
        static Dictionary<string, int> shopOrder;

        public ShopDataHelper()
        {

        }

        /// <summary>
        /// Concatenates the spot's shopNetName, then the town's. For a Blacksmith spot this gives
        /// "shop_WorkShop" followed by the town's fragment. A spot whose fragment is empty yields
        /// just "shop_" plus the town part.
        /// </summary>
        static public string GetShopID(TownType townType, SpotType spotType)
        {
            TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownType(townType);
            SpotDataHelper.SpotInfo spotInfo = SpotDataHelper.SearchSpotInfoBySpotType(spotType);
            return "shop_" + spotInfo.shopNetName + townInfo.shopNetName;
        }

        /// <summary>
        /// Joins the parts with underscores. For example, shopID "shop_X" and slot 2 give
        /// "shop_X_", then the enum member name, then "_2".
        /// </summary>
        static public string GetSlotID(string shopID, SynthesisType type, int slotIndex)
        {
            return shopID + "_" + type.ToString() + "_" + slotIndex;
        }

        /// <summary>
        /// An end time of zero ticks from the lookup means there is no process, so the result is
        /// None. Both times are converted to local time before comparing, so an end time equal to
        /// now already counts as Processed.
        /// </summary>
        static public SynthesisState GetShopSlotSynthesisState(TownType townType, SpotType spotType, SynthesisType type, int slotIndex)
        {
            var end_time = GetShopSlotSynthesisEndDateTime(townType, spotType, type, slotIndex);
            if (end_time.CompareTo(new DateTime(0)) != 0)
            {
                //処理中か完了しているか
                var now = DateTimeManager.GetNowDateTime().ToLocalTime();
                if (now >= end_time.ToLocalTime())
                {
                    //完了
                    return SynthesisState.Processed;
                }
                else
                {
                    //処理中
                    return SynthesisState.Processing;
                }
            }
            return SynthesisState.None;
        }

        static public DateTime GetShopSlotSynthesisEndDateTime(TownType townType, SpotType spotType, SynthesisType type, int slotIndex)
        {
            string shop_id = GetShopID(townType, spotType);
            if (!string.IsNullOrEmpty(shop_id))
            {
                var process = InventoryData.Inventory.GetSynthesisProcess(shop_id, type, slotIndex);
                // The process entry may be missing or may lack an end time. Either case falls
                // through to the zero-ticks return.
                if (null != process && process.ContainsKey ("endTime") && null != process["endTime"])
                {
                    return TimelineDataHelper.GetDateTimeByNetString(process["endTime"].ToString());
                }
            }
            return new DateTime(0);
        }

        /// <summary>
        /// Drops SubCategory, EquipItemType, Skill and Resist; every other key is returned.
        /// </summary>
        public static List<BazaarSortKeyType> GetBazaarSortKeyList()
        {
            var ret = new List<BazaarSortKeyType>();
            foreach (BazaarSortKeyType val in Enum.GetValues(typeof(BazaarSortKeyType)))
            {
                switch (val) {
                    case BazaarSortKeyType.SubCategory: // サブカテゴリだけはここには不要
                    case BazaarSortKeyType.EquipItemType:// スキルは消耗品やイベントアイテム等にはついて無いので、グループ分けで使っても意味が無いので省いておく。
                    case BazaarSortKeyType.Skill:// これは別の機会でいいかな、相性悪そう(パーセント値もあるし、金額とかでフィルタしにくい(数値的にはできるけど一目見てもよくわからん))
                    case BazaarSortKeyType.Resist: // これも別の機会で良いと思います
                        break;
                    default:
                        ret.Add(val);
                        break;
                }
            }
            return ret;
        }
        /// <summary>
        /// In the inner switches, continue moves to the next enum value without adding it. Break
        /// leaves the switch and reaches the Add below. Weapon and Armor drop Category, SubCategory
        /// and Quantity, and Shield also drops EquipItemType. Any other sub-category, null
        /// included, keeps only Quantity, Price, DaysLeft and Rarity.
        /// </summary>
        public static List<BazaarSortKeyType> GetBazaarFilterKeyList(string subCategory)
        {
            var ret = new List<BazaarSortKeyType>();
            foreach (BazaarSortKeyType val in Enum.GetValues(typeof(BazaarSortKeyType)))
            {
                switch (subCategory)
                {
                    case "Weapon":
                        switch (val) {
                            case BazaarSortKeyType.Category:
                            case BazaarSortKeyType.SubCategory:
                            case BazaarSortKeyType.Quantity:
                                continue;
                            default:
                                break;
                        }
                        break;
                    case "Armor":
                        switch (val)
                        {
                            case BazaarSortKeyType.Category:
                            case BazaarSortKeyType.SubCategory:
                            case BazaarSortKeyType.Quantity:
                                continue;
                            default:
                                break;
                        }
                        break;
                    case "Shield":
                        switch (val)
                        {
                            case BazaarSortKeyType.Category:
                            case BazaarSortKeyType.SubCategory:
                            case BazaarSortKeyType.EquipItemType:
                            case BazaarSortKeyType.Quantity:
                                continue;
                            default:
                                break;
                        }
                        break;
                    default:
                        switch (val)
                        {
                            case BazaarSortKeyType.Quantity:
                            case BazaarSortKeyType.Price:
                            case BazaarSortKeyType.DaysLeft:
                            case BazaarSortKeyType.Rarity:
                                break;
                            default:
                                continue;
                        }
                        break;
                }
                ret.Add(val);
            }
            return ret;
        }
    }
}
