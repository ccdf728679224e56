/*
 * Holds the state of one follow screen: mode, target player, result lists, pending follow and
 * unfollow ids, and request flags. Callers set the lists and ids, call a StartNet method, then
 * call Update each frame. Update runs one pending follow or unfollow step if one is set, and
 * otherwise runs the step for the current mode. Network modes set isNetBusy_ and clear it in the
 * last response callback, so IsNetBusy reports busy from the StartNet call until the data has been
 * stored.
 */
using System.Collections.Generic;

namespace Pelrania
{
///////////////////////////////
//	FollowStockContext
///////////////////////////////
public class FollowStockContext
{
// モード種別
public enum Mode : int
{
	/// <summary>
	/// Picks which Proc method Update runs; Num is only a count.
	/// </summary>
	Follow				= 0,				//フォロー画面 + フォロワー画面
	Edit				= 1,				//フォロー解除画面
	Timeline			= 2,				//タイムライン画面
	Search				= 3,				//フォロー検索
	Num,
};

private Mode				mode_;			//モード
private PlayerData			player_;		//対象プレイヤーのプレイヤーデータ
private string 				playerID_;		//対象プレイヤーのプレイヤーID
private bool				isMyself_;		//対象プレイヤーはログイン者自身か
private FollowStockList		list_;			//フォロー一覧
private FollowStockList		subList_;		//フォロワー一覧
private TimelineList		timelineList_;	//タイムライン一覧
private string				registerPlayerID_;//フォロー登録対象プレイヤーのプレイヤーID
private string				unregisterPlayerID_;//フォロー解除対象プレイヤーのプレイヤーID
private string				searchName_;	//フォロー一覧検索に使う名前
/// <summary>
/// Start flags are single-shot: the matching Proc method clears each one before doing its work.
/// </summary>
private	bool				isNetStart_;	//通信開始
private bool				isNetStartForRegister_;//フォロー登録通信開始
private bool				isNetStartForUnregister_;//フォロー解除通信開始
private bool				isNetBusy_;		//通信中
private bool				isSubListViewing_;//フォロワー一覧描画中



// コンストラクタ
public FollowStockContext(Mode mode, PlayerData player)
{
	// With a null player, playerID_ is also null, which the network requests then receive.
	mode_				= mode;
	player_				= player;
	playerID_			= player != null ? player.PlayerID : null;
	Init();
}
public FollowStockContext(Mode mode, string playerID)
{
	// Used when only the id is known; GetPlayerData then returns null.
	mode_				= mode;
	player_				= null;
	playerID_			= playerID;
	Init();
}

// データ終了時処理
public void PreDestroy()
{
	Term();
}

// 更新
public void Update()
{
	// フォロー登録はここでしか行わない
	if(isNetStartForRegister_)
	{
		// A pending follow or unfollow takes the whole Update call, so the mode step waits until a
		// later frame; if both are set, follow runs first.
		ProcFollowRegister();
		return;
	}
	// フォロー解除はここでしか行わない
	else if(isNetStartForUnregister_)
	{
		ProcFollowUnregister();
		return;
	}

	switch(mode_)
	{
		case Mode.Follow:	ProcFollow();	break;
		case Mode.Edit:		ProcEdit();		break;
		case Mode.Timeline:	ProcTimeline();	break;
		case Mode.Search:	ProcSearch();	break;
		default: break;
	}
}

// 情報の取得
public Mode GetMode()			{	return mode_;		}
public PlayerData GetPlayerData(){	return player_;		}
public string GetPlayerID()		{	return playerID_;	}

// データ設定
public void SetMyself(bool isMyself)						{	isMyself_				= isMyself;				}
public void SetRefresh(bool isRefresh)						{												}
public void SetStockList(FollowStockList list)				{	list_					= list;					}
public void SetSubStockList(FollowStockList list)			{	subList_				= list;					}
public void SetTimelineList(TimelineList list)				{	timelineList_			= list;					}
public void SetRegisterPlayerID(string registerPlayerID)	{	registerPlayerID_		= registerPlayerID;		}
public void SetUnregisterPlayerID(string unregisterPlayerID){	unregisterPlayerID_		= unregisterPlayerID;	}
/// <summary>
/// Requires list_ to have been set through SetStockList.
/// </summary>
public void DeletePlayer(string playerID)					{	list_.RemovePlayer(playerID);					}
public void SetSearchName(string searchName)				{	searchName_				= searchName;			}

// データ取得
public void StartNet()										{	isNetStart_				= true;					}
public void StartNetForRegister()							{	isNetStartForRegister_	= true;					}
public void StartNetForUnregister()							{	isNetStartForUnregister_= true;					}
public bool IsNetBusy()
{
	// Includes the pending start flags, so it is true even before Update has sent the request.
	return isNetStart_ || isNetStartForRegister_ || isNetStartForUnregister_ ||
		isNetBusy_;
}
public void SetSubListViewing(bool isSubListViewing)		{	isSubListViewing_		= isSubListViewing;		}
public bool IsSubListViewing()								{	return isSubListViewing_;						}
/// <summary>
/// When no list has been set these return a new empty list, so callers need no null check.
/// </summary>
public List<PlayerData> GetPlayers()		{	return list_ != null ? list_.GetPlayers() : new List<PlayerData>();	}
public List<string> GetPlayerIDs()			{	return list_ != null ? list_.GetPlayerIDs() : new List<string>();	}
public List<TimelineData> GetTimelines()	{	return list_ != null ? list_.GetTimelines() : new List<TimelineData>();	}
public List<PlayerData> GetSubPlayers()		{	return subList_ != null ? subList_.GetPlayers() : new List<PlayerData>();	}
public List<string> GetSubPlayerIDs()		{	return subList_ != null ? subList_.GetPlayerIDs() : new List<string>();	}
public List<TimelineData> GetSubTimelines(){	return subList_ != null ? subList_.GetTimelines() : new List<TimelineData>();	}

// フォローしていない人のデータを表示上消去する
public void SyncWithFollowData()
{
	// フォロー解除されていたらリストから消去する
	var playerIDs	= list_.GetPlayerIDs();
	foreach(var playerID in playerIDs)
	{
		// First pass removes players that FollowData no longer lists as followed.
		if(!FollowData.Follow.IsContainedInFollowings(playerID))
		{
			list_.RemovePlayer(playerID);
		}
	}
	// フォローしているけど一覧で見当たらないプレイヤーは再度取りなおす
	var followingPlayerIDs	=FollowData.Follow.FollowingPlayerIDs;
	foreach(var orgPlayerID in followingPlayerIDs)
	{
		// Copied to a local so each callback below keeps its own id.
		var playerID		= orgPlayerID;
		if(!list_.GetPlayerIDs().Contains(playerID))
		{
			var player		= PlayerMng.GetInstance().SearchPlayerByPlayerID(playerID, string.Empty);
			if(player != null)
			{
				// Second pass fetches only the newest timeline entry (start 0, count 1) for each
				// followed player missing from the list; only players PlayerMng can find are
				// fetched, one request each.
				var getTimelineReq	= NetRequestFactory.BuildGetTimelineRequest(playerID, 0, 1, false);
				getTimelineReq.Block	= true;
				getTimelineReq.Callback	+= delegate(IDictionary<string, object> data)
				{
					if(data.ContainsKey("timeline") && data["timeline"] != null)
					{
						var container	= new TimelineContainer();
						TimelineDataHelper.ParseTimelineForFollow(container, playerID, data["timeline"] as System.Collections.IList, 0, 1);
						TimelineDataHelper.CompleteTimelinesForFollow(container);
						// The player is added even with no timeline entry, using null in its
						// place.
						list_.AddPlayer(player, container.GetTimelineNum() > 0 ? container.GetTimeline(0) : null, true);
					}
				};

				NetServiceLocator.GetService().SendRequest(getTimelineReq);
			}
		}
	}
}



// 初期化
private void Init()
{
	// 情報
	isMyself_				= false;
	list_					= null;
	subList_				= null;
	timelineList_			= null;
	registerPlayerID_		= null;
	unregisterPlayerID_		= null;
	searchName_				= null;
	isNetStart_				= false;
	isNetStartForRegister_	= false;
	isNetStartForUnregister_= false;
	isNetBusy_				= false;
	isSubListViewing_		= false;
}
// 終了
private void Term()
{
}

// フォロー
private void ProcFollow()
{
	// Requests the following list and, inside its callback, the follower list, so the second
	// request is sent only after the first reply. list_ and subList_ must be set first, since both
	// callbacks use them.
	if(!isNetStart_) return;
	isNetStart_					= false;
	isNetBusy_					= true;
	// フォロー一覧取得
	var followReq				= NetRequestFactory.BuildGetFollowingListRequest(playerID_, false);
	followReq.Block				= true;
	followReq.Callback			+= delegate(IDictionary<string, object> response)
	{
		// フォロー一覧更新
		var followingList		= response["following"] as IDictionary<string, object>;
		list_.SetupFollowList(followingList, isMyself_);
		// Only for the logged-in player are the fetched ids copied into FollowData.
		if(isMyself_) FollowData.Follow.SetupFollowings(GetPlayerIDs());

		// フォロワー一覧取得
		var followerReq			= NetRequestFactory.BuildGetFollowerListRequest(playerID_, false);
		followerReq.Block		= true;
		followerReq.Callback	+= delegate(IDictionary<string, object> response2)
		{
			// フォロワー一覧更新
			var followerList	= response2["followers"] as IDictionary<string, object>;
			subList_.SetupFollowList(followerList, false);
			if(isMyself_) FollowData.Follow.SetupFollowers(GetSubPlayerIDs());

			// 通信終了
			isNetBusy_			= false;
		};
		// isNetBusy_ is cleared in the inner callback, so it stays busy across both requests.
		NetServiceLocator.GetService().SendRequest(followerReq);
	};
	NetServiceLocator.GetService().SendRequest(followReq);
}
// フォロー編集
private void ProcEdit()
{
	// No request is sent here and isNetBusy_ stays false; only FollowData is told about the
	// unfollow of unregisterPlayerID_.
	if(!isNetStart_) return;
	isNetStart_					= false;
	// パーソナルデータにフォロー解除したことを通知
	FollowData.Follow.UnfollowPlayer(unregisterPlayerID_);
}
// タイムライン
private void ProcTimeline()
{
	if(!isNetStart_) return;
	isNetStart_					= false;
	// Without a timelineList_ the request is still sent, but the reply is ignored and only the
	// busy flag is cleared.
	isNetBusy_					= true;
	// タイムライン更新
	if(timelineList_ != null)
	{
		// Clears the shown timeline with an empty container before the request.
		var container			= new TimelineContainer();
		timelineList_.SetTimelines(container, playerID_);
	}
	// タイムラインの通信開始
	const int start				= 0;
	// Fetches entries 0 to 19 for playerID_.
	const int num				= 20;
	solritor.Debug.Print("タイムライン取得 id:" + playerID_ + " start:" + start + " num:" + num);
	var req						= NetRequestFactory.BuildGetTimelineRequest(playerID_, start, num, false);
	req.Block					= true;
	req.Callback				+= delegate(IDictionary<string, object> response)
	{
		// タイムライン更新
		if(timelineList_ != null)
		{
			var container			= new TimelineContainer();
			var list				= response["timeline"] as System.Collections.IList;
			TimelineDataHelper.ParseTimelineForFollow(container, playerID_, list, start, num);
			TimelineDataHelper.CompleteTimelinesForFollow(container);
			timelineList_.SetTimelines(container, playerID_);
		}

		// 通信終了
		isNetBusy_				= false;
	};
	NetServiceLocator.GetService().SendRequest(req);
}
// フォロー検索
private void ProcSearch()
{
	if(!isNetStart_) return;
	isNetStart_					= false;
	// 通信開始
	if(!string.IsNullOrEmpty(searchName_))
	{
		// With an empty name the start flag is consumed, no request is sent, and the context never
		// becomes busy.
		isNetBusy_				= true;
		// 名前でプレイヤー検索
		var req					= NetRequestFactory.BuildGetPlayerByNameRequest(searchName_, 20);
		req.Block				= true;
		req.Callback			+= delegate(IDictionary<string, object> response)
		{
			// Search results replace list_ using the same setup as the follow list, with the
			// second argument false.
			list_.SetupFollowList(response["playerList"] as IDictionary<string, object>, false);

			// 通信終了
			isNetBusy_			= false;
		};
		NetServiceLocator.GetService().SendRequest(req);
	}
}
// フォロー登録
private void ProcFollowRegister()
{
	if(!isNetStartForRegister_) return;
	// Like ProcEdit, this only updates FollowData; no request is sent and the context is not
	// marked busy.
	isNetStartForRegister_		= false;
	// パーソナルデータにフォローしたことを通知
	FollowData.Follow.FollowPlayer(registerPlayerID_);
}
// フォロー解除
private void ProcFollowUnregister()
{
	if(!isNetStartForUnregister_) return;
	isNetStartForUnregister_	= false;
	// パーソナルデータにフォロー解除したことを通知
	FollowData.Follow.UnfollowPlayer(unregisterPlayerID_);
}

}// FollowStockContext
}// namespace
