/*
 * Builds and animates a two-button title menu, a start button and a Facebook login button, each
 * paired with a text message control found by name in the UIMng singleton. The constructor
 * registers the static build lists and caches the controls; PreDestroy must be called to
 * unregister them. Each Update first advances the entry slide in ProcEnter, then SetupButtonDisp
 * recomputes visibility, input, position, size and text for every button from the resolution, the
 * DPI ratio and dispOfsRatio_. The public setters only change flags, which take effect on the next
 * Update.
 */
using solritor;
using System;
using UnityEngine;

namespace Pelrania
{
	public class TitleMenu : CommonPartsBase
	{
		/// <summary>
		/// Values double as indices into btnInfoes_ and the static lists; NUM is only a count and
		/// must not be passed to the per-button methods.
		/// </summary>
		public enum BTN_ID
		{
			START,
			FACEBOOK_LOGIN,
			NUM
		}

		private const float BTN_POS_Z = -10.27f;

		private const float MSG_POS_Z = -10.29f;

		private const float START_BTN_DISP_RATIO_X = 0.75f;

		private const float START_BTN_DISP_SIZE_Y = 64f;

		private const float FBLOG_BTN_DISP_SIZE_Y = 48f;

		private const float FBLOG_BTN_OUTSIDE_MARGIN_X = 4f;

		private const float FBLOG_BTN_OUTSIDE_MARGIN_Y = 4f;

		private const float FBLOG_BTN_INSIDE_MARGIN_X = 24f;

		private const float BTN_INSIDE_MARGIN_X = 32f;

		private const float MSG_RES_SIZE_Y = 56f;

		private const int BTN_ENTER_TIME = 30;

		/// <summary>
		/// Caps how many buttons SetupButtonDisp may show; Init sets it to 2, so both are eligible.
		/// </summary>
		private int buttonNum_;

		/// <summary>
		/// 0 holds the start button off to the right; 1 plays the slide-in.
		/// </summary>
		private int enterStep_;

		/// <summary>
		/// Elapsed entry time in 60-per-second ticks, clamped at BTN_ENTER_TIME.
		/// </summary>
		private float enterCount_;

		/// <summary>
		/// Start button x offset as a fraction of screen width: 1 is one full width right, 0 is the
		/// resting position.
		/// </summary>
		private float dispOfsRatio_;

		private TitleMenu.BtnInfo[] btnInfoes_;

		private static UIWindowButtonBuildInfo[] g_infoList = new UIWindowButtonBuildInfo[]
		{
			new UIWindowButtonBuildInfo("WinTMSta", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", string.Empty),
			new UIWindowButtonBuildInfo("WinTMFac", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, 0, 1, 2, "common/button_01", string.Empty)
		};

		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
		{
			new UIMessageBuildInfo("MsgTMSta", Vector3.zero, Vector2.zero, null),
			new UIMessageBuildInfo("MsgTMFac", Vector3.zero, Vector2.zero, null)
		};

		/// <summary>
		/// Per-button state; text is the wanted string, msgText, msgCanvasSize and msgDrawSize
		/// record what was last sent to the message control.
		/// </summary>
		private struct BtnInfo
		{
			public bool isDisp;

			public bool isOperate;

			public bool isPress;

			public UIWindowButtonCtrl btnCtrl;

			public UIMessageCtrl msgCtrl;

			public string text;

			public string msgText;

			public Vector2 msgCanvasSize;

			public Vector2 msgDrawSize;

			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
			{
				this.isDisp = _isDisp;
				this.isOperate = _isOperate;
				this.isPress = _isPress;
				this.btnCtrl = null;
				this.msgCtrl = null;
				this.text = null;
				this.msgText = null;
				this.msgCanvasSize = Vector2.zero;
				this.msgDrawSize = Vector2.zero;
			}
		}
		public TitleMenu()
        {
            Init();
        }
		public void PreDestroy()
		{
			Term();
		}

		public void Update()
		{
			ProcEnter();
			SetupButtonDisp();
		}

		public void SetUIEnable(bool isUIEnable)
		{
			if (this.btnInfoes_ != null)
			{
				for (int i = 0; i < 2; i++)
				{
					UIWindowButtonCtrl uIWindowButtonCtrl = this.btnInfoes_[i].btnCtrl;
					if (uIWindowButtonCtrl != null)
					{
						uIWindowButtonCtrl.SetEnable(isUIEnable);
					}
					UIMessageCtrl uIMessageCtrl = this.btnInfoes_[i].msgCtrl;
					if (uIMessageCtrl != null)
					{
						uIMessageCtrl.SetEnable(isUIEnable);
					}
				}
			}
		}

		/// <summary>
		/// Routes to the two-argument overload with isImmediately false.
		/// </summary>
		public override void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// Effective visibility per control is the menu flag AND the button's own flag, so a button
		/// hidden by SetButtonDisp stays hidden when the menu is shown.
		/// </summary>
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			this.isDisp_ = isDisp;
			if (this.btnInfoes_ != null)
			{
				for (int i = 0; i < 2; i++)
				{
					UIWindowButtonCtrl uIWindowButtonCtrl = this.btnInfoes_[i].btnCtrl;
					if (uIWindowButtonCtrl != null)
					{
						uIWindowButtonCtrl.SetDisp(this.isDisp_ && this.btnInfoes_[i].isDisp, isImmediately);
					}
					UIMessageCtrl uIMessageCtrl = this.btnInfoes_[i].msgCtrl;
					if (uIMessageCtrl != null)
					{
						uIMessageCtrl.SetDisp(this.isDisp_ && this.btnInfoes_[i].isDisp, isImmediately);
					}
				}
			}
		}

		public bool IsOperating()
		{
			if (this.btnInfoes_ != null)
			{
				for (int i = 0; i < 2; i++)
				{
					UIWindowButtonCtrl uIWindowButtonCtrl = this.btnInfoes_[i].btnCtrl;
					if (uIWindowButtonCtrl != null && uIWindowButtonCtrl.IsOperating())
					{
						return true;
					}
				}
			}
			return false;
		}

		public void ResetAllButton()
		{
			if (this.btnInfoes_ != null)
			{
				for (int i = 0; i < 2; i++)
				{
					UIWindowButtonCtrl uIWindowButtonCtrl = this.btnInfoes_[i].btnCtrl;
					if (uIWindowButtonCtrl != null)
					{
						uIWindowButtonCtrl.Reset();
					}
				}
			}
		}

		/// <summary>
		/// Only stores the flag; the control is updated by SetupButtonDisp on the next Update.
		/// </summary>
		public void SetButtonDisp(TitleMenu.BTN_ID id, bool isDisp)
		{
			if (this.btnInfoes_ != null)
			{
				this.btnInfoes_[(int)id].isDisp = isDisp;
			}
		}

		public void SetButtonOperate(TitleMenu.BTN_ID id, bool isOperate)
		{
			if (this.btnInfoes_ != null)
			{
				this.btnInfoes_[(int)id].isOperate = isOperate;
			}
		}

		public bool IsButtonDecide(TitleMenu.BTN_ID id)
		{
			if (this.btnInfoes_ != null)
			{
				UIWindowButtonCtrl btnCtrl = this.btnInfoes_[(int)id].btnCtrl;
				if (btnCtrl != null)
				{
					return btnCtrl.IsDecide();
				}
			}
			return false;
		}

		/// <summary>
		/// Also zeroes enterCount_, so calling it mid-slide restarts the slide from offscreen.
		/// </summary>
		public void StartEnter()
		{
			ChangeEnterStep(1);
		}

		/// <summary>
		/// Order matters: the button and message lists must be added to UIMng before
		/// SearchControlByName can find them. A control that is not found leaves its slot null, and
		/// the loops elsewhere skip it.
		/// </summary>
		private void Init()
		{
			this.isDisp_ = false;
			this.isOperate_ = true;
			ChangeEnterStep(0);
			this.dispOfsRatio_ = 1f;
			this.buttonNum_ = 2;
			this.btnInfoes_ = new TitleMenu.BtnInfo[2];
			for (int i = 0; i < 2; i++)
			{
				this.btnInfoes_[i] = new TitleMenu.BtnInfo(true, true, false);
			}
			UIMng.GetInstance().AddWindowButtonList(TitleMenu.g_infoList);
			for (int i = 0; i < 2; i++)
			{
				UIWindowButtonCtrl uIWindowButtonCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(TitleMenu.g_infoList[i].name_);
				if (uIWindowButtonCtrl != null)
				{
					this.btnInfoes_[i].btnCtrl = uIWindowButtonCtrl;
				}
			}
			UIMng.GetInstance().AddMessageList(TitleMenu.g_msgInfoList);
			for (int i = 0; i < 2; i++)
			{
				UIMessageCtrl uIMessageCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(TitleMenu.g_msgInfoList[i].name_);
				if (uIMessageCtrl != null)
				{
					this.btnInfoes_[i].msgCtrl = uIMessageCtrl;
					if (i == 0)
					{
						this.btnInfoes_[i].text = TextMng.GetTextObj("MES_Title_Start").GetDispText(0);
					}
					else if (i == 1)
					{
						this.btnInfoes_[i].text = TextMng.GetTextObj("MES_Title_FacebookLogin").GetDispText(0);
					}
					else
					{
						this.btnInfoes_[i].text = string.Empty;
					}
				}
			}
		}

		/// <summary>
		/// Unregisters both static lists; afterwards btnInfoes_ is null, so the public methods do
		/// nothing.
		/// </summary>
		private void Term()
		{
			UIMng.GetInstance().DeleteMessageList(TitleMenu.g_msgInfoList);
			UIMng.GetInstance().DeleteWindowButtonList(TitleMenu.g_infoList);
			if (this.btnInfoes_ != null)
			{
				this.btnInfoes_ = null;
			}
		}

		private void ProcEnter()
		{
			switch (this.enterStep_)
			{
			case 0:
				this.dispOfsRatio_ = 1f;
				break;
			// The count advances only while the menu is shown, so the slide pauses while it is
			// hidden.
			case 1:
				if (this.isDisp_)
				{
					// Scales frame time to 60 ticks per second, so 30 ticks last half a second
					// whatever the frame rate.
					this.enterCount_ += 60f * Time.deltaTime;
					if (this.enterCount_ > BTN_ENTER_TIME)
					{
						this.enterCount_ = BTN_ENTER_TIME;
					}
				}
				if (this.enterCount_ >= BTN_ENTER_TIME)
				{
					this.dispOfsRatio_ = 0f;
				}
				else
				{
					// Ease-out on a quarter sine wave (1.57079637 is pi/2). Example: count 15
					// gives 1 - sin(pi/4) = 0.293, so the button has covered about 71 percent of
					// the way in halfway through the time.
					this.dispOfsRatio_ = 1f - Mathf.Sin(1.57079637f * this.enterCount_ / BTN_ENTER_TIME);
				}
				break;
			}
		}

		private void ChangeEnterStep(int step)
		{
			this.enterStep_ = step;
			this.enterCount_ = 0f;
		}

		private void SetupButtonDisp()
		{
			if (this.btnInfoes_ == null)
			{
				return;
			}
			for (int i = 0; i < 2; i++)
			{
				UIWindowButtonCtrl btnCtrl = this.btnInfoes_[i].btnCtrl;
				UIMessageCtrl msgCtrl = this.btnInfoes_[i].msgCtrl;
				// Both controls of a pair are needed, so a half-found pair is never laid out.
				if (!(btnCtrl == null) && !(msgCtrl == null))
				{
					bool isDisp = this.isDisp_ && this.btnInfoes_[i].isDisp && i >= 0 && i < this.buttonNum_;
					bool isInput = this.isOperate_ && this.btnInfoes_[i].isOperate;
					// Highlighted when UIMng's focus is on this button or isPress is set.
					bool isSelect = UIMng.GetInstance().GetFocusControl() == btnCtrl || this.btnInfoes_[i].isPress;
					btnCtrl.SetEnable(true);
					btnCtrl.SetDisp(isDisp);
					btnCtrl.SetInput(isInput);
					Vector3 buttonSuitableDispPos = this.GetButtonSuitableDispPos((TitleMenu.BTN_ID)i);
					Vector2 buttonSuitableDispSize = this.GetButtonSuitableDispSize((TitleMenu.BTN_ID)i);
					btnCtrl.SetPos(buttonSuitableDispPos);
					btnCtrl.SetSize(buttonSuitableDispSize);
					Vector3 messageSuitableDispPos = this.GetMessageSuitableDispPos((TitleMenu.BTN_ID)i);
					Vector2 messageSuitableDispSize = this.GetMessageSuitableDispSize((TitleMenu.BTN_ID)i);
					// Text is scaled so its 56-unit reference height fills the message height.
					// Example with resolution ratio 1, DPI ratio 1, width 1280: the start button
					// is 64 high, giving scale 1.143; the message is 896 wide, giving a canvas of
					// 784 by 56.
					float msgScale = messageSuitableDispSize.y / MSG_RES_SIZE_Y;
					Vector2 canvasSize = messageSuitableDispSize / msgScale;
					msgCtrl.SetEnable(true);
					msgCtrl.SetDisp(isDisp);
					msgCtrl.SetPos(messageSuitableDispPos);
					msgCtrl.SetScale(new Vector3(msgScale, msgScale, 1f));
					msgCtrl.SetColor(isSelect ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);
					// Restarts the message only when the wanted text or the canvas changed, not
					// every frame; msgText holds the possibly shortened string, so the comparison
					// is against text, not the stored result.
					if (isDisp && (this.btnInfoes_[i].text != this.btnInfoes_[i].msgText || !canvasSize.Equals(this.btnInfoes_[i].msgCanvasSize)))
					{
						solritor.Font font = msgCtrl.GetMessage().GetFont();
						string text = this.btnInfoes_[i].text;
						Vector2 drawSize = font.GetStringDrawSize(text);
						// The text is passed with its measured width and the canvas width, then
						// measured again; that width feeds the Facebook button's size.
						text = TimelineDataHelper.GetSizeReducedString(text, drawSize.x, canvasSize.x);
						drawSize = font.GetStringDrawSize(text);
						msgCtrl.StartMessage(text);
						this.btnInfoes_[i].msgText = text;
						this.btnInfoes_[i].msgCanvasSize = canvasSize;
						this.btnInfoes_[i].msgDrawSize = drawSize;
					}
				}
			}
		}

		private Vector3 GetButtonSuitableDispPos(TitleMenu.BTN_ID id)
		{
			Vector3 pos = Vector3.zero;
			Vector2 buttonSuitableDispSize = this.GetButtonSuitableDispSize(id);
			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			switch (id)
			{
			// x = 0 is the resting position and dispOfsRatio_ moves it right by up to one screen
			// width. In landscape, y is scaled down by height/width; for example 1280x720 at ratio
			// 1 gives -56.7, while portrait 720x1280 gives -179.2.
			case TitleMenu.BTN_ID.START:
				pos.x = resolution.x * this.dispOfsRatio_ / resolutionRatio;
				if (resolution.y < resolution.x)
				{
					pos.y = resolution.y * -0.14f * resolution.y / resolution.x / resolutionRatio;
				}
				else
				{
					pos.y = resolution.y * -0.14f / resolutionRatio;
				}
				break;
			// Anchors the button's lower-left corner 4 units in from the screen's bottom-left edge
			// by adding half its own size to that edge.
			case TitleMenu.BTN_ID.FACEBOOK_LOGIN:
				pos.x = (resolution.x * -0.5f + FBLOG_BTN_OUTSIDE_MARGIN_X) / resolutionRatio + buttonSuitableDispSize.x * 0.5f;
				pos.y = (resolution.y * -0.5f + FBLOG_BTN_OUTSIDE_MARGIN_Y) / resolutionRatio + buttonSuitableDispSize.y * 0.5f;
				break;
			}
			pos.z = BTN_POS_Z;
			return pos;
		}

		private Vector2 GetButtonSuitableDispSize(TitleMenu.BTN_ID id)
		{
			Vector2 result = Vector2.zero;
			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			switch (id)
			{
			case TitleMenu.BTN_ID.START:
				result.x = resolution.x * START_BTN_DISP_RATIO_X / resolutionRatio;
				result.y = START_BTN_DISP_SIZE_Y / resolutionRatio * dpiRatio;
				break;
			case TitleMenu.BTN_ID.FACEBOOK_LOGIN:
			{
				result.y = FBLOG_BTN_DISP_SIZE_Y / resolutionRatio * dpiRatio;
				float msgScale = result.y / MSG_RES_SIZE_Y;
				// Width is the scaled width of the last text drawn plus padding; msgDrawSize is
				// zero until the first text update, so the width follows the text only after that.
				result.x = this.btnInfoes_[(int)id].msgDrawSize.x * msgScale + 48f / resolutionRatio * dpiRatio;
				break;
			}
			}
			return result;
		}

		/// <summary>
		/// Centred on its button but at its own z.
		/// </summary>
		private Vector3 GetMessageSuitableDispPos(TitleMenu.BTN_ID id)
		{
			Vector3 buttonSuitableDispPos = this.GetButtonSuitableDispPos(id);
			return new Vector3(buttonSuitableDispPos.x, buttonSuitableDispPos.y, MSG_POS_Z);
		}

		private Vector2 GetMessageSuitableDispSize(TitleMenu.BTN_ID id)
		{
			Vector2 buttonSuitableDispSize = this.GetButtonSuitableDispSize(id);
			Vector2 result = Vector2.zero;
			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			switch (id)
			{
			case TitleMenu.BTN_ID.START:
				result.x = buttonSuitableDispSize.x - 64f / resolutionRatio * dpiRatio;
				break;
			case TitleMenu.BTN_ID.FACEBOOK_LOGIN:
				// Almost the full screen width, so the login text is only shortened when it would
				// overflow the screen; the button width then follows the drawn text.
				result.x = resolution.x / resolutionRatio - 56f / resolutionRatio * dpiRatio;
				break;
			}
			result.y = buttonSuitableDispSize.y;
			return result;
		}
	}
}
