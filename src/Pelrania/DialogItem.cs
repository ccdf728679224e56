///============================================================================
/// <summary>
/// ダイアログアイテムUI
/// </summary>
///============================================================================
using System;
using UnityEngine;
using solritor;

//-----------------------------------------------------------------------------
namespace Pelrania {
/// <summary>
/// One dialog entry made of a window button plus a name message. The setters only store values, and
/// Update pushes position, size, color, animation and text to both controls each frame.
/// </summary>
public class DialogItem : CommonPartsBase
{
    //-------------------------------------------------------------------------
    // 定数定義
    //-------------------------------------------------------------------------
    private const float MSG_OFS_Z           = -0.02f;
    /// <summary>
    /// Name text height that maps to a scale of 1; SetupNameMessageDisp divides the item height by
    /// it.
    /// </summary>
    public  const float MSG_NAME_RES_SIZE_Y = 56.0f;
    /// <summary>
    /// Line pitch given to the message, and also the unit used for counting text lines.
    /// </summary>
    private const float MSG_PITCH_Y         = 40.0f;
    /// <summary>
    /// Side margin of the name text; CalcItemNameDispSize also divides the measured width by it
    /// whether or not the button is hidden.
    /// </summary>
    private const float MSG_MARGIN_X        = 32.0f;
    /// <summary>
    /// Smaller side margin used when the button is hidden.
    /// </summary>
    private const float MSG_MARGIN_HIDDEN_X = 4.0f;

    //-------------------------------------------------------------------------
    // ローカル変数宣言
    //-------------------------------------------------------------------------
    private static UIWindowButtonBuildInfo[] g_winInfoList = new UIWindowButtonBuildInfo[]
    {
        new UIWindowButtonBuildInfo( "WinDlIt", Vector3.zero, Vector2.zero,
                                     GameConst.CommonRoundButtonsUvs, //テクスチャ依存
                                     true,
                                     0,
                                     1,
                                     0,
                                     "common/button_01",
                                     string.Empty ),
    };
    /// <summary>
    /// Name text color; each Update multiplies its alpha by the item's display alpha.
    /// </summary>
    private static Color g_msgNameColor = Color.white;
    private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
    {
        new UIMessageBuildInfo( "MsgDlIt", Vector3.zero, Vector2.one, null ),
    };

    /// <summary>
    /// Kept so that a later item can share this item's window through shareName_.
    /// </summary>
    private string winModifiedName_;
    private string msgNameModifiedName_;
    private UIWindowButtonCtrl  winCtrl_;
    private UIMessageCtrl       msgNameCtrl_;

    /// <summary>
    /// Created in Init and released through PreDestroy in Term.
    /// </summary>
    private TextTagParser parser_;

    //[ベース設定用情報]
    private Vector3 baseDispPos_;   // 項目の座標
    private Vector2 baseDispSize_;  // 項目のサイズ
    private Color dispColor_;       // 表示色

    //[ボタン関連表示用]
    private GameConst.CommonButtonType btnType_; // ボタン種別
    private bool isDispButton_ = true;           // ボタンの表示

    private string itemName_;       // 項目の名称
    /// <summary>
    /// Zero means the text scale is not divided by a line count.
    /// </summary>
    private int    lineNum_;        // 行数（文字が何行にわたって表示されるか）

    //[メッセージ関連表示用]
    private Vector2 msgNameCanvasSize_;
    private string msgItemName_;
    private int    msgLineNum_;
    private bool   msgIsDispButton_;

    /// <summary>
    /// Static counter shared by all items to keep control names unique.
    /// </summary>
    private static int totalIndex_ = 0;

    //-------------------------------------------------------------------------
    // 関数定義
    //-------------------------------------------------------------------------
    //-------------
    //初期化[コンストラクタ]
    public DialogItem( DialogItem shareItem ) // 共通ウィンドウシェア可能性
    {
        // shareItem may be null; when it is given, the new window shares the window named by that
        // item.
        Init( shareItem );
    }
    //終了化
    public void PreDestroy()
    {
        Term();
    }
    //-------------
    //更新
    public void Update()
    {
        //ベース要素設定
        SetupBaseDisp();
        //メッセージ設定
        SetupNameMessageDisp();
    }
    //操作を有効にするか
    public void SetUIEnable(bool isUIEnable )
    {
        if ( winCtrl_ != null )
        {
            winCtrl_.SetEnable( isUIEnable );
        }
        if ( msgNameCtrl_ != null )
        {
            msgNameCtrl_.SetEnable( isUIEnable );
        }
    }
    //表示セット
    public override void SetDisp( bool isDisp )
    {
        SetDisp( isDisp, false );
    }
    //表示セット（セットした表示にアニメーションで移行するかを設定可能）
    public override void SetDisp( bool isDisp, bool isImmediately )
    {
        // The button needs both isDisp_ and isDispButton_, while the name message follows isDisp_
        // alone.
        isDisp_ = isDisp;
        if ( winCtrl_ != null )
        {
            winCtrl_.SetDisp( isDisp_ && isDispButton_, isImmediately );
        }
        if ( msgNameCtrl_ != null )
        {
            msgNameCtrl_.SetDisp( isDisp_, isImmediately );
        }
    }
    //ボタンの表示セット（セットした表示にアニメーションで移行するかを設定可能）
    public void SetDispButton( bool isDisp, bool isImmediately = false )
    {
        // Changing this also changes the name area's width on the next Update, because
        // GetItemNameSuitableDispSize reserves less width when the button is hidden.
        isDispButton_ = isDisp;
        if ( winCtrl_ != null )
        {
            winCtrl_.SetDisp( isDisp_ && isDispButton_, isImmediately );
        }
    }
    //
    // ボタン以外の関数
    //
    //親子設定のためのゲームオブジェクトをセットする
    public void SetParentGameObject( UnityEngine.GameObject parentObj )
    {
        if ( winCtrl_ != null )
        {
            winCtrl_.SetParentGameObject( parentObj );
        }
        if ( msgNameCtrl_ != null )
        {
            msgNameCtrl_.SetParentGameObject( parentObj );
        }
    }
    //メッセージ配置のゲームオブジェクトはただ動かしたいときのために
    public void SetMessageParentGameObject( UnityEngine.GameObject parentObj )
    {
        // Moves only the inner message object, not the control itself.
        if ( msgNameCtrl_ != null && msgNameCtrl_.GetMessage() != null )
        {
            msgNameCtrl_.GetMessage().SetParentGameObject( parentObj );
        }
    }

    //初期化
    private void Init( DialogItem shareItem )
    {
        // One index names both controls, for example "WinDlIt_0" and "MsgDlIt_0" for the first
        // item.
        int nameIdx = totalIndex_++;
        //表示フラグ初期化
        isDisp_ = false;
        //---------------
        // ボタン生成
        winModifiedName_       = g_winInfoList[0].name_ + "_" + nameIdx;
        msgNameModifiedName_   = g_msgInfoList[0].name_ + "_" + nameIdx;

        UIWindowButtonBuildInfo winBtn = g_winInfoList[0].Clone();
        winBtn.name_ = winModifiedName_;
        // Points this window at the other item's window name so the two share it.
        if ( shareItem != null )
        {
            winBtn.shareName_ = shareItem.winModifiedName_;
        }
        UIMng.GetInstance().AddWindowButton( winBtn );
        // Looked up by the unique name just added.
        winCtrl_ = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName( winModifiedName_ );

        UIMessageBuildInfo msgBtn = g_msgInfoList[0].Clone();
        msgBtn.name_ = msgNameModifiedName_;
        UIMng.GetInstance().AddMessage( msgBtn );
        msgNameCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( msgNameModifiedName_ );
        // Color and line pitch are set once here; Update later overrides the color with the
        // alpha-scaled one.
        if ( msgNameCtrl_ != null )
        {
            msgNameCtrl_.SetColor( g_msgNameColor );
            msgNameCtrl_.SetPitch( new Vector2( 0, MSG_PITCH_Y ) );
        }

        //---------------
        // テキストパーサーの生成
        CreateTagParser();

        baseDispPos_  = Vector3.zero;
        baseDispSize_ = Vector2.zero;
        dispColor_    = Color.white;
        btnType_      = GameConst.CommonButtonType.Affirmative;
        itemName_     = string.Empty;
        lineNum_      = 0;

        // The cache fields start equal to the live ones, so the first Update re-flows text only if
        // the canvas size differs or a setter changed something.
        isDispButton_     = true;
        msgNameCanvasSize_  = Vector2.zero;
        msgItemName_        = string.Empty;
        msgLineNum_         = 0;
        msgIsDispButton_    = true;
    }

    //終了化
    private void Term()
    {
        DestroyTagParser();

        if ( msgNameCtrl_ != null )
        {
            // Pitch is cleared before the control is deleted.
            msgNameCtrl_.SetPitch( Vector2.zero );
            UIMng.GetInstance().DeleteControl( msgNameCtrl_ );
            msgNameCtrl_ = null;
        }
        if ( winCtrl_ != null )
        {
            UIMng.GetInstance().DeleteControl( winCtrl_ );
            winCtrl_ = null;
        }
    }

    //ボタンのリセット
    public void ResetButton()
    {
        if ( winCtrl_ != null )
        {
            winCtrl_.Reset();
        }
    }

    //ボタンが操作中かどうかを返す
    public bool IsButtonOperating()
    {
        if ( winCtrl_ != null )
        {
            return winCtrl_.IsOperating();
        }
        return false;
    }
    //ボタンが押されたかどうかを返す
    public bool IsButtonDecide()
    {
        if ( winCtrl_ != null )
        {
            // Reports the window button's decide state, or false when no control exists.
            return winCtrl_.IsDecide();
        }
        return false;
    }

    //表示座標のセット
    public void SetDispPos( Vector3 dispPos )
    {
        // Like the other setters here, this only stores the value; the controls see it on the next
        // Update.
        baseDispPos_ = dispPos;
    }
    //表示サイズのセット
    public void SetDispSize( Vector2 dispSize )
    {
        baseDispSize_ = dispSize;
    }
    //表示色のセット
    public void SetDispColor( Color dispColor )
    {
        dispColor_ = dispColor;
    }
    //ボタン種別のセット
    public void SetButtonType( GameConst.CommonButtonType btnType )
    {
        btnType_ = btnType;
    }
    //ボタン種別の取得
    public GameConst.CommonButtonType GetButtonType()
    {
        return btnType_;
    }
    //項目名のセット
    public void SetItemName( string itemName )
    {
        itemName_ = itemName;
    }
    //行数のセット
    public void SetLineNum( int lineNum )
    {
        lineNum_ = lineNum;
    }
    //項目名の表示に必要なサイズを返す
    public Vector2 CalcItemNameDispSize( string itemName, Vector2 stdSize, bool isButtonHidden = false ) // 標準となるサイズ
    {
        // Returns zero when the name message was not created.
        UIMessageCtrl msgCtrl = msgNameCtrl_;
        if ( msgCtrl == null )
        {
            return Vector2.zero;
        }

        Vector2 size;
        //爆速ロジックであらかじめ描画サイズを記録しておくほうがいい気がする
        solritor.Font font = msgCtrl.GetMessage().GetFont();
        Vector2 drawSize = font.GetStringDrawSize( itemName );
        float   msgMarginX = ( isButtonHidden ) ? MSG_MARGIN_HIDDEN_X : MSG_MARGIN_X;
        // Width is the measured width divided by 32, times the standard height and 0.5714286, plus
        // two margins. Example: a 320-wide string with stdSize.y 56 gives 10*56*0.5714286 = 320,
        // plus 64 (or plus 8 when the button is hidden).
        size.x = ( drawSize.x / MSG_MARGIN_X ) * stdSize.y * 0.5714286f + msgMarginX * 2.0f;//メッセージの左右は余裕を持っておきたい
        // Height scales the measured height by stdSize.y for each 40-unit line, so one 40-high
        // line with stdSize.y 56 gives 56.
        size.y =   drawSize.y / MSG_PITCH_Y * stdSize.y;

        return size;
    }
    //項目名の表示を項目名の余白が確保された文字数以下に抑えた文字列を返す
    public string GetItemNameSizeReducedString( string orgItemName, Vector2 stdSize, float limitLength, bool isButtonHidden = false )   // ボタン非表示か
    {
        //NULLだったらそのまま
        if ( String.IsNullOrEmpty( orgItemName ) )
        {
            // Null and empty input both come back as an empty string.
            return string.Empty;
        }
        //項目名の表示サイズを計算する
        Vector2 dispSize = CalcItemNameDispSize( orgItemName, stdSize, isButtonHidden );
        //項目名の余白を引く
        float msgMarginX = ( isButtonHidden ) ? MSG_MARGIN_HIDDEN_X : MSG_MARGIN_X;

        // Margins are removed from both the measured width and the limit so that only text widths
        // are compared; with 384 measured and a 300 limit, 320 is checked against 236.
        return TimelineDataHelper.GetSizeReducedString( orgItemName, dispSize.x - ( msgMarginX * 2.0f ), limitLength - ( msgMarginX * 2.0f ) );
    }
    //項目名の表示に必要な行数を返す
    public int CalcItemNameLineNum( string itemName )
    {
        UIMessageCtrl msgCtrl = msgNameCtrl_;
        if ( msgCtrl == null )
        {
            return 0;
        }

        int lineNum;
        //爆速ロジックであらかじめ描画サイズを記録しておくほうがいい気がする
        solritor.Font font = msgCtrl.GetMessage().GetFont();
        Vector2 drawSize = font.GetStringDrawSize( itemName );
        // Rounds the height up to whole 40-unit lines: 90 gives 2 with 10 left over, so 3; 80
        // gives 2; a string measuring 0 gives 0.
        lineNum = (int)( drawSize.y / MSG_PITCH_Y );
        if ( drawSize.y - MSG_PITCH_Y * lineNum > 0 )
        {
            //余剰があったらもう1行必要
            ++lineNum;
        }

        return lineNum;
    }

    //項目名用の適正表示座標を取得
    private Vector3 GetItemNameSuitableDispPos()
    {
        // The name message sits at the item's position with its z shifted by MSG_OFS_Z.
        return new Vector3( baseDispPos_.x,
                            baseDispPos_.y,
                            baseDispPos_.z + MSG_OFS_Z );
    }
    //項目名用の適正表示サイズを取得
    private Vector2 GetItemNameSuitableDispSize()
    {
        Vector2 size;
        float   ratio       = GameConst.GetResolutionRatio();
        float   dpiRatio    = GameConst.GetDpiRatio();
        //ボタンのために余白を取っておく
        if ( isDispButton_ )
        {
            // Reserves width for the button, scaled by the resolution and DPI ratios. With both
            // ratios at 1, a 400-wide item gives 336 when the button shows and 392 when it is
            // hidden.
            size.x = baseDispSize_.x - 64.0f / ratio * dpiRatio;
        }
        else
        {
            size.x = baseDispSize_.x - 8.0f / ratio * dpiRatio;
        }
        size.y = baseDispSize_.y;
        return size;
    }
    //演出用のベース座標を取得
    private void SetupBaseDisp()
    {
        UIWindowButtonCtrl winCtrl = winCtrl_;
        if ( winCtrl == null )
        {
            return;
        }

        //表示情報セット
        winCtrl.SetEnable( true );
        // This runs every Update, so SetEnable(true) undoes an earlier SetUIEnable(false); input
        // follows isOperate_ alone.
        winCtrl.SetDisp( isDisp_ && isDispButton_ );
        winCtrl.SetInput( isOperate_ );

        //ベース座標セット
        winCtrl.SetPos(  baseDispPos_  );
        winCtrl.SetSize( baseDispSize_ );
        winCtrl.SetColor( dispColor_ );

        //ボタンの種類によってアニメーションを変える
        int animTypeOffset = 3 * (int)btnType_;
        winCtrl.SetOffAnimNo(       animTypeOffset + 0 );
        winCtrl.SetOnAnimNo(        animTypeOffset + 1 );
        //カモフラージュならOFFへ戻す
        winCtrl.SetDisableAnimNo(   (isCamouflage_) ? animTypeOffset + 0 : animTypeOffset + 2 );
    }
    //項目名配置用の演出用座標を取得
    private void SetupNameMessageDisp()
    {
        UIMessageCtrl msgCtrl = msgNameCtrl_;
        if ( msgCtrl == null )
        {
            return;
        }

        //メッセージによってはカナリ小さくしないと収まらないことがある
        float msgScaleRate = baseDispSize_.y / MSG_NAME_RES_SIZE_Y;
        // The scale is item height over 56, split across lines: a height of 56 with 2 lines gives
        // 0.5, and lineNum_ 0 leaves it undivided.
        if ( lineNum_ > 0 )
        {
            msgScaleRate /= lineNum_;
        }

        //演出用情報取得
        Vector3 suitablePos    = GetItemNameSuitableDispPos();
        Vector2 suitableSize   = GetItemNameSuitableDispSize();
        // The text scale is uniform in x and y, with z kept at 1.
        Vector3 suitableScale  = new Vector3( msgScaleRate, msgScaleRate, 1.0f );
        //表示色
        Color   suitableColor  = new Color( g_msgNameColor.r, g_msgNameColor.g, g_msgNameColor.b,
                                            g_msgNameColor.a * dispColor_.a );

        //各種項目設定
        msgCtrl.SetEnable( true );
        msgCtrl.SetDisp( isDisp_ );
        msgCtrl.SetPos( suitablePos );
        msgCtrl.SetScale( suitableScale );
        msgCtrl.SetColor( suitableColor );

        //演出用座標でのキャンバスサイズを算出
        Vector2 suitableCanvasSize = suitableSize / msgScaleRate;
        //キャンバスサイズが違ったら・メッセージが違ったら再び文字を流し込む
        if ( suitableCanvasSize.Equals( msgNameCanvasSize_ ) == false
          || itemName_         != msgItemName_
          || lineNum_   != msgLineNum_
          || isDispButton_ != msgIsDispButton_ )
        {
            // Runs only when the canvas size, name, line count or button visibility differs from
            // the cached values; for example, a 336x56 name area at scale 0.5 gives a 672x112
            // canvas.
            solritor.Font font = msgCtrl.GetMessage().GetFont();
            string orgMessage = itemName_;
            Vector2 drawSize  = font.GetStringDrawSize( orgMessage );
            // The name is shortened to fit the canvas width before it is shown.
            string message    = TimelineDataHelper.GetSizeReducedString( orgMessage, drawSize.x, suitableCanvasSize.x );

            msgCtrl.StartMessage( message );
            //比較保存用データの保存
            msgNameCanvasSize_ = suitableCanvasSize;
            msgItemName_   = itemName_;
            msgLineNum_    = lineNum_;
            msgIsDispButton_ = isDispButton_;
        }
    }
    //-------------
    //テキストタグパーサーの生成
    void CreateTagParser()
    {
        parser_ = new TextTagParser();
        solritor.Debug.Assert( parser_ != null );
    }
    //テキストタグパーサーの破棄
    void DestroyTagParser()
    {
        if ( parser_ != null )
        {
            parser_.PreDestroy();
            parser_ = null;
        }
    }

};
} // namespace Pelrania
