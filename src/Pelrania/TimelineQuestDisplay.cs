/*
 * Builds and drives one quest panel made of a full-size wall window, a message control that
 * renders the quest's title, condition, progress and reward text, one claim button with its own
 * label, and two item icons. The constructor registers every control with UIMng under names
 * suffixed with a per-instance counter, and PreDestroy deletes them again. Callers push mode,
 * quest, progress, cleared and claimable state through setters, then call Update each frame.
 * Update recomputes the layout from the nav bar and tab sizes and runs the base, message, button,
 * clear-icon and reward-icon setups in that order, because the message step writes the anchor
 * positions the icon steps read. Text is redrawn only when a cached snapshot of the inputs
 * differs, or after Refresh.
 */
using System;
using UnityEngine;

namespace Pelrania
{
	public class TimelineQuestDisplay : TimelinePartsBase
	{
		// Window
		private static UIWindowBuildInfo[] g_winInfoList =
		{
			new UIWindowBuildInfo("WinTQD",
				new Vector3(0.0f, 0.0f, 0.0f),
				new Vector2(0.0f, 0.0f),
				GameConst.CommonFullUvs,
				false,
				"common/common_wall",
				String.Empty),
		};

		/// <summary>
		/// Depth of the wall window. Button, message and icon depths are offsets from this value by
		/// fractions of dispRangeZ_, so changing it moves the whole panel's layering together.
		/// </summary>
		private const float WIN_POS_Z = -17.0f;

		// Message
		private static Vector2 g_msgPitch = new Vector2(0, 40);
		private static Color g_msgColor = Color.black;
		/// <summary>
		/// Template for the quest text control. Init clones it under a per-instance name, and
		/// Update overwrites the zero position and unit scale every frame.
		/// </summary>
		private static UIMessageBuildInfo[] g_msgInfoList =
		{
			new UIMessageBuildInfo("MsgTQD",
				new Vector3(0.0f, 0.0f, 0.0f),
				new Vector2(1.0f, 1.0f),
				null),
		};

		/// <summary>
		/// Virtual height the quest text is laid out in. The message is scaled by baseDispSize_.y /
		/// 768, so a 1040-high panel draws at about 1.354, and the canvas height always works out
		/// to 768 units.
		/// </summary>
		private const float MSG_RES_SIZE_Y = 768.0f;

		/// <summary>
		/// Left and right margins as fractions of panel width, summed in SetupMessageDisp. With
		/// 0.12 each, the text canvas covers 76% of the panel width before it is divided by the
		/// scale.
		/// </summary>
		private const float MSG_DISP_MARGIN_RATIO_LX = 0.12f;
		private const float MSG_DISP_MARGIN_RATIO_RX = 0.12f;
		private const float MSG_DISP_MARGIN_RATIO_NARROW_LX = 0.05f;
		private const float MSG_DISP_MARGIN_RATIO_NARROW_RX = 0.05f;
		/// <summary>
		/// Zero keeps the text horizontally centred on the panel.
		/// </summary>
		private const float MSG_DISP_OFS_RATIO_X = 0.00f;

		private const float MSG_DISP_PADD = 16.0f;

		// Button
		private static UIWindowButtonBuildInfo[] g_btnInfoList =
		{
			new UIWindowButtonBuildInfo("WinTQDCR",
				new Vector3(0.0f, 0.0f, 0.0f),
				new Vector2(0.0f, 0.0f),
				GameConst.CommonAffirmativeButtonUvs,
				true,
				0, 1, 0,
				"common/button_01",
				String.Empty),
		};

		/// <summary>
		/// Label template paired by index with g_btnInfoList. Init indexes both arrays with the
		/// same loop counter up to BTN_ID.NUM, so each needs that many entries.
		/// </summary>
		private static UIMessageBuildInfo[] g_btnMsgInfoList =
		{
			new UIMessageBuildInfo("MsgRQDCR",
				new Vector3(0.0f, 0.0f, 0.0f),
				new Vector2(1.0f, 1.0f),
				null),
		};

		private const float BTN_INSIDE_MARGIN_X = 32.0f;
		/// <summary>
		/// Button width as a fraction of screen width before the resolution ratio is applied; 1080
		/// wide at ratio 1.5 gives 1080 * 0.625 / 1.5 = 450.
		/// </summary>
		private const float BTN_DISP_RATIO_X = 0.625f;
		/// <summary>
		/// Button height before resolution and DPI scaling. The same scaled height is also
		/// subtracted from the button width to get the label width.
		/// </summary>
		private const float BTN_DISP_SIZE_Y = 64.0f;
		/// <summary>
		/// Virtual height of the label text. The label scale is label height divided by this, so a
		/// 64-high label draws at scale 1.
		/// </summary>
		private const float BTN_MSG_RES_SIZE_Y = 64.0f;
		
		/// <summary>
		/// Clear icon size in screen units. The title width limit is reduced by (64 + 8) / scale
		/// when this icon is shown.
		/// </summary>
		private const float CLEAR_ICON_DISP_SIZE_X = 64.0f;
		private const float CLEAR_ICON_DISP_SIZE_Y = 64.0f;
		private const float CLEAR_ICON_DISP_MARGIN_X = 8.0f;

		/// <summary>
		/// Gap, in canvas units and not divided by the scale, between the reward icon and the
		/// reward text.
		/// </summary>
		private const float REWARD_MSG_DISP_PADD = 32.0f;
		private const float REWARD_ICON_DISP_SIZE_X = 72.0f;
		private const float REWARD_ICON_DISP_SIZE_Y = 72.0f;

		/// <summary>
		/// Button indices; NUM is the count, and it sizes btnInfoes_ and bounds every button loop.
		/// </summary>
		public enum BTN_ID
		{
			CLAIM_REWARD,

			NUM,
		}

		/// <summary>
		/// Per-button state: flags requested by callers, the two controls, the wanted label and a
		/// cache of the last label and canvas size drawn, so the label is re-rendered only on
		/// change.
		/// </summary>
		private struct BtnInfo
		{
			public bool isDisp;
			public bool isOperate;
			public bool isPress;
	
			public UIWindowButtonCtrl btnCtrl;
	
			public UIMessageCtrl msgCtrl;
			public string text;
			/// <summary>
			/// Holds the label after width reduction as passed to StartMessage, not the raw text.
			/// </summary>
			public string msgText;
			public Vector2 msgCanvasSize;
	
			/// <summary>
			/// A null msgText and a zero canvas size mean the first visible Update always draws the
			/// label, since the computed canvas size never equals zero.
			/// </summary>
			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
			{
				isDisp = _isDisp;
				isOperate = _isOperate;
				isPress = _isPress;

				btnCtrl = null;

				msgCtrl = null;
				text = null;
				msgText = null;
				msgCanvasSize = Vector2.zero;
			}
		}

		/// <summary>
		/// Guild mode shows the claim button; Normal hides it and instead shows a recommend-claim
		/// text line when the reward is claimable.
		/// </summary>
		public enum Mode
		{
			Normal,
			Guild,

			Num,
		}

		/// <summary>
		/// Fills RewardQuantity into localized templates through preset slot 0. Created at the end
		/// of Init and destroyed first in Term.
		/// </summary>
		private TextTagParser parser_;

		// Parameter
		private Mode mode_;
		/// <summary>
		/// Wanted state, set by callers and read on every Update.
		/// </summary>
		private QuestData quest_;
		private int progressValue_;
		private bool isCleared_;
		private bool isRewardClaimable_;

		// Message
		private Mode msgMode_;
		/// <summary>
		/// Snapshot of the parameters at the last text draw. SetupMessageDisp compares each with !=
		/// against the live values and redraws only when one differs.
		/// </summary>
		private QuestData msgQuest_;
		private int msgProgressValue_;
		private bool isMsgCleared_;
		private bool isMsgRewardClaimable_;
		/// <summary>
		/// Canvas size used in the last draw; a panel resize changes it and forces a redraw.
		/// </summary>
		private Vector2 msgCanvasSize_;

		private string winModifiedName_;
		private string msgModifiedName_;

		/// <summary>
		/// Set by Refresh and cleared after the next redraw, forcing exactly one redraw.
		/// </summary>
		private bool isMsgRefresh_;

		// UI
		private UIWindowCtrl winCtrl_;
		private UIMessageCtrl msgCtrl_;

		// Button
		private BtnInfo[] btnInfoes_;

		// Icon
		private ShopStockItemIcon clearIcon_;
		/// <summary>
		/// Screen position of the right end of the title line. It is written only during a text
		/// redraw with a quest, and the clear icon's right edge is placed there.
		/// </summary>
		private Vector3 clearIconTailPos_;

		private ShopStockItemIcon rewardIcon_;
		/// <summary>
		/// Screen position where the reward detail line would start without the icon shift. The
		/// reward icon's top-left corner is placed there.
		/// </summary>
		private Vector3 rewardIconHeadPos_;

		// Parts
		private Vector3 baseDispPos_;
		private Vector2 baseDispSize_;
		/// <summary>
		/// Depth span Update sets to -0.2, giving buttons and icons a depth of -17.02 and messages
		/// a depth of -17.06.
		/// </summary>
		private float dispRangeZ_;
		
		/// <summary>
		/// Shared by all instances. Each construction takes the next value as its name suffix, so
		/// the second panel registers "WinTQD_1". It is never decremented, so names are not reused
		/// after a panel is destroyed.
		/// </summary>
		private static int totalIndex_ = 0;

		/// <summary>
		/// Registers its controls with UIMng right away. Only PreDestroy removes them again.
		/// </summary>
		public TimelineQuestDisplay()
		{
			Init();
		}

		public void PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// Per-frame entry point. Layout and dispRangeZ_ are set first because every setup step
		/// derives positions and depths from them.
		/// </summary>
		public void Update()
		{
			baseDispPos_ = GetSuitableDispPos();
			baseDispSize_ = GetSuitableDispSize();
			dispRangeZ_ = -0.2f;

			// Message setup must run before both icon setups, since it writes clearIconTailPos_
			// and rewardIconHeadPos_.
			SetupBaseDisp();
			SetupMessageDisp();
			SetupButtonDisp();
			SetupClearIconDisp();
			SetupRewardIconDisp();
		}

		/// <summary>
		/// Covers the window, message and button controls but not the icons. The setup steps call
		/// SetEnable(true) on each Update, so a false set here lasts only until the next Update.
		/// </summary>
		public void SetUIEnable(bool isUIEnable)
		{
			if ( winCtrl_ != null )
			{
				winCtrl_.SetEnable(isUIEnable);
			}
	
			if ( msgCtrl_ != null )
			{
				msgCtrl_.SetEnable(isUIEnable);
			}
	
			if ( btnInfoes_ != null )
			{
				for ( int i = 0; i < (int)BTN_ID.NUM; ++i )
				{
					if ( btnInfoes_[i].btnCtrl != null )
					{
						btnInfoes_[i].btnCtrl.SetEnable(isUIEnable);
					}
		
					if ( btnInfoes_[i].msgCtrl != null )
					{
						btnInfoes_[i].msgCtrl.SetEnable(isUIEnable);
					}
				}
			}
		}

		public override void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// Stores the flag and pushes it to every control and icon at once. Update re-applies
		/// isDisp_ each frame, and there the button is further masked by its own flag and by the
		/// mode.
		/// </summary>
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;

			if ( winCtrl_ != null )
			{
				winCtrl_.SetDisp(isDisp_, isImmediately);
			}

			if ( msgCtrl_ != null )
			{
				msgCtrl_.SetDisp(isDisp_, isImmediately);
			}

			if ( btnInfoes_ != null )
			{
				for ( int i = 0; i < (int)BTN_ID.NUM; ++i )
				{
					if ( btnInfoes_[i].btnCtrl != null )
					{
						btnInfoes_[i].btnCtrl.SetDisp(isDisp_, isImmediately);
					}

					if ( btnInfoes_[i].msgCtrl != null )
					{
						btnInfoes_[i].msgCtrl.SetDisp(isDisp_, isImmediately);
					}
				}
			}

			if ( clearIcon_ != null )
			{
				clearIcon_.SetDisp(isDisp_, isImmediately);
			}

			if ( rewardIcon_ != null )
			{
				rewardIcon_.SetDisp(isDisp_, isImmediately);
			}
		}

		public bool IsDisp()
		{
			return isDisp_;
		}

		/// <summary>
		/// Only the button controls are consulted; icon activity is ignored.
		/// </summary>
		public bool IsOperating()
		{
			if ( btnInfoes_ != null )
			{
				for ( int i = 0; i < (int)BTN_ID.NUM; ++i )
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if ( btnCtrl != null && btnCtrl.IsOperating() )
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Resets the button controls only; the reward icon's button has ResetRewardIconButton.
		/// </summary>
		public void ResetAllButton()
		{
			if ( btnInfoes_ != null )
			{
				for ( int i = 0; i < (int)BTN_ID.NUM; ++i )
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if ( btnCtrl != null )
					{
						btnCtrl.Reset();
					}
				}
			}
		}

		/// <summary>
		/// These setters only record flags, which SetupButtonDisp applies on the next Update.
		/// Passing BTN_ID.NUM indexes past the array.
		/// </summary>
		public void SetButtonDisp(BTN_ID id, bool isDisp)
		{
			if ( btnInfoes_ != null )
			{
				btnInfoes_[(int)id].isDisp = isDisp;
			}
		}

		public void SetButtonOperate(BTN_ID id, bool isOperate)
		{
			if ( btnInfoes_ != null )
			{
				btnInfoes_[(int)id].isOperate = isOperate;
			}
		}

		/// <summary>
		/// Forces the pressed look and label colour even when the button lacks focus.
		/// </summary>
		public void SetButtonPress(BTN_ID id, bool isPress)
		{
			if ( btnInfoes_ != null )
			{
				btnInfoes_[(int)id].isPress = isPress;
			}
		}

		/// <summary>
		/// Reads the decide state straight from the control. It returns false once Term has cleared
		/// the controls.
		/// </summary>
		public bool IsButtonDecide(BTN_ID id)
		{
			if ( btnInfoes_ != null )
			{
				UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
				if ( btnCtrl != null && btnCtrl.IsDecide() )
				{
					return true;
				}
			}
			
			return false;
		}

		/// <summary>
		/// Setters only store values; the redraw is triggered later by comparing them with the msg
		/// snapshot fields.
		/// </summary>
		public void SetMode(Mode mode)
		{
			mode_ = mode;
		}

		public Mode GetMode()
		{
			return mode_;
		}

		public void SetQuestData(QuestData quest)
		{
			quest_ = quest;
		}

		public QuestData GetQuestData()
		{
			return quest_;
		}

		public void SetProgressValue(int progressValue)
		{
			progressValue_ = progressValue;
		}

		public int GetProgressValue()
		{
			return progressValue_;
		}

		public void SetCleared(bool isCleared)
		{
			isCleared_ = isCleared;
		}

		public bool IsCleared()
		{
			return isCleared_;
		}

		public void SetRewardClaimable(bool isRewardClaimable)
		{
			isRewardClaimable_ = isRewardClaimable;
		}

		public bool IsRewardClaimable()
		{
			return isRewardClaimable_;
		}

		/// <summary>
		/// Takes effect on the next Update. Use it when the text must be rebuilt although none of
		/// the compared values changed.
		/// </summary>
		public void Refresh()
		{
			isMsgRefresh_ = true;
		}

		public void ResetRewardIconButton()
		{
			if ( rewardIcon_ != null )
			{
				rewardIcon_.ResetButton();
			}
		}

		/// <summary>
		/// Returns false once the icon has been destroyed.
		/// </summary>
		public bool IsRewardIconButtonDecide()
		{
			if ( rewardIcon_ != null )
			{
				return rewardIcon_.IsButtonDecide();
			}

			return false;
		}

		private void Init()
		{
			// The index is taken before any name is built, so every control of this instance
			// shares one suffix.
			int index = totalIndex_++;
			
			mode_ = Mode.Normal;
			quest_ = null;
			isCleared_ = false;
			isRewardClaimable_ = false;
			progressValue_ = 0;

			msgMode_ = Mode.Normal;
			msgQuest_ = null;
			isMsgCleared_ = false;
			isMsgRewardClaimable_ = false;
			msgProgressValue_ = 0;
			msgCanvasSize_ = Vector2.zero;

			// Only element 0 of the window and message templates is used.
			winModifiedName_ = g_winInfoList[0].name_ + "_" + index;
			msgModifiedName_ = g_msgInfoList[0].name_ + "_" + index;

			isMsgRefresh_ = false;

			baseDispPos_ = Vector3.zero;
			baseDispSize_ = Vector2.zero;
			dispRangeZ_ = 0.0f;

			// Window
			{
				// The clone keeps the shared static template's name unchanged. The control is
				// looked up by name right after registering, and the as cast yields null if it is
				// missing, which every later method checks.
				UIWindowBuildInfo winInfo = g_winInfoList[0].Clone();
				winInfo.name_ = winModifiedName_;

				UIMng.GetInstance().AddWindow(winInfo);
				winCtrl_ = UIMng.GetInstance().SearchControlByName(winModifiedName_) as UIWindowCtrl;
			}

			// Message
			{
				UIMessageBuildInfo msgInfo = g_msgInfoList[0].Clone();
				msgInfo.name_ = msgModifiedName_;

				UIMng.GetInstance().AddMessage(msgInfo);
				msgCtrl_ = UIMng.GetInstance().SearchControlByName(msgModifiedName_) as UIMessageCtrl;

				if ( msgCtrl_ != null )
				{
					msgCtrl_.SetPitch(g_msgPitch);
					msgCtrl_.SetColor(g_msgColor);
				}
			}

			// Button
			{
				// One entry per BTN_ID, each paired with its button and label templates.
				btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];

				for ( int i = 0; i < (int)BTN_ID.NUM; ++i )
				{
					string modifiedBtnName = g_btnInfoList[i].name_ + "_" + index;
					string modifiedMsgName = g_btnMsgInfoList[i].name_ + "_" + index;

					UIWindowButtonBuildInfo btnInfo = g_btnInfoList[i].Clone();
					btnInfo.name_ = modifiedBtnName;

					UIMng.GetInstance().AddWindowButton(btnInfo);

					UIMessageBuildInfo msgInfo = g_btnMsgInfoList[i].Clone();
					msgInfo.name_ = modifiedMsgName;

					UIMng.GetInstance().AddMessage(msgInfo);

					UIWindowButtonCtrl btnCtrl = UIMng.GetInstance().SearchControlByName(modifiedBtnName) as UIWindowButtonCtrl;
					UIMessageCtrl msgCtrl = UIMng.GetInstance().SearchControlByName(modifiedMsgName) as UIMessageCtrl;

					// Buttons start requested visible and operable and not pressed;
					// SetupButtonDisp still hides them outside Guild mode.
					btnInfoes_[i] = new BtnInfo(true, true, false);
					btnInfoes_[i].btnCtrl = btnCtrl;
					btnInfoes_[i].msgCtrl = msgCtrl;

					// Only CLAIM_REWARD gets a localized label; any other id gets an empty string.
					if ( i == (int)BTN_ID.CLAIM_REWARD )
					{
						btnInfoes_[i].text = TextMng.GetTextObj("MES_Guild_Menu_ClaimReward").GetDispText(0);
					}
					else
					{
						btnInfoes_[i].text = string.Empty;
					}
				}
			}

			// Icon
			clearIcon_ = new ShopStockItemIcon(null);
			solritor.Debug.Assert(clearIcon_ != null);
			// Anchors stay zero until a quest is drawn, so a clear icon shown before that sits
			// near the origin.
			clearIconTailPos_ = Vector3.zero;

			rewardIcon_ = new ShopStockItemIcon(null);
			solritor.Debug.Assert(rewardIcon_ != null);
			rewardIconHeadPos_ = Vector3.zero;

			// Parser
			CreateTagParser();
		}

		/// <summary>
		/// Tears down in roughly reverse creation order and nulls every reference. A second call
		/// then does nothing, and the public methods fall back to their null-check no-ops.
		/// </summary>
		private void Term()
		{
			// Parser
			DestroyTagParser();

			// Icon
			if ( rewardIcon_ != null )
			{
				rewardIcon_.PreDestroy();
				rewardIcon_ = null;
			}

			if ( clearIcon_ != null )
			{
				clearIcon_.PreDestroy();
				clearIcon_ = null;
			}

			// Button
			if ( btnInfoes_ != null )
			{
				for ( int i = 0; i < (int)BTN_ID.NUM; ++i )
				{
					if ( btnInfoes_[i].msgCtrl != null )
					{
						UIMng.GetInstance().DeleteControl(btnInfoes_[i].msgCtrl);
						btnInfoes_[i].msgCtrl = null;
					}

					if ( btnInfoes_[i].btnCtrl != null )
					{
						UIMng.GetInstance().DeleteControl(btnInfoes_[i].btnCtrl);
						btnInfoes_[i].btnCtrl = null;
					}
				}

				btnInfoes_ = null;
			}

			// Message
			if ( msgCtrl_ != null )
			{
				UIMng.GetInstance().DeleteControl(msgCtrl_);
				msgCtrl_ = null;
			}

			// UI
			if ( winCtrl_ != null )
			{
				UIMng.GetInstance().DeleteControl(winCtrl_);
				winCtrl_ = null;
			}
		}

		/// <summary>
		/// Places the panel between the bars at y = (tab - navi) / 2; with tab 100 and nav 140 that
		/// is -20.
		/// </summary>
		private Vector3 GetSuitableDispPos()
		{
			Vector2 naviSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 tabSize = HomeTab.GetSuitableDispSize();

			Vector3 pos;
			pos.x = 0.0f;
			pos.y = ( tabSize.y - naviSize.y ) * 0.5f;
			pos.z = WIN_POS_Z;

			return pos;
		}

		/// <summary>
		/// Full logical width, with the height left after both bars; 1080x1920 at ratio 1.5 is
		/// 720x1280, which becomes 720x1040 after subtracting 140 + 100.
		/// </summary>
		private Vector2 GetSuitableDispSize()
		{
			Vector2 naviSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 tabSize = HomeTab.GetSuitableDispSize();

			Vector2 size;
			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			size.x = resolution.x / resolutionRatio;
			size.y = resolution.y / resolutionRatio - ( naviSize.y + tabSize.y );

			return size;
		}

		/// <summary>
		/// The y position is fixed at -400 plus the tab and button heights, not taken from the
		/// panel size; tab 100 and button 64 give -236.
		/// </summary>
		private Vector3 GetButtonSuitableDispPos(BTN_ID id)
		{
			Vector2 tabBarSize = HomeTab.GetSuitableDispSize();
			Vector2 btnSize = GetButtonSuitableDispSize(id);
			
			Vector3 pos;
			pos.x = 0.0f;
			pos.y = ( -400.0f + ( tabBarSize.y + btnSize.y * 1.0f ) );
			pos.z = baseDispPos_.z + ( dispRangeZ_ * 0.1f );

			return pos;
		}

		/// <summary>
		/// At ratio 1.5 and DPI ratio 1.5 on a 1080-wide screen this gives 450x64.
		/// </summary>
		private Vector2 GetButtonSuitableDispSize(BTN_ID id)
		{
			Vector2 size;

			Vector2 resolution = GameConst.GetResolution();

			float resolutionRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			size.x = resolution.x * BTN_DISP_RATIO_X / resolutionRatio;
			size.y = ( BTN_DISP_SIZE_Y / resolutionRatio ) * dpiRatio;
			
			return size;
		}

		/// <summary>
		/// Same x and y as the button, with a deeper offset giving a depth of -17.06.
		/// </summary>
		private Vector3 GetMessageSuitableDispPos(BTN_ID id)
		{
			Vector3 pos = GetButtonSuitableDispPos(id);
			pos.z = baseDispPos_.z + ( dispRangeZ_ * 0.3f );

			return pos;
		}

		/// <summary>
		/// The label is narrower than the button by one button height, so 450 - 64 = 386 wide and
		/// 64 high.
		/// </summary>
		private Vector2 GetMessageSuitableDispSize(BTN_ID id)
		{
			Vector2 btnSize = GetButtonSuitableDispSize(id);

			Vector2 size;

			float resolutionRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			size.x = btnSize.x - ( BTN_DISP_SIZE_Y / resolutionRatio ) * dpiRatio;
			size.y = btnSize.y;

			return size;
		}

		/// <summary>
		/// Re-applies enable, visibility, position and size every frame.
		/// </summary>
		private void SetupBaseDisp()
		{
			UIWindowCtrl winCtrl = winCtrl_;
			if ( winCtrl == null )
			{
				return;
			}
			
			winCtrl.SetEnable(true);
			winCtrl.SetDisp(isDisp_);
			winCtrl.SetPos(baseDispPos_);
			winCtrl.SetSize(baseDispSize_);
		}

		/// <summary>
		/// Scale, position and canvas are computed each frame, but the glyphs are rebuilt only when
		/// the inputs change.
		/// </summary>
		private void SetupMessageDisp()
		{
			UIMessageCtrl msgCtrl = msgCtrl_;
			if ( msgCtrl == null )
			{
				return;
			}
			
			float msgScaleRatio = baseDispSize_.y / MSG_RES_SIZE_Y;

			Vector3 msgPos;
			msgPos.x = baseDispPos_.x + baseDispSize_.x * MSG_DISP_OFS_RATIO_X;
			msgPos.y = baseDispPos_.y;
			msgPos.z = baseDispPos_.z + ( dispRangeZ_ * 0.3f );

			Vector3 msgScale = new Vector3(msgScaleRatio, msgScaleRatio, 1.0f);

			Vector2 msgCanvasSize;
			// With a 720x1040 panel at scale 1.354, the canvas is 720 * 0.76 / 1.354 ≈ 404 wide
			// and 768 high.
			msgCanvasSize.x = ( baseDispSize_.x - baseDispSize_.x * ( MSG_DISP_MARGIN_RATIO_LX + MSG_DISP_MARGIN_RATIO_RX ) ) / msgScaleRatio;
			msgCanvasSize.y = ( baseDispSize_.y - baseDispSize_.y * 0.0f ) / msgScaleRatio;

			// Any parameter change, a pending Refresh or a resized canvas triggers a full redraw.
			if ( mode_ != msgMode_
			||   quest_ != msgQuest_
			||   progressValue_ != msgProgressValue_
			||   isCleared_ != isMsgCleared_
			||   isRewardClaimable_ != isMsgRewardClaimable_
			||   isMsgRefresh_
			||   !msgCanvasSize.Equals(msgCanvasSize_) )
			{
				System.Text.StringBuilder builder = new System.Text.StringBuilder();

				solritor.Font font = msgCtrl.GetMessage().GetFont();
				// Clears the previous glyphs first, so a null quest or an empty ID leaves the
				// panel blank, and the snapshot below is still updated.
				font.ClearDraw();

				if ( quest_ != null && !string.IsNullOrEmpty(quest_.ID) )
				{
					Vector2 textSize, drawPos;

					// Canvas y grows downward from the top edge at -384, so each line sits at -384
					// + 40 * k + 4, where 4 is this extra offset; the title at k = 0.30 lands at
					// -368.
					float msgPitch = ( g_msgPitch.y - 32.0f ) * 0.50f;
					
					// Title
					builder.Length = 0;

					builder.Append("<size=120>");
					builder.Append(quest_.GetTitleDispString());
					builder.Append("</size>");

					if ( builder.Length > 0 )
					{
						string str = builder.ToString();

						textSize = font.GetStringDrawSize(str);
						float orgTextWidth = textSize.x;
						float limitTextWidth = msgCanvasSize.x;
						// Leaves room at the right for the clear icon, which is shown in exactly
						// the same cases.
						if ( isCleared_ || isRewardClaimable_ )
						{
							limitTextWidth -= ( CLEAR_ICON_DISP_SIZE_X + CLEAR_ICON_DISP_MARGIN_X ) / msgScaleRatio;
						}
						str = TimelineDataHelper.GetSizeReducedString(str, orgTextWidth, limitTextWidth);

						// Left-aligned at the left canvas edge.
						font.DrawString(str, new Vector2(-msgCanvasSize.x * 0.5f,  -msgCanvasSize.y * 0.5f + g_msgPitch.y * (0.30f) + msgPitch), true);
					}

					// The anchor is the right canvas edge on the title line, converted to screen
					// by the scale with y flipped; x ≈ 202 * 1.354 ≈ 273.5 from the panel centre.
					drawPos = new Vector2(msgCanvasSize.x * 0.5f, -msgCanvasSize.y * 0.5f + g_msgPitch.y * (0.30f) + msgPitch);
					clearIconTailPos_.x = baseDispPos_.x + (  drawPos.x * msgScaleRatio );
					clearIconTailPos_.y = baseDispPos_.y + ( -drawPos.y * msgScaleRatio );
					clearIconTailPos_.z = 0.0f;

					// Condition Type
					builder.Length = 0;

					builder.Append(TextMng.GetTextObj("MES_Prop_QuestCondition").GetDispText(0));
					builder.Append(":");

					if ( builder.Length > 0 )
					{
						string str = builder.ToString();

						textSize = font.GetStringDrawSize(str);
						float orgTextWidth = textSize.x;
						float limitTextWidth = msgCanvasSize.x;
						str = TimelineDataHelper.GetSizeReducedString(str, orgTextWidth, limitTextWidth);

						font.DrawString(str, new Vector2(-msgCanvasSize.x * 0.5f,  -msgCanvasSize.y * 0.5f + g_msgPitch.y * (2.60f) + msgPitch), true);
					}
					
					// Condition Detail
					builder.Length = 0;

					builder.Append("<size=90>");
					builder.Append(quest_.GetConditionDispString());
					builder.Append("</size>");

					if ( builder.Length > 0 )
					{
						string str = builder.ToString();

						textSize = font.GetStringDrawSize(str);
						float orgTextWidth = textSize.x;
						// Detail lines are limited to 90% of the width and start at -0.45,
						// indenting them by 5% of the canvas.
						float limitTextWidth = msgCanvasSize.x * 0.9f;
						str = TimelineDataHelper.GetSizeReducedString(str, orgTextWidth, limitTextWidth);

						font.DrawString(str, new Vector2(-msgCanvasSize.x * 0.45f, -msgCanvasSize.y * 0.5f + g_msgPitch.y * (3.70f) + msgPitch), true);
					}

					// Progress Type
					builder.Length = 0;

					builder.Append(TextMng.GetTextObj("MES_Prop_QuestProgress").GetDispText(0));
					builder.Append(":");

					if ( builder.Length > 0 )
					{
						string str = builder.ToString();

						textSize = font.GetStringDrawSize(str);
						float orgTextWidth = textSize.x;
						float limitTextWidth = msgCanvasSize.x;
						str = TimelineDataHelper.GetSizeReducedString(str, orgTextWidth, limitTextWidth);

						font.DrawString(str, new Vector2(-msgCanvasSize.x * 0.5f,  -msgCanvasSize.y * 0.5f + g_msgPitch.y * (8.10f) + msgPitch), true);
					}

					// Progress Detail
					builder.Length = 0;

					builder.Append("<size=90>");
					
					// These two conditions show a text state from whether progress is above zero;
					// the others show numeric progress.
					if ( ( quest_.Condition == QuestCondition.EventFlag ) ||
						( quest_.Condition == QuestCondition.LimitedPartyChallenge ) )
					{
						if ( progressValue_ > 0 )
						{
							builder.Append(TextMng.GetTextObj("MES_Guild_Progress_Processed").GetDispText(0));
						}
						else
						{
							builder.Append(TextMng.GetTextObj("MES_Guild_Progress_Processing").GetDispText(0));
						}
					}
					else
					{
						// Progress is capped at the maximum, so 7 of 5 shows "5 / 5"; negative
						// values are not raised.
						int limitedProgress = progressValue_;
						int limitedMaxProgress = quest_.ConditionQuantity;
						if ( limitedProgress > limitedMaxProgress )
						{
							limitedProgress = limitedMaxProgress;
						}
						
						builder.Append(limitedProgress);
						builder.Append(" / ");				
						builder.Append(limitedMaxProgress);
					}

					builder.Append("</size>");

					if ( builder.Length > 0 )
					{
						string str = builder.ToString();

						textSize = font.GetStringDrawSize(str);
						float orgTextWidth = textSize.x;
						float limitTextWidth = msgCanvasSize.x * 0.9f;
						str = TimelineDataHelper.GetSizeReducedString(str, orgTextWidth, limitTextWidth);
						textSize = font.GetStringDrawSize(str);

						// Centred by measuring the width again after reduction.
						font.DrawString(str, new Vector2(textSize.x * -0.5f, -msgCanvasSize.y * 0.5f + g_msgPitch.y * (9.20f) + msgPitch), true);
					}
					
					// Reward
					builder.Length = 0;

					builder.Append(TextMng.GetTextObj("MES_Prop_QuestReward").GetDispText(0));
					builder.Append(":");

					if ( builder.Length > 0 )
					{
						string str = builder.ToString();

						textSize = font.GetStringDrawSize(str);
						float orgTextWidth = textSize.x;
						float limitTextWidth = msgCanvasSize.x;
						str = TimelineDataHelper.GetSizeReducedString(str, orgTextWidth, limitTextWidth);

						font.DrawString(str, new Vector2(-msgCanvasSize.x * 0.5f,  -msgCanvasSize.y * 0.5f + g_msgPitch.y * 11.70f + msgPitch), true);
					}
					
					// Both branches below set this to true, so the reward text is always shifted
					// and narrowed for the icon.
					bool isExistReward = false;

					// Reward Detail
					builder.Length = 0;

					builder.Append("<size=90>");
					
					// Item rewards show the item name plus a count only above 1. Otherwise the
					// price template is filled with RewardQuantity, and the icon step shows
					// "ingredient_Gold".
					if ( !string.IsNullOrEmpty(quest_.RewardItem) )
					{
						isExistReward = true;

						builder.Append(EquipmentData.GetDispName(quest_.RewardItem, false));
						if ( quest_.RewardQuantity > 1 )
						{
							builder.Append(" ");

							parser_.SetPresetText(0, quest_.RewardQuantity.ToString());
							builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_RewardNum").GetDispText(0)));
						}
					}
					else
					{
						isExistReward = true;

						parser_.SetPresetText(0, quest_.RewardQuantity.ToString());
						builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_Price").GetDispText(0)));
					}

					builder.Append("</size>");

					if ( builder.Length > 0 )
					{
						string str = builder.ToString();

						drawPos = new Vector2(msgCanvasSize.x * -0.45f, -msgCanvasSize.y * 0.5f + g_msgPitch.y * 12.80f + msgPitch);
						if ( isExistReward )
						{
							// At scale 1.354 the shift is 72 / 1.354 + 32 ≈ 85.2 canvas units.
							drawPos.x += ( REWARD_ICON_DISP_SIZE_X / msgScaleRatio ) + ( REWARD_MSG_DISP_PADD );
						}

						textSize = font.GetStringDrawSize(str);
						float orgTextWidth = textSize.x;
						float limitTextWidth = msgCanvasSize.x * 0.9f;
						if ( isExistReward )
						{
							limitTextWidth -= ( REWARD_ICON_DISP_SIZE_X / msgScaleRatio ) + ( REWARD_MSG_DISP_PADD );
						}
						str = TimelineDataHelper.GetSizeReducedString(str, orgTextWidth, limitTextWidth);

						font.DrawString(str, drawPos, true);
					}

					// Recomputed without the shift, so the icon's left edge sits where the text
					// would have started.
					drawPos = new Vector2(msgCanvasSize.x * -0.45f, -msgCanvasSize.y * 0.5f + g_msgPitch.y * 12.80f + msgPitch);
					rewardIconHeadPos_.x = baseDispPos_.x + (  drawPos.x * msgScaleRatio );
					rewardIconHeadPos_.y = baseDispPos_.y + ( -drawPos.y * msgScaleRatio );
					rewardIconHeadPos_.z = 0.0f;

					// Outside Guild mode a claimable reward is announced by a centred line at k =
					// 16.40; in Guild mode the button serves instead.
					if ( mode_ != Mode.Guild && isRewardClaimable_ )
					{
						builder.Length = 0;

						builder.Append("<size=90>");
						builder.Append(TextMng.GetTextObj("MES_Guild_Menu_RecommendClaimReward").GetDispText(0));
						builder.Append("</size>");

						if ( builder.Length > 0 )
						{
							string str = builder.ToString();

							textSize = font.GetStringDrawSize(str);
							float orgTextWidth = textSize.x;
							float limitTextWidth = msgCanvasSize.x * 0.9f;
							str = TimelineDataHelper.GetSizeReducedString(str, orgTextWidth, limitTextWidth);
							textSize = font.GetStringDrawSize(str);

							font.DrawString(str, new Vector2(textSize.x * -0.5f, -msgCanvasSize.y * 0.5f + g_msgPitch.y * (16.40f) + msgPitch), true);
						}
					}
				}
				
				// The snapshot is taken even when no quest was drawn, so the blank state is not
				// redrawn every frame.
				msgMode_ = mode_;
				msgQuest_ = quest_;
				msgProgressValue_ = progressValue_;
				msgCanvasSize_ = msgCanvasSize;
				isMsgCleared_ = isCleared_;
				isMsgRewardClaimable_ = isRewardClaimable_;
				isMsgRefresh_ = false;
			}
			
			msgCtrl.SetEnable(true);
			msgCtrl.SetDisp(isDisp_);
			msgCtrl.SetPos(msgPos);
			msgCtrl.SetScale(msgScale);
		}

		/// <summary>
		/// For each button this combines the visibility flags, applies the mode rules, sets
		/// animations and layout, and redraws the label when needed.
		/// </summary>
		private void SetupButtonDisp()
		{
			if ( btnInfoes_ == null )
			{
				return;
			}

			for ( int i = 0; i < (int)BTN_ID.NUM; ++i )
			{
				UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
				UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;

				if ( btnCtrl == null || msgCtrl == null )
				{
					continue;
				}

				// Visibility and input need both the panel-wide flag and the per-button flag. The
				// pressed look comes from focus or the forced flag.
				bool isDisp = ( isDisp_ && btnInfoes_[i].isDisp );
				bool isOperate = ( isOperate_ && btnInfoes_[i].isOperate );
				bool isPressed = ( UIMng.GetInstance().GetFocusControl() == btnCtrl || btnInfoes_[i].isPress );

				// In Guild mode the button hides once the quest is cleared, and it takes input
				// only while uncleared and claimable. In Normal mode it is always hidden.
				if ( mode_ == Mode.Guild )
				{
					if ( isCleared_ )
					{
						isDisp = false;
					}

					if ( isCleared_ || !isRewardClaimable_ )
					{
						isOperate = false;
					}
				}
				else
				{
					isDisp = false;
					isOperate = false;
				}

				btnCtrl.SetEnable(true);
				btnCtrl.SetDisp(isDisp);
				btnCtrl.SetInput(isOperate);
				
				// When claimable, the template animations apply and a pressed button reuses the on
				// animation as its off state. Otherwise all three states use animation 2.
				if ( isRewardClaimable_ )
				{
					btnCtrl.SetOffAnimNo(( isPressed ) ? g_btnInfoList[i].animNoOn_ : g_btnInfoList[i].animNoOff_);
					btnCtrl.SetOnAnimNo(g_btnInfoList[i].animNoOn_);
					btnCtrl.SetDisableAnimNo(g_btnInfoList[i].animNoDisable_);
				}
				else
				{
					btnCtrl.SetOffAnimNo(2);
					btnCtrl.SetOnAnimNo(2);
					btnCtrl.SetDisableAnimNo(2);
				}

				Vector3 btnPos = GetButtonSuitableDispPos((BTN_ID)i);
				Vector2 btnSize = GetButtonSuitableDispSize((BTN_ID)i);
				btnCtrl.SetPos(btnPos);
				btnCtrl.SetSize(btnSize);

				Vector3 msgPos = GetMessageSuitableDispPos((BTN_ID)i);
				Vector2 msgSize = GetMessageSuitableDispSize((BTN_ID)i);
				// The scale is label height / 64, so the canvas is always 64 high; a 386x64 label
				// draws at scale 1 on a 386x64 canvas.
				float msgScaleRatio = msgSize.y / BTN_MSG_RES_SIZE_Y;
				Vector2 msgCanvasSize = msgSize / msgScaleRatio;

				msgCtrl.SetEnable(true);
				msgCtrl.SetDisp(isDisp);
				msgCtrl.SetPos(msgPos);
				msgCtrl.SetScale(new Vector3(msgScaleRatio, msgScaleRatio, 1.0f));
				msgCtrl.SetColor(( isPressed ) ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);

				// Hidden buttons keep their last label until they are shown again.
				if ( isDisp )
				{
					if ( btnInfoes_[i].text != btnInfoes_[i].msgText
					||   !msgCanvasSize.Equals(btnInfoes_[i].msgCanvasSize) )
					{
						solritor.Font font = msgCtrl.GetMessage().GetFont();
						string str = btnInfoes_[i].text;

						Vector2 textSize = font.GetStringDrawSize(str);
						float orgTextWidth = textSize.x;
						float limitTextWidth = msgCanvasSize.x;
						str = TimelineDataHelper.GetSizeReducedString(str, orgTextWidth, limitTextWidth);
						
						msgCtrl.StartMessage(str);
						btnInfoes_[i].msgText = str;
						btnInfoes_[i].msgCanvasSize = msgCanvasSize;
					}
				}
			}
		}
		
		private void SetupClearIconDisp()
		{
			if ( clearIcon_ != null )
			{
				// Cleared takes precedence in the item ID, and "clear" is used only when claimable
				// but not cleared.
				bool isActive = ( isCleared_ || isRewardClaimable_ );
				
				clearIcon_.SetDisp(( isDisp_ && isActive ));
				clearIcon_.SetOperate(( isOperate_ && isActive ));

				if ( isDisp_ && isActive )
				{
					// The icon is centred 32 left of and 32 below the title anchor, so its right
					// edge meets the end of the title line.
					Vector3 pos = new Vector3(clearIconTailPos_.x + ( -CLEAR_ICON_DISP_SIZE_X * 0.5f ),
											  clearIconTailPos_.y + ( -CLEAR_ICON_DISP_SIZE_Y * 0.5f ),
											  baseDispPos_.z + ( dispRangeZ_ * 0.1f ));
					Vector2 size = new Vector2(CLEAR_ICON_DISP_SIZE_X, CLEAR_ICON_DISP_SIZE_Y);
					
					clearIcon_.SetItemID(isCleared_ ? "star" : ( isRewardClaimable_ ? "clear" : string.Empty ));
					clearIcon_.SetPos(pos);
					clearIcon_.SetSize(size);
				}

				// Runs every frame, even while the icon is hidden.
				clearIcon_.Update();
			}
		}

		private void SetupRewardIconDisp()
		{
			if ( rewardIcon_ != null )
			{
				// Active whenever a quest is set, even one with an empty ID that draws no text.
				bool isActive = ( quest_ != null );

				rewardIcon_.SetDisp(( isDisp_ && isActive ));
				rewardIcon_.SetOperate(( isOperate_ && isActive ));

				if ( isDisp_ && isActive )
				{
					// The centre is offset by +36 and -36 from the anchor, putting the icon's
					// top-left corner on it. The same rectangle is used for the icon's button.
					Vector3 pos = new Vector3(rewardIconHeadPos_.x + ( REWARD_ICON_DISP_SIZE_X * 0.50f ),
											  rewardIconHeadPos_.y + ( -REWARD_ICON_DISP_SIZE_Y * 0.50f ),
											  baseDispPos_.z + ( dispRangeZ_ * 0.1f ));
					Vector2 size = new Vector2(REWARD_ICON_DISP_SIZE_X, REWARD_ICON_DISP_SIZE_Y);

					// Only item rewards make the icon a usable button.
					if ( !string.IsNullOrEmpty(quest_.RewardItem) )
					{
						rewardIcon_.SetItemID(quest_.RewardItem);
						rewardIcon_.SetButtonUse(true);
					}
					else
					{
						rewardIcon_.SetItemID("ingredient_Gold");
						rewardIcon_.SetButtonUse(false);
					}

					rewardIcon_.SetPos(pos);
					rewardIcon_.SetSize(size);
					rewardIcon_.SetButtonPos(pos);
					rewardIcon_.SetButtonSize(size);
				}

				rewardIcon_.Update();
			}
		}

		/*
		 * TagParser
		 */
		private void CreateTagParser()
		{
			parser_ = new TextTagParser();
			solritor.Debug.Assert(parser_ != null);
		}

		/// <summary>
		/// The null check lets Term run more than once.
		/// </summary>
		private void DestroyTagParser()
		{
			if ( parser_ != null )
			{
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
