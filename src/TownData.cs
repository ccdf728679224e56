/*
 * Holds the town state most recently returned by the server in one shared instance, TownData.Town,
 * which SetupTown refills from a parsed town dictionary. Shop names and per-dungeon floor counts
 * and times are replaced on every call. The exchange slot count changes only when the server sends
 * it, and SetupTown never touches CurrentLocation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 街データ
/// サーバー返却値を格納しておくのに使用
/// </summary>
public class TownData
{
    /// <summary>
    /// 港データ
    /// </summary>
    public static TownData Town = new TownData();

    /// <summary>
    /// コンストラクタ
    /// </summary>
    private TownData()
    {
        // Collections start empty and ExchangeSlots starts at 0, so reads before the first
        // SetupTown see no data rather than null.
        Shops = new List<string>();
        Dungeons = new Dictionary<string, DungeonSizeData>();
        CurrentLocation = null;
        ExchangeSlots = 0;
    }

    /// <summary>
    /// 店リスト
    /// </summary>
    public List<string> Shops { get; private set; }
    /// <summary>
    /// ダンジョンキー, サイズ
    /// </summary>
    public Dictionary<string, DungeonSizeData> Dungeons { get; private set; }
    /// <summary>
    /// 現在位置
    /// </summary>
    public string CurrentLocation { get; set; }

    // キャラ交換所解放スロット数
    public int ExchangeSlots { get; private set; }

    /// <summary>
    /// 街データからの復元処理
    /// </summary>
    public void SetupTown(IDictionary<string, object> townDic)
    {
        if (townDic == null) {
            return;
        }

        Shops.Clear();
        if (townDic.ContainsKey("shops") && townDic["shops"] != null) {
            List<object> list = (List<object>)townDic["shops"];
            foreach (var s in list) {
                Shops.Add(s.ToString());
            }
        }

        Dungeons.Clear();
        if (townDic.ContainsKey("dungeons") && townDic["dungeons"] != null) {
            Dictionary<string, object> dic = (Dictionary<string, object>)townDic["dungeons"];
            foreach (KeyValuePair<string, object> d in dic) {
                Dictionary<string, object> d2 = d.Value as Dictionary<string, object>;
                // Each dungeon entry must carry numFloors and floorTime, both parsed from their
                // text. Example: {"numFloors":5,"floorTime":30.5} becomes DungeonSizeData(5,
                // 30.5f).
                Dungeons.Add(d.Key, new DungeonSizeData(int.Parse(d2["numFloors"].ToString()), float.Parse(d2["floorTime"].ToString())) );
            }
        }

        // キャラ交換所解放スロット数
        if (townDic.ContainsKey("exchangeSlots") && townDic["exchangeSlots"] != null) {
            // Without this key the previous slot count is kept, unlike Shops and Dungeons, which
            // are always cleared.
            ExchangeSlots = int.Parse(townDic["exchangeSlots"].ToString());
        }
    }
}


/// <summary>
/// ダンジョンデータの回数と時間.
/// </summary>
public struct DungeonSizeData
{
    public int NumFloors;
    public float FloorTime;

    public DungeonSizeData(int numFloors, float floorTime)
    {
        NumFloors = numFloors;
        FloorTime = floorTime;
    }
}
