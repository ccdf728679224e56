/*
 * Draws a textured ribbon mesh along a cubic Bezier curve taken from the travel info for the
 * current dungeon ID. Update keeps the transform at identity and calls SetupDisp, which rebuilds
 * the mesh only while visible and only when the dungeon ID or UV offset differs from the last
 * build. A track built with a shareTrack reuses that track's material and leaves it alive on
 * teardown; otherwise it creates its own material and later destroys it. GetTrackPosByArriveRatio
 * evaluates the same curve for a single point.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Pelrania {
	public class WorldMapTrack : WorldMapPartsBase {
		private const float TRACK_POS_Z = -0.25f;
		/// <summary>
		/// The curve is cut into 24 segments, giving 25 sample points, 96 vertices and 144 triangle
		/// indices; each segment is 32 units wide.
		/// </summary>
		private const int BASE_DIV_NUM = 24;
		private const float BASE_WIDTH = 32f;

		// 動的データ
		private List<Vector3> trackPoses_;

		// コマンド制御バッファ
		private string dungeonID_;
		private Vector2 uvOfs_;
		private MeshBuf meshBuf_;
		private TRSBuf trsBuf_;

		// 制御
		private bool isByShare_;

		// 表示用
		private solritor.DispObject dispObj_;

		// 構造体
		private struct MeshBuf {
			/// <summary>
			/// Set only after a full rebuild; when the parameters match, SetupDisp skips all mesh
			/// work.
			/// </summary>
			public bool isCached;
			public string dungeonID;
			public Vector2 uvOfs;

			public void Clear() {
				isCached = false;
				dungeonID = null;
				uvOfs = Vector2.zero;
			}

			public void CacheParam(string _dungeonID, Vector2 _uvOfs) {
				dungeonID = _dungeonID;
				uvOfs = _uvOfs;
			}

			public bool IsParamEqualToCache(string _dungeonID, Vector2 _uvOfs) {
				if(_dungeonID != dungeonID) {
					return false;
				}

				if(_uvOfs != uvOfs) {
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Holds the last values written to the transform, so Update assigns a property only when
		/// it would change; Clear sets the identity values a new GameObject already has.
		/// </summary>
		private struct TRSBuf {
			public Vector3 pos;
			public Vector3 rot;
			public Vector3 scale;

			public void Clear() {
				pos   = Vector3.zero;
				rot   = Vector3.zero;
				scale = Vector3.one;
			}
		}

		// ライフタイム制御
		public WorldMapTrack(WorldMapTrack shareTrack, int layer = 0) {
			Init(shareTrack, layer);
		}
		
		public void PreDestroy() {
			Term();
		}

		// 初期化・開放処理
		private void Init(WorldMapTrack shareTrack, int layer) {
			// 動的パラメータ
			trackPoses_ = new List<Vector3>();

			// 表示パラメータ
			uvOfs_     = Vector2.zero;
			meshBuf_.Clear();
			trsBuf_.Clear();

			// 制御パラメータ
			isByShare_ = (shareTrack != null);

			// 表示データ
			InitDisp(shareTrack, layer);
		}

		private void Term() {
			// 表示データ
			TermDisp();
		}

		// 更新処理
		public void Update() {
			// トランスフォーム更新
			Vector3 pos   = Vector3.zero;
			Vector3 rot   = Vector3.zero;
			Vector3 scale = Vector3.one;
			Transform trans = dispObj_.GetTransform();

			if(pos != trsBuf_.pos) {
				trans.localPosition = pos;
				trsBuf_.pos = pos;
			}

			if(rot != trsBuf_.rot) {
				trans.localEulerAngles = rot;
				trsBuf_.rot = rot;
			}

			if(scale != trsBuf_.scale) {
				trans.localScale = scale;
				trsBuf_.scale = scale;
			}

			// 表示更新
			SetupDisp();
		}

		// 表示設定
		public override void SetDisp(bool isDisp) {
			SetDisp(isDisp, false);
		}

		public override void SetDisp(bool isDisp, bool isImmediately) {
			isDisp_ = isDisp;

			// 前面描画物の制御（SPWin化）
			if(isImmediately == true) {
				dispObj_.GetMeshRenderer().enabled = isDisp_;
			}
		}

		// 設定
		public void SetDungeonID(string dungeonID) {
			dungeonID_ = dungeonID;
		}

		public void SetUVOffset(Vector2 uvOfs) {
			uvOfs_ = uvOfs;
		}

		// 取得
		public Vector3 GetTrackPosByArriveRatio(float arriveRatio) {
			return CalcTrackPos(arriveRatio);
		}

		// 表示データ
		private void InitDisp(WorldMapTrack shareTrack, int layer) {
			// 表示オブジェクト
			dispObj_ = new solritor.DispObject();

			GameObject gameObj = new GameObject("WorldMapTrack_");
			gameObj.layer = layer;

			dispObj_.SetGameObject(gameObj);
			dispObj_.SetTransform(gameObj.transform);

			MeshFilter meshFilt = gameObj.AddComponent<MeshFilter>();
			meshFilt.mesh = new Mesh();

			dispObj_.SetMesh(meshFilt.mesh);
			dispObj_.SetMeshFilter(meshFilt);

			MeshRenderer meshRend = gameObj.AddComponent<MeshRenderer>();
			if(shareTrack != null) {
				// The shared material is destroyed when the track that created it is torn down, so
				// that track has to outlive this one.
				meshRend.sharedMaterial = shareTrack.dispObj_.GetMeshRenderer().sharedMaterial;
			} else {
				meshRend.sharedMaterial = new Material(Shader.Find("Custom/TransTex_VtxColor"));
				meshRend.sharedMaterial.mainTexture = DataLoader.GetAsset<Texture2D>("worldmap/track/track_01");
				meshRend.sharedMaterial.mainTexture.wrapMode = TextureWrapMode.Repeat;
				meshRend.sharedMaterial.mainTexture.filterMode = FilterMode.Bilinear;
				meshRend.sharedMaterial.color = Color.white;
			}

			dispObj_.SetMeshRenderer(meshRend);
		}

		private void TermDisp() {
			if(dispObj_ != null) {
				// 表示オブジェクト
				MeshRenderer meshRend = dispObj_.GetMeshRenderer();
				if(meshRend != null) {
					// A shared material belongs to the other track, so only an owned one is
					// destroyed; the reference is cleared in both cases.
					if(isByShare_ == false) {
						Material.Destroy(meshRend.sharedMaterial);
					}
					meshRend.sharedMaterial = null;
					GameObject.Destroy(meshRend);
					dispObj_.SetMeshRenderer(null);
				}

				MeshFilter meshFilt = dispObj_.GetMeshFilter();
				if(meshFilt != null) {
					Mesh.Destroy(meshFilt.mesh);
					meshFilt.mesh = null;
					dispObj_.SetMesh(null);
					GameObject.Destroy(meshFilt);
					dispObj_.SetMeshFilter(null);
				}

				GameObject gameObj = dispObj_.GetGameObject();
				if(gameObj != null) {
					GameObject.Destroy(gameObj);
					dispObj_.SetGameObject(null);
					dispObj_.SetTransform(null);
				}

				dispObj_ = null;
			}
		}

		private void SetupDisp() {
			// キャッシュ描画のみならメッシュ再計算は省略
			Mesh mesh = dispObj_.GetMesh();

			MeshRenderer meshRend = dispObj_.GetMeshRenderer();
			bool isDisp = isDisp_;
			meshRend.enabled = isDisp;
			// While hidden, the cache is not checked, so parameter changes made then are built on
			// the next visible frame.
			if(isDisp == false) {
				return;
			}

			if(meshBuf_.isCached == true) {
				if(meshBuf_.IsParamEqualToCache(dungeonID_, uvOfs_) == true) {
					return;
				}
				meshBuf_.isCached = false;
			}

			// 軌道情報の計算
			SetupTrack();

			Material material = dispObj_.GetMeshRenderer().sharedMaterial;
			Vector2 texSize = new Vector2();
			texSize.x = material.mainTexture.width;
			texSize.y = material.mainTexture.height;

			// 頂点情報
			Vector3[] vertices = new Vector3[4 * BASE_DIV_NUM];
			Vector2[] uvs = new Vector2[4 * BASE_DIV_NUM];
			Color[] colors = new Color[4 * BASE_DIV_NUM];

			for(int i = 0; i < BASE_DIV_NUM; i++) {
				Vector3 trackPos_0 = trackPoses_[i];
				Vector3 trackPos_1 = trackPoses_[i + 1];

				// Neighbouring points give a central difference at interior points and a one-sided
				// difference at the two ends.
				Vector3 trackPos_0_ = (i > 0) ? (trackPoses_[i - 1]) : (trackPos_0);
				Vector3 trackPos_1_ = (i < BASE_DIV_NUM - 1) ? (trackPoses_[i + 2]) : (trackPos_1);

				// Rotating the direction (dx, dy) to (-dy, dx) gives the sideways vector, which is
				// scaled to 32 units. The two quads meeting at an interior point compute the same
				// vector there, so the ribbon has no gaps. A zero direction is left unnormalised.
				Vector2 sideVol_0 = new Vector2(-(trackPos_1.y - trackPos_0_.y), (trackPos_1.x - trackPos_0_.x));
				if(sideVol_0.x != 0f || sideVol_0.y != 0f) {
					sideVol_0 = sideVol_0.normalized * BASE_WIDTH;
				}
				Vector2 sideVol_1 = new Vector2(-(trackPos_1_.y - trackPos_0.y), (trackPos_1_.x - trackPos_0.x));
				if(sideVol_1.x != 0f || sideVol_1.y != 0f) {
					sideVol_1 = sideVol_1.normalized * BASE_WIDTH;
				}

				// Each segment maps the whole texture once, with u running across the ribbon from
				// the minus side to the plus side and v along the segment, both shifted by uvOfs_.
				// The repeat wrap mode set in InitDisp lets the offset scroll the texture.
				Vector2 texA = new Vector2(uvOfs_.x + 0f, uvOfs_.y + 1f);
				Vector2 texB = new Vector2(uvOfs_.x + 1f, uvOfs_.y + 0f);

				int indOfs = i * 4;

				// Corners 0 and 2 are the far end of the segment at minus and plus half width;
				// corners 1 and 3 are the near end.
				vertices[indOfs + 0] = new Vector3(trackPos_1.x + sideVol_1.x * -0.5f, trackPos_1.y + sideVol_1.y * -0.5f, TRACK_POS_Z);
				vertices[indOfs + 1] = new Vector3(trackPos_0.x + sideVol_0.x * -0.5f, trackPos_0.y + sideVol_0.y * -0.5f, TRACK_POS_Z);
				vertices[indOfs + 2] = new Vector3(trackPos_1.x + sideVol_1.x *  0.5f, trackPos_1.y + sideVol_1.y *  0.5f, TRACK_POS_Z);
				vertices[indOfs + 3] = new Vector3(trackPos_0.x + sideVol_0.x *  0.5f, trackPos_0.y + sideVol_0.y *  0.5f, TRACK_POS_Z);

				uvs[indOfs + 0] = new Vector2(texA.x, texB.y);
				uvs[indOfs + 1] = new Vector2(texA.x, texA.y);
				uvs[indOfs + 2] = new Vector2(texB.x, texB.y);
				uvs[indOfs + 3] = new Vector2(texB.x, texA.y);

				for(int j = 0; j < 4; j++) {
					colors[indOfs + j] = Color.white;
				}
			}

			// インデックス情報
			int[] indeces = new int[3 * 2 * BASE_DIV_NUM];

			for(int i = 0; i < BASE_DIV_NUM; i++) {
				int faceOfs = i * 6;
				int vertexOfs = i * 4;

				// Two triangles per quad, (0,1,2) and (2,1,3), share the edge between corners 1
				// and 2.
				indeces[faceOfs + 0] = vertexOfs + 0;
				indeces[faceOfs + 1] = vertexOfs + 1;
				indeces[faceOfs + 2] = vertexOfs + 2;
				indeces[faceOfs + 3] = vertexOfs + 2;
				indeces[faceOfs + 4] = vertexOfs + 1;
				indeces[faceOfs + 5] = vertexOfs + 3;
			}

			meshBuf_.CacheParam(dungeonID_, uvOfs_);
			meshBuf_.isCached = true;

			// Clearing first lets the new vertex and index arrays replace the old ones without the
			// old triangles being checked against the new vertices.
			mesh.Clear();
			mesh.vertices  = vertices;
			mesh.uv        = uvs;
			mesh.colors    = colors;
			mesh.triangles = indeces;
			
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			mesh.Optimize();
			mesh.MarkDynamic();
		}

		private void SetupTrack() {
			trackPoses_.Clear();

			// Uses <= so that both endpoints, ratios 0 and 1, are included; the ratio steps by
			// 1/24.
			for(int i = 0; i <= BASE_DIV_NUM; i++) {
				Vector3 trackPos = CalcTrackPos((float)i / BASE_DIV_NUM);

				trackPoses_.Add(trackPos);
			}
		}

		private Vector3 CalcTrackPos(float arriveRatio) {
			// 0.0〜1.0に丸める
			if(arriveRatio < 0f) {
				arriveRatio = 0f;
			} else if(arriveRatio > 1f) {
				arriveRatio = 1f;
			}

			// 表示位置データ
			TownDataHelper.TravelInfo travelInfo = TownDataHelper.SearchTravelInfoByDungeonID(dungeonID_);

			Vector2[] ctrlPoses = travelInfo.ctrlPoses;

			// ベジエ曲線の計算をここで
			float t = arriveRatio;
			// Cubic Bernstein weights: at t = 0.5 they are 0.125, 0.375, 0.375 and 0.125, so the
			// point is one eighth of each end point plus three eighths of each inner control
			// point.
			float bez0 = (1f - t) * (1f - t) * (1f - t);
			float bez1 = 3f * t * (1f - t) * (1f - t);
			float bez2 = 3f * t * t * (1f - t);
			float bez3 = t * t * t;

			Vector3 trackPos = Vector3.zero;

			// With fewer than four control points, the result is the zero vector, including z.
			if(ctrlPoses != null && ctrlPoses.Length >= 4) {
				trackPos.x = ctrlPoses[0].x * bez0 + ctrlPoses[1].x * bez1 + ctrlPoses[2].x * bez2 + ctrlPoses[3].x * bez3;
				trackPos.y = ctrlPoses[0].y * bez0 + ctrlPoses[1].y * bez1 + ctrlPoses[2].y * bez2 + ctrlPoses[3].y * bez3;
				trackPos.z = TRACK_POS_Z;
			}

			return trackPos;
		}
	}
}
