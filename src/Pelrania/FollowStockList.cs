using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using solritor;

namespace Pelrania
{
	public class FollowStockList : CommonPartsBase
	{
		/// <summary>
		/// Selects how much extra height is reserved under the header when laying out rows and the
		/// scroll bar. Num only counts the modes.
		/// </summary>
		public enum Mode
		{
			Follow,		// フォローリスト状態.
			Follower,	// フォロワーリスト状態.
			Edit,		// 編集リスト状態.
			Timeline,	// タイムラインリスト状態.
			Search,		// 検索リスト状態.

			Num
		}

		/// <summary>
		/// Scroll-bar depth; rows are placed at this value plus 0.225.
		/// </summary>
		private const float SCRL_BAR_POS_Z = -17.225f;

		/// <summary>
		/// Size of the widget pool, independent of the row count; lists longer than this are shown
		/// by reassigning slots to rows while scrolling.
		/// </summary>
		private const int ITEM_NUM = 20;

		// 一番最初に表示されるアイテムを回転の視界から除外する数.
		private const int ITEM_ROTATE_WITHHOLD_NUM = 2;

		// ウインドウの生成情報.
		private static UIWindowBuildInfo[] g_winInfoList =
		{
			new UIWindowBuildInfo(
				"WinFolSLSB",
				Vector3.zero,
				Vector2.zero,
				GameConst.CommonScrollBarUvs,
				false,
				"common/scroll_bar_01",
				string.Empty
			)
		};
		// インスタンスごとのウインドウ名に付けるインデックスカウンタ.
		private static int totalIndex_ = 0;

		private solritor.DispObject dispObj_;

		private ShopStockItem[] items_;

		private TextTagParser parser_;

		/// <summary>
		/// One list row. category drives sort order: 0 for normal rows (constructor default), 98
		/// for empty slots, 99 for the add-slot button row, so padding always sorts last.
		/// </summary>
		private struct ItemInfo
		{
			public PlayerData player;
			public TimelineData timeline;
			public bool isButtonUse;
			public Vector2 buttonPosRatio;
			public Vector2 buttonSizeRatio;
			public GameConst.CommonButtonType buttonType;
			public string buttonText;
			public int category;

			public ItemInfo(
				PlayerData _player,
				TimelineData _timeline)
			{
				player = _player;
				timeline = _timeline;

				isButtonUse = false;
				buttonPosRatio = Vector2.zero;
				buttonSizeRatio = Vector2.zero;
				buttonType = GameConst.CommonButtonType.Affirmative;
				buttonText = string.Empty;

				category = 0;
			}
		}

		/// <summary>
		/// Row data in display order; pool slots index into it. It is set to null by Term.
		/// </summary>
		private List<ItemInfo> itemInfoes_;

		private Mode mode_;

		private Vector3 pos_;
		private Vector2 scrollPos_;

		private Rect scrollLimitRect_;

		private Vector3 itemDispBasePos_;

		private Vector2 itemDispSize_;

		private string winModifiedName_;

		private UIWindowCtrl scrCtrl_;

		private bool isDecide_;
		private bool isIconButtonDecide_;
		private bool isAddButtonDecide_;
		/// <summary>
		/// Row index (into itemInfoes_, not the pool) of the last latched press; the GetResultItem*
		/// methods range-check it before use.
		/// </summary>
		private int resultItemIndex_;

		/// <summary>
		/// Row index to highlight, compared against row indices rather than pool slots; -1 means
		/// none.
		/// </summary>
		private int highlightItemIndex_;

		public FollowStockList(Mode mode)
		{
			Init(mode);
		}

		public void PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// Order matters: SetupDispInfo clamps scrollPos_ and computes scrollLimitRect_, and both
		/// later steps read those values.
		/// </summary>
		public void Update()
		{
			SetupDispInfo();
			
			SetupDisp();
			SetupScrollBarDisp();
			SetupItemDisp();
		}

		/// <summary>
		/// SetupScrollBarDisp re-enables the scroll bar on every Update, so disabling it here lasts
		/// only until the next Update.
		/// </summary>
		public void SetUIEnable(bool isUIEnable)
		{
			if (scrCtrl_ != null)
			{
				scrCtrl_.SetEnable(isUIEnable);
			}

			if (items_ != null)
			{
				for (int i = 0; i < ITEM_NUM; i ++)
				{
					if (items_[i] != null)
					{
						items_[i].SetUIEnable(isUIEnable);
					}
				}
			}
		}

		public override void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// isDisp_ is re-applied to the bar and slots on every Update; this call pushes the new
		/// state to them right away, optionally without transition.
		/// </summary>
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;

			if (scrCtrl_ != null)
			{
				scrCtrl_.SetDisp(isDisp_, isImmediately);
			}

			if (items_ != null)
			{
				for (int i = 0; i < ITEM_NUM; i ++)
				{
					if (items_[i] != null)
					{
						items_[i].SetDisp(isDisp_, isImmediately);
					}
				}
			}
		}

		/// <summary>
		/// Applied as the list object's localPosition on the next Update.
		/// </summary>
		public void SetPos(Vector3 pos)
		{
			pos_ = pos;
		}

		/// <summary>
		/// Not clamped here; the next Update clamps it into scrollLimitRect_.
		/// </summary>
		public void SetScrollPos(Vector2 scrollPos)
		{
			scrollPos_ = scrollPos;
		}

		/// <summary>
		/// After an Update, x is 0..0 and y runs from yMin (≤0) to 0. Before the first Update, all
		/// values are zero.
		/// </summary>
		public Rect GetScrollLimitRect()
		{
			return scrollLimitRect_;
		}

		/// <summary>
		/// Screen size in layout units; e.g. resolution 1080x1920 with ratio 2.4 gives 450x800.
		/// </summary>
		public static Vector2 GetSuitableDispSize()
		{
			Vector2 size;

			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();

			size.x = resolution.x / resolutionRatio;
			size.y = resolution.y / resolutionRatio;

			return size;
		}

		public void ClearList()
		{
			itemInfoes_.Clear();
		}

		public void SetupList()
		{
			ClearList();
		}

		/// <summary>
		/// Pairs players and timelines by index. For one's own list, it pads with empty rows up to
		/// MaxFollowingSlots and appends one add-slot row. Example: 10 slots and 7 follows give 3
		/// empty rows plus the add row, 11 rows in all. If the count already reaches the maximum,
		/// no empty rows are added.
		/// </summary>
		public void SetupFollowList(
			List<PlayerData> players,
			List<TimelineData> timelines,
			bool isMyself = false)
		{
			itemInfoes_.Clear();

			AddItemInfo(players, timelines);

			if (isMyself)
			{
				// 残りの部分は空アイテムで埋める.
				int emptyNum = FollowData.Follow.MaxFollowingSlots - itemInfoes_.Count;
				for (int i = 0; i < emptyNum; i ++)
				{
					AddEmptyItem();
				}
				
				// 空きを増やすアイテムを追加する.
				AddAddSlotItem();
			}

			SetupItemOrder();
		}

		/// <summary>
		/// Builds rows from a map of player ID to a dictionary holding "avatar", "snapshot" and
		/// "timeline". A cached player is reused; otherwise a new one is built and registered.
		/// Every parsed timeline becomes its own row for that player. Because the list is sorted at
		/// the end, the map's enumeration order does not matter.
		/// </summary>
		public void SetupFollowList(
			IDictionary<string, object> data,
			bool isMyself = false)
		{
			itemInfoes_.Clear();

			foreach (var elem in data)
			{
				var playerId = elem.Key;
				var followInfo = elem.Value as IDictionary<string, object>;

				solritor.Debug.Assert(followInfo != null);
				// A value that is not a dictionary is skipped, so the remaining entries still
				// load.
				if(followInfo == null){ continue; }

				// フォローしているユーザー情報を取得
				var player = PlayerMng.GetInstance().SearchPlayerByPlayerID(playerId, string.Empty);
				// もしユーザー情報を持っていなかったら、初期化して情報を取得する.
				if(player == null){
					player = new PlayerData();

					// ユーザーID設定
					player.PlayerID = playerId;
					// アバター情報
					PlayerDataHelper.ParseFace(player.FaceData, followInfo["avatar"] as System.Collections.IDictionary);
					player.FaceDataReceived = true;
					// ユーザー情報
					PlayerDataHelper.ParseToPlayer(followInfo["snapshot"] as IDictionary<string, object>, player);
					player.SnapshotReceived = true;

					// タイムライン検索用の辞書に追加する
					PlayerMng.GetInstance().TimelinePlayers.AddPlayer(player, false);
				}

				var timelineContainer = new TimelineContainer();
				// The "timeline" value must be a list; it is parsed in full, from index 0 to its
				// count.
				var timelineList = followInfo["timeline"] as System.Collections.IList;
				TimelineDataHelper.ParseTimelineForFollow(timelineContainer, playerId, timelineList, 0, timelineList.Count);

				AddItemInfo(player, timelineContainer.GetTimelineList());
			}
			

			if (isMyself)
			{
				// 残りの部分は空アイテムで埋める.
				int emptyNum = FollowData.Follow.MaxFollowingSlots - itemInfoes_.Count;
				for (int i = 0; i < emptyNum; i ++)
				{
					AddEmptyItem();
				}
				
				// 空きを増やすアイテムを追加する.
				AddAddSlotItem();
			}
			
			SetupItemOrder();
		}

		/// <summary>
		/// No padding is added. Edit and Search lists reuse this method unchanged.
		/// </summary>
		public void SetupFollowerList(
			List<PlayerData> players,
			List<TimelineData> timelines)
		{
			itemInfoes_.Clear();

			AddItemInfo(players, timelines);

			SetupItemOrder();
		}

		public void SetupEditList(
			List<PlayerData> players,
			List<TimelineData> timelines)
		{
			SetupFollowerList(players, timelines);
		}

		/// <summary>
		/// The rows are not sorted. All of them share one player and category, so the comparer
		/// would return 0 for every pair, and the unstable List.Sort could then shuffle the
		/// timeline order.
		/// </summary>
		public void SetupTimelineList(
			PlayerData player,
			List<TimelineData> timelines)
		{
			itemInfoes_.Clear();

			AddItemInfo(player, timelines);
		}

		public void SetupSearchList(
			List<PlayerData> players,
			List<TimelineData> timelines)
		{
			SetupFollowerList(players, timelines);
		}

		public void ResetAllButton()
		{
			if (items_ != null)
			{
				for (int i = 0; i < ITEM_NUM; i ++)
				{
					if (items_[i] != null)
					{
						items_[i].ResetAllButton();
					}
				}
			}
		}

		/// <summary>
		/// The flag latches in SetupItemDisp and stays true until ResetDecide, so callers poll it
		/// and then reset it.
		/// </summary>
		public bool IsDecide()
		{
			return isDecide_;
		}

		public void ResetDecide()
		{
			isDecide_ = false;
		}

		public bool IsIconButtonDecide()
		{
			return isIconButtonDecide_;
		}

		public void ResetIconButtonDecide()
		{
			isIconButtonDecide_ = false;
		}

		public bool IsAddButtonDecide()
		{
			return isAddButtonDecide_;
		}

		public void ResetAddButtonDecide()
		{
			isAddButtonDecide_ = false;
		}

		public int GetResultItemIndex()
		{
			return resultItemIndex_;
		}

		/// <summary>
		/// Returns null for an out-of-range index, and also for empty or add-slot rows, whose
		/// player is null.
		/// </summary>
		public PlayerData GetResultItemPlayerData()
		{
			if (itemInfoes_ != null &&
				resultItemIndex_ >= 0 && resultItemIndex_ < itemInfoes_.Count)
			{
				return itemInfoes_[resultItemIndex_].player;
			}

			return null;
		}
		
		public TimelineData GetResultItemTimelineData()
		{
			if (itemInfoes_ != null &&
				resultItemIndex_ >= 0 && resultItemIndex_ < itemInfoes_.Count)
			{
				return itemInfoes_[resultItemIndex_].timeline;
			}
			
			return null;
		}

		public bool IsResultItemButtonUse()
		{
			if (itemInfoes_ != null &&
				resultItemIndex_ >= 0 && resultItemIndex_ < itemInfoes_.Count)
			{
				return itemInfoes_[resultItemIndex_].isButtonUse;
			}

			return false;
		}

		public void SetHighlightItemIndex(int itemIndex)
		{
			highlightItemIndex_ = itemIndex;
		}

		public void ResetHighlightItemIndex()
		{
			highlightItemIndex_ = -1;
		}

		/// <summary>
		/// Window names get a per-instance suffix, so several lists can register windows in UIMng
		/// without clashing. Every pool item uses Timeline mode whatever the list mode is.
		/// </summary>
		private void Init(Mode mode)
		{
			// Post-increment: the first instance gets suffix 0, e.g. "WinFolSLSB_0".
			int index = totalIndex_ ++;

			mode_ = mode;

			// 自身の表示オブジェクトを生成.
			dispObj_ = new solritor.DispObject();
			solritor.Debug.Assert(dispObj_ != null);

			GameObject obj = new GameObject(("FollowStockList_"));
			solritor.Debug.Assert(obj != null);

			dispObj_.SetGameObject(obj);
			dispObj_.SetTransform(obj.transform);

			// ウインドウコントローラを生成.
			winModifiedName_ = g_winInfoList[0].name_ + "_" + index;

			// The shared static template is cloned so that its base name stays unchanged for later
			// instances.
			UIWindowBuildInfo winInfo = g_winInfoList[0].Clone();
			winInfo.name_ = winModifiedName_;

			UIMng.GetInstance().AddWindow(winInfo);
			scrCtrl_ = (UIWindowCtrl)UIMng.GetInstance().SearchControlByName(winModifiedName_);
			
			if (scrCtrl_ != null)
			{
				scrCtrl_.SetParentGameObject(obj);
			}

			// リストアイテムの初期化と生成.
			items_ = new ShopStockItem[ITEM_NUM];
			solritor.Debug.Assert(items_ != null);

			for (int i = 0; i < ITEM_NUM; i ++)
			{
				// Item 0 is passed to every later item, so it must be created before the rest.
				items_[i] = new ShopStockItem(i, obj, (i == 0 ) ? null : items_[0]);
				solritor.Debug.Assert(items_[i] != null);
				items_[i].SetMode(ShopStockItem.Mode.Timeline);
			}

			// タグ用変数の初期化と生成.
			CreateTagParser();
			
			itemInfoes_ = new List<ItemInfo>();

			// 初期化を行う.
			isDisp_ = true;
			pos_ = Vector3.zero;
			scrollPos_ = Vector2.zero;
			scrollLimitRect_ = Rect.MinMaxRect(0.0f, 0.0f, 0.0f, 0.0f);
			itemDispBasePos_ = Vector3.zero;
			itemDispSize_ = Vector2.zero;
			isDecide_ = false;
			isIconButtonDecide_ = false;
			isAddButtonDecide_ = false;
			resultItemIndex_ = 0;
			highlightItemIndex_ = -1;
		}

		/// <summary>
		/// The scroll window is unparented before UIMng deletes it and before its former parent,
		/// the list GameObject, is destroyed. The null checks let a second call do nothing.
		/// </summary>
		private void Term()
		{
			itemInfoes_ = null;

			DestroyTagParser();
			
			if (items_ != null)
			{
				for (int i = 0; i < ITEM_NUM; i ++)
				{
					if (items_[i] != null)
					{
						items_[i].PreDestroy();
						items_[i] = null;
					}
				}
				items_ = null;
			}
			
			if (scrCtrl_ != null)
			{
				scrCtrl_.SetParentGameObject(null);
			}
			
			if (scrCtrl_ != null)
			{
				UIMng.GetInstance().DeleteControl(scrCtrl_);
				scrCtrl_ = null;
			}

			if (dispObj_ != null)
			{
				GameObject obj = dispObj_.GetGameObject();
				
				if (obj != null)
				{
					GameObject.Destroy(obj);
					dispObj_.SetGameObject(null);
				}

				dispObj_ = null;
			}
		}

		private void AddItemInfo(
			List<PlayerData> players)
		{
			foreach (var player in players)
			{
				var info = new ItemInfo(player, null);

				itemInfoes_.Add(info);
			}
		}

		/// <summary>
		/// Adds one row per timeline, all for the same player. A null list adds nothing.
		/// </summary>
		private void AddItemInfo(
			PlayerData player,
			List<TimelineData> timelines)
		{
			if (timelines != null)
			{
				int timelineCount = timelines.Count;
				for (int i = 0; i < timelineCount; i ++)
				{
					var info = new ItemInfo(player, timelines[i]);

					itemInfoes_.Add(info);
				}
			}
		}

		/// <summary>
		/// Pairs players and timelines by index and drops any surplus; 5 players with 3 timelines
		/// yield 3 rows.
		/// </summary>
		private void AddItemInfo(
			List<PlayerData> players,
			List<TimelineData> timelines)
		{
			if (players != null &&
			    timelines != null)
			{
				int playerNum   = players.Count;
				int timelineNum = timelines.Count;
				int num         = Mathf.Min(playerNum, timelineNum);

				for (int i = 0; i < num; i ++)
				{
					var info = new ItemInfo(players[i], timelines[i]);

					itemInfoes_.Add(info);
				}
			}
		}
		
		/// <summary>
		/// Category 98 places empty rows after the real rows and before the add-slot row. Its null
		/// player lets AddPlayer fill it.
		/// </summary>
		private void AddEmptyItem()
		{
			var info = new ItemInfo(null, null);
			info.category = 98;
			itemInfoes_.Add(info);
		}
		
		/// <summary>
		/// The two preset slots are filled before parsing, so the message's tags are replaced by
		/// these numbers in the button label.
		/// </summary>
		private void AddAddSlotItem()
		{
			int current = 5;
			int max     = 100;
			
			var info = new ItemInfo(null, null);
			
			info.isButtonUse     = true;
			info.buttonPosRatio  = Vector2.zero;
			info.buttonSizeRatio = new Vector2(0.5f, 0.46f);
			info.buttonType      = GameConst.CommonButtonType.Important;
			
			parser_.SetPresetText(0, current.ToString());
			parser_.SetPresetText(1, max.ToString());

			info.buttonText = parser_.ParseText(TextMng.GetTextObj("MES_Follow_Item_AddSlot").GetDispText(0));

			info.category = 99;
			
			itemInfoes_.Add(info);
		}
		
		/// <summary>
		/// Replaces the first row whose player is null, or appends a new row, and then re-sorts.
		/// The new row has category 0, so it moves up among the real rows. After a sorted setup,
		/// empty rows (98) come before the add-slot row (99), which also has a null player.
		/// </summary>
		public void AddPlayer(PlayerData player, TimelineData timeline, bool isSubstEmpty)
		{
			var info = new ItemInfo(player, timeline);

			bool isSubsted = false;

			if (isSubstEmpty)
			{
				for (int i = 0; i < itemInfoes_.Count; i++)
				{
					if (itemInfoes_[i].player == null)
					{
						itemInfoes_[i] = info;
						isSubsted = true;
						break;
					}
				}
			}

			if (!isSubsted)
			{
				itemInfoes_.Add(info);
			}

			SetupItemOrder();
		}
		
		/// <summary>
		/// Removes every row of that player, several if they had multiple timelines. No empty row
		/// is added back, and the order is already kept by removal.
		/// </summary>
		public void RemovePlayer(string playerID)
		{
			itemInfoes_.RemoveAll(info => null != info.player && info.player.PlayerID == playerID);
		}

		public List<PlayerData> GetPlayers()
		{
			return itemInfoes_.Where(info => null != info.player).Select(info => info.player).ToList();
		}
		
		public List<string> GetPlayerIDs()
		{
			return itemInfoes_.Where(info => null != info.player).Select(info => info.player.PlayerID).ToList();
		}
		
		/// <summary>
		/// Unlike GetPlayers, this keeps the null timelines of empty and add-slot rows, so its
		/// indices line up with the rows.
		/// </summary>
		public List<TimelineData> GetTimelines()
		{
			return itemInfoes_.Select(info => info.timeline).ToList();
		}

		/// <summary>
		/// Sorts by category, then by player name, then by player ID, both compared ordinally. A
		/// null player name or ID sorts before any non-null value. Ordinal comparison puts "Bob"
		/// before "alice", since 'B' (66) is less than 'a' (97). Subtracting categories cannot
		/// overflow with values from 0 to 99.
		/// </summary>
		private void SetupItemOrder()
		{
			itemInfoes_.Sort(
				delegate (ItemInfo info1, ItemInfo info2)
			{
				int compRet;

				// カテゴリで順番を決める.
				compRet = info1.category - info2.category;
				if (compRet != 0)
				{
					return compRet;
				}
				
				// プレイヤー名でソート.
				compRet = string.Compare((info1.player != null) ? info1.player.Name : null, (info2.player != null) ? info2.player.Name : null, StringComparison.Ordinal);
				if (compRet != 0)
				{
					return compRet;
				}

				// プレイヤーIDでソート.
				compRet = string.Compare((info1.player != null) ? info1.player.PlayerID : null,
					(info2.player != null) ? info2.player.PlayerID : null, StringComparison.Ordinal);
				if (compRet != 0)
				{
					return compRet;
				}

				return 0;
			}
			);
		}

		private void SetupDispInfo()
		{
			Vector2 headerDispSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 footerDispSize = HomeTab.GetSuitableDispSize();

			Vector2 followBannerDispSize = FollowBanner.GetSuitableDispSize();
			Vector2 followSearchDispSize = FollowSearch.GetSuitableDispSize();

			// 各モードの情報を取得.
			float addInfoHeight;

			// Follow, Follower and any unknown mode reserve the banner height; Edit and Timeline
			// reserve none; Search reserves the search bar height.
			switch (mode_)
			{
			case Mode.Follow:
			case Mode.Follower:
			default:
				{
					addInfoHeight = followBannerDispSize.y;
				}
				break;

			case Mode.Edit:
			case Mode.Timeline:
				{
					addInfoHeight = 0.0f;
				}
				break;
				
			case Mode.Search:
				{
					addInfoHeight = followSearchDispSize.y;
				}
				break;
			}

			// アイテムのサイズを元に、位置情報を取得.
			itemDispSize_ = ShopStockItem.GetSuitableDispSize();

			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			
			// Top edge of the row area, before the scroll shift is applied.
			itemDispBasePos_ = new Vector3(
				0.0f,
				400.0f +
				-(headerDispSize.y + addInfoHeight),
				SCRL_BAR_POS_Z + 0.225f
				);

			// スクロールの範囲を算出.
			float dispHeight = resolution.y / resolutionRatio - (headerDispSize.y + addInfoHeight + footerDispSize.y);
			float allItemHeight = itemDispSize_.y * itemInfoes_.Count;
		
			scrollLimitRect_ = Rect.MinMaxRect(
				0.0f,
				dispHeight - allItemHeight,
				0.0f,
				0.0f
				);

			// 全アイテムが一画面に収まる場合はスクロールしないように調整.
			if (scrollLimitRect_.yMin > 0.0f)
			{
				scrollLimitRect_.yMin = 0.0f;
			}

			// 座標設定範囲内に’scrollPos_’の値を丸める.
			if (scrollPos_.x < scrollLimitRect_.xMin)
			{
				scrollPos_.x = scrollLimitRect_.xMin;
			}
			else if (scrollPos_.x > scrollLimitRect_.xMax)
			{
				scrollPos_.x = scrollLimitRect_.xMax;
			}
			
			if (scrollPos_.y < scrollLimitRect_.yMin)
			{
				scrollPos_.y = scrollLimitRect_.yMin;
			}
			else if (scrollPos_.y > scrollLimitRect_.yMax)
			{
				scrollPos_.y = scrollLimitRect_.yMax;
			}
			
			// 基準位置を調整.
			itemDispBasePos_.x += -scrollPos_.x;
			itemDispBasePos_.y += -scrollPos_.y;
		}

		private void SetupDisp()
		{
			if (dispObj_ == null)
			{
				return;
			}

			// 表示するのに必要な情報をセットアップ.
			Transform trans = dispObj_.GetTransform();

			trans.localPosition  = pos_;
		}

		private void SetupScrollBarDisp()
		{
			UIWindowCtrl ctrl = scrCtrl_;

			if (ctrl == null)
			{
				return;
			}

			// スクロールバー表示の判定.
			bool isScrollBarDisp = scrollLimitRect_.yMin < 0.0f;

			// 表示設定.
			ctrl.SetEnable(true);
			ctrl.SetDisp(isDisp_ && isScrollBarDisp);

			if (isScrollBarDisp)
			{
				// ウインドウを生成.
				Vector2 headerDispSize = HomeNaviBar.GetSuitableDispSize();
				Vector2 footerDispSize = HomeTab.GetSuitableDispSize();

				Vector2 followBannerDispSize = FollowBanner.GetSuitableDispSize();
				Vector2 followSearchDispSize = FollowSearch.GetSuitableDispSize();

				// 各モードの情報を取得.
				float addInfoHeight;
				
				switch (mode_)
				{
				case Mode.Follow:
				case Mode.Follower:
				default:
					{
						addInfoHeight = followBannerDispSize.y;
					}
					break;
					
				case Mode.Edit:
				case Mode.Timeline:
					{
						addInfoHeight = 0.0f;
					}
					break;
					
				case Mode.Search:
					{
						addInfoHeight = followSearchDispSize.y;
					}
					break;
				}

				// テーブル全体の表示に何%必要かを算出.
				//
				// ※サイズ/位置は解像度基準で算出する必要があるので、
				//		ここだけ特別.
				Vector3 scrPos;
				Vector3 scrScale;
				Vector2 scrSize;
				
				Vector2 resolution = GameConst.GetResolution();
				float resolutionRatio = GameConst.GetResolutionRatio();
				float dpiRatio        = GameConst.GetDpiRatio();

				const float INFO_DISP_SIZE_ADD_X = 4.0f;

				// This margin is kept on each side of the bar, and it scales with dpi over
				// resolution ratio.
				float infoDispSizeAddX = INFO_DISP_SIZE_ADD_X / resolutionRatio * dpiRatio;

				float dispHeight    = resolution.y / resolutionRatio - (headerDispSize.y + addInfoHeight + footerDispSize.y + infoDispSizeAddX * 2);
				// This value is the bar's offset from the top of its track: the scrolled fraction
				// times (track length - bar length). Because dispHeight·(-yMin)/(dispHeight-yMin)
				// equals dispHeight - scrSize.y, scroll -100 in a range down to -200 with a 600
				// track gives 0.5 × 150 = 75. The division is safe because this code runs only
				// when yMin < 0.
				float totalItemRate = dispHeight * (scrollPos_.y / scrollLimitRect_.yMin) * (-scrollLimitRect_.yMin / (dispHeight - scrollLimitRect_.yMin));

				scrSize.x = 12.00f / resolutionRatio * dpiRatio;
				// The bar length is the track length times the visible fraction: 600·600/800 =
				// 450.
				scrSize.y = dispHeight * dispHeight / (dispHeight - scrollLimitRect_.yMin);
				
				// Places the bar against the right screen edge, inset by half its width plus the
				// margin.
				scrPos.x = resolution.x * 0.5f / resolutionRatio - (scrSize.x * 0.5f + infoDispSizeAddX);
				scrPos.y = 400.0f + (
					-(headerDispSize.y + addInfoHeight + infoDispSizeAddX + totalItemRate) - (scrSize.y * 0.5f)
					);
				scrPos.z = SCRL_BAR_POS_Z;
				scrScale = new Vector3(
					0.625f,
					0.625f,
					1.0f
				);
				// Dividing by the scale applied above leaves the final on-screen size unchanged:
				// 450 / 0.625 = 720, and 720 × 0.625 = 450.
				scrSize.x /= 0.625f;
				scrSize.y /= 0.625f;
				
				// ウィンドウに設定を行う.
				ctrl.SetPos(scrPos);
				ctrl.SetScale(scrScale);
				ctrl.SetSize(scrSize);
			}
		}

		/// <summary>
		/// Maps each pool slot to a row, places it, shows it only if it overlaps the visible band,
		/// runs its Update, and copies its button presses into the list's latched flags.
		/// </summary>
		private void SetupItemDisp()
		{
			if (items_ != null)
			{
				Vector2 headerDispSize = HomeNaviBar.GetSuitableDispSize();
				Vector2 footerDispSize = HomeTab.GetSuitableDispSize();

				Vector2 resolution = GameConst.GetResolution();
				float resolutionRatio = GameConst.GetResolutionRatio();

				// 一番最初に表示されるアイテムのインデックスを算出.
				int itemIndex = 0;

				// Counts the whole rows scrolled past. With rows of 80 and scroll -200, 200 → 120
				// → 40, giving itemIndex 2. A partial row does not count.
				float iterScrPosY = -scrollPos_.y;

				if (itemInfoes_.Count > 0)
				{
					while (true)
					{
						if (iterScrPosY <= 0.0f)
						{
							break;
						}

						if (iterScrPosY >= itemDispSize_.y)
						{
							iterScrPosY -= itemDispSize_.y;
							itemIndex ++;
						}
						else
						{
							break;
						}
					}
				}

				// 回転によって最初に表示されるべきインデックスを調整.
				int itemViewOffsetCount = 0;
				int itemViewOffsetIndex = 0;
				bool isViewOffset       = false;
	
				// Once two or more rows are scrolled past, slots at or below the offset index wrap
				// one pool-length further. This makes the 20 slots cover rows itemIndex-1 through
				// itemIndex+18. Example: itemIndex 5 gives count 0 and offset 3, so slots 0–3 show
				// rows 20–23 and slots 4–19 show rows 4–19.
				if (itemIndex >= ITEM_ROTATE_WITHHOLD_NUM)
				{
					itemViewOffsetCount = (itemIndex - ITEM_ROTATE_WITHHOLD_NUM) / ITEM_NUM;
					itemViewOffsetIndex = itemIndex - ITEM_ROTATE_WITHHOLD_NUM - (ITEM_NUM * itemViewOffsetCount);
					isViewOffset        = true;
				}
			
				// アイテムのセットアップ.
				for (int i = 0; i < ITEM_NUM; i ++)
				{
					if (items_[i] != null)
					{
						// 現在のリストアイテムのインデックスの算出.
						int curItemIndex = i;
					
						if (isViewOffset)
						{
							curItemIndex += (ITEM_NUM * (itemViewOffsetCount + ((i <= itemViewOffsetIndex) ? (1) : (0))));
						
							// Near the end of the list, a wrapped slot past the last row falls
							// back to the row it showed before; with 22 rows, slot 3 maps 23 → 3.
							if (curItemIndex >= itemInfoes_.Count)
							{
								curItemIndex -= ITEM_NUM;
							}
						}

						int stockItemIndex = -1;
						if (curItemIndex >= 0 && curItemIndex < itemInfoes_.Count)
						{
							int findSameNum = 0;

							// The scan stops when j equals curItemIndex, so a row in range maps to
							// itself; a row out of range leaves -1.
							for (int j = 0; j < itemInfoes_.Count; j ++)
							{
								if (findSameNum == curItemIndex)
								{
									stockItemIndex = j;
									break;
								}

								findSameNum ++;
							}
						}

						bool isStockValid = (stockItemIndex >= 0 && stockItemIndex < itemInfoes_.Count);

						// 表示情報を取得.
						float offsetY = 0.0f;
					
						if (isStockValid)
						{
							// Row k is centred at base - h/2 - h·k. A slot without a row stays at
							// the base and is hidden.
							offsetY = -(itemDispSize_.y * 0.5f);
							offsetY += -(itemDispSize_.y * curItemIndex);
						}

						Vector3 pos = itemDispBasePos_ +
							new Vector3(
								0.0f,
								offsetY,
								0.0f
								);

						// 表示すべきかを操作.
						bool isValidSpace = (
							(pos.y >= (((resolution.y / resolutionRatio) * -0.5f) + (footerDispSize.y + (itemDispSize_.y * -0.5f)))) &&
							(pos.y <= (((resolution.y / resolutionRatio) * 0.5f) + (-headerDispSize.y + (itemDispSize_.y * 0.5f)))));

						// Hidden slots are also made non-operable, so only visible rows can raise
						// presses.
						items_[i].SetDisp(isDisp_ && isStockValid && isValidSpace);
						items_[i].SetOperate(isOperate_ && isStockValid && isValidSpace);
						items_[i].SetHighlight(isStockValid && isValidSpace && (stockItemIndex == highlightItemIndex_));

						// 表示すべきアイテムであれば、そのアイテムの情報を取得.
						if (isStockValid && isValidSpace)
						{
							items_[i].SetPlayerData(itemInfoes_[stockItemIndex].player);
							items_[i].SetTimelineData(itemInfoes_[stockItemIndex].timeline);

							items_[i].SetButtonUse(itemInfoes_[stockItemIndex].isButtonUse);
							items_[i].SetButtonPosRatio(itemInfoes_[stockItemIndex].buttonPosRatio);
							items_[i].SetButtonSizeRatio(itemInfoes_[stockItemIndex].buttonSizeRatio);
							items_[i].SetButtonType(itemInfoes_[stockItemIndex].buttonType);
							items_[i].SetButtonText(itemInfoes_[stockItemIndex].buttonText);
						}
						else
						{
							items_[i].SetPlayerData(null);
							items_[i].SetTimelineData(null);

							items_[i].SetButtonUse(false);
							items_[i].SetButtonPosRatio(Vector2.zero);
							items_[i].SetButtonSizeRatio(Vector2.zero);
							items_[i].SetButtonType(GameConst.CommonButtonType.Affirmative);
							items_[i].SetButtonText(string.Empty);
						}

						// あとは指定された情報を使って表示を行う.
						items_[i].SetDispPos(pos);
						items_[i].SetDispSize(itemDispSize_);
						items_[i].SetDispRangeZ(-0.2f);

						items_[i].Update();

						// Each item flag is reset once it is copied, so every press is reported
						// once. If several slots fire in the same frame, the last slot in loop
						// order sets resultItemIndex_.
						if (items_[i].IsButtonDecide() == true)
						{
							items_[i].ResetButton();
							isDecide_          = true;
							resultItemIndex_   = stockItemIndex;
						}
						if (items_[i].IsIconButtonDecide() == true)
						{
							items_[i].ResetIconButton();
							isIconButtonDecide_ = true;
							resultItemIndex_    = stockItemIndex;
						}
						if (items_[i].IsAddButtonDecide() == true)
						{
							items_[i].ResetAddButton();
							isAddButtonDecide_ = true;
							resultItemIndex_   = stockItemIndex;
						}
					}
				}
			}
		}

		private void CreateTagParser()
		{
			parser_ = new TextTagParser();
			solritor.Debug.Assert(parser_ != null);
		}

		/// <summary>
		/// The parser is released before its reference is dropped; the null check makes a repeat
		/// call harmless.
		/// </summary>
		private void DestroyTagParser()
		{
			if (parser_ != null)
			{
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
