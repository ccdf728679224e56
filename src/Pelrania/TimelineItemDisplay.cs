/*
 * Shows the detail panel for one item or piece of equipment: a background window, a block of text,
 * the item's icon, an essence icon and up to four resistance icons. Update must be called once per
 * frame. It reads the last frame's touch areas, then rebuilds the layout and refreshes each part
 * in a set order. The text is redrawn only when the mode, item, seller, canvas size or refresh
 * flag changes. That rebuild also records the icon anchor positions and the list of touch
 * rectangles. The icon setup steps that follow read both of these.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Pelrania {

/*
	アイテム表示物
*/
public class TimelineItemDisplay : TimelinePartsBase {
	/*
		定数
	*/
	private const float	WIN_POS_Z					= (-17.0f);					// 位置Ｚ値

	//--------------------------------

	private const float MSG_RES_SIZE_Y				= (768.0f);					// メッセージ解像度サイズＹ
	/// <summary>
	/// The left and right margins together remove 30% of the display width from the text canvas.
	/// With a 1024-wide display and unitSize 1, the canvas is 1024 - 307.2 = 716.8 units wide.
	/// </summary>
	private const float MSG_DISP_MARGIN_RATIO_LX	= (0.15f);					// メッセージ表示余白比率ＬＸ
	private const float MSG_DISP_MARGIN_RATIO_RX	= (0.15f);					// メッセージ表示余白比率ＲＸ
	private const float MSG_DISP_OFS_RATIO_X		= (0.0f);					// メッセージ表示オフセット比率Ｘ
	/// <summary>
	/// This value is used in two ways. In the essence line it is added to the canvas y before
	/// scaling by unitSize. In SetupEssenceIconDisp it is added to the world x without scaling.
	/// </summary>
	private const float MSG_DISP_PADD				= (16.0f);					// メッセージ表示パディング

	//--------------------------------

	private const float ITEM_ICON_DISP_OFS_RATIO_X	= (0.0f);					// アイテムアイコン表示オフセット比率Ｘ
	/// <summary>
	/// Both icon ratios are multiplied by the display height, not the width. With a height of 608,
	/// the icon sits 130.72 above baseDispPos_.y.
	/// </summary>
	private const float ITEM_ICON_DISP_OFS_RATIO_Y	= (0.215f);					// アイテムアイコン表示オフセット比率Ｙ
	/// <summary>
	/// With a height of 608 the icon region is 608 * 132 / 768 = 104.5 on each side.
	/// </summary>
	private const float ITEM_ICON_DISP_SIZE_RATIO_X	= (132.0f / 768.0f);		// アイテムアイコン表示サイズ比率Ｘ
	private const float ITEM_ICON_DISP_SIZE_RATIO_Y	= (132.0f / 768.0f);		// アイテムアイコン表示サイズ比率Ｙ

	//--------------------------------

	private const float ESSENCE_ICON_DISP_SIZE_X	= (32.0f);					// 要素アイコン表示サイズＸ
	private const float ESSENCE_ICON_DISP_SIZE_Y	= (32.0f);					// 要素アイコン表示サイズＹ
	/// <summary>
	/// The display size divided by the resolution size gives the sprite scale: 32 / 64 = 0.5 on
	/// each axis.
	/// </summary>
	private const float ESSENCE_ICON_RES_SIZE_X		= (64.0f);					// 要素アイコン解像度サイズＸ
	private const float ESSENCE_ICON_RES_SIZE_Y		= (64.0f);					// 要素アイコン解像度サイズＹ

	/// <summary>
	/// The resistance values give a scale of 0.5 at full size. SetupResistanceIconDisp shrinks this
	/// further when the icons would overflow their region.
	/// </summary>
	private const float RESIST_ICON_DISP_SIZE_X		= (32.0f);					// 耐性アイコン表示サイズＸ
	private const float RESIST_ICON_DISP_SIZE_Y		= (32.0f);					// 耐性アイコン表示サイズＹ
	private const float RESIST_ICON_RES_SIZE_X		= (64.0f);					// 耐性アイコン解像度サイズＸ
	private const float RESIST_ICON_RES_SIZE_Y		= (64.0f);					// 耐性アイコン解像度サイズＹ

	//--------------------------------

	private const float MANUAL_DISP_OFS_RATIO_X		= (0.00f);					// マニュアル表示オフセット比率Ｘ
	/// <summary>
	/// ProcOperate adds 5% of the display height to the touch y to place the manual popup. With a
	/// height of 608 that is 30.4 units.
	/// </summary>
	private const float MANUAL_DISP_OFS_RATIO_Y		= (0.05f);					// マニュアル表示オフセット比率Ｙ

	/*
		列挙定数
	*/
	// モード
	public enum Mode {
		Normal		= 0,					// 通常
		Bazaar		= 1,					// バザー
		Num			= 2,
	}

	/*
			構造体
		*/
		private struct AtariInfo {
			/// <summary>
			/// pos is the centre of a touch rectangle in world units, and size is its full width
			/// and height. ProcOperate tests touches against ±size/2 around pos.
			/// </summary>
			public Vector2	pos;				// 位置
			public Vector2	size;				// サイズ
			/// <summary>
			/// This is the key that ProcOperate hands out through GetManualItemID. It holds a skill
			/// ID, or "Status_Essence_..." or "Status_ResistUp_..." built from the item's data.
			/// </summary>
			public string	itemID;				// １単位アイテムＩＤ
		}

		/// <summary>
		/// Chooses which background resource SetupBaseDisp loads into the window. None matches the
		/// build info in g_winInfoList, so no reload is needed until the item changes type.
		/// </summary>
		private enum BaseBgType {
			None	= 0,						// なし
			Equip,								// 装備品
			ConsIng,							// 消費品／素材
			Num,
		}

		/// <summary>
		/// One row of the drop list for an ingredient. dropTypeIndex is the primary sort key, and
		/// enemyID is the secondary key, compared without case.
		/// </summary>
		private struct DropInfo {
			public int		dropTypeIndex;		// ドロップ種インデックス
			public string	enemyID;			// 敵ＩＤ
			public string	enemyName;			// 敵名称
		}

	/*
		静的メンバ変数
	*/
	// ウインドウ情報リスト
	private static UIWindowBuildInfo[]	g_winInfoList =
	new UIWindowBuildInfo[]
	{
		new UIWindowBuildInfo(
			"WinTID",
			Vector3.zero,
			Vector2.zero,
			GameConst.CommonListUvs,
			false,
			"common/button_01",
			string.Empty
		),
	};

	// メッセージの表示ピッチ
	private static Vector2	g_msgPitch =
	new Vector2(0.0f, 40.0f);

	// メッセージの表示色
	private static Color	g_msgColor =
	Color.black;

	// メッセージ情報リスト
	private static UIMessageBuildInfo[] g_msgInfoList =
	new UIMessageBuildInfo[]
	{
		new UIMessageBuildInfo(
			"MsgTID",
			Vector3.zero,
			Vector2.one,
			null
		),
	};

	// 共有のインデックス格納先
	private static int	totalIndex_ = 0;

	/*
		関数
	*/
	// 構築
	public TimelineItemDisplay()
	{
		// Init registers UI controls and loads sprites. PreDestroy must be called to remove them,
		// because the constructor acquires them and nothing else releases them.
		Init();
	}

	// プリ破棄
	public void PreDestroy()
	{
		// Releases everything in reverse order of creation.
		Term();
	}

	// 更新
	public void Update()
	{
		// Layout is recomputed every frame from the navigation bar and tab sizes, so a change in
		// resolution takes effect on the next Update.
		baseDispPos_	= GetSuitableDispPos();
		baseDispSize_	= GetSuitableDispSize();
		// Each part takes a fraction of this range on top of the window z. The icon gets 0.1
		// (−0.02), the sprites 0.2 (−0.04) and the message 0.3 (−0.06). With the window at −17,
		// the message ends up at −17.06.
		dispRangeZ_		= -0.2f;

		// The manual ID is cleared every frame. GetManualItemID is non-null only in the frame
		// where a touch hit a rectangle.
		manualItemID_	= null;

		if (isOperate_) {
			// Touches are tested against the rectangles built during the previous frame, because
			// this runs before the setup steps rebuild them.
			ProcOperate();
		}

		SetupBaseDisp();
		// The message must be set up before the icon steps. It refreshes essenceIconHeadPos_,
		// resistIconHeadPos_ and the region size they read, and it sets isIconAtariRefresh_.
		SetupMessageDisp();
		SetupIconDisp();
		SetupEssenceIconDisp();
		SetupResistanceIconDisp();

		// Clearing the flag here means the essence and resistance touch rectangles are appended
		// only once per text rebuild, not once per frame.
		isIconAtariRefresh_ = false;
	}

	// ユーザインターフェース有効設定
	public void SetUIEnable(bool isUIEnable)
	{
		// Only the window and message controls are switched. The item icon and sprites keep their
		// current state.
		if(winCtrl_ != null) {
			winCtrl_.SetEnable(isUIEnable);
		}

		if(msgCtrl_ != null) {
			msgCtrl_.SetEnable(isUIEnable);
		}
	}

	// 表示設定
	public override void SetDisp(bool isDisp)
	{
		// The single-argument form passes isImmediately as false.
		SetDisp(isDisp, false);
	}

	public override void SetDisp(bool isDisp, bool isImmediately)
	{
		isDisp_ = isDisp;					// メンバにコピー
		
		if(winCtrl_ != null) {
			winCtrl_.SetDisp(isDisp_, isImmediately);
		}

		if(msgCtrl_ != null) {
			msgCtrl_.SetDisp(isDisp_, isImmediately);
		}

		if(icon_ != null) {
			icon_.SetDisp(isDisp_, isImmediately);
		}

		if(essenceIcon_ != null) {
			// The essence and resistance sprites become visible only when the panel is shown and
			// the current item supplies them. This matches the rule applied each frame in their
			// setup methods.
			essenceIcon_.SetDisp(isDisp_ && IsEssenceIconValid(), isImmediately);
		}

		if(resistIcons_ != null) {
			// Exactly four resistance sprites exist. Index i is shown only while i is below the
			// item's resistance count.
			for(int i=0;i<4;i++) {
				if(resistIcons_[i] != null) {
					resistIcons_[i].SetDisp(isDisp_ && IsResistanceIconValid(i), isImmediately);
				}
			}
		}
	}

	// 表示判定
	public bool IsDisp()
	{
		return isDisp_;
	}

	// モード設定
	public void SetMode(Mode mode)
	{
		mode_ = mode;
	}

	// モード取得
	public Mode GetMode()
	{
		return mode_;
	}

	// 装備情報設定
	public void SetEquipmentData(EquipmentData equip)
	{
		equip_ = equip;
	}

	// 装備情報取得
	public EquipmentData GetEquipmentData()
	{
		return equip_;
	}

	// アイコン秘匿設定
	public void SetIconConceal(bool isIconConceal)
	{
		isIconConceal_ = isIconConceal;
	}

	// アイコン秘匿判定
	public bool IsIconConceal()
	{
		return isIconConceal_;
	}

	// 情報リフレッシュ
	public void Refresh()
	{
		// Forces the next SetupMessageDisp to redraw the text even when mode, item, seller and
		// canvas size are unchanged.
		isMsgRefresh_ = true;
	}

	// マニュアルＩＤ取得
	public string GetManualItemID()
	{
		// Returns null except in the frame where ProcOperate matched a touch rectangle.
		return manualItemID_;
	}

	// マニュアル位置取得
	public Vector3 GetManualPos()
	{
		// Keeps the position from the last successful hit. Unlike the ID, Update does not reset
		// it.
		return manualPos_;
	}

	// 初期化
	private void Init()
	{
		// The shared counter only ever increases, so each instance gets its own suffix. The first
		// instance gets 0 and the next gets 1.
		int totalIndex = totalIndex_++;		// スタティックをローカルに格納＆インクリメント

		mode_							= Mode.Normal;
		equip_							= null;
		isIconConceal_					= false;

		msgMode_						= Mode.Normal;
		msgEquip_						= null;
		msgConcernedPlayer_				= null;
		msgCanvasSize_					= Vector2.zero;
		
		// The unique names, such as "WinTID_0" and "MsgTID_0", let SearchControlByName find this
		// instance's controls instead of another instance's.
		winModifiedName_				= g_winInfoList[0].name_ + "_" + totalIndex;
		msgModifiedName_				= g_msgInfoList[0].name_ + "_" + totalIndex;

		isMsgRefresh_					= false;
		isIconAtariRefresh_				= false;
		
		manualItemID_					= null;
		manualPos_						= Vector3.zero;

		baseDispPos_					= Vector3.zero;
		baseDispSize_					= Vector2.zero;
		dispRangeZ_						= 0.0f;
		
		// ウインドウ初期化
		{
			UIWindowBuildInfo info = g_winInfoList[0].Clone();

			info.name_ = winModifiedName_;

			// The build info is cloned before renaming so the shared static template keeps its
			// original name for later instances and reloads.
			UIMng.GetInstance().AddWindow(info);

			// The control is found by name right after adding it. If the lookup fails, winCtrl_
			// stays null and every window step is skipped.
			winCtrl_ = (UIWindowCtrl)(UIMng.GetInstance().SearchControlByName(winModifiedName_));
		}

		// Starts as None because the window was just built from the None background, button_01
		// with CommonListUvs.
		loadedBaseBgType_				= BaseBgType.None;

		// メッセージ初期化
		{
			UIMessageBuildInfo info = g_msgInfoList[0].Clone();

			info.name_ = msgModifiedName_;
			
			UIMng.GetInstance().AddMessage(info);

			msgCtrl_ = (UIMessageCtrl)(UIMng.GetInstance().SearchControlByName(msgModifiedName_));

			// The pitch and colour are set once here. The vertical pitch of 40 is also used by
			// hand in SetupMessageDisp to space the lines.
			if(msgCtrl_ != null) {
				msgCtrl_.SetPitch(g_msgPitch);
				msgCtrl_.SetColor(g_msgColor);
			}
		}
		
		// アイコン初期化
		{
			// The item icon starts with no item. SetupIconDisp assigns the item ID and equipment
			// each frame.
			icon_ = new ShopStockItemIcon(null);
			solritor.Debug.Assert(icon_ != null);
		}

		// 要素アイコン初期化
		{
			essenceIcon_	= new solritor.Sprite(0);
			solritor.Debug.Assert(essenceIcon_ != null);

			// The essence sprite loads the status icon sheet itself. The resistance sprites below
			// share it.
			essenceIcon_.Load("status_icon/status_icon.uss", string.Empty);

			essenceIconHeadPos_		= Vector3.zero;
			essenceIconRegionSize_	= Vector2.zero;
		}

		// 耐性アイコン初期化
		{
			resistIcons_ = new solritor.Sprite[4];
			solritor.Debug.Assert(resistIcons_ != null);

			for(int i=0;i<4;i++) {
				resistIcons_[i] = new solritor.Sprite(0);
				solritor.Debug.Assert(resistIcons_[i] != null);

				// LoadShare is given essenceIcon_, so the essence sprite must be loaded before
				// this loop.
				resistIcons_[i].LoadShare("status_icon/status_icon.uss", essenceIcon_, string.Empty);
			}

			resistIconHeadPos_		= Vector3.zero;
			resistIconRegionSize_	= Vector2.zero;
		}

		// あたり情報格納先初期化
		{
			// Rebuilt by SetupMessageDisp and appended to by the icon setups. Only ProcOperate
			// reads it.
			atariInfoes_ = new List<AtariInfo>();
		}

		// 字修飾解釈追加初期化
		{
			// The parser is used only by the bazaar quantity and price lines, which fill preset
			// slot 0 before each parse.
			CreateTagParser();
		}
	}

	// 終了
	private void Term()
	{
		// 字修飾解釈追加終了
		DestroyTagParser();
		
		// あたり情報格納先終了
		atariInfoes_ = null;

		// 耐性アイコン終了
		if(resistIcons_ != null) {
			// The resistance sprites go first, from the highest index down, because they were
			// loaded sharing essenceIcon_, which is destroyed after them.
			for(int i=3;i>=0;i--) {
				if(resistIcons_[i] != null) {
					resistIcons_[i].PreDestroy();
					resistIcons_[i] = null;
				}
			}
			resistIcons_ = null;
		}

		// 要素アイコン終了
		if(essenceIcon_ != null) {
			essenceIcon_.PreDestroy();
			essenceIcon_ = null;
		}

		// アイコン終了
		if(icon_ != null) {
			icon_.PreDestroy();
			icon_ = null;
		}

		// メッセージ終了
		if(msgCtrl_ != null) {
			// The controls are removed through the UI manager that created them, not just dropped,
			// so they do not stay registered under this instance's names.
			UIMng.GetInstance().DeleteControl(msgCtrl_);
			msgCtrl_ = null;
		}

		// ウインドウ終了
		if(winCtrl_ != null) {
			UIMng.GetInstance().DeleteControl(winCtrl_);
			winCtrl_ = null;
		}
	}
	
	// 操作
	private void ProcOperate()
	{
		// The touch point is converted from screen to world coordinates, the same space as the
		// rectangles' pos and size.
		if (solritor.Pad.IsTouched()) {
			Vector2 pos = GameConst.GetWorldPosByScreenPos(solritor.Pad.GetTouchPoint());

			for (int i = 0; i < atariInfoes_.Count; i++) {
				// The test is half-open: the left and bottom edges are inside, the right and top
				// edges are not. A rectangle at x 100 with width 20 matches 90 ≤ x < 110. The
				// first match in list order wins. That order is the essence text, then the skills,
				// then the essence icon, then the resistance icons.
				if (pos.x >= atariInfoes_[i].pos.x + atariInfoes_[i].size.x * -0.5f && pos.x < atariInfoes_[i].pos.x + atariInfoes_[i].size.x * 0.5f && pos.y >= atariInfoes_[i].pos.y + atariInfoes_[i].size.y * -0.5f && pos.y < atariInfoes_[i].pos.y + atariInfoes_[i].size.y * 0.5f) {
					manualItemID_			= atariInfoes_[i].itemID;

					// The popup position is the touch point offset by a share of the display size.
					// With the current ratios this is only an upward shift of 5% of the height.
					manualPos_.x			= pos.x + baseDispSize_.x * MANUAL_DISP_OFS_RATIO_X;
					manualPos_.y			= pos.y + baseDispSize_.y * MANUAL_DISP_OFS_RATIO_Y;
					manualPos_.z			= 0.0f;

					break;
				}
			}
		}
	}

	// 適切な表示位置取得
	private Vector3 GetSuitableDispPos()
	{
		Vector2	navibarSize	= HomeNaviBar.GetSuitableDispSize();
		Vector2 tabSize		= HomeTab.GetSuitableDispSize();
		Vector3 pos;

		pos.x = 0.0f;
		// The vertical centre is shifted by half the difference of the two bar heights. With a tab
		// of 100 and a navigation bar of 60, y is 20.
		pos.y = (tabSize.y - navibarSize.y) * 0.5f;
		pos.z = WIN_POS_Z;

		return pos;
	}

	// 適切な表示サイズ取得
	private Vector2 GetSuitableDispSize()
	{
		Vector2	navibarSize	= HomeNaviBar.GetSuitableDispSize();
		Vector2 tabSize		= HomeTab.GetSuitableDispSize();
		Vector2 size;

		Vector2 reso		= GameConst.GetResolution();
		float	resoRatio	= GameConst.GetResolutionRatio();

		// The full resolution is divided by the resolution ratio. The height then loses both bar
		// heights: a resolution of 1536 with ratio 2, navigation bar 60 and tab 100 gives 768 −
		// 160 = 608.
		size.x = reso.x / resoRatio;
		size.y = reso.y / resoRatio - (navibarSize.y + tabSize.y);

		return size;
	}
	
	// 基本表示セットアップ
	private void SetupBaseDisp()
	{
		UIWindowCtrl win = winCtrl_;

		if (win == null) {
			return;
		}

		// Equipment wins over consumable or ingredient. An item with none of these valid IDs, or
		// no item at all, keeps None.
		BaseBgType bgType = BaseBgType.None;
		
		//  装備品
		if (
			equip_ != null &&
			equip_.IsValidID()
		) {
			bgType = BaseBgType.Equip;

		//  消費品／素材
		} else if(
			equip_ != null &&
			(
				ConsumableItemData	.IsValidID(equip_.EquipmentID) ||
				IngredientItemData	.IsValidID(equip_.EquipmentID)
			)
		) {
			bgType = BaseBgType.ConsIng;

		//  その他
		} else {
			// nop
		}

		// 要リロード
		if(bgType != loadedBaseBgType_) {
			// Starting from a fresh clone of the template keeps the unique name out of the way.
			// Reload receives only the UVs and resource path that this branch sets.
			UIWindowBuildInfo info = g_winInfoList[0].Clone();

			switch(bgType) {
			case BaseBgType.None:
				info.uvs_		= GameConst.CommonListUvs;
				info.resPath_	= "common/button_01";
				break;
			case BaseBgType.Equip:
			case BaseBgType.ConsIng:
				info.uvs_		= GameConst.CommonFullUvs;
				// Equipment and the consumable or ingredient types share full-panel UVs but use
				// different background images.
				info.resPath_	= (bgType == BaseBgType.Equip ? "common/item_status_01" : "common/item_status_02");
				break;
			}

			// Reloads only when the type changes, so switching between two items of the same type
			// keeps the loaded background.
			win.Reload(info);

			loadedBaseBgType_	= bgType;
		}

		// 基本表示反映
		{
			// The enable, visibility, position and size are reapplied every frame even when the
			// background was not reloaded.
			win.SetEnable(true);
			win.SetDisp	(isDisp_);
			win.SetPos	(baseDispPos_);
			win.SetSize	(baseDispSize_);
		}
	}

	// メッセージ表示セットアップ
	private void SetupMessageDisp()
	{
		UIMessageCtrl msg = msgCtrl_;

		if (msg == null) {
			return;
		}

		// The text is laid out on a virtual canvas 768 units tall and then scaled by unitSize. A
		// display height of 608 gives a unitSize of about 0.79, and canvasSize.y is always 768 for
		// any non-zero height.
		float unitSize = baseDispSize_.y / MSG_RES_SIZE_Y;
		
		Vector3 dispPos = new Vector3(
			baseDispPos_.x + baseDispSize_.x * MSG_DISP_OFS_RATIO_X,
			baseDispPos_.y,
			baseDispPos_.z + dispRangeZ_ * 0.3f
		);
		
		Vector3 dispScale = new Vector3(
			unitSize,
			unitSize,
			1.0f
		);
		
		Vector2 canvasSize;
		// With a width of 1024 and a height of 608, the width is 716.8 / 0.7917 ≈ 905.4 canvas
		// units.
		canvasSize.x = (baseDispSize_.x - baseDispSize_.x * (MSG_DISP_MARGIN_RATIO_LX + MSG_DISP_MARGIN_RATIO_RX)) / unitSize;
		canvasSize.y = baseDispSize_.y / unitSize;

		PlayerData concernedPlayer = null;

		// The seller is looked up only in Bazaar mode with a non-empty SellerID. Otherwise it
		// stays null and the seller line is skipped.
		if(mode_ == Mode.Bazaar) {
			if(
				equip_ != null &&
				!string.IsNullOrEmpty(equip_.SellerID)
			) {
				concernedPlayer = PlayerMng.GetInstance().SearchPlayerByPlayerID(equip_.SellerID, string.Empty);
			}
		}

		// This acts as a cache key. The expensive redraw runs only when one of these inputs
		// differs from the values stored at the end of the last rebuild, or when Refresh was
		// called. A seller who appears after the lookup also triggers a redraw.
		if (
			(mode_ != msgMode_) ||
			(equip_ != msgEquip_) ||
			(concernedPlayer != msgConcernedPlayer_) ||
			(isMsgRefresh_) ||
			(!(canvasSize.Equals(msgCanvasSize_)))
		) {
		    System.Text.StringBuilder	builder	= new System.Text.StringBuilder( );
		    
			solritor.Font textFont	= msg.GetMessage().GetFont();

			// The whole text is cleared and redrawn. Lines not drawn in this pass, such as the
			// bazaar lines after leaving Bazaar mode, disappear.
			textFont.ClearDraw();

			// The text touch areas are rebuilt along with the text. The icon areas are appended
			// afterwards through isIconAtariRefresh_.
			atariInfoes_.Clear();

			// 装備品
			if (equip_ != null) {
				Vector2 size;

				// Half of the space left when a 32-tall icon sits in a 40-unit line, (40 − 32) / 2
				// = 4, is added to each top-anchored line.
				float halfBlankPitch = (g_msgPitch.y - ESSENCE_ICON_DISP_SIZE_Y) * 0.5f;

				string equipName = equip_.GetDispName();

				// Line_0
				if (!string.IsNullOrEmpty(equipName)) {
					builder.Length = 0;
					builder.Append("<size=120>");
					builder.Append(equipName);
					builder.Append("</size>");

					string drawText = builder.ToString();
		
					size		= textFont.GetStringDrawSize(drawText);
					// The measured width and the canvas limit are passed to GetSizeReducedString.
					// The string is then measured again because centring at −size.x / 2 needs the
					// final width.
					drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x);
					size		= textFont.GetStringDrawSize(drawText);
					textFont.DrawString(
						drawText,
						new Vector2(
							(size.x * -0.5f),
							(canvasSize.y * -0.5f) + (g_msgPitch.y * 0.2f) + halfBlankPitch
						),
						true
					);
				}

				// Line_1
				{
					// One copy of the star text is appended per rarity point. A rarity of 0 or
					// less leaves the builder empty, so nothing is drawn.
					int	rarity		= equip_.Rarity;
					string star		= TextMng.GetTextObj("MES_Shop_Item_Rarity").GetDispText(0);

					builder.Length = 0;
					for(int i=0;i<rarity;i++) {
						builder.Append(star);
					}

					if(builder.Length > 0) {
						string drawText = builder.ToString();
			
						size		= textFont.GetStringDrawSize(drawText);
						drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x);
						size		= textFont.GetStringDrawSize(drawText);
						textFont.DrawString(
							drawText,
							new Vector2(
								(size.x * -0.5f),
								(canvasSize.y * -0.5f) + (g_msgPitch.y * 1.5f) + halfBlankPitch
							),
							true
						);
					}
				}

				// ＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝＝

				// 装備品
				if (equip_.IsValidID()) {
					// Line_2
					{
						builder.Length = 0;
						builder.Append("<size=80>");
						// The essence label is looked up by a key built from the enum name, so
						// each Essence value needs a matching text entry.
						builder.Append(TextMng.GetTextObj("MES_Essence_" + equip_.Essence).GetDispText(0));
						builder.Append("</size>");

						if (builder.Length > 0) {
							string				drawText	= builder.ToString();
							// The line starts 45% of the canvas left of centre, and its y is
							// measured down from the top edge. The icon width (32 / unitSize) is
							// added before drawing so the text starts after the essence sprite.
							Vector2				drawPos		= new Vector2(canvasSize.x * -0.45f, canvasSize.y * -0.5f + g_msgPitch.y * 2.6f + halfBlankPitch);
							Vector2				iconSize	= new Vector2(ESSENCE_ICON_DISP_SIZE_X / unitSize, 0.0f);
		
							size		= textFont.GetStringDrawSize(drawText);
							// The width limit leaves room for the icon: 90% of the canvas minus
							// the icon's width in canvas units.
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.9f - iconSize.x);
							size		= textFont.GetStringDrawSize(drawText);
							textFont.DrawString(
								drawText,
								drawPos + iconSize,
								true
							);

							// This converts from canvas to world. x grows with canvas x, but world
							// y is baseDispPos_.y minus the canvas y, because canvas y runs
							// downward. MSG_DISP_PADD lowers the anchor by 16 canvas units.
							essenceIconHeadPos_.x		= baseDispPos_.x + drawPos.x * unitSize;
							essenceIconHeadPos_.y		= baseDispPos_.y + -(drawPos.y + MSG_DISP_PADD) * unitSize;
							essenceIconHeadPos_.z		= 0.0f;

							// This region size is stored but only the head position is read later.
							// The essence icon size comes straight from the constants.
							essenceIconRegionSize_.x	= ESSENCE_ICON_DISP_SIZE_X;
							essenceIconRegionSize_.y	= ESSENCE_ICON_DISP_SIZE_Y;

							AtariInfo info;

							info		= new AtariInfo();
							// The touch rectangle covers the drawn text, centred half a text width
							// past the icon offset. The same y flip and unitSize scaling are used
							// as for the icon anchor.
							info.pos.x	= baseDispPos_.x + (drawPos.x + iconSize.x + size.x * 0.5f) * unitSize;
							info.pos.y	= baseDispPos_.y - (drawPos.y + iconSize.y + size.y * 0.5f) * unitSize;
							info.size	= size * unitSize;
							info.itemID	= "Status_Essence_" + equip_.Essence;
							
							atariInfoes_.Add(info);
						}
					}

					// Line_3
					{
						builder.Length = 0;
						
						// The two-handed label appears only for two-handed equipment. Otherwise
						// the builder stays empty and the line is skipped.
						if (equip_.TwoHanded) {
							builder.Append("<size=80>");
							builder.Append(TextMng.GetTextObj("MES_Shop_Item_TwoHanded").GetDispText(0));
							builder.Append("</size>");
						}

						if(builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * -0.45f,
									(canvasSize.y * -0.5f) + (g_msgPitch.y * 3.4f) + halfBlankPitch
								),
								true
							);
						}
					}

					// Line_18
					{
						builder.Length = 0;
						builder.Append(TextMng.GetTextObj("MES_Prop_EquipLevel").GetDispText(0));

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							// The lower block is anchored to the bottom edge (canvasSize.y * 0.5)
							// and moves upward through negative multiples of the 40-unit pitch.
							// −9.5 pitches is 380 units above the bottom.
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.9f);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * -0.45f,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -9.5f)
								),
								true
							);
						}
					}

					// Line_19
					{
						PlayerData	myPlayer	= PlayerMng.GetInstance().MyPlayer;
						int			jobNo		= 0;

						builder.Length = 0;
						builder.Append( "<size=90>" );

						// One entry is produced per PlayerJob value, in enum order, separated by
						// single spaces. Only the current player's job is coloured.
						foreach (PlayerJob job in System.Enum.GetValues(typeof(PlayerJob))) {
							//  職プレイヤーか否か
							bool isJobPlayer = (myPlayer != null ? (job == myPlayer.Job) : false);

							int levelReq = equip_.GetLevelReq(job);

							if(jobNo > 0) {
								builder.Append(" ");
							}

							// 制限有り
							if(levelReq > 0) {
								int level = (myPlayer != null ? (myPlayer.GetLevel(job)) : 0);

								// For the player's own job, the requirement shows red when the
								// player's level is below it and green otherwise. With a
								// requirement of 10 and level 8 it is red. With no player, the
								// level counts as 0.
								if (isJobPlayer) {
									// できない
									if (level < levelReq) {
										builder.Append("<color=red>");
									// できる
									} else {
										builder.Append("<color=green>");
									}
								}

								builder.Append(TextMng.GetTextObj("MES_Job_" + job + "_S").GetDispText(0));
								builder.Append(levelReq);

								if (isJobPlayer) {
									builder.Append("</color>");
								}

							// 制限なし
							} else {
								// When a job has no requirement, the player's own job is still
								// wrapped in red. It shows the job name followed by the
								// no-requirement text, not a number.
								if (isJobPlayer) {
									builder.Append("<color=red>");
								}

								builder.Append(TextMng.GetTextObj("MES_Job_" + job + "_S").GetDispText(0));
								builder.Append(TextMng.GetTextObj("MES_Shop_Item_EquipLevel_None").GetDispText(0));

								if (isJobPlayer) {
									builder.Append("</color>");
								}
							}

							jobNo++;
						}

						builder.Append( "</size>" );

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.85f);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * -0.4f,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -8.6f)
								),
								true
							);
						}
					}

					// Line_26
					{
						builder.Length = 0;
						builder.Append(TextMng.GetTextObj("MES_Prop_BattlePower").GetDispText(0));

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.45f);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * -0.45f,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -7.4f)
								),
								true
							);
						}
					}

					// Line_23
					{
						builder.Length = 0;
						builder.Append("<size=70>");
						builder.Append(TextMng.GetTextObj("MES_Prop_EnhanceLevel").GetDispText(0));
						// The "<size=25> </size>" pieces insert narrow spaces. The line reads like
						// "label: 3 / 10" with the current and maximum level.
						builder.Append(":<size=25> </size>");
						builder.Append(equip_.Level);
						builder.Append("<size=25> </size>/<size=25> </size>");
						builder.Append(equip_.MaxLevel);
						builder.Append("</size>");

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.45f);
							size		= textFont.GetStringDrawSize(drawText);
							// Right-aligned to the canvas centre: the x is 0 minus the final
							// width, so this is measured after the reduction.
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * 0.0f - size.x,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -6.35f)
								),
								true
							);
						}
					}


					// Line_24
					{
						builder.Length = 0;
						builder.Append("<size=60>");
						builder.Append(TextMng.GetTextObj("MES_Prop_BattlePower_Current").GetDispText(0));
						builder.Append("</size>");

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							// The current and growth labels share a row at −5.63125 pitches. They
							// are drawn at −40% and −17.5% of the width, each limited to 17.5% of
							// the canvas.
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.175f);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * -0.4f,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -5.63125f)
								),
								true
							);
						}
					}

					// Line_25
					{
						builder.Length = 0;
						builder.Append("<size=60>");
						builder.Append(TextMng.GetTextObj("MES_Prop_BattlePower_Growth").GetDispText(0));
						builder.Append("</size>");

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.175f);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * -0.175f,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -5.63125f)
								),
								true
							);
						}
					}

					// Line_4
					{
						builder.Length = 0;
						builder.Append("<size=80>");
						builder.Append(TextMng.GetTextObj("MES_Prop_HP").GetDispText(0));
						builder.Append(":<size=25> </size>");
						builder.Append(equip_.HP);
						builder.Append("</size>");

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.175f);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * -0.4f,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -4.8f)
								),
								true
							);
						}
					}

					// Line_5
					{
						builder.Length = 0;
						builder.Append("<size=80>");
						builder.Append(TextMng.GetTextObj("MES_Prop_Attack_S").GetDispText(0));
						builder.Append(":<size=25> </size>");
						builder.Append(equip_.Attack);
						builder.Append("</size>");

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.175f);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * -0.4f,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -4f)
								),
								true
							);
						}
					}

					// Line_6
					{
						builder.Length = 0;
						builder.Append("<size=80>");
						builder.Append(TextMng.GetTextObj("MES_Prop_Defense_S").GetDispText(0));
						builder.Append(":<size=25> </size>");
						builder.Append(equip_.Defense);
						builder.Append("</size>");

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.175f);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * -0.4f,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -3.2f)
								),
								true
							);
						}
					}

					// Line_7
					{
						builder.Length = 0;
						builder.Append("<size=80>");
						builder.Append(TextMng.GetTextObj("MES_Prop_Magic_S").GetDispText(0));
						builder.Append(":<size=25> </size>");
						builder.Append(equip_.Magic);
						builder.Append("</size>");

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.175f);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * -0.4f,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -2.4f)
								),
								true
							);
						}
					}

					// Line_8
					{
						builder.Length = 0;
						builder.Append("<size=80>");
						builder.Append(TextMng.GetTextObj("MES_Prop_Agility_S").GetDispText(0));
						builder.Append(":<size=25> </size>");
						builder.Append(equip_.Speed);
						builder.Append("</size>");

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.175f);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * -0.4f,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -1.6f)
								),
								true
							);
						}
					}

					// Line_9
					{
						builder.Length = 0;
						builder.Append("<size=70>(");
						// A plus sign is added for zero or positive increments. Negative numbers
						// keep their own minus sign, so 5 shows "(+5)", 0 shows "(+0)" and −3
						// shows "(−3)".
						if(equip_.HPIncrement >= 0)			{ builder.Append("+"); }
						builder.Append(equip_.HPIncrement);
						builder.Append(")</size>");

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.175f);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * -0.175f,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -4.8f)
								),
								true
							);
						}
					}

					// Line_10
					{
						builder.Length = 0;
						builder.Append("<size=70>(");
						if(equip_.AttackIncrement >= 0)		{ builder.Append("+"); }
						builder.Append(equip_.AttackIncrement);
						builder.Append(")</size>");

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.175f);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * -0.175f,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -4f)
								),
								true
							);
						}
					}

					// Line_11
					{
						builder.Length = 0;
						builder.Append("<size=70>(");
						if(equip_.DefenseIncrement >= 0)	{ builder.Append("+"); }
						builder.Append(equip_.DefenseIncrement);
						builder.Append(")</size>");

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.175f);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * -0.175f,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -3.2f)
								),
								true
							);
						}
					}

					// Line_12
					{
						builder.Length = 0;
						builder.Append("<size=70>(");
						if(equip_.MagicIncrement >= 0)		{ builder.Append("+"); }
						builder.Append(equip_.MagicIncrement);
						builder.Append(")</size>");

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.175f);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * -0.175f,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -2.4f)
								),
								true
							);
						}
					}

					// Line_13
					{
						builder.Length = 0;
						builder.Append("<size=70>(");
						if(equip_.SpeedIncrement >= 0)		{ builder.Append("+"); }
						builder.Append(equip_.SpeedIncrement);
						builder.Append(")</size>");

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.175f);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * -0.175f,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -1.6f)
								),
								true
							);
						}
					}

					// Line_15
					{
						builder.Length = 0;
						builder.Append(TextMng.GetTextObj("MES_Prop_Skill").GetDispText(0));
						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.37f);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * 0.08f,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -7.4f)
								),
								true
							);
						}
					}

					//  スキル
					for(int i=0;i<equip_.Skills.Count;i++) {
						// Empty skill slots are skipped, but they still use up their row index, so
						// the following skills keep their fixed vertical positions.
						string skillID = equip_.Skills[i];
						if(!string.IsNullOrEmpty(skillID)) {
							builder.Length = 0;
							builder.Append("<size=80>");
							builder.Append(SkillData.GetDispName(skillID));
							builder.Append("</size>");

							if (builder.Length > 0) {
								string drawText = builder.ToString();
								// Each skill row is 0.71875 pitches (28.75 units) below the
								// previous one. With a canvas height of 768, skill 0 sits at 384 −
								// 254 = 130 and skill 1 at 158.75.
								Vector2 drawPos = new Vector2(
														canvasSize.x * 0.13f,
														(canvasSize.y * 0.5f) + (g_msgPitch.y * (-6.35f + 0.71875f * i))
													);

								size		= textFont.GetStringDrawSize(drawText);
								drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.32f);

								textFont.DrawString(
									drawText,
									drawPos,
									true
								);

								AtariInfo info;
								
								// Each drawn skill name becomes a touch rectangle whose key is the
								// skill ID itself.
								info		= new AtariInfo();
								info.pos.x	= baseDispPos_.x + (drawPos.x + size.x * 0.5f) * unitSize;
								info.pos.y	= baseDispPos_.y - (drawPos.y + size.y * 0.5f) * unitSize;
								info.size	= size * unitSize;
								info.itemID	= skillID;
								
								atariInfoes_.Add(info);
							}
						}
					}

					// Line_16
					{
						builder.Length = 0;
						builder.Append(TextMng.GetTextObj("MES_Prop_Resist").GetDispText(0));
						if (builder.Length > 0) {
							string drawText = builder.ToString();
							Vector2 drawPos = new Vector2(
													canvasSize.x * 0.08f,
													(canvasSize.y * 0.5f) + (g_msgPitch.y * -2.75f)
												);

							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.37f);

							textFont.DrawString(
								drawText,
								drawPos,
								true
							);

							// The resistance icons are anchored one pitch below the label.
							// SetupResistanceIconDisp lines them up to the right from this x.
							resistIconHeadPos_.x		= baseDispPos_.x + drawPos.x * unitSize;
							resistIconHeadPos_.y		= baseDispPos_.y + -(drawPos.y + g_msgPitch.y * 1.0f) * unitSize;
							resistIconHeadPos_.z		= 0.0f;

							// The icon row may use 37% of the canvas width in world units.
							// SetupResistanceIconDisp shrinks the icons when they would be wider
							// than this.
							resistIconRegionSize_.x		= canvasSize.x * 0.37f * unitSize;
							resistIconRegionSize_.y		= g_msgPitch.y * 1.0f * unitSize;
						}
					}
				// 消費品
				} else if(ConsumableItemData.IsValidID(equip_.EquipmentID)) {
					// Line_14
					{
						builder.Length = 0;
						builder.Append(TextMng.GetTextObj("MES_Shop_Item_Effect").GetDispText(0));

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.9f);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * -0.45f,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -9.5f)
								),
								true
						);
						}
					}

					// Line_15
					{
						builder.Length = 0;
						builder.Append( "<size=80>" );
						// The consumable's description comes from a text key built from its item
						// ID.
						builder.Append(TextMng.GetTextObj("MES_Manual_" + equip_.EquipmentID).GetDispText(0));
						builder.Append( "</size>" );

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.85f);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * -0.4f,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -8.2f)
								),
								true
							);
						}
					}
				// 素材
				} else if(IngredientItemData.IsValidID(equip_.EquipmentID)) {
					// Line_14
					{
						builder.Length = 0;
						builder.Append(TextMng.GetTextObj("MES_Prop_Drop_ReverseLookup").GetDispText(0));

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.9f);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * -0.45f,
									(canvasSize.y * 0.5f) + (g_msgPitch.y * -9.5f)
								),
								true
							);
						}
					}

					// Line_15 ～
					List<DropInfo> infoList = new List<DropInfo>();
					{
						// 関連するモンスター
						IList<MonsterData> monsters = DataLoader.GetDataAll<MonsterData>();

						// Every monster is checked. It is kept if any of its four drop slots
						// equals this ingredient's ID.
						foreach(MonsterData mon in monsters) {
							bool isRegularCommonDrop	= mon.RegularCommonDrop == equip_.EquipmentID;
							bool isRegularRareDrop		= mon.RegularRareDrop == equip_.EquipmentID;
							bool isOverkillCommonDrop	= mon.OverkillCommonDrop == equip_.EquipmentID;
							bool isOverkillRareDrop		= mon.OverkillRareDrop == equip_.EquipmentID;

							if (
								!isRegularCommonDrop &&
								!isRegularRareDrop &&
								!isOverkillCommonDrop &&
								!isOverkillRareDrop
							) {
								continue;
							}

							// The display name is looked up from "MES_" plus the monster ID, and
							// that name is what the duplicate check compares.
							string enemyID = mon.ID;
							string enemyName = TextMng.GetTextObj("MES_" + enemyID).GetDispText(0);
			
							// 同じ敵で似た名のものが存在するので省略
							bool hitFlag = false;
							// Duplicates are dropped before sorting, so the first monster found
							// with a given name is the one kept. Its drop type is the one shown.
							for(int j=0;j<infoList.Count;j++) {
								DropInfo rhs = infoList[j];
								if(rhs.enemyName == enemyName) {
									hitFlag = true;
									break;
								}
							}

							if (
								hitFlag
							) {
								continue;
							}

							// When a monster drops the item in several slots, only one is kept, in
							// this priority: regular common (0), overkill common (2), regular rare
							// (1), overkill rare (3).
							int dropTypeIndex = 0;
							if (isRegularCommonDrop)		{ }
							else if (isOverkillCommonDrop)	{ dropTypeIndex = 2; }
							else if (isRegularRareDrop)		{ dropTypeIndex = 1; }
							else if (isOverkillRareDrop)	{ dropTypeIndex = 3; }


							DropInfo info			= new DropInfo();
							info.dropTypeIndex		= dropTypeIndex;
							info.enemyID			= enemyID;
							info.enemyName			= enemyName;
							infoList.Add(info);
						}

						// ソート
						infoList.Sort(
							delegate(DropInfo info1, DropInfo info2) {
								// Sorted by drop type index first, so the order is regular common,
								// regular rare, overkill common, overkill rare. Ties are sorted by
								// monster ID, ignoring case.
								if(info1.dropTypeIndex != info2.dropTypeIndex) {
									return info1.dropTypeIndex - info2.dropTypeIndex;
								} else {
									return string.Compare(info1.enemyID, info2.enemyID, System.StringComparison.OrdinalIgnoreCase);
								}
							}
						);

						// インデックス
						int infoIndex = 0;
						// Rows start at −8.2 pitches from the bottom and move down 0.8 pitches
						// each. The third row sits at 40 * (−8.2 + 1.6) = −264 from the bottom.
						foreach(DropInfo info in infoList) {
							builder.Length = 0;
							builder.Append( "<size=80>" );
							builder.Append(info.enemyName);
							switch(info.dropTypeIndex) {
							case 1:		// レギュラー＆レア
								builder.Append( "<size=75> </size>" );
								builder.Append( "<size=90>(" );
								builder.Append(TextMng.GetTextObj("MES_Drop_RegularRare").GetDispText(0));
								builder.Append( ")</size>" );
								break;
							case 2:		// オーバーキル＆ノーマル
								builder.Append( "<size=75> </size>" );
								builder.Append( "<size=90>(" );
								builder.Append(TextMng.GetTextObj("MES_Drop_OverkillCommon").GetDispText(0));
								builder.Append( ")</size>" );
								break;
							case 3:		// オーバーキル＆レア
								builder.Append( "<size=75> </size>" );
								builder.Append( "<size=90>(" );
								builder.Append(TextMng.GetTextObj("MES_Drop_OverkillRare").GetDispText(0));
								builder.Append( ")</size>" );
								break;
							}
							builder.Append( "</size>" );

							if (builder.Length > 0) {
								string drawText = builder.ToString();
					
								size		= textFont.GetStringDrawSize(drawText);
								drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.85f);
								textFont.DrawString(
									drawText,
									new Vector2(
										canvasSize.x * -0.4f,
										(canvasSize.y * 0.5f) + (g_msgPitch.y * (-8.2f + 0.8f * infoIndex))
									),
									true
							);
							}

							infoIndex++;
						}

						// ドロップするモンスター無し
						if(infoIndex <= 0) {
							// Drawn in the first row's slot when no monster drops this ingredient.
							builder.Length = 0;
							builder.Append( "<size=80>" );
							builder.Append(TextMng.GetTextObj("MES_Shop_Item_NoEnemyDrop").GetDispText(0));
							builder.Append( "</size>" );

							if (builder.Length > 0) {
								string drawText = builder.ToString();
					
								size		= textFont.GetStringDrawSize(drawText);
								drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.9f);
								textFont.DrawString(
									drawText,
									new Vector2(
										canvasSize.x * -0.4f,
										(canvasSize.y * 0.5f) + (g_msgPitch.y * -8.2f)
									),
									true
								);
							}
						}
					}
				}

				// バザー
				if (mode_ == Mode.Bazaar) {
					// Line_2
					{
						builder.Length = 0;
						builder.Append("<size=60>");
						// The bazaar lines are right-aligned to 45% of the width. They are
						// measured again after reduction so that x = 0.45 * width − final width.
						builder.Append(TimelineDataHelper.GetOfferDurationString(equip_.OfferedDate));
						builder.Append("</size>");

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.9f);
							size		= textFont.GetStringDrawSize(drawText);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * 0.45f - size.x,
									(canvasSize.y * -0.5f) + (g_msgPitch.y * 5.5f) + halfBlankPitch
								),
								true
							);
						}
					}

					// Line_3
					{
						builder.Length	= 0;

						// 無効な装備品ＩＤの時は個数も表示する
						if(!equip_.IsValidID()) {
							// Quantity is shown only for items without a valid equipment ID.
							// Equipment lists its price alone.
							builder.Append("<size=80>");
							{
								// Slot 0 of the parser is filled just before parsing the quantity
								// template. The price line below overwrites the same slot.
								parser_.SetPresetText(0, equip_.Quantity.ToString());
								builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Quantity").GetDispText(0)));
							}
							builder.Append("</size>");
							builder.Append(" ");
						}

						builder.Append("<size=80>");
						{
							// The price shown is the value GetFeeAddedPrice returns for the
							// listing's price and fee.
							parser_.SetPresetText(0, BazaarData.Bazaar.GetFeeAddedPrice(equip_.Price, equip_.Fee).ToString());
							builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Price").GetDispText(0)));
						}
						builder.Append("</size>");

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.9f);
							size		= textFont.GetStringDrawSize(drawText);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * 0.45f - size.x,
									(canvasSize.y * -0.5f) + (g_msgPitch.y * 6.2f) + halfBlankPitch
								),
								true
							);
						}
					}

					// Line_4
					if (concernedPlayer != null) {
						// The seller line depends on the lookup at the top of this method. An
						// unknown seller means no line, and a redraw once the seller is found,
						// because the player is part of the cache key.
						builder.Length = 0;
						builder.Append("<size=60>");
						builder.Append(TextMng.GetTextObj("MES_Shop_Item_Seller").GetDispText(0));
						builder.Append(": ");
						builder.Append(concernedPlayer.Name);
						builder.Append("</size>");

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.9f);
							size		= textFont.GetStringDrawSize(drawText);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * 0.45f - size.x,
									(canvasSize.y * -0.5f) + (g_msgPitch.y * 6.9f) + halfBlankPitch
								),
								true
							);
						}
					}

					// Line_5
					if (!string.IsNullOrEmpty(equip_.Comment)) {
						builder.Length = 0;
						builder.Append("<size=60>");
						builder.Append(equip_.Comment);
						builder.Append("</size>");

						if (builder.Length > 0) {
							string drawText = builder.ToString();
				
							size		= textFont.GetStringDrawSize(drawText);
							drawText	= TimelineDataHelper.GetSizeReducedString(drawText, size.x, canvasSize.x * 0.9f);
							size		= textFont.GetStringDrawSize(drawText);
							textFont.DrawString(
								drawText,
								new Vector2(
									canvasSize.x * 0.45f - size.x,
									(canvasSize.y * -0.5f) + (g_msgPitch.y * 7.5f) + halfBlankPitch
								),
								true
							);
						}
					}
				}
			}
			
			// The inputs of this rebuild are stored so the next frames skip the redraw until
			// something changes.
			msgMode_						= mode_;
			msgEquip_						= equip_;
			msgConcernedPlayer_				= concernedPlayer;
			msgCanvasSize_					= canvasSize;

			isMsgRefresh_					= false;
			// Tells the icon setups, later in this same Update, to append their touch rectangles
			// to the list that was just cleared.
			isIconAtariRefresh_				= true;
		}

		// 基本表示反映
		{
			// The position and scale are applied every frame, even when the text was not redrawn.
			// This keeps the canvas aligned when only the layout moved.
			msg.SetEnable(true);
			msg.SetDisp	(isDisp_);
			msg.SetPos	(dispPos);
			msg.SetScale(dispScale);
		}
	}

	// アイコンセットアップ
	private void SetupIconDisp()
	{
		if (icon_ != null) {
			// The icon's offsets are both taken as fractions of the display height, at one tenth
			// of the z range.
			Vector3 iconPos = new Vector3(
				baseDispPos_.x + baseDispSize_.y * ITEM_ICON_DISP_OFS_RATIO_X,
				baseDispPos_.y + baseDispSize_.y * ITEM_ICON_DISP_OFS_RATIO_Y,
				baseDispPos_.z + dispRangeZ_ * 0.1f
			);
			
			Vector2 iconRegionSize = new Vector2(
				baseDispSize_.y * ITEM_ICON_DISP_SIZE_RATIO_X,
				baseDispSize_.y * ITEM_ICON_DISP_SIZE_RATIO_Y
			);

			icon_.SetDisp(isDisp_);

			// Concealment overrides the item: "nores" is shown instead of the real ID. With no
			// item, the ID is empty. The equipment data is passed in either case.
			icon_.SetItemID(
				IsIconConceal() ?	"nores" :
				equip_ != null ?	equip_.EquipmentID :
									string.Empty
			);

			icon_.SetEquipmentData(equip_);
			icon_.SetEquipmentDetail(true);

			icon_.SetPlayerData(null);

			icon_.SetPos(iconPos);
			icon_.SetSize(iconRegionSize);
			
			// The icon is updated every frame after its properties are set, so changes in this
			// frame take effect right away.
			icon_.Update();
		}
	}

	// 要素アイコンセットアップ
	private void SetupEssenceIconDisp()
	{
		if(essenceIcon_ != null) {
			// Shown only when the panel is visible and the item has a valid equipment ID.
			// Position, scale and frame are set only in that case.
			bool isValid = isDisp_ && IsEssenceIconValid();

			// The x uses the anchor from the text rebuild plus 16 world units. If no rebuild has
			// placed the anchor, it keeps its last or initial value.
			Vector3 pos = new Vector3(
				essenceIconHeadPos_.x + MSG_DISP_PADD,
				essenceIconHeadPos_.y,
				baseDispPos_.z + dispRangeZ_ * 0.2f
			);

			essenceIcon_.SetDisp(isValid);
			
			if(isValid) {
				essenceIcon_.SetPos(pos);
				essenceIcon_.SetScale(new Vector2(ESSENCE_ICON_DISP_SIZE_X / ESSENCE_ICON_RES_SIZE_X, ESSENCE_ICON_DISP_SIZE_Y / ESSENCE_ICON_RES_SIZE_Y));
				// The animation is chosen by name from the essence, for example "Essence_" plus
				// the enum name, from the shared status icon sheet.
				essenceIcon_.SetAnimNo("Essence_" + GetEssence());
			}

			essenceIcon_.Update();
			
			// アイコンのあたり情報を作成
			if(isIconAtariRefresh_ && IsEssenceIconValid()) {
				// The icon's touch rectangle is centred on the sprite position with the full 32 ×
				// 32 display size. Its key matches the one used for the essence text.
				AtariInfo info;
				
				info		= new AtariInfo();
				info.pos.x	= pos.x;
				info.pos.y	= pos.y;
				info.size.x	= ESSENCE_ICON_DISP_SIZE_X;
				info.size.y	= ESSENCE_ICON_DISP_SIZE_Y;
				info.itemID	= "Status_Essence_" + GetEssence();
				
				atariInfoes_.Add(info);
			}
		}
	}

		// 要素アイコン有効判定
		private bool IsEssenceIconValid()
		{
			// Valid only for a real piece of equipment. Consumables, ingredients and null all
			// return false.
			return
				equip_ != null &&
				equip_.IsValidID();
		}

		// 要素取得
		private Essence GetEssence()
		{
			// Returns Essence.None when there is no valid equipment, so callers never read Essence
			// from a non-equipment item.
			if (equip_ != null && equip_.IsValidID()) {
				return equip_.Essence;
			}

			return Essence.None;
		}
	
	// 耐性アイコンセットアップ
	private void SetupResistanceIconDisp()
	{
		if(resistIcons_ != null) {
			// The count is 0 unless the item is valid equipment, so in that case no resistance
			// icon is shown or hit-tested.
			int resistanceNum = GetResistanceNum();
			
			float unitSize = 1.0f;
			
			// 文字数が多い時は縮める
			if(
				resistanceNum > 0 &&
				resistIconRegionSize_.x > 0.0f &&
				RESIST_ICON_DISP_SIZE_X * resistanceNum > resistIconRegionSize_.x
			) {
				// The icons shrink to fit the row. With 4 resistances and a region width of 100, 4
				// × 32 = 128 > 100, so unitSize = 100 / 128 = 0.78125 and each icon is 25 wide.
				unitSize = resistIconRegionSize_.x / (RESIST_ICON_DISP_SIZE_X * resistanceNum);
			}

			// Only four sprites exist. Any resistances beyond index 3 get no icon or touch
			// rectangle.
			for(int i=0;i<4;i++) {
				if(resistIcons_[i] != null) {
					bool isValid = isDisp_ && IsResistanceIconValid(i);

					// Icon i is centred (0.5 + i) icon widths right of the anchor and half an icon
					// height below it. At unitSize 1, icon 2 sits 80 units to the right.
					Vector3 pos = new Vector3(
						resistIconHeadPos_.x + RESIST_ICON_DISP_SIZE_X * (0.5f + 1.0f * i) * unitSize,
						resistIconHeadPos_.y + (-RESIST_ICON_DISP_SIZE_Y * 0.5f) * unitSize,
						baseDispPos_.z + dispRangeZ_ * 0.2f
					);

					resistIcons_[i].SetDisp(isValid);
					
					if(isValid) {
						resistIcons_[i].SetPos(pos);
						// The base 0.5 scale is multiplied by the fit factor, so shrunken icons
						// keep the same spacing as their positions.
						resistIcons_[i].SetScale(new Vector2(RESIST_ICON_DISP_SIZE_X / RESIST_ICON_RES_SIZE_X * unitSize, RESIST_ICON_DISP_SIZE_Y / RESIST_ICON_RES_SIZE_Y * unitSize));
						resistIcons_[i].SetAnimNo("ResistUp_" + GetResistanceElement(i));
					}

					resistIcons_[i].Update();
					
					// アイコンのあたり情報を作成
					if(isIconAtariRefresh_ && IsResistanceIconValid(i)) {
						// The touch rectangle uses the shrunken size, so it matches the icon drawn
						// on screen.
						AtariInfo info;
						
						info		= new AtariInfo();
						info.pos.x	= pos.x;
						info.pos.y	= pos.y;
						info.size.x	= RESIST_ICON_DISP_SIZE_X * unitSize;
						info.size.y	= RESIST_ICON_DISP_SIZE_Y * unitSize;
						info.itemID	= "Status_ResistUp_" + GetResistanceElement(i);
						
						atariInfoes_.Add(info);
					}
				}
			}
		}
	}

		// 抵抗アイコン有効判定
		private bool IsResistanceIconValid(int index)
		{
			// Negative indexes and indexes at or past the item's resistance count return false.
			return
				(index >= 0) &&
				(index < GetResistanceNum());
		}

		// 抵抗取得
		private SkillElement GetResistanceElement(int index)
		{
			// Returns SkillElement.None for indexes out of range or items that are not valid
			// equipment. The animation and key names are still built from this value.
			if (
				equip_ != null &&
				equip_.IsValidID() &&
				index >= 0 &&
				index < equip_.Resistances.Count
			) {
				return equip_.Resistances[index];
			}

			return SkillElement.None;
		}

		// 抵抗個数取得
		private int GetResistanceNum()
		{
			// Counts resistances only for valid equipment. Other items report zero.
			if (equip_ != null && equip_.IsValidID()) {
				return equip_.Resistances.Count;
			}

			return 0;
		}

	// 字修飾解釈追加生成
	private void CreateTagParser()
	{
		// Created last in Init and destroyed first in Term.
		parser_		= new TextTagParser();
		solritor.Debug.Assert(parser_ != null);
	}
	
	// 字修飾解釈追加破棄
	private void DestroyTagParser()
	{
		// PreDestroy is called before the reference is dropped. Calling this twice is harmless
		// because the null check skips the second call.
		if(parser_ != null) {
			parser_.PreDestroy();
			parser_		= null;
		}
	}

	/*
		メンバ変数
	*/
	// 履歴表示文字列解釈追加
	private TextTagParser			parser_;

	//----------------------------------------------------------------

	// モード
	private Mode					mode_;
	// 装備情報
	private EquipmentData			equip_;

	// アイコン秘匿
	private bool					isIconConceal_;

	//----------------------------------------------------------------

	// メッセージモード
	private Mode					msgMode_;

	// メッセージ装備情報
	private EquipmentData			msgEquip_;
	
	// メッセージ関連プレイヤ情報
	private PlayerData	msgConcernedPlayer_;

	// メッセージキャンバスサイズ
	private Vector2					msgCanvasSize_;

	// 変更化ウインドウ名
	private string					winModifiedName_;

	// 変更化メッセージ名
	private string					msgModifiedName_;

	// メッセージ更新フラグ
	private bool					isMsgRefresh_;

	// アイコンあたり更新フラグ
	private bool					isIconAtariRefresh_;

	// マニュアルＩＤ
	private string					manualItemID_;

	// マニュアル位置
	private Vector3					manualPos_;

	//----------------------------------------------------------------

	// ウインドウコントローラ
	private UIWindowCtrl			winCtrl_;

	// ロード済み背景タイプ
	private BaseBgType				loadedBaseBgType_;

	// メッセージコントローラ
	private UIMessageCtrl			msgCtrl_;

	//----------------------------------------------------------------

	// アイコン
	private ShopStockItemIcon			icon_;

	// 要素アイコン
	private solritor.Sprite				essenceIcon_;

	// 要素アイコン先頭位置
	private Vector3					essenceIconHeadPos_;
	
	// 要素アイコン領域サイズ
	private Vector2					essenceIconRegionSize_;

	// 耐性アイコン
	private solritor.Sprite[]			resistIcons_;

	// 耐性アイコン先頭位置
	private Vector3					resistIconHeadPos_;

	// 耐性アイコン領域サイズ
	private Vector2					resistIconRegionSize_;

	//----------------------------------------------------------------

	// 基本表示位置
	private Vector3					baseDispPos_;
	
	// 基本表示サイズ
	private Vector2					baseDispSize_;

	// 表示範囲Ｚ
	private float					dispRangeZ_;

	// あたり情報
	private List<AtariInfo>			atariInfoes_;
}

}
