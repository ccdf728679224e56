/*
 * Shows one pooled dialog window as a skill or status help popup for the item ID and position it
 * is given. The constructor takes a window from DialogWindowMng, which must already exist, and
 * PreDestroy gives it back. Each Update copies the inherited isDisp_ and isOperate_ flags onto the
 * window, starts a new popup when the item ID changed or the last popup ended, then places the
 * window and clamps it to the screen. Clearing the item ID cancels a running popup.
 */
namespace Pelrania
{
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// スキルマニュアルポップアップ
	/// </summary>
	public class ManualPopup : CommonPartsBase
	{
		/// <summary> ダイアログウィンドウ </summary>
		DialogWindow				dlgWin_			= null;

		/// <summary>
		/// Null or empty means no popup; Update then cancels one that is still running.
		/// </summary>
		string							itemID_			= null;
		/// <summary>
		/// Applied on every Update, after any restart, then clamped to the screen rectangle by
		/// FixPos.
		/// </summary>
		Vector3							pos_			= Vector3.zero;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ManualPopup()
		{
			Init();
		}

		/// <summary>
		/// 破棄(コンストラクタより先に呼ばれる)
		/// </summary>
		public void PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// 更新
		/// </summary>
		public void Update()
		{
			SetupDialogWindowDisp();
		}

		/// <summary>
		/// アイテムIDの設定
		/// </summary>
		public void SetItemID(string itemID)
		{
			itemID_ = itemID;
		}

		public string GetItemID()
		{
			return itemID_;
		}

		public void SetPos(Vector3 pos)
		{
			pos_ = pos;
		}

		public Vector3 GetPos()
		{
			return pos_;
		}

		/// <summary>
		/// 初期化
		/// </summary>
		void Init()
		{
			itemID_ = null;
			pos_ = Vector3.zero;

			CreateDialogWindow();
		}

		/// <summary>
		/// 破棄
		/// </summary>
		void Term()
		{
			DestroyDialogWindow();
		}

		/// <summary>
		/// ダイアログウィンドウの作成
		/// </summary>
		void CreateDialogWindow()
		{
			DestroyDialogWindow();
			// Layer 0 and no group name, so this popup never hides grouped windows or is hidden by
			// them.
			dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow(0);
			solritor.Debug.Assert(dlgWin_ != null);
		}

		/// <summary>
		/// ダイアログウィンドウの破棄
		/// </summary>
		void DestroyDialogWindow()
		{
			if (dlgWin_ != null) {
				DialogWindowMng.GetInstance().DestroyDialogWindow(dlgWin_);
				dlgWin_ = null;
			}
		}

		/// <summary>
		/// ダイアログウィンドウの表示ごたごた
		/// </summary>
		void SetupDialogWindowDisp()
		{
			if (dlgWin_ != null) {
				dlgWin_.SetDisp(isDisp_);
				dlgWin_.SetOperate(isOperate_);
				if (!string.IsNullOrEmpty(itemID_)) {
					// ダイアログが終了している or 別のスキルIDで起動されていればダイアログ開始
					if (dlgWin_.IsDialogEnd() || itemID_ != dlgWin_.GetDialogParam() as string) {
						// Skill IDs are checked first; otherwise an ID starting with "Status_" in
						// any letter case opens the status popup. Any other ID starts nothing, but
						// the window is still positioned.
						if (SkillData.IsValidID(itemID_)) {
							StartSkillManualPopup(itemID_);
						}
						else if (itemID_.StartsWith("Status_", System.StringComparison.OrdinalIgnoreCase)) {
							StartStatusManualPopup(itemID_);
						}
					}
					// Runs after a start, because both start methods reset the position to zero.
					dlgWin_.SetPos(pos_);
					dlgWin_.FixPos(GameConst.GetScreenRangeRect());
				}
				else if (!dlgWin_.IsDialogEnd()) {
					dlgWin_.CancelDialog();
				}
			}
		}

		void StartSkillManualPopup(string skillID)
		{
			// ウィンドウ開始
			dlgWin_.SetLayer(0);
			dlgWin_.SetFullWidth(false);
			dlgWin_.StartDialog(DialogWindow.DlgType.SkillManualPopup, string.Empty, skillID, 0, null, string.Empty, string.Empty, 0, 0, true);
			// Placeholder zero; SetupDialogWindowDisp sets the real position right after this call
			// returns.
			dlgWin_.SetPos(Vector3.zero);
			// x and y follow the screen-size factor, z stays 1.
			dlgWin_.SetScale(new Vector3(GameConst.scaleByScreenInch, GameConst.scaleByScreenInch, 1.0f));
			dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin_.SetTailDisp(true);
			dlgWin_.SetForefront(true);
			dlgWin_.SetTransparent(false);
			dlgWin_.SetEnterType(DialogWindow.EnterType.None);
		}

		void StartStatusManualPopup(string statusID)
		{
			// ウィンドウ開始
			dlgWin_.SetLayer(0);
			dlgWin_.SetFullWidth(false);
			dlgWin_.StartDialog(DialogWindow.DlgType.StatusManualPopup, string.Empty, statusID, null, null, string.Empty, string.Empty, 0, 0, true);
			dlgWin_.SetPos(Vector3.zero);
			dlgWin_.SetScale(new Vector3(GameConst.scaleByScreenInch, GameConst.scaleByScreenInch, 1.0f));
			dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin_.SetTailDisp(true);
			dlgWin_.SetForefront(true);
			dlgWin_.SetTransparent(false);
			dlgWin_.SetEnterType(DialogWindow.EnterType.None);
		}
	}
}
