/*
 * Drives a three-level drill-down timeline screen with detail views for a player snapshot, an item
 * and an enemy, plus a dialog-driven flow for following the viewed player. Init builds one
 * TimelineList and one ScrollInfo per level along with the display objects and a dialog window,
 * and Term releases them in reverse. Several methods index the per-level arrays without null
 * checks, so they must run between those two calls. Each Update handles input on the current
 * level, eases the horizontal slide between levels, advances the follow dialog steps, pushes
 * visibility, position and scroll values into the lists and displays, and asks the server for more
 * top-level entries. Screen changes are requested through nextState_ and are only applied at the
 * end of Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using solritor;
using Debug = solritor.Debug;

namespace Pelrania
{
	public class TimelineScene {
		#region Member types
		
		/// <summary>
		/// Steps of the follow flow run by ProcFollow. Each step except IDLE and BUY_GOLD_EXECUTE
		/// has sub-step 0, which opens its dialog or sends its request, and sub-step 1, which waits
		/// for the result. ChangeFollowStep always resets the sub-step to 0.
		/// </summary>
		const int STEP_FOLLOW_IDLE = 0;
		const int STEP_FOLLOW_CONFIRM = 1;
		const int STEP_FOLLOW_BUY_GOLD_CONFIRM = 2;
		const int STEP_FOLLOW_BUY_GOLD_EXECUTE = 3;
		const int STEP_FOLLOW_ADD_SLOT_CONFIRM = 4;
		const int STEP_FOLLOW_ADD_SLOT_EXECUTE = 5;
		const int STEP_FOLLOW_ADD_SLOT_NOTIFY = 6;
		
		/// <summary>
		/// Exactly one view is active at a time, and the IsXxxViewing checks compare against it.
		/// Timeline is the first member, so it is also the default value of state_ before Init
		/// calls ChangeState.
		/// </summary>
		enum State
		{
			Timeline,
			Snapshot,
			ItemDetail,
			EnemyDetail,
		}

		const int LIST_LEVEL_MAX = 3;
		const int LIST_MOVE_TIME = 30;
		/// <summary>
		/// One list per drill-down level, with index 0 as the top level. scrollInfoes_ is indexed
		/// by the same level number.
		/// </summary>
		TimelineList[] lists_;
		TimelineSnapshotDisplay snapshot_;
		TimelineItemDisplay itemDisp_;
		TimelineEnemyDisplay enemyDisp_;
		DialogWindow dlgWin_;
		bool isDisp_;
		bool isOperate_;
		State state_;
		State nextState_;
		State prevState_;
		int followStep_;
		int followSubStep_;
		TimelineData rootTlData_;
		/// <summary>
		/// Item indexes picked at levels below the top, leading from rootTlData_ to the parent of
		/// the next list. Each list receives this pair through SetParentTimeline.
		/// </summary>
		List<int> descendIndexes_;
		/// <summary>
		/// The newest top-level entry seen last frame. When it changes, SetupListDisp jumps the top
		/// list back to its scroll start.
		/// </summary>
		TimelineData newestTlData_;
		/// <summary>
		/// The top-level entry count seen last frame. SetupListDisp uses it to shift the scroll
		/// position and highlight when the count grows.
		/// </summary>
		int prevTopTimelineNum_;
		bool isTimelineQuerying_;
		bool isSnapshotFollowSettable_;
		PlayerData selectPlayer_;
		EquipmentData selectEquip_;
		EnemyData selectEnemy_;
		string productID_;

		ScrollInfo[] scrollInfoes_;

		/// <summary>
		/// currentLevel_ is the level that takes input. dispLevel_ is the fractional level
		/// currently shown, which eases toward currentLevel_ during a slide.
		/// </summary>
		int currentLevel_;
		float dispLevel_;
		/// <summary>
		/// moveStep_ is 0 when idle and 1 while ProcMove eases dispLevel_ from moveStartLevel_ to
		/// moveEndLevel_. moveCount_ counts 60 Hz frames since StartMove.
		/// </summary>
		int moveStep_;
		float moveCount_;
		float moveStartLevel_;
		float moveEndLevel_;
		#endregion


		#region Public methods
		public TimelineScene() {
		}


		/// <summary>
		/// The order of the steps below matters: input and the follow flow may set nextState_, but
		/// SetupDisp runs before ChangeState. A state picked this frame therefore shows on screen
		/// from the next frame.
		/// </summary>
		public void Update() {
			// 操作受付できていたら、操作処理する
			if (isOperate_) {
				ProcOperate();
			}

			// 移動中なら、移動処理する
			ProcMove();

			ProcFollow();

			// Dispを設定する
			SetupDisp();

			// マニュアルポップアップを設定する
			SetupManualPopup();

			// Queryを進める
			ProcQuery();

			// Stateを切り替える
			if (nextState_ != state_) {
				ChangeState(nextState_);
			}
		}

		/// <summary>
		/// Must be called once before Update. The per-level scroll infos are created first because
		/// SetOperate and SetupDisp index them directly.
		/// </summary>
		public void Init()
		{
			// スクロール情報を作成して初期化
			scrollInfoes_ = new ScrollInfo[LIST_LEVEL_MAX];
			Debug.Assert(scrollInfoes_ != null);
			for (int i = 0; i < LIST_LEVEL_MAX; i++) {
				scrollInfoes_[i] = new ScrollInfo();
				Debug.Assert(scrollInfoes_[i] != null);
			}

			// リストを作成して初期化する
			lists_ = new TimelineList[LIST_LEVEL_MAX];
			Debug.Assert(lists_ != null);
			for (int i = 0; i < LIST_LEVEL_MAX; i++) {
				if (i == 0) {
					// Lists below the top receive the top-level list as a reference. Only level 0
					// shows date/time and uses player medals.
					lists_[i] = new TimelineList(i, null);
				} else {
					lists_[i] = new TimelineList(i, lists_[0]);
				}
				Debug.Assert(lists_[i] != null);
				lists_[i].SetParentTimeline(null, null);
				lists_[i].SetDateTimeDisp( (i == 0) );
				lists_[i].SetPlayerMedalUse( (i == 0) );
			}
			rootTlData_ = null;
			descendIndexes_ = new List<int>();
			newestTlData_ = null;
			prevTopTimelineNum_ = 0;
			isTimelineQuerying_ = false;
			CreateSnapshotDisplay();
			SetSnapshotFollowSettable(false);
			CreateItemDisplay();
			CreateEnemyDisplay();
			CreateDialogWindow();

			productID_ = null;

			// レベルを初期化
			SetCurrentLevel(0);
			SetDispLevel(0.0f);

			// 操作系を初期化
			SetUIEnable(false);
			// SetDisp runs here while state_ still holds its default Timeline value. The
			// ChangeState call below sets the same value explicitly.
			SetDisp(false);
			SetOperate(false);

			// 状態を初期化
			ChangeState(State.Timeline);
			nextState_ = state_;
			prevState_ = state_;
			SetupAndApplyScrollLimitAll();
			SetupDisp();
		}

		/// <summary>
		/// Releases the displays and dialog first, then the lists and scroll infos from the deepest
		/// level up. Fields are nulled so the null-checking setters become no-ops afterwards.
		/// </summary>
		public void Term()
		{
			DestroyDialogWindow();
			DestroyEnemyDisplay();
			DestroyItemDisplay();
			DestroySnapshotDisplay();
			newestTlData_ = null;
			descendIndexes_ = null;
			rootTlData_ = null;

			// リストを破棄する
			if (lists_ != null) {
				for (int i = LIST_LEVEL_MAX - 1; i >= 0; i--) {
					if (lists_[i] != null) {
						lists_[i].PreDestroy();
						lists_[i] = null;
					}
				}
				lists_ = null;
			}

			// スクロール情報を破棄する
			if (scrollInfoes_ != null) {
				for (int i = LIST_LEVEL_MAX - 1; i >= 0; i--) {
					if (scrollInfoes_[i] != null) {
						scrollInfoes_[i].PreDestroy();
						scrollInfoes_[i] = null;
					}
				}
				scrollInfoes_ = null;
			}
		}

		/// <summary>
		/// Enables UI only on the list at currentLevel_. The snapshot, item, enemy and dialog
		/// objects all get the flag unchanged.
		/// </summary>
		public void SetUIEnable(bool isUIEnable)
		{
			// 各リストのUI有効を設定する
			if (lists_ != null) {
				for (int i = 0; i < LIST_LEVEL_MAX; i++) {
					if (lists_[i] != null) {
						lists_[i].SetUIEnable((isUIEnable && i == currentLevel_));
					}
				}
			}
			if (snapshot_ != null) {
				snapshot_.SetUIEnable(isUIEnable);
			}
			if (itemDisp_ != null) {
				itemDisp_.SetUIEnable(isUIEnable);
			}
			if (enemyDisp_ != null) {
				enemyDisp_.SetUIEnable(isUIEnable);
			}
			if (dlgWin_ != null) {
				dlgWin_.SetUIEnable(isUIEnable);
			}
		}

		public void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}
		/// <summary>
		/// Lists are shown only at currentLevel_, and each detail display only while its state is
		/// active. The dialog window follows isDisp_ alone.
		/// </summary>
		public void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;
			if (lists_ != null) {
				for (int i = 0; i < LIST_LEVEL_MAX; i++) {
					if (lists_[i] != null) {
						lists_[i].SetDisp((isDisp_ && i == currentLevel_), isImmediately);
					}
				}
			}
			if (snapshot_ != null) {
				snapshot_.SetDisp((isDisp_ && IsSnapshotViewing()), isImmediately);
			}
			if (itemDisp_ != null) {
				itemDisp_.SetDisp((isDisp_ && IsItemDetailViewing()), isImmediately);
			}
			if (enemyDisp_ != null) {
				enemyDisp_.SetDisp((isDisp_ && IsEnemyDetailViewing()), isImmediately);
			}
			if (dlgWin_ != null) {
				dlgWin_.SetDisp(isDisp_, isImmediately);
			}
		}

		/// <summary>
		/// Turning operation off resets touch state on every level, so a drag in progress does not
		/// carry over. This indexes scrollInfoes_ without a null check, so it needs Init to have
		/// run.
		/// </summary>
		public void SetOperate(bool isOperate)
		{
			isOperate_ = isOperate;

			// 操作不可状態に移った場合
			if (!isOperate) {
				// スクロール情報のタッチ状態を初期化する
				for (int i = 0; i < LIST_LEVEL_MAX; i++) {
					scrollInfoes_[i].ResetTouchState();
				}
			}
		}

		public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
		{
			// While a follow step is in progress, RETURN only cancels the three confirm dialogs.
			// During purchase, slot-add execution and the notify step it is ignored.
			if (id == HomeNaviBar.BTN_ID.RETURN) {
				// 追加フォローの進行中の場合
				if (followStep_ != STEP_FOLLOW_IDLE) {
					// 一部のステップで戻る操作に対応する
					switch (followStep_) {
						case STEP_FOLLOW_CONFIRM:
						case STEP_FOLLOW_BUY_GOLD_CONFIRM:
						case STEP_FOLLOW_ADD_SLOT_CONFIRM:
							// ダイアログをキャンセルする
							dlgWin_.CancelDialog();
							ChangeFollowStep(STEP_FOLLOW_IDLE);
							break;
					}
				// 通常の場合
				} else {
					switch (state_) {
						// タイムラインの場合
						case State.Timeline:
							// 最上段でなければ、一つ上の段へ戻る
							if (currentLevel_ > 0) {
								currentLevel_ = currentLevel_ - 1;
								StartMove(currentLevel_);

								// 新しく記録する親タイムラインの先祖インデックスを用意する
								if (currentLevel_ > 0) {
									// Keeps currentLevel_ - 1 indexes. For example, going back
									// from level 2 to 1 with one stored index gives RemoveRange(0,
									// 1), which empties the list. Going back to level 0 leaves the
									// list as it is, because the next top-level pick clears it.
									int destroyNum = descendIndexes_.Count;
									if (destroyNum > currentLevel_ - 1) {
										descendIndexes_.RemoveRange(
											currentLevel_ - 1,
											destroyNum - (currentLevel_ - 1)
										);
									}
								}
							}
							break;
						// スナップショット、敵詳細の場合
						case State.Snapshot:
						case State.EnemyDetail:
							nextState_ = State.Timeline;
							break;
						// アイテム詳細の場合
						case State.ItemDetail:
							// prevState_ is recorded whenever ItemDetail is entered. RETURN
							// therefore goes back to whichever of Timeline or Snapshot opened it.
							nextState_ = prevState_;
							break;
					}
				}
			}
			else if (id == HomeNaviBar.BTN_ID.FOLLOW) {
				ChangeFollowStep(STEP_FOLLOW_CONFIRM);
			}
		}

		public void DoRefreshAvatarModel()
		{
			if (snapshot_ != null) {
				snapshot_.Refresh();
			}
		}

		//! 何かのリストの最上位段のタイムラインを表示中かどうか
		public bool IsTopLevel()
		{
			return (currentLevel_ == 0);
		}

		public void SetSnapshotFollowSettable(bool isFollowSettable)
		{
			isSnapshotFollowSettable_ = isFollowSettable;
		}
		public bool IsSnapshotFollowSettable()
		{
			return isSnapshotFollowSettable_;
		}
		public bool IsSnapshotPlayerFollowing()
		{
			if (IsSnapshotViewing() && selectPlayer_ != null) {
				string playerID = selectPlayer_.PlayerID;
				if ( !String.IsNullOrEmpty(playerID) &&
					FollowData.Follow.IsContainedInMyFollowings(playerID) )
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// True only when a snapshot is shown, the follow flow is idle, the local player ID is
		/// valid, and the viewed player is neither the local player nor already in the follow or
		/// follow-subject lists.
		/// </summary>
		public bool IsSnapshotPlayerFollowable()
		{
			// 自分がフォローしていないプレイヤーを観ているか
			if (IsSnapshotViewing() &&
				IsSnapshotFollowSettable() &&
				selectPlayer_ != null)
			{
				string playerID = selectPlayer_.PlayerID;
				if (GameSave.IsPlayerIDValid() && !String.IsNullOrEmpty(playerID) &&
					playerID != GameSave.PlayerID &&
					!FollowData.Follow.IsContainedInMyFollowSubjects(playerID) &&
					!FollowData.Follow.IsContainedInMyFollowings(playerID) )
				{
					return true;
				}
			}
			return false;
		}
		public void FollowSnapshotPlayer()
		{
			if (IsSnapshotViewing() && selectPlayer_ != null) {
				string playerID = selectPlayer_.PlayerID;
				if ( !String.IsNullOrEmpty(playerID) ) {
					FollowData.Follow.FollowPlayer(playerID);
				}
			}
		}
		#endregion


		#region Non-public methods
		//! 操作を処理する
		void ProcOperate()
		{
			// タイムライン表示中
			if (IsTimelineViewing()) {
				// タイムラインを行毎にスクロールする
				UpdateScroll(currentLevel_);
			}

			// スクロール可能範囲を再設定する
			SetupAndApplyScrollLimit(currentLevel_);

			if (lists_ != null) {
				TimelineList list = lists_[currentLevel_];

				// タイムラインを決定した場合
				if (list.IsDecide()) {
					list.ResetDecide();
					TimelineData tlData = list.GetResultItemTimeline();
					if (tlData != null) {
						SoundManager.Play("KET01", null, 0.0f);
						int itemIndex = list.GetResultItemIndex();
						list.SetHighlightItemIndex(itemIndex);

						// 子供イベントをサーバーに問い合わせる
						if (currentLevel_ < 2 &&
							tlData.SubEventNum > 0)
						{
							// 次の段のリスト
							TimelineList nextList = lists_[currentLevel_ + 1];

							// 最上段の場合
							if (currentLevel_ == 0) {
								// ダンジョンイベントから探す
								IDictionary ev = GameSave.SearchDungeonEventByKey(tlData.Key);
								// ダンジョンイベントにあった場合
								if (ev != null) {
									// イベントからタイムラインに読み込む
									TimelineDataHelper.ParseEventToTimeline(tlData, ev, 0);
									TimelineDataHelper.CompleteReceiveTimelines(tlData);
								// なかった場合
								} else {
									// 関連イベントを要求する
									if (tlData.SubEventNum == 1 &&
										tlData.SubEvents[0].EventType == TimelineEventType.None)
									{
										NetRequest requestSubEvent = NetRequestFactory.BuildGetSubEventsRequest(
											GameSave.PlayerID,
											tlData.Key,
											true
										);
										requestSubEvent.Block = true;
										// The callback converts the timeline back into an event
										// dictionary, replaces or adds its subEvents entry with
										// the server list, and parses it back into tlData. The
										// drill-down below does not wait for this callback.
										requestSubEvent.Callback += delegate(IDictionary<string, object> response) {
											if (response.ContainsKey("subEvents") &&
												response["subEvents"] != null)
											{
												IList events = response["subEvents"] as IList;
												if (events != null) {
													ev = new Dictionary<string, object>();
													TimelineDataHelper.ParseTimelineToEvent(ev, tlData, 0);
													if (ev.Contains("subEvents")) {
														ev["subEvents"] = events;
													} else {
														ev.Add("subEvents", events);
													}
													TimelineDataHelper.ParseEventToTimeline(tlData, ev, 0);
													TimelineDataHelper.CompleteReceiveTimelines(tlData);
												}
											}
										};
										NetServiceLocator.GetService().SendRequest(requestSubEvent);
									}
								}

								rootTlData_ = tlData;
								descendIndexes_.Clear();
							}
							// 二段目以降の場合
							else {
								// Runs after rootTlData_ has been set by an earlier top-level
								// pick. The chosen index is appended before the next list compares
								// its parent.
								descendIndexes_.Add(itemIndex);
							}

							// 次の段限定で、親タイムラインが異なっていた場合
							if (!nextList.IsParentTimelineEqual(rootTlData_, descendIndexes_)) {
								// 次の段のスクロールをリセットする
								scrollInfoes_[(currentLevel_ + 1)].Clear();

								// 次の段以下のタイムラインが選択されている場合を解除しておく
								for (int i = (currentLevel_ + 1); i < LIST_LEVEL_MAX; i++) {
									lists_[i].ResetHighlightItemIndex();
								}
							}

							// 次の段の親タイムラインなどを設定する
							nextList.SetParentTimeline(rootTlData_, descendIndexes_);

							// 次の段のリストへ移動する
							currentLevel_ = (currentLevel_ + 1);
							StartMove(currentLevel_);
						}
						
						// タイムラインに完了済みクエストをセットする
						QuestDataHelper.SetupCompletedQuestsForTimeline(tlData);
					}
				}

				// アイコンのボタンを決定している場合
				if (list.IsIconButtonDecide()) {
					list.ResetIconButtonDecide();
					TimelineData tlData = list.GetResultItemTimeline();
					if (tlData != null) {
						SoundManager.Play("KET01", null, 0.0f);
						PlayerData playerData = list.GetResultButtonPlayerData();
						string itemID = list.GetResultButtonItemID();
						// プレイヤーボタンの場合
						if (playerData != null) {
							selectPlayer_ = playerData;
							nextState_ = State.Snapshot;
						// 装備・重ね着注入・素材ボタンの場合
						} else if (ConsumableItemData.IsValidID(itemID) ||
									IngredientItemData.IsValidID(itemID))
						{
							selectEquip_ = new EquipmentData(
								itemID,
								String.Empty
							);
							selectEquip_.CompleteProperty();
							prevState_ = state_;
							nextState_ = State.ItemDetail;
						// ボスボタンの場合
						} else if (EnemyData.IsValidID(itemID)) {
							selectEnemy_ = new EnemyData(itemID);
							nextState_ = State.EnemyDetail;
						}
					}
				}
			}
		}

		//! 追加フォローの処理を行う
		void ProcFollow()
		{
			// 進行に合わせて処理を行う
			switch (followStep_) {
				// 待機の場合
				case STEP_FOLLOW_IDLE:
					break;

				// 追加確認の場合
				case STEP_FOLLOW_CONFIRM:
					switch (followSubStep_) {
						// 開始の場合
						case 0:
							FollowUty.StartFollowConfirmDialog(
								dlgWin_,
								selectPlayer_
							);
							ChangeFollowSubStep(followSubStep_ + 1);
							break;
						// 確認終了を待つ場合
						case 1:
							// On OK with a full following list, the flow moves to the slot-add
							// offer. With a free slot, it follows the player at once and returns
							// to idle.
							if (dlgWin_.IsDialogEnd()) {
								// OK を選んでいた場合
								if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
									// フォロー枠がいっぱいの場合
									if (FollowData.Follow.IsMyFollowingSlotFull()) {
										ChangeFollowStep(STEP_FOLLOW_ADD_SLOT_CONFIRM);
									}
									// フォロー枠に空きがある場合
									else {
										FollowSnapshotPlayer();
										ChangeFollowStep(STEP_FOLLOW_IDLE);
									}
								// Cancel を選んでいた場合
								} else {
									ChangeFollowStep(STEP_FOLLOW_IDLE);
								}
							}
							break;
					}
					break;

				// フォロー枠拡大のゴールド購入確認の場合
				case STEP_FOLLOW_BUY_GOLD_CONFIRM:
					switch (followSubStep_) {
						// 開始の場合
						case 0:
							List<string> prodIDs =
								BillingServiceLocator.GetService().GetProductList();
							// When the billing service lists no products, a warning is logged and
							// the flow restarts at the follow confirmation instead of opening the
							// purchase dialog.
							if (prodIDs != null && prodIDs.Count > 0) {
								FollowUty.StartBuyGoldConfirmDialog(dlgWin_);
								ChangeFollowSubStep(followSubStep_ + 1);
							} else {
								Debug.Warning("TimelineScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
								// 追加フォローを最初からやり直す
								ChangeFollowStep(STEP_FOLLOW_CONFIRM);
							}
							break;
						// 確認終了を待つ場合
						case 1:
							if (dlgWin_.IsDialogEnd()) {
								// An empty product ID means the user backed out of the purchase
								// dialog.
								productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);
								// 購入を選んでいた場合
								if (!String.IsNullOrEmpty(productID_)) {
									ChangeFollowStep(STEP_FOLLOW_BUY_GOLD_EXECUTE);
								// 戻る場合
								} else {
									// フォローの確認ダイアログに戻る
									ChangeFollowStep(STEP_FOLLOW_CONFIRM);
								}
							}
							break;
					}
					break;

				// フォロー枠拡大のゴールド購入を実行する場合
				case STEP_FOLLOW_BUY_GOLD_EXECUTE:
					// 購入を実行する
					BillingServiceLocator.GetService().Purchase(productID_);
					ChangeFollowStep(STEP_FOLLOW_CONFIRM);
					break;

				// フォロー枠拡大の確認の場合
				case STEP_FOLLOW_ADD_SLOT_CONFIRM:
					switch (followSubStep_) {
						// 開始の場合
						case 0:
							FollowUty.StartAddSlotConfirmDialog(dlgWin_);
							ChangeFollowSubStep(followSubStep_ + 1);
							break;
						// 確認終了を待つ場合
						case 1:
							if (dlgWin_.IsDialogEnd()) {
								// OK を選んでいた場合
								if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
									// Gold of at least 100 lets the flow request the slot
									// increase. Less gold leads to the gold purchase offer.
									if (InventoryData.Inventory.Gold >= 100)
									{
										ChangeFollowStep(STEP_FOLLOW_ADD_SLOT_EXECUTE);
									} else {
										ChangeFollowStep(STEP_FOLLOW_BUY_GOLD_CONFIRM);
									}
								// Cancel を選んでいた場合
								} else {
									// 追加確認の確認ダイアログに戻る
									ChangeFollowStep(STEP_FOLLOW_CONFIRM);
								}
							}
							break;
					}
					break;

				// フォロー枠拡大を実行する場合
				case STEP_FOLLOW_ADD_SLOT_EXECUTE:
					switch (followSubStep_) {
						// 開始の場合
						case 0:
							NetRequest request =
								NetRequestFactory.BuildAddFollowSlotsRequest(
									GameSave.PlayerID,
									5
								);
							request.Block = true;
							// The callback copies the returned slot size and gold into the shared
							// data when present, then rebuilds the follow scene's lists. The
							// current sequence must be a TownSeqObj, because the cast throws
							// otherwise. Success moves to NOTIFY, and an error goes back to the
							// follow confirmation.
							request.Callback += delegate(IDictionary<string, object> response) {
								if (response.ContainsKey("size") &&
									response["size"] != null)
								{
									FollowData.Follow.MaxFollowingSlots =
										Convert.ToInt32(response["size"].ToString());
								}
								if (response.ContainsKey("gold") &&
									response["gold"] != null)
								{
									InventoryData.Inventory.Gold =
										Convert.ToInt32(response["gold"].ToString());
								}
								
								// 自分のフォローリストを作り直す
								TownSeqObj townSeq =
									(TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
								townSeq.GetFollowScene().RemakeAllMyFollowList();
								
								ChangeFollowStep(STEP_FOLLOW_ADD_SLOT_NOTIFY);
							};
							request.ErrorCallback += delegate(IDictionary<string, object> response) {
								ChangeFollowStep(STEP_FOLLOW_CONFIRM);
							};
							NetServiceLocator.GetService().SendRequest(request);
							ChangeFollowSubStep(followSubStep_ + 1);
							break;
						// 完了待ちの場合
						case 1:
							break;
					}
					break;

				// フォロー枠拡大を通知する場合
				case STEP_FOLLOW_ADD_SLOT_NOTIFY:
					switch (followSubStep_) {
						// 開始の場合
						case 0:
							FollowUty.StartAddSlotNotifyDialog(dlgWin_);
							ChangeFollowSubStep(followSubStep_ + 1);
							break;
						// 確認終了を待つ場合
						case 1:
							if (dlgWin_.IsDialogEnd()) {
								// フォローの確認ダイアログに戻る
								ChangeFollowStep(STEP_FOLLOW_CONFIRM);
							}
							break;
					}
					break;
			}

			// Runs every frame, so following from the snapshot is only offered while no follow
			// step is active.
			SetSnapshotFollowSettable((followStep_ == STEP_FOLLOW_IDLE));
		}
		
		/// <summary>
		/// Pages in more top-level entries while the top list is shown and the server has more. A
		/// request goes out when the scroll y is at least minus five item heights; with 100-unit
		/// items, that means y of -500 or above. For example, with 40 entries held, it asks for
		/// start 40 and num 20.
		/// </summary>
		void ProcQuery()
		{
			if (currentLevel_ == 0) {
				TimelineContainer recv = TimelineMng.GetInstance().ReceiveTimelines;

				// 未取得分がまだあるか
				if (!recv.IsTimelineMax()) {
					// スクロールの下が見えそうな位置にいるか
					Vector2 scrollPos = lists_[currentLevel_].GetScrollPos();
					float bottom = scrollPos.y;
					Vector2 tlSize = TimelineItem.GetSuitableDispSize();
					if (bottom >= -tlSize.y * 5.0f) {
						// 取得中でなければ
						if (!isTimelineQuerying_) {
							// プレイヤーIDとタイムライン取得数を指定して、取得開始
							int start = TimelineMng.GetInstance().ReceiveTimelines.GetTimelineNum();
							int num = 20;
							Debug.Print("タイムライン取得(続き) start:" + start + " num:" + num);
							NetRequest request = NetRequestFactory.BuildGetTimelineRequest(GameSave.PlayerID, start, num, false);
							request.Callback += delegate(IDictionary<string, object> data) {
								TimelineDataHelper.ParseTimeline(data, start, num);
								TimelineDataHelper.CompleteReceiveTimelines();
								
								scrollInfoes_[0].ResetTouchState();
								// The flag is only cleared in this success callback. Until then,
								// no further page is requested.
								isTimelineQuerying_ = false;
							};
							NetServiceLocator.GetService().SendRequest(request);
							isTimelineQuerying_ = true;
						}
					}
				}
			}
		}

		//! 移動処理を行う
		void ProcMove()
		{
			switch (moveStep_) {
				case 0:
				break;

				case 1:
				// イーズ速度の移動
				dispLevel_ = (moveStartLevel_ +
								(moveEndLevel_ - moveStartLevel_) *
								Mathf.Sin(Mathf.PI / 2.0f * moveCount_ / LIST_MOVE_TIME));
				// 終点に達した場合
				if (moveCount_ >= LIST_MOVE_TIME) {
					dispLevel_ = moveEndLevel_;
					moveStep_ = 0;
				}
				break;
			}
			moveCount_ += 60.0f * Time.deltaTime;
		}

		//! 移動処理を開始する
		void StartMove(int targetLevelIndex)
		{
			moveStartLevel_ = dispLevel_;
			moveEndLevel_ = (float)targetLevelIndex;
			moveCount_ = 0.0f;
			moveStep_ = 1;
		}

		//! 指定の段のスクロール状況を更新
		void UpdateScroll(int levelIndex)
		{
			Debug.Assert(levelIndex >= 0 && levelIndex < LIST_LEVEL_MAX);
			
			ScrollInfo info = scrollInfoes_[levelIndex];

			// スクロールを操作する
			info.Update();
		}

		//! 全ての段のスクロールの移動先情報を設定して適用する
		void SetupAndApplyScrollLimitAll() {
			for (int i = 0; i < LIST_LEVEL_MAX; i++) {
				SetupAndApplyScrollLimit(i);
			}
		}

		//! 指定の段のスクロールの移動先情報を設定して適用する
		void SetupAndApplyScrollLimit(int levelIndex) {
			SetupScrollLimit(levelIndex);
			ApplyScrollLimit(levelIndex);
		}

		//! 指定の段のスクロールの移動先情報を設定する
		void SetupScrollLimit(int levelIndex) {
			Debug.Assert(levelIndex >= 0 && levelIndex < LIST_LEVEL_MAX);

			ScrollInfo info = scrollInfoes_[levelIndex];

			// スクロールの移動先情報を設定する
			if (lists_ != null && lists_[levelIndex] != null) {
				info.SetScrollLimit(lists_[levelIndex].GetScrollLimitRect());
			}
		}
		
		//! 指定の段のスクロールの移動先情報を適用する
		void ApplyScrollLimit(int levelIndex)
		{
			Debug.Assert(levelIndex >= 0 && levelIndex < LIST_LEVEL_MAX);
			
			ScrollInfo info = scrollInfoes_[levelIndex];
			
			// スクロールの移動先情報を適用する
			info.ApplyScrollLimit();
		}

		//! 現在の段をセットする
		void SetCurrentLevel(int levelIndex)
		{
			Debug.Assert(levelIndex >= 0 && levelIndex < LIST_LEVEL_MAX);

			currentLevel_ = levelIndex;
		}

		//! 現在の段を取得する
		int GetCurrentLevel()
		{
			return currentLevel_;
		}

		//! 表示の段をセットする
		void SetDispLevel(float levelIndex)
		{
			Debug.Assert(levelIndex >= 0.0f && levelIndex <= (float)(LIST_LEVEL_MAX - 1));

			dispLevel_ = levelIndex;
		}

		//! 表示の段を取得する
		float GetDispLevel()
		{
			return dispLevel_;
		}

		//! 表示を設定
		void SetupDisp()
		{
			SetupListDisp();
			SetupSnapshotDisplayDisp();
			SetupItemDisplayDisp();
			SetupEnemyDisplayDisp();
		}

		//! マニュアルポップアップを設定する
		void SetupManualPopup()
		{
			string itemID = null;
			Vector3 manualPos = Vector3.zero;
			if (isDisp_) {
				if (snapshot_ != null && IsSnapshotViewing()) {
					itemID = snapshot_.GetManualItemID();
					manualPos = snapshot_.GetManualPos();
				}
				if (itemDisp_ != null && IsItemDetailViewing()) {
					itemID = itemDisp_.GetManualItemID();
					manualPos = itemDisp_.GetManualPos();
				}
				if (enemyDisp_ != null && IsEnemyDetailViewing()) {
					itemID = enemyDisp_.GetManualItemID();
					manualPos = enemyDisp_.GetManualPos();
				}
			}

			TownSeqObj townSeq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			townSeq.GetHomeScene().GetManualPopup().SetItemID(itemID);
			townSeq.GetHomeScene().GetManualPopup().SetPos(manualPos);
		}

		//! リストの表示を設定する
		void SetupListDisp()
		{
			if (lists_ != null) {
				var tlSize = TimelineList.GetSuitableDispSize();
				for (int i = 0; i < LIST_LEVEL_MAX; i++) {
					if (lists_[i] != null) {
						// スクロールが終わっていたら、ボタンをリセットする
						if (scrollInfoes_[i].IsScrollDone()) {
							lists_[i].ResetAllButton();
						}
						bool isDisp;
						if (dispLevel_ == currentLevel_) {
							// When settled, only the current level is shown. While sliding, every
							// level within one step of dispLevel_ is shown, so both the outgoing
							// and the incoming list are visible.
							isDisp = (isDisp_ && IsTimelineViewing() && i == dispLevel_);
						} else {
							isDisp = (isDisp_ && IsTimelineViewing() && i >= dispLevel_ - 1.0f && i <= dispLevel_ + 1.0f);
						}
						bool isOpe = (isOperate_ && IsTimelineViewing());
						lists_[i].SetDisp(isDisp);
						lists_[i].SetOperate(isOpe);
						// Lists sit side by side, each one list width apart. At dispLevel_ 0.5,
						// list 0 is at -0.5 widths and list 1 at +0.5 widths.
						lists_[i].SetPos(new Vector3(tlSize.x * (i - dispLevel_), 0.0f, 0.0f));
						lists_[i].SetScrollPos(scrollInfoes_[i].GetScrollPos());
						// リストの情報を更新する
						lists_[i].UpdateInfo();
						// 第一段のリストの場合
						if (i == 0) {
							TimelineData newestData = lists_[i].GetNewestTimeline();
							int tlNum = lists_[i].GetTimelineNum();
							int highlightItemIndex = lists_[i].GetHighlightItemIndex();
							// 最新タイムラインが変化していた場合
							if (newestData != null && newestData != newestTlData_) {
								Rect scrollLimitRect = lists_[i].GetScrollLimitRect();
								Vector2 jumpPos = new Vector2(0.0f, scrollLimitRect.yMin);
								scrollInfoes_[i].Clear();
								scrollInfoes_[i].SetScrollPos(jumpPos);
								SetupAndApplyScrollLimit(i);
								lists_[i].SetScrollPos(scrollInfoes_[i].GetScrollPos());
								lists_[i].UpdateInfo();
								newestTlData_ = newestData;
							}
							// 最上位タイムラインが増加していた場合
							else if (tlNum != prevTopTimelineNum_) {
								Vector2 scrollPos = scrollInfoes_[i].GetScrollPos();
								scrollPos.y += -TimelineItem.GetSuitableDispSize().y * (float)(tlNum - prevTopTimelineNum_);
								scrollInfoes_[i].SetScrollPos(scrollPos);
								SetupAndApplyScrollLimit(i);
								lists_[i].SetScrollPos(scrollInfoes_[i].GetScrollPos());
								if (highlightItemIndex >= 0) {
									lists_[i].SetHighlightItemIndex(highlightItemIndex + (tlNum - prevTopTimelineNum_));
								}
								lists_[i].UpdateInfo();
								prevTopTimelineNum_ = tlNum;
							}
						}

						lists_[i].UpdateDisp();
					}
				}
			}
		}

		//! スナップショット表示を作成する
		void CreateSnapshotDisplay()
		{
			// スナップショット表示を廃棄する
			DestroySnapshotDisplay();

			// 作成を試みる
			snapshot_ = new TimelineSnapshotDisplay();
			Debug.Assert(snapshot_ != null);
		}

		//! スナップショット表示を廃棄する
		void DestroySnapshotDisplay()
		{
			if (snapshot_ != null) {
				snapshot_.PreDestroy();
				snapshot_ = null;
			}
		}

		//! スナップショット表示の表示に関する事項を設定する
		void SetupSnapshotDisplayDisp()
		{
			if (snapshot_ != null) {
				snapshot_.SetDisp(isDisp_ && IsSnapshotViewing());
				snapshot_.SetOperate(isOperate_ && IsSnapshotViewing());
				snapshot_.SetPlayerData(selectPlayer_);

				// 一時的な表示状態を更新する
				snapshot_.Update();
				// Checks the three button IDs in order and handles only the first one decided this
				// frame. A decided button on a snapshot that allows equipment changes is reset and
				// otherwise ignored.
				for (int i = 0; i < 3; i++) {
					// 決定している場合
					if (snapshot_.IsButtonDecide((TimelineSnapshotDisplay.BTN_ID)i)) {
						snapshot_.ResetAllButton();
						PlayerEquipSlot equipSlot = snapshot_.GetButtonEquipSlot((TimelineSnapshotDisplay.BTN_ID)i);
						// 装備を変更できる表示の場合
						if (snapshot_.IsEquipChangable()) {
							// 何もしない
						// 装備を変更できない表示の場合
						} else {
							SoundManager.Play("KET01", null, 0.0f);
							if (selectPlayer_ != null) {
								// Only an equipped item with a non-empty ID opens the item detail.
								// The current state is remembered so RETURN can come back to the
								// snapshot.
								EquipmentData equip = selectPlayer_.GetEquip(equipSlot);
								if (equip != null && !String.IsNullOrEmpty(equip.EquipmentID)) {
									selectEquip_ = equip;
									prevState_ = state_;
									nextState_ = State.ItemDetail;
								}
							}
						}
						break;
					}
				}
			}
		}

		//! アイテム詳細表示を作成する
		void CreateItemDisplay()
		{
			// アイテム詳細表示を廃棄する
			DestroyItemDisplay();

			// 作成を試みる
			itemDisp_ = new TimelineItemDisplay();
			Debug.Assert(itemDisp_ != null);
			itemDisp_.SetMode(TimelineItemDisplay.Mode.Normal);
		}

		//! アイテム詳細表示を廃棄する
		void DestroyItemDisplay()
		{
			if (itemDisp_ != null) {
				itemDisp_.PreDestroy();
				itemDisp_ = null;
			}
		}

		//! アイテム詳細表示の表示に関する事項を設定する
		void SetupItemDisplayDisp()
		{
			if (itemDisp_ != null) {
				itemDisp_.SetDisp(isDisp_ && IsItemDetailViewing());
				itemDisp_.SetOperate(isOperate_ && IsItemDetailViewing());
				itemDisp_.SetEquipmentData(selectEquip_);

				// 一時的な表示状態を更新する
				itemDisp_.Update();

				// 進行中・完了済クエストを設定しておく
				QuestDataHelper.SetupCompletedQuestsForItemDetail(itemDisp_);
			}
		}
		
		//! 敵詳細表示を作成する
		void CreateEnemyDisplay()
		{
			// 敵詳細表示を廃棄する
			DestroyEnemyDisplay();

			// 作成を試みる
			enemyDisp_ = new TimelineEnemyDisplay();
			Debug.Assert(enemyDisp_ != null);
		}

		//! 敵詳細表示を廃棄する
		void DestroyEnemyDisplay()
		{
			if (enemyDisp_ != null) {
				enemyDisp_.PreDestroy();
				enemyDisp_ = null;
			}
		}

		//! 敵詳細表示の表示に関する事項を設定する
		void SetupEnemyDisplayDisp()
		{
			if (enemyDisp_ != null) {
				enemyDisp_.SetDisp(isDisp_ && IsEnemyDetailViewing());
				enemyDisp_.SetOperate(isOperate_ && IsEnemyDetailViewing());
				enemyDisp_.SetEnemyData(selectEnemy_);
				
				// 一時的な表示状態を更新する
				enemyDisp_.Update();
				
				// 進行中・完了済クエストを設定しておく
				QuestDataHelper.SetupCompletedQuestsForEnemyDetail(enemyDisp_);
			}
		}

		//! ダイアログウィンドウを作成する
		void CreateDialogWindow()
		{
			DestroyDialogWindow();
			
			dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow(0, String.Empty);
			Debug.Assert(dlgWin_ != null);
		}

		//! ダイアログウィンドウを廃棄する
		void DestroyDialogWindow()
		{
			if (dlgWin_ != null) {
				DialogWindowMng.GetInstance().DestroyDialogWindow(dlgWin_);
				dlgWin_ = null;
			}
		}

		//! ダイアログウィンドウの表示に関する事項を設定する
		void SetupDialogWindowDisp()
		{
			if (dlgWin_ != null) {
				dlgWin_.SetDisp(isDisp_);
			}
		}

		//! 状態の変更を行う
		void ChangeState(State state)
		{
			state_ = state;
		}

		//! 進行を変更する
		void ChangeFollowStep(int followStep)
		{
			followStep_ = followStep;
			followSubStep_ = 0;
		}

		//! サブ進行を変更する
		void ChangeFollowSubStep(int followSubStep)
		{
			followSubStep_ = followSubStep;
		}

		//! タイムラインを見ているかどうか
		public bool IsTimelineViewing()
		{
			return (state_ == State.Timeline);
		}

		//! プレイヤースナップショットを見ているかどうか
		public bool IsSnapshotViewing()
		{
			return (state_ == State.Snapshot);
		}

		//! アイテム詳細を見ているかどうか
		public bool IsItemDetailViewing()
		{
			return (state_ == State.ItemDetail);
		}

		//! アイテム詳細で装備詳細を見ているかどうか
		public bool IsItemDetailEquipmentViewing()
		{
			return (IsItemDetailViewing() &&
					selectEquip_ != null &&
					selectEquip_.IsValidID());
		}
		
		//! 敵詳細を見ているかどうか
		public bool IsEnemyDetailViewing()
		{
			return (state_ == State.EnemyDetail);
		}
		#endregion
	}
}
