/*
 * Runs the battle screen: layout tables, step codes and shared lookup lists sit beside the
 * references to every display piece (background, party, enemies, target markers, skill window,
 * menu, log, eyecatch, result, item and dialog windows). Init drops those references and resets
 * logic, state and flags, and Term destroys the pieces before tearing down BattleMng and the
 * logic. Each frame Update advances the state machine, then SetupDisp refreshes every piece, then
 * the manual popup is synced; the auto-battle update only advances state and refreshes the log.
 * CreateBg must run before CreateParty, because party positions are scaled by initialLimitSize_,
 * which only CreateBg fills in.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pelrania
{
	public partial class BattleScene
	{
		const float AVATAR_SCALE_STD  = 0.375f;
		const float ENEMY_SCALE_STD   = 0.5625f;
		const float EFFECT_SCALE_STD  = 0.5625f;

		const int EYECATCH_MAIN_TIME = 180;
		
		/// <summary>
		/// Capacity passed to CreateDisp on each avatar's status and damage displays and to the
		/// AvatarModel constructor in CreateParty.
		/// </summary>
		const int LOG_TIMELINE_PARAM_MAX = 8;

		/// <summary>
		/// Sub-steps of the select phase, compared against GetPhaseStep(); IsCommandViewing accepts
		/// only STEP_SELECT_SKILLSELECT.
		/// </summary>
		const int STEP_SELECT_START       = 0;
		const int STEP_SELECT_SKILLSELECT = 1;
		const int STEP_SELECT_TARGETCHECK = 2;
		const int STEP_SELECT_TARGETSELECT= 3;
		const int STEP_SELECT_END         = 4;

		/// <summary>
		/// Step codes for processing an action, increasing in tens from STEP_START to STEP_END.
		/// </summary>
		const int STEP_START      =   0;
		const int STEP_ACTSTART   =  10;
		const int STEP_FORWARD    =  20;
		const int STEP_PRE        =  30;
		const int STEP_PHYSICAL   =  40;
		const int STEP_MAGIC      =  50;
		const int STEP_ENHANCE    =  60;
		const int STEP_ENFEEBLE   =  70;
		const int STEP_COLLECT    =  80;
		const int STEP_ESCAPE     =  90;
		const int STEP_FLEE       = 100;
		const int STEP_CUTOFF     = 110;
		const int STEP_MISC       = 120;
		const int STEP_POST       = 130;
		const int STEP_BACKWARD   = 140;
		const int STEP_ACTEND     = 150;
		const int STEP_END        = 160;

		const int FORWARD_TIME      = 10;
		const int FORWARD_POST_TIME = 6;
		const int ESCAPE_TIME       = 30;
		const int FLEE_TIME         = 30;
		const int CUTOFF_TIME       = 30;
		const int ENEMY_VANISH_TIME = 60;
		const int ENEMY_COLLECT_METAMOR_TIME = 25;
		const int ENEMY_COLLECT_WAIT_TIME    = 75;
		const int ENEMY_COLLECT_PULL_TIME    = 20;

		/// <summary>
		/// Layout ratios multiplied by initialLimitSize_ to get positions; index i is the party
		/// slot, so four entries match the four-avatar limit asserted in CreateParty. Party x
		/// ratios are positive and enemy x ratios negative, putting the two sides on opposite
		/// halves.
		/// </summary>
		static Vector2[] g_partyPosRatio       = { new Vector2( 0.27f,  0.2f ), new Vector2( 0.35f,  0.03f ), new Vector2( 0.4f, -0.2f ), new Vector2( 0.26f, -0.38f ) };
		/// <summary>
		/// All four status x ratios are 0.28, so the party status displays line up in one column
		/// while the avatars themselves are staggered.
		/// </summary>
		static Vector2[] g_partyStatusPosRatio = { new Vector2( 0.28f,  0.2f ), new Vector2( 0.28f,  0.03f ), new Vector2( 0.28f, -0.2f ), new Vector2( 0.28f, -0.38f ) };
		static Vector2[] g_enemyPosRatio       = { new Vector2(-0.275f,-0.03f ) };
		static Vector2[] g_enemyStatusPosRatio = { new Vector2(-0.275f,-0.03f ) };
		/// <summary>
		/// The _2, _3 and _4 tables hold two, three and four entries respectively, and the
		/// unsuffixed enemy tables hold one.
		/// </summary>
		static Vector2[] g_enemyPosRatio_2       = { new Vector2(-0.25f, 0.135f ), new Vector2(-0.325f,-0.215f ) };
		static Vector2[] g_enemyStatusPosRatio_2 = { new Vector2(-0.325f,0.135f ), new Vector2(-0.325f,-0.215f ) };
		static Vector2[] g_enemyPosRatio_3       = { new Vector2(-0.375f, 0.19f ), new Vector2(-0.11f, -0.055f ), new Vector2(-0.3f,  -0.34f ) };
		static Vector2[] g_enemyStatusPosRatio_3 = { new Vector2(-0.35f,  0.19f ), new Vector2(-0.25f, -0.055f ), new Vector2(-0.35f, -0.34f ) };
		static Vector2[] g_enemyPosRatio_4       = { new Vector2(-0.29f,  0.17f ), new Vector2(-0.38f,-0.005f ), new Vector2(-0.44f, -0.195f ), new Vector2(-0.27f, -0.37f ) };
		static Vector2[] g_enemyStatusPosRatio_4 = { new Vector2(-0.29f,  0.17f ), new Vector2(-0.38f,-0.005f ), new Vector2(-0.44f, -0.195f ), new Vector2(-0.27f, -0.37f ) };
		static Vector3 AVATAR_FORWARD_OFS = new Vector3( -30f, 0f, 0f );
		static Vector3 AVATAR_FLEE_OFS    = new Vector3(   0f, 0f, 0f );
		static Vector3 ENEMY_FORWARD_OFS  = new Vector3(  30f, 0f, 0f );
		static Vector3 ENEMY_FLEE_OFS     = new Vector3(-120f, 0f, 0f );

		/// <summary>
		/// Static condition lists shared by every BattleScene instance; changing one changes it for
		/// all battles.
		/// </summary>
		static List<BattleScene.AliveStateCond> g_aliveConds = new List<BattleScene.AliveStateCond>() { new BattleScene.AliveStateCond( BattleAliveState.Alive, -1, -1 ) };
		static List<BattleScene.AliveStateCond> g_knockoutConds = new List<BattleScene.AliveStateCond>() { new BattleScene.AliveStateCond( BattleAliveState.Knockout, -1, -1 ) };
		static List<BattleScene.AliveStateCond> g_vanishConds = new List<BattleScene.AliveStateCond>() { new BattleScene.AliveStateCond( BattleAliveState.Vanish, -1, -1 ) };
		static List<BattleScene.AliveStateCond> g_fleeConds = new List<BattleScene.AliveStateCond>() { new BattleScene.AliveStateCond( BattleAliveState.Flee, -1, -1 ) };
		/// <summary>
		/// The only list here that accepts two alive states, Alive and Knockout together.
		/// </summary>
		static List<BattleScene.AliveStateCond> g_mugTargetConds   = new List<BattleScene.AliveStateCond>() { new BattleScene.AliveStateCond( BattleAliveState.Alive, -1, -1 ), new BattleScene.AliveStateCond( BattleAliveState.Knockout, -1, -1 ) };
		static List<BattleScene.AliveStateCond> g_cutOffTargetConds = new List<BattleScene.AliveStateCond>() { new BattleScene.AliveStateCond( BattleAliveState.Flee, -1,  1 ) };
		static List<Essence> g_lightEssences = new List<Essence>() { Essence.Light };
		static List<Essence> g_darkEssences  = new List<Essence>() { Essence.Dark  };
		/// <summary>
		/// One resistance condition per skill element, all built with the same int.MinValue and 2
		/// arguments.
		/// </summary>
		static List<BattleScene.ResistCond> g_noneTargetConds  = new List<BattleScene.ResistCond>() { new BattleScene.ResistCond( SkillElement.None     , int.MinValue, 2 ) };
		static List<BattleScene.ResistCond> g_fireTargetConds  = new List<BattleScene.ResistCond>() { new BattleScene.ResistCond( SkillElement.Fire     , int.MinValue, 2 ) };
		static List<BattleScene.ResistCond> g_iceTargetConds   = new List<BattleScene.ResistCond>() { new BattleScene.ResistCond( SkillElement.Ice      , int.MinValue, 2 ) };
		static List<BattleScene.ResistCond> g_lightningTargetConds = new List<BattleScene.ResistCond>() { new BattleScene.ResistCond( SkillElement.Lightning, int.MinValue, 2 ) };
		static List<BattleScene.ResistCond> g_poisonTargetConds  = new List<BattleScene.ResistCond>() { new BattleScene.ResistCond( SkillElement.Poison   , int.MinValue, 2 ) };
		static List<BattleScene.ResistCond> g_mentalTargetConds  = new List<BattleScene.ResistCond>() { new BattleScene.ResistCond( SkillElement.Mental   , int.MinValue, 2 ) };

		static List<BattleUty.SkillGroup> g_skillGroupsForAttack               = new List<BattleUty.SkillGroup>() { BattleUty.SkillGroup.Attack };
		static List<BattleUty.SkillGroup> g_skillGroupsForAttackStrong         = new List<BattleUty.SkillGroup>() { BattleUty.SkillGroup.Attack_Strong };
		static List<BattleUty.SkillGroup> g_skillGroupsForMagicAttack          = new List<BattleUty.SkillGroup>() { BattleUty.SkillGroup.MagicAttack };
		static List<BattleUty.SkillGroup> g_skillGroupsForMagicAttackStrong    = new List<BattleUty.SkillGroup>() { BattleUty.SkillGroup.MagicAttack_Strong };
		static List<BattleUty.SkillGroup> g_skillGroupsForMagicAttackCounterDark = new List<BattleUty.SkillGroup>() { BattleUty.SkillGroup.MagicAttack_CounterDark };
		static List<BattleUty.SkillGroup> g_skillGroupsForCover                = new List<BattleUty.SkillGroup>() { BattleUty.SkillGroup.Cover };
		static List<BattleUty.SkillGroup> g_skillGroupsForCoverUncertain       = new List<BattleUty.SkillGroup>() { BattleUty.SkillGroup.Cover_Uncertain };
		static List<BattleUty.SkillGroup> g_skillGroupsForHeal                 = new List<BattleUty.SkillGroup>() { BattleUty.SkillGroup.Heal };
		static List<BattleUty.SkillGroup> g_skillGroupsForHealAoE              = new List<BattleUty.SkillGroup>() { BattleUty.SkillGroup.Heal_AoE };
		static List<BattleUty.SkillGroup> g_skillGroupsForCollect              = new List<BattleUty.SkillGroup>() { BattleUty.SkillGroup.Collect };
		static List<BattleUty.SkillGroup> g_skillGroupsForEnhanceOffensive     = new List<BattleUty.SkillGroup>() { BattleUty.SkillGroup.Enhance_Offensive };
		static List<BattleUty.SkillGroup> g_skillGroupsForEnhanceDefensive     = new List<BattleUty.SkillGroup>() { BattleUty.SkillGroup.Enhance_Defensive };
		/// <summary>
		/// Unlike the single-group lists above, this one gathers the four attack groups, physical
		/// and magic, normal and strong.
		/// </summary>
		static List<BattleUty.SkillGroup> g_skillGroupsForDamage               = new List<BattleUty.SkillGroup>() { BattleUty.SkillGroup.Attack, BattleUty.SkillGroup.Attack_Strong, BattleUty.SkillGroup.MagicAttack, BattleUty.SkillGroup.MagicAttack_Strong };
		static List<PlayerJob> g_jobsSuitableForCover = new List<PlayerJob>() { PlayerJob.Warrior };

		BattleBg                 bg_;
		Vector2                  initialLimitSize_;

		/// <summary>
		/// Filled by CreateParty; avatarNum_ bounds the loops, and DestroyParty nulls the array but
		/// leaves avatarNum_ unchanged, so loops check the array for null first.
		/// </summary>
		AvatarInfo[]             avatarInfoes_;
		int                      avatarNum_;
		EnemyInfo[]              enemyInfoes_;
		int                      enemyNum_;
		List<BattleTargetMarker> targetMarkers_;

		BattleSkillWindow        skillWin_;
		BattleMenu               menu_;
		ActionLog                log_;
		BattleEyecatch           eyecatch_;
		BattleResultDisplay      resultDisp_;
		TimelineItemDisplay      itemDisp_;
		DialogWindow             dlgWin_;
		/// <summary>
		/// Set directly by SetDialogSelecting; IsDialogSelecting also reports true while the dialog
		/// window itself is operating.
		/// </summary>
		bool                     isDlgSelecting_;
		bool                     isDlgManual_;
		int                      dlgManualSkillIndex_;
		string                   dlgManualSkillID_;
		TextTagParser            parser_;

		string                   dungeonID_;
		string                   srcTownID_;
		string                   dstTownID_;
		bool                     isResultViewing_;
		bool                     isDeferNet_;
		bool                     isContinue_;
		bool                     isGiveUp_;
		bool                     isExceedTurnLimit_;
		bool                     isItemDisplayUse_;
		EquipmentData            selectEquip_;
		bool                     isDisp_;
		bool                     isOperate_;
		bool                     isForbidOperate_;

		State                    state_;
		int                      step_;
		int                      stepCount_;
		int                      secStep_;
		int                      secStepCount_;
		int                      terStep_;
		int                      terStepCount_;

		string                   productID_;
		
		/// ワールド情報保存用
		GameObject objectWorld_;
		
		/// <summary>
		/// Set in CreateBg from the background's pinch ratios.
		/// </summary>
		float battleScale_;

		public OnResult         onResult;

		int                      phaseStep_;
		float                    phaseCount_;
		BattleResult             battleResult_;
		bool                     isBattleEnd_;
		bool                     isForbidBattleEnd_;
		bool                     isAutoBattle_;
		bool                     isLogSkip_;
		bool                     isSkillSelecting_;
		int                      skillCharaIndex_;

		ActionInfo               actionInfo_;
		public DecidingSkill     decidingSkill;
		public DecidingTarget    decidingTarget;

		/// <summary>
		/// Nothing is set up here; Init does the setup.
		/// </summary>
		public BattleScene()
		{
		}

		/// <summary>
		/// State is processed before the display refresh, so shown objects reflect this frame's
		/// state change.
		/// </summary>
		public void Update()
		{
			ProcState();
			SetupDisp();
			SetupManualPopup();
		}

		/// <summary>
		/// Only the log is refreshed, matching CreateParty, which skips models and status displays
		/// in auto battle.
		/// </summary>
		public void UpdateForAutoBattle()
		{
			ProcStateForAutoBattle();
			SetupDispForAutoBattle();
		}

		/// <summary>
		/// References are only set to null here, not passed to the Destroy helpers used by Term, so
		/// the SetUIEnable and SetDisp calls below find null and skip every piece.
		/// </summary>
		public void Init()
		{
			bg_               = null;
			initialLimitSize_ = Vector2.zero;

			avatarInfoes_     = null;
			enemyInfoes_      = null;
			targetMarkers_    = null;

			skillWin_         = null;
			menu_             = null;
			log_              = null;
			eyecatch_         = null;
			resultDisp_       = null;
			dlgWin_           = null;

			parser_           = null;

			// Logic is reset before the state change, and the final SetupDisp runs with isDisp_
			// already false.
			InitLogic();
			ChangeState( State.None );

			SetUIEnable( false );
			SetDisp( false );
			SetOperate( false );
			SetForbidOperate( false );

			SetDialogSelecting( false );

			ClearDungeon();
			ClearTown();
			ClearResult();

			productID_       = null;

			SetupDisp();
		}

		/// <summary>
		/// Display pieces go first, then BattleMng and the dialog window, and TermLogic runs last.
		/// </summary>
		public void Term()
		{
			DestroyItemDisplay();
			DestroyResultDisplay();
			DestroyEyecatch();
			DestroyEffect();
			DestroyLog();
			DestroyMenu();
			DestroyTargetMarker();
			DestroyEnemy();
			DestroyParty();
			DestroySkillWindow();
			DestroyBg();
			BattleMng.Destroy();
			DestroyDialogWindow();

			parser_ = null;

			TermLogic();
		}

		// キー入力有効/無効の設定処理
		public void SetUIEnable( bool isUIEnable )
		{
			// UI表示・非表示の制御
			if( targetMarkers_ != null )
			{
				// The count is read once before the loop.
				for( int i=0, size=targetMarkers_.Count; i<size; i++ )
				{
					targetMarkers_[i].SetUIEnable( isUIEnable );
				}
			}

			if( skillWin_ != null )
			{
				skillWin_.SetUIEnable( isUIEnable );
			}

			if( menu_ != null )
			{
				menu_.SetUIEnable( isUIEnable );
			}
			
			if( log_ != null )
			{
				log_.SetUIEnable( isUIEnable );
			}

			if( eyecatch_ != null )
			{
				eyecatch_.SetUIEnable( isUIEnable );
			}

			if( resultDisp_ != null )
			{
				resultDisp_.SetUIEnable( isUIEnable );
			}

			if( itemDisp_ != null )
			{
				itemDisp_.SetUIEnable( isUIEnable );
			}

			if( dlgWin_ != null )
			{
				dlgWin_.SetUIEnable( isUIEnable );
			}
		}

		/// <summary>
		/// Defaults to a non-immediate change.
		/// </summary>
		public void SetDisp( bool isDisp )
		{
			SetDisp( isDisp, false );
		}

		/// <summary>
		/// Every piece needs isDisp_ plus its own condition, except the log and dialog window,
		/// which follow isDisp_ alone. For example, with isDisp_ true but IsBattleViewing false,
		/// the world, background, models, markers and skill window hide while the log stays
		/// visible.
		/// </summary>
		public void SetDisp( bool isDisp, bool isImmediately )
		{
			isDisp_ = isDisp;

			if( objectWorld_ != null )
			{
				objectWorld_.SetActive( isDisp_ && IsBattleViewing() );
			}

			if( bg_ != null )
			{
				bg_.SetDisp( isDisp_ && IsBattleViewing(), isImmediately );
			}

			if( avatarInfoes_ != null )
			{
				for( int i=0; i<avatarNum_; i++ )
				{
					avatarInfoes_[i].model.SetDisp( isDisp_ && IsBattleViewing(), isImmediately );

					avatarInfoes_[i].actor.GetStatusDisplay().SetDisp( isDisp_ && IsBattleViewing(), isImmediately );
					avatarInfoes_[i].actor.GetBattleDamage().SetDisp( isDisp_ && IsBattleViewing(), isImmediately );
				}
			}

			if( enemyInfoes_ != null )
			{
				for( int i=0; i<enemyNum_; i++ )
				{
					enemyInfoes_[i].model.SetDisp( isDisp_ && IsBattleViewing(), isImmediately );

					enemyInfoes_[i].actor.GetStatusDisplay().SetDisp( isDisp_ && IsBattleViewing(), isImmediately );
					enemyInfoes_[i].actor.GetBattleDamage().SetDisp( isDisp_ && IsBattleViewing(), isImmediately );
				}
			}

			if( targetMarkers_ != null )
			{
				for( int i=0, size=targetMarkers_.Count; i<size; i++ )
				{
					targetMarkers_[i].SetDisp( ( isDisp_ && IsBattleViewing() && IsTargetMarkerValid( i ) ), isImmediately );
				}
			}

			if( skillWin_ != null )
			{
				skillWin_.SetDisp( isDisp_ && IsBattleViewing() && IsSkillSelecting(), isImmediately );
			}

			if( menu_ != null )
			{
				menu_.SetDisp( isDisp_ && IsMenuViewing(), isImmediately );
			}

			if( log_ != null )
			{
				log_.SetDisp( isDisp_, isImmediately );
			}

			if( eyecatch_ != null )
			{
				eyecatch_.SetDisp( isDisp_ && IsEyecatchViewing(), isImmediately );
			}

			if( resultDisp_ != null )
			{
				resultDisp_.SetDisp( isDisp_ && IsResultViewing(), isImmediately );
			}

			if( itemDisp_ != null )
			{
				itemDisp_.SetDisp( isDisp_ && IsItemDisplayUse(), isImmediately );
			}

			if( dlgWin_ != null )
			{
				dlgWin_.SetDisp( isDisp_, isImmediately );
			}
		}

		/// <summary>
		/// The background operates only if operation is allowed, not forbidden, and no skill
		/// window, menu, log or dialog is operating; SetupBgDisp recomputes the same expression
		/// each frame.
		/// </summary>
		public void SetOperate( bool isOperate )
		{
			isOperate_ = isOperate;

			if( bg_ != null )
			{
				bg_.SetOperate( isOperate_ && ( ! isForbidOperate_ ) && ( ! IsSkillWindowOperating() ) && ( ! IsMenuOperating() ) && ( ! IsLogOperating() ) && ( ! IsDialogSelecting() ) );
			}
		}

		/// <summary>
		/// Only stores the flag; it takes effect at the next SetOperate or SetupBgDisp.
		/// </summary>
		public void SetForbidOperate( bool isForbidOperate )
		{
			isForbidOperate_ = isForbidOperate;
		}

		public void DoHomeNaviBarButtonCommand( HomeNaviBar.BTN_ID id )
		{
			if( id == HomeNaviBar.BTN_ID.RETURN )
			{
				if( state_ == State.Result )
				{
					// In the result state, Return closes the item detail display.
					isItemDisplayUse_ = false;
				}
			}
			else if( ( id == HomeNaviBar.BTN_ID.TO_TOWN ) ||
					 ( id == HomeNaviBar.BTN_ID.TO_WORLDMAP ) ||
					 ( id == HomeNaviBar.BTN_ID.TO_AUTOPILOT ) )
			{
				// Town, world map and autopilot navigation abort the battle from any state.
				ChangeState( State.Abort );
			}
			else if( ( id == HomeNaviBar.BTN_ID.GIVEUP ) &&
			         ( state_ == State.Main ) )
			{
				// Skill selection is closed and the dialog flag set before the confirm dialog
				// starts, so the background stops operating even before the dialog window reports
				// it is operating.
				SetSkillSelecting( false );

				SetDialogSelecting( true );

				StartGiveUpConfirmDialog();
			}
		}

		void SetDialogSelecting( bool isDlgSelecting )
		{
			isDlgSelecting_ = isDlgSelecting;
		}

		bool IsDialogSelecting()
		{
			return ( isDlgSelecting_ || IsDialogWindowOperating() );
		}

		/// <summary>
		/// True only in Main state, Select phase, skill-select step, with operation not forbidden.
		/// If a dialog is up, it still counts only when it is an unfinished SkillManual dialog; any
		/// other dialog hides the commands.
		/// </summary>
		public bool IsCommandViewing()
		{
			if( ( state_ == State.Main ) &&
			    ( GetPhase() == BattleMng.Phase.Select ) &&
			    ( GetPhaseStep() == STEP_SELECT_SKILLSELECT ) &&
			    ( ! isForbidOperate_ ) )
			{
				if( IsDialogSelecting() )
				{
					if( ( ! dlgWin_.IsDialogEnd() ) &&
					    ( dlgWin_.GetDialogType() == DialogWindow.DlgType.SkillManual ) )
					{
						return true;
					}
				}
				else
				{
					return true;
				}
			}

			return false;
		}

		public bool IsResult()
		{
			return ( state_ == State.Result );
		}

		public bool IsItemDetailViewing()
		{
			return IsItemDisplayUse();
		}

		/// <summary>
		/// Needs the item display in use and a non-null selected equipment with a valid ID.
		/// </summary>
		public bool IsItemDetailEquipmentViewing()
		{
			if( IsItemDetailViewing() )
			{
				return ( ( selectEquip_ != null ) && selectEquip_.IsValidID() );
			}

			return false;
		}

		public bool IsTravel()
		{
			return TownDataHelper.IsTravelInfoExistByDungeonID( dungeonID_ );
		}

		public bool IsWithinAutoPilot()
		{
			return DungeonMng.GetInstance().IsCurrentBattleWithinAutoPilot();
		}

		/// <summary>
		/// Both queries read named event flags.
		/// </summary>
		public bool IsTrainingPeriod()
		{
			return EventFlag.Get( "TrainingPeriod" );
		}

		public bool IsDisableAutoBattle()
		{
			return EventFlag.Get( "DisableAutoBattle" );
		}

		void SetupDisp()
		{
			// ワールド表示タグ
			if( objectWorld_ != null )
			{
				objectWorld_.SetActive( isDisp_ && IsBattleViewing() );
			}

			// 背景表示
			SetupBgDisp();

			// 味方パーティー表示
			SetupPartyDisp();

			// 敵キャラクター表示
			SetupEnemyDisp();

			// ターゲットマーカー表示
			SetupTargetMarkerDisp();

			// スキルウインドウ表示
			SetupSkillWindowDisp();

			// メニュー表示
			SetupMenuDisp();

			SetupLogDisp();

			// 演出用アイキャッチ表示
			SetupEyecatchDisp();

			// リザルト表示
			SetupResultDisplayDisp();

			// アイテム表示
			SetupItemDisplayDisp();

			// ダイアログ表示
			SetupDialogWindowDisp();
		}

		void SetupDispForAutoBattle()
		{
			SetupLogDisp();
		}

		/// <summary>
		/// When the item display isn't in use, a null ID and zero position are pushed, clearing the
		/// popup each frame. The cast requires the current sequence to be a TownSeqObj.
		/// </summary>
		void SetupManualPopup()
		{
			string manualItemID = null;
			Vector3 manualPos   = Vector3.zero;

			if( isDisp_ && itemDisp_ != null && IsItemDisplayUse() )
			{
				manualItemID = itemDisp_.GetManualItemID();
				manualPos    = itemDisp_.GetManualPos();
			}

			TownSeqObj seq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			seq.GetHomeScene().GetManualPopup().SetItemID( manualItemID );
			seq.GetHomeScene().GetManualPopup().SetPos( manualPos );
		}

		/// <summary>
		/// Any existing background is destroyed first, so repeated calls replace it.
		/// </summary>
		void CreateBg()
		{
			DestroyBg();

			// A debug config value other than None overrides the dungeon's background.
			BattleBgType bgType = DebugConfigService.GetConfig().BattleBgType;

			if( bgType == BattleBgType.None )
			{
				// コードから指定されたBG以外
				BattleDataHelper.BattleBgInfo info = BattleDataHelper.SearchBattleBgInfoByDungeonID( dungeonID_ );
				// Only the None setting falls back to the background registered for the
				// dungeon.
				bgType = info.bgType;
			}

			bg_ = new BattleBg( bgType );
			solritor.Debug.Assert( bg_ != null );

			// When the horizontal pinch limit is smaller, scale blends between r/1.05 and 0.4. For
			// example, r = 0.5 gives 0.5/1.05 + 0.5 × 0.4 ≈ 0.476 + 0.2 = 0.676.
			if( bg_.pinchRatioMaxX < bg_.pinchRatioMaxY )
			{
				float r = bg_.pinchRatioMaxX / bg_.pinchRatioMaxY;

				// 横を基準に縦を補正する
				battleScale_ = r / 1.05f + (1.0f - r) * 0.4f;
			}
			else
			{
				// Equals the formula above at r = 1 (1/1.05), so the scale doesn't jump at the
				// boundary.
				battleScale_ = 0.952381f;
			}
			WorldController.SetScrollBg( bg_.GetScrollBg() );

			// Snapshot taken once the background exists; CreateParty multiplies the layout ratios
			// by it.
			initialLimitSize_ = GetLimitSize();
		}

		void DestroyBg()
		{
			if( bg_ != null )
			{
				bg_.PreDestroy();
				bg_ = null;
			}
		}

		/// <summary>
		/// Per-frame counterpart of SetDisp and SetOperate for the background, followed by its own
		/// update.
		/// </summary>
		void SetupBgDisp()
		{
			if( bg_ != null )
			{
				bg_.SetDisp( isDisp_ && IsBattleViewing() );
				bg_.SetOperate( isOperate_ && ( ! isForbidOperate_ ) && ( ! IsSkillWindowOperating() ) && ( ! IsMenuOperating() ) && ( ! IsLogOperating() ) && ( ! IsDialogSelecting() ) );
				bg_.Update();
			}
		}

		/// <summary>
		/// Rebuilds the party from BattleMng's ally list, destroying any previous one first.
		/// </summary>
		void CreateParty()
		{
			DestroyParty();

			avatarNum_ = BattleMng.GetInstance().GetAllyPartyCharacterNum();
			// The upper bound of 4 matches the four entries in the party position tables.
			solritor.Debug.Assert( ( avatarNum_ >= 0 ) && ( avatarNum_ <= 4 ) );

			avatarInfoes_ = new AvatarInfo[avatarNum_];
			solritor.Debug.Assert( avatarInfoes_ != null );
		
			for( int i=0; i<avatarNum_; i++ )
			{
				IBattleActor battleActor = BattleMng.GetInstance().GetAllyPartyActor( i );
				// The cast requires every ally actor to be a PlayerData.
				PlayerData player        = (PlayerData)battleActor;
				avatarInfoes_[i].actor   = battleActor;

				// In auto battle no status, damage or model displays are created; only the data
				// fields below are filled.
				if( ! IsAutoBattle() )
				{
					avatarInfoes_[i].actor.GetStatusDisplay().CreateDisp( LOG_TIMELINE_PARAM_MAX );
					avatarInfoes_[i].actor.GetStatusDisplay().SetEssenceInfo( avatarInfoes_[i].actor.GetBattleStatus().Essence );

					avatarInfoes_[i].actor.GetBattleDamage().CreateDisp( LOG_TIMELINE_PARAM_MAX );

					// Slot 0 is built with no reference model, and every later slot receives slot
					// 0's model.
					avatarInfoes_[i].model = new AvatarModel( player, (i == 0) ? null : avatarInfoes_[0].model, LOG_TIMELINE_PARAM_MAX );
					solritor.Debug.Assert( avatarInfoes_[i].model != null );

					avatarInfoes_[i].model.SetFaceData( player.FaceData );
				}

				avatarInfoes_[i].effect    = null;

				// For example, slot 0 with a limit size of (1000, 600) lands at (270, 120, 0).
				avatarInfoes_[i].pos       = new Vector3( initialLimitSize_.x * g_partyPosRatio[i].x, initialLimitSize_.y * g_partyPosRatio[i].y, 0f );
				avatarInfoes_[i].dir       = new Vector3( -1f, 0f, 0f );

				avatarInfoes_[i].statusPos = new Vector3( initialLimitSize_.x * g_partyStatusPosRatio[i].x, initialLimitSize_.y * g_partyStatusPosRatio[i].y, 0f );
				avatarInfoes_[i].itemPos   = Vector3.zero;

				avatarInfoes_[i].forwardRatio = 0f;
				avatarInfoes_[i].vanishRatio  = 0f;
				avatarInfoes_[i].fleeRatio    = 0f;
				avatarInfoes_[i].itemRatio    = 0f;

				avatarInfoes_[i].ClearStep();

				// Members entering with HP 0 or below start as Knockout.
				if( avatarInfoes_[i].actor.GetBattlePower().Hp <= 0 )
				{
					avatarInfoes_[i].actor.GetBattleStatus().ChangeAliveState( BattleAliveState.Knockout );
				}
			}

			// Walks the slots backwards: the last slot gets null, and each earlier slot with a
			// model gets the last slot's model.
			for( int i=avatarNum_-1; i>=0; i-- )
			{
				if( avatarInfoes_[i].model != null )
				{
					avatarInfoes_[i].model.AddAtari( (i == avatarNum_-1 ) ? null : avatarInfoes_[avatarNum_-1].model, AvatarModel.AtariSetType.Battle );
				}
			}
		}

		/// <summary>
		/// Tears down in reverse slot order, clearing statuses on each actor so they don't carry
		/// into later use, then drops the array.
		/// </summary>
		void DestroyParty()
		{
			if( avatarInfoes_ != null )
			{
				for( int i=avatarNum_-1; i>=0; i-- )
				{
					if( avatarInfoes_[i].actor.GetBattleDamage() != null )
					{
						avatarInfoes_[i].actor.GetBattleDamage().DestroyDisp();
					}
					if( avatarInfoes_[i].actor.GetStatusDisplay() != null )
					{
						avatarInfoes_[i].actor.GetStatusDisplay().ResetSkillInfoAll();
						avatarInfoes_[i].actor.GetStatusDisplay().ResetEssenceInfo();
						avatarInfoes_[i].actor.GetStatusDisplay().DestroyDisp();
					}
					if( avatarInfoes_[i].actor.GetBattleStatus() != null )
					{
						avatarInfoes_[i].actor.GetBattleStatus().ClearStatuses();
					}
					if( avatarInfoes_[i].model != null )
					{
						avatarInfoes_[i].model.PreDestroy();
						avatarInfoes_[i].model = null;
					}
				}

				avatarInfoes_ = null;
			}
		}

		/// <summary>
		/// Picks each avatar's starting animation from its alive state; slots without a model (auto
		/// battle) are skipped.
		/// </summary>
		void InitPartyAnim()
		{
			if( avatarInfoes_ != null )
			{
				for( int i=0; i<avatarNum_; i++ )
				{
					if( avatarInfoes_[i].model != null )
					{
						switch( avatarInfoes_[i].actor.GetBattleStatus().AliveState )
						{
						case BattleAliveState.Alive:
						case BattleAliveState.Flee:
						default:
							avatarInfoes_[i].model.StartAnim( AvatarModel.AnimType.BattleWait, 0 );
							// A random offset from 0 to 59 ticks keeps the waiting avatars from
							// animating in lockstep.
							avatarInfoes_[i].model.GetSprite().TickAnim( UnityEngine.Random.Range( 0, 60 ), false );
							break;
						case BattleAliveState.Knockout:
						case BattleAliveState.Vanish:
							avatarInfoes_[i].model.StartAnim( AvatarModel.AnimType.Down, 0 );
							// Down is advanced by 60 so downed avatars appear already fallen.
							avatarInfoes_[i].model.GetSprite().TickAnim(               60.0f, false );
							break;
						}
					}
				}
			}
		}
	}
}
