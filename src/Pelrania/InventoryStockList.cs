/*
 * Builds and drives a scrolling list of item rows grouped under category headers, used as a
 * general inventory view, an equipment-change view for one slot, or a consumable-selection view.
 * SetupList turns inventory data into flat header and row lists, marks equipped rows and sorts
 * them. Each Update clamps the scroll, places the scroll bar, then lays out a fixed pool of
 * TITLE_NUM header parts and ITEM_NUM row parts, reusing row parts as the list scrolls. Taps are
 * latched into decide flags and resultItemIndex_, which the caller reads through IsDecide and
 * GetResultItem* and clears with the Reset methods. PreDestroy must be called to release the
 * window control, the parts and the root GameObject.
 */
using UnityEngine;
using System.Collections.Generic;
using solritor;

namespace Pelrania
{

/// <summary>
/// InventoryStockListパーツクラス
/// </summary>
public class InventoryStockList : CommonPartsBase
{
	/// <summary>
	/// Template for the scroll bar window. Init clones it and appends a per-instance serial to the
	/// name, so several lists can each register their own window with UIMng.
	/// </summary>
	static UIWindowBuildInfo[] g_winInfoList = new UIWindowBuildInfo[]
	{
		new UIWindowBuildInfo
		(
			"WinInvSLSB",						// ウインドウ名称
			Vector3.zero,						// ウインドウ座標
			Vector2.zero,						// ウインドウサイズ
			GameConst.CommonScrollBarUvs,		// ウインドウUV
			false,								// デフォルトを使用するか？
			"common/scroll_bar_01",				// テクスチャ名称
			string.Empty						// アトラス名称
		),
	};
	
	/// <summary>
	/// Z depth given to the scroll bar in SetupScrollBarDisp, while rows and headers take their Z
	/// from itemDispBasePos_, set to -17.0 in SetupDispInfo.
	/// </summary>
	const float SCRL_BAR_POS_Z = -17.5f;
	
	/// <summary>
	/// Number of header parts created. Only headers whose index is below this count get a part,
	/// because SetupTitleDisp maps part i straight to header i.
	/// </summary>
	const int TITLE_NUM = 4;
	/// <summary>
	/// Size of the row part pool. Lists longer than this reuse the same parts for later rows as the
	/// list scrolls (see SetupItemDisp).
	/// </summary>
	const int ITEM_NUM = 20;
	/// <summary>
	/// Number of rows that must scroll past the top before SetupItemDisp starts moving parts
	/// forward to later rows.
	/// </summary>
	const int ITEM_ROTATE_WITHHOLD_NUM = TITLE_NUM;
	
	/// <summary>
	/// Fixed at construction. It picks which inventory data SetupList reads, the mode of every
	/// ShopStockItem, whether headers can fold, and whether the banner height is taken out of the
	/// layout.
	/// </summary>
	public enum Mode
	{
		Inventory = 0,	// 所持品
		Equipment,		// 装備品
		Consumable,		// 消費アイテム
		Num
	}
	
	/// <summary>
	/// Per-header data. itemNum counts the rows under the header, including an added empty row, and
	/// SetupTitleDisp uses it for spacing. itemDispNum is the count shown on the header and leaves
	/// the empty row out.
	/// </summary>
	struct TitleInfo
	{
		public string itemCateg;
		public string itemSubCateg;
		public int itemNum;
		public int itemDispNum;
	}
	
	/// <summary>
	/// Per-row data flattened from inventory. titleIndex links the row to titleInfoes_. category,
	/// equipLevel, equipLevelHash, rarity, price, isTwoHanded and essence serve only as sort keys
	/// in SetupItemOrder.
	/// </summary>
	struct ItemInfo
	{
		public string itemID;
		public string itemKey;
		public int itemPossessNum;
		public EquipmentData equip;
		public bool isEquipped;
		public PlayerEquipSlot equipSlot;
		public bool isButtonUse;
		public Vector2 buttonPosRatio;
		public Vector2 buttonSizeRatio;
		public GameConst.CommonButtonType buttonType;
		public string buttonText;
		public int titleIndex;
		
		public int category;
		public int equipLevel;
		public int equipLevelHash;
		public int rarity;
		public int price;
		public bool isTwoHanded;
		public Essence essence;
		
		/// <summary>
		/// A struct constructor must assign every field, so this sets neutral defaults. A
		/// titleIndex outside the header range marks the row as belonging to no header, and layout
		/// then counts it as always visible.
		/// </summary>
		public ItemInfo(string _itemID)
		{
			itemID = _itemID;
			itemKey = string.Empty;
			itemPossessNum = 0;
			equip = null;
			isEquipped = false;
			equipSlot = PlayerEquipSlot.Body;
			isButtonUse = false;
			buttonPosRatio = Vector2.zero;
			buttonSizeRatio = Vector2.zero;
			buttonType = GameConst.CommonButtonType.Affirmative;
			buttonText = string.Empty;
			titleIndex = -1;
			category = 0;
			equipLevel = 0;
			equipLevelHash = 0;
			rarity = 0;
			price = 0;
			isTwoHanded = false;
			essence = Essence.None;
		}
	}
	
	/// <summary>
	/// Wraps the root GameObject that parents the scroll bar and every part. SetupDisp moves it to
	/// pos_.
	/// </summary>
	DispObject dispObj_;
	
	ShopStockTitle[] titles_;
	ShopStockItem[] items_;
	
	TextTagParser parser_;
	
	/// <summary>
	/// Header and row lists rebuilt by SetupList. Rows are sorted, so their indices change on each
	/// rebuild.
	/// </summary>
	List<TitleInfo> titleInfoes_;
	List<ItemInfo> itemInfoes_;
	
	Mode mode_;
	
	PlayerEquipSlot equipSlot_;
	
	Vector3 pos_;
	/// <summary>
	/// Scroll offset in layout units. Every Update clamps it into scrollLimitRect_, so an
	/// out-of-range value from SetScrollPos is corrected on the next frame.
	/// </summary>
	Vector2 scrollPos_;
	/// <summary>
	/// yMin is zero or negative and marks the furthest allowed scroll. The other edges stay zero,
	/// which pins horizontal scroll to 0.
	/// </summary>
	Rect scrollLimitRect_;
	
	/// <summary>
	/// Row and header counts cached at the end of SetupList. All layout loops use these counts, not
	/// the list lengths.
	/// </summary>
	int titleElemNum_;
	int itemElemNum_;
	
	Vector2 titleDispSize_;
	Vector3 itemDispBasePos_;
	Vector2 itemDispSize_;
	
	/// <summary>
	/// Static counter shared by all instances, giving each scroll bar window a unique name. It is
	/// only ever incremented.
	/// </summary>
	static int totalIndex_ = 0;
	string winModifiedName_;
	UIWindowCtrl scrCtrl_;
	
	/// <summary>
	/// Latched by SetupItemDisp when a row, icon or add button fires. Each stays true until its
	/// matching Reset method is called.
	/// </summary>
	bool isDecide_;
	bool isIconButtonDecide_;
	bool isAddButtonDecide_;
	
	/// <summary>
	/// Index into the sorted itemInfoes_, set by whichever button fired last in the frame. It is -1
	/// when the tapped part maps to no row.
	/// </summary>
	int resultItemIndex_;
	
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public InventoryStockList(Mode mode)
	{
		Init(mode);
	}
	
	/// <summary>
	/// 解放前処理
	/// </summary>
	public void PreDestroy()
	{
		// The owner must call this, because Term destroys the root GameObject and removes the
		// scroll bar window from UIMng.
		Term();
	}

	/// <summary>
	/// 更新
	/// </summary>
	public void Update()
	{
		// SetupDispInfo must run first: it clamps the scroll and computes itemDispBasePos_ and the
		// part sizes that the later steps use to place things.
		SetupDispInfo();
		SetupDisp();
		SetupScrollBarDisp();
		SetupTitleDisp();
		SetupItemDisp();
	}
	
	/// <summary>
	/// 操作可／不可を設定
	/// </summary>
	public void SetUIEnable(bool isUIEnable)
	{
		if (scrCtrl_ != null) scrCtrl_.SetEnable(isUIEnable);
		// The null checks let these broadcast methods be called safely after Term has cleared the
		// arrays.
		if (titles_ != null) for (int i = 0; i < TITLE_NUM; i++) if (titles_[i] != null) titles_[i].SetUIEnable(isUIEnable);
		if (items_ != null) for (int i = 0; i < ITEM_NUM; i++) if (items_[i] != null) items_[i].SetUIEnable(isUIEnable);
	}
	
	/// <summary>
	/// 表示／非表示を設定
	/// </summary>
	public override void SetDisp(bool isDisp)
	{
		SetDisp(isDisp, false);
	}
	
	/// <summary>
	/// 表示／非表示を設定（即時反映）
	/// </summary>
	public override void SetDisp(bool isDisp, bool isImmediately)
	{
		// isDisp_ comes from CommonPartsBase. The layout methods also read it every Update, so
		// parts hidden here stay hidden.
		isDisp_ = isDisp;
		
		if (scrCtrl_ != null) scrCtrl_.SetDisp(isDisp_, isImmediately);
		if (titles_ != null) for (int i = 0; i < TITLE_NUM; i++) if (titles_[i] != null) titles_[i].SetDisp(isDisp_, isImmediately);
		if (items_ != null) for (int i = 0; i < ITEM_NUM; i++) if (items_[i] != null) items_[i].SetDisp(isDisp_, isImmediately);
	}
	
	/// <summary>
	/// 更新を設定
	/// </summary>
	public void SetRefresh(bool isRefresh)
	{
		// Forwards the refresh flag to every header and row part. SetupList calls this with true
		// after rebuilding.
		if (titles_ != null) for (int i = 0; i < TITLE_NUM; i++) if (titles_[i] != null) titles_[i].SetRefresh(isRefresh);
		if (items_ != null) for (int i = 0; i < ITEM_NUM; i++) if (items_[i] != null) items_[i].SetRefresh(isRefresh);
	}
	
	/// <summary>
	/// 座標を設定
	/// </summary>
	public void SetPos(Vector3 pos)
	{
		// Takes effect on the next Update, when SetupDisp writes it to the root transform.
		pos_ = pos;
	}
	
	/// <summary>
	/// スクロール位置を設定
	/// </summary>
	public void SetScrollPos(Vector2 scrollPos)
	{
		scrollPos_ = scrollPos;
	}
	
	/// <summary>
	/// スクロール制限位置を取得
	/// </summary>
	public Rect GetScrollLimitRect()
	{
		// Valid only after an Update, since SetupDispInfo recomputes it each frame from the
		// current fold states.
		return scrollLimitRect_;
	}
	
	/// <summary>
	/// 最適な表示サイズを取得
	/// </summary>
	new public static Vector2 GetSuitableDispSize()
	{
		// Full screen size in layout units: for example, a resolution of 1080x1920 with ratio 1.5
		// gives 720x1280. The `new` modifier hides the base class's static method of the same
		// name.
		Vector2 ret = Vector2.zero;
		
		Vector2 resolution = GameConst.GetResolution();
		float reso_ratio = GameConst.GetResolutionRatio();
		ret.x = resolution.x / reso_ratio;
		ret.y = resolution.y / reso_ratio;
		
		return ret;
	}
	
	/// <summary>
	/// 装備箇所を設定
	/// </summary>
	public void SetEquipSlot(PlayerEquipSlot equipSlot)
	{
		// SetupList reads this in Equipment mode to choose the slot's items, and SetupItemDisp
		// uses it for grey-out. A change shows in the list only after SetupList runs again.
		equipSlot_ = equipSlot;
	}
	
	/// <summary>
	/// 装備箇所を取得
	/// </summary>
	public PlayerEquipSlot GetEquipSlot()
	{
		return equipSlot_;
	}
	
	/// <summary>
	/// リストを構築
	/// </summary>
	public void SetupList()
	{
		// Both lists are dropped first, so any mode that builds nothing leaves them null.
		titleInfoes_ = null;
		itemInfoes_ = null;
		
		InventoryData inventoryData = InventoryData.Inventory;
		switch (mode_)
		{
		case Mode.Inventory:
		// Any unknown mode is handled as Inventory.
		default:
			{
				itemInfoes_ = new List<ItemInfo>();
				titleInfoes_ = new List<TitleInfo>();
				
				AddItemAndTitleInfoForEquipments(
					EquipmentItemData.GetCategoryName(),
					inventoryData.GetEquipmentCategorizedData(),
					false
				);
				AddItemAndTitleInfoForStackables(
					ConsumableItemData.GetCategoryName(),
					inventoryData.GetConsumableCategorizedData(),
					false
				);
				AddItemAndTitleInfoForStackables(
					IngredientItemData.GetCategoryName(),
					inventoryData.GetIngredientCategorizedData(),
					false
				);
				
				// ボタンを配置
				{
					// Appends an add-slot button row with titleIndex equal to the header count.
					// That index lies past every header, so the row sorts last and is always
					// counted as visible.
					ItemInfo itemInfoButton = new ItemInfo(string.Empty);
					itemInfoButton.isButtonUse = true;
					itemInfoButton.buttonPosRatio = Vector2.zero;
					itemInfoButton.buttonSizeRatio = new Vector2(0.5f, 0.46f);
					itemInfoButton.buttonType = GameConst.CommonButtonType.Important;
					// Preset slots 0 and 1 of the parser are filled before the text object is
					// parsed into the button label.
					parser_.SetPresetText(0, 5.ToString());
					parser_.SetPresetText(1, 100.ToString());
					itemInfoButton.buttonText = parser_.ParseText(TextMng.GetTextObj("MES_Inventory_Item_AddSlot").GetDispText(0));
					itemInfoButton.titleIndex = titleInfoes_.Count;
					itemInfoes_.Add(itemInfoButton);
				}
				
				itemElemNum_ = itemInfoes_.Count;
				titleElemNum_ = titleInfoes_.Count;
			}
			break;
		case Mode.Equipment:
			{
				itemInfoes_ = new List<ItemInfo>();
				titleInfoes_ = new List<TitleInfo>();
				
				// true adds an empty-ID row to each header. With category 0 it sorts ahead of
				// weapon, shield and armor rows.
				AddItemAndTitleInfoForEquipments(
					EquipmentItemData.GetCategoryName(),
					inventoryData.GetSlotEquipmentCategorizedData(equipSlot_),
					true
				);
				
				itemElemNum_ = itemInfoes_.Count;
				titleElemNum_ = titleInfoes_.Count;
			}
			break;
		case Mode.Consumable:
			{
				itemInfoes_ = new List<ItemInfo>();
				titleInfoes_ = new List<TitleInfo>();
				
				AddItemAndTitleInfoForStackables(
					ConsumableItemData.GetCategoryName(),
					inventoryData.GetConsumableCategorizedData(),
					true
				);
				
				itemElemNum_ = itemInfoes_.Count;
				titleElemNum_ = titleInfoes_.Count;
			}
			break;
		}
		
		// Equipped flags are set before the sort, because the sort moves rows and the flag loop
		// walks indices. The sort does not use isEquipped.
		SetupItemEquippedFlags();
		SetupItemOrder();
		
		// Asks every part to refresh, because the rows it shows may now differ.
		SetRefresh(true);
	}
	
	/// <summary>
		/// ボタン状態をリセット
	/// </summary>
	public void ResetAllButton()
	{
		// Clears pending button states on every header and row part.
		if (titles_ != null) for (int i = 0; i < TITLE_NUM; i++) if (titles_[i] != null) titles_[i].ResetButton();
		if (items_ != null) for (int i = 0; i < ITEM_NUM; i++) if (items_[i] != null) items_[i].ResetAllButton();
	}
	
	/// <summary>
		/// 決定判定
	/// </summary>
	public bool IsDecide()
	{
		return isDecide_;
	}
	
	/// <summary>
	/// 決定フラグをリセット
	/// </summary>
	public void ResetDecide()
	{
		isDecide_ = false;
	}
	
	/// <summary>
		/// アイコンボタン決定判定
	/// </summary>
	public bool IsIconButtonDecide()
	{
		return isIconButtonDecide_;
	}
	
	/// <summary>
		/// アイコンボタン決定判定フラグをリセット
	/// </summary>
	public void ResetIconButtonDecide()
	{
		isIconButtonDecide_ = false;
	}
	
	/// <summary>
		/// 追加ボタン決定判定
	/// </summary>
	public bool IsAddButtonDecide()
	{
		return isAddButtonDecide_;
	}
	
	/// <summary>
		/// 追加ボタン決定判定フラグをリセット
	/// </summary>
	public void ResetAddButtonDecide()
	{
		isAddButtonDecide_ = false;
	}
	
	/// <summary>
		/// 決定アイテム番号を取得
		/// ※IsDecideの情報
	/// </summary>
	public int GetResultItemIndex()
	{
		// Meaningful only after one of the decide flags is set. Otherwise it still holds the value
		// from Init or from the last tap.
		return resultItemIndex_;
	}
	
	/// <summary>
		/// 決定アイテムIDを取得
		/// ※IsDecideの情報
	/// </summary>
	public string GetResultItemID()
	{
		// The bounds check returns null when the index is -1 or when a later SetupList made the
		// list shorter.
		if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) return itemInfoes_[resultItemIndex_].itemID;
		return null;
	}
	
	/// <summary>
		/// 決定アイテムキーを取得
		/// ※IsDecideの情報
	/// </summary>
	public string GetResultItemKey()
	{
		if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) return itemInfoes_[resultItemIndex_].itemKey;
		return null;
	}
	
	/// <summary>
		/// 決定した装備データを取得
		/// ※IsDecideの情報
	/// </summary>
	public EquipmentData GetResultEquipmentData()
	{
		if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_) return itemInfoes_[resultItemIndex_].equip;
		return null;
	}
	
	/// <summary>
	/// 初期化
	/// </summary>
	void Init(Mode mode)
	{
		// Post-increment, so the first instance gets serial 0.
		int serialNum = totalIndex_++;
		
		mode_ = mode;
		
		equipSlot_ = PlayerEquipSlot.Body;
		
		dispObj_ = new DispObject();
		solritor.Debug.Assert(dispObj_ != null);
		GameObject gameObj = new GameObject("InventoryStockList_");
		solritor.Debug.Assert(gameObj != null);
		dispObj_.SetGameObject(gameObj);
		dispObj_.SetTransform(gameObj.transform);
		
		// For example, the third instance created gets its base name with "_2" appended.
		winModifiedName_ = g_winInfoList[0].name_ + "_" + serialNum;
		// The template is cloned so the shared static entry keeps its original name.
		UIWindowBuildInfo buildInfo = g_winInfoList[0].Clone();
		buildInfo.name_ = winModifiedName_;
		UIMng.GetInstance().AddWindow(buildInfo);
		// Looks up the window just registered, by its unique name. If the lookup finds nothing,
		// the list has no scroll bar, and every later use checks for null.
		scrCtrl_ = (UIWindowCtrl)UIMng.GetInstance().SearchControlByName(winModifiedName_);
		if (scrCtrl_ != null) scrCtrl_.SetParentGameObject(gameObj);
		
		titles_ = new ShopStockTitle[TITLE_NUM];
		solritor.Debug.Assert(titles_ != null);
		for (int i = 0; i < TITLE_NUM; i++)
		{
			// Each header part is built with its index and the root object. The first part gets
			// null, and each later part gets the first part.
			titles_[i] = new ShopStockTitle(i, gameObj, (i == 0) ? null : titles_[0]);
			solritor.Debug.Assert(titles_[i] != null);
			
			titles_[i].SetMode(ShopStockTitle.Mode.Item);
			// Headers can be folded only in Inventory mode.
			if (mode_ == Mode.Equipment || mode_ == Mode.Consumable)
			{
				// 折畳み不可
				titles_[i].SetFoldable(false);
			}
		}
		
		items_ = new ShopStockItem[ITEM_NUM];
		solritor.Debug.Assert(items_ != null);
		for (int i = 0; i < ITEM_NUM; i++)
		{
			items_[i] = new ShopStockItem(i, gameObj, (i == 0) ? null : items_[0]);
			solritor.Debug.Assert(items_[i] != null);
			
			// Each row part's mode follows the list mode, with Inventory as the fallback.
			if (mode_ == Mode.Equipment)
			{
				items_[i].SetMode(ShopStockItem.Mode.Player_EquipChange);
			}
			else if (mode_ == Mode.Consumable)
			{
				items_[i].SetMode(ShopStockItem.Mode.Party_ConsumableSelect);
			}
			else // (mode_ == Mode.Inventory) or else
			{
				items_[i].SetMode(ShopStockItem.Mode.Inventory);
			}
		}
		
		// The parser must exist before SetupList, which uses it to build the button label in
		// Inventory mode.
		CreateTagParser();
		
		// The list is built before the layout fields below are reset. SetupList does not read
		// those fields.
		SetupList();
		
		isDisp_ = true;
		pos_ = Vector3.zero;
		scrollPos_ = Vector2.zero;
		scrollLimitRect_ = Rect.MinMaxRect(0.0f, 0.0f, 0.0f, 0.0f);
		titleDispSize_ = Vector2.zero;
		itemDispBasePos_ = Vector3.zero;;
		itemDispSize_ = Vector2.zero;
		
		isDecide_ = false;
		isIconButtonDecide_ = false;
		isAddButtonDecide_ = false;
		// Starts at 0, not -1, so GetResultItem* called before any tap returns the first row's
		// data when the list is not empty.
		resultItemIndex_ = 0;
	}
	
	/// <summary>
	/// 終了
	/// </summary>
	void Term()
	{
		// Term releases the parser, then the row and header parts, then the scroll bar, and last
		// the root object that parents them.
		DestroyTagParser();
		
		itemInfoes_ = null;
		if (items_ != null)
		{
			for (int i = 0; i < ITEM_NUM; i++)
			{
				if (items_[i] != null)
				{
					// Each part is released before its slot is cleared, so a second Term finds
					// nothing to release.
					items_[i].PreDestroy(); items_[i] = null;
				}
			}
			items_ = null;
		}
		titleInfoes_ = null;
		if (titles_ != null)
		{
			for (int i = 0; i < TITLE_NUM; i++)
			{
				if (titles_[i] != null)
				{
					titles_[i].PreDestroy(); titles_[i] = null;
				}
			}
			titles_ = null;
		}
		
		// スクロールバーの削除
		if (scrCtrl_ != null) scrCtrl_.SetParentGameObject(null);
		// Detached first, then deleted through UIMng and cleared, so a repeated Term skips it.
		if (scrCtrl_ != null) {	UIMng.GetInstance().DeleteControl(scrCtrl_); scrCtrl_ = null; }
		
		if (dispObj_ != null)
		{
			// 親を消すと子も消える可能性が高いので後に削除しなければならない
			GameObject obj = dispObj_.GetGameObject();
			if (obj != null)
			{
				// Object.Destroy is deferred to the end of the frame, and the reference is cleared
				// right away.
				UnityEngine.Object.Destroy(obj);
				dispObj_.SetGameObject(null);
			}
			
			dispObj_ = null;
		}
	}
	
	/// <summary>
	/// タイトル・アイテム情報の追加（消費アイテム用）
	/// </summary>
	void AddItemAndTitleInfoForStackables(string categoryName, Dictionary<string, List<KeyValuePair<string, int>>> categorizedData, bool isAddEmptyItem)
	{
		// Adds one header per dictionary entry, in enumeration order. The sort keys titleIndex
		// first, so headers keep this order.
		foreach(KeyValuePair<string, List<KeyValuePair<string, int>>> pair in categorizedData)
		{
			TitleInfo titleInfo;
			titleInfo = new TitleInfo();
			titleInfo.itemCateg = categoryName;
			titleInfo.itemSubCateg = pair.Key;
			titleInfo.itemNum = pair.Value.Count;
			// itemNum and itemDispNum start equal. Only itemNum grows when an empty row is added.
			titleInfo.itemDispNum = pair.Value.Count;
			titleInfoes_.Add(titleInfo);
			
			if (isAddEmptyItem == true)
			{
				ItemInfo itemInfoEmpty = new ItemInfo(string.Empty);
				itemInfoEmpty.itemPossessNum = 0;
				itemInfoEmpty.isEquipped = false;
				itemInfoEmpty.equipSlot = PlayerEquipSlot.Body;
				// Count - 1 is the index of the header added just above.
				itemInfoEmpty.titleIndex = titleInfoes_.Count - 1;
				itemInfoes_.Add(itemInfoEmpty);
				
				// TitleInfo is a struct, so the list indexer returns a copy. The copy is changed
				// and written back, or the increment would be lost.
				titleInfo = titleInfoes_[titleInfoes_.Count - 1];
				titleInfo.itemNum += 1;
				titleInfoes_[titleInfoes_.Count - 1] = titleInfo;
			}
			
			foreach (KeyValuePair<string, int> subPair in pair.Value)
			{
				ItemInfo itemInfoConsumable = new ItemInfo(subPair.Key);
				itemInfoConsumable.itemPossessNum = subPair.Value;
				itemInfoConsumable.isEquipped = false;
				itemInfoConsumable.equipSlot = PlayerEquipSlot.Body;
				itemInfoConsumable.titleIndex = titleInfoes_.Count - 1;
				// Rarity and price come from whichever table accepts the ID. An ID that neither
				// table accepts keeps 0 for both.
				if (ConsumableItemData.IsValidID(itemInfoConsumable.itemID))
				{
					ConsumableItemData data = DataLoader.GetData<ConsumableItemData>(itemInfoConsumable.itemID);
					itemInfoConsumable.rarity = data.Rarity;
					itemInfoConsumable.price = data.Price;
				}
				else if (IngredientItemData.IsValidID(itemInfoConsumable.itemID))
				{
					IngredientItemData data = DataLoader.GetData<IngredientItemData>(itemInfoConsumable.itemID);
					itemInfoConsumable.rarity = data.Rarity;
					itemInfoConsumable.price = data.Price;
				}
				itemInfoes_.Add(itemInfoConsumable);
			}
		}
	}
	
	/// <summary>
	/// タイトル・アイテム情報の追加（装備アイテム用）
	/// </summary>
	void AddItemAndTitleInfoForEquipments(string categoryName, Dictionary<string, List<EquipmentData>> categorizedData, bool isAddEmptyItem)
	{
		// May be null. Then equipLevel stays 0 for every row, and those rows sort as having no
		// level limit.
		PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
		
		foreach(KeyValuePair<string, List<EquipmentData>> pair in categorizedData)
		{
			TitleInfo titleInfo;
			titleInfo = new TitleInfo();
			titleInfo.itemCateg = categoryName;
			titleInfo.itemSubCateg = pair.Key;
			titleInfo.itemNum = pair.Value.Count;
			titleInfo.itemDispNum = pair.Value.Count;
			titleInfoes_.Add(titleInfo);
			
			if (isAddEmptyItem == true)
			{
				ItemInfo itemInfoEmpty = new ItemInfo(string.Empty);
				itemInfoEmpty.itemPossessNum = 0;
				itemInfoEmpty.equip = null;
				itemInfoEmpty.isEquipped = false;
				itemInfoEmpty.equipSlot = PlayerEquipSlot.Body;
				itemInfoEmpty.titleIndex = titleInfoes_.Count - 1;
				itemInfoes_.Add(itemInfoEmpty);
				
				titleInfo = titleInfoes_[titleInfoes_.Count - 1];
				titleInfo.itemNum += 1;
				titleInfoes_[titleInfoes_.Count - 1] = titleInfo;
			}
			
			foreach (EquipmentData equipData in pair.Value)
			{
				ItemInfo itemInfoEquip = new ItemInfo(equipData.EquipmentID);
				itemInfoEquip.itemKey = equipData.EquipmentKey;
				itemInfoEquip.itemPossessNum = 1;
				itemInfoEquip.equip = equipData;
				itemInfoEquip.isEquipped = false;
				itemInfoEquip.equipSlot = PlayerEquipSlot.Body;
				itemInfoEquip.titleIndex = titleInfoes_.Count - 1;
				// Maps weapon, shield and armor to 1, 2 and 3 as a sort key. Anything else stays 0
				// and sorts first.
				if (EquipmentData.IsWeapon(itemInfoEquip.itemID))
				{
					itemInfoEquip.category = 1;
				}
				else if (EquipmentData.IsShield(itemInfoEquip.itemID))
				{
					itemInfoEquip.category = 2;
				}
				else if (EquipmentData.IsArmor(itemInfoEquip.itemID))
				{
					itemInfoEquip.category = 3;
				}
				
				if (myPlayer != null) { itemInfoEquip.equipLevel = equipData.GetLevelReq(myPlayer.Job); }
				itemInfoEquip.equipLevelHash = 0;
				// Packs each job's level requirement into one byte, with earlier jobs in the
				// higher bytes. For example, requirements 5 and 20 for two jobs give (5 << 8) | 20
				// = 1300.
				foreach (PlayerJob job in System.Enum.GetValues(typeof(PlayerJob)))
				{
					itemInfoEquip.equipLevelHash <<= 8;
					itemInfoEquip.equipLevelHash |= (equipData.GetLevelReq(job) & 0xFF);
				}
				
				itemInfoEquip.rarity = equipData.Rarity;
				itemInfoEquip.price = equipData.Price;
				itemInfoEquip.isTwoHanded = equipData.TwoHanded;
				itemInfoEquip.essence = equipData.Essence;
				itemInfoes_.Add(itemInfoEquip);
			}
		}
	}
	
	/// <summary>
	/// 装備状態フラグ更新
	/// </summary>
	void SetupItemEquippedFlags()
	{
		InventoryData inventoryData = InventoryData.Inventory;
		
		for (int itemIndex = 0; itemIndex < itemElemNum_; itemIndex++)
		{
			ItemInfo itemInfo = itemInfoes_[itemIndex];
			// Rows without an ID or a key cannot match an equipped entry, so they are skipped.
			// This covers empty rows, the button row and stackables.
			if (string.IsNullOrEmpty(itemInfo.itemID)) continue;
			if (string.IsNullOrEmpty(itemInfo.itemKey)) continue;
			foreach (KeyValuePair<string, EquipmentData> equipPair in inventoryData.EquippedEquipmentItems)
			{
				EquipmentData equipData = equipPair.Value;
				if (string.IsNullOrEmpty(equipPair.Key)) continue;
				if (equipData == null) continue;
				if (string.IsNullOrEmpty(equipData.EquipmentID)) continue;
				// A match needs both the equipment ID and the inventory key. The key tells apart
				// several copies of the same equipment.
				if (equipData.EquipmentID == itemInfo.itemID && equipPair.Key == itemInfo.itemKey)
				{
					itemInfo.isEquipped = true;
					// If the key has no slot entry, equipSlot keeps the Body default from the row
					// builder.
					if (inventoryData.EquippedEquipmentSlots.ContainsKey(itemInfo.itemKey))
					{
						itemInfo.equipSlot = inventoryData.EquippedEquipmentSlots[itemInfo.itemKey];
					}
					// The changed struct copy is written back to the list. The break stops the
					// search after the first match.
					itemInfoes_[itemIndex] = itemInfo;
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// アイテムの順番を整理
	/// </summary>
	void SetupItemOrder()
	{
		// List.Sort is not stable, but the last keys separate most rows. Rows equal on every key
		// may swap places between rebuilds.
		itemInfoes_.Sort((ItemInfo info1, ItemInfo info2) =>
		{
			int ret;
			// タイトル毎に
			ret = (info1.titleIndex - info2.titleIndex);
			if (ret != 0) return ret;
			// この項目はあらかじめintに変換しています。
			// 武器防具アイテム毎に
			ret = (info1.category - info2.category);
			if (ret != 0) return ret;
			// レベル制限がかかっているものを後に
			ret = ((info1.equipLevel > 0) ? 0 : 1) - ((info2.equipLevel > 0) ? 0 : 1);
			if (ret != 0) return ret;
			// レベル制限値の小さい順に
			ret = (info1.equipLevel - info2.equipLevel);
			if (ret != 0) return ret;
			// より上位の職業が有効になる順（より下位の職業が有効になる順）に
			ret = (info1.equipLevelHash - info2.equipLevelHash);
			if (ret != 0) return ret;
			// レアリティの低い順に
			ret = (info1.rarity - info2.rarity);
			if (ret != 0) return ret;
			// 値段の安い順に
			ret = (info1.price - info2.price);
			if (ret != 0) return ret;
			// 両手武器は後に表示
			ret = ((info1.isTwoHanded == true) ? 1 : 0) - ((info2.isTwoHanded == true) ? 1 : 0);
			if (ret != 0) return ret;
			// 光→闇→無印
			ret = ((int)(info1.essence) - (int)(info2.essence));
			if (ret != 0) return ret;
			// 昇順に
			ret = string.Compare(info1.itemID, info2.itemID, System.StringComparison.OrdinalIgnoreCase);
			if (ret != 0) return ret;
			// 降順に
			ret = (info2.itemPossessNum - info1.itemPossessNum);
			if (ret != 0) return ret;
			return 0;
		});
	}
	
	/// <summary>
	/// 表示情報の設定
	/// </summary>
	void SetupDispInfo()
	{
		Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
		Vector2 tabSize = HomeTab.GetSuitableDispSize();
		Vector2 bannerSize = InventoryBanner.GetSuitableDispSize();
		
		titleDispSize_ = ShopStockTitle.GetSuitableDispSize();
		itemDispSize_ = ShopStockItem.GetSuitableDispSize();
		// Rows start below the nav bar from a fixed top y of 400. In Inventory mode they also
		// start below the banner.
		itemDispBasePos_ = new Vector3(0.0f, 400.0f + (-naviBarSize.y), -17.0f);
		if (mode_ == Mode.Inventory)
		{
			itemDispBasePos_.y += (-bannerSize.y);
		}
		
		Vector2 resolution = GameConst.GetResolution();
		float reso_ratio = GameConst.GetResolutionRatio();
		// Visible list height in layout units. For example, a screen height of 1280 with a nav bar
		// of 100 and tabs of 80 gives 1100, less the banner in Inventory mode.
		float clipSizeY = resolution.y * (1.0f / reso_ratio) - (naviBarSize.y+  tabSize.y);
		if (mode_ == Mode.Inventory)
		{
			clipSizeY -= bannerSize.y;
		}
		
		// 高さを算出（計算結果を代入）
		float itemRowsHeight = 0.0f;
		// Every header's height is counted. Rows count only when their header is not folded, and
		// rows without a valid header always count.
		itemRowsHeight += titleDispSize_.y * titleElemNum_;
		if (titles_ != null && titleInfoes_ != null && itemInfoes_ != null)
		{
			int dispItemNum = 0;
			for (int itemIndex = 0; itemIndex < itemElemNum_; itemIndex++)
			{
				if (itemInfoes_[itemIndex].titleIndex >= 0 && itemInfoes_[itemIndex].titleIndex < titleElemNum_)
				{
					if (titles_[itemInfoes_[itemIndex].titleIndex] != null
						&& titles_[itemInfoes_[itemIndex].titleIndex].IsFold() == false)
					{
						dispItemNum++;
					}
				}
				else
				{
					dispItemNum++;
				}
			}
			itemRowsHeight += itemDispSize_.y * dispItemNum;
		}
		else
		{
			itemRowsHeight += itemDispSize_.y * itemElemNum_;
		}
		
		// yMin is the visible height minus the content height. For example, 1100 - 1500 = -400.
		// Content that fits gives a positive value, which is clamped to 0, so no scrolling.
		scrollLimitRect_ = Rect.MinMaxRect(0.0f, (clipSizeY - itemRowsHeight), 0.0f, 0.0f);
		if (scrollLimitRect_.yMin > 0.0f) scrollLimitRect_.yMin = 0.0f;
		
		if (scrollPos_.x < scrollLimitRect_.xMin) scrollPos_.x = scrollLimitRect_.xMin;
		else if (scrollPos_.x > scrollLimitRect_.xMax) scrollPos_.x = scrollLimitRect_.xMax;
		if (scrollPos_.y < scrollLimitRect_.yMin) scrollPos_.y = scrollLimitRect_.yMin;
		else if (scrollPos_.y > scrollLimitRect_.yMax) scrollPos_.y = scrollLimitRect_.yMax;
		
		// scrollPos_.y lies in [yMin, 0]. For example, -400 raises the base position by 400 and
		// moves the rows up.
		itemDispBasePos_.x += (-scrollPos_.x);
		itemDispBasePos_.y += (-scrollPos_.y);
	}
	
	/// <summary>
	/// 表示設定
	/// </summary>
	void SetupDisp()
	{
		// Only the root's position is written here. Showing and hiding is handled per part in the
		// other layout steps.
		if (dispObj_ == null) return;
		
		if (isDisp_)
		{
			Transform trans = dispObj_.GetTransform();
			trans.localPosition = pos_;
		}
	}
	
	/// <summary>
	/// スクロールバー設定
	/// </summary>
	void SetupScrollBarDisp()
	{
		UIWindowCtrl scrCtrl = scrCtrl_;
		if (scrCtrl == null) return;
		
		// The bar shows only when the content is taller than the viewport. This also keeps yMin
		// below zero, so the divisions below are never by zero.
		bool isDisp = isDisp_ && (scrollLimitRect_.yMin < 0.0f);
		
		// The bar stays enabled every frame even when hidden. SetUIEnable changes to it last only
		// until the next Update.
		scrCtrl.SetEnable(true);
		scrCtrl.SetDisp(isDisp);
		if (isDisp == true)
		{
			Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 tabSize = HomeTab.GetSuitableDispSize();
			Vector2 bannerSize = InventoryBanner.GetSuitableDispSize();
			
			Vector2 resolution = GameConst.GetResolution();
			float reso_ratio = GameConst.GetResolutionRatio();
			float dpi_ratio = GameConst.GetDpiRatio();
			
			// A 4-unit margin, scaled by resolution and DPI, above and below the bar's track.
			float marginSize = 4.0f * (1.0f / reso_ratio) * dpi_ratio;
			float clipSizeY = resolution.y * (1.0f / reso_ratio) - (naviBarSize.y + tabSize.y + marginSize * 2.0f);
			if (mode_ == Mode.Inventory)
			{
				clipSizeY -= bannerSize.y;
			}
			
			// The fraction scrolled (scrollPos_.y / yMin, from 0 to 1) times the thumb's travel,
			// which is clipSizeY minus the thumb height. For example, clip 1000 and yMin -1000
			// give a thumb of 500, so full scroll gives 500.
			float totalPosY = clipSizeY * (scrollPos_.y / scrollLimitRect_.yMin) * (-scrollLimitRect_.yMin / (clipSizeY - scrollLimitRect_.yMin));
			
			Vector3 scrlPos;
			Vector2 scrlSize;
			scrlSize.x = (12.0f * (1.0f / reso_ratio) * dpi_ratio);
			// The thumb height is in proportion to the visible part of the content: clip * clip /
			// (clip + hidden length).
			scrlSize.y = clipSizeY * clipSizeY / (clipSizeY - scrollLimitRect_.yMin);
			// Places the bar against the right screen edge, inset by half its width plus the
			// margin.
			scrlPos.x = (resolution.x * 0.5f * (1.0f / reso_ratio)) - (scrlSize.x * 0.5f + marginSize);
			scrlPos.y = 400.0f + (-(naviBarSize.y + marginSize + totalPosY)) - scrlSize.y * 0.5f;
			if (mode_ == Mode.Inventory)
			{
				scrlPos.y += (-bannerSize.y);
			}
			scrlPos.z = SCRL_BAR_POS_Z;
			// The control is scaled by 0.625, so the size is divided by the same factor to keep
			// the on-screen size.
			Vector3 scrlScale = new Vector3(0.625f, 0.625f, 1.0f);
			scrlSize.x /= 0.625f;
			scrlSize.y /= 0.625f;
			
			scrCtrl.SetPos(scrlPos);
			scrCtrl.SetScale(scrlScale);
			scrCtrl.SetSize(scrlSize);
		}
		
		return;
	}
	
	/// <summary>
	/// 表示設定（アイテム項目）
	/// </summary>
	void SetupTitleDisp()
	{
		if (titles_ != null) for (int i = 0; i < TITLE_NUM; i++)
		{
			if (titles_[i] != null)
			{
				// Header parts are never moved forward like row parts, so part i always shows
				// header i.
				int titleIndex = i;
				
				// 表示設定
				bool isTitleDisp = (titleIndex >= 0 && titleIndex < titleElemNum_);
				bool isDisp = isDisp_ && isTitleDisp;
				titles_[i].SetDisp(isDisp);
				
				// 座標設定
				if (isDisp == true)
				{
					// Starts at half a header height. Each earlier header then adds its own
					// height, plus the height of its itemNum rows when it is not folded.
					float offsetY = -(titleDispSize_.y * 0.5f);
					if (isTitleDisp == true)
					{
						for (int j = 0; j < titleIndex; j++)
						{
							offsetY += (-titleDispSize_.y);
							if (titles_[j].IsFold() == false)
							{
								offsetY += (-(itemDispSize_.y * titleInfoes_[j].itemNum));
							}
						}
					}
					
					if (isTitleDisp == true)
					{
						// タイトル項目
						titles_[i].SetItemCategory(titleInfoes_[titleIndex].itemCateg);
						titles_[i].SetItemSubCategory(titleInfoes_[titleIndex].itemSubCateg);
						titles_[i].SetItemNum(titleInfoes_[titleIndex].itemDispNum);
					}
					else
					{
						// タイトル項目
						titles_[i].SetItemCategory(string.Empty);
						titles_[i].SetItemSubCategory(string.Empty);
						titles_[i].SetItemNum(0);
					}
					
					titles_[i].SetDispPos(itemDispBasePos_ + new Vector3(0.0f, offsetY, 0.0f));
					titles_[i].SetDispSize(titleDispSize_);
					titles_[i].SetDispRangeZ(-0.2f); // for Button Check
				}
				
				// 更新
				titles_[i].Update();
				
				// 操作確認
				if (titles_[i].IsButtonDecide() == true)
				{
					// The button is reset before the fold is toggled, so one tap toggles only
					// once.
					titles_[i].ResetButton();
					// Headers in Equipment and Consumable modes were made non-foldable in Init, so
					// taps on them do nothing here.
					if (titles_[i].IsFoldable() == true)
					{
						titles_[i].SetFold(!titles_[i].IsFold());
						SoundManager.Play("KET01", null, 0.0f);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// 表示設定（アイテム項目）
	/// </summary>
	void SetupItemDisp()
	{
		if (items_ != null)
		{
			// パーツがはみ出る項目を探す
			int indexFirstItemElem = 0;
			{
				// Walks rows from the top, taking off a header height whenever titleIndex changes
				// and a row height per row. For example, scroll -250, header 50, row 100: 250 →
				// 200 → 100 → 0, so the first index is 2. Folds are not considered here.
				int tmpTitleIdx = -1;
				float lastOffsetY = -scrollPos_.y;
				if (itemElemNum_ > 0)
				{
					while (true)
					{
						if (itemInfoes_[indexFirstItemElem].titleIndex != tmpTitleIdx)
						{
							lastOffsetY -= titleDispSize_.y;
							tmpTitleIdx = itemInfoes_[indexFirstItemElem].titleIndex;
						}
						if (lastOffsetY <= 0.0f) break;
						if (lastOffsetY >= itemDispSize_.y)
						{
							lastOffsetY -= itemDispSize_.y;
							indexFirstItemElem++;
						}
						else break;
					}
				}
			}
			// For example, a first index of 30 gives rotateNum (30 - 4) / 20 = 1 and divNum 30 - 4
			// - 20 = 6. Parts 0 to 6 then show rows 40 to 46, and parts 7 to 19 show rows 27 to
			// 39.
			int rotateNum = (indexFirstItemElem >= ITEM_ROTATE_WITHHOLD_NUM) ? (indexFirstItemElem - ITEM_ROTATE_WITHHOLD_NUM) / ITEM_NUM : 0;
			int divNum = (indexFirstItemElem >= ITEM_ROTATE_WITHHOLD_NUM) ? indexFirstItemElem - ITEM_ROTATE_WITHHOLD_NUM - (ITEM_NUM * rotateNum) : 0;
			bool isRotate = (indexFirstItemElem >= ITEM_ROTATE_WITHHOLD_NUM);
			
			PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
			
			// 表示設定
			for (int i = 0; i < ITEM_NUM; i++)
			{
				if (items_[i] != null)
				{
					int itemIndex = i;
					if (isRotate == true)
					{
						itemIndex += ITEM_NUM * (rotateNum + ((i <= divNum) ? 1 : 0));
						// A part moved past the end steps back one pool length, so it shows an
						// earlier row.
						if (itemIndex >= itemElemNum_) itemIndex -= ITEM_NUM;
					}
					
					// アイテム番号から、有効項目検索
					int realItemIndex = -1;
					// itemIndex counts visible rows only. This search turns it into an index in
					// itemInfoes_ by skipping rows under folded headers.
					if (itemIndex >= 0 && itemIndex < itemElemNum_)
					{
						int tmpItemIndex = 0;
						for (int j = 0; j < itemElemNum_; j++)
						{
							if((itemInfoes_[j].titleIndex < 0) || 
							   (itemInfoes_[j].titleIndex >= titleElemNum_) || 
							    titles_[itemInfoes_[j].titleIndex].IsFold() == false)
							{
								if (tmpItemIndex == itemIndex)
								{
									realItemIndex = j;
									break;
								}
								tmpItemIndex++;
							}
						}
					}
					
					// 表示設定
					bool isItemDisp = (realItemIndex >= 0 && realItemIndex < itemElemNum_);
					bool isFound = false;
					if (isItemDisp == true)
					{
						if((itemInfoes_[realItemIndex].titleIndex >= 0) && 
						   (itemInfoes_[realItemIndex].titleIndex < titleElemNum_) && 
						    titles_[itemInfoes_[realItemIndex].titleIndex].IsFold())
						{
							isFound = true;
						}
					}
					
					// 座標設定
					float offsetY = 0.0f;
					if (isItemDisp == true)
					{
						// Half a row height, then all headers up to and including the row's own,
						// then itemIndex rows. For example, header 1, itemIndex 3, header 50, row
						// 100: -50 - (100 + 300) = -450.
						offsetY = -(itemDispSize_.y * 0.5f);
						if(itemInfoes_[realItemIndex].titleIndex < 0)
						{
							offsetY += (-((titleDispSize_.y * ( 0 )) + (itemDispSize_.y * itemIndex)));
						}
						else
						{
							if((itemInfoes_[realItemIndex].titleIndex >= 0) && 
							   (itemInfoes_[realItemIndex].titleIndex < titleElemNum_))
							{
								offsetY += (-((titleDispSize_.y * (itemInfoes_[realItemIndex].titleIndex + 1)) + (itemDispSize_.y * itemIndex)));
							}
							else
							{
								offsetY += (-((titleDispSize_.y * titleElemNum_) + (itemDispSize_.y * itemIndex)));
							}
						}
					}
					
					bool isDisp = isDisp_ && isItemDisp && (isFound ? false : true);
					// isOperate_ comes from CommonPartsBase, so a part is operable only while the
					// list allows it and the part shows a row.
					bool isOperate = isOperate_ && isItemDisp && (isFound ? false : true);
					items_[i].SetDisp(isDisp);
					items_[i].SetOperate(isOperate);
					if (isDisp == true)
					{
						if (mode_ == Mode.Equipment)
						{
							// A row is greyed when it is equipped in another slot, when its level
							// requirement is 0 or above the player's level for the current job, or
							// when its Light/Dark essence opposes equipment in another slot.
							bool isGrayOut = false;
							if (itemInfoes_[realItemIndex].isEquipped == true)
							{
								if (itemInfoes_[realItemIndex].equipSlot != equipSlot_)
								{
									isGrayOut = true;
								}
							}
							
							if (itemInfoes_[realItemIndex].equip != null && myPlayer != null)
							{
								int equipLevelReq = itemInfoes_[realItemIndex].equip.GetLevelReq(myPlayer.Job);
								int playerLevel = myPlayer.GetLevel(myPlayer.Job);
								// For example, a requirement of 12 with player level 10 greys the
								// row.
								if (equipLevelReq <= 0 || equipLevelReq > playerLevel)
								{
									isGrayOut = true;
								}
							}
							
							if (itemInfoes_[realItemIndex].equip != null && myPlayer != null)
							{
								foreach (PlayerEquipSlot chkSlot in myPlayer.Equips.Keys)
								{
									// The target slot is skipped, so the item now in it never
									// counts as a conflict for its replacement.
									if (chkSlot == equipSlot_)
									{
										continue;
									}
									EquipmentData chkEquip = myPlayer.GetEquip(chkSlot);
									if (chkEquip == null)
									{
										continue;
									}
									if ((chkEquip.Essence == Essence.Light && itemInfoes_[realItemIndex].equip.Essence == Essence.Dark) ||
									    (chkEquip.Essence == Essence.Dark && itemInfoes_[realItemIndex].equip.Essence == Essence.Light))
									{
										isGrayOut = true;
										break;
									}
								}
							}
							
							items_[i].SetGrayOut(isGrayOut);
						}
						else if (mode_ == Mode.Consumable)
						{
							// Rows with an empty ID get no SetGrayOut call here, so the part keeps
							// whatever grey state it had before.
							if (string.IsNullOrEmpty(itemInfoes_[realItemIndex].itemID) == false)
							{
								bool isGrayOut = false;
								if (itemInfoes_[realItemIndex].itemPossessNum <= 0)
								{
									isGrayOut = true;
								}
								items_[i].SetGrayOut(isGrayOut);
							}
						}
						
						if (isItemDisp == true)
						{
							items_[i].SetItemID(itemInfoes_[realItemIndex].itemID);
							items_[i].SetItemKey(itemInfoes_[realItemIndex].itemKey);
							items_[i].SetItemPossessNum(itemInfoes_[realItemIndex].itemPossessNum);
							items_[i].SetEquipmentData(itemInfoes_[realItemIndex].equip);
							items_[i].SetEquipped(itemInfoes_[realItemIndex].isEquipped);
							items_[i].SetEquipSlot(itemInfoes_[realItemIndex].equipSlot);
							items_[i].SetButtonUse(itemInfoes_[realItemIndex].isButtonUse);
							items_[i].SetButtonPosRatio(itemInfoes_[realItemIndex].buttonPosRatio);
							items_[i].SetButtonSizeRatio(itemInfoes_[realItemIndex].buttonSizeRatio);
							items_[i].SetButtonType(itemInfoes_[realItemIndex].buttonType);
							items_[i].SetButtonText(itemInfoes_[realItemIndex].buttonText);
						}
						else
						{
							items_[i].SetItemID(string.Empty);
							items_[i].SetItemKey(string.Empty);
							items_[i].SetItemPossessNum(0);
							items_[i].SetEquipmentData(null);
							items_[i].SetEquipped(false);
							items_[i].SetEquipSlot(PlayerEquipSlot.Body);
							items_[i].SetButtonUse(false);
							items_[i].SetButtonPosRatio(Vector2.zero);
							items_[i].SetButtonSizeRatio(Vector2.zero);
							items_[i].SetButtonType(GameConst.CommonButtonType.Affirmative);
							items_[i].SetButtonText(string.Empty);
						}
						
						// Position is the scrolled base plus the row's offset, and it is reapplied
						// every frame.
						items_[i].SetDispPos(itemDispBasePos_ + new Vector3(0.0f, offsetY, 0.0f));
						items_[i].SetDispSize(itemDispSize_);
						items_[i].SetDispRangeZ(-0.2f); // for Button Check
					}
					
					// 更新
					items_[i].Update();
					
					// 操作確認
					if (items_[i].IsButtonDecide() == true)
					{
						// A tap on a greyed row is consumed and does not set isDecide_.
						items_[i].ResetButton();
						if (items_[i].IsGrayOut() == false)
						{
							isDecide_ = true;
							resultItemIndex_ = realItemIndex;
						}
					}
					// Icon and add buttons latch whether or not the row is greyed. If several
					// parts fire in one frame, the last one in the loop sets resultItemIndex_.
					if (items_[i].IsIconButtonDecide() == true)
					{
						items_[i].ResetIconButton();
						isIconButtonDecide_ = true;
						resultItemIndex_ = realItemIndex;
					}
					if (items_[i].IsAddButtonDecide() == true)
					{
						items_[i].ResetAddButton();
						isAddButtonDecide_ = true;
						resultItemIndex_ = realItemIndex;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// TextTagParserの生成
	/// </summary>
	void CreateTagParser()
	{
		// Created in Init before SetupList, which needs it for the button label.
		parser_ = new TextTagParser();
		solritor.Debug.Assert(parser_ != null);
	}
	
	/// <summary>
	/// TextTagParserの破棄
	/// </summary>
	void DestroyTagParser()
	{
		if (parser_ != null)
		{
			// Released and cleared, so a repeated Term skips it.
			parser_.PreDestroy(); parser_ = null;
		}
	}
	
}

}
