/*
 * Keeps an ordered list of buttons whose list index is the id the derived parts use. It wraps
 * creation, release, enabling, decision checks and per-frame layout around UIMng. AddEditButton
 * registers a window button, and a caption when asked, then looks the controls up by name; the
 * helpers that touch a control skip a null one. UpdateEditButtons must run each frame. It turns
 * each button's ratios into screen position and size, applies visibility, input and the pressed
 * look, and resets any decision, so derived parts read decisions before calling it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	//========================================================================
	// アバター編集パーツ基底クラス
	// The display and operate flags come from CommonPartsBase. The button helpers serve the edit
	// parts (menu, face, body, accessory): each button is a window button with an optional
	// caption, laid out in screen ratios and refreshed every Update.
	//========================================================================
	public class AvatarEditPartsBase : CommonPartsBase
	{
		//------------------------------------------------------------------------
		//	定義
		//------------------------------------------------------------------------
		protected class EditBtn
		{
			/// <summary>
			/// Per-button flags, combined with the part's own isDisp_ and isOperate_ in
			/// UpdateEditButtons. isPress forces the pressed look.
			/// </summary>
			public bool isDisp = true;
			public bool isOperate = true;
			public bool isPress = false;
			/// <summary>
			/// Centre x and y are ratios of the screen width and height (0 is the centre). Width
			/// and height are ratios of the shorter screen side, so square buttons stay square.
			/// </summary>
			public Rect rect;
			public Color color = Color.white;
			public UIWindowButtonBuildInfo btnInfo;
			public UIMessageBuildInfo msgInfo;
			public UIWindowButtonCtrl btnCtrl;
			public UIMessageCtrl msgCtrl;
		};

		const float BTN_POS_Z		= -16.02f;	// ボタン表示３次元Ｚ位置
		const float MSG_POS_Z		= -16.04f;	// メッセージ表示３次元Ｚ位置
		const float MSG_RES_SIZE_Y	= 64f;		// メッセージ表示サイズＹ（素材の解像度ピクセル数）
		const string BTN_RES		= "common/button_01";


		//------------------------------------------------------------------------
		//	フィールド
		//------------------------------------------------------------------------
		protected List<EditBtn> editBtns_ = new List<EditBtn>();


		//========================================================================
		// 表示
		//========================================================================
		public override void SetDisp( bool isDisp, bool isImmediately )
		{
			isDisp_ = isDisp;
			foreach( EditBtn b in editBtns_ )
			{
				// A button shows only when both the part and the button want it. UpdateEditButtons
				// applies the same rule again every frame.
				if( b.btnCtrl != null ) b.btnCtrl.SetDisp( isDisp_ && b.isDisp, isImmediately );
				if( b.msgCtrl != null ) b.msgCtrl.SetDisp( isDisp_ && b.isDisp, isImmediately );
			}
		}


		//========================================================================
		// ボタン群
		//========================================================================
		//------------------------------------------------------------------------
		// ボタン作成（msgLabel: null=見出しなし、"MES_"で始まればメッセージID、それ以外は文字列）
		//------------------------------------------------------------------------
		protected EditBtn AddEditButton( string name, float[] uvs, string msgLabel, float x, float y, float w, float h )
		{
			EditBtn b = new EditBtn();
			b.rect = new Rect( x, y, w, h );
			// Every button shares the texture of the first one of its part.
			string share = ( editBtns_.Count > 0 )? editBtns_[ 0 ].btnInfo.name_ : null;
			b.btnInfo = new UIWindowButtonBuildInfo( name, Vector3.zero, Vector2.zero, uvs, true, 0, ( uvs.Length > 8 )? 1 : 0, 0, BTN_RES, share );
			UIMng.GetInstance().AddWindowButton( b.btnInfo );
			// The control is found by the name just registered. If the lookup fails, btnCtrl stays
			// null and the helpers below skip that button.
			b.btnCtrl = UIMng.GetInstance().SearchControlByName( name ) as UIWindowButtonCtrl;
			// An empty string, unlike null, still makes a caption, with no text, which derived
			// parts later write into with StartMessage.
			if( msgLabel != null )
			{
				b.msgInfo = msgLabel.StartsWith( "MES_" )?
					new UIMessageBuildInfo( "Msg" + name, Vector3.zero, Vector2.one, msgLabel, TextMng.TextSetID.Game ) :
					new UIMessageBuildInfo( "Msg" + name, Vector3.zero, Vector2.one, msgLabel );
				UIMng.GetInstance().AddMessage( b.msgInfo );
				b.msgCtrl = UIMng.GetInstance().SearchControlByName( b.msgInfo.name_ ) as UIMessageCtrl;
			}
			editBtns_.Add( b );
			return b;
		}

		//------------------------------------------------------------------------
		// ボタン全解放
		//------------------------------------------------------------------------
		protected void DeleteEditButtons()
		{
			// Released from last to first, so button 0, whose texture name every later button was
			// given as its share, goes last.
			for( int i = editBtns_.Count - 1; i >= 0; --i )
			{
				if( editBtns_[ i ].msgInfo != null ) UIMng.GetInstance().DeleteMessage( editBtns_[ i ].msgInfo );
				UIMng.GetInstance().DeleteWindowButton( editBtns_[ i ].btnInfo );
			}
			editBtns_.Clear();
		}

		//------------------------------------------------------------------------
		// UI 有効／無効
		//------------------------------------------------------------------------
		protected void SetEditButtonsEnable( bool isUIEnable )
		{
			foreach( EditBtn b in editBtns_ )
			{
				if( b.btnCtrl != null ) b.btnCtrl.SetEnable( isUIEnable );
				if( b.msgCtrl != null ) b.msgCtrl.SetEnable( isUIEnable );
			}
		}

		//------------------------------------------------------------------------
		// 決定チェック（Update までに調べること。Update で決定は解除される）
		//------------------------------------------------------------------------
		protected bool IsEditButtonDecide( int index )
		{
			// An index outside the list counts as not decided.
			if( index < 0 || index >= editBtns_.Count ) return false;
			UIWindowButtonCtrl btn = editBtns_[ index ].btnCtrl;
			return ( btn != null && btn.IsDecide() );
		}

		//------------------------------------------------------------------------
		// 全ボタンを[押下されていない]状態にする
		//------------------------------------------------------------------------
		protected void ResetEditButtons()
		{
			foreach( EditBtn b in editBtns_ )
			{
				if( b.btnCtrl != null ) b.btnCtrl.Reset();
			}
		}

		//------------------------------------------------------------------------
		// ボタン表示を設定する
		//------------------------------------------------------------------------
		protected void UpdateEditButtons()
		{
			Vector2 res = GameConst.GetResolution();
			float ratio = GameConst.GetResolutionRatio();
			// Example: at 1280 by 720 with a ratio of 1, unit is 720. A 0.07 by 0.07 button is
			// then 50.4 pixels square, and rect x 0.27 places it at 345.6.
			float unit = Mathf.Min( res.x, res.y ) / ratio;
			UICtrl focus = UIMng.GetInstance().GetFocusControl();
			foreach( EditBtn b in editBtns_ )
			{
				UIWindowButtonCtrl btn = b.btnCtrl;
				if( btn == null ) continue;
				bool isSeqDisp = isDisp_ && b.isDisp;
				// A button the caller made inoperable marks the current choice, so it keeps the
				// pressed look, as does a forced press.
				bool isOn = ( focus == btn || b.isPress || !b.isOperate );
				Vector3 pos = new Vector3( res.x * b.rect.x / ratio, res.y * b.rect.y / ratio, BTN_POS_Z );
				Vector2 size = new Vector2( unit * b.rect.width, unit * b.rect.height );
				btn.SetEnable( true );
				btn.SetDisp( isSeqDisp );
				btn.SetInput( isOperate_ && b.isOperate );
				btn.SetPos( pos );
				btn.SetSize( size );
				btn.SetColor( b.color );
				// Both the idle and the disabled animation are set, so the pressed look holds even
				// while input is off.
				btn.SetOffAnimNo( isOn? b.btnInfo.animNoOn_ : b.btnInfo.animNoOff_ );
				btn.SetDisableAnimNo( isOn? b.btnInfo.animNoOn_ : b.btnInfo.animNoOff_ );
				// A decision lasts only until this point, so IsEditButtonDecide must be called
				// before Update in the same frame.
				if( btn.IsDecide() ) btn.Reset();
				if( b.msgCtrl != null )
				{
					// The text height is 60% of the button height. For example, a 43.2-pixel
					// button gives a scale of 43.2*0.6/64 = 0.405.
					float scale = size.y * 0.6f / MSG_RES_SIZE_Y;
					b.msgCtrl.SetEnable( true );
					b.msgCtrl.SetDisp( isSeqDisp );
					b.msgCtrl.SetPos( new Vector3( pos.x, pos.y, MSG_POS_Z ) );
					b.msgCtrl.SetScale( new Vector3( scale, scale, 1.0f ) );
					b.msgCtrl.SetColor( isOn? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR );
				}
			}
		}
	}
}
