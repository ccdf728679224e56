using System.Collections.Generic;

namespace Pelrania
{
	/// <summary>
	/// デバッグメニュー: keeps the player IDs the server lists (NetRequestFactory.BuildGetIDListRequest).
	/// </summary>
	public class DebugMenu
	{
		private static DebugMenu instance_ = null;
		private List<string> playerIDs_ = new List<string>();

		public static DebugMenu GetInstance()
		{
			if (instance_ == null) {
				instance_ = new DebugMenu();
			}
			return instance_;
		}

		public List<string> PlayerIDs
		{
			get { return playerIDs_; }
		}
	}
}
