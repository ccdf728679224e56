/*
 * Groups the pieces that draw one enemy: a sprite loaded from the enemy's monster data, a shadow
 * found inside that sprite, and a hit area and item icon added on request. The setters only store
 * position, direction, scale and the display and operate flags. Update pushes these onto the
 * sprite and parts each frame through SetupDisp, then updates the parts. Passing another
 * EnemyModel as shareEnemy hands its sprite, shadow and hit area to the new parts for sharing, and
 * PreDestroy releases every part.
 */
using UnityEngine;
using solritor;
using Sprite = solritor.Sprite;
using Debug = solritor.Debug;

namespace Pelrania
{
	//---------------------------------------------------------
	//!	エネミーモデルクラス.
	/**
	 *	エネミーを表示する定義を保持したオブジェクト.
	 */
	//---------------------------------------------------------
	public class EnemyModel
	{
		//---------------------------------------------------------
		//!	アニメーション種別.
		//---------------------------------------------------------
		public enum AnimType
		{
			/// <summary>
			/// Wait is 0; CreateSprite passes this value as a numeric animation index to start the
			/// idle animation.
			/// </summary>
			Wait			= 0,	//!< 待機.
			Damage,					//!< ダメージ.
			Down,					//!< ダウン.
			DownDamage,				//!< ダウンしてダメージ.
			Status,					//!< ステータス.

			/// <summary>
			/// Counts the five real entries and names no animation.
			/// </summary>
			Num,
		}

		//---------------------------------------------------------
		//! 定数定義.
		//---------------------------------------------------------
		private const float INTV_PER_IDX		= -0.0001f;					//!< スプライト１インデックス当りのZ加算値.
		/// <summary>
		/// Each priority step lowers Z by 0.002, twenty times the per-index step.
		/// </summary>
		private const float INTV_PER_PRIO		= -0.002f;					//!< スプライト優先順１つ当りのZ加算値.

		/// <summary>
		/// Used as a count of priority steps: the hit area is drawn at a Z offset of 10 × -0.002 =
		/// -0.02.
		/// </summary>
		private const float	ATARI_PRIO			= 10.0f;					//!< あたり位置用の優先順位.

		//---------------------------------------------------------
		//! 内部変数.
		//---------------------------------------------------------
		private Sprite			spr_;										//!< スプライト.
		/// <summary>
		/// Created in Init only when the sprite contains an enemy_shadow object; otherwise it stays
		/// null.
		/// </summary>
		private AvatarShadow	shadow_;									//!< 影.
		/// <summary>
		/// Null until AddAtari; DeleteAtari and PreDestroy release it.
		/// </summary>
		private AvatarAtari		atari_;										//!< あたり.
		/// <summary>
		/// Null until AddItemIcon; DeleteItemIcon and PreDestroy release it.
		/// </summary>
		private ShopStockItemIcon	itemIcon_;								//!< アイテムアイコン.

		/// <summary>
		/// Pushed to every part each Update, and combined with the per-part flags below for the
		/// shadow and icon.
		/// </summary>
		private bool			isDisp_;									//!< 表示フラグ.
		/// <summary>
		/// Starts false and is reapplied to the hit area every frame, so a SetOperate value
		/// persists.
		/// </summary>
		private bool			isOperate_;									//!< 操作フラグ.
		/// <summary>
		/// The shadow shows only when both this flag and isDisp_ are true.
		/// </summary>
		private bool			isShadowDisp_;								//!< 影表示フラグ.
		/// <summary>
		/// The icon shows and takes input only when this flag and the matching model flag are both
		/// true.
		/// </summary>
		private bool			isItemIconDisp_;							//!< アイテムアイコン表示フラグ.

		/// <summary>
		/// Only stored; SetupSpriteDisp copies it to the sprite each frame.
		/// </summary>
		private Vector3			pos_;										//!< 座標.
		/// <summary>
		/// Only the sign of x is used: a negative x flips the sprite horizontally.
		/// </summary>
		private Vector3			dir_;										//!< 方向.
		private Vector3			scale_;										//!< スケール.
		/// <summary>
		/// Stored and returned only; nothing in this class reads it.
		/// </summary>
		private Vector3			bodyPos_;									//!< 身体の座標.
		/// <summary>
		/// Divided by the current scale before it is applied to the hit area.
		/// </summary>
		private Vector3			atariOfs_;									//!< 当たりのオフセット.

		/// <summary>
		/// Captured in Init so that later AddAtari and AddItemIcon use the same layer as the
		/// sprite.
		/// </summary>
		private int				layer_;										//!< 使用レイヤ.

		//---------------------------------------------------------
		//!	@brief	コンストラクタ.
		//---------------------------------------------------------
		public EnemyModel( EnemyData enemy, EnemyModel shareEnemy = null, int layer = 0 )
		{
			Init( enemy, shareEnemy, layer );
		}

		//---------------------------------------------------------
		//!	@brief	リリース前の破棄処理.
		//---------------------------------------------------------
		public void PreDestroy()
		{
			// Releases the shadow and sprite, and any hit area or item icon made by AddAtari or
			// AddItemIcon.
			Term();
		}

		//---------------------------------------------------------
		//!	@brief	更新.
		//---------------------------------------------------------
		public void Update()
		{
			// The sprite is set up first, so its position and animation for this frame are in
			// place before the parts update.
			SetupDisp();

			if( shadow_ != null ) {
				shadow_.Update();
			}
			if( atari_ != null ) {
				atari_.Update();
			}
			if( itemIcon_ != null ) {
				itemIcon_.Update();
			}
		}

		//---------------------------------------------------------
		//!	@brief	表示の設定.
		//!	@param	isDisp	表示.
		//---------------------------------------------------------
		public void SetDisp( bool isDisp )
		{
			SetDisp( isDisp, false );
		}

		//---------------------------------------------------------
		//!	@brief	表示の設定.
		//!	@param	isDisp	表示.
		//---------------------------------------------------------
		public void SetDisp( bool isDisp, bool isImmediately )
		{
			// Applied now with isImmediately passed through; Update reapplies isDisp_ on later
			// frames without it.
			isDisp_ = isDisp;

			if( spr_ != null ) {
				spr_.SetDisp( isDisp_, isImmediately );
			}
			if( shadow_ != null ) {
				// The shadow needs both the model flag and the shadow flag.
				shadow_.SetDisp( ( isDisp_ && isShadowDisp_ ), isImmediately );
			}
			if( atari_ != null ) {
				atari_.SetDisp( isDisp_, isImmediately );
			}
			if( itemIcon_ != null ) {
				itemIcon_.SetDisp( isDisp_ && isItemIconDisp_, isImmediately );
			}
		}

		//---------------------------------------------------------
		//!	@brief	操作の設定.
		//!	@param	isOperate	操作.
		//---------------------------------------------------------
		public void SetOperate( bool isOperate )
		{
			// The item icon takes input only while its own display flag is also set.
			isOperate_ = isOperate;

			if( atari_ != null ) {
				atari_.SetOperate( isOperate_ );
			}
			if( itemIcon_ != null ) {
				itemIcon_.SetOperate( isOperate_ && isItemIconDisp_ );
			}
		}

		//---------------------------------------------------------
		//!	@brief	影表示の設定.
		//!	@param	isShadowDisp	表示.
		//---------------------------------------------------------
		public void SetShadowDisp( bool isShadowDisp )
		{
			// Only stored; it takes effect at the next Update or SetDisp call.
			isShadowDisp_ = isShadowDisp;
		}

		//---------------------------------------------------------
		//!	@brief	影表示かどうかの取得.
		//!	@return	表示.
		//---------------------------------------------------------
		public bool IsShadowDisp()
		{
			return isShadowDisp_;
		}

		//---------------------------------------------------------
		//!	@brief	アイテムアイコン表示の設定.
		//!	@param	isItemIconDisp	表示.
		//---------------------------------------------------------
		public void SetItemIconDisp( bool isItemIconDisp )
		{
			// Only stored; it takes effect at the next Update, SetDisp or SetOperate call.
			isItemIconDisp_ = isItemIconDisp;
		}

		//---------------------------------------------------------
		//!	@brief	アイテムアイコン表示かどうかの取得.
		//!	@return	表示.
		//---------------------------------------------------------
		public bool IsItemIconDisp()
		{
			return isItemIconDisp_;
		}

		//---------------------------------------------------------
		//!	@brief	座標の設定.
		//!	@param	pos	座標.
		//---------------------------------------------------------
		public void SetPos( Vector3 pos )
		{
			pos_ = pos;
		}

		//---------------------------------------------------------
		//!	@brief	座標の取得.
		//!	@return	座標.
		//---------------------------------------------------------
		public Vector3 GetPos()
		{
			return pos_;
		}

		//---------------------------------------------------------
		//!	@brief	向きの設定.
		//!	@param	dir	向き.
		//---------------------------------------------------------
		public void SetDir( Vector3 dir )
		{
			dir_ = dir;
		}

		//---------------------------------------------------------
		//!	@brief	向きの取得.
		//!	@return	向き.
		//---------------------------------------------------------
		public Vector3 GetDir()
		{
			return dir_;
		}

		//---------------------------------------------------------
		//!	@brief	スケールの設定.
		//!	@param	scale	スケール.
		//---------------------------------------------------------
		public void SetScale( Vector3 scale )
		{
			scale_ = scale;
		}

		//---------------------------------------------------------
		//!	@brief	スケールの取得.
		//!	@return	スケール.
		//---------------------------------------------------------
		public Vector3 GetScale()
		{
			return scale_;
		}

		//---------------------------------------------------------
		//!	@brief	身体の座標の設定.
		//!	@param	bodyPos	身体の座標.
		//---------------------------------------------------------
		public void SetBodyPos( Vector3 bodyPos )
		{
			bodyPos_ = bodyPos;
		}

		//---------------------------------------------------------
		//!	@brief	身体の座標の取得.
		//!	@return	身体の座標.
		//---------------------------------------------------------
		public Vector3 GetBodyPos()
		{
			return bodyPos_;
		}

		//---------------------------------------------------------
		//!	@brief	あたりのオフセットを設定.
		//---------------------------------------------------------
		public void SetAtariOffset( Vector3 atariOfs )
		{
			atariOfs_ = atariOfs;
		}

		//---------------------------------------------------------
		//!	@brief	アニメーション開始.
		//!	@param	type	IN	アニメーション種別.
		//---------------------------------------------------------
		public void StartAnim( AnimType type )
		{
			StartAnim( type, 0 );
		}

		//---------------------------------------------------------
		//!	@brief	アニメーション開始.
		//!	@param	type	IN	アニメーション種別.
		//---------------------------------------------------------
		public void StartAnim( AnimType type, int intpTime )
		{
			// intpTime is handed unchanged to the sprite's SetAnimNo.
			StartSpriteAnim( type, intpTime );
		}

		//---------------------------------------------------------
		//!	@brief	アニメーションループ取得.
		//!	@return	再生中のアニメーションがループか.
		//---------------------------------------------------------
		public bool IsAnimLoop()
		{
			// False when the sprite has already been released.
			return IsSpriteAnimLoop();
		}

		//---------------------------------------------------------
		//!	@brief	アニメーション終了取得.
		//!	@return	再生中のアニメーションが終了しているか.
		//---------------------------------------------------------
		public bool IsAnimEnd()
		{
			// Returns false, not true, when there is no sprite.
			return IsSpriteAnimEnd();
		}

		//---------------------------------------------------------
		//!	@brief	スプライト取得.
		//!	@return	スプライト.
		//---------------------------------------------------------
		public Sprite GetSprite()
		{
			return spr_;
		}

		//---------------------------------------------------------
		//!	@brief	影取得.
		//!	@return	影.
		//---------------------------------------------------------
		public AvatarShadow GetShadow()
		{
			return shadow_;
		}

		//---------------------------------------------------------
		//!	@brief	あたり取得.
		//!	@return	あたり.
		//---------------------------------------------------------
		public AvatarAtari GetAtari()
		{
			return atari_;
		}

		//---------------------------------------------------------
		//!	@brief	エネミーあたり生成.
		//!	@param	shareEnemy	共有エネミー.
		//---------------------------------------------------------
		public void AddAtari( EnemyModel shareEnemy )
		{
			// Replaces any existing hit area and uses the layer from construction.
			CreateAtari( shareEnemy, layer_ );
		}

		//---------------------------------------------------------
		//!	@brief	エネミーあたり破棄.
		//---------------------------------------------------------
		public void DeleteAtari()
		{
			DestroyAtari();
		}

		//---------------------------------------------------------
		//!	@brief	エネミーあたり用のUnity-Sprite 取得.
		//!	@return	あたり用スプライトの場合のみnon null.
		//---------------------------------------------------------
		public GameObject GetAtariAttachGameObject()
		{
			// Null when there is no sprite or the sprite has no enemy_attach object; CreateAtari
			// uses the same lookup.
			GameObject go = null;
			if( spr_ != null ) {										// スプライト.
				go = spr_.FindGameObject("enemy_attach");
			}
			return go;
		}

		//---------------------------------------------------------
		//!	@brief	アイテムアイコン取得.
		//!	@return	アイテムアイコン.
		//---------------------------------------------------------
		public ShopStockItemIcon GetItemIcon()
		{
			return itemIcon_;
		}

		//---------------------------------------------------------
		//!	@brief	エネミーアイテムアイコン生成.
		//---------------------------------------------------------
		public void AddItemIcon()
		{
			// Replaces any existing icon on the construction layer.
			CreateItemIcon( layer_ );
		}

		//---------------------------------------------------------
		//!	@brief	エネミーアイテムアイコン破棄.
		//---------------------------------------------------------
		public void DeleteItemIcon()
		{
			DestroyItemIcon();
		}

		//---------------------------------------------------------
		//!	@brief	初期化.
		//---------------------------------------------------------
		private void Init( EnemyData enemy, EnemyModel shareEnemy, int	layer )
		{
			// The sprite must exist before the shadow, because the shadow object is looked up
			// inside the loaded sprite.
			layer_ = layer;
			CreateSprite( enemy, shareEnemy, layer );						// スプライト.
			CreateShadow( shareEnemy );										// 影.
			atari_ = null;
			itemIcon_ = null;

			// Defaults: shown, not operable, shadow and icon enabled, unit scale, no direction.
			isDisp_ = true;
			isOperate_ = false;
			isShadowDisp_ = true;
			isItemIconDisp_ = true;

			pos_ = Vector3.zero;
			dir_ = Vector3.zero;
			scale_ = Vector3.one;
			bodyPos_ = Vector3.zero;
			atariOfs_ = Vector3.zero;
		}

		//---------------------------------------------------------
		//!	@brief	終了処理.
		//---------------------------------------------------------
		private void Term()
		{
			// The shadow and hit area come from objects inside the sprite, so they are released
			// before it.
			DestroyShadow();												// 影.
			DestroyAtari();													// あたり.
			DestroyItemIcon();												// アイテムアイコン.
			DestroySprite();												// スプライト.
		}

		//---------------------------------------------------------
		//!	@brief	表示設定.
		//---------------------------------------------------------
		private void SetupDisp()
		{
			SetupSpriteDisp();
			SetupShadowDisp();
			SetupAtariDisp();
			SetupItemIconDisp();
		}

		#region スプライト.
		//---------------------------------------------------------
		//!	@brief	スプライト生成.
		//!	@param	enemy	エネミー.
		//---------------------------------------------------------
		private void CreateSprite( EnemyData enemy, EnemyModel shareEnemy, int layer )
		{
			spr_ = new Sprite( layer );
			Debug.Assert( spr_ != null );

			// Without monster data nothing is loaded, but the Z spacing and idle animation are
			// still set.
			MonsterData mData = DataLoader.GetData<MonsterData>( enemy.EnemyID );
			if( mData != null ) {
				// When sharing, the other enemy's sprite goes to LoadShare. For example, a monster
				// ID of Slime loads enemy/Slime.uss.
				spr_.LoadShare( "enemy/" + mData.ID + ".uss", ( shareEnemy != null ) ? shareEnemy.spr_ : null );
				if( !( spr_.IsLoaded() ) ) {
					// Falls back to the troll sprite when the monster's own file does not load.
					spr_.LoadShare( "enemy/enemy_Troll.uss", ( shareEnemy != null ) ? shareEnemy.spr_ : null );
				}
			}
			spr_.SetPosZIntervalPerIndex( INTV_PER_IDX );							// Z軸間補正.
			spr_.SetPosZIntervalPerPriority( INTV_PER_PRIO );						// Z軸間補正.
			spr_.SetAnimNo( (int)AnimType.Wait );
		}

		//---------------------------------------------------------
		//!	@brief	スプライト破棄.
		//---------------------------------------------------------
		private void DestroySprite()
		{
			if( spr_ != null ) {
				spr_.PreDestroy();
				spr_ = null;
			}
		}

		//---------------------------------------------------------
		//!	@brief	スプライト表示設定.
		//---------------------------------------------------------
		private void SetupSpriteDisp()
		{
			if( spr_ == null ) {
				return;
			}
			spr_.SetDisp( isDisp_ );
			spr_.SetPos( pos_ );
			spr_.SetScale( scale_ );
			// A negative dir_.x flips the sprite; zero or positive keeps the default facing.
			spr_.SetFlipH( ( dir_.x < 0.0f ) );
			// Advances the animation by 60 × frame time, one unit per frame at 60 fps. For
			// example, a 0.033 s frame gives about 2.
			spr_.TickAnim( 60.0f * Time.deltaTime, false );
			spr_.Update();
		}

		//---------------------------------------------------------
		//!	@brief	スプライトアニメ開始.
		//!	@param	type	アニメーション種別.
		//---------------------------------------------------------
		private void StartSpriteAnim( AnimType type, int intpTime )
		{
			if( spr_ == null ) {
				return;
			}
			// Looks up the animation name and loop flag for the type; RestartAnim then plays it
			// from its start.
			EnemyDataHelper.ModelAnimInfo	minfo = EnemyDataHelper.SearchModelAnimInfoByAnimType( type );
			spr_.SetAnimNo( minfo.animName, intpTime );
			spr_.SetAnimLoop( minfo.isLoop );
			spr_.RestartAnim();
		}

		//---------------------------------------------------------
		//!	@brief	スプライトアニメループ取得.
		//!	@return	再生中のアニメーションがループか.
		//---------------------------------------------------------
		private bool IsSpriteAnimLoop()
		{
			if( spr_ == null ) {
				return false;
			}
			return spr_.IsAnimLoop();
		}

		//---------------------------------------------------------
		//!	@brief	スプライトアニメ終了取得.
		//!	@return	再生中のアニメーションが終了しているか.
		//---------------------------------------------------------
		private bool IsSpriteAnimEnd()
		{
			if( spr_ == null ) {
				return false;
			}
			return spr_.IsAnimEnd();
		}
		#endregion

		#region シャドー.
		//---------------------------------------------------------
		//!	@brief	影生成.
		//!	@param	shareEnemy	共有エネミー.
		//---------------------------------------------------------
		private void CreateShadow( EnemyModel shareEnemy )
		{
			GameObject go = null;
			if( spr_ != null ) {										// スプライト.
				go = spr_.FindGameObject( "enemy_shadow" );
			}
			// The other enemy's shadow is used only if this sprite has its own enemy_shadow
			// object.
			AvatarShadow sh = ( shareEnemy != null ) ? shareEnemy.shadow_ : null;		// 共有.
			if( go != null ) {											// ゲームオブジェクト.
				shadow_ = new AvatarShadow( go, sh );
				Debug.Assert( shadow_ != null );
			}
		}

		//---------------------------------------------------------
		//!	@brief	影破棄.
		//---------------------------------------------------------
		private void DestroyShadow()
		{
			if( shadow_ != null ) {
				shadow_.PreDestroy();
				shadow_ = null;
			}
		}

		//---------------------------------------------------------
		//!	@brief	影表示設定.
		//---------------------------------------------------------
		private void SetupShadowDisp()
		{
			if( shadow_ != null ) {
				shadow_.SetDisp( ( isDisp_ && isShadowDisp_ ) );
			}
		}
		#endregion

		#region あたり.
		//---------------------------------------------------------
		//!	@brief	あたり生成.
		//!	@param	shareEnemy	共有エネミー.
		//---------------------------------------------------------
		private void CreateAtari( EnemyModel shareEnemy, int layer )
		{
			// Releases any previous hit area first, so a second AddAtari call does not leave the
			// old one behind.
			DestroyAtari();

			GameObject go = null;
			if( spr_ != null ) {										// スプライト.
				go = spr_.FindGameObject( "enemy_attach" );
			}
			// Shares the other enemy's current hit area, which may be null.
			AvatarAtari aa = ( shareEnemy != null ) ? shareEnemy.GetAtari() : null;		// 共有.
			if( go != null ) {											// ゲームオブジェクト.
				atari_ = new AvatarAtari( go, aa, layer );
			}
			else {														// エネミースプライト.
				// Without an enemy_attach object, the hit area is built on the sprite itself.
				atari_ = new AvatarAtari( spr_, aa, layer );
			}
			Debug.Assert( atari_ != null );

			atari_.SetPos( Vector3.zero );
			// Fixed 64 × 64 hit area at position zero.
			atari_.SetSize( new Vector2( 64.0f, 64.0f ) );
		}

		//---------------------------------------------------------
		//!	@brief	あたり破棄.
		//---------------------------------------------------------
		private void DestroyAtari()
		{
			if( atari_ != null ) {
				atari_.PreDestroy();
				atari_ = null;
			}
		}

		//---------------------------------------------------------
		//!	@brief	あたり表示設定.
		//---------------------------------------------------------
		private void SetupAtariDisp()
		{
			if( atari_ != null ) {
				Vector3 scale = GetScale();
				atari_.SetDisp( isDisp_ );
				atari_.SetOperate( isOperate_ );
				// For example, an offset of (32, 16) at scale (2, 2) gives a display offset of
				// (16, 8), with Z fixed at -0.02.
				atari_.SetDispOffset( new Vector3( atariOfs_.x / scale.x, atariOfs_.y / scale.y, ATARI_PRIO * INTV_PER_PRIO ) );
			}
		}
		#endregion

		#region ItemIcon.
		//---------------------------------------------------------
		//!	@brief	アイテムアイコン生成.
		//!	@param	layer	使用レイヤ.
		//---------------------------------------------------------
		private void CreateItemIcon( int	layer )
		{
			DestroyItemIcon();

			// Created with a null argument; SetButtonUse(true) turns on its button use.
			itemIcon_ = new ShopStockItemIcon( null );
			Debug.Assert( itemIcon_ != null );

			itemIcon_.SetLayer( layer );
			// Fixed 32 × 32 icon on the model's layer.
			itemIcon_.SetSize( new Vector2( 32.0f, 32.0f ) );
			itemIcon_.SetButtonUse( true );
		}

		//---------------------------------------------------------
		//!	@brief	アイテムアイコン破棄.
		//---------------------------------------------------------
		private void DestroyItemIcon()
		{
			if( itemIcon_ != null ) {
				itemIcon_.PreDestroy();
				itemIcon_ = null;
			}
		}

		//---------------------------------------------------------
		//!	@brief	アイテムアイコン表示設定.
		//---------------------------------------------------------
		private void SetupItemIconDisp()
		{
			if( itemIcon_ != null ) {
				// The icon shows only when the model is shown and the icon flag is set, and takes
				// input only when the model is operable and the icon flag is set.
				itemIcon_.SetDisp( isDisp_ && isItemIconDisp_ );
				itemIcon_.SetOperate( isOperate_ && isItemIconDisp_ );
			}
		}
		#endregion
	}
}
