/*
 * Builds, lays out and drives one in-game dialog window: a resizable window button and a tail
 * button, a title text, up to six item buttons, one skill item, two icon sprites and an optional
 * page cursor, all parented under one root GameObject. StartDialog measures the texts for the
 * chosen DlgType and stores the layout as line counts, offsets and sizes in unscaled UI units
 * inside dialogInfo_. Each Update then turns button presses into a DlgResult, advances the
 * slide-in and fade counters, and repositions every part from that layout. The constructor must
 * run before anything else, StartDialog before Update shows anything, and PreDestroy last.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using solritor;

namespace Pelrania
{
  /// <summary>
  /// Each instance owns its own named window and tail buttons registered with UIMng. isDisp_ and
  /// isOperate_ are not declared in this class. Together with isDlgDoing_ they gate every part, so
  /// nothing is shown or takes input unless the dialog is both displayed and running.
  /// </summary>
  public class DialogWindow : CommonPartsBase
  {
  /***********************************/
    private struct TRSBuf
    {
      /// <summary>
      /// Holds the position, rotation and scale last written to the root transform. Update compares
      /// pos_, rot_ and scale_ against these values and writes the transform only for the
      /// components that changed.
      /// </summary>
      public Vector3    pos;
      public Vector3    rot;
      public Vector3    scale;

      /// <summary>
      /// Scale is reset to one rather than zero so that it matches the scale_ value ResetDialog
      /// assigns right after calling this.
      /// </summary>
      public void Clear()
      {
        pos   = Vector3.zero; 
        rot   = Vector3.zero; 
        scale = Vector3.one;
      }
    };

  /****************/
  /* ダイアログ結果 */
  /****************/
public enum DlgResult
{
    /// <summary>
    /// None means no result yet. ProcOperate notifies a result only when it differs from None, and
    /// StartDialog and ResetDialog reset the result to None.
    /// </summary>
    None=0,

    Decide,
    Cancel,

    Decide_ViewStatus,    // 決定[状態を見る]
    Decide_AddToParty,    // 決定[パーティに加える]

    /// <summary>
    /// ProcOperate builds these values by name with the string "Choice_{n}", so the names must keep
    /// this pattern. There are six of them, one per item slot (ITEM_NUM).
    /// </summary>
    Choice_0,    // 選択肢0
    Choice_1,    // 選択肢1
    Choice_2,    // 選択肢2
    Choice_3,    // 選択肢3
    Choice_4,    // 選択肢4
    Choice_5,    // 選択肢5

    /// <summary>
    /// Num counts the distinct results. Choice_Top and Choice_Btm are declared after it as aliases,
    /// so they add no new values and do not shift Num.
    /// </summary>
    Num,

    /// <summary>
    /// GetDialogResultChoiceIndex uses these two bounds. Choice_3 minus Choice_Top gives index 3.
    /// </summary>
    Choice_Top = Choice_0,    // 選択肢トップ
    Choice_Btm = Choice_5,    // 選択肢ボトム
  };
  /****************/
  /* ダイアログ種別 */
  /****************/
public enum DlgType
{
    None=0,          // 未定義

    Message,          // メッセージ（決定で終了）
    YesNo,            // はい/いいえ
    ManyChoices,      // いくつかの選択肢
    OK,               // OK
    /// <summary>
    /// For this type StartDialog replaces the message ID with a fixed one and adds a waiting icon,
    /// and ProcOperate ignores all input, so only CancelDialog or a new StartDialog ends it.
    /// </summary>
    Net_WaitResponse, // 通信受信待ち

    Town_EnterSpot,      // 各スポットに入ります
    Town_Player,         // プレイヤー（メニュー）
    Town_ReturnDungeon,  // 街ダンジョンに帰還する

    Selector,            // 選択肢
    SkillManual,         // 技説明　パーティー編成画面下部
    SkillManualPopup,    // 技説明　ポップアップ
    StatusManualPopup,   // ステータス説明　ポップアップ

    /// <summary>
    /// Marks the count of dialog types. It is not used for layout.
    /// </summary>
    Num,
  };

    public enum BTN_ID
    {
        /// <summary>
        /// WIN and TAIL index both btnInfoes_ and g_infoList in the same order, and NUM sizes
        /// btnInfoes_. Reordering one without the other pairs a button with the wrong build info.
        /// </summary>
        WIN,
        TAIL,
        NUM,
    };

  /******************/
  /* アイコン種別   */
  /******************/
    private enum IconIndex
    {
        /// <summary>
        /// Indexes both icons_ and dialogInfo_.iconPrims. Init loads a different sprite sheet per
        /// index, and SetupItemDisp picks the scale formula by index.
        /// </summary>
        WaitResponse,
        Status,
        Num,
    };

  /************************/
  /* ボタンの基本情報構造 */
  /************************/
  private struct BtnInfo
  {
    public bool    isDisp;       // 可視
    public bool    isOperate;    // 操作可能

    /// <summary>
    /// Built in Init as the g_infoList name plus "_" plus the instance's creation index, so two
    /// dialog windows never register buttons under the same name in UIMng.
    /// </summary>
    public string        btnModifiedName;   // ビューボタンの名前
    /// <summary>
    /// Stays null if UIMng cannot find a control under btnModifiedName. Most methods check for null
    /// before using it.
    /// </summary>
    public UIWindowButtonCtrl  btnCtrl;       // ビューボタン

    /// <summary>
    /// Leaves the name and the control null. Init fills both in after registering the button.
    /// </summary>
    public
    BtnInfo(
        bool    _isDisp,
        bool    _isOperate
    )
    {
      isDisp    = _isDisp;
      isOperate = _isOperate;

      btnModifiedName = null;
      btnCtrl         = null;
    } 
  }

  /************************/
  /* ダイアプリミティブ情報構造 */
  /************************/
  private struct DialogTitlePrim
  {
    /// <summary>
    /// Layout record for the title text, in unscaled UI units. SetupItemDisp converts sizes and
    /// offsets to screen values by multiplying by the DPI ratio and dividing by the resolution
    /// ratio.
    /// </summary>
    public string          titleName;      // タイトルの名称
    public float           lineTop;        // 描画行位置
    /// <summary>
    /// A value above zero is what makes the title visible. Clear sets it to 0, so a cleared prim
    /// hides its title in SetDisp and SetupItemDisp.
    /// </summary>
    public float           lineNum;        // 描画行数
    /// <summary>
    /// The y component is measured downward from the top of the window content. The x component is
    /// an offset from the window centre and is used only when alignH is neither Left nor Right.
    /// </summary>
    public Vector2         dispTop;        // 描画座標
    public Vector2         dispSize;       // 描画サイズ
    /// <summary>
    /// The number of text lines passed to the title's SetLineNum. It is either measured from the
    /// text or forced by the fixLines argument.
    /// </summary>
    public int             textLineNum;    // 表示行数
    public Message.AlignH  alignH;         // 水平アライメント
    public Message.AlignV  alignV;         // 垂直アライメント

    public
    void Clear()
    {
      titleName   = string.Empty;
      lineTop     = 0.0f;
      lineNum     = 0.0f;
      dispTop     = Vector2.zero;
      dispSize    = Vector2.zero;
      textLineNum = 0;
      // Clear resets the title to centred. The Message layout switches alignH to Left when a
      // cursor is used.
      alignH      = Message.AlignH.Center;
      alignV      = Message.AlignV.Center;
    }
  }
  /// <summary>
  /// Layout record for one item button. The same lineNum-above-zero rule decides visibility, and
  /// dispTop.x is an offset from the window centre.
  /// </summary>
  private struct DialogItemPrim
  {
    public string   itemName;              // 項目の名称
    public float    lineTop;               // 描画行位置
    public float    lineNum;               // 描画行数
    public Vector2  dispTop;               // 描画座標
    public Vector2  dispSize;              // 描画サイズ
    public int      textLineNum;           // 表示行数
    /// <summary>
    /// When true, SetupItemDisp turns off input and camouflage for the item, whatever the dialog's
    /// own operate state is.
    /// </summary>
    public bool     isOperateInvalid;      // 操作無効
    /// <summary>
    /// Defaults to true. Only the StatusManualPopup layout passes false, which shows the item's
    /// text without its button.
    /// </summary>
    public bool     isDispButton;          // ボタン表示

    public
    void Clear()
    {
      itemName      = string.Empty;
      lineTop       = 0.0f;
      lineNum       = 0.0f;
      dispTop       = Vector2.zero;
      dispSize      = Vector2.zero;
      textLineNum   = 0;
      isOperateInvalid = false;
      isDispButton  = true;
    }

    /// <summary>
    /// The trailing parameters default to the same values Clear assigns, so callers that omit them
    /// get a plain operable item with a visible button.
    /// </summary>
    public
    void Set(
        string    ItemName,
        float     LineTop,
        float     LineNum,
        Vector2   DispTop,
        Vector2   DispSize,
        int       TextLineNum = 0,
        bool      IsOperateInvalid = false,
        bool      IsDispButton = true
    )
    {
      itemName         = ItemName;
      lineTop          = LineTop;
      lineNum          = LineNum;
      dispTop          = DispTop;
      dispSize         = DispSize;
      textLineNum      = TextLineNum;
      isOperateInvalid = IsOperateInvalid;
      isDispButton     = IsDispButton;
    }
  }
  /// <summary>
  /// Layout record for the single battle skill item used by the SkillManual types.
  /// </summary>
  private struct DialogSkillPrim
  {
    public string   skillID;               // 技ID
    /// <summary>
    /// In the SkillManual layout a value above zero makes the skill item non-operable. The value is
    /// also passed to the item through SetRestTurnNum.
    /// </summary>
    public int      restTurnNum;           // 残りターン数
    public float    lineTop;               // 描画行位置
    public float    lineNum;               // 描画行数
    public Vector2  dispTop;               // 描画座標
    public Vector2  dispSize;              // 描画サイズ
    public int      textLineNum;           // 表示行数
    public bool     isOperateInvalid;      // 操作無効
    /// <summary>
    /// Selects BattleSkillItem.Mode.Simple instead of Mode.Normal in SetupItemDisp.
    /// </summary>
    public bool     isSimpleDisp;          // 簡易表示

    public
    void Clear()
    {
      skillID     = string.Empty;
      restTurnNum = 0;
      lineTop       = 0.0f;
      lineNum       = 0.0f;
      dispTop       = Vector2.zero;
      dispSize      = Vector2.zero;
      textLineNum   = 0;
      isOperateInvalid = false;
      isSimpleDisp  = false;
    }

    public
    void Set(
        string    SkillID,
        int       RestTurnNum,
        float     LineTop,
        float     LineNum,
        Vector2   DispTop,
        Vector2   DispSize,
        int       TextLineNum = 0,
        bool      IsOperateInvalid = false,
        bool      IsSimpleDisp = false
    )
    {
      skillID          = SkillID;
      restTurnNum      = RestTurnNum;
      lineTop          = LineTop;
      lineNum          = LineNum;
      dispTop          = DispTop;
      dispSize         = DispSize;
      textLineNum      = TextLineNum;
      isOperateInvalid = IsOperateInvalid;
      isSimpleDisp     = IsSimpleDisp;
    }
  }

  /// <summary>
  /// Layout record for an icon. It is also used as the cursor record, for which only lineTop,
  /// lineNum and dispSize are filled in. For the Status icon, itemName holds the icon name that
  /// SetupItemDisp trims into an animation name.
  /// </summary>
  private struct DialogIconPrim
  {
    public string   itemName;              // 項目の名称
    public float    lineTop;               // 描画行位置
    public float    lineNum;               // 描画行数
    public Vector2  dispTop;               // 描画座標
    public Vector2  dispSize;              // 描画サイズ

    public
    void Clear()
    {
      itemName = string.Empty;
      lineTop  = 0.0f;
      lineNum  = 0.0f;
      dispTop  = Vector2.zero;
      dispSize = Vector2.zero;
    }

    public
    void Set(
        string    ItemName,
        float     LineTop,
        float     LineNum,
        Vector2   DispTop,
        Vector2   DispSize
    )
    {
      itemName = ItemName;
      lineTop  = LineTop;
      lineNum  = LineNum;
      dispTop  = DispTop;
      dispSize = DispSize;
    }
  }

  /**********************/
  /* ダイアログ表示情報 */
  /**********************/
  private struct DialogInfo
  {
    /// <summary>
    /// One layout per dialog. The arrays are allocated once in Init with fixed lengths (1, 6, 1 and
    /// 2) and set to null in Term, which makes StartDialog and UpdateText return early.
    /// </summary>
    public DialogTitlePrim[]  titlePrims;   // タイトル表示用プリミティブ配列
    public DialogItemPrim[]   prims;        // 項目表示用プリミティブ配列
    public DialogSkillPrim[]  skillPrims;   // 技項目表示用プリミティブ配列
    public DialogIconPrim[]   iconPrims;    // アイコン項目表示用プリミティブ配列
    /// <summary>
    /// The cursor's position is not stored. SetupItemDisp places it at the window's bottom-right
    /// corner from the window size alone.
    /// </summary>
    public DialogIconPrim     cursorPrim;   // カーソル表示用プリミティブ

    /// <summary>
    /// wholeLineNum is the final lineTop after layout, i.e. the sum of the line units every placed
    /// prim used. wholeSize is the content width plus 32 and the content height plus 24.
    /// GetSuitableDispSize scales wholeSize into the window size.
    /// </summary>
    public float              wholeLineNum; // 全プリミティブの行数
    public Vector2            wholeSize;    // 全プリミティブのサイズ
  }
  /****************/
  /* ダイアログ向き */
  /****************/
public enum TailAlign
{
    Center=0,
    Top,
    Bottom,

    Num,
};

public enum EnterType
{
    None=0,

    Upward,
    Downward,
    Rightward,
    Leftward,

    Num,
};
  /********************************/
  /* ダイアログ処理結果通知の型定義 */
  /********************************/
  public delegate void DlgCallback(DlgResult result, DialogWindow window);

  /**********/
  /* 定数   */
  /**********/
    private const float ITEM_MARGIN_X               = 16.0f;     // アイテムX余白
    /// <summary>
    /// ITEM_MARGIN_X is the inset for left- or right-aligned titles and the gap between
    /// side-by-side buttons. ITEM_MARGIN_Y is the top inset added to every prim's dispTop.y when
    /// parts are positioned.
    /// </summary>
    private const float ITEM_MARGIN_Y               = 12.0f;     // アイテムY余白

    /// <summary>
    /// Within each depth set the window has the largest z, then the tail (-0.02), then the icon
    /// (-0.04), then the item (-0.06). The front and forefront sets keep the same steps and shift
    /// all four, so the parts keep the same relative order in every set.
    /// </summary>
    private const float NORMAL_WIN_POS_Z            = -16.50f;  // ウィンドウ　[通常]座標Z
    private const float NORMAL_TAIL_POS_Z           = -16.52f;  // テール　　　[通常]座標Z
    private const float NORMAL_ITEM_POS_Z           = -16.56f;  // 項目　　　　[通常]座標Z
    private const float NORMAL_ICON_POS_Z           = -16.54f;  // アイコン　　[通常]座標Z

    private const float FRONT_WIN_POS_Z             = -18.25f;  // ウィンドウ　[前面]座標Z
    private const float FRONT_TAIL_POS_Z            = -18.27f;  // テール　　　[前面]座標Z
    private const float FRONT_ITEM_POS_Z            = -18.31f;  // 項目　　　　[前面]座標Z
    private const float FRONT_ICON_POS_Z            = -18.29f;  // アイコン　　[前面]座標Z

    private const float FOREFRONT_WIN_POS_Z         = -19.25f;  // ウィンドウ　[最前面]座標Z
    private const float FOREFRONT_TAIL_POS_Z        = -19.27f;  // テール　　　[最前面]座標Z
    private const float FOREFRONT_ITEM_POS_Z        = -19.31f;  // 項目　　　　[最前面]座標Z
    private const float FOREFRONT_ICON_POS_Z        = -19.29f;  // アイコン　　[最前面]座標Z

    // タイトル項目表示数
    private const int   TITLE_ITEM_NUM              = 1;

    // 項目表示数
    private const int   ITEM_NUM                    = 6;

    // 技項目表示数
    private const int   SKILL_ITEM_NUM              = 1;

    // ウィンドウ
    public const int    WIN_ENTER_TIME              = 12;       // 入力時間
    /// <summary>
    /// Both counters advance by one per Update while the dialog is displayed. With a value of 4 the
    /// window reaches full opacity on the fourth Update.
    /// </summary>
    public const int    WIN_FADE_TIME               = 4;        // フェード時間
    public const float  WIN_DISP_RATIO_X            = 0.5f;     // 表示割合X
    /// <summary>
    /// Gap between the top of the tail and the bottom of the window when the window follows a
    /// visible tail, before resolution and DPI scaling.
    /// </summary>
    public const float  WIN_DISP_OFS_Y              = 9.5f;     // 表示オフセットY
    /// <summary>
    /// Applied when the tail is hidden and tailAlign_ is Top or Bottom. Because it is negative, the
    /// window overlaps the anchor point by 4 units instead of leaving a gap.
    /// </summary>
    public const float  WIN_NOTAIL_DISP_OFS_Y       = -4.0f;    // テール処理表示オフセットY
    /// <summary>
    /// The distance the window starts from its final position when an EnterType is set. The
    /// distance shrinks to zero over the enter time.
    /// </summary>
    public const float  WIN_ENTER_DISP_OFS          = 64.0f;    // 入場時表示オフセット

    // テール
    public const float  TAIL_DISP_OFS_X             = 20.0f;    // 表示オフセットX
    /// <summary>
    /// The tail is drawn 20 units right of and 4 units above tailPos_, after scaling.
    /// </summary>
    public const float  TAIL_DISP_OFS_Y             = 4.0f;     // 表示オフセットY
    /// <summary>
    /// Besides the tail's own size, these values are subtracted twice from the width in
    /// GetSuitableDispSizeWithoutMarginAndTailSize and added to the top of the rectangle in FixPos.
    /// </summary>
    public const float  TAIL_DISP_SIZE_X            = 32.0f;    // 表示サイズX
    public const float  TAIL_DISP_SIZE_Y            = 32.0f;    // 表示サイズY

    // アイテム
    public const float  ITEM_DISP_RATIO_X           = 1.0f;     // 表示割合X
    /// <summary>
    /// The base height of one item line. Layout code also divides pixel heights by 48 to turn them
    /// into line units.
    /// </summary>
    public const float  ITEM_DISP_SIZE_Y            = 48.0f;    // 表示サイズY
    public const float  POPUP_ITEM_DISP_SIZE_Y      = 56.0f;    // ポップアップアイテム表示サイズY

    // アイコン
    public const float  ICON_DISP_SIZE_X            = 64.0f;    // 表示サイズX
    public const float  ICON_DISP_SIZE_Y            = 64.0f;    // 表示サイズY
    public const float  ICON_RES_SIZE_X             = 128.0f;   // アイコンリソースサイズX
    public const float  ICON_RES_SIZE_Y             = 128.0f;   // アイコンリソースサイズY

    // 状態アイコン
    public const float  STATUS_ICON_DISP_SIZE_X     = 56.0f;    // 表示サイズX
    public const float  STATUS_ICON_DISP_SIZE_Y     = 56.0f;    // 表示サイズY
    public const float  STATUS_ICON_RES_SIZE_X      = 64.0f;    // アイコンリソースサイズX
    public const float  STATUS_ICON_RES_SIZE_Y      = 64.0f;    // アイコンリソースサイズY

    // タイトルアイテム
    public const float  TITLE_ITEM_DISP_LINE_SIZE       = 0.875f;    // 表示行数
    public const float  TITLE_ITEM_DISP_MARGIN_RATIO_LX = 0.05f;     // 表示左余白割合X
    public const float  TITLE_ITEM_DISP_MARGIN_RATIO_RX = 0.05f;     // 表示右余白割合X

    // 項目行間隔
    public const float  ITEM_DISP_LINE_SIZE         = 1.0f;      // 表示行数
    public const float  ITEM_DISP_LINE_SPACE        = 16.0f;     // 表示行間隔

    // アイコン行間隔
    public const float  ICON_DISP_LINE_SIZE         = 1.3333334f;      // 表示行数

    // カーソル
    public const float  CURSOR_RES_SIZE_X           = 49.0f;    // リソースサイズX
    public const float  CURSOR_RES_SIZE_Y           = 51.600002f;    // リソースサイズY

  /**********/
  /* メンバ */
  /**********/
    // Ｕｉオブジェクト
    private solritor.DispObject  dispObj_;

    /// <summary>
    /// These arrays are sized by the count constants and filled in Init. Term nulls them, and most
    /// methods check for null before using them.
    /// </summary>
    private DialogTitleItem[]  titleItems_;  // ボタン
    private DialogItem[]       items_;       // ボタン
    private BattleSkillItem[]  skillItems_;  // 技ボタン
    /// <summary>
    /// Indexed by IconIndex. Each sprite loads its sheet once in Init.
    /// </summary>
    private solritor.Sprite[]      icons_;       // アイコン
    /// <summary>
    /// Created lazily by InitCursor only for Message dialogs that ask for a cursor, and destroyed
    /// by TermCursor when a layout does not use it.
    /// </summary>
    private solritor.Sprite        cursor_;      // カーソル

    /// <summary>
    /// Expands tags in message text. Preset texts set on it stay until overwritten, so the
    /// Town_Player and Town_ReturnDungeon layouts overwrite slots that earlier presetText arguments
    /// may have filled.
    /// </summary>
    private TextTagParser  parser_;

  private TRSBuf       trsBuf_;
  /// <summary>
  /// The desired local transform values. Update writes them to the transform only when they differ
  /// from trsBuf_.
  /// </summary>
  private Vector3      pos_;
  private Vector3      rot_;
  private Vector3      scale_;

    private BtnInfo[]    btnInfoes_;

    /// <summary>
    /// Rebuilt by StartDialog and UpdateText and read every frame by SetDisp and SetupItemDisp.
    /// </summary>
    private DialogInfo   dialogInfo_;  // ダイアログ表示情報

  /** ダイアログの状態 */
    private DlgType          dlgType_;          // ダイアログ種別
    /// <summary>
    /// StartDialog may override the ID for Net_WaitResponse, and IncMessagePage looks the ID up
    /// again to fetch later pages.
    /// </summary>
    private string           dlgMessageID_;     // ダイアログメッセージID
    /// <summary>
    /// The expected type depends on the dialog type. YesNo and ManyChoices take their own param
    /// objects. Town_EnterSpot takes DialogTownEnterSpotParam or a boxed SpotType, Town_Player
    /// takes DialogTownPlayerParam, Town_ReturnDungeon takes DialogTownReturnDungeonParam, and the
    /// skill and status manual types take a string.
    /// </summary>
    private object           dlgParam_;         // ダイアログパラメータ
    /// <summary>
    /// Read only by the SkillManual types, as an unboxed int of remaining turns, and by
    /// Town_EnterSpot, as a string spot name when dlgParam is a bare SpotType.
    /// </summary>
    private object           dlgSubParam_;      // ダイアログサブパラメータ

    private DlgResult        dlgResult_;        // ダイアログ結果
    /// <summary>
    /// Ensures the Async callback fires once per result. StartDialog and CancelDialog clear it, and
    /// ProcOperate sets it when it notifies.
    /// </summary>
    private bool             isResultNotified_; // ダイアログ結果通知済みフラグ

    /// <summary>
    /// Set true by StartDialog and UpdateText, and set false when a result is chosen or on
    /// CancelDialog. While it is false, all parts are hidden and take no input.
    /// </summary>
    private bool             isDlgDoing_;       // ダイアログ実行中フラグ
    private int              pageNo_;           // Messageのページ番号
    /// <summary>
    /// A Message dialog ends once pageNo_ reaches pageNum_, the page count of the message text.
    /// </summary>
    private int              pageNum_;          // Messageのページ数

  /// <summary>
  /// The anchor point the tail is drawn from. When the tail is hidden, the window positions itself
  /// on this point according to tailAlign_.
  /// </summary>
  private Vector3      tailPos_;            // テール座標
  private TailAlign    tailAlign_;          // テール向き
  /// <summary>
  /// Hides and disables the tail button. It also changes how GetSuitableDispPos places the window
  /// and which window corners ProcFade makes translucent.
  /// </summary>
  private bool         isTailDisp_;         // テール描画フラグ
  private bool         isFullWidth_;        // フル幅描画フラグ
  /// <summary>
  /// Selects the front set of z constants. isForefront_ takes priority over it when both are set.
  /// </summary>
  private bool         isFront_;            // 前面描画フラグ
  private bool         isForefront_;        // 最前面描画フラグ
  /// <summary>
  /// When true, ProcFade multiplies the alpha of some window corners by 0.625.
  /// </summary>
  private bool         isTransparent_;      // 透過状態フラグ
  private EnterType    enterType_;          // 登場タイプ
  /// <summary>
  /// Zero restarts the slide-in. ProcEnter counts it up to WIN_ENTER_TIME while the dialog is
  /// displayed, and the offset is zero from then on.
  /// </summary>
  private int          enterCount_;         // 登場カウンタ。事実上のON/OFFも兼ねる
  /// <summary>
  /// The slide-in offset from ProcEnter. It is added to the tail position, and to the window
  /// position except when the window follows a visible tail, where it already arrives through the
  /// tail position.
  /// </summary>
  private Vector3      dispOfs_;            // 表示オフセット
  /// <summary>
  /// Zero restarts the fade. ProcEnter and ProcFade only count up and never count down, so hiding
  /// the dialog freezes both counters.
  /// </summary>
  private int          fadeCount_;          // フェードカウンタ
  private Color        dispColor_;          // 表示色
  /// <summary>
  /// Four corner colours handed to the window button. Entries 0 and 2 always share one colour and
  /// entries 1 and 3 share the other, and the tail copies one of the two.
  /// </summary>
  private Color[]      winColors_;          // ウィンドウ頂点カラー配列
  /// <summary>
  /// Remembers whether the last Message layout used a cursor, so UpdateText can rebuild the same
  /// layout without the original argument.
  /// </summary>
  private bool         useCursor_;          // カーソル使用フラグ

    /// <summary>
    /// A free-form tag readable and writable through the group property. Nothing else in this class
    /// reads it.
    /// </summary>
    private string     group_ = string.Empty;

    /// <summary>
    /// The extra tail offset computed by FixPos. It is added to the tail position in
    /// SetupWindowDisp, and StartDialog and UpdateText reset it to zero.
    /// </summary>
    private Vector3  tailOfsPos_ = Vector3.zero;

    /// <summary>
    /// 生成.
    /// </summary>
    public DialogWindow(int layer=0)
    {
        // The layer is applied to the root GameObject only. SetLayer or SetParentGameObject can
        // change it later.
        Init( layer );
    }

    public void  PreDestroy()
    {
        // Releases every button, sprite, item and the root GameObject. The instance must not be
        // used afterwards, because Update dereferences dispObj_.
        Term();
    }

    /// <summary>
    /// Runs once per frame. Input comes first, then the animation counters, the transform sync, and
    /// finally the layout push, so a result chosen this frame already hides the parts in the same
    /// frame.
    /// </summary>
    public void  Update()
    {
    // Input is processed only while the dialog is operable. This also means the Async callback for
    // a CancelDialog result waits until the dialog is operable again.
    if( isOperate_ )
    {
     ProcOperate();
    }

    // Both counters advance only while isDisp_ is true. ProcEnter sets the offset and ProcFade
    // sets the colours that SetupDisp applies below.
    ProcEnter();
    ProcFade();

   // 座標情報更新
   Transform  trans = dispObj_.GetTransform();
   // Each component is written only when it changed, and the buffer is updated at the same time,
   // so an unchanged frame performs no transform writes.
   if( pos_ != trsBuf_.pos )
   {
     trans.localPosition = pos_;
     trsBuf_.pos         = pos_;
   }
   if( rot_ != trsBuf_.rot )
   {
     trans.localEulerAngles = rot_;
     trsBuf_.rot     = rot_;
   }
   if( scale_ != trsBuf_.scale )
   {
     trans.localScale = scale_;
     trsBuf_.scale = scale_;
   }

   // 表示状態を更新
   SetupDisp();
  }

  /// <summary>
  /// Forwards the enable flag to the window and tail buttons and to every title, item and skill
  /// item. Icons and the cursor are not affected.
  /// </summary>
  public void SetUIEnable(
      bool	isUIEnable
  )
  {
    UIWindowButtonCtrl btnWin = null;
    UIWindowButtonCtrl btnTail = null;
    if ( btnInfoes_ != null )
    {
      btnWin = btnInfoes_[(int)BTN_ID.WIN].btnCtrl;
      btnTail = btnInfoes_[(int)BTN_ID.TAIL].btnCtrl;
    }
    if( btnWin != null )
    {
      btnWin.SetEnable( isUIEnable );
    }
    if( btnTail != null )
    {
      btnTail.SetEnable( isUIEnable );
    }

    if( titleItems_ != null )
    {
      for( int i=0; i<TITLE_ITEM_NUM; i++ )
      {
        if( titleItems_[i] != null )
        {
          titleItems_[i].SetUIEnable( isUIEnable );
        }
      }
    }

    if( items_ != null )
    {
      for( int i=0; i<ITEM_NUM; i++ )
      {
        if( items_[i] != null )
        {
          items_[i].SetUIEnable( isUIEnable );
        }
      }
    }

    if( skillItems_ != null )
    {
      for( int i=0; i<SKILL_ITEM_NUM; i++ )
      {
        if( skillItems_[i] != null )
        {
          skillItems_[i].SetUIEnable( isUIEnable );
        }
      }
    }
  }

  /*========================================================================*/
  /// このコントロールの表示状態の状態を設定する.
  ///  @param isDisp       表示状態
  public override void  SetDisp(bool isDisp)
  {
    // Equivalent to calling the two-argument form with isImmediately false.
    SetDisp(isDisp, false);
  }

  public override void  SetDisp(
      bool	isDisp,
      bool  isImmediately
  )
  {
    // Stores the flag that also drives ProcEnter and ProcFade, then pushes visibility to each part
    // at once instead of waiting for the next Update.
    isDisp_ = isDisp;

    UIWindowButtonCtrl btnWin = null;
    UIWindowButtonCtrl btnTail = null;
    if ( btnInfoes_ != null )
    {
      btnWin = btnInfoes_[(int)BTN_ID.WIN].btnCtrl;
      btnTail = btnInfoes_[(int)BTN_ID.TAIL].btnCtrl;
    }
    if( btnWin != null )
    {
      // The window is shown only while the dialog is both displayed and running. The tail
      // additionally needs isTailDisp_.
      btnWin.SetDisp( isDisp_ && isDlgDoing_, isImmediately );
    }
    if( btnTail != null )
    {
      btnTail.SetDisp( isDisp_ && isDlgDoing_ && isTailDisp_, isImmediately );
    }

    if( titleItems_ != null )
    {
      for( int i=0; i<TITLE_ITEM_NUM; i++ )
      {
        // A slot whose layout was cleared (lineNum 0) stays hidden even when the dialog is
        // visible. For example, an OK dialog shows item slot 0 only.
        bool  isLineDisp = (dialogInfo_.titlePrims[i].lineNum > 0.0f);
        if( titleItems_[i] != null )
        {
          titleItems_[i].SetDisp( isDisp_ && isDlgDoing_ && isLineDisp, isImmediately );
        }
      }
    }

    if( items_ != null )
    {
      for( int i=0; i<ITEM_NUM; i++ )
      {
        bool  isLineDisp = (dialogInfo_.prims[i].lineNum > 0.0f);
        if( items_[i] != null )
        {
          items_[i].SetDisp( isDisp_ && isDlgDoing_ && isLineDisp, isImmediately );
          // Button visibility comes from the layout separately from item visibility, so a
          // StatusManualPopup item shows its text without a button.
          items_[i].SetDispButton(
              dialogInfo_.prims[i].isDispButton, isImmediately );
        }
      }
    }

    if( skillItems_ != null )
    {
      for( int i=0; i<SKILL_ITEM_NUM; i++ )
      {
        bool  isLineDisp = (dialogInfo_.skillPrims[i].lineNum > 0.0f);
        if( skillItems_[i] != null )
        {
          skillItems_[i].SetDisp( isDisp_ && isDlgDoing_ && isLineDisp, isImmediately );
        }
      }
    }

    if( icons_ != null )
    {
      for( int i=0; i<(int)IconIndex.Num; i++ )
      {
        bool  isLineDisp = (dialogInfo_.iconPrims[i].lineNum > 0.0f);
        if( icons_[i] != null )
        {
          icons_[i].SetDisp( isDisp_ && isDlgDoing_ && isLineDisp, isImmediately );
        }
      }
    }

    if( cursor_ != null )
    {
      // The cursor is visible only when a Message layout set cursorPrim.lineNum to 1.
      bool  isLineDisp = (dialogInfo_.cursorPrim.lineNum > 0.0f);
      cursor_.SetDisp(isDisp_ && isDlgDoing_ && isLineDisp, isImmediately);
    }
  }

  /*========================================================================*/
  /// 座標を設定する.
  ///  @param pos   座標
  public void SetPos( Vector3 pos ){
    // Only the x and y of the argument are kept. The depth of each part comes from the z constants
    // rather than from the root position.
    pos_ = pos;
    pos_.z = 0;
  }

  /*========================================================================*/
  /// 座標を取得する.
  ///  @retval            座標
  public Vector3 GetPos(){
    return pos_;
  }

  /*========================================================================*/
  /// 回転情報を設定する.
  ///  @param rot   回転情報
  public void SetRot( Vector3 rot ){
    rot_ = rot;
  }

  /*========================================================================*/
  /// 回転情報を取得する.
  ///  @retval            回転情報
  public Vector3 GetRot(){
    return rot_;
  }

  /*========================================================================*/
  /// スケールを設定する.
  ///  @param scale   スケール
  public void SetScale( Vector3 scale ){
    scale_ = scale;
  }

  /*========================================================================*/
  /// スケールを取得する.
  ///  @retval        スケール
  public Vector3 GetScale(){
    return scale_;
  }

  /*========================================================================*/
  /// 親ＧａｍｅＯｂｊｅｃｔを設定する.
  ///  @param parent   親ＧａｍｅＯｂｊｅｃｔ
  ///  @note           nullを指定すると解除になる
  public void SetParentGameObject( GameObject parentObj )
  {
   if( dispObj_ != null ){
     if( parentObj != null ){
       // worldPositionStays is false, so pos_, rot_ and scale_ keep their meaning as local values
       // under the new parent. Only the root object's layer is copied from the parent.
       dispObj_.GetTransform().SetParent( parentObj.transform, false );
       dispObj_.GetGameObject().layer = parentObj.layer;
     }else{
       // Detaching also passes false, so the local values become world values unchanged.
       dispObj_.GetTransform().SetParent( null, false );
     }
   }
  }

  /*========================================================================*/
  /// レイヤーを設定する.
  ///  @param layer    レイヤー
  public void SetLayer( int layer )
  {
   if( dispObj_ != null ){
       // Util.SetLayer receives the root GameObject. How far the new layer reaches into the child
       // parts depends on Util.SetLayer.
       Util.SetLayer( dispObj_.GetGameObject(), layer );
   }
  }

  public int  GetLayer()
  {
    if ( dispObj_ != null )
    {
      // Reads the root GameObject's layer. Without a display object, 0 is returned.
      return  dispObj_.GetTransform().gameObject.layer;
    }
    return  0;
  }

  /*========================================================================*/
  /// 要素インスタンスの親ＧａｍｅＯｂｊｅｃｔを設定する.
  ///  @param parentObj   親ＧａｍｅＯｂｊｅｃｔ
  void SetElementParentGameObject( GameObject parentObj )
  {
    // Init calls this with the root GameObject after the buttons exist, which ties every part to
    // the root transform. Each part receives the same parent.
    UIWindowButtonCtrl btnWin = null;
    UIWindowButtonCtrl btnTail = null;
    if ( btnInfoes_ != null )
    {
      btnWin = btnInfoes_[(int)BTN_ID.WIN].btnCtrl;
      btnTail = btnInfoes_[(int)BTN_ID.TAIL].btnCtrl;
    }
    if( btnWin != null )
    {
      btnWin.SetParentGameObject( parentObj );
    }
    if( btnTail != null )
    {
      btnTail.SetParentGameObject( parentObj );
    }

    if( titleItems_ != null )
    {
      for( int i=0; i<TITLE_ITEM_NUM; i++ )
      {
        if( titleItems_[i] != null )
        {
          titleItems_[i].SetParentGameObject( parentObj );
        }
      }
    }

    if( items_ != null )
    {
      for( int i=0; i<ITEM_NUM; i++ )
      {
        if( items_[i] != null )
        {
          items_[i].SetParentGameObject( parentObj );
        }
      }
    }

    if( skillItems_ != null )
    {
      for( int i=0; i<SKILL_ITEM_NUM; i++ )
      {
        if( skillItems_[i] != null )
        {
          skillItems_[i].SetParentGameObject( parentObj );
        }
      }
    }

    if( icons_ != null )
    {
      for( int i=0; i<(int)IconIndex.Num; i++ )
      {
        if( icons_[i] != null )
        {
          icons_[i].SetParentGameObject( parentObj );
        }
      }
    }

    if( cursor_ != null )
    {
      cursor_.SetParentGameObject( parentObj );
    }
  }

  /*========================================================================*/
  /// テキスト表示オブジェクトの親ＧａｍｅＯｂｊｅｃｔを設定する.
  ///  @param parentObj   親ＧａｍｅＯｂｊｅｃｔ
  public void SetMessageParentGameObject( GameObject parentObj )
  {
    // Re-parents only the text objects of the title, item and skill items. Buttons, icons and the
    // cursor keep their current parent.
    if( titleItems_ != null )
    {
      for( int i=0; i<TITLE_ITEM_NUM; i++ )
      {
        if( titleItems_[i] != null )
        {
          titleItems_[i].SetMessageParentGameObject( parentObj );
        }
      }
    }

    if( items_ != null )
    {
      for( int i=0; i<ITEM_NUM; i++ )
      {
        if( items_[i] != null )
        {
          items_[i].SetMessageParentGameObject( parentObj );
        }
      }
    }

    if( skillItems_ != null )
    {
      for( int i=0; i<SKILL_ITEM_NUM; i++ )
      {
        if( skillItems_[i] != null )
        {
          skillItems_[i].SetMessageParentGameObject( parentObj );
        }
      }
    }
  }

    /*========================================================================*/
    /// 入力優先度を設定する.
    ///  @param inputPrio   入力優先度
    public void SetInputPriority( int inputPrio )
    {
      // Only the window and tail buttons receive the priority. Item buttons keep their own.
      UIWindowButtonCtrl btnWin = null;
      UIWindowButtonCtrl btnTail = null;
      if ( btnInfoes_ != null )
      {
        btnWin = btnInfoes_[(int)BTN_ID.WIN].btnCtrl;
        btnTail = btnInfoes_[(int)BTN_ID.TAIL].btnCtrl;
      }
      if( btnWin != null )
      {
        btnWin.SetInputPriority( inputPrio );
      }
      if( btnTail != null )
      {
        btnTail.SetInputPriority( inputPrio );
      }
    }

    /*=========================================================================*/
    /// 操作中か
    ///  @retval    操作中ならばtrue
    public bool IsOperating()
    {
     // Returns true as soon as any window, tail, item or skill button reports that it is being
     // operated. Title items are not checked.
     UIWindowButtonCtrl     btnWin = null;
     UIWindowButtonCtrl     btnTail = null;
     if ( btnInfoes_ != null )
     {
       btnWin = btnInfoes_[(int)BTN_ID.WIN].btnCtrl;
       btnTail = btnInfoes_[(int)BTN_ID.TAIL].btnCtrl;
     }

     if( btnWin != null )
     {
       if( btnWin.IsOperating() ){ return true; }
     }
     if( btnTail != null )
     {
       if( btnTail.IsOperating() ){ return true; }
     }

     if( items_ != null )
     {
       for( int i=0; i<ITEM_NUM; i++ )
       {
         if( items_[i] != null )
         {
             if( items_[i].IsButtonOperating() ){ return true; }
         }
       }
     }

     if( skillItems_ != null )
     {
       for( int i=0; i<SKILL_ITEM_NUM; i++ )
       {
         if( skillItems_[i] != null )
         {
             if( skillItems_[i].IsButtonOperating() ){ return true; }
         }
       }
     }

   return false;
  }
  /*********************************個別項目ボタン****************************/
  /*=========================================================================*/
  /// 項目ボタン数を取得
  ///  @retval    項目ボタン数
  public int GetDialogItemButtonNum()
  {
    // This is the slot count, not the number of items laid out. Unused slots have lineNum 0 and
    // are never operable, so looping over all of them is harmless.
    return ITEM_NUM;
  }

  /*=========================================================================*/
  /// 全項目ボタンをリセット
  public void ResetDialogItemAllButton()
  {
    if( items_ != null )
    {
      for( int i=0; i<ITEM_NUM; i++ )
      {
        if( items_[i] != null )
        {
          // Clears the decide state of every item, so a press is reported only once.
          items_[i].ResetButton();
        }
      }
    }
  }

  /*=========================================================================*/
  /// 指定した項目ボタンが決定か
  ///  @param  index  項目ボタンインデックス
  ///  @retval        指定した項目ボタンが決定ならばtrue
  public bool IsDialogItemButtonDecide(int index)
  {
    // An index outside 0..5, or a missing array or item, yields false instead of throwing.
    if(  ( items_     !=  null               )
      && ( 0          <= index               )
      && ( index      <  ITEM_NUM            )
      && ( items_[index] != null             )
      )
    {
      return items_[index].IsButtonDecide();
    }
    return false;
  }

    /*=========================================================================*/
    /// 項目ボタンの種類を取得
    ///  @param  index  項目ボタンインデックス
    ///  @retval        項目ボタンの種類
    public GameConst.CommonButtonType GetDialogItemButtonType( int index )
    {
      // The same bounds checks apply. An invalid index reports Affirmative, which makes
      // ProcOperate play the affirmative sound.
      if(  ( items_     !=  null               )
        && ( 0          <= index               )
        && ( index      <  ITEM_NUM            )
        && ( items_[index] != null             )
        )
      {
        return items_[index].GetButtonType();
      }

      return GameConst.CommonButtonType.Affirmative;
    }
    /*********************************スキル項目ボタン**************************/
  /*=========================================================================*/
  /// 全スキル項目ボタンをリセット
  public void ResetSkillItemAllButton()
  {
    if( skillItems_ != null )
    {
      for( int i=0; i<SKILL_ITEM_NUM; i++ )
      {
        if( skillItems_[i] != null )
        {
          skillItems_[i].ResetButton();
        }
      }
    }
  }

  /*=========================================================================*/
  /// 指定したスキル項目ボタンが決定か
  ///  @param  index  スキル項目ボタンインデックス
  ///  @retval        指定したスキル項目ボタンが決定ならばtrue
  public bool IsSkillItemButtonDecide(int index)
  {
    if(  ( skillItems_     !=  null               )
      && ( 0          <= index               )
      && ( index      <  SKILL_ITEM_NUM      )
      && ( skillItems_[index] != null        )
      )
    {
      // Only index 0 can pass the bound, because there is one skill item.
      return skillItems_[index].IsButtonDecide();
    }
    return false;
  }

  /*********************************ウィンドウボタン**************************/
    /// ウィンドウボタンをリセット
    public void ResetWindowButton()
    {
      UIWindowButtonCtrl btnWin = null;
      UIWindowButtonCtrl btnTail = null;
      if ( btnInfoes_ != null )
      {
        btnWin = btnInfoes_[(int)BTN_ID.WIN].btnCtrl;
        btnTail = btnInfoes_[(int)BTN_ID.TAIL].btnCtrl;
      }
     // Both button controls are used here without a null check, so both must have been found in
     // Init.
     btnWin.Reset();
     btnTail.Reset();
   }

    /// ウィンドウボタンが決定か
    ///  @retval        ウィンドウボタンが決定ならばtrue
    public bool IsWindowButtonDecide()
    {
      // A press on either the window or the tail counts as a window decide.
      UIWindowButtonCtrl btnWin = null;
      UIWindowButtonCtrl btnTail = null;
      if ( btnInfoes_ != null )
      {
        btnWin = btnInfoes_[(int)BTN_ID.WIN].btnCtrl;
        btnTail = btnInfoes_[(int)BTN_ID.TAIL].btnCtrl;
      }

      if( btnWin.IsDecide() ){ return true; }
      if( btnTail.IsDecide() ){ return true; }
      return false;
   }

  /*********************************ダイアログ表示関連************************/
    public void StartDialog(
        DlgType                 dlgType,
        string                  dlgMessageID = "",
        object                  dlgParam = null,
        object                  dlgSubParam = null,
        System.Collections.Generic.IList<string>  presetText = null,
        string                  choices = "",
        string                  directText = "",
        int                     fixCharacters = 0,
        int                     fixLines = 0,
        bool                    cursor = true
    )
    {
     // Lays out a new dialog. Returns without doing anything after Term has nulled the layout
     // arrays. Every case advances lineTop in line units and dispTop.y in UI units for each prim
     // it places, and widens dispSize.x to the widest part. Those totals become wholeLineNum and
     // wholeSize at the end.
     if( dialogInfo_.titlePrims == null ){ return ; }
     if( dialogInfo_.prims      == null ){ return ; }
     if( dialogInfo_.skillPrims == null ){ return ; }
     if( dialogInfo_.iconPrims  == null ){ return ; }

     dlgType_      = dlgType;
     dlgMessageID_ = dlgMessageID;
     dlgParam_     = dlgParam;
     dlgSubParam_  = dlgSubParam;

     // Clearing the result and the notified flag allows a fresh callback for this dialog.
     dlgResult_    = DlgResult.None;
     isResultNotified_ = false;
     isDlgDoing_   = true;
     pageNo_       = 0;
     pageNum_      = 0;

     // Zeroing both counters restarts the slide-in and the fade from transparent.
     enterCount_   = 0;
     fadeCount_    = 0;

     tailOfsPos_ = Vector3.zero;

     // 処理誘引種別の場合はダイアログメッセージIDを変更する
     if(  DlgType.Net_WaitResponse  ==  dlgType ){
       // The type fixes its own text, so any ID the caller passed is replaced.
       dlgMessageID_ = "MES_Dialog_Net_WaitResponse";
     }

     // Entry i goes to preset slot i. The presets are set before any text is parsed below, so the
     // message tags can use them.
     if( presetText != null )
     {
       for( int i=0; i<presetText.Count; i++ )
       {
         SetPresetText( i, presetText[ i ] );
       }
     }

     // 全項目ボタンをリセット
     ResetDialogItemAllButton();

     // ウィンドウボタンをリセット
     ResetWindowButton();

     // タイトルプリミティブリストを初期化
     for( int i=0; i<TITLE_ITEM_NUM; i++ )
     {
       // Clearing sets every lineNum to 0, so slots the chosen case does not fill stay hidden.
       dialogInfo_.titlePrims[i].Clear();
     }
     // プリミティブリストを初期化
     for( int i=0; i<ITEM_NUM; i++ )
     {
       dialogInfo_.prims[i].Clear();
       // Every item starts as Affirmative, and the cases override the type only for the buttons
       // they place.
       items_[i].SetButtonType( GameConst.CommonButtonType.Affirmative );
     }

     // 技プリミティブリストを初期化
     for( int i=0; i<SKILL_ITEM_NUM; i++ )
     {
       dialogInfo_.skillPrims[i].Clear();
     }

     // アイコンプリミティブリストを初期化
     for( int i=0; i<(int)IconIndex.Num; i++ )
     {
       // Both icons are hidden unless the Net_WaitResponse or StatusManualPopup layout fills them.
       dialogInfo_.iconPrims[i].Clear();
     }

     TextObj     message = null;
     float       lineTop = 0.0f;               // プリミティブの描画場所（行）
     Vector2     dispTop = Vector2.zero;       // プリミティブの描画場所（ＵＩ座標）
     Vector2     dispSize = Vector2.zero;      // プリミティブのサイズ（ＵＩ座標）
     bool        useCursor = false;            // カーソルを配置するかフラグ
     // Used only by the YesNo and OK row layout, to sum the button widths and track the tallest
     // button.
     Vector2     itemTotalSize = Vector2.zero; // すべてのアイテムのサイズを格納する

     // Screen size, resolution ratio and DPI ratio from GameConst. They are used to cap text
     // widths so the window fits on screen.
     Vector2     suitableDispSize = GameConst.GetResolution();
     float       suitableDispRatio = GameConst.GetResolutionRatio();
     float       suitableDpiRatio = GameConst.GetDpiRatio();

     int         lineNum;
     Vector2     dispSizeWork;

     // Fixed sizes of 27.3 per character and 42 per line replace measured sizes. For example, 10
     // characters and 3 lines give 273 × 126. A zero argument leaves the measured size in place.
     float       titleSizeMaxX = 27.3f * fixCharacters;
     float       titleSizeMaxY = 42.0f * fixLines;

     switch(dlgType)
     {
       // メッセージ（決定で終了）
       case DlgType.Message:
         {
           // カーソルを使用するか
           if( cursor )
           {
             // InitCursor creates the sprite only once and clears cursorPrim, which this case then
             // refills.
             InitCursor();
             useCursor = true;
             useCursor_ = true;
           }

           // Measures every page and keeps the largest width, height and line count, so the window
           // does not resize between pages. For example, pages 300 and 420 wide give a width of
           // 420.
           message = TextMng.GetTextObj(dlgMessageID_);

           pageNo_  = 0;
           pageNum_ = message.GetPageNum();

           Vector2  maxDispSize = Vector2.zero;
           int      lineMax     = 0;

           Vector2  dispSize_work;
           int      lineNum_work;
           string   title_work;

           for( int i=0; i<pageNum_; i++ )
           {
             title_work = parser_.ParseText( message.GetDispText(i) );

             dispSize_work = titleItems_[0].CalcTitleNameDispSize( title_work, new Vector2( 0.0f, 42.0f ) );
             lineNum_work  = titleItems_[0].CalcTitleNameLineNum(title_work);

             if( dispSize_work.x > maxDispSize.x )
             {
               maxDispSize.x = dispSize_work.x;
             }

             if( dispSize_work.y > maxDispSize.y )
             {
               maxDispSize.y = dispSize_work.y;
             }
             if( lineNum_work    > lineMax     )
             {
               lineMax = lineNum_work;
             }
           }

           // The fixed sizes override the measured maximum entirely, even when the text is larger.
           if( titleSizeMaxX > 0 )
           {
             maxDispSize.x = titleSizeMaxX;
           }
           if( titleSizeMaxY > 0 )
           {
             maxDispSize.y = titleSizeMaxY;
           }

           if( 0 < fixLines )
           {
             lineMax = fixLines;
           }

           // Only page 0 is shown now. IncMessagePage later swaps the title text without redoing
           // the layout, which is why the largest page was measured above.
           title_work = parser_.ParseText( message.GetDispText(pageNo_) );
           dialogInfo_.titlePrims[0].titleName     = title_work;
           dialogInfo_.titlePrims[0].lineTop       = lineTop;
           dialogInfo_.titlePrims[0].lineNum       = TITLE_ITEM_DISP_LINE_SIZE;
           dialogInfo_.titlePrims[0].dispTop       = dispTop;
           dialogInfo_.titlePrims[0].dispSize      = maxDispSize;
           dialogInfo_.titlePrims[0].textLineNum   = lineMax;

           if( cursor )
           {
             // With a cursor at the bottom right, the text is left-aligned and inset by
             // ITEM_MARGIN_X.
             dialogInfo_.titlePrims[0].alignH        = Message.AlignH.Left;
           }
           lineTop += TITLE_ITEM_DISP_LINE_SIZE;
           if( maxDispSize.x > dispSize.x )
           {
             dispSize.x = maxDispSize.x;
           }
           dispTop.y += maxDispSize.y;

           if( cursor )
           {
             // The cursor width, about 29.9, is added to the window width so the text and the
             // cursor do not overlap.
             maxDispSize.y = 31.50f;
             maxDispSize.x = maxDispSize.y / CURSOR_RES_SIZE_Y * CURSOR_RES_SIZE_X;
             dispSize.x += maxDispSize.x;

             // lineNum 1 marks the cursor as visible. Its position is derived in SetupItemDisp, so
             // no dispTop is stored.
             dialogInfo_.cursorPrim.lineTop   = lineTop;
             dialogInfo_.cursorPrim.lineNum   = 1.0f;
             dialogInfo_.cursorPrim.dispSize  = maxDispSize;
           }
         }
         break;

       // （通信待ち受け）
       case DlgType.Net_WaitResponse:
         {
           // Same page measurement as the Message case, but without a cursor. A waiting icon is
           // placed below the title.
           message = TextMng.GetTextObj(dlgMessageID_);

           pageNo_  = 0;
           pageNum_ = message.GetPageNum();

           Vector2  maxDispSize = Vector2.zero;
           int      lineMax     = 0;

           Vector2  dispSize_work;
           int      lineNum_work;
           string   title_work;

           for( int i=0; i<pageNum_; i++ )
           {
             title_work = parser_.ParseText( message.GetDispText(i) );

             dispSize_work = titleItems_[0].CalcTitleNameDispSize( title_work, new Vector2( 0.0f, 42.0f ) );
             lineNum_work  = titleItems_[0].CalcTitleNameLineNum(title_work);

             if( dispSize_work.x > maxDispSize.x )
             {
               maxDispSize.x = dispSize_work.x;
             }
             if( dispSize_work.y > maxDispSize.y )
             {
               maxDispSize.y = dispSize_work.y;
             }
             if( lineNum_work    > lineMax     )
             {
               lineMax = lineNum_work;
             }
           }

           if( titleSizeMaxX > 0 )
           {
             maxDispSize.x = titleSizeMaxX;
           }
           if( titleSizeMaxY > 0 )
           {
             maxDispSize.y = titleSizeMaxY;
           }

           if( 0 < fixLines )
           {
             lineMax = fixLines;
           }

           title_work = parser_.ParseText( message.GetDispText(pageNo_) );
           dialogInfo_.titlePrims[0].titleName     = title_work;
           dialogInfo_.titlePrims[0].lineTop       = lineTop;
           dialogInfo_.titlePrims[0].lineNum       = TITLE_ITEM_DISP_LINE_SIZE;
           dialogInfo_.titlePrims[0].dispTop       = dispTop;
           dialogInfo_.titlePrims[0].dispSize      = maxDispSize;
           dialogInfo_.titlePrims[0].textLineNum   = lineMax;

           lineTop += TITLE_ITEM_DISP_LINE_SIZE;
           if( maxDispSize.x > dispSize.x )
           {
             dispSize.x = maxDispSize.x;
           }
           dispTop.y += maxDispSize.y;

           maxDispSize.x = ICON_DISP_SIZE_X;
           maxDispSize.y = ICON_DISP_SIZE_Y;
           // The icon goes directly under the title. With a 42 high title, its top sits at 42 and
           // lineTop ends at about 2.208.
           dialogInfo_.iconPrims[0].Set( string.Empty, lineTop, ICON_DISP_LINE_SIZE, dispTop, maxDispSize );

           lineTop += ICON_DISP_LINE_SIZE;
           if( maxDispSize.x > dispSize.x )
           {
             dispSize.x = maxDispSize.x;
           }
           dispTop.y += maxDispSize.y;
         }
         break;

       // ＹＥＳ/ＮＯ
       // いくつかの選択肢
       // ＯＫ
       case DlgType.YesNo:
       case DlgType.ManyChoices:
       case DlgType.OK:
         {
           string  title_work;

           // タイトル
           if( string.IsNullOrEmpty(directText) )
           {
             // A non-empty directText is used as given, without a message lookup or tag parsing.
             title_work = parser_.ParseText(
                 TextMng.GetTextObj(dlgMessageID_).GetDispText(0)
               );
           }else{
             title_work = directText;
           }

           dispSizeWork = titleItems_[0].CalcTitleNameDispSize( title_work, new Vector2( 0.0f, 42.0f ) );
           lineNum      = titleItems_[0].CalcTitleNameLineNum(  title_work );

           // Converts the title height into line units per text line. For example, a height of 42
           // with both ratios at 1 gives 42 / 48 = 0.875, and with two lines it gives 0.4375 per
           // line.
           float   titleLineNum = dispSizeWork.y / suitableDispRatio * suitableDpiRatio / ITEM_DISP_SIZE_Y;
           if( 0 < lineNum ) titleLineNum /= lineNum;
           float   titleSizeX = dispSizeWork.x / TITLE_ITEM_DISP_LINE_SIZE;
           // The widest title that fits. With a screen width of 1080, ratio 1 and 0.875 lines,
           // that is 1080 / 0.875 − 32 ≈ 1202.3.
           float   titleSuitableSize = suitableDispSize.x / suitableDispRatio / titleLineNum - 32.0f;	// [元が横になった時のラインサイズ]-[タイトルの両端のマージン]
           if( titleSizeX > titleSuitableSize )
           {
             // A title over that width is shortened to fit and then measured again, so the stored
             // size matches the shortened text.
             title_work = TimelineDataHelper.GetSizeReducedString( title_work, titleSizeX, titleSuitableSize );
             dispSizeWork = titleItems_[0].CalcTitleNameDispSize( title_work, new Vector2( 0.0f, 42.0f ) );
           }

           if( titleSizeMaxX > 0 )
           {
             dispSizeWork.x = titleSizeMaxX;
           }
           if( titleSizeMaxY > 0 )
           {
             dispSizeWork.y = titleSizeMaxY;
           }

           if( 0 < fixLines )
           {
             lineNum = fixLines;
           }

           dialogInfo_.titlePrims[0].titleName            = title_work;

           dialogInfo_.titlePrims[0].lineTop              = lineTop;
           dialogInfo_.titlePrims[0].lineNum              = TITLE_ITEM_DISP_LINE_SIZE;
           dialogInfo_.titlePrims[0].dispTop              = dispTop;
           dialogInfo_.titlePrims[0].dispSize             = dispSizeWork;
           dialogInfo_.titlePrims[0].textLineNum          = lineNum;

           lineTop += TITLE_ITEM_DISP_LINE_SIZE;
           if( dispSizeWork.x > dispSize.x )
           {
             dispSize.x = dispSizeWork.x;
           }
           dispTop.y += dispSizeWork.y;

           dispSizeWork = Vector2.zero;


           int     itemNum;
           // YesNo always uses 2 buttons and OK uses 1. For ManyChoices the count is taken from
           // the param.
           if( dlgType == DlgType.YesNo )
           {
             itemNum = 2;
           }
           else if( dlgType == DlgType.ManyChoices )
           {
             // Without a DialogManyChoicesParam, or with a null list, no choices are laid out.
             // More than six entries would index past items_ and the prims array.
             itemNum = 0;
             if( dlgParam is DialogManyChoicesParam )
             {
               DialogManyChoicesParam  work = (DialogManyChoicesParam)dlgParam;
               if( work.choiceInfoes != null )
               {
                 itemNum = work.choiceInfoes.Count;
               }
             }
           }else{
             itemNum = 1;
           }

           if( dlgType == DlgType.ManyChoices )
           {
             // Choices are stacked vertically, centred, with 8 above and 8 below each, so
             // neighbouring choices are 16 apart.
             float  maxDispSize = 0.0f;

             for( int i=0; i<itemNum; i++ )
             {
               dispTop.y += 8.0f;

               if( dlgParam is DialogManyChoicesParam )
               {
                 DialogManyChoicesParam  work = (DialogManyChoicesParam)dlgParam;
                 if( !string.IsNullOrEmpty(work.choiceInfoes[i].text) )
                 {
                   title_work = work.choiceInfoes[i].text;
                 }else{
                   // An empty choice text falls back to the standard OK label.
                   title_work = TextMng.GetTextObj("MES_Dialog_OK").GetDispText(0);
                 }

                 items_[i].SetButtonType(work.choiceInfoes[i].buttonType);
               }

               dispSizeWork =
                 items_[i].CalcItemNameDispSize(
                     title_work,
                     new Vector2( 0.0f, ITEM_DISP_SIZE_Y ),
                     false
                 );
               lineNum = items_[i].CalcItemNameLineNum( title_work );

               // Each choice is at least a quarter of the screen width divided by the DPI ratio.
               // For example, 1080 at DPI ratio 1 gives 270.
               float  allowMinSizeX = (suitableDispSize.x * 0.25f) / suitableDpiRatio;
               if( dispSizeWork.x < allowMinSizeX )
               {
                 dispSizeWork.x = allowMinSizeX;
               }

               // At most the full screen width divided by the DPI ratio, minus 32. For example,
               // 1048 for the same screen.
               float  allowMaxSizeX = (suitableDispSize.x * (ITEM_DISP_RATIO_X-0.0f))/suitableDpiRatio
                           - 32.0f;
               if( dispSizeWork.x > allowMaxSizeX )
               {
                 dispSizeWork.x = allowMaxSizeX;
               }

               dialogInfo_.prims[i].itemName         = title_work;

               dialogInfo_.prims[i].lineTop          = lineTop;
               dialogInfo_.prims[i].lineNum          = ITEM_DISP_LINE_SIZE;
               // x is 0, so each choice is centred on the window.
               dialogInfo_.prims[i].dispTop          = new Vector2( 0.0f, dispTop.y );
               dialogInfo_.prims[i].dispSize         = dispSizeWork;
               dialogInfo_.prims[i].textLineNum      = lineNum;

               lineTop          += ITEM_DISP_LINE_SIZE;
               if( dispSizeWork.x > maxDispSize )
               {
                 maxDispSize = dispSizeWork.x;
               }

               dispTop.y += dispSizeWork.y + 8.0f;
             }

             // Choices marked isFitToMax are widened to the widest choice. Choices not marked keep
             // their own width.
             for( int i=0; i<itemNum; i++ )
             {
               bool  isFitToMax = false;
               if( dlgParam is DialogManyChoicesParam )
               {
                 DialogManyChoicesParam  work = (DialogManyChoicesParam)dlgParam;
                 isFitToMax = work.choiceInfoes[i].isFitToMax;
               }

               if( isFitToMax ){
                 dialogInfo_.prims[i].dispSize.x     = maxDispSize;
               }
             }
             if( maxDispSize > dispSize.x )
             {
               dispSize.x = maxDispSize;
             }
           }else{
             // YesNo and OK buttons sit side by side on one row, centred as a group.
             for( int i=0; i<itemNum; i++ )
             {
               bool  isOperateInvalid = false;
               if( dlgType == DlgType.YesNo )
               {
                 // A DialogYesNoParam supplies texts, button types and disabled flags. Without it,
                 // Yes is Affirmative, No is Negative, and both are enabled.
                 if( dlgParam is DialogYesNoParam )
                 {
                   DialogYesNoParam  work = (DialogYesNoParam)dlgParam;
                   if( i == 0 )
                   {
                     if( !string.IsNullOrEmpty(work.yesText) )
                     {
                       title_work = work.yesText;
                     }else{
                       title_work = TextMng.GetTextObj("MES_Dialog_Yes").GetDispText(0);
                     }
                     items_[i].SetButtonType(work.yesButtonType);
                     isOperateInvalid          = work.isYesOperateInvalid;
                   }else{
                     if( !string.IsNullOrEmpty(work.noText) )
                     {
                       title_work = work.noText;
                     }else{
                       title_work = TextMng.GetTextObj("MES_Dialog_No").GetDispText(0);
                     }
                     items_[i].SetButtonType(work.noButtonType);
                     isOperateInvalid          = work.isNoOperateInvalid;
                   }
                 }else{
                   if( i == 0 )
                   {
                     title_work = TextMng.GetTextObj("MES_Dialog_Yes").GetDispText(0);
                     items_[i].SetButtonType( GameConst.CommonButtonType.Affirmative );
                   }else{
                     title_work = TextMng.GetTextObj("MES_Dialog_No").GetDispText(0);
                     items_[i].SetButtonType( GameConst.CommonButtonType.Negative );
                   }
                 }
               }else{
                 title_work = TextMng.GetTextObj("MES_Dialog_OK").GetDispText(0);
                 items_[i].SetButtonType( GameConst.CommonButtonType.Affirmative );
               }

               dispSizeWork =
                 items_[i].CalcItemNameDispSize(
                     title_work,
                     new Vector2( 0.0f, ITEM_DISP_SIZE_Y ),
                     false
                 );
               lineNum      = items_[i].CalcItemNameLineNum( title_work );

               float  allowMinSizeX = (suitableDispSize.x * 0.25f) / suitableDpiRatio;
               if( dispSizeWork.x < allowMinSizeX )
               {
                 dispSizeWork.x = allowMinSizeX;
               }

               float  allowMaxSizeX;
               if( itemNum > 1 )
               {
                 // With more than one button, the screen width is shared after the margins. For
                 // example, with 1080 at ratio 1 and two buttons, (1080 − 16 × 3) / 2 = 516 each.
                 allowMaxSizeX = ( suitableDispSize.x * ITEM_DISP_RATIO_X / suitableDpiRatio - ITEM_MARGIN_X * (1+itemNum) ) / itemNum;
               }else{
                 allowMaxSizeX = (suitableDispSize.x * (ITEM_DISP_RATIO_X-0.0f))/suitableDpiRatio
                           - 32.0f;
               }
               if( dispSizeWork.x > allowMaxSizeX )
               {
                 dispSizeWork.x = allowMaxSizeX;
               }

               // 高さはすべての項目の最大の高さにそろえる
               if( dispSizeWork.y > itemTotalSize.y )
               {
                 // Every button in the row gets the height of the tallest one, which also sets the
                 // row height added to dispTop.y.
                 itemTotalSize.y = dispSizeWork.y;
               }

               dialogInfo_.prims[i].itemName         = title_work;

               dialogInfo_.prims[i].lineTop          = lineTop;
               dialogInfo_.prims[i].lineNum          = ITEM_DISP_LINE_SIZE;
               // Places each button to the left of the ones before it. With two 300-wide buttons,
               // button 0 gets −150 and button 1 gets −316 − 150 = −466, for a total width of 616.
               dialogInfo_.prims[i].dispTop          =
                 new Vector2( -itemTotalSize.x-dispSizeWork.x*0.5f, dispTop.y );
               dialogInfo_.prims[i].dispSize         = dispSizeWork;
               dialogInfo_.prims[i].textLineNum      = lineNum;
               dialogInfo_.prims[i].isOperateInvalid = isOperateInvalid;

               itemTotalSize.x += dispSizeWork.x;

               // The margin goes only between buttons, not after the last one.
               if( i < itemNum-1 )
               {
                 itemTotalSize.x += ITEM_MARGIN_X;
               }
             }
             // X座標を求めた後に、中央寄せにするためにX座標を調整
             for( int i=0; i<itemNum; i++ )
             {
               // Shifting by half the total centres the row. In the example above, button 0 ends
               // at +158 and button 1 at −158, so the first button sits on the right.
               dialogInfo_.prims[i].dispTop.x += (itemTotalSize.x*0.5f);
             }

             if( itemTotalSize.x > dispSize.x )
             {
               dispSize.x = itemTotalSize.x;
             }

             // The whole row takes one line unit, however many buttons it holds.
             lineTop += ITEM_DISP_LINE_SIZE;
             dispTop.y += itemTotalSize.y;
           }
         }
         break;

       // どこかの街の出入り口
       case DlgType.Town_EnterSpot:
         {
           string  title_work;

           // タイトル
           if( dlgParam is DialogTownEnterSpotParam )
           {
             // Dungeon and Town spots take their title from their own name, with "MES_" prepended.
             // Other spot types take it from the spot info's message name.
             DialogTownEnterSpotParam  work = (DialogTownEnterSpotParam)dlgParam;

             // 対象種別がダンジョン/街の場合は固有のスポット名文章望み
             if( (work.spotType == SpotType.Dungeon) || (work.spotType == SpotType.Town) ){
               message = TextMng.GetTextObj("MES_"+((work.spotName!=null)?work.spotName:string.Empty));
             }else{
               SpotDataHelper.SpotInfo  spotInfo = SpotDataHelper.SearchSpotInfoBySpotType( work.spotType );
               message = TextMng.GetTextObj("MES_Spot_"+spotInfo.msgName);
             }
           }else if( (((SpotType)dlgParam)==SpotType.Dungeon) || (((SpotType)dlgParam)==SpotType.Town) ){
             // Without a param object, dlgParam must be a boxed SpotType, and for Dungeon or Town
             // the spot name comes from dlgSubParam as a string.
             string  work = (string)dlgSubParam;
             message = TextMng.GetTextObj("MES_"+((work!=null)?work:string.Empty));
           }else{
             SpotDataHelper.SpotInfo  spotInfo = SpotDataHelper.SearchSpotInfoBySpotType((SpotType)dlgParam);
             message = TextMng.GetTextObj("MES_Spot_"+spotInfo.msgName);
           }
           // The spot title is used as stored. It is not run through the tag parser.
           title_work = message.GetDispText(0);

           dispSizeWork = titleItems_[0].CalcTitleNameDispSize( title_work, new Vector2( 0.0f, 42.0f ) );
           lineNum      = titleItems_[0].CalcTitleNameLineNum(  title_work );

           if( titleSizeMaxX > 0 )
           {
             dispSizeWork.x = titleSizeMaxX;
           }
           if( titleSizeMaxY > 0 )
           {
             dispSizeWork.y = titleSizeMaxY;
           }

           if( 0 < fixLines )
           {
             lineNum = fixLines;
           }

           dialogInfo_.titlePrims[0].titleName            = title_work;
           dialogInfo_.titlePrims[0].lineTop              = lineTop;
           dialogInfo_.titlePrims[0].lineNum              = TITLE_ITEM_DISP_LINE_SIZE;
           dialogInfo_.titlePrims[0].dispTop              = dispTop;
           dialogInfo_.titlePrims[0].dispSize             = dispSizeWork;
           dialogInfo_.titlePrims[0].textLineNum          = lineNum;

           lineTop += TITLE_ITEM_DISP_LINE_SIZE;
           if( dispSizeWork.x > dispSize.x )
           {
             dispSize.x = dispSizeWork.x;
           }
           dispTop.y += dispSizeWork.y;

           SpotType  spotType;
           if( dlgParam is DialogTownEnterSpotParam ){
             DialogTownEnterSpotParam  work = (DialogTownEnterSpotParam)dlgParam;
             spotType = work.spotType;
           }else{
             spotType = (SpotType)dlgParam;
           }

           // Picks the action text for the single button by spot type, then by isTravel and
           // isLimited. Without a param object, the unrestricted text is used.
           switch(spotType)
           {
             case SpotType.BulletinBoard:
               if( dlgParam is DialogTownEnterSpotParam )
               {
                 DialogTownEnterSpotParam  work = (DialogTownEnterSpotParam)dlgParam;
                 if( work.isLimited )
                 {
                   message = TextMng.GetTextObj("MES_Dialog_Town_CannotEnterBulletinBoard");
                 }else{
                   message = TextMng.GetTextObj("MES_Dialog_Town_EnterBulletinBoard");
                 }
               }else{
                 message = TextMng.GetTextObj("MES_Dialog_Town_EnterBulletinBoard");
               }
               break;

             case SpotType.Dungeon:
               if( dlgParam is DialogTownEnterSpotParam )
               {
                 DialogTownEnterSpotParam  work = (DialogTownEnterSpotParam)dlgParam;
                 if( work.isLimited )
                 {
                   message = TextMng.GetTextObj("MES_Dialog_Town_CannotEnterDungeon");
                 }else{
                   message = TextMng.GetTextObj("MES_Dialog_Town_EnterDungeon");
                 }
               }else{
                 message = TextMng.GetTextObj("MES_Dialog_Town_EnterDungeon");
               }
               break;

             case SpotType.Town:
               if( dlgParam is DialogTownEnterSpotParam )
               {
                 DialogTownEnterSpotParam  work = (DialogTownEnterSpotParam)dlgParam;
                 if( work.isTravel )
                 {
                   if( work.isLimited )
                   {
                     message = TextMng.GetTextObj("MES_Dialog_Town_CannotEnterTown");
                   }else{
                     message = TextMng.GetTextObj("MES_Dialog_Town_EnterTown");
                   }
                 }else{
                   message = TextMng.GetTextObj("MES_Dialog_Town_ReturnTown");
                 }
               }else{
                 message = TextMng.GetTextObj("MES_Dialog_Town_EnterTown");
               }
               break;

             default:
               if( dlgParam is DialogTownEnterSpotParam )
               {
                 DialogTownEnterSpotParam  work = (DialogTownEnterSpotParam)dlgParam;
                 if( work.isLimited )
                 {
                   message = TextMng.GetTextObj("MES_Dialog_Town_CannotEnterSpot");
                 }else{
                   message = TextMng.GetTextObj("MES_Dialog_Town_EnterSpot");
                 }
               }else{
                 message = TextMng.GetTextObj("MES_Dialog_Town_EnterSpot");
               }
               break;
           }

           title_work = message.GetDispText(0);

           dispSizeWork =
             items_[0].CalcItemNameDispSize(
                 title_work,
                 new Vector2( 0.0f, ITEM_DISP_SIZE_Y ),
                 false
             );
           lineNum      = items_[0].CalcItemNameLineNum( title_work );

           bool    isOperateInvalid = false;
           if( dlgParam is DialogTownEnterSpotParam ){
             DialogTownEnterSpotParam  work = (DialogTownEnterSpotParam)dlgParam;
             if( work.isLimited ){
               // A limited spot still shows its button, with the restricted text, but
               // SetupItemDisp makes the button non-operable.
               isOperateInvalid = true;
             }
           }

           dialogInfo_.prims[0].itemName         = title_work;
           dialogInfo_.prims[0].lineTop          = lineTop;
           dialogInfo_.prims[0].lineNum          = ITEM_DISP_LINE_SIZE;
           dialogInfo_.prims[0].dispTop          = dispTop;
           dialogInfo_.prims[0].dispSize         = dispSizeWork;
           dialogInfo_.prims[0].textLineNum      = lineNum;
           dialogInfo_.prims[0].isOperateInvalid = isOperateInvalid;

           lineTop += ITEM_DISP_LINE_SIZE;
           if( dispSizeWork.x > dispSize.x )
           {
             dispSize.x = dispSizeWork.x;
           }
           dispTop.y += dispSizeWork.y;
         }
         break;

       // プレイヤー
       case DlgType.Town_Player:
         {
         string  title_work;

         if( dlgParam is DialogTownPlayerParam )
         {
           float	textHeight = 42.0f;
           // Measures a single space to get the height of one title line. Dividing it by 48 gives
           // the title's line units, which cap the width of the shortened player title.
           Vector2  work = titleItems_[0].CalcTitleNameDispSize(" ", new Vector2( 0.0f, textHeight ) );
           float titleLineNum = work.y / ITEM_DISP_SIZE_Y;

           DialogTownPlayerParam  dtp = (DialogTownPlayerParam)dlgParam;

           message = TextMng.GetTextObj("MES_Dialog_Town_PlayerTitle");
           // Overwrites preset slots 0 to 2 with the player name, the job text and the level
           // before parsing the title. Any earlier presets in these slots are lost.
           parser_.SetPresetText( 0, dtp.playerName );
           parser_.SetPresetText( 1, TextMng.GetTextObj("MES_Job_"+dtp.job.ToString()).GetDispText(0) );
           parser_.SetPresetText( 2, dtp.level.ToString() );
           title_work = parser_.ParseText(message.GetDispText(0));
           title_work = titleItems_[0].GetTitleNameSizeReducedString( title_work, new Vector2( 0.0f, textHeight ), suitableDispSize.x / suitableDispRatio / titleLineNum );
         }else{
           title_work = string.Empty;
         }

         dispSizeWork = titleItems_[0].CalcTitleNameDispSize( title_work, new Vector2( 0.0f, 42.0f ) );
         lineNum      = titleItems_[0].CalcTitleNameLineNum(  title_work );

         if( titleSizeMaxX > 0 )
         {
           dispSizeWork.x = titleSizeMaxX;
         }
         if( titleSizeMaxY > 0 )
         {
           dispSizeWork.y = titleSizeMaxY;
         }

         if( 0 < fixLines )
         {
           lineNum = fixLines;
         }

         dialogInfo_.titlePrims[0].titleName            = title_work;
         dialogInfo_.titlePrims[0].lineTop              = lineTop;
         dialogInfo_.titlePrims[0].lineNum              = TITLE_ITEM_DISP_LINE_SIZE;
         dialogInfo_.titlePrims[0].dispTop              = dispTop;
         dialogInfo_.titlePrims[0].dispSize             = dispSizeWork;
         dialogInfo_.titlePrims[0].textLineNum          = lineNum;

         lineTop += TITLE_ITEM_DISP_LINE_SIZE;
         if( dispSizeWork.x > dispSize.x )
         {
           dispSize.x = dispSizeWork.x;
         }
         dispTop.y += dispSizeWork.y;

         int     itemNum;
         // dlgParam is cast directly here, so this type requires a DialogTownPlayerParam, and the
         // cast throws otherwise. A dialog for the player themselves, or for a limited player,
         // shows only the status button.
         if(  (((DialogTownPlayerParam)dlgParam).isMyself) || (((DialogTownPlayerParam)dlgParam).isLimited)  ) {
           itemNum = 1;
         }else{
           itemNum = 2;
         }

         for( int i=0; i<itemNum; i++ )
         {
           dispTop.y += 8.0f;

           bool    isOperateInvalid = false;

           if( i == 0 )
           {
             message = TextMng.GetTextObj("MES_Dialog_Town_ViewPlayerStatus");
             items_[i].SetButtonType( GameConst.CommonButtonType.Affirmative );
           }else{
             // The second button's text is chosen by priority: in party, then full member, then
             // cost over, then add. It is disabled whenever full member or cost over is set, even
             // for a player already in the party.
             if( ((DialogTownPlayerParam)dlgParam).isInParty )
             {
               message = TextMng.GetTextObj("MES_Dialog_Town_DeletePlayerFromParty");
               items_[i].SetButtonType( GameConst.CommonButtonType.Negative );
             }else if( ( ((DialogTownPlayerParam)dlgParam).isFullMember ) ){
               message = TextMng.GetTextObj("MES_Dialog_Town_FullMember");
               items_[i].SetButtonType( GameConst.CommonButtonType.Important );
             }else if( ( ((DialogTownPlayerParam)dlgParam).isCostOver ) ){
               message = TextMng.GetTextObj("MES_Dialog_Town_CostOver");
               items_[i].SetButtonType( GameConst.CommonButtonType.Important );
             }else{
               message = TextMng.GetTextObj("MES_Dialog_Town_AddPlayerToParty");
               items_[i].SetButtonType( GameConst.CommonButtonType.Important );
             }
             if( ( ((DialogTownPlayerParam)dlgParam).isFullMember ) || ( ((DialogTownPlayerParam)dlgParam).isCostOver ) )
             {
               isOperateInvalid = true;
             }
           }

           string  itemString = message.GetDispText(0);

           dispSizeWork =
             items_[i].CalcItemNameDispSize(
                 itemString,
                 new Vector2( 0.0f, ITEM_DISP_SIZE_Y ),
                 false
             );
           lineNum      = items_[i].CalcItemNameLineNum( itemString );

           dialogInfo_.prims[i].itemName         = itemString;
           dialogInfo_.prims[i].lineTop          = lineTop;
           dialogInfo_.prims[i].lineNum          = ITEM_DISP_LINE_SIZE;
           dialogInfo_.prims[i].dispTop          = dispTop;
           dialogInfo_.prims[i].dispSize         = dispSizeWork;
           dialogInfo_.prims[i].textLineNum      = lineNum;
           dialogInfo_.prims[i].isOperateInvalid = isOperateInvalid;

           lineTop += ITEM_DISP_LINE_SIZE;
           if( dispSizeWork.x > dispSize.x )
           {
             dispSize.x = dispSizeWork.x;
           }
           dispTop.y += dispSizeWork.y + 8.0f;
         }
         }
       break;

       // 街ダンジョンに帰還するかどうか
       case DlgType.Town_ReturnDungeon:
         {
           string  itemString;

           if( dlgParam is DialogTownReturnDungeonParam )
           {
             DialogTownReturnDungeonParam  work = (DialogTownReturnDungeonParam)dlgParam;
             if( work.isTravel )
             {
               if( work.isFinish )
               {
                 // The town name comes from the townID message with "_S" appended, and is stored
                 // in preset slot 0 so the chosen return text can include it.
                 message = TextMng.GetTextObj("MES_"+work.townID+"_S");
                 parser_.SetPresetText( 0, message.GetDispText(0) );

                 if( work.isWin )
                 {
                   message = TextMng.GetTextObj("MES_Dialog_Town_ReturnDstTown");
                 }else{
                   message = TextMng.GetTextObj("MES_Dialog_Town_ReturnSrcTown");
                 }

                 itemString = parser_.ParseText( message.GetDispText(0) );
               }else{
                 message = TextMng.GetTextObj("MES_Dialog_Town_ReturnTravelDungeon");
                 itemString = message.GetDispText(0);
               }
             }else{
               if( work.isFinish )
               {
                 message = TextMng.GetTextObj("MES_Dialog_Town_ReturnTown");
               }else{
                 message = TextMng.GetTextObj("MES_Dialog_Town_ReturnDungeon");
               }
               itemString = message.GetDispText(0);
             }
           }else{
             message = TextMng.GetTextObj("MES_Dialog_Town_ReturnDungeon");
             itemString = message.GetDispText(0);
           }

           dispSizeWork =
             items_[0].CalcItemNameDispSize(
                 itemString,
                 new Vector2( 0.0f, ITEM_DISP_SIZE_Y ),
                 false
             );
           lineNum      = items_[0].CalcItemNameLineNum( itemString );

           dialogInfo_.prims[0].itemName         = itemString;
           dialogInfo_.prims[0].lineTop          = lineTop;
           dialogInfo_.prims[0].lineNum          = ITEM_DISP_LINE_SIZE;
           dialogInfo_.prims[0].dispTop          = dispTop;
           dialogInfo_.prims[0].dispSize         = dispSizeWork;
           dialogInfo_.prims[0].textLineNum      = lineNum;

           lineTop += ITEM_DISP_LINE_SIZE;
           if( dispSizeWork.x > dispSize.x )
           {
             dispSize.x = dispSizeWork.x;
           }
           dispTop.y += dispSizeWork.y;
         }
         break;

       // 選択肢
       case DlgType.Selector:
         {
           string   title_work;
           int      itemNum;

           // 質問タイトル
           message = TextMng.GetTextObj(dlgMessageID_);
           title_work = parser_.ParseText( message.GetDispText(0) );

           dispSizeWork = titleItems_[0].CalcTitleNameDispSize( title_work, new Vector2( 0.0f, 42.0f ) );
           lineNum      = titleItems_[0].CalcTitleNameLineNum(  title_work );

           if( titleSizeMaxX > 0 )
           {
             dispSizeWork.x = titleSizeMaxX;
           }
           if( titleSizeMaxY > 0 )
           {
             dispSizeWork.y = titleSizeMaxY;
           }

           if( 0 < fixLines )
           {
             lineNum = fixLines;
           }

           dialogInfo_.titlePrims[0].titleName            = title_work;
           dialogInfo_.titlePrims[0].lineTop              = lineTop;
           dialogInfo_.titlePrims[0].lineNum              = TITLE_ITEM_DISP_LINE_SIZE;
           dialogInfo_.titlePrims[0].dispTop              = dispTop;
           dialogInfo_.titlePrims[0].dispSize             = dispSizeWork;
           dialogInfo_.titlePrims[0].textLineNum          = lineNum;

           lineTop    += TITLE_ITEM_DISP_LINE_SIZE;
           if( dispSizeWork.x > dispSize.x )
           {
             dispSize.x = dispSizeWork.x;
           }
           dispTop.y  += dispSizeWork.y;

           // choices is a message ID, and each page of that message becomes one choice. More than
           // six pages would index past items_.
           message  = TextMng.GetTextObj( choices );
           itemNum  = message.GetPageNum();

           for( int i=0; i<itemNum; i++ )
           {
             dispTop.y += 8.0f;

             items_[i].SetButtonType( GameConst.CommonButtonType.Affirmative );

             title_work = message.GetDispText(i);

             dispSizeWork  = items_[i].CalcItemNameDispSize( title_work, new Vector2(0.0f,ITEM_DISP_SIZE_Y), false );
             lineNum       = items_[i].CalcItemNameLineNum( title_work );

             dialogInfo_.prims[i].itemName         = title_work;
             dialogInfo_.prims[i].lineTop          = lineTop;
             dialogInfo_.prims[i].lineNum          = ITEM_DISP_LINE_SIZE;
             dialogInfo_.prims[i].dispTop          = dispTop;
             dialogInfo_.prims[i].dispSize         = dispSizeWork;
             dialogInfo_.prims[i].textLineNum      = lineNum;

             lineTop          += ITEM_DISP_LINE_SIZE;
             if( dispSizeWork.x > dispSize.x )
             {
               dispSize.x = dispSizeWork.x;
             }

             dispTop.y += dispSizeWork.y + 8.0f;
           }

           // Every choice is stretched to the dialog's width, which includes the title width, so
           // all rows line up.
           for( int i=0; i<itemNum; i++ )
           {
             dialogInfo_.prims[i].dispSize.x     = dispSize.x;
           }
         }
         break;

       // 技説明
       case DlgType.SkillManual:
       case DlgType.SkillManualPopup:
         {
           // dlgParam must be the skill ID string, and dlgSubParam must be a boxed int, because
           // unboxing any other type throws.
           string   skillID = (string)dlgParam;
           int      restTurnNum = (int)dlgSubParam;
           string   title_work;

           // 技アイテム
           dispTop.y += 8.0f;
           dispSizeWork = BattleSkillWindow.GetItemSuitableDispSize();
           // The skill item's height in line units. For example, a height of 96 takes 2 lines.
           float    skillItemSizeY = dispSizeWork.y / ITEM_DISP_SIZE_Y;
           bool    isOperateInvalid = (restTurnNum > 0);
           Vector2  dispTopWork = new Vector2( 0.0f, dispTop.y );

           // The popup shows the skill in simple mode and can never be pressed. The non-popup form
           // is pressable only when no turns remain.
           if(dlgType == DlgType.SkillManualPopup) {
             dialogInfo_.skillPrims[0].Set( skillID, restTurnNum, lineTop, skillItemSizeY, dispTopWork, dispSizeWork,
                 1, true, true);
           }else{
             dialogInfo_.skillPrims[0].Set( skillID, restTurnNum, lineTop, skillItemSizeY, dispTopWork, dispSizeWork,
                 1, isOperateInvalid, false);
           }

           lineTop    += skillItemSizeY;
           if( dispSizeWork.x > dispSize.x )
           {
             dispSize.x = dispSizeWork.x;
           }
           dispTop.y  += dispSizeWork.y;

           // タイトル
           Vector2  titleMaxDispSize = new Vector2( 0.0f, 42.0f );
           dispSizeWork = titleItems_[0].CalcTitleNameDispSize(" ", titleMaxDispSize );
           float    titleLineNum = dispSizeWork.y / ITEM_DISP_SIZE_Y;

           message = TextMng.GetTextObj("MES_Manual_"+skillID);
           title_work = parser_.ParseText( message.GetDispText(0) );
           // The manual text is shortened to fit the screen width divided by the resolution ratio
           // and by the single-line unit measured just above.
           title_work = titleItems_[0].GetTitleNameSizeReducedString( title_work, titleMaxDispSize, suitableDispSize.x / suitableDispRatio / titleLineNum );
           dispSizeWork = titleItems_[0].CalcTitleNameDispSize( title_work, new Vector2( 0.0f, 42.0f ) );
           lineNum      = titleItems_[0].CalcTitleNameLineNum(  title_work );

           if( titleSizeMaxX > 0 )
           {
             dispSizeWork.x = titleSizeMaxX;
           }
           if( titleSizeMaxY > 0 )
           {
             dispSizeWork.y = titleSizeMaxY;
           }

           if( 0 < fixLines )
           {
             lineNum = fixLines;
           }

           dialogInfo_.titlePrims[0].titleName            = title_work;
           dialogInfo_.titlePrims[0].lineTop              = lineTop;
           dialogInfo_.titlePrims[0].lineNum              = TITLE_ITEM_DISP_LINE_SIZE;
           dialogInfo_.titlePrims[0].dispTop              = dispTop;
           dialogInfo_.titlePrims[0].dispSize             = dispSizeWork;
           dialogInfo_.titlePrims[0].textLineNum          = lineNum;

           lineTop    += TITLE_ITEM_DISP_LINE_SIZE;
           if( dispSizeWork.x > dispSize.x )
           {
             dispSize.x = dispSizeWork.x;
           }
           dispTop.y  += dispSizeWork.y;

           // Left-aligns the skill item with the window content. For a 600 wide content and a 400
           // wide item, x = −300 + 200 = −100.
           dialogInfo_.skillPrims[0].dispTop.x        = -dispSize.x * 0.5f + dialogInfo_.skillPrims[0].dispSize.x * 0.5f;

         }
         break;

       // ステータス説明
       case DlgType.StatusManualPopup:
         {
           // dlgParam must be the status icon name string. It selects the icon animation, the
           // label and the manual text.
           string   statusIconName = (string)dlgParam;
           Vector2  statusDispSize = new Vector2( STATUS_ICON_DISP_SIZE_X, STATUS_ICON_DISP_SIZE_Y );
           string   title_work;

           dialogInfo_.iconPrims[(int)IconIndex.Status].Set( statusIconName, lineTop, ITEM_DISP_LINE_SIZE, dispTop, statusDispSize );

           message = TextMng.GetTextObj("MES_"+statusIconName);
           // The label is wrapped in a colour tag.
           title_work = "<color=black>"+message.GetDispText(0)+"</color>";

           Vector2  itemMaxDispSize = new Vector2( 0.0f, STATUS_ICON_DISP_SIZE_Y );
           dispSizeWork = items_[0].CalcItemNameDispSize( title_work, itemMaxDispSize, true );
           lineNum      = items_[0].CalcItemNameLineNum( title_work );

           // The label has a fixed line count, cannot be pressed, and hides its button, so only
           // the text is shown.
           dialogInfo_.prims[0].Set( title_work, lineTop, ITEM_DISP_LINE_SIZE, dispTop, dispSizeWork, lineNum, true, false );
           if( (dialogInfo_.iconPrims[(int)IconIndex.Status].dispSize.x + dialogInfo_.prims[0].dispSize.x) > dispSize.x ) {
             dispSize.x  = dialogInfo_.iconPrims[(int)IconIndex.Status].dispSize.x + dialogInfo_.prims[0].dispSize.x;
           }
           // The icon and label row counts as one line.
           lineTop ++;
           dispTop.y += dispSizeWork.y;

           // マニュアルタイトル
           Vector2  titleMaxDispSize = new Vector2( 0.0f, 42.0f );
           dispSizeWork = titleItems_[0].CalcTitleNameDispSize(" ", titleMaxDispSize );
           float    titleLineNum = dispSizeWork.y / ITEM_DISP_SIZE_Y;

           message = TextMng.GetTextObj("MES_Manual_"+statusIconName);
           title_work = parser_.ParseText( message.GetDispText(0) );
           title_work = titleItems_[0].GetTitleNameSizeReducedString( title_work, titleMaxDispSize, suitableDispSize.x / suitableDispRatio / titleLineNum );
           dispSizeWork = titleItems_[0].CalcTitleNameDispSize( title_work, titleMaxDispSize );
           lineNum      = titleItems_[0].CalcTitleNameLineNum(  title_work );

           dialogInfo_.titlePrims[0].titleName            = title_work;
           dialogInfo_.titlePrims[0].lineTop              = lineTop;
           dialogInfo_.titlePrims[0].lineNum              = TITLE_ITEM_DISP_LINE_SIZE;
           dialogInfo_.titlePrims[0].dispTop              = dispTop;
           dialogInfo_.titlePrims[0].dispSize             = dispSizeWork;
           dialogInfo_.titlePrims[0].textLineNum          = lineNum;

           lineTop += TITLE_ITEM_DISP_LINE_SIZE;
           if( dispSizeWork.x > dispSize.x ) {
             dispSize.x = dispSizeWork.x;
           }
           dispTop.y  += dispSizeWork.y;

           // Puts the icon at the left edge and the label right after it. For a 500 wide content,
           // a 56 icon and a 300 label, the icon x is −222 and the label x is −250 + 56 + 150 =
           // −44.
           dialogInfo_.iconPrims[(int)IconIndex.Status].dispTop.x = -dispSize.x * 0.5f + dialogInfo_.iconPrims[(int)IconIndex.Status].dispSize.x * 0.5f;
           dialogInfo_.prims[0].dispTop.x        = -dispSize.x * 0.5f + dialogInfo_.iconPrims[(int)IconIndex.Status].dispSize.x + dialogInfo_.prims[0].dispSize.x * 0.5f;
         }
         break;
     }

     // カーソルを使用しないのであれば破棄
     if( !useCursor )
     {
       // Every case except a Message dialog with a cursor releases the cursor sprite, so a later
       // Message dialog creates it again.
       TermCursor();
     }

     // Padding of 32 in width and 24 in height is added around the content. GetSuitableDispSize
     // scales the result into the window size.
     dialogInfo_.wholeLineNum   = lineTop;
     dialogInfo_.wholeSize.x    = dispSize.x + 32.0f;
     dialogInfo_.wholeSize.y    = dispTop.y + 24.0f;
   }

  /*========================================================================*/
  /// 表示中のダイアログの文章を更新する
  ///  @param fixCharacters   固定文字数
  ///  @param fixLines        固定行数
  public void UpdateText(
      int   fixCharacters = 0,
      int   fixLines = 0
  )
  {
     // Rebuilds the layout of the current dialog, for example after preset texts change. Only the
     // Message type is laid out again. For other types the title, item and icon prims stay cleared
     // and are hidden, while skill prims are left untouched.
     if( dialogInfo_.titlePrims == null ){ return ; }
     if( dialogInfo_.prims      == null ){ return ; }
     if( dialogInfo_.skillPrims == null ){ return ; }
     if( dialogInfo_.iconPrims  == null ){ return ; }

     // The result and the notified flag are left as they are. The Message case restarts at page 0.
     isDlgDoing_   = true;

     tailOfsPos_ = Vector3.zero;

     // タイトルプリミティブリストを初期化
     for( int i=0; i<TITLE_ITEM_NUM; i++ )
     {
       dialogInfo_.titlePrims[i].Clear();
     }
     // プリミティブリストを初期化
     for( int i=0; i<ITEM_NUM; i++ )
     {
       dialogInfo_.prims[i].Clear();
       items_[i].SetButtonType( GameConst.CommonButtonType.Affirmative );
     }

     // アイコンプリミティブリストを初期化
     for( int i=0; i<(int)IconIndex.Num; i++ )
     {
       dialogInfo_.iconPrims[i].Clear();
     }

     TextObj     message = null;
     float       lineTop = 0.0f;               // プリミティブの描画場所（行）
     float       dispSizeX = 0.0f;             // プリミティブの横サイズ（ＵＩ座標）
     Vector2     dispTop = Vector2.zero;       // プリミティブの描画場所（ＵＩ座標）

     float       titleSizeMaxX = 27.3f * fixCharacters;
     float       titleSizeMaxY = 42.0f * fixLines;

     switch( dlgType_ )
     {
       // メッセージ（決定で終了）
       case DlgType.Message:
         {
           message = TextMng.GetTextObj(dlgMessageID_);

           pageNo_  = 0;
           pageNum_ = message.GetPageNum();

           Vector2  maxDispSize = Vector2.zero;
           int      lineMax     = 0;

           Vector2  dispSize_work;
           int      lineNum_work;
           string   title_work;

           for( int i=0; i<pageNum_; i++ )
           {
             title_work = parser_.ParseText( message.GetDispText(i) );

             dispSize_work = titleItems_[0].CalcTitleNameDispSize( title_work, new Vector2( 0.0f, 42.0f ) );
             lineNum_work  = titleItems_[0].CalcTitleNameLineNum(title_work);

             if( dispSize_work.x > maxDispSize.x )
             {
               maxDispSize.x = dispSize_work.x;
             }
             if( dispSize_work.y > maxDispSize.y )
             {
               maxDispSize.y = dispSize_work.y;
             }
             if( lineNum_work    > lineMax     )
             {
               lineMax = lineNum_work;
             }
           }

           if( titleSizeMaxX > 0 )
           {
             maxDispSize.x = titleSizeMaxX;
           }
           if( titleSizeMaxY > 0 )
           {
             maxDispSize.y = titleSizeMaxY;
           }

           if( 0 < fixLines )
           {
             lineMax = fixLines;
           }

           title_work = parser_.ParseText( message.GetDispText(pageNo_) );
           dialogInfo_.titlePrims[0].titleName     = title_work;
           dialogInfo_.titlePrims[0].lineTop       = lineTop;
           dialogInfo_.titlePrims[0].lineNum       = TITLE_ITEM_DISP_LINE_SIZE;
           dialogInfo_.titlePrims[0].dispTop       = dispTop;
           dialogInfo_.titlePrims[0].dispSize      = maxDispSize;
           dialogInfo_.titlePrims[0].textLineNum   = lineMax;

           // Uses the cursor choice remembered from StartDialog, since this method has no cursor
           // argument.
           if( useCursor_ )
           {
             dialogInfo_.titlePrims[0].alignH        = Message.AlignH.Left;
           }
           lineTop += TITLE_ITEM_DISP_LINE_SIZE;
           if( maxDispSize.x > dispSizeX )
           {
             dispSizeX = maxDispSize.x;
           }
           dispTop.y += maxDispSize.y;

           if( useCursor_ )
           {
             maxDispSize.y = 31.50f;
             maxDispSize.x = maxDispSize.y / CURSOR_RES_SIZE_Y * CURSOR_RES_SIZE_X;
             dispSizeX += maxDispSize.x;

             dialogInfo_.cursorPrim.lineTop   = lineTop;
             dialogInfo_.cursorPrim.lineNum   = 1.0f;
             dialogInfo_.cursorPrim.dispSize  = maxDispSize;
           }
         }
         break;
     }

     // カーソルを使用しないのであれば破棄
     if( !useCursor_ )
     {
       TermCursor();
     }

     dialogInfo_.wholeLineNum   = lineTop;
     dialogInfo_.wholeSize.x    = dispSizeX + 32.0f;
     dialogInfo_.wholeSize.y    = dispTop.y + 24.0f;
  }

  /*========================================================================*/
  /// プリセットテキストを設定する
  ///  @param presetNo     プリセット番号
  ///  @param presetText   プリセットテキスト
  public void SetPresetText( int presetNo, string presetText )
  {
    // Presets are stored on the shared parser and stay in effect for all later parsing until
    // overwritten.
    parser_.SetPresetText( presetNo, presetText );
  }

  /*========================================================================*/
  /// ダイアログをキャンセルする
  public void CancelDialog()
  {
    // The Cancel result is announced through the Async callback on the next Update in which the
    // dialog is operable, and isDlgDoing_ false hides everything.
    dlgResult_  = DlgResult.Cancel;
    isResultNotified_ = false;
    isDlgDoing_ = false;
  }

  /*========================================================================*/
  /// ダイアログの状態を初期化する
  public void ResetDialog()
  {
    // Returns the window to its idle state. The layout arrays, the parser and the group tag are
    // not touched.
    isDisp_    = true;
    isOperate_ = true;

    trsBuf_.Clear();
    pos_   = Vector3.zero;
    rot_   = Vector3.zero;
    scale_ = Vector3.one;

    if( dispObj_ != null )
    {
      Transform  trans = dispObj_.GetTransform();
      // Writes the transform directly, since the buffer was just cleared to these same values and
      // Update would otherwise see no change.
      trans.localPosition    = pos_;
      trans.localEulerAngles = rot_;
      trans.localScale       = scale_;
    }

    dlgType_      = DlgType.None;
    dlgMessageID_ = null;
    // The params are set to boxed 0, not null, so GetDialogParam returns 0 after a reset.
    dlgParam_     = 0;
    dlgSubParam_  = 0;

    dlgResult_    = DlgResult.None;
    isResultNotified_ = false;
    isDlgDoing_   = false;
    pageNo_       = 0;
    pageNum_      = 0;

    tailPos_       = Vector3.zero;
    tailAlign_     = TailAlign.Center;
    isTailDisp_    = true;
    isFullWidth_   = false;
    isFront_       = false;
    isForefront_   = false;
    // New dialogs start with the translucent corners enabled.
    isTransparent_ = true;
    enterType_     = EnterType.None;
    enterCount_    = 0;
    fadeCount_     = 0;
    dispColor_     = Color.white;

    // Clears callback mode, so a reused window stays silent until a caller sets Async and Callback
    // again.
    Async    = false;
    Callback = null;
  }

  /*========================================================================*/
  /// ダイアログが終了したか
  ///  @retval    終了していればtrue
  public bool IsDialogEnd()
  {
    // Also true before any StartDialog, since isDlgDoing_ starts false after ResetDialog.
    return !isDlgDoing_;
  }

  /*========================================================================*/
  /// ダイアログ結果を取得する
  public DlgResult GetDialogResult()
  {
    return dlgResult_;
  }

  /*========================================================================*/
  /// ダイアログ結果の選択肢インデックスを取得する
  ///  @retval    選択肢インデックス（選択肢以外の結果は0）
  public int GetDialogResultChoiceIndex()
  {
    // Choice_4 gives 4. Decide, Cancel and None give 0, the same as Choice_0, so callers must
    // check GetDialogResult first.
    if( (dlgResult_ >= DlgResult.Choice_Top) && (dlgResult_ <= DlgResult.Choice_Btm) )
    {
      return (int)dlgResult_ - (int)DlgResult.Choice_Top;
    }
    return 0;
  }

  public DlgType GetDialogType()
  {
    return dlgType_;
  }

  public string GetDialogMessageID()
  {
    return dlgMessageID_;
  }

  public object GetDialogParam()
  {
    return dlgParam_;
  }

  public object GetDialogSubParam()
  {
    return dlgSubParam_;
  }

  public float GetDialogDispLineNum()
  {
    return dialogInfo_.wholeLineNum;
  }

  public float GetDialogMaxDispLineNum()
  {
    // Equals one title (0.875) plus six item lines (6 × 1.0).
    return 6.875f;
  }

  public void SetTailPos( Vector3 tailPos )
  {
    tailPos_ = tailPos;
  }

  public Vector3 GetTailPos()
  {
    return tailPos_;
  }

  public void SetTailAlign( TailAlign tailAlign )
  {
    tailAlign_ = tailAlign;
  }

  public TailAlign GetTailAlign()
  {
    return tailAlign_;
  }

  public void SetTailDisp( bool isTailDisp )
  {
    isTailDisp_ = isTailDisp;
  }

  public bool IsTailDisp()
  {
    return isTailDisp_;
  }

  public void SetFullWidth( bool isFullWidth )
  {
    isFullWidth_ = isFullWidth;
  }

  public bool IsFullWidth()
  {
    return isFullWidth_;
  }

  public void SetFront( bool isFront )
  {
    isFront_ = isFront;
  }

  public bool IsFront()
  {
    return isFront_;
  }

  public void SetForefront( bool isForefront )
  {
    isForefront_ = isForefront;
  }

  public bool IsForefront()
  {
    return isForefront_;
  }

  public void SetTransparent( bool isTransparent )
  {
    isTransparent_ = isTransparent;
  }

  public bool IsTransparent()
  {
    return isTransparent_;
  }

  public void SetEnterType( EnterType enterType )
  {
    enterType_ = enterType;
  }

  public EnterType GetEnterType()
  {
    return enterType_;
  }

  /// <summary>
  /// Turns the current frame's button presses into a result for the active dialog type. Each type
  /// reads only its own buttons.
  /// </summary>
  void ProcOperate()
  {
    int      btnNum;

   switch( dlgType_ )
   {
     // The waiting dialog accepts no input.
     case DlgType.Net_WaitResponse:
      break;

     /********************/
     /* メッセージ決定   */
     /********************/
     case DlgType.Message:
       if( IsWindowButtonDecide() )
       {
         // The press is consumed first, so holding or repeating it does not skip pages.
         ResetWindowButton();

         // Pages advance only when a cursor exists. Without one, the press is consumed and the
         // dialog does not end on its own.
         if(
             (cursor_ != null)
         )
         {
             SoundManager.Play("SP01", null, 0);

           // After the last page pageNo_ equals pageNum_ and the dialog ends with Decide. For
           // example, with 3 pages the third press ends it.
           IncMessagePage();

           if( IsMessageEnd() )
           {
             dlgResult_  = DlgResult.Decide;
             isDlgDoing_ = false;
           }
         }
       }
       break;

     /*************************/
     /* ＹＥＳ/ＮＯの選択決定 */
     /* そのほか選択系の決定  */
     /*************************/
     case DlgType.YesNo:
     case DlgType.ManyChoices:
     case DlgType.OK:
     case DlgType.Town_EnterSpot:
     case DlgType.Town_Player:
     case DlgType.Town_ReturnDungeon:
       btnNum = GetDialogItemButtonNum();
       // All item buttons are reset as soon as one is found, so later slots read false and the
       // lowest decided slot wins.
       for( int ofs=0; ofs<btnNum; ofs++ )
       {
         if( IsDialogItemButtonDecide(ofs) )
         {
           ResetDialogItemAllButton();

           if( dlgType_ == DlgType.YesNo )
           {
             dlgResult_ = (ofs == 0)?(DlgResult.Decide):(DlgResult.Cancel);
           }else if( dlgType_ == DlgType.ManyChoices ){
             // Slot 2 parses the name "Choice_2". Slot numbers above 5 would have no matching
             // name.
             dlgResult_ = (DlgResult)( System.Enum.Parse( typeof(DlgResult), System.String.Format("Choice_{0}",ofs) ) );
           }else if( dlgType_ == DlgType.Town_Player ){
             // Slot 0 is the status button. Slot 1, the party button, reports AddToParty whatever
             // its label says.
             dlgResult_ = (ofs == 0)?(DlgResult.Decide_ViewStatus):(DlgResult.Decide_AddToParty);
           }else{
             dlgResult_ = DlgResult.Decide;
           }

             // Negative buttons play the cancel sound, and all others play the decide sound.
             if( GetDialogItemButtonType(ofs) == GameConst.CommonButtonType.Negative )
             {
                 SoundManager.Play("CANCEL01", null, 0);
             }
             else
             {
                 SoundManager.Play("KET02", null, 0);
             }

           isDlgDoing_ = false;
         }
       }
       break;

     /******************/
     /* 選択肢の決定   */
     /******************/
     case DlgType.Selector:
       btnNum = GetDialogItemButtonNum();
       for( int ofs=0; ofs<btnNum; ofs++ )
       {
         if( IsDialogItemButtonDecide(ofs) )
         {
           ResetDialogItemAllButton();

           // The same name-based mapping as ManyChoices. The break stops the search at the first
           // decided slot.
           dlgResult_ = (DlgResult)( System.Enum.Parse( typeof(DlgResult), System.String.Format("Choice_{0}",ofs) ) );

             SoundManager.Play("KET02", null, 0);

           isDlgDoing_ = false;
           break;
         }
       }
       break;

     /********************/
     /* 技説明の決定    */
     /* 技説明のキャンセル*/
     /********************/
     case DlgType.SkillManual:
       // Pressing the skill item decides, and pressing the window or tail cancels. This runs
       // before SetupWindowDisp resets stale window presses later in Update.
       if( IsSkillItemButtonDecide(0) ){
           ResetSkillItemAllButton();

           SoundManager.Play("KET02", null, 0);

           dlgResult_ = DlgResult.Decide;

           isDlgDoing_ = false;

       }else{
         if( IsWindowButtonDecide() )
         {
            ResetWindowButton();

            SoundManager.Play("CANCEL01", null, 0);

            dlgResult_ = DlgResult.Cancel;

            isDlgDoing_ = false;
         }
       }
       break;
   }

      // 結果があれば通知
      if( (DlgResult.None != dlgResult_) && !isResultNotified_ )
      {
       isResultNotified_ = true;
       if( Async )
       {
         if( Callback != null )
         {
           Callback(dlgResult_,this);
         }
       }
      }
  }

  void IncMessagePage()
  {
   // Once the end is reached, further calls do nothing.
   if( pageNo_ >= pageNum_ ){ return ; }

   pageNo_++;

   // The title text is swapped only while pages remain. The layout size was fixed to the largest
   // page by StartDialog.
   if( (pageNo_ >= 0) && (pageNo_ < pageNum_ ) )
   {
     TextObj   message = TextMng.GetTextObj(dlgMessageID_);
     string    title_work = parser_.ParseText( message.GetDispText(pageNo_) );

     dialogInfo_.titlePrims[0].titleName = title_work;
   }
  }

  bool IsMessageEnd()
  {
     return pageNo_ >= pageNum_;
  }

  void ProcEnter()
  {
   // The counter stops at 12 and stays there while hidden, so hiding does not replay the slide.
   if( isDisp_ ){
      enterCount_ ++;
      if( enterCount_ > WIN_ENTER_TIME ){
        enterCount_ = WIN_ENTER_TIME;
      }
   }
   else{
   }

   if( enterCount_ >= WIN_ENTER_TIME ){
       dispOfs_ = Vector3.zero;
   }else{
       // An ease-out curve. With a divisor of 12, a count of 6 gives sin(π/4) ≈ 0.707, so the
       // window is 64 × 0.293 ≈ 18.7 short of its final position.
       float   sz = Mathf.Sin( Mathf.PI * 0.5f * ((float)(enterCount_) / (float)ITEM_MARGIN_Y) );
       // With EnterType.None no case matches and dispOfs_ keeps its previous value.
       switch( enterType_ )
       {
           case EnterType.Upward:
               // Upward starts below the final spot and rises. The other directions start on the
               // side opposite their name.
               dispOfs_ = new Vector3( 0, -WIN_ENTER_DISP_OFS, 0 ) * ( 1.0f - sz );
               break;
           case EnterType.Downward:
               dispOfs_ = new Vector3( 0, WIN_ENTER_DISP_OFS, 0 ) * ( 1.0f - sz );
               break;
           case EnterType.Rightward:
               dispOfs_ = new Vector3( -WIN_ENTER_DISP_OFS, 0, 0 ) * ( 1.0f - sz );
               break;
           case EnterType.Leftward:
               dispOfs_ = new Vector3( WIN_ENTER_DISP_OFS, 0, 0 ) * ( 1.0f - sz );
               break;
       }
   }
  }

  void ProcFade()
  {
   if( isDisp_ ){
      fadeCount_ ++;
      if( fadeCount_ > WIN_FADE_TIME ){
        fadeCount_ = WIN_FADE_TIME;
      }
   }
   else{
   }

   // The alpha grows by a quarter per displayed frame: 0.25, 0.5, 0.75, then 1.
   dispColor_ = new Color( 1.0f, 1.0f, 1.0f, 1.0f * fadeCount_ / WIN_FADE_TIME );

   winColors_[0] = dispColor_;
   winColors_[1] = dispColor_;

   if( isTransparent_ )
   {
     // テール未使用時はテールの透過度合いを通常のテールの描画側の透過具合と同一にする
     if( !isTailDisp_ )
     {
       // When the tail is hidden, corners 0 and 2 also get the reduced alpha, so the whole window
       // matches. For example, a full alpha becomes 0.625.
       winColors_[0].a *= 0.625f;
     }
     winColors_[1].a *= 0.625f;
   }

   // Corners 2 and 3 copy corners 0 and 1, so the window has only two distinct alphas.
   winColors_[2] = winColors_[0];
   winColors_[3] = winColors_[1];
  }

  void SetupDisp()
  {
   SetupWindowDisp();
   SetupItemDisp();
  }

  /// <summary>
  /// Both button controls are used without a null check, so Init must have found both. Input is
  /// enabled only while the dialog is operable and running.
  /// </summary>
  void SetupWindowDisp()
  {
    UIWindowButtonCtrl btnWin = null;
    UIWindowButtonCtrl btnTail = null;
    if ( btnInfoes_ != null )
    {
      btnWin = btnInfoes_[(int)BTN_ID.WIN].btnCtrl;
      btnTail = btnInfoes_[(int)BTN_ID.TAIL].btnCtrl;
    }
    btnWin.SetEnable( true );
    btnWin.SetDisp( isDisp_ && isDlgDoing_ );
    btnWin.SetInput( isOperate_ && isDlgDoing_ );

    btnTail.SetEnable( true );
    btnTail.SetDisp( isDisp_ && isDlgDoing_ && isTailDisp_ );
    btnTail.SetInput( isOperate_ && isDlgDoing_ && isTailDisp_ );

   if( isDlgDoing_ )
   {
     // The window follows the tail, so moving tailPos_ moves the whole dialog.
     Vector3 dispPos  = GetSuitableDispPos(true);
     Vector2 dispSize = GetSuitableDispSize();

     btnWin.SetPos( dispPos );
     btnWin.SetSize( dispSize );
     btnWin.SetColor( winColors_ );

     // The tail is shifted by the offset FixPos computed, so it keeps pointing at its anchor after
     // the window has been moved on screen.
     btnTail.SetPos( GetTailSuitableDispPos()+tailOfsPos_ );
     btnTail.SetSize( GetTailSuitableDispSize() );
     // The tail takes the colour of the window corners it touches. A tail raised by FixPos uses
     // the other corner colour.
     if( tailOfsPos_.y <= 0.0f ){
       btnTail.SetColor( winColors_[0] );
     }else{
       btnTail.SetColor( winColors_[1] );
     }

     // メッセージ以外 決定もしくは決定キャンセルの場合はボタンの結果をリセットしておく
     if(  dlgType_ != DlgType.Message  )
     {
       // Only Message reads window presses across frames. For other types, a leftover press is
       // cleared here so it cannot act later. SkillManual has already read it in ProcOperate
       // earlier in the same Update.
       if( btnWin.IsDecide() )
       {
         btnWin.Reset();
       }
       if( btnTail.IsDecide() )
       {
         btnTail.Reset();
       }
     }
   }
  }

  /// <summary>
  /// Converts each prim's stored layout into screen positions. Sizes are scaled by the DPI ratio
  /// over the resolution ratio, and y is measured downward from the window's top edge plus
  /// ITEM_MARGIN_Y.
  /// </summary>
  void SetupItemDisp()
  {
    Vector3   dispPos = GetSuitableDispPos(true);
    Vector2   dispSize = GetSuitableDispSize();

    Vector3   pos;
    Vector2   size;

    float     suitableDispRatio = GameConst.GetResolutionRatio();
    float     suitableDpiRatio = GameConst.GetDpiRatio();

    // タイトルアイテムの配置
    if( titleItems_ != null )
    {
      for( int i=0; i<TITLE_ITEM_NUM; i++ )
      {
        bool  isLineDisp = (dialogInfo_.titlePrims[i].lineNum > 0.0f);

        if( isDlgDoing_ && isLineDisp )
        {
          // For example, a 400 × 42 title becomes 800 × 84 on screen when the DPI ratio is 2 and
          // the resolution ratio is 1.
          size.x = dialogInfo_.titlePrims[i].dispSize.x / suitableDispRatio * suitableDpiRatio;
          size.y = dialogInfo_.titlePrims[i].dispSize.y / suitableDispRatio * suitableDpiRatio;

          switch( dialogInfo_.titlePrims[i].alignH )
          {
            case Message.AlignH.Left:
              // Left and Right alignment pin the title to the window edge plus or minus the scaled
              // margin, and ignore dispTop.x.
              pos.x  = dispPos.x - (dispSize.x * 0.5f) + ITEM_MARGIN_X / suitableDispRatio * suitableDpiRatio;
              break;
            case Message.AlignH.Right:
              pos.x  = dispPos.x + (dispSize.x * 0.5f) - ITEM_MARGIN_X / suitableDispRatio * suitableDpiRatio;
              break;
            default:
              pos.x = dispPos.x + dialogInfo_.titlePrims[i].dispTop.x / suitableDispRatio * suitableDpiRatio;
              break;
          }
          // This places the part's top edge at the window top minus the margin and dispTop.y. For
          // a window centred at y 0 and 200 high, with dispTop.y 50, a 48 high part and both
          // ratios 1: 100 − 62 − 24 = 14.
          pos.y  = dispPos.y + (dispSize.y * 0.5f) - (ITEM_MARGIN_Y + dialogInfo_.titlePrims[i].dispTop.y) / suitableDispRatio * suitableDpiRatio - (size.y*0.5f);	// タイトルは上端基準にする
          // Forefront takes priority over front. Otherwise the normal depth set is used.
          pos.z  = isForefront_?FOREFRONT_ITEM_POS_Z:(isFront_?FRONT_ITEM_POS_Z:NORMAL_ITEM_POS_Z);

          titleItems_[i].SetAlign(dialogInfo_.titlePrims[i].alignH, dialogInfo_.titlePrims[i].alignV);
          titleItems_[i].SetDispPos( pos );
          titleItems_[i].SetDispSize( size );
          titleItems_[i].SetDispColor( dispColor_ );
          titleItems_[i].SetTitleName( dialogInfo_.titlePrims[i].titleName );
          titleItems_[i].SetLineNum( dialogInfo_.titlePrims[i].textLineNum );
        }

        // Visibility and operability are refreshed every frame, even for hidden slots, so a slot
        // cleared by a new layout disappears right away.
        titleItems_[i].SetDisp(
            isDisp_ && isDlgDoing_ && isLineDisp
        );

        titleItems_[i].SetOperate(
            isOperate_ && isDlgDoing_ && isLineDisp
        );

        titleItems_[i].Update();
      }
    }

    // 項目アイテムの配置
    if( items_ != null )
    {
      for( int i=0; i<ITEM_NUM; i++ )
      {
        bool  isLineDisp = (dialogInfo_.prims[i].lineNum > 0.0f);

        if( isDlgDoing_ && isLineDisp )
        {
          size.x = dialogInfo_.prims[i].dispSize.x / suitableDispRatio * suitableDpiRatio;
          size.y = dialogInfo_.prims[i].dispSize.y / suitableDispRatio * suitableDpiRatio;

          pos.x  = dispPos.x + dialogInfo_.prims[i].dispTop.x    / suitableDispRatio * suitableDpiRatio;
          pos.y  = dispPos.y + (dispSize.y * 0.5f) - (ITEM_MARGIN_Y + dialogInfo_.prims[i].dispTop.y) / suitableDispRatio * suitableDpiRatio - (size.y*0.5f);
          pos.z  = isForefront_?FOREFRONT_ITEM_POS_Z:(isFront_?FRONT_ITEM_POS_Z:NORMAL_ITEM_POS_Z);

          items_[i].SetDispPos( pos );
          items_[i].SetDispSize( size );
          items_[i].SetDispColor( dispColor_ );
          items_[i].SetItemName( dialogInfo_.prims[i].itemName );
          items_[i].SetLineNum( dialogInfo_.prims[i].textLineNum );
        }

        items_[i].SetDisp(
            isDisp_ && isDlgDoing_ && isLineDisp
        );

        items_[i].SetDispButton(
            dialogInfo_.prims[i].isDispButton, false );

        // A disabled item cannot be pressed and has camouflage turned off. Enabled items follow
        // the dialog's operate and running state.
        if( dialogInfo_.prims[i].isOperateInvalid )
        {
          items_[i].SetOperate( false );
          items_[i].SetCamouflage( false );
        }else{
          items_[i].SetOperate(
              isOperate_ && isDlgDoing_ && isLineDisp
          );
          items_[i].SetCamouflage( true );
        }

        items_[i].Update();
      }
    }

    // 技項目アイテムの配置
    if( skillItems_ != null )
    {
      for( int i=0; i<SKILL_ITEM_NUM; i++ )
      {
        bool  isLineDisp = (dialogInfo_.skillPrims[i].lineNum > 0.0f);

        if( isDlgDoing_ && isLineDisp )
        {
          size.x = dialogInfo_.skillPrims[i].dispSize.x / suitableDispRatio * suitableDpiRatio;
          size.y = dialogInfo_.skillPrims[i].dispSize.y / suitableDispRatio * suitableDpiRatio;

          pos.x  = dispPos.x + dialogInfo_.skillPrims[i].dispTop.x    / suitableDispRatio * suitableDpiRatio;
          pos.y  = dispPos.y + (dispSize.y * 0.5f) - (ITEM_MARGIN_Y + dialogInfo_.skillPrims[i].dispTop.y) / suitableDispRatio * suitableDpiRatio - (size.y*0.5f);
          pos.z  = isForefront_?FOREFRONT_ITEM_POS_Z:(isFront_?FRONT_ITEM_POS_Z:NORMAL_ITEM_POS_Z);

          skillItems_[i].SetDispPos( pos );
          skillItems_[i].SetDispSize( size );
          skillItems_[i].SetDispColor( dispColor_ );
          skillItems_[i].SetSkillID( dialogInfo_.skillPrims[i].skillID );
          skillItems_[i].SetRestTurnNum( dialogInfo_.skillPrims[i].restTurnNum );
          skillItems_[i].SetMode( (dialogInfo_.skillPrims[i].isSimpleDisp)?(BattleSkillItem.Mode.Simple):(BattleSkillItem.Mode.Normal) );
        }

        skillItems_[i].SetDisp(
            isDisp_ && isDlgDoing_ && isLineDisp
        );

        if( dialogInfo_.skillPrims[i].isOperateInvalid )
        {
          skillItems_[i].SetOperate( false );
        }else{
          skillItems_[i].SetOperate(
              isOperate_ && isDlgDoing_ && isLineDisp
          );
        }

        skillItems_[i].Update();
      }
    }

    // アイコンアイテムの配置
    if( icons_ != null )
    {
      for( int i=0; i<(int)IconIndex.Num; i++ )
      {
        bool  isLineDisp = (dialogInfo_.iconPrims[i].lineNum > 0.0f);

        if( isDlgDoing_ && isLineDisp )
        {
          size.x = dialogInfo_.iconPrims[i].dispSize.x / suitableDispRatio * suitableDpiRatio;
          size.y = dialogInfo_.iconPrims[i].dispSize.y / suitableDispRatio * suitableDpiRatio;

          pos.x  = dispPos.x + dialogInfo_.iconPrims[i].dispTop.x / suitableDispRatio * suitableDpiRatio;
          pos.y  = dispPos.y + (dispSize.y * 0.5f) - (ITEM_MARGIN_Y + dialogInfo_.iconPrims[i].dispTop.y) / suitableDispRatio * suitableDpiRatio - (size.y*0.5f);
          pos.z  = isForefront_?FOREFRONT_ICON_POS_Z:(isFront_?FRONT_ICON_POS_Z:NORMAL_ICON_POS_Z);

          icons_[i].SetPos(  pos );
          icons_[i].SetVertexColor( dispColor_ );

          switch( (IconIndex)i )
          {
            case IconIndex.WaitResponse:
              icons_[i].SetScale( new Vector3( size.x / ICON_RES_SIZE_X, size.y / ICON_RES_SIZE_Y, 1.0f ) );
              break;
            case IconIndex.Status:
              icons_[i].SetScale( new Vector3( size.x / STATUS_ICON_RES_SIZE_X, size.y / STATUS_ICON_RES_SIZE_Y, 1.0f ) );
              // The animation name is the stored icon name without its first seven characters, so
              // a name shorter than seven characters throws here.
              icons_[i].SetAnimNo( dialogInfo_.iconPrims[i].itemName.Substring(7) );
              break;
          }
        }
        icons_[i].SetDisp(
            isDisp_ && isDlgDoing_ && isLineDisp
        );

        // The animation keeps advancing by one tick per frame even while the icon is hidden.
        icons_[i].TickAnim( 1.0f, false );
        icons_[i].Update();
      }
    }

    // カーソルの配置
    if( cursor_ != null )
    {
      if( isDlgDoing_ && (dialogInfo_.cursorPrim.lineNum > 0.0f) )
      {
        size.x = dialogInfo_.cursorPrim.dispSize.x / suitableDispRatio * suitableDpiRatio;
        size.y = dialogInfo_.cursorPrim.dispSize.y / suitableDispRatio * suitableDpiRatio;

        // Puts the cursor at the window's bottom-right corner, with 0.2 of its width sticking out
        // past the right edge and its bottom on the window's bottom edge.
        pos.x  = dispPos.x + dispSize.x*0.5f - size.x*0.8f;
        pos.y  = dispPos.y - (dispSize.y * 0.5f) + size.y*0.5f;
        pos.z  = isForefront_?FOREFRONT_ICON_POS_Z:(isFront_?FRONT_ICON_POS_Z:NORMAL_ICON_POS_Z);

        cursor_.SetPos( pos );
        cursor_.SetScale( new Vector3( size.x / CURSOR_RES_SIZE_X, size.y / CURSOR_RES_SIZE_Y, 1.0f ) );
        cursor_.SetVertexColor( dispColor_ );
        cursor_.SetDisp( isDisp_ );
      }else{
        cursor_.SetDisp( false );
      }

      // The cursor animation ticks every frame, whether or not the cursor is shown.
      cursor_.TickAnim( 1.0f, false );

      cursor_.Update();
    }
  }

  /// <summary>
  /// Build templates for the window and tail buttons, indexed by BTN_ID. Init clones each one and
  /// renames the clone per instance. The tail template names the window template in its last
  /// argument.
  /// </summary>
  private static UIWindowButtonBuildInfo[] g_infoList =
  {
      new UIWindowButtonBuildInfo( "WinDlWi", Vector3.zero, Vector2.zero,  GameConst.CommonDialogWinUvs,  false, "common/button_01",string.Empty ),
      new UIWindowButtonBuildInfo( "WinDlTa", Vector3.zero, Vector2.zero,  GameConst.CommonDialogTailUvs, false, "common/button_01","WinDlWi" ),
  };

  // 生成したダイアログウィンドウ数
  private static int totalIndex_ = 0;

  void Init( int layer )
  {
   // Every construction takes the next number. Numbers are never reused, so button names stay
   // unique.
   int   index = totalIndex_++;

   dispObj_ = new solritor.DispObject();

   // The name is the same for every instance. Uniqueness comes only from the button names.
   GameObject  obj = new GameObject( "DialogWindow_" );
   obj.layer = layer;
   dispObj_.SetGameObject( obj );

   // 座標情報の回帰用
   dispObj_.SetTransform( obj.transform );

   // ボタン情報用メモリ
   btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
   for( int i=0; i<(int)BTN_ID.NUM; i++ ){
     // Both button slots start visible and operable, with no control until the loop below
     // registers them.
     btnInfoes_[i] = new BtnInfo( true, true );
   }

   // ダイアロ情報用メモリ
   dialogInfo_.titlePrims = new DialogTitlePrim[TITLE_ITEM_NUM];
   solritor.Debug.Assert( dialogInfo_.titlePrims !=  null );
   dialogInfo_.prims      = new DialogItemPrim[ITEM_NUM];
   solritor.Debug.Assert( dialogInfo_.prims !=  null );
   dialogInfo_.skillPrims = new DialogSkillPrim[SKILL_ITEM_NUM];
   solritor.Debug.Assert( dialogInfo_.skillPrims !=  null );
   dialogInfo_.iconPrims  = new DialogIconPrim[(int)IconIndex.Num];
   solritor.Debug.Assert( dialogInfo_.iconPrims !=  null );

   // タイトルプリミティブリストを初期化
   for( int i=0; i<TITLE_ITEM_NUM; i++ )
   {
     // Skill prims are not cleared here. StartDialog clears them before any layout is used.
     dialogInfo_.titlePrims[i].Clear();
   }

   // プリミティブリストを初期化
   for( int i=0; i<ITEM_NUM; i++ )
   {
     dialogInfo_.prims[i].Clear();
   }

   // アイコンプリミティブリストを初期化
   for( int i=0; i<(int)IconIndex.Num; i++ )
   {
     dialogInfo_.iconPrims[i].Clear();
   }
   // The cursor prim starts hidden (lineNum 0) until a Message layout with a cursor fills it.
   dialogInfo_.cursorPrim.Clear();

   dialogInfo_.wholeLineNum = 0;
   dialogInfo_.wholeSize    = Vector2.zero;

   // タイトルアイテム
   titleItems_ = new DialogTitleItem[TITLE_ITEM_NUM];
   solritor.Debug.Assert( titleItems_ != null );
   for( int i=0; i<TITLE_ITEM_NUM; i++ ){
     if( i == 0 ){
       // The first item of each kind is built with null. Any later item would be built with the
       // first one as its argument, although there is only one title.
       titleItems_[i] = new DialogTitleItem(null);
     }else{
       titleItems_[i] = new DialogTitleItem(titleItems_[0]);
     }
     solritor.Debug.Assert( titleItems_[i] != null );
   }

   // 項目アイテム
   items_ = new DialogItem[ITEM_NUM];
   solritor.Debug.Assert( items_ != null );
   for( int i=0; i<ITEM_NUM; i++ ){
     if( i == 0 ){
       items_[i] = new DialogItem(null);
     }else{
       items_[i] = new DialogItem(items_[0]);
     }
     solritor.Debug.Assert( items_[i] != null );
   }

   // 技項目アイテム
   skillItems_ = new BattleSkillItem[SKILL_ITEM_NUM];
   solritor.Debug.Assert( skillItems_ != null );
   for( int i=0; i<SKILL_ITEM_NUM; i++ ){
     if( i == 0 ){
       skillItems_[i] = new BattleSkillItem(null);
     }else{
       skillItems_[i] = new BattleSkillItem(skillItems_[0]);
     }
     solritor.Debug.Assert( skillItems_[i] != null );
   }

   // アイコン項目アイテム
   icons_ = new solritor.Sprite[(int)IconIndex.Num];
   solritor.Debug.Assert( icons_ != null );
   for( int i=0; i<(int)IconIndex.Num; i++ ){
     // Each icon loads its sheet once here. SetupItemDisp only changes the scale, the position
     // and, for Status, the animation.
     icons_[i] = new solritor.Sprite(0);
     solritor.Debug.Assert( icons_[i] != null );

     switch( (IconIndex)i )
     {
       case IconIndex.WaitResponse:
         icons_[i].Load( "common/loading_01.uss", string.Empty );
         break;
       case IconIndex.Status:
         icons_[i].Load( "status_icon/status_icon.uss", string.Empty );
         break;
     }
   }

   // ウィンドウボタン
   for( int i=0; i<(int)BTN_ID.NUM; i++ )
   {
     // ボタン情報に登録されているビューボタン名を作る
     btnInfoes_[i].btnModifiedName = g_infoList[i].name_ + "_" + index;

     // ビルド情報に使う物を一時保存する
     UIWindowButtonBuildInfo  btnInfo = g_infoList[i].Clone();

     // ビルド情報の名前を座標情報に格納している名前に合わせる
     btnInfo.name_  = btnInfoes_[i].btnModifiedName;

     // 追加
     UIMng.GetInstance().AddWindowButton( btnInfo );

     // The control registered above is looked up again by its unique name. If it is not found, the
     // slot keeps a null control.
     UIWindowButtonCtrl  btnCtrl =
       (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName( btnInfoes_[i].btnModifiedName );

     if( btnCtrl != null )
     {
       btnInfoes_[i].btnCtrl = btnCtrl;
     }
   }

   // Runs after every part exists, so all of them get the root as parent.
   SetElementParentGameObject( obj );

   // 表示フェードインは０無色→１指定色にする
   winColors_ = new Color[4];
   solritor.Debug.Assert( winColors_ != null );
   // All four corners start opaque white. ProcFade overwrites them on the first Update.
   for( int i=0; i<4; i++ )
   {
     winColors_[i] = Color.white;
   }

   // The parser must exist before any StartDialog call, because most layouts parse text through
   // it.
   CreateTagParser();

   // Sets the idle state, the transform and the flags. Async is cleared again just after.
   ResetDialog();

   Async = false;
  }

  void InitCursor()
  {
    // カーソルを生成
    if( cursor_ == null )
    {
      // The sprite is created once and kept until TermCursor. Repeated calls only clear the cursor
      // prim.
      cursor_ = new solritor.Sprite(0);
      solritor.Debug.Assert( cursor_ != null );

      if( cursor_ != null )
      {
        // Loaded with LoadShare and parented to the root, so it moves with the dialog.
        cursor_.LoadShare( "common/button_02.uss", null, string.Empty );
        cursor_.SetParentGameObject( dispObj_.GetGameObject() );
        cursor_.SetAnimNo( "ballown_next" );
      }
    }

    dialogInfo_.cursorPrim.Clear();
  }

  /// <summary>
  /// After this, cursor_ is null. Later frames skip the cursor block and InitCursor can create it
  /// again.
  /// </summary>
  void TermCursor()
  {
    if( cursor_ != null )
    {
      cursor_.PreDestroy();
      cursor_ = null;
    }
  }

  void  Term()
  {
    // Releases in roughly reverse order of creation: parser, colours, registered buttons, cursor,
    // icons, skill, item and title items, layout arrays, and finally the root GameObject that
    // parented them.
    DestroyTagParser();

    winColors_ = null;

    if( btnInfoes_ != null )
    {
      for( int i=0; i<(int)BTN_ID.NUM; i++ )
      {
          if ( btnInfoes_[i].btnCtrl != null )
          {
            // Buttons registered with UIMng must be deleted there, not just dropped.
            UIMng.GetInstance().DeleteControl(btnInfoes_[i].btnCtrl);
            btnInfoes_[i].btnCtrl = null;
          }
      }
    }

    TermCursor();

    // アイコンアイテム
    if( icons_ != null )
    {
      for( int i=0; i<(int)IconIndex.Num; i++ )
      {
        if( icons_[i] != null )
        {
          icons_[i].PreDestroy();
          icons_[i] = null;
        }
      }
      icons_ = null;
    }

    // 技項目アイテム
    if( skillItems_ != null )
    {
      for( int i=0; i<SKILL_ITEM_NUM; i++ )
      {
        if( skillItems_[i] != null )
        {
          skillItems_[i].PreDestroy();
          skillItems_[i] = null;
        }
      }
      skillItems_ = null;
    }

    // 項目アイテム
    if( items_ != null )
    {
      for( int i=0; i<ITEM_NUM; i++ )
      {
        if( items_[i] != null )
        {
          items_[i].PreDestroy();
          items_[i] = null;
        }
      }
      items_ = null;
    }

    // タイトルアイテム
    if( titleItems_ != null )
    {
      for( int i=0; i<TITLE_ITEM_NUM; i++ )
      {
        if( titleItems_[i] != null )
        {
          titleItems_[i].PreDestroy();
          titleItems_[i] = null;
        }
      }
      titleItems_ = null;
    }

    // Nulling the layout arrays makes later StartDialog and UpdateText calls return immediately.
    if( dialogInfo_.iconPrims != null )
    {
        dialogInfo_.iconPrims = null;
    }
    if( dialogInfo_.skillPrims != null )
    {
        dialogInfo_.skillPrims = null;
    }
    if( dialogInfo_.prims != null )
    {
        dialogInfo_.prims = null;
    }
    if( dialogInfo_.titlePrims != null )
    {
        dialogInfo_.titlePrims = null;
    }

    if( btnInfoes_ != null )
    {
      btnInfoes_ = null;
    }

   // 表示オブジェクトを削除
    if( dispObj_ != null )
   {
      GameObject  obj = dispObj_.GetGameObject();
      if( obj != null ) {
        // Destroying the root GameObject also destroys any child objects still attached to it.
        GameObject.Destroy( obj );

        dispObj_.SetGameObject( null );
        dispObj_.SetTransform( null );
      }

      dispObj_ = null;
   }
  }

  Vector3 GetSuitableDispPos()
  {
    return GetSuitableDispPos(false);
  }

  /// <summary>
  /// With isFollowTail and a visible tail, the window sits above the tail: tail y + half the height
  /// + 9.5. For example, with tailPos_.y 100, a 200 high window and ratios 1: 104 + 100 + 9.5 =
  /// 213.5. Without a tail, tailAlign_ decides, and without following, the window is centred on the
  /// root.
  /// </summary>
  Vector3 GetSuitableDispPos(bool isFollowTail)
  {
    Vector2  dispSize = GetSuitableDispSize();
    Vector3  pos_work;
    Vector3  left_work;
    float  suitableDispRatio = GameConst.GetResolutionRatio();
    float  suitableDpiRatio = GameConst.GetDpiRatio();

    if( isFollowTail )
    {
      if( isTailDisp_ )
      {
        Vector2  dispSize_work = (Vector2)GetTailSuitableDispPos();
        pos_work.x  = dispSize_work.x;
        // dispOfs_ is not added in this branch because GetTailSuitableDispPos already includes it.
        pos_work.y  = dispSize_work.y + dispSize.y * 0.5f + WIN_DISP_OFS_Y / suitableDispRatio * suitableDpiRatio;
        left_work   = Vector3.zero;
      }else{
        switch( tailAlign_ )
        {
          case TailAlign.Center:
          default:
            pos_work.x  = tailPos_.x;
            pos_work.y  = tailPos_.y;
            break;
          case TailAlign.Top:
            pos_work.x  = tailPos_.x;
            // Top moves the window centre down by half its height minus 4, so its top edge sits 4
            // above the anchor. Bottom mirrors this.
            pos_work.y  = tailPos_.y + -(dispSize.y * 0.5f + WIN_NOTAIL_DISP_OFS_Y / suitableDispRatio * suitableDpiRatio);
            break;
          case TailAlign.Bottom:
            pos_work.x  = tailPos_.x;
            pos_work.y  = tailPos_.y +  (dispSize.y * 0.5f + WIN_NOTAIL_DISP_OFS_Y / suitableDispRatio * suitableDpiRatio);
            break;
        }
        left_work = dispOfs_;
      }
    }else{
      pos_work.x  = 0.0f;
      pos_work.y  = 0.0f;
      left_work = dispOfs_;
    }
    pos_work.z  = isForefront_?FOREFRONT_WIN_POS_Z:(isFront_?FRONT_WIN_POS_Z:NORMAL_WIN_POS_Z);
    pos_work   += left_work;

    return pos_work;
  }

  Vector2 GetSuitableDispSize()
  {
    Vector2 size_work;
    Vector2  suitableDispSize = GameConst.GetResolution();
    float  suitableDispRatio = GameConst.GetResolutionRatio();
    float  suitableDpiRatio = GameConst.GetDpiRatio();

    if( isFullWidth_ )
    {
      // In full width mode the window spans the screen width divided by the resolution ratio. The
      // DPI ratio is not applied to the width.
      size_work.x = suitableDispSize.x / suitableDispRatio;
    }else{
      size_work.x = dialogInfo_.wholeSize.x / suitableDispRatio * suitableDpiRatio;
    }
    size_work.y  = dialogInfo_.wholeSize.y / suitableDispRatio * suitableDpiRatio;

    return size_work;
  }

  Vector2 GetSuitableDispSizeWithoutMarginAndTailSize()
  {
    Vector2 size_work;
    Vector2  suitableDispSize = GameConst.GetResolution();
    float  suitableDispRatio = GameConst.GetResolutionRatio();
    float  suitableDpiRatio = GameConst.GetDpiRatio();

    if( isFullWidth_ )
    {
      size_work.x = suitableDispSize.x / suitableDispRatio;
    }else{
      // The inner size with both tail widths removed horizontally, and both margins plus one tail
      // height removed vertically. FixPos limits the tail's sideways offset to half this width.
      size_work.x = (dialogInfo_.wholeSize.x - TAIL_DISP_SIZE_X - TAIL_DISP_SIZE_X) / suitableDispRatio * suitableDpiRatio;
    }
    size_work.y  = (dialogInfo_.wholeSize.y - ITEM_MARGIN_Y - ITEM_MARGIN_Y - TAIL_DISP_SIZE_Y) / suitableDispRatio * suitableDpiRatio;

    return size_work;
  }

  Vector3 GetTailSuitableDispPos()
  {
    Vector3  pos_work;
    float  suitableDispRatio = GameConst.GetResolutionRatio();
    float  suitableDpiRatio = GameConst.GetDpiRatio();

    // The tail sits 20 to the right of and 4 above the anchor, both scaled, plus the slide offset.
    pos_work.x  = tailPos_.x + TAIL_DISP_OFS_X / suitableDispRatio * suitableDpiRatio;
    pos_work.y  = tailPos_.y + TAIL_DISP_OFS_Y / suitableDispRatio * suitableDpiRatio;
    pos_work.z  = isForefront_?FOREFRONT_TAIL_POS_Z:(isFront_?FRONT_TAIL_POS_Z:NORMAL_TAIL_POS_Z);
    pos_work   += dispOfs_;

    return pos_work;
  }

  Vector2 GetTailSuitableDispSize()
  {
    Vector2  size_work;
    float  suitableDispRatio = GameConst.GetResolutionRatio();
    float  suitableDpiRatio = GameConst.GetDpiRatio();

    // The tail's 32 × 32 size is scaled by the same DPI over resolution factor as the window.
    size_work.x = TAIL_DISP_SIZE_X / suitableDispRatio * suitableDpiRatio;
    size_work.y = TAIL_DISP_SIZE_Y / suitableDispRatio * suitableDpiRatio;

    return size_work;
  }

  Vector2 GetItemSuitableDispSize()
  {
    Vector2  dispSize;
    Vector2  suitableDispSize = GameConst.GetResolution();
    float  suitableDispRatio = GameConst.GetResolutionRatio();
    float  suitableDpiRatio = GameConst.GetDpiRatio();

    dispSize.x = (suitableDispSize.x * 0.5f) / suitableDispRatio - ITEM_MARGIN_X / suitableDispRatio * suitableDpiRatio * 2.0f;
    dispSize.y = ITEM_DISP_SIZE_Y / suitableDispRatio * suitableDpiRatio;

    return dispSize;
  }

  /*========================================================================*/
  /// ダイアログ全体の現在の適正なディスプレイ上の矩形を取得する
  ///
  /// @return                 矩形
  public Rect GetDispRangeRect()
  {
    // The rectangle is centred on the window's local position. It does not include pos_, which
    // FixPos adds separately.
    Vector3  dispPos  = GetSuitableDispPos(true);
    Vector2  dispSize = GetSuitableDispSize();

    Rect  rect = Rect.MinMaxRect(
        dispPos.x + dispSize.x * -0.5f,
        dispPos.y + dispSize.y * -0.5f,
        dispPos.x + dispSize.x *  0.5f,
        dispPos.y + dispSize.y *  0.5f
        );

    return  rect;
  }

  void  CreateTagParser()
  {
    parser_ = new TextTagParser();
    solritor.Debug.Assert( parser_ != null );
  }

  void  DestroyTagParser()
  {
    if( parser_ != null )
    {
      parser_.PreDestroy();
      parser_ = null;
    }
  }

  /*========================================================================*/
  /// ダイアログが画面に収まるように、表示座標を補正する
  public bool  FixPos( Rect area )
  {
    // Moves pos_ so the dialog, including a tail on top, fits inside area. The tail is offset
    // opposite to the move so it keeps pointing at its anchor. Returns true when any move was
    // made.
    int   dir = 0;
    bool  result = false;

    Rect  rect = GetDispRangeRect();

    // Scaling by scale_ makes the rectangle match the size actually drawn under the root
    // transform.
    rect = Rect.MinMaxRect( rect.xMin*scale_.x, rect.yMin*scale_.y, rect.xMax*scale_.x, rect.yMax*scale_.y );

    float  dpiRatio = GameConst.GetDpiRatio() / GameConst.GetResolutionRatio();
    float  tailSize = TAIL_DISP_SIZE_X * dpiRatio;
    rect.yMax       += tailSize;

    if( (pos_.x+rect.xMin) < area.xMin )
    {
      // The tail is offset by the amount the window moves. For example, pos_.x 0, rect.xMin −300
      // and area.xMin −250 move the window to 50, so the tail offset is −50, limited to half the
      // inner width.
      tailOfsPos_.x = (pos_.x - (area.xMin - rect.xMin))/scale_.x;
      float  minOfsX = -(((Vector2)this.GetSuitableDispSizeWithoutMarginAndTailSize()).x * 0.5f);
      if( tailOfsPos_.x < minOfsX )
      {
        tailOfsPos_.x = minOfsX;
      }

      pos_.x = area.xMin - rect.xMin;

      result = true;
    }else if( (pos_.x+rect.xMax) > area.xMax ){
      tailOfsPos_.x = (pos_.x - (area.xMax - rect.xMax))/scale_.x;
      float  maxOfsX = (((Vector2)this.GetSuitableDispSizeWithoutMarginAndTailSize()).x * 0.5f);
      if( tailOfsPos_.x > maxOfsX )
      {
        tailOfsPos_.x = maxOfsX;
        // Bit 1 of dir records that the tail reached its right limit. SetOnAnimNo and SetOffAnimNo
        // receive it.
        dir = 1;
      }

      pos_.x = area.xMax - rect.xMax;

      result = true;
    }
    // The vertical tail offset is recomputed on every call. It stays zero unless the flip below
    // applies.
    tailOfsPos_.y = 0.0f;
    if( (pos_.y+rect.yMin) < area.yMin )
    {
      pos_.y = area.yMin - rect.yMin;

      result = true;
    }
    else if( (pos_.y+rect.yMax) > area.yMax )
    {
      float  area_yMax = area.yMax - rect.yMax;
      float  dialogH   = GetSuitableDispSize().y;

      // 補正量がダイアログの高さの3/4を超える場合は、テールを上側にして真上方向に展開とする
      if( (pos_.y-area_yMax) > (dialogH*0.75f) )
      {
        pos_.y = area_yMax;
        tailOfsPos_.y = dialogH + 23.5f*dpiRatio;
        dir |= 0x02;
      }else{
        pos_.y = area_yMax;
      }

      result = true;
    }

    if( btnInfoes_ != null )
    {
      UIWindowButtonCtrl  btnTail = btnInfoes_[(int)BTN_ID.TAIL].btnCtrl;
      if( btnTail != null )
      {
        // The same dir value selects both the on and off animation of the tail button.
        btnTail.SetOnAnimNo( dir );
        btnTail.SetOffAnimNo( dir );
      }
    }

    return result;
  }

  /*========================================================================*/
  /// 所属しているグループ
  ///  @param group   所属しているグループ
  public string  group
  {
    // A stored label with no effect inside this class.
    get{ return group_; }
    set{ group_ = value; }
  }

    /**
     * Async.
     */
    public bool
    Async
    {
      // When true, ProcOperate calls Callback once per result. When false, callers must poll for
      // the result.
      get;
      set; // Set property: Async.
    }


    /**
     * Callback.
     */
    public DlgCallback
    Callback
    {
      // Called with the result and this window. A null Callback is skipped.
      get;
      set; // Set property: Callback.
    }
  }
}
