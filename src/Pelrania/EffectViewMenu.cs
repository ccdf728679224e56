/*
 * Builds the effect viewer menu from three sprite buttons and two title/value message pairs that
 * are registered with UIMng and found again by name. Init registers them and leaves the menu
 * hidden and non-operable. Update then applies the shared display and operate flags together with
 * per-button flags, fixed positions and scales to every control each frame. SetValueMessage writes
 * text into a value message. Term removes the messages and buttons, and after that btnInfoes_ is
 * null, so the per-button setters must not be called.
 */
using UnityEngine;

namespace Pelrania {
/*  エフェクトビューワのメニュー.
 */
public class EffectViewMenu : EffectViewPartsBase {
  /// <summary>
  /// Each value indexes g_infoList, btnInfoes_ and g_propButtonPos together, so those arrays must
  /// keep this order; PROP_TOP to PROP_BTM spans indices 0 to 2.
  /// </summary>
  public enum BTN_ID {
    EFFECTID_PREV = 0, // エフェクトIDを前へ.
    EFFECTID_NEXT,     // エフェクトIDを次へ.
    CONTROL_PLAY,      // 停止/再生.
    NUM,

    PROP_TOP = EFFECTID_PREV,
    PROP_BTM = CONTROL_PLAY,
    PROP_NUM = NUM,
  }

  /// <summary>
  /// Each value indexes g_valueMsgInfoList, where EFFECTID selects MsgMnIV and CONTROL selects
  /// MsgMnCV.
  /// </summary>
  public enum PROP_ID {
    EFFECTID = 0, // 現在編集中の設定箇所.
    CONTROL = 1,
    NUM     = 2,
  }

  // ボタンの設定情報.
  struct BtnInfo {
    /// <summary>
    /// Per-button display flag, combined with the menu-wide isDisp_ in SetupButtonDisp.
    /// </summary>
    public bool isDisp;			// 表示設定.
    public bool isOperate;		// 操作有効かどうか.
    
    public BtnInfo(bool _isDisp, bool _isOperate) {
      isDisp    = _isDisp;
      isOperate = _isOperate;
    }
  }

  // Y軸ベース座標.
  private const float POS_Y_BASE = -280.0f;
  // Z座標.
  private const float POS_Z = -10.0f;

  // メッセージ表示のZ座標.
  private const float MSG_POS_Z = -11.0f;

  // ボタン画像サイズ（元からボケているので真の値ではない）.
  private const float BTN_RES_SIZE_X = 40.0f;
  // ボタン画像サイズ（元からボケているので真の値ではない）.
  private const float BTN_RES_SIZE_Y = 40.0f;
  // ボタンの表示サイズ.
  private const float  BTN_DISP_SIZE_X = 
      BTN_RES_SIZE_X * 2.0f;
  // ボタンの表示サイズ.
  private const float  BTN_DISP_SIZE_Y = 
      BTN_RES_SIZE_Y * 2.0f;
  // ボタンのスケール. 
  private const float  BTN_SCALE_X = BTN_DISP_SIZE_X / BTN_RES_SIZE_X;
  /// <summary>
  /// Both scales work out to 80 / 40 = 2, so each button is drawn at twice its resource size.
  /// </summary>
  private const float  BTN_SCALE_Y = BTN_DISP_SIZE_Y / BTN_RES_SIZE_Y;

  // ボタンのリソース名.
  private static UISpriteButtonBuildInfo[] g_infoList  = {
    // ステータス設定ボタン.
    new UISpriteButtonBuildInfo(
     /*name   */  "BtnMnIP", 
     /*pos    */  Vector3.zero, 
     /*size   */  Vector2.zero, 
     /*btn = on*/ "avatar_editer_button_01_on",
     /*nml     */ "avatar_edit_button_05_off",
     /*da  = off*/ "avatar_edit_button_05_on",
     /*ovr = on */ "avatar_edit_button_05_on",
     /*path   */  "avatar_edit/button/avatar_edit_01.uss",
     /*parent */  string.Empty),

    // ステータス設定ボタン.
    new UISpriteButtonBuildInfo(
     /*name   */  "BtnMnIN", 
     /*pos    */  Vector3.zero, 
     /*size   */  Vector2.zero, 
     /*btn = on*/ "avatar_editer_button_01_on",
     /*nml     */ "avatar_edit_button_04_off",
     /*da  = off*/ "avatar_edit_button_04_on",
     /*ovr = on */ "avatar_edit_button_04_on",
     /*path   */  "avatar_edit/button/avatar_edit_01.uss",
     /*parent */  "BtnMnIP"),

    // プロパティ設定ボタン.
    new UISpriteButtonBuildInfo(
     /*name   */  "BtnMnCP", 
     /*pos    */  Vector3.zero, 
     /*size   */  Vector2.zero, 
     /*btn = on*/ "avatar_editer_button_01_on",
     /*nml     */ "avatar_edit_button_04_off",
     /*da  = off*/ "avatar_edit_button_04_on",
     /*ovr = on */ "avatar_edit_button_04_on",
     /*path   */  "avatar_edit/button/avatar_edit_01.uss",
     /*parent */  "BtnMnIP"),
  };

  // 各ボタンの表示座標位置.
  private static Vector2[] g_propButtonPos = {
    new Vector2(-130.0f, 300.0f),
    new Vector2(-50.0f, 300.0f),
    new Vector2(-120.0f, 360.0f),
  };

  // メッセージデータ.
  private static UIMessageBuildInfo[] g_titleMsgInfoList = {
    // ステータスタイトル.
    new UIMessageBuildInfo(
     /*name    */ "MsgMnIT",
     /*pos     */ Vector3.zero,
     /*scl     */ Vector2.one,
     /*built_in*/ "エフェクト"),
    // ステータスの値.
    new UIMessageBuildInfo(
     /*name    */ "MsgMnCT",
     /*pos     */ Vector3.zero,
     /*scl     */ Vector2.one,
     /*built_in*/ "再生"),
  };

  // メッセージデータ.
  private static UIMessageBuildInfo[] g_valueMsgInfoList = {
    // ステータスタイトル.
    new UIMessageBuildInfo(
     /*name    */ "MsgMnIV",
     /*pos     */ Vector3.zero,
     /*scl     */ Vector2.one,
     /*built_in*/ string.Empty),
    // ステータスの値.
    new UIMessageBuildInfo(
     /*name    */ "MsgMnCV",
     /*pos     */ Vector3.zero,
     /*scl     */ Vector2.one,
     /*built_in*/ string.Empty),
  };

  // 各メッセージの表示座標.
  private static Vector2[] g_titleMsgPos = {
      new Vector2(-210.0f, 310.0f),
      new Vector2(-210.0f, 370.0f),
  };

  // 各メッセージの表示座標.
  private static Vector2[] g_valueMsgPos = {
      new Vector2(-210.0f, 290.0f),
      new Vector2(-210.0f, 350.0f),
  };

  // メッセージのサイズ.
  private const float  TITLE_MSG_SCALE_X = 0.5f;
  /// <summary>
  /// Title text is drawn at half scale, and value text at 0.375 just below.
  /// </summary>
  private const float  TITLE_MSG_SCALE_Y = 0.5f;

  // メッセージのサイズ.
  private const float  VALUE_MSG_SCALE_X = 0.375f;
  private const float  VALUE_MSG_SCALE_Y = 0.375f;

  // ボタンの設定情報.
  private BtnInfo[] btnInfoes_;

  // 更新処理を行う.
  public void Update() {
    // ボタンの表示を更新する.
    SetupButtonDisp();
    // タイトルメッセージの表示を更新する.
    SetupTitleMessageDisp();
    // 値メッセージの表示を更新する.
    SetupValueMessageDisp();
  }

  // 初期化を行う.
  public void Init() {
    // ボタンのリソースを読み込む.
    UIMng.GetInstance().AddSpriteButtonList(g_infoList);

    // ボタン設定情報を生成して初期化.
    btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
    // Every button starts shown and operable, so visibility depends only on the menu-wide flags
    // until a caller changes these.
    for (int i = 0; i < (int)BTN_ID.NUM; ++ i) {
      btnInfoes_[i] = new BtnInfo(true, true);
    }

    // メッセージのリソースを読み込む.
    UIMng.GetInstance().AddMessageList(g_titleMsgInfoList);
    UIMng.GetInstance().AddMessageList(g_valueMsgInfoList);

    // 変数を初期化する.
    isDisp_    = false;
    // The menu starts hidden and inert, and calling SetupButtonDisp at once applies that state
    // before the first Update.
    isOperate_ = false;

    // ボタンの表示を更新する.
    SetupButtonDisp();
  }

  // 終了処理を行う.
  public void Term() {
    // メッセージのリソースを破棄する.
    UIMng.GetInstance().DeleteMessageList(g_valueMsgInfoList);
    UIMng.GetInstance().DeleteMessageList(g_titleMsgInfoList);

    // Dropping the array means SetButtonDisp, SetButtonOperate and Update need a fresh Init before
    // they are used again.
    if (btnInfoes_ != null) {
      // ボタン設定情報を破棄する.
      btnInfoes_ = null;
    }

    // ボタンのリソースを破棄する.
    UIMng.GetInstance().DeleteSpriteButtonList(g_infoList);
  }

  // 全てのボタンのリセット処理を行う.
  public void ResetAllButton() {
    for (int i = 0; i < (int)BTN_ID.NUM; ++ i) {
      // Controls not found by name are skipped, so a reset never fails on a missing button.
      UISpriteButtonCtrl button = (UISpriteButtonCtrl)(UIMng.GetInstance().SearchControlByName(
          g_infoList[i].name_
      ));
      if (button != null) {
        button.Reset();
      }
    }
  }

  // ボタンの表示設定を行う.
  public void SetButtonDisp(BTN_ID id, bool isDisp) {
    // id must be below NUM, and Init must have run, because btnInfoes_ is null before Init and
    // after Term.
    btnInfoes_[(int)id].isDisp = isDisp;
  }

  // ボタンの操作設定を行う.
  public void SetButtonOperate(BTN_ID id, bool isOperate) {
    btnInfoes_[(int)id].isOperate = isOperate;
  }

  // ボタンの決定判定を行う.
  public bool IsButtonDecide(BTN_ID id) {
    // Returns false when no control with the button's name is registered.
    UISpriteButtonCtrl button = (UISpriteButtonCtrl)(UIMng.GetInstance().SearchControlByName(
      g_infoList[(int)id].name_
    ));
    if (button != null) {
      return button.IsDecide();
    }
    return false;
  }

  // ボタンの表示を更新する.
  private void SetupButtonDisp() {
    for (int i = 0; i < (int)BTN_ID.NUM; ++ i) {
      UISpriteButtonCtrl button = (UISpriteButtonCtrl)(UIMng.GetInstance().SearchControlByName(
          g_infoList[i].name_
      ));
      bool isIndex = false;

      // パラメータボタンならばインデックスかどうか.
      if ((int)BTN_ID.PROP_TOP <= i && i <= (int)BTN_ID.PROP_BTM) {
        isIndex = true;
      }

      button.SetEnable(true);
      // Display needs all three flags, so for example isDisp_ false hides every button whatever
      // its own flag says.
      button.SetDisp(isDisp_ && btnInfoes_[i].isDisp && isIndex);
      button.SetInput(isOperate_ && btnInfoes_[i].isOperate && isIndex);

      Vector3 pos;
      if ((int)BTN_ID.PROP_TOP <= i && i <= (int)BTN_ID.PROP_BTM) {
        pos.x = g_propButtonPos[i].x;
        pos.y = g_propButtonPos[i].y;
        // Buttons sit at Z -10, and messages at -11 so they are ordered apart from the buttons.
        pos.z = POS_Z;
      }
      else {
        pos = g_infoList[i].pos_;
      }
      Vector3 scale = new Vector3(BTN_SCALE_X, BTN_SCALE_Y, 1.0f);
      button.SetPos(pos);
      button.SetScale(scale);
    }
  }

  // タイトルメッセージの表示を更新する.
  private void SetupTitleMessageDisp() {
    // Two iterations, matching the two entries in g_titleMsgInfoList and g_titleMsgPos.
    for (int i = 0; i < 2; ++ i) {
      UIMessageCtrl message = (UIMessageCtrl)(UIMng.GetInstance().SearchControlByName(
          g_titleMsgInfoList[i].name_
      ));
      
      message.SetEnable(true);
      // Messages follow only the menu-wide display flag; they have no per-item flags.
      message.SetDisp(isDisp_);
      
      Vector3 pos = new Vector3(
        g_titleMsgPos[i].x, g_titleMsgPos[i].y, MSG_POS_Z
      );
      Vector3 scale = new Vector3(
        TITLE_MSG_SCALE_X, TITLE_MSG_SCALE_Y, 1.0f
      );
      message.SetPos(pos);
      message.SetScale(scale);
      message.SetColor(Color.white);
    }
  }

  // 値メッセージの表示を更新する.
  private void SetupValueMessageDisp() {
    // Same pattern as the titles, using the value list, the value positions and the smaller scale.
    for (int i = 0; i < 2; ++ i) {
      UIMessageCtrl message = (UIMessageCtrl)(UIMng.GetInstance().SearchControlByName(
          g_valueMsgInfoList[i].name_
      ));
      
      message.SetEnable(true);
      message.SetDisp(isDisp_);
      
      Vector3 pos = new Vector3(
        g_valueMsgPos[i].x, g_valueMsgPos[i].y, MSG_POS_Z
      );
      Vector3 scale = new Vector3(
        VALUE_MSG_SCALE_X, VALUE_MSG_SCALE_Y, 1.0f
      );
      message.SetPos(pos);
      message.SetScale(scale);
      message.SetColor(Color.white);
    }
  }

  // プロパティの値メッセージを設定する.
  public void SetValueMessage(PROP_ID propId, string message) {
    UIMessageCtrl msg = (UIMessageCtrl)(UIMng.GetInstance().SearchControlByName(
        g_valueMsgInfoList[(int)propId].name_
    ));
    // propId picks the value message by index into g_valueMsgInfoList.
    msg.StartMessage(message);
  }
}  // public class EffectViewMenu : EffectViewPartsBase.
}
