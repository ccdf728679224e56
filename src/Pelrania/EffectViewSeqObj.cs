/*
 * Sequence entry for the effect viewer. OnInit resets fading and creates and initialises an
 * EffectViewScene, Update forwards each frame to that scene, and OnTerm terminates and drops it;
 * Update relies on OnInit having run first.
 */
using UnityEngine;

namespace Pelrania {
/**  エフェクトビューワシーケンス.
 */
public class EffectViewSeqObj : SequenceObj {
  #region 関数.
  /// コンストラクタ.
  public EffectViewSeqObj(SEQID seqID) {
    Init(seqID);
  }
  #endregion

  #region プライベート関数.
  /// 初期化処理を行う.
  void Init(SEQID seqID) {
    seqID_ = seqID;
    isPause_ = false;
  }

  /// 終了処理を行う.
  void Term() {
  }
  #endregion

  #region 仮想関数.
  /// 更新処理を行う.
  public override void Update() {
    scene_.Update();
  }

  /// 初期化通知.
  public override void OnInit(SEQID prevSeqID, int param) {
    // Resetting the fade manager happens before the scene is built.
    FadeMng.GetInstance().Reset();

    scene_ = new EffectViewScene();
    scene_.Init();
  }

  /// 終了通知.
  /// isAbort:強制終了かどうか.
  public override void OnTerm(bool isAbort) {
    scene_.Term();
    scene_ = null;
  }

  /// 復帰通知.
  public override void OnReturn(SEQID retSeqID, int param) {
  }
  #endregion

  #region 変数.
  // シーン制御.
  private EffectViewScene scene_;
  #endregion
}  // public class EffectViewSeqObj : SequenceObj.
}
