/*
 * Base for effect viewer parts that holds a display flag and an operate flag, both true after
 * construction, which subclasses such as the menu read when they refresh their controls.
 */
using UnityEngine;

/**  エフェクトビューワ部品基底クラス.
 */
public class EffectViewPartsBase
{
  #region 変数.
  // 表示フラグ.
  protected bool isDisp_;
  // 操作フラグ.
  protected bool isOperate_;
  #endregion

  #region 関数.
  /// コンストラクタ.
  public EffectViewPartsBase() {
    isDisp_    = true;
    isOperate_ = true;
  }

  /// 表示情報を設定する.
  public void SetDisp(bool isDisp) {
    isDisp_ = isDisp;
  }

  /// 操作情報を設定する.
  public void SetOperate(bool isOperate) {
    isOperate_ = isOperate;
  }
  #endregion
}  // public class EffectViewPartsBase.
