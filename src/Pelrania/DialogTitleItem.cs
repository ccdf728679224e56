///============================================================================
/// <summary>
/// ダイアログアイテムタイトルUI
/// </summary>
///============================================================================
using System;
using UnityEngine;
using solritor;

//-----------------------------------------------------------------------------
namespace Pelrania {
/// <summary>
/// A dialog title made of one message control and no button. The setters store values, and Update
/// pushes position, scale, color and text to the control each frame.
/// </summary>
public class DialogTitleItem : CommonPartsBase
{
    //-------------------------------------------------------------------------
    // 定数定義
    //-------------------------------------------------------------------------
    private const float MSG_OFS_Z   = -0.02f;
    /// <summary>
    /// Title text height that maps to a scale of 1.
    /// </summary>
    public  const float MSG_RES_SIZE_Y  = 48.0f;
    /// <summary>
    /// Line pitch given to the message, and also the unit used for counting lines.
    /// </summary>
    private const float MSG_PITCH_Y = 40.0f;

    //-------------------------------------------------------------------------
    // ローカル変数宣言
    //-------------------------------------------------------------------------
    private static Color g_msgColor   = Color.black;
    /// <summary>
    /// Cloned once per title with a unique name suffix.
    /// </summary>
    private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
    {
        new UIMessageBuildInfo( "MsgDlTI", Vector3.zero, Vector2.one, null ),
    };

    private string msgModifiedName_;
    /// <summary>
    /// Null if the lookup by name fails; every method checks for that.
    /// </summary>
    private UIMessageCtrl   msgCtrl_;

    private TextTagParser parser_;

    //[ベース設定用情報]
    private Vector3 baseDispPos_;   // 項目の座標
    private Vector2 baseDispSize_;  // 項目のサイズ
    private Color dispColor_;       // 表示色

    private string titleName_;       // 項目の名称
    private int    lineNum_;        // 行数（文字が何行にわたって表示されるか）

    //[メッセージ関連表示用]
    private Vector2 msgCanvasSize_;
    /// <summary>
    /// Values from the last StartMessage; each Update compares against them so the text is not
    /// re-sent every frame.
    /// </summary>
    private string msgTitleName_;
    private int    msgLineNum_;

    /// <summary>
    /// Static counter shared by all titles, separate from DialogItem's counter.
    /// </summary>
    private static int totalIndex_ = 0;

    //-------------------------------------------------------------------------
    // 関数定義
    //-------------------------------------------------------------------------
    //-------------
    //初期化[コンストラクタ]
    public DialogTitleItem( DialogTitleItem shareItem ) // 共通ウィンドウシェア可能性
    {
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
        //メッセージ設定
        SetupMessageDisp();
    }
    //操作を有効にするか
    public void SetUIEnable(bool isUIEnable )
    {
        if ( msgCtrl_ != null )
        {
            msgCtrl_.SetEnable( isUIEnable );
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
        // The flag is stored even without a control, and Update reapplies it.
        isDisp_ = isDisp;
        if ( msgCtrl_ != null )
        {
            msgCtrl_.SetDisp( isDisp_, isImmediately );
        }
    }
    //
    // ボタン以外の関数
    //
    //親子設定のためのゲームオブジェクトをセットする
    public void SetParentGameObject( UnityEngine.GameObject parentObj )
    {
        if ( msgCtrl_ != null )
        {
            msgCtrl_.SetParentGameObject( parentObj );
        }
    }
    //メッセージ配置のゲームオブジェクトはただ動かしたいときのために
    public void SetMessageParentGameObject( UnityEngine.GameObject parentObj )
    {
        // Moves only the inner message object.
        if ( msgCtrl_ != null && msgCtrl_.GetMessage() != null )
        {
            msgCtrl_.GetMessage().SetParentGameObject( parentObj );
        }
    }

    //初期化
    private void Init( DialogTitleItem shareItem )
    {
        // The first title gets "MsgDlTI_0" and the next "MsgDlTI_1".
        int nameIdx = totalIndex_++;
        //表示フラグ初期化
        isDisp_     = false;

        //---------------
        //メッセージ生成
        msgModifiedName_ = g_msgInfoList[0].name_ + "_" + nameIdx;
        UIMessageBuildInfo msgBtn = g_msgInfoList[0].Clone();
        msgBtn.name_ = msgModifiedName_;
        UIMng.GetInstance().AddMessage( msgBtn );
        msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( msgModifiedName_ );
        if ( msgCtrl_ != null )
        {
            // Black text with a 40-unit pitch; Update later sets the color again with the display
            // alpha applied.
            msgCtrl_.SetColor( g_msgColor );
            msgCtrl_.SetPitch( new Vector2( 0, MSG_PITCH_Y ) );
        }

        //---------------
        // テキストパーサーの生成
        CreateTagParser();

        // The cache fields start equal to the live ones, so the first Update sends text only if
        // the canvas size differs or a setter changed something.
        baseDispPos_  = Vector3.zero;
        baseDispSize_ = Vector2.zero;
        dispColor_    = Color.white;
        titleName_     = string.Empty;
        lineNum_      = 0;

        msgCanvasSize_  = Vector2.zero;
        msgTitleName_    = string.Empty;
        msgLineNum_     = 0;
    }

    //終了化
    private void Term()
    {
        DestroyTagParser();

        if ( msgCtrl_ != null )
        {
            // Pitch is cleared before the control is deleted.
            msgCtrl_.SetPitch( Vector2.zero );
            UIMng.GetInstance().DeleteControl( msgCtrl_ );
            msgCtrl_ = null;
        }
    }

    //表示座標のセット
    public void SetDispPos( Vector3 dispPos )
    {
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
    //項目名のセット
    public void SetTitleName( string titleName )
    {
        titleName_ = titleName;
    }
    //行数のセット
    public void SetLineNum( int lineNum )
    {
        lineNum_ = lineNum;
    }
    //アライメントのセット
    public void SetAlign( Message.AlignH alignH, Message.AlignV alignV )
    {
        // Unlike the other setters, this passes alignment to the control at once instead of
        // waiting for Update.
        if ( msgCtrl_ != null )
        {
            msgCtrl_.SetAlign( alignH, alignV );
        }
    }
    //項目名の表示に必要なサイズを返す
    public Vector2 CalcTitleNameDispSize( string titleName, Vector2 stdSize ) // 標準となるサイズ
    {
        UIMessageCtrl msgCtrl = msgCtrl_;
        if ( msgCtrl == null )
        {
            // Zero size when the message control was not created.
            return Vector2.zero;
        }

        Vector2 size;
        //爆速ロジックであらかじめ描画サイズを記録しておくほうがいい気がする
        solritor.Font font = msgCtrl.GetMessage().GetFont();
        Vector2 drawSize = font.GetStringDrawSize( titleName );

        // Width is the measured width over 32, times stdSize.y and 0.6666667, with no added
        // margin; a 320-wide title at stdSize.y 48 gives 10*48*0.6666667 = 320.
        size.x = ( drawSize.x / 32.0f ) * stdSize.y * 0.6666667f;//メッセージの左右は比率で取っておきたい
        // Height is the measured height per 40-unit line times stdSize.y, so one line at 48 gives
        // 48.
        size.y =   drawSize.y / MSG_PITCH_Y * stdSize.y;

        return size;
    }
    //項目名の表示を項目名の余白が確保された文字数以下に抑えた文字列を返す
    public string GetTitleNameSizeReducedString( string orgTitleName, Vector2 stdSize, float limitLength )   // 余白込みで必要な領域の横幅
    {
        //NULLだったらそのまま
        if ( String.IsNullOrEmpty( orgTitleName ) )
        {
            return string.Empty;
        }
        
        //項目名の表示サイズを計算する
        Vector2 dispSize = CalcTitleNameDispSize( orgTitleName, stdSize );

        // No margin is subtracted, so limitLength is compared against the full computed width.
        return TimelineDataHelper.GetSizeReducedString( orgTitleName, dispSize.x, limitLength );
    }
    //項目名の表示に必要な行数を返す
    public int CalcTitleNameLineNum( string titleName )
    {
        UIMessageCtrl msgCtrl = msgCtrl_;
        if ( msgCtrl == null )
        {
            return 0;
        }

        int lineNum;
        //爆速ロジックであらかじめ描画サイズを記録しておくほうがいい気がする
        solritor.Font font = msgCtrl.GetMessage().GetFont();
        Vector2 drawSize = font.GetStringDrawSize( titleName );
        // Rounds up to whole 40-unit lines: a height of 90 gives 3 and 80 gives 2.
        lineNum = (int)( drawSize.y / MSG_PITCH_Y );
        if ( drawSize.y - MSG_PITCH_Y * lineNum > 0 )
        {
            //余剰があったらもう1行必要
            ++lineNum;
        }

        return lineNum;
    }

    //メッセージ配置の演出用座標を取得
    private void SetupMessageDisp()
    {
        UIMessageCtrl msgCtrl = msgCtrl_;
        if ( msgCtrl == null )
        {
            return;
        }

        //メッセージによってはカナリ小さくしないと収まらないことがある
        float msgScaleRate = baseDispSize_.y / MSG_RES_SIZE_Y;
        // The scale is height over 48, split across lines: a height of 48 with 2 lines gives 0.5.
        if ( lineNum_ > 0 )
        {
            msgScaleRate /= lineNum_;
        }

        //演出用情報取得
        Vector3 suitablePos    = new Vector3( baseDispPos_.x,
                                              baseDispPos_.y,
                                              baseDispPos_.z + MSG_OFS_Z );
        // The scale is uniform in x and y, with z kept at 1.
        Vector3 suitableScale  = new Vector3( msgScaleRate, msgScaleRate, 1.0f );
        Color   suitableColor  = new Color( g_msgColor.r, g_msgColor.g, g_msgColor.b,
                                            g_msgColor.a * dispColor_.a );

        //各種項目設定
        msgCtrl.SetEnable( true );
        // This runs every Update, so SetEnable(true) undoes an earlier SetUIEnable(false).
        msgCtrl.SetDisp( isDisp_ );
        msgCtrl.SetPos( suitablePos );
        msgCtrl.SetScale( suitableScale );
        msgCtrl.SetColor( suitableColor );

        //演出用座標でのキャンバスサイズを算出
        Vector2 suitableCanvasSize = baseDispSize_ / msgScaleRate;
        //キャンバスサイズが違ったら・メッセージが違ったら再び文字を流し込む
        if ( suitableCanvasSize.Equals( msgCanvasSize_ ) == false
          || titleName_         != msgTitleName_
          || lineNum_           != msgLineNum_ )
        {
            // The whole title is sent without shortening. The canvas is baseDispSize_ divided by
            // the scale: a 480x48 area on one line gives a 480x48 canvas, and on two lines scale
            // 0.5 gives 960x96.
            msgCtrl.StartMessage( titleName_ );

            //比較保存用データの保存
            msgCanvasSize_ = suitableCanvasSize;
            msgTitleName_  = titleName_;
            msgLineNum_    = lineNum_;
        }
    }
    //-------------
    //テキストタグパーサーの生成
    void CreateTagParser()
    {
        // Created here and released through PreDestroy in Term.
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
