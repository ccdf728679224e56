using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// A townsperson placed by a town's event data. The code only ever calls ResetAll and
	/// SetOperateAll, so this keeps the least those imply: each townsperson registers itself,
	/// can be told whether it takes input, and can be put back where it started.
	/// </summary>
	public class Townsman : MonoBehaviour
	{
		private static readonly List<Townsman> all_ = new List<Townsman>();

		public bool isOperate = false;
		private Vector3 startPos_;

		/// <summary>
		/// Puts every townsperson back at its start position, after a scenario has moved them.
		/// </summary>
		public static void ResetAll()
		{
			foreach (Townsman t in all_) {
				if (t) {
					t.transform.localPosition = t.startPos_;
				}
			}
		}

		public static void SetOperateAll(bool isOperate)
		{
			foreach (Townsman t in all_) {
				if (t) {
					t.isOperate = isOperate;
				}
			}
		}

		void Awake()
		{
			startPos_ = transform.localPosition;
			all_.Add(this);
		}

		void OnDestroy()
		{
			all_.Remove(this);
		}
	}
}
