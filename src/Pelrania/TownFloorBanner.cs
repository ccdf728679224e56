/*
 * Shows a dungeon banner built from three stacked parts: an image banner, a main bar with the
 * dungeon name and a sub bar with its manual text. Each part is a UI window button paired with a
 * message control, registered with UIMng under fixed names. Update first advances an entry
 * animation that moves dispOfsRatio_ from 1 to 0, then lays out every part from static size and
 * position helpers that depend on resolution, DPI and the sizes of HomeNaviBar, HomeTab and
 * HomeStamina. SetupDungeon picks the banner image and the text source, and a part shows only when
 * both SetDisp and its own flag are on.
 */
using System;
using UnityEngine;

namespace Pelrania
{
	public class TownFloorBanner : CommonPartsBase
	{
		//-------------------------------------------------------------------------
		public enum BTN_ID
		{
			/// <summary>
			/// Indexes btnInfoes_ and both static build tables in the same order; NUM is the part
			/// count used by every loop.
			/// </summary>
			BANNER							= 0,
			MAIN_BAR,
			SUB_BAR,
			NUM,
		}

		//-------------------------------------------------------------------------
		private struct BtnInfo
		{
			/// <summary>
			/// Per-part state. msgText and msgDrawSize cache what was last drawn, so
			/// SetupButtonDisp redraws text only when either one changes.
			/// </summary>
			public bool						isDisp;
			public bool						isOperate;
			public UIWindowButtonCtrl		btnCtrl;
			public UIMessageCtrl			msgCtrl;
			public string					msgText;
			public string					msgSubText;
			public Vector2					msgDrawSize;

			/// <summary>
			/// msgText starts null, so the first visible frame with any non-null text draws.
			/// </summary>
			public BtnInfo(bool _isDisp,bool _isOperate)
			{
				isDisp						= _isDisp;
				isOperate					= _isOperate;
				btnCtrl						= null;
				msgCtrl						= null;
				msgText						= null;
				msgSubText					= null;
				msgDrawSize					= Vector2.zero;
			}
		}

		//-------------------------------------------------------------------------
		private const float					BTN_POS_Z						= -17.25f;
		/// <summary>
		/// The bars sit at a slightly lower z than the banner button and the messages lower still,
		/// which keeps the three layers apart.
		/// </summary>
		private const float					MAIN_BAR_POS_Z					= -17.27f;
		private const float					SUB_BAR_POS_Z					= -17.27f;
		private const float					MSG_POS_Z						= -17.29f;

		private const float					BNR_RES_SIZE_X					= 512.0f;
		private const float					BNR_RES_SIZE_Y					= 128.0f;
		private const float					BNR_DISP_RATIO_MAX_Y			= 0.2f;
		private const float					MAIN_BAR_DISP_SIZE_Y			= 48.0f;
		private const float					SUB_BAR_MSG_DISP_SIZE_Y			= 24.0f;

		private const float					MAIN_BAR_MSG_DISP_SIZE_RATIO_Y	= 0.6f;

		private const float					SUB_BAR_MSG_DISP_MARGIN_RATIO_LX = 0.05f;
		private const float					SUB_BAR_MSG_DISP_MARGIN_RATIO_RX = 0.05f;
		private const float					SUB_BAR_MSG_DISP_MARGIN_RATIO_TY = 0.05f;
		private const float					SUB_BAR_MSG_DISP_MARGIN_RATIO_BY = 0.05f;

		private const float					MAIN_BAR_MSG_DISP_MARGIN_RATIO_LX = 0.05f;

		private const float					MSG_RES_SIZE_Y					= 32.0f;

		/// <summary>
		/// Entry length in 1/60 s units: ProcEnter adds 60*deltaTime per Update, so 30 is about
		/// half a second of shown time.
		/// </summary>
		private const int					BAR_ENTER_TIME					= 30;

		/// <summary>
		/// Init creates the controls from these tables and looks them up again by the same names,
		/// and Term deletes them from the same lists; entries follow BTN_ID order.
		/// </summary>
		private static
		UIWindowButtonBuildInfo[]			g_winInfoList					= {
												new UIWindowButtonBuildInfo("WinTowFBBnr",			Vector3.zero,Vector2.zero,GameConst.CommonInventoryBarUvs,	false,0,0,0,"common/button_01",string.Empty),
												new UIWindowButtonBuildInfo("WinTowFBMB",			Vector3.zero,Vector2.zero,GameConst.CommonShopMainBarUvs,	true,0,0,0,"common/button_01",string.Empty),
												new UIWindowButtonBuildInfo("WinTowFBSB",			Vector3.zero,Vector2.zero,GameConst.CommonShopMainBarUvs,	true,0,0,0,"common/button_01",string.Empty),
											};

		private static
		Color								g_msgColor						= Color.white;
		private static
		Color								g_msgEdgeColor					= Color.black;

		private static
		UIMessageBuildInfo[]				g_msgInfoList					= {
												new UIMessageBuildInfo("MsgTowFBBnr",		Vector3.zero,Vector2.zero,string.Empty),
												new UIMessageBuildInfo("MsgTowFBMB",		Vector3.zero,Vector2.zero,string.Empty),
												new UIMessageBuildInfo("MsgTowFBSB",		Vector3.zero,Vector2.zero,string.Empty),
											};

		private string						dungeonID_;
		private int							enterStep_;
		private float						enterCount_;
		/// <summary>
		/// At 1 the bars are half a width off centre and fully transparent; at 0 they are in place
		/// at full alpha.
		/// </summary>
		private float						dispOfsRatio_;

		private TextTagParser				parser_;
		private BtnInfo[]					btnInfoes_;

		//-------------------------------------------------------------------------
		public TownFloorBanner()
		{
			Init();
		}

		//-------------------------------------------------------------------------
		public void PreDestroy()
		{
			Term();
		}
		public void Update()
		{
			ProcEnter();
			SetupButtonDisp();
		}

		//-------------------------------------------------------------------------
		public void SetUIEnable(bool isUIEnable)
		{
			// Each Update, SetupButtonDisp calls SetEnable(true) on every part that has both
			// controls, so a disable set here lasts only until the next Update.
			if (btnInfoes_ != null)
			{
				for (int i=0;i < (int)BTN_ID.NUM;i++)
				{
					UIWindowButtonCtrl btnCtrl	= btnInfoes_[i].btnCtrl;
					if (btnCtrl != null)
					{
						btnCtrl.SetEnable(isUIEnable);
					}
					UIMessageCtrl msgCtrl		= btnInfoes_[i].msgCtrl;
					if (msgCtrl != null)
					{
						msgCtrl.SetEnable(isUIEnable);
					}
				}
			}
		}
		public override void SetDisp(bool isDisp)
		{
			SetDisp(isDisp,false);
		}
		/// <summary>
		/// A control shows only when the banner flag and its part's own flag are both true; a part
		/// with a missing control is skipped.
		/// </summary>
		public override void SetDisp(bool isDisp,bool isImmediately)
		{
			isDisp_								= isDisp;

			if (btnInfoes_ != null)
			{
				for (int i=0;i < (int)BTN_ID.NUM;i++)
				{
					UIWindowButtonCtrl btnCtrl	= btnInfoes_[i].btnCtrl;
					if (btnCtrl != null)
					{
						btnCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp,isImmediately);
					}
					UIMessageCtrl msgCtrl		= btnInfoes_[i].msgCtrl;
					if (msgCtrl != null)
					{
						msgCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp,isImmediately);
					}
				}
			}
		}
		public bool IsOperating()
		{
			if (btnInfoes_ != null)
			{
				for (int i=0;i < (int)BTN_ID.NUM;i++)
				{
					UIWindowButtonCtrl btnCtrl	= btnInfoes_[i].btnCtrl;
					if (btnCtrl != null && btnCtrl.IsOperating())
						return true;
				}
			}

			return false;
		}

		//-------------------------------------------------------------------------
		public void ResetAllButton()
		{
			if (btnInfoes_ != null)
			{
				for (int i=0;i < (int)BTN_ID.NUM;i++)
				{
					UIWindowButtonCtrl btnCtrl	= btnInfoes_[i].btnCtrl;
					if (btnCtrl != null)
					{
						btnCtrl.Reset();
					}
				}
			}
		}
		/// <summary>
		/// Only stores the flag; it reaches the controls on the next Update or SetDisp.
		/// </summary>
		public void SetButtonDisp(BTN_ID id,bool isDisp)
		{
			if (btnInfoes_ != null)
			{
				btnInfoes_[(int)id].isDisp		= isDisp;
			}
		}
		public void SetButtonOperate(BTN_ID id,bool isOperate)
		{
			if (btnInfoes_ != null)
			{
				btnInfoes_[(int)id].isOperate	= isOperate;
			}
		}

		//-------------------------------------------------------------------------
		public bool IsButtonDecide(BTN_ID id)
		{
			// During Update, SetupButtonDisp calls Reset on any button that reports a decision, so
			// a caller must read this before the banner's Update in the same cycle.
			if (btnInfoes_ != null)
			{
				UIWindowButtonCtrl	btnCtrl		= btnInfoes_[(int)id].btnCtrl;
				if (btnCtrl != null)
				{
					return btnCtrl.IsDecide();
				}
			}

			return false;
		}

		//-------------------------------------------------------------------------
		public void SetupDungeon(string dungeonID)
		{
			// Only the banner image is reloaded here, from a clone, so the static table stays as
			// built; a null or empty ID restores the common bar image. The bar texts follow
			// dungeonID_ on the next Update.
			dungeonID_							= dungeonID;

			if (btnInfoes_ != null)
			{
				UIWindowButtonCtrl	btnCtrl		= btnInfoes_[0].btnCtrl;
				if (btnCtrl != null)
				{
					UIWindowButtonBuildInfo buildInfo	= g_winInfoList[0].Clone();
					if (!string.IsNullOrEmpty(dungeonID_))
					{
						BattleDataHelper.BattleBgInfo bbi		= BattleDataHelper.SearchBattleBgInfoByDungeonID(dungeonID_);
						buildInfo.resPath_								= "battle/scrollbg/" + bbi.scrollBgName;
						buildInfo.uvs_									= GameConst.CommonFullUvs;
					}
					else
					{
						buildInfo.resPath_								= "common/button_01";
						buildInfo.uvs_									= GameConst.CommonInventoryBarUvs;
					}
					btnCtrl.Reload(buildInfo);
				}
			}
		}
		public void ResetEnter()
		{
			// Restarts the entry animation with the bars offset and transparent.
			ChangeEnterStep(0);
			dispOfsRatio_						= 1.0f;
		}

		//-------------------------------------------------------------------------
		//メンバ変数初期化
		private void Init()
		{
			// Stays hidden until SetDisp(true); the per-part flags start true.
			isDisp_								= false;
			isOperate_							= true;
			dungeonID_							= null;
			ChangeEnterStep(0);
			dispOfsRatio_						= 1.0f;

			btnInfoes_							= new BtnInfo[(int)BTN_ID.NUM];
			solritor.Debug.Assert(btnInfoes_ != null);
			for (int i=0;i < (int)BTN_ID.NUM;i++)
			{
				btnInfoes_[i]					= new BtnInfo(true,true);
				//ボタン作成
				UIMng.GetInstance().AddWindowButton(g_winInfoList[i]);
				//メッセージ作成
				UIMng.GetInstance().AddMessage(g_msgInfoList[i]);
				//ボタンコントロールの取得
				UIWindowButtonCtrl btnCtrl		= (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_winInfoList[i].name_);
				// If a lookup fails, the slot keeps a null control and every method that uses the
				// control skips it.
				if (btnCtrl != null)
				{
					btnInfoes_[i].btnCtrl			= btnCtrl;
				}
				//メッセージコントロールの取得
				UIMessageCtrl msgCtrl			= (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_);
				if (msgCtrl != null)
				{
					btnInfoes_[i].msgCtrl				= msgCtrl;
					msgCtrl.SetColor(g_msgColor);
					msgCtrl.SetEdgeColor(g_msgEdgeColor);
					msgCtrl.SetEdge(true);
					// Text is left-aligned, and GetMessageSuitableDispPos puts its anchor near the
					// left side of each bar.
					msgCtrl.SetAlign(Message.AlignH.Left,Message.AlignV.Center);
				}
			}

			//タグパーサ作成
			CreateTagParser();
		}
		//メンバ変数破棄
		private void Term()
		{
			//タグパーサ破棄
			DestroyTagParser();
			//メッセージ破棄
			UIMng.GetInstance().DeleteMessageList(g_msgInfoList);
			//ボタン破棄
			UIMng.GetInstance().DeleteWindowButtonList(g_winInfoList);
			//ボタン消す
			if (btnInfoes_ != null)
			{
				// With btnInfoes_ null, the null checks turn the public button methods and the
				// layout pass into no-ops.
				btnInfoes_					= null;
			}
		}

		//-------------------------------------------------------------------------
		private void ProcEnter()
		{
			switch (enterStep_)
			{
				// Step 0 holds the bars off for two Update calls: the count reaches 1, then 2, and
				// ChangeEnterStep resets it to 0 for step 1.
				case 0:
					//おまつり
					if ((enterCount_+=1.0f) >= 2.0f)
					{
						ChangeEnterStep(1);
					}
					dispOfsRatio_						= 1.0f;
					break;
				case 1:
					//進入開始
					if (isDisp_)
					{
						// The count advances only while the banner is shown, so a hidden banner
						// pauses the slide.
						enterCount_					+= 60.0f * Time.deltaTime;
						if (enterCount_ > BAR_ENTER_TIME)
						{
							enterCount_				 = BAR_ENTER_TIME;
						}
					}

					if (enterCount_ >= BAR_ENTER_TIME)
					{
						dispOfsRatio_					= 0.0f;
					}
					else
					{
						// Ease-out curve: at count 15 of 30 the ratio is 1 - sin(pi/4), about
						// 0.29, and it reaches 0 exactly at 30.
						dispOfsRatio_					= 1.0f - Mathf.Sin(0.5f*Mathf.PI*enterCount_ / BAR_ENTER_TIME);
					}
					break;
			}
		}
		private void ChangeEnterStep(int step)
		{
			enterStep_							= step;
			enterCount_							= 0.0f;
		}

		//-------------------------------------------------------------------------
		//ボタンの表示に関する変数の更新
		private void SetupButtonDisp()
		{
			if (btnInfoes_ == null)
			{
				return;
			}

			for (int i=0;i < (int)BTN_ID.NUM;i++)
			{
				UIWindowButtonCtrl btnCtrl		= btnInfoes_[i].btnCtrl;
				UIMessageCtrl msgCtrl			= btnInfoes_[i].msgCtrl;
				if (btnCtrl == null || msgCtrl == null)
				{
					continue;
				}

				bool isDisp						= isDisp_ && btnInfoes_[i].isDisp;
				// Enable and visibility are reapplied each Update, using the same both-flags rule
				// as SetDisp.
				btnCtrl.SetEnable(true);
				btnCtrl.SetDisp(isDisp);
				Vector3 suitableDispPos1		= GetButtonSuitableDispPos((BTN_ID)i);
				Vector2 suitableDispSize1		= GetButtonOriginalDispSize((BTN_ID)i);
				Vector3 ofsPos					= Vector3.zero;
				// The main bar slides in from the left and the sub bar from the right; with a bar
				// 720 wide and ratio 1, the main bar is offset by -360. The message gets the same
				// offset, so the text travels with its bar.
				if (i == (int)BTN_ID.MAIN_BAR)
				{
					ofsPos.x						= suitableDispSize1.x*0.5f*-dispOfsRatio_;
				}
				else if (i == (int)BTN_ID.SUB_BAR)
				{
					ofsPos.x						= suitableDispSize1.x*0.5f*+dispOfsRatio_;
				}
				btnCtrl.SetPos(suitableDispPos1 + ofsPos);
				btnCtrl.SetSize(suitableDispSize1);
				if (i == (int)BTN_ID.MAIN_BAR)
				{
					// The main bar fades up to full alpha, the sub bar only to half.
					btnCtrl.SetColor(new Color(1.0f,1.0f,1.0f,1.0f-dispOfsRatio_));
				}
				else if (i == (int)BTN_ID.SUB_BAR)
				{
					btnCtrl.SetColor(new Color(1.0f,1.0f,1.0f,0.5f*(1.0f-dispOfsRatio_)));
				}
				if (btnCtrl.IsDecide())
				{
					btnCtrl.Reset();
				}

				Vector3 suitableDispPos2		= GetMessageSuitableDispPos((BTN_ID)i);
				Vector2 suitableDispSize2		= GetMessageSuitableDispSize((BTN_ID)i);
				// The message is drawn at MSG_RES_SIZE_Y units and then scaled, so drawSize2.y
				// comes out as 32: a target of (600,16) gives scale 0.5 and draw size (1200,32).
				float scale						= suitableDispSize2.y / MSG_RES_SIZE_Y;
				Vector2 drawSize2				= suitableDispSize2 / scale;
				msgCtrl.SetEnable(true);
				msgCtrl.SetDisp(isDisp);
				msgCtrl.SetPos(suitableDispPos2 + ofsPos);
				msgCtrl.SetScale(new Vector3(scale,scale,1.0f));
				if (isDisp)
				{
					TextObj to					= null;
					string text					= string.Empty;
					solritor.Font font				= msgCtrl.GetMessage().GetFont();
					if (i == (int)BTN_ID.MAIN_BAR)
					{
						// With no dungeon the text stays empty, which still clears and redraws
						// once.
						if (!string.IsNullOrEmpty(dungeonID_))
						{
							to						= TextMng.GetTextObj("MES_" + dungeonID_);
							text					= to.GetDispText(0);
						}
						if (text != btnInfoes_[i].msgText || !drawSize2.Equals(btnInfoes_[i].msgDrawSize))
						{
							font.ClearDraw();
							Vector2 strDrawSize		= font.GetStringDrawSize(text);
							// Offsets y by minus half the string height to centre it vertically on
							// the anchor.
							font.DrawString(text,new Vector2(0.0f,-strDrawSize.y*0.5f),true);
							btnInfoes_[i].msgText		= text;
							btnInfoes_[i].msgDrawSize	= drawSize2;
						}
					}
					else if (i == (int)BTN_ID.SUB_BAR)
					{
						if (!string.IsNullOrEmpty(dungeonID_))
						{
							to						= TextMng.GetTextObj("MES_Manual_" + dungeonID_);
							text					= to.GetDispText(0);
						}
						//指定サイズに収まるように拡大縮小（1行）
						float drawSizeMax2		= suitableDispSize1.y * 0.9f / scale;
						Vector2 strOrgDrawSize	= font.GetStringDrawSize(text);
						// The limit is 90% of the sub bar height in message units, and the left
						// side reduces to the measured text height. E.g. text 64 high against a
						// limit of 40 gives ratio 0.625, applied to the scale. A negative limit,
						// which happens when the capped banner is shorter than the main bar, skips
						// the shrink.
						if (drawSize2.y * (strOrgDrawSize.y / MSG_RES_SIZE_Y) > drawSizeMax2 && drawSizeMax2 >= 0.0f)
						{
							float ratio2			= drawSizeMax2 / (drawSize2.y * (strOrgDrawSize.y / MSG_RES_SIZE_Y));
							suitableDispSize2.y		*= ratio2;
							scale					*= ratio2;
							drawSize2				= suitableDispSize2 / scale;
							msgCtrl.SetScale(new Vector3(scale,scale,1.0f));
						}
						//(提出用)テキストをサイズに合わせて短くする
						float reqStringWidth	= strOrgDrawSize.x;
						// The width measured at resource size and 90% of the available draw width
						// go to GetSizeReducedString, which returns the text to draw.
						float stringWidthMax	= drawSize2.x * 0.9f;
						text					= TimelineDataHelper.GetSizeReducedString(text,reqStringWidth,stringWidthMax);
						//描画
						if (text != btnInfoes_[i].msgText || !drawSize2.Equals(btnInfoes_[i].msgDrawSize))
						{
							// The comparison uses the shortened text, so a changed source that
							// shortens to the same string is not redrawn.
							font.ClearDraw();
							font.DrawString(text,Vector2.zero,true);
							btnInfoes_[i].msgText		= text;
							btnInfoes_[i].msgDrawSize	= drawSize2;
						}
					}
				}
			}
		}

		//-------------------------------------------------------------------------
		//バナーの最適な描画サイズを得る
		public static Vector2 GetSuitableDispSize()
		{
			return GetButtonSuitableDispSize(BTN_ID.BANNER);
		}
		//バナーの最適な表示位置を得る
		public static Vector3 GetSuitableDispPos()
		{
			return GetButtonSuitableDispPos(BTN_ID.BANNER);
		}
		//指定ボタンの最適な表示位置を得る
		public static Vector3 GetButtonSuitableDispPos(BTN_ID id)
		{
			// Y is measured from the screen centre, with the top edge at
			// resolution.y/2/resolutionRatio. Each part stacks below HomeNaviBar, and the sub bar
			// also sits below the main bar.
			Vector2 suitableDispSizeHNB		= HomeNaviBar.GetSuitableDispSize();
			Vector2 suitableDispSizeBtn		= GetButtonSuitableDispSize(id);
			Vector3 suitableDispPos;
			Vector2 resolution				= GameConst.GetResolution();
			float resolutionRatio			= GameConst.GetResolutionRatio();
			switch (id)
			{
				case BTN_ID.BANNER:
				default:
					Vector2 originalDispSize		= GetButtonOriginalDispSize(id);
					// When the height cap cuts the banner, its centre moves up by the amount cut.
					float sizeDispY					= originalDispSize.y > suitableDispSizeBtn.y ?
														   originalDispSize.y - suitableDispSizeBtn.y : 0.0f;
					suitableDispPos.x				=  0.0f;
					suitableDispPos.y				=  resolution.y * 0.5f / resolutionRatio - (suitableDispSizeHNB.y + originalDispSize.y*0.5f) + sizeDispY;
					suitableDispPos.z				=  BTN_POS_Z;
					break;
				case BTN_ID.MAIN_BAR:
					suitableDispPos.x				=  0.0f;
					suitableDispPos.y				=  resolution.y * 0.5f / resolutionRatio - (suitableDispSizeHNB.y + suitableDispSizeBtn.y*0.5f);
					suitableDispPos.z				=  MAIN_BAR_POS_Z;
					break;
				case BTN_ID.SUB_BAR:
					Vector2 suitableDispSizeMB		 = GetButtonSuitableDispSize(BTN_ID.MAIN_BAR);
					suitableDispPos.x				 =  0.0f;
					suitableDispPos.y				 =  resolution.y * 0.5f / resolutionRatio - (suitableDispSizeHNB.y + suitableDispSizeMB.y + suitableDispSizeBtn.y*0.5f);
					suitableDispPos.z				 =  SUB_BAR_POS_Z;
					break;
			}

			return suitableDispPos;
		}
		//指定ボタンの描画サイズを得る
		public static Vector2 GetButtonSuitableDispSize(BTN_ID id)
		{
			Vector2 suitableDispSize;
			suitableDispSize						= GetButtonOriginalDispSize(id);
			if (id == BTN_ID.BANNER)
			{
				//ボタンが画面に表示できる最大の高さを比率以下に制限する
				suitableDispSize					= GetButtonOriginalDispSize(id);
				Vector2 suitableDispSizeHNB			= HomeNaviBar.GetSuitableDispSize();
				Vector2 suitableDispSizeHT			= HomeTab.GetSuitableDispSize();
				Vector2 resolution					= GameConst.GetResolution();
				float resolutionRatio				= GameConst.GetResolutionRatio();
				// Caps the banner at 20% of the height left after the nav bar and tab. E.g. a
				// screen 1280 high, ratio 1, with bars of 100 and 180 gives a cap of 200, so a
				// banner 180 high (720 wide at 512:128) stays as is.
				float lmtHeight						= (resolution.y/resolutionRatio - (suitableDispSizeHNB.y + suitableDispSizeHT.y)) * BNR_DISP_RATIO_MAX_Y;
				if (suitableDispSize.y > lmtHeight)
				{
					suitableDispSize.y				= (float)lmtHeight;
				}
			}
			return suitableDispSize;
		}
		//指定ボタンの描画サイズを得る
		private static Vector2 GetButtonOriginalDispSize(BTN_ID id)
		{
			Vector2 buttonOriginalDispSize			= new Vector2();
			Vector2 resolution						= GameConst.GetResolution();
			float resolutionRatio					= GameConst.GetResolutionRatio();
			float dpiRatio							= GameConst.GetDpiRatio();
			switch (id)
			{
				case BTN_ID.BANNER:
				default:
					buttonOriginalDispSize.x				= (float)resolution.x / resolutionRatio;
					buttonOriginalDispSize.y				= (float)buttonOriginalDispSize.x * BNR_RES_SIZE_Y / BNR_RES_SIZE_X;
					break;
				case BTN_ID.MAIN_BAR:
					buttonOriginalDispSize.x				= (float)resolution.x / resolutionRatio;
					// 48 units scaled by DPI ratio over resolution ratio.
					buttonOriginalDispSize.y				= MAIN_BAR_DISP_SIZE_Y / resolutionRatio * dpiRatio;
					break;
				case BTN_ID.SUB_BAR:
					buttonOriginalDispSize.x				= (float)resolution.x / resolutionRatio;
					// The sub bar fills the rest of the capped banner height below the main bar
					// and can be zero or negative. The calls form no cycle, because the banner and
					// main bar sizes never ask for the sub bar.
					buttonOriginalDispSize.y				= GetButtonSuitableDispSize(BTN_ID.BANNER).y - GetButtonSuitableDispSize(BTN_ID.MAIN_BAR).y;
					break;
			}
			return buttonOriginalDispSize;
		}
		//指定ボタンに対するメッセージの最適な描画位置を得る
		private Vector3 GetMessageSuitableDispPos(BTN_ID id)
		{
			Vector3 suitableLeftPosBtn		= GetButtonSuitableDispPos(id);
			Vector2 originalSizeBtn			= GetButtonOriginalDispSize(id);
			Vector3 suitableLeftPosMsg		= suitableLeftPosBtn;
			switch (id)
			{
				case BTN_ID.BANNER:
				default:
					break;
				case BTN_ID.MAIN_BAR:
					// Anchors the left-aligned text 45% of the bar width left of centre; the sub
					// bar text also moves up by 45% of its bar height.
					suitableLeftPosMsg.x			= originalSizeBtn.x * -0.45f;//原點補正ぶん左にすこしずらす
					break;
				case BTN_ID.SUB_BAR:
					suitableLeftPosMsg.x			= originalSizeBtn.x * -0.45f;//原點補正ぶん左にすこしずらす
					suitableLeftPosMsg.y			= suitableLeftPosBtn.y + originalSizeBtn.y * 0.45f;//原點補正ぶん上にすこしずらす
					break;
			}
			suitableLeftPosMsg.z				= MSG_POS_Z;

			// Text starts right of the stamina display; GetMessageSuitableDispSize removes the
			// same width from the size, clamped at 0.
			Vector2 staminaDispSize2			= HomeStamina.GetSuitableDispSize();
			suitableLeftPosMsg.x					+= staminaDispSize2.x;

			return suitableLeftPosMsg;
		}
		//指定ボタンに対するメッセージの最適な描画サイズを得る
		private Vector2 GetMessageSuitableDispSize(BTN_ID id)
		{
			Vector2 suitableDispSize		= GetButtonSuitableDispSize(id);
			// The sub bar message height is fixed at 24 divided by this resolution-to-DPI ratio,
			// not taken from the bar; the other parts use 60% of their bar height.
			float dpiRatio					= GameConst.GetResolutionRatio()/GameConst.GetDpiRatio();
			switch (id)
			{
				case BTN_ID.BANNER:
				case BTN_ID.MAIN_BAR:
				default:
					suitableDispSize.y				*= MAIN_BAR_MSG_DISP_SIZE_RATIO_Y;
					break;
				case BTN_ID.SUB_BAR:
					suitableDispSize.y				= SUB_BAR_MSG_DISP_SIZE_Y / dpiRatio;
					break;
			}

			Vector2 staminaDispSize2		= HomeStamina.GetSuitableDispSize();
			suitableDispSize.x					-= staminaDispSize2.x;
			if (suitableDispSize.x < 0.0f)
			{
				suitableDispSize.x				= 0.0f;
			}

			return suitableDispSize;
		}

		//-------------------------------------------------------------------------
		private void CreateTagParser()
		{
			parser_						= new TextTagParser();
			solritor.Debug.Assert(parser_ != null);
		}
		private void DestroyTagParser()
		{
			if (parser_ != null)
			{
				parser_.PreDestroy();
				parser_					= null;
			}
		}
	}
}
