/*
 * Shows one enemy's status panel on the home screen: a background window, a text block with name,
 * element, stats, skills and resistance/weakness labels, the enemy model, and element, resistance
 * and weakness icons. Each Update first hit-tests the previous frame's touch areas, then rebuilds
 * the panel in a fixed order. SetupMessageDisp redraws the text only when the enemy, the canvas
 * size or a Refresh request changes. When it does, it clears the touch-area list and stores the
 * icon anchor positions that the three icon setups read later in the same Update. A touch on an
 * area exposes that area's item ID and a popup position through GetManualItemID and GetManualPos
 * for that frame only.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Pelrania {
	// タイムライン：敵表示クラス.
	// ※ホーム画面から遷移する.
	public class TimelineEnemyDisplay : TimelinePartsBase {
		/// <summary>
		/// Depth of the panel; GetSuitableDispPos places the window at this z.
		/// </summary>
		private const float WIN_POS_Z = -17.0f;
		/// <summary>
		/// Reference height of the text canvas: the message scale is the panel height divided by
		/// this, so a 384-high panel draws text at 0.5.
		/// </summary>
		private const float MSG_RES_SIZE_Y = 768.0f;
		/// <summary>
		/// Left and right margins as fractions of the panel width; together they remove 30% of the
		/// width from the text canvas.
		/// </summary>
		private const float MSG_DISP_MARGIN_RATIO_LX = 0.15f;
		private const float MSG_DISP_MARGIN_RATIO_RX = 0.15f;
		private const float MSG_DISP_OFS_RATIO_X = 0.0f;
		private const float MODEL_DISP_OFS_RATIO_X = 0.0f;
		/// <summary>
		/// The model is raised by 5% of the panel height from the panel centre.
		/// </summary>
		private const float MODEL_DISP_OFS_RATIO_Y = 0.05f;
		private const float MODEL_DISP_SCALE = 0.6875f;
		/// <summary>
		/// Icon constants pair an on-screen size with the source size in the sprite sheet; each
		/// sprite's scale is their ratio, 32/64 = 0.5.
		/// </summary>
		private const float ESSENCE_ICON_DISP_SIZE_X = 32.0f;
		private const float ESSENCE_ICON_DISP_SIZE_Y = 32.0f;
		private const float ESSENCE_ICON_RES_SIZE_X = 64.0f;
		private const float ESSENCE_ICON_RES_SIZE_Y = 64.0f;
		private const float RESIST_ICON_DISP_SIZE_X = 32.0f;
		private const float RESIST_ICON_DISP_SIZE_Y = 32.0f;
		private const float RESIST_ICON_RES_SIZE_X = 64.0f;
		private const float RESIST_ICON_RES_SIZE_Y = 64.0f;
		private const float MANUAL_DISP_OFS_RATIO_X = 0.0f;
		/// <summary>
		/// A touch popup is placed 5% of the panel height above the touch point.
		/// </summary>
		private const float MANUAL_DISP_OFS_RATIO_Y = 0.05f;

		// ダイアログ情報リスト.
		private static UIWindowBuildInfo[] g_winInfoList = new UIWindowBuildInfo[]{
			new UIWindowBuildInfo( "WinTED", Vector3.zero, Vector2.zero, GameConst.CommonFullUvs, false, "common/enemy_status_01", string.Empty )
		};

		// メッセージ行ピッチ.
		private static Vector2 g_msgPitch = new Vector2( 0.0f, 40.0f );
		// メッセージ文字色.
		private static Color g_msgColor = Color.black;

		// メッセージ情報リスト.
		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]{
			new UIMessageBuildInfo( "MsgTED", Vector3.zero, Vector2.one, null )
		};

		// 総インデックス.
		private static int totalIndex_ = 0;

		// タグテキスト解釈クラス.
		private TextTagParser parser_ = null;

		// 敵情報.
		private EnemyData enemy_ = null;
		// メッセージ用・敵情報.
		private EnemyData msgEnemy_ = null;
		// モデル用・敵情報.
		private EnemyData modelEnemy_ = null;
		// メッセージ用のCUI幅情報.
		private Vector2 msgCanvasSize_ = Vector2.zero;
		// ウインドウのプレハブ名.
		private string winModifiedName_ = null;
		// メッセージのプレハブ名.
		private string msgModifiedName_ = null;
		// メッセージリフレッシュフラグ.
		private bool isMsgRefresh_ = false;
		// アイコンあたり判定リフレッシュフラグ.
		private bool isIconAtariRefresh_ = false;
		// 手動アイテム参照ID.
		private string manualItemID_ = null;
		// 手動位置.
		private Vector3 manualPos_ = Vector3.zero;

		// ウインドウUI制御部.
		private UIWindowCtrl winCtrl_ = null;
		// メッセージUI制御部.
		private UIMessageCtrl msgCtrl_ = null;
		// モデル.
		private EnemyModel model_ = null;
		// 属性アイコン.
		private solritor.Sprite essenceIcon_ = null;
		// 属性アイコンの半径基点座標.
		private Vector3 essenceIconHeadPos_ = Vector3.zero;
		// 属性アイコンの領域サイズ.
		private Vector2 essenceIconRegionSize_ = Vector2.zero;
		// 耐性アイコン.
		private solritor.Sprite[] resistIcons_ = null;
		// 耐性アイコンの半径基点座標.
		private Vector3 resistIconHeadPos_ = Vector3.zero;
		// 耐性アイコンの領域サイズ.
		private Vector2 resistIconRegionSize_ = Vector2.zero;
		// 弱点アイコン.
		private solritor.Sprite[] weakIcons_ = null;
		// 弱点アイコンの半径基点座標.
		private Vector3 weakIconHeadPos_ = Vector3.zero;
		// 弱点アイコンの領域サイズ.
		private Vector2 weakIconRegionSize_ = Vector2.zero;
		// 基本表示座標.
		private Vector3 baseDispPos_ = Vector3.zero;
		// 基本表示サイズ.
		private Vector2 baseDispSize_ = Vector2.zero;
		// 表示範囲深度Z.
		private float dispRangeZ_ = 0.0f;

		// あたり判定情報構造体.
		private struct AtariInfo {
			/// <summary>
			/// Centre of the touch area in world coordinates; ProcOperate tests half-open ranges of
			/// size/2 around it.
			/// </summary>
			public Vector2 pos;
			public Vector2 size;
			/// <summary>
			/// Item ID reported through GetManualItemID: a skill ID, or a "Status_" key built from
			/// an element.
			/// </summary>
			public string itemID;
		}

		// あたり判定情報リスト.
		private List<AtariInfo> atariInfoes_ = null;

		// コンストラクタ.
		public TimelineEnemyDisplay() {
			// Init registers this instance's window and message with UIMng, so each construction
			// must be matched by PreDestroy to remove them.
			Init();
		}

		// プレデストラクタ.
		public void PreDestroy() {
			// Releases sprites, the model and the UI controls that Init and Update created.
			Term();
		}


		// 更新.
		public void Update() {
			// 表示領域座標・サイズを取得する。
			baseDispPos_ = GetSuitableDispPos();
			// Position and size are recomputed every frame from the current nav bar, tab and
			// resolution, so the panel follows layout changes.
			baseDispSize_ = GetSuitableDispSize();
			// Depth range used to layer the parts: message at z-0.06, icons at z-0.04, model at
			// z-0.02 relative to the window.
			dispRangeZ_ = -0.2f;

			// 手動情報をクリアする。
			manualItemID_ = null;

			// 敵フィールドを操作する。
			if(isOperate_) {
				// Runs before the setups below, so it hit-tests the touch areas built on earlier
				// frames. It also runs after manualItemID_ is cleared, so an ID is only reported
				// on a frame that has a matching touch.
				ProcOperate();
			}

			// 背景ウインドウをセットアップする。
			SetupBaseDisp();
			// メッセージをセットアップする。
			SetupMessageDisp();
			// モデルをセットアップする。
			SetupModelDisp();
			// 属性アイコンをセットアップする。
			SetupEssenceIconDisp();
			// 耐性アイコンをセットアップする。
			SetupResistanceIconDisp();
			// 弱点アイコンをセットアップする。
			SetupWeaknessIconDisp();

			// あたり判定変更リフレッシュフラグを終了する。
			isIconAtariRefresh_ = false;
		}

		// UIの表示設定を行う.
		public void SetUIEnable(bool isUIEnable) {
			// Only switches the UI controls on or off; the model and icon sprites are not affected
			// here.
			if(winCtrl_ != null) {
				winCtrl_.SetEnable(isUIEnable);
			}
			if(msgCtrl_ != null) {
				msgCtrl_.SetEnable(isUIEnable);
			}
		}

		// 描画の表示設定を行う.
		public override void SetDisp(bool isDisp) {
			// Equivalent to the two-argument form with isImmediately false.
			SetDisp(isDisp, false);
		}

		// 描画の表示設定を行う.
		public override void SetDisp(bool isDisp, bool isImmediately) {
			// Stored so that later Updates keep applying the same visibility through the Setup
			// methods.
			isDisp_ = isDisp;
			if(winCtrl_ != null) {
				winCtrl_.SetDisp(isDisp_, isImmediately);
			}
			if(msgCtrl_ != null) {
				msgCtrl_.SetDisp(isDisp_, isImmediately);
			}
			if(model_ != null) {
				model_.SetDisp(isDisp_, isImmediately);
			}
			if(essenceIcon_ != null) {
				// Icons stay hidden while no enemy is set, even when the panel is shown.
				essenceIcon_.SetDisp(isDisp_ && IsEssenceIconValid(), isImmediately);
			}
			if(resistIcons_ != null) {
				// The loops cover the 12 sprites created in Init; a slot is visible only when its
				// index is below the enemy's total resistance or weakness count.
				for(int i = 0; i < 12; i++) {
					if(resistIcons_[i] != null) {
						resistIcons_[i].SetDisp(isDisp_ && IsResistanceIconValid(i), isImmediately);
					}
				}
			}
			if(weakIcons_ != null) {
				for(int i = 0; i < 12; i++) {
					if(weakIcons_[i] != null) {
						weakIcons_[i].SetDisp(isDisp_ && IsWeaknessIconValid(i), isImmediately);
					}
				}
			}
		}

		// 描画表示が有効かどうか.
		public bool IsDisp() {
			return isDisp_;
		}

		// 敵情報を設定する。
		public void SetEnemyData(EnemyData enemy) {
			// Only stores the reference. The next Update notices the change by comparing it with
			// msgEnemy_ and modelEnemy_, then rebuilds the text and the model.
			enemy_ = enemy;
		}

		// 敵情報を取得する。
		public EnemyData GetEnemyData() {
			return enemy_;
		}

		// リフレッシュする。
		public void Refresh() {
			// Forces the next Update to redraw the text and rebuild the touch areas even when the
			// enemy and canvas size are unchanged.
			isMsgRefresh_ = true;
		}

		// 手動アイテム参照IDを取得する。
		public string GetManualItemID() {
			// Null unless this frame's ProcOperate found a touch inside a touch area.
			return manualItemID_;
		}

		// 手動位置を取得する。
		public Vector3 GetManualPos() {
			// Keeps the last matched touch position after manualItemID_ is cleared; check the ID
			// first.
			return manualPos_;
		}


		// 初期化.
		private void Init() {
			// インデックスを取得する。
			int index = totalIndex_++;

			// CUI処理部を生成する。
			enemy_ = null;
			msgEnemy_ = null;
			msgCanvasSize_ = Vector2.zero;
			// The static counter gives each instance distinct UI control names, e.g. "WinTED_0",
			// "WinTED_1", so SearchControlByName finds this instance's own controls.
			winModifiedName_ = g_winInfoList[0].name_ + "_" + index;
			msgModifiedName_ = g_msgInfoList[0].name_ + "_" + index;
			isMsgRefresh_ = false;
			isIconAtariRefresh_ = false;
			manualItemID_ = null;
			manualPos_ = Vector3.zero;

			// メッセージモデル系の処理部を生成する。
			model_ = null;

			// 初期設定を行う。
			baseDispPos_ = Vector3.zero;
			baseDispSize_ = Vector2.zero;
			dispRangeZ_ = 0.0f;

			// ダイアログ生成情報を取得して追加処理する。
			UIWindowBuildInfo winBuild = g_winInfoList[0].Clone();
			winBuild.name_ = winModifiedName_;
			// The window must be added before it can be looked up by name on the next line.
			UIMng.GetInstance().AddWindow(winBuild);

			// ダイアログ制御部を取得する。
			winCtrl_ = UIMng.GetInstance().SearchControlByName(winModifiedName_) as UIWindowCtrl;

			// メッセージ生成情報を取得して追加処理する。
			UIMessageBuildInfo msgBuild = g_msgInfoList[0].Clone();
			msgBuild.name_ = msgModifiedName_;
			// The message control is added and then looked up the same way; pitch and colour are
			// only applied if the lookup succeeds.
			UIMng.GetInstance().AddMessage(msgBuild);

			// メッセージ制御部を取得する。
			msgCtrl_ = UIMng.GetInstance().SearchControlByName(msgModifiedName_) as UIMessageCtrl;
			if(msgCtrl_ != null) {
				msgCtrl_.SetPitch(g_msgPitch);
				msgCtrl_.SetColor(g_msgColor);
			}

			// 属性アイコンの生成をする。
			essenceIcon_ = new solritor.Sprite(0);
			solritor.Debug.Assert(essenceIcon_ != null);
			// This sprite owns the loaded sheet; the resistance and weakness sprites below share
			// it through LoadShare.
			essenceIcon_.Load("status_icon/status_icon.uss", "");
			// 属性アイコンの半径基点座標を設定する。
			essenceIconHeadPos_ = Vector3.zero;
			essenceIconRegionSize_ = Vector2.zero;

			// 耐性アイコンの生成をする。
			resistIcons_ = new solritor.Sprite[12];
			solritor.Debug.Assert(resistIcons_ != null);
			for(int i = 0; i < 12; i++) {
				resistIcons_[i] = new solritor.Sprite(0);
				solritor.Debug.Assert(resistIcons_[i] != null);
				resistIcons_[i].LoadShare("status_icon/status_icon.uss", essenceIcon_, "");
			}
			// 耐性アイコンの半径基点座標を設定する。
			resistIconHeadPos_ = Vector3.zero;
			resistIconRegionSize_ = Vector2.zero;

			// 弱点アイコンの生成をする。
			weakIcons_ = new solritor.Sprite[12];
			solritor.Debug.Assert(weakIcons_ != null);
			for(int i = 0; i < 12; i++) {
				weakIcons_[i] = new solritor.Sprite(0);
				solritor.Debug.Assert(weakIcons_[i] != null);
				weakIcons_[i].LoadShare("status_icon/status_icon.uss", essenceIcon_, "");
			}
			// 弱点アイコンの半径基点座標を設定する。
			weakIconHeadPos_ = Vector3.zero;
			weakIconRegionSize_ = Vector2.zero;

			// あたり判定情報リストを生成する。
			atariInfoes_ = new List<AtariInfo>();

			// タグテキスト解釈クラスを生成する。
			CreateTagParser();
		}

		// 解放.
		private void Term() {
			// タグテキスト解釈クラスを破棄する。
			DestroyTagParser();

			// あたり判定情報リストを破棄する。
			atariInfoes_ = null;

			// モデルを削除する。
			if(model_ != null) {
				// The model is released before the sprites and UI controls.
				model_.PreDestroy();
				model_ = null;
			}

			// 弱点アイコンを削除する。
			if(weakIcons_ != null) {
				// Sharing sprites are destroyed before essenceIcon_, which owns the sheet they
				// share.
				for(int i = 12 - 1; i >= 0; i--) {
					if(weakIcons_[i] != null) {
						weakIcons_[i].PreDestroy();
						weakIcons_[i] = null;
					}
				}
				weakIcons_ = null;
			}

			// 耐性アイコンを削除する。
			if(resistIcons_ != null) {
				for(int i = 12 - 1; i >= 0; i--) {
					if(resistIcons_[i] != null) {
						resistIcons_[i].PreDestroy();
						resistIcons_[i] = null;
					}
				}
				resistIcons_ = null;
			}

			// 属性アイコンを削除する。
			if(essenceIcon_ != null) {
				essenceIcon_.PreDestroy();
				essenceIcon_ = null;
			}

			// メッセージを削除する。
			if(msgCtrl_ != null) {
				// UI controls are deleted last, in reverse order of their creation in Init.
				UIMng.GetInstance().DeleteControl(msgCtrl_);
				msgCtrl_ = null;
			}

			// ダイアログを削除する。
			if(winCtrl_ != null) {
				UIMng.GetInstance().DeleteControl(winCtrl_);
				winCtrl_ = null;
			}
		}

		// 操作処理.
		private void ProcOperate() {
			// 単純にアイテム詳細だけ用意する。
			if(solritor.Pad.IsTouched()) {
				// Entries are tested in list order and the first hit wins: text areas, then the
				// element icon, then resistance and weakness icons.
				Vector2 touchPos = GameConst.GetWorldPosByScreenPos(solritor.Pad.GetTouchPoint());
				for(int i = 0; i < atariInfoes_.Count; i++) {
					// Ranges are half-open, so a touch on the shared edge of two touching areas
					// matches only the right or upper one.
					if(touchPos.x >= atariInfoes_[i].pos.x + atariInfoes_[i].size.x * -0.5f &&
					   touchPos.x <  atariInfoes_[i].pos.x + atariInfoes_[i].size.x * +0.5f &&
						touchPos.y >= atariInfoes_[i].pos.y + atariInfoes_[i].size.y * -0.5f &&
						touchPos.y <  atariInfoes_[i].pos.y + atariInfoes_[i].size.y * +0.5f) {
						manualItemID_ = atariInfoes_[i].itemID;
						// Only the y offset is nonzero, so the popup sits 5% of the panel height
						// above the touch.
						manualPos_.x = touchPos.x + baseDispSize_.x * MANUAL_DISP_OFS_RATIO_X;
						manualPos_.y = touchPos.y + baseDispSize_.y * MANUAL_DISP_OFS_RATIO_Y;
						manualPos_.z = 0.0f;
						break;
					}
				}
			}
		}

		// 表示に適した位置を取得する。
		private Vector3 GetSuitableDispPos() {
			// The panel is centred horizontally. Vertically it is shifted by half the height
			// difference between the bottom tab and the left nav bar, e.g. heights 100 and 140
			// give y = 20.
			Vector2 leftBtnSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 bottomBtnSize = HomeTab.GetSuitableDispSize();
			Vector3 pos = new Vector3(
				0.0f,
				(bottomBtnSize.y - leftBtnSize.y) / 2,
				WIN_POS_Z
			);
			return pos;
		}

		// 表示に適したサイズを取得する。
		private Vector2 GetSuitableDispSize() {
			Vector2 leftBtnSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 bottomBtnSize = HomeTab.GetSuitableDispSize();
			Vector2 size;
			Vector2 resolution = GameConst.GetResolution();
			float ratio = GameConst.GetResolutionRatio();
			// Screen size is converted to world units by the resolution ratio, and the bar heights
			// are removed, so the panel fills the area between them.
			size.x = resolution.x / ratio;
			size.y = resolution.y / ratio - (leftBtnSize.y + bottomBtnSize.y);
			return size;
		}

		// 背景の表示をセットアップする.
		private void SetupBaseDisp() {
			// With no window control the background is skipped, but the other parts are still set
			// up.
			if(winCtrl_ == null) {
				return;
			}
			// Re-enables the window every frame, so a SetUIEnable(false) call lasts only until the
			// next Update.
			winCtrl_.SetEnable(true);
			winCtrl_.SetDisp(isDisp_);
			winCtrl_.SetPos(baseDispPos_);
			winCtrl_.SetSize(baseDispSize_);
		}

		// メッセージの表示をセットアップする.
		private void SetupMessageDisp() {
			if(msgCtrl_ == null) {
				return;
			}

			// メッセージ用の計算を実行する。
			float scale = baseDispSize_.y / MSG_RES_SIZE_Y;
			Vector3 pos = new Vector3(
				baseDispPos_.x + baseDispSize_.x * MSG_DISP_OFS_RATIO_X,
				baseDispPos_.y,
				baseDispPos_.z + dispRangeZ_ * 0.3f
			);
			Vector3 disp_scale = new Vector3(
				scale, scale, 1.0f
			);
			Vector2 canvasSize;
			canvasSize.x = (baseDispSize_.x - baseDispSize_.x * (MSG_DISP_MARGIN_RATIO_LX + MSG_DISP_MARGIN_RATIO_RX)) / scale;
			canvasSize.y = (baseDispSize_.y) / scale;

			// メッセージを生成するかどうかの条件.
			if(enemy_ != msgEnemy_ || isMsgRefresh_ || !canvasSize.Equals(msgCanvasSize_)) {
				StringBuilder sb = new StringBuilder();
				solritor.Font font = msgCtrl_.GetMessage().GetFont();
				// Clears the font's previous draw list so the new layout replaces the old one
				// instead of adding to it.
				font.ClearDraw();

				// あたり判定情報リストをクリアする。
				atariInfoes_.Clear();

				// With no enemy the text stays empty and the touch list stays empty, but the
				// cached state below is still updated.
				if(enemy_ != null) {
					// 敵名を表示する。
					float halfLineSpace = (g_msgPitch.y - 32.0f) * 0.5f;
					sb.Length = 0;
					sb.Append("<size=120>");
					sb.Append(enemy_.GetDispName());
					sb.Append("</size>");
					if(sb.Length > 0) {
						string str = sb.ToString();
						// Each line is measured, shortened by GetSizeReducedString against a width
						// limit, and measured again, so its size matches the text actually drawn.
						Vector2 strSize = font.GetStringDrawSize(str);
						str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, canvasSize.x);
						strSize = font.GetStringDrawSize(str);
						font.DrawString(
							str,
							new Vector2(
								strSize.x * -0.5f,
								canvasSize.y * -0.5f + g_msgPitch.y * 0.2f + halfLineSpace
							),
							true
						);
					}

					// 属性を表示する。
					sb.Length = 0;
					sb.Append("<size=80>");
					sb.Append(TextMng.GetTextObj("MES_Essence_" + enemy_.GetBattleStatus().Essence).GetDispText());
					sb.Append("</size>");
					if(sb.Length > 0) {
						string str = sb.ToString();
						// The canvas origin is the centre and y grows downward; the left edge plus
						// 5% is used as the start of the indented lines.
						Vector2 iconBaseOfs = new Vector2(
							canvasSize.x * (-0.5f + 0.05f),
							canvasSize.y * -0.5f + g_msgPitch.y * 2.0f + halfLineSpace
						);
						// Moves the element text right by one icon width in canvas units, leaving
						// room for the element icon drawn at iconBaseOfs.
						Vector2 iconOfs = new Vector2(
							ESSENCE_ICON_DISP_SIZE_X / scale,
							0.0f
						);
						Vector2 strSize = font.GetStringDrawSize(str);
						str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, canvasSize.x * 0.9f - iconOfs.x);
						strSize = font.GetStringDrawSize(str);
						font.DrawString(
							str,
							iconBaseOfs + iconOfs,
							true
						);

						// 特殊処理（属性アイコン用の半径基点座標を取得する。）
						essenceIconHeadPos_.x = baseDispPos_.x + iconBaseOfs.x * scale;
						essenceIconHeadPos_.y = baseDispPos_.y - ((iconBaseOfs.y + 16.0f) * scale);
						essenceIconHeadPos_.z = 0.0f;
						essenceIconRegionSize_.x = ESSENCE_ICON_DISP_SIZE_X;
						essenceIconRegionSize_.y = ESSENCE_ICON_DISP_SIZE_Y;

						// あたり判定情報構造体を生成する。
						AtariInfo atariInfo = new AtariInfo();
						// The touch area is centred on the drawn text. Canvas coordinates are at
						// its top-left, so half the text size is added before scaling.
						atariInfo.pos.x = baseDispPos_.x + ((iconBaseOfs.x + iconOfs.x) + (strSize.x * 0.5f)) * scale;
						atariInfo.pos.y = baseDispPos_.y - ((iconBaseOfs.y + iconOfs.y) + (strSize.y * 0.5f)) * scale;
						atariInfo.size = strSize * scale;
						// The text area and the element icon area added in SetupEssenceIconDisp
						// report the same item ID.
						atariInfo.itemID = "Status_Essence_" + enemy_.GetBattleStatus().Essence;

						// 情報を追加する。
						atariInfoes_.Add(atariInfo);
					}

					// 戦闘力を表示する。
					sb.Length = 0;
					sb.Append(TextMng.GetTextObj("MES_Prop_BattlePower").GetDispText());
					if(sb.Length > 0) {
						string str = sb.ToString();
						Vector2 strSize = font.GetStringDrawSize(str);
						// Stat rows are placed from the canvas bottom upward in multiples of the
						// 40-unit pitch: the heading at -8.45 pitches, then HP to Agility from
						// -7.2 to -4.0 in steps of 0.8.
						str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, canvasSize.x * 0.275f);
						font.DrawString(
							str,
							new Vector2(
								canvasSize.x * (-0.5f + 0.05f),
								canvasSize.y * 0.5f + g_msgPitch.y * -8.45f
							),
							true
						);
					}
					sb.Length = 0;
					sb.Append("<size=80>");
					sb.Append(TextMng.GetTextObj("MES_Prop_HP").GetDispText());
					// The colon is followed by a space in a smaller tag between label and value.
					sb.Append(":<size=25> </size>");
					sb.Append(enemy_.GetBattlePower().MaxHp);
					sb.Append("</size>");
					if(sb.Length > 0) {
						string str = sb.ToString();
						Vector2 strSize = font.GetStringDrawSize(str);
						str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, canvasSize.x * 0.25f);
						font.DrawString(
							str,
							new Vector2(
								canvasSize.x * (-0.5f + 0.075f),
								canvasSize.y * 0.5f + g_msgPitch.y * -7.2f
							),
							true
						);
					}
					sb.Length = 0;
					sb.Append("<size=80>");
					sb.Append(TextMng.GetTextObj("MES_Prop_Attack_S").GetDispText());
					sb.Append(":<size=25> </size>");
					sb.Append(enemy_.GetBattlePower().Attack);
					sb.Append("</size>");
					if(sb.Length > 0) {
						string str = sb.ToString();
						Vector2 strSize = font.GetStringDrawSize(str);
						str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, canvasSize.x * 0.25f);
						font.DrawString(
							str,
							new Vector2(
								canvasSize.x * (-0.5f + 0.075f),
								canvasSize.y * 0.5f + g_msgPitch.y * -6.4f
							),
							true
						);
					}
					sb.Length = 0;
					sb.Append("<size=80>");
					sb.Append(TextMng.GetTextObj("MES_Prop_Defense_S").GetDispText());
					sb.Append(":<size=25> </size>");
					sb.Append(enemy_.GetBattlePower().Defense);
					sb.Append("</size>");
					if(sb.Length > 0) {
						string str = sb.ToString();
						Vector2 strSize = font.GetStringDrawSize(str);
						str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, canvasSize.x * 0.25f);
						font.DrawString(
							str,
							new Vector2(
								canvasSize.x * (-0.5f + 0.075f),
								canvasSize.y * 0.5f + g_msgPitch.y * -5.6f
							),
							true
						);
					}
					sb.Length = 0;
					sb.Append("<size=80>");
					sb.Append(TextMng.GetTextObj("MES_Prop_Magic_S").GetDispText());
					sb.Append(":<size=25> </size>");
					sb.Append(enemy_.GetBattlePower().Magic);
					sb.Append("</size>");
					if(sb.Length > 0) {
						string str = sb.ToString();
						Vector2 strSize = font.GetStringDrawSize(str);
						str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, canvasSize.x * 0.25f);
						font.DrawString(
							str,
							new Vector2(
								canvasSize.x * (-0.5f + 0.075f),
								canvasSize.y * 0.5f + g_msgPitch.y * -4.8f
							),
							true
						);
					}
					sb.Length = 0;
					sb.Append("<size=80>");
					sb.Append(TextMng.GetTextObj("MES_Prop_Agility_S").GetDispText());
					sb.Append(":<size=25> </size>");
					sb.Append(enemy_.GetBattlePower().Agility);
					sb.Append("</size>");
					if(sb.Length > 0) {
						string str = sb.ToString();
						Vector2 strSize = font.GetStringDrawSize(str);
						str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, canvasSize.x * 0.25f);
						font.DrawString(
							str,
							new Vector2(
								canvasSize.x * (-0.5f + 0.075f),
								canvasSize.y * 0.5f + g_msgPitch.y * -4.0f
							),
							true
						);
					}

					// アクション情報を表示する。
					sb.Length = 0;
					sb.Append(TextMng.GetTextObj("MES_Prop_Skill").GetDispText());
					if(sb.Length > 0) {
						string str = sb.ToString();
						Vector2 strSize = font.GetStringDrawSize(str);
						str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, canvasSize.x * 0.55f);
						font.DrawString(
							str,
							new Vector2(
								canvasSize.x * (-0.5f + 0.4f),
								canvasSize.y * 0.5f + g_msgPitch.y * -8.45f
							),
							true
						);
					}
					// Counts every action entry, including ones with an empty skill ID, so a
					// skipped entry still takes a row. For example, entries with IDs "", "A" put
					// "A" in the second row.
					int index = 0;
					foreach(KeyValuePair<int, ActionInfo> actionInfo in enemy_.GetActionStatus().ActionInfos) {
						string skillID = actionInfo.Value.SkillID;
						if(!string.IsNullOrEmpty(skillID)) {
							sb.Length = 0;
							sb.Append("<size=80>");
							sb.Append(SkillData.GetDispName(skillID));
							sb.Append("</size>");
							if(sb.Length > 0) {
								string str = sb.ToString();
								Vector2 skillPos = new Vector2(
									canvasSize.x * (-0.5f + 0.45f),
									canvasSize.y * 0.5f + g_msgPitch.y * (-7.2f + 0.8f * index)
								);
								Vector2 strSize = font.GetStringDrawSize(str);
								str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, canvasSize.x * 0.5f);
								font.DrawString(
									str,
									skillPos,
									true
								);

								// あたり判定情報構造体を生成する。
								AtariInfo atariInfo = new AtariInfo();
								atariInfo.pos.x = baseDispPos_.x + ((skillPos.x + strSize.x * 0.5f) * scale);
								atariInfo.pos.y = baseDispPos_.y - ((skillPos.y + strSize.y * 0.5f) * scale);
								atariInfo.size = strSize * scale;
								// Touching a skill name reports the raw skill ID; other areas
								// report "Status_" keys.
								atariInfo.itemID = skillID;

								// 情報を追加する。
								atariInfoes_.Add(atariInfo);
							}
						}
						++index;
					}

					// 耐性を表示する。
					sb.Length = 0;
					sb.Append(TextMng.GetTextObj("MES_Prop_Resist").GetDispText());
					if(sb.Length > 0) {
						string str = sb.ToString();
						// The resistance label sits at 5% from the left and the weakness label at
						// 55%. Both are 2.5 pitches above the canvas bottom, and each is limited
						// to 40% of the width.
						Vector2 resistPos = new Vector2(
							canvasSize.x * (-0.5f + 0.05f),
							canvasSize.y * 0.5f + g_msgPitch.y * -2.5f
						);
						Vector2 strSize = font.GetStringDrawSize(str);
						str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, canvasSize.x * 0.4f);
						font.DrawString(
							str,
							resistPos,
							true
						);

						// 特殊処理（耐性アイコン用の半径基点座標を取得する。）
						resistIconHeadPos_.x = baseDispPos_.x + resistPos.x * scale;
						// The icon row starts one pitch below the label. Its region is 40% of the
						// canvas width and one pitch high; SetupResistanceIconDisp shrinks icons
						// to fit this width.
						resistIconHeadPos_.y = baseDispPos_.y + -(resistPos.y + g_msgPitch.y * 1.0f) * scale;
						resistIconHeadPos_.z = 0.0f;
						resistIconRegionSize_.x = canvasSize.x * 0.4f * scale;
						resistIconRegionSize_.y = g_msgPitch.y * 1.0f * scale;
					}

					// 弱点を表示する。
					sb.Length = 0;
					sb.Append(TextMng.GetTextObj("MES_Prop_Weakness").GetDispText());
					if(sb.Length > 0) {
						string str = sb.ToString();
						Vector2 weakPos = new Vector2(
							canvasSize.x * (-0.5f + 0.55f),
							canvasSize.y * 0.5f + g_msgPitch.y * -2.5f
						);
						Vector2 strSize = font.GetStringDrawSize(str);
						str = TimelineDataHelper.GetSizeReducedString(str, strSize.x, canvasSize.x * 0.4f);
						font.DrawString(
							str,
							weakPos,
							true
						);

						// 特殊処理（弱点アイコン用の半径基点座標を取得する。）
						weakIconHeadPos_.x = baseDispPos_.x + weakPos.x * scale;
						weakIconHeadPos_.y = baseDispPos_.y + -(weakPos.y + g_msgPitch.y * 1.0f) * scale;
						weakIconHeadPos_.z = 0.0f;
						weakIconRegionSize_.x = canvasSize.x * 0.4f * scale;
						weakIconRegionSize_.y = g_msgPitch.y * 1.0f * scale;
					}
				}

				// Caching these values makes later frames skip the redraw until the enemy, the
				// size or the refresh flag changes again.
				msgEnemy_ = enemy_;
				msgCanvasSize_ = canvasSize;
				isMsgRefresh_ = false;

				// 特殊処理（あたり判定の変更をした。）
				isIconAtariRefresh_ = true;
			}

			// 表示系のセットアップを行う。
			msgCtrl_.SetEnable(true);
			msgCtrl_.SetDisp(isDisp_);
			msgCtrl_.SetPos(pos);
			msgCtrl_.SetScale(disp_scale);
		}

		// モデルの表示をセットアップする.
		private void SetupModelDisp() {
			// モデル情報を生成する。
			if(enemy_ != null && enemy_ != modelEnemy_) {
				// 既存があれば削除する。
				if(model_ != null) {
					model_.PreDestroy();
					model_ = null;
				}
				// 生成する。
				model_ = new EnemyModel(enemy_, null);
				solritor.Debug.Assert(model_ != null);
				// Each new model starts the Status animation.
				model_.StartAnim(EnemyModel.AnimType.Status);

				// 更新する敵情報を更新する。
				modelEnemy_ = enemy_;
			}

			// 位置を計算する。
			if(model_ != null) {
				Vector3 pos = new Vector3(
					baseDispPos_.x + baseDispSize_.x * MODEL_DISP_OFS_RATIO_X,
					baseDispPos_.y + baseDispSize_.y * MODEL_DISP_OFS_RATIO_Y,
					baseDispPos_.z + dispRangeZ_ * 0.1f
				);
				// The model uses a fixed 0.6875 scale; it does not follow the message scale.
				Vector3 posScale = new Vector3(MODEL_DISP_SCALE, MODEL_DISP_SCALE, 1.0f);

				model_.SetDisp(isDisp_);
				model_.SetPos(pos);
				model_.SetScale(posScale);
				// The model is updated every frame here; the rest of this class does not drive its
				// animation.
				model_.Update();
			}
		}

		// 属性アイコンの表示をセットアップする。
		private void SetupEssenceIconDisp() {
			// 属性アイコンをセットアップする。
			if(essenceIcon_ != null) {
				// Visibility is recomputed every frame; position, scale and animation are only
				// applied while the icon is shown.
				bool isIconDisp = isDisp_ && IsEssenceIconValid();
				Vector3 iconPos = new Vector3(
					essenceIconHeadPos_.x + ESSENCE_ICON_DISP_SIZE_X * 0.5f,
					essenceIconHeadPos_.y,
					baseDispPos_.z + dispRangeZ_ * 0.2f
				);
				essenceIcon_.SetDisp(isIconDisp);
				if(isIconDisp) {
					essenceIcon_.SetPos(iconPos);
					essenceIcon_.SetScale(new Vector2(ESSENCE_ICON_DISP_SIZE_X / ESSENCE_ICON_RES_SIZE_X, ESSENCE_ICON_DISP_SIZE_Y / ESSENCE_ICON_RES_SIZE_Y));
					// The animation name comes from the enemy's element, or Essence.None when no
					// enemy is set.
					essenceIcon_.SetAnimNo("Essence_" + GetEssence());
				}
				essenceIcon_.Update();

				// 特殊処理（あたり判定の変更をした。）
				if(isIconAtariRefresh_ && IsEssenceIconValid()) {
					AtariInfo atariInfo = new AtariInfo();
					atariInfo.pos.x = iconPos.x;
					atariInfo.pos.y = iconPos.y;
					atariInfo.size.x = ESSENCE_ICON_DISP_SIZE_X;
					atariInfo.size.y = ESSENCE_ICON_DISP_SIZE_Y;
					atariInfo.itemID = "Status_Essence_" + GetEssence();

					// 情報を追加する。
					atariInfoes_.Add(atariInfo);
				}
			}
		}

		// 属性アイコンが有効かどうか.
		private bool IsEssenceIconValid() {
			// The element icon is valid whenever an enemy is set, whatever its element is.
			return enemy_ != null;
		}

		// 属性を取得する。
		private Essence GetEssence() {
			if(enemy_ != null) {
				return enemy_.GetBattleStatus().Essence;
			}
			return Essence.None;
		}

		// 耐性アイコンの表示をセットアップする。
		private void SetupResistanceIconDisp() {
			// 耐性アイコンをセットアップする。
			if(resistIcons_ != null) {
				// アイコン数を取得する。
				int iconNum = GetResistanceNum();

				// 縮小表示用の拡大率を算出する。
				float scale = 1.0f;
				// The zero-width check covers a region that was never set up, such as when no
				// enemy has been drawn; without it the scale would become 0.
				if(iconNum > 0 && resistIconRegionSize_.x > 0.0f && RESIST_ICON_DISP_SIZE_X * iconNum > resistIconRegionSize_.x) {
					scale = resistIconRegionSize_.x / (RESIST_ICON_DISP_SIZE_X * iconNum);
				}

				for(int i = 0; i < 12; i++) {
					if(resistIcons_[i] != null) {
						bool isResistIconDisp = isDisp_ && IsResistanceIconValid(i);
						Vector3 resistIconPos = new Vector3(
							resistIconHeadPos_.x + RESIST_ICON_DISP_SIZE_X * (0.5f + (1.0f * i)) * scale,
							resistIconHeadPos_.y + -(RESIST_ICON_DISP_SIZE_Y * 0.5f) * scale,
							baseDispPos_.z + dispRangeZ_ * 0.2f
						);
						resistIcons_[i].SetDisp(isResistIconDisp);
						if(isResistIconDisp) {
							resistIcons_[i].SetPos(resistIconPos);
							resistIcons_[i].SetScale(new Vector2(RESIST_ICON_DISP_SIZE_X / RESIST_ICON_RES_SIZE_X * scale, RESIST_ICON_DISP_SIZE_Y / RESIST_ICON_RES_SIZE_Y * scale));
							resistIcons_[i].SetAnimNo("ResistUp_" + GetResistanceElement(i));
						}
						resistIcons_[i].Update();

						// 特殊処理（あたり判定の変更をした。）
						if(isIconAtariRefresh_ && IsResistanceIconValid(i)) {
							AtariInfo atariInfo = new AtariInfo();
							atariInfo.pos.x = resistIconPos.x;
							atariInfo.pos.y = resistIconPos.y;
							// The touch area matches the shrunken icon size, so touch areas get
							// narrower as the count grows.
							atariInfo.size.x = RESIST_ICON_DISP_SIZE_X * scale;
							atariInfo.size.y = RESIST_ICON_DISP_SIZE_Y * scale;
							atariInfo.itemID = "Status_ResistUp_" + GetResistanceElement(i);

							// 情報を追加する。
							atariInfoes_.Add(atariInfo);
						}
					}
				}
			}
		}

		// 弱点アイコンの表示をセットアップする。
		private void SetupWeaknessIconDisp() {
			// 弱点アイコンをセットアップする。
			if(weakIcons_ != null) {
				// アイコン数を取得する。
				int iconNum = GetWeaknessNum();

				// 縮小表示用の拡大率を算出する。
				float scale = 1.0f;
				// Weaknesses use the resistance icon sizes and the same shrink rule, applied to
				// their own region and count.
				if(iconNum > 0 && weakIconRegionSize_.x > 0.0f && RESIST_ICON_DISP_SIZE_X * iconNum > weakIconRegionSize_.x) {
					scale = weakIconRegionSize_.x / (RESIST_ICON_DISP_SIZE_X * iconNum);
				}

				for(int i = 0; i < 12; i++) {
					if(weakIcons_[i] != null) {
						bool isWeakIconDisp = isDisp_ && IsWeaknessIconValid(i);
						Vector3 weakIconPos = new Vector3(
							weakIconHeadPos_.x + RESIST_ICON_DISP_SIZE_X * (0.5f + (1.0f * i)) * scale,
							weakIconHeadPos_.y + -(RESIST_ICON_DISP_SIZE_Y * 0.5f) * scale,
							baseDispPos_.z + dispRangeZ_ * 0.2f
						);
						weakIcons_[i].SetDisp(isWeakIconDisp);
						if(isWeakIconDisp) {
							weakIcons_[i].SetPos(weakIconPos);
							weakIcons_[i].SetScale(new Vector2(RESIST_ICON_DISP_SIZE_X / RESIST_ICON_RES_SIZE_X * scale, RESIST_ICON_DISP_SIZE_Y / RESIST_ICON_RES_SIZE_Y * scale));
							// Weakness icons use the "ResistDown_" animations; resistances use
							// "ResistUp_".
							weakIcons_[i].SetAnimNo("ResistDown_" + GetWeaknessElement(i));
						}
						weakIcons_[i].Update();

						// 特殊処理（あたり判定の変更をした。）
						if(isIconAtariRefresh_ && IsWeaknessIconValid(i)) {
							AtariInfo atariInfo = new AtariInfo();
							atariInfo.pos.x = weakIconPos.x;
							atariInfo.pos.y = weakIconPos.y;
							atariInfo.size.x = RESIST_ICON_DISP_SIZE_X * scale;
							atariInfo.size.y = RESIST_ICON_DISP_SIZE_Y * scale;
							atariInfo.itemID = "Status_ResistDown_" + GetWeaknessElement(i);

							// 情報を追加する。
							atariInfoes_.Add(atariInfo);
						}
					}
				}
			}
		}

		// 耐性アイコンが有効かどうか.
		private bool IsResistanceIconValid(int index) {
			// A slot is valid when its index is below the summed counts; with no enemy the total
			// is 0, so every slot is invalid.
			return 0 <= index && index < GetResistanceNum();
		}

		// 耐性属性を取得する。
		private SkillElement GetResistanceElement(int index) {
			// Each dictionary entry is expanded into as many slots as its count, in enumeration
			// order. With {Fire:2, Ice:1}, indexes 0 and 1 give Fire, 2 gives Ice, and 3 or more
			// give None.
			int total = 0;
			if(enemy_ != null) {
				foreach(KeyValuePair<SkillElement, int> resist in enemy_.GetBattleStatus().Resistances) {
					if(total <= index && index < (total + resist.Value)) {
						return resist.Key;
					}
					total += resist.Value;
				}
			}
			return SkillElement.None;
		}

		// 耐性数を取得する。
		private int GetResistanceNum() {
			// Sums the counts, not the entries, so a single element with count 3 takes three icon
			// slots.
			int total = 0;
			if(enemy_ != null) {
				foreach(KeyValuePair<SkillElement, int> resist in enemy_.GetBattleStatus().Resistances) {
					total += resist.Value;
				}
			}
			return total;
		}

		// 弱点アイコンが有効かどうか.
		private bool IsWeaknessIconValid(int index) {
			return 0 <= index && index < GetWeaknessNum();
		}

		// 弱点属性を取得する。
		private SkillElement GetWeaknessElement(int index) {
			// Same expansion as GetResistanceElement, applied to the weakness dictionary.
			int total = 0;
			if(enemy_ != null) {
				foreach(KeyValuePair<SkillElement, int> resist in enemy_.GetBattleStatus().Weaknesses) {
					if(total <= index && index < (total + resist.Value)) {
						return resist.Key;
					}
					total += resist.Value;
				}
			}
			return SkillElement.None;
		}

		// 弱点数を取得する。
		private int GetWeaknessNum() {
			// Drives both the shrink factor in SetupWeaknessIconDisp and the validity of each
			// weakness slot.
			int total = 0;
			if(enemy_ != null) {
				foreach(KeyValuePair<SkillElement, int> resist in enemy_.GetBattleStatus().Weaknesses) {
					total += resist.Value;
				}
			}
			return total;
		}


		// タグテキスト解釈クラスを生成する.
		private void CreateTagParser() {
			// Created in Init and released in Term through DestroyTagParser.
			parser_ = new TextTagParser();
			solritor.Debug.Assert(parser_ != null);
		}

		// タグテキスト解釈クラスを破棄する.
		private void DestroyTagParser() {
			// The null check lets Term run even if the parser was never created or was already
			// released.
			if(parser_ != null) {
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
