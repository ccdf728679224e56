/*
 * Drives a battle overlay with a skip button, an AI button, a text label on each and a separately
 * placed turn-number message. The constructor registers three static build lists with the UIMng
 * singleton and looks up the created controls by name; PreDestroy must be called to delete them
 * again. Callers set target sizes, the turn position, size and number, then call Update each
 * frame, which recomputes every control's position and size from the screen resolution and redraws
 * text only when its canvas shape or the turn number changes. Visibility and input are always the
 * menu-level flag ANDed with the per-button flag.
 */
namespace Pelrania {
public class BattleMenu : BattlePartsBase
{
    //====================================================
    // 定数
    //====================================================
    //--------------------------------------------------------
    // ボタン
    //--------------------------------------------------------
    private const float BTN_POS_Z = -16.25f;
    /// <summary>
    /// Labels and the turn text use z values offset from BTN_POS_Z, so each layer gets its own
    /// depth.
    /// </summary>
    private const float MSG_POS_Z = -16.27f;
    private const float TURN_MSG_POS_Z = -18.77f;

    /// <summary>
    /// Margins and sizes are reference pixels; the layout methods divide them by the resolution
    /// ratio and multiply by the DPI ratio.
    /// </summary>
    private const float BTN_OUTSIDE_MARGIN_X = 16.0f;
	private const float BTN_OUTSIDE_MARGIN_Y = 8.0f;
	private const float BTN_INSIDE_MARGIN_X = 32.0f;
    private const float BTN_DISP_SIZE_Y = 48.0f;
	/// <summary>
	/// The skip and AI fractions sum to 1 and cap each label's width as a share of the screen width
	/// (see GetMessageSuitableDispSize).
	/// </summary>
	private const float SKIP_BTN_DISP_RATIO_MAX_X = 7.0f / 16.0f;
	private const float AI_BTN_DISP_RATIO_MAX_X = 9.0f / 16.0f;
    //--------------------------------------------------------
    // メッセージ
    //--------------------------------------------------------
    private const float MSG_RES_SIZE_Y = 56.0f;
    /// <summary>
    /// Divisor for the turn text scale, and also the horizontal padding added to each button's
    /// width in GetButtonSuitableDispSize.
    /// </summary>
    private const float TURN_MSG_RES_SIZE_Y = 64.0f;

	//--------------------------------------------------------
	private static UnityEngine.Color		g_btnColor = new UnityEngine.Color(1,1,1,0.75f);
	/// <summary>
	/// Entries are indexed by BTN_ID (0 is SKIP, 1 is AI); Init looks up controls by this index, so
	/// the order must match the enum and g_msgInfoList.
	/// </summary>
	private static UIWindowButtonBuildInfo[]		g_infoList = new UIWindowButtonBuildInfo[] {
		new UIWindowButtonBuildInfo("WinBMSk"	, UnityEngine.Vector3.zero, UnityEngine.Vector2.zero	, GameConst.CommonNegativeButtonUvs, true, 0, 1, 0, "common/button_01", string.Empty),
		new UIWindowButtonBuildInfo("WinBMAI"	, UnityEngine.Vector3.zero, UnityEngine.Vector2.zero	, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 0, "common/button_01", string.Empty),
	};

    //--------------------------------------------------------
    private static UnityEngine.Color		g_msgColor = UnityEngine.Color.white;    // 表示テキスト色
    /// <summary>
    /// One label per button in BTN_ID order; each dispString_ is measured to size its button and is
    /// shortened to fit in SetupMessageDisp.
    /// </summary>
    private static UIMessageBuildInfo[]		g_msgInfoList = new UIMessageBuildInfo[]
    {
		new UIMessageBuildInfo	("MsgBMSk"
								, UnityEngine.Vector3.zero			// position
								, UnityEngine.Vector2.one			// size
								, "MES_Battle_Menu_Skip"			// テキストラベル名
								, TextMng.TextSetID.Game),		// テキストセットID
		new UIMessageBuildInfo	("MsgBMAI"
								, UnityEngine.Vector3.zero			// position
								, UnityEngine.Vector2.one			// size
								, "MES_Battle_Menu_AI"			// テキストラベル名
								, TextMng.TextSetID.Game),		// テキストセットID
	};

	//--------------------------------------------------------
	private static UnityEngine.Color		g_turnMsgColor = GameConst.HOME_MSG_COLOR;
	/// <summary>
	/// Has no text label; SetupTurnMessageDisp builds the string at runtime and draws it straight
	/// through the font.
	/// </summary>
	private static UIMessageBuildInfo[]		g_turnMsgInfoList = new UIMessageBuildInfo[] {
		new UIMessageBuildInfo	("MsgBMTN"
								, UnityEngine.Vector3.zero			// position
								, UnityEngine.Vector2.one			// size
								, (string)null),
	};

	//--------------------------------------------------------
	public enum BTN_ID
	{
		SKIP,
		AI,

		/// <summary>
		/// NUM is the button count and the size of btnInfoes_; an id of NUM is not a valid index
		/// for the per-button setters.
		/// </summary>
		NUM,
	}

    //--------------------------------------------------------
    private UIMessageCtrl           msgCtrl_;           // メッセージ操作クラス

    //--------------------------------------------------------
    private TextTagParser           parser_;

    //--------------------------------------------------------
    private BtnInfo[]				btnInfoes_;             // ボタン管理情報
	/// <summary>
	/// Only y is read: a positive height overrides the default button height, and zero keeps the
	/// default.
	/// </summary>
	private UnityEngine.Vector2		btnTargetSize_;			// ボタンの目標表示サイズ

	//--------------------------------------------------------
	private UnityEngine.Vector3		turnDispPos_;			// ターンメッセージの目標表示座標
	/// <summary>
	/// Its height sets the turn text scale and its shape decides when the text is redrawn.
	/// </summary>
	private UnityEngine.Vector2		turnDispSize_;			// ターンメッセージの目標表示サイズ
	/// <summary>
	/// Zero-based; the text shows turnNum_ + 1.
	/// </summary>
	private int						turnNum_;

	//--------------------------------------------------------
	private UnityEngine.Vector2		msgCanvasSize_;			// メッセージキャンバスサイズ
	/// <summary>
	/// Together with msgCanvasSize_, caches what was last drawn so the turn text is rebuilt only
	/// when one of them changes.
	/// </summary>
	private int						msgTurnNum_;			// ターンメッセージの表示番号


	//--------------------------------------------------------
    public BattleMenu()
    {
        // Registers the UI lists with UIMng at construction.
        Init();
    }
    public void PreDestroy()
    {
        // Unregisters the UI lists; afterwards btnInfoes_ is null, so the button methods do
        // nothing.
        Term();
    }
	//--------------------------------------------------------
	public void Update()
	{
		// Buttons are sized from msgDrawSize as last stored, so a label shortened by
		// SetupMessageDisp resizes its button only on the next Update.
		SetupButtonDisp();
		SetupMessageDisp();
		SetupTurnMessageDisp();
    }
	//--------------------------------------------------------
	public void SetUIEnable(bool isUIEnable)
	{
		// ボタン
		if (btnInfoes_ != null)
		{
			// SetupButtonDisp and SetupMessageDisp call SetEnable(true) on every Update, so
			// disabling here lasts only until the next Update.
			for (int ii = 0; ii < (int)BTN_ID.NUM; ++ii)
			{
				UIWindowButtonCtrl				btnCtrl = (btnInfoes_[ii].btnCtrl);
				if (btnCtrl != null)
				{
					btnCtrl.SetEnable(isUIEnable);
				}
				UIMessageCtrl					msgCtrl = (btnInfoes_[ii].msgCtrl);
				if (msgCtrl != null)
				{
					msgCtrl.SetEnable(isUIEnable);
				}
			}
		}
		// メッセージ
		if (msgCtrl_ != null)
		{
			msgCtrl_.SetEnable(isUIEnable);
		}
	}
	//--------------------------------------------------------
	public override void SetDisp(bool isDisp)
	{
		SetDisp(isDisp, false);
	}
	//--------------------------------------------------------
	public override void SetDisp(bool isDisp, bool isImmediately)
	{
		isDisp_ = isDisp;
		// ボタン
		if (btnInfoes_ != null)
		{
			for (int ii = 0; ii < (int)BTN_ID.NUM; ++ii)
			{
				UIWindowButtonCtrl					btnCtrl = (btnInfoes_[ii].btnCtrl);
				if (btnCtrl != null)
				{
					// A button shows only if both the menu and its own flag are set; unlike
					// Update, this path passes isImmediately through to the control.
					btnCtrl.SetDisp(this.isDisp_ && btnInfoes_[ii].isDisp, isImmediately);
				}
				UIMessageCtrl					msgCtrl = (btnInfoes_[ii].msgCtrl);
				if (msgCtrl != null)
				{
					msgCtrl.SetDisp(this.isDisp_ && btnInfoes_[ii].isDisp, isImmediately);
				}
			}
		}
		// メッセージ
		if (msgCtrl_ != null)
		{
			// The turn message follows only the menu flag.
			msgCtrl_.SetDisp(isDisp_, isImmediately);
		}
	}
	//--------------------------------------------------------
	public bool IsOperating()
	{
		if (btnInfoes_ != null)
		{
			// True as soon as any found button controller reports it is operating.
			for (int ii = 0; ii < (int)BTN_ID.NUM; ++ii)
			{
				UIWindowButtonCtrl				btnCtrl = (btnInfoes_[ii].btnCtrl);
				if (btnCtrl != null && btnCtrl.IsOperating())
				{
					return true;
				}
			}
		}
		return false;
	}
	//--------------------------------------------------------
	public void ResetAllButton()
	{
		if (btnInfoes_ != null)
		{
			for (int ii = 0; ii < (int)BTN_ID.NUM; ++ii)
			{
				UIWindowButtonCtrl		btnCtrl = btnInfoes_[ii].btnCtrl;
				if (btnCtrl != null)
				{
					btnCtrl.Reset();
				}
			}
		}
	}
	//--------------------------------------------------------
	public void	SetButtonDisp(BTN_ID id, bool isDisp)
	{
		if (btnInfoes_ != null)
		{
			// Only stores the flag; it reaches the control on the next Update or SetDisp call. id
			// must be SKIP or AI.
			btnInfoes_[(int)id].isDisp	  = isDisp;
		}
	}
	//--------------------------------------------------------
	public void	SetButtonOperate(BTN_ID id, bool isOperate)
	{
		if (btnInfoes_ != null)
		{
			// Combined with isOperate_ in SetupButtonDisp to decide whether the control takes
			// input.
			btnInfoes_[(int)id].isOperate = isOperate;
		}
	}
	//--------------------------------------------------------
	public bool	IsButtonDecide(BTN_ID id)
	{
		if (btnInfoes_ != null)
		{
			UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
			// False when the controller was not found or the menu has been terminated.
			if (btnCtrl != null && btnCtrl.IsDecide()) return true;
		}
		return false;
	}
	//--------------------------------------------------------
	public void			SetButtonTargetSize(UnityEngine.Vector2 btnTargetSize)
	{
		btnTargetSize_ = btnTargetSize;
	}
	//--------------------------------------------------------
	public void SetTurnDispPos(UnityEngine.Vector3 turnDispPos)
	{
		turnDispPos_ = turnDispPos;
	}
	//--------------------------------------------------------
	public void SetTurnDispSize(UnityEngine.Vector2 turnDispSize)
	{
		turnDispSize_ = turnDispSize;
	}
	//--------------------------------------------------------
	public void SetTurnNum(int turnNum)
	{
		turnNum_ = turnNum;
	}


	//--------------------------------------------------------
	// 初期化
	private void Init()
	{
		// The menu starts hidden, unlike the base default, until SetDisp(true) is called.
		isDisp_			= false;
		isOperate_		= true;
		btnInfoes_		= new BtnInfo[(int)BTN_ID.NUM];
		for (int ii = 0; ii < (int)BTN_ID.NUM; ++ii)
		{
			// Each button starts visible and operable on its own, so the menu-level flags decide.
			btnInfoes_[ii] = new BtnInfo(true, true, false);
		}

		UIMng							uiMng = UIMng.GetInstance();
		// The lists must be registered before SearchControlByName can find their controls.
		uiMng.AddWindowButtonList(g_infoList);
		uiMng.AddMessageList(g_msgInfoList);
		for (int ii = 0; ii < (int)BTN_ID.NUM; ++ii)
		{
			// ボタン
			btnInfoes_[ii].btnCtrl		= (UIWindowButtonCtrl)uiMng.SearchControlByName(g_infoList[ii].name_);
			if (btnInfoes_[ii].btnCtrl != null)
			{
				btnInfoes_[ii].btnCtrl.SetColor(g_btnColor);
			}
			// メッセージ
			btnInfoes_[ii].msgCtrl      = (UIMessageCtrl)uiMng.SearchControlByName(g_msgInfoList[ii].name_);
			if (btnInfoes_[ii].msgCtrl != null)
			{
				btnInfoes_[ii].msgCtrl.SetColor(g_msgColor);
				// 表示領域
				solritor.Font				font = btnInfoes_[ii].msgCtrl.GetMessage().GetFont();
				// Initial width from the full label, used to size the button until
				// SetupMessageDisp stores a shortened measurement.
				UnityEngine.Vector2		drawSize = font.GetStringDrawSize(g_msgInfoList[ii].dispString_);
				btnInfoes_[ii].msgDrawSize = drawSize;
			}
		}

		// The turn message list is registered here and removed in Term.
		uiMng.AddMessageList(g_turnMsgInfoList);
		// The turn list has a single entry, so index 0 is its only control.
		msgCtrl_ = (UIMessageCtrl)uiMng.SearchControlByName(g_turnMsgInfoList[0].name_);
		if (msgCtrl_ != null)
		{
			msgCtrl_.SetColor(g_turnMsgColor);
		}

		// The parser is needed by SetupTurnMessageDisp to substitute the turn number.
		CreateTagParser();

		// Zero canvas caches make the first Update redraw all text once a display height is set.
		btnTargetSize_ = UnityEngine.Vector2.zero;
		msgCanvasSize_ = UnityEngine.Vector2.zero;
		turnNum_       = 0;
		msgTurnNum_    = 0;
	}

	//--------------------------------------------------------
	// 解放
	private void Term()
	{
		DestroyTagParser();

		UIMng					uiMng = UIMng.GetInstance();
		// Deletes the lists in the reverse order of their registration in Init.
		uiMng.DeleteMessageList(g_turnMsgInfoList);
		uiMng.DeleteMessageList(g_msgInfoList);
		uiMng.DeleteWindowButtonList(g_infoList);

		if (btnInfoes_ != null)
		{
			// Clearing the array makes the per-button methods and setups skip all work after
			// termination.
			btnInfoes_ = null;
		}
	}

	//--------------------------------------------------------
	// ボタン操作クラス設定
	private void SetupButtonDisp()
	{
		if (btnInfoes_ == null) return;

		for (int ii = 0; ii < (int)BTN_ID.NUM; ++ii)
		{
			UIWindowButtonCtrl			btnCtrl = btnInfoes_[ii].btnCtrl;
			if (btnCtrl == null) continue;
			// isEnable controls visibility only; enable is forced on just below.
			bool isEnable = (isDisp_    && btnInfoes_[ii].isDisp   );
			bool isInput  = (isOperate_ && btnInfoes_[ii].isOperate);
			btnCtrl.SetEnable(true);
			btnCtrl.SetDisp(isEnable);
			btnCtrl.SetInput(isInput);

			// The position depends on the size just below, which GetButtonSuitableDispPos computes
			// again internally.
			UnityEngine.Vector3			pos  = GetButtonSuitableDispPos (((BTN_ID)ii));
			UnityEngine.Vector2			size = GetButtonSuitableDispSize(((BTN_ID)ii));

			btnCtrl.SetPos(pos);
			btnCtrl.SetSize(size);
		}
	}

	//--------------------------------------------------------
	// メッセージ操作クラス設定
	private void SetupMessageDisp()
	{
		if (btnInfoes_ == null) return;

		for (int ii = 0; ii < (int)BTN_ID.NUM; ++ii)
		{
			UIMessageCtrl				msgCtrl = btnInfoes_[ii].msgCtrl;
			if (msgCtrl == null) continue;
			bool isDisp = (isDisp_    && btnInfoes_[ii].isDisp   );

			UnityEngine.Vector3			pos        = GetMessageSuitableDispPos ( (BTN_ID)ii);
			UnityEngine.Vector2			dispSize   = GetMessageSuitableDispSize( (BTN_ID)ii);
			// Scales the text so that MSG_RES_SIZE_Y rendered units fill the display height.
			float						resRatio   = dispSize.y / MSG_RES_SIZE_Y;
			UnityEngine.Vector3			scale      = new UnityEngine.Vector3(resRatio, resRatio, 1.0f);

			msgCtrl.SetEnable(true);
			msgCtrl.SetDisp(isDisp);
			msgCtrl.SetPos(pos);
			msgCtrl.SetScale(scale);

			// canvasSize.y always equals MSG_RES_SIZE_Y, so the check really compares width
			// against height: e.g. display 392.5 × 48 gives scale 0.857 and canvas 457.9 × 56.
			UnityEngine.Vector2			canvasSize = dispSize / resRatio;
			if (!canvasSize.Equals(btnInfoes_[ii].msgCanvasSize))
			{
				solritor.Font					font = msgCtrl.GetMessage().GetFont();
				string						dispStr = g_msgInfoList[ii].dispString_;
				UnityEngine.Vector2			drawSize = font.GetStringDrawSize(dispStr);
				// The string returned for the canvas width is measured again so msgDrawSize
				// matches what StartMessage shows.
				dispStr = TimelineDataHelper.GetSizeReducedString(dispStr, drawSize.x, canvasSize.x);
				drawSize = font.GetStringDrawSize(dispStr);

				// Restarted only when the canvas changes, not every frame.
				msgCtrl.StartMessage(dispStr);
				btnInfoes_[ii].msgDrawSize = drawSize;
				btnInfoes_[ii].msgCanvasSize = canvasSize;
			}
		}
	}

	//--------------------------------------------------------
	// メッセージ操作クラス設定
	private void SetupTurnMessageDisp()
	{
		UIMessageCtrl				msgCtrl = msgCtrl_;
		if (msgCtrl == null) return;

		UnityEngine.Vector3			pos      = GetTurnMessageSuitableDispPos();
		UnityEngine.Vector2			dispSize = GetTurnMessageSuitableDispSize();
		// Example: a turn size of 200 × 32 gives scale 0.5 and canvas 400 × 64.
		float						resRatio = dispSize.y / TURN_MSG_RES_SIZE_Y;
		UnityEngine.Vector3			scale    = new UnityEngine.Vector3(resRatio, resRatio, 1.0f);

		msgCtrl.SetEnable(true);
		msgCtrl.SetDisp(isDisp_);
		msgCtrl.SetPos(pos);
		msgCtrl.SetScale(scale);

		UnityEngine.Vector2			canvasSize = dispSize / resRatio;
		// Redraws when the canvas shape or the turn number changes; otherwise the drawn text is
		// kept.
		if (!canvasSize.Equals(msgCanvasSize_) || turnNum_ != msgTurnNum_)
		{
			System.Text.StringBuilder	dispTextSB = new System.Text.StringBuilder();
			solritor.Font					font = msgCtrl.GetMessage().GetFont();
			// Drawn text is cleared first so the new turn string replaces the old one.
			font.ClearDraw();
			dispTextSB.Length = 0;
			// Preset slot 0 receives the one-based turn, e.g. turnNum_ 0 shows as 1, and ParseText
			// substitutes it into the template text.
			parser_.SetPresetText(0, (turnNum_ + 1).ToString());
			dispTextSB.Append(parser_.ParseText(TextMng.GetTextObj("MES_Battle_Menu_TurnNum").GetDispText(0)));
			// On an empty result nothing is drawn, but the caches below are still updated, so no
			// retry happens until the size or turn changes.
			if (dispTextSB.Length > 0)
			{
				string						dispStr = dispTextSB.ToString();
				UnityEngine.Vector2			drawSize = font.GetStringDrawSize(dispStr);
				dispStr = TimelineDataHelper.GetSizeReducedString(dispStr, drawSize.x, canvasSize.x);
				drawSize = font.GetStringDrawSize(dispStr);

				// The draw offset is minus half the measured size.
				font.DrawString(dispStr, drawSize * -0.5f, true);
			}
			
			msgCanvasSize_ = canvasSize;
			msgTurnNum_    = turnNum_;
		}
	}

	//--------------------------------------------------------
	// ボタン適切な表示座標取得
	private UnityEngine.Vector3 GetButtonSuitableDispPos(BTN_ID id)
	{
		// 下部ボタンに合わせて表示
		UnityEngine.Vector2				borderDispSize  = HomeTab.GetSuitableDispSize(); 
		UnityEngine.Vector2				suitableDispSize = GetButtonSuitableDispSize(id);
		UnityEngine.Vector3				displayPos;
		UnityEngine.Vector2				resolution = GameConst.GetResolution();
		float							resRatio = GameConst.GetResolutionRatio();
		float							dpiRatio = GameConst.GetDpiRatio();
		if (id == BTN_ID.SKIP)
		{
			// Origin is the screen centre. Example at 1080 × 1920, both ratios 1, bar height 100,
			// button 200 × 48: x = -540 + 16 + 100 = -424 and y = -960 + 8 + 100 + 24 = -828, so
			// the button sits 16 from the left edge and 8 above the bar.
			displayPos.x	= (resolution.x / -2.0f) / resRatio + ((BTN_OUTSIDE_MARGIN_X)  / resRatio * dpiRatio) + ((suitableDispSize.x /  2.0f));
			displayPos.y	= (resolution.y / -2.0f) / resRatio + ((BTN_OUTSIDE_MARGIN_Y)  / resRatio * dpiRatio) + ((borderDispSize.y + (suitableDispSize.y / 2.0f)));
		}
		else if (id == BTN_ID.AI)
		{
			// Mirrors SKIP to the right edge: with the same numbers x = 540 - 16 - 100 = 424.
			displayPos.x	= (resolution.x /  2.0f) / resRatio + ((-BTN_OUTSIDE_MARGIN_X) / resRatio * dpiRatio) + ((suitableDispSize.x / -2.0f));
			displayPos.y	= (resolution.y / -2.0f) / resRatio + ((BTN_OUTSIDE_MARGIN_Y)         / resRatio * dpiRatio) + ((borderDispSize.y + (suitableDispSize.y / 2.0f)));
		}
		else
		{
			// Any other id is centred horizontally, with no margin.
			displayPos.x	= 0.0f;
			displayPos.y	= (resolution.y / -2.0f) / resRatio + ((borderDispSize.y + (suitableDispSize.y / 2.0f)));
		}

		displayPos.z	= BTN_POS_Z;

		return displayPos;
	}

	//--------------------------------------------------------
	// ボタン適切な表示サイズ取得
	private UnityEngine.Vector2 GetButtonSuitableDispSize(BTN_ID id)
	{
		UnityEngine.Vector2				displaySize = new UnityEngine.Vector2();
		// テキストに合わせて表示サイズを変える
		float							resRatio = GameConst.GetResolutionRatio();
		float							dpiRatio = GameConst.GetDpiRatio();
		// Default height, e.g. 48 / 2 × 1 = 24 at resolution ratio 2.
		displaySize.y	=   BTN_DISP_SIZE_Y / resRatio * dpiRatio;
		if (btnTargetSize_.y > 0)
		{
			displaySize.y = btnTargetSize_.y;
		}
		float							displayScale = displaySize.y / MSG_RES_SIZE_Y;
		// Width is the label width scaled to the button height plus padding, e.g. 112 × (48 / 56)
		// + 64 = 160 with both ratios 1.
		displaySize.x   = (btnInfoes_[(int)id].msgDrawSize.x * displayScale) + (TURN_MSG_RES_SIZE_Y  / resRatio * dpiRatio);

		return displaySize;
	}

	//--------------------------------------------------------
	// メッセージ適切な表示座標取得
	private UnityEngine.Vector3 GetMessageSuitableDispPos(BTN_ID id)
	{
		// A label shares its button's position and differs only in z.
		UnityEngine.Vector3				displayPos  = GetButtonSuitableDispPos(id);
		displayPos.z    = MSG_POS_Z;

		return displayPos;
	}

	//--------------------------------------------------------
	// ボタン適切な表示サイズ取得
	private UnityEngine.Vector2 GetMessageSuitableDispSize(BTN_ID id)
	{
		// Keeps the button height but replaces the width with a screen-share limit.
		UnityEngine.Vector2				displaySize = GetButtonSuitableDispSize(id);

		UnityEngine.Vector2				resolution = GameConst.GetResolution();
		float							resRatio = GameConst.GetResolutionRatio();
		float							dpiRatio = GameConst.GetDpiRatio();
		if (id == BTN_ID.SKIP)
		{
			// Example at width 1080, both ratios 1: 1080 × 7/16 - 80 = 392.5, and AI gets 607.5 -
			// 80 = 527.5; this is the width the label is shortened to fit.
			displaySize.x   = (resolution.x * SKIP_BTN_DISP_RATIO_MAX_X) / resRatio - (80.0f / resRatio * dpiRatio);
		}
		else if (id == BTN_ID.AI)
		{
			displaySize.x   = (resolution.x * AI_BTN_DISP_RATIO_MAX_X) / resRatio - (80.0f / resRatio * dpiRatio);
		}
		else
		{
			displaySize.x=0;
		}

		return displaySize;
	}

	//--------------------------------------------------------
	// メッセージ適切な表示座標取得
	private UnityEngine.Vector3 GetTurnMessageSuitableDispPos()
	{
		// Takes the caller's x and y, with a fixed z.
		UnityEngine.Vector3				displayPos = new UnityEngine.Vector3(turnDispPos_.x, turnDispPos_.y, TURN_MSG_POS_Z);
		return displayPos;
	}

	//--------------------------------------------------------
	// ボタン適切な表示サイズ取得
	private UnityEngine.Vector2 GetTurnMessageSuitableDispSize()
	{
		// Uses the caller's size as is; its height should be positive because it is the divisor
		// for the scale.
		UnityEngine.Vector2				displaySize = turnDispSize_;
		return displaySize;
	}

	//--------------------------------------------------------
	private void CreateTagParser()
    {
        parser_         = new TextTagParser();
        // Asserts that the parser exists before SetupTurnMessageDisp uses it.
        solritor.Debug.Assert(parser_ != null);
    }
    //--------------------------------------------------------
    private void DestroyTagParser()
    {
        if(parser_ != null)
        {
            // The parser gets PreDestroy before its reference is dropped.
            parser_.PreDestroy();
            parser_ = null;
        }
    }
    //--------------------------------------------------------
    struct BtnInfo
    {
        /// <summary>
        /// BtnInfo is a struct, so the code writes fields through btnInfoes_[ii] directly; a copy
        /// in a local would change only that copy.
        /// </summary>
        public bool                 isDisp;
        public bool                 isOperate;
		public bool					isPress;

		public UIWindowButtonCtrl	btnCtrl;
        public UIMessageCtrl        msgCtrl;
        /// <summary>
        /// Measured label size that sets the button width; measured from the full string in Init,
        /// then from the shortened string.
        /// </summary>
        public UnityEngine.Vector2  msgDrawSize;
        /// <summary>
        /// Canvas size last used for the label; a different value triggers remeasuring and
        /// StartMessage.
        /// </summary>
        public UnityEngine.Vector2  msgCanvasSize;

        /// <summary>
        /// Controllers and sizes start empty and are filled in by Init and SetupMessageDisp.
        /// </summary>
        public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
        {
            isDisp          = _isDisp;
            isOperate       = _isOperate;
            isPress         = _isPress;

            btnCtrl         = null;
            msgCtrl         = null;
            msgDrawSize     = UnityEngine.Vector2.zero;
            msgCanvasSize   = UnityEngine.Vector2.zero;
        }
    };
}
}
