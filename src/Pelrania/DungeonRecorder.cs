/*
 * Builds a nested, JSON-ready log of a dungeon run, grouped as floors, battles, turns and
 * per-event dictionaries. Callers open levels in order with BeginFloor, BeginBattle and BeginTurn;
 * each appends a fresh list and makes it current. The event methods then append one record to the
 * current turn. Every record gets a type and a strictly increasing timestamp from NewRecord, and
 * most add a parameters dictionary with the actor's HP and status list. ParseRecords rebuilds the
 * same state from serialized data, and the Set methods switch fixed timestamps, skipping of some
 * events, and full status detail.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Pelrania
{
    public class DungeonRecorder
    {
        /// <summary>
        /// Each innermost dictionary holds "type" and "date" strings. Most also hold a "parameters"
        /// dictionary keyed by TimelineParamType names.
        /// </summary>
        public List<List<List<List<Dictionary<string, object>>>>> Records { get; private set; } // record[floor][battle][turn][param]
        /// <summary>
        /// Counts floors begun since Clear, so it is 1 on the first floor and 0 before any
        /// BeginFloor.
        /// </summary>
        public int FloorIndex { get; private set; }
        /// <summary>
        /// Counts battles across all floors and is not reset by BeginFloor, while
        /// BattleIndexInFloor restarts at 0 on each floor. Example: two battles on floor 1 and one
        /// on floor 2 end with BattleIndex 3 and BattleIndexInFloor 1.
        /// </summary>
        public int BattleIndex { get; private set; }
        public int BattleIndexInFloor { get; private set; }
        /// <summary>
        /// Reset by both BeginFloor and BeginBattle, so it numbers turns within the current battle
        /// starting at 1; StartTurn records it.
        /// </summary>
        public int TurnIndex { get; private set; }

        /// <summary>
        /// These current lists are the same objects held inside Records, so appending to
        /// currentTurn_ grows Records directly. They stay null until the matching Begin method
        /// runs, and the event methods need currentTurn_ set.
        /// </summary>
        private List<List<List<Dictionary<string, object>>>> currentFloor_; // current floor [battle][turn][param]
        private List<List<Dictionary<string, object>>> currentBattle_; // current battle [turn][param]
        private List<Dictionary<string, object>> currentTurn_; // current turn [param]
        /// <summary>
        /// The timestamp of the newest record written or loaded; NewRecord keeps every new date
        /// after it.
        /// </summary>
        private DateTime lastDate_; // last event time
        /// <summary>
        /// Together with isCamouflage_, lets NewRecord use a fixed UTC time instead of the clock;
        /// Clear resets both.
        /// </summary>
        private DateTime camouflageDate_;
        private bool isCamouflage_;
        /// <summary>
        /// Clear does not touch this flag or isFullStatus_, so both survive Clear and ParseRecords.
        /// </summary>
        private bool isSkipRecord_;
        private bool isFullStatus_;

        public DungeonRecorder()
        {
            // Records must exist before Clear runs, because Clear empties the list rather than
            // creating it.
            Records = new List<List<List<List<Dictionary<string, object>>>>>();
            Clear();

            isSkipRecord_ = false;
            isFullStatus_ = false;
        }

        /// <summary>
        /// Resets the log, indices, timestamp floor and camouflage, but leaves the skip and full
        /// status flags as they are. After Clear, a BeginFloor, BeginBattle, BeginTurn sequence is
        /// needed again before any event method.
        /// </summary>
        public void Clear()
        {
            Records.Clear();
            currentFloor_ = null;
            currentBattle_ = null;
            currentTurn_ = null;
            FloorIndex = 0;
            BattleIndex = 0;
            BattleIndexInFloor = 0;
            TurnIndex = 0;
            lastDate_ = new DateTime(0);
            camouflageDate_ = new DateTime(0);
            isCamouflage_ = false;
        }

        /// <summary>
        /// Writes the whole log as a single JSON string to debug output.
        /// </summary>
        public void Print()
        {
            solritor.Debug.Print(MiniJSON.Json.Serialize(Records));
        }


        /// <summary>
        /// Replaces the current contents with a serialized log whose every level must be an IList.
        /// A param entry that is not a Dictionary&lt;string, object&gt; is still added, as null.
        /// Because it replays BeginFloor, BeginBattle and BeginTurn, the indices and current lists
        /// end up as live recording would leave them for the same shape, so new events append after
        /// the loaded ones.
        /// </summary>
        public void ParseRecords(IList data)
        {
            Clear();

            // Null data leaves the recorder cleared and empty.
            if (data == null)
            {
                return;
            }

            foreach (object floor in data) // floor records
            {
                BeginFloor();

                foreach (object battle in floor as IList) // battle records
                {
                    BeginBattle();

                    foreach (object turn in battle as IList) // turn records
                    {
                        BeginTurn();

                        foreach (object param in turn as IList) // param records
                        {
                            Dictionary<string, object> dict = param as Dictionary<string, object>;
                            currentTurn_.Add(dict);

                            // Dates are read in order, so lastDate_ ends at the last dated record,
                            // and later timestamps stay after the loaded ones even if the clock is
                            // earlier.
                            if (dict != null && dict.ContainsKey("date"))
                            {
                                string strDate = dict["date"].ToString();
                                lastDate_ = TimelineDataHelper.GetDateTimeByNetString(strDate);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The battle and turn references still point into the previous floor until BeginBattle and
        /// BeginTurn replace them.
        /// </summary>
        public void BeginFloor()
        {
            currentFloor_ = new List<List<List<Dictionary<string, object>>>>();
            Records.Add(currentFloor_);
            FloorIndex += 1;
            BattleIndexInFloor = 0;
            TurnIndex = 0;
        }

        /// <summary>
        /// Requires BeginFloor first, since it appends to currentFloor_.
        /// </summary>
        public void BeginBattle()
        {
            currentBattle_ = new List<List<Dictionary<string, object>>>();
            currentFloor_.Add(currentBattle_);
            BattleIndex += 1;
            BattleIndexInFloor += 1;
            TurnIndex = 0;
        }

        /// <summary>
        /// Requires BeginBattle first, since it appends to currentBattle_.
        /// </summary>
        public void BeginTurn()
        {
            currentTurn_ = new List<Dictionary<string, object>>();
            currentBattle_.Add(currentTurn_);
            TurnIndex += 1; 
        }

        /// <summary>
        /// Stores the turn number under Num. NewRecord runs before the skip check, so lastDate_
        /// advances even when the record is dropped.
        /// </summary>
        public void StartTurn()
        {
            var record = NewRecord(TimelineEventType.StartTurn);
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.Num.ToString(), TurnIndex);
            record.Add("parameters", parameters);

            if (!isSkipRecord_)
            {
                currentTurn_.Add(record);
            }
        }

        /// <summary>
        /// Appended even while skipping is on, so a skipped stretch still keeps these starting
        /// snapshots.
        /// </summary>
        public void BattleStartStatus(IBattleActor actor)
        {
            var record = NewRecord(TimelineEventType.BattleStartStatus);
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
            parameters.Add(TimelineParamType.CurrentHp.ToString(), actor.GetBattlePower().Hp);
            parameters.Add(TimelineParamType.MaxHp.ToString(), actor.GetBattlePower().MaxHp);
            AddStatusListToParameters(parameters, actor);
            record.Add("parameters", parameters);

            currentTurn_.Add(record);
        }

        public void BeginCombat()
        {
            var record = NewRecord(TimelineEventType.BeginCombat);

            if (!isSkipRecord_)
            {
                currentTurn_.Add(record);
            }
        }

        /// <summary>
        /// ally picks the Ally or Enemy event type. Target IDs are copied into a list at call time,
        /// so later changes to targets do not alter the record.
        /// </summary>
        public void UseSkill(bool ally, string skillID, IBattleActor actor, IEnumerable<IBattleActor> targets)
        {
            var record = NewRecord(ally ? TimelineEventType.AllySkillActivate : TimelineEventType.EnemySkillActivate);
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.SkillName.ToString(), skillID);
            parameters.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
            parameters.Add(TimelineParamType.CurrentHp.ToString(), actor.GetBattlePower().Hp);
            parameters.Add(TimelineParamType.MaxHp.ToString(), actor.GetBattlePower().MaxHp);
            parameters.Add(TimelineParamType.TargetIds.ToString(), targets.Select(x => x.GetActorID()).ToList());
            AddStatusListToParameters(parameters, actor);
            record.Add("parameters", parameters);

            if (!isSkipRecord_)
            {
                currentTurn_.Add(record);
            }
        }

        /// <summary>
        /// damage is stored as given. CurrentHp is read when this runs, so whether it already
        /// reflects the hit depends on whether the caller applied it first.
        /// </summary>
        public void Damage(bool ally, IBattleActor actor, int damage)
        {
            var record = NewRecord(ally ? TimelineEventType.AllyDamage : TimelineEventType.EnemyDamage);
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
            parameters.Add(TimelineParamType.Damage.ToString(), damage);
            parameters.Add(TimelineParamType.CurrentHp.ToString(), actor.GetBattlePower().Hp);
            parameters.Add(TimelineParamType.MaxHp.ToString(), actor.GetBattlePower().MaxHp);
            AddStatusListToParameters(parameters, actor);
            record.Add("parameters", parameters);

            if (!isSkipRecord_)
            {
                currentTurn_.Add(record);
            }
        }

        /// <summary>
        /// life is the recovered amount as passed in, stored beside the HP read at call time.
        /// </summary>
        public void Heal(bool ally, IBattleActor actor, int life)
        {
            var record = NewRecord(ally ? TimelineEventType.AllyLifeRecover : TimelineEventType.EnemyLifeRecover);
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
            parameters.Add(TimelineParamType.Life.ToString(), life);
            parameters.Add(TimelineParamType.CurrentHp.ToString(), actor.GetBattlePower().Hp);
            parameters.Add(TimelineParamType.MaxHp.ToString(), actor.GetBattlePower().MaxHp);
            AddStatusListToParameters(parameters, actor);
            record.Add("parameters", parameters);

            if (!isSkipRecord_)
            {
                currentTurn_.Add(record);
            }
        }

        /// <summary>
        /// StatusParameter and StatusElement keys appear only for values other than None, so
        /// readers must treat them as optional.
        /// </summary>
        public void Status(bool ally, IBattleActor actor, StatusEffect status, Parameter param = Parameter.None, SkillElement element = SkillElement.None)
        {
            var record = NewRecord(ally ? TimelineEventType.AllyStatus : TimelineEventType.EnemyStatus);
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
            parameters.Add(TimelineParamType.StatusName.ToString(), status);
            if (param != Parameter.None)
            {
                parameters.Add(TimelineParamType.StatusParameter.ToString(), param);
            }
            if (element != SkillElement.None)
            {
                parameters.Add(TimelineParamType.StatusElement.ToString(), element);
            }
            parameters.Add(TimelineParamType.CurrentHp.ToString(), actor.GetBattlePower().Hp);
            parameters.Add(TimelineParamType.MaxHp.ToString(), actor.GetBattlePower().MaxHp);
            AddStatusListToParameters(parameters, actor);
            record.Add("parameters", parameters);

            if (!isSkipRecord_)
            {
                currentTurn_.Add(record);
            }
        }

        /// <summary>
        /// Stores the status that was removed, plus HP and the remaining status list.
        /// </summary>
        public void Recover(bool ally, IBattleActor actor, StatusEffect status)
        {
            var record = NewRecord(ally ? TimelineEventType.AllyStatusRecover : TimelineEventType.EnemyStatusRecover);
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
            parameters.Add(TimelineParamType.StatusName.ToString(), status);
            parameters.Add(TimelineParamType.CurrentHp.ToString(), actor.GetBattlePower().Hp);
            parameters.Add(TimelineParamType.MaxHp.ToString(), actor.GetBattlePower().MaxHp);
            AddStatusListToParameters(parameters, actor);
            record.Add("parameters", parameters);

            if (!isSkipRecord_)
            {
                currentTurn_.Add(record);
            }
        }

        public void Miss(bool ally, IBattleActor actor)
        {
            var record = NewRecord(ally ? TimelineEventType.AllyMiss : TimelineEventType.EnemyMiss);
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
            parameters.Add(TimelineParamType.CurrentHp.ToString(), actor.GetBattlePower().Hp);
            parameters.Add(TimelineParamType.MaxHp.ToString(), actor.GetBattlePower().MaxHp);
            AddStatusListToParameters(parameters, actor);
            record.Add("parameters", parameters);

            if (!isSkipRecord_)
            {
                currentTurn_.Add(record);
            }
        }

        /// <summary>
        /// Appended regardless of skipping and carries no status list. enemyIndex defaults to -1
        /// and the three flags to false, and all are stored as given.
        /// </summary>
        public void Defeat(bool ally, IBattleActor actor, int enemyIndex = -1, bool collected = false, bool overkill = false, bool finished = false)
        {
            var record = NewRecord(ally ? TimelineEventType.AllyDefeat : TimelineEventType.EnemyDefeat);
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
            parameters.Add(TimelineParamType.EnemyIndex.ToString(), enemyIndex);
            parameters.Add(TimelineParamType.Collected.ToString(), collected);
            parameters.Add(TimelineParamType.Overkill.ToString(), overkill);
            parameters.Add(TimelineParamType.Finished.ToString(), finished);
            parameters.Add(TimelineParamType.CurrentHp.ToString(), actor.GetBattlePower().Hp);
            parameters.Add(TimelineParamType.MaxHp.ToString(), actor.GetBattlePower().MaxHp);
            record.Add("parameters", parameters);

            currentTurn_.Add(record);
        }

        /// <summary>
        /// Stores only the actor ID and HP, with no status list.
        /// </summary>
        public void Revive(bool ally, IBattleActor actor, int enemyIndex = -1)
        {
            var record = NewRecord(ally ? TimelineEventType.AllyRevive : TimelineEventType.EnemyRevive);
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
            parameters.Add(TimelineParamType.CurrentHp.ToString(), actor.GetBattlePower().Hp);
            parameters.Add(TimelineParamType.MaxHp.ToString(), actor.GetBattlePower().MaxHp);
            record.Add("parameters", parameters);

            if (!isSkipRecord_)
            {
                currentTurn_.Add(record);
            }
        }

        /// <summary>
        /// Has no parameters key, ignores skipping, and needs currentTurn_.
        /// </summary>
        public void EndBattle(bool win)
        {
            var record = NewRecord(win ? TimelineEventType.EndBattleWin : TimelineEventType.EndBattleLose);
            currentTurn_.Add(record);
        }

        /// <summary>
        /// Appended even when skipping is on, unlike CutOff.
        /// </summary>
        public void Flee(bool ally, IBattleActor actor)
        {
            var record = NewRecord(ally ? TimelineEventType.AllyFlee : TimelineEventType.EnemyFlee);
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
            parameters.Add(TimelineParamType.CurrentHp.ToString(), actor.GetBattlePower().Hp);
            parameters.Add(TimelineParamType.MaxHp.ToString(), actor.GetBattlePower().MaxHp);
            AddStatusListToParameters(parameters, actor);
            record.Add("parameters", parameters);

            currentTurn_.Add(record);
        }

        public void CutOff(bool ally, IBattleActor actor)
        {
            var record = NewRecord(ally ? TimelineEventType.AllyCutOff : TimelineEventType.EnemyCutOff);
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
            parameters.Add(TimelineParamType.CurrentHp.ToString(), actor.GetBattlePower().Hp);
            parameters.Add(TimelineParamType.MaxHp.ToString(), actor.GetBattlePower().MaxHp);
            AddStatusListToParameters(parameters, actor);
            record.Add("parameters", parameters);

            if (!isSkipRecord_)
            {
                currentTurn_.Add(record);
            }
        }

        /// <summary>
        /// Appended regardless of skipping. TargetId is a single ID, unlike the TargetIds list
        /// UseSkill stores, and the HP and statuses are the actor's.
        /// </summary>
        public void Steal(string skillID, IBattleActor actor, IBattleActor target, int enemyIndex)
        {
            var record = NewRecord(TimelineEventType.Steal);
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.SkillName.ToString(), skillID);
            parameters.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
            parameters.Add(TimelineParamType.TargetId.ToString(), target.GetActorID());
            parameters.Add(TimelineParamType.EnemyIndex.ToString(), enemyIndex);
            parameters.Add(TimelineParamType.CurrentHp.ToString(), actor.GetBattlePower().Hp);
            parameters.Add(TimelineParamType.MaxHp.ToString(), actor.GetBattlePower().MaxHp);
            AddStatusListToParameters(parameters, actor);
            record.Add("parameters", parameters);

            currentTurn_.Add(record);
        }

        /// <summary>
        /// Records only the item ID, with no actor, and ignores skipping.
        /// </summary>
        public void ItemActivate(string itemID)
        {
            var record = NewRecord(TimelineEventType.AllyItemActivate);
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.ItemName.ToString(), itemID);
            record.Add("parameters", parameters);

            currentTurn_.Add(record);
        }

        public void InvalidSkill(bool ally, IBattleActor actor, string skillID)
        {
            var record = NewRecord(ally ? TimelineEventType.AllySkillNotActivate : TimelineEventType.EnemySkillNotActivate);
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.SkillName.ToString(), skillID);
            parameters.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
            parameters.Add(TimelineParamType.CurrentHp.ToString(), actor.GetBattlePower().Hp);
            parameters.Add(TimelineParamType.MaxHp.ToString(), actor.GetBattlePower().MaxHp);
            AddStatusListToParameters(parameters, actor);
            record.Add("parameters", parameters);

            if (!isSkipRecord_)
            {
                currentTurn_.Add(record);
            }
        }

        /// <summary>
        /// turns goes into Num. SkillName is added only for a non-empty skillID, so null and an
        /// empty string give the same record.
        /// </summary>
        public void Haste(bool ally, IBattleActor actor, int turns, string skillID=null)
        {
            var record = NewRecord(ally ? TimelineEventType.AllyHaste : TimelineEventType.EnemyHaste);
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
            parameters.Add(TimelineParamType.Num.ToString(), turns);
            if (!string.IsNullOrEmpty(skillID))
            {
                parameters.Add(TimelineParamType.SkillName.ToString(), skillID);
            }
            parameters.Add(TimelineParamType.CurrentHp.ToString(), actor.GetBattlePower().Hp);
            parameters.Add(TimelineParamType.MaxHp.ToString(), actor.GetBattlePower().MaxHp);
            AddStatusListToParameters(parameters, actor);
            record.Add("parameters", parameters);

            if (!isSkipRecord_)
            {
                currentTurn_.Add(record);
            }
        }

        /// <summary>
        /// Same layout as Haste, but with the Delay event types.
        /// </summary>
        public void Delay(bool ally, IBattleActor actor, int turns, string skillID = null)
        {
            var record = NewRecord(ally ? TimelineEventType.AllyDelay : TimelineEventType.EnemyDelay);
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
            parameters.Add(TimelineParamType.Num.ToString(), turns);
            if (!string.IsNullOrEmpty(skillID))
            {
                parameters.Add(TimelineParamType.SkillName.ToString(), skillID);
            }
            parameters.Add(TimelineParamType.CurrentHp.ToString(), actor.GetBattlePower().Hp);
            parameters.Add(TimelineParamType.MaxHp.ToString(), actor.GetBattlePower().MaxHp);
            AddStatusListToParameters(parameters, actor);
            record.Add("parameters", parameters);

            if (!isSkipRecord_)
            {
                currentTurn_.Add(record);
            }
        }

        /// <summary>
        /// The two flags choose among four types; for example, ally false and additional true gives
        /// EnemyCollectExperienceAdditinal. The amount goes into Num.
        /// </summary>
        public void CollectExp(bool ally, IBattleActor actor, int experience, bool additional)
        {
            var record = NewRecord(ally ? (additional ? TimelineEventType.AllyCollectExperienceAdditinal : TimelineEventType.AllyCollectExperience) : (additional ? TimelineEventType.EnemyCollectExperienceAdditinal : TimelineEventType.EnemyCollectExperience));
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
            parameters.Add(TimelineParamType.Num.ToString(), experience);
            parameters.Add(TimelineParamType.CurrentHp.ToString(), actor.GetBattlePower().Hp);
            parameters.Add(TimelineParamType.MaxHp.ToString(), actor.GetBattlePower().MaxHp);
            AddStatusListToParameters(parameters, actor);
            record.Add("parameters", parameters);

            if (!isSkipRecord_)
            {
                currentTurn_.Add(record);
            }
        }

        /// <summary>
        /// The itemID is stored as ItemName beside the collecting actor's HP and statuses.
        /// </summary>
        public void Collect(bool ally, IBattleActor actor, string itemID)
        {
            var record = NewRecord(ally ? TimelineEventType.AllyCollect : TimelineEventType.EnemyCollect);
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
            parameters.Add(TimelineParamType.ItemName.ToString(), itemID);
            parameters.Add(TimelineParamType.CurrentHp.ToString(), actor.GetBattlePower().Hp);
            parameters.Add(TimelineParamType.MaxHp.ToString(), actor.GetBattlePower().MaxHp);
            AddStatusListToParameters(parameters, actor);
            record.Add("parameters", parameters);

            if (!isSkipRecord_)
            {
                currentTurn_.Add(record);
            }
        }

        /// <summary>
        /// As in CollectExp, two flags pick one of four types; dropNone true selects the DropNone
        /// variants.
        /// </summary>
        public void CollectMiss(bool ally, IBattleActor actor, bool dropNone)
        {
            var record = NewRecord(ally ? (dropNone ? TimelineEventType.AllyCollectMissDropNone : TimelineEventType.AllyCollectMiss) : (dropNone ? TimelineEventType.EnemyCollectMissDropNone : TimelineEventType.EnemyCollectMiss));
            var parameters = new Dictionary<string, object>();
            parameters.Add(TimelineParamType.ActorId.ToString(), actor.GetActorID());
            parameters.Add(TimelineParamType.CurrentHp.ToString(), actor.GetBattlePower().Hp);
            parameters.Add(TimelineParamType.MaxHp.ToString(), actor.GetBattlePower().MaxHp);
            AddStatusListToParameters(parameters, actor);
            record.Add("parameters", parameters);

            if (!isSkipRecord_)
            {
                currentTurn_.Add(record);
            }
        }

        /// <summary>
        /// Adds an empty parameters dictionary and ignores skipping.
        /// </summary>
        public void Continue()
        {
            var record = NewRecord(TimelineEventType.Continue);
            var parameters = new Dictionary<string, object>();
            record.Add("parameters", parameters);

            currentTurn_.Add(record);
        }


        /// <summary>
        /// Uses UTC now, or the camouflage date when enabled, then forces it to at least 1 ms past
        /// lastDate_. Example: with lastDate_ at 10:00:00.000 and now at 09:59:59.900, the record
        /// gets 10:00:00.001. With camouflage on, each call steps another millisecond past the
        /// fixed date, so order stays stable.
        /// </summary>
        private Dictionary<string, object> NewRecord(TimelineEventType type)
        {
            DateTime now = isCamouflage_ ? camouflageDate_ : DateTimeManager.GetNowDateTime().ToUniversalTime();
            DateTime nextSecond = lastDate_.AddMilliseconds(1);
            if (now < nextSecond)
            {
                now = nextSecond;
            }
            lastDate_ = now;

            return new Dictionary<string, object>() 
            {
                {"type", type.ToString()}, 
                {"date", TimelineDataHelper.GetDateTimeNetString(now)}
            };
        }

        /// <summary>
        /// Full mode stores each status's progress data; otherwise only each status's Effect value
        /// is stored. Both use the same StatusList key, so readers must know which mode wrote the
        /// log.
        /// </summary>
        private void AddStatusListToParameters(Dictionary<string, object> parameters, IBattleActor actor)
        {
            if (isFullStatus_)
            {
                parameters.Add(TimelineParamType.StatusList.ToString(), actor.GetBattleStatus().GetStatusList().Select(x => x.GetProgressData()).ToList());
            }
            else
            {
                parameters.Add(TimelineParamType.StatusList.ToString(), actor.GetBattleStatus().GetStatusList().Select(x => x.Effect).ToList());
            }
        }

        /// <summary>
        /// Converted to UTC to match the clock times used in NewRecord; ToUniversalTime treats an
        /// Unspecified kind as local. It takes effect only while SetCamouflage(true) is active.
        /// </summary>
        public void SetCamouflageDateTime(DateTime camouflageDate)
        {
            camouflageDate_ = camouflageDate.ToUniversalTime();
        }

        public void SetCamouflage(bool isCamouflage)
        {
            isCamouflage_ = isCamouflage;
        }

        /// <summary>
        /// Affects only the methods that check isSkipRecord_. BattleStartStatus, Defeat, EndBattle,
        /// Flee, Steal, ItemActivate and Continue append anyway.
        /// </summary>
        public void SetSkipRecord(bool isSkipRecord)
        {
            isSkipRecord_ = isSkipRecord;
        }

        /// <summary>
        /// Changes the StatusList format only for records made after the call; stored records keep
        /// their format.
        /// </summary>
        public void SetFullStatus(bool isFullStatus)
        {
            isFullStatus_ = isFullStatus;
        }
    }
}
