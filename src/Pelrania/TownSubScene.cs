/*
 * Runs the town screen's sub-panels and a dialog-driven follow flow. The panels are player detail
 * with its equipment list, item detail, quest detail, the party list with a consumable picker, the
 * floor and quest list with its banner, and the menu. Each panel has a viewing flag plus current,
 * next and return-point states. Every Update call first runs SetupDisp, which pushes display and
 * operate flags to each widget, updates it and turns button presses into requested next states.
 * Update then commits those requests, so what the widgets show always follows isDisp_ or
 * isOperate_ combined with the state predicates. Init must run before Update and Term releases the
 * widgets; ProcFollow steps the follow flow on its own, using the dialog window given through
 * SetDialogWindow.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Pelrania {
    using Debug = solritor.Debug;

    /// <summary>
    /// The three detail views are shared: itemDisp_ serves the snapshot, party list and floor list
    /// panels alike, and shows whatever selectEquip_ held last.
    /// </summary>
    public class TownSubScene {
        ////////////////////////////////////////////////
        // 定数宣言
        ////////////////////////////////////////////////

        // フォロー処理ステップID
        private const int STEP_FOLLOW_IDLE = 0;
        /// <summary>
        /// Most follow branches come back to this step, which reopens the confirm dialog from
        /// sub-step 0. After buying gold, adding slots, a failed request or a cancelled purchase
        /// choice, the player is asked again whether to follow.
        /// </summary>
        private const int STEP_FOLLOW_CONFIRM = 1;
        private const int STEP_FOLLOW_BUY_GOLD_CONFIRM = 2;
        private const int STEP_FOLLOW_BUY_GOLD_EXECUTE = 3;
        /// <summary>
        /// This step is reached only from the confirm step, when the player accepts but their
        /// following slots are already full.
        /// </summary>
        private const int STEP_FOLLOW_ADD_SLOT_CONFIRM = 4;
        private const int STEP_FOLLOW_ADD_SLOT_EXECUTE = 5;
        private const int STEP_FOLLOW_ADD_SLOT_NOTIFY = 6;

        ////////////////////////////////////////////////
        // メンバ変数
        ////////////////////////////////////////////////

        // 表示フラグ
        private bool isDisp_ = false;

        // 操作フラグ
        private bool isOperate_ = false;

        // プレイヤー詳細表示中のフラグ
        private bool isSnapshotViewing_ = false;

        /// <summary>
        /// The panel viewing flags are independent. If both the snapshot and the party-list flags
        /// are set, the equipment and item-detail routing in SetupSnapshotDisplayDisp prefers the
        /// snapshot branch.
        /// </summary>
        private bool isMenuViewing_ = false;

        private bool isPartyListViewing_ = false;

        private bool isFloorListViewing_ = false;

        // スクロール管理
        private ScrollInfo equipScrollInfo_ = null;
        /// <summary>
        /// There is one scroll tracker per scrolling list. Each frame its position is pushed into
        /// the matching list, and the list's limit rect is fed back afterwards.
        /// </summary>
        private ScrollInfo partyScrollInfo_ = null;
        private ScrollInfo consScrollInfo_ = null;
        private ScrollInfo floorScrollInfo_ = null;

        // プレイヤー詳細関連。
        private string dungeonID_ = string.Empty;
        private TimelineSnapshotDisplay snapshot_ = null;
        private TimelineItemDisplay itemDisp_ = null;
        private TimelineQuestDisplay questDisp_ = null;
        private PlayerData selectPlayer_ = null;
        /// <summary>
        /// Item shared by all three item-detail entry points. It is assigned just before a panel
        /// requests its ItemDetail state and is pushed into itemDisp_ every frame.
        /// </summary>
        private EquipmentData selectEquip_ = null;
        /// <summary>
        /// Quest shown in the quest detail. It stays null until a quest row is chosen, and after
        /// that it never becomes null, because a missing quest is replaced by an empty QuestData.
        /// </summary>
        private QuestData selectQuest_ = null;

        // メニュー関連。
        private TownMenu menu_ = null;
        private bool isMenuDecide_ = false;
        /// <summary>
        /// Holds a meaningful value only while isMenuDecide_ is true. ResetMenuDecide clears the
        /// flag but leaves this value in place.
        /// </summary>
        private TownMenu.BTN_ID        menuResultButtonID_;

        // パーティーリスト関連。
        private InventoryStockList equipList_ = null;
        /// <summary>
        /// Player currently shown in player detail. It drives the follow checks and, for
        /// non-editable equipment, the lookup of the tapped item.
        /// </summary>
        private string snapshotPlayerID_;

        /// <summary>
        /// Each panel keeps a triple of states. The current state is read by the Is...Viewing
        /// predicates, the next state is written by input handlers and committed at the end of
        /// Update, and the return point is recorded before jumping to a detail view so callers can
        /// go back.
        /// </summary>
        private SnapshotState snapshotState_;
        private SnapshotState snapshotNextState_;
        private SnapshotState snapshotPrevStateForItemDetail_;

        /// <summary>
        /// Editing is offered only when this is true and the shown player is the local player, as
        /// SetupSnapshotPlayerID combines the two.
        /// </summary>
        private bool isSnapshotEquipChangable_;
        /// <summary>
        /// ProcFollow rewrites this on every call, setting it true only while the follow flow is
        /// idle. IsSnapshotPlayerFollowable therefore reports false during any follow step.
        /// </summary>
        private bool isSnapshotFollowSettable_;

        private TimelinePartyList partyList_;
        private InventoryStockList consList_;

        private PartyListState partyListState_;
        private PartyListState partyListNextState_;
        private PartyListState partyListPrevStateForSnapshot_;
        private PartyListState partyListPrevStateForItemDetail_;

        /// <summary>
        /// Consumable slot being edited, worked out as the party-list row index minus the party
        /// player count. It is range-checked against the two slots before use.
        /// </summary>
        private int consSlotIndex_;
        /// <summary>
        /// When false, decides on consumable rows in the party list are ignored, though their icon
        /// buttons still open item detail.
        /// </summary>
        private bool isConsSettable_;

        // フロアリスト関連。
        private TownFloorBanner floorBanner_ = null;
        private TownStockList floorList_ = null;

        private FloorListState floorListState_;
        private FloorListState floorListNextState_;
        private FloorListState floorListPrevStateForItemDetail_;

        /// <summary>
        /// Extra gate on the floor banner and floor list input, on top of isOperate_ and the floor
        /// viewing state.
        /// </summary>
        private bool isFloorListOperate_ = false;
        /// <summary>
        /// Set true once a floor choice is accepted. Here only Init clears it; callers reset it
        /// through SetFloorListDecide.
        /// </summary>
        private bool isFloorListDecide_ = false;

        /// <summary>
        /// Optional veto for a chosen target floor. A null delegate or a true result accepts the
        /// floor, while a false result triggers the RETURN navigation command instead.
        /// </summary>
        public delegate bool DecidingFloor(string dungeonID, int floor);
        public DecidingFloor decidingFloor;

        // フォロー関連。
        private int followStep_;
        private int followSubStep_;
        /// <summary>
        /// Supplied from outside through SetDialogWindow. The follow steps and CancelFollowProcess
        /// call it without a null check, so it has to be set before StartFollowProcess.
        /// </summary>
        private DialogWindow dlgWin_;
        /// <summary>
        /// Carries the product chosen in the buy-gold dialog over to the purchase step. An empty
        /// value there means the player backed out.
        /// </summary>
        private string productID_;

        ////////////////////////////////////////////////
        // メンバ関数
        ////////////////////////////////////////////////

        // 更新処理。
        public void Update() {
            // Setup runs before the state commit below. Handlers work against this frame's current
            // state, and a transition they request shows in widget flags from the next frame on.
            SetupDisp();
            // This runs every frame, even while hidden; it then pushes a null item ID and a zero
            // position to the shared manual popup.
            SetupManualPopup();

            // スナップショットの内部ステートを更新。
            if (snapshotNextState_ != snapshotState_) {
                // The three panels commit independently. Setting next equal to current, as Init
                // does, leaves no transition pending.
                SetSnapshotState(snapshotNextState_);
            }

            // スナップショット並び中ステートを更新。
            if (partyListNextState_ != partyListState_) {
                SetPartyListState(partyListNextState_);
            }

            // 不思議な地図ステートを更新。
            if (floorListNextState_ != floorListState_) {
                SetFloorListState(floorListNextState_);
            }
        }

        // 初期化処理。
        public void Init() {
            // スクロール管理を作成。
            equipScrollInfo_ = new ScrollInfo();
            // The scroll trackers must exist before the first Update, because the Setup...Disp
            // methods dereference them when their lists exist.
            Debug.Assert(equipScrollInfo_ != null);
            partyScrollInfo_ = new ScrollInfo();
            Debug.Assert(partyScrollInfo_ != null);
            consScrollInfo_ = new ScrollInfo();
            Debug.Assert(consScrollInfo_ != null);
            floorScrollInfo_ = new ScrollInfo();
            Debug.Assert(floorScrollInfo_ != null);

            // Each Create method destroys its previous widgets first, so a repeated Init replaces
            // them rather than leaving the old ones behind.
            CreateSnapshotDisplay();
            CreateItemDisplay();
            CreateQuestDisplay();
            CreateMenu();
            CreatePartyList();
            CreateFloorList();

            // Everything starts hidden and inoperable; a caller has to enable display and
            // operation afterwards.
            SetUIEnable(false);
            SetDisp(false);
            SetOperate(false);

            SetSnapshotViewing(false);
            // Current and next are set to the same value so Update does not fire a transition on
            // its first frame.
            SetSnapshotState(SnapshotState.Snapshot);
            SetSnapshotNextState( SnapshotState.Snapshot );
            SetSnapshotPrevStateForItemDetail( SnapshotState.Snapshot );
            SetSnapshotEquipChangable(false);
            SetSnapshotFollowSettable(false);

            SetMenuViewing(false);
            ResetMenuDecide();

            SetPartyListViewing(false);
            SetPartyListState(PartyListState.PartyList);
            SetPartyListNextState( PartyListState.PartyList );
            SetPartyListPrevStateForSnapshot( PartyListState.PartyList );
            SetPartyListPrevStateForItemDetail( PartyListState.PartyList );
            SetPartyListConsumableSettable(false);

            SetFloorListViewing(false);
            SetFloorListState(FloorListState.TargetFloorSelect);
            SetFloorListNextState( FloorListState.TargetFloorSelect );
            // Unlike the other panels, whose return points default to their first state, the floor
            // list's item-detail return point defaults to QuestSelect.
            SetFloorListPrevStateForItemDetail( FloorListState.QuestSelect );
            SetFloorListOperate(false);
            SetFloorListDecide(false);

            // The follow flow starts idle with no dialog window or product, so SetDialogWindow has
            // to be called again after Init.
            ChangeFollowStep(STEP_FOLLOW_IDLE);
            dlgWin_ = null;
            productID_ = null;
        }

        // 終了処理。
        public void Term() {
            // Widgets are released in the reverse of their creation order in Init.
            DestroyFloorList();
            DestroyPartyList();
            DestroyMenu();
            DestroyQuestDisplay();
            DestroyItemDisplay();
            DestroySnapshotDisplay();

            // The scroll trackers are dropped after their lists. An Update after Term would find
            // null lists and skip those blocks.
            floorScrollInfo_ = null;
            consScrollInfo_ = null;
            partyScrollInfo_ = null;
            equipScrollInfo_ = null;
        }

        // UIの有効無効を設定。
        public void SetUIEnable(bool isUIEnable) {
        }

        // 表示非表示を設定。
        public void SetDisp(bool isDisp) {
            // Delegates with isImmediately false, letting the widgets use their usual transition.
            SetDisp(isDisp, false);
        }
        public void SetDisp(bool isDisp, bool isImmediately) {
            // The flag is stored first so each widget line below sees the new value. Example:
            // itemDisp_ becomes visible only if isDisp is true and one of the three panels is in
            // its ItemDetail state.
            isDisp_ = isDisp;

            // ステートマシンによるところが多く、
            // あまり直感的ではないと思うので、ここでは
            // 特別な状態管理方法は採らない。
            // 冗長ではありますが、各機能の制御は、各所const関数
            // が担う、という設計で行きます。

            if (snapshot_ != null) {
                // The same predicates decide visibility in the per-frame setup methods, which call
                // the widgets' single-argument SetDisp. Only here can isImmediately reach them.
                snapshot_.SetDisp(isDisp_ && IsPlayerDetailViewing(), isImmediately);
            }
            if (itemDisp_ != null) {
                itemDisp_.SetDisp(isDisp_ && IsItemDetailViewing(), isImmediately);
            }
            if(questDisp_ != null){
                questDisp_.SetDisp(isDisp_ && IsQuestDetailViewing(), isImmediately);
            }
            if (equipList_ != null) {
                equipList_.SetDisp(isDisp_ && IsEquipmentListViewing(), isImmediately);
            }
            if (partyList_ != null) {
                partyList_.SetDisp(isDisp_ && IsPartyListPartyListViewing(), isImmediately);
            }
            if (consList_ != null) {
                consList_.SetDisp(isDisp_ && IsPartyListConsumableViewing(), isImmediately);
            }
            if (floorBanner_ != null) {
                // The banner shows only in the two floor-select states, while the list below it
                // also shows during quest selection.
                floorBanner_.SetDisp(isDisp_ && IsFloorListFloorSelectViewing(), isImmediately);
            }
            if (floorList_ != null) {
                floorList_.SetDisp(isDisp_ && IsFloorListAnySelectViewing(), isImmediately);
            }
            if (menu_ != null) {
                menu_.SetDisp(isDisp_ && IsMenuViewing(), isImmediately);
            }
        }

        // 操作フラグを設定。
        public void SetOperate(bool isOperate) {
            // Stored first so the widget calls below combine the new value with each state
            // predicate.
            isOperate_ = isOperate;

            // ステートマシンによるところが多く、
            // あまり直感的ではないと思うので、ここでは
            // 特別な状態管理方法は採らない。
            // 冗長ではありますが、各機能の制御は、各所const関数
            // が担う、という設計で行きます。

            if (snapshot_ != null) {
                snapshot_.SetOperate(isOperate_ && IsPlayerDetailViewing());
            }
            if (itemDisp_ != null) {
                itemDisp_.SetOperate(isOperate_ && IsItemDetailViewing());
            }
            if (questDisp_ != null) {
                questDisp_.SetOperate(isOperate_ && IsQuestDetailViewing());
            }
            if (equipList_ != null) {
                equipList_.SetOperate(isOperate_ && IsEquipmentListViewing());
            }
            if (partyList_ != null) {
                partyList_.SetOperate(isOperate_ && IsPartyListPartyListViewing());
            }
            if (consList_ != null) {
                consList_.SetOperate(isOperate_ && IsPartyListConsumableViewing());
            }
            if (floorBanner_ != null) {
                // The floor banner and floor list also need IsFloorListOperate, so they can be
                // frozen while the rest of the screen stays operable.
                floorBanner_.SetOperate(isOperate_ && IsFloorListFloorSelectViewing() && IsFloorListOperate());
            }
            if (floorList_ != null) {
                floorList_.SetOperate(isOperate_ && IsFloorListAnySelectViewing() && IsFloorListOperate());
            }
            if (menu_ != null) {
                menu_.SetOperate(isOperate_ && IsMenuViewing());
            }
        }

        /// <summary>
        /// The snapshot is refreshed unconditionally, but the equipment list is rebuilt only while
        /// it is visible.
        /// </summary>
        public void DoRefreshAvatarModel() {
            if (snapshot_ != null) {
                snapshot_.Refresh();
            }
            if (IsEquipmentListViewing()) {
                if (equipList_ != null) {
                    equipList_.SetupList();
                }
            }
        }

        // フォロー処理管理用ステップを変更。
        private void ChangeFollowStep(int followStep) {
            // Resetting the sub-step to 0 makes the new step open its own dialog or send its
            // request on the next ProcFollow call.
            followStep_ = followStep;
            followSubStep_ = 0;
        }

        // フォロー処理管理用サブステップを変更。
        private void ChangeFollowSubStep(int followSubStep) {
            followSubStep_ = followSubStep;
        }

        // フォロー処理を開始。
        public void StartFollowProcess() {
            // Setting the step only marks the flow as started; the confirm dialog opens on the
            // next ProcFollow call.
            ChangeFollowStep(STEP_FOLLOW_CONFIRM);
        }

        // フォロー処理を中止。
        public void CancelFollowProcess() {
            // 待ちのステートのときのみ
            if (followStep_ == STEP_FOLLOW_CONFIRM ||
                followStep_ == STEP_FOLLOW_BUY_GOLD_CONFIRM ||
                followStep_ == STEP_FOLLOW_ADD_SLOT_CONFIRM) {
                // ダイアログを中断して、IDLEに移行。
                dlgWin_.CancelDialog();
                // Only the three steps that wait on a confirm dialog can be cancelled. The execute
                // step, which waits on a network reply, and the notify step keep running.
                ChangeFollowStep(STEP_FOLLOW_IDLE);
            }
        }

        // 何らかのフォロー処理中か？
        public bool IsFollowProcess() {
            // True from StartFollowProcess until the flow reaches idle through a cancel, a decline
            // or a completed follow.
            return followStep_ != STEP_FOLLOW_IDLE;
        }

        // フォロー処理。
        public void ProcFollow() {
            // Each call advances at most one sub-step, so the flow moves forward only when
            // ProcFollow is called repeatedly.
            switch (followStep_) {
                case STEP_FOLLOW_IDLE:
                    break;
                case STEP_FOLLOW_CONFIRM:
                    switch (followSubStep_) {
                        case 0:
                            // The dialog is built for whichever player the snapshot display holds
                            // at this moment.
                            FollowUty.StartFollowConfirmDialog(dlgWin_, GetSnapshotPlayer());
                            ChangeFollowSubStep(1);
                            break;
                        case 1:
                            if (dlgWin_.IsDialogEnd()) {
                                if (dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide) {
                                    // A full following list diverts to the add-slot offer instead
                                    // of following. Otherwise the follow happens at once and the
                                    // flow ends.
                                    if (FollowData.Follow.IsMyFollowingSlotFull()) {
                                        // スロット枠拡張命令を出して購入促進。
                                        ChangeFollowStep(STEP_FOLLOW_ADD_SLOT_CONFIRM);
                                    } else {
                                        FollowSnapshotPlayer();
                                        ChangeFollowStep(STEP_FOLLOW_IDLE);
                                    }
                                } else {
                                    ChangeFollowStep(STEP_FOLLOW_IDLE);
                                }
                            }
                            break;
                    }
                    break;
                case STEP_FOLLOW_BUY_GOLD_CONFIRM:
                    switch (followSubStep_) {
                        case 0:
                            // With no billing products available the offer cannot be shown, so a
                            // warning naming the platform is logged and the flow falls back to the
                            // follow confirm.
                            List<string> productList = BillingServiceLocator.GetService().GetProductList();
                            if((productList != null) && (productList.Count > 0)) {
                                FollowUty.StartBuyGoldConfirmDialog(dlgWin_);
                                ChangeFollowSubStep(1);
                            } else {
                                Debug.Warning("TownScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
                                ChangeFollowStep(STEP_FOLLOW_CONFIRM);
                            }
                            break;
                        case 1:
                            if (dlgWin_.IsDialogEnd()) {
                                // The dialog result yields a product ID; null or empty means no
                                // product was picked, which leads back to confirm.
                                productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);
                                if (!string.IsNullOrEmpty(productID_)) {
                                    ChangeFollowStep(STEP_FOLLOW_BUY_GOLD_EXECUTE);
                                } else {
                                    ChangeFollowStep(STEP_FOLLOW_CONFIRM);
                                }
                            }
                            break;
                    }
                    break;
                case STEP_FOLLOW_BUY_GOLD_EXECUTE:
                    // The purchase is started and the flow returns to confirm on the same call;
                    // this step does not wait for the purchase result.
                    BillingServiceLocator.GetService().Purchase(productID_);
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
                                    // With at least 100 gold the slot request is sent. With less,
                                    // the flow goes to the buy-gold offer, which then returns to
                                    // confirm rather than back to this offer.
                                    if (InventoryData.Inventory.Gold >= 100) {
                                        ChangeFollowStep(STEP_FOLLOW_ADD_SLOT_EXECUTE);
                                    } else {
                                        ChangeFollowStep(STEP_FOLLOW_BUY_GOLD_CONFIRM);
                                    }
                                } else {
                                    ChangeFollowStep(STEP_FOLLOW_CONFIRM);
                                }
                            }
                            break;
                    }
                    break;
                case STEP_FOLLOW_ADD_SLOT_EXECUTE:
                    switch (followSubStep_) {
                        case 0:
                            // The request blocks, and both callbacks move the step on. Meanwhile
                            // sub-step 1 just waits, so the outcome lands only when a callback
                            // fires.
                            NetRequest request = NetRequestFactory.BuildAddFollowSlotsRequest(GameSave.PlayerID, 5);
                            request.Block = true;
                            request.Callback += delegate (IDictionary<string, object> response) {
                                // 成功処理。
                                if(response.ContainsKey("size") && response["size"] != null) {
                                    FollowData.Follow.MaxFollowingSlots = System.Convert.ToInt32(response["size"].ToString());
                                }
                                if(response.ContainsKey("gold") && response["gold"] != null) {
                                    InventoryData.Inventory.Gold = System.Convert.ToInt32(response["gold"].ToString());
                                }

                                // 表示を反映。
                                TownSeqObj curSeq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                                curSeq.GetFollowScene().RemakeAllMyFollowList();

                                // 購入直後フォロー。
                                ChangeFollowStep(STEP_FOLLOW_ADD_SLOT_NOTIFY);
                            };
                            request.ErrorCallback += delegate (IDictionary<string, object> response) {
                                // 失敗処理。
                                ChangeFollowStep(STEP_FOLLOW_CONFIRM);
                            };
                            NetServiceLocator.GetService().SendRequest(request);
                            // Sub-step 1 has no exit of its own; only the success or error
                            // callback changes the step.
                            ChangeFollowSubStep(1);
                            break;
                        case 1:
                            // 処理が終了するまで待つ。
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
                                // Once the notify dialog closes, the flow loops back to confirm so
                                // the player can now follow into the new slot.
                                ChangeFollowStep(STEP_FOLLOW_CONFIRM);
                            }
                            break;
                    }
                    break;
            }

            // フォローボタン活性化フラグを調整。
            SetSnapshotFollowSettable(followStep_ == STEP_FOLLOW_IDLE);
        }

        // ダイアログ・ウィンドウを設定。
        public void SetDialogWindow(DialogWindow dlgWin) {
            dlgWin_ = dlgWin;
        }

        // 装備並び中か。
        public bool IsEquipmentListViewing() {
            // Equipment-list visibility combines both owners. The snapshot and the party list each
            // have an Equipment state that feeds the same equipList_.
            return (IsSnapshotEquipmentViewing() || IsPartyListEquipmentViewing());
        }

        // プレイヤー詳細表示中か。
        public bool IsPlayerDetailViewing() {
            return (IsSnapshotSnapshotViewing() || IsPartyListSnapshotViewing());
        }

        // アイテム詳細表示中か。
        public bool IsItemDetailViewing() {
            // The shared item display is visible whenever any of the three panels is in its
            // ItemDetail state.
            return (IsSnapshotItemDetailViewing() || IsPartyListItemDetailViewing() || IsFloorListItemDetailViewing());
        }

        // 装備アイテム詳細表示中か。
        public bool IsItemDetailEquipmentViewing() {
            if( IsItemDetailViewing() ){
                // Beyond the item view being open, selectEquip_ must be set and report a valid ID
                // for this to return true.
                return (selectEquip_ != null && selectEquip_.IsValidID());
            }
            return false;
        }

        // クエスト詳細表示中か。
        public bool IsQuestDetailViewing() {
            return (IsFloorListQuestDetailViewing());
        }

        // プレイヤー詳細表示中フラグを設定。
        public void SetSnapshotViewing(bool isSnapshotViewing) {
            isSnapshotViewing_ = isSnapshotViewing;
        }

        // プレイヤー詳細表示中か。
        public bool IsSnapshotViewing() {
            return isSnapshotViewing_;
        }

        // プレイヤー詳細を表示中か。
        public bool IsSnapshotSnapshotViewing() {
            // The panel flag and the state must both match; a stale state with the panel hidden
            // reads as not viewing.
            return (isSnapshotViewing_ && ( snapshotState_ == SnapshotState.Snapshot ) );
        }

        // 装備並びを表示中か。
        public bool IsSnapshotEquipmentViewing() {
            return (isSnapshotViewing_ && ( snapshotState_ == SnapshotState.Equipment ) );
        }

        // アイテム詳細を表示中か。
        public bool IsSnapshotItemDetailViewing() {
            return (isSnapshotViewing_ && ( snapshotState_ == SnapshotState.ItemDetail ) );
        }

        // プレイヤー詳細の内部ステートを設定。
        public void SetSnapshotState( SnapshotState snapshotState ) {
            snapshotState_ = snapshotState;
        }

        // プレイヤー詳細の内部ステートを取得。
        public SnapshotState GetSnapshotState() {
            return snapshotState_;
        }

        // プレイヤー詳細の内部ネクストステートを設定。
        public void SetSnapshotNextState( SnapshotState snapshotNextState ) {
            snapshotNextState_ = snapshotNextState;
        }

        // プレイヤー詳細の内部ネクストステートを取得。
        public SnapshotState GetSnapshotNextState() {
            return snapshotNextState_;
        }

        // プレイヤー詳細のアイテム詳細へ飛ぶ前の戻り地点を設定。
        public void SetSnapshotPrevStateForItemDetail( SnapshotState snapshotPrevState ) {
            snapshotPrevStateForItemDetail_ = snapshotPrevState;
        }

        // プレイヤー詳細のアイテム詳細へ飛ぶ前の戻り地点を取得。
        public SnapshotState GetSnapshotPrevStateForItemDetail() {
            return snapshotPrevStateForItemDetail_;
        }

        // プレイヤー詳細の装備が変更可能かを設定。
        public void SetSnapshotEquipChangable(bool isEquipChangable) {
            isSnapshotEquipChangable_ = isEquipChangable;
        }

        // プレイヤー詳細の装備が変更可能かを取得。
        public bool IsSnapshotEquipChangable() {
            return isSnapshotEquipChangable_;
        }

        // フォロー登録していいか？
        public void SetSnapshotFollowSettable(bool isFollowSettable) {
            isSnapshotFollowSettable_ = isFollowSettable;
        }

        // フォロー登録していいか？
        public bool IsSnapshotFollowSettable() {
            return isSnapshotFollowSettable_;
        }

        // プレイヤー詳細のプレイヤーを設定。
        public void SetupSnapshotPlayerID(string playerID) {
            snapshotPlayerID_ = playerID;
            if (snapshot_ != null) {
                // The player is looked up again each time, and the result is handed to the
                // snapshot even if it is null.
                snapshot_.SetPlayerData(PlayerMng.GetInstance().SearchPlayerByPlayerID( snapshotPlayerID_, string.Empty ) );
                // The edit buttons act only for the local player, and only when the edit flag was
                // set beforehand, so the flag must be set before this call.
                snapshot_.SetEquipChangable(snapshotPlayerID_ == GameSave.PlayerID && IsSnapshotEquipChangable());
            }
        }

        // プレイヤー詳細のプレイヤーデータを取得。
        public PlayerData GetSnapshotPlayer() {
            if (snapshot_ != null) {
                // Returns the data the snapshot holds, which can differ from snapshotPlayerID_ if
                // the lookup found nothing.
                return snapshot_.GetPlayerData();
            }
            return null;
        }

        // プレイヤー詳細のプレイヤーが自分がすでにフォローしているプレイヤーか？
        public bool IsSnapshotPlayerFollowing() {
            // Returns true only while player detail is shown, the ID is non-empty and that ID is
            // in the local following list.
            if (IsPlayerDetailViewing()) {
                string targetPlayerID = snapshotPlayerID_;
                if (!string.IsNullOrEmpty(targetPlayerID)) {
                    if (FollowData.Follow.IsContainedInMyFollowings(targetPlayerID)) {
                        return true;
                    }
                }
            }
            return false;
        }

        // フォローできるか？
        public bool IsSnapshotPlayerFollowable() {
            // Every condition must hold: detail shown, follow flow idle, a valid local ID, a
            // non-empty target that is not the local player, absent from the follow-subject list
            // and not already followed.
            if (IsPlayerDetailViewing() && IsSnapshotFollowSettable()) {
                string targetPlayerID = snapshotPlayerID_;
                if (GameSave.IsPlayerIDValid()) {
                    if (!string.IsNullOrEmpty(targetPlayerID)) {
                        if (targetPlayerID != GameSave.PlayerID) {
                            if (!FollowData.Follow.IsContainedInMyFollowSubjects(targetPlayerID)) {
                                if (FollowData.Follow.IsContainedInMyFollowings(targetPlayerID) == false) {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        // 今見ているスナップショットのプレイヤーをフォローする。
        public void FollowSnapshotPlayer() {
            // Follows directly without the slot check; the follow flow runs that check before
            // calling here.
            if (IsPlayerDetailViewing() == true ) {
                if (!string.IsNullOrEmpty(snapshotPlayerID_)) {
                    FollowData.Follow.FollowPlayer(snapshotPlayerID_);
                }
            }
        }

        // メニューの表示が有効かを設定。
        public void SetMenuViewing(bool isMenuViewing) {
            isMenuViewing_ = isMenuViewing;
        }

        // メニューの表示が有効か。
        public bool IsMenuViewing() {
            return isMenuViewing_;
        }

        // メニューを操作中かを取得。
        public bool IsMenuOperating() {
            // Reports true only when the menu exists and is in the middle of an operation.
            if (menu_ != null && menu_.IsOperating()) {
                return true;
            }
            return false;
        }

        // メニューが決定したかを取得。
        public bool IsMenuDecide() {
            return isMenuDecide_;
        }

        // メニューの決定状態をリセット。
        public void ResetMenuDecide() {
            isMenuDecide_ = false;
        }

        // メニューの結果となったボタンIDを取得。
        public TownMenu.BTN_ID GetMenuResultButtonID() {
            return menuResultButtonID_;
        }

        // メニューのボタンの表示設定。
        public void SetMenuButtonDisp(TownMenu.BTN_ID id, bool isDisp) {
            if (menu_ != null) {
                menu_.SetButtonDisp(id, isDisp);
            }
        }

        // メニューのボタンの操作設定。
        public void SetMenuButtonOperate(TownMenu.BTN_ID id, bool isOperate) {
            if (menu_ != null) {
                menu_.SetButtonOperate(id, isOperate);
            }
        }

        // パーティ欄の表示設定を設定。
        public void SetPartyListViewing(bool isPartyListViewing) {
            isPartyListViewing_ = isPartyListViewing;
        }

        // パーティ欄の表示設定を取得。
        public bool IsPartyListViewing() {
            return isPartyListViewing_;
        }

        // パーティ欄のパーティリスト部分を表示中か？
        public bool IsPartyListPartyListViewing() {
            // Each party-list predicate tests the shared panel flag plus exactly one state, so at
            // most one of these five is true at a time.
            return (isPartyListViewing_ && (partyListState_ == PartyListState.PartyList));
        }

        // パーティ欄の消費アイテム選択部分を表示中か？
        public bool IsPartyListConsumableViewing() {
            return (isPartyListViewing_ && (partyListState_ == PartyListState.Consumable));
        }

        // パーティ欄のプレイヤー詳細部分を表示中か？
        public bool IsPartyListSnapshotViewing() {
            return (isPartyListViewing_ && (partyListState_ == PartyListState.Snapshot));
        }

        // パーティ欄の装備一覧部分を表示中か？
        public bool IsPartyListEquipmentViewing() {
            return (isPartyListViewing_ && (partyListState_ == PartyListState.Equipment));
        }

        // パーティ欄のアイテム詳細部分を表示中か？
        public bool IsPartyListItemDetailViewing() {
            return (isPartyListViewing_ && (partyListState_ == PartyListState.ItemDetail));
        }

        // パーティ欄の内部ステートを設定。
        public void SetPartyListState( PartyListState partyListState ) {
            partyListState_ = partyListState;
        }

        // パーティ欄の内部ステートを取得。
        public PartyListState GetPartyListState() {
            return partyListState_;
        }

        // パーティ欄の内部ネクストステートを設定。
        public void SetPartyListNextState( PartyListState partyListNextState ) {
            partyListNextState_ = partyListNextState;
        }

        // パーティ欄の内部ネクストステートを取得。
        public PartyListState GetPartyListNextState() {
            return partyListNextState_;
        }

        // パーティ欄のプレイヤー詳細へ飛ぶ前の戻り地点を設定。
        public void SetPartyListPrevStateForSnapshot( PartyListState partyListPrevState ) {
            partyListPrevStateForSnapshot_ = partyListPrevState;
        }

        // パーティ欄のプレイヤー詳細へ飛ぶ前の戻り地点を取得。
        public PartyListState GetPartyListPrevStateForSnapshot() {
            return partyListPrevStateForSnapshot_;
        }

        // パーティ欄のアイテム詳細へ飛ぶ前の戻り地点を設定。
        public void SetPartyListPrevStateForItemDetail( PartyListState partyListPrevState ) {
            partyListPrevStateForItemDetail_ = partyListPrevState;
        }

        // パーティ欄のアイテム詳細へ飛ぶ前の戻り地点を取得。
        public PartyListState GetPartyListPrevStateForItemDetail() {
            return partyListPrevStateForItemDetail_;
        }

        // 消費アイテムが選択可能かを設定。
        public void SetPartyListConsumableSettable(bool isConsSettable) {
            isConsSettable_ = isConsSettable;
        }

        // 消費アイテムが選択可能かを取得。
        public bool IsPartyListConsumableSettable() {
            return isConsSettable_;
        }

        // パーティ欄のリストをセットアップ。
        public void SetupPartyListList() {
            if (partyList_ != null) {
                partyList_.SetupList();
            }
        }

        // フロア欄の表示設定を設定。
        public void SetFloorListViewing(bool isFloorListViewing) {
            isFloorListViewing_ = isFloorListViewing;
        }

        // フロア欄の表示設定を取得。
        public bool IsFloorListViewing() {
            return isFloorListViewing_;
        }

        // フロア欄のいずれかの選択リスト部分を表示中か？
        public bool IsFloorListAnySelectViewing() {
            // Any select state is either of the two floor-select states or quest selection; the
            // list widget is shown in all three.
            return (IsFloorListFloorSelectViewing() || IsFloorListQuestSelectViewing());
        }

        // フロア欄のフロア選択リスト部分を表示中か？
        public bool IsFloorListFloorSelectViewing() {
            if (isFloorListViewing_) {
                // The target-floor and auto-pilot-floor states share the banner and list;
                // SetupFloorListDisp reacts to a row decide differently in each.
                if (floorListState_ == FloorListState.TargetFloorSelect ||
                    floorListState_ == FloorListState.AutoPilotFloorSelect) {
                    return true;
                }
            }
            return false;
        }

        // フロア欄のクエスト選択リスト部分を表示中か？
        public bool IsFloorListQuestSelectViewing() {
            if (isFloorListViewing_) {
                if (floorListState_ == FloorListState.QuestSelect) {
                    return true;
                }
            }
            return false;
        }

        // フロア欄のクエスト詳細部分を表示中か？
        public bool IsFloorListQuestDetailViewing() {
            if (isFloorListViewing_) {
                if (floorListState_ == FloorListState.QuestDetail) {
                    return true;
                }
            }
            return false;
        }

        // フロア欄のアイテム詳細部分を表示中か？
        public bool IsFloorListItemDetailViewing() {
            if (isFloorListViewing_) {
                if (floorListState_ == FloorListState.ItemDetail) {
                    return true;
                }
            }
            return false;
        }

        // フロア欄の内部ステートを設定。
        public void SetFloorListState( FloorListState floorListState ) {
            floorListState_ = floorListState;
        }

        // フロア欄の内部ステートを取得。
        public FloorListState GetFloorListState() {
            return floorListState_;
        }

        // フロア欄の内部ネクストステートを設定。
        public void SetFloorListNextState( FloorListState floorListNextState ) {
            floorListNextState_ = floorListNextState;
        }

        // フロア欄の内部ネクストステートを取得。
        public FloorListState GetFloorListNextState() {
            return floorListNextState_;
        }

        // フロア欄のアイテム詳細へ飛ぶ前の戻り地点を設定。
        public void SetFloorListPrevStateForItemDetail( FloorListState floorListPrevState ) {
            floorListPrevStateForItemDetail_ = floorListPrevState;
        }

        // フロア欄のアイテム詳細へ飛ぶ前の戻り地点を取得。
        public FloorListState GetFloorListPrevStateForItemDetail() {
            return floorListPrevStateForItemDetail_;
        }

        // フロア欄の操作が有効かを設定。
        public void SetFloorListOperate(bool isFloorListOperate) {
            isFloorListOperate_ = isFloorListOperate;
        }

        // フロア欄の操作が有効かを設定。
        public bool IsFloorListOperate() {
            return isFloorListOperate_;
        }

        // フロア欄のフロア選択を決定したか。
        public void SetFloorListDecide( bool isFloorListDecide ) {
            isFloorListDecide_ = isFloorListDecide;
        }

        // フロア欄のフロア選択を決定したか。
        public bool IsFloorListDecide() {
            return isFloorListDecide_;
        }

        // フロア欄のダンジョンのセットアップ。
        public void SetupFloorListDungeon(string dungeonID, bool isInitializeAll, bool isForAutoPilot) {
            // Stored for later use by the target-floor decide handler.
            dungeonID_ = dungeonID;
            if (floorBanner_ != null) {
                floorBanner_.SetupDungeon(dungeonID_);
            }
            if (floorList_ != null) {
                floorList_.SetupDungeonFloorInfo(dungeonID_, isInitializeAll, isForAutoPilot);
            }
        }

        // フロア欄のダンジョンをリフレッシュ。
        public void RefreshFloorListDungeon() {
            // Reuses the dungeon and auto-pilot mode the list already holds but passes false for
            // isInitializeAll. The list is never set up from scratch here.
            if (floorList_ != null && floorList_.IsSetupDungeonFloorInfo()) {
                string dungeonID = floorList_.GetDungeonFloorInfoDungeonID();
                bool isForAutoPilot = floorList_.IsDungeonFloorInfoForAutoPilot();
                floorList_.SetupDungeonFloorInfo(dungeonID, false, isForAutoPilot);
            }
        }

        // フロア欄のクエストのセットアップ。
        public void SetupFloorListQuest(bool isForCleared ) {
            if (floorList_ != null) {
                floorList_.SetupQuestInfo(isForCleared);
            }
        }

        // フロア欄のクエストをリフレッシュ。
        public void RefreshFloorListQuest() {
            // The quest list is rebuilt with its stored cleared filter. The quest detail then has
            // its cleared and claimable flags recomputed for selectQuest_.
            if (floorList_ != null && floorList_.IsSetupQuestInfo()) {
                bool isForCleared = floorList_.IsQuestInfoForCleared();
                floorList_.SetupQuestInfo(isForCleared);
            }
            if (questDisp_ != null) {
                QuestData questData = selectQuest_;
                bool isCleared = false;
                bool isRewardClaimable = false;
                // A null quest or one with an empty ID leaves both flags false.
                if( questData != null && !string.IsNullOrEmpty( questData.ID ) ){
                    isCleared = PlayerDataHelper.IsContainedInMyClearedQuests( questData.ID );
                    isRewardClaimable = PlayerDataHelper.IsContainedInMyCompletedQuests( questData.ID );
                }
                questDisp_.SetCleared(isCleared);
                questDisp_.SetRewardClaimable(isRewardClaimable);
                questDisp_.Refresh();
            }
        }

        // フロア欄のフロア選択を華やかに始める前のリセット。
        public void ResetFloorListEnter() {
            // Only the banner is reset; the floor list keeps its state.
            if (floorBanner_ != null) {
                floorBanner_.ResetEnter();
            }
        }

        /// <summary>
        /// Both the list and its scroll tracker are cleared, so the next frame does not push the
        /// old scroll position back into the list.
        /// </summary>
        public void ClearFloorListScroll() {
            if (floorList_ != null) {
                floorList_.ClearScroll();
            }
            if (floorScrollInfo_ != null) {
                floorScrollInfo_.Clear();
            }
        }

        public void StartFloorListTitleMessageEnter() {
            if (floorList_ != null) {
                floorList_.StartTitleMessageEnter();
            }
        }

        // 全体の表示物のセットアップ。
        private void SetupDisp() {
            // The order matters only for shared data. selectEquip_ set by a later panel reaches
            // itemDisp_ on the next frame, which is also when the requested ItemDetail state
            // becomes current.
            SetupSnapshotDisplayDisp();
            SetupItemDisplayDisp();
            SetupQuestDisplayDisp();
            SetupMenuDisp();
            SetupPartyListDisp();
            SetupFloorListDisp();
        }
        private void SetupManualPopup() {
            // When both views are visible, item detail wins because it is read second. When
            // display is off or neither view shows, a null ID and the zero vector are sent.
            string itemID = null;
            Vector3 itemPos = Vector3.zero;
            if (isDisp_) {
                if (snapshot_ != null && IsPlayerDetailViewing()) {
                    itemID = snapshot_.GetManualItemID();
                    itemPos = snapshot_.GetManualPos();
                }
                if (itemDisp_ != null && IsItemDetailViewing()) {
                    itemID = itemDisp_.GetManualItemID();
                    itemPos = itemDisp_.GetManualPos();
                }
            }
            // The popup belongs to the home scene of the current sequence, which must be a
            // TownSeqObj for the cast to succeed.
            TownSeqObj curSeq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
            curSeq.GetHomeScene().GetManualPopup().SetItemID(itemID);
            curSeq.GetHomeScene().GetManualPopup().SetPos(itemPos);
        }

        // プレイヤー詳細表示を作成。
        private void CreateSnapshotDisplay() {
            // 既に作成されていれば破棄。
            DestroySnapshotDisplay();

            // タイムラインのプレイヤー詳細を作成して、初期化。
            snapshot_ = new TimelineSnapshotDisplay();
            Debug.Assert(snapshot_ != null);
            // The equipment list is created with the snapshot and destroyed with it, though the
            // party list can also show it through its Equipment state.
            equipList_ = new InventoryStockList(InventoryStockList.Mode.Equipment);
            Debug.Assert(equipList_ != null);
        }

        // スナップショット詳細表示を破棄。
        private void DestroySnapshotDisplay() {
            // Dependent lists are released before the display they belong to, mirroring the order
            // used by the other Destroy methods.
            if (equipList_ != null) {
                equipList_.PreDestroy();
                equipList_ = null;
            }
            if (snapshot_ != null) {
                snapshot_.PreDestroy();
                snapshot_ = null;
            }
        }

        // スナップショット詳細表示食物のセットアップ。
        private void SetupSnapshotDisplayDisp() {
            // プロフィール表示。
            if (snapshot_ != null) {
                // 更新処理。
                snapshot_.SetDisp(isDisp_ && IsPlayerDetailViewing());
                // Flags are pushed before Update so the widget acts on this frame's visibility and
                // input gate.
                snapshot_.SetOperate(isOperate_ && IsPlayerDetailViewing());
                snapshot_.Update();

                // 操作処理。
                for (int i = 0; i < 3; i++) {
                    if (snapshot_.IsButtonDecide((TimelineSnapshotDisplay.BTN_ID)i)) {
                        // 操作されたので他のボタンの操作状態をリセット。
                        snapshot_.ResetAllButton();

                        // 装備品を操作したら、装備品一覧へ。
                        PlayerEquipSlot equipSlot = snapshot_.GetButtonEquipSlot((TimelineSnapshotDisplay.BTN_ID)i);
                        // On an editable snapshot a slot tap opens the equipment list for that
                        // slot. Otherwise it opens item detail for what the shown player wears
                        // there, and an empty slot does nothing.
                        if (snapshot_.IsEquipChangable()) {
                            SoundManager.Play("KET02");
                            // 装備品一覧データのセットアップ。
                            if (equipList_ != null) {
                                equipList_.SetEquipSlot(equipSlot);
                                equipList_.SetupList();
                            }

                            // 装備品選択画面。
                            if (IsSnapshotViewing()) {
                                // The snapshot panel takes priority. The party list gets the
                                // transition only when the snapshot flag is off.
                                SetSnapshotNextState( SnapshotState.Equipment );
                            }
                            else if (IsPartyListViewing()) {
                                SetPartyListNextState( PartyListState.Equipment );
                            }
                        }
                        else {
                            SoundManager.Play("KET01");
                            // Non-editable slots are read from the player data again, not from the
                            // snapshot widget.
                            PlayerData player = PlayerMng.GetInstance().SearchPlayerByPlayerID(snapshotPlayerID_, string.Empty);
                            if (player != null) {
                                EquipmentData equip = player.GetEquip(equipSlot);
                                if (equip != null && !string.IsNullOrEmpty(equip.EquipmentID)) {
                                    selectEquip_ = equip;

                                    if (IsSnapshotViewing()) {
                                        // The current state is saved as the return point before
                                        // the jump, so closing item detail can go back to the
                                        // equipment list or the snapshot.
                                        SetSnapshotPrevStateForItemDetail( GetSnapshotState() );
                                        SetSnapshotNextState( SnapshotState.ItemDetail );
                                    }
                                    else if (IsPartyListViewing()) {
                                        SetPartyListPrevStateForItemDetail( GetPartyListState() );
                                        SetPartyListNextState( PartyListState.ItemDetail );
                                    }
                                }
                            }
                        }

                        // 複数操作しても、先着優先にする。
                        break;
                    }
                }
            }

            // 装備リストの表示処理。
            if (equipScrollInfo_ != null) {
                // Outside its interactive state the tracker only has its touch state reset, so a
                // drag cannot continue while the list is hidden or locked.
                if (isOperate_ && IsEquipmentListViewing()) {
                    equipScrollInfo_.Update();
                }
                else {
                    equipScrollInfo_.ResetTouchState();
                }
            }

            if (equipList_ != null) {
                // After a scroll gesture finishes all list buttons are reset, which keeps a drag
                // from registering as a tap.
                if (equipScrollInfo_.IsScrollDone()) {
                    equipList_.ResetAllButton();
                }
                equipList_.SetDisp(isDisp_ && IsEquipmentListViewing());
                equipList_.SetOperate(isOperate_ && IsEquipmentListViewing());
                equipList_.SetScrollPos(equipScrollInfo_.GetScrollPos());
                equipList_.Update();

                // The decide flag is cleared at once so the equip change below runs only once per
                // press.
                if (equipList_.IsDecide()) {
                    equipList_.ResetDecide();
                    SoundManager.Play("KET02");

                    // 現在装備しているアイテム。
                    // 決めたアイテムが違えば変更が必要になる。
                    PlayerEquipSlot selected = equipList_.GetEquipSlot();
                    string currentItemID = string.Empty;
                    string currentItemKey = string.Empty;
                    InventoryData inv = InventoryData.Inventory;
                    foreach( KeyValuePair<string, PlayerEquipSlot> itemKeyAndEquipSlot in inv.EquippedEquipmentSlots ){
                        if( itemKeyAndEquipSlot.Value == selected ){
                            currentItemKey = itemKeyAndEquipSlot.Key;
                            break;
                        }
                    }
                    if( !string.IsNullOrEmpty( currentItemKey ) ){
                        foreach( KeyValuePair<string, EquipmentData> itemKeyAndEquipItem in inv.EquippedEquipmentItems ){
                            if( itemKeyAndEquipItem.Key == currentItemKey ){
                                if( itemKeyAndEquipItem.Value != null ){
                                    EquipmentData currentItem = itemKeyAndEquipItem.Value;
                                    currentItemID = currentItem.EquipmentID;
                                }
                                break;
                            }
                        }
                    }

                    // 新しく装備するアイテム。
                    // ここへ来るときは必ずいずれかの選択がされているはず。
                    string selectedItemID = equipList_.GetResultItemID();
                    string selectedItemKey = equipList_.GetResultItemKey();

                    // 決めたアイテムが違えば変更が必要に。
                    PlayerEquipSlot rhoslot = PlayerEquipSlot.Body;
                    string rhoItemKey = null;
                    bool isRhoCanceled = false;
                    // Nothing is sent when both the ID and the key match what is equipped.
                    // Example: choosing the item already in the slot only returns to the snapshot.
                    if (selectedItemID != currentItemID || selectedItemKey != currentItemKey) {
                        if (!string.IsNullOrEmpty(currentItemKey)) {
                            // The old item is removed from both equipped maps so they stay in
                            // step.
                            inv.EquippedEquipmentItems.Remove(currentItemKey);
                            inv.EquippedEquipmentSlots.Remove(currentItemKey);
                        }
                        if (!string.IsNullOrEmpty(selectedItemKey)) {
                            // The selected key must exist in the inventory's equipment items; an
                            // indexer lookup on a missing key throws.
                            EquipmentData newEquipItem = inv.EquipmentItems[selectedItemKey];
                            inv.EquippedEquipmentItems.Add(selectedItemKey, newEquipItem);
                            inv.EquippedEquipmentSlots.Add(selectedItemKey, selected);

                            // Hand slots interact. Example: equipping a two-handed item in
                            // RightHand while LeftHand holds anything clears LeftHand. A
                            // one-handed item also clears LeftHand if LeftHand holds a two-handed
                            // one.
                            if (selected == PlayerEquipSlot.LeftHand || selected == PlayerEquipSlot.RightHand) {
                                rhoslot = (selected == PlayerEquipSlot.LeftHand) ? PlayerEquipSlot.RightHand : PlayerEquipSlot.LeftHand;
                                foreach (KeyValuePair<string, PlayerEquipSlot> itemKeyAndEquipSlot in inv.EquippedEquipmentSlots) {
                                    if (itemKeyAndEquipSlot.Value == rhoslot) {
                                        rhoItemKey = itemKeyAndEquipSlot.Key;
                                        break;
                                    }
                                }
                                if(newEquipItem.TwoHanded || 
                                    (!string.IsNullOrEmpty(rhoItemKey) && 
                                        inv.EquippedEquipmentItems.ContainsKey(rhoItemKey) &&
                                        inv.EquippedEquipmentItems[rhoItemKey] != null &&
                                        inv.EquippedEquipmentItems[rhoItemKey].TwoHanded)
                                ) {
                                    // The other hand is removed only if something is equipped
                                    // there; isRhoCanceled tells the player-data update below to
                                    // blank that slot.
                                    if(!string.IsNullOrEmpty(rhoItemKey)) {
                                        inv.EquippedEquipmentItems.Remove(rhoItemKey);
                                        inv.EquippedEquipmentSlots.Remove(rhoItemKey);
                                        isRhoCanceled = true;
                                    }
                                }
                            }
                        }

                        // インベントリデータの装着品構成情報を更新。
                        inv.SendEquipEquippedEquipmentsRequest();

                        // 本人のプレイヤーデータにも反映。
                        PlayerData player = PlayerMng.GetInstance().MyPlayer;
                        if (player != null) {
                            EquipmentData equipData;
                            if (!string.IsNullOrEmpty(selectedItemKey)) {
                                equipData = inv.EquipmentItems[selectedItemKey];
                            }
                            else {
                                // Unequipping gives the slot an empty EquipmentData rather than
                                // null.
                                equipData = new EquipmentData(string.Empty, string.Empty);
                            }
                            player.SetEquip(selected, equipData);
                            if( isRhoCanceled ){
                                player.SetEquip(rhoslot, new EquipmentData(string.Empty, string.Empty));
                            }
                            // Consumable status is recomputed after the equipment change.
                            player.SetupConsumableStatus(true);
                        }
                        PlayerDataHelper.SaveReplicaParty();

                        // 装備中の表示リフレッシュ。
                        TownSeqObj curSeq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                        // The avatar refresh goes through the current sequence, which must be a
                        // TownSeqObj.
                        curSeq.NotifyRefreshAvatarModel();
                    }

                    // プレイヤー詳細表示。
                    if (IsSnapshotViewing()) {
                        SetSnapshotNextState( SnapshotState.Snapshot );
                    }
                    else if (IsPartyListViewing()) {
                        SetPartyListNextState( PartyListState.Snapshot );
                    }
                }
                else if (equipList_.IsIconButtonDecide()) {
                    equipList_.ResetIconButtonDecide();
                    if (!string.IsNullOrEmpty(equipList_.GetResultItemID())) {
                        SoundManager.Play("KET01");
                        selectEquip_ = equipList_.GetResultEquipmentData();

                        if (IsSnapshotViewing()) {
                            SetSnapshotPrevStateForItemDetail( GetSnapshotState() );
                            SetSnapshotNextState( SnapshotState.ItemDetail );
                        }
                        else if (IsPartyListViewing()) {
                            SetPartyListPrevStateForItemDetail( GetPartyListState() );
                            SetPartyListNextState( PartyListState.ItemDetail );
                        }
                    }
                }

                // リストのスクロールに伴う位置制限。
                equipScrollInfo_.SetScrollLimit(equipList_.GetScrollLimitRect());
                equipScrollInfo_.ApplyScrollLimit();
            }
        }    

        // アイテム詳細表示を作成。
        private void CreateItemDisplay() {
            // 既に作成されていれば破棄。
            DestroyItemDisplay();

            // タイムラインの装備品詳細を作成して、初期化。
            itemDisp_ = new TimelineItemDisplay();
            Debug.Assert(itemDisp_ != null);
            // Created in Normal mode; the item data itself is assigned every frame in
            // SetupItemDisplayDisp.
            itemDisp_.SetMode(TimelineItemDisplay.Mode.Normal);
        }

        // アイテム詳細表示を破棄。
        private void DestroyItemDisplay() {
            if (itemDisp_ != null) {
                itemDisp_.PreDestroy();
                itemDisp_ = null;
            }
        }

        // アイテム詳細表示のセットアップ。
        private void SetupItemDisplayDisp() {
            // 装備品詳細。
            if (itemDisp_ != null) {
                itemDisp_.SetDisp(isDisp_ && IsItemDetailViewing());
                itemDisp_.SetOperate(isOperate_ && IsItemDetailViewing());
                // The data is pushed before Update each frame, so a selection made in an earlier
                // frame appears without any extra call.
                itemDisp_.SetEquipmentData(selectEquip_);
                itemDisp_.Update();
                // Completed-quest information is attached after the update, on every frame,
                // whether or not the view is visible.
                QuestDataHelper.SetupCompletedQuestsForItemDetail(itemDisp_);
            }
        }

        // クエスト詳細表示を作成。
        private void CreateQuestDisplay() {
            // 既に作成されていれば破棄。
            DestroyQuestDisplay();

            // タイムラインのクエスト詳細を作成して、初期化。
            questDisp_ = new TimelineQuestDisplay();
            Debug.Assert(questDisp_ != null);
            questDisp_.SetMode(TimelineQuestDisplay.Mode.Normal);
        }

        // クエスト詳細表示を破棄。
        private void DestroyQuestDisplay() {
            if (questDisp_ != null) {
                questDisp_.PreDestroy();
                questDisp_ = null;
            }
        }

        // クエスト詳細表示のセットアップ。
        private void SetupQuestDisplayDisp() {
            // クエスト詳細。
            if (questDisp_ != null) {
                questDisp_.SetDisp(isDisp_ && IsQuestDetailViewing());
                questDisp_.SetOperate(isOperate_ && IsQuestDetailViewing());
                // The quest and its progress are pushed every frame; progress is measured for the
                // local player against selectQuest_, which may still be null.
                questDisp_.SetQuestData(selectQuest_);
                questDisp_.SetProgressValue(
                    QuestDataHelper.GetQuestProgressValue(PlayerMng.GetInstance().MyPlayer, selectQuest_));
                questDisp_.Update();

                // A reward icon tap builds item data from the quest's reward ID. Valid equipment
                // IDs get their loaded item data attached, and any other ID is filled in with
                // CompleteProperty.
                if (questDisp_.IsRewardIconButtonDecide()) {
                    questDisp_.ResetRewardIconButton();
                    SoundManager.Play("KET01");
                    if( questDisp_.GetQuestData() != null ) {
                        string itemID = questDisp_.GetQuestData().RewardItem;
                        selectEquip_ = new EquipmentData( itemID, string.Empty);

                        // 有効装備品なら、追加のデータを元に装備品情報を補う。
                        if (EquipmentData.IsValidID(itemID)) {
                            EquipmentItemData itemData = DataLoader.GetData<EquipmentItemData>(itemID);
                            selectEquip_.EquipmentItemData = itemData;
                        }
                        else {
                            selectEquip_.CompleteProperty();
                        }

                        // The quest-detail state is saved as the return point, so closing item
                        // detail goes back to the quest.
                        SetFloorListPrevStateForItemDetail( GetFloorListState() );
                        SetFloorListNextState( FloorListState.ItemDetail );
                    }
                }
            }
        }

        // メニューを作成。
        private void CreateMenu() {
            // 既に作成済みなら破壊。
            DestroyMenu();
            menu_ = new TownMenu();
            Debug.Assert(menu_ != null);
        }

        // メニューを破棄。
        private void DestroyMenu() {
            if (menu_ != null) {
                menu_.PreDestroy();
                menu_ = null;
            }
        }

        // メニューのセットアップ。
        private void SetupMenuDisp() {
            if (menu_ != null) {
                PlayerData player = PlayerMng.GetInstance().MyPlayer;
                int numCompletedQuests = 0;
                if (player != null) {
                    // A missing local player counts as zero completed quests.
                    numCompletedQuests = player.CompletedQuests.Count;
                }

                menu_.SetDisp(isDisp_ && IsMenuViewing());
                menu_.SetOperate(isOperate_ && IsMenuViewing());
                // The QUEST button is shown only once the event flag is set, and its new-arrival
                // icon only while at least one quest is completed.
                menu_.SetButtonDisp(TownMenu.BTN_ID.QUEST, EventFlag.Get("VisitedGuild"));
                menu_.SetButtonNewArrivalIconUse(TownMenu.BTN_ID.ATTENDANT, false);
                menu_.SetButtonNewArrivalIconUse(TownMenu.BTN_ID.QUEST, (numCompletedQuests > 0));
                menu_.Update();

                // Only button IDs 0 and 1 are polled. The first decided one is recorded and
                // latched in isMenuDecide_ until ResetMenuDecide.
                for (int i = 0; i < 2; i++) {
                    if (menu_.IsButtonDecide((TownMenu.BTN_ID)i)) {
                        menu_.ResetAllButton();
                        SoundManager.Play("KET01");
                        isMenuDecide_ = true;
                        menuResultButtonID_ = (TownMenu.BTN_ID)i;
                        break;
                    }
                }
            }
        }

        // パーティ欄を作成。
        private void CreatePartyList() {
            DestroyPartyList();
            // The consumable list is created with the party list and released alongside it.
            partyList_ = new TimelinePartyList(null);
            Debug.Assert(partyList_ != null);
            consList_ = new InventoryStockList(InventoryStockList.Mode.Consumable);
            Debug.Assert(consList_ != null);
        }

        // パーティ欄を破棄。
        private void DestroyPartyList() {
            if(consList_ != null) {
                consList_.PreDestroy();
                consList_ = null;
            }
            if (partyList_ != null) {
                partyList_.PreDestroy();
                partyList_ = null;
            }
        }

        // パーティ欄のセットアップ。
        private void SetupPartyListDisp() {
            // 画面のスクロール用の処理。
            if (partyScrollInfo_ != null) {
                if (isOperate_ && IsPartyListPartyListViewing()) {
                    partyScrollInfo_.Update();
                }
                else {
                    partyScrollInfo_.ResetTouchState();
                }
            }

            // パーティリスト
            if (partyList_ != null) {
                // As with the other lists, a finished scroll gesture resets buttons so the drag is
                // not taken as a tap.
                if (partyScrollInfo_.IsScrollDone()) {
                    partyList_.ResetAllButton();
                }
                partyList_.SetDisp(isDisp_ && IsPartyListPartyListViewing());
                partyList_.SetOperate(isOperate_ && IsPartyListPartyListViewing());
                partyList_.SetScrollPos(partyScrollInfo_.GetScrollPos());
                partyList_.Update();

                if (partyList_.IsDecide()) {
                    partyList_.ResetDecide();
                    SoundManager.Play("KET01");
                    // Rows at or past the party player count are consumable slots. Example: with 3
                    // players a decide on row 4 opens the picker for slot 1. Player rows, or any
                    // row while consumables are not settable, are ignored.
                    if (partyList_.GetResultItemIndex() >= (PlayerMng.GetInstance().PartyPlayers.GetPlayerNum()) &&
                        IsPartyListConsumableSettable()) {
                        consSlotIndex_ = partyList_.GetResultItemIndex() - PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
                        if (consList_ != null) {
                            consList_.SetupList();
                        }
                        SetPartyListNextState( PartyListState.Consumable );
                    }
                }
                else if (partyList_.IsIconButtonDecide()) {
                    partyList_.ResetIconButtonDecide();
                    SoundManager.Play("KET01");

                    // 消費アイテム。
                    if(partyList_.GetResultItemIndex() >= (PlayerMng.GetInstance().PartyPlayers.GetPlayerNum() ) ) {
                        string itemID = partyList_.GetResultItemID();
                        if(ConsumableItemData.IsValidID(itemID)) {
                            selectEquip_ = new EquipmentData(itemID, string.Empty);
                            selectEquip_.CompleteProperty();
                            SetPartyListPrevStateForItemDetail( GetPartyListState() );
                            SetPartyListNextState( PartyListState.ItemDetail );
                        }
                    }
                    // パーティ。
                    else {
                        string targetPlayerID = partyList_.GetResultItemID();
                        if (!string.IsNullOrEmpty(targetPlayerID)) {
                            // The snapshot player is loaded before the state change so player
                            // detail has data on its first visible frame.
                            SetupSnapshotPlayerID(targetPlayerID);
                            // The current state is saved as the return point before switching, so
                            // the snapshot can lead back to the party list.
                            SetPartyListPrevStateForSnapshot( GetPartyListState() );
                            SetPartyListNextState( PartyListState.Snapshot );
                        }
                    }
                }
                if (partyScrollInfo_ != null) {
                    // リストのスクロールに伴う位置制限。
                    partyScrollInfo_.SetScrollLimit(partyList_.GetScrollLimitRect());
                    partyScrollInfo_.ApplyScrollLimit();
                }
            }

            // 消費アイテム一覧
            if (consScrollInfo_ != null) {
                // The consumable list scrolls only while its picker state is current and operation
                // is on.
                if (isOperate_ && IsPartyListConsumableViewing()) {
                    consScrollInfo_.Update();
                }
                else {
                    consScrollInfo_.ResetTouchState();
                }
            }
            if (consList_ != null) {
                if (consScrollInfo_.IsScrollDone()) {
                    consList_.ResetAllButton();
                }
                consList_.SetDisp(isDisp_ && IsPartyListConsumableViewing());
                consList_.SetOperate(isOperate_ && IsPartyListConsumableViewing());
                consList_.SetScrollPos(consScrollInfo_.GetScrollPos());
                consList_.Update();

                if (consList_.IsDecide()) {
                    consList_.ResetDecide();
                    SoundManager.Play("KET02");
                    // The selection is padded with empty strings or cut to exactly two entries.
                    // Example: a stored list of one ID becomes that ID plus an empty string.
                    List<string> consIDList = InventoryData.Inventory.SelectedConsumableItemList;
                    List<object> passConsIDList = new List<object>();
                    for (int i = 0; i < 2; i++) {
                        if (i < consIDList.Count) {
                            passConsIDList.Add(consIDList[i]);
                        }
                        else {
                            passConsIDList.Add(string.Empty);
                        }
                    }
                    // Only slot 0 or 1 is replaced, so an out-of-range slot index writes the list
                    // back unchanged.
                    if (consSlotIndex_ >= 0 && consSlotIndex_ < 2) {
                        passConsIDList[consSlotIndex_] = consList_.GetResultItemID();
                    }
                    InventoryData.SetupSelectedConsumables(passConsIDList);

                    // 消費アイテム欄のセットアップ、
                    // セットしたアイテムをプレイヤーにも反映しておくことで、
                    // UIに反映して調整状況を見ることが出来るように。
                    for (int i = 0, max = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum(); i < max; i++) {
                        // Every party player recomputes equipment and consumable status so the
                        // party display reflects the new consumables at once.
                        PlayerData player = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
                        player.SetupEquipAndConsumableStatus(true);
                    }
                    TownSeqObj curSeq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
                    // The inventory list is refreshed through the current sequence, which must be
                    // a TownSeqObj.
                    curSeq.SetupInventoryList();

                    // リストのリフレッシュ。
                    if (partyList_ != null) {
                        // The party list is rebuilt before the return to it, so the slot shows the
                        // newly chosen item.
                        partyList_.SetupList();
                    }

                    // パーティリストに戻る。
                    SetPartyListNextState( PartyListState.PartyList );
                }
                else if (consList_.IsIconButtonDecide()) {
                    consList_.ResetIconButtonDecide();
                    SoundManager.Play("KET01");

                    // 消費アイテム。
                    string itemID = consList_.GetResultItemID();
                    // Only valid consumable IDs open item detail; other icon taps are ignored
                    // after the flag is reset.
                    if (ConsumableItemData.IsValidID(itemID)) {
                        selectEquip_ = new EquipmentData(itemID, string.Empty);
                        selectEquip_.CompleteProperty();
                        SetPartyListPrevStateForItemDetail( GetPartyListState() );
                        SetPartyListNextState( PartyListState.ItemDetail );
                    }
                }
                if (consScrollInfo_ != null) {
                    // リストのスクロールに伴う位置制限。
                    consScrollInfo_.SetScrollLimit(consList_.GetScrollLimitRect());
                    consScrollInfo_.ApplyScrollLimit();
                }
            }
        }

        // フロア欄を作成。
        private void CreateFloorList() {
            DestroyFloorList();
            floorBanner_ = new TownFloorBanner();
            Debug.Assert(floorBanner_ != null);
            floorList_ = new TownStockList();
            Debug.Assert(floorList_ != null);
        }

        // フロア欄を破棄。
        private void DestroyFloorList() {
            if (floorList_ != null) {
                floorList_.PreDestroy();
                floorList_ = null;
            }
            if (floorBanner_ != null) {
                floorBanner_.PreDestroy();
                floorBanner_ = null;
            }
        }

        // フロア欄のセットアップ。
        private void SetupFloorListDisp() {
            // 画面のスクロール用の処理。
            if (floorScrollInfo_ != null) {
                // Scrolling also stops while the banner or the dialog window is operating, since
                // those sit over the list and would otherwise drag it.
                if (isOperate_ && IsFloorListAnySelectViewing() && !IsFloorListListCovererOperating()) {
                    floorScrollInfo_.Update();
                }
                else {
                    floorScrollInfo_.ResetTouchState();
                }
            }

            // フロアバナー。
            if (floorBanner_ != null) {
                floorBanner_.SetDisp(isDisp_ && IsFloorListFloorSelectViewing());
                floorBanner_.SetOperate(isOperate_ && IsFloorListFloorSelectViewing() && IsFloorListOperate());
                floorBanner_.Update();
            }

            // フロアリスト
            if (floorList_ != null) {
                // A finished scroll gesture clears the item buttons so a drag does not select a
                // floor.
                if (floorScrollInfo_.IsScrollDone()) {
                    floorList_.ResetAllItemButton();
                }
                floorList_.SetDisp(isDisp_ && IsFloorListAnySelectViewing());
                floorList_.SetOperate(isOperate_ && IsFloorListAnySelectViewing() && IsFloorListOperate());
                floorList_.SetScrollPos(floorScrollInfo_.GetScrollPos());
                floorList_.Update();

                if (floorList_.IsDecide()) {
                    floorList_.ResetDecide();
                    // The same row decide means a target floor, an auto-pilot floor or a quest,
                    // depending on the current floor-list state.
                    switch (floorListState_) {
                        case FloorListState.TargetFloorSelect:
                            SoundManager.Play("KET02");
                            // The chosen row gets the primary highlight even if decidingFloor then
                            // rejects it.
                            floorList_.SetPrimaryHighlightItemIndex(floorList_.GetResultItemIndex());
                            {
                                // ここでダンジョンの目的地を設定する。
                                int destinationFloor = floorList_.GetResultItemFloor();
                                // A null delegate or a true result accepts the floor. A false
                                // result issues the RETURN command, as if the player had backed
                                // out.
                                if(decidingFloor == null || decidingFloor(dungeonID_, destinationFloor)) {
                                    int autoPilotFloor = destinationFloor;
                                    int highestFloor = PlayerDataHelper.GetDungeonMyHighestFloor(dungeonID_);
                                    // The auto-pilot floor is capped at the player's highest floor
                                    // in this dungeon. Example: target 12 with highest 8 gives
                                    // auto-pilot 8, while target 5 with highest 8 keeps 5.
                                    if(autoPilotFloor > highestFloor) {
                                        autoPilotFloor = highestFloor;
                                    }
                                    DungeonMng.GetInstance().SetTargetFloor(destinationFloor);
                                    DungeonMng.GetInstance().SetAutoPilotFloor(autoPilotFloor);
                                    SetFloorListDecide(true);
                                }
                                else {
                                    // キャンセルに相当するボタン操作を起こす。
                                    ((TownSeqObj)SequenceMng.GetTownSeqObj()).GetTownScene().DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID.RETURN);
                                }
                            }
                            break;
                        case FloorListState.AutoPilotFloorSelect:
                            // Grayed-out rows are ignored silently: no sound, no highlight and no
                            // decide.
                            if (!(floorList_.IsResultItemGrayOut())) {
                                SoundManager.Play("KET02");
                                floorList_.SetSecondaryHighlightItemIndex(floorList_.GetResultItemIndex());
                                DungeonMng.GetInstance().SetAutoPilotFloor(floorList_.GetResultItemFloor());
                                SetFloorListDecide(true);
                            }
                            break;
                        case FloorListState.QuestSelect:
                            SoundManager.Play("KET01");
                            {
                                QuestData questData = DataLoader.GetData<QuestData>(floorList_.GetResultItemID());
                                if(questData == null) {
                                    // A missing quest is replaced by an empty QuestData, so the
                                    // detail still opens and its cleared and claimable flags stay
                                    // false.
                                    questData = new QuestData();
                                }
                                selectQuest_ = questData;
                                if(questDisp_ != null) {
                                    bool isCleared = false;
                                    bool isRewardClaimable = false;
                                    if (questData != null && !string.IsNullOrEmpty(questData.ID)) {
                                        isCleared = PlayerDataHelper.IsContainedInMyClearedQuests(questData.ID);
                                        isRewardClaimable = PlayerDataHelper.IsContainedInMyCompletedQuests(questData.ID);
                                    }
                                    questDisp_.SetCleared(isCleared);
                                    questDisp_.SetRewardClaimable(isRewardClaimable);
                                }
                            }
                            // The quest detail opens whether the lookup found the quest or not.
                            SetFloorListNextState( FloorListState.QuestDetail );
                            break;
                    }
                }
                else if (floorList_.IsIconButtonDecide()) {
                    floorList_.ResetIconButtonDecide();
                    SoundManager.Play("KET01");
                    string itemID = floorList_.GetResultIconItemID();
                    // Only IDs accepted as items open item detail. Equipment IDs get their loaded
                    // data, and other item IDs use CompleteProperty.
                    if (EquipmentData.IsValidIDAsItem(itemID)) {
                        selectEquip_ = new EquipmentData( itemID, string.Empty);

                        // 有効装備品なら、追加のデータを元に装備品情報を補う。
                        if (EquipmentData.IsValidID(itemID)) {
                            EquipmentItemData itemData = DataLoader.GetData<EquipmentItemData>(itemID);
                            selectEquip_.EquipmentItemData = itemData;
                        }
                        else {
                            selectEquip_.CompleteProperty();
                        }

                        // The current floor-list state is saved as the return point, so closing
                        // item detail returns to the list it came from.
                        SetFloorListPrevStateForItemDetail( GetFloorListState() );
                        SetFloorListNextState( FloorListState.ItemDetail);
                    }
                }
                else if (floorList_.IsAddButtonDecide() || floorList_.IsRadioButtonDecide()) {
                    floorList_.ResetAddButtonDecide();
                    floorList_.ResetRadioButtonDecide();
                    SoundManager.Play("KET01");
                    int highlightResultIndex = floorList_.GetResultItemIndex();
                    int highlightCheckedIndex = floorList_.GetRadioButtonCheckedItemIndex();
                    // Add and radio presses toggle the checked row. Example: with row 2 checked,
                    // pressing row 2 clears it to -1, and pressing row 4 checks row 4.
                    if (highlightResultIndex == highlightCheckedIndex) {
                        highlightCheckedIndex = -1;
                    }
                    else {
                        highlightCheckedIndex = highlightResultIndex;
                    }
                    floorList_.SetRadioButtonCheckedItemIndex(highlightCheckedIndex);
                }

                if (floorScrollInfo_ != null) {
                    // リストのスクロールに伴う位置制限。
                    floorScrollInfo_.SetScrollLimit(floorList_.GetScrollLimitRect());
                    floorScrollInfo_.ApplyScrollLimit();
                }
            }
        }

        // フロア欄のリスト部分の上に被さるように配置されたウィジェットの操作中か。
        private bool IsFloorListListCovererOperating() {
            // Either the banner or the dialog window operating counts as covering the list; both
            // are checked for null first.
            if (floorBanner_ != null && floorBanner_.IsOperating()) {
                return true;
            }
            if (dlgWin_ != null && dlgWin_.IsOperating()) {
                return true;
            }
            return false;
        }

        ////////////////////////////////////////////////
        // 宣言
        ////////////////////////////////////////////////

        // プレイヤー詳細モードの状態。
        public enum SnapshotState {
            // プレイヤー詳細
            Snapshot,
            // 装備一覧
            Equipment,
            // アイテム詳細
            ItemDetail,

            Num
        }

        // パーティリストのステートの状態。
        public enum PartyListState {
            // パーティ
            PartyList,
            // 消費アイテム
            Consumable,
            // プレイヤー詳細
            Snapshot,
            // 装備一覧
            Equipment,
            // アイテム詳細
            ItemDetail,

            Num
        }

        // フロアリストのステートの状態。
        public enum FloorListState {
            // 目的地の階層選択
            TargetFloorSelect,
            // 帰還階層の選択
            AutoPilotFloorSelect,
            // クエスト一覧
            QuestSelect,
            // クエスト詳細
            QuestDetail,
            // アイテム詳細

            ItemDetail,
            Num
        }



    }
}
