/// <summary>
/// Groups a map name with its array of SpotData; both are null until the loader fills them.
/// PreDestroy clears the name, calls PreDestroy on each non-null spot, nulls its slot, then drops
/// the array. A null array is skipped.
/// </summary>
public class SpotSetData
{
    //---プロパティ宣言---
    public string MapName
    {
        get; set;
    }
    public SpotData[] Spots
    {
        get; set;
    }

    //--- メソッド宣言 ---
    public SpotSetData()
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
        MapName = null;
        Spots = null;
    }


    //終了処理
    private void Term()
    {
        MapName = null;
        if (Spots != null)
        {
            for (int i = 0; i < Spots.Length; i++)
            {
                if (Spots[i] != null)
                {
                    Spots[i].PreDestroy();
                    Spots[i] = null;
                }
            }
            Spots = null;
        }
    }
}
