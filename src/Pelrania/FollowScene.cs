/*
 * Runs the follow screens: the follow, follower, edit and search lists, a three-level sliding
 * timeline with stamp sending, and snapshot, item and enemy detail views, with one State value
 * choosing which view is shown and operable. Each Update call advances scroll input, runs the step
 * machine for the current state and the follow-registration machine, lets every view turn taps
 * into a requested nextState_, then applies that request at the end of the frame. Navigation
 * history is a list of FollowStockContext pages indexed by contextIndex_: TransToNew drops any
 * forward pages and pushes a new one, and Return steps back through TransToPrev. The pages share
 * the list views, so a page clears and refills the views it binds whenever it is created or
 * restored. Init must run before Update or the setters, and Term releases everything in reverse
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// フォロー関連画面を処理するクラスです。
	/// </summary>
	public class FollowScene
	{
		/// <summary>
		/// 状態の列挙型です。
		/// </summary>
		private enum State
		{
			/// <summary>
			/// フォロー一覧表示
			/// </summary>
			FollowList,
			
			/// <summary>
			/// フォロワー一覧表示
			/// </summary>
			FollowerList,

			/// <summary>
			/// 編集
			/// </summary>
			Edit,
			
			/// <summary>
			/// タイムライン表示
			/// </summary>
			Timeline,
			
			/// <summary>
			/// 冒険者検索
			/// </summary>
			Search,

			/// <summary>
			/// スナップショット表示
			/// </summary>
			Snapshot,
			
			/// <summary>
			/// アイテム詳細
			/// </summary>
			ItemDetail,

			/// <summary>
			/// 敵情報詳細
			/// </summary>
			EnemyDetail,
			
			/// <summary>
			/// 状態の個数です。
			/// </summary>
			Num,
		}

		/// <summary>
		/// タイムライン一覧の最大階層です。
		/// </summary>
		private const int TIMELINE_LIST_LEVEL_MAX = 3;
		
		/// <summary>
		/// タイムライン一覧のスライド移動でかかるフレーム数です。
		/// </summary>
		private const int TIMELINE_LIST_MOVE_TIME = 30;
		
		/// <summary>
		/// 編集のステップ：選択です。
		/// </summary>
		private const int STEP_EDIT_SELECT = 0;

		/// <summary>
		/// 編集のステップ：確認です。
		/// </summary>
		private const int STEP_EDIT_CONFIRM = 1;

		/// <summary>
		/// 編集のステップ：実行です。
		/// </summary>
		private const int STEP_EDIT_EXECUTE = 2;

		/// <summary>
		/// フォロー登録処理のステップ：アイドルです。
		/// </summary>
		private const int STEP_FOLLOW_IDLE = 0;

		/// <summary>
		/// フォロー登録処理のステップ：確認です。
		/// </summary>
		private const int STEP_FOLLOW_CONFIRM = 1;

		/// <summary>
		/// フォロー登録処理のステップ：ジェム購入確認です。
		/// </summary>
		private const int STEP_FOLLOW_BUY_GOLD_CONFIRM = 2;

		/// <summary>
		/// フォロー登録処理のステップ：ジェム購入実行です。
		/// </summary>
		private const int STEP_FOLLOW_BUY_GOLD_EXECUTE = 3;

		/// <summary>
		/// フォロー登録処理のステップ：コレクションスロット追加確認です。
		/// </summary>
		private const int STEP_FOLLOW_ADD_SLOT_CONFIRM = 4;

		/// <summary>
		/// フォロー登録処理のステップ：コレクションスロット追加実行です。
		/// </summary>
		private const int STEP_FOLLOW_ADD_SLOT_EXECUTE = 5;
		
		/// <summary>
		/// フォロー登録処理のステップ：コレクションスロット追加通知です。
		/// </summary>
		private const int STEP_FOLLOW_ADD_SLOT_NOTIFY = 6;

		/// <summary>
		/// 冒険者一覧でのフォロー登録処理のステップ：選択です。
		/// </summary>
		private const int STEP_FOLLOW_LIST_SELECT = 0;

		/// <summary>
		/// 冒険者一覧でのフォロー登録処理のステップ：ジェム購入確認です。
		/// </summary>
		private const int STEP_FOLLOW_LIST_BUY_GOLD_CONFIRM = 1;

		/// <summary>
		/// 冒険者一覧でのフォロー登録処理のステップ：ジェム購入実行です。
		/// </summary>
		private const int STEP_FOLLOW_LIST_BUY_GOLD_EXECUTE = 2;

		/// <summary>
		/// 冒険者一覧でのフォロー登録処理のステップ：コレクションスロット追加確認です。
		/// </summary>
		private const int STEP_FOLLOW_LIST_ADD_SLOT_CONFIRM = 3;

		/// <summary>
		/// 冒険者一覧でのフォロー登録処理のステップ：コレクションスロット追加実行です。
		/// </summary>
		private const int STEP_FOLLOW_LIST_ADD_SLOT_EXECUTE = 4;

		/// <summary>
		/// 冒険者一覧でのフォロー登録処理のステップ：コレクションスロット追加通知です。
		/// </summary>
		private const int STEP_FOLLOW_LIST_ADD_SLOT_NOTIFY = 5;

		/// <summary>
		/// タイムラインのステップ：選択です。
		/// </summary>
		private const int STEP_TIMELINE_SELECT = 0;
		
		/// <summary>
		/// タイムラインのステップ：スタンプ選択です。
		/// </summary>
		private const int STEP_TIMELINE_SELECT_STAMP = 1;
		
		/// <summary>
		/// タイムラインのステップ：挨拶送信確認です。
		/// </summary>
		private const int STEP_TIMELINE_SEND_STAMP_CONFIRM = 2;
		
		/// <summary>
		/// タイムラインのステップ：挨拶送信実行です。
		/// </summary>
		private const int STEP_TIMELINE_SEND_STAMP_EXECUTE = 3;

		/// <summary>
		/// バナーです。
		/// </summary>
		private FollowBanner		banner_;
		
		/// <summary>
		/// フォロー冒険者一覧です。
		/// </summary>
		private FollowStockList		followList_;
		
		/// <summary>
		/// フォロワー冒険者一覧です。
		/// </summary>
		private FollowStockList		followerList_;
		
		/// <summary>
		/// 編集(自分のフォロー)冒険者一覧です。
		/// </summary>
		private FollowStockList		editList_;
		
		/// <summary>
		/// タイムライン一覧です。
		/// </summary>
		private TimelineList[]		timelineLists_;
		
		/// <summary>
		/// 冒険者名検索です。
		/// </summary>
		private FollowSearch		search_;
		
		/// <summary>
		/// 冒険者検索一覧です。
		/// </summary>
		private FollowStockList		searchList_;
		
		/// <summary>
		/// タイムラインスタンプ一覧です。
		/// </summary>
		private TimelineStampList	stampList_;

		/// <summary>
		/// タイムラインのスナップショットです。
		/// </summary>
		private TimelineSnapshotDisplay	snapshot_;

		/// <summary>
		/// タイムラインのアイテム詳細です。
		/// </summary>
		private TimelineItemDisplay		itemDisp_;

		/// <summary>
		/// タイムラインの敵情報詳細です。
		/// </summary>
		private TimelineEnemyDisplay	enemyDisp_;
		
		/// <summary>
		/// 背景です。
		/// </summary>
		private CommonBg		bg_;
		
		/// <summary>
		/// ダイアログウィンドウです。
		/// </summary>
		private DialogWindow	dlgWin_ = null;
		
		/// <summary>
		/// タグパーサです。
		/// </summary>
		private TextTagParser	parser_ = null;

		/// <summary>
		/// キーボードです。
		/// </summary>
		private UIKeyboard		keyboard_ = null;
		
		/// <summary>
		/// フォロー一覧『の』コンテナのスクロールです。
		/// </summary>
		private ScrollInfo		followScrollInfo_ = null;
		
		/// <summary>
		/// フォロワー一覧『の』コンテナのスクロールです。
		/// </summary>
		private ScrollInfo		followerScrollInfo_ = null;
		
		/// <summary>
		/// 編集『の』冒険者一覧『の』コンテナのスクロールです。
		/// </summary>
		private ScrollInfo		editScrollInfo_ = null;
		
		/// <summary>
		/// タイムライン一覧『の』コンテナのスクロールです。
		/// </summary>
		private ScrollInfo[]	timelineScrollInfoes_ = null;
		
		/// <summary>
		/// 冒険者検索一覧『の』コンテナのスクロールです。
		/// </summary>
		private ScrollInfo		searchScrollInfo_ = null;

		/// <summary>
		/// スタンプ一覧『の』コンテナのスクロールです。
		/// </summary>
		private ScrollInfo		stampScrollInfo_ = null;

		/// <summary>
		/// 表示中かどうかです。
		/// </summary>
		private bool			isDisp_ = false;
		
		/// <summary>
		/// 操作中かどうかです。
		/// </summary>
		private bool			isOperate_ = false;
		
		/// <summary>
		/// 状態です。
		/// </summary>
		private State			state_ = State.Num;
		
		/// <summary>
		/// 次の状態です。
		/// </summary>
		private State			nextState_ = State.Num;
		
		/// <summary>
		/// スナップショットから遷移する可能性のある前の状態です。
		/// </summary>
		private State			prevStateForSnapshot_ = State.Num;
		
		/// <summary>
		/// アイテム詳細から遷移する可能性のある前の状態です。
		/// </summary>
		private State			prevStateForItemDetail_ = State.Num;
		
		/// <summary>
		/// ステップです。
		/// </summary>
		private int				step_ = 0;
		
		/// <summary>
		/// サブステップです。
		/// </summary>
		private int				subStep_ = 0;

		/// <summary>
		/// フォロー登録処理のステップです。
		/// </summary>
		private int				followStep_ = 0;

		/// <summary>
		/// フォロー登録処理のサブステップです。
		/// </summary>
		private int				followSubStep_ = 0;
		
		/// <summary>
		/// 根のタイムラインデータです。
		/// メインイベントはここに無いので注意してください。
		/// 中間のタイムラインではなく、子要素を持たない先祖のタイムラインです。
		/// </summary>
		private TimelineData	rootTlData_ = null;
		
		/// <summary>
		/// 子孫のインデックス（ハイライト位置）です。
		/// </summary>
		private List<int>		descendIndexes_ = null;
		
		/// <summary>
		/// 最新のタイムラインデータです。
		/// ハイライトが最新を表示しているときに伝播させる必要があります。
		/// </summary>
		private TimelineData	newestTlData_ = null;
		
		/// <summary>
		/// 以前の一番上のタイムラインの個数です。
		/// </summary>
		private int				prevTopTimelineNum_ = 0;
		
		/// <summary>
		/// タイムラインの中継続きの取得中かどうかです。
		/// </summary>
		private bool			isTimelineQuerying_ = false;
		
		/// <summary>
		/// 冒険者一覧のコンテクストです。
		/// </summary>
		private List<FollowStockContext>	contexts_ = null;
		
		/// <summary>
		/// 現在のコンテクストインデックスです。
		/// </summary>
		private int						contextIndex_ = 0;
		
		/// <summary>
		/// フォロー登録が可能かどうかです。
		/// </summary>
		private bool			isContextFollowSettable_ = false;

		/// <summary>
		/// ゲストハウス仲間管理で、操作しているプレイヤーのプレイヤーIDです。
		/// </summary>
		private string				selectPlayerID_ = null;

		/// <summary>
		/// 冒険者情報（スナップショット含む）で、プレイヤー情報を表示する場合に選択されているプレイヤー情報です。
		/// </summary>
		private PlayerData			selectPlayer_ = null;
		
		/// <summary>
		/// 冒険者情報（スナップショット含む）で、装備情報を表示する場合に選択されている装備情報です。
		/// </summary>
		private EquipmentData		selectEquip_ = null;
		
		/// <summary>
		/// 冒険者情報（敵情報）で、敵情報を表示する場合に選択されている敵情報です。
		/// </summary>
		private EnemyData			selectEnemy_ = null;
		
		/// <summary>
		/// タイムラインでスタンプ送信する場合に選択されているスタンプのIDです。
		/// </summary>
		private string				selectStampID_ = null;

		/// <summary>
		/// 最後に検索した名前です。
		/// </summary>
		private string				lastSearchName_ = null;
		
		/// <summary>
		/// 購入製品のIDです。
		/// </summary>
		private string				productID_ = null;
		
		/// <summary>
		/// 現在の表示階層です。
		/// 0が一番上、1,2，…となります。
		/// </summary>
		private int				currentLevel_ = 0;
		
		/// <summary>
		/// 表示階層です。
		/// 移動中は小数点が入ります。
		/// 移動完了の時だけ対応するインデックスの整数と一致します。
		/// </summary>
		private float			dispLevel_ = 0.0f;
		
		/// <summary>
		/// 移動のステップを表します。
		/// 0:停止中です。1:移動中です。
		/// </summary>
		private int				moveStep_ = 0;
		
		/// <summary>
		/// 移動のカウンタです。
		/// </summary>
		private float			moveCount_ = 0.0f;
		
		/// <summary>
		/// 移動開始時の表示階層です。
		/// </summary>
		private float			moveStartLevel_ = 0.0f;
		
		/// <summary>
		/// 移動終了時の表示階層です。
		/// </summary>
		private float			moveEndLevel_ = 0.0f;

		/// <summary>
		/// キーボード効果で変化している名前用の入れ物です。
		/// </summary>
		private string			keepName_ = string.Empty;

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		public FollowScene()
		{
		}

		/// <summary>
		/// 更新処理です
		/// </summary>
		public void Update()
		{
			// Scroll input is advanced first so the views read this frame's scroll positions later
			// in Update; when the scene is not operable, SetOperate(false) has already cleared
			// every touch state.
			if (isOperate_) {
				ProcOperate();
			}
			// The bounds and null checks let Update run before Init fills contexts_ or after Term
			// clears it; only the page at contextIndex_ is updated, so pages earlier in the
			// history stay idle.
			if (contexts_ != null && contextIndex_ >= 0 && contextIndex_ < contexts_.Count && contexts_[contextIndex_] != null) {
				contexts_[contextIndex_].Update();
			}
			// The step machines run before SetupDisp, so they consume decisions the views recorded
			// during the previous frame's SetupDisp before those views are updated again.
			ProcState();
			
			SetupDisp();
			SetupManualPopup();

			// Paging runs after SetupDisp so it tests the level-0 timeline scroll position after
			// this frame's clamping.
			ProcQuery();
			
			// A state requested anywhere during the frame takes effect only here, so every handler
			// in the frame saw the same state_; ChangeState also zeroes step_ and subStep_, and
			// the views follow the new state on the next SetupDisp.
			if (nextState_ != state_) {
				ChangeState(nextState_);
			}
		}
		
		/// <summary>
		/// 初期化です。
		/// </summary>
		public void Init()
		{
			// Every ScrollInfo is created before anything else because SetOperate and ProcOperate
			// use them all without null checks.
			followScrollInfo_ = new ScrollInfo();
			solritor.Debug.Assert(followScrollInfo_ != null);
			followerScrollInfo_ = new ScrollInfo();
			solritor.Debug.Assert(followerScrollInfo_ != null);
			editScrollInfo_ = new ScrollInfo();
			solritor.Debug.Assert(editScrollInfo_ != null);
			// One ScrollInfo per timeline level, paired by index with timelineLists_.
			timelineScrollInfoes_ = new ScrollInfo[TIMELINE_LIST_LEVEL_MAX];
			solritor.Debug.Assert(timelineScrollInfoes_ != null);
			for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; ++i) {
				timelineScrollInfoes_[i] = new ScrollInfo();
				solritor.Debug.Assert(timelineScrollInfoes_[i] != null);
			}
			searchScrollInfo_ = new ScrollInfo();
			solritor.Debug.Assert(searchScrollInfo_ != null);
			stampScrollInfo_ = new ScrollInfo();
			solritor.Debug.Assert(stampScrollInfo_ != null);

			// Each Create method first destroys any instance it already holds, and the lists must
			// exist before the first follow context is made, because creating it calls ClearList
			// on the follow and follower lists.
			CreateBanner();
			CreateFollowList();
			CreateFollowerList();
			CreateEditList();
			CreateTimelineList();
			CreateSearch();
			CreateSearchList();
			CreateStampList();
			CreateSnapshotDisplay();
			CreateItemDisplay();
			CreateEnemyDisplay();
			CreateBg();
			CreateDialogWindow();

			CreateTagParser();
			
			// The history starts with one follow page for GameSave.PlayerID at index 0, which is
			// what IsTopContext tests; creating it also starts its network fetch.
			contexts_ = new List<FollowStockContext>();
			solritor.Debug.Assert(contexts_ != null);
			contextIndex_ = 0;
			contexts_.Add(CreateFollowContext(GameSave.PlayerID));

			keyboard_ = null;
			isContextFollowSettable_ = false;
			selectPlayerID_ = null;
			selectPlayer_ = null;
			selectEquip_ = null;
			selectEnemy_ = null;
			selectStampID_ = null;
			lastSearchName_ = null;

			productID_ = null;
			
			// The timeline starts at level 0 with no slide under way.
			SetCurrentLevel(0);
			SetDispLevel(0.0f);
			
			// The scene starts hidden, disabled and not operable; callers switch these on later
			// through SetUIEnable, SetDisp and SetOperate.
			SetUIEnable(false);
			SetDisp(false);
			SetOperate(false);
			
			// After ChangeState, nextState_ and both return targets are set to the same state, so
			// the first Update sees no pending change and Return from a snapshot or item detail
			// has a valid state to go back to.
			ChangeState(State.FollowList);
			
			nextState_ = state_;

			prevStateForSnapshot_ = state_;

			prevStateForItemDetail_ = state_;

			// One display pass here hands every view its initial hidden and non-operable flags
			// before the first Update.
			SetupDisp();
		}

		/// <summary>
		/// 解放です。
		/// </summary>
		public void Term()
		{
			// An open on-screen keyboard is closed before the search view that mirrors its text is
			// destroyed.
			if (keyboard_ != null) {
				keyboard_.Terminate();
				keyboard_ = null;
			}
			// Pages are released from the newest down to index 0 with PreDestroy; contexts_ is
			// used without a null check, so Term expects Init to have run.
			while (contexts_.Count > 0) {
				contexts_[contexts_.Count - 1].PreDestroy();
				contexts_.RemoveAt(contexts_.Count - 1);
			}
			contexts_ = null;

			// Views are destroyed in the reverse of their creation order, and the scroll infos
			// after them, also in reverse.
			DestroyTagParser();
			
			DestroyDialogWindow();
			DestroyBg();
			DestroyEnemyDisplay();
			DestroyItemDisplay();
			DestroySnapshotDisplay();
			DestroyStampList();
			DestroySearchList();
			DestroySearch();
			DestroyTimelineList();
			DestroyEditList();
			DestroyFollowerList();
			DestroyFollowList();
			DestroyBanner();

			if (stampScrollInfo_ != null) {
				stampScrollInfo_.PreDestroy();
				stampScrollInfo_ = null;
			}
			if (searchScrollInfo_ != null) {
				searchScrollInfo_.PreDestroy();
				searchScrollInfo_ = null;
			}
			if (timelineScrollInfoes_ != null) {
				for (int i = TIMELINE_LIST_LEVEL_MAX - 1; i >= 0; --i) {
					if (timelineScrollInfoes_[i] != null) {
						timelineScrollInfoes_[i].PreDestroy();
						timelineScrollInfoes_[i] = null;
					}
				}
				timelineScrollInfoes_ = null;
			}
			if (editScrollInfo_ != null) {
				editScrollInfo_.PreDestroy();
				editScrollInfo_ = null;
			}
			if (followerScrollInfo_ != null) {
				followerScrollInfo_.PreDestroy();
				followerScrollInfo_ = null;
			}
			if (followScrollInfo_ != null) {
				followScrollInfo_.PreDestroy();
				followScrollInfo_ = null;
			}
		}
		
		/// <summary>
		/// UIの有効状態を設定します。
		/// </summary>
		/// <param name="isUIEnable"></param>
		public void SetUIEnable(bool isUIEnable)
		{
			// Every view gets the same flag except the timeline lists, where only the list at
			// currentLevel_ is enabled; for example, with currentLevel_ 1 only timelineLists_[1]
			// can be enabled.
			if (banner_ != null) {
				banner_.SetUIEnable(isUIEnable);
			}
			if (followList_ != null) {
				followList_.SetUIEnable(isUIEnable);
			}
			if (followerList_ != null) {
				followerList_.SetUIEnable(isUIEnable);
			}
			if (editList_ != null) {
				editList_.SetUIEnable(isUIEnable);
			}
			if (timelineLists_ != null) {
				for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; ++i) {
					if (timelineLists_[i] != null) {
						timelineLists_[i].SetUIEnable(isUIEnable && i == currentLevel_);
					}
				}
			}
			if (search_ != null) {
				search_.SetUIEnable(isUIEnable);
			}
			if (searchList_ != null) {
				searchList_.SetUIEnable(isUIEnable);
			}
			if (stampList_ != null) {
				stampList_.SetUIEnable(isUIEnable);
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
			if (bg_ != null) {
				bg_.SetUIEnable(isUIEnable);
			}
			if (dlgWin_ != null) {
				dlgWin_.SetUIEnable(isUIEnable);
			}
		}
		
		/// <summary>
		/// 表示状態を設定します。
		/// </summary>
		/// <param name="isDisp"></param>
		public void SetDisp(bool isDisp)
		{
			// Uses the non-immediate form, so views are not told to switch at once.
			SetDisp(isDisp, false);
		}
		
		/// <summary>
		/// 表示状態を設定します。
		/// </summary>
		/// <param name="isDisp"></param>
		/// <param name="isImmediately"></param>
		public void SetDisp(bool isDisp, bool isImmediately)
		{
			// isDisp_ is stored first because every per-frame display pass reads it; each view is
			// shown only when the scene is visible and its Is...Viewing test matches the current
			// state.
			isDisp_ = isDisp;
			
			if (banner_ != null) {
				banner_.SetDisp(isDisp_ && IsBannerViewing(), isImmediately);
			}
			if (followList_ != null) {
				followList_.SetDisp(isDisp_ && IsFollowListViewing(), isImmediately);
			}
			if (followerList_ != null) {
				followerList_.SetDisp(isDisp_ && IsFollowerListViewing(), isImmediately);
			}
			if (editList_ != null) {
				editList_.SetDisp(isDisp_ && IsEditListViewing(), isImmediately);
			}
			if (timelineLists_ != null) {
				for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; ++i) {
					if (timelineLists_[i] != null) {
						// A timeline list is shown here only at currentLevel_; during a slide
						// SetupTimelineListDisp also shows the neighbouring level.
						timelineLists_[i].SetDisp(isDisp_ && IsTimelineListViewing() && i == currentLevel_, isImmediately);
					}
				}
			}
			if (search_ != null) {
				search_.SetDisp(isDisp_ && IsSearchViewing(), isImmediately);
			}
			if (searchList_ != null) {
				searchList_.SetDisp(isDisp_ && IsSearchListViewing(), isImmediately);
			}
			if (stampList_ != null) {
				stampList_.SetDisp(isDisp_ && IsStampListViewing(), isImmediately);
			}
			if (snapshot_ != null) {
				snapshot_.SetDisp(isDisp_ && IsSnapshotViewing(), isImmediately);
			}
			if (itemDisp_ != null) {
				itemDisp_.SetDisp(isDisp_ && IsItemDetailViewing(), isImmediately);
			}
			if (enemyDisp_ != null) {
				enemyDisp_.SetDisp(isDisp_ && IsEnemyDetailViewing(), isImmediately);
			}
			if (bg_ != null) {
				// The background and dialog window follow the scene's visibility alone, whatever
				// the state.
				bg_.SetDisp(isDisp_, isImmediately);
			}
			if (dlgWin_ != null) {
				dlgWin_.SetDisp(isDisp_, isImmediately);
			}
		}
		
		/// <summary>
		/// 操作状態を設定します。
		/// </summary>
		/// <param name="isOperate"></param>
		public void SetOperate(bool isOperate)
		{
			// The same touch resets also run every frame in ProcOperate; here they take effect as
			// soon as the flag changes.
			isOperate_ = isOperate;
			
			// When operation stops, or while the banner, search form, stamp list or dialog is
			// being operated, all list scroll infos drop their touch state; the stamp list's
			// scroll is only affected by the dialog.
			if (!isOperate_ || IsStockListCovererOperating()) {
				followScrollInfo_.ResetTouchState();
				followerScrollInfo_.ResetTouchState();
				editScrollInfo_.ResetTouchState();
				for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; ++i) {
					timelineScrollInfoes_[i].ResetTouchState();
				}
				searchScrollInfo_.ResetTouchState();
			}

			if (!isOperate_ || IsStampListCovererOperating()) {
				stampScrollInfo_.ResetTouchState();
			}
		}

		/// <summary>
		/// ホームナビゲーションバーボタンのコマンドを実行します。
		/// </summary>
		/// <param name="id"></param>
		public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
		{
			// Return is handled in priority order: an active follow registration, then a sub-step
			// of the current state, then detail screens, then a timeline level, and only then the
			// history page.
			if (id == HomeNaviBar.BTN_ID.RETURN) {
				// While registration is active, Return cancels only at the three dialog steps,
				// sending the flow back to idle; during purchase, slot-add execution or the slot
				// notice it does nothing at all.
				if (followStep_ != STEP_FOLLOW_IDLE) {
					if (followStep_ == STEP_FOLLOW_CONFIRM || followStep_ == STEP_FOLLOW_BUY_GOLD_CONFIRM || followStep_ == STEP_FOLLOW_ADD_SLOT_CONFIRM) {
						dlgWin_.CancelDialog();
						ChangeFollowStep(STEP_FOLLOW_IDLE);
					}
					return;
				}
			
				// Cancelling the unfollow dialog clears the edit list's buttons, decision and
				// highlight so any row can be chosen again.
				if (state_ == State.Edit && step_ == STEP_EDIT_CONFIRM) {
					editList_.ResetAllButton();
					editList_.ResetDecide();
					editList_.ResetHighlightItemIndex();
					dlgWin_.CancelDialog();
					ChangeStep(STEP_EDIT_SELECT);
				}
				else if (state_ == State.Timeline && step_ != STEP_TIMELINE_SELECT) {
					if (step_ == STEP_TIMELINE_SELECT_STAMP) {
						ChangeStep(STEP_TIMELINE_SELECT);
					}
					else if (step_ == STEP_TIMELINE_SEND_STAMP_CONFIRM){
						dlgWin_.CancelDialog();
						stampList_.ResetHighlightItemIndex();
						ChangeStep(STEP_TIMELINE_SELECT_STAMP);
					}
				}
				else if (state_ == State.Snapshot) {
					// Snapshot and item detail go back to the state recorded when they were
					// opened; enemy detail is opened only from the timeline list, so it always
					// returns to Timeline.
					nextState_ = prevStateForSnapshot_;
				}
				else if (state_ == State.ItemDetail) {
					nextState_ = prevStateForItemDetail_;
				}
				else if (state_ == State.EnemyDetail) {
					nextState_ = State.Timeline;
				}
				else {
					// Inside a timeline page at level 1 or 2, Return slides back one level instead
					// of leaving the page.
					if (GetCurrentContext().GetMode() == FollowStockContext.Mode.Timeline && currentLevel_ > 0) {
						currentLevel_ -= 1;
						StartMove(currentLevel_);
						// descendIndexes_ holds currentLevel_ minus 1 entries at levels 1 and 2;
						// going from level 2 with [k] to level 1 removes the range starting at 0
						// of length 1, leaving it empty, and going back to level 0 leaves it
						// untouched because the next selection there clears it.
						if (currentLevel_ > 0) {
							int cnt = descendIndexes_.Count;
							if (cnt > currentLevel_ - 1) {
								descendIndexes_.RemoveRange(currentLevel_ - 1, cnt - (currentLevel_ - 1));
							}
						}
					}
					else {
						// TransToPrev restores the previous page and restarts its fetch, then the
						// state is chosen from that page's mode; a follow page reopens whichever
						// of its follow or follower lists was showing, and on page 0 only the
						// state is reset.
						dlgWin_.CancelDialog();
						TransToPrev();
						switch (GetCurrentContext().GetMode()) {
						case FollowStockContext.Mode.Follow:
						default:
							if (GetCurrentContext().IsSubListViewing()) {
								nextState_ = State.FollowerList;
							}
							else {
								nextState_ = State.FollowList;
							}
							break;
						case FollowStockContext.Mode.Edit:
							nextState_ = State.Edit;
							break;
						case FollowStockContext.Mode.Timeline:
							nextState_ = State.Timeline;
							break;
						case FollowStockContext.Mode.Search:
							nextState_ = State.Search;
							break;
						}
					}
				}
			}
			else if (id == HomeNaviBar.BTN_ID.EDIT) {
				// Edit pushes an edit page for the local player, built from the current page's
				// players when that page is a follow page.
				dlgWin_.CancelDialog();
				TransToNew(CreateEditContext(GetCurrentContext()));
				nextState_ = State.Edit;
			}
			else if (id == HomeNaviBar.BTN_ID.FOLLOW_LIST) {
				dlgWin_.CancelDialog();
				// Pushes a follow page for the current page's player, which starts loading that
				// player's follow and follower lists.
				TransToNew(CreateFollowContext(GetCurrentContext().GetPlayerData()));
				nextState_ = State.FollowList;
			}
			else if (id == HomeNaviBar.BTN_ID.FOLLOW) {
				// Only the follow step changes here; ProcFollow opens the confirmation dialog on
				// its next pass.
				ChangeFollowStep(STEP_FOLLOW_CONFIRM);
			}
		}
		
		/// <summary>
		/// モデル表示の作り直しを実行します。
		/// </summary>
		public void DoRefreshAvatarModel()
		{
			// Only the snapshot view is told to rebuild its model.
			if (snapshot_ != null) {
				snapshot_.Refresh();
			}
		}

		/// <summary>
		/// 一覧データの再作成を準備します。
		/// </summary>
		public void SetupList()
		{
			// Applies to the four list views only; the timeline and stamp lists are not affected.
			if (followList_ != null) {
				followList_.SetupList();
			}
			if (followerList_ != null) {
				followerList_.SetupList();
			}
			if (editList_ != null) {
				editList_.SetupList();
			}
			if (searchList_ != null) {
				searchList_.SetupList();
			}
		}

		/// <summary>
		/// フォロー中のプレイヤー一覧データを用いて一覧データの作成を行います。
		/// </summary>
		/// <param name="followData">フォロー中のプレイヤー一覧データ</param>
		public void SetupFollowList(IDictionary<string, object> followData, bool isMyself = false)
		{
			// For the local player, the list's resulting IDs are also stored as the local
			// followings, which IsPlayerIDFollowing and IsPlayerIDFollowable then read.
			if (followList_ != null) {
				followList_.SetupFollowList(followData, isMyself);
                if (isMyself) {
				    FollowData.Follow.SetupFollowings(followList_.GetPlayerIDs());
                }
			}
		}

		/// <summary>
		/// フォロワーのプレイヤー一覧データを用いて一覧データの作成を行います。
		/// </summary>
		/// <param name="followerData">フォロワーのプレイヤー一覧データ</param>
		public void SetupFollowerList(IDictionary<string, object> followerData, bool isMyself = false)
		{
			if (followerList_ != null) {
				// The follower list is always set up with isMyself false; the flag only decides
				// whether its IDs are stored as the local followers.
				followerList_.SetupFollowList(followerData, false);
                if (isMyself) {
				    FollowData.Follow.SetupFollowers(followerList_.GetPlayerIDs());
                }
			}
		}

		/// <summary>
		/// 表示しているプレイヤーが、ゲームを開始しているプレイヤーかどうかを取得します。
		/// </summary>
		/// <returns></returns>
		public bool IsTopContext()
		{
			// Page 0 is the page Init created for GameSave.PlayerID, so this is true only while no
			// page has been pushed above it or after Return has come all the way back.
			return contextIndex_ == 0;
		}

		/// <summary>
		/// 表示しているプレイヤーが、自分のプレイヤーかどうかを取得します。
		/// </summary>
		/// <returns></returns>
		public bool IsMyContext()
		{
			// Compares by ID, so a later page for the local player also counts, unlike
			// IsTopContext.
			return GetCurrentContext().GetPlayerID() == GameSave.PlayerID;
		}
		
		/// <summary>
		/// フォロー設定判定を設定します。
		/// </summary>
		/// <param name="isFollowSettable"></param>
		public void SetContextFollowSettable(bool isFollowSettable)
		{
			isContextFollowSettable_ = isFollowSettable;
		}
		
		/// <summary>
		/// フォロー設定判定を取得します。
		/// </summary>
		/// <returns></returns>
		public bool IsContextFollowSettable()
		{
			return isContextFollowSettable_;
		}
		
		/// <summary>
		/// 表示しているプレイヤーをフォローしている状態かどうかを取得します。
		/// </summary>
		/// <returns></returns>
		public bool IsContextPlayerFollowing()
		{
			// Uses the local followings held in FollowData, not the current page's list.
			return IsPlayerIDFollowing(GetCurrentContext().GetPlayerID());
		}
		
		/// <summary>
		/// 表示しているプレイヤーをフォローできる状態かどうかを取得します。
		/// </summary>
		/// <returns></returns>
		public bool IsContextPlayerFollowable()
		{
			// isContextFollowSettable_ is refreshed by ProcFollow every frame and is true only
			// while no registration is running, so both follow checks return false during the
			// whole registration flow.
			if (IsContextFollowSettable()) {
				return IsPlayerIDFollowable(GetCurrentContext().GetPlayerID());
			}
			return false;
		}
		
		/// <summary>
		/// 表示しているプレイヤーへのフォロー作業の状態かどうかを取得します。
		/// </summary>
		/// <returns></returns>
		public bool IsContextPlayerFollowProcess()
		{
			return followStep_ != STEP_FOLLOW_IDLE;
		}
		
		/// <summary>
		/// タイムラインの最後尾に挨拶を送る作業の状態かどうかを取得します。
		/// </summary>
		/// <returns></returns>
		public bool IsContextPlayerSendStampProcess()
		{
			return state_ == State.Timeline && step_ != STEP_TIMELINE_SELECT;
		}
		
		/// <summary>
		/// スナップショット表示しているプレイヤーをフォローしている状態かどうかを取得します。
		/// </summary>
		/// <returns></returns>
		public bool IsSnapshotPlayerFollowing()
		{
			// False when no player is selected for the snapshot.
			return selectPlayer_ != null && IsPlayerIDFollowing(selectPlayer_.PlayerID);
		}
		
		/// <summary>
		/// スナップショット表示しているプレイヤーをフォローできる状態かどうかを取得します。
		/// </summary>
		/// <returns></returns>
		public bool IsSnapshotPlayerFollowable()
		{
			if (IsContextFollowSettable()) {
				return selectPlayer_ != null && IsPlayerIDFollowable(selectPlayer_.PlayerID);
			}
			return false;
		}
		
		/// <summary>
		/// Returns a value indicating whether specific player is in following of local player or not.
		/// 指定のプレイヤーがローカルプレイヤーのfollowings中に含まれているかどうかを取得します。
		/// </summary>
		/// <param name="playerID"></param>
		/// <returns></returns>
		private bool IsPlayerIDFollowing(string playerID)
		{
			// A null or empty ID is never treated as followed.
			if (!string.IsNullOrEmpty(playerID) && FollowData.Follow.IsContainedInMyFollowings(playerID)) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Returns a value indicating whether specific player can be added to followings of local player.
		/// 指定のプレイヤーがローカルプレイヤーのfollowingsに追加できそうかどうかを取得します。
		/// </summary>
		/// <param name="playerID"></param>
		/// <returns></returns>
		private bool IsPlayerIDFollowable(string playerID)
		{
			// A player can be followed only if the local player ID is valid, the target ID is
			// non-empty, differs from the local ID, and is in neither the follow subjects nor the
			// followings; failing any test gives false.
			if (GameSave.IsPlayerIDValid() && !string.IsNullOrEmpty(playerID) && playerID != GameSave.PlayerID && !FollowData.Follow.IsContainedInMyFollowSubjects(playerID) && !FollowData.Follow.IsContainedInMyFollowings(playerID)) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// 操作を処理します。
		/// </summary>
		private void ProcOperate()
		{
			// Repeating the reset every frame keeps touches dropped for as long as a cover is
			// being operated, not only when the operate flag changes.
			if (!isOperate_ || IsStockListCovererOperating()) {
				followScrollInfo_.ResetTouchState();
				followerScrollInfo_.ResetTouchState();
				editScrollInfo_.ResetTouchState();
				for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; ++i) {
					timelineScrollInfoes_[i].ResetTouchState();
				}
				searchScrollInfo_.ResetTouchState();
			}
		
			if (!isOperate_ || IsStampListCovererOperating()) {
				stampScrollInfo_.ResetTouchState();
			}
			
			// Only the scroll info of a visible view advances; during stamp steps both the
			// timeline scroll at currentLevel_ and the stamp scroll advance, since both views are
			// shown.
			if (IsFollowListViewing()) {
				followScrollInfo_.Update();
			}
			if (IsFollowerListViewing()) {
				followerScrollInfo_.Update();
			}
			if (IsEditListViewing()) {
				editScrollInfo_.Update();
			}
			if (IsTimelineListViewing()) {
				timelineScrollInfoes_[currentLevel_].Update();
			}
			if (IsSearchListViewing()) {
				searchScrollInfo_.Update();
			}
			if (IsStampListViewing()) {
				stampScrollInfo_.Update();
			}
		}
		
		/// <summary>
		/// クエリを処理します。
		/// </summary>
		private void ProcQuery()
		{
			// Older timeline entries are fetched only on level 0 of a timeline page, and only
			// until the container reports it has reached its maximum.
			if (state_ == State.Timeline && currentLevel_ == 0) {
				TimelineContainer tlContainer = timelineLists_[currentLevel_].GetTimelines();
				if (tlContainer != null && !tlContainer.IsTimelineMax()) {
					Vector2 scrollPos = timelineLists_[currentLevel_].GetScrollPos();
					float scrollY = scrollPos.y;
					Vector2 itemSize = TimelineItem.GetSuitableDispSize();
					// With an item height of 100, a request fires once the scroll Y is -500 or
					// higher; isTimelineQuerying_ and the page's busy flag keep a second request
					// from starting while one is pending.
					if (scrollY >= -itemSize.y * 5 && !isTimelineQuerying_ && !GetCurrentContext().IsNetBusy()) {
						string id = GetCurrentContext().GetPlayerID();
						// Entries are requested 20 at a time, starting at the number already held;
						// with 40 entries loaded the request asks for start 40 and num 20.
						int start = tlContainer.GetTimelineNum();
						int num = 20;
						solritor.Debug.Print("タイムライン取得(続き) id:" + id + " start:" + start + " num:" + num);
						NetRequest req = NetRequestFactory.BuildGetTimelineRequest(id, start, num, false);
						// The callback parses into the container captured here, rebuilds the
						// completed timelines, drops the level-0 touch state and clears the
						// pending flag that allows the next request.
						req.Callback += delegate(IDictionary<string, object> data) {
							TimelineDataHelper.ParseTimelineForFollow(tlContainer, id, data["timeline"] as IList, start, num);
							TimelineDataHelper.CompleteTimelinesForFollow(tlContainer);
							timelineScrollInfoes_[0].ResetTouchState();
							isTimelineQuerying_ = false;
						};
						NetServiceLocator.GetService().SendRequest(req);
						isTimelineQuerying_ = true;
					}
				}
			}
		}
		
		/// <summary>
		/// 表示処理を行います。
		/// </summary>
		private void SetupDisp()
		{
			// Each view handles its own decisions and then updates, in this fixed order; decisions
			// made here only set nextState_, which Update applies at the end of the frame.
			SetupBannerDisp();
			SetupFollowListDisp();
			SetupFollowerListDisp();
			SetupEditListDisp();
			SetupTimelineListDisp();
			SetupSearchDisp();
			SetupSearchListDisp();
			SetupStampListDisp();
			SetupSnapshotDisplayDisp();
			SetupItemDisplayDisp();
			SetupEnemyDisplayDisp();
			SetupBgDisp();
		}
		
		/// <summary>
		/// マニュアルポップアップの状態を処理します。
		/// </summary>
		private void SetupManualPopup()
		{
			// The item ID stays null and the position zero unless a detail view is visible, and
			// the popup is updated every frame; the states are exclusive, so at most one of the
			// three detail views supplies values.
			string itemID = null;
			Vector3 pos = Vector3.zero;
			
			if (isDisp_) {
				if (snapshot_ != null && IsSnapshotViewing()) {
					itemID = snapshot_.GetManualItemID();
					pos = snapshot_.GetManualPos();
				}
				if (itemDisp_ != null && IsItemDetailViewing()) {
					itemID = itemDisp_.GetManualItemID();
					pos = itemDisp_.GetManualPos();
				}
				if (enemyDisp_ != null && IsEnemyDetailViewing()) {
					itemID = enemyDisp_.GetManualItemID();
					pos = enemyDisp_.GetManualPos();
				}
			}
			
			// The cast requires the current sequence to be a TownSeqObj; otherwise it throws
			// InvalidCastException every frame.
			TownSeqObj seq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			seq.GetHomeScene().GetManualPopup().SetItemID(itemID);
			seq.GetHomeScene().GetManualPopup().SetPos(pos);
		}

		/// <summary>
		/// バナーを作成します。
		/// </summary>
		private void CreateBanner()
		{
			DestroyBanner();
			
			banner_ = new FollowBanner(null);
			solritor.Debug.Assert(banner_ != null);
		}
		
		/// <summary>
		/// バナーを破棄します。
		/// </summary>
		private void DestroyBanner()
		{
			if (banner_ != null) {
				banner_.PreDestroy();
				banner_ = null;
			}
		}

		/// <summary>
		/// バナーの表示処理を行います。
		/// </summary>
		private void SetupBannerDisp()
		{
			if (banner_ != null) {
				// At most one banner button is handled per frame; the follow and follower buttons
				// record which sub-list is showing on the current page, which Return uses later to
				// restore that list.
				for (int i = 0; i < (int)FollowBanner.BTN_ID.NUM; ++i) {
					if (banner_.IsButtonDecide((FollowBanner.BTN_ID)i)) {
						banner_.ResetAllButton();
						if (i == (int)FollowBanner.BTN_ID.FOLLOW) {
							SoundManager.Play("KET01");
							GetCurrentContext().SetSubListViewing(false);
							nextState_ = State.FollowList;
						}
						else if (i == (int)FollowBanner.BTN_ID.FOLLOWER) {
							SoundManager.Play("KET01");
							GetCurrentContext().SetSubListViewing(true);
							nextState_ = State.FollowerList;
						}
						break;
					}
				}
				
				// The banner icon opens the snapshot of the banner's player and records the
				// current state for Return.
				if (banner_.IsIconButtonDecide()) {
					banner_.ResetIconButton();
					SoundManager.Play("KET01");
					PlayerData pData = banner_.GetIconButtonPlayerData();
					if (pData != null) {
						selectPlayer_ = pData;
						prevStateForSnapshot_ = state_;
						nextState_ = State.Snapshot;
					}
				}
				
				// ボタン状態の後処理
				for (int i = 0; i < (int)FollowBanner.BTN_ID.NUM; ++i) {
					bool isButtonPress = true;
					if (i == (int)FollowBanner.BTN_ID.FOLLOW) {
						isButtonPress = IsFollowListViewing();
					}
					else if (i == (int)FollowBanner.BTN_ID.FOLLOWER) {
						isButtonPress = IsFollowerListViewing();
					}
					banner_.SetButtonPress((FollowBanner.BTN_ID)i, isButtonPress);
				}
				
				// パラメータ表示
				banner_.SetDisp(isDisp_ && IsBannerViewing());
				banner_.SetOperate(isOperate_ && IsBannerViewing());
				// Page 0 shows PlayerMng's own player data instead of the page's copy.
				banner_.SetPlayerData(IsTopContext() ? PlayerMng.GetInstance().MyPlayer : GetCurrentContext().GetPlayerData());
				banner_.SetFollowNum(GetCurrentContext().GetPlayerIDs().Count);
				banner_.SetFollowerNum(GetCurrentContext().GetSubPlayerIDs().Count);
				// The slot count is shown only on the local player's pages; other players' pages
				// show 0.
				banner_.SetFollowSlotNum(IsMyContext() ? FollowData.Follow.MaxFollowingSlots : 0);
				// パラメータ更新
				banner_.Update();
			}
		}

		/// <summary>
		/// フォロー冒険者一覧を作成します。
		/// </summary>
		private void CreateFollowList()
		{
			DestroyFollowList();
			
			followList_ = new FollowStockList(FollowStockList.Mode.Follow);
			solritor.Debug.Assert(followList_ != null);
		}
		
		/// <summary>
		/// フォロー冒険者一覧を破棄します。
		/// </summary>
		private void DestroyFollowList()
		{
			if (followList_ != null) {
				followList_.PreDestroy();
				followList_ = null;
			}
		}
		
		/// <summary>
		/// フォロー冒険者一覧表示処理を行います。
		/// </summary>
		private void SetupFollowListDisp()
		{
			if (followList_ != null) {
				// ボタンの後始末
				if (followScrollInfo_.IsScrollDone()) {
					followList_.ResetAllButton();
				}
				
				// クエスト達成情報
				QuestDataHelper.SetupCompletedQuestsForFollowList(followList_, GetCurrentContext().GetPlayerID());
				
				// ストックリスト
				if (followList_.IsDecide()) {
					followList_.ResetDecide();
					SoundManager.Play("KET01");
					PlayerData pData = followList_.GetResultItemPlayerData();
					bool isButtonUse = followList_.IsResultItemButtonUse();
					if (pData != null) {
						dlgWin_.CancelDialog();
						TransToNew(CreateTimelineContext(pData));
						nextState_ = State.Timeline;
					}
					else if (!isButtonUse){
						dlgWin_.CancelDialog();
						TransToNew(CreateSearchContext());
						nextState_ = State.Search;
					}
				}
				else if (followList_.IsIconButtonDecide()) {
					followList_.ResetIconButtonDecide();
					SoundManager.Play("KET01");
					PlayerData pData = followList_.GetResultItemPlayerData();
					if (pData != null) {
						pData = PlayerMng.GetInstance().SearchPlayerByPlayerID(pData.PlayerID, string.Empty);
					}
					if (pData != null) {
						selectPlayer_ = pData;
						prevStateForSnapshot_ = state_;
						nextState_ = State.Snapshot;
					}
				}
				
				// 表示
				followList_.SetDisp(isDisp_ && IsFollowListViewing());
				// The list cannot be operated while a covering element such as the banner, search
				// form, stamp list or dialog is being operated.
				followList_.SetOperate(isOperate_ && IsFollowListViewing() && !IsStockListCovererOperating());
				followList_.SetScrollPos(followScrollInfo_.GetScrollPos());
				// アップデート
				followList_.Update();
				
				// スクロール制限の更新
				followScrollInfo_.SetScrollLimit(followList_.GetScrollLimitRect());
				followScrollInfo_.ApplyScrollLimit();
			}
		}
		
		/// <summary>
		/// フォロワー冒険者一覧を作成します。
		/// </summary>
		private void CreateFollowerList()
		{
			DestroyFollowerList();
			
			followerList_ = new FollowStockList(FollowStockList.Mode.Follower);
			solritor.Debug.Assert(followerList_ != null);
		}
		
		/// <summary>
		/// フォロワー冒険者一覧を破棄します。
		/// </summary>
		private void DestroyFollowerList()
		{
			if (followerList_ != null) {
				followerList_.PreDestroy();
				followerList_ = null;
			}
		}
		
		/// <summary>
		/// フォロワー冒険者一覧表示処理を行います。
		/// </summary>
		private void SetupFollowerListDisp()
		{
			if (followerList_ != null) {
				// ボタンの後始末
				if (followerScrollInfo_.IsScrollDone()) {
					followerList_.ResetAllButton();
				}

				// ストックリスト
				if (followerList_.IsDecide()) {
					// Unlike the follow list, a follower row without player data does nothing
					// beyond the sound.
					followerList_.ResetDecide();
					SoundManager.Play("KET01");
					PlayerData pData = followerList_.GetResultItemPlayerData();
					if (pData != null) {
						dlgWin_.CancelDialog();
						TransToNew(CreateTimelineContext(pData));
						nextState_ = State.Timeline;
					}
				}
				else if (followerList_.IsIconButtonDecide()) {
					followerList_.ResetIconButtonDecide();
					SoundManager.Play("KET01");
					PlayerData pData = followerList_.GetResultItemPlayerData();
					if (pData != null) {
						pData = PlayerMng.GetInstance().SearchPlayerByPlayerID(pData.PlayerID, string.Empty);
					}
					if (pData != null) {
						selectPlayer_ = pData;
						prevStateForSnapshot_ = state_;
						nextState_ = State.Snapshot;
					}
				}
				
				// 表示
				followerList_.SetDisp(isDisp_ && IsFollowerListViewing());
				followerList_.SetOperate(isOperate_ && IsFollowerListViewing() && !IsStockListCovererOperating());
				followerList_.SetScrollPos(followerScrollInfo_.GetScrollPos());
				// アップデート
				followerList_.Update();
				
				// スクロール制限の更新
				followerScrollInfo_.SetScrollLimit(followerList_.GetScrollLimitRect());
				followerScrollInfo_.ApplyScrollLimit();
			}
		}

		/// <summary>
		/// 編集冒険者一覧を作成します。
		/// </summary>
		private void CreateEditList()
		{
			DestroyEditList();
			
			editList_ = new FollowStockList(FollowStockList.Mode.Edit);
			solritor.Debug.Assert(editList_ != null);
		}
		
		/// <summary>
		/// 編集冒険者一覧を破棄します。
		/// </summary>
		private void DestroyEditList()
		{
			if (editList_ != null) {
				editList_.PreDestroy();
				editList_ = null;
			}
		}
		
		/// <summary>
		/// 編集冒険者一覧表示処理を行います。
		/// </summary>
		private void SetupEditListDisp()
		{
			// Row and icon decisions for the edit list are handled in ProcEdit, not here.
			if (editList_ != null) {
				// ボタンの後始末
				if (editScrollInfo_.IsScrollDone()) {
					editList_.ResetAllButton();
				}

				// 表示
				editList_.SetDisp(isDisp_ && IsEditListViewing());
				editList_.SetOperate(isOperate_ && IsEditListViewing() && !IsStockListCovererOperating());
				editList_.SetScrollPos(editScrollInfo_.GetScrollPos());
				// アップデート
				editList_.Update();

				// スクロール制限の更新
				editScrollInfo_.SetScrollLimit(editList_.GetScrollLimitRect());
				editScrollInfo_.ApplyScrollLimit();
			}
		}
		
		/// <summary>
		/// タイムライン冒険者一覧を作成します。
		/// </summary>
		private void CreateTimelineList()
		{
			DestroyTimelineList();
			
			timelineLists_ = new TimelineList[TIMELINE_LIST_LEVEL_MAX];
			solritor.Debug.Assert(timelineLists_ != null);
			for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; ++i) {
				if (i == 0) {
					timelineLists_[i] = new TimelineList(i, null);
				}
				else {
					// 親列を指定します。
					timelineLists_[i] = new TimelineList(i, timelineLists_[0]);
				}
				solritor.Debug.Assert(timelineLists_[i] != null);
				if (i == 0) {
					timelineLists_[i].SetTimelines(new TimelineContainer(), null);
				}
				else {
					timelineLists_[i].SetParentTimeline(null, null);
				}
				timelineLists_[i].SetDateTimeDisp(i == 0);
			}

			rootTlData_ = null;
			descendIndexes_ = new List<int>();
			newestTlData_ = null;
			prevTopTimelineNum_ = 0;
			isTimelineQuerying_ = false;
		}
		
		/// <summary>
		/// タイムライン冒険者一覧を破棄します。
		/// </summary>
		private void DestroyTimelineList()
		{
			newestTlData_ = null;
			descendIndexes_ = null;
			rootTlData_ = null;
			if (timelineLists_ != null) {
				for (int i = TIMELINE_LIST_LEVEL_MAX - 1; i >= 0; --i) {
					if (timelineLists_[i] != null) {
						timelineLists_[i].PreDestroy();
						timelineLists_[i] = null;
					}
				}
				timelineLists_ = null;
			}
		}
		
		/// <summary>
		/// タイムライン冒険者一覧表示処理を行います。
		/// </summary>
		private void SetupTimelineListDisp()
		{
			// 移動処理
			ProcMove();
			
			if (timelineLists_ != null) {
				Vector2 itemDispSize = TimelineList.GetSuitableDispSize();
				
				for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; ++i) {
					if (timelineLists_[i] != null) {
						// ボタンの後始末
						if (timelineScrollInfoes_[i].IsScrollDone()) {
							timelineLists_[i].ResetAllButton();
						}
						
						// 表示
						bool isDisp;
						// When no slide is running, only the list at the current level is shown;
						// during a slide, any level within one of the fractional dispLevel_ is
						// shown, so at 0.4 levels 0 and 1 are visible.
						if (dispLevel_ == (float)currentLevel_) {
							isDisp = isDisp_ && IsTimelineListViewing() && i == dispLevel_;
						}
						else {
							isDisp = isDisp_ && IsTimelineListViewing() && (i >= dispLevel_ - 1 && i <= dispLevel_ + 1);
						}
						// Timeline lists can be operated only in the select step; stamp picking,
						// the send dialog and sending lock them.
						bool isOperate = isOperate_ && IsTimelineListViewing() && (state_ == State.Timeline && step_ == STEP_TIMELINE_SELECT);
						timelineLists_[i].SetDisp(isDisp);
						timelineLists_[i].SetOperate(isOperate);
						// Each level sits one list width to the right of the previous one, shifted
						// by dispLevel_; with a width of 640 and dispLevel_ 0.5, level 0 is at x
						// -320 and level 1 at x 320.
						timelineLists_[i].SetPos(new Vector3(itemDispSize.x * (i - dispLevel_), 0, 0));
						
						timelineLists_[i].SetScrollPos(timelineScrollInfoes_[i].GetScrollPos());
						
						// アップデート
						timelineLists_[i].UpdateInfo();
						
						// スクロール制限の更新
						timelineScrollInfoes_[i].SetScrollLimit(timelineLists_[i].GetScrollLimitRect());
						timelineScrollInfoes_[i].ApplyScrollLimit();
						
						// Level 0 tracks its newest entry and entry count so that a change of
						// content moves the scroll position and highlight instead of leaving them
						// pointing at shifted rows.
						if (i == 0) {
							TimelineData tData = timelineLists_[i].GetNewestTimeline();
							int tCnt = timelineLists_[i].GetTimelineNum();
							int hlIdx = timelineLists_[i].GetHighlightItemIndex();
							// A new newest entry clears the scroll and jumps to the limit's yMin,
							// then reapplies the limit and refreshes the list before remembering
							// the entry.
							if (tData != null && tData != newestTlData_) {
								// 最新が更新された

								Rect limitRect = timelineLists_[i].GetScrollLimitRect();
								Vector2 scrollPos = new Vector2(0, limitRect.yMin);

								timelineScrollInfoes_[i].Clear();
								timelineScrollInfoes_[i].SetScrollPos(scrollPos);

								timelineScrollInfoes_[i].ApplyScrollLimit();
								timelineLists_[i].SetScrollPos(timelineScrollInfoes_[i].GetScrollPos());
								timelineLists_[i].UpdateInfo();

								newestTlData_ = tData;
							}
							else if (tCnt != prevTopTimelineNum_) {
								// 中継が進んでいる

								Vector2 scrollPos = timelineScrollInfoes_[i].GetScrollPos();
								float scrollY = scrollPos.y;
								Vector2 itemSize = TimelineItem.GetSuitableDispSize();
								scrollPos.y = scrollY + -itemSize.y * (tCnt - prevTopTimelineNum_);

								timelineScrollInfoes_[i].SetScrollPos(scrollPos);

								timelineScrollInfoes_[i].ApplyScrollLimit();
								timelineLists_[i].SetScrollPos(timelineScrollInfoes_[i].GetScrollPos());
								if (hlIdx >= 0) {
									timelineLists_[i].SetHighlightItemIndex(hlIdx + (tCnt - prevTopTimelineNum_));
								}
								timelineLists_[i].UpdateInfo();
	
								prevTopTimelineNum_ = tCnt;
							}
						}
						
						// 表示更新
						timelineLists_[i].UpdateDisp();
					}
				}
				
				// ストックリスト
				TimelineList tList = timelineLists_[currentLevel_];
				// Only the list at the current level can report a decision.
				if (tList.IsDecide()) {
					tList.ResetDecide();
					TimelineData tData = tList.GetResultItemTimeline();
					if (tData != null) {
						SoundManager.Play("KET01");
						int k = tList.GetResultItemIndex();
						// Entries of event type None open the stamp flow rather than a sub-list, so
						// they get no highlight.
						if (tData.EventType != TimelineEventType.None) {
							tList.SetHighlightItemIndex(k);
						}
						
						// 0番目のタイムライン（≒一番上）なら、受け取ったタイムラインだけど、今プレイヤーにあるイベントデータを下にたどって行った方が確実に最新のデータになっている。消えていないデータが取れる。
						if (currentLevel_ == 0 && !string.IsNullOrEmpty(tData.Key)) {
							TimelineData metaData = TimelineMng.GetInstance().ReceiveTimelines.SearchTimelineByKey(tData.Key);
							if (metaData != null) {
								tData = metaData;
							}
						}
						
						// An entry opens a sub-list only if it has sub-events and the current
						// level is not the deepest, so entries on level 2 never open further.
						if (tData.SubEventNum > 0 && currentLevel_ < TIMELINE_LIST_LEVEL_MAX - 1) {
							TimelineList subList = timelineLists_[currentLevel_ + 1];

							// At level 0 the chosen entry becomes the new root and the index path
							// is cleared; its sub-events are filled from the locally saved event
							// when one exists.
							if (currentLevel_ == 0) {
								IDictionary ev = GameSave.SearchDungeonEventByKey(tData.Key);
								if (ev != null) {
									TimelineDataHelper.ParseEventToTimeline(tData, ev, 0);
									TimelineDataHelper.CompleteTimelinesForFollow(tList.GetTimelines());
								}
								else {
									// With no local event, a lone sub-event of type None is taken to
									// mean the sub-events were not yet fetched; the blocking
									// request fills them in and rebuilds the completed timelines.
									if (tData.SubEventNum == 1 && tData.SubEvents[0].EventType == TimelineEventType.None) {
										NetRequest req = NetRequestFactory.BuildGetSubEventsRequest(GetCurrentContext().GetPlayerID(), tData.Key, true);
										req.Block = true;
										req.Callback += delegate(IDictionary<string, object> response) {
											if (response.ContainsKey("subEvents") && response["subEvents"] != null) {
												// The event dictionary is rebuilt from the entry,
												// its subEvents are replaced with the fetched list,
												// and it is parsed back so the entry and the
												// completed level-0 timelines include them.
												IList subEvs = response["subEvents"] as IList;
												if (subEvs != null) {
													ev = new Dictionary<string, object>();
													TimelineDataHelper.ParseTimelineToEvent(ev, tData, 0);
													// The non-generic IDictionary view is used for
													// Contains and Add on the new dictionary.
													if (((IDictionary)ev).Contains("subEvents")) {
														ev["subEvents"] = subEvs;
													}
													else {
														((IDictionary)ev).Add("subEvents", subEvs);
													}
													TimelineDataHelper.ParseEventToTimeline(tData, ev, 0);
													TimelineDataHelper.CompleteTimelinesForFollow(tList.GetTimelines());
												}
											}
										};
										NetServiceLocator.GetService().SendRequest(req);
									}
								}
								
								// プロパティの作り直しを行います。
								rootTlData_ = tData;
								descendIndexes_.Clear();
							}
							else {
								// Below level 0, the chosen index is appended, so the path to the
								// next sub-list is the root plus descendIndexes_.
								descendIndexes_.Add(k);
							}

							// サブ列を構築するために、親を伝播させます。
							if (!subList.IsParentTimelineEqual(rootTlData_, descendIndexes_)) {
								timelineScrollInfoes_[currentLevel_ + 1].Clear();
								for (int plusIdx = currentLevel_ + 1; plusIdx < TIMELINE_LIST_LEVEL_MAX; ++plusIdx) {
									timelineLists_[plusIdx].ResetHighlightItemIndex();
								}
							}
							subList.SetParentTimeline(rootTlData_, descendIndexes_);

							// currentLevel_ changes at once while dispLevel_ slides to it over
							// TIMELINE_LIST_MOVE_TIME frames.
							currentLevel_ += 1;
							StartMove(currentLevel_);
						}

						// クエスト達成情報
						QuestDataHelper.SetupCompletedQuestsForTimeline(tData);
					}
				}
				else if (tList.IsIconButtonDecide()) {
					tList.ResetIconButtonDecide();
					TimelineData tData = tList.GetResultItemTimeline();
					if (tData != null) {
						SoundManager.Play("KET01");
						PlayerData pData = tList.GetResultButtonPlayerData();
						string itemID = tList.GetResultButtonItemID();
						// Icon targets are checked in order: a player opens the snapshot, a
						// consumable or ingredient ID opens item detail with a new EquipmentData,
						// and an enemy ID opens enemy detail; any other ID does nothing.
						if (pData != null) {
							selectPlayer_ = pData;
							prevStateForSnapshot_ = state_;
							nextState_ = State.Snapshot;
						}
						else if (ConsumableItemData.IsValidID(itemID) || IngredientItemData.IsValidID(itemID)) {
							selectEquip_ = new EquipmentData(itemID, string.Empty);
							selectEquip_.CompleteProperty();
							prevStateForItemDetail_ = state_;
							nextState_ = State.ItemDetail;
						}
						else if (EnemyData.IsValidID(itemID)) {
							// Enemy detail stores no previous state because Return from it always
							// goes back to the timeline.
							selectEnemy_ = new EnemyData(tList.GetResultButtonItemID());
							nextState_ = State.EnemyDetail;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// フォロー冒険者検索を作成します。
		/// </summary>
		private void CreateSearch()
		{
			DestroySearch();
			
			search_ = FollowSearch.Create();
			solritor.Debug.Assert(search_ != null);
		}
		
		/// <summary>
		/// フォロー冒険者検索を破棄します。
		/// </summary>
		private void DestroySearch()
		{
			if (search_ != null) {
				FollowSearch.Destroy(search_);
				search_ = null;
			}
		}
		
		/// <summary>
		/// フォロー冒険者検索処理を行います。
		/// </summary>
		private void SetupSearchDisp()
		{
			if (search_ != null) {
				// While the keyboard is open, its text and in-progress input are copied into the
				// search form every frame.
				if (keyboard_ != null) {
					search_.SetSearchName(keyboard_.text);
					search_.inputtingText = keyboard_.ime;
					
					// The keyboard closes when it reports done or on any touch; an accepted
					// non-null name starts a search only if it differs from the last one searched,
					// so repeating the same name does not fetch again.
					if (keyboard_.done || solritor.Pad.IsTouchOn()) {
						if (!keyboard_.wasCanceled) {
							SoundManager.Play("KET02");
							if (keyboard_.text != null && keyboard_.text != lastSearchName_) {
								FollowStockContext context = GetCurrentContext();
								context.SetSearchName(keyboard_.text);
								context.StartNet();
								lastSearchName_ = keyboard_.text;
							}
						}
						else {
							SoundManager.Play("CANCEL01");
							// A cancelled keyboard restores the name saved when it was opened.
							search_.SetSearchName(keepName_);
						}
						keyboard_.Terminate();
						keyboard_ = null;
						search_.inputting = false;
						search_.inputtingText = string.Empty;
					}
				}

				for (int i = 0; i < (int)FollowSearch.BTN_ID.NUM; ++i) {
					if (search_.IsButtonDecide((FollowSearch.BTN_ID)i)) {
						search_.ResetAllButton();
						if (i == (int)FollowSearch.BTN_ID.FORM) {
							SoundManager.Play("KET02");
							FollowStockContext context = GetCurrentContext();
							// The keyboard opens only when no request for the page is pending and
							// none is already open; the current name is saved for a later cancel.
							if (!context.IsNetBusy() && keyboard_ == null) {
								keepName_ = search_.GetSearchName();
								keyboard_ = new UIKeyboard(search_.GetSearchName(), TouchScreenKeyboardType.Default, true);
								search_.inputting = true;
								search_.inputtingText = string.Empty;
							}
						}
						break;
					}
				}
				
				// 表示
				search_.SetDisp(isDisp_ && IsSearchViewing());
				search_.SetOperate(isOperate_ && IsSearchViewing());
				
				search_.ManualUpdate();
			}
		}
		
		/// <summary>
		/// フォロー冒険者検索一覧を作成します。
		/// </summary>
		private void CreateSearchList()
		{
			DestroySearchList();
			
			searchList_ = new FollowStockList(FollowStockList.Mode.Search);
			solritor.Debug.Assert(searchList_ != null);
		}

		/// <summary>
		/// フォロー冒険者検索一覧を破棄します。
		/// </summary>
		private void DestroySearchList()
		{
			if (searchList_ != null) {
				searchList_.PreDestroy();
				searchList_ = null;
			}
		}
		
		/// <summary>
		/// フォロー冒険者検索一覧表示処理を行います。
		/// </summary>
		private void SetupSearchListDisp()
		{
			if (searchList_ != null) {
				// ボタンの後始末
				if (searchScrollInfo_.IsScrollDone()) {
					searchList_.ResetAllButton();
				}
				
				// ストックリスト
				if (searchList_.IsDecide()) {
					searchList_.ResetDecide();
					SoundManager.Play("KET01");
					// A decided search row always opens a timeline page for its player, and any
					// open dialog is cancelled first.
					PlayerData pData = searchList_.GetResultItemPlayerData();
					dlgWin_.CancelDialog();
					TransToNew(CreateTimelineContext(pData));
					nextState_ = State.Timeline;
				}
				else if (searchList_.IsIconButtonDecide()) {
					searchList_.ResetIconButtonDecide();
					SoundManager.Play("KET01");
					PlayerData pData = searchList_.GetResultItemPlayerData();
					if (pData != null) {
						selectPlayer_ = pData;
						prevStateForSnapshot_ = state_;
						nextState_ = State.Snapshot;
					}
				}
				
				// 表示
				searchList_.SetDisp(isDisp_ && IsSearchListViewing());
				searchList_.SetOperate(isOperate_ && IsSearchListViewing() && !IsStockListCovererOperating());
				searchList_.SetScrollPos(searchScrollInfo_.GetScrollPos());
				// アップデート
				searchList_.Update();

				// スクロール制限の更新
				searchScrollInfo_.SetScrollLimit(searchList_.GetScrollLimitRect());
				searchScrollInfo_.ApplyScrollLimit();
			}
		}

		/// <summary>
		/// スタンプ一覧を作成します。
		/// </summary>
		private void CreateStampList()
		{
			DestroyStampList();

			stampList_ = new TimelineStampList();
			solritor.Debug.Assert(stampList_ != null);
		}

		/// <summary>
		/// スタンプ一覧を破棄します。
		/// </summary>
		private void DestroyStampList()
		{
			if (stampList_ != null) {
				stampList_.PreDestroy();
				stampList_ = null;
			}
		}

		/// <summary>
		/// スタンプ一覧表示処理を行います。
		/// </summary>
		private void SetupStampListDisp()
		{
			if (stampList_ != null) {
				// ボタンの後始末
				if (stampScrollInfo_.IsScrollDone()) {
					stampList_.ResetAllButton();
				}

				// ストックリスト
				if (stampList_.IsDecide()) {
					stampList_.ResetDecide();
					SoundManager.Play("KET01");
				}
				
				// 表示
				stampList_.SetDisp(isDisp_ && IsStampListViewing());
				// The stamp list stops being operable only while the dialog is being operated.
				stampList_.SetOperate(isOperate_ && IsStampListViewing() && !IsStampListCovererOperating());
				stampList_.SetScrollPos(stampScrollInfo_.GetScrollPos());
				// アップデート
				stampList_.Update();

				// スクロール制限の更新
				stampScrollInfo_.SetScrollLimit(stampList_.GetScrollLimitRect());
				stampScrollInfo_.ApplyScrollLimit();
			}
		}

		/// <summary>
		/// スナップショット表示を作成します。
		/// </summary>
		private void CreateSnapshotDisplay()
		{
			DestroySnapshotDisplay();
			
			snapshot_ = new TimelineSnapshotDisplay();
			solritor.Debug.Assert(snapshot_ != null);
		}

		/// <summary>
		/// スナップショット表示を破棄します。
		/// </summary>
		private void DestroySnapshotDisplay()
		{
			if (snapshot_ != null) {
				snapshot_.PreDestroy();
				snapshot_ = null;
			}
		}

		/// <summary>
		/// スナップショット表示表示処理を行います。
		/// </summary>
		private void SetupSnapshotDisplayDisp()
		{
			if (snapshot_ != null) {
				snapshot_.SetDisp(isDisp_ && IsSnapshotViewing());
				snapshot_.SetOperate(isOperate_ && IsSnapshotViewing());
				// The selected player is passed every frame, so the snapshot follows any change of
				// selectPlayer_.
				snapshot_.SetPlayerData(selectPlayer_);
				
				snapshot_.Update();
				
				// ボタンの後始末
				for (int i = 0; i < (int)TimelineSnapshotDisplay.BTN_ID.NUM; ++i) {
					if (snapshot_.IsButtonDecide((TimelineSnapshotDisplay.BTN_ID)i)) {
						snapshot_.ResetAllButton();
						PlayerEquipSlot eqpSlot = snapshot_.GetButtonEquipSlot((TimelineSnapshotDisplay.BTN_ID)i);
						// While equipment can be changed, a tap only resets the buttons; otherwise
						// the equipment in the tapped slot opens item detail if it has a non-empty
						// ID.
						if (snapshot_.IsEquipChangable()) {
							// ユニーク枠変更
						}
						else {
							SoundManager.Play("KET01");
							// 装備詳細へ
							if (selectPlayer_ != null) {
								EquipmentData equip = selectPlayer_.GetEquip(eqpSlot);
								if (equip != null && !string.IsNullOrEmpty(equip.EquipmentID)) {
									selectEquip_ = equip;
									prevStateForItemDetail_ = state_;
									nextState_ = State.ItemDetail;
								}
							}
						}
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// アイテム詳細を作成します。
		/// </summary>
		private void CreateItemDisplay()
		{
			DestroyItemDisplay();
			
			itemDisp_ = new TimelineItemDisplay();
			solritor.Debug.Assert(itemDisp_ != null);
			// The item display is set to Normal mode once, at creation.
			itemDisp_.SetMode(TimelineItemDisplay.Mode.Normal);
		}

		/// <summary>
		/// アイテム詳細を破棄します。
		/// </summary>
		private void DestroyItemDisplay()
		{
			if (itemDisp_ != null) {
				itemDisp_.PreDestroy();
				itemDisp_ = null;
			}
		}
		
		/// <summary>
		/// アイテム詳細表示処理を行います。
		/// </summary>
		private void SetupItemDisplayDisp()
		{
			if (itemDisp_ != null) {
				itemDisp_.SetDisp(isDisp_ && IsItemDetailViewing());
				itemDisp_.SetOperate(isOperate_ && IsItemDetailViewing());
				itemDisp_.SetEquipmentData(selectEquip_);
				
				// The display is updated before the quest information is applied to it.
				itemDisp_.Update();
				
				// クエスト達成情報
				QuestDataHelper.SetupCompletedQuestsForItemDetail(itemDisp_);
			}
		}

		/// <summary>
		/// 敵情報詳細表示を作成します。
		/// </summary>
		private void CreateEnemyDisplay()
		{
			DestroyEnemyDisplay();
			
			enemyDisp_ = new TimelineEnemyDisplay();
			solritor.Debug.Assert(enemyDisp_ != null);
		}

		/// <summary>
		/// 敵情報詳細表示を破棄します。
		/// </summary>
		private void DestroyEnemyDisplay()
		{
			if (enemyDisp_ != null) {
				enemyDisp_.PreDestroy();
				enemyDisp_ = null;
			}
		}
		
		/// <summary>
		/// 敵情報詳細表示表示処理を行います。
		/// </summary>
		private void SetupEnemyDisplayDisp()
		{
			if (enemyDisp_ != null) {
				enemyDisp_.SetDisp(isDisp_ && IsEnemyDetailViewing());
				enemyDisp_.SetOperate(isOperate_ && IsEnemyDetailViewing());
				enemyDisp_.SetEnemyData(selectEnemy_);
				
				enemyDisp_.Update();
				
				// クエスト達成情報
				QuestDataHelper.SetupCompletedQuestsForEnemyDetail(enemyDisp_);
			}
		}

		/// <summary>
		/// 背景を作成します。
		/// </summary>
		private void CreateBg()
		{
			DestroyBg();
			
			bg_ = new CommonBg();
			solritor.Debug.Assert(bg_ != null);
		}

		/// <summary>
		/// 背景を破棄します。
		/// </summary>
		private void DestroyBg()
		{
			if (bg_ != null) {
				bg_.PreDestroy();
				bg_ = null;
			}
		}
		
		/// <summary>
		/// 背景表示処理を行います。
		/// </summary>
		private void SetupBgDisp()
		{
			if (bg_ != null) {
				// 表示
				bg_.SetDisp(isDisp_);
				bg_.SetOperate(isOperate_);
				
				bg_.Update();
			}
		}
		
		/// <summary>
		/// ダイアログウィンドウを作成します。
		/// </summary>
		private void CreateDialogWindow()
		{
			DestroyDialogWindow();
			
			// The dialog window belongs to DialogWindowMng, so it is released through that manager
			// rather than with PreDestroy.
			dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow(0, string.Empty);
			solritor.Debug.Assert(dlgWin_ != null);
		}

		/// <summary>
		/// ダイアログウィンドウを破棄します。
		/// </summary>
		private void DestroyDialogWindow()
		{
			if (dlgWin_ != null) {
				DialogWindowMng.GetInstance().DestroyDialogWindow(dlgWin_);
				dlgWin_ = null;
			}
		}
		
		/// <summary>
		/// ダイアログウィンドウ表示処理を行います。
		/// </summary>
		private void SetupDialogWindowDisp()
		{
			if (dlgWin_ != null) {
				dlgWin_.SetDisp(isDisp_);
			}
		}
		
		/// <summary>
		/// 自分のフォロー一覧を作り直します。
		/// </summary>
		public void RemakeAllMyFollowList()
		{
			FollowStockContext context = GetCurrentContext();
			// Only the local player's follow page is resynchronised with FollowData; on any other
			// page this does nothing.
			if (context.GetPlayerID() == GameSave.PlayerID && context.GetMode() == FollowStockContext.Mode.Follow) {
				context.SyncWithFollowData();
			}
		}

		/// <summary>
		/// 状態を変更します。
		/// </summary>
		/// <param name="state"></param>
		private void ChangeState(State state)
		{
			state_ = state;
			// Every state change restarts the state's step machine at its first step.
			step_ = 0;
			subStep_ = 0;
		}
		
		/// <summary>
		/// ステップを変更します。
		/// </summary>
		/// <param name="step"></param>
		private void ChangeStep(int step)
		{
			step_ = step;
			// A step change restarts its sub-step, so each step opens its dialog or request from
			// sub-step 0.
			subStep_ = 0;
		}
		
		/// <summary>
		/// サブステップを変更します。
		/// </summary>
		/// <param name="subStep"></param>
		private void ChangeSubStep(int subStep)
		{
			subStep_ = subStep;
		}

		/// <summary>
		/// フォロー登録処理のステップを変更します。
		/// </summary>
		/// <param name="followStep"></param>
		private void ChangeFollowStep(int followStep)
		{
			followStep_ = followStep;
			// The follow flow keeps its own step and sub-step so it can run alongside any state's
			// step machine.
			followSubStep_ = 0;
		}

		/// <summary>
		/// フォロー登録処理のサブステップを変更します。
		/// </summary>
		/// <param name="followSubStep"></param>
		private void ChangeFollowSubStep(int followSubStep)
		{
			followSubStep_ = followSubStep;
		}

		/// <summary>
		/// 状態を処理します。
		/// </summary>
		private void ProcState()
		{
			// FollowerList, Search, Snapshot and the detail states have no step machine; their
			// input is handled in the display passes.
			switch (state_) {
			case State.FollowList:
				ProcFollowList();
				break;
			case State.Edit:
				ProcEdit();
				break;
			case State.Timeline:
				ProcTimeline();
				break;
			}
			// ProcFollow runs in every state because registration can be started from any page or
			// from a snapshot.
			ProcFollow();
		}
		
		/// <summary>
		/// フォロー登録処理を進行します。
		/// </summary>
		private void ProcFollow()
		{
			// The flow goes CONFIRM, then ADD_SLOT_CONFIRM when slots are full, then
			// ADD_SLOT_EXECUTE with enough Gold or BUY_GOLD_CONFIRM without it; each detour
			// returns to CONFIRM so the follow is asked about again.
			switch (followStep_) {
			case STEP_FOLLOW_IDLE:
				break;
			case STEP_FOLLOW_CONFIRM:
				switch (followSubStep_) {
				case 0:
					// The target is the snapshot player while a snapshot is shown, otherwise the
					// current page's player.
					if (IsSnapshotViewing()) {
						FollowUty.StartFollowConfirmDialog(dlgWin_, selectPlayer_);
					}
					else {
						FollowUty.StartFollowConfirmDialog(dlgWin_, GetCurrentContext().GetPlayerData());
					}
					ChangeFollowSubStep(1);
					break;
				case 1:
					if (dlgWin_.IsDialogEnd()) {
						if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
							// Slot space is checked only after the user accepts, so a full slot
							// list diverts to adding slots instead of registering.
							if (FollowData.Follow.IsMyFollowingSlotFull()) {
								ChangeFollowStep(STEP_FOLLOW_ADD_SLOT_CONFIRM);
							}
							else {
								if (IsSnapshotViewing()) {
									if (selectPlayer_ != null && !string.IsNullOrEmpty(selectPlayer_.PlayerID)) {
										GetCurrentContext().SetRegisterPlayerID(selectPlayer_.PlayerID);
										// 自分のフォロー一覧にある、対象のプレイヤーをフォローから外すのはここでは不要です。
										// 理由は、自分のフォロー一覧で一番上のプレイヤーをタップすると、対象のプレイヤー（自分のフォロー一覧の一番上のプレイヤー）の
										// フォロワー一覧が表示され、そこから再び対象のプレイヤー（自分のフォロー一覧の一番上のプレイヤー）にスナップショットで飛び、そこでフォローすることは無いためです。
										GetCurrentContext().StartNetForRegister();
										// The request is started, the local list is resynchronised
										// and the flow returns to idle without waiting for the
										// server's reply.
										RemakeAllMyFollowList();
									}
								}
								else {
									GetCurrentContext().SetRegisterPlayerID(GetCurrentContext().GetPlayerID());
									// 自分のフォロー一覧にある、対象のプレイヤーをフォローから外すのはここでは不要です。
									// 理由は、自分のフォロー一覧で一番上のプレイヤーをタップすると、対象のプレイヤー（自分のフォロー一覧の一番上のプレイヤー）の
									// フォロワー一覧が表示され、そこから再び対象のプレイヤー（自分のフォロー一覧の一番上のプレイヤー）にスナップショットで飛び、
									// そこでフォローすることは無いためです。
									GetCurrentContext().StartNetForRegister();
									RemakeAllMyFollowList();
								}
								ChangeFollowStep(STEP_FOLLOW_IDLE);
							}
						}
						else {
							ChangeFollowStep(STEP_FOLLOW_IDLE);
						}
					}
					break;
				}
				break;
			case STEP_FOLLOW_BUY_GOLD_CONFIRM:
				switch (followSubStep_) {
				case 0:
					// Without billing products the purchase dialog is skipped with a warning and
					// the flow returns to the follow confirmation.
					List<string> pIDs = BillingServiceLocator.GetService().GetProductList();
					if (pIDs != null && pIDs.Count > 0) {
						FollowUty.StartBuyGoldConfirmDialog(dlgWin_);
						ChangeFollowSubStep(1);
					}
					else {
						solritor.Debug.Warning("FollowScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
						ChangeFollowStep(STEP_FOLLOW_CONFIRM);
					}
					break;
				case 1:
					if (dlgWin_.IsDialogEnd()) {
						// An empty product ID means no product was chosen, which returns to the
						// follow confirmation.
						productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);
						if (!string.IsNullOrEmpty(productID_)) {
							ChangeFollowStep(STEP_FOLLOW_BUY_GOLD_EXECUTE);
						}
						else {
							// フォロー登録確認
							ChangeFollowStep(STEP_FOLLOW_CONFIRM);
						}
					}
					break;
				}
				break;
			case STEP_FOLLOW_BUY_GOLD_EXECUTE:
				// The purchase is started and the flow returns to the follow confirmation at once,
				// without waiting for its result.
				BillingServiceLocator.GetService().Purchase(productID_);
				// フォロー登録確認
				ChangeFollowStep(STEP_FOLLOW_CONFIRM);
				break;
			case STEP_FOLLOW_ADD_SLOT_CONFIRM:
				switch (followSubStep_) {
				case 0:
					FollowUty.StartAddSlotConfirmDialog(dlgWin_);
					ChangeFollowSubStep(1);
					break;
				case 1:
					if (dlgWin_.IsDialogEnd()) {
						if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
							// Adding slots needs at least 100 Gold; with 99 the flow offers a
							// purchase instead, with 100 it sends the request.
							if (InventoryData.Inventory.Gold >= 100) {
								ChangeFollowStep(STEP_FOLLOW_ADD_SLOT_EXECUTE);
							}
							else {
								ChangeFollowStep(STEP_FOLLOW_BUY_GOLD_CONFIRM);
							}
						}
						else {
							ChangeFollowStep(STEP_FOLLOW_CONFIRM);
						}
					}
					break;
				}
				break;
			case STEP_FOLLOW_ADD_SLOT_EXECUTE:
				switch (followSubStep_) {
				case 0:
					// The blocking request passes the local player ID and 5; sub-step 1 then waits
					// until one of the callbacks changes the step.
					NetRequest req = NetRequestFactory.BuildAddFollowSlotsRequest(GameSave.PlayerID, 5);
					req.Block = true;
					req.Callback += delegate(IDictionary<string, object> response) {
						// The slot count and Gold are overwritten only when the response contains
						// them, then the local list is resynchronised and the notice is shown.
						if (response.ContainsKey("size") && response["size"] != null) {
							FollowData.Follow.MaxFollowingSlots = Convert.ToInt32(response["size"].ToString());
						}
						if (response.ContainsKey("gold") && response["gold"] != null) {
							InventoryData.Inventory.Gold = Convert.ToInt32(response["gold"].ToString());
						}
						RemakeAllMyFollowList();
						ChangeFollowStep(STEP_FOLLOW_ADD_SLOT_NOTIFY);
					};
					req.ErrorCallback += delegate(IDictionary<string, object> response) {
						ChangeFollowStep(STEP_FOLLOW_CONFIRM);
					};
					NetServiceLocator.GetService().SendRequest(req);
					ChangeFollowSubStep(1);
					break;
				case 1:
					break;
				}
				break;
			case STEP_FOLLOW_ADD_SLOT_NOTIFY:
				switch (followSubStep_) {
				case 0:
					FollowUty.StartAddSlotNotifyDialog(dlgWin_);
					ChangeFollowSubStep(1);
					break;
				case 1:
					if (dlgWin_.IsDialogEnd()) {
						// After the notice the flow returns to the follow confirmation for the
						// same target.
						ChangeFollowStep(STEP_FOLLOW_CONFIRM);
					}
					break;
				}
				break;
			}
			
			// フォロー設定判定
			SetContextFollowSettable(followStep_ == STEP_FOLLOW_IDLE);
		}
		
		/// <summary>
		/// フォロー冒険者一覧の処理を行います。
		/// </summary>
		private void ProcFollowList()
		{
			// Adding slots from the follow list's add button runs in step_ and subStep_; unlike
			// ProcFollow, Gold is checked before the confirmation, and every path ends back at
			// SELECT.
			switch (step_) {
			case STEP_FOLLOW_LIST_SELECT:
				if (followList_.IsAddButtonDecide()) {
					followList_.ResetAddButtonDecide();
					SoundManager.Play("KET02");
					// コレクションスロット追加
					if (InventoryData.Inventory.Gold >= 100) {
						ChangeStep(STEP_FOLLOW_LIST_ADD_SLOT_CONFIRM);
					}
					else {
						ChangeStep(STEP_FOLLOW_LIST_BUY_GOLD_CONFIRM);
					}
				}
				break;
			case STEP_FOLLOW_LIST_BUY_GOLD_CONFIRM:
				switch (subStep_) {
				case 0:
					List<string> pIDs = BillingServiceLocator.GetService().GetProductList();
					if (pIDs != null && pIDs.Count > 0) {
						FollowUty.StartBuyGoldConfirmDialog(dlgWin_);
						ChangeSubStep(1);
					}
					else {
						solritor.Debug.Warning("FollowScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
						ChangeStep(STEP_FOLLOW_LIST_SELECT);
					}
					break;
				case 1:
					if (dlgWin_.IsDialogEnd()) {
						productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);
						if (!string.IsNullOrEmpty(productID_)) {
							ChangeStep(STEP_FOLLOW_LIST_BUY_GOLD_EXECUTE);
						}
						else {
							ChangeStep(STEP_FOLLOW_LIST_SELECT);
						}
					}
					break;
				}
				break;
			case STEP_FOLLOW_LIST_BUY_GOLD_EXECUTE:
				// The purchase is started without waiting, and the list returns to selection.
				BillingServiceLocator.GetService().Purchase(productID_);
				ChangeStep(STEP_FOLLOW_LIST_SELECT);
				break;
			case STEP_FOLLOW_LIST_ADD_SLOT_CONFIRM:
				switch (subStep_) {
				case 0:
					FollowUty.StartAddSlotConfirmDialog(dlgWin_);
					ChangeSubStep(1);
					break;
				case 1:
					if (dlgWin_.IsDialogEnd()) {
						if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
							ChangeStep(STEP_FOLLOW_LIST_ADD_SLOT_EXECUTE);
						}
						else {
							ChangeStep(STEP_FOLLOW_LIST_SELECT);
						}
					}
					break;
				}
				break;
			case STEP_FOLLOW_LIST_ADD_SLOT_EXECUTE:
				switch (subStep_) {
				case 0:
					NetRequest req = NetRequestFactory.BuildAddFollowSlotsRequest(GameSave.PlayerID, 5);
					req.Block = true;
					req.Callback += delegate(IDictionary<string, object> response) {
						if (response.ContainsKey("size") && response["size"] != null) {
							FollowData.Follow.MaxFollowingSlots = Convert.ToInt32(response["size"].ToString());
						}
						if (response.ContainsKey("gold") && response["gold"] != null) {
							InventoryData.Inventory.Gold = Convert.ToInt32(response["gold"].ToString());
						}
						// On success the current page is refetched rather than resynchronised, so
						// the list shows the new slots.
						GetCurrentContext().StartNet();
						ChangeStep(STEP_FOLLOW_LIST_ADD_SLOT_NOTIFY);
					};
					req.ErrorCallback += delegate(IDictionary<string, object> response) {
						ChangeStep(STEP_FOLLOW_LIST_SELECT);
					};
					NetServiceLocator.GetService().SendRequest(req);
					ChangeSubStep(1);
					break;
				case 1:
					break;
				}
				break;
			case STEP_FOLLOW_LIST_ADD_SLOT_NOTIFY:
				switch (subStep_) {
				case 0:
					FollowUty.StartAddSlotNotifyDialog(dlgWin_);
					ChangeSubStep(1);
					break;
				case 1:
					if (dlgWin_.IsDialogEnd()) {
						ChangeStep(STEP_FOLLOW_LIST_SELECT);
					}
					break;
				}
				break;
			}
		}
		
		/// <summary>
		/// 編集冒険者一覧の処理を行います。
		/// </summary>
		private void ProcEdit()
		{
			// Unfollowing goes SELECT, where a row opens the dialog, then CONFIRM, where Decide
			// sends the request, then EXECUTE, which waits for the request before updating the
			// list.
			switch (step_) {
			case STEP_EDIT_SELECT:
				if (editList_.IsDecide()) {
					editList_.ResetDecide();
					SoundManager.Play("KET01");
					// The chosen row stays highlighted while the dialog is open.
					editList_.SetHighlightItemIndex(editList_.GetResultItemIndex());
					
					PlayerData pData = editList_.GetResultItemPlayerData();
					
					FollowUty.StartUnfollowConfirmDialog(dlgWin_, pData);

					// The decided row must carry player data, since its ID is read without a null
					// check; selectPlayerID_ is also used by the stamp flow.
					selectPlayerID_ = pData.PlayerID;

					ChangeStep(STEP_EDIT_CONFIRM);
				}
				else if (editList_.IsIconButtonDecide()) {
					editList_.ResetIconButtonDecide();
					SoundManager.Play("KET01");
					PlayerData pData = editList_.GetResultItemPlayerData();
					if (pData != null) {
						selectPlayer_ = pData;
						prevStateForSnapshot_ = state_;
						nextState_ = State.Snapshot;
					}
				}
				break;
			case STEP_EDIT_CONFIRM:
				if (dlgWin_.IsDialogEnd()) {
					if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
						// アンフォロー実行
						FollowStockContext context = GetCurrentContext();
						context.SetUnregisterPlayerID(selectPlayerID_);
						context.StartNet();
						ChangeStep(STEP_EDIT_EXECUTE);
					}
					else {
						editList_.ResetAllButton();
						editList_.ResetDecide();
						editList_.ResetHighlightItemIndex();
						ChangeStep(STEP_EDIT_SELECT);
					}
				}
				break;
			case STEP_EDIT_EXECUTE:
				// The local list is changed only after the page's request finishes, and is then
				// resynchronised with FollowData.
				if (!GetCurrentContext().IsNetBusy()) {
					FollowStockContext context = GetCurrentContext();

					context.DeletePlayer(selectPlayerID_);

					RemakeAllMyFollowList();
					
					editList_.ResetAllButton();
					editList_.ResetDecide();
					editList_.ResetHighlightItemIndex();
					ChangeStep(STEP_EDIT_SELECT);
				}
				break;
			}
		}

		/// <summary>
		/// タイムライン冒険者一覧の処理を行います。
		/// </summary>
		private void ProcTimeline()
		{
			// Stamp sending goes SELECT, then SELECT_STAMP, then SEND_STAMP_CONFIRM, then
			// SEND_STAMP_EXECUTE, and returns to SELECT when the request succeeds or fails.
			switch (step_) {
			case STEP_TIMELINE_SELECT:
				TimelineList tList = timelineLists_[currentLevel_];
				if (tList.IsAddButtonDecide()) {
					tList.ResetAddButtonDecide();
					SoundManager.Play("KET02");
					TimelineData tData = tList.GetResultItemTimeline();
					// Stamps can be sent only from an entry of event type None.
					if (tData != null && tData.EventType == TimelineEventType.None) {
						stampList_.ResetHighlightItemIndex();
						ChangeStep(STEP_TIMELINE_SELECT_STAMP);
					}
				}
				break;
			case STEP_TIMELINE_SELECT_STAMP:
				if (stampList_.IsDecide()) {
					stampList_.ResetDecide();
					SoundManager.Play("KET02");
					int index = stampList_.GetResultItemIndex();
					stampList_.SetHighlightItemIndex(index);
					selectStampID_ = stampList_.GetResultItemID();
					// An empty stamp ID leaves the flow in stamp picking with the highlight set.
					if (!string.IsNullOrEmpty(selectStampID_)) {
						ChangeStep(STEP_TIMELINE_SEND_STAMP_CONFIRM);
					}
				}
				break;
			case STEP_TIMELINE_SEND_STAMP_CONFIRM:
				switch (subStep_) {
				case 0:
					// The stamp goes to the current page's player, whose ID is kept for the
					// request.
					PlayerData pData = GetCurrentContext().GetPlayerData();
					
					FollowUty.StartSendStampConfirmDialog(dlgWin_, pData);
					
					selectPlayerID_ = pData.PlayerID;
					
					ChangeSubStep(1);
					break;
				case 1:
					if (dlgWin_.IsDialogEnd()) {
						if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
							ChangeStep(STEP_TIMELINE_SEND_STAMP_EXECUTE);
						}
						else {
							stampList_.ResetHighlightItemIndex();
							ChangeStep(STEP_TIMELINE_SELECT_STAMP);
						}
					}
					break;
				}
				break;
			case STEP_TIMELINE_SEND_STAMP_EXECUTE:
				switch (subStep_) {
				case 0:
					// The blocking request sends from the local player to the kept ID; on success
					// the send time is recorded through DateTimeManager and the page is refetched.
					NetRequest req = NetRequestFactory.BuildSendStampRequest(GameSave.PlayerID, selectPlayerID_, selectStampID_);
					req.Block = true;
					req.Callback += delegate(IDictionary<string, object> response) {
						DateTimeManager.SetupSendStamp();
						GetCurrentContext().StartNet();
						ChangeStep(STEP_TIMELINE_SELECT);
					};
					req.ErrorCallback += delegate(IDictionary<string, object> response) {
						ChangeStep(STEP_TIMELINE_SELECT);
					};
					NetServiceLocator.GetService().SendRequest(req);
					ChangeSubStep(1);
					break;
				case 1:
					break;
				}
				break;
			}
		}

		/// <summary>
		/// 冒険者一覧上で前のページに移動します。
		/// </summary>
		private void TransToPrev()
		{
			// On page 0 nothing changes; otherwise the restored page's shared views are emptied
			// and its fetch restarts, while an edit page is restored unchanged.
			if (contextIndex_ > 0) {
				contextIndex_ -= 1;

				switch (contexts_[contextIndex_].GetMode()) {
				case FollowStockContext.Mode.Follow:
					followList_.ClearList();
					followerList_.ClearList();
					contexts_[contextIndex_].StartNet();
					break;
				case FollowStockContext.Mode.Timeline:
					// リストのプレイヤー情報書き換えを防ぐには、新しく作って割り当てる必要があります。
					timelineLists_[0].SetTimelines(new TimelineContainer(), GetCurrentContext().GetPlayerID());
					contexts_[contextIndex_].StartNet();
					break;
				case FollowStockContext.Mode.Search:
					searchList_.ClearList();
					contexts_[contextIndex_].StartNet();
					break;
				}
			}
		}

		/// <summary>
		/// 冒険者一覧上で次のページに移動します。
		/// </summary>
		private void TransToNext()
		{
			// The index stops at the last page; no page is created or fetched.
			if (contextIndex_ < contexts_.Count - 1) {
				contextIndex_ += 1;
			}
		}

		/// <summary>
		/// 冒険者一覧上で新しいページに遷移します。
		/// 現在より先にあるページデータはすべて破棄します。
		/// </summary>
		/// <param name="context"></param>
		private void TransToNew(FollowStockContext context)
		{
			// With four pages and index 1, pages 3 and 2 are released, the new page is added as
			// page 2 and the index becomes 2.
			while (contexts_.Count > contextIndex_ + 1) {
				contexts_[contexts_.Count - 1].PreDestroy();
				contexts_.RemoveAt(contexts_.Count - 1);
			}
			contexts_.Add(context);
			contextIndex_ += 1;
		}

		/// <summary>
		/// 冒険者一覧上で現在のページを上書きします。
		/// 現在のページデータは破棄します。
		/// </summary>
		/// <param name="context"></param>
		private void TransOverwrite(FollowStockContext context)
		{
			solritor.Debug.Assert(contextIndex_ >= 0 && contextIndex_ < contexts_.Count);
			// The assertion only reports in debug builds; this check keeps an out-of-range index
			// from touching the list.
			if (contextIndex_ >= 0 && contextIndex_ < contexts_.Count) {
				contexts_[contextIndex_].PreDestroy();
				contexts_[contextIndex_] = context;
			}
		}

		/// <summary>
		/// 現在のプレイヤーデータを取得します。
		/// </summary>
		/// <returns></returns>
		private FollowStockContext GetCurrentContext()
		{
			// The assertion only reports; an out-of-range index still makes the List indexer throw
			// ArgumentOutOfRangeException.
			solritor.Debug.Assert(contextIndex_ >= 0 && contextIndex_ < contexts_.Count);
			return contexts_[contextIndex_];
		}

		/// <summary>
		/// フォロー冒険者一覧用のコンテクストを作成します。
		/// </summary>
		/// <param name="player"></param>
		/// <returns></returns>
		private FollowStockContext CreateFollowContext(PlayerData player)
		{
			FollowStockContext context = new FollowStockContext(FollowStockContext.Mode.Follow, player);
			solritor.Debug.Assert(context != null);
			// The shared follow and follower lists are emptied before being bound to the new page,
			// which then starts fetching; a null player is never marked as the local player.
			followList_.ClearList();
			followerList_.ClearList();
			context.SetMyself(player != null && player.PlayerID == GameSave.PlayerID);
			context.SetStockList(followList_);
			context.SetSubStockList(followerList_);
			context.StartNet();
			return context;
		}

		/// <summary>
		/// フォロー冒険者一覧用のコンテクストを作成します。
		/// </summary>
		/// <param name="playerID"></param>
		/// <returns></returns>
		private FollowStockContext CreateFollowContext(string playerID)
		{
			FollowStockContext context = new FollowStockContext(FollowStockContext.Mode.Follow, playerID);
			solritor.Debug.Assert(context != null);
			followList_.ClearList();
			followerList_.ClearList();
			// Same as the PlayerData form, but the page is built from the ID alone.
			context.SetMyself(playerID == GameSave.PlayerID);
			context.SetStockList(followList_);
			context.SetSubStockList(followerList_);
			context.StartNet();
			return context;
		}

		/// <summary>
		/// 編集冒険者一覧用のコンテクストを作成します。
		/// </summary>
		/// <param name="currentContext"></param>
		/// <returns></returns>
		private FollowStockContext CreateEditContext(FollowStockContext currentContext)
		{
			FollowStockContext context = new FollowStockContext(FollowStockContext.Mode.Edit, GameSave.PlayerID);
			solritor.Debug.Assert(context != null);
			// The edit list is filled only from a follow page; from any other page it keeps its
			// previous rows.
			if (currentContext.GetMode() == FollowStockContext.Mode.Follow) {
				editList_.SetupEditList(currentContext.GetPlayers(), currentContext.GetTimelines());
			}
			context.SetStockList(editList_);
			return context;
		}

		/// <summary>
		/// タイムライン冒険者一覧用のコンテクストを作成します。
		/// </summary>
		/// <param name="player"></param>
		/// <returns></returns>
		private FollowStockContext CreateTimelineContext(PlayerData player)
		{
			FollowStockContext context = new FollowStockContext(FollowStockContext.Mode.Timeline, player);
			solritor.Debug.Assert(context != null);
			// リストのプレイヤー情報書き換えを防ぐには、新しく作って割り当てる必要があります。
			timelineLists_[0].SetTimelines(new TimelineContainer(), player.PlayerID);
			for (int i = 0; i < TIMELINE_LIST_LEVEL_MAX; ++i) {
				timelineLists_[i].ResetHighlightItemIndex();
			}
			moveStep_ = 0;
			SetCurrentLevel(0);
			SetDispLevel(0.0f);
			context.SetTimelineList(timelineLists_[0]);
			context.StartNet();
			return context;
		}

		/// <summary>
		/// フォロー冒険者検索一覧用のコンテクストを作成します。
		/// </summary>
		/// <returns></returns>
		private FollowStockContext CreateSearchContext()
		{
			FollowStockContext context = new FollowStockContext(FollowStockContext.Mode.Search, GameSave.PlayerID);
			solritor.Debug.Assert(context != null);
			searchList_.ClearList();
			// Clearing the last searched name lets the first search on a new page run even if it
			// repeats an earlier name.
			lastSearchName_ = null;
			context.SetStockList(searchList_);
			return context;
		}

		/// <summary>
		/// タグパーサを作成します。
		/// </summary>
		private void CreateTagParser()
		{
			parser_ = new TextTagParser();
			solritor.Debug.Assert(parser_ != null);
		}
		
		/// <summary>
		/// タグパーサを破棄します。
		/// </summary>
		private void DestroyTagParser()
		{
			if (parser_ != null) {
				parser_.PreDestroy();
				parser_ = null;
			}
		}

		/// <summary>
		/// バナーを表示しているかどうかを調べます。
		/// </summary>
		/// <returns></returns>
		public bool IsBannerViewing()
		{
			// The banner appears on both the follow and the follower list.
			return state_ == State.FollowList || state_ == State.FollowerList;
		}
		
		/// <summary>
		/// メニューを表示しているかどうかを調べます。
		/// </summary>
		/// <returns></returns>
		public bool IsMenuViewing()
		{
			// True for the two follow lists and the timeline.
			return state_ == State.FollowList || state_ == State.FollowerList || state_ == State.Timeline;
		}
		
		/// <summary>
		/// フォロー冒険者一覧を表示しているかどうかを調べます。
		/// </summary>
		/// <returns></returns>
		public bool IsFollowListViewing()
		{
			return state_ == State.FollowList;
		}

		/// <summary>
		/// フォロワー冒険者一覧を表示しているかどうかを調べます。
		/// </summary>
		/// <returns></returns>
		public bool IsFollowerListViewing()
		{
			return state_ == State.FollowerList;
		}
		
		/// <summary>
		/// 編集冒険者一覧を表示しているかどうかを調べます。
		/// </summary>
		/// <returns></returns>
		public bool IsEditListViewing()
		{
			return state_ == State.Edit;
		}

		/// <summary>
		/// タイムライン冒険者一覧を表示しているかどうかを調べます。
		/// </summary>
		/// <returns></returns>
		public bool IsTimelineListViewing()
		{
			return state_ == State.Timeline;
		}

		public bool IsSearchViewing()
		{
			// The search form and the search list are both shown in the Search state.
			return state_ == State.Search;
		}

		/// <summary>
		/// フォロー冒険者検索一覧を表示しているかどうかを調べます。
		/// </summary>
		/// <returns></returns>
		public bool IsSearchListViewing()
		{
			return state_ == State.Search;
		}

		/// <summary>
		/// スタンプ一覧を表示しているかどうかを調べます。
		/// </summary>
		/// <returns></returns>
		public bool IsStampListViewing()
		{
			// Given the four timeline steps, this is true in every timeline step except SELECT.
			return state_ == State.Timeline && (step_ == STEP_TIMELINE_SELECT_STAMP || step_ == STEP_TIMELINE_SEND_STAMP_CONFIRM || step_ == STEP_TIMELINE_SEND_STAMP_EXECUTE);
		}

		/// <summary>
		/// スナップショット表示を表示しているかどうかを調べます。
		/// </summary>
		/// <returns></returns>
		public bool IsSnapshotViewing()
		{
			return state_ == State.Snapshot;
		}

		/// <summary>
		/// アイテム詳細を表示しているかどうかを調べます。
		/// </summary>
		/// <returns></returns>
		public bool IsItemDetailViewing()
		{
			return state_ == State.ItemDetail;
		}

		/// <summary>
		/// アイテム詳細の装備情報を表示しているかどうかを調べます。
		/// </summary>
		/// <returns></returns>
		public bool IsItemDetailEquipmentViewing()
		{
			if (IsItemDetailViewing()) {
				// Item detail shows equipment only when the selected data exists and has a valid
				// ID.
				return selectEquip_ != null && selectEquip_.IsValidID();
			}
			return false;
		}

		/// <summary>
		/// 敵情報詳細を表示しているかどうかを調べます。
		/// </summary>
		/// <returns></returns>
		public bool IsEnemyDetailViewing()
		{
			return state_ == State.EnemyDetail;
		}

		/// <summary>
		/// 他者カバレッジ（ダイアログウインドウやキーボード）の前後でスロールのリセットをするかどうかを判定します。
		/// </summary>
		/// <returns></returns>
		private bool IsStockListCovererOperating()
		{
			// The stock lists treat the banner, search form, stamp list and dialog as covering
			// them while any of these is being operated.
			if (banner_ != null && banner_.IsOperating()) {
				return true;
			}
			if (search_ != null && search_.IsOperating()) {
				return true;
			}
			if (stampList_ != null && stampList_.IsOperating()) {
				return true;
			}
			if (dlgWin_ != null && dlgWin_.IsOperating()) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// スタンプ用の他者カバレッジ（ダイアログウインドウしかありません）の前後でスロールのリセットをするかどうかを判定します。
		/// </summary>
		/// <returns></returns>
		private bool IsStampListCovererOperating()
		{
			// Only the dialog window covers the stamp list.
			if (dlgWin_ != null && dlgWin_.IsOperating()) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// 現在の表示階層を設定します。
		/// </summary>
		/// <param name="levelIndex"></param>
		private void SetCurrentLevel(int levelIndex)
		{
			// The assertion only reports in debug builds, so an out-of-range level is still
			// stored.
			solritor.Debug.Assert(levelIndex >= 0 && levelIndex < TIMELINE_LIST_LEVEL_MAX);
			currentLevel_ = levelIndex;
		}
		
		/// <summary>
		/// 現在の表示階層を取得します。
		/// </summary>
		/// <returns></returns>
		private int GetCurrentLevel()
		{
			return currentLevel_;
		}
		
		/// <summary>
		/// 表示階層を設定します。
		/// </summary>
		/// <param name="levelIndex"></param>
		private void SetDispLevel(float levelIndex)
		{
			// The display level may be fractional, from 0 to the deepest level.
			solritor.Debug.Assert(levelIndex >= 0.0f && levelIndex <= (float)(TIMELINE_LIST_LEVEL_MAX - 1));
			dispLevel_ = levelIndex;
		}
		
		/// <summary>
		/// 表示階層を取得します。
		/// </summary>
		/// <returns></returns>
		private float GetDispLevel()
		{
			return dispLevel_;
		}
		
		/// <summary>
		/// 移動を処理します。
		/// </summary>
		private void ProcMove()
		{
			switch (moveStep_) {
			case 0:
				break;
			case 1:
				// The slide eases out along a sine quarter wave; from level 0 to 1 at count 15,
				// dispLevel_ is sin(π/4), about 0.71.
				dispLevel_ = moveStartLevel_ + (moveEndLevel_ - moveStartLevel_) * Mathf.Sin(Mathf.PI / 2.0f * moveCount_ / (float)TIMELINE_LIST_MOVE_TIME);
				// On the frame the count reaches TIMELINE_LIST_MOVE_TIME, the level snaps exactly
				// to the target so the equality test in the display pass holds.
				if (moveCount_ >= (float)TIMELINE_LIST_MOVE_TIME) {
					dispLevel_ = moveEndLevel_;
					moveStep_ = 0;
				}
				break;
			}
			// The count advances by elapsed time scaled to 60 per second, so 30 counts take half a
			// second at any frame rate; it keeps growing while idle and StartMove resets it.
			moveCount_ += 60.0f * Time.deltaTime;
		}
		
		/// <summary>
		/// 移動を始めます。
		/// </summary>
		/// <param name="targetLevelIndex"></param>
		private void StartMove(int targetLevelIndex)
		{
			// A slide starts from the current, possibly fractional, dispLevel_, so reversing
			// mid-slide continues from where the lists are.
			moveStartLevel_ = dispLevel_;
			moveEndLevel_ = (float)targetLevelIndex;
			moveCount_ = 0.0f;
			moveStep_ = 1;
		}
	}

} // namespace Pelrania
