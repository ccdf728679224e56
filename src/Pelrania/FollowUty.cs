/*
 * Static helpers that set up a caller-supplied DialogWindow for follow, gem purchase, slot and
 * notice screens. Each Start method returns at once on a null window. Otherwise it fills preset
 * text or a parameter object, calls StartDialog with a message key, and then sets position, tail,
 * layer and entry type. The gem purchase pair must be used together: StartBuyGoldConfirmDialog
 * lists one choice per billing product followed by a No choice.
 * GetBuyGoldConfirmDialogResultProductID then maps the chosen index back onto the product list,
 * which it fetches again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
    /// <summary>
    /// Holds no fields; every method works only on the window passed in and on global services.
    /// </summary>
    public class FollowUty
    {
        /// <summary>
        /// ジェム購入確認ダイアログを開始処理
        /// </summary>
		public static void StartBuyGoldConfirmDialog(DialogWindow dlgWin)
        {
			if (dlgWin == null)
				return;

            // One parser serves every product: presets 0 and 1 are overwritten on each pass before
            // ParseText, so each choice gets its own name and price.
            TextTagParser tagParser = new TextTagParser();
			DialogManyChoicesParam dlgParam = new DialogManyChoicesParam();
			dlgParam.choiceInfoes = new List<DialogManyChoicesParam.ChoiceInfo>();

			// 課金パッケージ情報を取得
			List<string> productList = BillingServiceLocator.GetService().GetProductList();
			// 購入ボタンの表示テキストを取得
			TextObj txtChoice = TextMng.GetTextObj("MES_Inventory_Item_BuyGold");
			// The template is read once, and each choice text is this same template with one
			// product's name and price filled in.
			string choiceStr = txtChoice.GetDispText(0);
			// Choices follow product list order, so choice index i is product i; with an empty
			// list the dialog holds only the No button.
			foreach (string productId in productList)
			{
				DialogManyChoicesParam.ChoiceInfo choiceInfo = new DialogManyChoicesParam.ChoiceInfo();
				tagParser.SetPresetText(0, BillingServiceLocator.GetService().GetProductName(productId));	// 課金パッケージ名
				tagParser.SetPresetText(1, BillingServiceLocator.GetService().GetProductPrice(productId));	// 課金パッケージ価格
				choiceInfo.text = tagParser.ParseText(choiceStr);
				choiceInfo.buttonType = GameConst.CommonButtonType.Important;
				// Product buttons fit to the maximum width; the No button below does not.
				choiceInfo.isFitToMax = true;
				dlgParam.choiceInfoes.Add(choiceInfo);
			}

			// 「いいえ」ボタン
			DialogManyChoicesParam.ChoiceInfo choiceInfo2 = new DialogManyChoicesParam.ChoiceInfo();
			choiceInfo2.text = TextMng.GetTextObj("MES_Dialog_No").GetDispText(0);
			choiceInfo2.buttonType = GameConst.CommonButtonType.Negative;
			choiceInfo2.isFitToMax = false;
			// No is added last, so its index equals the product count and maps to no product when
			// the result is read.
			dlgParam.choiceInfoes.Add(choiceInfo2);

            DialogWindow.DlgType dlgType = DialogWindow.DlgType.ManyChoices;
			string titleTextKey = "MES_Inventory_Confirm_BuyGold";			// ジェム購入確認
            // Placement calls come after StartDialog, and the same sequence is repeated in each
            // confirmation dialog below.
            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(true);
			dlgWin.StartDialog(dlgType, titleTextKey, dlgParam);
			dlgWin.SetPos(new Vector3(0, -400, 0));
			dlgWin.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin.SetTailDisp(false);
			dlgWin.SetForefront(true);
			dlgWin.SetTransparent(false);
			dlgWin.SetEnterType(DialogWindow.EnterType.Upward);
		}

        /// <summary>
        /// ジェム購入確認ダイアログで選択した購入パッケージ情報を取得
        /// </summary>
		/// <returns>購入パッケージID</returns>
        public static string GetBuyGoldConfirmDialogResultProductID(DialogWindow dlgWin)
        {
			if (dlgWin == null)
				return string.Empty;

			// Worked example: with three products, choices 0 to 2 return those product IDs, while
			// 3 (the No button) or any negative index fails the range check and yields an empty
			// string.
			int index = dlgWin.GetDialogResultChoiceIndex();
			// The list is fetched again here, so the mapping is right only if it matches the list
			// used when the dialog was built.
			List<string> productList = BillingServiceLocator.GetService().GetProductList();
			if (index >= 0 && index < productList.Count)
				return productList[index];

			return string.Empty;
		}

        /// <summary>
        /// スロット追加確認ダイアログを開始処理
        /// </summary>
		public static void StartAddSlotConfirmDialog(DialogWindow dlgWin)
        {
			if (dlgWin == null)
				return;

			TextTagParser tagParser = new TextTagParser();
			// Both numbers are fixed here rather than read from data; they fill slots 0 and 1 of
			// the message template.
			tagParser.SetPresetText(0, 5.ToString());		// 消費フォロジェム数
			tagParser.SetPresetText(1, 100.ToString());     // 増加数
			string msg = tagParser.ParseText(TextMng.GetTextObj("MES_Follow_Item_AddSlot").GetDispText(0));
			// Unlike the other dialogs, the text is parsed up front and handed over in a parameter
			// object, with Yes styled as the important button.
			DialogYesNoParam param = new DialogYesNoParam(msg);
			param.yesButtonType = GameConst.CommonButtonType.Important;
            DialogWindow.DlgType dlgType = DialogWindow.DlgType.YesNo;
			string titleTextKey = "MES_Follow_Confirm_AddSlot";
            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(true);
            dlgWin.StartDialog(dlgType, titleTextKey, param);
			dlgWin.SetPos(new Vector3(0, -400, 0));
			dlgWin.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin.SetTailDisp(false);
			dlgWin.SetForefront(true);
			dlgWin.SetTransparent(false);
			dlgWin.SetEnterType(DialogWindow.EnterType.Upward);
		}

        /// <summary>
        /// スロット追加完了通知ダイアログを開始処理
        /// </summary>
		public static void StartAddSlotNotifyDialog(DialogWindow dlgWin)
        {
			if (dlgWin == null)
				return;

			// Shows the slot limit as it stands when this is called, so the limit must already be
			// updated for the new value to appear.
			dlgWin.SetPresetText(0, FollowData.Follow.MaxFollowingSlots.ToString());	// 増加後フォロワー登録上限
			DialogWindow.DlgType dlgType = DialogWindow.DlgType.OK;
			string titleTextKey = "MES_Follow_Notify_AddSlot";
            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(true);
            dlgWin.StartDialog(dlgType, titleTextKey);
			dlgWin.SetPos(new Vector3(0, -400, 0));
			dlgWin.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin.SetTailDisp(false);
			dlgWin.SetForefront(true);
			dlgWin.SetTransparent(false);
			dlgWin.SetEnterType(DialogWindow.EnterType.Upward);
		}

        /// <summary>
        /// フォロー確認ダイアログを開始処理
        /// </summary>
		public static void StartFollowConfirmDialog(DialogWindow dlgWin, PlayerData player)
        {
			if (dlgWin == null)
				return;

			// A null player only skips the name preset; the dialog still opens without it.
			if (player != null)
				dlgWin.SetPresetText(0, player.Name);
            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(true);
			dlgWin.StartDialog(DialogWindow.DlgType.YesNo, "MES_Follow_Confirm_Follow");
			dlgWin.SetPos(new Vector3(0, -400, 0));
			dlgWin.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin.SetTailDisp(false);
			dlgWin.SetForefront(true);
			dlgWin.SetTransparent(false);
			dlgWin.SetEnterType(DialogWindow.EnterType.Upward);
		}

        /// <summary>
        /// アンフォロー確認ダイアログを開始処理
        /// </summary>
		public static void StartUnfollowConfirmDialog(DialogWindow dlgWin, PlayerData player)
        {
			if (dlgWin == null)
				return;

			if (player != null)
				dlgWin.SetPresetText(0, player.Name);
            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(true);
			dlgWin.StartDialog(DialogWindow.DlgType.YesNo, "MES_Follow_Confirm_Unfollow");
			dlgWin.SetPos(new Vector3(0, -400, 0));
			dlgWin.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin.SetTailDisp(false);
			dlgWin.SetForefront(true);
			dlgWin.SetTransparent(false);
			dlgWin.SetEnterType(DialogWindow.EnterType.Upward);
		}

        /// <summary>
        /// スタンプ送信確認ダイアログを開始処理
        /// </summary>
		public static void StartSendStampConfirmDialog(DialogWindow dlgWin, PlayerData player)
        {
			if (dlgWin == null)
				return;

			if (player != null)
				dlgWin.SetPresetText(0, player.Name);
            dlgWin.SetLayer(0);
            dlgWin.SetFullWidth(true);
			dlgWin.StartDialog(DialogWindow.DlgType.YesNo, "MES_Follow_Confirm_SendStamp");
			dlgWin.SetPos(new Vector3(0, -400, 0));
			dlgWin.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin.SetTailDisp(false);
			dlgWin.SetForefront(true);
			dlgWin.SetTransparent(false);
			dlgWin.SetEnterType(DialogWindow.EnterType.Upward);
		}

        /// <summary>
        /// ダンジョンへの招待通知ダイアログを開始処理
        /// </summary>
		public static void StartInvitedToDungeonNotifyDialog(DialogWindow dlgWin, int invitedPlayers, int invitedFloors, int maxStamina, int expTNL)
        {
			if (dlgWin == null)
				return;
			// All four counts are set as presets 0 to 3 whichever title key is chosen below.
			dlgWin.SetPresetText(0, invitedPlayers.ToString());
			dlgWin.SetPresetText(1, invitedFloors.ToString());
			dlgWin.SetPresetText(2, maxStamina.ToString());
			dlgWin.SetPresetText(3, expTNL.ToString());

			DialogWindow.DlgType dlgType = DialogWindow.DlgType.OK;
			string titleTextKey;
			// Two flags pick one of four keys: for example, maxStamina 0 with expTNL 50 selects
			// the Raisable key, while 20 with 0 selects the Raised key.
			if (maxStamina > 0)
			{
				if (expTNL > 0)
					titleTextKey = "MES_Title_Notify_InvitedToDungeon_Raised_Raisable";
				else
					titleTextKey = "MES_Title_Notify_InvitedToDungeon_Raised";
			}
			else
			{
				if (expTNL > 0)
					titleTextKey = "MES_Title_Notify_InvitedToDungeon_Raisable";
				else
					titleTextKey = "MES_Title_Notify_InvitedToDungeon";
			}

			dlgWin.SetLayer(0);
			// The notice dialogs are centered and not full width, and they use EnterType.None,
			// unlike the bottom-anchored confirmation dialogs.
			dlgWin.SetFullWidth(false);
			dlgWin.StartDialog(dlgType, titleTextKey);
			dlgWin.SetPos(Vector3.zero);
			dlgWin.SetTailAlign(DialogWindow.TailAlign.Center);
            dlgWin.SetTailDisp(false);
            dlgWin.SetForefront(true);
            dlgWin.SetTransparent(false);
            dlgWin.SetEnterType(DialogWindow.EnterType.None);
		}

        /// <summary>
        /// タイトル行き通知ダイアログを開始処理
        /// </summary>
		public static void StartReturnToTitleNotifyDialog(DialogWindow dlgWin)
        {
			if (dlgWin == null)
				return;

			// Takes no presets, so the title key alone drives the text.
			DialogWindow.DlgType dlgType = DialogWindow.DlgType.OK;
			string titleTextKey = "MES_Town_Notify_ReturnToTitle";

			dlgWin.SetLayer(0);
			dlgWin.SetFullWidth(false);
			dlgWin.StartDialog(dlgType, titleTextKey);
			dlgWin.SetPos(Vector3.zero);
			dlgWin.SetTailAlign(DialogWindow.TailAlign.Center);
			dlgWin.SetTailDisp(false);
			dlgWin.SetForefront(true);
			dlgWin.SetTransparent(false);
			dlgWin.SetEnterType(DialogWindow.EnterType.None);
		}
    };
}
