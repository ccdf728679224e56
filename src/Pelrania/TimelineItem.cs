/*
 * Builds and drives one row of a timeline list. The row is made of a window button for the
 * background, a loading sprite and a message control. These three are registered with UIMng under
 * names made unique per instance. The row also owns an item icon, a stamp icon, an add button and
 * an actor status display. Callers set the timeline data, layout and flags through setters, call
 * Update each frame, and must call PreDestroy to release everything. Update works out a load state
 * from the data and then pushes layout to each part in turn. Every part's geometry is scaled from
 * the row height, and each part sits at its own fraction of the depth range, so the parts stack in
 * a fixed order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania {

/*================================================================================================*/
// タイムライン項目
public class TimelineItem
{
    /// <summary>
    /// Size of the window template built below. GetSuitableDispSize uses the Y value as the
    /// reference row height before resolution and DPI scaling.
    /// </summary>
    private const float BASE_DISP_SIZE_X = 256.0f;
    private const float BASE_DISP_SIZE_Y = 96.0f;

    /// <summary>
    /// The loading sprite is scaled by row height / 128 * 0.75, so a 96-high row gives a scale of
    /// 0.5625. SetupActorDisp also reuses the 128 value to size the status display. The X offset
    /// places the sprite 0.55 row heights in from the left edge, over the face icon.
    /// </summary>
    private const float LOADING_ICON_RES_SIZE_Y = 128.0f;
    private const float LOADING_ICON_DISP_RATIO_Y = 0.75f;
    private const float LOADING_ICON_DISP_OFS_RATIO_X = 0.55f;
    private const float LOADING_ICON_DISP_OFS_RATIO_Y = 0.0f;

    private const float FACE_ICON_RES_SIZE_Y = 96.0f;
    /// <summary>
    /// GetSuitableDispSize caps the row height at 20% of the display width. The ratios below make
    /// the face icon 0.75 row heights square, centred 0.55 row heights in from the left edge of the
    /// row.
    /// </summary>
    private const float FACE_ICON_DISP_RATIO_MAX_X = 0.2f;
    private const float FACE_ICON_DISP_RATIO_X = 0.75f;
    private const float FACE_ICON_DISP_RATIO_Y = 0.75f;
    private const float FACE_ICON_DISP_OFS_RATIO_X = 0.55f;
    private const float FACE_ICON_DISP_OFS_RATIO_Y = 0.0f;

    /// <summary>
    /// The stamp is 1.5 row heights wide and 0.75 tall, and is placed from the right edge of the
    /// row. With a row height of 100, its centre is 137.5 left of the right edge, so it spans from
    /// 212.5 to 62.5 left of that edge.
    /// </summary>
    private const float STAMP_ICON_DISP_RATIO_X = 1.5f;
    private const float STAMP_ICON_DISP_RATIO_Y = 0.75f;
    private const float STAMP_ICON_DISP_OFS_RATIO_X = -1.375f;
    private const float STAMP_ICON_DISP_OFS_RATIO_Y = -0.075f;

    /// <summary>
    /// Status icons sit 1.3 row heights in from the left edge, just right of the face icon, and
    /// 0.45 row heights below the row centre.
    /// </summary>
    private const float STATUS_ICON_DISP_OFS_RATIO_X = 1.3f;
    private const float STATUS_ICON_DISP_OFS_RATIO_Y = -0.45f;

    /// <summary>
    /// The message is scaled by row height / 144. The margin ratios reserve 1.3 row heights on the
    /// left (icon area) and 0.6 on the right. SetupMessageDisp uses MSG_DISP_SIZE_Y as the canvas
    /// height, and subtracts PADD from the width as a gap beside the stamp.
    /// </summary>
    private const float MSG_RES_SIZE_Y = 144.0f;
    private const float MSG_DISP_SIZE_X = 512.0f;
    private const float MSG_DISP_SIZE_Y = 112.0f;
    private const float MSG_DISP_MARGIN_RATIO_LX = 1.3f;
    private const float MSG_DISP_MARGIN_RATIO_RX = 0.6f;
    private const float MSG_DISP_PADD = 16.0f;

    /// <summary>
    /// Sub-parts created in Init and released in Term; each Setup method pushes the current flags
    /// and layout into them on every Update.
    /// </summary>
    private ShopStockItemIcon icon_ = null;
    private ShopStockItemIcon stamp_ = null;
    private ShopStockItemButton button_ = null;
    private TimelineActor actor_ = null;

    /// <summary>
    /// Created in Init and destroyed first in Term; SetParamMessageToPresetText writes into it.
    /// </summary>
    private TextTagParser parser_ = null;
    private GameObject parentObj_ = null;
    /// <summary>
    /// These flags are copied into every part on each Update, so setting them has no visible effect
    /// until the next Update, except through SetDisp, which applies display at once.
    /// </summary>
    private bool isDisp_ = false;
    private bool isOperate_ = false;
    private bool isGrayOut_ = false;
    private bool isHighlight_ = false;
    /// <summary>
    /// Passed along with the gray-out and highlight flags to ShopPartsBase.GetBaseColor and to the
    /// icon and stamp.
    /// </summary>
    private int highlightType_ = 0;
    /// <summary>
    /// Forces SetupMessageDisp to rebuild the text once timeline data is set; that rebuild clears
    /// it again.
    /// </summary>
    private bool isRedraw_ = false;

    /// <summary>
    /// In Battle mode the icon and message read PlayerId, EnemyName and EnemyIndex params, and
    /// Update treats data as fully loaded. In Timeline mode they read ActorId and HP params.
    /// </summary>
    private Mode mode_ = Mode.Timeline;
    private int levelIndex_ = 0;
    private int index_ = 0;
    /// <summary>
    /// Recomputed at the start of every Update; the loading sprite and message visibility depend on
    /// it.
    /// </summary>
    private LoadState loadState_ = LoadState.None;
    private TimelineData tlData_ = null;

    private bool isDateTimeDisp_ = false;
    private bool isPlayerMedalUse_ = false;

    /// <summary>
    /// Result of the last SetupIconDisp, exposed through the getters. SetupIconDisp also reuses the
    /// player as a cache when the next data has the same player ID and snapshot key.
    /// </summary>
    private PlayerData iconPlayer_ = null;
    private string iconItemID_ = null;

    /// <summary>
    /// Forwarded to the DECIDE button of button_ on each Update. isButtonUse_ gates both its
    /// display and its input; isButtonOperate_ only its operability.
    /// </summary>
    private bool isButtonUse_     = false;
    private bool isButtonOperate_ = true;
    private Vector2 buttonPosRatio_ = Vector2.zero;
    private Vector2 buttonSizeRatio_ = Vector2.zero;
    private GameConst.CommonButtonType buttonType_ = GameConst.CommonButtonType.Affirmative;
    private string buttonText_ = string.Empty;

    /// <summary>
    /// Shared static templates. Init clones each one and appends the instance counter to its name,
    /// so every row registers separately named controls with UIMng.
    /// </summary>
    private static UIWindowButtonBuildInfo[] g_winInfoList = new UIWindowButtonBuildInfo[] {
        new UIWindowButtonBuildInfo(
            "WinTLIB", Vector3.zero, new Vector2(BASE_DISP_SIZE_X, BASE_DISP_SIZE_Y),
            GameConst.CommonListUvs, false, 0, 0, 0,
            "common/button_01"),
    };
    private static UISpriteBuildInfo[] g_sprInfoList = new UISpriteBuildInfo[] {
        new UISpriteBuildInfo(
            "SprTLIB", Vector3.zero, Vector2.one,
            "loading", "common/loading_01.uss"),
    };
    /// <summary>
    /// Line pitch of 40. The event line is drawn one pitch below the name line, and the sub-event
    /// symbol's height is scaled by 64 / 40 = 1.6.
    /// </summary>
    private static Vector2 g_msgPitch = new Vector2(0.0f, 40.0f);
    private static Color g_msgColor = Color.black;
    private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[] {
        new UIMessageBuildInfo(
            "MsgTLIB", Vector3.zero, Vector2.one, null),
    };

    /// <summary>
    /// Incremented by each Init and never decremented, so names such as "WinTLIB_0" and "WinTLIB_1"
    /// do not repeat between rows built in one run.
    /// </summary>
    private static int totalIndex_ = 0;
    /// <summary>
    /// Built in Init from the template names. Another row reads winModifiedName_ as the shared name
    /// when this row is passed to it as shareItem.
    /// </summary>
    private string winModifiedName_ = null;
    private string sprModifiedName_ = null;
    private string msgModifiedName_ = null;

    /// <summary>
    /// Found by name right after being added to UIMng. Any of them may be null if the lookup fails,
    /// which is why every use checks for null.
    /// </summary>
    private UIWindowButtonCtrl winCtrl_ = null;
    private UISpriteCtrl sprCtrl_ = null;
    private UIMessageCtrl msgCtrl_ = null;

    /// <summary>
    /// Position, rotation and scale buffer. Clear sets scale to one rather than zero, so a cleared
    /// buffer is the identity transform.
    /// </summary>
    private struct TRSBuf {
        public Vector3 pos;
        public Vector3 rot;
        public Vector3 scale;

        public void Clear() {
            pos   = Vector3.zero;
            rot   = Vector3.zero;
            scale = Vector3.one;
        }
    };
    private TRSBuf trsBuf_;
    /// <summary>
    /// Layout inputs from SetDispPos, SetDispSize and SetDispRangeZ. The position is the row
    /// centre, so each Setup finds the left edge as x - width / 2 and the right edge as x + width /
    /// 2.
    /// </summary>
    private Vector3 baseDispPos_  = Vector3.zero;
    private Vector2 baseDispSize_ = Vector2.zero;
    /// <summary>
    /// Depth span of the row. Parts are placed at fixed fractions of it: loading 0.1, stamp 0.2,
    /// icon 0.3, icon sub 0.5, status 0.7, message 0.9.
    /// </summary>
    private float   dispRangeZ_   = 0.0f;

    /// <summary>
    /// Inputs at the last message rebuild. SetupMessageDisp compares the current values against
    /// these to skip redrawing the font when nothing changed.
    /// </summary>
    private TimelineData msgTlData_ = null;
    private PlayerData msgPlayer_ = null;
    private string msgActorName_ = null;
    private Vector2 msgCanvasSize_;
    /// <summary>
    /// Status list last loaded into the actor. SetupActorDisp compares it by reference, not by
    /// content, so a new list object with equal content still triggers a reload.
    /// </summary>
    private IList msgStatusList_ = null;

/*------------------------------------------------------------------------------------------------*/
    // コンストラクタ
    public TimelineItem(int levelIndex, int index, GameObject parentObj, TimelineItem shareItem)
    {
        // Everything, including UI registration, happens in Init. If shareItem is given, it must
        // already be constructed so that its window name exists.
        Init(levelIndex, index, parentObj, shareItem);
    }

/*------------------------------------------------------------------------------------------------*/
    public void PreDestroy()
    {
        // Must be called before dropping the row; otherwise the controls stay registered with
        // UIMng and the sub-parts are never released.
        Term();
    }

/*------------------------------------------------------------------------------------------------*/
    public void Update()
    {
        // The checks run in priority order. No data gives None. A date equal to DateTime with zero
        // ticks gives TimelineLoading. Battle mode is always Completed. Ally events that carry an
        // ActorId stay PlayerLoading until PlayerMng holds that player under the data's snapshot
        // key. Everything else is Completed.
        if (tlData_ == null) {
            loadState_ = LoadState.None;
        } else if (tlData_.Date.Equals(new DateTime(0))) {
            loadState_ = LoadState.TimelineLoading;
        } else if (mode_ == Mode.Battle) {
            loadState_ = LoadState.Completed;
        } else if (tlData_.EventType.IsActorAlly()) {
            TimelineParam actorIdParam = tlData_.SearchParam(TimelineParamType.ActorId);
            if (actorIdParam != null) {
                PlayerData playerData = PlayerMng.GetInstance().SearchPlayerByPlayerID(
                    actorIdParam.Value, tlData_.SnapshotKey);
                if (playerData == null) {
                    loadState_ = LoadState.PlayerLoading;
                } else {
                    loadState_ = LoadState.Completed;
                }
            } else {
                loadState_ = LoadState.Completed;
            }
        } else {
            loadState_ = LoadState.Completed;
        }

        // Each Setup reads the loadState_ computed above and the current layout, then pushes them
        // into its own part. SetupBaseDisp and SetupMessageDisp re-enable their controls, which
        // undoes an earlier SetUIEnable(false) on those controls.
        SetupBaseDisp();
        SetupLoadingIconDisp();
        SetupIconDisp();
        SetupStampDisp();
        SetupButtonDisp();
        SetupActorDisp();
        SetupMessageDisp();
    }

/*------------------------------------------------------------------------------------------------*/
    public void SetUIEnable(bool isUIEnable)
    {
        // Covers the window, sprite, add button and message only; the icon, stamp and status
        // display are not touched.
        if (winCtrl_ != null) {
            winCtrl_.SetEnable(isUIEnable);
        }
        if (sprCtrl_ != null) {
            sprCtrl_.SetEnable(isUIEnable);
        }
        if (button_ != null) {
            button_.SetUIEnable(isUIEnable);
        }
        if (msgCtrl_ != null) {
            msgCtrl_.SetEnable(isUIEnable);
        }
    }

/*------------------------------------------------------------------------------------------------*/
    public void SetDisp(bool isDisp)
    {
        // Non-immediate variant; the controls receive false for their immediate flag.
        SetDisp(isDisp, false);
    }

/*------------------------------------------------------------------------------------------------*/
    public void SetDisp(bool isDisp, bool isImmediately)
    {
        // Applies display at once, without waiting for Update. The loading sprite is shown only
        // while a loading state is active. The next Update can still hide the icon, stamp, button
        // or message by its own rules.
        isDisp_ = isDisp;
        if (winCtrl_ != null) {
            winCtrl_.SetDisp(isDisp_, isImmediately);
        }
        if (sprCtrl_ != null) {
            sprCtrl_.SetDisp(isDisp_ && IsLoadingIconViewing(), isImmediately);
        }
        if (icon_ != null) {
            icon_.SetDisp(isDisp_, isImmediately);
        }
        if (stamp_ != null) {
            stamp_.SetDisp(isDisp_, isImmediately);
        }
        if (button_ != null) {
            button_.SetDisp(isDisp_, isImmediately);
        }
        if (actor_ != null) {
            actor_.GetStatusDisplay().SetDisp(isDisp_, isImmediately);
        }
        if (msgCtrl_ != null) {
            msgCtrl_.SetDisp(isDisp_, isImmediately);
        }
    }

/*------------------------------------------------------------------------------------------------*/
    public bool IsDisp()
    {
        return isDisp_;
    }

/*------------------------------------------------------------------------------------------------*/
    public void SetOperate(bool isOperate)
    {
        isOperate_ = isOperate;
    }

/*------------------------------------------------------------------------------------------------*/
    public bool IsOperate()
    {
        return isOperate_;
    }

/*------------------------------------------------------------------------------------------------*/
    public void SetGrayOut(bool isGrayOut)
    {
        // Takes effect at the next Update, through GetBaseColor for the window and message and
        // through the icon and stamp's own gray-out.
        isGrayOut_ = isGrayOut;
    }

/*------------------------------------------------------------------------------------------------*/
    public bool IsGrayOut()
    {
        return isGrayOut_;
    }

/*------------------------------------------------------------------------------------------------*/
    public void SetHighlight(bool isHighlight)
    {
        isHighlight_ = isHighlight;
    }

/*------------------------------------------------------------------------------------------------*/
    public bool IsHighlight()
    {
        return isHighlight_;
    }

/*------------------------------------------------------------------------------------------------*/
    public void SetHighlightType(int highlightType)
    {
        highlightType_ = highlightType;
    }

/*------------------------------------------------------------------------------------------------*/
    public int GetHighlightType()
    {
        return highlightType_;
    }

/*------------------------------------------------------------------------------------------------*/
    public void SetRedraw(bool isRedraw)
    {
        // Set true to make the next Update redraw the message even if none of the cached inputs
        // changed; no redraw happens while the timeline data is null.
        isRedraw_ = isRedraw;
    }

/*------------------------------------------------------------------------------------------------*/
    public bool IsRedraw()
    {
        return isRedraw_;
    }

/*------------------------------------------------------------------------------------------------*/
    public void SetMode(Mode mode)
    {
        mode_ = mode;
    }

/*------------------------------------------------------------------------------------------------*/
    public Mode GetMode()
    {
        return mode_;
    }

/*------------------------------------------------------------------------------------------------*/
    public void SetTimelineData(TimelineData tlData)
    {
        // The message cache compares this reference, so assigning a different TimelineData object
        // triggers a redraw even if its content is the same.
        tlData_ = tlData;
    }

/*------------------------------------------------------------------------------------------------*/
    public TimelineData GetTimelineData()
    {
        return tlData_;
    }

/*------------------------------------------------------------------------------------------------*/
    public void SetDateTimeDisp(bool isDisp)
    {
        isDateTimeDisp_ = isDisp;
    }

/*------------------------------------------------------------------------------------------------*/
    public bool IsDateTimeDisp()
    {
        return isDateTimeDisp_;
    }

    /*------------------------------------------------------------------------------------------------*/
    public void SetPlayerMedalUse(bool isUse)
    {
        isPlayerMedalUse_ = isUse;
    }

    /*------------------------------------------------------------------------------------------------*/
    public bool IsPlayerMedalUse()
    {
        return isPlayerMedalUse_;
    }

/*------------------------------------------------------------------------------------------------*/
    public bool IsOperating()
    {
        // True while the window, the icon's button or the add button is being pressed; any one of
        // the three is enough.
        return IsButtonOperating() || IsIconButtonOperating() || IsAddButtonOperating();
    }

/*------------------------------------------------------------------------------------------------*/
    public void ResetAllButton()
    {
        // Resets all three button sources checked by IsOperating, so a pending decide on any of
        // them is discarded.
        ResetButton();
        ResetIconButton();
        ResetAddButton();
    }

/*------------------------------------------------------------------------------------------------*/
    public void ResetButton()
    {
        if (winCtrl_ != null) {
            winCtrl_.Reset();
        }
    }

/*------------------------------------------------------------------------------------------------*/
    public bool IsButtonOperating()
    {
        if (winCtrl_ != null) {
            return winCtrl_.IsOperating();
        }
        return false;
    }

/*------------------------------------------------------------------------------------------------*/
    public bool IsButtonDecide()
    {
        if (winCtrl_ != null) {
            return winCtrl_.IsDecide();
        }
        return false;
    }

/*------------------------------------------------------------------------------------------------*/
    public void ResetIconButton()
    {
        if (icon_ != null) {
            icon_.ResetButton();
        }
    }

/*------------------------------------------------------------------------------------------------*/
    public bool IsIconButtonOperating()
    {
        if (icon_ != null) {
            return icon_.IsButtonOperating();
        }
        return false;
    }

/*------------------------------------------------------------------------------------------------*/
    public bool IsIconButtonDecide()
    {
        if (icon_ != null) {
            return icon_.IsButtonDecide();
        }
        return false;
    }

/*------------------------------------------------------------------------------------------------*/
    public PlayerData GetIconPlayerData()
    {
        // Reflects the last Update, not the data set since; it is null when the row shows an item
        // icon or found no player.
        return iconPlayer_;
    }

/*------------------------------------------------------------------------------------------------*/
    public string GetIconItemID()
    {
        return iconItemID_;
    }

/*------------------------------------------------------------------------------------------------*/
    public void ResetAddButton()
    {
        if (button_ != null) {
            button_.ResetAllButton();
        }
    }

/*------------------------------------------------------------------------------------------------*/
    public bool IsAddButtonOperating()
    {
        if (button_ != null) {
            return button_.IsOperating();
        }
        return false;
    }

/*------------------------------------------------------------------------------------------------*/
    public bool IsAddButtonDecide()
    {
        if (button_ != null) {
            // Only the DECIDE button of the add button is checked.
            return button_.IsButtonDecide(ShopStockItemButton.BTN_ID.DECIDE);
        }
        return false;
    }

/*------------------------------------------------------------------------------------------------*/
    public void SetButtonUse(bool isUse)
    {
        isButtonUse_ = isUse;
    }

/*------------------------------------------------------------------------------------------------*/
    public bool IsButtonUse()
    {
        return isButtonUse_;
    }

/*------------------------------------------------------------------------------------------------*/
    public void SetButtonOperate(bool isOperate)
    {
        isButtonOperate_ = isOperate;
    }

/*------------------------------------------------------------------------------------------------*/
    public bool IsButtonOperate()
    {
        return isButtonOperate_;
    }

/*------------------------------------------------------------------------------------------------*/
    public void SetButtonPosRatio(Vector2 posRatio)
    {
        buttonPosRatio_ = posRatio;
    }

/*------------------------------------------------------------------------------------------------*/
    public Vector2 GetButtonPosRatio()
    {
        return buttonPosRatio_;
    }

/*------------------------------------------------------------------------------------------------*/
    public void SetButtonSizeRatio(Vector2 sizeRatio)
    {
        buttonSizeRatio_ = sizeRatio;
    }

/*------------------------------------------------------------------------------------------------*/
    public Vector2 GetButtonSizeRatio()
    {
        return buttonSizeRatio_;
    }

/*------------------------------------------------------------------------------------------------*/
    public void SetButtonType(GameConst.CommonButtonType btnType)
    {
        buttonType_ = btnType;
    }

/*------------------------------------------------------------------------------------------------*/
    public GameConst.CommonButtonType GetButtonType()
    {
        return buttonType_;
    }

/*------------------------------------------------------------------------------------------------*/
    public void SetButtonText(string text)
    {
        buttonText_ = text;
    }

/*------------------------------------------------------------------------------------------------*/
    public string GetButtonText()
    {
        return buttonText_;
    }

/*------------------------------------------------------------------------------------------------*/
    // メンバを初期化
    private void Init(int levelIndex, int index, GameObject parentObj, TimelineItem shareItem)
    {
        // Post-increment, so the first row gets suffix 0 and the counter is already one ahead for
        // the next row.
        int unitIndex = totalIndex_++;

        parentObj_              = parentObj;
        // Only the constructor calls Init, so these fields start from a known state before any
        // part is created.
        isDisp_ = false;
        isOperate_              = false;
        isRedraw_               = false;

        mode_                   = Mode.Timeline;
        loadState_              = LoadState.None;
        tlData_                 = null;

        isDateTimeDisp_         = false;
        isPlayerMedalUse_       = false;

        iconPlayer_             = null;
        iconItemID_             = null;

        isButtonUse_            = false;
        isButtonOperate_        = true;
        buttonPosRatio_         = Vector2.zero;
        buttonSizeRatio_        = Vector2.zero;
        buttonType_             = GameConst.CommonButtonType.Affirmative;
        buttonText_             = string.Empty;

        msgTlData_              = null;
        msgPlayer_              = null;
        msgActorName_           = null;
        msgCanvasSize_          = Vector2.zero;
        msgStatusList_          = null;

        // For example, the fourth row built gets "WinTLIB_3", "SprTLIB_3" and "MsgTLIB_3".
        winModifiedName_        = g_winInfoList[0].name_ + "_" + unitIndex;
        sprModifiedName_        = g_sprInfoList[0].name_ + "_" + unitIndex;
        msgModifiedName_        = g_msgInfoList[0].name_ + "_" + unitIndex;

        // The depth range defaults to 0, so every part sits at the same z until SetDispRangeZ is
        // called.
        trsBuf_.Clear();
        baseDispPos_            = Vector3.zero;
        baseDispSize_           = Vector2.zero;
        dispRangeZ_             = 0.0f;

        //-----------------------
        CreateIcon(parentObj);
        CreateStamp(parentObj);
        CreateButton(parentObj);
        // CreateActor reads parentObj_ rather than a parameter, so parentObj_ must be assigned
        // earlier in Init.
        CreateActor();

        //-----------------------
        UIWindowButtonBuildInfo winInfo = g_winInfoList[0].Clone();
        // The template was cloned first, so renaming here does not change the shared static entry
        // that later rows clone.
        winInfo.name_ = winModifiedName_;
        if (shareItem != null) {
            // Makes this window share the named window of another row.
            winInfo.shareName_ = shareItem.winModifiedName_;
        }
        UIMng.GetInstance().AddWindowButton(winInfo);
        // The control is found by the unique name it was registered under. The cast assumes UIMng
        // returns the window button type for that name.
        winCtrl_ = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(winModifiedName_);

        UISpriteBuildInfo sprInfo = g_sprInfoList[0].Clone();
        sprInfo.name_ = sprModifiedName_;
        UIMng.GetInstance().AddSprite(sprInfo);
        sprCtrl_ = (UISpriteCtrl)UIMng.GetInstance().SearchControlByName(sprModifiedName_);
        if (sprCtrl_ != null) {
            // Sets the sprite's attribute flags to Cell.
            sprCtrl_.GetSprite().SetEvalAttributeFlags(solritor.Sprite.AttrFlag.Cell);
        }

        UIMessageBuildInfo msgInfo = g_msgInfoList[0].Clone();
        msgInfo.name_ = msgModifiedName_;
        UIMng.GetInstance().AddMessage(msgInfo);
        msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(msgModifiedName_);
        if (msgCtrl_ != null) {
            // Pitch and colour are set once here; SetupMessageDisp later changes only vertex
            // colour, position, scale and display.
            msgCtrl_.SetPitch(g_msgPitch);
            msgCtrl_.SetColor(g_msgColor);
        }

        // With a null parent the three controls are left unparented; the sub-parts still receive
        // the null parent in their constructors.
        if (parentObj != null) {
            if (winCtrl_ != null) {
                winCtrl_.SetParentGameObject(parentObj);
            }
            if (sprCtrl_ != null) {
                sprCtrl_.SetParentGameObject(parentObj);
            }
            if (msgCtrl_ != null) {
                msgCtrl_.SetParentGameObject(parentObj);
            }
        }

        // The parser is created last and destroyed first in Term.
        CreateTagParser();
    }

/*------------------------------------------------------------------------------------------------*/
    // メンバを解放
    private void Term()
    {
        // Controls are detached from the parent object before being deleted from UIMng.
        DestroyTagParser();

        if (winCtrl_ != null) {
            winCtrl_.SetParentGameObject(null);
        }
        if (sprCtrl_ != null) {
            sprCtrl_.SetParentGameObject(null);
        }
        if (msgCtrl_ != null) {
            msgCtrl_.SetParentGameObject(null);
        }

        if (msgCtrl_ != null) {
            UIMng.GetInstance().DeleteControl(msgCtrl_);
            // Each field is nulled after deletion, so later calls to SetDisp, SetUIEnable or the
            // button queries on this row do nothing instead of touching deleted controls.
            msgCtrl_ = null;
        }

        DestroyActor();
        DestroyButton();
        DestroyStamp();
        DestroyIcon();

        if (sprCtrl_ != null) {
            UIMng.GetInstance().DeleteControl(sprCtrl_);
            sprCtrl_ = null;
        }
        if (winCtrl_ != null) {
            UIMng.GetInstance().DeleteControl(winCtrl_);
            winCtrl_ = null;
        }
    }

/*------------------------------------------------------------------------------------------------*/
    // 画面の解像度に合ったの表示サイズを取得
    public static Vector2 GetSuitableDispSize()
    {
        // Width is the screen width divided by the resolution ratio. Height is 96 / resRatio *
        // dpiRatio * 1.1 * scaleByScreenInch, capped at 20% of the width. For example, a 1080
        // width with all ratios 1 gives a height of 105.6, under the 216 cap. A 400 width caps the
        // height at 80.
        Vector2 dispSize;
        float resRatio = GameConst.GetResolutionRatio();
        float dpiRatio = GameConst.GetDpiRatio();

        dispSize.x  = GameConst.GetResolution().x / resRatio;
        dispSize.y  = BASE_DISP_SIZE_Y / resRatio * dpiRatio;
        dispSize.y *= 1.1f * GameConst.scaleByScreenInch;

        float maxDispSizeY = dispSize.x * FACE_ICON_DISP_RATIO_MAX_X;
        if (dispSize.y > maxDispSizeY) {
            dispSize.y = maxDispSizeY;
        }

        return dispSize;
    }

/*------------------------------------------------------------------------------------------------*/
    // 表示位置を設定
    public void SetDispPos(Vector3 dispPos)
    {
        baseDispPos_ = dispPos;
    }

/*------------------------------------------------------------------------------------------------*/
    // 表示サイズを設定
    public void SetDispSize(Vector2 dispSize)
    {
        baseDispSize_ = dispSize;
    }

/*------------------------------------------------------------------------------------------------*/
    // 表示深度幅を設定
    public void SetDispRangeZ(float dispRangeZ)
    {
        dispRangeZ_ = dispRangeZ;
    }

/*------------------------------------------------------------------------------------------------*/
    // 基本表示セットアップ
    private void SetupBaseDisp()
    {
        UIWindowButtonCtrl winCtrl = winCtrl_;
        if (winCtrl == null) {
            return;
        }
        // The window is re-enabled here every frame, and its colour is recomputed from the
        // gray-out and highlight flags.
        winCtrl.SetEnable(true);
        winCtrl.SetDisp(isDisp_);
        winCtrl.SetInput(isOperate_);
        winCtrl.SetPos(baseDispPos_);
        winCtrl.SetSize(baseDispSize_);
        winCtrl.SetColor(ShopPartsBase.GetBaseColor(isGrayOut_, isHighlight_, highlightType_));
    }

/*------------------------------------------------------------------------------------------------*/
    // ロード中アイコン表示セットアップ
    private void SetupLoadingIconDisp()
    {
        UISpriteCtrl sprCtrl = sprCtrl_;
        if (sprCtrl == null) {
            return;
        }
        // Hidden unless the row is displayed and in TimelineLoading or PlayerLoading; the layout
        // below is skipped when hidden.
        bool isDisp = isDisp_ && IsLoadingIconViewing();
        sprCtrl.SetDisp(isDisp);
        if (!isDisp) {
            return;
        }

        // Scale tracks row height. For example, a height of 96 gives 96 / 128 * 0.75 = 0.5625.
        float size = (baseDispSize_.y / LOADING_ICON_RES_SIZE_Y) * LOADING_ICON_DISP_RATIO_Y;
        Vector3 pos = Vector3.zero;
        Vector3 rot = Vector3.zero;
        Vector3 scale = new Vector3(size, size, 1.0f);

        // While the timeline itself is loading, the sprite is centred on the row. While only the
        // player is loading, it sits where the face icon will appear. With a centre x of 0, a
        // width of 600 and a height of 100, that is x = -300 + 55 = -245.
        if (loadState_ == LoadState.TimelineLoading) {
            pos = new Vector3(
                baseDispPos_.x, baseDispPos_.y, baseDispPos_.z + (dispRangeZ_ * 0.1f));
        } else if (loadState_ == LoadState.PlayerLoading) {
            pos = new Vector3(
                baseDispPos_.x + (baseDispSize_.x * -0.5f) + (baseDispSize_.y * LOADING_ICON_DISP_OFS_RATIO_X),
                baseDispPos_.y + (baseDispSize_.y * LOADING_ICON_DISP_OFS_RATIO_Y),
                baseDispPos_.z + (dispRangeZ_ * 0.1f));
        }

        sprCtrl.SetPos(pos);
        sprCtrl.SetRot(rot);
        sprCtrl.SetScale(scale);
    }

/*------------------------------------------------------------------------------------------------*/
    // ロード中アイコンが表示されているか返す
    private bool IsLoadingIconViewing()
    {
        // Used both by SetDisp and by SetupLoadingIconDisp, so the two agree on when the sprite
        // appears.
        return loadState_ == LoadState.TimelineLoading ||
            loadState_ == LoadState.PlayerLoading;
    }

/*------------------------------------------------------------------------------------------------*/
    // アイコンを作成する
    private void CreateIcon(GameObject parentObj)
    {
        // Built with the parent object given to Init, then updated on every frame by
        // SetupIconDisp.
        icon_ = new ShopStockItemIcon(parentObj);
        solritor.Debug.Assert(icon_ != null);
    }

/*------------------------------------------------------------------------------------------------*/
    // アイコンを破棄する
    private void DestroyIcon()
    {
        if (icon_ != null) {
            icon_.PreDestroy();
            icon_ = null;
        }
    }

/*------------------------------------------------------------------------------------------------*/
    // アイコン表示セットアップ
    private void SetupIconDisp()
    {
        // Decides whether the icon shows a player face (playerData) or an item image (itemID), and
        // whether it acts as a button. A non-empty itemID takes priority over a player when the
        // icon is filled in below.
        PlayerData playerData = null;
        string itemID = null;
        bool isButtonUse = false;

        if (tlData_ != null) {
            switch (tlData_.EventType) {
                // スナップショットIDからプレイヤーデータを検索する(味方)
                case TimelineEventType.BattleStartStatus:
                // For ally events, Battle mode reads the PlayerId param and Timeline mode reads
                // ActorId. The player is searched under the data's snapshot key, then under an
                // empty key. The button is enabled only once both face data and snapshot are
                // received.
                case TimelineEventType.AllyUseSkill:
                case TimelineEventType.AllyInvalidSkill:
                case TimelineEventType.AllyDamage:
                case TimelineEventType.AllyAttack:
                case TimelineEventType.AllyMiss:
                case TimelineEventType.AllyHeal:
                case TimelineEventType.AllyStatus:
                case TimelineEventType.AllyRecover:
                case TimelineEventType.AllyRevive:
                case TimelineEventType.AllyEnhance:
                case TimelineEventType.AllyHaste:
                case TimelineEventType.AllyDelay:
                case TimelineEventType.AllyCollectMiss:
                case TimelineEventType.AllyCollectNone:
                case TimelineEventType.AllyCollectExp:
                case TimelineEventType.AllyCollectAddExp:
                case TimelineEventType.AllyFlee:
                case TimelineEventType.AllyFleeMiss:
                case TimelineEventType.AllyCutOff:
                case TimelineEventType.AllyDefeat:
                case TimelineEventType.Steal:
                    if (mode_ == Mode.Battle) {
                        TimelineParam param = SearchParamByParamType(TimelineParamType.PlayerId);
                        if (param != null) {
                            playerData = PlayerMng.GetInstance().SearchPlayerByPlayerID(
                                param.Value, tlData_.SnapshotKey);
                            if (playerData == null) {
                                playerData = PlayerMng.GetInstance().SearchPlayerByPlayerID(
                                    param.Value, string.Empty);
                            }
                            if (playerData != null &&
                                playerData.FaceDataReceived && playerData.SnapshotReceived) {
                                isButtonUse = true;
                            }
                        }
                    } else {
                        TimelineParam param = SearchParamByParamType(TimelineParamType.ActorId);
                        if (param != null) {
                            playerData = PlayerMng.GetInstance().SearchPlayerByPlayerID(
                                param.Value, tlData_.SnapshotKey);
                            if (playerData == null) {
                                playerData = PlayerMng.GetInstance().SearchPlayerByPlayerID(
                                    param.Value, string.Empty);
                            }
                            if (playerData != null &&
                                playerData.FaceDataReceived && playerData.SnapshotReceived) {
                                isButtonUse = true;
                            }
                        }
                    }
                    break;
                // スナップショットIDからプレイヤーデータを検索する(プレイヤー)
                case TimelineEventType.ItemPurchased:
                // Player-related events always read PlayerId, in either mode, with the same
                // snapshot-then-empty-key fallback as the ally events.
                case TimelineEventType.Followed:
                case TimelineEventType.InvitedToDungeon:
                case TimelineEventType.FriendshipLevelUp:
                case TimelineEventType.FriendshipLevelUpPassive:
                case TimelineEventType.PartyMemberJoin:
                case TimelineEventType.PartyMemberLeave:
                case TimelineEventType.StampReceived: {
                        TimelineParam param = SearchParamByParamType(TimelineParamType.PlayerId);
                        if (param != null) {
                            playerData = PlayerMng.GetInstance().SearchPlayerByPlayerID(
                                param.Value, tlData_.SnapshotKey);
                            if (playerData == null) {
                                playerData = PlayerMng.GetInstance().SearchPlayerByPlayerID(
                                    param.Value, string.Empty);
                            }
                            if (playerData != null &&
                                playerData.FaceDataReceived && playerData.SnapshotReceived) {
                                isButtonUse = true;
                            }
                        }
                    }
                    break;
                // 敵キャラクタIDからアイテムIDを取得する
                case TimelineEventType.EnemyUseSkill:
                // For enemy events, the param value itself becomes the icon's item ID: EnemyName
                // in Battle mode, ActorId otherwise. The button is enabled whenever the param
                // exists.
                case TimelineEventType.EnemyInvalidSkill:
                case TimelineEventType.EnemyDamage:
                case TimelineEventType.EnemyAttack:
                case TimelineEventType.EnemyMiss:
                case TimelineEventType.EnemyHeal:
                case TimelineEventType.EnemyStatus:
                case TimelineEventType.EnemyRecover:
                case TimelineEventType.EnemyRevive:
                case TimelineEventType.EnemyEnhance:
                case TimelineEventType.EnemyHaste:
                case TimelineEventType.EnemyDelay:
                case TimelineEventType.EnemyCollectMiss:
                case TimelineEventType.EnemyCollectNone:
                case TimelineEventType.EnemyCollectExp:
                case TimelineEventType.EnemyCollectAddExp:
                case TimelineEventType.EnemyFlee:
                case TimelineEventType.EnemyFleeMiss:
                case TimelineEventType.EnemyCutOff:
                case TimelineEventType.EnemyDefeat: {
                        if (mode_ == Mode.Battle) {
                            TimelineParam param = SearchParamByParamType(TimelineParamType.EnemyName);
                            if (param != null) {
                                itemID = param.Value;
                                isButtonUse = true;
                            }
                        } else {
                            TimelineParam param = SearchParamByParamType(TimelineParamType.ActorId);
                            if (param != null) {
                                itemID = param.Value;
                                isButtonUse = true;
                            }
                        }
                    }
                    break;
                // Encounter events read EnemyName in both modes.
                case TimelineEventType.StartBattle:
                case TimelineEventType.MeetEnemy:
                case TimelineEventType.MeetEnemyMulti: {
                        TimelineParam param = SearchParamByParamType(TimelineParamType.EnemyName);
                        if (param != null) {
                            itemID = param.Value;
                            isButtonUse = true;
                        }
                    }
                    break;
                
                // アイテムIDを取得する
                case TimelineEventType.BuyItem:
                // A ResourceName param is used directly. Without one, the ItemName param is
                // converted through EquipmentData.GetStandardResourceName. With neither, itemID
                // stays null and the question mark below applies.
                case TimelineEventType.SellItem:
                case TimelineEventType.OfferItem:
                case TimelineEventType.ClaimItem:
                case TimelineEventType.AlchemyItem:
                case TimelineEventType.SynthesizeItem:
                case TimelineEventType.StrengthenItem:
                case TimelineEventType.DowngradeItem:
                case TimelineEventType.FuseItem:
                case TimelineEventType.FusionIngredient:
                case TimelineEventType.StartAlchemyItem:
                case TimelineEventType.StartSynthesizeItem:
                case TimelineEventType.StartStrengthenItem:
                case TimelineEventType.StartDowngradeItem:
                case TimelineEventType.GetItem:
                case TimelineEventType.AllyCollect:
                case TimelineEventType.EnemyCollect:
                case TimelineEventType.UseConsumableItem: {
                        TimelineParam param = SearchParamByParamType(TimelineParamType.ResourceName);
                        if (param != null) {
                            itemID = param.Value;
                            isButtonUse = true;
                        } else {
                            param = SearchParamByParamType(TimelineParamType.ItemName);
                            if (param != null) {
                                itemID = EquipmentData.GetStandardResourceName(param.Value);
                                isButtonUse = true;
                            }
                        }
                    }
                    break;
                // 情報系イベントはゲーム内イベントアイコン
                case TimelineEventType.StartFuseItem:
                // Information events show the fixed "info" item and never enable the icon button.
                case TimelineEventType.BeginCombat:
                case TimelineEventType.StartTurn:
                case TimelineEventType.WinBattle:
                case TimelineEventType.LoseBattle:
                case TimelineEventType.FleeBattle:
                case TimelineEventType.Continue:
                case TimelineEventType.ExceedTurnLimit:
                case TimelineEventType.NextFloor:
                case TimelineEventType.DungeonResult:
                    itemID = "info";
                    break;
                // イベントがない場合は何もしない
                case TimelineEventType.None:
                    // Leaves both player and item empty; the question-mark rule below also skips
                    // None, so the icon shows nothing.
                    break;
                // その他プレイヤーーIDを取得する
                default:
                    // If the previous player has the same non-empty ID and snapshot key as this
                    // data, it is reused without a PlayerMng lookup. Otherwise the search uses the
                    // data's own PlayerID.
                    if (iconPlayer_ != null && tlData_.PlayerID == iconPlayer_.PlayerID &&
                        !string.IsNullOrEmpty(tlData_.PlayerID) &&
                        tlData_.SnapshotKey == iconPlayer_.SnapshotKey) {
                        playerData = iconPlayer_;
                    } else if (!string.IsNullOrEmpty(tlData_.PlayerID)) {
                        playerData = PlayerMng.GetInstance().SearchPlayerByPlayerID(
                            tlData_.PlayerID, tlData_.SnapshotKey);
                        if (playerData == null) {
                            playerData = PlayerMng.GetInstance().SearchPlayerByPlayerID(
                                tlData_.PlayerID, string.Empty);
                        }
                    }
                    if (playerData != null &&
                        playerData.FaceDataReceived && playerData.SnapshotReceived) {
                        isButtonUse = true;
                    }
                    break;
            }
        }

        if (icon_ != null) {
            Vector3 pos;
            Vector2 size;
            Vector3 subPos;
            Vector2 subSize;

            // The icon is a square 0.75 row heights wide, centred 0.55 row heights in from the
            // left edge, at 0.3 of the depth range. With a height of 100 it is 75 by 75, centred
            // 55 in from the edge.
            pos = new Vector3(
                baseDispPos_.x + (baseDispSize_.x * -0.5f) + (baseDispSize_.y * FACE_ICON_DISP_OFS_RATIO_X),
                baseDispPos_.y + (baseDispSize_.y * FACE_ICON_DISP_OFS_RATIO_Y),
                baseDispPos_.z + (dispRangeZ_ * 0.3f));
            size = new Vector2(baseDispSize_.y * FACE_ICON_DISP_RATIO_X, baseDispSize_.y * FACE_ICON_DISP_RATIO_Y);

            // The sub-layer uses the same rectangle at a deeper z (0.5 of the range).
            subPos = new Vector3(
                baseDispPos_.x + (baseDispSize_.x * -0.5f) + (baseDispSize_.y * FACE_ICON_DISP_OFS_RATIO_X),
                baseDispPos_.y + (baseDispSize_.y * FACE_ICON_DISP_OFS_RATIO_Y),
                baseDispPos_.z + (dispRangeZ_ * 0.5f));
            subSize = size;

            // The button rectangle is copied before the weapon shift below, so a shifted weapon
            // image keeps its button at the unshifted position.
            Vector3 buttonPos = pos;
            Vector2 buttonSize = size;


            // Looked up in the local player's FriendshipLevels. It stays None for the local
            // player, when there is no player, or when the table has no entry for that ID.
            FriendshipLevel friendshipLevel = FriendshipLevel.None;
            PlayerData partyDummyPlayerData = PlayerMng.GetInstance().MyPlayer;
            if (playerData != null && partyDummyPlayerData != null && playerData.PlayerID != partyDummyPlayerData.PlayerID) {
                if (partyDummyPlayerData.FriendshipLevels.ContainsKey(playerData.PlayerID)) {
                    friendshipLevel = partyDummyPlayerData.FriendshipLevels[playerData.PlayerID];
                }
            }

            // アイコンが取得できない場合はクエスチョンを表示する
            if (tlData_ != null && tlData_.EventType != TimelineEventType.None) {
                // Applies only when an event is set. It covers a player found whose face has not
                // arrived, and events where neither a player nor an item was found.
                if ((playerData != null && playerData.FaceDataReceived == false) ||
                    (playerData == null && string.IsNullOrEmpty(itemID))) {
                    itemID = "question";
                }

            }
            // Weapon images move left by half the icon width and down by 0.3 of its height; for a
            // 75-wide icon that is -37.5 in x and -22.5 in y.
            if (EquipmentData.IsWeapon(itemID)) {
                pos.x += size.x * -0.5f;
                pos.y += size.y * -0.3f;
            }


            // When showing a player face rather than an item, the icon stays hidden until the face
            // data has been received.
            bool isDisp = isDisp_;
            if (string.IsNullOrEmpty(itemID) && playerData != null) {
                isDisp &= playerData.FaceDataReceived;
            }

            icon_.SetDisp(isDisp);
            icon_.SetOperate(isOperate_);
            icon_.SetGrayOut(isGrayOut_);
            icon_.SetHighlight(isHighlight_);
            icon_.SetHighlightType(highlightType_);

            // Face mode sets the player, medal and friendship level. The medal needs both the
            // medal flag and a friendship level other than None. Item mode clears all three so an
            // earlier face does not remain.
            if (string.IsNullOrEmpty(itemID)) {
                icon_.SetPlayerData(playerData);
                icon_.SetPlayerMedalUse(isPlayerMedalUse_ && (friendshipLevel != FriendshipLevel.None));
                icon_.SetPlayerFriendshipLevel(friendshipLevel);
            } else {
                icon_.SetPlayerData(null);
                icon_.SetPlayerMedalUse(false);
                icon_.SetPlayerFriendshipLevel(FriendshipLevel.None);
            }
            icon_.SetItemID(itemID);

            icon_.SetPos(pos);
            icon_.SetSize(size);
            icon_.SetSubPos(subPos);
            icon_.SetSubSize(subSize);
            icon_.SetButtonUse(isButtonUse);
            icon_.SetButtonPos(buttonPos);
            icon_.SetButtonSize(buttonSize);
            icon_.Update();
        }

        // Stored after the icon update so the getters and the next call's cache check see this
        // frame's result.
        iconPlayer_ = playerData;
        iconItemID_ = itemID;
    }

/*------------------------------------------------------------------------------------------------*/
    // スタンプを作成する
    private void CreateStamp(GameObject parentObj)
    {
        // A second ShopStockItemIcon used only to draw a stamp image.
        stamp_ = new ShopStockItemIcon(parentObj);
        solritor.Debug.Assert(stamp_ != null);
    }

/*------------------------------------------------------------------------------------------------*/
    // スタンプを破棄する
    private void DestroyStamp()
    {
        if (stamp_ != null) {
            stamp_.PreDestroy();
            stamp_ = null;
        }
    }

/*------------------------------------------------------------------------------------------------*/
    // スタンプ表示セットアップ
    private void SetupStampDisp()
    {
        string stampModelID = GetDispStampID();
        if (stamp_ != null) {
            Vector3 pos;
            Vector2 size;

            // Positioned from the right edge, 1.375 row heights in, at 0.2 of the depth range.
            // With a height of 100 and a right edge at 300, the centre is at 162.5.
            pos = new Vector3(
                baseDispPos_.x + (baseDispSize_.x * 0.5f) + (baseDispSize_.y * STAMP_ICON_DISP_OFS_RATIO_X),
                baseDispPos_.y + (baseDispSize_.y * STAMP_ICON_DISP_OFS_RATIO_Y),
                baseDispPos_.z + (dispRangeZ_ * 0.2f));
            size = new Vector2(
                baseDispSize_.y * STAMP_ICON_DISP_RATIO_X, baseDispSize_.y * STAMP_ICON_DISP_RATIO_Y);

            // Shown only when the current data names a stamp.
            stamp_.SetDisp(isDisp_ && !string.IsNullOrEmpty(stampModelID));
            stamp_.SetOperate(isOperate_);
            stamp_.SetGrayOut(isGrayOut_);
            stamp_.SetHighlight(isHighlight_);
            stamp_.SetHighlightType(highlightType_);
            stamp_.SetItemID(stampModelID);

            stamp_.SetPos(pos);
            stamp_.SetSize(size);
            stamp_.Update();
        }
    }

/*------------------------------------------------------------------------------------------------*/
    // 表示スタンプIDを返す
    private string GetDispStampID()
    {
        // Only StampReceived events with a StampId param produce an ID; every other case returns
        // null. SetupMessageDisp calls this too, to narrow the event text beside the stamp.
        string stampModelID = null;

        if (tlData_ != null) {
            switch (tlData_.EventType) {
                case TimelineEventType.StampReceived: {
                        TimelineParam param = SearchParamByParamType(TimelineParamType.StampId);
                        if (param != null) {
                            stampModelID = param.Value;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        return stampModelID;
    }

/*------------------------------------------------------------------------------------------------*/
    // ボタンを作成する
    private void CreateButton(GameObject parentObj)
    {
        // Layout for the button is given as the whole row rectangle plus position and size ratios,
        // applied in SetupButtonDisp.
        button_ = new ShopStockItemButton(parentObj);
        solritor.Debug.Assert(button_ != null);
    }

/*------------------------------------------------------------------------------------------------*/
    // ボタンを破棄する
    private void DestroyButton()
    {
        if (button_ != null) {
            button_.PreDestroy();
            button_ = null;
        }
    }

/*------------------------------------------------------------------------------------------------*/
    // ボタン表示セットアップ
    private void SetupButtonDisp()
    {
        if (button_ != null) {
            // isButtonUse_ gates both display and input of the whole button part; isButtonOperate_
            // then applies only to DECIDE.
            button_.SetDisp(isDisp_ && isButtonUse_);
            button_.SetOperate(isOperate_ && isButtonUse_);
            button_.SetButtonOperate(ShopStockItemButton.BTN_ID.DECIDE, isButtonOperate_);
            button_.SetButtonPosRatio(ShopStockItemButton.BTN_ID.DECIDE, buttonPosRatio_);
            button_.SetButtonSizeRatio(ShopStockItemButton.BTN_ID.DECIDE, buttonSizeRatio_);
            button_.SetButtonType(ShopStockItemButton.BTN_ID.DECIDE, buttonType_);
            button_.SetButtonText(ShopStockItemButton.BTN_ID.DECIDE, buttonText_);
            // The button receives the base rectangle and depth and positions itself from the
            // ratios set above.
            button_.SetDispPos(baseDispPos_);
            button_.SetDispSize(baseDispSize_);
            button_.SetDispRangeZ(dispRangeZ_);
            button_.Update();
        }
    }

/*------------------------------------------------------------------------------------------------*/
    // アクターを作成する
    private void CreateActor()
    {
        actor_ = new TimelineActor();
        solritor.Debug.Assert(actor_ != null);

        // The status display is created under parentObj_, which must already be set.
        actor_.GetStatusDisplay().CreateDisp(0, parentObj_);
    }

/*------------------------------------------------------------------------------------------------*/
    // アクターを破棄する
    private void DestroyActor()
    {
        if (actor_ != null) {
            actor_.GetStatusDisplay().DestroyDisp();
            actor_ = null;
        }
    }

/*------------------------------------------------------------------------------------------------*/
    // アクター状態表示セットアップ
    private void SetupActorDisp()
    {
        if (actor_ != null) {
            // Read each call, so a resolution or DPI change affects the status size on the next
            // Update.
            float resRatio = GameConst.GetResolutionRatio();
            float dpiRatio = GameConst.GetDpiRatio();

            // Statuses are reloaded only while the row is displayed. A hidden row keeps its old
            // statuses until it is shown again.
            if (isDisp_) {
                IList addStatusList = null;
                if (tlData_ != null) {
                    TimelineParam param = SearchParamByParamType(TimelineParamType.StatusList);
                    if (param != null) {
                        // A StatusList param whose value is not an IList yields null, which clears
                        // the statuses like an absent list.
                        addStatusList = param.ValueObject as IList;
                    }
                }
                // A reference change, including one to null, clears the actor's statuses before
                // any are added.
                if (addStatusList != msgStatusList_) {
                    actor_.GetBattleStatus().ClearStatuses(null);
                    if (addStatusList != null) {
                        // Each element must be an IDictionary to be parsed; other entries are
                        // skipped. Every status is marked 2D and attached to parentObj_ so it
                        // follows the row.
                        foreach (var networkElement in addStatusList) {
                            var networkStatus = networkElement as IDictionary;
                            if (networkStatus != null) {
                                var status = new StatusInfo();
                                status.ParseProgressData(networkStatus);
                                status.IsDisp2D = true;
                                status.IsConnectToParentObj = true;
                                status.ParentObj = parentObj_;
                                actor_.GetBattleStatus().AddStatus(status);
                            }
                        }
                    }
                    msgStatusList_ = addStatusList;
                }
            }

            actor_.GetStatusDisplay().SetDisp(isDisp_);
            // Placed 1.3 row heights in from the left edge and 0.45 row heights below centre, at
            // 0.7 of the depth range.
            actor_.GetStatusDisplay().SetDispPos(new Vector3(
                baseDispPos_.x + (baseDispSize_.x * -0.5f) + (baseDispSize_.y * STATUS_ICON_DISP_OFS_RATIO_X),
                baseDispPos_.y + (baseDispSize_.y * STATUS_ICON_DISP_OFS_RATIO_Y),
                baseDispPos_.z + (dispRangeZ_ * 0.7f)));
            // Size does not follow the row: 128 / resRatio * dpiRatio, so with resRatio 2 and
            // dpiRatio 1 the box is 64 square and the icon scale is 0.5.
            actor_.GetStatusDisplay().SetDispSize(new Vector2(
                LOADING_ICON_RES_SIZE_Y / resRatio * dpiRatio,
                LOADING_ICON_RES_SIZE_Y / resRatio * dpiRatio));
            actor_.GetStatusDisplay().SetIconScale(1.0f / resRatio * dpiRatio);
            actor_.GetStatusDisplay().Update(actor_);
        }
    }

/*------------------------------------------------------------------------------------------------*/
    // メッセージ表示セットアップ
    private void SetupMessageDisp()
    {
        UIMessageCtrl msgCtrl = msgCtrl_;
        if (msgCtrl == null) {
            return;
        }

        // The message is drawn in unscaled units and shrunk by this factor; a 96-high row gives 96
        // / 144 ≈ 0.667.
        float size = baseDispSize_.y / MSG_RES_SIZE_Y;
        // The text area is centred between the margins. It is shifted right by (1.3 - 0.6) / 2 =
        // 0.35 row heights, which is 35 for a height of 100, at 0.9 of the depth range so it lies
        // in front of the other parts.
        Vector3 pos = new Vector3(
            baseDispPos_.x + (baseDispSize_.y * (MSG_DISP_MARGIN_RATIO_LX - MSG_DISP_MARGIN_RATIO_RX) * 0.5f),
            baseDispPos_.y,
            baseDispPos_.z + (dispRangeZ_ * 0.9f));
        Vector3 scale = new Vector3(size, size, 1.0f);

        Vector2 viewSize;
        // Canvas width in unscaled units is (width - 1.9 row heights) / scale. For example, a
        // width of 600 and a height of 96 give (600 - 182.4) / 0.667 ≈ 626.4, while the height
        // stays 112.
        viewSize.x = (baseDispSize_.x - (baseDispSize_.y * (MSG_DISP_MARGIN_RATIO_LX + MSG_DISP_MARGIN_RATIO_RX))) / size;
        viewSize.y = MSG_DISP_SIZE_Y;

        Vector2 stampMsgSize;
        // Since scale is height / 144, the stamp always takes 1.5 * 144 = 216 unscaled units, plus
        // 16 padding. In the example above the event text may use 626.4 - 232 = 394.4 when a stamp
        // is shown.
        stampMsgSize.x = viewSize.x - ((baseDispSize_.y * STAMP_ICON_DISP_RATIO_X / size) + MSG_DISP_PADD);
        stampMsgSize.y = viewSize.y;

        bool visibleStamp = !(string.IsNullOrEmpty(GetDispStampID()));

        // Resolves the player named by the data's own PlayerID, under its snapshot key and then an
        // empty key. It drives the default case below and the redraw check.
        PlayerData player = null;
        if (tlData_ != null && !string.IsNullOrEmpty(tlData_.PlayerID)) {
            if (mode_ == Mode.Battle) {
                player = PlayerMng.GetInstance().SearchPlayerByPlayerID(
                    tlData_.PlayerID, tlData_.SnapshotKey);
                if (player == null) {
                    player = PlayerMng.GetInstance().SearchPlayerByPlayerID(
                        tlData_.PlayerID, string.Empty);
                }
            } else {
                player = PlayerMng.GetInstance().SearchPlayerByPlayerID(
                    tlData_.PlayerID, tlData_.SnapshotKey);
                if (player == null) {
                    player = PlayerMng.GetInstance().SearchPlayerByPlayerID(
                        tlData_.PlayerID, string.Empty);
                }
            }
        }

        // Name, HP pair and source actor for the header lines; they stay empty or zero when the
        // event has no actor.
        string activityName = null;
        PlayerData activityPlayer = null;
        EnemyData activityEnemy = null;
        int activityHp = 0;
        int activityMaxHp = 0;
        bool isDispHpMp = false;

        if (tlData_ != null) {
            switch (tlData_.EventType) {
                // In Battle mode an ally's name comes from the PlayerName param. HP is read from
                // the party player's battle power, with a fallback to a global lookup under an
                // empty key. In Timeline mode the name comes from the player found by ActorId, and
                // HP from the CurrentHp and MaxHp params.
                case TimelineEventType.BattleStartStatus:
                case TimelineEventType.AllyUseSkill:
                case TimelineEventType.AllyInvalidSkill:
                case TimelineEventType.AllyDamage:
                case TimelineEventType.AllyAttack:
                case TimelineEventType.AllyMiss:
                case TimelineEventType.AllyHeal:
                case TimelineEventType.AllyStatus:
                case TimelineEventType.AllyRecover:
                case TimelineEventType.AllyRevive:
                case TimelineEventType.AllyEnhance:
                case TimelineEventType.AllyHaste:
                case TimelineEventType.AllyDelay:
                case TimelineEventType.AllyCollect:
                case TimelineEventType.AllyCollectMiss:
                case TimelineEventType.AllyCollectNone:
                case TimelineEventType.AllyCollectExp:
                case TimelineEventType.AllyCollectAddExp:
                case TimelineEventType.AllyFlee:
                case TimelineEventType.AllyFleeMiss:
                case TimelineEventType.AllyCutOff:
                case TimelineEventType.AllyDefeat:
                case TimelineEventType.Steal: {
                        if (mode_ == Mode.Battle) {
                            activityName = GetParamTypeText(TimelineParamType.PlayerName);
                            TimelineParam param;
                            param = SearchParamByParamType(TimelineParamType.PlayerId);
                            if (param != null) {
                                activityPlayer = PlayerMng.GetInstance().PartyPlayers.SearchPlayerByPlayerID(
                                    param.Value, tlData_.SnapshotKey);
                                if (activityPlayer == null) {
                                    activityPlayer = PlayerMng.GetInstance().SearchPlayerByPlayerID(
                                        param.Value, string.Empty);
                                }
                                if (activityPlayer != null) {
                                    activityHp = activityPlayer.GetBattlePower().Hp;
                                    activityMaxHp = activityPlayer.GetBattlePower().MaxHp;
                                }
                            }
                        } else {
                            TimelineParam param;
                            param = SearchParamByParamType(TimelineParamType.ActorId);
                            if (param != null) {
                                activityPlayer = PlayerMng.GetInstance().SearchPlayerByPlayerID(
                                    param.Value, tlData_.SnapshotKey);
                                if (activityPlayer == null) {
                                    activityPlayer = PlayerMng.GetInstance().SearchPlayerByPlayerID(
                                        param.Value, string.Empty);
                                }
                                if (activityPlayer != null) {
                                    activityName = activityPlayer.Name;
                                }
                            }
                            param = SearchParamByParamType(TimelineParamType.CurrentHp);
                            if (param != null) {
                                // Parsed as float and truncated, so "12.7" becomes 12; float.Parse
                                // throws on a value that is not numeric.
                                activityHp = (int)float.Parse(param.Value);
                            }
                            param = SearchParamByParamType(TimelineParamType.MaxHp);
                            if (param != null) {
                                activityMaxHp = (int)float.Parse(param.Value);
                            }
                        }
                        // Set whether or not any HP was found, so these events show "0/0" when
                        // values are missing, unless the date is shown instead.
                        isDispHpMp = true;
                    }
                    break;
                case TimelineEventType.EnemyUseSkill:
                case TimelineEventType.EnemyInvalidSkill:
                case TimelineEventType.EnemyDamage:
                case TimelineEventType.EnemyAttack:
                case TimelineEventType.EnemyMiss:
                case TimelineEventType.EnemyHeal:
                case TimelineEventType.EnemyStatus:
                case TimelineEventType.EnemyRecover:
                case TimelineEventType.EnemyRevive:
                case TimelineEventType.EnemyEnhance:
                case TimelineEventType.EnemyHaste:
                case TimelineEventType.EnemyDelay:
                case TimelineEventType.EnemyCollect:
                case TimelineEventType.EnemyCollectMiss:
                case TimelineEventType.EnemyCollectNone:
                case TimelineEventType.EnemyCollectExp:
                case TimelineEventType.EnemyCollectAddExp:
                case TimelineEventType.EnemyFlee:
                case TimelineEventType.EnemyFleeMiss:
                case TimelineEventType.EnemyCutOff:
                case TimelineEventType.EnemyDefeat: {
                        // In Battle mode an enemy is fetched from BattleMng by the integer in
                        // EnemyIndex, and its HP comes from its battle power. In Timeline mode the
                        // name is the "MES_" text entry for the ActorId, and HP comes from params.
                        if (mode_ == Mode.Battle) {
                            activityName = GetParamTypeText(TimelineParamType.EnemyName);
                            TimelineParam param;
                            param = SearchParamByParamType(TimelineParamType.EnemyIndex);
                            if (param != null) {
                                activityEnemy = (EnemyData)BattleMng.GetInstance().GetEnemyPartyActor(int.Parse(param.Value));
                                if (activityEnemy != null) {
                                    activityHp = activityEnemy.GetBattlePower().Hp;
                                    activityMaxHp = activityEnemy.GetBattlePower().MaxHp;
                                }
                            }
                        } else {
                            TimelineParam param;
                            param = SearchParamByParamType(TimelineParamType.ActorId);
                            if (param != null) {
                                string enemyID = param.Value;
                                activityName = TextMng.GetTextObj("MES_" + enemyID).GetDispText(0);
                            }
                            param = SearchParamByParamType(TimelineParamType.CurrentHp);
                            if (param != null) {
                                activityHp = (int)float.Parse(param.Value);
                            }
                            param = SearchParamByParamType(TimelineParamType.MaxHp);
                            if (param != null) {
                                activityMaxHp = (int)float.Parse(param.Value);
                            }
                        }
                        isDispHpMp = true;
                    }
                    break;
                // These events get no actor name and no HP line; only the event text and sub-event
                // symbol can appear.
                case TimelineEventType.FusionIngredient:
                case TimelineEventType.StartBattle:
                case TimelineEventType.MeetEnemy:
                case TimelineEventType.MeetEnemyMulti:
                case TimelineEventType.BeginCombat:
                case TimelineEventType.StartTurn:
                case TimelineEventType.WinBattle:
                case TimelineEventType.LoseBattle:
                case TimelineEventType.FleeBattle:
                case TimelineEventType.Continue:
                case TimelineEventType.ExceedTurnLimit:
                case TimelineEventType.NextFloor:
                case TimelineEventType.DungeonResult:
                case TimelineEventType.PartyMemberJoin:
                case TimelineEventType.PartyMemberLeave:
                case TimelineEventType.UseConsumableItem:
                    break;
                case TimelineEventType.None:
                    break;
                // Any other event names the player resolved from PlayerID, if one was found.
                default:
                    if (player != null) {
                        activityName = player.Name;
                        activityPlayer = player;
                    }
                    break;
            }
        }

        // The message canvas is rebuilt only once loading has reached PlayerLoading or later
        // (LoadState order matters here) and something it depends on changed: the timeline data,
        // the resolved player, the actor name or the canvas size; isRedraw_ forces a rebuild
        // once timeline data is set. Without this cache the font would be cleared and redrawn every frame.
        if (((loadState_ >= LoadState.PlayerLoading) &&
            ((tlData_ != null && tlData_ != msgTlData_) ||
            (tlData_ != null && player != null && player != msgPlayer_) ||
            (activityName != msgActorName_) ||
            !viewSize.Equals(msgCanvasSize_))) ||
            (isRedraw_ && tlData_ != null)) {

            // The builder is reused for each line by resetting its length.
            System.Text.StringBuilder strBuf = new System.Text.StringBuilder();
            solritor.Font font = msgCtrl.GetMessage().GetFont();
            // Clears everything drawn before, so each rebuild must redraw all lines.
            font.ClearDraw();
            Vector2 strSize;

            //-------------------
            if (!string.IsNullOrEmpty(activityName)) {
                // The actor name is cut to fit 70% of the canvas width and drawn from the top-left
                // corner of the canvas, which is centred on the origin.
                strSize = font.GetStringDrawSize(activityName);
                string checkedStr = TimelineDataHelper.GetSizeReducedString(
                    activityName, strSize.x, viewSize.x * 0.7f);
                strSize = font.GetStringDrawSize(checkedStr);
                font.DrawString(checkedStr, viewSize * -0.5f, true);
            }

            //-------------------
            strBuf.Length = 0;
            // The size tag wraps the right-hand info line; whatever goes between the tags, the
            // line is cut to 28% of the canvas width.
            strBuf.Append("<size=87.5>");
            // The date takes priority, so HP is hidden whenever date display is on.
            if (isDateTimeDisp_) {
                // tlData_ is non-null here; the redraw condition guarantees that, including when
                // isRedraw_ is set.
                strBuf.Append(TimelineDataHelper.GetDateTimeDispString(tlData_.Date));
            } else if (isDispHpMp) {
                // Negative HP is shown as 0, for example "-5/100" becomes "0/100"; the maximum is
                // printed as parsed.
                strBuf.Append(Mathf.Max(activityHp, 0));
                strBuf.Append("/");
                strBuf.Append(activityMaxHp);
            }
            strBuf.Append("</size>");
            if (strBuf.Length > 0) {
                string dispMsg = strBuf.ToString();
                strSize = font.GetStringDrawSize(dispMsg);
                string checkedMsg = TimelineDataHelper.GetSizeReducedString(
                    dispMsg, strSize.x, viewSize.x * 0.28f);
                strSize = font.GetStringDrawSize(checkedMsg);
                // Right-aligned: x is the right edge minus the text width, and y sits just below
                // the bottom edge by a fifth of the text height.
                font.DrawString(checkedMsg, new Vector2(
                    viewSize.x * 0.5f - (strSize.x), viewSize.y * -0.5f + (strSize.y * -0.2f)), true);
            }

            //-------------------
            strBuf.Length = 0;
            // The event line is drawn one pitch (40) below the name line. It is cut to the
            // narrower stamp width when a stamp is shown, so the text does not run under it.
            if (tlData_.EventType != TimelineEventType.None) {
                strBuf.Append(TimelineDataHelper.GetEventDispString(tlData_));
            }
            if (strBuf.Length > 0) {
                string dispMsg = strBuf.ToString();
                strSize = font.GetStringDrawSize(dispMsg);
                string checkedMsg = TimelineDataHelper.GetSizeReducedString(
                    dispMsg, strSize.x, visibleStamp ? stampMsgSize.x : viewSize.x);
                strSize = font.GetStringDrawSize(checkedMsg);
                font.DrawString(checkedMsg, viewSize * -0.5f + new Vector2(0.0f, g_msgPitch.y), true);
            }

            //-------------------
            if (tlData_.SubEventNum > 0) {
                // Any sub-events add a symbol text drawn at the right edge and centred vertically.
                // Its measured height is scaled by 64 / 40 before centring.
                strBuf.Length = 0;
                strBuf.Append(TextMng.GetTextObj("MES_Timeline_SubEventSymbol").GetDispText(0));

                if (strBuf.Length > 0) {
                    string dispMsg = strBuf.ToString();
                    strSize = font.GetStringDrawSize(dispMsg);
                    strSize.y *= 64.0f / g_msgPitch.y;
                    font.DrawString(dispMsg, new Vector2(
                        viewSize.x * 0.5f, -strSize.y * 0.5f), true);
                }
            }

            // Records what was drawn so the next frame can skip the rebuild; the forced redraw
            // request is consumed here.
            msgTlData_ = tlData_;
            msgPlayer_ = player;
            msgActorName_ = activityName;
            msgCanvasSize_ = viewSize;
            isRedraw_ = false;
        }

        // Hidden in None and TimelineLoading, and shown from PlayerLoading on; this relies on the
        // declaration order of LoadState.
        bool isDisp = isDisp_ && (loadState_ >= LoadState.PlayerLoading);
        msgCtrl.SetEnable(true);
        msgCtrl.SetDisp(isDisp);
        msgCtrl.SetPos(pos);
        msgCtrl.SetScale(scale);
        // Vertex colour follows the same gray-out and highlight rule as the window background, so
        // text and background dim together.
        msgCtrl.SetVertexColor(ShopPartsBase.GetBaseColor(isGrayOut_, isHighlight_, highlightType_));
    }

/*------------------------------------------------------------------------------------------------*/
    // イベントパラメータを検索する
    private TimelineParam SearchParamByParamType(TimelineParamType paramType, int index = 0)
    {
        // Returns the param at the given zero-based position among those of the requested type,
        // scanning the first ParamNum entries. For example, with index 1 it returns the second
        // match. It returns null when there is no data, no params or too few matches.
        if (tlData_ == null) {
            return null;
        }
        if (tlData_.Params == null) {
            return null;
        }
        int targetIndex = 0;
        for (int i=0; i<tlData_.ParamNum; ++i) {
            if (tlData_.Params[i].ParamType == paramType) {
                if (targetIndex == index) {
                    return tlData_.Params[i];
                }
                ++targetIndex;
            }
        }
        return null;
    }

/*------------------------------------------------------------------------------------------------*/
    // パラメータ挿入用文字列を取得する
    private string GetParamTypeText(TimelineParamType paramType, int index = 0)
    {
        // Returns an empty string rather than null when the param is missing, so callers can use
        // the result directly as text.
        TimelineParam param = SearchParamByParamType(paramType, index);
        if (param == null) {
            return string.Empty;
        }
        return TimelineDataHelper.GetTimelineParamText(param);
    }

/*------------------------------------------------------------------------------------------------*/
    // パラメータの数を取得する
    private int GetParamNumByParamType(TimelineParamType paramType)
    {
        // Counts params of the given type over the first ParamNum entries; it returns 0 when there
        // is no data or no params.
        if (tlData_ == null) {
            return 0;
        }
        if (tlData_.Params == null) {
            return 0;
        }
        int searchNum = 0;
        for (int i=0; i<tlData_.ParamNum; ++i) {
            if (tlData_.Params[i].ParamType == paramType) {
                ++searchNum;
            }
        }
        return searchNum;
    }

/*------------------------------------------------------------------------------------------------*/
    // パラメータ文字列をプリセットに設定する
    private void SetParamMessageToPresetText(int presetNo, TimelineParamType paramType)
    {
        // Fills the given preset slot of the tag parser with the param's text, or with an empty
        // string when the param is absent.
        parser_.SetPresetText(presetNo, GetParamTypeText(paramType));
    }

/*------------------------------------------------------------------------------------------------*/
    // テキストタグパーサを作成する
    private void CreateTagParser()
    {
        // Released by DestroyTagParser in Term, where PreDestroy is called before the field is
        // nulled.
        parser_ = new TextTagParser();
        solritor.Debug.Assert(parser_ != null);
    }

/*------------------------------------------------------------------------------------------------*/
    // テキストタグパーサを破棄する
    private void DestroyTagParser()
    {
        if (parser_ != null) {
            parser_.PreDestroy();
            parser_ = null;
        }
    }

    //================================================================================================*/
    /// <summary>
    /// ロード状態
    /// </summary>
    private enum LoadState : int {
        /// <summary>
        /// The order is significant: SetupMessageDisp tests loadState_ &gt;= PlayerLoading, so a
        /// new state placed before PlayerLoading would hide the message. Num only counts the
        /// states.
        /// </summary>
        None,
        TimelineLoading,
        PlayerLoading,
        Completed,
        Num
    };

    /// <summary>
    /// Chosen by the owner through SetMode; Battle changes which params are read and marks the load
    /// state complete. Num only counts the modes.
    /// </summary>
    public enum Mode : int {
        Timeline,
        Battle,
        Num
    };
}

}
