/*
 * Shows the player's gold as one UI message, sized and placed to match the home navigation bar.
 * Construction registers the message entry with UIMng and looks up its control by name, and
 * PreDestroy unregisters it. The owner calls SetGold and SetDisp, and Update then positions and
 * scales the control each frame. Update rebuilds the tagged message text only when the computed
 * canvas size or the gold amount differs from the values used for the last build.
 */
using System;
using System.Text;

using UnityEngine;


namespace Pelrania
{
/// <summary>
/// インベントリメニュー情報・制御クラス
/// </summary>
public class InventoryMenu : CommonPartsBase
{
    //----------
    // 定数
    //----------
    // メッセージ座標Ｚ値
    private const float MSG_POS_Z = -18.77f;
    // メッセージ解像度Ｙ値
    private const float MSG_RES_SIZE_Y = 64.0f;


    //----------
    // 変数
    //----------
    // Uiメッセージ制御
    private UIMessageCtrl msgCtrl_;
    // 文字列タグパーサ
    private TextTagParser parser_;
    // Uiメッセージキャンバスサイズ
    private Vector2       msgCanvasSize_;
    // 所持金
    private int gold_;
    // メッセージ用所持金
    private int msgGold_;


    //################################################
    // 公開メンバ関数
    //################################################
    //----------
    // コンストラクタ
    //----------
    public InventoryMenu()
    {
        // Registration and the control lookup happen here, so the message control exists for as
        // long as this object does.
        Init();
    }

    private static UIMessageBuildInfo[] g_msgInfoList =
    {
        new UIMessageBuildInfo("MsgInvMG", Vector3.zero, Vector2.one, null),
    };

    //----------
    // 破棄前処理
    //----------
    public void PreDestroy()
    {
        // Destroys the parser and unregisters the message list added in Init; call it once before
        // dropping the object.
        Term();
    }

    //----------
    // ポストアップデート
    //----------
    public void Update()
    {
        // All layout and text work is in SetupMessageDisp, so visibility and gold changes take
        // effect only on the next Update.
        SetupMessageDisp();
    }

    //----------
    // 描画変更
    //----------
    public void SetUIEnable(bool isUIEnable)
    {
        if( msgCtrl_ != null )
        {
            msgCtrl_.SetEnable(isUIEnable);
        }
    }

    //----------
    // 描画設定
    //----------
    public override void SetDisp(bool isDisp)
    {
        SetDisp(isDisp, false);
    }

    public override void SetDisp(bool isDisp, bool isImmediately)
    {
        // The flag is stored because SetupMessageDisp applies isDisp_ to the control again on
        // every Update.
        isDisp_ = isDisp;

        if( msgCtrl_ != null )
        {
            msgCtrl_.SetDisp(isDisp_, isImmediately);
        }
    }

    //----------
    // 所持金設定
    //----------
    public void SetGold(int gold)
    {
        gold_ = gold;
    }



    //################################################
    // 非公開メンバ関数
    //################################################
    //----------
    // 初期化
    //----------
    private void Init()
    {
        // 描画フラグクリア
        isDisp_    = false;
        isOperate_ = true;

        // The list must be registered before SearchControlByName, which finds the control by the
        // entry's name; if the lookup returns null, every later message call is skipped.
        UIMng.GetInstance().AddMessageList(g_msgInfoList);

        // Uiメッセージ制御参照
        msgCtrl_ = ( UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[0].name_);
        if( msgCtrl_ != null )
        {
            msgCtrl_.SetColor(GameConst.HOME_MSG_COLOR);
        }

        // 文字列タグパーサ作成
        CreateTagParser();

        // Uiメッセージキャンバスサイズ
        msgCanvasSize_ = Vector2.zero;

        // 所持金
        gold_ = 0;
        // メッセージ用所持金
        msgGold_ = 0;
    }

    //----------
    // 解放
    //----------
    private void Term()
    {
        // 文字列タグパーサ破棄
        DestroyTagParser();

        UIMng.GetInstance().DeleteMessageList(g_msgInfoList);
    }

    //----------
    // メッセージ表示設定
    //----------
    private void SetupMessageDisp()
    {
        UIMessageCtrl ui = msgCtrl_;
        // Without a message control there is nothing to lay out, so the whole update is skipped.
        if( ui == null ) return;
        
        Vector3 dispPos  = GetMessageSuitableDispPos();
        Vector2 dispSize = GetMessageSuitableDispSize();
        float resToUISize;
        Vector3 setPos;
        Vector3 setScale;
        
        // The scale is the bar height over the 64-unit reference height. For example, a bar 96
        // high gives 96 / 64 = 1.5 on X and Y.
        resToUISize = ( dispSize.y / MSG_RES_SIZE_Y );
        
        setPos    = dispPos;
        setScale  = new Vector3( resToUISize, resToUISize, 1.0f);
        
        ui.SetEnable(true);
        ui.SetDisp(isDisp_);
        ui.SetPos(setPos);
        ui.SetScale(setScale);
        
        // Canvas size in reference units. A 1080×96 bar at scale 1.5 gives 720×64. This is
        // compared with the size stored at the last text build.
        Vector2 msgCanvasSize = dispSize / resToUISize;
        
        // msgCanvasSize_ starts at zero, so the first Update with a non-zero bar size always
        // builds the text, even when gold is 0.
        if( ! msgCanvasSize.Equals(msgCanvasSize_) || gold_ != msgGold_ )
        {
            // 文字列タグ取得
            StringBuilder builder = new StringBuilder();
            builder.Length = 0;
            
            TextObj text = TextMng.GetTextObj("MES_Inventory_Menu_Gold");
            // Preset slot 0 carries the gold amount into the tag that the parser fills in the
            // localized text.
            parser_.SetPresetText(0, gold_.ToString());
            builder.Append(parser_.ParseText(text.GetDispText(0)));
            
            // メッセージスタート
            ui.StartMessage(builder.ToString());
            
            // 保持サイズ・保持所持金設定
            msgCanvasSize_ = msgCanvasSize;
            msgGold_ = gold_;
        }
    }

    //----------
    // メッセージ適正描画座標参照
    //----------
    private Vector3 GetMessageSuitableDispPos()
    {
        Vector2 homeBarSize = HomeNaviBar.GetSuitableDispSize();
        
        Vector3 dispPos;
        Vector2 resolution = GameConst.GetResolution();
        float   resRate    = GameConst.GetResolutionRatio();
        
        dispPos.x = 0.0f;
        // Half the resolution height, divided by the resolution ratio, less half the bar height.
        // For example, 1920 high at ratio 1.0 with a bar 96 high gives 960 − 48 = 912.
        dispPos.y = ( resolution.y * 0.5f / resRate ) - ( homeBarSize.y * 0.5f );
        dispPos.z = MSG_POS_Z;
        
        return dispPos;
    }

    //----------
    // メッセージ適正描画ＵＩサイズ参照
    //----------
    private Vector2 GetMessageSuitableDispSize()
    {
        // メッセージ表示サイズはバーと同じにする
        Vector2 dispSize = HomeNaviBar.GetSuitableDispSize();
        
        return dispSize;
    }

    //----------
    // 文字列タグパーサ作成
    //----------
    private void CreateTagParser()
    {
        // インスタンス生成
        parser_ = new TextTagParser();
        solritor.Debug.Assert(parser_!=null);
    }

    //----------
    // 文字列タグパーサ破棄
    //----------
    private void DestroyTagParser()
    {
        // インスタンス破棄
        if( parser_ != null )
        {
            parser_.PreDestroy();
            parser_ = null;
        }
    }
}


} // namespace Pelrania
