/*
 * A plain record for one spot: its type, optional name and scene rectangle. Construction resets
 * them to None, null and an all-zero rectangle, and PreDestroy calls a Term that does nothing.
 */
using UnityEngine;

public class SpotData
{
    //---プロパティ宣言---
    public SpotType SpotType
    {
        get; set;
    }
    public string SpotName
    {
        get; set;
    }
    public Rect Rect
    {
        get; set;
    }

    //--- メソッド宣言 ---
    public SpotData()
    {
        Init();
    }

    public void PreDestroy()
    {
        Term();
    }

    //--- メソッド定義 ---

    //初期化処理
    private void Init()
    {
        SpotType = SpotType.None;
        SpotName = null;
        Rect = Rect.MinMaxRect(0f, 0f, 0f, 0f);
    }

    //終了処理
    private void Term()
    {

    }
}
