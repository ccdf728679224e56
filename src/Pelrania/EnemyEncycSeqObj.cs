/*
 * Sequence for the enemy encyclopedia that pairs a home scene, which supplies the navigation bar
 * and manual popup, with an EnemyEncycScene. OnInit builds both and enables the home scene. Each
 * Update sets the bar's mode from the scene's state, updates the home scene, dispatches at most
 * one pressed bar button to the scene, and then updates the scene. OnTerm tears them down in
 * reverse order.
 */
using UnityEngine;

namespace Pelrania {
/**************************************************************
 * @brief  図鑑モンスターシーケンスクラス.
 **************************************************************/
public class EnemyEncycSeqObj : SequenceObj {
#region PUBLIC_METHOD
  /// コンストラクタ.
  public EnemyEncycSeqObj(SEQID seqID) {
    Init(seqID);
  }
#endregion
#region PRIVATE_METHOD
  /// 初期化処理を行う.
  void Init(SEQID seqID) {
    seqID_ = seqID;
    isPause_ = false;
  }
  /// 終了処理を行う.
  void Term() {
  }
#endregion
#region VIRTUAL_FUNCTION
  /// 更新処理を行う.
  public override void Update() {
    // HOMEナビバーのモードを設定.
    HomeNaviBar.Mode mode = (scene_.IsEnemyDetailViewing() ? 
      HomeNaviBar.Mode.EnemyEncycEnemyDetail : HomeNaviBar.Mode.EnemyEncyc);
    // The mode is set before the home scene updates, so the bar matches the detail or list state
    // in the same frame.
    homeScene_.GetHomeNaviBar().SetMode(mode);
    homeScene_.Update();
    // HOMEナビバーの判定項目を実行する.
    DispatchHomeNaviBarResult();

    // シーンを更新する.
    scene_.Update();
  }

  /// 初期化通知.
  public override void OnInit(SEQID prevSeqID, int param) {
    FadeMng.GetInstance().Reset();

    homeScene_ = new AvatarHomeScene();
    homeScene_.Init();
    // HOMEシーンの表示/操作を有効にする.
    homeScene_.SetDisp(true);
    homeScene_.SetOperate(true);

    scene_ = new EnemyEncycScene();
    scene_.Init();
  }

  /// 終了通知.
  /// isAbort:強制終了かどうか.
  public override void OnTerm(bool isAbort) {
    // シーンを破棄する.
    scene_.Term();
    scene_ = null;

    // HOMEシーンを破棄する.
    homeScene_.Term();
    homeScene_ = null;
  }

  /// 復帰通知.
  public override void OnReturn(SEQID retSeqID, int param) {
  }
#endregion

#region PUBLIC_METHOD
  public AvatarHomeScene GetHomeScene() {
    return homeScene_;
  }
#endregion

#region HomeNaviBar

  /// HOMEナビバーの判定項目を実行する.
  private void DispatchHomeNaviBarResult() {
    // Androidのバックキーは先頭のボタンとして扱う.
    bool isBackKey = false;
    // On Android, the Escape key press is treated as a press of button 0.
    if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape)) {
      isBackKey = true;
    }

    // リストの最大数だけ繰り返し.
    for (int i = 0; i < 28; ++ i) {
      bool isDecide = homeScene_.GetHomeNaviBar().IsButtonDecide((HomeNaviBar.BTN_ID)i);
      if (i == 0) {
        isDecide |= isBackKey;
      }
      if (isDecide) {
        // Buttons are reset before dispatch, so the command runs once, and the break limits
        // handling to one command per frame.
        homeScene_.GetHomeNaviBar().ResetAllButton();
        scene_.DoHomeNaviBarButtonCommand((HomeNaviBar.BTN_ID)i);
        break;
      }
    }
  }
#endregion

#region PRIVATE_MEMBER_VALUE
  AvatarHomeScene homeScene_;
  // シーン制御.
  private EnemyEncycScene scene_;
#endregion
}
}
