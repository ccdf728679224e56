/*
 * Draws one sprite-like object from a binary asset in Resources as a Unity mesh. Loading checks
 * the file header, finds blocks by type tag, loads a texture named in the link block, records
 * where each cell record starts and the largest part count, and turns animation key delays into
 * running totals. Update then rebuilds the mesh only when the cell or the scale and rotation
 * inputs change, rereading cell parts from the asset bytes kept in asset_. Load or LoadShare must
 * run before Update does anything; PreDestroy or Unload releases the GameObject, components and
 * material.
 */
using UnityEngine;

namespace solritor
{
	public class Obj
	{
		public Obj()
		{
			Init();
		}

		/// <summary>
		/// Term deletes the collider before Unload, because DeleteCollider reaches it through
		/// dispObj_, which Unload sets to null.
		/// </summary>
		public void PreDestroy()
		{
			Term();
		}

		private void Init()
		{
			isByShare_	= false;
			dispObj_	= null;
			asset_		= null;
			assetDataSize_ = 0;

			cellInfoList_ = null;
			animInfoList_ = null;

			// MeshBuf is a struct field, so this resets it in place; the cache's cellNo becomes
			// -1, so the first SetupDisp always rebuilds.
			meshBuf_.Clear();

			InitParam();
		}

		private void Term()
		{
			DeleteCollider();
			Unload();
		}

		/// <summary>
		/// Does nothing until a load has succeeded; a failed format check unloads, leaving dispObj_
		/// and asset_ null.
		/// </summary>
		public void Update()
		{
			if (dispObj_ == null) {
				return;
			}
			if (asset_ == null) {
				return;
			}
			SetupDisp();
		}

		public void Load(string path)
		{
			LoadShare(path, null);
		}
	
		/// <summary>
		/// Releases any earlier load first. When shareObj is given, its material is borrowed
		/// (shareObj must itself be loaded), its texture is not reloaded, and isByShare_ keeps
		/// Unload from destroying that material.
		/// </summary>
		public void LoadShare(string path, Obj shareObj)
		{
			Unload();
			InitParam();

			isByShare_ = shareObj != null;
			dispObj_ = new DispObject();
			GameObject gameObj = new GameObject("Obj_" + path);
			dispObj_.SetGameObject(gameObj);
			dispObj_.SetTransform(gameObj.transform);
			MeshFilter meshFilter = gameObj.AddComponent<MeshFilter>();
			meshFilter.mesh = new Mesh();
			dispObj_.SetMesh(meshFilter.mesh);
			dispObj_.SetMeshFilter(meshFilter);
			MeshRenderer meshRenderer = gameObj.AddComponent<MeshRenderer>();
			if (shareObj != null) {
				meshRenderer.sharedMaterial = shareObj.dispObj_.GetMeshRenderer().sharedMaterial;
			} else {
				meshRenderer.sharedMaterial = new Material(Shader.Find("Custom/TransTex_VtxColor"));
				meshRenderer.sharedMaterial.color = Color.white;
			}
			dispObj_.SetMeshRenderer(meshRenderer);

			asset_ = Resources.Load( path ) as TextAsset;
			// Kept as the upper bound for SearchBlock's walk.
			assetDataSize_ = asset_.bytes.Length;

			if (!CheckFormat( )) {
				Unload();
				return;
			}

			int ofs;

			ofs = SearchBlock(0, LNKHEAD_TYPE);
			// Only an object that owns its material loads the texture; a shared material already
			// carries one.
			if (ofs != -1 && shareObj == null) {
				NNS_NCG_LINK_HEADER lnkHeader = new NNS_NCG_LINK_HEADER(asset_.bytes, ofs);
				ofs += NNS_NCG_LINK_HEADER.SizeOf;
				string name = Converter.GetString(asset_.bytes, ofs);
				int pngPos = name.LastIndexOf(".png");
				if (pngPos >= 0) {
					name = name.Substring(0, pngPos);
				}
				// The texture is looked up in the same folder as the asset: for path "chara/obj01"
				// the slash is at 5, so "chara/" is put before the name.
				int slapPos = path.LastIndexOf("/");
				if (slapPos >= 0) {
					name = path.Substring(0, slapPos + 1) + name;
				}
				Material material = meshRenderer.sharedMaterial;
				material.mainTexture = Resources.Load(name) as Texture2D;
				material.mainTexture.wrapMode = TextureWrapMode.Clamp;
				material.mainTexture.filterMode = FilterMode.Point;
			}

			int max;

			// The cell block holds a count, then per cell a prim record followed by its OAM
			// records. Each cell's prim offset is stored, its OAM records are stepped over by
			// fixed size, and the largest OAM count is kept.
			ofs = SearchBlock(0, UCELHEAD_TYPE);
			max = 0;
			if (ofs != -1) {
				UAS_UCE_CELL_HEADER	celHeader = new UAS_UCE_CELL_HEADER(asset_.bytes, ofs);
				ofs += UAS_UCE_CELL_HEADER.SizeOf;
				cellNum_ = (int)celHeader.Cells;
				cellInfoList_ = new CellInfo[ cellNum_ ];
				for (int i = 0; i < cellNum_; i++) {
					cellInfoList_[i].cellPrimOfs = (uint)ofs;
					UAS_UCE_CELL_PRIM celPrim = new UAS_UCE_CELL_PRIM(asset_.bytes, ofs);
					int oams = (int)celPrim.OBJs;
					ofs += UAS_UCE_CELL_PRIM.SizeOf;
					for (int j = 0; j < oams; j++) {
						UAS_UCE_CELL_OAM celOAM = new UAS_UCE_CELL_OAM(asset_.bytes, ofs);
						ofs += UAS_UCE_CELL_OAM.SizeOf;
					}
					if (oams > max) {
						max = oams;
					}
				}

				// Scratch buffers are sized for the largest cell, 4 vertices and 6 indices per
				// OAM; with max 3 that is 12 vertices and 18 indices. A block whose cells all have
				// 0 OAMs leaves them null.
				if (max > 0) {
					meshBuf_.vertices	= new Vector3[ 4*max ];
					meshBuf_.uv			= new Vector2[ 4*max ];
					meshBuf_.colors		= new Color[ 4*max ];
					meshBuf_.triangles	= new int[ 6*max ];
				}
				meshBuf_.oamMax = max;
				meshBuf_.oamNum = 0;
				meshBuf_.cellNo = -1;
			}

			ofs = SearchBlock(0, UANMHEAD_TYPE);
			if (ofs != -1) {
				UAS_UCE_ANIM_HEADER	animHeader = new UAS_UCE_ANIM_HEADER(asset_.bytes, ofs);
				ofs += UAS_UCE_ANIM_HEADER.SizeOf;
				animNum_ = (int)animHeader.Anims;
				animInfoList_ = new AnimInfo[ animNum_ ];
				for (int i = 0; i < animNum_; i++) {
					UAS_UCE_ANIM_PRIM animPrim = new UAS_UCE_ANIM_PRIM(asset_.bytes, ofs);
					int keys = (int)animPrim.Keys;
					ofs += UAS_UCE_ANIM_PRIM.SizeOf;
					animInfoList_[i].keyList = new UAS_UCE_ANIM_KEY[keys];
					for (int j = 0; j < keys; j++) {
						UAS_UCE_ANIM_KEY animKey = new UAS_UCE_ANIM_KEY(asset_.bytes, ofs);
						animInfoList_[i].keyList[j] = animKey;
						ofs += UAS_UCE_ANIM_KEY.SizeOf;
					}
					animInfoList_[i].keyNum = keys;
					animInfoList_[i].curKeyNo = 0;
					animInfoList_[i].curFrame = 0;

					// Turns each key's wait into the frame where it ends: waits 3, 5, 2 become 3,
					// 8, 10, so the last key holds the loop length. The ushort sum wraps past
					// 65535.
					ushort waitFrames = 0;
					for (int j = 0; j < keys; j++) {
						waitFrames += animInfoList_[i].keyList[j].WaitFrames;
						animInfoList_[i].keyList[j].WaitFrames = waitFrames;
					}
				}
			}
		}

		/// <summary>
		/// Every step is guarded, so calling it when nothing is loaded, or twice, just leaves the
		/// fields null.
		/// </summary>
		public void Unload()
		{
			if (animInfoList_ != null) {
				animInfoList_ = null;
			}
			if (cellInfoList_ != null) {
				cellInfoList_ = null;
			}
			meshBuf_.Clear();

			if (asset_ != null) {
				Resources.UnloadAsset(asset_);
				asset_ = null;
			}
			if (dispObj_ != null) {
				MeshRenderer meshRenderer = dispObj_.GetMeshRenderer();
				if (meshRenderer != null) {
					if (!isByShare_) {
						// The material is destroyed only when this object created it; a shared one
						// is merely detached.
						Object.Destroy(meshRenderer.sharedMaterial);
					}
					meshRenderer.sharedMaterial = null;
					Object.Destroy(meshRenderer);
					dispObj_.SetMeshRenderer(null);
				}
				MeshFilter meshFilter = dispObj_.GetMeshFilter();
				if (meshFilter != null) {
					Object.Destroy(meshFilter.mesh);
					meshFilter.mesh = null;
					dispObj_.SetMesh(null);
					Object.Destroy(meshFilter);
					dispObj_.SetMeshFilter(null);
				}
				GameObject gameObj = dispObj_.GetGameObject();
				if (gameObj != null) {
					Object.Destroy(gameObj);
					dispObj_.SetGameObject(null);
					dispObj_.SetTransform(null);
				}
				dispObj_ = null;
			}
		}

		public int GetCellNum()
		{
			return cellNum_;
		}

		/// <summary>
		/// Setting animNo_ to -1 switches SetupDisp from animation keys to this fixed cell.
		/// </summary>
		public void SetCellNo(int cellNo)
		{
			cellNo_ = cellNo;
			animNo_ = -1;
		}

		public int GetCellNo()
		{
			return cellNo_;
		}

		public int GetAnimNum()
		{
			return animNum_;
		}

		/// <summary>
		/// No range check here; an index outside the loaded animations leaves SetupDisp with no
		/// cell, so the mesh is cleared.
		/// </summary>
		public void SetAnimNo(int animNo)
		{
			animNo_ = animNo;
		}

		public int GetAnimNo()
		{
			return animNo_;
		}

		public void RestartCellAnim()
		{
			if (animNo_ >= 0 && animNo_ < animNum_) {
				animInfoList_[animNo_].curKeyNo = 0;
				animInfoList_[animNo_].curFrame = 0;
			}
		}

		/// <summary>
		/// Moves curFrame by frame (negative plays backwards), wraps it into 0 up to the last key's
		/// running total, then picks the key. With totals 3, 8, 10 and curFrame 9, adding 4 gives
		/// 13, wrapped to 3; key 1 is chosen since 3 ≥ 3 but 3 &lt; 8. A frame of 0 or a zero loop
		/// length skips the wrap.
		/// </summary>
		public void TickCellAnim(int frame)
		{
			if (animNo_ >= 0 && animNo_ < animNum_) {
				int keys = animInfoList_[animNo_].keyNum;

				animInfoList_[animNo_].curFrame += frame;

				if (frame > 0) {
					UAS_UCE_ANIM_KEY lastKey;
					if (keys > 0) {
						lastKey = animInfoList_[animNo_].keyList[keys-1];
						if (lastKey.WaitFrames > 0) {
							while (animInfoList_[animNo_].curFrame >= lastKey.WaitFrames) {
								animInfoList_[animNo_].curFrame -= lastKey.WaitFrames;
							}
						}
					}
				} else if (frame < 0) {
					UAS_UCE_ANIM_KEY lastKey;
					if (keys > 0) {
						lastKey = animInfoList_[animNo_].keyList[keys-1];
						if (lastKey.WaitFrames > 0) {
							while (animInfoList_[animNo_].curFrame < 0) {
								animInfoList_[animNo_].curFrame += lastKey.WaitFrames;
							}
						}
					}
				}

				// The chosen key is the first one whose running end frame is above curFrame.
				animInfoList_[animNo_].curKeyNo = 0;
				for (int i = 1; i < keys; i++) {
					UAS_UCE_ANIM_KEY prevKey = animInfoList_[animNo_].keyList[i-1];
					if (animInfoList_[animNo_].curFrame >= prevKey.WaitFrames) {
						animInfoList_[animNo_].curKeyNo = i;
					} else {
						break;
					}
				}
			}
		}

		public void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// Without isImmediately the flag takes effect at the next SetupDisp, and only if a valid
		/// cell is shown there.
		/// </summary>
		public void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;

			if (isImmediately && dispObj_ != null) {
				dispObj_.GetMeshRenderer().enabled = isDisp_;
			}
		}

		public bool IsDisp()
		{
			return isDisp_;
		}

		public void SetPos(Vector3 pos)
		{
			pos_ = pos;
		}

		public Vector3 GetPos()
		{
			return pos_;
		}

		public void SetScale(Vector2 scale)
		{
			scale_ = scale;
		}

		public Vector2 GetScale()
		{
			return scale_;
		}

		public void SetOBJInterval(float interval)
		{
			interval_ = interval;
		}

		public float GetOBJInterval()
		{
			return interval_;
		}

		/// <summary>
		/// The collider uses the display mesh itself; SetupCollider reassigns it after each
		/// rebuild.
		/// </summary>
		public void AddCollider()
		{
			if (dispObj_ != null && GetCollider() == null) {
				GameObject gameObj = dispObj_.GetGameObject();
				MeshFilter meshFilter = dispObj_.GetMeshFilter();
				MeshCollider meshCollider = gameObj.AddComponent<MeshCollider>();
				meshCollider.sharedMesh = meshFilter.mesh;
				dispObj_.SetMeshCollider(meshCollider);
			}
		}

		public void DeleteCollider()
		{
			if (dispObj_ != null && GetCollider() != null) {
				Object.Destroy(GetCollider());
				dispObj_.SetMeshCollider(null);
			}
		}

		public MeshCollider GetCollider()
		{
			if (dispObj_ != null) {
				return dispObj_.GetMeshCollider();
			} else {
				return null;
			}
		}

		public GameObject GetGameObject()
		{
			if (dispObj_ != null) {
				return dispObj_.GetGameObject();
			} else {
				return null;
			}
		}

		public void SetParentGameObject(GameObject parentObj)
		{
			if (dispObj_ != null) {
				dispObj_.GetTransform().parent = parentObj != null ? parentObj.transform : null;
			}
		}

		/// <summary>
		/// animNo_ starts at 0, so animation 0 plays when present; an asset without animations
		/// shows nothing until SetCellNo sets animNo_ to -1.
		/// </summary>
		private void InitParam()
		{
			cellNum_ = 0;
			cellNo_  = 0;
			animNum_ = 0;
			animNo_  = 0;
			isDisp_ = true;
			pos_ = Vector3.zero;
			scale_ = Vector2.one;
			interval_ = 0.0001f;
		}

		/* 表示物更新 */
		private void SetupDisp()
		{
			int		cellNo = -1;
			Vector2	transePos = Vector2.zero;
			float	animRot = 0.0f;
			Vector2	animScale = Vector2.one;

			// An animation key supplies the cell plus translation, rotation and scale; a key whose
			// cell index is out of range leaves cellNo at -1.
			if (animNo_ >= 0) {
				/* アニメーションはアニメーション情報を取得 */
				if (animNum_ > 0 && animNo_ >= 0 && animNo_ < animNum_) {
					AnimInfo animInfo = animInfoList_[animNo_];
					if (animInfo.keyNum > 0 && animInfo.curKeyNo >= 0 && animInfo.curKeyNo < animInfo.keyNum) {
						UAS_UCE_ANIM_KEY key = animInfo.keyList[animInfo.curKeyNo];
						if (cellNum_ > 0 && key.CellIndex < cellNum_) {
							cellNo = key.CellIndex;
							transePos.x = key.CellTranslocateX;
							transePos.y = key.CellTranslocateY;
							animRot = key.CellAffineParamRot;
							animScale.x = key.CellAffineParamScaleX;
							animScale.y = key.CellAffineParamScaleY;
						}
					}
				}
			} else {
				/* アニメーションが無い場合はセル情報を取得 */
				if (cellNum_ > 0 && cellNo_ >= 0 && cellNo_ < cellNum_) {
					cellNo = cellNo_;
				}
			}
			
			Mesh mesh = dispObj_.GetMesh();
			
			// No valid cell means an empty mesh, even while the object is set visible.
			if (cellNo < 0) {
				mesh.Clear();
				return;
			}

			MeshRenderer meshRenderer = dispObj_.GetMeshRenderer();

			bool disp = IsDisp();
			meshRenderer.enabled = disp;
			if (!disp) {
				return;
			}

			Vector3 _pos = GetPos();
			Vector2 _scale = GetScale();
			float _interval = GetOBJInterval();

			// The key's translation goes into the transform, not the vertices, so it is not part
			// of the rebuild cache below.
			dispObj_.GetTransform().localPosition = new Vector3(_pos.x + transePos.x, _pos.y + transePos.y, _pos.z);

			// Rebuilds only when the cell or scale, interval, rotation or key scale differs from
			// the cached values.
			if (meshBuf_.IsCellNoEqualToCache(cellNo) == false || meshBuf_.IsParamEqualToCache(_scale, _interval, animRot, animScale) == false) {
				Material material = meshRenderer.sharedMaterial;
				Vector2	mainTexSize;
				mainTexSize.x = material.mainTexture.width;
				mainTexSize.y = material.mainTexture.height;

				int ofs = (int)cellInfoList_[cellNo].cellPrimOfs;
				UAS_UCE_CELL_PRIM celPrim = new UAS_UCE_CELL_PRIM(asset_.bytes, ofs);
				int oams = (int)celPrim.OBJs;
				// A record asking for more parts than the largest count seen at load is cut to fit
				// the scratch buffers.
				if (oams > meshBuf_.oamMax) {
					oams = meshBuf_.oamMax;	// 制限
				}
				ofs += UAS_UCE_CELL_PRIM.SizeOf;
				for (int j = 0; j < oams; j++) {
					int vp = 4 * j;
					// Parts are written last to first, so the first record in the file fills the
					// final quad slot.
					int rev = oams - 1 - j; // 後ろから描画
					int ofs2 = ofs + rev * UAS_UCE_CELL_OAM.SizeOf;
					UAS_UCE_CELL_OAM celOAM = new UAS_UCE_CELL_OAM(asset_.bytes, ofs2);

					Vector2 vpos, vsiz, cpos;
					Vector2 pos0, pos1, pos2, pos3;
					Vector2 uv0, uv2;

					// transePos is applied through the transform position above, so the
					// vertices use the OAM position alone.
					vpos.x = celOAM.PositionX;
					vpos.y = celOAM.PositionY;
					vsiz.x = celOAM.SizeX;
					vsiz.y = celOAM.SizeY;
					cpos.x = celOAM.CharPositionX;
					cpos.y = celOAM.CharPositionY;

					// 座標計算
					Vector2 n0, n1;
					// n0 is one corner of the part, n1 the opposite one, both scaled; Y is
					// negated, so a larger PositionY places the part lower.
					n0.x = vpos.x * _scale.x;
					n0.y = vpos.y * -_scale.y;
					n1.x = (vpos.x + vsiz.x) * _scale.x;
					n1.y = (vpos.y + vsiz.y) * -_scale.y;
					// Rotates all four corners by -animRot degrees; at 90 the factors are 0 and
					// -1, turning (1, 0) into (0, -1), a clockwise turn.
					if (animRot != 0.0f) {
						float rot = animRot * Mathf.PI / 180.0f;
						float r0, r1;
						r0 = Mathf.Cos(-rot);
						r1 = Mathf.Sin(-rot);
						pos0.x = r0 * n0.x -r1 * n1.y;
						pos0.y = r1 * n0.x +r0 * n1.y;
						pos1.x = r0 * n0.x -r1 * n0.y;
						pos1.y = r1 * n0.x +r0 * n0.y;
						pos2.x = r0 * n1.x -r1 * n1.y;
						pos2.y = r1 * n1.x +r0 * n1.y;
						pos3.x = r0 * n1.x -r1 * n0.y;
						pos3.y = r1 * n1.x +r0 * n0.y;
					} else {
						pos0.x = n0.x;
						pos0.y = n1.y;
						pos1.x = n0.x;
						pos1.y = n0.y;
						pos2.x = n1.x;
						pos2.y = n1.y;
						pos3.x = n1.x;
						pos3.y = n0.y;
					}
					// 座標アニメ計算
					if (animScale.x != 1.0f) {
						pos0.x *= animScale.x;
						pos1.x *= animScale.x;
						pos2.x *= animScale.x;
						pos3.x *= animScale.x;
					}
					if (animScale.y != 1.0f) {
						pos0.y *= animScale.y;
						pos1.y *= animScale.y;
						pos2.y *= animScale.y;
						pos3.y *= animScale.y;
					}

					// UV計算
					if (celOAM.HFlip != 0) {
						uv0.x = (cpos.x + vsiz.x) / mainTexSize.x;
						uv2.x = cpos.x / mainTexSize.x;
					} else {
						uv0.x = cpos.x / mainTexSize.x;
						uv2.x = (cpos.x + vsiz.x) / mainTexSize.x;
					}
					if (celOAM.VFlip != 0) {
						uv0.y = 1.0f - (cpos.y + vsiz.y) / mainTexSize.y;
						uv2.y = 1.0f - cpos.y / mainTexSize.y;
					} else {
						uv0.y = 1.0f - cpos.y / mainTexSize.y;
						uv2.y = 1.0f - (cpos.y + vsiz.y) / mainTexSize.y;
					}

					meshBuf_.vertices[vp+0] = new Vector3(pos0.x, pos0.y, 0.0f);
					meshBuf_.vertices[vp+1] = new Vector3(pos1.x, pos1.y, 0.0f);
					meshBuf_.vertices[vp+2] = new Vector3(pos2.x, pos2.y, 0.0f);
					meshBuf_.vertices[vp+3] = new Vector3(pos3.x, pos3.y, 0.0f);

					// Each vertex takes the UV corner matching its position corner.
					meshBuf_.uv[vp+0] = new Vector2(uv0.x, uv2.y);
					meshBuf_.uv[vp+1] = new Vector2(uv0.x, uv0.y);
					meshBuf_.uv[vp+2] = new Vector2(uv2.x, uv2.y);
					meshBuf_.uv[vp+3] = new Vector2(uv2.x, uv0.y);

					for (int i = 0; i < 4; i++) {
						meshBuf_.colors[vp+i] = Color.white;
					}
				}

				// Two triangles per quad, (0, 1, 2) and (2, 1, 3), in the same index pattern for
				// every part.
				for (int j = 0; j < oams; j++) {
					int ip = 6 * j;
					int vp = 4 * j;
					meshBuf_.triangles[ip+0] = vp+0;
					meshBuf_.triangles[ip+1] = vp+1;
					meshBuf_.triangles[ip+2] = vp+2;
					meshBuf_.triangles[ip+3] = vp+2;
					meshBuf_.triangles[ip+4] = vp+1;
					meshBuf_.triangles[ip+5] = vp+3;
				}

				meshBuf_.oamNum = oams;
				meshBuf_.CacheCellNo(cellNo);
				meshBuf_.CacheParam(_scale, _interval, animRot, animScale);

				// clone
				Vector3[]	vertices  = new Vector3[ 4 * oams ];
				Vector2[]	uv        = new Vector2[ 4 * oams ];
				Color[]		colors    = new Color[ 4 * oams ];
				int[]		triangles = new int[ 6 * oams ];
			
				System.Array.Copy(meshBuf_.vertices, vertices, 4 * oams);
				System.Array.Copy(meshBuf_.uv, uv, 4 * oams);
				System.Array.Copy(meshBuf_.colors, colors, 4 * oams);
				System.Array.Copy(meshBuf_.triangles, triangles, 6 * oams);

				// set clone
				mesh.vertices = vertices;
				mesh.uv = uv;
				mesh.colors = colors;
				mesh.triangles = triangles;

				mesh.RecalculateNormals();
				mesh.RecalculateBounds();
				mesh.Optimize();
				mesh.MarkDynamic();

				SetupCollider();
			}
		}

		/// <summary>
		/// Clearing and reassigning sharedMesh makes an existing collider take up the rebuilt
		/// geometry.
		/// </summary>
		private void SetupCollider()
		{
			if (dispObj_ != null) {
				MeshCollider meshCollider = dispObj_.GetMeshCollider();
				if (meshCollider != null) {
					MeshFilter meshFilter = dispObj_.GetMeshFilter();
					meshCollider.sharedMesh = null;
					meshCollider.sharedMesh = meshFilter.mesh;
				}
			}
		}

		/// <summary>
		/// Only assets whose FormatID equals UASHEAD_TYPE_UCE are checked: they need at least 2
		/// blocks, including a cell block and a link block. Any other FormatID passes.
		/// </summary>
		private bool CheckFormat( )
		{
			NNS_FILE_HEADER fileHeader = new NNS_FILE_HEADER(asset_.bytes, 0);
			if (fileHeader.FormatID == UASHEAD_TYPE_UCE) {
				if (fileHeader.DataBlocks >= 2) {
					if (SearchBlock(0, UCELHEAD_TYPE) == -1 || SearchBlock(0, LNKHEAD_TYPE) == -1) {
						return false;
					}
				} else {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Walks the blocks after the file header, stepping by each BlockSize rounded up to 4: a
		/// size of 13 gives (13 + 3) &amp; ~3 = 16. Returns the block's absolute offset, or -1 if
		/// no block within the count and the data matches.
		/// </summary>
		private int SearchBlock(int startPos, uint dwBlockType)
		{
			NNS_FILE_HEADER fileHeader = new NNS_FILE_HEADER(asset_.bytes, startPos);

			int pos = NNS_FILE_HEADER.SizeOf;
			NNS_COMMON_HEADER blockHeader;
			
			for(int i = 0; i < fileHeader.DataBlocks; i++)
			{	
				blockHeader = new NNS_COMMON_HEADER(asset_.bytes, startPos + pos);
                if( blockHeader.BlockType == dwBlockType ) {
					return startPos + pos;
  				}
				pos += ((int)blockHeader.BlockSize + 3) & (~3);
				if (pos >= assetDataSize_) {
					return -1;
				}
			}
			return -1;
		}

		/// <summary>
		/// Scratch arrays sized for the largest cell plus the inputs of the last rebuild, which
		/// SetupDisp compares against.
		/// </summary>
		private struct MeshBuf {
			public Vector3[]	vertices;
			public Vector2[]	uv;
			public Color[]		colors;
			public int[]		triangles;

			public int			oamMax;
			public int			oamNum;

			public int			cellNo;
			public Vector2		scale;
			public float		interval;

			public float		animRot;
			public Vector2		animScale;

			public void Clear() {
				vertices = null;
				uv = null;
				colors = null;
				triangles = null;
				oamMax = 0;
				oamNum = 0;
				cellNo = -1;
				scale = Vector2.one;
				interval = 0.0f;
				animRot = 0.0f;
				animScale = Vector2.one;
			}

			public void CacheCellNo(int _cellNo) {
				cellNo = _cellNo;
			}

			public bool IsCellNoEqualToCache(int _cellNo) {
				return _cellNo == cellNo;
			}

			public void CacheParam(Vector2 _scale, float _interval, float _animRot, Vector2 _animScale) {
				scale = _scale;
				interval = _interval;
				animRot = _animRot;
				animScale = _animScale;
			}

			public bool IsParamEqualToCache(Vector2 _scale, float _interval, float _animRot, Vector2 _animScale) {
				return _scale.Equals(scale) && _interval == interval && _animRot == animRot && _animScale.Equals(animScale);
			}
		}

		/// <summary>
		/// After Load, each key's WaitFrames holds its running end frame, not its own delay.
		/// </summary>
		private struct AnimInfo {
			public UAS_UCE_ANIM_KEY[]	keyList;
			public int					keyNum;
			public int					curKeyNo;
			public int					curFrame;
		}

		/// <summary>
		/// Byte offset in the asset where this cell's prim record begins.
		/// </summary>
		private struct CellInfo {
			public uint	cellPrimOfs;
		}

		/// <summary>
		/// Block and format tags compared with FormatID and BlockType as raw numbers.
		/// </summary>
		private const uint				UASHEAD_TYPE_UCE = 1112490325u;
		private const uint				CHRHEAD_TYPE = 1380010051u;
		private const uint				ATRHEAD_TYPE = 1381258305u;
		private const uint				LNKHEAD_TYPE = 1263421772u;
		private const uint				MODHEAD_TYPE = 1162104653u;
		private const uint				CELHEAD_TYPE = 1280066883u;
		private const uint				ANMHEAD_TYPE = 1296649793u;
		private const uint				ACTHEAD_TYPE = 1280590657u;
		private const uint				LBLHEAD_TYPE = 1279410508u;
		private const uint				CNMHEAD_TYPE = 1297436227u;
		private const uint				SCRHEAD_TYPE = 1314014035u;
		private const uint				UCELHEAD_TYPE = 1279607637u;
		private const uint				UANMHEAD_TYPE = 1296974165u;

		private bool					isByShare_;
		private DispObject				dispObj_;

		/// <summary>
		/// Kept loaded after Load because SetupDisp rereads cell records from its bytes.
		/// </summary>
		private TextAsset				asset_;
		private int						assetDataSize_;

		private int						cellNum_;
		private int						cellNo_;
		private CellInfo[]				cellInfoList_;

		private int						animNum_;
		private int						animNo_;
		private AnimInfo[]				animInfoList_;
		
		private MeshBuf					meshBuf_;

		private bool					isDisp_;
		private Vector3					pos_;
		private Vector2					scale_;
		private float					interval_;
	}
}
