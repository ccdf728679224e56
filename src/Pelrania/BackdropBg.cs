///============================================================================
/// <summary>
/// 背景画像UI[バックドロップ]
///   background image UI
/// </summary>
///============================================================================
using UnityEngine;
using solritor;

namespace Pelrania
{
/// <summary>
/// Draws a background image as a window-button control sized to the screen by fit type. Subclasses
/// call CreateBg with a resource path, and Update must then run each frame to apply visibility,
/// position and size.
/// </summary>
public class BackdropBg : CommonPartsBase
{
    //-------------------------------------------------------------------------
    // 定数定義
    //-------------------------------------------------------------------------
    public enum BTN_ID
    {
        BG = 0,

        /// <summary>
        /// NUM is the button count: it sizes btnInfoes_ and bounds every loop, so g_infoList needs
        /// an entry for each id below it.
        /// </summary>
        NUM,
    };

    public enum FIT_TYPE
    {
        FULL = 0,   // 全フィット
                    // fit full displayable area

        X_FIT = 1,  // X方向フィット（Y方向はアスペクト比を継承）
                    // fit X direction (Y direction inherits aspect ratio)

        Y_FIT = 2,  // Y方向フィット（X方向はアスペクト比を継承）
                    // fit Y direction (X direction inherits aspect ratio)

        LONG_FIT = 3,   // 長辺フィット
                    //  fit a longer side

        COMMON_LIST = 4, // 共通リスト背景用
                    // for a common list

        NUM,
    };

    /// <summary>
    /// Every background button is placed at this z.
    /// </summary>
    private const float BTN_POS_Z = 0.0f;

    //-------------------------------------------------------------------------
    // ローカル変数宣言
    //-------------------------------------------------------------------------
    //[構造体]ボタン情報
    private struct BtnInfo
    {
        public bool isDisp;     // 表示状態
        public bool isOperate;  // 操作状態
        public UIWindowButtonCtrl btnCtrl;  // ボタンコントロール
                                            // button control
        public Vector2 btnTexSize;  // ボタンテクスチャサイズ
                                    // button texture size

        // 新規作成時にセットする情報
        // information for the creation
        public BtnInfo(bool _isDisp, bool _isOperate)
        {
            isDisp = _isDisp;
            isOperate = _isOperate;
            btnCtrl = null;
            btnTexSize = Vector2.zero;
        }
    };

    //ボタン定義情報
    private static UIWindowButtonBuildInfo[] g_infoList = new UIWindowButtonBuildInfo[]
    {
        new UIWindowButtonBuildInfo( "WinBdrBg", Vector3.zero, Vector2.zero,
                                     GameConst.CommonListUvs,
                                     false,
                                     0,
                                     0,
                                     0,
                                     "common/button_01",
                                     string.Empty ),
    };

    private FIT_TYPE fitType_;  // フィットタイプ
    /// <summary>
    /// Stays null until CreateBg runs and again after DestroyBg, so each public method checks it
    /// first and does nothing while it is null.
    /// </summary>
    private BtnInfo[] btnInfoes_;   // ボタン情報（ボタンの数だけ配列化）

    /// <summary>
    /// Static counter shared by all instances, so each CreateBg call gives its controls a unique
    /// name suffix.
    /// </summary>
    private static int totalIndex_ = 0;

    //-------------------------------------------------------------------------
    // 関数定義
    //-------------------------------------------------------------------------
    //-------------
    //初期化[コンストラクタ]
    public BackdropBg()
    {
        // Only sets flags; no control exists until a subclass calls CreateBg.
        Init();
    }
    //終了化
    public virtual void PreDestroy()
    {
        // Deletes the controls from UIMng through DestroyBg.
        Term();
    }
    //-------------
    //更新
    public void Update()
    {
        //ボタン表示セッティング
        SetupButtonDisp();
    }
    //操作を有効にするか
    public void SetUIEnable(bool isUIEnable )
    {
        if ( btnInfoes_ != null )
        {
            for ( int ii = 0; ii < (int)BTN_ID.NUM; ++ii )
            {
                UIWindowButtonCtrl btnCtrl = btnInfoes_[ii].btnCtrl;
                if ( btnCtrl != null )
                {
                    // Update calls SetEnable(true) on every button again, so a false set here
                    // lasts only until the next Update.
                    btnCtrl.SetEnable( isUIEnable );
                }
            }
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
        // The flag is kept even when no controls exist yet, and Update reapplies it each frame.
        isDisp_ = isDisp;
        if ( btnInfoes_ != null )
        {
            for ( int ii = 0; ii < (int)BTN_ID.NUM; ++ii )
            {
                UIWindowButtonCtrl btnCtrl = btnInfoes_[ii].btnCtrl;
                if ( btnCtrl != null )
                {
                    // A button shows only when both the part and that button are marked visible.
                    btnCtrl.SetDisp( isDisp_ && btnInfoes_[ii].isDisp, isImmediately );
                }
            }
        }
    }
    //操作中かどうか
    public bool IsOperating()
    {
        if ( btnInfoes_ != null )
        {
            for ( int ii = 0; ii < (int)BTN_ID.NUM; ++ii )
            {
                UIWindowButtonCtrl btnCtrl = btnInfoes_[ii].btnCtrl;
                if ( btnCtrl != null && btnCtrl.IsOperating() )
                {
                    return true;
                }
            }
        }
        return false;
    }
    //ボタンのリセット
    public void ResetAllButton()
    {
        if ( btnInfoes_ != null )
        {
            for ( int ii = 0; ii < (int)BTN_ID.NUM; ++ii )
            {
                UIWindowButtonCtrl btnCtrl = btnInfoes_[ii].btnCtrl;
                if ( btnCtrl != null )
                {
                    btnCtrl.Reset();
                }
            }
        }
    }
    //指定ボタンの表示セット
    public void SetButtonDisp( BTN_ID id, bool isDisp )
    {
        if ( btnInfoes_ != null )
        {
            // Only the stored flag changes; the control picks it up on the next Update. An id of
            // NUM or above is outside the array's range.
            btnInfoes_[ (int)id ].isDisp = isDisp;
        }
    }
    //指定ボタンの操作セット
    public void SetButtonOperate( BTN_ID id, bool isOperate )
    {
        if ( btnInfoes_ != null )
        {
            btnInfoes_[ (int)id ].isOperate = isOperate;
        }
    }
    //指定ボタンが決定状態かどうか
    public bool IsButtonDecide( BTN_ID id )
    {
        if ( btnInfoes_ != null )
        {
            UIWindowButtonCtrl btnCtrl = btnInfoes_[ (int)id ].btnCtrl;
            if ( btnCtrl != null )
            {
                return btnCtrl.IsDecide();
            }
        }
        return false;
    }

    /// <summary>
    /// isCamouflage_ stays as the base constructor set it.
    /// </summary>
    private void Init()
    {
        isDisp_    = true;
        isOperate_ = true;
    }

    private void Term()
    {
        DestroyBg();
    }

    //ボタン生成
    protected void CreateBg( string resName, FIT_TYPE fitType )
    {
        // Releasing any earlier controls first lets CreateBg be called again to swap the image.
        DestroyBg();    //念のための破棄

        // For example, the first call in the process names its control "WinBdrBg_0" and the next
        // "WinBdrBg_1".
        int nameIdx = totalIndex_++;
        //ボタン情報の生成
        btnInfoes_ = new BtnInfo[ (int)BTN_ID.NUM ];
        for ( int ii = 0; ii < (int)BTN_ID.NUM; ++ii )
        {
            btnInfoes_[ii] = new BtnInfo( true, true );
        }
        //生成
        for ( int ii = 0; ii < (int)BTN_ID.NUM; ++ii )
        {
            //定義情報のクローン生成
            UIWindowButtonBuildInfo btn = g_infoList[ii].Clone();
            btn.name_ = g_infoList[ii].name_ + "_" + nameIdx;
            //fitTypeによって共通UVを決める
            switch ( fitType )
            {
                // The four fit types that scale the image use the full UV set and COMMON_LIST uses
                // the list UV set; any other value keeps the uvs_ that came with the clone.
                case FIT_TYPE.FULL:
                case FIT_TYPE.X_FIT:
                case FIT_TYPE.Y_FIT:
                case FIT_TYPE.LONG_FIT:
                    btn.uvs_ = GameConst.CommonFullUvs;
                    break;
                case FIT_TYPE.COMMON_LIST:
                    btn.uvs_ = GameConst.CommonListUvs;
                    break;
            }
            //リソースパスセット
            btn.resPath_ = resName;
            //生成
            UIMng.GetInstance().AddWindowButton( btn );
            // The control is found by the unique name given above, which is why the name must not
            // repeat.
            btnInfoes_[ii].btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName( btn.name_ );
            //テクスチャサイズをもらっておく
            btnInfoes_[ii].btnTexSize = btnInfoes_[ii].btnCtrl.GetTextureSize();
        }
        //フィットタイプの保存
        fitType_ = fitType;
    }

    //ボタン破棄
    protected void DestroyBg()
    {
        if ( btnInfoes_ != null )
        {
            for ( int ii = 0; ii < (int)BTN_ID.NUM; ++ii )
            {
                if ( btnInfoes_[ii].btnCtrl != null )
                {
                    UIMng.GetInstance().DeleteControl( btnInfoes_[ii].btnCtrl );
                    btnInfoes_[ii].btnCtrl = null;
                }
            }
            btnInfoes_ = null;
        }
    }

    //ボタン表示セッティング
    private void SetupButtonDisp()
    {
        if ( btnInfoes_ == null )
        {
            return;
        }
        for ( int ii = 0; ii < (int)BTN_ID.NUM; ++ii )
        {
            UIWindowButtonCtrl btnCtrl = btnInfoes_[ii].btnCtrl;
            if ( btnCtrl == null )
            {
                continue;
            }

            //表示情報セット
            btnCtrl.SetEnable( true );
            // Visibility and input each need both the part-wide flag and the per-button flag.
            btnCtrl.SetDisp( isDisp_ && btnInfoes_[ii].isDisp );
            btnCtrl.SetInput( isOperate_ && btnInfoes_[ii].isOperate );

            //演出ボタン用情報取得
            Vector3 btnSuitableDispPos  = GetButtonSuitableDispPos( (BTN_ID)ii );
            Vector2 btnSuitableDispSize = GetButtonSuitableDispSize( (BTN_ID)ii );

            //演出ボタン情報セット
            btnCtrl.SetPos(  btnSuitableDispPos );
            btnCtrl.SetSize( btnSuitableDispSize );

            //決定状態だったらリセット
            if ( btnCtrl.IsDecide() )
            {
                // A decide state is cleared here, so IsButtonDecide can report a press only until
                // the next Update runs.
                btnCtrl.Reset();
            }
        }
    }

    //指定ボタン用の適正表示座標を取得
    public Vector3 GetButtonSuitableDispPos( BTN_ID id )
    {
        // The id is ignored; every button sits at the origin at BTN_POS_Z.
        return new Vector3( 0, 0, BTN_POS_Z );
    }
    //指定ボタン用の適正表示サイズを取得
    public Vector2 GetButtonSuitableDispSize( BTN_ID id )
    {
        Vector2 size;
        Vector2 canvasSize = GameConst.GetResolution();
        float   ratio      = GameConst.GetResolutionRatio();
        //FitTypeごとに処理分岐
        switch ( fitType_ )
        {
            // Unlisted values share the FULL path, which covers the canvas divided by the
            // resolution ratio.
            default:
            case FIT_TYPE.FULL:
            case FIT_TYPE.COMMON_LIST:
                // Example: a 1920x1080 canvas with ratio 1 gives 1920x1080.
                size.x = canvasSize.x / ratio;
                size.y = canvasSize.y / ratio;
                break;

            case FIT_TYPE.X_FIT:
                size.x = canvasSize.x / ratio;
                // Width fills the canvas and height keeps the texture aspect; a 1024x512 texture
                // on a 1920-wide canvas at ratio 1 gives 1920x960.
                size.y = size.x * btnInfoes_[(int)id].btnTexSize.y / btnInfoes_[(int)id].btnTexSize.x;
                break;

            case FIT_TYPE.Y_FIT:
                // Height is fixed at 800 without applying the ratio, and width follows the texture
                // aspect, so 1024x512 gives 1600x800. A zero texture dimension gives Infinity or
                // NaN, because float division does not throw.
                size.x = 800.0f * btnInfoes_[(int)id].btnTexSize.x / btnInfoes_[(int)id].btnTexSize.y;
                size.y = 800.0f;
                break;

            case FIT_TYPE.LONG_FIT:
                // Compares the scale factor each axis would need, taking the X-fit sizes if X's
                // factor is larger and the Y-fit sizes otherwise. For a 1920x1080 canvas and a
                // 1024x512 texture, 1.875 is not above 2.109, so the result is 1600x800.
                if ( canvasSize.x / btnInfoes_[(int)id].btnTexSize.x > canvasSize.y / btnInfoes_[(int)id].btnTexSize.y )
                {
                    size.x = canvasSize.x / ratio;
                    size.y = size.x * btnInfoes_[(int)id].btnTexSize.y / btnInfoes_[(int)id].btnTexSize.x;
                }
                else
                {
                    size.x = 800.0f * btnInfoes_[(int)id].btnTexSize.x / btnInfoes_[(int)id].btnTexSize.y;
                    size.y = 800.0f;
                }
                break;
        }

        return size;
    }
};
} // namespace Pelrania
