/*
 * Stores timeline players grouped by player ID, where one ID can hold several snapshots of the
 * same player told apart by SnapshotKey; a null key counts as empty. A separate set tracks the
 * non-empty snapshot keys in use, so ContainsSnapshotKey is a direct lookup, and AddPlayer and
 * DeletePlayer keep that set in step with the dictionary. SearchPlayerByPlayerID prefers an exact
 * snapshot and falls back to the unkeyed one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace Pelrania
{
    public class TimelinePlayerContainer
    {
        // スナップショットで区別
        private Dictionary<string, List<PlayerData>> playerDictionary;
        /// <summary>
        /// Non-empty snapshot keys present among stored players; empty keys are never added.
        /// </summary>
        private HashSet<string> snapshotSet;

        public TimelinePlayerContainer()
        {
            Init ();
        }

        public void PreDestroy()
        {
            Term();
        }

        //------------------------------------
        private void Init()
        {
            playerDictionary = new Dictionary<string, List<PlayerData>> ();
            snapshotSet = new HashSet<string> ();
            solritor.Debug.Assert(playerDictionary != null);
        }

        //------------------------------------
        private void Term()
        {
            DeletePlayerAll();
            playerDictionary = null;
        }


        public void DeletePlayerAll()
        {
            playerDictionary.Clear ();
            snapshotSet.Clear ();
        }

        public void AddPlayer( PlayerData player, bool isIgnoreSnapshotKey = false )
        {
            if ( player != null )
            {
                // playerIDに相当するプレイヤーが存在したら、削除する
                if( isIgnoreSnapshotKey && playerDictionary.ContainsKey( player.PlayerID ) )
                {
                    // With isIgnoreSnapshotKey, every stored snapshot for this ID is dropped
                    // first, so the new player becomes its only entry.
                    DeletePlayer( player, true );
                }

                // Without the flag, a player whose ID and key are both already present is not
                // added and the existing entry stays, while a new key under a known ID is
                // appended.
                string snapshotKey = player.SnapshotKey ?? string.Empty;

                // 同じプレイヤーでスナップショットの違うもの
                if ( playerDictionary.ContainsKey( player.PlayerID ) && playerDictionary[player.PlayerID].Count( x => (x.SnapshotKey ?? string.Empty) == snapshotKey ) == 0 )
                {
                    playerDictionary[player.PlayerID].Add(player);
                }
                else if ( !playerDictionary.ContainsKey( player.PlayerID ) )
                {
                    var list = new List<PlayerData>();
                    list.Add(player);
                    playerDictionary.Add(player.PlayerID, list);
                }

                if(!string.IsNullOrEmpty(snapshotKey))
                {
                    snapshotSet.Add(snapshotKey);
                }
            }
        }
        
        //------------------------------------
        public void DeletePlayer( PlayerData player, bool isIgnoreSnapshotKey = false  )
        {
            if( player != null )
            {
                // スナップショットを無視
                if(isIgnoreSnapshotKey)
                {
                    if( playerDictionary.ContainsKey( player.PlayerID ))
                    {
                        // Dropping the whole ID also removes each of its non-empty keys from the
                        // set.
                        foreach(var playerData in playerDictionary[player.PlayerID])
                        {
                            // スナップショットに登録されているものは削除
                            if(!string.IsNullOrEmpty(playerData.SnapshotKey))
                            {
                                snapshotSet.Remove(playerData.SnapshotKey);
                            }
                        }
                        playerDictionary.Remove(player.PlayerID);
                    }
                }
                else if( playerDictionary.ContainsKey ( player.PlayerID ) )
                {
                    string snapshotKey = player.SnapshotKey ?? string.Empty;
                    // Only the snapshot with the matching key is removed, and the ID goes once its
                    // list is empty. The key leaves the set only when no remaining player holds
                    // it.
                    playerDictionary[player.PlayerID].RemoveAll(x => (x.SnapshotKey ?? string.Empty) == snapshotKey) ;
                    if(playerDictionary[player.PlayerID].Count == 0)
                    {
                        playerDictionary.Remove(player.PlayerID);
                    }
                    if(!string.IsNullOrEmpty(snapshotKey) && !playerDictionary.Values.Any(list => list.Any(x => x.SnapshotKey == snapshotKey)))
                    {
                        snapshotSet.Remove(snapshotKey);
                    }
                }
            }
        }

        public bool ContainsSnapshotKey( string snapshotKey )
        {
            return !string.IsNullOrEmpty(snapshotKey) && snapshotSet.Contains(snapshotKey) ;
        }

        public int GetPlayerNum()
        {
            // Counts every snapshot, so one ID with three snapshots adds 3, while GetPlayerIDList
            // lists that ID once.
            return playerDictionary.Sum( pair => pair.Value.Count );
        }

        public List<string> GetPlayerIDList()
        {
            return playerDictionary.Keys.ToList();
        }

        public bool ContainsPlayer( string playerID )
        {
            return playerDictionary.ContainsKey( playerID );
        }

        public PlayerData SearchPlayerByPlayerID( string playerID, string snapshotKey = "" )
        {
            snapshotKey = snapshotKey ?? string.Empty;
            if ( playerDictionary.ContainsKey ( playerID ) )
            {
                // Example: with stored keys "" and "s1", asking for "s1" returns that snapshot,
                // and asking for "s2" or "" returns the unkeyed one. With only "s1" stored, asking
                // for "s2" returns null.
                if( playerDictionary[playerID].Count( x => (x.SnapshotKey ?? string.Empty) == snapshotKey) > 0)
                {
                    return playerDictionary[playerID].First( x => (x.SnapshotKey ?? string.Empty) == snapshotKey ) ;
                }else if (playerDictionary[playerID].Count( x => string.IsNullOrEmpty(x.SnapshotKey) ) > 0) {
                    return playerDictionary[playerID].First ( x => string.IsNullOrEmpty(x.SnapshotKey) );
                }
            }
            return null;
        }

        public List<PlayerData> GetAllSnapshots( string playerID )
        {
            // Returns the stored list itself, so changes to it change the container; an unknown ID
            // gets a new empty list.
            return playerDictionary.ContainsKey ( playerID ) ? playerDictionary [ playerID ] : new List<PlayerData> ();
        }
    }

}
