/*
 * Runs a battle's action phase as a step machine. Each call of ProcActionPhase runs only the case
 * for the current step, read through GetPhaseStep and moved on with ChangePhaseStep. Step 0 picks
 * random actions for confused allies and for enemies, and step 10 takes the next actor by agility
 * and copies its choice into actionInfo_. Step 30 resolves targets and branches by skill type into
 * the physical, magic, buff, debuff, collect, flee, escape and cut-off sequences, each ending at
 * STEP_POST. Case 130 loops multi-hit skills back to 30 and leads into knockout and reraise
 * handling; case 150 marks the actor done and returns to 10.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Pelrania
{
	public partial class BattleScene
	{
        /// <summary>
        /// Most cases either wait on phaseCount_ or on animation state and break, or call
        /// ChangePhaseStep so the next call runs another case. actionInfo_ acts as a shared cursor:
        /// many cases overwrite targetPartyIndex and targetCharaIndex while looping, because
        /// GetTargetActor, the Calc helpers and the log setups read those fields. A C# switch block
        /// is one scope, so locals carry step suffixes such as is_ally_40 to keep their names
        /// apart.
        /// </summary>
        void ProcActionPhase()
        {
            int step = GetPhaseStep();
            switch (step)
            {
            case 0: // 混乱時の味方と、敵の行動選択
                // Allies only get a random action here when they can act and are confused; an ally
                // that is not confused keeps the action it already selected.
                if (avatarInfoes_ != null)
                {
                    for (int i = 0; i < avatarNum_; i++)
                    {
                        if (!IsAllyDoableAction(i)) continue;
                        if (!CheckAllyStatus(i, StatusEffect.Confusion)) continue;

                        IBattleActor ally = avatarInfoes_[i].actor;
                        List<int> actionSelectableIndexes = new List<int>();
                        // The pool holds only actions the actor can execute now whose skill also
                        // passes IsUsableInConfusionSkillID.
                        foreach (int index in ally.GetActionStatus().ActionInfos.Keys)
                        {
                            if (!ally.GetActionStatus().IsActionExecutable(index)) continue;
                            if (!BattleUty.IsUsableInConfusionSkillID(ally.GetActionStatus().ActionInfos[index].SkillID)) continue;
                            actionSelectableIndexes.Add(index);
                        }
                        int count_selectable = actionSelectableIndexes.Count;
                        // When no action qualifies, the ally's earlier selection is left
                        // untouched.
                        if (count_selectable > 0)
                        {
                            // Confusion roll: the int overload of Random.Range excludes its upper
                            // bound, and the random action is taken only when the draw is below
                            // the rate as a truncated whole percent. For example, a rate of 0.4
                            // gives 40, so draws 0 to 39 take a random action; higher draws skip
                            // this ally and keep its prior selection. A rate of 0.405 also
                            // truncates to 40.
                            if (UnityEngine.Random.Range(0, STEP_FLEE) >= (int)(CalcInConfusionActionRate() * 100.0f)) continue;
                            // The replacement action is a uniform pick among the qualifying
                            // indexes.
                            int actionIndex = actionSelectableIndexes[UnityEngine.Random.Range(0, count_selectable)];
                            SetupAllyActionStatus(i, actionIndex, false);
                        }
                    }
                }

                // Every enemy that can act gets a random executable action each time this step
                // runs. Confusion only narrows the pool and adds the same roll that allies face.
                if (enemyInfoes_ != null)
                {
                    for (int i = 0; i < enemyNum_; i++)
                    {
                        if (!IsEnemyDoableAction(i)) continue;

                        IBattleActor enemy = enemyInfoes_[i].actor;
                        List<int> actionSelectableIndexes = new List<int>();
                        foreach (int index in enemy.GetActionStatus().ActionInfos.Keys)
                        {
                            if (!enemy.GetActionStatus().IsActionExecutable(index)) continue;
                            // The confusion filter is checked per action, so an enemy that is not
                            // confused keeps every executable action in its pool.
                            if (CheckEnemyStatus(i, StatusEffect.Confusion))
                            {
                                if (!BattleUty.IsUsableInConfusionSkillID(enemy.GetActionStatus().ActionInfos[index].SkillID)) continue;
                            }
                            actionSelectableIndexes.Add(index);
                        }
                        int count_selectable = actionSelectableIndexes.Count;
                        if (count_selectable > 0)
                        {
                            // A confused enemy that fails the roll skips SetupEnemyActionStatus
                            // for this pass.
                            if (CheckEnemyStatus(i, StatusEffect.Confusion))
                            {
                                if (UnityEngine.Random.Range(0, STEP_FLEE) >= (int)(CalcInConfusionActionRate() * 100.0f)) continue;
                            }
                            int actionIndex = actionSelectableIndexes[UnityEngine.Random.Range(0, count_selectable)];
                            SetupEnemyActionStatus(i, actionIndex);
                        }
                    }
                }
                // Step 10 is reached from here once, then again from case 150 after each actor
                // finishes.
                ChangePhaseStep(10);
                break;

            case 10: // 行動順を計算
                int partyIndex;
                int charaIndex;
                bool is_activeExistent = false;
                // GetActionCharacterIndexByAgility reports the next actor as a party index (0 for
                // allies, anything else for enemies) and a character index. A false return means
                // nobody is left to act this phase.
                if (GetActionCharacterIndexByAgility(out partyIndex, out charaIndex))
                {
                    IBattleActor actor;
                    if (partyIndex == 0) actor = avatarInfoes_[charaIndex].actor;
                    else actor = enemyInfoes_[charaIndex].actor;
                    actionInfo_.partyIndex = partyIndex;
                    actionInfo_.charaIndex = charaIndex;
                    // The selected skill index, its skill ID and the chosen target are copied into
                    // actionInfo_, so later steps read them from there instead of from the actor.
                    actionInfo_.skillIndex = actor.GetActionStatus().ActionSelectIndex;
                    actionInfo_.skillID = actor.GetActionStatus().ActionInfos[actionInfo_.skillIndex].SkillID;
                    actionInfo_.targetPartyIndex = actor.GetActionStatus().ActionTargetPartyIndex;
                    actionInfo_.targetCharaIndex = actor.GetActionStatus().ActionTargetCharacterIndex;
                    // The candidate, damaged and collected lists are reset for each action. Steps
                    // 41 and 52 fill targetCharaDamaged, and the collect steps fill
                    // targetCharaCollected and read both.
                    actionInfo_.targetCharaCandidates.Clear();
                    actionInfo_.targetCharaCandidates.AddRange(actor.GetActionStatus().ActionTargetCharacterCandidates);
                    actionInfo_.targetCharaDamaged.Clear();
                    actionInfo_.targetCharaCollected.Clear();
                    // actionCount counts finished passes of a multi-hit skill. It must start at 0
                    // so step 30 records the skill use only once and case 130 can compare it
                    // against the hit count.
                    actionInfo_.actionCount = 0;
                    is_activeExistent = true;
                }

                // 味方の生存者がいなければ終了する
                if (GetAllyAliveNum() == 0) is_activeExistent = false;

                if (is_activeExistent)
                {
                    bool is_ally = (actionInfo_.partyIndex == 0);
                    SetupUseSkillLog(is_ally);

                    // Auto battle skips the forward slide and its pause and goes straight to
                    // target resolution.
                    if (IsAutoBattle())
                    {
                        ChangePhaseStep(30);
                    }
                    else
                    {
                        ChangePhaseStep(20);
                    }
                }
                else
                {
                    // 未行使ときは行動選択リセット
                    if (avatarInfoes_ != null)
                    {
                        // Only actors that selected an action but have not acted are reset. Actors
                        // with ActionDone keep their state, and allies also have their shown skill
                        // info cleared.
                        for (int i = 0; i < avatarNum_; i++)
                        {
                            IBattleActor ally = avatarInfoes_[i].actor;
                            if (ally.GetActionStatus().IsActionSelect() && !ally.GetActionStatus().ActionDone)
                            {
                                ally.GetActionStatus().ResetActionSelect();
                                ally.GetStatusDisplay().ResetSkillInfo(0);
                            }
                        }
                    }
                    if (enemyInfoes_ != null)
                    {
                        for (int i = 0; i < enemyNum_; i++)
                        {
                            IBattleActor enemy = enemyInfoes_[i].actor;
                            if (enemy.GetActionStatus().IsActionSelect() && !enemy.GetActionStatus().ActionDone)
                            {
                                enemy.GetActionStatus().ResetActionSelect();
                            }
                        }
                    }

                    // The phase ends through whichever case handles STEP_END.
                    ChangePhaseStep(STEP_END);
                }
                break;

            case 20: // 行動者を前方に移動
                // Forward slide: the ratio eases from 0 to 1 along a quarter sine over 10 counts.
                // At phaseCount_ 5 it is sin(π/4), about 0.71, and from 10 on it is held at 1.
                bool is_ally_20 = (actionInfo_.partyIndex == 0);
                float ratio;
                if (phaseCount_ >= 10.0f) ratio = 1.0f;
                else ratio = Mathf.Sin(Mathf.PI / 2.0f * phaseCount_ / 10.0f);
                if (is_ally_20) avatarInfoes_[actionInfo_.charaIndex].forwardRatio = ratio;
                else enemyInfoes_[actionInfo_.charaIndex].forwardRatio = ratio;

                // The step holds until the counter reaches 10, so the last call writes the full
                // ratio before moving on.
                if (phaseCount_ < 10.0f) break;
                ChangePhaseStep(21);
                break;

            case 21: // 前方に移動・間
                // A pause of 6 counts at the forward position before the skill resolves.
                if (phaseCount_ < 6.0f) break;
                ChangePhaseStep(30);
                break;

            case 30: // 行動者のステップを確定
            {
                // stepNext selects the skill's sequence. -1 means no sequence was set, and the
                // check at the end sends that case to STEP_POST.
                int stepNext = -1;
                string skillID = actionInfo_.skillID;
                SkillData skillData = DataLoader.GetData<SkillData>(skillID);
                // Attack and Collect both use the physical sequence for the hit roll; step 45
                // later sends Collect skills on to STEP_COLLECT.
                switch (skillData.Type)
                {
                    // 対象が敵
                    case SkillType.Attack:
                    {
                        stepNext = STEP_PHYSICAL;
                        break;
                    }
                    case SkillType.Magic:
                    case SkillType.Heal:
                    case SkillType.Status:
                    {
                        stepNext = STEP_MAGIC;
                        break;
                    }
                    case SkillType.Defend:
                    case SkillType.Buff:
                    {
                        // Defend and Buff go straight to case 60, which applies its effects to
                        // every candidate without a roll.
                        stepNext = 60;
                        break;
                    }
                    case SkillType.Debuff:
                    {
                        stepNext = STEP_ENFEEBLE;
                        break;
                    }
                    case SkillType.Collect:
                    {
                        stepNext = STEP_PHYSICAL;
                        break;
                    }

                    // Special and any unlisted type are told apart by skill ID, checked in order:
                    // assassinate, escape, flee, cut-off. IDs matching none of these go to
                    // STEP_MISC.
                    case SkillType.Special:
                    default:
                    {
                        if (BattleUty.IsAssassinateSkillID(skillID))
                        {
                            stepNext = STEP_PHYSICAL;
                        }
                        else if (BattleUty.IsEscapeSkillID(skillID))
                        {
                            stepNext = STEP_ESCAPE;
                        }
                        else if (BattleUty.IsFleeSkillID(skillID))
                        {
                            stepNext = STEP_FLEE;
                        }
                        else if (BattleUty.IsCutOffSkillID(skillID))
                        {
                            stepNext = STEP_CUTOFF;
                        }
                        else
                        {
                            stepNext = STEP_MISC;
                        }
                        break;
                    }
                }

                bool is_ally = (actionInfo_.partyIndex == 0);

				// Targets are resolved when the stored target is still legal or the skill covers a
				// whole side. Otherwise the action is logged as invalid and jumps to STEP_POST
				// without running its sequence.
				if ( IsTargetInfoLegal() || skillData.Target.IsForAll() ) {
					SkillTarget skillTarget = skillData.Target;
					// Confusion may swap the targeting mode through GetConfusionTarget, so the
					// switch below follows skillTarget rather than skillData.Target.
					bool is_inConfusion = CheckStatus( is_ally, actionInfo_.charaIndex, StatusEffect.Confusion );
					if ( is_inConfusion ) {
						skillTarget = GetConfusionTarget( skillTarget, skillID );
					}
					// Single-target modes keep the stored target when it still meets their
					// conditions and only pick a replacement otherwise; whole-side modes always
					// rebuild the list. targetPartyIndex is relative to the user: a skill aimed at
					// the other side gets 1 when an ally uses it and 0 when an enemy does.
					switch ( skillTarget ) {
					case SkillTarget.OneEnemy: {
						// Mug skills filter with g_mugTargetConds. An ally user picks by priority,
						// an enemy user picks at random.
						if ( BattleUty.IsMugSkillID( skillID ) ) {
							if ( !IsCurrentTargetValid( g_mugTargetConds ) ) {
								int targetIndex = ( is_ally ? GetEnemyTargetIndexByPriority( g_mugTargetConds ) : GetAllyTargetIndexByRandom( g_mugTargetConds ) );
								actionInfo_.targetPartyIndex = ( is_ally ? 1 : 0 );
								actionInfo_.targetCharaIndex = targetIndex;
								actionInfo_.targetCharaCandidates.Clear();
								// A negative index means nothing qualified. The list stays empty,
								// and the check after this switch turns the action into an invalid
								// skill.
								if ( targetIndex >= 0 ) actionInfo_.targetCharaCandidates.Add( targetIndex );
							}
						} else {
							if ( !IsCurrentTargetValid( g_aliveConds ) ) {
								int targetIndex;
								if ( is_ally ) {
									// An ally casting a Status skill picks the enemy returned for
									// the skill's element; other single-enemy skills use priority
									// order. Enemy users always pick at random.
									if ( skillData.Type == SkillType.Status ) {
										targetIndex = GetEnemyTargetIndexByWeakInAttackType( skillData.Element, g_aliveConds );
									} else {
										targetIndex = GetEnemyTargetIndexByPriority( g_aliveConds );
									}
								} else {
									targetIndex = GetAllyTargetIndexByRandom( g_aliveConds );
								}
								actionInfo_.targetPartyIndex = ( is_ally ? 1 : 0 );
								actionInfo_.targetCharaIndex = targetIndex;
								actionInfo_.targetCharaCandidates.Clear();
								if ( targetIndex >= 0 ) actionInfo_.targetCharaCandidates.Add( targetIndex );
							}
						}
						break;
					}
					// FledEnemy always checks and picks from the enemy side with
					// g_cutOffTargetConds, whoever the user is; only targetPartyIndex follows the
					// user.
					case SkillTarget.FledEnemy: {
						if ( !IsEnemyBeableTarget( actionInfo_.targetCharaIndex, g_cutOffTargetConds ) ) {
							int targetIndex = GetEnemyTargetIndexByRandom( g_cutOffTargetConds );
							actionInfo_.targetPartyIndex = ( is_ally ? 1 : 0 );
							actionInfo_.targetCharaIndex = targetIndex;
							actionInfo_.targetCharaCandidates.Clear();
							if ( targetIndex >= 0 ) actionInfo_.targetCharaCandidates.Add( targetIndex );
						}
						break;
					}
					// Knocked-out targets on the other side are filtered with g_knockoutConds.
					case SkillTarget.OneDeadEnemy: {
						if ( !IsCurrentTargetValid( g_knockoutConds ) ) {
							int targetIndex = ( is_ally ? GetEnemyTargetIndexByPriority( g_knockoutConds ) : GetAllyTargetIndexByRandom( g_knockoutConds ) );
							actionInfo_.targetPartyIndex = ( is_ally ? 1 : 0 );
							actionInfo_.targetCharaIndex = targetIndex;
							actionInfo_.targetCharaCandidates.Clear();
							if ( targetIndex >= 0 ) actionInfo_.targetCharaCandidates.Add( targetIndex );
						}
						break;
					}
					case SkillTarget.OneAlly: {
						// Revive skills pick a knocked-out member of the user's own side at
						// random.
						if ( BattleUty.IsReviveSkillID( skillID ) ) {
							if ( !IsCurrentTargetValid( g_knockoutConds ) ) {
								int targetIndex = ( is_ally ? GetAllyTargetIndexByRandom( g_knockoutConds ) : GetEnemyTargetIndexByRandom( g_knockoutConds ) );
								actionInfo_.targetPartyIndex = ( is_ally ? 0 : 1 );
								actionInfo_.targetCharaIndex = targetIndex;
								actionInfo_.targetCharaCandidates.Clear();
								if ( targetIndex >= 0 ) actionInfo_.targetCharaCandidates.Add( targetIndex );
							}
						} else {
							if ( !IsCurrentTargetValid( g_aliveConds ) ) {
								int targetIndex;
								// Heal skills take the member returned by the Weakened helpers;
								// other single-ally skills pick a living member at random.
								if ( skillData.Type == SkillType.Heal ) {
									targetIndex = ( is_ally ? GetAllyTargetIndexByWeakened( g_aliveConds ) : GetEnemyTargetIndexByWeakened( g_aliveConds ) );
								} else {
									targetIndex = ( is_ally ? GetAllyTargetIndexByRandom( g_aliveConds ) : GetEnemyTargetIndexByRandom( g_aliveConds ) );
								}
								actionInfo_.targetPartyIndex = ( is_ally ? 0 : 1 );
								actionInfo_.targetCharaIndex = targetIndex;
								actionInfo_.targetCharaCandidates.Clear();
								if ( targetIndex >= 0 ) actionInfo_.targetCharaCandidates.Add( targetIndex );
							}
						}
						break;
					}
					// When the stored target fails g_aliveConds, the index becomes -1 and the list
					// is emptied, which leads to the invalid-skill path below. When it passes, the
					// stored target and list stay as they are.
					case SkillTarget.Self: {
						if ( !IsCurrentTargetValid( g_aliveConds ) ) {
							actionInfo_.targetPartyIndex = ( is_ally ? 0 : 1 );
							actionInfo_.targetCharaIndex = -1;
							actionInfo_.targetCharaCandidates.Clear();
						}
						break;
					}
					case SkillTarget.AllEnemies: {
						actionInfo_.targetPartyIndex = ( is_ally ? 1 : 0 );
						actionInfo_.targetCharaCandidates.Clear();
						// Every living member of the other side becomes a candidate.
						actionInfo_.targetCharaCandidates.AddRange( is_ally ? GetEnemyTargetCandidates( g_aliveConds ) : GetAllyTargetCandidates( g_aliveConds ) );
						break;
					}
					case SkillTarget.LightEnemies: {
						actionInfo_.targetPartyIndex = ( is_ally ? 1 : 0 );
						actionInfo_.targetCharaCandidates.Clear();
						// Only living members of the other side whose essence is in
						// g_lightEssences are taken; the dark case below uses g_darkEssences the
						// same way.
						actionInfo_.targetCharaCandidates.AddRange( is_ally ? GetEnemyTargetCandidates( g_aliveConds, g_lightEssences ) : GetAllyTargetCandidates( g_aliveConds, g_lightEssences ) );
						break;
					}
					case SkillTarget.DarkEnemies: {
						actionInfo_.targetPartyIndex = ( is_ally ? 1 : 0 );
						actionInfo_.targetCharaCandidates.Clear();
						actionInfo_.targetCharaCandidates.AddRange( is_ally ? GetEnemyTargetCandidates( g_aliveConds, g_darkEssences ) : GetAllyTargetCandidates( g_aliveConds, g_darkEssences ) );
						break;
					}
					case SkillTarget.AllDeadEnemies: {
						actionInfo_.targetPartyIndex = ( is_ally ? 1 : 0 );
						actionInfo_.targetCharaCandidates.Clear();
						actionInfo_.targetCharaCandidates.AddRange( is_ally ? GetEnemyTargetCandidates( g_knockoutConds ) : GetAllyTargetCandidates( g_knockoutConds ) );
						break;
					}
					case SkillTarget.AllAllies: {
						// targetEssences stays null unless the skill ID marks a light or dark
						// target, and that null is handed to the candidate helpers unchanged.
						List<Essence> targetEssences = null;
						actionInfo_.targetPartyIndex = ( is_ally ? 0 : 1 );
						actionInfo_.targetCharaCandidates.Clear();
						if ( BattleUty.IsTargetLightSkillID( skillID ) ) targetEssences = g_lightEssences;
						else if ( BattleUty.IsTargetDarkSkillID( skillID ) ) targetEssences = g_darkEssences;
						actionInfo_.targetCharaCandidates.AddRange( is_ally ? GetAllyTargetCandidates( g_aliveConds, targetEssences ) : GetEnemyTargetCandidates( g_aliveConds, targetEssences ) );
						break;
					}
					}
					// With at least one candidate the action goes ahead. An empty list makes the
					// skill invalid even when the mode switch ran normally.
					if ( actionInfo_.targetCharaCandidates.Count > 0 ) {
						// A multi-hit skill re-enters this step for each hit; recording only when
						// actionCount is 0 logs its use once.
						if ( actionInfo_.actionCount == 0 ) {
							List<IBattleActor> targetActors = new List<IBattleActor>();
							foreach ( int targetCharaIndex in actionInfo_.targetCharaCandidates ) {
								// Actors are looked up with the targetPartyIndex set above, so the
								// recorded targets reflect confusion and any re-pick.
								targetActors.Add( GetActorByIndex( actionInfo_.targetPartyIndex, targetCharaIndex ) );
							}
							DungeonMng.GetInstance().Recorder.UseSkill( is_ally, skillID, GetActor(), targetActors );
							DungeonMng.GetInstance().LocalRecorder.UseSkill( is_ally, skillID, GetActor(), targetActors );
						}
					} else {
						// Invalid uses go to LocalRecorder only, as a use with an empty target
						// list followed by InvalidSkill; Recorder gets no entry.
						SetupInvalidSkillLog( is_ally );
						DungeonMng.GetInstance().LocalRecorder.UseSkill( is_ally, skillID, GetActor(), new List<IBattleActor>() );
						DungeonMng.GetInstance().LocalRecorder.InvalidSkill( is_ally, GetActor(), skillID );
						stepNext = STEP_POST;
					}
				} else {
					// Same invalid-skill handling as the empty-candidate branch above.
					SetupInvalidSkillLog( is_ally );
						DungeonMng.GetInstance().LocalRecorder.UseSkill( is_ally, skillID, GetActor(), new List<IBattleActor>() );
						DungeonMng.GetInstance().LocalRecorder.InvalidSkill( is_ally, GetActor(), skillID );
					stepNext = STEP_POST;
				}

                if (stepNext >= 0)
                {
                    ChangePhaseStep(stepNext);
                }
                else
                {
                    ChangePhaseStep(STEP_POST);
                }
                break;
            }
            case 40: // 物理攻撃
                // Physical windup. Allies play the attack animation with a sound chosen by weapon
                // type (knife, other slashing weapon, or punch); enemies only play the punch
                // sound. Damage is resolved in case 41.
                bool is_ally_40 = (actionInfo_.partyIndex == 0);
                if (is_ally_40)
                {
                    StartAllyAnim(actionInfo_.charaIndex, AvatarModel.AnimType.Attack);
                    EquipmentItemType itemType = GetAllyAttackEquipmentItemType();
                    if (itemType.IsSlashWeapon())
                    {
                        if (itemType == EquipmentItemType.Knife) PlaySound("knife01");
                        else PlaySound("ken01");
                    }
                    else
                    {
                        PlaySound("punch01");
                    }
                }
                else
                {
                    PlaySound("punch01");
                }

                ChangePhaseStep(41);
                break;

            case 41:
                // Waits 10 counts for the swing to land, or resolves at once in auto battle.
                if (IsAutoBattle() || phaseCount_ >= 10.0f)
                {
                    bool is_ally_41 = (actionInfo_.partyIndex == 0);
                    bool is_targetAlly = (actionInfo_.targetPartyIndex == 0);
                    bool is_targetAttacked = false;
                    bool is_validAttack = false;
                    SkillData skillData = DataLoader.GetData<SkillData>( actionInfo_.skillID );
                    bool is_isCollectSkill = skillData.Type == SkillType.Collect;
                    // A Collect skill aimed at one or all enemies counts as violent. It rolls
                    // normal accuracy here, and case 80 treats it as a steal using StealType and
                    // the mug rate instead of drop data.
                    bool is_violentCollectSkill = is_isCollectSkill && ( skillData.Target == SkillTarget.OneEnemy || skillData.Target == SkillTarget.AllEnemies );
                    bool is_assassinateSkill = BattleUty.IsAssassinateSkillID( actionInfo_.skillID );

                    // Cover may redirect targets for every skill except Collect ones, and it runs
                    // before the candidate count is taken.
                    if ( !is_isCollectSkill ) {
                        TryChangeTargetByCover();
                    }
                    int count_target = actionInfo_.targetCharaCandidates.Count;
                    for (int i = 0; i < count_target; i++)
                    {
                        // targetCharaIndex is rewritten for each candidate because GetTargetActor,
                        // the Calc helpers and the log setups all read it.
                        actionInfo_.targetCharaIndex = actionInfo_.targetCharaCandidates[i];
                        // Alive state is taken before damage is applied, so the animation, logs
                        // and drain below follow the target's state before this hit.
                        bool is_targetAlive = IsAlive(is_targetAlly, actionInfo_.targetCharaIndex);

                        // 命中判定し、外れればダメージ値判定を行わない
                        float accuracy;
                        if ( is_isCollectSkill ) {
                            if ( is_violentCollectSkill ) {
                                accuracy = CalcAttackAccuracy();
                            } else {
                                accuracy = CalcCollectAttackAccuracy();
                            }
                        } else if ( is_assassinateSkill ) {
                            accuracy = CalcAssassinateAttackAccuracy();
                        } else {
                            accuracy = CalcAttackAccuracy();
                        }
                        // Hit roll in the same form as the confusion roll: an accuracy of 0.85
                        // gives 85, and draws below it hit. A miss skips damage, status, drain and
                        // recoil for that target.
                        if ( UnityEngine.Random.Range( 0, STEP_FLEE ) < ( int )( accuracy * 100.0f ) ) {
                            // 攻撃対象として判定する
                            actionInfo_.targetCharaDamaged.Add( actionInfo_.targetCharaIndex );

                            // ダメージ判定
                            int damageBase;
                            if ( is_assassinateSkill ) {
                                // Assassination deals current HP minus 1, with 0 as the lowest
                                // value. For example, HP 37 takes 36 and is left at 1, and HP of 0
                                // or below takes 0.
                                damageBase = GetTargetActor().GetBattlePower().Hp - 1;
                                if ( damageBase < 0 ) damageBase = 0;
                            } else {
                                damageBase = CalcAttackDamage();
                            }
                            // Damage is passed as a negative amount; the last argument is true
                            // when the target was already down before the hit.
                            ApplyDamageOrHeal( GetTargetActor(), -damageBase, false, !is_targetAlive );

                            // アニメーション開始
                            if (is_targetAlly)
                            {
                                if (is_targetAlive) StartAllyAnim(actionInfo_.targetCharaIndex, AvatarModel.AnimType.Damage);
                            }
                            else
                            {
                                // A downed enemy plays DownDamage, while a downed ally gets no
                                // animation.
                                if (is_targetAlive) StartEnemyAnim(actionInfo_.targetCharaIndex, EnemyModel.AnimType.Damage);
                                else StartEnemyAnim(actionInfo_.targetCharaIndex, EnemyModel.AnimType.DownDamage);
                            }
                            
                            // エフェクト生成
                            if (is_ally_41)
                            {
                                EquipmentItemType itemType = GetAllyAttackEquipmentItemType();

                                if (itemType.IsSlashWeapon()) EffectManager.Play(EffectID.effect_SlashAttack, GetTargetEffectPos(), Vector3.zero, GetEffectScale());
                                else EffectManager.Play(EffectID.effect_CrushAttack, GetTargetEffectPos(), Vector3.zero, GetEffectScale());
				            }
                            else
                            {
                                EffectManager.Play(EffectID.effect_CrushAttack, GetTargetEffectPos(), Vector3.zero, GetEffectScale());
                            }

                            // ログ表示
                            if ( is_targetAlive ) {
                                // Damage logs, recorder entries and drain only run for targets
                                // that were alive before the hit.
                                SetupDamageLog( is_targetAlly, actionInfo_.targetCharaIndex, damageBase );
                                DungeonMng.GetInstance().Recorder.Damage( is_targetAlly, GetTargetActor(), damageBase );
                                DungeonMng.GetInstance().LocalRecorder.Damage( is_targetAlly, GetTargetActor(), damageBase );
                                if ( BattleUty.IsDrainSkillID( actionInfo_.skillID ) ) {
                                    IBattleActor user = GetActor();
                                    ApplyDamageOrHeal( user, damageBase, true );
                                    SetupAbsorbLog( is_ally_41, actionInfo_.charaIndex, damageBase );
                                    DungeonMng.GetInstance().Recorder.Heal( is_ally_41, user, damageBase );
                                    DungeonMng.GetInstance().LocalRecorder.Heal( is_ally_41, user, damageBase );
                                } else if ( BattleUty.IsDrainShareSkillID( actionInfo_.skillID ) ) {
                                    List<int> aliveCharacterIndexes = new List<int>();
                                    // j holds the user's party size and k walks it, skipping the
                                    // user and any member that is not alive.
                                    for ( int j = ( is_ally_41 ? avatarNum_ : enemyNum_ ), k = 0; k < j; k++ ) {
                                        if ( k == actionInfo_.charaIndex ) continue;
                                        if ( !IsAlive( is_ally_41, k ) ) continue;
                                        aliveCharacterIndexes.Add( k );
                                    }
                                    int aliveCount = aliveCharacterIndexes.Count;
                                    if ( aliveCount > 0 ) {
                                        // Integer division splits the damage across the living
                                        // companions and drops the remainder. For example, 25
                                        // damage over 3 companions heals 8 each, and 2 damage over
                                        // 3 heals 0 each. With no living companion, nothing is
                                        // healed.
                                        int healPerActor = damageBase / aliveCount;
                                        for ( int j = 0; j < aliveCount; j++ ) {
                                            IBattleActor target = GetActorByIndex( ( is_ally_41 ? 0 : 1 ), aliveCharacterIndexes[j] );
                                            ApplyDamageOrHeal( target, healPerActor, true );
                                            SetupAbsorbLog( is_ally_41, aliveCharacterIndexes[j], healPerActor );
                                            DungeonMng.GetInstance().Recorder.Heal( is_ally_41, target, healPerActor );
                                            DungeonMng.GetInstance().LocalRecorder.Heal( is_ally_41, target, healPerActor );
                                        }
                                    }
                                }
                            }

                            // Status effects and charge turns apply to every hit target, downed or
                            // not.
                            ApplyStatusEffect(true);
                            ApplyChargeTurns();
                            is_targetAttacked = true;
                            // is_validAttack is set only by a hit on a target that was alive, and
                            // it decides which follow-up sequence runs below.
                            if (is_targetAlive) is_validAttack = true;

                            // 割合反動（与ダメの25%、最低1）
                            if ( BattleUty.IsDoubleEdgedSkillID( actionInfo_.skillID ) ) {
                                // Worked values: 10 damage gives 2 recoil, and 3 damage truncates
                                // to 0 and is raised to 1. An assassination that dealt 0 still
                                // costs 1. Recoil also applies when the target was already down.
                                int doubleEdgedDamage = ( int )( damageBase * 0.25f );
                                if ( doubleEdgedDamage < 1 ) doubleEdgedDamage = 1;
                                ApplyDamageOrHeal( GetActor(), -doubleEdgedDamage );
                                SetupDamageLog( is_ally_41, actionInfo_.charaIndex, doubleEdgedDamage );
                                DungeonMng.GetInstance().Recorder.Damage( is_ally_41, GetActor(), doubleEdgedDamage );
                                DungeonMng.GetInstance().LocalRecorder.Damage( is_ally_41, GetActor(), doubleEdgedDamage );
                            }
                        }
                        else
                        {
                            // 画面表示とログ記録
                            if ( is_targetAlive ) {
                                // A miss against a target that was already down logs nothing.
                                SetupMissLog(is_targetAlly);
                                DungeonMng.GetInstance().Recorder.Miss( is_targetAlly, GetTargetActor() );
                                DungeonMng.GetInstance().LocalRecorder.Miss( is_targetAlly, GetTargetActor() );
                            }
                        }
                    }

                    // ダメージを受けたやつがいればダメージを喰らったモーション・後ろに動く処理へ、そうでない場合後ろに動く処理へ
                    if ( is_targetAttacked ) {
                        // A hit on a living target plays a hurt sound by target side, then 42
                        // waits for the attacker. Hits only on downed targets play hit02 and go to
                        // 44, as does a complete miss, without sound.
                        if (is_validAttack)
                        {
                            if (is_targetAlly) PlaySound("DMG01");
                            else PlaySound("hit01");
                            ChangePhaseStep(42);
                        }
                        else
                        {
                            PlaySound("hit02");
                            ChangePhaseStep(44);
                        }
                    } else {
                        ChangePhaseStep(44);
                    }
                }
                break;

            case 42:
                bool is_ally_42 = (actionInfo_.partyIndex == 0);
                if (is_ally_42)
                {
                    // Enemies have no attack animation to wait for and pass straight through.
                    if (IsAllyAnimEnd(actionInfo_.charaIndex))
                    {
                        StartAllyAnim(actionInfo_.charaIndex, AvatarModel.AnimType.BattleWait);
                        // Step 43 then waits for every target to return to a looping animation.
                        ChangePhaseStep(43);
                    }
                }
                else
                {
                    ChangePhaseStep(43);
                }
                break;

            case 43:
                bool is_targetAlly_43 = (actionInfo_.targetPartyIndex == 0);
                if (IsAutoBattle())
                {
                    ChangePhaseStep(45);
                }
                else
                {
                    // Every candidate, hit or missed, must reach a looping animation. A target
                    // whose damage animation has ended is put back into its wait loop. The step
                    // holds until the looping count reaches the candidate count, so an empty list
                    // passes at once.
                    int countTarget = actionInfo_.targetCharaCandidates.Count;
                    int countFinished = 0;
                    for (int i = 0; i < countTarget; i++)
                    {
                        actionInfo_.targetCharaIndex = actionInfo_.targetCharaCandidates[i];
                        if (is_targetAlly_43)
                        {
                            if ( !IsAllyAnimLoop( actionInfo_.targetCharaIndex ) && IsAllyAnimEnd( actionInfo_.targetCharaIndex ) ) {
                                StartAllyAnim(actionInfo_.targetCharaIndex, AvatarModel.AnimType.BattleWait);
                            }
                            if ( IsAllyAnimLoop( actionInfo_.targetCharaIndex ) ) countFinished++;
                        }
                        else
                        {
                            if ( !IsEnemyAnimLoop( actionInfo_.targetCharaIndex ) && IsEnemyAnimEnd( actionInfo_.targetCharaIndex ) ) {
                                StartEnemyAnim(actionInfo_.targetCharaIndex, EnemyModel.AnimType.Wait);
                            }
                            if ( IsEnemyAnimLoop( actionInfo_.targetCharaIndex ) ) countFinished++;
                        }
                    }
                    if ( countFinished >= countTarget ) {
                        ChangePhaseStep(45);
                    }
                }
                break;

            case 44:
                // Same as 42 but goes straight to 45, skipping the wait on targets, since no
                // living target took damage.
                bool is_ally_44 = (actionInfo_.partyIndex == 0);
                if (is_ally_44)
                {
                    if (IsAllyAnimEnd(actionInfo_.charaIndex))
                    {
                        StartAllyAnim(actionInfo_.charaIndex, AvatarModel.AnimType.BattleWait);
                        ChangePhaseStep(45);
                    }
                }
                else
                {
                    ChangePhaseStep(45);
                }
                break;

            case 45: // 奪取行動か
                // Collect skills go on to STEP_COLLECT to try for an item; every other physical
                // skill is finished here.
                bool isCollectSkill = ( DataLoader.GetData<SkillData>(actionInfo_.skillID).Type == SkillType.Collect );
                if (isCollectSkill)
                {
                    ChangePhaseStep(STEP_COLLECT);
                }
                else
                {
                    ChangePhaseStep(STEP_POST);
                }
                break;

            case 50:  // 魔法攻撃
                // Chant sequence: 50 starts the begin animation, 51 waits for it and loops the
                // main chant, 52 resolves the effect, 53 waits for hit targets, and 54 and 55 play
                // the end animation. Enemy casters skip the animation waits.
                bool is_ally_50 = (actionInfo_.partyIndex == 0);
                if (is_ally_50)
                {
                    StartAllyAnim(actionInfo_.charaIndex, AvatarModel.AnimType.ChantBegin);
                    PlaySound("SD_MAGIC01");
                    ChangePhaseStep(51);
                }
                else
                {
                    ChangePhaseStep(51);
                }
                break;

            case 51:
                bool is_ally_51 = (actionInfo_.partyIndex == 0);
                if (is_ally_51)
                {
                    if (IsAllyAnimEnd(actionInfo_.charaIndex))
                    {
                        StartAllyAnim(actionInfo_.charaIndex, AvatarModel.AnimType.ChantMain);
                        ChangePhaseStep(52);
                    }
                }
                else
                {
                    ChangePhaseStep(52);
                }
                break;

            case 52:
                bool is_ally_52 = (actionInfo_.partyIndex == 0);
                bool is_targetAlly_52 = (actionInfo_.targetPartyIndex == 0);

                // Effects resolve after 20 counts, or at once in auto battle.
                if (IsAutoBattle() || phaseCount_ >= 20.0f)
                {
                    bool is_targetAttacked = false;

                    SkillData skillData = DataLoader.GetData<SkillData>(actionInfo_.skillID);
                    switch (skillData.Type)
                    {
                        // Magic damage has no hit roll. After cover is applied, every candidate
                        // takes CalcMagicDamage, and the landing effect plays once per cast if
                        // there was any candidate.
                        case SkillType.Magic:
                        {
                            TryChangeTargetByCover();
                            int countTarget = actionInfo_.targetCharaCandidates.Count;
                            for (int i = 0; i < countTarget; i++)
                            {
                                actionInfo_.targetCharaIndex = actionInfo_.targetCharaCandidates[i];
				                actionInfo_.targetCharaDamaged.Add(actionInfo_.targetCharaIndex);

                                // ダメージ判定
                                int damageBase = CalcMagicDamage();
                                // Unlike step 41 there is no alive check, so downed targets also
                                // take damage and get logs and Damage animations.
                                ApplyDamageOrHeal( GetTargetActor(), -damageBase );

                                // ログ表示
                                SetupDamageLog( is_targetAlly_52, actionInfo_.targetCharaIndex, damageBase );

                                // 攻撃対象アニメーション開始
                                if ( is_targetAlly_52 ) {
                                    StartAllyAnim(actionInfo_.targetCharaIndex, AvatarModel.AnimType.Damage );
                                } else {
                                    StartEnemyAnim(actionInfo_.targetCharaIndex, EnemyModel.AnimType.Damage );
                                }

                                // ログ記録
                                DungeonMng.GetInstance().Recorder.Damage( is_targetAlly_52, GetTargetActor(), damageBase );
                                DungeonMng.GetInstance().LocalRecorder.Damage( is_targetAlly_52, GetTargetActor(), damageBase );
                                // Drain works as in the physical step: the full damage goes to the
                                // user, or for drain-share it is split by integer division over
                                // the user's living companions.
                                if ( BattleUty.IsDrainSkillID( actionInfo_.skillID ) ) {
                                    IBattleActor user = GetActor();
                                    ApplyDamageOrHeal( user, damageBase, true );
                                    SetupAbsorbLog( is_ally_52, actionInfo_.charaIndex, damageBase );
                                    DungeonMng.GetInstance().Recorder.Heal( is_ally_52, user, damageBase );
                                    DungeonMng.GetInstance().LocalRecorder.Heal( is_ally_52, user, damageBase );
				                } else if ( BattleUty.IsDrainShareSkillID( actionInfo_.skillID ) ) {
					                List<int> aliveCharacterIndexes = new List<int>();
					                for ( int j = ( is_ally_52 ? avatarNum_ : enemyNum_ ), k = 0; k < j; k++ ) {
						                if ( k == actionInfo_.charaIndex ) continue;
						                if ( !IsAlive( is_ally_52, k ) ) continue;
						                aliveCharacterIndexes.Add( k );
					                }
					                int aliveCount = aliveCharacterIndexes.Count;
					                if ( aliveCount > 0 ) {
						                int healPerActor = damageBase / aliveCount;
						                for ( int j = 0; j < aliveCount; j++ ) {
							                IBattleActor target = GetActorByIndex( ( is_ally_52 ? 0 : 1 ), aliveCharacterIndexes[j] );
							                ApplyDamageOrHeal( target, healPerActor, true );
							                SetupAbsorbLog( is_ally_52, aliveCharacterIndexes[j], healPerActor );
							                DungeonMng.GetInstance().Recorder.Heal( is_ally_52, target, healPerActor );
							                DungeonMng.GetInstance().LocalRecorder.Heal( is_ally_52, target, healPerActor );
						                }
					                }
				                }

                                ApplyStatusEffect(true);
                                ApplyChargeTurns();
                            }
                            // 魔法の着弾演出
                            if (countTarget > 0) ApplyMagicLanding();
                            is_targetAttacked = true;
                            break;
                        }
                        case SkillType.Heal:
                        {
                            // Single-target heals that are not revives re-pick at resolve time
                            // with the Weakened helpers. For ally targets the re-pick is skipped
                            // when a mark exists, meaning markedPartyIndex is 0 and
                            // markedCharaIndex is 0 or more, so the stored target stays.
                            if ( !skillData.Target.IsForAll() && !BattleUty.IsReviveSkillID( actionInfo_.skillID ) ) {
                                if ( is_targetAlly_52 ) {
                                    if ( actionInfo_.markedPartyIndex != 0 || actionInfo_.markedCharaIndex < 0 ) {
                                        int targetIndex = GetAllyTargetIndexByWeakened( g_aliveConds );
                                        actionInfo_.targetCharaIndex = targetIndex;
                                        actionInfo_.targetCharaCandidates.Clear();
                                        if ( targetIndex >= 0 ) actionInfo_.targetCharaCandidates.Add( targetIndex );
                                    }
                                } else {
                                    int targetIndex = GetEnemyTargetIndexByWeakened( g_aliveConds );
                                    actionInfo_.targetCharaIndex = targetIndex;
                                    actionInfo_.targetCharaCandidates.Clear();
                                    if ( targetIndex >= 0 ) actionInfo_.targetCharaCandidates.Add( targetIndex );
                                }
                            }

                            int countTarget = actionInfo_.targetCharaCandidates.Count;
                            int countHealed = 0;
                            for (int i = 0; i < countTarget; i++)
                            {
                                actionInfo_.targetCharaIndex = actionInfo_.targetCharaCandidates[i];

                                // Revive only acts on knocked-out targets: it sets them Alive,
                                // restores their idle animation and leaves the rest to
                                // ApplyRevive. Candidates in any other state are skipped without a
                                // log.
                                if ( BattleUty.IsReviveSkillID( actionInfo_.skillID ) ) {
                                    IBattleActor target = GetTargetActor();
                                    if ( target.GetBattleStatus().AliveState == BattleAliveState.Knockout ) {
                                        target.GetBattleStatus().ChangeAliveState( BattleAliveState.Alive );

                                        // 復活対象アニメーション開始
                                        if ( is_targetAlly_52 ) {
                                            StartAllyAnim(actionInfo_.targetCharaIndex, AvatarModel.AnimType.BattleWait );
                                        } else {
                                            StartEnemyAnim(actionInfo_.targetCharaIndex, EnemyModel.AnimType.Wait );
                                        }
                                        EffectManager.Play( EffectID.effect_CureStatusSingle, GetTargetEffectPos(), Vector3.zero, GetEffectScale() );
                                        ApplyRevive( is_targetAlly_52, actionInfo_.targetCharaIndex, target, actionInfo_.skillID );
                                        DungeonMng.GetInstance().Recorder.Revive( is_targetAlly_52, target, actionInfo_.targetCharaIndex );
                                        DungeonMng.GetInstance().LocalRecorder.Revive( is_targetAlly_52, target, actionInfo_.targetCharaIndex );
                                        countHealed++;
                                    }
                                } else {
                                    // 回復量判定
                                    int heal = CalcMagicHeal();
                                    // Regular heals apply CalcMagicHeal to each candidate without
                                    // checking alive state.
                                    ApplyDamageOrHeal( GetTargetActor(), heal, true );
                                    EffectManager.Play( EffectID.effect_HealSingle, GetTargetEffectPos(), Vector3.zero, GetEffectScale() );

                                    // ログ表示
                                    SetupHealLog( is_targetAlly_52, actionInfo_.targetCharaIndex, heal );
                                    DungeonMng.GetInstance().Recorder.Heal( is_targetAlly_52, GetTargetActor(), heal );
                                    DungeonMng.GetInstance().LocalRecorder.Heal( is_targetAlly_52, GetTargetActor(), heal );
                                    countHealed++;
                                }
                            }
                            // 回復の音（複数ヒットしても、音は1回だけ）
                            if ( countHealed > 0 ) {
                                if ( BattleUty.IsReviveSkillID( actionInfo_.skillID ) ) {
                                    PlaySound( "SD_HEAL02" );
                                } else {
                                    PlaySound( "SD_HEAL01" );
                                }
                            }
                            // Heal has no damage reaction, so step 54 follows directly.
                            is_targetAttacked = false;
                            break;
                        }
                        case SkillType.Status:
                        {
                            TryChangeTargetByCover();
                            int countTarget = actionInfo_.targetCharaCandidates.Count;
                            for (int i = 0; i < countTarget; i++)
                            {
                                actionInfo_.targetCharaIndex = actionInfo_.targetCharaCandidates[i];

                                // 付与判定
                                float successRate = CalcStatusSuccessRate();
                                // Each candidate rolls on its own; for example, a 0.3 success rate
                                // gives 30, so draws 0 to 29 succeed. A failure gives a
                                // status-miss log and a Miss in both recorders.
                                if (UnityEngine.Random.Range(0, STEP_FLEE) < (int)(successRate * 100.0f))
                                {
                                    // 付与成功時
                                    ApplyStatusEffect(false);
                                    ApplyChargeTurns();
                                }
                                else
                                {
                                    // 付与失敗時
                                    SetupStatusMissLog( is_targetAlly_52 );
                                    DungeonMng.GetInstance().Recorder.Miss( is_targetAlly_52, GetTargetActor() );
                                    DungeonMng.GetInstance().LocalRecorder.Miss( is_targetAlly_52, GetTargetActor() );
                                }
                            }
                            // 魔法の着弾演出
                            if (countTarget > 0) ApplyMagicLanding();
                            is_targetAttacked = false;
                            break;
                        }
                    }

                    // いずれかの対象がダメージリアクションのアニメーション
                    if (is_targetAttacked)
                    {
                        ChangePhaseStep(53);
                    }
                    // ダメージリアクションがないなら、直接画面を戻して終わる
                    else
                    {
                        ChangePhaseStep(54);
                    }
                }
                break;

            case 53:
                bool is_targetAlly_53 = (actionInfo_.targetPartyIndex == 0);
                if (IsAutoBattle())
                {
                    ChangePhaseStep(55);
                }
                else
                {
                    // Same wait as 43: every candidate must be back in a looping animation, with
                    // ended damage animations restarted as waits.
                    int countTarget = actionInfo_.targetCharaCandidates.Count;
                    int countFinished = 0;
                    for (int i = 0; i < countTarget; i++)
                    {
                        actionInfo_.targetCharaIndex = actionInfo_.targetCharaCandidates[i];
                        if ( is_targetAlly_53 ) {
                            if ( !IsAllyAnimLoop( actionInfo_.targetCharaIndex ) && IsAllyAnimEnd( actionInfo_.targetCharaIndex ) ) {
                                StartAllyAnim( actionInfo_.targetCharaIndex, AvatarModel.AnimType.BattleWait );
                            }
                            if ( IsAllyAnimLoop( actionInfo_.targetCharaIndex ) ) countFinished++;
                        } else {
                            if ( !IsEnemyAnimLoop( actionInfo_.targetCharaIndex ) && IsEnemyAnimEnd( actionInfo_.targetCharaIndex ) ) {
                                StartEnemyAnim( actionInfo_.targetCharaIndex, EnemyModel.AnimType.Wait );
                            }
                            if ( IsEnemyAnimLoop( actionInfo_.targetCharaIndex ) ) countFinished++;
                        }
                    }
                    if ( countFinished >= countTarget ) {
                        ChangePhaseStep(54);
                    }
                }
                break;

            case 54:
                bool is_ally_54 = (actionInfo_.partyIndex == 0);
                // Holds until the counter reaches 20 before ally casters play the chant end.
                if (phaseCount_ >= 20.0f)
                {
                    if (is_ally_54)
                    {
                        StartAllyAnim(actionInfo_.charaIndex, AvatarModel.AnimType.ChantEnd);
                        ChangePhaseStep(55);
                    }
                    else
                    {
                        ChangePhaseStep(55);
                    }
                }
                break;

            case 55:
                bool is_ally_55 = (actionInfo_.partyIndex == 0);
                if (is_ally_55)
                {
                    // Ally casters wait for the end animation to finish before idling; the
                    // sequence then goes to STEP_POST.
                    if (IsAllyAnimEnd(actionInfo_.charaIndex))
                    {
                        StartAllyAnim(actionInfo_.charaIndex, AvatarModel.AnimType.BattleWait);
                        ChangePhaseStep(STEP_POST);
                    }
                }
                else
                {
                    ChangePhaseStep(STEP_POST);
                }
                break;

            case 60:  // 強化魔法
                // Cover skills get no power-up sound and no buff effect. All others play the sound
                // once and the effect on each target. Every candidate gets its status effect and
                // charge turns, with no roll.
                SkillData buffSkillData = DataLoader.GetData<SkillData>(actionInfo_.skillID);
                if (!buffSkillData.HasStatusEffect(StatusEffect.Cover))
                {
                    PlaySound( "SD_POWERUP01" );
                }
                int countTarget_60 = actionInfo_.targetCharaCandidates.Count;
                for (int i = 0; i < countTarget_60; i++)
                {
                    actionInfo_.targetCharaIndex = actionInfo_.targetCharaCandidates[i];

                    if (!buffSkillData.HasStatusEffect(StatusEffect.Cover))
				    {
                        EffectManager.Play( EffectID.effect_BuffSingle, GetTargetEffectPos(), Vector3.zero, GetEffectScale() );
                    }
                    ApplyStatusEffect(false);
                    ApplyChargeTurns();
                }

                ChangePhaseStep(STEP_POST);
                break;

            case 70: // 弱体魔法
                // Debuffs apply cover first, then give every candidate its status effect and
                // charge turns with no success roll.
                TryChangeTargetByCover();
                int countTarget_70 = actionInfo_.targetCharaCandidates.Count;
                for (int i = 0; i < countTarget_70; i++)
                {
                    actionInfo_.targetCharaIndex = actionInfo_.targetCharaCandidates[i];
                    ApplyStatusEffect(false);
                    ApplyChargeTurns();
                }

                ChangePhaseStep(STEP_POST);
                break;

            case 80: // 奪取
            {
                bool is_ally_80 = (actionInfo_.partyIndex == 0);
                bool is_targetAlly_80 = (actionInfo_.targetPartyIndex == 0);
                string skillID = actionInfo_.skillID;
                SkillData skillData = DataLoader.GetData<SkillData>(skillID);
                bool is_violentCollectSkill = ( skillData.Target == SkillTarget.OneEnemy || skillData.Target == SkillTarget.AllEnemies );

                int countTarget = actionInfo_.targetCharaCandidates.Count;
                for ( int i = 0; i < countTarget; i++ ) {
                    // ClearStep resets the per-character sub-step that case 81 runs on.
                    if ( is_targetAlly_80 ) avatarInfoes_[actionInfo_.targetCharaIndex].ClearStep();
                    else enemyInfoes_[actionInfo_.targetCharaIndex].ClearStep();
                    // Only targets hit in the physical step can be collected from.
                    if ( !actionInfo_.targetCharaDamaged.Contains( actionInfo_.targetCharaCandidates[i] ) ) continue;
                    actionInfo_.targetCharaIndex = actionInfo_.targetCharaCandidates[i];
                    IBattleActor user = GetActor();
                    IBattleActor target = GetTargetActor();

                    // 気絶済みの場合は経験値処理を行う
                    if ( !is_targetAlly_80 && target.GetBattleStatus().AliveState == BattleAliveState.Knockout && !is_violentCollectSkill ) {
                        // A non-violent collect on a knocked-out enemy awards the experience from
                        // its MonsterData, or 0 when no data exists, and records it locally.
                        MonsterData targetData = DataLoader.GetData<MonsterData>(target.GetActorID());
                        int collectExp = ( targetData != null ? targetData.Experience : 0 );
                        SetupCollectExpLog( false, collectExp, true );
                        DungeonMng.GetInstance().LocalRecorder.CollectExp( false, target, collectExp, true );
                        BattleAcquisitionData.Acquisition.Exp += collectExp;
                    }

                    // A target that cannot drop only gives a miss log, and only for violent
                    // collects.
                    if ( target.CanDrop ) {
                        if ( is_violentCollectSkill ) {
                            // アイテムの取得成功/失敗判定
                            bool is_knockout = ( target.GetBattlePower().Hp <= -target.GetBattlePower().MaxHp );
                            // Knockout here means HP at or below minus MaxHp; for example, MaxHp
                            // 50 needs HP of -50 or lower. The flag goes to the drop handlers so
                            // they can choose the item.
                            BattleDropType dropType = target.StealType;
                            bool is_rare = ( dropType == BattleDropType.Rare );
                            // Violent collects use StealType and CalcMugSuccessRate and record a
                            // Steal on success. Non-violent ones use DropType and
                            // CalcCollectSuccessRate and mark the target Finished.
                            float successRate = CalcMugSuccessRate( is_rare );
                            if ( UnityEngine.Random.Range( 0, STEP_FLEE ) < (int)( successRate * 100.0f ) ) {
                                actionInfo_.targetCharaCollected.Add( actionInfo_.targetCharaIndex );

                                // 取得成功
                                HandleItemDrop( is_targetAlly_80, is_ally_80, is_knockout, is_rare );
                                DungeonMng.GetInstance().Recorder.Steal( skillID, user, target, actionInfo_.targetCharaIndex );
                            }
                            else
                            {
                                // 取得失敗
                                HandleItemNotDrop( is_targetAlly_80, is_ally_80, is_knockout, is_rare, false, is_violentCollectSkill );
                            }
                        } else {
                            // アイテムの取得成功/失敗判定
                            bool is_knockout = ( target.GetBattlePower().Hp <= -target.GetBattlePower().MaxHp );
                            BattleDropType dropType = target.DropType;
                            bool is_rare = ( dropType == BattleDropType.Rare );
                            float successRate = CalcCollectSuccessRate();
                            // A DropType of None forces the rate to 0; since draws start at 0, the
                            // roll can never pass.
                            if ( dropType == BattleDropType.None ) successRate = 0.0f;
                            if ( UnityEngine.Random.Range( 0, STEP_FLEE ) < (int)( successRate * 100.0f ) ) {
                                actionInfo_.targetCharaCollected.Add( actionInfo_.targetCharaIndex );

                                // 取得成功
                                HandleItemDrop( is_targetAlly_80, is_ally_80, is_knockout, is_rare );
                            }
                            else
                            {
                                // 取得失敗
                                HandleItemNotDrop( is_targetAlly_80, is_ally_80, is_knockout, is_rare, dropType == BattleDropType.None, is_violentCollectSkill );
                            }
                            // とどめ扱い
                            target.Finished = true;
                        }
                    }
                    else
                    {
                        if ( is_violentCollectSkill ) {
                            SetupCollectMissLog( is_targetAlly_80, true );
                            DungeonMng.GetInstance().LocalRecorder.CollectMiss( is_targetAlly_80, target, true );
                        }
                    }
                }

                // ドロップしたオブジェクトがあれば、処理を続ける
                if ( actionInfo_.targetCharaCollected.Count > 0 ) {
                    ChangePhaseStep(81);
                }
                // ドロップしたオブジェクトがなければ、ここで終わる
                else
                {
                    ChangePhaseStep(STEP_POST);
                }
                break;
            }

            case 81: // 奪取・アニメーション
                bool is_targetAlly_81 = (actionInfo_.targetPartyIndex == 0);
                string skillID_81 = actionInfo_.skillID;
                SkillData skillData_81 = DataLoader.GetData<SkillData>( skillID_81 );
                bool is_violentCollectSkill_81 = ( skillData_81.Target == SkillTarget.OneEnemy || skillData_81.Target == SkillTarget.AllEnemies );
                // 奪取対象が敵の場合
                if (enemyInfoes_ != null && !is_targetAlly_81)
                {
                    int countTarget = actionInfo_.targetCharaCandidates.Count;
                    // previousFinished counts candidates that were not collected plus those whose
                    // sub-step has reached 6. The phase moves on once it covers every candidate.
                    int previousFinished = 0;
                    for (int i = 0; i < countTarget; i++)
                    {
                        if ( !actionInfo_.targetCharaCollected.Contains( actionInfo_.targetCharaCandidates[i] ) ) {
                            previousFinished++;
                            continue;
                        }

                        actionInfo_.targetCharaIndex = actionInfo_.targetCharaCandidates[i];
                        IBattleActor target = GetTargetActor();

                        // Each collected enemy runs its own sub-step stored in enemyInfoes_, and
                        // stepCount advances once per call after the switch.
                        switch (enemyInfoes_[actionInfo_.targetCharaIndex].step)
                        {
                            case 0:  // 開始時
                                if (IsAutoBattle())  // 自動戦闘時はエフェクトとアイテムの動きをスキップする
                                {
                                    enemyInfoes_[actionInfo_.targetCharaIndex].ChangeStep(5);
                                }
                                else // 通常時はエフェクト生成開始
                                {
                                    Effect effect;
                                    if ( is_violentCollectSkill_81 ) {
                                        effect = EffectManager.Play( EffectID.effect_Mug, GetTargetEffectPos(), Vector3.zero, GetEffectScale() );
                                    } else {
                                        effect = EffectManager.Play( EffectID.effect_Collect, GetTargetEffectPos(), Vector3.zero, GetEffectScale() );
                                    }
                                    // StartMove is skipped when EffectManager.Play returned null.
                                    if (effect != null) effect.StartMove("effect_get_01");
                                    if (is_targetAlly_81) avatarInfoes_[actionInfo_.targetCharaIndex].effect = effect;
                                    else
                                    {
                                        enemyInfoes_[actionInfo_.targetCharaIndex].effect = effect;

                                        // アイコンをセット
                                        bool is_knockout = ( target.GetBattlePower().Hp <= -target.GetBattlePower().MaxHp );
                                        BattleDropType dropType = ( is_violentCollectSkill_81 ? target.StealType : target.DropType );
                                        bool is_rare = ( dropType == BattleDropType.Rare );
                                        string itemID = target.GetDropID( is_knockout, is_rare );
                                        enemyInfoes_[actionInfo_.targetCharaIndex].model.GetItemIcon().SetItemID(itemID);
                                    }
                                    enemyInfoes_[actionInfo_.targetCharaIndex].itemPos = GetEffectNodePosByIndex(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, "item");
                                    enemyInfoes_[actionInfo_.targetCharaIndex].itemRatio = 0.0f;
                                    enemyInfoes_[actionInfo_.targetCharaIndex].ChangeStep(1);
                                }
                                break;

                            // Keeps the item at the enemy's item node with ratio 0 until stepCount
                            // reaches ENEMY_COLLECT_METAMOR_TIME. Non-violent collects play a
                            // death sound when this step ends.
                            case 1:  // ～メタモル開始まで
                                enemyInfoes_[actionInfo_.targetCharaIndex].itemPos = GetEffectNodePosByIndex(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, "item");
                                enemyInfoes_[actionInfo_.targetCharaIndex].itemRatio = 0.0f;
                                if (enemyInfoes_[actionInfo_.targetCharaIndex].stepCount >= ENEMY_COLLECT_METAMOR_TIME)
                                {
                                    if (!is_violentCollectSkill_81) PlaySound("SD_E_DEATH02");
                                    enemyInfoes_[actionInfo_.targetCharaIndex].ChangeStep(2);
                                }
                                break;

                            case 2:  // メタモルフ中
                                float vanishRatio;
                                if (enemyInfoes_[actionInfo_.targetCharaIndex].stepCount >= ENEMY_COLLECT_METAMOR_TIME)
                                {
                                    vanishRatio = 1.0f;
                                }
                                else
                                {
                                    // vanishRatio is stepCount/25 (for example, 10 gives 0.4) and
                                    // becomes 1 once stepCount reaches ENEMY_COLLECT_METAMOR_TIME.
                                    // Only non-violent collects fade the enemy, while the item
                                    // ratio follows in both cases.
                                    vanishRatio = enemyInfoes_[actionInfo_.targetCharaIndex].stepCount / 25.0f;
                                }

                                if ( !is_violentCollectSkill_81 ) {
                                    enemyInfoes_[actionInfo_.targetCharaIndex].vanishRatio = vanishRatio;
                                }

                                enemyInfoes_[actionInfo_.targetCharaIndex].itemPos = GetEffectNodePosByIndex(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, "item");
                                enemyInfoes_[actionInfo_.targetCharaIndex].itemRatio = vanishRatio;
                                if (enemyInfoes_[actionInfo_.targetCharaIndex].stepCount >= ENEMY_COLLECT_METAMOR_TIME)
                                {
                                    Effect effect = enemyInfoes_[actionInfo_.targetCharaIndex].effect;
                                    if (effect != null) effect.StartMove("effect_get_02");
                                    enemyInfoes_[actionInfo_.targetCharaIndex].ChangeStep(3);
                                }
                                break;

                            case 3:  // メタモル終了＋アイテムウィンドウ表示中
                                bool windowEnd_3 = false;

                                // ウィンドウ判定
                                ShopStockItemIcon itemIcon = null;
                                if (enemyInfoes_[actionInfo_.targetCharaIndex].model != null) {
                                    itemIcon = enemyInfoes_[actionInfo_.targetCharaIndex].model.GetItemIcon();
                                }
                                // The item window closes on a button press, which is reset so it
                                // does not fire again, or once stepCount reaches
                                // ENEMY_COLLECT_WAIT_TIME.
                                if (itemIcon != null && itemIcon.IsButtonDecide())
                                {
                                    itemIcon.ResetButton();
                                    windowEnd_3 = true;
                                }

                                // タイムオーバー判定
                                if (enemyInfoes_[actionInfo_.targetCharaIndex].stepCount >= ENEMY_COLLECT_WAIT_TIME) windowEnd_3 = true;

                                enemyInfoes_[actionInfo_.targetCharaIndex].itemPos = GetEffectNodePosByIndex(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, "item");

                                if (windowEnd_3)
                                {
                                    Effect effect = enemyInfoes_[actionInfo_.targetCharaIndex].effect;
                                    if (effect != null) effect.StartMove("effect_get_03");
                                    enemyInfoes_[actionInfo_.targetCharaIndex].ChangeStep(4);
                                }
                                break;

                            case 4:  // 獲得！
                                // The item moves from the enemy's item node to the user's effect
                                // position over 20 counts with sine easing; at 10 counts it is
                                // about 71% of the way. Only x and y are blended, and z stays at
                                // the node's depth.
                                float ratio_4 = Mathf.Sin(Mathf.PI / 2.0f * enemyInfoes_[actionInfo_.targetCharaIndex].stepCount / 20.0f);
                                Vector3 pos0 = GetEffectNodePosByIndex(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex, "item");
                                Vector3 pos1 = GetEffectPosByIndex(actionInfo_.partyIndex, actionInfo_.charaIndex);
                                Vector3 pos2 = new Vector3();
                                pos2.x = pos0.x * (1.0f - ratio_4) + pos1.x * ratio_4;
                                pos2.y = pos0.y * (1.0f - ratio_4) + pos1.y * ratio_4;
                                pos2.z = pos0.z;
                                enemyInfoes_[actionInfo_.targetCharaIndex].itemPos = pos2;
                                
                                // The collect sound plays once, when the move ends.
                                if (enemyInfoes_[actionInfo_.targetCharaIndex].stepCount >= 20)
                                {
                                    PlaySound("SD_COLLECT01");
                                    enemyInfoes_[actionInfo_.targetCharaIndex].ChangeStep(5);
                                }
                                break;

                            case 5:  // 消滅処理
                                // Non-violent collects remove the enemy as Vanish, record its
                                // defeat and clear the mark when it points at this enemy on a side
                                // other than 0. Violent collects leave the enemy in place.
                                enemyInfoes_[actionInfo_.targetCharaIndex].itemRatio = 0.0f;
                                if ( !is_violentCollectSkill_81 ) {
                                    target.GetBattleStatus().ChangeAliveState( BattleAliveState.Vanish );
                                    DungeonMng.GetInstance().Recorder.Defeat( false, target, actionInfo_.targetCharaIndex, target.Collected, target.Overkill, target.Finished );
                                    if (actionInfo_.markedPartyIndex != 0 && actionInfo_.markedCharaIndex == actionInfo_.targetCharaIndex)
                                    {
                                        actionInfo_.markedCharaIndex = -1; // 撃破時にマーキングを無効化
                                    }
                                }
                                enemyInfoes_[actionInfo_.targetCharaIndex].ChangeStep(6);
                                break;

                            // Targets that are done stay at 6 and count as finished on every later
                            // call.
                            case 6:  // 一員終了
                                previousFinished++;
                                break;
                        }
                        enemyInfoes_[actionInfo_.targetCharaIndex].stepCount++;
                    }
                    if (previousFinished >= countTarget) ChangePhaseStep(STEP_POST);
                }
                break;

            case 90: // 撤退
                // Waits 10 counts, or none in auto battle, before a single roll in 91 decides the
                // outcome for every candidate.
                if (IsAutoBattle() || phaseCount_ >= 10.0f)
                {
                    ChangePhaseStep(91);
                }
                break;

            case 91: // 撤退成功判定
                float successRate_91 = CalcEscapeSuccessRate();
                // On success, 92 fades the candidates out; on failure, 93 logs a miss.
                if (UnityEngine.Random.Range(0, STEP_FLEE) < (int)(successRate_91 * 100.0f))
                {
                    ChangePhaseStep(92);
                }
                else
                {
                    ChangePhaseStep(93);
                }
                break;

            case 92: // 撤退演出
                // is_ally_92 describes the target side, which picks the fade array and the flee
                // log. fleeRatio grows linearly (0.5 at 15 counts) for candidates still Alive.
                bool is_ally_92 = (actionInfo_.targetPartyIndex == 0);
                float ratio_92;
                if (phaseCount_ >= 30.0f) ratio_92 = 1.0f;
                else ratio_92 = phaseCount_ / 30.0f;

                int countTarget_92 = actionInfo_.targetCharaCandidates.Count;
                for (int i = 0; i < countTarget_92; i++)
                {
                    actionInfo_.targetCharaIndex = actionInfo_.targetCharaCandidates[i];
                    IBattleActor target = GetTargetActor();
                    if (target.GetBattleStatus().AliveState == BattleAliveState.Alive)
                    {
                        if (is_ally_92) avatarInfoes_[actionInfo_.targetCharaIndex].fleeRatio = ratio_92;
                        else enemyInfoes_[actionInfo_.targetCharaIndex].fleeRatio = ratio_92;
                    }
                }

                // At 30 counts, or at once in auto battle, each candidate still Alive becomes
                // Flee, gets a flee log and loses the mark if it was marked.
                if (IsAutoBattle() || phaseCount_ >= 30.0f)
                {
                    for (int i = 0; i < countTarget_92; i++)
                    {
                        actionInfo_.targetCharaIndex = actionInfo_.targetCharaCandidates[i];
                        IBattleActor target = GetTargetActor();
                        if (target.GetBattleStatus().AliveState == BattleAliveState.Alive)
                        {
                            target.GetBattleStatus().ChangeAliveState(BattleAliveState.Flee);
                            SetupFleeLog(is_ally_92);
                            if (actionInfo_.markedPartyIndex == actionInfo_.targetPartyIndex && actionInfo_.markedCharaIndex == actionInfo_.targetCharaIndex)
                            {
                                actionInfo_.markedCharaIndex = -1; // 離脱時にマーキングを無効化
                            }
                        }
                    }
                    ChangePhaseStep(STEP_POST);
                }
                break;

            case 93:
                bool is_ally_93 = ( actionInfo_.targetPartyIndex == 0 );
                // The miss log is set up with the actor's own index as targetCharaIndex, while
                // is_ally_93 comes from the target side.
                actionInfo_.targetCharaIndex = actionInfo_.charaIndex;
                SetupFleeMissLog( is_ally_93 );
                ChangePhaseStep( STEP_POST );
                break;

            case 100: // 逃亡
                if (IsAutoBattle() || phaseCount_ >= 10.0f)
                {
                    ChangePhaseStep(101);
                }
                break;

            case 101: // 逃亡演出
                // Single-target form of the fade: only the stored target moves, with no alive
                // check, and it becomes Flee at 30 counts.
                bool is_ally_101 = (actionInfo_.targetPartyIndex == 0);
                float ratio_101;
                if (phaseCount_ >= 30.0f) ratio_101 = 1.0f;
                else ratio_101 = phaseCount_ / 30.0f;

                if (is_ally_101) avatarInfoes_[actionInfo_.targetCharaIndex].fleeRatio = ratio_101;
                else enemyInfoes_[actionInfo_.targetCharaIndex].fleeRatio = ratio_101;

                if (IsAutoBattle() || phaseCount_ >= 30.0f)
                {
                    GetTargetActor().GetBattleStatus().ChangeAliveState(BattleAliveState.Flee);
                    SetupFleeLog(is_ally_101);
                    if (actionInfo_.markedPartyIndex == actionInfo_.targetPartyIndex && actionInfo_.markedCharaIndex == actionInfo_.targetCharaIndex)
                    {
                        actionInfo_.markedCharaIndex = -1; // 逃亡時にマーキングを無効化
                    }

                    ChangePhaseStep(STEP_POST);
                }
                break;

            case 110: // 送還
                if (IsAutoBattle() || phaseCount_ >= 10.0f)
                {
                    // Cut-off first sets the target back to Alive; step 111 then fades fleeRatio
                    // from 1 down to 0 over 30 counts, reaching 0.5 at 15.
                    GetTargetActor().GetBattleStatus().ChangeAliveState(BattleAliveState.Alive);

                    ChangePhaseStep(111);
                }
                break;

            case 111: // 送還演出
                bool is_ally_111 = (actionInfo_.targetPartyIndex == 0);
                float ratio_111;
                if (phaseCount_ >= 30.0f) ratio_111 = 0.0f;
                else ratio_111 = 1.0f - phaseCount_ / 30.0f;

                if (is_ally_111) avatarInfoes_[actionInfo_.targetCharaIndex].fleeRatio = ratio_111;
                else enemyInfoes_[actionInfo_.targetCharaIndex].fleeRatio = ratio_111;

                if (IsAutoBattle() || phaseCount_ >= 30.0f)
                {
                    // The log and both recorders note the cut-off once the fade ends.
                    SetupCutOffLog(is_ally_111);

                    DungeonMng.GetInstance().Recorder.CutOff( is_ally_111, GetTargetActor() );
                    DungeonMng.GetInstance().LocalRecorder.CutOff( is_ally_111, GetTargetActor() );
                    ChangePhaseStep(STEP_POST);
                }
                break;

            case 120: // 待機
                ChangePhaseStep(STEP_POST);
                break;

            case 130: // エフェクト戻し。演出用変数を戻す
                // 演出用変数を戻す
                if (avatarInfoes_ != null)
                {
                    for (int i = 0; i < avatarNum_; i++)
                    {
                        avatarInfoes_[i].effect = null;
                    }
                }
                if (enemyInfoes_ != null)
                {
                    for (int i = 0; i < enemyNum_; i++)
                    {
                        enemyInfoes_[i].effect = null;
                    }
                }

                // 連続攻撃の残りがあれば戻って処理する。これが最後の1回ならそのまま続く
                {
                    // For a skill with NumAttacks of 3, counts 1 and 2 return to 30 for another
                    // hit and count 3 continues below; the break leaves the whole switch. The
                    // counter rises on each call of this case, including calls spent waiting for
                    // the log.
                    actionInfo_.actionCount++;

                    // 連撃判定
                    SkillData actionSkill = DataLoader.GetData<SkillData>( actionInfo_.skillID );
                    if ( actionSkill.HasParameter( SkillParameter.NumAttacks ) ) {
                        int numAttacks = Convert.ToInt32( actionSkill.GetNumAttacks() );
                        if ( actionInfo_.actionCount < numAttacks ) {
                            ChangePhaseStep( 30 );
                            break;
                        }
                    }
                }

                // ログ待機判定
                if ( !log_.IsLogTimelineExist() ) {
                    // まずは目標が正しいかどうか判定し、対象に戦闘不能者がいないかを調べる
                    if ( IsTargetInfoLegal() ) {
                        // IsTargetInfoLegal decides between checking for knockouts in 131 and
                        // going straight to STEP_BACKWARD.
                        ChangePhaseStep( 131 );
                    } else {
                        ChangePhaseStep( STEP_BACKWARD );
                    }
                }
                break;

            case 131: // 死のモーション
                // Scans both parties, target side first, using the actionInfo_ target fields as a
                // cursor, then restores targetPartyIndex. A character goes down when still Alive
                // with HP at or below 0, so recoil and drain effects on the user's side are caught
                // as well.
                int buf_targetPartyIndex = actionInfo_.targetPartyIndex;
                int targetPartyIndex_131 = ( buf_targetPartyIndex == 0 ? 1 : 0 );
                int countKnockout = 0;
                bool is_downSeEnemy = false;
                // 対象側、反対側の順に調べる
                for ( int j = 0; j < 2; j++ ) {
                    actionInfo_.targetPartyIndex = ( j == 0 ? buf_targetPartyIndex : targetPartyIndex_131 );
                    bool is_ally_131 = ( actionInfo_.targetPartyIndex == 0 );
                    for ( int i = ( is_ally_131 ? avatarNum_ : enemyNum_ ), k = 0; k < i; k++ ) {
				        actionInfo_.targetCharaIndex = k;
                        IBattleActor target = GetTargetActor();
                        if ( is_ally_131 ) {
                            if ( target.GetBattleStatus().AliveState == BattleAliveState.Alive && target.GetBattlePower().Hp <= 0 ) {
                                StartAllyAnim(actionInfo_.targetCharaIndex, AvatarModel.AnimType.Down);
					            countKnockout++;
                            }
                        } else {
                            if ( target.GetBattleStatus().AliveState == BattleAliveState.Alive && target.GetBattlePower().Hp <= 0 ) {
                                StartEnemyAnim(actionInfo_.targetCharaIndex, EnemyModel.AnimType.Down);
					            countKnockout++;
                                is_downSeEnemy = true;
                            }
                        }
                    }
                }
                actionInfo_.targetPartyIndex = buf_targetPartyIndex;

                if (countKnockout > 0) {
                    // The enemy death sound plays once if any enemy went down; allies going down
                    // add no sound here.
                    if (is_downSeEnemy) PlaySound("SD_E_DEATH01");
                    ChangePhaseStep( 132 );
                } else {
                    ChangePhaseStep( STEP_BACKWARD );
                }
                break;

            case 132:
                // After 30 counts, each such character becomes Knockout. Ally defeats go to both
                // recorders. Enemy defeats go to LocalRecorder only and add their MonsterData
                // experience, or 0 when missing, to the acquisition total.
                if (IsAutoBattle() || phaseCount_ >= 30.0f)
                {
                    int buf_132 = actionInfo_.targetPartyIndex;
                    int target_partyIndex_132 = ( buf_132 == 0 ? 1 : 0 );
                    // 対象側、反対側の順に調べる
                    for ( int j = 0; j < 2; j++ ) {
                        actionInfo_.targetPartyIndex = ( j == 0 ? buf_132 : target_partyIndex_132 );
                        bool is_ally_132 = ( actionInfo_.targetPartyIndex == 0 );
                        for ( int i = ( is_ally_132 ? avatarNum_ : enemyNum_ ), k = 0; k < i; k++ ) {
				            actionInfo_.targetCharaIndex = k;
                            IBattleActor target = GetTargetActor();
                            // 戦闘不能者の処理
                            if ( target.GetBattleStatus().AliveState == BattleAliveState.Alive && target.GetBattlePower().Hp <= 0 ) {
                                target.GetBattleStatus().ChangeAliveState( BattleAliveState.Knockout );
                                if ( is_ally_132 ) {
                                    SetupAllyDefeatLog();
                                    DungeonMng.GetInstance().Recorder.Defeat( true, target, -1, false, false, false );  // 記録用：ログ
                                    DungeonMng.GetInstance().LocalRecorder.Defeat( true, target, -1, false, false, false );  // 再生用：ログ
                                } else {
                                    SetupEnemyDefeatLog();
                                    DungeonMng.GetInstance().LocalRecorder.Defeat( false, target, actionInfo_.targetCharaIndex, false, false, false );  // 再生用：ログ

                                    // 経験値の加算処理
                                    MonsterData targetData = DataLoader.GetData<MonsterData>(target.GetActorID());
                                    int exp = ( targetData != null ? targetData.Experience : 0 );
                                    SetupCollectExpLog( false, exp, false );
                                    DungeonMng.GetInstance().LocalRecorder.CollectExp( false, target, exp, false );
                                    BattleAcquisitionData.Acquisition.Exp += exp;
                                }
                            }
                        }
                    }
                    actionInfo_.targetPartyIndex = buf_132;

                    ChangePhaseStep(133);
                }
                break;

            case 133: // 死亡アニメの終了や、自動処理
                if (IsAutoBattle())
                {
                    ChangePhaseStep(134);
                }
                else
                {
                    // Holds until every actor on both sides is looping or has ended its animation,
                    // that is until the count reaches avatarNum_ + enemyNum_.
                    int buf_133 = actionInfo_.targetPartyIndex;
                    int target_partyIndex_133 = ( buf_133 == 0 ? 1 : 0 );
                    int countAnimEnd = 0;
                    // 対象側、反対側の順に調べる
                    for ( int j = 0; j < 2; j++ ) {
                        actionInfo_.targetPartyIndex = ( j == 0 ? buf_133 : target_partyIndex_133 );
                        bool is_ally = ( actionInfo_.targetPartyIndex == 0 );
                        for ( int i = ( is_ally ? avatarNum_ : enemyNum_ ), k = 0; k < i; k++ ) {
				            actionInfo_.targetCharaIndex = k;
                            if ( is_ally ) {
                                if ( IsAllyAnimLoop( actionInfo_.targetCharaIndex ) || IsAllyAnimEnd( actionInfo_.targetCharaIndex ) ) countAnimEnd++;
                            } else {
                                if ( IsEnemyAnimLoop( actionInfo_.targetCharaIndex ) || IsEnemyAnimEnd( actionInfo_.targetCharaIndex ) ) countAnimEnd++;
                            }
                        }
                    }
                    actionInfo_.targetPartyIndex = buf_133;

                    if (countAnimEnd >= avatarNum_ + enemyNum_)
                    {
                        ChangePhaseStep(134);
                    }
                }
                break;

            case 134: // ログ待機
                // Holds until the log timeline is empty.
                if (!log_.IsLogTimelineExist())
                {
                    ChangePhaseStep(135);
                }
                break;

            case 135: // その他ステータスの復帰
                int buf_135 = actionInfo_.targetPartyIndex;
                int targetPartyIndex_135 = ( buf_135 == 0 ? 1 : 0 );
                int countRebirth = 0;
                // 対象側、反対側の順に調べる
                for (int j = 0; j < 2; j++) {
                    actionInfo_.targetPartyIndex = ( j == 0 ? buf_135 : targetPartyIndex_135 );
                    bool is_ally = ( actionInfo_.targetPartyIndex == 0 );
                    for (int i = ( is_ally ? avatarNum_ : enemyNum_ ), k = 0; k < i; k++) {
				        actionInfo_.targetCharaIndex = k;
                        IBattleActor target = GetTargetActor();
                        // A knocked-out actor with Reraise loses the status, comes back Alive and
                        // goes through ApplyRevive with no skill ID. One heal sound covers all
                        // revivals in this pass.
                        if (target.GetBattleStatus().AliveState == BattleAliveState.Knockout && target.GetBattleStatus().HasStatus(StatusEffect.Reraise))
                        {
                            target.GetBattleStatus().ClearStatus(StatusEffect.Reraise);
                            target.GetBattleStatus().ChangeAliveState(BattleAliveState.Alive);
                            if (is_ally) StartAllyAnim(actionInfo_.targetCharaIndex, AvatarModel.AnimType.BattleWait);
                            else StartEnemyAnim(actionInfo_.targetCharaIndex, EnemyModel.AnimType.Wait);
                            EffectManager.Play( EffectID.effect_CureStatusSingle, GetTargetEffectPos(), Vector3.zero, GetEffectScale() );
                            ApplyRevive( is_ally, actionInfo_.targetCharaIndex, target, null );
                            countRebirth++;
                        }
                    }
                }
                if (countRebirth > 0) PlaySound("SD_HEAL02");

                ChangePhaseStep(136);
                break;

            case 136: // 復帰ログ待機
                if (!log_.IsLogTimelineExist())
                {
                    ChangePhaseStep(137);
                }
                break;

            case 137: // 一時停止
                // A 30-count pause. Auto battle goes to STEP_ACTEND directly; otherwise
                // STEP_BACKWARD follows.
                if (IsAutoBattle() || phaseCount_ >= 30.0f)
                {
                    if (IsAutoBattle()) ChangePhaseStep(STEP_ACTEND);
                    else ChangePhaseStep(STEP_BACKWARD);
                }
                break;

            case 140: // 後方に移動
                bool is_ally_140 = (actionInfo_.partyIndex == 0);
                // ratio is the local declared in case 20, in scope across the whole switch and
                // assigned on both branches here. The slide back mirrors the forward move as 1 -
                // sin: about 0.29 at 5 counts and 0 from 10 on.
                if (phaseCount_ >= 10.0f) ratio = 0.0f;
                else ratio = 1.0f - Mathf.Sin(Mathf.PI / 2.0f * phaseCount_ / 10.0f);
                if (is_ally_140) avatarInfoes_[actionInfo_.charaIndex].forwardRatio = ratio;
                else enemyInfoes_[actionInfo_.charaIndex].forwardRatio = ratio;

                if (phaseCount_ >= 10.0f) ChangePhaseStep(STEP_ACTEND);
                break;

            case 150: // 行動終了
                bool is_ally_150 = (actionInfo_.partyIndex == 0);
                if (is_ally_150)
                {
                    IBattleActor ally = avatarInfoes_[actionInfo_.charaIndex].actor;
                    // A selection still pending has its charge reset for the used skill index and
                    // is cleared. ActionDone is set either way, and step 10's reset skips actors
                    // that have it.
                    if (ally.GetActionStatus().IsActionSelect())
                    {
                        ally.GetActionStatus().ResetActionCharge(actionInfo_.skillIndex);
                        ally.GetActionStatus().ResetActionSelect();
                        ally.GetStatusDisplay().ResetSkillInfo(0);
                    }
                    ally.GetActionStatus().ActionDone = true;
                }
                else
                {
                    IBattleActor enemy = enemyInfoes_[actionInfo_.charaIndex].actor;
                    if (enemy.GetActionStatus().IsActionSelect())
                    {
                        enemy.GetActionStatus().ResetActionCharge(actionInfo_.skillIndex);
                        enemy.GetActionStatus().ResetActionSelect();
                    }
                    enemy.GetActionStatus().ActionDone = true;
                }
                // Back to step 10 to pick the next actor.
                ChangePhaseStep(10);
                break;

            default:
                // Any step without a case of its own lands here and ends the battle phase after 30
                // counts.
                if (phaseCount_ >= 30.0f) ChangePhase(BattleMng.Phase.End);
                break;
            }
        }
    }
}
