/*
 * Draws a resizable window as a nine-slice mesh: the texture is cut into a 3x3 grid whose corners
 * keep their size while the edges and centre stretch to size_. Reload, which the constructor also
 * runs, destroys the previous display objects and clears both caches. It then builds a GameObject
 * with a new mesh and either its own material or one borrowed from another window found by name.
 * Update writes changed position and scale to the transform, then SetupDisp rebuilds the mesh only
 * when size or color differ from the cache.
 */
using UnityEngine;

using solritor;

namespace Pelrania {
	public class UIWindowCtrl : UICtrl {
		/// <summary>
		/// One entry per cell of the 3x3 grid. Each cell uses 4 vertices and 2 triangles, so a mesh
		/// has 36 vertices and 54 indices.
		/// </summary>
		private const int BASE_DIV_NUM = 9;

		private Vector2	size_;
		/// <summary>
		/// Eight UV values. Index 0 is the x start, and indexes 1 to 3 serve as the left, middle
		/// and right column widths. Index 4 is the top offset, and indexes 5 to 7 are the top,
		/// middle and bottom row heights. Null means even thirds.
		/// </summary>
		private float[]	uvs_;
		private bool	isFixedAspectRatio_;
		private Color	color_;

		/// <summary>
		/// Value-type caches of the last mesh inputs and transform values, reset by Reload.
		/// </summary>
		private MeshBuf	meshBuf_;
		private TRSBuf	trsBuf_;

		/// <summary>
		/// True when the material came from another window; TermDisp then leaves it alive because
		/// that window owns it.
		/// </summary>
		private bool		isByShare_;

		private DispObject	dispObj_;
		private Vector2		texSize_;


		public UIWindowCtrl( UIWindowBuildInfo buildInfo ) {
			Init( buildInfo );
		}

		public override void PreDestroy() {
			Term();
		}


		private void Init( UIWindowBuildInfo buildInfo ) {
			ctrlType_	= UICtrlType.Window;
			isEnable_	= true;
			isDisp_		= true;
			isInput_	= false;

			Reload( buildInfo );
		}

		private void Term() {
			TermDisp();
		}

		public	void Reload( UIWindowBuildInfo buildInfo ) {
			// Destroys the previous GameObject, mesh and owned material first. On the
			// constructor's call dispObj_ is still null, so this does nothing.
			TermDisp();

			// Clearing isCached forces SetupDisp to fill the new, empty mesh on the next visible
			// Update.
			meshBuf_.Clear();

			// The reset values match a fresh GameObject's transform, so Update skips writes that
			// would set what is already there.
			trsBuf_.Clear();

			name_ = buildInfo.name_;
			nameHash_ = Util.GetStrHash( buildInfo.name_ );

			pos_		= buildInfo.pos_;
			scale_		= buildInfo.scale_;

			size_				= buildInfo.size_;
			uvs_				= buildInfo.uvs_;
			isFixedAspectRatio_	= buildInfo.isFixedAspectRatio_;
			color_				= Color.white;

			// The named control must be a UIWindowCtrl or the cast throws. When the search gives
			// null, the window builds its own material.
			UIWindowCtrl shareCtrl = null;
			if( buildInfo.shareName_ != null ) {
				shareCtrl = (UIWindowCtrl)UIMng.GetInstance().SearchControlByName( buildInfo.shareName_ );
			}
			isByShare_ = shareCtrl != null ? true : false;

			InitDisp( buildInfo.resPath_, shareCtrl );
		}

		public override void Update() {
			if( IsDisp() == false ) {
				dispObj_.GetMeshRenderer().enabled = false;
				return;
			}

			Vector3 wkSubPos = pos_;

			Vector3 wkSubRot = Vector3.zero;

			Vector3 wkSubScale = scale_;

			Transform trf = dispObj_.GetTransform();

			if( wkSubPos != trsBuf_.pos ) {
				trf.localPosition = wkSubPos;
				trsBuf_.pos = wkSubPos;
			}
			if( wkSubRot != trsBuf_.rot ) {
				trf.localEulerAngles = wkSubRot;
				trsBuf_.rot = wkSubRot;
			}
			if( wkSubScale != trsBuf_.scale ) {
				trf.localScale = wkSubScale;
				trsBuf_.scale = wkSubScale;
			}

			SetupDisp();
		}

		public override void SetDisp( bool isDisp ) {
			SetDisp( isDisp, false );
		}
		public override void SetDisp( bool isDisp, bool isImmediately ) {
			isDisp_ = isDisp;

			if( isImmediately == true ) {
				dispObj_.GetMeshRenderer().enabled = IsDisp();
			}
		}

		public override void SetParentGameObject( GameObject parentObj ) {
			if( dispObj_ != null ) {
				if( parentObj != null ) {
					// With worldPositionStays false, the local position and scale written by
					// Update now apply relative to the new parent. Copying the layer lets
					// layer-culling cameras treat the window like its parent.
					dispObj_.GetTransform().SetParent( parentObj.transform, false );
					dispObj_.GetGameObject().layer = parentObj.layer;
				}
				else {
					dispObj_.GetTransform().SetParent( null, false );
				}
			}
		}


		/// <summary>
		/// Only stores the value. The next visible Update rebuilds the mesh because size or color
		/// no longer match the cache.
		/// </summary>
		public void SetSize( Vector2 size ) {
			size_ = size;
		}

		public void SetColor( Color color ) {
			color_ = color;
		}


		private void InitDisp( string resPath, UIWindowCtrl shareCtrl ) {
			dispObj_ = new DispObject();

			GameObject prefabInstance = new GameObject( "UIWindow_" );
			dispObj_.SetGameObject( prefabInstance );
			dispObj_.SetTransform( prefabInstance.transform );

			MeshFilter meshFilter = prefabInstance.AddComponent<MeshFilter>();
			meshFilter.mesh = new Mesh();
			dispObj_.SetMesh( meshFilter.mesh );
			dispObj_.SetMeshFilter( meshFilter );

			MeshRenderer meshRenderer = prefabInstance.AddComponent<MeshRenderer>();

			if( shareCtrl != null ) {
				// A borrowed material brings its texture, so texSize_ below comes from the other
				// window's texture.
				meshRenderer.sharedMaterial = shareCtrl.dispObj_.GetMeshRenderer().sharedMaterial;
			}
			else {
				meshRenderer.sharedMaterial = new Material( Shader.Find( "Custom/TransTex_VtxColor" ) );
				// resPath must name a Texture2D under Resources; with a null result the following
				// lines throw NullReferenceException.
				meshRenderer.sharedMaterial.mainTexture = Resources.Load( resPath ) as Texture2D;
				// Clamp stops bilinear sampling at UV 0 and 1 from blending in texels from the
				// opposite border.
				meshRenderer.sharedMaterial.mainTexture.wrapMode = TextureWrapMode.Clamp;
				meshRenderer.sharedMaterial.mainTexture.filterMode = FilterMode.Bilinear;
				meshRenderer.sharedMaterial.color = Color.white;
			}

			dispObj_.SetMeshRenderer( meshRenderer );

			texSize_.x = meshRenderer.sharedMaterial.mainTexture.width;
			texSize_.y = meshRenderer.sharedMaterial.mainTexture.height;
		}

		private void TermDisp() {
			if( dispObj_ != null ) {
				MeshRenderer meshRenderer = dispObj_.GetMeshRenderer();
				if( meshRenderer != null ) {
					if( isByShare_ == false ) {
						Object.Destroy( meshRenderer.sharedMaterial );
					}

					meshRenderer.sharedMaterial = null;
					Object.Destroy( meshRenderer );

					dispObj_.SetMeshRenderer( null );
				}

				MeshFilter meshFilter = dispObj_.GetMeshFilter();
				if( meshFilter != null ) {
					// Unity doesn't destroy a Mesh along with its GameObject, so the one made in
					// InitDisp is destroyed here.
					Object.Destroy( meshFilter.mesh );
					meshFilter.mesh = null;
					dispObj_.SetMesh( null );

					Object.Destroy( meshFilter );
					dispObj_.SetMeshFilter( null );
				}

				GameObject go = dispObj_.GetGameObject();
				if( go != null ) {
					Object.Destroy( go );
					dispObj_.SetGameObject( null );
					dispObj_.SetTransform( null );
				}

				// A null dispObj_ turns a second call into a no-op. Update and SetDisp with
				// isImmediately dereference dispObj_, so they need Reload before use again.
				dispObj_ = null;
			}
		}

		private void SetupDisp() {
			Mesh mesh = dispObj_.GetMesh();
			MeshRenderer meshRenderer = dispObj_.GetMeshRenderer();

			bool isVisible = IsDisp();
			meshRenderer.enabled = isVisible;
			if( isVisible == false ) {
				return;
			}

			if( meshBuf_.isCached == true ) {
				if( meshBuf_.IsParamEqualToCache( size_, color_ ) == true ) {
					return;
				}

				meshBuf_.isCached = false;
			}

			Vector3[] vtx = new Vector3[BASE_DIV_NUM * 4];
			Vector2[] uv = new Vector2[BASE_DIV_NUM * 4];
			Color[] col = new Color[BASE_DIV_NUM * 4];

			int[] triIdxArr = new int[BASE_DIV_NUM * 2 * 3];

			float tlx, tly, tlw, tlh, trw, trh, blw, blh;
			if( uvs_ != null ) {
				tlx = uvs_[0]; tly = uvs_[1]; tlw = uvs_[2]; tlh = uvs_[3]; trw = uvs_[4]; trh = uvs_[5]; blw = uvs_[6]; blh = uvs_[7];
			}
			else {
				// Even thirds, with the left column starting at x 0 and the top row starting at
				// the top edge (offset 0).
				tlx = 0.0f; tly = 1.0f / 3.0f; tlw = 1.0f / 3.0f; tlh = 1.0f / 3.0f; trw = 0.0f; trh = 1.0f / 3.0f; blw = 1.0f / 3.0f; blh = 1.0f / 3.0f;
			}

			float resRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			float leftw, topw, rightw, toph, btmw, bims;
			// Borders scale with the window's height so they keep the texture's proportions.
			// Example: a 96x96 texture in thirds at size (300,150) gives leftw = rightw = 50 and
			// topw = 200, and toph = bims = 50, so btmw = 50.
			if( isFixedAspectRatio_ == true ) {
				leftw = size_.y * ( texSize_.x * tly ) / ( texSize_.y * ( trh + blw + blh ) );
				rightw = size_.y * ( texSize_.x * tlh ) / ( texSize_.y * ( trh + blw + blh ) );
				topw = size_.x - ( leftw + rightw );

				toph = size_.y * ( texSize_.y * trh ) / ( texSize_.y * ( trh + blw + blh ) );
				bims = size_.y * ( texSize_.y * blh ) / ( texSize_.y * ( trh + blw + blh ) );
				btmw = size_.y - ( toph + bims );
			}
			else {
				// Borders take a fixed on-screen size from the texture's pixels. Example: a 96x96
				// texture in thirds with resRatio 2 and dpiRatio 1 gives 16 for each border, so
				// size (300,150) leaves topw = 268 and btmw = 118.
				leftw	= ( texSize_.x * tly ) / resRatio * dpiRatio;
				rightw	= ( texSize_.x * tlh ) / resRatio * dpiRatio;
				topw	= size_.x - ( leftw + rightw );

				toph	= ( texSize_.y * trh ) / resRatio * dpiRatio;
				bims	= ( texSize_.y * blh ) / resRatio * dpiRatio;
				btmw	= size_.y - ( toph + bims );
			}

			// Cells run row by row from the top-left: 0-2 top, 3-5 middle, 6-8 bottom. The centre
			// cell spans ±topw/2 by ±btmw/2 around the origin, and the borders extend outward. UV
			// rows are measured down from the top as 1 minus an offset.
			for( int i = 0; i < BASE_DIV_NUM; i++ ) {
				Vector2 vtxTL;
				Vector2 vtxBR;

				Vector2 uvTL;
				Vector2 uvBR;

				switch( i ) {
					case 0:		vtxTL = new Vector2( topw * ( -0.5f ) + leftw * ( -1.0f ), btmw * ( 0.5f ) + toph * ( 1.0f ) );
								vtxBR = new Vector2( topw * ( -0.5f ),              		   btmw * ( 0.5f ) );
								uvTL = new Vector2( tlx,                 1.0f - (trw ) );
								uvBR = new Vector2( tlx + tly,    1.0f - (trw + trh) );
								break;

					case 1:		vtxTL = new Vector2( topw * ( -0.5f ),				btmw * ( 0.5f ) + toph * ( 1.0f ) );
								vtxBR = new Vector2(  topw * ( 0.5f ),							btmw * ( 0.5f ) );
								uvTL = new Vector2( tlx + tly,           1.0f - (trw ) );
								uvBR = new Vector2( tlx + tly + tlw, 1.0f - (trw + trh) );
								break;

					case 2:		vtxTL = new Vector2( topw * ( 0.5f ),				btmw * ( 0.5f ) + toph * ( 1.0f ) );
								vtxBR = new Vector2(  topw * ( 0.5f ) + rightw * ( 1.0f ),		btmw * ( 0.5f ) );
								uvTL = new Vector2( tlx + tly + tlw,      1.0f - (trw ) );
								uvBR = new Vector2( tlx + tly + tlw + tlh, 1.0f - (trw + trh) );
								break;

					case 3:		vtxTL = new Vector2( topw * ( -0.5f ) + leftw * ( -1.0f ), btmw * ( 0.5f ) );
								vtxBR = new Vector2( topw * ( -0.5f ),               btmw * ( -0.5f ) );
								uvTL = new Vector2( tlx,                 1.0f - (trw + trh) );
								uvBR = new Vector2( tlx + tly,    1.0f - (trw + trh + blw) );
								break;

					// The default label shares case 4 so the four corner variables are definitely
					// assigned after the switch, as C# requires.
					default:
					case 4:		vtxTL = new Vector2( topw * ( -0.5f ),             btmw * ( 0.5f ) );
								vtxBR = new Vector2( topw * ( 0.5f ),               btmw * ( -0.5f ) );
								uvTL = new Vector2( tlx + tly,           1.0f - (trw + trh) );
								uvBR = new Vector2( tlx + tly + tlw, 1.0f - (trw + trh + blw) );
								break;

					case 5:		vtxTL = new Vector2( topw * ( 0.5f ),             btmw * ( 0.5f ) );
								vtxBR = new Vector2( topw * ( 0.5f ) + rightw * ( 1.0f ), btmw * ( -0.5f ) );
								uvTL = new Vector2( tlx + tly + tlw,      1.0f - (trw + trh) );
								uvBR = new Vector2( tlx + tly + tlw + tlh, 1.0f - (trw + trh + blw) );
								break;

					case 6:		vtxTL = new Vector2( topw * ( -0.5f ) + leftw * ( -1.0f ), btmw * -0.5f );
								vtxBR = new Vector2( topw * ( -0.5f ),               btmw * -0.5f + bims * -1.0f );
								uvTL = new Vector2( tlx,                 1.0f - (trw + trh + blw) );
								uvBR = new Vector2( tlx + tly,                1.0f - (trw + trh + blw + blh) );
								break;

					case 7:		vtxTL = new Vector2( topw * ( -0.5f ),             btmw * ( -0.5f ) );
								vtxBR = new Vector2( topw * ( 0.5f ),               btmw * ( -0.5f ) + bims * ( -1.0f ) );
								uvTL = new Vector2( tlx + tly,           1.0f - (trw + trh + blw) );
								uvBR = new Vector2( tlx + tly + tlw,      1.0f - (trw + trh + blw + blh) );
								break;

					case 8:		vtxTL = new Vector2( topw * ( 0.5f ),             btmw * ( -0.5f ) );
								vtxBR = new Vector2( topw * ( 0.5f ) + rightw * ( 1.0f ), btmw * ( -0.5f ) + bims * ( -1.0f ) );
								uvTL = new Vector2( tlx + tly + tlw,      1.0f - (trw + trh + blw) );
								uvBR = new Vector2( tlx + tly + tlw + tlh, 1.0f - (trw + trh + blw + blh) );
								break;
				}

				int vi = 4 * i;

				// Vertex order per cell is 0 bottom-left, 1 top-left, 2 bottom-right, 3 top-right,
				// with the UVs in the same order.
				vtx[vi + 0] = new Vector3( vtxTL.x, vtxBR.y, 0.0f );
				vtx[vi + 1] = new Vector3( vtxTL.x, vtxTL.y, 0.0f );
				vtx[vi + 2] = new Vector3( vtxBR.x, vtxBR.y, 0.0f );
				vtx[vi + 3] = new Vector3( vtxBR.x, vtxTL.y, 0.0f );

				uv[vi + 0] = new Vector2( uvTL.x, uvBR.y );
				uv[vi + 1] = new Vector2( uvTL.x, uvTL.y );
				uv[vi + 2] = new Vector2( uvBR.x, uvBR.y );
				uv[vi + 3] = new Vector2( uvBR.x, uvTL.y );

				for( int j = 0; j < 4; j++ ) {
					col[vi + j] = color_;
				}
			}

			for( int i = 0; i < BASE_DIV_NUM; i++ ) {
				int ii = 6 * i;
				int vi = 4 * i;

				// A centre width or height of zero or less hides the middle column (1, 4, 7) or
				// middle row (3, 4, 5). For example, borders of 16 with size_.x = 30 give topw =
				// -2. All six indices then repeat one vertex, so those triangles have no area,
				// while the index count stays 54.
				if( ( ( topw <= 0.0f ) && ( i == 1 || i == 4 || i == 7 ) ) ||
					( ( btmw <= 0.0f ) && ( i == 3 || i == 4 || i == 5 ) ) ) {
					for( int j = 0; j < 6; j++ ) {
						triIdxArr[ii + j] = vi;
					}
					continue;
				}

				triIdxArr[ii + 0] = vi + 0;
				triIdxArr[ii + 1] = vi + 1;
				triIdxArr[ii + 2] = vi + 2;

				triIdxArr[ii + 3] = vi + 2;
				triIdxArr[ii + 4] = vi + 1;
				triIdxArr[ii + 5] = vi + 3;
			}

			// Caching here lets later calls with the same size and color return at the cache
			// check.
			meshBuf_.CacheParam( size_, color_ );
			meshBuf_.isCached = true;

			mesh.Clear();
			mesh.vertices = vtx;
			mesh.uv = uv;
			mesh.colors = col;
			mesh.triangles = triIdxArr;
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();

			mesh.Optimize();
			mesh.MarkDynamic();
		}


		/// <summary>
		/// isCached is kept apart from the values, so after Clear a rebuild happens even when size
		/// and color equal the reset values.
		/// </summary>
		private struct MeshBuf {
			public bool		isCached;

			public Vector2	size;
			public Color	color;

			public void Clear() {
				isCached = false;
				size = Vector2.zero;
				color = Color.white;
			}

			public void CacheParam( Vector2 _size, Color _color ) {
				size = _size;
				color = _color;
			}

			public bool IsParamEqualToCache( Vector2 _size, Color _color ) {
				// Unity's == on Vector2 and Color compares approximately, so changes smaller than
				// about 1e-5 leave the mesh as it is.
				return( _size == size && _color == color )? true : false;
			}
		}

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
	}
}
