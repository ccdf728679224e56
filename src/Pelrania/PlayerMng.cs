/*
 * Holds one shared set of player collections: the local player, plus separate containers for
 * party, out-of-party, town, followed, timeline and replica players. Create builds the instance
 * and its empty containers, GetInstance hands it out, and Destroy calls PreDestroy on each
 * container before dropping the instance. SearchPlayerByPlayerID and HasSnapshotKey look through
 * the local player and five of the containers in a fixed order. The replica container is reachable
 * only through its property.
 */
namespace Pelrania
{
public class PlayerMng
{
    /// <summary>
    /// Sole instance; it is null before Create and after Destroy, so GetInstance returns null at
    /// those times.
    /// </summary>
    static private PlayerMng instance_;

    private PlayerData     myPlayer_;          // 自分自身
    private PlayerContainer partyPlayers_;     // パーティー所属メンバー
    private PlayerContainer leavePlayers_;     // パーティー外のプレイヤー
    private PlayerContainer townPlayers_;      // 街の住人
    private PlayerContainer followSearchPlayers_;      // 今フォローしているプレイヤー

    private TimelinePlayerContainer timelinePlayers_;  // タイムラインプレイヤー

    private PlayerContainer replicaPlayers_; // レプリカバトルのプレイヤー
    public PlayerMng()
    {}

    static public PlayerMng Create()
    {
        // A second Create logs an error and returns the existing instance without re-running Init,
        // so the current container contents survive.
        if (instance_ != null)
        {
            solritor.Debug.Error( "シングルトンオブジェクトPlayerMngを多重生成" );
            return instance_;
        }
        instance_ = new PlayerMng();
        // Init has to run before the instance is handed out, because every container field stays
        // null until then.
        instance_.Init();
        return instance_;
    }
    
    static public void Destroy()
    {
        if (instance_ == null)
        {
            return;
        }
        instance_.Term();
        instance_ = null;
    }

    static public PlayerMng GetInstance()
    {
        return instance_;
    }

    // ========================================

    public  PlayerData    MyPlayer
    {
        get { return myPlayer_; }
        set { myPlayer_ = value; }
    }

    public PlayerContainer PartyPlayers
    {
        get { return partyPlayers_; }
    }

    public PlayerContainer LeavePlayers
    {
        get { return leavePlayers_; }
    }

    public PlayerContainer TownPlayers
    {
        get { return townPlayers_; }
    }

    public PlayerContainer FollowSearchPlayers
    {
        get { return followSearchPlayers_; }
    }

    public TimelinePlayerContainer TimelinePlayers
    {
        get { return timelinePlayers_; }
    }

    public PlayerContainer ReplicaPlayers
    {
        get { return replicaPlayers_; } 
    }
    // ========================================
    public PlayerData SearchPlayerByPlayerID( string playerID, string snapshotKey = "" )
        {
            // With no snapshot key the local player matches on ID alone; with a key, both ID and
            // key must match. MyPlayer is dereferenced here, so it must be set before any search.
            if (string.IsNullOrEmpty(snapshotKey)) {
                if (MyPlayer.PlayerID == playerID) {
                    return MyPlayer;
                }
            } else if (MyPlayer.PlayerID == playerID && MyPlayer.SnapshotKey == snapshotKey) {
                return MyPlayer;
            }

            // Containers are tried as timeline, party, leave, town, follow, and the first hit
            // wins. The timeline container falls back to an unkeyed entry when the key is absent.
            // So asking for ID "p1" with key "k2" can return p1's unkeyed timeline entry before
            // the party container is consulted.
            PlayerData data = TimelinePlayers.SearchPlayerByPlayerID( playerID, snapshotKey );
            if (data != null) return data;

            data = PartyPlayers.SearchPlayerByPlayerID( playerID, snapshotKey );
            if ( data != null ) return data;

            data = LeavePlayers.SearchPlayerByPlayerID( playerID, snapshotKey );
            if ( data != null ) return data;

            data = TownPlayers.SearchPlayerByPlayerID( playerID, snapshotKey );
            if ( data != null ) return data;

            data = FollowSearchPlayers.SearchPlayerByPlayerID( playerID, snapshotKey );
            if ( data != null ) return data;

            return null;

        }

    // 指定したスナップショットキーを持っているかどうか
    public bool HasSnapshotKey( string snapshotKey )
        {
            // True when any of the five searched containers records the key; the local player's
            // own key and the replica container are not consulted.
            return ( TimelinePlayers.ContainsSnapshotKey( snapshotKey ) ||
                     TownPlayers.ContainsSnapshotKey( snapshotKey ) ||
                     PartyPlayers.ContainsSnapshotKey( snapshotKey ) ||
                     LeavePlayers.ContainsSnapshotKey( snapshotKey ) ||
                     FollowSearchPlayers.ContainsSnapshotKey( snapshotKey ) );
        }

    // ========================================
    private void Init()
    {
        myPlayer_ = null;
        partyPlayers_ = new PlayerContainer();
        solritor.Debug.Assert( partyPlayers_ != null );
        leavePlayers_ = new PlayerContainer();
        solritor.Debug.Assert( leavePlayers_ != null );
        townPlayers_ = new PlayerContainer();
        solritor.Debug.Assert( townPlayers_ != null );
        followSearchPlayers_ = new PlayerContainer();
        solritor.Debug.Assert( followSearchPlayers_ != null );
        timelinePlayers_ = new TimelinePlayerContainer();
        solritor.Debug.Assert( timelinePlayers_ != null );
        replicaPlayers_ = new PlayerContainer();
        solritor.Debug.Assert( replicaPlayers_ != null );
    }

    private void Term()
    {
        // Each container gets PreDestroy before its reference is dropped, and the null checks let
        // Term run more than once without failing.
        if (partyPlayers_ != null)
        {
            partyPlayers_.PreDestroy();
            partyPlayers_ = null;
        }
        if (leavePlayers_ != null)
        {
            leavePlayers_.PreDestroy();
            leavePlayers_ = null;
        }
        if (townPlayers_ != null)
        {
            townPlayers_.PreDestroy();
            townPlayers_ = null;
        }
        if (followSearchPlayers_ != null)
        {
            followSearchPlayers_.PreDestroy();
            followSearchPlayers_ = null;
        }
        if (timelinePlayers_ != null)
        {
            timelinePlayers_.PreDestroy();
            timelinePlayers_ = null;
        }
        if (replicaPlayers_ != null)
        {
            replicaPlayers_.PreDestroy();
            replicaPlayers_ = null;
        }
        myPlayer_ = null;
    }
}
}
