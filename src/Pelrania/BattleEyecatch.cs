/*
 * Builds an eyecatch panel: a scrolling peephole image, the player's avatar, four text messages
 * and an empty button laid over the peephole, all placed according to the chosen Mode. The
 * constructor creates the peephole, the avatar, the message and button controls and the tag
 * parser, hides everything, then runs one layout pass. Each Update reruns that pass. It advances
 * the peephole scroll by elapsed time, picks the avatar animation, and rebuilds message text from
 * DungeonMng state. Party and message positions are derived from the peephole position. PreDestroy
 * releases the pieces in reverse order of creation.
 */
using System;
using System.Text;
using UnityEngine;
using solritor;

namespace Pelrania
{
public class BattleEyecatch : BattlePartsBase
{
	/// <summary>
	/// Battle z values sit 0.25 lower than the town and world map values, and within each mode the
	/// message z is lowest, then the party, then the peephole.
	/// </summary>
	private const float PEEPHOLE_POS_Z_BATTLE = -16.50f;
	private const float PEEPHOLE_POS_Z_TOWN = -16.25f;
	private const float PEEPHOLE_POS_Z_WORLDMAP = -16.25f;
	private const float PARTY_POS_Z_BATTLE = -16.54f;
	private const float PARTY_POS_Z_TOWN = -16.29f;
	private const float PARTY_POS_Z_WORLDMAP = -16.29f;
	private const float MSG_POS_Z_BATTLE = -16.68f;
	private const float MSG_POS_Z_TOWN = -16.43f;
	private const float MSG_POS_Z_WORLDMAP = -16.43f;

	private const float PEEPHOLE_MARGIN_X = 16.0f;
	private const float PEEPHOLE_MARGIN_Y = 16.0f;
	private const float PEEPHOLE_SIZE_BATTLE = 256.0f;
	private const float PEEPHOLE_SIZE_TOWN = 144.0f;
	private const float PEEPHOLE_SIZE_WORLDMAP = 144.0f;
	/// <summary>
	/// Each party offset is the peephole size times -0.333 (256 → -85.248, 144 → -47.952), and each
	/// scale ratio is the peephole size over 512 (256/512 = 0.5, 144/512 = 0.28125).
	/// </summary>
	private const float PARTY_OFS_Y_BATTLE = -85.248f; 
	private const float PARTY_OFS_Y_TOWN = -47.952f;
	private const float PARTY_OFS_Y_WORLDMAP = -47.952f;
	private const float PARTY_SCALE_RATIO_BATTLE = 0.5f;
	private const float PARTY_SCALE_RATIO_TOWN = 0.281250f;
	private const float PARTY_SCALE_RATIO_WORLDMAP = 0.281250f;
	private const float MSG_DISP_SIZE_Y_BATTLE = 48.0f;
	private const float MSG_DISP_SIZE_Y_TOWN = 28.0f;
	private const float MSG_DISP_SIZE_Y_WORLDMAP = 28.0f;
	/// <summary>
	/// Message text is scaled by display height over this value, e.g. battle 48/40 = 1.2 and town
	/// 28/40 = 0.7.
	/// </summary>
	private const float MSG_RES_SIZE_Y = 40.0f;
	private const int PEEPHOLE_SCROLL_TIME = 300; // 5sec * 60frame

	/// <summary>
	/// Num is only a count; the layout switches fall through to the battle values for it, while the
	/// display checks return false.
	/// </summary>
	public enum Mode
	{
		Battle = 0,
		Town,
		WorldMap,
		Num
	};


	/// <summary>
	/// One entry per message slot; msgText and msgCanvasSize cache what was last started so an
	/// unchanged message is not restarted every pass.
	/// </summary>
	private struct MsgInfo
	{
		public bool isDisp;
		public bool isOperate;
		public UIMessageCtrl msgCtrl;
		public string msgText;
		public Vector2 msgCanvasSize;

		public MsgInfo(bool _isDisp, bool _isOperate) {
			isDisp = _isDisp;
			isOperate = _isOperate;
			msgCtrl = null;
			msgText = null;
			msgCanvasSize = Vector2.zero;
		}
	};


	/// <summary>
	/// Indices match the order of g_msgInfoList and msgInfoes_, so reordering either breaks the
	/// name lookup in Init.
	/// </summary>
	private enum MSG_ID
	{
		DUNGEON_NAME = 0,
		TIME_LEFT,
		FLOOR_INDEX,
		BATTLE_INDEX,
		NUM
	};




	private Mode mode_;
	private BattleBgType bgType_;
	private bool isCalculated_;
	private TextTagParser parser_;
	private MsgInfo[] msgInfoes_;
	private UIEmptyButtonCtrl btnCtrl_;
	private WorldMapPeephole peephole_;
	private Vector3 peepholeBasePos_;
	/// <summary>
	/// Scroll position in 60-fps frames, kept in the range 0 to PEEPHOLE_SCROLL_TIME.
	/// </summary>
	private float peepholeCount_;
	private AvatarModel model_;
	/// <summary>
	/// Last animation started on model_, compared so an animation only restarts when the choice
	/// changes.
	/// </summary>
	AvatarModel.AnimType curAnimType_;
    private static Color	g_msgColor = GameConst.HOME_MSG_COLOR;
	private static Color	g_msgEdgeColor = Color.black;

    /// <summary>
    /// The order must follow MSG_ID, because Init looks up control i by g_msgInfoList[i].
    /// </summary>
    private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[] {
			new UIMessageBuildInfo("MsgBEDun", Vector3.zero, Vector2.one, null),
			new UIMessageBuildInfo("MsgBETim", Vector3.zero, Vector2.one, null),
			new UIMessageBuildInfo("MsgBEFlo", Vector3.zero, Vector2.one, null),
			new UIMessageBuildInfo("MsgBEBat", Vector3.zero, Vector2.one, null),
    };
    private static UIEmptyButtonBuildInfo[] g_btnInfoList = new UIEmptyButtonBuildInfo[] {
		    new UIEmptyButtonBuildInfo("BtnBEPH", Vector3.zero, Vector2.zero)
    };



	public BattleEyecatch(Mode mode, BattleBgType bgType)
	{
		Init(mode, bgType);
	}

	public void PreDestroy()
	{
		Term();
	}

	public void Update()
	{
		SetupDisp();
	}

	/// <summary>
	/// SetupMessageDisp and SetupButtonDisp call SetEnable(true) on every pass, so disabling here
	/// lasts only until the next Update.
	/// </summary>
	public void SetUIEnable(bool isUIEnable)
	{
		if (msgInfoes_ != null) {
			for (int i = 0; i < (int)MSG_ID.NUM; i++) {
				if (msgInfoes_[i].msgCtrl != null) {
					msgInfoes_[i].msgCtrl.SetEnable(isUIEnable);
				}
			}
		}
		if (btnCtrl_ != null) {
			btnCtrl_.SetEnable(isUIEnable);
		}
	}

	public override void SetDisp(bool isDisp)
	{
		SetDisp(isDisp, false);
	}

	/// <summary>
	/// Forwards the flag at once; the next SetupDisp then reapplies the per-mode checks, which keep
	/// the peephole and avatar hidden in WorldMap even when isDisp is true.
	/// </summary>
	public override void SetDisp(bool isDisp, bool isImmediately)
	{
		isDisp_ = isDisp;
		if (peephole_ != null) {
			peephole_.SetDisp(isDisp_, isImmediately);
		}
		if (model_ != null) {
			model_.SetDisp(isDisp_, isImmediately);
		}
		if (msgInfoes_ != null) {
			for (int i = 0; i < (int)MSG_ID.NUM; i++) {
				if (msgInfoes_[i].msgCtrl != null) {
					msgInfoes_[i].msgCtrl.SetDisp(isDisp_, isImmediately);
				}
			}
		}
		if (btnCtrl_ != null) {
			btnCtrl_.SetDisp(isDisp_, isImmediately);
		}
	}

	public void SetCalculated(bool isCalculated)
	{
		isCalculated_ = isCalculated;
	}

	public bool IsCalculated()
	{
		return isCalculated_;
	}

	/// <summary>
	/// Only the WorldMap layout reads this position.
	/// </summary>
	public void SetPeepholeBasePos(Vector3 basePos)
	{
		peepholeBasePos_ = basePos;
	}

	public Vector3 GetPeepholeBasePos()
	{
		return peepholeBasePos_;
	}

	/// <summary>
	/// Returns the computed layout position for the current mode, which equals the base position
	/// only in WorldMap.
	/// </summary>
	public Vector3 GetPeepholePos()
	{
		Vector3 dispPos = GetPeepholeSuitableDispPos();
		return dispPos;
	}

	public Vector2 GetPeepholeSize()
	{
		Vector2 dispSize = GetPeepholeSuitableDispSize();
		return dispSize;
	}

	public void ResetButton()
	{
		if (btnCtrl_ != null) {
			btnCtrl_.Reset();
		}
	}

	public bool IsButtonOperating()
	{
		if (btnCtrl_ != null) {
			return btnCtrl_.IsOperating();
		}
		return false;
	}

	public bool IsButtonDecide()
	{
		if (btnCtrl_ != null) {
			return btnCtrl_.IsDecide();
		}
		return false;
	}

	/// <summary>
	/// The message and button lists are registered with UIMng before their controls are fetched by
	/// name. A control not found leaves a null entry that every later step skips.
	/// </summary>
	private void Init(Mode mode, BattleBgType bgType)
	{
		mode_ = mode;
		bgType_ = bgType;
		isCalculated_ = false;
		CreatePeephole();
		CreateParty();
		UIMng.GetInstance().AddMessageList(g_msgInfoList);
		msgInfoes_ = new MsgInfo[(int)MSG_ID.NUM];
		for (int i = 0; i < (int)MSG_ID.NUM; i++) {
			msgInfoes_[i] = new MsgInfo(true, true);
			UIMessageCtrl msgCtrl = (UIMessageCtrl)(UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_));
			msgInfoes_[i].msgCtrl = msgCtrl;
			if (msgCtrl != null) {
				msgCtrl.SetColor( g_msgColor );
				msgCtrl.SetEdgeColor( g_msgEdgeColor );
				msgCtrl.SetEdge( true );
			}
		}
		UIMng.GetInstance().AddEmptyButtonList(g_btnInfoList);
		btnCtrl_ = (UIEmptyButtonCtrl)(UIMng.GetInstance().SearchControlByName(g_btnInfoList[0].name_));
		CreateTagParser();
		// Hidden and non-operable first, then laid out immediately, so controls start positioned
		// but invisible.
		SetDisp(false);		// entry disp
		SetOperate(false);

		SetupDisp();
	}

	/// <summary>
	/// Reverses Init. Nulling msgInfoes_ and btnCtrl_ makes later layout passes skip those parts.
	/// </summary>
	private void Term()
	{
		DestroyTagParser();
		btnCtrl_ = null;
		UIMng.GetInstance().DeleteEmptyButtonList(g_btnInfoList);
		msgInfoes_ = null;
		UIMng.GetInstance().DeleteMessageList(g_msgInfoList);
		DestroyParty();
		DestroyPeephole();
	}

	private void SetupDisp()
	{
		// Party and message positions are derived from the peephole layout, but each getter
		// recomputes it, so this order is not required for correctness.
		SetupPeepholeDisp();
		SetupPartyDisp();
		SetupMessageDisp();
		SetupButtonDisp();
	}

	private void CreatePeephole()
	{
		// A repeated call releases the previous peephole through PreDestroy before replacing it.
		DestroyPeephole();
		peephole_ = new WorldMapPeephole(bgType_);
		solritor.Debug.Assert(peephole_ != null);
		peephole_.SetUVViewPort(new Vector2(0.25f, 1.0f));
		peepholeBasePos_ = Vector3.zero;
		peepholeCount_ = 0.0f;
	}

	private void DestroyPeephole()
	{
		if (peephole_ != null) {
			peephole_.PreDestroy();
			peephole_ = null;
		}
	}

	private void SetupPeepholeDisp()
	{
		if (peephole_ != null) {
			// Shown only when the panel is displayed and the mode is Battle or Town.
			bool isDisp = (isDisp_ && IsPeepholeDisp());
			if (isDisp) {
				Vector3 dispPos = GetPeepholeSuitableDispPos();
				Vector2 dispSize = GetPeepholeSuitableDispSize();

				// Scrolling runs only while the dungeon is unfinished and either in Battle mode or
				// during an auto-pilot battle; otherwise the offset stays where it stopped.
				if (!DungeonMng.GetInstance().IsFinish()) {
					if ((mode_ == Mode.Battle) || 
						DungeonMng.GetInstance().IsCurrentBattleWithinAutoPilot()) {
						// Converts seconds to 60-fps frames: a 1/30 s frame adds 2. The wrap keeps
						// the remainder, e.g. 299 + 2 = 301 becomes 1.
						peepholeCount_ += (60.0f * Time.deltaTime);
						if (peepholeCount_ >= PEEPHOLE_SCROLL_TIME) {	// frame : loop
							peepholeCount_ -= (float)PEEPHOLE_SCROLL_TIME;
						}
					}
				}
				// Example: count 150 gives ratio 0.5 and a UV x offset of -0.5.
				float UVofsRatio = peepholeCount_ / (float)PEEPHOLE_SCROLL_TIME;
				peephole_.SetPos(dispPos);
				peephole_.SetScale(new Vector3(dispSize.x * 0.5f, dispSize.y * 0.5f, 1.0f));
				peephole_.SetUVOffset(new Vector2(-1.0f * UVofsRatio, 0.0f));
			}
			// SetDisp and Update run even when hidden, so hiding takes effect on this pass.
			peephole_.SetDisp(isDisp);
			peephole_.Update();
		}
	}

	private void CreateParty()
	{
		DestroyParty();
		// Without a current player, model_ stays null and every party step is skipped.
		PlayerData playerData = PlayerMng.GetInstance().MyPlayer;
		if (playerData != null) {
			curAnimType_ = AvatarModel.AnimType.Run;
			model_ = new AvatarModel(playerData);
			solritor.Debug.Assert(model_ != null);
			model_.SetFaceData(playerData.FaceData);
			model_.StartAnim(curAnimType_);
		}
	}

	private void DestroyParty()
	{
		if (model_ != null) {
			model_.PreDestroy();
			model_ = null;
		}
	}

	private void SetupPartyDisp()
	{
		if (model_ != null) {
			bool isDisp = (isDisp_ && IsPartyDisp());
			if (isDisp) {
				Vector3 dispPos = GetPartySuitableDispPos();
				Vector3 dispScale = GetPartySuitableDispScale();
				model_.SetPos(dispPos);
				model_.SetDir(new Vector3(-1.0f, 0.0f, 0.0f));
				model_.SetScale(dispScale);

				AvatarModel.AnimType animType;
				// Finished dungeon: Wait on a win, Down on a loss. Otherwise Run in Battle mode or
				// an auto-pilot battle, and BattleWait for anything else.
				if (DungeonMng.GetInstance().IsFinish()) {
					if (DungeonMng.GetInstance().IsWin()) {
						animType = AvatarModel.AnimType.Wait;
					}
					else {
						animType = AvatarModel.AnimType.Down;
					}
				}
				else {
					if (mode_ == Mode.Battle) {
						animType = AvatarModel.AnimType.Run;
					}
					else if (DungeonMng.GetInstance().IsCurrentBattleWithinAutoPilot()) {
						animType = AvatarModel.AnimType.Run;
					}
					else {
						animType = AvatarModel.AnimType.BattleWait;
					}
				}
				// Starting only on change keeps the running animation from being restarted on
				// every pass.
				if (animType != curAnimType_) {
					model_.StartAnim(animType);
					curAnimType_ = animType;
				}
			}
			model_.SetDisp(isDisp);
			model_.Update();
		}
	}

	private void SetupMessageDisp()
	{
		if (msgInfoes_ == null) {
			return;
		}
		for (int i = 0; i < (int)MSG_ID.NUM; i++) {
			UIMessageCtrl msgCtrl = msgInfoes_[i].msgCtrl;
			if (msgCtrl == null) {
				continue;
			}
			Vector3 dispPos = GetMessageSuitableDispPos((MSG_ID)i);
			Vector2 dispSize = GetMessageSuitableDispSize((MSG_ID)i);

			// Battle example: ratio 48/40 = 1.2, so scale is 1.2 and the canvas height is 48/1.2 =
			// 40. The canvas height always equals MSG_RES_SIZE_Y, and its width is the navi bar
			// width divided by the ratio.
			float ratio = dispSize.y / MSG_RES_SIZE_Y;
			Vector3 msgPos = dispPos;
			Vector3 msgScale = new Vector3(ratio, ratio, 1.0f);

			bool isDisp = (isDisp_ && IsMessageDisp((MSG_ID)i));

			msgCtrl.SetEnable(true);
			msgCtrl.SetDisp(isDisp);
			msgCtrl.SetPos(msgPos);
			msgCtrl.SetScale(msgScale);
			Vector2 msgCanvasSize = dispSize / ratio;

			StringBuilder sb = new StringBuilder();

			TextObj textObj;
			string msgText = null;
			// Text is built only for displayed messages; hidden ones leave msgText null.
			if (isDisp) {
				sb.Length = 0;
				switch ((MSG_ID)i) {
				case MSG_ID.DUNGEON_NAME:
				{
					BattleDataHelper.BattleBgInfo bgInfo = BattleDataHelper.SearchBattleBgInfoByBattleBgType(bgType_);
					// The text key is formed from the dungeon ID of the background type given at
					// construction.
					textObj = TextMng.GetTextObj("MES_" + bgInfo.dungeonID );
					sb.Append(textObj.GetDispText());
				}
					break;
				case MSG_ID.TIME_LEFT:
					if (DungeonMng.GetInstance().IsFinish()) {
						if (DungeonMng.GetInstance().IsWin()) {
							textObj = TextMng.GetTextObj("MES_Battle_Eyecatch_Finish");
							sb.Append(textObj.GetDispText());
						}
						else {
							textObj = TextMng.GetTextObj("MES_Battle_Eyecatch_Finish_Fail");
							sb.Append(textObj.GetDispText());
						}
					}
					else {
						// During auto-pilot, compares local times and shows the calculating text
						// once the end time is reached; before that, preset slot 0 receives the
						// remaining time string.
						if (DungeonMng.GetInstance().IsCurrentBattleWithinAutoPilot()) {
							DateTime endDate = DungeonMng.GetInstance().GetEndDateTime();
							DateTime currentDate = DateTimeManager.GetNowDateTime().ToLocalTime();
							if (currentDate >= endDate.ToLocalTime()) {
								textObj = TextMng.GetTextObj("MES_Battle_Eyecatch_Calculating");
								sb.Append(textObj.GetDispText());
							}
							else {
								textObj = TextMng.GetTextObj("MES_Battle_Eyecatch_TimeLeft");
								parser_.SetPresetText(0, TimelineDataHelper.GetTimeLeftString(endDate));
								sb.Append(parser_.ParseText(textObj.GetDispText()));
							}
						}
						else {
							// Outside auto-pilot, the standby text depends on the flag set through
							// SetCalculated.
							if (IsCalculated()) {
								textObj = TextMng.GetTextObj("MES_Battle_Eyecatch_StandBy_Calculated");
								sb.Append(textObj.GetDispText());
							}
							else {
								textObj = TextMng.GetTextObj("MES_Battle_Eyecatch_StandBy");
								sb.Append(textObj.GetDispText());
							}
						}
					}
					break;
				case MSG_ID.FLOOR_INDEX:
					// Town and WorldMap wrap this text in a size tag to shrink it.
					if ((mode_ == Mode.Town) || (mode_ == Mode.WorldMap)) {
						sb.Append("<size=65>");
					}
					textObj = TextMng.GetTextObj("MES_Battle_Eyecatch_FloorNum");
					// Preset slots 0 and 1 hold the current and target floor numbers for the
					// format text.
					parser_.SetPresetText(0, DungeonMng.GetInstance().GetCurrentFloor().ToString());
					parser_.SetPresetText(1, DungeonMng.GetInstance().GetTargetFloor().ToString());
					sb.Append(parser_.ParseText(textObj.GetDispText()));
					if ((mode_ == Mode.Town) || (mode_ == Mode.WorldMap)) {
						sb.Append("</size>");
					}
					break;
				case MSG_ID.BATTLE_INDEX:
					if ((mode_ == Mode.Town) || (mode_ == Mode.WorldMap)) {
						sb.Append("<size=65>");
					}
					if (DungeonMng.GetInstance().IsCurrentBattleBossBattle()) {
						textObj = TextMng.GetTextObj("MES_Battle_Eyecatch_BattleNum_BossBattle");
						sb.Append(textObj.GetDispText());
					}
					else {
						int battleNum = DungeonMng.GetInstance().GetCurrentBattleIndexInFloor();
						textObj = TextMng.GetTextObj("MES_Battle_Eyecatch_BattleNum");
						// The battle index is zero-based; index 0 selects "MES_CircledNumber_1".
						parser_.SetPresetText(0, TextMng.GetTextObj("MES_CircledNumber_" + (battleNum + 1).ToString()).GetDispText());
						sb.Append(parser_.ParseText(textObj.GetDispText()));
					}
					if ((mode_ == Mode.Town) || (mode_ == Mode.WorldMap)) {
						sb.Append("</size>");
					}
					break;
				}
		    	msgText = sb.ToString();
			}

			// Restarts only when the text or canvas size changed. When a message is hidden, the
			// cache becomes null without a restart, so showing it again counts as a change and
			// restarts it.
			if ((msgText != msgInfoes_[i].msgText) ||
				!msgCanvasSize.Equals(msgInfoes_[i].msgCanvasSize)) {
				if (msgText != null) {
					msgCtrl.StartMessage(msgText);
					msgInfoes_[i].msgCanvasSize = msgCanvasSize;
				}
				msgInfoes_[i].msgText = msgText;
				msgInfoes_[i].msgCanvasSize = msgCanvasSize;
			}
		}
	}

	private void SetupButtonDisp()
	{
		if (btnCtrl_ == null) {
			return;
		}

		// The button covers the peephole rectangle. Its display follows isDisp_ alone, not
		// IsPeepholeDisp, so in WorldMap it covers the base position while the peephole itself is
		// hidden.
		Vector3 dispPos = GetPeepholeSuitableDispPos();
		Vector2 dispSize = GetPeepholeSuitableDispSize();

		btnCtrl_.SetEnable(true);
		btnCtrl_.SetDisp(isDisp_);
		btnCtrl_.SetInput(isOperate_);
		btnCtrl_.SetPos(dispPos);
		btnCtrl_.SetSize(dispSize);
	}

	/// <summary>
	/// Battle centers the peephole at the origin. Town anchors it to the bottom-right corner above
	/// the navi bar. WorldMap uses the position given to SetPeepholeBasePos.
	/// </summary>
	private Vector3 GetPeepholeSuitableDispPos()
	{
		Vector3 retPos;

		Vector2 peepholeSize = GetPeepholeSuitableDispSize();
		Vector2 naviBarSize = HomeTab.GetSuitableDispSize();
		Vector2 resolution = GameConst.GetResolution();
		float resRatio = GameConst.GetResolutionRatio();
		switch (mode_) {
		case Mode.Battle:
		default:
			retPos.x = 0.0f;
			retPos.y = 0.0f;
			retPos.z = PEEPHOLE_POS_Z_BATTLE;
			break;
		case Mode.Town:
			// With the 144 town size, x is half the scaled screen width minus 16 minus 72, and y
			// is the negative half height plus the navi bar height plus 16 plus 72.
			retPos.x = (resolution.x / resRatio * 0.5f) - PEEPHOLE_MARGIN_X + peepholeSize.x * (-0.5f);
			retPos.y = (resolution.y / resRatio * (-0.5f)) + naviBarSize.y + PEEPHOLE_MARGIN_Y + peepholeSize.y * 0.5f;
			retPos.z = PEEPHOLE_POS_Z_TOWN;
			break;
		case Mode.WorldMap:
			retPos.x = peepholeBasePos_.x;
			retPos.y = peepholeBasePos_.y;
			retPos.z = PEEPHOLE_POS_Z_WORLDMAP;
			break;
		}
		return retPos;
	}

	/// <summary>
	/// Always square; only the edge length differs between modes.
	/// </summary>
	private Vector2 GetPeepholeSuitableDispSize()
	{
		Vector2 retSize;

		switch (mode_) {
		case Mode.Battle:
		default:
			retSize.x = PEEPHOLE_SIZE_BATTLE;
			retSize.y = PEEPHOLE_SIZE_BATTLE;
			break;
		case Mode.Town:
			retSize.x = PEEPHOLE_SIZE_TOWN;
			retSize.y = PEEPHOLE_SIZE_TOWN;
			break;
		case Mode.WorldMap:
			retSize.x = PEEPHOLE_SIZE_WORLDMAP;
			retSize.y = PEEPHOLE_SIZE_WORLDMAP;
			break;
		}
		return retSize;
	}

	private bool IsPeepholeDisp()
	{
		switch (mode_) {
		case Mode.Battle:
		case Mode.Town:
			return true;
		}
		return false;
	}

	/// <summary>
	/// The avatar sits below the peephole center, e.g. battle y = 0 - 85.248, with its own z.
	/// </summary>
	private Vector3 GetPartySuitableDispPos()
	{
		Vector3 retPos = GetPeepholeSuitableDispPos();
		switch (mode_) {
		case Mode.Battle:
		default:
			retPos.y += PARTY_OFS_Y_BATTLE;
			retPos.z = PARTY_POS_Z_BATTLE;
			break;
		case Mode.Town:
			retPos.y += PARTY_OFS_Y_TOWN;
			retPos.z = PARTY_POS_Z_TOWN;
			break;
		case Mode.WorldMap:
			retPos.y += PARTY_OFS_Y_WORLDMAP;
			retPos.z = PARTY_POS_Z_WORLDMAP;
			break;
		}
		return retPos;
	}

	private Vector3 GetPartySuitableDispScale()
	{
		Vector3 retScale;

		switch (mode_) {
		case Mode.Battle:
		default:
			retScale.x = PARTY_SCALE_RATIO_BATTLE;
			retScale.y = PARTY_SCALE_RATIO_BATTLE;
			break;
		case Mode.Town:
			retScale.x = PARTY_SCALE_RATIO_TOWN;
			retScale.y = PARTY_SCALE_RATIO_TOWN;
			break;
		case Mode.WorldMap:
			retScale.x = PARTY_SCALE_RATIO_WORLDMAP;
			retScale.y = PARTY_SCALE_RATIO_WORLDMAP;
			break;
		}
		retScale.z = 1.0f;
		return retScale;
	}

	private bool IsPartyDisp()
	{
		switch (mode_) {
		case Mode.Battle:
		case Mode.Town:
			return true;
		}
		return false;
	}

	/// <summary>
	/// Town and WorldMap messages follow the peephole position; Battle messages are placed relative
	/// to the screen center.
	/// </summary>
	private Vector3 GetMessageSuitableDispPos(MSG_ID id)
	{
		Vector3 retPos;

		Vector2 msgSize = GetMessageSuitableDispSize(id);
		Vector2 resolution = GameConst.GetResolution();
		float resRatio = GameConst.GetResolutionRatio();
		Vector3 peepholePos = GetPeepholeSuitableDispPos();
		Vector2 peepholeSize = GetPeepholeSuitableDispSize();
		switch (mode_) {
		case Mode.Battle:
		default:
			retPos.x = 0.0f;
			retPos.y = 0.0f;
			retPos.z = MSG_POS_Z_BATTLE;
			switch (id) {
			case MSG_ID.DUNGEON_NAME:
				// Battle example: the dungeon name sits a quarter of the scaled height above
				// center. Floor and battle lines sit around a quarter below, offset by +24 and
				// -24, so they stack 48 apart. TIME_LEFT stays at the origin but is hidden in
				// Battle.
				retPos.y = (resolution.y * 0.25f) / resRatio;
				break;
			case MSG_ID.FLOOR_INDEX:
				retPos.y = (resolution.y * -0.25f) / resRatio + (msgSize.y * 0.5f);
				break;
			case MSG_ID.BATTLE_INDEX:
				retPos.y = (resolution.y * -0.25f) / resRatio + (msgSize.y * -0.5f);
				break;
			}
			break;
		case Mode.Town:
			retPos.x = peepholePos.x;
			retPos.y = peepholePos.y;
			retPos.z = MSG_POS_Z_TOWN;
			switch (id) {
			case MSG_ID.DUNGEON_NAME:
				// Town example with peephole 144 and message 28: the dungeon name is at peephole y
				// + 72 - 14 = +58.
				retPos.y += peepholeSize.y * (0.5f /*上辺*/) + msgSize.y * (-0.5f /*上にはみ出さない*/);
				break;
			case MSG_ID.TIME_LEFT:
				// Town example: time left at -72 + 55.3 = -16.7, floor at -72 + 27.3 = -44.7,
				// battle index at -72 + 9.1 = -62.9 from the peephole center.
				retPos.y += peepholeSize.y * (-0.5f /*下辺*/) + msgSize.y * (1.975f/* 3 - 1.025 */ /*下にはみ出す*/);
				break;
			case MSG_ID.FLOOR_INDEX:
				retPos.y += peepholeSize.y * (-0.5f /*下辺*/) + msgSize.y * (0.975f /*1.5 - 0.525*/ /*下にはみ出す*/);
				break;
			case MSG_ID.BATTLE_INDEX:
				retPos.y += peepholeSize.y * (-0.5f /*下辺*/) + msgSize.y * (0.325f /*2 - 1.675*/ /*下にはみ出す*/);
				break;
			}
			break;
		// The dungeon name stays at the peephole position here but is hidden in WorldMap. Time,
		// floor and battle lines sit 0, -28 and -46.2 from it.
		case Mode.WorldMap:
			retPos.x = peepholePos.x;
			retPos.y = peepholePos.y;
			retPos.z = MSG_POS_Z_WORLDMAP;
			switch (id) {
			case MSG_ID.TIME_LEFT:
				retPos.y += msgSize.y * (0f);
				break;
			case MSG_ID.FLOOR_INDEX:
				retPos.y += msgSize.y * (-1f);
				break;
			case MSG_ID.BATTLE_INDEX:
				retPos.y += msgSize.y * (-1.65f);
				break;
			}
			break;
		}
		return retPos;
	}

	private Vector2 GetMessageSuitableDispSize(MSG_ID id)
	{
		// Every message takes the navi bar width; only the height depends on the mode.
		Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
		Vector2 retSize;

		retSize.x = naviBarSize.x;
		switch (mode_) {
		case Mode.Battle:
		default:
			retSize.y = MSG_DISP_SIZE_Y_BATTLE;
			break;
		case Mode.Town:
			retSize.y = MSG_DISP_SIZE_Y_TOWN;
			break;
		case Mode.WorldMap:
			retSize.y = MSG_DISP_SIZE_Y_WORLDMAP;
			break;
		}
		return retSize;
	}

	/// <summary>
	/// Battle hides the time left, WorldMap hides the dungeon name, Town shows all four, and any
	/// other mode shows none.
	/// </summary>
	private bool IsMessageDisp(MSG_ID id)
	{
		switch (mode_) {
		case Mode.Battle:
			return (id != MSG_ID.TIME_LEFT);
		case Mode.Town:
			return true;
		case Mode.WorldMap:
			return (id != MSG_ID.DUNGEON_NAME);
		}
		return false;
	}

	/// <summary>
	/// One parser is shared by all messages; its preset slots are overwritten before each parse.
	/// </summary>
	private void CreateTagParser()
	{
		parser_ = new TextTagParser();
		solritor.Debug.Assert(parser_ != null);
	}

	private void DestroyTagParser()
	{
		if (parser_ != null) {
			parser_.PreDestroy();
			parser_ = null;
		}
	}
}

}	// namespace Pelrania
