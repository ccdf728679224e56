/*
 * Runs the inventory screen as a small state machine over four views: the item list, the
 * equipped-item snapshot, the equipment picker for one slot, and item detail. Each Update runs the
 * step logic, which only the inventory view has (slot purchase and gold purchase through the
 * dialog window). It then pushes display and operate flags into every part and handles their
 * button results, which can request a new view in nextState_. Finally it sets the manual popup and
 * applies the new view at the end of the frame. Init must run before Update or SetOperate, because
 * it creates the scroll infos and parts those calls use. Equipping an item edits the inventory's
 * equipped dictionaries, sends them to the server, updates the local player and saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;



namespace Pelrania
{
/// <summary>
/// インベントリシーン情報・制御クラス
/// </summary>
public class InventoryScene
{
    //----------
    // 定数
    //----------
    // 状態
    private enum State
    {
        Inventory,
        Snapshot,
        Equipment,
        ItemDetail,
    };
    // ステップ
    private const int STEP_INVENTORY_SELECT            = 0;
    /// <summary>
    /// Steps apply only in the Inventory state. From SELECT, the add button goes to
    /// ADD_SLOT_CONFIRM → ADD_SLOT_EXECUTE → ADD_SLOT_NOTIFY when gold is at least 100, or to
    /// BUY_GOLD_CONFIRM → BUY_GOLD_EXECUTE otherwise. Every path ends back at SELECT.
    /// </summary>
    private const int STEP_INVENTORY_BUY_GOLD_CONFIRM  = 1;
    private const int STEP_INVENTORY_BUY_GOLD_EXECUTE  = 2;
    private const int STEP_INVENTORY_ADD_SLOT_CONFIRM  = 3;
    private const int STEP_INVENTORY_ADD_SLOT_EXECUTE  = 4;
    private const int STEP_INVENTORY_ADD_SLOT_NOTIFY   = 5;


    //----------
    // 変数
    //----------
    // バナー
    private InventoryBanner banner_;
    // メニュー情報
    private InventoryMenu menu_;
    // 所持品リスト
    private InventoryStockList stockList_;
    // スナップショットDisplay
    private TimelineSnapshotDisplay snapshot_;
    // 装備品リスト
    private InventoryStockList equipList_;
    // アイテムDisplay
    private TimelineItemDisplay itemDisp_;
    // 共通背景
    private CommonBg bg_;
    // ダイアログ用
    private DialogWindow dlgWin_;
    // 文字列タグパーサ
    private TextTagParser parser_;
    // スクロール情報
    private ScrollInfo stockScrollInfo_;
    /// <summary>
    /// Kept separately from stockScrollInfo_, so each list keeps its own scroll position while the
    /// other is shown.
    /// </summary>
    private ScrollInfo equipScrollInfo_;
    // 描画フラグ
    private bool isDisp_;
    // 操作フラグ
    private bool isOperate_;
    // ステート
    private State state_;          // ステートマシン：現在の状態
    /// <summary>
    /// Handlers write only this field during a frame; Update copies it into state_ through
    /// ChangeState after drawing.
    /// </summary>
    private State nextState_;      // ステートマシン：次の状態
    /// <summary>
    /// Set just before entering ItemDetail, so RETURN from detail goes back to the view that opened
    /// it.
    /// </summary>
    private State prevState_;      // ステートマシン：以前の状態
    // ステップ
    private int step_;
    /// <summary>
    /// Phase within the current step. 0 starts a dialog or request and 1 waits for it to finish.
    /// ChangeStep and ChangeState reset it to 0.
    /// </summary>
    private int subStep_;
    // 選択装備品
    private EquipmentData selectEquip_;
    // プロダクトＩＤ
    private string productID_;


    //################################################
    // 公開メンバ関数
    //################################################
    //----------
    // コンストラクタ
    //----------
    public InventoryScene()
    {
        
    }

    //----------
    // 更新
    //----------
    public void Update()
    {
        // ステートごとの処理
        ProcState();

        // 描画
        SetupDisp();
        
        // ポップアップ表示設定
        SetupManualPopup();

        // Deferring the change lets every part finish this frame under the old view. ChangeState
        // then resets step_ and subStep_ to SELECT and 0.
        if ( nextState_ != state_ )
        {
            ChangeState(nextState_);
        }
    }

    //----------
    // 初期化
    //----------
    public void Init()
    {
        // スクロール情報初期化
        stockScrollInfo_ = new ScrollInfo();
        // The scroll infos must exist before SetOperate(false) below, which calls ResetTouchState
        // on both.
        solritor.Debug.Assert(stockScrollInfo_!=null);
        equipScrollInfo_ = new ScrollInfo();
        solritor.Debug.Assert(equipScrollInfo_!=null);
        
        // 各パーツ作成
        CreateBanner();
        // Each Create method first destroys any existing instance, so calling Init again replaces
        // parts rather than leaving old ones registered.
        CreateStockList();
        CreateSnapshotDisplay();
        CreateEquipmentList();
        CreateItemDisplay();
        CreateBg();
        CreateDialogWindow();
        
        // 文字列タグパーサ作成
        CreateTagParser();
        
        // 描画関連
        // UI状態
        SetUIEnable(false);
        // 描画状態
        SetDisp(false);
        // 操作状態
        SetOperate(false);

        // インベントリ状態に遷移
        ChangeState(InventoryScene.State.Inventory);
        // Matching nextState_ and prevState_ to state_ keeps the first Update from triggering a
        // transition.
        nextState_ = state_;   // ステートマシン：次の状態
        prevState_ = state_;   // ステートマシン：以前の状態

        // 選択装備品
        selectEquip_ = null;

        // プロダクトＩＤ
        productID_ = null;


        // 初期描画
        SetupDisp();
    }

    //----------
    // 破棄
    //----------
    public void Term()
    {
        // 文字列タグパーサ破棄
        DestroyTagParser();
        
        // 各パーツ破棄
        DestroyDialogWindow();
        // Parts are released in roughly the reverse of their creation order. The dialog goes first
        // through DialogWindowMng, because the manager created it.
        DestroyBg();
        DestroyItemDisplay();
        DestroyEquipmentList();
        DestroySnapshotDisplay();
        DestroyStockList();
        DestroyMenu();
        DestroyBanner();

        // スクロール情報保持解除
        equipScrollInfo_ = null;
        stockScrollInfo_ = null;
    }

    //----------
    // 描画変更
    //----------
    public void SetUIEnable(bool isUIEnable)
    {
        // 各パーツ描画フラグ変更
        if( banner_ != null )
        {
            banner_.SetUIEnable(isUIEnable);
        }
        if( menu_ != null )
        {
            menu_.SetUIEnable(isUIEnable);
        }
        if( stockList_ != null )
        {
            stockList_.SetUIEnable(isUIEnable);
        }
        if( snapshot_ != null )
        {
            snapshot_.SetUIEnable(isUIEnable);
        }
        if( equipList_ != null )
        {
            equipList_.SetUIEnable(isUIEnable);
        }
        if( itemDisp_ != null )
        {
            itemDisp_.SetUIEnable(isUIEnable);
        }
        if( bg_ != null )
        {
            bg_.SetUIEnable(isUIEnable);
        }
        if( dlgWin_ != null )
        {
            dlgWin_.SetUIEnable(isUIEnable);
        }
    }

    //----------
    // 描画設定
    //----------
    public void SetDisp(bool isDisp)
    {
        SetDisp(isDisp, false);
    }

    public void SetDisp(bool isDisp, bool isImmediately)
    {
        isDisp_ = isDisp;

        // 各パーツ描画フラグ変更
        if( banner_ != null )
        {
            // Each view's parts are shown only while the scene is displayed and that view is
            // current. The background and the dialog follow isDisp_ alone.
            banner_.SetDisp(isDisp_ && IsInventoryViewing(), isImmediately);
        }
        if( menu_ != null )
        {
            menu_.SetDisp(isDisp_ && IsInventoryViewing(), isImmediately);
        }
        if( stockList_ != null )
        {
            stockList_.SetDisp(isDisp_ && IsInventoryViewing(), isImmediately);
        }
        if( snapshot_ != null )
        {
            snapshot_.SetDisp(isDisp_ && IsSnapshotViewing(), isImmediately);
        }
        if( equipList_ != null )
        {
            equipList_.SetDisp(isDisp_ && IsEquipmentViewing(), isImmediately);
        }
        if( itemDisp_ != null )
        {
            itemDisp_.SetDisp(isDisp_ && IsItemDetailViewing(), isImmediately);
        }
        if( bg_ != null )
        {
            bg_.SetDisp(isDisp_, isImmediately);
        }
        if( dlgWin_ != null )
        {
            dlgWin_.SetDisp(isDisp_, isImmediately);
        }
    }

    //----------
    // 操作設定
    //----------
    public void SetOperate(bool isOperate)
    {
        isOperate_ = isOperate;

        // Touch state is cleared only when disabling; enabling leaves scroll state untouched.
        if( ! isOperate_ )
        {
            // 各ボタンは非更新なのでタッチ情報もリセット
            stockScrollInfo_.ResetTouchState();
            equipScrollInfo_.ResetTouchState();
        }
    }

    //----------
    // ボタンコマンド実行
    //----------
    public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
    {
        switch( state_ )
        {
        case InventoryScene.State.Inventory:
            if( id == HomeNaviBar.BTN_ID.RETURN )
            {
                // RETURN in the inventory view only works while a confirm dialog is open: it
                // cancels the dialog and returns to SELECT. In other steps it is ignored.
                if( ( step_ == STEP_INVENTORY_BUY_GOLD_CONFIRM ) || ( step_ == STEP_INVENTORY_ADD_SLOT_CONFIRM ) )
                {
                    dlgWin_.CancelDialog();
                    ChangeStep(STEP_INVENTORY_SELECT);
                }
            }
            else if( id == HomeNaviBar.BTN_ID.EQUIP )
            {
                nextState_ = InventoryScene.State.Snapshot;
            }
            break;
        case InventoryScene.State.Snapshot:
            if( id == HomeNaviBar.BTN_ID.RETURN )
            {
                nextState_ = InventoryScene.State.Inventory;
            }
            break;
        case InventoryScene.State.Equipment:
            if( id == HomeNaviBar.BTN_ID.RETURN )
            {
                nextState_ = InventoryScene.State.Snapshot;
            }
            break;
        case InventoryScene.State.ItemDetail:
            if( id == HomeNaviBar.BTN_ID.RETURN )
            {
                // Returns to whichever of Inventory, Snapshot or Equipment opened the detail, as
                // recorded in prevState_.
                nextState_ = prevState_;
            }
            break;
        }
    }

    //----------
    // アバター着せ替えモデル更新
    //----------
    public void DoRefreshAvatarModel()
    {
        if( snapshot_ != null )
        {
            snapshot_.Refresh();
        }
        if( stockList_ != null )
        {
            stockList_.SetupList();
        }
        // The equipment list is rebuilt only while it is the visible view. Otherwise it is rebuilt
        // when a snapshot slot opens it.
        if( IsEquipmentViewing() && equipList_ != null )
        {
            equipList_.SetupList();
        }
    }

    //----------
    // リスト更新
    //----------
    public void SetupList()
    {
        if( stockList_ != null )
        {
            stockList_.SetupList();
        }
    }



    //################################################
    // 非公開メンバ関数
    //################################################
    //----------
    // 描画設定
    //----------
    private void SetupDisp()
    {
        // 各パーツ設定
        SetupBannerDisp();
        SetupMenuDisp();
        SetupStockListDisp();
        SetupSnapshotDisplayDisp();
        SetupEquipmentListDisp();
        SetupItemDisplayDisp();
        SetupBgDisp();
        SetupDialogWindowDisp();
    }

    //----------
    // ポップアップ表示設定
    //----------
    private void SetupManualPopup()
    {
        string manualItemID = null;
        Vector3 pos = Vector3.zero;
        
        // 描画中なら
        if( isDisp_ == true )
        {
            // Only one state is current, so at most one of these branches supplies an ID. When the
            // scene is hidden or in another view, a null ID and a zero position are sent.
            if( snapshot_ != null && IsSnapshotViewing() == true )
            {
                manualItemID = snapshot_.GetManualItemID();
                pos          = snapshot_.GetManualPos();
            }

            if( itemDisp_ != null && IsItemDetailViewing() == true )
            {
                manualItemID = itemDisp_.GetManualItemID();
                pos          = itemDisp_.GetManualPos();
            }
        }
        
        // ポップアップ表示
        TownSeqObj townSeqObj = ( TownSeqObj)( SequenceMng.GetInstance().GetCurrentSequence() );
        // The cast assumes the current sequence is a TownSeqObj; the same assumption holds for
        // every such cast in this class.
        townSeqObj.GetHomeScene().GetManualPopup().SetItemID(manualItemID);
        townSeqObj.GetHomeScene().GetManualPopup().SetPos(pos);
    }

    //----------
    // 所持リストカバーラー操作中？
    //----------
    private bool IsStockListCovererOperating()
    {
        // True while the banner or the dialog is being operated. The stock list's scrolling then
        // pauses so touches don't reach both.
        if( banner_ != null )
        {
            if( banner_.IsOperating() )
            {
                return true;
            }
        }

        if( dlgWin_ != null )
        {
            if( dlgWin_.IsOperating() )
            {
                return true;
            }
        }
        
        return false;
    }

    //----------
    // バナー作成
    //----------
    private void CreateBanner()
    {
        // 破棄
        DestroyBanner();

        // インスタンス生成
        banner_ = new InventoryBanner();
        solritor.Debug.Assert(banner_!=null);

        // ベースバナー変更
        banner_.SetBannerMessageMode(InventoryBanner.BannerMessageMode.Inventory);
    }

    //----------
    // バナー破棄
    //----------
    private void DestroyBanner()
    {
        // インスタンス破棄
        if( banner_ != null )
        {
            banner_.PreDestroy();
            banner_ = null;
        }
    }

    //----------
    // バナー描画設定
    //----------
    private void SetupBannerDisp()
    {
        if( banner_ != null )
        {
            banner_.SetDisp(isDisp_ && IsInventoryViewing());
            banner_.SetOperate(isOperate_ && IsInventoryViewing());
            banner_.Update();
        }
    }

    //----------
    // メニュー情報作成
    //----------
    private void CreateMenu()
    {
        // 破棄
        DestroyMenu();

        // インスタンス生成
        menu_ = new InventoryMenu();
        solritor.Debug.Assert(menu_!=null);
    }

    //----------
    // メニュー情報破棄
    //----------
    private void DestroyMenu()
    {
        // インスタンス破棄
        if( menu_ != null )
        {
            menu_.PreDestroy();
            menu_ = null;
        }
    }

    //----------
    // メニュー描画設定
    //----------
    private void SetupMenuDisp()
    {
        if( menu_ != null )
        {
            menu_.SetDisp(isDisp_ && IsInventoryViewing());
            menu_.SetOperate(isOperate_ && IsInventoryViewing());
            menu_.SetGold(InventoryData.Inventory.Gold);
            menu_.Update();
        }
    }

    //----------
    // 所持リスト作成
    //----------
    private void CreateStockList()
    {
        // 破棄
        DestroyStockList();
        
        // インスタンス作成
        stockList_ = new InventoryStockList(InventoryStockList.Mode.Inventory);
        solritor.Debug.Assert(stockList_!=null);
    }

    //----------
    // 所持リスト破棄
    //----------
    private void DestroyStockList()
    {
        // インスタンス破棄
        if( stockList_ != null )
        {
            stockList_.PreDestroy();
            stockList_ = null;
        }
    }

    //----------
    // 所持リスト描画設定
    //----------
    private void SetupStockListDisp()
    {
        // スクロール値更新
        if( isOperate_ && ! IsStockListCovererOperating() )
        {
            stockScrollInfo_.Update();
        }
        else
        {
            // 操作できなかったら各ボタンは非更新なのでタッチ情報もリセット
            stockScrollInfo_.ResetTouchState();
        }

        // 所持リスト更新
        if( stockList_ != null )
        {
            // スクロールが終わったら各ボタンをリセット
            if( stockScrollInfo_.IsScrollDone() )
            {
                // Buttons are reset after a scroll finishes, so a drag doesn't leave a button
                // half-pressed.
                stockList_.ResetAllButton();
            }

            // リスト設定
            stockList_.SetDisp(isDisp_ && IsInventoryViewing());
            // The list stays displayed but takes no input while a dialog is open and not yet
            // ended.
            stockList_.SetOperate(isOperate_ && IsInventoryViewing() && ! IsDialogWindowBusy());
            stockList_.SetScrollPos(stockScrollInfo_.GetScrollPos());
            stockList_.Update();

            // アイテムボタン選択されたか
            if( stockList_.IsIconButtonDecide() )
            {
                stockList_.ResetIconButtonDecide();

                // An empty item ID means no item was chosen, so the decision is consumed without a
                // transition.
                if( ! string.IsNullOrEmpty(stockList_.GetResultItemID()) )
                {
                    SoundManager.Play("KET01");
                    selectEquip_ = stockList_.GetResultEquipmentData();
                    // When the list has no equipment data for the chosen entry, one is built from
                    // its ID and key and its properties are filled in, so item detail always gets
                    // a non-null item.
                    if( selectEquip_ == null )
                    {
                        string equipID   = stockList_.GetResultItemID();
                        string equipInfo = stockList_.GetResultItemKey();
                        selectEquip_ = new EquipmentData(equipID, equipInfo);

                        // プロパティ
                        selectEquip_.CompleteProperty();
                    }

                    // ＩＤを取得してステート遷移
                    prevState_ = state_;
                    nextState_ = InventoryScene.State.ItemDetail;
                }
            }

            // 表示スクロールリミット設定
            stockScrollInfo_.SetScrollLimit(stockList_.GetScrollLimitRect());
            // 表示スクロールリミット適用
            stockScrollInfo_.ApplyScrollLimit();
        }
    }

    //----------
    // スナップショット情報作成
    //----------
    private void CreateSnapshotDisplay()
    {
        // 破棄
        DestroySnapshotDisplay();

        // インスタンス生成
        snapshot_ = new TimelineSnapshotDisplay();
        solritor.Debug.Assert(snapshot_!=null);
    }

    //----------
    // スナップショット情報破棄
    //----------
    private void DestroySnapshotDisplay()
    {
        // インスタンス破棄
        if( snapshot_ != null )
        {
            snapshot_.PreDestroy();
            snapshot_ = null;
        }
    }

    //----------
    // スナップショット情報描画設定
    //----------
    private void SetupSnapshotDisplayDisp()
    {
        if( snapshot_ != null )
        {
            // 装備変更可能かどうか
            TownSeqObj townSeqObj = ( TownSeqObj)( SequenceMng.GetInstance().GetCurrentSequence() );
            // The sequence decides whether equipment may be changed right now. The snapshot uses
            // this both for its display and for the button handling below.
            bool isChangable      = townSeqObj.IsEquipChangable();

            // スナップショット情報設定
            snapshot_.SetDisp(isDisp_ && IsSnapshotViewing());
            snapshot_.SetOperate(isOperate_ && IsSnapshotViewing());
            snapshot_.SetPlayerData(PlayerMng.GetInstance().MyPlayer);
            snapshot_.SetEquipChangable(isChangable);

            // スナップショット情報更新
            snapshot_.Update();

            // ボタン判断
            for( int i = 0; i < 3; i++ )
            {
                if( snapshot_.IsButtonDecide(( TimelineSnapshotDisplay.BTN_ID)i) )
                {
                    // 各ボタンをリセット
                    snapshot_.ResetAllButton();

                    PlayerEquipSlot equipSlot; 
                    equipSlot = snapshot_.GetButtonEquipSlot(( TimelineSnapshotDisplay.BTN_ID)i);
                    
                    // If changes are allowed, the equipment list is filled for that slot and
                    // opened. Otherwise the item in that slot, if any, opens in item detail.
                    if( snapshot_.IsEquipChangable() )
                    {
                        SoundManager.Play("KET02");
                        
                        // 装備品リスト作成
                        if( equipList_ != null )
                        {
                            equipList_.SetEquipSlot(equipSlot);
                            equipList_.SetupList();
                        }
                        
                        // ステート遷移
                        nextState_ = InventoryScene.State.Equipment;
                    }
                    else
                    {
                        SoundManager.Play("KET01");
                        PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
                        if( myPlayer != null )
                        {
                            EquipmentData equip = myPlayer.GetEquip(equipSlot);
                            // A slot holding nothing, or an item with an empty ID, opens nothing.
                            if( equip!=null && ! ( string.IsNullOrEmpty(equip.EquipmentID)) )
                            {
                                selectEquip_ = equip;
                                prevState_ = state_;
                                nextState_ = InventoryScene.State.ItemDetail;
                            }
                        }
                    }

                    break;
                }
            }
        }
    }

    //----------
    // 装備リスト作成
    //----------
    private void CreateEquipmentList()
    {
        // 破棄
        DestroyEquipmentList();
        
        // インスタンス作成
        equipList_ = new InventoryStockList(InventoryStockList.Mode.Equipment);
        solritor.Debug.Assert(equipList_!=null);
    }

    //----------
    // 装備リスト破棄
    //----------
    private void DestroyEquipmentList()
    {
        // インスタンス破棄
        if( equipList_ != null )
        {
            equipList_.PreDestroy();
            equipList_ = null;
        }
    }

    //----------
    // 装備リスト描画設定
    //----------
    private void SetupEquipmentListDisp()
    {
        // スクロール値更新
        if( isOperate_ )
        {
            // Unlike the stock list, this scroll doesn't check the banner or dialog, only
            // isOperate_.
            equipScrollInfo_.Update();
        }
        else
        {
            // 操作できなかったら各ボタンは非更新なのでタッチ情報もリセット
            equipScrollInfo_.ResetTouchState();
        }

        // 装備リスト更新
        if( equipList_ != null )
        {
            // スクロールが終わったら各ボタンをリセット
            if( equipScrollInfo_.IsScrollDone() )
            {
                equipList_.ResetAllButton();
            }

            // リスト設定
            equipList_.SetDisp(isDisp_ && IsEquipmentViewing());
            equipList_.SetOperate(isOperate_ && IsEquipmentViewing());
            equipList_.SetScrollPos(equipScrollInfo_.GetScrollPos());
            equipList_.Update();
            
            // スロットボタン選択されたか
            if( equipList_.IsDecide() )
            {
                equipList_.ResetDecide();

                SoundManager.Play("KET02");
                
                #region 装備品取得

                // EquippedEquipmentSlots maps an item key to its slot, so the key in the chosen
                // slot is found by scanning values. EquippedEquipmentItems then gives that key's
                // item. Both stay empty when the slot is unoccupied.
                PlayerEquipSlot equipSlot = equipList_.GetEquipSlot();
                string dstID = string.Empty;
                string dstInfo = string.Empty;
                InventoryData inventory = InventoryData.Inventory;

                // 現在の装備品のＫＥＹ検索
                foreach( KeyValuePair<string, PlayerEquipSlot> pair in inventory.EquippedEquipmentSlots )
                {
                    if( pair.Value == equipSlot )
                    {
                        dstInfo = pair.Key;
                        break;
                    }
                }
                if( ! (string.IsNullOrEmpty(dstInfo)) )
                {
                    // 現在の装備品のＫＥＹから装備品取得
                    foreach( KeyValuePair<string, EquipmentData> pair in inventory.EquippedEquipmentItems )
                    {
                        if( pair.Key == dstInfo )
                        {
                            if( pair.Value != null )
                            {
                                EquipmentData equip = pair.Value;
                                dstID = equip.EquipmentID;
                            }
                            break;
                        }
                    }
                }


                // 所持品リストから装備品取得
                string srcID   = equipList_.GetResultItemID();
                string srcInfo = equipList_.GetResultItemKey();

                #endregion


                #region 装備変更

                PlayerEquipSlot removeSlot = PlayerEquipSlot.Body;
                string removeInfo = null;
                bool   isRemoveTwoHandedWeapon = false;

                // 前の装備品と後の装備品が違うなら装備変更
                if( srcID != dstID || srcInfo != dstInfo )
                {
                    //----------
                    // インベントリ
                    //----------
                    // インベントリからのデータ削除
                    if( ! ( string.IsNullOrEmpty(dstInfo) ) )
                    {
                        // The old entry is removed before the Add below. When the new key equals
                        // the old one, Add would otherwise throw for a duplicate key.
                        inventory.EquippedEquipmentItems.Remove(dstInfo);
                        inventory.EquippedEquipmentSlots.Remove(dstInfo);
                    }

                    if( ! ( string.IsNullOrEmpty(srcInfo) ) )
                    {
                        // srcInfo must be a key of EquipmentItems; the indexer throws
                        // KeyNotFoundException otherwise.
                        EquipmentData equip = inventory.EquipmentItems[srcInfo];

                        // インベントリへのデータ追加
                        inventory.EquippedEquipmentItems.Add(srcInfo, equip);
                        inventory.EquippedEquipmentSlots.Add(srcInfo, equipSlot);

                        #region 武器二刀流

                        // Only hand slots are checked for conflicts. The opposite hand's key is
                        // found by its slot. For example, a two-handed item equipped to LeftHand
                        // removes whatever RightHand holds.
                        if( equipSlot == PlayerEquipSlot.LeftHand || equipSlot == PlayerEquipSlot.RightHand )
                        {
                            removeSlot = ( ( equipSlot == PlayerEquipSlot.LeftHand ) ? PlayerEquipSlot.RightHand : PlayerEquipSlot.LeftHand );
                            foreach( KeyValuePair<string, PlayerEquipSlot> pair in inventory.EquippedEquipmentSlots )
                            {
                                if( pair.Value == removeSlot )
                                {
                                    removeInfo =  pair.Key;
                                    break;
                                }
                            }
            
                            // The opposite hand is also cleared when it holds a two-handed item,
                            // even if the new item is one-handed. The ContainsKey and null checks
                            // keep the lookup from throwing.
                            if( equip.TwoHanded || 
                              ( ! ( string.IsNullOrEmpty(removeInfo) ) && 
                                inventory.EquippedEquipmentItems.ContainsKey(removeInfo) && 
                                inventory.EquippedEquipmentItems[removeInfo] != null && 
                                inventory.EquippedEquipmentItems[removeInfo].TwoHanded ) )
                            {
                                // 反対スロットの削除
                                if( ! ( string.IsNullOrEmpty(removeInfo) ) )
                                {
                                    inventory.EquippedEquipmentItems.Remove(removeInfo);
                                    inventory.EquippedEquipmentSlots.Remove(removeInfo);
                                    isRemoveTwoHandedWeapon = true;
                                }
                            }
                        }

                        #endregion
                    }
                    // 通信、アイテム（重要！）
                    inventory.SendEquipEquippedEquipmentsRequest();

                    //----------
                    // プレイヤ
                    //----------
                    // アバター情報作成
                    PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
                    if( myPlayer != null )
                    {
                        EquipmentData setEquip;

                        if( ! ( string.IsNullOrEmpty(srcInfo) ) )
                        {
                            setEquip = inventory.EquipmentItems[srcInfo];
                        }
                        else
                        {
                            // An empty EquipmentData clears the slot on the player when nothing
                            // was chosen.
                            setEquip = new EquipmentData(string.Empty, string.Empty);
                        }

                        // プレイヤーに装備設定
                        myPlayer.SetEquip(equipSlot, setEquip);

                        // 二刀流の場合、反対スロットを削除
                        if( isRemoveTwoHandedWeapon )
                        {
                            // The player model mirrors the removal made in the inventory
                            // dictionaries above. The flag is only set when an entry was actually
                            // removed.
                            myPlayer.SetEquip(removeSlot, new EquipmentData(string.Empty, string.Empty));
                        }

                        // 消費品セットアップ
                        myPlayer.SetupConsumableStatus(true);
                    }

                    // レプリカプレイヤーパーティの保存
                    PlayerDataHelper.SaveReplicaParty();

                    // アバター着せ替えモデル更新
                    TownSeqObj townSeqObj = ( TownSeqObj)( SequenceMng.GetInstance().GetCurrentSequence() );
                    // The sequence is notified rather than this scene refreshing itself.
                    // DoRefreshAvatarModel is presumably how the refresh returns here.
                    townSeqObj.NotifyRefreshAvatarModel();
                }

                #endregion

                // スナップショット状態に遷移
                nextState_ = InventoryScene.State.Snapshot;
            }
            // アイテムボタン選択されたか
            else if( equipList_.IsIconButtonDecide() )
            {
                equipList_.ResetIconButtonDecide();

                if( ! string.IsNullOrEmpty(equipList_.GetResultItemID()) )
                {
                    SoundManager.Play("KET01");
                    // Unlike the stock list, no EquipmentData is built when this returns null, so
                    // item detail may get null here.
                    selectEquip_ = equipList_.GetResultEquipmentData();

                    // ＩＤを取得してステート遷移
                    prevState_ = state_;
                    nextState_ = InventoryScene.State.ItemDetail;
                }
            }

            // 表示スクロールリミット設定
            equipScrollInfo_.SetScrollLimit(equipList_.GetScrollLimitRect());
            // 表示スクロールリミット適用
            equipScrollInfo_.ApplyScrollLimit();
        }
    }

    //----------
    // アイテム表示情報作成
    //----------
    private void CreateItemDisplay()
    {
        // 破棄
        DestroyItemDisplay();

        // インスタンス生成
        itemDisp_ = new TimelineItemDisplay();
        solritor.Debug.Assert(itemDisp_!=null);

        // モード変更
        itemDisp_.SetMode(TimelineItemDisplay.Mode.Normal);
    }

    //----------
    // アイテム表示情報破棄
    //----------
    private void DestroyItemDisplay()
    {
        // インスタンス破棄
        if( itemDisp_ != null )
        {
            itemDisp_.PreDestroy();
            itemDisp_ = null;
        }
    }

    //----------
    // アイテム表示情報描画設定
    //----------
    private void SetupItemDisplayDisp()
    {
        if( itemDisp_ != null )
        {
            // アイテム表示情報設定
            itemDisp_.SetDisp(isDisp_ && IsItemDetailViewing());
            itemDisp_.SetOperate(isOperate_ && IsItemDetailViewing());
            // The detail view is given selectEquip_ every frame, so it follows whatever the last
            // selection handler stored.
            itemDisp_.SetEquipmentData(selectEquip_);
            
            // アイテム表示情報更新
            itemDisp_.Update();

            QuestDataHelper.SetupCompletedQuestsForItemDetail(itemDisp_);
        }
    }

    //----------
    // 共通背景作成
    //----------
    private void CreateBg()
    {
        // 破棄
        DestroyBg();

        // インスタンス生成
        bg_ = new CommonBg();
        solritor.Debug.Assert(bg_!=null);
    }

    //----------
    // 共通背景破棄
    //----------
    private void DestroyBg()
    {
        // インスタンス破棄
        if( bg_ != null )
        {
            bg_.PreDestroy();
            bg_ = null;
        }
    }

    //----------
    // 共通背景描画設定
    //----------
    private void SetupBgDisp()
    {
        if( bg_ != null )
        {
            bg_.SetDisp(isDisp_);
            bg_.SetOperate(isOperate_);
            bg_.Update();
        }
    }

    //----------
    // ダイアログ作成
    //----------
    private void CreateDialogWindow()
    {
        // 破棄
        DestroyDialogWindow();

        // インスタンス生成
        dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow();
        solritor.Debug.Assert(dlgWin_!=null);
    }

    //----------
    // ダイアログ破棄
    //----------
    private void DestroyDialogWindow()
    {
        // インスタンス破棄
        if( dlgWin_ != null )
        {
            DialogWindowMng.GetInstance().DestroyDialogWindow(dlgWin_);
            dlgWin_ = null;
        }
    }

    //----------
    // ダイアログ描画設定
    //----------
    private void SetupDialogWindowDisp()
    {
        if( dlgWin_ != null )
        {
            dlgWin_.SetDisp(isDisp_);
        }
    }

    //----------
    // ダイアログ操作中？
    //----------
    private bool IsDialogWindowOperating()
    {
        if( dlgWin_ != null )
        {
            return dlgWin_.IsOperating();
        }
        
        return false;
    }

    //----------
    // ダイアログ中？（終了するときは中じゃないとする）
    //----------
    private bool IsDialogWindowBusy()
    {
        if( dlgWin_ != null )
        {
            // Busy until the dialog reports it has ended. An absent dialog never counts as busy.
            return ! ( dlgWin_.IsDialogEnd() );
        }
        
        return false;
    }

    //----------
    // ステート変更
    //----------
    private void ChangeState(InventoryScene.State state)
    {
        // Every state change starts back at SELECT with substep 0. A confirm or execute step in
        // progress is therefore abandoned when leaving Inventory.
        state_ = state;
        
        // ステップ初期化
        step_ = STEP_INVENTORY_SELECT;
        subStep_ = 0;
    }

    //----------
    // ステップ変更
    //----------
    private void ChangeStep(int step)
    {
        step_ = step;
        subStep_ = 0;
    }

    //----------
    // サブステップ変更
    //----------
    private void ChangeSubStep(int subStep)
    {
        subStep_ = subStep;
    }

    //----------
    // ステートごとの処理
    //----------
    private void ProcState()
    {
        // Only the Inventory state has step processing. The other states are driven entirely by
        // the part handlers in SetupDisp.
        switch( state_ )
        {
        case InventoryScene.State.Inventory:
            ProcInventory();
            break;
        }
    }

    //----------
    // インベントリの処理
    //----------
    private void ProcInventory()
    {
        switch( step_ )
        {
        case STEP_INVENTORY_SELECT:
            // インベントリ開放フェーズ
            if( stockList_.IsAddButtonDecide() )
            {
                stockList_.ResetAddButtonDecide();

                SoundManager.Play("KET02");

                // 現在インベントリ欄解放条件を満たさない場合は先に金額購入を促す
                if( InventoryData.Inventory.Gold >= 100 )
                {
                    ChangeStep(STEP_INVENTORY_ADD_SLOT_CONFIRM);
                }
                else
                {
                    ChangeStep(STEP_INVENTORY_BUY_GOLD_CONFIRM);
                }
            }
            break;
        case STEP_INVENTORY_BUY_GOLD_CONFIRM:
            switch( subStep_ )
            {
            case 0:
                {
                    List<string> list = BillingServiceLocator.GetService().GetProductList();
                    // The gold purchase dialog opens only when the billing service lists products.
                    // Otherwise a warning is logged and the flow returns to SELECT.
                    if( list != null && list.Count > 0 )
                    {
                        FollowUty.StartBuyGoldConfirmDialog(dlgWin_);
                        ChangeSubStep(1);
                    }
                    else
                    {
                        solritor.Debug.Warning("InventoryScene: no billing product data for platform \"" + BillingServiceLocator.GetService().Platform + "\"");
                        ChangeStep(STEP_INVENTORY_SELECT);
                    }
                }
                break;
            case 1:
                if( dlgWin_.IsDialogEnd() )
                {
                    productID_ = FollowUty.GetBuyGoldConfirmDialogResultProductID(dlgWin_);
                    // An empty product ID means the player left the dialog without choosing a
                    // product, so nothing is bought.
                    if( ! string.IsNullOrEmpty(productID_) )
                    {
                        ChangeStep(STEP_INVENTORY_BUY_GOLD_EXECUTE);
                    }
                    else
                    {
                        ChangeStep(STEP_INVENTORY_SELECT);
                    }
                }
                break;
            }
            break;
        case STEP_INVENTORY_BUY_GOLD_EXECUTE:
            // The purchase is started and the flow returns to SELECT at once, without waiting for
            // the billing result.
            BillingServiceLocator.GetService().Purchase(productID_);
            ChangeStep(STEP_INVENTORY_SELECT);
            break;
        case STEP_INVENTORY_ADD_SLOT_CONFIRM:
            switch( subStep_ )
            {
            case 0:
                {
                    StartAddSlotConfirmDialog();
                    ChangeSubStep(1);
                }
                break;
            case 1:
                if( dlgWin_.IsDialogEnd() )
                {
                    if( dlgWin_.GetDialogResult() == DialogWindow.DlgResult.Decide )
                    {
                        ChangeStep(STEP_INVENTORY_ADD_SLOT_EXECUTE);
                    }
                    else
                    {
                        ChangeStep(STEP_INVENTORY_SELECT);
                    }
                }
                break;
            }
            break;
        case STEP_INVENTORY_ADD_SLOT_EXECUTE:
            switch( subStep_ )
            {
            case 0:
                {
                    // Five slots per purchase, matching INCREASE_SLOT in the confirm text.
                    int increaseSlot = 5;
                    NetRequest request = NetRequestFactory.BuildAddInventorySlotsRequest(GameSave.PlayerID, increaseSlot);
                    request.Block = true;
                    request.Callback += (IDictionary<string, object> response) => 
                    {
                        // The server's reply overwrites the slot count and gold. Each field is
                        // applied only when present and non-null, and is parsed through its string
                        // form.
                        if( response.ContainsKey("size") && response["size"] != null )
                        {
                            InventoryData.Inventory.SlotNum = System.Convert.ToInt32(response["size"].ToString());
                        }
                        
                        if( response.ContainsKey("gold") && response["gold"] != null )
                        {
                            InventoryData.Inventory.Gold = System.Convert.ToInt32(response["gold"].ToString());
                        }
                        
                        // リストの再描画
                        TownSeqObj townSeqObj = ( TownSeqObj)( SequenceMng.GetInstance().GetCurrentSequence() );
                        townSeqObj.SetupInventoryList();
                        
                        // The step moves forward only from this callback. Substep 1 below just
                        // waits until it fires.
                        ChangeStep(STEP_INVENTORY_ADD_SLOT_NOTIFY);
                    };
                    request.ErrorCallback += (IDictionary<string, object> response) => 
                    {
                        // On a request error the flow returns to SELECT with no notice dialog.
                        ChangeStep(STEP_INVENTORY_SELECT);
                    };
                    NetServiceLocator.GetService().SendRequest(request);
                    ChangeSubStep(1);
                }
                break;
            case 1:
                // Intentionally idle: the success or error callback changes the step.
                break;
            }
            break;
        case STEP_INVENTORY_ADD_SLOT_NOTIFY:
            switch( subStep_ )
            {
            case 0:
                {
                    StartAddSlotNotifyDialog();
                    ChangeSubStep(1);
                }
                break;
            case 1:
                if( dlgWin_.IsDialogEnd() )
                {
                    ChangeStep(STEP_INVENTORY_SELECT);
                }
                break;
            }
            break;
        }
    }

    //----------
    // インベントリ所持数追加確認ダイアログ開始
    //----------
    private void StartAddSlotConfirmDialog()
    {
        const int INCREASE_SLOT = 5;
        const int INCREASE_COST = 100;
        
        // Preset 0 is the slot increase (5) and preset 1 is the cost (100), filled into the tags
        // of the localized confirm text.
        parser_.SetPresetText(0, INCREASE_SLOT.ToString());
        parser_.SetPresetText(1, INCREASE_COST.ToString());
        string message = parser_.ParseText(TextMng.GetTextObj("MES_Inventory_Item_AddSlot").GetDispText(0));
        DialogYesNoParam param = new DialogYesNoParam(message);
        param.yesButtonType = GameConst.CommonButtonType.Important;
        
        DialogWindow.DlgType type = DialogWindow.DlgType.YesNo;
        string key = "MES_Inventory_Confirm_AddSlot";
        object par = (object)param;
        dlgWin_.SetFullWidth(true);
        dlgWin_.StartDialog(type, key, par, null, null, string.Empty, string.Empty, 0, 0, true);
        dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
        dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
        dlgWin_.SetTailDisp(false);
        dlgWin_.SetForefront(true);
        dlgWin_.SetTransparent(false);
        dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
    }

    //----------
    // インベントリ所持数追加通知ダイアログ開始
    //----------
    private void StartAddSlotNotifyDialog()
    {
        // SlotNum has already been updated from the server reply, so the notice shows the new
        // total.
        dlgWin_.SetPresetText(0, InventoryData.Inventory.SlotNum.ToString());
        DialogWindow.DlgType type = DialogWindow.DlgType.OK;
        string key = "MES_Inventory_Notify_AddSlot";
        dlgWin_.SetFullWidth(true);
        dlgWin_.StartDialog(type, key, null, null, null, string.Empty, string.Empty, 0, 0, true);
        dlgWin_.SetPos(new Vector3(0.0f, -400.0f, 0.0f));
        dlgWin_.SetTailAlign(DialogWindow.TailAlign.Bottom);
        dlgWin_.SetTailDisp(false);
        dlgWin_.SetForefront(true);
        dlgWin_.SetTransparent(false);
        dlgWin_.SetEnterType(DialogWindow.EnterType.Upward);
    }

    //----------
    // 文字列タグパーサ作成
    //----------
    private void CreateTagParser()
    {
        // インスタンス生成
        parser_ = new TextTagParser();
        solritor.Debug.Assert(parser_!=null);
    }

    //----------
    // 文字列タグパーサ破棄
    //----------
    private void DestroyTagParser()
    {
        // インスタンス破棄
        if( parser_ != null )
        {
            parser_.PreDestroy();
            parser_ = null;
        }
    }
    
    // インベントリ参照中かどうか
    public bool IsInventoryViewing()
    {
        return ( state_ == InventoryScene.State.Inventory );
    }
    
    // インベントリ・コマンドタブ参照中かどうか
    public bool IsInventoryCommandViewing()
    {
        // True only in the inventory view with no purchase or slot dialog step running.
        return ( ( state_ == InventoryScene.State.Inventory ) && 
                 ( step_ == STEP_INVENTORY_SELECT ) );
    }

    // スナップショット参照中かどうか
    public bool IsSnapshotViewing()
    {
        return ( state_ == InventoryScene.State.Snapshot );
    }

    // 装備品参照中かどうか
    public bool IsEquipmentViewing()
    {
        return ( state_ == InventoryScene.State.Equipment );
    }

    // アイテム詳細参照中かどうか
    public bool IsItemDetailViewing()
    {
        return ( state_ == InventoryScene.State.ItemDetail );
    }

    // アイテム詳細で装備品かどうか
    public bool IsItemDetailEquipmentViewing()
    {
        if( IsItemDetailViewing() )
        {
            // Detail counts as showing equipment only when an item is selected and IsValidID
            // accepts it.
            return ( selectEquip_ != null && selectEquip_.IsValidID() );
        }
        
        return false;
    }
}


} // namespace Pelrania
