/*
 * Builds battle timeline log entries for each kind of battle event and passes them to log_ for
 * registration. Each builder takes the entry object from log_.GetLogTimelineData() and stamps it
 * with GameSave.PlayerID, an event type and the current UTC time. It then sets ParamNum, fills
 * Params from slot 0 upward and calls RegisterLog, which registers only when IsLogSkip() is false.
 * Most events have an ally and an enemy builder, chosen by a bool dispatcher. Actors are found
 * through actionInfo_ (acting or target slot), an explicit index, avatarInfoes_ or enemyInfoes_. A
 * final helper copies an enemy's action list onto its status display.
 */
using UnityEngine;
using System;
using System.Linq;

namespace Pelrania
{
    //アクションログを登録する処理 
    public partial class BattleScene
    {
        //敵が技を使用した情報の登録
        private void SetupEnemyUseSkillLog()
        {
            // Builds the entry for an enemy using a skill. The skill ID from actionInfo_ is looked
            // up through DataLoader, and the loaded record's ID is what gets stored. The acting
            // enemy comes from GetActor() and its slot from actionInfo_.charaIndex, so actionInfo_
            // must already describe the current action when this runs.
            SkillData skillData = DataLoader.GetData<SkillData>(actionInfo_.skillID);
            // The entry is filled in place on the object log_ hands out; RegisterLog at the end
            // passes no entry along, so every field must be set before that call.
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.EnemyUseSkill;
            // Stamped in UTC at the moment the entry is built.
            timelineData.Date = System.DateTime.UtcNow;
            // ParamNum is the count of Params slots that belong to this entry; here slots 0 to 2
            // are filled.
            timelineData.ParamNum = 3;
            timelineData.Params[0].ParamType = TimelineParamType.SkillName;
            timelineData.Params[0].Value = skillData.ID;
            timelineData.Params[1].ParamType = TimelineParamType.EnemyName;
            // For enemies the actor ID is stored under the EnemyName type; no display name is
            // read, unlike the ally builders, which store GetActorName() as well.
            timelineData.Params[1].Value = GetActor().GetActorID();
            timelineData.Params[2].ParamType = TimelineParamType.EnemyIndex;
            // The slot number is stored as its decimal string, e.g. charaIndex 2 becomes "2",
            // because every Params value is a string.
            timelineData.Params[2].Value = actionInfo_.charaIndex.ToString();
            RegisterLog();
        }

        //無効な技を使用した情報の登録
        private void SetupInvalidSkillLog(bool ally)
        {
            // True selects the ally builder and false the enemy builder; both read the acting
            // actor through GetActor(), not the target.
            if (ally)
            {
                SetupAllyInvalidSkillLog();
            }
            else
            {
                SetupEnemyInvalidSkillLog();
            }
        }
        /// <summary>
        /// Ally form: two parameters, the acting actor's display name then its ID, with no slot
        /// number.
        /// </summary>
        private void SetupAllyInvalidSkillLog()
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.AllyInvalidSkill;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 2;
            timelineData.Params[0].ParamType = TimelineParamType.PlayerName;
            timelineData.Params[0].Value = GetActor().GetActorName();
            timelineData.Params[1].ParamType = TimelineParamType.PlayerId;
            timelineData.Params[1].Value = GetActor().GetActorID();
            RegisterLog();
        }
        /// <summary>
        /// Enemy form: two parameters, the acting enemy's ID under EnemyName and its slot from
        /// actionInfo_.charaIndex.
        /// </summary>
        private void SetupEnemyInvalidSkillLog()
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.EnemyInvalidSkill;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 2;
            timelineData.Params[0].ParamType = TimelineParamType.EnemyName;
            timelineData.Params[0].Value = GetActor().GetActorID();
            timelineData.Params[1].ParamType = TimelineParamType.EnemyIndex;
            timelineData.Params[1].Value = actionInfo_.charaIndex.ToString();
            RegisterLog();
        }

        //ダメージの情報の登録
        private void SetupDamageLog(bool ally, int index, int damage)
        {
            // Damage takes the hit actor's index from the caller, so the logged actor is chosen by
            // the caller rather than read from actionInfo_.
            if (ally)
            {
                SetupAllyDamageLog(index, damage);
            }
            else
            {
                SetupEnemyDamageLog(index, damage);
            }
        }
        /// <summary>
        /// The damage amount goes in slot 0 as a string, e.g. 35 becomes "35". The actor is
        /// resolved with GetActorByIndex(0, index); the first argument is 0 in every ally builder
        /// that uses that method.
        /// </summary>
        private void SetupAllyDamageLog(int index, int damage)
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.AllyDamage;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 3;
            timelineData.Params[0].ParamType = TimelineParamType.Damage;
            timelineData.Params[0].Value = damage.ToString();
            timelineData.Params[1].ParamType = TimelineParamType.PlayerName;
            // GetActorByIndex is called twice with the same arguments, once for the name and once
            // for the ID.
            timelineData.Params[1].Value = GetActorByIndex(0, index).GetActorName();
            timelineData.Params[2].ParamType = TimelineParamType.PlayerId;
            timelineData.Params[2].Value = GetActorByIndex(0, index).GetActorID();
            RegisterLog();
        }
        /// <summary>
        /// Same layout as the ally damage entry, but the actor is resolved with GetActorByIndex(1,
        /// index) and slot 2 holds the enemy's slot number instead of its ID's companion name.
        /// </summary>
        private void SetupEnemyDamageLog(int index, int damage)
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.EnemyDamage;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 3;
            timelineData.Params[0].ParamType = TimelineParamType.Damage;
            timelineData.Params[0].Value = damage.ToString();
            timelineData.Params[1].ParamType = TimelineParamType.EnemyName;
            timelineData.Params[1].Value = GetActorByIndex(1, index).GetActorID();
            timelineData.Params[2].ParamType = TimelineParamType.EnemyIndex;
            // The stored slot is the parameter itself, so an entry for index 1 records "1"
            // whatever actionInfo_ currently holds.
            timelineData.Params[2].Value =index.ToString();
            RegisterLog();
        }

        //ミスした際の情報の登録
        private void SetupMissLog(bool Ally)
        {
            // Miss entries name the target of the current action, read through GetTargetActor(),
            // not the actor who acted.
            if (Ally)
            {
                SetupAllyMissLog();
            }
            else
            {
                SetupEnemyMissLog();
            }
        }
        /// <summary>
        /// Two parameters: the target's display name and its ID.
        /// </summary>
        private void SetupAllyMissLog()
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.AllyMiss;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 2;
            timelineData.Params[0].ParamType = TimelineParamType.PlayerName;
            timelineData.Params[0].Value = GetTargetActor().GetActorName();
            timelineData.Params[1].ParamType = TimelineParamType.PlayerId;
            timelineData.Params[1].Value = GetTargetActor().GetActorID();
            RegisterLog();
        }
        /// <summary>
        /// The enemy ID comes from GetTargetActor() while the slot number is read separately from
        /// actionInfo_.targetCharaIndex.
        /// </summary>
        private void SetupEnemyMissLog()
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.EnemyMiss;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 2;
            timelineData.Params[0].ParamType = TimelineParamType.EnemyName;
            timelineData.Params[0].Value = GetTargetActor().GetActorID();
            timelineData.Params[1].ParamType = TimelineParamType.EnemyIndex;
            timelineData.Params[1].Value = actionInfo_.targetCharaIndex.ToString();
            RegisterLog();
        }

        //回復した場合の情報の登録
        private void SetupHealLog(bool ally, int index, int heal)
        {
            // Like damage, heal takes the healed actor's index from the caller.
            if (ally)
            {
                SetupAllyHealLog(index, heal);
            }
            else
            {
                SetupEnemyHealLog(index, heal);
            }
        }
        /// <summary>
        /// Mirrors the ally damage layout with the amount under the Life type, e.g. heal 20 gives
        /// ParamType Life and Value "20" in slot 0.
        /// </summary>
        private void SetupAllyHealLog(int index, int heal)
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.AllyHeal;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 3;
            timelineData.Params[0].ParamType = TimelineParamType.Life;
            timelineData.Params[0].Value = heal.ToString();
            timelineData.Params[1].ParamType = TimelineParamType.PlayerName;
            timelineData.Params[1].Value = GetActorByIndex(0, index).GetActorName();
            timelineData.Params[2].ParamType = TimelineParamType.PlayerId;
            timelineData.Params[2].Value = GetActorByIndex(0, index).GetActorID();
            RegisterLog();
        }
        /// <summary>
        /// Enemy heal: Life amount, enemy ID from GetActorByIndex(1, index), and the index as a
        /// string.
        /// </summary>
        private void SetupEnemyHealLog(int index, int heal)
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.EnemyHeal;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 3;
            timelineData.Params[0].ParamType = TimelineParamType.Life;
            timelineData.Params[0].Value = heal.ToString();
            timelineData.Params[1].ParamType = TimelineParamType.EnemyName;
            timelineData.Params[1].Value = GetActorByIndex(1, index).GetActorID();
            timelineData.Params[2].ParamType = TimelineParamType.EnemyIndex;
            timelineData.Params[2].Value = index.ToString();
            RegisterLog();
        }

        //吸収した場合の情報の登録
        private void SetupAbsorbLog(bool ally, int index, int heal)
        {
            // Absorb has its own builders, but they write the same event types and the same three
            // parameters as the heal builders.
            if (ally)
            {
                SetupAllyAbsorbLog(index, heal);
            }
            else
            {
                SetupEnemyAbsorbLog(index, heal);
            }
        }
        private void SetupAllyAbsorbLog(int index, int heal)
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            // Event type is AllyHeal, the same as in SetupAllyHealLog, with a matching parameter
            // layout.
            timelineData.EventType = TimelineEventType.AllyHeal;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 3;
            timelineData.Params[0].ParamType = TimelineParamType.Life;
            timelineData.Params[0].Value = heal.ToString();
            timelineData.Params[1].ParamType = TimelineParamType.PlayerName;
            timelineData.Params[1].Value = GetActorByIndex(0, index).GetActorName();
            timelineData.Params[2].ParamType = TimelineParamType.PlayerId;
            timelineData.Params[2].Value = GetActorByIndex(0, index).GetActorID();
            RegisterLog();
        }
        private void SetupEnemyAbsorbLog(int index, int heal)
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            // Event type is EnemyHeal, the same as in SetupEnemyHealLog.
            timelineData.EventType = TimelineEventType.EnemyHeal;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 3;
            timelineData.Params[0].ParamType = TimelineParamType.Life;
            timelineData.Params[0].Value = heal.ToString();
            timelineData.Params[1].ParamType = TimelineParamType.EnemyName;
            timelineData.Params[1].Value = GetActorByIndex(1, index).GetActorID();
            timelineData.Params[2].ParamType = TimelineParamType.EnemyIndex;
            timelineData.Params[2].Value = index.ToString();
            RegisterLog();
        }

        //状態異常にかかった場合の情報の登録
        private void SetupStatusLog(bool ally, StatusEffect statusID, object statusParam = null)
        {
            // statusParam defaults to null; when it is non-null, whichever side's builder runs
            // appends it as a fourth parameter.
            if (ally)
            {
                SetupAllyStatusLog(statusID, statusParam);
            }
            else
            {
                SetupEnemyStatusLog(statusID, statusParam);
            }
        }
        /// <summary>
        /// Status entries start with three parameters: the status effect as text, then the target's
        /// name and ID.
        /// </summary>
        private void SetupAllyStatusLog(StatusEffect statusID, object statusParam = null)
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.AllyStatus;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 3;
            timelineData.Params[0].ParamType = TimelineParamType.StatusName;
            // ToString on the StatusEffect enum stores the value as text rather than as a number.
            timelineData.Params[0].Value = statusID.ToString();
            timelineData.Params[1].ParamType = TimelineParamType.PlayerName;
            timelineData.Params[1].Value = GetTargetActor().GetActorName();
            timelineData.Params[2].ParamType = TimelineParamType.PlayerId;
            timelineData.Params[2].Value = GetTargetActor().GetActorID();
            // Optional fourth parameter: ParamNum goes from 3 to 4 and slot 3 gets
            // statusParam.ToString(), e.g. a boxed int 5 is stored as "5". With null, ParamNum
            // stays 3 and slot 3 is left untouched.
            if (statusParam != null)
            {
                timelineData.ParamNum++;
                timelineData.Params[3].ParamType = TimelineParamType.StatusParameter;
                timelineData.Params[3].Value = statusParam.ToString();
            }
            RegisterLog();
        }
        /// <summary>
        /// Enemy status entry: status text, target enemy ID and targetCharaIndex, plus the same
        /// optional fourth slot.
        /// </summary>
        private void SetupEnemyStatusLog(StatusEffect statusID, object statusParam = null)
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.EnemyStatus;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 3;
            timelineData.Params[0].ParamType = TimelineParamType.StatusName;
            timelineData.Params[0].Value = statusID.ToString();
            timelineData.Params[1].ParamType = TimelineParamType.EnemyName;
            timelineData.Params[1].Value = GetTargetActor().GetActorID();
            timelineData.Params[2].ParamType = TimelineParamType.EnemyIndex;
            timelineData.Params[2].Value = actionInfo_.targetCharaIndex.ToString();
            // Same rule as the ally status builder: non-null statusParam raises ParamNum to 4 and
            // fills slot 3.
            if (statusParam != null)
            {
                timelineData.ParamNum++;
                timelineData.Params[3].ParamType = TimelineParamType.StatusParameter;
                timelineData.Params[3].Value = statusParam.ToString();
            }
            RegisterLog();
        }

        //状態異常が失敗した場合の情報の登録
        private void SetupStatusMissLog(bool ally)
        {
            // Failed status attempts get no event type of their own; both sides hand off to the
            // miss builders.
            if (ally)
            {
                SetupAllyStatusMissLog();
            }
            else
            {
                SetupEnemyStatusMissLog();
            }
        }
        private void SetupAllyStatusMissLog()
        {
            // Writes an AllyMiss entry naming the current target.
            SetupAllyMissLog();
        }
        private void SetupEnemyStatusMissLog()
        {
            // Writes an EnemyMiss entry with the target enemy's ID and targetCharaIndex.
            SetupEnemyMissLog();
        }

        //蘇生した場合の情報の登録
        private void SetupReviveLog(bool ally)
        {
            // Revive entries name the revived actor through GetTargetActor().
            if (ally)
            {
                SetupAllyReviveLog();
            }
            else
            {
                SetupEnemyReviveLog();
            }
        }
        /// <summary>
        /// Two parameters: target name and ID.
        /// </summary>
        private void SetupAllyReviveLog()
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.AllyRevive;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 2;
            timelineData.Params[0].ParamType = TimelineParamType.PlayerName;
            timelineData.Params[0].Value = GetTargetActor().GetActorName();
            timelineData.Params[1].ParamType = TimelineParamType.PlayerId;
            timelineData.Params[1].Value = GetTargetActor().GetActorID();
            RegisterLog();
        }
        /// <summary>
        /// Two parameters: target enemy ID and targetCharaIndex.
        /// </summary>
        private void SetupEnemyReviveLog()
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.EnemyRevive;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 2;
            timelineData.Params[0].ParamType = TimelineParamType.EnemyName;
            timelineData.Params[0].Value = GetTargetActor().GetActorID();
            timelineData.Params[1].ParamType = TimelineParamType.EnemyIndex;
            timelineData.Params[1].Value = actionInfo_.targetCharaIndex.ToString();
            RegisterLog();
        }

        //速度が上がった場合の情報の登録
        private void SetupHasteLog(bool ally, int turnNum, string skillID = null)
        {
            // turnNum is stored as a Num parameter; skillID is optional and defaults to null.
            if (ally)
            {
                SetupAllyHasteLog(turnNum, skillID);
            }
            else
            {
                SetupEnemyHasteLog(turnNum, skillID);
            }
        }
        /// <summary>
        /// Haste entry: turn count in slot 0, then the target's name and ID; a skill parameter is
        /// added only when a skill ID is given.
        /// </summary>
        private void SetupAllyHasteLog(int turnNum, string skillID)
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.AllyHaste;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 3;
            timelineData.Params[0].ParamType = TimelineParamType.Num;
            timelineData.Params[0].Value = turnNum.ToString();
            timelineData.Params[1].ParamType = TimelineParamType.PlayerName;
            timelineData.Params[1].Value = GetTargetActor().GetActorName();
            timelineData.Params[2].ParamType = TimelineParamType.PlayerId;
            timelineData.Params[2].Value = GetTargetActor().GetActorID();
            // IsNullOrEmpty makes both null and "" skip the skill slot, leaving ParamNum at 3.
            // With a skill ID, ParamNum becomes 4 and slot 3 holds the loaded skill's ID.
            if (!string.IsNullOrEmpty(skillID))
            {
                // The DataLoader lookup runs only on this branch, and what is stored is the ID
                // read back from the loaded record.
                SkillData skillData = DataLoader.GetData<SkillData>(skillID);
                timelineData.ParamNum++;
                timelineData.Params[3].ParamType = TimelineParamType.SkillName;
                timelineData.Params[3].Value = skillData.ID;
            }
            RegisterLog();
        }
        /// <summary>
        /// Enemy haste entry: turn count, target enemy ID and targetCharaIndex, plus the same
        /// optional skill slot.
        /// </summary>
        private void SetupEnemyHasteLog(int turnNum, string skillID)
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.EnemyHaste;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 3;
            timelineData.Params[0].ParamType = TimelineParamType.Num;
            timelineData.Params[0].Value = turnNum.ToString();
            timelineData.Params[1].ParamType = TimelineParamType.EnemyName;
            timelineData.Params[1].Value = GetTargetActor().GetActorID();
            timelineData.Params[2].ParamType = TimelineParamType.EnemyIndex;
            timelineData.Params[2].Value = actionInfo_.targetCharaIndex.ToString();
            // Example: turnNum 2 with no skill gives ParamNum 3 and values "2", the enemy ID and
            // the slot; with a skill ID, ParamNum is 4.
            if (!string.IsNullOrEmpty(skillID))
            {
                SkillData skillData = DataLoader.GetData<SkillData>(skillID);
                timelineData.ParamNum++;
                timelineData.Params[3].ParamType = TimelineParamType.SkillName;
                timelineData.Params[3].Value = skillData.ID;
            }
            RegisterLog();
        }

        //速度が下がった場合の情報の登録
        private void SetupDelayLog(bool ally, int turnNum, string skillID = null)
        {
            // Delay mirrors haste in its parameters and optional skill; only the event types
            // differ.
            if (ally)
            {
                SetupAllyDelayLog(turnNum, skillID);
            }
            else
            {
                SetupEnemyDelayLog(turnNum, skillID);
            }
        }
        /// <summary>
        /// Turn count, target name and ID, with the skill in slot 3 when given.
        /// </summary>
        private void SetupAllyDelayLog(int turnNum, string skillID)
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.AllyDelay;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 3;
            timelineData.Params[0].ParamType = TimelineParamType.Num;
            timelineData.Params[0].Value = turnNum.ToString();
            timelineData.Params[1].ParamType = TimelineParamType.PlayerName;
            timelineData.Params[1].Value = GetTargetActor().GetActorName();
            timelineData.Params[2].ParamType = TimelineParamType.PlayerId;
            timelineData.Params[2].Value = GetTargetActor().GetActorID();
            // Same null-or-empty rule as haste: ParamNum rises from 3 to 4 only when a skill ID is
            // given.
            if (!string.IsNullOrEmpty(skillID))
            {
                SkillData skillData = DataLoader.GetData<SkillData>(skillID);
                timelineData.ParamNum++;
                timelineData.Params[3].ParamType = TimelineParamType.SkillName;
                timelineData.Params[3].Value = skillData.ID;
            }
            RegisterLog();
        }
        /// <summary>
        /// Enemy delay entry, built like the enemy haste entry.
        /// </summary>
        private void SetupEnemyDelayLog(int turnNum, string skillID)
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.EnemyDelay;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 3;
            timelineData.Params[0].ParamType = TimelineParamType.Num;
            timelineData.Params[0].Value = turnNum.ToString();
            timelineData.Params[1].ParamType = TimelineParamType.EnemyName;
            timelineData.Params[1].Value = GetTargetActor().GetActorID();
            timelineData.Params[2].ParamType = TimelineParamType.EnemyIndex;
            timelineData.Params[2].Value = actionInfo_.targetCharaIndex.ToString();
            if (!string.IsNullOrEmpty(skillID))
            {
                SkillData skillData = DataLoader.GetData<SkillData>(skillID);
                timelineData.ParamNum++;
                timelineData.Params[3].ParamType = TimelineParamType.SkillName;
                timelineData.Params[3].Value = skillData.ID;
            }
            RegisterLog();
        }

        //経験値を収集した場合の情報の登録
        private void SetupCollectExpLog(bool ally, int experience, bool additional)
        {
            // The additional flag picks between the plain and additional collect-experience event
            // types; the amount and target are recorded the same way in both.
            if (ally)
            {
                SetupAllyCollectExpLog(experience, additional);
            }
            else
            {
                SetupEnemyCollectExpLog(experience, additional);
            }
        }
        /// <summary>
        /// Experience amount in slot 0 as Num, then the target's name and ID.
        /// </summary>
        private void SetupAllyCollectExpLog(int experience, bool additional)
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            // Example: additional true with experience 12 gives AllyAdditionalCollectExp and
            // Params[0].Value "12"; false gives AllyCollectExp with the same parameters.
            timelineData.EventType = additional ? TimelineEventType.AllyAdditionalCollectExp : TimelineEventType.AllyCollectExp;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 3;
            timelineData.Params[0].ParamType = TimelineParamType.Num;
            timelineData.Params[0].Value = experience.ToString();
            timelineData.Params[1].ParamType = TimelineParamType.PlayerName;
            timelineData.Params[1].Value = GetTargetActor().GetActorName();
            timelineData.Params[2].ParamType = TimelineParamType.PlayerId;
            timelineData.Params[2].Value = GetTargetActor().GetActorID();
            RegisterLog();
        }
        /// <summary>
        /// Enemy form: amount, target enemy ID and targetCharaIndex.
        /// </summary>
        private void SetupEnemyCollectExpLog(int experience, bool additional)
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            // Same flag rule, choosing EnemyAdditionalCollectExp or EnemyCollectExp.
            timelineData.EventType = additional ? TimelineEventType.EnemyAdditionalCollectExp : TimelineEventType.EnemyCollectExp;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 3;
            timelineData.Params[0].ParamType = TimelineParamType.Num;
            timelineData.Params[0].Value = experience.ToString();
            timelineData.Params[1].ParamType = TimelineParamType.EnemyName;
            timelineData.Params[1].Value = GetTargetActor().GetActorID();
            timelineData.Params[2].ParamType = TimelineParamType.EnemyIndex;
            timelineData.Params[2].Value = actionInfo_.targetCharaIndex.ToString();
            RegisterLog();
        }

        //アイテムの収集に成功した場合の情報の登録
        private void SetupCollectLog(bool ally, string itemID)
        {
            // Successful item collection; itemID is stored as given and also used to derive a
            // resource name.
            if (ally)
            {
                SetupAllyCollectLog(itemID);
            }
            else
            {
                SetupEnemyCollectLog(itemID);
            }
        }
        /// <summary>
        /// Four fixed parameters: item ID, resource name, target name and target ID.
        /// </summary>
        private void SetupAllyCollectLog(string itemID)
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.AllyCollect;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 4;
            timelineData.Params[0].ParamType = TimelineParamType.ItemName;
            timelineData.Params[0].Value = itemID;
            timelineData.Params[1].ParamType = TimelineParamType.ResourceName;
            // The resource name comes from EquipmentData.GetStandardResourceName(itemID), so slots
            // 0 and 1 both follow from the one item ID.
            timelineData.Params[1].Value = EquipmentData.GetStandardResourceName(itemID);
            timelineData.Params[2].ParamType = TimelineParamType.PlayerName;
            timelineData.Params[2].Value = GetTargetActor().GetActorName();
            timelineData.Params[3].ParamType = TimelineParamType.PlayerId;
            timelineData.Params[3].Value = GetTargetActor().GetActorID();
            RegisterLog();
        }
        /// <summary>
        /// Enemy form: item ID, resource name, target enemy ID and targetCharaIndex.
        /// </summary>
        private void SetupEnemyCollectLog(string itemID)
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.EnemyCollect;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 4;
            timelineData.Params[0].ParamType = TimelineParamType.ItemName;
            timelineData.Params[0].Value = itemID;
            timelineData.Params[1].ParamType = TimelineParamType.ResourceName;
            timelineData.Params[1].Value = EquipmentData.GetStandardResourceName(itemID);
            timelineData.Params[2].ParamType = TimelineParamType.EnemyName;
            timelineData.Params[2].Value = GetTargetActor().GetActorID();
            timelineData.Params[3].ParamType = TimelineParamType.EnemyIndex;
            timelineData.Params[3].Value = actionInfo_.targetCharaIndex.ToString();
            RegisterLog();
        }

        //収集に失敗した場合の情報の登録
        private void SetupCollectMissLog(bool ally, bool dropNone)
        {
            // dropNone only chooses the event type; no item data is recorded for a failed
            // collection.
            if (ally)
            {
                SetupAllyCollectMissLog(dropNone);
            }
            else
            {
                SetupEnemyCollectMissLog(dropNone);
            }
        }
        /// <summary>
        /// Ally failed collection, with two parameters: name and ID.
        /// </summary>
        private void SetupAllyCollectMissLog(bool dropNone)
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            // True gives AllyCollectMissDropNone and false gives AllyAdditionalCollectMiss.
            timelineData.EventType = dropNone ? TimelineEventType.AllyCollectMissDropNone : TimelineEventType.AllyAdditionalCollectMiss;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 2;
            timelineData.Params[0].ParamType = TimelineParamType.PlayerName;
            // Unlike SetupAllyCollectLog, the actor is read straight from avatarInfoes_ at
            // actionInfo_.charaIndex, the acting slot, rather than through GetTargetActor(), so
            // charaIndex must be a valid index into avatarInfoes_.
            timelineData.Params[0].Value = avatarInfoes_[actionInfo_.charaIndex].actor.GetActorName();
            timelineData.Params[1].ParamType = TimelineParamType.PlayerId;
            timelineData.Params[1].Value = avatarInfoes_[actionInfo_.charaIndex].actor.GetActorID();
            RegisterLog();
        }
        /// <summary>
        /// Enemy failed collection: target enemy ID and targetCharaIndex, read as in the other
        /// enemy builders.
        /// </summary>
        private void SetupEnemyCollectMissLog(bool dropNone)
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            // Same flag rule, choosing EnemyCollectMissDropNone or EnemyAdditionalCollectMiss.
            timelineData.EventType = dropNone ? TimelineEventType.EnemyCollectMissDropNone : TimelineEventType.EnemyAdditionalCollectMiss;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 2;
            timelineData.Params[0].ParamType = TimelineParamType.EnemyName;
            timelineData.Params[0].Value = GetTargetActor().GetActorID();
            timelineData.Params[1].ParamType = TimelineParamType.EnemyIndex;
            timelineData.Params[1].Value = actionInfo_.targetCharaIndex.ToString();
            RegisterLog();
        }

        //逃走に成功した場合の情報の登録
        private void SetupFleeLog(bool ally)
        {
            // One actor escaping, named through GetTargetActor(); the whole-battle escape is
            // logged by SetupFleeBattleLog instead.
            if (ally)
            {
                SetupAllyFleeLog();
            }
            else
            {
                SetupEnemyFleeLog();
            }
        }
        /// <summary>
        /// Two parameters: target name and ID.
        /// </summary>
        private void SetupAllyFleeLog()
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.AllyFlee;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 2;
            timelineData.Params[0].ParamType = TimelineParamType.PlayerName;
            timelineData.Params[0].Value = GetTargetActor().GetActorName();
            timelineData.Params[1].ParamType = TimelineParamType.PlayerId;
            timelineData.Params[1].Value = GetTargetActor().GetActorID();
            RegisterLog();
        }
        /// <summary>
        /// Two parameters: target enemy ID and targetCharaIndex.
        /// </summary>
        private void SetupEnemyFleeLog()
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.EnemyFlee;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 2;
            timelineData.Params[0].ParamType = TimelineParamType.EnemyName;
            timelineData.Params[0].Value = GetTargetActor().GetActorID();
            timelineData.Params[1].ParamType = TimelineParamType.EnemyIndex;
            timelineData.Params[1].Value = actionInfo_.targetCharaIndex.ToString();
            RegisterLog();
        }

        //逃走に失敗した場合の情報の登録
        private void SetupFleeMissLog(bool ally)
        {
            // Failed escape, with the same actor lookup and layouts as the flee entries but the
            // FleeMiss event types.
            if (ally)
            {
                SetupAllyFleeMissLog();
            }
            else
            {
                SetupEnemyFleeMissLog();
            }
        }
        /// <summary>
        /// Two parameters: target name and ID.
        /// </summary>
        private void SetupAllyFleeMissLog()
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.AllyFleeMiss;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 2;
            timelineData.Params[0].ParamType = TimelineParamType.PlayerName;
            timelineData.Params[0].Value = GetTargetActor().GetActorName();
            timelineData.Params[1].ParamType = TimelineParamType.PlayerId;
            timelineData.Params[1].Value = GetTargetActor().GetActorID();
            RegisterLog();
        }
        /// <summary>
        /// Two parameters: target enemy ID and targetCharaIndex.
        /// </summary>
        private void SetupEnemyFleeMissLog()
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.EnemyFleeMiss;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 2;
            timelineData.Params[0].ParamType = TimelineParamType.EnemyName;
            timelineData.Params[0].Value = GetTargetActor().GetActorID();
            timelineData.Params[1].ParamType = TimelineParamType.EnemyIndex;
            timelineData.Params[1].Value = actionInfo_.targetCharaIndex.ToString();
            RegisterLog();
        }

        //強制終了になった場合の情報の登録
        private void SetupCutOffLog(bool ally)
        {
            // Cut-off entries also name the target of the current action, with the same
            // two-parameter layouts.
            if (ally)
            {
                SetupAllyCutOffLog();
            }
            else
            {
                SetupEnemyCutOffLog();
            }
        }
        /// <summary>
        /// Two parameters: target name and ID.
        /// </summary>
        private void SetupAllyCutOffLog()
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.AllyCutOff;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 2;
            timelineData.Params[0].ParamType = TimelineParamType.PlayerName;
            timelineData.Params[0].Value = GetTargetActor().GetActorName();
            timelineData.Params[1].ParamType = TimelineParamType.PlayerId;
            timelineData.Params[1].Value = GetTargetActor().GetActorID();
            RegisterLog();
        }
        /// <summary>
        /// Two parameters: target enemy ID and targetCharaIndex.
        /// </summary>
        private void SetupEnemyCutOffLog()
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.EnemyCutOff;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 2;
            timelineData.Params[0].ParamType = TimelineParamType.EnemyName;
            timelineData.Params[0].Value = GetTargetActor().GetActorID();
            timelineData.Params[1].ParamType = TimelineParamType.EnemyIndex;
            timelineData.Params[1].Value = actionInfo_.targetCharaIndex.ToString();
            RegisterLog();
        }

        //味方がやられた場合の情報の登録
        private void SetupAllyDefeatLog()
        {
            // The parameterless overload defaults to the current action's target slot.
            SetupAllyDefeatLog(actionInfo_.targetCharaIndex);
        }
        /// <summary>
        /// The actor is read straight from avatarInfoes_[index], so index must be in range for it;
        /// nothing here checks it.
        /// </summary>
        private void SetupAllyDefeatLog(int index)
        {
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.AllyDefeat;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 2;
            timelineData.Params[0].ParamType = TimelineParamType.PlayerName;
            timelineData.Params[0].Value = avatarInfoes_[index].actor.GetActorName();
            timelineData.Params[1].ParamType = TimelineParamType.PlayerId;
            timelineData.Params[1].Value = avatarInfoes_[index].actor.GetActorID();
            RegisterLog();
        }

        //敵がやられた場合の情報の登録
        private void SetupEnemyDefeatLog()
        {
            // The parameterless overload defaults to actionInfo_.targetCharaIndex.
            SetupEnemyDefeatLog(actionInfo_.targetCharaIndex);
        }
        /// <summary>
        /// Reads enemyInfoes_[index] directly rather than going through GetActorByIndex, so index
        /// must be in range for enemyInfoes_.
        /// </summary>
        private void SetupEnemyDefeatLog(int index)
        {
            // The enemy's actor ID is first resolved to a MonsterData record, and that record's ID
            // is what slot 0 stores.
            MonsterData monsterData = DataLoader.GetData<MonsterData>(enemyInfoes_[index].actor.GetActorID());
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.EnemyDefeat;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 2;
            timelineData.Params[0].ParamType = TimelineParamType.EnemyName;
            timelineData.Params[0].Value = monsterData.ID;
            timelineData.Params[1].ParamType = TimelineParamType.EnemyIndex;
            // The index is stored as its string, e.g. 3 becomes "3".
            timelineData.Params[1].Value = index.ToString();
            RegisterLog();
        }

        //戦闘に勝利した場合の情報の登録
        private void SetupWinBattleLog()
        {
            // Battle-level results carry no parameters: ParamNum is 0 and no Params slot is
            // written.
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.WinBattle;
            timelineData.Date = System.DateTime.UtcNow;
            // With ParamNum 0 the entry holds only the player, event type and time.
            timelineData.ParamNum = 0;
            RegisterLog();
        }

        //戦闘に敗北した場合の情報の登録
        private void SetupLoseBattleLog()
        {
            // Lost battle, with the same zero-parameter layout.
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.LoseBattle;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 0;
            RegisterLog();
        }

        //戦闘から逃走した場合の情報の登録
        private void SetupFleeBattleLog()
        {
            // Whole-battle escape, with zero parameters.
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.FleeBattle;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 0;
            RegisterLog();
        }

        //戦闘がターン制限に到達した場合の情報の登録
        private void SetupExceedTurnLimitLog()
        {
            // Turn limit reached, with zero parameters.
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.ExceedTurnLimit;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 0;
            RegisterLog();
        }

        //アイテムを取得した場合の情報の登録
        private void SetupGetItemLog(string itemID)
        {
            // Item gained: item ID and its standard resource name, with no actor attached.
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.GetItem;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 2;
            timelineData.Params[0].ParamType = TimelineParamType.ItemName;
            timelineData.Params[0].Value = itemID;
            timelineData.Params[1].ParamType = TimelineParamType.ResourceName;
            // Same resource-name derivation as the collect entries.
            timelineData.Params[1].Value = EquipmentData.GetStandardResourceName(itemID);
            RegisterLog();
        }

        //経験値を獲得した場合の情報の登録
        private void SetupGetExpLog(int experience)
        {
            // Experience gained: amount in slot 0 as Num, with no actor attached.
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.GetExp;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 1;
            timelineData.Params[0].ParamType = TimelineParamType.Num;
            timelineData.Params[0].Value = experience.ToString();
            RegisterLog();
        }

        //レベルアップした場合の情報の登録
        private void SetupLevelUpLog(int level)
        {
            // Level entry: the level is stored as Num, e.g. 7 gives Value "7".
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.LevelUp;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 1;
            timelineData.Params[0].ParamType = TimelineParamType.Num;
            timelineData.Params[0].Value = level.ToString();
            RegisterLog();
        }

        //街に帰還した場合の情報の登録
        private void SetupReturnTownLog(string townID)
        {
            // Return to town: townID is stored as given under TownName.
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.ReturnTown;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 1;
            timelineData.Params[0].ParamType = TimelineParamType.TownName;
            timelineData.Params[0].Value = townID;
            RegisterLog();
        }

        //街に到着した場合の情報の登録
        private void SetupArriveTownLog(string townID)
        {
            // Arrival in town: same layout as the return entry, with event type ArriveTown.
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.ArriveTown;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 1;
            timelineData.Params[0].ParamType = TimelineParamType.TownName;
            timelineData.Params[0].Value = townID;
            RegisterLog();
        }

        //パーティメンバーが離脱した場合の情報の登録
        private void SetupPartyLeaveLog(IBattleActor actor)
        {
            // The leaving actor is passed in, so this builder does not depend on actionInfo_; it
            // stores the actor's name and ID.
            TimelineData timelineData = log_.GetLogTimelineData();
            timelineData.PlayerID = GameSave.PlayerID;
            timelineData.EventType = TimelineEventType.PartyMemberLeave;
            timelineData.Date = System.DateTime.UtcNow;
            timelineData.ParamNum = 2;
            timelineData.Params[0].ParamType = TimelineParamType.PlayerName;
            timelineData.Params[0].Value = actor.GetActorName();
            timelineData.Params[1].ParamType = TimelineParamType.PlayerId;
            timelineData.Params[1].Value = actor.GetActorID();
            RegisterLog();
        }

        /// <summary>
        /// Last step of every builder. The entry is always filled first, but it is passed on only
        /// when IsLogSkip() returns false; nothing here clears the filled data when the entry is
        /// skipped.
        /// </summary>
        private void RegisterLog()
        {
            if (!IsLogSkip())
            {
                // RegisterLogTimeline takes no argument, so it works from what log_ holds, which
                // is the entry the builder just filled.
                log_.RegisterLogTimeline();
            }
        }

        //敵スキル情報を表示に通知
        private void NotifyEnemySkillInfoToDisplay(IBattleActor actor)
        {
            // Copies each enemy action into the display slot with the same position. The count is
            // read once in the loop initializer, so it stays fixed for the whole loop.
            for (int skillNumber = actor.GetActionStatus().ActionInfos.Count, i = 0; i < skillNumber; i++)
            {
                // ElementAt from System.Linq picks the i-th key in the collection's enumeration
                // order, and that order decides which display slot each action lands in.
                int actionType = actor.GetActionStatus().ActionInfos.Keys.ElementAt(i);
                // The key is then used to read that action's skill ID and remaining turn count.
                string skillID = actor.GetActionStatus().ActionInfos[actionType].SkillID;
                int restTurnNum = actor.GetActionStatus().ActionInfos[actionType].RestTurnNum;
                // Example: with two actions, slot 0 gets the first key's skill ID and remaining
                // turns and slot 1 gets the second's.
                actor.GetStatusDisplay().SetSkillInfo(i, skillID, restTurnNum);
            }
        }
    }
}
