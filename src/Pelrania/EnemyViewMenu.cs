/*
 * Builds the enemy viewer's control panel through the UIMng singleton: five arrow or play sprite
 * buttons, three fixed caption texts and three value texts for the enemy, the motion and playback.
 * Init registers all controls and starts the panel hidden and inactive. Each Update re-applies
 * visibility, input, position and scale from the isDisp_ and isOperate_ flags inherited from
 * EnemyViewPartsBase and the per-button flags. Controls are found by name each time they are used.
 * Term removes the lists in reverse order.
 */
using UnityEngine;

namespace Pelrania {

// 敵モデルビューワー用メニュー.
public class EnemyViewMenu : EnemyViewPartsBase {
	/// <summary>
	/// Order must match g_infoList and g_propButtonPos, because both arrays are indexed by these
	/// values.
	/// </summary>
	public enum BTN_ID {
		ENEMYID_PREV = 0,
		ENEMYID_NEXT,
		MOTION_PREV,
		MOTION_NEXT,
		CONTROL_PLAY,

		NUM,

		PROP_TOP = ENEMYID_PREV,
		PROP_BTM = CONTROL_PLAY,
		/// <summary>
		/// The property range covers every button, so PROP_NUM is 5, equal to NUM.
		/// </summary>
		PROP_NUM = PROP_BTM - PROP_TOP + 1,
	};

	public enum PROP_ID {
		ENEMYID = 0,
		MOTION,
		CONTROL,

		NUM
	}

	private const float POS_Y_BASE	= -280.0f;	// 位置のＹ基準.
	private const float POS_Z		= -10.0f;	// 位置のＺ座標.
	private const float MSG_POS_Z	= -11.0f;	// メッセージの座標Ｚ.

	private const float BTN_RES_SIZE_X	= 40f;
	private const float BTN_RES_SIZE_Y	= 40f;
	private const float BTN_DISP_SIZE_X	= 80f;
	private const float BTN_DISP_SIZE_Y	= 80f;
	/// <summary>
	/// The button art is 40 units wide and drawn at 80, so both scales are 2.0.
	/// </summary>
	private const float BTN_SCALE_X		= (BTN_DISP_SIZE_X / BTN_RES_SIZE_X);	// ボタンのスケールＸ.
	private const float BTN_SCALE_Y		= (BTN_DISP_SIZE_Y / BTN_RES_SIZE_Y);	// ボタンのスケールＹ.

	private const float TITLE_MSG_SCALE_X	= 0.5f;	// タイトルメッセージ表示スケールＸ.
	private const float TITLE_MSG_SCALE_Y	= 0.5f;	// タイトルメッセージ表示スケールＹ.
	private const float VALUE_MSG_SCALE_X	= 0.375f;	// 値メッセージ表示スケールＸ.
	private const float VALUE_MSG_SCALE_Y	= 0.375f;	// 値メッセージ表示スケールＹ.



	// ボタン情報.
	private struct BtnInfo {
		public bool		isDisp;
		public bool		isOperate;

		// コンストラクタ.
		public BtnInfo(bool _isDisp, bool _isOperate) {
			isDisp    = _isDisp;
			isOperate = _isOperate;
		}

	};

	// ボタン情報のリスト.
	private BtnInfo[]	btnInfoes_	= null;



	// ボタンの構築情報.
	private static UISpriteButtonBuildInfo[] g_infoList = {
		new UISpriteButtonBuildInfo(
			"BtnMnIP",
			Vector3.zero,												// 表示座標.
			Vector2.zero,												// 表示サイズ.
			"avatar_editer_button_01_on",						// 通常時.
			"avatar_edit_button_05_off",						// 無効時.
			"avatar_edit_button_05_on",						// 押下時.
			"avatar_edit_button_05_on",						// 選択時.
			"avatar_edit/button/avatar_edit_01.uss",			// 各種データ.
			string.Empty												// 改変の元とするもの.
		),
		new UISpriteButtonBuildInfo(
			"BtnMnIN",
			Vector3.zero,
			Vector2.zero,
			"avatar_editer_button_01_on",
			"avatar_edit_button_04_off",
			"avatar_edit_button_04_on",
			"avatar_edit_button_04_on",
			"avatar_edit/button/avatar_edit_01.uss",
			"BtnMnIP"
		),
		new UISpriteButtonBuildInfo(
			"BtnMnMP",
			Vector3.zero,
			Vector2.zero,
			"avatar_editer_button_01_on",
			"avatar_edit_button_05_off",
			"avatar_edit_button_05_on",
			"avatar_edit_button_05_on",
			"avatar_edit/button/avatar_edit_01.uss",
			"BtnMnIP"
		),
		new UISpriteButtonBuildInfo(
			"BtnMnMN",
			Vector3.zero,
			Vector2.zero,
			"avatar_editer_button_01_on",
			"avatar_edit_button_04_off",
			"avatar_edit_button_04_on",
			"avatar_edit_button_04_on",
			"avatar_edit/button/avatar_edit_01.uss",
			"BtnMnIP"
		),
		new UISpriteButtonBuildInfo(
			"BtnMnCP",
			Vector3.zero,
			Vector2.zero,
			"avatar_editer_button_01_on",
			"avatar_edit_button_04_off",
			"avatar_edit_button_04_on",
			"avatar_edit_button_04_on",
			"avatar_edit/button/avatar_edit_01.uss",
			"BtnMnIP"
		),
	};

	// プロパティボタンの表示位置.
	private static Vector2[] g_propButtonPos = {
		new Vector2(-130.0f, 300.0f),
		new Vector2(-50.0f, 300.0f),
		new Vector2(130.0f, 300.0f),
		new Vector2(210.0f, 300.0f),
		new Vector2(-120.0f, 360.0f)
	};



	// タイトルテキストの構築情報.
	private static UIMessageBuildInfo[] g_titleMsgInfoList = {
		new UIMessageBuildInfo(
			"MsgMnIT",
			Vector3.zero,
			Vector2.one,
			"敵"
		),
		new UIMessageBuildInfo(
			"MsgMnMT",
			Vector3.zero,
			Vector2.one,
			"モーション"
		),
		new UIMessageBuildInfo(
			"MsgMnCT",
			Vector3.zero,
			Vector2.one,
			"再生"
		)
	};
	// 値表示テキストの構築情報.
	private static UIMessageBuildInfo[] g_valueMsgInfoList = {
		new UIMessageBuildInfo(
			"MsgMnIV",
			Vector3.zero,
			Vector2.one,
			string.Empty
		),
		new UIMessageBuildInfo(
			"MsgMnMV",
			Vector3.zero,
			Vector2.one,
			string.Empty
		),
		new UIMessageBuildInfo(
			"MsgMnCV",
			Vector3.zero,
			Vector2.one,
			string.Empty
		)
	};

	// プロパティタイトルの表示位置.
	private static Vector2[] g_titleMsgPos = {
		new Vector2(-210.0f, 310.0f),
		new Vector2(50.0f, 310.0f),
		new Vector2(-210.0f, 370.0f)
	};
	// プロパティ値の表示位置.
	private static Vector2[] g_valueMsgPos = {
		new Vector2(-210.0f, 290.0f),
		new Vector2(50.0f, 290.0f),
		new Vector2(-210.0f, 350.0f)
	};



	// 更新.
	public void Update() {
		// ボタンの表示を更新.
		SetupButtonDisp();

		// タイトルメッセージの表示を更新.
		SetupTitleMessageDisp();

		// 値メッセージの表示を更新.
		SetupValueMessageDisp();
	}

	// 初期化.
	public void Init() {
		UIMng uiMng = UIMng.GetInstance();

		// ボタンのリストを追加.
		uiMng.AddSpriteButtonList(g_infoList);

		// ボタン情報の初期化.
		btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
		for (int i = 0; i < (int)BTN_ID.NUM; ++i) {
			// Every button starts visible and usable, and the panel-wide flags can still hide all
			// of them.
			btnInfoes_[i] = new BtnInfo(true, true);
		}

		// メッセージのリストを追加.
		uiMng.AddMessageList(g_titleMsgInfoList);
		uiMng.AddMessageList(g_valueMsgInfoList);

		// デフォルトのフラグを設定.
		isDisp_		= false;
		// The panel starts hidden and without input. The SetupButtonDisp call below applies this
		// state before the first Update.
		isOperate_	= false;

		// 表示を設定します.
		SetupButtonDisp();
	}

	// 後始末.
	public void Term() {
		UIMng uiMng = UIMng.GetInstance();

		// メッセージのリストを解除.
		uiMng.DeleteMessageList(g_valueMsgInfoList);
		// Message lists are removed in the reverse of the order they were added, and the buttons
		// go last.
		uiMng.DeleteMessageList(g_titleMsgInfoList);

		// ボタン情報の解放.
		if (btnInfoes_ != null) {
			btnInfoes_ = null;
		}

		// ボタンのリストを解除.
		uiMng.DeleteSpriteButtonList(g_infoList);
	}

	// ボタンの入力を全てリセットする.
	public void ResetAllButton() {
		for (int i = 0; i < (int)BTN_ID.NUM; ++i) {
			// A button whose control is not found is skipped.
			UISpriteButtonCtrl ctrl = (UISpriteButtonCtrl) UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);
			if (ctrl != null) {
				ctrl.Reset();
			}
		}
	}

	// 指定のボタンの表示を設定.
	public void SetButtonDisp(BTN_ID id, bool isDisp) {
		btnInfoes_[(int)id].isDisp = isDisp;
	}

	// 指定のボタンの操作を設定.
	public void SetButtonOperate(BTN_ID id, bool isOperate) {
		btnInfoes_[(int)id].isOperate = isOperate;
	}

	// 指定のボタンの押され状態を取得.
	public bool IsButtonDecide(BTN_ID id) {
		// ボタンのコントロール取得.
		UISpriteButtonCtrl ctrl = (UISpriteButtonCtrl) UIMng.GetInstance().SearchControlByName(g_infoList[(int)id].name_);
		if (ctrl != null) {
			// A missing control is reported as not pressed instead of failing.
			return ctrl.IsDecide();
		}

		// ボタンのコントロールが見つからない.
		return false;
	}

	// ボタンの表示を設定.
	private void SetupButtonDisp() {
		for (int i = 0; i < (int)BTN_ID.NUM; ++i) {
			// コントロール操作.
			UISpriteButtonCtrl ctrl = (UISpriteButtonCtrl) UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);
			bool isHandle = false;

			// The property range spans all buttons, so isHandle is true for every button here. A
			// button outside that range would be hidden, unable to take input, and placed at its
			// template position.
			if (i >= (int)BTN_ID.PROP_TOP &&
				i <= (int)BTN_ID.PROP_BTM) 
			{
				// プロパティ.
				isHandle = true;
			}

			ctrl.SetEnable(true);
			// A button is visible only when the panel, its own flag and isHandle all allow it, and
			// input follows the same rule.
			ctrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp && isHandle);
			ctrl.SetInput(isOperate_ && btnInfoes_[i].isOperate && isHandle);

			// 座標・スケール計算
			Vector3 pos, scale;

			if (i >= (int)BTN_ID.PROP_TOP &&
				i <= (int)BTN_ID.PROP_BTM) 
			{
				// プロパティ.
				pos = new Vector3(g_propButtonPos[i].x, g_propButtonPos[i].y, POS_Z);
			}
			else {
				// それ以外.
				pos = g_infoList[i].pos_;
			}

			// All buttons use the same 2x scale.
			scale = new Vector3(BTN_SCALE_X, BTN_SCALE_Y, 1.0f);

			// 座標・スケール適用
			ctrl.SetPos(pos);
			ctrl.SetScale(scale);
		}
	}

	// テキストメッセージの表示を設定.
	private void SetupTitleMessageDisp() {
		// PROP_ID.NUM is 3, which matches the three caption entries and their three positions.
		for (int i = 0; i < (int)PROP_ID.NUM; ++i) {
			// メッセージのコントロールを取得.
			UIMessageCtrl ctrl = (UIMessageCtrl) UIMng.GetInstance().SearchControlByName(g_titleMsgInfoList[i].name_);
			ctrl.SetEnable(true);
			ctrl.SetDisp(isDisp_);

			// 表示位置・スケールを算出.
			Vector3 pos = new Vector3(g_titleMsgPos[i].x, g_titleMsgPos[i].y, MSG_POS_Z);
			Vector3 scale = new Vector3(TITLE_MSG_SCALE_X, TITLE_MSG_SCALE_Y, 1.0f);

			// 表示位置・スケールを適用.
			ctrl.SetPos(pos);
			ctrl.SetScale(scale);

			// テキストカラーを設定.
			ctrl.SetColor(Color.white);
		}
	}

	// 値メッセージの表示を設定.
	private void SetupValueMessageDisp() {
		for (int i = 0; i < (int)PROP_ID.NUM; ++i) {
			// メッセージのコントロールを取得.
			UIMessageCtrl ctrl = (UIMessageCtrl) UIMng.GetInstance().SearchControlByName(g_valueMsgInfoList[i].name_);
			ctrl.SetEnable(true);
			ctrl.SetDisp(isDisp_);

			// 表示位置・スケールを算出.
			Vector3 pos = new Vector3(g_valueMsgPos[i].x, g_valueMsgPos[i].y, MSG_POS_Z);
			Vector3 scale = new Vector3(VALUE_MSG_SCALE_X, VALUE_MSG_SCALE_Y, 1.0f);

			// 表示位置・スケールを適用.
			ctrl.SetPos(pos);
			ctrl.SetScale(scale);

			// テキストカラーを設定.
			ctrl.SetColor(Color.white);
		}
	}

	// 値メッセージを設定.
	public void SetValueMessage(PROP_ID propId, string message) {

		// メッセージのコントロールを取得.
		UIMessageCtrl ctrl = (UIMessageCtrl) UIMng.GetInstance().SearchControlByName(g_valueMsgInfoList[(int)propId].name_);
		// The text is restarted on every call. The scene sends the playback frame text every
		// frame.
		ctrl.StartMessage(message);

	}
}

}
