using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// Remembers the town spot the player went into (a shop or a dungeon), so that back in the
	/// town SetPos puts my avatar and attendant in front of it. With no spot remembered the
	/// town's own start position stays.
	/// </summary>
	public static class StartPosition
	{
		private const float DOOR_OFS_Y		= 40.0f;	// スポット下端からの距離
		private const float SEARCH_STEP		= 8.0f;		// 空き地探索の刻み
		private const int	SEARCH_MAX		= 32;

		public static SpotType enterSpotType = SpotType.None;
		private static string enterSpotName_ = string.Empty;

		public static void EnterSpot(SpotType spotType, string spotName)
		{
			enterSpotType = spotType;
			enterSpotName_ = spotName ?? string.Empty;
		}

		/// <summary>
		/// Places the characters below the remembered spot (on the first walkable point found going
		/// down from there) and forgets the spot.
		/// </summary>
		public static void SetPos()
		{
			SpotType spotType = enterSpotType;
			string spotName = enterSpotName_;
			enterSpotType = SpotType.None;
			enterSpotName_ = string.Empty;

			TownScene townScene = EventManager.GetTownScene();
			ScrollBg bg = WorldController.GetScrollBg();
			AvatarController avatar = AvatarController.myAvatar;
			if (spotType == SpotType.None || townScene == null || !bg || !avatar) {
				return;
			}
			SpotSetData spotSet = SpotMng.GetSpotSetData(TownDataHelper.SearchTownInfoByTownType(townScene.townType).mapName);
			if (spotSet == null || spotSet.Spots == null) {
				return;
			}
			foreach (SpotData spot in spotSet.Spots) {
				if (spot.SpotType != spotType || (spotName != string.Empty && spot.SpotName != spotName)) {
					continue;
				}
				// Spot rects are in image pixels, y down; the world is centred, y up (as SceneBg).
				Vector2 bgSize = bg.GetBgSize();
				Vector3 pos = new Vector3(spot.Rect.center.x - bgSize.x * 0.5f, bgSize.y * 0.5f - spot.Rect.yMax - DOOR_OFS_Y, 0.0f);
				TownAtariMng atari = TownAtariMng.GetInstance();
				for (int i = 0; atari != null && i < SEARCH_MAX && atari.IsAtari(pos.x, pos.y); i++) {
					pos.y -= SEARCH_STEP;
				}
				avatar.Warp(pos);
				if (AvatarController.myAttendant) {
					AvatarController.myAttendant.Warp(pos + new Vector3(60.0f, -30.0f, 0.0f));
				}
				bg.SetScrollPos(pos);
				return;
			}
		}
	}
}
