/*
 * Shows a scrollable list of timeline entries using a fixed pool of ITEM_NUM TimelineItem objects
 * and one scroll bar window. Update runs UpdateInfo first, which collects, filters and date-sorts
 * the entries, sizes the view and clamps the scroll. It then runs UpdateDisp, which places the
 * root, sizes the scroll bar and maps each pool slot to a data row. Entries come from an external
 * container if one is set, otherwise from a parent timeline walked by descendant indexes,
 * otherwise from the received timelines of TimelineMng. Button presses seen while items update are
 * latched into decide flags and result indexes, which callers read and then reset. The constructor
 * creates the GameObject, window, items and parser, and PreDestroy releases them.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;
using System;

namespace Pelrania
{
	//=========================================================================
	// Pelrania.TimelineList 
	//		タイムラインリスト.
	//-------------------------------------------------------------------------
	public class TimelineList
	{
		// スクロールバーのシステム内部Z位置.
		private const float SCRL_BAR_POS_Z = -10.9f;

		// タイムラインのアイテムの最大数.
		private const int ITEM_NUM = 20;

		// 表示オブジェクト.
		private solritor.DispObject dispObj_;

		// タイムラインのアイテム.
		private TimelineItem[] items_;

		// 親タイムラインデータ.
		private TimelineData parentTimeline_;

		// 子孫インデックスリスト.
		private List<int> descendIndexes_;

		// 外部タイムラインコンテナ.
		private TimelineContainer extTimelines_;

		// 外部タイムラインのプレイヤーID.
		private string extTimelinePlayerID_;

		// 表示タイムラインリスト.
		private List<TimelineData> itemTimelines_;

		// 作業用タイムラインリスト.
		private List<TimelineData> workTimelines_;

		// スタンプ送信パーツ用タイムライン.
		private TimelineData sendStampTimeline_;

		// スタンプ送信ボタンテキスト.
		private string sendStampButtonText_;

		// 時刻表示状態.
		private bool isDateTimeDisp_;

		// プレイヤーのメダル使用状態.
		private bool isPlayerMedalUse_;

		// 表示.
		private bool isDisp_;

		// 操作.
		private bool isOperate_;

		// 位置.
		private Vector3 pos_;

		// スクロール位置.
		private Vector2 scrollPos_;

		// スクロール限界矩形.
		private Rect scrollLimitRect_;

		// 要素の数
		private int itemElemNum_;

		// 表示アイテム数.
		private int itemDispNum_;

		// 表示アイテム基準位置.
		private Vector3 itemDispBasePos_;

		// 表示アイテムサイズ.
		private Vector2 itemDispSize_;

		// ウィンドウ情報リスト.
		private static UIWindowBuildInfo[] g_winInfoList = new UIWindowBuildInfo[] {
			new UIWindowBuildInfo("WinTLSB",
				Vector3.zero, Vector2.zero, GameConst.CommonScrollBarUvs, false,
				"common/scroll_bar_01", String.Empty),
		};

		// トータルインデックス.
		private static int totalIndex_ = 0;

		// 変更したウィンドウ名.
		private string winModifiedName_;

		// スクロールバーコントロール.
		private UIWindowCtrl scrCtrl_;

		// テキストタグパーサー.
		private TextTagParser parser_;

		// 状態翻訳用.
		private bool isDecide_;
		/// <summary>
		/// Once set in SetupItemDisp, these flags stay true until the matching Reset method is
		/// called. resultButtonIndex_ is a pool slot from 0 to ITEM_NUM-1, while resultItemIndex_
		/// is a row index into itemTimelines_.
		/// </summary>
		private bool isIconButtonDecide_;
		private bool isAddButtonDecide_;
		private int resultButtonIndex_;
		private int resultItemIndex_;
		/// <summary>
		/// A value of -1 means no highlight. SetupItemDisp compares this against the data row
		/// index, not the pool slot, so the highlight follows the row while it scrolls.
		/// </summary>
		private int highlightItemIndex_;

		//=====================================================================
		// 操作.
		//=====================================================================

		//---------------------------------------------------------------------
		// 初期化.
		public TimelineList(int levelIndex, TimelineList shareList)
		{
			Init( levelIndex, shareList );
		}

		//---------------------------------------------------------------------
		// 開放前処理.
		public void PreDestroy()
		{
			Term();
		}

		//---------------------------------------------------------------------
		// 更新.
		public void Update()
		{
			// The order matters because the display steps read itemDispSize_, itemDispBasePos_,
			// itemElemNum_ and the clamped scrollPos_, which UpdateInfo computes.
			UpdateInfo();
			UpdateDisp();
		}

		// 情報更新.
		public void UpdateInfo()
		{
			SetupItemInfo();
			SetupDispInfo();
		}

		// 表示更新.
		public void UpdateDisp()
		{
			SetupDisp();
			SetupScrollBarDisp();
			SetupItemDisp();
		}
		//---------------------------------------------------------------------

		//=====================================================================
		// 設定.
		//=====================================================================

		// 親タイムラインデータを設定する.
		public void SetParentTimeline(TimelineData parentTimeline, List<int> descendIndexes=null)
		{
			parentTimeline_ = parentTimeline;

			// The indexes are copied into the list this object owns, so later changes to the
			// caller's list do not move the walk done in SetupItemInfo.
			descendIndexes_.Clear();
			if (descendIndexes != null)
			{
				descendIndexes_.AddRange(descendIndexes);
			}
		}

		// 親タイムラインデータを取得する.
		public TimelineData GetParentTimeline()
		{
			return parentTimeline_;
		}

		// 親タイムラインデータが等しいかを取得する.
		public bool IsParentTimelineEqual(TimelineData parentTimeline, List<int> descendIndexes=null)
		{
			// Two lists match only when they have the same length and the same values in the same
			// order. A null argument matches only an empty stored list.
			if (parentTimeline != parentTimeline_)
			{
				return false;
			}

			if (descendIndexes != null)
			{
				if (descendIndexes.Count != descendIndexes_.Count)
				{
					return false;
				}
				for (int i = 0; i < descendIndexes.Count; ++i)
				{
					if (descendIndexes[i] != descendIndexes_[i])
					{
						return false;
					}
				}
			}
			else
			{
				if (descendIndexes_.Count > 0)
				{
					return false;
				}
			}

			return true;
		}

		// タイムラインデータを設定する(外部).
		public void SetTimelines(TimelineContainer timelines, string playerID)
		{
			extTimelines_ = timelines;
			extTimelinePlayerID_ = playerID;
			TimelineDataHelper.CompleteReceiveTimelines(timelines);
		}

		// タイムラインデータを取得する(外部).
		public TimelineContainer GetTimelines()
		{
			return extTimelines_;
		}

		// 時刻表示状態を設定する.
		public void SetDateTimeDisp(bool isDisp)
		{
			isDateTimeDisp_ = isDisp;
		}

		// 時刻表示中かを取得する.
		public bool IsDateTimeDisp()
		{
			return isDateTimeDisp_;
		}

		// プレイヤーのメダル使用を設定する.
		public void SetPlayerMedalUse(bool isUse)
		{
			isPlayerMedalUse_ = isUse;
		}

		// プレイヤーのメダル使用状態を取得する.
		public bool IsPlayerMedalUse()
		{
			return isPlayerMedalUse_;
		}

		// UIの有効状態を設定する.
		public void SetUIEnable(bool isUIEnable)
		{
			// The null checks let these setters run safely before Init has created the controls or
			// after Term has cleared them.
			if (scrCtrl_ != null)
			{
				scrCtrl_.SetEnable(isUIEnable);
			}
			if (items_ != null)
			{
				for (int i = 0; i < ITEM_NUM; ++i)
				{
					if (items_[i] != null)
					{
						items_[i].SetUIEnable(isUIEnable);
					}
				}
			}
		}

		// 表示状態を設定する.
		public void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}
		public void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;
			if (scrCtrl_ != null)
			{
				scrCtrl_.SetDisp(isDisp_, isImmediately);
			}
			if (items_ != null)
			{
				for (int i = 0; i < ITEM_NUM; ++i)
				{
					if (items_[i] != null)
					{
						items_[i].SetDisp(isDisp_, isImmediately);
					}
				}
			}
		}

		// 表示中かを取得する.
		public bool IsDisp()
		{
			return isDisp_;
		}

		// 操作中かを設定する.
		public void SetOperate(bool isOperate)
		{
			isOperate_ = isOperate;
		}

		// 操作中かを取得する.
		public bool IsOperate()
		{
			return isOperate_;
		}

		// 位置を設定する.
		public void SetPos(Vector3 pos)
		{
			pos_ = pos;
		}

		// スクロール位置を設定する.
		public void SetScrollPos(Vector2 scrollPos)
		{
			scrollPos_ = scrollPos;
		}

		// スクロール位置を取得する.
		public Vector2 GetScrollPos()
		{
			return scrollPos_;
		}

		// スクロール限界矩形を取得する.
		public Rect GetScrollLimitRect()
		{
			return scrollLimitRect_;
		}
		//---------------------------------------------------------------------

		//---------------------------------------------------------------------
		// 適当な表示サイズを取得する.
		public static Vector2 GetSuitableDispSize()
		{
			// The width is the resolution divided by the resolution ratio. The height is reduced
			// by the nav bar and tab bar heights. For example, 1080x1920 at ratio 1.5 gives 720 by
			// 1280 minus both bar heights.
			Vector2 navSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 tabSize = HomeTab.GetSuitableDispSize();
			Vector2 s;
			float u = GameConst.GetResolutionRatio();
			s.x = GameConst.GetResolution().x / u;
			s.y = GameConst.GetResolution().y / u - (navSize.y + tabSize.y);
			return s;
		}
		//---------------------------------------------------------------------

		//---------------------------------------------------------------------
		// ボタン状態リセット
		public void ResetAllButton()
		{
			if (items_ != null)
			{
				for (int i = 0; i < ITEM_NUM; ++i)
				{
					if (items_[i] != null)
					{
						items_[i].ResetAllButton();
					}
				}
			}
		}

		// 決定されたかを取得する.
		public bool IsDecide()
		{
			return isDecide_;
		}

		// 決定状態をリセットする.
		public void ResetDecide()
		{
			isDecide_ = false;
		}

		// アイコンボタンが決定されたかを取得する.
		public bool IsIconButtonDecide()
		{
			return isIconButtonDecide_;
		}

		// アイコンボタンの決定状態をリセットする.
		public void ResetIconButtonDecide()
		{
			isIconButtonDecide_ = false;
		}

		// 追加ボタンが決定されたかを取得する.
		public bool IsAddButtonDecide()
		{
			return isAddButtonDecide_;
		}

		// 追加ボタンの決定状態をリセットする.
		public void ResetAddButtonDecide()
		{
			isAddButtonDecide_ = false;
		}

		// 決定結果のボタンインデックスを取得する.
		public int GetResultButtonIndex()
		{
			return resultButtonIndex_;
		}

		// 決定結果のアイテムインデックスを取得する.
		public int GetResultItemIndex()
		{
			return resultItemIndex_;
		}

		// 決定結果のボタンのプレイヤーデータを取得する.
		public PlayerData GetResultButtonPlayerData()
		{
			// The slot shows a different row after the next SetupItemDisp once scrolling moves, so
			// this should be read before the next Update.
			if (items_ != null && resultButtonIndex_ >= 0 && resultButtonIndex_ < ITEM_NUM)
			{
				return items_[resultButtonIndex_].GetIconPlayerData();
			}
			return null;
		}

		// 決定結果のボタンのアイテムIDを取得する.
		public string GetResultButtonItemID()
		{
			if (items_ != null && resultButtonIndex_ >= 0 && resultButtonIndex_ < ITEM_NUM)
			{
				return items_[resultButtonIndex_].GetIconItemID();
			}
			return null;
		}

		// 決定結果のアイテムのタイムラインデータを取得する.
		public TimelineData GetResultItemTimeline()
		{
			// The index is checked against itemElemNum_ from the last SetupItemInfo, so it stays
			// valid only until the list is rebuilt.
			if (itemTimelines_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_)
			{
				return itemTimelines_[resultItemIndex_];
			}
			return null;
		}

		// リスト内の一番古いタイムラインデータを取得する.
		public TimelineData GetOldestTimeline()
		{
			// itemTimelines_ is sorted by ascending Date ticks, so index 0 is the oldest entry.
			// The send-stamp entry carries DateTime.MaxValue, so when it is present it is the
			// newest.
			if (itemTimelines_ != null && itemElemNum_ > 0)
			{
				return itemTimelines_[0];
			}
			return null;
		}

		// リスト内の一番新しいタイムラインデータを取得する.
		public TimelineData GetNewestTimeline()
		{
			if (itemTimelines_ != null && itemElemNum_ > 0)
			{
				return itemTimelines_[itemElemNum_ - 1];
			}
			return null;
		}

		// タイムラインの数を取得する.
		public int GetTimelineNum()
		{
			return itemElemNum_;
		}

		// ハイライトを表示するアイテムのインデックスを設定する.
		public void SetHighlightItemIndex(int itemIndex)
		{
			highlightItemIndex_ = itemIndex;
		}

		// ハイライトを表示するアイテムのインデックスをリセットする.
		public void ResetHighlightItemIndex()
		{
			highlightItemIndex_ = -1;
		}

		// ハイライトを表示するアイテムのインデックスを取得する.
		public int GetHighlightItemIndex()
		{
			return highlightItemIndex_;
		}
		//---------------------------------------------------------------------

		//---------------------------------------------------------------------

		// 初期化.
		private void Init(int levelIndex, TimelineList shareList)
		{
			// The static counter gives every instance a unique window name even when two lists
			// share a levelIndex. The GameObject and the items use levelIndex itself.
			int levelIndex_ = totalIndex_++;

			dispObj_ = new solritor.DispObject();
			solritor.Debug.Assert(dispObj_ != null);

			GameObject gobj = new GameObject("TimelineList_" + levelIndex);
			solritor.Debug.Assert(gobj != null);

			dispObj_.SetGameObject(gobj);
			dispObj_.SetTransform(gobj.transform);

			// スクロールバー(別レベル).
			winModifiedName_ = g_winInfoList[0].name_ + "_" + levelIndex_;
			// The static template is cloned so that renaming it, and setting its share name, does
			// not change the template other instances clone later.
			UIWindowBuildInfo wbinfo = g_winInfoList[0].Clone();
			wbinfo.name_ = winModifiedName_;
			if (shareList != null)
			{
				wbinfo.shareName_ = shareList.winModifiedName_;
			}
			UIMng.GetInstance().AddWindow(wbinfo);
			// If the search finds nothing, scrCtrl_ stays null and every scroll bar step is
			// skipped.
			scrCtrl_ = (UIWindowCtrl)UIMng.GetInstance().
					SearchControlByName(winModifiedName_);
			if (scrCtrl_ != null)
			{
				scrCtrl_.SetParentGameObject(gobj);
			}

			// アイテム.
			items_ = new TimelineItem[ITEM_NUM];
			solritor.Debug.Assert(items_ != null);
			for (int i = 0; i < ITEM_NUM; ++i)
			{
				// Slot 0 is built with a null last argument, and every later slot receives
				// items_[0] there.
				if (i == 0)
				{
					items_[i] = new TimelineItem(levelIndex, i, gobj, null);
				}
				else
				{
					items_[i] = new TimelineItem(levelIndex, i, gobj, items_[0]);
				}
				solritor.Debug.Assert(items_[i] != null);
				items_[i].SetMode(TimelineItem.Mode.Timeline);
			}

			// テキストタグパーサー.
			CreateTagParser();

			// 親タイムラインデータ.
			parentTimeline_ = null;

			// 子孫インデックスリスト.
			descendIndexes_ = new List<int>();

			// 外部タイムラインコンテナ.
			extTimelines_ = null;

			// 外部タイムラインのプレイヤーID.
			extTimelinePlayerID_ = null;

			// 表示タイムラインリスト.
			itemTimelines_ = new List<TimelineData>();

			// 作業用タイムラインリスト.
			workTimelines_ = new List<TimelineData>();

			// スタンプ送信パーツ用タイムライン.
			sendStampTimeline_ = null;

			// スタンプ送信ボタンテキスト.
			sendStampButtonText_ = TextMng.GetTextObj("MES_Follow_Menu_SendStamp").GetDispText(0);

			// 時刻表示状態.
			isDateTimeDisp_ = false;

			// プレイヤーのメダル使用状態.
			isPlayerMedalUse_ = false;

			// 表示.
			isDisp_ = true;

			// 操作.
			isOperate_ = true;

			// 位置.
			pos_ = Vector3.zero;

			// スクロール位置.
			scrollPos_ = Vector2.zero;

			// スクロール限界矩形.
			scrollLimitRect_ = Rect.MinMaxRect(0.0f, 0.0f, 0.0f, 0.0f);

			// 要素の数.
			itemElemNum_ = 0;

			// 表示アイテム数.
			itemDispNum_ = 0;

			// 表示アイテム基準位置.
			itemDispBasePos_ = Vector3.zero;

			// 表示アイテムサイズ.
			itemDispSize_ = Vector2.zero;

			// 状態翻訳用.
			isDecide_ = false;
			isIconButtonDecide_ = false;
			isAddButtonDecide_ = false;
			resultButtonIndex_ = 0;
			resultItemIndex_ = 0;
			// Every decide flag starts cleared and both result indexes start at slot and row 0. A
			// highlight value of -1 means no row is highlighted.
			highlightItemIndex_ = -1;
		}

		// 解放.
		private void Term()
		{
			// After Term the lists are null, so calling Update again would throw on
			// itemTimelines_.Clear.
			parentTimeline_ = null;
			descendIndexes_ = null;

			extTimelines_ = null;

			itemTimelines_ = null;
			workTimelines_ = null;

			if (sendStampTimeline_ != null)
			{
				sendStampTimeline_.PreDestroy();
				sendStampTimeline_ = null;
			}

			// テキストタグパーサー.
			DestroyTagParser();

			if (items_ != null)
			{
				for (int i = 0; i < ITEM_NUM; ++i)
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
				// The scroll bar is detached from the root GameObject before its control is
				// deleted and before the root is destroyed below.
				scrCtrl_.SetParentGameObject(null);
			}

			// スクロールバー.
			if (scrCtrl_ != null)
			{
				UIMng.GetInstance().DeleteControl(scrCtrl_);
				scrCtrl_ = null;
			}

			if (dispObj_ != null)
			{
				GameObject gobj = dispObj_.GetGameObject();
				if (gobj != null)
				{
					// Unity's Object.Destroy is deferred to the end of the frame. The reference is
					// cleared now so this object no longer touches the GameObject.
					UnityEngine.Object.Destroy(gobj);
					dispObj_.SetGameObject(null);
				}
				dispObj_ = null;
			}
		}

		// アイテムの情報を設定する.
		private void SetupItemInfo()
		{
			if (extTimelines_ != null)
			{
				int num = extTimelines_.GetTimelineNum();

				itemTimelines_.Clear();

				workTimelines_.Clear();
				for (int i = 0; i < num; ++i)
				{
					TimelineData tdata = extTimelines_.GetTimeline(i);
					// Null entries and entries whose EventType is None are dropped. SetupItemDisp
					// gives None-typed data the send-stamp button layout instead of a normal row.
					if (tdata != null && tdata.EventType != TimelineEventType.None)
					{
						// フォロー時の不具合回避.
						workTimelines_.Add(tdata);
					}
				}
				// フォロー中、且つ、フォロワー（フォローバック）なら.
				if (string.IsNullOrEmpty(extTimelinePlayerID_) == false)
				{
					// The stamp entry is added only when that player is both followed and a
					// follower. It is created once and reused, with its PlayerID retargeted when
					// the player changes. Its Date of DateTime.MaxValue sorts it last.
					if (FollowData.Follow.
							IsContainedInMyFollowings(extTimelinePlayerID_) &&
							FollowData.Follow.
							IsContainedInMyFollowers(extTimelinePlayerID_))
					{
						if (sendStampTimeline_ == null)
						{
							TimelineData tdata = new TimelineData();
							tdata.PlayerID = extTimelinePlayerID_;
							tdata.Date = DateTime.MaxValue;
							sendStampTimeline_ = tdata;
						}
						else if (sendStampTimeline_.PlayerID !=
								extTimelinePlayerID_)
						{
							sendStampTimeline_.PlayerID =
								extTimelinePlayerID_;
						}
						workTimelines_.Add(sendStampTimeline_);
					}
				}
				// 日時昇順に並び変える.
				itemTimelines_.AddRange(
						workTimelines_.OrderBy(tl => tl.Date.Ticks).ToList<TimelineData>());
				// LINQ OrderBy is a stable sort, so entries with equal ticks keep their collection
				// order. The work list is emptied so it holds nothing between frames.
				workTimelines_.Clear();

				itemElemNum_ = itemTimelines_.Count;
			}
			else if (parentTimeline_ != null)
			{
				// Each descendant index steps one level down through SubEvents. For example, [2,
				// 0] reaches parent.SubEvents[2].SubEvents[0]. A missing array or an out-of-range
				// index makes tdata null, which leaves the list empty.
				TimelineData tdata = parentTimeline_;

				if (descendIndexes_ != null)
				{
					foreach (int index in descendIndexes_)
					{
						if (tdata == null)
						{
							break;
						}
						if (tdata.SubEvents != null &&
								index >= 0 && index < tdata.SubEvents.Length)
						{
							tdata = tdata.SubEvents[index];
						}
						else
						{
							tdata = null;
						}
					}
				}

				itemTimelines_.Clear();

				workTimelines_.Clear();
				if (tdata != null)
				{
					// SubEventNum and SubEvents.Length are both checked, so the loop stops at
					// whichever is smaller.
					int num = tdata.SubEventNum;
					for (int i = 0; i < num; ++i)
					{
						if (tdata.SubEvents == null)
						{
							break;
						}
						if (i >= tdata.SubEvents.Length)
						{
							break;
						}
						if (tdata.SubEvents[i] != null &&
								tdata.SubEvents[i].EventType != TimelineEventType.None)
						{
							// フォロー時の不具合回避.
							workTimelines_.Add(tdata.SubEvents[i]);
						}
					}
				}

				// 日時昇順に並び変える.
				itemTimelines_.AddRange(
						workTimelines_.OrderBy(tl => tl.Date.Ticks).ToList<TimelineData>());
				workTimelines_.Clear();

				itemElemNum_ = itemTimelines_.Count;
			}
			else
			{
				// This path never adds a send-stamp entry. Only the external-container branch
				// does.
				TimelineContainer timelines =
						TimelineMng.GetInstance().ReceiveTimelines;
				int num = timelines.GetTimelineNum();

				itemTimelines_.Clear();

				workTimelines_.Clear();
				for (int i = 0; i < num; ++i)
				{
					// フォロー時の不具合回避.
					if (timelines.GetTimeline(i) != null &&
							timelines.GetTimeline(i).EventType !=
							TimelineEventType.None)
					{
						workTimelines_.Add(timelines.GetTimeline(i));
					}
				}
				// 日時昇順に並び変える.
				itemTimelines_.AddRange(
						workTimelines_.OrderBy(tl => tl.Date.Ticks).ToList<TimelineData>());
				workTimelines_.Clear();
				
				itemElemNum_ = itemTimelines_.Count;
			}
		}

		// 表示の情報を設定する.
		private void SetupDispInfo()
		{
			Vector2 navSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 tabSize = HomeTab.GetSuitableDispSize();

			itemDispSize_ = TimelineItem.GetSuitableDispSize();

			// 表示数を求める.
			float u = GameConst.GetResolutionRatio();
			float resY = GameConst.GetResolution().y / u -
					(navSize.y + tabSize.y);
			// The row count is rounded up so a partly visible row is still drawn. For example,
			// resY 1000 and row height 150 gives 6 with a remainder of 100, so 7 rows. The count
			// is capped at ITEM_NUM because only that many slots exist.
			itemDispNum_ = (int)(resY / itemDispSize_.y);
			if (resY - itemDispSize_.y * itemDispNum_ > 0.0f)
			{
				++itemDispNum_;
			}
			if (itemDispNum_ > ITEM_NUM)
			{
				itemDispNum_ = ITEM_NUM;
			}

			// 現在の最初のアイテムからの位置.
			itemDispBasePos_ = new Vector3(0.0f, 400.0f - navSize.y, -10.0f);

			// スクロール制限.
			scrollLimitRect_ = Rect.MinMaxRect(
					0.0f,
					resY - itemDispSize_.y * itemElemNum_,
					0.0f, 0.0f);
			// yMin is the visible height minus the content height. For example, 1000 - 150*10 =
			// -500, so scroll y ranges over [-500, 0]. A short list gives a positive value, which
			// is clamped to 0 so it cannot scroll.
			if (scrollLimitRect_.yMin > 0.0f)
			{
				scrollLimitRect_.yMin = 0.0f;
			}
			// xMin and xMax are both 0, so the horizontal scroll is always forced to 0.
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
			// The base is moved against the scroll. A scroll y of -500 raises the base by 500,
			// which moves the rows up the screen.
			itemDispBasePos_.x += -scrollPos_.x;
			itemDispBasePos_.y += -scrollPos_.y;
		}

		// 表示内容を設定する.
		private void SetupDisp()
		{
			if (dispObj_ == null)
			{
				return;
			}

			Transform trans = dispObj_.GetTransform();
			trans.localPosition = pos_;
		}

		// スクロールバー表示内容を設定する.
		private void SetupScrollBarDisp()
		{
			UIWindowCtrl wc = scrCtrl_;
			if (wc == null)
			{
				return;
			}

			// The bar is shown and accepts input only when the content overflows the view, which
			// is when yMin is below 0.
			bool isEnable = scrollLimitRect_.yMin < 0.0f;

			wc.SetEnable(true);
			wc.SetDisp(isDisp_ && isEnable);
			wc.SetInput(isOperate_ && isEnable);
			if (isEnable)
			{
				Vector2 navSize = HomeNaviBar.GetSuitableDispSize();
				Vector2 tabSize = HomeTab.GetSuitableDispSize();

				float u = GameConst.GetResolutionRatio();
				float dpiRatio = GameConst.GetDpiRatio();

				float barMarginY = 4.0f / u * dpiRatio;

				float resY = GameConst.GetResolution().y / u -
						(navSize.y + tabSize.y) - barMarginY * 2.0f;
				// The term scrollPos_.y / yMin is the scrolled fraction, from 0 to 1. The thumb
				// can travel resY*L/(resY+L), where L = -yMin. For example, resY 900 and L 900
				// give a travel of 450, so half-scrolled puts the thumb at 225.
				float basePosY = resY * (scrollPos_.y / scrollLimitRect_.yMin) *
						(-scrollLimitRect_.yMin / ((float)resY + -scrollLimitRect_.yMin));
				Vector2 size;
				size.x = 12.0f / u * dpiRatio;
				// The thumb length is resY times the visible share of the content. For example,
				// resY 900 and L 900 give 900*900/1800 = 450.
				size.y = (resY * resY) / ((float)resY + -scrollLimitRect_.yMin);

				Vector3 pos;
				pos.x = GameConst.GetResolution().x * 0.5f / u -
						(size.x * 0.5f + barMarginY);
				pos.y = 400.0f - (navSize.y + barMarginY + basePosY) - size.y * 0.5f;
				pos.z = SCRL_BAR_POS_Z;

				// The size is divided by the 0.625 scale so that the drawn size, after scaling,
				// matches the size computed above.
				Vector3 scale = new Vector3(0.625f, 0.625f, 1.0f);
				size.x /= scale.x;
				size.y /= scale.y;

				wc.SetPos(pos);
				wc.SetScale(scale);
				wc.SetSize(size);
			}
		}

		// アイテムの表示内容を設定する.
		private void SetupItemDisp()
		{
			if (items_ != null)
			{
				Vector2 navSize = HomeNaviBar.GetSuitableDispSize();
				Vector2 tabSize = HomeTab.GetSuitableDispSize();
				Vector2 resSize = GameConst.GetResolution();

				// 現在表示位置.
				float u = GameConst.GetResolutionRatio();
				// This is the first data row at the top of the view. For example, scroll y -500
				// with row height 150 gives 3.
				int baseIndex = (int)(-scrollPos_.y / itemDispSize_.y);

				// ループ表示.
				int loopBase = 0;
				int loopMargin = 0;
				bool isLoop = false;
				// With baseIndex at least 2, slots are recycled in cycles of ITEM_NUM. For
				// example, baseIndex 25 gives loopBase 1 and loopMargin 3. Slots 0 to 3 then map
				// to rows 40 to 43, and slots 4 to 19 map to rows 24 to 39. Any row past the end
				// drops back by ITEM_NUM.
				if (baseIndex >= 2)
				{
					loopBase = (baseIndex - 2) / ITEM_NUM;
					loopMargin = (baseIndex - 2) - ITEM_NUM * loopBase;
					isLoop = true;
				}
	
				// 送信可判定.
				bool isSendable = DateTimeManager.IsSendableStamp();

				for (int i = 0; i < ITEM_NUM; ++i)
				{
					if (items_[i] != null)
					{
						int j = i;
						if (isLoop)
						{
							j = j + ITEM_NUM * (loopBase + (i <= loopMargin ? 1 : 0));
							if (j >= itemElemNum_)
							{
								j -= ITEM_NUM;
							}
						}

						// 状態変更判定.
						bool isValidIndex = (j >= 0 && j < itemElemNum_);

						// 位置.
						Vector3 dispPos = itemDispBasePos_ +
								new Vector3(0.0f, itemDispSize_.y *
								-(0.5f + j), 0.0f);

						// 範囲外判定.
						bool isOutArea = (dispPos.y >=
								resSize.y / u * -0.5f +
								tabSize.y + itemDispSize_.y * -0.5f &&
								dispPos.y <=
								resSize.y / u * 0.5f +
								-navSize.y + itemDispSize_.y * 0.5f);
	
						// 表示データ.
						TimelineData dispData =
							isDisp_ && isValidIndex && isOutArea ?
							itemTimelines_[j] : null;

						// isOutArea is true when the row centre lies between the tab bar and the
						// nav bar, widened by half a row at each end. Slots outside that band are
						// hidden and receive null data.
						items_[i].SetDisp(isDisp_ && isOutArea);
						items_[i].SetOperate(isOperate_ &&
								isValidIndex && isOutArea);
						items_[i].SetHighlight(isDisp_ &&
								isValidIndex && isOutArea &&
								j == highlightItemIndex_);
						items_[i].SetTimelineData(dispData);
						items_[i].SetDateTimeDisp(isDateTimeDisp_);

						// プレイヤーのメダル使用設定.
						items_[i].SetPlayerMedalUse(isPlayerMedalUse_);

						// ボタンの制御はイベントタイプの判定に依存しないように.
						if (dispData != null &&
								dispData.EventType == TimelineEventType.None)
						{
							items_[i].SetButtonUse(true);
							items_[i].SetButtonOperate(isSendable);
							items_[i].SetButtonPosRatio(Vector2.zero);
							items_[i].SetButtonSizeRatio(new Vector2(0.5f, 0.46f));
							items_[i].SetButtonType(GameConst.CommonButtonType.Affirmative);
							if (isSendable)
							{
								items_[i].SetButtonText(sendStampButtonText_);
							}
							else
							{
								parser_.SetPresetText(0, TimelineDataHelper.GetTimeLeftString( DateTimeManager.GetSendStampForbidEndDateTime() ) );
								items_[i].SetButtonText(parser_.ParseText(TextMng.GetTextObj("MES_Follow_Menu_TimeLeft").GetDispText(0)));
							}
						}
						else
						{
							// Every other row has its button hidden and cleared, so a recycled
							// slot does not keep a previous row's stamp button.
							items_[i].SetButtonUse(false);
							items_[i].SetButtonOperate(false);
							items_[i].SetButtonPosRatio(Vector2.zero);
							items_[i].SetButtonSizeRatio(Vector2.zero);
							items_[i].SetButtonType(GameConst.CommonButtonType.Affirmative);
							items_[i].SetButtonText(string.Empty);
						}

						// 表示位置.
						items_[i].SetDispPos(dispPos);
						items_[i].SetDispSize(itemDispSize_);
						items_[i].SetDispRangeZ(-0.8f);
						// The item is updated after all of its settings are applied, so any press
						// it reports belongs to the row just assigned. If several slots report a
						// press in one frame, the last slot's indexes win. Resetting the item's
						// button makes each press latch only once.
						items_[i].Update();
						// 状態翻訳.
						if (items_[i].IsButtonDecide())
						{
							items_[i].ResetButton();
							isDecide_ = true;
							resultButtonIndex_ = i;
							resultItemIndex_ = j;
						}
						if (items_[i].IsIconButtonDecide())
						{
							items_[i].ResetIconButton();
							isIconButtonDecide_ = true;
							resultButtonIndex_ = i;
							resultItemIndex_ = j;

						}
						if (items_[i].IsAddButtonDecide())
						{
							items_[i].ResetAddButton();
							isAddButtonDecide_ = true;
							resultButtonIndex_ = i;
							resultItemIndex_ = j;
						}
					}
				}
			}
		}

		// テキストタグパーサー.
		private void CreateTagParser()
		{
			parser_ = new TextTagParser();
			// The parser is used only to fill the time-left button text in SetupItemDisp.
			solritor.Debug.Assert(parser_ != null);
		}

		private void DestroyTagParser()
		{
			if (parser_ != null)
			{
				// The parser is released through its own PreDestroy before the reference is
				// dropped.
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
