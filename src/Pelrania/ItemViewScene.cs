/*
 * Runs the item screen: ItemViewSeqObj owns a home scene with the navigation bar and manual popup,
 * plus an ItemViewScene that switches between the scrolling item list and one item's detail view.
 * Each frame the sequence sets the navigation bar mode from the scene's state, updates the home
 * scene, routes at most one bar press into the scene, and then updates the scene. The scene feeds
 * ScrollInfo's position into ItemStockList and the list's scroll limit back into ScrollInfo, and
 * an icon tap builds the chosen item's EquipmentData for TimelineItemDisplay. OnInit must run
 * before Update, since both scenes are created there.
 */
using UnityEngine;
using solritor;

namespace Pelrania
{
//
// アイテム画面のシーン
//
public class ItemViewScene
{
    ItemStockList stockList_;
    TimelineItemDisplay itemDisp_;
    ScrollInfo scrollInfo_;

    // 状態．
    enum State
    {
        ItemList,   // アイテム一覧．
        ItemDetail, // アイテム詳細．
    }
    /// <summary>
    /// Starts as ItemList, the enum's default value.
    /// </summary>
    State state_;

    // 選択したアイテムその装備データ．
    EquipmentData selectEquip_;

    public ItemViewScene()
    {
    }

    public void Update()
    {

        SetupDisp();
        SetupManualPopup();
    }

    public void Init()
    {
        scrollInfo_ = new ScrollInfo();
        solritor.Debug.Assert(scrollInfo_ != null);

        CreateStockList();
        CreateItemDisplay();
    }
    public void Term()
    {
        DestroyItemDisplay();
        DestroyStockList();
        scrollInfo_ = null;
    }

    /// <summary>
    /// Only RETURN in the detail view acts, going back to the list; every press in the list view is
    /// ignored.
    /// </summary>
    public void DoHomeNaviBarButtonCommand(HomeNaviBar.BTN_ID id)
    {
        switch(state_) {
        case State.ItemList:
            // Nothing.
            break;

        case State.ItemDetail:
            if(id == HomeNaviBar.BTN_ID.RETURN) {
                ChangeState(State.ItemList);
            }
            break;
        }
    }
        
    void SetupDisp()
    {
        SetupStockListDisp();
        SetupItemDisplayDisp();
    }

    // 詳細の時だけ詳細ポップアップを表示する．
    void SetupManualPopup()
    {
        string itemID = null;
        Vector3 itemPos = Vector3.zero;
        if(itemDisp_ != null
           && IsItemDetailViewing() == true) {
            itemID = itemDisp_.GetManualItemID();
            itemPos = itemDisp_.GetManualPos();
        }
        // The cast assumes the current sequence is an ItemViewSeqObj; a null ID is passed outside
        // the detail view.
        ItemViewSeqObj seqObj = (ItemViewSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
        seqObj.GetHomeScene().GetManualPopup().SetItemID(itemID);
        seqObj.GetHomeScene().GetManualPopup().SetPos(itemPos);
    }

    void CreateStockList()
    {
        DestroyStockList();
        stockList_ = new ItemStockList(null);
        solritor.Debug.Assert(stockList_ != null);
    }
    void DestroyStockList()
    {
        if(stockList_ != null) {
            stockList_.PreDestroy();
            stockList_ = null;
        }
    }

    void SetupStockListDisp()
    {
        // ScrollInfo updates before the list, so the list receives this frame's scroll position.
        scrollInfo_.Update();

        if(stockList_ != null) {
            if(scrollInfo_.IsScrollDone() == true) {
                stockList_.ResetAllButton();
            }
            stockList_.SetDisp(IsItemListViewing());
            stockList_.SetOperate(IsItemListViewing());
            // The list clamps this position in its own Update; the clamped limit is handed back
            // below.
            stockList_.SetScrollPos(scrollInfo_.GetScrollPos());
            stockList_.Update();

            if(stockList_.IsDecide() == true) {
                stockList_.ResetDecide();
                // 音声．
                SoundManager.Play("KET01");
            } else if(stockList_.IsIconButtonDecide() == true) {
                stockList_.ResetIconButtonDecide();
                // 音声．
                SoundManager.Play("KET01");
                // Non-equipment items carry null equipment data, so one is built from the item ID
                // and completed before the detail view uses it.
                selectEquip_ = stockList_.GetResultItemEquipmentData();
                if(selectEquip_ == null) {
                    string itemID = stockList_.GetResultItemID();
                    selectEquip_
                        = new EquipmentData(itemID, string.Empty);
                    selectEquip_.CompleteProperty();
                }
                ChangeState(State.ItemDetail);
            }

            // The limit computed by this frame's list layout bounds ScrollInfo for the following
            // frames.
            scrollInfo_.SetScrollLimit(stockList_.GetScrollLimitRect());
            scrollInfo_.ApplyScrollLimit();
        }
    }

    void CreateItemDisplay()
    {
        DestroyItemDisplay();
        itemDisp_ = new TimelineItemDisplay();
        solritor.Debug.Assert(itemDisp_ != null);
        itemDisp_.SetMode(TimelineItemDisplay.Mode.Normal);
    }
    void DestroyItemDisplay()
    {
        if(itemDisp_ != null) {
            itemDisp_.PreDestroy();
            itemDisp_ = null;
        }
    }

    void SetupItemDisplayDisp()
    {
        if(itemDisp_ != null) {
            itemDisp_.SetDisp(IsItemDetailViewing());
            itemDisp_.SetOperate(IsItemDetailViewing());
            itemDisp_.SetEquipmentData(selectEquip_);
            itemDisp_.Update();
        }
    }

    void ChangeState(State state)
    {
        state_ = state;
    }

    public bool IsItemListViewing()
    {
        return state_ == State.ItemList;
    }
    public bool IsItemDetailViewing()
    {
        return state_ == State.ItemDetail;
    }
    public bool IsItemDetailEquipmentViewing()
    {
        if(IsItemDetailViewing() == true) {
            // True only in the detail view for a selected item whose ID is an equipment ID.
            return selectEquip_ != null && selectEquip_.IsValidID();
        } else {
            return false;
        }
    }
}


//
// アイテム画面のシーケンスクラス
//
public class ItemViewSeqObj : SequenceObj
{
    AvatarHomeScene homeScene_;
    ItemViewScene scene_;

    public ItemViewSeqObj(SEQID seqID)
    {
        Init(seqID);
    }

    void Init(SEQID seqID)
    {
        seqID_ = seqID;
        isPause_ = false;
    }
    void Term()
    {
    }

    public override void Update()
    {
        // ホームナビバーの表示モードの変更
        {
            HomeNaviBar.Mode mode;
            // Chooses among three bar modes: list, item detail, or equipment detail.
            if(scene_.IsItemDetailViewing() == true) {
                if(scene_.IsItemDetailEquipmentViewing() == true)  {
                    mode = HomeNaviBar.Mode.ItemViewItemDetailEquip;
                } else {
                    mode = HomeNaviBar.Mode.ItemViewItemDetail;
                }
            } else {
                mode = HomeNaviBar.Mode.ItemView;
            }
            // The mode is set before homeScene_.Update so the bar is updated in the matching mode.
            homeScene_.GetHomeNaviBar().SetMode(mode);
        }

        homeScene_.Update();

        // ホームナビバーのボタンの処理
        DispatchHomeNaviBarResult();

        // シーン処理を行う
        scene_.Update();
    }

    public override void OnInit(SEQID prevSeqID, int param)
    {
        FadeMng.GetInstance().Reset();

        // The home scene is created before the item scene, whose manual popup step reaches it
        // through GetHomeScene.
        homeScene_ = new AvatarHomeScene();
        homeScene_.Init();
        homeScene_.SetDisp(true);
        homeScene_.SetOperate(true);

        scene_ = new ItemViewScene();
        scene_.Init();
    }
    public override void OnTerm(bool isAbort)
    {
        scene_.Term();
        scene_ = null;

        homeScene_.Term();
        homeScene_ = null;
    }
    public override void OnReturn(SEQID retSeqID, int param)
    {
    }

    public AvatarHomeScene GetHomeScene()
    {
        return homeScene_;
    }

    void DispatchHomeNaviBarResult()
    {
        // for ESC key.
        bool spec_quit = false;
        // On Android the Escape key counts as a press of the RETURN button.
        if(Application.platform == RuntimePlatform.Android
           && Input.GetKeyDown(KeyCode.Escape) == true) {
            spec_quit = true;
        }

        for(int i = 0; i < (int)HomeNaviBar.BTN_ID.NUM; ++i) {
            bool decide
                = homeScene_.GetHomeNaviBar().IsButtonDecide((HomeNaviBar.BTN_ID)i);

            // for ESC key.
            if(i == (int)HomeNaviBar.BTN_ID.RETURN) {
                decide |= spec_quit;
            }

            if(decide == true) {
                // Clears all bar presses and handles only the first decided button, so one command
                // is dispatched per frame.
                homeScene_.GetHomeNaviBar().ResetAllButton();
                scene_.DoHomeNaviBarButtonCommand((HomeNaviBar.BTN_ID)i);
                break;
            }
        }
    }
}

} // namespace Pelrania
