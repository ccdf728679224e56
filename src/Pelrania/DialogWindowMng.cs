/*
 * Keeps a fixed pool of 16 DialogWindow objects behind one static instance and lends them out by a
 * bitmask of in-use slots. Create must run before GetInstance returns anything but null, and
 * Destroy runs Term, which calls PreDestroy on every pooled window. A window given a non-empty
 * group name is put at the head of that group's list and hides the previous head; releasing it
 * shows the next one again. Update drives every pooled window each frame and clears the cached
 * busy result, so IsBusy does its scan at most once between Update calls.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pelrania
{
	public class DialogWindowMng
	{
		/// <summary>
		/// Null until Create and again after Destroy.
		/// </summary>
		static DialogWindowMng		instance_		= null;

		public const int			DLGWIN_MAX		= 16;

		private DialogWindow[]		dlgWinList_		= null;		// ダイアログウインドウリスト
		/// <summary>
		/// One bit per slot, 32 slots per word; a set bit means the slot is lent out.
		/// </summary>
		private uint[]				usingFlags_		= null;

		private Dictionary<string, List<DialogWindow>>	dlgGroups_ = new Dictionary<string, List<DialogWindow>>();

		private bool				isBusy_			= false;	// 操作要求があるかどうか
		private bool				isBusyConfirm_	= false;	// 操作要求を検査済みかどうか

		public DialogWindowMng()
		{
		}

		public static DialogWindowMng Create()
		{
			// A second Create logs an error and returns the existing instance without running Init
			// again.
			if (instance_ != null) {
				solritor.Debug.Error("シングルトンオブジェクトDialogWindowMngを多重生成");
				return instance_;
			}
			instance_ = new DialogWindowMng();
			instance_.Init();
			return instance_;
		}

		public static void Destroy()
		{
			if (instance_ == null) {
				return;
			}
			instance_.Term();
			instance_ = null;
		}

		public static DialogWindowMng GetInstance()
		{
			return instance_;
		}

		private void Init()
		{
			dlgWinList_		= new DialogWindow[DLGWIN_MAX];
			solritor.Debug.Assert(dlgWinList_ != null);
			for (int i = 0; i < DLGWIN_MAX; i++) {
				// Every slot is filled up front, so CreateDialogWindow only reuses these objects
				// and never allocates.
				dlgWinList_[i]		= new DialogWindow(0);
				solritor.Debug.Assert(dlgWinList_[i] != null);
			}

			// 使用中フラグを初期化
			int				num	= ((DLGWIN_MAX - 1) / 32) + 1;
			// num is the word count for DLGWIN_MAX bits, rounded up: (16 - 1) / 32 + 1 = 1.
			usingFlags_ = new uint[num];
			solritor.Debug.Assert(usingFlags_ != null);
			for (int i = 0; i < num; i++) {
				usingFlags_[i] = (uint)0x0;
			}
		}

		private void Term()
		{
			if (usingFlags_ != null) {
				usingFlags_ = null;
			}
			if (dlgWinList_ != null) {
				for (int i = 0; i < DLGWIN_MAX; i++) {
					if (dlgWinList_[i] != null) {
						dlgWinList_[i].PreDestroy();
						dlgWinList_[i] = null;
					}
				}
				dlgWinList_ = null;
			}
		}

		public void Update()
		{
			for (int i = 0; i < DLGWIN_MAX; i++) {
				if (dlgWinList_[i] != null) {
					dlgWinList_[i].Update();
				}
			}

			// Clearing this makes the next IsBusy call scan again, so its cached answer lasts one
			// frame.
			isBusyConfirm_ = false;
		}

		public DialogWindow CreateDialogWindow(int layer = 0, string group = "")
		{
			for (int i = 0; i < DLGWIN_MAX; i++) {
				// Takes the lowest slot whose bit is clear; for example slot 5 tests bit 5 of word
				// 0, and slot 33 would test bit 1 of word 1.
				if ((usingFlags_[i / 32] & (((uint)0x1) << (i % 32))) == (uint)0x0) {
					// 使用中フラグをON
					usingFlags_[i / 32] |= (((uint)0x1) << (i % 32));
					// リセット
					dlgWinList_[i].ResetDialog();
					// The object may have been lent out before, so it is reset and detached before
					// the caller gets it.
					dlgWinList_[i].SetParentGameObject(null);
					// レイヤ設置
					dlgWinList_[i].SetLayer(layer);
					GroupDialogWindow(group, dlgWinList_[i]);
					return dlgWinList_[i];
				}
			}
			solritor.Debug.Warning("DialogWindowMng: usable dialog window not found");
			// Reached only when all 16 bits are set; callers must handle null.
			return null;
		}

		public void DestroyDialogWindow(DialogWindow dlgWin)
		{
			solritor.Debug.Assert(dlgWin != null);
			for (int i = 0; i < DLGWIN_MAX; i++) {
				// Matching is by reference, so a window not from this pool changes nothing.
				// Ungrouping runs first, so the group's next window is shown again before this one
				// is reset.
				if (dlgWin != null && dlgWinList_[i] == dlgWin) {
					// グループ解除
					UngroupDialogWindow(dlgWinList_[i]);
					// リセット
					dlgWinList_[i].ResetDialog();
					dlgWinList_[i].SetParentGameObject(null);
					// 使用中フラグをOFF
					usingFlags_[i / 32] &= ~(((uint)0x1) << (i % 32));
					break;
				}
			}
		}

		private void GroupDialogWindow(string group, DialogWindow dlg)
		{
			// Windows with an empty group name stay out of every group list.
			if (group == string.Empty) {
				return;
			}
			List<DialogWindow>		dlgGroup = null;
			if (dlgGroups_.ContainsKey(group)) {
				dlgGroup = dlgGroups_[group];
				if (dlgGroup.Count > 0 && dlgGroup[0] != null) {
					dlgGroup[0].SetDisp(false);
				}
			} else {
				dlgGroup = new List<DialogWindow>();
				dlgGroups_.Add(group, dlgGroup);
			}
			// Lists are kept newest first, so index 0 is the window that stays shown.
			dlgGroup.Insert(0, dlg);
			dlg.group = group;
		}

		private void UngroupDialogWindow(DialogWindow dlg)
		{
			string group = dlg.group;
			// グループ解除
			dlg.group = string.Empty;
			// The group name is cleared before the early returns, so the window carries no group
			// even if no list is found.
			if (group == string.Empty) {
				return;
			}
			if (!dlgGroups_.ContainsKey(group)) {
				return;
			}
			List<DialogWindow>		dlgGroup = dlgGroups_[group];
			dlgGroup.Remove(dlg);
			// The new head, the window hidden when this one was added, is shown again; an emptied
			// list stays in the dictionary.
			if (dlgGroup.Count > 0 && dlgGroup[0] != null) {
				dlgGroup[0].SetDisp(true);
			}
		}

		/// <summary>
		/// For every group, shows index 0 and hides each later entry, restoring the head-only rule.
		/// </summary>
		public void UpdateGroupDisp()
		{
			foreach (KeyValuePair<string, List<DialogWindow>> pair in dlgGroups_) {
				List<DialogWindow>		dlgGroup = pair.Value;
				if (dlgGroup.Count > 0 && dlgGroup[0] != null) {
					dlgGroup[0].SetDisp(true);
				}
				for (int i = 1; i < dlgGroup.Count; i++) {
					dlgGroup[i].SetDisp(false);
				}
			}
		}

		public bool IsOperating()
		{
			for (int i = 0; i < DLGWIN_MAX; i++) {
				if (dlgWinList_[i] != null && dlgWinList_[i].IsOperating()) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks every slot, lent out or not, and is true if any window whose message ID differs
		/// from the given one has not ended.
		/// </summary>
		public bool IsBusyWithout(string dlgMessageID)
		{
			for (int i = 0; i < DLGWIN_MAX; i++) {
				if (dlgWinList_[i] != null && dlgWinList_[i].GetDialogMessageID() != dlgMessageID && !dlgWinList_[i].IsDialogEnd()) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Windows showing "MES_Balloon" never make the manager busy; the result is cached until
		/// the next Update.
		/// </summary>
		public bool IsBusy()
		{
			if (isBusyConfirm_) {
				return isBusy_;
			}
			isBusy_ = IsBusyWithout("MES_Balloon");
			isBusyConfirm_ = true;
			return isBusy_;
		}
	}
}
