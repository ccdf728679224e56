/*
 * Runs the shop scene's state machine and its per-step UI setup. ProcState hands the current state
 * to its handler: ProcStart asks for the common town asset bundle and enters Load from the load
 * callback, ProcLoad creates the UI components and enters Enter, and ProcEnter starts the fade and
 * enters Main. SetupStep configures the banner, stock list, menu, sub menu and bid range for a
 * step and then records the step with ChangeStep. Selection fields such as selectSynthType_,
 * selectItemID_, selectItemKey_ and selectItemQuantity_ are shared state that these setups read to
 * decide which stock list mode and arguments to use.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Pelrania {
    // メインクラス
    public partial class ShopScene {

		// メイン遷移
		private void SetupStep(Step step) {
			// Every path through this switch falls through to ChangeStep at the end, because no
			// case returns early. Steps with empty cases, and any step value without a case, still
			// become the current step with their widgets left as they were. Confirmation steps
			// call SetupMode first and then pass GetModeSetupResult to a dialog, so the dialog is
			// built from the mode just configured.
			switch(step) {
				case Step.TopMenu: {
					// The top menu clears the banner message and fills the menu with the info for
					// the current town and spot.
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
					menu_.SetupShopInfo(townType_, spotType_);
				}
				break;
				case Step.Make_Prepare: {
				}
				break;
				case Step.Make_ItemSelect: {
					// The chosen synthesis type selects both the banner text and the list mode.
					// Alchemy and Synthesis share the Make_ItemSelect list mode and differ only in
					// their banner. Strengthen and Downgrade use their own enhance and decline
					// list modes.
					switch(selectSynthType_) {
						case SynthesisType.Alchemy: {
							banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Alchemy_ItemSelect);
							stockList_.SetupMode(ShopStockList.Mode.Make_ItemSelect, townType_, spotType_);
						}
						break;
						case SynthesisType.Synthesis: {
							banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Make_ItemSelect);
							stockList_.SetupMode(ShopStockList.Mode.Make_ItemSelect, townType_, spotType_);
						}
						break;
						case SynthesisType.Strengthen: {
							banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Enhance_ItemSelect);
							stockList_.SetupMode(ShopStockList.Mode.Enhance_ItemSelect, townType_, spotType_);
						}
						break;
						case SynthesisType.Downgrade: {
							banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Decline_ItemSelect);
							stockList_.SetupMode(ShopStockList.Mode.Decline_ItemSelect, townType_, spotType_);
						}
						break;
					}
				}
				break;
				case Step.Make_ItemQuantity: {
					// Only Alchemy and Strengthen have a quantity setup here, so for Synthesis or
					// Downgrade only the step changes. Strengthen also passes the selected item's
					// key and equip data.
					switch(selectSynthType_) {
						case SynthesisType.Alchemy: {
							banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Alchemy_ItemQuantity);
							stockList_.SetupMode(ShopStockList.Mode.Make_ItemQuantity, townType_, spotType_, selectItemID_);
						}
						break;
						case SynthesisType.Strengthen: {
							banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Enhance_ItemQuantity);
							stockList_.SetupMode(ShopStockList.Mode.Enhance_ItemQuantity, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_);
						}
						break;
					}
				}
				break;
				case Step.Make_ItemRecipe: {
					switch(selectSynthType_) {
						case SynthesisType.Alchemy:
						case SynthesisType.Synthesis: {
							banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Make_ItemRecipe);
							// The nulls fill the key, equip and second-item argument slots, and
							// selectItemQuantity_ is the quantity. The trailing 0 sits in the slot
							// that Bazaar_ItemOfferConfirm fills with selectItemPrice_.
							stockList_.SetupMode(ShopStockList.Mode.Make_ItemRecipe, townType_, spotType_, selectItemID_, null, null, null, null, null, selectItemQuantity_, 0);
							StartConfirmDialog(stockList_.GetModeSetupResult());
						}
						break;
						case SynthesisType.Strengthen: {
							banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Enhance_ItemRecipe);
							stockList_.SetupMode(ShopStockList.Mode.Enhance_ItemRecipe, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, null, null, null, selectItemQuantity_, 0);
							StartConfirmDialog(stockList_.GetModeSetupResult());
						}
						break;
					}
				}
				break;
				case Step.Make_ItemConfirm: {
					switch(selectSynthType_) {
						// Only Downgrade has a confirm setup here; the banner is cleared while its
						// dialog is shown.
						case SynthesisType.Downgrade: {
							banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
							stockList_.SetupMode(ShopStockList.Mode.Decline_ItemConfirm, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_);
							StartConfirmDialog(stockList_.GetModeSetupResult());
						}
						break;
					}
				}
				break;
				case Step.Make_ItemMakeExecute: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
				}
				break;
				case Step.Make_ItemClaimExecute: {
				}
				break;
				case Step.Make_Processing: {
					// Alchemy uses Make_ProgressAlchemy and every other type uses Make_Progress.
					// For example, Synthesis shows Make_Progress with both selected items and the
					// quantity.
					stockList_.SetupMode(selectSynthType_ == SynthesisType.Alchemy ? ShopStockList.Mode.Make_ProgressAlchemy : ShopStockList.Mode.Make_Progress, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, selectItemID2_, selectItemKey2_, selectItemEquip2_, selectItemQuantity_);
					// Processing and Processed (below) differ only in the SynthesisState given to
					// the sub menu for the slot at selectSlotIndex_.
					subMenu_.SetupShopInfo(townType_, spotType_, selectSynthType_, selectSlotIndex_, SynthesisState.Processing);
				}
				break;
				case Step.Make_Processed: {
					stockList_.SetupMode(selectSynthType_ == SynthesisType.Alchemy ? ShopStockList.Mode.Make_ProgressAlchemy : ShopStockList.Mode.Make_Progress, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, selectItemID2_, selectItemKey2_, selectItemEquip2_, selectItemQuantity_);
					subMenu_.SetupShopInfo(townType_, spotType_, selectSynthType_, selectSlotIndex_, SynthesisState.Processed);
				}
				break;
				case Step.Synthesis_ItemRecipe: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Synthesis_ItemSelect);
					stockList_.SetupMode(ShopStockList.Mode.Synthesis_ItemRecipe, townType_, spotType_, selectItemID_, selectItemKey_, null, selectItemID2_, selectItemKey2_, null);
					// The requirement info is set up only once both items are chosen. If either ID
					// is null or empty, the sub menu is left unchanged.
					if (string.IsNullOrEmpty(selectItemID_) == false && string.IsNullOrEmpty(selectItemID2_) == false) {
						subMenu_.SetupSynthesizeRequirementInfo(selectItemID_, selectItemKey_, selectItemID2_, selectItemKey2_);
					}
				}
				break;
				case Step.Synthesis_ItemSelect: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Synthesis_ItemSelect);
					// selectItemIndex_ says which slot is being picked. Index 0 passes the first
					// item first. Any other index swaps the pairs, so the slot being picked always
					// comes first: with A in slot 1 and B in slot 2, index 1 passes B and then A.
					if (selectItemIndex_ == 0) {
						stockList_.SetupMode(ShopStockList.Mode.Synthesis_ItemSelect, townType_, spotType_, selectItemID_, selectItemKey_, null, selectItemID2_, selectItemKey2_, null);
					}
					else {
						stockList_.SetupMode(ShopStockList.Mode.Synthesis_ItemSelect, townType_, spotType_, selectItemID2_, selectItemKey2_, null, selectItemID_, selectItemKey_, null);
					}
				}
				break;
				case Step.Synthesis_ItemPreviewPrepare: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
				}
				break;
				case Step.Synthesis_ItemPreview: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Synthesis_ItemPreview);
					// The preview and confirm steps make the same requirement call and differ only
					// in the last flag, false here and true on confirm.
					subMenu_.SetupSynthesizeRequirementInfo(selectItemID_, selectItemKey_, selectItemID2_, selectItemKey2_, true, false);
				}
				break;
				case Step.Synthesis_ItemConfirm: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Synthesis_ItemPreview);
					subMenu_.SetupSynthesizeRequirementInfo(selectItemID_, selectItemKey_, selectItemID2_, selectItemKey2_, true, true);
					// No SetupMode runs in this case, so the dialog gets the result of whichever
					// stock list mode was last set up.
					StartConfirmDialog(stockList_.GetModeSetupResult());
				}
				break;
				case Step.GoodsShop_Prepare: {
				}
				break;
				case Step.GoodsShop_ItemBuySelect: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.GoodsShop_ItemBuySelect);
					stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemBuySelect, townType_, spotType_);
				}
				break;
				case Step.GoodsShop_ItemBuyConfirm: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
					stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemBuyConfirm, townType_, spotType_, selectItemID_, selectItemKey_);
					StartItemBuySellConfirmDialog(stockList_.GetModeSetupResult());
				}
				break;
				case Step.GoodsShop_ItemBuyExecute: {
				}
				break;
				case Step.GoodsShop_ItemSellSelect: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.GoodsShop_ItemSellSelect);
					// isGoodsShopOnlyForSell_ is computed once in ProcStart, and when it is set
					// the sell list uses its own only-for-sell mode.
					if (isGoodsShopOnlyForSell_) {
						stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemSellSelect_OnlyForSell, townType_, spotType_);
					}
					else {
						stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemSellSelect, townType_, spotType_);
					}
				}
				break;
				case Step.GoodsShop_ItemSellQuantity: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.GoodsShop_ItemSellQuantity);
					stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemSellQuantity, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_);
				}
				break;
				case Step.GoodsShop_ItemSellConfirm: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
					stockList_.SetupMode(ShopStockList.Mode.GoodsShop_ItemSellConfirm, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, null, null, null, selectItemQuantity_);
					StartItemBuySellConfirmDialog(stockList_.GetModeSetupResult());
				}
				break;
				case Step.GoodsShop_ItemSellExecute: {
				}
				break;
				case Step.Bazaar_ItemBidPrepare: {
				}
				break;
				case Step.Bazaar_ItemBidSelect: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemBidSelect);
					stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidSelect, townType_, spotType_);
				}
				break;
				case Step.Bazaar_ItemBidSortOrder: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemBidSortOrder);
					// The sort key and the job (below) are passed to the stock list as their enum
					// names through ToString.
					stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidSortOrder, townType_, spotType_, selectBazaarSortKeyType_.ToString());
				}
				break;
				case Step.Bazaar_ItemBidSortOrder_EquipLevel: {
					stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidSortOrder_EquipLevel, townType_, spotType_, selectBazaarSortJob_.ToString());
				}
				break;

				case Step.Bazaar_ItemBidFilter_TopMenu: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemBidFilter_TopMenu);
					menu_.SetupBazaarFilterInfo(townType_, spotType_);
				}
				break;
				case Step.Bazaar_ItemBidFilter: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemBidFilter);

					stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter, townType_, spotType_, selectItemID_);
				}
				break;
				case Step.Bazaar_ItemBidFilter_Range: {
					int minRange, maxRange;

					// The bounds for the selected filter key come from the bazaar filter setting
					// and are applied to the bid range widget, maximum first, then minimum.
					BazaarData.Bazaar.FilterSetting.GetRange(selectBazaarFilterKeyType_, out minRange, out maxRange);
					bidRange_.SetMaximum(maxRange);
					bidRange_.SetMinimum(minRange);
				}
				break;
				case Step.Bazaar_ItemBidFilter_EquipItemType: {
					stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_EquipItemType, townType_, spotType_, selectItemID_);
				}
				break;
				case Step.Bazaar_ItemBidFilter_Essence: {
					stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_Essence, townType_, spotType_, selectItemID_);
				}
				break;
				case Step.Bazaar_ItemBidFilter_Skill: {
					stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_Skill, townType_, spotType_);
				}
				break;
				case Step.Bazaar_ItemBidFilter_EquipLevel: {
					stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_EquipLevel, townType_, spotType_);
				}
				break;
				case Step.Bazaar_ItemBidFilter_EquipLevel_Range: {
					int minRange, maxRange;

					// The equip level bounds depend on selectBazaarSortJob_, the same job field
					// that the sort-order equip level step passes.
					BazaarData.Bazaar.FilterSetting.GetEquipLevels(selectBazaarSortJob_, out minRange, out maxRange);
					bidRange_.SetMaximum(maxRange);
					bidRange_.SetMinimum(minRange);
				}
				break;
				case Step.Bazaar_ItemBidFilter_Resist: {
					stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_Resist, townType_, spotType_);
				}
				break;
				case Step.Bazaar_ItemBidFilter_Resist_SkillElement: {
					var skillElement = string.Empty;
					// An index at or past ResistanceStrings.Count falls back to an empty string
					// instead of indexing the list. With three strings, index 3 passes "".
					if (selectItemIndex_ < BazaarData.Bazaar.FilterSetting.ResistanceStrings.Count) {
						skillElement = BazaarData.Bazaar.FilterSetting.ResistanceStrings[selectItemIndex_];
					}
					stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidFilter_Resist_SkillElement, townType_, spotType_, skillElement);
				}
				break;

				case Step.Bazaar_ItemBidSearch: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
				}
				break;
				case Step.Bazaar_ItemBidConfirm: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
					stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemBidConfirm, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_);
					StartItemBidOfferConfirmDialog(stockList_.GetModeSetupResult());
				}
				break;
				case Step.Bazaar_ItemBidExecute: {
				}
				break;
				case Step.Bazaar_ItemOfferPrepare: {
				}
				break;
				case Step.Bazaar_ItemOfferList: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemOfferList);
					stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemOfferList, townType_, spotType_);
				}
				break;
				case Step.Bazaar_ItemOfferSelect: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemOfferSelect);
					stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemOfferSelect, townType_, spotType_);
				}
				break;
				case Step.Bazaar_ItemOfferProperty: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bazaar_ItemOfferProperty);
					stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemOfferProperty, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_);
					// Besides the item's stock list mode, the offer property step also fills the
					// sub menu with the bazaar offer info.
					subMenu_.SetupBazaarOfferInfo();
				}
				break;
				case Step.Bazaar_ItemOfferConfirm: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
					// This is the only setup that passes both a quantity and selectItemPrice_ in
					// the last two slots.
					stockList_.SetupMode(ShopStockList.Mode.Bazaar_ItemOfferConfirm, townType_, spotType_, selectItemID_, selectItemKey_, selectItemEquip_, null, null, null, selectItemQuantity_, selectItemPrice_);
					StartItemBidOfferConfirmDialog(stockList_.GetModeSetupResult());
				}
				break;
				case Step.Bazaar_ItemOfferExecute: {
				}
				break;
				case Step.Bazaar_ItemClaimExecute: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.None);
				}
				break;
				case Step.Bank_Prepare: {
				}
				break;
				case Step.Bank_GoldQuantity: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Bank_GoldQuantity);
					stockList_.SetupMode(ShopStockList.Mode.Bank_GoldQuantity, townType_, spotType_);
				}
				break;
				case Step.Bank_GoldBuyConfirm: {
					// Gold purchase and job change (below) open their own confirm dialogs without
					// setting up the stock list first.
					StartBuyGoldConfirmDialog();
				}
				break;
				case Step.Bank_GoldBuyExecute: {
				}
				break;
				case Step.Guild_QuestSelect: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Guild_QuestSelect);
					if (isGuildCleared_) {
						stockList_.SetupMode(ShopStockList.Mode.Guild_QuestSelect_Cleared, townType_, spotType_);
					}
					else {
						stockList_.SetupMode(ShopStockList.Mode.Guild_QuestSelect_Current, townType_, spotType_);
					}
				}
				break;
				case Step.Guild_RewardClaimExecute: {
				}
				break;
				case Step.Church_Prepare: {
				}
				break;
				case Step.Church_JobSelect: {
					banner_.SetBannerMessageMode(ShopBanner.BannerMessageMode.Church_JobSelect);
					stockList_.SetupMode(ShopStockList.Mode.Church_JobSelect, townType_, spotType_);
				}
				break;
				case Step.Church_JobChangeConfirm: {
					StartChangeJobConfirmDialog();
				}
				break;
				case Step.Church_JobChangeExecute: {
				}
				break;

				// Common
				case Step.Common_AddInventorySlot:
				// The common steps need no widget setup of their own; like every other step, they
				// only reach ChangeStep below.
				case Step.Common_AddInventorySlotByButton:
				case Step.Common_AddOfferSlotByButton:
				case Step.Common_ReduceTimeByButton:
				case Step.Common_ItemDetail:
				case Step.Common_QuestDetail: {
				}
				break;
			}

			// This runs after the case's widget setup, so the new step is recorded only once the
			// banner and lists match it.
			ChangeStep(step);
		}

		// サブ遷移
		private void ChangeSubStep(int subStep) {
			// The counter is reset to 0 whenever the sub step is set, even if the value is
			// unchanged.
			subStep_		= subStep;
			subStepCount_	= 0;
		}

		// 各状態毎の処理
		private void ProcState() {
			// Runs the handler for the current state once per call; a state without a case does
			// nothing.
			switch(state_) {
				case State.Start: {
					ProcStart();
				}
				break;
				case State.Load: {
					ProcLoad();
				}
				break;
				case State.Enter: {
					ProcEnter();
				}
				break;
				case State.Main: {
					ProcMain();
				}
				break;
				case State.Leave: {
					ProcLeave();
				}
				break;
				case State.Unload: {
					ProcUnload();
				}
				break;
				case State.End: {
					ProcEnd();
				}
				break;
			}
		}

		// 状態: 開始
		private void ProcStart() {
			shopID_						= ShopDataHelper.GetShopID(townType_, spotType_);
			// Sell-only mode applies only to the goods shop, and only when the inventory reports
			// IsUsedSlotOver.
			isGoodsShopOnlyForSell_		= (spotType_ == SpotType.GoodsShop && InventoryData.Inventory.IsUsedSlotOver ());
			// The bank starts at Bank_Prepare, the church at Church_Prepare, and every other spot
			// at TopMenu.
			var step = Step.TopMenu;
			if (spotType_ == SpotType.Bank) {
				step = Step.Bank_Prepare;
			}
			else if (spotType_ == SpotType.Church) {
				step = Step.Church_Prepare;
			}
			// ChangeStep is used instead of SetupStep, so only the step is recorded; the widgets
			// that SetupStep configures are created later in ProcLoad.
			ChangeStep(step);

			FadeMng.GetInstance().SetFadeRatio(-1.0f);

			// The Load state is entered from the callback, so ProcLoad runs only after the common
			// town bundle is in memory.
			DataLoader.LoadAssetBundleIntoMemory("town_Common", () => {
				ChangeState(State.Load);
			});
		}

		// 状態：ロード
		private void ProcLoad() {
			// All widgets are created here, before the SetupStep calls below configure them.
			CreateLog();
			CreateBanner();
			CreateInventoryBanner();
			CreateMenu();
			CreateStockList();
			CreateSubMenu();
			CreateBidRange();
			CreateOfferProperty();
			CreateSnapshotDisplay();
			CreateItemDisplay();
			CreateQuestDisplay();
			CreateBg();
			CreateDialogWindow();
			CreateTagParser();

			// A sell-only goods shop skips the TopMenu chosen in ProcStart. It sets the action to
			// Sell, clears the scroll info and opens the sell list directly.
			if (SpotType.GoodsShop == spotType_ && isGoodsShopOnlyForSell_) {
				selectGoodsShopActionType_ = GoodsShopActionType.Sell;
				scrollInfo_.Clear();
				SetupStep(Step.GoodsShop_ItemSellSelect);
			}
			else if (spotType_ == SpotType.Guild) {
				// The guild opens on the current quests, since isGuildCleared_ is reset to false
				// before its quest select step.
				isGuildCleared_ = false;
				SetupStep(Step.Guild_QuestSelect);
			}

			// The explicit cast throws InvalidCastException if the current sequence is not a
			// TownSeqObj.
			TownSeqObj t_sequeObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			t_sequeObj.PlayBGM(true);

			ChangeState(State.Enter);
		}

		// 状態: 入場
		private void ProcEnter() {
			// Sub step 0 starts the fade and switches to Main in the same call. Sub step 1 polls
			// IsFading and switches to Main only once the fade has finished.
			switch(subStep_) {
				// 初期化
				case 0: {
					FadeMng.GetInstance().StartFade(0, 16);
					ChangeState(State.Main);
				}
				break;
				// フェード完了待ち
				case 1: {
					if (FadeMng.GetInstance().IsFading() == false) {
						ChangeState(State.Main);
					}
				}
				break;
			}
		}
	}
}
