/*
 * Runs the battle scene's state machine, one Proc method per state, each moving on through
 * ChangeState or through ChangeStep and ChangeSecondaryStep for sub-steps within a state. A manual
 * battle goes Net, Load, FinishCheck, the three eyecatch states, Enter, Main, Leave and Result,
 * while the auto-battle variants load without visuals and go straight to their main loop. Leave
 * either restarts the scene for the next battle of the floor or marks the dungeon finished, saves
 * progress and moves to Result. Result polls two request chains, one on step_ and one on secStep_,
 * beside the result display, and the shared isDeferNet_ flag holds both chains back before they
 * send anything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania {
	public partial class BattleScene {
		/// <summary>
		/// Picks the next state from player and dungeon availability; nothing is sent over the
		/// network here.
		/// </summary>
		private void ProcNet() {
			// Without a valid player ID a debug party is set up so the scene can still load and
			// run offline.
			if(!GameSave.IsPlayerIDValid()) {
				SetupDebugPartyPlayer();
				ChangeState(State.Load);
				return;
			}

			//ダンジョンデータ取得
			if(DungeonMng.GetInstance().IsDungeonLoaded)
				ChangeState(State.Load);
			else {
				// With a valid player but no loaded dungeon there is nothing to fight, so the
				// scene goes to State.None.
				solritor.Debug.Error("BattleScene: dungeon not found");
				ChangeState(State.None);
			}
		}

		/// <summary>
		/// Builds every battle object, then hands over to FinishCheck, which decides between the
		/// result screen and a new fight.
		/// </summary>
		private void ProcLoad() {
			BattleMng.Create();
			// Resumes the turn counter from saved dungeon progress, so a battle reloaded mid-fight
			// continues at its stored turn rather than turn zero.
			if(DungeonMng.GetInstance().IsDungeonLoaded)
				BattleMng.GetInstance().SetTurn(DungeonMng.GetInstance().GetCurrentTurnIndex());

			CreateBg();
			CreateSkillWindow();
			CreateParty();
			CreateEnemy();
			// Saved status and acquisitions are restored only after CreateParty and CreateEnemy
			// and before EventManager.StartBattleScene, so the scene is announced with progress
			// already applied.
			if(DungeonMng.GetInstance().IsDungeonLoaded) {
				RestoreStatusFromDungeonProgress();
				RestoreAcquisitionFromDungeonProgress();
			}
			EventManager.StartBattleScene(this);
			InitPartyAnim();
			InitEnemyAnim();
			CreateTargetMarker();
			CreateMenu();
			CreateLog();
			CreateEffect();
			CreateEyecatch();
			CreateResultDisplay();
			CreateItemDisplay();

			ChangeState(State.FinishCheck);
		}

		/// <summary>
		/// Auto-battle load: it creates the same battle manager, actors and log as ProcLoad but no
		/// background, menus, effects or eyecatch, and skips FinishCheck and the fades by going
		/// straight to Main.
		/// </summary>
		private void ProcLoadForAutoBattle() {
			BattleMng.Create();
			if(DungeonMng.GetInstance().IsDungeonLoaded)
				BattleMng.GetInstance().SetTurn(DungeonMng.GetInstance().GetCurrentTurnIndex());

			CreateParty();
			CreateEnemy();
			if(DungeonMng.GetInstance().IsDungeonLoaded) {
				RestoreStatusFromDungeonProgress();
				RestoreAcquisitionFromDungeonProgress();
			}
			CreateLog();

			ChangeState(State.Main);
		}

		/// <summary>
		/// Checks the dungeon's finished flag first, so a dungeon that is already over goes
		/// directly to Result without fighting.
		/// </summary>
		private void ProcFinishCheck() {
			//終了チェック
			if(DungeonMng.GetInstance().IsFinish()) {
				SetBattleResult(DungeonMng.GetInstance().IsWin() ? BattleResult.Win : BattleResult.Lose);
				if(GetBattleResult() == BattleResult.Lose) {
					// A loss counts as exceeding the turn limit unless every ally is dead and none
					// fled; for example, one ally still alive gives 1 and 0, so the flag becomes
					// true.
					isExceedTurnLimit_ = !(GetAllyAliveNum() == 0 && GetAllyFleeNum() == 0);
				}
				// A loss sets isDeferNet_, which makes both result request chains wait before
				// sending.
				isDeferNet_ = GetBattleResult() == BattleResult.Lose;
				ChangeState(State.Result);
			} else {
				((TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence()).PlayBGM(true);
				EventManager.StartBattleEvent();

				ChangeState(State.EyecatchEnter);
			}
		}

		/// <summary>
		/// Step 0 logs the planned progress and starts a fade; step 1 waits for FadeMng to report
		/// the fade done.
		/// </summary>
		private void ProcEyecatchEnter() {
			switch(step_) {
			case 0:
				{
				System.DateTime now	= DateTimeManager.GetNowDateTime().ToLocalTime();
				System.DateTime dt	= DungeonMng.GetInstance().GetStartDateTime().ToLocalTime();

				int floorNoCur	= DungeonMng.GetInstance().GetCurrentFloor();
				int floorNoTar	= DungeonMng.GetInstance().GetTargetFloor();

				int battleNoCur	= DungeonMng.GetInstance().GetCurrentBattleIndexInFloor();
				int battleNum	= DungeonMng.GetInstance().GetBattleNumInCurrentFloor();
				// Clamped to at least 1 so the division below cannot divide by zero when the floor
				// reports no battles.
				if(battleNum < 1) battleNum = 1;

				float floorTime	= DungeonMng.GetInstance().GetFloorTime();

				// Planned end offset in minutes: floorTime scaled by finished floors plus the
				// fraction of this floor done after the current battle. For example, floorTime 10,
				// floor 2, battle index 0 of 4 gives 10 × (1 + 1/4) = 12.5.
				float tim	= floorTime * ((floorNoCur-1) + (float)(battleNoCur+1)/(float)battleNum);
				// Splits the minutes value into whole minutes and seconds; 12.5 becomes
				// TimeSpan(0, 12, 30), twelve minutes thirty seconds.
				System.TimeSpan ts	= new System.TimeSpan(0, (int)tim, (int)((tim-(int)tim)*60));

				System.DateTime end	= dt.Add(ts);

				solritor.Debug.Print("フロア" + floorNoCur + "/" + floorNoTar + " バトル" + (1+battleNoCur) + "/" + battleNum
					+ " 終了予定:" + TimelineDataHelper.GetDateTimeNetString(end)
					+ " 現在:" + TimelineDataHelper.GetDateTimeNetString(now)
					+ " <color=yellow>マニュアルバトル</color>");
				}

				FadeMng.GetInstance().StartFade(0f, 16);
				ChangeStep(1);
				break;
			case 1:
				if(!FadeMng.GetInstance().IsFading())
					ChangeState(State.EyecatchMain);
				break;
			}
		}

		/// <summary>
		/// Holds the eyecatch until stepCount_ reaches EYECATCH_MAIN_TIME, then starts the leave
		/// fade.
		/// </summary>
		private void ProcEyecatchMain() {
			if(stepCount_ >= EYECATCH_MAIN_TIME) {
				ChangeState(State.EyecatchLeave);
				return;
			}
		}

		private void ProcEyecatchLeave() {
			switch(step_) {
			case 0:
				FadeMng.GetInstance().StartFade(-1f, 16);
				ChangeStep(1);
				break;
			case 1:
				if(!FadeMng.GetInstance().IsFading())
					ChangeState(State.Enter);
				break;
			}
		}

		/// <summary>
		/// Fades in on the battlefield and only enters Main once the fade has finished, so battle
		/// logic does not run during the transition.
		/// </summary>
		private void ProcEnter() {
			switch(step_) {
			case 0:
				FadeMng.GetInstance().StartFade(0f, 16);
				ChangeStep(1);
				break;
			case 1:
				if(!FadeMng.GetInstance().IsFading())
					ChangeState(State.Main);
				break;
			}
		}

		/// <summary>
		/// Advances battle logic, then checks for the end of the battle in the same call, so Leave
		/// begins right after the deciding action.
		/// </summary>
		private void ProcMain() {
			ProcLogic();

			if(IsBattleEnd())
				ChangeState(State.Leave);
		}

		/// <summary>
		/// Auto-battle loop: once the battle ends it parks in step 1 and stops running logic, with
		/// no state change; whatever drives the auto battle must read the outcome from there.
		/// </summary>
		private void ProcMainForAutoBattle() {
			switch(step_) {
			case 0:
				ProcLogic();
				if(IsBattleEnd())
					ChangeStep(1);
				break;
			case 1:
				break;
			}
		}

		/// <summary>
		/// Abandons the dungeon run: step 0 switches the dungeon to auto, saves progress with all
		/// three flags false, fades out and calls PlayBGM(false); step 1 waits for the fade, ends
		/// the scene and returns to the world map when travelling, or to the current town
		/// otherwise.
		/// </summary>
		private void ProcAbort() {
			switch(step_) {
			case 0:
				DungeonMng.GetInstance().SetAuto(true);
				SaveDungeonProgress(	/* status */ false,
										/* party */ false,
										/* acquisition */ false
									);

				FadeMng.GetInstance().StartFade(-1f, 16);

				((TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence()).PlayBGM(false);

				ChangeStep(1);
				break;
			case 1:
				if(!FadeMng.GetInstance().IsFading()) {
					End();

					TownSeqObj seqTown	= (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
					if(IsTravel()) {
						seqTown.ChangeToWorldMap();
					}
					else {
						seqTown.ChangeToTown(TownData.Town.CurrentLocation);
					}
				}
				break;
			}
		}

		private void ProcLeave() {
			switch(step_) {
			case 0:
				FadeMng.GetInstance().StartFade(-1f, 16);

				// PlayBGM(false) is called only when the dungeon run ends here, on a loss or after
				// its last battle; between battles the music is left as is.
				if(GetBattleResult() == BattleResult.Lose || DungeonMng.GetInstance().IsCurrentBattleLastBattle()) {
					((TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence()).PlayBGM(false);
				}

				ChangeStep(1);
				break;
			case 1:
				if(!FadeMng.GetInstance().IsFading()) {
					// Fleeing is per battle: fled allies are set back to Alive and every flee
					// ratio is reset before the next battle or the result.
					if(avatarInfoes_ != null) {
						for(int i=0; i<avatarNum_; ++i) {
							PlayerData player = (PlayerData)avatarInfoes_[i].actor;
							if(player.GetBattleStatus().AliveState == BattleAliveState.Flee) {
								player.GetBattleStatus().ChangeAliveState(BattleAliveState.Alive);
							}
							avatarInfoes_[i].fleeRatio = 0.0f;
						}
					}

					if(GetBattleResult() == BattleResult.Win) {
						// Winning the last battle marks the dungeon as finished and won, saves
						// progress with the party flag and sends the progress request only in a
						// manual battle.
						if(DungeonMng.GetInstance().IsCurrentBattleLastBattle()) {
							DungeonMng.GetInstance().SetFinish(true);
							DungeonMng.GetInstance().SetWin(true);

							SaveDungeonProgress(	/* status */ false,
													/* party */ true,
													/* acquisition */ false
												);
							if(!IsAutoBattle()) {
								NetServiceLocator.GetService().SendRequest(NetRequestFactory.BuildSaveDungeonProgressRequest());
							}
							// Cleared so the result request chains may send at once on a win.
							isDeferNet_ = false;
							ChangeState(State.Result);
						}
						else {
							// The battle index is advanced and the turn reset before saving, so
							// the stored progress points at the start of the next battle.
							int currentBattleIndex = DungeonMng.GetInstance().GetCurrentBattleIndex();
							DungeonMng.GetInstance().SetCurrentBattleIndex(currentBattleIndex + 1);
							DungeonMng.GetInstance().SetCurrentTurnIndex(0);

							SaveDungeonProgress(	/* status */ false,
													/* party */ true,
													/* acquisition */ false
												);
							if(!IsAutoBattle()) {
								NetServiceLocator.GetService().SendRequest(NetRequestFactory.BuildSaveDungeonProgressRequest());
							}
							// End then Start rebuilds the scene for the next battle in place of
							// going to Result.
							End();
							Start();
						}
					}
					else {
						// Any result other than Win ends the dungeon as lost; isDeferNet_ is then
						// set so the result requests wait.
						DungeonMng.GetInstance().SetFinish(true);
						DungeonMng.GetInstance().SetWin(false);

						SaveDungeonProgress(	/* status */ false,
												/* party */ false,
												/* acquisition */ false
											);
						if(!IsAutoBattle()) {
							NetServiceLocator.GetService().SendRequest(NetRequestFactory.BuildSaveDungeonProgressRequest());
						}
						isDeferNet_ = true;
						ChangeState(State.Result);
					}
				}
				break;
			}
		}

		/// <summary>
		/// Result finishes only when both request chains and the display report complete. If a
		/// chain is still pending after the display finished and its dialog closed, a network
		/// dialog is started. On completion the dialog is cancelled and the acquisition list is
		/// cleared.
		/// </summary>
		private void ProcResult() {
			bool isCompleteNet	= ProcResultNet();
			bool isCompleteNet2	= ProcResultNet2();
			bool isCompleteDisp	= ProcResultDisp();

			if(!isCompleteNet || !isCompleteNet2) {
				if(isCompleteDisp && dlgWin_ != null && dlgWin_.IsDialogEnd()) {
					StartNetDialog();
				}
			}

			if(isCompleteNet && isCompleteNet2 && isCompleteDisp) {
				if(dlgWin_ != null) dlgWin_.CancelDialog();
				BattleAcquisitionData.Acquisition.Clear();
				ChangeState(State.PartyLeaveCheck);
			}
		}

		/// <summary>
		/// Exit-dungeon chain on step_: case 0 fires onResult and picks the path. Case 30 sends the
		/// exit request, and case 31 idles until its callback moves on. Case 40 may send a location
		/// change, with 41 and 42 waiting on it. Case 50 reports completion.
		/// </summary>
		private bool ProcResultNet() {
			bool isComplete	= false;
			switch(step_) {
			case 0:
				if(onResult != null) onResult();
				// Without a valid player ID no request is sent and the chain skips to STEP_MAGIC.
				if(!GameSave.IsPlayerIDValid()) {
					ChangeStep(STEP_MAGIC);
				} else {
					ChangeStep(30);
				}
				break;
			case 30:
				// While isDeferNet_ is true this case is re-entered each call without sending
				// anything.
				if(isDeferNet_)
					break;

				// Sleep is disabled before the request and enabled again only inside its callback.
				solritor.Sleep.Disable(0f);
				{
					NetRequest request = NetRequestFactory.BuildExitDungeonRequest(GameSave.PlayerID);
					request.Block = false;
					// Every field of the exit response is optional and applied only when present
					// and non-null; a present value that does not parse makes int.Parse,
					// long.Parse, bool.Parse or Enum.Parse throw inside the callback.
					request.Callback += delegate(IDictionary<string, object> response) {
						solritor.Sleep.Enable(30);

						PlayerData player = PlayerMng.GetInstance().MyPlayer;
						if(response.ContainsKey("level") && response["level"] != null) {
							player.SetCurrentJobLevel(int.Parse(response["level"].ToString()));
						}
						if(response.ContainsKey("experience") && response["experience"] != null) {
							player.SetCurrentJobExp(int.Parse(response["experience"].ToString()));
						}
						if(response.ContainsKey("expToNextLevel") && response["expToNextLevel"] != null) {
							player.SetCurrentJobExpToNextLevel(int.Parse(response["expToNextLevel"].ToString()));
						}
						if(response.ContainsKey("totalExperience") && response["totalExperience"] != null) {
							player.SetCurrentJobTotalExp(long.Parse(response["totalExperience"].ToString()));
						}
						// The clear count is raised by one locally only when the response says the
						// dungeon was cleared.
						if(response.ContainsKey("clear") && response["clear"] != null && bool.Parse(response["clear"].ToString())) {
							//回数更新
							player.SetDungeonClearTimes(dungeonID_, player.GetDungeonClearTimes(dungeonID_) + 1);
						}
						if(response.ContainsKey("highestFloor") && response["highestFloor"] != null) {
							player.SetDungeonHighestFloor(dungeonID_, int.Parse(response["highestFloor"].ToString()));
						}
						if(response.ContainsKey("defeatedEnemies") && response["defeatedEnemies"] != null) {
							// Defeated-enemy counts are replaced wholesale, cleared and refilled
							// from the response, not merged.
							player.DefeatedEnemies.Clear();
							IDictionary<string, object> dic	= response["defeatedEnemies"] as IDictionary<string, object>;
							foreach(KeyValuePair<string, object> pair in dic) {
								player.DefeatedEnemies.Add(pair.Key, int.Parse(pair.Value.ToString()));
							}
						}
						if(response.ContainsKey("defeatedEnemyPartySizes") && response["defeatedEnemyPartySizes"] != null) {
							player.DefeatedEnemyPartySizes.Clear();
							IDictionary<string, object> dic	= response["defeatedEnemyPartySizes"] as IDictionary<string, object>;
							foreach(KeyValuePair<string, object> pair in dic) {
								player.DefeatedEnemyPartySizes.Add(pair.Key, int.Parse(pair.Value.ToString()));
							}
						}
						if(response.ContainsKey("friendshipLevels") && response["friendshipLevels"] != null) {
							IDictionary<string, object> dic	= response["friendshipLevels"] as IDictionary<string, object>;
							foreach(KeyValuePair<string, object> pair in dic) {
								string playerID			= pair.Key;
								// Friendship levels are upserted per player ID; players missing
								// from the response keep their current level.
								FriendshipLevel level	= (FriendshipLevel)System.Enum.Parse(typeof(FriendshipLevel), pair.Value.ToString());
								if(player.FriendshipLevels.ContainsKey(playerID)) {
									player.FriendshipLevels[playerID]	= level;
								}
								else {
									player.FriendshipLevels.Add(playerID, level);
								}
							}
						}
						// The best friend is applied only when both the ID and its level are
						// present, and that level is also written into FriendshipLevels.
						if(response.ContainsKey("bestFriend") && response["bestFriend"] != null
						&& response.ContainsKey("bestFriendLevel") && response["bestFriendLevel"] != null) {
							player.BestFriendID	= response["bestFriend"].ToString();
							player.BestFriendLevel	= (FriendshipLevel)System.Enum.Parse(typeof(FriendshipLevel), response["bestFriendLevel"].ToString());
							if(player.FriendshipLevels.ContainsKey(player.BestFriendID)) {
								player.FriendshipLevels[player.BestFriendID]	= player.BestFriendLevel;
							}
							else {
								player.FriendshipLevels.Add(player.BestFriendID, player.BestFriendLevel);
							}
						}
						if(response.ContainsKey("HP") && response["HP"] != null) {
							player.GetBaseBattlePower().Hp		= int.Parse(response["HP"].ToString());
						}
						if(response.ContainsKey("attack") && response["attack"] != null) {
							player.GetBaseBattlePower().Attack	= int.Parse(response["attack"].ToString());
						}
						if(response.ContainsKey("defense") && response["defense"] != null) {
							player.GetBaseBattlePower().Defense	= int.Parse(response["defense"].ToString());
						}
						if(response.ContainsKey("magic") && response["magic"] != null) {
							player.GetBaseBattlePower().Magic	= int.Parse(response["magic"].ToString());
						}
						if(response.ContainsKey("speed") && response["speed"] != null) {
							player.GetBaseBattlePower().Agility	= int.Parse(response["speed"].ToString());
						}
						if(response.ContainsKey("items") && response["items"] != null) {
							IDictionary<string, int> items	= new Dictionary<string, int>();
							IDictionary<string, object> dic	= response["items"] as IDictionary<string, object>;
							foreach(KeyValuePair<string, object> pair in dic) {
								items.Add(pair.Key, int.Parse(pair.Value.ToString()));
							}
							InventoryData.Inventory.AddItems(items);
						}
						if(response.ContainsKey("maxStamina") && response["maxStamina"] != null) {
							StaminaData.SetMaxStamina(int.Parse(response["maxStamina"].ToString()));
						}
						if(response.ContainsKey("stamina") && response["stamina"] != null
						&& response.ContainsKey("staminaUseTime") && response["staminaUseTime"] != null) {
							StaminaData.SetupReferenceStamina(int.Parse(response["stamina"].ToString()),
														   TimelineDataHelper.GetDateTimeByNetString(response["staminaUseTime"].ToString())
														  );
						}
						if(response.ContainsKey("staminaExp") && response["staminaExp"] != null) {
							StaminaData.SetExp(int.Parse(response["staminaExp"].ToString()));
						}
						if(response.ContainsKey("staminaExpToNextLevel") && response["staminaExpToNextLevel"] != null) {
							StaminaData.SetExpToNextLevel(int.Parse(response["staminaExpToNextLevel"].ToString()));
						}
						if(response.ContainsKey("totalStaminaExp") && response["totalStaminaExp"] != null) {
							StaminaData.SetTotalExp(int.Parse(response["totalStaminaExp"].ToString()));
						}
						// Runs whatever stamina fields arrived, including none.
						StaminaData.ClearRecoverDeferment();
						if(response.ContainsKey("events") && response["events"] != null) {
							IList timelines	= response["events"] as IList;
							if(timelines != null) {
								TimelineDataHelper.AddTimelinesToReceiveTimelines(timelines, /* isTimelinePlayer */ true);
							}
						}
						if(response.ContainsKey("completedQuests") && response["completedQuests"] != null) {
							PlayerDataHelper.ParseCompletedQuestsToMyPlayer(response["completedQuests"] as IList);
						}

						{
							// If the dungeon has a timeline key with a matching received timeline,
							// a dungeon event is built from the local records, with acquisitions
							// only when the dungeon was won, and stamped with that timeline's
							// date.
							string key		= DungeonMng.GetInstance().GetTimelineKey();
							if(!string.IsNullOrEmpty(key)) {
								TimelineData src	= TimelineMng.GetInstance().ReceiveTimelines.SearchTimelineByKey(key);
								if(src != null) {
									IDictionary dungeon	= new Dictionary<string, object>();
									TimelineDataHelper.ParseRecordsToEvent(
															dungeon,
															DungeonMng.GetInstance().LocalRecorder.Records,
															DungeonMng.GetInstance().GetDungeonData(),
															DungeonMng.GetInstance().IsWin() ? BattleAcquisitionData.Acquisition : null,
															key,
															src.Date
									);

									GameSave.AddDungeonEvent(dungeon);
									TimelineDataHelper.AddTimelineToReceiveTimelines(dungeon, /* isTimelinePlayer */ true);
								}
							}
						}

						// Consumables picked for the run are deducted from the inventory only now,
						// after the server confirmed the exit; the selection is then cleared and
						// the town's inventory list is rebuilt.
						foreach(KeyValuePair<string, int> pair in InventoryData.Inventory.SelectedConsumableItems) {
							InventoryData.Inventory.DecPossessNum(pair.Key, pair.Value);
						}
						InventoryData.ClearSelectedConsumables();
						TownSeqObj townSeq	= (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
						townSeq.SetupInventoryList();

						// Battle statuses on each party member are cleared and equipment stats
						// recalculated so no battle effects carry into town.
						if(avatarInfoes_ != null) {
							for(int index=0; index<avatarNum_; ++index) {
								PlayerData partyPlayer	= (PlayerData)avatarInfoes_[index].actor;
								partyPlayer.GetBattleStatus().ClearStatuses(null);
								partyPlayer.SetupEquipStatus(/* isRecalc */ true);
							}
						}

						// Saved progress and battle data are removed only after all response data
						// has been applied; the step change is made last.
						DeleteDungeonProgress(/* status */ true);
						DungeonMng.GetInstance().UnloadBattleData();
						ChangeStep(STEP_PHYSICAL);
					};
					NetServiceLocator.GetService().SendRequest(request);
				}
				ChangeStep(31);
				break;
			case 31:
				break;
			case 40:
				// A location change is sent only for a won trip with a destination town; otherwise
				// the chain goes straight to STEP_MAGIC.
				if(IsTravel() && GetBattleResult() == BattleResult.Win && !string.IsNullOrEmpty(dstTownID_)) {
					NetRequest request	= NetRequestFactory.BuildSetLocationRequest(GameSave.PlayerID, dstTownID_);
					request.Block		= false;
					request.Callback	+= delegate(IDictionary<string, object> setLocationResponse) {
						if(setLocationResponse.ContainsKey("event") && setLocationResponse["event"] != null) {
							IDictionary timeline	= setLocationResponse["event"] as IDictionary;
							if(timeline != null) {
								TimelineDataHelper.AddTimelineToReceiveTimelines(timeline, /* isTimelinePlayer */ false);
							}
						}

						// The local location is set before the town request, which is sent from
						// inside the set-location callback, so town data is requested only after
						// the move succeeded.
						TownData.Town.CurrentLocation	= dstTownID_;
						NetRequest getTownRequest		= NetRequestFactory.BuildGetTownRequest(dstTownID_);
						getTownRequest.Block			= false;
						getTownRequest.Callback			+= delegate(IDictionary<string, object> getTownResponse) {
							ChangeStep(STEP_MAGIC);
						};
						NetServiceLocator.GetService().SendRequest(getTownRequest);
						ChangeStep(42);
					};
					NetServiceLocator.GetService().SendRequest(request);
					ChangeStep(41);
				}
				else {
					ChangeStep(STEP_MAGIC);
				}
				break;
			case 41:
			case 42:
				break;
			case 50:
				isComplete	= true;
				break;
			}

			return isComplete;
		}

		/// <summary>
		/// Second chain on secStep_, running alongside the first. Case 1 prefetches shop data for
		/// the return town, case 10 asks who is in that town, 11 waits, and 20 reports completion.
		/// </summary>
		private bool ProcResultNet2() {
			bool isComplete	= false;
			switch(secStep_) {
			case 0:
				if(!GameSave.IsPlayerIDValid()) {
					ChangeSecondaryStep(20);
				}
				else {
					ChangeSecondaryStep(1);
				}
				break;
			case 1:
				// The blacksmith shop of the return town is requested only when no valid shop data
				// is cached; this does not wait for an answer.
				string townId	= GetReturnTownID();
				if(!string.IsNullOrEmpty(townId)) {
					TownDataHelper.TownInfo townInfo	= TownDataHelper.SearchTownInfoByTownID(townId);
					string shopName	= ShopDataHelper.GetShopID(townInfo.townType, SpotType.Blacksmith);
					if(!ShopData.ValidDataExists(shopName)) {
						NetServiceLocator.GetService().SendRequest(NetRequestFactory.BuildGetShopRequest(shopName));
					}
				}
				ChangeSecondaryStep(10);
				break;
			case 10:
				// Held like the exit request while isDeferNet_ is true.
				if(isDeferNet_)
					break;

				//帰り値が着く前にDungeonMng.GetInstance().UnloadBattleData()が呼ばれるので、CurrentTownのIDを保存しておく
				string currentTownID	= GetReturnTownID();
				NetRequest request	= NetRequestFactory.BuildGetPlayersInLocationRequest(GameSave.PlayerID, currentTownID);
				request.Block		= false;
				request.Callback	+= delegate(IDictionary<string, object> response) {
					// The town player list is rebuilt from scratch: it is emptied, the own player
					// is added back, then each player in the response is added.
					PlayerData player	= PlayerMng.GetInstance().MyPlayer;
					PlayerMng.GetInstance().TownPlayers.DeletePlayerAll();
					PlayerMng.GetInstance().TownPlayers.AddPlayer(player, /* start */ false);

					if(response.ContainsKey("players") && response["players"] != null) {
						// [TimelinePlayer] 同行者ID群　※データキャッシュスキによるNet取得
						List<string> bestFriendIDList	= new List<string>();
						IDictionary<string, object> dic	= response["players"] as IDictionary<string, object>;
						foreach(KeyValuePair<string, object> pair in dic) {
							// Each returned player is built from the optional avatar and snapshot
							// entries, and the received flags are set only for the parts that
							// arrived.
							PlayerData p	= new PlayerData();
							solritor.Debug.Assert(p != null);
							p.PlayerID	= pair.Key;
							IDictionary<string, object> playerData	= pair.Value as IDictionary<string, object>;
							if(playerData.ContainsKey("avatar") && playerData["avatar"] != null) {
								PlayerDataHelper.ParseFace(p.FaceData, playerData["avatar"] as IDictionary);
								p.FaceDataReceived	= true;
							}
							if(playerData.ContainsKey("snapshot") && playerData["snapshot"] != null) {
								PlayerDataHelper.ParseToPlayer(playerData["snapshot"] as IDictionary<string, object>, p);
								p.SnapshotReceived	= true;
							}
							PlayerMng.GetInstance().TownPlayers.AddPlayer(p, /* bStart */ false);
							PlayerMng.GetInstance().TimelinePlayers.AddPlayer(p, /* visible  */ true);

							// Best-friend IDs are gathered without duplicates.
							if(!string.IsNullOrEmpty(p.BestFriendID) && !bestFriendIDList.Contains(p.BestFriendID))
								bestFriendIDList.Add(p.BestFriendID);
						}

						// IDs that PlayerMng can already find are dropped, so only unknown best
						// friends are registered and requested; with none left no request is sent.
						bestFriendIDList.RemoveAll(id => PlayerMng.GetInstance().SearchPlayerByPlayerID(id, string.Empty) != null);
						if(bestFriendIDList.Count > 0) {
							TimelineDataHelper.RegisterAndRequestPlayers(bestFriendIDList);
						}
					}

					// The chain completes even when the response has no players entry.
					ChangeSecondaryStep(20);
				};
				NetServiceLocator.GetService().SendRequest(request);
				ChangeSecondaryStep(11);
				break;
			case 11:
				break;
			case 20:
				isComplete	= true;
				break;
			}

			return isComplete;
		}
	}
}
