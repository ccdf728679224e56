/*
 * Keeps other players' data keyed by the pair of PlayerID and SnapshotKey, so one player ID can
 * appear once per snapshot. A second set records which non-empty snapshot keys are still used by
 * some entry. AddPlayer and DeletePlayer keep both collections in step, and ContainsSnapshotKey
 * reads the set. Index-based lookups walk the dictionary in its enumeration order, and
 * DeletePlayer rebuilds the dictionary after any removal. The constructor builds both collections;
 * PreDestroy empties them and drops the player dictionary, which ends the container's use.
 */
using System.Collections.Generic;
using System.Linq;
using solritor;

namespace Pelrania
{
	/// <summary>
	/// 他プレイヤー情報を一括管理するクラス
	/// </summary>
	public class PlayerContainer
	{
		/// <summary>
		/// AcountName,SnapshotKey<-PlayerDataの辞書
		/// </summary>
		Dictionary<KeyValuePair<string, string>, PlayerData> playerList_;

		/// <summary>
		/// SanpshotのSetデータ
		/// </summary>
		HashSet<string> snapshotSet;

		//-------------------------------------------
		// メソッド
		//-------------------------------------------
		/// <summary>
		/// Contructor
		/// </summary>
		public PlayerContainer()
		{
			Init();
		}

		public void PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// 初期化
		/// </summary>
		private void Init()
		{
			playerList_ = new Dictionary<KeyValuePair<string, string>, PlayerData>();
			snapshotSet = new HashSet<string>();
			
			// The Debug here is solritor.Debug via the using directive, not UnityEngine.Debug.
			Debug.Assert((playerList_ != null));
		}

		/// <summary>
		/// 終了処理
		/// </summary>
		private void Term()
		{
			DeletePlayerAll();
			playerList_ = null;
		}

		/// <summary>
		/// プレイヤーをすべて削除する
		/// </summary>
		public void DeletePlayerAll()
		{
			playerList_.Clear();
			snapshotSet.Clear();
		}

		/// <summary>
		/// プレイヤーをリストに追加する
		/// </summary>
		/// <param name="player">追加するプレイヤー情報</param>
		/// <param name="isIgnoreSnapshotKey">デフォルトはPlayerIDとSnapshotKeyの組合せでしか検索しない。これをtrueにしておくと、PlayerIDのみで検索し、ヒットしたらSnapshotKeyが違っても削除してから追加する。</param>
		public void AddPlayer(PlayerData player, bool isIgnoreSnapshotKey = false)
		{
			if (player != null)
			{
				KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(player.PlayerID, player.SnapshotKey);
				// In replace mode, every entry with this PlayerID is removed first, whatever its
				// snapshot. For example, holding (A,s1) and adding (A,s2) leaves only (A,s2).
				if (isIgnoreSnapshotKey)
				{
					DeletePlayer(player, true);
					playerList_.Add(kvp, player);
				}
				else if (playerList_.ContainsKey(kvp) == false)
				{
					// In default mode, the first entry for an exact (PlayerID, SnapshotKey) pair
					// is kept, and a later duplicate is ignored.
					playerList_.Add(kvp, player);
				}
				
				// The snapshot key is recorded even when a duplicate player was ignored; adding it
				// again to the set changes nothing.
				if (string.IsNullOrEmpty(player.SnapshotKey) == false)
				{
					snapshotSet.Add(player.SnapshotKey);
				}
			}
		}
		
		/// <summary>
		/// プレイヤーをリストから削除する
		/// </summary>
		/// <param name="player">削除対象のプレイヤー情報</param>
		/// <param name="isIgnoreSnapshotKey">デフォルトはPlayerIDとSnapshotKeyの組合せでしか検索しない。これをtrueにしておくと、PlayerIDのみで検索し、ヒットしたらSnapshotKeyが違っても削除してから追加する。</param>
		public void DeletePlayer(PlayerData player, bool isIgnoreSnapshotKey = false)
		{
			if (player != null)
			{
				bool isDeleted = false;
				if (isIgnoreSnapshotKey)
				{
					// Removes one matching key per pass over a fresh key list and restarts until a
					// pass finds none, so every entry with this PlayerID is removed.
					while (true)
					{
						bool isBreak = false;
						foreach (var key in playerList_.Keys.ToList())
						{
							if (key.Key == player.PlayerID)
							{
								playerList_.Remove(key);
								isDeleted = true;
								isBreak = true;
								
								// A snapshot key leaves the set only when no remaining entry uses
								// it. For example, deleting A from (A,s1),(A,s2),(B,s1) drops s2
								// but keeps s1.
								if (string.IsNullOrEmpty(key.Value) == false && playerList_.Keys.Any(k => k.Value == key.Value) == false)
								{
									snapshotSet.Remove(key.Value);
								}
								break;
							}
						}
						
						if (isBreak == false)
						{
							break;
						}
					}
				}
				else
				{
					KeyValuePair<string, string> kvp = new KeyValuePair<string, string>(player.PlayerID, player.SnapshotKey);
					
					if (playerList_.ContainsKey(kvp))
					{
						playerList_.Remove(kvp);
						isDeleted = true;
						
						if (string.IsNullOrEmpty(kvp.Value) == false && playerList_.Keys.Any(k => k.Value == kvp.Value) == false)
						{
							snapshotSet.Remove(kvp.Value);
						}
					}
				}

				if (isDeleted)
				{
					// After any removal, the remaining entries are copied out and re-added in
					// their current enumeration order, rebuilding the dictionary with only the
					// surviving entries.
					Dictionary<KeyValuePair<string, string>, PlayerData> tmpDictionary = new Dictionary<KeyValuePair<string, string>, PlayerData>();
					foreach (var kvp in playerList_)
					{
						tmpDictionary.Add(kvp.Key, kvp.Value);
					}

					playerList_.Clear();
					foreach (var kvp in tmpDictionary)
					{
						playerList_.Add(kvp.Key, kvp.Value);
					}
				}
			}
		}
		
		/// <summary>
		/// snapshotKeyを持っているか。
		/// </summary>
		/// <returns><c>true</c>, もっていればtrue, <c>false</c> otherwise.</returns>
		/// <param name="snapshotKey">スナップショットキー文字列</param>
		public bool ContainsSnapshotKey(string snapshotKey)
		{
			return string.IsNullOrEmpty(snapshotKey) == false &&
					snapshotSet.Contains(snapshotKey);
		}

		//-------------------------------------------
		// プロパティ
		//-------------------------------------------

		/// <summary>
		/// プレイヤー数
		/// </summary>
		public int GetPlayerNum()
		{
			return (playerList_.Count);
		}

		/// <summary>
		/// インデックスからアカウン名文字列を取得する
		/// </summary>
		public string GetPlayerIDByIndex(int index)
		{
			// Out-of-range indices, including any index on an empty container, give null.
			if (0 <= index && index < playerList_.Count)
			{
				int num = 0;
				foreach (var key in playerList_.Keys.ToList())
				{
					if (num == index)
					{
						return key.Key;
					}
					num++;
				}
			}
			return null;
		}
		
		/// <summary>
		/// インデックスからプレイヤー情報を取得する
		/// </summary>
		public PlayerData GetPlayerByIndex(int index)
		{
			if (0 <= index && index < playerList_.Count)
			{
				// Values are listed in the same order as Keys, so this index matches
				// GetPlayerIDByIndex and GetIndex.
				return playerList_.Values.ToList()[index];
			}
			return null;
		}

		/// <summary>
		/// プレイヤーIDリストを取得する。
		/// </summary>
		/// <returns></returns>
		public List<string> GetPlayerIDList()
		{
			List<string> playerIDList = new List<string>();
			foreach (var key in playerList_.Keys.ToList())
			{
				playerIDList.Add(key.Key);
			}
			
			return playerIDList;
		}

		/// <summary>
		/// プレイヤーリスト
		/// </summary>
		/// <returns></returns>
		public List<PlayerData> GetPlayerList()
		{
			// ToList builds a new list on each call.
			return playerList_.Values.ToList();
		}

		/// <summary>
		/// プレイヤーを持っているか。
		/// </summary>
		/// <param name="playerID">プレイヤーID</param>
		/// <returns>プレイヤーを持っていればtrue、そうでなければflase。</returns>
		public bool ContainsPlayer(string playerID)
		{
			foreach (var key in playerList_.Keys.ToList())
			{
				if (key.Key == playerID)
				{
					return true;
				}
			}
			
			return false;
		}
		
		public int GetIndex(string playerID)
		{
			// Returns the position of the first entry with this PlayerID in enumeration order, or
			// -1 if there is none. When a player has several snapshots, the later entries are not
			// reported.
			int index = 0;
			foreach (var key in playerList_.Keys.ToList())
			{
				if (key.Key == playerID)
				{
					return index;
				}
				index++;
			}
			return -1;
		}

		/// <summary>
		/// プレーヤーを探す。
		/// </summary>
		/// <returns>プレーヤーIDとスナップショットキーで検索し、必要ならプレイヤー情報を返す</returns>
		/// <param name="playerID">プレーヤーID</param>
		/// <param name="snapshotKey">スナップショットキー</param>
		public PlayerData SearchPlayerByPlayerID(string playerID, string snapshotKey = "")
		{
			foreach (var key in playerList_.Keys.ToList())
			{
				// An empty snapshotKey matches the player's first entry in any snapshot; otherwise
				// both the ID and the snapshot key must match.
				if (string.IsNullOrEmpty(snapshotKey))
				{
					if(key.Key == playerID)
					{
						return playerList_[key];
					}
				}
				else
				{
					if(key.Key == playerID && key.Value == snapshotKey)
					{
						return playerList_[key];
					}
				}
			}
			
			return null;
		}
	}
}
