/*
 * Groups a GameObject with references to its Transform, Mesh, MeshFilter, MeshRenderer and
 * colliders. It has only setters and getters, and every reference starts null. Nothing here
 * creates, links or destroys these objects, and no setter checks that the references belong
 * together.
 */
using UnityEngine;

namespace solritor {
	public class DispObject {
		private GameObject obj_;
		private Transform transform_;
		private Mesh mesh_;
		private MeshFilter meshFilter_;
		private MeshRenderer meshRenderer_;
		private MeshCollider meshCollider_;
		private BoxCollider boxCollider_;

		public DispObject()
		{
			Init();
		}

		private void Init() {
			obj_ = null;
			transform_ = null;
			mesh_ = null;
			meshFilter_ = null;
			meshRenderer_ = null;
			meshCollider_ = null;
			boxCollider_ = null;
		}

		private void Term() {
		}

		/// <summary>
		/// Setting the GameObject does not fill in its transform or components. Each must be set on
		/// its own.
		/// </summary>
		public void SetGameObject(GameObject obj) {
			obj_ = obj;
		}

		public GameObject GetGameObject() {
			return obj_;
		}

		public void SetTransform(Transform transform) {
			transform_ = transform;
		}

		public Transform GetTransform() {
			return transform_;
		}

		public void SetMesh(Mesh mesh) {
			mesh_ = mesh;
		}

		public Mesh GetMesh() {
			return mesh_;
		}

		public void SetMeshFilter(MeshFilter meshFilter) {
			meshFilter_ = meshFilter;
		}

		public MeshFilter GetMeshFilter() {
			return meshFilter_;
		}

		public void SetMeshRenderer(MeshRenderer meshRenderer) {
			meshRenderer_ = meshRenderer;
		}

		public MeshRenderer GetMeshRenderer() {
			return meshRenderer_;
		}

		public void SetMeshCollider(MeshCollider meshCollider) {
			meshCollider_ = meshCollider;
		}

		public MeshCollider GetMeshCollider() {
			return meshCollider_;
		}

		public void SetBoxCollider(BoxCollider boxCollider) {
			boxCollider_ = boxCollider;
		}

		public BoxCollider GetBoxCollider() {
			return boxCollider_;
		}
	}
}
