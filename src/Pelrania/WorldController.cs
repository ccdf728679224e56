using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// The world side of the scene: its root object "World" and the scrolling background that the
	/// town, map or battle scene has set up.
	/// </summary>
	public static class WorldController
	{
		private static ScrollBg scrollBg_ = null;
		private static GameObject world_ = null;

		/// <summary>
		/// The root is kept once found: the scenes hide the world by deactivating it, and Find sees
		/// only active objects.
		/// </summary>
		public static GameObject GetGameObject()
		{
			if (!world_) {
				world_ = GameObject.Find("World");
			}
			return world_;
		}

		public static ScrollBg GetScrollBg()
		{
			return scrollBg_;
		}

		public static void SetScrollBg(ScrollBg scrollBg)
		{
			scrollBg_ = scrollBg;
		}
	}
}
