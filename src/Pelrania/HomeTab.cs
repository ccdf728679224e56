/*
 * Builds and lays out a row of five bottom tabs. Each tab is a sprite button, an icon sprite and a
 * text label, all registered with UIMng from the static build tables and then looked up by name.
 * Init runs from the constructor and stores the found controllers per tab in btnInfoes_. Each
 * Update call reruns SetupButtonDisp, which sizes, places and recolours the controls from the
 * screen resolution, the inherited isDisp_/isOperate_ flags and the per-tab flags. Callers toggle
 * tabs through SetButtonDisp, SetButtonOperate and SetButtonPress, read clicks through
 * IsButtonDecide, and call PreDestroy to unregister the controls.
 */
using UnityEngine;
using solritor;
using Pelrania;

namespace Pelrania
{
	/// <summary>
	/// ホームタブクラス.
	/// </summary>
	public class HomeTab : HomePartsBase
	{
		/// <summary>
		/// ボタンID.
		/// </summary>
		public enum BTN_ID
		{
			/// <summary>
			/// These values double as indexes into btnInfoes_, g_infoList, g_iconInfoList,
			/// g_iconAnimNameOnList and g_msgInfoList, so this order must match the entry order of
			/// every table, and NUM sizes them all.
			/// </summary>
			ADVENTURE = 0,
			TIMELINE  = 1,
			FOLLOW    = 2,
			INVENTORY = 3,
			MISC      = 4,
			NUM
		};

		// ボタン情報.
		private struct BtnInfo
		{
			// 表示フラグ.
			public bool isDisp;
			// 操作フラグ.
			public bool isOperate;
			// ボタン押下フラグ.
			public bool isPress;
			// ボタンコントローラ.
			public UISpriteButtonCtrl btnCtrl;
			// アイコンコントローラ.
			public UISpriteCtrl icoCtrl;
			// メッセージコントローラ.
			public UIMessageCtrl msgCtrl;

			/// <summary>
			/// コンストラクタ.
			/// </summary>
			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
			{
				// Controllers start null and are filled by Init only when the lookup by name
				// succeeds. Because btnInfoes_ is an array of this struct, fields are written
				// through btnInfoes_[i] directly; writing to a local copy would change only the
				// copy.
				isDisp = _isDisp;
				isOperate = _isOperate;
				isPress = _isPress;
				// コントローラ類.
				btnCtrl = null;
				icoCtrl = null;
				msgCtrl = null;
			}
		}

		// Ｙ軸位置基本値.
		private const float POS_Y_BASE = -400.0f;
		// Ｚ軸位置.
		private const float POS_Z  = -18.75f;
		// uv縁.
		private const float UV_MARGIN = 0.5f;
		// アイコンＺ軸位置.
		private const float ICON_POS_Z  = -18.77f;
		// メッセージＺ軸位置.
		private const float MSG_POS_Z   = -18.79f;
		// リソースサイズＸ.
		private const float BTN_RES_SIZE_X = 128.0f;
		// リソースサイズＹ.
		private const float BTN_RES_SIZE_Y = 112.0f;
		// 表示サイズＸ.
		private const float BTN_DISP_SIZE_X = 128.0f;
		// 表示サイズＹ.
		private const float BTN_DISP_SIZE_Y = 112.0f;
		// 表示サイズＹ.
		private const float BTN_DISP_PIXEL_MAX_Y = 112.0f;
		// スケールＸ.
		private const float BTN_SCALE_X = 1.0f;
		// スケールＹ.
		private const float BTN_SCALE_Y = 1.0f;
		// ボタン情報.
		private BtnInfo[] btnInfoes_;
		// ボタン情報リスト.
		private static UISpriteButtonBuildInfo[] g_infoList = new UISpriteButtonBuildInfo[(int)BTN_ID.NUM] {
			new UISpriteButtonBuildInfo(
				// 名前.
				"BtnTAdv",
				// 位置.
				new Vector3(-256.5f, -343.5f, POS_Z),
				// サイズ.
				new Vector2(BTN_SCALE_X, BTN_SCALE_Y),
				// 描画するアニメ名.
				"button",
				// オフ時の描画のUV名.
				"tab_00a",
				// オン時の描画のUV名.
				"tab_00b",
				// 決定時のオフ時描画のUV名.
				"tab_00a",
				// パッケージ名.
				"home/home_tab_01.uss",
				// 親コントロール名.
				string.Empty
			),
			new UISpriteButtonBuildInfo(
				// 名前.
				"BtnTTim",
				// 位置.
				new Vector3(-128.5f, -343.5f, POS_Z),
				// サイズ.
				new Vector2(BTN_SCALE_X, BTN_SCALE_Y),
				// 描画するアニメ名.
				"button",
				// オフ時の描画のUV名.
				"tab_00a",
				// オン時の描画のUV名.
				"tab_00b",
				// 決定時のオフ時描画のUV名.
				"tab_00a",
				// パッケージ名.
				"home/home_tab_01.uss",
				// 親コントロール名.
				"BtnTAdv"
			),
			new UISpriteButtonBuildInfo(
				// 名前.
				"BtnTFol",
				// 位置.
				new Vector3(-0.5f, -343.5f, POS_Z),
				// サイズ.
				new Vector2(BTN_SCALE_X, BTN_SCALE_Y),
				// 描画するアニメ名.
				"button",
				// オフ時の描画のUV名.
				"tab_00a",
				// オン時の描画のUV名.
				"tab_00b",
				// 決定時のオフ時描画のUV名.
				"tab_00a",
				// パッケージ名.
				"home/home_tab_01.uss",
				// 親コントロール名.
				"BtnTAdv"
			),
			new UISpriteButtonBuildInfo(
				// 名前.
				"BtnTInv",
				// 位置.
				new Vector3(127.5f, -343.5f, POS_Z),
				// サイズ.
				new Vector2(BTN_SCALE_X, BTN_SCALE_Y),
				// 描画するアニメ名.
				"button",
				// オフ時の描画のUV名.
				"tab_00a",
				// オン時の描画のUV名.
				"tab_00b",
				// 決定時のオフ時描画のUV名.
				"tab_00a",
				// パッケージ名.
				"home/home_tab_01.uss",
				// 親コントロール名.
				"BtnTAdv"
			),
			new UISpriteButtonBuildInfo(
				// 名前.
				"BtnTMis",
				// 位置.
				new Vector3(255.5f, -343.5f, POS_Z),
				// サイズ.
				new Vector2(BTN_SCALE_X, BTN_SCALE_Y),
				// 描画するアニメ名.
				"button",
				// オフ時の描画のUV名.
				"tab_00a",
				// オン時の描画のUV名.
				"tab_00b",
				// 決定時のオフ時描画のUV名.
				"tab_00a",
				// パッケージ名.
				"home/home_tab_01.uss",
				// 親コントロール名.
				"BtnTAdv"
			)
		};

		// アイコン情報リスト.
		private static UISpriteBuildInfo[] g_iconInfoList = new UISpriteBuildInfo[(int)BTN_ID.NUM] {
			new UISpriteBuildInfo(
				// 名前.
				"IcoTAdv",
				// 位置.
				new Vector3(-256.5f, -343.5f, ICON_POS_Z),
				// サイズ.
				new Vector2(BTN_SCALE_X, BTN_SCALE_Y),
				// 描画するアニメ名.
				"tab_01a",
				// パッケージ名.
				"home/home_tab_01.uss",
				// 親コントロール名.
				string.Empty
			),
			new UISpriteBuildInfo(
				// 名前.
				"IcoTTim",
				// 位置.
				new Vector3(-128.5f, -343.5f, ICON_POS_Z),
				// サイズ.
				new Vector2(BTN_SCALE_X, BTN_SCALE_Y),
				// 描画するアニメ名.
				"tab_02a",
				// パッケージ名.
				"home/home_tab_01.uss",
				// 親コントロール名.
				"IcoTAdv"
			),
			new UISpriteBuildInfo(
				// 名前.
				"IcoTFol",
				// 位置.
				new Vector3(-0.5f, -343.5f, ICON_POS_Z),
				// サイズ.
				new Vector2(BTN_SCALE_X, BTN_SCALE_Y),
				// 描画するアニメ名.
				"tab_03a",
				// パッケージ名.
				"home/home_tab_01.uss",
				// 親コントロール名.
				"IcoTAdv"
			),
			new UISpriteBuildInfo(
				// 名前.
				"IcoTInv",
				// 位置.
				new Vector3(127.5f, -343.5f, ICON_POS_Z),
				// サイズ.
				new Vector2(BTN_SCALE_X, BTN_SCALE_Y),
				// 描画するアニメ名.
				"tab_04a",
				// パッケージ名.
				"home/home_tab_01.uss",
				// 親コントロール名.
				"IcoTAdv"
			),
			new UISpriteBuildInfo(
				// 名前.
				"IcoTMis",
				// 位置.
				new Vector3(255.5f, -343.5f, ICON_POS_Z),
				// サイズ.
				new Vector2(BTN_SCALE_X, BTN_SCALE_Y),
				// 描画するアニメ名.
				"tab_05a",
				// パッケージ名.
				"home/home_tab_01.uss",
				// 親コントロール名.
				"IcoTAdv"
			)
		};

		// アイコンON時アニメ名リスト.
		// ボタン情報リストの並びと一致.
		static string[] g_iconAnimNameOnList = new string[(int)BTN_ID.NUM] {
			"tab_01b", // IcoTAdv.
			"tab_02b", // IcoTTim.
			"tab_03b", // IcoTFol.
			"tab_04b", // IcoTInv.
			"tab_05b"  // IcoTMis.
		};

		// メッセージ情報リスト.
		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[(int)BTN_ID.NUM] {
			new UIMessageBuildInfo(
				// 名前.
				"MsgTAdv",
				// 位置.
				new Vector3(-256.5f, -385.5f, MSG_POS_Z),
				// サイズ.
				new Vector2(1.0f, 1.0f),
				// メッセージＩＤ.
				"MES_HomeTab_Adventure",
				// メッセージセットＩＤ.
				TextMng.TextSetID.Game
			),
			new UIMessageBuildInfo(
				// 名前.
				"MsgTTim",
				// 位置.
				new Vector3(-128.5f, -385.5f, MSG_POS_Z),
				// サイズ.
				new Vector2(1.0f, 1.0f),
				// メッセージＩＤ.
				"MES_HomeTab_Timeline",
				// メッセージセットＩＤ.
				TextMng.TextSetID.Game
			),
			new UIMessageBuildInfo(
				// 名前.
				"MsgTFol",
				// 位置.
				new Vector3(-0.5f, -385.5f, MSG_POS_Z),
				// サイズ.
				new Vector2(1.0f, 1.0f),
				// メッセージＩＤ.
				"MES_HomeTab_Follow",
				// メッセージセットＩＤ.
				TextMng.TextSetID.Game
			),
			new UIMessageBuildInfo(
				// 名前.
				"MsgTInv",
				// 位置.
				new Vector3(127.5f, -385.5f, MSG_POS_Z),
				// サイズ.
				new Vector2(1.0f, 1.0f),
				// メッセージＩＤ.
				"MES_HomeTab_Inventory",
				// メッセージセットＩＤ.
				TextMng.TextSetID.Game
			),
			new UIMessageBuildInfo(
				// 名前.
				"MsgTMis",
				// 位置.
				new Vector3(255.5f, -385.5f, MSG_POS_Z),
				// サイズ.
				new Vector2(1.0f, 1.0f),
				// メッセージＩＤ.
				"MES_HomeTab_Misc",
				// メッセージセットＩＤ.
				TextMng.TextSetID.Game
			)
		};

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public HomeTab()
		{
			// Init registers controls with UIMng, so each construction must be paired with a
			// PreDestroy call that removes them again.
			Init();
		}

		/// <summary>
		/// 解放前処理.
		/// </summary>
		public void PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// 更新関数(ボタンの描画を更新）.
		/// </summary>
		public void Update()
		{
			// The layout is recomputed from the current resolution on every call, so screen
			// changes and flag changes made since the last call take effect here.
			SetupButtonDisp();
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		private void Init()
		{
			// All tabs start shown, operable and not pressed. What actually appears is still gated
			// by the inherited isDisp_ and isOperate_, which Init sets false further down.
			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			for (int i = 0; i < (int)BTN_ID.NUM; i ++)
			{
				btnInfoes_[i] = new BtnInfo(true, true, false);
			}

			// ボタン作成.
			UIMng.GetInstance().AddSpriteButtonList(g_infoList);
			// The whole table is registered in one call, and then each control is fetched by its
			// table name. A lookup that returns null leaves that controller field null.
			for (int i = 0; i < (int)BTN_ID.NUM; i ++)
			{
				// コントローラ取得.
				UISpriteButtonCtrl btnCtrl = (UISpriteButtonCtrl)UIMng.GetInstance().SearchControlByName(
					g_infoList[i].name_);
				if (btnCtrl != null)
				{
					solritor.Sprite spr = btnCtrl.GetSprite();
					// UVに余裕を持たせる(UV継ぎ目対処).
					spr.SetUvMargin(UV_MARGIN);
					// 指定属性のみを適用する.
					spr.SetEvalAttributeFlags(solritor.Sprite.AttrFlag.Cell);
					btnInfoes_[i].btnCtrl = btnCtrl;
				}
			}

			// アイコン作成.
			UIMng.GetInstance().AddSpriteList(g_iconInfoList);
			// Icons are registered and fetched by name the same way, one per tab index, so icon i
			// belongs to button i.
			for (int i = 0; i < (int)BTN_ID.NUM; i ++)
			{
				// コントローラ取得.
				UISpriteCtrl icoCtrl = (UISpriteCtrl)UIMng.GetInstance().SearchControlByName(
					g_iconInfoList[i].name_);
				if (icoCtrl != null)
				{
					solritor.Sprite spr = icoCtrl.GetSprite();
					// 指定属性のみを適用する.
					spr.SetEvalAttributeFlags(solritor.Sprite.AttrFlag.Cell);
					btnInfoes_[i].icoCtrl = icoCtrl;
				}
			}

			// メッセージ作成.
			UIMng.GetInstance().AddMessageList(g_msgInfoList);
			for (int i = 0; i < (int)BTN_ID.NUM; i++)
			{
				// コントローラ取得.
				UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(
					g_msgInfoList[i].name_);
				if (msgCtrl != null)
				{
					btnInfoes_[i].msgCtrl = msgCtrl;
				}
			}

			// 初期表示.
			isDisp_ = false;
			// Together with isDisp_ above, this makes the first SetupButtonDisp hide every control
			// and turn off input until the inherited flags are changed.
			isOperate_ = false;
			// ボタン調整.
			SetupButtonDisp();
		}

		/// <summary>
		/// 破棄.
		/// </summary>
		private void Term()
		{
			// Controls are removed in the reverse order of creation: labels first, then icons,
			// then buttons.
			UIMng.GetInstance().DeleteMessageList(g_msgInfoList);

			// アイコン削除.
			UIMng.GetInstance().DeleteSpriteList(g_iconInfoList);

			// ボタン削除.
			UIMng.GetInstance().DeleteSpriteButtonList(g_infoList);

			// リスト削除.
			if (btnInfoes_ != null)
			{
				btnInfoes_ = null;
			}
		}

		/// <summary>
		/// 全ボタンのリセット.
		/// </summary>
		public void ResetAllButton()
		{
			// Only buttons that Init actually found are reset; icons and labels are left as they
			// are.
			for (int i = 0; i < (int)BTN_ID.NUM; i ++)
			{
				UISpriteButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
				if (btnCtrl != null)
				{
					btnCtrl.Reset();
				}
			}
		}

		/// <summary>
		/// ボタンの表示設定.
		/// </summary>
		public void SetButtonDisp(BTN_ID id, bool isDisp)
		{
			// The flag takes effect at the next Update, where it is ANDed with the inherited
			// isDisp_ for the button, the icon and the label together.
			btnInfoes_[(int)id].isDisp = isDisp;
		}

		/// <summary>
		/// ボタンの操作設定.
		/// </summary>
		public void SetButtonOperate(BTN_ID id, bool isOperate)
		{
			// This flag takes effect at the next Update, where it is ANDed with the inherited
			// isOperate_ and passed to the button's SetInput.
			btnInfoes_[(int)id].isOperate = isOperate;
		}

		/// <summary>
		/// ボタンの押下状態設定.
		/// </summary>
		public void SetButtonPress(BTN_ID id, bool isPress)
		{
			// A pressed tab uses its on UV as the button's off image, and its icon and label
			// switch to their on look, even without focus.
			btnInfoes_[(int)id].isPress = isPress;
		}

		/// <summary>
		/// ボタン決定判定.
		/// </summary>
		public bool IsButtonDecide(BTN_ID id)
		{
			UISpriteButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
			if (btnCtrl != null)
			{
				// Reports whatever decide state the button control holds. Within this class, only
				// ResetAllButton clears that state.
				return btnCtrl.IsDecide();
			}
			return false;
		}

		/// <summary>
		/// どれかのボタンフォーカス判定.
		/// </summary>
		public bool IsOperating()
		{
			// Returns true as soon as any tab holds UI focus; the press flags play no part here.
			for (int i = 0; i < (int)BTN_ID.NUM; i++)
			{
				if (IsFocusOnButton((BTN_ID)i) == true)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 指定ボタンのフォーカス判定.
		/// </summary>
		private bool IsFocusOnButton(BTN_ID id)
		{
			solritor.Debug.Assert((int)id >= 0 && (int)id < (int)BTN_ID.NUM);
			UICtrl focusCtrl = UIMng.GetInstance().GetFocusControl();
			if (focusCtrl == null)
			{
				return false;
			}
			UICtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
			// Casting both sides to object forces a reference comparison, so an overloaded == on
			// the controller types cannot affect the match.
			if ((object)focusCtrl == (object)btnCtrl)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 適正な位置を取得.
		/// </summary>
		public static Vector3 GetSuitableDispPos()
		{
			Vector2 suitableSize = GetSuitableDispSize();
			Vector3 suitablePos;
			suitablePos.x = 0;
			// The row's centre sits half a row height above POS_Y_BASE, which puts its bottom edge
			// at -400. For a 56-unit row the centre is at y = -372.
			suitablePos.y = POS_Y_BASE + (suitableSize.y * 0.5f);
			suitablePos.z = POS_Z;
			return suitablePos;
		}

		/// <summary>
		/// 適正なサイズを取得.
		/// </summary>
		public static Vector2 GetSuitableDispSize()
		{
			// Width is the screen width in UI units. Height is one fifth of that width, scaled to
			// the 128:112 button aspect and by DPI, then capped twice. Example: resolution 1280
			// wide, ratio 2, dpi 1 gives width 640 and each tab 128. Height is 112, the first cap
			// is 112, the second cap is 112 / 2 * 1 = 56, so the result is 640 x 56.
			Vector2 suitableSize;
			// 解像度(縦横ピクセル数)取得.
			Vector2 resolutionSize = GameConst.GetResolution();
			// 解像度(縦横ピクセル数)比率取得.
			float resolutionRatio = GameConst.GetResolutionRatio();
			// ＤＰＩ取得.
			float dpiRatio = GameConst.GetDpiRatio();
			// 横幅を適切なサイズとして設定する.
			suitableSize.x = resolutionSize.x / resolutionRatio; // UIの大きさは固定なのでリソースの解像度比率で割る.
			// 高さはボタン１つ分の幅から算出する.
			suitableSize.y = ((suitableSize.x / (float)(BTN_ID.NUM)) * BTN_RES_SIZE_Y / BTN_RES_SIZE_X) * dpiRatio;
			// 解像度に対するピクセルの限界サイズ.
			float maxSizeY = (suitableSize.x / (float)(BTN_ID.NUM)) * BTN_RES_SIZE_Y / BTN_RES_SIZE_X;
			// 画面に対して最大にしたときの大きさ.
			float maxSizeYMulNativeResolution = BTN_DISP_PIXEL_MAX_Y / resolutionRatio * dpiRatio;
			// 上限で制限.
			if (suitableSize.y > maxSizeY)
			{
				// maxSizeY equals the height before the DPI factor, so this cap only bites when
				// dpiRatio exceeds 1, and it keeps the tabs at their resource aspect.
				suitableSize.y = maxSizeY;
			}
			if (suitableSize.y > maxSizeYMulNativeResolution)
			{
				// The second cap limits the height to BTN_DISP_PIXEL_MAX_Y screen pixels after
				// DPI; in the example above it cuts 112 to 56.
				suitableSize.y = maxSizeYMulNativeResolution;
			}
			return suitableSize;
		}

		/// <summary>
		/// ボタンの表示調整.
		/// </summary>
		private void SetupButtonDisp()
		{
			// In the 640 x 56 example each tab gets 128 units, so fixedScale is 1 across and 0.5
			// down.
			Vector2 eachSize = GetSuitableDispSize();
			eachSize.x /= (float)((BTN_ID.NUM));
			Vector2 fixedScale;
			fixedScale.x = eachSize.x / BTN_RES_SIZE_X;
			fixedScale.y = eachSize.y / BTN_RES_SIZE_Y;

			// The icon scale copies the vertical factor to both axes, so icons keep their shape
			// when a tab is stretched sideways; labels get 60 % of it, 0.3 in the example.
			Vector2 fixedIconScale;
			fixedIconScale.x = fixedScale.y;
			fixedIconScale.y = fixedScale.y;

			Vector2 fixedMsgScale;
			fixedMsgScale.x = fixedScale.y * 0.6f;
			fixedMsgScale.y = fixedScale.y * 0.6f;

			for (int i = 0; i < (int)BTN_ID.NUM; i ++)
			{
				// 描画要素取得.
				UISpriteButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
				UISpriteCtrl icoCtrl = btnInfoes_[i].icoCtrl;
				UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
				// フォーカスに合っているか、 切り替え用がONになっているかでアイコンとメッセージを決める.
				bool isPress = ((object)UIMng.GetInstance().GetFocusControl() == (object)btnCtrl || btnInfoes_[i].isPress);
				// ボタン設定.
				btnCtrl.SetEnable(true);
				// A control is shown only when both the inherited flag and the tab flag are true;
				// input follows the same rule with the operate flags.
				btnCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp);
				btnCtrl.SetInput(isOperate_ && btnInfoes_[i].isOperate);
				// x = eachSize.x * (i - 2) centres the five tabs on 0: with 128-unit tabs they sit
				// at -256, -128, 0, 128 and 256. This overrides the build-table positions on every
				// update.
				btnCtrl.SetPos(new Vector3(eachSize.x * (i - 2), POS_Y_BASE + (eachSize.y * 0.5f), POS_Z));
				btnCtrl.SetScale(fixedScale);
				btnCtrl.SetOffAnimNo((btnInfoes_[i].isPress == true) ? g_infoList[i].animNameOn_ : g_infoList[i].animNameOff_);
				// アイコン設定.
				icoCtrl.SetEnable(true);
				icoCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp);
				icoCtrl.SetPos(new Vector3(eachSize.x * (i - 2), POS_Y_BASE + (eachSize.y * 0.5f), ICON_POS_Z));
				icoCtrl.SetScale(fixedIconScale);
				icoCtrl.SetAnimNo((isPress == true) ? g_iconAnimNameOnList[i] : g_iconInfoList[i].animName_);
				// メッセージ設定.
				msgCtrl.SetEnable(true);
				msgCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp);
				// The label sits an eighth of the row height above the bottom, for example -400 +
				// 56 * 0.125 = -393, below the icon centre at -372.
				msgCtrl.SetPos(new Vector3(eachSize.x * (i - 2), POS_Y_BASE + (eachSize.y * 0.125f), MSG_POS_Z));
				msgCtrl.SetScale(fixedMsgScale);
				// メッセージ色設定.
				msgCtrl.SetColor((isPress == true) ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);
			}
		}
	};
};
