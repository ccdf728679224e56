// ゲーム ホームスタミナ 管理
using System;
using System.Text;
using UnityEngine;
using Pelrania;

namespace Pelrania
{
	/// <summary>
	/// The stamina panel is one sprite button whose animation frame acts as a 0 to 100 gauge, plus
	/// four text labels drawn over it. The setters only store values. Update derives the animated
	/// displayed stamina and then repositions and redraws the controls.
	/// </summary>
	public class HomeStamina : HomePartsBase
	{
		// 定数定義

		//-------------------------------------------------------------------
		// private static

		// ボタンに関する各種定数

		// ボタンの基本的な奥行き
		private const float BTN_POS_Z = -17.75f;

		// ボタンの幅(解像度の大きさ指定)
		private const float BTN_RES_SIZE_X = 152.0f;

		// ボタンの幅(レイアウト後の表示画面の大きさ指定)
		private const float BTN_DISP_SIZE_X = 143.55556f;

		// ボタンの高さ(解像度の大きさ指定)
		private const float BTN_RES_SIZE_Y = 144.0f;

		// ボタンの高さ(レイアウト後の表示画面の大きさ指定)
		private const float BTN_DISP_SIZE_Y = 136.0f;

		// ボタンのレイアウトにおいてボタンの描画位置をシフトさせるインデックス毎のオフセットのデフォルト値
		private const float BTN_INTV_PER_IDX = -0.0001f;

		// ボタンのレイアウトにおいてボタンの描画位置をシフトさせる優先度毎のオフセットのデフォルト値 
		private const float BTN_INTV_PER_PRIO = -0.002f;


		// メッセージに関する各種定数

		// メッセージオフセットの表示パネル基準での比率
		private static Vector2[] g_msgOffsetRatio = {
			new Vector2(-0.25f + 0.10f, 0.18f + 0.25f),		// TITLE
			new Vector2(-0.25f + 0.10f, 0.18f + 0.03f),		// STAMINA_CUR
			new Vector2(-0.17f, 0.04f),						// STAMINA_MAX
			new Vector2(-0.2f, -0.1f),						// TIME_LEFT
		};

		// メッセージ表示時のサイズのボタン表示時のサイズに対する定数
		private static Vector2[] g_msgSizeRatio = {
			new Vector2(0.66f, 0.14f),		// TITLE
			new Vector2(0.66f, 0.24f),		// STAMINA_CUR
			new Vector2(0.36f, 0.15f),		// STAMINA_MAX
			new Vector2(0.56f, 0.125f),		// TIME_LEFT
		};

		// メッセージ高さ(解像度の大きさ指定)
		private const float MSG_RES_SIZE_Y = 32.0f;

		// メッセージの奥行き
		private const float MSG_POS_Z = -17.77f;

		// スタミナ識別用時間のサンプル数
		private const int STAMINA_SIGN_TIME_STD = 0;

		// スタミナ増量表示時間のサンプル数
		private const int STAMINA_INC_TIME_STD = 15 * 3;


		//-------------------------------------------------------------------
		// メンバ変数

		//-------------------------------------------------------------------
		// private

		// 体力
		private int stamina_;

		// 最大体力
		private int maxStamina_;

		// 体力時間切れまでの残り時間
		private TimeSpan timeLeft_;

		// 直前の体力量
		private int prevStamina_;

		// スタミナ識別用時間カウント
		private int staminaSignTime_;

		// スタミナ増量表示時間カウント
		private int staminaIncTime_;

		// スタミナ増量表示カウント
		private int staminaCount_;

		// 中身表示用体力
		private int dispStamina_;

		// 中身表示用最大体力
		private int dispMaxStamina_;

		// テキストタグパーサー
		private TextTagParser parser_;

		// ボタン情報配列
		private BtnInfo[] btnInfoes_;

		// メッセージ情報配列
		private MsgInfo[] msgInfoes_;


		// ボタンID列挙型
		public enum BTN_ID
		{
			/// <summary>
			/// BASE is the only button, so NUM is 1 and every button loop runs once.
			/// </summary>
			BASE = 0,				// スタミナ下地

			// ボタンの総数
			NUM
		}

		// 構造体

		// ボタン情報
		private struct BtnInfo
		{
			// 表示フラグ
			public bool isDisp;

			// 操作フラグ
			public bool isOperate;

			// 押されたままかどうか
			public bool isPress;

			// UI生成テーブル割当てによるボタン
			public UISpriteButtonCtrl btnCtrl;

			// コンストラクタ
			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
			{
				// btnCtrl stays null until Init finds a registered control by name; methods that
				// use it skip a null control.
				isDisp = _isDisp;
				isOperate = _isOperate;
				isPress = _isPress;
				btnCtrl = null;
			}
		}

		// メッセージ情報
		private struct MsgInfo
		{
			// 表示フラグ
			public bool isDisp;

			// 操作フラグ
			public bool isOperate;

			// UI生成テーブル割当てによるメッセージ
			public UIMessageCtrl msgCtrl;

			// 直近設定済みの表示テキスト
			public string msgText;

			// キャンバスのサイズ
			public Vector2 msgCanvasSize;

			// コンストラクタ
			public MsgInfo(bool _isDisp, bool _isOperate)
			{
				isDisp = _isDisp;
				isOperate = _isOperate;
				msgCtrl = null;
				msgText = null;
				msgCanvasSize = Vector2.zero;
			}
		}


		// メッセージID列挙型
		private enum MSG_ID
		{
			/// <summary>
			/// These IDs index g_msgOffsetRatio, g_msgSizeRatio and g_msgInfoList, so the four
			/// lists must keep the same order.
			/// </summary>
			TITLE = 0,		// スタミナタイトル
			STAMINA_CUR,	// 現在のスタミナ
			STAMINA_MAX,	// 最大スタミナ
			TIME_LEFT,		// スタミナが無くなるまでの残り時間

			// メッセージの総数
			NUM
		}


		// ボタン生成情報

		private static UISpriteButtonBuildInfo[] g_infoList =
		{
			// スタミナ下地
			new UISpriteButtonBuildInfo(
					"BtnHSBas",														// 名前
					Vector3.zero,													// 液晶位置のオフセット量
					Vector2.zero,													// 任意サイズ(0を入れておけば自動的にサイズ決定)
					"stamina_03",													// 通常状態のフレームアニメ基点フレーム名
					"anime_1",														// 押された時のフレームアニメ名
					"anime_1",														// 決定された時のフレームアニメ名
					"anime_1",														// 当たり判定ON/OFF切り替え時のフレームアニメ名
					"stamina/stamina.uss",											// ビルド済みuUIスクリプトシートファイル名
					string.Empty
				),
		};

		/// <summary>
		/// Value labels are black; the title is white with a black edge, applied in Init.
		/// </summary>
		private static Color g_msgColor = Color.black;
		private static Color g_msgTitleColor = Color.white;
		private static Color g_msgTitleEdgeColor = Color.black;

		// メッセージデータ
		private static UIMessageBuildInfo[] g_msgInfoList =
		{
			// スタミナタイトル
			new UIMessageBuildInfo(
					"MsgHSTit",														// 名前
					Vector3.zero,													// 液晶位置のオフセット量
					Vector2.one,													// 任意サイズ(0を入れておけば自動的にサイズ決定)
					null															// ビルド済みuMSスクリプトシートファイル名
				),

			// スタミナ
			new UIMessageBuildInfo(
					"MsgHSStC",														// 名前
					Vector3.zero,													// 液晶位置のオフセット量
					Vector2.one,													// 任意サイズ(0を入れておけば自動的にサイズ決定)
					null															// ビルド済みuMSスクリプトシートファイル名
				),

			// スタミナ最大値
			new UIMessageBuildInfo(
					"MsgHSStM",														// 名前
					Vector3.zero,													// 液晶位置のオフセット量
					Vector2.one,													// 任意サイズ(0を入れておけば自動的にサイズ決定)
					null															// ビルド済みuMSスクリプトシートファイル名
				),

			// 残り時間
			new UIMessageBuildInfo(
					"MsgHSTim",														// 名前
					Vector3.zero,													// 液晶位置のオフセット量
					Vector2.one,													// 任意サイズ(0を入れておけば自動的にサイズ決定)
					null															// ビルド済みuMSスクリプトシートファイル名
				),
		};


		// メソッド定義

		//-------------------------------------------------------------------
		// public

		// コンストラクタ
		public HomeStamina()
		{
			// Constructing the part immediately registers its button and messages with UIMng.
			Init();
		}


		// 解除
		public void PreDestroy()
		{
			// PreDestroy removes from UIMng the button and messages that the constructor
			// registered.
			Term();
		}


		// 更新
		public void Update()
		{
			//-------------------------------------------------------------------
			// スタミナ増量フラグ

			if (staminaCount_ > 0) {
				// The counter drops once per Update. When it reaches zero the animation is
				// finished, and prevStamina_ catches up to the target.
				staminaCount_--;
				if (staminaCount_ <= 0) {
					prevStamina_ = stamina_;
				}
			}
			// A negative incTime (infinite) holds the old value forever. While the count is still
			// above incTime (the sign phase), the old value is shown.
			if ((staminaIncTime_ < 0) || (staminaCount_ > 0)) {
				if ((staminaIncTime_ < 0) || (staminaCount_ > staminaIncTime_)) {
					dispStamina_ = prevStamina_;
				} else {
					// t falls from 1 to 0, and the easing moves from prev to stamina. Example:
					// incTime 45, prev 10, stamina 20, count 30 gives t about 0.667, sin(π/6) =
					// 0.5, so the display shows 20 + (int)(-10 × 0.5) = 15. With incTime 0, any
					// positive count takes the branch above, so this division never divides by
					// zero.
					float t = (float)staminaCount_ / (float)staminaIncTime_;
					dispStamina_ = stamina_ + (int)((prevStamina_ - stamina_)
						* (1.0f - Mathf.Sin(0.5f * Mathf.PI * (1.0f - t))));
				}
			} else {
				// No animation is pending, so the target is shown directly.
				dispStamina_ = stamina_;
			}


			//-------------------------------------------------------------------
			// 中身表示用数値
			dispMaxStamina_ = maxStamina_;


			//-------------------------------------------------------------------
			// 表示更新
			SetupButtonDisp();
			// Button first, then messages; both read the dispStamina_ and dispMaxStamina_ values
			// computed above.
			SetupMessageDisp();
		}


		// 外部公開用メソッド

		// 適切な表示位置を返す
		public static Vector3 GetSuitableDispPos()
		{
			// This is static, so other parts can lay themselves out against the panel without an
			// instance.
			return GetButtonSuitableDispPos(BTN_ID.BASE);
		}


		// 適切な表示サイズを返す
		public static Vector2 GetSuitableDispSize()
		{
			return GetButtonSuitableDispSize(BTN_ID.BASE);
		}


		// ボタンの適切な表示位置を返す
		private static Vector3 GetButtonSuitableDispPos(BTN_ID id)
		{
			Vector3 position;

			Vector2 navibarButtonSuitableDispSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 suitableDispSize = GetButtonSuitableDispSize(id);

			Vector2 dispPanelResolution = GameConst.GetResolution();
			float dispPanelResolutionRatio = GameConst.GetResolutionRatio();

			// Half the screen, divided by the resolution ratio, gives the left and top edges
			// around a centred origin. Adding half the button width makes the panel flush left.
			// Subtracting the nav bar height and half the button height puts it directly under the
			// nav bar.
			position.x =
				dispPanelResolution.x * (-0.5f) / dispPanelResolutionRatio +
				suitableDispSize.x * 0.5f;
			position.y =
				dispPanelResolution.y * 0.5f / dispPanelResolutionRatio +
				(-navibarButtonSuitableDispSize.y) +
				suitableDispSize.y * (-0.5f);

			position.z = BTN_POS_Z;

			return position;
		}


		// ボタンの適切な表示サイズを返す
		private static Vector2 GetButtonSuitableDispSize(BTN_ID id)
		{
			Vector2 suitableDispSize;

			float resolutionRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			// The size is design size ÷ resolution ratio × DPI ratio × scaleByScreenInch. With
			// every factor at 1 the result is 143.55556 × 136.
			suitableDispSize.x = BTN_DISP_SIZE_X / resolutionRatio * dpiRatio;
			suitableDispSize.y = BTN_DISP_SIZE_Y / resolutionRatio * dpiRatio;

			suitableDispSize *= GameConst.scaleByScreenInch;

			return suitableDispSize;
		}


		// ボタンの適切なスケールを返す
		private static Vector3 GetButtonSuitableDispScale(BTN_ID id)
		{
			Vector3 suitableDispScale;

			Vector2 suitableDispSize = GetButtonSuitableDispSize(id);

			// Scale is display size ÷ source size. With every ratio at 1 that gives x = 143.55556
			// / 152 ≈ 0.944 and y = 136 / 144 ≈ 0.944.
			suitableDispScale.x = suitableDispSize.x / BTN_RES_SIZE_X;
			suitableDispScale.y = suitableDispSize.y / BTN_RES_SIZE_Y;
			suitableDispScale.z = 1.0f;

			return suitableDispScale;
		}


		// メッセージの適切な表示位置を返す
		private Vector3 GetMessageSuitableDispPos(MSG_ID id)
		{
			Vector3 position;

			Vector3 suitableDispPos = GetButtonSuitableDispPos(HomeStamina.BTN_ID.BASE);
			Vector2 suitableDispSize = GetButtonSuitableDispSize(HomeStamina.BTN_ID.BASE);

			// A message's position is the button centre plus the button size times a ratio. For
			// example, TITLE's ratio (-0.15, 0.43) moves it left and towards the top of the panel.
			position.x = suitableDispPos.x + suitableDispSize.x * g_msgOffsetRatio[(int)id].x;
			position.y = suitableDispPos.y + suitableDispSize.y * g_msgOffsetRatio[(int)id].y;

			position.z = MSG_POS_Z;

			return position;
		}


		// メッセージの適切な表示サイズを返す
		private Vector2 GetMessageSuitableDispSize(MSG_ID id)
		{
			Vector2 size;

			Vector2 baseDispSize = GetButtonSuitableDispSize(HomeStamina.BTN_ID.BASE);

			// Each message box is a fraction of the button size; TITLE is 0.66 of the width and
			// 0.14 of the height.
			size.x = baseDispSize.x * g_msgSizeRatio[(int)id].x;
			size.y = baseDispSize.y * g_msgSizeRatio[(int)id].y;

			return size;
		}


		// スタミナセット
		public void SetStamina(int stamina)
		{
			// Setting the same value again does not restart the animation.
			if (stamina == stamina_) return;

			// Outside the sign phase, and when not infinite, the animation restarts from the
			// previous target rather than from the value currently shown. During the sign phase or
			// an infinite hold, the original start value is kept.
			if ((staminaIncTime_ >= 0) && (staminaCount_ >= 0) && (staminaCount_ <= staminaIncTime_)) {
				prevStamina_ = stamina_;
			}

			stamina_ = stamina;

			// The countdown restarts; with the defaults that is 0 + 45 = 45 Updates.
			staminaCount_ = staminaSignTime_ + staminaIncTime_;

			// With both times zero there is no animation, so the start value jumps straight to the
			// new value.
			if ((staminaSignTime_ == 0) && (staminaIncTime_ == 0)) {
				prevStamina_ = stamina_;
			}
		}


		// 最大スタミナセット
		public void SetMaxStamina(int maxStamina)
		{
			maxStamina_ = maxStamina;
		}


		// スタミナ増量表示時間数セット
		private void SetStaminaIncTime(int signTime, int incTime)
		{
			// Any negative input forces signTime to 0, and a negative incTime becomes -1, the
			// infinite hold. For example, (5, -3) becomes (0, -1).
			if ((signTime < 0) || (incTime < 0)) {
				signTime = 0;
			}
			if (incTime < 0) {
				incTime = -1;
			}

			staminaSignTime_ = signTime;
			staminaIncTime_  = incTime;
		}


		// スタミナ増量表示時間数をデフォルトにセット
		private void SetStaminaIncTimeDefault()
		{
			// The default is no sign phase and a 45-Update ease.
			SetStaminaIncTime(STAMINA_SIGN_TIME_STD, STAMINA_INC_TIME_STD);
		}


		// スタミナ増量表示時間数ゼロセット
		private void SetStaminaIncTimeZero()
		{
			// A zero ease makes SetStamina snap prevStamina_ immediately.
			SetStaminaIncTime(STAMINA_SIGN_TIME_STD, 0);
		}


		// スタミナ増量表示時間数無限大セット
		private void SetStaminaIncTimeInfinity()
		{
			// -1 makes Update keep showing prevStamina_ indefinitely.
			SetStaminaIncTime(STAMINA_SIGN_TIME_STD, -1);
		}


		// 「体力時間切れまでの残り時間」セット
		public void SetTimeLeft(TimeSpan timeLeft)
		{
			timeLeft_ = timeLeft;
		}


		//-------------------------------------------------------------------
		// private

		// 初期化
		private void Init()
		{
			// ボタンに関する情報の初期化
			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				// Every button starts shown, operable and not pressed; the panel-wide flags still
				// gate it.
				btnInfoes_[i] = new BtnInfo(true, true, false);
			}
			// Controls are registered and then looked up by name. A lookup that fails leaves
			// btnCtrl null, and later steps skip that button.
			UIMng.GetInstance().AddSpriteButtonList(g_infoList);
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				UISpriteButtonCtrl uISpriteButtonCtrl
				 = (UISpriteButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);
				if (uISpriteButtonCtrl != null) {
					btnInfoes_[i].btnCtrl = uISpriteButtonCtrl;
					// Automatic animation ticking is turned off so that SetupButtonDisp can drive
					// the frame directly as the gauge.
					uISpriteButtonCtrl.SetAutoTickAnim(false);

					uISpriteButtonCtrl.GetSprite().SetPosZIntervalPerIndex(BTN_INTV_PER_IDX);
					uISpriteButtonCtrl.GetSprite().SetPosZIntervalPerPriority(BTN_INTV_PER_PRIO);
				}
			}


			// メッセージに関する情報の初期化
			msgInfoes_ = new MsgInfo[(int)MSG_ID.NUM];
			for (int i = 0; i < (int)MSG_ID.NUM; i++) {
				msgInfoes_[i] = new MsgInfo(true, true);
			}
			UIMng.GetInstance().AddMessageList(g_msgInfoList);
			for (int i = 0; i < (int)MSG_ID.NUM; i++) {
				UIMessageCtrl uIMessageCtrl
				 = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_);
				if (uIMessageCtrl != null) {
					msgInfoes_[i].msgCtrl = uIMessageCtrl;
					if (i == (int)MSG_ID.TITLE) {
						uIMessageCtrl.SetColor(g_msgTitleColor);
						uIMessageCtrl.SetEdgeColor(g_msgTitleEdgeColor);
						uIMessageCtrl.SetEdge(true);
					} else {
						uIMessageCtrl.SetColor(g_msgColor);
					}
					// 数値をレフトアラインにする
					if (i == (int)MSG_ID.STAMINA_MAX) {
						// STAMINA_MAX is left aligned, so "/max" starts at its offset directly
						// after the current value.
						uIMessageCtrl.SetAlign(Message.AlignH.Left, Message.AlignV.Center);
					}
				}
			}

			CreateTagParser();


			// メンバ変数の初期化
			isDisp_ = false;
			// This overrides the base constructor's true values, so the panel stays hidden until
			// HomeScene pushes its flags.
			isOperate_ = false;
			stamina_ = 0;
			maxStamina_ = 0;
			timeLeft_ = TimeSpan.Zero;
			prevStamina_ = 0;
			staminaSignTime_ = STAMINA_SIGN_TIME_STD;
			// The defaults are a 0-Update sign phase and a 45-Update ease.
			staminaIncTime_  = STAMINA_INC_TIME_STD;
			staminaCount_ = 0;
			dispStamina_ = 0;
			dispMaxStamina_ = 0;

			// An initial layout pass places the controls and applies the hidden state right after
			// construction.
			SetupButtonDisp();
			SetupMessageDisp();

			return;
		}


		// 解除
		private void Term()
		{
			// btnInfoes_ is nulled afterwards, so a later SetupButtonDisp returns early.
			DestroyTagParser();

			// 表示情報の解放
			UIMng.GetInstance().DeleteMessageList(g_msgInfoList);

			// ボタンの解放
			UIMng.GetInstance().DeleteSpriteButtonList(g_infoList);
			if (btnInfoes_ != null) {
				btnInfoes_ = null;
			}
		}


		// 全てのボタンの状態リセット
		public void ResetAllButton()
		{
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				UISpriteButtonCtrl btn = btnInfoes_[i].btnCtrl;
				if (btn != null) {
					// HomeScene calls this right after detecting a decide, so the same decide is
					// handled once.
					btn.Reset();
				}
			}

			return;
		}


		// ボタン表示セット
		public void SetButtonDisp(BTN_ID id, bool isDisp)
		{
			btnInfoes_[(int)id].isDisp = isDisp;
		}


		// ボタン操作受付セット
		public void SetButtonOperate(BTN_ID id, bool isOperate)
		{
			btnInfoes_[(int)id].isOperate = isOperate;
		}


		// ボタン押しこみ状態セット
		public void SetButtonPress(BTN_ID id, bool isPress)
		{
			btnInfoes_[(int)id].isPress = isPress;
		}


		// ボタン決定フラグ取得
		public bool IsButtonDecide(BTN_ID id)
		{
			UISpriteButtonCtrl uISpriteButtonCtrl = btnInfoes_[(int)id].btnCtrl;

			// 処理可能な場合の処理
			if (uISpriteButtonCtrl != null) {
				return uISpriteButtonCtrl.IsDecide();
			}

			// 処理不能な場合の処理
			return false;
		}


		// いずれかのボタンにフォーカスが当たっているかどうか
		public bool IsOperating()
		{
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				if (IsFocusOnButton((BTN_ID)i)) return true;
			}

			return false;
		}


		// ボタンにフォーカスが当たっているかどうか
		private bool IsFocusOnButton(BTN_ID id)
		{
			// This asserts that the ID indexes a real button.
			solritor.Debug.Assert(((int)id >= 0) && ((int)id < (int)BTN_ID.NUM));

			UICtrl focusCtrl = UIMng.GetInstance().GetFocusControl();
			// Returning on a null focus first prevents a null btnCtrl from matching an empty
			// focus.
			if (focusCtrl == null) return false;

			UICtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
			// The casts to object make this a reference comparison: only this exact control counts
			// as focused.
			if ((object)focusCtrl == (object)btnCtrl) return true;

			return false;
		}


		// 共通ボタンの表示状態を全て更新
		private void SetupButtonDisp()
		{
			// 処理不能なら抜ける
			if (btnInfoes_ == null) {
				return;
			}

			// 全ボタンの表示を更新
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				UISpriteButtonCtrl uISpriteButtonCtrl = btnInfoes_[i].btnCtrl;

				if (uISpriteButtonCtrl != null) {
					uISpriteButtonCtrl.SetEnable(true);
					// Display and input each require both the panel flag and the per-button flag.
					uISpriteButtonCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp);
					uISpriteButtonCtrl.SetInput(isOperate_ && btnInfoes_[i].isOperate);

					Vector3 pos = GetButtonSuitableDispPos((BTN_ID)i);
					Vector3 scale = GetButtonSuitableDispScale((BTN_ID)i);

					uISpriteButtonCtrl.SetPos(pos);
					uISpriteButtonCtrl.SetScale(scale);

					if (i == (int)BTN_ID.BASE) {
						float animCurrFrame;
						// The gauge frame is a clamped percentage. For example, 30 of 120 gives
						// frame 25. A maximum of zero or less gives frame 0 and avoids dividing by
						// zero.
						if (dispMaxStamina_ > 0) {
							if (dispStamina_ <= 0) {
								animCurrFrame = 0.0f;
							} else if (dispStamina_ >= dispMaxStamina_) {
								animCurrFrame = 100.0f;
							} else {
								animCurrFrame = 100.0f * (float)dispStamina_ / (float)dispMaxStamina_;
							}
						} else {
							animCurrFrame = 0.0f;
						}
						uISpriteButtonCtrl.GetSprite().SetAnimCurrentFrame(animCurrFrame);
					}
				}
			}
		}


		// 共通メッセージの表示状態を全て更新
		private void SetupMessageDisp()
		{
			// 処理不能なら抜ける
			if (msgInfoes_ == null) {
				return;
			}

			// 全メッセージの表示を更新
			for (int i = 0; i < (int)MSG_ID.NUM; i++) {
				UIMessageCtrl uIMessageCtrl = msgInfoes_[i].msgCtrl;

				if (uIMessageCtrl != null) {
					Vector3 pos = GetMessageSuitableDispPos((MSG_ID)i);
					Vector2 size = GetMessageSuitableDispSize((MSG_ID)i);

					// The uniform scale maps the 32-unit message height onto the target height.
					float scaleFactor = size.y / MSG_RES_SIZE_Y;

					Vector3 posValue = pos;
					Vector3 scaleValue = new Vector3(scaleFactor, scaleFactor, 1.0f);

					// Messages follow the base button's own display flag, so hiding the button
					// also hides its labels.
					bool btnIsDisp = (btnInfoes_ != null) ? btnInfoes_[(int)BTN_ID.BASE].isDisp : false;

					bool msgIsDisp = isDisp_ && (btnIsDisp);

					// スタミナMAX時は残り時間を非表示にする
					if ((i == (int)MSG_ID.TIME_LEFT) && (stamina_ >= maxStamina_)) {
						msgIsDisp = false;
					}

					uIMessageCtrl.SetEnable(true);
					uIMessageCtrl.SetDisp(msgIsDisp);
					uIMessageCtrl.SetPos(posValue);
					uIMessageCtrl.SetScale(scaleValue);

					if (msgIsDisp) {
						solritor.Font font = uIMessageCtrl.GetMessage().GetFont();
						// Dividing by the scale gives the box in unscaled message units, so its
						// height is always exactly 32.
						Vector2 maxDispSize = size / scaleFactor;
						Vector2 stringDrawSize;

						StringBuilder stringBuilder = new StringBuilder();
						string text = null;
						stringBuilder.Length = 0;
						switch ((HomeStamina.MSG_ID)i) {
							case MSG_ID.TITLE:
								stringBuilder.Append(TextMng.GetTextObj("MES_HomeStamina_Title").GetDispText(0));
								break;
							case MSG_ID.STAMINA_CUR:
								stringBuilder.Append(dispStamina_.ToString());
								break;
							case MSG_ID.STAMINA_MAX:
								stringBuilder.Append("/");
								stringBuilder.Append(dispMaxStamina_.ToString());
								break;
							case MSG_ID.TIME_LEFT:
								// Slot 0 of the parser receives the formatted remaining time,
								// which fills the text template during parsing.
								parser_.SetPresetText(0, TimelineDataHelper.GetTimeSpanTimeLeftString(timeLeft_));
								stringBuilder.Append(parser_.ParseText(TextMng.GetTextObj("MES_HomeStamina_TimeLeft").GetDispText(0)));
								break;
						}
						text = stringBuilder.ToString();

						stringDrawSize = font.GetStringDrawSize(text);
						// The string is shortened so that its drawn width fits the box width.
						text = TimelineDataHelper.GetSizeReducedString(text, stringDrawSize.x, maxDispSize.x);

						// The message restarts only when its text or its box size changes, so
						// unchanged labels are not restarted every frame.
						if ((text != msgInfoes_[i].msgText) || !maxDispSize.Equals(msgInfoes_[i].msgCanvasSize)) {
							if (text != null) {
								uIMessageCtrl.StartMessage(text);
								msgInfoes_[i].msgCanvasSize = maxDispSize;
							}

							msgInfoes_[i].msgText = text;
							msgInfoes_[i].msgCanvasSize = maxDispSize;
						}
					}
				}
			}
		}


		// テキストタグパーサー生成
		private void CreateTagParser()
		{
			parser_ = new TextTagParser();
			solritor.Debug.Assert(parser_ != null);
		}


		// テキストタグパーサー破棄
		private void DestroyTagParser()
		{
			if (parser_ != null) {
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
