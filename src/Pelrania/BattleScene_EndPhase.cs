/*
 * Runs the end-of-turn part of a battle as a step machine, plus helpers for turn recording,
 * ailment ticks, target selection, animation and battle logs. Each call of ProcEndPhase runs one
 * step. First it applies ailment damage and healing, then knocks out and rewards defeated actors,
 * then revives Reraise holders. After that it ticks durations, fades out long-downed enemies, and
 * finally decides win, loss or turn limit. A battle that continues moves to the next turn index
 * and returns to the Start phase. Timed steps wait on phaseCount_, and log steps wait until log_
 * holds no timeline entries. Results go to both the Recorder and the LocalRecorder of DungeonMng,
 * and these calls are mostly paired.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using UnityEngine;
using UnityEngine.Serialization;

namespace Pelrania
{
public partial class BattleScene
{
    /// <summary>
    /// 完了フェイズの処理
    /// </summary>
    private void ProcEndPhase()
    {
        // The step is read once per call. A case that waits leaves the step unchanged, so the next
        // call enters it again; otherwise it moves on with ChangePhaseStep. Steps 0 to 5 cover
        // ailments, deaths and revivals. Steps 10 and 11 tick durations and remove enemies. Steps
        // 20 to 22 settle the outcome, and step 30 starts the next turn.
        int phaseStep = GetPhaseStep();
        switch (phaseStep) {

            case 0:
            {
                // isChanged is set when any actor's HP was changed by an ailment. isExistDamage is
                // set only when at least one of those net results was damage, so the damage sound
                // plays once however many actors were hit.
                bool isChanged = false;
                bool isExistDamage = false;

                // 状態異常効果処理
                if (avatarInfoes_ != null)
                {
                    for (int i = 0; i < avatarNum_; ++i)
                    {
                        // The target fields of actionInfo_ are rewritten before each actor is
                        // processed. Party index 0 is the ally side and 1 the enemy side, the same
                        // numbering GetEffectPosByIndex uses later.
                        actionInfo_.targetPartyIndex = 0;
                        actionInfo_.targetCharaIndex = i;

                        bool isHealed;
                        // ProcessStatusAilments returns true only for an Alive actor holding Burn,
                        // Poison or Regen. If isHealed comes back false, the net amount was
                        // applied as damage.
                        if (ProcessStatusAilments(true, i, avatarInfoes_[i].actor, out isHealed)) {
                            isChanged = true;
                            if (!isHealed) {
                                isExistDamage = true;
                            }
                        }
                    }
                }
                if (enemyInfoes_ != null)
                {
                    for (int i = 0; i < enemyNum_; ++i)
                    {
                        actionInfo_.targetPartyIndex = 1;
                        actionInfo_.targetCharaIndex = i;

                        bool isHealed;
                        if (ProcessStatusAilments(false, i, enemyInfoes_[i].actor, out isHealed)) {
                            isChanged = true;
                            if (!isHealed) {
                                isExistDamage = true;
                            }
                        }
                    }
                }

                if (isExistDamage) {
                    PlaySound("DMG01");
                }

                // If no ailment did anything, steps 1 to 5 are skipped and the turn goes straight
                // to the duration ticks at step 10.
                if (isChanged) {
                    ChangePhaseStep(1);
                } else {
                    ChangePhaseStep(10);
                }
                break;
            }

            case 1:
            {
                // The death check runs only once phaseCount_ reaches 60. Until then the step stays
                // at 1 and this block does nothing.
                if (phaseCount_ >= 60f)
                {
                    bool isChanged = false;
                    bool isExistDeath = false;

                    // 死んだキャラがいないか探す
                    if (avatarInfoes_ != null)
                    {
                        for (int i = 0; i < avatarNum_; ++i)
                        {
                            IBattleActor target = avatarInfoes_[i].actor;
                            // Only actors still Alive with HP at or below zero are knocked out.
                            // Actors already Knockout, fleeing or vanished are skipped, so each
                            // death is handled once.
                            if (target.GetBattleStatus().AliveState == BattleAliveState.Alive
                                && target.GetBattlePower().Hp <= 0)
                            {
                                // 死んだ
                                target.GetBattleStatus().ChangeAliveState(BattleAliveState.Knockout);
                                // A downed ally is reported to both recorders with index -1. A
                                // downed enemy goes only to LocalRecorder at this point, and
                                // reaches Recorder.Defeat later in step 11 when it vanishes.
                                DungeonMng.GetInstance().Recorder.Defeat(true, target, -1, false, false, false);
                                DungeonMng.GetInstance().LocalRecorder.Defeat(true, target, -1, false, false, false);

                                // 戦闘不能モーション
                                StartAllyAnim(i, AvatarModel.AnimType.Down);

                                // API
                                SetupAllyDefeatLog(i);

                                isChanged = true;
                            }
                        }
                    }
                    if (enemyInfoes_ != null)
                    {
                        for (int i = 0; i < enemyNum_; ++i)
                        {
                            IBattleActor target = enemyInfoes_[i].actor;
                            if (target.GetBattleStatus().AliveState == BattleAliveState.Alive
                                && target.GetBattlePower().Hp <= 0)
                            {
                                // 死んだ
                                target.GetBattleStatus().ChangeAliveState(BattleAliveState.Knockout);
                                DungeonMng.GetInstance().LocalRecorder.Defeat(false, target, i, false, false, false);

                                // 戦闘不能モーション
                                StartEnemyAnim(i, EnemyModel.AnimType.Down);

                                // API
                                SetupEnemyDefeatLog(i);

                                // 経験値獲得中継ログ
                                actionInfo_.targetPartyIndex = 1;
                                actionInfo_.targetCharaIndex = i;
                                // Experience is read from the MonsterData for the actor's ID, and
                                // a missing record gives 0, which is still logged and added. For
                                // example, two enemies worth 12 and 30 falling together add 42 to
                                // Acquisition.Exp.
                                MonsterData monsterData = DataLoader.GetData<MonsterData>(target.GetActorID());
                                int expValue = monsterData != null ? monsterData.Experience : 0;
                                SetupCollectExpLog(false, expValue, false);
                                DungeonMng.GetInstance().LocalRecorder.CollectExp(false, target, expValue, false);
                                BattleAcquisitionData.Acquisition.Exp += expValue;

                                // 経験値獲得
                                isChanged = true;
                                isExistDeath = true;
                            }
                        }
                    }

                    if (isExistDeath) {
                        PlaySound("SD_E_DEATH01");
                    }

                    if (isChanged) {
                        // Log auto-move is switched off while the down animations play during step
                        // 2. Step 2 switches it back on when it leaves.
                        log_.SetLogAutoMove(false);

                        ChangePhaseStep(2);
                    } else {
                        ChangePhaseStep(10);
                    }
                }
                break;
            }

            case 2:
            {
                // 戦闘不能モーションが終わるまち
                if (phaseCount_ >= 30f)
                {
                    // Restores the auto-move that step 1 turned off, so the queued defeat and
                    // experience entries can run in step 3.
                    log_.SetLogAutoMove(true);
                    ChangePhaseStep(3);
                }
                break;
            }

            case 3:
            {
                // 戦闘不能の受付ログ
                if (!log_.IsLogTimelineExist()) {
                    // Step 3 holds until the log timeline is empty, that is, until every entry
                    // queued by step 1 has been consumed.
                    ChangePhaseStep(4);
                }
                break;
            }

            case 4:
            {
                // 自分と敵冥界の炎判定
                bool isHaveToApply = false;

                if (avatarInfoes_ != null)
                {
                    for (int i = 0; i < avatarNum_; ++i)
                    {
                        // Only knocked-out actors holding Reraise come back. Reraise is cleared
                        // first and the state is set back to Alive, so the same status cannot
                        // trigger twice. ApplyRevive is then called with the actor's side and
                        // index.
                        IBattleActor target = avatarInfoes_[i].actor;
                        if (target.GetBattleStatus().AliveState == BattleAliveState.Knockout
                            && target.GetBattleStatus().HasStatus(StatusEffect.Reraise))
                        {
                            // 所持状態異常を1個消して生き返る
                            target.GetBattleStatus().ClearStatus(StatusEffect.Reraise, false);
                            target.GetBattleStatus().ChangeAliveState(BattleAliveState.Alive);

                            // 戦闘開始モーション
                            StartAllyAnim(i, AvatarModel.AnimType.BattleWait);

                            // Allies return to the BattleWait animation and enemies to Wait. Both
                            // get the single-target cure effect at their slot position, party 0
                            // for allies and 1 for enemies.
                            EffectManager.Play(EffectID.effect_CureStatusSingle,
                                               GetEffectPosByIndex(0, i),
                                               Vector3.zero,
                                               GetEffectScale());

                            ApplyRevive(true, i, target, null);
                            isHaveToApply = true;
                        }
                    }
                }
                if (enemyInfoes_ != null)
                {
                    for (int i = 0; i < enemyNum_; ++i)
                    {
                        IBattleActor target = enemyInfoes_[i].actor;
                        if (target.GetBattleStatus().AliveState == BattleAliveState.Knockout
                            && target.GetBattleStatus().HasStatus(StatusEffect.Reraise))
                        {
                            // 所持状態異常を1個消して生き返る
                            target.GetBattleStatus().ClearStatus(StatusEffect.Reraise, false);
                            target.GetBattleStatus().ChangeAliveState(BattleAliveState.Alive);

                            // 待機モーション
                            StartEnemyAnim(i, EnemyModel.AnimType.Wait);

                            EffectManager.Play(EffectID.effect_CureStatusSingle,
                                               GetEffectPosByIndex(1, i),
                                               Vector3.zero,
                                               GetEffectScale());

                            ApplyRevive(false, i, target, null);
                            isHaveToApply = true;
                        }
                    }
                }

                // The heal sound plays once however many actors revived.
                if (isHaveToApply) {
                    PlaySound("SD_HEAL02");
                }

                // Step 5 is entered even when nobody revived. It then passes to step 10 as soon as
                // the log timeline is empty.
                ChangePhaseStep(5);
                break;
            }

            case 5:
            {
                // 生き返るログ
                if (!log_.IsLogTimelineExist()) {
                    ChangePhaseStep(10);
                }
                break;
            }

            case 10:
            {
                // スキルやアイテムの行動ウエイトやステータスアップなどの継続時間を減らす
                bool isNextVanish = false;
                // 味方
                if (avatarInfoes_ != null)
                {
                    for (int i = 0; i < avatarNum_; ++i)
                    {
                        IBattleActor target = avatarInfoes_[i].actor;
                        BattleAliveState aliveState = target.GetBattleStatus().AliveState;
                        // Only Alive or fleeing actors have their action waits and status
                        // durations ticked, so a downed actor's statuses stay frozen.
                        if (aliveState == BattleAliveState.Alive || aliveState == BattleAliveState.Flee)
                        {
                            // 生きてるか逃走中のキャラだけ、
                            // バトルステータスを減らす
                            target.GetActionStatus().TickActionAll(1);
                            target.GetBattleStatus().TickStatusAll(1);
                        }
                        // TickAliveStateTurn runs for every actor whatever its state, so
                        // AliveStateTurnCount keeps counting while an actor stays knocked out.
                        target.GetBattleStatus().TickAliveStateTurn(1);
                    }
                }
                // 敵
                if (enemyInfoes_ != null)
                {
                    for (int i = 0; i < enemyNum_; ++i)
                    {
                        IBattleActor target = enemyInfoes_[i].actor;
                        BattleAliveState aliveState = target.GetBattleStatus().AliveState;
                        if (aliveState == BattleAliveState.Alive || aliveState == BattleAliveState.Flee)
                        {
                            // 生きてるか逃走中のキャラだけ、
                            // バトルステータスを減らす
                            target.GetActionStatus().TickActionAll(1);
                            target.GetBattleStatus().TickStatusAll(1);
                        }
                        target.GetBattleStatus().TickAliveStateTurn(1);

                        // An enemy that has stayed Knockout for two or more counted turns is due
                        // to vanish. Allies are ticked the same way but are never checked here, so
                        // a downed ally stays Knockout.
                        if (target.GetBattleStatus().AliveState == BattleAliveState.Knockout
                            && target.GetBattleStatus().AliveStateTurnCount >= 2)
                        {
                            isNextVanish = true;
                        }
                    }
                }

                if (isNextVanish) {
                    ChangePhaseStep(11);
                    PlaySound("SD_E_DEATH02");
                } else {
                    ChangePhaseStep(20);
                }
                break;
            }

            case 11:
            {
                // 消える演出
                float vanishRatio;
                // The fade ratio grows linearly with phaseCount_ and stops at 1.0. A count of 15
                // gives 0.25, 30 gives 0.5, and 60 or more gives 1.0.
                if (phaseCount_ >= 60f) {
                    vanishRatio = 1.0f;
                } else {
                    vanishRatio = phaseCount_ / 60f;
                }

                // 対象の生存状態を変更する
                if (enemyInfoes_ != null)
                {
                    for (int i = 0; i < enemyNum_; ++i)
                    {
                        IBattleActor target = enemyInfoes_[i].actor;

                        // This is the same test as in step 10. The state stays Knockout until the
                        // count reaches 60, so the same enemies are faded on every call until
                        // then.
                        if (target.GetBattleStatus().AliveState == BattleAliveState.Knockout
                            && target.GetBattleStatus().AliveStateTurnCount >= 2)
                        {
                            enemyInfoes_[i].vanishRatio = vanishRatio;
                            if (phaseCount_ >= 60f) {
                                // ここで敵を消す処理
                                target.GetBattleStatus().ChangeAliveState(BattleAliveState.Vanish);
                                // This is where an enemy's defeat reaches Recorder. It passes the
                                // Collected and Overkill flags that HandleItemDrop sets, together
                                // with Finished.
                                DungeonMng.GetInstance().Recorder.Defeat(false, target, i, target.Collected, target.Overkill, target.Finished);
                                // A markedPartyIndex other than 0 means the mark is on the enemy
                                // side. If it points at the enemy that just vanished,
                                // markedCharaIndex is set to -1. The targeting code only honours a
                                // mark with an index of 0 or more.
                                if (actionInfo_.markedPartyIndex != 0
                                    && actionInfo_.markedCharaIndex == i)
                                {
                                    // 挑発に指定されている場合は、
                                    // 敵が消えたので挑発を解く
                                    actionInfo_.markedCharaIndex = -1;
                                }
                            }
                        }
                    }
                }

                // The step leaves 11 only after the full 60-count fade, once every due enemy has
                // become Vanish.
                if (phaseCount_ >= 60f) {
                    ChangePhaseStep(20);
                }
                break;
            }

            // Outcomes are tested in order. A wipe loses, all enemies gone or any ally fleeing
            // wins, reaching the turn limit loses, and anything else continues. A fleeing ally is
            // counted before the wipe test, so it prevents a loss. An enemy still Knockout and not
            // yet vanished blocks the win, which is why step 11 has to run first.
            case 20:
            {
                // 生存フェイズへ
                if (GetAllyAliveNum() == 0 && GetAllyFleeNum() == 0)
                {
                    // 味方が死んで、逃走してる味方もいない（全滅）

                    SetBattleResult(BattleResult.Lose);
                    SetupLoseBattleLog();

                    DungeonMng.GetInstance().Recorder.EndBattle(false);
                    DungeonMng.GetInstance().LocalRecorder.EndBattle(false);
                    ChangePhaseStep(21);
                }
                else if ((GetEnemyAliveNum() == 0 && GetEnemyKnockoutNum() == 0) || GetAllyFleeNum() > 0)
                {
                    // 敵が全員倒れたか、逃走しようとしている
                    // 味方の全滅は上で判定済み

                    SetBattleResult(BattleResult.Win);
                    // A fleeing ally wins the battle with the flee log, even when every enemy is
                    // also down.
                    if (GetAllyFleeNum() > 0)
                    {
                        // 逃走
                        SetupFleeBattleLog();
                    }
                    else
                    {
                        // 戦闘終了ログ
                        SetupWinBattleLog();
                    }

                    DungeonMng.GetInstance().Recorder.EndBattle(true);
                    DungeonMng.GetInstance().LocalRecorder.EndBattle(true);
                    PlaySound("win01");
                    ChangePhaseStep(21);
                }
                else if (DungeonMng.GetInstance().GetCurrentBattleData().TurnLimit > 0 && 
                         DungeonMng.GetInstance().GetCurrentTurnIndex() >= DungeonMng.GetInstance().GetCurrentBattleData().TurnLimit - 1)
                {
                    // ターン制限に引っかかった
                    SetBattleResult(BattleResult.Lose);
                    // A TurnLimit of 0 or less means no limit. The turn index starts at 0, so with
                    // TurnLimit 5 the battle is lost at the end of the turn whose index is 4,
                    // which is the fifth turn.
                    SetupExceedTurnLimitLog();
                    isExceedTurnLimit_ = true;

                    DungeonMng.GetInstance().Recorder.EndBattle(false);
                    DungeonMng.GetInstance().LocalRecorder.EndBattle(false);
                    ChangePhaseStep(21);
                }
                else
                {
                    // 戦闘継続
                    ChangePhaseStep(30);
                }
                break;
            }

            case 21: {
                // Step 21 waits for the result log to empty and then calls SetBattleEnd(true). It
                // moves to step 22, where nothing happens, so the end is signalled only once on
                // later calls.
                if (!log_.IsLogTimelineExist()) {
                    SetBattleEnd(true);
                    ChangePhaseStep(22);
                }
                break;
            }

            case 22:
            {
                // No Operation
                break;
            }

            case 30:
            {
                // 初期フェイズへ
                DungeonMng.GetInstance().SetCurrentTurnIndex(DungeonMng.GetInstance().GetCurrentTurnIndex() + 1);
                // The incremented turn index is copied from DungeonMng into BattleMng before
                // switching to the Start phase. Because the index is now nonzero, RecordStartTurn
                // will open a new recorder turn.
                BattleMng.GetInstance().SetTurn(DungeonMng.GetInstance().GetCurrentTurnIndex());
                ChangePhase(BattleMng.Phase.Start);
                break;
            }
        }
    }

    private void RecordStartBattle()
    {
        // Only the first turn reports the battle start, so later turns record nothing here.
        if (DungeonMng.GetInstance().GetCurrentTurnIndex() == 0) {
            // 最初のターンであれば、戦闘の開始を報告する
            // 状態異常で倒れた場合などは、数回連続で戦闘の開始が報告されるかも
            int battleIndex = DungeonMng.GetInstance().GetCurrentBattleIndex();
            // The loop brings Recorder up to the current battle and ends only if BeginBattle
            // advances Recorder.BattleIndex. For example, with Recorder.BattleIndex at 1 and the
            // current battle at 3, battles 1, 2 and 3 are each begun.
            while(DungeonMng.GetInstance().Recorder.BattleIndex <= battleIndex)
            {
                int index = DungeonMng.GetInstance().Recorder.BattleIndex;
                // Battle 0 always opens a floor. A later battle opens one only when its Floor is
                // higher than the previous battle's Floor.
                if (index == 0 || (index > 0 && DungeonMng.GetInstance().GetBattleData(index).Floor > DungeonMng.GetInstance().GetBattleData(index - 1).Floor)) {
                    DungeonMng.GetInstance().Recorder.BeginFloor();
                    DungeonMng.GetInstance().LocalRecorder.BeginFloor();

                }
                DungeonMng.GetInstance().Recorder.BeginBattle();
                DungeonMng.GetInstance().LocalRecorder.BeginBattle();
            }
            // After the catch-up, one turn is begun and every ally's starting status is recorded
            // in both recorders. BeginCombat goes to LocalRecorder only.
            DungeonMng.GetInstance().Recorder.BeginTurn();
            DungeonMng.GetInstance().LocalRecorder.BeginTurn();

            if (avatarInfoes_ != null)
            {
                for (int i = 0; i < avatarNum_; ++i)
                {
                    DungeonMng.GetInstance().Recorder.BattleStartStatus(avatarInfoes_[i].actor);
                    DungeonMng.GetInstance().LocalRecorder.BattleStartStatus(avatarInfoes_[i].actor);
                }
            }
            DungeonMng.GetInstance().LocalRecorder.BeginCombat();
        }
        
    }

    private void RecordStartTurn()
    {
        // On turn 0, RecordStartBattle has already called BeginTurn, so it is skipped here to
        // avoid a second one. StartTurn is called on every turn.
        if (DungeonMng.GetInstance().GetCurrentTurnIndex() != 0)
        {
            DungeonMng.GetInstance().Recorder.BeginTurn();
            DungeonMng.GetInstance().LocalRecorder.BeginTurn();
        }
        DungeonMng.GetInstance().Recorder.StartTurn();
        DungeonMng.GetInstance().LocalRecorder.StartTurn();
    }

    /// <summary>
    /// Adds Burn, Poison and Regen into one signed amount, with negative meaning damage, and
    /// applies it once. It returns whether anything was applied, and uses isHealed to say whether
    /// that was a heal. For example, Burn 20 with a Fire ratio of 1.0 plus Regen 25 gives +5, which
    /// is applied as a heal of 5.
    /// </summary>
    private bool ProcessStatusAilments(bool ally, int index, IBattleActor actor, out bool isHealed)
    {
        bool isDamage = false;      // ダメージあり
        bool isRegen = false;       // 回復あり
        int allValue = 0;           // ダメージ+回復

        isHealed = false;

        // 生きてないキャラは何もしない 
        if (actor.GetBattleStatus().AliveState != BattleAliveState.Alive) {
            // Actors that are not Alive are skipped, and isHealed stays false for them.
            return false;
        }

        // 燃焼判定
        if (actor.GetBattleStatus().HasStatus(StatusEffect.Burn))
        {
            int value = actor.GetBattleStatus().GetCombinedValue(StatusEffect.Burn);
            // Burn is a flat value scaled by the actor's Fire damage ratio and truncated to an
            // int. A value of 15 with a ratio of 1.5 gives 22.
            value = (int)(value * GetAttackTypeDamageMagnifyRatio(actor, SkillElement.Fire));
            allValue -= value;
            isDamage = true;
        }

        // 猛毒判定
        if (actor.GetBattleStatus().HasStatus(StatusEffect.Poison))
        {
            int rate = actor.GetBattleStatus().GetCombinedPercent(StatusEffect.Poison);
            int currentHp = actor.GetBattlePower().Hp;
            // Poison takes a percent of current HP, scaled by the Poison ratio. The product is
            // cast to int before the integer division by 100. For example, HP 200, rate 10 and
            // ratio 1.5 give 3000, then 30 damage.
            allValue -= (int)((float)currentHp * (float)rate * GetAttackTypeDamageMagnifyRatio(actor, SkillElement.Poison)) / 100;
            isDamage = true;
        }

        // 常時回復判定
        if (actor.GetBattleStatus().HasStatus(StatusEffect.Regen))
        {
            int value = actor.GetBattleStatus().GetCombinedValue(StatusEffect.Regen);
            allValue += value;
            isRegen = true;
        }   

        if (isDamage || isRegen)
        {
            // Full HP is checked before the change is applied. A heal on an actor already at full
            // HP is still applied but is neither logged nor recorded, though the method still
            // returns true.
            bool isPreHpMax = actor.GetBattlePower().Hp >= actor.GetBattlePower().MaxHp;
            bool isApplyHeal;
            if (allValue > 0) {
                isApplyHeal = true;
            } else if (allValue < 0) {
                isApplyHeal = false;
            } else {
                // A net amount of zero counts as damage whenever any damaging ailment was present,
                // so Burn 10 against Regen 10 logs 0 damage. Only a Regen-only zero counts as a
                // heal.
                isApplyHeal = !isDamage;
            }

            ApplyDamageOrHeal(actor, allValue, isApplyHeal, false);

            // ログ
            if (isApplyHeal) {
                if (!isPreHpMax) {
                    SetupHealLog(ally, index, allValue);
                    DungeonMng.GetInstance().Recorder.Heal(ally, actor, allValue);
                    DungeonMng.GetInstance().LocalRecorder.Heal(ally, actor, allValue);
                }
            } else {
                // Damage is logged and recorded as a positive number, so allValue -30 becomes 30.
                SetupDamageLog(ally, index, -allValue);
                DungeonMng.GetInstance().Recorder.Damage(ally, actor, -allValue);
                DungeonMng.GetInstance().LocalRecorder.Damage(ally, actor, -allValue);
            }

            // The caller uses isHealed to decide whether the damage sound is needed.
            isHealed = isApplyHeal;
            return true;
        }
        else
        {
            return false;
        }
    }

    private void HandleItemDrop(bool isTargetAlly, bool isActorAlly, bool isOverkill, bool isRare)
    {
        // ドロップ対象の取得
        string dropID = GetTargetActor().GetDropID(isOverkill, isRare);

        // CanDrop is cleared and Collected and Overkill are set on the target. Step 11 later
        // passes those flags to Recorder.Defeat.
        GetTargetActor().CanDrop = false;
        GetTargetActor().Collected = true;
        GetTargetActor().Overkill = isOverkill;

        // ログ
        SetupCollectLog(isTargetAlly, dropID);
        DungeonMng.GetInstance().LocalRecorder.Collect(isTargetAlly, GetTargetActor(), dropID);

        // Only a drop taken by an ally is added to IngredientItems. A drop taken by an enemy is
        // logged but not kept.
        if (isActorAlly) {
            BattleAcquisitionData.Acquisition.IngredientItems.Add(dropID); // 宝箱の中身を一時管理
        } else {
            // 敵が取る前提の設計でもないので
            // 何もしない
        }
    }

    private void HandleItemNotDrop(bool isTargetAlly, bool isActorAlly, bool isOverkill, bool isRare, bool isDropNone, bool isMug)
    {
        // A miss is logged and recorded only when isMug is set, with isDropNone passed through to
        // both.
        if (isMug) {
            SetupCollectMissLog(isTargetAlly, isDropNone);
            DungeonMng.GetInstance().LocalRecorder.CollectMiss(isTargetAlly, GetTargetActor(), isDropNone);
        }

        if (isActorAlly) {
            // BattleAcquisitionDataに何も操作しなくてOK
        } else {
            // 敵が取る前提の設計でもないので
            // 何もしない
        }
    }

    /// <summary>
    /// The ally wrapper can ask for the mark override. The enemy wrapper never does, so enemy
    /// targets are never redirected by the mark.
    /// </summary>
    private void SetupAllyActionStatus(int index, int skillIndex, bool isApplyMarking = false)
    {
        SetupActionStatus(true, index, skillIndex, isApplyMarking);
    }

    private void SetupEnemyActionStatus(int index, int skillIndex)
    {
        SetupActionStatus(false, index, skillIndex);
    }

    /// <summary>
    /// Stores the chosen skill index, looks up the skill's target kind, and remaps it when the
    /// actor is confused. It then fills the target party, a single target index (-1 for area
    /// skills) and two candidate lists. Party indexes are absolute: 0 is the ally side and 1 the
    /// enemy side, so one-enemy kinds use ally ? 1 : 0.
    /// </summary>
    private void SetupActionStatus(bool ally, int index, int skillIndex, bool isApplyMarking = false)
    {
        IBattleActor actor = ally ? avatarInfoes_[index].actor : enemyInfoes_[index].actor;

        // 行動確定
        actor.GetActionStatus().ActionSelectIndex = skillIndex;

        // 行動ターゲット、誰を攻撃するかの決定
        string skillID = actor.GetActionStatus().ActionInfos[skillIndex].SkillID;
        SkillData skillData = DataLoader.GetData<SkillData>(skillID);
        // The skill ID comes from the ActionInfos entry at skillIndex, so skillIndex must lie
        // within that list.
        SkillTarget target = skillData.Target;

        // 混乱判定
        bool isConfusion = CheckStatus(ally, index, StatusEffect.Confusion);
        // Confusion remaps the target kind through GetConfusionTarget. isConfusion also turns off
        // every mark override below.
        if (isConfusion) {
            // 混乱状態なら、対象を味方っぽく、味方を敵っぽくしてある
            target = GetConfusionTarget(target, skillID);
        }

        switch (target)
        {
            case SkillTarget.Self:
            {
                // Self points at the actor's own party and slot, and both candidate lists hold
                // only that slot.
                actor.GetActionStatus().ActionTargetPartyIndex = ally ? 0 : 1;
                actor.GetActionStatus().ActionTargetCharacterIndex = index;
                actor.GetActionStatus().SetupActionTargetCharacterCandidates(index);
                actor.GetActionStatus().SetupActionMatchedCharacterCandidates(index);
                break;
            }
            case SkillTarget.OneAlly:
            {
                actor.GetActionStatus().ActionTargetPartyIndex = ally ? 0 : 1;
                // Revive skills pick among knocked-out members of the actor's own side, using
                // g_knockoutConds.
                if (BattleUty.IsReviveSkillID(skillID))
                {
                    // 蘇生なら死んでる味方を狙うとか
                    actor.GetActionStatus().ActionTargetCharacterIndex = ally
                        ? GetAllyTargetIndexByRandom(g_knockoutConds)
                        : GetEnemyTargetIndexByRandom(g_knockoutConds);
                    actor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally
                        ? GetAllyTargetCandidates(g_knockoutConds)
                        : GetEnemyTargetCandidates(g_knockoutConds));

                    // The mark wins only for a non-confused ally with isApplyMarking and a mark on
                    // party 0. The marked slot must also pass IsAllyBeableTarget under the same
                    // conditions as the normal pick; otherwise the random pick stays.
                    if (ally && isApplyMarking
                        && !isConfusion
                        && actionInfo_.markedPartyIndex == 0
                        && actionInfo_.markedCharaIndex >= 0)
                    {
                        if (IsAllyBeableTarget(actionInfo_.markedCharaIndex, g_knockoutConds))
                        {
                            actor.GetActionStatus().ActionTargetCharacterIndex = actionInfo_.markedCharaIndex;
                        }
                    }
                }
                else
                {
                    // ターゲットは複数いる場合があるので、対象のパーティからランダムで決める
                    if (skillData.Type == SkillType.Heal)
                    {
                        // 回復は消耗の激しいキャラを優先的に狙う
                        actor.GetActionStatus().ActionTargetCharacterIndex = ally
                            ? GetAllyTargetIndexByWeakened(g_aliveConds)
                            : GetEnemyTargetIndexByWeakened(g_aliveConds);
                    }
                    else
                    {
                        // Heal skills prefer the most worn-down living member, while other
                        // single-ally skills pick at random among the living.
                        actor.GetActionStatus().ActionTargetCharacterIndex = ally
                            ? GetAllyTargetIndexByRandom(g_aliveConds)
                            : GetEnemyTargetIndexByRandom(g_aliveConds);
                    }
                    actor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally
                        ? GetAllyTargetCandidates(g_aliveConds)
                        : GetEnemyTargetCandidates(g_aliveConds));
                    if (ally && isApplyMarking
                        && !isConfusion
                        && actionInfo_.markedPartyIndex == 0
                        && actionInfo_.markedCharaIndex >= 0)
                    {
                        if (IsAllyBeableTarget(actionInfo_.markedCharaIndex, g_aliveConds))
                        {
                            actor.GetActionStatus().ActionTargetCharacterIndex = actionInfo_.markedCharaIndex;
                        }
                    }
                }


                // A negative index means no valid target was found, so the target candidates are
                // cleared instead of set to that slot.
                if (actor.GetActionStatus().ActionTargetCharacterIndex >= 0)
                {
                    actor.GetActionStatus().SetupActionTargetCharacterCandidates(actor.GetActionStatus().ActionTargetCharacterIndex);
                }
                else
                {
                    actor.GetActionStatus().ClearActionTargetCharacterCandidates();
                }

                break;
            }
            case SkillTarget.AllAllies:
            {
                // leftEssences stays null unless the skill ID is a light or dark targeting skill.
                // In that case the candidate lists are filtered to g_lightEssences or
                // g_darkEssences.
                List<Essence> leftEssences = null;
                actor.GetActionStatus().ActionTargetPartyIndex = ally ? 0 : 1;
                actor.GetActionStatus().ActionTargetCharacterIndex = -1;
                if (BattleUty.IsTargetLightSkillID(skillID))
                {
                    leftEssences = g_lightEssences;
                }
                else if (BattleUty.IsTargetDarkSkillID(skillID))
                {
                    leftEssences = g_darkEssences;
                }
                actor.GetActionStatus().SetupActionTargetCharacterCandidates(ally
                    ? GetAllyTargetCandidates(g_aliveConds, leftEssences)
                    : GetEnemyTargetCandidates(g_aliveConds, leftEssences));
                actor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally
                    ? GetAllyTargetCandidates(g_aliveConds, leftEssences)
                    : GetEnemyTargetCandidates(g_aliveConds, leftEssences));
                break;
            }
            // Also reached for any target kind not listed, including the OneEnemy value that
            // GetConfusionTarget produces.
            default: // OneEnemy
            {
                actor.GetActionStatus().ActionTargetPartyIndex = ally ? 1 : 0;
                // For a mug skill, an ally actor picks by priority among enemies that meet
                // g_mugTargetConds, while an enemy actor picks an ally at random.
                if (BattleUty.IsMugSkillID(skillID)) {
                    // 盗むスキルなら、盗めるもの持ってるキャラを狙う
                    actor.GetActionStatus().ActionTargetCharacterIndex = ally
                        ? GetEnemyTargetIndexByPriority(g_mugTargetConds)
                        : GetAllyTargetIndexByRandom(g_mugTargetConds);
                    actor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally
                        ? GetEnemyTargetCandidates(g_mugTargetConds)
                        : GetAllyTargetCandidates(g_mugTargetConds));

                    // Enemy-side marks require markedPartyIndex other than 0. The mark applies
                    // only if that enemy passes the mug conditions.
                    if (ally && isApplyMarking
                        && !isConfusion
                        && actionInfo_.markedPartyIndex != 0
                        && actionInfo_.markedCharaIndex >= 0)
                    {
                        if (IsEnemyBeableTarget(actionInfo_.markedCharaIndex, g_mugTargetConds))
                        {
                            actor.GetActionStatus().ActionTargetCharacterIndex = actionInfo_.markedCharaIndex;
                        }
                    }
                } else {

                    int enemyIndex;
                    if (ally) {
                        // For an ally, status skills pick an enemy by weakness to the skill's
                        // element, and other skills pick by priority. Enemy actors always pick a
                        // living ally at random.
                        if (skillData.Type == SkillType.Status) {
                            // デバフ系は弱点属性だと入りやすい
                            enemyIndex = GetEnemyTargetIndexByWeakInAttackType(skillData.Element, g_aliveConds, null, true);
                        } else {
                            enemyIndex = GetEnemyTargetIndexByPriority(g_aliveConds);
                        }
                    } else {
                        enemyIndex = GetAllyTargetIndexByRandom(g_aliveConds);
                    }

                    actor.GetActionStatus().ActionTargetCharacterIndex = enemyIndex;
                    actor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally
                        ? GetEnemyTargetCandidates(g_aliveConds)
                        : GetAllyTargetCandidates(g_aliveConds));

                    if (ally && isApplyMarking
                        && !isConfusion
                        && actionInfo_.markedPartyIndex != 0
                        && actionInfo_.markedCharaIndex >= 0)
                    {
                        // The mark overrides the pick only when the marked enemy is still a valid
                        // living target.
                        if (IsEnemyBeableTarget(actionInfo_.markedCharaIndex, g_aliveConds))
                        {
                            actor.GetActionStatus().ActionTargetCharacterIndex = actionInfo_.markedCharaIndex;
                        }
                    }
                }

                if (actor.GetActionStatus().ActionTargetCharacterIndex >= 0)
                {
                    actor.GetActionStatus().SetupActionTargetCharacterCandidates(actor.GetActionStatus().ActionTargetCharacterIndex);
                }
                else
                {
                    actor.GetActionStatus().ClearActionTargetCharacterCandidates();
                }
                break;
            }
            case SkillTarget.AllEnemies:
            {
                actor.GetActionStatus().ActionTargetPartyIndex = ally ? 1 : 0;
                // Area skills leave the single target at -1, and both candidate lists get the same
                // set of living opponents.
                actor.GetActionStatus().ActionTargetCharacterIndex = -1;
                actor.GetActionStatus().SetupActionTargetCharacterCandidates(ally
                    ? GetEnemyTargetCandidates(g_aliveConds)
                    : GetAllyTargetCandidates(g_aliveConds));
                actor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally
                    ? GetEnemyTargetCandidates(g_aliveConds)
                    : GetAllyTargetCandidates(g_aliveConds));
                break;
            }
            case SkillTarget.LightEnemies:
            {
                actor.GetActionStatus().ActionTargetPartyIndex = ally ? 1 : 0;
                actor.GetActionStatus().ActionTargetCharacterIndex = -1;
                // Light and dark area skills narrow the living opponents by the matching essence
                // list.
                actor.GetActionStatus().SetupActionTargetCharacterCandidates(ally
                    ? GetEnemyTargetCandidates(g_aliveConds, g_lightEssences)
                    : GetAllyTargetCandidates(g_aliveConds, g_lightEssences));
                actor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally
                    ? GetEnemyTargetCandidates(g_aliveConds, g_lightEssences)
                    : GetAllyTargetCandidates(g_aliveConds, g_lightEssences));
                break;
            }
            case SkillTarget.DarkEnemies:
            {
                actor.GetActionStatus().ActionTargetPartyIndex = ally ? 1 : 0;
                actor.GetActionStatus().ActionTargetCharacterIndex = -1;
                actor.GetActionStatus().SetupActionTargetCharacterCandidates(ally
                    ? GetEnemyTargetCandidates(g_aliveConds, g_darkEssences)
                    : GetAllyTargetCandidates(g_aliveConds, g_darkEssences));
                actor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally
                    ? GetEnemyTargetCandidates(g_aliveConds, g_darkEssences)
                    : GetAllyTargetCandidates(g_aliveConds, g_darkEssences));
                break;
            }
            case SkillTarget.OneDeadEnemy:
            {
                // 死んでる相手を狙う
                actor.GetActionStatus().ActionTargetPartyIndex = ally ? 1 : 0;
                // Picks a knocked-out opponent, by priority for an ally actor and at random for an
                // enemy actor. The enemy mark applies under g_knockoutConds.
                actor.GetActionStatus().ActionTargetCharacterIndex = ally
                    ? GetEnemyTargetIndexByPriority(g_knockoutConds)
                    : GetAllyTargetIndexByRandom(g_knockoutConds);
                actor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally
                    ? GetEnemyTargetCandidates(g_knockoutConds)
                    : GetAllyTargetCandidates(g_knockoutConds));
                if (ally && isApplyMarking
                    && !isConfusion
                    && actionInfo_.markedPartyIndex != 0
                    && actionInfo_.markedCharaIndex >= 0)
                {
                    if (IsEnemyBeableTarget(actionInfo_.markedCharaIndex, g_knockoutConds))
                    {
                        actor.GetActionStatus().ActionTargetCharacterIndex = actionInfo_.markedCharaIndex;
                    }
                }
                if (actor.GetActionStatus().ActionTargetCharacterIndex >= 0)
                {
                    actor.GetActionStatus().SetupActionTargetCharacterCandidates(actor.GetActionStatus().ActionTargetCharacterIndex);
                }
                else
                {
                    actor.GetActionStatus().ClearActionTargetCharacterCandidates();
                }
                break;
            }
            case SkillTarget.AllDeadEnemies:
            {
                // 全員死んでる相手を狙う
                actor.GetActionStatus().ActionTargetPartyIndex = ally ? 1 : 0;
                actor.GetActionStatus().ActionTargetCharacterIndex = -1;
                actor.GetActionStatus().SetupActionTargetCharacterCandidates(ally
                    ? GetEnemyTargetCandidates(g_knockoutConds)
                    : GetAllyTargetCandidates(g_knockoutConds));
                actor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally
                    ? GetEnemyTargetCandidates(g_knockoutConds)
                    : GetAllyTargetCandidates(g_knockoutConds));
                break;
            }
            case SkillTarget.FledEnemy:
            {
                actor.GetActionStatus().ActionTargetPartyIndex = ally ? 1 : 0;
                // FledEnemy picks at random under g_cutOffTargetConds for both sides, and no mark
                // override applies.
                actor.GetActionStatus().ActionTargetCharacterIndex = ally
                ? GetEnemyTargetIndexByRandom(g_cutOffTargetConds)
                : GetAllyTargetIndexByRandom(g_cutOffTargetConds);
                actor.GetActionStatus().SetupActionMatchedCharacterCandidates(ally
                    ? GetEnemyTargetCandidates(g_cutOffTargetConds)
                    : GetAllyTargetCandidates(g_cutOffTargetConds));

                if (actor.GetActionStatus().ActionTargetCharacterIndex >= 0)
                {
                    actor.GetActionStatus().SetupActionTargetCharacterCandidates(actor.GetActionStatus().ActionTargetCharacterIndex);
                }
                else
                {
                    actor.GetActionStatus().ClearActionTargetCharacterCandidates();
                }
                break;
            }
        }

        // Only ally actors update their gauge display with the chosen skill.
        if (ally) {

            // ターゲットタイプをゲージの上に出しとく
            actor.GetStatusDisplay().SetSkillInfo(0, skillID, 0);
        }
    }

    /// <summary>
    /// Turns the side a skill aims at. For example, AllEnemies, LightEnemies and DarkEnemies become
    /// AllAllies, and AllAllies becomes AllEnemies. OneAlly becomes OneDeadEnemy for revive skills
    /// and OneEnemy for the rest. Any other unlisted kind, including OneEnemy, becomes OneAlly.
    /// Self, FledEnemy and the dead-target kinds are returned unchanged. The position of the
    /// default label does not affect which case matches.
    /// </summary>
    private SkillTarget GetConfusionTarget(SkillTarget skillTarget, string skillID)
    {
        switch (skillTarget)
        {
            case SkillTarget.Self:
            case SkillTarget.FledEnemy:
            case SkillTarget.OneDeadEnemy:
            case SkillTarget.AllDeadEnemies:
                // 何もしない
                break;
            case SkillTarget.OneAlly:
                if (BattleUty.IsReviveSkillID(skillID)) {
                    skillTarget = SkillTarget.OneDeadEnemy;
                } else {
                    skillTarget = SkillTarget.OneEnemy;
                }
                break;
            case SkillTarget.AllAllies:
                skillTarget = SkillTarget.AllEnemies;
                break;
            default:
                skillTarget = SkillTarget.OneAlly;
                break;
            case SkillTarget.AllEnemies:
            case SkillTarget.LightEnemies:
            case SkillTarget.DarkEnemies:
                skillTarget = SkillTarget.AllAllies;
                break;
        }
        return skillTarget;
    }

    private void PlaySound(string seName)
    {
        // Every sound cue in this class goes through this check.
        if (!IsAutoBattle()) {
            // 自動戦闘の場合は音を鳴らさない
            SoundManager.Play(seName);
        }
    }

    private void StartAllyAnim(int index, AvatarModel.AnimType animType)
    {
        // In auto battle, and for a slot with no model, the animation call is dropped, and the
        // same holds for StartEnemyAnim.
        if (IsAutoBattle()) {
            // 自動戦闘の場合はアニメーションさせない
            return;
        }

        if (avatarInfoes_[index].model != null) {
            avatarInfoes_[index].model.StartAnim(animType);
        }
    }

    private void StartEnemyAnim(int index, EnemyModel.AnimType animType)
    {
        if (IsAutoBattle()) {
            // 自動戦闘の場合はアニメーションさせない
            return;
        }

        if (enemyInfoes_[index].model != null) {
            enemyInfoes_[index].model.StartAnim(animType);
        }
    }

    private bool IsAllyAnimLoop(int index)
    {
        // Reports false in auto battle or when the slot has no model.
        if (IsAutoBattle()) {
            // 自動戦闘の場合は常にループしないアニメーション状態とする
            return false;
        }

        if (avatarInfoes_[index].model != null) {
            return avatarInfoes_[index].model.IsAnimLoop();
        } else {
            return false;
        }
    }

    private bool IsEnemyAnimLoop(int index)
    {
        if (IsAutoBattle()) {
            // 自動戦闘の場合は常にループしないアニメーション状態とする
            return false;
        }

        if (enemyInfoes_[index].model != null) {
            return enemyInfoes_[index].model.IsAnimLoop();
        } else {
            return false;
        }
    }

    private bool IsAllyAnimEnd(int index)
    {
        // Reports the animation as ended in auto battle or when no model exists, so any wait on it
        // finishes at once.
        if (IsAutoBattle()) {
            // 自動戦闘の場合は常にアニメーション終了済み状態とする
            return true;
        }

        if (avatarInfoes_[index].model != null) {
            return avatarInfoes_[index].model.IsAnimEnd();
        } else {
            return true;
        }
    }

    private bool IsEnemyAnimEnd(int index)
    {
        if (IsAutoBattle()) {
            // 自動戦闘の場合は常にアニメーション終了済み状態とする
            return true;
        }

        if (enemyInfoes_[index].model != null) {
            return enemyInfoes_[index].model.IsAnimEnd();
        } else {
            return true;
        }
    }

    private void SetupMeetEnemyLog()
    {
        // 種類ごとにログを出す
        Dictionary<string, int> enemyIDCounts = new Dictionary<string, int>();
        // Counts enemies by the ID in their MonsterData record, so several copies of one monster
        // share one entry.
        for (int i = 0; i < enemyNum_; ++i)
        {
            MonsterData monsterData = DataLoader.GetData<MonsterData>(enemyInfoes_[i].actor.GetActorID());
            string monsterID = monsterData.ID;
            if (enemyIDCounts.ContainsKey(monsterID)) {
                enemyIDCounts[monsterID]++;
            } else {
                enemyIDCounts.Add(monsterID, 1);
            }
        }

        // Writes one log entry per monster kind. A count of 2 or more uses EncounterMultiEnemy, so
        // three of one kind and one of another give one multi entry with Num "3" and one single
        // entry with Num "1".
        foreach (KeyValuePair<string, int> kv in enemyIDCounts) {
            string monsterID = kv.Key;
            int count = kv.Value;

            // Each entry fills the timeline data held by log_, sets two parameters, and is added
            // with RegisterLog before the next entry is taken.
            TimelineData logData = log_.GetLogTimelineData();
            logData.PlayerID = GameSave.PlayerID;
            logData.EventType = (count >= 2 ? TimelineEventType.EncounterMultiEnemy : TimelineEventType.EncounterEnemy);
            logData.Date = DateTime.UtcNow;

            logData.ParamNum = 2;
            logData.Params[0].ParamType = TimelineParamType.EnemyName;
            logData.Params[0].Value = monsterID;
            logData.Params[1].ParamType = TimelineParamType.Num;
            logData.Params[1].Value = count.ToString();

            RegisterLog();
        }
    }

    void SetupStartTurnLog()
    {
    }

    /// <summary>
    /// Chooses the ally or enemy skill log based on the side of the acting character.
    /// </summary>
    private void SetupUseSkillLog(bool ally)
    {
        if (ally) {
            SetupAllyUseSkillLog();
        } else {
            SetupEnemyUseSkillLog();
        }
    }

    private void SetupAllyUseSkillLog()
    {
        // The skill comes from actionInfo_.skillID, and the name and ID come from GetActor(). Both
        // must point at the current action when this runs.
        SkillData skillData = DataLoader.GetData<SkillData>(actionInfo_.skillID);

        TimelineData logData = log_.GetLogTimelineData();
        logData.PlayerID = GameSave.PlayerID;
        logData.EventType = TimelineEventType.AllyUseSkill;
        logData.Date = DateTime.UtcNow;
        // Three parameters are written in a fixed order: skill ID, actor name, then actor ID.
        logData.ParamNum = 3;
        logData.Params[0].ParamType = TimelineParamType.SkillName;
        logData.Params[0].Value = skillData.ID;
        logData.Params[1].ParamType = TimelineParamType.PlayerName;
        logData.Params[1].Value = GetActor().GetActorName();
        logData.Params[2].ParamType = TimelineParamType.PlayerId;
        logData.Params[2].Value = GetActor().GetActorID();

        RegisterLog();
    }

}

}
