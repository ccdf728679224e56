/*
 * Builds and runs a scrolling list of category headers and item rows for many shop-style screens:
 * crafting, enhancing, downgrading, synthesis, the goods shop, the bazaar, the bank, guild quests
 * and job selection. SetupMode records the mode and the town and spot, then rebuilds the
 * itemInfoes_ and titleInfoes_ data lists through SetupItemInfo, sorts some of them, and pushes a
 * matching display mode to every pooled title and row object. The owner then calls Update. Update
 * recomputes the scroll limits from the data, places the scroll bar, lays out the four pooled
 * titles, and binds the twenty pooled row objects to the data rows near the visible area. Taps on
 * rows are latched into decide flags and resultItemIndex_, which the owner polls through IsDecide
 * and the GetResult methods and clears with the Reset methods. The price, fee, recipe and job
 * checks behind gray-out and ModeSetupResult are computed here from inventory, player and catalog
 * data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using solritor;

namespace Pelrania
{
    /// <summary>
    /// Owns one root GameObject that parents a scroll bar window, TITLE_NUM header objects and
    /// ITEM_NUM row objects, all created in Init and released in Term. isDisp_ and isOperate_, used
    /// throughout, are not declared here, so they come from ShopPartsBase. The class holds only the
    /// data rows; the pooled objects are re-pointed at different rows on every Update.
    /// </summary>
    public class ShopStockList : ShopPartsBase
    {
        #region  DEFINE_

        /// <summary>
        /// Depth given to the scroll bar in SetupScrollBarDisp. SetupDispInfo lays out headers and
        /// rows from a base depth of -10.25, so the bar sits at a different depth from the list
        /// content.
        /// </summary>
        const float SCRL_BAR_POS_Z = -10.75f;
        /// <summary>
        /// Size of the header pool. SetupTitleDisp binds header object i to titleInfoes_[i], so at
        /// most this many category headers are laid out. Every loop over titles_ uses this bound
        /// rather than titleElemNum_.
        /// </summary>
        const int TITLE_NUM = 4;
        /// <summary>
        /// Size of the row object pool. A list can hold far more rows than this; SetupItemDisp
        /// reuses these objects by rotating them onto the rows around the current scroll position.
        /// </summary>
        const int ITEM_NUM = 20;
        /// <summary>
        /// Number of rows above the topmost visible row that stay bound during rotation in
        /// SetupItemDisp. Rotation starts only once the index of the top visible row reaches this
        /// value, so for short scrolls pool slot i simply shows row i.
        /// </summary>
        const int ITEM_ROTATE_WITHHOLD_NUM = 4;

        #endregion

        #region PUBLIC_...
        /// <summary>表示モード</summary>
        public enum Mode
        {
            /// <summary>
            /// SetupMode maps each mode to a ShopStockItem row mode, and SetupItemInfo maps it to a
            /// way of building rows. Several modes share one row mode; for example, Make_ItemRecipe
            /// and Enhance_ItemRecipe both use Make_ItemRecipe, and the three bazaar offer steps
            /// after the list all use Inventory.
            /// </summary>
            Make_ItemSelect,
            Make_ItemQuantity,
            Make_ItemRecipe,
            Make_Progress,
            Make_ProgressAlchemy,

            Enhance_ItemSelect,
            Enhance_ItemQuantity,
            Enhance_ItemRecipe,

            Decline_ItemSelect,
            Decline_ItemConfirm,

            Synthesis_ItemRecipe,
            Synthesis_ItemSelect,
            Synthesis_ItemPreview,

            GoodsShop_ItemBuySelect,
            GoodsShop_ItemBuyConfirm,
            GoodsShop_ItemSellSelect,
            /// <summary>
            /// Builds the same inventory rows as GoodsShop_ItemSellSelect plus one trailing button
            /// row whose text comes from MES_Inventory_Item_AddSlot.
            /// </summary>
            GoodsShop_ItemSellSelect_OnlyForSell,
            GoodsShop_ItemSellQuantity,
            GoodsShop_ItemSellConfirm,

            Bazaar_ItemBidSelect,
            Bazaar_ItemBidSortOrder,
            Bazaar_ItemBidSortOrder_EquipLevel,
            Bazaar_ItemBidFilter,
            Bazaar_ItemBidFilter_EquipItemType,
            Bazaar_ItemBidFilter_Essence,
            Bazaar_ItemBidFilter_Skill,
            Bazaar_ItemBidFilter_EquipLevel,
            Bazaar_ItemBidFilter_Resist,
            Bazaar_ItemBidFilter_Resist_SkillElement,
            Bazaar_ItemBidConfirm,

            /// <summary>
            /// Lists the player's own offers, then one empty row per free exchange slot, then one
            /// add-slot button row. SetupItemOrder keeps the empty rows and the button at the end
            /// through their category values.
            /// </summary>
            Bazaar_ItemOfferList, 
            Bazaar_ItemOfferSelect,  
            Bazaar_ItemOfferProperty,
            Bazaar_ItemOfferConfirm,

            Bank_GoldQuantity,

            Guild_QuestSelect_Current,
            Guild_QuestSelect_Cleared,

            Church_JobSelect,

            /// <summary>
            /// Count of modes, not a screen. Neither SetupMode nor SetupItemInfo has a case for it,
            /// so the rows keep the Normal row mode and the lists stay released.
            /// </summary>
            Num
        };

        /// <summary>表示モードのセットアップ結果</summary>
        public enum ModeSetupResult
        {
            /// <summary>問題なし</summary>
            None,

            /// <summary>使用不可</summary>
            Unable,

            /// <summary>装備中</summary>
            Equipped,

            /// <summary>材料不足</summary>
            IngShortage,

            /// <summary>ゴールド不足</summary>
            GoldShortage,

            /// <summary>材料、ゴールド不足</summary>
            IngGoldShortage,

            /// <summary>現在職業のレベル不足</summary>
            CurLevelShortage,

            /// <summary>すべての職業のレベル不足</summary>
            AllLevelShortage,

            /// <summary>現在職業の装備不可</summary>
            CurJobExcluded,

            /// <summary>すべての職業の装備不可</summary>
            AllJobExcluded,

            /// <summary>オファーの個数過小</summary>
            Offer_QuantityTooFew,

            /// <summary>オファーの個数過大</summary>
            Offer_QuantityTooMuch,

            /// <summary>オファーの出品額過小</summary>
            Offer_PriceTooFew,

            /// <summary>オファーの出品額過大</summary>
            Offer_PriceTooMuch,

            /// <summary>
            /// Count of results. This class never assigns it as a setup result.
            /// </summary>
            Num,
        };
        #endregion

        #region PRIVATE_...
        /// <summary>アイテム情報</summary>
        struct ItemInfo
        {
            /// <summary>初期化</summary>
            public ItemInfo(string _itemID)
            {
                // Every field starts neutral: no gray-out, zero counts and prices, empty key and
                // icon, the icon button on, no extra button or check box, and titleIndex -1. The
                // layout code treats titleIndex -1 as a row with no header above it.
                this.isGrayOut = false;
                this.itemID = _itemID;
                this.itemKey = string.Empty;
                this.itemNecessaryNum = 0;
                this.itemPossessNum = 0;
                this.itemQuantity = 0;
                this.itemPrice = 0;
                this.iconItemID = string.Empty;
                this.isIconButtonUse = true;
                this.equip = null;
                this.isEquipped = false;
                this.equipSlot = PlayerEquipSlot.Body;
                this.job = PlayerJob.Warrior;
                this.isButtonUse = false;
                this.buttonPosRatio = Vector2.zero;
                this.buttonSizeRatio = Vector2.zero;
                this.buttonType = GameConst.CommonButtonType.Affirmative;
                this.buttonText = string.Empty;
                this.isCheckBoxUse = false;
                this.isCheckBoxChecked = false;
                this.titleIndex = -1;
                this.category = 0;
                this.equipLevel = 0;
                this.equipLevelHash = 0;
                this.rarity = 0;
                this.price = 0;
                this.isTwoHanded = false;
                this.essence = Essence.None;
            }
            /// <summary>
            /// Several checks in SetupItemInfo and SetupItemEquippedFlags OR into this flag, so
            /// once a row is grayed it stays grayed until the list is rebuilt.
            /// </summary>
            public bool isGrayOut;
            public string itemID;
            public string itemKey;
            /// <summary>
            /// Amount needed per crafted unit. Recipe rows compare itemPossessNum against this
            /// value times itemQuantity.
            /// </summary>
            public int itemNecessaryNum;
            public int itemPossessNum;
            /// <summary>
            /// Its meaning depends on the mode: units to craft or sell, enhancement steps, an
            /// offer's stack size, or, in Church_JobSelect, the player's level in the row's job.
            /// </summary>
            public int itemQuantity;
            public int itemPrice;
            /// <summary>
            /// Icon override passed to the row object. It stays empty unless a mode sets a fixed
            /// icon, as the bank, guild and synthesis preview modes do.
            /// </summary>
            public string iconItemID;
            public bool isIconButtonUse;
            public EquipmentData equip;
            public bool isEquipped;
            /// <summary>
            /// Meaningful only when isEquipped is true. It is filled from the inventory's slot map
            /// by item key in SetupItemEquippedFlags.
            /// </summary>
            public PlayerEquipSlot equipSlot;
            public PlayerJob job;
            /// <summary>
            /// Turns on an extra button inside the row. Its position, size, style and text come
            /// from the next four fields, and a tap on it latches isAddButtonDecide_.
            /// </summary>
            public bool isButtonUse;
            public Vector2 buttonPosRatio;
            public Vector2 buttonSizeRatio;
            public GameConst.CommonButtonType buttonType;
            public string buttonText;
            public bool isCheckBoxUse;
            public bool isCheckBoxChecked;
            /// <summary>
            /// Index into titleInfoes_ of the header this row sits under. -1 means no header. A
            /// value equal to titleElemNum_ places the row after every category; the add-slot
            /// button in GoodsShop_ItemSellSelect_OnlyForSell uses this.
            /// </summary>
            public int titleIndex;
            /// <summary>
            /// Sort group used by SetupItemOrder. This file sets 1 for weapons, 2 for shields, 3
            /// for armor, 4 and 5 for consumable and ingredient bazaar offers, 98 for empty offer
            /// slots and 99 for the add-slot button, so the last two sort to the end. The value is
            /// 0 when unset.
            /// </summary>
            public int category;
            public int equipLevel;
            /// <summary>
            /// Holds each job's level requirement in eight bits, shifted in PlayerJob value order
            /// so the last job lands in the lowest byte. It serves only as a sort tie-breaker after
            /// equipLevel.
            /// </summary>
            public int equipLevelHash;
            public int rarity;
            public int price;
            public bool isTwoHanded;
            public Essence essence;
        };

        /// <summary>タイトル情報</summary>
        struct TitleInfo
        {
            public string itemCateg;
            public string itemSubCateg;
            /// <summary>
            /// Number of rows under this header used for layout height.
            /// AddItemAndTitleInfoForEquipments adds one to it when it inserts an empty row.
            /// </summary>
            public int itemNum;
            /// <summary>
            /// Count shown on the header. It is not raised for an inserted empty row, so it can be
            /// one less than itemNum.
            /// </summary>
            public int itemDispNum;
        }

        /// <summary>
        /// Wraps the root GameObject. The scroll bar, headers and rows are parented to it, and
        /// SetupDisp moves it to pos_.
        /// </summary>
        DispObject dispObj_;
        ShopStockTitle[] titles_;
        ShopStockItem[] items_;
        /// <summary>
        /// Counter shared by all instances. It is appended to the scroll bar window name so each
        /// list registers a distinct window with UIMng.
        /// </summary>
        static int g_winNameSerial = 0;
        /// <summary>
        /// Template for the scroll bar window. Init clones and renames it for each instance, so the
        /// template's own name never changes.
        /// </summary>
        static UIWindowBuildInfo[] g_winInfoList = new UIWindowBuildInfo[]
	{
		new UIWindowBuildInfo(
		"WinSSLSB", 
		Vector3.zero, 
		Vector2.zero, 
		GameConst.CommonScrollBarUvs,
		false, 
		"common/scroll_bar_01",
		string.Empty)
	};
        /// <summary>
        /// One tag parser per list. Preset slots 0 and 1 are set just before each ParseText call in
        /// SetupItemInfo, so every built text depends only on the presets set right before it.
        /// </summary>
        TextTagParser parser_;
        /// <summary>
        /// Header data rebuilt by SetupItemInfo. It is null after ReleaseItemInfo and in modes that
        /// build no headers.
        /// </summary>
        List<TitleInfo> titleInfoes_;
        /// <summary>
        /// Row data rebuilt by SetupItemInfo, in the order it is displayed. It is null after
        /// ReleaseItemInfo, when a shop has no data, or in a mode with no case.
        /// </summary>
        List<ItemInfo> itemInfoes_;
        /// <summary>
        /// Header and row counts that every loop uses instead of the lists' Count. Each
        /// SetupItemInfo branch sets them after filling the lists, and ReleaseItemInfo zeroes them
        /// together with the lists.
        /// </summary>
        int titleElemNum_;
        int itemElemNum_;
        Vector3 pos_;
        /// <summary>
        /// Scroll offset set by the owner. SetupDispInfo clamps it into scrollLimitRect_, so x ends
        /// at 0 and y ends between yMin, which is at most 0, and 0.
        /// </summary>
        Vector2 scrollPos_;
        /// <summary>
        /// The x range is always 0 to 0. The y range runs from yMin to 0, where -yMin is how far
        /// the content height exceeds the view height.
        /// </summary>
        Rect scrollLimitRect_;
        Vector2 titleDispSize_;
        /// <summary>
        /// Top anchor for headers and rows, already shifted by the scroll offset. Title and row
        /// positions are added to it as negative y offsets.
        /// </summary>
        Vector3 itemDispBasePos_;
        Vector2 itemDispSize_;
        /// <summary>
        /// Unique name of this list's scroll bar window. Init uses it to look the control up, and
        /// other lists use it as a share source.
        /// </summary>
        string winModifiedName_;
        UIWindowCtrl scrCtrl_;
        Mode mode_;
        TownType townType_;
        SpotType spotType_;
        /// <summary>
        /// Result of the last SetupMode, saying whether the shown action can go ahead or why not.
        /// Callers read it through GetModeSetupResult.
        /// </summary>
        ModeSetupResult modeSetupResult_;
        bool isInventory_;
        /// <summary>
        /// Grays shop rows the current job cannot equip in Make_ItemSelect and
        /// GoodsShop_ItemBuySelect, and collapses any job or level problem in Make_ItemRecipe into
        /// Unable.
        /// </summary>
        bool isEquippableOnly_;
        /// <summary>
        /// Buy price multiplier taken from the shop data for townType_ and spotType_. It is 1 when
        /// no shop data is found, and it is also pushed to every bound row.
        /// </summary>
        float markup_;
        /// <summary>
        /// These three flags are latched by SetupItemDisp when a row's main button, icon button or
        /// extra button fires. They stay true until a Reset method or SetupMode clears them.
        /// </summary>
        bool isDecide_;
        bool isIconButtonDecide_;
        bool isAddButtonDecide_;
        /// <summary>
        /// Index into itemInfoes_ of the row behind the last latched tap. SetupMode sets it to 0,
        /// so the result getters read the first row until a tap happens.
        /// </summary>
        int resultItemIndex_;
        /// <summary>
        /// Index of the data row to highlight, or -1 for none. It is compared with itemInfoes_
        /// indexes, not pool slots.
        /// </summary>
        int highlightItemIndex_;

        #endregion

        #region PUBLIC_METHODS
        /// <summary>
        /// Passing another list shares that list's scroll bar window through shareName_. Headers
        /// and rows are always shared within this instance's own pools.
        /// </summary>
        public ShopStockList(
            ShopStockList shareList
            )
        {
            this.Init(shareList);
        }

        /// <summary>
        /// Must be called before the list is dropped. It removes the scroll bar control from UIMng
        /// and destroys the root GameObject, and Unity objects are not released by garbage
        /// collection alone.
        /// </summary>
        public void PreDestroy()
        {
            this.Term();
        }

        /// <summary>
        /// The order matters. SetupDispInfo clamps scrollPos_ and sets the sizes and base position
        /// that the later steps read. SetupItemDisp runs after SetupTitleDisp and so sees any fold
        /// that a header tap toggled in this same call, while the scroll limits still reflect the
        /// earlier fold state.
        /// </summary>
        public void Update()
        {
            this.SetupDispInfo();

            this.SetupDisp();

            this.SetupScrollBarDisp();

            this.SetupTitleDisp();

            this.SetupItemDisp();
        }

        /// <summary>
        /// Forwards enable state to the scroll bar and to every pooled header and row, whether or
        /// not it currently holds data.
        /// </summary>
        public void SetUIEnable(bool isUIEnable)
        {
            if (this.scrCtrl_ != null)
            {
                this.scrCtrl_.SetEnable(isUIEnable);
            }

            if (titles_ != null)
            {
                for (int i = 0; i < TITLE_NUM; ++i)
                {
                    if (titles_[i] != null)
                    {
                        titles_[i].SetUIEnable(isUIEnable);
                    }
                }
            }

            if (items_ != null)
            {
                for (int i = 0; i < ITEM_NUM; ++i)
                {
                    if (items_[i] != null)
                    {
                        items_[i].SetUIEnable(isUIEnable);
                    }
                }
            }
        }
        /// <summary>
        /// Shows or hides with the default non-immediate transition.
        /// </summary>
        public override void SetDisp(bool isDisp)
        {
            this.SetDisp(isDisp, false);
        }

        /// <summary>
        /// Stores the flag in the inherited isDisp_ and forwards it at once. Later Updates combine
        /// isDisp_ with each object's own state, so an unused header or row stays hidden even while
        /// the list is shown.
        /// </summary>
        public override void SetDisp(bool isDisp, bool isImmediately)
        {
            this.isDisp_ = isDisp;

            if (this.scrCtrl_ != null) { this.scrCtrl_.SetDisp(this.isDisp_, isImmediately); }

            if (titles_ != null)
            {
                for (int i = 0; i < TITLE_NUM; ++i)
                {
                    if (titles_[i] != null)
                    {
                        titles_[i].SetDisp(this.isDisp_, isImmediately);
                    }
                }
            }

            if (items_ != null)
            {
                for (int i = 0; i < ITEM_NUM; ++i)
                {
                    if (items_[i] != null)
                    {
                        items_[i].SetDisp(this.isDisp_, isImmediately);
                    }
                }
            }
        }

        /// <summary>
        /// SetupItemInfo calls this with true after every rebuild so that each pooled object
        /// redraws its newly bound data.
        /// </summary>
        public void SetRefresh(bool isRefresh)
        {
            if (titles_ != null)
            {
                for (int i = 0; i < TITLE_NUM; ++i)
                {
                    if (titles_[i] != null)
                    {
                        titles_[i].SetRefresh(isRefresh);
                    }
                }
            }

            if (items_ != null)
            {
                for (int i = 0; i < ITEM_NUM; ++i)
                {
                    if (items_[i] != null)
                    {
                        items_[i].SetRefresh(isRefresh);
                    }
                }
            }
        }

        /// <summary>位置を設定する</summary>
        public void SetPos(Vector3 pos)
        {
            // Takes effect on the next Update, when SetupDisp writes it to the root transform's
            // local position.
            this.pos_ = pos;
        }

        /// <summary>スクロール位置を設定する</summary>
        public void SetScrollPos(Vector2 scrollPos)
        {
            // Not validated here. The next Update clamps it to GetScrollLimitRect, so y should be
            // zero or negative, and x ends at 0.
            this.scrollPos_ = scrollPos;
        }

        /// <summary>スクロール限界領域を返す</summary>
        public Rect GetScrollLimitRect()
        {
            // Reflects the last Update. The owner can use it to bound drag input before calling
            // SetScrollPos.
            return this.scrollLimitRect_;
        }

        /// <summary>推奨表示サイズを返す</summary>
        public static Vector2 GetSuitableDispSize(bool isInventory = false)
        {
            // Returns the view width and the height left below the navigation bar, tab and shop
            // banner, which is the same height SetupDispInfo uses for the scroll range.
            Vector2 homeNaviBarDispSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 homeTabDispSize = HomeTab.GetSuitableDispSize();
            Vector2 shopBannerDispSize = ShopBanner.GetSuitableDispSize();
            Vector2 inventoryBannerDispSize = InventoryBanner.GetSuitableDispSize();

            Vector2 size;
            Vector2 res = GameConst.GetResolution();
            float resRatio = GameConst.GetResolutionRatio();
            // For example, with a resolution height of 1136, a ratio of 1, a nav bar of 100, a tab
            // of 80 and a banner of 60, the height is 1136 - 240 = 896. An inventory banner of 70
            // would make it 826.
            size.x = res.x / resRatio;
            size.y = res.y / resRatio - (homeNaviBarDispSize.y + homeTabDispSize.y + shopBannerDispSize.y);
            if (isInventory)
            {
                size.y -= inventoryBannerDispSize.y;
            }

            return size;
        }

        /// <summary>全てのボタンをリセットする</summary>
        public void ResetAllButton()
        {
            // Clears button state on every pooled header and row, including unused ones.
            if (titles_ != null)
            {
                for (int i = 0; i < TITLE_NUM; ++i)
                {
                    if (titles_[i] != null)
                    {
                        titles_[i].ResetButton();
                    }
                }
            }

            if (items_ != null)
            {
                for (int i = 0; i < ITEM_NUM; ++i)
                {
                    if (items_[i] != null)
                    {
                        items_[i].ResetAllButton();
                    }
                }
            }
        }
        #endregion

        #region 決定処理
        /// <summary>全ての決定処理をリセットする</summary>
        public void ResetAllDecide()
        {
            // Clears all three latched tap flags; resultItemIndex_ keeps its value.
            this.ResetDecide();

            this.ResetIconButtonDecide();

            this.ResetAddButtonDecide();
        }

        /// <summary>決定処理の状態を返す</summary>
        public bool IsDecide()
        {
            // Stays true after a row's main button fires until ResetDecide, ResetAllDecide or
            // SetupMode clears it.
            return this.isDecide_;
        }

        /// <summary>決定処理をリセットする</summary>
        public void ResetDecide()
        {
            this.isDecide_ = false;
        }

        /// <summary>アイテムアイコンボタン決定処理の状態を返す</summary>
        public bool IsIconButtonDecide()
        {
            return this.isIconButtonDecide_;
        }

        /// <summary>アイテムアイコンボタン決定処理をリセットする</summary>
        public void ResetIconButtonDecide()
        {
            this.isIconButtonDecide_ = false;
        }

        /// <summary>アイテム追加ボタン決定処理の状態を返す</summary>
        public bool IsAddButtonDecide()
        {
            return this.isAddButtonDecide_;
        }

        /// <summary>アイテム追加ボタン決定処理をリセットする</summary>
        public void ResetAddButtonDecide()
        {
            this.isAddButtonDecide_ = false;
        }
        #endregion

        #region 問い合わせ結果
        /// <summary>アイテムインデックスを返す</summary>
        public int GetResultItemIndex()
        {
            // Returned without the range check the other result getters apply. It can be -1 or
            // past the end if no valid row was tapped or the list was rebuilt.
            return this.resultItemIndex_;
        }

        /// <summary>アイテムIDを返す</summary>
        public string GetResultItemID()
        {
            // Each result getter below returns a neutral default (null, 0, false or Warrior) when
            // no list exists or the index falls outside the current rows, for example after a mode
            // that built an empty list.
            if ((this.itemInfoes_ != null) &&
                (this.resultItemIndex_ >= 0) &&
                (this.resultItemIndex_ < this.itemElemNum_))
            {
                return this.itemInfoes_[this.resultItemIndex_].itemID;
            }
            return null;
        }

        /// <summary>アイテムキーを返す</summary>
        public string GetResultItemKey()
        {
            if ((this.itemInfoes_ != null) &&
                (this.resultItemIndex_ >= 0) &&
                (this.resultItemIndex_ < this.itemElemNum_))
            {
                return this.itemInfoes_[this.resultItemIndex_].itemKey;
            }
            return null;
        }

        /// <summary>個数を返す</summary>
        public int GetResultItemQuantity()
        {
            if ((this.itemInfoes_ != null) &&
                (this.resultItemIndex_ >= 0) &&
                (this.resultItemIndex_ < this.itemElemNum_))
            {
                return this.itemInfoes_[this.resultItemIndex_].itemQuantity;
            }
            return 0;
        }

        /// <summary>アイコンアイテムIDを返す</summary>
        public string GetResultIconItemID()
        {
            if ((this.itemInfoes_ != null) &&
                (this.resultItemIndex_ >= 0) &&
                (this.resultItemIndex_ < this.itemElemNum_))
            {
                return this.itemInfoes_[this.resultItemIndex_].iconItemID;
            }
            return null;
        }

        /// <summary>装備データを返す</summary>
        public EquipmentData GetResultItemEquipmentData()
        {
            if ((this.itemInfoes_ != null) &&
                (this.resultItemIndex_ >= 0) &&
                (this.resultItemIndex_ < this.itemElemNum_))
            {
                return this.itemInfoes_[this.resultItemIndex_].equip;
            }
            return null;
        }

        /// <summary>職業を返す</summary>
        public PlayerJob GetResultItemJob()
        {
            if ((this.itemInfoes_ != null) &&
                (this.resultItemIndex_ >= 0) &&
                (this.resultItemIndex_ < this.itemElemNum_))
            {
                return this.itemInfoes_[this.resultItemIndex_].job;
            }
            // Warrior is also ItemInfo's default job, so a missing row reads the same as a row
            // with no job set.
            return PlayerJob.Warrior;
        }

        /// <summary>アイテム追加ボタンを使用中かを返す</summary>
        public bool IsResultItemAddButtonUse()
        {
            if ((this.itemInfoes_ != null) &&
                (this.resultItemIndex_ >= 0) &&
                (this.resultItemIndex_ < this.itemElemNum_))
            {
                return this.itemInfoes_[this.resultItemIndex_].isButtonUse;
            }
            return false;
        }

        /// <summary>指定したアイテムのチェックボックスの状態を変更する</summary>
        public void SetResultItemCheckBoxChecked(bool isChecked)
        {
            if ((this.itemInfoes_ != null) &&
                (this.resultItemIndex_ >= 0) &&
                (this.resultItemIndex_ < this.itemElemNum_))
            {
                // ItemInfo is a struct and the List indexer returns a copy, so the copy is changed
                // and written back. Assigning to the field through the indexer would not compile.
                ItemInfo info = this.itemInfoes_[this.resultItemIndex_];
                info.isCheckBoxChecked = isChecked;
                this.itemInfoes_[this.resultItemIndex_] = info;
            }
        }

        /// <summary>指定の行のチェックボックス状態を返す</summary>
        public bool IsResultItemCheckBoxChecked()
        {
            if ((this.itemInfoes_ != null) &&
                (this.resultItemIndex_ >= 0) &&
                (this.resultItemIndex_ < this.itemElemNum_))
            {
                return this.itemInfoes_[this.resultItemIndex_].isCheckBoxChecked;
            }
            return false;
        }

        /// <summary>指定がアイテムがグレーアウト中かを返す</summary>
        public bool IsResultItemGrayOut()
        {
            if ((this.itemInfoes_ != null) &&
                (this.resultItemIndex_ >= 0) &&
                (this.resultItemIndex_ < this.itemElemNum_))
            {
                return this.itemInfoes_[this.resultItemIndex_].isGrayOut;
            }
            return false;
        }

        /// <summary>チェックされているアイテムのアイテムID配列を返す</summary>
        public List<string> GetCheckedItemIDList()
        {
            // Collects the IDs of rows that both use a check box and are checked, in display
            // order. It returns an empty list when no rows exist.
            List<string> itemIDList = new List<string>();
            if (this.itemInfoes_ != null)
            {
                for (int i = 0; i < this.itemElemNum_; ++i)
                {
                    if (this.itemInfoes_[i].isCheckBoxUse)
                    {
                        if (this.itemInfoes_[i].isCheckBoxChecked)
                        {
                            itemIDList.Add(this.itemInfoes_[i].itemID);
                        }
                    }
                }
            }
            return itemIDList;
        }
        #endregion

        /// <summary>
        /// Takes an itemInfoes_ index. SetupItemDisp highlights the pool slot currently bound to
        /// that row.
        /// </summary>
        public void SetHighlightItemIndex(int itemIndex)
        {
            this.highlightItemIndex_ = itemIndex;
        }

        public void ResetHighlightItemIndex()
        {
            // Clears the highlight, which SetupMode also does before rebuilding.
            this.highlightItemIndex_ = -1;
        }

        /// <summary>モードを設定する</summary>
        public void SetupMode(
            Mode mode,
            TownType townType = TownType.None,
            SpotType spotType = SpotType.None,
            string itemID = null,
            string itemKey = null,
            EquipmentData itemEquip = null,
            string itemID2 = null,
            string itemKey2 = null,
            EquipmentData itemEquip2 = null,
            int itemQuantity = 1,
            int itemPrice = 0
            )
        {
            // モードを設定
            this.mode_ = mode;

            // 街の種類を設定
            this.townType_ = townType;

            // 場所の種類を設定
            this.spotType_ = spotType;

            // 表示モードのセットアップ結果を設定
            this.modeSetupResult_ = ModeSetupResult.None;

            // 決定処理をリセット
            this.isDecide_ = false;

            // アイコンボタンの決定処理をリセット
            this.isIconButtonDecide_ = false;

            // 追加ボタンの決定処理をリセット
            this.isAddButtonDecide_ = false;

            // 問合わせ結果をリセット
            this.resultItemIndex_ = 0;
            // Cleared before SetupItemInfo because the sort-order and skill-element modes set the
            // highlight while building rows; clearing it afterwards would lose their choice.
            this.highlightItemIndex_ = -1;

            // 表示用アイテムを作成
            this.SetupItemInfo(
                itemID,
                itemKey,
                itemEquip,
                itemID2,
                itemKey2,
                itemEquip2,
                itemQuantity,
                itemPrice);

            // タイトルの表示モードを設定
            if (this.titles_ != null)
            {
                // Every mode gives headers the same Item mode; only the row mode depends on the
                // screen.
                ShopStockTitle.Mode titleMode = ShopStockTitle.Mode.Item;
                for (int i = 0; i < TITLE_NUM; ++i)
                {
                    if (this.titles_[i] != null)
                    {
                        this.titles_[i].SetMode(titleMode);
                    }
                }
            }

            // アイテムの表示モードを設定
            if (this.items_ != null)
            {
                // Normal stays in place for any mode without a case here, such as Num.
                ShopStockItem.Mode itemMode = ShopStockItem.Mode.Normal;
                switch (mode) {
                    case Mode.Make_ItemSelect:
                        itemMode = ShopStockItem.Mode.Make_ItemSelect;
                        break;
                    case Mode.Make_ItemQuantity:
                        itemMode = ShopStockItem.Mode.Make_ItemQuantity;
                        break;
                    case Mode.Make_ItemRecipe:
                    case Mode.Enhance_ItemRecipe:
                        itemMode = ShopStockItem.Mode.Make_ItemRecipe;
                        break;
                    case Mode.Make_Progress:
                    case Mode.Make_ProgressAlchemy:
                    case Mode.Synthesis_ItemPreview:
                        itemMode = ShopStockItem.Mode.Make_Progress;
                        break;

                    case Mode.Enhance_ItemSelect:
                        itemMode = ShopStockItem.Mode.Enhance_ItemSelect;
                        break;
                    case Mode.Enhance_ItemQuantity:
                        itemMode = ShopStockItem.Mode.Enhance_ItemQuantity;
                        break;

                    case Mode.Decline_ItemSelect:
                        itemMode = ShopStockItem.Mode.Decline_ItemSelect;
                        break;
                    case Mode.Decline_ItemConfirm:
                        itemMode = ShopStockItem.Mode.Decline_ItemConfirm;
                        break;

                    case Mode.Synthesis_ItemRecipe:
                        itemMode = ShopStockItem.Mode.Synthesis_ItemRecipe;
                        break;
                    case Mode.Synthesis_ItemSelect:
                        itemMode = ShopStockItem.Mode.Synthesis_ItemSelect;
                        break;

                    case Mode.GoodsShop_ItemBuySelect:
                    case Mode.GoodsShop_ItemBuyConfirm:
                        itemMode = ShopStockItem.Mode.GoodsShop_ItemBuy;
                        break;
                    case Mode.GoodsShop_ItemSellSelect:
                    case Mode.GoodsShop_ItemSellSelect_OnlyForSell:
                        itemMode = ShopStockItem.Mode.GoodsShop_ItemSell;
                        break;
                    case Mode.GoodsShop_ItemSellQuantity:
                        itemMode = ShopStockItem.Mode.GoodsShop_ItemQuantity;
                        break;
                    case Mode.GoodsShop_ItemSellConfirm:
                        // For example, selling an equipment item or a stack the player holds at
                        // most one of shows a plain confirm row. Holding five of a consumable
                        // switches to the quantity row mode instead, and an empty ID also falls
                        // back to confirm.
                        if (!string.IsNullOrEmpty(itemID))
                        {
                            if (EquipmentData.IsValidID(itemID))
                            {
                                itemMode = ShopStockItem.Mode.GoodsShop_ItemConfirm;
                            }
                            else if (InventoryData.Inventory.GetPossessNum(itemID) <= 1)
                            {
                                itemMode = ShopStockItem.Mode.GoodsShop_ItemConfirm;
                            }
                            else
                            {
                                itemMode = ShopStockItem.Mode.GoodsShop_ItemQuantity;
                            }
                        }
                        else
                        {
                            itemMode = ShopStockItem.Mode.GoodsShop_ItemConfirm;
                        }
                        break;

                    // Bidding, bid confirmation and the player's own offer list share one offer
                    // row mode and differ only in the data SetupItemInfo fills in.
                    case Mode.Bazaar_ItemBidSelect:
                    case Mode.Bazaar_ItemBidConfirm:
                    case Mode.Bazaar_ItemOfferList:
                        itemMode = ShopStockItem.Mode.Bazaar_ItemOffer;
                        break;
                    case Mode.Bazaar_ItemBidSortOrder:
                        itemMode = ShopStockItem.Mode.Bazaar_ItemSortOrder;
                        break;
                    case Mode.Bazaar_ItemBidSortOrder_EquipLevel:
                        itemMode = ShopStockItem.Mode.Bazaar_ItemSortOrder_EquipLevel;
                        break;
                    case Mode.Bazaar_ItemBidFilter:
                        itemMode = ShopStockItem.Mode.Bazaar_ItemFilter;
                        break;
                    case Mode.Bazaar_ItemBidFilter_EquipItemType:
                        itemMode = ShopStockItem.Mode.Bazaar_ItemFilter_EquipItemType;
                        break;
                    case Mode.Bazaar_ItemBidFilter_Essence:
                        itemMode = ShopStockItem.Mode.Bazaar_ItemFilter_Essence;
                        break;
                    case Mode.Bazaar_ItemBidFilter_Skill:
                        itemMode = ShopStockItem.Mode.Bazaar_ItemFilter_Skill;
                        break;
                    case Mode.Bazaar_ItemBidFilter_EquipLevel:
                        itemMode = ShopStockItem.Mode.Bazaar_ItemFilter_EquipLevel;
                        break;
                    case Mode.Bazaar_ItemBidFilter_Resist:
                        itemMode = ShopStockItem.Mode.Bazaar_ItemFilter_Resist;
                        break;
                    case Mode.Bazaar_ItemBidFilter_Resist_SkillElement:
                        itemMode = ShopStockItem.Mode.Bazaar_ItemFilter_SkillElement;
                        break;

                    case Mode.Bazaar_ItemOfferSelect:
                    case Mode.Bazaar_ItemOfferProperty:
                    case Mode.Bazaar_ItemOfferConfirm:
                        itemMode = ShopStockItem.Mode.Inventory;
                        break;

                    case Mode.Bank_GoldQuantity:
                        itemMode = ShopStockItem.Mode.Bank_GoldQuantity;
                        break;

                    case Mode.Guild_QuestSelect_Current:
                    case Mode.Guild_QuestSelect_Cleared:
                        itemMode = ShopStockItem.Mode.Guild_QuestSelect;
                        break;

                    case Mode.Church_JobSelect:
                        itemMode = ShopStockItem.Mode.Church_JobSelect;
                        break;
                    default:
                        break;
                }
                // Every pooled row gets the mode, including those not bound to data, so all of
                // them agree when scrolling rebinds them.
                for (int i = 0; i < ITEM_NUM; ++i)
                {
                    if (this.items_[i] != null)
                    {
                        this.items_[i].SetMode(itemMode);
                    }
                }
            }
        }

        /// <summary>モードを返す</summary>
        public Mode GetMode()
        {
            return this.mode_;
        }

        /// <summary>モードのセットアップ結果を返す</summary>
        public ModeSetupResult GetModeSetupResult()
        {
            return this.modeSetupResult_;
        }

        /// <summary>インベントリ用かを設定する</summary>
        public void SetInventory(bool isInventory)
        {
            this.isInventory_ = isInventory;
        }

        /// <summary>インベントリ用かを返す</summary>
        public bool IsInventory()
        {
            return this.isInventory_;
        }

        /// <summary>装備可能品のみを表示するかを設定する</summary>
        public void SetEquippableOnly(bool isEquippableOnly)
        {
            this.isEquippableOnly_ = isEquippableOnly;
        }

        /// <summary>装備可能品のみを表示するかを返す</summary>
        public bool IsEquippableOnly()
        {
            return this.isEquippableOnly_;
        }

        #region PRIVATE_METHODS
        /// <summary>init</summary>
        void Init(
            ShopStockList shareList
            )
        {
            // display object
            this.dispObj_ = new DispObject();
            solritor.Debug.Assert(this.dispObj_ != null);

            // Root object for everything this list shows. The scroll bar, headers and rows are
            // parented to it, and Term destroys it last.
            GameObject obj = new GameObject("ShopStockList_");
            solritor.Debug.Assert(obj != null);
            this.dispObj_.SetGameObject(obj);
            this.dispObj_.SetTransform(obj.transform);

            // scroll bar
            {
                // The window name gets a numeric suffix of its own, which is the name the control is
                // later looked up by.
                this.winModifiedName_ = g_winInfoList[0].name_ + "_" + g_winNameSerial++;
                // Cloning keeps the shared template unchanged for later instances. The serial is
                // post-incremented, so the first list created gets suffix _0 and the third gets
                // _2.
                UIWindowBuildInfo info = g_winInfoList[0].Clone();
                info.name_ = this.winModifiedName_;
                if (shareList != null)
                {
                    // The new window names the other list's window as its share source. What
                    // sharing means is decided inside UIMng.
                    info.shareName_ = shareList.winModifiedName_;
                }
                UIMng.GetInstance().AddWindow(info);
                // The control is found by the unique name just registered. It may come back null,
                // and every later use of scrCtrl_ checks for that.
                this.scrCtrl_ = (UIWindowCtrl)UIMng.GetInstance().SearchControlByName(this.winModifiedName_);
                if (this.scrCtrl_ != null)
                {
                    this.scrCtrl_.SetParentGameObject(obj);
                }
            }

            // titles
            this.titles_ = new ShopStockTitle[TITLE_NUM];
            solritor.Debug.Assert(this.titles_ != null);
            for (int i = 0; i < TITLE_NUM; ++i)
            {
                // Header 0 is built with no share source, and each later header receives header 0
                // as its share source. All headers take their index and the root object.
                this.titles_[i] = new ShopStockTitle(i, obj, i == 0 ? null : this.titles_[0]);
                solritor.Debug.Assert(this.titles_[i] != null);
            }

            // items
            this.items_ = new ShopStockItem[ITEM_NUM];
            solritor.Debug.Assert(this.items_ != null);
            for (int i = 0; i < ITEM_NUM; ++i)
            {
                // Rows follow the same pattern: row 0 stands alone, and rows 1 to 19 share from
                // row 0.
                this.items_[i] = new ShopStockItem(i, obj, i == 0 ? null : this.items_[0]);
                solritor.Debug.Assert(this.items_[i] != null);
            }

            // tag parser
            this.CreateTagParser();

            // default settings
            this.SetInventory(false);
            // A new list starts visible, unscrolled and at the origin. The scroll range stays
            // empty until the first Update computes it.
            this.isDisp_ = true;
            this.pos_ = Vector3.zero;
            this.scrollPos_ = Vector2.zero;
            this.scrollLimitRect_ = Rect.MinMaxRect(0.0f, 0.0f, 0.0f, 0.0f);
            this.titleDispSize_ = Vector2.zero;
            this.itemDispBasePos_ = Vector3.zero;
            this.itemDispSize_ = Vector2.zero;
        }

        /// <summary>term</summary>
        void Term()
        {
            // items
            this.ReleaseItemInfo();

            // tag parser
            this.DestroyTagParser();

            // Each step is null-guarded and nulls its field, so a second PreDestroy finds nothing
            // left to release. Rows and headers get PreDestroy before the root object they are
            // parented to is destroyed.
            if (this.items_ != null)
            {
                for (int i = 0; i < ITEM_NUM; ++i)
                {
                    if (this.items_[i] != null)
                    {
                        this.items_[i].PreDestroy();
                        this.items_[i] = null;
                    }
                }
                this.items_ = null;
            }

            // titles
            if (this.titles_ != null)
            {
                for (int i = 0; i < TITLE_NUM; ++i)
                {
                    if (this.titles_[i] != null)
                    {
                        this.titles_[i].PreDestroy();
                        this.titles_[i] = null;
                    }
                }
                this.titles_ = null;
            }

            // scroll bar
            if (this.scrCtrl_ != null) { this.scrCtrl_.SetParentGameObject(null); }
            // The scroll bar is unparented first and then deleted through UIMng, which created it
            // in Init. Both happen before the root GameObject is destroyed below.
            if (this.scrCtrl_ != null)
            {
                UIMng.GetInstance().DeleteControl(this.scrCtrl_);
                this.scrCtrl_ = null;
            }

            // display object
            if (this.dispObj_ != null)
            {
                GameObject obj = this.dispObj_.GetGameObject();
                if (obj != null)
                {
                    // Destroying the root also destroys any child GameObjects still under it,
                    // which is standard Unity behaviour.
                    GameObject.Destroy(obj);
                    this.dispObj_.SetGameObject(null);
                }
                this.dispObj_ = null;
            }
        }

        /// <summary>アイテム情報をセットアップする</summary>
        void SetupItemInfo(
            string itemID,
            string itemKey,
            EquipmentData itemEquip,
            string itemID2,
            string itemKey2,
            EquipmentData itemEquip2,
            int itemQuantity,
            int itemPrice
            )
        {
            // アイテム情報を開放
            this.ReleaseItemInfo();

            // ショップ情報を取得
            string shopID = ShopDataHelper.GetShopID(this.townType_, this.spotType_);
            // Shop data is looked up only to supply shop stock and markup_. markup_ is reset to 1
            // on every rebuild, so an earlier shop's markup never carries into a mode without shop
            // data.
            ShopData shopData = null;
            this.markup_ = 1.0f;
            // Only a non-empty ID present in ShopList with a non-null entry yields shop data;
            // every other case leaves shopData null.
            if (!string.IsNullOrEmpty(shopID))
            {
                if (ShopData.ShopList.ContainsKey(shopID))
                {
                    if (ShopData.ShopList[shopID] != null)
                    {
                        shopData = ShopData.ShopList[shopID];
                        this.markup_ = shopData.Markup;
                    }
                }
            }

            // アイテム情報をセットアップ
            switch (this.mode_)
            {
                // Shop stock for crafting and for buying. Both build one header per subcategory
                // for equipment, consumables and ingredients, then gray rows the player cannot
                // afford or equip.
                case Mode.Make_ItemSelect:
                case Mode.GoodsShop_ItemBuySelect:
                    {
                        // Without shop data the lists stay null from ReleaseItemInfo and both
                        // counts stay 0, so the gray-out loop below does nothing.
                        if (shopData != null)
                        {
                            // every category
                            this.itemElemNum_ = 
                                shopData.EquipmentItems.Count +
                                        shopData.ConsumableItems.Count +
                                        shopData.IngredientItems.Count;
                            // The count comes from the shop's three lists before any row is added,
                            // and the loop below reads itemInfoes_[i] up to it. The categorized
                            // dictionaries must therefore hold exactly that many IDs in total.
                            this.itemInfoes_ = new List<ItemInfo>(this.itemElemNum_);
                            this.titleInfoes_ = new List<TitleInfo>();

                            // equipments
                            {
                                // The four flags pick a single category; this call asks for
                                // equipment only, and the next two ask for consumables and
                                // ingredients.
                                Dictionary <string, List<string>> categorizedData = ShopData.GetCategorizedData(shopID, false, true, false, false);
                                this.AddItemAndTitleInfo(
                                    EquipmentItemData.GetCategoryName(),
                                    categorizedData);
                            }

                            // consumables
                            {
                                Dictionary <string, List<string>> categorizedData = ShopData.GetCategorizedData(shopID, false, false, true, false);
                                this.AddItemAndTitleInfo(
                                    ConsumableItemData.GetCategoryName(),
                                    categorizedData);
                            }

                            // ingredients
                            {
                                Dictionary <string, List<string>> categorizedData = ShopData.GetCategorizedData(shopID, false, false, false, true);
                                this.AddItemAndTitleInfo(
                                    IngredientItemData.GetCategoryName(),
                                    categorizedData);
                            }

                            this.titleElemNum_ = this.titleInfoes_.Count;
                        }
                    }

                    for (int i = 0; i < this.itemElemNum_; ++i)
                    {
                        // 材料、ゴールドが足りているかチェック
                        bool isPossessItem = false;
                        // Crafting needs both the recipe materials and the gold for one unit.
                        // Buying checks gold only, and IsPossessItemGold prices it according to
                        // spotType_, with markup at a goods shop.
                        if (this.mode_ == Mode.Make_ItemSelect)
                        {
                            isPossessItem = this.IsPossessItemRecipeItemsAndGold(
                                this.itemInfoes_[i].itemID,
                                this.itemInfoes_[i].itemKey,
                                this.itemInfoes_[i].equip,
                                1,
                                SynthesisType.Synthesis);
                        }
                        else
                        {
                            isPossessItem = this.IsPossessItemGold(
                                this.itemInfoes_[i].itemID,
                                this.itemInfoes_[i].itemKey,
                                this.itemInfoes_[i].equip,
                                1);
                        }

                        // 装備不可かチェック
                        bool isEquiped = false;
                        // isEquiped becomes true for an equipment row when no job meets the item's
                        // level requirements, or when the player's current job is not among those
                        // that do. The check is skipped unless isEquippableOnly_ is set.
                        if (isEquippableOnly_)
                        {
                            if (EquipmentData.IsValidID(itemInfoes_[i].itemID))
                            {
                                PlayerData player = PlayerMng.GetInstance().MyPlayer;
                                EquipmentItemData equipmentItem = DataLoader.GetData<EquipmentItemData>(this.itemInfoes_[i].itemID);
                                // The shop holds catalog IDs, so an EquipmentData with an empty
                                // key is built around the catalog entry for the job check.
                                EquipmentData equipment = new EquipmentData(this.itemInfoes_[i].itemID, string.Empty);
                                equipment.EquipmentItemData = equipmentItem;
                                List<PlayerJob> equippableJobs = this.GetItemEquippableJobs(equipment, player);
                                if (equippableJobs.Count <= 0)
                                {
                                    isEquiped = true;
                                }
                                else if (!equippableJobs.Contains(player.Job))
                                {
                                    isEquiped = true;
                                }
                            }
                        }

                        // グレーアウト
                        if (!isPossessItem || isEquiped)
                        {
                            ItemInfo info = this.itemInfoes_[i];
                            info.isGrayOut = true;
                            this.itemInfoes_[i] = info;
                        }
                    }
                    this.modeSetupResult_ = ModeSetupResult.None;
                    break;
                // Offers ten rows for crafting quantities 1 to 10, graying each quantity whose
                // materials or gold run short. For example, if gold covers only three units, rows
                // 4 to 10 are grayed.
                case Mode.Make_ItemQuantity:
                    {
                        this.itemInfoes_ = new List<ItemInfo>();

                        if (itemID != null)
                        {
                            for (int i = 0; i < 10; ++i)
                            {
                                int quantity = 1 + i;

                                // 材料、ゴールドが足りているかチェック
                                bool isPossessItem = false;
                                isPossessItem = this.IsPossessItemRecipeItemsAndGold(
                                    itemID,
                                    itemKey,
                                    itemEquip,
                                    quantity,
                                    SynthesisType.Synthesis);

                                ItemInfo info = new ItemInfo(itemID);
                                info.itemQuantity = quantity;
                                info.isGrayOut = !isPossessItem;
                                info.titleIndex = -1;
                                this.itemInfoes_.Add(info);
                            }
                        }
                    }
                    // The list is always created here, so a null itemID gives an empty list and
                    // not a null one.
                    this.itemElemNum_ = this.itemInfoes_.Count;
                    this.titleElemNum_ = 0;
                    this.modeSetupResult_ = ModeSetupResult.None;
                    break;
                // Lists the recipe ingredients with the amounts held and needed. Gold is compared
                // directly against the catalog price times itemQuantity here, not through the
                // spot-dependent fee.
                case Mode.Make_ItemRecipe:
                    {
                        bool isNotEnoughIng = false;
                        bool isNotEnoughGold = InventoryData.Inventory.Gold < this.GetItemPrice(itemID, itemKey, itemEquip) * itemQuantity;

                        // Asks for per-unit amounts; each row then multiplies by itemQuantity for
                        // its own shortage test.
                        Dictionary <string, int> recipeItems = this.GetItemRecipeItems(
                            itemID, null, null, 1, SynthesisType.Synthesis);

                        this.itemInfoes_ = new List<ItemInfo>();
                        foreach (KeyValuePair<string, int> recipeItem in recipeItems)
                        {
                            ItemInfo info = new ItemInfo(recipeItem.Key);
                            info.itemNecessaryNum = recipeItem.Value;
                            info.itemPossessNum = InventoryData.Inventory.GetPossessNum(recipeItem.Key);
                            info.itemQuantity = itemQuantity;
                            // For example, needing 2 per unit, crafting 3 and holding 5 grays the
                            // row because 5 < 6, and the setup result becomes IngShortage or
                            // IngGoldShortage.
                            info.isGrayOut = info.itemPossessNum < info.itemNecessaryNum * itemQuantity;
                            info.titleIndex = -1;
                            this.itemInfoes_.Add(info);

                            if (info.itemPossessNum < info.itemNecessaryNum * itemQuantity)
                            {
                                isNotEnoughIng = true;
                            }
                        }

                        this.itemElemNum_ = this.itemInfoes_.Count;
                        this.titleElemNum_ = 0;

                        // Material and gold shortages take precedence. The job and level checks
                        // below run only when both are covered.
                        if (isNotEnoughGold)
                        {
                            if (isNotEnoughIng)
                            {
                                this.modeSetupResult_ = ModeSetupResult.IngGoldShortage;
                            }
                            else
                            {
                                this.modeSetupResult_ = ModeSetupResult.GoldShortage;
                            }
                        }
                        else if (isNotEnoughIng)
                        {
                            this.modeSetupResult_ = ModeSetupResult.IngShortage;
                        }
                        else
                        {
                            this.modeSetupResult_ = ModeSetupResult.None;

                            // Only equipment gets the job checks. The result becomes
                            // AllJobExcluded when no job has a requirement and CurJobExcluded when
                            // other jobs do but the current one does not. When every job with a
                            // requirement is under its level it becomes AllLevelShortage, and when
                            // only the current job is under level it becomes CurLevelShortage.
                            if (EquipmentData.IsValidID(itemID))
                            {
                                PlayerData player = PlayerMng.GetInstance().MyPlayer;
                                EquipmentItemData equipmentItem = DataLoader.GetData<EquipmentItemData>(itemID);
                                EquipmentData equipment = new EquipmentData(itemID, string.Empty);
                                equipment.EquipmentItemData = equipmentItem;
                                List<PlayerJob> requiredJobs = this.GetItemRequiredJobs(equipment);
                                List<PlayerJob> equippableJobs = this.GetItemEquippableJobs(equipment, player);
                                if (!requiredJobs.Contains(player.Job))
                                {
                                    if (requiredJobs.Count <= 0)
                                    {
                                        this.modeSetupResult_ = ModeSetupResult.AllJobExcluded;
                                    }
                                    else
                                    {
                                        this.modeSetupResult_ = ModeSetupResult.CurJobExcluded;
                                    }
                                }
                                else if (equippableJobs.Count <= 0)
                                {
                                    this.modeSetupResult_ = ModeSetupResult.AllLevelShortage;
                                }
                                else if (!equippableJobs.Contains(player.Job))
                                {
                                    this.modeSetupResult_ = ModeSetupResult.CurLevelShortage;
                                }

                                // With isEquippableOnly_ set, any of those job or level results is
                                // reported as Unable.
                                if (this.isEquippableOnly_)
                                {
                                    if (this.modeSetupResult_ != ModeSetupResult.None)
                                    {
                                        this.modeSetupResult_ = ModeSetupResult.Unable;
                                    }
                                }
                            }
                        }
                    }
                    break;
                // Shows the item being crafted, plus a second row only when a second EquipmentData
                // is given.
                case Mode.Make_Progress:
                case Mode.Make_ProgressAlchemy:
                    {
                        this.itemInfoes_ = new List<ItemInfo>();

                        if (itemID != null)
                        {
                            ItemInfo info = new ItemInfo(itemID);
                            info.itemKey = itemKey;
                            info.itemQuantity = itemQuantity;
                            info.equip = itemEquip;
                            info.titleIndex = -1;
                            this.itemInfoes_.Add(info);

                            if (itemEquip2 != null)
                            {
                                info = new ItemInfo(itemID2);
                                info.itemKey = itemKey2;
                                info.itemQuantity = itemQuantity;
                                info.equip = itemEquip2;
                                info.titleIndex = -1;
                                this.itemInfoes_.Add(info);
                            }
                        }
                    }
                    this.itemElemNum_ = this.itemInfoes_.Count;
                    this.titleElemNum_ = 0;
                    this.modeSetupResult_ = ModeSetupResult.None;
                    break;
                // Builds rows from the inventory, grouped under one header per subcategory.
                // SetupItemEquippedFlags(true) later grays whatever is currently equipped.
                case Mode.Enhance_ItemSelect:
                case Mode.Decline_ItemSelect:
                case Mode.GoodsShop_ItemSellSelect:
                case Mode.GoodsShop_ItemSellSelect_OnlyForSell:
                case Mode.Bazaar_ItemOfferSelect:
                    {
                        this.itemInfoes_ = new List<ItemInfo>();
                        this.titleInfoes_ = new List<TitleInfo>();

                        // equipments
                        {
                            // Every mode in this group lists equipment.
                            // AddItemAndTitleInfoForEquipments is passed false, so no empty row is
                            // inserted.
                            Dictionary<string, List<EquipmentData>> categorizedData = InventoryData.Inventory.GetEquipmentCategorizedData();
                            this.AddItemAndTitleInfoForEquipments(
                                EquipmentItemData.GetCategoryName(),
                                categorizedData,
                                false);
                        }

                        // consumables, ingredients
                        if (
                            (this.mode_ == Mode.GoodsShop_ItemSellSelect)
                            || (this.mode_ == Mode.GoodsShop_ItemSellSelect_OnlyForSell)
                            || (this.mode_ == Mode.Bazaar_ItemOfferSelect))
                        {
                            // consumables
                            {
                                // Only the two sell modes and the bazaar offer mode add
                                // consumables and ingredients; enhancing and downgrading list
                                // equipment only.
                                Dictionary<string, List<KeyValuePair<string, int>>> categorizedData = InventoryData.Inventory.GetConsumableCategorizedData();
                                this.AddItemAndTitleInfoForStackables(
                                    ConsumableItemData.GetCategoryName(),
                                    categorizedData);
                            }

                            // ingredients
                            {
                                Dictionary<string, List<KeyValuePair<string, int>>> categorizedData = InventoryData.Inventory.GetIngredientCategorizedData();
                                this.AddItemAndTitleInfoForStackables(
                                    IngredientItemData.GetCategoryName(),
                                    categorizedData);
                            }
                        }

                        // The extra button row takes titleIndex equal to the number of headers, so
                        // sorting and layout place it after every category. Its text is filled
                        // from presets 5 and 100 in slots 0 and 1.
                        if (this.mode_ == Mode.GoodsShop_ItemSellSelect_OnlyForSell)
                        {
                            ItemInfo info = new ItemInfo(string.Empty);
                            info.isButtonUse = true;
                            info.buttonPosRatio = Vector2.zero;
                            info.buttonSizeRatio = new Vector2(0.5f, 0.46f);
                            info.buttonType = GameConst.CommonButtonType.Important;

                            const int SLOT_NUM = 5;
                            const int CONSUME_NOREL = 100;
                            this.parser_.SetPresetText(0, SLOT_NUM.ToString());
                            this.parser_.SetPresetText(1, CONSUME_NOREL.ToString());
                            info.buttonText = this.parser_.ParseText(TextMng.GetTextObj("MES_Inventory_Item_AddSlot").GetDispText(0));
                            info.titleIndex = this.titleInfoes_.Count;
                            this.itemInfoes_.Add(info);
                        }

                        // The counts include the button row when it was added.
                        this.itemElemNum_ = this.itemInfoes_.Count;
                        this.titleElemNum_ = this.titleInfoes_.Count;

                        // Grays equipped rows before the mode-specific checks, which then OR in
                        // their own reasons.
                        this.SetupItemEquippedFlags(true);

                        // Enhancing also grays rows that cannot be strengthened or whose level-up
                        // recipe and fee for one step cannot be paid.
                        if (this.mode_ == Mode.Enhance_ItemSelect)
                        {
                            for (int i = 0; i < this.itemElemNum_; ++i)
                            {
                                EquipmentData equipment = this.itemInfoes_[i].equip;

                                bool isStrengthenable = false;
                                if (equipment != null)
                                {
                                    isStrengthenable = equipment.IsStrengthenable();
                                }

                                bool isPossessItem = this.IsPossessItemRecipeItemsAndGold(
                                    this.itemInfoes_[i].itemID,
                                    this.itemInfoes_[i].itemKey,
                                    this.itemInfoes_[i].equip,
                                    1,
                                    SynthesisType.Strengthen);

                                ItemInfo info = this.itemInfoes_[i];
                                info.isGrayOut |= !isStrengthenable || !isPossessItem;
                                this.itemInfoes_[i] = info;
                            }
                        }
                        else if (this.mode_ == Mode.Decline_ItemSelect)
                        {
                            for (int i = 0; i < this.itemElemNum_; ++i)
                            {
                                EquipmentData equipment = this.itemInfoes_[i].equip;

                                bool isDowngradable = false;
                                if (equipment != null)
                                {
                                    isDowngradable = equipment.IsDowngradable();
                                }

                                bool isPossessItem = this.IsPossessItemRecipeItemsAndGold(
                                    this.itemInfoes_[i].itemID,
                                    this.itemInfoes_[i].itemKey,
                                    this.itemInfoes_[i].equip,
                                    1,
                                    SynthesisType.Downgrade);

                                ItemInfo info = this.itemInfoes_[i];
                                info.isGrayOut |= !isDowngradable || !isPossessItem;
                                this.itemInfoes_[i] = info;
                            }
                        }

                        this.modeSetupResult_ = ModeSetupResult.None;
                    }
                    break;
                // Offers one row per remaining enhancement step. For example, a maximum level of
                // 10 and a current level of 7 give rows for 1, 2 and 3 steps, each checked for
                // materials and fee at that step count.
                case Mode.Enhance_ItemQuantity:
                    {
                        bool isEquipped = InventoryData.Inventory.SearchEquippedEquipmentData(itemID, itemKey) != null;

                        this.itemInfoes_ = new List<ItemInfo>();
                        if (itemID != null)
                        {
                            // The maximum comes from the given equipment, or else from its catalog
                            // entry. It stays 0 when neither exists, which produces no rows.
                            int maxLevel = 0;
                            if (itemEquip != null)
                            {
                                maxLevel = itemEquip.MaxLevel;
                            }
                            else if (EquipmentItemData.IsValidID(itemID))
                            {
                                EquipmentItemData equipmentItem = DataLoader.GetData<EquipmentItemData>(itemID);
                                maxLevel = equipmentItem.MaxLevel;
                            }

                            int curLevel = 0;
                            if (itemEquip != null)
                            {
                                curLevel = itemEquip.Level;
                            }

                            for (int i = 0; i < maxLevel - curLevel; ++i)
                            {
                                int quantity = 1 + i;

                                bool isStrengthenable = false;
                                if (itemEquip != null)
                                {
                                    isStrengthenable = itemEquip.IsStrengthenable();
                                }

                                // 材料、ゴールドが足りているかチェック
                                bool isPossessItem = this.IsPossessItemRecipeItemsAndGold(
                                    itemID,
                                    itemKey,
                                    itemEquip,
                                    quantity,
                                    SynthesisType.Strengthen);

                                ItemInfo info = new ItemInfo(itemID);
                                info.itemKey = itemKey;
                                info.itemQuantity = quantity;
                                // An equipped item grays every step, as does equipment that cannot
                                // be strengthened.
                                info.isGrayOut = isEquipped || !isStrengthenable || !isPossessItem;
                                info.equip = itemEquip;
                                info.titleIndex = -1;
                                this.itemInfoes_.Add(info);
                            }
                        }
                    }
                    this.itemElemNum_ = this.itemInfoes_.Count;
                    this.titleElemNum_ = 0;
                    this.modeSetupResult_ = ModeSetupResult.None;
                    break;
                // Lists the level-up ingredients. Gold is checked with the Strengthen type, so at
                // an alchemist or blacksmith the fee of a tenth of the price applies.
                case Mode.Enhance_ItemRecipe:
                    {
                        bool isEquipped = InventoryData.Inventory.SearchEquippedEquipmentData(itemID, itemKey) != null;

                        bool isNotEnoughIng = false;
                        bool isNotEnoughGold = this.IsPossessItemGold(
                            itemID,
                            itemKey,
                            itemEquip,
                            itemQuantity,
                            SynthesisType.Strengthen) == false;

                        Dictionary <string, int> recipeItems = this.GetItemRecipeItems(
                            itemID, itemKey, itemEquip, 1, SynthesisType.Strengthen);

                        this.itemInfoes_ = new List<ItemInfo>();
                        foreach (KeyValuePair<string, int> recipeItem in recipeItems)
                        {
                            ItemInfo info = new ItemInfo(recipeItem.Key);
                            info.itemNecessaryNum = recipeItem.Value;
                            info.itemPossessNum = InventoryData.Inventory.GetPossessNum(recipeItem.Key);
                            info.itemQuantity = itemQuantity;
                            info.isGrayOut = isEquipped || info.itemPossessNum < info.itemNecessaryNum * itemQuantity;
                            info.titleIndex = -1;
                            this.itemInfoes_.Add(info);

                            if (info.itemPossessNum < info.itemNecessaryNum * itemQuantity)
                            {
                                isNotEnoughIng = true;
                            }
                        }

                        this.itemElemNum_ = this.itemInfoes_.Count;
                        this.titleElemNum_ = 0;

                        // Being equipped outranks any shortage, and the ingredient rows are also
                        // grayed in that case.
                        if (isEquipped)
                        {
                            this.modeSetupResult_ = ModeSetupResult.Equipped;
                        }
                        else if (isNotEnoughGold)
                        {
                            if (isNotEnoughIng)
                            {
                                this.modeSetupResult_ = ModeSetupResult.IngGoldShortage;
                            }
                            else
                            {
                                this.modeSetupResult_ = ModeSetupResult.GoldShortage;
                            }
                        }
                        else if (isNotEnoughIng)
                        {
                            this.modeSetupResult_ = ModeSetupResult.IngShortage;
                        }
                        else
                        {
                            this.modeSetupResult_ = ModeSetupResult.None;
                        }
                    }
                    break;
                // Confirms one downgrade. GetItemRecipeItems returns no recipe for Downgrade, so
                // only gold can make isPossessItem false, which is why that case reports
                // GoldShortage.
                case Mode.Decline_ItemConfirm:
                    {
                        bool isEquipped = InventoryData.Inventory.SearchEquippedEquipmentData(itemID, itemKey) != null;

                        bool isDowngradable = itemEquip != null ? itemEquip.IsDowngradable() : false;

                        bool isPossessItem = this.IsPossessItemRecipeItemsAndGold(
                            itemID,
                            itemKey,
                            itemEquip,
                            1,
                            SynthesisType.Downgrade);

                        this.itemInfoes_ = new List<ItemInfo>();
                        if (itemID != null)
                        {
                            ItemInfo info = new ItemInfo(itemID);
                            info.itemKey = itemKey;
                            info.itemQuantity = itemQuantity;
                            info.isGrayOut = isEquipped || !isDowngradable || !isPossessItem;
                            info.equip = itemEquip;
                            info.titleIndex = -1;
                            this.itemInfoes_.Add(info);
                        }

                        this.itemElemNum_ = this.itemInfoes_.Count;
                        this.titleElemNum_ = 0;
                        // Also sets the equipped flag and slot on the row for display; the row is
                        // already grayed when equipped.
                        this.SetupItemEquippedFlags(true);

                        // An item that cannot be downgraded outranks being equipped, which
                        // outranks a gold shortage.
                        if (!isDowngradable)
                        {
                            this.modeSetupResult_ = ModeSetupResult.Unable;
                        }
                        else if (isEquipped)
                        {
                            this.modeSetupResult_ = ModeSetupResult.Equipped;
                        }
                        else if (!isPossessItem)
                        {
                            this.modeSetupResult_ = ModeSetupResult.GoldShortage;
                        }
                        else
                        {
                            this.modeSetupResult_ = ModeSetupResult.None;
                        }
                    }
                    break;

                // Builds exactly two rows, one per synthesis input. A slot without both an ID and
                // a key gets a fixed ID and an empty key.
                case Mode.Synthesis_ItemRecipe:
                    {
                        this.itemInfoes_ = new List<ItemInfo>();
                        for (int i = 0; i < 2; ++i)
                        {
                            string recipeItemID;
                            string recipeItemKey;
                            if (i == 0)
                            {
                                if (!string.IsNullOrEmpty(itemID) && !string.IsNullOrEmpty(itemKey))
                                {
                                    recipeItemID = itemID;
                                    recipeItemKey = itemKey;
                                }
                                else
                                {
                                    recipeItemID = "item_Unspecified_1";
                                    recipeItemKey = string.Empty;
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(itemID2) && !string.IsNullOrEmpty(itemKey2))
                                {
                                    recipeItemID = itemID2;
                                    recipeItemKey = itemKey2;
                                }
                                else
                                {
                                    recipeItemID = "item_Unspecified_2";
                                    recipeItemKey = string.Empty;
                                }
                            }

                            ItemInfo info = new ItemInfo(recipeItemID);
                            info.itemKey = recipeItemKey;
                            // Fetches the owned equipment by ID and key. No owned item is expected
                            // for the fixed IDs, so for them the row may carry a null equipment.
                            info.equip = InventoryData.Inventory.SearchEquipmentData(recipeItemID, recipeItemKey);
                            info.titleIndex = -1;
                            this.itemInfoes_.Add(info);
                        }
                    }
                    this.itemElemNum_ = this.itemInfoes_.Count;
                    this.titleElemNum_ = 0;
                    this.modeSetupResult_ = ModeSetupResult.None;
                    break;
                // Lists candidate equipment for a synthesis slot. When the first input is already
                // fully chosen, an empty row is put at the top of the first category.
                case Mode.Synthesis_ItemSelect:
                    {
                        bool isSpecificationValidOnly = false;
                        {
                            if (!string.IsNullOrEmpty(itemID) && !string.IsNullOrEmpty(itemKey))
                            {
                                isSpecificationValidOnly = true;
                            }
                        }

                        this.itemInfoes_ = new List<ItemInfo>();
                        this.titleInfoes_ = new List<TitleInfo>();

                        // A chosen second input limits the list to its own kind of equipment. If
                        // that item is not a weapon, shield or armor, nothing is added and the
                        // list is empty.
                        if (!string.IsNullOrEmpty(itemID2) && !string.IsNullOrEmpty(itemKey2))
                        {
                            if (EquipmentData.IsWeapon(itemID2))
                            {
                                Dictionary<string, List<EquipmentData>> categorizedData = InventoryData.Inventory.GetWeaponCategorizedData();
                                this.AddItemAndTitleInfoForEquipments(
                                    EquipmentItemData.GetCategoryName(),
                                    categorizedData,
                                    isSpecificationValidOnly);
                            }
                            else if (EquipmentData.IsShield(itemID2))
                            {
                                Dictionary<string, List<EquipmentData>> categorizedData = InventoryData.Inventory.GetShieldCategorizedData();
                                this.AddItemAndTitleInfoForEquipments(
                                    EquipmentItemData.GetCategoryName(),
                                    categorizedData,
                                    isSpecificationValidOnly);
                            }
                            else if (EquipmentData.IsArmor(itemID2))
                            {
                                Dictionary<string, List<EquipmentData>> categorizedData = InventoryData.Inventory.GetArmorCategorizedData();
                                this.AddItemAndTitleInfoForEquipments(
                                    EquipmentItemData.GetCategoryName(),
                                    categorizedData,
                                    isSpecificationValidOnly);
                            }
                        }
                        else
                        {
                            Dictionary<string, List<EquipmentData>> categorizedData = InventoryData.Inventory.GetEquipmentCategorizedData();
                            this.AddItemAndTitleInfoForEquipments(
                                EquipmentItemData.GetCategoryName(),
                                categorizedData,
                                isSpecificationValidOnly);
                        }

                        this.itemElemNum_ = this.itemInfoes_.Count;
                        this.titleElemNum_ = this.titleInfoes_.Count;

                        this.SetupItemEquippedFlags(true);

                        // The row identical to the chosen second input by both ID and key is
                        // grayed, on top of any equipped gray-out.
                        for (int i = 0; i < this.itemElemNum_; ++i)
                        {
                            bool isRecipe = false;
                            if (!string.IsNullOrEmpty(itemID2) && !string.IsNullOrEmpty(itemKey2))
                            {
                                if (this.itemInfoes_[i].itemID == itemID2)
                                {
                                    if (this.itemInfoes_[i].itemKey == itemKey2)
                                    {
                                        isRecipe = true;
                                    }
                                }
                            }
                            ItemInfo stock = this.itemInfoes_[i];
                            stock.isGrayOut |= isRecipe;
                            this.itemInfoes_[i] = stock;
                        }
                    }
                    this.modeSetupResult_ = ModeSetupResult.None;
                    break;
                // Shows the synthesis result with job and level checks, much as the craft
                // confirmation does.
                case Mode.Synthesis_ItemPreview:
                    {
                        this.itemInfoes_ = new List<ItemInfo>();

                        if (itemID != null)
                        {
                            ItemInfo info = new ItemInfo(itemID);
                            info.itemKey = itemKey;
                            if (itemEquip != null)
                            {
                                // A rarity outside 2 to 4 swaps the row icon for a fixed icon ID;
                                // rarities 2, 3 and 4 leave iconItemID empty.
                                if (itemEquip.Rarity < 2 || 4 < itemEquip.Rarity)
                                {
                                    info.iconItemID = "nores";
                                }
                            }
                            info.equip = itemEquip;
                            info.titleIndex = -1;
                            this.itemInfoes_.Add(info);
                        }
                    }
                    this.itemElemNum_ = this.itemInfoes_.Count;
                    this.titleElemNum_ = 0;
                    this.modeSetupResult_ = ModeSetupResult.None;

                    // Reports AllJobExcluded, CurJobExcluded, AllLevelShortage or CurLevelShortage
                    // using the same precedence as Make_ItemRecipe, without collapsing to Unable.
                    if (EquipmentData.IsValidID(itemID))
                    {
                        PlayerData player = PlayerMng.GetInstance().MyPlayer;
                        List<PlayerJob> requiredJobs = this.GetItemRequiredJobs(itemEquip);
                        List<PlayerJob> equippableJobs = this.GetItemEquippableJobs(itemEquip, player);
                        if (!requiredJobs.Contains(player.Job))
                        {
                            if (requiredJobs.Count <= 0)
                            {
                                this.modeSetupResult_ = ModeSetupResult.AllJobExcluded;
                            }
                            else
                            {
                                this.modeSetupResult_ = ModeSetupResult.CurJobExcluded;
                            }
                        }
                        else if (equippableJobs.Count <= 0)
                        {
                            this.modeSetupResult_ = ModeSetupResult.AllLevelShortage;
                        }
                        else if (!equippableJobs.Contains(player.Job))
                        {
                            this.modeSetupResult_ = ModeSetupResult.CurLevelShortage;
                        }
                    }
                    break;

                // Offers one row per sellable amount. For example, holding 3 gives rows for 1, 2
                // and 3, and holding none gives an empty list.
                case Mode.GoodsShop_ItemSellQuantity:
                    {
                        this.itemInfoes_ = new List<ItemInfo>();
                        if (itemID != null)
                        {
                            int playNum = InventoryData.Inventory.GetPossessNum(itemID);
                            for (int i = 1; i <= playNum; ++i)
                            {
                                ItemInfo info = new ItemInfo(itemID);
                                info.itemPossessNum = playNum;
                                info.itemQuantity = i;
                                info.titleIndex = -1;
                                this.itemInfoes_.Add(info);
                            }
                        }
                    }
                    this.itemElemNum_ = this.itemInfoes_.Count;
                    this.titleElemNum_ = 0;
                    this.modeSetupResult_ = ModeSetupResult.None;
                    break;

                // A single confirmation row. Buying builds catalog equipment data for the row,
                // while selling records the held count and the owned equipment.
                case Mode.GoodsShop_ItemBuyConfirm:
                case Mode.GoodsShop_ItemSellConfirm:
                    {
                        this.itemInfoes_ = new List<ItemInfo>();
                        if (itemID != null)
                        {
                            ItemInfo info = new ItemInfo(itemID);
                            info.itemKey = itemKey;
                            info.itemQuantity = itemQuantity;

                            if (mode_ == Mode.GoodsShop_ItemBuyConfirm)
                            {
                                if (EquipmentData.IsValidID(itemID))
                                {
                                    EquipmentItemData equipmentItem = DataLoader.GetData<EquipmentItemData>(itemID);
                                    info.equip = new EquipmentData(itemID, string.Empty);
                                    info.equip.EquipmentItemData = equipmentItem;
                                }
                            }
                            else if (mode_ == Mode.GoodsShop_ItemSellConfirm)
                            {
                                info.itemPossessNum = InventoryData.Inventory.GetPossessNum(itemID);
                                info.equip = itemEquip;
                            }

                            info.titleIndex = -1;
                            this.itemInfoes_.Add(info);
                        }
                    }
                    this.itemElemNum_ = this.itemInfoes_.Count;
                    this.titleElemNum_ = 0;
                    this.modeSetupResult_ = ModeSetupResult.None;

                    // Buying reports a gold shortage first, then the equipment job and level
                    // checks on the row's catalog data. Selling reports only whether the item is
                    // equipped.
                    if (mode_ == Mode.GoodsShop_ItemBuyConfirm)
                    {
                        bool isNotEnoughGold = !this.IsPossessItemGold(
                            itemID,
                            itemKey,
                            itemEquip,
                            itemQuantity);
                        if (isNotEnoughGold)
                        {
                            this.modeSetupResult_ = ModeSetupResult.GoldShortage;
                        }
                        else if (EquipmentData.IsValidID(itemID))
                        {
                            PlayerData player = PlayerMng.GetInstance().MyPlayer;
                            // Uses the equipment built for the row above; it is null for
                            // non-equipment IDs, but that path is reached only for valid equipment
                            // IDs.
                            EquipmentData equipment = this.itemInfoes_.Count > 0 ?
                                this.itemInfoes_[0].equip : null;
                            List<PlayerJob> requiredJobs = this.GetItemRequiredJobs(equipment);
                            List<PlayerJob> equippableJobs = this.GetItemEquippableJobs(equipment, player);
                            if (!requiredJobs.Contains(player.Job))
                            {
                                if (requiredJobs.Count <= 0)
                                {
                                    this.modeSetupResult_ = ModeSetupResult.AllJobExcluded;
                                }
                                else
                                {
                                    this.modeSetupResult_ = ModeSetupResult.CurJobExcluded;
                                }
                            }
                            else if (equippableJobs.Count <= 0)
                            {
                                this.modeSetupResult_ = ModeSetupResult.AllLevelShortage;
                            }
                            else if (!equippableJobs.Contains(player.Job))
                            {
                                this.modeSetupResult_ = ModeSetupResult.CurLevelShortage;
                            }
                        }
                    }
                    else if (mode_ == Mode.GoodsShop_ItemSellConfirm)
                    {
                        bool isEquipped = InventoryData.Inventory.SearchEquippedEquipmentData(itemID, itemKey) != null;
                        if (isEquipped)
                        {
                            this.modeSetupResult_ = ModeSetupResult.Equipped;
                        }
                    }
                    break;

                // Both modes read offers from the bazaar: the sorted public listing for bidding,
                // or the player's own offers for the offer list. Entries with an empty offer ID,
                // no data or an empty equipment ID are skipped.
                case Mode.Bazaar_ItemBidSelect:
                case Mode.Bazaar_ItemOfferList:
                    {
                        this.itemInfoes_ = new List<ItemInfo>();

                        PlayerData player = PlayerMng.GetInstance().MyPlayer;
                        Dictionary<string, EquipmentData> offeringItems;
                        if (mode_ == Mode.Bazaar_ItemOfferList)
                        {
                            offeringItems = BazaarData.Bazaar.MyOfferingEquipmentItems;
                        }
                        else
                        {
                            offeringItems = BazaarData.Bazaar.GetSortedOfferingEquipmentItems();
                        }
                        foreach (KeyValuePair<string, EquipmentData> pair in offeringItems)
                        {
                            string offerID = pair.Key;
                            EquipmentData equip = pair.Value;
                            if (string.IsNullOrEmpty(offerID))
                            {
                                continue;
                            }

                            if (equip == null)
                            {
                                continue;
                            }

                            string equipID = equip.EquipmentID;
                            if (string.IsNullOrEmpty(equipID))
                            {
                                continue;
                            }

                            ItemInfo info = new ItemInfo(equipID);
                            info.equip = equip;
                            info.itemQuantity = equip.Quantity;

                            // Bidding shows the price with the fee added and grays offers the
                            // player's gold cannot cover.
                            if (mode_ == Mode.Bazaar_ItemBidSelect)
                            {
                                info.itemPrice = BazaarData.Bazaar.GetFeeAddedPrice(equip.Price, equip.Fee);
                                if (InventoryData.Inventory.Gold < info.itemPrice)
                                {
                                    info.isGrayOut = true;
                                }
                            }
                            else if (mode_ == Mode.Bazaar_ItemOfferList)
                            {
                                info.itemPrice = equip.Price;
                                // An offer no longer ForSale gets an affirmative button with the
                                // MES_Bazaar_Claim_SoldOut text. An expired offer still for sale
                                // gets a negative button with the MES_Bazaar_Claim_Expired text.
                                // Both buttons sit at the same position.
                                if (!equip.ForSale)
                                {
                                    info.isButtonUse = true;
                                    info.buttonPosRatio = new Vector2(0.0f, -0.23f);
                                    info.buttonSizeRatio = new Vector2(0.5f, 0.46f);
                                    info.buttonType = GameConst.CommonButtonType.Affirmative;
                                    info.buttonText = TextMng.GetTextObj("MES_Bazaar_Claim_SoldOut").GetDispText(0);
                                }
                                else if (equip.Expired)
                                {
                                    info.isButtonUse = true;
                                    info.buttonPosRatio = new Vector2(0.0f, -0.23f);
                                    info.buttonSizeRatio = new Vector2(0.5f, 0.46f);
                                    info.buttonType = GameConst.CommonButtonType.Negative;
                                    info.buttonText = TextMng.GetTextObj("MES_Bazaar_Claim_Expired").GetDispText(0);
                                }

                                // These sort keys are filled only for the offer list, which
                                // SetupItemOrder sorts. For stackable offers the sort price is the
                                // offer's own price, not the catalog price.
                                if (EquipmentData.IsValidID(info.itemID))
                                {
                                    if (EquipmentData.IsWeapon(info.itemID))
                                    {
                                        info.category = 1;
                                    }
                                    else if (EquipmentData.IsShield(info.itemID))
                                    {
                                        info.category = 2;
                                    }
                                    else if (EquipmentData.IsArmor(info.itemID))
                                    {
                                        info.category = 3;
                                    }

                                    if (player != null)
                                    {
                                        info.equipLevel = equip.GetLevelReq(player.Job);
                                    }

                                    info.equipLevelHash = 0;
                                    // For example, with requirements 5 for the first job and 12
                                    // for the second, the value goes 0x05, then 0x050C (1292), and
                                    // so on for each job.
                                    foreach (PlayerJob job in System.Enum.GetValues(typeof(PlayerJob)))
                                    {
                                        info.equipLevelHash <<= 8;
                                        info.equipLevelHash |= equip.GetLevelReq(job) & 0xff;
                                    }

                                    info.rarity = equip.Rarity;
                                    info.price = equip.Price;
                                    info.isTwoHanded = equip.TwoHanded;
                                    info.essence = equip.Essence;
                                }
                                else if (ConsumableItemData.IsValidID(info.itemID))
                                {
                                    ConsumableItemData consumableItem = DataLoader.GetData<ConsumableItemData>(info.itemID);
                                    info.category = 4;
                                    info.rarity = consumableItem.Rarity;
                                    info.price = equip.Price;
                                }
                                else if (IngredientItemData.IsValidID(info.itemID))
                                {
                                    IngredientItemData ingreditntItem = DataLoader.GetData<IngredientItemData>(info.itemID);
                                    info.category = 5;
                                    info.rarity = ingreditntItem.Rarity;
                                    info.price = equip.Price;
                                }
                            }

                            info.titleIndex = -1;
                            this.itemInfoes_.Add(info);
                        }

                        if (mode_ == Mode.Bazaar_ItemOfferList)
                        {
                            // For example, 3 town slots, 4 current offers and 2 player slots give
                            // 3 - 4 + 2 = 1 empty row. A negative total adds none.
                            int emptySlots = TownData.Town.ExchangeSlots - this.itemInfoes_.Count;
                            if (player != null)
                            {
                                emptySlots += player.ExchangeSlots;
                            }
                            for (int i = 0; i < emptySlots; ++i)
                            {
                                ItemInfo info = new ItemInfo(string.Empty);
                                info.titleIndex = -1;
                                info.category = 98;
                                this.itemInfoes_.Add(info);
                            }

                            {
                                // Category 99 sorts the add-slot button after the empty rows (98)
                                // and after every offer. Since SLOT_NUM is 1, preset slot 0 is set
                                // to an empty string, and the button text shows only the cost
                                // preset.
                                const int SLOT_NUM = 1;
                                const int CONSUME_NOREL = 50;
                                ItemInfo info = new ItemInfo(string.Empty);
                                info.isButtonUse = true;
                                info.buttonPosRatio = Vector2.zero;
                                info.buttonSizeRatio = new Vector2(0.5f, 0.46f);
                                info.buttonType = GameConst.CommonButtonType.Important;

                                this.parser_.SetPresetText(0, SLOT_NUM <= 1 ? string.Empty : SLOT_NUM.ToString());
                                this.parser_.SetPresetText(1, CONSUME_NOREL.ToString());
                                info.buttonText = this.parser_.ParseText(TextMng.GetTextObj("MES_Bazaar_Item_AddSlot").GetDispText(0));
                                info.titleIndex = -1;
                                info.category = 99;
                                this.itemInfoes_.Add(info);
                            }
                        }

                        this.itemElemNum_ = this.itemInfoes_.Count;
                        this.titleElemNum_ = 0;
                        this.modeSetupResult_ = ModeSetupResult.None;
                    }
                    break;

                // itemID must be the name of the currently selected sort key. Enum.Parse throws
                // when it is null or not a defined name. The matching row becomes the highlighted
                // one.
                case Mode.Bazaar_ItemBidSortOrder:
                    {
                        this.itemInfoes_ = new List<ItemInfo>();
                        BazaarSortKeyType selectedSortKeyType = (BazaarSortKeyType)System.Enum.Parse(typeof(BazaarSortKeyType), itemID);
                        List<BazaarSortKeyType> sortKeyList = ShopDataHelper.GetBazaarSortKeyList();
                        foreach (BazaarSortKeyType sortKeyType in sortKeyList)
                        {
                            ItemInfo info = new ItemInfo(sortKeyType.ToString());
                            info.titleIndex = -1;
                            if (sortKeyType == selectedSortKeyType)
                            {
                                this.highlightItemIndex_ = this.itemInfoes_.Count;
                            }
                            this.itemInfoes_.Add(info);
                        }
                    }
                    this.itemElemNum_ = this.itemInfoes_.Count;
                    this.titleElemNum_ = 0;
                    this.modeSetupResult_ = ModeSetupResult.None;
                    break;

                // Lists every job in enum order, and itemID must name the selected job for the
                // same reason.
                case Mode.Bazaar_ItemBidSortOrder_EquipLevel:
                    {
                        this.itemInfoes_ = new List<ItemInfo>();
                        PlayerJob selectedJob = (PlayerJob)System.Enum.Parse(typeof(PlayerJob), itemID);
                        foreach (PlayerJob job in System.Enum.GetValues(typeof(PlayerJob)))
                        {
                            ItemInfo info = new ItemInfo(job.ToString());
                            info.titleIndex = -1;
                            if (job == selectedJob)
                            {
                                this.highlightItemIndex_ = this.itemInfoes_.Count;
                            }
                            this.itemInfoes_.Add(info);
                        }
                    }
                    this.itemElemNum_ = this.itemInfoes_.Count;
                    this.titleElemNum_ = 0;
                    this.modeSetupResult_ = ModeSetupResult.None;
                    break;

                // Each filter key becomes one row. Its itemKey carries a summary of the active
                // condition, or stays empty when the filter is unset.
                case Mode.Bazaar_ItemBidFilter:
                    {
                        this.itemInfoes_ = new List<ItemInfo>();
                        List<BazaarSortKeyType> filterKeyList = ShopDataHelper.GetBazaarFilterKeyList(itemID);
                        foreach (BazaarSortKeyType filterKeyType in filterKeyList)
                        {
                            ItemInfo info = new ItemInfo(filterKeyType.ToString());
                            bool hasCondition = false;
                            string conditionText = null;
                            switch (filterKeyType)
                            {
                                case BazaarSortKeyType.EquipItemType:
                                    hasCondition = BazaarData.Bazaar.FilterSetting.IsEquipItemTypesExist();
                                    break;
                                case BazaarSortKeyType.Essence:
                                    hasCondition = BazaarData.Bazaar.FilterSetting.IsEssencesExist();
                                    break;
                                case BazaarSortKeyType.Skill:
                                    hasCondition = BazaarData.Bazaar.FilterSetting.IsSkillsExist();
                                    break;
                                case BazaarSortKeyType.Resist:
                                    hasCondition = BazaarData.Bazaar.FilterSetting.IsResistancesExist();
                                    break;
                                case BazaarSortKeyType.EquipLevel:
                                    hasCondition = BazaarData.Bazaar.FilterSetting.IsEquipLevelsExist();
                                    break;
                                case BazaarSortKeyType.Rarity:
                                case BazaarSortKeyType.HP:
                                case BazaarSortKeyType.Attack:
                                case BazaarSortKeyType.Defense:
                                case BazaarSortKeyType.Magic:
                                case BazaarSortKeyType.Agility:
                                case BazaarSortKeyType.EnhanceLevel:
                                case BazaarSortKeyType.Quantity:
                                case BazaarSortKeyType.Price:
                                case BazaarSortKeyType.DaysLeft:
                                    // For a range filter, a bound left at int.MinValue or
                                    // int.MaxValue is shown as an empty slot. For example, a
                                    // minimum of 5 with no maximum fills the range text with "5"
                                    // and "".
                                    hasCondition = BazaarData.Bazaar.FilterSetting.IsRangeExist(filterKeyType);
                                    if (hasCondition) {
                                        int min, max;
                                        BazaarData.Bazaar.FilterSetting.GetRange(filterKeyType, out min, out max);
                                        this.parser_.SetPresetText(0, min > int.MinValue ? min.ToString() : string.Empty);
                                        this.parser_.SetPresetText(1, max < int.MaxValue ? max.ToString() : string.Empty);
                                        conditionText = this.parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Filter_Condition_Range").GetDispText(0));
                                    }
                                    break;
                            }
                            // An active filter whose text came out empty falls back to the generic
                            // condition message, so an active filter never shows a blank key.
                            if (hasCondition)
                            {
                                if (!string.IsNullOrEmpty(conditionText))
                                {
                                    info.itemKey = conditionText;
                                }
                                else
                                {
                                    info.itemKey = TextMng.GetTextObj("MES_Shop_Item_Filter_Condition_Misc").GetDispText(0);
                                }
                            }
                            info.titleIndex = -1;
                            this.itemInfoes_.Add(info);
                        }
                    }
                    this.itemElemNum_ = this.itemInfoes_.Count;
                    this.titleElemNum_ = 0;
                    this.modeSetupResult_ = ModeSetupResult.None;
                    break;

                // itemID picks which list of equipment types to show. Any value other than Shield
                // or Armor, including null, lists weapon types.
                case Mode.Bazaar_ItemBidFilter_EquipItemType:
                    {
                        this.itemInfoes_ = new List<ItemInfo>();
                        IList<EquipmentItemType> equipmentItemTypeList;
                        switch (itemID)
                        {
                            case "Shield":
                                equipmentItemTypeList = EquipmentItemData.GetShieldTypeList();
                                break;
                            case "Armor":
                                equipmentItemTypeList = EquipmentItemData.GetArmorTypeList();
                                break;
                            case "Weapon":
                            default:
                                equipmentItemTypeList = EquipmentItemData.GetWeaponTypeList();
                                break;
                        }

                        // Rows start checked for the types already in the filter setting; a null
                        // selection leaves every row unchecked.
                        List<EquipmentItemType> selectedList = BazaarData.Bazaar.FilterSetting.EquipItemTypes;
                        foreach (EquipmentItemType equipmentItemType in equipmentItemTypeList)
                        {
                            string itemLabel = equipmentItemType.ToString();
                            if (string.IsNullOrEmpty(itemLabel))
                            {
                                continue;
                            }
                            ItemInfo info = new ItemInfo(itemLabel);
                            info.isCheckBoxUse = true;
                            info.isCheckBoxChecked = false;
                            if (null != selectedList && selectedList.Contains(equipmentItemType))
                            {
                                info.isCheckBoxChecked = true;
                            }
                            info.titleIndex = -1;
                            this.itemInfoes_.Add(info);
                        }
                    }
                    this.itemElemNum_ = this.itemInfoes_.Count;
                    this.titleElemNum_ = 0;
                    this.modeSetupResult_ = ModeSetupResult.None;
                    break;

                // Same check box scheme over the essence list, compared against the essences
                // currently selected in the filter.
                case Mode.Bazaar_ItemBidFilter_Essence:
                    {
                        this.itemInfoes_ = new List<ItemInfo>();
                        List<Essence> essenceList = PlayerDataHelper.GetEssenceList();
                        List<Essence> selectedList = BazaarData.Bazaar.FilterSetting.Essences;
                        foreach (Essence essence in essenceList)
                        {
                            string itemLabel = essence.ToString();
                            if (string.IsNullOrEmpty(itemLabel))
                            {
                                continue;
                            }
                            ItemInfo info = new ItemInfo(itemLabel);
                            info.isCheckBoxUse = true;
                            info.isCheckBoxChecked = false;
                            if (null != selectedList && selectedList.Contains(essence))
                            {
                                info.isCheckBoxChecked = true;
                            }
                            info.titleIndex = -1;
                            this.itemInfoes_.Add(info);
                        }
                    }
                    this.itemElemNum_ = this.itemInfoes_.Count;
                    this.titleElemNum_ = 0;
                    this.modeSetupResult_ = ModeSetupResult.None;
                    break;

                // One check box row per loaded skill, keyed by skill ID. Skills with an empty ID
                // are skipped.
                case Mode.Bazaar_ItemBidFilter_Skill:
                    {
                        this.itemInfoes_ = new List<ItemInfo>();
                        IList<SkillData> skillDataList = DataLoader.GetDataAll<SkillData>();
                        List<string> selectedSkillList = BazaarData.Bazaar.FilterSetting.Skills;
                        foreach (SkillData skillData in skillDataList)
                        {
                            string itemLabel = skillData.ID;
                            if (string.IsNullOrEmpty(itemLabel))
                            {
                                continue;
                            }
                            ItemInfo info = new ItemInfo(itemLabel);
                            info.isCheckBoxUse = true;
                            info.isCheckBoxChecked = false;
                            if (null != selectedSkillList && selectedSkillList.Contains(skillData.ID))
                            {
                                info.isCheckBoxChecked = true;
                            }
                            info.titleIndex = -1;
                            this.itemInfoes_.Add(info);
                        }
                    }
                    this.itemElemNum_ = this.itemInfoes_.Count;
                    this.titleElemNum_ = 0;
                    this.modeSetupResult_ = ModeSetupResult.None;
                    break;

                // One row per job. A job with a level range in the filter gets that range, or the
                // generic text, as its key.
                case Mode.Bazaar_ItemBidFilter_EquipLevel:
                    {
                        this.itemInfoes_ = new List<ItemInfo>();
                        foreach (PlayerJob job in System.Enum.GetValues(typeof(PlayerJob)))
                        {
                            ItemInfo info = new ItemInfo(job.ToString());
                            bool hasCondition = BazaarData.Bazaar.FilterSetting.EquipLevels.ContainsKey(job);
                            string conditionText = null;
                            if (hasCondition) {
                                int min, max;
                                BazaarData.Bazaar.FilterSetting.GetEquipLevels(job, out min, out max);
                                this.parser_.SetPresetText(0, min > int.MinValue ? min.ToString() : string.Empty);
                                this.parser_.SetPresetText(1, max < int.MaxValue ? max.ToString() : string.Empty);
                                conditionText = this.parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Filter_Condition_Range").GetDispText(0));
                                if (!string.IsNullOrEmpty(conditionText))
                                {
                                    info.itemKey = conditionText;
                                }
                                else
                                {
                                    info.itemKey = TextMng.GetTextObj("MES_Shop_Item_Filter_Condition_Misc").GetDispText(0);
                                }
                            }
                            info.titleIndex = -1;
                            this.itemInfoes_.Add(info);
                        }
                    }
                    this.itemElemNum_ = this.itemInfoes_.Count;
                    this.titleElemNum_ = 0;
                    this.modeSetupResult_ = ModeSetupResult.None;
                    break;

                // Always four rows, with IDs Resist_Slot_1 to Resist_Slot_4. A slot past the
                // stored list or holding an empty string keeps an empty key.
                case Mode.Bazaar_ItemBidFilter_Resist:
                    {
                        this.itemInfoes_ = new List<ItemInfo>();
                        for (int i = 0; i < 4; ++i)
                        {
                            ItemInfo info = new ItemInfo("Resist_Slot_" + (1 + i).ToString());
                            bool hasCondition = false;
                            string conditionText = null;
                            if (i < BazaarData.Bazaar.FilterSetting.ResistanceStrings.Count) {
                                string resistanceString = BazaarData.Bazaar.FilterSetting.ResistanceStrings[i];
                                if (!string.IsNullOrEmpty(resistanceString))
                                {
                                    hasCondition = true;
                                    conditionText = TextMng.GetTextObj("MES_Resist_" + resistanceString).GetDispText(0);
                                }
                            }
                            if (hasCondition)
                            {
                                if (!string.IsNullOrEmpty(conditionText))
                                {
                                    info.itemKey = conditionText;
                                }
                                else
                                {
                                    info.itemKey = TextMng.GetTextObj("MES_Shop_Item_Filter_Condition_Misc").GetDispText(0);
                                }
                            }
                            info.titleIndex = -1;
                            this.itemInfoes_.Add(info);
                        }
                    }
                    this.itemElemNum_ = this.itemInfoes_.Count;
                    this.titleElemNum_ = 0;
                    this.modeSetupResult_ = ModeSetupResult.None;
                    break;

                // The list starts with an empty row, which is highlighted when no element is
                // selected. SkillElement.None is left out, and the row matching itemID is
                // highlighted.
                case Mode.Bazaar_ItemBidFilter_Resist_SkillElement:
                    {
                        this.itemInfoes_ = new List<ItemInfo>();
                        string selectedLabel = itemID;

                        ItemInfo emptyInfo = new ItemInfo(string.Empty);
                        if (string.IsNullOrEmpty(selectedLabel))
                        {
                            this.highlightItemIndex_ = this.itemInfoes_.Count;
                        }
                        emptyInfo.titleIndex = -1;
                        this.itemInfoes_.Add(emptyInfo);

                        List<SkillElement> skillElementList = SkillData.GetSkillElementList();
                        foreach (SkillElement skillElement in skillElementList)
                        {
                            if (SkillElement.None == skillElement)
                            {
                                continue;
                            }
                            string itemLabel = skillElement.ToString();
                            if (string.IsNullOrEmpty(itemLabel))
                            {
                                continue;
                            }
                            ItemInfo info = new ItemInfo(itemLabel);
                            if (selectedLabel == itemLabel)
                            {
                                this.highlightItemIndex_ = this.itemInfoes_.Count;
                            }
                            info.titleIndex = -1;
                            this.itemInfoes_.Add(info);
                        }
                    }
                    this.itemElemNum_ = this.itemInfoes_.Count;
                    this.titleElemNum_ = 0;
                    this.modeSetupResult_ = ModeSetupResult.None;
                    break;

                // Needs both an ID and equipment data; otherwise the list is empty and the result
                // stays None. A gold shortage against the fee-added price outranks the job and
                // level checks.
                case Mode.Bazaar_ItemBidConfirm:
                    {
                        bool isNotEnoughGold = false;
                        this.itemInfoes_ = new List<ItemInfo>();
                        if (itemID != null && itemEquip != null)
                        {
                            ItemInfo info = new ItemInfo(itemID);
                            info.itemKey = itemKey;
                            info.itemQuantity = itemEquip.Quantity;
                            info.itemPrice = BazaarData.Bazaar.GetFeeAddedPrice(itemEquip.Price, itemEquip.Fee);
                            info.equip = itemEquip;

                            info.titleIndex = -1;
                            if (InventoryData.Inventory.Gold < info.itemPrice)
                            {
                                info.isGrayOut = true;
                                isNotEnoughGold = true;
                            }

                            this.itemInfoes_.Add(info);
                        }

                        this.itemElemNum_ = this.itemInfoes_.Count;
                        this.titleElemNum_ = 0;

                        if (isNotEnoughGold)
                        {
                            this.modeSetupResult_ = ModeSetupResult.GoldShortage;
                        }
                        else
                        {
                            this.modeSetupResult_ = ModeSetupResult.None;
                            if (EquipmentData.IsValidID(itemID))
                            {
                                PlayerData player = PlayerMng.GetInstance().MyPlayer;
                                List<PlayerJob> requiredJobs = this.GetItemRequiredJobs(itemEquip);
                                List<PlayerJob> equippableJobs = this.GetItemEquippableJobs(itemEquip, player);
                                if (!requiredJobs.Contains(player.Job))
                                {
                                    if (requiredJobs.Count <= 0)
                                    {
                                        this.modeSetupResult_ = ModeSetupResult.AllJobExcluded;
                                    }
                                    else
                                    {
                                        this.modeSetupResult_ = ModeSetupResult.CurJobExcluded;
                                    }
                                }
                                else if (equippableJobs.Count <= 0)
                                {
                                    this.modeSetupResult_ = ModeSetupResult.AllLevelShortage;
                                }
                                else if (!equippableJobs.Contains(player.Job))
                                {
                                    this.modeSetupResult_ = ModeSetupResult.CurLevelShortage;
                                }
                            }
                        }
                    }
                    break;

                // Shows the item being offered with how many are held. For the confirm step the
                // quantity and price are then validated.
                case Mode.Bazaar_ItemOfferProperty:
                case Mode.Bazaar_ItemOfferConfirm:
                    {
                        this.modeSetupResult_ = ModeSetupResult.None;

                        this.itemInfoes_ = new List<ItemInfo>();
                        if (itemID != null)
                        {
                            ItemInfo info = new ItemInfo(itemID);
                            info.itemKey = itemKey;
                            // An equipment entry counts as one held item; stackables sum every
                            // matching entry across their subcategories.
                            if (EquipmentData.IsValidID(itemID))
                            {
                                info.itemPossessNum = 1;
                            }
                            else if (ConsumableItemData.IsValidID(itemID) || IngredientItemData.IsValidID(itemID))
                            {
                                int possessNum = 0;
                                Dictionary<string, List<KeyValuePair<string, int>>> categorizedData;
                                if (ConsumableItemData.IsValidID(itemID))
                                {
                                    categorizedData = InventoryData.Inventory.GetConsumableCategorizedData();
                                }
                                else
                                {
                                    categorizedData = InventoryData.Inventory.GetIngredientCategorizedData();
                                }
                                foreach (KeyValuePair<string, List<KeyValuePair<string, int>>> currentData in categorizedData)
                                {
                                    foreach (KeyValuePair<string, int> stockData in currentData.Value)
                                    {
                                        if (stockData.Key == itemID)
                                        {
                                            possessNum += stockData.Value;
                                        }
                                    }
                                }
                                info.itemPossessNum = possessNum;
                            }
                            info.equip = itemEquip;
                            info.titleIndex = -1;
                            this.itemInfoes_.Add(info);

                            // The checks run in order: quantity below 1, quantity above the held
                            // count, price below 10, then price above 10000. For example, quantity
                            // 0 with price 5 reports Offer_QuantityTooFew.
                            if (mode_ == Mode.Bazaar_ItemOfferConfirm)
                            {
                                if (itemQuantity < 1)
                                {
                                    this.modeSetupResult_ = ModeSetupResult.Offer_QuantityTooFew;
                                }
                                else if (itemQuantity > info.itemPossessNum)
                                {
                                    this.modeSetupResult_ = ModeSetupResult.Offer_QuantityTooMuch;
                                }
                                else if (itemPrice < 10)
                                {
                                    this.modeSetupResult_ = ModeSetupResult.Offer_PriceTooFew;
                                }
                                else if (itemPrice > 10000)
                                {
                                    this.modeSetupResult_ = ModeSetupResult.Offer_PriceTooMuch;
                                }
                            }
                        }

                        this.itemElemNum_ = this.itemInfoes_.Count;
                        this.titleElemNum_ = 0;
                    }
                    break;

                // One row per product from the billing service, each with the gold icon. An empty
                // product list only logs a warning naming the platform.
                case Mode.Bank_GoldQuantity:
                    {
                        this.itemInfoes_ = new List<ItemInfo>();
                        var products = BillingServiceLocator.GetService().GetProductList();
                        foreach (var p in products) {
                            ItemInfo info = new ItemInfo(p);
                            info.iconItemID = "ingredient_Gold";
                            info.titleIndex = -1;
                            this.itemInfoes_.Add(info);
                        }
                    }
                    this.itemElemNum_ = this.itemInfoes_.Count;
                    this.titleElemNum_ = 0;
                    if (itemElemNum_ <= 0) {
                        solritor.Debug.Warning("ShopStockList: no billing product data for platform \""+ BillingServiceLocator.GetService().Platform +"\"");
                    }
                    this.modeSetupResult_ = ModeSetupResult.None;
                    break;

                // Current quests are listed by key and quest ID; cleared quests are listed per
                // area with a fixed icon ID. Both lists are then sorted by key and then ID.
                case Mode.Guild_QuestSelect_Current:
                case Mode.Guild_QuestSelect_Cleared:
                    {
                        PlayerData player = PlayerMng.GetInstance().MyPlayer;

                        this.itemInfoes_ = new List<ItemInfo>();
                        if (player != null)
                        {
                            if (this.mode_ == Mode.Guild_QuestSelect_Current)
                            {
                                foreach (KeyValuePair<string, string> pair in player.CurrentQuests)
                                {
                                    string key = pair.Key;
                                    string questID = pair.Value;
                                    ItemInfo info = new ItemInfo(questID);
                                    info.itemKey = key;
                                    // A quest already completed gets a fixed icon ID. Otherwise
                                    // the icon is the reward item, or the gold icon when the quest
                                    // has no reward item, or empty when no quest data loads.
                                    if (player.CompletedQuests.Contains(questID))
                                    {
                                        info.iconItemID = "clear";
                                    }
                                    else
                                    {
                                        QuestData questData = DataLoader.GetData<QuestData>(questID);
                                        if (questData != null)
                                        {
                                            if (!string.IsNullOrEmpty(questData.RewardItem))
                                            {
                                                info.iconItemID = questData.RewardItem;
                                            }
                                            else
                                            {
                                                info.iconItemID = "ingredient_Gold";
                                            }
                                        }
                                        else
                                        {
                                            info.iconItemID = string.Empty;
                                        }
                                    }
                                    info.isIconButtonUse = true;
                                    info.titleIndex = -1;
                                    this.itemInfoes_.Add(info);
                                }
                            }
                            else if (this.mode_ == Mode.Guild_QuestSelect_Cleared)
                            {
                                foreach (KeyValuePair<string, List<string>> clearedData in player.ClearedQuests)
                                {
                                    string currentArea = clearedData.Key;
                                    foreach (string questID in clearedData.Value)
                                    {
                                        ItemInfo info = new ItemInfo(questID);
                                        info.itemKey = currentArea;
                                        info.iconItemID = "star";
                                        info.isIconButtonUse = true;
                                        info.titleIndex = -1;
                                        this.itemInfoes_.Add(info);
                                    }
                                }
                            }
                        }

                        // Uses an ordinal comparison on itemKey, then on itemID, so the order does
                        // not depend on culture settings.
                        this.itemInfoes_.Sort(delegate(ItemInfo info1, ItemInfo info2) {
                            int result;
                            result = string.Compare(info1.itemKey, info2.itemKey, System.StringComparison.Ordinal);
                            if (result != 0)
                            {
                                return result;
                            }
                            result = string.Compare(info1.itemID, info2.itemID, System.StringComparison.Ordinal);
                            if (result != 0)
                            {
                                return result;
                            }
                            return 0;
                        });

                        this.itemElemNum_ = this.itemInfoes_.Count;
                        this.titleElemNum_ = 0;
                        this.modeSetupResult_ = ModeSetupResult.None;
                    }
                    break;

                // One row per job with the player's level in that job as itemQuantity. The current
                // job is grayed so it cannot be chosen again.
                case Mode.Church_JobSelect:
                    {
                        PlayerData player = PlayerMng.GetInstance().MyPlayer;

                        this.itemInfoes_ = new List<ItemInfo>();
                        foreach (PlayerJob job in System.Enum.GetValues(typeof(PlayerJob)))
                        {
                            ItemInfo info = new ItemInfo(string.Empty);
                            info.job = job;
                            info.itemQuantity = player.GetLevel(job);
                            info.titleIndex = -1;
                            if (player != null)
                            {
                                if (player.Job == job)
                                {
                                    info.isGrayOut = true;
                                }
                            }
                            this.itemInfoes_.Add(info);
                        }

                        this.itemElemNum_ = this.itemInfoes_.Count;
                        this.titleElemNum_ = 0;
                        this.modeSetupResult_ = ModeSetupResult.None;
                    }
                    break;

                default:
                    break;
            }

            // Only the grouped or offer lists are sorted. The other modes keep the order in which
            // they were built, which some of them depend on for their highlight index.
            switch (mode_)
            {
                case Mode.Enhance_ItemSelect:
                case Mode.Decline_ItemSelect:
                case Mode.Synthesis_ItemSelect:
                case Mode.GoodsShop_ItemBuySelect:
                case Mode.GoodsShop_ItemSellSelect:
                case Mode.GoodsShop_ItemSellSelect_OnlyForSell:
                case Mode.Bazaar_ItemOfferList:
                case Mode.Bazaar_ItemOfferSelect:
                case Mode.Make_ItemSelect:
                    this.SetupItemOrder();
                    break;

                default:
                    break;
            }

            // Marks every pooled object to redraw after the rebuild.
            this.SetRefresh(true);
        }

        /// <summary>アイテム情報を開放する</summary>
        void ReleaseItemInfo()
        {
            // Drops both lists and zeroes both counts together, so loops bounded by the counts
            // never index a null list.
            this.titleInfoes_ = null;
            this.titleElemNum_ = 0;
            this.itemInfoes_ = null;
            this.itemElemNum_ = 0;
        }

        /// <summary>ショップ品のタイトルおよびアイテム情報を追加する</summary>
        void AddItemAndTitleInfo(string categoryName, Dictionary<string, List<string>> categorizedData)
        {
            // Adds one header per dictionary entry, followed by its rows, each pointing back to
            // that header. The player is read once so every equipment row can take its level
            // requirement for the current job.
            PlayerData player = PlayerMng.GetInstance().MyPlayer;
            foreach (KeyValuePair<string, List<string>> pair in categorizedData)
            {
                TitleInfo titleInfo = new TitleInfo();
                titleInfo.itemCateg = categoryName;
                titleInfo.itemSubCateg = pair.Key;
                titleInfo.itemNum = pair.Value.Count;
                titleInfo.itemDispNum = pair.Value.Count;
                this.titleInfoes_.Add(titleInfo);

                foreach (string itemID in pair.Value)
                {
                    ItemInfo info = new ItemInfo(itemID);
                    info.itemQuantity = 1;
                    info.titleIndex = this.titleInfoes_.Count - 1;
                    // Equipment rows get catalog-based EquipmentData and every sort key.
                    // Consumable and ingredient rows get only rarity and price; their category
                    // stays 0, and their header index already keeps them apart when sorting.
                    if (EquipmentData.IsValidID(info.itemID))
                    {
                        EquipmentItemData equipmentItem = DataLoader.GetData<EquipmentItemData>(info.itemID);
                        info.equip = new EquipmentData(info.itemID, string.Empty);
                        info.equip.EquipmentItemData = equipmentItem;

                        if (EquipmentData.IsWeapon(info.itemID))
                        {
                            info.category = 1;
                        }
                        else if (EquipmentData.IsShield(info.itemID))
                        {
                            info.category = 2;
                        }
                        else if (EquipmentData.IsArmor(info.itemID))
                        {
                            info.category = 3;
                        }

                        if (player != null)
                        {
                            // With no player, equipLevel stays 0, and SetupItemOrder then sorts
                            // the row after the equipment that has a level.
                            info.equipLevel = equipmentItem.GetLevelReq(player.Job);
                        }

                        info.equipLevelHash = 0;
                        foreach (PlayerJob job in System.Enum.GetValues(typeof(PlayerJob)))
                        {
                            info.equipLevelHash <<= 8;
                            info.equipLevelHash |= equipmentItem.GetLevelReq(job) & 0xff;
                        }

                        info.rarity = equipmentItem.Rarity;
                        info.price = equipmentItem.Price;
                        info.isTwoHanded = equipmentItem.TwoHanded;
                        info.essence = equipmentItem.Essence;
                    }
                    else if (ConsumableItemData.IsValidID(info.itemID))
                    {
                        ConsumableItemData consumableItem = DataLoader.GetData<ConsumableItemData>(info.itemID);
                        info.rarity = consumableItem.Rarity;
                        info.price = consumableItem.Price;
                    }
                    else if (IngredientItemData.IsValidID(info.itemID))
                    {
                        IngredientItemData ingredientItem = DataLoader.GetData<IngredientItemData>(info.itemID);
                        info.rarity = ingredientItem.Rarity;
                        info.price = ingredientItem.Price;
                    }
                    this.itemInfoes_.Add(info);
                }
            }
        }

        /// <summary>所持数のあるアイテムのタイトルおよびアイテム情報を追加する</summary>
        void AddItemAndTitleInfoForStackables(string categoryName, Dictionary<string, List<KeyValuePair<string, int>>> categorizedData)
        {
            // Stackable rows carry the held count. A count of zero or less grays the row.
            foreach (KeyValuePair<string, List<KeyValuePair<string, int>>> pair in categorizedData)
            {
                TitleInfo titleInfo = new TitleInfo();
                titleInfo.itemCateg = categoryName;
                titleInfo.itemSubCateg = pair.Key;
                titleInfo.itemNum = pair.Value.Count;
                titleInfo.itemDispNum = pair.Value.Count;
                this.titleInfoes_.Add(titleInfo);

                foreach (KeyValuePair<string, int> keyValue in pair.Value)
                {
                    ItemInfo info = new ItemInfo(keyValue.Key);
                    info.itemPossessNum = keyValue.Value;
                    if (info.itemPossessNum <= 0)
                    {
                        info.isGrayOut = true;
                    }
                    info.itemQuantity = 1;
                    info.titleIndex = this.titleInfoes_.Count - 1;
                    if (ConsumableItemData.IsValidID(info.itemID))
                    {
                        ConsumableItemData consumableItem = DataLoader.GetData<ConsumableItemData>(info.itemID);
                        info.rarity = consumableItem.Rarity;
                        info.price = consumableItem.Price;
                    }
                    else if (IngredientItemData.IsValidID(info.itemID))
                    {
                        IngredientItemData ingredientItem = DataLoader.GetData<IngredientItemData>(info.itemID);
                        info.rarity = ingredientItem.Rarity;
                        info.price = ingredientItem.Price;
                    }
                    this.itemInfoes_.Add(info);
                }
            }
        }

        /// <summary>装備品のタイトルおよびアイテム情報を追加する</summary>
        void AddItemAndTitleInfoForEquipments(string categoryName, Dictionary<string, List<EquipmentData>> categorizedData, bool isAddEmptyItem)
        {
            // Like AddItemAndTitleInfo, but for owned equipment, so rows carry the real key and
            // EquipmentData instead of catalog data.
            PlayerData player = PlayerMng.GetInstance().MyPlayer;
            foreach (KeyValuePair<string, List<EquipmentData>> pair in categorizedData)
            {
                TitleInfo titleInfo = new TitleInfo();
                titleInfo.itemCateg = categoryName;
                titleInfo.itemSubCateg = pair.Key;
                titleInfo.itemNum = pair.Value.Count;
                titleInfo.itemDispNum = pair.Value.Count;
                this.titleInfoes_.Add(titleInfo);

                // The empty row is inserted only under the first header, and only when
                // isAddEmptyItem is set. itemNum is raised so the layout leaves room for it, while
                // the shown count itemDispNum is left unchanged.
                if (isAddEmptyItem && titleInfoes_.Count <= 1)
                {
                    ItemInfo emptyInfo = new ItemInfo(string.Empty);
                    emptyInfo.itemKey = string.Empty;
                    emptyInfo.itemQuantity = 1;
                    emptyInfo.equip = null;
                    emptyInfo.isEquipped = false;
                    emptyInfo.equipSlot = PlayerEquipSlot.Body;
                    emptyInfo.titleIndex = titleInfoes_.Count - 1;
                    this.itemInfoes_.Add(emptyInfo);

                    // TitleInfo is a struct, so the stored header is copied, changed and written
                    // back.
                    titleInfo = this.titleInfoes_[this.titleInfoes_.Count - 1];
                    titleInfo.itemNum++;
                    this.titleInfoes_[this.titleInfoes_.Count - 1] = titleInfo;
                }

                foreach (EquipmentData equipment in pair.Value)
                {
                    ItemInfo info = new ItemInfo(equipment.EquipmentID);
                    info.itemKey = equipment.EquipmentKey;
                    info.itemQuantity = 1;
                    info.equip = equipment;
                    info.isEquipped = false;
                    info.equipSlot = PlayerEquipSlot.Body;
                    info.titleIndex = titleInfoes_.Count - 1;
                    if (EquipmentData.IsWeapon(info.itemID))
                    {
                        info.category = 1;
                    }
                    else if (EquipmentData.IsShield(info.itemID))
                    {
                        info.category = 2;
                    }
                    else if (EquipmentData.IsArmor(info.itemID))
                    {
                        info.category = 3;
                    }

                    if (player != null)
                    {
                        info.equipLevel = equipment.GetLevelReq(player.Job);
                    }

                    info.equipLevelHash = 0;
                    foreach (PlayerJob job in System.Enum.GetValues(typeof(PlayerJob)))
                    {
                        info.equipLevelHash <<= 8;
                        info.equipLevelHash |= equipment.GetLevelReq(job) & 0xff;
                    }

                    info.rarity = equipment.Rarity;
                    info.price = equipment.Price;
                    info.isTwoHanded = equipment.TwoHanded;
                    info.essence = equipment.Essence;
                    this.itemInfoes_.Add(info);
                }
            }
        }

        /// <summary>事前にセットアップしたアイテム情報に装備状態のフラグをセットアップする</summary>
        void SetupItemEquippedFlags(bool isSetupGrayOut)
        {
            // Marks rows whose ID and key match equipped gear and takes the slot from the
            // inventory's slot map by item key. With isSetupGrayOut true, those rows are also
            // grayed.
            InventoryData inventoryData = InventoryData.Inventory;
            for (int i = 0; i < this.itemElemNum_; ++i)
            {
                ItemInfo info = this.itemInfoes_[i];
                EquipmentData equipment = inventoryData.SearchEquippedEquipmentData(info.itemID, info.itemKey);
                if (equipment != null)
                {
                    info.isEquipped = true;
                    if (inventoryData.EquippedEquipmentSlots.ContainsKey(info.itemKey))
                    {
                        info.equipSlot = inventoryData.EquippedEquipmentSlots[info.itemKey];
                    }
                }
                if (isSetupGrayOut && info.isEquipped)
                {
                    info.isGrayOut = true;
                }
                this.itemInfoes_[i] = info;
            }
        }

        /// <summary>事前にセットアップしたアイテム情報を並び替える</summary>
        void SetupItemOrder()
        {
            // Sorts by, in turn: header; category; equipment with a level requirement before rows
            // without one; that level; the per-job level value; rarity; price; one-handed before
            // two-handed; essence; item ID in ordinal order; and finally the larger held count
            // first. List.Sort is not stable, so rows equal on every key may swap.
            if (this.itemInfoes_ == null)
            {
                return;
            }
            this.itemInfoes_.Sort(delegate(ItemInfo info1, ItemInfo info2)
            {
                int result;
                result = info1.titleIndex - info2.titleIndex;
                if (result != 0)
                {
                    return result;
                }
                result = info1.category - info2.category;
                if (result != 0)
                {
                    return result;
                }
                // For example, a row with equipLevel 5 scores 0 and a row with equipLevel 0 scores
                // 1, so the levelled row comes first regardless of the level values compared next.
                result = (info1.equipLevel > 0 ? 0 : 1) - (info2.equipLevel > 0 ? 0 : 1);
                if (result != 0)
                {
                    return result;
                }
                result = info1.equipLevel - info2.equipLevel;
                if (result != 0)
                {
                    return result;
                }
                result = info1.equipLevelHash - info2.equipLevelHash;
                if (result != 0)
                {
                    return result;
                }
                result = info1.rarity - info2.rarity;
                if (result != 0)
                {
                    return result;
                }
                result = info1.price - info2.price;
                if (result != 0)
                {
                    return result;
                }
                result = (info1.isTwoHanded ? 1 : 0) - (info2.isTwoHanded ? 1 : 0);
                if (result != 0)
                {
                    return result;
                }
                result = (int)info1.essence - (int)info2.essence;
                if (result != 0)
                {
                    return result;
                }
                result = string.Compare(info1.itemID, info2.itemID, System.StringComparison.Ordinal);
                if (result != 0)
                {
                    return result;
                }
                // The operands are reversed so that the larger stack of the same item comes first.
                result = info2.itemPossessNum - info1.itemPossessNum;
                if (result != 0)
                {
                    return result;
                }
                return 0;
            });
        }

        /// <summary>アイテムの作成レシピ品で持っているか、必要ゴールドを持っているかを返す</summary>
        bool IsPossessItemRecipeItemsAndGold(
            string itemID,
            string itemKey,
            EquipmentData itemEquip,
            int itemQuantity,
            SynthesisType type)
        {
            // 作成レシピ品を持っているかをチェック
            if (!this.IsPossessItemRecipeItems(itemID, itemKey, itemEquip, itemQuantity, type))
            {
                // Materials are checked before gold. Both use the same quantity and synthesis
                // type, so one call covers crafting, enhancing and downgrading.
                return false;
            }

            // 必要ゴールドを持っているかをチェック
            // 購入時はマークアップ情報を反映した値で判定
            if (!this.IsPossessItemGold(itemID, itemKey, itemEquip, itemQuantity, type))
            {
                return false;
            }

            return true;
        }

        /// <summary>アイテムの作成レシピ品で持っているかを返す</summary>
        bool IsPossessItemRecipeItems(
            string itemID,
            string itemKey,
            EquipmentData itemEquip,
            int itemQuantity,
            SynthesisType type)
        {
            // Fetches per-unit amounts and compares each against the held count times
            // itemQuantity. An empty recipe, as for Downgrade or for ingredients, always passes.
            InventoryData inventoryData = InventoryData.Inventory;

            // アイテムのレシピ品を取得
            Dictionary <string, int> recipeItems = this.GetItemRecipeItems(
                itemID, itemKey, itemEquip, 1, type);

            // 作成レシピ品を持っているかをチェック
            foreach (KeyValuePair<string, int> recipeItem in recipeItems)
            {
                // For example, a recipe needing 2 of an ingredient per unit with itemQuantity 4
                // needs 8, so holding 7 fails.
                if (inventoryData.GetPossessNum(recipeItem.Key) < recipeItem.Value * itemQuantity)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>アイテムの作成に必要なゴールドを持っているかを返す</summary>
        bool IsPossessItemGold(
            string itemID,
            string itemKey,
            EquipmentData itemEquip,
            int itemQuantity,
            SynthesisType type = SynthesisType.Alchemy)
        {
            // The cost depends on where the list is shown: a goods shop uses the marked-up buy
            // price, an alchemist or blacksmith uses the fee for the given type, and any other
            // spot uses the plain price times quantity. The default type Alchemy applies no fee
            // discount.
            InventoryData inventoryData = InventoryData.Inventory;

            int itemNeedGold;
            if (this.spotType_ == SpotType.GoodsShop)
            {
                // ショッピングの場合はマークアップ情報を反映した値で判定
                itemNeedGold = this.GetItemBuyPrice(itemID, itemKey, itemEquip, itemQuantity);
            }
            else if (
                (this.spotType_ == SpotType.Alchemist) ||
                (this.spotType_ == SpotType.Blacksmith))
            {
                // 調合所、ブラックスミスの場合は手数料反映した値で判定
                itemNeedGold = this.GetItemFee(itemID, itemKey, itemEquip, itemQuantity, type);
            }
            else
            {
                itemNeedGold = this.GetItemPrice(itemID, itemKey, itemEquip) * itemQuantity;
            }
            if (inventoryData.Gold < itemNeedGold)
            {
                return false;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Turns a recipe ID list into per-ID counts. Owned equipment data is preferred over the
        /// catalog entry; consumables have only a crafting recipe, and ingredients and the
        /// Downgrade type yield an empty dictionary.
        /// </summary>
        public Dictionary<string, int> GetItemRecipeItems(
            string itemID,
            string itemKey,
            EquipmentData itemEquip,
            int itemQuantity,
            SynthesisType type
            )
        {
            Dictionary <string, int> recipeItems = new Dictionary <string, int> ();

            List<string> recipe = null;

            if (itemEquip != null)
            {
                switch (type)
                {
                    case SynthesisType.Alchemy:
                    case SynthesisType.Synthesis:
                        recipe = itemEquip.Recipe; 
                        break;
                    case SynthesisType.Strengthen:
                        recipe = itemEquip.LevelUpRecipe; 
                        break;
                }
            }
            else if (EquipmentItemData.IsValidID(itemID))
            {
                EquipmentItemData equipmentItem = DataLoader.GetData<EquipmentItemData>(itemID);
                if (equipmentItem != null)
                {
                    switch (type)
                    {
                        case SynthesisType.Alchemy:
                        case SynthesisType.Synthesis:
                            recipe = equipmentItem.Recipe; 
                            break;
                        case SynthesisType.Strengthen:
                            recipe = equipmentItem.LevelUpRecipe; 
                            break;
                    }
                }
            }
            else if (ConsumableItemData.IsValidID(itemID))
            {
                ConsumableItemData consumableItem = DataLoader.GetData<ConsumableItemData>(itemID);
                if (consumableItem != null)
                {
                    switch (type)
                    {
                        case SynthesisType.Alchemy:
                        case SynthesisType.Synthesis:
                            recipe = consumableItem.Recipe; 
                            break;
                    }
                }
            }

            if (recipe != null)
            {
                int n = recipe.Count;
                for (int i = 0; i < n; ++i)
                {
                    string recipeItemID = recipe[i];
                    // Each occurrence of an ID adds itemQuantity. For example, the recipe [a, a,
                    // b] with quantity 1 gives a:2 and b:1.
                    if (recipeItems.ContainsKey(recipeItemID))
                    {
                        recipeItems[recipeItemID] += itemQuantity;
                    }
                    else
                    {
                        recipeItems.Add(recipeItemID, itemQuantity);
                    }
                }
            }

            return recipeItems;
        }

        /// <summary>アイテムの調合、加工手数料を返す</summary>
        public int GetItemFee(string itemID, string itemKey, EquipmentData itemEquip, int itemQuantity, SynthesisType type)
        {
            // Strengthening charges a tenth of the price and downgrading half, with at least 1
            // gold. For example, a price of 250 times 3 gives 750, and strengthening charges 75. A
            // price of 5 strengthened gives 0.5, which truncates to 0 and is raised to 1.
            int price = this.GetItemPrice(itemID, itemKey, itemEquip) * itemQuantity;
            if (type == SynthesisType.Strengthen) {
                price = (int)(price * 0.1f);
            }
            else if (type == SynthesisType.Downgrade) {
                price = (int)(price * 0.5f);
            }
            if (price < 1) {
                price = 1;
            }

            return price;
        }

        /// <summary>アイテムの店購入値段を返す</summary>
        public int GetItemBuyPrice(string itemID, string itemKey, EquipmentData itemEquip, int itemQuantity)
        {
            // Applies the shop markup and truncates, with at least 1 gold. For example, a price of
            // 100 times 2 with a markup of 1.5 gives 300.
            int price = this.GetItemPrice(itemID, itemKey, itemEquip) * itemQuantity;
            price = (int)(price * this.markup_);
            if (price < 1) {
                price = 1;
            }

            return price;
        }

        /// <summary>アイテムの店売却値段を返す</summary>
        public int GetItemSellPrice(string itemID, string itemKey, EquipmentData itemEquip, int itemQuantity)
        {
            // Sells for half the price, truncated, with at least 1 gold. For example, a price of 3
            // gives 1.5, which becomes 1.
            int price = this.GetItemPrice(itemID, itemKey, itemEquip) * itemQuantity;
            price = (int)(price * 0.5f);
            if (price < 1) {
                price = 1;
            }

            return price;
        }

        /// <summary>アイテムの値段を返す</summary>
        int GetItemPrice(string itemID, string itemKey, EquipmentData itemEquip)
        {
            // Prefers the given equipment's own price, then the catalog price for equipment,
            // consumables or ingredients. It returns 0 when nothing matches.
            int price = 0;

            if (itemEquip != null)
            {
                price = itemEquip.Price;
            }
            else if (EquipmentItemData.IsValidID(itemID))
            {
                EquipmentItemData equipmentItem = DataLoader.GetData<EquipmentItemData>(itemID);
                if (equipmentItem != null)
                {
                    price = equipmentItem.Price;
                }
            }
            else if (ConsumableItemData.IsValidID(itemID))
            {
                ConsumableItemData consumableItem = DataLoader.GetData<ConsumableItemData>(itemID);
                if (consumableItem != null)
                {
                    price = consumableItem.Price;
                }
            }
            else if (IngredientItemData.IsValidID(itemID))
            {
                IngredientItemData ingredientItem = DataLoader.GetData<IngredientItemData>(itemID);
                if (ingredientItem != null)
                {
                    price = ingredientItem.Price;
                }
            }

            return price;
        }

        #region 装備品職業判別
        /// <summary>アイテムの装備可能職業リストを返す</summary>
        List<PlayerJob> GetItemRequiredJobs(EquipmentData itemEquip)
        {
            // A job counts as required when the item has a level requirement above 0 for it. Null
            // equipment gives an empty list, which the callers report as AllJobExcluded.
            List<PlayerJob> requiredJobs = new List<PlayerJob>();

            if (itemEquip != null)
            {
                foreach (PlayerJob job in System.Enum.GetValues(typeof(PlayerJob)))
                {
                    int levelReq = itemEquip.GetLevelReq(job);
                    if (levelReq > 0)
                    {
                        requiredJobs.Add(job);
                    }
                }
            }

            return requiredJobs;
        }

        /// <summary>プレイヤーが装備可能なアイテムの装備可能職業リストを返す</summary>
        List<PlayerJob> GetItemEquippableJobs(EquipmentData itemEquip, PlayerData player)
        {
            // A job qualifies when it has a requirement and the player's level in that job meets
            // it. Every entry is therefore also a required job, and the list is empty when either
            // argument is null.
            List<PlayerJob> equippableJobs = new List<PlayerJob>();

            if (itemEquip != null && player != null)
            {
                foreach (PlayerJob job in System.Enum.GetValues(typeof(PlayerJob)))
                {
                    int levelReq = itemEquip.GetLevelReq(job);
                    int playerLevel = player.GetLevel(job);
                    if (levelReq > 0 && playerLevel >= levelReq)
                    {
                        equippableJobs.Add(job);
                    }
                }
            }

            return equippableJobs;
        }
        #endregion

        #region 表示処理
        /// <summary>表示情報をセットアップする</summary>
        void SetupDispInfo()
        {
            // Recomputes the row and header sizes, the top anchor, the scroll range and the
            // clamped scroll position from the current data and fold state. It runs first in every
            // Update.
            Vector2 homeNaviBarDispSize = HomeNaviBar.GetSuitableDispSize();
            Vector2 homeTabDispSize = HomeTab.GetSuitableDispSize();
            Vector2 shopBannerDispSize = ShopBanner.GetSuitableDispSize();
            Vector2 inventoryBannerDispSize = InventoryBanner.GetSuitableDispSize();

            this.titleDispSize_ = ShopStockTitle.GetSuitableDispSize();
            this.itemDispSize_ = ShopStockItem.GetSuitableDispSize();

            // Starts 400 units up, less the nav bar and shop banner heights, at depth -10.25. The
            // inventory banner lowers it further when the list is used as an inventory.
            this.itemDispBasePos_ = new Vector3(
                0.0f,
                 400.0f - (homeNaviBarDispSize.y + shopBannerDispSize.y),
                -10.25f);
            if (this.isInventory_)
            {
                this.itemDispBasePos_.y += -inventoryBannerDispSize.y;
            }

            Vector2 size;
            Vector2 resolution = GameConst.GetResolution();
            float resRatio = GameConst.GetResolutionRatio();
            // The same visible height as GetSuitableDispSize.
            size.y = (resolution.y / resRatio) - (homeNaviBarDispSize.y + homeTabDispSize.y + shopBannerDispSize.y);
            if (this.isInventory_)
            {
                size.y -= inventoryBannerDispSize.y;
            }

            // Content height is every header's height plus the height of each row that is not
            // under a folded header.
            float totalDispHeight = 0.0f;
            totalDispHeight += this.titleDispSize_.y * this.titleElemNum_;
            if (this.titles_ != null && this.titleInfoes_ != null && this.itemInfoes_ != null)
            {
                int foldedDispNum = 0;
                for (int i = 0; i < this.itemElemNum_; ++i)
                {
                    if (this.itemInfoes_[i].titleIndex >= 0 && this.itemInfoes_[i].titleIndex < this.titleElemNum_)
                    {
                        if (this.titles_[this.itemInfoes_[i].titleIndex] != null)
                        {
                            if (!this.titles_[this.itemInfoes_[i].titleIndex].IsFold())
                            {
                                ++foldedDispNum;
                            }
                        }
                    }
                    else
                    {
                        // Rows with no valid header, such as titleIndex -1 or the trailing button
                        // row, are always counted as visible.
                        ++foldedDispNum;
                    }
                }

                totalDispHeight += this.itemDispSize_.y * foldedDispNum;
            }
            else
            {
                totalDispHeight += this.itemDispSize_.y * this.itemElemNum_;
            }

            // For example, a view height of 600 and content of 1000 give yMin -400. Content
            // shorter than the view would give a positive yMin, which is clamped to 0 so the list
            // cannot scroll.
            this.scrollLimitRect_ = Rect.MinMaxRect(0.0f, size.y - totalDispHeight, 0.0f, 0.0f);
            if (this.scrollLimitRect_.yMin > 0.0f)
            {
                this.scrollLimitRect_.yMin = 0.0f;
            }

            // スクロール位置から表示位置のオフセットを算出
            if (this.scrollPos_.x < this.scrollLimitRect_.xMin)
            {
                // Clamping here keeps the stored position inside the range, so the owner's next
                // read of scrollPos_ through GetScrollLimitRect bounds is consistent.
                this.scrollPos_.x = this.scrollLimitRect_.xMin;
            }
            else if (this.scrollPos_.x > this.scrollLimitRect_.xMax)
            {
                this.scrollPos_.x = this.scrollLimitRect_.xMax;
            }
            if (this.scrollPos_.y < this.scrollLimitRect_.yMin)
            {
                this.scrollPos_.y = this.scrollLimitRect_.yMin;
            }
            else if (this.scrollPos_.y > this.scrollLimitRect_.yMax)
            {
                this.scrollPos_.y = this.scrollLimitRect_.yMax;
            }

            // Scrolling to y -400 raises the anchor by 400, which moves the lower rows into view.
            this.itemDispBasePos_.x += -this.scrollPos_.x;
            this.itemDispBasePos_.y += -this.scrollPos_.y;
        }

        /// <summary>表示をセットアップする</summary>
        void SetupDisp()
        {
            // Places the root object at pos_; every header, row and the scroll bar are laid out
            // relative to it.
            if (this.dispObj_ == null)
            {
                return;
            }

            Transform tf = this.dispObj_.GetTransform();
            tf.localPosition = pos_;
        }

        /// <summary>
        /// Shows a proportional scroll bar on the right edge only when the content is taller than
        /// the view.
        /// </summary>
        void SetupScrollBarDisp()
        {
            UIWindowCtrl scr = this.scrCtrl_;
            if (scr == null) { return; }

            // yMin is below 0 exactly when there is more content than view, which also guards the
            // division by yMin below.
            bool scrlable = this.scrollLimitRect_.yMin < 0.0f;

            scr.SetEnable(true);
            scr.SetDisp(this.isDisp_ && scrlable);

            const float RESCALE_DISP_POS_Z = 0.625f;
            const float RESCALE_DISP_SIZE = 0.625f;

            if (scrlable)
            {
                // スクロールバーの表示サイズを求める

                Vector2 homeNaviBarDispSize = HomeNaviBar.GetSuitableDispSize();
                Vector2 homeTabDispSize = HomeTab.GetSuitableDispSize();
                Vector2 shopBannerDispSize = ShopBanner.GetSuitableDispSize();
                Vector2 inventoryBannerDispSize = InventoryBanner.GetSuitableDispSize();

                Vector3 pos;
                Vector2 size;
                const float SCRL_POS_X_MARGIN = 4.0f;
                const float SCRL_POS_Y_MARGIN = 4.0f;

                // バーの表示サイズを算出
                {
                    Vector2 res = GameConst.GetResolution();
                    float resRatio = GameConst.GetResolutionRatio();
                    float dpiRatio = GameConst.GetDpiRatio();
                    float marginX = SCRL_POS_X_MARGIN / resRatio * dpiRatio;
                    float marginY = SCRL_POS_Y_MARGIN / resRatio * dpiRatio;
                    // The bar's track is the view height minus a margin at the top and bottom. The
                    // margins scale with the DPI ratio and shrink with the resolution ratio.
                    float dispHeight = (res.y / resRatio) - (homeNaviBarDispSize.y + homeTabDispSize.y + shopBannerDispSize.y) - marginY * 2;
                    if (this.isInventory_)
                    {
                        dispHeight -= inventoryBannerDispSize.y;
                    }
                    // For example, with a track of 600 and an overflow of 400, scrolling fully to
                    // -400 gives 600 × 1 × 0.4 = 240, so a 360 bar slides down 240 and ends flush
                    // with the track bottom.
                    float ofs = dispHeight * (this.scrollPos_.y / this.scrollLimitRect_.yMin) * (-this.scrollLimitRect_.yMin / (dispHeight + (-this.scrollLimitRect_.yMin)));
                    size.x = 12.0f / resRatio * dpiRatio;
                    // The bar length is the visible share of the track: 600 × 600 / 1000 = 360 in
                    // the example above.
                    size.y = dispHeight * dispHeight / (dispHeight + (-this.scrollLimitRect_.yMin));
                    // Half the resolution width is the right edge in view units, so the bar is
                    // inset by half its width plus the side margin.
                    pos.x = (res.x * 0.5f) / resRatio - (size.x * 0.5f + marginX);
                    pos.y = (400.0f - (homeNaviBarDispSize.y + shopBannerDispSize.y + marginY + ofs))
                        - size.y * 0.5f;
                    if (this.isInventory_)
                    {
                        pos.y += -inventoryBannerDispSize.y;
                    }
                    pos.z = SCRL_BAR_POS_Z;

                    // 大きさを調整
                    Vector3 rescale = new Vector3(RESCALE_DISP_POS_Z, RESCALE_DISP_POS_Z, 1.0f);
                    // The size is divided by the same 0.625 used for the scale, so scale times
                    // size gives back the computed size.
                    size.x /= RESCALE_DISP_SIZE;
                    size.y /= RESCALE_DISP_SIZE;

                    // 表示位置と大きさをセット
                    scr.SetPos(pos);
                    scr.SetScale(rescale);
                    scr.SetSize(size);
                }
            }
        }

        /// <summary>タイトル表示をセットアップする</summary>
        void SetupTitleDisp()
        {
            // Header i shows titleInfoes_[i]. Headers beyond titleElemNum_ are hidden and made
            // inoperable but still positioned and updated.
            if (this.titles_ != null)
            {
                for (int i = 0; i < TITLE_NUM; ++i)
                {
                    if (this.titles_[i] != null)
                    {
                        int titlePerInfo = i;
                        bool isGoodTitleIndex = (titlePerInfo >= 0) && (titlePerInfo < this.titleElemNum_);

                        // The y offset adds, for each earlier header, its own height and, when it
                        // is unfolded, its itemNum rows. For example, with a header height of 50,
                        // a row height of 100 and an unfolded header 0 holding 3 rows, header 1
                        // sits at -25 - (50 + 300) = -375.
                        float itemPosY = -(this.titleDispSize_.y * 0.5f);
                        for (int j = 0; j < titlePerInfo && j < this.titleElemNum_; ++j)
                        {
                            itemPosY += -this.titleDispSize_.y;
                            if (!titles_[j].IsFold())
                            {
                                itemPosY += -(this.itemDispSize_.y * this.titleInfoes_[j].itemNum);
                            }
                        }

                        // Visibility and operability are recomputed every Update from the list
                        // state, which overrides any earlier SetDisp on a single header.
                        this.titles_[i].SetDisp(this.isDisp_ && isGoodTitleIndex);
                        this.titles_[i].SetOperate(this.isOperate_ && isGoodTitleIndex);
                        if (isGoodTitleIndex)
                        {
                            this.titles_[i].SetItemCategory(this.titleInfoes_[titlePerInfo].itemCateg);
                            this.titles_[i].SetItemSubCategory(this.titleInfoes_[titlePerInfo].itemSubCateg);
                            this.titles_[i].SetItemNum(this.titleInfoes_[titlePerInfo].itemDispNum);
                        }
                        else
                        {
                            this.titles_[i].SetItemCategory(string.Empty);
                            this.titles_[i].SetItemSubCategory(string.Empty);
                            this.titles_[i].SetItemNum(0);
                        }
                        this.titles_[i].SetDispPos(this.itemDispBasePos_ +
                            new Vector3(0.0f, itemPosY, 0.0f));
                        this.titles_[i].SetDispSize(this.titleDispSize_);
                        this.titles_[i].SetDispRangeZ(-0.2f);
                        this.titles_[i].Update();

                        // A tap toggles the fold on foldable headers and plays a sound. The layout
                        // picks up the change in the following steps and on the next Update.
                        if (this.titles_[i].IsButtonDecide())
                        {
                            this.titles_[i].ResetButton();

                            if (this.titles_[i].IsFoldable())
                            {
                                this.titles_[i].SetFold(!this.titles_[i].IsFold());
                                SoundManager.Play("KET01", null, 0f);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>アイテム表示をセットアップする</summary>
        void SetupItemDisp()
        {
            // Finds the top visible row, rotates the pooled row objects onto rows around it, maps
            // each visible position to a data row past the folded ones, then binds data, places
            // the object and collects taps.
            if (this.items_ != null)
            {
                // 表示オフセットの位置でのアイテムインデックスを算出
                int offsetItemIndex = 0;
                {
                    // Walks down from the scroll distance, subtracting a header height whenever
                    // the header changes and a row height per row. For example, a scroll of 250
                    // with a header of 50 and rows of 100 goes 200, 100, 0 and stops at row 2.
                    // Folded rows are not skipped in this walk.
                    int titlePreInfo = -1;
                    float itemPosY = -this.scrollPos_.y;
                    for (; offsetItemIndex < this.itemElemNum_; )
                    {
                        if (this.itemInfoes_[offsetItemIndex].titleIndex != titlePreInfo)
                        {
                            itemPosY -= this.titleDispSize_.y;
                            titlePreInfo = this.itemInfoes_[offsetItemIndex].titleIndex;
                        }

                        if (itemPosY <= 0.0f)
                        {
                            // 過大なので抜ける
                            break;
                        }
                        else if (itemPosY >= this.itemDispSize_.y)
                        {
                            // 過小なので次のアイテムへすすめる
                            itemPosY -= this.itemDispSize_.y;
                            ++offsetItemIndex;
                        }
                        else
                        {
                            // アイテムが入ったので抜ける
                            break;
                        }
                    }
                }

                // 表示オフセットの位置でのローテート位置インデックスを算出
                int offsetItemRotationPos = 0;
                int offsetItemRotationOffset = 0;
                bool adjustItemIndex = false;
                // For example, a top row of 30 gives pos (30 - 4) / 20 = 1 and offset 30 - 4 - 20
                // = 6. Slots 0 to 6 then show rows 40 to 46 and slots 7 to 19 show rows 27 to 39,
                // so the pool covers rows 27 to 46 and each slot only ever shows rows congruent to
                // its index modulo 20.
                if (offsetItemIndex >= ShopStockList.ITEM_ROTATE_WITHHOLD_NUM)
                {
                    offsetItemRotationPos = (offsetItemIndex - ITEM_ROTATE_WITHHOLD_NUM) / ShopStockList.ITEM_NUM;
                    offsetItemRotationOffset = offsetItemIndex - ITEM_ROTATE_WITHHOLD_NUM - ITEM_NUM * offsetItemRotationPos;
                    adjustItemIndex = true;
                }

                for (int i = 0; i < ShopStockList.ITEM_NUM; ++i)
                {
                    if (this.items_[i] != null)
                    {
                        int dispItemDataIndex = i;

                        if (adjustItemIndex)
                        {
                            // ローテート位置オフセットで表示アイテム実データインデックスを調整
                            dispItemDataIndex = i + ShopStockList.ITEM_NUM * (offsetItemRotationPos + (i <= offsetItemRotationOffset ? 1 : 0));
                            // Near the end the window is pulled back by whole pool lengths. For
                            // example, with 42 rows, slots showing 42 to 46 drop to 22 to 26.
                            while (dispItemDataIndex >= this.itemElemNum_)
                            {
                                dispItemDataIndex -= ShopStockList.ITEM_NUM;
                            }
                        }

                        int itemPerInfo = -1;
                        if (dispItemDataIndex >= 0 && dispItemDataIndex < this.itemElemNum_)
                        {
                            // The rotated index counts only rows not under folded headers, so the
                            // loop finds the data row at that visible position. For example, with
                            // header A folded over rows 0 to 2 and header B over rows 3 to 5,
                            // visible index 1 maps to row 4.
                            int foldedItemNum = 0;
                            for (int j = 0; j < this.itemElemNum_; ++j)
                            {
                                if (
                                    this.itemInfoes_[j].titleIndex >= 0 &&
                                    this.itemInfoes_[j].titleIndex < this.titleElemNum_ &&
                                    this.titles_[this.itemInfoes_[j].titleIndex].IsFold())
                                {
                                }
                                else
                                {
                                    if (foldedItemNum == dispItemDataIndex)
                                    {
                                        itemPerInfo = j;
                                        break;
                                    }
                                    else
                                    {
                                        ++foldedItemNum;
                                    }
                                }
                            }
                        }

                        bool isGoodItemPerInfo = itemPerInfo >= 0 && itemPerInfo < this.itemElemNum_;

                        // A row under a folded header is hidden and inoperable even when it is
                        // bound.
                        bool isFoldedArea = false;
                        if (isGoodItemPerInfo)
                        {
                            if (this.itemInfoes_[itemPerInfo].titleIndex >= 0 && this.itemInfoes_[itemPerInfo].titleIndex < this.titleElemNum_)
                            {
                                isFoldedArea = this.titles_[this.itemInfoes_[itemPerInfo].titleIndex].IsFold();
                            }
                        }

                        float itemPosY = 0.0f;
                        if (isGoodItemPerInfo)
                        {
                            // Counts the headers above the row as its header index plus one. Rows
                            // with no header count none, and rows past the last header, such as
                            // the trailing button, count all of them.
                            int titleCnt = 0;
                            if (this.itemInfoes_[itemPerInfo].titleIndex < 0)
                            {
                                titleCnt = 0;
                            }
                            else if (this.itemInfoes_[itemPerInfo].titleIndex >= 0 && this.itemInfoes_[itemPerInfo].titleIndex < this.titleElemNum_)
                            {
                                titleCnt = this.itemInfoes_[itemPerInfo].titleIndex + 1;
                            }
                            else
                            {
                                titleCnt = this.titleElemNum_;
                            }
                            itemPosY = -(this.itemDispSize_.y * 0.5f);
                            // For example, with a header of 50 and rows of 100, visible index 4
                            // under header 1 sits at -50 - (100 + 400) = -550 below the anchor.
                            itemPosY += -(this.titleDispSize_.y * titleCnt + this.itemDispSize_.y * dispItemDataIndex);      
                        }

                        // Unbound slots are hidden and inoperable, and are filled with neutral
                        // data below so they show nothing stale when they come back into view.
                        this.items_[i].SetDisp(this.isDisp_ && isGoodItemPerInfo && !isFoldedArea);
                        this.items_[i].SetOperate(this.isOperate_ && isGoodItemPerInfo && !isFoldedArea);

                        // Highlight compares the bound data row with highlightItemIndex_, so it
                        // follows the row as slots rotate.
                        this.items_[i].SetHighlight(isGoodItemPerInfo && itemPerInfo == highlightItemIndex_);

                        if (isGoodItemPerInfo)
                        {
                            this.items_[i].SetGrayOut(this.itemInfoes_[itemPerInfo].isGrayOut);
                            this.items_[i].SetItemID(this.itemInfoes_[itemPerInfo].itemID);
                            this.items_[i].SetItemKey(this.itemInfoes_[itemPerInfo].itemKey);
                            this.items_[i].SetItemNecessaryNum(this.itemInfoes_[itemPerInfo].itemNecessaryNum);
                            this.items_[i].SetItemPossessNum(this.itemInfoes_[itemPerInfo].itemPossessNum);
                            this.items_[i].SetItemQuantity(this.itemInfoes_[itemPerInfo].itemQuantity);
                            this.items_[i].SetItemPrice(this.itemInfoes_[itemPerInfo].itemPrice);
                            this.items_[i].SetItemMarkup(this.markup_);
                            this.items_[i].SetIconItemID(this.itemInfoes_[itemPerInfo].iconItemID);
                            this.items_[i].SetIconButtonUse(this.itemInfoes_[itemPerInfo].isIconButtonUse);
                            this.items_[i].SetEquipmentData(this.itemInfoes_[itemPerInfo].equip);
                            this.items_[i].SetEquipped(this.itemInfoes_[itemPerInfo].isEquipped);
                            this.items_[i].SetEquipSlot(this.itemInfoes_[itemPerInfo].equipSlot);
                            this.items_[i].SetJob(this.itemInfoes_[itemPerInfo].job);
                            this.items_[i].SetButtonUse(this.itemInfoes_[itemPerInfo].isButtonUse);
                            this.items_[i].SetButtonPosRatio(this.itemInfoes_[itemPerInfo].buttonPosRatio);
                            this.items_[i].SetButtonSizeRatio(this.itemInfoes_[itemPerInfo].buttonSizeRatio);
                            this.items_[i].SetButtonType(this.itemInfoes_[itemPerInfo].buttonType);
                            this.items_[i].SetButtonText(this.itemInfoes_[itemPerInfo].buttonText);
                            this.items_[i].SetCheckBoxUse(this.itemInfoes_[itemPerInfo].isCheckBoxUse);
                            this.items_[i].SetCheckBoxChecked(this.itemInfoes_[itemPerInfo].isCheckBoxChecked);
                        }
                        else
                        {
                            this.items_[i].SetGrayOut(false);
                            this.items_[i].SetItemID(string.Empty);
                            this.items_[i].SetItemKey(string.Empty);
                            this.items_[i].SetItemNecessaryNum(0);
                            this.items_[i].SetItemPossessNum(0);
                            this.items_[i].SetItemQuantity(0);
                            this.items_[i].SetItemPrice(0);
                            this.items_[i].SetItemMarkup(1.0f);
                            this.items_[i].SetIconItemID(string.Empty);
                            this.items_[i].SetIconButtonUse(false);
                            this.items_[i].SetEquipmentData(null);
                            this.items_[i].SetEquipped(false);
                            this.items_[i].SetEquipSlot(PlayerEquipSlot.Body);
                            this.items_[i].SetJob(PlayerJob.Warrior);
                            this.items_[i].SetButtonUse(false);
                            this.items_[i].SetButtonPosRatio(Vector2.zero);
                            this.items_[i].SetButtonSizeRatio(Vector2.zero);
                            this.items_[i].SetButtonType(GameConst.CommonButtonType.Affirmative);
                            this.items_[i].SetButtonText(string.Empty);
                            this.items_[i].SetCheckBoxUse(false);
                            this.items_[i].SetCheckBoxChecked(false);
                        }
                        this.items_[i].SetDispPos(this.itemDispBasePos_ +
                            new Vector3(0.0f, itemPosY, 0.0f));
                        this.items_[i].SetDispSize(this.itemDispSize_);
                        this.items_[i].SetDispRangeZ(-0.2f);
                        this.items_[i].Update();

                        // Each tap type is reset on the row and latched here. Several taps in one
                        // Update leave resultItemIndex_ on the last slot that reported one.
                        if (this.items_[i].IsButtonDecide())
                        {
                            this.items_[i].ResetButton();

                            this.isDecide_ = true;
                            this.resultItemIndex_ = itemPerInfo;
                        }

                        if (this.items_[i].IsIconButtonDecide())
                        {
                            this.items_[i].ResetIconButton();

                            this.isIconButtonDecide_ = true;
                            this.resultItemIndex_ = itemPerInfo;
                        }

                        if (this.items_[i].IsAddButtonDecide())
                        {
                            this.items_[i].ResetAddButton();

                            this.isAddButtonDecide_ = true;
                            this.resultItemIndex_ = itemPerInfo;
                        }
                    }
                }
            }
        }
        #endregion

        #region CreateTagParser_

        /// <summary>
        /// One parser lives for the whole life of the list; SetupItemInfo reuses it for every built
        /// button and condition text.
        /// </summary>
        void CreateTagParser()
        {
            this.parser_ = new TextTagParser();
            solritor.Debug.Assert(this.parser_ != null);
        }

        void DestroyTagParser()
        {
            // Releases the parser and clears the field, so a repeated Term does nothing.
            if (this.parser_ != null) { this.parser_.PreDestroy(); this.parser_ = null; }
        }
        #endregion
    }
}
