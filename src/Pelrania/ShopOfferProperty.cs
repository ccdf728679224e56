/*
 * Builds and drives a three-row offer form for quantity, price and comment, as a component on its
 * own GameObject. Create makes the object, and Init registers one button and three message
 * controls per row with UIMng, then finds them by name and stores them in btnInfoes_. Callers set
 * values and flags, then call ManualUpdate repeatedly; it trims the comment and lays out every row
 * again from the current resolution. Text is sent to a control again only when the shown string or
 * its draw size changes. Destroy calls Term, which frees the parser and deletes the registered
 * controls before the object goes.
 */
using UnityEngine;
using System.Text;

namespace Pelrania
{
	//出品内容設定クラス
	public class ShopOfferProperty : MonoBehaviour
	{
		//ボタン情報構造体
		private struct BtnInfo
		{
			/// <summary>
			/// Per-row show flag, ANDed with the form-wide isDisp_ in SetDisp and SetupButtonDisp.
			/// </summary>
			public bool isDisp;

			/// <summary>
			/// Per-row input flag, ANDed with isOperate_ and !isConfirm_ in SetupButtonDisp.
			/// </summary>
			public bool isOperate;

			public bool isPress;

			public UIWindowButtonCtrl btnCtrl;

			public UIMessageCtrl msgCtrl;

			public UIMessageCtrl titleMsgCtrl;

			public UIMessageCtrl manualMsgCtrl;

			/// <summary>
			/// Unscaled size the value text was last laid out at; a different size forces
			/// StartMessage again, and the zero start makes the first nonzero size render.
			/// </summary>
			public Vector2 msgDrawSize;

			/// <summary>
			/// Same role as msgDrawSize for the title text, which is redrawn only when this size
			/// changes.
			/// </summary>
			public Vector2 titleMsgDrawSize;

			public Vector2 manualMsgDrawSize;

			/// <summary>
			/// Controls start null; Init looks them up and fills them in right after construction.
			/// </summary>
			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
			{
				isDisp = _isDisp;
				isOperate = _isOperate;
				isPress = _isPress;
				btnCtrl = null;
				msgCtrl = null;
				titleMsgCtrl = null;
				manualMsgCtrl = null;
				msgDrawSize = Vector2.zero;
				titleMsgDrawSize = Vector2.zero;
				manualMsgDrawSize = Vector2.zero;
			}
		}

		/// <summary>
		/// Messages sit at a Z 0.02 lower than buttons, so the text and button layers never share a
		/// depth.
		/// </summary>
		private const float BTN_POS_Z					= -10.27f;
		private const float MSG_POS_Z					= -10.29f;

		/// <summary>
		/// X ratios are fractions of resolution.x divided by the resolution ratio; with width 1080
		/// and ratio 1, the button center is at x 108 and its width is 540.
		/// </summary>
		private const float BTN_DISP_OFFSET_RATIO_X		= 0.1f;
		private const float BTN_DISP_RATIO_X			= 0.5f;
		private const float BTN_DISP_SIZE_Y				= 64.0f;

		/// <summary>
		/// Reference text height: scale = drawn height / 64, so text is laid out 64 units tall and
		/// then scaled.
		/// </summary>
		private const float MSG_RES_SIZE_Y				= 64.0f;
		/// <summary>
		/// The value text is centered left of middle, the title further left at -0.35 and the
		/// manual text right at +0.35.
		/// </summary>
		private const float MSG_DISP_OFFSET_RATIO_X		= -0.125f;
		private const float MSG_DISP_RATIO_X			= 0.45f;

		private const float TITLE_MSG_DISP_OFFSET_RATIO_X	= -0.35f;
		private const float TITLE_MSG_DISP_RATIO_X			= 0.18f;

		private const float MANUAL_MSG_DISP_OFFSET_RATIO_X	= 0.35f;
		private const float MANUAL_MSG_DISP_RATIO_X			= 0.65f;

		// ボタンＩＤ
		public enum BTN_ID
		{
			/// <summary>
			/// Enum values index btnInfoes_ and all four static build lists, so the order here must
			/// match theirs.
			/// </summary>
			FORM_QUANTITY = 0,	// 数量入力欄
			FORM_PRICE,			// 価格入力欄
			FORM_COMMENT,		// 一言コメント入力欄
			/// <summary>
			/// NUM is the row count and sizes every per-row array; it is not a row itself.
			/// </summary>
			NUM
		};

		// 表示フラグ
		private bool isDisp_;
		// 操作可能フラグ
		private bool isOperate_;
		// 決定状態フラグ
		private bool isConfirm_;
		// 数量入力中フラグ
		private bool isConfirmQuantity_;
		// テキストタグパーサー
		private TextTagParser parser_;

		// ボタン情報
		private BtnInfo[] btnInfoes_;

		// 表示出品個数
		[SerializeField]
		private int quantity_;
		// 表示出品価格
		[SerializeField]
		private int price_;
		// 出品一言
		[SerializeField]
		private string comment_;

		// 出品個数テキスト
		private string msgQuantity_;
		// 出品価格テキスト
		private string msgPrice_;
		// 出品一言テキスト
		private string msgComment_;

		// 入力中のインデックス
		private int inputtingIndex_ = -1;

		// 入力中テキスト
		private string inputtingText_ = string.Empty;

		// 入力中のインデックス
		public int inputtingIndex
		{
			// -1 means no row is being edited; a matching row index makes SetupButtonDisp show
			// inputtingText with a blinking cursor instead of the stored value.
			get { return inputtingIndex_; }
			set { inputtingIndex_ = value; }
		}

		// 入力中テキスト
		public string inputtingText
		{
			get { return inputtingText_; }
			set { inputtingText_ = value; }
		}

		// ボタン情報列
		private static UIWindowButtonBuildInfo[] g_infoList = new UIWindowButtonBuildInfo[(int)BTN_ID.NUM]
		{
			new UIWindowButtonBuildInfo("WinSOPQua", Vector3.zero, Vector2.zero,
										GameConst.CommonTextInputUvs, false, 0, 1, 0, "common/button_01", string.Empty),
			new UIWindowButtonBuildInfo("WinSOPPri", Vector3.zero, Vector2.zero,
										GameConst.CommonTextInputUvs, false, 0, 1, 0, "common/button_01", "WinSOPQua"),
			new UIWindowButtonBuildInfo("WinSOPCom", Vector3.zero, Vector2.zero,
										GameConst.CommonTextInputUvs, false, 0, 1, 0, "common/button_01", "WinSOPQua"),
		};

		// テキスト描画色
		private static Color	g_msgColor = new Color(0, 0, 0, 1);

		// メッセージ情報列
		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[(int)BTN_ID.NUM]
		{
			new UIMessageBuildInfo("MsgSOPQua", Vector3.zero, Vector2.zero, string.Empty),
			new UIMessageBuildInfo("MsgSOPPri", Vector3.zero, Vector2.zero, string.Empty),
			new UIMessageBuildInfo("MsgSOPCom", Vector3.zero, Vector2.zero, string.Empty)
		};

		// タイトルメッセージ情報列
		private static UIMessageBuildInfo[] g_titleMsgInfoList = new UIMessageBuildInfo[(int)BTN_ID.NUM]
		{
			new UIMessageBuildInfo("MsgSOPQuaT", Vector3.zero, Vector2.zero,
								   "MES_Bazaar_OfferProp_Quantity", TextMng.TextSetID.Game),
			new UIMessageBuildInfo("MsgSOPPriT", Vector3.zero, Vector2.zero,
								   "MES_Bazaar_OfferProp_Price", TextMng.TextSetID.Game),
			new UIMessageBuildInfo("MsgSOPComT", Vector3.zero, Vector2.zero,
								   "MES_Bazaar_OfferProp_Comment", TextMng.TextSetID.Game)
		};

		// 説明メッセージ情報列
		private static UIMessageBuildInfo[] g_manualMsgInfoList = new UIMessageBuildInfo[(int)BTN_ID.NUM]
		{
			new UIMessageBuildInfo("MsgSOPQuaM", Vector3.zero, Vector2.zero, string.Empty),
			new UIMessageBuildInfo("MsgSOPPriM", Vector3.zero, Vector2.zero,
								   "MES_Bazaar_OfferProp_Price_Manual", TextMng.TextSetID.Game),
			new UIMessageBuildInfo("MsgSOPComM", Vector3.zero, Vector2.zero, string.Empty)
		};

		//生成
		public static ShopOfferProperty Create()
		{
			//本体作成
			GameObject root = new GameObject("ShopOfferProperty_");
			//失敗したら戻る
			if(root == null){
				return null;
			}
			//スクリプト作成
			ShopOfferProperty prop = root.AddComponent<ShopOfferProperty>();
			//初期化
			if(prop != null){
				// Init must run before use because it registers the controls that every other
				// method looks up.
				prop.Init();
				return prop;
			}else{
				// root is a GameObject, so this resolves to Unity's Object.Destroy, not the static
				// Destroy overload below.
				Destroy(root);
			}
			return null;
		}

		//破棄
		public static void Destroy(ShopOfferProperty offerProp)
		{
			//null なら直に戻る
			if(offerProp == null){
				return;
			}
			// Term runs first so the UIMng entries are removed before the GameObject is destroyed.
			offerProp.Term();
			Destroy(offerProp.gameObject);
		}

		// 手動更新
		public void ManualUpdate()
		{
			// The comment is trimmed before layout, so the row shows the trimmed text.
			LimitCommentLength();
			SetupButtonDisp();
		}

		// UI操作可能設定
		public void SetUIEnable(bool isUIEnable)
		{
			// Only toggles enable on the controls; SetupButtonDisp calls SetEnable(true) on every
			// control, so a disable lasts only until the next ManualUpdate.
			if(btnInfoes_ != null){
				for(int i = 0; i < (int)BTN_ID.NUM; ++i){
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if(btnCtrl != null){
						btnCtrl.SetEnable(isUIEnable);
					}
					UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
					if(msgCtrl != null){
						msgCtrl.SetEnable(isUIEnable);
					}
					UIMessageCtrl titleMsgCtrl = btnInfoes_[i].titleMsgCtrl;
					if(titleMsgCtrl != null){
						titleMsgCtrl.SetEnable(isUIEnable);
					}
					UIMessageCtrl manualMsgCtrl = btnInfoes_[i].manualMsgCtrl;
					if(manualMsgCtrl != null){
						manualMsgCtrl.SetEnable(isUIEnable);
					}
				}
			}
		}

		// 表示設定
		public void SetDisp(bool isDisp)
		{
			// The one-argument form passes false for isImmediately.
			SetDisp(isDisp, false);
		}
		public void SetDisp(bool isDisp, bool isImmediately)
		{
			// Stored for SetupButtonDisp as well; this direct pass ignores isConfirm_, which
			// SetupButtonDisp uses to hide the buttons.
			isDisp_ = isDisp;
			if(btnInfoes_ != null){
				for(int i = 0; i < (int)BTN_ID.NUM; ++i){
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if(btnCtrl != null){
						btnCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
					}
					UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
					if(msgCtrl != null){
						msgCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
					}
					UIMessageCtrl titleMsgCtrl = btnInfoes_[i].titleMsgCtrl;
					if(titleMsgCtrl != null){
						titleMsgCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
					}
					UIMessageCtrl manualMsgCtrl = btnInfoes_[i].manualMsgCtrl;
					if(manualMsgCtrl != null){
						manualMsgCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
					}
				}
			}
		}

		// 全体の操作設定
		public void SetOperate(bool isOperate)
		{
			// Only stored; it takes effect at the next SetupButtonDisp.
			isOperate_ = isOperate;
		}

		// 全体の操作中かチェック
		public bool IsOperating()
		{
			// True as soon as any row's button reports it is operating.
			if(btnInfoes_ != null){
				for(int i = 0; i < (int)BTN_ID.NUM; ++i){
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if(btnCtrl != null && btnCtrl.IsOperating()){
						return true;
					}
				}
			}
			return false;
		}

		public void ResetAllButton()
		{
			if (btnInfoes_ != null)
			{
				for (int i = 0; i < (int)BTN_ID.NUM; ++i)
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if (btnCtrl != null)
					{
						btnCtrl.Reset();
					}
				}
			}
		}

		// ボタン表示設定
		public void SetButtonDisp(BTN_ID id, bool isDisp)
		{
			if(btnInfoes_ != null){
				// id must be 0 to 2; the change shows at the next ManualUpdate.
				btnInfoes_[(int)id].isDisp = isDisp;
			}
		}

		// ボタン個別制御
		public void SetButtonOperate(BTN_ID id, bool isOperate)
		{
			if(btnInfoes_ != null){
				btnInfoes_[(int)id].isOperate = isOperate;
			}
		}

		// ボタン決定チェック
		public bool IsButtonDecide(BTN_ID id)
		{
			if(btnInfoes_ != null){
				UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
				// False when the form is not initialised or the row has no button.
				if(btnCtrl != null && btnCtrl.IsDecide()){
					return true;
				}
			}
			return false;
		}

		// 決定したら true にする
		public void SetConfirm(bool isConfirm)
		{
			// Confirm mode hides and locks all buttons in SetupButtonDisp while the texts stay
			// visible, and quantity and price switch to template text.
			isConfirm_ = isConfirm;
		}
		public bool IsConfirm()
		{
			return isConfirm_;
		}

		// ************ | 取得＆設定 | ************* //

		// 数量入力中設定
		public void SetConfirmQuantity(bool isConfirmQuantity)
		{
			// Hides and locks only the quantity button and formats the quantity with its template.
			isConfirmQuantity_ = isConfirmQuantity;
		}

		public bool IsConfirmQuantity()
		{
			return isConfirmQuantity_;
		}

		/// 出品数量設定
		public void SetQuantity(int quantity)
		{
			quantity_ = quantity;
		}

		/// 出品数量取得
		public int GetQuantity()
		{
			return quantity_;
		}

		/// 価格設定
		public void SetPrice(int price)
		{
			price_ = price;
		}

		/// 価格取得
		public int GetPrice()
		{
			return price_;
		}

		/// 出品コメント設定
		public void SetComment(string comment)
		{
			// Stored as given; it is cut to length at the next ManualUpdate.
			comment_ = comment;
		}

		/// 出品コメント取得
		public string GetComment()
		{
			return comment_;
		}

		// ************ | プライベート | ************* //

		/// コメントの字数制限
		public void LimitCommentLength()
		{
			// Drops one trailing char per pass until solritor.Util.GetStrSjisLength reports 32 or
			// less; if each char measured 2, a 20-char comment (40) would shrink to 16 chars.
			if(!string.IsNullOrEmpty(comment_)){
				int commentLen = comment_.Length;
				while(true){
					int strSjisLen = solritor.Util.GetStrSjisLength(comment_);
					// サーバーの制限数値が32文字以下
					if(strSjisLen <= 32 || commentLen <= 0){
						break;
					}
					commentLen--;
					comment_ = comment_.Substring(0, commentLen);
				}
			}
		}

		/// 初期化
		private void Init()
		{
			// 表示非表示
			isDisp_ = false;
			// 操作フラグ
			isOperate_ = true;
			// 決定状態
			isConfirm_ = false;
			// 数量入力中
			isConfirmQuantity_ = false;

			// 素材個数
			quantity_ = 0;
			// アイテムの単価
			price_ = 0;
			// 出品コメント
			comment_ = null;

			// Null caches differ from the first shown strings, so the first SetupButtonDisp
			// renders every value.
			msgQuantity_ = null;
			msgPrice_ = null;
			msgComment_ = null;

			// ボタンを全部作っておく
			UIMng.GetInstance().AddWindowButtonList(g_infoList);

			// メッセージを作る
			UIMng.GetInstance().AddMessageList(g_msgInfoList);
			UIMng.GetInstance().AddMessageList(g_titleMsgInfoList);
			// Registration must come before the SearchControlByName lookups below.
			UIMng.GetInstance().AddMessageList(g_manualMsgInfoList);

			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			for(int i = 0; i < (int)BTN_ID.NUM; ++i){
				// Rows start shown and operable; the form as a whole starts hidden.
				btnInfoes_[i] = new BtnInfo(true, true, false);

				// 操作ボタン
				btnInfoes_[i].btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance()
					.SearchControlByName(g_infoList[i].name_);

				// ダイナミック描画メッセージ
				btnInfoes_[i].msgCtrl = (UIMessageCtrl)UIMng.GetInstance()
					.SearchControlByName(g_msgInfoList[i].name_);
				// A control that is not found stays null, and SetupButtonDisp then skips the whole
				// row.
				if(btnInfoes_[i].msgCtrl != null){
					btnInfoes_[i].msgCtrl.SetColor(g_msgColor);
					btnInfoes_[i].msgCtrl.SetAlign(Message.AlignH.Left, Message.AlignV.Center);
				}

				// ダイナミック描画メッセージ
				btnInfoes_[i].titleMsgCtrl = (UIMessageCtrl)UIMng.GetInstance()
					.SearchControlByName(g_titleMsgInfoList[i].name_);
				if(btnInfoes_[i].titleMsgCtrl != null){
					btnInfoes_[i].titleMsgCtrl.SetColor(g_msgColor);
					btnInfoes_[i].titleMsgCtrl.SetAlign(Message.AlignH.Left, Message.AlignV.Center);
				}

				// ダイナミック描画メッセージ
				btnInfoes_[i].manualMsgCtrl = (UIMessageCtrl)UIMng.GetInstance()
					.SearchControlByName(g_manualMsgInfoList[i].name_);
				if(btnInfoes_[i].manualMsgCtrl != null){
					btnInfoes_[i].manualMsgCtrl.SetColor(g_msgColor);
					// Manual text is right and top aligned, unlike the left and center aligned
					// value and title texts.
					btnInfoes_[i].manualMsgCtrl.SetAlign(Message.AlignH.Right, Message.AlignV.Top);
				}
			}

			// テキストタグパーサー作成
			CreateTagParser();
		}

		/// 終了処理
		private void Term()
		{
			// テキストタグパーサー破棄
			DestroyTagParser();

			if(btnInfoes_ != null){
				btnInfoes_ = null;
			}

			// メッセージとボタンを破棄する
			UIMng.GetInstance().DeleteMessageList(g_manualMsgInfoList);
			// Deletion runs in the reverse order of Init's registration, with buttons last.
			UIMng.GetInstance().DeleteMessageList(g_titleMsgInfoList);
			UIMng.GetInstance().DeleteMessageList(g_msgInfoList);

			UIMng.GetInstance().DeleteWindowButtonList(g_infoList);
		}

		// ボタン表示設定
		private void SetupButtonDisp()
		{
			if(btnInfoes_ == null){
				return;
			}

			// ボタン表示設定
			for(int i = 0; i < (int)BTN_ID.NUM; ++i){
				UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
				UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
				UIMessageCtrl titleMsgCtrl = btnInfoes_[i].titleMsgCtrl;
				UIMessageCtrl manualMsgCtrl = btnInfoes_[i].manualMsgCtrl;

				// The row is skipped if any of its four controls is missing.
				if(btnCtrl == null || msgCtrl == null || titleMsgCtrl == null || manualMsgCtrl == null){
					continue;
				}

				// 表示フラグと操作フラグを設定
				bool isDisp = isDisp_ && !isConfirm_ && btnInfoes_[i].isDisp;
				bool isOperate = isOperate_ && !isConfirm_ && btnInfoes_[i].isOperate;

				// Quantity entry mode hides and locks only the quantity row's button.
				if((int)BTN_ID.FORM_QUANTITY == i && isConfirmQuantity_){
					isDisp    = false;
					isOperate = false;
				}

				// ボタンの表示設定
				btnCtrl.SetEnable(true);
				btnCtrl.SetDisp(isDisp);
				btnCtrl.SetInput(isOperate);

				// 表示場所を適正位置に調整
				Vector3 dispPos		= GetButtonSuitableDispPos((BTN_ID)i);
				Vector2 dispSize	= GetButtonSuitableDispSize((BTN_ID)i);

				btnCtrl.SetPos(dispPos);
				btnCtrl.SetSize(dispSize);

				// この下表示設定
				bool isDispMsg = (isDisp_ && btnInfoes_[i].isDisp);

				// メッセージの表示場所を適正位置に調整
				Vector3 msgDispPos	= GetMessageSuitableDispPos((BTN_ID)i);
				Vector2 msgDispSize	= GetMessageSuitableDispSize((BTN_ID)i);

				// scale works out to dpiRatio / resolutionRatio and msgResSize.y is always 64;
				// with width 1080, dpi 2 and ratio 1, scale is 2 and msgResSize is (243, 64).
				float scale = msgDispSize.y / MSG_RES_SIZE_Y;
				Vector2 msgResSize = msgDispSize / scale;

				// メッセージの表示設定
				msgCtrl.SetEnable(true);
				msgCtrl.SetDisp(isDispMsg);
				msgCtrl.SetPos(msgDispPos);
				// 文字のリサイズ
				msgCtrl.SetScale(new Vector3(scale, scale, 1.0f));

				// 表示するメッセージの項目を取得
				string dispStr = null;
				// The last string shown on this row, used to skip rendering again when nothing
				// changed.
				string buffStr = null;
				switch((BTN_ID)i){
					case BTN_ID.FORM_QUANTITY:
						// The quantity uses the text template in confirm or quantity entry mode
						// and the bare number otherwise.
						if(isConfirm_ || isConfirmQuantity_){
							TextObj textObj = TextMng.GetTextObj("MES_Shop_Item_Quantity");
							// Slot 0 of the parser gets the number before the template text is
							// parsed.
							parser_.SetPresetText(0, quantity_.ToString());
							dispStr = parser_.ParseText(textObj.GetDispText(0));
						}else{
							dispStr = quantity_.ToString();
						}
						buffStr = msgQuantity_;
						break;
					case BTN_ID.FORM_PRICE:
						if(isConfirm_){
							TextObj textObj = TextMng.GetTextObj("MES_Shop_Item_Price");
							parser_.SetPresetText(0, price_.ToString());
							dispStr = parser_.ParseText(textObj.GetDispText(0));
						}else{
							dispStr = price_.ToString();
						}
						buffStr = msgPrice_;
						break;
					case BTN_ID.FORM_COMMENT:
						// An empty comment in confirm mode shows a fixed text instead of nothing.
						if(isConfirm_ && string.IsNullOrEmpty(comment_)){
							TextObj textObj = TextMng.GetTextObj("MES_Shop_Item_NoOfferComment");
							dispStr = textObj.GetDispText(0);
						}else{
							dispStr = comment_;
						}
						buffStr = msgComment_;
						break;
				}

				if(i == inputtingIndex_){
					// 入力中は点滅カーソル付ける
					bool isCur = (Time.frameCount % 60 < 30);
					dispStr = inputtingText_ + (!isCur ? "<color=Transparency>" : string.Empty) + "_" + (!isCur ? "</color>" : string.Empty);
				}

				// 表示するメッセージの内容か、サイズが変更していたら更新させる
				if(dispStr != buffStr || !msgResSize.Equals(btnInfoes_[i].msgDrawSize)){
					StringBuilder dispBuilder = new StringBuilder();
					solritor.Font msgFont = msgCtrl.GetMessage().GetFont();
					// Null or empty text counts as width 0 and is never shortened.
					float strWidth = (!string.IsNullOrEmpty(dispStr)) ? (msgFont.GetStringDrawLength(dispStr)) : 0;
					float showWidth = msgResSize.x;

					dispBuilder.Length = 0;
					// Text wider than the unscaled box is shortened by GetSizeReducedString to fit
					// showWidth.
					if(strWidth > showWidth){
						dispBuilder.Append(TimelineDataHelper.GetSizeReducedString(dispStr, strWidth, showWidth));
					}else{
						dispBuilder.Append(dispStr);
					}

					msgCtrl.StartMessage(dispBuilder.ToString());
					// The stored size stops the next pass from rendering again at the same size.
					btnInfoes_[i].msgDrawSize = msgResSize;
				}

				// 表示更新
				switch((BTN_ID)i){
					case BTN_ID.FORM_QUANTITY:
						// The cache keeps the unshortened dispStr, so the next pass compares like
						// with like.
						msgQuantity_ = dispStr;
						break;
					case BTN_ID.FORM_PRICE:
						msgPrice_ = dispStr;
						break;
					case BTN_ID.FORM_COMMENT:
						msgComment_ = dispStr;
						break;
				}

				// メッセージの表示場所を適正位置に調整
				msgDispPos  = GetTitleMessageSuitableDispPos((BTN_ID)i);
				msgDispSize = GetTitleMessageSuitableDispSize((BTN_ID)i);

				scale = msgDispSize.y / MSG_RES_SIZE_Y;
				msgResSize = msgDispSize / scale;

				// メッセージの表示設定
				titleMsgCtrl.SetEnable(true);
				titleMsgCtrl.SetDisp(isDispMsg);
				titleMsgCtrl.SetPos(msgDispPos);
				// 文字のリサイズ
				titleMsgCtrl.SetScale(new Vector3(scale, scale, 1.0f));

				// 表示するメッセージの項目を取得
				// 表示するメッセージの内容か、サイズが変更していたら更新させる
				// scaleは確実に同じになるからdrawSizeだけを見る
				if(!msgResSize.Equals(btnInfoes_[i].titleMsgDrawSize)) {
					// Titles are fixed strings from the build list, so only a size change lays
					// them out again.
					dispStr = g_titleMsgInfoList[i].dispString_;
					StringBuilder dispBuilder = new StringBuilder();
					solritor.Font msgFont = titleMsgCtrl.GetMessage().GetFont();
					float strWidth = (!string.IsNullOrEmpty(dispStr)) ? (msgFont.GetStringDrawLength(dispStr)) : 0;
					float showWidth = msgResSize.x;

					dispBuilder.Length = 0;
					if(strWidth > showWidth){
						dispBuilder.Append(TimelineDataHelper.GetSizeReducedString(dispStr, strWidth, showWidth));
					}else{
						dispBuilder.Append(dispStr);
					}

					titleMsgCtrl.StartMessage(dispBuilder.ToString());
					btnInfoes_[i].titleMsgDrawSize = msgResSize;
				}

				// メッセージの表示場所を適正位置に調整
				msgDispPos  = GetManualMessageSuitableDispPos((BTN_ID)i);
				msgDispSize = GetManualMessageSuitableDispSize((BTN_ID)i);

				scale = msgDispSize.y / MSG_RES_SIZE_Y;
				msgResSize = msgDispSize / scale;

				// メッセージの表示設定
				manualMsgCtrl.SetEnable(true);
				manualMsgCtrl.SetDisp(isDispMsg);
				manualMsgCtrl.SetPos(msgDispPos);
				// 文字のリサイズ
				manualMsgCtrl.SetScale(new Vector3(scale, scale, 1.0f));

				// 表示するメッセージの項目を取得
				// 表示するメッセージの内容か、サイズが変更していたら更新させる
				// scaleは確実に同じになるからdrawSizeだけを見る
				if(!msgResSize.Equals(btnInfoes_[i].manualMsgDrawSize)) {
					// Only the price row has manual text; the other rows send an empty string.
					dispStr = g_manualMsgInfoList[i].dispString_;
					StringBuilder dispBuilder = new StringBuilder();
					solritor.Font msgFont = manualMsgCtrl.GetMessage().GetFont();
					float strWidth = (!string.IsNullOrEmpty(dispStr)) ? (msgFont.GetStringDrawLength(dispStr)) : 0;
					float showWidth = msgResSize.x;

					dispBuilder.Length = 0;
					if(strWidth > showWidth){
						dispBuilder.Append(TimelineDataHelper.GetSizeReducedString(dispStr, strWidth, showWidth));
					}else{
						dispBuilder.Append(dispStr);
					}

					manualMsgCtrl.StartMessage(dispBuilder.ToString());
					btnInfoes_[i].manualMsgDrawSize = msgResSize;
				}
			}
		}

		// ボタンの適切な表示位置を求める
		private Vector3 GetButtonSuitableDispPos(BTN_ID id)
		{
			Vector2 navBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 tabSize = HomeTab.GetSuitableDispSize();
			Vector2 bannerSize = ShopBanner.GetSuitableDispSize();
			Vector2 stockSize = ShopStockItem.GetSuitableDispSize();

			Vector3 dispPos;

			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();

			// topY is the top half-height in layout units minus the nav bar, the banner and one
			// stock item; bottomY is the bottom plus the tab and one stock item.
			float topY = resolution.y * 0.5f / resolutionRatio - (navBarSize.y + bannerSize.y) + stockSize.y * -1;
			float bottomY = resolution.y * -0.5f / resolutionRatio + tabSize.y + stockSize.y * 1;

			dispPos.x = resolution.x * BTN_DISP_OFFSET_RATIO_X / resolutionRatio;
			// Each row sits at the center of its third; with topY 500 and bottomY -400, rows land
			// at y 350, 50 and -250.
			dispPos.y = topY + (bottomY - topY) * (0.5f + (int)id) / (float)(int)BTN_ID.NUM;
			dispPos.z = BTN_POS_Z;

			return dispPos;
		}
		private Vector2 GetButtonSuitableDispSize(BTN_ID id)
		{
			Vector2 dispSize;

			Vector2	resolution	= GameConst.GetResolution();
			float	resRatio	= GameConst.GetResolutionRatio();
			float	dpiRatio	= GameConst.GetDpiRatio();

			dispSize.x = resolution.x * BTN_DISP_RATIO_X / resRatio;
			// Height is 64 scaled by dpiRatio / resRatio, the same formula as the message heights.
			dispSize.y = BTN_DISP_SIZE_Y / resRatio * dpiRatio;
			return dispSize;
		}

		private Vector3 GetMessageSuitableDispPos(BTN_ID id)
		{
			// Keeps the row's y and replaces only x and z.
			Vector3 dispPos = GetButtonSuitableDispPos(id);

			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();

			dispPos.x = resolution.x * MSG_DISP_OFFSET_RATIO_X / resolutionRatio;
			dispPos.z = MSG_POS_Z;

			return dispPos;
		}
		private Vector2 GetMessageSuitableDispSize(BTN_ID id)
		{
			Vector2 dispSize;

			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			dispSize.x = resolution.x * MSG_DISP_RATIO_X / resolutionRatio;
			dispSize.y = MSG_RES_SIZE_Y / resolutionRatio * dpiRatio;

			return dispSize;
		}

		private Vector3 GetTitleMessageSuitableDispPos(BTN_ID id)
		{
			Vector3 dispPos = GetButtonSuitableDispPos(id);

			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();

			dispPos.x = resolution.x * TITLE_MSG_DISP_OFFSET_RATIO_X / resolutionRatio;
			dispPos.z = MSG_POS_Z;

			return dispPos;
		}
		private Vector2 GetTitleMessageSuitableDispSize(BTN_ID id)
		{
			Vector2 dispSize;

			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			dispSize.x = resolution.x * TITLE_MSG_DISP_RATIO_X / resolutionRatio;
			dispSize.y = MSG_RES_SIZE_Y / resolutionRatio * dpiRatio;

			return dispSize;
		}

		private Vector3 GetManualMessageSuitableDispPos(BTN_ID id)
		{
			Vector3 dispPos = GetButtonSuitableDispPos(id);
			Vector2 resSize = GetButtonSuitableDispSize(id);

			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();

			dispPos.x = resolution.x * MANUAL_MSG_DISP_OFFSET_RATIO_X / resolutionRatio;
			// Moves the manual text down by half the button height from the row center.
			dispPos.y += resSize.y * - 0.5f;
			dispPos.z = MSG_POS_Z;

			return dispPos;
		}
		private Vector2 GetManualMessageSuitableDispSize(BTN_ID id)
		{
			Vector2 dispSize;

			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			dispSize.x = resolution.x * MANUAL_MSG_DISP_RATIO_X / resolutionRatio;
			dispSize.y = MSG_RES_SIZE_Y / resolutionRatio * dpiRatio;

			return dispSize;
		}

		// テキストタグパーサーを作成する
		private void CreateTagParser()
		{
			// テキストタグパーサー作成
			parser_ = new TextTagParser();
			// Asserts the parser exists, since SetupButtonDisp uses parser_ without a null check.
			solritor.Debug.Assert(parser_ != null);
		}

		// テキストタグパーサーを破棄する
		private void DestroyTagParser()
		{
			if(parser_ != null){
				// PreDestroy runs before the reference is dropped, and the null check makes a
				// second call harmless.
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
