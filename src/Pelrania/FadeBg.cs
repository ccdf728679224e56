/*
 * Draws a full-screen fade quad: a mesh with a vertex-colour material whose alpha, texture half
 * and depth follow values set by its owner. SetFadeRatio, SetPosZ and SetDisp only store values.
 * Update re-reads the resolution and rebuilds the transform and mesh from them, so changes show
 * after the next Update, except for an immediate SetDisp. The constructor creates the GameObject,
 * mesh and material, and PreDestroy destroys them, after which Update does nothing.
 */
using UnityEngine;
using solritor;

namespace Pelrania
{
	public class FadeBg
	{
		private DispObject	dispObj_;
		/// <summary>
		/// Holds the last transform values written, so the Transform is touched only when a value
		/// changes.
		/// </summary>
		private TRSBuf		trsBuf_;
		private bool		isDisp_;
		private float		fadePosZ_;
		private float		fadeRatio_;
		private Vector2		reso_;
		private float		resoCo_;

		public FadeBg()
		{
			Init();
		}

		public void PreDestroy()
		{
			Term();
		}

		public void Update()
		{
			SetupResolution();
			SetupDisp();
		}

		public void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		public void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;

			// Only the renderer is switched now. The next Update recomputes enabled from isDisp_
			// and the fade ratio, so showing the quad with a zero ratio is undone then.
			if (isImmediately && dispObj_ != null) {
				dispObj_.GetMeshRenderer().enabled = isDisp_;
			}
		}

		public void SetPosZ(float posZ)
		{
			fadePosZ_ = posZ;
		}

		public void SetFadeRatio(float fadeRatio)
		{
			fadeRatio_ = fadeRatio;
		}

		private void Init()
		{
			dispObj_ = null;
			// Reset to a new GameObject's default position, rotation and scale, so the first setup
			// writes only values that differ.
			trsBuf_.Clear();
			isDisp_ = true;
			fadePosZ_ = 0.0f;
			fadeRatio_ = 0.0f;

			CreateBgDisp();

			// The resolution must be read before the first SetupDisp, because the quad's scale
			// divides by it.
			SetupResolution();
			SetupDisp();
		}

		private void Term()
		{
			DestroyBgDisp();
		}

		private void SetupDisp()
		{
			SetupBgDisp();
		}

		private void CreateBgDisp()
		{
			dispObj_ = new DispObject();
			solritor.Debug.Assert(dispObj_ != null);

			GameObject dispObj = new GameObject("FadeBg_");
			dispObj_.SetGameObject(dispObj);
			dispObj_.SetTransform(dispObj.transform);

			MeshFilter meshFilter = dispObj.AddComponent<MeshFilter>();
			meshFilter.mesh = new Mesh();
			dispObj_.SetMesh(meshFilter.mesh);
			dispObj_.SetMeshFilter(meshFilter);

			MeshRenderer meshRenderer = dispObj.AddComponent<MeshRenderer>();
			// The material and mesh are created for this instance, so DestroyBgDisp destroys them
			// explicitly; Unity does not free them along with the GameObject.
			meshRenderer.sharedMaterial = new Material(Shader.Find("Custom/TransTex_VtxColor"));
			meshRenderer.sharedMaterial.mainTexture = Resources.Load("common/fade_01") as Texture2D;
			meshRenderer.sharedMaterial.mainTexture.wrapMode = TextureWrapMode.Clamp;
			meshRenderer.sharedMaterial.mainTexture.filterMode = FilterMode.Point;
			meshRenderer.sharedMaterial.color = Color.white;
			dispObj_.SetMeshRenderer(meshRenderer);
		}

		private void DestroyBgDisp()
		{
			if (dispObj_ != null) {
				MeshRenderer meshRenderer = dispObj_.GetMeshRenderer();
				if (meshRenderer != null) {
					MonoBehaviour.Destroy(meshRenderer.sharedMaterial);
					meshRenderer.sharedMaterial = null;
					MonoBehaviour.Destroy(meshRenderer);
					dispObj_.SetMeshRenderer(null);
				}

				MeshFilter meshFilter = dispObj_.GetMeshFilter();
				if (meshFilter != null) {
					MonoBehaviour.Destroy(meshFilter.mesh);
					meshFilter.mesh = null;
					dispObj_.SetMesh(null);
					MonoBehaviour.Destroy(meshFilter);
					dispObj_.SetMeshFilter(null);
				}

				GameObject dispObj = dispObj_.GetGameObject();
				if (dispObj != null) {
					MonoBehaviour.Destroy(dispObj);
					dispObj_.SetGameObject(null);
					dispObj_.SetTransform(null);
				}

				dispObj_ = null;
			}
		}

		private void SetupBgDisp()
		{
			if (dispObj_ == null) {
				return;
			}

			Vector3 trsPos = new Vector3(0.0f, 0.0f, fadePosZ_);
			Vector3 trsRot = Vector3.zero;
			// The unit quad spans -0.5 to 0.5, so this scale sizes it to the resolution width and
			// height divided by the resolution ratio.
			Vector3 trsScale = new Vector3(reso_.x / resoCo_, reso_.y / resoCo_, 1.0f);

			Transform dispObjTr = dispObj_.GetTransform();
			if (trsPos != trsBuf_.pos) {
				dispObjTr.localPosition = trsPos;
				trsBuf_.pos = trsPos;
			}
			if (trsRot != trsBuf_.rot) {
				dispObjTr.localEulerAngles = trsRot;
				trsBuf_.rot = trsRot;
			}
			if (trsScale != trsBuf_.scale) {
				dispObjTr.localScale = trsScale;
				trsBuf_.scale = trsScale;
			}

			Mesh mesh = dispObj_.GetMesh();

			// This clamped copy drives the texture half and the alpha; fadeRatio_ itself is left
			// as set.
			float fadeRatio = fadeRatio_;
			if (fadeRatio < -1.0f) {
				fadeRatio = -1.0f;
			}
			else if (fadeRatio > 1.0f) {
				fadeRatio = 1.0f;
			}

			MeshRenderer meshRenderer = dispObj_.GetMeshRenderer();
			// A ratio of exactly zero hides the quad and skips rebuilding the mesh.
			bool isDisp = isDisp_ && fadeRatio_ != 0.0f;
			meshRenderer.enabled = isDisp;
			if (!isDisp) {
				return;
			}

			Vector3[] vertex = {
				new Vector3(-0.5f, -0.5f, 0.0f),
				new Vector3(-0.5f,  0.5f, 0.0f),
				new Vector3( 0.5f, -0.5f, 0.0f),
				new Vector3( 0.5f,  0.5f, 0.0f),
			};

			// The sign picks the texture half and the magnitude picks the alpha. A ratio of 0.4
			// maps u 0.5 to 1 with alpha 0.4, -0.4 maps u 0 to 0.5 with alpha 0.4, and 2.0 is
			// clamped to the right half at alpha 1.
			float uvOfsX = (fadeRatio > 0.0f) ? 0.5f: 0.0f;
			Vector2[] uv = {
				new Vector2(uvOfsX,        0.0f),
				new Vector2(uvOfsX,        1.0f),
				new Vector2(uvOfsX + 0.5f, 0.0f),
				new Vector2(uvOfsX + 0.5f, 1.0f),
			};

			Color c = new Color(1.0f, 1.0f, 1.0f, Mathf.Abs(fadeRatio));
			Color[] color = { c, c, c, c };

			// Two triangles over the four corners, sharing vertices 1 and 2.
			int[] index = { 0, 1, 2, 2, 1, 3 };

			mesh.Clear();
			mesh.vertices = vertex;
			mesh.uv = uv;
			mesh.colors = color;
			mesh.triangles = index;
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();
			mesh.Optimize();
			mesh.MarkDynamic();
		}

		private void SetupResolution()
		{
			reso_ = GameConst.GetResolution();
			resoCo_ = GameConst.GetResolutionRatio();
		}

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
	}
}
