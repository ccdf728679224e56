using UnityEngine;

namespace Pelrania {
	/// <summary>
	/// Heading over one equipment slot's skills in the battle skill window: the slot name and the
	/// equipped item's name, left-aligned on one message control. The text is resent only when the
	/// canvas, slot or equipment changes.
	/// </summary>
	public class BattleSkillTitleItem : BattlePartsBase {
		private const float MSG_OFS_Z = -0.02f;
		private const float MSG_RES_SIZE_Y = 48f;	// 表示高さの基準（フォント1行）

		private static Color g_msgColor = Color.black;	// ウィンドウ内の文字と同じ
		private static UIMessageBuildInfo g_msgInfo = new UIMessageBuildInfo( "MsgBSTI", Vector3.zero, Vector2.one, null );
		private static int totalIndex_ = 0;	// コントロール名を一意にする

		private UIMessageCtrl msgCtrl_;
		private Vector3 baseDispPos_;
		private Vector2 baseDispSize_;
		private Color dispColor_;
		private PlayerEquipSlot equipSlot_;
		private string equipID_;

		// 比較用（前回流し込んだ内容）
		private Vector2 msgCanvasSize_;
		private string msgText_;

		public BattleSkillTitleItem() {
			isDisp_ = false;
			UIMessageBuildInfo info = g_msgInfo.Clone();
			info.name_ = g_msgInfo.name_ + "_" + ( totalIndex_++ );
			UIMng.GetInstance().AddMessage( info );
			msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( info.name_ );
			if ( msgCtrl_ != null ) {
				msgCtrl_.SetAlign( Message.AlignH.Left, Message.AlignV.Center );
			}
			dispColor_ = Color.white;
			equipID_ = string.Empty;
			msgText_ = string.Empty;
		}

		public void PreDestroy() {
			if ( msgCtrl_ != null ) {
				UIMng.GetInstance().DeleteControl( msgCtrl_ );
				msgCtrl_ = null;
			}
		}

		public void Update() {
			UIMessageCtrl msgCtrl = msgCtrl_;
			if ( msgCtrl == null || baseDispSize_.y <= 0f ) {
				return;
			}
			float magRate = baseDispSize_.y / MSG_RES_SIZE_Y;
			msgCtrl.SetEnable( true );
			msgCtrl.SetDisp( isDisp_ );
			// Left alignment starts the text at the message position: the item's left edge plus a
			// quarter of its height.
			msgCtrl.SetPos( new Vector3( baseDispPos_.x + ( baseDispSize_.y * 0.5f - baseDispSize_.x ) * 0.5f, baseDispPos_.y, baseDispPos_.z + MSG_OFS_Z ) );
			msgCtrl.SetScale( new Vector3( magRate, magRate, 1f ) );
			msgCtrl.SetColor( new Color( g_msgColor.r, g_msgColor.g, g_msgColor.b, g_msgColor.a * dispColor_.a ) );

			Vector2 canvasSize = baseDispSize_ / magRate;
			string text = TextMng.GetTextObj( "MES_EquipSlot_" + equipSlot_.ToString() ).GetDispText( 0 ) + " " + EquipmentData.GetDispName( equipID_ );
			if ( !canvasSize.Equals( msgCanvasSize_ ) || text != msgText_ ) {
				msgCtrl.StartMessage( text );
				msgCanvasSize_ = canvasSize;
				msgText_ = text;
			}
		}

		public void SetUIEnable( bool isUIEnable ) {
			if ( msgCtrl_ != null ) {
				msgCtrl_.SetEnable( isUIEnable );
			}
		}

		public override void SetDisp( bool isDisp, bool isImmediately ) {
			isDisp_ = isDisp;
			if ( msgCtrl_ != null ) {
				msgCtrl_.SetDisp( isDisp_, isImmediately );
			}
		}

		public void SetDispPos( Vector3 dispPos ) { baseDispPos_ = dispPos; }
		public void SetDispSize( Vector2 dispSize ) { baseDispSize_ = dispSize; }
		public void SetDispColor( Color dispColor ) { dispColor_ = dispColor; }
		public void SetEquipSlot( PlayerEquipSlot equipSlot ) { equipSlot_ = equipSlot; }
		public void SetEquipID( string equipID ) { equipID_ = equipID; }
	}
}
