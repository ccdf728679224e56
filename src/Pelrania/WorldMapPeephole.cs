/*
 * Draws a circular window onto a repeating battle background texture, as a 32-slice disc mesh on
 * its own GameObject. The constructor builds the GameObject, mesh and renderer. It either creates
 * a material from the background named for the battle bg type, or reuses another peephole's
 * material. Callers set position, scale, UV viewport and UV offset. Update then writes any changed
 * transform values and calls SetupDisp, which rebuilds the mesh only when the UV parameters differ
 * from those of the last build. PreDestroy releases everything, destroying the material only if
 * this instance created it.
 */
using System.Security.Cryptography;
using UnityEngine;
using solritor;

namespace Pelrania
{
	public class WorldMapPeephole : WorldMapPartsBase
	{
		/// <summary>
		/// The disc is made of 32 triangles of 2π/32 radians each, so every mesh array holds 32*3 =
		/// 96 entries.
		/// </summary>
		private const int BASE_DIV_NUM = 32	;	// 扇の基礎分割数.
		
		private Vector3 pos_ ;							// ペープホールの座標.
		private Vector3 scale_ ;						// ペープホールのスケール.
		private Vector2 uvViewPort_ ;					// UV操作用のビューポート.
		private Vector2 uvOfs_ ;						// UV操作用オフセット.
		
		// キャッシュメッシュデータ.
		private struct MeshBuf
		{
			public bool isCached ;
			public Vector2 uvViewPort ;
			public Vector2 uvOfs ;
			public void Clear()
			{
				isCached = false;
				uvViewPort = Vector2.one;
				uvOfs = Vector2.zero;
			}
			public void CacheParam( Vector2 _uvViewPort, Vector2 _uvOfs )
			{
				uvViewPort = _uvViewPort;
				uvOfs = _uvOfs;
			}
			/// <summary>
			/// Uses Unity's Vector2 ==, which compares approximately, so a change too small to pass
			/// that test does not trigger a mesh rebuild.
			/// </summary>
			public bool IsParamEqualToCache( Vector2 _uvViewPort, Vector2 _uvOfs )
			{
				if( _uvViewPort != uvViewPort ){
					return false;
				}
				if( _uvOfs != uvOfs ){
					return false;
				}
				return true;
			}
		}
		/// <summary>
		/// Holds the UV viewport and offset used for the last built mesh; isCached is false until
		/// the first build.
		/// </summary>
		private MeshBuf meshBuf_;
		
		// キャッシュトランスフォームデータ.
		private struct TRSBuf
		{
			public Vector3 pos;
			public Vector3 rot;
			public Vector3 scale;
			public void Clear()
			{
				pos = Vector3.zero;
				rot = Vector3.zero;
				scale = Vector3.one;
			}
		}
		/// <summary>
		/// Last transform values written to the GameObject. Clear sets zero position, zero rotation
		/// and unit scale, the values a new GameObject's transform starts with, so Update writes
		/// only the values that differ from these.
		/// </summary>
		private TRSBuf trsBuf_;
		
		private bool isByShare_ ;				// 共有表示フラグ.
		private DispObject dispObj_ ;		// メッシュ表示用.
		
		public WorldMapPeephole( BattleBgType bgType, WorldMapPeephole sharePeephole = null )
		{
			Init( bgType, sharePeephole );
		}
		
		public void PreDestroy()
		{
			Term();
		}

		private void Init( BattleBgType bgType, WorldMapPeephole sharePeephole )
		{
			pos_ = Vector3.zero;
			scale_ = Vector3.one;
			uvViewPort_ = Vector2.one;
			uvOfs_ = Vector2.zero;
			meshBuf_.Clear();
			trsBuf_.Clear();
			
			// When a share peephole is given, this flag stops TermDisp from destroying the
			// material it borrowed.
			isByShare_ = !( sharePeephole == null ) ;

			// 表示物の初期化.
			BattleDataHelper.BattleBgInfo bgInfo = BattleDataHelper.SearchBattleBgInfoByBattleBgType( bgType );
			InitDisp( "battle/scrollbg/" + bgInfo.scrollBgName, sharePeephole );
		}
		
		private void Term()
		{
			// 表示物の破棄.
			TermDisp();
		}
		
		public void Update()
		{
			Vector3	pos		= pos_ ;
			Vector3	rot		= Vector3.zero ;
			Vector3	scale	= scale_ ;

			// Each transform component is written only when it differs from the value last
			// written, so Update can be called every frame without resetting unchanged values.
			Transform dispTransform = dispObj_.GetTransform() ;
			if( pos != trsBuf_.pos ){
				dispTransform.localPosition = pos;
				trsBuf_.pos = pos;
			}
			if( rot != trsBuf_.rot ){
				dispTransform.localEulerAngles = rot;
				trsBuf_.rot = rot;
			}
			if( scale != trsBuf_.scale ){
				dispTransform.localScale = scale;
				trsBuf_.scale = scale;
			}

			// メッシュ表示のセットアップ.
			SetupDisp();
		}

		// 表示状態の変更.
		public override void SetDisp( bool isDisp )
		{
			SetDisp( isDisp, false );
		}
		public override void SetDisp( bool isDisp, bool isImmediately )
		{
			// Without isImmediately, the renderer picks up the flag at the next Update, when
			// SetupDisp runs.
			isDisp_ = isDisp;
			
			if( isImmediately ){
				dispObj_.GetMeshRenderer().enabled = isDisp_;
			}
		}

		// ペープホールの座標を設定.
		public void SetPos( Vector3 pos )
		{
			pos_ = pos;
		}
		
		// ペープホールのスケールを設定.
		public void SetScale( Vector3 scale )
		{
			scale_ = scale;
		}
		
		// UVビューポートを設定.
		public void SetUVViewPort( Vector2 uvViewPort )
		{
			uvViewPort_ = uvViewPort;
		}
		
		// UVオフセットを設定.
		public void SetUVOffset( Vector2 uvOfs )
		{
			uvOfs_ = uvOfs;
		}
		
		private void InitDisp( string resPath, WorldMapPeephole sharePeephole )
		{
			// メッシュの表示物を初期化.
			dispObj_ = new DispObject();
			GameObject dispGameObject = new GameObject( "WorldMapPeephole_" );				// ゲームオブジェクト.
			dispObj_.SetGameObject( dispGameObject );
			dispObj_.SetTransform( dispGameObject.transform );
			MeshFilter meshFilter = dispGameObject.AddComponent<MeshFilter>();				// メッシュフィルター.
			meshFilter.mesh = new Mesh();
			dispObj_.SetMesh( meshFilter.mesh );
			dispObj_.SetMeshFilter( meshFilter );
			MeshRenderer meshRenderer = dispGameObject.AddComponent<MeshRenderer>();		// メッシュレンダラー.
			if( sharePeephole != null ){
				// Reuses the other peephole's material and texture instead of loading them again.
				meshRenderer.sharedMaterial = sharePeephole.dispObj_.GetMeshRenderer().sharedMaterial;
			}
			else{
				meshRenderer.sharedMaterial = new Material( Shader.Find( "Custom/TransTex_VtxColor" ) );		// マテリアル.
				meshRenderer.sharedMaterial.mainTexture = Resources.Load( resPath ) as Texture2D;				// テクスチャ取得.
				// Repeat makes UVs that the offset pushes outside 0..1 tile the texture instead of
				// clamping at its edge.
				meshRenderer.sharedMaterial.mainTexture.wrapMode = TextureWrapMode.Repeat;						// ラップモードを調整.
				meshRenderer.sharedMaterial.mainTexture.filterMode = FilterMode.Bilinear;						// フィルターモードを調整.
				meshRenderer.sharedMaterial.color = Color.white;												// 色.
			}
			dispObj_.SetMeshRenderer( meshRenderer );
		}
		
		private void TermDisp()
		{
			if( dispObj_ != null ){
				// メッシュレンダラー.
				MeshRenderer meshRenderer = dispObj_.GetMeshRenderer();
				if( meshRenderer != null ){
					// Only the instance that created the material destroys it.
					if( !isByShare_ ){
						Material.Destroy( meshRenderer.sharedMaterial );
					}
					meshRenderer.sharedMaterial = null;
					Material.Destroy( meshRenderer );
					dispObj_.SetMeshRenderer( null );
				}
				
				// メッシュフィルター.
				MeshFilter meshFilter = dispObj_.GetMeshFilter();
				if( meshFilter != null ){
					Mesh.Destroy( meshFilter.mesh );
					meshFilter.mesh = null;
					dispObj_.SetMesh( null );
					Mesh.Destroy( meshFilter );
					dispObj_.SetMeshFilter( null );
				}
				
				// ゲームオブジェクト.
				GameObject dispGameObject = dispObj_.GetGameObject();
				if( dispGameObject != null ){
					GameObject.Destroy( dispGameObject );
					dispObj_.SetGameObject( null );
					dispObj_.SetTransform( null );
				}
				
				dispObj_ = null;
			}
		}
		
		
		// メッシュ表示のセットアップ.
		private void SetupDisp()
		{
			Mesh mesh = dispObj_.GetMesh();
			
			// 表示状態.
			MeshRenderer meshRenderer = dispObj_.GetMeshRenderer();
			bool isVisible = isDisp_ ;
			meshRenderer.enabled = isVisible;
			// Hidden peepholes skip the rebuild entirely, so UV changes made while hidden are
			// applied on the first Update after being shown.
			if( !isVisible ){
				return;
			}

			// キャッシュデータが有効であればそれを流用する.
			if( meshBuf_.isCached ){
				// When the UV parameters match the cache, the existing mesh is kept. Otherwise the
				// cache is marked invalid and the mesh is rebuilt below.
				if( meshBuf_.IsParamEqualToCache( uvViewPort_, uvOfs_ ) ){
					return;
				}
				meshBuf_.isCached = false;
			}

			// メッシュ計算用のパラメータを設定.
			Material material = dispObj_.GetMeshRenderer().sharedMaterial;
			Vector2 texSize ;
			texSize.x = material.mainTexture.width;
			texSize.y = material.mainTexture.height;

			// メッシュの生成.
			Vector3[] vertices	= new Vector3[BASE_DIV_NUM*3] ;
			Vector2[] uv		= new Vector2[BASE_DIV_NUM*3] ;
			Color[] colors		= new Color[BASE_DIV_NUM*3] ;
			int[] indices		= new int[BASE_DIV_NUM*3] ;
			for( int i=0; i<BASE_DIV_NUM; i++ ){
				// 扇の開始角度、終了角度設定.
				float startDeg	= 2f * Mathf.PI * ( (float)(i) / (float)(BASE_DIV_NUM) ) ;
				float endDeg	= 2f * Mathf.PI * ( (float)(i+1) / (float)(BASE_DIV_NUM) ) ;
				
				// 頂点座標の設定.
				Vector2 vert1 = new Vector2( 0f, 0f ) ;
				// The rim points lie on a unit circle, so the disc has radius 1 and its on-screen
				// size comes only from scale_.
				Vector2 vert2 = new Vector2( Mathf.Cos( startDeg ), Mathf.Sin( startDeg ) ) ;
				Vector2 vert3 = new Vector2( Mathf.Cos( endDeg ), Mathf.Sin( endDeg ) ) ;
				
				// UV座標の設定.
				Vector2 uv1 = new Vector2( 0.5f + uvOfs_.x , 0.5f + uvOfs_.y ) ;
				// The rim UV is the texture centre plus the viewport-scaled half radius, plus the
				// offset. With viewport (1,1) and offset (0,0), angle 0 maps to (1.0, 0.5), so the
				// disc shows the circle inscribed in the texture. A viewport of (0.5,0.5) narrows
				// the rim to 0.25..0.75, which zooms in.
				Vector2 uv2 = new Vector2( 0.5f + 0.5f * uvViewPort_.x * Mathf.Cos( startDeg ) + uvOfs_.x, 0.5f + uvViewPort_.y * 0.5f * Mathf.Sin( startDeg ) + uvOfs_.y );
				Vector2 uv3 = new Vector2( 0.5f + 0.5f * uvViewPort_.x * Mathf.Cos( endDeg ) + uvOfs_.x, 0.5f + uvViewPort_.y * 0.5f * Mathf.Sin( endDeg ) + uvOfs_.y );
				
				// 頂点座標等の設定.
				int index = 3 * i;
				vertices[index+0]	= new Vector3( vert1.x, vert1.y, 0f ) ;
				vertices[index+1]	= new Vector3( vert2.x, vert2.y, 0f ) ;
				vertices[index+2]	= new Vector3( vert3.x, vert3.y, 0f ) ;
				uv[index+0]			= uv1 ;
				uv[index+1]			= uv2 ;
				uv[index+2]			= uv3 ;
				for( int j=0; j<3; j++ ){
					colors[index+j]	= Color.white ;
				}
			}
			
			// インデックスの設定.
			for( int i=0; i<BASE_DIV_NUM; i++ ){
				int baseIndex = i * 3;
				int vtxIndex  = 3 * i;
				// Listing centre, end, start reverses the counter-clockwise vertex order. This
				// makes each triangle clockwise as seen by a camera looking along +z, which is the
				// winding Unity draws as front-facing.
				indices[baseIndex+0]	= vtxIndex+0 ;
				indices[baseIndex+1]	= vtxIndex+2 ;
				indices[baseIndex+2]	= vtxIndex+1 ;
			}
			
			// キャッシュデータの設定.
			meshBuf_.CacheParam( uvViewPort_, uvOfs_ );
			meshBuf_.isCached = true;

			// メッシュの設定.
			mesh.Clear();
			mesh.vertices = vertices ;
			mesh.uv = uv ;
			mesh.colors = colors ;
			mesh.triangles = indices ;
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			mesh.Optimize();
			mesh.MarkDynamic();
		}
			
		
	}
}
