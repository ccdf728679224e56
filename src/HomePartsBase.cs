// ホーム部品基本実装 管理
using UnityEngine;

public class HomePartsBase
{
    // メンバ変数

    //-------------------------------------------------------------------
    // protected

    // 表示有り無しのフラグ
    protected bool isDisp_;

    // 操作有りかどうかのフラグ
    protected bool isOperate_;


    //-------------------------------------------------------------------
    // メソッド

    //-------------------------------------------------------------------
    // public

    // コンストラクタ
    public HomePartsBase()
    {
        // Both flags start true, so a derived part is shown and accepts input until SetDisp or
        // SetOperate clears them; HomeStamina's Init sets both back to false.
        isDisp_ = true;
        isOperate_ = true;
    }

    // 表示フラグセット
    public void SetDisp(bool isDisp)
    {
        isDisp_ = isDisp;
    }


    // 操作フラグセット
    public void SetOperate(bool isOperate)
    {
        isOperate_ = isOperate;
    }
}
