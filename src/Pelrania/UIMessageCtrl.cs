/*
 * Wraps one Message obtained from MessageMng in the UICtrl interface. Init creates it and may
 * start text at once, Term hands it back to MessageMng, and nearly every setter forwards to it and
 * does nothing once it is null. Position and scale are kept in pos_ and scale_, so later
 * StartMessage calls draw at the last values set. The message-ID overloads look text up through
 * TextMng and use only its first page.
 */
using solritor;
using UnityEngine;

namespace Pelrania{
	// UIMessageコントロールクラス
	public class UIMessageCtrl : UICtrl {
		public UIMessageCtrl( UIMessageBuildInfo buildInfo) {
			Init( buildInfo);
		}
		
		// 解放
		public override void PreDestroy() {
			Term();
		}

		// 初期化
		private void Init( UIMessageBuildInfo buildInfo){	
			ctrlType_ = UICtrlType.Message;
			isEnable_ = true;
			isDisp_ = true;
			// Shows output but takes no input.
			isInput_ = false;
			
			name_ = buildInfo.name_;
			nameHash_ = Util.GetStrHash( buildInfo.name_);
			pos_ = buildInfo.pos_;
			scale_ = buildInfo.scale_;
			
			msg_ = MessageMng.GetInstance().CreateMessage();
			solritor.Debug.Assert( msg_ != null);
			
			// A null dispString_ creates the message without starting any text.
			if ( buildInfo.dispString_ != null) {
				msg_.StartMessage( buildInfo.dispString_, pos_, scale_, false);

			}
		}
	
		// 終了
		private void Term() {
			if ( msg_ != null) {
				MessageMng.GetInstance().DestroyMessage( msg_);
				msg_ = null;
			}
		}
		
		// 更新
		override public void Update() {
			if ( msg_	!= null) {
				// Pushed every frame so that enable changes, which IsDisp includes, reach the
				// message without a SetDisp call.
				msg_.SetDisp( IsDisp());
			}
		}

		// 描画状態を設定
		override public void SetDisp( bool isDisp){
			SetDisp( isDisp, false);
		}
		
		// 表示する場合はIsImmediatelyをtrueにする
		override public void SetDisp( bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;
			if ( msg_ != null) {
				// Passes IsDisp instead of isDisp, so a disabled control stays hidden even when
				// told to show.
				msg_.SetDisp( IsDisp(), isImmediately);
			}
		}

		// ゲームオブジェクトを設定
		public override void SetParentGameObject( GameObject parentObj) {
			if ( msg_ != null) {
				msg_.SetParentGameObject( parentObj);
			}
		}
		
		// レイヤーを設定
		public void SetLayer( int layer) {
			if ( msg_ != null) {
				msg_.SetLayer( layer);
			}
		}

		// 位置を設定
		public override void SetPos( Vector3 pos){
			if ( msg_ != null) {
				msg_.SetPos( pos);
				// pos_ changes only while a message exists, and StartMessage later draws at this
				// position.
				pos_ = pos;
			}
		}
		
		// スケールを設定
		public override void SetScale( Vector3 scale){
			if ( msg_ != null) {
				msg_.SetScale( scale);
				scale_ = scale;
			}
		}

		// ピッチを設定
		public void SetPitch( Vector2 pitch){
			if ( msg_ != null) {
				msg_.SetPitch( pitch);
			}
		}
		
		// 色を設定
		public void SetColor( Color color){
			if ( msg_ != null) {
				msg_.SetColor( color);
			}
		}

		// 縁取りの色を設定
		public void SetEdgeColor( Color edgeColor){
			if ( msg_ != null) {
				msg_.SetEdgeColor( edgeColor);
			}
		}

		// 不透明度を設定（色の透明度と縁取りの透明度を設定する）
		public void SetAlpha( float alpha) {
			if ( msg_ != null) {
				// Keeps the RGB of both the face and edge colours and replaces only their alpha.
				Color changeColor = msg_.GetColor();
				changeColor.a = alpha;
				msg_.SetColor( changeColor);
				changeColor = msg_.GetEdgeColor();
				changeColor.a = alpha;
				msg_.SetEdgeColor( changeColor);
			}
		}

		// 文字の単位ごとの色を指定する
		public void SetVertexColor( Color vtxColor){
			if ( msg_ != null) {
				msg_.SetVertexColor( vtxColor);
			}
		}

		// 縁取りを設定
		public void SetEdge( bool isEdge){
			if ( msg_ != null) {
				msg_.SetEdge( isEdge);
			}
		}

		// 整列を設定
		public void SetAlign( Message.AlignH alignH, Message.AlignV alignV){
			if ( msg_ != null) {
				msg_.SetAlign( alignH, alignV);
			}
		}

		// 現在の行数を取得
		public float GetCurrentLineNum() {
			if ( msg_ != null) {
				return msg_.GetCurrentLineNum();
			}
			// Also reports zero lines once the message has been released.
			return 0;
		}

		// 指定したメッセージの行数を取得する
		public float GetMessageLineNum(string inputStr){
			if ( msg_ != null) {
				return msg_.GetMessageLineNum( inputStr);
			}
			return 0f;
		}
		
		// 指定したメッセージの行数を取得する
		public float GetMessageLineNum(string messageID, TextMng.TextSetID textSetID){
			if ( msg_ != null) {
				TextObj textObj = TextMng.GetTextObj( messageID, textSetID);
				// Uses page 0 only, and an object with no pages measures an empty string.
				return msg_.GetMessageLineNum( textObj.GetDispText(0));
			}
			return 0f;
		}
		
		// メッセージを開始
		public void StartMessage( string inputStr){
			if ( msg_ != null) {
				msg_.StartMessage( inputStr, pos_, scale_, false);
			}
		}
		
		// メッセージを開始
		public void StartMessage( string messageID, TextMng.TextSetID textSetID){
			if ( msg_ != null) {
				TextObj textObj = TextMng.GetTextObj( messageID, textSetID);
				// The same page-0 rule applies, so later pages of a multi-page text are not shown
				// by this call.
				msg_.StartMessage( textObj.GetDispText(0), pos_, scale_, false);
			}
		}
		
		// メッセージを終了
		public void StopMessage() {
			if ( msg_ != null) {
				msg_.StopMessage();
			}
		}

		// メッセージを取得
		public Message GetMessage() {
			// Returns null after PreDestroy.
			return msg_;
		}

		private Message msg_;
	}
}
