/*
 * Runs the town screen as a per-frame state machine. Update dispatches on state_ through start,
 * network setup, asset loading, a one-time share prompt, object creation and entry, then the
 * interactive Main state and its exits: return to title, dungeon configuration, dungeon start,
 * leaving and unloading. Handlers share flag fields (display, operate, forbid, dialog selection,
 * in-dungeon, auto battle calculating) that SetupDisp turns into display and operate settings for
 * the background, avatars, attendant, townsmen, log, dialog window, eyecatch and menu at the end
 * of every Update. Network callbacks and coroutines advance the state themselves, so several steps
 * only wait for them. While in a dungeon with auto-pilot on, queued battles are simulated in the
 * background under a per-frame time budget.
 */
using solritor;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Debug = solritor.Debug;

namespace Pelrania {

// 村シーンクラスの定義
//
// 村シーンを制御するクラスです。背景画像やキャラクターなどは含まず、見えない手続きを受け持っています。
//
public class TownScene {

	// 定数の定義
	//
	private const float AVATAR_SCALE_STD                      = 0.375f;
	private const float ATTENDANT_SCALE_STD                   = 0.375f;
	private const float BUILDING_SCALE_STD                    = 1.0f;
	private const float FOLLOW_BOX_SIZE                       = 128.0f;
	/// <summary>
	/// Number of ProcAvatarMove frames over which the camera eases onto the operated character. The
	/// same constant is also compared against gold in the stamina recovery step and passed as a
	/// preset number to the stamina recovery dialog, so changing it affects all three.
	/// </summary>
	private const int   FOLLOW_TIME                           = 50;
	
	/// <summary>
	/// Step numbers of ProcDungeonConfig, held in step_. STEP_DNGCFG_END (10) is also reused as the
	/// final step of ProcEnter, ProcReturnToTitle and ProcPostNet, and as sub-step 10 (gold
	/// purchase) of the stamina recovery step, so changing its value changes all of those flows.
	/// </summary>
	private const int   STEP_DNGCFG_START                     = 0;
	private const int   STEP_DNGCFG_TARGET_FLOOR_SELECT       = 1;
	private const int   STEP_DNGCFG_MANUAL_CONFIRM            = 2;
	private const int   STEP_DNGCFG_AUTO_CONFIRM              = 3;
	private const int   STEP_DNGCFG_AUTOPILOT_FLOOR_SELECT    = 4;
	private const int   STEP_DNGCFG_AUTO_MANUAL_CONFIRM       = 5;
	private const int   STEP_DNGCFG_AUTO_STAMINA_SELECT       = 6;
	private const int   STEP_DNGCFG_AUTO_STAMINA_RECOVER      = 7;
	private const int   STEP_DNGCFG_AUTO_STAMINA_RECOVER_CFG  = 8;
	private const int   STEP_DNGCFG_AUTO_STAMINA_SPEND        = 9;
	private const int   STEP_DNGCFG_END                       = 10;

	// 列挙の定義
	//
	private enum OpeMode {
		/// <summary>
		/// Selects which character touch-walking drives: the player's own avatar in Avatar mode,
		/// the attendant in Attendant mode. ProcNet switches to Attendant while a dungeon is
		/// loaded, and the mode also limits which spots open unlimited and whether party
		/// consumables and equipment can be changed.
		/// </summary>
		Avatar,
		Attendant,
		Num,
	}
	
	private enum Result {
		/// <summary>
		/// Destination recorded before entering State.Leave. ProcLeave reads it after the fade to
		/// pick the next sequence, and also uses it to decide whether the BGM stops.
		/// </summary>
		None,
		ToWorldMap,
		ToShop,
		ToBattle,
		Num,
	}
	
	private enum State {
		/// <summary>
		/// Update has a handler for every value except None, Loading and Num. Loading is held while
		/// ProcLoad_coroutine runs, and that coroutine moves on to Enter itself. None means idle,
		/// which IsBusy reports as false.
		/// </summary>
		None,
		Start,
		Net,
		LoadData,
		Feed,
		Load,
		Loading,
		Enter,
		Main,
		ReturnToTitle,
		DungeonConfig,
		PostNet,
		Leave,
		Unload,
		End,
		Num,
	}

	// 外部メソッドの定義
	//
	public void Update() {
		
		// Exactly one handler runs per frame. A state set inside a handler runs its own handler
		// from the next frame, but the Main check below already sees it in the same frame.
		switch (state_) {
		case State.Start:          ProcStart();          break;
		case State.Net:            ProcNet();            break;
		case State.LoadData:       ProcLoadData();       break;
		case State.Feed:           ProcFeed();           break;
		case State.Load:           ProcLoad();           break;
		case State.Enter:          ProcEnter();          break;
		case State.Main:           ProcMain();           break;
		case State.ReturnToTitle:  ProcReturnToTitle();  break;
		case State.DungeonConfig:  ProcDungeonConfig();  break;
		case State.PostNet:        ProcPostNet();        break;
		case State.Leave:          ProcLeave();          break;
		case State.Unload:         ProcUnload();         break;
		case State.End:            ProcEnd();            break;
		}
		
		// 自動戦闘の更新
		if (state_ == State.Main) {
			// Auto battle advances only in Main, so battles queued during loading, dungeon
			// configuration or leaving wait until the scene is back in Main.
			UpdateAutoBattle();
		}
		
		// 表示の設定
		SetupDisp();
	}

	/// <summary>
	/// Resets every field to its idle value without creating any object; objects are built later by
	/// Start and the load states. The town ID first falls back to ClearTown's default and is then
	/// replaced by the stored current location when one exists.
	/// </summary>
	public void Init() {
		townType_ = TownType.None;
		bg_ = null;
		avatarInfoes_ = null;
		attendantInfoes_ = null;
		dlgWin_ = null;
		eyecatch_ = null;
		autoBattle_ = null;
		
		// ステート
		ChangeState(State.None);
		
		// 結果
		SetResult(Result.None);
		
		// 操作モード
		ChangeOperateMode(OpeMode.Avatar);
		
		// 自キャラをカメラが追いかけているかフラグ
		isFollowing_ = false;

		// UI（インタフェース）を保持している全てのオブジェクトをアクティブ化
		SetUIEnable(false);

		// ディスプレイ表示を行っているかフラグ
		SetDisp(false);
		
		// オペレーションを受け付けているかフラグ
		SetOperate(false);
		
		// オペレーションを強制禁止する
		SetForbidOperate(false);
		
		// ダイアログウィンドウ操作中フラグ
		SetDialogSelecting(false);
		
		// ダイアログウィンドウ操作中に情報を見る
		SetDialogSelectingOverInfo(false);
		
		// ダイアログウィンドウ操作中の当たり判定のインデックス
		SetDialogSelectingAtariIndex(0);

		// ダイアログウィンドウ操作時のPlayerIDを格納する変数
		dlgAtariID_ = null;

		// ダンジョンのデータ
		selectDungeonID_ = null;
		
		productID_ = null;
		
		// 予告画面の表示がされているかフラグ
		SetEyecatchViewing(false);
		
		// 自動戦闘の計算中かフラグ
		SetAutoBattleCalculating(false);
		
		// ダンジョン中フラグ
		SetInDungeon(false);
		
		// 全てのアバターモデルを無効にする
		ClearTown();
		// The stored location wins only when it is non-empty, so a null or empty location keeps
		// the default town ID set by ClearTown.
		if (!string.IsNullOrEmpty(TownData.Town.CurrentLocation)) {
			SetTownID(TownData.Town.CurrentLocation);
		}

		SetupDisp();
	}

	/// <summary>
	/// Tears down what the load states built, plus the dialog window, after stopping the BGM.
	/// Unlike ProcUnload it neither unloads the asset bundles nor changes state_. The cast requires
	/// the current sequence to be a TownSeqObj.
	/// </summary>
	public void Term() {

		TownSeqObj    seqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
		seqObj.PlayBGM(false);

		// 朝昼夜イベント管理の強制終了
		EventManager.EndEvent();

		DestroyTagParser();
		
		// 自動戦闘
		DestroyAutoBattle();

		DestroyAttendant();
		DestroyAvatar();
		
		DestroyBg();
		
		// 予告画面
		DestroyEyecatch();

		// ログ
		DestroyLog();

		// ダイアログウィンドウ
		DestroyDialogWindow();
	}

	/// <summary>
	/// Forwards the flag only to the log, dialog window and eyecatch that exist at this moment;
	/// parts created later do not receive it.
	/// </summary>
	public void SetUIEnable(bool isUIEnable) {
		
		// ログ
		if (log_ != null) {
			log_.SetUIEnable(isUIEnable);
		}

		// ダイアログウィンドウ
		if (dlgWin_ != null) {
			dlgWin_.SetUIEnable(isUIEnable);
		}

		// 予告画面
		if (eyecatch_ != null) {
			eyecatch_.SetUIEnable(isUIEnable);
		}
	}

	public void SetDisp(bool isDisp) {
		SetDisp(isDisp, false);
	}

	/// <summary>
	/// Applies the flag at once to the world object and the existing parts, passing isImmediately
	/// through so they can skip their transitions. SetupDisp reapplies isDisp_ every frame anyway,
	/// so this call mainly matters for the immediate switch.
	/// </summary>
	public void SetDisp(bool isDisp, bool isImmediately) {

		// ディスプレイ表示を行なっているか
		isDisp_ = isDisp;
		
		// ワールドを表示する
		if (objectWorld_) {
			objectWorld_.SetActive(isDisp_);
		}

		// ログ
		if (log_ != null) {
			log_.SetDisp(isDisp_, isImmediately);
		}

		// 背景
		if (bg_ != null) {
			bg_.SetDisp(isDisp_, isImmediately);
		}
		
		// ダイアログウィンドウ
		if (dlgWin_ != null) {
			dlgWin_.SetDisp(isDisp_, isImmediately);
		}
		
		// 予告画面
		if (eyecatch_ != null) {
			// The eyecatch is shown only while the scene is displayed and the eyecatch flag is on,
			// so it stays hidden outside dungeons.
			eyecatch_.SetDisp(isDisp_ && IsEyecatchViewing(), isImmediately);
		}

	}
	
	/// <summary>
	/// The background accepts input only when operation is on, not forbidden, and no dialog window,
	/// menu or information view is active. SetupBgDisp recomputes the same expression every frame,
	/// so later changes in those conditions are picked up without calling this again.
	/// </summary>
	public void SetOperate(bool isOperate) {
		
		// オペレーション受付を行なっているか
		isOperate_    = isOperate;

		// 背景のオペレーション受付を行っているか
		if (bg_ != null) {
			bg_.SetOperate(isOperate_ && !isForbidOperate_ && !IsDialogWindowOperating() && !IsMenuOperating() && !IsAnyInfoViewing());
		}
	}
	
	/// <summary>
	/// The forbid flag overrides isOperate_ in every operate expression and also hides the command
	/// menu, but it leaves isOperate_ itself unchanged.
	/// </summary>
	public void SetForbidOperate(bool isForbidOperate) {
		isForbidOperate_ = isForbidOperate;
	}
	
	/// <summary>
	/// When set, ProcTouchOperate resets every spot and avatar button before testing it, so no
	/// touch on them can be decided.
	/// </summary>
	public void SetForbidTouchObject(bool isForbidTouchObject) {
		isForbidTouchObject_ = isForbidTouchObject;
	}
	
	/// <summary>
	/// Besides closing the dialog, resumes and forgets the avatar that a player dialog paused, so
	/// the next touch on any avatar starts from a clean state.
	/// </summary>
	public void CancelDialog() {

		// ダイアログウィンドウをキャンセル
		if (dlgWin_ != null) {
			dlgWin_.CancelDialog();
		}

		// ダイアログ中のフラグを戻す
		SetDialogSelecting(false);

		// 選択したキャラクターの動きを再開させる
		if (selectedAvatar_) {
			selectedAvatar_.Pause(false);
			selectedAvatar_ = null;
		}
	}
	
	/// <summary>
	/// Handles the home navigation bar buttons. RETURN acts as a back button that steps one level
	/// out of whichever sub view is open, checking the snapshot, party list and floor list views in
	/// that order; only the first open view is handled.
	/// </summary>
	public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id) {
		
		TownSeqObj    seqObj    = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
		TownSubScene  townScene = seqObj.GetTownSubScene();
		
		// Leaving for the world map only records the result and state here; the fade and sequence
		// change happen later in ProcLeave.
		if (id == HomeNaviBar.BTN_ID.TO_WORLDMAP) {
			
			// ワールドマップへ
			SetResult(Result.ToWorldMap);
			ChangeState(State.Leave);
			return;
		}
		
		if (id == HomeNaviBar.BTN_ID.RETURN) {
			
			// SnapshotView関係
			if (townScene.IsSnapshotViewing()) {
				
				// An active follow request takes priority over leaving the view: Back first
				// cancels the follow and clears the dialog flag that starting the follow had set.
				if (state_            == State.Main &&
				    townScene.IsFollowProcess() == true) {
					townScene.CancelFollowProcess();
					SetDialogSelecting(false);
				}
				else if (townScene.IsSnapshotSnapshotViewing() == true) {
					townScene.SetSnapshotViewing(false);
				}
				else if (townScene.IsSnapshotEquipmentViewing() == true) {
					townScene.SetSnapshotNextState(TownSubScene.SnapshotState.Snapshot);
				}
				else if (townScene.IsSnapshotItemDetailViewing() == true) {
					townScene.SetSnapshotNextState(townScene.GetSnapshotPrevStateForItemDetail());
				}
			}
				
			// PartyListView関係
			else if (townScene.IsPartyListViewing()) {
				
				if (state_                == State.Main &&
				    townScene.IsFollowProcess() == true) {
					townScene.CancelFollowProcess();
					SetDialogSelecting(false);
				}
				else if (townScene.IsPartyListPartyListViewing() == true) {
					townScene.SetPartyListViewing(false);
				}
				else if (townScene.IsPartyListConsumableViewing() == true) {
					townScene.SetPartyListNextState(TownSubScene.PartyListState.PartyList);
				}
				else if (townScene.IsPartyListSnapshotViewing() == true) {
					townScene.SetPartyListNextState(townScene.GetPartyListPrevStateForSnapshot());
				}
				else if (townScene.IsPartyListEquipmentViewing() == true) {
					townScene.SetPartyListNextState(TownSubScene.PartyListState.Snapshot);
				}
				else if (townScene.IsPartyListItemDetailViewing() == true) {
					townScene.SetPartyListNextState(townScene.GetPartyListPrevStateForItemDetail());
				}
			}
			
			// FloorListView関係
			else if (townScene.IsFloorListViewing()) {
				
				// ダンジョン設定filoorListの設定
				if (state_ == State.DungeonConfig) {
					
					// In dungeon configuration each step goes back to the step that led to it:
					// target floor select closes the list and returns to Main, the confirm dialogs
					// return to target floor select, the auto-pilot dialogs to auto-pilot floor
					// select, and the recover dialogs to their confirm steps. The dialog is
					// cancelled before the step changes so the new step's sub-step 0 starts a
					// fresh dialog.
					if (step_ == STEP_DNGCFG_TARGET_FLOOR_SELECT) {

						// 一覧を閉じる
						townScene.SetFloorListViewing(false);

						// 目標階の選択中に戻ったのだからMainに戻る
						ChangeState(State.Main);
					}

					// 手動戦闘の最終確認
					else if (step_ == STEP_DNGCFG_MANUAL_CONFIRM) {
						
						// ダイアログを抜けて、目標階を選択に戻る
						dlgWin_.CancelDialog();
						SetDialogSelecting(false);
						ChangeStep(STEP_DNGCFG_TARGET_FLOOR_SELECT);
					}

					// 自動戦闘の最終確認
					else if (step_ == STEP_DNGCFG_AUTO_CONFIRM) {	
						
						// ダイアログを抜けて、目標階を選択に戻る
						dlgWin_.CancelDialog();
						SetDialogSelecting(false);
						ChangeStep(STEP_DNGCFG_TARGET_FLOOR_SELECT);
					}

					// 自動戦闘階の設定
					else if (step_ == STEP_DNGCFG_AUTOPILOT_FLOOR_SELECT) {	
						
						// ダイアログを抜けて、目標階を選択に戻る
						dlgWin_.CancelDialog();
						SetDialogSelecting(false);
						// Leaving auto-pilot floor select also resets the list scroll and replays
						// the title message, matching what happens when that step is entered from
						// the auto confirm dialog.
						townScene.ClearFloorListScroll();
						townScene.StartFloorListTitleMessageEnter();
						ChangeStep(STEP_DNGCFG_TARGET_FLOOR_SELECT);
					}

					// 自動戦闘の最終確認
					else if (step_ == STEP_DNGCFG_AUTO_MANUAL_CONFIRM) {
						
						// ダイアログを抜けて、自動戦闘階の選択に戻る
						dlgWin_.CancelDialog();
						SetDialogSelecting(false);
						ChangeStep(STEP_DNGCFG_AUTOPILOT_FLOOR_SELECT);
					}

					// 自動戦闘に必要なスタミナ不足
					else if (step_ == STEP_DNGCFG_AUTO_STAMINA_SELECT) {
						
						// ダイアログを抜けて、自動戦闘階の選択に戻る
						dlgWin_.CancelDialog();
						SetDialogSelecting(false);
						ChangeStep(STEP_DNGCFG_AUTOPILOT_FLOOR_SELECT);
					}

					// スタミナ回復確認
					else if (step_ == STEP_DNGCFG_AUTO_STAMINA_RECOVER) {
						
						// ダイアログを抜けて、自動戦闘の最終確認に戻る
						dlgWin_.CancelDialog();
						SetDialogSelecting(false);
						ChangeStep(STEP_DNGCFG_AUTO_CONFIRM);
					}

					// スタミナ回復前確認
					else if (step_ == STEP_DNGCFG_AUTO_STAMINA_RECOVER_CFG) {
						
						// ダイアログを抜けて、スタミナ不足の確認に戻る
						dlgWin_.CancelDialog();
						SetDialogSelecting(false);
						ChangeStep(STEP_DNGCFG_AUTO_STAMINA_SELECT);
					}
				}
				
				// ダンジョン詳細表示中
				else if (townScene.IsFloorListQuestSelectViewing()) {
					
					// 一覧を閉じる
					townScene.SetFloorListViewing(false);
				}
				// ダンジョン依頼詳細表示中
				else if (townScene.IsFloorListQuestDetailViewing()) {
					
					// 一覧表示状態に戻る
					townScene.SetFloorListNextState(TownSubScene.FloorListState.QuestSelect);
				}
				
				// アイテム詳細表示中
				else if (townScene.IsFloorListItemDetailViewing()) {
					// Outside dungeon configuration the floor list acts as the quest view: Back
					// from the quest list closes it, from a quest detail returns to the quest
					// list, and from an item detail returns to whichever state opened that detail.
					townScene.SetFloorListNextState(townScene.GetFloorListPrevStateForItemDetail());
				}				
			}
			
			return;
		}
		
		// Opens the party list at its top level. Both the current and the next state are set so
		// the view does not transition from a stale state left by an earlier visit.
		if (id == HomeNaviBar.BTN_ID.PARTY) {
			
			// パーティー一覧表示へ（集合）
			townScene.SetupPartyListList();
			townScene.SetPartyListViewing(true);
			townScene.SetPartyListState(TownSubScene.PartyListState.PartyList);
			townScene.SetPartyListNextState(TownSubScene.PartyListState.PartyList);			
			
			// 戦闘中・アテンダント操作中は、パーティリストからアイテムを消耗品リストにセットすることを出来ないようにする
			townScene.SetPartyListConsumableSettable(!(IsInDungeon()) && !(opeMode_ == OpeMode.Attendant));
			
			// 戦闘中・アテンダント操作中は、スナップショットから装備一覧を見れなくする
			townScene.SetSnapshotEquipChangable(!(IsInDungeon()) && !(opeMode_ == OpeMode.Attendant));
			
			return;
		}
		
		// Starts a follow request only in Main and only when none is running. The dialog flag is
		// set with the over-info option so the dialog stays operable while the follow view is
		// open.
		if (id == HomeNaviBar.BTN_ID.FOLLOW) {
			
			// フォロー申請開始
			if (state_ == State.Main &&
			    townScene.IsFollowProcess() == false) {
				SetDialogSelecting(true, true);
				townScene.SetDialogWindow(dlgWin_);
				townScene.StartFollowProcess();
			}
			
			return;
		}
	}
	
	/// <summary>
	/// Rebuilds only the player's own avatar equipment from MyPlayer. Nothing happens before
	/// avatars exist, when the own avatar is absent from the dictionary, or when MyPlayer is null.
	/// </summary>
	public void DoRefreshAvatarModel() {

		// アバターモデルの作り直し
		PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
		if (   avatarInfoes_ != null 
		    && avatarInfoes_.ContainsKey(GameSave.PlayerID)
		    && myPlayer      != null
		    ) {
			avatarInfoes_[GameSave.PlayerID].model.RefreshEquipment(
				myPlayer,
				null
			);
		}
	}

	// ダイアログウィンドウ操作中フラグセット
	//
	private void SetDialogSelecting(bool isDlgSelecting, bool isDlgOverInfo = false) {
		// Setting the selecting flag always rewrites the over-info flag too, defaulting it to
		// false, so callers that need the dialog operable over information views must pass true
		// every time.
		isDlgSelecting_   = isDlgSelecting;
		isDlgOverInfo_    = isDlgOverInfo;
	}

	// ダイアログウィンドウ操作中フラグゲット
	//
	private bool IsDialogSelecting() {
		return isDlgSelecting_;
	}

	// ダイアログウィンドウ操作中に情報を見るフラグセット
	//
	private void SetDialogSelectingOverInfo(bool isDlgOverInfo) {
		isDlgOverInfo_    = isDlgOverInfo;
	}

	// ダイアログウィンドウ操作中に情報を見るフラグゲット
	//
	private bool IsDialogSelectingOverInfo() {
		return isDlgOverInfo_;
	}

	// ダイアログウィンドウ操作中の当たり判定のインデックスをセット
	//
	private void SetDialogSelectingAtariIndex(int atariIndex) {
		dlgAtariIndex_    = atariIndex;
	}

	// ダイアログウィンドウ操作中の当たり判定のインデックスをゲット
	//
	private int GetDialogSelectingAtariIndex() {
		return dlgAtariIndex_;
	}
	
	/// <summary>
	/// True only in Main with operation not forbidden; every other state, including DungeonConfig,
	/// reports false.
	/// </summary>
	public bool IsCommandViewing() {
		
		return state_ == State.Main && !isForbidOperate_;
	}

	public bool IsDungeonConfigViewing() {
		
		return state_ == State.DungeonConfig;
	}

	// 予告画面の表示フラグをセット
	//
	private void SetEyecatchViewing(bool isEyecatchViewing) {
		isEyecatchViewing_ = isEyecatchViewing;
	}

	// 予告画面の表示フラグをゲット
	//
	private bool IsEyecatchViewing() {
		return isEyecatchViewing_;
	}

	// 自動戦闘の計算中かフラグをセット
	//
	private void SetAutoBattleCalculating(bool isAutoBattleCalcing) {
		isAutoBattleCalcing_ = isAutoBattleCalcing;
	}
	
	// 自動戦闘の計算中かフラグをゲット
	//
	private bool IsAutoBattleCalculating() {
		return isAutoBattleCalcing_;
	}

	// ダンジョン中かフラグをセット
	//
	private void SetInDungeon(bool isInDungeon) {
		isInDungeon_ = isInDungeon;
	}

	// ダンジョン中かフラグをゲット
	//
	public bool IsInDungeon() {
		return isInDungeon_;
	}
	
	// メニューを操作中か
	//
	public bool IsMenuOperating() {
		
		TownSeqObj    seqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
		TownSubScene  townScene = seqObj.GetTownSubScene();
		
		return townScene.IsMenuOperating();
	}

	// なんらかの情報を見ているか
	//
	public bool IsAnyInfoViewing() {
		
		TownSeqObj    seqObj   = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
		TownSubScene  townScene = seqObj.GetTownSubScene();
		// A queued log timeline counts as an information view, so the log blocks touches and
		// background operation just like the snapshot, party list and floor list views.
		bool          isExist  = ((log_ != null) && log_.IsLogTimelineExist());

		return (    townScene.IsSnapshotViewing()
			     || townScene.IsPartyListViewing()
			     || townScene.IsFloorListViewing()
			     || isExist
			     );
	}

	// 内部アクセサ
	//
	public TownType townType {
		get { return townType_; }	
	}
	
	// オペレーションの処理
	//
	private void ProcOperate() {
		
		// Called from ProcMain only when isOperate_ is true. Nothing runs while any information
		// view is open or operation is forbidden, so neither touches nor pinches change follow
		// state then.
		if (IsAnyInfoViewing())       return;
		if (isForbidOperate_ == true) return;
		
		// オペレーションの処理（タッチ関連）
		ProcTouchOperate();
		
		// オペレーションの処理（ピンチ関連）
		ProcPinchOperate();
	}
	
	// オペレーションの処理（タッチ関連）
	//
	private void ProcTouchOperate() {

		// Checks touch targets in a fixed priority: map spots, then avatars, then the eyecatch,
		// then the result of an open dialog, then the town menu, and finally walking the operated
		// character. isDecided carries the first hit forward so every later check is skipped for
		// this frame. Without a scroll background nothing is processed.
		ScrollBg  bg = GetScrollBg();
		if (bg == null) {
			return;
		}

		TownSeqObj    seqObj    = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
		TownSubScene  townScene = seqObj.GetTownSubScene();
		bool          isDecided = false;
		
		// アルファ値測定の結果を点に判定に使用する為、常にスクロール完了・ピンチ完了フラグは見る。
		bool          bgMoved   = (bg.IsScrollDone() || bg.IsPinchDone());
		
		// スポットとタッチしているかのチェック
		if (bg_ != null) {
			int atariNum = bg_.GetAtariNum();
			for (int i = 0; i < atariNum; i++) {
				
				AtariButton   atari = bg_.GetAtari(i);
				// Both resets run before IsButtonDecide, so on a forbidden frame or right after a
				// scroll or pinch no spot can be decided.
				if (isForbidTouchObject_ == true) {
					atari.ResetButton();
				}
				if (bgMoved) {
					atari.ResetButton();
				}
				
				if (atari.IsButtonDecide()) {
					
					// 当たり判定リセット
					atari.ResetButton();
					
					// 当たり判定時の効果音再生
					SoundManager.Play("KET01", null, 0.0f);
					
					// スポットタイプ取得
					SpotType    spotType = atari.GetSpotType();

					// 制限フラグを立てる
					bool        isLimited = true;

					// In Avatar mode the six shops, the church and the dungeon are unlimited; in
					// Attendant mode only the six shops are, so the church and dungeon open as
					// limited there. Any spot type not listed stays limited in both modes.
					if (opeMode_ == OpeMode.Avatar) {
						switch (spotType) {
						case     SpotType.GoodsShop :
						case       SpotType.Alchemist :
						case      SpotType.Blacksmith :
						case         SpotType.Bazaar :
						case            SpotType.Bank :
						case           SpotType.Guild :
						case          SpotType.Church :
						case         SpotType.Dungeon :
							isLimited = false;
							break;
						}
					}
					else {
						switch (spotType) {
						case     SpotType.GoodsShop :
						case       SpotType.Alchemist :
						case      SpotType.Blacksmith :
						case         SpotType.Bazaar :
						case            SpotType.Bank :
						case           SpotType.Guild :
							isLimited = false;
							break;
						}
					}
					
					// ダイアログウィンドウ操作中フラグセット
					SetDialogSelecting(true);
					
					// ダイアログウィンドウ操作中の当たり判定のインデックスをセット
					SetDialogSelectingAtariIndex(i);
					
					// ダイアログウィンドウの開始
					StartEnterSpotDialog(i, isLimited);
					
					// スクロール完了・ピンチ完了フラグリセット
					bg.SetScrollDone(false);
					// Clearing the scroll and pinch done flags keeps the finished gesture from
					// resetting buttons or restarting follow on the next frame.
					bg.SetPinchDone(false);
					
					// しばらくの間、キャラクタが歩けないように
					noTouchTime_ = -10.0f;
					
					// 決定フラグを立てる
					isDecided = true;
					
					// 全てのタッチ判定から抜ける
					break;
				}
			}
		}
		
		if (isDecided) {
			
			// 操作を決定した場合は何もしない

		}
		else {
			
			// キャラクタとタッチしているかのチェック
			if (avatarInfoes_ != null) {
				// Every town avatar, including the player's own, is tested each frame; only
				// avatars whose button is decided this frame open a player dialog.
				foreach (KeyValuePair<string, AvatarInfo> pair in avatarInfoes_) {
					
					AvatarInfo  avatarInfo = pair.Value;
					
					AvatarAtari atari = avatarInfo.model.GetAtari(AvatarModel.AtariType.Body);
					if (isForbidTouchObject_ == true) {
						atari.ResetButton();
					}
					if (bgMoved) {
						atari.ResetButton();
					}
					
					// Deciding an avatar pauses it until its dialog ends or is cancelled, stops
					// camera follow, and records its player ID, which the result handling reads
					// once the dialog ends.
					if (atari.IsButtonDecide()) {
						
						// 当たり判定リセット
						atari.ResetButton();
						
						// 当たり判定時の効果音再生
						SoundManager.Play("KET01", null, 0.0f);
						
						// プレイヤーIDをダイアログウィンドウ操作時変数に格納
						string atariID = pair.Key;

						// ダイアログウィンドウ操作中フラグセット
						SetDialogSelecting(true);

						// ダイアログ操作時のPlayerIDを記憶
						// ダイアログ開始終了時にisDlgSelectingフラグがセットされるので、
						// それ以降この変数を操作すること
						dlgAtariID_       = atariID;

						// ダイアログウィンドウの開始
						StartPlayerDialog(atariID);
						
						// 選択したキャラクターの動きを止める
						GameObject  avatarObj = avatarInfo.model.GetGameObject();
						if (avatarObj != null) {
							selectedAvatar_ = avatarObj.GetComponent<AvatarController>();
							if (selectedAvatar_ != null) {
								selectedAvatar_.Pause(true);
							}
						}

						// スクロール完了・ピンチ完了フラグリセット
						bg.SetScrollDone(false);
						bg.SetPinchDone(false);

						// 決定フラグリセット
						bg.SetDecide(false);

						// 自キャラのフォローを終了する
						isFollowing_      = false;
						
						// 決定フラグを立てる
						isDecided = true;
					}
				}
			}
			
			// The eyecatch tap opens the return dialog only in Attendant mode, when no auto battle
			// is being calculated, and unless the current battle is both within the auto-pilot
			// range and overdue. In every case the tap itself is consumed and the scroll, pinch
			// and decide flags are cleared.
			if (isDecided) {
				
				// 操作を決定した場合は何もしない

			}
			else {
				
				// 予告画面部分とタッチしているかのチェック
				if (eyecatch_.IsButtonDecide()) {

					// タッチ判定リセット
					eyecatch_.ResetButton();

					// 当たり判定時の効果音再生
					SoundManager.Play("KET01", null, 0.0f);

					// アテンダント操作中で、自動戦闘の計算中でなければ
					if (   (opeMode_       != OpeMode.Avatar) 
					    && IsAutoBattleCalculating()          == false
					    ) {
						
						// 自動戦闘中にリミットが過ぎている場合はスキップ
						if (   (DungeonMng.GetInstance().IsCurrentBattleWithinAutoPilot() != true)
						    || (DungeonMng.GetInstance().IsCurrentBattleOverdue   () != true)
						    ) {
							
							// ダイアログウィンドウ操作中フラグセット
							SetDialogSelecting(true);

							// ダイアログウィンドウの開始
							StartReturnDungeonDialog();
						}
					}
					
					// スクロール完了・ピンチ完了フラグリセット
					bg.SetScrollDone(false);
					bg.SetPinchDone(false);

					// 決定フラグリセット
					bg.SetDecide(false);
					
					// 決定フラグを立てる
					isDecided = true;
				}
				
				// While a dialog is open, its result is handled once on the frame it ends. Any new
				// touch, scroll or pinch on the background while it is open cancels the dialog
				// instead.
				if (isDecided) {
					
					// 操作を決定した場合は何もしない
					
				}
				else {
					
					// ダイアログウィンドウ操作中かどうかで分岐
					if (IsDialogSelecting()) {
						
						// ダイアログ終了のチェック
						if (dlgWin_.IsDialogEnd()) {

							// For a spot dialog, a decided visit is first offered to decidingSpot
							// and goes ahead when no callback is set or it returns true. Shops and
							// the church record ToShop, set the entry spot and leave the town; the
							// dungeon stores the spot name as the dungeon ID and opens dungeon
							// configuration.
							if (dlgWin_.GetDialogType() == DialogWindow.DlgType.Town_EnterSpot) {

								// 何を押したのか判定
								if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {

									// 当たり判定と現在フロアからスポット情報を取得
									DialogTownEnterSpotParam param = (DialogTownEnterSpotParam)dlgWin_.GetDialogParam();
									SpotType                 spotType  = param.spotType;
									string                   spotName  = param.spotName;
											
									// 確認関数が存在して、リターンが偽でキャンセル
									if ((decidingSpot == null) || (decidingSpot(spotType, spotName) == true)) {

										// クリックしたスポットによってシーン遷移
										selectSpotType_ = spotType;
										// selectSpotType_ is set before the switch so ProcLeave
										// can pass it to ChangeToShop; for any other spot type
										// nothing else changes.
										switch (spotType) {
										case      SpotType.GoodsShop :
										case        SpotType.Alchemist :
										case       SpotType.Blacksmith :
										case          SpotType.Bazaar :
										case             SpotType.Bank :
										case            SpotType.Guild :
										case           SpotType.Church :
											SetResult(Result.ToShop);
											StartPosition.EnterSpot(spotType, string.Empty);
											ChangeState(State.Leave);
											break;
										case          SpotType.Dungeon :
											selectDungeonID_ = spotName;
											ChangeState(State.DungeonConfig);
											break;
										default :
											break;
										}
									}
								}
							}
							else if (dlgWin_.GetDialogType() == DialogWindow.DlgType.Town_Player) {
								// View-status opens the snapshot of the touched player with follow
								// settings available; equipment changes stay disabled inside a
								// dungeon or in Attendant mode.
								if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide_ViewStatus) {

									// ステータスモードに変更し、フォローの設定を可能にする
									townScene.SetSnapshotViewing(true);
									townScene.SetSnapshotState(TownSubScene.SnapshotState.Snapshot);
									townScene.SetSnapshotNextState(TownSubScene.SnapshotState.Snapshot);
									townScene.SetSnapshotEquipChangable(!(IsInDungeon()) && !(opeMode_ == OpeMode.Attendant));
									townScene.SetSnapshotFollowSettable(true);
									townScene.SetupSnapshotPlayerID(dlgAtariID_);
								}
								else if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide_AddToParty) {
									// Add-to-party toggles membership: a member is removed, and a
									// non-member is added only while the party has fewer than 4
									// players. With 4 members a non-member is not added, but the
									// party request below is still sent with the unchanged list.
									if (GameSave.IsPlayerIDValid()) {

										String  atariID   = dlgAtariID_;

										// プレイヤー捜し
										PlayerData  dialogPlayer = PlayerMng.GetInstance().TownPlayers.SearchPlayerByPlayerID(atariID, string.Empty);
										if (dialogPlayer != null)  {

											// パーティからフレンズに変更
											if (PlayerMng.GetInstance().PartyPlayers.ContainsPlayer(atariID)) {
												PlayerMng.GetInstance().PartyPlayers.DeletePlayer(dialogPlayer, false);

												// 装備ステータスの再設定
												dialogPlayer.SetupEquipStatus(true);
 											}

											// フレンズからパーティに変更
											else if (PlayerMng.GetInstance().PartyPlayers.GetPlayerNum() < 4) {
												PlayerMng.GetInstance().PartyPlayers.AddPlayer(dialogPlayer, false);
												PlayerMng.GetInstance().TimelinePlayers.AddPlayer(dialogPlayer, true);
												
												// 装備ステータスの再設定
												dialogPlayer.SetupEquipAndConsumableStatus(true);
											
												// カメラの追従を再開
												FollowingCamera(true);
											}
											
											// サーバーに送る
											if (GameSave.IsPlayerIDValid() && !IsInDungeon()) {
												// The new party is sent to the server and saved
												// locally only outside a dungeon; inside one the
												// change stays in PlayerMng only.
												NetServiceLocator.GetService().SendRequest(
													NetRequestFactory.BuildSetPartyRequest(GameSave.PlayerID, GetPartyPlayerIDs())
												);
												// リプリカのパーティ一覧を保存
												PlayerDataHelper.SaveReplicaParty();
											}

										}
									}
								}
							}
							else if (dlgWin_.GetDialogType() == DialogWindow.DlgType.Town_ReturnDungeon) {

								// ダンジョンから帰る
								ChangeState(State.PostNet);
							}
							
							// ダイアログウィンドウ操作中フラグリセット
							SetDialogSelecting(false);
							
							// 選択したキャラクターの動きを再開させる
							if (selectedAvatar_) {
								selectedAvatar_.Pause(false);
								selectedAvatar_ = null;
							}
							
							// 決定フラグを立てる
							isDecided = true;
						}
						
						// スクロールが開始されたらダイアログキャンセル
						if (bg.IsTouching() == true ||
						    bg.IsScrolling() == true ||
						    bg.IsPinching() == true) {
							// CancelDialog also resumes a paused avatar, so dragging the map away
							// from a player dialog lets that avatar walk again.
							CancelDialog();

							// 決定フラグを立てる
							isDecided = true;
						}
					}
					
					if (isDecided) {
						
						// 操作を決定した場合は何もしない
						
					}
					else {
						
						// メニュー部分の判定
						if (townScene.IsMenuDecide()) {
							
							// フラグリセット
							townScene.ResetMenuDecide();
							
							// 結果を取得
							TownMenu.BTN_ID  resultButtonID = townScene.GetMenuResultButtonID();
							
							// The attendant button only starts a situational message;
							// SetupMenuDisp enables this button only when the attendant's BuBuTips
							// reports that one can start.
							if (resultButtonID == TownMenu.BTN_ID.ATTENDANT) {
								
								BuBuTips  buBuTips = GetAttendantBuBuTips();
								if (buBuTips != null) {
									buBuTips.StartSituationalMessage();
								}

							}
							else if (resultButtonID == TownMenu.BTN_ID.QUEST) {
								
								// ダンジョン依頼を開く
								townScene.SetupFloorListQuest(false);
								// Both floor list states are set to QuestSelect before showing the
								// list, which is the state the RETURN handler closes the list
								// from.
								townScene.SetFloorListState(TownSubScene.FloorListState.QuestSelect);
								townScene.SetFloorListNextState(TownSubScene.FloorListState.QuestSelect);
								townScene.SetFloorListOperate(true);
								townScene.SetFloorListViewing(true);
							}
							
							// スクロール完了・ピンチ完了フラグリセット
							bg.SetScrollDone(false);
							bg.SetPinchDone(false);
							
							// 決定フラグリセット
							bg.SetDecide(false);
							
							// 決定フラグを立てる
							isDecided = true;
						}
						
						// OPE用キャラの移動
						else if (bg.IsTouching()) {
							
							// 移動先取得
							Vector2  touchVec = bg.GetTouchWorldPos();
							
							// 移動していない、もしくは前の移動入力から0.2秒以上経過し、かつ指との距離が30ピクセル以上離れている場合に、
							if (!opeAvatar_.isMoving || ((Time.time - directedTime_ > 0.2f) && (touchVec - opeAvatar_.GetGoalPos2()).sqrMagnitude > 900.0f)) {

								//移動の命令
								if (opeAvatar_.Walk((Vector3)touchVec)) {
									// A new walk command is given when the character is idle, or
									// when at least 0.2 s have passed since the last command and
									// the touch lies more than 30 units from the current goal (900
									// is 30 squared); a touch 20 units from the goal is ignored. A
									// successful command turns follow on if it was off and stamps
									// directedTime_.
									if (!isFollowing_) {
										FollowingCamera(true);
									}
									
									// スクロール完了・ピンチ完了フラグリセット
									bg.SetScrollDone(false);
									bg.SetPinchDone(false);
									
									directedTime_ = Time.time;
								}
							}

							// 決定フラグリセット
							bg.SetDecide(false);
							
							// 決定フラグを立てる
							isDecided = true;
							
							// タッチしてから移動開始までのタイムラグ
							noTouchTime_ = 0.0f;
						}
						else {
							
							// タッチしていない経過時間の計測
							noTouchTime_ += Time.deltaTime;
							
							// タッチしていない状態が一定以上経過したら移動していたら止める
							if (noTouchTime_ > 0.2f) {
								// noTouchTime_ grows only on frames without a touch and is reset
								// to 0 by every touch, so walking stops 0.2 s after release. After
								// a spot tap it starts at -10, so no stop is issued until about
								// 10.2 s of untouched time.
								opeAvatar_.StopWalking();
							}
						}
					}
				}
			}
		}
		
		// 移動中は追跡解除
		if (bg.IsScrollDone() || IsDialogSelecting()) {
			// Follow is dropped whenever a scroll has just finished or a dialog is open, including
			// a dialog opened earlier in this same frame.
			isFollowing_ = false;
		}
	}
	
	// カメラが自キャラを追いかける
	//
	public void FollowingCamera (bool active) {
		// Turning follow on restarts the easing: followCount_ returns to 0 and the current scroll
		// position becomes the start point that ProcAvatarMove blends away from. This path needs
		// the scroll background to exist.
		if (active) {
			ScrollBg  bg = GetScrollBg();
			isFollowing_ = true;
			followCount_ = 0;
			followStartScrollPos_ = bg.GetScrollPos();
		} else {
			isFollowing_ = false;
		}
	}

	// オペレーションの処理（ピンチ関連）
	//
	private void ProcPinchOperate() {
		
		// A finished pinch re-enables follow and consumes the pinch done flag; while the pinch
		// ratio or scroll position is still animating, follow is switched off so ProcAvatarMove
		// leaves the scroll alone.
		ScrollBg  bg = GetScrollBg();
		if (bg == null) {
			return;
		}

		if (bg.IsPinchDone()) {
			
			// ピンチ操作が完了したら「位置を自キャラに戻す」を行う
			FollowingCamera(true);
			bg.SetPinchDone(false);
			
		} else if (bg.isMovingPinchRatio || bg.isMovingScrollPos) {
			
			FollowingCamera(false);
			
		}
		
	}


	
	//==========================================================================

	// ターゲットが画面の中心近くにあるか判定。
	// ターゲットを決める。
	//
	private void TargetInCamera() {

		// After a scroll finishes, checks whether the operated target (own avatar or attendant, by
		// opeMode_) lies in the central part of the display. If not, the operated character walks
		// to 60 units below the scroll centre, unless it is already moving toward a goal inside
		// the 60-unit square around that centre.
		ScrollBg     bg   = GetScrollBg();
		AvatarController  target;
		
		if (opeMode_ == OpeMode.Avatar) {
			target = AvatarController.myAvatar;
		} else {
			target = AvatarController.myAttendant;
		}
		
		if (!bg || !target) {
			return;
		}

		//スクロールしていないとき、ターゲットが、
		//スクロールバーで隠れていたり移動命令したりした時以外の場合に判定
		if(bg.IsScrollDone()){

			//ターゲットが画面の中心近くにいるかの判定の矩形、両端を狭める。
			//例：画面中心に常にターゲットがいるようなとき。
			Rect range  = bg.dispArea;
			range.xMin += 30.0f;
			range.xMax -= 30.0f;
			//回復ボタン用に上下を狭める。
			range.yMax -= 120.0f;
			
			Vector2 center = range.center;
			// The area loses 30 units on both x sides and 120 off yMax, then keeps 60 percent of
			// each size around the reduced centre; a 640 by 960 area becomes 580 by 840 and then
			// 348 by 504.
			range.width = range.width * 0.6f;
			range.height = range.height * 0.6f;
			range.center = center;

			if (!range.Contains(target.transform.localPosition)) {

				range.width = 60.0f;
				range.height = 60.0f;
				range.center = bg.GetScrollPos();
				
				if (!opeAvatar_.isMoving || !range.Contains(target.GetGoalPos2()))
				{
					Vector3  goalPos = bg.GetScrollPos();
					goalPos.y -= 60;
					opeAvatar_.Walk(goalPos);
				}
			}
		}
	}

	// アバターの移動処理
	//
	private void ProcAvatarMove() {

		// Moves the scroll toward the operated character while follow is on and the debug config
		// allows it. The dead zone shrinks linearly from 64 to 0 over FOLLOW_TIME frames while the
		// blend weight rises along a sine from 0 to 1, and the scroll takes only 10 percent of the
		// new target each frame, which smooths the motion.
		ScrollBg  bg = GetScrollBg();
		if (bg == null) {
			return;
		}
		
		if(isFollowing_ && DebugConfigService.GetConfig().FollowCamera)
		{
			followCount_++;
			
			Vector2 pos = bg.GetScrollPos();
			Vector2 posLast = pos;
			//自キャラ画像の位置
			float avaPosX = opeAvatar_.gameObject.transform.localPosition.x;
			float avaPosY = opeAvatar_.gameObject.transform.localPosition.y;
			
			//カメラの目的値（キャラの位置）
			//徐々に近づくようにしている
			
			float posPer;
			if (followCount_ >= FOLLOW_TIME) {
				posPer = 1.0f;
			} else {
				posPer = Mathf.Sin((Mathf.PI/2)*followCount_/FOLLOW_TIME);
			}
			
			// At followCount_ 25 the weight is sin(pi/4), about 0.707, and the dead zone is 32.
			// With the character at x 300, scroll x 0 and start x 0, the target x is (300 - 32) *
			// 0.707, about 189.5, and the scroll moves to 18.95 this frame. From frame 50 on the
			// target is the character position itself.
			float distancePer = 1.0f - followCount_/(float)FOLLOW_TIME;
			if (distancePer < 0) {
				distancePer = 0;
			}
			
			float range = 64.0f * distancePer;
		
			if (avaPosX - pos.x < -range) {
				pos.x = (avaPosX + range) * posPer + followStartScrollPos_.x * (1.0f - posPer);
			} else if (avaPosX - pos.x > range) {
				pos.x = (avaPosX - range) * posPer + followStartScrollPos_.x * (1.0f - posPer);
			}
			
			if (avaPosY - pos.y < -range) {
				pos.y = (avaPosY + range) * posPer + followStartScrollPos_.y * (1.0f - posPer);
			} else if (avaPosY - pos.y > range) {
				pos.y = (avaPosY - range) * posPer + followStartScrollPos_.y * (1.0f - posPer);
			}
		
			//目標はなだらかに動く
			bg.SetScrollPos(pos*0.1f + posLast*0.9f);
		}	
	}

	/// <summary>
	/// Runs at the end of every Update and of Init, pushing the current flags into every part so
	/// changes made by the state handler take effect in the same frame. The background, log and
	/// eyecatch are also updated from here.
	/// </summary>
	private void SetupDisp() {

		// ディスプレイ表示を行なっているか
		if (objectWorld_) {
			objectWorld_.SetActive(isDisp_);
		}
		
		// ログ
		SetupLogDisp();
		
		// 背景
		SetupBgDisp();
		
		// アバター
		SetupAvatarDisp();
		
		// 従者
		SetupAttendantDisp();
		
		// 村人
		SetupTownsmanDisp();
		
		// ダイアログウィンドウ
		SetupDialogWindowDisp();
		
		// 予告画面
		SetupEyecatchDisp();
		
		// メニュー
		SetupMenuDisp();
	}
	
	/// <summary>
	/// Indexed by the integer value of townType_; row 0 is the empty row for TownType.None.
	/// CreateSingleAvatar uses only element 0, as the player's own start point, and places the
	/// avatar randomly when the row is empty.
	/// </summary>
	private static Vector3[][]  g_avatarInitPoses     = new Vector3[][] {
		new Vector3[0],  //if TownType.None
		new Vector3[4] {new Vector3(  0.0f,    0.0f, 0.0f), new Vector3(180.0f, 60.0f, 0.0f), new Vector3( 90.0f, 150.0f, 0.0f), new Vector3(-180.0f, -30.0f, 0.0f)},
		new Vector3[4] {new Vector3(-75.0f,  230.0f, 0.0f), new Vector3(300.0f, 60.0f, 0.0f), new Vector3(  9.0f, 150.0f, 0.0f), new Vector3(-180.0f, -30.0f, 0.0f)},
		new Vector3[4] {new Vector3(  0.0f, -180.0f, 0.0f), new Vector3(300.0f, 60.0f, 0.0f), new Vector3(210.0f, 150.0f, 0.0f), new Vector3(-180.0f, -90.0f, 0.0f)},
	};
	
	/// <summary>
	/// One start point per attendant, indexed first by town type and then by attendant index; the
	/// TownType.None row has no entries.
	/// </summary>
	private static Vector3[][]  g_attendantInitPoses  = new Vector3[][] {
		new Vector3[0],  //if TownType.None
		new Vector3[1] {new Vector3( 60.0f,   30.0f, 0.0f)},
		new Vector3[1] {new Vector3(-20.0f,  190.0f, 0.0f)},
		new Vector3[1] {new Vector3( 60.0f, -210.0f, 0.0f)},
	};
	
	/// <summary>
	/// Static, so it outlives a single scene instance: the arrival telop in ProcStart shows once
	/// per run, or again whenever the town is entered with no spot type.
	/// </summary>
	private static bool  isDispedTownTelop_ = false;
	
	/// <summary>
	/// A class, so dictionary values can be updated in place. pos keeps the start position and is
	/// not kept in sync with walking.
	/// </summary>
	private class AvatarInfo {
		
		// データ
		public AvatarModel model;
		public Vector3     pos;
		public Vector3     dir;
	}
	
	/// <summary>
	/// A struct, so its fields are written through the array index; a foreach copy would not change
	/// the stored element.
	/// </summary>
	private struct AttendantInfo {
		
		// データ
		public AttendantModel model;
		public Vector3        pos;
		public Vector3        dir;
	}

	/// <summary>
	/// Fills the log's shared timeline entry with a party-leave event carrying the player's name
	/// and ID as its two parameters, then registers it. ProcEnter calls this once per leaving
	/// player and waits until the log has shown them all.
	/// </summary>
	private void SetupPartyLeaveLog(PlayerData player) {
        if (log_ == null) return; 

        TimelineData proceed = log_.GetLogTimelineData();
        proceed.PlayerID = GameSave.PlayerID;
        proceed.EventType = TimelineEventType.PartyMemberLeave;
        proceed.Date = System.DateTime.UtcNow;

        proceed.ParamNum = 2;
		
		proceed.Params[0].ParamType = TimelineParamType.PlayerName;
		proceed.Params[0].Value = player.GetActorName();
		
		proceed.Params[1].ParamType = TimelineParamType.PlayerId;
		proceed.Params[1].Value = player.GetActorID();
		
		log_.RegisterLogTimeline();
	}

	/// <summary>
	/// Creates the hit-area and path managers before the background, loading hit-area data from a
	/// path built from the town info; townID "t" with atariName "a" gives "t/bg/a.bin". The new
	/// scroll background is registered with WorldController and touch scrolling on it is forbidden.
	/// </summary>
	private void CreateBg() {
		
		// ディスプレイ系を消す
		DestroyBg();
		
		// 当たり判定系管理オブジェクトの作成
		TownDataHelper.TownInfo  townInfo = 
			TownDataHelper.SearchTownInfoByTownType(townType_);
		TownAtariMng.Create();
		TownAtariMng.GetInstance().Load(townInfo.townID + "/bg/" + townInfo.atariName + ".bin");
		TownPathMng.Create();
		
		// 背景
		bg_ = new TownBg(townType_);
		Debug.Assert(bg_ != null);
		
		// スクロール値管理クラスのセット
		WorldController.SetScrollBg(bg_.GetScrollBg());
		bg_.GetScrollBg().ForbidTouchScroll(true);
	}

	/// <summary>
	/// Builds one avatar per town player, skipping party members while in a dungeon. Random walkers
	/// are confined to the background's full size centred on the origin, or to a 2048-unit square
	/// without a background, so CreateBg must run first.
	/// </summary>
	private void CreateAvatar() {
		
		// ディスプレイ系を消す
		DestroyAvatar();
		
		// 各アバター
		avatarInfoes_ = new Dictionary<string, AvatarInfo>();
		Debug.Assert(avatarInfoes_ != null);

		Rect  randomWalkArea;
		ScrollBg  bg = GetScrollBg();
		if (bg != null) {
			float w = bg.GetBgSize().x;
			float h = bg.GetBgSize().y;
			randomWalkArea = new Rect(-w*0.5f, -h*0.5f, w, h);
		} else {
			randomWalkArea = new Rect(-1024, -1024, 2048, 2048);
		}
		
		foreach (string playerID in PlayerMng.GetInstance().TownPlayers.GetPlayerIDList()) {
            if (    IsInDungeon() == true 
                 && PlayerMng.GetInstance().PartyPlayers.ContainsPlayer (playerID) == true) 
            {
                continue;
            }

			// 視界内のプレイヤーを取得
			PlayerData  player  = PlayerMng.GetInstance().TownPlayers.SearchPlayerByPlayerID(playerID, string.Empty);
			
			AvatarInfo  avatarInfo = CreateSingleAvatar(player, randomWalkArea, true);
			avatarInfoes_.Add(player.PlayerID, avatarInfo);
		}
		
	}
	
	/// <summary>
	/// The player's own avatar starts at the town's first preset point; every other avatar retries
	/// random integer points in -1024..1023 until the hit-area manager reports a free one, so this
	/// loop ends only when such a point exists. Avatars placed left of x 0 start facing +x.
	/// </summary>
	private AvatarInfo CreateSingleAvatar(PlayerData player, Rect randomWalkArea, bool isApplyFaceDataToModel) {

		AvatarInfo  avatarInfo = new AvatarInfo();
		
		// プレイヤー生成
		
		bool  isSelf = (player.PlayerID == GameSave.PlayerID);
		
		avatarInfo.pos = Vector3.zero;
		if (isSelf && g_avatarInitPoses[(int)townType_].Length > 0) {
			avatarInfo.pos = g_avatarInitPoses[(int)townType_][0];
		}else{
			while (true) {
				int  posX = UnityEngine.Random.Range(0, 2048) - 1024;
				int  posY = UnityEngine.Random.Range(0, 2048) - 1024;
				if (TownAtariMng.GetInstance().IsAtari(posX, posY) == false) {
					avatarInfo.pos = new Vector3((float)posX, (float)posY, 0.0f);
					break;
				}
			}
		}
		
		avatarInfo.dir = Vector3.zero;
		if (avatarInfo.pos.x < 0.0f) {
			avatarInfo.dir = new Vector3(1.0f, 0.0f, 0.0f);
		}

		// Avatars created after the player's own one receive its model as a shared source; those
		// created before it get null, so the order of the town player list matters.
		bool      isSecondary    = ((isSelf != true) && avatarInfoes_.ContainsKey(GameSave.PlayerID));
		avatarInfo.model = new AvatarModel(
			player,
			isSecondary ? avatarInfoes_[GameSave.PlayerID].model : null,
			8
		);
		
		Debug.Assert(avatarInfo.model != null);

		GameObject    avatarObj      = avatarInfo.model.GetGameObject();
		avatarObj.name              += player.Name;
		
		if (objectWorld_) {
			avatarObj.transform.parent = objectWorld_.transform;
		}
	
		// 顔データの設定
		if (isApplyFaceDataToModel == true) {
			avatarInfo.model.SetFaceData(player.FaceData);
		}

		avatarInfo.model.StartAnim(AvatarModel.AnimType.Wait, 0);
		avatarInfo.model.GetSprite().TickAnim(UnityEngine.Random.Range(0, 60), false);    //各キャラをずらす

		avatarInfo.model.AddAtari(
			isSecondary ? avatarInfoes_[GameSave.PlayerID].model : null,
			AvatarModel.AtariSetType.Normal
		);
		avatarInfo.model.SetDir(avatarInfo.dir);

		AvatarController  controller  = avatarObj.AddComponent<AvatarController>();
		controller.SetAvatarModel(avatarInfo.model);
		controller.playerID = player.PlayerID;
		// Only the own avatar in Avatar mode becomes opeAvatar_ and receives a trigger collider
		// and a weightless, non-rotating body; every other avatar auto-walks inside
		// randomWalkArea.
		if (isSelf) {
			
			// フィールド内でのタグを設定する
			controller.SetTag("MyAvatar");
			
			if (opeMode_ == OpeMode.Avatar) {
				
				// OPE用自キャラ
				opeAvatar_ = controller;
				
				Rigidbody2D  rigidbody  = avatarObj.AddComponent<Rigidbody2D>();
				rigidbody.gravityScale  = 0.0f;              // 重力を相殺
				rigidbody.fixedAngle    = true;              // 回転を禁止
				
				BoxCollider2D  collider = avatarObj.AddComponent<BoxCollider2D>();
				collider.isTrigger      = true;              // 当たり判定を外部に通知するか
				collider.size           = new Vector2(100.0f, 60.0f);

			}
		}
		else {
			controller.AutoWalk(randomWalkArea);
		}
		
		avatarInfo.model.SetPos(avatarInfo.pos);
		avatarInfo.model.SetScale(new Vector3(0.375f, 0.375f, 1.0f));
		avatarInfo.model.SetFaceOffset(Vector3.zero);
		avatarInfo.model.SetShadowOffset(Vector3.zero);
		avatarInfo.model.Update();
	
		return avatarInfo;
	}

	/// <summary>
	/// Always creates exactly one attendant. It becomes opeAvatar_ in Attendant mode and follows
	/// automatically otherwise; unlike avatars it always gets the body and trigger collider, and it
	/// carries the BuBuTips that GetAttendantBuBuTips looks up on its root object.
	/// </summary>
	private void CreateAttendant() {
		
		// ディスプレイ系を消す
		DestroyAttendant();
		
		// 従者の数
		attendantNum_       = 1;
		
		// 付き人
		attendantInfoes_    = new AttendantInfo[attendantNum_];
		Debug.Assert(attendantInfoes_ != null);
		
		for (int i = 0; i < attendantNum_; i++) {
			
			// 従者生成
			attendantInfoes_[i].model = new AttendantModel(
				string.Empty,
				i == 0 ? null : attendantInfoes_[0].model,
				8
			);
			Debug.Assert(attendantInfoes_[i].model != null);
			
			attendantInfoes_[i].model.StartAnim(AttendantModel.AnimType.Wait);
			attendantInfoes_[i].model.GetSprite().TickAnim(UnityEngine.Random.Range(0, 60), false);    //各キャラをずらす

			attendantInfoes_[i].model.AddAtari(null);
			attendantInfoes_[i].pos   = g_attendantInitPoses[(int)townType_][i];
			attendantInfoes_[i].dir   = Vector3.zero;
			if (attendantInfoes_[i].pos.x < 0.0f) {
				attendantInfoes_[i].dir = new Vector3(1.0f, 0.0f, 0.0f);
			}

			GameObject    attObj = attendantInfoes_[i].model.GetSprite().FindGameObject("root");
			if (objectWorld_) {
				attObj.transform.parent = objectWorld_.transform;
			}
			
			// エージェントをくっつける
			AvatarController  controller = attObj.AddComponent<AvatarController>();
			controller.SetAvatarModel(attendantInfoes_[i].model);
			
			// フィールド内でのタグを設定する
			controller.SetTag("MyAttendant");
			
			// ふきだし君をくっつける
			attObj.AddComponent<BuBuTips>();
			
			if (opeMode_ == OpeMode.Attendant) {
				
				// OPE用の従者
				opeAvatar_ = controller;
				
			}
			else {
				
				// 従者は自動で歩く
				controller.AutoAttendant();
			}
			
			Rigidbody2D  rigidbody = attObj.AddComponent<Rigidbody2D>();
			rigidbody.gravityScale = 0.0f;              // 重力を相殺
			rigidbody.fixedAngle   = true;              // 回転を禁止
			
			BoxCollider2D  collider = attObj.AddComponent<BoxCollider2D>();
			collider.isTrigger      = true;              // 当たり判定を外部に通知するか
			collider.size           = new Vector2(100.0f, 60.0f);
			
			attendantInfoes_[i].model.SetPos(attendantInfoes_[i].pos);
			attendantInfoes_[i].model.SetDir(attendantInfoes_[i].dir);
			attendantInfoes_[i].model.SetScale(new Vector3(0.375f, 0.375f, 1.0f));
			attendantInfoes_[i].model.Update();
		}
	}

	/// <summary>
	/// Each Create method destroys its previous instance first, so calling it twice leaves a single
	/// live object.
	/// </summary>
	private void CreateLog() {
		
		DestroyLog();
		
		log_ = new ActionLog();
		Debug.Assert(log_ != null);
	}
	
	private void CreateDialogWindow() {
		
		DestroyDialogWindow();
		
		// ダイアログウィンドウクラスのインスタンス生成
		dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow(8, string.Empty);
		Debug.Assert(dlgWin_ != null);
	}

	/// <summary>
	/// Reads the in-dungeon flag and dungeon ID that ProcNet sets, so it must run after ProcNet;
	/// outside a dungeon the default background type is used.
	/// </summary>
	private void CreateEyecatch() {
		
		DestroyEyecatch();
		
		//デフォルトで洞窟を表示する。
		BattleBgType bgType  = BattleBgType.Nappar_SeasideGrotto;
		
		//ダンジョン中なら開いているダンジョンから背景取得
		if (IsInDungeon()) {
			bgType  = BattleDataHelper.SearchBattleBgInfoByDungeonID(selectDungeonID_).bgType;
		}
		
		// 予告画面クラスのインスタンス生成
		eyecatch_ = new BattleEyecatch (
			BattleEyecatch.Mode.Town,
			bgType
		);
		Debug.Assert(eyecatch_ != null);
	}

	/// <summary>
	/// The path and hit-area managers are destroyed even when no background exists.
	/// </summary>
	private void DestroyBg() {
		if (bg_ != null) {
			bg_.PreDestroy();
			bg_ = null;
		}
		
		TownPathMng.Destroy();
		TownAtariMng.Destroy();
	}
	
	private void DestroyAvatar() {
		
		if (avatarInfoes_ != null) {
			
			foreach (AvatarInfo avatarInfo in avatarInfoes_.Values) {
				if (avatarInfo.model != null) {
					avatarInfo.model.PreDestroy();
					avatarInfo.model = null;
				}
			}
			avatarInfoes_ = null;
		}
	}
	
	private void DestroyAttendant() {
		
		if (attendantInfoes_ != null) {
			
			// Models are released from the last index down, and the array is dropped afterwards.
			for (int i = attendantNum_ - 1; i >= 0; i--) {
				if (attendantInfoes_[i].model != null) {
					attendantInfoes_[i].model.PreDestroy();
					attendantInfoes_[i].model = null;
				}
			}
			attendantInfoes_ = null;
		}
	}
	
	private void DestroyLog() {
		
		if (log_ != null) {
			log_.PreDestroy();
			log_ = null;
		}
	}
	
	private void DestroyDialogWindow() {
		
		if (dlgWin_ != null) {
			DialogWindowMng.GetInstance().DestroyDialogWindow(dlgWin_);
			dlgWin_ = null;
		}
	}

	private void DestroyEyecatch() {
		if (eyecatch_ != null) {
			eyecatch_.PreDestroy();
			eyecatch_ = null;
		}
	}

	private void SetupBgDisp() {
		
		// 背景
		if (bg_ != null) {
			bg_.SetDisp(isDisp_);
			bg_.SetOperate(isOperate_ && !isForbidOperate_ && !IsDialogWindowOperating() && !IsMenuOperating() && !IsAnyInfoViewing());
			bg_.Update();
		}
	}
	
	private void SetupAvatarDisp() {
		
		// 各アバター
		if (avatarInfoes_ != null) {
			foreach (AvatarInfo avatarInfo in avatarInfoes_.Values) {
				// Avatar and attendant operation also requires state Main, so they ignore touches
				// during loading, configuration and leaving; unlike the background expression, an
				// open menu does not block them.
				avatarInfo.model.SetOperate(isOperate_ && !isForbidOperate_ && !IsDialogWindowOperating() && !IsAnyInfoViewing() && (state_ == State.Main));  //メニュー操作中でなければ操作可能
			}
		}
	}
	
	private void SetupAttendantDisp() {
		
		// 付き人
		if (attendantInfoes_ != null) {
			foreach (AttendantInfo attendantInfo in attendantInfoes_) {
				attendantInfo.model.SetOperate(isOperate_ && !isForbidOperate_ && !IsDialogWindowOperating() && !IsAnyInfoViewing() && (state_ == State.Main));  //メニュー操作中でなければ操作可能
			}
		}
	}
	
	/// <summary>
	/// Returns the BuBuTips on the first attendant's root object, or null before attendants exist.
	/// </summary>
	private BuBuTips GetAttendantBuBuTips() {
		
		// 付き人
		BuBuTips  bubu = null;
		if (attendantInfoes_ != null) {
			if (attendantNum_ > 0) {
				GameObject  attObj = attendantInfoes_[0].model.GetSprite().FindGameObject("root");
				if (attObj != null) {
					bubu = attObj.GetComponent<BuBuTips>();
				}
			}
		}
		return bubu;
	}
	
	/// <summary>
	/// Townsmen use the same gate as avatars except that dialog state is not checked.
	/// </summary>
	private void SetupTownsmanDisp() {

		// 村人たちのオペレーションフラグを設定する。
		Townsman.SetOperateAll(isOperate_ && !isForbidOperate_ && !IsAnyInfoViewing() && state_ == State.Main);
	}
	
	private void SetupLogDisp() {
		
		// ログ
		if (log_ != null) {
			log_.SetDisp(isDisp_);
			log_.SetOperate(isOperate_);
			log_.Update();
		}
	}

	/// <summary>
	/// A dialog opened with the over-info flag stays operable while information views are open;
	/// otherwise any information view blocks it. Scale is recomputed every frame so it follows
	/// pinch zoom.
	/// </summary>
	private void SetupDialogWindowDisp() {
		
		// ダイアログウィンドウ
		if (dlgWin_ != null) {
			dlgWin_.SetDisp(isDisp_);
			if (IsDialogSelecting() && IsDialogSelectingOverInfo()) {
				dlgWin_.SetOperate(isOperate_ && !isForbidOperate_);
			}
			else {
				dlgWin_.SetOperate(isOperate_ && !isForbidOperate_ && !IsAnyInfoViewing());
			}
			float  scaleRatio = CalcDialogWindowScaleRatio();
			dlgWin_.SetScale(new Vector3(scaleRatio, scaleRatio, 1.0f));
		}
	}

	private bool IsDialogWindowOperating() {
		
		
		// ダイアログウィンドウ操作中か
		return DialogWindowMng.GetInstance().IsOperating();
	}
	
	/// <summary>
	/// Layer 8 dialogs live in the town field and scale with the pinch ratio, times the screen-inch
	/// factor in Main; layer 0 dialogs use the screen-inch factor unless full width. A pinch ratio
	/// of 0.8 in Main with a factor of 1.25 gives 1.0. A layer 8 dialog without a scroll
	/// background, or any full-width dialog, gets 1.
	/// </summary>
	private float CalcDialogWindowScaleRatio() {
		
        if (dlgWin_.GetLayer() == 8) {
            ScrollBg    bg       = GetScrollBg();
			if (bg != null) {
				float   pinchSize      = bg.GetPinchRatio();
				// 村フィールドの場合は、縮尺が変わっているので、それ分縮小して表示させる
				if (state_ == State.Main) {
					pinchSize *= GameConst.scaleByScreenInch;
				}
				return pinchSize;
			}
        }
		else {
			if (dlgWin_.IsFullWidth() != true) {
				return GameConst.scaleByScreenInch;
			}
		}

		return 1.0f;
	}

	/// <summary>
	/// The eyecatch accepts input only while it is being viewed, in addition to the normal operate
	/// gate.
	/// </summary>
	private void SetupEyecatchDisp() {
		if (eyecatch_ != null) {
			eyecatch_.SetDisp(isDisp_ && IsEyecatchViewing());
			eyecatch_.SetOperate(isOperate_ && !isForbidOperate_ && IsEyecatchViewing());
			eyecatch_.Update();
		}
	}

	// 自動戦闘管理オブジェクトの作成
	//
	private void CreateAutoBattle() {
		
		// 一旦破棄
		DestroyAutoBattle();

		// The battle scene is initialised hidden and is driven only through
		// StartAutoBattle_coroutine.
		autoBattle_  = new BattleScene();
		Debug.Assert(autoBattle_ != null);

		autoBattle_.Init();
		autoBattle_.SetDisp(false);
	}

	// 自動戦闘管理オブジェクトの破棄
	//
	private void DestroyAutoBattle() {
		
		if (autoBattle_ != null) {
			autoBattle_.Term();
			autoBattle_  = null;
		}
	}

	// 自動戦闘の更新判定
	//
	private void UpdateAutoBattle() {
		
		// ダンジョン中で自動戦闘かチェック
		if (IsInDungeon() && DungeonMng.GetInstance().IsAuto() && autoBattle_ != null) {
			
			// NOTE: 2013/02/26 v1.1.1 以降は、複数の戦闘が一気に消化されていた。
			// うまくフレームの余剰時間がとれていないので、下層から
			// リミットタイムを設けて、処理を分割するように変更を行った。
			// startTime と deltaTime の値の調整を手動で行う。
			float startTime = Time.realtimeSinceStartup;
			// StartCoroutine runs the coroutine synchronously up to its first yield, so a battle
			// that finishes within the budget clears the calculating flag before this loop tests
			// again, and the next overdue battle starts in the same frame. Every coroutine started
			// here receives the same startTime, so the 0.01 s budget covers the whole batch of the
			// frame.
			while (IsAutoBattleCalculating() == false &&
			       DungeonMng.GetInstance().IsCurrentBattleWithinAutoPilot() && 
			       DungeonMng.GetInstance().IsCurrentBattleOverdue()) {
				SetAutoBattleCalculating(true);
				GameMain.inst.StartCoroutine(StartAutoBattle_coroutine(startTime, 0.01f));
			}
		}
	}
	
	// 自動戦闘の開始
	//
	private IEnumerator StartAutoBattle_coroutine(float startTime, float deltaTime) {
		
		// スリープを無効
		Sleep.Disable(0.0f);
		
		// 戦闘開始日時を揺さぶるように設定
		DungeonMng.GetInstance().Recorder.SetCamouflageDateTime(DungeonMng.GetInstance().GetCurrentBattleEndDateTime());
		DungeonMng.GetInstance().Recorder.SetCamouflage(true);
		DungeonMng.GetInstance().LocalRecorder.SetCamouflageDateTime(DungeonMng.GetInstance().GetCurrentBattleEndDateTime());
		DungeonMng.GetInstance().LocalRecorder.SetCamouflage(true);
		
		// 開始
		autoBattle_.Start();
		
		// 更新
		autoBattle_.UpdateForAutoBattle();
	
		// 戦闘終了まで待機
		while (autoBattle_.IsBattleEnd() == false) {
			
			// リミットタイムを設ける
			float dT = Time.realtimeSinceStartup - startTime;
			// The battle is stepped repeatedly and yields a frame only after more than deltaTime
			// has passed since startTime; a negative difference also yields. After resuming, the
			// budget is measured from the new time.
			if ((dT > deltaTime) || (dT < 0.0f)) {
				yield return null;
				startTime = Time.realtimeSinceStartup;
			}

			// 更新
			autoBattle_.UpdateForAutoBattle();
		}
		
		// 次の戦闘がリミットが過ぎているかどうか
		bool  isNextBattleOverdue = false;

		// 次の戦闘に行く時は、ダンジョン進行データのみ更新
		if (autoBattle_.GetBattleResult() == BattleResult.Win) {

			// Winning the last battle, or losing any battle, finishes the run; winning an earlier
			// battle advances to the next battle at turn 0 and checks whether that battle is
			// already overdue. Progress is saved and sent to the server unless the next battle is
			// overdue, in which case it is only set up locally.
			if (DungeonMng.GetInstance().IsCurrentBattleLastBattle() == true) {

				// ダンジョン進行管理のバトル終了フラグを立てる
				DungeonMng.GetInstance().SetFinish(true);
				DungeonMng.GetInstance().SetWin(true);
			}
			else {
				
				// 戦闘を次へ進める
				int  battleIndex = DungeonMng.GetInstance().GetCurrentBattleIndex();
				isNextBattleOverdue       = DungeonMng.GetInstance().IsBattleOverdue(battleIndex + 1);
				DungeonMng.GetInstance().SetCurrentBattleIndex(battleIndex + 1);
				DungeonMng.GetInstance().SetCurrentTurnIndex(0);
			}
		}
		else {

			// ダンジョン進行管理のバトル終了フラグを立てる
			DungeonMng.GetInstance().SetFinish(true);
			DungeonMng.GetInstance().SetWin(false);
		}
		
		// リミットが過ぎていない場合はセーブする
		if (isNextBattleOverdue != true) {
			
		    // 2014/11/26：DBへの保存処理前に、ドロップとタイムラインを保存する
			autoBattle_.SaveDungeonProgress(false, (autoBattle_.GetBattleResult() == BattleResult.Win));
			
			// 取得経験値をセットしてローカルのアイテム作成日時も作成する
			TimelineDataHelper.ParseCurrentRecordsAndAddToReceiveTimelines();

			// 進行データ + アイテム作成日時のセーブのリクエスト投げる
			NetServiceLocator.GetService().SendRequest(
				NetRequestFactory.BuildSaveDungeonProgressRequest()
			);
		}
		else {			
			// 再起動しても大丈夫なようにローカルに保存
			autoBattle_.SetupDungeonProgress(false, (autoBattle_.GetBattleResult() == BattleResult.Win));
		}
		
		// 終了処理
		autoBattle_.EndForAutoBattle();

		// 改変の停止フラグを立てる
		DungeonMng.GetInstance().Recorder.SetCamouflage(false);	
		// The calculating flag is cleared last, after saving is requested, the eyecatch is marked
		// calculated and sleep is re-enabled, so ProcLeave and ProcReturnToTitle, which wait on
		// this flag, proceed only after all of it.
		DungeonMng.GetInstance().LocalRecorder.SetCamouflage(false);	
		
		// 最後まで終了したらフラグセット
		if (eyecatch_ != null) {
			//リザルト画面を出す
			eyecatch_.SetCalculated(true);
		}
		
		// スリープを許可
		Sleep.Enable(10.0f);
		
		// 最後まで終了したらフラグセット
		SetAutoBattleCalculating(false);
	}

	// メニュー表示の設定
	//
	private void SetupMenuDisp() {
		
		// The menu shows only in Main, not forbidden, with no busy dialog and no party or floor
		// list open; an open snapshot view does not hide it. The attendant button is shown and
		// operable only when its BuBuTips can start a message.
		TownSeqObj    seqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
		TownSubScene  townScene = seqObj.GetTownSubScene();
		if (townScene == null) {
			return;
		}
		
		// メニュー表示の設定
		townScene.SetMenuViewing(
			   (state_ == State.Main) 
			&& (isForbidOperate_      == false)
			&& !DialogWindowMng.GetInstance().IsBusy()
			&& !(townScene.IsPartyListViewing() || townScene.IsFloorListViewing())
		);
		
		//ぶぶTipsがあるかどうかで、アテンダントボタンが押せるか決める
		bool buBuTipsDisp = false;
		BuBuTips  buBuTips = GetAttendantBuBuTips();
		if (buBuTips != null) {
			buBuTipsDisp = buBuTips.IsStartableSituationalMessage();
		}
		townScene.SetMenuButtonDisp(TownMenu.BTN_ID.ATTENDANT, buBuTipsDisp);
		townScene.SetMenuButtonOperate(TownMenu.BTN_ID.ATTENDANT, buBuTipsDisp);

	}

	private void CreateTagParser() {
		
		parser_ = new TextTagParser();
		Debug.Assert(parser_ != null);
	}
	
	private void DestroyTagParser() {
		
		if (parser_ != null) {
			parser_.PreDestroy();
			parser_ = null;
		}
	}

	private ScrollBg GetScrollBg() {
		return bg_ != null ? bg_.GetScrollBg() : null;
	}

	/// <summary>
	/// False only in State.None, which Init and ProcEnd set.
	/// </summary>
	public bool IsBusy() {
		return state_ != State.None;
	}

	public void Start() {
		ChangeState(State.Start);
	}
	
	/// <summary>
	/// Runs unload and end synchronously without a fade; ProcLeave calls End and then Start to
	/// rebuild the town in place after an auto-pilot dungeon start.
	/// </summary>
	public void End() {
		ProcUnload();
		ProcEnd();
		ChangeState(State.None);
	}
	
    public void ClearTown() {
    	SetTownID("town_Nappar");
    }

    public void SetTownID(string townID) {
    	townID_ = townID;
    }
    
    public string GetTownID() {
    	return townID_;
    }
    
	/// <summary>
	/// Every state change resets step_ and subStep_ to 0, so each handler begins at its first step;
	/// ChangeStep resets only subStep_.
	/// </summary>
	private void ChangeState(State state) {
		state_ = state;
		step_ = 0;
		subStep_ = 0;
	}

	private void ChangeStep(int step) {
		step_ = step;
		subStep_ = 0;
	}

	private void ChangeSubStep(int subStep) {
		subStep_ = subStep;
	}

	private void SetResult(Result result) {
		result_ = result;
	}
	
	private void ChangeOperateMode(OpeMode opeMode) {
		opeMode_ = opeMode;
	}

	/// <summary>
	/// A debug-configured town type overrides the one looked up from townID_. Re-initialises the
	/// flags that ProcNet may set again, creates the dialog window, starts town events and moves to
	/// Net; everything visible is built later in ProcLoad_coroutine.
	/// </summary>
	private void ProcStart() {
		
		// 村タイプ取得の再確認
		townType_  = DebugConfigService.GetConfig().TownType;
		if (townType_ == TownType.None) {
			TownDataHelper.TownInfo  townInfo = TownDataHelper.SearchTownInfoByTownID(townID_);
			
			townType_  = townInfo.townType;
		}
		
		// 操作モード
		ChangeOperateMode(OpeMode.Avatar);

		// 自キャラをカメラが追いかけているかフラグ
		isFollowing_ = false;

		// ダイアログウィンドウ操作中にダイアログセット
		SetDialogSelecting(false);

		// ダイアログウィンドウ操作中に情報を見る
		SetDialogSelectingOverInfo(false);
		
		// ダイアログウィンドウ操作中の当たり判定のインデックスをセット
		SetDialogSelectingAtariIndex(0);
		
		// ダンジョン選択時のデータ
		selectDungeonID_ = null;
		
		//予告画面の表示をしていない。
		SetEyecatchViewing(false);

		// 自動戦闘の計算中かフラグ
		SetAutoBattleCalculating(false);

		// ダンジョン中かフラグセット
		SetInDungeon(false);

		// 親オブジェクトを取得
		objectWorld_  = WorldController.GetGameObject();
		
		// 朝昼夜イベント管理の開始
		EventManager.StartTownScene(this);

		// ダイアログウィンドウ生成
		CreateDialogWindow();
		
		// 演出画面の無効
		FadeMng.GetInstance().SetFadeRatio(-1.0f);
		
		// 村到達表示テロップ
		if(!isDispedTownTelop_ || StartPosition.enterSpotType == SpotType.None) {
			EffectTelop.TownStart(townID_);
			isDispedTownTelop_ = true;
        }
		
		// 次の処理へ
		ChangeState(State.Net);
	}
	
	/// <summary>
	/// Runs after ProcStart so a loaded dungeon overrides its defaults: the scene then counts as in
	/// the dungeon, operates the attendant and shows the eyecatch. Inventory and follow lists are
	/// also filled before loading.
	/// </summary>
	private void ProcNet() {
		
        // ダンジョンのデータをロードしている場合
        if (DungeonMng.GetInstance().IsDungeonLoaded)
        {
            // ダンジョンID取得
            selectDungeonID_ = DungeonMng.GetInstance().GetDungeonID();

            // ダンジョン中は予告画面を表示しておく
            SetEyecatchViewing(true);

            // アテンダントで操作していた事にしておく
            ChangeOperateMode(OpeMode.Attendant);

            // ダンジョン中かフラグセット
            SetInDungeon(true);
        }
        
		// 従者一覧
		TownSeqObj    seqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
		seqObj.SetupInventoryList();
        seqObj.GetFollowScene().SetupFollowList(FollowData.Follow.MyFollowingData, true);
        seqObj.GetFollowScene().SetupFollowerList(FollowData.Follow.MyFollowerData, true);
        					
		
		// アバターモデルの作り直し
		seqObj.NotifyRefreshAvatarModel();

		// 次の処理へ
		ChangeState(State.LoadData);
	}
	
	private void ProcLoadData() {
		
		switch (step_)
		{
		case 0:
			ChangeStep(1);
			// ChangeStep(1) runs before the load call, so a callback that fires during the call
			// switches to Feed and is not overwritten afterwards; step 1 only waits for that
			// callback.
			DataLoader.LoadAssetBundlesIntoMemory(
				new string[]{"town_Common", townID_},
				() => {
					ChangeState(State.Feed);
				}
			);
			break;
		case 1:
			// ダウンロードが完了していなかったら待機
			break;
		}
	}
	
	/// <summary>
	/// Asks at most once per town, except for town_Nappar, whether to share the arrival. The event
	/// flag is set and uploaded before the dialog starts, so a declined or interrupted prompt still
	/// counts as asked. If no dialog could be started, loading continues at once.
	/// </summary>
	private void ProcFeed() {
		
		switch (step_)
		{
		case 0:
			{
				string  who = "Feed" + townID_;
				if (townID_ == "town_Nappar" || EventFlag.Get(who))
				{
					ChangeState(State.Load);
					break;
				}
				EventFlag.Set(who, true);
				EventFlag.Upload(who);
				List<string>  param = new List<string>(new string[]{
					TextMng.GetTextObj("MES_" + townID_ + "_S").GetDispText(0),
				});
				dlg_ = EventUty.YesNoDialogStart("MES_Facebook_shareTown", param);
				if (dlg_ == null)
				{
					ChangeState(State.Load);
				}
				else
				{
					ChangeStep(1);
				}
			}
			break;
		case 1:
			// A decided dialog reports the town to the share service; either way the dialog is
			// ended and loading proceeds.
			if (dlg_.IsDialogEnd()) {
				if (dlg_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
					FacebookServiceLocator.GetService().ReachTown(townID_);
				}
				dlg_ = EventUty.YesNoDialogEnd(dlg_);
				ChangeState(State.Load);
				break;
			}
			break;
		}
	}
	
	/// <summary>
	/// Switching to Loading before starting the coroutine leaves Update with no handler to run
	/// while the coroutine builds the scene.
	/// </summary>
	private void ProcLoad() {
	
		ChangeState(State.Loading);
		GameMain.inst.StartCoroutine(ProcLoad_coroutine());
	}
	
	/// <summary>
	/// Builds the scene after waiting one frame. Order matters: the eyecatch reads the in-dungeon
	/// state set by ProcNet, the background creates the hit-area manager and scroll background that
	/// avatar placement uses, and the party fallback runs after avatars are created.
	/// </summary>
	private IEnumerator ProcLoad_coroutine() {

		yield return null;

		// ダイアログウィンドウが、予約撮影モード中に表示されていた場合は、
		// ダイアログウィンドウ専用のカメラで見えなかったため、
		// 予約撮影モードでもダイアログウィンドウが表示されるように設定変更する
        GameObject  worldObj = GameObject.Find("World");
        if (worldObj != null) {
			dlgWin_.SetParentGameObject(worldObj);
		}
		
		// ログ生成
		CreateLog();
		
		// 予告画面
		CreateEyecatch();

		// 背景生成
		CreateBg();

		// アバター生成
		CreateAvatar();

		// 従者生成
		CreateAttendant();
		
		// 自動戦闘
		CreateAutoBattle();
		
		// タグパーサ
		CreateTagParser();
		
		// プレイヤーがいない時は最低限自分のみ入れる。
		if (PlayerMng.GetInstance().PartyPlayers.GetPlayerNum() <= 0) {
			// An empty party receives the player alone, so the party requests sent later include
			// at least the player when MyPlayer exists.
			PlayerData  myPlayer = PlayerMng.GetInstance().MyPlayer;
			if (myPlayer != null) {
				PlayerMng.GetInstance().PartyPlayers.AddPlayer(myPlayer, false);
				PlayerMng.GetInstance().TimelinePlayers.AddPlayer(myPlayer, true);
			}
		}
		
		// BGM再生
		TownSeqObj    seqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
		seqObj.PlayBGM(true);

		// 朝昼夜イベント管理の開始
		EventManager.StartTownEvent(townType_);
		
		// バトル終了など画面状態による自キャラの位置決定
		StartPosition.SetPos();
		
		// 村到達表示テロップ終了
		EffectTelop.TownEnd();
		
		// ProcEnter waits for this fade before writing any leave logs.
		FadeMng.GetInstance().StartFade(0.0f, 16);
		
		// 使用していないアセット、マテリアルのメモリ解放
		GameMain.UnloadUnusedAssets(false);
		
		// 次の処理へ
		ChangeState(State.Enter);
	}

	/// <summary>
	/// After the fade, writes one log entry per player in LeavePlayers and waits until the log has
	/// no pending timeline; with nobody leaving it jumps straight to step 10 (STEP_DNGCFG_END).
	/// Outside a dungeon the party is also resent first. LeavePlayers is cleared only at the final
	/// step.
	/// </summary>
	private void ProcEnter() {

		switch (step_)
		{
		case 0:
			if (FadeMng.GetInstance().IsFading() == false)
			{
				// パーティ離脱ログ出力
				int  num = PlayerMng.GetInstance().LeavePlayers.GetPlayerNum();
				if (num <= 0)
				{
					ChangeStep(STEP_DNGCFG_END);
				}
				else
				{
					// リプリカのパーティー編成を保存
					if (GameSave.IsPlayerIDValid() && !IsInDungeon()) {
						NetServiceLocator.GetService().SendRequest(
							NetRequestFactory.BuildSetPartyRequest(GameSave.PlayerID, GetPartyPlayerIDs())
						);
						PlayerDataHelper.SaveReplicaParty();
					}
					for (int i = 0; i < num; i++)
					{
						SetupPartyLeaveLog(PlayerMng.GetInstance().LeavePlayers.GetPlayerByIndex(i));
					}
					ChangeStep(1);
				}
			}
			break;
		case 1:
			// Step 1 waits until the log has shown every queued leave entry.
			if (log_.IsLogTimelineExist() != true)
			{
				ChangeStep(STEP_DNGCFG_END);
			}
			break;
		case STEP_DNGCFG_END:
			PlayerMng.GetInstance().LeavePlayers.DeletePlayerAll();
			ChangeState(State.Main);
			break;
		}
	}

	/// <summary>
	/// Touch handling needs isOperate_, but character movement and follow processing run on every
	/// Main frame. When check-in completes while the scene is shown and operable, the flag is
	/// consumed, home operation is turned off and the scene heads back to the title.
	/// </summary>
	private void ProcMain() {
		
		// オペレーション処理
		if (isOperate_)
		{
			ProcOperate();
		}
		
		// アバターの移動処理
		ProcAvatarMove();

		//フォローの処理
		TownSeqObj    seqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
		TownSubScene  townScene = seqObj.GetTownSubScene();
		townScene.ProcFollow();
		
		// 午前０時を回っていたら次の日になってもらう
		if (isDisp_ && isOperate_ && !isForbidOperate_ && DateTimeManager.IsCheckinDone()) {
			DateTimeManager.ResetCheckinDone();
			
			// 操作フラグを下ろす
			seqObj.SetHomeOperate(false);
			
			//Titleに帰る。
			ChangeState(State.ReturnToTitle);
			
		}
	}
	
	/// <summary>
	/// Shows a notice, then at step 10 fades out and stops the BGM, and at step 11 waits for any
	/// running auto battle and for the fade before re-enabling home operation and jumping to the
	/// title sequence.
	/// </summary>
	private void ProcReturnToTitle() {
		
		TownSeqObj    seqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
		
		switch (step_)
		{
		case 0:
			FollowUty.StartReturnToTitleNotifyDialog(dlgWin_);
			ChangeStep(1);
			break;
			
		case 1:
			if (dlgWin_.IsDialogEnd()) {
				ChangeStep(STEP_DNGCFG_END);
			}
			break;

		case STEP_DNGCFG_END:
			//背景にフェードをかける。
			FadeMng.GetInstance().StartFade(-1.0f, 16);

			//BGM停止
			seqObj.PlayBGM(false);
			
			ChangeStep(11);
			break;
			
		case 11:
							
			// 自動戦闘計算中であれば終了後
			if ( IsAutoBattleCalculating() == true) {
				// Waiting here keeps the sequence from changing while a battle coroutine is still
				// saving progress.
				break;
			}

			if (!FadeMng.GetInstance().IsFading()) {
				
				// 操作フラグを立てる
				TownSeqObj    seqObj_ = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
				seqObj_.SetHomeOperate(true);

				//タイトルメニューに移行
				SequenceMng.GetInstance().JumpSequence(SequenceMng.GetInstance().GetCurrentSequence(),SEQID.TITLE,0);
			}
			break;
			
		default:
			break;
		}		
	}

	/// <summary>
	/// Drives the floor list and confirm dialogs. Manual runs go target floor, confirm, end;
	/// auto-pilot runs pass through auto-pilot floor select, stamina checks and optional recovery
	/// or gold purchase before the spend step sets the stamina to use. Dialog sub-steps start a
	/// dialog at 0 and read its result at 1.
	/// </summary>
	private void ProcDungeonConfig() {
		
		TownSeqObj    seqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
		TownSubScene townScene = seqObj.GetTownSubScene();
		
		switch (step_) {

		// ログイン時に見ているのダンジョンのリストを、街で選択しているダンジョンのリストに変更する
		case STEP_DNGCFG_START:
			{
				// プレイヤー捜し
				PlayerData  myPlayer = PlayerMng.GetInstance().MyPlayer;
			
				// 現在階取得
				int   currentFloor = 0;
				// Without a player the highest floor is 0. A dungeon cleared at least once unlocks
				// all its floors: highest floor 7, one clear and 20 floors give 20.
				if(myPlayer != null)
				{
					currentFloor = myPlayer.GetDungeonHighestFloor(selectDungeonID_);
					if(myPlayer.GetDungeonClearTimes(selectDungeonID_) > 0)
					{
						if(TownData.Town.Dungeons.ContainsKey(selectDungeonID_))
						{
							currentFloor = TownData.Town.Dungeons[selectDungeonID_].NumFloors;
						}
					}
				}
			
				// 現在フロアをセット
				DungeonMng.GetInstance().SetHighestFloor(currentFloor);
			
				// ダイアログ系の設定
				townScene.SetDialogWindow(dlgWin_);
			
				// 階層選択リストビューの初期化
				townScene.ResetFloorListEnter();
				townScene.ClearFloorListScroll();
			
				// 階層選択タイトルのメッセージアニメ
				townScene.StartFloorListTitleMessageEnter();
			
				// 階層選択リストビューのセットアップ
				townScene.SetupFloorListDungeon(selectDungeonID_, true, false);
			
				// 目標階層を選ぶ
				ChangeStep(STEP_DNGCFG_TARGET_FLOOR_SELECT);
			}
			break;
			
		// ダンジョン設定filoorListの設定 - 目標階選択
		case STEP_DNGCFG_TARGET_FLOOR_SELECT:
			switch (subStep_) {
			// Entering target floor select clears any auto-pilot floor and stamina left from an
			// earlier pass, so backing out and coming back starts fresh.
			case 0:
				
				// stamina, autoPilot階を初期化する
				DungeonMng.GetInstance().SetAutoPilotFloor(0);
				DungeonMng.GetInstance().SetSpentStamina(0);
				
				// 現在階を落として設定しなおす
				townScene.SetupFloorListDungeon(selectDungeonID_, false, false);
				
				// 第1状態にして、それに落とす
				townScene.SetFloorListState(TownSubScene.FloorListState.TargetFloorSelect);
				townScene.SetFloorListNextState(TownSubScene.FloorListState.TargetFloorSelect);
				townScene.SetFloorListOperate(true);
				townScene.SetFloorListDecide(false);
				townScene.SetFloorListViewing(true);

				ChangeSubStep(1);
				break;
				
			case 1:
				// Branches on the auto-pilot floor the floor list left in DungeonMng: 0 or less
				// means a manual run.
				if (townScene.IsFloorListDecide()) {
					townScene.SetFloorListDecide(false);
					townScene.SetFloorListOperate(false);
					if (DungeonMng.GetInstance().GetAutoPilotFloor() <= 0) {
						
						// 自動戦闘をオフにして、手動戦闘で進軍する
						DungeonMng.GetInstance().SetAuto(false);
						ChangeStep(STEP_DNGCFG_MANUAL_CONFIRM);
					}
					else {
						
						// 自動戦闘をオンにする
						DungeonMng.GetInstance().SetAuto(true);
						ChangeStep(STEP_DNGCFG_AUTO_CONFIRM);
					}
				}
				break;
			}
			break;

		// ダンジョン設定filoorListの設定 - 手動戦闘の最終確認
		case STEP_DNGCFG_MANUAL_CONFIRM:
		// Both manual confirms share this code; on decline the current step_ chooses the way back,
		// target floor select or auto-pilot floor select.
		case STEP_DNGCFG_AUTO_MANUAL_CONFIRM:
			switch (subStep_) {
			case 0:
				SetDialogSelecting(true, true);
				StartManualBattleConfirmDialog();
				ChangeSubStep(1);
				break;
			case 1:
				if (IsDialogSelecting() && dlgWin_.IsDialogEnd()) {
					SetDialogSelecting(false);
					if (dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo &&
						dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
						
						// 戻らずにダンジョンシーンへ
						ChangeStep(STEP_DNGCFG_END);
					}
					else {
						
						// ダンジョン設定のチェンジステップで戻る
						if (step_ == STEP_DNGCFG_MANUAL_CONFIRM) {
							
							// 目標階層選定
							ChangeStep(STEP_DNGCFG_TARGET_FLOOR_SELECT);
						}
						else {
							
							// 自動戦闘階層選定
							ChangeStep(STEP_DNGCFG_AUTOPILOT_FLOOR_SELECT);
						}
					}
				}
				break;
			}
			break;

		// ダンジョン設定filoorListの設定 - 自動戦闘の最終確認
		case STEP_DNGCFG_AUTO_CONFIRM:
			switch (subStep_) {
			case 0:
				SetDialogSelecting(true, true);
				StartAutoBattleConfirmDialog();
				ChangeSubStep(1);
				break;
			case 1:
				if (IsDialogSelecting() && dlgWin_.IsDialogEnd()) {
					SetDialogSelecting(false);
					if (dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo &&
					    dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
						
						// スタミナ量の確認へ
						int  freeSpentStamina = CalcSpentStamina();
						int  currentStamina   = StaminaData.GetCurrentStamina();
						
						// Enough stamina goes straight to spending; otherwise the recovery dialog
						// is shown, whose decline leads to gold recovery or a gold purchase.
						if (currentStamina >= freeSpentStamina) {
							
							// スタミナを消費してダンジョンシーンへ
							ChangeStep(STEP_DNGCFG_AUTO_STAMINA_SPEND);								
						}
						else {
							
							// スタミナの回復処理
							ChangeStep(STEP_DNGCFG_AUTO_STAMINA_RECOVER);
						}
					}
					else {
						
						// 自動戦闘階層選定に戻る
						townScene.ClearFloorListScroll();
						townScene.StartFloorListTitleMessageEnter();
						ChangeStep(STEP_DNGCFG_AUTOPILOT_FLOOR_SELECT);
					}
				}
				break;
			}
			break;

		// ダンジョン設定filoorListの設定 - 自動戦闘階層選定
		case STEP_DNGCFG_AUTOPILOT_FLOOR_SELECT:
			switch (subStep_) {
			case 0:
				// 階を落として設定しなおす
				townScene.SetupFloorListDungeon(selectDungeonID_, false, true);

				// 第5状態にして、それに落とす
				townScene.SetFloorListState(TownSubScene.FloorListState.AutoPilotFloorSelect);
				townScene.SetFloorListNextState(TownSubScene.FloorListState.AutoPilotFloorSelect);
				
				townScene.SetFloorListOperate(true);
				ChangeSubStep(1);
				break;
				
			case 1:
				if (townScene.IsFloorListDecide()) {
					townScene.SetFloorListDecide(false);
					townScene.SetFloorListOperate(false);
					if (DungeonMng.GetInstance().GetAutoPilotFloor() <= 0) {
						
						// 自動戦闘をオフにして、手動戦闘で進軍する
						DungeonMng.GetInstance().SetAuto(false);
						ChangeStep(STEP_DNGCFG_AUTO_MANUAL_CONFIRM);
					}
					else {
						
						// 自動戦闘をオンにする
						DungeonMng.GetInstance().SetAuto(true);
						ChangeStep(STEP_DNGCFG_AUTO_STAMINA_SELECT);
					}
				}
				break;
			}
			break;

		// ダンジョン設定filoorListの設定 - 自動戦闘に必要なスタミナ不足、自動戦闘が不可能です。
		case STEP_DNGCFG_AUTO_STAMINA_SELECT:
			switch (subStep_) {
			case 0:
				SetDialogSelecting(true, true);
				StartAutoBattleStaminaDialog();
				ChangeSubStep(1);
				break;
			case 1:
				if (IsDialogSelecting() && dlgWin_.IsDialogEnd()) {
					SetDialogSelecting(false);
					if (dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo &&
					    dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
						
						// スタミナ量の確認へ
						int  freeSpentStamina = CalcSpentStamina();
						int  currentStamina   = StaminaData.GetCurrentStamina();
						
						if (currentStamina >= freeSpentStamina) {
							
							// スタミナを消費してダンジョンシーンへ
							ChangeStep(STEP_DNGCFG_AUTO_STAMINA_SPEND);								
						}
						else {
							
							// スタミナの回復処理
							ChangeStep(STEP_DNGCFG_AUTO_STAMINA_RECOVER_CFG);
						}
					}
					else {
						
						// 自動戦闘階層選定に戻る
						ChangeStep(STEP_DNGCFG_AUTOPILOT_FLOOR_SELECT);
					}
				}
				break;
			}
			break;

		// ダンジョン設定filoorListの設定 - スタミナの回復確認
		case STEP_DNGCFG_AUTO_STAMINA_RECOVER:
		// Confirming goes on to spending, where the stamina used is clamped to what is held.
		// Declining goes to sub-step 30 (gold recovery) when gold is at least FOLLOW_TIME (50),
		// otherwise to sub-step 10 (gold purchase).
		case STEP_DNGCFG_AUTO_STAMINA_RECOVER_CFG:
			switch (subStep_) {
			case 0:
				SetDialogSelecting(true, true);
				StartRecoverStaminaDialog();
				ChangeSubStep(1);
				break;
			case 1:
				if (IsDialogSelecting() && dlgWin_.IsDialogEnd()) {
					SetDialogSelecting(false);
					if (dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo &&
					    dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
						
						// スタミナを消費してダンジョンシーンへ
						ChangeStep(STEP_DNGCFG_AUTO_STAMINA_SPEND);
					}
					else if (InventoryData.Inventory.Gold >= FOLLOW_TIME) {
						
						// ゴールドでスタミナを回復する
						ChangeSubStep(30);
					}
					else {
						
						// ゴールド不足のため、ゴールド購入へ
						ChangeSubStep(STEP_DNGCFG_END);
					}
				}
				break;
			// With no products listed, a warning naming the billing platform is logged and the
			// recovery dialog is shown again.
			case 10:
				
				// 販売リストから購入対象を選択出来る的な
				List<string> productIDList = BillingServiceLocator.GetService().GetProductList();
				if (productIDList != null && productIDList.Count > 0) {
					SetDialogSelecting(true, true);
					FollowUty.StartBuyGoldConfirmDialog(dlgWin_);
					ChangeSubStep(11);
				} else {
					Debug.Warning("TownScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
					ChangeSubStep(0);
				}
				break;
			case 11:
				if (dlgWin_.IsDialogEnd()) {
					SetDialogSelecting(false);
					// 購入する商品IDを取得
					productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);
					if (!string.IsNullOrEmpty(productID_)) {
						ChangeSubStep(20);
					} else {
						ChangeSubStep(0);
					}
				}
				break;
			// The purchase is requested and the flow returns to sub-step 0 at once, so the
			// recovery dialog reappears without waiting for the purchase to finish.
			case 20:
				
				// ゴールドパックを購入するリクエスト
				BillingServiceLocator.GetService().Purchase(productID_);
				ChangeSubStep(0);
				break;
			// Blocking request; only fields present and non-null in the response are applied, and
			// the callback returns to sub-step 0 so the recovery dialog is shown again with the
			// updated values. Sub-step 31 waits for that callback.
			case 30:

				// スタミナ回復処理
				NetRequest  requestRecoverStamina  = NetRequestFactory.BuildRecoverStaminaRequest();
				requestRecoverStamina.Block = true;
				requestRecoverStamina.Callback += delegate(IDictionary<string, object> response) {
					
					//ネットから受け取った情報でスタミナ情報を更新
					if (response.ContainsKey("gold") && response["gold"] != null) {
						//プレイヤーのゴールドを更新
						InventoryData.Inventory.Gold = System.Convert.ToInt32(response["gold"].ToString());
					}
					if (response.ContainsKey("maxStamina") && response["maxStamina"] != null) {
						StaminaData.SetMaxStamina(int.Parse(response["maxStamina"].ToString()));
					}
					if (response.ContainsKey("stamina") && response["stamina"] != null && response.ContainsKey("staminaUseTime") && response["staminaUseTime"] != null) {
						StaminaData.SetupReferenceStamina(int.Parse(response["stamina"].ToString()), TimelineDataHelper.GetDateTimeByNetString(response["staminaUseTime"].ToString()));
					}
					if (response.ContainsKey("staminaExp") && response["staminaExp"] != null) {
						StaminaData.SetExp(int.Parse(response["staminaExp"].ToString()));
					}
					if (response.ContainsKey("staminaExpToNextLevel") && response["staminaExpToNextLevel"] != null) {
						StaminaData.SetExpToNextLevel(int.Parse(response["staminaExpToNextLevel"].ToString()));
					}
					if (response.ContainsKey("totalStaminaExp") && response["totalStaminaExp"] != null) {
						StaminaData.SetTotalExp(int.Parse(response["totalStaminaExp"].ToString()));
					}
					
					// 成功、回復確認に戻る
					ChangeSubStep(0);
				};
				NetServiceLocator.GetService().SendRequest(requestRecoverStamina);
				
				// ネットリクエストの完了待ち
				ChangeSubStep(31);
				break;
			case 31:
				// 完了待ち
				break;
			}
			break;
			
		// ダンジョン設定 - スタミナ消費量の決定
		case STEP_DNGCFG_AUTO_STAMINA_SPEND:
			{
				// 所持スタミナ量と消費スタミナ量を取得 
				int  freeSpentStamina = CalcSpentStamina();
				// Clamps the amount to 0..current stamina before storing it; a need of 37 with 20
				// held stores 20.
				int  currentStamina   = StaminaData.GetCurrentStamina();
				
				// 消費量を所持量の範囲に収める
				if (freeSpentStamina < 0) {
					freeSpentStamina = 0;
				}
				else if (freeSpentStamina > currentStamina) {
					freeSpentStamina = currentStamina;
				}
				
				// ダンジョン管理にスタミナ設定
				DungeonMng.GetInstance().SetSpentStamina(freeSpentStamina);
				
				ChangeStep(STEP_DNGCFG_END);
			}
			break;
			
		// ダンジョン設定のコンフィグ完了時
		case STEP_DNGCFG_END:
			{
				// 一覧を閉じる
				townScene.SetFloorListViewing(false);
				
				// 次の処理へ
				ChangeState(State.PostNet);
			}
			break;
		}
	}
	
	/// <summary>
	/// Without a valid player ID returns to Main. Inside a dungeon it skips the server and leaves
	/// with ToBattle. Otherwise it chains requests: set party (step 1 waits), set selected
	/// consumables (step 2 waits), then at step 10 requests a dungeon instance (step 11 waits);
	/// each callback moves to the next step.
	/// </summary>
	private void ProcPostNet() {
	
		switch (step_) {
		case 0:
			// ログインしていない状態ならダンジョンに行けない
			if (GameSave.IsPlayerIDValid() != true) {
				
				ChangeState(State.Main);
				
			} else {
				
				// ダイアログウィンドウを、予約撮影モード中でも表示されるように設定変更中の場合は、
				// 村シーンでもダイアログが表示されてしまう為、元の設定に戻す
				dlgWin_.SetParentGameObject(null);
				
				// 行き先は戦闘へ
				SetResult(Result.ToBattle);
				
				// 行く前にパーティをサーバに送る
				// ダンジョン中ならスルー
				if(IsInDungeon())
				{
					ChangeState(State.Leave);
				} else {
					// クエリを生成
					NetRequest  setPartyReq = NetRequestFactory.BuildSetPartyRequest(GameSave.PlayerID, GetPartyPlayerIDs());
					setPartyReq.Block = true;
					setPartyReq.Callback += delegate(IDictionary<string, object> obj) {
						PlayerDataHelper.SaveReplicaParty();
						
						//所持選択しているアイテムをサーバに送る。
						List<string>  selectedItemList = new List<string>();
						Debug.Assert(selectedItemList != null);

						// Empty entries in the selected consumable list are dropped before
						// sending.
						int  selectNum = InventoryData.Inventory.SelectedConsumableItemList.Count;
						for (int i = 0; i < selectNum; i++) {
							
							string  id = InventoryData.Inventory.SelectedConsumableItemList[i];
							if (!string.IsNullOrEmpty(id)) {				
								selectedItemList.Add(id);
							}
						}

						NetRequest setSelectCons = 
							NetRequestFactory.BuildSetSelectedConsumablesRequest(
							GameSave.PlayerID, selectedItemList
						);
						setSelectCons.Callback += delegate(IDictionary<string, object> consObj) {
							
							// 次の処理へ
							ChangeStep(STEP_DNGCFG_END);
						};

						NetServiceLocator.GetService().SendRequest(
							setSelectCons
						);
						// ChangeStep(2) runs after the consumables request is sent; that request's
						// callback later moves to step 10.
						ChangeStep(2);

					};

					// リクエストを発行					
					NetServiceLocator.GetService().SendRequest(
						setPartyReq
					);
					ChangeStep(1);
					break;
				}
				
			}
			break;
		
		case 1:
			//SetPartyのコールバック待ち
			break;
		case 2:
			//SetConsのコールバック待ち
			break;
			
		// The instance callback loads battle data, sends an auto-finish or town-reached
		// notification, updates stamina, stores the event timeline key (empty when absent), clears
		// acquired rewards, saves initial progress locally, then saves progress on the server and,
		// from that callback, leaves for the dungeon.
		case STEP_DNGCFG_END:
			// ダンジョン開始リクエストを発行

			//ダンジョン
			int           usedStamina = DungeonMng.GetInstance().GetSpentStamina();
			
			// クエリを生成：ダンジョン詳細取得
			NetRequest    getDungeonReq  = NetRequestFactory.BuildGetDungeonInstanceRequest(GameSave.PlayerID, selectDungeonID_, usedStamina);
		    getDungeonReq.Callback += delegate(IDictionary<string, object> response) {
		        
                // ダンジョン情報取得
		        DungeonMng.GetInstance().SetupBattleData(response["dungeon"] as IDictionary);

                string dungeonID=DungeonMng.GetInstance().GetDungeonID();
                if (DungeonMng.GetInstance().IsAuto ()) {
	                    
	                // 通知：自動戦闘
	                NotificationServiceLocator.GetService().DungeonAutoFinish(dungeonID);
	            } else if (TownDataHelper.IsTravelInfoExistByDungeonID(dungeonID)) {
				    // 通知：新しい街に到達した
				    TownDataHelper.TravelInfo  travelInfo = TownDataHelper.SearchTravelInfoByDungeonID(dungeonID);
				    NotificationServiceLocator.GetService().ReachTown(travelInfo.dstTownID);	
	            }

				// ダンジョン開始時に、スタミナに関する情報を更新
				if (response.ContainsKey("maxStamina") && response["maxStamina"] != null) {
					StaminaData.SetMaxStamina(int.Parse(response["maxStamina"].ToString()));
				}
				if (response.ContainsKey("stamina") && response["stamina"] != null && response.ContainsKey("staminaUseTime") && response["staminaUseTime"] != null) {
					StaminaData.SetupReferenceStamina(int.Parse(response["stamina"].ToString()), TimelineDataHelper.GetDateTimeByNetString(response["staminaUseTime"].ToString()));
				}
				StaminaData.SetupRecoverDeferment(DungeonMng.GetInstance().GetEndDateTime(false));

            // ダンジョン情報の中からイベント通知を取得
            string key = "";
            if(response.ContainsKey("event") && response["event"] != null)
            {
                IDictionary dungeonEvent = response["event"] as IDictionary;
                if (dungeonEvent != null)
                {
                    TimelineDataHelper.AddTimelineToReceiveTimelines(dungeonEvent, false);

                    if (dungeonEvent.Contains("key") && dungeonEvent["key"] != null)
                    {
                        key = dungeonEvent["key"].ToString();
                    }
                }
            }
            DungeonMng.GetInstance().SetTimelineKey(key);                

            // ダンジョン報酬リストをクリアする
            BattleAcquisitionData.Acquisition.Clear();

			// 次の処理へ
		    SaveInitialDungeonProgress();
		    TimelineDataHelper.ParseCurrentRecordsAndAddToReceiveTimelines();
		    
            // ダンジョン進行データを保存するリクエスト
            NetRequest l_request;
            l_request = NetRequestFactory.BuildSaveDungeonProgressRequest();

            // クエリを生成
            l_request.Block = true;
            l_request.Callback += delegate(IDictionary<string, object> response2) {
                
                // 村画面を閉じるステップへ、
                StartPosition.EnterSpot(SpotType.Dungeon, selectDungeonID_);
			    ChangeState(State.Leave);
			};

            // リクエストを発行
            NetServiceLocator.GetService().SendRequest(l_request);

			};
		    
		    // 既にダンジョン中の場合は、現在のダンジョンを取得する
            getDungeonReq.ErrorCallback += delegate(IDictionary<string, object> response) {
                
                 // A 400 error meaning the player is already in a dungeon fetches that current
                 // dungeon and leaves with it instead; any other error changes nothing, so the
                 // state stays at step 11.
                 if (response.ContainsKey("status") == true &&
                     int.Parse(response["status"].ToString()) == 400 &&
                     NetErrorMessage.GetError(response["error"].ToString()) == NetErrorMessage.AlreadyInDungeon) {

                    // クエリを生成
                    NetRequest    l_request;
                    l_request = NetRequestFactory.BuildGetCurrentDungeonRequest(GameSave.PlayerID);
                    
                    // コールバックの設定   
                    l_request.Callback += delegate(IDictionary<string, object> currentDungeonResponse) {
                        
                        // ダンジョン情報取得
                        DungeonMng.GetInstance().SetupBattleData(currentDungeonResponse["dungeon"] as IDictionary);

                        // 村画面を閉じるステップへ、
                        StartPosition.EnterSpot(SpotType.Dungeon, selectDungeonID_);
                        ChangeState(State.Leave);
                    };
                    
                    // リクエスト実行
                    NetServiceLocator.GetService().SendRequest(l_request);
                }
			};
			
		    NetServiceLocator.GetService().SendRequest(getDungeonReq);
		    
			ChangeStep(11);
                
			break;
		case 11:
			//ダンジョン返答待ち
			break;
		}
	}

	/// <summary>
	/// Fades out, keeping the BGM only when an auto-pilot run starts from town (not in a dungeon,
	/// auto on), then waits for any auto battle and the fade. ToBattle inside a dungeon turns auto
	/// off and opens the battle screen; from town with auto on the town is rebuilt with End and
	/// Start so auto battles run here.
	/// </summary>
	private void ProcLeave() {
		
		TownSeqObj           seqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
		
		switch (step_) {
		case 0:
			
			//背景にフェードをかける。
			FadeMng.GetInstance().StartFade(-1.0f, 16);

			//BGM停止
			//自動戦闘で村に戻ってくる場合は、村のBGMを止めない
            bool isTene;
            switch (result_)
            {
                case Result.ToWorldMap:
                case Result.ToShop:
                    isTene = true;
                    break;
                default:
                    isTene = IsInDungeon() || DungeonMng.GetInstance().IsAuto() == false;
                    break;
            }
            if (isTene) seqObj.PlayBGM(false);
			
			ChangeStep(1);
			break;
			
		case 1:
		
			// 自動戦闘計算中であれば終了後
			if (IsAutoBattleCalculating() == true) {
				break;
			}

			if (!FadeMng.GetInstance().IsFading()) {

				switch (result_) {
				case Result.ToWorldMap:
					seqObj.ChangeToWorldMap();
					break;
				case Result.ToShop:
					seqObj.ChangeToShop(townType_, selectSpotType_);
					break;
				case Result.ToBattle:
				default:

					// ダンジョン画面へ
					if (IsInDungeon())
					{
						// ダンジョン中でのみチェンジするときは
						// 自動探索は終了し、村には帰らずダンジョン画面に変更する
						DungeonMng.GetInstance().SetAuto(false);
						seqObj.ChangeToBattle(selectDungeonID_, townID_);
					}
					else {

						if (DungeonMng.GetInstance().IsAuto()) {

							// 次の日付情報を取得し、村画面を再描画する
							End();
							Start();
						
						} else {
							seqObj.ChangeToBattle(selectDungeonID_, townID_);
						
						}
					}
					break;
				}
			}
			break;
		}	
	}
	
	/// <summary>
	/// Destroys everything created during loading except the dialog window, which ProcEnd removes,
	/// then unloads the two asset bundles that ProcLoadData loaded.
	/// </summary>
	private void ProcUnload() {

		// 朝昼夜イベント管理の強制終了
		EventManager.EndEvent();
		
		DestroyTagParser();
		
		// 自動戦闘
		DestroyAutoBattle();

		DestroyAttendant();
		DestroyAvatar();

		DestroyBg();
		
		// 予告画面
		DestroyEyecatch();
		
		DestroyLog();

		DataLoader.UnloadAssetBundlesFromMemory(new string[]{townID_, "town_Common"});

		ChangeState(State.End);
	}
	
	private void ProcEnd() {
		
		// ダイアログウィンドウ
		DestroyDialogWindow();
		
		ChangeState(State.None);
	}

	// プレイヤーIDリストの取得
	//
	private List<string> GetPartyPlayerIDs() {
		
		// IDs are returned in party index order.
		List<string>  playerIDList = new List<string>();
		Debug.Assert(playerIDList != null);
		
		int  playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
		for (int i = 0; i < playerNum; i++) {
			playerIDList.Add(PlayerMng.GetInstance().PartyPlayers.GetPlayerIDByIndex(i));
		}
		
		return playerIDList;		
	}

	// ダンジョン攻略初期データを保存
	//
	private void SaveInitialDungeonProgress() {		

		// まず、ダンジョンの攻略状況を削除する
		GameSave.DungeonProgress.Clear();
		
		// ダンジョンデータ
		GameSave.SetDungeonProgress("dungeon", DungeonMng.GetInstance().GetDungeonData());
		
		// プレイヤーデータ
		Dictionary<string, IDictionary>  playerList = new Dictionary<string, IDictionary>();
		// Each party member's equipment and consumable status is refreshed before its progress
		// data is taken, and the saved progress also records floors, stamina, auto flag and
		// timeline key before the save.
		int     count = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
		for (int i = 0; i < count; i++) {
			PlayerData  playerData = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
			playerData.SetupEquipAndConsumableStatus(true);
			playerList.Add(playerData.PlayerID, playerData.GetProgressData());
		}
		GameSave.SetDungeonProgress("partyList", playerList);
		
		// 攻略管理
		GameSave.SetDungeonProgress("highestFloor", DungeonMng.GetInstance().GetHighestFloor());
		GameSave.SetDungeonProgress("targetFloor", DungeonMng.GetInstance().GetTargetFloor());
		GameSave.SetDungeonProgress("autoPilotFloor", DungeonMng.GetInstance().GetAutoPilotFloor());
		GameSave.SetDungeonProgress("spentStamina", DungeonMng.GetInstance().GetSpentStamina());
		GameSave.SetDungeonProgress("auto", DungeonMng.GetInstance().IsAuto());
		GameSave.SetDungeonProgress("timelineKey", DungeonMng.GetInstance().GetTimelineKey());
		
		// データの保存
		GameSave.Save(false);
	}

	// ダンジョン攻略初期データを削除
	//
	private void DeleteDungeonProgress() {

		// まず、ダンジョンの攻略状況を削除する
		GameSave.DungeonProgress.Clear();
		
		// データの保存
		GameSave.Save(false);
	}

	// 自動戦闘フロアから、かかる時間を抜く
	//
	private float CalcAutoPilotTime() {

		// Returns the selected dungeon's per-floor time multiplied by the auto-pilot floor count;
		// 0 when no auto-pilot floor is set or the dungeon ID is empty or unknown.
		float t = 0.0f;
		int   autoPilotFloor = DungeonMng.GetInstance().GetAutoPilotFloor();
		if (autoPilotFloor > 0) {

			// ダンジョン取得
			float dngFloorTime = 0.0f;

			if (!string.IsNullOrEmpty(selectDungeonID_) && 
				TownData.Town.Dungeons.ContainsKey(selectDungeonID_)) {
				dngFloorTime = TownData.Town.Dungeons[selectDungeonID_].FloorTime;
			}
			
			// 制限時間を表示
			t = dngFloorTime * autoPilotFloor;
		}
		
		return t;
	}
	
	// スタミナ消費量
	private int CalcSpentStamina() {
		// Truncates the auto-pilot time to an integer: a floor time of 12.5 with 3 floors gives
		// 37.5, so 37 stamina.
		return (int)(1.0f * CalcAutoPilotTime());
	}
	
	/// <summary>
	/// Opens a layer 8 spot dialog anchored at the spot's world position with its tail at the
	/// bottom, then scales and clamps it to the visible map area through FixDialogPos.
	/// </summary>
	private void StartEnterSpotDialog(int spotIndex, bool isLimited) {

		// スポットタイプ取得
		SpotType    spotType = bg_.GetAtari(spotIndex).GetSpotType();
		
		// スポット名取得
		string      spotName = bg_.GetAtari(spotIndex).GetSpotName();
		
		// ダイアログウィンドウの表示位置取得
		Vector3     pos      = bg_.GetAtariWorldPos(spotIndex);
		
		// パラメータ
		DialogTownEnterSpotParam    param;
		param           = new DialogTownEnterSpotParam();
		param.spotType  = spotType;
		param.spotName  = spotName;
		param.isLimited = isLimited;

		// ダイアログウィンドウの開始
		dlgWin_.SetLayer(8);
		dlgWin_.SetFullWidth(false);
		dlgWin_.StartDialog(DialogWindow.DlgType.Town_EnterSpot, string.Empty, param);
		dlgWin_.SetPos(pos);
		dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
		dlgWin_.SetTailDisp(true);
		dlgWin_.SetForefront(false);
		dlgWin_.SetTransparent(true);
		dlgWin_.SetEnterType(DialogWindow.EnterType.None);
		FixDialogPos();
	}

	/// <summary>
	/// Fills name, job and level only when the player is found. Party join details are computed
	/// only for other players not in the party; the party counts as full at 4 members.
	/// </summary>
	private void StartPlayerDialog(string playerID) {

		// パラメータ
		DialogTownPlayerParam    param;
		param           = new DialogTownPlayerParam();
		
		// プレイヤー捜し
		PlayerData  dialogPlayer = PlayerMng.GetInstance().TownPlayers.SearchPlayerByPlayerID(playerID, string.Empty);
		if (dialogPlayer != null) {
			param.playerName     = dialogPlayer.Name;
			param.job            = dialogPlayer.Job;
			param.level          = dialogPlayer.GetCurrentJobLevel();
		}
		
		param.isMyself  = playerID == GameSave.PlayerID;
		param.isLimited = (opeMode_ == OpeMode.Attendant);
		param.isInParty = PlayerMng.GetInstance().PartyPlayers.ContainsPlayer(playerID);
		
		// 自分・パーティーメンバならパーティー参加撤退に関する情報は作らない
		if (   param.isMyself == true
		    || param.isInParty == true
		    ) {
			
		}
		else {
			
			// フル人員
			int  membersNum     = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
			param.isFullMember  = (membersNum >= 4);
			
			// メンバーのLvの合計
			int  totalLvOfMembers = 0;
			for (int i = 0; i < membersNum; i++) {
				if (i == 0) continue;  //自分は合計チェックに入れない
				
				PlayerData  member = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
				if (member != null) {
					totalLvOfMembers += member.GetCurrentJobLevel();
				}
				
			}
			
			// パーティーを組める制限に掛かるかの判定
			param.isCostOver = false;
		}
		
		// ダイアログウィンドウの表示位置取得
		Vector3     pos      = avatarInfoes_[playerID].pos;
		
		// The live controller position replaces the stored start position, since walking avatars
		// move away from it, and the dialog opens 100 units above it.
		GameObject  avatarObj = avatarInfoes_[playerID].model.GetGameObject();
        if (avatarObj != null) {
			selectedAvatar_ = avatarObj.GetComponent<AvatarController>();
			if (selectedAvatar_ != null) {
				pos = selectedAvatar_.GetPos();
			}
        }
        
		// ダイアログウィンドウの開始
        dlgWin_.SetLayer(8);	
		dlgWin_.SetFullWidth(false);
		dlgWin_.StartDialog(DialogWindow.DlgType.Town_Player, string.Empty, param);
		dlgWin_.SetPos(pos + new Vector3(0.0f, 100.0f, 0.0f));
		dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
		dlgWin_.SetTailDisp(true);
		dlgWin_.SetForefront(false);
		dlgWin_.SetTransparent(true);
		dlgWin_.SetEnterType(DialogWindow.EnterType.None);
		FixDialogPos();
	}

	/// <summary>
	/// Screen-layer dialog placed a quarter of the eyecatch peephole's height above the peephole
	/// position; a peephole 400 high gives an offset of 100.
	/// </summary>
	private void StartReturnDungeonDialog() {

		// ダイアログウィンドウの表示位置取得
		Vector3    pos      = eyecatch_.GetPeepholePos();
		Vector2    size     = eyecatch_.GetPeepholeSize();
		
		// パラメータ
		DialogTownReturnDungeonParam    param;
		param           = new DialogTownReturnDungeonParam();
		param.isTravel  = false;
		param.isFinish  = DungeonMng.GetInstance().IsFinish();
		param.isWin     = DungeonMng.GetInstance().IsWin();

		// ダイアログウィンドウの開始
		dlgWin_.SetLayer(0);
		dlgWin_.SetFullWidth(false);
		dlgWin_.StartDialog(DialogWindow.DlgType.Town_ReturnDungeon, string.Empty, param);
		dlgWin_.SetPos(new Vector3(pos.x, pos.y + size.y * 0.25f, 0.0f));
		dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
		dlgWin_.SetTailDisp(true);
		dlgWin_.SetForefront(false);
		dlgWin_.SetTransparent(true);
		dlgWin_.SetEnterType(DialogWindow.EnterType.None);
		FixDialogPos();
	}

	/// <summary>
	/// Preset text 0 is the target floor formatted through the tag parser; the dialog is a
	/// full-width Yes/No on layer 0 at y -400.
	/// </summary>
	private void StartManualBattleConfirmDialog() {

		// 手動戦闘の準備

		// パラメータ置換：目標フロア情報
		int  pfloor = DungeonMng.GetInstance().GetTargetFloor();
		
		// 金額や行く前の限界値をセットする
		parser_.SetPresetText(0, pfloor.ToString());
		dlgWin_.SetPresetText(0, parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Floor").GetDispText(0)));
		
		DialogWindow.DlgType  dlgType = DialogWindow.DlgType.YesNo;
		string                mesKey  = "MES_Town_Confirm_ManualBattle";
		
		dlgWin_.SetLayer(0);
		dlgWin_.SetFullWidth(true);
		dlgWin_.StartDialog(dlgType, mesKey);
		dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
		dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
		dlgWin_.SetTailDisp(false);
		dlgWin_.SetForefront(true);
		dlgWin_.SetTransparent(false);
		dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
	}
	
	/// <summary>
	/// Preset texts: 0 target floor and 1 auto-pilot floor, both formatted through the parser's
	/// preset 0 in turn, 2 stamina needed, 3 auto-pilot time as an unrounded float. The second
	/// button label comes from the auto battle config text.
	/// </summary>
	private void StartAutoBattleConfirmDialog() {

		// 自動戦闘の準備

		// パラメータ置換：目標フロア情報
		int  pfloor = DungeonMng.GetInstance().GetTargetFloor();
		
		// パラメータ置換：自動戦闘の要フロア情報
		int  afloor = DungeonMng.GetInstance().GetAutoPilotFloor();
		
		// パラメータ置換：体力必須情報
		int  freeSpentStamina = CalcSpentStamina();

		// パラメータ置換：かかる時間
		float autoTime = CalcAutoPilotTime();

		// 金額や行く前の限界値をセットする
		parser_.SetPresetText(0, pfloor.ToString());
		dlgWin_.SetPresetText(0, parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Floor").GetDispText(0)));
		parser_.SetPresetText(0, afloor.ToString());
		dlgWin_.SetPresetText(1, parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Floor").GetDispText(0)));
		dlgWin_.SetPresetText(2, freeSpentStamina.ToString());
		dlgWin_.SetPresetText(3, autoTime.ToString());

		string dispText1 = TextMng.GetTextObj("MES_Dialog_OK").GetDispText(0);
		string dispText2 = TextMng.GetTextObj("MES_Town_Item_AutoBattle_Config").GetDispText(0);
		DialogYesNoParam dialogParam1 = new DialogYesNoParam(dispText1, dispText2);
		DialogWindow.DlgType dlgType = DialogWindow.DlgType.YesNo;
		string mesKey = "MES_Town_Confirm_AutoBattle";
		
		dlgWin_.SetLayer(0);
		dlgWin_.SetFullWidth(true);
		dlgWin_.StartDialog(dlgType, mesKey, dialogParam1);
		dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
		dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
		dlgWin_.SetTailDisp(false);
		dlgWin_.SetForefront(true);
		dlgWin_.SetTransparent(false);
		dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
	}

	/// <summary>
	/// Shows the same stamina and time values as the auto confirm, but the time is truncated to an
	/// integer here.
	/// </summary>
	private void StartAutoBattleStaminaDialog() {

		// パラメータ置換：体力必須情報
		int  freeSpentStamina = CalcSpentStamina();

		// パラメータ置換：かかる時間
		float autoTime = CalcAutoPilotTime();
		
		DialogWindow.DlgType  dlgType = DialogWindow.DlgType.YesNo;
		string                mesKey  = "MES_Town_Confirm_AutoBattle_Stamina";
		
		// 金額や行く前の限界値をセットする
		dlgWin_.SetPresetText(0, freeSpentStamina.ToString());
		dlgWin_.SetPresetText(1, ((int)autoTime).ToString());
		
		dlgWin_.SetLayer(0);
		dlgWin_.SetFullWidth(true);
		dlgWin_.StartDialog(dlgType, mesKey);
		dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
		dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
		dlgWin_.SetTailDisp(false);
		dlgWin_.SetForefront(true);
		dlgWin_.SetTransparent(false);
		dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
	}
	
	/// <summary>
	/// Preset 0 is the missing stamina, which is 0 when stamina suffices; needing 37 with 20 held
	/// shows 17. The No button is emphasised and made inoperable when stamina is already at its
	/// maximum.
	/// </summary>
	private void StartRecoverStaminaDialog() {

        int currentStamina = StaminaData.GetCurrentStamina();
        int maxStamina = StaminaData.GetMaxStamina();
		
		// パラメータ置換：金
		float gold = 0.0f;

        // 消費スタミナの計算
        int spentStamina = CalcSpentStamina();
        if (spentStamina > currentStamina)
        {
            gold = (float)(spentStamina - currentStamina) / 1.0f;
		}
		
        // パラメータ置換：不足時間
        parser_.SetPresetText(0, TownScene.FOLLOW_TIME.ToString());
        dlgWin_.SetPresetText(0, ((int)gold).ToString());
        
		string dispText1 = TextMng.GetTextObj("MES_Dialog_OK").GetDispText(0);
        string dispText2 = parser_.ParseText(TextMng.GetTextObj("MES_Dungeon_Item_StaminaRecovery").GetDispText(0));
		DialogYesNoParam dialogParam1 = new DialogYesNoParam(dispText1, dispText2);
		// いいえボタンを強調表示にする
		dialogParam1.noButtonType = GameConst.CommonButtonType.Important;
        dialogParam1.isNoOperateInvalid = (currentStamina >= maxStamina);
		DialogWindow.DlgType  dlgType = DialogWindow.DlgType.YesNo;
		string                mesKey  = "MES_Town_Confirm_AutoBattle_StaminaShortage";
		
		dlgWin_.SetLayer(0);
		dlgWin_.SetFullWidth(true);
		dlgWin_.StartDialog(dlgType, mesKey, dialogParam1);
		dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
		dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
		dlgWin_.SetTailDisp(false);
		dlgWin_.SetForefront(true);
		dlgWin_.SetTransparent(false);
		dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
	}

	/// <summary>
	/// Applies the same scale as SetupDialogWindowDisp, then keeps layer 8 dialogs inside the
	/// scroll background's display area and others inside the screen rectangle; layer 8 needs the
	/// background to exist.
	/// </summary>
	private void FixDialogPos() {
		float scaleRatio = CalcDialogWindowScaleRatio();
		dlgWin_.SetScale(new Vector3(scaleRatio, scaleRatio, 1.0f));
        if (dlgWin_.GetLayer() == 8) {
			dlgWin_.FixPos(GetScrollBg().dispArea);
        } else {
			dlgWin_.FixPos(GameConst.GetScreenRangeRect ());
        }
	}
	
	public delegate bool DecidingAutoBattle(bool isAutoBattle);
	public DecidingAutoBattle decidingAutoBattle = null;
	
	/// <summary>
	/// Optional check consulted when a spot dialog is decided; returning false keeps the player in
	/// town.
	/// </summary>
	public delegate bool DecidingSpot(SpotType spotType, string spotID);
	public DecidingSpot decidingSpot = null;

	// 内部変数の定義
	//
	private DialogWindow                      dlg_;
	private State                             state_;
	/// <summary>
	/// Step inside the current state; reset to 0 by ChangeState, while subStep_ is reset by both
	/// ChangeState and ChangeStep.
	/// </summary>
	private int                               step_;
	private int                               subStep_;
	private Result                            result_;
	private OpeMode                           opeMode_;
	private bool                              isDisp_;
	private bool                              isOperate_;
	private bool                              isForbidOperate_;
	private bool                              isForbidTouchObject_;
	private TownType                          townType_;
	private string                            townID_;
	private TownBg                            bg_;
	private Dictionary<string, AvatarInfo>    avatarInfoes_;
	private AttendantInfo[]                   attendantInfoes_;
	private int                               attendantNum_;
	/// <summary>
	/// Controller that touch-walking and TargetInCamera move: the own avatar or the attendant,
	/// decided by opeMode_ when they are created.
	/// </summary>
	private AvatarController                  opeAvatar_;
	private bool                              isFollowing_;
	/// <summary>
	/// Frames since follow was last enabled; FOLLOW_TIME frames complete the easing.
	/// </summary>
	private int                               followCount_;
	private Vector2                           followStartScrollPos_;
	private ActionLog                         log_;
	private DialogWindow                      dlgWin_;
	private bool                              isDlgSelecting_;
	private bool                              isDlgOverInfo_;
	private int                               dlgAtariIndex_;
	/// <summary>
	/// Player ID of the avatar whose dialog is open, read when that dialog's result is handled.
	/// </summary>
	private string                            dlgAtariID_;
	private SpotType                          selectSpotType_;
	private string                            selectDungeonID_;
	private string                            productID_;
	private BattleEyecatch                    eyecatch_;
	private bool                              isEyecatchViewing_;
	private BattleScene                       autoBattle_;
	private bool                              isAutoBattleCalcing_;
	private bool                              isInDungeon_;
	private TextTagParser                     parser_;
	private GameObject                        objectWorld_;
	/// <summary>
	/// Avatar paused while its dialog is open; resumed and cleared when the dialog ends or is
	/// cancelled.
	/// </summary>
	private AvatarController                  selectedAvatar_;
	/// <summary>
	/// Seconds without a touch; walking stops once it passes 0.2, and a spot tap sets it to -10.
	/// </summary>
	private float                             noTouchTime_;
	/// <summary>
	/// Time of the last accepted walk command, used to space further commands at least 0.2 s apart.
	/// </summary>
	private float                             directedTime_;

}

}  //namespace Pelrania
