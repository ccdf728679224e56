/*
 * The constructor clones the static templates under names suffixed by a counter shared by all
 * instances, registers the controls with UIMng and parents them to the row's object; PreDestroy
 * deletes them again. In between, the owning row sets its base position, size and depth range plus
 * each button's ratios, type and text, and those setters only store values. Update, called each
 * frame, turns the stored values into the button's position, size, animation numbers and colour,
 * and redraws the text only when it or its canvas changed.
 */
using UnityEngine;

namespace Pelrania
{
	//-----------------------------------------
	/// <summary>
	/// ショップ在庫アイテム追加ボタンクラス.
	/// The extra button of a list row (ShopStockItem, TimelineItem): a round common button with a
	/// text, placed by ratios of the row's base position and size like ShopStockItemRadioButton.
	/// </summary>
	//-----------------------------------------
	public class ShopStockItemButton : ShopPartsBase{

		public enum BTN_ID : int{
			DECIDE = 0,																		// 決定ボタン.
			NUM
		}

		/// <summary>
		/// Per-button state; msgText and msgCanvasSize remember what was last drawn so the font is
		/// redrawn only on change.
		/// </summary>
		struct BtnInfo{
			public bool						isDisp;
			public bool						isOperate;
			public bool						isPress;
			public UIWindowButtonCtrl		btnCtrl;
			public UIMessageCtrl			msgCtrl;
			/// <summary>
			/// The offset is base size times posRatio; the size is base width times sizeRatio.x
			/// by base height times sizeRatio.y.
			/// </summary>
			public Vector2					posRatio;
			public Vector2					sizeRatio;
			/// <summary>
			/// Selects the group of three animations used in SetupButtonDisp.
			/// </summary>
			public GameConst.CommonButtonType	btnType;
			public string					text;
			public string					msgText;										// 描画済みテキスト.
			public Vector2					msgCanvasSize;									// 描画済みキャンバス.
			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress){
				isDisp			= _isDisp;
				isOperate		= _isOperate;
				isPress			= _isPress;
				btnCtrl			= null;
				msgCtrl			= null;
				posRatio		= Vector2.zero;
				sizeRatio		= Vector2.zero;
				btnType			= GameConst.CommonButtonType.Affirmative;
				text			= string.Empty;
				msgText			= null;
				msgCanvasSize	= Vector2.zero;
			}
		};

		private const float MSG_RES_SIZE_Y = 64.0f;											// 文字リソースの高さ.

		private BtnInfo[]	btnInfoes_;
		/// <summary>
		/// These are the row's base position and size; a posRatio of zero puts the button at
		/// baseDispPos_.
		/// </summary>
		private	Vector3		baseDispPos_;
		private	Vector2		baseDispSize_;
		/// <summary>
		/// The row's depth range: the button sits at baseDispPos_.z plus half of it, the text at
		/// plus 0.6 of it.
		/// </summary>
		private	float		dispRangeZ_;

		// Round buttons: three animations per CommonButtonType (off, on, disabled).
		private	static	UIWindowButtonBuildInfo[]		g_winInfoList = new UIWindowButtonBuildInfo[]{
			new UIWindowButtonBuildInfo	("WinSSIBDec",		Vector3.zero,	Vector2.zero,	GameConst.CommonRoundButtonsUvs, true,	0, 1, 2,	"common/button_01", string.Empty),
		};
		private	static	UIMessageBuildInfo[]			g_msgInfoList = new UIMessageBuildInfo[]{
			new UIMessageBuildInfo	("MsgSSIBDec",	Vector3.zero,	Vector2.one,	null),
		};

		/// <summary>
		/// Shared by every instance and only ever increased here, so each construction takes the
		/// next suffix.
		/// </summary>
		private	static	int				totalIndex_ = 0;

		/// <summary>
		/// The controls exist from construction but stay hidden, since Init clears isDisp_, until
		/// SetDisp(true); their position and text come from Update.
		/// </summary>
		public ShopStockItemButton(GameObject parentObj){
			Init(parentObj);
		}

		/// <summary>
		/// Deletes the controls from UIMng; afterwards btnInfoes_ is null and every method here
		/// does nothing.
		/// </summary>
		public void PreDestroy(){
			Term();
		}

		/// <summary>
		/// The setters only store values and this applies them, so call it each frame while the row
		/// is in use.
		/// </summary>
		public void Update(){
			SetupButtonDisp();
		}

		public void SetUIEnable(bool isUIEnable){
			if(btnInfoes_ != null)
			{
				for(int i=0; i<(int)BTN_ID.NUM; i++)
				{
					if(btnInfoes_[i].btnCtrl != null)
					{
						btnInfoes_[i].btnCtrl.SetEnable(isUIEnable);
					}
					if(btnInfoes_[i].msgCtrl != null)
					{
						btnInfoes_[i].msgCtrl.SetEnable(isUIEnable);
					}
				}
			}
		}

		public override void SetDisp(bool isDisp){
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// A button shows only when both the whole part and its own isDisp flag are on.
		/// </summary>
		public override void SetDisp(bool isDisp, bool isImmediately){
			isDisp_ = isDisp;
			if(btnInfoes_ != null)
			{
				for(int i=0; i<(int)BTN_ID.NUM; i++)
				{
					bool isBtnDisp = isDisp_ && btnInfoes_[i].isDisp;
					if(btnInfoes_[i].btnCtrl != null)
					{
						btnInfoes_[i].btnCtrl.SetDisp(isBtnDisp, isImmediately);
					}
					if(btnInfoes_[i].msgCtrl != null)
					{
						btnInfoes_[i].msgCtrl.SetDisp(isBtnDisp, isImmediately);
					}
				}
			}
		}

		public bool IsOperating(){
			if(btnInfoes_ != null)
			{
				for(int i=0; i<(int)BTN_ID.NUM; i++)
				{
					UIWindowButtonCtrl ctrl = btnInfoes_[i].btnCtrl;
					if(ctrl != null && ctrl.IsOperating())
					{
						return true;
					}
				}
			}
			return false;
		}

		public void ResetAllButton(){
			if(btnInfoes_ != null)
			{
				for(int i=0; i<(int)BTN_ID.NUM; i++)
				{
					if(btnInfoes_[i].btnCtrl != null)
					{
						btnInfoes_[i].btnCtrl.Reset();
					}
				}
			}
		}

		public void SetButtonOperate(BTN_ID id, bool isOperate){
			if(btnInfoes_ != null)
			{
				btnInfoes_[(int)id].isOperate = isOperate;
			}
		}

		public void SetButtonType(BTN_ID id, GameConst.CommonButtonType btnType){
			if(btnInfoes_ != null)
			{
				btnInfoes_[(int)id].btnType = btnType;
			}
		}

		public void SetButtonText(BTN_ID id, string text){
			if(btnInfoes_ != null)
			{
				// Null becomes empty so the change check against msgText treats both alike.
				btnInfoes_[(int)id].text = (text != null) ? text : string.Empty;
			}
		}

		public bool IsButtonDecide(BTN_ID id){
			if(btnInfoes_ != null)
			{
				UIWindowButtonCtrl ctrl = btnInfoes_[(int)id].btnCtrl;
				if(ctrl != null && ctrl.IsDecide())
				{
					return true;
				}
			}
			return false;
		}

		public void SetButtonPosRatio(BTN_ID id, Vector2 posRatio){
			if(btnInfoes_ != null)
			{
				btnInfoes_[(int)id].posRatio = posRatio;
			}
		}

		public void SetButtonSizeRatio(BTN_ID id, Vector2 sizeRatio){
			if(btnInfoes_ != null)
			{
				btnInfoes_[(int)id].sizeRatio = sizeRatio;
			}
		}

		public void SetDispPos(Vector3 dispPos){
			baseDispPos_ = dispPos;
		}

		public void SetDispSize(Vector2 dispSize){
			baseDispSize_ = dispSize;
		}

		public void SetDispRangeZ(float dispRangeZ){
			dispRangeZ_ = dispRangeZ;
		}

		private void	Init(GameObject parentObj){
			isDisp_				= false;
			baseDispPos_		= Vector3.zero;
			baseDispSize_		= Vector2.zero;
			dispRangeZ_			= 0.0f;

			// Each control gets a unique name from the static counter, so rows never share one.
			int index = totalIndex_++;
			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			for(int i=0; i<(int)BTN_ID.NUM; i++)
			{
				btnInfoes_[i] = new BtnInfo(true, true, false);

				// Templates are cloned so the static list keeps its base names; the fourth
				// instance built gets index 3 and names such as WinSSIBDec_3 and MsgSSIBDec_3.
				UIWindowButtonBuildInfo info = g_winInfoList[i].Clone();
				info.name_ = g_winInfoList[i].name_ + "_" + index;
				UIMng.GetInstance().AddWindowButton(info);
				btnInfoes_[i].btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(info.name_);

				UIMessageBuildInfo msgInfo = g_msgInfoList[i].Clone();
				msgInfo.name_ = g_msgInfoList[i].name_ + "_" + index;
				UIMng.GetInstance().AddMessage(msgInfo);
				btnInfoes_[i].msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(msgInfo.name_);

				if(parentObj != null)
				{
					if(btnInfoes_[i].btnCtrl != null)
					{
						btnInfoes_[i].btnCtrl.SetParentGameObject(parentObj);
					}
					if(btnInfoes_[i].msgCtrl != null)
					{
						btnInfoes_[i].msgCtrl.SetParentGameObject(parentObj);
					}
				}
			}
		}

		private void	Term(){
			if(btnInfoes_ != null)
			{
				// Message first, then button, each detached from the parent before UIMng deletes
				// it.
				for(int i=(int)BTN_ID.NUM-1; i>=0; i--)
				{
					if(btnInfoes_[i].msgCtrl != null)
					{
						btnInfoes_[i].msgCtrl.SetParentGameObject(null);
						UIMng.GetInstance().DeleteControl(btnInfoes_[i].msgCtrl);
						btnInfoes_[i].msgCtrl = null;
					}
					if(btnInfoes_[i].btnCtrl != null)
					{
						btnInfoes_[i].btnCtrl.SetParentGameObject(null);
						UIMng.GetInstance().DeleteControl(btnInfoes_[i].btnCtrl);
						btnInfoes_[i].btnCtrl = null;
					}
				}
				btnInfoes_ = null;
			}
		}

		private Vector3 GetButtonSuitableDispPos(BTN_ID id){
			Vector3 pos;
			// Example: base position (0,100), size 600x120 and posRatio (0.35,0) give x 210, y
			// 100.
			pos.x = baseDispPos_.x + baseDispSize_.x*btnInfoes_[(int)id].posRatio.x;
			pos.y = baseDispPos_.y + baseDispSize_.y*btnInfoes_[(int)id].posRatio.y;
			pos.z = baseDispPos_.z + dispRangeZ_*0.5f;
			return pos;
		}

		private Vector2 GetButtonSuitableDispSize(BTN_ID id){
			Vector2 size;
			// Example: size 600x120 with sizeRatio (0.25,0.6) gives 150x72.
			size.x = baseDispSize_.x*btnInfoes_[(int)id].sizeRatio.x;
			size.y = baseDispSize_.y*btnInfoes_[(int)id].sizeRatio.y;
			return size;
		}

		private void SetupButtonDisp(){
			if(btnInfoes_ == null)
			{
				return;
			}

			for(int i=0; i<(int)BTN_ID.NUM; i++)
			{
				UIWindowButtonCtrl ctrl = btnInfoes_[i].btnCtrl;
				UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
				if(ctrl == null || msgCtrl == null)
				{
					continue;
				}

				bool	isDisp		= (isDisp_ && btnInfoes_[i].isDisp);
				bool	isOperate	= (isOperate_ && btnInfoes_[i].isOperate);
				// Focus on this button, or the press flag, makes it look on.
				bool	isOn		= (UIMng.GetInstance().GetFocusControl() == ctrl || btnInfoes_[i].isPress);

				ctrl.SetEnable(true);
				ctrl.SetDisp(isDisp);
				ctrl.SetInput(isOperate);

				Vector3 dispPos		= GetButtonSuitableDispPos((BTN_ID)i);
				Vector2 dispSize	= GetButtonSuitableDispSize((BTN_ID)i);
				ctrl.SetPos(dispPos);
				ctrl.SetSize(dispSize);

				// Animation numbers: 3 * type + 0 off, + 1 on, + 2 disabled; a focused or pressed
				// button keeps the on look.
				int animNo = 3 * (int)btnInfoes_[i].btnType;
				ctrl.SetOffAnimNo(isOn ? animNo + 1 : animNo);
				ctrl.SetOnAnimNo(animNo + 1);
				ctrl.SetDisableAnimNo(animNo + 2);

				// The text is drawn centred at the font's 64-unit height scaled to the button
				// height, narrowed by one button height for the round ends.
				float msgScale = (dispSize.y > 0.0f) ? dispSize.y / MSG_RES_SIZE_Y : 1.0f;
				Vector2 canvasSize = new Vector2(Mathf.Max(0.0f, dispSize.x - dispSize.y) / msgScale, MSG_RES_SIZE_Y);

				msgCtrl.SetEnable(true);
				msgCtrl.SetDisp(isDisp);
				msgCtrl.SetPos(new Vector3(dispPos.x, dispPos.y, baseDispPos_.z + dispRangeZ_*0.6f));
				msgCtrl.SetScale(new Vector3(msgScale, msgScale, 1.0f));
				msgCtrl.SetColor(isOn ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);

				// Redraws only when the text or canvas changed; the font is cleared first so old
				// text does not remain.
				if(btnInfoes_[i].text != btnInfoes_[i].msgText || !canvasSize.Equals(btnInfoes_[i].msgCanvasSize))
				{
					solritor.Font font = msgCtrl.GetMessage().GetFont();
					font.ClearDraw();
					string text = btnInfoes_[i].text;
					if(!string.IsNullOrEmpty(text))
					{
						Vector2 size = font.GetStringDrawSize(text);
						// The text is shortened to the canvas width, then measured again so the
						// offset of minus half its size centres the shortened text on the
						// control's position.
						text = TimelineDataHelper.GetSizeReducedString(text, size.x, canvasSize.x);
						size = font.GetStringDrawSize(text);
						font.DrawString(text, size * -0.5f, true);
					}
					// The unshortened text is cached so the check above matches on the next frame.
					btnInfoes_[i].msgText = btnInfoes_[i].text;
					btnInfoes_[i].msgCanvasSize = canvasSize;
				}
			}
		}
	};
} // namespace Pelrania
