/*
 * Represents one enemy in battle, built from a MonsterData master record that is either looked up
 * by ID or passed in directly. Construction sets the drop, steal, boss and outcome flags to their
 * starting values. InitStatus then builds fresh power, action, battle-status, display and damage
 * objects from the record. Drop IDs and drop rates are not cached: each call looks the record up
 * again by EnemyID. GetProgressData and ParseProgressData form a round trip over the same eight
 * keys, so battle state can be saved and later reapplied to an enemy created for the same ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = System.Object;

namespace Pelrania
{
    // 敵データクラス
    public class EnemyData : BattleActor
    {
        // ダメージ情報
        private BattleDamage battleDamage_;
        // バトルパワー
        private BattlePower battlePower_;
        // キャラクター行動ステータス
        private CharacterActionStatus actionStatus_;
        // キャラクターバトルステータス
        private CharacterBattleStatus battleStatus_;
        // キャラクターステータス表示
        private CharacterStatusDisplay statusDisplay_;

        /// <summary>
        /// 敵名簿IDによる初期化
        /// </summary>
        /// <param name="enemyID">敵名簿ID</param>
        public EnemyData(string enemyID)
        {
            // The looked-up record goes straight to Init, which reads its ID first, so the lookup
            // must yield a record.
            Init(DataLoader.GetData<MonsterData>(enemyID));
        }

        // 敵データによる初期化
        public EnemyData(MonsterData data)
        {
            Init(data);
        }

        // 敵名簿ID
        public string EnemyID { get; set; }

        // 敵名簿IDの判定
        public bool IsValidID()
        {
            // Valid only when EnemyID is non-empty and starts with "enemy_", ignoring case.
            return IsValidID(EnemyID);
        }

        // 敵名簿IDを取得
        public override string GetActorName()
        {
            // The actor name is the raw roster ID, the same value GetActorID returns; the
            // localized text comes from GetDispName instead.
            return EnemyID;
        }

        // アクターIDを取得
        public override string GetActorID()
        {
            return EnemyID;
        }

        // 表示名を取得
        public string GetDispName()
        {
            return GetDispName(EnemyID);
        }

        // 普通に倒した場合のドロップIDを取得
        // 第1引数：オーバーキル判定、第2引数：レアドロップ判定
        public override string GetDropID(bool overkill, bool rare)
        {
            // Picks one of four drop IDs from the two flags; for example, overkill true and rare
            // false yields OverkillCommonDrop. The record is fetched again by EnemyID on every
            // call, so EnemyID must still name a loaded record.
            var monsterData = DataLoader.GetData<MonsterData>(EnemyID);
            if (overkill)
            {
                if (rare)
                {
                    return monsterData.OverkillRareDrop;
                }
                else
                {
                    return monsterData.OverkillCommonDrop;
                }
            }
            else
            {
                if (rare)
                {
                    return monsterData.RegularRareDrop;
                }
                else
                {
                    return monsterData.RegularCommonDrop;
                }
            }
        }

        // ドロップ率を取得
        // 第1引数：レアドロップ判定
        public double GetDropRate(bool rare)
        {
            var monsterData = DataLoader.GetData<MonsterData>(EnemyID);
            // Only the rare flag matters here; an overkill kill uses the same two rates as a
            // regular one.
            if (rare)
            {
                return monsterData.RareDropRate;
            }
            else
            {
                return monsterData.DropRate;
            }
        }

        /// <summary>
        /// 戦闘IDシンボル取得プログレスデータ発行
        /// </summary>
        public IDictionary GetProgressData()
        {
            // The keys written here must match the ones ParseProgressData checks. The three nested
            // status objects are always set by InitStatus during construction, so none of the
            // nested calls runs on null.
            IDictionary  data = new Dictionary<string, System.Object>();
            data.Add("actionStatus", GetActionStatus().GetProgressData());
            data.Add("battleStatus", GetBattleStatus().GetProgressData());
            data.Add("battlePower", GetBattlePower().GetProgressData());
            data.Add("canDrop", CanDrop);        // ドロップ権利
            data.Add("collected", Collected);    // 回収判定
            data.Add("overkill", Overkill);      // OVKR状態
            data.Add("finished", Finished);      // 死亡状態
            return data;

        }

        /// <summary>
        /// 戦闘IDシンボル取得プログレスデータ適用
        /// </summary>
        public void ParseProgressData(IDictionary data)
        {
            // A null dictionary leaves the enemy unchanged, and each missing key leaves its value
            // as it was, so a partial dictionary applies only what it holds.
            if (data == null)
            {
                return;
            }
            if (data.Contains("actionStatus"))
            {
                GetActionStatus().ParseProgressData(data["actionStatus"] as IDictionary);
            }
            if (data.Contains("battleStatus"))
            {
                GetBattleStatus().ParseProgressData(data["battleStatus"] as IDictionary);
            }
            if (data.Contains("battlePower"))
            {
                GetBattlePower().ParseProgressData(data["battlePower"] as IDictionary);
            }

            if (data.Contains("canDrop"))
            {
                // Booleans are read back through ToString and bool.Parse, which ignores case, so
                // the boxed values written by GetProgressData round-trip; any other text throws.
                CanDrop = bool.Parse(data["canDrop"].ToString());
            }
            if (data.Contains("collected"))
            {
                Collected = bool.Parse(data["collected"].ToString());
            }
            if (data.Contains("overkill"))
            {
                Overkill = bool.Parse(data["overkill"].ToString());
            }
            if (data.Contains("finished"))
            {
                Finished = bool.Parse(data["finished"].ToString());
            }
        }

        // 初期化
        private void Init(MonsterData data)
        {
            // 名簿ID
            EnemyID = data.ID;
            // ドロップ
            DropType = BattleDropType.None;
            // 盗み
            StealType = BattleDropType.None;
            // ボス判定
            Boss = false;
            // ドロップ権利
            CanDrop = true;
            // 回収判定
            Collected = false;
            // OVKR状態
            Overkill = false;
            // 死亡状態
            Finished = false;

            // Runs after EnemyID is set, so the status objects are built from the same record the
            // ID names.
            InitStatus(data);
        }

        // 終了
        private void Term()
        {
        }

        // キャラクター行動ステータスを取得
        public override CharacterActionStatus GetActionStatus()
        {
            return actionStatus_;
        }

        // キャラクターバトルステータスを取得
        public override CharacterBattleStatus GetBattleStatus()
        {
            return battleStatus_;
        }

        // ダメージ情報を取得
        public override BattleDamage GetBattleDamage()
        {
            return battleDamage_;
        }

        // バトルパワーを取得
        public override BattlePower GetBattlePower()
        {
            return battlePower_;
        }

        // キャラクターステータス表示を取得
        public override CharacterStatusDisplay GetStatusDisplay()
        {
            return statusDisplay_;
        }

        // ステータスを初期化
        private void InitStatus()
        {
            // Rebuilds every status object from the record for the current EnemyID, replacing any
            // battle state held in the old ones.
            InitStatus(DataLoader.GetData<MonsterData>(EnemyID));
        }

        // ステータスを初期化
        private void InitStatus(MonsterData monsterData)
        {
            // Starts from empty collections, so with a null record the enemy still gets non-null
            // status objects with no skills, resistances or weaknesses.
            List<string> skills = new List<string>();
            IDictionary<SkillElement, int> resistances = new Dictionary<SkillElement, int>();
            IDictionary<SkillElement, int> weaknesses = new Dictionary<SkillElement, int>();
            battlePower_ = new BattlePower();

            // 行動ステータスの初期化
            if (monsterData != null)
            {
                // バトルパワーの初期化
                battlePower_.CopyFrom(monsterData.BasePower);
                // 行動パワーの初期化
                skills.AddRange(monsterData.Skills);

                // バトルステータスの初期化
                foreach (SkillElement element in Enum.GetValues(typeof(SkillElement)))
                {
                    // An element listed several times counts as a stronger entry: Weaknesses of
                    // Fire, Fire, Ice gives Fire 2 and Ice 1. Each element is visited once, so Add
                    // never meets a duplicate key, and unlisted elements get no entry.
                    if (monsterData.Weaknesses.Contains(element))
                    {
                        weaknesses.Add(
                            element,
                            monsterData.Weaknesses.Count(x => x == element)
                        );
                    }
                    if (monsterData.Resistances.Contains(element))
                    {
                        resistances.Add(
                            element,
                            monsterData.Resistances.Count(x => x == element)
                        );
                    }
                }
            }

            actionStatus_ = new CharacterActionStatus(skills, null);
            // Essence.None is kept only when there is no record; otherwise it is replaced just
            // below.
            battleStatus_ = new CharacterBattleStatus(resistances, Essence.None, false, weaknesses);

            if (monsterData != null)
            {
                battleStatus_.Essence = monsterData.Essence;
            }

            statusDisplay_ = new EnemyStatusDisplay(this);

            // Damage tracking starts empty on every initialisation.
            battleDamage_ = new BattleDamage();
        }

        // アイテムの敵名簿ID判定
        public static bool IsValidID(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            // Same prefix rule as MonsterData.IsValidID, compared with invariant culture and
            // ignoring case.
            if (!id.StartsWith("enemy_", StringComparison.InvariantCultureIgnoreCase))
            {
                // 一致せず
                return false;
            }
            return true;
        }

        // 表示名を取得
        public static string GetDispName(string id, bool plural = false)
        {
            // The text key is "MES_" plus the ID, with "_Plural" appended when asked; for example,
            // "enemy_slime" with plural becomes "MES_enemy_slime_Plural".
            return TextMng.GetTextObj("MES_" + id + (plural ? "_Plural" : string.Empty)).GetDispText(0);
        }

        // ドロップ能力
        public override BattleDropType DropType { get; set; }

        // 盗み能力
        public override BattleDropType StealType { get; set; }

        // ボス判定
        public override bool Boss { get; set; }

        // ドロップ権利
        public override bool CanDrop { get; set; }

        // 回収判定
        public override bool Collected { get; set; }

        // OVKR状態
        public override bool Overkill { get; set; }

        // 死亡状態
        public override bool Finished { get; set; }

    }
}
