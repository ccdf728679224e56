/*
 * Holds one character's skill-driven actions, the turns left before each can fire, and the state
 * of the current action choice and its targets. The constructor and Reinitialize both go through
 * Init, which rebuilds ActionInfos from skill IDs looked up through DataLoader and resets the
 * selection, the target indexes, the candidate lists and the done flag. The Tick and Set charge
 * methods then move each entry's RestTurnNum, and IsActionExecutable reports an entry as ready at
 * zero. GetProgressData and ParseProgressData turn ActionInfos into nested string-keyed
 * dictionaries and back, with ActionInfo handling each entry's fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania {

  /// <summary>
  /// キャラクター行動状態
  /// </summary>
  public class CharacterActionStatus {

    /********************************
     * 公開プロパティ
     ********************************/

    /// <summary>
    /// 行動情報一覧
    /// </summary>
    public Dictionary<int, ActionInfo> ActionInfos { get; private set; }

    /// <summary>
    /// 選択中の行動インデックス
    /// </summary>
    public int ActionSelectIndex { get; set; }

    /// <summary>
    /// 行動対象の陣営インデックス
    /// </summary>
    public int ActionTargetPartyIndex { get; set; }

    /// <summary>
    /// 行動対象のキャラクターインデックス
    /// </summary>
    public int ActionTargetCharacterIndex { get; set; }

    /// <summary>
    /// 行動対象のキャラクター候補インデックス一覧
    /// </summary>
    public List<int> ActionTargetCharacterCandidates { get; private set; }

    /// <summary>
    /// 行動適合キャラクター候補一覧
    /// </summary>
    public List<int> ActionMatchedCharacterCandidates { get; private set; }

    /// <summary>
    /// 行動完了
    /// </summary>
    public bool ActionDone { get; set; }

    /********************************
     * 公開メソッド
     ********************************/

    public CharacterActionStatus(IList<string> skills, IList<int> indexes = null) {
      // The dictionary must exist before Init, because SetupActionInfoList snapshots its current
      // contents. Here it is still empty, so nothing is restored. A null skills list throws here.
      ActionInfos = new Dictionary<int, ActionInfo>(skills.Count);
      Init(skills, indexes);
    }

    /// <summary>
    /// 行動対象のキャラクター候補を設定する
    /// </summary>
    public void SetupActionTargetCharacterCandidates(int candidate) {
      // These candidate methods fill the lists that Init creates. This overload leaves exactly one
      // entry.
      ActionTargetCharacterCandidates.Clear();
      ActionTargetCharacterCandidates.Add(candidate);
    }

    /// <summary>
    /// 行動対象のキャラクター候補を設定する
    /// </summary>
    public void SetupActionTargetCharacterCandidates(IList<int> candidates) {
      ActionTargetCharacterCandidates.Clear();

      // A null list leaves the candidates empty, the same as calling the Clear method.
      if (candidates != null) {
        ActionTargetCharacterCandidates.AddRange(candidates);
      }
    }

    /// <summary>
    /// 行動対象のキャラクター候補をクリアする
    /// </summary>
    public void ClearActionTargetCharacterCandidates() {
      ActionTargetCharacterCandidates.Clear();
    }

    /// <summary>
    /// 行動適合キャラクター候補を設定する
    /// </summary>
    public void SetupActionMatchedCharacterCandidates(int candidate) {
      ActionMatchedCharacterCandidates.Clear();
      ActionMatchedCharacterCandidates.Add(candidate);
    }

    /// <summary>
    /// 行動適合キャラクター候補を設定する
    /// </summary>
    public void SetupActionMatchedCharacterCandidates(IList<int> candidates) {
      ActionMatchedCharacterCandidates.Clear();

      if (candidates != null) {
        ActionMatchedCharacterCandidates.AddRange(candidates);
      }
    }

    /// <summary>
    /// 行動適合キャラクター候補をクリアする
    /// </summary>
    public void ClearActionMatchedCharacterCandidates() {
      ActionMatchedCharacterCandidates.Clear();
    }

    /// <summary>
    /// Skill Idsを再設定する
    /// </summary>
    public void Reinitialize(IList<string> skills, IList<int> indexes = null, bool initializeTurns = true) {
      // Init assigns new candidate lists, so list references taken earlier stop tracking this
      // object. With initializeTurns false, the old turn counters survive if the skill layout is
      // unchanged.
      Init(skills, indexes, initializeTurns);
    }

    /********************************
     * 非公開メソッド
     ********************************/

    /// <summary>
    /// 初期化
    /// </summary>
    private void Init(IList<string> skills, IList<int> indexes, bool initializeTurns = true) {
      SetupActionInfoList(skills, indexes, initializeTurns);
      // -1 means nothing is selected, since IsActionSelect tests for a value of at least 0.
      ActionSelectIndex = -1;
      ActionTargetPartyIndex = 0;
      ActionTargetCharacterIndex = 0;
      ActionTargetCharacterCandidates = new List<int>();
      ActionMatchedCharacterCandidates = new List<int>();
      ActionDone = false;
    }

    /// <summary>
    /// 行動情報一覧をセットアップする
    /// </summary>
    private void SetupActionInfoList(IList<string> skills, IList<int> indexes, bool initializeTurns = true) {
      // Snapshot of the previous entries, needed because ActionInfos is cleared and refilled
      // below. It holds the same ActionInfo objects, not copies.
      Dictionary<int, ActionInfo> srcActionInfos = new Dictionary<int, ActionInfo>();

      foreach (KeyValuePair<int, ActionInfo> data in ActionInfos) {
        srcActionInfos.Add(data.Key, data.Value);
      }

      ActionInfos.Clear();

      for (int i = 0; i < skills.Count; i++) {
        // A skill that DataLoader does not find is skipped, so the dictionary can have fewer
        // entries than skills.Count. The remaining keys still follow the original position. For
        // example, ["a","x","b"] with "x" unknown and no indexes gives keys 0 and 2.
        SkillData skillData = DataLoader.GetData<SkillData>(skills[i]);
        ActionInfo actionInfo;

        if (skillData != null) {
          actionInfo = new ActionInfo();
          actionInfo.PeriodTurnNum = skillData.ChargeTurns;
          // New entries start at 0 turns, so they count as executable until a charge method sets
          // them.
          actionInfo.RestTurnNum = 0;
          actionInfo.StartTurnNum = 0;

          if (skillData.HasParameter(SkillParameter.StartTurns) == true) {
            actionInfo.StartTurnNum = skillData.GetStartTurns();
          }

          actionInfo.FixedStartTurnNum = false;

          if (skillData.HasParameter(SkillParameter.FixedStartTurns) == true) {
            actionInfo.FixedStartTurnNum = skillData.IsFixedStartTurns();
          }

          actionInfo.SkillID = skillData.ID;
        } else {
          continue;
        }

        // The key comes from indexes when that list is long enough for position i, otherwise it is
        // i itself. Two equal keys make Add throw ArgumentException.
        int index = (indexes != null && i < indexes.Count) ? indexes[i] : i;

        ActionInfos.Add(index, actionInfo);
      }

      // When turns are being initialized, the fresh entries with RestTurnNum 0 are kept and the
      // snapshot is dropped.
      if (initializeTurns == true) {
        return;
      }

      // 詠唱状態を復帰するか判定
      if (ActionInfos.Count != srcActionInfos.Count) {
        return;
      }

      bool check = false;

      foreach (KeyValuePair<int, ActionInfo> data in ActionInfos) {
        int index = data.Key;
        ActionInfo actionInfo = data.Value;

        if (srcActionInfos.ContainsKey(index) == false) {
          check = true;
          break;
        }

        if (srcActionInfos[index].SkillID != actionInfo.SkillID) {
          check = true;
          break;
        }
      }

      if (check == false) {
        // The restored objects carry their old PeriodTurnNum and start values too, so freshly
        // loaded ChargeTurns values are discarded in this branch.
        ActionInfos.Clear();

        foreach (KeyValuePair<int, ActionInfo> data in srcActionInfos) {
          ActionInfos.Add(data.Key, data.Value);
        }
      }
    }

    /// <summary>
    /// 行動数を取得する
    /// </summary>
    public int GetActionNum() {
      return ActionInfos.Count;
    }

    /// <summary>
    /// すべての行動のターンを経過させる
    /// </summary>
    public void TickActionAll(int turnNum) {
      // TickAction changes fields of the stored ActionInfo objects rather than the dictionary
      // itself, so walking Keys while calling it does not invalidate the enumeration.
      foreach (int index in ActionInfos.Keys) {
        TickAction(index, turnNum);
      }
    }

    /// <summary>
    /// すべての行動のターンを設定する
    /// </summary>
    public void SetActionChargeAll(int restTurnNum) {
      foreach (int index in ActionInfos.Keys) {
        SetActionCharge(index, restTurnNum);
      }
    }

    /// <summary>
    /// すべての行動のターンをランダム設定する
    /// </summary>
    public void SetActionChargeByRandomAll() {
      foreach (int index in ActionInfos.Keys) {
        SetActionChargeByRandom(index);
      }
    }

    /// <summary>
    /// 行動のターンを経過させる
    /// </summary>
    public void TickAction(int actionIndex, int turnNum) {
      if (ActionInfos.ContainsKey(actionIndex) == true) {
        ActionInfo info = ActionInfos[actionIndex];
        // Clamped at zero. For example, 2 turns left with a tick of 3 gives 0, not -1.
        info.RestTurnNum = Math.Max(info.RestTurnNum - turnNum, 0);
      }
    }

    /// <summary>
    /// 行動のターンを設定する
    /// </summary>
    public void SetActionCharge(int actionIndex, int restTurnNum) {
      if (ActionInfos.ContainsKey(actionIndex) == true) {
        ActionInfo info = ActionInfos[actionIndex];
        // Negative input is stored as 0, which makes the action executable.
        info.RestTurnNum = Math.Max(restTurnNum, 0);
      }
    }

    /// <summary>
    /// 行動のターンをランダム設定する
    /// </summary>
    public void SetActionChargeByRandom(int actionIndex) {
      if (ActionInfos.ContainsKey(actionIndex) == true) {
        ActionInfo info = ActionInfos[actionIndex];

        // A negative start value makes the action ready at once. A start value at or above the
        // period is used as is.
        if (info.StartTurnNum < 0) {
          info.RestTurnNum = 0;
        } else if (info.StartTurnNum >= info.PeriodTurnNum) {
          info.RestTurnNum = info.StartTurnNum;
        } else {
          if (info.FixedStartTurnNum == true) {
            info.RestTurnNum = info.StartTurnNum;
          } else {
            // For ints, UnityEngine.Random.Range excludes the upper bound. For example, start 1
            // and period 4 gives 1, 2 or 3, never 4.
            info.RestTurnNum = UnityEngine.Random.Range(info.StartTurnNum, info.PeriodTurnNum);
          }
        }
      }
    }

    /// <summary>
    /// 行動のターンをリセットする
    /// </summary>
    public void ResetActionCharge(int actionIndex) {
      if (ActionInfos.ContainsKey(actionIndex) == true) {
        ActionInfo info = ActionInfos[actionIndex];
        // Puts the action back to a full cycle, for example 3 turns when PeriodTurnNum is 3.
        info.RestTurnNum = info.PeriodTurnNum;
      }
    }

    /// <summary>
    /// 行動が実行可能か判定する
    /// </summary>
    public bool IsActionExecutable(int actionIndex) {
      if (ActionInfos.ContainsKey(actionIndex) == true) {
        // Only exactly zero counts as ready. An unknown index returns false below.
        return ActionInfos[actionIndex].RestTurnNum == 0;
      }

      return false;
    }

    /// <summary>
    /// 行動完了をリセットする
    /// </summary>
    public void ResetActionDone() {
      ActionDone = false;
    }

    /// <summary>
    /// 行動選択をリセットする
    /// </summary>
    public void ResetActionSelect() {
      ActionSelectIndex = -1;
    }

    /// <summary>
    /// 行動選択中か判定する
    /// </summary>
    public bool IsActionSelect() {
      return (ActionSelectIndex >= 0);
    }

    /// <summary>
    /// セーブデータを取得する
    /// </summary>
    public IDictionary GetProgressData() {
      // Integer keys are written as strings. ParseProgressData turns them back with Int32.Parse.
      IDictionary data = new Dictionary<string, object>();
      IDictionary actionInfos = new Dictionary<string, IDictionary>();

      foreach (KeyValuePair<int, ActionInfo> pair in ActionInfos) {
        actionInfos.Add(pair.Key.ToString(), pair.Value.GetProgressData());
      }

      data.Add("actionInfos", actionInfos);

      return data;
    }

    /// <summary>
    /// 進捗状態データを解析する
    /// </summary>
    public void ParseProgressData(IDictionary data) {
      if (data == null) {
        return; // do nothing.
      }

      if (data.Contains("actionInfos") == true && data["actionInfos"] != null) {
        IDictionary actionInfos = (data["actionInfos"] as IDictionary);

        if (actionInfos != null) {
          // Existing entries are replaced outright. Selection, target and done state are left
          // untouched.
          ActionInfos.Clear();

          foreach (string key in actionInfos.Keys) {
            ActionInfo obj = new ActionInfo();
            obj.ParseProgressData(actionInfos[key] as IDictionary);

            // A key that is not an integer throws FormatException. Keys such as "1" and "01" parse
            // to the same int and make Add throw.
            ActionInfos.Add(Int32.Parse(key), obj);
          }
        }
      }
    }
  }

  /// <summary>
  /// 行動情報
  /// </summary>
  public class ActionInfo {

    /********************************
     * 公開変数
     ********************************/

    /// <summary>
    /// スキルのID
    /// </summary>
    public string SkillID;

    /// <summary>
    /// スキル発動周期のターン数
    /// </summary>
    public int PeriodTurnNum;

    /// <summary>
    /// スキル発動までの残りのターン数
    /// </summary>
    /// <remarks>
    /// 0ターンの場合スキル発動可能
    /// </remarks>
    public int RestTurnNum;

    /// <summary>
    /// スキル発動カウント開始ターン数
    /// </summary>
    public int StartTurnNum;

    /// <summary>
    /// スキル発動カウント開始ターン数固定フラグ
    /// </summary>
    public bool FixedStartTurnNum;

    /********************************
     * 公開メソッド
     ********************************/

    public ActionInfo() {
    }

    /// <summary>
    /// These key names must match the ones ParseProgressData reads back.
    /// </summary>
    public IDictionary GetProgressData() {
      IDictionary data = new Dictionary<string, object>();

      data.Add("skillId", SkillID);
      data.Add("periodTurn", PeriodTurnNum);
      data.Add("restTurn", RestTurnNum);
      data.Add("startTurn", StartTurnNum);
      data.Add("fixedStartTurn", FixedStartTurnNum);

      return data;
    }

    /// <summary>
    /// A field is overwritten only when its key is present and non-null, otherwise it keeps its
    /// current value. Each value goes through ToString and then Parse, so 3 and "3" both give 3.
    /// bool.Parse accepts the "True" and "False" text that bool.ToString produces.
    /// </summary>
    public void ParseProgressData(IDictionary data) {
      if (data == null) {
        return; // do nothing.
      }

      if (data.Contains("skillId") == true && data["skillId"] != null) {
        SkillID = data["skillId"].ToString();
      }

      if (data.Contains("periodTurn") == true && data["periodTurn"] != null) {
        PeriodTurnNum = Int32.Parse(data["periodTurn"].ToString());
      }

      if (data.Contains("restTurn") == true && data["restTurn"] != null) {
        RestTurnNum = Int32.Parse(data["restTurn"].ToString());
      }

      if (data.Contains("startTurn") == true && data["startTurn"] != null) {
        StartTurnNum = Int32.Parse(data["startTurn"].ToString());
      }

      if (data.Contains("fixedStartTurn") == true && data["fixedStartTurn"] != null) {
        FixedStartTurnNum = bool.Parse(data["fixedStartTurn"].ToString());
      }
    }
  }
}
