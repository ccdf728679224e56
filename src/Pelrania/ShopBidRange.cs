/*
 * Create adds the component to a new object, and Init registers both field buttons and both
 * message controls with UIMng and then looks each one up by name; Term removes them again. Nothing
 * shows until SetDisp(true). SetOperate, SetMinimum, SetMaximum and a new inputtingText only store
 * values. ManualUpdate, called each frame by the owner, lays out both fields, applies the display
 * and input flags, and redraws a field's text only when that text or its layout size changed.
 */
using UnityEngine;

namespace Pelrania
{
	// バザー絞り込み範囲入力クラス
	// Two number fields (minimum and maximum) for a bazaar filter range, laid out side by side
	// where the first stock row would be. The scene opens the keyboard on a decided field and
	// feeds the typed text through inputtingIndex/inputtingText, as with ShopOfferProperty.
	// int.MinValue and int.MaxValue mean no limit and show as empty fields.
	public class ShopBidRange : MonoBehaviour
	{
		/// <summary>
		/// Per-field state: the field's own display and input flags, the two controls found in
		/// Init, and the last string and layout size drawn, kept so the text is rebuilt only when
		/// it changes.
		/// </summary>
		private struct BtnInfo
		{
			public bool isDisp;
			public bool isOperate;
			public UIWindowButtonCtrl btnCtrl;
			public UIMessageCtrl msgCtrl;
			public string msgText;
			public Vector2 msgDrawSize;

			public BtnInfo(bool _isDisp, bool _isOperate)
			{
				isDisp = _isDisp;
				isOperate = _isOperate;
				btnCtrl = null;
				msgCtrl = null;
				msgText = null;
				msgDrawSize = Vector2.zero;
			}
		}

		private const float BTN_POS_Z					= -10.27f;
		private const float MSG_POS_Z					= -10.29f;
		/// <summary>
		/// Each field's centre is a quarter of the screen width left or right of centre and its
		/// width is 0.4 of the screen width, so a field spans 0.05 to 0.45 of the width on its
		/// side, leaving a gap of a tenth of the width in the middle.
		/// </summary>
		private const float BTN_DISP_OFFSET_RATIO_X		= 0.25f;
		private const float BTN_DISP_RATIO_X			= 0.4f;
		private const float BTN_DISP_SIZE_Y				= 64.0f;
		private const float MSG_RES_SIZE_Y				= 64.0f;
		private const float MSG_DISP_RATIO_X			= 0.9f;

		// ボタンＩＤ
		public enum BTN_ID
		{
			/// <summary>
			/// The values also index btnInfoes_, g_infoList and g_msgInfoList, so all three must
			/// keep this order.
			/// </summary>
			FORM_MINIMUM = 0,	// 下限入力欄
			FORM_MAXIMUM,		// 上限入力欄
			NUM
		};

		private bool isDisp_;
		private bool isOperate_;
		private int minimum_;
		private int maximum_;
		private BtnInfo[] btnInfoes_;

		// 入力中のインデックス(-1で入力なし)
		public int inputtingIndex { get; set; }

		// 入力中テキスト
		public string inputtingText { get; set; }

		/// <summary>
		/// Build templates shared by the class; every ShopBidRange registers these same names, and
		/// Init finds its controls by them.
		/// </summary>
		private static UIWindowButtonBuildInfo[] g_infoList = new UIWindowButtonBuildInfo[(int)BTN_ID.NUM]
		{
			new UIWindowButtonBuildInfo("WinSBRMin", Vector3.zero, Vector2.zero,
										GameConst.CommonTextInputUvs, false, 0, 1, 0, "common/button_01", string.Empty),
			new UIWindowButtonBuildInfo("WinSBRMax", Vector3.zero, Vector2.zero,
										GameConst.CommonTextInputUvs, false, 0, 1, 0, "common/button_01", "WinSBRMin"),
		};

		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[(int)BTN_ID.NUM]
		{
			new UIMessageBuildInfo("MsgSBRMin", Vector3.zero, Vector2.zero, string.Empty),
			new UIMessageBuildInfo("MsgSBRMax", Vector3.zero, Vector2.zero, string.Empty),
		};

		//生成
		public static ShopBidRange Create()
		{
			GameObject root = new GameObject("ShopBidRange_");
			ShopBidRange range = root.AddComponent<ShopBidRange>();
			// If the component could not be added, the new object is destroyed and null is
			// returned.
			if(range != null){
				range.Init();
				return range;
			}
			Destroy(root);
			return null;
		}

		//破棄
		public static void Destroy(ShopBidRange range)
		{
			if(range == null){
				return;
			}
			// Term runs first so the controls registered with UIMng are removed before the object
			// goes.
			range.Term();
			Destroy(range.gameObject);
		}

		// 手動更新
		public void ManualUpdate()
		{
			// Must run every frame while shown, because it also drives the blinking cursor and
			// picks up changes to the range and the typed text.
			SetupButtonDisp();
		}

		public void SetUIEnable(bool isUIEnable)
		{
			if(btnInfoes_ != null){
				for(int i = 0; i < (int)BTN_ID.NUM; ++i){
					if(btnInfoes_[i].btnCtrl != null){
						btnInfoes_[i].btnCtrl.SetEnable(isUIEnable);
					}
					if(btnInfoes_[i].msgCtrl != null){
						btnInfoes_[i].msgCtrl.SetEnable(isUIEnable);
					}
				}
			}
		}

		public void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}
		public void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;
			if(btnInfoes_ != null){
				for(int i = 0; i < (int)BTN_ID.NUM; ++i){
					if(btnInfoes_[i].btnCtrl != null){
						// The per-field isDisp flag is ANDed in, so a field hidden on its own
						// stays hidden.
						btnInfoes_[i].btnCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
					}
					if(btnInfoes_[i].msgCtrl != null){
						btnInfoes_[i].msgCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
					}
				}
			}
		}

		public void SetOperate(bool isOperate)
		{
			// Only stored here; the buttons take the new input state at the next ManualUpdate.
			isOperate_ = isOperate;
		}

		public void ResetAllButton()
		{
			if(btnInfoes_ != null){
				for(int i = 0; i < (int)BTN_ID.NUM; ++i){
					if(btnInfoes_[i].btnCtrl != null){
						btnInfoes_[i].btnCtrl.Reset();
					}
				}
			}
		}

		public bool IsButtonDecide(BTN_ID id)
		{
			if(btnInfoes_ != null){
				UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
				if(btnCtrl != null && btnCtrl.IsDecide()){
					return true;
				}
			}
			return false;
		}

		public void SetMinimum(int minimum) { minimum_ = minimum; }
		public int GetMinimum() { return minimum_; }
		public void SetMaximum(int maximum) { maximum_ = maximum; }
		public int GetMaximum() { return maximum_; }

		private void Init()
		{
			// Starts hidden, with no limits and no field being typed in; -1 matches neither field
			// index.
			isDisp_ = false;
			isOperate_ = true;
			minimum_ = int.MinValue;
			maximum_ = int.MaxValue;
			inputtingIndex = -1;
			inputtingText = string.Empty;

			UIMng.GetInstance().AddWindowButtonList(g_infoList);
			UIMng.GetInstance().AddMessageList(g_msgInfoList);

			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			for(int i = 0; i < (int)BTN_ID.NUM; ++i){
				btnInfoes_[i] = new BtnInfo(true, true);
				// The i-th templates belong to field i, and the casts expect the names to resolve
				// to a button and a message control.
				btnInfoes_[i].btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);
				btnInfoes_[i].msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_);
				if(btnInfoes_[i].msgCtrl != null){
					btnInfoes_[i].msgCtrl.SetColor(Color.black);
					btnInfoes_[i].msgCtrl.SetAlign(Message.AlignH.Left, Message.AlignV.Center);
				}
			}
		}

		private void Term()
		{
			// Cleared first so every other method becomes a no-op; the lists are then removed in
			// the reverse of the order Init added them.
			btnInfoes_ = null;
			UIMng.GetInstance().DeleteMessageList(g_msgInfoList);
			UIMng.GetInstance().DeleteWindowButtonList(g_infoList);
		}

		private void SetupButtonDisp()
		{
			if(btnInfoes_ == null){
				return;
			}

			for(int i = 0; i < (int)BTN_ID.NUM; ++i){
				UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
				UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
				if(btnCtrl == null || msgCtrl == null){
					continue;
				}

				bool isDisp = isDisp_ && btnInfoes_[i].isDisp;
				bool isOperate = isOperate_ && btnInfoes_[i].isOperate;

				Vector3 dispPos = GetButtonSuitableDispPos((BTN_ID)i);
				Vector2 dispSize = GetButtonSuitableDispSize();
				btnCtrl.SetEnable(true);
				btnCtrl.SetDisp(isDisp);
				btnCtrl.SetInput(isOperate);
				btnCtrl.SetPos(dispPos);
				btnCtrl.SetSize(dispSize);

				// Text is laid out at the font's 64-unit height and scaled to the field, starting
				// at the field's left inner edge.
				Vector2 msgDispSize = new Vector2(dispSize.x * MSG_DISP_RATIO_X, dispSize.y);
				// Worked example: a 400x96 field gives a 360x96 text area, scale 1.5 and a 240x64
				// layout size, which is the width the text must fit at font scale.
				float scale = msgDispSize.y / MSG_RES_SIZE_Y;
				Vector2 msgResSize = msgDispSize / scale;
				msgCtrl.SetEnable(true);
				msgCtrl.SetDisp(isDisp);
				msgCtrl.SetPos(new Vector3(dispPos.x - msgDispSize.x * 0.5f, dispPos.y, MSG_POS_Z));
				msgCtrl.SetScale(new Vector3(scale, scale, 1.0f));

				string dispStr;
				if(i == inputtingIndex){
					// 入力中は点滅カーソル付ける
					bool isCur = (Time.frameCount % 60 < 30);
					dispStr = inputtingText + (!isCur ? "<color=Transparency>" : string.Empty) + "_" + (!isCur ? "</color>" : string.Empty);
				}else if(i == (int)BTN_ID.FORM_MINIMUM){
					dispStr = (minimum_ <= int.MinValue) ? string.Empty : minimum_.ToString();
				}else{
					dispStr = (maximum_ >= int.MaxValue) ? string.Empty : maximum_.ToString();
				}

				// Redraws only when the string or layout size changed; the unshortened string is
				// cached so the comparison still matches on the next frame.
				if(dispStr != btnInfoes_[i].msgText || !msgResSize.Equals(btnInfoes_[i].msgDrawSize)){
					string str = dispStr;
					if(!string.IsNullOrEmpty(str)){
						float strWidth = msgCtrl.GetMessage().GetFont().GetStringDrawLength(str);
						// Text wider than the layout width is shortened by TimelineDataHelper to
						// fit it.
						if(strWidth > msgResSize.x){
							str = TimelineDataHelper.GetSizeReducedString(str, strWidth, msgResSize.x);
						}
					}
					msgCtrl.StartMessage(str);
					btnInfoes_[i].msgText = dispStr;
					btnInfoes_[i].msgDrawSize = msgResSize;
				}
			}
		}

		// The two fields share the first stock row's height band under the shop banner: minimum
		// on the left half, maximum on the right.
		private Vector3 GetButtonSuitableDispPos(BTN_ID id)
		{
			Vector2 navBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 bannerSize = ShopBanner.GetSuitableDispSize();
			Vector2 stockSize = ShopStockItem.GetSuitableDispSize();
			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();

			Vector3 dispPos;
			dispPos.x = resolution.x * BTN_DISP_OFFSET_RATIO_X / resolutionRatio * (id == BTN_ID.FORM_MINIMUM ? -1.0f : 1.0f);
			// y starts at the top edge in camera units and steps down past the nav bar, the banner
			// and half a stock row. Example: resolution 1080x1920 at ratio 1 puts x at -270 or
			// +270 and y at 960 minus that sum.
			dispPos.y = resolution.y * 0.5f / resolutionRatio - (navBarSize.y + bannerSize.y + stockSize.y * 0.5f);
			dispPos.z = BTN_POS_Z;
			return dispPos;
		}

		private Vector2 GetButtonSuitableDispSize()
		{
			float resRatio = GameConst.GetResolutionRatio();
			// Height is 64 units scaled by the DPI ratio, in the same camera units as the
			// position.
			return new Vector2(GameConst.GetResolution().x * BTN_DISP_RATIO_X / resRatio,
							   BTN_DISP_SIZE_Y / resRatio * GameConst.GetDpiRatio());
		}
	}
}
