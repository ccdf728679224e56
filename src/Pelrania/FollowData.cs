/*
 * Keeps the local player's follow state in one shared instance. It holds server-supplied lists of
 * followed and following players, per-player data for follows made by the player, and lists of
 * follow and unfollow requests still awaiting a reply. FollowPlayer and UnfollowPlayer send a
 * request flagged Block, mark the target as pending, and clear that mark in either the success or
 * the error callback. On success they update the ID lists and follow data, store the returned
 * friendship level, and recalculate the target's equipment status.
 */
using System.Collections.Generic;


namespace Pelrania
{
	public class FollowData {
		/// <summary>
		/// The only instance, since the constructor is private; every caller shares the lists
		/// below.
		/// </summary>
		public static FollowData Follow = new FollowData ();

		public List<string> FollowingPlayerIDs { get; private set; }		// フォローしているプレイヤー
		public List<string> FollowerPlayerIDs { get; private set; }			// フォローされているプレイヤー
		/// <summary>
		/// These two lists hold IDs whose follow or unfollow request has been sent but not yet
		/// answered.
		/// </summary>
		public List<string> MyFollowSubjectPlayerIDs { get; private set; }		// 自分でフォローしているプレイヤー
		public List<string> MyUnfollowSubjectPlayerIDs { get; private set; }	// 自分でアンフォローしているプレイヤー
		public Dictionary<string, object> MyFollowingData { get; private set; }	// 相手をフォローしている情報
		public Dictionary<string, object> MyFollowerData { get; private set; }	// 相手にフォローされている情報
		/// <summary>
		/// Starts at 0, so IsMyFollowingSlotFull returns true (0 &gt;= 0) until a slot count is
		/// assigned.
		/// </summary>
		public int MaxFollowingSlots { get; set; }
		
		private FollowData() {
			FollowingPlayerIDs = new List<string>();
			FollowerPlayerIDs = new List<string>();
			MyFollowSubjectPlayerIDs = new List<string>();
			MyUnfollowSubjectPlayerIDs = new List<string>();
			MyFollowingData = new Dictionary<string, object>();
			MyFollowerData = new Dictionary<string, object>();
		}

		public bool IsMyFollowingSlotFull()
		{
			// Counts MyFollowingData entries, not FollowingPlayerIDs. With 3 entries and
			// MaxFollowingSlots 3, the slots are full.
			return (MyFollowingData.Count >= MaxFollowingSlots);
		}

		public void SetupFollowings(List<string> playerIDs) {
			// Replaces the whole list. A null argument leaves it empty, and empty IDs and repeats
			// are dropped, so ["a", "", "a", "b"] becomes ["a", "b"].
			FollowingPlayerIDs.Clear();
			if(playerIDs != null) {
				foreach(var playerID in playerIDs) {
					if(string.IsNullOrEmpty(playerID)) continue;
					if(FollowingPlayerIDs.Contains(playerID)) continue;
					
					FollowingPlayerIDs.Add(playerID);
				}
			}
		}

		public void SetupFollowers(List<string> playerIDs) {
			FollowerPlayerIDs.Clear();
			if(playerIDs != null) {
				foreach(var playerID in playerIDs) {
					if(string.IsNullOrEmpty(playerID)) continue;
					if(FollowerPlayerIDs.Contains(playerID)) continue;
					
					FollowerPlayerIDs.Add(playerID);
				}
			}
		}
		
		public int GetFollowingNum() { return FollowingPlayerIDs.Count; }
		public int GetFollowerNum() { return FollowerPlayerIDs.Count; }
		
		public bool IsContainedInFollowings(string playerID) {
			if(string.IsNullOrEmpty(playerID)) return false;
			
			return FollowingPlayerIDs.Contains(playerID);
		}
		
		public bool IsContainedInFollowers(string playerID) {
			if(string.IsNullOrEmpty(playerID)) return false;
			
			return FollowerPlayerIDs.Contains(playerID);
		}

		// フォロー中リストに追加
		public void AddToFollowings(string playerID) {
			if(string.IsNullOrEmpty(playerID)) return;
			
			if(FollowingPlayerIDs.Contains(playerID)) return;
			
			FollowingPlayerIDs.Add(playerID);
		}

		// フォロー中リストから削除
		public void DeleteFromFollowings(string playerID) {
			if(string.IsNullOrEmpty(playerID)) return;
			
			if(!FollowingPlayerIDs.Contains(playerID)) return;
			
			FollowingPlayerIDs.Remove(playerID);
		}

		public int GetMyFollowingNum() { return MyFollowingData.Count; }
		public int GetMyFollowerNum() { return MyFollowerData.Count; }

		public bool IsContainedInMyFollowings(string playerID) {
			if(string.IsNullOrEmpty(playerID)) return false;
			
			return MyFollowingData.ContainsKey(playerID);
		}
		
		public bool IsContainedInMyFollowers(string playerID) {
			if(string.IsNullOrEmpty(playerID)) return false;
			
			return MyFollowerData.ContainsKey(playerID);
		}

		public bool IsContainedInMyFollowSubjects(string playerID) {
			if(string.IsNullOrEmpty(playerID)) return false;
			
			return MyFollowSubjectPlayerIDs.Contains(playerID);
		}
		
		public bool IsContainedInMyUnfollowSubjects(string playerID) {
			if(string.IsNullOrEmpty(playerID)) return false;
			
			return MyUnfollowSubjectPlayerIDs.Contains(playerID);
		}

		public void FollowPlayer(string playerID) {
			if(GameSave.IsPlayerIDValid() &&
			   !string.IsNullOrEmpty(playerID)) {
				// The request is built from the saved player's ID and the target ID. Nothing is
				// sent when no valid player ID is saved or the target is empty.
				NetRequest request = NetRequestFactory.BuildFollowPlayerRequest(GameSave.PlayerID, playerID);
				request.Block = true;
				request.Callback += ( delegate ( IDictionary<string, object> data ) {
					AddToFollowings(playerID);
					
					// フォロー中
					if(!MyFollowingData.ContainsKey(playerID)) {
						// This runs only the first time this ID is added to MyFollowingData. It
						// copies just the avatar, snapshot and timeline values that are present
						// and not null.
						IDictionary<string, object> followingData = new Dictionary<string, object>();
						if(data.ContainsKey("avatar") && data["avatar"] != null) {
							followingData.Add("avatar", data["avatar"]);
						}
						if(data.ContainsKey("snapshot") && data["snapshot"] != null) {
							followingData.Add("snapshot", data["snapshot"]);
						}
						if(data.ContainsKey("timeline") && data["timeline"] != null) {
							followingData.Add("timeline", data["timeline"]);
						}
						MyFollowingData.Add(playerID, followingData);
					}

					PlayerData player = PlayerMng.GetInstance().SearchPlayerByPlayerID(playerID);
					// A player not yet known to PlayerMng is built from the reply's avatar and
					// snapshot and added to the timeline players. Flags record which of the two
					// parts arrived.
					if(player == null) {
						player = new PlayerData();
						player.PlayerID = playerID;
						if(data.ContainsKey("avatar") && data["avatar"] != null) {
							PlayerDataHelper.ParseFace(player.FaceData, (data["avatar"]) as System.Collections.IDictionary);
							player.FaceDataReceived = true;
						}
						if(data.ContainsKey("snapshot") && data["snapshot"] != null) {
							PlayerDataHelper.ParseToPlayer((data["snapshot"]) as System.Collections.Generic.IDictionary<string, object>, player);
							player.SnapshotReceived = true;
						}
						
						PlayerMng.GetInstance().TimelinePlayers.AddPlayer(player);
					}

					// フォロー画面更新
					var townSeqObj = SequenceMng.GetTownSeqObj();
					if(townSeqObj != null) {
						townSeqObj.GetFollowScene().RemakeAllMyFollowList();
					}

					// 要求中リストから削除
					if(MyFollowSubjectPlayerIDs.Contains(playerID)) {
						// The follow has been answered, so the ID no longer counts as pending.
						MyFollowSubjectPlayerIDs.Remove(playerID);
					}

					PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
					if(myPlayer != null) {
						if(data.ContainsKey("friendshipLevel") && data["friendshipLevel"] != null) {
							// Parses the level from the reply's text value and stores it under the
							// target's ID, replacing any earlier value.
							FriendshipLevel level = (FriendshipLevel) System.Enum.Parse(typeof(FriendshipLevel), data["friendshipLevel"].ToString());
							if(myPlayer.FriendshipLevels.ContainsKey(playerID)) {
								myPlayer.FriendshipLevels[playerID] = level;
							}
							else {
								myPlayer.FriendshipLevels.Add(playerID, level);
							}

							// 装備を親密度が反映されたステータスに再計算
							PlayerData targetPlayer = PlayerMng.GetInstance().PartyPlayers.SearchPlayerByPlayerID(playerID);
							// The status is recalculated unless a dungeon is loaded and the target
							// is a party member, in which case the party copy is left alone.
							// Otherwise the target is looked up again in PlayerMng's own list.
							if(!DungeonMng.GetInstance().IsDungeonLoaded || targetPlayer == null) {
								targetPlayer = PlayerMng.GetInstance().SearchPlayerByPlayerID(playerID);
								if(targetPlayer != null) {
									targetPlayer.SetupEquipStatus(true);
								}
							}
						}
					}

					if(data.ContainsKey("completedQuests") && data["completedQuests"] != null) {
						// Any completed quests in the reply are handed to PlayerDataHelper for the
						// local player.
						PlayerDataHelper.ParseCompletedQuestsToMyPlayer(data["completedQuests"] as System.Collections.IList);
					}
				} );
				request.ErrorCallback += ( delegate ( IDictionary<string, object> data ) {
					// 要求中リストから削除
					if(MyFollowSubjectPlayerIDs.Contains(playerID)) {
						// On failure only the pending mark is cleared; the follow lists and data
						// are untouched.
						MyFollowSubjectPlayerIDs.Remove(playerID);
					}
				} );
				NetServiceLocator.GetService().SendRequest(request);
				
				// The ID is marked pending after the request is sent, and the success or error
				// callback removes it again.
				if(!MyFollowSubjectPlayerIDs.Contains(playerID)) {
					MyFollowSubjectPlayerIDs.Add(playerID);
				}
			}
		}
		
		/// <summary>
		/// Mirrors FollowPlayer, with MyUnfollowSubjectPlayerIDs as the pending list. On success it
		/// removes the ID from FollowingPlayerIDs and MyFollowingData and updates the friendship
		/// level. It does not refresh the follow screen, touch TimelinePlayers or read completed
		/// quests.
		/// </summary>
		public void UnfollowPlayer(string playerID) {
			if(GameSave.IsPlayerIDValid() &&
			   !string.IsNullOrEmpty(playerID)) {
				NetRequest request = NetRequestFactory.BuildUnfollowPlayerRequest(GameSave.PlayerID, playerID);
				request.Block = true;
				request.Callback += ( delegate ( IDictionary<string, object> data ) {
					DeleteFromFollowings(playerID);
					
					// フォロー中
					if(MyFollowingData.ContainsKey(playerID)) {
						MyFollowingData.Remove(playerID);
					}
					
					// アンフォロー要求中から削除
					if(MyUnfollowSubjectPlayerIDs.Contains(playerID)) {
						MyUnfollowSubjectPlayerIDs.Remove(playerID);
					}

					// 親密度再計算

					PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
					if(myPlayer != null) {
						if(data.ContainsKey("friendshipLevel") && data["friendshipLevel"] != null) {
							FriendshipLevel level = (FriendshipLevel) System.Enum.Parse(typeof(FriendshipLevel), data["friendshipLevel"].ToString());
							if(myPlayer.FriendshipLevels.ContainsKey(playerID)) {
								myPlayer.FriendshipLevels[playerID] = level;
							}
							else {
								myPlayer.FriendshipLevels.Add(playerID, level);
							}

							// 装備を親密度が反映されたステータスに再計算
							PlayerData targetPlayer = PlayerMng.GetInstance().PartyPlayers.SearchPlayerByPlayerID(playerID);
							// Same rule as in FollowPlayer: recalculation is skipped only when a
							// dungeon is loaded and the target is a party member.
							if(!DungeonMng.GetInstance().IsDungeonLoaded || targetPlayer == null) {
								targetPlayer = PlayerMng.GetInstance().SearchPlayerByPlayerID(playerID);
								if(targetPlayer != null) {
									targetPlayer.SetupEquipStatus(true);
								}
							}
						}
					}
				} );
				request.ErrorCallback += ( delegate ( IDictionary<string, object> data ) {
					// アンフォロー要求中から削除
					if(MyUnfollowSubjectPlayerIDs.Contains(playerID)) {
						MyUnfollowSubjectPlayerIDs.Remove(playerID);
					}
				} );
				NetServiceLocator.GetService().SendRequest(request);
				
				if(!MyUnfollowSubjectPlayerIDs.Contains(playerID)) {
					MyUnfollowSubjectPlayerIDs.Add(playerID);
				}
			}
		}
	}
}
