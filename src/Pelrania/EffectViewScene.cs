/*
 * Runs the effect viewer screen. Init picks the first effect ID, builds the menu and labels it,
 * but creates no effect. Each Update handles button presses, forces the menu visible and operable,
 * redraws the current effect and shows its frame counter. Pressing previous, next or play replaces
 * the effect object and starts it, so an effect first appears only after a button press.
 */
using UnityEngine;

namespace Pelrania {
/**  エフェクトビューワシーン.
 */
public class EffectViewScene {
  #region 関数.
  /// 更新処理を行う.
  public void Update() {
    // 操作を処理する.
    ProcOperate();

    // メニューの表示を有効にする.
    menu_.SetDisp(true);
    menu_.SetOperate(true);
    menu_.Update();

    // 表示情報を更新する.
    SetupDisp();

    // メニューコントロールのメッセージを更新する.
    SetupMenuControlMessage();
  }

  /// 初期化を行う.
  public void Init() {
    // エフェクトを初期化する.
    effectID_ = EffectID.effect_SlashAttack;

    menu_ = new EffectViewMenu();
    menu_.Init();

    // メニュー値メッセージを更新する.
    SetupMenuValueMessage();

    // 表示情報を更新する.
    SetupDisp();
  }

  /// 終了処理を行う.
  public void Term() {
    menu_.Term();
    menu_ = null;
  }
  #endregion

  #region プライベート関数.
  /// 操作を処理する.
  void ProcOperate() {
    // Buttons are polled in BTN_ID order, and each pressed one is handled in the same frame.
    for (int i = 0; i <= (int)EffectViewMenu.BTN_ID.CONTROL_PLAY; ++ i) {
      if (menu_.IsButtonDecide((EffectViewMenu.BTN_ID)i)) {
        // Buttons are reset before acting, so a single press is handled once.
        menu_.ResetAllButton();

        switch ((EffectViewMenu.BTN_ID)i) {
        case EffectViewMenu.BTN_ID.EFFECTID_PREV:
          // エフェクトIDを-1する.
          AddEffectIDValue(-1);
          break;
        case EffectViewMenu.BTN_ID.EFFECTID_NEXT:
          // エフェクトIDを+1する.
          AddEffectIDValue(1);
          break;
        case EffectViewMenu.BTN_ID.CONTROL_PLAY:
          // エフェクトIDを0する.（再度表示するのが目的）.
          AddEffectIDValue(0);
          break;
        }

        // メニュー値メッセージを更新する.
        SetupMenuValueMessage();
      }
    }
  }

  /// エフェクトIDの値に指定差分値を加算する.
  /// 大体のエフェクトIDの値が、指定差分値が加算されたことにより最小値/最大値から逸脱した
  /// 場合、最大値/最小値から値が設定される.
  /// 指定する差分値は正数・負数どちらも指定可能であり 0 の場合は値を変えずにエフェクトを再生成する.
  void AddEffectIDValue(int diff) {
    // 値を作成.
    EffectID id = effectID_;
    {
      if (diff < 0) {
        for (int i = 0; i < (-diff); ++ i) {
          id = id - 1;

          // The loop moves one step at a time so that wrapping applies at each step; for example a
          // value of 2 with diff -2 becomes 1, then 0, which wraps to effect_RunB.
          if ((int)id < 1) id = EffectID.effect_RunB;	// 最大へ.
        }
      }
      else if (diff > 0) {
        for (int i = 0; i < diff; ++ i) {
          id = id + 1;

          // Values above 23 wrap to effect_SlashAttack, mirroring the lower bound of 1 used when
          // stepping backward.
          if ((int)id > 23) id = EffectID.effect_SlashAttack;	// 最小へ.
        }
      }
    }
    // 値に適応.
    effectID_ = id;

    // 表示エフェクトを生成する.
    if (effect_ != null) {
      // The previous effect is destroyed before the new one is created, so only one effect exists
      // at a time.
      effect_.PreDestroy();
      effect_ = null;
    }
    effect_ = new Effect(effectID_, 0);
    solritor.Debug.Assert(effect_ != null);

    // 再生開始.
    effect_.StartMove(null);
  }

  /// メニュー値メッセージを更新する.
  void SetupMenuValueMessage() {
    // 現在のエフェクトのアニメファイル名をラベルに設定する.
    EffectDataHelper.EffectInfo info = EffectDataHelper.SearchEffectInfoByEffectID(effectID_);
    // The label shows the effect's animation file name rather than its numeric ID.
    menu_.SetValueMessage(EffectViewMenu.PROP_ID.EFFECTID, info.animFileName);
  }

  /// メニューコントロールのメッセージを更新する.
  void SetupMenuControlMessage() {
    int currentFrame = 0;
    int frameCount = 0;
    if (effect_ != null && effect_.GetSprite() != null) {
      // The counter reads "0/0" until an effect and its sprite exist.
      currentFrame = (int)(effect_.GetSprite().GetAnimCurrentFrame());
      frameCount = (int)effect_.GetSprite().GetAnimFrame();
    }
    
    menu_.SetValueMessage(EffectViewMenu.PROP_ID.CONTROL, 
        currentFrame.ToString() + "/" + frameCount.ToString());
  }

  /// 表示情報を更新する.
  void SetupDisp() {
    if (effect_ != null) {
      Vector3 pos = new Vector3(
        0.0f, 0.0f, 0.0f
      );
      effect_.SetPos(pos);
      // サイズを少し小さくする.
      effect_.SetScale(new Vector3(0.75f, 0.75f, 1.0f));

      effect_.Update();
    }
  }
  #endregion

  #region 変数.
  // メニュー.
  private EffectViewMenu menu_;

  // エフェクト.
  private Effect effect_;

  // エフェクトID.
  private EffectID effectID_;
  #endregion
}
}
