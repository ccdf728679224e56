/*
 * Drives the shop scene's helper widgets and its detail screens. These are the stock list,
 * sub-menu, bid price range, offer properties, player snapshot, item detail, quest detail,
 * background, action log and dialog window. Most widgets follow one pattern: Create first destroys
 * any existing instance, Destroy releases it and nulls the field, and SetupXDisp turns visibility
 * and input on only when isDisp_/isOperate_ allow it and the matching IsXUse predicate accepts the
 * current step_. The detail screens are nested through parallel stacks (equipment, icon-conceal
 * flag, previous step) that are always pushed together before switching step, so a detail can be
 * opened from another detail. The Setup*Log methods fill the log's timeline record from the
 * selected item fields and register it, and ChangeState/ChangeStep reset the sub-step counters.
 */
using UnityEngine;
using System;
using solritor;
using Debug = solritor.Debug;

namespace Pelrania{
    public partial class ShopScene{
        #region ストックリスト周り処理
        /// <summary>
        /// Returns true for the make, synthesis, goods shop, bazaar, bank, guild, church and
        /// by-button common steps that show the stock list. The two bid range filter steps are not
        /// listed, so the stock list is off while IsBidRangeUse is on.
        /// </summary>
        bool IsStockListUse()
        {
            switch (step_)
            {
            case Step.Make_ItemSelect:
            case Step.Make_ItemQuantity:
            case Step.Make_ItemRecipe:
            case Step.Make_ItemConfirm:
            case Step.Make_ItemMakeExecute:
            case Step.Make_ItemClaimExecute:
            case Step.Make_Processing:
            case Step.Make_Processed:
            case Step.Synthesis_ItemRecipe:
            case Step.Synthesis_ItemSelect:
            case Step.Synthesis_ItemPreview:
            case Step.Synthesis_ItemConfirm:
            case Step.GoodsShop_ItemBuySelect:
            case Step.GoodsShop_ItemBuyConfirm:
            case Step.GoodsShop_ItemBuyExecute:
            case Step.GoodsShop_ItemSellSelect:
            case Step.GoodsShop_ItemSellQuantity:
            case Step.GoodsShop_ItemSellConfirm:
            case Step.GoodsShop_ItemSellExecute:
            case Step.Bazaar_ItemBidSelect:
            case Step.Bazaar_ItemBidSortOrder:
            case Step.Bazaar_ItemBidSortOrder_EquipLevel:
            case Step.Bazaar_ItemBidFilter:
            case Step.Bazaar_ItemBidFilter_EquipItemType:
            case Step.Bazaar_ItemBidFilter_Essence:
            case Step.Bazaar_ItemBidFilter_Skill:
            case Step.Bazaar_ItemBidFilter_EquipLevel:
            case Step.Bazaar_ItemBidFilter_Resist:
            case Step.Bazaar_ItemBidFilter_Resist_SkillElement:
            case Step.Bazaar_ItemBidConfirm:
            case Step.Bazaar_ItemBidExecute:
            case Step.Bazaar_ItemOfferList:
            case Step.Bazaar_ItemOfferSelect:
            case Step.Bazaar_ItemOfferProperty:
            case Step.Bazaar_ItemOfferConfirm:
            case Step.Bazaar_ItemOfferExecute:
            case Step.Bazaar_ItemClaimExecute:
            case Step.Bank_GoldQuantity:
            case Step.Bank_GoldBuyConfirm:
            case Step.Bank_GoldBuyExecute:
            case Step.Guild_QuestSelect:
            case Step.Church_JobSelect:
            case Step.Church_JobChangeConfirm:
            case Step.Church_JobChangeExecute:
            case Step.Common_AddInventorySlotByButton:
            case Step.Common_AddOfferSlotByButton:
            case Step.Common_ReduceTimeByButton:
                return true;

            case Step.Common_AddInventorySlot:
                // When the add-slot step was entered from quest detail, IsQuestDisplayUse claims
                // it instead, so only one of the two is active for that step.
                return prevStep_ != Step.Common_QuestDetail; // 依頼詳細表示時は別枠で処理する

            default:
                return false;
            }
        }

        /// <summary>
        /// True when any existing banner, inventory banner or dialog window is currently operating.
        /// A null widget is skipped and counts as not operating.
        /// </summary>
        bool IsStockListCovererOperating()
        {
            if(banner_ != null && banner_.IsOperating()) {
                return true;
            }
            if(invBanner_ != null && invBanner_.IsOperating()) {
                return true;
            }
            if(dlgWin_ != null && dlgWin_.IsOperating()) {
                return true;
            }

            return false;
        }
        #endregion

        #region サブメニュー周り処理
        /// <summary>
        /// Destroying first means a repeated call never leaves an earlier sub-menu alive without
        /// PreDestroy being called on it.
        /// </summary>
        void CreateSubMenu()
        {
            DestroySubMenu();

            subMenu_ = new ShopSubMenu();
            Debug.Assert(subMenu_ != null);
        }

        void DestroySubMenu()
        {
            if(subMenu_ != null) {
                subMenu_.PreDestroy();
                subMenu_ = null;
            }
        }

        /// <summary>
        /// Both flags are ANDed with the step predicate, so the menu is hidden and inert outside
        /// its steps even when the scene is displayed. Update still runs while it is hidden. For
        /// example, with isDisp_ true and step_ Make_Processing, it is shown.
        /// </summary>
        void SetupSubMenuDisp()
        {
            if(subMenu_ != null) {
                subMenu_.SetDisp(isDisp_ && IsSubMenuUse());
                subMenu_.SetOperate(isOperate_ && IsSubMenuUse());
                subMenu_.Update();
            }
        }

        bool IsSubMenuUse()
        {
            switch (step_) {
            case Step.Make_Processing:
            case Step.Make_Processed:
            case Step.Bazaar_ItemOfferProperty:
                return true;

            case Step.Synthesis_ItemRecipe:
            case Step.Synthesis_ItemPreview:
            case Step.Synthesis_ItemConfirm:
                // In the synthesis steps the sub-menu appears only once both items are chosen. If
                // selectItemID_ is set but selectItemID2_ is empty, it stays hidden.
                return !string.IsNullOrEmpty(selectItemID_) && !string.IsNullOrEmpty(selectItemID2_);

            default:
                return false;
            }
        }
        #endregion

        #region 価格レンジ指定周り処理
        /// <summary>
        /// Unlike the sub-menu, this widget is built and released through the static
        /// ShopBidRange.Create/Destroy pair rather than new/PreDestroy.
        /// </summary>
        void CreateBidRange()
        {
            DestroyBidRange();
            bidRange_ = ShopBidRange.Create();
            Debug.Assert(bidRange_ != null);
        }

        void DestroyBidRange()
        {
            if(bidRange_ != null) {
                ShopBidRange.Destroy(bidRange_);
                bidRange_ = null;
            }
        }

        void SetupBidRangeDisp()
        {
            if(bidRange_ != null) {
                bidRange_.SetDisp(isDisp_ && IsBidRangeUse());
                bidRange_.SetOperate(isOperate_ && IsBidRangeUse());
                // This widget is advanced with ManualUpdate, and it is called every time this
                // method runs, whether or not the widget is shown.
                bidRange_.ManualUpdate();
            }
        }

        /// <summary>
        /// Only the two price range filter steps use this widget. Neither step is in
        /// IsStockListUse.
        /// </summary>
        bool IsBidRangeUse()
        {
            switch(step_) {
            case Step.Bazaar_ItemBidFilter_Range:
            case Step.Bazaar_ItemBidFilter_EquipLevel_Range:
                return true;

            default:
                return false;
            }
        }
        #endregion

        #region 出品物プロパティ指定周り処理
        /// <summary>
        /// Same lifecycle as the bid range, using the static ShopOfferProperty.Create/Destroy pair.
        /// </summary>
        void CreateOfferProperty()
        {
            DestroyOfferProperty();
            offerProp_ = ShopOfferProperty.Create();
            Debug.Assert(offerProp_ != null);
        }

        void DestroyOfferProperty()
        {
            if(offerProp_ != null) {
                ShopOfferProperty.Destroy(offerProp_);
                offerProp_ = null;
            }
        }

        void SetupOfferPropertyDisp()
        {
            if(offerProp_ != null) {
                offerProp_.SetDisp(isDisp_ && IsOfferPropertyUse());
                offerProp_.SetOperate(isOperate_ && IsOfferPropertyUse());
                offerProp_.ManualUpdate();
            }
        }

        /// <summary>
        /// The property widget stays shown and operable through the confirm step as well as the
        /// property step.
        /// </summary>
        bool IsOfferPropertyUse()
        {
            switch(step_) {
            case Step.Bazaar_ItemOfferProperty:
            case Step.Bazaar_ItemOfferConfirm:
                return true;

            default:
                return false;
            }
        }
        #endregion

        #region プレイヤースナップショット周り処理
        void CreateSnapshotDisplay()
        {
            DestroySnapshotDisplay();

            snapshot_ = new TimelineSnapshotDisplay();
            Debug.Assert(snapshot_ != null);
        }

        void DestroySnapshotDisplay()
        {
            if(snapshot_ != null) {
                snapshot_.PreDestroy();
                snapshot_ = null;
            }
        }

        /// <summary>
        /// The player is pushed into the snapshot every time this runs and may be null when no
        /// seller was found. After Update, button decisions made during that update are read below.
        /// </summary>
        void SetupSnapshotDisplayDisp()
        {
            if(snapshot_ != null) {
                snapshot_.SetDisp(isDisp_ && IsSnapshotDisplayUse());
                snapshot_.SetOperate(isOperate_ && IsSnapshotDisplayUse());
                snapshot_.SetPlayerData(selectPlayerForDetail_);
                snapshot_.Update();
                // 選択された装備アイテムをアイテム詳細に渡す
                for(var i = 0; i < 3; ++i) {
                    if(snapshot_.IsButtonDecide((TimelineSnapshotDisplay.BTN_ID)i)) {
                        // Resetting before acting consumes the decision so the same press is not
                        // handled again on the next pass.
                        snapshot_.ResetAllButton();
                        PlayerEquipSlot equipSlot = snapshot_.GetButtonEquipSlot((TimelineSnapshotDisplay.BTN_ID)i);
                        // 変更可能な装備スロットの場合は何もしない
                        if(snapshot_.IsEquipChangable())
                            break;
                        SoundManager.Play("KET01");
                        // If the player is null or has nothing in that slot, the sound has played
                        // but the step does not change. Otherwise the three item-detail stacks are
                        // pushed in lockstep so the detail shows this equipment with its icon
                        // visible.
                        if(selectPlayerForDetail_ != null) {
                            EquipmentData equip = selectPlayerForDetail_.GetEquip(equipSlot);
                            if(equip != null) {
                                selectItemEquipsForDetail_.Push(equip);
                                isSelectItemIconConcealsForDetail_.Push(false);
                                prevStepsForItemDetail_.Push(step_);
                                SetupStep(Step.Common_ItemDetail);
                            }
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The snapshot is used only in Common_Snapshot.
        /// </summary>
        bool IsSnapshotDisplayUse()
        {
            switch(step_) {
            case Step.Common_Snapshot:
                return true;

            default:
                return false;
            }
        }

        /// <summary>
        /// The seller is looked up from the top item-detail equipment's SellerID. If that stack is
        /// empty, or no player matches, the snapshot opens with a null player. The current step is
        /// stacked so the snapshot can later return to it.
        /// </summary>
        void SetupAndChangeStepToSnapshot()
        {
            SoundManager.Play("KET01");
            EquipmentData equip = null;
            if(selectItemEquipsForDetail_.Count > 0)
                equip = selectItemEquipsForDetail_.Peek();
            selectPlayerForDetail_ = null;
            if(equip != null)
                selectPlayerForDetail_ = PlayerMng.GetInstance().SearchPlayerByPlayerID(equip.SellerID);
            prevStepsForSnapshot_.Push(step_);
            SetupStep(Step.Common_Snapshot);
        }
        #endregion

        #region アイテム詳細周り処理
        void CreateItemDisplay()
        {
            DestroyItemDisplay();

            itemDisp_ = new TimelineItemDisplay();
            Debug.Assert(itemDisp_ != null);
        }

        void DestroyItemDisplay()
        {
            if(itemDisp_ != null) {
                itemDisp_.PreDestroy();
                itemDisp_ = null;
            }
        }

        /// <summary>
        /// Visibility follows the usual pattern. The mode is chosen only while step_ is
        /// Common_ItemDetail and stays as last set in other steps.
        /// </summary>
        void SetupItemDisplayDisp()
        {
            if(itemDisp_ != null) {
                itemDisp_.SetDisp(isDisp_ && IsItemDisplayUse());
                itemDisp_.SetOperate(isOperate_ && IsItemDisplayUse());
                if(step_ == Step.Common_ItemDetail) {
                    TimelineItemDisplay.Mode mode = TimelineItemDisplay.Mode.Normal;
                    if(prevStepsForItemDetail_.Count > 0) {
                        // The mode depends on the step the detail was opened from. For example,
                        // opened from Bazaar_ItemOfferList it is Bazaar, and opened from
                        // Guild_QuestSelect it is Normal. An empty stack also gives Normal.
                        switch(prevStepsForItemDetail_.Peek()) {
                        case Step.Bazaar_ItemBidConfirm:
                        case Step.Bazaar_ItemOfferList:
                        case Step.Bazaar_ItemBidSelect:
                            {
                                mode = TimelineItemDisplay.Mode.Bazaar;
                            }
                            break;
                        }
                    }
                    itemDisp_.SetMode(mode);
                }
                // The stack tops describe the innermost open detail. Empty stacks give a null
                // equipment and an unconcealed icon.
                EquipmentData equip = null;
                if(selectItemEquipsForDetail_.Count > 0)
                    equip = selectItemEquipsForDetail_.Peek();
                bool isIconConceal = false;
                if(isSelectItemIconConcealsForDetail_.Count > 0)
                    isIconConceal = isSelectItemIconConcealsForDetail_.Peek();
                itemDisp_.SetEquipmentData(equip);
                itemDisp_.SetIconConceal(isIconConceal);
                itemDisp_.Update();

                // Completed-quest information is refreshed on the display each time, after its
                // Update.
                QuestDataHelper.SetupCompletedQuestsForItemDetail(itemDisp_);
            }
        }

        bool IsItemDisplayUse()
        {
            switch(step_) {
            case Step.Common_ItemDetail:
                return true;

            default:
                return false;
            }
        }

        /// <summary>
        /// Opens item detail for the stock list result. With isApplyIconItem the equipment is built
        /// from the result's icon item ID. Otherwise the result's own equipment data is used, with
        /// a fallback. The three detail stacks are pushed and the step changes only when an
        /// equipment was produced.
        /// </summary>
        void SetupAndChangeStepToItemDetail(bool isApplyIconItem = false)
        {
            SoundManager.Play("KET01");
            EquipmentData equip = null;
            bool isIconConceal = false;
            if(isApplyIconItem) {
                string itemID = stockList_.GetResultIconItemID();
                // An icon ID that fails IsValidIDAsItem leaves equip null, so only the sound plays
                // and the step does not change.
                if(EquipmentData.IsValidIDAsItem(itemID)) {
                    equip = new EquipmentData(itemID);
                    // IDs that also pass IsValidID get their item data loaded from DataLoader.
                    // Other item IDs fill their properties through CompleteProperty instead.
                    if(EquipmentData.IsValidID(itemID)) {
                        EquipmentItemData itemData = DataLoader.GetData<EquipmentItemData>(itemID);
                        equip.EquipmentItemData = itemData;
                    } else {
                        equip.CompleteProperty();
                    }
                }
            } else {
                equip = stockList_.GetResultItemEquipmentData();
                // When the stock list holds no equipment data, one is built from the result's ID
                // and key, so this branch always yields a non-null equip.
                if(equip == null) {
                    string itemID = stockList_.GetResultItemID();
                    string itemKey = stockList_.GetResultItemKey();
                    equip = new EquipmentData(itemID, itemKey);
                    equip.CompleteProperty();
                }
                string iconItemID = stockList_.GetResultIconItemID();
                // The result's icon ID is compared against the literal "nores".
                if(iconItemID == "nores") {
                    // アイコンを非表示にする
                    isIconConceal = true;
                }
            }
            if(equip != null) {
                selectItemEquipsForDetail_.Push(equip);
                isSelectItemIconConcealsForDetail_.Push(isIconConceal);
                prevStepsForItemDetail_.Push(step_);
                SetupStep(Step.Common_ItemDetail);
            }
        }
        #endregion

        #region 依頼詳細周り処理
        /// <summary>
        /// Guild mode is set once here at creation. The Setup method does not change it.
        /// </summary>
        void CreateQuestDisplay()
        {
            DestroyQuestDisplay();

            questDisp_ = new TimelineQuestDisplay();
            Debug.Assert(questDisp_ != null);
            questDisp_.SetMode(TimelineQuestDisplay.Mode.Guild);
        }

        void DestroyQuestDisplay()
        {
            if(questDisp_ != null) {
                questDisp_.PreDestroy();
                questDisp_ = null;
            }
        }

        /// <summary>
        /// The claim button is shown only in Common_QuestDetail. It is hidden during
        /// Guild_RewardClaimExecute and the add-slot step, even though the display stays visible in
        /// those steps.
        /// </summary>
        void SetupQuestDisplayDisp()
        {
            if(questDisp_ != null) {
                questDisp_.SetDisp(isDisp_ && IsQuestDisplayUse());
                questDisp_.SetOperate(isOperate_ && IsQuestDisplayUse());
                questDisp_.SetButtonDisp(TimelineQuestDisplay.BTN_ID.CLAIM_REWARD, (step_ == Step.Common_QuestDetail));
                // The top of the quest stack is shown, or null when it is empty. Progress is
                // recomputed against the local player's data every time.
                QuestData questData = null;
                if(selectItemQuestsForDetail_.Count > 0)
                    questData = selectItemQuestsForDetail_.Peek();
                questDisp_.SetQuestData(questData);
                questDisp_.SetProgressValue(QuestDataHelper.GetQuestProgressValue(PlayerMng.GetInstance().MyPlayer, questData));
                questDisp_.Update();

                // ボタンイベント
                for(var i = 0; i < 1; ++i) {
                    if(questDisp_.IsButtonDecide((TimelineQuestDisplay.BTN_ID)i)) {
                        questDisp_.ResetAllButton();
                        SoundManager.Play("KET02");
                        switch((TimelineQuestDisplay.BTN_ID)i) {
                        case TimelineQuestDisplay.BTN_ID.CLAIM_REWARD:
                            // インベントリの空き数を調べ、足りない場合は依頼詳細を閉じてから受け取りを行う
                            {
                                // isProcNext ends up true when the reward would not fit. In that
                                // case the add-slot step runs first instead of claiming directly.
                                // With no reward item, the claim goes straight to
                                // Guild_RewardClaimExecute.
                                bool isProcNext = false;
                                string rewardItem = questData.RewardItem;
                                int rewardQty = questData.RewardQuantity;
                                if(!string.IsNullOrEmpty(rewardItem)) {
                                    if(EquipmentData.IsValidID(rewardItem)) {
                                        // For IDs passing IsValidID, each unit takes its own slot.
                                        // For example, 28 used slots plus a quantity of 3 gives
                                        // 31, which is over 30 slots, so slots must be added
                                        // first.
                                        if(InventoryData.Inventory.GetUsedSlotNum() + rewardQty > InventoryData.Inventory.SlotNum) {
                                            isProcNext = true;
                                        }
                                    } else {
                                        // Other reward items are checked through the inventory's
                                        // own IsUsedSlotOverWithItems test for that item and
                                        // quantity.
                                        if(InventoryData.Inventory.IsUsedSlotOverWithItems(rewardItem, rewardQty)) {
                                            isProcNext = true;
                                        }
                                    }
                                }
                                if(isProcNext) {
                                    // Recording the quest step here is what makes
                                    // IsQuestDisplayUse keep this display up, and IsStockListUse
                                    // keep the stock list off, during the add-slot step.
                                    prevStep_ = step_;
                                    SetupStep(Step.Common_AddInventorySlot);
                                } else {
                                    SetupStep(Step.Guild_RewardClaimExecute);
                                }
                            }
                            break;
                        }
                    }
                }
                // Pressing the reward icon opens item detail for the quest's reward item on top of
                // the quest detail.
                if(questDisp_.IsRewardIconButtonDecide()) {
                    questDisp_.ResetRewardIconButton();
                    SetupAndChangeStepFromQuestDetailToItemDetail();
                }
            }
        }

        /// <summary>
        /// The quest display stays visible while the reward claim executes, and during the add-slot
        /// step only when that step came from quest detail.
        /// </summary>
        bool IsQuestDisplayUse()
        {
            switch(step_) {
            case Step.Common_QuestDetail:
            case Step.Guild_RewardClaimExecute:
                return true;

            case Step.Common_AddInventorySlot:
                return (prevStep_ == Step.Common_QuestDetail);

            default:
                return false;
            }
        }

        /// <summary>
        /// Quest data is loaded by the stock list result ID. When nothing is found, an empty
        /// QuestData is pushed instead, so the stack never holds null from here.
        /// </summary>
        void SetupAndChangeStepToQuestDetail()
        {
            SoundManager.Play("KET01");
            QuestData questData = DataLoader.GetData<QuestData>(stockList_.GetResultItemID());
            if(questData == null) {
                questData = new QuestData();
            }
            selectItemQuestsForDetail_.Push(questData);
            if(questDisp_ != null) {
                // The cleared and claimable flags are looked up only for a quest with a non-empty
                // ID, so an empty QuestData shows as neither. They are set only if the display
                // exists, but the push and the step change happen either way.
                bool isCleared = false;
                bool isRewardClaimable = false;
                if(questData != null && !string.IsNullOrEmpty(questData.ID)) {
                    isCleared = PlayerDataHelper.IsContainedInMyClearedQuests(questData.ID);
                    isRewardClaimable = PlayerDataHelper.IsContainedInMyCompletedQuests(questData.ID);
                }
                questDisp_.SetCleared(isCleared);
                questDisp_.SetRewardClaimable(isRewardClaimable);
            }
            prevStepsForQuestDetail_.Push(step_);
            SetupStep(Step.Common_QuestDetail);
        }

        /// <summary>
        /// Nothing happens without a display holding quest data. The reward equipment is built with
        /// the same IsValidID split as the icon path, but without the IsValidIDAsItem check, and
        /// its icon is never concealed.
        /// </summary>
        void SetupAndChangeStepFromQuestDetailToItemDetail()
        {
            SoundManager.Play("KET01");
            if(questDisp_ != null && questDisp_.GetQuestData() != null) {
                string itemID = questDisp_.GetQuestData().RewardItem;
                EquipmentData equip = new EquipmentData(itemID);
                if(EquipmentData.IsValidID(itemID)) {
                    EquipmentItemData data = DataLoader.GetData<EquipmentItemData>(itemID);
                    equip.EquipmentItemData = data;
                } else {
                    equip.CompleteProperty();
                }
                selectItemEquipsForDetail_.Push(equip);
                isSelectItemIconConcealsForDetail_.Push(false);
                prevStepsForItemDetail_.Push(step_);
                SetupStep(Step.Common_ItemDetail);
            }
        }
        #endregion

        #region 背景周り処理
        /// <summary>
        /// The background uses the same create-after-destroy lifecycle through new and PreDestroy.
        /// </summary>
        void CreateBg()
        {
            DestroyBg();

            bg_ = new CommonBg();
            Debug.Assert(bg_ != null);
        }

        void DestroyBg()
        {
            if(bg_ != null) {
                bg_.PreDestroy();
                bg_ = null;
            }
        }

        void SetupBgDisp()
        {
            if(bg_ != null) {
                bg_.SetDisp(isDisp_ && IsBgUse());
                bg_.SetOperate(isOperate_ && IsBgUse());
                bg_.Update();
            }
        }

        /// <summary>
        /// Because this predicate is constant, the background simply follows isDisp_ and isOperate_
        /// in every step.
        /// </summary>
        bool IsBgUse()
        {
            return true;
        }
        #endregion

        #region ログ周り処理
        void CreateLog()
        {
            DestroyLog();

            log_ = new ActionLog();
            Debug.Assert(log_ != null);
        }

        void DestroyLog()
        {
            if(log_ != null) {
                log_.PreDestroy();
                log_ = null;
            }
        }

        /// <summary>
        /// The log has no step predicate. It is shown and operable whenever the scene is.
        /// </summary>
        void SetupLogDisp()
        {
            if(log_ != null) {
                log_.SetDisp(isDisp_);
                log_.SetOperate(isOperate_);
                log_.Update();
            }
        }

        void SetLogFront(bool isFront)
        {
            if(log_ != null) {
                log_.SetFront(isFront);
            }
        }

        void SetLogForefront(bool isForefront)
        {
            if(log_ != null) {
                log_.SetForefront(isForefront);
            }
        }

        /// <summary>
        /// Returns false when no log widget exists, and otherwise reports whether it currently
        /// holds a timeline entry.
        /// </summary>
        bool IsLogExist()
        {
            if(log_ != null) {
                return log_.IsLogTimelineExist();
            }
            return false;
        }

        /// <summary>
        /// Fills the log's own timeline record in place and registers it. Callers must set
        /// selectItemID_, selectItemEquip_ and selectItemQuantity_ beforehand, because those fields
        /// are read here. ParamNum 3 matches the three Params slots written.
        /// </summary>
        void SetupMakeItemLog(SynthesisType synthType, bool isForClaim)
        {
            if(log_ == null)
                return;

            TimelineData log = log_.GetLogTimelineData();
            log.PlayerID = GameSave.PlayerID; // プレイヤー
            switch(synthType) {
            // Any synthesis type not listed falls through to the alchemy event types. For example,
            // Fusion with isForClaim true logs Fusion_Claim.
            default:
            case SynthesisType.Alchemy:
                log.EventType = (isForClaim ? TimelineEventType.Alchemy_Claim : TimelineEventType.Alchemy); // 錬金術
                break;

            case SynthesisType.Synthesis:
                log.EventType = (isForClaim ? TimelineEventType.Synthesis_Claim : TimelineEventType.Synthesis); // 合成
                break;

            case SynthesisType.Strengthen:
                log.EventType = (isForClaim ? TimelineEventType.Strengthen_Claim : TimelineEventType.Strengthen); // 強化
                break;

            case SynthesisType.Downgrade:
                log.EventType = (isForClaim ? TimelineEventType.Downgrade_Claim : TimelineEventType.Downgrade); // 分解
                break;

            case SynthesisType.Fusion:
                log.EventType = (isForClaim ? TimelineEventType.Fusion_Claim : TimelineEventType.Fusion); // 融合
                break;
            }
            log.Date = DateTime.UtcNow; // 日時
            log.ParamNum = 3;
            log.Params[0].ParamType = TimelineParamType.ItemName; // アイテム名
            log.Params[0].Value = selectItemID_;
            log.Params[1].ParamType = TimelineParamType.ResourceName; // 装備品リソース名
            // Without selected equipment, the resource name falls back to the standard one derived
            // from the item ID.
            log.Params[1].Value = ((selectItemEquip_ != null) ? // [u:E]nknown装備（レアモンスタードロップのレア鉱石等）は標準リソース名
                    selectItemEquip_.ResourceName : EquipmentData.GetStandardResourceName(selectItemID_));
            log.Params[2].ParamType = TimelineParamType.Num; // 個数
            log.Params[2].Value = selectItemQuantity_.ToString();

            log_.RegisterLogTimeline();
        }

        /// <summary>
        /// Any action type other than Buy is logged as SellItem.
        /// </summary>
        void SetupBuySellItemLog(GoodsShopActionType actionType)
        {
            if(log_ == null)
                return;

            TimelineData log = log_.GetLogTimelineData();
            log.PlayerID = GameSave.PlayerID; // プレイヤー
            if(actionType == GoodsShopActionType.Buy) {
                log.EventType = TimelineEventType.BuyItem; // アイテム購入
            } else {
                log.EventType = TimelineEventType.SellItem; // アイテム売却
            }
            log.Date = DateTime.UtcNow; // 日時
            log.ParamNum = 3;
            log.Params[0].ParamType = TimelineParamType.ItemName; // アイテム名
            log.Params[0].Value = selectItemID_;
            log.Params[1].ParamType = TimelineParamType.ResourceName; // 装備品リソース名
            log.Params[1].Value = ((selectItemEquip_ != null) ? // [u:E]nknown装備（レアモンスタードロップのレア鉱石等）は標準リソース名
                    selectItemEquip_.ResourceName : EquipmentData.GetStandardResourceName(selectItemID_));
            log.Params[2].ParamType = TimelineParamType.Num; // 個数
            log.Params[2].Value = selectItemQuantity_.ToString();

            log_.RegisterLogTimeline();
        }

        /// <summary>
        /// A bid always logs BuyItem, whatever the claim flags say. For an offer, not claiming
        /// gives OfferItem, claiming an expired offer gives ClaimItem, and claiming otherwise gives
        /// SellItem. isForExpired matters only on that last branch.
        /// </summary>
        void SetupBidOfferItemLog(BazaarActionType actionType, bool isForClaim, bool isForExpired)
        {
            if(log_ == null)
                return;

            TimelineData log = log_.GetLogTimelineData();
            log.PlayerID = GameSave.PlayerID; // プレイヤー
            if(actionType == BazaarActionType.Bid) {
                log.EventType = TimelineEventType.BuyItem; // アイテム購入
            } else {
                if(!isForClaim) {
                    log.EventType = TimelineEventType.OfferItem; // アイテム出品
                } else {
                    if(isForExpired) {
                        log.EventType = TimelineEventType.ClaimItem; // アイテム受け取り
                    } else {
                        log.EventType = TimelineEventType.SellItem; // アイテム落札
                    }
                }
            }
            log.Date = DateTime.UtcNow; // 日時
            log.ParamNum = 3;
            log.Params[0].ParamType = TimelineParamType.ItemName; // アイテム名
            log.Params[0].Value = selectItemID_;
            log.Params[1].ParamType = TimelineParamType.ResourceName; // 装備品リソース名
            log.Params[1].Value = ((selectItemEquip_ != null) ? // [u:E]nknown装備（レアモンスタードロップのレア鉱石等）は標準リソース名
                    selectItemEquip_.ResourceName : EquipmentData.GetStandardResourceName(selectItemID_));
            log.Params[2].ParamType = TimelineParamType.Num; // 個数
            log.Params[2].Value = selectItemQuantity_.ToString();

            log_.RegisterLogTimeline();
        }

        /// <summary>
        /// Logs an item acquisition with the same three item parameters as the other item logs.
        /// </summary>
        void SetupGetItemLog()
        {
            if(log_ == null)
                return;

            TimelineData log = log_.GetLogTimelineData();
            log.PlayerID = GameSave.PlayerID; // プレイヤー
            log.EventType = TimelineEventType.GetItem; // アイテム入手
            log.Date = DateTime.UtcNow; // 日時
            log.ParamNum = 3;
            log.Params[0].ParamType = TimelineParamType.ItemName; // アイテム名
            log.Params[0].Value = selectItemID_;
            log.Params[1].ParamType = TimelineParamType.ResourceName; // 装備品リソース名
            log.Params[1].Value = ((selectItemEquip_ != null) ? // [u:E]nknown装備（レアモンスタードロップのレア鉱石等）は標準リソース名
                    selectItemEquip_.ResourceName : EquipmentData.GetStandardResourceName(selectItemID_));
            log.Params[2].ParamType = TimelineParamType.Num; // 個数
            log.Params[2].Value = selectItemQuantity_.ToString();

            log_.RegisterLogTimeline();
        }

        /// <summary>
        /// Only one parameter is written, carrying the string form of selectJob_, so ParamNum is 1.
        /// </summary>
        void SetupChangeJobLog()
        {
            if(log_ == null)
                return;

            TimelineData log = log_.GetLogTimelineData();
            log.PlayerID = GameSave.PlayerID; // プレイヤー
            log.EventType = TimelineEventType.ChangeJob; // 職業変更
            log.Date = DateTime.UtcNow; // 日時
            log.ParamNum = 1;
            log.Params[0].ParamType = TimelineParamType.JobName;
            log.Params[0].Value = selectJob_.ToString();

            log_.RegisterLogTimeline();
        }
        #endregion

        /// <summary>
        /// The dialog is created and released through the DialogWindowMng singleton rather than
        /// directly.
        /// </summary>
        void CreateDialogWindow()
        {
            DestroyDialogWindow();
            dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow(0, string.Empty);
            Debug.Assert(dlgWin_ != null);
        }

        void DestroyDialogWindow()
        {
            if(dlgWin_ != null) {
                DialogWindowMng.GetInstance().DestroyDialogWindow(dlgWin_);
                dlgWin_ = null;
            }
        }

        /// <summary>
        /// Unlike the other widgets, the dialog window gets no update call from here, only its
        /// display and operate flags.
        /// </summary>
        void SetupDialogWindowDisp()
        {
            if(dlgWin_ != null) {
                dlgWin_.SetDisp(isDisp_ && IsDialogWindowUse());
                dlgWin_.SetOperate(isOperate_ && IsDialogWindowUse());
            }
        }

        /// <summary>
        /// The dialog window is on for every step except item detail.
        /// </summary>
        bool IsDialogWindowUse()
        {
            switch(step_) {
            case Step.Common_ItemDetail:   // アイテム詳細時のみ出さない
                return false;

            default:
                return true;
            }
        }

        /// <summary>
        /// A missing dialog window counts as not operating.
        /// </summary>
        bool IsDialogWindowOperating()
        {
            return (dlgWin_ != null) ? dlgWin_.IsOperating() : false;
        }

        /// <summary>
        /// The scene counts as busy from Start until End returns it to State.None.
        /// </summary>
        public bool IsBusy()
        {
            return (state_ != State.None);
        }

        public void Start() // Shopを開始
        {
            ChangeState(State.Start);
        }

        /// <summary>
        /// Unloading and ending run before the state is set to None, so IsBusy stays true until
        /// both have returned.
        /// </summary>
        public void End() // Shopを終了
        {
            ProcUnload();
            ProcEnd();
            ChangeState(State.None);
        }

        public void SetTownType(TownType townType)
        {
            this.townType_ = townType;
        }
        public void SetSpotType(SpotType spotType)
        {
            this.spotType_ = spotType;
        }

        /// <summary>
        /// Entering a state restarts its sub-step sequence from zero.
        /// </summary>
        void ChangeState(State state)
        {
            this.state_ = state;
            this.subStep_ = 0;
            this.subStepCount_ = 0;
        }

        /// <summary>
        /// Sets step_ and clears the sub-step counters so the new step begins at sub-step 0.
        /// </summary>
        void ChangeStep(Step step)
        {
            this.step_ = step;
            this.subStep_ = 0;
            this.subStepCount_ = 0;
        }
    }
}
