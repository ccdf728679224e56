using UnityEngine;

using solritor;

namespace Pelrania
{
	/// <summary>
	/// The town's side menu: one labelled button per BTN_ID, stacked at the right edge of the
	/// screen, each with an optional new-arrival mark at its top-right corner. Same design as
	/// TitleMenu (BtnInfo per button, flags applied every Update).
	/// </summary>
	public class TownMenu : CommonPartsBase
	{
		/// <summary>
		/// BTN_ID indexes g_textIDs and the three build-info lists. A new id needs an entry in
		/// each, in the same order.
		/// </summary>
		public enum BTN_ID
		{
			ATTENDANT = 0,	// 付き人と話す
			QUEST = 1,		// ダンジョン依頼
			NUM
		}

		/// <summary>
		/// The message sits past the button, and the icon past the message, along negative Z. Keep
		/// this order so they stack the same way.
		/// </summary>
		private const float BTN_POS_Z = -10.27f;
		private const float MSG_POS_Z = -10.29f;
		private const float ICON_POS_Z = -10.31f;
		private const float BTN_SIZE_X = 160f;		// 画面ピクセル（dpi比で拡縮）
		private const float BTN_SIZE_Y = 56f;
		private const float BTN_MARGIN = 8f;
		private const float BTN_BOTTOM = 200f;		// 画面下端からの高さ（ナビバーの上）
		private const float ICON_SIZE = 20f;
		private const float MSG_RES_SIZE_Y = 56f;

		// Text ids of the labels; no text data names them, so they are this class's choice.
		private static readonly string[] g_textIDs = { "MES_Town_Menu_Attendant", "MES_Town_Menu_Quest" };

		/// <summary>
		/// These names carry no per-instance suffix, so every TownMenu looks up the same controls
		/// by name.
		/// </summary>
		private static UIWindowButtonBuildInfo[] g_infoList = new UIWindowButtonBuildInfo[]
		{
			new UIWindowButtonBuildInfo("WinTwMAtt", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, 0, 1, 2, "common/button_01", string.Empty),
			new UIWindowButtonBuildInfo("WinTwMQue", Vector3.zero, Vector2.zero, GameConst.CommonSelectButtonUvs, true, 0, 1, 2, "common/button_01", string.Empty),
		};

		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
		{
			new UIMessageBuildInfo("MsgTwMAtt", Vector3.zero, Vector2.zero, null),
			new UIMessageBuildInfo("MsgTwMQue", Vector3.zero, Vector2.zero, null),
		};

		private static UIWindowBuildInfo[] g_iconInfoList = new UIWindowBuildInfo[]
		{
			new UIWindowBuildInfo("WinTwMNAtt", Vector3.zero, Vector2.zero, GameConst.CommonImportantButtonUvs, true, "common/button_01", string.Empty),
			new UIWindowBuildInfo("WinTwMNQue", Vector3.zero, Vector2.zero, GameConst.CommonImportantButtonUvs, true, "common/button_01", string.Empty),
		};

		private struct BtnInfo
		{
			public bool isDisp;
			public bool isOperate;
			public bool isNewArrival;
			public UIWindowButtonCtrl btnCtrl;
			public UIMessageCtrl msgCtrl;
			public UIWindowCtrl iconCtrl;
			public string text;
			public string msgText;
		}

		private BtnInfo[] btnInfoes_;

		public TownMenu()
		{
			Init();
		}

		public void PreDestroy()
		{
			Term();
		}

		public void Update()
		{
			SetupButtonDisp();
		}

		public override void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;
			// This needs btnInfoes_, so it must not be called after PreDestroy. The new-arrival
			// icon shows only together with its button.
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				bool disp = isDisp_ && btnInfoes_[i].isDisp;
				if (btnInfoes_[i].btnCtrl != null) { btnInfoes_[i].btnCtrl.SetDisp(disp, isImmediately); }
				if (btnInfoes_[i].msgCtrl != null) { btnInfoes_[i].msgCtrl.SetDisp(disp, isImmediately); }
				if (btnInfoes_[i].iconCtrl != null) { btnInfoes_[i].iconCtrl.SetDisp(disp && btnInfoes_[i].isNewArrival, isImmediately); }
			}
		}

		public override void SetOperate(bool isOperate)
		{
			isOperate_ = isOperate;
		}

		public void SetButtonDisp(BTN_ID id, bool isDisp)
		{
			btnInfoes_[(int)id].isDisp = isDisp;
		}

		public void SetButtonOperate(BTN_ID id, bool isOperate)
		{
			btnInfoes_[(int)id].isOperate = isOperate;
		}

		public void SetButtonNewArrivalIconUse(BTN_ID id, bool isUse)
		{
			btnInfoes_[(int)id].isNewArrival = isUse;
		}

		public bool IsButtonDecide(BTN_ID id)
		{
			UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
			return btnCtrl != null && btnCtrl.IsDecide();
		}

		public bool IsOperating()
		{
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				if (btnInfoes_[i].btnCtrl != null && btnInfoes_[i].btnCtrl.IsOperating()) {
					return true;
				}
			}
			return false;
		}

		public void ResetAllButton()
		{
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				if (btnInfoes_[i].btnCtrl != null) {
					btnInfoes_[i].btnCtrl.Reset();
				}
			}
		}

		private void Init()
		{
			isDisp_ = false;
			// isOperate_ starts true, so the menu takes input as soon as it is shown.
			isOperate_ = true;
			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			UIMng.GetInstance().AddWindowButtonList(g_infoList);
			UIMng.GetInstance().AddMessageList(g_msgInfoList);
			UIMng.GetInstance().AddWindowList(g_iconInfoList);
			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				btnInfoes_[i].isDisp = true;
				btnInfoes_[i].isOperate = true;
				btnInfoes_[i].btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);
				btnInfoes_[i].msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_);
				btnInfoes_[i].iconCtrl = (UIWindowCtrl)UIMng.GetInstance().SearchControlByName(g_iconInfoList[i].name_);
				// Labels are read once here. A changed text is not picked up until a new TownMenu
				// is built.
				btnInfoes_[i].text = TextMng.GetTextObj(g_textIDs[i]).GetDispText(0);
			}
		}

		private void Term()
		{
			UIMng.GetInstance().DeleteWindowList(g_iconInfoList);
			UIMng.GetInstance().DeleteMessageList(g_msgInfoList);
			UIMng.GetInstance().DeleteWindowButtonList(g_infoList);
			btnInfoes_ = null;
		}

		// Buttons stack upward from BTN_BOTTOM at the right edge, skipping hidden ones.
		private void SetupButtonDisp()
		{
			Vector2 reso = GameConst.GetResolution();
			float ratio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			// Sizes are screen pixels scaled by dpiRatio, then divided by the resolution ratio.
			// Example: resolution 1080 by 1920, ratio 1 and dpiRatio 2 give buttons 320 by 112, a
			// margin of 16, and a first centre at (364, -504).
			Vector2 size = new Vector2(BTN_SIZE_X, BTN_SIZE_Y) * dpiRatio / ratio;
			float margin = BTN_MARGIN * dpiRatio / ratio;
			float iconSize = ICON_SIZE * dpiRatio / ratio;
			Vector3 pos = new Vector3(reso.x * 0.5f / ratio - margin - size.x * 0.5f, -reso.y * 0.5f / ratio + BTN_BOTTOM * dpiRatio / ratio + size.y * 0.5f, BTN_POS_Z);

			for (int i = 0; i < (int)BTN_ID.NUM; i++) {
				UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
				UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
				UIWindowCtrl iconCtrl = btnInfoes_[i].iconCtrl;
				if (btnCtrl == null || msgCtrl == null) {
					continue;
				}
				bool disp = isDisp_ && btnInfoes_[i].isDisp;
				bool pressed = UIMng.GetInstance().GetFocusControl() == btnCtrl;
				btnCtrl.SetEnable(true);
				btnCtrl.SetDisp(disp);
				// Input is also off while the button is hidden, whatever the operate flags say.
				btnCtrl.SetInput(disp && isOperate_ && btnInfoes_[i].isOperate);
				btnCtrl.SetPos(pos);
				btnCtrl.SetSize(size);

				float scale = size.y / MSG_RES_SIZE_Y;
				msgCtrl.SetEnable(true);
				msgCtrl.SetDisp(disp);
				msgCtrl.SetPos(new Vector3(pos.x, pos.y, MSG_POS_Z));
				msgCtrl.SetScale(new Vector3(scale, scale, 1f));
				msgCtrl.SetColor(pressed ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);
				// The label is drawn only while shown, so a button hidden at start draws its label
				// when it is first shown.
				if (disp && btnInfoes_[i].text != btnInfoes_[i].msgText) {
					solritor.Font font = msgCtrl.GetMessage().GetFont();
					string text = btnInfoes_[i].text;
					// The width is in message units (button width over scale), less 16 for
					// padding.
					text = TimelineDataHelper.GetSizeReducedString(text, font.GetStringDrawSize(text).x, size.x / scale - 16f);
					msgCtrl.StartMessage(text);
					btnInfoes_[i].msgText = btnInfoes_[i].text;
				}

				if (iconCtrl != null) {
					iconCtrl.SetEnable(true);
					iconCtrl.SetDisp(disp && btnInfoes_[i].isNewArrival);
					// Places the icon's top-right corner on the button's top-right corner.
					iconCtrl.SetPos(new Vector3(pos.x + (size.x - iconSize) * 0.5f, pos.y + (size.y - iconSize) * 0.5f, ICON_POS_Z));
					iconCtrl.SetSize(new Vector2(iconSize, iconSize));
				}

				// Hidden buttons take no slot, so the buttons after them move down.
				if (disp) {
					pos.y += size.y + margin;
				}
			}
		}
	}
}
