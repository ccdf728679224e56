/*
 * Builds and runs a battle panel that lists a player's skills, grouped by equipment slot, inside a
 * window button with a tail button beside it. It also shows a title message at the top and a
 * manual message at the bottom. SetupSkill fills skillInfo_ from a PlayerData actor: it gives each
 * skill a row and column, stacks the title, skills and manual message as fractional line
 * positions, and stores the total in wholeLineNum. Update runs each frame: it advances the fade,
 * places the window and tail, then turns each stored line position into screen coordinates for the
 * title items, skill items and messages. Init registers the UI controls at construction, and Term,
 * reached through PreDestroy, removes them.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using solritor;
using Debug = solritor.Debug;
using Font = solritor.Font;

namespace Pelrania {
public class BattleSkillWindow : BattlePartsBase {
	//---- constant ----//
	private const float ITEM_MARGIN_X = 16f; // 枠に対するアイテムのｘ方向の余白(dp)
	/// <summary>
	/// Both margins are in dp and are converted with / resolutionRatio * dpiRatio wherever they are
	/// used. Each margin is counted twice, once per side, when a size is shrunk or grown by it.
	/// </summary>
	private const float ITEM_MARGIN_Y = 12f; // 枠に対するアイテムのｙ方向の余白(dp)
	/// <summary>
	/// The tail, items and messages use z values slightly more negative than the window's -16.5, so
	/// they sit at their own depth next to the window.
	/// </summary>
	private const float WIN_POS_Z = -16.5f;
	private const float TAIL_POS_Z = -16.52f;
	private const float ITEM_BASE_POS_Z = -16.54f;
	private const float MSG_POS_Z = -16.54f;
	private const int TITLE_ITEM_NUM = 3; // タイトルアイテム数
	/// <summary>
	/// 12 is three slot rows of four buttons each; a skill item's index is 4 * row + column, so row
	/// 2, column 1 is item 9.
	/// </summary>
	private const int ITEM_NUM = 12; // アイテム数
	//-- adjusting factor --//
	public const int WIN_FADE_TIME = 4;
	/// <summary>
	/// This ratio is used twice: as the share of screen width the window takes, and as the alpha
	/// factor on the first two window colors in Update.
	/// </summary>
	public const float WIN_DISP_RATIO_X = 0.625f;
	public const float TAIL_DISP_OFS_X = 8.375f;
	public const float TAIL_DISP_SIZE_X = 32f;
	public const float TAIL_DISP_SIZE_Y = 32f;
	public const float ITEM_DISP_SIZE_Y = 64f;
	public const float TITLE_ITEM_DISP_LINE_SIZE = 0.625f; // 64 * 5 / 8, 40
	/// <summary>
	/// In line units one skill item is 1 line, with 0.1 of margin above and 0.1 below, so each
	/// skill adds 1.2 lines to the layout.
	/// </summary>
	public const float ITEM_DISP_LINE_SIZE = 1f;
	public const float ITEM_MARGIN_DISP_LINE_SIZE = 0.1f;
	public const float MSG_DISP_RATIO_X = 0.9f;
	/// <summary>
	/// A message's display height divided by this gives its scale; for example, a 24-unit tall
	/// message area gives a scale of 0.5.
	/// </summary>
	public const float MSG_RES_SIZE_Y = 48f;
	public const float PLAYER_TITLE_MSG_DISP_LINE_SIZE = 0.8f;
	public const float MANUAL_MSG_DISP_LINE_SIZE = 0.5f;
	public enum BTN_ID {
		WIN = 0,
		TAIL,
		NUM
	};
    /// <summary>
    /// These build entries are registered with UIMng in Init and indexed by BTN_ID. Positions and
    /// sizes start at zero and are set every frame in SetupWindowDisp. The tail entry names the
    /// window entry as its last argument.
    /// </summary>
    static UIWindowButtonBuildInfo[] g_infoList = {
        new UIWindowButtonBuildInfo( // WinBSWi
            "WinBSWi", 
            Vector3.zero, Vector2.zero, GameConst.CommonDialogWinUvs, 
            false, "common/button_01", string.Empty ),
        new UIWindowButtonBuildInfo( // WinBSTa
            "WinBSTa", 
            Vector3.zero, Vector2.zero, GameConst.CommonDialogTailRUvs, 
            false, "common/button_01", "WinBSWi" ),
    };
    private enum MSG_ID {
        PLAYER_TITLE = 0,
        MANUAL,
        NUM
    };
    static Color g_msgColor = Color.black;
    /// <summary>
    /// These entries are indexed by MSG_ID. Their text is empty here and is filled in by
    /// SetupSkill.
    /// </summary>
    static UIMessageBuildInfo[] g_msgInfoList = {
        new UIMessageBuildInfo( // MsgBSPl
            "MsgBSPl", 
            Vector3.zero, Vector2.one, 
            string.Empty ),
        new UIMessageBuildInfo( // MsgBSMa
            "MsgBSMa", 
            Vector3.zero, Vector2.one, 
            string.Empty ),
    };
	/// <summary>
	/// This slot order is the one used when SetupSkill groups identical skills: right hand, then
	/// left hand, then body.
	/// </summary>
	static PlayerEquipSlot[] g_equipSlotOrderList = {
		PlayerEquipSlot.RightHand, PlayerEquipSlot.LeftHand, PlayerEquipSlot.Body
	};
	/// <summary>
	/// There is one title item per slot index 0 to 2. A title item is shown only when its slot has
	/// at least one skill.
	/// </summary>
	private BattleSkillTitleItem[] skillTitleItems_;
	private BattleSkillItem[] skillItems_;
	private TextTagParser parser_;
	private BtnInfo[] btnInfoes_;
	private MsgInfo[] msgInfoes_;
	// windowはeditor上でisDisp_とisOperate_を設定する // MEMO : ターゲット情報ウインドウからのリサイクル
	// tailはwindowの設定へ倣う
	// tail及び内部のisDispは必要ない
	private struct IntVec2 {
		/// <summary>
		/// x is the equipment slot row and y the button column of one skill button in
		/// skillInfo_.prims.
		/// </summary>
		public int x;
		public int y;
		public IntVec2(int x0, int y0) {
			x = x0;
			y = y0;
		}
	};
	/// <summary>
	/// Init sets both flags to true. btnCtrl stays null if the lookup by name in Init finds no
	/// control, which is why most callers check it.
	/// </summary>
	private struct BtnInfo {
		public bool isDisp;
		public bool isOperate;
		public UIWindowButtonCtrl btnCtrl;
		public BtnInfo(bool _isDisp, bool _isOperate) {
			isDisp = _isDisp;
			isOperate = _isOperate;
			btnCtrl = null;
		}
	};
	private struct MsgInfo {
		public bool isDisp;
		public bool isOperate;
		public UIMessageCtrl msgCtrl;
		public MsgInfo(bool _isDisp, bool _isOperate) {
			isDisp = _isDisp;
			isOperate = _isOperate;
			msgCtrl = null;
		}
	};
    /// <summary>
    /// equipID is copied from the player's equipment for each slot in SetupSkill.
    /// </summary>
    private struct SkillTitlePrim { // 枠で囲まれる外側
        public string equipID; // const
        public float lineTop; // 0_, 1, 2, ...
        public float lineNum;
        public void Clear() {
            equipID = string.Empty;
            lineTop = 0f;
            lineNum = 0f;
        }
    };
    /// <summary>
    /// lineTop and lineNum are in item-line units, counted down from the top of the window's
    /// content. An empty skillID marks an unused button, and its item is hidden.
    /// </summary>
    private struct SkillPrim { // 枠で囲まれる外側：canvas位置は呼出側で設定
        public string skillID; // const
        public int restTurnNum; // var
        public float lineTop; // 0_, 1, 2, ...
        public float lineNum;
        public void Clear() {
            skillID = string.Empty;
            restTurnNum = 0;
            lineTop = 0f;
            lineNum = 0f;
        }
    };
    private struct MsgPrim { // 枠で囲まれる外側：canvas位置は呼出側で設定
        public float lineTop; // 0_, 1, 2, ...
        public float lineNum;
        public void Clear() {
            lineTop = 0f;
            lineNum = 0f;
        }
    };
    /// <summary>
    /// prims is indexed as [slot row, button column], 3 by 4, and msgPrims is indexed by MSG_ID.
    /// </summary>
    private struct SkillInfo {
        public SkillTitlePrim[] titlePrims;
        public SkillPrim[,] prims;
        public MsgPrim[] msgPrims;
        public float wholeLineNum; // (パディング除く)全体アイテム行数：0.65行...を含めた全体表示行数はwindow設定から得る
    };
	private SkillInfo skillInfo_;
	//---- parameter ----//
	// tail上端から下端への移動距離：座標値をcsv読込してから1枚絵としたので、ラインナップ座標のグリッド設定値ではない
	private float tailPosY_;
	// fade状態保持
	private int fadeCount_;
	private Color dispColor_;
	/// <summary>
	/// Four colors are handed to the window button in SetupWindowDisp. Update gives the first two
	/// the faded alpha times WIN_DISP_RATIO_X, and the last two the plain faded alpha.
	/// </summary>
	private Color[] winColors_;
	/// <summary>
	/// Construction registers UI controls with UIMng right away, so PreDestroy must be called to
	/// remove them again.
	/// </summary>
	public BattleSkillWindow() {
		Init();
	}
    public void PreDestroy() {
		Term();
	}
	public void Update() {
		// disp状態に応じたfade制御
		if(isDisp_) {
			fadeCount_++;
			if(fadeCount_ > WIN_FADE_TIME) {
				fadeCount_ = WIN_FADE_TIME;
			}
		}
		else {
			fadeCount_ = 0;
		}
		// Example: on the second displayed frame, fadeCount_ is 2, so the alpha is 2 / 4 = 0.5.
		// winColors_[0] and [1] then get 0.5 * 0.625 = 0.3125.
		dispColor_ = new Color(1f, 1f, 1f, 1f * fadeCount_ / WIN_FADE_TIME);
		winColors_[0] = dispColor_;
		winColors_[0].a *= WIN_DISP_RATIO_X;
		winColors_[1] = winColors_[0];
		winColors_[2] = dispColor_;
		winColors_[3] = winColors_[2];
		// The window and tail are placed first, because the items and messages below are
		// positioned from the same window position and size.
		SetupDisp();
		// setup出力された各要素に対して、ここで改めて位置補正する
		Vector3 winPosWokr = GetSuitableDispPos(true);
		Vector2 winSizeWokr = GetSuitableDispSize();
		// アイテム枠
		Vector3 isposWokr;
		Vector2 isizeWokr;
		Vector2 itemSizeWokr = GetItemSuitableDispSize();
		float resolutionRatio = GameConst.GetResolutionRatio();
		float dpiRatio = GameConst.GetDpiRatio();
		// タイトルアイテム
		if(skillTitleItems_ != null) {
			for(int i = 0; i < TITLE_ITEM_NUM; i++) {
				int slotSkillNum = GetSlotSkillNum((PlayerEquipSlot)i);
				bool isDispItem = slotSkillNum > 0;
				if(isDispItem) { // 表示
					float lineTop = skillInfo_.titlePrims[i].lineTop;
					float lineNum = skillInfo_.titlePrims[i].lineNum;
					isposWokr.x = winPosWokr.x;
					// Start at the window's top edge, move down by the top margin, then move down
					// to the middle of the item's line span. For example, with lineTop 0.9,
					// lineNum 1 and a 50-unit item height, the center is 50 * 1.4 = 70 below the
					// margin.
					isposWokr.y = winPosWokr.y + winSizeWokr.y * 0.5f + 
						-ITEM_MARGIN_Y / resolutionRatio * dpiRatio + 
						itemSizeWokr.y * -(lineTop + lineNum * 0.5f);
					isposWokr.z = ITEM_BASE_POS_Z;
					// A title item spans the window width minus the left and right margins.
					isizeWokr.x = winSizeWokr.x - ITEM_MARGIN_X / resolutionRatio * dpiRatio * 2f;
					isizeWokr.y = itemSizeWokr.y * lineNum;
					skillTitleItems_[i].SetDispPos(isposWokr);
					skillTitleItems_[i].SetDispSize(isizeWokr);
					skillTitleItems_[i].SetDispColor(dispColor_);
					// The loop index is cast straight to PlayerEquipSlot, so title item i always
					// stands for slot value i.
					skillTitleItems_[i].SetEquipSlot((PlayerEquipSlot)i);
					skillTitleItems_[i].SetEquipID(skillInfo_.titlePrims[i].equipID);
				}
				// An item shows only when the window is displayed and its slot has a skill. Hidden
				// items still get SetDisp, SetOperate and Update every frame.
				skillTitleItems_[i].SetDisp(isDisp_ && isDispItem);
				skillTitleItems_[i].SetOperate(isOperate_ && isDispItem);
				skillTitleItems_[i].Update();
			}
		}
		// スキルアイテム
		if(skillItems_ != null) {
			for(int i = 0; i < 3; i++) {
				for(int j = 0; j < 4; j++) {
					// Example: row 1, column 2 maps to skill item 6.
					int skillItemIndex = 4 * i + j;
					string skillID = skillInfo_.prims[i, j].skillID;
					bool isDispSkillItem = skillID != string.Empty;
					if(isDispSkillItem) { // 表示
						float lineTop = skillInfo_.prims[i, j].lineTop;
						float lineNum = skillInfo_.prims[i, j].lineNum;
						// The item width equals the window width minus both margins, so this x
						// works out to the window's own x.
						isposWokr.x = winPosWokr.x + winSizeWokr.x * -0.5f + 
							ITEM_MARGIN_X / resolutionRatio * dpiRatio + itemSizeWokr.x * 0.5f;
						isposWokr.y = winPosWokr.y + winSizeWokr.y * 0.5f + 
							-ITEM_MARGIN_Y / resolutionRatio * dpiRatio + 
							itemSizeWokr.y * -(lineTop + lineNum * 0.5f);
						isposWokr.z = ITEM_BASE_POS_Z;
						isizeWokr.x = itemSizeWokr.x;
						isizeWokr.y = itemSizeWokr.y * lineNum;
						skillItems_[skillItemIndex].SetDispPos(isposWokr);
						skillItems_[skillItemIndex].SetDispSize(isizeWokr);
						skillItems_[skillItemIndex].SetDispColor(dispColor_);
						skillItems_[skillItemIndex].SetSkillID(
							skillInfo_.prims[i, j].skillID);
						skillItems_[skillItemIndex].SetRestTurnNum(
							skillInfo_.prims[i, j].restTurnNum);
					}
					// A button with an empty skillID stays hidden and cannot be operated, even
					// while the window is displayed.
					skillItems_[skillItemIndex].SetDisp(isDisp_ && isDispSkillItem);
					skillItems_[skillItemIndex].SetOperate(isOperate_ && isDispSkillItem);
					skillItems_[skillItemIndex].Update();
				}
			}
		}
		// メッセージ
		if(msgInfoes_ != null) {
			for(int i = 0; i < (int)MSG_ID.NUM; i++) {
				UIMessageCtrl msgCtrl = msgInfoes_[i].msgCtrl;
				if(msgCtrl != null) {
					isposWokr = GetMessageSuitableDispPos((MSG_ID)i, true);
					isizeWokr = GetMessageSuitableDispSize((MSG_ID)i);
					// Each message is scaled so its 48-unit resource height fills its line span,
					// uniformly in x and y.
					float scaleRatio = isizeWokr.y / MSG_RES_SIZE_Y;
					// The text is black, with its alpha multiplied by the fade alpha so it fades
					// in together with the window.
					Color dispColor2 = new Color(g_msgColor.r, g_msgColor.g, g_msgColor.b, g_msgColor.a * 
						dispColor_.a);
					msgCtrl.SetEnable(true);
					msgCtrl.SetDisp(isDisp_);
					msgCtrl.SetPos(isposWokr);
					msgCtrl.SetScale(new Vector3(scaleRatio, scaleRatio, 1f));
					msgCtrl.SetColor(dispColor2);
				}
			}
		}
	}
	/// <summary>
	/// Enables or disables every child control. Each child is null-checked, so this can run after a
	/// failed lookup in Init.
	/// </summary>
	public void SetUIEnable(bool isUIEnable) {
		UIWindowButtonCtrl winBtnCtrl = null;
		UIWindowButtonCtrl tailBtnCtrl = null;
		if(btnInfoes_ != null) {
			winBtnCtrl = btnInfoes_[(int)BTN_ID.WIN].btnCtrl;
			tailBtnCtrl = btnInfoes_[(int)BTN_ID.TAIL].btnCtrl;
		}
		if(winBtnCtrl != null) {
			winBtnCtrl.SetEnable(isUIEnable);
		}
		if(tailBtnCtrl != null) {
			tailBtnCtrl.SetEnable(isUIEnable);
		}
		if(skillTitleItems_ != null) {
			for(int i = 0; i < TITLE_ITEM_NUM; i++) {
				if(skillTitleItems_[i] != null) {
					skillTitleItems_[i].SetUIEnable(isUIEnable);
				}
			}
		}
		if(skillItems_ != null) {
			for(int i = 0; i < ITEM_NUM; i++) {
				if(skillItems_[i] != null) {
					skillItems_[i].SetUIEnable(isUIEnable);
				}
			}
		}
		if(msgInfoes_ != null) {
			for(int i = 0; i < (int)MSG_ID.NUM; i++) {
				if(msgInfoes_[i].msgCtrl != null) {
					msgInfoes_[i].msgCtrl.SetEnable(isUIEnable);
				}
			}
		}
	}
	public override void SetDisp(bool isDisp) {
		SetDisp(isDisp, false);
	}
	/// <summary>
	/// isImmediately is passed on to every child. Skill and title visibility is read from
	/// skillInfo_ as the last SetupSkill left it, so calling this before SetupSkill hides all skill
	/// items.
	/// </summary>
	public override void SetDisp(bool isDisp, bool isImmediately) {
		// setup時、必ずここが先に実行されている
		// SetUIEnableでfalseになってもisDisp_は操作しない
		isDisp_ = isDisp;
		UIWindowButtonCtrl winBtnCtrl = null;
		UIWindowButtonCtrl tailBtnCtrl = null;
		if(btnInfoes_ != null) {
			winBtnCtrl = btnInfoes_[(int)BTN_ID.WIN].btnCtrl;
			tailBtnCtrl = btnInfoes_[(int)BTN_ID.TAIL].btnCtrl;
		}
		if(winBtnCtrl != null) {
			winBtnCtrl.SetDisp(isDisp_, isImmediately);
		}
		if(tailBtnCtrl != null) {
			tailBtnCtrl.SetDisp(isDisp_, isImmediately);
		}
		if(skillTitleItems_ != null) {
			for(int i = 0; i < TITLE_ITEM_NUM; i++) {
				int slotSkillNum = GetSlotSkillNum((PlayerEquipSlot)i);
				bool isDispItem = slotSkillNum > 0;
				if(skillTitleItems_[i] != null) {
					skillTitleItems_[i].SetDisp(isDisp_ && isDispItem, isImmediately);
				}
			}
		}
		if(skillItems_ != null) {
			for(int i = 0; i < 3; i++) {
				for(int j = 0; j < 4; j++) {
					int skillItemIndex = 4 * i + j;
					string skillID = skillInfo_.prims[i, j].skillID;
					bool isDispSkillItem = skillID != string.Empty;
					if(skillItems_[skillItemIndex] != null) {
						skillItems_[skillItemIndex].SetDisp(isDisp_ && isDispSkillItem, isImmediately);
					}
				}
			}
		}
		if(msgInfoes_ != null) {
			for(int i = 0; i < (int)MSG_ID.NUM; i++) {
				if(msgInfoes_[i].msgCtrl != null) {
					msgInfoes_[i].msgCtrl.SetDisp(isDisp_, isImmediately);
				}
			}
		}
	}
	private Vector3 GetSuitableDispPos() {
		return GetSuitableDispPos(false);
	}
	/// <summary>
	/// x puts the window's left edge on the screen's left edge. With isFollowTail, y is taken from
	/// the tail. GetTailSuitableDispPos calls the overload without a flag, which takes the other
	/// branch, so the two methods do not call each other in a loop.
	/// </summary>
	private Vector3 GetSuitableDispPos(bool isFollowTail) {
		// 下端が、表示エリア下端より上に存在するよう調整する
		Vector2 hnbSize = HomeNaviBar.GetSuitableDispSize();
		Vector2 hdbSize = HomeTab.GetSuitableDispSize();
		Vector2 winSize = GetSuitableDispSize();
		Vector3 posWokr;
		// x以外は後で調整したりして位置が変わる
		Vector2 reso = GameConst.GetResolution();
		float resolutionRatio = GameConst.GetResolutionRatio();
		if(isFollowTail) {
			Vector2 tailPosWokr = (Vector2)GetTailSuitableDispPos();
			// 配置指定
			posWokr.x = reso.x * -0.5f / resolutionRatio + 
				winSize.x * 0.5f;
			posWokr.y = tailPosWokr.y;
			posWokr.z = WIN_POS_Z;
		}
		else {
			// 配置指定
			posWokr.x = reso.x * -0.5f / resolutionRatio + 
				winSize.x * 0.5f;
			// Without the tail, the window is centered vertically in the space between HomeNaviBar
			// and HomeTab.
			posWokr.y = (hnbSize.y - hdbSize.y) * -0.5f;
			posWokr.z = WIN_POS_Z;
		}
		// 高さ調整用
		float tmpY;
		// ↓↓↓ 余白を考慮した、上端制御
		tmpY = reso.y * 0.5f / resolutionRatio - 
			(hnbSize.y + winSize.y * 0.5f);
		// The top clamp keeps the window's top below HomeNaviBar. The bottom clamp runs second, so
		// if the window is too tall for both, its bottom edge above HomeTab wins.
		if(posWokr.y > tmpY) {
			posWokr.y = tmpY;
		}
		// ↓↓↓ 余白を考慮した、下端制御
		tmpY = reso.y * -0.5f / resolutionRatio + 
			(hdbSize.y + winSize.y * 0.5f);
		if(posWokr.y < tmpY) {
			posWokr.y = tmpY;
		}
		return posWokr;
	}
	private Vector2 GetSuitableDispSize() {
		// 100%時window表示エリアサイズ
		Vector2 hnbSize = HomeNaviBar.GetSuitableDispSize();
		Vector2 hdbSize = HomeTab.GetSuitableDispSize();
		Vector2 itemSize = GetItemSuitableDispSize();
		// This is wholeLineNum from the last SetupSkill. Before any setup it is 0, so the height
		// is just the two vertical margins.
		float skillLineNum = GetSkillDispLineNum();
		Vector2 sizeWokr;
		Vector2 reso = GameConst.GetResolution();
		float resolutionRatio = GameConst.GetResolutionRatio();
		float dpiRatio = GameConst.GetDpiRatio();
		// x方向エリアサイズ
		sizeWokr.x = reso.x * WIN_DISP_RATIO_X / resolutionRatio;
		// y方向エリアサイズ
		sizeWokr.y = itemSize.y * skillLineNum + 
			ITEM_MARGIN_Y / resolutionRatio * dpiRatio * 2f;
		// 画面エリア高さ調整用
		float tmpY = reso.y / resolutionRatio 
			- (hnbSize.y + hdbSize.y);
		// The height is capped at the screen height minus HomeNaviBar and HomeTab, so the window
		// never covers them.
		if(sizeWokr.y > tmpY) {
			sizeWokr.y = tmpY;
		}
		return sizeWokr;
	}
	private Vector3 GetTailSuitableDispPos() {
		// 画面下端を超えて伸ばす限度位置制御
		Vector2 hnbSize = HomeNaviBar.GetSuitableDispSize();
		Vector2 hdbSize = HomeTab.GetSuitableDispSize();
		Vector3 winPos = GetSuitableDispPos();
		Vector2 winSize = GetSuitableDispSize();
		Vector2 tailSize = GetTailSuitableDispSize();
		Vector3 posWokr;
		Vector2 reso = GameConst.GetResolution();
		float resolutionRatio = GameConst.GetResolutionRatio();
		float dpiRatio = GameConst.GetDpiRatio();
		// x
		posWokr.x = winPos.x + winSize.x * 0.5f + 
			TAIL_DISP_OFS_X / resolutionRatio * dpiRatio;
		// y
		posWokr.y = tailPosY_;
		// z 
		posWokr.z = TAIL_POS_Z;
		// ↓↓↓ 余白を考慮した、上端制御
		float tmpY = reso.y * 0.5f / resolutionRatio 
			- (hnbSize.y + 
						18f / resolutionRatio * dpiRatio + 
						tailSize.y * 0.5f);
		if(posWokr.y > tmpY) {
			posWokr.y = tmpY;
		}
		// ↓↓↓ 余白を考慮した、下端制御
		tmpY = reso.y * -0.5f / resolutionRatio 
			+(hdbSize.y + 
						18f / resolutionRatio * dpiRatio + 
						tailSize.y * 0.5f);
		if(posWokr.y < tmpY) {
			posWokr.y = tmpY;
		}
		return posWokr;
	}
	private Vector2 GetTailSuitableDispSize() {
		// 通常時サイズ
		Vector2 sizeWokr;
		float resolutionRatio = GameConst.GetResolutionRatio();
		float dpiRatio = GameConst.GetDpiRatio();
		sizeWokr.x = TAIL_DISP_SIZE_X / resolutionRatio * dpiRatio;
		sizeWokr.y = TAIL_DISP_SIZE_Y / resolutionRatio * dpiRatio;
		return sizeWokr;
	}
	/// <summary>
	/// The item height is sized for the worst-case line count, not the current one, so items keep
	/// the same height however many skills are shown. Example: with unit ratios and 600 units of
	/// free height, 64 * 10.9 = 697.6 is too tall, so each line becomes 600 / 10.9 ≈ 55.05.
	/// </summary>
	public static Vector2 GetItemSuitableDispSize() {
		// 通常時表示エリアサイズ
		Vector2 hnbSize = HomeNaviBar.GetSuitableDispSize();
		Vector2 hdbSize = HomeTab.GetSuitableDispSize();
		Vector2 resultSize;
		Vector2 reso = GameConst.GetResolution();
		float resolutionRatio = GameConst.GetResolutionRatio();
		float dpiRatio = GameConst.GetDpiRatio();
		// x方向エリアサイズ
		resultSize.x = reso.x * WIN_DISP_RATIO_X / resolutionRatio - 
			ITEM_MARGIN_X / resolutionRatio * dpiRatio * 2f;
		// y方向エリアサイズ // スキル＋メッセージ行数で画面高さ内に表示するよう調整
		resultSize.y = ITEM_DISP_SIZE_Y / resolutionRatio * dpiRatio;
		float maxLineNum = GetSkillMaxDispLineNum() + GetMessageTotalDispLineNum();
		// 画面エリア高さ調整用
		float tmpY = reso.y / resolutionRatio - 
			(hnbSize.y + hdbSize.y + 
						ITEM_MARGIN_Y / resolutionRatio * dpiRatio * 2f);
		// The maxLineNum > 0 check guards the division. Both counts are built from positive
		// constants.
		if(resultSize.y * maxLineNum > tmpY && maxLineNum > 0f) {
			resultSize.y = tmpY / maxLineNum;
		}
		return resultSize;
	}
	/// <summary>
	/// Uses the same top-down line formula as the items, but with this message's lineTop and
	/// lineNum from the last SetupSkill.
	/// </summary>
	private Vector3 GetMessageSuitableDispPos(MSG_ID id, bool isFollowTail) {
		Vector3 winPos = GetSuitableDispPos(isFollowTail);
		Vector2 winSize = GetSuitableDispSize();
		Vector2 itemSize = GetItemSuitableDispSize();
		float lineTop = skillInfo_.msgPrims[(int)id].lineTop;
		float lineNum = skillInfo_.msgPrims[(int)id].lineNum;
		Vector3 posWokr;
		float resolutionRatio = GameConst.GetResolutionRatio();
		float dpiRatio = GameConst.GetDpiRatio();
		posWokr.x = winPos.x;
		posWokr.y = winPos.y + winSize.y * 0.5f + 
			-ITEM_MARGIN_Y / resolutionRatio * dpiRatio + 
			itemSize.y * -(lineTop + lineNum * 0.5f);
		posWokr.z = MSG_POS_Z;
		return posWokr;
	}
	private Vector2 GetMessageSuitableDispSize(MSG_ID id) {
		Vector2 winSize = GetSuitableDispSize();
		Vector2 itemSize = GetItemSuitableDispSize();
		float lineNum = skillInfo_.msgPrims[(int)id].lineNum;
		Vector2 sizeWokr;
		// Messages take 90% of the window width and their own line span in height.
		sizeWokr.x = winSize.x * MSG_DISP_RATIO_X;
		sizeWokr.y = itemSize.y * lineNum;
		return sizeWokr;
	}
	private void SetupDisp() {
		SetupWindowDisp();
	}
	/// <summary>
	/// Both window and tail controls are dereferenced without a check, so this assumes Init found
	/// both by name.
	/// </summary>
	private void SetupWindowDisp() {
		UIWindowButtonCtrl winBtnCtrl = null;
		UIWindowButtonCtrl tailBtnCtrl = null;
		if(btnInfoes_ != null) {
			winBtnCtrl = btnInfoes_[(int)BTN_ID.WIN].btnCtrl;
			tailBtnCtrl = btnInfoes_[(int)BTN_ID.TAIL].btnCtrl;
		}
		winBtnCtrl.SetEnable(true);
		winBtnCtrl.SetDisp(isDisp_);
		winBtnCtrl.SetInput(isOperate_);
		tailBtnCtrl.SetEnable(true);
		tailBtnCtrl.SetDisp(isDisp_);
		tailBtnCtrl.SetInput(isOperate_);
		// Passing true makes the window follow the tail's clamped y.
		Vector3 posWokr = GetSuitableDispPos(true);
		Vector2 sizeWokr = GetSuitableDispSize();
		winBtnCtrl.SetPos(posWokr);
		winBtnCtrl.SetSize(sizeWokr);
		winBtnCtrl.SetColor(winColors_);
		tailBtnCtrl.SetPos(GetTailSuitableDispPos());
		tailBtnCtrl.SetSize(GetTailSuitableDispSize());
		tailBtnCtrl.SetColor(dispColor_);
		// Whenever either button reports IsDecide, Reset is called in the same frame; nothing in
		// this class reads that decision.
		if(winBtnCtrl.IsDecide()) {
			winBtnCtrl.Reset();
		}
		if(tailBtnCtrl.IsDecide()) {
			tailBtnCtrl.Reset();
		}
	}
	private void CreateTagParser() {
		parser_ = new TextTagParser();
		Debug.Assert(parser_ != null);
	}
	private void DestroyTagParser() {
		if(parser_ != null) {
			parser_.PreDestroy();
			parser_ = null;
		}
	}
	/// <summary>
	/// True while the window, the tail or any of the twelve skill buttons reports that it is being
	/// operated.
	/// </summary>
	public bool IsOperating() {
		UIWindowButtonCtrl winBtnCtrl = null;
		UIWindowButtonCtrl tailBtnCtrl = null;
		if(btnInfoes_ != null) {
			winBtnCtrl = btnInfoes_[(int)BTN_ID.WIN].btnCtrl;
			tailBtnCtrl = btnInfoes_[(int)BTN_ID.TAIL].btnCtrl;
		}
		if(winBtnCtrl != null && winBtnCtrl.IsOperating()) {
			return true;
		}
		if(tailBtnCtrl != null && tailBtnCtrl.IsOperating()) {
			return true;
		}
		// スキルボタンが操作中か
		if(skillItems_ != null) {
			for(int i = 0; i < ITEM_NUM; i++) {
				if(skillItems_[i] != null && skillItems_[i].IsButtonOperating()) {
					return true;
				}
			}
		}
		return false;
	}
	public int GetSkillItemButtonNum() {
		return ITEM_NUM;
	}
	public void ResetSkillItemAllButton() {
		if(skillItems_ != null) {
			for(int i = 0; i < ITEM_NUM; i++) {
				if(skillItems_[i] != null) {
					skillItems_[i].ResetButton();
				}
			}
		}
	}
	/// <summary>
	/// The index accessors return false, an empty string or 0 for an index outside 0 to 11, or when
	/// the items are gone after Term.
	/// </summary>
	public bool IsSkillItemButtonDecide(int index) {
		if(skillItems_ != null && 
			index >= 0 && index < ITEM_NUM && skillItems_[index] != null) {
			return skillItems_[index].IsButtonDecide();
		}
		return false;
	}
	public bool IsSkillItemButtonLongTouch(int index) {
		if(skillItems_ != null && 
			index >= 0 && index < ITEM_NUM && skillItems_[index] != null) {
			return skillItems_[index].IsButtonLongTouch();
		}
		return false;
	}
	public string GetSkillItemButtonSkillID(int index) {
		if(skillItems_ != null && 
			index >= 0 && index < ITEM_NUM && skillItems_[index] != null) {
			return skillItems_[index].GetSkillID();
		}
		return string.Empty;
	}
	public int GetSkillItemButtonRestTurnNum(int index) {
		if(skillItems_ != null && 
			index >= 0 && index < ITEM_NUM && skillItems_[index] != null) {
			return skillItems_[index].GetRestTurnNum();
		}
		return 0;
	}
	/// <summary>
	/// Skill item indices map one-to-one to skill indices.
	/// </summary>
	public int GetSkillItemButtonSkillIndex(int index) { // index
		return index; 
	}
	public Vector2 GetSkillItemButtonDispSize() {
		return GetItemSuitableDispSize();
	}
	// player用
	public void SetupSkill(IBattleActor actor) {
		// Only a PlayerData actor is laid out. Any other actor, a null actor, or arrays cleared by
		// Term leaves skillInfo_ as it was.
		if(actor == null) {
			return;
		}
		if(!(actor is PlayerData)) {
			return;
		}
		if(skillInfo_.titlePrims == null) {
			return;
		}
		if(skillInfo_.prims == null) {
			return;
		}
		if(skillInfo_.msgPrims == null) {
			return;
		}
		PlayerData player = actor as PlayerData;
		// Window内上詰め座標
		float winLinePosY = 0f;
		// Window内アイテム達行数
		MsgPrim msgPrimWokr = new MsgPrim();
		// 全体、各初期化
		// title item
		for(int i = 0; i < 3; i++) {
			skillInfo_.titlePrims[i].Clear();
			// Every slot and button is cleared before new data is written, so no skills from an
			// earlier actor remain.
			skillInfo_.titlePrims[i].equipID = 
				player.GetEquip((PlayerEquipSlot)i).EquipmentID;
			for(int j = 0; j < 4; j++) {
				skillInfo_.prims[i, j].Clear();
			}
		}
		// message
		for(int i = 0; i < (int)MSG_ID.NUM; i++) {
			skillInfo_.msgPrims[i].Clear();
		}
		msgPrimWokr.Clear();
		// プレイヤータイトル系
		msgPrimWokr.lineTop = winLinePosY;
		msgPrimWokr.lineNum = PLAYER_TITLE_MSG_DISP_LINE_SIZE;
		winLinePosY += msgPrimWokr.lineNum;
		skillInfo_.msgPrims[(int)MSG_ID.PLAYER_TITLE] = msgPrimWokr;
		int[] slotSkillNums = new int[3];
		Debug.Assert(slotSkillNums != null);
		for(int i = 0; i < 3; i++) {
			slotSkillNums[i] = 0;
		}
		foreach(KeyValuePair<int, ActionInfo> p in actor.GetActionStatus().ActionInfos) {
			int key = p.Key;
			// Action keys are read as 4 * slot + button. For example, key 6 goes to row 1, button
			// 2. Keys outside 0 to 11 would index past the 3 by 4 grid.
			int rowIndex = key / 4; // = (int)装備Slot；列挙子型は減算できないので...
			int skillButtonIndex = key % 4;
			// Once a row holds four skills, further keys for that row are skipped.
			if(slotSkillNums[rowIndex] >= 4) { // ok多めに表示する事もある
				continue;
			}
			// set skill item
			skillInfo_.prims[rowIndex, skillButtonIndex].skillID = 
				DataLoader.GetData<SkillData>(p.Value.SkillID).ID;
			skillInfo_.prims[rowIndex, skillButtonIndex].restTurnNum = p.Value.RestTurnNum;
			slotSkillNums[rowIndex]++;
		}
		slotSkillNums = null;
		// 装備におけるスキルの並び順のテーブル作成
        PlayerEquipSlot[] iToESlotTable = g_equipSlotOrderList;
		// スキル重複を吸収した各スキル情報表示WINを作成する
		// スキルID→(スキルが設定されたスキルボタン座標)
		Dictionary<string, List<IntVec2>> skillIDToVec2Table =
		new Dictionary<string, List<IntVec2>>();
		// 同じスキルをグループ化する
		{
		string skillID;
		// Occupied buttons are gathered by skill ID, visiting slots in g_equipSlotOrderList order.
		// Buttons that share a skill ID end up in one list.
		for(int i = 0; i < 3; i++) {
			PlayerEquipSlot eslot = iToESlotTable[i];
			int slotSkillNum = GetSlotSkillNum(eslot);
			if(slotSkillNum > 0) { // スキルが設定された装備がある場合
				for(int j = 0; j < 4; j++) {
					skillID = skillInfo_.prims[(int)eslot, j].skillID;
					if(skillID != string.Empty) {
						if(!skillIDToVec2Table.ContainsKey(skillID)) {
							skillIDToVec2Table.Add(skillID, new List<IntVec2>());
						}
						skillIDToVec2Table[skillID].Add(
							new IntVec2((int)eslot, j));
					}
				}
			}
		}
		}
		// Each button still gets its own line; grouping only makes buttons with the same skill
		// follow one another. Example: after the title at 0.8, the first skill gets lineTop 0.9
		// and the running total becomes 2.0; the second gets 2.1, and the total becomes 3.2.
		foreach(KeyValuePair<string, List<IntVec2>> p in skillIDToVec2Table) {
			List<IntVec2> vec2sWokr = p.Value;
			foreach(IntVec2 vec2 in vec2sWokr) {
				winLinePosY += ITEM_MARGIN_DISP_LINE_SIZE;
				skillInfo_.prims[vec2.x, vec2.y].lineTop = winLinePosY;
				skillInfo_.prims[vec2.x, vec2.y].lineNum = 1f; // singleton
				winLinePosY += ITEM_DISP_LINE_SIZE + ITEM_MARGIN_DISP_LINE_SIZE;
			}
		}
		// 追加下部message
		msgPrimWokr.Clear();
		// The manual message follows the last skill. With two skills it spans 3.2 to 3.7.
		msgPrimWokr.lineTop = winLinePosY;
		msgPrimWokr.lineNum = MANUAL_MSG_DISP_LINE_SIZE;
		winLinePosY += msgPrimWokr.lineNum;
		skillInfo_.msgPrims[(int)MSG_ID.MANUAL] = msgPrimWokr;
		// メッセージ
		if(msgInfoes_ != null) {
			// 全体を、行数に応じて表示調整する
			StringBuilder wholeStr = new StringBuilder();
			string wholeStr2 = null;
			for(int i = 0; i < (int)MSG_ID.NUM; i++) {
				UIMessageCtrl msgCtrl = msgInfoes_[i].msgCtrl;
				// Each message's text is built, measured with the control's font, and passed to
				// GetSizeReducedString with the width available in resource units before
				// StartMessage shows it.
				if(msgCtrl != null) {
					Vector2 strSizeWokr = GetMessageSuitableDispSize((MSG_ID)i);
					float resToRealRatio = strSizeWokr.y / MSG_RES_SIZE_Y;
					Font font = msgCtrl.GetMessage().GetFont();
					// Dividing by the scale turns the on-screen area back into resource units, the
					// same units the font measures in.
					Vector2 fineStrAreaSize = strSizeWokr / resToRealRatio;
					wholeStr.Length = 0;
					switch((MSG_ID)i) {
					case MSG_ID.PLAYER_TITLE:
						// Preset slots 0 to 2 receive the player name, the job display text and
						// the current job level, for the title template to fill in.
						parser_.SetPresetText(0, player.Name);
						parser_.SetPresetText(1, 
							TextMng.GetTextObj("MES_Job_" + player.Job.ToString()).GetDispText(0));
						parser_.SetPresetText(2, player.GetCurrentJobLevel().ToString());
						wholeStr.Append(parser_.ParseText(
							TextMng.GetTextObj("MES_Dialog_Town_PlayerTitle").GetDispText(0)));
						break;
					case MSG_ID.MANUAL:
						wholeStr.Append(TextMng.GetTextObj("MES_Battle_SkillWin_Manual").GetDispText(0));
						break;
					}
					wholeStr2 = wholeStr.ToString();
					Vector2 strSizeInfo = font.GetStringDrawSize(wholeStr2);
					wholeStr2 = TimelineDataHelper.GetSizeReducedString(wholeStr2, strSizeInfo.x, fineStrAreaSize.x);
					msgCtrl.StartMessage(wholeStr2);
					msgCtrl.SetColor(g_msgColor);
				}
			}
		}
		// 全体行数
		skillInfo_.wholeLineNum = winLinePosY;
	}
	// 指定装備に対応したスキル数
	public int GetSlotSkillNum(PlayerEquipSlot slot) {
		// Returns 0 once Term has cleared prims. Otherwise it counts the slot's buttons with a
		// non-empty skillID, from 0 to 4.
		if(skillInfo_.prims == null) {
			return 0;
		}
		int num = 0;
		for(int j = 0; j < 4; j++) {
			if(skillInfo_.prims[(int)slot, j].skillID != string.Empty) {
				num++;
			}
		}
		return num;
	}
	// 設定された全スキルの数
	public int GetSkillNum() {
		if(skillInfo_.prims == null) {
			return 0;
		}
		int num = 0;
		for(int i = 0; i < 3; i++) {
			int slotSkillNum = GetSlotSkillNum((PlayerEquipSlot)i);
			num += slotSkillNum;
		}
		return num;
	}
	// 設定されたスキルと(存在するスキルに伴う)メッセージ表示に必要な行数：上下余白や区切り線の行数は除く
	public float GetSkillDispLineNum() {
		return skillInfo_.wholeLineNum;
	}
	// 最大設定可能(スキルが最大に表示されている状態における)総表示行数：これを超えて下記messageを表示する事はないので、この数を前提に表示要素の各サイズを算出する
	public static float GetSkillMaxDispLineNum() {
		// The worst case is the title plus eight skills with margins: 0.8 + 8 + 0.8 = 9.6 lines.
		return PLAYER_TITLE_MSG_DISP_LINE_SIZE + 	8 * ITEM_DISP_LINE_SIZE + 	8 * ITEM_MARGIN_DISP_LINE_SIZE;
	}
	// (MESSAGEによる)最大表示行数
	public static float GetMessageTotalDispLineNum() {
		// 0.8 + 0.5 = 1.3, which GetItemSuitableDispSize adds to the skill maximum.
		float result = 0f;
		result += PLAYER_TITLE_MSG_DISP_LINE_SIZE;
		result += MANUAL_MSG_DISP_LINE_SIZE;
		return result;
	}
	public void SetTailPosY(float tailPosY) {
		tailPosY_ = tailPosY;
	}
	/// <summary>
	/// Sets up defaults: hidden, operable, empty layout, and all twelve skill items in Normal mode.
	/// Then it registers the UI lists with UIMng and looks up each control by its build-info name.
	/// </summary>
	private void Init() {
		isDisp_ = false;
		isOperate_ = true;
		// 操作形態各作成
		btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
		for(int i = 0; i < (int)BTN_ID.NUM; i++) {
			btnInfoes_[i] = new BtnInfo(true, true);
		}
		msgInfoes_ = new MsgInfo[(int)MSG_ID.NUM];
		for(int i = 0; i < (int)MSG_ID.NUM; i++) {
			msgInfoes_[i] = new MsgInfo(true, true);
		}
		skillInfo_.titlePrims = new SkillTitlePrim[3];
		Debug.Assert(skillInfo_.titlePrims != null);
		skillInfo_.prims = new SkillPrim[3, 4];
		Debug.Assert(skillInfo_.prims != null);
		skillInfo_.msgPrims = new MsgPrim[(int)MSG_ID.NUM];
		Debug.Assert(skillInfo_.msgPrims != null);
		// 全体、各初期化
		// title item
		for(int i = 0; i < 3; i++) {
			skillInfo_.titlePrims[i].Clear();
			// skill item
			for(int j = 0; j < 4; j++) {
				skillInfo_.prims[i, j].Clear();
			}
		}
		// messages
		for(int i = 0; i < (int)MSG_ID.NUM; i++) {
			skillInfo_.msgPrims[i].Clear();
		}
		skillInfo_.wholeLineNum = 0f;
		skillTitleItems_ = new BattleSkillTitleItem[TITLE_ITEM_NUM];
		for(int i = 0; i < TITLE_ITEM_NUM; i++) skillTitleItems_[i] = new BattleSkillTitleItem();
		skillItems_ = new BattleSkillItem[ITEM_NUM];
		Debug.Assert(skillItems_ != null);
		for(int i = 0; i < ITEM_NUM; i++) {
			// 生成
			if(i == 0) {
				// Item 0 is built with null and every later item is built with item 0, so item 0
				// has to exist first.
				skillItems_[i] = new BattleSkillItem(null);
			}
			else {
				skillItems_[i] = new BattleSkillItem(skillItems_[0]);
			}
			Debug.Assert(skillItems_[i] != null);
			// 初期モード決定
			skillItems_[i].
				SetMode(BattleSkillItem.Mode.Normal);
		}
		winColors_ = new Color[4];
		Debug.Assert(winColors_ != null);
		for(int i = 0; i < 4; i++) {
			winColors_[i] = Color.white;
		}
		// UI構築
		// window
		UIMng.GetInstance().AddWindowButtonList(g_infoList);
		for(int i = 0; i < (int)BTN_ID.NUM; i++) {
			UIWindowButtonCtrl tmpBtnCtrl = 
				(UIWindowButtonCtrl)UIMng.GetInstance().
				SearchControlByName(g_infoList[i].name_);
			// A control that is not found leaves its slot null.
			if(tmpBtnCtrl != null) {
				btnInfoes_[i].btnCtrl = tmpBtnCtrl;
			}
		}
		// message
		UIMng.GetInstance().AddMessageList(g_msgInfoList);
		for(int i = 0; i < (int)MSG_ID.NUM; i++) {
			UIMessageCtrl tmpMsgCtrl = 
				(UIMessageCtrl)UIMng.GetInstance().
				SearchControlByName(g_msgInfoList[i].name_);
			if(tmpMsgCtrl != null) {
				msgInfoes_[i].msgCtrl = tmpMsgCtrl;
			}
		}
		CreateTagParser();
		tailPosY_ = 0f;
		fadeCount_ = 0;
		dispColor_ = Color.white;
	}
	private void Term() {
		// The parser goes first, then the UI lists are unregistered, and the skill and title items
		// are destroyed afterwards. Arrays are set to null so later calls take their null-guarded
		// paths.
		DestroyTagParser();
		// UIのdestroyだけは、「i_toolExctr_の破棄」より遅延させないよう注意する
		UIMng.GetInstance().DeleteMessageList(g_msgInfoList);
		UIMng.GetInstance().DeleteWindowButtonList(g_infoList);
		winColors_ = null;
		if(skillItems_ != null) {
			for(int i = 0; i < ITEM_NUM; i++) {
				if(skillItems_[i] != null) {
					skillItems_[i].PreDestroy();
					skillItems_[i] = null;
				}
			}
			skillItems_ = null;
		}
		if(skillTitleItems_ != null) {
			for(int i = 0; i < TITLE_ITEM_NUM; i++) {
				if(skillTitleItems_[i] != null) {
					skillTitleItems_[i].PreDestroy();
					skillTitleItems_[i] = null;
				}
			}
			skillTitleItems_ = null;
		}
		if(skillInfo_.prims != null) {
			skillInfo_.prims = null;
		}
		if(skillInfo_.titlePrims != null) {
			skillInfo_.titlePrims = null;
		}
		if(msgInfoes_ != null) {
			msgInfoes_ = null;
		}
		if(btnInfoes_ != null) {
			btnInfoes_ = null;
		}
	}
}
}
