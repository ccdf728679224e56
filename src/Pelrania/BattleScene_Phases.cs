/*
 * Runs the start and select phases of a battle turn as step machines and gives index-based access
 * to the ally and enemy actors and the target-marking state. ProcStartPhase and ProcSelectPhase
 * each read phaseStep_, do that step's work and move on with ChangePhaseStep. Steps that wait for
 * a log or for input return without changing step, so they depend on being called again.
 * ChangePhase sets the BattleMng phase and restarts at step 0. Target choice is shared through
 * actionInfo_, and skill choice through skillCharaIndex_, isSkillSelecting_ and the manual-dialog
 * fields, which CancelDialog clears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	public partial class BattleScene
	{
		/// <summary>
		/// The index is used as-is against avatarInfoes_, with no range check against avatarNum_.
		/// </summary>
		public IBattleActor GetAlly(int allyIndex)
		{
			return this.avatarInfoes_[allyIndex].actor;
		}

		public IBattleActor GetEnemy(int enemyIndex)
		{
			return this.enemyInfoes_[enemyIndex].actor;
		}

		public AvatarModel GetAvatarModel(int allyIndex)
		{
			return this.avatarInfoes_[allyIndex].model;
		}

		/// <summary>
		/// Clears the pressed state of each ally body hit area and each enemy hit area, closes
		/// skill selection and cancels any open dialog. The null checks let it run before the actor
		/// arrays exist.
		/// </summary>
		public void CancelDialog()
		{
			if (this.avatarInfoes_ != null)
			{
				for (int i = 0; i < this.avatarNum_; i++)
				{
					AvatarAtari atari = this.avatarInfoes_[i].model.GetAtari(AvatarModel.AtariType.Body);
					if (atari != null)
					{
						atari.ResetButton();
					}
				}
			}
			if (this.enemyInfoes_ != null)
			{
				for (int j = 0; j < this.enemyNum_; j++)
				{
					AvatarAtari atari2 = this.enemyInfoes_[j].model.GetAtari();
					if (atari2 != null)
					{
						atari2.ResetButton();
					}
				}
			}
			this.SetSkillSelecting(false);
			if (this.skillWin_ != null)
			{
				this.skillWin_.ResetSkillItemAllButton();
			}
			this.isDlgManual_ = false;
			if (this.dlgWin_ != null)
			{
				this.dlgWin_.CancelDialog();
			}
		}

		private void SetSkillSelecting(bool isSkillSelecting)
		{
			this.isSkillSelecting_ = isSkillSelecting;
		}

		private bool IsSkillSelecting()
		{
			return this.isSkillSelecting_;
		}

		private void SetSkillSelectingCharacterIndex(int characterIndex)
		{
			this.skillCharaIndex_ = characterIndex;
		}

		private int GetSkillSelectingCharacterIndex()
		{
			return this.skillCharaIndex_;
		}

		/// <summary>
		/// True only when both indices are non-negative; the start phase sets the character index
		/// to -1, so no target is marked when a turn begins.
		/// </summary>
		public bool IsTargetMarking()
		{
			return this.actionInfo_.markedPartyIndex >= 0 && this.actionInfo_.markedCharaIndex >= 0;
		}

		public void SetMarkedPartyIndex(int partyIndex)
		{
			this.actionInfo_.markedPartyIndex = partyIndex;
		}

		public int GetMarkedPartyIndex()
		{
			return this.actionInfo_.markedPartyIndex;
		}

		public void SetMarkedCharacterIndex(int charaIndex)
		{
			this.actionInfo_.markedCharaIndex = charaIndex;
		}

		public int GetMarkedCharacterIndex()
		{
			return this.actionInfo_.markedCharaIndex;
		}

		private void SetLastMarkedPartyIndex(int partyIndex)
		{
			this.actionInfo_.lastMarkedPartyIndex = partyIndex;
		}

		private int GetLastMarkedPartyIndex()
		{
			return this.actionInfo_.lastMarkedPartyIndex;
		}

		private void SetLastMarkedCharacterIndex(int charaIndex)
		{
			this.actionInfo_.lastMarkedCharaIndex = charaIndex;
		}

		private int GetLastMarkedCharacterIndex()
		{
			return this.actionInfo_.lastMarkedCharaIndex;
		}

		/// <summary>
		/// Checks the index against the candidate list; with 3 candidates, only 0 to 2 pass.
		/// </summary>
		private bool IsTargetMarkerValid(int index)
		{
			return index >= 0 && index < this.actionInfo_.matchedCharaCandidates.Count;
		}

		/// <summary>
		/// The step is reset to 0 even when no BattleMng instance exists, so the next Proc call
		/// always begins the new phase at its first case.
		/// </summary>
		private void ChangePhase(BattleMng.Phase phase)
		{
			if (BattleMng.GetInstance() != null)
			{
				BattleMng.GetInstance().SetPhase(phase);
			}
			this.ChangePhaseStep(0);
		}

		/// <summary>
		/// Unlike ChangePhase, this assumes a BattleMng instance exists.
		/// </summary>
		private BattleMng.Phase GetPhase()
		{
			return BattleMng.GetInstance().GetPhase();
		}

		private void ChangePhaseStep(int phaseStep)
		{
			// The counter is zeroed on every step change, so each step starts its own count.
			this.phaseStep_ = phaseStep;
			this.phaseCount_ = 0f;
		}

		private int GetPhaseStep()
		{
			return this.phaseStep_;
		}

		private void ProcStartPhase()
		{
			int phaseStep = this.GetPhaseStep();
			switch (phaseStep)
			{
			case 0:
                    // The battle start is recorded only on the first turn, and only while the
                    // recorder's battle index has not moved past the current battle.
                    if (DungeonMng.GetInstance().GetCurrentTurnIndex() == 0 && DungeonMng.GetInstance().Recorder.BattleIndex <= DungeonMng.GetInstance().GetCurrentBattleIndex())
				{
					this.RecordStartBattle();
				}
				if (!this.IsAutoBattle())
				{
					this.SaveDungeonProgress(false, false, false);
					TimelineDataHelper.ParseCurrentRecordsAndAddToReceiveTimelines();
				}
				if (this.avatarInfoes_ != null)
				{
					for (int i = 0; i < this.avatarNum_; i++)
					{
						IBattleActor actor = this.avatarInfoes_[i].actor;
						actor.GetActionStatus().ResetActionSelect();
						actor.GetActionStatus().ResetActionDone();
					}
				}
				if (this.enemyInfoes_ != null)
				{
					for (int j = 0; j < this.enemyNum_; j++)
					{
						IBattleActor actor2 = this.enemyInfoes_[j].actor;
						actor2.GetActionStatus().ResetActionSelect();
						actor2.GetActionStatus().ResetActionDone();
						this.NotifyEnemySkillInfoToDisplay(actor2);
					}
				}
				// Party 0 with character -1 leaves IsTargetMarking false for the new turn.
				this.actionInfo_.markedPartyIndex = 0;
				this.actionInfo_.markedCharaIndex = -1;
				this.ChangePhaseStep(1);
				break;
			case 1:
                    // The first turn shows the enemy-encounter log and waits in step 2; later
                    // turns go straight to the turn-start log.
                    if (DungeonMng.GetInstance().GetCurrentTurnIndex() == 0)
				{
					this.SetupMeetEnemyLog();
					this.ChangePhaseStep(2);
				}
				else
				{
					this.ChangePhaseStep(3);
				}
				break;
			case 2:
				// Stays on this step across calls until the log timeline has finished playing.
				if (!this.log_.IsLogTimelineExist())
				{
					this.ChangePhaseStep(3);
				}
				break;
			case 3:
				this.SetupStartTurnLog();
				this.ChangePhaseStep(4);
				break;
			case 4:
				if (!this.log_.IsLogTimelineExist())
				{
					// Step 10 matches no case, so the next call takes the default branch and
					// switches to the Select phase.
					this.ChangePhaseStep(10);
				}
				break;
			default:
				this.ChangePhase(BattleMng.Phase.Select);
				break;
			}
		}

		private void ProcSelectPhase()
		{
			int phaseStep = this.GetPhaseStep();
			switch (phaseStep)
			{
			case 0:
				// Auto battle lets the AI choose every ally action and skips all input steps.
				if (this.IsAutoBattle())
				{
					this.SetupAllyActionByAI();
					this.RecordStartTurn();
					this.ChangePhase(BattleMng.Phase.Action);
				}
				else
				{
					this.CancelDialog();
					this.ChangePhaseStep(1);
				}
				break;
			case 1:
				// No input is read while isOperate_ is false; the step is retried on the next
				// call.
				if (!this.isOperate_)
				{
					break;
				}
				ScrollBg scrollBg = this.GetScrollBg();
				// Input sources are checked in priority order: ally tap, skill item, manual
				// dialog, skip/AI menu, give-up dialog. The first one that sets isHandled ends
				// this call.
				bool isHandled = false;
				if (this.avatarInfoes_ != null)
				{
					for (int i = 0; i < this.avatarNum_; i++)
					{
						AvatarAtari atari = this.avatarInfoes_[i].model.GetAtari(AvatarModel.AtariType.Body);
						if (atari != null && atari.IsButtonDecide())
						{
							// The button is reset before the eligibility checks, so a tap on an
							// ally that cannot act is used up and ignored.
							atari.ResetButton();
							if (!this.IsAllyDoableSelect(i))
							{
								continue;
							}
							if (this.avatarInfoes_[i].actor.GetActionStatus().GetActionNum() <= 0)
							{
								continue;
							}
							this.PlaySound("KET01");
							this.SetSkillSelecting(true);
							this.SetSkillSelectingCharacterIndex(i);
							this.skillWin_.SetupSkill(this.avatarInfoes_[i].actor);
							Vector2 v = (Vector2)this.avatarInfoes_[i].model.GetHeadPos();
							if (scrollBg != null)
							{
								// Maps the head position into window space. For example, head y
								// 500, scroll y 100 and pinch ratio 2 give a tail y of 200.
								v = (v - scrollBg.GetScrollPos()) / scrollBg.GetPinchRatio();
							}
							this.skillWin_.SetTailPosY(v.y);
							isHandled = true;
							if (scrollBg != null)
							{
								scrollBg.SetScrollDone(false);
								scrollBg.SetPinchDone(false);
							}
						}
					}
				}
				// The ally loop does not stop at the first hit, so if several allies report a tap
				// in one call, the last one sets up the skill window.
				if (isHandled)
				{
					break;
				}
				if (this.IsSkillSelecting())
				{
					int skillItemButtonNum = this.skillWin_.GetSkillItemButtonNum();
					for (int j = 0; j < skillItemButtonNum; j++)
					{
						if (this.skillWin_.IsSkillItemButtonDecide(j))
						{
							this.skillWin_.ResetSkillItemAllButton();
							this.SetSkillSelecting(false);
							this.PlaySound("KET02");
							// When decidingSkill is set, it can reject the choice by returning
							// false; a null delegate accepts every choice.
							if (this.decidingSkill == null || this.decidingSkill(this.GetSkillSelectingCharacterIndex(), this.skillWin_.GetSkillItemButtonSkillID(j)))
							{
								isHandled = true;
								this.SetupAllyActionStatus(this.GetSkillSelectingCharacterIndex(), this.skillWin_.GetSkillItemButtonSkillIndex(j), true);
							}
						}
						else if (this.skillWin_.IsSkillItemButtonLongTouch(j))
						{
							// A long press opens the skill's manual dialog instead of choosing.
							// The skill index and ID are kept so a later Decide can apply the same
							// skill.
							this.skillWin_.ResetSkillItemAllButton();
							this.SetSkillSelecting(false);
							string skillItemButtonSkillID = this.skillWin_.GetSkillItemButtonSkillID(j);
							int skillItemButtonRestTurnNum = this.skillWin_.GetSkillItemButtonRestTurnNum(j);
							this.StartSkillManualDialog(skillItemButtonSkillID, skillItemButtonRestTurnNum);
							this.dlgManualSkillIndex_ = this.skillWin_.GetSkillItemButtonSkillIndex(j);
							this.dlgManualSkillID_ = skillItemButtonSkillID;
							this.isDlgManual_ = true;
						}
					}
					// A chosen skill moves to step 2, which decides whether a target must be
					// picked.
					if (isHandled)
					{
						this.ChangePhaseStep(2);
					}
					// Touching, scrolling or pinching the background closes the skill window. This
					// counts as handled, so lower-priority input is skipped for this call.
					if (scrollBg != null && (scrollBg.IsTouching() || scrollBg.IsScrolling() || scrollBg.IsPinching()))
					{
						this.skillWin_.ResetSkillItemAllButton();
						this.SetSkillSelecting(false);
						isHandled = true;
					}
				}
				if (isHandled)
				{
					break;
				}
				if (this.isDlgManual_)
				{
					if (this.dlgWin_.IsDialogEnd())
					{
						// Only a Decide result from a SkillManual dialog applies the stored skill,
						// and it still passes through decidingSkill.
						if (this.dlgWin_.GetDialogType() == DialogWindow.DlgType.SkillManual && this.dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide && (this.decidingSkill == null || this.decidingSkill(this.GetSkillSelectingCharacterIndex(), this.dlgManualSkillID_)))
						{
							this.SetupAllyActionStatus(this.GetSkillSelectingCharacterIndex(), this.dlgManualSkillIndex_, true);
							isHandled = true;
						}
						// The flag is cleared once the dialog ends, whatever its result.
						this.isDlgManual_ = false;
					}
					if (isHandled)
					{
						this.ChangePhaseStep(2);
					}
					if (scrollBg != null && (scrollBg.IsTouching() || scrollBg.IsScrolling() || scrollBg.IsPinching()))
					{
						this.dlgWin_.CancelDialog();
						this.isDlgManual_ = false;
						isHandled = true;
					}
				}
				if (isHandled)
				{
					break;
				}
				// Skip and AI both jump to step 4, which commits the turn. Skip makes no further
				// action setup here, so allies keep whatever they have already selected.
				if (this.menu_.IsButtonDecide(BattleMenu.BTN_ID.SKIP) || this.menu_.IsButtonDecide(BattleMenu.BTN_ID.AI))
				{
					bool isAI = this.menu_.IsButtonDecide(BattleMenu.BTN_ID.AI);
					this.menu_.ResetAllButton();
					this.CancelDialog();
					this.PlaySound("KET02");
					// decidingSkill receives character index 0 and the literal "SKIP" or "AI" in
					// place of a skill ID.
					if (this.decidingSkill == null || this.decidingSkill(0, (!isAI) ? "SKIP" : "AI"))
					{
						if (isAI)
						{
							this.SetupAllyActionByAI_ForUI();
						}
						this.ChangePhaseStep(4);
						isHandled = true;
					}
				}
				if (isHandled)
				{
					break;
				}
				// A Decide on the yes/no dialog gives up the battle. It sets Lose, records the
				// turn, ends the battle on both recorders and marks the scene ended.
				if (this.IsDialogSelecting() && this.dlgWin_.IsDialogEnd())
				{
					if (this.dlgWin_.GetDialogType() == DialogWindow.DlgType.YesNo && this.dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide)
					{
						this.SetBattleResult(BattleResult.Lose);
						this.isGiveUp_ = true;
						this.RecordStartTurn();
                            DungeonMng.GetInstance().Recorder.EndBattle(false);
                            DungeonMng.GetInstance().LocalRecorder.EndBattle(false);
						this.SetBattleEnd(true);
					}
					this.SetDialogSelecting(false);
					isHandled = true;
				}
				break;
			case 2:
			{
				// A target prompt (step 3) is needed only for a skill that does not target all and
				// has more than one candidate. For example, 3 candidates lead to step 3, while 1
				// candidate goes to step 4.
				if (this.GetSkillSelectingCharacterIndex() >= 0)
				{
					IBattleActor actor = this.avatarInfoes_[this.GetSkillSelectingCharacterIndex()].actor;
					if (actor.GetActionStatus().IsActionSelect())
					{
						int actionSelectIndex = actor.GetActionStatus().ActionSelectIndex;
						string skillID = actor.GetActionStatus().ActionInfos[actionSelectIndex].SkillID;
						SkillData data = DataLoader.GetData<SkillData>(skillID);
						if (!data.Target.IsForAll())
						{
							if (actor.GetActionStatus().ActionMatchedCharacterCandidates.Count > 1)
							{
								// The party and candidates are copied into actionInfo_ so that
								// step 3 can check taps against them.
								this.actionInfo_.matchedPartyIndex = actor.GetActionStatus().ActionTargetPartyIndex;
								this.actionInfo_.matchedCharaCandidates.Clear();
								this.actionInfo_.matchedCharaCandidates.AddRange(actor.GetActionStatus().ActionMatchedCharacterCandidates);
								this.CancelDialog();
								this.ChangePhaseStep(3);
								break;
							}
						}
					}
				}
				this.ChangePhaseStep(4);
				break;
			}
			case 3:
			{
				if (!this.isOperate_)
				{
					break;
				}
				ScrollBg scrollBg2 = this.GetScrollBg();
				bool isTargetHandled = false;
				if (this.avatarInfoes_ != null)
				{
					for (int k = 0; k < this.avatarNum_; k++)
					{
						AvatarAtari atari2 = this.avatarInfoes_[k].model.GetAtari(AvatarModel.AtariType.Body);
						if (atari2 != null && atari2.IsButtonDecide())
						{
							atari2.ResetButton();
							// Party 0 is checked against ally taps and party 1 against enemy taps.
							// A tap outside the candidate list is used up without effect.
							if (this.actionInfo_.matchedPartyIndex == 0 && this.actionInfo_.matchedCharaCandidates.Contains(k))
							{
								this.PlaySound("KET02");
								IBattleActor actor2 = this.avatarInfoes_[this.GetSkillSelectingCharacterIndex()].actor;
								actor2.GetActionStatus().ActionTargetCharacterIndex = k;
								// Stores the chosen index on the selecting ally's action status
								// and marks it, so IsTargetMarking becomes true.
								actor2.GetActionStatus().SetupActionTargetCharacterCandidates(k);
								this.actionInfo_.markedPartyIndex = 0;
								this.actionInfo_.markedCharaIndex = k;
								isTargetHandled = true;
								if (scrollBg2 != null)
								{
									scrollBg2.SetScrollDone(false);
									scrollBg2.SetPinchDone(false);
								}
							}
						}
					}
					if (isTargetHandled)
					{
						this.ChangePhaseStep(4);
					}
				}
				if (isTargetHandled)
				{
					break;
				}
				if (this.enemyInfoes_ != null)
				{
					for (int l = 0; l < this.enemyNum_; l++)
					{
						AvatarAtari atari3 = this.enemyInfoes_[l].model.GetAtari();
						if (atari3 != null && atari3.IsButtonDecide())
						{
							atari3.ResetButton();
							if (this.actionInfo_.matchedPartyIndex == 1 && this.actionInfo_.matchedCharaCandidates.Contains(l))
							{
								this.PlaySound("KET02");
								IBattleActor actor3 = this.avatarInfoes_[this.GetSkillSelectingCharacterIndex()].actor;
								actor3.GetActionStatus().ActionTargetCharacterIndex = l;
								actor3.GetActionStatus().SetupActionTargetCharacterCandidates(l);
								this.actionInfo_.markedPartyIndex = 1;
								this.actionInfo_.markedCharaIndex = l;
								isTargetHandled = true;
								if (scrollBg2 != null)
								{
									scrollBg2.SetScrollDone(false);
									scrollBg2.SetPinchDone(false);
								}
							}
						}
					}
					if (isTargetHandled)
					{
						this.ChangePhaseStep(4);
					}
				}
				if (isTargetHandled)
				{
					break;
				}
				// A tap on the background cancels target choice. It drops the selected action and
				// its shown skill info, clears the candidates and returns to step 1.
				if (scrollBg2 != null && scrollBg2.IsDecide())
				{
					SoundManager.Play("CANCEL01", null, 0f);
					IBattleActor actor4 = this.avatarInfoes_[this.GetSkillSelectingCharacterIndex()].actor;
					actor4.GetActionStatus().ResetActionSelect();
					actor4.GetStatusDisplay().ResetSkillInfo(0);
					this.actionInfo_.matchedPartyIndex = 0;
					this.actionInfo_.matchedCharaCandidates.Clear();
					this.ChangePhaseStep(1);
					isTargetHandled = true;
				}
				break;
			}
			default:
				// Commits the turn: clears the target candidates, records the turn start and hands
				// control to the Action phase.
				this.actionInfo_.matchedPartyIndex = 0;
				this.actionInfo_.matchedCharaCandidates.Clear();
				this.RecordStartTurn();
				this.ChangePhase(BattleMng.Phase.Action);
				break;
			}
		}
	}
}
