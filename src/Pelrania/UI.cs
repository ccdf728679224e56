/*
 * Holds a base UI control and an invisible touch button. UICtrl keeps shared state (enable,
 * display, input, name hash, transform values, input priority) and a creation index. It routes
 * focus through the single focus slot held by UIMng, so only one control at a time owns input, and
 * display and input count only while enabled. UIEmptyButtonCtrl builds a bare GameObject with a
 * BoxCollider, raycasts touches against it in UpdateInput to step through Idle, Touch and Decide,
 * and in Update copies position and scale onto the transform and resizes the collider when its
 * size changes.
 */
using System;
using UnityEngine;

using Pelrania;
using solritor;

namespace Pelrania{

	// 共通UIコントロールクラス
	public class UICtrl {
		/// <summary>
		/// Derived constructors run this first, so every control takes an index and marks UIMng for
		/// traverse before its own Init overwrites the fields.
		/// </summary>
		public UICtrl () {
			Init();
		}
		
		// 解放
		public virtual void PreDestroy() {
			Term();
		}
		
		// 初期化
		private void Init() {
			// A plain UICtrl starts disabled, hidden and without input, and subclasses set these
			// themselves.
			ctrlType_ = UICtrlType.None;
			isEnable_ = false;
			isDisp_ = false;
			isInput_ = false;
			name_ = string.Empty;
			nameHash_ = Util.GetStrHash( name_);
			pos_ = Vector3.zero;
			rot_ = Vector3.zero;
			scale_ = Vector3.one;
			inputPrio_ = 0;
			// The static counter is shared by all UICtrl types, so indices follow creation order;
			// for example, the third control created gets 2.
			index_ = totalIndex_++;  // 順番を渡す
			
			// UILayerMngをtraverse状態にする
			UIMng.GetInstance().SetTraverse();
		}
		
		// 終了
		private void Term() {
			// Gives up focus so that UIMng no longer holds this control as its focus after
			// release.
			SetFocus( false);
		}
		
		// 更新			
		virtual public void Update() {
			// 継承先でオーバーライド
		}
		
		// 入力の更新
		virtual public void UpdateInput() {
			// 継承先でオーバーライド
		}

		// リセット
		virtual public void Reset() {
			SetFocus( false);;
		}

		// 操作中か
		virtual public bool IsOperating() {
			return IsFocus();
		}

		// 種別の取得
		public UICtrlType GetControlType(){
			return ctrlType_;
		}
		
		public void SetEnable( bool isEnable){
			isEnable_ = isEnable;
		}
		
		// 有効かどうか
		public bool IsEnable(){
			return isEnable_;
		}
		
		public virtual void SetDisp( bool isDisp){
			SetDisp( isDisp, false);
		}
		
		// 表示する場合には指定
		virtual public void SetDisp( bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;
		}
		
		// 表示されているかどうか
		public bool IsDisp(){
			// Both flags must be true. Disabling hides the control but keeps the isDisp_ setting,
			// which applies again once re-enabled.
			return isEnable_ && isDisp_;
		}
		
		public void SetInput( bool isInput){
			isInput_ = isInput;
		}
		
		// 入力有効か
		public bool IsInput(){
			return isEnable_ && isInput_;
		}
		
		// 名前を設定
		public void SetName( string name){			
			name_ = name;
			nameHash_ = Util.GetStrHash( name_);
		}
		
		// 名前を取得
		public string GetName(){
			return name_;
		}

		// 名前のハッシュ値を取得
		public uint GetNameHash(){
			return nameHash_;
		}
		
		// ゲームオブジェクトを設定
		public virtual void SetParentGameObject( GameObject parentObj) {
			// 継承先でオーバーライド
		}
		
		// 位置を設定
		public virtual void SetPos( Vector3 pos){	
			pos_ = pos;
		}
		
		// 位置を取得
		public virtual Vector3 GetPos(){	
			return pos_;
		}
		
		// 回転を指定
		public virtual void SetRot( Vector3 rot){	
			rot_ = rot;
		}
		
		// 回転を取得
		public virtual Vector3 GetRot(){	
			return rot_;
		}
		
		// スケールを指定
		public virtual void SetScale( Vector3 scale){
			scale_ = scale;
		}
		
		// スケールを取得
		public virtual Vector3 GetScale(){
			return scale_;
		}
		
		// 入力の優先度を指定
		public virtual void SetInputPriority( int inputPrio){
			int pre = inputPrio_;
			
			inputPrio_ = inputPrio;
			
			// フォーカス優先度が変更された場合
			if ( inputPrio_ != pre) {
				// UILayerMngをtraverse状態にする
				UIMng.GetInstance().SetTraverse();
			}
		}
		
		// 入力の優先度を取得
		public virtual int GetInputPriority(){	
			return inputPrio_;
		}
		
		// 番号を取得
		public int GetIndex() {
			return index_;
		}

		// ===================================================//
	
		// この操作のフォーカスを指定する
		protected void SetFocus( bool isOn){
			if ( isOn) {
				UIMng.GetInstance().SetFocusControl( this);
			}
			else {
				// Clears the UIMng slot only when it holds this control, so releasing never takes
				// away focus another control has gained.
				if ( IsFocus()) {
					UIMng.GetInstance().SetFocusControl( null);
				}
			}
		}
		
		// この操作にフォーカスがあるか
		protected bool IsFocus(){
			UICtrl ctrl = UIMng.GetInstance().GetFocusControl();
			return ( ctrl != null && ctrl == this);
		}
		
		// この操作以外の操作のフォーカスがあるか
		protected bool IsFocusOnOther(){
			UICtrl ctrl = UIMng.GetInstance().GetFocusControl();
			return ( ctrl != null && ctrl != this);
		}
		
		public virtual void OnFocusChanged(bool isOn) {
		}
		
		// ====================================================== //
		protected UICtrlType	ctrlType_;
		protected bool	isEnable_;			// 有効状態か
		protected bool	isDisp_;				// 表示状態か
		protected bool	isInput_;			// 入力有効状態か
		protected string	name_;			// 名前
		protected uint  	nameHash_;		// 名前のハッシュ値
		protected Vector3	pos_;				// 位置
		protected Vector3	rot_;				// 回転
		protected Vector3	scale_;				// スケール
		protected int		inputPrio_;			// 入力の優先度
		protected int		index_;				// 番号
		private static int totalIndex_ = 0;		// 総番号 
	}

	// 空ボタン画像
	public class UIEmptyButtonCtrl: UICtrl {
		
		/// <summary>
		/// The base UICtrl constructor has already run. This Init makes the button enabled, visible
		/// and ready for input, and fills it from buildInfo.
		/// </summary>
		public UIEmptyButtonCtrl( UIEmptyButtonBuildInfo buildInfo){
			Init( buildInfo);
		}
		
		/// <summary>
		/// Overrides the base PreDestroy without calling it, so this Term releases focus itself.
		/// </summary>
		public override void PreDestroy() {
			Term();
		}
		
		private void Init( UIEmptyButtonBuildInfo buildInfo) {
			ctrlType_ = UICtrlType.EmptyButton;
			isEnable_ = true;
			isDisp_ = true;
			isInput_ = true;
			name_ = buildInfo.name_;			
			nameHash_ = Util.GetStrHash( buildInfo.name_);
			pos_ = buildInfo.pos_;
			scale_ = buildInfo.scale_;
			size_ = buildInfo.size_;
			
			// Clear leaves the mesh cache invalid, so the first visible Update sizes the collider.
			meshBuf_.Clear();		
			trsBuf_.Clear();
			// NaN never compares equal, so the first Update always writes the transform.
			trsBuf_.pos = trsBuf_.rot = trsBuf_.scale = new Vector3( float.NaN, float.NaN, float.NaN);
			// InitDisp must run before AddCollider, which adds the collider to the GameObject that
			// InitDisp creates.
			InitDisp();			
			AddCollider();
			SetState( State.Idle);
		}
		
		private void Term() {
			SetFocus( false);
			// The collider is removed before TermDisp clears dispObj_, because DeleteCollider
			// reaches it through dispObj_.
			DeleteCollider();
			TermDisp();
			meshBuf_.Term();
		}
		
		public override void Update() {
			// 非表示状態なら処理しない
			if ( IsDisp() == false) {
				// A hidden button keeps no touch time, so isLongTouch stays false while it is
				// hidden.
				touchTime_ = 0.0f;
				return;
			}
			
			// 操作中だったら長タッチ用の時間をカウント
			if ( state_ == State.Touch){
				// Time.deltaTime is in seconds, so touchTime_ holds the seconds spent in Touch,
				// and isLongTouch turns true past 0.2.
				touchTime_ += Time.deltaTime;
			}
			// 操作中以外だったら操作時間をリセット
			else {
				touchTime_ = 0.0f;
			}
			
			// 描画用情報の設定
			Vector3	uis_pos;
			Vector3	uis_rot;
			Vector3	uis_scale;
			
			uis_pos = pos_;
			// The button's rotation is always zero, and rot_ is not applied here.
			uis_rot = Vector3.zero;
			uis_scale = scale_;
			Transform trans = dispObj_.GetTransform();
			
			// 位置
			if ( uis_pos != trsBuf_.pos) {
				trans.localPosition = uis_pos;
				trsBuf_.pos = uis_pos;
			}
			
			// 回転
			if ( uis_rot != trsBuf_.rot) {
				trans.localEulerAngles = uis_rot;
				trsBuf_.rot = uis_rot; 
			}
			
			// スケール
			if ( uis_scale != trsBuf_.scale) {
				trans.localScale = uis_scale;
				trsBuf_.scale = uis_scale;
			}
			
			SetupDisp();
		}
		
		override public void UpdateInput() {
			// 自分の操作フェイズでなかったら抜ける
			if ( IsFocusOnOther()) {
				return;
			}
			
			if ( dispObj_ == null) {
				return;
			}
			
			BoxCollider collider = GetCollider();
			if ( collider == null) {
				return;
			}
			
			switch( GetState()) {
			case State.Idle:			
				// タッチした位置がボタンの範囲内だったらボタンをタッチ状態にする
				if ( Pad.IsTouchOn()) {
					Vector2 point = Pad.GetTouchOnPoint();
					Vector3 touchPoint = new Vector3( point.x, point.y, 0);
					// Casts a ray from the camera for the button's layer through the touch point,
					// tested against the collider up to 100 units.
					Ray ray = GameConst.GetCamera( dispObj_.GetGameObject().layer).ScreenPointToRay( touchPoint);
					RaycastHit hit;
					if ( collider.Raycast( ray, out hit, 100)) {
						OnTouch();
					}
				}
				break;	
			case State.Touch:				
				// タッチを離した位置がボタンの範囲内だったらボタンを決定状態にする
				// そうじゃなかったら非選択状態に戻す
				if ( Pad.IsTouchOff()){
					Vector2 point = Pad.GetTouchOffPoint();
					Vector3 touchPoint = new Vector3( point.x, point.y, 0);
					Ray ray = GameConst.GetCamera( dispObj_.GetGameObject().layer).ScreenPointToRay( touchPoint);
					RaycastHit hit;
					if ( collider.Raycast( ray, out hit, 100)) {
						OnDecide();
					}
					else {
						Reset();
					}
				}
				break;
			// Decide lasts until Reset is called, and IsDecide reports it.
			case State.Decide:
				// 決定中はとくに反応しない
				break;
			}
		}
		
		override public void Reset() {
			SetFocus( false);
			SetState( State.Idle);
		}

		// 表示状態を設定
		override public void SetDisp( bool isDisp) {
			SetDisp( isDisp, false);
		}
		
		// 表示する場合は、IsImmediatelyを指定
		override public void SetDisp( bool isDisp, bool isImmediately) {
			isDisp_ = isDisp;
		}
		
		override public void SetParentGameObject( GameObject parentObj) {
			if ( dispObj_ != null) {
				dispObj_.GetTransform().parent = ( parentObj != null) ? parentObj.transform : null;
			}
		}
		
		public UnityEngine.GameObject GetGameObject() {
			if ( dispObj_ == null) {
				return null;
			}
			
			return dispObj_.GetGameObject();
		}
		
		public void SetLayer( int layer) {
			if ( dispObj_ != null && dispObj_.GetGameObject() != null) {
				dispObj_.GetGameObject().layer = layer;
			}
		}
		
		// サイズを設定
		public void SetSize( Vector2 size) {
			// Takes effect on the next visible Update, when SetupDisp sees the new size and
			// resizes the collider.
			size_ = size;
		}
		
		// 決定しているかどうか
		public bool IsDecide() {
			return ( GetState() == State.Decide);
		}
		
		public float touchTime{
			get {return this.touchTime_;}
		}	
		
		/// <summary>
		/// 長タッチしているかどうか
		/// </summary>
		public bool isLongTouch{
			get {
				if ( touchTime_ > 0.2f) {
					return true;
				}
				else {
					return false;
				}
			}
		}
		
		// ディスプレイオブジェクトの初期化
		private void InitDisp() {
			dispObj_ = new solritor.DispObject();
			// A bare GameObject with no renderer, so the button is only a touch area.
			GameObject obj = new GameObject( "UIEmptyButton_");
			dispObj_.SetGameObject( obj);
			dispObj_.SetTransform( obj.transform);
		}
		
		// ディスプレイオブジェクトの終了
		private void TermDisp() {
			if ( dispObj_ != null) {
				GameObject obj = dispObj_.GetGameObject();
				if ( obj != null) {
					UnityEngine.Object.Destroy( obj);
					dispObj_.SetGameObject( null);
					dispObj_.SetTransform( null);
				}
				dispObj_ = null;
			}
		}
		
		// 表示物への反映
		private void SetupDisp() {
			bool	isDisp;
			
			// 更新を抑制するかを判断
			isDisp = IsDisp();
			if ( !isDisp) {
				return;
			}

			// Example: with size (100, 40) cached, SetSize(120, 40) gives a mismatch, the cache
			// takes the new size, and the collider becomes 120 by 40 by 0. An unchanged size
			// returns early.
			if ( meshBuf_.isCached) {
				// キャッシュと等しければ更新しない
				if ( meshBuf_.IsParamEqualToCache( size_)) {
					return;
				}
				else {
					meshBuf_.isCached = false;
				}
			}
			
			// キャッシュを更新
			meshBuf_.CacheParam( size_);
			
			meshBuf_.isCached = true;
			
			// コライダを設定
			SetupCollider();
		}
		
		// コライダを設定
		private void AddCollider() {
			if ( dispObj_ != null && GetCollider() == null) {
				GameObject obj = dispObj_.GetGameObject();
				BoxCollider collider = obj.AddComponent<BoxCollider>();
				dispObj_.SetBoxCollider( collider);
			}
		}
		
		// コライダを解放
		private void DeleteCollider() {
			if ( dispObj_ != null && GetCollider() != null) {
				UnityEngine.Object.Destroy( GetCollider());
				dispObj_.SetBoxCollider( null);
			}
		}
		
		// ボックスコライダを取得
		private BoxCollider GetCollider(){
			if ( dispObj_ != null) {
				return dispObj_.GetBoxCollider();
			}
			return null;
		}
		
		// ボックスコライダを設定
		private void SetupCollider() {
			if ( dispObj_ != null) {
				BoxCollider collider = dispObj_.GetBoxCollider();
				if ( collider != null) {
					collider.center = Vector3.zero;
					// Depth 0 makes a flat box centred on the GameObject, in local units, so the
					// transform scale also applies.
					collider.size = new Vector3( size_.x, size_.y, 0.0f);
				}
			}
		}
		
		// 状態を設定
		private void SetState( State state) {
			state_ = state;
		}
		
		// 状態を取得
		private State GetState() {
			return state_;
		}
		
		// タッチ状態に変更
		private void OnTouch() {
			SetFocus( true);
			
			// touchを指定してフォーカスが変更されなかったら
			if ( IsFocus()) {
				SetState( State.Touch);
			}
		}
		
		// 決定状態に変更
		private void OnDecide() {
			// Focus is freed on decide, so other controls can take input while this one stays
			// decided.
			SetFocus( false);
			SetState( State.Decide);
		}
		
		// 状態
		private enum State {
			Idle,		// 待機
			Touch,		// タッチ
			Decide,		// 決定
		}
		
		// メッシュバッファ構造体
		private struct MeshBuf {
			public bool 		isCached;
			public Vector2	size;
			public void Init() {
				Clear();
			}
			public void Term() {
			}
			public void Clear() {
				isCached = false;
				size = Vector2.zero;
			}
			public void CacheParam( Vector2 _size) {
				size = _size;
			}
			public bool IsParamEqualToCache( Vector2 _size) {
				// Uses Unity's Vector2 equality, which treats nearly equal sizes as equal.
				if ( _size != size) 	 return false;
				return true;
			}
		}
		
		// 位置、回転、スケール構造体
		private struct TRSBuf {				
			public Vector3	pos;
			public Vector3	rot;
			public Vector3	scale;
			
			public void Clear() {
				pos = Vector3.zero;
				rot = Vector3.zero;
				scale = Vector3.one;
			}
		}
		
		private Vector2 size_;			// サイズ
		
		// UIに渡す表示用データ	
		private MeshBuf meshBuf_;
		private TRSBuf trsBuf_;
		private State  state_;					// 状態
		private solritor.DispObject	dispObj_;		// 表示物
		private float  touchTime_;			// 押した時間
	}
}
