/*
 * Renders text in Unity as one textured quad per glyph, with an outline copy on a child object
 * drawn from a dilated texture. Strings become Shift-JIS bytes, and inline tags set rotation,
 * alignment, size, color and outline. Each code is looked up by binary search in a table of
 * 10-byte cell records from a TextAsset, and the placements go into meshBuf_.charInfoes. Update
 * runs once per frame: it steps any reserved string and applies changed position, rotation and
 * scale, then SetupDisp rebuilds vertex data only when the layout or colors changed. LoadShare
 * must run before drawing, and Unload or PreDestroy releases the Unity objects.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

namespace solritor {
	/// <summary>
	/// 文字表示
	/// </summary>
	public class Font {
		//--------------------------------------------
		// 初期化パラメタ

		// 確保メッシュ数
		private const int MESH_MAX_INIT = 0;
		// 初期確保出来る文字数
		private const int CHAR_MAX_INIT = 64;
		// 文字数確保増分単位
		private const int CHAR_MAX_INC_UNIT = 64;
		// 最大確保文字数
		private const int CHAR_MAX_LIMIT = 256;

		//--------------------------------------------
		// デフォルトパラメタ

		// デフォルト縦ピッチ
		private const float PITCH_X_DEFAULT = 32.0f;
		// デフォルト横ピッチ
		private const float PITCH_Y_DEFAULT = 32.0f;

		//--------------------------------------------

		private bool			isByShare_;
		/// <summary>
		/// Holds the main GameObject, its Transform, mesh, MeshFilter and MeshRenderer; it is null
		/// until LoadShare and again after Unload, and Update does nothing while it is null.
		/// </summary>
		private DispObject		dispObj_;
		/// <summary>
		/// Cell table asset whose bytes feed pfcp_; assetDataSize_ / 10 gives the record count used
		/// by the binary search in layout.
		/// </summary>
		private TextAsset		asset_;
		private int				assetDataSize_;
		/// <summary>
		/// Layout and vertex buffers; since this struct holds arrays, Clone copies the array
		/// references, so a clone and its original share the same charInfoes and vertex storage.
		/// </summary>
		private MeshBuf			meshBuf_;
		/// <summary>
		/// Last position, rotation and scale written to the Transform, so Update touches the
		/// Transform only when a value changes.
		/// </summary>
		private TRSBuf			trsBuf_;
		private bool			isDisp_;
		private Vector3			pos_;
		private Vector3			rot_;
		private Vector3			scale_;
		/// <summary>
		/// Fixed advance per glyph (x) and per line (y); a zero component falls back to the glyph's
		/// own cell width, or to PITCH_Y_DEFAULT for lines.
		/// </summary>
		private Vector2			pitch_;
		private Color			color_;
		private Color			edgeColor_;
		/// <summary>
		/// Multiplied into every vertex color of both meshes after the text and outline colors have
		/// been chosen.
		/// </summary>
		private Color			vtxColor_;
		/// <summary>
		/// Cursor where the last layout pass stopped, in the same coordinates as drawPos.
		/// </summary>
		private Vector2			nowCur_;
		/// <summary>
		/// minCur_ and maxCur_ bound the last layout from drawPos to the widest x and the top of
		/// the last line; size queries add one line pitch when that line holds glyphs.
		/// </summary>
		private Vector2			minCur_;
		private Vector2			maxCur_;
		private bool			isEdge_;
		private bool			isOnlyOneLine_;
		/// <summary>
		/// When set, layout only measures: no CharInfo is written and charNum is left alone.
		/// </summary>
		private bool			isNullDraw_;
		/// <summary>
		/// Reserved string shown step by step by UpdateDrawString; rsvByteIndex_ and rsvCharIndex_
		/// record where the next step resumes.
		/// </summary>
		private byte[]			rsvStr_;
		private int				rsvByteIndex_;
		private int				rsvCharIndex_;
		/// <summary>
		/// Start position of the reserved string; locDiff_ is the cursor offset from it reached so
		/// far, e.g. loc_ (100,50) with nowCur_ (140,50) gives (40,0).
		/// </summary>
		private Vector2			loc_;
		private Vector2			locDiff_;
		/// <summary>
		/// Updates between reserved steps; above zero each layout pass stops after one placed
		/// glyph, while at zero or below the whole string is laid out in one pass.
		/// </summary>
		private int				dispWait_;
		/// <summary>
		/// Counts down from dispWait_; a reserved step runs only on an Update where it is zero.
		/// </summary>
		private int				dispTimer_;
		/// <summary>
		/// Child GameObject drawing the outline mesh with the dilated texture; it reuses the main
		/// mesh's positions, UVs and triangles.
		/// </summary>
		private GameObject		edgeObj_;
		private MeshFilter		edgeMeshFilter_;
		private MeshRenderer	edgeMeshRenderer_;
		private FONT_CHAR_PRIM	pfcp_ = new FONT_CHAR_PRIM();	// フォントセル情報

		// 輪郭なしの色
		private static Color	noEdgeColor_ = new Color(1.0f, 1.0f, 1.0f, 0.0f);

		// バッファリングパラメタ
		struct MeshBuf {
			/// <summary>
			/// Four entries per glyph quad in vertices, uv, colors and edgeColors, and six in
			/// triangles; all are sized from meshMax.
			/// </summary>
			public Vector3[]	vertices;
			public Vector2[]	uv;
			public Color[]		colors;
			public Color[]		edgeColors;
			public int[]		triangles;
			/// <summary>
			/// One entry per laid out glyph, sized charMax, which grows by CHAR_MAX_INC_UNIT up to
			/// CHAR_MAX_LIMIT.
			/// </summary>
			public CharInfo[]	charInfoes;
			/// <summary>
			/// meshMax is the quad capacity of the vertex arrays, charMax the capacity of
			/// charInfoes, and charNum how many entries are in use.
			/// </summary>
			public int			meshMax;
			public int			charMax;
			public int			charNum;
			/// <summary>
			/// isCharCached marks charInfoes as a finished layout; isMeshCached marks the vertex
			/// arrays as built from it with the colors recorded below.
			/// </summary>
			public bool			isMeshCached;
			public bool			isCharCached;
			/// <summary>
			/// Colors and outline flag the vertex data was built with; they are baked into vertex
			/// colors, so a change forces a rebuild.
			/// </summary>
			public Color		color;
			public Color		edgeColor;
			public Color		vtxColor;
			public bool			isEdge;

			/// <summary>
			/// Drops the arrays so the next LoadShare reallocates them, and resets the cached
			/// colors to the same defaults InitParam uses.
			/// </summary>
			public void Clear() {
				vertices	= null;
				uv			= null;
				colors		= null;
				edgeColors	= null;
				triangles	= null;
				charInfoes	= null;
				meshMax		= 0;
				charMax		= 0;
				charNum		= 0;
				isMeshCached = false;
				isCharCached = false;
				color		= Color.white;
				edgeColor	= Color.black;
				vtxColor	= Color.white;
				isEdge		= false;
			}
			public void CacheParam(Color _color, Color _edgeColor, Color _vtxColor, bool _isEdge) {
				color		= _color;
				edgeColor	= _edgeColor;
				vtxColor	= _vtxColor;
				isEdge		= _isEdge;
			}
			/// <summary>
			/// True when the vertex data already carries these four values, which lets SetupDisp
			/// return without rebuilding.
			/// </summary>
			public bool IsParamEqualToCache(Color _color, Color _edgeColor, Color _vtxColor, bool _isEdge) {
				return _color == color && _edgeColor == edgeColor && _vtxColor == vtxColor && _isEdge == isEdge;
			}
		}

		// バッファリングTRS
		struct TRSBuf {
			public Vector3	pos;
			public Vector3	rot;
			public Vector3	scale;

			/// <summary>
			/// Matches InitParam's defaults, so after ClearTransform a value equal to these is not
			/// pushed to the Transform until it changes.
			/// </summary>
			public void Clear() {
				pos		= Vector3.zero;
				rot		= Vector3.zero;
				scale	= Vector3.one;
			}
		}

		/// <summary>
		/// Set by the rotation tag; SetupDisp rearranges the four corner positions while keeping
		/// the UVs, so the glyph image turns or flips inside its own rectangle, and a quarter turn
		/// of a non-square cell stretches it.
		/// </summary>
		private enum CharRot : int {
			None,
			Left,
			Right,
			Half,
			HFlip,
			VFlip,
		}

		/// <summary>
		/// Set by the alignv tag; it places a glyph scaled by the size tag inside the unscaled cell
		/// height.
		/// </summary>
		private enum CharAlignV : int {
			Top,
			Center,
			Bottom,
			Default = Center,
		}

		/// <summary>
		/// dst values are layout pixels with y growing downward, src values the cell rectangle in
		/// texture pixels; a color with alpha -1 means the font's color, and isCharEdge is -1
		/// unset, 0 false or 1 true from the edge tag.
		/// </summary>
		struct CharInfo {
			public Vector2	dstPos;
			public Vector2	dstSize;
			public Vector2	srcPos;
			public Vector2	srcSize;
			public CharRot	charRot;
			public Color	charColor;
			public Color	charEdgeColor;
			public int		isCharEdge;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public Font() {
			// Clone's object initializer runs after this reset, so the fields it copies override
			// the values set here.
			Init();
		}

		/// <summary>
		/// クローンを作る
		/// </summary>
		/// <returns></returns>
		public Font Clone() {
			// Copies fields one by one into a new Font that shares the same Unity objects, asset
			// and array references; isByShare_ and trsBuf_ keep the values Init gave them.
			return new Font() {
				dispObj_	= dispObj_,
				asset_		= asset_,
				assetDataSize_ = assetDataSize_,
				pfcp_		= pfcp_,
				meshBuf_	= meshBuf_,
				isDisp_		= isDisp_,
				pos_		= pos_,
				rot_		= rot_,
				scale_		= scale_,
				pitch_		= pitch_,
				color_		= color_,
				edgeColor_	= edgeColor_,
				vtxColor_	= vtxColor_,
				nowCur_		= nowCur_,
				minCur_		= minCur_,
				maxCur_		= maxCur_,
				isEdge_		= isEdge_,
				isOnlyOneLine_ = isOnlyOneLine_,
				isNullDraw_	= isNullDraw_,
				rsvStr_		= rsvStr_,
				rsvByteIndex_ = rsvByteIndex_,
				rsvCharIndex_ = rsvCharIndex_,
				loc_		= loc_,
				locDiff_	= locDiff_,
				dispWait_	= dispWait_,
				dispTimer_	= dispTimer_,
				edgeObj_	= edgeObj_,
				edgeMeshFilter_ = edgeMeshFilter_,
				edgeMeshRenderer_ = edgeMeshRenderer_
			};
		}

		/// <summary>
		/// 破棄時処理
		/// </summary>
		public void PreDestroy() {
			// Releases all Unity objects through Unload; the Font can be loaded again afterwards.
			Term();
		}

		/// <summary>
		/// 初期化処理
		/// </summary>
		private void Init() {
			// Clears ownership and buffers before InitParam resets the drawing state.
			isByShare_	= false;
			dispObj_	= null;
			asset_		= null;
			assetDataSize_ = 0;
			meshBuf_.Clear();
			trsBuf_.Clear();
			InitParam();
		}

		/// <summary>
		/// 終了処理
		/// </summary>
		private void Term() {
			Unload();
		}

		/// <summary>
		/// 更新処理
		/// </summary>
		public void Update() {
			// Order matters here: the reserved string advances before SetupDisp, so glyphs added
			// by this step appear in the same frame.
			if( dispObj_ == null ) {
				return;
			}
			// A hidden font skips stepping and mesh work entirely, so a reserved string pauses
			// while hidden.
			if( !isDisp_ ) {
				if( dispObj_.GetGameObject() ) {
					dispObj_.GetGameObject().SetActive(false);
				}
				return;
			} else {
				if( dispObj_.GetGameObject() ) {
					dispObj_.GetGameObject().SetActive(true);
				}
			}
			UpdateDrawString();
			Transform trans = dispObj_.GetTransform();
			// Set TRS
			if( pos_   != trsBuf_.pos ) {
				trans.localPosition = pos_;
				trsBuf_.pos = pos_;
			}
			if( rot_   != trsBuf_.rot ) {
				trans.localEulerAngles = rot_;
				trsBuf_.rot = rot_;
			}
			if( scale_ != trsBuf_.scale ) {
				trans.localScale = scale_;
				trsBuf_.scale = scale_;
			}
			SetupDisp();
		}

		/// <summary>
		/// 読み込み
		/// </summary>
		public void Load(string cellPath, string texPath, string dilatedTexPath) {
			// Loads with materials of its own, which Unload later destroys.
			LoadShare(cellPath, texPath, dilatedTexPath, null);
		}

		/// <summary>
		/// シェアを使う読み込み
		/// </summary>
		/// <param name="shareFont"></param>
		public void LoadShare(string cellPath, string texPath, string dilatedTexPath, Font shareFont) {
			// アンロードしておく
			Unload();
			// The previous load was just released, so calling this again rebuilds everything and
			// resets all drawing parameters.
			InitParam();
			// Records whether the materials belong to another Font, which decides whether Unload
			// destroys them.
			isByShare_ = (shareFont == null)?false:true;
			// Create Object
			dispObj_ = new DispObject();
			GameObject gameObject = new GameObject("Font_"+cellPath);
			dispObj_.SetGameObject(gameObject);
			dispObj_.SetTransform(gameObject.transform);
			// 輪郭線子供
			edgeObj_ = new GameObject("Edge_"+cellPath);
			edgeObj_.transform.parent = gameObject.transform;
			// The small z offset keeps the outline plane apart from the main text plane.
			edgeObj_.transform.localPosition = new Vector3(0.0f, 0.0f, -0.001f);
			// Add MeshFilter
			MeshFilter dispMeshFilter = gameObject.AddComponent<MeshFilter>();
			dispMeshFilter.mesh = new Mesh();
			dispObj_.SetMesh(dispMeshFilter.mesh);
			dispObj_.SetMeshFilter(dispMeshFilter);
			edgeMeshFilter_ = edgeObj_.AddComponent<MeshFilter>();
			edgeMeshFilter_.mesh = new Mesh();
			// Add MeshRenderer
			MeshRenderer dispMeshRenderer = gameObject.AddComponent<MeshRenderer>();
			edgeMeshRenderer_ = edgeObj_.AddComponent<MeshRenderer>();
			// Setup Material
			if( shareFont != null ) {
				// Shared materials come with their textures from shareFont, which must already be
				// loaded and must stay loaded, because Unload on the owning Font destroys them.
				dispMeshRenderer.sharedMaterial = shareFont.dispObj_.GetMeshRenderer().sharedMaterial;
				edgeMeshRenderer_.sharedMaterial = shareFont.edgeMeshRenderer_.sharedMaterial;
			} else {
				// Both meshes use the same shader and differ only in the texture assigned below.
				dispMeshRenderer.sharedMaterial = new Material(Shader.Find("Custom/FontTex_VtxColor"));
				dispMeshRenderer.sharedMaterial.color = Color.white;
				edgeMeshRenderer_.sharedMaterial = new Material(Shader.Find("Custom/FontTex_VtxColor"));
				edgeMeshRenderer_.sharedMaterial.color = Color.white;
			}
			dispObj_.SetMeshRenderer(dispMeshRenderer);
			// Resources.Load returns null for a missing asset, so the as cast yields null and the
			// next line throws.
			asset_ = Resources.Load(cellPath) as TextAsset;
			assetDataSize_ = asset_.bytes.Length;
			// pfcp_ reads records from these bytes; the binary search in layout expects them
			// sorted by ascending char code.
			pfcp_.SetData(asset_.bytes);
			if( shareFont == null ) {
				string tgtPath = texPath;
				// Resources.Load takes paths without extension, so the part from the last .png on
				// is cut off, e.g. fonts/main.png becomes fonts/main.
				int idx = tgtPath.LastIndexOf(".png");
				if( idx >= 0 ) {
					tgtPath = tgtPath.Substring(0, idx);
				}
				Material material = dispMeshRenderer.sharedMaterial;
				material.mainTexture = Resources.Load(tgtPath) as Texture2D;
				material.mainTexture.wrapMode = TextureWrapMode.Clamp;
				material.mainTexture.filterMode = FilterMode.Bilinear;
				tgtPath = dilatedTexPath;
				idx = tgtPath.LastIndexOf(".png");
				if( idx >= 0 ) {
					tgtPath = tgtPath.Substring(0, idx);
				}
				material = edgeMeshRenderer_.sharedMaterial;
				material.mainTexture = Resources.Load(tgtPath) as Texture2D;
				material.mainTexture.wrapMode = TextureWrapMode.Clamp;
				material.mainTexture.filterMode = FilterMode.Bilinear;
			}
			// Allocate buffer
			int meshMax = MESH_MAX_INIT;
			// With MESH_MAX_INIT at zero no vertex arrays are made here; SetupDisp creates them on
			// its first build, sized to charMax.
			int charMax = CHAR_MAX_INIT;
			if( meshMax > 0 ) {
				meshBuf_.vertices	= new Vector3[4 * meshMax];
				meshBuf_.uv			= new Vector2[4 * meshMax];
				meshBuf_.colors		= new Color[4 * meshMax];
				meshBuf_.edgeColors	= new Color[4 * meshMax];
				meshBuf_.triangles	= new int[6 * meshMax];
			}
			if( charMax > 0 ) {
				meshBuf_.charInfoes	= new CharInfo[charMax];
			}
			meshBuf_.meshMax		= meshMax;
			meshBuf_.charMax		= charMax;
			meshBuf_.charNum		= 0;
			meshBuf_.isMeshCached	= false;
			meshBuf_.isCharCached	= false;
		}

		/// <summary>
		/// アンロード
		/// </summary>
		public void Unload() {
			// Each block checks for null first, so calling this on an unloaded Font does nothing
			// beyond clearing meshBuf_.
			meshBuf_.Clear();
			if( asset_ != null ) {
				Resources.UnloadAsset(asset_);
				asset_ = null;
			}
			if( dispObj_ != null ) {
				MeshRenderer meshRenderer = dispObj_.GetMeshRenderer();
				if( meshRenderer != null ) {
					// シェア使用の場合は解放しない
					if( !isByShare_ ) {
						// Materials are destroyed only when this Font created them; a sharing Font
						// just detaches them.
						UnityEngine.Object.Destroy(meshRenderer.sharedMaterial);
						UnityEngine.Object.Destroy(edgeMeshRenderer_.sharedMaterial);
					}
					meshRenderer.sharedMaterial = null;
					edgeMeshRenderer_.sharedMaterial = null;
					UnityEngine.Object.Destroy(meshRenderer);
					dispObj_.SetMeshRenderer(null);
					UnityEngine.Object.Destroy(edgeMeshRenderer_);
					edgeMeshRenderer_ = null;
				}
				MeshFilter meshFilter = dispObj_.GetMeshFilter();
				if( meshFilter != null ) {
					// Meshes made with new Mesh() are separate objects, so they are destroyed
					// along with their filters.
					UnityEngine.Object.Destroy(meshFilter.mesh);
					meshFilter.mesh = null;
					dispObj_.SetMesh(null);
					UnityEngine.Object.Destroy(meshFilter);
					dispObj_.SetMeshFilter(null);
					UnityEngine.Object.Destroy(edgeMeshFilter_.mesh);
					edgeMeshFilter_.mesh = null;
					UnityEngine.Object.Destroy(edgeMeshFilter_);
					edgeMeshFilter_ = null;
				}
				GameObject gameObject = dispObj_.GetGameObject();
				if( gameObject != null ) {
					// Destroying the GameObject also removes the outline child parented under it.
					UnityEngine.Object.Destroy(gameObject);
					dispObj_.SetGameObject(null);
					dispObj_.SetTransform(null);
				}
				dispObj_ = null;
			}
		}

		/// <summary>
		/// 親になるゲームオブジェクトを設定する
		/// </summary>
		/// <param name="parentObj"></param>
		public void SetParentGameObject(GameObject parentObj) {
			// Reparents the text and adopts the parent's layer for both text and outline; a null
			// parent detaches it and keeps the current layer, and nothing happens before
			// LoadShare.
			if( dispObj_ != null ) {
				if( parentObj != null ) {
					if( dispObj_.GetTransform() != null ) {
						dispObj_.GetTransform().parent = parentObj.transform;
					}
					SetLayer(parentObj.layer);
				} else {
					if( dispObj_.GetTransform() != null ) {
						dispObj_.GetTransform().parent = null;
					}
				}
			}
		}

		/// <summary>
		/// レイヤーを設定する
		/// </summary>
		public void SetLayer(int layer) {
			// Expects LoadShare to have run, since dispObj_ is read directly.
			if( dispObj_.GetGameObject() ) {
				dispObj_.GetGameObject().layer = layer;
			}
			if( edgeObj_ ) {
				edgeObj_.layer = layer;
			}
		}

		/// <summary>
		/// 表示状態を設定する
		/// </summary>
		/// <param name="isDisp">表示状態</param>
		public void SetDisp(bool isDisp) {
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// 表示状態を設定する
		/// </summary>
		/// <param name="isDisp">表示状態</param>
		/// <param name="isImmediately">即時変更</param>
		public void SetDisp(bool isDisp, bool isImmediately) {
			// Without isImmediately the flag takes effect on the next Update, which activates or
			// deactivates the GameObject.
			isDisp_ = isDisp;
			if( isImmediately ) {
				if( dispObj_ != null ) {
					if( dispObj_.GetGameObject() ) {
						dispObj_.GetGameObject().SetActive(isDisp);
					}
				}
			}
		}

		/// <summary>
		/// 表示状態を得る
		/// </summary>
		/// <returns>表示状態</returns>
		public bool IsDisp() {
			return isDisp_;
		}

		/// <summary>
		/// 位置を設定する
		/// </summary>
		/// <param name="pos">位置</param>
		public void SetPos(Vector3 pos) {
			pos_ = pos;
		}

		/// <summary>
		/// 位置を得る
		/// </summary>
		/// <returns>位置</returns>
		public Vector3 GetPos() {
			return pos_;
		}

		/// <summary>
		/// 拡縮を設定する
		/// </summary>
		/// <param name="scale"></param>
		public void SetScale(Vector3 scale) {
			scale_ = scale;
		}

		/// <summary>
		/// 拡縮を得る
		/// </summary>
		/// <returns></returns>
		public Vector3 GetScale() {
			return scale_;
		}

		/// <summary>
		/// ピッチを設定する
		/// </summary>
		/// <param name="pitch"></param>
		public void SetPitch(Vector2 pitch) {
			pitch_ = pitch;
		}

		/// <summary>
		/// ピッチを得る
		/// </summary>
		/// <returns></returns>
		public Vector2 GetPitch() {
			return pitch_;
		}

		/// <summary>
		/// ピッチを得る
		/// </summary>
		/// <returns></returns>
		public Vector2 GetDefaultPitch() {
			return new Vector2(PITCH_X_DEFAULT, PITCH_Y_DEFAULT);
		}

		/// <summary>
		/// カラーを設定する
		/// </summary>
		/// <param name="color"></param>
		public void SetColor(Color color) {
			color_ = color;
		}

		/// <summary>
		/// カラーを得る
		/// </summary>
		/// <returns></returns>
		public Color GetColor() {
			return color_;
		}

		/// <summary>
		/// カラーを設定する
		/// </summary>
		/// <param name="edgeColor"></param>
		public void SetEdgeColor(Color edgeColor) {
			edgeColor_ = edgeColor;
		}

		/// <summary>
		/// カラーを得る
		/// </summary>
		/// <returns></returns>
		public Color GetEdgeColor() {
			return edgeColor_;
		}

		/// <summary>
		/// カラーを設定する
		/// </summary>
		/// <param name="vtxColor"></param>
		public void SetVertexColor(Color vtxColor) {
			vtxColor_ = vtxColor;
		}

		/// <summary>
		/// カラーを得る
		/// </summary>
		/// <returns></returns>
		public Color GetVertexColor() {
			return vtxColor_;
		}

		/// <summary>
		/// 輪郭ありなしを設定する
		/// </summary>
		/// <param name="isEdge"></param>
		public void SetEdge(bool isEdge) {
			isEdge_ = isEdge;
		}

		/// <summary>
		/// 輪郭ありなしを取得する
		/// </summary>
		/// <returns></returns>
		public bool IsEdge() {
			return isEdge_;
		}

		/// <summary>
		/// 一行描画を設定する
		/// </summary>
		/// <param name="isOnlyOneLine"></param>
		public void SetOnlyOneLine(bool isOnlyOneLine) {
			isOnlyOneLine_ = isOnlyOneLine;
		}

		/// <summary>
		/// 一行描画を取得する
		/// </summary>
		/// <returns></returns>
		public bool IsOnlyOneLine() {
			return isOnlyOneLine_;
		}

		/// <summary>
		/// 非一時使用描画を設定する
		/// </summary>
		/// <param name="isNullDraw"></param>
		public void SetNullDraw(bool isNullDraw) {
			isNullDraw_ = isNullDraw;
		}

		/// <summary>
		/// 非一時使用描画を取得する
		/// </summary>
		/// <returns></returns>
		public bool IsNullDraw() {
			return isNullDraw_;
		}

		/// <summary>
		/// 描画時のスピードを設定する
		/// </summary>
		/// <param name="waitFrame">フレーム数</param>
		public void SetWaitFrame(int waitFrame) {
			// Takes effect on the next layout pass; positive, zero and negative values behave as
			// described at dispWait_.
			dispWait_ = waitFrame;
		}

		/// <summary>
		/// 描画時のスピードを得る
		/// </summary>
		/// <returns>フレーム数</returns>
		public int GetWaitFrame() {
			return dispWait_;
		}

		/// <summary>
		/// 描画をクリアする
		/// </summary>
		public void ClearDraw() {
			// Empties the layout so the next SetupDisp clears both meshes; a measuring font has no
			// layout to clear.
			if( !isNullDraw_ ) {
				meshBuf_.charNum		= 0;
				meshBuf_.isCharCached	= false;
				meshBuf_.isMeshCached	= false;
			}
		}

		/// <summary>
		/// Transformをクリアする
		/// </summary>
		public void ClearTransform() {
			// Forgets which TRS values were applied, so Update rewrites any that differ from zero
			// position, zero rotation and unit scale.
			trsBuf_.Clear();
		}

		/// <summary>
		/// 描画（文字列を指定）
		/// </summary>
		/// <param name="inputStr">文字列</param>
		/// <param name="drawPos">描画位置</param>
		public void DrawString(string inputStr, Vector2 drawPos) {
			DrawString(inputStr, drawPos, false);
		}

		/// <summary>
		/// 描画（文字列を指定）
		/// </summary>
		/// <param name="inputStr">文字列</param>
		/// <param name="drawPos">描画位置</param>
		/// <param name="isAppend">継ぎ足しか？</param>
		public void DrawString(string inputStr, Vector2 drawPos, bool isAppend) {
			// The string is converted to Shift-JIS bytes first, because layout and tag parsing
			// work on bytes.
			byte[] sjisText = GetSjisByUnicode(inputStr);
			DrawStringSjis(sjisText, drawPos, isAppend);
		}

		/// <summary>
		/// 描画（Sjis文字列を指定）
		/// </summary>
		/// <param name="inputStr">Sjis文字列</param>
		/// <param name="drawPos">描画位置</param>
		public void DrawStringSjis(byte[] inputStr, Vector2 drawPos) {
			DrawStringSjis(inputStr, drawPos, false);
		}

		/// <summary>
		/// 描画（Sjis文字列を指定）
		/// </summary>
		/// <param name="inputStr">Sjis文字列</param>
		/// <param name="drawPos">描画位置</param>
		/// <param name="isAppend">継ぎ足しか？</param>
		public void DrawStringSjis(byte[] inputStr, Vector2 drawPos, bool isAppend) {
			// Cancels any reserved string and lays this one out now; with isAppend the glyphs
			// follow those already in charInfoes instead of replacing them.
			rsvStr_			= null;
			rsvByteIndex_	= 0;
			rsvCharIndex_	= 0;
			loc_			= drawPos;
			locDiff_		= Vector2.zero;
			dispTimer_		= 0;
			DrawStringSjisWithIndex(inputStr, 0, isAppend?meshBuf_.charNum:0, drawPos, isAppend);
		}

		/// <summary>
		/// 描画（Sjis文字列を指定）
		/// </summary>
		/// <param name="inputStr">Sjis文字列</param>
		/// <param name="drawPos">描画位置</param>
		private void DrawStringSjisWithIndex(byte[] inputStr, int byteIndex, int charIndex, Vector2 drawPos) {
			// Reserved steps use this overload, so each step replaces minCur_ and maxCur_ rather
			// than merging them.
			DrawStringSjisWithIndex(inputStr, byteIndex, charIndex, drawPos, false);
		}

		/// <summary>
		/// Lays out glyphs from byteIndex, writing CharInfo from charIndex on, and stops at the end
		/// of the array, a 0 byte, CHAR_MAX_LIMIT, one glyph when dispWait_ is above zero, or a
		/// newline in one-line mode; it then records charNum, the cursor, the bounds and the resume
		/// indices.
		/// </summary>
		private void DrawStringSjisWithIndex(byte[] inputStr, int byteIndex, int charIndex, Vector2 drawPos, bool isAppend) {
			Vector2 size;
			CharInfo charInfo;

			int inputStrLength	= inputStr.Length;
			// Reserved steps resume from the cursor offset reached by earlier steps; a negative
			// wait always starts at the origin.
			float curX			= (dispWait_ >= 0)?locDiff_.x:0.0f;
			float curXMax		= 0.0f;
			float curY			= (dispWait_ >= 0)?locDiff_.y:0.0f;
			// 描画制御
			CharRot				charRot			= CharRot.None;
			CharAlignV			charAlignV		= CharAlignV.Center;
			Vector2				charSizeFactor	= Vector2.one;
			Stack<Vector2>		charSizeBuf		= new Stack<Vector2>();
			// Alpha -1 marks that no color tag is active, which SetupDisp replaces with the font's
			// color.
			Color				charColor		= new Color(0.0f, 0.0f, 0.0f, -1.0f);
			Color				charEdgeColor	= new Color(0.0f, 0.0f, 0.0f, -1.0f);
			// -1 means no edge tag is active, so the font-wide outline flag decides.
			int					charEdge		= -1;
			bool				isDel			= (dispWait_ > 0);
			// Number of 10-byte cell records in the table.
			int					NUM				= this.assetDataSize_ / 10;
			while( byteIndex < inputStrLength ) {
				if( inputStr[byteIndex] == 0 ) {
					break;
				}
				if( curX > curXMax ) {
					curXMax = curX;
				}
				// キャラクタコードの取得から
				int charCode;
				switch( (char)inputStr[byteIndex] ) {
					case '\n':
						curX = 0;
						// A newline resets x and moves down one line pitch, which the size tag
						// does not scale.
						curY += (pitch_.y != 0.0f)?pitch_.y:PITCH_Y_DEFAULT;
						byteIndex++;
						if( isOnlyOneLine_ ) {
							goto end;
						}
						continue;
					case ' ':
						// A space advances by pitch_.x, or by half the default pitch (16) when no
						// pitch is set, scaled by the size factor; it places no glyph and does not
						// end a one-glyph step.
						curX += ((pitch_.x != 0.0f)?pitch_.x:PITCH_X_DEFAULT/2) * charSizeFactor.x;
						byteIndex++;
						continue;
					case '<': {
						// タグ
						int nextIndex;
						bool isEndTag;
						string tagName, tagParam;
						// A tag that has no closing '>' gets no special handling, and the '<' is
						// drawn as an ordinary character.
						if( ReadStringTagSjis(inputStr, byteIndex, out nextIndex, out isEndTag, out tagName, out tagParam) ) {
							// Names and values are compared exactly, so spaces around '=' keep a
							// tag from matching, and unknown tags are consumed without effect.
							if( tagName == "rotation" ) {
								if( isEndTag ) {
									charRot = CharRot.None;
								} else if( tagParam == "left" ) {
									charRot = CharRot.Left;
								} else if( tagParam == "right" ) {
									charRot = CharRot.Right;
								} else if( tagParam == "half" ) {
									charRot = CharRot.Half;
								} else if( tagParam == "hflip" ) {
									charRot = CharRot.HFlip;
								} else if( tagParam == "vflip" ) {
									charRot = CharRot.VFlip;
								} else {
									charRot = CharRot.None;
								}
							} else if( tagName == "alignv" ) {
								if( isEndTag ) {
									charAlignV = CharAlignV.Center;
								} else if( tagParam == "top" ) {
									charAlignV = CharAlignV.Top;
								} else if( tagParam == "center" ) {
									charAlignV = CharAlignV.Center;
								} else if( tagParam == "bottom" ) {
									charAlignV = CharAlignV.Bottom;
								} else {
									charAlignV = CharAlignV.Center;
								}
							} else if( tagName == "size" ) {
								// Size values are percentages that multiply into the current
								// factor, and the end tag restores the factor saved by the
								// matching start; e.g. <size=200> inside <size=50> gives 1.0, and
								// <size=150,50> gives width 1.5 and height 0.5. A non-numeric
								// value makes Convert.ToSingle throw.
								if( isEndTag ) {
									if( charSizeBuf.Count > 0 ) {
										charSizeFactor = charSizeBuf.Pop();
									}
								} else {
									int idx = tagParam.IndexOf(',');
									if( idx >= 0 ) {
										string	wStr	= tagParam.Substring(0, idx);
										string	hSrt	= tagParam.Substring(idx+1);
										size.x = Convert.ToSingle(wStr) / 100.0f;
										size.y = Convert.ToSingle(hSrt) / 100.0f;
									} else {
										size.x = Convert.ToSingle(tagParam) / 100.0f;
										size.y = size.x;
									}
									charSizeBuf.Push(charSizeFactor);
									charSizeFactor.x = charSizeFactor.x * size.x;
									charSizeFactor.y = charSizeFactor.y * size.y;
								}
							} else if( tagName == "color" ) {
								if( isEndTag ) {
									// The end tag restores the alpha -1 marker, returning to the
									// font's color.
									charColor = new Color(0.0f, 0.0f, 0.0f, -1.0f);
								} else {
									charColor = FontColor.GetColorByName(tagParam);
								}
							} else if( tagName == "edgecolor" ) {
								if( isEndTag ) {
									charEdgeColor = new Color(0.0f, 0.0f, 0.0f, -1.0f);
								} else {
									charEdgeColor = FontColor.GetColorByName(tagParam);
								}
							} else if( tagName == "edge" ) {
								if( isEndTag ) {
									charEdge = -1;
								} else if( tagParam == "false" ) {
									// 0 and -1 both leave the outline to the font-wide flag in
									// SetupDisp; only 1 forces it on.
									charEdge = 0;
								} else if( tagParam == "true" ) {
									charEdge = 1;
								} else {
									charEdge = -1;
								}
							}
							byteIndex = nextIndex;
							continue;
						}
						break;
					}
					default:
						break;
				}
				// Bytes below 128 are one-byte codes; a higher byte is the lead of a two-byte code
				// combined big-endian, e.g. 0x82 then 0xA0 gives 0x82A0.
				if( inputStr[byteIndex] < 128 ) {
					charCode = inputStr[byteIndex];
					byteIndex++;
				} else {
					charCode = (inputStr[byteIndex] << 8) + inputStr[byteIndex+1];
					byteIndex += 2;
				}
				bool	isFound = false;
				Vector2	iRect = Vector2.zero;	// 左上（ピクセル）
				Vector2 fRect = Vector2.zero;	// サイズ（ピクセル）
				// バイナリサーチ
				int low		= 0;
				int high	= NUM - 1;
				do {
					int mid = (low + high) >> 1;
					pfcp_.Seek(10 * mid);
					if( pfcp_.charCode == charCode ) {
						iRect.x		= pfcp_.posX;
						iRect.y		= pfcp_.posY;
						fRect.x		= pfcp_.sizeX;
						fRect.y		= pfcp_.sizeY;
						isFound		= true;
						break;
					} else if( pfcp_.charCode < charCode ) {
						low			= mid + 1;
					} else {
						high		= mid - 1;
					}
				} while( low <= high );
				// Codes missing from the table are skipped without moving the cursor or using a
				// slot.
				if( !isFound ) {
					continue;
				}
				if( !isNullDraw_ ) {
					// When the slots run out, the array grows by 64 and keeps its contents (64,
					// 128, 192, 256); at CHAR_MAX_LIMIT layout ends here.
					if( charIndex >= meshBuf_.charMax ) {
						if( meshBuf_.charMax >= CHAR_MAX_LIMIT ) {
							break;
						} else {
							// メッシュbuf拡張 (CHAR_MAX_INC_UNITだけ増やす)
							CharInfo[] workCharInfoes = meshBuf_.charInfoes;
							int charMaxOld	= meshBuf_.charMax;
							int charMaxNew	= meshBuf_.charMax+CHAR_MAX_INC_UNIT;
							if( charMaxNew > CHAR_MAX_LIMIT ) {
								charMaxNew = CHAR_MAX_LIMIT;
							}
							if( charMaxNew > 0 ) {
								meshBuf_.charInfoes = new CharInfo[charMaxNew];
								Array.Copy(workCharInfoes, meshBuf_.charInfoes, charMaxOld);
							}
							meshBuf_.charMax		= charMaxNew;
						}
					}
					// Position is drawPos plus the cursor, in layout pixels with y downward.
					charInfo.dstPos			= drawPos;
					charInfo.dstPos.x		+= curX;
					charInfo.dstPos.y		+= curY;
					charInfo.dstSize.x		= fRect.x * charSizeFactor.x;
					charInfo.dstSize.y		= fRect.y * charSizeFactor.y;
					// Alignment works inside the unscaled cell height; e.g. cell height 32 with
					// factor 0.5 gives size 16, moved down 8 for Center and 16 for Bottom, while
					// factors above 1 move it up.
					switch( charAlignV ) {
						case CharAlignV.Top:
							break;
						case CharAlignV.Center:
							charInfo.dstPos.y += (fRect.y - charInfo.dstSize.y) * 0.5f;
							break;
						case CharAlignV.Bottom:
							charInfo.dstPos.y += (fRect.y - charInfo.dstSize.y);
							break;
					}
					charInfo.srcPos			= iRect;
					charInfo.srcSize		= fRect;
					charInfo.charRot		= charRot;
					charInfo.charColor		= charColor;
					charInfo.charEdgeColor	= charEdgeColor;
					charInfo.isCharEdge		= charEdge;
					meshBuf_.charInfoes[ charIndex ] = charInfo;
				}
				// charIndex also counts in null-draw mode, keeping the cursor and resume index in
				// step with normal drawing.
				charIndex++;
				// Advance is pitch_.x, or the cell width when no pitch is set, scaled by the size
				// factor.
				curX += ((pitch_.x != 0.0f)?pitch_.x : fRect.x) * charSizeFactor.x;
				if( isDel ) {
					// １文字ずつ表示するのなら送る
					goto end;
				}
				continue;
			}
		end:
			if( curX > curXMax ) {
				curXMax = curX;
			}
			// The layout is now valid but the vertex data is stale, so the next SetupDisp rebuilds
			// it.
			if( !isNullDraw_ ) {
				meshBuf_.charNum		= charIndex;
				meshBuf_.isCharCached	= true;
				meshBuf_.isMeshCached	= false;
			}
			Vector2 iRectOld = drawPos;
			// The bottom edge is curY, the top of the current line; callers wanting the full
			// height add one line pitch when that line holds glyphs.
			Vector2 fRetNew = drawPos + new Vector2(curXMax, curY);
			nowCur_.x = drawPos.x + curX;
			nowCur_.y = drawPos.y + curY;
			// Appending widens the previous bounds; otherwise they are replaced.
			if( isAppend ) {
				if( iRectOld.x < minCur_.x ) {
					minCur_.x = iRectOld.x;
				}
				if( iRectOld.y < minCur_.y ) {
					minCur_.y = iRectOld.y;
				}
				if( fRetNew.x > maxCur_.x ) {
					maxCur_.x = fRetNew.x;
				}
				if( fRetNew.y > maxCur_.y ) {
					maxCur_.y = fRetNew.y;
				}
			} else {
				minCur_ = iRectOld;
				maxCur_ = fRetNew;
			}
			// Saved so UpdateDrawString can resume here.
			rsvByteIndex_	= byteIndex;
			rsvCharIndex_	= charIndex;
		}

		/// <summary>
		/// タグ文字列読み込み
		/// </summary>
		/// <param name="inputStr">元文字列</param>
		/// <param name="byteIndex">"<>" の左「<」を指している添字</param>
		/// <returns>読み込み結果 trueのとき nextIndex,isEndTag,tagName,tagParam　が設定されます</returns>
		private bool ReadStringTagSjis(byte[] inputStr, int byteIndex, out int nextIndex, out bool isEndTag, out string tagName, out string tagParam) {
			// Reads from '<' up to '>', treating a '/' right after '<' as an end tag and splitting
			// at the first '='; e.g. <size=150> gives name size and value 150, and </color> gives
			// an end tag named color. Without a '>' before a 0 byte or the end it returns false.
			int inputStrLength	= inputStr.Length;
			StringBuilder tagString		= new StringBuilder();
			bool res			= false;
			bool endFlg			= false;
			// 開始タグ
			if( inputStr[byteIndex] == '<' ) {
				byteIndex++;
				// 終了タグか？
				if( byteIndex < inputStrLength && inputStr[byteIndex] == '/' ) {
					endFlg = true;
					byteIndex++;
				}
				while( byteIndex < inputStrLength ) {
					// Bytes are appended as single chars, so a tag is read byte by byte.
					var c = (char)inputStr[byteIndex];
					if( c == '\0' ) {
						// Unexpected. cannot find '>' tag.
						break;
					} else if( c == '>' ) {
						res = true;
						byteIndex++;
						break;
					} else {
						// タグ文字列に追加
						tagString.Append(c);
						byteIndex++;
					}
				}
			}
			string tag	= tagString.ToString();
			int spIdx	= tag.IndexOf('=');
			nextIndex	= byteIndex;
			isEndTag	= endFlg;
			if( spIdx >= 0 ) {
				tagName		= tag.Substring(0, spIdx);
				tagParam	= tag.Substring(spIdx+1);
			} else {
				tagName		= tag;
				tagParam	= string.Empty;
			}
			return res;
		}

		/// <summary>
		/// 文字列のドット数横幅を取得
		/// </summary>
		/// <param name="inputStr">文字列</param>
		/// <returns>ドット数横幅</returns>
		public float GetStringDrawLength(string inputStr) {
			byte[] sjisText = GetSjisByUnicode(inputStr);
			return GetStringDrawLengthSjis(sjisText);
		}

		/// <summary>
		/// Sjis文字列のドット数横幅を取得
		/// </summary>
		/// <param name="inputStr"></param>
		/// <returns></returns>
		public float GetStringDrawLengthSjis(byte[] inputStr) {
			return GetStringDrawSizeSjis(inputStr).x;
		}

		/// <summary>
		/// 文字列のドットサイズを取得
		/// </summary>
		/// <param name="inputStr">文字列</param>
		/// <returns>ドットサイズ</returns>
		public Vector2 GetStringDrawSize(string inputStr) {
			byte[] sjisText = GetSjisByUnicode(inputStr);
			return GetStringDrawSizeSjis(sjisText);
		}

		/// <summary>
		/// Sjis文字列のドットサイズを取得
		/// </summary>
		/// <param name="inputStr"></param>
		/// <returns></returns>
		public Vector2 GetStringDrawSizeSjis(byte[] inputStr) {
			// Measures on a clone with null drawing and no wait, so the whole string is laid out
			// at once without writing the shared charInfoes or this Font's cursor and bounds. With
			// cell width 20, height 32 and no pitch, AB ends at x 40, y 0 and the added line gives
			// (40,32); for AB followed by a newline, x is 0 and y is already 32, so nothing is
			// added.
			Font font = Clone();
			font.SetNullDraw(true);
			font.SetWaitFrame(0);
			font.DrawStringSjis(inputStr, Vector2.zero);
			if( font.nowCur_.x > 0.0f ) {
				font.nowCur_.y += (pitch_.y != 0.0f)?pitch_.y : PITCH_Y_DEFAULT;
				if( font.nowCur_.y > font.maxCur_.y ) {
					font.maxCur_.y = font.nowCur_.y;
				}
			}
			return font.maxCur_;
		}

		/// <summary>
		/// 現在のピクセルサイズを取得
		/// </summary>
		/// <returns></returns>
		public Vector2 GetStringCurrentDrawSize() {
			// Size of the last layout from its bounds, with one line pitch added when the cursor
			// sits after glyphs on its line.
			Vector2 drawSize = maxCur_ - minCur_;
			if( nowCur_.x > 0.0f ) {
				drawSize.y += (pitch_.y != 0.0f)?pitch_.y : PITCH_Y_DEFAULT;
			}
			return drawSize;
		}

		/// <summary>
		/// 描画終了確認
		/// </summary>
		/// <returns>描画終了ならtrue</returns>
		public bool IsDrawFinished() {
			// True with no reservation, or once the resume index has reached the end or the 0
			// terminator.
			if( rsvStr_ == null ) {
				return true;
			}
			if( rsvByteIndex_ >= rsvStr_.Length || rsvStr_[rsvByteIndex_] == 0 ) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// 予約描画（文字列を指定）
		/// </summary>
		/// <param name="inputStr">文字列</param>
		/// <param name="drawPos">描画位置</param>
		public void ReserveDrawString(string inputStr, Vector2 drawPos) {
			ReserveDrawString(inputStr, drawPos, false);
		}

		/// <summary>
		/// 予約描画（文字列を指定）
		/// </summary>
		/// <param name="inputStr">文字列</param>
		/// <param name="drawPos">描画位置</param>
		/// <param name="isAppend">継ぎ足しか？</param>
		public void ReserveDrawString(string inputStr, Vector2 drawPos, bool isAppend) {
			byte[] sjisText = GetSjisByUnicode(inputStr);
			ReserveDrawStringSjis(sjisText, drawPos, isAppend);
		}

		/// <summary>
		/// 予約描画（Sjis文字列を指定）
		/// </summary>
		/// <param name="inputStr">文字列</param>
		/// <param name="drawPos">描画位置</param>
		public void ReserveDrawStringSjis(byte[] inputStr, Vector2 drawPos) {
			ReserveDrawStringSjis(inputStr, drawPos, false);
		}

		/// <summary>
		/// 予約描画（Sjis文字列を指定）
		/// </summary>
		/// <param name="inputStr">Sjis文字列</param>
		/// <param name="drawPos">描画位置</param>
		/// <param name="isAppend">継ぎ足しか？</param>
		public void ReserveDrawStringSjis(byte[] inputStr, Vector2 drawPos, bool isAppend) {
			// Only records the string and its start; nothing is laid out until an Update runs
			// while the Font is shown. The array is kept by reference, so changing it before
			// drawing finishes changes what appears, and without isAppend earlier glyphs stay
			// until the first step resets charNum.
			rsvStr_			= null;
			rsvStr_			= inputStr;
			rsvByteIndex_	= 0;
			rsvCharIndex_	= isAppend?meshBuf_.charNum:0;
			loc_			= drawPos;
			locDiff_		= Vector2.zero;
			dispTimer_		= 0;
		}

		/// <summary>
		/// 予約描画の更新
		/// </summary>
		/// <returns>描画終了ならtrue</returns>
		private bool UpdateDrawString() {
			// Runs one layout step whenever dispTimer_ is zero, then counts down; with dispWait_ 2
			// a glyph appears on the 1st, 3rd, 5th Update and so on, and with zero or a negative
			// wait the first step lays out the whole string.
			if( IsDrawFinished() ) {
				return true;
			}
			if( dispTimer_ == 0 ) {
				dispTimer_ = dispWait_;
				if( rsvStr_ != null ) {
					DrawStringSjisWithIndex(rsvStr_, rsvByteIndex_, rsvCharIndex_, loc_);
					// Stores the cursor offset from loc_ so the next step continues where this one
					// stopped.
					locDiff_ = nowCur_ - loc_;
				}
			}
			if( dispTimer_ > 0 ) {
				dispTimer_--;
			}
			return false;
		}

		/// <summary>
		/// ゲームオブジェクトを取得する
		/// </summary>
		/// <returns></returns>
		public GameObject GetGameObject() {
			if( dispObj_ != null ) {
				return dispObj_.GetGameObject();
			}
			return null;
		}

		/// <summary>
		/// Resets drawing state: hidden, white text, black outline turned off, no pitch (cell
		/// widths and default line height), no wait and no reservation.
		/// </summary>
		private void InitParam() {
			isDisp_			= false;
			pos_			= Vector3.zero;
			rot_			= Vector3.zero;
			scale_			= Vector3.one;
			pitch_			= Vector2.zero;
			color_			= Color.white;
			edgeColor_		= Color.black;
			vtxColor_		= Color.white;
			nowCur_			= Vector2.zero;
			minCur_			= Vector2.zero;
			maxCur_			= Vector2.zero;
			isEdge_			= false;
			isOnlyOneLine_	= false;
			isNullDraw_		= false;
			rsvStr_			= null;
			rsvByteIndex_	= 0;
			rsvCharIndex_	= 0;
			loc_			= Vector2.zero;
			locDiff_		= Vector2.zero;
			dispWait_		= 0;
			dispTimer_		= 0;
		}

		/// <summary>
		/// ディスプレイを広げる
		/// </summary>
		private void SetupDisp() {
			// Turns charInfoes into mesh data; vertex arrays are rebuilt only when the layout
			// changed or a cached color differs, otherwise the meshes already hold the right data
			// and it returns early.
			bool isDisp = IsDisp();
			if( dispObj_.GetGameObject() ) {
				dispObj_.GetGameObject().SetActive( isDisp );
			}
			if( !isDisp ) {
				return;
			}
			Mesh curMesh				= dispObj_.GetMesh();
			MeshRenderer curMeshRenderer= dispObj_.GetMeshRenderer();
			if( curMeshRenderer == null ) {
				return;
			}
			// 初期化しよう
			int charNumMax = meshBuf_.isCharCached ? meshBuf_.charNum : 0;
			// With no laid out glyphs, both meshes are emptied instead of rebuilt.
			if( charNumMax <= 0 ) {
				// 頂点を設定する必要なし
				curMesh.Clear();
				edgeMeshFilter_.mesh.Clear();
				return;
			}
			if( meshBuf_.isMeshCached ) {
				if( meshBuf_.IsParamEqualToCache(color_, edgeColor_, vtxColor_, isEdge_) ) {
					return;
				}
				meshBuf_.isMeshCached = false;
			}
			Material texMaterial	= curMeshRenderer.sharedMaterial;
			Vector2 texSize			= new Vector2(texMaterial.mainTexture.width, texMaterial.mainTexture.height);
			// 実際の数
			int charNum = 0;
			bool hasEdge = false;
			if( !meshBuf_.isMeshCached ) {
				// Vertex arrays grow lazily to match charMax; the old ones are dropped because
				// every used quad is rewritten below.
				if( meshBuf_.charMax > meshBuf_.meshMax ) {
					int meshMax = meshBuf_.charMax;
					if( meshMax > 0 ) {
						meshBuf_.vertices	= new Vector3[4 * meshMax];
						meshBuf_.uv			= new Vector2[4 * meshMax];
						meshBuf_.colors		= new Color[4 * meshMax];
						meshBuf_.edgeColors	= new Color[4 * meshMax];
						meshBuf_.triangles	= new int[6 * meshMax];
					}
					meshBuf_.meshMax		= meshMax;
				}
				// バッファ容量を超えて描画しようとしていた場合対策
				if( charNumMax >  meshBuf_.charMax ) {
					charNumMax = meshBuf_.charMax;
				}
				Color vtxCol = new Color();
				// メッシュの作成
				for( int i = 0; i < charNumMax; i++ ) {
					int vtxIdx = 4 * charNum;
					// 座標、UV の記憶場所
					Vector2 vtx0, vtx1, vtx2, vtx3;
					// 座標値
					Vector2 pos = meshBuf_.charInfoes[ i ].dstPos;
					Vector2 size = meshBuf_.charInfoes[ i ].dstSize;
					// UV値
					Vector2 uvPos = meshBuf_.charInfoes[ i ].srcPos;
					Vector2 uvSize = meshBuf_.charInfoes[ i ].srcSize;
					// 座標値の計算
					Vector2 lt;
					// Layout y grows downward and Unity's y upward, so y is negated; e.g. pos
					// (10,20) and size (16,32) give left-bottom (10,-52), left-top (10,-20),
					// right-bottom (26,-52) and right-top (26,-20) as vtx0 to vtx3.
					lt.x = pos.x;
					lt.y = pos.y * (-1.0f);
					Vector2 rb;
					rb.x = pos.x + size.x;
					rb.y = (pos.y + size.y) * (-1.0f);
					vtx0 = new Vector2(lt.x, rb.y);
					vtx1 = new Vector2(lt.x, lt.y);
					vtx2 = new Vector2(rb.x, rb.y);
					vtx3 = new Vector2(rb.x, lt.y);
					// UV値の計算
					Vector2 uv0, uv3;
					// UVs divide by the texture size and flip v because texture rows count from
					// the bottom; e.g. in a 256-high texture, a cell at y 32 with height 32 spans
					// v 0.875 down to 0.75.
					uv0.x = uvPos.x / texSize.x;
					uv0.y = 1.0f - uvPos.y / texSize.y;
					uv3.x = (uvPos.x + uvSize.x)/texSize.x;
					uv3.y = 1.0f - (uvPos.y + uvSize.y)/texSize.y;
					// Rotation only changes which corner each vertex sits on; the UV order set
					// below stays fixed, so the image turns with it.
					switch( meshBuf_.charInfoes[ i ].charRot ) {
						case CharRot.None:
						default:
							meshBuf_.vertices[vtxIdx+0] = new Vector3(vtx0.x, vtx0.y, 0.0f);
							meshBuf_.vertices[vtxIdx+1] = new Vector3(vtx1.x, vtx1.y, 0.0f);
							meshBuf_.vertices[vtxIdx+2] = new Vector3(vtx2.x, vtx2.y, 0.0f);
							meshBuf_.vertices[vtxIdx+3] = new Vector3(vtx3.x, vtx3.y, 0.0f);
							break;
						case CharRot.Left:
							meshBuf_.vertices[vtxIdx+0] = new Vector3(vtx2.x, vtx2.y, 0.0f);
							meshBuf_.vertices[vtxIdx+1] = new Vector3(vtx0.x, vtx0.y, 0.0f);
							meshBuf_.vertices[vtxIdx+2] = new Vector3(vtx3.x, vtx3.y, 0.0f);
							meshBuf_.vertices[vtxIdx+3] = new Vector3(vtx1.x, vtx1.y, 0.0f);
							break;
						case CharRot.Right:
							meshBuf_.vertices[vtxIdx+0] = new Vector3(vtx1.x, vtx1.y, 0.0f);
							meshBuf_.vertices[vtxIdx+1] = new Vector3(vtx3.x, vtx3.y, 0.0f);
							meshBuf_.vertices[vtxIdx+2] = new Vector3(vtx0.x, vtx0.y, 0.0f);
							meshBuf_.vertices[vtxIdx+3] = new Vector3(vtx2.x, vtx2.y, 0.0f);
							break;
						case CharRot.Half:
							meshBuf_.vertices[vtxIdx+0] = new Vector3(vtx3.x, vtx3.y, 0.0f);
							meshBuf_.vertices[vtxIdx+1] = new Vector3(vtx2.x, vtx2.y, 0.0f);
							meshBuf_.vertices[vtxIdx+2] = new Vector3(vtx1.x, vtx1.y, 0.0f);
							meshBuf_.vertices[vtxIdx+3] = new Vector3(vtx0.x, vtx0.y, 0.0f);
							break;
						case CharRot.HFlip:
							meshBuf_.vertices[vtxIdx+0] = new Vector3(vtx2.x, vtx2.y, 0.0f);
							meshBuf_.vertices[vtxIdx+1] = new Vector3(vtx3.x, vtx3.y, 0.0f);
							meshBuf_.vertices[vtxIdx+2] = new Vector3(vtx0.x, vtx0.y, 0.0f);
							meshBuf_.vertices[vtxIdx+3] = new Vector3(vtx1.x, vtx1.y, 0.0f);
							break;
						case CharRot.VFlip:
							meshBuf_.vertices[vtxIdx+0] = new Vector3(vtx1.x, vtx1.y, 0.0f);
							meshBuf_.vertices[vtxIdx+1] = new Vector3(vtx0.x, vtx0.y, 0.0f);
							meshBuf_.vertices[vtxIdx+2] = new Vector3(vtx3.x, vtx3.y, 0.0f);
							meshBuf_.vertices[vtxIdx+3] = new Vector3(vtx2.x, vtx2.y, 0.0f);
							break;
					}
					meshBuf_.uv[vtxIdx+0] = new Vector2(uv0.x, uv3.y);
					meshBuf_.uv[vtxIdx+1] = new Vector2(uv0.x, uv0.y);
					meshBuf_.uv[vtxIdx+2] = new Vector2(uv3.x, uv3.y);
					meshBuf_.uv[vtxIdx+3] = new Vector2(uv3.x, uv0.y);
					// 文字色
					Color charCol = meshBuf_.charInfoes[i].charColor;
					// Alpha below zero means no tag, so the font color is used; a tag color keeps
					// its RGB and takes the font alpha as a factor. vtxColor_ then multiplies in,
					// e.g. tag (1,0,0,1), color_ alpha 0.5 and vtxColor_ (1,1,1,0.8) give
					// (1,0,0,0.4).
					if( charCol.a < 0.0f ) {
						charCol = color_;
					} else {
						charCol.a = charCol.a * color_.a;
					}
					for( int j=0;j<4;j++ ) {
						vtxCol.r = charCol.r * vtxColor_.r;
						vtxCol.g = charCol.g * vtxColor_.g;
						vtxCol.b = charCol.b * vtxColor_.b;
						vtxCol.a = charCol.a * vtxColor_.a;
						meshBuf_.colors[vtxIdx+j] = vtxCol;
					}
					// 輪郭文字色
					if( meshBuf_.charInfoes[i].isCharEdge <= 0 && !isEdge_ ) {
						charCol = noEdgeColor_;
					} else {
						charCol = meshBuf_.charInfoes[i].charEdgeColor;
						if( charCol.a < 0.0f ) {
							charCol = edgeColor_;
						} else {
							charCol.a = charCol.a * edgeColor_.a;
						}
						hasEdge = true;
					}
					for( int j=0;j<4;j++ ) {
						vtxCol.r = charCol.r * vtxColor_.r;
						vtxCol.g = charCol.g * vtxColor_.g;
						vtxCol.b = charCol.b * vtxColor_.b;
						vtxCol.a = charCol.a * vtxColor_.a;
						meshBuf_.edgeColors[vtxIdx+j] = vtxCol;
					}
					charNum++;
				}
				// 描画に必要となる頂点情報を格納
				for( int i = 0; i < charNum; i++ ) {
					int idx = 6 * i;
					int vtxIdx = 4 * i;
					meshBuf_.triangles[ idx ]		= vtxIdx;
					meshBuf_.triangles[ idx + 1 ]	= vtxIdx + 1;
					meshBuf_.triangles[ idx + 2 ]	= vtxIdx + 2;
					meshBuf_.triangles[ idx + 3 ]	= vtxIdx + 2;
					meshBuf_.triangles[ idx + 4 ]	= vtxIdx + 1;
					meshBuf_.triangles[ idx + 5 ]	= vtxIdx + 3;
				}
				meshBuf_.CacheParam(color_, edgeColor_, vtxColor_, isEdge_);
				meshBuf_.isMeshCached = true;
			}

			// レンダリング
			curMesh.Clear();
			Vector3[] vertices	= new Vector3[4 * charNum];
			Vector2[] uv		= new Vector2[4 * charNum];
			Color[] vtxCols		= new Color[4 * charNum];
			int[] triangles		= new int[6 * charNum];
			Array.Copy(meshBuf_.vertices	, vertices	, 4 * charNum);
			Array.Copy(meshBuf_.uv			, uv		, 4 * charNum);
			Array.Copy(meshBuf_.colors		, vtxCols	, 4 * charNum);
			Array.Copy(meshBuf_.triangles	, triangles	, 6 * charNum);
			curMesh.vertices = vertices;
			curMesh.uv = uv;
			curMesh.colors = vtxCols;
			curMesh.triangles = triangles;
			curMesh.RecalculateNormals();
			curMesh.RecalculateBounds();
			curMesh.Optimize();
			curMesh.MarkDynamic();
			// 輪郭線のレンダリング
			if( hasEdge ) {
				edgeObj_.SetActive( true );
				edgeObj_.layer = dispObj_.GetGameObject().layer;
				curMesh = edgeMeshFilter_.mesh;
				curMesh.Clear();
				Color[] edgeVtxCols = new Color[4 * charNum];
				Array.Copy(meshBuf_.edgeColors	, edgeVtxCols	, 4 * charNum);
				curMesh.vertices = vertices;
				curMesh.uv = uv;
				curMesh.colors = edgeVtxCols;
				curMesh.triangles = triangles;
			} else {
				edgeObj_.SetActive( false );
			}
		}

		/// <summary>
		/// ユニコード文字列をシフトJIS文字列に変換する
		/// </summary>
		/// <param name="inputStr"></param>
		/// <returns></returns>
		private byte[] GetSjisByUnicode(string inputStr) {
			// StringSjis.ConvertUnicodeToSjis is called twice: cchStrLen after the first call
			// sizes the buffer, plus one byte for the 0 that layout and IsDrawFinished stop at.
			int cchStrLen	= -1;
			int inputStrLen	= inputStr.Length;
			// 変換後サイズの取得
			StringSjis.ConvertUnicodeToSjis(null, ref cchStrLen, inputStr, ref inputStrLen);
			byte[] sjisText	= new byte[cchStrLen+1];
			// sjis変換
			StringSjis.ConvertUnicodeToSjis(sjisText, ref cchStrLen, inputStr, ref inputStrLen);
			sjisText[cchStrLen] = 0;
			return sjisText;
		}

	}
}
