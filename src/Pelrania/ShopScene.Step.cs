
/*
 * Declares, inside the partial ShopScene class, a private enum whose members name the scene's
 * steps, grouped by a prefix such as Make, Synthesis, GoodsShop, Bazaar, Bank, Guild, Church or
 * Common ahead of an underscore.
 */
namespace Pelrania
{
    public partial class ShopScene
    {
        /// <summary>
        /// No member sets an explicit value, so each takes its declaration index starting at zero:
        /// TopMenu is 0 and Make_Prepare is 1, and inserting or reordering a member shifts every
        /// later number, Num included.
        /// </summary>
        private enum Step
        {
            TopMenu,
            Make_Prepare,
            Make_ItemSelect,
            Make_ItemQuantity,
            Make_ItemRecipe,
            Make_ItemConfirm,
            Make_ItemMakeExecute,
            Make_ItemClaimExecute,
            Make_Processing,
            Make_Processed,
            Synthesis_ItemRecipe,
            Synthesis_ItemSelect,
            Synthesis_ItemPreviewPrepare,
            Synthesis_ItemPreview,
            Synthesis_ItemConfirm,
            GoodsShop_Prepare,
            GoodsShop_ItemBuySelect,
            GoodsShop_ItemBuyConfirm,
            GoodsShop_ItemBuyExecute,
            GoodsShop_ItemSellSelect,
            GoodsShop_ItemSellQuantity,
            GoodsShop_ItemSellConfirm,
            GoodsShop_ItemSellExecute,
            Bazaar_ItemBidPrepare,
            Bazaar_ItemBidSelect,
            Bazaar_ItemBidSortOrder,
            Bazaar_ItemBidSortOrder_EquipLevel,

            /// <summary>
            /// The filter steps sit between the sort steps and Bazaar_ItemBidSearch, and their
            /// position fixes their numbers just as it does for every other member.
            /// </summary>
            Bazaar_ItemBidFilter_TopMenu,
            Bazaar_ItemBidFilter,
            Bazaar_ItemBidFilter_Range,
            Bazaar_ItemBidFilter_EquipItemType,
            Bazaar_ItemBidFilter_Essence,
            Bazaar_ItemBidFilter_Skill,
            Bazaar_ItemBidFilter_EquipLevel,
            Bazaar_ItemBidFilter_EquipLevel_Range,
            Bazaar_ItemBidFilter_Resist,
            Bazaar_ItemBidFilter_Resist_SkillElement,

			Bazaar_ItemBidSearch,
            Bazaar_ItemBidConfirm,
            Bazaar_ItemBidExecute,
            Bazaar_ItemOfferPrepare,
            Bazaar_ItemOfferList,
            Bazaar_ItemOfferSelect,
            Bazaar_ItemOfferProperty,
            Bazaar_ItemOfferConfirm,
            Bazaar_ItemOfferExecute,
            Bazaar_ItemClaimExecute,
            Bank_Prepare,
            Bank_GoldQuantity,
            Bank_GoldBuyConfirm,
            Bank_GoldBuyExecute,
            Guild_QuestSelect,
            Guild_RewardClaimExecute,
            Church_Prepare,
            Church_JobSelect,
            Church_JobChangeConfirm,
            Church_JobChangeExecute,
            Common_AddInventorySlot,
            Common_AddInventorySlotByButton,
            Common_AddOfferSlotByButton,
            Common_ReduceTimeByButton,
            Common_Snapshot,
            Common_ItemDetail,
            Common_QuestDetail,
            /// <summary>
            /// Num follows the 64 named steps, so its value is 64; it equals the count of steps
            /// only while it stays declared last.
            /// </summary>
            Num,
        }
    }
}
