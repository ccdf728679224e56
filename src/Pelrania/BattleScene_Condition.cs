/*
 * Carries out the effects of the current action and answers questions about the state of both
 * parties in battle. The effect methods (HP change, magic landing, status effects, charge turns,
 * revive) read the action in progress from actionInfo_. There, targetPartyIndex 0 means the ally
 * side. Results are written to the actor, the battle log and both dungeon recorders. The query
 * methods come in ally/enemy pairs over avatarInfoes_/avatarNum_ and enemyInfoes_/enemyNum_, and
 * the general forms pick a side from a bool. Counters and index-by-order finders build on these:
 * they keep members that can act (alive and not bound) and then test their registered actions
 * against a skill type or skill-group filter.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Pelrania;

namespace Pelrania
{
    public partial class BattleScene
    {
        //================================================================
        // ダメージ/回復
        private void ApplyDamageOrHeal(IBattleActor actor, int value, bool isHeal = false, bool isConceal = false)
        {
            // A positive value heals and a negative value damages. isHeal only changes how the
            // number is displayed; the sign of value decides which way HP moves.
            int hpBefore = actor.GetBattlePower().Hp;
            // HP is capped only at MaxHp, and int.MinValue is the lower bound, so HP can fall
            // below zero. Example with MaxHp 50 and Hp 30: value +40 gives 50, value -40 gives
            // -10.
            int hpAfter = Mathf.Clamp(hpBefore + value, int.MinValue, actor.GetBattlePower().MaxHp);
            
            //HP設定
            actor.GetBattlePower().Hp = hpAfter;

            //ダメージ表示
            if (!isConceal)
            {
                // The popup shows the absolute requested value, not the change after clamping.
                // Healing 40 at 30/50 HP shows 40 even though HP only rises by 20. isConceal skips
                // both the popup and its movement, but HP is still changed.
                actor.GetBattleDamage().SetDamage(Mathf.Abs(value), isHeal);
                actor.GetBattleDamage().StartMove();
            }
        }

        //================================================================
        // 魔法着弾(属性によって音と表示エフェクト変化)
        private void ApplyMagicLanding()
        {
            // Looks up the skill of the action being resolved. Its element picks the sound and the
            // effect, and its target setting picks the all-target or single-target variant.
            SkillData skillData = DataLoader.GetData<SkillData>(actionInfo_.skillID);
            bool isForAll = skillData.Target.IsForAll();
            // Target party 0 is the ally side, so this is true when the hit lands on allies. It
            // only matters for the non-elemental sound choice below.
            bool isEnemyAttack = (actionInfo_.targetPartyIndex == 0);

            // None acts as the "no visual effect" marker. Only elemental skills replace it, so
            // non-elemental hits play a sound without an effect.
            EffectID eid = EffectID.None;

            switch(skillData.Element){
            case SkillElement.Fire:
                PlaySound("fire01");
                eid = isForAll ? EffectID.effect_FireAll : EffectID.effect_FireSingle;
                break;
            case SkillElement.Ice:
                PlaySound("SD_ICE01");
                eid = isForAll ? EffectID.effect_IceAll : EffectID.effect_IceSingle;
                break;
            case SkillElement.Lightning:
                PlaySound("SD_TBDR01");
                eid = isForAll ? EffectID.effect_ThunderAll : EffectID.effect_ThunderSingle;
                break;
            case SkillElement.Poison:
                PlaySound("SD_POISON01");
                eid = isForAll ? EffectID.effect_PoisonAll : EffectID.effect_PoisonSingle;
                break;
            case SkillElement.Mental:
                PlaySound("SD_MENTAL01");
                eid = isForAll ? EffectID.effect_MindAll : EffectID.effect_MindSingle;
                break;
            // Non-elemental and unlisted elements play only a hit sound, which differs by whether
            // the target is the ally party.
            case SkillElement.None:
            default:
                if(isEnemyAttack){
                    PlaySound("DMG01");
                } else {
                    PlaySound("hit01");
                }
                break;
            }

            if(eid != EffectID.None){
                // All-target effects are placed at the average effect position of the target
                // party. Single-target effects are placed at the current target. Rotation is zero
                // and scale comes from GetEffectScale.
                EffectManager.Play(eid, isForAll ? GetTargetPartyAverageEffectPos() : GetTargetEffectPos(), Vector3.zero, GetEffectScale());
            }
        }

        //================================================================
        // 状態異常
        private void ApplyStatusEffect(bool useEffectSuccessRate)
        {
            // Applies the skill's status effect to the current target, optionally after a success
            // roll. It then adds any per-skill extra statuses, writes the log and records the
            // result. Nothing happens for skills without a status effect.
            SkillData skillData = DataLoader.GetData<SkillData>(actionInfo_.skillID);
            // 状態異常(攻撃/魔法)
            if (skillData.HasStatusEffect())
            {
                //効果を発揮するか
                if (useEffectSuccessRate)
                {
                    //状態異常の成功率算出
                    int successRateValue = 100; //必中
                    // Without an EffectSuccessRate parameter the rate stays at 100, which is a
                    // sure hit before the attack-type ratio is applied.
                    if (skillData.HasParameter(SkillParameter.EffectSuccessRate))
                    {
                        // The rate is converted through its string form, so it has to print as a
                        // plain integer for int.Parse to accept it.
                        successRateValue = int.Parse(skillData.GetStatusEffectSuccessRate().ToString());
                    }
                    float attackTypeStatusMagnifyRatio = GetAttackTypeStatusSuccessRateMagnifyRatio();
                    // Example: a rate of 60 with a ratio of 1.5 gives 0.9. That becomes a
                    // threshold of 90 against Random.Range(0, 100), which yields 0–99, so the
                    // chance is 90%. Any product of 1.0 or more always succeeds, and 0 never does.
                    float effectSuccessRate = (successRateValue / 100.0f) * attackTypeStatusMagnifyRatio;
                    
                    //成功率で抽選し、外れたら失敗
                    bool isEffectiveButtlerGalSkill = (UnityEngine.Random.Range(0, 100) < (int)(effectSuccessRate * 100.0f));
                    // A failed roll leaves before any status is added, logged or recorded. The
                    // caller gets no signal that it failed.
                    if (!isEffectiveButtlerGalSkill)
                    {
                        return;
                    }
                }
                
                // Used for the log and the recorders: true when the status lands on the ally side.
                bool targetAlly = actionInfo_.targetPartyIndex == 0;

                //状態異常設定
                GetTargetActor().GetBattleStatus().AddStatus(skillData.CreateStatusInfo());
                //スキルIDに応じた特別設定
                {
                    // These skills add the skill's status twice. CreateStatusInfo is called once
                    // per AddStatus, so each call yields its own StatusInfo.
                    if (BattleUty.IsDoubleStatusSkillID(actionInfo_.skillID))
                    {
                        //2回行う
                        GetTargetActor().GetBattleStatus().AddStatus(skillData.CreateStatusInfo());
                    }
                    else if (actionInfo_.skillID == "skill_BreakWeapon")
                    {
                        //特攻ダウン
                        StatusInfo info1 = new StatusInfo();
                        // skill_BreakWeapon adds a second status on top of the skill's own: a
                        // one-turn Attack ParamDown. RestTurnNum starts equal to DurationTurnNum,
                        // so the status begins with its full duration.
                        info1.DurationTurnNum = 1;
                        info1.RestTurnNum = info1.DurationTurnNum;
                        info1.Effect = StatusEffect.ParamDown;
                        info1.Params.Add(SkillParameter.Stat, Parameter.Attack);
                        // Percent 100 is a fixed value written here, not read from skill data.
                        info1.Params.Add(SkillParameter.Percent, 100);//可
                        GetTargetActor().GetBattleStatus().AddStatus(info1);
                    }
                    else if (actionInfo_.skillID == "skill_AbsoluteDefense")
                    {
                        //要望追加：スキッドバウン
                        //詳細：自パーティ全体（敵ターンステップ経過無効）物攻ダウン＆防御ダウン＆特防ダウン
                        int defDownTurn = 1;
                        // The turn count for the three extra statuses comes from the skill's
                        // EffectTurns when present, and defaults to 1.
                        if (skillData.HasParameter(SkillParameter.EffectTurns)) {
                            defDownTurn = skillData.GetEffectTurns();
                        }
                        // Three iterations add three separate ParamDown statuses to the same
                        // target, each with the same duration and Percent 75.
                        for (int i = 0; i < 3; ++i)
                        {
                            StatusInfo info1 = new StatusInfo();
                            // The loop index picks the stat: 0 gives Attack, 1 gives Defense, 2
                            // gives DefenseSpell.
                            Parameter def = (i == 0) ? (Parameter.Attack) : (i == 1) ? (Parameter.Defense) : (Parameter.DefenseSpell);
                            info1.DurationTurnNum = defDownTurn;
                            info1.RestTurnNum = info1.DurationTurnNum;
                            info1.Effect = StatusEffect.ParamDown;
                            info1.Params.Add(SkillParameter.Stat, def);
                            info1.Params.Add(SkillParameter.Percent, 75);//可
                            GetTargetActor().GetBattleStatus().AddStatus(info1);
                        }
                    }
                }

                //ログ
                StatusEffect targetEffect = skillData.GetStatusEffect();
                // The extra log argument depends on the effect's category, checked in order
                // (element, stat, essence, then Cover), and the first match wins. Cover logs the
                // success-rate value, and every other effect logs null. Only the skill's own
                // effect is logged, not the extra statuses added above.
                if(targetEffect.IsPerElement()){
                    SetupStatusLog(targetAlly, targetEffect, skillData.GetEffectElement());
                } else if (targetEffect.IsPerStat()){
                    SetupStatusLog(targetAlly, targetEffect, skillData.GetParameter());
                } else if(targetEffect.IsPerEssence()){
                    SetupStatusLog(targetAlly, targetEffect, skillData.GetEssence());
                }
                else if (targetEffect == StatusEffect.Cover)
                {
                    SetupStatusLog(targetAlly, targetEffect, skillData.GetStatusEffectSuccessRate());
                }
                else {
                    SetupStatusLog(targetAlly, targetEffect, null);
                }

                // Both recorders receive the same entry. The stat or element is passed only when
                // the effect is of that category; otherwise None is passed. Keep the two calls in
                // step when changing either one.
                DungeonMng.GetInstance().Recorder.Status(targetAlly, GetTargetActor(), skillData.GetStatusEffect(), targetEffect.IsPerStat() ? skillData.GetParameter() : Parameter.None, targetEffect.IsPerElement() ? skillData.GetEffectElement() : SkillElement.None);
                DungeonMng.GetInstance().LocalRecorder.Status(targetAlly, GetTargetActor(), skillData.GetStatusEffect(), targetEffect.IsPerStat() ? skillData.GetParameter() : Parameter.None, targetEffect.IsPerElement() ? skillData.GetEffectElement() : SkillElement.None);
            }
        }
        //================================================================
        // 行動チャージ状態異常
        private void ApplyChargeTurns()
        {
            // Delays or speeds up some or all of the target's pending actions by the skill's
            // ChargeTurns. It cancels a selection that was delayed, then logs and records the
            // change. Skills without ChargeTurns do nothing.
            SkillData skillData = DataLoader.GetData<SkillData>(actionInfo_.skillID);
            if (skillData.HasParameter(SkillParameter.ChargeTurns)) // 行動チャージ状態異常
            {
                bool targetAlly = actionInfo_.targetPartyIndex == 0;
                IBattleActor target = GetTargetActor();
                // The number of actions the target has. Zero actions, or a charge of zero, skips
                // everything below.
                int actionNum = target.GetActionStatus().GetActionNum();
                // The sign decides the outcome: positive is logged as a delay and negative as a
                // haste.
                int chargeTurn = skillData.GetChargeTurns();

                if (actionNum > 0 && chargeTurn != 0)
                {
                    // 行動チャージ状態異常の影響を受けるスキル決定
                    List<int> actionArray = target.GetActionStatus().ActionInfos.Keys.ToList();
                    List<int> useActionArray = new List<int>();
                    string onlyActionSkillID = null;
                    // The magnitude of the skill's value limits how many actions are affected. Its
                    // sign is ignored.
                    int maxUseActionNum = Mathf.Abs(skillData.GetValue());
                    // A limit of zero, or one at least as large as the action count, affects every
                    // action. Example: with 3 actions, a value of 0, 3 or -5 hits all three, while
                    // 2 picks two at random.
                    if (maxUseActionNum <= 0 || maxUseActionNum >= actionNum)
                    {
                        useActionArray.AddRange(actionArray);
                    }
                    else
                    {
                        for (int i = 0; i < maxUseActionNum; ++i)
                        {
                            for (; ; )
                            {
                                // Range over actionNum indexes into the key list, so actionNum is
                                // expected to equal the number of keys. An already-chosen key is
                                // redrawn. Since fewer keys are needed than exist, an unchosen one
                                // is always left to draw.
                                int action = actionArray[UnityEngine.Random.Range(0, actionNum)];
                                if (!useActionArray.Contains(action))
                                {
                                    useActionArray.Add(action);
                                    break;
                                }
                            }
                        }
                    }

                    foreach (int actionIndex in useActionArray)
                    {
                        // Each chosen action is ticked by the negated charge. Example: chargeTurn
                        // 2 calls TickAction(idx, -2), and chargeTurn -1 calls TickAction(idx, 1).
                        target.GetActionStatus().TickAction(actionIndex, -chargeTurn);
                    }

                    // The log and the recorder name a specific skill only when exactly one action
                    // was meant to be and was affected. Otherwise onlyActionSkillID stays null.
                    if (maxUseActionNum == 1 && useActionArray.Count == 1)
                    {
                        onlyActionSkillID = target.GetActionStatus().ActionInfos[useActionArray[0]].SkillID;
                    }

                    //中止判定
                    if (chargeTurn > 0)
                    {
                        //詠唱中止の場合
                        if (target.GetActionStatus().IsActionSelect() && useActionArray.Contains(target.GetActionStatus().ActionSelectIndex))
                        {
                            // A selected action that was just delayed loses its selection. For
                            // allies, slot 0 of the status display's skill info is cleared as
                            // well. Haste never clears a selection.
                            target.GetActionStatus().ResetActionSelect();
                            if (targetAlly)
                            {
                                target.GetStatusDisplay().ResetSkillInfo(0);
                            }
                        }

                        SetupDelayLog(targetAlly, chargeTurn, onlyActionSkillID);
                        DungeonMng.GetInstance().LocalRecorder.Delay(targetAlly, target, chargeTurn, onlyActionSkillID);
                    }
                    else
                    {
                        // Haste is logged and recorded as a positive number of turns, which is why
                        // chargeTurn is negated again. Unlike status effects, charge changes go
                        // only to LocalRecorder.
                        SetupHasteLog(targetAlly, -chargeTurn, onlyActionSkillID);
                        DungeonMng.GetInstance().LocalRecorder.Haste(targetAlly, target, -chargeTurn, onlyActionSkillID);
                    }

                    //心眼
                    if (!targetAlly)
                    {
                        // Only enemy targets refresh the displayed enemy skill info, so the
                        // changed charge shows up on screen.
                        NotifyEnemySkillInfoToDisplay(target);
                    }
                }
            }
        }

        //================================================================
        // 蘇生
        private void ApplyRevive(bool ally, int index, IBattleActor actor, string skillID)
        {
            // Revives an actor and heals it by the percentage of the given skill, or of the
            // standard revive skill when no ID is given. It then logs and records the heal.
            if (string.IsNullOrEmpty(skillID))
            {
                // Falls back to the standard revive skill ID when the caller passes no skill.
                skillID = BattleUty.GetStandardReviveSkillID();//できるだけ優先度の低い蘇生スキルを使用する
            }

            // Without a Percent parameter the revive restores full HP.
            int healPercent = 100;
            SkillData data = DataLoader.GetData<SkillData>(skillID);
            if (data.HasParameter(SkillParameter.Percent)){
                healPercent = Convert.ToInt32(data.GetPercent());
            }

            // Example: MaxHp 250 and 30% give 75. The result is then held between 1 and MaxHp, so
            // a very small percentage still restores 1 HP and anything over 100% restores exactly
            // MaxHp.
            int recoverHp = (int)(((float)actor.GetBattlePower().MaxHp) * (float)healPercent / 100f);//復帰HP計算
            if (recoverHp <= 0) {
                recoverHp = 1;
            } else if (recoverHp > actor.GetBattlePower().MaxHp) {
                recoverHp = actor.GetBattlePower().MaxHp;
            }

            // HP is set to 0 first because ApplyDamageOrHeal adds to the current HP. Without this,
            // an actor left at negative HP would come back with less than recoverHp, or with none
            // at all.
            actor.GetBattlePower().Hp = 0;
            // Passes isHeal true and shows the heal popup, since isConceal keeps its default of
            // false.
            ApplyDamageOrHeal(actor, recoverHp, true);
            // The revive log comes before the heal log. The heal amount, not the revive, is what
            // goes to both recorders.
            SetupReviveLog(ally);
            SetupHealLog(ally, index, recoverHp);
            DungeonMng.GetInstance().Recorder.Heal(ally, actor, recoverHp);
            DungeonMng.GetInstance().LocalRecorder.Heal(ally, actor, recoverHp);
        }

        //================================================================
        // 生死状態
        //general
        private bool IsAlive(bool ally, int index)
        {
            // Picks the ally or enemy check from the bool. The Knockout and Vanish pairs below
            // follow the same shape, each with its own shared condition list.
            if (ally)
            {
                return IsAllyAlive(index);
            }
            return IsEnemyAlive(index);
        }
        /// <summary>
        /// Alive, knockout and vanish differ only in which global condition list is passed. What
        /// each list contains is set outside this file.
        /// </summary>
        private bool IsAllyAlive(int index)
        {
            return CheckAllyAliveState(index, g_aliveConds);
        }
        /// <summary>
        /// Same test as the ally version but public, as are most of the enemy counters below.
        /// </summary>
        public bool IsEnemyAlive(int index)
        {
            return CheckEnemyAliveState(index, g_aliveConds);
        }
        private bool IsKnockout(bool ally, int index)
        {
            if (ally)
            {
                return IsAllyKnockout(index);
            }
            return IsEnemyKnockout(index);
        }
        private bool IsAllyKnockout(int index)
        {
            return CheckAllyAliveState(index, g_knockoutConds);
        }
        private bool IsEnemyKnockout(int index)
        {
            return CheckEnemyAliveState(index, g_knockoutConds);
        }
        private bool IsVanish(bool ally, int index)
        {
            if (ally)
            {
                return IsAllyVanish(index);
            }
            return IsEnemyVanish(index);
        }
        private bool IsAllyVanish(int index)
        {
            return CheckAllyAliveState(index, g_vanishConds);
        }
        private bool IsEnemyVanish(int index)
        {
            return CheckEnemyAliveState(index, g_vanishConds);
        }

        //通常１体に対する判定
        private bool CheckAliveState(bool ally, int index, List<AliveStateCond> aliveStateConds)
        {
            // Same test as the named pairs above, but with a condition list supplied by the
            // caller.
            if (ally)
            {
                return CheckAllyAliveState(index, aliveStateConds);
            }
            return CheckEnemyAliveState(index, aliveStateConds);
        }
        private bool CheckAllyAliveState(int index, List<AliveStateCond> aliveStateConds)
        {
            // A null party array, a null condition list or an index outside 0..avatarNum_-1 all
            // give false instead of throwing.
            if(avatarInfoes_ != null && aliveStateConds != null && index >= 0 && index < avatarNum_){
                // The conditions are alternatives: the first one that matches returns true, and an
                // empty list gives false. A condition matches when its aliveState equals the
                // actor's and the actor's turn count in that state lies within the bounds. A
                // negative min or max leaves that side unbounded. Example: min 0, max 2 and a
                // count of 3 fails; max -1 would pass.
                foreach (AliveStateCond cond in aliveStateConds)
                {
                    if (avatarInfoes_[index].actor.GetBattleStatus().AliveState != cond.aliveState)
                    {
                        continue;
                    }
                    int stateTurn = avatarInfoes_[index].actor.GetBattleStatus().AliveStateTurnCount;
                    if (cond.aliveStateTurnMin >= 0 && stateTurn < cond.aliveStateTurnMin)
                    {
                        continue;
                    }
                    if (cond.aliveStateTurnMax >= 0 && stateTurn > cond.aliveStateTurnMax)
                    {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }
        private bool CheckEnemyAliveState(int index, List<AliveStateCond> aliveStateConds)
        {
            // Mirrors the ally check, with enemyInfoes_ and enemyNum_ as the bounds.
            if (enemyInfoes_ != null && aliveStateConds != null && index >= 0 && index < enemyNum_)
            {
                foreach (AliveStateCond cond in aliveStateConds)
                {
                    if (enemyInfoes_[index].actor.GetBattleStatus().AliveState != cond.aliveState)
                    {
                        continue;
                    }
                    int stateTurn = enemyInfoes_[index].actor.GetBattleStatus().AliveStateTurnCount;
                    if (cond.aliveStateTurnMin >= 0 && stateTurn < cond.aliveStateTurnMin)
                    {
                        continue;
                    }
                    if (cond.aliveStateTurnMax >= 0 && stateTurn > cond.aliveStateTurnMax)
                    {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }
        //複数パーティーに対する判定は
        // GetAllyAliveStateNum(aliveStateConds) > 0
        // GetEnemyAliveStateNum(aliveStateConds) > 0
        // と実装すること
        //================================================================
        // 状態異常
        //general
        private bool CheckStatus(bool ally, int index, StatusEffect statusID)
        {
            if (ally)
            {
                return CheckAllyStatus(index, statusID);
            }
            return CheckEnemyStatus(index, statusID);
        }
        private bool CheckAllyStatus(int index, StatusEffect statusID)
        {
            // An out-of-range index or a missing array gives false. Otherwise the answer is
            // whether the actor holds the status now.
            if(avatarInfoes_ != null && index >= 0 && index < avatarNum_){
                return avatarInfoes_[index].actor.GetBattleStatus().HasStatus(statusID);
            }
            return false;
        }
        private bool CheckEnemyStatus(int index, StatusEffect statusID)
        {
            if (enemyInfoes_ != null && index >= 0 && index < enemyNum_)
            {
                return enemyInfoes_[index].actor.GetBattleStatus().HasStatus(statusID);
            }
            return false;
        }
        //================================================================
        // 性質
        //general
        private bool CheckEssence(bool ally, int index, List<Essence> essences)
        {
            if (ally)
            {
                return CheckAllyEssence(index, essences);
            }
            return CheckEnemyEssence(index, essences);
        }
        private bool CheckAllyEssence(int index, List<Essence> essences)
        {
            // True when the actor's total essence equals any listed essence. Null or empty lists
            // and bad indices give false.
            if (avatarInfoes_ != null && essences != null && index >= 0 && index < avatarNum_)
            {
                foreach(Essence essence in essences){
                    if(GetActorTotalEssence(avatarInfoes_[index].actor) == essence){
                        return true;
                    }
                }
            }
            return false;
        }
        private bool CheckEnemyEssence(int index, List<Essence> essences)
        {
            // Mirrors the ally version for the enemy party.
            if (enemyInfoes_ != null && essences != null && index >= 0 && index < enemyNum_)
            {
                foreach (Essence essence in essences)
                {
                    if (GetActorTotalEssence(enemyInfoes_[index].actor) == essence)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        //================================================================
        // 耐性
        //general
        private bool CheckResistance(bool ally, int index, List<ResistCond> resistConds)
        {
            if (ally)
            {
                return CheckAllyResistance(index, resistConds);
            }
            return CheckEnemyResistance(index, resistConds);
        }
        private bool CheckAllyResistance(int index, List<ResistCond> resistConds)
        {
            if (avatarInfoes_ != null && resistConds != null && index >= 0 && index < avatarNum_)
            {
                foreach (ResistCond cond in resistConds)
                {
                    // The net resistance for the element is the resistance count minus the
                    // weak-point count. Example: 2 resistances and 1 weakness give 1. A negative
                    // result means more weaknesses than resistances.
                    int wRegist = GetAttackTypeResistanceNum(avatarInfoes_[index].actor, cond.skillElement) - GetAttackTypeWeakPointNum(avatarInfoes_[index].actor, cond.skillElement);
                    // int.MinValue in resistMin or resistMax means there is no bound on that side.
                    // Conditions are alternatives, and the first one that passes returns true.
                    if (cond.resistMin > int.MinValue && wRegist < cond.resistMin)
                    {
                        continue;
                    }
                    if (cond.resistMax > int.MinValue && wRegist > cond.resistMax)
                    {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }
        private bool CheckEnemyResistance(int index, List<ResistCond> resistConds)
        {
            if (enemyInfoes_ != null && resistConds != null && index >= 0 && index < enemyNum_)
            {
                foreach (ResistCond cond in resistConds)
                {
                    // Mirrors the ally check for the enemy party.
                    int wRegist = GetAttackTypeResistanceNum(enemyInfoes_[index].actor, cond.skillElement) - GetAttackTypeWeakPointNum(enemyInfoes_[index].actor, cond.skillElement);
                    if (cond.resistMin > int.MinValue && wRegist < cond.resistMin)
                    {
                        continue;
                    }
                    if (cond.resistMax > int.MinValue && wRegist > cond.resistMax)
                    {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }
        //================================================================
        // 行動
        //general
        private bool IsAllyDoableSelect(int index)
        {
            // Choosing an action is stricter than acting: confusion blocks selection but not
            // action.
            if (!IsAllyAlive(index))//生存していること
            {
                return false;
            }
            if (CheckAllyStatus(index, StatusEffect.Bind))//拘束を受けていないこと
            {
                return false;
            }
            if (CheckAllyStatus(index, StatusEffect.Confusion))//混乱を受けていないこと
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Shared filter for all the counters and finders below: the member is alive and not bound.
        /// </summary>
        private bool IsAllyDoableAction(int index)
        {
            if (!IsAllyAlive(index))//生存していること
            {
                return false;
            }
            if (CheckAllyStatus(index, StatusEffect.Bind))//拘束を受けていないこと
            {
                return false;
            }
            return true;
        }
        private bool IsEnemyDoableAction(int index)
        {
            // Enemies have no selection check here, only this action check.
            if (!IsEnemyAlive(index))//生存していること
            {
                return false;
            }
            if (CheckEnemyStatus(index, StatusEffect.Bind))//拘束を受けていないこと
            {
                return false;
            }
            return true;
        }
        private bool IsAllyBeableTarget(int index, List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null, List<ResistCond> resistConds = null)
        {
            // A null list skips its filter. Every supplied filter must pass, so the kinds are
            // combined with AND, while the entries within each list are alternatives. With all
            // three lists null the result is true without any index check.
            if (aliveStateConds != null && !CheckAllyAliveState(index, aliveStateConds)) {
                return false;
            }
            if (essences != null && !CheckAllyEssence(index, essences)) {
                return false;
            }
            if (resistConds != null && !CheckAllyResistance(index, resistConds)) {
                return false;
            }
            return true;
        }
        private bool IsEnemyBeableTarget(int index, List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null, List<ResistCond> resistConds = null)
        {
            // Mirrors the ally version for enemies.
            if (aliveStateConds != null && !CheckEnemyAliveState(index, aliveStateConds)) {
                return false;
            }
            if (essences != null && !CheckEnemyEssence(index, essences)) {
                return false;
            }
            if (resistConds != null && !CheckEnemyResistance(index, resistConds)) {
                return false;
            }
            return true;
        }
        private bool IsCurrentTargetValid(List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null, List<ResistCond> resistConds = null)
        {
            // The target's side comes from actionInfo_, with party 0 as the allies, and its slot
            // from targetCharaIndex.
            if(actionInfo_.targetPartyIndex == 0){
                return IsAllyBeableTarget(actionInfo_.targetCharaIndex, aliveStateConds, essences, resistConds);
            }
            return IsEnemyBeableTarget(actionInfo_.targetCharaIndex, aliveStateConds, essences, resistConds);
        }
        //全体に対する判定
        private int GetAllyAliveNum()
        {
            // Party-wide counts are the number of members that pass the single-member check with
            // the matching global list.
            return GetAllyAliveStateNum(g_aliveConds);
        }
        private int GetAllyKnockoutNum()
        {
            return GetAllyAliveStateNum(g_knockoutConds);
        }
        private int GetAllyVanishNum()
        {
            return GetAllyAliveStateNum(g_vanishConds);
        }
        public int GetAllyFleeNum()
        {
            return GetAllyAliveStateNum(g_fleeConds);
        }
        /// <summary>
        /// The default null list makes every check false, so calling this without a list returns 0.
        /// </summary>
        private int GetAllyAliveStateNum(List<AliveStateCond> aliveStateConds = null)
        {
            int aliveNum = 0;
            for (int i = 0; i < avatarNum_; ++i)
            {
                if (CheckAllyAliveState(i, aliveStateConds))
                {
                    aliveNum++;
                }
            }
            return aliveNum;
        }
        public int GetEnemyAliveNum()
        {
            return GetEnemyAliveStateNum(g_aliveConds);
        }
        public int GetEnemyKnockoutNum()
        {
            return GetEnemyAliveStateNum(g_knockoutConds);
        }
        public int GetEnemyVanishNum()
        {
            return GetEnemyAliveStateNum(g_vanishConds);
        }
        public int GetEnemyFleeNum()
        {
            return GetEnemyAliveStateNum(g_fleeConds);
        }
        /// <summary>
        /// Unlike the ally version, there is no default list.
        /// </summary>
        private int GetEnemyAliveStateNum(List<AliveStateCond> aliveStateConds)
        {
            int aliveNum = 0;
            for (int i = 0; i < enemyNum_; ++i)
            {
                if (CheckEnemyAliveState(i, aliveStateConds))
                {
                    aliveNum++;
                }
            }
            return aliveNum;
        }
        private int GetAllyDoableActionNum()
        {
            // Counts members that are alive and not bound, without looking at their actions.
            int allyDoingActionNum = 0;
            for (int i = 0; i < avatarNum_; ++i)
            {
                if (IsAllyDoableAction(i))
                {
                    allyDoingActionNum++;
                }
            }
            return allyDoingActionNum;
        }
        private int GetEnemyDoableActionNum()
        {
            int enemyDoingActionNum = 0;
            for (int i = 0; i < enemyNum_; ++i)
            {
                if (IsEnemyDoableAction(i))
                {
                    enemyDoingActionNum++;
                }
            }
            return enemyDoingActionNum;
        }
        /// <summary>
        /// Counts members that pass the action filter and also hold at least one executable action
        /// in an allowed skill group. A null group list allows every group.
        /// </summary>
        private int GetAllyExecutableActionNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            int allyDoingActionNum = 0;
            for (int i = 0; i < avatarNum_; ++i)
            {
                if (!IsAllyDoableAction(i))
                {
                    continue;
                }
                int actionIndex;
                if (IsActorExecutableAction(avatarInfoes_[i].actor, out actionIndex, skillGroups))
                {
                    allyDoingActionNum++;
                }
            }
            return allyDoingActionNum;
        }
        private int GetEnemyExecutableActionNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            int enemyDoingActionNum = 0;
            for (int i = 0; i < enemyNum_; ++i)
            {
                if (!IsEnemyDoableAction(i))
                {
                    continue;
                }
                int actionIndex;
                if (IsActorExecutableAction(enemyInfoes_[i].actor, out actionIndex, skillGroups))
                {
                    enemyDoingActionNum++;
                }
            }
            return enemyDoingActionNum;
        }
        /// <summary>
        /// Returns the party slot of the index-th qualifying member, counting from 0, and gives
        /// that member's first qualifying action through _skillIndex. Example: if only slots 0 and
        /// 2 qualify, index 1 returns 2. With too few qualifying members it returns -1, and
        /// _skillIndex is 0.
        /// </summary>
        private int GetAllyExecutableActionIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            int allyDoingActionIndex = 0;
            for (int i = 0; i < avatarNum_; ++i)
            {
                if (!IsAllyDoableAction(i))
                {
                    continue;
                }
                // _skillIndex is overwritten for every qualifying member. It holds the right value
                // only for the member that is returned.
                if (IsActorExecutableAction(avatarInfoes_[i].actor, out _skillIndex, skillGroups))
                {
                    if (allyDoingActionIndex == index)
                    {
                        return i;
                    }
                    allyDoingActionIndex++;
                }
            }
            _skillIndex = 0;
            return -1;
        }
        /// <summary>
        /// Mirrors the ally finder over the enemy party.
        /// </summary>
        private int GetEnemyExecutableActionIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            int enemyDoingActionIndex = 0;
            for (int i = 0; i < enemyNum_; ++i)
            {
                if (!IsEnemyDoableAction(i))
                {
                    continue;
                }
                if (IsActorExecutableAction(enemyInfoes_[i].actor, out _skillIndex, skillGroups))
                {
                    if (enemyDoingActionIndex == index)
                    {
                        return i;
                    }
                    enemyDoingActionIndex++;
                }
            }
            _skillIndex = 0;
            return -1;
        }
        private bool IsActorExecutableAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            // Takes the first executable action in the dictionary's key order whose skill group is
            // allowed.
            foreach (int skillIndex in actor.GetActionStatus().ActionInfos.Keys)
            {
                if (actor.GetActionStatus().IsActionExecutable(skillIndex))
                {
                    if (skillGroups != null && !skillGroups.Contains(BattleUty.GetSkillGroup(actor.GetActionStatus().ActionInfos[skillIndex].SkillID)))
                    {
                        continue;
                    }
                    _skillIndex = skillIndex;
                    return true;
                }
            }
            // 0 is also returned when nothing qualifies, and 0 can be a real action key, so
            // callers must check the bool.
            _skillIndex = 0;
            return false;
        }
        /// <summary>
        /// The wrappers below only fix the skill type: Attack, Magic, Heal, Buff for Enhance,
        /// Status for Enfeeble and Collect.
        /// </summary>
        private int GetAllyExecutableAttackNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeNum(SkillType.Attack, skillGroups);
        }
        private int GetEnemyExecutableAttackNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeNum(SkillType.Attack, skillGroups);
        }
        private int GetAllyExecutableAttackIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeIndexByOrderInParty(SkillType.Attack, index, out _skillIndex, skillGroups);
        }
        private int GetEnemyExecutableAttackIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeIndexByOrderInParty(SkillType.Attack, index, out _skillIndex, skillGroups);
        }
        private int GetAllyExecutableMagicAttackNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeNum(SkillType.Magic, skillGroups);
        }
        private int GetEnemyExecutableMagicAttackNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeNum(SkillType.Magic, skillGroups);
        }
        private int GetAllyExecutableMagicAttackIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeIndexByOrderInParty(SkillType.Magic, index, out _skillIndex, skillGroups);
        }
        private int GetEnemyExecutableMagicAttackIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeIndexByOrderInParty(SkillType.Magic, index, out _skillIndex, skillGroups);
        }
        private int GetAllyExecutableHealNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeNum(SkillType.Heal, skillGroups);
        }
        private int GetEnemyExecutableHealNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeNum(SkillType.Heal, skillGroups);
        }
        private int GetAllyExecutableHealIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeIndexByOrderInParty(SkillType.Heal, index, out _skillIndex, skillGroups);
        }
        private int GetEnemyExecutableHealIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeIndexByOrderInParty(SkillType.Heal, index, out _skillIndex, skillGroups);
        }
        private int GetAllyExecutableEnhanceNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeNum(SkillType.Buff, skillGroups);
        }
        private int GetEnemyExecutableEnhanceNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeNum(SkillType.Buff, skillGroups);
        }
        private int GetAllyExecutableEnhanceIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeIndexByOrderInParty(SkillType.Buff, index, out _skillIndex, skillGroups);
        }
        private int GetEnemyExecutableEnhanceIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeIndexByOrderInParty(SkillType.Buff, index, out _skillIndex, skillGroups);
        }
        private int GetAllyExecutableEnfeebleNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeNum(SkillType.Status, skillGroups);
        }
        private int GetEnemyExecutableEnfeebleNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeNum(SkillType.Status, skillGroups);
        }
        private int GetAllyExecutableEnfeebleIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeIndexByOrderInParty(SkillType.Status, index, out _skillIndex, skillGroups);
        }
        private int GetEnemyExecutableEnfeebleIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeIndexByOrderInParty(SkillType.Status, index, out _skillIndex, skillGroups);
        }
        private int GetAllyExecutableCollectNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeNum(SkillType.Collect, skillGroups);
        }
        private int GetEnemyExecutableCollectNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeNum(SkillType.Collect, skillGroups);
        }
        private int GetAllyExecutableCollectIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetAllyExecutableTypeIndexByOrderInParty(SkillType.Collect, index, out _skillIndex, skillGroups);
        }
        private int GetEnemyExecutableCollectIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            return GetEnemyExecutableTypeIndexByOrderInParty(SkillType.Collect, index, out _skillIndex, skillGroups);
        }
        /// <summary>
        /// Same counting as GetAllyExecutableActionNum, but each member is tested with
        /// IsActorExecutableTypeAction for one skill type.
        /// </summary>
        private int GetAllyExecutableTypeNum(SkillType skillType, List<BattleUty.SkillGroup> skillGroups = null)
        {
            int allyDoingActionNum = 0;
            for (int i = 0; i < avatarNum_; ++i)
            {
                if (!IsAllyDoableAction(i))
                {
                    continue;
                }
                int actionIndex;
                if (IsActorExecutableTypeAction(avatarInfoes_[i].actor, skillType, out actionIndex, skillGroups))
                {
                    allyDoingActionNum++;
                }
            }
            return allyDoingActionNum;
        }
        private int GetEnemyExecutableTypeNum(SkillType skillType, List<BattleUty.SkillGroup> skillGroups = null)
        {
            int enemyDoingActionNum = 0;
            for (int i = 0; i < enemyNum_; ++i)
            {
                if (!IsEnemyDoableAction(i))
                {
                    continue;
                }
                int actionIndex;
                if (IsActorExecutableTypeAction(enemyInfoes_[i].actor, skillType, out actionIndex, skillGroups))
                {
                    enemyDoingActionNum++;
                }
            }
            return enemyDoingActionNum;
        }
        /// <summary>
        /// The type-filtered form of the index-by-order finder. It also returns -1 and 0 when fewer
        /// than index+1 members qualify.
        /// </summary>
        private int GetAllyExecutableTypeIndexByOrderInParty(SkillType skillType, int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            int allyDoingActionIndex = 0;
            for (int i = 0; i < avatarNum_; ++i)
            {
                if (!IsAllyDoableAction(i))
                {
                    continue;
                }
                if (IsActorExecutableTypeAction(avatarInfoes_[i].actor, skillType, out _skillIndex, skillGroups))
                {
                    if (allyDoingActionIndex == index)
                    {
                        return i;
                    }
                    allyDoingActionIndex++;
                }
            }
            _skillIndex = 0;
            return -1;
        }
        /// <summary>
        /// Mirrors the ally type finder for the enemy party.
        /// </summary>
        private int GetEnemyExecutableTypeIndexByOrderInParty(SkillType skillType, int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
        {
            int enemyDoingActionIndex = 0;
            for (int i = 0; i < enemyNum_; ++i)
            {
                if (!IsEnemyDoableAction(i))
                {
                    continue;
                }
                if (IsActorExecutableTypeAction(enemyInfoes_[i].actor, skillType, out _skillIndex, skillGroups))
                {
                    if (enemyDoingActionIndex == index)
                    {
                        return i;
                    }
                    enemyDoingActionIndex++;
                }
            }
            _skillIndex = 0;
            return -1;
        }
        /// <summary>
        /// Counts members that pass the action filter and for which IsActorExecutableReviveAction
        /// reports an executable revive action in an allowed group.
        /// </summary>
        private int GetAllyExecutableReviveNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            int allyDoingActionNum = 0;
            for (int i = 0; i < avatarNum_; ++i)
            {
                if (!IsAllyDoableAction(i))
                {
                    continue;
                }
                int actionIndex;
                if (IsActorExecutableReviveAction(avatarInfoes_[i].actor, out actionIndex, skillGroups))
                {
                    allyDoingActionNum++;
                }
            }
            return allyDoingActionNum;
        }
        /// <summary>
        /// Mirrors the ally revive count for the enemy party.
        /// </summary>
        private int GetEnemyExecutableReviveNum(List<BattleUty.SkillGroup> skillGroups = null)
        {
            int enemyDoingActionNum = 0;
            for (int i = 0; i < enemyNum_; ++i)
            {
                if (!IsEnemyDoableAction(i))
                {
                    continue;
                }
                int actionIndex;
                if (IsActorExecutableReviveAction(enemyInfoes_[i].actor, out actionIndex, skillGroups))
                {
                    enemyDoingActionNum++;
                }
            }
            return enemyDoingActionNum;
        }
    }
}
