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

		public static GameObject GetGameObject()
		{
			return GameObject.Find("World");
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
