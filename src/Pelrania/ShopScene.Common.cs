/*
 * Runs the closing states of the shop scene's state machine, builds every confirmation and
 * notification dialog the shop shows, owns the text tag parser, and answers view queries from
 * other code. Leaving is split into sub-steps: the first starts a fade and stops the BGM, and a
 * later call switches to the town once the fade ends. Unloading destroys each display part,
 * releases the shared asset bundle and then moves through End back to None. Each Start*Dialog
 * method reads the current selection fields and, where one is given, a ModeSetupResult, fills
 * preset text slots on dlgWin_, and starts the dialog with a fixed layout. The Is*Viewing methods
 * derive their answers from state_, step_, selectSynthType_ and a few flags.
 */
using System;
using UnityEngine;

namespace Pelrania
{
	public partial class ShopScene
	{
		////////////////////////////////////////////////

		private enum BazaarActionType
		{
			/// <summary>
			/// Only Bid is tested in StartItemBidOfferConfirmDialog; every other value, Offer
			/// included, takes the seller-side branch there. Num is a count entry, not an action.
			/// </summary>
			Bid = 0,
			Offer,
			Num,
		}

		/// <summary>
		/// StartItemBuySellConfirmDialog compares only against Buy, so any other value picks the
		/// sell messages. Num is a count entry.
		/// </summary>
		private enum GoodsShopActionType
		{
			Buy = 0,
			Sell,
			Num,
		}

		/// <summary>
		/// ProcUnload moves to End and ProcEnd moves back to None, so None marks both the state
		/// before initialisation and the state after teardown.
		/// </summary>
		private enum State
		{
			None = 0,   // 初期化前
			Start,      // 開始
			Load,       // アセット読み込み
			Enter,      // 初期化
			Main,       // メイン
			Leave,      // 終了
			Unload,     // アセット破棄
			End,        // 破棄後
			Num,
		}

		/// <summary>
		/// Values are stored in the int subStep_ and read back through casts in ProcLeave.
		/// </summary>
		private enum LeaveSubStep
		{
			WaitTransitionFadeOut = 0,
			WaitBgmStop,
		}

		////////////////////////////////////////////////

		private void ProcLeave()
		{
			// The first sub-step runs once: it issues the fade and BGM stop, then advances the
			// sub-step so that later calls only poll. Both branches cast the current sequence to
			// TownSeqObj, so that sequence has to be a TownSeqObj or the explicit cast throws
			// InvalidCastException.
			switch (subStep_) {
			case (int)LeaveSubStep.WaitTransitionFadeOut: {
				TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
				FadeMng.GetInstance().StartFade(-1.0f, FadeMng.FilterType.RGBFilter);
				townSeqObj.PlayBGM(false);
				// Without this step change, the fade and BGM stop would be issued again on every
				// call.
				this.ChangeSubStep((int)LeaveSubStep.WaitBgmStop);
				break;
			}
			case (int)LeaveSubStep.WaitBgmStop:
				// Nothing happens until IsFading reports false; only then is the town change
				// requested, using the town's current location.
				if (!FadeMng.GetInstance().IsFading()) {
					TownSeqObj townSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
					townSeqObj.ChangeToTown(TownData.Town.CurrentLocation);
				}
				break;
			}
		}

		////////////////////////////////////////////////

		private void ProcUnload()
		{
			// Every display part and the parser are destroyed first, then the "town_Common" bundle
			// is unloaded, and the state moves to End, all within one call. DestroyTagParser is a
			// no-op when no parser exists.
			this.DestroyTagParser();
			this.DestroyDialogWindow();
			this.DestroyBg();
			this.DestroyQuestDisplay();
			this.DestroyItemDisplay();
			this.DestroySnapshotDisplay();
			this.DestroyOfferProperty();
			this.DestroySubMenu();
			this.DestroyStockList();
			this.DestroyMenu();
			this.DestroyInventoryBanner();
			this.DestroyBanner();
			this.DestroyLog();
			DataLoader.UnloadAssetBundleFromMemory("town_Common");
			this.ChangeState(State.End);
		}

		private void ProcEnd()
		{
			// Returns to None, which the State enum also uses for the state before initialisation.
			this.ChangeState(State.None);
		}

		////////////////////////////////////////////////

		private void StartNetDialog()
		{
			// Unlike the confirmation dialogs, this one is narrow, has no message ID, sits at the
			// origin with a centred tail and has no enter animation.
			this.dlgWin_.SetFullWidth(false);
			this.dlgWin_.StartDialog(DialogWindow.DlgType.Net_WaitResponse,
										string.Empty,
										null,
										null,
										null,
										string.Empty,
										string.Empty,
										0,
										0,
										true);
			this.dlgWin_.SetPos(Vector3.zero);
			this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Center);
			this.dlgWin_.SetTailDisp(false);
			this.dlgWin_.SetForefront(true);
			this.dlgWin_.SetTransparent(false);
			this.dlgWin_.SetEnterType(DialogWindow.EnterType.None);
		}

		////////////////////////////////////////////////

		private void StartConfirmDialog(ShopStockList.ModeSetupResult modeSetupResult)
		{
			// Slots 0 and 1 are filled first with the item name and quantity, so every message
			// chosen below can reference them. Example: with result None, Synthesis and quantity
			// 3, the dialog becomes YesNo with MES_Blacksmith_Confirm_Make_Quantity.
			this.SetupConfirmDialogPresetText();
			DialogWindow.DlgType dtype;
			{
				string textID = string.Empty;
				// Unable, Equipped and the three shortage results give an OK-only dialog. Level
				// and job results, None, and any unlisted value give a Yes/No dialog.
				switch (modeSetupResult) {
				case ShopStockList.ModeSetupResult.Unable:
					dtype = DialogWindow.DlgType.OK;
					// Fusion and Alchemy are not listed, so they fall to the default and use the
					// Make text.
					switch (selectSynthType_) {
					case SynthesisType.Synthesis:
					default:
						textID = "MES_Blacksmith_Confirm_Make_Unable";
						break;
					case SynthesisType.Strengthen:
						textID = "MES_Blacksmith_Confirm_Enhance_Unable";
						break;
					case SynthesisType.Downgrade:
						textID = "MES_Blacksmith_Confirm_Decline_Unable";
						break;
					}
					break;
				case ShopStockList.ModeSetupResult.Equipped:
					dtype = DialogWindow.DlgType.OK;
					// Every synthesis type except Downgrade, including Synthesis and Alchemy
					// through the default case, uses the Enhance text.
					switch (selectSynthType_) {
					case SynthesisType.Fusion:
					case SynthesisType.Strengthen:
					default:
						textID = "MES_Blacksmith_Confirm_Enhance_Equipped";
						break;
					case SynthesisType.Downgrade:
						textID = "MES_Blacksmith_Confirm_Decline_Equipped";
						break;
					}
					break;
				case ShopStockList.ModeSetupResult.IngShortage:
					dtype = DialogWindow.DlgType.OK;
					textID = "MES_Blacksmith_Confirm_IngShortage";
					break;
				case ShopStockList.ModeSetupResult.GoldShortage:
					dtype = DialogWindow.DlgType.OK;
					textID = "MES_Blacksmith_Confirm_GoldShortage";
					break;
				case ShopStockList.ModeSetupResult.IngGoldShortage:
					dtype = DialogWindow.DlgType.OK;
					textID = "MES_Blacksmith_Confirm_IngGoldShortage";
					break;
				case ShopStockList.ModeSetupResult.CurLevelShortage:
				case ShopStockList.ModeSetupResult.CurJobExcluded: {
					// Slot 2 receives the display name of the player's current job, looked up as
					// "MES_Job_" plus the job value's name. When MyPlayer is null, this call
					// leaves slot 2 unset.
					PlayerData myData = PlayerMng.GetInstance().MyPlayer;
					if (myData != null) {
						this.dlgWin_.SetPresetText(2, TextMng.GetTextObj("MES_Job_" + myData.Job.ToString()).GetDispText());
					}
					dtype = DialogWindow.DlgType.YesNo;
					if (modeSetupResult == ShopStockList.ModeSetupResult.CurJobExcluded) {
						// Only Fusion gets the Synthesize wording; Strengthen, Synthesis,
						// Downgrade and Alchemy all use the Make wording.
						switch (selectSynthType_) {
						case SynthesisType.Strengthen:
						case SynthesisType.Synthesis:
						default:
							textID = "MES_Blacksmith_Confirm_Make_CurJobExcluded";
							break;
						case SynthesisType.Fusion:
							textID = "MES_Blacksmith_Confirm_Synthesize_CurJobExcluded";
							break;
						}
					} else {
						switch (selectSynthType_) {
						case SynthesisType.Strengthen:
						case SynthesisType.Synthesis:
						default:
							textID = "MES_Blacksmith_Confirm_Make_CurLevelShortage";
							break;
						case SynthesisType.Fusion:
							textID = "MES_Blacksmith_Confirm_Synthesize_CurLevelShortage";
							break;
						}
					}
					break;
				}
				case ShopStockList.ModeSetupResult.AllLevelShortage:
				case ShopStockList.ModeSetupResult.AllJobExcluded:
					dtype = DialogWindow.DlgType.YesNo;
					if (modeSetupResult == ShopStockList.ModeSetupResult.AllJobExcluded) {
						// This uses the same split as the current-player case above: Fusion gets
						// the Synthesize text and every other type gets the Make text.
						switch (selectSynthType_) {
						case SynthesisType.Strengthen:
						case SynthesisType.Synthesis:
						default:
							textID = "MES_Blacksmith_Confirm_Make_AllJobExcluded";
							break;
						case SynthesisType.Fusion:
							textID = "MES_Blacksmith_Confirm_Synthesize_AllJobExcluded";
							break;
						}
					} else {
						switch (selectSynthType_) {
						case SynthesisType.Strengthen:
						case SynthesisType.Synthesis:
						default:
							textID = "MES_Blacksmith_Confirm_Make_AllLevelShortage";
							break;
						case SynthesisType.Fusion:
							textID = "MES_Blacksmith_Confirm_Synthesize_AllLevelShortage";
							break;
						}
					}
					break;
				// Alchemy and Synthesis choose the quantity variant when more than one item is
				// selected. Strengthen always uses the quantity text, and Downgrade and Fusion
				// never do. Example: Alchemy with quantity 1 gives MES_Blacksmith_Confirm_Alchemy.
				case ShopStockList.ModeSetupResult.None:
				default:
					dtype = DialogWindow.DlgType.YesNo;
					switch (selectSynthType_) {
					case SynthesisType.Alchemy:
					default:
						if (this.selectItemQuantity_ > 1) {
							textID = "MES_Blacksmith_Confirm_Alchemy_Quantity";
						} else {
							textID = "MES_Blacksmith_Confirm_Alchemy";
						}
						break;
					case SynthesisType.Synthesis:
						if (this.selectItemQuantity_ > 1) {
							textID = "MES_Blacksmith_Confirm_Make_Quantity";
						} else {
							textID = "MES_Blacksmith_Confirm_Make";
						}
						break;
					case SynthesisType.Strengthen:
						textID = "MES_Blacksmith_Confirm_Enhance_Quantity";
						break;
					case SynthesisType.Downgrade:
						textID = "MES_Blacksmith_Confirm_Decline";
						break;
					case SynthesisType.Fusion:
						textID = "MES_Blacksmith_Confirm_Synthesize";
						break;
					}
					break;
				}
				// Layout is applied after StartDialog. This confirmation layout is full width,
				// placed at the fixed offset below the origin, with a bottom-aligned hidden tail,
				// in front of other UI, opaque, and entering upward. Every confirmation and
				// notification below shares it.
				this.dlgWin_.SetFullWidth(true);
				this.dlgWin_.StartDialog(dtype,
											textID,
											null,
											null,
											null,
											string.Empty,
											string.Empty,
											0,
											0,
											true);
			}
			this.dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
			this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			this.dlgWin_.SetTailDisp(false);
			this.dlgWin_.SetForefront(true);
			this.dlgWin_.SetTransparent(false);
			this.dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}

		////////////////////////////////////////////////

		private void StartItemBuySellConfirmDialog(ShopStockList.ModeSetupResult modeSetupResult)
		{
			// Equipped always shows the sell-equipped text and GoldShortage the buy text, whatever
			// the action type. Unable is treated like None. Example: Sell with quantity 5 and None
			// gives MES_GoodsShop_Confirm_Sell_Quantity.
			this.SetupConfirmDialogPresetText();
			DialogWindow.DlgType dtype;
			{
				string textID = string.Empty;
				switch (modeSetupResult) {
				case ShopStockList.ModeSetupResult.Equipped:
					dtype = DialogWindow.DlgType.OK;
					textID = "MES_GoodsShop_Confirm_Sell_Equipped";
					break;
				case ShopStockList.ModeSetupResult.GoldShortage:
					dtype = DialogWindow.DlgType.OK;
					textID = "MES_GoodsShop_Confirm_Buy_GoldShortage";
					break;
				case ShopStockList.ModeSetupResult.CurLevelShortage:
				case ShopStockList.ModeSetupResult.CurJobExcluded: {
					PlayerData myData = PlayerMng.GetInstance().MyPlayer;
					if (myData != null) {
						this.dlgWin_.SetPresetText(2, TextMng.GetTextObj("MES_Job_" + myData.Job.ToString()).GetDispText());
					}
					dtype = DialogWindow.DlgType.YesNo;
					if (modeSetupResult == ShopStockList.ModeSetupResult.CurJobExcluded) {
						textID = "MES_GoodsShop_Confirm_Buy_CurJobExcluded";
					} else {
						textID = "MES_GoodsShop_Confirm_Buy_CurLevelShortage";
					}
					break;
				}
				case ShopStockList.ModeSetupResult.AllLevelShortage:
				case ShopStockList.ModeSetupResult.AllJobExcluded:
					dtype = DialogWindow.DlgType.YesNo;
					if (modeSetupResult == ShopStockList.ModeSetupResult.AllJobExcluded) {
						textID = "MES_GoodsShop_Confirm_Buy_AllJobExcluded";
					} else {
						textID = "MES_GoodsShop_Confirm_Buy_AllLevelShortage";
					}
					break;
				case ShopStockList.ModeSetupResult.None:
				case ShopStockList.ModeSetupResult.Unable:
				default:
					dtype = DialogWindow.DlgType.YesNo;
					// Only Buy is tested; any other action value uses the sell messages.
					if (this.selectGoodsShopActionType_ == GoodsShopActionType.Buy) {
						if (this.selectItemQuantity_ > 1) {
							textID = "MES_GoodsShop_Confirm_Buy_Quantity";
						} else {
							textID = "MES_GoodsShop_Confirm_Buy";
						}
					} else {
						if (this.selectItemQuantity_ > 1) {
							textID = "MES_GoodsShop_Confirm_Sell_Quantity";
						} else {
							textID = "MES_GoodsShop_Confirm_Sell";
						}
					}
					break;
				}
				this.dlgWin_.SetFullWidth(true);
				this.dlgWin_.StartDialog(dtype,
											textID,
											null,
											null,
											null,
											string.Empty,
											string.Empty,
											0,
											0,
											true);
			}
			this.dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
			this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			this.dlgWin_.SetTailDisp(false);
			this.dlgWin_.SetForefront(true);
			this.dlgWin_.SetTransparent(false);
			this.dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}

		////////////////////////////////////////////////

		private void StartItemBidOfferConfirmDialog(ShopStockList.ModeSetupResult modeSetupResult)
		{
			// A bid reuses the goods-shop buy messages, while an offer uses the bazaar messages
			// and the Offer_* limit results.
			this.SetupConfirmDialogPresetText();
			DialogWindow.DlgType dtype;
			{
				string textID = string.Empty;
				if (this.selectBazaarActionType_ == BazaarActionType.Bid) {
					switch (modeSetupResult) {
					case ShopStockList.ModeSetupResult.GoldShortage:
						dtype = DialogWindow.DlgType.OK;
						textID = "MES_GoodsShop_Confirm_Buy_GoldShortage";
						break;
					case ShopStockList.ModeSetupResult.CurLevelShortage:
					case ShopStockList.ModeSetupResult.CurJobExcluded: {
						PlayerData myData = PlayerMng.GetInstance().MyPlayer;
						if (myData != null) {
							this.dlgWin_.SetPresetText(2, TextMng.GetTextObj("MES_Job_" + myData.Job.ToString()).GetDispText());
						}
						dtype = DialogWindow.DlgType.YesNo;
						if (modeSetupResult == ShopStockList.ModeSetupResult.CurJobExcluded) {
							textID = "MES_GoodsShop_Confirm_Buy_CurJobExcluded";
						} else {
							textID = "MES_GoodsShop_Confirm_Buy_CurLevelShortage";
						}
						break;
					}
					case ShopStockList.ModeSetupResult.AllLevelShortage:
					case ShopStockList.ModeSetupResult.AllJobExcluded:
						dtype = DialogWindow.DlgType.YesNo;
						if (modeSetupResult == ShopStockList.ModeSetupResult.AllJobExcluded) {
							textID = "MES_GoodsShop_Confirm_Buy_AllJobExcluded";
						} else {
							textID = "MES_GoodsShop_Confirm_Buy_AllLevelShortage";
						}
						break;
					// For a bid, Unable, Equipped and IngShortage are not reported; they fall
					// through to the ordinary buy confirmation like None.
					case ShopStockList.ModeSetupResult.None:
					case ShopStockList.ModeSetupResult.Unable:
					case ShopStockList.ModeSetupResult.Equipped:
					case ShopStockList.ModeSetupResult.IngShortage:
					default:
						dtype = DialogWindow.DlgType.YesNo;
						if (this.selectItemQuantity_ > 1) {
							textID = "MES_GoodsShop_Confirm_Buy_Quantity";
						} else {
							textID = "MES_GoodsShop_Confirm_Buy";
						}
						break;
					}
				} else {
					switch (modeSetupResult) {
					case ShopStockList.ModeSetupResult.Equipped:
						dtype = DialogWindow.DlgType.OK;
						textID = "MES_Bazaar_Confirm_Equipped";
						break;
					case ShopStockList.ModeSetupResult.Offer_QuantityTooFew:
						dtype = DialogWindow.DlgType.OK;
						textID = "MES_Bazaar_Confirm_QuantityTooFew";
						break;
					case ShopStockList.ModeSetupResult.Offer_QuantityTooMuch:
						dtype = DialogWindow.DlgType.OK;
						textID = "MES_Bazaar_Confirm_QuantityTooMuch";
						break;
					case ShopStockList.ModeSetupResult.Offer_PriceTooFew:
						// This overwrites slot 0, which SetupConfirmDialogPresetText had set to
						// the item name, with the literal 10 as text. The PriceTooMuch case below
						// does the same with 10000.
						this.dlgWin_.SetPresetText(0, 10.ToString());
						dtype = DialogWindow.DlgType.OK;
						textID = "MES_Bazaar_Confirm_PriceTooFew";
						break;
					case ShopStockList.ModeSetupResult.Offer_PriceTooMuch:
						this.dlgWin_.SetPresetText(0, 10000.ToString());
						dtype = DialogWindow.DlgType.OK;
						textID = "MES_Bazaar_Confirm_PriceTooMuch";
						break;
					// Unable and any unlisted result, such as a shortage, fall through to the
					// ordinary Yes/No offer confirmation.
					case ShopStockList.ModeSetupResult.None:
					case ShopStockList.ModeSetupResult.Unable:
					default:
						dtype = DialogWindow.DlgType.YesNo;
						textID = "MES_Bazaar_Confirm";
						break;
					}
				}
				this.dlgWin_.SetFullWidth(true);
				this.dlgWin_.StartDialog(dtype,
											textID,
											null,
											null,
											null,
											string.Empty,
											string.Empty,
											0,
											0,
											true);
			}
			this.dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
			this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			this.dlgWin_.SetTailDisp(false);
			this.dlgWin_.SetForefront(true);
			this.dlgWin_.SetTransparent(false);
			this.dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}

		private void StartBuyGoldConfirmDialog()
		{
			// SetupConfirmDialogPresetText is not called here, so only slot 0 is set.
			// selectItemID_ is used as the product ID, and slot 0 gets the product name from the
			// billing service.
			this.dlgWin_.SetPresetText(0, BillingServiceLocator.GetService().GetProductName(this.selectItemID_));
			DialogWindow.DlgType dtype;
			dtype = DialogWindow.DlgType.YesNo;
			string textID;
			textID = "MES_Bank_Confirm_BuyGold";
			this.dlgWin_.SetFullWidth(true);
			this.dlgWin_.StartDialog(dtype,
										textID,
										null,
										null,
										null,
										string.Empty,
										string.Empty,
										0,
										0,
										true);
			this.dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
			this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			this.dlgWin_.SetTailDisp(false);
			this.dlgWin_.SetForefront(true);
			this.dlgWin_.SetTransparent(false);
			this.dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}

		////////////////////////////////////////////////

		private void StartChangeJobConfirmDialog()
		{
			// selectJob_ is converted to text by string concatenation, so its name or value forms
			// the message ID whose display text goes into slot 0.
			TextObj textObj = TextMng.GetTextObj("MES_Job_" + this.selectJob_);
			this.dlgWin_.SetPresetText(0, textObj.GetDispText());
			DialogWindow.DlgType dtype;
			dtype = DialogWindow.DlgType.YesNo;
			string textID;
			textID = "MES_Church_Confirm_ChangeJob";
			this.dlgWin_.SetFullWidth(true);
			this.dlgWin_.StartDialog(dtype,
										textID,
										null,
										null,
										null,
										string.Empty,
										string.Empty,
										0,
										0,
										true);
			this.dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
			this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			this.dlgWin_.SetTailDisp(false);
			this.dlgWin_.SetForefront(true);
			this.dlgWin_.SetTransparent(false);
			this.dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}

		private void StartAddSlotConfirmDialog(bool isByButton)
		{
			// These presets go to parser_, not to the dialog, so parser_ must have been created by
			// CreateTagParser first, or this throws NullReferenceException. The parsed string is
			// passed through DialogYesNoParam with the Important button type.
			this.parser_.SetPresetText(0, 5.ToString());
			this.parser_.SetPresetText(1, 100.ToString());
			string textString = this.parser_.ParseText(TextMng.GetTextObj("MES_Inventory_Item_AddSlot").GetDispText());
			DialogYesNoParam yesNoParm = new DialogYesNoParam(textString);
			yesNoParm.yesButtonType = GameConst.CommonButtonType.Important;
			DialogWindow.DlgType dtype;
			dtype = DialogWindow.DlgType.YesNo;
			string textID;
			// isByButton picks between the inventory-side and goods-shop-side messages; everything
			// else is the same.
			textID = (isByButton) ? "MES_Inventory_Confirm_AddSlot" : "MES_GoodsShop_Confirm_AddSlot";
			this.dlgWin_.SetFullWidth(true);
			this.dlgWin_.StartDialog(dtype,
										textID,
										yesNoParm,
										null,
										null,
										string.Empty,
										string.Empty,
										0,
										0,
										true);
			this.dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
			this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			this.dlgWin_.SetTailDisp(false);
			this.dlgWin_.SetForefront(true);
			this.dlgWin_.SetTransparent(false);
			this.dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}

		private void StartAddSlotNotifyDialog()
		{
			// Slot 0 shows the inventory's slot count as read when this runs.
			this.dlgWin_.SetPresetText(0, InventoryData.Inventory.SlotNum.ToString());
			DialogWindow.DlgType dtype;
			dtype = DialogWindow.DlgType.OK;
			string textID;
			textID = "MES_Inventory_Notify_AddSlot";
			this.dlgWin_.SetFullWidth(true);
			this.dlgWin_.StartDialog(dtype,
										textID,
										null,
										null,
										null,
										string.Empty,
										string.Empty,
										0,
										0,
										true);
			this.dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
			this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			this.dlgWin_.SetTailDisp(false);
			this.dlgWin_.SetForefront(true);
			this.dlgWin_.SetTransparent(false);
			this.dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}

		////////////////////////////////////////////////

		private void StartAddOfferSlotConfirmDialog()
		{
			// townNum is fixed at 1, so the condition below always writes string.Empty into slot
			// 0. A value of 2 or more would be written as its digits.
			int townNum = 1;
			int costGear = 50;
			this.parser_.SetPresetText(0, ((townNum <= 1) ? string.Empty : townNum.ToString()));
			this.parser_.SetPresetText(1, costGear.ToString());
			string textString = this.parser_.ParseText(TextMng.GetTextObj("MES_Bazaar_Item_AddSlot").GetDispText());
			DialogYesNoParam yesNoParm = new DialogYesNoParam(textString);
			yesNoParm.yesButtonType = GameConst.CommonButtonType.Important;
			DialogWindow.DlgType dtype;
			dtype = DialogWindow.DlgType.YesNo;
			string textID;
			textID = "MES_Bazaar_Confirm_AddSlot";
			this.dlgWin_.SetFullWidth(true);
			this.dlgWin_.StartDialog(dtype,
										textID,
										yesNoParm,
										null,
										null,
										string.Empty,
										string.Empty,
										0,
										0,
										true);
			this.dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
			this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			this.dlgWin_.SetTailDisp(false);
			this.dlgWin_.SetForefront(true);
			this.dlgWin_.SetTransparent(false);
			this.dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}

		private void StartAddOfferSlotNotifyDialog()
		{
			// The total is the town's exchange slots plus the player's own, or the town's alone
			// when MyPlayer is null. Example: 3 town slots plus 2 player slots shows 5.
			int totalSlots = TownData.Town.ExchangeSlots;
			PlayerData playerData = PlayerMng.GetInstance().MyPlayer;
			if (playerData != null) {
				totalSlots += playerData.ExchangeSlots;
			}
			this.dlgWin_.SetPresetText(0, totalSlots.ToString());
			DialogWindow.DlgType dtype;
			dtype = DialogWindow.DlgType.OK;
			string textID;
			textID = "MES_Bazaar_Notify_AddSlot";
			this.dlgWin_.SetFullWidth(true);
			this.dlgWin_.StartDialog(dtype,
										textID,
										null,
										null,
										null,
										string.Empty,
										string.Empty,
										0,
										0,
										true);
			this.dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
			this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			this.dlgWin_.SetTailDisp(false);
			this.dlgWin_.SetForefront(true);
			this.dlgWin_.SetTransparent(false);
			this.dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}

		////////////////////////////////////////////////

		private void StartReduceTimeConfirmDialog()
		{
			// This follows the same pattern as StartAddSlotConfirmDialog: fixed values go into
			// parser slots 0 and 1, and the parsed menu text goes into DialogYesNoParam. It also
			// requires parser_ to exist.
			int num = 1;
			int gear = 50;
			this.parser_.SetPresetText(0, num.ToString());
			this.parser_.SetPresetText(1, gear.ToString());
			string textString = this.parser_.ParseText(TextMng.GetTextObj("MES_Blacksmith_Menu_ReduceTime").GetDispText());
			DialogYesNoParam yesNoParm = new DialogYesNoParam(textString);
			yesNoParm.yesButtonType = GameConst.CommonButtonType.Important;
			DialogWindow.DlgType dtype;
			dtype = DialogWindow.DlgType.YesNo;
			string textID;
			textID = "MES_Blacksmith_Confirm_ReduceTime";
			this.dlgWin_.SetFullWidth(true);
			this.dlgWin_.StartDialog(dtype,
										textID,
										yesNoParm,
										null,
										null,
										string.Empty,
										string.Empty,
										0,
										0,
										true);
			this.dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
			this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			this.dlgWin_.SetTailDisp(false);
			this.dlgWin_.SetForefront(true);
			this.dlgWin_.SetTransparent(false);
			this.dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}

		private void StartReduceTimeNotifyDialog()
		{
			DialogWindow.DlgType dtype;
			dtype = DialogWindow.DlgType.OK;
			string textID;
			// The slot's synthesis state decides the message. Processed needs no preset. Any other
			// state shows the time left until the slot's end time in slot 0.
			if (ShopDataHelper.GetShopSlotSynthesisState(townType_, spotType_, selectSynthType_, selectSlotIndex_) == SynthesisState.Processed) {
				textID = "MES_Blacksmith_Notify_ReduceTime_Processed";
			} else {
				textID = "MES_Blacksmith_Notify_ReduceTime_Processing";
				DateTime endDateTime = ShopDataHelper.GetShopSlotSynthesisEndDateTime(townType_, spotType_, selectSynthType_, selectSlotIndex_);
				this.dlgWin_.SetPresetText(0, TimelineDataHelper.GetTimeLeftString(endDateTime));
			}
			this.dlgWin_.SetFullWidth(true);
			this.dlgWin_.StartDialog(dtype,
										textID,
										null,
										null,
										null,
										string.Empty,
										string.Empty,
										0,
										0,
										true);
			this.dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
			this.dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			this.dlgWin_.SetTailDisp(false);
			this.dlgWin_.SetForefront(true);
			this.dlgWin_.SetTransparent(false);
			this.dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}

		////////////////////////////////////////////////

		private void SetupConfirmDialogPresetText()
		{
			// A selected equipment instance takes priority. Otherwise the ID is checked as
			// equipment, then consumable, then ingredient. Equipment uses the "MES_Equip_" prefix
			// and the other two use "MES_". An ID matching none of these leaves the name empty.
			// Slot 1 always gets the quantity.
			string itemName = string.Empty;
			if (this.selectItemEquip_ != null) {
				itemName = this.selectItemEquip_.GetDispName();
			} else {
				TextObj to = null;
				if (EquipmentItemData.IsValidID(this.selectItemID_)) {
					to = TextMng.GetTextObj("MES_Equip_" + this.selectItemID_);
				} else if (ConsumableItemData.IsValidID(this.selectItemID_)) {
					to = TextMng.GetTextObj("MES_" + this.selectItemID_);
				} else if (IngredientItemData.IsValidID(this.selectItemID_)) {
					to = TextMng.GetTextObj("MES_" + this.selectItemID_);
				}
				if (to != null) {
					itemName = to.GetDispText();
				}
			}
			this.dlgWin_.SetPresetText(0, itemName);
			this.dlgWin_.SetPresetText(1, this.selectItemQuantity_.ToString());
		}

		////////////////////////////////////////////////

		private void CreateTagParser()
		{
			// The assert checks the new parser only in builds where solritor.Debug.Assert is
			// active.
			this.parser_ = new TextTagParser();
			solritor.Debug.Assert(this.parser_ != null);
		}

		private void DestroyTagParser()
		{
			// Safe to call more than once: PreDestroy runs only on a live parser, and the
			// reference is cleared afterwards.
			if (this.parser_ != null) {
				this.parser_.PreDestroy();
				this.parser_ = null;
			}
		}

		////////////////////////////////////////////////

		public bool IsCommandViewing()
		{
			// Outside Main this is always false. In Main it is true except in a sell-only goods
			// shop at the sell-select step while the inventory reports used slots over its limit.
			if (this.state_ == State.Main) {
				if (this.isGoodsShopOnlyForSell_ && (this.step_ == Step.GoodsShop_ItemSellSelect) && InventoryData.Inventory.IsUsedSlotOver()) {
					return false;
				}
				return true;
			}
			return false;
		}

		public bool IsBlacksmithEnhanceViewing()
		{
			// True only while one of the Make_* steps is active and the synthesis type is
			// Strengthen. IsBlacksmithDeclineViewing below applies the same step set to Downgrade.
			switch (this.step_) {
			case Step.Make_ItemSelect:
			case Step.Make_ItemQuantity:
			case Step.Make_ItemRecipe:
			case Step.Make_ItemConfirm:
			case Step.Make_Processing:
			case Step.Make_Processed:
				return (this.selectSynthType_ == SynthesisType.Strengthen);
			default:
				return false;
			}
		}

		public bool IsBlacksmithDeclineViewing()
		{
			switch (this.step_) {
			case Step.Make_ItemSelect:
			case Step.Make_ItemQuantity:
			case Step.Make_ItemRecipe:
			case Step.Make_ItemConfirm:
			case Step.Make_Processing:
			case Step.Make_Processed:
				return (this.selectSynthType_ == SynthesisType.Downgrade);
			default:
				return false;
			}
		}

		public bool IsBlacksmithSynthesizeViewing()
		{
			// Make_Processing and Make_Processed are shared with the other synthesis types, so
			// only a Fusion selection makes those two steps count here.
			switch (this.step_) {
			case Step.Make_Processing:
			case Step.Make_Processed:
			case Step.Synthesis_ItemRecipe:
			case Step.Synthesis_ItemSelect:
			case Step.Synthesis_ItemPreviewPrepare:
			case Step.Synthesis_ItemPreview:
			case Step.Synthesis_ItemConfirm:
				return (this.selectSynthType_ == SynthesisType.Fusion);
			default:
				return false;
			}
		}

		public bool IsBazaarBidSelectViewing()
		{
			// At the bid-select step, exactly one of this method and the next one returns true,
			// depending on isBazaarFiltered_.
			return ((this.step_ == Step.Bazaar_ItemBidSelect) && !this.isBazaarFiltered_);
		}

		public bool IsBazaarBidSelectFilteredViewing()
		{
			return ((this.step_ == Step.Bazaar_ItemBidSelect) && this.isBazaarFiltered_);
		}

		public bool IsBazaarBidSortOrderViewing()
		{
			return (this.step_ == Step.Bazaar_ItemBidSortOrder);
		}

		public bool IsBazaarBidFilterViewing()
		{
			return (this.step_ == Step.Bazaar_ItemBidFilter);
		}

		public bool IsGuildQuestSelectCurrentViewing()
		{
			// At the quest-select step, exactly one of this method and the next one returns true,
			// depending on isGuildCleared_.
			return ((this.step_ == Step.Guild_QuestSelect) && !this.isGuildCleared_);
		}

		public bool IsGuildQuestSelectClearedViewing()
		{
			return ((this.step_ == Step.Guild_QuestSelect) && this.isGuildCleared_);
		}

		public void RefreshQuest()
		{
			// The stock list is rebuilt in its current mode only when that mode is one of the two
			// guild quest lists; any other mode is left unchanged.
			if (this.stockList_ != null) {
				ShopStockList.Mode stockMode = this.stockList_.GetMode();
				if ((stockMode == ShopStockList.Mode.Guild_QuestSelect_Current)
					|| (stockMode == ShopStockList.Mode.Guild_QuestSelect_Cleared)) {
					this.stockList_.SetupMode(stockMode,
												this.townType_,
												this.spotType_);
				}
			}
			if (this.questDisp_ != null) {
				QuestData questData = null;
				// The quest shown is the one returned by Peek on selectItemQuestsForDetail_. An
				// empty collection leaves questData null, so both flags below stay false.
				if (this.selectItemQuestsForDetail_.Count > 0) {
					questData = this.selectItemQuestsForDetail_.Peek();
				}
				bool isCleared = false;
				bool isRewardClaimable = false;
				// A null quest or an empty ID counts as neither cleared nor reward-claimable.
				if ((questData != null) && !string.IsNullOrEmpty(questData.ID)) {
					isCleared = PlayerDataHelper.IsContainedInMyClearedQuests(questData.ID);
					isRewardClaimable = PlayerDataHelper.IsContainedInMyCompletedQuests(questData.ID);
				}
				this.questDisp_.SetCleared(isCleared);
				this.questDisp_.SetRewardClaimable(isRewardClaimable);
				this.questDisp_.Refresh();
			}
		}

		public bool IsItemDetailViewing()
		{
			return (this.step_ == Step.Common_ItemDetail);
		}

		public bool IsItemDetailEquipmentViewing()
		{
			// True only at the item-detail step when the entry from Peek is non-null and reports a
			// valid ID. An empty collection gives false.
			if (this.IsItemDetailViewing()) {
				EquipmentData equipData = null;
				if (this.selectItemEquipsForDetail_.Count > 0) {
					equipData = this.selectItemEquipsForDetail_.Peek();
				}
				if ((equipData != null) && equipData.IsValidID()) {
					return true;
				}
			}
			return false;
		}

		public bool IsItemDetailBazaarSellerViewable()
		{
			// True only when the peeked equipment has a non-empty seller ID and the player manager
			// finds a player with that ID.
			if (this.IsItemDetailViewing()) {
				EquipmentData equipData = null;
				if (this.selectItemEquipsForDetail_.Count > 0) {
					equipData = this.selectItemEquipsForDetail_.Peek();
				}
				if ((equipData != null) && !string.IsNullOrEmpty(equipData.SellerID)) {
					return !(PlayerMng.GetInstance().SearchPlayerByPlayerID(equipData.SellerID) == null);
				}
			}
			return false;
		}
	}
}
