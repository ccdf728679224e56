///============================================================================
/// <summary>
/// 共通背景UI
///   common background screen UI
/// </summary>
///============================================================================
using UnityEngine;
using solritor;

namespace Pelrania
{
/// <summary>
/// Background that creates the common wall image at full fit on construction and destroys it in
/// PreDestroy.
/// </summary>
public class CommonBg : BackdropBg
{

    //-------------------------------------------------------------------------
    // 関数定義
    //-------------------------------------------------------------------------
    //-------------
    //初期化[コンストラクタ]
    public CommonBg()
    {
        // Runs after the base constructor, so the base flags are already set when CreateBg runs.
        Init();
    }
    //終了化
    override public void PreDestroy()
    {
        Term();
    }

    private void Init()
    {
        ///ボタン生成
        // create a button image
        CreateBg( "common/common_wall", FIT_TYPE.FULL );
    }

    private void Term()
    {
        // Releases the controls made in Init; without this call they stay registered in UIMng.
        DestroyBg();
    }
};
} // namespace Pelrania
