/*
 * Drives the shop screen as a two-level state machine: step_ picks the current screen and subStep_
 * sequences the work inside it. Screens cover crafting, the goods shop, the bazaar, the bank, the
 * guild, the church and shared slot or time purchases. Each call polls the menu, stock list,
 * sub-menu, dialog and keyboard widgets, copies the picked row into the shared select* fields, and
 * moves on with SetupStep or ChangeSubStep. Server work uses blocking NetRequests whose callbacks
 * update InventoryData, PlayerData or BazaarData and then advance the sub-step, while the switch
 * waits in a do-nothing case. The Common_* flows return to the step saved in prevStep_.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
    public partial class ShopScene
    {
        /// <summary>
        /// Runs once per call, and only the case matching step_ executes. Cases that talk to the
        /// server use subStep_ as a small program counter. Sub-step 0 builds and sends a request,
        /// and a wait sub-step does nothing until the request's callback calls ChangeSubStep or
        /// SetupStep. Later sub-steps play the fade and log sequence. State picked on one screen
        /// reaches later screens only through the select* fields, so a step entered directly must
        /// find those fields already filled.
        /// </summary>
        private void ProcMain()
        {
            switch (step_) {
            // The top menu's five buttons mean different things per spot. The goods shop uses them
            // for buy and sell, the alchemist and blacksmith for one synthesis slot each, and the
            // bazaar for bid and offer. Spot types not handled in the inner switch ignore the
            // press after the sound plays.
            case Step.TopMenu:
                switch (spotType_) {
                case SpotType.Alchemist:
                case SpotType.Blacksmith:
                    // This runs on every call while the top menu is shown, not only on entry. The
                    // slot buttons are therefore rebuilt from townType_ and spotType_ each tick,
                    // and the GetButtonSynthesis* calls below read what this set up.
                    menu_.SetupShopInfo(townType_, spotType_);
                    break;
                default:
                    break;
                }
                for (int i = 0; i < 5; ++i) {
                    // The loop index is cast to ShopMenu.BTN_ID, so indexes 0 to 4 must line up
                    // with the first five values of that enum. The loop does not break after a
                    // decided button, so it keeps testing the remaining indexes in the same call.
                    if (menu_.IsButtonDecide((ShopMenu.BTN_ID)i)) {
                        menu_.ResetAllButton();
                        SoundManager.Play("KET02");
                        switch (spotType_) {
                        case SpotType.GoodsShop:
                            // Buy goes through GoodsShop_Prepare so that shop data is loaded
                            // before the buy list opens. Sell jumps straight to the sell list with
                            // a cleared scroll position and no shop-data fetch. Indexes other than
                            // 0 and 1 do nothing for this spot.
                            if (i == 0) { // Buy
                                selectGoodsShopActionType_ = GoodsShopActionType.Buy;
                                SetupStep(Step.GoodsShop_Prepare);
                            } else if (i == 1) { // Sell
                                selectGoodsShopActionType_ = GoodsShopActionType.Sell;
                                scrollInfo_.Clear();
                                SetupStep(Step.GoodsShop_ItemSellSelect);
                            }
                            break;
                        case SpotType.Alchemist:
                        case SpotType.Blacksmith:
                            // Each crafting button carries three things: its synthesis type, the
                            // slot index within that type and the slot's current state.
                            // GetSynthesisProcess returns the stored entry for that shop, type and
                            // slot. A non-null entry means the slot already holds a job. In that
                            // case the selection is rebuilt from the entry and the flow goes to
                            // the progress screens instead of starting a new craft.
                            selectSynthType_ = menu_.GetButtonSynthesisType((ShopMenu.BTN_ID)i);
                            selectSlotIndex_ = menu_.GetButtonSynthesisSlotIndex((ShopMenu.BTN_ID)i);
                            SynthesisState state = menu_.GetButtonSynthesisState((ShopMenu.BTN_ID)i);
                            var slotDic = InventoryData.Inventory.GetSynthesisProcess(shopID_, selectSynthType_, selectSlotIndex_);
                            if (slotDic != null) {
                                // All six selection fields are cleared before the entry is read. A
                                // branch below that parses nothing, such as a Fusion entry with
                                // fewer than three equipment records, therefore leaves them null
                                // instead of carrying over an earlier item.
                                selectItemID_ = null;
                                selectItemID2_ = null;
                                selectItemKey_ = null;
                                selectItemKey2_ = null;
                                selectItemEquip_ = null;
                                selectItemEquip2_ = null;
                                // To get resultID by Agent (client does not know it until it is completed)
                                if (slotDic.ContainsKey("resultID") && slotDic["resultID"] != null) {
                                    // resultID is read first and survives only when no equipment
                                    // record overwrites selectItemID_ below. For equipment
                                    // results, the ID from the parsed record wins.
                                    selectItemID_ = (string)slotDic["resultID"];
                                }
                                // To get equipment
                                if (slotDic.ContainsKey("equipment") && slotDic["equipment"] != null) {
                                    var equipList = slotDic["equipment"] as List<object>;
                                    // Fusion entries list their equipment as input one, input two
                                    // and result at indexes 0, 1 and 2, and the list is used only
                                    // when it has at least three records. A Processed slot loads
                                    // the result from index 2 and leaves the second-item fields
                                    // null. Any other state loads both inputs into the first and
                                    // second selection fields.
                                    if (selectSynthType_ == SynthesisType.Fusion) {
                                        if (equipList.Count >= 3) {
                                            if (state == SynthesisState.Processed) {
                                                // Index 2 contains the result
                                                var equip = equipList[2] as Dictionary<string, object>;
                                                selectItemEquip_ = EquipmentData.ParseEquipment(equip);
                                                selectItemID_ = selectItemEquip_.EquipmentID;
                                                selectItemKey_ = selectItemEquip_.EquipmentKey;
                                            } else {
                                                var equip = equipList[0] as Dictionary<string, object>;
                                                selectItemEquip_ = EquipmentData.ParseEquipment(equip);
                                                selectItemID_ = selectItemEquip_.EquipmentID;
                                                selectItemKey_ = selectItemEquip_.EquipmentKey;
                                                equip = equipList[1] as Dictionary<string, object>;
                                                selectItemEquip2_ = EquipmentData.ParseEquipment(equip);
                                                selectItemID2_ = selectItemEquip2_.EquipmentID;
                                                selectItemKey2_ = selectItemEquip2_.EquipmentKey;
                                            }
                                        }
                                    } else {
                                        // Non-Fusion types use only the first equipment record. An
                                        // empty list leaves the fields as cleared above or as set
                                        // from resultID.
                                        if (equipList.Count >= 1) {
                                            var equip = equipList[0] as Dictionary<string, object>;
                                            selectItemEquip_ = EquipmentData.ParseEquipment(equip);
                                            selectItemID_ = selectItemEquip_.EquipmentID;
                                            selectItemKey_ = selectItemEquip_.EquipmentKey;
                                        }
                                    }
                                }
                                // Quantity falls back to 1 when the entry has no quantity key or
                                // holds null there. Convert.ToInt32 accepts both boxed numbers and
                                // numeric strings, so either form in the stored entry works.
                                int quantity = 1;
                                if (slotDic.ContainsKey("quantity") && slotDic["quantity"] != null) {
                                    quantity = Convert.ToInt32(slotDic["quantity"]);
                                }
                                selectItemQuantity_ = quantity;
                                // Only Processing and Processed lead to another step. For any
                                // other state the selection fields are filled, but the step stays
                                // at TopMenu.
                                if (state == SynthesisState.Processing) {
                                    SetupStep(Step.Make_Processing);
                                } else if (state == SynthesisState.Processed) {
                                    SetupStep(Step.Make_Processed);
                                }
                            } else if (selectSynthType_ == SynthesisType.Alchemy || selectSynthType_ == SynthesisType.Synthesis) {
                                // Reached when the slot holds no stored job, and the next step
                                // depends on the type. Alchemy and Synthesis need the shop's
                                // recipe data, so they go through Make_Prepare. Strengthen and
                                // Downgrade open the list of owned items straight away. Fusion
                                // starts at its two-input recipe screen.
                                SetupStep(Step.Make_Prepare);
                            } else if (selectSynthType_ == SynthesisType.Strengthen) {
                                scrollInfo_.Clear();
                                SetupStep(Step.Make_ItemSelect);
                            } else if (selectSynthType_ == SynthesisType.Downgrade) {
                                scrollInfo_.Clear();
                                SetupStep(Step.Make_ItemSelect);
                            } else if (selectSynthType_ == SynthesisType.Fusion) {
                                // Fusion resets every selection field, including the cached
                                // preview result. The recipe screen then opens with both input
                                // slots empty, and the preview button has to request a fresh
                                // preview.
                                selectItemID_ = null;
                                selectItemID2_ = null;
                                selectItemKey_ = null;
                                selectItemKey2_ = null;
                                selectItemEquip_ = null;
                                selectItemEquip2_ = null;
                                selectItemEquipForSynthResult_ = null;
                                selectItemQuantity_ = 1;
                                scrollInfo_.Clear();
                                SetupStep(Step.Synthesis_ItemRecipe);
                            }
                            break;
                        case SpotType.Bazaar:
                            // Bid resets the bazaar sort settings before the three-category fetch
                            // in Bazaar_ItemBidPrepare. Offer keeps them and goes on to load the
                            // player's own listings.
                            if (i == 0) { // bid
                                selectBazaarActionType_ = BazaarActionType.Bid;
                                BazaarData.Bazaar.SortSetting.ResetAll();
                                SetupStep(Step.Bazaar_ItemBidPrepare);
                            } else if (i == 1) { // offer
                                selectBazaarActionType_ = BazaarActionType.Offer;
                                SetupStep(Step.Bazaar_ItemOfferPrepare);
                            }
                            break;
                        default:
                            break;
                        }
                    }
                }
                break;

            // Loads shop data once. Sub-step 0 skips straight to 2 when ShopData already holds
            // valid data for shopID_. Otherwise it sends GetShop with no callback and opens the
            // network dialog. Sub-step 1 polls ValidDataExists on each call and closes the dialog
            // once the data appears, so the request's result is noticed only through that shared
            // cache.
            case Step.Make_Prepare:
                switch (subStep_) {
                case 0:
                    if (ShopData.ValidDataExists(shopID_)) {
                        ChangeSubStep(2);
                    } else {
                        NetServiceLocator.GetService().SendRequest(NetRequestFactory.BuildGetShopRequest(shopID_));
                        StartNetDialog();
                        ChangeSubStep(1);
                    }
                    break;
                case 1:
                    if (ShopData.ValidDataExists(shopID_)) {
                        dlgWin_.CancelDialog();
                        ChangeSubStep(2);
                    }
                    break;
                case 2:
                    // The stock list enters item-select mode for this town and spot with a
                    // quantity of 1 and no preset item, key, equipment or extra arguments. The
                    // select step then opens at the top of the list.
                    stockList_.SetupMode(ShopStockList.Mode.Make_ItemSelect, townType_, spotType_,
                        null, null, null, null, null, null, 1, 0);
                    scrollInfo_.Clear();
                    SetupStep(Step.Make_ItemSelect);
                    break;
                default:
                    break;
                }
                break;

            // The list scroll position is saved before it is cleared, so the recipe and confirm
            // screens can restore it when the player backs out. Alchemy and Strengthen ask for a
            // quantity next. Downgrade fixes the quantity at 1 and shows a confirm dialog. Every
            // other type, which from the top menu means Synthesis, fixes it at 1 and shows the
            // recipe.
            case Step.Make_ItemSelect:
                if (stockList_.IsDecide()) {
                    SoundManager.Play("KET01");
                    selectItemID_ = stockList_.GetResultItemID();
                    selectItemKey_ = stockList_.GetResultItemKey();
                    selectItemEquip_ = stockList_.GetResultItemEquipmentData();
                    selectScrollPos_ = scrollInfo_.GetScrollPos();
                    scrollInfo_.Clear();
                    if (selectSynthType_ == SynthesisType.Alchemy) {
                        SetupStep(Step.Make_ItemQuantity);
                    } else if (selectSynthType_ == SynthesisType.Strengthen) {
                        SetupStep(Step.Make_ItemQuantity);
                    } else if (selectSynthType_ == SynthesisType.Downgrade) {
                        selectItemQuantity_ = 1;
                        SetupStep(Step.Make_ItemConfirm);
                    } else {
                        selectItemQuantity_ = 1;
                        SetupStep(Step.Make_ItemRecipe);
                    }
                } else if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    SetupAndChangeStepToItemDetail();
                }
                break;

            // The chosen quantity is kept together with this list's own scroll position.
            // quantityScrollPos_ is separate from selectScrollPos_, so backing out of the recipe
            // returns to the same spot in the quantity list.
            case Step.Make_ItemQuantity:
                if (stockList_.IsDecide()) {
                    SoundManager.Play("KET01");
                    selectItemQuantity_ = stockList_.GetResultItemQuantity();
                    quantityScrollPos_ = scrollInfo_.GetScrollPos();
                    scrollInfo_.Clear();
                    SetupStep(Step.Make_ItemRecipe);
                } else if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    SetupAndChangeStepToItemDetail();
                }
                break;

            // A finished dialog counts as acceptance only when it is a YesNo dialog answered with
            // Decide. Any other end, including a different dialog type, is treated as going back.
            // The back path returns to the screen that led here, with its saved scroll position:
            // the quantity screen for Alchemy and Strengthen, the item list for the rest.
            case Step.Make_ItemRecipe:
                if (dlgWin_.IsDialogEnd()) {
                    if (dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo && dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
                        SetupStep(Step.Make_ItemMakeExecute);
                    } else {
                        if (selectSynthType_ == SynthesisType.Alchemy) {
                            scrollInfo_.Clear();
                            scrollInfo_.SetScrollPos(quantityScrollPos_);
                            SetupStep(Step.Make_ItemQuantity);
                        } else if (selectSynthType_ == SynthesisType.Strengthen) {
                            scrollInfo_.Clear();
                            scrollInfo_.SetScrollPos(quantityScrollPos_);
                            SetupStep(Step.Make_ItemQuantity);
                        } else {
                            scrollInfo_.Clear();
                            scrollInfo_.SetScrollPos(selectScrollPos_);
                            SetupStep(Step.Make_ItemSelect);
                        }
                    }
                } else if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    SetupAndChangeStepToItemDetail();
                }
                break;

            // This is Downgrade's confirmation. It has no quantity or recipe screen, so cancelling
            // returns to the item list at selectScrollPos_.
            case Step.Make_ItemConfirm:
                if (dlgWin_.IsDialogEnd()) {
                    if (dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo && dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
                        SetupStep(Step.Make_ItemMakeExecute);
                    } else {
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos(selectScrollPos_);
                        SetupStep(Step.Make_ItemSelect);
                    }
                } else if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    SetupAndChangeStepToItemDetail();
                }
                break;

            // Sends the synthesis request and then plays the result sequence. Sub-step 1 only
            // waits for the callback to move on to 10. Sub-steps 10 to 13 fade, show the log until
            // it is gone, fade back and return to TopMenu. With no valid player ID the request is
            // skipped, but the fade and log still play.
            case Step.Make_ItemMakeExecute:
                switch (subStep_) {
                case 0:
                    if (GameSave.IsPlayerIDValid()) {
                        NetRequest req;
                        // Fusion sends empty strings in the single-item ID and key parameters and
                        // passes its two equipment IDs and keys in the later parameters, with
                        // selectItemQuantity_ as the count. Other types send one item ID and key,
                        // empty second-item parameters and the chosen quantity. Null keys are
                        // replaced by empty strings, so an item with no key is sent with an empty
                        // key.
                        if (selectSynthType_ == SynthesisType.Fusion) {
                            var param1 = selectItemID_;
                            var param2 = selectItemID2_;
                            req = NetRequestFactory.BuildSynthesizeItemsRequest(GameSave.PlayerID, shopID_,
                                ShopDataHelper.GetSlotID(shopID_, selectSynthType_, selectSlotIndex_), selectSynthType_, string.Empty, string.Empty, param1, param2,
                                selectItemKey_ != null ? selectItemKey_ : string.Empty,
                                selectItemKey2_ != null ? selectItemKey2_ : string.Empty,
                                selectItemQuantity_);
                        } else {
                            var param1 = selectItemQuantity_;
                            req = NetRequestFactory.BuildSynthesizeItemsRequest(GameSave.PlayerID, shopID_, 
                                ShopDataHelper.GetSlotID(shopID_, selectSynthType_, selectSlotIndex_), selectSynthType_, selectItemID_, 
                                selectItemKey_ != null ? selectItemKey_ : string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, param1);
                        }
                        req.Block = true;
                        // The callback runs when the response arrives, after this case has already
                        // moved to sub-step 1. Sub-step 1 does nothing by itself, so this callback
                        // is what moves the step forward.
                        req.Callback += (response) => {
                            // Gold is replaced with the server's figure instead of being adjusted
                            // locally.
                            if (response.ContainsKey("gold") && response["gold"] != null) {
                                InventoryData.Inventory.Gold = Convert.ToInt32(response["gold"].ToString());
                            }
                            // response["result"] is synthesis result slot entry.
                            if (response.ContainsKey("result") && response["result"] != null) {
                                // The returned slot entry is stored under the slot ID, so
                                // GetSynthesisProcess and the top menu can see the new job. Its
                                // endTime and resultID are read by direct indexing and used to
                                // schedule a completion notification for the current town. The
                                // current sequence must be a TownSeqObj for the cast to succeed.
                                InventoryData.Inventory.SynthesisResults.Add(ShopDataHelper.GetSlotID(shopID_, selectSynthType_, selectSlotIndex_),
                                    response["result"] as Dictionary<string, object>);
                                string townID = ((TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence()).GetTownScene().GetTownID();
                                DateTime timelineDateTime = TimelineDataHelper.GetDateTimeByNetString((response["result"] as Dictionary<string, object>)["endTime"].ToString());
                                NotificationServiceLocator.GetService().SynthesisComplete(townID, selectSynthType_, (response["result"] as Dictionary<string, object>)["resultID"].ToString(), timelineDateTime);
                            }
                            // Materials are deducted locally to match the craft. Recipe items come
                            // from stockList_.GetItemRecipeItems, scaled by selectItemQuantity_
                            // for Alchemy and Strengthen and by 1 for Synthesis. Strengthen and
                            // Downgrade also remove the chosen equipment. Fusion removes its
                            // recipe items, taken from subMenu_, plus both input equipments.
                            // addItemsDic is the set passed to RemoveItems.
                            if (selectSynthType_ == SynthesisType.Alchemy) {
                                var addItemsDic = stockList_.GetItemRecipeItems(selectItemID_, null, null, selectItemQuantity_, selectSynthType_);
                                InventoryData.Inventory.RemoveItems(addItemsDic);
                            } else if (selectSynthType_ == SynthesisType.Synthesis) {
                                var addItemsDic = stockList_.GetItemRecipeItems(selectItemID_, null, null, 1, selectSynthType_);
                                InventoryData.Inventory.RemoveItems(addItemsDic);
                            } else if (selectSynthType_ == SynthesisType.Strengthen) {
                                var addItemsDic = stockList_.GetItemRecipeItems(selectItemID_, selectItemKey_, selectItemEquip_, selectItemQuantity_, selectSynthType_);
                                InventoryData.Inventory.RemoveItems(addItemsDic);
                                InventoryData.Inventory.RemoveEquipmentData(selectItemID_, selectItemKey_);
                            } else if (selectSynthType_ == SynthesisType.Downgrade) {
                                InventoryData.Inventory.RemoveEquipmentData(selectItemID_, selectItemKey_);
                            } else if (selectSynthType_ == SynthesisType.Fusion) {
                                var addItemsDic = subMenu_.GetSynthesizeRecipeItems(selectItemID_, selectItemKey_, selectItemID2_, selectItemKey2_);
                                InventoryData.Inventory.RemoveItems(addItemsDic);
                                InventoryData.Inventory.RemoveEquipmentData(selectItemID_, selectItemKey_);
                                InventoryData.Inventory.RemoveEquipmentData(selectItemID2_, selectItemKey2_);
                            }
                            // After the local edits, the town's inventory list is rebuilt and the
                            // fade and log sequence starts.
                            TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                            townSeqObj.SetupInventoryList();
                            ChangeSubStep(10);
                        };
                        NetServiceLocator.GetService().SendRequest(req);
                        ChangeSubStep(1);
                    } else {
                        ChangeSubStep(10);
                    }
                    break;
                case 1:
                    // wait
                    break;
                // Sub-steps 10 to 13 are the closing sequence, repeated with different logs in
                // other steps. It starts a fade and waits for it, shows the log in front and waits
                // until the log is gone, then fades back and waits again. SetupMakeItemLog gets
                // false here and true in the claim flow.
                case 10:
                    FadeMng.GetInstance().StartFade(-0.5f, 32);
                    ChangeSubStep(11);
                    break;
                case 11:
                    if (! FadeMng.GetInstance().IsFading()) {
                        SetupMakeItemLog(selectSynthType_, false);
                        SetLogFront(true);
                        ChangeSubStep(12);
                    }
                    break;
                case 12:
                    if (! IsLogExist()) {
                        SetLogFront(false);
                        FadeMng.GetInstance().StartFade(0.0f, 16);
                        ChangeSubStep(13);
                    }
                    break;
                case 13:
                    if (! FadeMng.GetInstance().IsFading()) {
                        SetupStep(Step.TopMenu);
                    }
                    break;
                default:
                    break;
                }
                break;

            // Collects a finished job. The first callback applies events, completed quests and
            // synthesis counters, then chains a GetInventory request and parks in sub-step 2 until
            // that one answers. An error from either request goes straight to TopMenu without the
            // log. With no valid player ID, sub-step 0 does nothing and the check repeats on the
            // next call.
            case Step.Make_ItemClaimExecute:
                switch (subStep_) {
                case 0:
                    if (GameSave.IsPlayerIDValid()) {
                        var itemSlotID = ShopDataHelper.GetSlotID(shopID_, selectSynthType_, selectSlotIndex_);
                        var req = NetRequestFactory.BuildGetSynthesisResultRequest(GameSave.PlayerID, shopID_, itemSlotID);
                        req.Block = true;
                        req.Callback += (response) => {
                            if (response.ContainsKey("event") && response["event"] != null) {
                                TimelineDataHelper.AddTimelineToReceiveTimelines(response["event"] as System.Collections.IDictionary, true);
                            }
                            if (response.ContainsKey("completedQuests") && response["completedQuests"] != null) {
                                // Add completedQuests
                                PlayerDataHelper.ParseCompletedQuestsToMyPlayer(response["completedQuests"] as System.Collections.IList);
                            }
                            PlayerData myPlayerData = PlayerMng.GetInstance().MyPlayer;
                            // Overwrite synthesis counters
                            if (myPlayerData != null && response.ContainsKey("synthesisCount") && response["synthesisCount"] != null) {
                                myPlayerData.SynthesisCount.Clear();
                                var dic = response["synthesisCount"] as IDictionary<string, object>;
                                foreach (var entry in dic) {
                                    myPlayerData.SynthesisCount.Add((SynthesisType)(int)Enum.Parse(typeof(SynthesisType), entry.Key), int.Parse(entry.Value.ToString()));
                                }
                            }
                            // Get inventory
                            var req2 = NetRequestFactory.BuildGetInventoryRequest(GameSave.PlayerID);
                            req2.Block = true;
                            // The GetInventory response is not read in this callback. It only
                            // rebuilds the town's inventory list and moves on to the log.
                            req2.Callback += (invResponse) => {
                                TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                                townSeqObj.SetupInventoryList();
                                ChangeSubStep(10);
                            };
                            req2.ErrorCallback += (invResponse) => {
                                SetupStep(Step.TopMenu);
                            };
                            NetServiceLocator.GetService().SendRequest(req2);
                            ChangeSubStep(2);
                        };
                        req.ErrorCallback += (response) => {
                            // Go back to top menu.
                            SetupStep(Step.TopMenu);
                        };
                        NetServiceLocator.GetService().SendRequest(req);
                        ChangeSubStep(1);
                    }
                    break;
                // Sub-step 1 waits for the claim response and sub-step 2 for the inventory
                // response. Only the callbacks advance them.
                case 1:
                case 2:
                    // wait
                    break;
                case 10:
                    FadeMng.GetInstance().StartFade(-0.5f, 32);
                    ChangeSubStep(11);
                    break;
                case 11:
                    if (! FadeMng.GetInstance().IsFading()) {
                        // Claiming plays its own sound and passes true to SetupMakeItemLog, where
                        // the start-of-craft flow passes false.
                        SoundManager.Play("SD_COLLECT01");
                        SetupMakeItemLog(selectSynthType_, true);
                        SetLogFront(true);
                        ChangeSubStep(12);
                    }
                    break;
                case 12:
                    if (! IsLogExist()) {
                        SetLogFront(false);
                        FadeMng.GetInstance().StartFade(0.0f, 16);
                        ChangeSubStep(13);
                    }
                    break;
                case 13:
                    if (! FadeMng.GetInstance().IsFading()) {
                        SetupStep(Step.TopMenu);
                    }
                    break;
                default:
                    break;
                }
                break;

            // Watches a running job, and item detail takes priority. Otherwise the slot state is
            // re-read from ShopDataHelper on each call. Once it reports Processed, the Fusion
            // result (equipment index 2) and the quantity are loaded from the stored entry before
            // moving to Make_Processed. Non-Fusion selections stay as the top menu set them.
            case Step.Make_Processing:
                if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    SetupAndChangeStepToItemDetail();
                } else if (ShopDataHelper.GetShopSlotSynthesisState(townType_, spotType_, selectSynthType_, selectSlotIndex_) == SynthesisState.Processed) {
                    var slotDic = InventoryData.Inventory.GetSynthesisProcess(shopID_, selectSynthType_, selectSlotIndex_);
                    if (slotDic != null) {
                        if (slotDic.ContainsKey("equipment") && slotDic["equipment"] != null) {
                            var equipList = slotDic["equipment"] as List<object>;
                            if (selectSynthType_ == SynthesisType.Fusion) {
                                if (equipList.Count >= 3) {
                                    // Index 2 contains the result
                                    var equip = equipList[2] as Dictionary<string, object>;
                                    selectItemEquip_ = EquipmentData.ParseEquipment(equip);
                                    selectItemID_ = selectItemEquip_.EquipmentID;
                                    selectItemKey_ = selectItemEquip_.EquipmentKey;
                                    selectItemID2_ = null;
                                    selectItemKey2_ = null;
                                    selectItemEquip2_ = null;
                                }
                            }
                        }
                        int quantity = 1;
                        if (slotDic.ContainsKey("quantity") && slotDic["quantity"] != null) {
                            quantity = Convert.ToInt32(slotDic["quantity"]);
                        }
                        selectItemQuantity_ = quantity;
                    }
                    SetupStep(Step.Make_Processed);
                } else {
                    // Sub-menu button 0 buys a shorter wait. prevStep_ is saved so that
                    // Common_ReduceTimeByButton returns to this screen on each of its exit paths.
                    // Button 1 is reset but has no action here.
                    for (int i = 0; i < 2; ++i) {
                        if (subMenu_.IsButtonDecide((ShopSubMenu.BTN_ID)i)) {
                            subMenu_.ResetAllButton();
                            if (i == 0) { // Reduce time 
                                SoundManager.Play("KET02");
                                prevStep_ = step_;
                                SetupStep(Step.Common_ReduceTimeByButton);
                            }
                            break;
                        }
                    }
                }
                break;

            case Step.Make_Processed:
                if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    SetupAndChangeStepToItemDetail();
                } else {
                    for (int i = 0; i < 2; ++i) {
                        if (subMenu_.IsButtonDecide((ShopSubMenu.BTN_ID)i)) {
                            subMenu_.ResetAllButton();
                            // Claim first checks that the result will fit, using the result ID
                            // from the stored slot entry. Equipment needs one free slot, which is
                            // tested with IsUsedSlotFull. Anything else is tested with
                            // IsUsedSlotOverWithItems for the stored quantity. If it will not fit,
                            // Common_AddInventorySlot runs with prevStep_ set to this step, so the
                            // player comes back here and can press Claim again after adding slots.
                            if (i == 0) { // Claim
                                SoundManager.Play("KET02");
                                bool isInventoryFull = false;
                                string synthItemID = null;
                                int synthItemQuantity = 1;
                                // To get resultID by Agent (client does not know it until it is completed)
                                var slotDic = InventoryData.Inventory.GetSynthesisProcess(shopID_, selectSynthType_, selectSlotIndex_);
                                if (slotDic != null) {
                                    if (slotDic.ContainsKey("resultID") && slotDic["resultID"] != null) {
                                        synthItemID = slotDic["resultID"].ToString();
                                    }
                                    if (slotDic.ContainsKey("quantity") && slotDic["quantity"] != null) {
                                        synthItemQuantity = Convert.ToInt32(slotDic["quantity"]);
                                    }
                                }
                                if (EquipmentData.IsValidID(synthItemID)) {
                                    if (InventoryData.Inventory.IsUsedSlotFull()) {
                                        isInventoryFull = true;
                                    }
                                } else {
                                    if (InventoryData.Inventory.IsUsedSlotOverWithItems(synthItemID, synthItemQuantity)) {
                                        isInventoryFull = true;
                                    }
                                }
                                if (isInventoryFull) {
                                    prevStep_ = step_;
                                    SetupStep(Step.Common_AddInventorySlot);
                                } else {
                                    SetupStep(Step.Make_ItemClaimExecute);
                                }
                            }
                            break;
                        }
                    }
                }
                break;

            // This is Fusion's recipe screen. Choosing a row picks which input slot to fill next:
            // index 0 means the first, and any other index means the second, so a result index of
            // 3 still gives 1. The icon opens detail only for rows that carry equipment data. The
            // sub-menu loop below runs on the same call whether or not the list was used.
            case Step.Synthesis_ItemRecipe:
                if (stockList_.IsDecide()) {
                    SoundManager.Play("KET01");
                    selectItemIndex_ = stockList_.GetResultItemIndex() == 0 ? 0 : 1;
                    scrollInfo_.Clear();
                    SetupStep(Step.Synthesis_ItemSelect);
                } else if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    if (stockList_.GetResultItemEquipmentData() != null) {
                        SetupAndChangeStepToItemDetail();
                    }
                }
                for (int i = 0; i < 2; ++i) {
                    if (subMenu_.IsButtonDecide((ShopSubMenu.BTN_ID)i)) {
                        subMenu_.ResetAllButton();
                        if (i == 0) { // Get preview result
                            SoundManager.Play("KET02");
                            // A preview already fetched for the current pair is reused.
                            // Synthesis_ItemSelect clears selectItemEquipForSynthResult_ whenever
                            // an input changes, which forces a new fetch after any change.
                            if (selectItemEquipForSynthResult_ != null) {
                                stockList_.SetupMode(ShopStockList.Mode.Synthesis_ItemPreview, townType_, spotType_,
                                        selectItemEquipForSynthResult_.EquipmentID, null, selectItemEquipForSynthResult_,
                                        null, null, null, 1, 0);
                                SetupStep(Step.Synthesis_ItemPreview);
                            } else {
                                SetupStep(Step.Synthesis_ItemPreviewPrepare);
                            }
                        }
                        break;
                    }
                }
                break;

            // Grayed-out rows are ignored: the decision is reset and the step stays. A valid pick
            // fills the input slot chosen on the recipe screen, clears the cached preview because
            // the pair changed, and returns to the recipe screen.
            case Step.Synthesis_ItemSelect:
                if (stockList_.IsDecide()) {
                    stockList_.ResetDecide();
                    if (! stockList_.IsResultItemGrayOut()) {
                        SoundManager.Play("KET01");
                        if (selectItemIndex_ == 0) {
                            selectItemID_ = stockList_.GetResultItemID();
                            selectItemKey_ = stockList_.GetResultItemKey();
                            selectItemEquip_ = stockList_.GetResultItemEquipmentData();
                        } else {
                            selectItemID2_ = stockList_.GetResultItemID();
                            selectItemKey2_ = stockList_.GetResultItemKey();
                            selectItemEquip2_ = stockList_.GetResultItemEquipmentData();
                        }
                        selectItemEquipForSynthResult_ = null;
                        scrollInfo_.Clear();
                        SetupStep(Step.Synthesis_ItemRecipe);
                    }
                } else if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    SetupAndChangeStepToItemDetail();
                }
                break;

            // Fetches the fusion preview for the two selected IDs and keys. The callback moves to
            // Synthesis_ItemPreview whether or not the response carried a result. Only with a
            // result is the parsed equipment cached and the stock list switched to show it.
            // Sub-step 1 waits for the callback.
            case Step.Synthesis_ItemPreviewPrepare:
                switch (subStep_) {
                case 0:
                    var req = NetRequestFactory.BuildGetFusionPreviewRequest(GameSave.PlayerID, selectItemID_,
                        selectItemID2_, selectItemKey_, selectItemKey2_);
                    req.Block = true;
                    req.Callback += (response) => {
                        if (response.ContainsKey("result") && response["result"] != null) {
                            var equip = EquipmentData.ParseEquipment(response["result"] as System.Collections.Generic.IDictionary<string, object>);
                            selectItemEquipForSynthResult_ = equip;
                            stockList_.SetupMode(ShopStockList.Mode.Synthesis_ItemPreview, townType_, spotType_, 
                                equip.EquipmentID, null, equip, null, null, null, 1, 0);
                        }
                        SetupStep(Step.Synthesis_ItemPreview);
                    };
                    NetServiceLocator.GetService().SendRequest(req);
                    ChangeSubStep(1);
                    break;
                case 1:
                    // wait
                    break;
                default:
                    break;
                }
                break;

            // The list is display-only on this screen, and a decided row is just reset. Sub-menu
            // button 0 asks to confirm the fusion.
            case Step.Synthesis_ItemPreview:
                if (stockList_.IsDecide()) {
                    stockList_.ResetDecide();
                } else if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    SetupAndChangeStepToItemDetail();
                }
                for (int i = 0; i < 2; ++i) {
                    if (subMenu_.IsButtonDecide((ShopSubMenu.BTN_ID)i)) {
                        subMenu_.ResetAllButton();
                        if (i == 0) { // synthesize
                            SoundManager.Play("KET02");
                            SetupStep(Step.Synthesis_ItemConfirm);
                        }
                        break;
                    }
                }
                break;

            // Accepting runs the Make_ItemMakeExecute step, which takes its Fusion branch because
            // selectSynthType_ is still Fusion. Declining returns to the preview.
            case Step.Synthesis_ItemConfirm:
                if (dlgWin_.IsDialogEnd()) {
                    if (dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo && dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
                        SetupStep(Step.Make_ItemMakeExecute);
                    } else {
                        SetupStep(Step.Synthesis_ItemPreview);
                    }
                } else if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    SetupAndChangeStepToItemDetail();
                }
                break;

            // Performs the same shop-data load as Make_Prepare but does not switch the stock list
            // mode. The buy list opens once ShopData is valid for shopID_.
            case Step.GoodsShop_Prepare:
                switch (subStep_) {
                case 0:
                    if (ShopData.ValidDataExists(shopID_)) {
                        ChangeSubStep(2);
                    } else {
                        NetServiceLocator.GetService().SendRequest(NetRequestFactory.BuildGetShopRequest(shopID_));
                        StartNetDialog();
                        ChangeSubStep(1);
                    }
                    break;
                case 1:
                    if (ShopData.ValidDataExists(shopID_)) {
                        dlgWin_.CancelDialog();
                        ChangeSubStep(2);
                    }
                    break;
                case 2:
                    scrollInfo_.Clear();
                    SetupStep(Step.GoodsShop_ItemBuySelect);
                    break;
                default:
                    break;
                }
                break;

            // Buy and sell share this step, and selectGoodsShopActionType_, set at the top menu,
            // picks the branch. Buying checks space before confirming. An equipment ID needs a
            // free slot; anything else is tested for one more unit. A full inventory goes to
            // Common_AddInventorySlot, which returns here afterwards.
            case Step.GoodsShop_ItemBuySelect:
            case Step.GoodsShop_ItemSellSelect:
                if (stockList_.IsDecide()) {
                    stockList_.ResetDecide();
                    if (selectGoodsShopActionType_ == GoodsShopActionType.Buy) {
                        SoundManager.Play("KET01");
                        bool isInventoryFull = false;
                        string itemID = stockList_.GetResultItemID();
                        if (EquipmentData.IsValidID(itemID)) {
                            if (InventoryData.Inventory.IsUsedSlotFull()) {
                                isInventoryFull = true;
                            }
                        } else {
                            if (InventoryData.Inventory.IsUsedSlotOverWithItems(itemID, 1)) {
                                isInventoryFull = true;
                            }
                        }
                        if (isInventoryFull) {
                            prevStep_ = step_;
                            SetupStep(Step.Common_AddInventorySlot);
                        } else {
                            selectItemID_ = stockList_.GetResultItemID();
                            selectItemKey_ = stockList_.GetResultItemKey();
                            selectItemEquip_ = stockList_.GetResultItemEquipmentData();
                            selectItemQuantity_ = 1;
                            selectScrollPos_ = scrollInfo_.GetScrollPos();
                            scrollInfo_.Clear();
                            SetupStep(Step.GoodsShop_ItemBuyConfirm);
                        }
                    } else {
                        // Selling ignores empty rows and grayed-out rows. Equipment, or an item
                        // owned at most once, goes straight to confirm with quantity 1. Otherwise
                        // the quantity screen opens. For example, owning seven of a consumable
                        // brings up the quantity screen, while owning one does not.
                        if (! string.IsNullOrEmpty(stockList_.GetResultItemID()) && ! stockList_.IsResultItemGrayOut()) {
                            SoundManager.Play("KET01");
                            selectItemID_ = stockList_.GetResultItemID();
                            selectItemKey_ = stockList_.GetResultItemKey();
                            selectItemEquip_ = stockList_.GetResultItemEquipmentData();
                            selectItemQuantity_ = 1;
                            selectScrollPos_ = scrollInfo_.GetScrollPos();
                            scrollInfo_.Clear();
                            if (EquipmentData.IsValidID(selectItemID_) || InventoryData.Inventory.GetPossessNum(selectItemID_) <= 1) {
                                SetupStep(Step.GoodsShop_ItemSellConfirm);
                            } else {
                                SetupStep(Step.GoodsShop_ItemSellQuantity);
                            }
                        }
                    }
                } else if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    SetupAndChangeStepToItemDetail();
                }
                // This sits outside the decision branch, so it is checked on every call in either
                // step. The add-slot button acts only while selling and only when
                // isGoodsShopOnlyForSell_ is set. It goes to the button variant of the slot
                // purchase and returns here.
                if (selectGoodsShopActionType_ == GoodsShopActionType.Sell && isGoodsShopOnlyForSell_ && stockList_.IsAddButtonDecide()) {
                    // add inventory slot
                    stockList_.ResetAddButtonDecide();
                    SoundManager.Play("KET02");
                    prevStep_ = step_;
                    SetupStep(Step.Common_AddInventorySlotByButton);
                }
                break;

            case Step.GoodsShop_ItemSellQuantity:
                if (stockList_.IsDecide()) {
                    stockList_.ResetDecide();
                    SoundManager.Play("KET01");
                    selectItemQuantity_ = stockList_.GetResultItemQuantity();
                    quantityScrollPos_ = scrollInfo_.GetScrollPos();
                    scrollInfo_.Clear();
                    SetupStep(Step.GoodsShop_ItemSellConfirm);
                } else if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    SetupAndChangeStepToItemDetail();
                }
                break;

            // The back path repeats the rule used when leaving the sell list, so cancelling
            // returns to the screen the player came from. That is the buy or sell list at
            // selectScrollPos_, or the sell quantity list at quantityScrollPos_ when more than one
            // is owned.
            case Step.GoodsShop_ItemBuyConfirm:
            case Step.GoodsShop_ItemSellConfirm:
                if (dlgWin_.IsDialogEnd()) {
                    if (dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo && dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
                        if (selectGoodsShopActionType_ == GoodsShopActionType.Buy) {
                            SetupStep(Step.GoodsShop_ItemBuyExecute);
                        } else {
                            SetupStep(Step.GoodsShop_ItemSellExecute);
                        }
                    } else {
                        if (selectGoodsShopActionType_ == GoodsShopActionType.Buy) {
                            scrollInfo_.Clear();
                            scrollInfo_.SetScrollPos(selectScrollPos_);
                            SetupStep(Step.GoodsShop_ItemBuySelect);
                        } else {
                            if (EquipmentData.IsValidID(selectItemID_) || InventoryData.Inventory.GetPossessNum(selectItemID_) <= 1) {
                                scrollInfo_.Clear();
                                scrollInfo_.SetScrollPos(selectScrollPos_);
                                SetupStep(Step.GoodsShop_ItemSellSelect);
                            } else {
                                scrollInfo_.Clear();
                                scrollInfo_.SetScrollPos(quantityScrollPos_);
                                SetupStep(Step.GoodsShop_ItemSellQuantity);
                            }
                        }
                    }
                } else if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    SetupAndChangeStepToItemDetail();
                }
                break;

            // Equipment is identified by a non-empty key and sent as an ID-to-key map. Anything
            // else goes as an ID-to-quantity map, and the unused map stays null. The same pair of
            // maps feeds AddItems for buying and RemoveItems for selling, both tagged with
            // shopID_.
            case Step.GoodsShop_ItemBuyExecute:
            case Step.GoodsShop_ItemSellExecute:
                switch (subStep_) {
                case 0:
                    if (GameSave.IsPlayerIDValid()) {
                        Dictionary<string, int> itemsDic = null;
                        Dictionary<string, string> equipsDic = null;
                        if (! string.IsNullOrEmpty(selectItemKey_)) {
                            equipsDic = new Dictionary<string, string>();
                            equipsDic.Add(selectItemID_, selectItemKey_);
                        } else {
                            itemsDic = new Dictionary<string, int>();
                            itemsDic.Add(selectItemID_, selectItemQuantity_);
                        }
                        NetRequest req;
                        if (selectGoodsShopActionType_ == GoodsShopActionType.Buy) {
                            req = NetRequestFactory.BuildAddItemsRequest(GameSave.PlayerID, itemsDic, equipsDic, shopID_);
                        } else {
                            req = NetRequestFactory.BuildRemoveItemsRequest(GameSave.PlayerID, itemsDic, equipsDic, shopID_);
                        }
                        req.Block = true;
                        // On success, the response's event and completed quests are applied and a
                        // GetInventory request is chained. Sub-step 2 waits for it before the log.
                        // The trade is not applied to InventoryData in this callback; the
                        // inventory list is rebuilt only after the second response.
                        req.Callback += (response) => {
                            if (response.ContainsKey("event") && response["event"] != null) {
                                TimelineDataHelper.AddTimelineToReceiveTimelines(response["event"] as System.Collections.IDictionary, true);
                            }
                            if (response.ContainsKey("completedQuests") && response["completedQuests"] != null) {
                                // Add completedQuests
                                PlayerDataHelper.ParseCompletedQuestsToMyPlayer(response["completedQuests"] as System.Collections.IList);
                            }
                            var req2 = NetRequestFactory.BuildGetInventoryRequest(GameSave.PlayerID);
                            req2.Block = true;
                            req2.Callback += (invResponse) => {
                                TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                                townSeqObj.SetupInventoryList();
                                ChangeSubStep(10);
                            };
                            NetServiceLocator.GetService().SendRequest(req2);
                            ChangeSubStep(2);
                        };
                        NetServiceLocator.GetService().SendRequest(req);
                        ChangeSubStep(1);
                    } else {
                        ChangeSubStep(10);
                    }
                    break;
                case 1:
                case 2:
                    // wait
                    break;
                // Plays the closing sequence: a fade, the buy or sell log, and a fade back. It
                // then returns to the list that started the trade, with its saved scroll position.
                case 10:
                    FadeMng.GetInstance().StartFade(-0.5f, 16);
                    ChangeSubStep(11);
                    break;
                case 11:
                    if (! FadeMng.GetInstance().IsFading()) {
                        SetupBuySellItemLog(selectGoodsShopActionType_);
                        SetLogFront(true);
                        ChangeSubStep(12);
                    }
                    break;
                case 12:
                    if (! IsLogExist()) {
                        SetLogFront(false);
                        FadeMng.GetInstance().StartFade(0.0f, 16);
                        ChangeSubStep(13);
                    }
                    break;
                case 13:
                    if (! FadeMng.GetInstance().IsFading()) {
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos(selectScrollPos_);
                        if (selectGoodsShopActionType_ == GoodsShopActionType.Buy) {
                            SetupStep(Step.GoodsShop_ItemBuySelect);
                        } else {
                            SetupStep(Step.GoodsShop_ItemSellSelect);
                        }
                    }
                    break;
                default:
                    break;
                }
                break;

            // Loads the bazaar for bidding with three search requests sent one after another,
            // counted by procCount_. Sub-step 1 sends the next search or, after three, finishes;
            // sub-step 2 waits. The callback sets sub-step 3, which bumps the count and goes back
            // to 1. Counts 0, 1 and 2 send Equipment, Consumable and Ingredient, and count 3 ends
            // the loop.
            case Step.Bazaar_ItemBidPrepare:
                switch (subStep_) {
                case 0:
                    if (GameSave.IsPlayerIDValid()) {
                        procCount_ = 0;
                        StartNetDialog();
                        ChangeSubStep(1);
                    } else {
                        ChangeSubStep(10);
                    }
                    break;
                case 1:
                    // Once the three batches are in, sellers are gathered from
                    // OfferingEquipmentItems. Empty seller IDs are skipped, each ID is added once,
                    // and players already in TimelinePlayers are left out. The list is registered
                    // and requested before the dialog closes.
                    if (procCount_ >= 3) {
                        var playerIDs = new List<string>();
                        foreach (var pair in BazaarData.Bazaar.OfferingEquipmentItems) {
                            string playerID = pair.Value.SellerID;
                            if (string.IsNullOrEmpty(playerID)) {   // dummy data
                                continue;
                            } else {
                                if (playerIDs.Contains(playerID)) {
                                    continue;
                                }
                                if (PlayerMng.GetInstance().TimelinePlayers.ContainsPlayer(playerID)) {
                                    continue;   // already exists
                                }
                                playerIDs.Add(playerID);
                            }
                        }
                        TimelineDataHelper.RegisterAndRequestPlayers(playerIDs);
                        dlgWin_.CancelDialog();
                        ChangeSubStep(10);
                    } else {
                        var tw = TownDataHelper.SearchTownInfoByTownType(townType_);
                        // The category name comes from procCount_, and no filters are passed.
                        // SetupOfferingItems gets false for the Equipment batch and true for the
                        // two later batches.
                        var req = NetRequestFactory.BuildSearchExchangeRequest(GameSave.PlayerID, 
                            procCount_ == 0 ? "Equipment" : procCount_ == 1 ? "Consumable" : "Ingredient", 
                            tw.townID, null, null, null, null, null, null);
                        req.Callback += (response) => {
                            if (response.ContainsKey("results") && response["results"] != null) {
                                IDictionary<string, object> res =
                                    response["results"] as IDictionary<string, object>;
                                BazaarData.SetupOfferingItems(res, procCount_ > 0);
                            }
                            ChangeSubStep(3);
                        };
                        NetServiceLocator.GetService().SendRequest(req);
                        ChangeSubStep(2);
                    }
                    break;
                case 2:
                    // wait
                    break;
                case 3:
                    procCount_++;
                    ChangeSubStep(1);
                    break;
                case 10:
                    // The current sort settings are copied into the scene's own fields before the
                    // bid list opens.
                    selectBazaarSortKeyType_ = BazaarData.Bazaar.SortSetting.SortKeyType;
                    selectBazaarSortJob_ = BazaarData.Bazaar.SortSetting.SortJob;
                    selectBazaarSortOrderType_ = BazaarData.Bazaar.SortSetting.SortOrderType;
                    scrollInfo_.Clear();
                    SetupStep(Step.Bazaar_ItemBidSelect);
                    break;
                default:
                    break;
                }
                break;

            // Bid selection checks space first. Equipment needs one free slot. Other items use the
            // listing's quantity from its equipment data, or 1 when the row has none. If it fits,
            // the row's ID, key, data and quantity become the selection and the confirm dialog
            // opens.
            case Step.Bazaar_ItemBidSelect:
                if (stockList_.IsDecide()) {
                    stockList_.ResetDecide();
                    SoundManager.Play("KET01");
                    bool isInventoryFull = false;
                    string itemID = stockList_.GetResultItemID();
                    if (EquipmentData.IsValidID(itemID)) {
                        if (InventoryData.Inventory.IsUsedSlotFull()) {
                            isInventoryFull = true;
                        }
                    } else {
                        var equip = stockList_.GetResultItemEquipmentData();
                        int quantity = equip != null ? equip.Quantity : 1;
                        if (InventoryData.Inventory.IsUsedSlotOverWithItems(itemID, quantity)) {
                            isInventoryFull = true;
                        }
                    }
                    if (isInventoryFull) {
                        prevStep_ = step_;
                        SetupStep(Step.Common_AddInventorySlot);
                    } else {
                        selectItemID_ = stockList_.GetResultItemID();
                        selectItemKey_ = stockList_.GetResultItemKey();
                        selectItemEquip_ = stockList_.GetResultItemEquipmentData();
                        selectItemQuantity_ = stockList_.GetResultItemQuantity();
                        selectScrollPos_ = scrollInfo_.GetScrollPos();
                        scrollInfo_.Clear();
                        // Bid confirm
                        SetupStep(Step.Bazaar_ItemBidConfirm);
                    }
                } else if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    SetupAndChangeStepToItemDetail();
                }
                break;

            // Sort rows use the name of a BazaarSortKeyType value as their item ID. EquipLevel
            // opens a job list one level down and saves this list's scroll position first. Any
            // other key stays on this step and re-sets the stock list with the key's name.
            case Step.Bazaar_ItemBidSortOrder:
                if (stockList_.IsDecide()) {
                    SoundManager.Play("KET01");
                    var sortKeyName = stockList_.GetResultItemID();
                    selectBazaarSortKeyType_ = (BazaarSortKeyType)(int)Enum.Parse(typeof(BazaarSortKeyType), sortKeyName);
                    if (selectBazaarSortKeyType_ == BazaarSortKeyType.EquipLevel) {
                        listScrollPos_ = scrollInfo_.GetScrollPos();
                        scrollInfo_.Clear();
                        SetupStep(Step.Bazaar_ItemBidSortOrder_EquipLevel);
                    } else {
                        stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidSortOrder, townType_, spotType_,
                            selectBazaarSortKeyType_.ToString(), null, null, null, null, null, 1, 0);
                    }
                }
                break;

            // Row IDs here are PlayerJob names. The chosen job is parsed, and the stock list is
            // re-set with it while staying on this step.
            case Step.Bazaar_ItemBidSortOrder_EquipLevel:
                if (stockList_.IsDecide()) {
                    SoundManager.Play("KET01");
                    var resultItemID = stockList_.GetResultItemID();
                    selectBazaarSortJob_ = (PlayerJob)(int)Enum.Parse(typeof(PlayerJob), resultItemID);
                    stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidSortOrder_EquipLevel, townType_, spotType_,
                        selectBazaarSortJob_.ToString(), null, null, null, null, null, 1, 0);
                }
                break;

            // Each filter menu button supplies a category ID, kept in selectItemID_.
            // Bazaar_ItemBidSearch later reads it to choose the search category and equipment
            // types. Choosing a category resets every filter setting.
            case Step.Bazaar_ItemBidFilter_TopMenu:
                for (int i = 0; i < 5; ++i) {
                    if (menu_.IsButtonDecide((ShopMenu.BTN_ID)i)) {
                        menu_.ResetAllButton();
                        SoundManager.Play("KET02");
                        selectItemID_ = menu_.GetButtonItemID((ShopMenu.BTN_ID)i);
                        BazaarData.Bazaar.FilterSetting.ResetAll();
                        scrollInfo_.Clear();

                        SetupStep(Step.Bazaar_ItemBidFilter);
                    }
                }
                break;

            // Filter rows use BazaarSortKeyType names. Numeric keys open the min and max range
            // editor. Equipment type, essence, skill, equip level and resistance each open their
            // own list. Every branch saves listScrollPos_ first, and a key not listed leaves the
            // step unchanged.
            case Step.Bazaar_ItemBidFilter:
                if (stockList_.IsDecide()) {
                    stockList_.ResetDecide();
                    SoundManager.Play("KET01");
                    var filterKeyName = stockList_.GetResultItemID();
                    selectBazaarFilterKeyType_ = (BazaarSortKeyType)(int)
                        Enum.Parse(typeof(BazaarSortKeyType), filterKeyName);
                    switch (selectBazaarFilterKeyType_) {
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
                        listScrollPos_ = scrollInfo_.GetScrollPos();
                        scrollInfo_.Clear();
                        SetupStep(Step.Bazaar_ItemBidFilter_Range);
                        break;
                    case BazaarSortKeyType.EquipItemType:
                        listScrollPos_ = scrollInfo_.GetScrollPos();
                        scrollInfo_.Clear();
                        SetupStep(Step.Bazaar_ItemBidFilter_EquipItemType);
                        break;
                    case BazaarSortKeyType.Essence:
                        listScrollPos_ = scrollInfo_.GetScrollPos();
                        scrollInfo_.Clear();
                        SetupStep(Step.Bazaar_ItemBidFilter_Essence);
                        break;
                    case BazaarSortKeyType.Skill:
                        listScrollPos_ = scrollInfo_.GetScrollPos();
                        scrollInfo_.Clear();
                        SetupStep(Step.Bazaar_ItemBidFilter_Skill);
                        break;
                    case BazaarSortKeyType.EquipLevel:
                        listScrollPos_ = scrollInfo_.GetScrollPos();
                        scrollInfo_.Clear();
                        SetupStep(Step.Bazaar_ItemBidFilter_EquipLevel);
                        break;
                    case BazaarSortKeyType.Resist:
                        listScrollPos_ = scrollInfo_.GetScrollPos();
                        scrollInfo_.Clear();
                        SetupStep(Step.Bazaar_ItemBidFilter_Resist);
                        break;
                    default:
                        break;
                    }
                }
                break;

            case Step.Bazaar_ItemBidFilter_Range:
            case Step.Bazaar_ItemBidFilter_EquipLevel_Range:
                // While the on-screen keyboard is open, its text is mirrored into the form on each
                // call, with the IME's uncommitted part appended in DimGray markup. Input ends
                // when the keyboard reports done or on any touch. A touch without done still
                // commits unless wasCanceled is set.
                if (keyboard_ != null)
                {
                    bidRange_.inputtingText = keyboard_.text + "<color=DimGray>" + keyboard_.ime + "</color>";
                    if (keyboard_.done || solritor.Pad.IsTouchOn())
                    {
                        if (!keyboard_.wasCanceled)
                        {
                            SoundManager.Play("KET02");
                            switch ((ShopBidRange.BTN_ID)selectPropertyIndex_)
                            {
                            // Committed text goes through StrConvNarrowNum and then int.TryParse.
                            // Empty or unparsable text stores the open-ended value instead:
                            // int.MaxValue for the maximum, int.MinValue for the minimum. Typing
                            // "abc" into the maximum therefore clears that bound rather than
                            // keeping the old one.
                            case ShopBidRange.BTN_ID.FORM_MAXIMUM:
                                int max = int.MaxValue;
                                if (!string.IsNullOrEmpty(keyboard_.text))
                                {
                                    int num;
                                    if (int.TryParse(solritor.Util.StrConvNarrowNum(keyboard_.text), out num))
                                    {
                                        max = num;
                                    }
                                }
                                bidRange_.SetMaximum(max);
                                break;
                            case ShopBidRange.BTN_ID.FORM_MINIMUM:
                                int min = int.MinValue;
                                if (!string.IsNullOrEmpty(keyboard_.text))
                                {
                                    int num;
                                    if (int.TryParse(solritor.Util.StrConvNarrowNum(keyboard_.text), out num))
                                    {
                                        min = num;
                                    }
                                }
                                bidRange_.SetMinimum(min);
                                break;
                            default:
                                break;
                            }
                        }
                        else
                        {
                            SoundManager.Play("CANCEL01");
                        }
                        // The form's editing index and preview text are reset, and the keyboard is
                        // terminated and dropped, so the next button press can open a new one.
                        bidRange_.inputtingIndex = -1;
                        bidRange_.inputtingText = string.Empty;
                        keyboard_.Terminate();
                        keyboard_ = null;
                    }
                }
                // Button indexes 0 and 1 are the two fields. A keyboard opens only when none is
                // open, but selectPropertyIndex_ is updated either way. The committed text
                // therefore goes to the field pressed last.
                for (int i = 0; i < 2; ++i)
                {
                    if (bidRange_.IsButtonDecide((ShopBidRange.BTN_ID)i))
                    {
                        bidRange_.ResetAllButton();
                        SoundManager.PlaySolo("KET02");
                        if (keyboard_ == null)
                        {
                            string currentText = null;
                            var touchKeyboardType = TouchScreenKeyboardType.Default;
                            switch ((ShopBidRange.BTN_ID)i)
                            {
                            case ShopBidRange.BTN_ID.FORM_MAXIMUM:
                                // The field opens with its current bound, shown empty while it
                                // still holds the open-ended value, and both fields use the number
                                // pad.
                                currentText = (bidRange_.GetMaximum() >= int.MaxValue)
                                    ? string.Empty : bidRange_.GetMaximum().ToString();
                                touchKeyboardType = TouchScreenKeyboardType.NumberPad;
                                break;
                            case ShopBidRange.BTN_ID.FORM_MINIMUM:
                                currentText = (bidRange_.GetMinimum() <= int.MinValue)
                                    ? string.Empty : bidRange_.GetMinimum().ToString();
                                touchKeyboardType = TouchScreenKeyboardType.NumberPad;
                                break;
                            default:
                                break;
                            }
                            if (currentText == null) currentText = string.Empty;
                            keyboard_ = new UIKeyboard(currentText, touchKeyboardType, true);
                            bidRange_.inputtingIndex = i;
                            bidRange_.inputtingText = currentText;
                        }
                        selectPropertyIndex_ = i;
                        break;
                    }
                }
 
                break;

            // These three filter lists are checkboxes. Deciding a row flips its checked state and
            // stays on the step.
            case Step.Bazaar_ItemBidFilter_EquipItemType:
            case Step.Bazaar_ItemBidFilter_Essence:
            case Step.Bazaar_ItemBidFilter_Skill:
                if (stockList_.IsDecide()) {
                    stockList_.ResetDecide();
                    SoundManager.Play("KET01");
                    stockList_.SetResultItemCheckBoxChecked(!(stockList_.IsResultItemCheckBoxChecked()));
                }
                break;

            // Choosing a job here leads to a range editor for that job's equipment level.
            // listScrollPos2_ keeps this second-level list's position apart from listScrollPos_.
            case Step.Bazaar_ItemBidFilter_EquipLevel:
                if (stockList_.IsDecide()) {
                    stockList_.ResetDecide();
                    SoundManager.Play("KET01");
                    var resultItemID = stockList_.GetResultItemID();
                    selectBazaarSortJob_ = (PlayerJob)(int)Enum.Parse(typeof(PlayerJob), resultItemID);
                    listScrollPos2_ = scrollInfo_.GetScrollPos();
                    scrollInfo_.Clear();
                    SetupStep(Step.Bazaar_ItemBidFilter_EquipLevel_Range);
                }
                break;

            case Step.Bazaar_ItemBidFilter_Resist:
                if (stockList_.IsDecide()) {
                    stockList_.ResetDecide();
                    SoundManager.Play("KET01");
                    // The row index chosen here says which of the four resistance entries the next
                    // list will edit.
                    selectItemIndex_ = stockList_.GetResultItemIndex();
                    listScrollPos2_ = scrollInfo_.GetScrollPos();
                    scrollInfo_.Clear();
                    SetupStep(Step.Bazaar_ItemBidFilter_Resist_SkillElement);
                }
                break;

            // Rewrites one of four resistance entries. The stored strings are copied and padded
            // with empty strings up to four. The entry at selectItemIndex_ gets the chosen element
            // name, or an empty string when the row has none. An index outside 0 to 3 changes
            // nothing. For example, one stored name and index 2 give names at 0 and 2, with 1 and
            // 3 empty.
            case Step.Bazaar_ItemBidFilter_Resist_SkillElement:
                if (stockList_.IsDecide()) {
                    stockList_.ResetDecide();
                    SoundManager.Play("KET01");
                    var resultItemID = stockList_.GetResultItemID();
                    var resultString = string.Empty;
                    if (! string.IsNullOrEmpty(resultItemID)) {
                        resultString = resultItemID;
                    }
                    int resistanceStingsCount = 4;
                    var resistanceStrings = new List<string>();
                    resistanceStrings.AddRange(BazaarData.Bazaar.FilterSetting.ResistanceStrings);
                    for (int i = resistanceStrings.Count; i < resistanceStingsCount; ++i) {
                        resistanceStrings.Add(string.Empty);
                    }
                    if (selectItemIndex_ >= 0 && selectItemIndex_ < resistanceStingsCount) {
                        resistanceStrings[selectItemIndex_] = resultString;
                    }
                    BazaarData.Bazaar.FilterSetting.SetResistanceStrings(resistanceStrings);
                    // The typed resistance list is rebuilt from the non-empty names in slot order,
                    // so the earlier example yields two elements. Each name must parse as a
                    // SkillElement.
                    var resistences = new List<SkillElement>();
                    foreach (var resistenceString in resistanceStrings) {
                        if (! string.IsNullOrEmpty(resistenceString)) {
                            resistences.Add((SkillElement)(int)Enum.Parse(typeof(SkillElement), resistenceString));
                        }
                    }
                    BazaarData.Bazaar.FilterSetting.SetResistances(resistences);

                    stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_Resist_SkillElement, townType_, spotType_,
                        resultString, null, null, null, null, null, 1, 0);
                }
                break;

            // Runs the filtered bazaar search. Weapon, Shield and Armor use the Equipment category
            // with their full type list. Consumable and Ingredient use their own category. Any
            // other ID falls back to Equipment with no type list. Each filter group is sent only
            // when its Is...Exist check passes, and null otherwise.
            case Step.Bazaar_ItemBidSearch:
                switch (subStep_) {
                case 0:
                    if (GameSave.IsPlayerIDValid()) {
                        var settings = BazaarData.Bazaar.FilterSetting;
                        List<EquipmentItemType> equipTypes = null;
                        switch (selectItemID_) {
                        case "Weapon": equipTypes = EquipmentItemData.GetWeaponTypeList(); break;
                        case "Shield": equipTypes = EquipmentItemData.GetShieldTypeList(); break;
                        case "Armor": equipTypes = EquipmentItemData.GetArmorTypeList(); break;
                        default: break;
                        }
                        // An explicit equipment-type filter replaces the default type list for
                        // every category except Consumable and Ingredient.
                        if (selectItemID_ != "Consumable" && selectItemID_ != "Ingredient" && settings.IsEquipItemTypesExist()) {
                            equipTypes = settings.EquipItemTypes;
                        }
                        var cat = "Equipment"; // default
                        switch (selectItemID_) {
                        case "Weapon":
                        case "Shield":
                        case "Armor":
                            cat = "Equipment";
                            break;
                        case "Consumable":
                            cat = "Consumable";
                            break;
                        case "Ingredient":
                            cat = "Ingredient";
                            break;
                        default:
                            break;
                        }
                        TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownType(townType_);
                        var skills = settings.IsSkillsExist() ? settings.Skills : null;
                        var request = NetRequestFactory.BuildSearchExchangeRequest(
                            GameSave.PlayerID,
                            cat,
                            townInfo.townID,
                            equipTypes,
                            settings.IsEssencesExist() ? settings.Essences : null,
                            settings.IsParametersExist() ? settings.Parameters : null,
                            skills,
                            settings.IsResistancesExist() ? settings.Resistances : null,
                            settings.IsEquipLevelsExist() ? settings.EquipLevels : null);
                        request.Block = true;
                        // The results are set up with false as the second argument, as for the
                        // Equipment batch of Bazaar_ItemBidPrepare. With no valid player ID the
                        // search is skipped and the list opens on the data already held.
                        request.Callback += (response) => {
                            if (response.ContainsKey("results") && response["results"] != null) {
                                IDictionary<string, object> res =
                                    response["results"] as IDictionary<string, object>;
                                BazaarData.SetupOfferingItems(res, false);
                            }
                            ChangeSubStep(10);
                        };
                        NetServiceLocator.GetService().SendRequest(request);
                        ChangeSubStep(1);
                    } else {
                        ChangeSubStep(10);
                    }
                    break;
                case 1:
                    // wait
                    break;
                case 10:
                    scrollInfo_.Clear();
                    SetupStep(Step.Bazaar_ItemBidSelect);
                    break;
                default:
                    break;
                }
                break;

            // Cancelling returns to the bid list at selectScrollPos_ without fetching again.
            case Step.Bazaar_ItemBidConfirm:
                if (dlgWin_.IsDialogEnd()) {
                    if (dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo && dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
                        SetupStep(Step.Bazaar_ItemBidExecute);
                    } else {
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos(selectScrollPos_);
                        SetupStep(Step.Bazaar_ItemBidSelect);
                    }
                } else if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    SetupAndChangeStepToItemDetail();
                }
                break;

            // Loads the player's own listings for this town before the offer list opens. With no
            // valid player ID the list opens on existing data.
            case Step.Bazaar_ItemOfferPrepare:
                switch (subStep_) {
                case 0:
                    if (GameSave.IsPlayerIDValid()) {
                        TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownType(townType_);
                        var req = NetRequestFactory.BuildGetExchangeItemsRequest(GameSave.PlayerID, townInfo.townID);
                        req.Block = true;
                        req.Callback += (response) => {
                            if (response.ContainsKey("results") && response["results"] != null) {
                                IDictionary<string, object> res =
                                    response["results"] as IDictionary<string, object>;
                                BazaarData.SetupMyOfferingItems(res, false);
                            }
                            ChangeSubStep(2);
                        };
                        NetServiceLocator.GetService().SendRequest(req);
                        ChangeSubStep(1);
                    } else {
                        ChangeSubStep(2);
                    }
                    break;
                case 1:
                    // wait
                    break;
                case 2:
                    scrollInfo_.Clear();
                    SetupStep(Step.Bazaar_ItemOfferList);
                    break;
                default:
                    break;
                }
                break;

            // Deciding an empty row, one with no item ID and no add button in use, starts choosing
            // something to list. The row's add button has two uses. On a row with no equipment
            // data it buys another offer slot; otherwise it claims that row's listing.
            case Step.Bazaar_ItemOfferList:
                if (stockList_.IsDecide()) {
                    stockList_.ResetDecide();
                    var itemID = stockList_.GetResultItemID();
                    if (string.IsNullOrEmpty(itemID) && ! stockList_.IsResultItemAddButtonUse()) {
                        SoundManager.Play("KET01");
                        listScrollPos_ = scrollInfo_.GetScrollPos();
                        scrollInfo_.Clear();
                        SetupStep(Step.Bazaar_ItemOfferSelect);
                    }
                } else if (stockList_.IsAddButtonDecide()) {
                    stockList_.ResetAddButtonDecide();
                    SoundManager.PlaySolo("KET02");
                    if (stockList_.GetResultItemEquipmentData() == null) {
                        prevStep_ = step_;
                        SetupStep(Step.Common_AddOfferSlotByButton);
                    } else {
                        var equip = stockList_.GetResultItemEquipmentData();
                        // Claiming a listing that is for sale and expired brings the item back.
                        // Inventory space is checked the same way as for bidding, using the
                        // listing quantity for non-equipment.
                        if (equip != null && equip.ForSale && equip.Expired) {
                            bool isInventoryFull = false;
                            var itemID = stockList_.GetResultItemID();
                            if (EquipmentData.IsValidID(itemID)) {
                                if (InventoryData.Inventory.IsUsedSlotFull()) {
                                    isInventoryFull = true;
                                }
                            } else {
                                int quantity = equip != null ? equip.Quantity : 1;
                                if (InventoryData.Inventory.IsUsedSlotOverWithItems(itemID, quantity)) {
                                    isInventoryFull = true;
                                }
                            }
                            if (isInventoryFull) {
                                prevStep_ = step_;
                                SetupStep(Step.Common_AddInventorySlot);
                                // This break leaves the whole Bazaar_ItemOfferList case, so the
                                // claim below is skipped while the slot purchase runs.
                                break;
                            }
                        }
                        // The row becomes the selection and the bazaar execute step runs. Because
                        // step_ is Bazaar_ItemClaimExecute there, it sends a claim rather than a
                        // new offer.
                        selectItemID_ = stockList_.GetResultItemID();
                        selectItemKey_ = stockList_.GetResultItemKey();
                        selectItemEquip_ = stockList_.GetResultItemEquipmentData();
                        selectItemQuantity_ = stockList_.GetResultItemQuantity();
                        SetupStep(Step.Bazaar_ItemClaimExecute);
                    }
                } else if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    SetupAndChangeStepToItemDetail();
                }
                break;

            // Grayed-out rows are ignored. A valid pick resets the offer form: confirm mode off,
            // quantity 1, price 10 and an empty comment. SetConfirmQuantity gets true for
            // equipment or for an item owned at most once, the same rule the goods shop uses to
            // skip its quantity screen.
            case Step.Bazaar_ItemOfferSelect:
                if (stockList_.IsDecide()) {
                    stockList_.ResetDecide();
                    if (! stockList_.IsResultItemGrayOut()) {
                        SoundManager.Play("KET01");
                        selectItemID_ = stockList_.GetResultItemID();
                        selectItemKey_ = stockList_.GetResultItemKey();
                        selectItemEquip_ = stockList_.GetResultItemEquipmentData();
                        selectScrollPos_ = scrollInfo_.GetScrollPos();
                        scrollInfo_.Clear();
                        offerProp_.SetConfirm(false);
                        offerProp_.SetConfirmQuantity(
                            EquipmentData.IsValidID(selectItemID_) || InventoryData.Inventory.GetPossessNum(selectItemID_) <= 1);
                        offerProp_.SetQuantity(1);
                        offerProp_.SetPrice(10);
                        offerProp_.SetComment(string.Empty);
                        SetupStep(Step.Bazaar_ItemOfferProperty);
                    }
                } else if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    SetupAndChangeStepToItemDetail();
                }
                break;

            case Step.Bazaar_ItemOfferProperty:
                // A decided list row is only reset here. The icon opens item detail and breaks out
                // at once, so keyboard and button handling are skipped on that call.
                if (stockList_.IsDecide()) {
                    stockList_.ResetDecide();
                } else if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    SetupAndChangeStepToItemDetail();
                    break;
                }
                
                if (keyboard_ != null)
                {
                    // Follows the same keyboard commit pattern as the range filter. Quantity and
                    // price become 0 when the text is empty or does not parse, and the comment
                    // keeps the raw text.
                    offerProp_.inputtingText = keyboard_.text + "<color=DimGray>" + keyboard_.ime + "</color>";
                    if (keyboard_.done || solritor.Pad.IsTouchOn())
                    { 
                        if (!keyboard_.wasCanceled)
                        {
                            SoundManager.PlaySolo("KET02");
                            switch ((ShopOfferProperty.BTN_ID)selectPropertyIndex_)
                            {
                            case ShopOfferProperty.BTN_ID.FORM_QUANTITY:
                                int quantity = 0;
                                if (!string.IsNullOrEmpty(keyboard_.text))
                                {
                                    int num;
                                    if (int.TryParse(solritor.Util.StrConvNarrowNum(keyboard_.text), out num))
                                    {
                                        quantity = num;
                                    }
                                }
                                offerProp_.SetQuantity(quantity);
                                break;
                            case ShopOfferProperty.BTN_ID.FORM_PRICE:
                                int price = 0;
                                if (!string.IsNullOrEmpty(keyboard_.text))
                                {
                                    int num;
                                    if (int.TryParse(solritor.Util.StrConvNarrowNum(keyboard_.text), out num))
                                    {
                                        price = num;
                                    }
                                }
                                offerProp_.SetPrice(price);
                                break;
                            case ShopOfferProperty.BTN_ID.FORM_COMMENT:
                                offerProp_.SetComment(keyboard_.text);
                                break;
                            default:
                                break;
                            }
                        }
                        else
                        {
                            SoundManager.Play("CANCEL01");
                        }
                        keyboard_.Terminate();
                        keyboard_ = null;
                        offerProp_.inputtingIndex = -1;
                        offerProp_.inputtingText = string.Empty;
                    }
                }
                // Buttons 0 to 2 are quantity, price and comment. A keyboard opens only when none
                // is open, prefilled with the current value. Quantity and price get the number pad
                // and the comment gets the default layout. selectPropertyIndex_ is updated even
                // when a keyboard is already open.
                for (int i = 0; i < 3; ++i) {
                    if (offerProp_.IsButtonDecide((ShopOfferProperty.BTN_ID)i))
                    {
                        offerProp_.ResetAllButton();
                        SoundManager.PlaySolo("KET02");
                        if (keyboard_ == null)
                        {
                            string currentText = null;
                            var touchKeyboardType = TouchScreenKeyboardType.Default;
                            switch ((ShopOfferProperty.BTN_ID)i)
                            {
                            case ShopOfferProperty.BTN_ID.FORM_QUANTITY:
                                currentText = offerProp_.GetQuantity().ToString();
                                touchKeyboardType = TouchScreenKeyboardType.NumberPad;
                                break;
                            case ShopOfferProperty.BTN_ID.FORM_PRICE:
                                currentText = offerProp_.GetPrice().ToString();
                                touchKeyboardType = TouchScreenKeyboardType.NumberPad;
                                break;
                            case ShopOfferProperty.BTN_ID.FORM_COMMENT:
                                currentText = offerProp_.GetComment();
                                touchKeyboardType = TouchScreenKeyboardType.Default;
                                break;
                            default:
                                break;
                            }
                            if (currentText == null) currentText = string.Empty;
                            keyboard_ = new UIKeyboard(currentText, touchKeyboardType, true);
                            offerProp_.inputtingIndex = i;
                            offerProp_.inputtingText = currentText;
                        }
                        selectPropertyIndex_ = i;
                        break;
                    }
                }
                // DECIDE copies the form into the selection fields, replacing a null comment with
                // an empty string before the request. It then switches the form to confirm mode.
                if (subMenu_.IsButtonDecide(ShopSubMenu.BTN_ID.DECIDE)) {
                    subMenu_.ResetAllButton();
                    SoundManager.PlaySolo("KET02");
                    selectItemQuantity_ = offerProp_.GetQuantity();
                    selectItemPrice_ = offerProp_.GetPrice();
                    selectItemComment_ = offerProp_.GetComment();
                    if (selectItemComment_ == null)
                    {
                        selectItemComment_ = string.Empty;
                    }
                    
                    offerProp_.SetConfirm(true);
                    SetupStep(Step.Bazaar_ItemOfferConfirm);
                }
                break;

            case Step.Bazaar_ItemOfferConfirm:
                if (dlgWin_.IsDialogEnd()) {
                    if (dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo && dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
                        SetupStep(Step.Bazaar_ItemOfferExecute);
                    } else {
                        // Declining leaves confirm mode and returns to the editable form.
                        // offerProp_ is not reset, so the entered values stay.
                        offerProp_.SetConfirm(false);
                        SetupStep(Step.Bazaar_ItemOfferProperty);
                    }
                } else if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    SetupAndChangeStepToItemDetail();
                }
                break;

            // One execute step serves bid, offer and claim. A bid buys the selected listing by its
            // ArticleKey, which is null when no equipment data was selected. Otherwise step_
            // decides. ClaimExecute claims the listing by ArticleKey; any other step offers
            // selectItemID_ in this town with the chosen quantity, price, comment and key.
            case Step.Bazaar_ItemBidExecute:
            case Step.Bazaar_ItemOfferExecute:
            case Step.Bazaar_ItemClaimExecute:
                switch (subStep_) {
                case 0:
                    if (GameSave.IsPlayerIDValid()) {
                        NetRequest req;
                        if (selectBazaarActionType_ == BazaarActionType.Bid) {
                            req = NetRequestFactory.BuildBuyExchangeItemRequest(GameSave.PlayerID,
                                selectItemEquip_ != null ? selectItemEquip_.ArticleKey : null);
                        } else {
                            if (step_ == Step.Bazaar_ItemClaimExecute) {
                                req = NetRequestFactory.BuildClaimExchangeItemRequest(GameSave.PlayerID,
                                    selectItemEquip_ != null ? selectItemEquip_.ArticleKey : null);
                            } else {
                                TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownType(townType_);
                                req = NetRequestFactory.BuildOfferExchangeItemRequest(GameSave.PlayerID,
                                    townInfo.townID, selectItemID_, selectItemQuantity_, selectItemPrice_, selectItemComment_, selectItemKey_);
                            }
                        }
                        req.Block = true;
                        // On success, events and completed quests are applied. The four exchange
                        // counters are overwritten with the server values, each only when present
                        // and only if the local player exists.
                        req.Callback += (response) => {
                            if (response.ContainsKey("event") && response["event"] != null) {
                                TimelineDataHelper.AddTimelineToReceiveTimelines(response["event"] as System.Collections.IDictionary, true);
                            }
                            if (response.ContainsKey("completedQuests") && response["completedQuests"] != null) {
                                // Add completedQuests
                                PlayerDataHelper.ParseCompletedQuestsToMyPlayer(response["completedQuests"] as System.Collections.IList);
                            }
                            // Overwrite trade counters
                            PlayerData myPlayerData = PlayerMng.GetInstance().MyPlayer;
                            if (myPlayerData != null) {
                                if (response.ContainsKey("exchangeOffers") && response["exchangeOffers"] != null) {
                                    myPlayerData.ExchangeOffers = int.Parse(response["exchangeOffers"].ToString());
                                }
                                if (response.ContainsKey("exchangePurchases") && response["exchangePurchases"] != null) {
                                    myPlayerData.ExchangePurchases = int.Parse(response["exchangePurchases"].ToString());
                                }
                                if (response.ContainsKey("goldEarnedAtExchange") && response["goldEarnedAtExchange"] != null) {
                                    myPlayerData.GoldEarnedAtExchange = int.Parse(response["goldEarnedAtExchange"].ToString());
                                }
                                if (response.ContainsKey("goldSpentAtExchange") && response["goldSpentAtExchange"] != null) {
                                    myPlayerData.GoldSpentAtExchange = int.Parse(response["goldSpentAtExchange"].ToString());
                                }
                            }
                            TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                            townSeqObj.SetupInventoryList();
                            ChangeSubStep(10);
                        };
                        // An error skips the fade and log and jumps to sub-step 20, which reloads
                        // the bazaar.
                        req.ErrorCallback += (response) => {
                            ChangeSubStep(20);
                        };
                        NetServiceLocator.GetService().SendRequest(req);
                        ChangeSubStep(1);
                    } else {
                        ChangeSubStep(10);
                    }
                    break;
                case 1:
                    // wait
                    break;
                case 10:
                    FadeMng.GetInstance().StartFade(-0.5f, 16);
                    ChangeSubStep(11);
                    break;
                case 11:
                    if (! FadeMng.GetInstance().IsFading()) {
                        // The log variant depends on the path. isClaim is true only for the claim
                        // step, and isExpired is read from the selected listing only when
                        // claiming.
                        var isClaim = (step_ == Step.Bazaar_ItemClaimExecute);
                        var isExpired = isClaim ? (selectItemEquip_ != null ? selectItemEquip_.Expired : false) : false;
                        SetupBidOfferItemLog(selectBazaarActionType_, isClaim, isExpired);
                        SetLogFront(true);
                        ChangeSubStep(12);
                    }
                    break;
                case 12:
                    if (! IsLogExist()) {
                        SetLogFront(false);
                        FadeMng.GetInstance().StartFade(0.0f, 16);
                        ChangeSubStep(13);
                    }
                    break;
                case 13:
                    if (! FadeMng.GetInstance().IsFading()) {
                        ChangeSubStep(20);
                    }
                    break;
                // Sub-step 20 reloads the screen the action came from. Bids clear the filtered
                // flag and rerun the three-category fetch. Offers and claims fetch the player's
                // listings again.
                case 20:
                    if (selectBazaarActionType_ == BazaarActionType.Bid) {
                        isBazaarFiltered_ = false;
                        SetupStep(Step.Bazaar_ItemBidPrepare);
                    } else {
                        SetupStep(Step.Bazaar_ItemOfferPrepare);
                    }
                    break;
                default:
                    break;
                }
                break;

            // The bank step only clears the scroll position and opens the gold list.
            case Step.Bank_Prepare:
                scrollInfo_.Clear();
                SetupStep(Step.Bank_GoldQuantity);
                break;

            case Step.Bank_GoldQuantity:
                if (stockList_.IsDecide()) {
                    stockList_.ResetDecide();
                    SoundManager.Play("KET01");
                    // The row's item ID is what Bank_GoldBuyExecute later passes to
                    // BillingServiceLocator's Purchase.
                    selectItemID_ = stockList_.GetResultItemID();
                    SetupStep(Step.Bank_GoldBuyConfirm);
                }
                break;

            case Step.Bank_GoldBuyConfirm:
                if (dlgWin_.IsDialogEnd()) {
                    if (dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo && dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
                        SetupStep(Step.Bank_GoldBuyExecute);
                    } else {
                        SetupStep(Step.Bank_GoldQuantity);
                    }
                }
                break;

            // Starts Purchase and returns to the list on the next call; the purchase result is not
            // awaited in this method. With no valid player ID nothing is bought.
            case Step.Bank_GoldBuyExecute:
                switch (subStep_) {
                case 0:
                    if (GameSave.IsPlayerIDValid()) {
                        BillingServiceLocator.GetService().Purchase(selectItemID_);
                        ChangeSubStep(1);
                    } else {
                        ChangeSubStep(10);
                    }
                    break;
                case 1:
                    ChangeSubStep(10);
                    break;
                case 10:
                    SetupStep(Step.Bank_GoldQuantity);
                    break;
                default:
                    break;
                }
                break;

            // The chosen quest is pushed onto selectItemQuestsForDetail_, so detail views can
            // stack, and Guild_RewardClaimExecute claims the one on top. A row whose ID has no
            // QuestData is ignored.
            case Step.Guild_QuestSelect:
                if (stockList_.IsDecide()) {
                    stockList_.ResetDecide();
                    SoundManager.Play("KET01");
                    QuestData questData = DataLoader.GetData<QuestData>(stockList_.GetResultItemID());
                    if (questData != null) {
                        selectItemQuestsForDetail_.Push(questData);
                        SetupAndChangeStepToQuestDetail();
                    }
                } else if (stockList_.IsIconButtonDecide()) {
                    stockList_.ResetIconButtonDecide();
                    SetupAndChangeStepToItemDetail(true);
                }
                break;

            case Step.Guild_RewardClaimExecute:
                switch (subStep_) {
                case 0:
                    // The chain ID is looked up from the top quest's ID. If either ID is missing,
                    // a warning is logged and the step returns to quest detail without sending
                    // anything. The callback updates gold, adds each new equipment record, adds a
                    // plain item by ID and quantity, and then updates quest progress.
                    PlayerData playerData = PlayerMng.GetInstance().MyPlayer;
                    string chainID = null;
                    string questID = null;
                    if (selectItemQuestsForDetail_.Count > 0) {
                        QuestData questData = selectItemQuestsForDetail_.Peek();
                        if (questData != null) {
                            chainID = QuestDataHelper.GetQuestChainIDByQuestID(questData.ID);
                            questID = questData.ID;
                        }
                    }
                    if (string.IsNullOrEmpty(chainID) || string.IsNullOrEmpty(questID)) {
                        solritor.Debug.Warning("ShopScene: invalid chain id \"" + chainID + "\" quest id \"" + questID + "\"");
                        SetupStep(Step.Common_QuestDetail);
                    } else {
                        var req = NetRequestFactory.BuildClaimQuestRewardRequest(GameSave.PlayerID, chainID, questID);
                        req.Block = true;
                        req.Callback += (response) => {
                            if (response.ContainsKey("gold") && response["gold"] != null) {
                                InventoryData.Inventory.Gold = Convert.ToInt32(response["gold"].ToString());
                            }
                            if (response.ContainsKey("newEquipment") && response["newEquipment"] != null) {
                                var equipsDic = response["newEquipment"] as IDictionary<string, object>;
                                if (equipsDic != null) {
                                    foreach (var entry in equipsDic) {
                                        InventoryData.Inventory.AddEquipment(entry.Value as IDictionary<string, object>);
                                    }
                                }
                            }
                            if (response.ContainsKey("item") && response["item"] != null &&
                                response.ContainsKey("quantity") && response["quantity"] != null) {
                                InventoryData.Inventory.IncPossessNum(
                                    response["item"].ToString(),
                                    Convert.ToInt32(response["quantity"].ToString()));
                            }
                            // Update quest status
                            if (playerData != null) {
                                // Quest progress is moved locally. The chain whose current quest
                                // is the claimed one is found, its entry is removed and replaced
                                // by nextQuest when given, and the claimed quest is appended to
                                // that chain's cleared list. For example, CurrentQuests {c1: q3},
                                // claiming q3 with nextQuest q4, gives {c1: q4}, and
                                // ClearedQuests[c1] gains q3. With no matching chain, only the
                                // CompletedQuests removal applies.
                                string chainIDKeyEntry = null;
                                foreach (var entry in playerData.CurrentQuests) {
                                    if (entry.Value == questID) {
                                        chainIDKeyEntry = entry.Key;
                                        break;
                                    }
                                }
                                if (! string.IsNullOrEmpty(chainIDKeyEntry)) {
                                    playerData.CurrentQuests.Remove(chainIDKeyEntry);
                                    if (response.ContainsKey("nextQuest") && response["nextQuest"] != null) {
                                        playerData.CurrentQuests.Add(chainIDKeyEntry, response["nextQuest"].ToString());
                                    }
                                }
                                if (! string.IsNullOrEmpty(chainIDKeyEntry)) {
                                    if (! playerData.ClearedQuests.ContainsKey(chainIDKeyEntry)) {
                                        playerData.ClearedQuests.Add(chainIDKeyEntry, new List<string>());
                                    }
                                    playerData.ClearedQuests[chainIDKeyEntry].Add(questID);
                                }
                                if (playerData.CompletedQuests.Contains(questID)) {
                                    playerData.CompletedQuests.Remove(questID);
                                }
                                if (response.ContainsKey("completedQuests") && response["completedQuests"] != null) {
                                    // Add completedQuests
                                    PlayerDataHelper.ParseCompletedQuestsToMyPlayer(response["completedQuests"] as System.Collections.IList);
                                }
                            }
                            // When present, the quest display is marked cleared with no claimable
                            // reward before the clear effect starts.
                            if (questDisp_ != null) {
                                questDisp_.SetCleared(true);
                                questDisp_.SetRewardClaimable(false);
                            }
                            ChangeSubStep(10);
                        };
                        NetServiceLocator.GetService().SendRequest(req);
                        ChangeSubStep(1);
                    }
                    break;
                case 1:
                    // wait
                    break;
                // Starts EffectTelop.QuestClear and waits for EffectTelop.IsEnd before returning
                // to the quest detail.
                case 10:
                    EffectTelop.QuestClear();
                    ChangeSubStep(11);
                    break;
                case 11:
                    if (EffectTelop.IsEnd()) {
                        SetupStep(Step.Common_QuestDetail);
                    }
                    break;
                default:
                    break;
                }
                break;

            // The church step only clears the scroll position and opens the job list.
            case Step.Church_Prepare:
                scrollInfo_.Clear();
                SetupStep(Step.Church_JobSelect);
                break;

            case Step.Church_JobSelect:
                if (stockList_.IsDecide()) {
                    stockList_.ResetDecide();
                    if (! stockList_.IsResultItemGrayOut()) {
                        SoundManager.Play("KET01");
                        // The chosen row stays highlighted while the confirm dialog is open.
                        // Grayed-out jobs cannot be picked.
                        stockList_.SetHighlightItemIndex(stockList_.GetResultItemIndex());
                        selectJob_ = stockList_.GetResultItemJob();
                        SetupStep(Step.Church_JobChangeConfirm);
                    }
                }
                break;

            case Step.Church_JobChangeConfirm:
                if (dlgWin_.IsDialogEnd()) {
                    if (dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo && dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
                        SetupStep(Step.Church_JobChangeExecute);
                    } else {
                        SetupStep(Step.Church_JobSelect);
                    }
                }
                break;

            // Switching jobs also swaps equipment. The current job's equipped set is saved to
            // GameSave under the old job. The set saved for the new job is then loaded and applied
            // to the inventory before the request goes out, and the same IDs and keys are sent
            // with it.
            case Step.Church_JobChangeExecute:
                switch (subStep_) {
                case 0:
                    if (GameSave.IsPlayerIDValid()) {
                        PlayerData playerData = PlayerMng.GetInstance().MyPlayer;
                        if (playerData != null) {
                            GameSave.SetEquippedEquipments(playerData.Job, InventoryData.Inventory.GetEquippedEquipmentsForSave());
                        }
                        var lastEquips = GameSave.GetEquippedEquipments(selectJob_) as Dictionary<string, object>;
                        var bodyID = string.Empty;
                        var bodyKey = string.Empty;
                        var leftHandID = string.Empty;
                        var leftHandKey = string.Empty;
                        var rightHandID = string.Empty;
                        var rightHandKey = string.Empty;
                        if (lastEquips != null) {
                            var equipID = string.Empty;
                            var equipKey = string.Empty;
                            // Each slot is restored only when both its ID and key were saved and
                            // InventoryData still finds that equipment; otherwise the slot stays
                            // empty. For example, a saved body piece that has since been sold
                            // leaves bodyID and bodyKey empty.
                            if (lastEquips.ContainsKey("bodyID") && lastEquips["bodyID"] != null && lastEquips.ContainsKey("bodyKey") && lastEquips["bodyKey"] != null) {
                                equipID = lastEquips["bodyID"].ToString();
                                equipKey = lastEquips["bodyKey"].ToString();
                                if (InventoryData.Inventory.SearchEquipmentData(equipID, equipKey) != null) {
                                    bodyID = equipID;
                                    bodyKey = equipKey;
                                }
                            }
                            if (lastEquips.ContainsKey("leftHandID") && lastEquips["leftHandID"] != null && lastEquips.ContainsKey("leftHandKey") && lastEquips["leftHandKey"] != null) {
                                equipID = lastEquips["leftHandID"].ToString();
                                equipKey = lastEquips["leftHandKey"].ToString();
                                if (InventoryData.Inventory.SearchEquipmentData(equipID, equipKey) != null) {
                                    leftHandID = equipID;
                                    leftHandKey = equipKey;
                                }
                            }
                            if (lastEquips.ContainsKey("rightHandID") && lastEquips["rightHandID"] != null && lastEquips.ContainsKey("rightHandKey") && lastEquips["rightHandKey"] != null) {
                                equipID = lastEquips["rightHandID"].ToString();
                                equipKey = lastEquips["rightHandKey"].ToString();
                                if (InventoryData.Inventory.SearchEquipmentData(equipID, equipKey) != null) {
                                    rightHandID = equipID;
                                    rightHandKey = equipKey;
                                }
                            }
                        }
                        var equippedEquipments = InventoryData.Inventory.MakeEquippedEquipmentsForSave(
                            bodyID, bodyKey, leftHandID, leftHandKey, rightHandID, rightHandKey) as Dictionary<string, object>;
                        InventoryData.Inventory.ApplyEquippedEquipmentsForSave(equippedEquipments);
                        var req = NetRequestFactory.BuildChangeJobRequest(GameSave.PlayerID, selectJob_,
                            rightHandID, rightHandKey, leftHandID, leftHandKey, bodyID, bodyKey);
                        req.Block = true;
                        // On success, the job is set on the local player and equipment is applied
                        // again. The replica party is saved, the avatar refreshed and the job list
                        // rebuilt before the change-job log plays. AddTimelineToReceiveTimelines
                        // gets false here where the other flows pass true.
                        req.Callback += (response) => {
                            if (response.ContainsKey("event") && response["event"] != null) {
                                TimelineDataHelper.AddTimelineToReceiveTimelines(response["event"] as System.Collections.IDictionary, false);
                            }
                            if (playerData != null) {
                                playerData.Job = selectJob_;
                                InventoryData.Inventory.ApplyEquipmentsToPlayer(playerData);
                            }
                            PlayerDataHelper.SaveReplicaParty();
                            TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                            townSeqObj.NotifyRefreshAvatarModel();
                            stockList_.SetupMode(ShopStockList.Mode.Church_JobSelect, townType_, spotType_,
                                null, null, null, null, null, null, 1, 0);
                            townSeqObj.SetupInventoryList();
                            ChangeSubStep(10);
                        };
                        NetServiceLocator.GetService().SendRequest(req);
                        ChangeSubStep(1);
                    } else {
                        ChangeSubStep(10);
                    }
                    break;
                case 1:
                    // wait
                    break;
                case 10:
                    FadeMng.GetInstance().StartFade(-0.5f, 16);
                    ChangeSubStep(11);
                    break;
                case 11:
                    if (! FadeMng.GetInstance().IsFading()) {
                        SetupChangeJobLog();
                        SetLogFront(true);
                        ChangeSubStep(12);
                    }
                    break;
                case 12:
                    if (! IsLogExist()) {
                        SetLogFront(false);
                        FadeMng.GetInstance().StartFade(0.0f, 16);
                        ChangeSubStep(13);
                    }
                    break;
                case 13:
                    if (! FadeMng.GetInstance().IsFading()) {
                        SetupStep(Step.Church_JobSelect);
                    }
                    break;
                default:
                    break;
                }
                break;

            // Entered when a buy, bid or claim would not fit. The confirm dialog comes first. On
            // acceptance, 100 or more gold sends the slot request, and less offers a gold
            // purchase. Each exit resets the stock list's decisions and returns to prevStep_,
            // which the calling step set.
            case Step.Common_AddInventorySlot:
                switch (subStep_) {
                case 0:
                    StartAddSlotConfirmDialog(false);
                    ChangeSubStep(1);
                    break;
                case 1:
                    if (dlgWin_.IsDialogEnd()) {
                        if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
                            if (InventoryData.Inventory.Gold >= 100) {
                                ChangeSubStep(30);
                            } else {
                                ChangeSubStep(10);
                            }
                        } else {
                            stockList_.ResetAllDecide();
                            SetupStep(prevStep_);
                        }
                    }
                    break;
                case 10:
                    // The gold purchase offer needs a non-empty product list. Without one, a
                    // warning is logged and the flow returns.
                    var productList = BillingServiceLocator.GetService().GetProductList();
                    if (productList != null && productList.Count > 0) {
                        FollowUty.StartBuyGoldConfirmDialog(dlgWin_);
                        ChangeSubStep(11);
                    } else {
                        solritor.Debug.Warning("ShopScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
                        stockList_.ResetAllDecide();
                        SetupStep(prevStep_);
                    }
                    break;
                case 11:
                    if (dlgWin_.IsDialogEnd()) {
                        // An empty product ID from the dialog is treated as declining the
                        // purchase.
                        productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);
                        if (!string.IsNullOrEmpty(productID_)) {
                            ChangeSubStep(20);
                        } else {
                            stockList_.ResetAllDecide();
                            SetupStep(prevStep_);
                        }
                    }
                    break;
                case 20:
                    // The purchase is started and the flow returns at once, without sending the
                    // slot request on this path.
                    BillingServiceLocator.GetService().Purchase(productID_);
                    stockList_.ResetAllDecide();
                    SetupStep(prevStep_);
                    break;
                case 30:
                    // Asks for 5 more inventory slots. The callback stores the server's slot count
                    // and gold and rebuilds the inventory list before the notice dialog. An error
                    // returns to prevStep_ with no notice.
                    var req = NetRequestFactory.BuildAddInventorySlotsRequest(GameSave.PlayerID, 5);
                    req.Block = true;
                    req.Callback += (response) => {
                        if (response.ContainsKey("size") && response["size"] != null) {
                            InventoryData.Inventory.SlotNum = Convert.ToInt32(response["size"].ToString());
                        }
                        if (response.ContainsKey("gold") && response["gold"] != null) {
                            InventoryData.Inventory.Gold = Convert.ToInt32(response["gold"].ToString());
                        }
                        TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                        townSeqObj.SetupInventoryList();
                        ChangeSubStep(40);
                    };
                    req.ErrorCallback += (response) => {
                        // no money or unknown error
                        stockList_.ResetAllDecide();
                        SetupStep(prevStep_);
                    };
                    NetServiceLocator.GetService().SendRequest(req);
                    ChangeSubStep(31);
                    break;
                case 31:
                    // wait
                    break;
                case 40:
                    StartAddSlotNotifyDialog();
                    ChangeSubStep(41);
                    break;
                case 41:
                    if (dlgWin_.IsDialogEnd()) {
                        stockList_.ResetAllDecide();
                        SetupStep(prevStep_);
                    }
                    break;
                default:
                    break;
                }
                break;

            // The button variant checks for 100 or more gold first and only then shows the confirm
            // dialog, passing true to StartAddSlotConfirmDialog. The rest matches
            // Common_AddInventorySlot, with its later sub-steps numbered 40, 41, 50 and 51.
            case Step.Common_AddInventorySlotByButton:
                switch (subStep_) {
                case 0:
                    if (InventoryData.Inventory.Gold >= 100) {
                        ChangeSubStep(30);
                    } else {
                        ChangeSubStep(10);
                    }
                    break;
                case 10:
                    var productList = BillingServiceLocator.GetService().GetProductList();
                    if (productList != null && productList.Count > 0) {
                        FollowUty.StartBuyGoldConfirmDialog(dlgWin_);
                        ChangeSubStep(11);
                    } else {
                        solritor.Debug.Warning("ShopScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
                        stockList_.ResetAllDecide();
                        SetupStep(prevStep_);
                    }
                    break;
                case 11:
                    if (dlgWin_.IsDialogEnd()) {
                        productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);
                        if (!string.IsNullOrEmpty(productID_)) {
                            ChangeSubStep(20);
                        } else {
                            stockList_.ResetAllDecide();
                            SetupStep(prevStep_);
                        }
                    }
                    break;
                case 20:
                    BillingServiceLocator.GetService().Purchase(productID_);
                    stockList_.ResetAllDecide();
                    SetupStep(prevStep_);
                    break;
                case 30:
                    StartAddSlotConfirmDialog(true);
                    ChangeSubStep(31);
                    break;
                case 31:
                    if (dlgWin_.IsDialogEnd()) {
                        if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
                            ChangeSubStep(40);
                        } else {
                            stockList_.ResetAllDecide();
                            SetupStep(prevStep_);
                        }
                    }
                    break;
                case 40:
                    var req = NetRequestFactory.BuildAddInventorySlotsRequest(GameSave.PlayerID, 5);
                    req.Block = true;
                    req.Callback += (response) => {
                        if (response.ContainsKey("size") && response["size"] != null) {
                            InventoryData.Inventory.SlotNum = Convert.ToInt32(response["size"].ToString());
                        }
                        if (response.ContainsKey("gold") && response["gold"] != null) {
                            InventoryData.Inventory.Gold = Convert.ToInt32(response["gold"].ToString());
                        }
                        TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                        townSeqObj.SetupInventoryList();
                        ChangeSubStep(50);
                    };
                    req.ErrorCallback += (response) => {
                        // no money or unknown error
                        stockList_.ResetAllDecide();
                        SetupStep(prevStep_);
                    };
                    NetServiceLocator.GetService().SendRequest(req);
                    ChangeSubStep(41);
                    break;
                case 41:
                    // wait
                    break;
                case 50:
                    StartAddSlotNotifyDialog();
                    ChangeSubStep(51);
                    break;
                case 51:
                    if (dlgWin_.IsDialogEnd()) {
                        stockList_.ResetAllDecide();
                        SetupStep(prevStep_);
                    }
                    break;
                default:
                    break;
                }
                break;

            // Buys one more bazaar offer slot, which needs 50 gold or more; otherwise the gold
            // purchase offer appears. On success the player's ExchangeSlots and gold take the
            // server values. The stock list is rebuilt in offer-list mode before the notice
            // dialog.
            case Step.Common_AddOfferSlotByButton:
                switch (subStep_) {
                case 0:
                    if (InventoryData.Inventory.Gold >= 50) {
                        ChangeSubStep(30);
                    } else {
                        ChangeSubStep(10);
                    }
                    break;
                case 10:
                    var productList = BillingServiceLocator.GetService().GetProductList();
                    if (productList != null && productList.Count > 0) {
                        FollowUty.StartBuyGoldConfirmDialog(dlgWin_);
                        ChangeSubStep(11);
                    } else {
                        solritor.Debug.Warning("ShopScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
                        stockList_.ResetAllDecide();
                        SetupStep(prevStep_);
                    }
                    break;
                case 11:
                    if (dlgWin_.IsDialogEnd()) {
                        productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);
                        if (!string.IsNullOrEmpty(productID_)) {
                            ChangeSubStep(20);
                        } else {
                            stockList_.ResetAllDecide();
                            SetupStep(prevStep_);
                        }
                    }
                    break;
                case 20:
                    BillingServiceLocator.GetService().Purchase(productID_);
                    stockList_.ResetAllDecide();
                    SetupStep(prevStep_);
                    break;
                case 30:
                    StartAddOfferSlotConfirmDialog();
                    ChangeSubStep(31);
                    break;
                case 31:
                    if (dlgWin_.IsDialogEnd()) {
                        if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
                            ChangeSubStep(40);
                        } else {
                            stockList_.ResetAllDecide();
                            SetupStep(prevStep_);
                        }
                    }
                    break;
                case 40:
                    var req = NetRequestFactory.BuildAddExchangeSlotsRequest(GameSave.PlayerID, 1);
                    req.Block = true;
                    req.Callback += (response) => {
                        PlayerData playerData = PlayerMng.GetInstance().MyPlayer;
                        if (response.ContainsKey("slots") && response["slots"] != null && playerData != null) {
                            playerData.ExchangeSlots = Convert.ToInt32(response["slots"].ToString());
                        }
                        if (response.ContainsKey("gold") && response["gold"] != null) {
                            InventoryData.Inventory.Gold = Convert.ToInt32(response["gold"].ToString());
                        }
                        stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemOfferList, townType_, spotType_, null, null, null, null, null, null, 1, 0);
                        ChangeSubStep(50);
                    };
                    req.ErrorCallback += (response) => {
                        // no money or unknown error
                        stockList_.ResetAllDecide();
                        SetupStep(prevStep_);
                    };
                    NetServiceLocator.GetService().SendRequest(req);
                    ChangeSubStep(41);
                    break;
                case 41:
                    // wait
                    break;
                case 50:
                    StartAddOfferSlotNotifyDialog();
                    ChangeSubStep(51);
                    break;
                case 51:
                    if (dlgWin_.IsDialogEnd()) {
                        stockList_.ResetAllDecide();
                        SetupStep(prevStep_);
                    }
                    break;
                default:
                    break;
                }
                break;

            // Shortens a running synthesis job, which needs 50 gold or more; otherwise the gold
            // purchase offer appears. The request names the selected slot with an argument of 1.
            // Its response replaces the stored slot entry, or adds it if missing, and reschedules
            // the completion notification from the new endTime.
            case Step.Common_ReduceTimeByButton:
                switch (subStep_) {
                case 0:
                    if (InventoryData.Inventory.Gold >= 50) {
                        ChangeSubStep(30);
                    } else {
                        ChangeSubStep(10);
                    }
                    break;
                case 10:
                    var productList = BillingServiceLocator.GetService().GetProductList();
                    if (productList != null && productList.Count > 0) {
                        FollowUty.StartBuyGoldConfirmDialog(dlgWin_);
                        ChangeSubStep(11);
                    } else {
                        solritor.Debug.Warning("ShopScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
                        stockList_.ResetAllDecide();
                        SetupStep(prevStep_);
                    }
                    break;
                case 11:
                    if (dlgWin_.IsDialogEnd()) {
                        productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);
                        if (!string.IsNullOrEmpty(productID_)) {
                            ChangeSubStep(20);
                        } else {
                            stockList_.ResetAllDecide();
                            SetupStep(prevStep_);
                        }
                    }
                    break;
                case 20:
                    BillingServiceLocator.GetService().Purchase(productID_);
                    stockList_.ResetAllDecide();
                    SetupStep(prevStep_);
                    break;
                case 30:
                    StartReduceTimeConfirmDialog();
                    ChangeSubStep(31);
                    break;
                case 31:
                    if (dlgWin_.IsDialogEnd()) {
                        if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
                            ChangeSubStep(40);
                        } else {
                            stockList_.ResetAllDecide();
                            SetupStep(prevStep_);
                        }
                    }
                    break;
                case 40:
                    var req = NetRequestFactory.BuildReduceSynthesisTimeRequest(GameSave.PlayerID,
                        ShopDataHelper.GetSlotID(shopID_, selectSynthType_, selectSlotIndex_), 1);
                    req.Block = true;
                    req.Callback += (response) => {
                        if (response.ContainsKey("gold") && response["gold"] != null) {
                            InventoryData.Inventory.Gold = Convert.ToInt32(response["gold"].ToString());
                        }
                        // response["result"] is synthesis result slot entry.
                        if (response.ContainsKey("result") && response["result"] != null) {
                            // Replacing or adding keeps a single stored entry per slot ID.
                            var slotID = ShopDataHelper.GetSlotID(shopID_, selectSynthType_, selectSlotIndex_);
                            if (InventoryData.Inventory.SynthesisResults.ContainsKey(slotID)) {
                                InventoryData.Inventory.SynthesisResults[slotID] =
                                    response["result"] as Dictionary<string, object>;
                            } else {
                                InventoryData.Inventory.SynthesisResults.Add(slotID,
                                    response["result"] as Dictionary<string, object>);
                            }
                            string townID = ((TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence()).GetTownScene().GetTownID();
                            DateTime timelineDateTime = TimelineDataHelper.GetDateTimeByNetString((response["result"] as Dictionary<string, object>)["endTime"].ToString());
                            NotificationServiceLocator.GetService().SynthesisComplete(townID, selectSynthType_, (response["result"] as Dictionary<string, object>)["resultID"].ToString(), timelineDateTime);
                        }
                        ChangeSubStep(50);
                    };
                    req.ErrorCallback += (response) => {
                        // no money or unknown error
                        stockList_.ResetAllDecide();
                        SetupStep(prevStep_);
                    };
                    NetServiceLocator.GetService().SendRequest(req);
                    ChangeSubStep(41);
                    break;
                case 41:
                    // wait
                    break;
                case 50:
                    StartReduceTimeNotifyDialog();
                    ChangeSubStep(51);
                    break;
                case 51:
                    if (dlgWin_.IsDialogEnd()) {
                        stockList_.ResetAllDecide();
                        SetupStep(prevStep_);
                    }
                    break;
                default:
                    break;
                }
                break;


            default:
                break;
            }
            
            // Incremented once per call after whichever case ran, including calls that only
            // waited.
            ++ subStepCount_;
        }
    }
}
