/*
 * Shows the avatar name as a text-input frame with a banner label above it, and holds the name
 * while it is edited. Create adds the component to a new GameObject and registers the two UI
 * lists. Destroy unregisters them and then removes the GameObject. The owner calls ManualUpdate
 * each frame, which first trims the name to its length limit and then reapplies visibility, input,
 * layout and text for both rows. Text is sent to the message controls only when it or the drawing
 * area changes, and while inputting is set the frame also shows the pending text and a blinking
 * underscore cursor.
 */
using System.Text;
using UnityEngine;
using solritor;

namespace Pelrania {
	//**************************************************************
	//
	// アバター情報最初画面の部品
	//
	//**************************************************************
	public class AvatarProfileName : MonoBehaviour
	{
		//==========================================================================
		//
		// 内部列挙
		//
		//==========================================================================
		public enum BTN_ID
		{
			FORM = 0,		// 名前入力欄ボタン
			BANNER,			// 名前欄バナーボタン

			/// <summary>
			/// NUM sizes btnInfoes_ and bounds every loop, and g_infoList and g_msgInfoList are
			/// index-aligned with these values.
			/// </summary>
			NUM
		}


		//==========================================================================
		//
		// 内部定数・構造体
		//
		//==========================================================================
		// ボタン Z 座標
		private const float BTN_POS_Z = -16.02f;
		// メッセージ Z 座標
		private const float MSG_POS_Z = -16.04f;
		// ボタン表示横幅 (1.0 white windows) の割合
		private const float BTN_DISP_RATIO_X = 0.75f;
		// ボタンリソースの高さ
		private const float BTN_DISP_SIZE_Y = 64.0f;
		// バナーボタン表示横幅 (1.0 white windows) の割合
		private const float BNR_BTN_DISP_RATIO_X = 0.7f;
		// バナーボタンリソースの高さ
		private const float BNR_BTN_DISP_SIZE_Y = 56.0f;
		// メッセージリソースの高さ
		private const float MSG_RES_SIZE_Y = 64.0f;
		// 左端から名前を出す位置
		private const float MSG_DISP_MARGIN_RATIO_X = 0.03f;

		// ボタン情報
		private struct BtnInfo
		{
			public bool isDisp;			// 表示フラグ
			public bool isOperate;		// 操作フラグ
			public bool isPress;		// 押下強制フラグ
			public UIWindowButtonCtrl btnCtrl;		// ボタン制御クラス
			public UIMessageCtrl msgCtrl;			// メッセージ制御クラス
			/// <summary>
			/// Last text sent for this row, compared in SetupButtonDisp so StartMessage is called
			/// again only when the text or msgDrawSize changes.
			/// </summary>
			public string msgText;					// 表示テキスト
			public Vector2 msgDrawSize;				// 表示テキスト描画サイズ

			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
			{
				isDisp = _isDisp;
				isOperate = _isOperate;
				isPress = _isPress;
				btnCtrl = null;
				msgCtrl = null;
				msgText = string.Empty;
				msgDrawSize = Vector2.zero;
			}
		}
		// 表示フラグ
		private bool isDisp_;
		// 操作フラグ
		private bool isOperate_;

		// バナーボタン用
		[SerializeField]
		private string playerName_ = string.Empty;
		/// 顔データ・アバター番号
		public string faceData = string.Empty;
		/// お顔か
		public bool isFaceNo;
		/// お顔
		public int faceNo;

		// 名前入力中か
		private bool inputting_;
		// 入力中テキスト
		private string inputtingText_ = string.Empty;
	
		//==========================================================================
		//
		// 内部フィールド
		//
		//==========================================================================
		// ボタン情報
		private BtnInfo[] btnInfoes_;				// ボタン情報

		//==========================================================================
		//
		// メソッド
		//
		//==========================================================================
		//------------------------------
		// インスタンス生成
		//------------------------------
		public static AvatarProfileName Create()
		{
			// 自身を追加するGameObjectを生成
			GameObject obj = new GameObject("AvatarProfileName_");
			// On any failure the partial GameObject is destroyed and null is returned.
			if(obj != null)
			{
				// 自身のインスタンスを追加
				AvatarProfileName create = obj.AddComponent<AvatarProfileName>();
				if(create != null)
				{
					// 生成したGameObjectのScriptを返却
					create.Init();
					// Init runs here rather than in a Unity callback, so an instance made any
					// other way has no registered UI lists and a null btnInfoes_.
					return create;
				}
				else
				{
					GameObject.Destroy(obj);
				}
			}
			return null;
		}
		//------------------------------
		// インスタンス破棄
		//------------------------------
		public static void Destroy(AvatarProfileName profName)
		{
			// Term runs before the GameObject is destroyed so both lists are removed from UIMng; a
			// null argument does nothing.
			if(profName != null)
			{
				// 終了化
				profName.Term();
				// MonoBehaviourの場合
				GameObject.Destroy(profName.gameObject);
			}
		}


		//------------------------------
		// 定数定義
		//------------------------------
		// 画面表示コントロール
		private static UIWindowButtonBuildInfo[] g_infoList = new UIWindowButtonBuildInfo[]
		{
			new UIWindowButtonBuildInfo(
				"BtnNFrm",
				Vector3.zero,
				Vector2.zero,
				GameConst.CommonTextInputUvs,
				false,   //isButton,
				0,      //animNoOn,
				1,      //animNoOff,
				0,      //animNoDis,
                "common/button_01",
                string.Empty
			),
			new UIWindowButtonBuildInfo(
				"BtnNBnr",
				Vector3.zero,
				Vector2.zero,
                GameConst.CommonEmptyUvs,
				false,   //isButton,
				0,      //animNoOn,
				0,      //animNoOff,
				0,      //animNoDis,
                "common/button_01",
                string.Empty
			),
		};
		/// <summary>
		/// Applied once in Init: the frame text is black, and the banner text is black with an edge
		/// in the home message colour.
		/// </summary>
		private static Color g_msgColor = Color.black;
		private static Color g_bannerMsgColor = Color.black;
		private static Color g_bannerMsgEdgeColor = GameConst.HOME_MSG_COLOR;
		/// <summary>
		/// Both labels start empty, and SetupButtonDisp supplies their text with StartMessage.
		/// </summary>
		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
		{
			new UIMessageBuildInfo(
				"MsgNFrm",
				Vector3.zero,
				Vector2.zero,
				string.Empty
			),
			new UIMessageBuildInfo(
				"MsgNBnr",
				Vector3.zero,
				Vector2.zero,
				string.Empty
			),
		};


		//------------------------------
		// 内部メソッド：更新
		//------------------------------
		public void ManualUpdate()
		{
			// 名前の長さ制限
			LimitPlayerNameLength();
			// ボタン関連の更新
			SetupButtonDisp();
		}
		//------------------------------
		// 内部メソッド：UI操作状態設定
		//------------------------------
		public void SetUIEnable(bool isUIEnable)
		{
			// Lasts only until the next ManualUpdate, which calls SetEnable(true) on every row
			// that has a message control.
			if(btnInfoes_ != null)
			{
				for(int index=0; index<(int)BTN_ID.NUM; index++)
				{
					// ボタン
					UIWindowButtonCtrl btnCtrl = btnInfoes_[index].btnCtrl;
					if(btnCtrl != null)
					{
						btnCtrl.SetEnable(isUIEnable);
					}
					// メッセージ
					UIMessageCtrl msgCtrl = btnInfoes_[index].msgCtrl;
					if(msgCtrl != null)
					{
						msgCtrl.SetEnable(isUIEnable);
					}
				}
			}
		}
		//------------------------------
		// 内部メソッド：表示設定
		//------------------------------
		public void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}
		/// <summary>
		/// Applied at once, ANDed with each row's own isDisp, and isImmediately is passed through
		/// to both controls.
		/// </summary>
		public void SetDisp(bool isDisp, bool isImmediately)
		{
			// 内部フラグ
			isDisp_ = isDisp;
			// ボタン等
			if(btnInfoes_ != null)
			{
				for(int index=0; index<(int)BTN_ID.NUM; index++)
				{
					// ボタン
					UIWindowButtonCtrl btnCtrl = btnInfoes_[index].btnCtrl;
					if(btnCtrl != null)
					{
						btnCtrl.SetDisp(isDisp_ && btnInfoes_[index].isDisp, isImmediately);
					}
					// メッセージ
					UIMessageCtrl msgCtrl = btnInfoes_[index].msgCtrl;
					if(msgCtrl != null)
					{
						msgCtrl.SetDisp(isDisp_ && btnInfoes_[index].isDisp, isImmediately);
					}
				}
			}
		}
		//------------------------------
		// 内部メソッド：操作状態設定
		//------------------------------
		public void SetOperate(bool isOperate)
		{
			// Only stores the overall flag, which the next ManualUpdate ANDs with each row's
			// isOperate.
			isOperate_ = isOperate;
		}
		//------------------------------
		// 内部メソッド：押下中確認
		//------------------------------
		public bool IsOperating()
		{
			// Only buttons are checked; returns true at the first one operating.
			if(btnInfoes_ != null)
			{
				for(int index=0; index<(int)BTN_ID.NUM; index++)
				{
					// ボタン
					UIWindowButtonCtrl btnCtrl = btnInfoes_[index].btnCtrl;
					if(btnCtrl != null)
					{
						if(btnCtrl.IsOperating())
						{
							return true;
						}
					}
				}
			}
			return false;
		}
		//------------------------------
		// 内部メソッド：ボタンをリセット
		// (ボタンを押下出来る状態にする)
		//------------------------------
		public void ResetAllButton()
		{
			if(btnInfoes_ != null)
			{
				for(int index=0; index<(int)BTN_ID.NUM; index++)
				{
					// ボタン
					UIWindowButtonCtrl btnCtrl = btnInfoes_[index].btnCtrl;
					if(btnCtrl != null)
					{
						btnCtrl.Reset();
					}
				}
			}
		}
		//------------------------------
		// 内部メソッド：ボタン表示
		//------------------------------
		public void SetButtonDisp(BTN_ID id, bool isDisp)
		{
			if(btnInfoes_ != null)
			{
				btnInfoes_[(int)id].isDisp = isDisp;
			}
		}
		//------------------------------
		// 内部メソッド：ボタン操作
		//------------------------------
		public void SetButtonOperate(BTN_ID id, bool isOperate)
		{
			if(btnInfoes_ != null)
			{
				btnInfoes_[(int)id].isOperate = isOperate;
			}
		}
		//------------------------------
		// 内部メソッド：ボタン決定確認
		//------------------------------
		public bool IsButtonDecide(BTN_ID id)
		{
			if(btnInfoes_ != null)
			{
				// Nothing in this class resets a decided button on its own, so it stays decided
				// until ResetAllButton.
				UIWindowButtonCtrl btn = btnInfoes_[(int)id].btnCtrl;
				if(btn != null)
				{
					if(btn.IsDecide())
					{
						return true;
					}
				}
			}
			return false;
		}

		//------------------------------
		// 内部メソッド：アバター名設定
		//------------------------------
		public void SetPlayerName(string playerName)
		{
			// Stored as given and trimmed on the next ManualUpdate; a null name is skipped by the
			// limit check and hides both labels.
			playerName_ = playerName;
		}
		//------------------------------
		// 内部メソッド：アバター名取得
		//------------------------------
		public string GetPlayerName()
		{
			return playerName_;
		}
		//------------------------------
		// 内部メソッド：アバター名の長さ制限
		//------------------------------
		public void LimitPlayerNameLength()
		{
			// Cuts one character from the end at a time and re-measures with
			// solritor.Util.GetStrSjisLength until the result is 20 or less; the length guard
			// stops at an empty string. If the name measures 22 and its last character counts as
			// 2, one cut ends the loop.
			if(!string.IsNullOrEmpty(playerName_))
			{
				int playerNameLength = playerName_.Length;
				while(true)
				{
					int t_sjisLength = solritor.Util.GetStrSjisLength(playerName_);
					if(t_sjisLength <= 20 || playerNameLength <= 0)
					{
						break;
					}
					playerNameLength--;
					playerName_ = playerName_.Substring(0, playerNameLength);
				}
			}
		}
		
		//------------------------------
		// 内部メソッド：初期化
		//------------------------------
		private void Init()
		{
			// 表示フラグ
			isDisp_ = false;
			// isDisp_ starts false, so nothing shows until SetDisp(true).
			isOperate_ = true;
			// ボタンリスト
			UIMng.GetInstance().AddWindowButtonList(g_infoList);
			// メッセージリスト
			UIMng.GetInstance().AddMessageList(g_msgInfoList);
			// ボタン
			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			// The lists are already registered here, so the lookups by name can succeed; a control
			// that is not found is stored as null.
			for(int index=0; index<(int)BTN_ID.NUM; index++)
			{
				btnInfoes_[index] = new BtnInfo(true, true, false);
				// ボタン
				UIWindowButtonCtrl btnCtrl = UIMng.GetInstance().SearchControlByName(g_infoList[index].name_) as UIWindowButtonCtrl;
				// メッセージ
				UIMessageCtrl msgCtrl = UIMng.GetInstance().SearchControlByName(g_msgInfoList[index].name_) as UIMessageCtrl;

				btnInfoes_[index].btnCtrl = btnCtrl;
				btnInfoes_[index].msgCtrl = msgCtrl;

				if(msgCtrl != null)
				{
					switch((BTN_ID)index)
					{
						case BTN_ID.FORM:
						{
							msgCtrl.SetColor(g_msgColor);
						}
						break;
						case BTN_ID.BANNER:
						{
							msgCtrl.SetColor(g_bannerMsgColor);
							msgCtrl.SetEdgeColor(g_bannerMsgEdgeColor);
							msgCtrl.SetEdge(true);
							// Left-bottom alignment pairs with GetMessageSuitableDispPos, which
							// places the banner label at the banner's left edge.
							msgCtrl.SetAlign(Message.AlignH.Left, Message.AlignV.Bottom);
						}
						break;
						default:
						{
						}
						break;
					}
				}
			}

			// Clears the name, including any value serialized into playerName_.
			playerName_ = string.Empty;
		}
		//------------------------------
		// 内部メソッド：定義の解放
		//------------------------------
		private void Term()
		{
			// ボタン
			if(btnInfoes_ != null)
			{
				btnInfoes_ = null;
			}
			// メッセージリスト
			UIMng.GetInstance().DeleteMessageList(g_msgInfoList);
			// ボタンリスト
			UIMng.GetInstance().DeleteWindowButtonList(g_infoList);
		}
		//------------------------------
		// 内部メソッド：ボタン表示制御
		//------------------------------
		private void SetupButtonDisp()
		{
			// ManualUpdate calls this after the name has been trimmed.
			if(btnInfoes_ == null) { return; }
			
			for(int index=0; index<(int)BTN_ID.NUM; index++)
			{
				// ボタン
				UIWindowButtonCtrl btnCtrl = btnInfoes_[index].btnCtrl;
				// メッセージ
				UIMessageCtrl msgCtrl = btnInfoes_[index].msgCtrl;

				// A row is processed whenever its message control exists, and its button control
				// is then assumed to exist as well.
				if(msgCtrl != null)
				{
					// 表示フラグ
					bool flagDisp = isDisp_ && btnInfoes_[index].isDisp;
					// 操作フラグ
					bool flagOperate = isOperate_ && btnInfoes_[index].isOperate;
					//---------------------
					// ボタン
					//---------------------
					btnCtrl.SetEnable(true);
					btnCtrl.SetDisp(flagDisp);
					btnCtrl.SetInput(flagOperate);
					// 表示位置
					Vector3 pos = GetButtonSuitableDispPos((BTN_ID)index);
					Vector2 size = GetButtonSuitableDispSize((BTN_ID)index);
					btnCtrl.SetPos(pos);
					btnCtrl.SetSize(size);
					//---------------------
					// メッセージ
					//---------------------
					Vector3 msgPos = GetMessageSuitableDispPos((BTN_ID)index);
					Vector2 msgSiz = GetMessageSuitableDispSize((BTN_ID)index);
					float ratio = msgSiz.y / MSG_RES_SIZE_Y;
					Vector2 msgDrawSize = msgSiz;
					
					msgCtrl.SetEnable(true);
					// Both labels are hidden while playerName_ is null.
					msgCtrl.SetDisp(flagDisp && playerName_ != null);
					msgCtrl.SetPos(msgPos);
					msgCtrl.SetScale(new Vector3(ratio, ratio, 1.0f));

					// 表示用文字列を設定
					if(flagDisp)
					{
						// Text is built only while the row is shown, so the cache is left
						// unchanged while it is hidden.
						string inputText = null;
						if((BTN_ID)index == BTN_ID.FORM)
						{
							inputText = (playerName_ != null ? playerName_ : string.Empty);
							if(inputting_)
							{
								// カーソルっぽい表示
								bool t_isRed = ((Time.frameCount % 60) < 30);
								// The underscore is visible while frameCount % 60 is below 30 and
								// wrapped in a Transparency colour tag for the other 30 frames.
								// inputText therefore changes twice every 60 frames, and the cache
								// check below restarts the message at each switch.
								inputText = inputText
									+ "<color=DimGray>" + inputtingText_ + "</color>"
										+ (!t_isRed ? "<color=Transparency>" : string.Empty)
										+ "_"
										+ (!t_isRed ? "</color>" : string.Empty)
								;
							}
						}
						else if((BTN_ID)index == BTN_ID.BANNER)
						{
							// The banner shows a fixed table text, display index 0, and not the
							// player's name.
							inputText = TextMng.GetTextObj("MES_Prop_Name").GetDispText(0);
						}
						// Skips StartMessage when both the text and the drawing area match the
						// previous call.
						if(inputText != btnInfoes_[index].msgText || msgDrawSize != btnInfoes_[index].msgDrawSize)
						{
							if((BTN_ID)index == BTN_ID.FORM)
							{
								// 文字の長さ調整をする
								System.Text.StringBuilder t_sbuilder = new System.Text.StringBuilder();
								solritor.Font t_font = msgCtrl.GetMessage().GetFont();
								float t_drawLength = (!string.IsNullOrEmpty(inputText) ? t_font.GetStringDrawLength(inputText) : 0);
								// 94% of the frame width: a width of 810 allows 761.4; longer text
								// is shortened by GetSizeReducedString using the measured and
								// maximum lengths.
								float t_maxLength = msgDrawSize.x * 0.94f;
								t_sbuilder.Length = 0;
								if(t_drawLength > t_maxLength)
								{
									t_sbuilder.Append(TimelineDataHelper.GetSizeReducedString(inputText, t_drawLength, t_maxLength));
								}
								else
								{
									t_sbuilder.Append(inputText);
								}
								msgCtrl.StartMessage(t_sbuilder.ToString());
							}
							else if((BTN_ID)index == BTN_ID.BANNER)
							{
								msgCtrl.StartMessage(inputText);
							}
							// The cache keeps the unshortened inputText, so the next comparison is
							// made against the source text.
							btnInfoes_[index].msgText = inputText;
							btnInfoes_[index].msgDrawSize = msgDrawSize;
						}
					}
				}
			}
		}
		//------------------------------
		// 内部メソッド：ボタン表示位置取得
		//------------------------------
		private Vector3 GetButtonSuitableDispPos(BTN_ID id)
		{
			Vector3 dispPos = Vector3.zero;
			Vector2 resolution = GameConst.GetResolution();
			float ratio = GameConst.GetResolutionRatio();
			switch(id)
			{
				case BTN_ID.FORM:
				{
					// 四分の一の位置
					dispPos.x = 0.0f;
					// With a height of 1920 and ratio 1 the frame is centred at y 480, in the
					// upper half.
					dispPos.y = resolution.y * 0.25f / ratio;
				}
				break;
				case BTN_ID.BANNER:
				{
					Vector3 idFormPos = GetButtonSuitableDispPos(BTN_ID.FORM);
					Vector2 idFormSize = GetButtonSuitableDispSize(BTN_ID.FORM);
					dispPos.x = 0.0f;
					// The banner is centred on the frame's top edge: 480 + 64 × 0.5 = 512 at ratio
					// and dpi ratio 1. The recursive call asks only for FORM, so it ends.
					dispPos.y = idFormPos.y + idFormSize.y * 0.5f;
				}
				break;
				default:
				// An unknown id keeps x and y at zero, with only z set.
				break;
			}
			dispPos.z = BTN_POS_Z;
			return dispPos;
		}
		//------------------------------
		// 内部メソッド：ボタン表示サイズ取得
		//------------------------------
		private Vector2 GetButtonSuitableDispSize(BTN_ID id)
		{
			Vector2 dispSize = Vector2.zero;
			Vector2 resolution = GameConst.GetResolution();
			float ratio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			switch(id)
			{
				case BTN_ID.FORM:
				{
					dispSize.x = resolution.x * BTN_DISP_RATIO_X / ratio;
					dispSize.y = BTN_DISP_SIZE_Y / ratio * dpiRatio;
				}
				break;
				case BTN_ID.BANNER:
				{
					// The banner is 70% of the width and 56 units tall, so 1080 gives 756 at ratio
					// 1 and dpi ratio 1.
					dispSize.x = resolution.x * BNR_BTN_DISP_RATIO_X / ratio;
					dispSize.y = BNR_BTN_DISP_SIZE_Y / ratio * dpiRatio;
				}
				break;
				default:
				break;
			}
			return dispSize;
		}
		//------------------------------
		// 内部メソッド：メッセージ表示位置取得
		//------------------------------
		private Vector3 GetMessageSuitableDispPos(BTN_ID id)
		{
			Vector3 dispPos = GetButtonSuitableDispPos(id);
			Vector2 dispSize = GetButtonSuitableDispSize(id);
			Vector3 ret = dispPos;
			switch(id)
			{
				case BTN_ID.BANNER:
				{
					// The banner label's x is the banner's left edge: 0 + 756 × -0.5 = -378.
					ret.x = dispPos.x + dispSize.x * -0.5f;	// 左寄せ
				}
				break;
				default:
				break;
			}
			ret.z = MSG_POS_Z;
			return ret;
		}
		//------------------------------
		// 内部メソッド：メッセージ表示サイズ取得
		//------------------------------
		private Vector2 GetMessageSuitableDispSize(BTN_ID id)
		{
			// The message area equals the button area, so the label scale is 64 / 64 = 1 for the
			// frame and 56 / 64 = 0.875 for the banner.
			Vector2 dispSize = GetButtonSuitableDispSize(id);
			return dispSize;
		}

		/// 名前入力中である
		public bool inputting
		{
			// Read by SetupButtonDisp to decide whether the frame shows inputtingText and the
			// cursor.
			get { return this.inputting_; }
			set { this.inputting_ = value; }
		}
		/// 編集中テキスト
		public string inputtingText
		{
			get { return this.inputtingText_; }
			set { this.inputtingText_ = value; }
		}
	}
}
