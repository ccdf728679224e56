/*
 * Draws and drives a touchable nine-slice window button made from a single Unity mesh. The
 * constructor runs Init, which sets the flags, prepares the mesh cache and four corner colours,
 * and calls Reload. Reload builds the display object: a GameObject, a mesh filter, and a renderer
 * whose material is either new or borrowed from another button; it then attaches a MeshCollider.
 * Update picks an animation number from the input flag and the state, writes position and scale to
 * the transform only when they change, and calls SetupDisp to rebuild the nine-cell mesh when
 * size, colours or animation number differ from the cache. UpdateInput raycasts the press and
 * release points to move Idle → Touch → Decide, and Reset returns to Idle.
 */
namespace Pelrania
{
	/// <summary>
	/// ウィンドウボタンコントローラ.
	/// </summary>
	public class UIWindowButtonCtrl : UICtrl
	{
		// 分割数定数.
		private const int BASE_DIV_NUM = 9;

		// サイズ.
		private UnityEngine.Vector2 size_;

		// UVリスト.
		private float[] uvs_;

		// 縦横比を固定するか否か.
		private	bool isFixedAspectRatio_;

		// カラーリスト.
		private	UnityEngine.Color[] colors_;

		// OFF状態アニメ番号.
		private int	animNoOff_;
		// ON状態アニメ番号.
		private int	animNoOn_;
		// 入力不可状態アニメ番号.
		private int animNoDisable_;
		// 現在のアニメ番号.
		private int	animNo_;

		// メッシュバッファ.
		private MeshBuf	meshBuf_;

		// TRSバッファ.
		private TRSBuf	trsBuf_;


		// ステート.
		private enum State
		{
			/// <summary>
			/// The numeric order matters: Update treats every state from Touch through Decide as
			/// "on" by comparing the int values, so a value inserted between them would also show
			/// the ON animation.
			/// </summary>
			Idle,
			Touch,
			Decide
		}

		// ステート.
		private State	state_;

		// 他のインスタンスと共有しているか否か.
		private	bool	isByShare_;

		// 表示オブジェクト.
		private solritor.DispObject	dispObj_;

		// テクスチャのサイズ.
		private	UnityEngine.Vector2	texSize_;

		// タッチされてからの時間.
		private	float	touchTime_;

		// 決定を禁止するフラグ.
		private bool forbidDecide_;


		// コンストラクタ.
		public UIWindowButtonCtrl( UIWindowButtonBuildInfo	buildInfo )
		{
			// All setup goes through Init, so the GameObject, renderer and collider exist as soon
			// as the constructor returns.
			Init( buildInfo );
		}

		// 解放前処理.
		public override void PreDestroy()
		{
			// Term clears focus, then the collider, then the display, then the cache.
			// DeleteCollider must come before TermDisp because it finds the collider through
			// dispObj_, which TermDisp sets to null.
			Term();
		}

		// 初期化.
		private void Init( UIWindowButtonBuildInfo	buildInfo )
		{
			ctrlType_ = UICtrlType.WindowButton;
			isEnable_ = true;	// 有効フラグをON.
			isDisp_	  = true;	// 表示フラグをON.
			isInput_  = true;	// 入力フラグをON.

			// This must run before Reload, because Reload calls meshBuf_.Clear, which writes into
			// the colour array allocated here.
			meshBuf_.Init();

			// There are four corner colours, indexed as SetupDisp reads them: [0] bottom-left, [1]
			// top-left, [2] bottom-right, [3] top-right. All start white.
			colors_ = new UnityEngine.Color[4];
			solritor.Debug.Assert( colors_ != null );
			for( int i = 0; i < 4; i++ )
			{
				colors_[i] = UnityEngine.Color.white;
			}

			Reload( buildInfo );

			SetState( State.Idle );
		}

		// 終了.
		private void Term()
		{
			SetFocus( false );	// フォーカスを外す.

			DeleteCollider();
			TermDisp();

			meshBuf_.Term();
		}

		// リロード.
		public void Reload( UIWindowButtonBuildInfo	buildInfo )
		{
			// Reload can run on a live control. The old display is destroyed and both caches are
			// cleared, so the next SetupDisp rebuilds the mesh even if size, colours and animation
			// number are unchanged. This also covers changes to uvs_ or isFixedAspectRatio_, which
			// the cache does not compare.
			TermDisp();
			meshBuf_.Clear();
			trsBuf_.Clear();

			// 名前.
			name_ = buildInfo.name_;
			nameHash_ = solritor.Util.GetStrHash( buildInfo.name_ );
			// 位置.
			pos_   = buildInfo.pos_;
			scale_ = buildInfo.scale_;	//@note.暗黙的にVector3に変換.
			// サイズ.
			size_ = buildInfo.size_;
			// UV.
			uvs_ = buildInfo.uvs_;
			// 縦横比を固定.
			isFixedAspectRatio_ = buildInfo.isFixedAspectRatio_;
			// OFF状態アニメ番号.
			animNoOff_ = buildInfo.animNoOff_;
			// ON状態アニメ番号.
			animNoOn_ = buildInfo.animNoOn_;
			// 入力不可状態アニメ番号.
			animNoDisable_ = buildInfo.animNoDisable_;
			// 現在のアニメ番号.
			animNo_ = 0;

			// 共有するパーツがあるかを取得.
			UICtrl shareCtrl = null;
			if( buildInfo.shareName_ != null )
			{
				// The result is passed on with a direct cast to UIWindowButtonCtrl, so shareName_
				// must name a window button. Any other control type throws an
				// InvalidCastException. When the lookup finds nothing, isByShare_ is false and
				// this button creates and owns its material.
				shareCtrl = UIMng.GetInstance().SearchControlByName( buildInfo.shareName_ );
			}
			// 共有するパーツがある場合は、マテリアルを共有する.
			isByShare_ = shareCtrl != null;

			// 表示パーツの初期化.
			InitDisp( buildInfo.resPath_, (UIWindowButtonCtrl)shareCtrl );

			// The collider starts on the still-empty mesh from InitDisp, so raycasts cannot hit it
			// until the first visible Update has run SetupDisp.
			AddCollider();
		}

		// 更新.
		public override void Update()
		{
			// While hidden, only the renderer is switched off and touchTime_ is zeroed. Position
			// and mesh work are skipped, and any pending changes are applied when the button is
			// shown again.
			if( !IsDisp() )
			{
				dispObj_.GetMeshRenderer().enabled = false;

				// タッチ時間の初期化.
				touchTime_ = 0;

				return;	// 表示されていない場合は処理を抜ける.
			}

			// タッチ時間の更新.
			if( state_ == State.Touch )
			{
				// touchTime_ adds up seconds spent in Touch. Example: at 60 fps deltaTime is about
				// 0.0167, so isLongTouch becomes true after about 13 frames. Any other state
				// resets it to zero.
				touchTime_ += UnityEngine.Time.deltaTime;
			}
			else
			{
				touchTime_ = 0;
			}

			//---------------------------------------------------------
			// アニメ.
			//---------------------------------------------------------
			State		state	= GetState();
			int			animNo	= GetAnimNo();	// 現在のアニメ番号を取得.

			int	newAnimNo = -1;	// 設定するアニメ番号.
			// Priority order: the disabled animation wins when input is off and animNoDisable_ is
			// 0 or more. A negative animNoDisable_ falls through to the state-based choice.
			// Example: input off, animNoDisable_ = -1, state Touch → animNoOn_.
			if( !IsInput() &&					// 入力不可状態.
				0 <= animNoDisable_ )
			{
				newAnimNo = animNoDisable_;
			}
			else if( (int)State.Touch <= (int)state &&	// タッチ中.
					 (int)state <= (int)State.Decide )	// 決定中.
			{
				newAnimNo = animNoOn_;
			}
			else
			{
				newAnimNo = animNoOff_;
			}
			// A negative choice leaves animNo_ unchanged, so a negative animNoOn_ or animNoOff_
			// keeps whatever number SetAnimNo last set.
			if( 0 <= newAnimNo && newAnimNo != animNo )
			{
				SetAnimNo( newAnimNo );	// アニメ番号を設定.
			}

			//---------------------------------------------------------
			// 移動.
			//---------------------------------------------------------
			UnityEngine.Vector3 pos = pos_;
			UnityEngine.Vector3 rot = UnityEngine.Vector3.zero;
			UnityEngine.Vector3 scale = scale_;
			// Each transform value is written only when it differs from trsBuf_, which holds the
			// last value written. Unity's Vector3 inequality is approximate, so changes smaller
			// than its tolerance are not applied.
			UnityEngine.Transform	transform = dispObj_.GetTransform();
			// 座標更新.
			if( pos != trsBuf_.pos )
			{
				transform.localPosition = pos;
				trsBuf_.pos = pos;
			}
			// 回転更新.
			if( rot != trsBuf_.rot )
			{
				transform.localEulerAngles = rot;
				trsBuf_.rot = rot;
			}
			// スケール更新.
			if( scale != trsBuf_.scale )
			{
				transform.localScale = scale;
				trsBuf_.scale = scale;
			}

			//---------------------------------------------------------
			// 表示パーツ
			//---------------------------------------------------------
			SetupDisp();

			// 当たり判定を持つメッシュが違う場合に取り替える.
			if( dispObj_.GetMeshCollider().sharedMesh != dispObj_.GetMesh() )
			{
				// This reassigns the collider's mesh only when it points at a different mesh than
				// the display object's current one.
				dispObj_.GetMeshCollider().sharedMesh  = dispObj_.GetMesh();
			}
		}

		// 入力の更新.
		public override void UpdateInput()
		{
			// While another control holds focus, no state change happens here, not even on release
			// during Touch.
			if( IsFocusOnOther() )
			{
				return;	// 他のコントロールが入力を受け付けている場合は何もしない.
			}

			if( dispObj_ == null )
			{
				return;	// 表示パーツが生成されていない場合は処理を抜ける.
			}

			// 当たり判定を取得.
			UnityEngine.MeshCollider	collider = GetCollider();
			if( collider == null ) { return; }	// 当たり判定がない場合は何もしない.

			// 入力処理.
			State state = GetState();	// ステートを取得.
			switch( state )
			{
			case State.Idle:
				{
					// パッドがタッチされた場合は、レイの当たり判定を取る.
					if( solritor.Pad.IsTouchOn() )
					{
						// The camera is chosen by this button's layer, which SetParentGameObject
						// copies from the parent.
						UnityEngine.Vector2	pointingPos	= solritor.Pad.GetTouchOnPoint();
						UnityEngine.Vector3	point		= new UnityEngine.Vector3( pointingPos.x, pointingPos.y, 0 );
						UnityEngine.Ray		ray			= GameConst.GetCamera( dispObj_.GetGameObject().layer ).ScreenPointToRay(point);
						// Raycast tests only this button's collider, not the whole scene, up to a
						// distance of 100. A hit calls OnTouch, which may still stay Idle if focus
						// cannot be taken.
						UnityEngine.RaycastHit	hitInfo	= new UnityEngine.RaycastHit();
						// レイが当たった.
						if( collider.Raycast( ray, out hitInfo, 100 ) )
						{
							OnTouch();
						}
					}
				}
				break;
			case State.Touch:
				{
					// パッドがリリースされた場合.
					if( solritor.Pad.IsTouchOff() )
					{
						// 決定を禁止している場合.
						if( forbidDecide_ )
						{
							// タッチ開始状態へリセット.
							Reset();
							// The break leaves the switch, so no release raycast is made; with
							// deciding forbidden, every release returns to Idle.
							break;
						}

						// リリースした位置を取る.
						UnityEngine.Vector2	pointingPos	= solritor.Pad.GetTouchOffPoint();

						// The release point is tested again, so pressing on the button and
						// releasing outside it counts as a drag and cancels instead of deciding.
						UnityEngine.Vector3	point	= new UnityEngine.Vector3( pointingPos.x, pointingPos.y, 0 );
						UnityEngine.Ray		ray		= GameConst.GetCamera( dispObj_.GetGameObject().layer ).ScreenPointToRay(point);
						UnityEngine.RaycastHit	hitInfo	= new UnityEngine.RaycastHit();
						// リリースした上でレイが当たった.
						if( collider.Raycast( ray, out hitInfo, 100 ) )
						{
							OnDecide();
						}
						// 当たり判定を取っていない.
						else	// 移動した上でリリースされたので、ただのドラッグ.
						{
							Reset();
						}
					}
				}
				break;
			// Nothing here leaves Decide. The button stays decided, showing the ON animation,
			// until Reset is called.
			case State.Decide:
				break;
			}
		}

		// タッチリセット.
		public override void Reset()
		{
			// Reset is also used internally for forbidden decides and drag-offs.
			SetFocus( false );
			SetState( State.Idle );
		}

		// 表示設定.
		public override void SetDisp( bool isDisp )
		{
			// Without the immediate flag only isDisp_ changes; the renderer follows on the next
			// Update.
			SetDisp( isDisp, false );
		}
		/// <summary>
		/// The immediate path sets the renderer from IsDisp(), as Update does, rather than from the
		/// argument.
		/// </summary>
		public override void SetDisp( bool isDisp, bool isImmediately )
		{
			isDisp_ = isDisp;
			if( isImmediately ) // 即座に反映する場合.
			{
				dispObj_.GetMeshRenderer().enabled = IsDisp();
			}
		}

		// 親オブジェクト設定.
		public override void SetParentGameObject( UnityEngine.GameObject parentObj )
		{
			// This does nothing before a display object exists.
			if( dispObj_ != null )
			{
				if( parentObj != null )
				{
					// SetParent with worldPositionStays false keeps localPosition, so pos_ stays
					// relative to the parent. Copying the layer makes UpdateInput pick the
					// parent's camera. Unparenting leaves the layer as it was.
					dispObj_.GetTransform().SetParent( parentObj.transform, false );
					dispObj_.GetGameObject().layer = parentObj.layer;
				}
				else	// 親オブジェクトが指定されていない.
				{
					dispObj_.GetTransform().SetParent( null, false );
				}
			}
		}

		// サイズ設定.
		public void SetSize( UnityEngine.Vector2 size )
		{
			// This only stores the size. Update rebuilds the mesh because size_ is compared with
			// the cache.
			size_ = size;
		}

		// カラー設定.
		public void SetColor( UnityEngine.Color color )
		{
			// Setting all four corners to one colour gives a flat tint; the change is picked up by
			// the cache comparison on the next Update.
			solritor.Debug.Assert( colors_ != null );
			for( int i = 0; i < 4; i++ )
			{
				colors_[i] = color;
			}
		}

		// カラー設定.
		public void SetColor( UnityEngine.Color[] colors )
		{
			// The first four elements are copied by value, so colors must hold at least four
			// entries, ordered bottom-left, top-left, bottom-right, top-right. Later edits to the
			// caller's array have no effect.
			solritor.Debug.Assert( colors_ != null );
			for( int i = 0; i < 4; i++ )
			{
				colors_[i] = colors[i];
			}
		}

		// アニメ番号設定.
		public void SetOffAnimNo( int animNo )
		{
			// These setters only store values; Update uses them when it next picks a number.
			animNoOff_ = animNo;
		}
		public void SetOnAnimNo( int animNo )
		{
			animNoOn_ = animNo;
		}
		public void SetDisableAnimNo( int animNo )
		{
			animNoDisable_ = animNo;
		}
		/// <summary>
		/// Update overwrites a number set here on its next pass unless the number it chooses is
		/// negative or equal. animNo_ also selects the block of eight entries in uvs_.
		/// </summary>
		public void SetAnimNo( int animNo )
		{
			animNo_ = animNo;
		}

		// アニメ番号取得.
		public int GetAnimNo() { return animNo_; }
		public int GetOnAnimNo() { return animNoOn_; }
		public int GetOffAnimNo() { return animNoOff_; }
		public int GetDisableAnimNo() { return animNoDisable_; }

		// テクスチャのサイズを取得.
		public UnityEngine.Vector2	GetTextureSize() { return texSize_; }

		// ステートを取得.
		private State GetState() { return state_; }

		// 決定禁止設定.
		public void	ForbidDecide( bool forbid = true ) { forbidDecide_ = forbid; }

		// 決定した場合にTrueを返す.
		public bool	IsDecide() { return GetState() == State.Decide; }

		// タッチされてからの時間を取得.
		public	float	touchTime { get { return touchTime_; } }

		// 長押ししているか.
		public bool	isLongTouch
		{
			get
			{
				// This compares against 0.2 seconds, and is false again as soon as the button
				// leaves Touch or is hidden.
				if( touchTime_ > 0.2f ) { return true; }
				return false;
			}
		}

		//--------------------------------------------------------------------------------------
		//| 表示.
		//--------------------------------------------------------------------------------------
		// 初期化.
		private void InitDisp( string resPath, UIWindowButtonCtrl shareCtrl )
		{
			// 表示オブジェクトを生成.
			dispObj_ = new solritor.DispObject();

			// ゲームオブジェクトを生成.
			UnityEngine.GameObject go = new UnityEngine.GameObject( "UIWindowButton_" );
			// ゲームオブジェクトを登録.
			dispObj_.SetGameObject( go );
			// The mesh assigned below starts empty; SetupDisp fills it later.
			dispObj_.SetTransform( go.transform );
			{
				// メッシュフィルタを生成.
				UnityEngine.MeshFilter	meshFilter = go.AddComponent< UnityEngine.MeshFilter >();
				// メッシュをフィルタにセット.
				meshFilter.mesh = new UnityEngine.Mesh();
				// メッシュを登録.
				dispObj_.SetMesh( meshFilter.mesh );
				// メッシュフィルタを登録.
				dispObj_.SetMeshFilter( meshFilter );
			}

			// メッシュレンダラを生成.
			UnityEngine.MeshRenderer	meshRenderer = go.AddComponent< UnityEngine.MeshRenderer >();
			// 他のインスタンスとマテリアルを共有している場合.
			if( shareCtrl != null )
			{
				// A borrowed material brings its texture and wrap and filter settings with it.
				// isByShare_ stops TermDisp from destroying it.
				meshRenderer.sharedMaterial = shareCtrl.dispObj_.GetMeshRenderer().sharedMaterial;
			}
			else
			{
				// マテリアルを生成.
				meshRenderer.sharedMaterial = new UnityEngine.Material( UnityEngine.Shader.Find( "Custom/TransTex_VtxColor" ) );
				// リソースをロード.
				meshRenderer.sharedMaterial.mainTexture = DataLoader.GetAsset<UnityEngine.Texture2D>( resPath );
				// テクスチャのラップモードを設定.
				meshRenderer.sharedMaterial.mainTexture.wrapMode   = UnityEngine.TextureWrapMode.Clamp;
				// テクスチャのフィルタモードを設定.
				meshRenderer.sharedMaterial.mainTexture.filterMode = UnityEngine.FilterMode.Bilinear;
				// カラーを設定.
				meshRenderer.sharedMaterial.color = UnityEngine.Color.white;
			}
			// メッシュレンダラを登録.
			dispObj_.SetMeshRenderer( meshRenderer );

			// テクスチャのサイズを保存.
			texSize_.x = meshRenderer.sharedMaterial.mainTexture.width;
			// texSize_ is the texture's size in pixels. SetupDisp multiplies the UV fractions by
			// it to get border thicknesses.
			texSize_.y = meshRenderer.sharedMaterial.mainTexture.height;
		}

		// 終了.
		private void TermDisp()
		{
			// TermDisp is safe to call twice, because the null check makes the second call do
			// nothing.
			if( dispObj_ != null )
			{
				// メッシュレンダラを破棄.
				UnityEngine.MeshRenderer	meshRenderer = dispObj_.GetMeshRenderer();
				if( meshRenderer != null )
				{
					// マテリアルを破棄.
					if( !isByShare_ )
					{
						UnityEngine.Object.Destroy( meshRenderer.sharedMaterial );
					}
					// Object.Destroy takes effect at the end of the frame, so references are
					// dropped at once to keep later code off objects that are about to be
					// destroyed.
					meshRenderer.sharedMaterial = null;
					// オブジェクトを破棄.
					UnityEngine.Object.Destroy( meshRenderer );
					// メッシュレンダラの登録を解除.
					dispObj_.SetMeshRenderer( null );
				}

				// メッシュフィルタを破棄.
				UnityEngine.MeshFilter	meshFilter = dispObj_.GetMeshFilter();
				if( meshFilter != null )
				{
					// メッシュを破棄.
					UnityEngine.Object.Destroy( meshFilter.mesh );
					// The mesh is destroyed explicitly because a mesh created in code is not freed
					// together with its filter.
					meshFilter.mesh = null;
					// メッシュの登録を解除.
					dispObj_.SetMesh( null );
					// オブジェクトを破棄.
					UnityEngine.Object.Destroy( meshFilter );
					// メッシュフィルタの登録を解除.
					dispObj_.SetMeshFilter( null );
				}

				// ゲームオブジェクトを破棄.
				UnityEngine.GameObject	go = dispObj_.GetGameObject();
				if( go != null )
				{
					// Destroying the GameObject also destroys its MeshCollider, which is why
					// Reload can rebuild without calling DeleteCollider.
					UnityEngine.Object.Destroy( go );
					// ゲームオブジェクトの登録を解除.
					dispObj_.SetGameObject( null );
					dispObj_.SetTransform( null );
				}

				// 表示オブジェクトを破棄.
				dispObj_ = null;
			}
		}

		// 表示設定.
		private void SetupDisp()
		{
			UnityEngine.Mesh 		mesh = dispObj_.GetMesh();
			UnityEngine.MeshRenderer	meshRenderer = dispObj_.GetMeshRenderer();

			// 描画するか.
			bool	isDisp = IsDisp();
			// The renderer is set on every call, even when the cached mesh is reused.
			meshRenderer.enabled = isDisp;

			// 表示をOFFにしている場合は処理を抜ける.
			if( !isDisp ) return;

			// キャッシュできた場合.
			if( meshBuf_.isCached )
			{
				// A cache hit returns without touching the mesh or the collider. Only size_,
				// colors_ and animNo_ are compared; other inputs change only through Reload, which
				// clears the cache.
				if( meshBuf_.IsParamEqualToCache( size_, colors_, animNo_ ) )
				{
					return;
				}
				// キャッシュを無効化.
				meshBuf_.isCached = false;
			}

			// メッシュのバッファを生成.
			UnityEngine.Vector3[]	vertices = new UnityEngine.Vector3[BASE_DIV_NUM * 4];
			// Nine cells × 4 vertices = 36, and nine cells × 6 indices = 54. Cells do not share
			// vertices, so each cell carries its own UV and colour at its edges.
			UnityEngine.Vector2[]	uv       = new UnityEngine.Vector2[BASE_DIV_NUM * 4];
			UnityEngine.Color[]		colors   = new UnityEngine.Color[BASE_DIV_NUM * 4];
			int[]					triangles = new int[BASE_DIV_NUM * 6];

			// UV.
			float	texU, texL, texC, texR;	// 横方向(始点, 左, 中, 右).
			float	texV, texT, texM, texB;	// 縦方向(始点, 上, 中, 下).
			// uvs_ stores eight UV fractions per animation number: start U, left, centre and right
			// widths, then start V, top, middle and bottom heights, with V counted down from the
			// top edge. Example: animNo_ 2 reads uvs_[16..23], so the array needs 8·(animNo_+1)
			// entries. With no list, the whole texture is cut into thirds.
			if( uvs_ != null )
			{
				int	index	= 8 * animNo_;
				texU = uvs_[index + 0];
				texL = uvs_[index + 1];
				texC = uvs_[index + 2];
				texR = uvs_[index + 3];
				texV = uvs_[index + 4];
				texT = uvs_[index + 5];
				texM = uvs_[index + 6];
				texB = uvs_[index + 7];
			}
			else
			{
				texU = 0.0f;	texL = 1.0f/3;	texC = 1.0f/3;	texR = 1.0f/3;
				texV = 0.0f;	texT = 1.0f/3;	texM = 1.0f/3;	texB = 1.0f/3;
			}

			// 解像度比(端末の解像度/目標解像度).
			float	resolutionRatio	= GameConst.GetResolutionRatio();
			// 論理スケール.
			float	dpiRatio		= GameConst.GetDpiRatio();

			float	iL, iC, iR;
			float	iT, iM, iB;
			// Fixed aspect fits the three texture rows into size_.y and scales the side borders by
			// the same factor. Example: 96×96 texture in thirds, size (200, 60): iL = iR =
			// 60·32/96 = 20, iC = 160, iT = iB = iM = 20.
			if( isFixedAspectRatio_ )
			{
				iL = size_.y * ( texSize_.x * texL ) / ( texSize_.y * ( texT + texM + texB ) );
				iR = size_.y * ( texSize_.x * texR ) / ( texSize_.y * ( texT + texM + texB ) );
				iC = size_.x - ( iL + iR );
				iB = size_.y * ( texSize_.y * texB ) / ( texSize_.y * ( texT + texM + texB ) );
				iT = size_.y * ( texSize_.y * texT ) / ( texSize_.y * ( texT + texM + texB ) );
				iM = size_.y - ( iT + iB );
			}
			else
			{
				// テクスチャの縁部を厚みに変換し、厚みが解像度依存しないよう調整.
				iL = texSize_.x * texL / resolutionRatio * dpiRatio;
				// Example: 96-px texture, texL 1/3, resolutionRatio 2, dpiRatio 1: iL = 32/2 = 16;
				// with iR also 16 and size_.x 200, iC = 168.
				iR = texSize_.x * texR / resolutionRatio * dpiRatio;
				iC = size_.x - ( iL + iR );
				iB = texSize_.y * texB / resolutionRatio * dpiRatio;
				iT = texSize_.y * texT / resolutionRatio * dpiRatio;
				iM = size_.y - ( iT + iB );
			}
			// Because iC and iM are size minus borders, rL+rC+rR and rT+rM+rB each equal 1. iC or
			// iM can be zero or negative when the borders exceed the size. A zero size_ component
			// makes these ratios non-finite.
			float	rL = iL / size_.x;	// 0～1.
			float	rC = iC / size_.x;	// 0～1.
			float	rR = iR / size_.x;	// 0～1.
			float	rB = iB / size_.y;	// 0～1.
			float	rM = iM / size_.y;	// 0～1.
			float	rT = iT / size_.y;	// 0～1.

			// 格子点のカラー(colYX: Yは上から、Xは左からの番号).
			UnityEngine.Color	col00, col01, col02, col03;
			UnityEngine.Color	col10, col11, col12, col13;
			UnityEngine.Color	col20, col21, col22, col23;
			UnityEngine.Color	col30, col31, col32, col33;
			{
				col30 = colors_[0];	// 左下頂点.
				col00 = colors_[1];	// 左上頂点.
				col33 = colors_[2];	// 右下頂点.
				col03 = colors_[3];	// 右上頂点.
				// 左右の辺を線形補完.
				col10 = col00 * (rM + rB) + col30 * rT;
				col20 = col00 * rB + col30 * (rT + rM);
				col13 = col03 * (rM + rB) + col33 * rT;
				col23 = col03 * rB + col33 * (rT + rM);

				// 横方向に線形補完.
				col01 = col00 * (rC + rR) + col03 * rL;
				col02 = col00 * rR + col03 * (rL + rC);
				col11 = col10 * (rC + rR) + col13 * rL;
				col12 = col10 * rR + col13 * (rL + rC);
				col21 = col20 * (rC + rR) + col23 * rL;
				col22 = col20 * rR + col23 * (rL + rC);
				col31 = col30 * (rC + rR) + col33 * rL;
				col32 = col30 * rR + col33 * (rL + rC);
			}

			//----------------------------------------------------
			//	セルの番号は以下の通り.
			//	 0 | 1 | 2
			//	---+---+---
			//	 3 | 4 | 5
			//	---+---+---
			//	 6 | 7 | 8
			//	各セルの頂点は 左下, 左上, 右下, 右上 の順.
			//----------------------------------------------------
			for( int col = 0; col < BASE_DIV_NUM; col++ )
			{
				// The geometry is centred on the origin with y up. The centre cell spans ±iC/2 and
				// ±iM/2, and the borders extend outward, so the total width is iL+iC+iR = size_.x.
				UnityEngine.Vector2	geoLU;		// [out.]座標(左上).
				UnityEngine.Vector2	geoRD;		// [out.]座標(右下).
				UnityEngine.Vector2	uvLU;		// [out.]UV座標(左上).
				UnityEngine.Vector2	uvRD;		// [out.]UV座標(右下).
				UnityEngine.Color	geoColLU;	// [out.]色(左上).
				UnityEngine.Color	geoColRU;	// [out.]色(右上).
				UnityEngine.Color	geoColRD;	// [out.]色(右下).
				UnityEngine.Color	geoColLD;	// [out.]色(左下).

				switch( col )
				{
				//---------------------------
				// 上段.
				//---------------------------
				case 0:
					{
						geoLU.x  = iC * -0.5f + iL * -1;
						geoLU.y  = iM *  0.5f + iT *  1;
						geoRD.x  = iC * -0.5f;
						geoRD.y  = iM *  0.5f;
						uvLU.x   = texU;
						uvLU.y   = 1.0f - texV;
						uvRD.x   = texU + texL;
						uvRD.y   = 1.0f - (texV + texT);

						geoColLU = col00;	geoColRU = col01;
						geoColLD = col10;	geoColRD = col11;
					}
					break;
				case 1:
					{
						geoLU.x  = iC * -0.5f;
						geoLU.y  = iM *  0.5f + iT *  1;
						geoRD.x  = iC *  0.5f;
						geoRD.y  = iM *  0.5f;
						uvLU.x   = texU + texL;
						uvLU.y   = 1.0f - texV;
						uvRD.x   = texU + texL + texC;
						uvRD.y   = 1.0f - (texV + texT);

						geoColLU = col01;	geoColRU = col02;
						geoColLD = col11;	geoColRD = col12;
					}
					break;
				case 2:
					{
						geoLU.x  = iC *  0.5f;
						geoLU.y  = iM *  0.5f + iT *  1;
						geoRD.x  = iC *  0.5f + iR *  1;
						geoRD.y  = iM *  0.5f;
						uvLU.x   = texU + texL + texC;
						uvLU.y   = 1.0f - texV;
						uvRD.x   = texU + texL + texC + texR;
						uvRD.y   = 1.0f - (texV + texT);

						geoColLU = col02;	geoColRU = col03;
						geoColLD = col12;	geoColRD = col13;
					}
					break;
				//---------------------------
				// 中段.
				//---------------------------
				case 3:
					{
						geoLU.x  = iC * -0.5f + iL * -1;
						geoLU.y  = iM *  0.5f;
						geoRD.x  = iC * -0.5f;
						geoRD.y  = iM * -0.5f;
						uvLU.x   = texU;
						uvLU.y   = 1.0f - (texV + texT);
						uvRD.x   = texU + texL;
						uvRD.y   = 1.0f - (texV + texT + texM);

						geoColLU = col10;	geoColRU = col11;
						geoColLD = col20;	geoColRD = col21;
					}
					break;
				case 4:
				// col only runs from 0 to 8; the default label satisfies C# definite assignment of
				// the cell variables.
				default:
					{
						geoLU.x  = iC * -0.5f;
						geoLU.y  = iM *  0.5f;
						geoRD.x  = iC *  0.5f;
						geoRD.y  = iM * -0.5f;
						uvLU.x   = texU + texL;
						uvLU.y   = 1.0f - (texV + texT);
						uvRD.x   = texU + texL + texC;
						uvRD.y   = 1.0f - (texV + texT + texM);

						geoColLU = col11;	geoColRU = col12;
						geoColLD = col21;	geoColRD = col22;
					}
					break;
				case 5:
					{
						geoLU.x  = iC *  0.5f;
						geoLU.y  = iM *  0.5f;
						geoRD.x  = iC *  0.5f + iR *  1;
						geoRD.y  = iM * -0.5f;
						uvLU.x   = texU + texL + texC;
						uvLU.y   = 1.0f - (texV + texT);
						uvRD.x   = texU + texL + texC + texR;
						uvRD.y   = 1.0f - (texV + texT + texM);

						geoColLU = col12;	geoColRU = col13;
						geoColLD = col22;	geoColRD = col23;
					}
					break;
				//---------------------------
				// 下段.
				//---------------------------
				case 6:
					{
						geoLU.x  = iC * -0.5f + iL * -1;
						geoLU.y  = iM * -0.5f;
						geoRD.x  = iC * -0.5f;
						geoRD.y  = iM * -0.5f + iB * -1;
						uvLU.x   = texU;
						uvLU.y   = 1.0f - (texV + texT + texM);
						uvRD.x   = texU + texL;
						uvRD.y   = 1.0f - (texV + texT + texM + texB);

						geoColLU = col20;	geoColRU = col21;
						geoColLD = col30;	geoColRD = col31;
					}
					break;
				case 7:
					{
						geoLU.x  = iC * -0.5f;
						geoLU.y  = iM * -0.5f;
						geoRD.x  = iC *  0.5f;
						geoRD.y  = iM * -0.5f + iB * -1;
						uvLU.x   = texU + texL;
						uvLU.y   = 1.0f - (texV + texT + texM);
						uvRD.x   = texU + texL + texC;
						uvRD.y   = 1.0f - (texV + texT + texM + texB);

						geoColLU = col21;	geoColRU = col22;
						geoColLD = col31;	geoColRD = col32;
					}
					break;
				case 8:
					{
						geoLU.x  = iC *  0.5f;
						geoLU.y  = iM * -0.5f;
						geoRD.x  = iC *  0.5f + iR *  1;
						geoRD.y  = iM * -0.5f + iB * -1;
						uvLU.x   = texU + texL + texC;
						uvLU.y   = 1.0f - (texV + texT + texM);
						uvRD.x   = texU + texL + texC + texR;
						uvRD.y   = 1.0f - (texV + texT + texM + texB);

						geoColLU = col22;	geoColRU = col23;
						geoColLD = col32;	geoColRD = col33;
					}
					break;
				}

				// セルの先頭頂点番号を求める.
				int	n = 4 * col;

				// 4頂点の座標を決定.
				vertices[n + 0] = new UnityEngine.Vector3( geoLU.x, geoRD.y, 0 );
				// Each cell's vertices sit at 4·col in the order bottom-left, top-left,
				// bottom-right, top-right. The uv and colors arrays use the same order, and the
				// triangle indices rely on it.
				vertices[n + 1] = new UnityEngine.Vector3( geoLU.x, geoLU.y, 0 );
				vertices[n + 2] = new UnityEngine.Vector3( geoRD.x, geoRD.y, 0 );
				vertices[n + 3] = new UnityEngine.Vector3( geoRD.x, geoLU.y, 0 );
				// 4頂点のUVを決定.
				uv[n + 0] = new UnityEngine.Vector2( uvLU.x, uvRD.y );
				uv[n + 1] = new UnityEngine.Vector2( uvLU.x, uvLU.y );
				uv[n + 2] = new UnityEngine.Vector2( uvRD.x, uvRD.y );
				uv[n + 3] = new UnityEngine.Vector2( uvRD.x, uvLU.y );
				// 4頂点の色を決定.
				colors[n + 0] = geoColLD;
				colors[n + 1] = geoColLU;
				colors[n + 2] = geoColRD;
				colors[n + 3] = geoColRU;
			}

			for( int col = 0; col < BASE_DIV_NUM; col++ )
			{
				int	n = 6 * col;
				int	m = 4 * col;
				// When the centre column has no width, cells 1, 4 and 7 get all six indices
				// pointing at one vertex, so they draw nothing. The same happens to cells 3, 4 and
				// 5 when the middle row has no height.
				if( (iC <= 0 && (col == 1 || col == 4 || col == 7) ) ||
					(iM <= 0 && (col == 3 || col == 4 || col == 5) ) )
				{
					// 同じ座標をかぶせる.
					for( int k = 0; k < 6; k++ )
					{
						triangles[n + k] = m;
					}
				}
				else	// 通常通り設定.
				{
					// The two triangles (bottom-left, top-left, bottom-right) and (bottom-right,
					// top-left, top-right) wind clockwise looking along +z, which Unity treats as
					// front-facing.
					triangles[n + 0] = m;
					triangles[n + 1] = m + 1;
					triangles[n + 2] = m + 2;
					triangles[n + 3] = m + 2;
					triangles[n + 4] = m + 1;
					triangles[n + 5] = m + 3;
				}
			}


			// パラメータをキャッシュ.
			meshBuf_.CacheParam( size_, colors_, animNo_ );
			meshBuf_.isCached = true;

			// メッシュの更新.
			mesh.Clear();
			mesh.vertices  = vertices;
			mesh.uv        = uv;
			mesh.colors    = colors;
			mesh.triangles = triangles;
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			mesh.Optimize();
			// SetupCollider then rebinds the collider to this rebuilt mesh, so the raycast shape
			// follows size and border changes.
			mesh.MarkDynamic();

			// 当たり判定を作り直す.
			SetupCollider();
		}

		//--------------------------------------------------------------------------------------
		//| 当たり判定.
		//--------------------------------------------------------------------------------------
		// 当たり判定を追加.
		private void AddCollider()
		{
			// This adds a collider only when a display exists and none is registered yet.
			if( dispObj_ != null && GetCollider() == null )
			{
				UnityEngine.GameObject	go   = dispObj_.GetGameObject();
				UnityEngine.MeshFilter	mesh = dispObj_.GetMeshFilter();
				// メッシュコライダーの追加.
				UnityEngine.MeshCollider	meshCollider = go.AddComponent< UnityEngine.MeshCollider >();
				meshCollider.sharedMesh = mesh.mesh;
				dispObj_.SetMeshCollider( meshCollider );
			}
		}

		// 当たり判定を削除.
		private void DeleteCollider()
		{
			if( dispObj_ != null && GetCollider() != null )
			{
				UnityEngine.Object.Destroy( GetCollider() );
				dispObj_.SetMeshCollider( null );
			}
		}

		// 当たり判定を取得.
		private UnityEngine.MeshCollider GetCollider() {
			// This returns null before InitDisp and after TermDisp, which UpdateInput relies on to
			// skip input.
			if( dispObj_ != null )
			{
				return dispObj_.GetMeshCollider();
			}
			return null;
		}

		// 当たり判定の再設定.
		private void SetupCollider()
		{
			// This runs after every mesh rebuild.
			if( dispObj_ != null )
			{
				UnityEngine.MeshCollider	collider = dispObj_.GetMeshCollider();
				if( collider != null )
				{
					// Noneを一回かまさないと反映されない.
					collider.sharedMesh = null;
					// 指定したメッシュが常に使用されるように再設定.
					collider.sharedMesh = dispObj_.GetMesh();
				}
			}
		}

		//------------------------------
		// ステート制御.
		//------------------------------
		// ステートを設定.
		private void SetState( State state ) { state_ = state; }


		//------------------------------
		// ボタン挙動
		//------------------------------
		// タッチ時.
		private void OnTouch()
		{
			// Taking focus can fail, and IsFocus is checked, so the button stays Idle while
			// another control keeps focus.
			SetFocus( true );	// フォーカスを確保.
			if( IsFocus() )		// フォーカス確保に成功した場合.
				SetState( State.Touch );
		}

		// 決定時.
		private void OnDecide()
		{
			// Focus is released before entering Decide, so other controls can take input while
			// this one stays decided.
			SetFocus( false );	// フォーカスを開放.
			SetState( State.Decide );
		}

		//--------------------------------------------------------------------------------------
		//| キャッシュ.
		//--------------------------------------------------------------------------------------
		// メッシュバッファ.
		private struct MeshBuf
		{
			/// <summary>
			/// MeshBuf is a struct used through the field meshBuf_, so these methods change that
			/// field in place. It needs its own colour array, and Init must run before Clear.
			/// </summary>
			public void	Init()
			{
				colors = new UnityEngine.Color[4];
				solritor.Debug.Assert( colors != null );

				Clear();
			}
			public void	Term()
			{
				// After Term the array is null, so Clear or CacheParam would throw until Init runs
				// again.
				colors = null;
			}
			public void	Clear()
			{
				isCached	= false;
				size		= UnityEngine.Vector2.zero;
				for( int i = 0; i < 4; i++ )
				{
					colors[i] = UnityEngine.Color.white;
				}
				animNo		= 0;
			}
			public void	CacheParam( UnityEngine.Vector2 _size, UnityEngine.Color[] _colors, int _animNo )
			{
				// Colours are copied element by element, so later edits to colors_ differ from the
				// cache and force a rebuild.
				size = _size;
				for( int i = 0; i < 4; i++ )
				{
					colors[i] = _colors[i];
				}
				animNo = _animNo;
			}
			public bool	IsParamEqualToCache( UnityEngine.Vector2 _size, UnityEngine.Color[] _colors, int _animNo )
			{
				// Unity's Vector2 and Color equality are approximate, so tiny changes do not
				// trigger a rebuild.
				if( _size != size )		return false;
				for( int i = 0; i < 4; i++ )
				{
					if( _colors[i] != colors[i] )
						return false;
				}
				if( _animNo != animNo )	return false;

				return true;
			}

			// フラグ.
			public	bool			isCached;	// キャッシュされているか.
			// パラメータ.
			public	UnityEngine.Vector2	size;		// サイズ.
			public	UnityEngine.Color[]	colors;		// カラー.
			public	int				animNo;		// アニメ番号.
		};

		// TRSバッファ.
		private struct TRSBuf
		{
			/// <summary>
			/// These values match a new GameObject's default transform, so Update writes only
			/// values that differ from the defaults.
			/// </summary>
			public void	Clear()
			{
				pos   = UnityEngine.Vector3.zero;
				rot   = UnityEngine.Vector3.zero;
				scale = UnityEngine.Vector3.one;
			}

			public	UnityEngine.Vector3	pos;	// 座標.
			public	UnityEngine.Vector3	rot;	// 回転.
			public	UnityEngine.Vector3	scale;	// スケール.
		};
	};
}
