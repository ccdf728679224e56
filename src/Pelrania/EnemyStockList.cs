/*
 * Displays the enemy encyclopedia as a scrolling list, with a header row that can fold and one row
 * per monster ID read from DataLoader. Init builds the data lists, a scroll bar window registered
 * with UIMng, 4 header controls and a pool of 20 row controls, all attached to one GameObject.
 * Update runs in a fixed order: SetupDispInfo measures sizes and clamps the scroll position, then
 * the root position, the scroll bar, the headers and the rows are laid out from those numbers. The
 * 20 row controls are reused as the list scrolls. When a row or its icon is pressed, flags are set
 * that the caller reads and then clears with the Reset methods. PreDestroy releases everything in
 * Term.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania {

	// 敵在庫リストの表示コントロール.
	public class EnemyStockList : CommonPartsBase {

		// スクロールバーの位置.
		private const float		SCRL_BAR_POS_Z	= -10.75f;

		// 表示可能な在庫リストのタイトルの数.
		private const int   TITLE_NUM   = 4;

		// 表示可能な在庫リストのアイテムの数.
		private const int   ITEM_NUM	= 20;

		// 在庫リストのアイテムを回転表示させる際の保留数.
		private const int	ITEM_ROTATE_WITHHOLD_NUM	= 4;



		// 在庫リストのタイトルごとの情報です.
		struct ItemInfo {
			public string	itemID;
			/// <summary>
			/// Index into titleInfoes_ of the header this item belongs to. It is set to the header
			/// that was added just before the item.
			/// </summary>
			public int		titleIndex;
		};
		struct TitleInfo {
			public string	itemName;
			/// <summary>
			/// Number of items under this header. While the header is open, this count times the
			/// item row height is added to the content height and to the offsets of later headers.
			/// </summary>
			public int		itemNum;
		};

		private solritor.DispObject				dispObj_				= null;		// 表示オブジェクト.

		private ShopStockTitle[]			titles_					= null;		// 在庫リストのタイトル.
		/// <summary>
		/// Fixed pool of ITEM_NUM row controls, not one per monster. SetupItemDisp gives each slot
		/// a different data index as the list scrolls.
		/// </summary>
		private ShopStockItem[]				items_					= null;		// 在庫リストのアイテム.

		private List<TitleInfo>				titleInfoes_			= null;		// タイトルの情報リスト.
		/// <summary>
		/// One entry per monster ID, in DataLoader list order. Indexes taken from it by the row and
		/// result code are checked against itemElemNum_.
		/// </summary>
		private List<ItemInfo>				itemInfoes_				= null;		// アイテムの情報リスト.

		private Vector3						pos_;												// 表示開始位置.
		/// <summary>
		/// Clamped every frame in SetupDispInfo. x always ends up 0, and y lies between
		/// scrollLimitRect_.yMin and 0.
		/// </summary>
		private Vector2						scrollPos_;											// スクロール位置.

		/// <summary>
		/// Only yMin can be nonzero. It is 0 or negative and equals minus the content height that
		/// does not fit on screen.
		/// </summary>
		private Rect						scrollLimitRect_;									// スクロール座標制限領域.
		/// <summary>
		/// Number of real headers. Header slots at or above this index are hidden and given empty
		/// text.
		/// </summary>
		private int							titleElemNum_;										// タイトルの要素数.
		private int							itemElemNum_;										// アイテムの要素数.

		private Vector2						titleDispSize_;										// タイトルの表示領域.
		private Vector3						itemDispBasePos_;									// アイテムの表示位置基準.
		private Vector2						itemDispSize_;										// アイテムの表示領域.

		/// <summary>
		/// Unique scroll bar window name. A second list reads it through shareList to set its share
		/// name.
		/// </summary>
		private string						winModifiedName_		= null;		// 改変ウィンドウ名称.
		private UIWindowCtrl				scrCtrl_				= null;		// スクロールバーのコントロール.

		private bool						isDecide_				= false;	// 決定フラグ.
		private bool						isIconButtonDecide_		= false;	// アイコンボタン決定フラグ.
		/// <summary>
		/// Index into itemInfoes_ of the last pressed row. Both the row button and the icon button
		/// overwrite it, and it is -1 if the pressed slot had no valid item.
		/// </summary>
		private int							resultItemIndex_		= 0;		// 結果のアイテムインデックス.

		// コンストラクタ.
		public EnemyStockList(EnemyStockList shareList) {
			// 初期化.
			Init(shareList);
		}



		/// <summary>
		/// Template for the scroll bar window. Init clones it and gives the clone a per-list name.
		/// </summary>
		private static UIWindowBuildInfo[] g_winInfoList = {
			new UIWindowBuildInfo(
				"WinESLSB",
				Vector3.zero,
				Vector2.zero,
				GameConst.CommonScrollBarUvs,
				false,
				"common/scroll_bar_01",
				System.String.Empty
			),
		};

		// 解放処理.
		public void PreDestroy() {
			// 後始末.
			Term();
		}

		// 更新.
		public void Update() {

			// 表示情報の設定をします.
			SetupDispInfo();

			// 表示の設定をします.
			SetupDisp();

			// スクロールバーの表示を設定します.
			SetupScrollBarDisp();

			// タイトルの設定をします.
			SetupTitleDisp();

			// アイテムの設定をします.
			SetupItemDisp();
		}

		// 表示フラグの設定をします.
		public override void SetDisp(bool isDisp) {
			// 表示フラグを設定します.
			SetDisp(isDisp, false);
		}

		// 表示フラグの設定をします.
		public override void SetDisp(bool isDisp, bool isImmediately) {
			// 表示フラグを設定します.
			isDisp_ = isDisp;

			// スクロールバーの表示フラグを設定します.
			if (scrCtrl_ != null) {
				// Every child control gets the same isImmediately value, so the list and its parts
				// switch together.
				scrCtrl_.SetDisp(isDisp_, isImmediately);
			}

			// タイトルの表示フラグを設定します.
			if (titles_ != null) {
				for (int i = 0; i < TITLE_NUM; i++) {
					if (titles_[i] != null) {
						titles_[i].SetDisp(isDisp_, isImmediately);
					}
				}
			}

			// アイテムの表示フラグを設定します.
			if (items_ != null) {
				for (int i = 0; i < ITEM_NUM; i++) {
					if (items_[i] != null) {
						items_[i].SetDisp(isDisp_, isImmediately);
					}
				}
			}
		}

		// 表示開始位置を設定します.
		public void SetPos(Vector3 pos) {
			// 表示開始位置を設定します.
			pos_ = pos;
		}

		// スクロール位置を設定します.
		public void SetScrollPos(Vector2 scrollPos) {
			// スクロール位置を設定します.
			scrollPos_ = scrollPos;
		}

		// スクロール座標制限領域を取得します.
		public Rect GetScrollLimitRect() {
			// スクロール座標制限領域を取得します.
			return scrollLimitRect_;
		}

		// 適した表示領域を取得します.
		public static Vector2 GetSuitableDispSize() {
			// Screen size divided by the resolution ratio, for example 1280x720 at ratio 2.0 gives
			// 640x360.
			Vector2 result = new Vector2();

			// 解像度に合わせた表示領域を計算します.
			Vector2		resolution	= GameConst.GetResolution();
			float		resRatio	= GameConst.GetResolutionRatio();
			result.x = resolution.x / resRatio;
			result.y = resolution.y / resRatio;

			// 戻り値.
			return result;
		}

		// 全ての入力ボタンをリセットします.
		public void ResetAllButton() {
			// タイトルのボタンをリセットします.
			if (titles_ != null) {
				for (int i = 0; i < TITLE_NUM; i++) {
					if (titles_[i] != null) {
						titles_[i].ResetButton();
					}
				}
			}

			// アイテムのボタンをリセットします.
			if (items_ != null) {
				for (int i = 0; i < ITEM_NUM; i++) {
					if (items_[i] != null) {
						items_[i].ResetAllButton();
					}
				}
			}
		}

		// 決定フラグを取得します.
		public bool IsDecide() {
			return isDecide_;
		}

		// 決定フラグをリセットします.
		public void ResetDecide() {
			isDecide_ = false;
		}

		// アイコンボタンの決定フラグを取得します.
		public bool IsIconButtonDecide() {
			return isIconButtonDecide_;
		}

		// アイコンボタンの決定フラグをリセットします.
		public void ResetIconButtonDecide() {
			isIconButtonDecide_ = false;
		}

		// リザルトのアイテムインデックスを取得します.
		public int GetResultItemIndex() {
			return resultItemIndex_;
		}

		// リザルトのアイテムＩＤを取得します.
		public string GetResultItemID() {
			// null判定処理
			if (itemInfoes_ != null && resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_)
			{
				// Any index outside 0 to itemElemNum_ minus 1, such as -1 from a slot with no
				// item, returns null instead.
				return itemInfoes_[resultItemIndex_].itemID;
			}

			return null;
		}

		// 初期化.
		private void Init(EnemyStockList shareList) {
			// 表示オブジェクト.
			dispObj_ = new solritor.DispObject();

			// 表示オブジェクトの生成に失敗.
			solritor.Debug.Assert(dispObj_ != null);

			// 表示用ゲームオブジェクトを生成.
			GameObject gameObj = new GameObject("EnemyStockList_");

			// 表示用ゲームオブジェクトの生成に失敗.
			solritor.Debug.Assert(gameObj != null);

			// 表示オブジェクトに表示用ゲームオブジェクトを設定.
			dispObj_.SetGameObject(gameObj);

			// 表示オブジェクトに表示用ゲームオブジェクトのトランスフォームを設定.
			dispObj_.SetTransform(gameObj.transform);

			// The "_0" suffix ("_1" for a sharing list) gives this list's scroll bar its own window
			// name; a second list passes this one as shareList so its bar shares this window's
			// resources by name.
			winModifiedName_ = g_winInfoList[0].name_ + "_" + (shareList == null ? "0" : "1");

			// Only the clone gets the per-list name and the optional share name.
			UIWindowBuildInfo addInfo = g_winInfoList[0].Clone();
			addInfo.name_ = winModifiedName_;
			if (shareList != null) {
				addInfo.shareName_ = shareList.winModifiedName_;
			}

			// The control is looked up by the name it was just registered under. If it is not
			// found, scrCtrl_ stays null and every scroll bar step is skipped.
			UIMng.GetInstance().AddWindow(addInfo);
			scrCtrl_ = (UIWindowCtrl)UIMng.GetInstance().SearchControlByName(winModifiedName_);
			if (scrCtrl_ != null) {
				scrCtrl_.SetParentGameObject(gameObj);
			}

			// タイトルの生成.
			titles_ = new ShopStockTitle[TITLE_NUM];

			// タイトルの生成に失敗.
			solritor.Debug.Assert(titles_ != null);

			// タイトルを生成.
			for (int i = 0; i < TITLE_NUM; i++) {
				// タイトル生成.
				titles_[i] = new ShopStockTitle(i, gameObj, i == 0 ? null : titles_[0]);

				// タイトルの生成に失敗.
				solritor.Debug.Assert(titles_[i] != null);

				// モード設定.
				titles_[i].SetMode(ShopStockTitle.Mode.Normal);
			}

			// アイテムの生成.
			items_ = new ShopStockItem[ITEM_NUM];

			// アイテムの生成に失敗.
			solritor.Debug.Assert(items_ != null);

			// アイテムを生成.
			for (int i = 0; i < ITEM_NUM; i++) {
				// アイテム生成.
				items_[i] = new ShopStockItem(i, gameObj, i == 0 ? null : items_[0]);

				// アイテムの生成に失敗.
				solritor.Debug.Assert(items_[i] != null);

				// モード設定.
				items_[i].SetMode(ShopStockItem.Mode.Enemy_Encyclopedia);
			}


			// アイテム・タイトルの情報の生成・取得.
			{
				// アイテムの総数を取得.
				itemElemNum_ = DataLoader.GetDataNum<MonsterData>();
			}

			// アイテム・タイトルの情報の生成.
			itemInfoes_  = new List<ItemInfo>(itemElemNum_);
			// Filled by AddItemAndTitleInfo, one entry per dictionary entry.
			titleInfoes_ = new List<TitleInfo>();

			// アイテムとタイトルの情報を追加.
			{
				var categorizedData = new Dictionary<string, List<string>>();
				// There is a single category, so titleElemNum_ becomes 1. itemElemNum_ comes from
				// GetDataNum and is taken to match the number of IDs in this list.
				categorizedData.Add("Monster" , DataLoader.GetIDList<MonsterData>() );

				AddItemAndTitleInfo("Monster", categorizedData);
			}

			// タイトルの要素数を設定.
			titleElemNum_ = titleInfoes_.Count;

			// その他の設定
			isDisp_				= true;
			// These start at zero. The display sizes and the scroll limits are computed on the
			// first Update.
			pos_				= Vector3.zero;
			scrollPos_			= Vector2.zero;
			scrollLimitRect_	= Rect.MinMaxRect(0.0f, 0.0f, 0.0f, 0.0f);
			titleDispSize_		= Vector2.zero;
			itemDispBasePos_	= Vector3.zero;
			itemDispSize_		= Vector2.zero;
			isDecide_			= false;
			isIconButtonDecide_	= false;
			resultItemIndex_	= 0;
		}

		// 後始末.
		private void Term() {
			// Rows and headers get PreDestroy before the scroll bar is removed from UIMng and the
			// root GameObject is destroyed.
			itemInfoes_		= null;

			if (items_ != null) {
				for (int i = 0; i < ITEM_NUM; i++) {
					if (items_[i] != null) {
						items_[i].PreDestroy();
						items_[i] = null;
					}
				}
				items_ = null;
			}

			titleInfoes_		= null;

			if (titles_ != null) {
				for (int i = 0; i < TITLE_NUM; i++) {
					if (titles_[i] != null) {
						titles_[i].PreDestroy();
						titles_[i] = null;
					}
				}
				titles_ = null;
			}

			if (scrCtrl_ != null) {
				scrCtrl_.SetParentGameObject(null);
			}

			if (scrCtrl_ != null) {
				UIMng.GetInstance().DeleteControl(scrCtrl_);
				scrCtrl_ = null;
			}

			if (dispObj_ != null) {
				GameObject gameObject = dispObj_.GetGameObject();
				if (gameObject != null) {
					UnityEngine.GameObject.Destroy(gameObject);
					dispObj_.SetGameObject(null);
				}
				dispObj_ = null;
			}
		}

		// 表示情報の設定をします.
		private void SetupDispInfo() {
			// スクリーン領域サイズを取得.
			Vector2 dispSize = HomeNaviBar.GetSuitableDispSize();

			// 表示領域を計算.
			titleDispSize_ = ShopStockTitle.GetSuitableDispSize();
			itemDispSize_  = ShopStockItem.GetSuitableDispSize();

			// 表示位置を計算します.
			itemDispBasePos_ = new Vector3(0.0f,
										   400.0f + (-dispSize.y),
										   -10.25f);

			// 解像度に合わせたＹ値と計算します.
			Vector2 		resolution = GameConst.GetResolution();
			float			resRatio = GameConst.GetResolutionRatio();
			// Screen height in UI units left after the navigation bar. For example, 720 / 1.0 −
			// 120 gives 600.
			float			resNumY = (resolution.y / resRatio) - dispSize.y;

			// 制限領域の右・上座標値を計算します.
			float diffY = 0;
			// Content height is every header plus the rows of open headers. With one open header
			// 50 high and 20 rows 40 high, diffY is 850.
			if (titles_ != null && titleInfoes_ != null) {
				for (int i = 0; i < titleElemNum_; i++) {
					diffY += titleDispSize_.y;
					if (titles_[i] != null && !titles_[i].IsFold()) {
						diffY += itemDispSize_.y * titleInfoes_[i].itemNum;
					}
				}
			}
			// Continuing the example, yMin = 600 − 850 = −250, so the list can scroll by 250
			// units.
			scrollLimitRect_ = Rect.MinMaxRect(0.0f, resNumY - diffY, 0.0f, 0.0f);

			// 制限領域の左・下座標値を補正します.
			if (scrollLimitRect_.yMin > 0.0f) {
				// If the content fits on screen, yMin becomes 0 and the range collapses to 0,
				// which disables scrolling.
				scrollLimitRect_.yMin = 0.0f;
			}

			// スクロール位置を制限領域の範囲内に補正します.
			if (scrollPos_.x < scrollLimitRect_.xMin) {
				// xMin and xMax are both 0, so this always resets horizontal scroll to 0.
				scrollPos_.x = scrollLimitRect_.xMin;
			} else if (scrollPos_.x > scrollLimitRect_.xMax) {
				scrollPos_.x = scrollLimitRect_.xMax;
			}
			if (scrollPos_.y < scrollLimitRect_.yMin) {
				scrollPos_.y = scrollLimitRect_.yMin;
			} else if (scrollPos_.y > scrollLimitRect_.yMax) {
				scrollPos_.y = scrollLimitRect_.yMax;
			}

			// スロールを考慮して表示位置を計算します.
			itemDispBasePos_.x += -scrollPos_.x;
			// A negative scroll such as −250 adds 250 to the base Y, which moves all headers and
			// rows up.
			itemDispBasePos_.y += -scrollPos_.y;

		}

		// 表示の設定をします.
		private void SetupDisp() {
			// 表示オブジェクトが存在しない.
			if (dispObj_ == null) {
				// Without a display object there is no Transform to move.
				return;
			}

			// Transformを設定します.
			Transform	trans = dispObj_.GetTransform();

			// 表示位置を設定します.
			trans.localPosition = pos_;
		}

		// スクロールバーの表示を設定します.
		private void SetupScrollBarDisp() {
			// スクロールバーのコントロールが存在していない.
			UIWindowCtrl	scrCtrl	= scrCtrl_;
			// Each scroll bar step needs the control from Init.
			if (scrCtrl == null) {
				return;
			}

			// スクロールが可能かどうか（制限領域が０の場合は不可能）.
			bool	isEnableScroll = scrollLimitRect_.yMin < 0.0f;

			// スクロールバーのコントロールを設定します.
			scrCtrl.SetEnable(true);
			// The bar is shown only when yMin < 0. That also keeps the divisions by yMin below
			// from dividing by zero.
			scrCtrl.SetDisp(isDisp_ && isEnableScroll);

			// スクロールが可能な場合は.
			if (isEnableScroll) {
				// コントロールの座標・スケール・表示サイズを算出します.
				Vector2	basePos		= HomeNaviBar.GetSuitableDispSize();
				Vector3 scrlBarPos;
				Vector3 scrlBarScale;
				Vector2	scrlBarDispSize = new Vector2();
				{
					// 解像度に合わせた領域を取得します.
					Vector2	resolution = GameConst.GetResolution();
					float	resRatio   = GameConst.GetResolutionRatio();
					// Margins and the bar width are scaled by resolution and DPI, so the bar keeps
					// a steady physical size.
					float	dpiRatio   = GameConst.GetDpiRatio();

					// 制限領域とスクロールバーの上下間隔を計算.
					float posYDiffBase	= 4.0f / resRatio * dpiRatio;

					// ナビバー表示領域を帯域領域から除外した表示領域を計算.
					float resNumY = (resolution.y / resRatio) - (basePos.y + posYDiffBase * 2.0f);

					// スクロールバーの座標オフセットを取得します.
					float	scrlBarOffsetY	= resNumY * (scrollPos_.y / scrollLimitRect_.yMin) * (-scrollLimitRect_.yMin / (resNumY + -scrollLimitRect_.yMin));

					// スクロールバーの表示サイズを算出.
					scrlBarDispSize.x = 12.0f / resRatio * dpiRatio;
					// Bar length is track² / (track + overflow), and its offset is track × (scroll
					// / yMin) × overflow / (track + overflow). With track 600 and overflow 250,
					// the length is about 423.5 and the largest offset about 176.5, which sum to
					// 600, so at full scroll the bar reaches the bottom of the track.
					scrlBarDispSize.y = resNumY * resNumY / (resNumY + -scrollLimitRect_.yMin);

					// スクロールバーの表示座標を算出.
					scrlBarPos.x = (resolution.x / resRatio) * 0.5f - ((scrlBarDispSize.x * 0.5f) + posYDiffBase);
					// Y starts 400 above the navigation bar and margin, moves down by the scroll
					// offset, then by half the bar length because the position is the bar's
					// center.
					scrlBarPos.y = 400.0f + -(basePos.y + posYDiffBase + scrlBarOffsetY) - (scrlBarDispSize.y * 0.5f);

					// スクロールバーの表示Ｚ座標を設定.
					scrlBarPos.z = SCRL_BAR_POS_Z;

					// スクロールバーの表示スケールを算出.
					scrlBarScale = new Vector3(0.625f, 0.625f, 1.0f);

					// スクロールバーの表示サイズをスケールで除外補正.
					scrlBarDispSize.x /= 0.625f;
					// The size is divided by the 0.625 scale, so after scaling the bar shows at
					// the computed size.
					scrlBarDispSize.y /= 0.625f;
				}

				// スクロールバーの表示を設定.
				scrCtrl.SetPos(scrlBarPos);
				scrCtrl.SetScale(scrlBarScale);
				scrCtrl.SetSize(scrlBarDispSize);
			}
		}

		// タイトルの設定をします.
		private void SetupTitleDisp() {
			// タイトルが存在しない.
			if (titles_ == null) {
				return;
			}

			// Every header slot is laid out each frame. Slots without a real header are hidden,
			// not skipped.
			for (int titleIndex = 0; titleIndex < TITLE_NUM; titleIndex++) {
				// タイトルが存在しない.
				if (titles_[titleIndex] == null) {
					continue;
				}

				// この列に該当するタイトルを取得.
				int				dispTitleIndex	= titleIndex;

				// 有効なタイトルかどうか.
				bool			isEnableTitle	= (dispTitleIndex >= 0 && dispTitleIndex < titleElemNum_);

				// Ｙ座標を計算.
				float	posY = -(titleDispSize_.y * 0.5f);
				// A header's center is half a header height below the top, and each earlier header
				// moves it down by that header's height plus its rows if open. For example, with
				// header 50, rows 40 and 20 open rows, header 1 sits at −25 − 50 − 800 = −875.
				if ( isEnableTitle ) {
					for ( int i = 0; i < dispTitleIndex ; i++ ) {
						posY += -titleDispSize_.y;
						if ( !titles_[i].IsFold() ) {
							posY += -(itemDispSize_.y * titleInfoes_[i].itemNum);
						}
					}
				}

				// 表示フラグを設定.
				titles_[titleIndex].SetDisp(isDisp_ && isEnableTitle);

				// タイトルのメッセージを設定.
				if (isEnableTitle) {
					// Text is written every frame, so changes to titleInfoes_ show on the next
					// Update.
					titles_[titleIndex].SetItemName(titleInfoes_[dispTitleIndex].itemName);
					titles_[titleIndex].SetItemNum(titleInfoes_[dispTitleIndex].itemNum);
				} else {
					titles_[titleIndex].SetItemName(System.String.Empty);
					titles_[titleIndex].SetItemNum(0);
				}

				// 表示位置を設定.
				titles_[titleIndex].SetDispPos(itemDispBasePos_ + new Vector3(0.0f, posY, 0.0f));

				// 表示サイズを設定.
				titles_[titleIndex].SetDispSize(titleDispSize_);

				// 表示Ｚ座標を設定.
				titles_[titleIndex].SetDispRangeZ(-0.2f);

				// タイトルを更新.
				titles_[titleIndex].Update();

				// 決定状態なら押された状態をリセット.
				if (titles_[titleIndex].IsButtonDecide()) {
					// ボタンをリセットします.
					titles_[titleIndex].ResetButton();

					// 開閉可能ならば.
					if (titles_[titleIndex].IsFoldable()) {

						// 開閉状態を反転させます.
						titles_[titleIndex].SetFold(!titles_[titleIndex].IsFold());

						// 開く／閉じる音.
						SoundManager.Play("KET01");
					}
				}
			}
		}

		// アイテムの設定をします.
		private void SetupItemDisp() {
			// アイテムが存在しない.
			if (items_ == null) {
				return;
			}

			// 現在スクロール位置から求められる表示されているアイテムのインデックスを取得.
			int		baseItemIndex;
			{
				// This finds the first data row at the top of the view by walking down from the
				// scroll offset. Each new header subtracts a header height and each whole row
				// subtracts a row height. With scroll −250, header 50 and rows 40: 250 → 200 → 160
				// → 120 → 80 → 40 → 0, which gives baseItemIndex 5.
				int		tempBase = 0;
				int		tempOldTitleIndex = -1;
				float	tempPosY = -scrollPos_.y;
				while (true) {
					// The header height is subtracted only once per header, when an item's
					// titleIndex differs from the previous one.
					if (itemInfoes_[tempBase].titleIndex != tempOldTitleIndex) {
						tempPosY -= titleDispSize_.y;
						tempOldTitleIndex = itemInfoes_[tempBase].titleIndex;
					}
					if (tempPosY <= 0.0f) {
						break;
					}
					if (tempPosY >= itemDispSize_.y) {
						tempPosY -= itemDispSize_.y;
						++tempBase;
					} else {
						break;
					}
				}
				// This counts only rows passed while walking. It is 0 when the list is not
				// scrolled.
				baseItemIndex = tempBase;
			}

			// パフォーマンス効率化用のインデックスを取得.
			int		rotNum  = 0;
			int		rotRest = 0;
			bool	isItemRotate = false;
			// Once baseItemIndex reaches 4, slots are shifted in steps of 20 so the pool covers
			// indexes baseItemIndex − 3 to baseItemIndex + 16. For base 5, rotNum is 0 and rotRest
			// is 1, so slots 0 and 1 show 20 and 21 and slots 2 to 19 show 2 to 19.
			if (ITEM_ROTATE_WITHHOLD_NUM <= baseItemIndex) {
				rotNum       = (baseItemIndex - ITEM_ROTATE_WITHHOLD_NUM) / ITEM_NUM;
				rotRest      = (baseItemIndex - ITEM_ROTATE_WITHHOLD_NUM) - (ITEM_NUM * rotNum);
				isItemRotate = true;
			}


			// アイテムを更新.
			for (int itemIndex = 0; itemIndex < ITEM_NUM; itemIndex++) {
				// アイテムが存在しない.
				if (items_[itemIndex] == null) {
					continue;
				}

				// この行に該当するアイテムインデックスを算出.
				int		dispItemIndex = itemIndex;
				if (isItemRotate) {
					// Each slot always shows an index congruent to its own slot number modulo 20,
					// so a row that stays on screen keeps the same control while scrolling.
					dispItemIndex += ITEM_NUM * (rotNum + ((itemIndex <= rotRest) ? 1 : 0));
					if (dispItemIndex >= itemElemNum_) {
						// Past the end of the data, the slot falls back one step to the earlier
						// index it maps to.
						dispItemIndex -= ITEM_NUM;
					}
				}

				// 実際のアイテムインデックスを取得.
				int		actualItemIndex = -1;
				// dispItemIndex counts only rows under open headers. This loop turns it into the
				// matching itemInfoes_ index and skips items whose header is folded.
				if (dispItemIndex >= 0 && dispItemIndex < itemElemNum_) {
					int		cnt = 0;
					for (int i = 0; i < itemElemNum_; i++) {
						if (!titles_[itemInfoes_[i].titleIndex].IsFold()) {
							if (cnt == dispItemIndex) {
								actualItemIndex = i;
								break;
							}
							++cnt;
						}
					}
				}

				// 有効なアイテムかどうか.
				bool	isEnableItem = (actualItemIndex >= 0 && actualItemIndex < itemElemNum_);

				// 対象のタイトルが閉じているかどうか.
				bool	isTitleFold = false;
				// Rows that come from folded headers are hidden through this flag.
				if (isEnableItem) {
					isTitleFold = titles_[itemInfoes_[actualItemIndex].titleIndex].IsFold();
				}

				// Ｙ座標を計算.
				float	posY = 0.0f;
				if (isEnableItem) {
					// This puts the row center below every header up to and including its own,
					// plus dispItemIndex rows. For example, header 50, rows 40 and dispItemIndex 2
					// give −20 − 50 − 80 = −150.
					posY  = -(itemDispSize_.y * 0.5f);
					posY += -(titleDispSize_.y * (1 + itemInfoes_[actualItemIndex].titleIndex) + itemDispSize_.y * dispItemIndex);
				}

				// 表示フラグを設定.
				items_[itemIndex].SetDisp(isDisp_ && isEnableItem && !isTitleFold);

				// アイテムを設定.
				items_[itemIndex].SetItemID(isEnableItem ? itemInfoes_[actualItemIndex].itemID : System.String.Empty);

				// 表示位置を設定.
				items_[itemIndex].SetDispPos(itemDispBasePos_ + new Vector3(0.0f, posY, 0.0f));

				// 表示サイズを設定.
				items_[itemIndex].SetDispSize(itemDispSize_);

				// 表示Ｚ座標を設定.
				items_[itemIndex].SetDispRangeZ(-0.2f);

				// アイテムを更新.
				items_[itemIndex].Update();

				// 決定状態なら押された状態をリセット.
				if (items_[itemIndex].IsButtonDecide()) {
					// ボタンをリセットします.
					items_[itemIndex].ResetButton();

					// アイテム決定フラグをＯＮにします.
					isDecide_ = true;

					// 結果のアイテムインデックスを設定します.
					resultItemIndex_ = actualItemIndex;
				}

				// アイコンボタンの押された状態ならばリセット.
				if (items_[itemIndex].IsIconButtonDecide()) {
					// ボタンをリセットします.
					items_[itemIndex].ResetIconButton();

					// アイコンボタンの決定フラグをＯＮにします.
					isIconButtonDecide_ = true;

					// 結果のアイテムインデックスを設定します.
					resultItemIndex_ = actualItemIndex;
				}
			}
		}

		private void AddItemAndTitleInfo(string categoryName, Dictionary<string, List<string>> categorizedData)
		{
			foreach (var categoryData in categorizedData)
			{
				//UI系だと制限があるので仕方なくTextMngを使用
				TitleInfo titleInfo = new TitleInfo();

				// The header text comes from categoryName, not from the dictionary key, so every
				// entry added in one call gets the same title text.
				var langText = TextMng.GetTextObj("MES_EnemyEncyc_Menu_" + categoryName).GetDispText(0);
				titleInfo.itemName = langText;

				titleInfo.itemNum = categoryData.Value.Count;

				titleInfoes_.Add(titleInfo);

				foreach(string id in categoryData.Value) {
					ItemInfo itemInfo = new ItemInfo ();

					itemInfo.itemID = id;
					// This points at the header added just above. That works because headers and
					// their items are appended in the same pass.
					itemInfo.titleIndex = titleInfoes_.Count-1;

					itemInfoes_.Add(itemInfo);
				}
			}
		}
	};

}
