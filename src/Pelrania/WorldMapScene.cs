/*
 * Drives the world map screen as a state machine advanced once per Update: the handler for the
 * current State runs first, then SetupDisp pushes the shared display and operate flags into the
 * background, track, avatar, attendant, dialog, eyecatch and town menu. Start leads from None
 * through Net, LoadData (asynchronous asset bundle load), Load (object creation) and Enter
 * (fade-in) into Main, where taps on spots, the avatar, the open dialog and the menu are resolved
 * in a fixed priority. Choices then go through Confirm and PostNet, where network callbacks
 * advance the step, to Leave, which changes the town sequence or restarts the scene. In a dungeon
 * on auto, battles are computed in a coroutine spread over several frames, guarded by a
 * calculating flag that Leave and ReturnToTitle wait on. End unloads objects and the asset bundle
 * and returns to None.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Pelrania
{
	public class WorldMapScene
	{
		/// <summary>
		/// 街スポットがタップされたときのイベント
		/// </summary>
		public delegate bool OnTouchTown(string townID);
		/// <summary>
		/// Returning false keeps the enter-spot dialog from opening; a null handler counts as
		/// approval. It receives the tapped spot's name from ProcTouchOperate.
		/// </summary>
		public OnTouchTown onTouchTown;
		
		/// <summary>
		/// 街が確定したときのイベント
		/// </summary>
		public delegate bool DecidingTown(string townID);
		/// <summary>
		/// Consulted after the enter-spot dialog is decided on a town spot; false leaves
		/// selectTownID_ unchanged and the state in Main, and a null handler counts as approval.
		/// </summary>
		public DecidingTown decidingTown;
		
		/// <summary>
		/// Uniform x/y scale applied once when the avatar and attendant models are created; z stays
		/// 1.
		/// </summary>
		private const float AVATAR_SCALE_STD = 0.375f;
		private const float ATTENDANT_SCALE_STD = 0.375f;
		
		/// <summary>
		/// Fractions of the track kept free at its start and end; battle positions are spread over
		/// the remaining 0.7 of the track in GetPosByTrack.
		/// </summary>
		private const float AVATAR_TRACK_MARGIN_RATIO_PRE = 0.15f;
		private const float AVATAR_TRACK_MARGIN_RATIO_POST = 0.15f;
		
		/// <summary>
		/// Frame period of the track texture scroll: trackCount_ wraps at 60, so the V offset runs
		/// from 0 to 59/60. Also the exclusive upper bound of the random animation advance given to
		/// new models.
		/// </summary>
		private const int TRACK_SCROLL_TIME     = 60;
		private const int PEEPHOLE_SCROLL_TIME  = 300;

		/// <summary>
		/// Attendant offset from the avatar: added as is in town, while in a dungeon each axis is
		/// negated according to the avatar's heading.
		/// </summary>
		private static Vector2 g_attendOfsInTown    = new Vector2( 50f,-25f);
		private static Vector2 g_attendOfsInDungeon = new Vector2( 60f, 30f);
		
		/// <summary>
		/// Added to the avatar's world position before it is projected to the screen as the
		/// eyecatch peephole center.
		/// </summary>
		private static Vector2 g_eyecatchOfs = new Vector2( 0f, 20f);		

		/// <summary>
		/// ChangeState resets step_ to 0, so every stepped Proc method starts at its case 0 after a
		/// state change.
		/// </summary>
		private State state_;
		private int step_;

		/// <summary>
		/// Master flags combined with further conditions on each pass of the Setup*Disp methods;
		/// isForbidOperate_ overrides isOperate_ everywhere it is checked.
		/// </summary>
		private bool isDisp_;
		private bool isOperate_;
		private bool isForbidOperate_;

		private WorldMapBg bg_;
		private WorldMapTrack track_;
		/// <summary>
		/// Frame counter for the track scroll; reset to 0 by CreateTrack and advanced in
		/// SetupTrackDisp.
		/// </summary>
		private int trackCount_;

		private AvatarModel model_;
		/// <summary>
		/// Last animation started on the avatar, so SetupPartyDisp restarts an animation only when
		/// the chosen type changes.
		/// </summary>
		private AvatarModel.AnimType curAnimType_;

		private AttendantModel attendModel_;
		private AttendantModel.AnimType curAttendAnimType_;

		private DialogWindow dlgWin_;
		/// <summary>
		/// isDlgSelecting_ marks a dialog opened by this scene that still awaits a result;
		/// isDlgModal_ additionally blocks background, avatar and attendant input while selecting;
		/// dlgAtariIndex_ records which spot opened the dialog.
		/// </summary>
		private bool isDlgSelecting_;
		private bool isDlgModal_;
		private int dlgAtariIndex_;

		/// <summary>
		/// Destination town and dungeon for this session; cleared in Init and ProcStart and filled
		/// from an already loaded dungeon in ProcNet or from the dialogs.
		/// </summary>
		private string selectTownID_;
		private string selectDungeonID_;

		private BattleEyecatch eyecatch_;
		/// <summary>
		/// Eyecatch display needs both isDisp_ and this flag, which is set only when ProcNet finds
		/// a dungeon already loaded.
		/// </summary>
		private bool isEyecatchViewing_;

		private BattleScene autoBattle_;
		/// <summary>
		/// True while StartAutoBattle_coroutine runs; it stops UpdateAutoBattle from starting a
		/// second coroutine and makes Leave and ReturnToTitle wait before switching sequences.
		/// </summary>
		private bool isAutoBattleCalcing_;

		private bool isInDungeon_;

		/// <summary>
		/// Parent for the avatar and attendant game objects and toggled active with isDisp_;
		/// fetched in ProcStart, so models are reparented only when created after that.
		/// </summary>
		private GameObject objectWorld_;

		/// <summary>
		/// State logic runs before display setup, so a state change made in this call is reflected
		/// in the same call's display and operate flags.
		/// </summary>
		public void Update()
		{
			ProcState();
			
			SetupDisp();
		}

		/// <summary>
		/// Drops references without destroying anything, then clears every flag through its setter;
		/// with all references null, SetDisp and SetOperate here only store the flags.
		/// </summary>
		public void Init()
		{
			bg_    = null;
			track_ = null;
			model_ = null;
			dlgWin_ = null;
			autoBattle_ = null;

			ChangeState(State.None);

			SetUIEnable(false);
			SetDisp(false);
			SetOperate(false);
			SetForbidOperate(false);
			SetDialogSelecting(false, false);
			SetDialogSelectingAtariIndex(0);
			selectTownID_ = null;
			selectDungeonID_ = null;
			SetEyecatchViewing(false);
			SetAutoBattleCalculating(false);
			SetInDungeon(false);
			SetupDisp();
		}
		
		/// <summary>
		/// The explicit cast requires the current sequence to be a TownSeqObj. Stops BGM, ends
		/// events and destroys every created object including the dialog window, which ProcUnload
		/// leaves to ProcEnd.
		/// </summary>
		public void Term()
		{
			var currentSequence = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			currentSequence.PlayBGM(false);

			EventManager.EndEvent();
			
			DestroyAutoBattle();
			DestroyAttendant();
			DestroyParty();
			DestroyTrack();
			DestroyBg();
			DestroyEyecatch();
			DestroyDialogWindow();
		}
		
		public void SetUIEnable(bool isUIEnable)
		{
		}
		
		public void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// Forwards the flag to whichever objects exist; the eyecatch is shown only while it is
		/// also marked viewing. The one-argument overload passes false for isImmediately.
		/// </summary>
		public void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;
			if (bg_ != null) 	{ bg_.SetDisp	(isDisp_, isImmediately);						}
			if (track_ != null) { track_.SetDisp(isDisp_, isImmediately);						}
			if (model_ != null) { model_.SetDisp(isDisp_, isImmediately);						}
			if (attendModel_ != null) { attendModel_.SetDisp(isDisp_, isImmediately);			}
			if (dlgWin_ != null) { dlgWin_.SetDisp(isDisp_, isImmediately);						}
			if (eyecatch_ != null) { eyecatch_.SetDisp(isDisp_ && IsEyecatchViewing(), isImmediately);	}
		}
		
		/// <summary>
		/// Background input needs operate on and nothing else claiming input: no forbid flag, no
		/// operating dialog window, no open menu or info list and no modal selection. Spot hit
		/// areas are enabled only outside a dungeon. SetupBgDisp re-applies the same rule on each
		/// Update.
		/// </summary>
		public void SetOperate(bool isOperate)
		{
			isOperate_ = isOperate;
			if (bg_ != null) 
			{ 
				bg_.SetOperate(isOperate_ && !isForbidOperate_ && !IsDialogWindowOperating() && !IsMenuOperating() && !IsAnyInfoViewing() && !IsDialogSelectingModal()); 
				bg_.SetAtariOperateAll(!IsInDungeon());
			}
		}
		
		/// <summary>
		/// Only stored here; it takes effect on the next SetupDisp pass.
		/// </summary>
		public void SetForbidOperate(bool isForbidOperate)
		{
			isForbidOperate_ = isForbidOperate;
		}

		/// <summary>
		/// RETURN steps back one level in whichever list is open, checking the party list before
		/// the floor list; with neither open it does nothing.
		/// </summary>
		public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
		{
			var currentSequence = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			var townSubScene    = currentSequence.GetTownSubScene();

			if (id == HomeNaviBar.BTN_ID.RETURN)
			{
				if (townSubScene.IsPartyListViewing())
				{
					// An active follow process in Main takes precedence over the party list's own
					// back navigation and also clears the dialog selection.
					if (state_ == State.Main 
						&& townSubScene.IsFollowProcess()
						)
					{
						townSubScene.CancelFollowProcess();
						SetDialogSelecting(false, false);
					}
					else if (townSubScene.IsPartyListPartyListViewing())
					{
						townSubScene.SetPartyListViewing(false);
					}
					else if (townSubScene.IsPartyListConsumableViewing())
					{
						townSubScene.SetPartyListNextState(TownSubScene.PartyListState.PartyList);
					}
					else if (townSubScene.IsPartyListSnapshotViewing())
					{
						townSubScene.SetPartyListNextState(townSubScene.GetPartyListPrevStateForSnapshot());
					}
					else if (townSubScene.IsPartyListEquipmentViewing())
					{
						townSubScene.SetPartyListNextState(TownSubScene.PartyListState.Snapshot);
					}
					else if (townSubScene.IsPartyListItemDetailViewing())
					{
						townSubScene.SetPartyListNextState(townSubScene.GetPartyListPrevStateForItemDetail());
					}
				}
				else if (townSubScene.IsFloorListViewing())
				{
					if (townSubScene.IsFloorListQuestSelectViewing())
					{
						townSubScene.SetFloorListViewing(false);
					}
					else if (townSubScene.IsFloorListQuestDetailViewing())
					{
						townSubScene.SetFloorListNextState(TownSubScene.FloorListState.QuestSelect);
					}
					else if (townSubScene.IsFloorListItemDetailViewing())
					{
						townSubScene.SetFloorListNextState(townSubScene.GetFloorListPrevStateForItemDetail());
					}
				}
			}
			else if (id == HomeNaviBar.BTN_ID.PARTY)
			{
				// Opens the party list at its top level with both current and next state set to
				// PartyList; consumable and equipment changes are allowed only outside a dungeon.
				townSubScene.SetupPartyListList();
				townSubScene.SetPartyListViewing(true);
				townSubScene.SetPartyListState(TownSubScene.PartyListState.PartyList);
				townSubScene.SetPartyListNextState(TownSubScene.PartyListState.PartyList);
				townSubScene.SetPartyListConsumableSettable(!IsInDungeon());
				townSubScene.SetSnapshotEquipChangable(!IsInDungeon());
			}
			else if (id == HomeNaviBar.BTN_ID.FOLLOW)
			{
				// Follow starts only in Main and only when no follow process is running; the
				// selection is marked modal so background and avatar input stop, and the dialog
				// window is handed to the town sub-scene to drive.
				if (state_ == State.Main 
					&& !townSubScene.IsFollowProcess()
					)
				{
					SetDialogSelecting(true, true);
					townSubScene.SetDialogWindow(dlgWin_);
					townSubScene.StartFollowProcess();
				}
			}
		}

		/// <summary>
		/// Refreshes equipment visuals only when both the avatar model and the local player data
		/// exist.
		/// </summary>
		public void DoRefreshAvatarModel()
		{
			var playerData = PlayerMng.GetInstance().MyPlayer;
			if (model_ != null && playerData != null)
			{
				model_.RefreshEquipment(playerData);
			}
		}

		public bool IsCommandViewing()
		{
			return (state_ == State.Main);
		}
		
        private void SetEyecatchViewing(bool isEyecatchViewing)
        {
			isEyecatchViewing_ = isEyecatchViewing;
        }
        
        private bool IsEyecatchViewing()
        {
			return isEyecatchViewing_;
        }

        private void SetAutoBattleCalculating(bool isAutoBattleCalcing)
        {
			isAutoBattleCalcing_ = isAutoBattleCalcing;
        }
        
        private bool IsAutoBattleCalculating()
        {
			return isAutoBattleCalcing_;
        }

        private void SetInDungeon(bool isInDungeon)
        {
			isInDungeon_ = isInDungeon;
        }
        
        public bool IsInDungeon()
        {
			return isInDungeon_;
        }

        /// <summary>
        /// Delegates to the town sub-scene of the current sequence, which must be a TownSeqObj.
        /// </summary>
        public bool IsMenuOperating()
        {
			var currentSequence = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			var townSubScene    = currentSequence.GetTownSubScene();
			return (townSubScene.IsMenuOperating());
        }
        
        /// <summary>
        /// True while the party list or the floor list is open; either one blocks map touch input
        /// and several operate flags.
        /// </summary>
        public bool IsAnyInfoViewing()
        {
			var currentSequence = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			var townSubScene    = currentSequence.GetTownSubScene();
			return (townSubScene.IsPartyListViewing() || townSubScene.IsFloorListViewing());
        }
                
        /// <summary>
        /// isDlgModal_ defaults to false, so a one-argument call also clears any previous modal
        /// flag.
        /// </summary>
        private void SetDialogSelecting(bool isDlgSelecting, bool isDlgModal = false)
        {
			isDlgSelecting_ = isDlgSelecting;
			isDlgModal_ = isDlgModal;
        }
        
        private bool IsDialogSelecting()
        {
			return isDlgSelecting_;
        }

        /// <summary>
        /// Modal counts only while selecting, so clearing the selection also lifts the modal block.
        /// </summary>
        private bool IsDialogSelectingModal()
        {
			return (isDlgSelecting_ && isDlgModal_);
        }

        private void SetDialogSelectingAtariIndex(int atariIndex)
        {
			dlgAtariIndex_ = atariIndex;
        }
        
        private int GetDialogSelectingAtariIndex()
        {
			return dlgAtariIndex_;
        }

		/// <summary>
		/// Map touch input is ignored entirely while a party or floor list is open.
		/// </summary>
		private void ProcOperate()
		{
			if (!IsAnyInfoViewing())
			{
				ProcTouchOperate();
			}
		}
		
		/// <summary>
		/// Resolves at most one input per call in fixed priority: spot buttons, then the avatar,
		/// then an open dialog, then the town menu, then a plain background decide. Each handled
		/// branch clears the scroll-done and pinch-done flags, so a finished drag or pinch is not
		/// read later as a tap, and returns early.
		/// </summary>
		private void ProcTouchOperate()
		{
			// 大地図のスクロールワールドを取得.
			ScrollBg scrollBg = GetScrollBg();
			if (scrollBg == null)	return;

			var currentSequence = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			var townSubScene    = currentSequence.GetTownSubScene();

			bool isDecided = false;
			// Captured before any branch clears the flags; used below to discard an avatar tap
			// that ended a scroll or pinch.
			bool isScrollPinchDone = scrollBg.IsScrollDone() || scrollBg.IsPinchDone();

			// 街スポット.
			if (bg_ != null)
			{
				// The loop does not stop at the first decided spot, so each decided spot plays the
				// sound and may start the dialog in turn; dlgAtariIndex_ ends with the last one
				// that passed onTouchTown.
				for (int atariIndex = bg_.GetAtariNum(), i = 0; i < atariIndex; i++)
				{
					AtariButton atari = bg_.GetAtari(i);
					if (atari.IsButtonDecide())
					{
						// 決定ボタンの状態を解除.
						atari.ResetButton();
						
						// 決定の音を再生.
						SoundManager.Play("KET01");
						
						if (onTouchTown == null || onTouchTown(bg_.GetAtari(i).GetSpotName()))
						{
							SetDialogSelecting(true);
							SetDialogSelectingAtariIndex(i);
							StartEnterSpotDialog(i);
						}
						
						scrollBg.SetScrollDone(false);
						scrollBg.SetPinchDone(false);
						isDecided = true;
					}
				}
			}
			
			// 決定されたらぬける.
			if (isDecided) 	{ return; }
			
			// アバターボタン.
			if (model_ != null)
			{
				// The avatar's body hit area is the only avatar area checked here.
				AvatarAtari atari = model_.GetAtari(AvatarModel.AtariType.Body);
				if (isScrollPinchDone)
				{
					atari.ResetButton();
				}

				if (atari.IsButtonDecide())
				{
					// 決定ボタンの状態を解除.
					atari.ResetButton();
					
					// 決定の音を再生.
					SoundManager.Play("KET01");

					// The return dialog is skipped while an auto battle is computing, and when the
					// current battle is both within auto pilot and overdue, the same condition
					// under which UpdateAutoBattle starts a computation. The tap is consumed
					// either way.
					if (!IsAutoBattleCalculating())
					{
						if (!DungeonMng.GetInstance().IsCurrentBattleWithinAutoPilot() ||
						    !DungeonMng.GetInstance().IsCurrentBattleOverdue())
						{
							SetDialogSelecting(true);
							StartReturnDungeonDialog();
						}
					}
					
					scrollBg.SetScrollDone(false);
					scrollBg.SetPinchDone(false);
					scrollBg.SetDecide(false);
					isDecided = true;
				}
			}
			
			// 決定されたらぬける.
			if (isDecided) 	{ return; }
			
			// ダイアログ.
			if (IsDialogSelecting())
			{
				// Once the dialog ends, only a decided Town_EnterSpot on a town spot changes
				// state: Confirm when the spot is another town, Leave when it is the current one.
				// An ended Town_ReturnDungeon goes to PostNet whatever its result. The selection
				// is cleared in all cases.
				if (dlgWin_.IsDialogEnd())
				{
					if (dlgWin_.GetDialogType() == DialogWindow.DlgType.Town_EnterSpot)
					{
						if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)
						{
							DialogTownEnterSpotParam param = (DialogTownEnterSpotParam)(dlgWin_.GetDialogParam());

							if (param.spotType == SpotType.Town)
							{
								if (decidingTown == null || decidingTown(param.spotName))
								{
									selectTownID_ = param.spotName;
									
									if (param.isTravel)
									{
										ChangeState(State.Confirm);
									}
									else
									{
										ChangeState(State.Leave);
									}
								}
							}
						}
					}
					else if (dlgWin_.GetDialogType() == DialogWindow.DlgType.Town_ReturnDungeon)
					{
						ChangeState(State.PostNet);
					}
					
					SetDialogSelecting(false, false);
					isDecided = true;
				}
				
				// Touching, scrolling or pinching the map cancels the open dialog and clears the
				// selection.
				if (scrollBg.IsTouching() || scrollBg.IsScrolling() || scrollBg.IsPinching())
				{
					dlgWin_.CancelDialog();
					
					SetDialogSelecting(false, false);
					isDecided = true;
				}
			}
			
			// 決定されたらぬける.
			if (isDecided) 	{ return; }

			// メニュー.
			if (townSubScene.IsMenuDecide())
			{
				// The decide flag is reset before the button is read, so each press is handled
				// once. ATTENDANT starts the attendant's situational message when its tips
				// component exists; QUEST opens the floor list on quest selection; other buttons
				// are only consumed.
				townSubScene.ResetMenuDecide();

				TownMenu.BTN_ID buttonID = townSubScene.GetMenuResultButtonID();
				switch (buttonID)
				{
				case TownMenu.BTN_ID.ATTENDANT:
				{
					BuBuTips tips = GetAttendantBuBuTips();
					if (tips != null)
					{
						tips.StartSituationalMessage();
					}
				}
					break;
					
				case TownMenu.BTN_ID.QUEST:
					townSubScene.SetupFloorListQuest(false);
					townSubScene.SetFloorListState(TownSubScene.FloorListState.QuestSelect);
					townSubScene.SetFloorListNextState(TownSubScene.FloorListState.QuestSelect);
					townSubScene.SetFloorListOperate(true);
					townSubScene.SetFloorListViewing(true);
					break;
				}

				scrollBg.SetScrollDone(false);
				scrollBg.SetPinchDone(false);
				scrollBg.SetDecide(false);
				isDecided = true;
			}
			
			// 決定されたらぬける.
			if (isDecided) 	{ return; }

			// ScrollBgのみの決定判定は最後にしておくこと.
			if (scrollBg.IsDecide())
			{
				// 拡大等のワールド操作が完了したら、ScrollBg.decideにtrueが入るが、ここでfalseにもどしてしまう.
				scrollBg.SetScrollDone(false);
				scrollBg.SetPinchDone(false);
				scrollBg.SetDecide(false);
				isDecided = true;
			}
		}

		/// <summary>
		/// Runs after ProcState on each Update; each Setup* method does nothing for objects not yet
		/// created, while SetupMenuDisp queries the town sub-scene directly.
		/// </summary>
		private void SetupDisp()
		{
			if (objectWorld_ != null)
			{
				objectWorld_.SetActive(isDisp_);
			}
			SetupBgDisp();
			SetupTrackDisp();
			SetupPartyDisp();
			SetupAttendantDisp();
			SetupDialogWindowDisp();
			SetupEyecatchDisp();
			SetupMenuDisp();
		}

		/// <summary>
		/// Recreates the background and registers its scroll layer with WorldController;
		/// GetScrollBg and dialog scaling read that layer through bg_.
		/// </summary>
		private void CreateBg()
		{
			DestroyBg();
			
			bg_ = new WorldMapBg();
			solritor.Debug.Assert(bg_!=null);
			
			WorldController.SetScrollBg(bg_.GetScrollBg());
		}

		private void DestroyBg()
		{
			if (bg_ != null) 	
			{ 
				bg_.PreDestroy();
				bg_ = null;
			}
		}
		
		private void SetupBgDisp()
		{
			if (bg_ != null) 	
			{ 
				bg_.SetDisp(isDisp_);
				// Same operate rule as SetOperate, re-evaluated on each pass so dialogs, menus and
				// lists opening or closing take effect without extra calls.
				bg_.SetOperate(isOperate_ && !isForbidOperate_ && !IsDialogWindowOperating() && !IsMenuOperating() && !IsAnyInfoViewing() && !IsDialogSelectingModal());
				bg_.SetAtariOperateAll(!IsInDungeon());
				bg_.Update();
			}
		}

		/// <summary>
		/// The track is bound to a dungeon ID only in a dungeon; outside one it still exists but
		/// SetupTrackDisp keeps it hidden.
		/// </summary>
		private void CreateTrack()
		{
			DestroyTrack();
			
			track_ = new WorldMapTrack(null, 8);
			solritor.Debug.Assert(track_!=null);
			
			if (IsInDungeon())
			{
				track_.SetDungeonID(DungeonMng.GetInstance().GetDungeonID());
			}
			track_.SetUVOffset(Vector2.zero);
			
			trackCount_ = 0;
		}

		private void DestroyTrack()
		{
			if (track_ != null) 	
			{ 
				track_.PreDestroy();
				track_ = null;
			}
		}

		/// <summary>
		/// Scrolls the track texture only while a dungeon run is unfinished; once it finishes the
		/// counter freezes. Example: at trackCount_ 30 the V offset is 30/60 = 0.5, and the
		/// increment that reaches 60 wraps it to 0.
		/// </summary>
		private void SetupTrackDisp()
		{
			if (track_ != null) 	
			{ 
				if (IsInDungeon() && !DungeonMng.GetInstance().IsFinish())
				{
					++trackCount_;
					if (trackCount_ >= TRACK_SCROLL_TIME)
					{
						trackCount_ = 0;
					}
				}
				
				float uv = (float)trackCount_/TRACK_SCROLL_TIME;
				
				track_.SetDisp(isDisp_ && IsInDungeon());
				track_.SetUVOffset(new Vector2(0f, 1f * uv));

				track_.Update();
			}
		}

		/// <summary>
		/// Only the local player's avatar is created. It is placed at the current town's spot
		/// first, then moved onto the track if in a dungeon, so the background and track must exist
		/// beforehand.
		/// </summary>
		private void CreateParty()
		{
			DestroyParty();

			// 主人公は常に作る.
			{
				PlayerData my = PlayerMng.GetInstance().MyPlayer;
				if (my != null)
				{
					CreateSingleAvatar(my, true);
				}
			}
			
			SetupPartyPosByCurrentLocation();
			SetupPartyPosByTrack();
		}

		/// <summary>
		/// Starts the Wait animation advanced by a random 0 to 59 ticks, adds the Normal hit area
		/// and, when objectWorld_ exists, parents the model there with a disabled AvatarController
		/// tagged MyAvatar.
		/// </summary>
		private void CreateSingleAvatar(PlayerData player, bool isApplyFaceDataToModel)
		{
			model_ = new AvatarModel(player, null, 8);
			solritor.Debug.Assert(model_!=null);
			
			if (isApplyFaceDataToModel)
			{
				model_.SetFaceData(player.FaceData);
			}

			curAnimType_ = AvatarModel.AnimType.Wait;
			model_.StartAnim(curAnimType_, 0);
			model_.GetSprite().TickAnim(Random.Range(0, TRACK_SCROLL_TIME));
			
			model_.AddAtari(null, AvatarModel.AtariSetType.Normal);

			GameObject avatar = model_.GetGameObject();
			if (avatar != null && objectWorld_ != null)
			{
				avatar.transform.parent = objectWorld_.transform;
				
				var avatarController = avatar.AddComponent<AvatarController>();
				avatarController.SetAvatarModel(model_);
				avatarController.playerID = player.PlayerID;
				avatarController.SetTag("MyAvatar");
				avatarController.enabled = false;
			}

			// Initial pose at the origin facing -x at standard scale; CreateParty repositions it
			// right after.
			model_.SetPos(Vector3.zero);
			model_.SetDir(new Vector3(-1f, 0f, 0f));
			model_.SetScale(new Vector3(AVATAR_SCALE_STD, AVATAR_SCALE_STD, 1f));
		}

		private void DestroyParty()
		{
			if (model_ != null)
			{
				model_.PreDestroy();
				model_ = null;
			}
		}

		/// <summary>
		/// In a dungeon the avatar follows the track each pass and runs until the run finishes,
		/// then waits on a win or goes down on a loss. Avatar input is enabled only in a dungeon
		/// during Main.
		/// </summary>
		private void SetupPartyDisp()
		{
			if (model_ != null)
			{
				SetupPartyPosByTrack();

				// ダンジョン探索中はアニメーションを切り替える.
				if (IsInDungeon())
				{
					AvatarModel.AnimType animType;
					if (DungeonMng.GetInstance().IsFinish())
					{
						if (DungeonMng.GetInstance().IsWin())
						{
							animType = AvatarModel.AnimType.Wait;
						}
						else
						{
							animType = AvatarModel.AnimType.Down;
						}
					}
					else
					{
						animType = AvatarModel.AnimType.Run;
					}

					if (animType != curAnimType_)
					{
						model_.StartAnim(animType, 0);
						curAnimType_ = animType;
					}
				}

				model_.SetDisp(isDisp_);
				model_.SetOperate(isOperate_ && !isForbidOperate_ && !IsDialogWindowOperating() && !IsAnyInfoViewing() && !IsDialogSelectingModal() && IsInDungeon() && state_ == State.Main);
				model_.Update();
			}
		}

		private void SetupPartyPosByCurrentLocation()
		{
			if (model_ == null) return;
			
			model_.SetPos(GetPosByCurrentLocation());
			model_.SetDir(new Vector3(-1f, 0f, 0f));
		}
		
		private void SetupPartyPosByTrack()
		{
			if (model_ == null) return;
			
			if (IsInDungeon())
			{
				bool isDirRight;
				bool isDirUp;
				model_.SetPos(GetPosByTrack(out isDirRight, out isDirUp));
				model_.SetDir(new Vector3((isDirRight)? 1f: -1f, 0f, 0f));
			}
		}

		/// <summary>
		/// Looks for the spot whose name equals the current location; with no match index stays 0
		/// and the first spot is used, and with no background or no spots the origin is returned. z
		/// is -10 plus y times 0.005, e.g. y = 200 gives z = -9.
		/// </summary>
		private Vector3 GetPosByCurrentLocation()
		{
			Vector3 pos = Vector3.zero;
			
			if (bg_ != null && bg_.GetAtariNum() > 0)
			{
				int shpotNum = bg_.GetAtariNum();
				int index = 0;
				for (int i = 0; i < shpotNum; i++)
				{
					var spotName = bg_.GetAtari(i).GetSpotName();
					if (spotName == TownData.Town.CurrentLocation)
					{
						index = i;
						break;
					}
				}

				Vector2 p = (Vector2)bg_.GetAtariWorldPos(index);
				pos.x = p.x;
				pos.y = p.y;
				pos.z = -10f + p.y * 0.005f;
			}
			
			return pos;
		}

		/// <summary>
		/// Maps battle progress to track ratios: battle k of n sits at 0.15 + 0.7*k/n. Example with
		/// n = 4, k = 1: pre = 0.15 + 0.7*1/4 = 0.325 and post uses k+1 = 2 for 0.5. The model is
		/// placed at pre and faces toward post.
		/// </summary>
		private Vector3 GetPosByTrack(out bool isDirRight, out bool isDirUp)
		{
			Vector3 pos = Vector3.zero;

			isDirRight = false;
			isDirUp = false;

			if (IsInDungeon())
			{
				if (track_ != null)
				{
					float arrivePointPre = 0f;
					float arrivePointPost = 1f;

					// A finished and won run parks the model at 0.85 with post at the track end 1.
					if (DungeonMng.GetInstance().IsFinish() && DungeonMng.GetInstance().IsWin())
					{
						arrivePointPre  = 1f - AVATAR_TRACK_MARGIN_RATIO_POST;
						arrivePointPost = 1f;
					}
					else
					{
						int totalBattleIndex   = DungeonMng.GetInstance().GetCurrentBattleIndex();
						int totalBattleNum     = DungeonMng.GetInstance().GetBattleNum();
						// With at most one battle pre is 0.15 and post is 1; an index at or past
						// the count clamps pre to 0.85.
						if (totalBattleNum <= 1)
						{
							arrivePointPre  = AVATAR_TRACK_MARGIN_RATIO_PRE;
						}
						else if (totalBattleIndex >= totalBattleNum)
						{
							arrivePointPre  = 1f - AVATAR_TRACK_MARGIN_RATIO_POST;
						}
						else
						{
							arrivePointPre  = AVATAR_TRACK_MARGIN_RATIO_PRE + (1f - AVATAR_TRACK_MARGIN_RATIO_PRE - AVATAR_TRACK_MARGIN_RATIO_POST) * totalBattleIndex/totalBattleNum;
						}

						// For the last battle, e.g. k = 3 of 4, pre is 0.675 and post is clamped
						// to 0.85 instead of the formula's 0.85-or-beyond value.
						int next_totalBattleIndex = totalBattleIndex + 1;
						if (totalBattleNum <= 1)
						{
							arrivePointPost = 1f;
						}
						else if (next_totalBattleIndex >= totalBattleNum)
						{
							arrivePointPost = 1f - AVATAR_TRACK_MARGIN_RATIO_POST;
						}
						else
						{
							arrivePointPost = AVATAR_TRACK_MARGIN_RATIO_PRE + (1f - AVATAR_TRACK_MARGIN_RATIO_PRE - AVATAR_TRACK_MARGIN_RATIO_POST) * next_totalBattleIndex/totalBattleNum;
						}
					}

					// 位置計算.
					Vector3 pPosPre  = track_.GetTrackPosByArriveRatio(arrivePointPre );
					Vector3 pPosPost = track_.GetTrackPosByArriveRatio(arrivePointPost);
					
					pos.x = pPosPre.x;
					pos.y = pPosPre.y;
					pos.z = -10f + pPosPre.y * 0.005f;
					
					// Direction comes from comparing the two track points; equal x counts as
					// facing left and equal y as not up.
					isDirRight = pPosPost.x > pPosPre.x;
					isDirUp    = pPosPost.y > pPosPre.y;
				}
			}

			return pos;
		}
		
		/// <summary>
		/// Mirrors CreateParty for the attendant, placed at an offset from the avatar's spot and
		/// then on the track when in a dungeon.
		/// </summary>
		private void CreateAttendant()
		{
			DestroyAttendant();
			
			CreateSingleAttendant();
			
			SetupAttendantPosByCurrentLocation();
			SetupAttendantPosByTrack();
		}
		
		/// <summary>
		/// Built like the avatar, except its game object is the sprite's root child, which gets a
		/// disabled AvatarController tagged MyAttendant and a BuBuWorldMapTips component;
		/// GetAttendantBuBuTips looks on that same root.
		/// </summary>
		private void CreateSingleAttendant()
		{
			attendModel_ = new AttendantModel(string.Empty, null, 8);
			solritor.Debug.Assert(attendModel_ != null);

			curAttendAnimType_ = AttendantModel.AnimType.Wait;
			attendModel_.StartAnim(curAttendAnimType_);
			attendModel_.GetSprite().TickAnim(Random.Range(0, TRACK_SCROLL_TIME));
			
			attendModel_.AddAtari(null);
			
			GameObject attendant = attendModel_.GetSprite().FindGameObject("root");
			if (attendant != null && objectWorld_ != null)
			{
				attendant.transform.parent = objectWorld_.transform;
				
				var attendantController = attendant.AddComponent<AvatarController>();
				attendantController.SetAvatarModel(attendModel_);
				attendantController.SetTag("MyAttendant");
				attendantController.enabled = false;
				
				attendant.AddComponent<BuBuWorldMapTips>();
			}

			attendModel_.SetPos(Vector3.zero);
			attendModel_.SetDir(new Vector3(-1f, 0f, 0f));
			attendModel_.SetScale(new Vector3(ATTENDANT_SCALE_STD, ATTENDANT_SCALE_STD, 1f));

		}

		private void DestroyAttendant()
		{
			if (attendModel_ != null)
			{
				attendModel_.PreDestroy();
				attendModel_ = null;
			}
		}

		/// <summary>
		/// The attendant runs while a dungeon run is unfinished and waits once it finishes, win or
		/// lose. Unlike the avatar, its input does not require being in a dungeon.
		/// </summary>
		private void SetupAttendantDisp()
		{
			if (attendModel_ != null)
			{
				SetupAttendantPosByTrack();

				// ダンジョン探索中はアニメーションを切り替える.
				if (IsInDungeon())
				{
					AttendantModel.AnimType animType;
					if (DungeonMng.GetInstance().IsFinish())
					{
						animType = AttendantModel.AnimType.Wait;
					}
					else
					{
						animType = AttendantModel.AnimType.Run;
					}
					
					if (animType != curAttendAnimType_)
					{
						attendModel_.StartAnim(animType);
						curAttendAnimType_ = animType;
					}
				}

				attendModel_.SetDisp(isDisp_);
				attendModel_.SetOperate(isOperate_ && !isForbidOperate_ && !IsDialogWindowOperating() 
					&& !IsAnyInfoViewing() && !IsDialogSelectingModal() && state_ == State.Main);
				attendModel_.Update();
			}
		}
		
		/// <summary>
		/// Example: an avatar spot at (100, 200) puts the attendant at (150, 175), with z
		/// recomputed as -10 + 175*0.005 = -9.125.
		/// </summary>
		private void SetupAttendantPosByCurrentLocation()
		{
			if (attendModel_ == null) return;
			
			var pos = GetPosByCurrentLocation();
			pos.x += g_attendOfsInTown.x;
			pos.y += g_attendOfsInTown.y;
			pos.z = -10f + pos.y * 0.005f;

			attendModel_.SetPos(pos);
			attendModel_.SetDir(new Vector3(-1f, 0f, 0f));
		}
		
		/// <summary>
		/// In a dungeon the offset sign flips on each axis to the side opposite the heading:
		/// heading right and not up, (100, 200) becomes (40, 230).
		/// </summary>
		private void SetupAttendantPosByTrack()
		{
			if (attendModel_ == null) return;
			
			if (IsInDungeon())
			{
				bool isDirRight;
				bool isDirUp;
				var pos = GetPosByTrack(out isDirRight, out isDirUp);
				pos.x += (isDirRight)? -g_attendOfsInDungeon.x: g_attendOfsInDungeon.x;
				pos.y += (isDirUp)?    -g_attendOfsInDungeon.y: g_attendOfsInDungeon.y;
				pos.z = -10f + pos.y * 0.005f;

				attendModel_.SetPos(pos);
				attendModel_.SetDir(new Vector3((isDirRight)? 1f: -1f, 0f, 0f));
			}
		}

		/// <summary>
		/// Returns null when the attendant, its root object or the BuBuTips component is missing;
		/// both callers check for null.
		/// </summary>
		private BuBuTips GetAttendantBuBuTips()
		{
			BuBuTips tips = null;
			
			if (attendModel_ == null) 					{	return tips;	}
			
			GameObject obj = attendModel_.GetSprite().FindGameObject("root");
			if (obj == null)							{	return tips;	}

			tips = obj.GetComponent<BuBuTips>();

			return tips;
		}

		/// <summary>
		/// The window comes from DialogWindowMng with layer 8 and is released through it; it is
		/// created in ProcStart before the other scene objects and survives ProcUnload until
		/// ProcEnd.
		/// </summary>
		private void CreateDialogWindow()
		{
			DestroyDialogWindow();
			
			dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow(8, string.Empty);
			solritor.Debug.Assert(dlgWin_ != null);
		}

		private void DestroyDialogWindow()
		{
			if (dlgWin_ != null) 	{ 
				DialogWindowMng.GetInstance().DestroyDialogWindow(dlgWin_);
				dlgWin_ = null;
			}
		}

		/// <summary>
		/// A modal selection keeps the dialog operable even while an info list is open; otherwise
		/// an open list disables it. Its scale follows the map pinch on each pass.
		/// </summary>
		private void SetupDialogWindowDisp()
		{
			if (dlgWin_ != null) 	{ 
				dlgWin_.SetDisp(isDisp_);
				if (IsDialogSelecting() && IsDialogSelectingModal())
				{
					dlgWin_.SetOperate(isOperate_ && !isForbidOperate_);
				}
				else
				{
					dlgWin_.SetOperate(isOperate_ && !isForbidOperate_ && !IsAnyInfoViewing() );
				}
					
				float pinchRatio = CalcDialogWindowScaleRatio();
				dlgWin_.SetScale(new Vector3(pinchRatio, pinchRatio, 1f));
			}
		}
		
		private bool IsDialogWindowOperating()
		{
			return DialogWindowMng.GetInstance().IsOperating();
		}
		
		/// <summary>
		/// Only a layer 8 dialog tracks the map zoom: it takes the scroll layer's pinch ratio,
		/// multiplied by the screen-inch factor in Main. Any other layer, or a missing scroll
		/// layer, gives 1. dlgWin_ must not be null.
		/// </summary>
		private float CalcDialogWindowScaleRatio()
		{
			if (dlgWin_.GetLayer() == 8)
			{
				ScrollBg scrollBg = GetScrollBg();
				if (scrollBg != null)
				{
					float pinchRatio = scrollBg.GetPinchRatio();

					if (state_ == State.Main)
					{
						pinchRatio *= GameConst.scaleByScreenInch;
					}

					return pinchRatio;
				}
			}
			
			return 1f;
		}

		/// <summary>
		/// Outside a dungeon the background type is a fixed default; in a dungeon it is looked up
		/// from selectDungeonID_, which ProcNet sets before ProcLoad calls this.
		/// </summary>
		private void CreateEyecatch()
		{
			DestroyEyecatch();

			BattleBgType bgType = BattleBgType.Canah_SandDunes;
			if (IsInDungeon())
			{
				BattleDataHelper.BattleBgInfo info = BattleDataHelper.SearchBattleBgInfoByDungeonID(selectDungeonID_);
				bgType = info.bgType;
			}
			eyecatch_ = new BattleEyecatch(BattleEyecatch.Mode.WorldMap, bgType);
			solritor.Debug.Assert(eyecatch_ != null);
		}

		private void DestroyEyecatch()
		{
			if (eyecatch_ != null) 
			{
				eyecatch_.PreDestroy();
				eyecatch_ = null;
			}
		}

		/// <summary>
		/// Projects the avatar object's position plus the offset through the world camera, then
		/// shifts screen pixels to be centered and divides by the resolution ratio. Example: on a
		/// 1080 by 1920 screen with ratio 1, screen point (540, 960) becomes (0, 0).
		/// </summary>
		private void SetupEyecatchDisp()
		{
			if (eyecatch_ != null)
			{
				eyecatch_.SetDisp(isDisp_ && IsEyecatchViewing());
				eyecatch_.SetOperate(false);
			
				if (model_ != null)
				{
					GameObject target = model_.GetGameObject();
					if (target != null)
					{
						Vector3 pos = target.transform.position;
						pos.x += g_eyecatchOfs.x;
						pos.y += g_eyecatchOfs.y;
						
						Vector3 screenPos = GameConst.worldCamera.WorldToScreenPoint(pos);
						
						Vector2 resolution = GameConst.GetResolution();
						float resolutionRatio = GameConst.GetResolutionRatio();
						screenPos.x = (screenPos.x + resolution.x * -0.5f)/resolutionRatio;
						screenPos.y = (screenPos.y + resolution.y * -0.5f)/resolutionRatio;
						
						eyecatch_.SetPeepholeBasePos(screenPos);
					}
				}
				
				eyecatch_.Update();
			}
		}

		/// <summary>
		/// The battle scene is initialized hidden and is driven in this file only by the
		/// auto-battle coroutine.
		/// </summary>
		private void CreateAutoBattle()
		{
			DestroyAutoBattle();
			
			autoBattle_ = new BattleScene();
			solritor.Debug.Assert(autoBattle_ != null);
			
			autoBattle_.Init();
			autoBattle_.SetDisp(false);
		}

		private void DestroyAutoBattle()
		{
			if (autoBattle_ != null)
			{
				autoBattle_.Term();
				autoBattle_ = null;
			}
		}
		
		/// <summary>
		/// Called on each Main pass. Setting the calculating flag inside the loop makes its
		/// condition false, so at most one coroutine starts per call and none again until the
		/// coroutine clears the flag.
		/// </summary>
		private void UpdateAutoBattle()
		{
			if (IsInDungeon() && DungeonMng.GetInstance().IsAuto())
			{
				if (autoBattle_ != null)
				{
					float startTime = Time.realtimeSinceStartup;
					// Time slice for the coroutine: it yields once more than 0.01 s of real time
					// has passed since the last yield.
					float deltaTime = 0.01f;

					while (!IsAutoBattleCalculating() && DungeonMng.GetInstance().IsCurrentBattleWithinAutoPilot() && DungeonMng.GetInstance().IsCurrentBattleOverdue())
					{
						SetAutoBattleCalculating(true);

						GameMain.inst.StartCoroutine(StartAutoBattle_coroutine(startTime, deltaTime));
					}
				}
			}
		}
		
		/// <summary>
		/// Computes the current battle over several frames and records the result in DungeonMng.
		/// Both recorders get the current battle's end date-time with camouflage switched on for
		/// the duration, then off again; sleep is disabled meanwhile and re-enabled at the end.
		/// </summary>
		private IEnumerator StartAutoBattle_coroutine(float startTime, float deltaTime)
		{
			// スリープオフ
			solritor.Sleep.Disable(0f);
			
			DungeonMng.GetInstance().Recorder.SetCamouflageDateTime(DungeonMng.GetInstance().GetCurrentBattleEndDateTime());
			DungeonMng.GetInstance().Recorder.SetCamouflage(true);

			DungeonMng.GetInstance().LocalRecorder.SetCamouflageDateTime(DungeonMng.GetInstance().GetCurrentBattleEndDateTime());
			DungeonMng.GetInstance().LocalRecorder.SetCamouflage(true);

			autoBattle_.Start();
			autoBattle_.UpdateForAutoBattle();

			// A negative elapsed time also forces a yield and restarts the slice; after each yield
			// the battle keeps updating in the same frame.
			while (!autoBattle_.IsBattleEnd())
			{
				float dT = Time.realtimeSinceStartup - startTime;
				if (dT > deltaTime || dT < 0f )
				{
					yield return null;
					startTime = Time.realtimeSinceStartup;
				}
				
				autoBattle_.UpdateForAutoBattle();
			}

			// A win moves to the next battle at turn 0 unless it was the last, which finishes the
			// run as a win; any other result finishes it as a loss. isNextBattleOverdue is true
			// only when the next battle is already overdue, and UpdateAutoBattle may then start
			// another coroutine for it on a later pass.
			bool isNextBattleOverdue = false;
			if (autoBattle_.GetBattleResult() == BattleResult.Win)
			{
				if (DungeonMng.GetInstance().IsCurrentBattleLastBattle())
				{
					DungeonMng.GetInstance().SetFinish(true);
					DungeonMng.GetInstance().SetWin(true);
				}
				else
				{
					int  battleIndex = DungeonMng.GetInstance().GetCurrentBattleIndex();
					isNextBattleOverdue = DungeonMng.GetInstance().IsBattleOverdue(battleIndex + 1);
					DungeonMng.GetInstance().SetCurrentBattleIndex(battleIndex + 1);
					DungeonMng.GetInstance().SetCurrentTurnIndex(0);
				}
			}
			else
			{
				DungeonMng.GetInstance().SetFinish(true);
				DungeonMng.GetInstance().SetWin(false);
			}

			if (!isNextBattleOverdue)
			{
				// Progress is saved locally and uploaded only when the next battle is not overdue;
				// otherwise only the current result is set up.
				autoBattle_.SaveDungeonProgress(false, (autoBattle_.GetBattleResult() == BattleResult.Win), false);
				
				// 放置クエストの進捗のみprogress.jsonに保存されるので、次回ロード時に上書きされないようUploadに流す.
				TimelineDataHelper.ParseCurrentRecordsAndAddToReceiveTimelines();
				NetServiceLocator.GetService().SendRequest(NetRequestFactory.BuildSaveDungeonProgressRequest());
			}
			else
			{
				// 即時には保存されないが、再描画に必要な現バトル結果のみ設定しておく.
				autoBattle_.SetupDungeonProgress(false, (autoBattle_.GetBattleResult() == BattleResult.Win));
			}

			autoBattle_.EndForAutoBattle();
			
			DungeonMng.GetInstance().Recorder.SetCamouflage(false);
			DungeonMng.GetInstance().LocalRecorder.SetCamouflage(false);

			if (eyecatch_ != null)
			{
				// Marks the eyecatch as calculated once the result is recorded.
				eyecatch_.SetCalculated(true);
			}
			
			// スリープオン
			solritor.Sleep.Enable(10f);
			
			// Cleared last, after all bookkeeping, so states waiting on it proceed only once the
			// result and saves are done.
			SetAutoBattleCalculating(false);
		}
		
		/// <summary>
		/// Shows the town menu only in Main with operation not forbidden, the dialog manager not
		/// busy and no list open. The attendant button is shown and enabled only when its tips
		/// report a startable situational message.
		/// </summary>
		private void SetupMenuDisp()
		{
			var currentSequence = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			var townSubScene    = currentSequence.GetTownSubScene();
			if (townSubScene == null) return;
			
			townSubScene.SetMenuViewing(
				state_ == State.Main && !isForbidOperate_ && !DialogWindowMng.GetInstance().IsBusy() && !(townSubScene.IsPartyListViewing() || townSubScene.IsFloorListViewing())
			);
			
			bool started = false;
			BuBuTips tips = GetAttendantBuBuTips();
			if (tips != null)
			{
				started = tips.IsStartableSituationalMessage();
			}
			
			townSubScene.SetMenuButtonDisp(TownMenu.BTN_ID.ATTENDANT, started);
			townSubScene.SetMenuButtonOperate(TownMenu.BTN_ID.ATTENDANT, started);
		}

		private ScrollBg GetScrollBg()
		{
			return (bg_ != null)? bg_.GetScrollBg(): null;
		}

		/// <summary>
		/// Busy from Start until End or ProcEnd returns the state to None.
		/// </summary>
		public bool IsBusy()
		{
			return (state_ != State.None);
		}

		/// <summary>
		/// Only sets the state; the work begins in the next Update.
		/// </summary>
		public void Start()
		{
			ChangeState(State.Start);
		}

		/// <summary>
		/// Tears down at once instead of stepping through Unload and End; the states those methods
		/// set are then overridden by None.
		/// </summary>
		public void End()
		{
			ProcUnload();
			ProcEnd();
			
			ChangeState(State.None);
		}

		/// <summary>
		/// ProcState has no case for None or Num, so in those states Update only refreshes the
		/// display.
		/// </summary>
		private enum State
		{
			None,
			Start,
			Net,
			Load,
			LoadData,
			Enter,
			Main,
			ReturnToTitle,
			Confirm,
			PostNet,
			Leave,
			Unload,
			End,
			
			Num
		};

		private void ChangeState(State state)
		{
			state_ = state;
			step_ = 0;
		}

		private void ChangeStep(int step)
		{
			step_ = step;
		}
		
		private void ProcState()
		{
			switch (state_)
			{
			case State.Start:		ProcStart();			break;
			case State.Net:			ProcNet();				break;
			case State.Load:		ProcLoad();				break;
			case State.LoadData:	ProcLoadData();			break;
			case State.Enter:		ProcEnter();			break;
			case State.Main:		ProcMain();				break;
			case State.ReturnToTitle: ProcReturnToTitle();	break;
			case State.Confirm:		ProcConfirm();			break;
			case State.PostNet:		ProcPostNet();			break;
			case State.Leave:		ProcLeave();			break;
			case State.Unload:		ProcUnload();			break;
			case State.End:			ProcEnd();				break;
			}

			// Auto battles are checked only when the state is still Main after its handler has
			// run.
			if (state_ == State.Main)
			{
				UpdateAutoBattle();
			}
		}
		
		/// <summary>
		/// Resets selection and flags, binds the world root object, registers with EventManager and
		/// creates the dialog window. The fade ratio is set to -1 before anything loads; ProcEnter
		/// later fades to 0.
		/// </summary>
		private void ProcStart()
		{
			// 街選択情報を初期化.
			SetDialogSelecting(false, false);
			SetDialogSelectingAtariIndex(0);
			selectTownID_ = null;
			selectDungeonID_ = null;
			SetEyecatchViewing(false);
			SetAutoBattleCalculating(false);
			SetInDungeon(false);

			objectWorld_ = WorldController.GetGameObject();
			
			EventManager.StartWorldMapScene(this);

			CreateDialogWindow();				
			
			FadeMng.GetInstance().SetFadeRatio(-1f);
			
			ChangeState(State.Net);
		}

		private void ProcNet()
		{
			// When a dungeon is already loaded, the session resumes it: its travel info gives the
			// destination town, and the eyecatch and in-dungeon flags are set. Inventory and
			// follow lists are prepared either way before LoadData.
			if (DungeonMng.GetInstance().IsDungeonLoaded)
			{
				selectDungeonID_ = DungeonMng.GetInstance().GetDungeonID();

				TownDataHelper.TravelInfo travelInfo = TownDataHelper.SearchTravelInfoByDungeonID(selectDungeonID_);
				selectTownID_ = travelInfo.dstTownID;

				SetEyecatchViewing(true);
				
				SetInDungeon(true);
			}

			// 手下の情報を準備しておく.
			var currentSequence = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			currentSequence.SetupInventoryList();
			currentSequence.GetFollowScene().SetupFollowList(FollowData.Follow.MyFollowingData, true);
			currentSequence.GetFollowScene().SetupFollowerList(FollowData.Follow.MyFollowerData, true);
			currentSequence.NotifyRefreshAvatarModel();

			ChangeState(State.LoadData);
		}

		private void ProcLoadData()
		{
			switch (step_)
			{
			// Advancing to step 1 first keeps later passes from requesting the bundle again while
			// it loads; the load callback switches to Load.
			case 0:
				ChangeStep(1);
				DataLoader.LoadAssetBundleIntoMemory(
					"worldmap",
					() =>
					{
						ChangeState(State.Load);
					}
				);
				break;
				
			case 1:
				break;
			}
		}
		
		private void ProcLoad()
		{
			// The party and attendant are placed from the background's spots and the track, so
			// those are created first; the eyecatch reads selectDungeonID_ set in ProcNet. The
			// scroll view is then centered on the avatar.
			CreateEyecatch();
			CreateBg();
			CreateTrack();
			CreateParty();
			CreateAttendant();
			CreateAutoBattle();

			{
				ScrollBg scrollBg = GetScrollBg();
				if (scrollBg != null && model_ != null)
				{
					Vector3 p = model_.GetPos();
					Vector2 scrollWorldPos;
					scrollWorldPos.x = p.x;
					scrollWorldPos.y = p.y;

					scrollBg.SetScrollPos(scrollWorldPos);
				}
			}
			
			// パーティが空だったら自分だけ加える.
			if (PlayerMng.GetInstance().PartyPlayers.GetPlayerNum() <= 0)
			{
				var player = PlayerMng.GetInstance().MyPlayer;
				if (player != null)
				{
					PlayerMng.GetInstance().PartyPlayers.AddPlayer(player);
					PlayerMng.GetInstance().TimelinePlayers.AddPlayer(player, true);
				}
			}
			
			var currentSequence = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			currentSequence.PlayBGM(true);

			EventManager.StartWorldMapEvent();

			ChangeState(State.Enter);
		}

		private void ProcEnter()
		{
			switch (step_)
			{
			// Starts a fade to 0 with duration argument 16 and enters Main once FadeMng reports
			// the fade finished.
			case 0:
				FadeMng.GetInstance().StartFade(0f, 16);
			
				ChangeStep(1);
				break;
				
			case 1:
				if (!FadeMng.GetInstance().IsFading())
				{
					ChangeState(State.Main);
				}
				break;
			}
		}

		/// <summary>
		/// Touch input is processed only while operate is on, while follow processing runs on each
		/// Main pass. A completed check-in, noticed only while shown, operable and not forbidden,
		/// is consumed and sends the scene to ReturnToTitle with home operation disabled.
		/// </summary>
		private void ProcMain()
		{
			if (isOperate_) 
			{ 
				ProcOperate();	
			}
			
			var currentSequence = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			var townSubScene    = currentSequence.GetTownSubScene();
			townSubScene.ProcFollow();
			
			if (isDisp_ && isOperate_ && !isForbidOperate_ && DateTimeManager.IsCheckinDone())
			{
				DateTimeManager.ResetCheckinDone();
				
				currentSequence.SetHomeOperate(false);
				ChangeState(State.ReturnToTitle);
			}
		}
		
		/// <summary>
		/// Shows a notice dialog, waits for it to close, fades out and stops BGM, then waits for
		/// any running auto battle and the fade before re-enabling home operation and jumping to
		/// the title sequence.
		/// </summary>
		private void ProcReturnToTitle()
		{
			var currentSequence = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			switch (step_)
			{
			case 0:
				FollowUty.StartReturnToTitleNotifyDialog(dlgWin_);
				
				ChangeStep(1);
				break;

			case 1:
				if (dlgWin_.IsDialogEnd())
				{
					ChangeStep(10);
				}
				break;

			case 10:
				FadeMng.GetInstance().StartFade(-1f, 16);

				currentSequence.PlayBGM(false);
				
				ChangeStep(11);
				break;
				
			case 11:
				if (IsAutoBattleCalculating()) { return; }

				if (!FadeMng.GetInstance().IsFading())
				{
					var townSeq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
					townSeq.SetHomeOperate(true);
					SequenceMng.GetInstance().JumpSequence(SequenceMng.GetInstance().GetCurrentSequence(), SEQID.TITLE, 0);
				}
				break;
			}
		}

		/// <summary>
		/// Step 0 opens a modal yes/no dialog and step 1 waits for it. On yes, the dungeon between
		/// the current town and selectTownID_ is chosen, highest, target and auto-pilot floors are
		/// all set to its floor count (1 if unknown) and spent stamina to 0 before PostNet; any
		/// other ending returns to Main.
		/// </summary>
		private void ProcConfirm()
		{
			switch (step_)
			{
			case 0:
				SetDialogSelecting(true, true);
				StartTravelConfirmDialog();
				
				ChangeStep(1);
				break;
				
			case 1:
				if (dlgWin_.IsDialogEnd())
				{
					bool isOk = false;
					if (dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo &&
					    dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)
					{
						string srcTownID = TownData.Town.CurrentLocation;
						string dstTownID = selectTownID_;
						TownDataHelper.TravelInfo travelInfo = TownDataHelper.SearchTravelInfoByTownID(srcTownID, dstTownID);

						// 選択したダンジョンをセットアップ.
						selectDungeonID_ = travelInfo.dungeonID;
						int maxFloorNum = 1;
						if (TownData.Town.Dungeons.ContainsKey(selectDungeonID_))
						{
							maxFloorNum = TownData.Town.Dungeons[selectDungeonID_].NumFloors;
						}

						// 上記ではセーフティ的な入力トラップ.
						DungeonMng.GetInstance().SetHighestFloor(maxFloorNum);
						DungeonMng.GetInstance().SetTargetFloor(maxFloorNum);
						DungeonMng.GetInstance().SetAutoPilotFloor(maxFloorNum);
						DungeonMng.GetInstance().SetSpentStamina(0);

						isOk = true;
					}
					
					SetDialogSelecting(false, false);
					
					if (isOk)
					{
						ChangeState(State.PostNet);
					}
					else
					{
						ChangeState(State.Main);
					}
				}
				break;
			}
		}

		/// <summary>
		/// Without a valid player ID nothing is sent and the state returns to Main; a continuing
		/// dungeon goes straight to Leave. A new dungeon sends the party, then the selected
		/// consumables, then requests the travel instance; callbacks advance the step, while steps
		/// 1, 2 and 11 only wait.
		/// </summary>
		private void ProcPostNet()
		{
			switch (step_)
			{
			case 0:
				if (!GameSave.IsPlayerIDValid())
				{
				// ローカルセーブデータ運用中.
					ChangeState(State.Main);	
				}
				else
				{
					if (IsInDungeon())
					{
						// 継続中のダンジョンへのアクセス.
						ChangeState(State.Leave);	
					}
					else
					{
						// 新規ダンジョンへのアクセス.
						NetRequest requestParty = NetRequestFactory.BuildSetPartyRequest(GameSave.PlayerID, GetPartyPlayerIDs());
						requestParty.Block = true;
						// Runs when the party request answers: saves the party locally, sends the
						// non-empty selected consumable IDs and moves to step 2; the consumables
						// callback then moves to step 10.
						requestParty.Callback += _ =>
						{
							PlayerDataHelper.SaveReplicaParty();

							List<string> consList = new List<string>();
							solritor.Debug.Assert(consList != null);
							for (int index = 0, NUM = InventoryData.Inventory.SelectedConsumableItemList.Count; index < NUM; ++index)
							{
								var consumableID = InventoryData.Inventory.SelectedConsumableItemList[index];
								if (!string.IsNullOrEmpty(consumableID))
								{
									consList.Add(consumableID);
								}
							}

							NetRequest requestCons = NetRequestFactory.BuildSetSelectedConsumablesRequest(GameSave.PlayerID, consList);
							requestCons.Callback += consObj =>
							{
								ChangeStep(10);
							};
							NetServiceLocator.GetService().SendRequest(requestCons);
							
							ChangeStep(2);
						};
						NetServiceLocator.GetService().SendRequest(requestParty);
						
						ChangeStep(1);
					}
				}
				break;
				
			case 1:
				break;
				
			case 2:
				break;
				
			case 10:
				{
					NetRequest request = NetRequestFactory.BuildGetTownTravelInstanceRequest(GameSave.PlayerID, TownData.Town.CurrentLocation, selectTownID_);
					// On success: sets up battle data with auto on, updates whichever stamina
					// values the response carries, records the event timeline key (empty if
					// absent), clears acquisitions, saves the initial progress locally and uploads
					// it; Leave follows only when that upload answers.
					request.Callback += response =>
					{
						DungeonMng.GetInstance().SetupBattleData(response["travel"] as IDictionary);
						DungeonMng.GetInstance().SetAuto(true);

						// スタミナに関連する情報.
						if (response.ContainsKey("maxStamina") && response["maxStamina"] != null)
						{
							int token = int.Parse(response["maxStamina"].ToString());
							StaminaData.SetMaxStamina(token);
						}

						if (response.ContainsKey("stamina") && response["stamina"] != null
								&& response.ContainsKey("staminaUseTime") && response["staminaUseTime"] != null)
						{
							int last_token = int.Parse(response["stamina"].ToString());
							System.DateTime useTime = TimelineDataHelper.GetDateTimeByNetString(response["staminaUseTime"].ToString());
							StaminaData.SetupReferenceStamina(last_token, useTime);
						}

						// バッファと猶予、ミリ秒を差し引いた時間以降にリセットを動かす.
						StaminaData.SetupRecoverDeferment(DungeonMng.GetInstance().GetEndDateTime(false));

						string timelineKey = string.Empty;
						if (response.ContainsKey("event") && response["event"] != null)
						{
							IDictionary eventResponse = response["event"] as IDictionary;
							if (eventResponse != null)
							{
								TimelineDataHelper.AddTimelineToReceiveTimelines(eventResponse, false);
								if (eventResponse.Contains("key") && eventResponse["key"] != null)
								{
									timelineKey = eventResponse["key"].ToString();
								}
							}
						}

						DungeonMng.GetInstance().SetTimelineKey(timelineKey);

						BattleAcquisitionData.Acquisition.Clear();

						// 放置クエスト情報をセーブしておく.
						SaveInitialDungeonProgress();

						// 放置クエストの進捗のみprogress.jsonに保存されるので、次回ロード時に上書きされないようUploadに流す.
						TimelineDataHelper.ParseCurrentRecordsAndAddToReceiveTimelines();
						NetRequest requestSave = NetRequestFactory.BuildSaveDungeonProgressRequest();
						requestSave.Block = true;
						requestSave.Callback += response2 =>
						{
							ChangeState(State.Leave);
						};
						NetServiceLocator.GetService().SendRequest(requestSave);
					};
					// Only a 400 status with error_AlreadyInDungeon is handled: the current
					// dungeon is fetched and resumed with auto on before Leave. Other errors
					// change nothing here.
					request.ErrorCallback += response =>
					{
						// ダンジョン中にエラー.
						if (int.Parse(response["status"].ToString()) == 400 && response["error"].ToString() == "error_AlreadyInDungeon")
						{
							NetRequest getDungeonRequest = NetRequestFactory.BuildGetCurrentDungeonRequest(GameSave.PlayerID);
							getDungeonRequest.Callback += currentDungeonResponse =>
							{
								DungeonMng.GetInstance().SetupBattleData(currentDungeonResponse["dungeon"] as IDictionary);
								DungeonMng.GetInstance().SetAuto(true);
								ChangeState(State.Leave);
							};
							NetServiceLocator.GetService().SendRequest(getDungeonRequest);
						}
					};
					NetServiceLocator.GetService().SendRequest(request);
					
					ChangeStep(11);
				}
				break;

			case 11:
				break;
			}
		}

		private void ProcLeave()
		{
			var currentSequence = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			switch (step_)
			{
			// BGM keeps playing only when leaving for a different, known town while not in a
			// dungeon and with auto on; every other case stops it before the fade-out.
			case 0:
				FadeMng.GetInstance().StartFade(-1f, 16);

				// 同じ町への移動。ダンジョン探索継続可は演出が繋がるので音をoffしない.
				if (selectTownID_ == TownData.Town.CurrentLocation 
					|| string.IsNullOrEmpty(TownData.Town.CurrentLocation) 
					|| IsInDungeon() 
					|| !DungeonMng.GetInstance().IsAuto()
					)
				{
					currentSequence.PlayBGM(false);
				}
				
				ChangeStep(1);
				break;
				
			case 1:
				// Waits for any running auto battle before checking the fade, so the sequence
				// changes only after results are recorded.
				if (IsAutoBattleCalculating()) { return; }

				if (!FadeMng.GetInstance().IsFading())
				{
					string srcTownID = TownData.Town.CurrentLocation;
					string dstTownID = selectTownID_;
					// 同じ町への移動か.
					if (dstTownID == srcTownID || string.IsNullOrEmpty(srcTownID))
					{
						currentSequence.ChangeToTown(dstTownID);
					}
					// ダンジョン継続中なら引き継ぎ.
					else if (IsInDungeon())
					{
						DungeonMng.GetInstance().SetAuto(false);
						currentSequence.ChangeToTravel(srcTownID, dstTownID);
					}
					// ダンジョン継続済ならスキップ.
					else if (DungeonMng.GetInstance().IsAuto())
					{
						// End tears the scene down at once and Start sets State.Start, so the
						// scene rebuilds from ProcStart on the next Update.
						End();
						Start();
					}
					// ダンジョン新規.
					else
					{
						currentSequence.ChangeToTravel(srcTownID, dstTownID);
					}
				}
				break;
			}
		}

		/// <summary>
		/// Destroys every scene object except the dialog window, requests unloading of unused
		/// assets and releases the worldmap bundle; the dialog window goes in ProcEnd.
		/// </summary>
		private void ProcUnload()
		{
			EventManager.EndEvent();
			
			DestroyAutoBattle();
			DestroyAttendant();
			DestroyParty();
			DestroyTrack();
			DestroyBg();
			DestroyEyecatch();
			
			GameMain.requestUnloadUnusedAssets = true;
			
			DataLoader.UnloadAssetBundleFromMemory("worldmap");

			ChangeState(State.End);
		}
		
		private void ProcEnd()
		{
			DestroyDialogWindow();

			ChangeState(State.None);
		}

		/// <summary>
		/// パーティメンバ識別IDの一覧を返す.
		/// </summary>
		/// <returns>The party player Is.</returns>
		private List<string> GetPartyPlayerIDs()
		{
			// IDs follow party index order; an empty party gives an empty list.
			List<string> partyPlayerIDs = new List<string>();
			solritor.Debug.Assert(partyPlayerIDs != null);
			
			int max = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
			for (int i = 0; i < max; i++)
			{
				partyPlayerIDs.Add(PlayerMng.GetInstance().PartyPlayers.GetPlayerIDByIndex(i));
			}
			
			return partyPlayerIDs;
		}

		/// <summary>
		/// クエスト開始直後の情報をセーブ.
		/// </summary>
		private void SaveInitialDungeonProgress()
		{
			// Replaces any stored progress with the fresh dungeon state and writes it. Each party
			// member's equip and consumable status is set up before its progress data is read,
			// keyed by player ID.
			GameSave.DungeonProgress.Clear();

			// ダンジョン情報.
			GameSave.SetDungeonProgress("dungeon", DungeonMng.GetInstance().GetDungeonData());
			
			// 各キャラクター情報.
			Dictionary<string, IDictionary> partyListDic = new Dictionary<string, IDictionary>();
			for (int i = 0, maxPlayerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum(); i < maxPlayerNum; i++)
			{
				PlayerData player = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
				player.SetupEquipAndConsumableStatus(true);
				partyListDic.Add(player.PlayerID, player.GetProgressData());
			}
			GameSave.SetDungeonProgress("partyList", partyListDic);
			
			// フロア情報.
			GameSave.SetDungeonProgress("highestFloor",     DungeonMng.GetInstance().GetHighestFloor());
			GameSave.SetDungeonProgress("targetFloor",      DungeonMng.GetInstance().GetTargetFloor());
			GameSave.SetDungeonProgress("autoPilotFloor",   DungeonMng.GetInstance().GetAutoPilotFloor());
			GameSave.SetDungeonProgress("spentStamina",     DungeonMng.GetInstance().GetSpentStamina());
			
			// 自動探索.
			GameSave.SetDungeonProgress("auto",             DungeonMng.GetInstance().IsAuto());
			
			// タイムライン.
			GameSave.SetDungeonProgress("timelineKey",      DungeonMng.GetInstance().GetTimelineKey());
			
			GameSave.Save(false);
		}

		/// <summary>
		/// 放置クエストの進捗情報を削除.
		/// </summary>
		private void DeleteDungeonProgress()
		{
			// Clears all stored dungeon progress and writes the empty state.
			GameSave.DungeonProgress.Clear();
			GameSave.Save(false);
		}

		/// <summary>
		/// 街or次ダンジョンに移動するダイアログを開始.
		/// </summary>
		/// <param name="spotIndex">Spot index.</param>
		private void StartEnterSpotDialog(int spotIndex)
		{
			// スポット情報を抜き出す.
			SpotType spotType = bg_.GetAtari(spotIndex).GetSpotType();
			// isTravel is true when the spot differs from the current town, and isLimited is then
			// true when no travel info links the two towns. The dialog is anchored at the spot's
			// world position on layer 8, so it scales with the map, and FixDialogPos fits it to
			// the scroll layer's display area.
			string spotName = bg_.GetAtari(spotIndex).GetSpotName();

			Vector3 pos = bg_.GetAtariWorldPos(spotIndex);

			string currentTownID = TownData.Town.CurrentLocation;
			string dstTownID     = spotName;

			// 確認ダイアログ設定.
			DialogTownEnterSpotParam param = new DialogTownEnterSpotParam();
			param.spotType  = spotType;
			param.spotName  = spotName;
			param.isTravel  = (currentTownID != dstTownID);
			param.isLimited = param.isTravel? (!TownDataHelper.IsTravelInfoExistByTownID(currentTownID, spotName)): false;
			
			dlgWin_.SetLayer(8);
			dlgWin_.SetFullWidth(false);
			dlgWin_.StartDialog(DialogWindow.DlgType.Town_EnterSpot, string.Empty, param, null, null, string.Empty, string.Empty);
			dlgWin_.SetPos(pos);
			dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin_.SetTailDisp(true);
			dlgWin_.SetForefront(false);
			dlgWin_.SetTransparent(true);
			dlgWin_.SetEnterType(DialogWindow.EnterType.None);
			
			FixDialogPos();
		}

		/// <summary>
		/// 次の街へ移動するダイアログを開始.
		/// </summary>
		private void StartTravelConfirmDialog()
		{
			// プリセットそろえる.
			SetupConfirmDialogPresetText();

			// ダイアログ内容指定.
			DialogWindow.DlgType dlgType = DialogWindow.DlgType.YesNo;
			string mesTextID = "MES_WorldMap_Confirm_Travel";

			// ダイアログ進入前のおおよその位置を指定.
			dlgWin_.SetLayer(0);
			dlgWin_.SetFullWidth(true);
			dlgWin_.StartDialog(dlgType, mesTextID, null, null, null, string.Empty, string.Empty);
			dlgWin_.SetPos(new Vector3(0f, -400f, 0f));
			dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin_.SetTailDisp(false);
			dlgWin_.SetForefront(true);
			dlgWin_.SetTransparent(false);
			dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
		}

		/// <summary>
		/// 確認ダイアログのプリセットテキストをそれぞれの項目に入力.
		/// </summary>
		private void SetupConfirmDialogPresetText()
		{
			// Preset 0 is the display text for the ID built from selectTownID_; preset 1 is floor
			// time times floor count truncated to an int, e.g. 2.5 per floor over 3 floors gives
			// 7. Each stays empty when its data is unavailable.
			string presetText0 = string.Empty;
			string presetText1 = string.Empty;

			// 街名.
			if (!string.IsNullOrEmpty(selectTownID_))
			{
				TextObj textObj = TextMng.GetTextObj("MES_" + selectTownID_ + "_S");
				presetText0 = textObj.GetDispText(0);
			}

			string srcTownID = TownData.Town.CurrentLocation;
			string dstTownID = selectTownID_;
			
			TownDataHelper.TravelInfo travelInfo = TownDataHelper.SearchTravelInfoByTownID(srcTownID, dstTownID);

			// ダンジョンがらみ情報をセットアップ.
			string selectDungeonID = travelInfo.dungeonID;
			if (TownData.Town.Dungeons.ContainsKey(selectDungeonID))
			{
				int    floorNum   = TownData.Town.Dungeons[selectDungeonID].NumFloors;
				float  floorTime  = TownData.Town.Dungeons[selectDungeonID].FloorTime;
				presetText1  = ((int)(floorTime * floorNum)).ToString();
			}

			dlgWin_.SetPresetText(0, presetText0);
			dlgWin_.SetPresetText(1, presetText1);
		}

		/// <summary>
		/// 冒険に戻る確認のダイアログを開始.
		/// </summary>
		private void StartReturnDungeonDialog()
		{
			// Anchored 100 units above the avatar, or above the origin without one. For a finished
			// run the town shown is the destination on a win and the source on a loss.
			Vector3 basePos = Vector3.zero;
			
			if (model_ != null)
			{
				basePos = model_.GetPos();
			}

			DialogTownReturnDungeonParam param = new DialogTownReturnDungeonParam();
			param.isTravel = IsInDungeon();
			param.isFinish = DungeonMng.GetInstance().IsFinish();
			param.isWin    = DungeonMng.GetInstance().IsWin();
			if (param.isTravel && param.isFinish)
			{
				TownDataHelper.TravelInfo travelInfo = TownDataHelper.SearchTravelInfoByDungeonID(DungeonMng.GetInstance().GetDungeonID());
				param.townID   = param.isWin ? travelInfo.dstTownID : travelInfo.srcTownID;
			}

			dlgWin_.SetLayer(8);
			dlgWin_.SetFullWidth(false);
			dlgWin_.StartDialog(DialogWindow.DlgType.Town_ReturnDungeon, string.Empty, param, null, null, string.Empty, string.Empty);
			dlgWin_.SetPos(basePos + new Vector3(0f, 100f, 0f));
			dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
			dlgWin_.SetTailDisp(true);
			dlgWin_.SetForefront(false);
			dlgWin_.SetTransparent(true);
			dlgWin_.SetEnterType(DialogWindow.EnterType.None);
			
			FixDialogPos();
		}

		/// <summary>
		/// ダイアログのサイズ補正.
		/// </summary>
		private void FixDialogPos()
		{
			// Layer 8 dialogs are fitted to the scroll layer's display area and need the
			// background to exist; others are fitted to the screen rect.
			float pinchRatio = CalcDialogWindowScaleRatio();
			dlgWin_.SetScale(new Vector3(pinchRatio, pinchRatio, 1f));
			
			if (dlgWin_.GetLayer() == 8)
			{
				dlgWin_.FixPos(GetScrollBg().dispArea);
			}
			else
			{
				dlgWin_.FixPos(GameConst.GetScreenRangeRect());
			}
		}
	}
}
