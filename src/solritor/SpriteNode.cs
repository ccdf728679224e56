/*
 * Drives one Unity GameObject per sprite node. InitDisp creates the object, or reuses a same-named
 * object under a prefab and then treats the node as Prefab; for Normal nodes it also adds a
 * MeshFilter, a MeshRenderer and four-vertex buffers. Setters only store values. Update later
 * writes position, rotation and scale to the Transform, and for Normal nodes SetupDisp builds the
 * quad mesh from the cell, material, flips, pivot and colors. TRSBuf and MeshBuf remember the last
 * applied inputs so unchanged work is skipped. TermDisp destroys the Unity objects; InitDisp must
 * run before Update, SetDisp or Clone.
 */
using UnityEngine;

namespace solritor
{
	/// <summary>
	/// スプライトノード
	/// </summary>
	public class SpriteNode
	{
		// 優先度定義
		public const float INVALID_PRIO = -123456f;

		/// <summary>
		/// 表示物
		/// </summary>
		DispObject	dispObj_;						// 表示物

		/// <summary>
		/// Both indices are stored by InitDisp and only returned through getters here.
		/// </summary>
		int			arrayIndex_;					// 配列のインデックス
		int			parentIndex_;					// 親ノードのインデックス
		SpriteNodeType	type_;						// ノード種

		// 表示情報
		SpriteCell	cell_;							// 描画セル
		/// <summary>
		/// Created by InitDisp and released by TermDisp, so it is null before the first InitDisp
		/// and after teardown.
		/// </summary>
		SpriteAnimValue	animValue_;					// アニメ結果
		MeshBuf		meshBuf_;						// メッシュのキャッシュ。書き換える度にメッシュ化はキャッシュに負荷がかかるので、同じ場合は再構築しないようにする。
		TRSBuf		trsBuf_;						// Transformのキャッシュ。書き換える度にキャッシュアクセスが発生するので、差があるときだけ書き換えるように防ぐ。

		// 動的なパラメータ
		Vector3		pos_;							// 座標
		Vector3		rot_;							// 回転
		Vector3		scale_;							// スケール
		Vector3		posOfs_;						// 座標オフセット
		/// <summary>
		/// Multiplied into each vertex alpha, together with vtxAlpha_, when SetupDisp rebuilds the
		/// mesh.
		/// </summary>
		float		alpha_;							// α値
		bool		isFlipH_;						// 左右反転フラグ
		bool		isFlipV_;						// 上下反転フラグ
		/// <summary>
		/// The node is shown only when all four visibility flags are true; InitDisp sets each of
		/// them to true.
		/// </summary>
		bool		isDispBySprite_;				// コンテナごとの表示フラグ
		bool		isDispByIndiv_;					// スプライト制御IDによる表示フラグ
		bool		isDispByAnim_;					// アニメによる表示フラグ
		bool		isDispByHideAttr_;				// 非表示参照属性による表示フラグ
		/// <summary>
		/// Added to the cell pivot in SetupDisp, measured in units of the cell size.
		/// </summary>
		Vector2		pivotOfs_;						// 中央点からの差分
		Color		vtxColor_;						// 頂点カラー
		float		vtxAlpha_;						// 頂点α値
		/// <summary>
		/// Inset in texture pixels applied to every UV edge, pulling sampling inward from the cell
		/// border.
		/// </summary>
		float		uvMargin_;						// uvの端のマージン
		/// <summary>
		/// Starts at INVALID_PRIO and is only stored and returned through prio in this class.
		/// </summary>
		float		prio_ = INVALID_PRIO;			// 優先度

		//-------------------------------------------
		// コンストラクタ/デストラクタ
		//-------------------------------------------
		public SpriteNode()
		{
			dispObj_ = null;

			arrayIndex_ = 0;
			parentIndex_ = 0;

			type_ = SpriteNodeType.Invalid;

			cell_ = null;
			animValue_ = null;
			// Clearing both caches means the first Update writes the full transform, and the first
			// SetupDisp builds its buffers instead of comparing.
			meshBuf_.Clear();
			trsBuf_.Clear();

			pos_ = Vector3.zero;
			rot_ = Vector3.zero;
			scale_ = Vector3.one;
			posOfs_ = Vector3.zero;
			alpha_ = 1.0f;
			isFlipH_ = false;
			isFlipV_ = false;
			isDispBySprite_ = false;
			isDispByIndiv_ = false;
			isDispByAnim_ = false;
			isDispByHideAttr_ = false;
			pivotOfs_ = Vector2.zero;
			vtxColor_ = Color.white;
			vtxAlpha_ = 1.0f;
			uvMargin_ = 0f;
		}
		//-------------------------------------------
		/// <summary>
		/// 前削除
		/// </summary>
		public void	PreDestroy()
		{
			TermDisp();
		}

		//-------------------------------------------
		/// <summary>
		/// クローンを作成する
		/// </summary>
		public SpriteNode	Clone( Transform prefab = null )
		{
			// Builds the copy through InitDisp with the source's name, indices, type and layer, so
			// the copy gets its own GameObject; the source must still own one. InitDisp also
			// creates dest.animValue_, which is why CopyFrom can run afterwards.
			SpriteNode	dest = new SpriteNode();
			Debug.Assert( dest != null );

			// メッシュ初期化(構成ノード数の関係でここで)
			dest.InitDisp( dispObj_.GetGameObject().name,
							arrayIndex_, parentIndex_, type_, dispObj_.GetGameObject().layer
							, prefab
						);
			// The copy starts without a cell, so its quad buffers are not filled until SetCell
			// supplies one.
			dest.cell_ = null;
			dest.animValue_.CopyFrom( animValue_ );
			dest.pos_ = pos_;
			dest.rot_ = rot_;
			dest.scale_ = scale_;
			dest.posOfs_ = posOfs_;
			dest.alpha_ = alpha_;
			dest.isFlipH_ = isFlipH_;
			dest.isFlipV_ = isFlipV_;
			dest.isDispBySprite_ = isDispBySprite_;
			dest.isDispByIndiv_ = isDispByIndiv_;
			dest.isDispByAnim_ = isDispByAnim_;
			dest.isDispByHideAttr_ = isDispByHideAttr_;
			dest.pivotOfs_ = pivotOfs_;
			// When a prefab is given, the copy keeps the default white color and vertex alpha 1
			// instead of the source's values.
			if( prefab == null ){
				dest.vtxColor_ = vtxColor_;
				dest.vtxAlpha_ = vtxAlpha_;
			}
			dest.uvMargin_ = uvMargin_ ;

			return dest;
		}

		//-------------------------------------------
		/// <summary>
		/// 更新
		/// </summary>
		public void	Update()
		{
			// There is nothing to update before InitDisp or after TermDisp.
			if( dispObj_ == null ){
				return;
			}

			// 無効なノードならば何もしない
			if( type_ == SpriteNodeType.Invalid ){
				return;
			}

			// GameObjectを取得しておく
			Transform	trans = GetDispObject().GetTransform();

			// With no cached transform, all three components are written once and remembered.
			if( trsBuf_.isCached == false ){
				trans.localPosition = pos_;
				trsBuf_.pos = pos_;
				trans.localEulerAngles = rot_;
				trsBuf_.rot = rot_;
				trans.localScale = scale_;
				trsBuf_.scale = scale_;
				trsBuf_.isCached = true;
			}else{
				// Unity's Vector3 != is approximate, so changes below its tolerance are not
				// written to the Transform.
				bool	updatePos = (pos_ != trsBuf_.pos);
				bool	updateRot = (rot_ != trsBuf_.rot);
				bool	updateScale = (scale_ != trsBuf_.scale);

				if( updatePos ){
					trans.localPosition = pos_;
					trsBuf_.pos = pos_;
				}
				if( updateRot ){
					trans.localEulerAngles = rot_;
					trsBuf_.rot = rot_;
				}
				if( updateScale || updateRot ){
					// スケールは反転情報で少し特殊な設定方法になるから
					// スケールだけではなく回転も考慮する
					//
					trans.localScale = scale_;
					trsBuf_.scale = scale_;
				}
			}

			// Normal nodes apply visibility and rebuild the mesh in SetupDisp. Prefab nodes only
			// toggle the GameObject's active state from the four flags.
			if( type_ == SpriteNodeType.Normal ){
				SetupDisp();
			}else if( type_ == SpriteNodeType.Prefab ){
				SetDisp( (isDispBySprite_ == true)
						&&(isDispByIndiv_ == true)
						&&(isDispByAnim_ == true)
						&&(isDispByHideAttr_ == true)
						, true );
			}
		}

		//-------------------------------------------
		/// <summary>
		/// 表示物関連
		/// </summary>
		public void	InitDisp( string nodeName, int arrayIndex, int parentIndex, SpriteNodeType type, int layer
					, Transform prefab = null )
		{
			// 表示オブジェクトの生成
			dispObj_ = new DispObject();
			GameObject		obj = null;
			// Transform.Find looks under the prefab by name or path. A hit reuses that object and
			// switches the node to Prefab, so no mesh components are added.
			if( prefab ){
				Transform	objTr = prefab.Find( nodeName );
				
				if( objTr ){
					obj = objTr.gameObject;
					type = SpriteNodeType.Prefab;
				}else{
					// 特例処理: この関数が呼ばれる事がある。余計な警告なので抑制
					if( nodeName != "root" ){
						Debug.Print( "<color=red>solritorSpriteNode: Not find node in prefab nodeName=" + nodeName + "</color>" );
					}
				}
			}

			// Without a prefab match, a new empty GameObject with the node name is created.
			if( !obj ){
				obj = new GameObject( nodeName );
			}
			obj.layer = layer;
			dispObj_.SetGameObject( obj );
			dispObj_.SetTransform( obj.transform );

			// Only Normal nodes get a mesh, a renderer and buffers: 4 vertices, 4 UVs, 4 colors
			// and 6 indices for two triangles, which SetupDisp fills in place.
			if( type == SpriteNodeType.Normal ){
				MeshFilter		meshFilter = obj.AddComponent<MeshFilter>();
				meshFilter.mesh = new Mesh();
				dispObj_.SetMesh( meshFilter.mesh );
				dispObj_.SetMeshFilter( meshFilter );


				MeshRenderer	meshRenderer = obj.AddComponent<MeshRenderer>();
				dispObj_.SetMeshRenderer( meshRenderer );

				meshBuf_.vertices = new Vector3[4];
				meshBuf_.uv = new Vector2[4];
				meshBuf_.colors = new Color[4];
				meshBuf_.triangles = new int[6];
			}

			animValue_ = new SpriteAnimValue();
			Debug.Assert( animValue_ != null );

			arrayIndex_ = arrayIndex;
			parentIndex_ = parentIndex;
			type_ = type;

			isDispBySprite_ = true;
			isDispByIndiv_ = true;
			isDispByAnim_ = true;
			isDispByHideAttr_ = true;
		}

		/// <summary>
		/// Tears down in dependency order: clears the material while the renderer still exists,
		/// destroys the mesh before its filter, then destroys the GameObject itself, including one
		/// reused from a prefab. Object.Destroy takes effect at the end of the frame, so the
		/// references are cleared here at once.
		/// </summary>
		public void	TermDisp()
		{
			// animValue_
			if( animValue_ != null ){
				animValue_.PreDestroy();
				animValue_ = null;
			}

			cell_ = null;
			SetMaterial( null );
			meshBuf_.Clear();

			if( dispObj_ != null ){
				MeshRenderer	renderer = dispObj_.GetMeshRenderer();
				if( renderer != null ){
					Object.Destroy( renderer );
					dispObj_.SetMeshRenderer( null );
				}

				MeshFilter		filter = dispObj_.GetMeshFilter();
				if( filter != null ){
					Object.Destroy( filter.mesh );
					filter.mesh = null;
					dispObj_.SetMesh( null );

					Object.Destroy( filter );
					dispObj_.SetMeshFilter( null );
				}

				GameObject		obj = dispObj_.GetGameObject();
				if( obj != null ){
					Object.Destroy( obj );
					dispObj_.SetGameObject( null );
					dispObj_.SetTransform( null );
				}

				dispObj_ = null;
			}
		}
		//-------------------------------------------
		/// <summary>
		/// 表示物を取得する
		/// </summary>
		public DispObject GetDispObject()
		{
			return dispObj_;
		}

		//-------------------------------------------
		/// <summary>
		/// 配列のインデックスを取得する
		/// </summary>
		public int GetArrayIndex()
		{
			return arrayIndex_;
		}
		//-------------------------------------------
		/// <summary>
		/// 親ノードのインデックスを取得する
		/// </summary>
		public int GetParentNodeIndex()
		{
			return parentIndex_;
		}

		//-------------------------------------------
		/// <summary>
		/// ノード種を取得する
		/// </summary>
		public SpriteNodeType GetNodeType()
		{
			return type_;
		}

		//-------------------------------------------
		/// <summary>
		/// マテリアルを設定する
		/// </summary>
		public void SetMaterial( Material material )
		{
			if( dispObj_ == null ){
				return;
			}
			MeshRenderer	meshRenderer = dispObj_.GetMeshRenderer();
			if( meshRenderer != null ){
				meshRenderer.sharedMaterial = material;
			}
		}

		//-------------------------------------------
		/// <summary>
		/// セルを指定する
		/// </summary>
		public void	SetCell( SpriteCell cell )
		{
			cell_ = cell;
		}

		//-------------------------------------------
		/// <summary>
		/// 位置を設定する
		/// </summary>
		public void	SetPos( Vector3 pos )
		{
			pos_ = pos;
		}

		//-------------------------------------------
		/// <summary>
		/// 回転を設定する
		/// </summary>
		public void	SetRot( Vector3 rot )
		{
			rot_ = rot;
		}

		//-------------------------------------------
		/// <summary>
		/// スケールを設定する
		/// </summary>
		public void	SetScale( Vector3 scale )
		{
			scale_ = scale;
		}

		//-------------------------------------------
		/// <summary>
		/// 座標オフセットを設定する
		/// </summary>
		public void SetPosOffset( Vector3 posOfs )
		{
			posOfs_ = posOfs;
		}

		//-------------------------------------------
		/// <summary>
		/// α値を設定する
		/// </summary>
		public void	SetAlpha( float alpha )
		{
			alpha_ = alpha;
		}
		//-------------------------------------------
		/// <summary>
		/// α値を取得する
		/// </summary>
		public float	GetAlpha()
		{
			return alpha_;
		}

		//-------------------------------------------
		/// <summary>
		/// 左右反転フラグを設定する
		/// </summary>
		public void	SetFlipH( bool isFlipH )
		{
			isFlipH_ = isFlipH;
		}
		//-------------------------------------------
		/// <summary>
		/// 上下反転フラグを設定する
		/// </summary>
		public void	SetFlipV( bool isFlipV )
		{
			isFlipV_ = isFlipV;
		}

		//-------------------------------------------
		/// <summary>
		/// 表示フラグを設定する
		/// </summary>
		public void	SetDisp( bool isDisp )
		{
			// Passes isImmediately false, so nothing is applied here; the shown state follows the
			// SetDispBy flags on the next Update.
			SetDisp( isDisp, false );
		}
		public void	SetDisp( bool isDisp, bool isImmediately )
		{
			// Writes at once: Normal nodes toggle the renderer, Prefab nodes toggle the
			// GameObject. InitDisp must have run.
			if( isImmediately == true ){
				if( type_ == SpriteNodeType.Normal ){
					dispObj_.GetMeshRenderer().enabled = isDisp;
				}else if( type_ == SpriteNodeType.Prefab ){
					dispObj_.GetGameObject().SetActive( isDisp );
				}
			}
		}

		//-------------------------------------------
		/// <summary>
		/// コンテナ全体の表示フラグを設定する
		/// </summary>
		public void SetDispBySprite( bool isDisp )
		{
			isDispBySprite_ = isDisp;
		}

		//-------------------------------------------
		/// <summary>
		/// 解析IDの表示フラグを設定する
		/// </summary>
		public void SetDispByIndividual( bool isDisp )
		{
			isDispByIndiv_ = isDisp;
		}

		//-------------------------------------------
		/// <summary>
		/// アニメ表示フラグを設定する
		/// </summary>
		public void	SetDispByAnim( bool isDisp )
		{
			isDispByAnim_ = isDisp;
		}

		//-------------------------------------------
		/// <summary>
		/// 非表示属性による表示フラグを設定する
		/// </summary>
		public void SetDispByHideAttribute( bool isDisp )
		{
			isDispByHideAttr_ = isDisp;
		}

		//-------------------------------------------
		/// <summary>
		/// 中央点からの差を設定する
		/// </summary>
		public void	SetPivotOffset( Vector2 pivotOfs )
		{
			pivotOfs_ = pivotOfs;
		}

		//===========================================
		/// <summary>
		/// 頂点カラーを指定する
		/// </summary>
		public void SetVertexColor( Color vtxColor )
		{
			// For Prefab nodes, the SpriteRenderer is written only when the color changes, with
			// alpha scaled by vtxAlpha_; for example, color alpha 1 and vtxAlpha_ 0.5 give 0.5.
			// Normal nodes just store the color for SetupDisp.
			if( (type_ == SpriteNodeType.Prefab) &&
				(vtxColor_ != vtxColor) ){
				SpriteRenderer	renderer = dispObj_.GetGameObject().GetComponent<SpriteRenderer>();
				if( renderer ){
					renderer.color = new Color( vtxColor.r, vtxColor.g, vtxColor.b, vtxColor.a * vtxAlpha_ );
				}
			}
			vtxColor_ = vtxColor;
		}

		//-------------------------------------------
		/// <summary>
		/// 頂点カラーのα値を指定する
		/// </summary>
		public void SetVertexAlpha( float vtxAlpha )
		{
			// Mirrors SetVertexColor: the new alpha is combined with the stored color before it is
			// written.
			if( (type_ == SpriteNodeType.Prefab) &&
				(vtxAlpha_ != vtxAlpha) ){
				SpriteRenderer	renderer = dispObj_.GetGameObject().GetComponent<SpriteRenderer>();
				if( renderer ){
					renderer.color = new Color( vtxColor_.r, vtxColor_.g, vtxColor_.b, vtxColor_.a * vtxAlpha );
				}
			}
			vtxAlpha_ = vtxAlpha;
		}

		//-------------------------------------------
		/// <summary>
		/// UVのマージンを指定する
		/// </summary>
		public void	SetUvMargin( float uvMargin )
		{
			uvMargin_ = uvMargin;
		}

		//-------------------------------------------
		/// <summary>
		/// アニメ値キャッシュを取得する
		/// </summary>
		public SpriteAnimValue	GetAnimValueCache()
		{
			return animValue_;
		}

		//-------------------------------------------
		/// <summary>
		/// 当たり判定を追加する
		/// </summary>
		public void AddCollider()
		{
			// メッシュタイプ以外では当たり判定を付けられない
			if( type_ != SpriteNodeType.Normal ){
				return;
			}


			// Only one collider is added. It shares the filter's mesh, which SetupCollider
			// refreshes after each rebuild.
			if( (dispObj_ != null) &&
				(GetCollider() == null) ){
				GameObject	obj = dispObj_.GetGameObject();
				MeshFilter	meshFilter = dispObj_.GetMeshFilter();
				MeshCollider	collider = obj.AddComponent<MeshCollider>();
				collider.sharedMesh = meshFilter.mesh;
				dispObj_.SetMeshCollider( collider );
			}
		}
		//-------------------------------------------
		/// <summary>
		/// 当たり判定を削除する
		/// </summary>
		public void DeleteCollider()
		{
			// メッシュタイプ以外では当たり判定を付けられない
			if( type_ != SpriteNodeType.Normal ){
				return;
			}



			if( (dispObj_ != null) &&
				(GetCollider() != null) ){
				Object.Destroy( GetCollider() );
				dispObj_.SetMeshCollider( null );
			}
		}
		//-------------------------------------------
		/// <summary>
		/// 当たり判定を取得する
		/// </summary>
		public MeshCollider GetCollider()
		{
			if( dispObj_ != null ){
				return dispObj_.GetMeshCollider();
			}

			return null;
		}


		//###########################################
		/// <summary>
		/// 表示を更新する
		/// </summary>
		void SetupDisp()
		{
			// MeshFilter/MeshRendererを取得する
			Mesh mesh = dispObj_.GetMesh();
			MeshRenderer meshRenderer = dispObj_.GetMeshRenderer();

			// 表示フラグが送られていない場合は表示しない
			bool	isDisp = ((isDispBySprite_ == true)
						&&(isDispByIndiv_ == true)
						&&(isDispByAnim_ == true)
						&&(isDispByHideAttr_ == true)
						);
			// The renderer is disabled before any other work, so a hidden node skips mesh building
			// entirely.
			meshRenderer.enabled = isDisp;
			if( isDisp == false ){
				return;
			}

			// Materialを取得する
			Material	material = meshRenderer.sharedMaterial;

			// When every input matches the cache, the method returns before the mesh is reassigned
			// and the collider refreshed.
			if( meshBuf_.isCached == true ){
				if( meshBuf_.IsParamEqualToCache( cell_, material, posOfs_
									, alpha_, isFlipH_, isFlipV_, pivotOfs_
									, vtxColor_, vtxAlpha_, uvMargin_
								) == true ){
					return;
				}else{
					meshBuf_.isCached = false;
				}
			}

			// Buffers are refilled only when a cell and a material exist; otherwise the existing
			// buffer contents are pushed to the mesh unchanged.
			if((meshBuf_.isCached == false) &&
				(cell_ != null) && (material != null) ){
				// UV算出用の転送素材情報を取得する
				Vector2	imageSize = new Vector2( material.mainTexture.width, material.mainTexture.height );

				Vector2	cellPos = cell_.Pos;
				Vector2	cellSize = cell_.Size;
				// The material needs a mainTexture to supply the size. Cell y runs down from the
				// top while UV v runs up, hence the 1 minus. Example: a cell at (0,0) sized 32x32
				// in a 128x128 texture, with margin 0, gives uv0 (0,1) and uv1 (0.25,0.75).
				Vector2	uv0 = new Vector2(
					(cellPos.x + uvMargin_) / imageSize.x,
					1f - (cellPos.y + uvMargin_) / imageSize.y
				);
				Vector2	uv1 = new Vector2(
					(cellPos.x + cellSize.x - uvMargin_) / imageSize.x,
					1f - (cellPos.y + cellSize.y - uvMargin_) / imageSize.y
				);

				// スケール分は適用済み
				Vector3[]	vertices = meshBuf_.vertices;

				Vector2	offset = Vector2.zero;
				Vector2	size = Vector2.zero;
				// The pivot offset is negated on flipped axes before the vertices themselves are
				// negated. This makes pivotOfs_ move the quad in the same screen direction whether
				// flipped or not, while the cell's own pivot mirrors with the image.
				Vector2	offsetPivotOfs = pivotOfs_;
				if( isFlipH_ == true ){
					offsetPivotOfs.x = -offsetPivotOfs.x;
				}
				if( isFlipV_ == true ){
					offsetPivotOfs.y = -offsetPivotOfs.y;
				}
				if( cell_ != null ){
					// Example: a 32x32 cell with pivot (0,0) and no offset gives (16,16), so the
					// quad spans -16..16 on both axes. With pivot.x 0.5 the x value becomes 32,
					// and x spans -32..0.
					Vector2	cellPivotOfs = new Vector2(
						cell_.Size.x * (0.5f + (cell_.Pivot.x + offsetPivotOfs.x)),
						// 縦表示が反転されているので合わせる
						cell_.Size.y * (1f - (0.5f + (cell_.Pivot.y + offsetPivotOfs.y)))
					);

					// 中央を起点に扱う
					Vector2	centerOfs = -cellPivotOfs;

					offset = centerOfs;
					size = cell_.Size;
				}
				// Vertices 0 and 2 sit at the lower y, and 1 and 3 at the upper y; posOfs_ shifts
				// all four before any flip.
				vertices[ 0 ] = posOfs_ + new Vector3( offset.x,			-(offset.y+size.y), 0f );	// lt
				vertices[ 1 ] = posOfs_ + new Vector3( offset.x,			-(offset.y),		0f );	// ld
				vertices[ 2 ] = posOfs_ + new Vector3( offset.x+size.x,		-(offset.y+size.y), 0f );	// rt
				vertices[ 3 ] = posOfs_ + new Vector3( offset.x+size.x,		-(offset.y),		0f );	// rd

				// Flipping mirrors about the node origin, so posOfs_ is mirrored along with the
				// quad.
				if( isFlipH_ == true ){
					for( int vi = 0; vi < 4; vi++ ){
						vertices[vi].x = -vertices[vi].x;
					}
				}
				if( isFlipV_ == true ){
					for( int vi = 0; vi < 4; vi++ ){
						vertices[vi].y = -vertices[vi].y;
					}
				}

				Vector2[]	uvs = meshBuf_.uv;
				{
					// Lower-y vertices take uv1.y, the bottom of the cell in the texture, so the
					// image appears upright.
					uvs[ 0 ] = new Vector2( uv0.x, uv1.y );		// lt
					uvs[ 1 ] = new Vector2( uv0.x, uv0.y );		// ld
					uvs[ 2 ] = new Vector2( uv1.x, uv1.y );		// rt
					uvs[ 3 ] = new Vector2( uv1.x, uv0.y );		// rd
				}

				Color[]	colors = meshBuf_.colors;
				// Final alpha is vtxColor_.a times alpha_ times vtxAlpha_; for example, 1, 0.5 and
				// 0.5 give 0.25.
				for( int ci=0; ci < 4; ci++ ){
					colors[ci] = vtxColor_;
					colors[ci].a *= alpha_ * vtxAlpha_;
				}

				int[]	triangles = meshBuf_.triangles;
				// Mirroring one axis reverses the winding, so the index order is swapped to keep
				// the same facing. Flipping both axes is a rotation and keeps the normal order.
				if( isFlipH_ ^ isFlipV_ ){
					triangles[ 0 ] = 0;
					triangles[ 1 ] = 2;
					triangles[ 2 ] = 1;
					triangles[ 3 ] = 1;
					triangles[ 4 ] = 2;
					triangles[ 5 ] = 3;
				}else{
					triangles[ 0 ] = 0;
					triangles[ 1 ] = 1;
					triangles[ 2 ] = 2;
					triangles[ 3 ] = 2;
					triangles[ 4 ] = 1;
					triangles[ 5 ] = 3;
				}

				// バッファをキャッシュ化する
				meshBuf_.CacheParam( cell_, material, posOfs_
									, alpha_, isFlipH_, isFlipV_, pivotOfs_
									, vtxColor_, vtxAlpha_, uvMargin_
								);
				// Marked cached only after the inputs are stored, so the next call can compare
				// against them.
				meshBuf_.isCached = true;
			}



			// Meshを作る
			mesh.Clear();
			// Vertices are set before triangles because, after Clear, the indices are checked
			// against the current vertex count.
			mesh.vertices = meshBuf_.vertices;
			mesh.uv = meshBuf_.uv;
			mesh.colors = meshBuf_.colors;
			mesh.triangles = meshBuf_.triangles;

			// Normals and bounds are recomputed from the new vertices; MarkDynamic hints that the
			// mesh is updated often.
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			mesh.Optimize();
			mesh.MarkDynamic();

			// 当たり判定を更新する
			SetupCollider();
		}
		//-------------------------------------------
		/// <summary>
		/// 当たり判定を更新する
		/// </summary>
		void SetupCollider()
		{
			if( dispObj_ != null ){
				MeshCollider	collider = dispObj_.GetMeshCollider();
				if( collider != null ){
					MeshFilter	filter = dispObj_.GetMeshFilter();

					// リセット
					collider.sharedMesh = null;
					// Setting null first makes the reassignment a change, so the collider reads
					// the rebuilt vertices.
					collider.sharedMesh = filter.mesh;
				}
			}
		}

		//-------------------------------------------
		/// <summary>
		/// 優先度を取得/設定する
		/// </summary>
		public float prio
		{
			get{ return prio_; }
			set{ prio_ = value; }
		}


		/// <summary>
		/// メッシュバッファセクション
		/// </summary>
		struct	MeshBuf
		{
			public Vector3[]	vertices;
			public Vector2[]	uv;
			public Color[]		colors;
			public int[]		triangles;

			public bool	isCached;

			/// <summary>
			/// Inputs of the last rebuild, compared by IsParamEqualToCache.
			/// </summary>
			public SpriteCell	cell;
			public Material	material;
			public Vector3	posOfs;
			public float	alpha;
			public bool		isFlipH;
			public bool		isFlipV;
			public Vector2	pivotOfs;
			public Color	vtxColor;
			public float	vtxAlpha;
			public float	uvMargin;

			public void	Clear()
			{
				vertices = null;
				uv = null;
				colors = null;
				triangles = null;

				isCached = false;

				cell = null;
				material = null;
				posOfs = Vector3.zero;
				alpha = 1f;
				isFlipH = false;
				isFlipV = false;
				pivotOfs = Vector2.zero;
				vtxColor = Color.white;
				vtxAlpha = 1f;
				uvMargin = 0f;
			}
			public void	CacheParam( SpriteCell _cell, Material _material, Vector3 _posOfs, float _alpha, bool _isFlipH, bool _isFlipV, Vector2 _pivotOfs, Color _vtxColor, float _vtxAlpha, float _uvMargin )
			{
				cell = _cell;
				material = _material;
				posOfs = _posOfs;
				alpha = _alpha;
				isFlipH = _isFlipH;
				isFlipV = _isFlipV;
				pivotOfs = _pivotOfs;
				vtxColor = _vtxColor;
				vtxAlpha = _vtxAlpha;
				uvMargin = _uvMargin;
			}
			public bool	IsParamEqualToCache( SpriteCell _cell, Material _material, Vector3 _posOfs, float _alpha, bool _isFlipH, bool _isFlipV, Vector2 _pivotOfs, Color _vtxColor, float _vtxAlpha, float _uvMargin )
			{
				// cell and material compare by reference, so editing a SpriteCell in place does
				// not invalidate the cache. posOfs and vtxColor use Unity's approximate ==, while
				// pivotOfs uses exact Equals.
				return (
					( cell == _cell ) &&
					( material == _material ) &&
					( posOfs == _posOfs ) &&
					( alpha == _alpha ) &&
					( isFlipH == _isFlipH ) &&
					( isFlipV == _isFlipV ) &&
					( pivotOfs.Equals( _pivotOfs ) ) &&
					( vtxColor == _vtxColor ) &&
					( vtxAlpha == _vtxAlpha ) &&
					( uvMargin == _uvMargin )
				);
			}
		}

		/// <summary>
		/// TRSバッファセクション
		/// </summary>
		struct	TRSBuf
		{
			public Vector3	pos;
			public Vector3	rot;
			public Vector3	scale;

			/// <summary>
			/// False forces Update to write all three components and refresh the cache.
			/// </summary>
			public bool		isCached;

			public void Clear()
			{
				pos = Vector3.zero;
				rot = Vector3.zero;
				scale = Vector3.one;
				isCached = false;
			}
		}
	}
}
