// ゲーム ホーム画面 管理
using System;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// Owns the home parts. Call Init before the first Update, because ProcOperate reads homeTab_
	/// and homeStamina_ without null checks. After that, call Update and UpdateStamina each frame,
	/// and call Term at the end.
	/// </summary>
	public class HomeScene
	{
		// メンバ変数

		//-------------------------------------------------------------------
		// private

		// ホーム部品を表示するかどうかのフラグ(全般)
		private bool isDisp_;

		// ホーム部品を操作するかどうかのフラグ(全般)
		private bool isOperate_;

		// スタミナ部品を表示するかどうかのフラグ
		private bool isStaminaDisp_;

		// モード状態
		private MODE mode_;

		// ホームタブ部品
		private HomeTab homeTab_;

		// ホームナビバー部品
		private HomeNaviBar homeNaviBar_;

		// ホームスタミナ部品
		private HomeStamina homeStamina_;

		// 操作説明ポップアップのポップアップ部品
		private ManualPopup manualPopup_;


		// 列挙体

		// モード列挙
		public enum MODE
		{
			/// <summary>
			/// The order matches g_modeBtnInfoList. NUM only counts the modes and has no tab entry,
			/// so GetModeBtnId maps it to the first tab.
			/// </summary>
			ADVENTURE = 0,		// 冒険
			TIMELINE,			// 時系列
			FOLLOW,				// 追従
			INVENTORY,			// 収集
			MISC,				// その他
			NUM,				// モードの総数
		}


		// 構造体

		// モードとボタンIDの間を結びつける情報
		private struct ModeBtnInfo
		{
			// モード
			public MODE mode;

			// ボタンID
			public HomeTab.BTN_ID btnId;

			// 構造体初期化
			public ModeBtnInfo(MODE _mode, HomeTab.BTN_ID _btnId)
			{
				mode = _mode;
				btnId = _btnId;
			}
		}


		// メンバ変数

		//-------------------------------------------------------------------
		// private static

		// モードとボタンIDの間を結びつける情報の配列
		private static ModeBtnInfo[] g_modeBtnInfoList = {
			new ModeBtnInfo(MODE.ADVENTURE, HomeTab.BTN_ID.ADVENTURE),
			new ModeBtnInfo(MODE.TIMELINE, HomeTab.BTN_ID.TIMELINE),
			new ModeBtnInfo(MODE.FOLLOW, HomeTab.BTN_ID.FOLLOW),
			new ModeBtnInfo(MODE.INVENTORY, HomeTab.BTN_ID.INVENTORY),
			new ModeBtnInfo(MODE.MISC, HomeTab.BTN_ID.MISC),
		};


		//-------------------------------------------------------------------
		// メソッド

		//-------------------------------------------------------------------
		// public

		// コンストラクタ
		public HomeScene()
		{
			return;
		}


		// 更新(外部アプリケーションから呼ばれる)
		public void Update()
		{
			// Input is processed first, so a tab decided this frame has already changed mode_ and
			// the tab press states before the parts redraw.
			ProcOperate();

			UpdateHomeTab();

			UpdateHomeNaviBar();

			UpdateManualPopup();
		}


		// スタミナ情報の更新(外部アプリケーションから呼ばれる)
		public void UpdateStamina()
		{
			// Only this entry point calls homeStamina_.Update, so the stamina panel refreshes only
			// when the caller requests it, separately from Update.
			UpdateHomeStamina();
		}


		// 初期化
		public void Init()
		{
			// ホームタブ部品の生成
			homeTab_ = new HomeTab();
			solritor.Debug.Assert(homeTab_ != null);

			// ホームナビバー部品の生成
			homeNaviBar_ = new HomeNaviBar();
			solritor.Debug.Assert(homeNaviBar_ != null);

			// ホームナビバー部品の設定
			homeNaviBar_.SetDisp(true);
			// These flags only hold until the first Update, because UpdateHomeNaviBar overwrites
			// them each frame with isDisp_ and isOperate_.
			homeNaviBar_.SetOperate(true);

			// ホームスタミナ部品の生成
			homeStamina_ = new HomeStamina();
			solritor.Debug.Assert(homeStamina_ != null);

			// 操作説明ポップアップのポップアップ部品の生成
			manualPopup_ = new ManualPopup();
			solritor.Debug.Assert(manualPopup_ != null);

			// その他メンバ変数の初期化
			isDisp_ = false;
			// All scene flags start false, so every part stays hidden and ignores input until the
			// caller sets them. The stamina panel also needs SetStaminaDisp(true).
			isOperate_ = false;
			isStaminaDisp_ = false;
			mode_ = MODE.ADVENTURE;
		}


		// 解除
		public void Term()
		{
			// 操作説明ポップアップのポップアップ部品の解放
			if (manualPopup_ != null) {
				// Parts are released in the reverse of creation order, and each field is nulled. A
				// second Term then does nothing, and IsOperating returns false.
				manualPopup_.PreDestroy();		// 手動破棄
				manualPopup_ = null;
			}

			// ホームスタミナ部品の解放
			if (homeStamina_ != null) {
				homeStamina_.PreDestroy();		// 手動破棄
				homeStamina_ = null;
			}

			// ホームナビバー部品の解放
			if (homeNaviBar_ != null) {
				homeNaviBar_.PreDestroy();		// 手動破棄
				homeNaviBar_ = null;
			}

			// ホームタブ部品の解放
			if (homeTab_ != null) {
				homeTab_.PreDestroy();			// 手動破棄
				homeTab_ = null;
			}

			return;
		}


		// 表示フラグセット
		public void SetDisp(bool isDisp)
		{
			isDisp_ = isDisp;
		}


		// 操作フラグセット
		public void SetOperate(bool isOperate)
		{
			isOperate_ = isOperate;
		}


		// スタミナ部品の表示フラグセット
		public void SetStaminaDisp(bool isStaminaDisp)
		{
			isStaminaDisp_ = isStaminaDisp;
		}


		// モード取得
		public MODE GetMode()
		{
			return mode_;
		}


		// ホームタブ部品取得
		public HomeTab GetHomeTab()
		{
			return homeTab_;
		}


		// ホームナビバー部品取得
		public HomeNaviBar GetHomeNaviBar()
		{
			return homeNaviBar_;
		}


		// ホームスタミナ部品取得
		public HomeStamina GetHomeStamina()
		{
			return homeStamina_;
		}


		// 操作説明ポップアップのポップアップ部品取得
		public ManualPopup GetManualPopup()
		{
			return manualPopup_;
		}


		// 全部品に対するいずれかの部品が操作を受けている最中かどうか
		public bool IsOperating()
		{
			// Only the tab, nav bar and stamina parts are checked for focus; the manual popup is
			// not consulted.
			if ((homeTab_ != null) && homeTab_.IsOperating()) return true;
			if ((homeNaviBar_ != null) && homeNaviBar_.IsOperating()) return true;
			if ((homeStamina_ != null) && homeStamina_.IsOperating()) return true;

			return false;
		}


		//-------------------------------------------------------------------
		// private

		// 入力処理
		private void ProcOperate()
		{
			// モードボタンアクションの確認。なおここで、モードボタンアクションが実行された場合は
			// ボタンアクションの処理を行ったことをprocDoneに記憶し、かつボタン選択状態を一旦全て
			// 解除する。ボタン選択状態の反映は後段で行う。
			bool procDone = false;
			// Every tab is scanned. If more than one reports a decide in the same frame, the last
			// one sets mode_. ResetAllButton clears the decide so it is not handled again.
			for (int i = 0; i < (int)HomeTab.BTN_ID.NUM; i++) {
				if (homeTab_.IsButtonDecide((HomeTab.BTN_ID)i)) {
					homeTab_.ResetAllButton();
					procDone = true;

					// モードが変わるのであれば決定音を再生
					if (i != (int)GetModeBtnId(mode_)) {
						// The sound plays only on a real mode change. For example, deciding the
						// ADVENTURE tab while already in ADVENTURE resets the buttons silently.
						SoundManager.Play("SD_KACHI01");
					}

					mode_ = GetBtnIdMode((HomeTab.BTN_ID)i);
				}
			}

			// Stamina buttons are only polled when no tab was decided, and a decide on them is
			// simply consumed. In every case, the pressed state then marks exactly the tab mapped
			// from mode_, so the highlighted tab always follows the mode.
			if (!procDone) {
				// スタミナボタンの処理
				for (int i = 0; i < (int)HomeStamina.BTN_ID.NUM; i++) {
					if (homeStamina_.IsButtonDecide((HomeStamina.BTN_ID)i)) {
						homeStamina_.ResetAllButton();
						procDone = true;
					}
				}
			}

			// 入力受付状態のリフレクト

			// モード情報からボタンIDの割り出し
			HomeTab.BTN_ID curBtnId = GetModeBtnId(mode_);

			// 普通のボタンに対する処理
			for (int i = 0; i < (int)HomeTab.BTN_ID.NUM; i++) {
				// モード状態が示すボタンは無条件で押しこみ状態に設定
				homeTab_.SetButtonPress((HomeTab.BTN_ID)i, (i == (int)curBtnId));
			}
		}


		// ホームタブ部品の更新
		private void UpdateHomeTab()
		{
			if (homeTab_ != null) {
				// The scene-wide flags are pushed down every frame and override anything set
				// directly on the part.
				homeTab_.SetDisp(isDisp_);
				homeTab_.SetOperate(isOperate_);
				homeTab_.Update();
			}
		}


		// ホームナビバー部品の更新
		private void UpdateHomeNaviBar()
		{
			if (homeNaviBar_ != null) {
				homeNaviBar_.SetDisp(isDisp_);
				homeNaviBar_.SetOperate(isOperate_);
				homeNaviBar_.Update();
			}
		}


		// ホームスタミナ部品の更新
		private void UpdateHomeStamina()
		{
			if (homeStamina_ != null) {
				// Stamina display and input both also require isStaminaDisp_. For example, isDisp_
				// true with isStaminaDisp_ false leaves the panel hidden and ignoring input.
				bool isDisp = (isDisp_ && isStaminaDisp_);
				bool isOperate = (isOperate_ && isStaminaDisp_);

				homeStamina_.SetDisp(isDisp);
				homeStamina_.SetOperate(isOperate);

				if (isDisp) {
					// スタミナ情報の更新
					int maxStamina = StaminaData.GetMaxStamina();
					int stamina;
					TimeSpan timeLeft;
					StaminaData.GetCurrentStaminaAndTimeLeft(out stamina, out timeLeft);
					homeStamina_.SetStamina(stamina);
					homeStamina_.SetMaxStamina(maxStamina);
					homeStamina_.SetTimeLeft(timeLeft);
				}

				// Update runs even when the panel is hidden, so the hidden and no-input flags set
				// above still reach its controls.
				homeStamina_.Update();
			}
		}


		// 操作説明ポップアップのポップアップ部品の更新
		private void UpdateManualPopup()
		{
			if (manualPopup_ != null) {
				manualPopup_.SetDisp(isDisp_);
				manualPopup_.SetOperate(isOperate_);
				manualPopup_.Update();
			}
		}


		// モードに該当するボタンIDを算出
		// (ボタンIDを取得できなかった場合は、先頭の定義のボタンIDが戻り値。)
		private HomeTab.BTN_ID GetModeBtnId(MODE mode)
		{
			// This is a linear search of the mode table. An unmatched mode falls back to the first
			// entry's button, the ADVENTURE tab.
			int num = g_modeBtnInfoList.Length;

			// モード定義を上から順に
			for (int i = 0; i < num; i++) {
				// 該当の検索
				if (g_modeBtnInfoList[i].mode == mode) {
					// 見つかった場合は呼び出し元に戻す
					return g_modeBtnInfoList[i].btnId;
				}
			}

			// 見つからなかった
			return g_modeBtnInfoList[0].btnId;
		}


		// ボタンIDに該当するモードを算出
		// (モードを取得できなかった場合は、先頭の定義のモードが戻り値。)
		private MODE GetBtnIdMode(HomeTab.BTN_ID btnId)
		{
			// This is the reverse lookup of the same table. An unmatched button ID falls back to
			// the first entry's mode, ADVENTURE.
			int num = g_modeBtnInfoList.Length;

			// ボタン定義を上から順に
			for (int i = 0; i < num; i++) {
				// 該当の検索
				if (g_modeBtnInfoList[i].btnId == btnId) {
					// 見つかった場合は呼び出し元に戻す
					return g_modeBtnInfoList[i].mode;
				}
			}

			// 見つからなかった
			return g_modeBtnInfoList[0].mode;
		}
	}
}
