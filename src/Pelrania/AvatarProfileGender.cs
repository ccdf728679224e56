/*
 * Builds and lays out a two-option gender selector for the avatar profile screen, each option
 * being a select button, a text label and a radio button. The constructor registers the three
 * build-info tables with UIMng and looks each control up by name into btnInfoes_, and Term
 * unregisters them in reverse order. Each Update recomputes every control's visibility, input,
 * position, size and highlight from the screen resolution and per-option flags, then clears any
 * decided state. Callers read a choice through IsButtonDecide before that Update and steer each
 * option with SetButtonDisp, SetButtonOperate and SetButtonPress.
 */
using UnityEngine;

namespace Pelrania
{
	//========================================================================
	// アバタープロフィール画面で使われる「性別ボタン」クラス
	//========================================================================
	public class AvatarProfileGender : AvatarEditPartsBase
	{
		//------------------------------------------------------------------------
		//	定義
		//------------------------------------------------------------------------
		public enum BTN_ID
		{
			/// <summary>
			/// Index into btnInfoes_ and all three build tables; TOP and BTM bound the loops, so an
			/// added option needs NUM, BTM and every table extended together.
			/// </summary>
			GENDER_00 = 0,
			GENDER_01,

			NUM,

			TOP = GENDER_00,
			BTM = GENDER_01,
		};
		/// <summary>
		/// Per-option state: isDisp and isOperate are ANDed with the widget-wide flags, isPress
		/// forces the focused look, and the three controls are filled by name lookup in Init.
		/// </summary>
		struct BtnInfo
		{
			public bool isDisp;
			public bool isOperate;
			public bool isPress;
			public UIWindowButtonCtrl	btnCtrl;
			public UIMessageCtrl		msgCtrl;
			public UIWindowButtonCtrl	rbtnCtrl;
			/// <summary>
			/// Controls start null and stay null when the lookup finds nothing.
			/// </summary>
			public BtnInfo( bool _isDisp, bool _isOperate, bool _isPress )
			{
				isDisp = _isDisp;
				isOperate = _isOperate;
				isPress = _isPress;
				btnCtrl = null;
				msgCtrl = null;
				rbtnCtrl = null;
			}
		};


		//------------------------------------------------------------------------
		//	定数
		//------------------------------------------------------------------------
		const float BTN_POS_Z				= -16.02f;	// ボタン表示３次元Ｚ位置
		const float MSG_POS_Z				= -16.04f;	// メッセージ表示３次元Ｚ位置
		const float RBTN_POS_Z				= -16.02f;	// ラジオボタン表示３次元Ｚ位置
		const float BTN_DISP_RATIO_X		= 0.2f;		// ボタン表示サイズＸ比率（画面幅比率）
		const float BTN_DISP_SIZE_Y			= 64f;		// ボタン表示サイズＹ（エミュレーション解像度ピクセル数）

		/// <summary>
		/// Label scale is the displayed button height divided by this, so a button drawn 64 units
		/// tall shows its label at scale 1.
		/// </summary>
		const float MSG_RES_SIZE_Y			= 64f;		// メッセージ表示サイズＹ（素材の解像度ピクセル数）

		/// <summary>
		/// With -1.0 the radio button's centre lies one full radio-button width left of the select
		/// button's left edge; see GetRadioButtonSuitableDispPos.
		/// </summary>
		const float RBTN_DISP_MARGIN_RATIO_X = -1.0f;	// ラジオボタン表示サイズＸマージン比率（ボタンサイズＸ比率）
		const float RBTN_DISP_SIZE_X		= 32f;		// ラジオボタン表示サイズＸ（エミュレーション解像度ピクセル数）
		const float RBTN_DISP_SIZE_Y		= 32f;		// ラジオボタン表示サイズＹ（エミュレーション解像度ピクセル数）


		//------------------------------------------------------------------------
		//	メソッド
		//------------------------------------------------------------------------
		//========================================================================
		// コンストラクタ
		//========================================================================
		public AvatarProfileGender()
		{
			// Construction registers the controls with UIMng at once, so each instance must be
			// paired with PreDestroy.
			Init();
		}


		//========================================================================
		// 初期化と終了
		//========================================================================
		public void PreDestroy()
		{
			// The only public release path; it unregisters the tables from UIMng.
			Term();
		}


		//========================================================================
		// 更新
		//========================================================================
		public void Update()
		{
			// Update only lays out and refreshes the controls; it reads no input itself.
			SetupButtonDisp();
		}


		//========================================================================
		// セット/ゲット
		//========================================================================
		//------------------------------------------------------------------------
		// UI 有効／無効
		//------------------------------------------------------------------------
		public void SetUIEnable( bool isUIEnable )
		{

			// This only toggles the controls now. The next Update calls SetEnable(true) on every
			// option whose three controls were found, so a disable lasts only until then.
			if( btnInfoes_ != null )
			{
				for( int i = 0; i < (int)( BTN_ID.NUM ); ++i )
				{
					UIWindowButtonCtrl btn = btnInfoes_[ i ].btnCtrl as UIWindowButtonCtrl;
					if( btn != null )
					{
						btn.SetEnable( isUIEnable );
					}
					UIMessageCtrl msg = btnInfoes_[ i ].msgCtrl as UIMessageCtrl;
					if( msg != null )
					{
						msg.SetEnable( isUIEnable );
					}
					UIWindowButtonCtrl rbtn = btnInfoes_[ i ].rbtnCtrl as UIWindowButtonCtrl;
					if( rbtn != null )
					{
						rbtn.SetEnable( isUIEnable );
					}
				}
			}
		}


		//------------------------------------------------------------------------
		// 表示セット
		//------------------------------------------------------------------------
		public override void SetDisp( bool isDisp )
		{
			SetDisp( isDisp, false );
		}
		public override void SetDisp( bool isDisp, bool isImmediately )
		{
			// isDisp_ is stored for SetupButtonDisp and also pushed now, with isImmediately
			// forwarded to each control.
			isDisp_ = isDisp;

			if( btnInfoes_ != null )
			{
				for( int i = 0; i < (int)( BTN_ID.NUM ); ++i )
				{
					UIWindowButtonCtrl btn = btnInfoes_[ i ].btnCtrl;
					if( btn != null )
					{
						// A control is shown only when both the whole widget and its own option
						// are shown.
						btn.SetDisp( isDisp_ && btnInfoes_[ i ].isDisp, isImmediately );
					}
					UIMessageCtrl msg = btnInfoes_[ i ].msgCtrl;
					if( msg != null )
					{
						msg.SetDisp( isDisp_ && btnInfoes_[ i ].isDisp, isImmediately );
					}
					UIWindowButtonCtrl rbtn = btnInfoes_[ i ].rbtnCtrl as UIWindowButtonCtrl;
					if( rbtn != null )
					{
						rbtn.SetDisp( isDisp_ && btnInfoes_[ i ].isDisp, isImmediately );
					}
				}
			}
		}


		//------------------------------------------------------------------------
		// ボタン操作中か調べる
		//------------------------------------------------------------------------
		public bool IsOperating()
		{
			// これらのボタンは操作中とみなす
			if( btnInfoes_ != null )
			{
				// Labels are not checked; only the select and radio buttons can report operating.
				for( int i = 0; i < (int)( BTN_ID.NUM ); ++i )
				{
					UIWindowButtonCtrl btn = btnInfoes_[ i ].btnCtrl as UIWindowButtonCtrl;
					if( btn != null )
					{
						if( btn.IsOperating() == true )
						{
							return true;
						}
					}
					UIWindowButtonCtrl rbtn = btnInfoes_[ i ].rbtnCtrl as UIWindowButtonCtrl;
					if( rbtn != null )
					{
						if( rbtn.IsOperating() == true )
						{
							return true;
						}
					}
				}
			}
			return false;
		}


		//------------------------------------------------------------------------
		// ボタンを[押下されていない]状態にする
		//------------------------------------------------------------------------
		public void ResetAllButton()
		{
			if( btnInfoes_ != null )
			{
				for( int i = 0; i < (int)( BTN_ID.NUM ); ++i )
				{
					UIWindowButtonCtrl btn = btnInfoes_[ i ].btnCtrl as UIWindowButtonCtrl;
					if( btn != null )
					{
						btn.Reset();
					}
					UIWindowButtonCtrl rbtn = btnInfoes_[ i ].rbtnCtrl as UIWindowButtonCtrl;
					if( rbtn != null )
					{
						rbtn.Reset();
					}
				}
			}
		}


		//------------------------------------------------------------------------
		// ボタン表示を設定する
		//------------------------------------------------------------------------
		public void SetButtonDisp( BTN_ID id, bool isDisp )
		{
			if( btnInfoes_ != null )
			{
				// These setters only store flags that take effect on the next Update. The id must
				// be GENDER_00 or GENDER_01, since it indexes the two-element array directly.
				btnInfoes_[ (int)( id ) ].isDisp = isDisp;
			}
		}


		//------------------------------------------------------------------------
		// ボタン操作を設定する
		//------------------------------------------------------------------------
		public void SetButtonOperate( BTN_ID id, bool isOperate )
		{
			if( btnInfoes_ != null )
			{
				btnInfoes_[ (int)( id ) ].isOperate = isOperate;
			}
		}


		//------------------------------------------------------------------------
		// ボタン押下を設定する
		//------------------------------------------------------------------------
		public void SetButtonPress( BTN_ID id, bool isPress )
		{
			if( btnInfoes_ != null )
			{
				// isPress forces the focused animation and label colour even when UIMng's focus is
				// on another control.
				btnInfoes_[ (int)( id ) ].isPress = isPress;
			}
		}


		//------------------------------------------------------------------------
		// ボタンが決定されたかチェック
		//------------------------------------------------------------------------
		public bool IsButtonDecide( BTN_ID id )
		{
			// A decision on either the select button or the radio button counts. Call this before
			// Update, because SetupButtonDisp resets decided buttons.
			if( btnInfoes_ != null )
			{
				UIWindowButtonCtrl btn = btnInfoes_[ (int)( id ) ].btnCtrl as UIWindowButtonCtrl;
				if( btn != null )
				{
					if( btn.IsDecide() == true )
					{
						return true;
					}
				}
				UIWindowButtonCtrl rbtn = btnInfoes_[ (int)( id ) ].rbtnCtrl as UIWindowButtonCtrl;
				if( rbtn != null )
				{
					if( rbtn.IsDecide() == true )
					{
						return true;
					}
				}
			}
			return false;
		}


		//========================================================================
		// 内部メソッド
		//========================================================================
		//------------------------------------------------------------------------
		// 初期化
		//------------------------------------------------------------------------
		//----- 制御情報 -----
		private void Init()
		{
			// 初期状態はウィンドウ非表示、ボタン押下されていない
			isDisp_ = false;
			// Display starts off while operation starts on; both are ANDed with the per-option
			// flags.
			isOperate_ = true;

			// UIMng 性別ボタン要素を登録
			UIMng.GetInstance().AddWindowButtonList( g_infoList );
			UIMng.GetInstance().AddMessageList( g_msgInfoList );
			UIMng.GetInstance().AddWindowButtonList( g_rbtnInfoList );

			// ボタン群作成
			btnInfoes_ = new BtnInfo[ (int)( BTN_ID.NUM ) ];
			for( int i = (int)( BTN_ID.TOP ); i <= (int)( BTN_ID.BTM ); ++i )
			{
				btnInfoes_[ i ] = new BtnInfo( true, true, false );
				// A missing name gives null and leaves the field null; the cast throws if the name
				// belongs to a control of another type.
				UIWindowButtonCtrl btn = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName( g_infoList[ i ].name_ );
				if( btn != null )
				{
					btnInfoes_[ i ].btnCtrl = btn;
				}
				UIMessageCtrl msg = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( g_msgInfoList[ i ].name_ );
				if( msg != null )
				{
					btnInfoes_[ i ].msgCtrl = msg;
				}
				UIWindowButtonCtrl rbtn = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName( g_rbtnInfoList[ i ].name_ );
				if( rbtn != null )
				{
					btnInfoes_[ i ].rbtnCtrl = rbtn;
				}
			}
		}


		//------------------------------------------------------------------------
		// 終了処理
		//------------------------------------------------------------------------
		private void Term()
		{
			// ボタン群の解放
			if( btnInfoes_ != null ) btnInfoes_ = null;

			// UIMng 性別ボタン要素を解放
			UIMng.GetInstance().DeleteWindowButtonList( g_rbtnInfoList );
			UIMng.GetInstance().DeleteMessageList( g_msgInfoList );
			UIMng.GetInstance().DeleteWindowButtonList( g_infoList );
		}


		//------------------------------------------------------------------------
		// 性別ボタン表示を設定する
		//------------------------------------------------------------------------
		private void SetupButtonDisp()
		{
			// Nothing to lay out after Term.
			if( btnInfoes_ == null ) return;

			for( int i = (int)( BTN_ID.TOP ); i <= (int)( BTN_ID.BTM ); ++i )
			{
				UIWindowButtonCtrl btn = btnInfoes_[ i ].btnCtrl as UIWindowButtonCtrl;
				UIMessageCtrl msg = btnInfoes_[ i ].msgCtrl as UIMessageCtrl;
				UIWindowButtonCtrl rbtn = btnInfoes_[ i ].rbtnCtrl as UIWindowButtonCtrl;
				// An option is laid out only when all three of its controls exist; otherwise it is
				// left as it was.
				if( btn != null && msg != null && rbtn != null )
				{
					bool isSeqDisp = isDisp_ && btnInfoes_[ i ].isDisp;
					bool isSeqOperate = isOperate_ && btnInfoes_[ i ].isOperate;
					// Focus comes from UIMng focus on this option's select button or from isPress;
					// focus on the radio button alone does not count.
					bool isFocus = ( UIMng.GetInstance().GetFocusControl() == btn || btnInfoes_[ i ].isPress == true );
					// ボタン
					btn.SetEnable( true );
					btn.SetDisp( isSeqDisp );
					btn.SetInput( isSeqOperate );
					Vector3 disp = GetButtonSuitableDispPos( (BTN_ID)( i ) );
					Vector2 dispSize = GetButtonSuitableDispSize( (BTN_ID)( i ) );
					btn.SetPos( disp );
					btn.SetSize( dispSize );
					// Both the off and the disabled animation switch to the on animation while
					// focused, so the option stays highlighted even with input off.
					btn.SetOffAnimNo( ( isFocus == true )? g_infoList[ i ].animNoOn_ : g_infoList[ i ].animNoOff_ );
					btn.SetDisableAnimNo( ( isFocus == true )? g_infoList[ i ].animNoOn_ : g_infoList[ i ].animNoOff_ );
					// Decisions are cleared right after layout, so they can be seen only before
					// this Update.
					if( btn.IsDecide() == true )
					{
						btn.Reset();
					}
					// メッセージ
					float msgScale = dispSize.y / MSG_RES_SIZE_Y;
					msg.SetEnable( true );
					msg.SetDisp( isSeqDisp );
					msg.SetPos( new Vector3( disp.x, disp.y, MSG_POS_Z ) );
					msg.SetScale( new Vector3( msgScale, msgScale, 1.0f ) );
					msg.SetColor( ( isFocus == true )? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR );
					// ラジオボタン
					rbtn.SetEnable( true );
					rbtn.SetDisp( isSeqDisp );
					rbtn.SetInput( isSeqOperate );
					rbtn.SetPos( GetRadioButtonSuitableDispPos( (BTN_ID)( i ) ) );
					rbtn.SetSize( GetRadioButtonSuitableDispSize( (BTN_ID)( i ) ) );
					rbtn.SetOffAnimNo( ( isFocus == true )? g_rbtnInfoList[ i ].animNoOn_ : g_rbtnInfoList[ i ].animNoOff_ );
					rbtn.SetDisableAnimNo( ( isFocus == true )? g_rbtnInfoList[ i ].animNoOn_ : g_rbtnInfoList[ i ].animNoOff_ );
					if( rbtn.IsDecide() == true )
					{
						rbtn.Reset();
					}
				}
			}
		}


		//------------------------------------------------------------------------
		// ボタン適正表示位置を求める
		//------------------------------------------------------------------------
		private Vector3 GetButtonSuitableDispPos( BTN_ID id )
		{
			Vector3 dispPos;
			Vector2 resSize = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();
			// GENDER_01 is placed at +0.25 of the resolution width and GENDER_00 at -0.15; both
			// share y at 0.075 of the height, all divided by the resolution ratio. Example: 1280
			// by 720 with ratio 2 gives x 160 or -96 and y 27.
			dispPos.x = resSize.x * ( ( id == BTN_ID.GENDER_01 )?  0.25f : -0.15f ) / resRatio;
			dispPos.y = resSize.y *  0.075f / resRatio;
			dispPos.z = BTN_POS_Z;
			return dispPos;
		}


		//------------------------------------------------------------------------
		// ボタン適正表示サイズを求める
		//------------------------------------------------------------------------
		private Vector2 GetButtonSuitableDispSize( BTN_ID id )
		{
			Vector2 dispSize;
			Vector2 resSize = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			// Width scales with screen width only, while height is a fixed 64 scaled by the dpi
			// ratio. Example: width 1280, ratio 2 and dpi ratio 1.5 give 128 by 48.
			dispSize.x = resSize.x * BTN_DISP_RATIO_X / resRatio;
			dispSize.y = BTN_DISP_SIZE_Y / resRatio * dpiRatio;
			return dispSize;
		}


		//------------------------------------------------------------------------
		// ラジオボタン適正表示位置を求める
		//------------------------------------------------------------------------
		private Vector3 GetRadioButtonSuitableDispPos( BTN_ID id )
		{
			Vector3 dispPos;
			Vector3 btnPos = GetButtonSuitableDispPos( id );
			Vector2 btnSize = GetButtonSuitableDispSize( id );
			Vector2 rbtnSize = GetRadioButtonSuitableDispSize( id );
			// Left edge of the button, then one more radio width left. Example: button x -96,
			// width 128 and radio width 24 give -96 - 64 - 24 = -184.
			dispPos.x = btnPos.x + btnSize.x * -0.5f + rbtnSize.x * RBTN_DISP_MARGIN_RATIO_X;
			dispPos.y = btnPos.y;
			dispPos.z = RBTN_POS_Z;
			return dispPos;
		}


		//------------------------------------------------------------------------
		// ラジオボタン適正表示サイズを求める
		//------------------------------------------------------------------------
		private Vector2 GetRadioButtonSuitableDispSize( BTN_ID id )
		{
			Vector2 dispSize;
			float resRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			// A fixed 32 by 32 scaled like the button height; ratio 2 and dpi ratio 1.5 give 24 by
			// 24.
			dispSize.x = RBTN_DISP_SIZE_X / resRatio * dpiRatio;
			dispSize.y = RBTN_DISP_SIZE_Y / resRatio * dpiRatio;
			return dispSize;
		}


		//========================================================================
		// フィールド
		//========================================================================
		private BtnInfo[] btnInfoes_;


		//========================================================================
		// 定数データ
		//========================================================================
		static UIWindowButtonBuildInfo[] g_infoList = new UIWindowButtonBuildInfo[]
		{
			// name
			// pos
			// size
			// uvPtnId
			// isFocus
			// initAnimNo
			// onAnimNo
			// offAnimNo
			// texName
			// parentName
			new UIWindowButtonBuildInfo( "BtnG00",
										 Vector3.zero,
										 Vector2.zero,
										 GameConst.CommonSelectButtonUvs,
										 true,
										 0,
										 1,
										 0,
										 "common/button_01",
										 string.Empty ),
			new UIWindowButtonBuildInfo( "BtnG01",
										 Vector3.zero,
										 Vector2.zero,
										 GameConst.CommonSelectButtonUvs,
										 true,
										 0,
										 1,
										 0,
										 "common/button_01",
										 "BtnG00" ),
		};

		/// <summary>
		/// Labels in BTN_ID order with message IDs MES_Gender_Male and MES_Gender_Female from the
		/// Game text set; the order must match g_infoList and g_rbtnInfoList, since all three share
		/// one index.
		/// </summary>
		static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
		{
			// name
			// pos
			// size
			// message id
			// text set id
			new UIMessageBuildInfo( "MsgG00",
									Vector3.zero,
									Vector2.zero,
									"MES_Gender_Male",
									TextMng.TextSetID.Game ),
			new UIMessageBuildInfo( "MsgG01",
									Vector3.zero,
									Vector2.zero,
									"MES_Gender_Female",
									TextMng.TextSetID.Game ),
		};

		/// <summary>
		/// Unlike the select buttons, the radio buttons use the radio UV pattern and isFocus false;
		/// as there, the second entry names the first as its parent.
		/// </summary>
		static UIWindowButtonBuildInfo[] g_rbtnInfoList = new UIWindowButtonBuildInfo[]
		{
			// name
			// pos
			// size
			// uvPtnId
			// isFocus
			// initAnimNo
			// onAnimNo
			// offAnimNo
			// texName
			// parentName
			new UIWindowButtonBuildInfo( "BtnGR00",
										 Vector3.zero,
										 Vector2.zero,
										 GameConst.CommonRadioButtonUvs,
										 false,
										 0,
										 1,
										 0,
										 "common/button_01",
										 string.Empty ),
			new UIWindowButtonBuildInfo( "BtnGR01",
										 Vector3.zero,
										 Vector2.zero,
										 GameConst.CommonRadioButtonUvs,
										 false,
										 0,
										 1,
										 0,
										 "common/button_01",
										 "BtnGR00" ),
		};
	}
}
