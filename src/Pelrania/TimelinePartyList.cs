/*
 * Builds and drives a scrolling party list with two groups: party players and two selected
 * consumable slots, each under a title row. A fixed pool of four title widgets and twenty item
 * widgets draws the list, together with a scroll bar window registered with UIMng. SetupList
 * snapshots the party and inventory into itemInfoes_ and titleInfoes_. Each Update then clamps the
 * scroll position and lays out the scroll bar, titles and items from that snapshot, with later
 * steps reading values the first step computes. Item presses are latched in isDecide_ or
 * isIconButtonDecide_ with the row index until the caller resets them, and PreDestroy releases
 * widgets, the scroll control and the root GameObject.
 */
using UnityEngine;

using solritor;

namespace Pelrania
{
	public class TimelinePartyList
		:
		TimelinePartsBase
	{
		/// <summary>
		/// One list row: itemID is a player ID or a consumable item ID, empty for an unfilled slot.
		/// titleIndex picks its group, which SetupItemInfo sets to 0 for players and 1 for
		/// consumables.
		/// </summary>
		private struct ItemInfo
		{
			public string itemID;
			public int titleIndex;
		}

		/// <summary>
		/// Header data per group: itemNum is the row count used for layout, while itemDispNum and
		/// itemMax are the values handed to SetItemNum and SetItemMax on the title widget.
		/// </summary>
		private struct TitleInfo
		{
			public string itemName;
			public int itemNum;
			public int itemDispNum;
			public int itemMax;
		}

		private const float SCRL_BAR_POS_Z	= -17.225f;

		private const int TITLE_NUM			= 4;
		/// <summary>
		/// Size of the item widget pool; when scrolled far enough, SetupItemDisp reassigns these
		/// widgets to later rows instead of creating more.
		/// </summary>
		private const int ITEM_NUM			= 20;
		private const int ITEM_ROTATE_WITHHOLD_NUM = 4;	// アイテムをTimelineのようにぐるぐる出来る最低限表示する個数

		private DispObject dispObj_;

		/// <summary>
		/// Shared by all instances and incremented once per constructed list, so the first list's
		/// window is named WinTPLSB_0, the next WinTPLSB_1, and so on.
		/// </summary>
		private static int g_listSerial = 0;

		private static UIWindowBuildInfo[] g_winInfoList =
		{
			new UIWindowBuildInfo(
				"WinTPLSB",
				Vector3.zero,
				Vector2.zero,
				GameConst.CommonScrollBarUvs,
				false,
				"common/scroll_bar_01",
				string.Empty
			),
		};

		private ShopStockTitle[] titles_;
		private ShopStockItem[] items_;

		private System.Collections.Generic.List<TitleInfo> titleInfoes_;
		/// <summary>
		/// Count of valid entries in titleInfoes_; SetupItemInfo sets it to 2 while TITLE_NUM is 4,
		/// so title widgets 2 and 3 stay hidden.
		/// </summary>
		private int titleElemNum_;

		private System.Collections.Generic.List<ItemInfo> itemInfoes_;
		/// <summary>
		/// Rows in itemInfoes_, party players first and then two consumable slots; every bounds
		/// check in this class uses this count.
		/// </summary>
		private int itemElemNum_;

		private Vector3 pos_;
		/// <summary>
		/// Clamped by each Update so that x is 0 and y lies between scrollLimitRect_.yMin and 0,
		/// meaning y is zero or negative.
		/// </summary>
		private Vector2 scrollPos_;
		private Rect scrollLimitRect_;

		private Vector2 titleDispSize_;

		/// <summary>
		/// Top anchor for title and item rows, rebuilt each Update and then shifted by the clamped
		/// scroll position.
		/// </summary>
		private Vector3 itemDispBasePos_;
		private Vector2 itemDispSize_;

		private string winModifiedName_;	// 識別名を後ろに付与したオリジナル名

		private UIWindowCtrl scrCtrl_;

		private bool isDecide_;

		private bool isIconButtonDecide_;

		/// <summary>
		/// Index into itemInfoes_ of the last pressed row, written by both the row button and the
		/// icon button.
		/// </summary>
		private int resultItemIndex_;

		/*------------------------------------------------------------*/
		/* 公開関数                                                   */
		/*------------------------------------------------------------*/

		public TimelinePartyList(TimelinePartyList shareList)
		{
			// shareList may be null; when given, its window name becomes the share name of this
			// list's scroll bar window.
			Init(shareList);
		}

		public void PreDestroy()
		{
			Term();
		}

		public void Update()
		{
			// SetupDispInfo must run first, because it clamps scrollPos_ and computes
			// scrollLimitRect_ and itemDispBasePos_, which the scroll bar, title and item steps
			// all read.
			SetupDispInfo();

			SetupDisp();

			SetupScrollBarDisp();

			SetupTitleDisp();

			SetupItemDisp();
		}

		//ボタンの操作を有効/無効に設定する
		public void SetUIEnable(bool isUIEnable)
		{
			// Each array and widget is null-checked, so after PreDestroy has nulled them this call
			// does nothing.
			if (scrCtrl_ != null)
			{
				scrCtrl_.SetEnable(isUIEnable);
			}

			if (titles_ != null)
			{
				for (int index = 0; index < TITLE_NUM; index++)
				{
					if (titles_[index] != null)
					{
						titles_[index].SetUIEnable(isUIEnable);
					}
				}
			}

			if (items_ != null)
			{
				for (int index = 0; index < ITEM_NUM; index++)
				{
					if (items_[index] != null)
					{
						items_[index].SetUIEnable(isUIEnable);
					}
				}
			}
		}

		public override void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}

		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			// The visibility set here lasts only until the next Update, which recomputes each
			// widget's visibility from isDisp_ and the list contents.
			isDisp_ = isDisp;

			if (scrCtrl_ != null)
			{
				scrCtrl_.SetDisp(isDisp_, isImmediately);
			}

			if (titles_ != null)
			{
				for (int index = 0; index < TITLE_NUM; index++)
				{
					if (titles_[index] != null)
					{
						titles_[index].SetDisp(isDisp_, isImmediately);
					}
				}
			}

			if (items_ != null)
			{
				for (int index = 0; index < ITEM_NUM; index++)
				{
					if (items_[index] != null)
					{
						items_[index].SetDisp(isDisp_, isImmediately);
					}
				}
			}
		}

		public bool IsDisp()
		{
			return isDisp_;
		}

		public void SetPos(Vector3 pos)
		{
			pos_ = pos;
		}

		/// <summary>
		/// No range check here; the value is clamped on the next Update.
		/// </summary>
		public void SetScrollPos(Vector2 scrollPos)
		{
			scrollPos_ = scrollPos;
		}

		/// <summary>
		/// Limits from the last Update: xMin, xMax and yMax are 0, and yMin is 0 or negative by the
		/// content height that does not fit.
		/// </summary>
		public Rect GetScrollLimitRect()
		{
			return scrollLimitRect_;
		}

		public static Vector2 GetSuitableDispSize()
		{
			Vector2 headerSize	= HomeNaviBar.GetSuitableDispSize();
			Vector2 footerSize	= HomeTab.GetSuitableDispSize();

			Vector2 size;
			Vector2 resolution	= GameConst.GetResolution();
			float ratio			= GameConst.GetResolutionRatio();

			// Example: a 1080 by 1920 resolution with ratio 1.5 gives a width of 720 and a height
			// of 1280 minus the header and footer heights.
			size.x = resolution.x / ratio;
			size.y = (resolution.y / ratio) - (headerSize.y + footerSize.y);

			return size;
		}

		public void ResetAllButton()
		{
			if (titles_ != null)
			{
				for (int index = 0; index < TITLE_NUM; index++)
				{
					if (titles_[index] != null)
					{
						titles_[index].ResetButton();
					}
				}
			}

			if (items_ != null)
			{
				for (int index = 0; index < ITEM_NUM; index++)
				{
					if (items_[index] != null)
					{
						items_[index].ResetAllButton();
					}
				}
			}
		}

		// 決定
		public bool IsDecide()
		{
			return isDecide_;
		}

		/// <summary>
		/// isDecide_ is set by SetupItemDisp and stays true across frames until cleared here.
		/// </summary>
		public void ResetDecide()
		{
			isDecide_ = false;
		}

		// アイコン決定
		public bool IsIconButtonDecide()
		{
			return isIconButtonDecide_;
		}

		public void ResetIconButtonDecide()
		{
			isIconButtonDecide_ = false;
		}

		// アイテム単独で決定ボタンを押されたインデックス、もしくはアイコン決定ボタンを押された時にそのアイテムのインデックスを返す処理
		// titleインデックスは避けているので、0~ と添え字が詰められた値になる
		public int GetResultItemIndex()
		{
			return resultItemIndex_;
		}

		// アイテム単独で決定ボタンを押された、もしくはアイコン決定ボタンを押された時にそのアイテムのIDを返す処理
		public string GetResultItemID()
		{
			// Returns null when the index is out of range or after PreDestroy; a consumable slot
			// with nothing selected yields an empty string.
			if (null != itemInfoes_ && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_)
			{
				return itemInfoes_[resultItemIndex_].itemID;
			}
			else
			{
				return null;
			}
		}

		// Window開かれた時にプレイヤー情報とかを設定しなおす
		public void SetupList()
		{
			// Rebuilds the row snapshot from the current party and inventory; the widgets show it
			// from the next Update.
			SetupItemInfo();

			isDecide_		= false;
			resultItemIndex_ = 0;
		}

		/*------------------------------------------------------------*/
		/* 非公開関数                                                 */
		/*------------------------------------------------------------*/

		private void Init(TimelinePartyList shareList)
		{
			dispObj_ = new DispObject();
			solritor.Debug.Assert(dispObj_ != null);

			GameObject go_ = new GameObject("TimelinePartyList_");
			solritor.Debug.Assert(go_ != null);
			dispObj_.SetGameObject(go_);
			dispObj_.SetTransform(go_.transform);

			// A numeric suffix gives each list's window a distinct name. A later list can then pass
			// that name as shareName_ to share the scroll bar resources.
			winModifiedName_ = g_winInfoList[0].name_ + "_" + g_listSerial++;
			UIWindowBuildInfo info = g_winInfoList[0].Clone();
			info.name_ = winModifiedName_;

			if (shareList != null)
			{
				info.shareName_ = shareList.winModifiedName_;
			}

			UIMng.GetInstance().AddWindow(info);

			// The control is found by the name just registered; if the lookup fails, scrCtrl_
			// stays null and every scroll bar step skips it.
			scrCtrl_ = (UIWindowCtrl)UIMng.GetInstance().SearchControlByName(winModifiedName_);

			if (scrCtrl_ != null)
			{
				scrCtrl_.SetParentGameObject(go_);
			}

			titles_ = new ShopStockTitle[TITLE_NUM];
			solritor.Debug.Assert(titles_ != null);

			for (int titleIndex = 0; titleIndex < TITLE_NUM; titleIndex++)
			{
				// Each title after the first is given titles_[0] as its last argument, so index 0
				// must be built first.
				titles_[titleIndex] = new ShopStockTitle(titleIndex, go_, (titleIndex == 0) ? null : titles_[0]);
				solritor.Debug.Assert(titles_[titleIndex] != null);

				titles_[titleIndex].SetMode(ShopStockTitle.Mode.Limited);
				titles_[titleIndex].SetFoldable(false);
			}

			items_ = new ShopStockItem[ITEM_NUM];
			solritor.Debug.Assert(items_ != null);

			for (int itemIndex = 0; itemIndex < ITEM_NUM; itemIndex++)
			{
				// Items follow the same pattern with items_[0]; the starting mode is replaced per
				// row in SetupItemDisp.
				items_[itemIndex] = new ShopStockItem(itemIndex, go_, (itemIndex == 0) ? null : items_[0]);
				solritor.Debug.Assert(items_[itemIndex] != null);

				items_[itemIndex].SetMode(ShopStockItem.Mode.Party_Player);
			}

			// SetupList runs before the resets below; it already sets isDecide_ and
			// resultItemIndex_, and the later lines set the same values.
			SetupList();

			isDisp_					= true;
			pos_					= Vector3.zero;
			scrollPos_				= Vector2.zero;
			scrollLimitRect_		= Rect.MinMaxRect(0.0f, 0.0f, 0.0f, 0.0f);
			titleDispSize_			= Vector2.zero;
			itemDispBasePos_		= Vector3.zero;
			itemDispSize_			= Vector2.zero;
			isDecide_				= false;
			isIconButtonDecide_		= false;
			resultItemIndex_		= 0;
		}

		// 本関数では終了処理に必要な後処理だけ行い、メモリの解放はGC（ガベージコレクタ）に任せる
		private void Term()
		{
			// Rows are dropped first and widgets are PreDestroyed and unreferenced; the scroll
			// control is then unparented and deleted through UIMng before the root GameObject is
			// destroyed.
			ReleaseItemInfo();

			if (items_ != null)
			{
				for (int itemIndex = 0; itemIndex < ITEM_NUM; itemIndex++)
				{
					if (items_[itemIndex] != null)
					{
						items_[itemIndex].PreDestroy();
						items_[itemIndex] = null;
					}
				}

				items_ = null;
			}

			if (titles_ != null)
			{
				for (int titleIndex = 0; titleIndex < TITLE_NUM; titleIndex++)
				{
					if (titles_[titleIndex] != null)
					{
						titles_[titleIndex].PreDestroy();
						titles_[titleIndex] = null;
					}
				}

				titles_ = null;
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
				GameObject go = dispObj_.GetGameObject();

				if (go != null)
				{
					UnityEngine.Object.Destroy(go);

					dispObj_.SetGameObject(null);
				}

				dispObj_ = null;
			}
		}

		private void SetupItemInfo()
		{
			ReleaseItemInfo();

			int playerNum		= PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
			// Always two consumable slots, whether or not that many are selected.
			int ConsumableNum	= 2;

			titleElemNum_		= 2;
			// Example: three party players give five rows, indices 0 to 2 for players and 3 and 4
			// for consumables.
			itemElemNum_		= playerNum + ConsumableNum;

			titleInfoes_		= new System.Collections.Generic.List<TitleInfo>(titleElemNum_);
			itemInfoes_			= new System.Collections.Generic.List<ItemInfo>(itemElemNum_);

			// 所有Playerが表示されるように
			for (int i = 0; i < playerNum; i++)
			{
				string PlayerID = PlayerMng.GetInstance().PartyPlayers.GetPlayerIDByIndex(i);

				ItemInfo itemInfo;
				itemInfo			= new ItemInfo();
				itemInfo.itemID		= PlayerID;
				itemInfo.titleIndex	= 0;

				itemInfoes_.Add(itemInfo);
			}

			System.Collections.Generic.List<string> selectedConsumableItemList = InventoryData.Inventory.SelectedConsumableItemList;

			int consumableNum = 0;

			// MAXまでアイテムを表示させる
			for (int i = 0; i < ConsumableNum; i++)
			{
				ItemInfo itemInfo;
				itemInfo			= new ItemInfo();
				// A missing selection fills the slot with an empty ID, so itemInfoes_ always holds
				// playerNum + 2 rows.
				itemInfo.itemID		= (i < selectedConsumableItemList.Count) ? selectedConsumableItemList[i] : string.Empty;
				itemInfo.titleIndex	= 1;

				itemInfoes_.Add(itemInfo);

				// アイテムを所持している数
				if (ConsumableItemData.IsValidID(itemInfo.itemID))
				{
					consumableNum++;
				}
			}

			for (int i = 0; i < titleElemNum_; i++)
			{
				TitleInfo titleInfo;
				titleInfo			= new TitleInfo();

				if (i == 0)
				{
					titleInfo.itemName		= TextMng.GetTextObj("MES_Prop_PartyPlayerNum").GetDispText(0);
					titleInfo.itemNum		= playerNum;
					titleInfo.itemDispNum	= playerNum;
					// The player group shows its count against a fixed maximum of 4, whereas the
					// consumable group uses the two-slot count as its maximum.
					titleInfo.itemMax		= 4;
				}
				else
				{
					titleInfo.itemName		= TextMng.GetTextObj("MES_ItemCategory_Consumable").GetDispText(0);
					titleInfo.itemNum		= ConsumableNum;
					titleInfo.itemDispNum	= consumableNum;	// アイテムの所持数
					titleInfo.itemMax		= ConsumableNum;
				}

				titleInfoes_.Add(titleInfo);
			}
		}

		private void ReleaseItemInfo()
		{
			titleInfoes_		= null;
			titleElemNum_		= 0;

			itemInfoes_			= null;
			itemElemNum_		= 0;
		}

		// ウィンドウ内で動きがあったりする値を計算して Setupしてく
		private void SetupDispInfo()
		{
			Vector2 headerSize	= HomeNaviBar.GetSuitableDispSize();
			Vector2 footerSize	= HomeTab.GetSuitableDispSize();

			titleDispSize_		= ShopStockTitle.GetSuitableDispSize();

			itemDispSize_		= ShopStockItem.GetSuitableDispSize();

			itemDispBasePos_.x	= 0.0f;
			// The list top is 400 minus the header height; the scroll offset is added at the end
			// of this method.
			itemDispBasePos_.y	= 400.0f + -headerSize.y;
			itemDispBasePos_.z	= -17.0f;

			Vector2 resolution	= GameConst.GetResolution();
			float ratio			= GameConst.GetResolutionRatio();
			float fitHeight		= (resolution.y / ratio) - (headerSize.y + footerSize.y);

			float allHeight		= 0.0f;

			// Total content height starts with one title height per valid group.
			for (int i = 0; i < titleElemNum_; i++)
			{
				allHeight += titleDispSize_.y;
			}

			if (itemInfoes_ != null)
			{
				for (int i = 0; i < itemElemNum_; i++)
				{
					int titleIndex = itemInfoes_[i].titleIndex;

					// Rows under a folded title add no height, while rows whose title index is out
					// of range always count.
					if (titleIndex >= 0 && titleIndex < titleElemNum_)
					{
						if (titles_ != null && titles_[titleIndex] != null && !titles_[titleIndex].IsFold())
						{
							allHeight += itemDispSize_.y;
						}
					}
					else
					{
						allHeight += itemDispSize_.y;
					}
				}
			}

			scrollLimitRect_.xMin = 0.0f;
			scrollLimitRect_.xMax = 0.0f;
			// Example: a fitHeight of 800 and an allHeight of 1000 give yMin -200, so the list can
			// scroll 200 units.
			scrollLimitRect_.yMin = fitHeight - allHeight;
			scrollLimitRect_.yMax = 0.0f;

			// 上限を超えないように
			if (scrollLimitRect_.yMin > 0.0f)
			{
				// When the content is shorter than the view, yMin becomes 0, so the list cannot
				// scroll.
				scrollLimitRect_.yMin = 0.0f;
			}

			// Both x limits are 0, so any horizontal scroll is forced back to 0.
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

			// Subtracting a zero-or-negative y raises the rows, so a scroll y of -50 adds 50 to
			// the base y.
			itemDispBasePos_.x	+= -scrollPos_.x;
			itemDispBasePos_.y	+= -scrollPos_.y;
		}

		private void SetupDisp()
		{
			if (dispObj_ == null)
			{
				return;
			}

			// While hidden, the root keeps its last position.
			if (isDisp_)
			{
				Transform tf = dispObj_.GetTransform();

				tf.localPosition = pos_;
			}
		}

		private void SetupScrollBarDisp()
		{
			UIWindowCtrl scrCtrl = scrCtrl_;

			if (scrCtrl == null)
			{
				return;
			}

			// The bar is shown only when content overflows with yMin below 0, which also keeps the
			// divisions by yMin below away from zero.
			bool isScrollable	= (scrollLimitRect_.yMin < 0.0f);
			bool isDispScroll	= (isDisp_ && isScrollable);

			scrCtrl.SetEnable(true);
			scrCtrl.SetDisp(isDispScroll);

			if (isDispScroll)
			{
				Vector2 headerSize	= HomeNaviBar.GetSuitableDispSize();
				Vector2 footerSize	= HomeTab.GetSuitableDispSize();

				Vector3 scrollPos;
				Vector3 scrollScale;
				Vector2 scrollSize;

				Vector2 resolution	= GameConst.GetResolution();
				float ratio			= GameConst.GetResolutionRatio();
				float dpiRatio		= GameConst.GetDpiRatio();
				float fitHeight		= (resolution.y / ratio) - (headerSize.y + footerSize.y);

				// A margin of one bar width is kept at the top and bottom of the track.
				float scrbarMargin	= 12.0f / ratio * dpiRatio;

				fitHeight -= scrbarMargin * 2.0f;

				// Example: a track of 800 with yMin -200 gives a thumb of 640; at scroll y -200
				// the offset is 800 times 1 times 200/1000, which is 160, so the thumb reaches the
				// track end.
				float scrBarOfs	= fitHeight * (scrollPos_.y / scrollLimitRect_.yMin) * (-scrollLimitRect_.yMin / (fitHeight + -scrollLimitRect_.yMin));

				scrollSize.x = 12.0f / ratio * dpiRatio;
				// The thumb height is the track height times the visible fraction, fitHeight over
				// the total content height.
				scrollSize.y = fitHeight * fitHeight / (fitHeight + -scrollLimitRect_.yMin);

				// The bar sits at the right edge of the view, inset by half its width plus the
				// margin.
				scrollPos.x	= (resolution.x * 0.5f / ratio) - ((scrollSize.x * 0.5f) + scrbarMargin);
				scrollPos.y	= 400.0f + -(headerSize.y + scrbarMargin + scrBarOfs) - (scrollSize.y * 0.5f);
				scrollPos.z	= SCRL_BAR_POS_Z;

				scrollScale = new Vector3(0.625f, 0.625f, 1.0f);
				// The size is divided by the same 0.625 that is set as scale, so size times scale
				// equals the values computed above.
				scrollSize.x /= 0.625f;
				scrollSize.y /= 0.625f;

				scrCtrl.SetPos(scrollPos);
				scrCtrl.SetScale(scrollScale);
				scrCtrl.SetSize(scrollSize);
			}
		}

		private void SetupTitleDisp()
		{
			if (titles_ != null)
			{
				for (int titleIndex = 0; titleIndex < TITLE_NUM; titleIndex++)
				{
					if (titles_[titleIndex] != null)
					{
						int setTitleIndex	= titleIndex;
						// Only the first titleElemNum_ widgets get content, because titleInfoes_
						// is indexed only below that count.
						bool isSetTitle		= (setTitleIndex >= 0 && setTitleIndex < titleElemNum_);
						bool isDispTitle	= (isDisp_ && isSetTitle);

						titles_[titleIndex].SetDisp(isDispTitle);

						if (isDispTitle)
						{
							// Example: title 1 with three players, a title height of 60 and an
							// item height of 100 gives -30 - 60 - 300, which is -390.
							float ofsY = -(titleDispSize_.y * 0.5f);

							for (int scanTitleIndex = 0; (scanTitleIndex < setTitleIndex) && (scanTitleIndex < titleElemNum_); scanTitleIndex++)
							{
								ofsY += -titleDispSize_.y;

								if (!titles_[scanTitleIndex].IsFold())
								{
									ofsY += -(itemDispSize_.y * titleInfoes_[scanTitleIndex].itemNum);
								}
							}

							if (isSetTitle)
							{
								titles_[titleIndex].SetItemName(titleInfoes_[setTitleIndex].itemName);
								titles_[titleIndex].SetItemNum(titleInfoes_[setTitleIndex].itemDispNum);
								titles_[titleIndex].SetItemMax(titleInfoes_[setTitleIndex].itemMax);
							}
							else
							{
								titles_[titleIndex].SetItemName(string.Empty);
								titles_[titleIndex].SetItemNum(0);
								titles_[titleIndex].SetItemMax(0);
							}

							titles_[titleIndex].SetDispPos(itemDispBasePos_ + new Vector3(0.0f, ofsY, 0.0f));
							titles_[titleIndex].SetDispSize(titleDispSize_);
							titles_[titleIndex].SetDispRangeZ(-0.2f);
						}

						titles_[titleIndex].Update();

						// A press is consumed every frame, but the fold state only toggles for
						// foldable titles, and Init made all four non-foldable.
						if (titles_[titleIndex].IsButtonDecide())
						{
							titles_[titleIndex].ResetButton();

							if (titles_[titleIndex].IsFoldable())
							{
								titles_[titleIndex].SetFold(!titles_[titleIndex].IsFold());

								SoundManager.Play("KET01", null, 0.0f);
							}
						}
					}
				}
			}
		}

		private void SetupItemDisp()
		{
			if (items_ != null)
			{
				// スクロール位置に対する最初のアイテムインデックスを得る
				int scanItemIndex		= 0;
				int scanTitleIndex		= -1;
				float remainScrollPos	= -scrollPos_.y;

				while (scanItemIndex < itemElemNum_)
				{
					if (itemInfoes_[scanItemIndex].titleIndex != scanTitleIndex)
					{
						remainScrollPos -= titleDispSize_.y;
						scanTitleIndex = itemInfoes_[scanItemIndex].titleIndex;
					}

					if (remainScrollPos <= 0.0f)
					{
						break;
					}
					else if (remainScrollPos >= itemDispSize_.y)
					{
						remainScrollPos -= itemDispSize_.y;

						scanItemIndex++;
					}
					else
					{
						break;
					}
				}

				// アイテムをぐるぐる動かす為のデータをあらかじめ計算しておく
				int	round		= 0;
				int	extraIndex	= 0;
				bool isRound	= false;

				// Once the first row reaches 4, round counts full passes of the widget pool, and
				// extraIndex says how many low-numbered widgets have moved one pass further.
				if (scanItemIndex >= ITEM_ROTATE_WITHHOLD_NUM)
				{
					round		= (scanItemIndex - ITEM_ROTATE_WITHHOLD_NUM) / ITEM_NUM;
					extraIndex	= scanItemIndex - ITEM_ROTATE_WITHHOLD_NUM - (ITEM_NUM * round);
					isRound		= true;
				}

				for (int i = 0; i < ITEM_NUM; i++)
				{
					if (items_[i] != null)
					{
						// アイテム番号をぐるぐるさせる
						int setItemIndex = i;

						if (isRound)
						{
							// Example: a first row of 6 gives round 0 and extraIndex 2, so widgets
							// 0 to 2 show rows 20 to 22 and widgets 3 to 19 keep rows 3 to 19; an
							// index past the last row falls back by 20.
							setItemIndex = i + ITEM_NUM * ((round) + ((i <= extraIndex) ? 1 : 0));

							if (setItemIndex >= itemElemNum_)
							{
								setItemIndex -= ITEM_NUM;
							}
						}

						// 取得したアイテム番号が折り畳まれていないタイトルに収まっているかチェック
						int showItemIndex = -1;

						// setItemIndex counts only rows under unfolded titles, so this finds the
						// itemInfoes_ row that is the setItemIndex-th visible one; with nothing
						// folded they are equal.
						if (setItemIndex >= 0 && setItemIndex < itemElemNum_)
						{
							int count = 0;

							for (int searchItemIndex = 0; searchItemIndex < itemElemNum_; searchItemIndex++)
							{
								int titleIndex = itemInfoes_[searchItemIndex].titleIndex;

								if (titleIndex >= 0 && titleIndex < titleElemNum_)
								{
									if (!titles_[titleIndex].IsFold())
									{
										if (count == setItemIndex)
										{
											showItemIndex = searchItemIndex;
											break;
										}
										else
										{
											count++;
										}
									}
								}
								else
								{
									if (count == setItemIndex)
									{
										showItemIndex = searchItemIndex;
										break;
									}
									else
									{
										count++;
									}
								}
							}
						}

						bool isItemValid	= (showItemIndex >= 0 && showItemIndex < itemElemNum_);
						bool isTitleFolded	= false;
						float ofsY			= 0.0f;

						if (isItemValid)
						{
							int titleIndex = itemInfoes_[showItemIndex].titleIndex;

							// Example: an item height of 100, a title height of 60 and
							// setItemIndex 3 in group 1 give -(50 + 300) - 120, which is -470.
							ofsY = -(itemDispSize_.y * 0.5f + itemDispSize_.y * setItemIndex);

							if (titleIndex >= 0 && titleIndex < titleElemNum_)
							{
								isTitleFolded	= titles_[titleIndex].IsFold();
								ofsY			+= -(titleDispSize_.y * (1 + itemInfoes_[showItemIndex].titleIndex));
							}
						}

						bool isDispItem = (isDisp_ && isItemValid && !isTitleFolded);

						items_[i].SetDisp(isDispItem);

						if (isDispItem)
						{
							if (isItemValid)
							{
								// Players are stored first in itemInfoes_, so a row below the
								// current party count is treated as a player.
								if (showItemIndex < PlayerMng.GetInstance().PartyPlayers.GetPlayerNum())
								{
									items_[i].SetMode(ShopStockItem.Mode.Party_Player);
									items_[i].SetPlayerData(PlayerMng.GetInstance().PartyPlayers.SearchPlayerByPlayerID(itemInfoes_[showItemIndex].itemID, string.Empty));
									items_[i].SetItemID(string.Empty);
								}
								else
								{
									items_[i].SetMode(ShopStockItem.Mode.Party_Consumable);
									items_[i].SetPlayerData(null);
									items_[i].SetItemID(itemInfoes_[showItemIndex].itemID);
								}
							}
							else
							{
								items_[i].SetPlayerData(null);
								items_[i].SetItemID(string.Empty);
							}

							items_[i].SetDispPos(itemDispBasePos_ + new Vector3(0.0f, ofsY, 0.0f));

							items_[i].SetDispSize(itemDispSize_);
							items_[i].SetDispRangeZ(-0.2f);
						}

						items_[i].Update();

						// If several widgets report presses in one frame, the last one in loop
						// order sets resultItemIndex_.
						if (items_[i].IsButtonDecide())
						{
							items_[i].ResetButton();

							isDecide_ = true;
							resultItemIndex_ = showItemIndex;
						}

						if (items_[i].IsIconButtonDecide())
						{
							items_[i].ResetIconButton();

							isIconButtonDecide_ = true;
							resultItemIndex_ = showItemIndex;
						}
					}
				}
			}
		}
	}
}
