/*
 * Builds and drives a settings menu of twelve buttons, each with a text label; two of them also
 * have an alternate label. Init registers the static build tables with UIMng, finds the created
 * controls by name and keeps them per id in btnInfos_, and Term unregisters them in reverse order.
 * Each Update lays out every button in Layout as rows between the navigation bar and the tab
 * holder, and picks animations and label colours from focus and toggle state. It redraws label
 * text only when the canvas size or the sound volume changes. Callers set per-button display,
 * operate and toggle flags, and must poll IsButtonDecide before Update, because Update clears any
 * decided press.
 */
using System; 
using System.Collections.Generic;
using UnityEngine;

using solritor;

namespace Pelrania
{
	/// <summary>
	/// 各種メニュー（その他）
	/// </summary>
	public class MiscMenu : CommonPartsBase
	{
		/// <summary>
		/// Init runs from the constructor, so UIMng.GetInstance() is used as soon as a MiscMenu is
		/// built.
		/// </summary>
		public MiscMenu()
		{
			Init();
		}

		/// <summary>
		/// Unregisters the controls and nulls btnInfos_. After this every public method does
		/// nothing or returns false, because each one checks btnInfos_ for null first.
		/// </summary>
		public void	PreDestroy()
		{
			Term();
		}
		
		//更新
		public void	Update()
		{
			// Runs the full layout pass each frame. Read IsButtonDecide before calling this,
			// because the pass resets any button that is in the decided state.
			SetupButtonDisp();
		}
		
		/// <summary>
		/// Applies one enable flag to the button and to both message controls of every entry,
		/// ignoring each entry's own isDisp and isOperate flags.
		/// </summary>
		public void SetUIEnable(bool isUIEnable)
		{
			if (btnInfos_ != null)
			{
				foreach (BtnInfo info in btnInfos_.Values)
				{
					if (info != null)
					{
						if (info.btnCtrl != null)
						{
							info.btnCtrl.SetEnable(isUIEnable);
						}

						if (info.msgCtrl != null)
						{
							info.msgCtrl.SetEnable(isUIEnable);
						}
						
						if (info.secondaryMsgCtrl != null)
						{
							info.secondaryMsgCtrl.SetEnable(isUIEnable);
						}
					}
				}
			}
		}
		
		public override void	SetDisp(bool isDisp)
		{
			// Defaults to the animated transition rather than the immediate one.
			SetDisp(isDisp, false);
		}
		
		public override void	SetDisp(bool isDisp, bool isImmediately)
		{
			// A button shows only when both this menu-wide flag and its own isDisp are true. The
			// primary label shows when not toggled and the secondary when toggled, so at most one
			// of the two is visible. The next Update overrides these settings per frame.
			isDisp_ = isDisp;

			if (btnInfos_ != null)
			{
				foreach (BtnInfo info in btnInfos_.Values)
				{
					if (info != null)
					{
						if (info.btnCtrl != null)
						{
							info.btnCtrl.SetDisp(isDisp_ && info.isDisp, isImmediately);
						}

						if (info.msgCtrl != null)
						{
							info.msgCtrl.SetDisp(isDisp_ && info.isDisp && !info.isToggle, isImmediately);
						}
						
						if (info.secondaryMsgCtrl != null)
						{
							info.secondaryMsgCtrl.SetDisp(isDisp_ && info.isDisp && info.isToggle, isImmediately);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// 操作中かどうか
		/// </summary>
		public bool	IsOperating()
		{
			// Returns true as soon as any button control reports it is being operated. Returns
			// false with no entries or after Term.
			if (btnInfos_ != null)
			{
				foreach (BtnInfo info in btnInfos_.Values)
				{
					if     (info != null
						&&  info.btnCtrl != null
						&&  info.btnCtrl.IsOperating()
					){
						return	true;
					}
				}	
			}

			return	false;
		}
		
		/// <summary>
		/// 全てのボタンをリセット
		/// </summary>
		public void	ResetAllButton()
		{
			// Uses the same Reset call that the layout pass uses to clear a decided button, so
			// later IsButtonDecide checks in the same frame see the cleared state.
			if (btnInfos_ != null)
			{
				foreach (BtnInfo info in btnInfos_.Values)
				{
					if     (info != null
						&&  info.btnCtrl != null
					){
						info.btnCtrl.Reset();
					}
				}
			}
		}


		public void	SetButtonDisp(BTN_ID id, bool isDisp)
		{
			// Only stores the flag; it takes effect at the next Update or SetDisp. Ids without an
			// entry are ignored.
			if     (btnInfos_ != null
				&&  btnInfos_.ContainsKey(id)
			){
				btnInfos_[id].isDisp = isDisp;
			}
		}
		
		public void	SetButtonOperate(BTN_ID id, bool isOperate)
		{
			// Takes effect at the next Update, through SetInput and the choice of disable
			// animation.
			if     (btnInfos_ != null 
				&&  btnInfos_.ContainsKey(id)
			){
				btnInfos_[id].isOperate = isOperate;
			}
		}
		
		public void	SetButtonToggle(BTN_ID id, bool isToggle)
		{
			if     (btnInfos_ != null 
				&&  btnInfos_.ContainsKey(id)
			){
				// Unlike the other setters, this swaps which label is visible at once, with no
				// animation. It uses only the button's own isDisp, not the menu-wide flag.
				btnInfos_[id].isToggle = isToggle;
				
				if (btnInfos_[id].msgCtrl != null)
				{
					btnInfos_[id].msgCtrl.SetDisp(!isToggle && btnInfos_[id].isDisp, true);
				}
				
				if (btnInfos_[id].secondaryMsgCtrl != null)
				{
					btnInfos_[id].secondaryMsgCtrl.SetDisp(isToggle && btnInfos_[id].isDisp, true);
				}
			}
		}
		
		public bool	IsButtonDecide(BTN_ID id)
		{
			// Returns false before Init, after Term, or when the id has no button control.
			return	btnInfos_ != null
				&&  btnInfos_.ContainsKey(id)
				&&  btnInfos_[id].btnCtrl != null
				&&  btnInfos_[id].btnCtrl.IsDecide();
		}


		private void	Init()
		{
			isDisp_    = false;
			isOperate_ = true;

			// The lookups below search by the names held in these same tables, so registration
			// must come first.
			UIMng.GetInstance().AddWindowButtonList(g_infoList.Values);
			UIMng.GetInstance().AddMessageList(g_msgInfoList.Values);
			UIMng.GetInstance().AddMessageList(g_secondaryMsgInfoList.Values);
			
			// Holds one entry for every BTN_ID, even if a control lookup fails; controls that were
			// not found stay null and are skipped later.
			btnInfos_ = new Dictionary<BTN_ID, BtnInfo>();
			
			foreach (BTN_ID id in Enum.GetValues(typeof(BTN_ID)))
			{
				// Every button starts displayed, operable, not pressed and not toggled.
				BtnInfo info = new BtnInfo(true, true, false);
				
				// Every id needs a button entry and a primary message entry; without one, the
				// dictionary indexer after the assert throws KeyNotFoundException.
				solritor.Debug.Assert(g_infoList.ContainsKey(id));
				UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[id].name_);
				
				if (btnCtrl != null)
				{
					info.btnCtrl = btnCtrl;
				}

				solritor.Debug.Assert(g_msgInfoList.ContainsKey(id));
				UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[id].name_);

				if (msgCtrl != null)
				{
					info.msgCtrl = msgCtrl;
				}

				// Secondary labels are optional; only ids present in g_secondaryMsgInfoList get
				// one.
				if (g_secondaryMsgInfoList.ContainsKey(id))
				{
					msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_secondaryMsgInfoList[id].name_);
					
					if (msgCtrl != null)
					{
						info.secondaryMsgCtrl = msgCtrl;
					}
				}

				btnInfos_.Add(id, info);
			}
		}

		private void	Term()
		{
			// Unregisters the three tables in the reverse of the order Init registered them.
			UIMng.GetInstance().DeleteMessageList(g_secondaryMsgInfoList.Values);
			UIMng.GetInstance().DeleteMessageList(g_msgInfoList.Values);
			UIMng.GetInstance().DeleteWindowButtonList(g_infoList.Values);

			if (btnInfos_ != null)
			{
				btnInfos_.Clear();
				btnInfos_ = null;
			}
		}




		
		private void	SetupButtonDisp()
		{
			if (btnInfos_ == null)
			{
				return;
			}
			
			// Walks Layout rather than btnInfos_, so only ids placed in Layout are laid out. y is
			// the row index and x the column index passed to the position and size helpers.
			for (int y=0; y<Layout.Length; y++)
			{
				BTN_ID[] buttons = Layout[y];
				for (int x=0; x<buttons.Length; x++)
				{
					BTN_ID id = buttons[x];
					
					if (!btnInfos_.ContainsKey(id))
					{
						continue;
					}
					
					BtnInfo info = btnInfos_[id];
					UIWindowButtonCtrl btnCtrl = info.btnCtrl;
					UIMessageCtrl normalMsgCtrl;
					UIMessageCtrl secondaryMsgCtrl;

					// When a toggled button has a secondary label, the two controls swap roles:
					// the secondary becomes the visible label and the primary is hidden further
					// down.
					if (info.secondaryMsgCtrl != null && info.isToggle)
					{
						normalMsgCtrl = info.secondaryMsgCtrl;
						secondaryMsgCtrl = info.msgCtrl;
					}
					else
					{
						normalMsgCtrl = info.msgCtrl;
						secondaryMsgCtrl = info.secondaryMsgCtrl;
					}
					
					// Buttons whose control or active label was not found are skipped entirely.
					if (btnCtrl == null || normalMsgCtrl == null)
					{
						continue;
					}

					bool dispViewing = (isDisp_ && info.isDisp);
					bool inputViewing = (isOperate_ && info.isOperate);
					// A button counts as lit when it holds UI focus or isPress is set. This drives
					// both the off animation and the label colour.
					bool normalOnOffState = (UIMng.GetInstance().GetFocusControl() == btnCtrl || info.isPress);
					
					// VOLUME_LABEL keeps its button hidden and unclickable, so only its message is
					// drawn, as a volume readout.
					btnCtrl.SetDisp(dispViewing && !(id == BTN_ID.VOLUME_LABEL));
					btnCtrl.SetInput(inputViewing && !(id == BTN_ID.VOLUME_LABEL));

					Vector3 btnDispPos = GetButtonSuitableDispPos(y, x);
					Vector2 btnDispSize = GetButtonSuitableDispSize(y, x);
					btnCtrl.SetPos(btnDispPos);
					btnCtrl.SetSize(btnDispSize);
					
					if (info.secondaryMsgCtrl != null && info.isToggle)
					{
						// For all three states, toggled buttons use animation 2, the number every
						// build entry gives as its disable animation.
						btnCtrl.SetOffAnimNo(2);
						btnCtrl.SetOnAnimNo(2);
						btnCtrl.SetDisableAnimNo(2);
					}
					else
					{
						// A focused button plays the on animation even in its off state, so focus
						// looks the same as pressed.
						btnCtrl.SetOffAnimNo(normalOnOffState ? g_infoList[id].animNoOn_ : g_infoList[id].animNoOff_);
						btnCtrl.SetOnAnimNo(g_infoList[id].animNoOn_);
						// When the whole menu is locked but this button is itself operable, its
						// disabled state uses the off animation instead of the disable animation.
						btnCtrl.SetDisableAnimNo(!isOperate_ && info.isOperate ? g_infoList[id].animNoOff_ : g_infoList[id].animNoDisable_);
					}

					// Clears a decided press every frame, which is why the decision must be read
					// before Update.
					if (btnCtrl.IsDecide())
					{
						btnCtrl.Reset();
					}
					
					Vector3 msgDispPos = GetMessageSuitableDispPos(y, x);
					Vector2 msgDispSize = GetMessageSuitableDispSize(y, x);
				
					// Labels are scaled to the button height against the 64-unit reference, and
					// the canvas is enlarged by the inverse so text fits the scaled width. For
					// example, a 48-high button gives a scale of 0.75, so an 85.3-wide message
					// area becomes a 113.8-wide canvas.
					float msgDispScaleY = btnDispSize.y / MSG_RES_SIZE_Y;
					Vector2 msgCanvasSize = msgDispSize / msgDispScaleY;
					
					normalMsgCtrl.SetDisp(dispViewing);

					normalMsgCtrl.SetPos(msgDispPos);
					normalMsgCtrl.SetScale(new Vector3(msgDispScaleY, msgDispScaleY, 1.0f));

					if (id == BTN_ID.VOLUME_LABEL)
					{
						normalMsgCtrl.SetColor(GameConst.BLACK_COLOR);
					}
					else
					{
						normalMsgCtrl.SetColor(normalOnOffState ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);
					}
					
					if (secondaryMsgCtrl != null)
					{
						// Keeps the inactive label of a toggle pair hidden every frame.
						secondaryMsgCtrl.SetDisp(false);
					}
					
					// Redraws only when the canvas size differs from the one stored at the last
					// draw, or, for VOLUME_LABEL, when the sound volume differs from the cached
					// volume_.
					if (!msgCanvasSize.Equals(info.msgCanvasSize) || (id == BTN_ID.VOLUME_LABEL && SoundManager.GetVolume() != volume_))
					{
						// The primary string always goes into msgCtrl's font and the secondary
						// string into secondaryMsgCtrl's font, whichever one is visible this
						// frame, so a toggle swap needs no redraw.
						solritor.Font font = info.msgCtrl.GetMessage().GetFont();
							
						font.ClearDraw();

                        if (g_msgInfoList.ContainsKey(id))
						{
							Vector2 dispStrSize;

							string	str = g_msgInfoList[id].dispString_;
						
							dispStrSize = font.GetStringDrawSize(str);
							// Shortens the string to the canvas width using its measured width. It
							// is measured again below so it can be centred.
							str = TimelineDataHelper.GetSizeReducedString(str, dispStrSize.x, msgCanvasSize.x);
						
							if (id == BTN_ID.VOLUME_LABEL)
							{
								volume_ = SoundManager.GetVolume();
								// The volume replaces $0 after shortening. volume_ is cached so
								// later frames redraw only when the volume changes.
								str = str.Replace("$0", volume_.ToString());
							}
						
							dispStrSize = font.GetStringDrawSize(str);
							// Drawing at minus half the string size centres the text on the
							// message origin.
							font.DrawString(str, dispStrSize * -0.5f, true);
						
							if     (info.secondaryMsgCtrl != null
								&&  g_secondaryMsgInfoList.ContainsKey(id)
							){
								font = info.secondaryMsgCtrl.GetMessage().GetFont();
							
								font.ClearDraw();
							
								str = g_secondaryMsgInfoList[id].dispString_;

								dispStrSize = font.GetStringDrawSize(str);
								str = TimelineDataHelper.GetSizeReducedString(str, dispStrSize.x, msgCanvasSize.x);
								dispStrSize = font.GetStringDrawSize(str);

								font.DrawString(str, dispStrSize * -0.5f, true);
							}

						
							// Recorded so that the size check above skips redraws until the layout
							// changes.
							info.msgCanvasSize = msgCanvasSize;
						}
					}
				}
			}
		}

		/// <summary>
		/// Spreads rows evenly between the bottom of the navigation bar and the top of the tab
		/// holder, using Layout.Length + 1 gaps. Columns split a band 0.7 of the screen width,
		/// centred on x = 0. Example at 640x1136, ratio 1, bar height 100, tab height 120: top is
		/// 468 and bottom is -448, so row 0 sits at 468 - 916/11 ≈ 384.7. Each column of the
		/// three-button row is 448/3 ≈ 149.3 wide, so column 1 sits at 149.3*1.5 - 224 = 0.
		/// </summary>
		private Vector3	GetButtonSuitableDispPos(int rowIndex, int columnIndex = 0)
		{
			Vector3 dispPos;

			Vector2 navigationBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 tabHolderSize = HomeTab.GetSuitableDispSize();

			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			
			float menutTop = resolution.y * 0.5f / resolutionRatio - navigationBarSize.y;
			float menutBottom = resolution.y * -0.5f / resolutionRatio + tabHolderSize.y;
			float menuWidth = resolution.x * BTN_DISP_RATIO_X / resolutionRatio;
			float areaWidth = menuWidth / Layout[rowIndex].Length;

			dispPos.x = areaWidth * (columnIndex + 0.5f) - menuWidth / 2.0f;
			dispPos.y = menutTop + (menutBottom - menutTop) * (1 + rowIndex) / (1 + Layout.Length);
			dispPos.z = BTN_POS_Z;

			return	dispPos;
		}

		/// <summary>
		/// Width is the column width used by the position helper. Height is BTN_DISP_SIZE_Y times
		/// the dpi ratio over the resolution ratio, capped at the row spacing so rows cannot
		/// overlap. In the example above the cap is 916/11 ≈ 83.3, so a dpi ratio of 1.5 (height
		/// 96) is clamped to 83.3.
		/// </summary>
		private Vector2	GetButtonSuitableDispSize(int rowIndex, int columnIndex = 0)
		{
			Vector2 dispSize;

			Vector2 navigationBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 tabHolderSize = HomeTab.GetSuitableDispSize();

			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			float dpiRatio        = GameConst.GetDpiRatio();

			dispSize.x = resolution.x * BTN_DISP_RATIO_X / resolutionRatio / Layout[rowIndex].Length;
			dispSize.y = BTN_DISP_SIZE_Y / resolutionRatio * dpiRatio;

			float menutTop = resolution.y * 0.5f / resolutionRatio - navigationBarSize.y;
			float menutBottom = resolution.y * -0.5f / resolutionRatio + tabHolderSize.y;
			float areaHeight = Mathf.Abs(menutBottom - menutTop) / (1 + Layout.Length);

			if (dispSize.y > areaHeight)
			{
				dispSize.y = areaHeight;
			}

			return	dispSize;
		}

		private Vector3	GetMessageSuitableDispPos(int rowIndex, int columnIndex = 0)
		{
			// Same x and y as the button; only z differs, so the label and the button sit at
			// separate depths.
			Vector3 dispPos = GetButtonSuitableDispPos(rowIndex, columnIndex);
			return	new Vector3(dispPos.x, dispPos.y, MSG_POS_Z);
		}

		private Vector2	GetMessageSuitableDispSize(int rowIndex, int columnIndex = 0)
		{
			Vector2 dispSize = GetButtonSuitableDispSize(rowIndex, columnIndex);
			
			Vector2 buttonDispSize;
			float resolutionRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			
			// Removes the inside margin from both sides, scaled like the height. For example, a
			// 149.3-wide button at ratio 1 and dpi 1 leaves 149.3 - 64 = 85.3. The height stays
			// the button's.
			buttonDispSize.x = dispSize.x - (BTN_INSIDE_MARGIN_X * 2) / resolutionRatio * dpiRatio;
			buttonDispSize.y = dispSize.y;
			
			return	buttonDispSize;
		}





		/// <summary>
		/// Runtime state for one button: the flags callers set, the controls found in Init, and the
		/// canvas size at the last text draw.
		/// </summary>
		private class BtnInfo
		{
			public bool isDisp;
			public bool isOperate;
			public bool isPress;
			public bool isToggle;
			
			public UIWindowButtonCtrl btnCtrl;
			public UIMessageCtrl      msgCtrl;
			public UIMessageCtrl      secondaryMsgCtrl;
			
			/// <summary>
			/// Starts at zero, so the first pass with a nonzero canvas draws the text.
			/// </summary>
			public Vector2 msgCanvasSize;
		
			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
			{
				isDisp    = _isDisp;
				isOperate = _isOperate;
				isPress   = _isPress;
				
				isToggle = false;
				
				btnCtrl          = null;
				msgCtrl          = null;
				secondaryMsgCtrl = null;
				
				msgCanvasSize = Vector2.zero;
			}
		}
		
		/// <summary>
		/// These values key all three build tables and btnInfos_. Init asserts that every value has
		/// entries in the first two tables.
		/// </summary>
		public	enum	BTN_ID
		{
			AVATAR_REEDIT = 0, 
			PLAYING_GUIDE, //プレイングガイド
			FACEBOOK_LOG_IN_OUT, 
			NOTIFICATIONS_ON_OFF, 
			VOLUME_DOWN, 
			VOLUME_LABEL, 
			VOLUME_UP, 
			OFFICIAL_PAGE, //公式ページ
			USER_POLICY, //規約
			PRIVACY_POLICY, //プライバシーポリシー
			FUND,//資金決済法に基づく表示
			TRADING,//取引に関する法律に基づく表示
		}

		

		
		/// <summary>
		/// BTN_DISP_RATIO_X is the fraction of screen width the menu band spans. MSG_RES_SIZE_Y is
		/// the button height at which the label scale is 1.
		/// </summary>
		private	static	readonly	float	BTN_POS_Z            = -17.02f;
		private	static	readonly	float	MSG_POS_Z            = -17.04f;
		private	static	readonly	float	BTN_INSIDE_MARGIN_X  = 32.0f;
		private	static	readonly	float	BTN_DISP_RATIO_X     = 0.7f;
		private	static	readonly	float	BTN_DISP_SIZE_Y      = 64.0f;
		private	static	readonly	float	MSG_RES_SIZE_Y        = 64.0f;
		
		/// <summary>
		/// Rows run from top to bottom, and each inner array is split evenly across the menu width.
		/// The volume row holds three buttons; every other row holds one.
		/// </summary>
		private	static	readonly	BTN_ID[][]	Layout =
		{
			new BTN_ID[]{BTN_ID.AVATAR_REEDIT},
			new BTN_ID[]{BTN_ID.PLAYING_GUIDE },
			new BTN_ID[]{BTN_ID.FACEBOOK_LOG_IN_OUT },
			new BTN_ID[]{BTN_ID.NOTIFICATIONS_ON_OFF },
			new BTN_ID[]{BTN_ID.VOLUME_DOWN, BTN_ID.VOLUME_LABEL, BTN_ID.VOLUME_UP },
			new BTN_ID[]{BTN_ID.OFFICIAL_PAGE },
			new BTN_ID[]{BTN_ID.USER_POLICY },
			new BTN_ID[]{BTN_ID.PRIVACY_POLICY },
			new BTN_ID[]{BTN_ID.FUND },
			new BTN_ID[]{BTN_ID.TRADING }
		};

		/// <summary>
		/// Button build info, registered with UIMng in Init. The first field is the lookup name,
		/// and the three animation numbers feed the animation choice in the layout pass. Every
		/// entry after the first names the first as its parent.
		/// </summary>
		private static	Dictionary<BTN_ID, UIWindowButtonBuildInfo>	g_infoList = new Dictionary<BTN_ID, UIWindowButtonBuildInfo>()
			{
				{BTN_ID.AVATAR_REEDIT, 
					new UIWindowButtonBuildInfo
					(
					 "WinMMAvatarReedit",		// 識別子
					 Vector3.zero,	// 表示座標
					 Vector2.zero,	// 表示サイズ
					 GameConst.CommonAffirmativeButtonUvs,	// UV情報
					 true,			// 無効的アニメ更新
					 0,				// OFFアニメ
					 1,				// ONアニメ
					 2,				// 選択不可アニメ
					 "common/button_01",		// テクスチャ
					 ""				// 親名
					)
				},
                {BTN_ID.PLAYING_GUIDE, 
					new UIWindowButtonBuildInfo
					(
					 "WinMMPlayingGuide",		// 識別子
					 Vector3.zero,	// 表示座標
					 Vector2.zero,	// 表示サイズ
                     GameConst.CommonAffirmativeButtonUvs,	// UV情報
					 true,			// 無効的アニメ更新
					 0,				// OFFアニメ
					 1,				// ONアニメ
					 2,				// 選択不可アニメ
					 "common/button_01",		// テクスチャ
					 "WinMMAvatarReedit"				// 親名
					)
				},
				{BTN_ID.FACEBOOK_LOG_IN_OUT, 
					new UIWindowButtonBuildInfo
					(
					 "WinMMFbLogInOut",		// 識別子
					 Vector3.zero,	// 表示座標
					 Vector2.zero,	// 表示サイズ
					 GameConst.CommonAffirmativeButtonUvs,	// UV情報
					 true,			// 無効的アニメ更新
					 0,				// OFFアニメ
					 1,				// ONアニメ
					 2,				// 選択不可アニメ
					 "common/button_01",		// テクスチャ
					 "WinMMAvatarReedit"				// 親名
					)
				},
				{BTN_ID.NOTIFICATIONS_ON_OFF, 
					new UIWindowButtonBuildInfo
					(
					 "WinMMNotificationsOnOff",		// 識別子
					 Vector3.zero,	// 表示座標
					 Vector2.zero,	// 表示サイズ
					 GameConst.CommonAffirmativeButtonUvs,	// UV情報
					 true,			// 無効的アニメ更新
					 0,				// OFFアニメ
					 1,				// ONアニメ
					 2,				// 選択不可アニメ
					 "common/button_01",		// テクスチャ
					 "WinMMAvatarReedit"				// 親名
					)
				},
				{BTN_ID.VOLUME_DOWN, 
					new UIWindowButtonBuildInfo
					(
					 "WinMMVolumeDown",		// 識別子
					 Vector3.zero,	// 表示座標
					 Vector2.zero,	// 表示サイズ
					 GameConst.CommonAffirmativeButtonUvs,	// UV情報
					 true,			// 無効的アニメ更新
					 0,				// OFFアニメ
					 1,				// ONアニメ
					 2,				// 選択不可アニメ
					 "common/button_01",		// テクスチャ
					 "WinMMAvatarReedit"				// 親名
					)
				},
				{BTN_ID.VOLUME_LABEL, 
					new UIWindowButtonBuildInfo
					(
					 "WinMMVolume",		// 識別子
					 Vector3.zero,	// 表示座標
					 Vector2.zero,	// 表示サイズ
					 GameConst.CommonAffirmativeButtonUvs,	// UV情報
					 true,			// 無効的アニメ更新
					 0,				// OFFアニメ
					 1,				// ONアニメ
					 2,				// 選択不可アニメ
					 "common/button_01",		// テクスチャ
					 "WinMMAvatarReedit"				// 親名
					)
				},
				{BTN_ID.VOLUME_UP, 
					new UIWindowButtonBuildInfo
					(
					 "WinMMVolumeUp",		// 識別子
					 Vector3.zero,	// 表示座標
					 Vector2.zero,	// 表示サイズ
					 GameConst.CommonAffirmativeButtonUvs,	// UV情報
					 true,			// 無効的アニメ更新
					 0,				// OFFアニメ
					 1,				// ONアニメ
					 2,				// 選択不可アニメ
					 "common/button_01",		// テクスチャ
					 "WinMMAvatarReedit"				// 親名
					)
				},
				{BTN_ID.OFFICIAL_PAGE, 
					new UIWindowButtonBuildInfo
					(
					 "WinMMOfficialPage",		// 識別子
					 Vector3.zero,	// 表示座標
					 Vector2.zero,	// 表示サイズ
					 GameConst.CommonAffirmativeButtonUvs,	// UV情報
					 true,			// 無効的アニメ更新
					 0,				// OFFアニメ
					 1,				// ONアニメ
					 2,				// 選択不可アニメ
					 "common/button_01",		// テクスチャ
					 "WinMMAvatarReedit"				// 親名
					)
				},
				{BTN_ID.USER_POLICY, 
					new UIWindowButtonBuildInfo
					(
					 "WinMMUserPolicy",		// 識別子
					 Vector3.zero,	// 表示座標
					 Vector2.zero,	// 表示サイズ
					 GameConst.CommonAffirmativeButtonUvs,	// UV情報
					 true,			// 無効的アニメ更新
					 0,				// OFFアニメ
					 1,				// ONアニメ
					 2,				// 選択不可アニメ
					 "common/button_01",		// テクスチャ
					 "WinMMAvatarReedit"				// 親名
					)
				},
				{BTN_ID.PRIVACY_POLICY, 
					new UIWindowButtonBuildInfo
					(
					 "WinMMPrivacyPolicy",		// 識別子
					 Vector3.zero,	// 表示座標
					 Vector2.zero,	// 表示サイズ
					 GameConst.CommonAffirmativeButtonUvs,	// UV情報
					 true,			// 無効的アニメ更新
					 0,				// OFFアニメ
					 1,				// ONアニメ
					 2,				// 選択不可アニメ
					 "common/button_01",		// テクスチャ
					 "WinMMAvatarReedit"				// 親名
					)
				},
				{BTN_ID.FUND, 
					new UIWindowButtonBuildInfo
					(
					"WinMMFund",		// 識別子
					 Vector3.zero,	// 表示座標
					 Vector2.zero,	// 表示サイズ
					 GameConst.CommonAffirmativeButtonUvs,	// UV情報
					 true,			// 無効的アニメ更新
					 0,				// OFFアニメ
					 1,				// ONアニメ
					 2,				// 選択不可アニメ
					 "common/button_01",		// テクスチャ
					 "WinMMAvatarReedit"				// 親名
					)
				},
				{BTN_ID.TRADING, 
					new UIWindowButtonBuildInfo
					(
					 "WinMMTrading",		// 識別子
					 Vector3.zero,	// 表示座標
					 Vector2.zero,	// 表示サイズ
					 GameConst.CommonAffirmativeButtonUvs,	// UV情報
					 true,			// 無効的アニメ更新
					 0,				// OFFアニメ
					 1,				// ONアニメ
					 2,				// 選択不可アニメ
					 "common/button_01",		// テクスチャ
					 "WinMMAvatarReedit"				// 親名
					)
				},
			};
			
		/// <summary>
		/// Primary label for each button. Its display string is the text drawn in the layout pass;
		/// for VOLUME_LABEL, any $0 in that text is replaced by the volume.
		/// </summary>
		private static	Dictionary<BTN_ID, UIMessageBuildInfo>	g_msgInfoList = new Dictionary<BTN_ID, UIMessageBuildInfo>()
			{
				{BTN_ID.AVATAR_REEDIT, 
					new UIMessageBuildInfo
					(
					 "MsgMMAvatarReedit",		// 識別子
					 Vector3.zero,								// 表示座標
					 Vector2.zero,								// 表示サイズ(0の場合はデフォルト)
					 "MES_Misc_Menu_AvatarReedit",						// 表示文字列
					 TextMng.TextSetID.Game	// デフォルトのテキストセット (各メッセージはこの値を元に、カスタマイズされていたら上書きされる)
					)
				},
				{BTN_ID.PLAYING_GUIDE, 
					new UIMessageBuildInfo
					(
					 "MsgMMPlayingGuide",		// 識別子
					 Vector3.zero,								// 表示座標
					 Vector2.zero,								// 表示サイズ(0の場合はデフォルト)
					 "MES_Misc_Menu_PlayingGuide",						// 表示文字列
					 TextMng.TextSetID.Game	// デフォルトのテキストセット (各メッセージはこの値を元に、カスタマイズされていたら上書きされる)
					)
				},
				{BTN_ID.FACEBOOK_LOG_IN_OUT, 
					new UIMessageBuildInfo
					(
					 "MsgMMFbLogin",		// 識別子
					 Vector3.zero,								// 表示座標
					 Vector2.zero,								// 表示サイズ(0の場合はデフォルト)
					 "MES_Misc_Menu_FacebookLogin",						// 表示文字列
					 TextMng.TextSetID.Game	// デフォルトのテキストセット (各メッセージはこの値を元に、カスタマイズされていたら上書きされる)
					)
				},
				{BTN_ID.NOTIFICATIONS_ON_OFF, 
					new UIMessageBuildInfo
					(
					 "MsgMMNotificationsOn",		// 識別子
					 Vector3.zero,								// 表示座標
					 Vector2.zero,								// 表示サイズ(0の場合はデフォルト)
					 "MES_Misc_Menu_NotificationsOn",						// 表示文字列
					 TextMng.TextSetID.Game	// デフォルトのテキストセット (各メッセージはこの値を元に、カスタマイズされていたら上書きされる)
					)
				},
				{BTN_ID.VOLUME_DOWN, 
					new UIMessageBuildInfo
					(
					 "MsgMMVolumeDown",		// 識別子
					 Vector3.zero,								// 表示座標
					 Vector2.zero,								// 表示サイズ(0の場合はデフォルト)
					 "MES_Misc_Menu_VolumeDown",						// 表示文字列
					 TextMng.TextSetID.Game	// デフォルトのテキストセット (各メッセージはこの値を元に、カスタマイズされていたら上書きされる)
					)
				},
				{BTN_ID.VOLUME_LABEL, 
					new UIMessageBuildInfo
					(
					 "MsgMMVolumeLabel",		// 識別子
					 Vector3.zero,								// 表示座標
					 Vector2.zero,								// 表示サイズ(0の場合はデフォルト)
					 "MES_Misc_Menu_Volume",						// 表示文字列
					 TextMng.TextSetID.Game	// デフォルトのテキストセット (各メッセージはこの値を元に、カスタマイズされていたら上書きされる)
					)
				},
				{BTN_ID.VOLUME_UP, 
					new UIMessageBuildInfo
					(
					 "MsgMMVolumeUp",		// 識別子
					 Vector3.zero,								// 表示座標
					 Vector2.zero,								// 表示サイズ(0の場合はデフォルト)
					 "MES_Misc_Menu_VolumeUp",						// 表示文字列
					 TextMng.TextSetID.Game	// デフォルトのテキストセット (各メッセージはこの値を元に、カスタマイズされていたら上書きされる)
					)
				},
				{BTN_ID.OFFICIAL_PAGE, 
					new UIMessageBuildInfo
					(
					 "MsgMMOfficialPage",		// 識別子
					 Vector3.zero,								// 表示座標
					 Vector2.zero,								// 表示サイズ(0の場合はデフォルト)
					 "MES_Misc_Menu_OfficialPage",						// 表示文字列
					 TextMng.TextSetID.Game	// デフォルトのテキストセット (各メッセージはこの値を元に、カスタマイズされていたら上書きされる)
					)
				},
				{BTN_ID.USER_POLICY, 
					new UIMessageBuildInfo
					(
					 "MsgMMUserPolicy",		// 識別子
					 Vector3.zero,								// 表示座標
					 Vector2.zero,								// 表示サイズ(0の場合はデフォルト)
					 "MES_Misc_Menu_UserPolicy",						// 表示文字列
					 TextMng.TextSetID.Game	// デフォルトのテキストセット (各メッセージはこの値を元に、カスタマイズされていたら上書きされる)
					)
				},
				{BTN_ID.PRIVACY_POLICY, 
					new UIMessageBuildInfo
					(
					 "MsgMMPrivacyPolicy",		// 識別子
					 Vector3.zero,								// 表示座標
					 Vector2.zero,								// 表示サイズ(0の場合はデフォルト)
					 "MES_Misc_Menu_PrivacyPolicy",						// 表示文字列
					 TextMng.TextSetID.Game	// デフォルトのテキストセット (各メッセージはこの値を元に、カスタマイズされていたら上書きされる)
					)
				},
				{BTN_ID.FUND, 
					new UIMessageBuildInfo
					(
					 "MsgMMFund",		// 識別子
					 Vector3.zero,								// 表示座標
					 Vector2.zero,								// 表示サイズ(0の場合はデフォルト)
					 "MES_Misc_Menu_Fund",						// 表示文字列
					 TextMng.TextSetID.Game	// デフォルトのテキストセット (各メッセージはこの値を元に、カスタマイズされていたら上書きされる)
					)
				},
				{BTN_ID.TRADING, 
					new UIMessageBuildInfo
					(
					 "MsgMMTrading",		// 識別子
					 Vector3.zero,								// 表示座標
					 Vector2.zero,								// 表示サイズ(0の場合はデフォルト)
					 "MES_Misc_Menu_Trading",						// 表示文字列
					 TextMng.TextSetID.Game	// デフォルトのテキストセット (各メッセージはこの値を元に、カスタマイズされていたら上書きされる)
					)
				}
			};
			
		/// <summary>
		/// Alternate labels for only the two toggleable buttons, shown in place of the primary
		/// label while the toggle is on.
		/// </summary>
		private static Dictionary<BTN_ID, UIMessageBuildInfo>	g_secondaryMsgInfoList = new Dictionary<BTN_ID, UIMessageBuildInfo>()
			{
				{BTN_ID.FACEBOOK_LOG_IN_OUT, 
					new UIMessageBuildInfo
					(
					 "MsgMMFbLogout",		// 識別子
					 Vector3.zero,								// 表示座標
					 Vector2.zero,								// 表示サイズ(0の場合はデフォルト)
					 "MES_Misc_Menu_FacebookLogout",						// 表示文字列
					 TextMng.TextSetID.Game	// デフォルトのテキストセット (各メッセージはこの値を元に、カスタマイズされていたら上書きされる)
					)
				},
				{BTN_ID.NOTIFICATIONS_ON_OFF, 
					new UIMessageBuildInfo
					(
					 "MsgMMNotificationsOff",		// 識別子
					 Vector3.zero,								// 表示座標
					 Vector2.zero,								// 表示サイズ(0の場合はデフォルト)
					 "MES_Misc_Menu_NotificationsOff",						// 表示文字列
					 TextMng.TextSetID.Game	// デフォルトのテキストセット (各メッセージはこの値を元に、カスタマイズされていたら上書きされる)
					)
				}
				
			};
		
		/// <summary>
		/// Null before Init completes and after Term.
		/// </summary>
		private Dictionary<BTN_ID, BtnInfo> btnInfos_;
		/// <summary>
		/// The volume last written into the VOLUME_LABEL text. It starts at 0 and is compared with
		/// SoundManager.GetVolume() each frame.
		/// </summary>
		private int									volume_;
	}
}
