/*
 * Loads the AI skill table from the JSON text asset "ai/AISkills" into static lookups, then
 * answers queries about skill IDs and enemy priority from them. Init fills a skill-ID-to-group
 * map, an ordered enemy priority list, twelve special skill ID sets and one standard revive ID.
 * Each section found in the JSON replaces that table's old contents, while a missing section
 * leaves it as it was. Before Init runs, or for unknown IDs, queries fall back to None, false,
 * Int32.MaxValue or an empty string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;

namespace Pelrania {
/*****************************************************************
 * @brief  各種戦闘用データベース操作ユーティリティ.
 *****************************************************************/
public class BattleUty {

    // スキルグループ種別.
    public enum SkillGroup {
        /// <summary>
        /// GetSkillGroup returns None for any skill ID absent from the loaded map.
        /// </summary>
        None = 0,           // ダミー.
        Attack,             // 通常攻撃.
        Attack_Strong,      // 特攻系攻撃.
        MagicAttack,        // ベース魔法攻撃.
        MagicAttack_Strong, // 特攻系魔法攻撃.
        MagicAttack_CounterDark,// 対闇カウンター.
        Enfeeble,           // 弱体魔法.
        Cover,              // かばう.
        Cover_Uncertain,    // かばう（使用不確定）.
        Heal,               // 単体回復魔法.
        Heal_AoE,           // 全体回復魔法.
        Revive,             // 回復魔法.
        Collect,            // ドレイン系魔法.
        Enhance_Offensive,  // ステータスアップ（物理攻撃）.
        Enhance_Defensive,  // ステータスアップ（物理防御）.
        CutOff,             // たちきり系.
        Misc,               // その他.

        /// <summary>
        /// Count of groups, not a real group; the JSON can still name it because Enum.Parse accepts
        /// any member name.
        /// </summary>
        Num,
    }

    // キャラのスキルIDをスキルグループ種別に紐づけたデータ.
    private static Dictionary<string, SkillGroup>   g_skillDic = new Dictionary<string, SkillGroup>();
    // 攻撃時ターゲット優先度リストにあるキャラのID.
    private static List<string>  g_priorEnemyList    = new List<string>();

    // 特定スキルIDセット：必殺.
    private static HashSet<string>  assassinateIDs  = new HashSet<string>();
    // 特定スキルIDセット：両刃.
    private static HashSet<string>  doubleEdgedIDs  = new HashSet<string>();
    // 特定スキルIDセット：ドレイン.
    private static HashSet<string>  drainIDs        = new HashSet<string>();
    // 特定スキルIDセット：ドレイン（共有）.
    private static HashSet<string>  drainShareIDs   = new HashSet<string>();
    // 特定スキルIDセット：リバイブ（回復系）.
    private static HashSet<string>  reviveIDs       = new HashSet<string>();
    // 特定スキルIDセット：リバイブ（物理or魔法の状態変化）.
    private static HashSet<string>  doubleStatusIDs = new HashSet<string>();
    // 特定スキルIDセット：ぬすむ.
    private static HashSet<string>  mugIDs          = new HashSet<string>();
    // 特定スキルIDセット：にげる（魔法）.
    private static HashSet<string>  escapeIDs       = new HashSet<string>();
    // 特定スキルIDセット：にげだす（物理）.
    private static HashSet<string>  fleeIDs         = new HashSet<string>();
    // 特定スキルIDセット：たちきり.
    private static HashSet<string>  cutOffIDs       = new HashSet<string>();
    // 特定スキルIDセット：対聖かばう.
    private static HashSet<string>  targetLightIDs  = new HashSet<string>();
    // 特定スキルIDセット：対闇かばう.
    private static HashSet<string>  targetDarkIDs   = new HashSet<string>();
    // 特定スキルIDセット：蘇生.
    private static string  standardReviveID = string.Empty;

#region PUBLIC_METHOD
    /// 初期化.
    public static void Init() {
        // The deserialized root is cast straight to IDictionary, so the asset's top level must be
        // a JSON object.
        var jsonObj = (IDictionary)Json.Deserialize(DataLoader.GetAsset<UnityEngine.TextAsset>("ai/AISkills").text);

        // スキルIDとスキルグループの紐づけ.
        if (jsonObj.Contains("skillDictionary")) {
            // Clearing first matters because Dictionary.Add throws on an existing key, so a second
            // Init would otherwise fail on the first repeated skill ID.
            g_skillDic.Clear();
            var list = jsonObj["skillDictionary"] as IDictionary<string, object>;
            foreach (var pair in list) {
                // Enum.Parse matches member names case-sensitively and also accepts numeric
                // strings; for example "Heal_AoE" maps to Heal_AoE and "9" maps to Heal. Any other
                // text throws ArgumentException and stops Init partway.
                g_skillDic.Add(pair.Key, (SkillGroup)Enum.Parse(typeof(SkillGroup), pair.Value.ToString()));
            }
        }

        // 優先ターゲットとなる敵の一覧.
        if (jsonObj.Contains("enemyPriorityList")) {
            g_priorEnemyList.Clear();
            // Cast<string> runs lazily inside AddRange, so a non-string entry throws
            // InvalidCastException there; list order is kept because the index becomes the
            // priority.
            var enemyIDs = (jsonObj["enemyPriorityList"] as IList).Cast<string>();
            g_priorEnemyList.AddRange(enemyIDs);
        }

        // 特定のスキルIDセット.
        if (jsonObj.Contains("specialSkillIDs")) {
            // A direct cast, unlike the as-casts used elsewhere, throws if this section is not an
            // object.
            var list = (IDictionary<string, object>)jsonObj["specialSkillIDs"];
            {
                if (list.ContainsKey("assassinate")) {
                    assassinateIDs.Clear();
                    // Each set is cleared and then filled from its JSON array, so it mirrors the
                    // asset, and duplicate IDs in the array collapse into one entry.
                    assassinateIDs.UnionWith((list["assassinate"] as IList).Cast<string>());
                }
                if (list.ContainsKey("doubleEdged")) {
                    doubleEdgedIDs.Clear();
                    doubleEdgedIDs.UnionWith((list["doubleEdged"] as IList).Cast<string>());
                }
                if (list.ContainsKey("drain")) {
                    drainIDs.Clear();
                    drainIDs.UnionWith((list["drain"] as IList).Cast<string>());
                }
                if (list.ContainsKey("drainShare")) {
                    drainShareIDs.Clear();
                    drainShareIDs.UnionWith((list["drainShare"] as IList).Cast<string>());
                }
                if (list.ContainsKey("revive")) {
                    reviveIDs.Clear();
                    reviveIDs.UnionWith((list["revive"] as IList).Cast<string>());
                }
                if (list.ContainsKey("doubleStatus")) {
                    doubleStatusIDs.Clear();
                    doubleStatusIDs.UnionWith((list["doubleStatus"] as IList).Cast<string>());
                }
                if (list.ContainsKey("mug")) {
                    mugIDs.Clear();
                    mugIDs.UnionWith((list["mug"] as IList).Cast<string>());
                }
                if (list.ContainsKey("escape")) {
                    escapeIDs.Clear();
                    escapeIDs.UnionWith((list["escape"] as IList).Cast<string>());
                }
                if (list.ContainsKey("flee")) {
                    fleeIDs.Clear();
                    fleeIDs.UnionWith((list["flee"] as IList).Cast<string>());
                }
                if (list.ContainsKey("cutOff")) {
                    cutOffIDs.Clear();
                    cutOffIDs.UnionWith((list["cutOff"] as IList).Cast<string>());
                }
                if (list.ContainsKey("targetLight")) {
                    targetLightIDs.Clear();
                    targetLightIDs.UnionWith((list["targetLight"] as IList).Cast<string>());
                }
                if (list.ContainsKey("targetDark")) {
                    targetDarkIDs.Clear();
                    targetDarkIDs.UnionWith((list["targetDark"] as IList).Cast<string>());
                }
                if (list.ContainsKey("standardRevive")) {
                    // Unlike the sets, this is a single value taken through ToString; it stays
                    // empty until a loaded section provides it.
                    standardReviveID = list["standardRevive"].ToString();
                }
            }
        }
    }

    #region スキルグループ取得・判定.
    /// スキルグループ.
    public static SkillGroup GetSkillGroup(string skillID) {
        // A lookup miss yields None, so callers cannot tell an unlisted skill from one mapped to
        // None.
        if (g_skillDic.ContainsKey(skillID)) {
            return g_skillDic[skillID];
        }
        return SkillGroup.None;
    }
    /// 引数のスキルがスキルグループのものであるか.
    public static bool IsSkillGroupSkillID(string skillID, SkillGroup skillGroup) {
        // Because unknown IDs map to None, asking about None returns true for every unlisted
        // skill.
        return GetSkillGroup(skillID) == skillGroup;
    }
    #endregion  // スキルグループ取得・判定.

    #region 特定のスキルIDセット取得・判定.
    /// <summary>
    /// Each of these checks is a plain set lookup that returns false until Init has loaded that
    /// set.
    /// </summary>
    public static bool IsAssassinateSkillID(string skillID) {
        return assassinateIDs.Contains(skillID);
    }
    public static bool IsDoubleEdgedSkillID(string skillID) {
        return doubleEdgedIDs.Contains(skillID);
    }
    public static bool IsDrainSkillID(string skillID) {
        return drainIDs.Contains(skillID);
    }
    public static bool IsDrainShareSkillID(string skillID) {
        return drainShareIDs.Contains(skillID);
    }
    public static bool IsReviveSkillID(string skillID) {
        return reviveIDs.Contains(skillID);
    }
    public static string GetStandardReviveSkillID() {
        // Returns an empty string until Init has read "standardRevive".
        return standardReviveID;
    }
    public static bool IsDoubleStatusSkillID(string skillID) {
        return doubleStatusIDs.Contains(skillID);
    }
    public static bool IsMugSkillID(string skillID) {
        return mugIDs.Contains(skillID);
    }
    public static bool IsEscapeSkillID(string skillID) {
        return escapeIDs.Contains(skillID);
    }
    public static bool IsFleeSkillID(string skillID) {
        return fleeIDs.Contains(skillID);
    }
    public static bool IsCutOffSkillID(string skillID) {
        return cutOffIDs.Contains(skillID);
    }
    public static bool IsTargetLightSkillID(string skillID) {
        return targetLightIDs.Contains(skillID);
    }
    public static bool IsTargetDarkSkillID(string skillID) {
        return targetDarkIDs.Contains(skillID);
    }

    /// スキルが混乱状態になった場合でも使用可能な魔法か.
    public static bool IsUsableInConfusionSkillID(string skillID) {
        // A skill listed in both the revive and escape sets, or in either one, is refused; every
        // other skill, including unknown IDs, counts as usable.
        if (IsReviveSkillID(skillID)) {
            return false;  // 回復魔法は使用不可能.
        }
        if (IsEscapeSkillID(skillID)) {
            return false;  // にげる系は使用不可能.
        }
        return true;
    }
    #endregion  // 特定のスキルIDセット取得・判定.

    #region 攻撃時ターゲット優先度取得.
    /// 攻撃対象優先度を取得.
    public static int GetEnemyPriority(string enemyID) {
        // The priority is the position in the JSON list, so lower means earlier. For a list
        // ["a","b"], "b" gives 1, and IndexOf returns the first position if an ID appears twice.
        var idx = g_priorEnemyList.IndexOf(enemyID);
        if (idx >= 0) {
            return idx;
        }
        // Unlisted enemies get the largest int, so an ascending sort puts every listed enemy ahead
        // of them.
        return Int32.MaxValue;
    }
    #endregion  // 攻撃時ターゲット優先度取得.
#endregion
}
}  // namespace Pelrania.
