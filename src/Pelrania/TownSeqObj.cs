/*
 * Runs the home screen as one sequence. OnInit creates one home scene plus a world map, town, town
 * sub, shop, battle, timeline, follow, inventory and misc scene, hides them all and turns on only
 * the one chosen by the start parameter; OnTerm tears them down. Each Update derives the
 * navigation bar mode from whichever view is showing, routes bar presses to the active scene, maps
 * the home scene's mode to a MODE, and swaps scenes when the mode or adventure sub-mode changed.
 * Adventure keeps a current and a requested sub-mode: ChangeTo* methods write the request and
 * Update commits it. Update, GetHomeMode and the nav bar code use homeScene_ without a null check,
 * so they must run only between OnInit and OnTerm.
 */
using UnityEngine;

namespace Pelrania
{
/// <summary>
/// seqID_, isPause_, isDisp_ and isOperate_ are not declared in this class and come from
/// SequenceObj. In Update, isDisp_ gates the display of the target scene and isOperate_ gates input
/// for the home scene and for every mode scene.
/// </summary>
public class TownSeqObj : SequenceObj
{
	//! @enum ADVSMODE
	public enum ADVSMODE
	{
		/// <summary>
		/// Sub-modes of ADVENTURE. Their int values 0 to 3 travel through the generic int subMode
		/// parameters, so the order must match the switch cases below.
		/// </summary>
		WORLDMAP,	//!< ワールドマップ
		TOWN,		//!< 街
		SHOP,		//!< お店
		BATTLE,		//!< 戦闘
		/// <summary>
		/// Sub-mode count, 4, returned by GetSubModeNumByMode for ADVENTURE.
		/// </summary>
		NUM,
	};

	//! @enum MODE
	public enum MODE
	{
		/// <summary>
		/// Order matters: GetHomeModeByMode and GetModeByHomeMode fall back to entry
		/// (int)MODE.ADVENTURE of g_modeInfoList, so ADVENTURE must stay index 0 in both. NUM
		/// bounds the slot loops in Update and the Notify methods.
		/// </summary>
		ADVENTURE,				//!< 冒険
		TIMELINE,				//!< 時空の旅路
		FOLLOW,					//!< フォロー・ユーザー情報
		INVENTORY,				//!< イベント・所持品
		MISC,					//!< その他
		NUM,
	};

	//! @enum Param
	public enum Param
	{
		/// <summary>
		/// OnInit receives this as an int and casts it. None, Num and any unlisted value fall to
		/// the default case, which starts in town.
		/// </summary>
		None,
		ToWorldMap,		//!< ワールドマップに設定
		ToTown,			//!< 街に設定	
		ToShop,			//!< お店に設定
		ToGoodsShop,	//!< アイテムショップに設定
		ToBattle,		//!< 戦闘に設定
		Num
	};

	public TownSeqObj(SEQID seqID)
	{
		// Only resets fields. Scenes are built in OnInit, so every scene getter returns null until
		// then.
		Init(seqID);
	}

	//! @struct ModeInfo
	private struct ModeInfo
	{
		/// <summary>
		/// One row of g_modeInfoList, pairing a MODE with the HomeScene.MODE the home navigation
		/// reports for it. The two lookup methods search the list linearly in either direction.
		/// </summary>
		public MODE mode;					//!< メーダ
		public HomeScene.MODE homeMode;		//!< ホームメーダ

		public ModeInfo(MODE _mode, HomeScene.MODE _homeMode)
		{
			mode = _mode;
			homeMode = _homeMode;
		}
	};

	//! モードリスト
	private static ModeInfo[] g_modeInfoList =
	{
		new ModeInfo(MODE.ADVENTURE,	HomeScene.MODE.ADVENTURE),
		new ModeInfo(MODE.TIMELINE,		HomeScene.MODE.TIMELINE),
		new ModeInfo(MODE.FOLLOW,		HomeScene.MODE.FOLLOW),
		new ModeInfo(MODE.INVENTORY,	HomeScene.MODE.INVENTORY),
		new ModeInfo(MODE.MISC,			HomeScene.MODE.MISC),
	};

	/// <summary>
	/// Mode whose scene was active last frame. Update compares it with nextMode_ to detect a
	/// switch, then overwrites it with nextMode_.
	/// </summary>
	private MODE mode_;						//!< モード
	/// <summary>
	/// Recomputed at every Update from the home scene's mode, so the values OnInit writes only last
	/// until the first Update.
	/// </summary>
	private MODE nextMode_;					//!< 次モード
	/// <summary>
	/// Committed adventure sub-mode. IsIn* queries, GetBGM, IsStaminaViewing and the nav bar setup
	/// read it, and it keeps its value while another mode is active, so returning to ADVENTURE
	/// resumes the same sub-mode.
	/// </summary>
	private ADVSMODE advSubMode_;			//!< 冒険サブモード
	/// <summary>
	/// Requested sub-mode written by the ChangeTo* methods. Update switches scenes when it differs
	/// from the committed one and then copies it into advSubMode_.
	/// </summary>
	private ADVSMODE advNextSubMode_;		//!< 冒険次サブモード
	/// <summary>
	/// Written by SetHomeOperate and combined with isOperate_ each Update, so the home scene takes
	/// input only when both are true.
	/// </summary>
	private bool isHomeOperate_;			//!< ホーム操作許可
	private HomeScene homeScene_;			//!< ホームシーン
	private WorldMapScene worldMapScene_;	//!< ワールドマップシーン
	private TownScene townScene_;			//!< 街シーン
	/// <summary>
	/// Shared by the WORLDMAP and TOWN sub-modes: it is enabled, shown, operated and updated
	/// alongside whichever of the world map or town scene is active.
	/// </summary>
	private TownSubScene townSubScene_;		//!< 街サブシーン
	private ShopScene shopScene_;			//!< シーンショップ
	private BattleScene battleScene_;		//!< バトルシーン
	private TimelineScene timelineScene_;	//!< タイムラインシーン
	private FollowScene followScene_;		//!< フォロー情報シーン
	private InventoryScene inventoryScene_;	//!< イベントシーン
	private MiscScene miscScene_;			//!< その他

	//!	初期化
	//!	@param[in]	seqID	シーケンスID
	//!	@return		無し
	//!	@note		-
	private void Init(SEQID seqID)
	{
		// Starts in ADVENTURE/TOWN with current and next values equal, so no switch is detected
		// until a real request arrives.
		seqID_ = seqID;
		isPause_ = false;
		isDisp_ = true;
		isOperate_ = true;
		mode_ = MODE.ADVENTURE;
		nextMode_ = mode_;
		advSubMode_ = ADVSMODE.TOWN;
		advNextSubMode_ = advSubMode_;
		isHomeOperate_ = true;
		// Scene fields start null and are only filled by OnInit.
		homeScene_ = null;
		worldMapScene_ = null;
		townScene_ = null;
		townSubScene_ = null;
		shopScene_ = null;
		battleScene_ = null;
		timelineScene_ = null;
		inventoryScene_ = null;
		miscScene_ = null;
	}

	//!	終了
	//!	@param[in]	無し
	//!	@return		無し
	//!	@note		-
	private void Term()
	{
	}

	//!	更新
	//!	@param[in]	無し
	//!	@return		無し
	//!	@note		-
	public override void Update()
	{
		//! キー入力
		ProcKeyOperate();

		//! ナビゲーションバーモード設定
		SetupHomeNaviBarMode();

		//! 更新/描画
		homeScene_.SetDisp(isDisp_);
		// Both flags are set before homeScene_.Update so they apply within the same call.
		homeScene_.SetOperate(isOperate_ && isHomeOperate_);
		// The home scene is updated before the bar result is dispatched and before its mode is
		// read below, so the mode used this frame reflects this call.
		homeScene_.Update();

		//! ナビゲーションバー・ボタンコマンド振り分け
		DispatchHomeNaviBarResult();

		//! モード更新
		HomeScene.MODE homeMode = homeScene_.GetMode();
		// A home mode missing from g_modeInfoList maps to ADVENTURE.
		nextMode_ = GetModeByHomeMode(homeMode);

		//! サブモード更新
		int subMode = GetSubModeByMode(mode_);
		// Non-adventure modes report sub-mode 0 for both current and next. Example: going from
		// ADVENTURE/TOWN to TIMELINE gives subMode 1 and nextSubMode 0, so the town and town sub
		// scenes are disabled and hidden and the timeline UI is enabled.
		int nextSubMode = GetNextSubModeByMode(nextMode_);
		// A change in either the mode or the adventure sub-mode triggers the swap. The outgoing
		// scene is hidden at once, without transition, while the incoming one only gets its UI
		// enabled here and is shown by the display call after this block.
		if ((nextMode_ != mode_) ||
			(nextSubMode != subMode))
		{
			//! サブモードが異なる場合は新規シーンに切り替え
			//! UIの有効化は現状メッセージWindow遷移を行わない可能性が高いため常に行われるのとします
			SetSceneUIEnable(mode_, subMode, false);
			SetSceneDisp(mode_, subMode, false, true);				//!< 即時に非表示
			// When only the sub-mode changed, both modes are ADVENTURE and this enables the
			// sub-mode picked by the last ChangeTo* call. For a WORLDMAP to TOWN switch,
			// townSubScene_ is disabled by the previous call and enabled again here.
			SetSceneUIEnable(nextMode_, nextSubMode, true);
		}

		//! 次シーンの描画
		SetSceneDisp(nextMode_, nextSubMode, isDisp_);

		//! 各シーンの更新
		bool isHomeOperating = homeScene_.IsOperating();
		// First pass over all 8 slots: a slot may operate only when the home bar is not operating
		// and it belongs to nextMode_, and for ADVENTURE only if it is the next sub-mode.
		for (int modeIdx = 0; modeIdx < (int)MODE.NUM; ++modeIdx)
		{
			int subModeNum = GetSubModeNumByMode((MODE)modeIdx);
			for (int subModeIdx = 0; subModeIdx < subModeNum; ++subModeIdx)
			{
				bool isSceneOperate = false;

				if(!isHomeOperating)
				{
					//! ナビゲーションバー表示遷移中でないか
					if(modeIdx == (int)nextMode_)
					{
						// For single-sub-mode modes both indices are 0, so the first test just
						// avoids comparing against an adventure sub-mode.
						if ((subModeNum <= 1) || (subModeIdx == nextSubMode))
						{
							//! 全サブモードが対象シーンか、次のサブモードシーンのみ可(遷移中を考慮)
							isSceneOperate = true;
						}
					}
				}

				// Shared scenes are written once per slot, so the last slot wins. Example: with
				// next sub-mode WORLDMAP, slot 0 grants townSubScene_ operation but slot 1 (TOWN)
				// then revokes it. The SetSceneOperate call after the loop restores it for the
				// next scene.
				SetSceneOperate((MODE)modeIdx, subModeIdx, (isOperate_ && isSceneOperate));
			}
		}

		//! 次シーンの更新
		SetSceneOperate(nextMode_, nextSubMode, (isOperate_ && !isHomeOperating));
		// Of the mode scenes, only the next one is updated each frame; the others stay idle until
		// selected.
		UpdateScene(nextMode_, nextSubMode);

		//! 次シーン操作
		mode_ = nextMode_;
		// Commits the sub-mode for ADVENTURE only. For other modes this does nothing, so
		// advSubMode_ keeps the last adventure sub-mode.
		SetSubModeByMode(nextMode_, nextSubMode);

		//! 更新: Stamina
		homeScene_.SetStaminaDisp(IsStaminaViewing());
		// Stamina visibility is computed from the mode and sub-mode just committed above.
		homeScene_.UpdateStamina();
	}

	//!	コマンド受付開始
	//!	@param[in]	prevSeqID	前回のシーケンスID
	//!	@param[in]	param		開始パラメータ
	//!	@return		無し
	//!	@note		-
	public override void OnInit(SEQID prevSeqID, int param)
	{
		//! Fade初期化
		FadeMng.GetInstance().Reset();

		//! 初期設定: ホーム
		homeScene_ = new HomeScene();
		// Every scene is created, initialized, then hidden immediately, made inoperable and given
		// a disabled UI, so only the scene chosen by param is turned on at the end of this method.
		homeScene_.Init();
		homeScene_.SetDisp(false);
		homeScene_.SetOperate(false);

		//! 初期設定: ワールドマップ
		worldMapScene_ = new WorldMapScene();
		worldMapScene_.Init();
		worldMapScene_.SetUIEnable(false);
		worldMapScene_.SetDisp(false, true);
		worldMapScene_.SetOperate(false);

		//! 初期設定: 街
		townScene_ = new TownScene();
		townScene_.Init();
		townScene_.SetUIEnable(false);
		townScene_.SetDisp(false, true);
		townScene_.SetOperate(false);

		//! 初期設定: 街サブシーン
		townSubScene_ = new TownSubScene();
		townSubScene_.Init();
		townSubScene_.SetUIEnable(false);
		townSubScene_.SetDisp(false, true);
		townSubScene_.SetOperate(false);

		//! 初期設定: シーンショップ
		shopScene_ = new ShopScene();
		shopScene_.Init();
		shopScene_.SetUIEnable(false);
		shopScene_.SetDisp(false, true);
		shopScene_.SetOperate(false);

		//! 初期設定: バトル
		battleScene_ = new BattleScene();
		battleScene_.Init();
		battleScene_.SetUIEnable(false);
		battleScene_.SetDisp(false, true);
		battleScene_.SetOperate(false);

		//! 初期設定: タイムラインシーン
		timelineScene_ = new TimelineScene();
		timelineScene_.Init();
		timelineScene_.SetUIEnable(false);
		timelineScene_.SetDisp(false, true);
		timelineScene_.SetOperate(false);

		//! 初期設定: フォロー情報シーン
		followScene_ = new FollowScene();
		followScene_.Init();
		followScene_.SetUIEnable(false);
		followScene_.SetDisp(false, true);
		followScene_.SetOperate(false);

		//! 初期設定: イベントシーン
		inventoryScene_ = new InventoryScene();
		inventoryScene_.Init();
		inventoryScene_.SetUIEnable(false);
		inventoryScene_.SetDisp(false, true);
		inventoryScene_.SetOperate(false);

		//! 初期設定: その他シーン
		miscScene_ = new MiscScene();
		miscScene_.Init();
		miscScene_.SetUIEnable(false);
		miscScene_.SetDisp(false, true);
		miscScene_.SetOperate(false);

		//! パラメータによる初期設定
		switch ((Param)param)
		{
		// Each case sets current and next to the same values before calling ChangeTo*. ChangeTo*
		// acts only when mode_ is ADVENTURE, so mode_ must be set first. Equal values also keep
		// the first Update from seeing a switch.
		case Param.ToWorldMap:
			{
				mode_ = MODE.ADVENTURE;
				nextMode_ = mode_;
				advSubMode_ = ADVSMODE.WORLDMAP;
				advNextSubMode_ = advSubMode_;
				ChangeToWorldMap();
			}
			break;
		// Unknown values, None and Num land here too. ChangeToTown gets no ID, so SetTownID is not
		// called.
		default:
		case Param.ToTown:
			{
				mode_ = MODE.ADVENTURE;
				nextMode_ = mode_;
				advSubMode_ = ADVSMODE.TOWN;
				advNextSubMode_ = advSubMode_;
				ChangeToTown();
			}
			break;
		case Param.ToShop:
		case Param.ToGoodsShop:
			{
				mode_ =  MODE.ADVENTURE;
				nextMode_ = mode_;
				advSubMode_ = ADVSMODE.SHOP;
				advNextSubMode_ = advSubMode_;

				// param is compared as an int because the switch cast it. ToGoodsShop passes the
				// current location's town type with the goods shop spot; ToShop passes None for
				// both.
				if (param == (int)Param.ToGoodsShop)
				{
					// Looks up the town by TownData.Town.CurrentLocation.
					TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownID(TownData.Town.CurrentLocation);
					ChangeToShop(townInfo.townType, SpotType.GoodsShop);
				} else
				{
					ChangeToShop();
				}
			}
			break;
		case Param.ToBattle:
			{
				mode_ = MODE.ADVENTURE;
				nextMode_ = mode_;
				advSubMode_ = ADVSMODE.BATTLE;
				advNextSubMode_ = advSubMode_;

				// With a loaded dungeon that has travel info, a travel battle starts between its
				// source and destination towns. Otherwise the battle background town comes from
				// the battle data. With no dungeon loaded, the battle scene starts without any ID
				// being set.
				if (true == DungeonMng.GetInstance().IsDungeonLoaded)
				{
					string dungeonID = DungeonMng.GetInstance().GetDungeonID();
					if (true == TownDataHelper.IsTravelInfoExistByDungeonID(dungeonID))
					{
						TownDataHelper.TravelInfo travelInfo = TownDataHelper.SearchTravelInfoByDungeonID(dungeonID);
						ChangeToTravel(travelInfo.srcTownID, travelInfo.dstTownID);
					} else
					{
						BattleDataHelper.BattleBgInfo battleBgInfo = BattleDataHelper.SearchBattleBgInfoByDungeonID(dungeonID);
						ChangeToBattle(dungeonID, battleBgInfo.townID);
					}
				} else
				{
					ChangeToBattle();
				}
			}
			break;
		}

		//! 設定
		int subMode = GetSubModeByMode(mode_);
		// The chosen scene gets its UI, display and operation turned on. Display uses the default
		// call, which is not immediate.
		SetSceneUIEnable(mode_, subMode, true);
		SetSceneDisp(mode_, subMode, true);
		SetSceneOperate(mode_, subMode, true);
	}

	//!	終了
	//!	@param[in]	isAbort	強制終了？
	//!	@return		無し
	//!	@note		-
	public override void OnTerm(bool isAbort)
	{
		// Scenes are terminated in reverse creation order with home last, and each field is
		// nulled. Afterwards the methods that null-check skip those scenes.
		miscScene_.Term();
		miscScene_ = null;
		inventoryScene_.Term();
		inventoryScene_ = null;
		followScene_.Term();
		followScene_ = null;
		timelineScene_.Term();
		timelineScene_ = null;
		battleScene_.Term();
		battleScene_ = null;
		shopScene_.Term();
		shopScene_ = null;
		townSubScene_.Term();
		townSubScene_ = null;
		townScene_.Term();
		townScene_ = null;
		worldMapScene_.Term();
		worldMapScene_ = null;
		homeScene_.Term();
		homeScene_ = null;
	}

	//!	リターン受付
	//!	@param[in]	retSeqID	リターンするシーケンスID
	//!	@param[in]	param		開始パラメータ
	//!	@return		無し
	//!	@note		-
	public override void OnReturn(SEQID retSeqID, int param)
	{
	}

	//!	ワールドマップに変更する
	//!	@param		無し
	//!	@return		無し
	//!	@note		-
	public void ChangeToWorldMap()
	{
		// Requests are honoured only in ADVENTURE mode. In any other mode the call is dropped, not
		// queued. The visible switch happens at the next Update.
		if (mode_ == MODE.ADVENTURE)
		{
			//! 冒険
			SetNextSubModeByMode(mode_, (int)ADVSMODE.WORLDMAP);
			// Every busy adventure scene is ended, not just the current one. Calling this while
			// already on the world map therefore ends and restarts it.
			EndSubModeSceneAllByMode(mode_);

			if (null != worldMapScene_)
			{
				worldMapScene_.Start();
			}
		}
	}

	//!	街に変更する
	//!	@param[in]	townID	選択する場所のID
	//!	@return		無し
	//!	@note		-
	public void ChangeToTown(string townID = null)
	{
		// Same flow as ChangeToWorldMap: record the request, end busy adventure scenes, then start
		// the town scene.
		if (mode_ == MODE.ADVENTURE)
		{
			//! 冒険
			SetNextSubModeByMode(mode_, (int)ADVSMODE.TOWN);
			EndSubModeSceneAllByMode(mode_);

			if (null != townScene_)
			{
				// A null townID leaves the town scene's ID unset by this call.
				if(null != townID)
				{
					townScene_.SetTownID(townID);
				}
				townScene_.Start();
			}
		}
	}

	//!	お店に変更する
	//!	@param[in]	townType	街のタイプ
	//!	@param[in]	spotType	場所のタイプ
	//!	@return		無し
	//!	@note		-
	public void ChangeToShop(TownType townType = TownType.None, SpotType spotType = SpotType.None)
	{
		if (mode_ == MODE.ADVENTURE)
		{
			//! 冒険
			SetNextSubModeByMode(mode_, (int)ADVSMODE.SHOP);
			EndSubModeSceneAllByMode(mode_);

			if (null != shopScene_)
			{
				// Both types are always written, so calling with defaults sets them to None.
				shopScene_.SetTownType(townType);
				shopScene_.SetSpotType(spotType);
				shopScene_.Start();
			}
		}
	}

	//!	戦闘に変更する
	//!	@param[in]	dungeonID	ダンジョンID
	//!	@param[in]	townID		バトル背景に使用する街のID
	//!	@return		無し
	//!	@note		-
	public void ChangeToBattle(string dungeonID = null, string townID = null)
	{
		if (mode_ == MODE.ADVENTURE)
		{
			//! 冒険
			SetNextSubModeByMode(mode_, (int)ADVSMODE.BATTLE);
			EndSubModeSceneAllByMode(mode_);

			if (null != battleScene_)
			{
				// ClearDungeon runs only when a dungeon ID is given. With no arguments, Start runs
				// without ClearDungeon, SetDungeonID or SetTownID.
				if (null != dungeonID)
				{
					battleScene_.ClearDungeon();
					battleScene_.SetDungeonID(dungeonID);
				}

				if (null != townID)
				{
					battleScene_.SetTownID(townID);
				}
				battleScene_.Start();
			}
		}
	}

	//!	移動に変更する
	//!	@param[in]	srcTown	移動元の街ID
	//!	@param[in]	dstTown	移動先の街ID
	//!	@return		無し
	//!	@note		-
	public void ChangeToTravel(string srcTownID = null, string dstTownID = null)
	{
		if (mode_ == MODE.ADVENTURE)
		{
			//! 冒険
			SetNextSubModeByMode(mode_, (int)ADVSMODE.BATTLE);
			EndSubModeSceneAllByMode(mode_);

			if (null != battleScene_)
			{
				// Both town IDs are needed. If either is null, the scene starts without clearing
				// or setting anything.
				if ((null != srcTownID) && (null != dstTownID))
				{
					// The dungeon comes from the travel data for the town pair, not from the
					// caller.
					TownDataHelper.TravelInfo travelInfo = TownDataHelper.SearchTravelInfoByTownID(srcTownID, dstTownID);

					battleScene_.ClearDungeon();							//! 一旦クリア
					battleScene_.SetDungeonID(travelInfo.dungeonID);		// ダンジョンID
					battleScene_.SetTravelTownID(srcTownID, dstTownID);		// 街ID
				}

				battleScene_.Start();
			}
		}
	}

	//!	ワールドマップ上か
	//!	@param		無し
	//!	@return		ワールドマップ上ならtrue
	//!	@note		-
	public bool IsInWorldMap()
	{
		// Reads the committed sub-mode, so a ChangeTo* request shows only after the next Update.
		// mode_ is not checked: while another mode is active, this still reports the last
		// adventure sub-mode.
		return (GetSubModeByMode(MODE.ADVENTURE) == (int)ADVSMODE.WORLDMAP);
	}

	//!	街にいるか
	//!	@param		無し
	//!	@return		街にいるならtrue
	//!	@note		ダンジョンの中でもtrue
	public bool IsInTown()
	{
		// Same committed-state rule as IsInWorldMap.
		return (GetSubModeByMode(MODE.ADVENTURE) == (int)ADVSMODE.TOWN);
	}

	//!	お店にいるか
	//!	@param		無し
	//!	@return		お店にいるならtrue
	//!	@note		-
	public bool IsInShop()
	{
		// Same committed-state rule as IsInWorldMap.
		return (GetSubModeByMode(MODE.ADVENTURE) == (int)ADVSMODE.SHOP);
	}

	//!	戦闘にはいっているか
	//!	@param		無し
	//!	@return		戦闘にはいっているならtrue
	//!	@note		-
	public bool IsInBattle()
	{
		// Same committed-state rule as IsInWorldMap. Travel battles also count, since they use the
		// BATTLE sub-mode.
		return (GetSubModeByMode(MODE.ADVENTURE) == (int)ADVSMODE.BATTLE);
	}

	//!	装備の変更が可能かどうか
	//!	@param		無し
	//!	@return		可能ならtrue
	//!	@note		-
	public bool IsEquipChangable()
	{
		// Gives true only in town or on the world map, and only when that scene reports it is not
		// in a dungeon. Shop and battle sub-modes give false.
		bool ret = false;
		
		if (IsInTown() == true)
		{
			// GetTownScene is used without a null check, so this must be called between OnInit and
			// OnTerm.
			if (GetTownScene().IsInDungeon() == false)
			{
				ret = true;
			}
		}
		else if (IsInWorldMap() == true)
		{
			if (GetWorldMapScene().IsInDungeon() == false)
			{
				ret = true;
			}
		}
		
		return ret;
	}

	//!	衣装の再編集が可能かどうか
	//!	@param		無し
	//!	@return		可能ならtrue
	//!	@note		-
	public bool IsAvatarReeditable()
	{
		// Same rule as IsEquipChangable, evaluated separately.
		bool ret = false;

		if (IsInTown() == true)
		{
			if (GetTownScene().IsInDungeon() == false)
			{
				ret = true;
			}
		}
		else if (IsInWorldMap() == true)
		{
			if (GetWorldMapScene().IsInDungeon() == false)
			{
				ret = true;
			}
		}

		return ret;
	}

	//!	インベントリリストのセットアップ
	//!	@param		無し
	//!	@return		無し
	//!	@note		-
	public void SetupInventoryList()
	{
		// Does nothing before OnInit or after OnTerm.
		if(null != inventoryScene_)
		{
			inventoryScene_.SetupList();
		}
	}

	//!	クエスト表示の情報更新
	//!	@param		無し
	//!	@return		無し
	//!	@note		-
	public void NotifyRefreshQuest()
	{
		// Visits every slot, hidden scenes included, so inactive scenes are refreshed too.
		// townSubScene_ is reached through both WORLDMAP and TOWN and gets RefreshFloorListQuest
		// twice.
		for (int modeIdx = 0; modeIdx < (int)MODE.NUM; ++modeIdx)
		{
			int subModeNum = GetSubModeNumByMode((MODE)modeIdx);
			for (int subModeIdx = 0; subModeIdx < subModeNum; ++subModeIdx)
			{
				//! すべてのシーンに通知しておく
				DispatchSceneRefreshQuest((MODE)modeIdx, subModeIdx);
			}
		}
	}

	//!	アバターモデルの情報更新
	//!	@param		無し
	//!	@return		無し
	//!	@note		-
	public void NotifyRefreshAvatarModel()
	{
		// Also visits all 8 slots, so townSubScene_ is refreshed twice, through WORLDMAP and
		// through TOWN.
		for (int modeIdx = 0; modeIdx < (int)MODE.NUM; ++modeIdx)
		{
			int subModeNum = GetSubModeNumByMode((MODE)modeIdx);
			for (int subModeIdx = 0; subModeIdx < subModeNum; ++subModeIdx)
			{
				//! すべてのシーンに通知しておく
				DispatchSceneRefreshAvatarModel((MODE)modeIdx, subModeIdx);
			}
		}
	}

	//!	ホームシーンの取得
	//!	@param		無し
	//!	@return		ホームシーン
	//!	@note		-
	public HomeScene GetHomeScene()
	{
		// This and the other scene getters return null before OnInit and after OnTerm.
		return homeScene_;
	}

	//!	ワールドマップシーンの取得
	//!	@param		無し
	//!	@return		ワールドマップシーン
	//!	@note		-
	public WorldMapScene GetWorldMapScene()
	{
		return worldMapScene_;
	}

	//!	街シーンの取得
	//!	@param		無し
	//!	@return		街シーン
	//!	@note		-
	public TownScene GetTownScene()
	{
		return townScene_;
	}

	//!	街サブシーンの取得
	//!	@param		無し
	//!	@return		街サブシーン
	//!	@note		-
	public TownSubScene GetTownSubScene()
	{
		return townSubScene_;
	}

	//!	お店シーンの取得
	//!	@param		無し
	//!	@return		お店シーン
	//!	@note		-
	public ShopScene GetShopScene()
	{
		return shopScene_;
	}

	//!	バトルシーンの取得
	//!	@param		無し
	//!	@return		バトルシーン
	//!	@note		-
	public BattleScene GetBattleScene()
	{
		return battleScene_;
	}

	//!	タイムラインシーンの取得
	//!	@param		無し
	//!	@return		タイムラインシーン
	//!	@note		-
	public TimelineScene GetTimelineScene()
	{
		return timelineScene_;
	}

	//!	フォローシーンの取得
	//!	@param		無し
	//!	@return		フォローシーン
	//!	@note		-
	public FollowScene GetFollowScene()
	{
		return followScene_;
	}

	//!	イベントシーンの取得
	//!	@param		無し
	//!	@return		インベントリシーン
	//!	@note		-
	public InventoryScene GetInventoryScene()
	{
		return inventoryScene_;
	}

	//!	その他シーンの取得
	//!	@param		無し
	//!	@return		その他シーン
	//!	@note		-
	public MiscScene GetMiscScene()
	{
		return miscScene_;
	}

	//!	ホーム操作設定
	//!	@param[in]	isHomeOperate	ホーム操作可能？
	//!	@return		無し
	//!	@note		-
	public void SetHomeOperate(bool isHomeOperate)
	{
		// Takes effect at the next Update, where it is combined with isOperate_.
		isHomeOperate_ = isHomeOperate;
	}

	//!	BGMの再生
	//!	@param[in]	isPlay	再生？
	//!	@return		無し
	//!	@note		停止した場合は現在のBGMは無視される
	public void PlayBGM(bool isPlay)
	{
		//! BGM設定を反映（明示的にOFFになっていなければON）
		isPlay = isPlay && !GameSave.GetOption("BGM_OFF");

		//! 再生開始・停止処理
		if (isPlay == true)
		{
			// The track follows advSubMode_ through GetBGM. An empty name, such as a town with no
			// BGM name, plays nothing and leaves current sound untouched.
			string bgmName = GetBGM();

			if(bgmName != string.Empty)
			{
				// Plays as a looping solo track at a base volume of 0.5, the same base
				// SetBGMVolume scales from.
				SoundManager.PlaySolo(bgmName).Loop(true).Volume(0.5f);
			}
		}
		else
		{
			SoundManager.StopAll(0.5f);
		}
	}

	//!	BGMのボリューム変更
	//!	@param[in]	vol	ボリューム
	//!	@return		無し
	//!	@note		-
	public void SetBGMVolume(float vol)
	{
		// The handle is looked up by the name GetBGM returns at the time of this call. Volume is
		// vol times the 0.5 base: vol 1.0 gives 0.5 and vol 0.4 gives 0.2.
		SoundHandle sndhnd = SoundManager.GetSoundHandle(GetBGM());
		sndhnd.Volume(0.5f * vol);
	}

	//!	現在を考慮したBGM名の取得
	//!	@param		無し
	//!	@return		BGM名
	//!	@note		-
	public string GetBGM()
	{
		// Stays empty unless a case below sets it, and PlayBGM treats empty as no track.
		string bgm = "";

		//! サブシーンによる場合分け
		switch (advSubMode_)
		{
		case ADVSMODE.WORLDMAP:
			bgm = "SD_BGM03";
			break;
		case ADVSMODE.TOWN:
			// The town track comes from the town data for the town scene's type. A null name keeps
			// the empty default.
			if (null != townScene_)
			{
				TownDataHelper.TownInfo townInfo = TownDataHelper.SearchTownInfoByTownType(townScene_.townType);
				if (null != townInfo.bgmName)
				{
					bgm = townInfo.bgmName;
				}
			}
			break;
		case ADVSMODE.SHOP:
			bgm = "SD_BGM08";
			break;
		case ADVSMODE.BATTLE:
			// A battle showing its result uses the same track name as the shop; otherwise the
			// battle track is used.
			if (battleScene_ != null && battleScene_.IsResult())
			{
				//! バトル後のBGMに変更
				bgm = "SD_BGM08";
			}
			else
			{
				bgm = "SD_BGM04";
			}
			break;
		default:
			break;
		}
		return bgm;
	}

	//!	現在のホーム・モードを取得
	//!	@param		無し
	//!	@return		ホーム・モード
	//!	@note		-
	public HomeScene.MODE GetHomeMode()
	{
		// Throws NullReferenceException before OnInit or after OnTerm, because homeScene_ is null
		// then.
		return homeScene_.GetMode();
	}

	//!	モードに対応したホーム・モードの取得
	//!	@param[in]	mode	モード
	//!	@return		ホーム・モード
	//!	@note		-
	private HomeScene.MODE GetHomeModeByMode(MODE mode)
	{
		//! モードリストに対応するものがなければ冒険を返す
		for (int modeIdx = g_modeInfoList.Length, i = 0; i < modeIdx; ++i)
		{
			// Linear search of g_modeInfoList; the first matching row wins.
			if (g_modeInfoList[i].mode == mode)
			{
				return g_modeInfoList[i].homeMode;
			}
		}
		return g_modeInfoList[(int)MODE.ADVENTURE].homeMode;
	}

	//!	ホーム・モードに対応したモードの取得
	//!	@param[in]	homeMode	ホーム・モード
	//!	@return		モード
	//!	@note		-
	private MODE GetModeByHomeMode(HomeScene.MODE homeMode)
	{
		//! モードリストに対応するものがなければ冒険を返す
		for (int modeIdx = g_modeInfoList.Length, i = 0; i < modeIdx; ++i)
		{
			// Home modes not in the list return ADVENTURE. If two rows shared a home mode, the
			// first would win.
			if (g_modeInfoList[i].homeMode == homeMode)
			{
				return g_modeInfoList[i].mode;
			}
		}
		return g_modeInfoList[(int)MODE.ADVENTURE].mode;
	}

	//!	モードごとのサブモード数の取得
	//!	@param[in]	mode	モード
	//!	@return		サブモード数
	//!	@note		-
	private int GetSubModeNumByMode(MODE mode)
	{
		switch (mode)
		{
		case MODE.ADVENTURE:
			// ADVENTURE has 4 sub-modes and every other mode has 1, so slot loops visit 4 + 1 + 1
			// + 1 + 1 = 8 slots.
			return (int)ADVSMODE.NUM;
		default:
			break;
		}
		return 1;
	}

	//!	モードごとのサブモードの設定
	//!	@param[in]	mode		モード
	//!	@param[in]	subMode		サブモード
	//!	@return		無し
	//!	@note		-
	private void SetSubModeByMode(MODE mode, int subMode)
	{
		switch (mode)
		{
		case MODE.ADVENTURE:
			// The int is cast without a range check. A value outside 0 to 3 is stored as-is and
			// falls to the default branches of the scene switches.
			advSubMode_ = (ADVSMODE)subMode;
			break;
		default:
			break;
		}
	}

	//!	モードごとのサブモードの取得
	//!	@param[in]	mode	モード
	//!	@return		サブモード
	//!	@note		-
	public int GetSubModeByMode(MODE mode)
	{
		switch (mode)
		{
		case MODE.ADVENTURE:
			// Public view of the committed adventure sub-mode as an int; every other mode reports
			// 0.
			return (int)advSubMode_;
		default:
			break;
		}
		return 0;
	}

	//!	モードごとの次サブモードの設定
	//!	@param[in]	mode		モード
	//!	@param[in]	nextSubMode	次サブモード
	//!	@return		無し
	//!	@note		-
	private void SetNextSubModeByMode(MODE mode, int nextSubMode)
	{
		switch (mode)
		{
		case MODE.ADVENTURE:
			// Only ADVENTURE stores a requested sub-mode. For other modes the request is
			// discarded.
			advNextSubMode_ = (ADVSMODE)nextSubMode;
			break;
		default:
			break;
		}
	}

	//!	モードごとの次サブモードの取得
	//!	@param[in]	mode	モード
	//!	@return		次サブモード
	//!	@note		-
	private int GetNextSubModeByMode(MODE mode)
	{
		switch (mode)
		{
		case MODE.ADVENTURE:
			// Other modes report 0, which matches what GetSubModeByMode reports for them, so
			// Update sees no sub-mode change within those modes.
			return (int)advNextSubMode_;
		default:
			break;
		}
		return 0;
	}

	//!	モードごとのシーンの終了
	//!	@param[in]	mode	モード
	//!	@return		無し
	//!	@note		-
	private void EndSubModeSceneAllByMode(MODE mode)
	{
		switch (mode)
		{
		case MODE.ADVENTURE:
			{
				// Ends each adventure scene that reports busy, whichever is current. townSubScene_
				// is not ended here.
				if ((null != worldMapScene_) && (true == worldMapScene_.IsBusy()))
				{
					worldMapScene_.End();
				}
				if ((null != townScene_) && (true == townScene_.IsBusy()))
				{
					townScene_.End();
				}
				if ((null != shopScene_) && (true == shopScene_.IsBusy()))
				{
					shopScene_.End();
				}
				if ((null != battleScene_) && (true == battleScene_.IsBusy()))
				{
					battleScene_.End();
				}
			}
			break;
		default:
			break;
		}
	}

	//!	モードごとのシーンのUI有効化設定
	//!	@param[in]	mode		モード
	//!	@param[in]	subMode		サブモード
	//!	@param[in]	isEnable	有効化？
	//!	@return		無し
	//!	@note		-
	private void SetSceneUIEnable(MODE mode, int subMode, bool isEnable)
	{
		switch (mode)
		{
		case MODE.ADVENTURE:
			{
				switch ((ADVSMODE)subMode)
				{
				case ADVSMODE.WORLDMAP:
					{
						if (null != worldMapScene_)
						{
							// WORLDMAP pairs the world map with townSubScene_, and TOWN pairs the
							// town scene with it. The same pairing is used for display, operation
							// and update.
							worldMapScene_.SetUIEnable(isEnable);
						}
						if (null != townSubScene_)
						{
							townSubScene_.SetUIEnable(isEnable);
						}
					}
					break;
				case ADVSMODE.TOWN:
					{
						if (null != townScene_)
						{
							townScene_.SetUIEnable(isEnable);
						}
						if (null != townSubScene_)
						{
							townSubScene_.SetUIEnable(isEnable);
						}
					}
					break;
				case ADVSMODE.SHOP:
					{
						if (null != shopScene_)
						{
							shopScene_.SetUIEnable(isEnable);
						}
					}
					break;
				case ADVSMODE.BATTLE:
					{
						if (null != battleScene_)
						{
							battleScene_.SetUIEnable(isEnable);
						}
					}
					break;
				default:
					break;
				}
			}
			break;
		case MODE.TIMELINE:
			{
				// Each non-adventure mode has exactly one scene, so the sub-mode argument is
				// ignored for these.
				if (null != timelineScene_)
				{
					timelineScene_.SetUIEnable(isEnable);
				}
			}
			break;
		case MODE.FOLLOW:
			{
				if (null != followScene_)
				{
					followScene_.SetUIEnable(isEnable);
				}
			}
			break;
		case MODE.INVENTORY:
			{
				if (null != inventoryScene_)
				{
					inventoryScene_.SetUIEnable(isEnable);
				}
			}
			break;
		case MODE.MISC:
			{
				if (null != miscScene_)
				{
					miscScene_.SetUIEnable(isEnable);
				}
			}
			break;
		default:
			break;
		}
	}

	//!	モードごとのシーンの描画設定
	//!	@param[in]	mode		モード
	//!	@param[in]	subMode		サブモード
	//!	@param[in]	isDisp		描画する？
	//!	@return		無し
	//!	@note		描画する場合は遷移演出を行う
	private void SetSceneDisp(MODE mode, int subMode, bool isDisp)
	{
		// Overload that keeps the transition.
		SetSceneDisp(mode, subMode, isDisp, false);
	}

	//!	モードごとのシーンの描画設定
	//!	@param[in]	mode				モード
	//!	@param[in]	subMode				サブモード
	//!	@param[in]	isDisp				描画する？
	//!	@param[in]	isImmediately		即時に処理する？
	//!	@return		無し
	//!	@note		描画する場合は遷移演出を行う。即時の場合は演出なし
	private void SetSceneDisp(MODE mode, int subMode, bool isDisp, bool isImmediately)
	{
		// Same slot-to-scene mapping as SetSceneUIEnable. In a WORLDMAP/TOWN switch, Update hides
		// townSubScene_ immediately and then shows it again through the new sub-mode.
		switch (mode)
		{
		case MODE.ADVENTURE:
			{
				switch ((ADVSMODE)subMode)
				{
				case ADVSMODE.WORLDMAP:
					{
						if (null != worldMapScene_)
						{
							worldMapScene_.SetDisp(isDisp, isImmediately);
						}
						if (null != townSubScene_)
						{
							townSubScene_.SetDisp(isDisp, isImmediately);
						}
					}
					break;
				case ADVSMODE.TOWN:
					{
						if (null != townScene_)
						{
							townScene_.SetDisp(isDisp, isImmediately);
						}
						if (null != townSubScene_)
						{
							townSubScene_.SetDisp(isDisp, isImmediately);
						}
					}
					break;
				case ADVSMODE.SHOP:
					{
						if (null != shopScene_)
						{
							shopScene_.SetDisp(isDisp, isImmediately);
						}
					}
					break;
				case ADVSMODE.BATTLE:
					{
						if (null != battleScene_)
						{
							battleScene_.SetDisp(isDisp, isImmediately);
						}
					}
					break;
				default:
					break;
				}
			}
			break;
		case MODE.TIMELINE:
			{
				if (null != timelineScene_)
				{
					timelineScene_.SetDisp(isDisp, isImmediately);
				}
			}
			break;
		case MODE.FOLLOW:
			{
				if (null != followScene_)
				{
					followScene_.SetDisp(isDisp, isImmediately);
				}
			}
			break;
		case MODE.INVENTORY:
			{
				if (null != inventoryScene_)
				{
					inventoryScene_.SetDisp(isDisp, isImmediately);
				}
			}
			break;
		case MODE.MISC:
			{
				if (null != miscScene_)
				{
					miscScene_.SetDisp(isDisp, isImmediately);
				}
			}
			break;
		default:
			break;
		}
	}

	//!	モードごとのシーンの操作設定
	//!	@param[in]	mode		モード
	//!	@param[in]	subMode		サブモード
	//!	@param[in]	isOperate	操作する？
	//!	@return		無し
	//!	@note		-
	private void SetSceneOperate(MODE mode, int subMode, bool isOperate)
	{
		// Same mapping as SetSceneDisp. Because townSubScene_ is shared, the last call made for
		// WORLDMAP or TOWN decides its state.
		switch (mode)
		{
		case MODE.ADVENTURE:
			{
				switch ((ADVSMODE)subMode)
				{
				case ADVSMODE.WORLDMAP:
					{
						if (null != worldMapScene_)
						{
							worldMapScene_.SetOperate(isOperate);
						}
						if (null != townSubScene_)
						{
							townSubScene_.SetOperate(isOperate);
						}
					}
					break;
				case ADVSMODE.TOWN:
					{
						if (null != townScene_)
						{
							townScene_.SetOperate(isOperate);
						}
						if (null != townSubScene_)
						{
							townSubScene_.SetOperate(isOperate);
						}
					}
					break;
				case ADVSMODE.SHOP:
					{
						if (null != shopScene_)
						{
							shopScene_.SetOperate(isOperate);
						}
					}
					break;
				case ADVSMODE.BATTLE:
					{
						if (null != battleScene_)
						{
							battleScene_.SetOperate(isOperate);
						}
					}
					break;
				default:
					break;
				}
			}
			break; 
		case MODE.TIMELINE:
			{
				if (null != timelineScene_)
				{
					timelineScene_.SetOperate(isOperate);
				}
			}
			break;
		case MODE.FOLLOW:
			{
				if (null != followScene_)
				{
					followScene_.SetOperate(isOperate);
				}
			}
			break;
		case MODE.INVENTORY:
			{
				if (null != inventoryScene_)
				{
					inventoryScene_.SetOperate(isOperate);
				}
			}
			break;
		case MODE.MISC:
			{
				if (null != miscScene_)
				{
					miscScene_.SetOperate(isOperate);
				}
			}
			break;
		default:
			break;
		}
	}

	//!	ナビゲーションバーのモードのセットアップ
	//!	@param[in]	無し
	//!	@return		無し
	//!	@note		-
	private void SetupHomeNaviBarMode()
	{
		// Starts at None, which MISC and any unmatched view keep. Each adventure sub-mode sets a
		// base mode first and then refines it from the most specific view showing, with earlier
		// checks taking priority.
		HomeNaviBar.Mode homeNaviBarMode = HomeNaviBar.Mode.None;

		// Uses the committed mode_ because it runs before the home scene update, so a switch made
		// this frame changes the bar at the next frame.
		int subMode = GetSubModeByMode(mode_);
		switch (mode_)
		{
		case MODE.ADVENTURE:
			{
				switch ((ADVSMODE)subMode)
				{
				case ADVSMODE.WORLDMAP:
					{
						homeNaviBarMode = HomeNaviBar.Mode.WorldMap;
						// Refinement needs both the world map and townSubScene_; otherwise plain
						// WorldMap stays.
						if (null != worldMapScene_ && null != townSubScene_)
						{
							// The party list outranks the floor list, which outranks the world map
							// command view. Within a snapshot, following outranks followable.
							if (townSubScene_.IsPartyListViewing() == true)		//!< パーティリスト
							{
								if (townSubScene_.IsPartyListSnapshotViewing() == true)
								{
									//! スナップショット
									if (true == townSubScene_.IsSnapshotPlayerFollowing())
									{
										homeNaviBarMode = HomeNaviBar.Mode.WorldMapSnapshotFollowing;
									} 
									else if (true == townSubScene_.IsSnapshotPlayerFollowable())
									{
										homeNaviBarMode = HomeNaviBar.Mode.WorldMapSnapshotFollowable;
									} else
									{
										homeNaviBarMode = HomeNaviBar.Mode.WorldMapSnapshot;
									}
								}
								else if (townSubScene_.IsPartyListItemDetailViewing() == true)
								{
									//! アイテム詳細
									if (townSubScene_.IsItemDetailEquipmentViewing() == true)
									{
										homeNaviBarMode = HomeNaviBar.Mode.WorldMapItemDetailEquip;
									} else
									{
										homeNaviBarMode = HomeNaviBar.Mode.WorldMapItemDetail;
									}
								}
								else
								{
									//! パーティ
									homeNaviBarMode = HomeNaviBar.Mode.WorldMapParty;
								}
							}
							else if (townSubScene_.IsFloorListViewing() == true)	//!< フロアリスト
							{
								if (townSubScene_.IsFloorListQuestSelectViewing() == true)
								{
									//! クエスト選択
									homeNaviBarMode = HomeNaviBar.Mode.WorldMapQuestSelect;
								} 
								else if (townSubScene_.IsFloorListQuestDetailViewing() == true)
								{
									//! クエスト詳細
									homeNaviBarMode = HomeNaviBar.Mode.WorldMapQuestDetail;
								} 
								else if (townSubScene_.IsFloorListItemDetailViewing() == true)
								{
									//! アイテム詳細
									homeNaviBarMode = HomeNaviBar.Mode.WorldMapItemDetail;
								}
							}
							else																	//!< コマンド
							{
								// If no command view is showing either, plain WorldMap stays.
								if (worldMapScene_.IsCommandViewing() == true)
								{
									homeNaviBarMode = HomeNaviBar.Mode.WorldMapCommand;
								}
							}
						}
					}
					break;
				case ADVSMODE.TOWN:
					{
						homeNaviBarMode = HomeNaviBar.Mode.Town;
						if (null != townScene_ && null != townSubScene_)
						{
							// In town, snapshot views outrank the party list, floor list and
							// command view. A snapshot view matching none of its three sub-checks
							// keeps plain Town.
							if (townSubScene_.IsSnapshotViewing() == true)			//!< スナップショット系
							{
								 if (townSubScene_.IsSnapshotSnapshotViewing() == true)
								{
									if (true == townSubScene_.IsSnapshotPlayerFollowing())
									{
										homeNaviBarMode = HomeNaviBar.Mode.TownSnapshotFollowing;
									} 
									else if (true == townSubScene_.IsSnapshotPlayerFollowable())
									{
										homeNaviBarMode = HomeNaviBar.Mode.TownSnapshotFollowable;
									} else
									{
										homeNaviBarMode = HomeNaviBar.Mode.TownSnapshot;
									}
								}
								else if (townSubScene_.IsSnapshotEquipmentViewing() == true)
								{
									homeNaviBarMode = HomeNaviBar.Mode.TownEquipment;
								}
								else if (townSubScene_.IsSnapshotItemDetailViewing() == true)
								{
									if (townSubScene_.IsItemDetailEquipmentViewing() == true)
									{
										homeNaviBarMode = HomeNaviBar.Mode.TownItemDetailEquip;
									} else
									{
										homeNaviBarMode = HomeNaviBar.Mode.TownItemDetail;
									}
								}
							}
							else if (townSubScene_.IsPartyListViewing() == true)	//!< パーティリスト
							{
								if (townSubScene_.IsPartyListSnapshotViewing() == true)
								{
									if (true == townSubScene_.IsSnapshotPlayerFollowing())
									{
										homeNaviBarMode = HomeNaviBar.Mode.TownSnapshotFollowing;
									} 
									else if (true == townSubScene_.IsSnapshotPlayerFollowable())
									{
										homeNaviBarMode = HomeNaviBar.Mode.TownSnapshotFollowable;
									} else
									{
										homeNaviBarMode = HomeNaviBar.Mode.TownSnapshot;
									}
								} else
								{
									homeNaviBarMode = HomeNaviBar.Mode.TownParty;
								}
							}
							else if (townSubScene_.IsFloorListViewing() == true)	//!< フロアリスト
							{
								// The dungeon config view belongs to townScene_, yet it outranks
								// the floor list's own views.
								if (townScene_.IsDungeonConfigViewing() == true)
								{
									//! 迷宮情報
									homeNaviBarMode = HomeNaviBar.Mode.TownDungeonConfig;
								} 
								else if (townSubScene_.IsFloorListQuestSelectViewing() == true)
								{
									//! クエスト選択
									homeNaviBarMode = HomeNaviBar.Mode.TownQuestSelect;
								} 
								else if (townSubScene_.IsFloorListQuestDetailViewing() == true)
								{
									//! クエスト詳細
									homeNaviBarMode = HomeNaviBar.Mode.TownQuestDetail;
								} 
								else if (townSubScene_.IsFloorListItemDetailViewing() == true)
								{
									//! アイテム詳細
									homeNaviBarMode = HomeNaviBar.Mode.TownItemDetail;
								}
							}
							else if (townScene_.IsCommandViewing() == true)			//!< コマンド
							{
								// Leavable only outside a dungeon and while the event manager does
								// not disable the world map. Example: outside a dungeon with the
								// world map disabled, this gives TownCommand.
								if ((false == townScene_.IsInDungeon()) && (false == EventManager.disableWorldMap))
								{
									//! 迷宮でなければワールドマップへも移動可能
									homeNaviBarMode = HomeNaviBar.Mode.TownCommandLeavable;
								} else
								{
									homeNaviBarMode = HomeNaviBar.Mode.TownCommand;
								}
							}
						}
					}
					break;
				case ADVSMODE.SHOP:
					{
						homeNaviBarMode = HomeNaviBar.Mode.Shop;
						if (null != shopScene_)
						{
							// Shop views are tested in a fixed priority order and the first match
							// wins. If none is showing, plain Shop stays.
							if (true == shopScene_.IsBlacksmithEnhanceViewing())
							{
								//! 協会 強化
								homeNaviBarMode = HomeNaviBar.Mode.ShopBlacksmithEnhance;
							}
							else if (true == shopScene_.IsBlacksmithDeclineViewing())
							{
								//! 協会 分解
								homeNaviBarMode = HomeNaviBar.Mode.ShopBlacksmithDecline;
							}
							else if (true == shopScene_.IsBlacksmithSynthesizeViewing())
							{
								//! 協会 合成
								homeNaviBarMode = HomeNaviBar.Mode.ShopBlacksmithSynthesize;
							}
							else if (true == shopScene_.IsBazaarBidSelectViewing())
							{
								//! 市場
								homeNaviBarMode = HomeNaviBar.Mode.ShopBazaarBidSelect;
							}
							else if (true == shopScene_.IsBazaarBidSelectFilteredViewing())
							{
								//! 市場 絞込み後
								homeNaviBarMode = HomeNaviBar.Mode.ShopBazaarBidSelectFiltered;
							}
							else if (true == shopScene_.IsBazaarBidSortOrderViewing())
							{
								//! 市場 並び替え
								homeNaviBarMode = HomeNaviBar.Mode.ShopBazaarBidSortOrder;
							}
							else if (true == shopScene_.IsBazaarBidFilterViewing())
							{
								//! 市場 絞込み
								homeNaviBarMode = HomeNaviBar.Mode.ShopBazaarBidFilter;
							}
							else if (true == shopScene_.IsGuildQuestSelectCurrentViewing())
							{
								//! クエスト 選択
								homeNaviBarMode = HomeNaviBar.Mode.ShopGuildQuestSelectCurrent;
							}
							else if (true == shopScene_.IsGuildQuestSelectClearedViewing())
							{
								//! クエスト 選択
								homeNaviBarMode = HomeNaviBar.Mode.ShopGuildQuestSelectCleared;
							}
							else if (true == shopScene_.IsItemDetailViewing())
							{
								//! アイテム詳細(詳細表示時、装備アイテム種別で切り替え)
								if (true == shopScene_.IsItemDetailEquipmentViewing())
								{
									// Item detail splits twice, first by equipment or not and then
									// by whether the bazaar seller can be viewed, giving four
									// modes.
									if (true == shopScene_.IsItemDetailBazaarSellerViewable())
									{
										//! 装備-市場/出品者情報可
										homeNaviBarMode = HomeNaviBar.Mode.ShopItemDetailEquipSellerViewable;
									} else
									{
										//! 装備
										homeNaviBarMode = HomeNaviBar.Mode.ShopItemDetailEquip;
									}
								} else
								{
									if (true == shopScene_.IsItemDetailBazaarSellerViewable())
									{
										//! アイテム-市場/出品者情報可
										homeNaviBarMode = HomeNaviBar.Mode.ShopItemDetailSellerViewable;
									} else
									{
										//! アイテム
										homeNaviBarMode = HomeNaviBar.Mode.ShopItemDetail;
									}
								}
							}
							else if (true == shopScene_.IsCommandViewing())
							{
								homeNaviBarMode = HomeNaviBar.Mode.ShopCommand;
							}
						}
					}
					break;
				case ADVSMODE.BATTLE:
					{
						homeNaviBarMode = HomeNaviBar.Mode.Battle;
						if( null != battleScene_)
						{
							if(true == battleScene_.IsCommandViewing())
							{
								// Travel and normal battles share one three-way split: disabled
								// auto battle first, then auto pilot, then plain command. Example:
								// a travel battle with auto battle disabled gives
								// BattleCommandTravelTraining even if auto pilot is on.
								if (battleScene_.IsTravel() == true)
								{
									//! 移動
									if (battleScene_.IsDisableAutoBattle() == true)
									{
										//! 地霊鉱
										homeNaviBarMode = HomeNaviBar.Mode.BattleCommandTravelTraining;
									}
									else if (battleScene_.IsWithinAutoPilot() == true)
									{
										homeNaviBarMode = HomeNaviBar.Mode.BattleCommandTravelAutoPilot;
									}
									else
									{
										homeNaviBarMode = HomeNaviBar.Mode.BattleCommandTravel;
									}
								}
								else if (battleScene_.IsDisableAutoBattle() == true)
								{
									//! 地霊鉱
									homeNaviBarMode = HomeNaviBar.Mode.BattleCommandTraining;
								}
								else if (battleScene_.IsWithinAutoPilot() == true)
								{
									homeNaviBarMode = HomeNaviBar.Mode.BattleCommandAutoPilot;
								}
								else
								{
									//! バトル
									homeNaviBarMode = HomeNaviBar.Mode.BattleCommand;
								}
							} 
							else if (true == battleScene_.IsItemDetailViewing())
							{
								//! アイテム詳細
								if (true == battleScene_.IsItemDetailEquipmentViewing())
								{
									//! バトル-装備
									homeNaviBarMode = HomeNaviBar.Mode.BattleItemDetailEquip;
								} else
								{
									//! バトル
									homeNaviBarMode = HomeNaviBar.Mode.BattleItemDetail;
								}
							}
						}
					}
					break;
				default:
					break;
				}
			}
			break;
		case MODE.TIMELINE:
			{
				// Once the timeline scene exists it never leaves None; the final else gives plain
				// Timeline.
				if (null != timelineScene_)
				{
					if (true == timelineScene_.IsSnapshotViewing())
					{
						//!	スナップショット
						if (true == timelineScene_.IsSnapshotPlayerFollowing())
						{
							homeNaviBarMode = HomeNaviBar.Mode.TimelineSnapshotFollowing;
						} 
						else if (true == timelineScene_.IsSnapshotPlayerFollowable())
						{
							homeNaviBarMode = HomeNaviBar.Mode.TimelineSnapshotFollowable;
						} else
						{
							homeNaviBarMode = HomeNaviBar.Mode.TimelineSnapshot;
						}
					}
					else if (true == timelineScene_.IsItemDetailViewing())
					{
						//!	アイテム詳細
						if (true == timelineScene_.IsItemDetailEquipmentViewing())
						{
							homeNaviBarMode = HomeNaviBar.Mode.TimelineItemDetailEquip;
						} else
						{
							homeNaviBarMode = HomeNaviBar.Mode.TimelineItemDetail;
						}
					}
					else if (true == timelineScene_.IsEnemyDetailViewing())
					{
						//!	敵キャラ詳細
						homeNaviBarMode = HomeNaviBar.Mode.TimelineEnemyDetail;
					}
					else if (true == timelineScene_.IsTopLevel())
					{
						//!	タイムライン-地脈TOP
						homeNaviBarMode = HomeNaviBar.Mode.TimelineTop;
					}
					else
					{
						//!	タイムライン-地脈
						homeNaviBarMode = HomeNaviBar.Mode.Timeline;
					}
				}
			}
			break;
		case MODE.FOLLOW:
			{
				if (null != followScene_)
				{
					// The follow list and the follower list each branch on top context, then own
					// context, then following, followable or neither, giving eight modes for each
					// list.
					if (true == followScene_.IsFollowListViewing())
					{
						//! フォローリスト
						if (true == followScene_.IsTopContext())
						{
							//! TOP表示
							if (true == followScene_.IsMyContext())
							{
								//! 自分のフォローリスト
								homeNaviBarMode = HomeNaviBar.Mode.FollowMyFollowListTop;
							}
							else
							{
								//! 他人のフォローリスト
								if (true == followScene_.IsContextPlayerFollowing())
								{
									//! フォロー中
									homeNaviBarMode = HomeNaviBar.Mode.FollowOtherFollowListTopFollowing;
								}
								else if (true == followScene_.IsContextPlayerFollowable())
								{
									//! フォロー可能
									homeNaviBarMode = HomeNaviBar.Mode.FollowOtherFollowListTopFollowable;
								}
								else
								{
									//! 未設定
									homeNaviBarMode = HomeNaviBar.Mode.FollowOtherFollowListTop;
								}
							}
						}
						else
						{
							//! 通常
							if (true == followScene_.IsMyContext())
							{
								//! 自分のフォローリスト
								homeNaviBarMode = HomeNaviBar.Mode.FollowMyFollowList;
							}
							else
							{
								//! 他人のフォローリスト
								if (true == followScene_.IsContextPlayerFollowing())
								{
									//! フォロー中
									homeNaviBarMode = HomeNaviBar.Mode.FollowOtherFollowListFollowing;
								}
								else if (true == followScene_.IsContextPlayerFollowable())
								{
									//! フォロー可能
									homeNaviBarMode = HomeNaviBar.Mode.FollowOtherFollowListFollowable;
								}
								else
								{
									//! 未設定
									homeNaviBarMode = HomeNaviBar.Mode.FollowOtherFollowList;
								}
							}
						}
					}
					else if (true == followScene_.IsFollowerListViewing())
					{
						//! フォロワーリスト
						if (true == followScene_.IsTopContext())
						{
							//! TOP表示
							if (true == followScene_.IsMyContext())
							{
								//! 自分のフォロワーリスト
								homeNaviBarMode = HomeNaviBar.Mode.FollowMyFollowerListTop;
							}
							else
							{
								//! 他人のフォロワーリスト
								if (true == followScene_.IsContextPlayerFollowing())
								{
									//! フォロー中
									homeNaviBarMode = HomeNaviBar.Mode.FollowOtherFollowerListTopFollowing;
								}
								else if (true == followScene_.IsContextPlayerFollowable())
								{
									//! フォロー可能
									homeNaviBarMode = HomeNaviBar.Mode.FollowOtherFollowerListTopFollowable;
								}
								else
								{
									//! 未設定
									homeNaviBarMode = HomeNaviBar.Mode.FollowOtherFollowerListTop;
								}
							}
						}
						else
						{
							//! 通常
							if (true == followScene_.IsMyContext())
							{
								//! 自分のフォロワーリスト
								homeNaviBarMode = HomeNaviBar.Mode.FollowMyFollowerList;
							}
							else
							{
								//! 他人のフォロワーリスト
								if (true == followScene_.IsContextPlayerFollowing())
								{
									//! フォロー中
									homeNaviBarMode = HomeNaviBar.Mode.FollowOtherFollowerListFollowing;
								}
								else if (true == followScene_.IsContextPlayerFollowable())
								{
									//! フォロー可能
									homeNaviBarMode = HomeNaviBar.Mode.FollowOtherFollowerListFollowable;
								}
								else
								{
									//! 未設定
									homeNaviBarMode = HomeNaviBar.Mode.FollowOtherFollowerList;
								}
							}
						}
					}
					else if (true == followScene_.IsEditListViewing())
					{
						//! 編集
						homeNaviBarMode = HomeNaviBar.Mode.FollowEdit;
					}
					else if (true == followScene_.IsTimelineListViewing())
					{
						//! 地脈
						if(true == followScene_.IsContextPlayerSendStampProcess())
						{
							//! スタンプ送信中
							if (true == followScene_.IsContextPlayerFollowing())
							{
								// In the timeline list, sending a stamp outranks a follow
								// operation, which outranks the normal state. Each of these splits
								// by following, followable or neither.
								homeNaviBarMode = HomeNaviBar.Mode.FollowTimelineSendStampFollowing;
							}
							else if (true == followScene_.IsContextPlayerFollowable())
							{
								homeNaviBarMode = HomeNaviBar.Mode.FollowTimelineSendStampFollowable;
							}
							else
							{
								homeNaviBarMode = HomeNaviBar.Mode.FollowTimelineSendStamp;
							}
						}
						else if (true == followScene_.IsContextPlayerFollowProcess())
						{
							//! フォロー操作中
							if (true == followScene_.IsContextPlayerFollowing())
							{
								homeNaviBarMode = HomeNaviBar.Mode.FollowTimelineFollowing;
							}
							else if (true == followScene_.IsContextPlayerFollowable())
							{
								homeNaviBarMode = HomeNaviBar.Mode.FollowTimelineFollowable;
							}
							else
							{
								homeNaviBarMode = HomeNaviBar.Mode.FollowTimeline;
							}
						}
						else
						{
							//! 通常
							if (true == followScene_.IsContextPlayerFollowing())
							{
								homeNaviBarMode = HomeNaviBar.Mode.FollowTimelineTransableFollowing;
							}
							else if (true == followScene_.IsContextPlayerFollowable())
							{
								homeNaviBarMode = HomeNaviBar.Mode.FollowTimelineTransableFollowable;
							}
							else
							{
								homeNaviBarMode = HomeNaviBar.Mode.FollowTimelineTransable;
							}
						}
					}
					else if (true == followScene_.IsSearchViewing())
					{
						//! 探す
						homeNaviBarMode = HomeNaviBar.Mode.FollowSearch;
					}
					else if (true == followScene_.IsSnapshotViewing())
					{
						//! スナップショット
						if (true == followScene_.IsSnapshotPlayerFollowing())
						{
							// Outside the list views, snapshot, item detail and enemy detail are
							// checked in that order. A follow scene matching nothing keeps None.
							homeNaviBarMode = HomeNaviBar.Mode.FollowSnapshotFollowing;
						}
						else if (true == followScene_.IsSnapshotPlayerFollowable())
						{
							homeNaviBarMode = HomeNaviBar.Mode.FollowSnapshotFollowable;
						} else
						{
							homeNaviBarMode = HomeNaviBar.Mode.FollowSnapshot;
						}
					}
					else if (true == followScene_.IsItemDetailViewing())
					{
						//! アイテム詳細
						if (true == followScene_.IsItemDetailEquipmentViewing())
						{
							homeNaviBarMode = HomeNaviBar.Mode.FollowItemDetailEquip;
						} else
						{
							homeNaviBarMode = HomeNaviBar.Mode.FollowItemDetail;
						}
					}
					else if (true == followScene_.IsEnemyDetailViewing())
					{
						//! 敵詳細
						homeNaviBarMode = HomeNaviBar.Mode.FollowEnemyDetail;
					}
				}
			}
			break;
		case MODE.INVENTORY:
			{
				if (null != inventoryScene_)
				{
					// An inventory view that is not inventory, snapshot, equipment or item detail
					// keeps None.
					if (true == inventoryScene_.IsInventoryViewing())
					{
						//! インベントリ
						if (true == inventoryScene_.IsInventoryCommandViewing())
						{
							//! コマンド
							homeNaviBarMode = HomeNaviBar.Mode.InventoryCommand;
						}
						else
						{
							homeNaviBarMode = HomeNaviBar.Mode.Inventory;
						}
					}
					else if (true == inventoryScene_.IsSnapshotViewing())
					{
						//! スナップショット
						homeNaviBarMode = HomeNaviBar.Mode.InventorySnapshot;
					}
					else if (true == inventoryScene_.IsEquipmentViewing())
					{
						//! 装備ビュー
						homeNaviBarMode = HomeNaviBar.Mode.InventoryEquipment;
					}
					else if (true == inventoryScene_.IsItemDetailViewing())
					{
						//! アイテム詳細
						if (true == inventoryScene_.IsItemDetailEquipmentViewing())
						{
							homeNaviBarMode = HomeNaviBar.Mode.InventoryItemDetailEquip;
						} else
						{
							homeNaviBarMode = HomeNaviBar.Mode.InventoryItemDetail;
						}
					}
				}
			}
			break;
		case MODE.MISC:
			{
			}
			// MISC always keeps None, and its scene receives no bar button commands either.
			break;
		default:
			break;
		}
		// Applied every frame, even when the mode is unchanged.
		homeScene_.GetHomeNaviBar().SetMode(homeNaviBarMode);
	}

	//!	ナビゲーションバーのボタンコマンドの振り分け
	//!	@param[in]	無し
	//!	@return		無し
	//!	@note		-
	private void DispatchHomeNaviBarResult()
	{
		//! Android 戻るキー処理
		bool isKeyEscapeInput = false;
		// Escape is read only on Android, where Unity reports the device back key as Escape.
		if (Application.platform == RuntimePlatform.Android)
		{
			if (true == Input.GetKeyDown(KeyCode.Escape))
			{
				isKeyEscapeInput = true;
			}
		}

		//! ボタンコマンドの取得
		for (int btnIdx = 0; btnIdx < 28; ++btnIdx)
		{
			//! 各シーンへ
			bool isButtonDecided = homeScene_.GetHomeNaviBar().IsButtonDecide((HomeNaviBar.BTN_ID)btnIdx);
			// Button ID 0 is merged with the Escape input, so on Android the back key acts as
			// button 0 even when the bar reports no press.
			if (0 == btnIdx)
			{
				//! 戻る キー処理
				isButtonDecided |= isKeyEscapeInput;
			}

			// Only the first decided button in index order is handled per frame. ResetAllButton
			// clears every pending press, so another button decided in the same frame is dropped.
			if (true == isButtonDecided)
			{
				//! ボタンコマンドのリセット
				homeScene_.GetHomeNaviBar().ResetAllButton();

				//! 各シーンへ
				DispatchHomeNaviBarButtonCommandToScene(mode_, GetSubModeByMode(mode_), (HomeNaviBar.BTN_ID)btnIdx);
				// Dispatch uses mode_, which Update has not yet replaced this frame, so the
				// command goes to the scene whose bar the user saw.
				break;
			}
		}
	}

	//!	モードに対応したシーンにナビゲーションバーのボタンコマンドを渡す
	//!	@param[in]	mode	モード
	//!	@param[in]	subMode	サブモード
	//!	@param[in]	id		ボタンID
	//!	@return		無し
	//!	@note		-
	private void DispatchHomeNaviBarButtonCommandToScene(MODE mode, int subMode, HomeNaviBar.BTN_ID id)
	{
		// Only the main scene of each sub-mode receives commands; townSubScene_ gets none, and
		// MISC ignores them.
		switch (mode)
		{
		case MODE.ADVENTURE:
			{
				switch ((ADVSMODE)subMode)
				{
				case ADVSMODE.WORLDMAP:
					{
						if (null != worldMapScene_)
						{
							worldMapScene_.DoHomeNaviBarButtonCommand(id);
						}
					}
					break;
				case ADVSMODE.TOWN:
					{
						if (null != townScene_)
						{
							townScene_.DoHomeNaviBarButtonCommand(id);
						}
					}
					break;
				case ADVSMODE.SHOP:
					{
						if (null != shopScene_)
						{
							shopScene_.DoHomeNaviBarButtonCommand(id);
						}
					}
					break;
				case ADVSMODE.BATTLE:
					{
						if (null != battleScene_)
						{
							battleScene_.DoHomeNaviBarButtonCommand(id);
						}
					}
					break;
				default:
					break;
				}
			}
			break;
		case MODE.TIMELINE:
			{
				if (null != timelineScene_)
				{
					timelineScene_.DoHomeNaviBarButtonCommand(id);
				}
			}
			break;
		case MODE.FOLLOW:
			{
				if (null != followScene_)
				{
					followScene_.DoHomeNaviBarButtonCommand(id);
				}
			}
			break;
		case MODE.INVENTORY:
			{
				if (null != inventoryScene_)
				{
					inventoryScene_.DoHomeNaviBarButtonCommand(id);
				}
			}
			break;
		case MODE.MISC:
			{
			}
			break;
		default:
			break;
		}
	}

	//!	モードごとのシーンのクエスト反映
	//!	@param[in]	mode		モード
	//!	@param[in]	subMode		サブモード
	//!	@return		無し
	//!	@note		-
	private void DispatchSceneRefreshQuest(MODE mode, int subMode)
	{
		// Only townSubScene_'s floor-list quests and the shop's quests are refreshed. Battle,
		// timeline, follow and inventory ignore the notice, and MISC falls to the default branch.
		switch (mode)
		{
		case MODE.ADVENTURE:
			{
				switch ((ADVSMODE)subMode)
				{
				case ADVSMODE.WORLDMAP:		//!< ワールドマップ
				case ADVSMODE.TOWN:			//!< 街
					{
						if (null != townSubScene_)
						{
							townSubScene_.RefreshFloorListQuest();
						}
					}
					break;
				case ADVSMODE.SHOP:			//!< お店
					{
						if (null != shopScene_)
						{
							shopScene_.RefreshQuest();
						}
					}
					break;
				case ADVSMODE.BATTLE:		//!< バトル
				default:
					break;
				}
			}
			break;
		case MODE.TIMELINE:		//!< タイムライン
		case MODE.FOLLOW:		//!< フォロー・ユーザー情報
		case MODE.INVENTORY:	//!< イベント・所持品
			{
			}
			break;
		default:
			break;
		}
	}

	//!	モードごとのシーンのアバターモデル反映
	//!	@param[in]	mode		モード
	//!	@param[in]	subMode		サブモード
	//!	@return		無し
	//!	@note		-
	private void DispatchSceneRefreshAvatarModel(MODE mode, int subMode)
	{
		// Shop, battle and MISC ignore the notice. Every other scene refreshes, with townSubScene_
		// reached from both WORLDMAP and TOWN.
		switch (mode)
		{
		case MODE.ADVENTURE:
			{
				switch ((ADVSMODE)subMode)
				{
				case ADVSMODE.WORLDMAP:		//!< ワールドマップ
					{
						if (null != worldMapScene_)
						{
							worldMapScene_.DoRefreshAvatarModel();
						}
						if (null != townSubScene_)
						{
							townSubScene_.DoRefreshAvatarModel();
						}
					}
					break;
				case ADVSMODE.TOWN:			//!< 街
					{
						if (null != townScene_)
						{
							townScene_.DoRefreshAvatarModel();
						}
						if (null != townSubScene_)
						{
							townSubScene_.DoRefreshAvatarModel();
						}
					}
					break;
				case ADVSMODE.SHOP:			//!< お店
					{
					}
					break;
				case ADVSMODE.BATTLE:		//!< バトル
				{
					}
					break;
				default:
					break;
				}
			}
			break;
		case MODE.TIMELINE:		//!< タイムライン
			{
				if (null != timelineScene_)
				{ 
					timelineScene_.DoRefreshAvatarModel();
				}
			}
			break;
		case MODE.FOLLOW:		//!< フォロー・ユーザー情報
			{
				if (null != followScene_)
				{ 
					followScene_.DoRefreshAvatarModel();
				}
			}
			break;
		case MODE.INVENTORY:	//!< イベント・所持品
			{
				if (null != inventoryScene_)
				{ 
					inventoryScene_.DoRefreshAvatarModel();
				}
			}
			break;
		case MODE.MISC:			//!< その他
			{
			}
			break;
		default:
			break;
		}
	}

	//!	モードごとのシーンの更新
	//!	@param[in]	mode		モード
	//!	@param[in]	subMode		サブモード
	//!	@return		無し
	//!	@note		-
	private void UpdateScene(MODE mode, int subMode)
	{
		// For WORLDMAP and TOWN, the main scene is updated before townSubScene_.
		switch (mode)
		{
		case MODE.ADVENTURE:
			{
				switch ((ADVSMODE)subMode)
				{
				case ADVSMODE.WORLDMAP:		//!< ワールドマップ
					{
						if (null != worldMapScene_)
						{
							worldMapScene_.Update();
						}
						if (null != townSubScene_)
						{
							townSubScene_.Update();
						}
					}
					break;
				case ADVSMODE.TOWN:			//!< 街
					{
						if (null != townScene_)
						{
							townScene_.Update();
						}
						if (null != townSubScene_)
						{
							townSubScene_.Update();
						}
					}
					break;
				case ADVSMODE.SHOP:			//!< お店
					{
						if (null != shopScene_)
						{
							shopScene_.Update();
						}
					}
					break;
				case ADVSMODE.BATTLE:		//!< バトル
					{
						if (null != battleScene_)
						{
							battleScene_.Update();
						}
					}
					break;
				default:
					break;
				}
			}
			break;
		case MODE.TIMELINE:		//!< タイムライン
			{
				if (null != timelineScene_)
				{
					timelineScene_.Update();
				}
			}
			break;
		case MODE.FOLLOW:		//!< フォロー・ユーザー情報
			{
				if (null != followScene_)
				{
					followScene_.Update();
				}
			}
			break;
		case MODE.INVENTORY:	//!< イベント・所持品
			{
				if (null != inventoryScene_)
				{
					inventoryScene_.Update();
				}
			}
			break;
		case MODE.MISC:			//!< その他
			{
				if (null != miscScene_)
				{
					miscScene_.Update();
				}
			}
			break;
		default:
			break;
		}
	}

	//!	キー処理
	//!	@param		無し
	//!	@return		無し
	//!	@note		-
	private void ProcKeyOperate()
	{
	}

	//!	スタミナ表示しているか
	//!	@param		無し
	//!	@return		表示しているか
	//!	@note		-
	private bool IsStaminaViewing()
	{
		// Stamina can show only in the world map and town sub-modes. Snapshot or party list views
		// hide it. A floor list shows it only on its floor-select view, and that result skips the
		// dialog and scenario checks.
		switch (mode_)
		{
		case MODE.ADVENTURE:
			{
				switch (advSubMode_)
				{
				case ADVSMODE.WORLDMAP:
				case ADVSMODE.TOWN:
					{
						if (null != townSubScene_)
						{
							if ((townSubScene_.IsSnapshotViewing() == true) ||
								(townSubScene_.IsPartyListViewing() == true))
							{
								return false;
							}
							else if (townSubScene_.IsFloorListViewing() == true)
							{
								return townSubScene_.IsFloorListFloorSelectViewing();
							}
						}

						// When no sub-scene view decides, stamina is hidden while a dialog window
						// is busy or a scenario event is running, and shown otherwise.
						if (DialogWindowMng.GetInstance().IsBusy() || EventManager.IsScenarioRunning())
						{
							return false;
						}
						return true;
					}
				default:
					break;
				}
			}
			break;
		default:
			break;
		}
		return false;
	}
};

}	// namespace Pelrania
