/*
 * Maps a background type or a dungeon ID to a record of town ID, dungeon ID, background image,
 * scroll image and map name, using a fixed static table scanned linearly. Both searches return the
 * first matching entry. When nothing matches they fall back to the first table entry,
 * Nappar_SeasideGrotto, so callers always get a record and cannot tell a miss from a real hit on
 * that entry. BattleDropInfo pairs a drop type with a name and has no other code.
 */
using UnityEngine;

namespace Pelrania
{
	public class BattleDataHelper
	{
		// ドロップ情報
		public struct BattleDropInfo
		{
			/// <summary>
			/// A plain value pair; a default instance has the default dropType and a null netName.
			/// </summary>
			public BattleDropType dropType;
			public string netName;

			public BattleDropInfo(	BattleDropType _dropType,
									string _netName)
			{
				dropType = _dropType;
				netName = _netName;
			}
		}
		
		// 戦闘BG情報
		public struct BattleBgInfo
		{
			public BattleBgType bgType;				// BGタイプ
			public string townID;						// TOWNのMasterID
			/// <summary>
			/// For the twenty dungeon rows this equals bgName. The four travel rows instead hold a
			/// travel_ ID, while their bgName and mapName point at Canah_SandDunes.
			/// </summary>
			public string dungeonID;					// DUNGEONのMasterID
			public string bgName;						// BG画像名
			/// <summary>
			/// Equals bgName plus _scrollbg in every row except the five Appeldam rows, which use
			/// the Nappar_SeasideGrotto scroll image.
			/// </summary>
			public string scrollBgName;					// BGスクロール画像名
			/// <summary>
			/// Dungeon rows use the dungeon ID without its dungeon_ prefix.
			/// </summary>
			public string mapName;						// マップの名称
			
			/// <summary>
			/// Table rows pass arguments positionally in this order: type, town ID, dungeon ID,
			/// background image, scroll image, map name. Because BattleBgInfo is a struct, the
			/// searches hand callers a copy, and changing its fields does not alter the table.
			/// </summary>
			public BattleBgInfo(BattleBgType _bgType, string _townID, string _dungeonID, string _bgName, string _scrollBgName, string _mapName)
			{
				bgType = _bgType;
				townID = _townID;
				dungeonID = _dungeonID;
				bgName = _bgName;
				scrollBgName = _scrollBgName;
				mapName = _mapName;
			}
		}
		
		// 戦闘BGテーブル
		private static BattleBgInfo[] g_battleBgInfoList =
		{
			new BattleBgInfo(	BattleBgType.Nappar_SeasideGrotto,			// ナパーム海岸の洞窟
								"town_Nappar",
								"dungeon_Nappar_SeasideGrotto",
								"dungeon_Nappar_SeasideGrotto",
								"dungeon_Nappar_SeasideGrotto_scrollbg",
								"Nappar_SeasideGrotto"),
			
			new BattleBgInfo(	BattleBgType.Nappar_SouthernShoreline,		// ナパーム南の海岸線
								"town_Nappar",
								"dungeon_Nappar_SouthernShoreline",
								"dungeon_Nappar_SouthernShoreline",
								"dungeon_Nappar_SouthernShoreline_scrollbg",
								"Nappar_SouthernShoreline"),

			new BattleBgInfo(	BattleBgType.Nappar_TreasureIsland,			// ナパーム宝島
								"town_Nappar",
								"dungeon_Nappar_TreasureIsland",
								"dungeon_Nappar_TreasureIsland",
								"dungeon_Nappar_TreasureIsland_scrollbg",
								"Nappar_TreasureIsland"),

			new BattleBgInfo(	BattleBgType.Nappar_SeabirdsRoost,			// ナパーム海鳥の鳥の巣
								"town_Nappar",
								"dungeon_Nappar_SeabirdsRoost",
								"dungeon_Nappar_SeabirdsRoost",
								"dungeon_Nappar_SeabirdsRoost_scrollbg",
								"Nappar_SeabirdsRoost"),

			new BattleBgInfo(	BattleBgType.Nappar_GhostShip,				// ナパーム幽霊船
								"town_Nappar",
								"dungeon_Nappar_GhostShip",
								"dungeon_Nappar_GhostShip",
								"dungeon_Nappar_GhostShip_scrollbg",
								"Nappar_GhostShip"),

			new BattleBgInfo(	BattleBgType.Canah_SandDunes,				// カナー砂丘
								"town_Canah",
								"dungeon_Canah_SandDunes",
								"dungeon_Canah_SandDunes",
								"dungeon_Canah_SandDunes_scrollbg",
								"Canah_SandDunes"),
			
			new BattleBgInfo(	BattleBgType.Canah_OasissSource,			// カナー泉
								"town_Canah",
								"dungeon_Canah_OasissSource",
								"dungeon_Canah_OasissSource",
								"dungeon_Canah_OasissSource_scrollbg",
								"Canah_OasissSource"),

			new BattleBgInfo(	BattleBgType.Canah_LakesidePalace,			// カナー湖畔の宮殿
								"town_Canah",
								"dungeon_Canah_LakesidePalace",
								"dungeon_Canah_LakesidePalace",
								"dungeon_Canah_LakesidePalace_scrollbg",
								"Canah_LakesidePalace"),

			new BattleBgInfo(	BattleBgType.Canah_ThievesCave,				// カナー盗賊の洞窟
								"town_Canah",
								"dungeon_Canah_ThievesCave",
								"dungeon_Canah_ThievesCave",
								"dungeon_Canah_ThievesCave_scrollbg",
								"Canah_ThievesCave"),
			
			new BattleBgInfo(	BattleBgType.Canah_Pyramid,					// カナー ピラミッド
								"town_Canah",
								"dungeon_Canah_Pyramid",
								"dungeon_Canah_Pyramid",
								"dungeon_Canah_Pyramid_scrollbg",
								"Canah_Pyramid"),

			new BattleBgInfo(	BattleBgType.Darban_CastleRamparts,			// ダーバン 城壁
								"town_Darban",
								"dungeon_Darban_CastleRamparts",
								"dungeon_Darban_CastleRamparts",
								"dungeon_Darban_CastleRamparts_scrollbg",
								"Darban_CastleRamparts"),
			
			new BattleBgInfo(	BattleBgType.Darban_BackAlley,				// ダーバン 路地
								"town_Darban",
								"dungeon_Darban_BackAlley",
								"dungeon_Darban_BackAlley",
								"dungeon_Darban_BackAlley_scrollbg",
								"Darban_BackAlley"),
			
			new BattleBgInfo(	BattleBgType.Darban_RiversideDocks,			// ダーバン 川沿いの船着き場
								"town_Darban",
								"dungeon_Darban_RiversideDocks",
								"dungeon_Darban_RiversideDocks",
								"dungeon_Darban_RiversideDocks_scrollbg",
								"Darban_RiversideDocks"),
			
			new BattleBgInfo(	BattleBgType.Darban_MerchantsMansion,		// ダーバンの館
								"town_Darban",
								"dungeon_Darban_MerchantsMansion",
								"dungeon_Darban_MerchantsMansion",
								"dungeon_Darban_MerchantsMansion_scrollbg",
								"Darban_MerchantsMansion"),
			
			new BattleBgInfo(	BattleBgType.Darban_UndergroundTemple,		// ダーバン 地下神殿
								"town_Darban",
								"dungeon_Darban_UndergroundTemple",
								"dungeon_Darban_UndergroundTemple",
								"dungeon_Darban_UndergroundTemple_scrollbg",
								"Darban_UndergroundTemple"),
			
			new BattleBgInfo(	BattleBgType.Appeldam_WheatField,			// アペルダム 小麦畑
								"town_Appeldam",
								"dungeon_Appeldam_WheatField",
								"dungeon_Appeldam_WheatField",
								"dungeon_Nappar_SeasideGrotto_scrollbg",
								"Appeldam_WheatField"),
			
			new BattleBgInfo(	BattleBgType.Appeldam_DesertedChurch,		// アペルダムの廃れた教会
								"town_Appeldam",
								"dungeon_Appeldam_DesertedChurch",
								"dungeon_Appeldam_DesertedChurch",
								"dungeon_Nappar_SeasideGrotto_scrollbg",
								"Appeldam_DesertedChurch"),
			
			new BattleBgInfo(	BattleBgType.Appeldam_AbandonedMine,		// アペルダムの放棄された鉱山
								"town_Appeldam",
								"dungeon_Appeldam_AbandonedMine",
								"dungeon_Appeldam_AbandonedMine",
								"dungeon_Nappar_SeasideGrotto_scrollbg",
								"Appeldam_AbandonedMine"),
			
			new BattleBgInfo(	BattleBgType.Appeldam_SwampOfNoReturn,		// アペルダム 戻らずの沼
								"town_Appeldam",
								"dungeon_Appeldam_SwampOfNoReturn",
								"dungeon_Appeldam_SwampOfNoReturn",
								"dungeon_Nappar_SeasideGrotto_scrollbg",
								"Appeldam_SwampOfNoReturn"),
			
			new BattleBgInfo(	BattleBgType.Appeldam_WindmillTower,		// アペルダム 風車のタワーの内部
								"town_Appeldam",
								"dungeon_Appeldam_WindmillTower",
								"dungeon_Appeldam_WindmillTower",
								"dungeon_Nappar_SeasideGrotto_scrollbg",
								"Appeldam_WindmillTower"),
			
			new BattleBgInfo(	BattleBgType.Nappar_Canah,					// ナパーム→カナー
								"town_Nappar",
								"travel_Nappar_Canah",
								"dungeon_Canah_SandDunes",
								"dungeon_Canah_SandDunes_scrollbg",
								"Canah_SandDunes"),
			
			new BattleBgInfo(	BattleBgType.Canah_Nappar,					// カナー→ナパーム
								"town_Canah",
								"travel_Canah_Nappar",
								"dungeon_Canah_SandDunes",
								"dungeon_Canah_SandDunes_scrollbg",
								"Canah_SandDunes"),
			
			new BattleBgInfo(	BattleBgType.Canah_Darban,					// カナー→ダーバン
								"town_Canah",
								"travel_Canah_Darban",
								"dungeon_Canah_SandDunes",
								"dungeon_Canah_SandDunes_scrollbg",
								"Canah_SandDunes"),
			
			new BattleBgInfo(	BattleBgType.Darban_Canah,					// ダーバン→カナー
								"town_Darban",
								"travel_Darban_Canah",
								"dungeon_Canah_SandDunes",
								"dungeon_Canah_SandDunes_scrollbg",
								"Canah_SandDunes")
		};
		
		// 戦闘背景情報をBattleBgTypeから探す
		public static BattleBgInfo SearchBattleBgInfoByBattleBgType(BattleBgType bgType)
		{
			// Scans the 24 entries in table order; every bgType in the table is distinct, so at
			// most one entry can match.
			for (int i = 0 ; i < g_battleBgInfoList.Length ; ++i)
			{
				if (g_battleBgInfoList [i].bgType == bgType)
					return g_battleBgInfoList [i];
			}
			
			// A type with no row returns the Nappar_SeasideGrotto entry rather than failing.
			return g_battleBgInfoList [0];
		}
		
		// 戦闘背景情報をDungeonIDから探す
		public static BattleBgInfo SearchBattleBgInfoByDungeonID (string dungeonID)
		{
			for (int i = 0 ; i < g_battleBgInfoList.Length ; ++i)
			{
				// String equality here is ordinal and case-sensitive, so a null or differently
				// cased ID matches nothing. Travel IDs such as travel_Nappar_Canah match their own
				// rows, not the Canah_SandDunes dungeon row, even though they show the same
				// images.
				if (g_battleBgInfoList [i].dungeonID == dungeonID)
					return g_battleBgInfoList [i];
			}
			
			// A miss gives the first entry, so an unknown dungeon ID shows the
			// Nappar_SeasideGrotto background and map name.
			return g_battleBgInfoList [0];
		}
    }
}
