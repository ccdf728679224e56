/*
 * Builds and drives four job-choice rows, each made of a select button, a text label and a radio
 * button, laid out as a vertical list in the lower part of the screen. The constructor registers
 * the three build-info lists with UIMng and pairs the controls it finds by name into one BtnInfo
 * per row. Update must then be called each frame: it reapplies visibility, input, position, size
 * and press appearance to every row from the overall flags and each row's own flags. Callers
 * change rows only through the flag setters, and those changes appear on the next Update.
 * PreDestroy unregisters the lists, after which every public method does nothing.
 */
using UnityEngine;
using solritor;

namespace Pelrania {
	//**************************************************************
	//
	// アバター情報の職業の部品
	//
	//**************************************************************
	public class AvatarProfileJob : AvatarEditPartsBase
	{
		//==========================================================================
		//
		// 内部列挙
		//
		//==========================================================================
		public enum BTN_ID
		{
			JOB_00 = 0,     // 戦士ボタン
			JOB_01,         // 魔法使いボタン
			JOB_02,         // 僧侶ボタン
			JOB_03,	        // 盗賊ボタン

			/// <summary>
			/// NUM sizes btnInfoes_ and bounds every loop, and the three static build-info arrays
			/// are indexed by these same values, so a new job needs an entry in each array at the
			/// same position.
			/// </summary>
			NUM,
			
			/// <summary>
			/// TOP and BTM share values with JOB_00 and JOB_03, so they add no slot, and NUM stays
			/// 4.
			/// </summary>
			TOP = JOB_00,	// 先頭インデックス
			BTM = JOB_03,	// 末尾インデックス
		}

		//==========================================================================
		//
		// 内部定数・構造体
		//
		//==========================================================================
		// 表示座標・スケール
		private const float BTN_POS_Z = -16.02f;
		private const float MSG_POS_Z = -16.04f;
		private const float RBTN_POS_Z = -16.02f;
		private const float BTN_DISP_OFFSET_RATIO_X = 0.05f;
		private const float BTN_DISP_RATIO_X = 0.75f;		// 横幅 (1.0 white windows) の割合
		private const float BTN_DISP_SIZE_Y = 64.0f;			// リソースの高さ
		/// <summary>
		/// Divisor for the label scale: a button drawn 64 units tall gives scale 1, and one 48
		/// units tall gives 0.75.
		/// </summary>
		private const float MSG_RES_SIZE_Y = 64.0f;			// メッセージリソースの高さ
		/// <summary>
		/// Multiplied by the radio button's width and added to the select button's left edge in
		/// GetRadioButtonSuitableDispPos, so -1.0 puts the radio centre one radio width left of
		/// that edge.
		/// </summary>
		private const float RBTN_DISP_MARGIN_RATIO_X = -1.0f;	// 右側に表示するラジオボタンの左端からの位置 (ボタン幅に対する割合)
		/// <summary>
		/// Divided by GetResolutionRatio and multiplied by GetDpiRatio, so ratio 1 and dpi ratio 1
		/// give 32 units.
		/// </summary>
		private const float RBTN_DISP_SIZE_X = 32.0f;			// リソースの幅 (ハードウェアピクセル)
		private const float RBTN_DISP_SIZE_Y = 32.0f;			// リソースの高さ (ハードウェアピクセル)
		// ボタン情報
		private struct BtnInfo {
			public bool isDisp;			// 表示フラグ
			public bool isOperate;		// 操作フラグ
			/// <summary>
			/// ORed with UIMng focus in SetupButtonDisp; when set, the row shows its on frame and
			/// the highlighted label colour even without focus.
			/// </summary>
			public bool isPress;		// 押下強制フラグ
			public UIWindowButtonCtrl btnCtrl;		// ボタン制御クラス
			public UIMessageCtrl msgCtrl;			// メッセージ制御クラス
			public UIWindowButtonCtrl rbtnCtrl;		// ラジオボタン制御クラス

			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
			{
				isDisp = _isDisp;
				isOperate = _isOperate;
				isPress = _isPress;
				btnCtrl = null;
				msgCtrl = null;
				rbtnCtrl = null;
			}
		}
		/// <summary>
		/// One entry per BTN_ID, null after PreDestroy, and every public method checks it for null
		/// first.
		/// </summary>
		private BtnInfo[] btnInfoes_;				// ボタン情報

		//==========================================================================
		//
		// メソッド
		//
		//==========================================================================
		//------------------------------
		// コンストラクタ
		//------------------------------
		public AvatarProfileJob()
		{
			// 初期化
			Init();
		}

		//------------------------------
		// 定数定義
		//------------------------------
		// 画面表示コントロール
		private static UIWindowButtonBuildInfo[] g_infoList = new UIWindowButtonBuildInfo[]
		{
			new UIWindowButtonBuildInfo(
				"BtnJ00",
				Vector3.zero,
				Vector2.zero,
				GameConst.CommonSelectButtonUvs,
				true,   //isButton,
				0,      //animNoOn,
				1,      //animNoOff,
				0,      //animNoDis,
				"common/button_01",
                string.Empty
			),
			new UIWindowButtonBuildInfo(
				"BtnJ01",
				Vector3.zero,
				Vector2.zero,
				GameConst.CommonSelectButtonUvs,
				true,   //isButton,
				0,      //animNoOn,
				1,      //animNoOff,
				0,      //animNoDis,
                "common/button_01",//atlasName,
                "BtnJ00"
			),
			new UIWindowButtonBuildInfo(
				"BtnJ02",
				Vector3.zero,
				Vector2.zero,
                GameConst.CommonSelectButtonUvs,
				true,   //isButton,
				0,      //animNoOn,
				1,      //animNoOff,
				0,      //animNoDis,
                "common/button_01",//atlasName,
                "BtnJ00"
			),
			new UIWindowButtonBuildInfo(
				"BtnJ03",
				Vector3.zero,
				Vector2.zero,
                GameConst.CommonSelectButtonUvs,
				true,   //isButton,
				0,      //animNoOn,
				1,      //animNoOff,
				0,      //animNoDis,
				"common/button_01",
                "BtnJ00"
			),
		};
		/// <summary>
		/// Index-aligned with g_infoList and g_rbtnInfoList; Init pairs element i of all three
		/// arrays into btnInfoes_[i] by looking up each control's name.
		/// </summary>
		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
		{
			new UIMessageBuildInfo(
				"MsgJ00",
				Vector3.zero,
				Vector2.zero,
				"MES_Job_Warrior",
				TextMng.TextSetID.Game
			),
			new UIMessageBuildInfo(
				"MsgJ01",
				Vector3.zero,
				Vector2.zero,
				"MES_Job_Mage",
				TextMng.TextSetID.Game
			),
			new UIMessageBuildInfo(
				"MsgJ02",
				Vector3.zero,
				Vector2.zero,
				"MES_Job_Priest",
				TextMng.TextSetID.Game
			),
			new UIMessageBuildInfo(
				"MsgJ03",
				Vector3.zero,
				Vector2.zero,
				"MES_Job_Thief",
				TextMng.TextSetID.Game
			),
		};
		/// <summary>
		/// Radio entries are built with isButton false, but SetupButtonDisp swaps their animation
		/// numbers by the same press rule as the select buttons.
		/// </summary>
		private static UIWindowButtonBuildInfo[] g_rbtnInfoList = new UIWindowButtonBuildInfo[]
		{
			new UIWindowButtonBuildInfo(
				"BtnJR00",
				Vector3.zero,
				Vector2.zero,
                GameConst.CommonRadioButtonUvs,
				false,  //isButton,
				0,      //animNoOn,
				1,      //animNoOff,
				0,      //animNoDis,
				"common/button_01",
                string.Empty
			),
			new UIWindowButtonBuildInfo(
				"BtnJR01",
				Vector3.zero,
				Vector2.zero,
                GameConst.CommonRadioButtonUvs,
				false,  //isButton,
				0,      //animNoOn,
				1,      //animNoOff,
				0,      //animNoDis,
                "common/button_01",//atlasName,
                "BtnJR00"
			),
			new UIWindowButtonBuildInfo(
				"BtnJR02",
				Vector3.zero,
				Vector2.zero,
                GameConst.CommonRadioButtonUvs,
				false,  //isButton,
				0,      //animNoOn,
				1,      //animNoOff,
				0,      //animNoDis,
                "common/button_01",//atlasName,
                "BtnJR00"
			),
			new UIWindowButtonBuildInfo(
				"BtnJR03",
				Vector3.zero,
				Vector2.zero,
                GameConst.CommonRadioButtonUvs,
				false,  //isButton,
				0,      //animNoOn,
				1,      //animNoOff,
				0,      //animNoDis,
                "common/button_01",//atlasName,
                "BtnJR00"
			),
		};
		
		//------------------------------
		// 内部メソッド：終了化
		//------------------------------
		public void PreDestroy()
		{
			// Releases the rows and unregisters the lists from UIMng; a second call only repeats
			// the unregistration.
			Term();
		}

		//------------------------------
		// 内部メソッド：更新
		//------------------------------
		public void Update()
		{
			// ボタン関連の更新
			SetupButtonDisp();
		}
		//------------------------------
		// 内部メソッド：UI操作状態設定
		//------------------------------
		public void SetUIEnable(bool isUIEnable)
		{
			// Applies straight to the controls, but the next Update calls SetEnable(true) on every
			// row whose three controls exist, so a false value lasts only until then.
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
					// ラジオボタン
					UIWindowButtonCtrl rbtnCtrl = btnInfoes_[index].rbtnCtrl;
					if(rbtnCtrl != null)
					{
						rbtnCtrl.SetEnable(isUIEnable);
					}
				}
			}
		}
		//------------------------------
		// 内部メソッド：表示設定
		//------------------------------
		public override void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}
		/// <summary>
		/// Stores the overall flag and applies it at once, ANDed with each row's own isDisp;
		/// isImmediately is passed through unchanged to all three controls.
		/// </summary>
		public override void SetDisp(bool isDisp, bool isImmediately)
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
					// ラジオボタン
					UIWindowButtonCtrl rbtnCtrl = btnInfoes_[index].rbtnCtrl;
					if(rbtnCtrl != null)
					{
						rbtnCtrl.SetDisp(isDisp_ && btnInfoes_[index].isDisp, isImmediately);
					}
				}
			}
		}
		//------------------------------
		// 内部メソッド：押下中確認
		//------------------------------
		public bool IsOperating()
		{
			// Labels are skipped; returns true at the first select or radio button reporting
			// IsOperating, and false when none do or the rows are released.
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
					// ラジオボタン
					UIWindowButtonCtrl rbtnCtrl = btnInfoes_[index].rbtnCtrl;
					if(rbtnCtrl != null)
					{
						if(rbtnCtrl.IsOperating())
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
			// Labels hold no press state, so only the two buttons of each row are reset.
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
					// ラジオボタン
					UIWindowButtonCtrl rbtnCtrl = btnInfoes_[index].rbtnCtrl;
					if(rbtnCtrl != null)
					{
						rbtnCtrl.Reset();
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
				// Only records the flag, which takes effect on the next Update; id must be JOB_00
				// to JOB_03, since NUM lies past the array.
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
		// 内部メソッド：ボタン押下
		//------------------------------
		public void SetButtonPress(BTN_ID id, bool isPress)
		{
			if(btnInfoes_ != null)
			{
				btnInfoes_[(int)id].isPress = isPress;
			}
		}
		//------------------------------
		// 内部メソッド：ボタン決定確認
		//------------------------------
		public bool IsButtonDecide(BTN_ID id)
		{
			// The select button is checked first, then the radio button, so a decide on either
			// counts for the row.
			if(btnInfoes_ != null)
			{
				{
					UIWindowButtonCtrl btn = btnInfoes_[(int)id].btnCtrl;
					if(btn != null)
					{
						if(btn.IsDecide())
						{
							return true;
						}
					}
				}
				{
					UIWindowButtonCtrl rbtn = btnInfoes_[(int)id].rbtnCtrl;
					if(rbtn != null)
					{
						if(rbtn.IsDecide())
						{
							return true;
						}
					}
				}
			}
			return false;
		}
		
		//------------------------------
		// 内部メソッド：初期化
		//------------------------------
		private void Init()
		{
			// 表示フラグ
			isDisp_ = false;
			// isDisp_ starts false, so nothing shows until SetDisp(true); isOperate_ starts true,
			// so input follows only each row's own flags.
			isOperate_ = true;
			
			// ボタンリスト
			UIMng.GetInstance().AddWindowButtonList(g_infoList);
			// メッセージリスト
			UIMng.GetInstance().AddMessageList(g_msgInfoList);
			// ラジオボタンリスト
			UIMng.GetInstance().AddWindowButtonList(g_rbtnInfoList);
			
			// ボタン
			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			// Runs after the three lists are registered, since SearchControlByName finds controls
			// by name in UIMng; a name that is not found leaves that field null, and
			// SetupButtonDisp then skips the whole row.
			for(int i=0; i<(int)BTN_ID.NUM; i++)
			{
				// Every row starts shown, operable and not forced pressed.
				btnInfoes_[i] = new BtnInfo(true, true, false);
				// ボタン
				UIWindowButtonCtrl btnCtrl = UIMng.GetInstance().SearchControlByName(g_infoList[i].name_) as UIWindowButtonCtrl;
				if(btnCtrl != null)
				{
					btnInfoes_[i].btnCtrl = btnCtrl;
				}
				// メッセージ
				UIMessageCtrl msgCtrl = UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_) as UIMessageCtrl;
				if(msgCtrl != null)
				{
					btnInfoes_[i].msgCtrl = msgCtrl;
				}
				// ラジオボタン
				UIWindowButtonCtrl rbtnCtrl = UIMng.GetInstance().SearchControlByName(g_rbtnInfoList[i].name_) as UIWindowButtonCtrl;
				if(rbtnCtrl != null)
				{
					btnInfoes_[i].rbtnCtrl = rbtnCtrl;
				}
			}
		}
		//------------------------------
		// 内部メソッド：定義の解放
		//------------------------------
		private void Term()
		{
			// ボタン
			if(btnInfoes_ != null)
			{
				// Dropping the array first turns every public method into a no-op; the lists are
				// then removed in the reverse of the order Init added them.
				btnInfoes_ = null;
			}

			// ラジオボタンリスト
			UIMng.GetInstance().DeleteWindowButtonList(g_rbtnInfoList);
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
			// Called every frame from Update, so flag changes and resolution changes are applied
			// on the next frame.
			if(btnInfoes_ == null) { return; }
			
			for(int index=0; index<(int)BTN_ID.NUM; index++)
			{
				// ボタン
				UIWindowButtonCtrl btnCtrl = btnInfoes_[index].btnCtrl;
				UIMessageCtrl msgCtrl = btnInfoes_[index].msgCtrl;
				UIWindowButtonCtrl rbtnCtrl = btnInfoes_[index].rbtnCtrl;
				// A row is laid out only when all three of its controls were found; otherwise it
				// keeps whatever state it had.
				if(btnCtrl != null && msgCtrl != null && rbtnCtrl != null)
				{
					// 表示フラグ
					bool flagDisp = isDisp_ && btnInfoes_[index].isDisp;
					// 操作フラグ
					bool flagOperate = isOperate_ && btnInfoes_[index].isOperate;
					// 押下フラグ
					bool flagPress = UIMng.GetInstance().GetFocusControl() == btnCtrl || btnInfoes_[(int)index].isPress;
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
					// Pressed means UIMng focus is on this select button or isPress is set. When
					// true, the off and disabled animations both use animNoOn_ (0), otherwise
					// animNoOff_ (1), so a focused or forced row shows its on frame while idle or
					// disabled.
					btnCtrl.SetOffAnimNo(flagPress ? g_infoList[index].animNoOn_ : g_infoList[index].animNoOff_);
					btnCtrl.SetDisableAnimNo(flagPress ? g_infoList[index].animNoOn_ : g_infoList[index].animNoOff_);
					// 未決定
					if(btnCtrl.IsDecide())
					{
						// A decide is cleared on the next Update so the button can be pressed
						// again, so IsButtonDecide sees it only if it is called before that
						// Update.
						btnCtrl.Reset();
					}
					//---------------------
					// メッセージ
					//---------------------
					float ratio = size.y / MSG_RES_SIZE_Y;
					msgCtrl.SetEnable(true);
					msgCtrl.SetDisp(flagDisp);
					// The label is centred on the button but drawn at MSG_POS_Z instead of the
					// button's BTN_POS_Z.
					msgCtrl.SetPos(new Vector3(pos.x, pos.y, MSG_POS_Z));
					msgCtrl.SetScale(new Vector3(ratio, ratio, 1.0f));
					msgCtrl.SetColor(flagPress ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);
					//---------------------
					// ラジオボタン
					//---------------------
					rbtnCtrl.SetEnable(true);
					rbtnCtrl.SetDisp(flagDisp);
					rbtnCtrl.SetInput(flagOperate);
					// 表示位置
					rbtnCtrl.SetPos(GetRadioButtonSuitableDispPos((BTN_ID)index));
					rbtnCtrl.SetSize(GetRadioButtonSuitableDispSize((BTN_ID)index));
					rbtnCtrl.SetOffAnimNo(flagPress ? g_rbtnInfoList[index].animNoOn_ : g_rbtnInfoList[index].animNoOff_);
					rbtnCtrl.SetDisableAnimNo(flagPress ? g_rbtnInfoList[index].animNoOn_ : g_rbtnInfoList[index].animNoOff_);
					// 未決定
					if(rbtnCtrl.IsDecide())
					{
						rbtnCtrl.Reset();
					}
				}
			}
		}
		//------------------------------
		// 内部メソッド：ボタン表示位置取得
		//------------------------------
		private Vector3 GetButtonSuitableDispPos(BTN_ID id)
		{
			Vector3 dispPos;
			// WindowVarticalのタイトルバーの下から、下画面中心の間を均等分割する
			Vector2 resolution = GameConst.GetResolution();
			float ratio = GameConst.GetResolutionRatio();
			float top = 0.0f;
			float btm = resolution.y * -0.5f / ratio;
			// With a width of 1080 and ratio 1, the rows are shifted 54 units right of centre.
			dispPos.x = resolution.x * BTN_DISP_OFFSET_RATIO_X / ratio;
			// Rows are spread evenly from y 0 down to half the screen height. With a height of
			// 1920 and ratio 1, btm is -960 and the divisor NUM+1 is 5, so JOB_00 to JOB_03 sit at
			// -192, -384, -576 and -768, and no row lands on the bottom boundary.
			dispPos.y = top + (btm - top) * (1 + (int)id) / (int)(BTN_ID.NUM + 1);
			dispPos.z = BTN_POS_Z;
			return dispPos;
		}
		//------------------------------
		// 内部メソッド：ボタン表示サイズ取得
		//------------------------------
		private Vector2 GetButtonSuitableDispSize(BTN_ID id)
		{
			Vector2 dispSize;
			Vector2 resolution = GameConst.GetResolution();
			float ratio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			// Width is 75% of the screen, so 1080 gives 810 at ratio 1; only the height is scaled
			// by the dpi ratio.
			dispSize.x = resolution.x * BTN_DISP_RATIO_X / ratio;
			dispSize.y = BTN_DISP_SIZE_Y / ratio * dpiRatio;
			return dispSize;
		}
		//------------------------------
		// 内部メソッド：ラジオボタン表示位置取得
		//------------------------------
		private Vector3 GetRadioButtonSuitableDispPos(BTN_ID id)
		{
			Vector3 dispPos = Vector3.zero;
			// ボタン情報
			Vector3 idPos = GetButtonSuitableDispPos(id);
			Vector2 idSiz = GetButtonSuitableDispSize(id);
			// ラジオボタン情報
			Vector2 rSiz = GetRadioButtonSuitableDispSize(id);
			// With width 1080, ratio 1 and dpi ratio 1: 54 + 810 × -0.5 + 32 × -1.0 = -383.
			dispPos.x = idPos.x + idSiz.x * -0.5f + rSiz.x * RBTN_DISP_MARGIN_RATIO_X;
			dispPos.y = idPos.y;
			dispPos.z = BTN_POS_Z;
			return dispPos;
		}
		//------------------------------
		// 内部メソッド：ラジオボタン表示サイズ取得
		//------------------------------
		private Vector2 GetRadioButtonSuitableDispSize(BTN_ID id)
		{
			Vector2 dispSize;
			float ratio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			// Every id gets the same size; with ratio 1 and dpi ratio 1 this is 32 by 32.
			dispSize.x = RBTN_DISP_SIZE_X / ratio * dpiRatio;
			dispSize.y = RBTN_DISP_SIZE_Y / ratio * dpiRatio;
			return dispSize;
		}
	}
}
