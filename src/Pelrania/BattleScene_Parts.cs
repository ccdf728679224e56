/*
 * Drives the battle screen's per-frame presentation and its top-level state machine.
 * Create/Destroy pairs build and tear down each UI piece (enemies, target markers, skill window,
 * menu, log, eyecatch, result and item displays, dialog window), with each Create first calling
 * its Destroy so rebuilding replaces the old object. The Setup*Disp methods run each update and
 * push visibility, operability, position, scale and alpha into those pieces. The shared flags
 * isDisp_, isOperate_ and isForbidOperate_ are combined with the current state_ through the
 * Is*Viewing helpers. ProcState dispatches on state_ and then advances the step counters that
 * ChangeState and the ChangeStep variants reset.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Pelrania
{
	public partial class BattleScene
	{		
        private void SetupPartyDisp()
        {
			// Does nothing until avatarInfoes_ exists; the loop then trusts avatarNum_ not to
			// exceed that array's length.
			if (avatarInfoes_ != null) {
				ScrollBg bg = GetScrollBg();
				// Without a scroll background the pinch ratio stays 1, so UI sizes and offsets use
				// their unscaled values.
				float scrollRatio = 1.0f;
				if (bg != null) {
					scrollRatio = bg.GetPinchRatio();
				}
				float scale = battleScale_;
				float battleScale = AVATAR_SCALE_STD * scale;
				Vector2 dispSize = new Vector2(initialLimitSize_.x * 0.4f, 128.0f * scrollRatio);
				Vector2 damageDispSize = new Vector2(128.0f, 38.0f) * scrollRatio;
                for (int i = 0; i < avatarNum_; ++i) {
					Vector3 forwardOfs = AVATAR_FORWARD_OFS * avatarInfoes_[i].forwardRatio;
					Vector3 fleeOfs = AVATAR_FLEE_OFS * avatarInfoes_[i].fleeRatio;
					// Depth grows with screen height so lower avatars draw in front: pos.y 200 at
					// scale 1 gives z = -10 + 1 = -9, pos.y 0 gives -10.
					Vector3 pivot = new Vector3(avatarInfoes_[i].pos.x * scale, avatarInfoes_[i].pos.y * scale, -10.0f + avatarInfoes_[i].pos.y * scale * 0.005f);
                    // The forward and flee offsets get the same 0.005 depth slope as the pivot, so
                    // a stepping or fleeing avatar keeps a consistent draw order.
                    Vector3 offset = new Vector3(forwardOfs.x * scale, forwardOfs.y * scale, forwardOfs.y * scale * 0.005f);
                    Vector3 fleeOffset = new Vector3(fleeOfs.x * scale, fleeOfs.y * scale, fleeOfs.y * scale * 0.005f);
					Vector3 dir = avatarInfoes_[i].dir;
					Vector3 oldHeadPos = new Vector3(0.0f, 200 * battleScale, 0.0f);
                    Vector3 oldBodyPos = new Vector3(0.0f, 100 * battleScale, 0.0f);
					float statusPosX = avatarInfoes_[i].statusPos.x * scale + 0.0f * scale * scrollRatio + -64.0f * scrollRatio;
					float statusPosY = avatarInfoes_[i].statusPos.y * scale;
					float statusHeadOfsY = 200.0f;
					Vector2 scaleXY = avatarInfoes_[i].model.GetBodyScale();
					// The status panel sits above the head, scaled by the body's vertical scale:
					// with body scale y 1, battleScale 0.5 and scrollRatio 1, it is raised by (200
					// + 100) * 0.5 - 64 = 86 above statusPos.y * scale.
					Vector3 dispPos = new Vector3(statusPosX, statusPosY + (statusHeadOfsY * scaleXY.y + 100) * battleScale + -64.0f * scrollRatio, -16.0f);
					// Damage numbers are anchored to the pivot only, so they stay put while the
					// model is moved by the forward or flee offsets.
					Vector3 damageDispPos = new Vector3(pivot.x + 0.0f * scale * scrollRatio, pivot.y + 100 * scale * scrollRatio, -16.0f);
					bool isDisp = true;
                    // A fled avatar hides its model, status panel and damage display together;
                    // every other alive state stays visible.
                    switch (avatarInfoes_[i].actor.GetBattleStatus().AliveState) {
                        case BattleAliveState.Flee: {
                            isDisp = false;
                            break;
                        }
					}
					// Fades out as the flee progresses, e.g. fleeRatio 0.25 gives alpha 0.75.
					float alpha = 1.0f - avatarInfoes_[i].fleeRatio;
					// Visibility needs the scene-wide flag, a non-eyecatch state and this avatar's
					// own flag; the same expression is reused for the status and damage displays.
					avatarInfoes_[i].model.SetDisp(isDisp_ && IsBattleViewing() && isDisp);
                    avatarInfoes_[i].model.SetOperate(isOperate_ && !isForbidOperate_ && !IsDialogSelecting());
                    avatarInfoes_[i].model.SetPos(pivot + offset + fleeOffset);
                    avatarInfoes_[i].model.SetDir(dir);
                    avatarInfoes_[i].model.SetScale(new Vector3(battleScale, battleScale, 1.0f));
                    avatarInfoes_[i].model.SetHeadPos(pivot + offset + oldHeadPos);
                    avatarInfoes_[i].model.SetBodyPos(pivot + offset + oldBodyPos);
					avatarInfoes_[i].model.GetSprite().SetVertexAlpha(alpha);
					avatarInfoes_[i].model.GetFace().SetAlpha(alpha);
					avatarInfoes_[i].model.GetEquipment().SetAlpha(alpha);
					avatarInfoes_[i].model.GetShadow().SetAlpha(alpha);
					// Update runs after every setter so the model renders with this frame's
					// position, scale and alpha.
					avatarInfoes_[i].model.Update();
					avatarInfoes_[i].actor.GetStatusDisplay().SetDisp(isDisp_ && IsBattleViewing() && isDisp);
					avatarInfoes_[i].actor.GetStatusDisplay().SetDispPos(dispPos);
					avatarInfoes_[i].actor.GetStatusDisplay().SetDispSize(dispSize);
					avatarInfoes_[i].actor.GetStatusDisplay().SetIconScale(scrollRatio);
					avatarInfoes_[i].actor.GetStatusDisplay().Update(avatarInfoes_[i].actor);
					avatarInfoes_[i].actor.GetBattleDamage().SetDisp(isDisp_ && IsBattleViewing() && isDisp);
					avatarInfoes_[i].actor.GetBattleDamage().SetDispPos(damageDispPos);
					avatarInfoes_[i].actor.GetBattleDamage().SetDispSize(damageDispSize);
                    avatarInfoes_[i].actor.GetBattleDamage().Update();
				}
			}
        }

        private void CreateEnemy()
        {
			DestroyEnemy();
			enemyNum_ = BattleMng.GetInstance().GetEnemyPartyCharacterNum();
			// The layout tables only cover one to four enemies.
			solritor.Debug.Assert(enemyNum_ >= 0 && enemyNum_ <= 4);
			Vector2[] tmpPosRatio;
			Vector2[] tmpStatusPosRatio;
			// The layout table is chosen by count: 4 or more uses the _4 tables, 3 the _3 tables,
			// 2 the _2 tables, and 1 or 0 the base tables. Example: 3 enemies place enemy i at
			// initialLimitSize_ scaled component-wise by g_enemyPosRatio_3[i].
			if (enemyNum_ >= 4) {
				tmpPosRatio = g_enemyPosRatio_4;
				tmpStatusPosRatio = g_enemyStatusPosRatio_4;
			}
			else if (enemyNum_ >= 3) {
				tmpPosRatio = g_enemyPosRatio_3;
				tmpStatusPosRatio = g_enemyStatusPosRatio_3;
			}
			else if (enemyNum_ >= 2) {
				tmpPosRatio = g_enemyPosRatio_2;
				tmpStatusPosRatio = g_enemyStatusPosRatio_2;
			}
			else {
				tmpPosRatio = g_enemyPosRatio;
				tmpStatusPosRatio = g_enemyStatusPosRatio;
			}
			enemyInfoes_ = new EnemyInfo[enemyNum_];
			solritor.Debug.Assert(enemyInfoes_ != null);
            for (int i = 0; i < enemyNum_; ++i) {
				IBattleActor actor = BattleMng.GetInstance().GetEnemyPartyActor(i);
				// The actor is cast to EnemyData because the model is built from that data.
				EnemyData enemyData = (EnemyData)actor;
				enemyInfoes_[i].actor = actor;
				// In auto battle no model, status display or damage display is created, so later
				// loops must skip entries whose model is null.
				if (!IsAutoBattle()) {
					enemyInfoes_[i].actor.GetStatusDisplay().CreateDisp(8, null);
					enemyInfoes_[i].actor.GetStatusDisplay().SetEssenceInfo(enemyInfoes_[i].actor.GetBattleStatus().Essence);
					enemyInfoes_[i].actor.GetBattleDamage().CreateDisp(8);
					enemyInfoes_[i].model = new EnemyModel(enemyData, null, 8);
					solritor.Debug.Assert(enemyInfoes_[i].model != null);
				}
				enemyInfoes_[i].effect = null;
				enemyInfoes_[i].pos = new Vector3(initialLimitSize_.x * tmpPosRatio[i].x, initialLimitSize_.y * tmpPosRatio[i].y, 0.0f);
				enemyInfoes_[i].dir = new Vector3(1.0f, 0.0f, 0.0f);
				enemyInfoes_[i].statusPos = new Vector3(initialLimitSize_.x * tmpStatusPosRatio[i].x, initialLimitSize_.y * tmpStatusPosRatio[i].y, 0.0f);
				enemyInfoes_[i].itemPos = Vector3.zero;
				enemyInfoes_[i].forwardRatio = 0.0f;
				enemyInfoes_[i].vanishRatio = 0.0f;
				enemyInfoes_[i].fleeRatio = 0.0f;
				enemyInfoes_[i].itemRatio = 0.0f;
				enemyInfoes_[i].ClearStep();
				// An enemy already at 0 HP or below is marked Knockout here, so InitEnemyAnim
				// starts it in the Down pose.
				if (enemyInfoes_[i].actor.GetBattlePower().Hp <= 0) {
					enemyInfoes_[i].actor.GetBattleStatus().ChangeAliveState(BattleAliveState.Knockout);
				}
			}
			// Runs from last to first so the last enemy's model receives its AddAtari call first;
			// every other enemy is then passed that last model. With 3 enemies, index 2 gets null
			// and indices 1 and 0 get model 2.
			for (int j = enemyNum_ - 1; j >= 0; --j) {
				if (enemyInfoes_[j].model != null) {
					enemyInfoes_[j].model.AddAtari(j == enemyNum_ - 1 ? null : enemyInfoes_[enemyNum_ - 1].model);
					enemyInfoes_[j].model.AddItemIcon();
				}
			}
        }

        /// <summary>
        /// Releases each enemy's displays, statuses and model in reverse order, then drops the
        /// array; it assumes enemyNum_ still matches the array created in CreateEnemy.
        /// </summary>
        private void DestroyEnemy()
        {
			if (enemyInfoes_ != null) {
				for (int i = enemyNum_ - 1; i >= 0; --i) {
					if (enemyInfoes_[i].actor.GetBattleDamage() != null) {
						enemyInfoes_[i].actor.GetBattleDamage().DestroyDisp();
					}
					if (enemyInfoes_[i].actor.GetStatusDisplay() != null) {
						enemyInfoes_[i].actor.GetStatusDisplay().ResetSkillInfoAll();
						enemyInfoes_[i].actor.GetStatusDisplay().ResetEssenceInfo();
						enemyInfoes_[i].actor.GetStatusDisplay().DestroyDisp();
					}
					if (enemyInfoes_[i].actor.GetBattleStatus() != null) {
						// Passing null to ClearStatuses is how every enemy's statuses are reset.
						enemyInfoes_[i].actor.GetBattleStatus().ClearStatuses(null);
					}
					if (enemyInfoes_[i].model != null) {
						enemyInfoes_[i].model.PreDestroy();
						enemyInfoes_[i].model = null;
					}
				}
				enemyInfoes_ = null;
			}
        }

        private void InitEnemyAnim()
        {
			if (enemyInfoes_ != null) {
				for (int i = 0; i < enemyNum_; ++i) {
					if (enemyInfoes_[i].model != null) {
						// Living and fleeing enemies idle, while knocked-out or vanished ones are
						// posed down.
						switch (enemyInfoes_[i].actor.GetBattleStatus().AliveState) {
							case BattleAliveState.Alive:
							case BattleAliveState.Flee:
							default: {
								enemyInfoes_[i].model.StartAnim(EnemyModel.AnimType.Wait);
								// The idle animation starts at a random offset of 0 to 59, so the
								// enemies do not bob in sync.
								enemyInfoes_[i].model.GetSprite().TickAnim(UnityEngine.Random.Range(0, 60), false);
								break;
							}
							case BattleAliveState.Knockout:
							case BattleAliveState.Vanish: {
								enemyInfoes_[i].model.StartAnim(EnemyModel.AnimType.Down);
								// The Down animation is advanced by a fixed 60 rather than a
								// random amount.
								enemyInfoes_[i].model.GetSprite().TickAnim(60.0f, false);
								break;
							}
						}
					}
				}
			}
        }

        private void SetupEnemyDisp()
        {
			if (enemyInfoes_ != null) {
				ScrollBg bg = GetScrollBg();
				float scrollRatio = 1.0f;
				if (bg != null) {
					scrollRatio = bg.GetPinchRatio();
				}
				float scale = battleScale_;
				// Enemies use a fixed 0.75 * 0.75 = 0.5625 of the battle scale instead of the
				// avatars' AVATAR_SCALE_STD.
				float battleScale = 0.75f * 0.75f * scale;
				Vector2 dispSize = new Vector2(initialLimitSize_.x * 0.4f, 128.0f * scrollRatio);
				Vector2 damageDispSize = new Vector2(128.0f, 38.0f) * scrollRatio;
                for (int i = 0; i < enemyNum_; ++i) {
					Vector3 forwardOfs = ENEMY_FORWARD_OFS * enemyInfoes_[i].forwardRatio;
					Vector3 fleeOfs = ENEMY_FLEE_OFS * enemyInfoes_[i].fleeRatio;
					Vector3 pivot = new Vector3(enemyInfoes_[i].pos.x * scale, enemyInfoes_[i].pos.y * scale, -10.0f + enemyInfoes_[i].pos.y * scale * 0.005f);
                    Vector3 offset = new Vector3(forwardOfs.x * scale, forwardOfs.y * scale, forwardOfs.y * scale * 0.005f);
                    Vector3 fleeOffset = new Vector3(fleeOfs.x * scale, fleeOfs.y * scale, fleeOfs.y * scale * 0.005f);
					Vector3 dir = enemyInfoes_[i].dir;
					// A fleeing enemy is mirrored, e.g. dir (1,0,0) becomes (-1,0,0), so it faces
					// the way it runs.
					if (enemyInfoes_[i].fleeRatio > 0.0f) {
						dir.x = -dir.x;
					}
                    Vector3 oldBodyPos = new Vector3(0.0f, 100 * battleScale, 0.0f);
					// The enemy status panel sits 20 * scale above statusPos and is shifted by -64
					// * scrollRatio on both axes; its height does not depend on body scale.
					Vector3 dispPos = new Vector3(enemyInfoes_[i].statusPos.x * scale + 0.0f * scale * scrollRatio + -64.0f * scrollRatio, enemyInfoes_[i].statusPos.y * scale + 20.0f * scale + -64.0f * scrollRatio, -16.0f);
					Vector3 damageDispPos = new Vector3(pivot.x + 0.0f * scale * scrollRatio, pivot.y + 100 * scale * scrollRatio, -16.0f);
					bool isDisp = true;
                    switch (enemyInfoes_[i].actor.GetBattleStatus().AliveState) {
						// Unlike avatars, enemies also hide once Vanish is reached.
						case BattleAliveState.Vanish:
						case BattleAliveState.Flee: {
							isDisp = false;
							break;
						}
					}
					// The item icon appears only while an effect is attached and itemRatio is
					// positive; itemRatio then also serves as the icon's alpha.
					bool isItemIconDisp = enemyInfoes_[i].effect != null && enemyInfoes_[i].itemRatio > 0.0f;
					// The stronger of the two fades wins: vanishRatio 0.3 with fleeRatio 0.6 gives
					// alpha 0.4.
					float alpha = 1.0f - Mathf.Max(enemyInfoes_[i].vanishRatio, enemyInfoes_[i].fleeRatio);
					enemyInfoes_[i].model.SetDisp(isDisp_ && IsBattleViewing() && isDisp);
                    enemyInfoes_[i].model.SetOperate(isOperate_ && !isForbidOperate_ && !IsDialogSelecting());
                    enemyInfoes_[i].model.SetPos(pivot + offset + fleeOffset);
                    enemyInfoes_[i].model.SetDir(dir);
                    enemyInfoes_[i].model.SetScale(new Vector3(battleScale, battleScale, 1.0f));
                    enemyInfoes_[i].model.SetBodyPos(pivot + offset + oldBodyPos);
					enemyInfoes_[i].model.GetSprite().SetVertexAlpha(alpha);
					// Enemy models may have no shadow, so it is checked before setting alpha.
					if (enemyInfoes_[i].model.GetShadow() != null) {
						enemyInfoes_[i].model.GetShadow().SetAlpha(alpha);
					}
					enemyInfoes_[i].model.SetItemIconDisp(isItemIconDisp);
					if (enemyInfoes_[i].model.GetItemIcon() != null && isItemIconDisp) {
						enemyInfoes_[i].model.GetItemIcon().SetPos(enemyInfoes_[i].itemPos);
						enemyInfoes_[i].model.GetItemIcon().SetAlpha(enemyInfoes_[i].itemRatio);
					}
					enemyInfoes_[i].model.Update();
					enemyInfoes_[i].actor.GetStatusDisplay().SetDisp(isDisp_ && IsBattleViewing() && isDisp);
					enemyInfoes_[i].actor.GetStatusDisplay().SetDispPos(dispPos);
					enemyInfoes_[i].actor.GetStatusDisplay().SetDispSize(dispSize);
					enemyInfoes_[i].actor.GetStatusDisplay().SetIconScale(scrollRatio);
					enemyInfoes_[i].actor.GetStatusDisplay().Update(enemyInfoes_[i].actor);
					enemyInfoes_[i].actor.GetBattleDamage().SetDisp(isDisp_ && IsBattleViewing() && isDisp);
					enemyInfoes_[i].actor.GetBattleDamage().SetDispPos(damageDispPos);
					enemyInfoes_[i].actor.GetBattleDamage().SetDispSize(damageDispSize);
                    enemyInfoes_[i].actor.GetBattleDamage().Update();
				}
			}
        }

        private void CreateTargetMarker()
        {
			DestroyTargetMarker();
			targetMarkers_ = new List<BattleTargetMarker>();
			solritor.Debug.Assert(targetMarkers_ != null);
			// One marker is made per slot on the larger side, so either side can be fully marked:
			// 3 avatars and 4 enemies give 4 markers.
			int max = Mathf.Max(avatarNum_, enemyNum_);
            for (int i = 0; i < max; ++i) {
				BattleTargetMarker marker = new BattleTargetMarker();
				solritor.Debug.Assert(marker != null);
				targetMarkers_.Add(marker);
			}
        }

        private void DestroyTargetMarker()
        {
			if (targetMarkers_ != null) {
				// Always removes the front element, so the loop runs once per marker until the
				// list is empty.
				while (targetMarkers_.Count > 0) {
					if (targetMarkers_[0] != null) {
						targetMarkers_[0].PreDestroy();
						targetMarkers_[0] = null;
					}
					targetMarkers_.RemoveAt(0);
				}
				solritor.Debug.Assert(targetMarkers_.Count <= 0);
				targetMarkers_ = null;
			}
        }

        private void SetupTargetMarkerDisp()
        {
			if (targetMarkers_ != null) {
				int max = targetMarkers_.Count;
				bool isChanged = false;
				// Compares the current target match with the last recorded one: a different side,
				// a different candidate count, or any differing candidate at the same index counts
				// as a change.
				if (actionInfo_.matchedPartyIndex != actionInfo_.lastMatchedPartyIndex) {
					isChanged = true;
				}
				else if (actionInfo_.matchedCharaCandidates.Count != actionInfo_.lastMatchedCharaCandidates.Count) {
					isChanged = true;
				}
				else {
					int max2 = actionInfo_.matchedCharaCandidates.Count;
					for (int i = 0; i < max2; ++i) {
						if (actionInfo_.matchedCharaCandidates[i] != actionInfo_.lastMatchedCharaCandidates[i]) {
							isChanged = true;
							break;
						}
					}
				}
				for (int i = 0; i < max; ++i) {
					// IsTargetMarkerValid decides per slot whether marker i shows; candidate i is
					// read only for shown markers.
					bool isDisp = isDisp_ && IsBattleViewing() && IsTargetMarkerValid(i);
					targetMarkers_[i].SetDisp(isDisp);
					if (isDisp) {
						ScrollBg bg = GetScrollBg();
						int matchedPartyIndex = actionInfo_.matchedPartyIndex;
						int matchedCharaCandidate = actionInfo_.matchedCharaCandidates[i];
						Vector3 pos = Vector3.zero;
						// Party index 0 selects avatars, any other value selects enemies.
						if (matchedPartyIndex == 0) {
							if (avatarInfoes_ != null && bg != null) {
								Vector2 bodyPos = avatarInfoes_[matchedCharaCandidate].model.GetBodyPos();
                                // Converts the body position from background space into the
                                // scrolled and pinched view: bodyPos (300,200), scroll (100,0) and
                                // pinch 2 give (100,100).
                                pos = (bodyPos - bg.GetScrollPos()) / bg.GetPinchRatio();
							}
						}
                        else {
							if (enemyInfoes_ != null && bg != null) {
								Vector2 bodyPos = enemyInfoes_[matchedCharaCandidate].model.GetBodyPos();
                                pos = (bodyPos - bg.GetScrollPos()) / bg.GetPinchRatio();
							}
						}
						targetMarkers_[i].SetPos(pos);
						targetMarkers_[i].SetScale(new Vector3(0.625f, 0.625f, 1.0f));
						// The entry animation restarts only when the match changed, so a steady
						// target does not re-animate every frame; avatars use Right and enemies
						// Left.
						if (isChanged) {
							targetMarkers_[i].StartAnim(matchedPartyIndex == 0 ? BattleTargetMarker.AnimType.Right : BattleTargetMarker.AnimType.Left);
						}
					}
					// Update runs for hidden markers too, so they process their hidden state.
					targetMarkers_[i].Update();
				}
				// The snapshot is taken after the loop so every marker saw the same isChanged
				// value this frame.
				if (isChanged) {
					actionInfo_.lastMatchedPartyIndex = actionInfo_.matchedPartyIndex;
					actionInfo_.lastMatchedCharaCandidates.Clear();
					actionInfo_.lastMatchedCharaCandidates.AddRange(actionInfo_.matchedCharaCandidates);
				}
			}
        }

        private void CreateSkillWindow()
        {
			DestroySkillWindow();
			skillWin_ = new BattleSkillWindow();
			solritor.Debug.Assert(skillWin_ != null);
        }

        private void DestroySkillWindow()
        {
			if (skillWin_ != null) {
				skillWin_.PreDestroy();
				skillWin_ = null;
			}
        }

        private void SetupSkillWindowDisp()
        {
			if (skillWin_ != null) {
				// Shown and operable only while a skill is being selected; an open dialog takes
				// input away from it.
				skillWin_.SetDisp(isDisp_ && IsBattleViewing() && IsSkillSelecting());
				skillWin_.SetOperate(isOperate_ && !isForbidOperate_ && IsSkillSelecting() && !IsDialogSelecting());
				skillWin_.Update();
			}
        }

        private bool IsSkillWindowOperating()
        {
			if (skillWin_ != null) {
				return skillWin_.IsOperating();
			}
			return false;
        }

        private void CreateMenu()
        {
			DestroyMenu();
			menu_ = new BattleMenu();
			solritor.Debug.Assert(menu_ != null);
        }

        private void DestroyMenu()
        {
			if (menu_ != null) {
				menu_.PreDestroy();
				menu_ = null;
			}
        }

        private void SetupMenuDisp()
        {
			if (menu_ != null) {
				if (skillWin_ != null) {
                    // The menu's button target size follows the skill window's item button size
                    // when a skill window exists.
                    menu_.SetButtonTargetSize(skillWin_.GetSkillItemButtonDispSize());
                }
				// Casts the current sequence to TownSeqObj, so this depends on the battle running
				// under that sequence.
				TownSeqObj tsTownSeqObj = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
				HomeNaviBar homeNaviBar = tsTownSeqObj.GetHomeScene().GetHomeNaviBar();
				Vector3 turnDispPos = homeNaviBar.GetMessageSuitableDispPos(HomeNaviBar.BTN_ID.BATTLE_TURN);
				Vector2 turnDispSize = homeNaviBar.GetMessageSuitableDispSize(HomeNaviBar.BTN_ID.BATTLE_TURN);
				menu_.SetTurnDispPos(turnDispPos);
				menu_.SetTurnDispSize(turnDispSize);
				menu_.SetDisp(isDisp_ && IsMenuViewing());
				menu_.SetOperate(isOperate_ && !isForbidOperate_ && !IsDialogSelecting());
				// The SKIP and AI buttons show only in the Select phase at its Init step.
				menu_.SetButtonDisp(BattleMenu.BTN_ID.SKIP, GetPhase() == BattleMng.Phase.Select && GetPhaseStep() == (int)BattleMng.PhaseActiveStep.Init);
				menu_.SetButtonDisp(BattleMenu.BTN_ID.AI, GetPhase() == BattleMng.Phase.Select && GetPhaseStep() == (int)BattleMng.PhaseActiveStep.Init);
				menu_.SetTurnNum(BattleMng.GetInstance().GetTurn());
				menu_.Update();
			}
        }

        private bool IsMenuOperating()
        {
			if (menu_ != null) {
				return menu_.IsOperating();
			}
			return false;
        }

        private void CreateLog()
        {
			DestroyLog();
			log_ = new ActionLog();
			solritor.Debug.Assert(log_ != null);
        }

        private void DestroyLog()
        {
			if (log_ != null) {
				log_.PreDestroy();
				log_ = null;
			}
        }

        private void SetupLogDisp()
        {
			if (log_ != null) {
				// The log follows only the scene-wide flags, not the state or dialog checks the
				// other pieces use.
				log_.SetDisp(isDisp_);
				log_.SetOperate(isOperate_);
				log_.Update();
			}
        }

        private bool IsLogOperating()
        {
			if (log_ != null) {
				return log_.IsOperating();
			}
			return false;
        }

        private void CreateEffect()
        {
			// Each listed effect gets a single pooled instance.
			EffectManager.CreateEffects(EffectID.effect_FireSingle, 1);
			EffectManager.CreateEffects(EffectID.effect_FireAll, 1);
			EffectManager.CreateEffects(EffectID.effect_IceSingle, 1);
			EffectManager.CreateEffects(EffectID.effect_IceAll, 1);
			EffectManager.CreateEffects(EffectID.effect_ThunderSingle, 1);
			EffectManager.CreateEffects(EffectID.effect_ThunderAll, 1);
			EffectManager.CreateEffects(EffectID.effect_PoisonSingle, 1);
			EffectManager.CreateEffects(EffectID.effect_PoisonAll, 1);
			EffectManager.CreateEffects(EffectID.effect_MindSingle, 1);
			EffectManager.CreateEffects(EffectID.effect_MindAll, 1);
			// num evaluates to 4, so each of the following effects gets four pooled instances.
			int num = Mathf.Max(4, 4);
			EffectManager.CreateEffects(EffectID.effect_SlashAttack, num);
			EffectManager.CreateEffects(EffectID.effect_CrushAttack, num);
			EffectManager.CreateEffects(EffectID.effect_HealSingle, num);
			EffectManager.CreateEffects(EffectID.effect_CureStatusSingle, num);
			EffectManager.CreateEffects(EffectID.effect_BuffSingle, num);
			EffectManager.CreateEffects(EffectID.effect_Collect, num);
			EffectManager.CreateEffects(EffectID.effect_Mug, num);
        }
		
		private void DestroyEffect()
		{
			EffectManager.DestroyEffectsWithoutInit();
		}

        private void CreateEyecatch()
        {
			DestroyEyecatch();
			// A debug-configured background type takes priority; None falls back to the type
			// looked up for dungeonID_.
			BattleBgType bgType = DebugConfigService.GetConfig().BattleBgType;
			if (bgType == BattleBgType.None) {
				bgType = BattleDataHelper.SearchBattleBgInfoByDungeonID(dungeonID_).bgType;
			}
			eyecatch_ = new BattleEyecatch(BattleEyecatch.Mode.Battle, bgType);
			solritor.Debug.Assert(eyecatch_ != null);
        }

        private void DestroyEyecatch()
        {
			if (eyecatch_ != null) {
				eyecatch_.PreDestroy();
				eyecatch_ = null;
			}
        }

        private void SetupEyecatchDisp()
        {
			if (eyecatch_ != null) {
				eyecatch_.SetDisp(isDisp_ && IsEyecatchViewing());
				eyecatch_.Update();
			}
        }

        private void CreateResultDisplay()
        {
			DestroyResultDisplay();
			resultDisp_ = new BattleResultDisplay();
			solritor.Debug.Assert(resultDisp_ != null);
        }

        private void DestroyResultDisplay()
        {
			if (resultDisp_ != null) {
				resultDisp_.PreDestroy();
				resultDisp_ = null;
			}
        }

        private void SetupResultDisplayDisp()
        {
			if (resultDisp_ != null) {
				resultDisp_.SetDisp(isDisp_ && IsResultViewing());
				// Operation stops once the item display is in use, so only one of the two takes
				// input.
				resultDisp_.SetOperate(isOperate_ && IsResultViewing() && !IsItemDisplayUse());
				resultDisp_.Update();
				// The decide flag is cleared at once so a single press is handled only once, then
				// the item display is switched on with the chosen equipment.
				if (resultDisp_.IsIconButtonDecide()) {
					resultDisp_.ResetIconButtonDecide();
					SoundManager.Play("KET01", null, 0.0f);
					isItemDisplayUse_ = true;
                    string itemID = resultDisp_.GetResultItemID();
					EquipmentData equip = new EquipmentData(itemID, "");
					// A valid ID gets its item data loaded; otherwise CompleteProperty is called
					// on the data built from the ID.
					if (EquipmentData.IsValidID(itemID) == true) {
						EquipmentItemData item = DataLoader.GetData<EquipmentItemData>(itemID);
						equip.EquipmentItemData = item;
					}
					else {
						equip.CompleteProperty();
					}
					selectEquip_ = equip;
				}
			}
        }

        private void CreateItemDisplay()
        {
			DestroyItemDisplay();
			itemDisp_ = new TimelineItemDisplay();
			solritor.Debug.Assert(itemDisp_ != null);
			itemDisp_.SetMode(TimelineItemDisplay.Mode.Normal);
        }

        private void DestroyItemDisplay()
        {
			if (itemDisp_ != null) {
				itemDisp_.PreDestroy();
				itemDisp_ = null;
			}
        }

        private void SetupItemDisplayDisp()
        {
			if (itemDisp_ != null) {
				itemDisp_.SetDisp(isDisp_ && IsItemDisplayUse());
				itemDisp_.SetOperate(isOperate_ && IsItemDisplayUse());
				// selectEquip_ is pushed every frame and stays null until a result icon has been
				// chosen.
				itemDisp_.SetEquipmentData(selectEquip_);
				itemDisp_.Update();
                QuestDataHelper.SetupCompletedQuestsForItemDetail(itemDisp_);
			}
        }

        private bool IsItemDisplayUse()
        {
			return isItemDisplayUse_;
        }

        private bool IsEyecatchViewing()
        {
			// True only in the three eyecatch states; IsBattleViewing returns the exact opposite.
			switch (state_) {
				case State.EyecatchEnter:
				case State.EyecatchMain:
				case State.EyecatchLeave: {
					return true;
				}
			}
			return false;
        }

        private bool IsBattleViewing()
        {
			switch (state_) {
				case State.EyecatchEnter:
				case State.EyecatchMain:
				case State.EyecatchLeave: {
					return false;
				}
			}
			return true;
        }

        private bool IsMenuViewing()
        {
			return state_ == State.Main;
        }

        private bool IsResultViewing()
        {
			return isResultViewing_;
        }

        private void CreateDialogWindow()
        {
			DestroyDialogWindow();
			// The window is owned by DialogWindowMng, so it must also be released through that
			// manager.
			dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow(0, string.Empty);
			solritor.Debug.Assert(dlgWin_ != null);
        }

        private void DestroyDialogWindow()
        {
			if (dlgWin_ != null) {
				DialogWindowMng.GetInstance().DestroyDialogWindow(dlgWin_);
				dlgWin_ = null;
			}
        }

        private void SetupDialogWindowDisp()
        {
			if (dlgWin_ != null) {
				dlgWin_.SetDisp(isDisp_);
				dlgWin_.SetOperate(isOperate_ && !isForbidOperate_);
			}
        }

        private bool IsDialogWindowOperating()
        {
			if (dlgWin_ != null) {
				return dlgWin_.IsOperating();
			}
			return false;
        }

        private ScrollBg GetScrollBg()
        {
			if (bg_ != null) {
				return bg_.GetScrollBg(); 
			}
			return null;
        }

        private Vector2 GetLimitSize()
        {
			Vector2 size = Vector2.zero;
			ScrollBg bg = GetScrollBg();
			if (bg != null) {
				// The visible area keeps the target aspect ratio and fits the background's long
				// side: resolution 1920x1080 with background 2048x1536 gives (2048, 1152).
				// Portrait resolutions fix the height instead. Without a background the result is
				// zero.
				Vector2 targetRes = GameConst.GetResolution();
				Vector2 bgSize = bg.GetBgSize();
				if (targetRes.x > targetRes.y) {
					size.x = bgSize.x;
					size.y = size.x * (targetRes.y / targetRes.x);
				}
				else {
					size.y = bgSize.y;
					size.x = size.y * (targetRes.x / targetRes.y);
				}
			}
			return size;
        }

		public bool IsBusy()
		{
			// Any state other than None counts as busy, including Start before its first update.
			return state_ != State.None;
		}

		public void Start()
		{
			ChangeState(State.Start);
		}

		/// <summary>
		/// Runs unload and end immediately rather than through the state machine, then returns to
		/// idle.
		/// </summary>
		public void End()
		{
			ProcUnload();
			ProcEnd();
			ChangeState(State.None);
		}

		public void EndForAutoBattle()
		{
			ProcUnloadForAutoBattle();
			ProcEndForAutoBattle();
			ChangeState(State.None);
		}

		public void ClearDungeon()
		{
			// Resets to a fixed default dungeon ID.
			SetDungeonID("dungeon_Nappar_SeasideGrotto");
		}

		public void SetDungeonID(string dungeonID)
		{
			dungeonID_ = dungeonID;
		}

		public void ClearTown()
		{
			// Resets to a fixed default town with no travel destination.
			SetTownID("town_Nappar");
		}

		public void SetTownID(string townID)
		{
			SetTravelTownID(townID, null);
		}

		public void SetTravelTownID(string srcTownID, string dstTownID)
		{
			srcTownID_ = srcTownID;
			dstTownID_ = dstTownID;
		}

		public string GetReturnTownID()
		{
			string townID = string.Empty;
			// The destination town is used only after a travel battle that was won and has a
			// destination; otherwise the source town is returned, or an empty string if neither is
			// set. Example: travel from src to dst and lose returns src.
			if (IsTravel() == true && GetBattleResult() == BattleResult.Win && string.IsNullOrEmpty(dstTownID_) == false) {
				townID = dstTownID_;
			}
			else {
				if (string.IsNullOrEmpty(srcTownID_) == false) {
					townID = srcTownID_;
				}
			}
			return townID;
		}

		public void ClearResult()
		{
			isResultViewing_ = false;
			isDeferNet_ = false;
			isContinue_ = false;
			isGiveUp_ = false;
			isExceedTurnLimit_ = false;
			isItemDisplayUse_ = false;
			selectEquip_ = null;
		}
		
		/// <summary>
		/// Resets all three step levels and their counters, so a new state starts every
		/// sub-sequence from step 0.
		/// </summary>
		private void ChangeState(State state)
		{
			state_ = state;
			step_ = 0;
			stepCount_ = 0;
			secStep_ = 0;
			secStepCount_ = 0;
			terStep_ = 0;
			terStepCount_ = 0;
		}
		
		/// <summary>
		/// Resets only the primary step; the secondary and tertiary steps keep running.
		/// </summary>
		private void ChangeStep(int step)
		{
			step_ = step;
			stepCount_ = 0;
		}

		private void ChangeSecondaryStep(int step)
		{
			secStep_ = step;
			secStepCount_ = 0;
		}

		private void ChangeTertiaryStep(int step)
		{
			terStep_ = step;
			terStepCount_ = 0;
		}

		private void ProcState()
		{
			// States with no case here, such as None, do nothing, but the counters below still
			// advance.
			switch (state_) {
				case State.Start: {
					ProcStart();
					break;
				}
				case State.Net: {
					ProcNet();
					break;
				}
				case State.Load: {
					ProcLoad();
					break;
				}
				case State.FinishCheck: {
					ProcFinishCheck();
					break;
				}
				case State.EyecatchEnter: {
					ProcEyecatchEnter();
					break;
				}
				case State.EyecatchMain: {
					ProcEyecatchMain();
					break;
				}
				case State.EyecatchLeave: {
					ProcEyecatchLeave();
					break;
				}
				case State.Enter: {
					ProcEnter();
					break;
				}
				case State.Main: {
					ProcMain();
					break;
				}
				case State.Abort: {
					ProcAbort();
					break;
				}
				case State.Leave: {
					ProcLeave();
					break;
				}
				case State.Result: {
					ProcResult();
					break;
				}
				case State.PartyLeaveCheck: {
					ProcPartyLeaveCheck();
					break;
				}
				case State.InventoryCheck: {
					ProcInventoryCheck();
					break;
				}
				case State.Unload: {
					ProcUnload();
					break;
				}
				case State.End: {
					ProcEnd();
					break;
				}
			}
			// Counters advance after the handler, so a state entered inside a handler is first run
			// with stepCount_ 1, while Start set through Start() is first run with 0.
			++stepCount_;
			++secStepCount_;
			++terStepCount_;
		}

		private void ProcStateForAutoBattle()
		{
			// Only the states listed here run in auto battle; any other state_ does nothing here.
			switch (state_) {
				case State.Start: {
					ProcStartForAutoBattle();
					break;
				}
				case State.Net: {
					ProcNet();
					break;
				}
				case State.Load: {
					ProcLoadForAutoBattle();
					break;
				}
				case State.Main: {
					ProcMainForAutoBattle();
					break;
				}
				case State.Unload: {
					ProcUnloadForAutoBattle();
					break;
				}
				case State.End: {
					ProcEndForAutoBattle();
					break;
				}
			}
			// Only the primary counter advances in this path.
			++stepCount_;
		}

		private void ProcStart()
		{
			parser_ = new TextTagParser();
			solritor.Debug.Assert(parser_ != null);
			objectWorld_ = WorldController.GetGameObject();
			CreateDialogWindow();
			InitLogic();
			ClearResult();
			// The fade ratio is set to -1 before loading begins.
			FadeMng.GetInstance().SetFadeRatio(-1.0f);
			ChangeState(State.Net);
		}

		private void ProcStartForAutoBattle()
		{
			parser_ = new TextTagParser();
			solritor.Debug.Assert(parser_ != null);
			// SetAutoBattle is called after InitLogic, and no world object or dialog window is
			// created, so later auto-battle steps must not rely on either.
			InitLogic();
			SetAutoBattle(true);
			SetLogSkip(true);
			ClearResult();
			ChangeState(State.Net);
		}
	}
}
