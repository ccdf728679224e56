/*
 * Builds and drives a scrolling list of the equipment, consumable and ingredient items, grouped
 * under one foldable heading per sub-category. Init reads the categorized item data into two flat
 * tables, one of headings and one of items, and creates a fixed pool of four heading widgets,
 * twenty item widgets and one scroll-bar window under one GameObject. Each Update clamps the
 * scroll position the caller supplied against the list height, then places the scroll bar, the
 * headings and the item widgets, reusing item widgets by index as the list scrolls. Button presses
 * are latched in flags and a result index, which the caller reads and resets; PreDestroy releases
 * everything.
 */
using UnityEngine;
using solritor;
using System.Collections.Generic;

namespace Pelrania
{

//
// アイテム在庫リスト．
//

public class ItemStockList : CommonPartsBase
{
    // 表示関連変数．
    DispObject dispObj_;
    /// <summary>
    /// Heading widget pool; slot i shows heading i directly, so no more than TITLE_NUM headings are
    /// ever displayed.
    /// </summary>
    ShopStockTitle[] titles_;
    /// <summary>
    /// Item widget pool reused while scrolling; slot i only shows items whose rank among unfolded
    /// items is congruent to i modulo ITEM_NUM.
    /// </summary>
    ShopStockItem[] items_;

    // アイテム情報．
    struct TitleInfo
    {
        /// <summary>
        /// One entry per sub-category key of the categorized data; itemNum is the number of IDs
        /// under that key and sets the heading's unfolded height.
        /// </summary>
        public string itemCateg;
        public string itemSubCateg;
        public int itemNum;
    }
    struct ItemInfo
    {
        public string itemID;
        public EquipmentData equip;
        /// <summary>
        /// Index of the owning heading, used both in titleInfoes_ and in titles_ to read that
        /// heading's fold state.
        /// </summary>
        public int titleIndex;
    }
    /// <summary>
    /// Both tables hold entries in insertion order: equipment first, then consumables, then
    /// ingredients.
    /// </summary>
    List<TitleInfo> titleInfoes_;
    List<ItemInfo> itemInfoes_;

    // その他変数．
    Vector3 pos_;
    /// <summary>
    /// Supplied by the caller each frame and clamped by SetupDispInfo to y in
    /// [scrollLimitRect_.yMin, 0]; a y of -200 raises the whole list by 200.
    /// </summary>
    Vector2 scrollPos_;
    /// <summary>
    /// xMin, xMax and yMax stay 0; yMin is minus the height by which the list overflows the screen,
    /// or 0 when it fits.
    /// </summary>
    Rect scrollLimitRect_;
    int titleElemNum_;
    /// <summary>
    /// Sum of the three loaders' data counts; every item index is bounded by this rather than by
    /// itemInfoes_.Count.
    /// </summary>
    int itemElemNum_;
    Vector2 titleDispSize_;
    /// <summary>
    /// Top anchor of the list after the scroll offset; headings and items are positioned as
    /// negative y offsets from it.
    /// </summary>
    Vector3 itemDispBasePos_;
    Vector2 itemDispSize_;
    //
    // 定数．
    //
    const float SCRL_BAR_POS_Z = -10.75f;
    const int TITLE_NUM = 4;
    const int ITEM_NUM = 20;
    const int ITEM_ROTATE_WITHHOLD_NUM = 4;

    string winModifiedName_;
    UIWindowCtrl scrCtrl_;
    /// <summary>
    /// Shared by all instances so each list gets a distinct scroll-bar window name.
    /// </summary>
    static int g_winNameSerial = 0;
    /// <summary>
    /// Template for the scroll-bar window, cloned and renamed per instance.
    /// </summary>
    static UIWindowBuildInfo[] g_winInfoList = new UIWindowBuildInfo[] {
        new UIWindowBuildInfo("WinISLSB", Vector3.zero, Vector2.zero, GameConst.CommonScrollBarUvs, false, "common/scroll_bar_01", string.Empty)
    };

    // 決定ボタンが押されたか．
    bool isDecide_;
    // 決定ボタンが押されたか(アイコンを直接押し決定ボタンとする)．
    bool isIconButtonDecide_;
    // 結果アイテム位置．
    int resultItemIndex_;

    /// <summary>
    /// Builds every display object and both data tables; shareList, when given, lends its
    /// scroll-bar window name as this window's share name.
    /// </summary>
    void Init(ItemStockList shareList)
    {
        // 表示オブジェクト生成．
        dispObj_ = new DispObject();
        solritor.Debug.Assert(dispObj_ != null);
        var obj = new GameObject("ItemStockList_");
        solritor.Debug.Assert(obj != null);
        dispObj_.SetGameObject(obj);
        dispObj_.SetTransform(obj.transform);

        // ウィンドウ追加．
        {
            // The serial suffix gives each instance its own window name, e.g. WinISLSB_0 then
            // WinISLSB_1, so the lookup below returns this instance's control.
            winModifiedName_ = g_winInfoList[0].name_ + "_" + g_winNameSerial++;
            var info = g_winInfoList[0].Clone();
            info.name_ = winModifiedName_;
            if(shareList != null) {
                info.shareName_ = shareList.winModifiedName_;
            }
            UIMng.GetInstance().AddWindow(info);
            scrCtrl_ = (UIWindowCtrl)UIMng.GetInstance().SearchControlByName(winModifiedName_);
        }
        if(scrCtrl_ != null) {
            // Attaches the scroll bar to the list's GameObject; Term detaches it again before
            // deleting the control.
            scrCtrl_.SetParentGameObject(obj);
        }

        // タイトル．
        titles_ = new ShopStockTitle[TITLE_NUM];
        solritor.Debug.Assert(titles_ != null);
        for(int i = 0; i < TITLE_NUM; ++i) {
            // Widgets after the first are handed widget 0 at construction.
            titles_[i] = new ShopStockTitle(i,
                                            obj,
                                            i == 0 ? null : titles_[0]);
            solritor.Debug.Assert(titles_[i] != null);
            titles_[i].SetMode(ShopStockTitle.Mode.Item);
        }

        // アイテム．
        items_ = new ShopStockItem[ITEM_NUM];
        solritor.Debug.Assert(items_ != null);
        for(int i = 0; i < ITEM_NUM; ++i) {
            items_[i] = new ShopStockItem(i,
                                          obj,
                                          i == 0 ? null : items_[0]);
            solritor.Debug.Assert(items_[i] != null);
            items_[i].SetMode(ShopStockItem.Mode.Normal);
        }

        // アイテム情報．
        do {
            // Capacity for the item table is taken from the loaders' counts before the categorized
            // data is walked.
            itemElemNum_ = 0;
            itemElemNum_ += DataLoader.GetDataNum<EquipmentItemData>();
            itemElemNum_ += DataLoader.GetDataNum<ConsumableItemData>();
            itemElemNum_ += DataLoader.GetDataNum<IngredientItemData>();
            itemInfoes_ = new List<ItemInfo>(itemElemNum_);
            titleInfoes_ = new List<TitleInfo>();
            // 装備．
            AddItemAndTitleInfo(EquipmentItemData.GetCategoryName(),
                                EquipmentItemData.GetCategorizedData());
            // 消費．
            AddItemAndTitleInfo(ConsumableItemData.GetCategoryName(),
                                ConsumableItemData.GetCategorizedData());
            // 食材．
            AddItemAndTitleInfo(IngredientItemData.GetCategoryName(),
                                IngredientItemData.GetCategorizedData());
            // Number of headings actually built; heading slots at or past this count are hidden.
            titleElemNum_ = titleInfoes_.Count;
        } while(false);

        // 初期パラメータ．
        {
            isDisp_ = true;
            pos_ = Vector3.zero;
            scrollPos_ = Vector2.zero;
            // All-zero limits until the first Update computes the real list height.
            scrollLimitRect_ = Rect.MinMaxRect(0f, 0f, 0f, 0f);
            titleDispSize_ = Vector2.zero;
            itemDispBasePos_ = Vector3.zero;
            itemDispSize_ = Vector2.zero;
        }
        isDecide_ = false;
        isIconButtonDecide_ = false;
        resultItemIndex_ = 0;
    }
    /// <summary>
    /// Appends one heading per dictionary key, then that key's item IDs, each item pointing back at
    /// the heading just added.
    /// </summary>
    void AddItemAndTitleInfo(string categoryName,
                             Dictionary<string, List<string>> categorizedData)
    {
        foreach(var pair in categorizedData) {
            // タイトル．
            {
                TitleInfo t;
                t.itemCateg = categoryName;
                t.itemSubCateg = pair.Key;
                t.itemNum = pair.Value.Count;
                titleInfoes_.Add(t);
            }
            foreach(var s in pair.Value) {
                ItemInfo t;
                t.itemID = s;
                // Only equipment IDs get an EquipmentData holding the loaded equipment item data;
                // other items keep null, which GetResultItemEquipmentData passes on.
                if(EquipmentData.IsValidID(s) == true) {
                    var data = DataLoader.GetData<EquipmentItemData>(s);
                    t.equip = new EquipmentData(s, string.Empty);
                    t.equip.EquipmentItemData = data;
                } else {
                    t.equip = null;
                }
                // Index of the heading added above this loop, e.g. after two earlier headings this
                // is 2.
                t.titleIndex = titleInfoes_.Count - 1;
                itemInfoes_.Add(t);
            }
        }
    }

    public void PreDestroy()
    {
        Term();
    }
    /// <summary>
    /// Releases item widgets, heading widgets, the scroll-bar control and finally the GameObject;
    /// every step is null-checked so a second call does nothing.
    /// </summary>
    void Term()
    {
        itemInfoes_ = null;

        if(items_ != null) {
            for(int i = 0; i < ITEM_NUM; ++i) {
                if(items_[i] != null) {
                    items_[i].PreDestroy();
                    items_[i] = null;
                }
            }
            items_ = null;
        }

        titleInfoes_ = null;

        if(titles_ != null) {
            for(int i = 0; i < TITLE_NUM; ++i) {
                if(titles_[i] != null) {
                    titles_[i].PreDestroy();
                    titles_[i] = null;
                }
            }
            titles_ = null;
        }

        if(scrCtrl_ != null) {
            // Detaching from the GameObject before the control is deleted keeps the later Destroy
            // from taking the control with it.
            scrCtrl_.SetParentGameObject(null);
        }
        if(scrCtrl_ != null) {
            UIMng.GetInstance().DeleteControl(scrCtrl_);
            scrCtrl_ = null;
        }

        // 表示オブジェクト破棄．
        if(dispObj_ != null) {
            var obj = dispObj_.GetGameObject();
            if(obj != null) {
                // Unity destroys the object at the end of the frame; the reference is cleared at
                // once.
                GameObject.Destroy(obj);
                dispObj_.SetGameObject(null);
            }
            dispObj_ = null;
        }
    }

    /// <summary>
    /// Order matters: SetupDispInfo must run first, because the following steps read the sizes,
    /// limits and base position it computes.
    /// </summary>
    public void Update()
    {
        SetupDispInfo();
        SetupDisp();
        SetupScrollBarDisp();
        SetupTitleDisp();
        SetupItemDisp();
    }

    public override void SetDisp(bool isDisp)
    {
        SetDisp(isDisp, false);
    }
    /// <summary>
    /// Pushes visibility to the scroll bar and every widget; the next Update still hides widgets
    /// that have no entry or sit under a folded heading.
    /// </summary>
    public override void SetDisp(bool isDisp, bool isImmediately)
    {
        isDisp_ = isDisp;

        if(scrCtrl_ != null) {
            scrCtrl_.SetDisp(isDisp_, isImmediately);
        }

        if(titles_ != null) {
            for(int i = 0; i < TITLE_NUM; ++i) {
                if(titles_[i] != null) {
                    titles_[i].SetDisp(isDisp_, isImmediately);
                }
            }
        }

        if(items_ != null) {
            for(int i = 0; i < ITEM_NUM; ++i) {
                if(items_[i] != null) {
                    items_[i].SetDisp(isDisp_, isImmediately);
                }
            }
        }
    }

    /// <summary>
    /// Computes widget sizes, the scroll limit from the current list height and the scrolled base
    /// position.
    /// </summary>
    void SetupDispInfo()
    {
        // 定数．
        var homeNaviBarSuitableDispSize = HomeNaviBar.GetSuitableDispSize();

        // サブパーツの表示範囲取得．
        {
            titleDispSize_ = ShopStockTitle.GetSuitableDispSize();
            itemDispSize_ = ShopStockItem.GetSuitableDispSize();
        }

        // アイテム群の基本位置．
        itemDispBasePos_ = new Vector3(
            0f,
            400f + -homeNaviBarSuitableDispSize.y,
            -10.25f);

        // 各種計算．
        {
            var resol = GameConst.GetResolution();
            var resolRatio = GameConst.GetResolutionRatio();
            // Screen height in logical units minus the navigation bar height.
            var totalHeight
                = resol.y / resolRatio
                - (homeNaviBarSuitableDispSize.y);

            // 一覧サイズ計算．
            float listSize = 0f;
            if(titles_ != null && titleInfoes_ != null) {
                // List height is every heading plus the items of unfolded headings, e.g. headings
                // 60 high, items 100 high, headings of 3 and 5 items with the second folded:
                // 60+300+60 = 420.
                for(int i = 0; i < titleElemNum_; ++i) {
                    listSize += titleDispSize_.y;
                    if(titles_[i] != null && titles_[i].IsFold() == false) {
                        listSize += (itemDispSize_.y * titleInfoes_[i].itemNum);
                    }
                }
            }
            // With totalHeight 1000 and listSize 1500, yMin is -500, so scrolling can move the
            // list up by at most 500.
            scrollLimitRect_ = Rect.MinMaxRect(
                0f,
                totalHeight - listSize,
                0f,
                0f); 

            // 表示位置が一覧の大きさを外れないように補正．
            if(scrollLimitRect_.yMin > 0f) {
                // A list shorter than the screen gives a positive yMin; forcing 0 pins the scroll
                // position at 0 and hides the scroll bar.
                scrollLimitRect_.yMin = 0f;
            }
            // xMin and xMax are both 0, so this pins x to 0.
            if(scrollPos_.x < scrollLimitRect_.xMin) {
                scrollPos_.x = scrollLimitRect_.xMin;
            } else if(scrollPos_.x > scrollLimitRect_.xMax) {
                scrollPos_.x = scrollLimitRect_.xMax;
            }
            if(scrollPos_.y < scrollLimitRect_.yMin) {
                scrollPos_.y = scrollLimitRect_.yMin;
            } else if(scrollPos_.y > scrollLimitRect_.yMax) {
                scrollPos_.y = scrollLimitRect_.yMax;
            }

            // アイテム群の位置補正．
            itemDispBasePos_.x += -scrollPos_.x;
            // Subtracting the clamped scroll position shifts the anchor, e.g. scrollPos_.y -200
            // moves every heading and item up by 200.
            itemDispBasePos_.y += -scrollPos_.y;
        }
    }

    void SetupDisp()
    {
        if(dispObj_ == null) {
            return;
        }
        var t = dispObj_.GetTransform();
        t.localPosition = pos_;
    }

    void SetupScrollBarDisp()
    {
        // 定数．
        var winCtrl = scrCtrl_;
        if(winCtrl == null) {
            return;
        }

        // The bar is shown only when the list overflows the screen; this also keeps yMin nonzero
        // for the divisions below.
        var visible = scrollLimitRect_.yMin < 0f;

        winCtrl.SetEnable(true);
        winCtrl.SetDisp(isDisp_ && visible);

        if(visible == true) {
            // 定数．
            var homeNaviBarSuitableDispSize = HomeNaviBar.GetSuitableDispSize();

            // 各種計算．
            var resol = GameConst.GetResolution();
            var resolRatio = GameConst.GetResolutionRatio();
            var dpiRatio = GameConst.GetDpiRatio();

            // Gap kept between the bar and the screen edges, scaled by resolution and DPI.
            var marginSize
                = 4f / resolRatio * dpiRatio;
            var totalListSize
                = (resol.y / resolRatio)
                - (homeNaviBarSuitableDispSize.y + marginSize * 2f);
            // Fraction scrolled times the free track length; track 800 with overflow 200 gives a
            // bar of 640, so scrollPos_.y -100 (half of yMin -200) yields 0.5 * 160 = 80.
            var currentPos
                = ((scrollPos_.y / scrollLimitRect_.yMin)
                     * (-scrollLimitRect_.yMin / (totalListSize + -scrollLimitRect_.yMin))
                     * (totalListSize));
            var scrBarSize = new Vector2(0f, 0f);
            scrBarSize.x
                = 12f / resolRatio * dpiRatio;
            // Bar length is the track times the visible share of the list, e.g. 800 * 800 / 1000 =
            // 640.
            scrBarSize.y
                = totalListSize * (totalListSize / (totalListSize + -scrollLimitRect_.yMin));
            Vector3 pos;
            // Right-aligned: half the logical screen width minus half the bar width and the
            // margin.
            pos.x = (resol.x * 0.5f / resolRatio)
                 - (scrBarSize.x * 0.5f + marginSize);
            pos.y = 400 + -(homeNaviBarSuitableDispSize.y + marginSize + currentPos)
                 - scrBarSize.y * 0.5f;
            pos.z = SCRL_BAR_POS_Z;
            var scale = new Vector3(0.625f, 0.625f, 1f);
            // Sizes are divided by the 0.625 scale so the rendered bar keeps the computed size.
            scrBarSize.x /= 0.625f;
            scrBarSize.y /= 0.625f;

            winCtrl.SetPos(pos);
            winCtrl.SetScale(scale);
            winCtrl.SetSize(scrBarSize);
        }
    }

    void SetupTitleDisp()
    {
        if(titles_ == null) {
            return;
        }

        for(int i = 0; i < TITLE_NUM; ++i) {
            if(titles_[i] == null) {
                continue;
            }

            var index = i;

            // Heading slot i shows heading i, so slots beyond the heading count are hidden and
            // cleared below.
            var exist = index >= 0 && index < titleElemNum_;

            // 表示位置計算．
            var pos = -(titleDispSize_.y * 0.5f);
            {
                // Each earlier heading moves this one down by its own height plus its items when
                // unfolded, e.g. heading 1 after an unfolded heading 0 of 3 items: -30-60-300 =
                // -390 with heights 60 and 100.
                if(exist == true) {
                    for(int j = 0; j < index; ++j) {
                        pos += -(titleDispSize_.y);
                        if(titles_[j].IsFold() == false) {
                            pos += -(itemDispSize_.y * titleInfoes_[j].itemNum);
                        }
                    }
                }
            }

            titles_[i].SetDisp(isDisp_ && exist);

            // アイテム情報．
            if(exist == true) {
                titles_[i].SetItemCategory(titleInfoes_[index].itemCateg);
                titles_[i].SetItemSubCategory(titleInfoes_[index].itemSubCateg);
                titles_[i].SetItemNum(titleInfoes_[index].itemNum);
            } else {
                titles_[i].SetItemCategory(string.Empty);
                titles_[i].SetItemSubCategory(string.Empty);
                titles_[i].SetItemNum(0);
            }

            // 表示情報．
            titles_[i].SetDispPos(itemDispBasePos_ + new Vector3(0f, pos, 0f));
            titles_[i].SetDispSize(titleDispSize_);
            titles_[i].SetDispRangeZ(-0.2f);

            titles_[i].Update();

            // A press is consumed here; only foldable headings toggle, and the new fold state
            // changes list height from the next Update.
            if(titles_[i].IsButtonDecide() == true) {
                titles_[i].ResetButton();
                if(titles_[i].IsFoldable() == true) {
                    titles_[i].SetFold(!titles_[i].IsFold());
                    // 音声．
                    SoundManager.Play("KET01");
                }
            }
        }
    }

    void SetupItemDisp()
    {
        if(items_ == null) {
            return;
        }

        // 先頭アイテムの位置．
        int elemIndex = 0;
        int rotateElemIndex = 0;
        int rotateClimpCount = 0;
        bool plus = false;
        {
            // アイテム位置計算．
            int titleIndex = -1;
            float scrollEndPos = -scrollPos_.y;
            // Walks down the unfolded item table spending the scrolled distance on headings and
            // items to find the first item still at least partly on screen; folds are not
            // considered in this walk.
            while(true) {
                // タイトル．
                if(itemInfoes_[elemIndex].titleIndex != titleIndex) {
                    scrollEndPos -= titleDispSize_.y;
                    titleIndex = itemInfoes_[elemIndex].titleIndex;
                }
                // 表示不可の場合．
                if(scrollEndPos <= 0f) {
                    break;
                }

                // アイテムの終端を超えているか．
                if(scrollEndPos >= itemDispSize_.y) {
                    scrollEndPos -= itemDispSize_.y;
                    ++elemIndex;
                } else {
                    break;
                }
            }

            // Once at least TITLE_NUM items are scrolled past, splits the offset into whole pool
            // turns and a remainder.
            if(elemIndex >= TITLE_NUM) {
                rotateElemIndex = (elemIndex - TITLE_NUM) / ITEM_NUM;
                rotateClimpCount = elemIndex - TITLE_NUM - (ITEM_NUM * rotateElemIndex);
                plus = true;
            }
        }
        // 各アイテム．
        for(int i = 0; i < ITEM_NUM; ++i) {
            if(items_[i] == null) {
                continue;
            }

            // アイテムのインデックス．
            int itemIndex = 0;
            {
                var elmIndex = i;
                if(plus == true) {
                    // Example with elemIndex 10: turns 0, remainder 6, so slots 0..6 take ranks
                    // 20..26 and slots 7..19 keep 7..19, covering ranks 7 to 26.
                    elmIndex = i + ITEM_NUM * (rotateElemIndex + (i <= rotateClimpCount ? 1 : 0));
                    if(elmIndex >= itemElemNum_) {
                        // A rank past the end falls back one pool turn to an earlier rank.
                        elmIndex -= ITEM_NUM;
                    }
                }
                itemIndex = elmIndex;
            }

            // アイテムインデックスのアイテムインデックス．
            var currentItemIndex = -1;
            {
                // 不正な値はエラー．
                if(itemIndex >= 0 && itemIndex < itemElemNum_) {
                    // 折りたたまれていないアイテムから数える．
                    int temp = 0;
                    // Converts the rank among unfolded items into an index in itemInfoes_ by
                    // counting only items whose heading is unfolded; no match leaves -1 and hides
                    // the widget.
                    for(int j = 0; j < itemElemNum_; ++j) {
                        // アイテムのタイトルが折りたたまれていないならば．
                        if(titles_[itemInfoes_[j].titleIndex].IsFold() == false) {
                            if(temp == itemIndex) {
                                currentItemIndex = j;
                                break;
                            }
                            ++temp;
                        }
                    }
                }
            }

            // 表示するか．
            var exist = currentItemIndex >= 0 && currentItemIndex < itemElemNum_;
            // 折りたたまれている場合は true．
            var fold = false;
            if(exist == true) {
                fold = titles_[itemInfoes_[currentItemIndex].titleIndex].IsFold();
            }

            // 表示位置計算．
            var pos = 0f;
            if(exist == true) {
                pos = -(itemDispSize_.y * 0.5f);
                // Below all headings up to its own and all unfolded items above it, e.g. heading
                // 1, rank 5, heights 60 and 100: -50-(120+500) = -670.
                pos += -(titleDispSize_.y * (1 + itemInfoes_[currentItemIndex].titleIndex)
                       + itemDispSize_.y * itemIndex);
            }

            // アイテムを表示する．
            items_[i].SetDisp(isDisp_ && exist && !fold);
            items_[i].SetItemID(exist == true
                                ? itemInfoes_[currentItemIndex].itemID
                                : string.Empty);
            items_[i].SetDispPos(itemDispBasePos_ + new Vector3(0f, pos, 0f));
            items_[i].SetDispSize(itemDispSize_);
            items_[i].SetDispRangeZ(-0.2f);

            items_[i].Update();

            if(items_[i].IsButtonDecide() == true) {
                items_[i].ResetButton();
                isDecide_ = true;
                // Stores the index into itemInfoes_, not the slot; the flag stays set until the
                // caller resets it.
                resultItemIndex_ = currentItemIndex;
            }
            if(items_[i].IsIconButtonDecide() == true) {
                items_[i].ResetIconButton();
                isIconButtonDecide_ = true;
                resultItemIndex_ = currentItemIndex;
            }
        }
    }

    public void SetPos(Vector3 pos)
    {
        pos_ = pos;
    }
    public void SetScrollPos(Vector2 scrollPos)
    {
        scrollPos_ = scrollPos;
    }

    public Rect GetScrollLimitRect()
    {
        return scrollLimitRect_;
    }

    /// <summary>
    /// Full screen size in logical units: resolution divided by the resolution ratio.
    /// </summary>
    public static Vector2 GetSuitableDispSize()
    {
        var size = new Vector2();
        var resol = GameConst.GetResolution();
        var resolRatio = GameConst.GetResolutionRatio();
        size.x = resol.x / resolRatio;
        size.y = resol.y / resolRatio;
        return size;
    }

    /// <summary>
    /// Clears pending presses on every heading and item widget.
    /// </summary>
    public void ResetAllButton()
    {
        if(titles_ != null) {
            for(int i = 0; i < TITLE_NUM; ++i) {
                if(titles_[i] != null) {
                    titles_[i].ResetButton();
                }
            }
        }

        if(items_ != null) {
            for(int i = 0; i < ITEM_NUM; ++i) {
                if(items_[i] != null) {
                    items_[i].ResetAllButton();
                }
            }
        }
    }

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

    public int GetResultItemIndex()
    {
        return resultItemIndex_;
    }
    public string GetResultItemID()
    {
        // Out-of-range indexes, including -1 from an empty slot, give null.
        if(itemInfoes_ != null
           && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) {
               return itemInfoes_[resultItemIndex_].itemID;
        }
        return null;
    }
    public EquipmentData GetResultItemEquipmentData()
    {
        if(itemInfoes_ != null
           && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) {
            return itemInfoes_[resultItemIndex_].equip;
        }
        return null;
    }

    /// <summary>
    /// Pass another list to share its scroll-bar window name, or null for a standalone list.
    /// </summary>
    public ItemStockList(ItemStockList shareList)
    {
        Init(shareList);
    }
}

} // namespace Pelrania
