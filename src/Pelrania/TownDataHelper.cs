/*
 * Holds fixed tables of town settings and travel routes and answers lookups against them by linear
 * search. Towns are found by type or ID, and routes by source and destination town IDs or by
 * dungeon ID. The Search methods always return an entry: a miss falls back to the first row of the
 * table, so callers that must detect a missing route use the matching IsTravelInfoExist method.
 * ParseTown hands the server's town section to the TownData.Town instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using solritor;
using Pelrania;

namespace Pelrania {
    /// <summary>
    /// 港データ
    /// </summary>
    public class TownDataHelper {
        /// <summary>
        /// Arguments follow the constructor order: townType, townID, bgName, atariName, mapName,
        /// shopNetName, telopSpriteName, telopAnimName, bgmName, alchemySlotNum. The first row is
        /// the fallback for failed town lookups.
        /// </summary>
        private static TownInfo[] g_townInfoList = new TownInfo[] {
            new TownInfo(TownType.Nappar, "town_Nappar", "town_Nappar_bg", "town_Nappar_bg_atari", "Nappar", "Nappar", "town_Nappar_title", "nappar", "SD_BGM01", 1),
            new TownInfo(TownType.Canah, "town_Canah", "town_Canah_bg", "town_Canah_bg_atari", "Canah", "Canah", "town_Canah_title", "canah", "SD_BGM05", 1),
            new TownInfo(TownType.Darban, "town_Darban", "town_Darban_bg", "town_Darban_bg_atari", "Darban", "Darban", "town_Darban_title", "darban", "SD_BGM06", 1),
        };

        /// <summary>
        /// Routes come in pairs, one per direction, with the same four control points in reverse
        /// order. The third argument is the dungeon ID used by the ByDungeonID lookups, so a route
        /// must be added in both directions to be found either way.
        /// </summary>
        private static TravelInfo[] g_travelInfoList = new TravelInfo[] {
            new TravelInfo("town_Nappar", "town_Canah", "travel_Nappar_Canah",
                new Vector2[]{
                new Vector2(-634.0f, -66.0f),
				new Vector2(-664.0f, -224.0f),
				new Vector2(-640.0f, -452.0f),
				new Vector2(-472.0f, -526.0f),
                }
            ),
            new TravelInfo("town_Canah", "town_Nappar", "travel_Canah_Nappar",
                new Vector2[]{
                new Vector2(-472.0f, -526.0f),
				new Vector2(-640.0f, -452.0f),
				new Vector2(-664.0f, -224.0f),
				new Vector2(-634.0f, -66.0f),
                }
            ),
            new TravelInfo("town_Canah", "town_Darban", "travel_Canah_Darban",
                new Vector2[]{ 
                new Vector2(-472.0f, -526.0f), 
				new Vector2(-288.0f, -804.0f), 
				new Vector2(12.0f, -812.0f), 
				new Vector2(312.0f, -748.0f), 
                }
            ),
            new TravelInfo("town_Darban", "town_Canah", "travel_Darban_Canah",
                new Vector2[]{
                new Vector2(312.0f, -748.0f),
				new Vector2(12.0f, -812.0f),
				new Vector2(-288.0f, -804.0f),
				new Vector2(-472.0f, -526.0f),
                }
            ),
        };

        

        //--------------------

        /// <summary>
        /// 街タイプから街情報を検索する
        /// </summary>
        /// <returns>
        /// The town info by town type.
        /// </returns>
        /// <param name='townType'>
        /// town type.
        /// </param>
        public static TownInfo SearchTownInfoByTownType( TownType townType )
        {
            // First match wins, so with a duplicate townType only the earlier row is ever
            // returned. An unmatched type falls back to the Nappar row.
            for ( int i=0; i<g_townInfoList.Length; i++ ) {
                if ( g_townInfoList[i].townType == townType ) {
                    return g_townInfoList[i];
                }
            }

            //見つからない場合はダミーの都市タイプを返す
            return g_townInfoList[0];
        }

        //--------------------

        /// <summary>
        /// 街IDから街情報を検索する
        /// </summary>
        /// <returns>
        /// The town info by town ID.
        /// </returns>
        /// <param name='townID'>
        /// town ID.
        /// </param>
        public static TownInfo SearchTownInfoByTownID( string townID )
        {
            // IDs compare with string ==, which is ordinal and case-sensitive; a null or unknown
            // ID ends on the Nappar row.
            for ( int i=0; i<g_townInfoList.Length; i++ ) {
                if ( g_townInfoList[i].townID == townID ) {
                    return g_townInfoList[i];
                }
            }

            //見つからない場合はダミーの都市タイプを返す
            return g_townInfoList[0];
        }

        //--------------------
		/// <summary>
		/// 移動情報検索
		/// </summary>
		/// <returns>
		/// The travel info by town ID.
		/// </returns>
		/// <param name='srcTownID'>
		/// 移動元.
		/// </param>
		/// <param name='dstTownID'>
		/// 移動後.
		/// </param>
		public static TravelInfo SearchTravelInfoByTownID( string srcTownID, string dstTownID )
		{
			// Both IDs must match in order. Example: ("town_Nappar", "town_Darban") has no row, so
			// the first route, Nappar to Canah, comes back.
			for ( int i=0; i<g_travelInfoList.Length; i++ ) {
				if ( g_travelInfoList[i].srcTownID == srcTownID && g_travelInfoList[i].dstTownID == dstTownID ) {
					return g_travelInfoList[i];
				}
			}
			
			//見つからない場合は先頭の移動情報を返す
			return g_travelInfoList[0];
		}

        /// <summary>
        /// 移動情報検索
        /// </summary>
		public static bool IsTravelInfoExistByTownID( string srcTownID, string dstTownID )
        {
			// Uses the same matching as SearchTravelInfoByTownID, so true here means that search
			// returns a real row, not the fallback.
			for ( int i=0; i<g_travelInfoList.Length; i++ ) {
				if ( g_travelInfoList[i].srcTownID == srcTownID && g_travelInfoList[i].dstTownID == dstTownID ) {
					return true;
				}
			}
            return false;
        }

        /// <summary>
        /// 移動情報検索
        /// </summary>
        public static TravelInfo SearchTravelInfoByDungeonID(string dungeonID)
        {
            // Example: "travel_Canah_Darban" matches the third route, while an unknown ID returns
            // the Nappar to Canah route.
            for (int i = 0; i < g_travelInfoList.Length; i++) {
                if (g_travelInfoList[i].dungeonID == dungeonID) {
                    return g_travelInfoList[i];
                }
            }

            //見つからない場合は先頭の移動情報を返す
            return g_travelInfoList[0];
        }

        /// <summary>
        /// 移動情報検索
        /// </summary>
        public static bool IsTravelInfoExistByDungeonID(string dungeonID)
        {
            for (int i = 0; i < g_travelInfoList.Length; i++) {
                if (g_travelInfoList[i].dungeonID == dungeonID) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// パース処理
        /// </summary>
        /// <param name="data">データ</param>
        public static void ParseTown( IDictionary<string, object> data ) 
        {
            //街
            if ( data.ContainsKey("town") && data["town"] != null ) {
                // The as cast turns a non-dictionary value into null, which SetupTown ignores. A
                // missing or null "town" entry leaves TownData untouched.
                TownData.Town.SetupTown( data["town"] as IDictionary<string, object> );
            }
        }

        /// <summary>
        /// 街
        /// </summary>
        public struct TownInfo {
            /// <summary>
            /// 街タイプ
            /// </summary>
            public TownType townType;

		    /// <summary>
		    /// 街ID
		    /// </summary>
		    public string townID;

            /// <summary>
            /// 港BG
            /// </summary>
            public string bgName;

            /// <summary>
            /// 港当たりBG
            /// </summary>
            public string atariName;

            /// <summary>
            /// マップファイル名
            /// </summary>
            public string mapName;

            /// <summary>
            /// 店ネットワークファイル名
            /// </summary>
		    public string shopNetName;

            /// <summary>
            /// テロップ画像
            /// </summary>
		    public string telopSpriteName;

            /// <summary>
            /// テロップアニメーション
            /// </summary>
		    public string telopAnimName;

            /// <summary>
            /// BGM
            /// </summary>
		    public string bgmName;

            /// <summary>
            /// アルケミスロット数
            /// </summary>
		    public int alchemySlotNum;

            /// <summary>
            /// 港情報
            /// </summary>
            public TownInfo(TownType _townType, string _townID, string _bgName, string _atariName, string _mapName, string _shopNetName, string _telopSpriteName, string _telopAnimName, string _bgmName, int _alchemySlotNum) {
                townType = _townType;
                townID = _townID;
                bgName = _bgName;
                atariName = _atariName;
                mapName =  _mapName;
                shopNetName = _shopNetName;
                telopSpriteName = _telopSpriteName;
                telopAnimName = _telopAnimName;
                bgmName = _bgmName;
                alchemySlotNum = _alchemySlotNum;
            }
        }

        /// <summary>
        /// 移動情報
        /// </summary>
        public struct TravelInfo {
            /// <summary>
            /// 移動元ID
            /// </summary>
		    public string srcTownID;

            /// <summary>
            /// 移動後ID
            /// </summary>
		    public string dstTownID;

            /// <summary>
            /// ダンジョンID
            /// </summary>
            public string dungeonID;

            /// <summary>
            /// 配置頂点
            /// </summary>
            public Vector2[] ctrlPoses;

            /// <summary>
            /// 移動情報
            /// </summary>
            public TravelInfo(string _srcTownID, string _dstTownID, string _dungeonID, Vector2[] _ctrlPoses) {
			    srcTownID = _srcTownID;
                dstTownID = _dstTownID;
                dungeonID = _dungeonID;
                // The array is stored by reference, so the struct copies returned by lookups still
                // share the table's control-point array.
                ctrlPoses = _ctrlPoses;
            }
        }
    }
}
