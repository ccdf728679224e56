/*
 * Builds and runs a navigation bar of window buttons and text captions, choosing which buttons
 * appear on each screen by a mode. Construction registers one button and one message control per
 * BTN_ID with UIMng and keeps them in btnInfoes_. SetMode selects a row of g_modeInfoList whose
 * bits say which buttons belong to that screen. Each Update redoes the whole layout from the
 * current resolution and sets display, input and highlight for every button, plays a sound for a
 * pressed one, and refits caption text when its canvas changes. Callers poll IsButtonDecide or
 * IsOperating after Update and call PreDestroy to remove the controls from UIMng.
 */
using System;
using UnityEngine;
using static Pelrania.TextMng;

namespace Pelrania
{
    /// <summary>
    /// ホームナビゲーションバー
    /// </summary>
    public class HomeNaviBar : HomePartsBase
    {
        //==============================================
        // 定数
        //==============================================
        /// <summary>
        /// ボタンのidの定義
        /// </summary>
        public enum BTN_ID
        {
            /// <summary>
            /// Each BTN_ID value is an index into btnInfoes_, g_infoList and g_msgInfoList, and
            /// also the bit number SetupButtonDisp tests in ModeInfo.btnFlags. Adding or reordering
            /// a member therefore needs the matching change in BTN_FLAG and in both build lists at
            /// the same position.
            /// </summary>
            RETURN,					// "もどる"
            NEXT,					// "つぎへ"
            DECIDE,					// "けってい"
            TO_TOWN,				// "まちへ"
            TO_WORLDMAP,			// "フィールドへ"
            TO_AUTOPILOT,			// "オート探索へ"
            PARTY,					// "パーティ"
            EQUIP,					// "装備"
            ENHANCE_GUIDE,			// "強化ガイド"
            DECLINE_GUIDE,			// "解体ガイド"
            SYNTHESIZE_GUIDE,		// "合成ガイド"
            SELLER,					// "出品者"
            SORT,					// "並び順"
            FILTER,					// "ふきんせってい"
            SEARCH,					// "検索"
            ASCENDING,				// "昇順"
            DESCENDING,				// "降順"
            CURRENT_QUEST,			// "ついきゅう"
            CLEARED_QUEST,			// "クエストのせんたく"
            GIVEUP,					// "クエストからぬける"
            /// <summary>
            /// BATTLE_TURN, FOLLOWING, ICON_GUIDE and MANUAL_GUIDE are the members IsButtonHidden
            /// reports as hidden. Their button frame is never displayed and never takes input, but
            /// their caption still shows, and their width uses the smaller hidden margin.
            /// </summary>
            BATTLE_TURN,			// 戦闘番号表示開始
            EDIT,					// "へんしゅう"
            FOLLOW_LIST,			// "フォローりすと"
            FOLLOW,					// "フォローする"
            FOLLOWING,				// "フォローちゅう"
            ICON_GUIDE,				// "アイコンガイド"
            MANUAL_GUIDE,			// "マニュアル"
            /// <summary>
            /// BAR is the bar background itself. Position and size requests for it return the bar's
            /// own geometry, and a decide on it is reset at once instead of playing a sound.
            /// </summary>
            BAR,					// ホームナビゲーションバー。表示のみ。
			/// <summary>
			/// NUM is the button count. It sizes btnInfoes_ and bounds every loop over buttons, so
			/// it must stay last.
			/// </summary>
			NUM,
		};

		/// <summary>
		/// 移行先のフラグ
		/// </summary>
		private enum BTN_FLAG
		{
			/// <summary>
			/// Each flag equals 1 shifted left by the BTN_ID of the same name. For example, RETURN
			/// is index 0 and gives 0x1, and BAR is index 27 and gives 0x08000000. SetupButtonDisp
			/// tests 1 &lt;&lt; i against these values, so a flag out of step with its BTN_ID would
			/// show or hide the wrong button.
			/// </summary>
			RETURN				= 0x00000001,
			NEXT				= 0x00000002,
			DECIDE				= 0x00000004,
			TO_TOWN				= 0x00000008,
			TO_WORLDMAP			= 0x00000010,
			TO_AUTOPILOT		= 0x00000020,
			PARTY				= 0x00000040,
			EQUIP				= 0x00000080,
			ENHANCE_GUIDE		= 0x00000100,
			DECLINE_GUIDE		= 0x00000200,
			SYNTHESIZE_GUIDE	= 0x00000400,
			SELLER				= 0x00000800,
			SORT				= 0x00001000,
			FILTER				= 0x00002000,
			SEARCH				= 0x00004000,
			ASCENDING			= 0x00008000,
			DESCENDING			= 0x00010000,
			CURRENT_QUEST		= 0x00020000,
			CLEARED_QUEST		= 0x00040000,
			GIVEUP				= 0x00080000,
			BATTLE_TURN			= 0x00100000,
			EDIT				= 0x00200000,
			FOLLOW_LIST			= 0x00400000,
			FOLLOW				= 0x00800000,
			FOLLOWING			= 0x01000000,
			ICON_GUIDE			= 0x02000000,
			MANUAL_GUIDE		= 0x04000000,
			/// <summary>
			/// Bit 27 is the highest in use. The flag word is a 32-bit uint and the test shifts an
			/// int, so at most 32 buttons can be given a bit.
			/// </summary>
			BAR					= 0x08000000,
		}

		/// <summary>
		/// モード
		/// </summary>
		public enum Mode
		{
			/// <summary>
			/// Each Mode value indexes g_modeInfoList directly, so new modes must be added to that
			/// table at the same position. None shows only the empty bar.
			/// </summary>
			None,								// なし

			AvatarProfile, 						// "アバタープロフィール"
			AvatarEdit, 						// "アバターラスト設定"

			WorldMap,							// "ワールドマップ　探索選択"
			WorldMapCommand,					// "ワールドマップ　コマンド"
			WorldMapItemDetail,					// "ワールドマップ　アイテム詳細"
			WorldMapItemDetailEquip,			// "ワールドマップ　アイテム詳細(装備中)"
			WorldMapParty,						// "ワールドマップ　パーティ"
			WorldMapSnapshot,					// "ワールドマップ　スナップショット"
			WorldMapSnapshotFollowing,			// "ワールドマップ　スナップショット(フォロー中)"
			WorldMapSnapshotFollowable,			// "ワールドマップ　スナップショット(フォローしていない)"
			WorldMapQuestSelect,				// "ワールドマップ　クエスト選択"
			WorldMapQuestDetail,				// "ワールドマップ　クエスト詳細"

			Town,								// "タウン　探索選択"
			TownCommand,						// "タウン　コマンド"
			TownCommandLeavable,				// "タウン　コマンド(残っていいメンバーがいる)"
			TownSnapshot,						// "タウン　スナップショット"
			TownSnapshotFollowing,				// "タウン　スナップショット(フォロー中)"
			TownSnapshotFollowable,				// "タウン　スナップショット(フォローしていない)"
			TownEquipment,						// "タウン　ギルド装備一覧"
			TownItemDetail,						// "タウン　アイテム詳細"
			TownItemDetailEquip,				// "タウン　アイテム詳細(装備中)"
			TownParty,							// "タウン　パーティ"
			TownQuestSelect,					// "タウン　クエスト選択"
			TownQuestDetail,					// "タウン　クエスト詳細"
			TownDungeonConfig,					// "タウン　ダンジョン設定"

			Shop,								// "ショップ　探索選択"
			ShopCommand,						// "ショップ　コマンド"
			ShopItemDetail,						// "ショップ　アイテム詳細"
			ShopItemDetailSellerViewable,			// "ショップ　アイテム詳細(出品者IDがみれる)"
			ShopItemDetailEquip,				// "ショップ　アイテム詳細(装備中)"
			ShopItemDetailEquipSellerViewable,	// "ショップ　アイテム詳細(装備中or出品者IDがみれる)"
			ShopBlacksmithEnhance,				// "ショップ　鍛冶屋　強化"
			ShopBlacksmithDecline,				// "ショップ　鍛冶屋　解体"
			ShopBlacksmithSynthesize,			// "ショップ　鍛冶屋　合成"
			ShopBazaarBidSelect,				// "ショップ　バザール入札　選択"
			ShopBazaarBidSelectFiltered,		// "ショップ　バザール入札　選択(ふきん設定有)"
			ShopBazaarBidSortOrder,				// "ショップ　バザール入札　並び順変更"
			ShopBazaarBidFilter,				// "ショップ　バザール入札　ふきん設定"
			ShopGuildQuestSelectCurrent,		// "ショップ　ギルドクエスト　現在受注中一覧"
			ShopGuildQuestSelectCleared,		// "ショップ　ギルドクエスト　既に終わったクエスト一覧"

			Battle,								// "バトル　探索選択"
			BattleCommand,						// "バトル　コマンド"
			BattleCommandAutoPilot,				// "バトル　コマンド　オートパイロット"
			BattleCommandTraining,				// "バトル　コマンド　トレーニング"
			BattleCommandTravel,				// "バトル　コマンド　トラベル"
			BattleCommandTravelAutoPilot,		// "バトル　コマンド　トラベル　オートパイロット"
			BattleCommandTravelTraining,		// "バトル　コマンド　トラベル　トレーニング"
			BattleItemDetail,					// "バトル　アイテム詳細"
			BattleItemDetailEquip,				// "バトル　アイテム詳細(装備中)"

			TimelineTop,						// "タイムライン　探索選択(トップのタイムライン)"
			Timeline,							// "タイムライン　探索選択"
			TimelineSnapshot,					// "タイムライン　スナップショット"
			TimelineSnapshotFollowing,			// "タイムライン　スナップショット(フォロー中)"
			TimelineSnapshotFollowable,			// "タイムライン　スナップショット(フォローしていない)"
			TimelineItemDetail,					// "タイムライン　アイテム詳細"
			TimelineItemDetailEquip,			// "タイムライン　アイテム詳細(装備中)"
			TimelineEnemyDetail,				// "タイムライン　エネミー詳細"

			FollowMyFollowListTop,				// "フォロー　自分にフォローしている人(トップのほうの画面)"
			FollowMyFollowerListTop,			// "フォロー　自分をフォローしている人(トップのほうの画面)"
			FollowMyFollowList,					// "フォロー　自分にフォローしている人"
			FollowMyFollowerList,				// "フォロー　自分をフォローしている人"
			FollowOtherFollowListTop,			// "フォロー　相手にフォローしている人(トップのほうの画面)"
			FollowOtherFollowerListTop,			// "フォロー　相手をフォローしている人(トップのほうの画面)"
			FollowOtherFollowList,				// "フォロー　相手にフォローしている人"
			FollowOtherFollowerList,			// "フォロー　相手をフォローしている人"
			FollowOtherFollowListTopFollowing,	// "フォロー　相手にフォローしている人(フォロー中)"
			FollowOtherFollowerListTopFollowing,	// "フォロー　相手をフォローしている人(フォロー中)"
			FollowOtherFollowListTopFollowable,		// "フォロー　相手にフォローしている人(フォローしていない)"
			FollowOtherFollowerListTopFollowable,	// "フォロー　相手をフォローしている人(フォローしていない)"
			FollowOtherFollowListFollowing,		// "フォロー　相手にフォローしている人(フォロー中)"
			FollowOtherFollowerListFollowing,	// "フォロー　相手をフォローしている人(フォロー中)"
			FollowOtherFollowListFollowable,	// "フォロー　相手にフォローしている人(フォローしていない)"
			FollowOtherFollowerListFollowable,	// "フォロー　相手をフォローしている人(フォローしていない)"
			FollowEdit,							// "フォロー　メッセージ編集"
			FollowTimeline,						// "フォロー　タイムライン"
			FollowTimelineFollowing,			// "フォロー　タイムライン(フォロー中)"
			FollowTimelineFollowable,			// "フォロー　タイムライン(フォローしていない)"
			FollowTimelineTransable,			// "フォロー　タイムライン(移行できる)"
			FollowTimelineTransableFollowing,	// "フォロー　タイムライン(移行できる・フォロー中)"
			FollowTimelineTransableFollowable,	// "フォロー　タイムライン(移行できる・フォローしていない)"
			FollowTimelineSendStamp,			// "フォロー　タイムライン(スタンプを贈るをしてもいい)"
			FollowTimelineSendStampFollowing,	// "フォロー　タイムライン(スタンプを贈る&フォロー中)"
			FollowTimelineSendStampFollowable,	// "フォロー　タイムライン(スタンプを贈る&フォローしていない)"
			FollowSearch,						// "フォロー　検索"
			FollowSnapshot,						// "フォロー　スナップショット"
			FollowSnapshotFollowing,			// "フォロー　スナップショット(フォロー中)"
			FollowSnapshotFollowable,			// "フォロー　スナップショット(フォローしていない)"
			FollowItemDetail,					// "フォロー　ステータス:アイテム詳細"
			FollowItemDetailEquip,				// "フォロー　ステータス:アイテム詳細"
			FollowEnemyDetail,					// "フォロー　ステータス:エネミー詳細"

			Inventory,							// "インベントリ　ギルド選択" 
			InventoryCommand,					// "インベントリ　コマンド"
			InventorySnapshot,					// "インベントリ　スナップショット"
			InventoryEquipment,					// "インベントリ　ギルド装備一覧"
			InventoryItemDetail,				// "インベントリ　アイテム詳細"
			InventoryItemDetailEquip,			// "インベントリ　アイテム詳細(装備中)"

			ItemView,							// "ギルドアイテム　一覧"
			ItemViewItemDetail,					// "ギルドアイテム　一覧　アイテム詳細"
			ItemViewItemDetailEquip,			// "ギルドアイテム　一覧　アイテム詳細(装備中)"

			EnemyEncyc,							// "エネミー図鑑　選択"
			EnemyEncycEnemyDetail,				// "エネミー図鑑　エネミー詳細"

			/// <summary>
			/// Num sizes g_modeInfoList and is not a usable mode. Passing it to SetMode would make
			/// the lookup in SetupButtonDisp index past the table.
			/// </summary>
			Num
		}

		/// <summary>
		/// モードのビットフラグ
		/// </summary>
		private struct ModeInfo
		{
			/// <summary>
			/// OR of BTN_FLAG values naming the buttons that belong to the mode. A bit only makes a
			/// button eligible; the bar-wide and per-button flags can still turn it off.
			/// </summary>
			public uint		btnFlags;			// 各ボタンのフラグ

			// モード情報をセットする
			public ModeInfo(uint _btnFlags)
			{
				btnFlags = _btnFlags;
			}
		};
		/// <summary>
		/// There is one entry per Mode, in declaration order. Because the array length is fixed to
		/// Mode.Num, a wrong number of entries fails to compile, but a swapped entry would silently
		/// give a screen another screen's buttons. Every entry includes BAR, so the background
		/// shows whenever the bar is displayed at all.
		/// </summary>
		private static ModeInfo[] g_modeInfoList = new ModeInfo[(int)Mode.Num] {		// モードデータ
			#region モードごとの情報
			// None,								// なし
			new ModeInfo(	(uint)(	BTN_FLAG.BAR			)),

			// AvatarProfile,						// "アバタープロフィール"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.NEXT			)),
			
			// AvatarEdit,							// "アバターステータス設定"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.DECIDE			)),

			// WorldMap,							// "ワールドマップ　探索選択"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR			)),

			// WorldMapCommand,						// "ワールドマップ　コマンド"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.PARTY			)),

			// WorldMapItemDetail,					// "ワールドマップ　アイテム詳細"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN			)),

			// WorldMapItemDetailEquip,				// "ワールドマップ　アイテム詳細(装備中)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.MANUAL_GUIDE	)),

			// WorldMapParty,						// "ワールドマップ　パーティ"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN			)),

			// WorldMapSnapshot,					// "ワールドマップ　スナップショット"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.MANUAL_GUIDE	)),

			// WorldMapSnapshotFollowing,			// "ワールドマップ　スナップショット(フォロー中)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.FOLLOWING		)),

			// WorldMapSnapshotFollowable,			// "ワールドマップ　スナップショット(フォローしていない)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.FOLLOW			)),

			// WorldMapQuestSelect,					// "ワールドマップ　クエスト選択"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN			)),

			// WorldMapQuestDetail,					// "ワールドマップ　クエスト詳細"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN			)),

			// Town,								// "タウン　探索選択"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR			)),

			// TownCommand,							// "タウン　コマンド"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.PARTY			)),

			// TownCommandLeavable,					// "タウン　コマンド(残っていいメンバーがいる)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.TO_WORLDMAP
									|	BTN_FLAG.PARTY			)),

			// TownSnapshot,						// "タウン　スナップショット"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.MANUAL_GUIDE	)),

			// TownSnapshotFollowing,				// "タウン　スナップショット(フォロー中)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.FOLLOWING		)),

			// TownSnapshotFollowable,				// "タウン　スナップショット(フォローしていない)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.FOLLOW			)),

			// TownEquipment,						// "タウン　ギルド装備一覧"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN			)),

			// TownItemDetail,						// "タウン　アイテム詳細"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN			)),

			// TownItemDetailEquip,					// "タウン　アイテム詳細(装備中)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.MANUAL_GUIDE	)),

			// TownParty,							// "タウン　パーティ"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN			)),

			// TownQuestSelect,						// "タウン　クエスト選択"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN			)),

			// TownQuestDetail,						// "タウン　クエスト詳細"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN			)),

			// TownDungeonConfig,					// "タウン　ダンジョン設定"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN			)),

			// Shop,								// "ショップ　探索選択"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR			)),

			// ShopCommand,							// "ショップ　コマンド"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN			)),

			// ShopItemDetail,						// "ショップ　アイテム詳細"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN			)),

			// ShopItemDetailSellerViewable,			// "ショップ　アイテム詳細(出品者IDがみれる)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.SELLER			)),

			// ShopItemDetailEquip,					// "ショップ　アイテム詳細(装備中)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.MANUAL_GUIDE	)),

			// ShopItemDetailEquipSellerViewable,	// "ショップ　アイテム詳細(装備中or出品者IDがみれる)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.SELLER			)),
			// ShopBlacksmithEnhance,				// "ショップ　鍛冶屋　強化"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.ENHANCE_GUIDE)),

			// ShopBlacksmithDecline,				// "ショップ　鍛冶屋　解体"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.DECLINE_GUIDE)),

			// ShopBlacksmithSynthesize,			// "ショップ　鍛冶屋　合成"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.SYNTHESIZE_GUIDE)),
			// ShopBazaarBidSelect,					// "ショップ　バザール入札　選択"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.SORT|BTN_FLAG.FILTER)),

			// ShopBazaarBidSelectFiltered,			// "ショップ　バザール入札　選択(ふきん設定有)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.SORT)),

			// ShopBazaarBidSortOrder,				// "ショップ　バザール入札　並び順変更"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.ASCENDING
									|	BTN_FLAG.DESCENDING)),

			// ShopBazaarBidFilter,					// "ショップ　バザール入札　ふきん設定"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.SEARCH)),

			// ShopGuildQuestSelectCurrent,			// "ショップ　ギルドクエスト　現在受注中一覧"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.CLEARED_QUEST			)),

			// ShopGuildQuestSelectCleared,			// "ショップ　ギルドクエスト　既に終わったクエスト一覧"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.CURRENT_QUEST			)),

			// Battle,								// "バトル　探索選択"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR					)),

			// BattleCommand,						// "バトル　コマンド"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.TO_TOWN
									|	BTN_FLAG.GIVEUP					)),

			// BattleCommandAutoPilot,				// "バトル　コマンド　オートパイロット"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.TO_AUTOPILOT
									|	BTN_FLAG.GIVEUP					)),

			// BattleCommandTraining,				// "バトル　コマンド　トレーニング"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.GIVEUP					)),

			// BattleCommandTravel,					// "バトル　コマンド　トラベル"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.TO_WORLDMAP
									|	BTN_FLAG.GIVEUP					)),

			// BattleCommandTravelAutoPilot,		// "バトル　コマンド　トラベル　オートパイロット"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.TO_AUTOPILOT
									|	BTN_FLAG.GIVEUP					)),

			// BattleCommandTravelTraining,			// "バトル　コマンド　トラベル　トレーニング"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.GIVEUP					)),

			// BattleItemDetail,					// "バトル　アイテム詳細"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN					)),

			// BattleItemDetailEquip,				// "バトル　アイテム詳細(装備中)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.MANUAL_GUIDE			)),

			// TimelineTop,							// "タイムライン　探索選択(トップのタイムライン)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR					)),

			// Timeline,							// "タイムライン　探索選択"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN					)),

			// TimelineSnapshot,					// "タイムライン　スナップショット"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.MANUAL_GUIDE			)),

			// TimelineSnapshotFollowing,			// "タイムライン　スナップショット(フォロー中)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.FOLLOWING				)),

			// TimelineSnapshotFollowable,			// "タイムライン　スナップショット(フォローしていない)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.FOLLOW					)),

			// TimelineItemDetail,					// "タイムライン　アイテム詳細"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN					)),

			// TimelineItemDetailEquip,				// "タイムライン　アイテム詳細(装備中)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.MANUAL_GUIDE			)),

			// TimelineEnemyDetail,					// "タイムライン　エネミー詳細"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.MANUAL_GUIDE			)),

			// FollowMyFollowListTop,				// "フォロー　自分にフォローしている人(トップのほうの画面)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.EDIT					)),

			// FollowMyFollowerListTop,				// "フォロー　自分をフォローしている人(トップのほうの画面)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR					)),

			// FollowMyFollowList,					// "フォロー　自分にフォローしている人"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.EDIT					)),

			// FollowMyFollowerList,				// "フォロー　自分をフォローしている人"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN					)),

			// FollowOtherFollowListTop,			// "フォロー　相手にフォローしている人(トップのほうの画面)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR					)),

			// FollowOtherFollowerListTop,			// "フォロー　相手をフォローしている人(トップのほうの画面)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR					)),

			// FollowOtherFollowList,				// "フォロー　相手にフォローしている人"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN					)),

			// FollowOtherFollowerList,				// "フォロー　相手をフォローしている人"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN					)),

			// FollowOtherFollowListTopFollowing,	// "フォロー　相手にフォローしている人(フォロー中)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.FOLLOWING)),

			// FollowOtherFollowerListTopFollowing,	// "フォロー　相手をフォローしている人(フォロー中)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.FOLLOWING)),

			// FollowOtherFollowListTopFollowable,		// "フォロー　相手にフォローしている人(フォローしていない)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.FOLLOW)),

			// FollowOtherFollowerListTopFollowable,	// "フォロー　相手をフォローしている人(フォローしていない)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.FOLLOW)),

			// FollowOtherFollowListFollowing,		// "フォロー　相手にフォローしている人(フォロー中)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.FOLLOWING)),

			// FollowOtherFollowerListFollowing,	// "フォロー　相手をフォローしている人(フォロー中)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.FOLLOWING)),

			// FollowOtherFollowListFollowable,		// "フォロー　相手にフォローしている人(フォローしていない)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.FOLLOW)),

			// FollowOtherFollowerListFollowable,	// "フォロー　相手をフォローしている人(フォローしていない)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.FOLLOW)),

			// FollowEdit,							// "フォロー　メッセージ編集"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN)),

			// FollowTimeline,						// "フォロー　タイムライン"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN)),

			// FollowTimelineFollowing,				// "フォロー　タイムライン(フォロー中)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.FOLLOWING)),

			// FollowTimelineFollowable,			// "フォロー　タイムライン(フォローしていない)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.FOLLOW)),

			// FollowTimelineTransable,				// "フォロー　タイムライン(移行できる)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.FOLLOW_LIST)),

			// FollowTimelineTransableFollowing,	// "フォロー　タイムライン(移行できる・フォロー中)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.FOLLOW_LIST
									|	BTN_FLAG.FOLLOWING)),

			// FollowTimelineTransableFollowable,	// "フォロー　タイムライン(移行できる・フォローしていない)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.FOLLOW_LIST
									|	BTN_FLAG.FOLLOW)),

			// FollowTimelineSendStamp,				// "フォロー　タイムライン(スタンプを贈るをしてもいい)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN)),

			// FollowTimelineSendStampFollowing,	// "フォロー　タイムライン(スタンプを贈る&フォロー中)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.FOLLOWING)),

			// FollowTimelineSendStampFollowable,	// "フォロー　タイムライン(スタンプを贈る&フォローしていない)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN)),

			// FollowSearch,						// "フォロー　検索"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN)),

			// FollowSnapshot,						// "フォロー　スナップショット"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.MANUAL_GUIDE)),

			// FollowSnapshotFollowing,				// "フォロー　スナップショット(フォロー中)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.FOLLOWING)),

			// FollowSnapshotFollowable,			// "フォロー　スナップショット(フォローしていない)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.FOLLOW)),

			// FollowItemDetail						// "フォロー　ステータス:アイテム詳細"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN)),

			// FollowItemDetailEquip,				// "フォロー　ステータス:アイテム詳細(装備中)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.MANUAL_GUIDE)),

			// FollowEnemyDetail					// "フォロー　ステータス:エネミー詳細"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.MANUAL_GUIDE)),

			// Inventory,							// "インベントリ　ギルド選択" 
			new ModeInfo(	(uint)(	BTN_FLAG.BAR)),

			// InventoryCommand,					// "インベントリ　コマンド"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.EQUIP
									|	BTN_FLAG.ICON_GUIDE)),

			// InventorySnapshot,					// "インベントリ　スナップショット" 
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.MANUAL_GUIDE)),

			// InventoryEquipment,					// "インベントリ　ギルド装備一覧"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN)),

			// InventoryItemDetail,					// "インベントリ　アイテム詳細"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN)),

			// InventoryItemDetailEquip,			// "インベントリ　アイテム詳細(装備中)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.MANUAL_GUIDE)),

			// ItemView,							// "ギルドアイテム　一覧"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR)),

			// ItemViewItemDetail,					// "ギルドアイテム　一覧　アイテム詳細"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN)),

			// ItemViewItemDetailEquip,				// "ギルドアイテム　一覧　アイテム詳細(装備中)"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.MANUAL_GUIDE)),

			// EnemyEncyc,							// "エネミー図鑑　選択"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR)),

			// EnemyEncycEnemyDetail,				// "エネミー図鑑　エネミー詳細"
			new ModeInfo(	(uint)(	BTN_FLAG.BAR
									|	BTN_FLAG.RETURN
									|	BTN_FLAG.MANUAL_GUIDE)),

			#endregion
		};

		/// <summary>
		/// Reference Y for the bar. GetSuitableDispPos places the bar's centre half a bar height
		/// below it, so the bar's edge at the larger Y stays at 400 whatever the height.
		/// </summary>
		private const float	POS_Y_BASE									= 400f;

		/// <summary>
		/// Base depth of the bar. Buttons and captions are offset from it so the three layers never
		/// share a depth.
		/// </summary>
		private const float	BAR_POS_Z									= -18.75f;
		/// <summary>
		/// The button sits 0.02 past the bar along negative Z, and the caption on the next line
		/// another 0.02, giving the order bar, button, caption.
		/// </summary>
		private const float	BTN_POS_Z									= BAR_POS_Z - 0.02000f;
		private const float	MSG_POS_Z									= BAR_POS_Z - 0.04000f;

		/// <summary>
		/// Reference bar size in layout units. Only the Y value feeds the calculations below; the
		/// actual width comes from the screen resolution.
		/// </summary>
		public const float	BAR_DISP_SIZE_X								= 256f;
		public const float	BAR_DISP_SIZE_Y								= 64f;
		/// <summary>
		/// Horizontal padding added on each side of a button's caption width, in reference units
		/// before resolution and DPI scaling.
		/// </summary>
		private const float	BTN_INSIDE_MARGIN_X							= 32f;
		/// <summary>
		/// Smaller padding used for the hidden buttons, whose frame is not drawn, so their caption
		/// can use nearly the whole width.
		/// </summary>
		private const float	BTN_INSIDE_MARGIN_HIDDEN_X					= 4f;
		/// <summary>
		/// Button height as a fraction of the bar height. For example, with a bar 64 units tall the
		/// button is 56 units tall.
		/// </summary>
		private const float	BTN_DISP_RATIO_Y							= 0.875f;
		
		/// <summary>
		/// Caption canvas height in message units. Dividing a caption's display height by this
		/// gives its scale, so every caption canvas is this tall before scaling.
		/// </summary>
		private const float	MSG_RES_SIZE_Y								= 64f;

		/// <summary>
		/// 個々のボタン情報
		/// </summary>
		private struct BtnInfo
		{
			/// <summary>
			/// Per-button display switch. Together with the bar-wide switch and the mode bit, it
			/// must be true for the button to show.
			/// </summary>
			public bool							isDisp;				// 表示中か
			/// <summary>
			/// Per-button input switch, combined in the same way as isDisp to decide whether the
			/// button accepts input.
			/// </summary>
			public bool							isOperate;			// 操作可能か
			/// <summary>
			/// When true, the button is drawn highlighted even without focus.
			/// </summary>
			public bool							isPress;			// 押下中か

			/// <summary>
			/// Control found by name in Init. SetupButtonDisp calls it without a null check, so
			/// every g_infoList name must resolve to a control.
			/// </summary>
			public UIWindowButtonCtrl			btnCtrl;				// ボタンコントロール
			/// <summary>
			/// Caption control found by name in Init. Like btnCtrl, SetupButtonDisp uses it
			/// directly every update.
			/// </summary>
			public UIMessageCtrl				msgCtrl;				// メッセージコントロール
			/// <summary>
			/// Measured size of the caption string. Init measures the build string, and
			/// SetupButtonDisp replaces it with the size of the fitted string.
			/// GetButtonSuitableDispSize derives the button width from its X.
			/// </summary>
			public Vector2						msgDrawSize;			// メッセージ描画サイズ
			/// <summary>
			/// Canvas size used the last time the caption was fitted. SetupButtonDisp compares it
			/// with the new canvas to skip re-measuring when nothing changed.
			/// </summary>
			public Vector2						msgCanvasSize;			// メッセージ土台サイズ

			// ボタン情報をセットする
			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
			{
				isDisp = _isDisp;
				isOperate = _isOperate;
				isPress = _isPress;

				// Controls start null and sizes zero until Init fills them. A zero canvas size
				// guarantees the first SetupButtonDisp sees a difference and fits every caption
				// once.
				btnCtrl = null;
				msgCtrl = null;
				msgDrawSize = Vector2.zero;
				msgCanvasSize = Vector2.zero;
			}
		};
		
		/// <summary>
		/// Current screen mode, indexing g_modeInfoList. Init sets it to None, and only SetMode
		/// changes it.
		/// </summary>
		private Mode								mode_;				// モード

		/// <summary>
		/// One entry per BTN_ID, created in Init and set to null in Term, so no method that reads
		/// it may run after PreDestroy.
		/// </summary>
		private BtnInfo[]							btnInfoes_;			// 個々のボタン情報

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public HomeNaviBar()
		{
			// 初期化する
			Init();
		}

		/// <summary>
		/// ウインドウボタンビルド情報リスト
		/// </summary>
		private static UIWindowButtonBuildInfo[] g_infoList = {
			#region 各ボタンの情報
			// "もどる"
			new UIWindowButtonBuildInfo(
				name_:				"WinNRet",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonBackwardButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		string.Empty
				),
			
			// "つぎへ"
			new UIWindowButtonBuildInfo(
				name_:				"WinNNex",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonForwardButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "けってい"
			new UIWindowButtonBuildInfo(
				name_:				"WinNDec",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonAffirmativeButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "まちへ"
			new UIWindowButtonBuildInfo(
				name_:				"WinNTow",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonBackwardButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "フィールドへ"
			new UIWindowButtonBuildInfo(
				name_:				"WinNMap",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonBackwardButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),
			
			// "オート探索へ"
			new UIWindowButtonBuildInfo(
				name_:				"WinNAut",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonBackwardButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "パーティ"
			new UIWindowButtonBuildInfo(
				name_:				"WinNPar",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonSelectButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),
			
			// "装備"
			new UIWindowButtonBuildInfo(
				name_:				"WinNEqu",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonSelectButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "強化ガイド"
			new UIWindowButtonBuildInfo(
				name_:				"WinNEnG",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonSelectButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "解体ガイド"
			new UIWindowButtonBuildInfo(
				name_:				"WinNDeG",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonSelectButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "合成ガイド"
			new UIWindowButtonBuildInfo(
				name_:				"WinNSyG",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonSelectButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "出品者"
			new UIWindowButtonBuildInfo(
				name_:				"WinNSel",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonSelectButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "並び順"
			new UIWindowButtonBuildInfo(
				name_:				"WinNSor",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonSelectButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "ふきん設定"
			new UIWindowButtonBuildInfo(
				name_:				"WinNFil",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonSelectButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "検索"
			new UIWindowButtonBuildInfo(
				name_:				"WinNSea",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonAffirmativeButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "昇順"
			new UIWindowButtonBuildInfo(
				name_:				"WinNAsc",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonConnectiveRButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "降順"
			new UIWindowButtonBuildInfo(
				name_:				"WinNDes",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonConnectiveLButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "ついきゅう"
			new UIWindowButtonBuildInfo(
				name_:				"WinNCuQ",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonSelectButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "クエストのせんたく"
			new UIWindowButtonBuildInfo(
				name_:				"WinNClQ",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonSelectButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "クエストからぬける"
			new UIWindowButtonBuildInfo(
				name_:				"WinNGiv",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonSelectButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// ターン率表示
			new UIWindowButtonBuildInfo(
				name_:				"WinNBaT",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonSelectButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),
			
			// "へんしゅう"
			new UIWindowButtonBuildInfo(
				name_:				"WinNEdi",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonSelectButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "フォローリスト"
			new UIWindowButtonBuildInfo(
				name_:				"WinNFLi",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonSelectButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "フォローする"
			new UIWindowButtonBuildInfo(
				name_:				"WinNFol",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonImportantButtonUvs,
				raycast_:			true,
				animNoOff_:			0,
				animNoOn_:			1,
				animNoPress_:		1,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "フォロー中"
			new UIWindowButtonBuildInfo(
				name_:				"WinNFng",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonEmptyUvs,
				raycast_:			false,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "アイコンガイド"
			new UIWindowButtonBuildInfo(
				name_:				"WinNIcG",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonEmptyUvs,
				raycast_:			false,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// "マニュアル"
			new UIWindowButtonBuildInfo(
				name_:				"WinNMaG",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonEmptyUvs,
				raycast_:			false,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),

			// 表示のみのナビゲーションバー
			new UIWindowButtonBuildInfo(
				name_:				"WinNBar",
				size_:				Vector3.zero,
				pos_:				Vector2.zero,
				uvInfo_:			GameConst.CommonNaviBarUvs,
				raycast_:			false,
				resourceName_:		"common/button_01",
				parentName_:		"WinNRet"
				),
			#endregion
		};

		/// <summary>
		/// メッセージビルド情報リスト
		/// </summary>
		private static UIMessageBuildInfo[] g_msgInfoList = {
			#region 各メッセージの情報
			// "もどる"
			new UIMessageBuildInfo(
				name_:				"MsgNRet",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_Return",
				setID_:				TextSetID.Game
				),
			
			// "つぎへ"
			new UIMessageBuildInfo(
				name_:				"MsgNNex",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_Next",
				setID_:				TextSetID.Game
				),

			// "けってい"
			new UIMessageBuildInfo(
				name_:				"MsgNDec",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_Decide",
				setID_:				TextSetID.Game
				),

			// "まちへ"
			new UIMessageBuildInfo(
				name_:				"MsgNTow",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_ToTown",
				setID_:				TextSetID.Game
				),

			// "フィールドへ"
			new UIMessageBuildInfo(
				name_:				"MsgNMap",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_ToWorldMap",
				setID_:				TextSetID.Game
				),

			// "オート探索へ"
			new UIMessageBuildInfo(
				name_:				"MsgNAut",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_ToAutoPilot",
				setID_:				TextSetID.Game
				),

			// "パーティ"
			new UIMessageBuildInfo(
				name_:				"MsgNPar",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_Party",
				setID_:				TextSetID.Game
				),

			// "装備"
			new UIMessageBuildInfo(
				name_:				"MsgNEqu",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_Equip",
				setID_:				TextSetID.Game
				),

			// "強化ガイド"
			new UIMessageBuildInfo(
				name_:				"MsgNEnG",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_EnhanceGuide",
				setID_:				TextSetID.Game
				),

			// "解体ガイド"
			new UIMessageBuildInfo(
				name_:				"MsgNDeG",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_DeclineGuide",
				setID_:				TextSetID.Game
				),

			// "合成ガイド"
			new UIMessageBuildInfo(
				name_:				"MsgNSyG",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_SynthesizeGuide",
				setID_:				TextSetID.Game
				),

			// "出品者"
			new UIMessageBuildInfo(
				name_:				"MsgNSel",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_Seller",
				setID_:				TextSetID.Game
				),

			// "並び順"
			new UIMessageBuildInfo(
				name_:				"MsgNSor",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_Sort",
				setID_:				TextSetID.Game
				),

			// "ふきん設定"
			new UIMessageBuildInfo(
				name_:				"MsgNFil",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_Filter",
				setID_:				TextSetID.Game
				),

			// "検索"
			new UIMessageBuildInfo(
				name_:				"MsgNSea",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_Search",
				setID_:				TextSetID.Game
				),

			// "昇順"
			new UIMessageBuildInfo(
				name_:				"MsgNAsc",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_Ascending",
				setID_:				TextSetID.Game
				),
			
			// "降順"
			new UIMessageBuildInfo(
				name_:				"MsgNDes",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_Descending",
				setID_:				TextSetID.Game
				),

			// "ついきゅう"
			new UIMessageBuildInfo(
				name_:				"MsgNCuQ",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_CurrentQuest",
				setID_:				TextSetID.Game
				),

			// "クエストのせんたく"
			new UIMessageBuildInfo(
				name_:				"MsgNClQ",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_ClearedQuest",
				setID_:				TextSetID.Game
				),

			// "クエストからぬける"
			new UIMessageBuildInfo(
				name_:				"MsgNGiv",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_GiveUp",
				setID_:				TextSetID.Game
				),
			
			// バトル率表示
			new UIMessageBuildInfo(
				name_:				"MsgNBaT",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			string.Empty,
				setID_:				TextSetID.Game
				),
			
			// "へんしゅう"
			new UIMessageBuildInfo(
				name_:				"MsgNEdi",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_Edit",
				setID_:				TextSetID.Game
				),

			// "フォローリスト"
			new UIMessageBuildInfo(
				name_:				"MsgNFLi",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_FollowList",
				setID_:				TextSetID.Game
				),

			// "フォローする"
			new UIMessageBuildInfo(
				name_:				"MsgNFol",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_Follow",
				setID_:				TextSetID.Game
				),

			// "フォロー中"
			new UIMessageBuildInfo(
				name_:				"MsgNFng",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_Following",
				setID_:				TextSetID.Game
				),

			// "アイコンガイド"
			new UIMessageBuildInfo(
				name_:				"MsgNIcG",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_IconGuide",
				setID_:				TextSetID.Game
				),

			// "マニュアル"
			new UIMessageBuildInfo(
				name_:				"MsgNMaG",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			"MES_HomeNaviBar_ManualGuide",
				setID_:				TextSetID.Game
				),

			// 表示のみのナビゲーションバー
			new UIMessageBuildInfo(
				name_:				"MsgNBar",
				pos_:				Vector2.zero,
				refFixedSize_:		Vector2.zero,
				msgLabel_:			string.Empty,
				setID_:				TextSetID.Game
				),
			#endregion
		};

		// ホームナビゲーションバーを削除する前処理をする
		public void PreDestroy()
		{
			// 終了
			Term();
		}

		// 更新
		public void Update()
		{
			// All layout and state are recomputed on every call, so changes in resolution, mode or
			// sort order take effect on the next Update without any extra notification.
			SetupButtonDisp();
		}

		//===============================================
		// プライベートメソッド
		//===============================================
		// 初期化する
		private void Init()
		{
			// ボタン情報を作る
			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			// Every button starts as displayable, operable and not pressed, so at first the mode
			// bit alone decides what appears.
			for (int i = 0; i < (int)BTN_ID.NUM; ++i) {
				// BtnInfo is a struct, so each array slot is written with a new value, and the
				// later field writes go straight into the array element.
				btnInfoes_[i] = new BtnInfo(true, true, false);
			}
			
			// ウインドウボタンを作る
			UIMng.GetInstance().AddWindowButtonList(g_infoList);
			// The loop index links g_infoList[i] to BTN_ID i, which is why the list order must
			// match the enum.
			for (int i = 0; i < (int)BTN_ID.NUM; ++i) {
				// Lookup is by the name_ just registered, and the result is cast to the button
				// type. A missing name leaves btnCtrl null for that slot.
				UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);
				if (btnCtrl != null) {
					btnInfoes_[i].btnCtrl = btnCtrl;
				}
			}

			// メッセージを作る
			UIMng.GetInstance().AddMessageList(g_msgInfoList);
			// Same pairing for captions, with g_msgInfoList[i] tied to BTN_ID i.
			for (int i = 0; i < (int)BTN_ID.NUM; ++i) {
				UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_);
				if (msgCtrl != null) {
					btnInfoes_[i].msgCtrl = msgCtrl;

					// 描画サイズをメッセージからとらえる
					solritor.Font font = msgCtrl.GetMessage().GetFont();
					// This is the unfitted build string. SetupButtonDisp later replaces this size
					// with that of the possibly shortened string.
					Vector2 size = font.GetStringDrawSize(g_msgInfoList[i].dispString_);
					btnInfoes_[i].msgDrawSize = size;
				}
			}
			
			// モードを設定
			mode_ = Mode.None;
		}

		// 終了する
		private void Term()
		{
			// メッセージを削除する
			UIMng.GetInstance().DeleteMessageList(g_msgInfoList);

			// ウインドウボタンを削除する
			UIMng.GetInstance().DeleteWindowButtonList(g_infoList);
			
			// Clearing the array after the UIMng lists are deleted drops the references to the
			// removed controls.
			if (btnInfoes_ != null) {
				btnInfoes_ = null;
			}
		}

		/// <summary>
		/// モードを登録する
		/// </summary>
		public void SetMode(Mode mode)
		{
			// モードを登録する
			mode_ = mode;
		}

		/// <summary>
		/// モードを得る
		/// </summary>
		public Mode GetMode()
		{
			// モードを返す
			return mode_;
		}

		/// <summary>
		/// 全ボタンをリセットする
		/// </summary>
		public void ResetAllButton()
		{
			// 全ボタンをリセットする
			for (int i = 0; i < (int)BTN_ID.NUM; ++i) {
				// Calls Reset on every control that was found, including the hidden buttons and
				// the bar. Slots whose lookup failed are skipped.
				UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
				if (btnCtrl != null) {
					btnCtrl.Reset();
				}
			}
		}

		/// <summary>
		/// 見つめてボタンが押されたか
		/// </summary>
		public bool IsButtonDecide(BTN_ID id)
		{
			// ボタンが押されたか
			UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
			// A slot whose control was not found reports false, so a missing control reads as
			// never pressed.
			if (btnCtrl != null) {
				return btnCtrl.IsDecide();
			}
			// Reached only when the control lookup in Init found nothing for this id.
			return false;
		}

		/// <summary>
		/// 何かしらのボタンを操作しているか
		/// </summary>
		public bool IsOperating()
		{
			// 全ボタンについてみていく
			for (int i = 0; i < (int)(BTN_ID.NUM); ++i) {
				// Checks the focus against every button in turn, including hidden ones and the
				// bar. The first match returns true.
				if (IsFocusOnButton((BTN_ID)i) == true) {
					return true;
				}
			}
			// No button of this bar holds focus, including the case where no control has focus at
			// all.
			return false;
		}

		/// <summary>
		/// ボタンを見つめているか
		/// </summary>
		private bool IsFocusOnButton(BTN_ID id)
		{
			// Only the debug assert guards the range. A larger id would index past btnInfoes_.
			solritor.Debug.Assert((int)id >= 0 && (int)id < (int)BTN_ID.NUM);

			// Without a focused control the answer is false at once, which also keeps a null focus
			// from matching a slot whose btnCtrl is null.
			UICtrl focusCtrl = UIMng.GetInstance().GetFocusControl();
			if (focusCtrl == null) {
				return false;
			}

			UICtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
			// This is a reference comparison: it checks that the focused control is the very
			// object stored for this id.
			if (focusCtrl == btnCtrl) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// 適切な表示配置位置を返す
		/// </summary>
		public static Vector3 GetSuitableDispPos()
		{
			// 適切な表示サイズを返す
			Vector2 size = GetSuitableDispSize();

			// 適切な表示配置位置を返す
			return new Vector3(0.0f, POS_Y_BASE + size.y * -0.5f, BAR_POS_Z);
		}

		/// <summary>
		/// 適切な表示サイズを返す
		/// </summary>
		public static Vector2 GetSuitableDispSize()
		{
			// Width is the full screen width and height is the 64-unit reference, both divided by
			// the resolution ratio. Height is further multiplied by the DPI ratio and the
			// screen-inch scale. For example, with resolution.x 1080 and all three factors at 1,
			// the bar measures 1080 by 64, and GetSuitableDispPos centres it at Y 368.
			Vector2 size;
			Vector2 resolution = GameConst.GetResolution();
			float resoRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			
			// Vector2(256, 0)として扱う
			size.x = resolution.x / resoRatio;
			
			// Vector2(256, 64)として扱う
			size.y = BAR_DISP_SIZE_Y / resoRatio * dpiRatio;
			
			// "モバイル端末の大きさ"で調整する
			size.y *= GameConst.scaleByScreenInch;
			
			// 適切な表示サイズを返す
			return size;
		}

		/// <summary>
		/// ホームナビゲーションバー上の
		/// ボタンの適切な表示配置位置を返す
		/// </summary>
		public Vector3 GetButtonSuitableDispPos(BTN_ID id)
		{
			// BAR takes the bar's own position so callers can treat the background like any other
			// id.
			if (id == BTN_ID.BAR) {
				return GetSuitableDispPos();
			}

			// pos is assigned in full through the switch, which covers every id, and through the Y
			// and Z lines below.
			Vector3 pos;
			Vector2 size = GetButtonSuitableDispSize(id);
			// The bar is centred on X 0, so the half-width offsets below place buttons against the
			// bar's left or right end.
			Vector3 barPos = GetSuitableDispPos();
			Vector2 barSize = GetSuitableDispSize();

			// X方向は左寄せか右寄せする
			{
				// Buttons sit at one of three anchors: flush left, flush right or centred.
				// DESCENDING is a special case placed beside ASCENDING.
				switch (id) {
					// Because default shares the RETURN branch, every id not listed elsewhere is
					// left-aligned, which covers TO_TOWN, TO_WORLDMAP, TO_AUTOPILOT and EQUIP.
					default:
					case BTN_ID.RETURN:
						// Left edge of the button meets the bar's left end. For example, with a
						// 1080-wide bar and a 120-wide button, x = 0 - 540 + 60 = -480.
						pos.x = barPos.x + barSize.x * -0.5f + size.x * 0.5f;
						break;

					case BTN_ID.NEXT:
					case BTN_ID.DECIDE:
					case BTN_ID.PARTY:
					case BTN_ID.ENHANCE_GUIDE:
					case BTN_ID.DECLINE_GUIDE:
					case BTN_ID.SYNTHESIZE_GUIDE:
					case BTN_ID.FILTER:
					case BTN_ID.SEARCH:
					case BTN_ID.ASCENDING:
					case BTN_ID.CURRENT_QUEST:
					case BTN_ID.CLEARED_QUEST:
					case BTN_ID.GIVEUP:
					case BTN_ID.EDIT:
					case BTN_ID.FOLLOW_LIST:
					case BTN_ID.ICON_GUIDE:
					case BTN_ID.MANUAL_GUIDE:
						// Right edge meets the bar's right end. With a 1080-wide bar and a
						// 120-wide button, x = 540 - 60 = 480.
						pos.x = barPos.x + barSize.x * 0.5f + size.x * -0.5f;
						break;

					case BTN_ID.SELLER:
					case BTN_ID.SORT:
					case BTN_ID.BATTLE_TURN:
					case BTN_ID.FOLLOW:
					case BTN_ID.FOLLOWING:
						// These buttons are centred on the bar.
						pos.x = barPos.x;
						break;
					
					case BTN_ID.DESCENDING:
						// The ASCENDING width is recomputed here, so the pair stays adjacent even
						// when the two captions differ in width.
						Vector2 siAsc = GetButtonSuitableDispSize(BTN_ID.ASCENDING);
						// Places DESCENDING immediately left of ASCENDING, which is right-aligned.
						// For example, with a 1080-wide bar, ASCENDING 100 wide and DESCENDING 120
						// wide, x = 540 - 100 - 60 = 380.
						pos.x = barPos.x + barSize.x * 0.5f + siAsc.x * -1.0f + size.x * -0.5f;
						break;
				}
			}

			// Y方向はバーと同じ
			pos.y = barPos.y;

			// Buttons always use the fixed button depth, regardless of the bar depth returned by
			// GetSuitableDispPos.
			pos.z = BTN_POS_Z;

			// 適切な表示配置位置を返す
			return pos;
		}

		/// <summary>
		/// ホームナビゲーションバー上の
		/// ボタンの適切な表示サイズを返す
		/// </summary>
		public Vector2 GetButtonSuitableDispSize(BTN_ID id)
		{
			// BAR takes the full bar size.
			if (id == BTN_ID.BAR) {
				return GetSuitableDispSize();
			}

			// Height follows the bar, and width follows the caption's last measured width plus
			// padding.
			Vector2 size = new Vector2();
			Vector2 barSize = GetSuitableDispSize();
			float resoRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			// ボタンごとの内部マージン
			float insideMarginX;
			// The four hidden ids use the smaller margin. The same list appears in
			// GetMessageSuitableDispSize and IsButtonHidden and must be kept in step with them.
			switch (id) {
				case BTN_ID.BATTLE_TURN:
				case BTN_ID.FOLLOWING:
				case BTN_ID.ICON_GUIDE:
				case BTN_ID.MANUAL_GUIDE:
					insideMarginX = BTN_INSIDE_MARGIN_HIDDEN_X;
					break;

				default:
					insideMarginX = BTN_INSIDE_MARGIN_X;
					break;
			}


			// Button height is 87.5 percent of the bar height. For example, a 64-tall bar gives
			// 56.
			size.y = barSize.y * BTN_DISP_RATIO_Y;

			// Yだけ
			float rateSizeY = size.y / BAR_DISP_SIZE_Y;

			// 説明文字列と最小余白から横幅を決定する
			size.x = btnInfoes_[(int)id].msgDrawSize.x * rateSizeY
				+ insideMarginX * 2.0f / resoRatio * dpiRatio;

			// 適切な表示サイズを返す
			return size;
		}

		/// <summary>
		/// ホームナビゲーションバー上の
		/// ボタンの説明文字列適切な表示配置位置を返す
		/// </summary>
		public Vector3 GetMessageSuitableDispPos(BTN_ID id)
		{
			// The caption takes the button's X and Y, so it stays centred on its button.
			Vector3 pos = GetButtonSuitableDispPos(id);

			// ボタンの深度分近い位置
			pos.z = MSG_POS_Z;

			// Only Z differs from the button position, moving the caption onto its own layer.
			return pos;
		}

		/// <summary>
		/// ホームナビゲーションバー上の
		/// そのボタンの説明文字列の適切な表示サイズを返す
		/// </summary>
		public Vector2 GetMessageSuitableDispSize(BTN_ID id)
		{
			// For BAR the caption area is the whole bar.
			if (id == BTN_ID.BAR) {
				return GetButtonSuitableDispSize(id);
			}

			// Caption width comes from the screen width, not from the text, giving a fixed area
			// that the text is fitted into.
			Vector2 size;
			Vector2 buttonSize = GetButtonSuitableDispSize(id);
			Vector2 resolution = GameConst.GetResolution();
			float resoRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			// X方向は広めにとる
			switch (id) {
				// These ids get 30 percent of the screen width.
				case BTN_ID.SELLER:
				case BTN_ID.SORT:
				case BTN_ID.ASCENDING:
				case BTN_ID.DESCENDING:
				case BTN_ID.BATTLE_TURN:
				case BTN_ID.FOLLOWING:
					size.x = resolution.x * 0.30f / resoRatio;
					break;

				// ICON_GUIDE and MANUAL_GUIDE get 65 percent, the widest caption area.
				case BTN_ID.ICON_GUIDE:
				case BTN_ID.MANUAL_GUIDE:
					size.x = resolution.x * 0.65f / resoRatio;
					break;

				default:
					// All other ids get 35 percent. For example, with resolution.x 1080, resoRatio
					// 1 and dpiRatio 1, this gives 378, and subtracting the 32-unit margin twice
					// on the line below leaves 314.
					size.x = resolution.x * 0.35f / resoRatio;
					break;
			}
			
			// Y方向はボタンと同じにする
			size.y = buttonSize.y;

			// ボタンの内部マージンからメッセージの内部マージンを決定する
			float insideMarginX;
			switch (id) {
				case BTN_ID.BATTLE_TURN:
				case BTN_ID.FOLLOWING:
				case BTN_ID.ICON_GUIDE:
				case BTN_ID.MANUAL_GUIDE:
					insideMarginX = BTN_INSIDE_MARGIN_HIDDEN_X;
					break;

				default:
					insideMarginX = BTN_INSIDE_MARGIN_X;
					break;
			}
			// The padding removed here is the same amount GetButtonSuitableDispSize adds, so
			// caption and button padding agree. Hidden ids lose only 8 units in total.
			size.x -= insideMarginX * 2.0f / resoRatio * dpiRatio;

			// 適切な表示サイズを返す
			return size;
		}

		/// <summary>
		/// ボタンが非表示状態か
		/// </summary>
		private bool IsButtonHidden(BTN_ID id)
		{
			// Hidden here means the button frame is suppressed while its caption can still
			// display. This list matches the small-margin ids in the two size methods.
			switch (id) {
				case BTN_ID.BATTLE_TURN:
				case BTN_ID.FOLLOWING:
				case BTN_ID.ICON_GUIDE:
				case BTN_ID.MANUAL_GUIDE:
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// ボタンの表示を設定する
		/// </summary>
		void SetupButtonDisp()
		{
			// The current mode selects which buttons are eligible. mode_ must be below Mode.Num
			// for this index to be valid.
			ModeInfo modeInfo = g_modeInfoList[(int)mode_];

			// 各ボタンの処理
			for (int i = 0; i < (int)BTN_ID.NUM; ++i) {
				// Both controls are used below without null checks, so every slot must have been
				// filled by Init.
				UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
				UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;

				// モードの情報から、表示も操作もできるか取得する
				bool disp = isDisp_
					&& btnInfoes_[i].isDisp
					&& (modeInfo.btnFlags & (1 << i)) != 0;
				// Display and input require the bar-wide switch, the per-button switch and the
				// mode bit all to be set. The mode bit is 1 << i because BTN_FLAG values follow
				// BTN_ID order.
				bool oper = isOperate_
					&& btnInfoes_[i].isOperate
					&& (modeInfo.btnFlags & (1 << i)) != 0;

				// 入力できなくする例外処理
				{
					// 出品並び順　昇順の場合
					if (i == (int)BTN_ID.ASCENDING) {
						// The order button that matches the current bazaar sort setting is made
						// inoperable, so only the other order can be chosen.
						if (BazaarData.Bazaar.SortSetting.SortOrderType == BazaarSortOrderType.Ascending) {
							oper = false;
						}
					}
					// 出品並び順　降順の場合
					if (i == (int)BTN_ID.DESCENDING) {
						// For example, when the sort setting is Descending, DESCENDING loses input
						// while ASCENDING stays operable if its mode bit is set.
						if (BazaarData.Bazaar.SortSetting.SortOrderType == BazaarSortOrderType.Descending) {
							oper = false;
						}
					}
				}
				
				// 見つめてたら受付準備もする
				bool focus = UIMng.GetInstance().GetFocusControl() == btnCtrl
					|| btnInfoes_[i].isPress
					|| btnCtrl.IsDecide()
					|| oper == false;
					
				// 非表示状態か
				bool hidden = IsButtonHidden((BTN_ID)i);
				
				// ボタン情報
				btnCtrl.SetEnable(true);
				// focus, computed just above, is true when the button has focus, is flagged
				// pressed, has just been decided, or cannot be operated. This makes an inoperable
				// button, such as the current sort order, draw with the highlighted animation and
				// caption colour. Hidden buttons never display or accept input, whatever their
				// mode bit.
				btnCtrl.SetDisp(disp && hidden == false);
				// Input also requires the button not to be hidden, so hidden ids can never be
				// decided through input.
				btnCtrl.SetInput(oper && hidden == false);

				// X,Yをコントロールの幅に合わせる
				Vector3 pos = GetButtonSuitableDispPos((BTN_ID)i);
				// Width uses msgDrawSize from the previous fit, so a width change made later in
				// this pass appears in the layout on the next Update.
				Vector2 size = GetButtonSuitableDispSize((BTN_ID)i);
				// Position and size are pushed every update, which keeps the layout correct after
				// resolution changes.
				btnCtrl.SetPos(pos);
				btnCtrl.SetSize(size);

				// 見つめているときは色をあげる
				btnCtrl.SetOffAnimNo(
					focus
					? g_infoList[i].animNoOn_
					: g_infoList[i].animNoOff_
					);

				// あとは押されたら　決定　と　サウンド
				if (btnCtrl.IsDecide()) {
					// The sound depends on the id. RETURN plays the cancel sound, affirmative
					// actions play KET02 through PlaySolo, and navigation and list actions play
					// KET01. Display-only ids are reset instead.
					switch ((BTN_ID)i) {
					// "もどる"
					case BTN_ID.RETURN:
						// Sound for the RETURN button.
						SoundManager.Play("CANCEL01");
						break;
					// "つぎへ"
					// "けってい"
					// "強化ガイド"
					// "解体ガイド"
					// "合成ガイド"
					// "検索"
					// "フォローする"
					case BTN_ID.NEXT:
					case BTN_ID.DECIDE:
					case BTN_ID.ENHANCE_GUIDE:
					case BTN_ID.DECLINE_GUIDE:
					case BTN_ID.SYNTHESIZE_GUIDE:
					case BTN_ID.SEARCH:
					case BTN_ID.FOLLOW:
						// Affirmative actions use PlaySolo rather than Play, unlike the other two
						// groups.
						SoundManager.PlaySolo("KET02");
						break;

					// "まちへ"
					// "フィールドへ"
					// "オート探索へ"
					// "パーティ"
					// "装備"
					// "出品者"
					// "並び順"
					// "ふきん設定"
					// "昇順"
					// "降順"
					// "ついきゅう"
					// "クエストのせんたく"
					// "クエストからぬける"
					// "へんしゅう"
					// "フォローリスト"
					case BTN_ID.TO_TOWN:
					case BTN_ID.TO_WORLDMAP:
					case BTN_ID.TO_AUTOPILOT:
					case BTN_ID.PARTY:
					case BTN_ID.EQUIP:
					case BTN_ID.SELLER:
					case BTN_ID.SORT:
					case BTN_ID.FILTER:
					case BTN_ID.ASCENDING:
					case BTN_ID.DESCENDING:
					case BTN_ID.CURRENT_QUEST:
					case BTN_ID.CLEARED_QUEST:
					case BTN_ID.GIVEUP:
					case BTN_ID.EDIT:
					case BTN_ID.FOLLOW_LIST:
						// Shared sound for movement, list and toggle buttons.
						SoundManager.Play("KET01");
						break;

					// ターン率表示
					// "フォロー中"
					// "アイコンガイド"
					// "マニュアル"
					// 表示のみのナビゲーションバー
					case BTN_ID.BATTLE_TURN:
					case BTN_ID.FOLLOWING:
					case BTN_ID.ICON_GUIDE:
					case BTN_ID.MANUAL_GUIDE:
					case BTN_ID.BAR:
						// Display-only ids are reset as soon as a decide is seen, so
						// IsButtonDecide keeps reporting them as not pressed after this pass.
						btnCtrl.Reset();
						break;
					}
				}

				// The caption takes its button's centre on its own Z layer, and its width from the
				// screen-based area.
				Vector3 msgPos = GetMessageSuitableDispPos((BTN_ID)i);
				// msgSize.y equals the button height, so the scale below follows the bar height.
				Vector2 msgSize = GetMessageSuitableDispSize((BTN_ID)i);

				// 背景ボタンの表示領域に合わせて横幅を引き延ばして
				// 文字列が表示できるそのときのスケールを求める。
				// 文字列のX方向が長い場合は最も長い時のスケールを使う。
				float msgRatio = msgSize.y / MSG_RES_SIZE_Y;
				// Dividing by the scale gives a canvas exactly MSG_RES_SIZE_Y tall, with a width
				// in unscaled message units. For example, a 314 by 56 caption has a scale of 0.875
				// and a canvas of about 358.9 by 64.
				Vector2 msgCanvasSize = msgSize / msgRatio;

				// Xだけ
				msgCtrl.SetEnable(true);
				// The caption follows disp only, not the hidden check, so hidden ids show their
				// text without a frame.
				msgCtrl.SetDisp(disp);
				msgCtrl.SetPos(msgPos);
				// The scale is uniform in X and Y so glyphs keep their aspect ratio. Z stays at 1.
				msgCtrl.SetScale(new Vector3(msgRatio, msgRatio, 1.0f));

				// 見つめているときは色をあげる
				msgCtrl.SetColor(
					focus
					? GameConst.HOME_MSG_COLOR_ON
					: GameConst.HOME_MSG_COLOR
					);

				// 前回と表示に差分がある場合は計算する
				if (msgCanvasSize.Equals(btnInfoes_[i].msgCanvasSize) == false) {
					// This branch runs on the first update and whenever the canvas changes, as
					// after a resolution or DPI change. Vector2.Equals compares exactly.
					solritor.Font font = msgCtrl.GetMessage().GetFont();
					string dispString = g_msgInfoList[i].dispString_;
					// The full build string is measured first, and that width is passed with the
					// canvas width when fitting the string.
					Vector2 drawSize = font.GetStringDrawSize(dispString);

					// もし表示文字列が長い場合はそれに合わせて縮める
					dispString = TimelineDataHelper.GetSizeReducedString(dispString, drawSize.x, msgCanvasSize.x);
					// The returned string can differ from the build string, so it is measured
					// again. This size becomes msgDrawSize and sets the button width from the next
					// Update onward.
					drawSize = font.GetStringDrawSize(dispString);

					// 文字列キャンバスに表示文字列を登録する
					msgCtrl.StartMessage(dispString);

					// 今回の描画サイズを保存する
					btnInfoes_[i].msgDrawSize = drawSize;

					// 今回の土台サイズを保存する
					btnInfoes_[i].msgCanvasSize = msgCanvasSize;
				}
			}
		}
	};
}
