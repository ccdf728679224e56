/*
 * Provides two shop list parts drawn through UIMng and the sprite library. ShopStockItemIcon shows
 * an item, status, checkbox or medal icon, with an optional avatar face and an invisible hit
 * button; ShopStockItemRadioButton shows one radio-style window button. In both classes the
 * setters only store values, and Update pushes those values to the controls each frame, combined
 * with the display, operate and gray-out flags inherited from ShopPartsBase. The icon rebuilds its
 * sprite only when the item ID, the equipment data or a mode flag differs from the snapshot taken
 * at the last build, and rebuilds its face only when the player reference changes; otherwise it
 * just re-applies position, scale, color and alpha. The constructors register controls under names
 * made unique by static counters, and PreDestroy is the only path that deletes those controls and
 * the objects created here.
 */
using UnityEngine;
using solritor;
using Sprite = solritor.Sprite;

namespace Pelrania{
	//-----------------------------------------
	/// <summary>
	/// ショップ在庫アイテムアイコンクラス.
	/// </summary>
	//-----------------------------------------
	public class ShopStockItemIcon : ShopPartsBase{
		
		/// <summary>
		/// Native pixel sizes of each icon resource. SetupSpriteDisp divides the requested display
		/// size by these to get the sprite scale, so a 48x48 request on a 96-pixel resource gives
		/// scale 0.5.
		/// </summary>
		private	const	float	EQUIP_ICON_RES_SIZE_X = 96.0f;
		private	const	float	EQUIP_ICON_RES_SIZE_Y = 96.0f;

		private	const	float	CONS_ICON_RES_SIZE_X = 96.0f;
		private	const	float	CONS_ICON_RES_SIZE_Y = 96.0f;

		private	const	float	ING_ICON_RES_SIZE_X = 96.0f;
		private	const	float	ING_ICON_RES_SIZE_Y = 96.0f;

		private	const	float	ENEMY_ICON_RES_SIZE_X = 96.0f;
		private	const	float	ENEMY_ICON_RES_SIZE_Y = 96.0f;

		private		const	float	INFO_ICON_RES_SIZE_X = 96.0f;
		private		const	float	INFO_ICON_RES_SIZE_Y = 96.0f;

		private		const	float	NORES_ICON_RES_SIZE_X = 96.0f;
		private		const	float	NORES_ICON_RES_SIZE_Y = 96.0f;

		private		const	float	QMARK_ICON_RES_SIZE_X = 96.0f;
		private		const	float	QMARK_ICON_RES_SIZE_Y = 96.0f;

		private		const	float	STAR_ICON_RES_SIZE_X = 96.0f;
		private		const	float	STAR_ICON_RES_SIZE_Y = 96.0f;

		/// <summary>
		/// Clear icons use a 64-pixel resource, so the same 48x48 request scales them by 0.75
		/// rather than 0.5.
		/// </summary>
		private		const	float	CLEAR_ICON_RES_SIZE_X = 64.0f;							// クリアアイコンリソースの横幅ピクセル数.
		private		const	float	CLEAR_ICON_RES_SIZE_Y = 64.0f;							// クリアアイコンリソースの縦幅ピクセル数.

		/// <summary>
		/// The stamp resource is twice as wide as it is tall, so a 64x32 request maps to a uniform
		/// 0.5 scale, while a square request would stretch it.
		/// </summary>
		private		const	float	STAMP_ICON_RES_SIZE_X = 128.0f;							// 称号アイコンリソースの横幅ピクセル数.
		private		const	float	STAMP_ICON_RES_SIZE_Y = 64.0f;							// 称号アイコンリソースの縦幅ピクセル数.

		private		const	float	CHKBOX_ICON_RES_SIZE_X = 96.0f;							// チェックボックスアイコンリソースの横幅ピクセル数.
		private		const	float	CHKBOX_ICON_RES_SIZE_Y = 96.0f;							// チェックボックスアイコンリソースの縦幅ピクセル数.

		private		const	float	MEDAL_ICON_RES_SIZE_X = 96.0f;
		private		const	float	MEDAL_ICON_RES_SIZE_Y = 96.0f;

		private		const	float	FACE_ICON_RES_SIZE_Y = 96.0f;							// 顔アイコンリソースの縦幅ピクセル数.
		/// <summary>
		/// This factor both shrinks the face relative to the sprite height and sets how far below
		/// sprPos_ the face sits; see SetupFaceIconDisp.
		/// </summary>
		private		const	float	FACE_ICON_SCALE = 0.8f;									// 顔アイコンスケール.

		private		const	float	AVATAR_INTV_PER_IDX = -0.0001f;
		private		const	float	AVATAR_INTV_PER_PRIO = -0.002f;							// アバター別描画プライオリティのインターバル係数.

		// 単独
		private		GameObject			parentObj_;											// 親のゲームオブジェクト.
		private		int					layer_;												// レイヤー.
		/// <summary>
		/// An empty string makes the next Update drop the sprite, unless checkbox or medal mode is
		/// on.
		/// </summary>
		private		string				itemID_;											// アイテムID.
		/// <summary>
		/// Optional. When null, an equipment ID gets a temporary EquipmentData built from the ID
		/// alone during the sprite rebuild.
		/// </summary>
		private		EquipmentData		equip_;												// 装備データ.
		private		bool				isEquipDetail_;										// 詳細状態判定.
		/// <summary>
		/// Drives only the face icon; it is not part of the sprite rebuild check.
		/// </summary>
		private		PlayerData			player_;											// プレイヤーデータ.
		private		bool				isPlayerMedalUse_;									// PlayerのMedal使用判定.
		private		FriendshipLevel		playerFriendshipLevel_;								// Playerの友情度判定.
		/// <summary>
		/// Checkbox mode wins over every other icon type, both when choosing the resource and when
		/// placing it.
		/// </summary>
		private		bool				isCheckBoxUse_;										// チェックボックスの使用判定.
		private		bool				isCheckBoxChecked_;									// チェックボックスのチェック状態.

		// 反応の結果照合用（表示リソースが遅延で途中で変更されるので、リアルタイム値と照合するのに使用する）
		private		string				iconItemID_;										// アイコン生成時のアイテムID.
		private		EquipmentData		iconEquip_;											// アイコン生成時の装備データ.
		private		bool				iconIsEquipDetail_;									// アイコン生成時の詳細状態判定.
		/// <summary>
		/// Compared and updated only in SetupFaceIconDisp, not together with the other snapshot
		/// fields.
		/// </summary>
		private		PlayerData			iconPlayer_;										// アイコン生成時のプレイヤーデータ.	
		private		bool				iconIsPlayerMedalUse_;								// アイコン生成時のPlayerのMedal使用判定.
		private		FriendshipLevel		iconPlayerFriendshipLevel_;							// アイコン生成時のPlayerの友情度判定.
		private		bool				iconIsCheckBoxUse_;									// アイコン生成時のチェックボックスの使用判定.
		private		bool				iconIsCheckBoxChecked_;								// アイコン生成時のチェックボックスのチェック状態判定.
		
		// 表示オブジェクト
		private		UIEmptyButtonCtrl	btnCtrl_;											// 汎用ボタンコントロールクラス.
		private		bool				isButtonUse_;										// ボタンの使用可能判定.
		private		Sprite				spr_;												// アイコンスプライト.
		private		DispObject			faceIconDispObj_;									// 顔アイコン表示オブジェクト.
		private		AvatarFacePrefab	face_;												// 顔.
		/// <summary>
		/// Caches the last transform values written to the face icon, so unchanged values are not
		/// reassigned each frame.
		/// </summary>
		private		TRSBuf				trsBuf_;											// TRSバッファ.

		// 管理データ ※leftPos基準.
		private		Vector3				sprPos_;											// スプライト表示座標.
		private		Vector2				sprSize_;											// スプライト表示サイズ.
		/// <summary>
		/// Sub position and size are used only for the medal overlay, which is placed from them
		/// instead of from sprPos_ and sprSize_.
		/// </summary>
		private		Vector3				sprSubPos_;											// スプライトサブ表示座標.
		private		Vector2				sprSubSize_;										// スプライトサブ表示サイズ.
		/// <summary>
		/// Starts at 1.0 and is applied as vertex alpha on each Update.
		/// </summary>
		private		float				sprAlpha_;											// スプライトのアルファ値.
		private		Vector3				btnPos_;											// ボタン表示座標.
		private		Vector2				btnSize_;											// ボタン表示サイズ.

		// UIエリアビルド情報.
		private	static	UIEmptyButtonBuildInfo[]		g_btnInfoList = new UIEmptyButtonBuildInfo[]{
			new UIEmptyButtonBuildInfo	("WinSSII",			Vector3.zero,						new Vector2(0.0f, 0.0f))
		};

		/// <summary>
		/// Shared by every icon instance and never reset, so each created button gets a distinct
		/// name suffix for the UIMng name lookup.
		/// </summary>
		private	static	int				totalIndex_ = 0;									// 総インデックス.

		//-----------------------------------------
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="parentObj">親のゲームオブジェクト</param>
		//-----------------------------------------
		public ShopStockItemIcon(GameObject parentObj){
			// Construction already registers a button with UIMng; that button is released only
			// through PreDestroy.
			Init(parentObj);
		}
		
		//-----------------------------------------
		/// <summary>
		/// 解放前処理（デストラクタで実行できないことを行う）.
		/// </summary>
		//-----------------------------------------
		public void PreDestroy(){
			// Removes the face icon, the sprite and the button, in that order. Afterwards the
			// button queries return false and SetupButtonDisp does nothing.
			Term();
		}
		
		//-----------------------------------------
		/// <summary>
		/// 更新処理.
		/// </summary>
		//-----------------------------------------
		public void Update(){
			// Each step reads the values stored by the setters: first the hit button, then the
			// item sprite (rebuilt if its inputs changed), then the face icon.
			SetupButtonDisp();
			SetupSpriteDisp();
			SetupFaceIconDisp();
		}
		
		//-----------------------------------------
		/// <summary>
		/// 表示非表示設定.
		/// </summary>
		/// <param name="isDisp">表示判定</param>
		//-----------------------------------------
		public override void SetDisp(bool isDisp){
			// Defaults to a non-immediate change.
			SetDisp(isDisp, false);
		}
		
		//-----------------------------------------
		/// <summary>
		/// 表示非表示設定.
		/// </summary>
		/// <param name="isDisp">表示判定</param>
		/// <param name="isImmediately">即時反映させるか？</param>
		//-----------------------------------------
		public override void SetDisp(bool isDisp, bool isImmediately){
			
			// 表示判定更新.
			isDisp_ = isDisp;

			// 反映.
			if(btnCtrl_ != null)
			{
				// Only objects that exist now are updated; a sprite or face created later picks up
				// isDisp_ in its next Update.
				btnCtrl_.SetDisp(isDisp_, isImmediately);
			}
			if(spr_ != null)
			{
				spr_.SetDisp(isDisp_, isImmediately);
			}
			if(face_ != null)
			{
				face_.SetDisp(isDisp_, isImmediately);
			}
		}
		
		//-----------------------------------------
		/// <summary>
		/// レイヤー設定.
		/// </summary>
		/// <param name="layer">レイヤー</param>
		//-----------------------------------------
		public void SetLayer(int layer){
			// The sprite receives this layer only when it is created, so a new layer reaches it
			// only after the next rebuild, while the button receives the layer on every Update.
			layer_ = layer;
		}

		//-----------------------------------------
		/// <summary>
		/// レイヤー取得.
		/// </summary>
		/// <returns>
		///	レイヤー.
		/// </returns>
		//-----------------------------------------
		public int GetLayer(){
			return layer_;
		}

		//-----------------------------------------
		/// <summary>
		/// アイテムID設定.
		/// ※空文字で非表示に.
		/// </summary>
		/// <param name="itemID">アイテムID</param>
		//-----------------------------------------
		public void SetItemID(string itemID){
			// Only stored; the sprite changes on the next Update, when the ID differs from the one
			// used to build it.
			itemID_ = itemID;
		}

		//-----------------------------------------
		/// <summary>
		/// アイテムID取得.
		/// </summary>
		/// <returns>
		///	アイテムID.
		/// </returns>
		//-----------------------------------------
		public string GetItemID(){
			return itemID_;
		}

		//-----------------------------------------
		/// <summary>
		/// 装備データ設定.
		/// ※nullでデフォルト.
		/// </summary>
		/// <param name="equip">装備データ</param>
		//-----------------------------------------
		public void SetEquipmentData(EquipmentData equip){
			// A value that differs by the != comparison from the one used at the last build forces
			// a sprite rebuild on the next Update.
			equip_ = equip;
		}
		
		//-----------------------------------------
		/// <summary>
		/// 装備データ取得.
		/// </summary>
		/// <returns>
		///	装備データ.
		/// </returns>
		//-----------------------------------------
		public EquipmentData GetEquipmentData(){
			return equip_;
		}

		//-----------------------------------------
		/// <summary>
		/// 装備詳細判定を設定.
		/// </summary>
		/// <param name="isEquipDetail">装備詳細判定</param>
		//-----------------------------------------
		public void SetEquipmentDetail(bool isEquipDetail){
			// Affects weapons only, where it picks the status animation instead of the list
			// animation.
			isEquipDetail_ = isEquipDetail;
		}
	
		//-----------------------------------------
		/// <summary>
		/// 装備詳細判定を取得.
		/// </summary>
		/// <returns>
		///	装備詳細判定.
		/// </returns>
		//-----------------------------------------
		public bool IsEquipmentDetail(){
			return isEquipDetail_;
		}

		//-----------------------------------------
		/// <summary>
		/// プレイヤーデータ設定.
		/// </summary>
		/// <param name="player">プレイヤーデータ</param>
		//-----------------------------------------
		public void SetPlayerData(PlayerData player){
			// Changing this destroys and recreates the face icon on the next Update; null removes
			// the face.
			player_ = player;
		}

		//-----------------------------------------
		/// <summary>
		/// プレイヤーデータ取得.
		/// </summary>
		/// <returns>
		///	プレイヤーデータ.
		/// </returns>
		//-----------------------------------------
		public PlayerData GetPlayerData(){
			return player_;
		}

		//-----------------------------------------
		/// <summary>
		/// PlayerのMedal使用判定を設定
		/// </summary>
		/// <param name="isUse">利用判定</param>
		//-----------------------------------------
		public void SetPlayerMedalUse(bool isUse){
			// When on, the medal icon replaces any item icon, unless checkbox mode is also on.
			isPlayerMedalUse_ = isUse;
		}

		//-----------------------------------------
		/// <summary>
		/// PlayerのMedal使用判定を取得.
		/// </summary>
		/// <returns>利用判定</returns>
		//-----------------------------------------
		public bool IsPlayerMedalUse(){
			return isPlayerMedalUse_;
		}

		//-----------------------------------------
		/// <summary>
		/// Playerの友情度を設定
		/// </summary>
		/// <param name="friendshipLevel">Friendship Level</param>
		//-----------------------------------------
		public void SetPlayerFriendshipLevel(FriendshipLevel friendshipLevel){
			// Its ToString() text becomes the medal animation name, so each enum name needs a
			// matching animation in the medal resource.
			playerFriendshipLevel_ = friendshipLevel;
		}
	
		//-----------------------------------------
		/// <summary>
		/// Playerの友情度を取得.
		/// </summary>
		/// <returns>Friendship Level</returns>
		//-----------------------------------------
		public FriendshipLevel GetPlayerFriendshipLevel(){
			return playerFriendshipLevel_;
		}

		//-----------------------------------------
		/// <summary>
		/// チェックボックスの使用判定を設定.
		/// </summary>
		/// <param name="isUse">利用判定</param>
		//-----------------------------------------
		public void SetCheckBoxUse(bool isUse){
			// Checkbox mode shows a checkbox sprite even when the item ID is empty.
			isCheckBoxUse_ = isUse;
		}

		//-----------------------------------------
		/// <summary>
		/// チェックボックスの使用判定を取得.
		/// </summary>
		/// <returns>利用判定</returns>
		//-----------------------------------------
		public bool IsCheckBoxUse(){
			return isCheckBoxUse_;
		}

		//-----------------------------------------
		/// <summary>
		/// チェックボックスのチェック状態を設定.
		/// </summary>
		/// <param name="isChecked">チェック状態</param>
		//-----------------------------------------
		public void SetCheckBoxChecked(bool isChecked){
			// Selects check_01_on or check_01_off. Toggling it rebuilds the whole sprite rather
			// than just switching the animation.
			isCheckBoxChecked_ = isChecked;
		}
	
		//-----------------------------------------
		/// <summary>
		/// チェックボックスのチェック状態を取得.
		/// </summary>
		/// <returns>チェック状態</returns>
		//-----------------------------------------
		public bool IsCheckBoxChecked(){
			return isCheckBoxChecked_;
		}

		//-----------------------------------------
		/// <summary>
		/// 表示座標を設定する.
		/// ※スプライトのみ対象.
		/// </summary>
		/// <param name="pos">表示座標</param>
		//-----------------------------------------
		public void SetPos(Vector3 pos){
			// Also the anchor of the face icon; the hit button uses btnPos_ instead.
			sprPos_ = pos;
		}

		//-----------------------------------------
		/// <summary>
		/// 表示サイズを設定する.
		/// ※スプライトのみ対象.
		/// </summary>
		/// <param name="size">表示サイズ</param>
		//-----------------------------------------
		public void SetSize(Vector2 size){
			// Divided by the resource's pixel size to get the scale; its height also sizes and
			// offsets the face icon.
			sprSize_ = size;
		}

		//-----------------------------------------
		/// <summary>
		/// サブ表示座標を設定する.
		/// ※スプライトのみ対象.
		/// </summary>
		/// <param name="pos">サブ表示座標</param>
		//-----------------------------------------
		public void SetSubPos(Vector3 pos){
			sprSubPos_ = pos;
		}
	
		//-----------------------------------------
		/// <summary>
		/// サブ表示サイズを設定する.
		/// ※スプライトのみ対象.
		/// </summary>
		/// <param name="size">サブ表示サイズ</param>
		//-----------------------------------------
		public void SetSubSize(Vector2 size){
			// Used only when medal mode is on.
			sprSubSize_ = size;
		}
		
		//-----------------------------------------
		/// <summary>
		/// アルファ値を設定する.
		/// ※スプライトのみ対象.
		/// </summary>
		/// <param name="alpha">アルファ値</param>
		//-----------------------------------------
		public void SetAlpha(float alpha){
			// Applied as vertex alpha on every Update, independent of the gray-out color.
			sprAlpha_ = alpha;
		}

		//-----------------------------------------
		/// <summary>
		/// アルファ値を取得する.
		/// </summary>
		/// <returns>
		///	アルファ値.
		/// </returns>
		//-----------------------------------------
		public float GetAlpha(){
			return sprAlpha_;
		}

		//-----------------------------------------
		/// <summary>
		/// ボタン表示座標を設定する.
		/// </summary>
		/// <param name="pos">ボタン表示座標</param>
		//-----------------------------------------
		public void SetButtonPos(Vector3 pos){
			// The hit button is laid out separately from the sprite, so its position and size must
			// be set for it to cover the icon; both start at zero.
			btnPos_ = pos;
		}

		//-----------------------------------------
		/// <summary>
		/// ボタン表示サイズを設定する.
		/// </summary>
		/// <param name="size">ボタン表示サイズ</param>
		//-----------------------------------------
		public void SetButtonSize(Vector2 size){
			btnSize_ = size;
		}

		//-----------------------------------------
		/// <summary>
		/// ボタンのリセット処理.
		/// </summary>
		//-----------------------------------------
		public void ResetButton(){
			if(btnCtrl_ != null)
			{
				// Delegates to the button control; does nothing once the button is destroyed.
				btnCtrl_.Reset();
			}
		}

		//-----------------------------------------
		/// <summary>
		/// ボタンがクリック中か？.
		/// </summary>
		/// <returns>
		///	クリック中か？
		/// </returns>
		//-----------------------------------------
		public bool IsButtonOperating(){
		
			if(btnCtrl_ != null)
			{
				return btnCtrl_.IsOperating();
			}
			return false;
		}

		//-----------------------------------------
		/// <summary>
		/// ボタンが押されたか？.
		/// </summary>
		/// <returns>
		///押されたか？
		/// </returns>
		//-----------------------------------------
		public bool IsButtonDecide(){

			if(btnCtrl_ != null)
			{
				// Returns false after PreDestroy, because btnCtrl_ is null then.
				return btnCtrl_.IsDecide();
			}
			return false;
		}

		//-----------------------------------------
		/// <summary>
		/// ボタンの利用判定を設定する.
		/// </summary>
		/// <param name="isUse">利用判定</param>
		//-----------------------------------------
		public void SetButtonUse(bool isUse){
			// Off by default: until this is set true, the button is neither shown nor accepts
			// input.
			isButtonUse_ = isUse;
		}

		//-----------------------------------------
		/// <summary>
		/// ボタンの利用判定を取得.
		/// </summary>
		/// <returns>
		///	ボタンの利用判定.
		/// </returns>
		//-----------------------------------------
		public bool IsButtonUse(){
			return isButtonUse_;
		}
			
		//==========================================================================
		// プライベート関数.
		//--------------------------------------------------------------------------
		// 通常の初期化処理.
		// ※コンストラクタから呼び出す.
		//--------------------------------------------------------------------------
		private void	Init(GameObject parentObj){
			
			// 単独.
			parentObj_ = parentObj;
			// The item ID and the snapshot ID both start empty and every flag matches its
			// snapshot, so the first Update builds nothing until a setter changes a value.
			layer_					= 0;
			itemID_					= string.Empty;
			equip_					= null;
			isEquipDetail_			= false;
			player_					= null;
			isPlayerMedalUse_		= false;
			playerFriendshipLevel_	= FriendshipLevel.None;
			isCheckBoxUse_			= false;
			isCheckBoxChecked_		= false;

			// 反応照合用.
			iconItemID_				= string.Empty;
			iconEquip_				= null;
			iconIsEquipDetail_		= false;
			iconPlayer_				= null;
			iconIsPlayerMedalUse_	= false;
			iconPlayerFriendshipLevel_	= FriendshipLevel.None;
			iconIsCheckBoxUse_		= false;
			iconIsCheckBoxChecked_	= false;

			// 表示オブジェクト.
			btnCtrl_				= null;
			isButtonUse_			= false;
			spr_					= null;
			faceIconDispObj_		= null;
			face_					= null;
			// trsBuf_ is a struct field, so Clear updates it in place; it sets scale to one to
			// match a new Transform.
			trsBuf_.Clear();

			// 管理データ ※leftPos基準.
			sprPos_					= Vector3.zero;
			// With zero size, any sprite created is scaled to zero and stays invisible until
			// SetSize is called.
			sprSize_				= Vector2.zero;
			sprSubPos_				= Vector3.zero;
			sprSubSize_				= Vector2.zero;
			sprAlpha_				= 1.0f;
			btnPos_					= Vector3.zero;
			btnSize_				= Vector2.zero;

			// ボタン生成.
			CreateButton();
		}

		//--------------------------------------------------------------------------
		// 終了処理.
		//--------------------------------------------------------------------------
		private void	Term(){

			// 破棄.
			DestroyFaceIcon();
			DestroySprite();
			DestroyButton();
		}

		//--------------------------------------------------------------------------
		// ボタン生成.
		//--------------------------------------------------------------------------
		private void	CreateButton(){
		
			// 総インデックスを加算.
			int	 index = totalIndex_++;

			// ビルド情報を演算.
			string name = g_btnInfoList[0].name_ + "_" + index;
			// The shared template is cloned so that renaming does not alter g_btnInfoList;
			// successive icons get names such as WinSSII_0 and WinSSII_1.
			UIEmptyButtonBuildInfo info = g_btnInfoList[0].Clone();
			info.name_ = name;
			
			// 生成.
			UIMng.GetInstance().AddEmptyButton(info);
			// The control is found again by the unique name just registered; the cast assumes that
			// name resolves to a UIEmptyButtonCtrl.
			btnCtrl_ = (UIEmptyButtonCtrl)UIMng.GetInstance().SearchControlByName(name);

		}

		//--------------------------------------------------------------------------
		// ボタン破棄.
		//--------------------------------------------------------------------------
		private void	DestroyButton(){
			if(btnCtrl_ != null)
			{
				// 削除.
				UIMng.GetInstance().DeleteControl(btnCtrl_);
				// Cleared so that later queries and Update skip the deleted control.
				btnCtrl_ = null;
			}
		}

		//--------------------------------------------------------------------------
		// ボタン表示設定.
		//--------------------------------------------------------------------------
		private void SetupButtonDisp(){
			
			// コントロールクラス取得.
			UIEmptyButtonCtrl	ctrl = btnCtrl_;
			if(ctrl == null)
			{
				return;
			}
	
			// 共通設定
			// (1)利用可能判定:ON.
			// (2)表示判定.
			// (3)入力判定.
			// (4)描画プライオリティ.
			// (5)座標設定.
			// (6)サイズ設定.
			ctrl.SetEnable(true);
			// The button is enabled every frame. It is shown only when both the part and the use
			// flag are on, and takes input only when both the operate flag and the use flag are
			// on.
			ctrl.SetDisp(isDisp_ && isButtonUse_);
			ctrl.SetInput(isOperate_ && isButtonUse_);
			ctrl.SetLayer(layer_);
			ctrl.SetPos(btnPos_);
			ctrl.SetSize(btnSize_);
		}
		
		//--------------------------------------------------------------------------
		// スプライト生成.
		//--------------------------------------------------------------------------
		private void	CreateSprite(){
		
			// 存在する場合は削除.
			DestroySprite();

			// スプライト生成.
			spr_ = new Sprite(layer_);
			solritor.Debug.Assert(spr_ != null);
		}

		//--------------------------------------------------------------------------
		// スプライト破棄.
		//--------------------------------------------------------------------------
		private void	DestroySprite(){
			if(spr_ != null)
			{
				// The sprite is detached from the parent before its PreDestroy runs.
				spr_.SetParentGameObject(null);
				spr_.PreDestroy();
				spr_ = null;
			}
		}

		//--------------------------------------------------------------------------
		// スプライト表示設定.
		//--------------------------------------------------------------------------
		private void SetupSpriteDisp(){
			
			// リソース再設定の確認.
			if(		itemID_					!= iconItemID_ 
				||	equip_					!= iconEquip_ 
				||	isEquipDetail_			!= iconIsEquipDetail_ 
				||	isPlayerMedalUse_		!= iconIsPlayerMedalUse_
				||	playerFriendshipLevel_	!= iconPlayerFriendshipLevel_
				||	isCheckBoxUse_			!= iconIsCheckBoxUse_
				||	isCheckBoxChecked_		!= iconIsCheckBoxChecked_)
			{

				// 破棄.
				DestroySprite();
				
				// リソース生成
				// ※存在するアイテムは生成する.
				// ※存在しないアイテムならば何も表示しない（生成もしない）.
				if(isCheckBoxUse_ || isPlayerMedalUse_ || string.IsNullOrEmpty(itemID_) == false)
				{
					
					// 生成.
					CreateSprite();

					// チェックボックスルートの場合．
					if(isCheckBoxUse_)
					{
						// Checkbox mode is tested first, so it overrides medal and item icons;
						// both checkbox states come from the shared button resource.
						spr_.Load("common/button_01.uss", string.Empty);
						// Changing only the checked flag still triggers a full rebuild through the
						// snapshot check, which destroys and reloads this sprite.
						spr_.SetAnimNo(isCheckBoxChecked_ ? "check_01_on" : "check_01_off");
					}
					// Player所有の勲章
					else if(isPlayerMedalUse_)
					{
						// Medal mode is reached only when checkbox mode is off. Its animation name
						// is the friendship level's enum name, so FriendshipLevel.None selects an
						// animation named None.
						spr_.Load("friend_icon/friend_icon.uss", string.Empty);
						spr_.SetAnimNo(playerFriendshipLevel_.ToString());
					}
					// リソース名情報を準備.
					else if(string.IsNullOrEmpty(itemID_) == false)
					{

						// 装備
						if(EquipmentData.IsValidID(itemID_))
						{

							// 装備データからアイテムを準備.
							EquipmentData equip = equip_;
							// Without supplied equipment data, a temporary object is built from
							// the ID with an empty second argument. It serves only this load and
							// is not stored in equip_, so the snapshot still sees null.
							if(equip == null)
							{
								equip = new EquipmentData(itemID_, string.Empty);
								solritor.Debug.Assert(equip != null);
							}

							// リソースのパス先ベース
							string resPathBase;
							// The debug config switches weapon and shield resources to a different
							// base folder; armor always uses the shared armor atlas.
							if(DebugConfigService.GetConfig().AvatarAtlas)
							{	// デバッグ
								resPathBase = "avatar_prefabs/";
							}
							else
							{
								resPathBase = "equipment/";
							}
							
							// 武器.
							if(equip.IsWeapon())
							{
								// Weapons and shields load a per-item resource; both arguments
								// come from the same base plus ResourceName, for example
								// equipment/<name>.uss and equipment/<name>.
								spr_.Load(
									resPathBase + equip.ResourceName + ".uss"
									,resPathBase + equip.ResourceName);
								
								// Only weapons react to the detail flag, which chooses between the
								// status and list animations.
								if(isEquipDetail_)
								{
									spr_.SetAnimNo("status");
								}
								else
								{
									spr_.SetAnimNo("list");
								}
							}
							// 盾.
							else if(equip.IsShield())
							{
								spr_.Load(
									resPathBase + equip.ResourceName + ".uss"
									,resPathBase + equip.ResourceName);
								spr_.SetAnimNo("shield");
							}
							// 防具.
							else if(equip.IsArmor())
							{
								// Armor shares one atlas and uses ResourceName as the animation
								// name. Equipment that is none of weapon, shield or armor gets a
								// sprite with nothing loaded.
								spr_.Load("armor_icon/armor_icon.uss", string.Empty);
								spr_.SetAnimNo(equip.ResourceName);
							}
						}
						// 消費アイテム
						else if(ConsumableItemData.IsValidID(itemID_))
						{
							spr_.Load("consumable_icon/consumable_icon_01.uss", string.Empty);
							// The animation name is the ID with its first 11 characters removed,
							// so a consumable ID must be at least 11 characters long or Substring
							// throws.
							spr_.SetAnimNo(itemID_.Substring(11));
						}
						// 素材アイテム
						else if(IngredientItemData.IsValidID(itemID_))
						{
							spr_.Load("ing_icon/ing_icon.uss", string.Empty);
							// Ingredient, enemy and stamp icons use the full ID as the animation
							// name in their atlas.
							spr_.SetAnimNo(itemID_);
						}
						//敵キャラ
						else if(EnemyData.IsValidID(itemID_))
						{
							spr_.Load("enemy_icon/enemy_icon.uss", string.Empty);
							spr_.SetAnimNo(itemID_);
						}
						//"i"
						else if(itemID_ == "info")
						{
							// The fixed IDs info, nores, question, star and clear are matched
							// exactly; info, nores and question share one atlas with different
							// animations.
							spr_.Load("info_icon/info_icon.uss", string.Empty);
							spr_.SetAnimNo("info_icon");
						}
						//"-"
						else if(itemID_ == "nores")
						{
							spr_.Load("info_icon/info_icon.uss", string.Empty);
							spr_.SetAnimNo("question_icon");
						}
						//"?"
						else if(itemID_ == "question")
						{
							spr_.Load("info_icon/info_icon.uss", string.Empty);
							spr_.SetAnimNo("question_icon_02");
						}
						//"星"
						else if(itemID_ == "star")
						{
							spr_.Load("star_icon/star_icon.uss", string.Empty);
							spr_.SetAnimNo("star_icon");
						}
						//"クリア"
						else if(itemID_ == "clear")
						{
							spr_.Load("result/clear_icon.uss", string.Empty);
							spr_.SetAnimNo("clear_icon");
						}
						//称号
						else if(StampData.IsValidID(itemID_))
						{
							// Stamp IDs are tested after the fixed IDs, so a fixed ID always wins
							// over StampData.IsValidID. An ID that matches no branch still leaves
							// an empty sprite created.
							spr_.Load("stamp/anim_stamp.uss", string.Empty);
							spr_.SetAnimNo(itemID_);
						}
					}
					
					// 親設定.
					if(parentObj_ != null)
					{
						// Without a parent object, the sprite stays unparented.
						spr_.SetParentGameObject(parentObj_);
					}
					
					// ルート名変更
					GameObject root = spr_.FindGameObject("root");
					// The loaded sprite's root child, if any, is renamed to root_icon.
					if(root != null)
					{
						root.name = "root_icon";
					}
					
					// 評価フラグ設定.
					spr_.SetEvalAttributeFlags(Sprite.AttrFlag.None);
				}
				
				// 反映.
				iconItemID_				= itemID_;
				// The snapshot is updated even when no sprite was created, so an empty ID is not
				// re-evaluated every frame; only a later change to one of these seven values
				// rebuilds again.
				iconEquip_				= equip_;
				iconIsEquipDetail_		= isEquipDetail_;
				iconIsPlayerMedalUse_	= isPlayerMedalUse_;
				iconPlayerFriendshipLevel_	= playerFriendshipLevel_;
				iconIsCheckBoxUse_		= isCheckBoxUse_;
				iconIsCheckBoxChecked_	= isCheckBoxChecked_;
			}
			
			// それぞれに反映.
			if(spr_ != null)
			{
				
				// 共通設定.
				Vector3		pos = Vector3.zero;
				// Rotation is always zero; only position and scale vary by branch. A sprite that
				// reaches no branch keeps position zero and scale one.
				Vector3		rot = Vector3.zero;
				Vector3		scale = Vector3.one;
				
				// チェックボックス
				if(isCheckBoxUse_)
				{
					// Example: sprSize_ 48x48 over the 96-pixel checkbox resource gives scale 0.5,
					// placed at sprPos_.
					pos = sprPos_;
					scale = new Vector3(sprSize_.x / CHKBOX_ICON_RES_SIZE_X, sprSize_.y / CHKBOX_ICON_RES_SIZE_Y, 1.0f);
				}
				// メダル
				else if(isPlayerMedalUse_)
				{
					// The medal is placed from the sub rectangle, shifted by 45% of its size
					// (negative in x, positive in y): sub position (100,200,0) with sub size
					// (40,40) gives (82,218,0) and scale 40/96, about 0.42.
					pos = new Vector3(sprSubPos_.x + sprSubSize_.x*(-0.45f), sprSubPos_.y + sprSubSize_.y*(0.45f), sprSubPos_.z);
					scale = new Vector3(sprSubSize_.x / MEDAL_ICON_RES_SIZE_X, sprSubSize_.y / MEDAL_ICON_RES_SIZE_Y, 1.0f);
				}
				// リソース名情報を準備.
				else if(string.IsNullOrEmpty(itemID_) == false)
				{
					
					// 装備.
					if(EquipmentData.IsValidID(itemID_))
					{
						// Layout decides weapon and shield from the ID alone through the static
						// checks, not from equip_, so the scale does not depend on the equipment
						// data.
						if(EquipmentData.IsWeapon(itemID_))
						{
							pos = sprPos_;
							scale = new Vector3(sprSize_.x / EQUIP_ICON_RES_SIZE_X, sprSize_.y / EQUIP_ICON_RES_SIZE_Y, 1.0f);
						}
						else if(EquipmentData.IsShield(itemID_))
						{
							pos = sprPos_;
							scale = new Vector3(sprSize_.x / EQUIP_ICON_RES_SIZE_X, sprSize_.y / EQUIP_ICON_RES_SIZE_Y, 1.0f);
						}
						else
						{
							pos = sprPos_;
							// Everything else under an equipment ID is scaled down to 90%: a 96x96
							// request gives 0.9 instead of 1.0.
							scale = new Vector3(sprSize_.x / EQUIP_ICON_RES_SIZE_X * 0.9f, sprSize_.y / EQUIP_ICON_RES_SIZE_Y * 0.9f, 1.0f);
						}
					}
					// 消費アイテム.
					else if(ConsumableItemData.IsValidID(itemID_))
					{
						pos = sprPos_;
						scale = new Vector3(sprSize_.x / CONS_ICON_RES_SIZE_X, sprSize_.y / CONS_ICON_RES_SIZE_Y, 1.0f);
					}
					// 素材アイテム.
					else if(IngredientItemData.IsValidID(itemID_))
					{
						pos = sprPos_;
						scale = new Vector3(sprSize_.x / ING_ICON_RES_SIZE_X, sprSize_.y / ING_ICON_RES_SIZE_Y, 1.0f);
					}
					//敵キャラ
					else if(EnemyData.IsValidID(itemID_))
					{
						pos = sprPos_;
						scale = new Vector3(sprSize_.x / ENEMY_ICON_RES_SIZE_X, sprSize_.y / ENEMY_ICON_RES_SIZE_Y, 1.0f);
					}
					//"i"
					else if(itemID_ == "info")
					{
						pos = sprPos_;
						scale = new Vector3(sprSize_.x / INFO_ICON_RES_SIZE_X, sprSize_.y / INFO_ICON_RES_SIZE_Y, 1.0f);
					}
					//"-"
					else if(itemID_ == "nores")
					{
						pos = sprPos_;
						scale = new Vector3(sprSize_.x / NORES_ICON_RES_SIZE_X, sprSize_.y / NORES_ICON_RES_SIZE_Y, 1.0f);
					}
					//"?"
					else if(itemID_ == "question")
					{
						pos = sprPos_;
						scale = new Vector3(sprSize_.x / QMARK_ICON_RES_SIZE_X, sprSize_.y / QMARK_ICON_RES_SIZE_Y, 1.0f);
					}
					//"星"
					else if(itemID_ == "star")
					{
						pos = sprPos_;
						scale = new Vector3(sprSize_.x / STAR_ICON_RES_SIZE_X, sprSize_.y / STAR_ICON_RES_SIZE_Y, 1.0f);
					}
					//"クリア"
					else if(itemID_ == "clear")
					{
						pos = sprPos_;
						// Clear uses its 64-pixel size, so a 48x48 request gives 0.75.
						scale = new Vector3(sprSize_.x / CLEAR_ICON_RES_SIZE_X, sprSize_.y / CLEAR_ICON_RES_SIZE_Y, 1.0f);
					}
					//称号.
					else if(StampData.IsValidID(itemID_))
					{
						pos = sprPos_;
						// Stamp scale uses 128x64, so a 64x32 request keeps its proportions at
						// 0.5.
						scale = new Vector3(sprSize_.x / STAMP_ICON_RES_SIZE_X, sprSize_.y / STAMP_ICON_RES_SIZE_Y, 1.0f);
					}
				}

				// 反映
				spr_.SetDisp(isDisp_);
				spr_.SetPos(pos);
				spr_.SetRot(rot);
				spr_.SetScale(scale);
				// Gray-out swaps the vertex color for the game's gray color; alpha is applied by
				// its own call after the color.
				spr_.SetVertexColor(isGrayOut_ ? GameConst.GRAY_OUT_COLOR : Color.white);
				spr_.SetVertexAlpha(sprAlpha_);
				// The sprite's own Update runs last, after all of this frame's values are set.
				spr_.Update();
			}
		}

		//--------------------------------------------------------------------------
		// 顔アイコン生成.
		//--------------------------------------------------------------------------
		private void	CreateFaceIcon(){

			// 存在する場合は削除.
			DestroyFaceIcon();

			// 表示オブジェクト生成.
			faceIconDispObj_ = new DispObject();
			solritor.Debug.Assert(faceIconDispObj_ != null);
			
			// ゲームオブジェクト生成.
			GameObject gameObject = new GameObject();
			solritor.Debug.Assert(gameObject != null);
			gameObject.name = "ShopStockItemIcon_FaceIcon_";
			faceIconDispObj_.SetGameObject(gameObject);
			faceIconDispObj_.SetTransform(gameObject.transform);
			if(parentObj_ != null)
			{
				// worldPositionStays false keeps the new object's local transform at its defaults
				// under the parent, matching the cleared trsBuf_ values.
				faceIconDispObj_.GetTransform().SetParent(parentObj_.transform, false);
			}

			// 顔生成.
			face_ = new AvatarFacePrefab(null, gameObject, null, null);
			solritor.Debug.Assert(face_ != null);
		}

		//--------------------------------------------------------------------------
		// 顔アイコン破棄.
		//--------------------------------------------------------------------------
		private void	DestroyFaceIcon(){

			// 顔.
			if(face_ != null)
			{
				// The face is released before its host GameObject is destroyed.
				face_.PreDestroy();
				face_ = null;
			}
			
			// 表示オブジェクト.
			if(faceIconDispObj_ != null)
			{
				GameObject gameObject = faceIconDispObj_.GetGameObject();
				if(gameObject != null)
				{
					// Unity defers GameObject.Destroy to the end of the frame; the reference here
					// is dropped at once.
					GameObject.Destroy(gameObject);
					faceIconDispObj_.SetGameObject(null);
				}
				faceIconDispObj_ = null;
			}
		}

		//--------------------------------------------------------------------------
		// 顔アイコン表示設定.
		//--------------------------------------------------------------------------
		private void	SetupFaceIconDisp(){

			// リソース再設定の確認.
			if(player_ != iconPlayer_)
			{

				// 破棄.
				DestroyFaceIcon();
				
				// リソース生成
				// ※存在するプレイヤーデータならば生成する.
				// ※存在しなければ何も表示しない（生成もしない）.
				if(player_ != null)
				{
					// 生成.
					CreateFaceIcon();
				}

				// 初期化.
				trsBuf_.Clear();
			
				// 反映.
				iconPlayer_ = player_;
			}
			
			// それぞれに反映.
			if(faceIconDispObj_ != null)
			{
				// 共通設定.
				float		scale = sprSize_.y / FACE_ICON_RES_SIZE_Y * FACE_ICON_SCALE;
				// The face sits below the sprite position by half its scaled height: with
				// sprSize_.y 96, the scale is 96/96*0.8 = 0.8 and y is sprPos_.y - 38.4.
				Vector3		pos = new Vector3(
					sprPos_.x,
					sprPos_.y + sprSize_.y * -0.5f * FACE_ICON_SCALE,
					sprPos_.z
				);
				Vector3		rot = Vector3.zero;
				Vector3		scl = new Vector3(scale, scale, 1.0f);

				// 反映（変化があった場合のみ）.
				Transform trs = faceIconDispObj_.GetTransform();
				// Each transform part is written only when it differs from the cached value. On a
				// rebuild the cache is reset to a new object's default transform, so skipped
				// writes still leave the correct values.
				if(pos != trsBuf_.pos)
				{
					trs.localPosition = pos;
					trsBuf_.pos = pos;
				}
				if(rot != trsBuf_.rot)
				{
					trs.localEulerAngles = rot;
					trsBuf_.rot = rot;
				}
				if(scl != trsBuf_.scale)
				{
					trs.localScale = scl;
					trsBuf_.scale = scl;
				}
			}
			// The face follows SetPos and SetSize, because its position and scale come from the
			// same sprPos_ and sprSize_ as the item sprite.
			if(face_ != null)
			{
				// 最新情報に更新.
				if(player_ != null)
				{
					// Face data is pushed every frame, so changes inside the same PlayerData
					// object show up without rebuilding the icon.
					face_.SetFaceData(player_.FaceData);
				}
				
				// 顔側で表示判定既に反映済みの場合あるので再反映.
				face_.SetDisp(isDisp_);
				// The face's own Update runs after its data and visibility are set.
				face_.Update();
			}
		}

		//TRSバッファ構造体.
		private struct TRSBuf{
			/// <summary>
			/// Clear sets zero position, zero rotation and unit scale, the same as a fresh
			/// Transform.
			/// </summary>
			public Vector3 pos;
			public Vector3 rot;
			public Vector3 scale;
			//----------------------------------------------
			// 初期化.
			//----------------------------------------------
			public void Clear(){
				pos		= Vector3.zero;
				rot		= Vector3.zero;
				scale	= Vector3.one;
			}
		};
	};

	//-----------------------------------------
	/// <summary>
	/// ショップ在庫アイテムラジオボタンクラス.
	/// </summary>
	//-----------------------------------------
	public class ShopStockItemRadioButton : ShopPartsBase{
		
		//-----------------------------------------
		/// <summary>
		/// 内部ボタンID番号.
		/// </summary>
		//-----------------------------------------
		public enum BTN_ID : int{
			/// <summary>
			/// NUM is not a button: it is the count used to size btnInfoes_ and to bound every
			/// loop. Each real ID also indexes g_winInfoList, so that list needs one entry per ID
			/// in the same order.
			/// </summary>
			DECIDE = 0,																		// 決定ボタン.
			NUM
		}
		
		//-----------------------------------------
		/// <summary>
		/// ボタン情報構造体.
		/// </summary>
		//-----------------------------------------
		struct BtnInfo{
			/// <summary>
			/// These per-button flags are combined with the part-wide flags in SetupButtonDisp;
			/// isPress and isChecked both force the on animation.
			/// </summary>
			public bool						isDisp;											// 表示状態.
			public bool						isOperate;										// 操作可能状態.
			public bool						isPress;										// 押下状態.
			public bool						isChecked;										// チェック状態.
			public UIWindowButtonCtrl		btnCtrl;										// ウインドウボタンコントロールクラス.
			/// <summary>
			/// The ratios are multiplied by the base display size; see GetButtonSuitableDispPos.
			/// </summary>
			public Vector2					posRatio;										// 表示座標比率.
			public Vector2					sizeRatio;										// 表示サイズ比率.
			//----------------------------------------------
			// 初期化.
			//----------------------------------------------
			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress){
				// isChecked starts false and the ratios start at zero, so a button has zero size
				// until SetButtonSizeRatio and SetDispSize are called.
				isDisp		= _isDisp;
				isOperate	= _isOperate;
				isPress		= _isPress;
				isChecked	= false;
				btnCtrl		= null;
				posRatio	= Vector2.zero;
				sizeRatio	= Vector2.zero;
			}
		};
	
		/// <summary>
		/// Null after PreDestroy; every public setter and query checks it and then does nothing or
		/// returns false.
		/// </summary>
		private BtnInfo[] btnInfoes_;								// 内部ボタン情報.
		private	Vector3		baseDispPos_;							// 基準表示座標.
		private	Vector2		baseDispSize_;							// 基準表示サイズ.
		private	float		dispRangeZ_;							// 表示範囲Z.
			
		/// <summary>
		/// One template per BTN_ID: its name is cloned with an index suffix for each instance, and
		/// its animation numbers are reused on every Update.
		/// </summary>
		private	static	UIWindowButtonBuildInfo[]		g_winInfoList = new UIWindowButtonBuildInfo[]{
			new UIWindowButtonBuildInfo	("WinSSIRBDec",		Vector3.zero,	Vector2.zero,	GameConst.CommonRadioButtonUvs, false,	0, 1, 0,	"common/button_01", string.Empty),
		};
		
		/// <summary>
		/// Separate from the icon class's counter, but likewise shared by all instances and never
		/// reset.
		/// </summary>
		private	static	int				totalIndex_ = 0;									// 総インデックス.
	
		//-----------------------------------------
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="parentObj">親のゲームオブジェクト</param>
		//-----------------------------------------
		public ShopStockItemRadioButton(GameObject parentObj){
			Init(parentObj);
		}
		
		//-----------------------------------------
		/// <summary>
		/// 解放前処理（デストラクタで実行できないことを行う）.
		/// </summary>
		//-----------------------------------------
		public void PreDestroy(){
			Term();
		}

		//-----------------------------------------
		/// <summary>
		/// 更新処理.
		/// </summary>
		//-----------------------------------------
		public void Update(){
			// Refreshes only the layout and state of the buttons; this part has no sprite of its
			// own.
			SetupButtonDisp();
		}
		
		//-----------------------------------------
		/// <summary>
		/// UIの利用判定を設定.
		/// ※ボタンの矩形エリアがエディットボックスのキャレット点滅操作のためのフォーカスをかすめ取るのを防ぐために.
		/// </summary>
		/// <param name="isUIEnable">利用判定</param>
		//-----------------------------------------
		public void SetUIEnable(bool isUIEnable){

			if(btnInfoes_ != null)
			{
				for(int i=0; i<(int)ShopStockItemRadioButton.BTN_ID.NUM; i++)
				{
					// コントロールクラス取得.
					UIWindowButtonCtrl ctrl = btnInfoes_[i].btnCtrl;
		
					if(ctrl != null)
					{
						// SetupButtonDisp enables every control again, so a false set here lasts
						// only until the next Update.
						ctrl.SetEnable(isUIEnable);
					}
				}
			}
		}

		//-----------------------------------------
		/// <summary>
		/// 表示非表示設定.
		/// </summary>
		/// <param name="isDisp">表示判定</param>
		//-----------------------------------------
		public override void SetDisp(bool isDisp){
			SetDisp(isDisp, false);
		}
		
		//-----------------------------------------
		/// <summary>
		/// 表示非表示設定.
		/// </summary>
		/// <param name="isDisp">表示判定</param>
		/// <param name="isImmediately">即時反映させるか？</param>
		//-----------------------------------------
		public override void SetDisp(bool isDisp, bool isImmediately){
			
			// 表示判定更新.
			isDisp_ = isDisp;
		
			// ボタンのアクティブ化
			if(btnInfoes_ != null)
			{
				for(int i=0; i<(int)ShopStockItemRadioButton.BTN_ID.NUM; i++)
				{
					// コントロールクラス取得.
					UIWindowButtonCtrl ctrl = btnInfoes_[i].btnCtrl;
		
					if(ctrl != null)
					{
						// The stored isDisp_ is also combined with each button's own flag on the
						// next Update.
						ctrl.SetDisp(isDisp_, isImmediately);
					}
				}
			}
		}

		//-----------------------------------------
		/// <summary>
		/// 操作状態か？.
		/// </summary>
		/// <returns>
		/// 操作判定.
		/// </returns>
		//-----------------------------------------
		public bool IsOperating(){
			// 全ボタンのコントロールクラスをループして取得し確認.
			if(btnInfoes_ != null)
			{
				for(int i=0; i<(int)ShopStockItemRadioButton.BTN_ID.NUM; i++)
				{
					// コントロールクラス取得.
					UIWindowButtonCtrl ctrl = btnInfoes_[i].btnCtrl;
		
					// True if any button is being operated; false when all controls are gone.
					if(ctrl != null && ctrl.IsOperating())
					{
						return true;
					}
				}
			}
			return false;
		}
	
		//-----------------------------------------
		/// <summary>
		/// 全ボタンのリセット処理.
		/// </summary>
		//-----------------------------------------
		public void ResetAllButton(){
			// 全ボタンのコントロールクラスをループして実行.
			if(btnInfoes_ != null)
			{
				for(int i=0; i<(int)ShopStockItemRadioButton.BTN_ID.NUM; i++)
				{
					// コントロールクラス取得.
					UIWindowButtonCtrl ctrl = btnInfoes_[i].btnCtrl;
		
					if(ctrl != null)
					{
						ctrl.Reset();
					}
				}
			}
		}

		//-----------------------------------------
		/// <summary>
		/// ボタンの表示状態を設定.
		/// </summary>
		/// <param name="id">ボタンID</param>
		/// <param name="isDisp">表示状態</param>
		//-----------------------------------------
		public void SetButtonDisp(ShopStockItemRadioButton.BTN_ID id, bool isDisp){
			if(btnInfoes_ != null)
			{
				// An id outside BTN_ID's real range, including NUM, fails the array index.
				btnInfoes_[(int)id].isDisp = isDisp;
			}
		}

		//-----------------------------------------
		/// <summary>
		/// ボタンの操作状態を設定.
		/// </summary>
		/// <param name="id">ボタンID</param>
		/// <param name="isOperate">操作状態</param>
		//-----------------------------------------
		public void SetButtonOperate(ShopStockItemRadioButton.BTN_ID id, bool isOperate){
			if(btnInfoes_ != null)
			{
				btnInfoes_[(int)id].isOperate = isOperate;
			}
		}

		//-----------------------------------------
		/// <summary>
		/// ボタンの押下状態を設定.
		/// </summary>
		/// <param name="id">ボタンID</param>
		/// <param name="isPress">押下状態</param>
		//-----------------------------------------
		public void SetButtonPress(ShopStockItemRadioButton.BTN_ID id, bool isPress){
			if(btnInfoes_ != null)
			{
				btnInfoes_[(int)id].isPress = isPress;
			}
		}
		
		//-----------------------------------------
		/// <summary>
		/// ボタンのチェック状態を設定.
		/// </summary>
		/// <param name="id">ボタンID</param>
		/// <param name="isChecked">チェック状態</param>
		//-----------------------------------------
		public void SetButtonChecked(ShopStockItemRadioButton.BTN_ID id, bool isChecked){
			if(btnInfoes_ != null)
			{
				// A checked button keeps its on animation even when it is not focused or pressed.
				btnInfoes_[(int)id].isChecked = isChecked;
			}
		}
		
		//-----------------------------------------
		/// <summary>
		/// ボタンが押されたか？.
		/// </summary>
		/// <param name="id">ボタンID</param>
		/// <returns>
		///押されたか？
		/// </returns>
		//-----------------------------------------
		public bool IsButtonDecide(ShopStockItemRadioButton.BTN_ID id){
			
			// 指定ボタンのコントロールクラスを取得し確認.
			if(btnInfoes_ != null)
			{
				// コントロールクラス取得.
				UIWindowButtonCtrl ctrl = btnInfoes_[(int)id].btnCtrl;
	
				// 押されたか？.
				if(ctrl != null && ctrl.IsDecide())
				{
					return true;
				}
			}
			return false;
		}

		//-----------------------------------------
		/// <summary>
		/// ボタンの表示座標比率を設定する.
		/// </summary>
		/// <param name="id">ボタンID</param>
		/// <param name="posRatio">座標比率</param>
		//-----------------------------------------
		public void SetButtonPosRatio(ShopStockItemRadioButton.BTN_ID id, Vector2 posRatio){
			if(btnInfoes_ != null)
			{
				btnInfoes_[(int)id].posRatio = posRatio;
			}
		}

		//-----------------------------------------
		/// <summary>
		/// ボタンの表示サイズ比率を設定する.
		/// ※基準Yサイズからの倍率.
		/// </summary>
		/// <param name="id">ボタンID</param>
		/// <param name="sizeRatio">サイズ比率</param>
		//-----------------------------------------
		public void SetButtonSizeRatio(ShopStockItemRadioButton.BTN_ID id, Vector2 sizeRatio){
			if(btnInfoes_ != null)
			{
				btnInfoes_[(int)id].sizeRatio = sizeRatio;
			}
		}
		
		//==========================================================================
		// プライベート関数.
		//--------------------------------------------------------------------------
		// 通常の初期化処理.
		// ※コンストラクタから呼び出す.
		//--------------------------------------------------------------------------
		private void	Init(GameObject parentObj){
			// isDisp_ starts false, so the buttons stay hidden until SetDisp(true) is called.
			isDisp_				= false;
			baseDispPos_		= Vector3.zero;
			baseDispSize_		= Vector2.zero;
			dispRangeZ_			= 0.0f;
			
			// ビルド情報リストを登録.
			UIMng.GetInstance().AddWindowButtonList(g_winInfoList);
			
			// 内部ボタン.
			btnInfoes_ = new ShopStockItemRadioButton.BtnInfo[(int)ShopStockItemRadioButton.BTN_ID.NUM];
			solritor.Debug.Assert(btnInfoes_ != null);
			for(int i=0; i<(int)ShopStockItemRadioButton.BTN_ID.NUM; i++)
			{
				// 初期化.
				btnInfoes_[i] = new ShopStockItemRadioButton.BtnInfo(true, true, false);
				
				// 総インデックスを加算.
				int	 index = totalIndex_++;

				// ビルド情報を演算.
				UIWindowButtonBuildInfo info = g_winInfoList[i].Clone();
				// Names such as WinSSIRBDec_0 are unique per button because the static counter
				// advances for each one.
				info.name_ = g_winInfoList[i].name_ + "_" + index;
				
				// 生成.
				UIMng.GetInstance().AddWindowButton(info);
				// The control is looked up by the name just registered; the cast assumes a
				// UIWindowButtonCtrl.
				UIWindowButtonCtrl ctrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(info.name_);
				btnInfoes_[i].btnCtrl = ctrl;
					
				// 親設定.
				if(parentObj != null)
				{
					if(ctrl != null)
					{
						// Parenting is skipped without error when either the parent or the control
						// is missing.
						ctrl.SetParentGameObject(parentObj);
					}
				}

			}
		}
		
		//--------------------------------------------------------------------------
		// 終了処理.
		//--------------------------------------------------------------------------
		private void	Term(){
			
			// 内部ボタン.
			if(btnInfoes_ != null)
			{
				// Controls are removed from the last ID down to the first, each detached from its
				// parent before deletion.
				for(int i=(int)ShopStockItemRadioButton.BTN_ID.NUM-1; i>=0; i--)
				{
					if(btnInfoes_[i].btnCtrl != null)
					{
						// 親をnull.
						btnInfoes_[i].btnCtrl.SetParentGameObject(null);
						
						// 削除.
						UIMng.GetInstance().DeleteControl(btnInfoes_[i].btnCtrl);
						btnInfoes_[i].btnCtrl = null;
					}
				}
				// Nulling the array turns all later calls into no-ops.
				btnInfoes_ = null;
			}
		}

		//--------------------------------------------------------------------------
		// 現在に適したボタン表示座標を取得.
		//--------------------------------------------------------------------------
		private Vector3 GetButtonSuitableDispPos(ShopStockItemRadioButton.BTN_ID id){
			Vector3 pos;
			
			// Example: base position (0,0,10), base size (200,100), ratio (0.5,-0.25) and Z range
			// 4 give (100,-25,12); z always lands at the middle of the range, whatever the button.
			pos.x = baseDispPos_.x + baseDispSize_.x*btnInfoes_[(int)id].posRatio.x;
			pos.y = baseDispPos_.y + baseDispSize_.y*btnInfoes_[(int)id].posRatio.y;
			pos.z = baseDispPos_.z + dispRangeZ_*0.5f;
			
			return pos;
		}
		//--------------------------------------------------------------------------
		// 現在に適したボタン表示サイズを取得.
		//--------------------------------------------------------------------------
		private Vector2 GetButtonSuitableDispSize(ShopStockItemRadioButton.BTN_ID id){
			Vector2 size;
			
			// The button is square and sized from the height only: base height 100 with ratio y
			// 0.4 gives 40x40, and ratio x is ignored.
			size.y = baseDispSize_.y*btnInfoes_[(int)id].sizeRatio.y;
			size.x = size.y;
			
			return size;
		}

		//--------------------------------------------------------------------------
		// 基準表示座標を設定する.
		//--------------------------------------------------------------------------
		public void SetDispPos(Vector3 dispPos){
			baseDispPos_ = dispPos;
		}

		//--------------------------------------------------------------------------
		// 基準表示サイズを設定する.
		//--------------------------------------------------------------------------
		public void SetDispSize(Vector2 dispSize){
			baseDispSize_ = dispSize;
		}

		//--------------------------------------------------------------------------
		// 基準表示Z範囲.
		//--------------------------------------------------------------------------
		public void SetDispRangeZ(float dispRangeZ){
			dispRangeZ_ = dispRangeZ;
		}
		
		//--------------------------------------------------------------------------
		// ボタン表示設定.
		//--------------------------------------------------------------------------
		private void SetupButtonDisp(){
			
			if(btnInfoes_ == null)
			{
				return;
			}
			
			// ボタン更新.
			for(int i=0; i<(int)ShopStockItemRadioButton.BTN_ID.NUM; i++)
			{
				// コントロールクラス取得.
				UIWindowButtonCtrl ctrl = btnInfoes_[i].btnCtrl;
				// A missing control ends the whole update with return, so any buttons after it are
				// not updated either.
				if(ctrl == null)
				{
					return;
				}
			
				// フラグ名簡略化.
				bool	isDisp		= (isDisp_ && btnInfoes_[i].isDisp);
				bool	isOperate	= (isOperate_ && btnInfoes_[i].isOperate);
				// A button counts as on when UIMng's focused control is this one, or when the
				// caller marked it pressed.
				bool	isOn		= (UIMng.GetInstance().GetFocusControl() == ctrl || btnInfoes_[i].isPress);
				bool	isChecked	= btnInfoes_[i].isChecked;
				
				// 共通設定
				// (1)利用可能判定:ON.
				// (2)表示判定.
				// (3)操作判定.
				ctrl.SetEnable(true);
				ctrl.SetDisp(isDisp);
				ctrl.SetInput(isOperate);
				
				// 表示座標/サイズを計算
				Vector3 dispPos =  GetButtonSuitableDispPos((ShopStockItemRadioButton.BTN_ID)i);
				Vector2 dispSize = GetButtonSuitableDispSize((ShopStockItemRadioButton.BTN_ID)i);
				
				// 反映.
				ctrl.SetPos(dispPos);
				ctrl.SetSize(dispSize);
				
				if(isOn || isChecked)
				{
					// When on or checked, the off, on and disable states all use the on animation,
					// so the button looks selected even when disabled or unfocused.
					ctrl.SetOffAnimNo(g_winInfoList[i].animNoOn_);
					ctrl.SetOnAnimNo(g_winInfoList[i].animNoOn_);
					ctrl.SetDisableAnimNo(g_winInfoList[i].animNoOn_);
				}
				else
				{
					// Otherwise each state gets its own animation from the template.
					ctrl.SetOffAnimNo(g_winInfoList[i].animNoOff_);
					ctrl.SetOnAnimNo(g_winInfoList[i].animNoOn_);
					ctrl.SetDisableAnimNo(g_winInfoList[i].animNoDisable_);
				}
			}
		}
	};
} // namespace Pelrania
