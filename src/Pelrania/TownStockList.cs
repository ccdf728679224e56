/*
 * Shows a scrolling list of either dungeon floors or quests, built from player and town data into
 * row records and drawn through a fixed pool of four title objects and twenty row objects plus one
 * scroll bar window. A setup call (SetupDungeonFloorInfo or SetupQuestInfo) rebuilds the title and
 * row records, sets the row mode and clears the press flags. Each Update call then computes sizes
 * and scroll limits, clamps the scroll position, places the scroll bar, and maps pool slots onto
 * the rows currently in view. Button presses seen on the pool objects during Update are latched
 * into flags plus a row index, which callers read and clear through the Is, Reset and GetResult
 * methods. The constructor creates all objects and starts in floor mode with no dungeon;
 * PreDestroy must be called to release the pool objects, the scroll bar control and the
 * GameObject.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using solritor;


namespace Pelrania {
public class TownStockList : CommonPartsBase {

	// ウィンドウ情報リスト
	static private UIWindowBuildInfo[] g_winInfoList = {
		new UIWindowBuildInfo("WinTowSLSB", Vector3.zero, Vector2.zero, GameConst.CommonScrollBarUvs, false, "common/scroll_bar_01", string.Empty)
	};



	/// <summary>
	/// Depth of the scroll bar, offset by -0.225 from the z of -17 that itemDispBasePos_ gives the
	/// titles and rows.
	/// </summary>
	private const float SCRL_BAR_POS_Z = -17.225f;

	/// <summary>
	/// Size of the title pool; only the first titleElemNum_ slots are shown, and both setups set
	/// that to one, so slots 1 to 3 stay hidden.
	/// </summary>
	private const int TITLE_NUM = 4;
	/// <summary>
	/// Size of the row pool, reused by SetupItemDisp so that row k is drawn by slot k mod 20; the
	/// list itself can hold more rows than this.
	/// </summary>
	private const int ITEM_NUM = 20;
	/// <summary>
	/// Rows kept above the first visible row before slots are recycled; used only in the rotation
	/// arithmetic of SetupItemDisp.
	/// </summary>
	private const int ITEM_ROTATE_WITHHOLD_NUM = 4;

	/// <summary>
	/// Holds the GameObject made in Init, which parents the pool objects and the scroll bar;
	/// SetupDisp moves it to pos_.
	/// </summary>
	private DispObject dispObj_;

	private ShopStockTitle[] titles_;
	private ShopStockItem[] items_;

	/// <summary>
	/// Created in Init and released through PreDestroy in Term.
	/// </summary>
	private TextTagParser parser_;

	/// <summary>
	/// Selects which data the records hold; it also picks the row mode given to ShopStockItem and
	/// whether the floor banner height is taken off the layout.
	/// </summary>
	public enum Mode {
		DungeonFloor,	// ダンジョン階層
		Quest,			// クエスト
		Num
	}
	/// <summary>
	/// One per title; itemNum is the count of rows under it and drives layout heights, itemMax is
	/// passed to the title for display, and both setups give them the same total.
	/// </summary>
	private struct TitleInfo {
		public string itemName;
		public int itemNum;
		public int itemMax;
	}
	/// <summary>
	/// One per list row, copied into a pool slot by SetupItemDisp. In floor mode itemQuantity holds
	/// the floor number read back by GetResultItemFloor and GetItemFloor; titleIndex must be a
	/// valid index into titles_ because the fold checks index it directly.
	/// </summary>
	private struct ItemInfo {
		// 共通
		public bool isGrayOut;
		public string itemID;
		public string itemKey;
		public int itemQuantity;
		public string iconItemID;
		public bool isIconButtonUse;
		public bool isButtonUse;
		public Vector2 buttonPosRatio;
		public Vector2 buttonSizeRatio;
		public GameConst.CommonButtonType buttonType;
		public string buttonText;
		public bool isRadioButtonUse;
		public Vector2 radioButtonPosRatio;
		public Vector2 radioButtonSizeRatio;

		// 階層移動用
		public int titleIndex;

		/// <summary>
		/// Assigns every field so the struct is fully initialised; titleIndex starts at -1 and each
		/// setup then overwrites it with 0.
		/// </summary>
		public ItemInfo(string _itemID) {
			isGrayOut = false;
			itemID = _itemID;
			itemKey = string.Empty;
			itemQuantity = 0;
			iconItemID = string.Empty;
			isIconButtonUse = false;
			isButtonUse = false;
			buttonPosRatio = Vector2.zero;
			buttonSizeRatio = Vector2.zero;
			buttonType = GameConst.CommonButtonType.Affirmative;
			buttonText = string.Empty;
			isRadioButtonUse = false;
			radioButtonPosRatio = Vector2.zero;
			radioButtonSizeRatio = Vector2.zero;
			titleIndex = -1;
		}
	}
	/// <summary>
	/// Rebuilt by each setup and set to null by ReleaseItemInfo; its count is mirrored in
	/// titleElemNum_.
	/// </summary>
	private List<TitleInfo> titleInfoes_;
	/// <summary>
	/// Rows in display order; itemElemNum_ must equal its count, since the result getters and
	/// SetupItemDisp bound indexes by itemElemNum_.
	/// </summary>
	private List<ItemInfo> itemInfoes_;

	private Mode mode_;
	/// <summary>
	/// Lets callers tell which dungeon the current floor list shows; may be null, as Init passes
	/// null.
	/// </summary>
	private string floorDungeonID_;
	private bool isFloorForAutoPilot_;
	private bool isQuestForCleared_;

	/// <summary>
	/// Local position of the whole list, applied to the transform of dispObj_ on each Update.
	/// </summary>
	private Vector3 pos_;
	/// <summary>
	/// Scroll offset; SetupDispInfo clamps it into scrollLimitRect_, so y runs from yMin (most
	/// scrolled, zero or negative) up to 0 and x stays 0.
	/// </summary>
	private Vector2 scrollPos_;
	/// <summary>
	/// Allowed scroll range, recomputed on each Update; xMin, xMax and yMax are 0 and yMin is 0 or
	/// negative.
	/// </summary>
	private Rect scrollLimitRect_;

	private int titleElemNum_;		// タイトル要素数
	private int itemElemNum_;		// アイテム要素数
	private Vector2 titleDispSize_;	// タイトル表示サイズ
	/// <summary>
	/// Anchor for titles and rows with the scroll already applied; titles and rows add downward
	/// offsets to it.
	/// </summary>
	private Vector3 itemDispBasePos_;
	private Vector2 itemDispSize_;	// アイテム表示サイズ

	// 修飾付きウィンドウ名
	private string winModifiedName_;
	// スクロールバー関連
	private UIWindowCtrl scrCtrl_ = null;

	// ボタン決定検知
		// アイテム系
	private bool isDecide_ = false;
	/// <summary>
	/// Each press flag is set by SetupItemDisp when a pool slot reports that press, and stays set
	/// until the matching Reset call or a new setup.
	/// </summary>
	private bool isIconButtonDecide_ = false;
	private bool isAddButtonDecide_ = false;
	private bool isRadioButtonDecide_ = false;
	/// <summary>
	/// Row index into itemInfoes_ of the latest press; when several slots report presses in one
	/// Update, the last slot in loop order wins.
	/// </summary>
	private int resultItemIndex_ = 0;
		// その他
	private int primaryHighlightItemIndex_ = -1;	// 最優先ハイライトアイテム係数
													// （　ハイライト一切無しも　-1で設定　）
	private int secondaryHighlightItemIndex_ = -1;	// 次点ハイライトアイテム係数
													// （　ハイライト一切無しも　-1で設定　）
	private int radioButtonCheckedItemIndex_ = -1;	// ラジオボタンチェック係数



// ----------------------------------
// 静的変数、静的メソッド
// ----------------------------------
	// インスタンス総数
	static private int totalIndex_ = 0;

// ----------------------------------
// 動的変数、動的メソッド
// ----------------------------------
	/// <summary>
	/// Constructor
	/// </summary>
	public TownStockList() {
		Init();
	}

	public void PreDestroy( ) {
		Term();
	}

	public void Update() {
		// SetupDispInfo must run first: it fills the sizes, scrollLimitRect_, the clamped
		// scrollPos_ and itemDispBasePos_ that the three steps after it read.
		SetupDispInfo();

		SetupDisp();
		SetupScrollBarDisp();
		SetupTitleDisp();
		SetupItemDisp();
	}

	/// <summary>
	/// UIの有効化、無効化
	/// </summary>
	/// <param name="isUIEnable">操作を有効にするならtrue、無効にするならfalse</param>
	public void SetUIEnable(bool isUIEnable) {
		// The null checks let this run after Term, which sets the arrays and scrCtrl_ to null.
		if (scrCtrl_ != null) {
			scrCtrl_.SetEnable(isUIEnable);
		}
		if (titles_ != null) {
			for (int i = 0; i < TITLE_NUM; ++i) {
				if (titles_[i] != null) {
					titles_[i].SetUIEnable(isUIEnable);
				}
			}
		}
		if (items_ != null) {
			for (int i = 0; i < ITEM_NUM; ++i) {
				if (items_[i] != null) {
					items_[i].SetUIEnable(isUIEnable);
				}
			}
		}
	}

	/// <summary>
	/// 表示設定　
	/// </summary>
	/// <param name="isDisp">表示するならtrue、しないならfalse・</param>
	public override void SetDisp(bool isDisp) {
		SetDisp(isDisp, false);
	}

	/// <summary>
	/// 表示設定
	/// </summary>
	/// <param name="isDisp">表示するならtrue、しないならfalse</param>
	/// <param name="isImmediately">即座に変更するならtrue、アニメーションと共に変更するならfalse</param>
	public override void SetDisp(bool isDisp, bool isImmediately) {
		// Stored so Update keeps applying it: each Update re-sets scroll bar, title and row
		// visibility from isDisp_ combined with whether each slot has content.
		isDisp_ = isDisp;

		if (scrCtrl_ != null) {
			scrCtrl_.SetDisp(isDisp_, isImmediately);
		}
		if (titles_ != null) {
			for (int i = 0; i < TITLE_NUM; ++i) {
				if (titles_[i] != null) {
					titles_[i].SetDisp(isDisp_, isImmediately);
				}
			}
		}
		if (items_ != null) {
			for (int i = 0; i < ITEM_NUM; ++i) {
				if (items_[i] != null) {
					items_[i].SetDisp(isDisp_, isImmediately);
				}
			}
		}
	}

	public void SetPos(Vector3 pos) {
		pos_ = pos;
	}

	public void SetScrollPos(Vector2 scrollPos) {
		scrollPos_ = scrollPos;
	}

	/// <summary>
	/// Returns the range from the last Update, so it is all zeros until Update has run once.
	/// </summary>
	public Rect GetScrollLimitRect() {
		return scrollLimitRect_;
	}

	/// <summary>
	/// 効果的な表示サイズの取得
	/// </summary>
	/// <returns>効果的な表示サイズ</returns>
	static public Vector2 GetSuitableDispSize() {
		// Screen size in layout units: native resolution divided by the resolution ratio, e.g.
		// 1080 by 1920 with a ratio of 1.5 gives 720 by 1280.
		Vector2 dispSize;

		Vector2 nativeResolution = GameConst.GetResolution();
		float resolutionRatio = GameConst.GetResolutionRatio();
		dispSize.x = nativeResolution.x / resolutionRatio;
		dispSize.y = nativeResolution.y / resolutionRatio;
		
		return dispSize;
	}

	/// <summary>
	/// ダンジョン階層情報のセットアップ
	/// </summary>
	/// <param name="dungeonID">対象ダンジョンのID</param>
	/// <param name="isInitializeAll">全ての状態を初期化するなら true、選択状態は保存するなら false</param>
	/// <param name="isForAutoPilot">このウィンドウが自動探索の為を想定した動作を行うなら true、自動探索の為の動作でないなら false</param>
	public void SetupDungeonFloorInfo(string dungeonID, bool isInitializeAll, bool isForAutoPilot) {
		// ダンジョン情報アイテム情報のセットアップ
		SetupDungeonFloorItemInfo(dungeonID, isInitializeAll, isForAutoPilot);
		// アイテムモードのセットアップ
		SetupItemMode();
		// 決定系メンバのリセット
		isDecide_				= false;
		isIconButtonDecide_		= false;
		isAddButtonDecide_		= false;
		isRadioButtonDecide_	= false;
		resultItemIndex_		= 0;
		// その他メンバのリセット
		if (!isForAutoPilot) {
			primaryHighlightItemIndex_	= -1;
		} else {
			// With auto pilot the primary highlight goes to the first row whose floor equals the
			// target floor; since the extra row at index 0 has quantity 0, target floor 3 lands on
			// index 3 and a target of 0 lands on the extra row. When no row matches, the previous
			// highlight index is left as it was.
			for (int i = 0; i < itemElemNum_; ++i) {
				if (itemInfoes_[i].itemQuantity == DungeonMng.GetInstance().GetTargetFloor()) {
					primaryHighlightItemIndex_	= i;
					break;
				}
			}
		}
		secondaryHighlightItemIndex_ = -1;
	}

	/// <summary>
	/// ダンジョン階層情報がセットアップされているかどうかの判定
	/// </summary>
	/// <returns>セットアップ済みならtrue、未セットアップならfalse</returns>
	public bool IsSetupDungeonFloorInfo() {
		// mode_ is set by the last setup, and Init runs the floor setup, so this is true from
		// construction until SetupQuestInfo is called.
		return (mode_ == Mode.DungeonFloor);
	}

	/// <summary>
	/// セットアップされているダンジョン階層情報の、ダンジョンのIDの取得
	/// </summary>
	/// <returns>値取得成功ならダンジョンのID、失敗ならnull</returns>
	public string GetDungeonFloorInfoDungeonID() {
		// Value from the last floor setup; null after construction and left unchanged by
		// SetupQuestInfo.
		return floorDungeonID_;
	}

	/// <summary>
	/// セットアップされているダンジョン階層情報の、自動探索の為を想定した動作を行うかどうかの判定
	/// </summary>
	/// <returns>行うならtrue、行わないならfalse</returns>
	public bool IsDungeonFloorInfoForAutoPilot() {
		return isFloorForAutoPilot_;
	}

	/// <summary>
	/// クエスト情報のセットアップ
	/// </summary>
	/// <param name="isForCleared">クリア済みクエストの情報をセットアップするなら true、現在進行中クエストの情報をセットアップするなら false</param>
	public void SetupQuestInfo(bool isForCleared) {
		// クエスト情報アイテム情報のセットアップ
		SetupQuestItemInfo(isForCleared);
		// アイテムモードのセットアップ
		SetupItemMode();
		// 決定系メンバのリセット
		isDecide_				= false;
		isIconButtonDecide_		= false;
		isAddButtonDecide_		= false;
		isRadioButtonDecide_	= false;
		resultItemIndex_		= 0;
		// その他メンバのリセット
		primaryHighlightItemIndex_	= -1;
		secondaryHighlightItemIndex_ = -1;
		// Unlike the floor setup, the quest setup also clears the radio button check index.
		radioButtonCheckedItemIndex_ = -1;
	}

	/// <summary>
	/// クエスト情報がセットアップされているかどうかの判定
	/// </summary>
	/// <returns>セットアップ済みならtrue、未セットアップならfalse</returns>
	public bool IsSetupQuestInfo() {
		return (mode_ == Mode.Quest);
	}

	/// <summary>
	/// セットアップされているクエスト情報が、クリア済みクエストの情報かどうかの判定
	/// </summary>
	/// <returns>クリア済みクエストの情報ならtrue、現在進行中クエストの情報ならfalse</returns>
	public bool IsQuestInfoForCleared() {
		return isQuestForCleared_;
	}

	/// <summary>
	/// 現在のスクロールをクリア
	/// </summary>
	public void ClearScroll() {
		// Takes effect on the next Update, which re-clamps and re-applies the position.
		scrollPos_ = Vector2.zero;
	}

	/// <summary>
	/// タイトル項目へのメッセージ入力を開始
	/// </summary>
	public void StartTitleMessageEnter() {
		if (titles_ != null) {
			// Only titles that hold a record are started, so pool slots at or beyond titleElemNum_
			// are skipped.
			for (int i = 0; i < titleElemNum_; ++i) {
				if (titles_[i] != null) {
					titles_[i].StartMessageEnter();
				}
			}
		}
	}

	/// <summary>
	/// 種別アイテム項目のボタン数を取得
	/// </summary>
	/// <returns>種別アイテム項目のボタン数</returns>
	public int GetItemButtonNum() {
		// Pool size, not the number of rows in the list.
		return ITEM_NUM;
	}

	/// <summary>
	/// 種別アイテム項目の全ボタンのリセット
	/// </summary>
	public void ResetAllItemButton() {
		if (items_ != null) {
			for (int i = 0; i < ITEM_NUM; ++i) {
				// Assumes every slot is non-null, which holds from Init until Term.
				items_[i].ResetAllButton();
			}
		}
	}

	/// <summary>
	/// 選ぶボタンの押下確認（　アイテム　）
	/// </summary>
	/// <returns>押下済みかならtrue、未押下ならfalse</returns>
	public bool IsDecide() {
		return isDecide_;
	}

	/// <summary>
	/// 選ぶボタンの押下情報のリセット（　アイテム　）
	/// </summary>
	public void ResetDecide() {
		isDecide_ = false;
	}

	/// <summary>
	/// 選ぶ円形アイコンボタンの押下確認（　アイテム　）
	/// </summary>
	/// <returns>押下済みかならtrue、未押下ならfalse</returns>
	public bool IsIconButtonDecide() {
		return isIconButtonDecide_;
	}

	/// <summary>
	/// 選ぶ円形アイコンボタンの押下情報のリセット（　アイテム　）
	/// </summary>
	public void ResetIconButtonDecide() {
		isIconButtonDecide_ = false;
	}

	/// <summary>
	/// 追加ボタンの押下確認（　アイテム　）
	/// </summary>
	/// <returns>押下済みかならtrue、未押下ならfalse</returns>
	public bool IsAddButtonDecide() {
		return isAddButtonDecide_;
	}

	/// <summary>
	/// 追加ボタンの押下情報のリセット（　アイテム　）
	/// </summary>
	public void ResetAddButtonDecide() {
		isAddButtonDecide_ = false;
	}

	/// <summary>
	/// ラジオボタンの押下確認（　アイテム　）
	/// </summary>
	/// <returns>押下済みかならtrue、未押下ならfalse</returns>
	public bool IsRadioButtonDecide() {
		return isRadioButtonDecide_;
	}

	/// <summary>
	/// ラジオボタンの押下情報のリセット（　アイテム　）
	/// </summary>
	public void ResetRadioButtonDecide() {
		isRadioButtonDecide_ = false;
	}

	/// <summary>
	///  押下済み結果アイテムインデックスの取得
	/// </summary>
	/// <returns>取得成功ならば押下済みアイテムインデックス、失敗ならば -1</returns>
	public int GetResultItemIndex() {
		// Returns 0 after each setup until a press is latched, so read a press flag before relying
		// on it.
		return resultItemIndex_;
	}

	/// <summary>
	///  押下済み結果アイテムＩＤの取得
	/// </summary>
	/// <returns>取得成功ならば押下済みアイテムＩＤ、失敗ならば null</returns>
	public string GetResultItemID() {
		// Shared pattern of the GetResult getters: a null list or an index outside 0 to
		// itemElemNum_ - 1 gives the fallback value.
		if ((itemInfoes_ != null)
		&&	(resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_)
		) {
			return itemInfoes_[resultItemIndex_].itemID;
		}
		return null;
	}

	/// <summary>
	///  押下済み結果アイテムキーの取得
	/// </summary>
	/// <returns>取得成功ならば押下済みアイテムキー、失敗ならば null</returns>
	public string GetResultItemKey() {
		if ((itemInfoes_ != null)
		&&	(resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_)
		) {
			return itemInfoes_[resultItemIndex_].itemKey;
		}
		return null;
	}

	/// <summary>
	///  押下済み結果アイテムの階層の取得
	/// </summary>
	/// <returns>取得成功ならば押下済みアイテムの階層、失敗ならば 0</returns>
	public int GetResultItemFloor() {
		if ((itemInfoes_ != null)
		&&	(resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_)
		) {
			// In floor mode this is the floor number (row index + 1, or 0 for the extra auto pilot
			// row); in quest mode itemQuantity stays 0.
			return itemInfoes_[resultItemIndex_].itemQuantity;
		}
		return 0;
	}

	/// <summary>
	///  押下済み結果アイコンアイテムＩＤの取得
	/// </summary>
	/// <returns>取得成功ならば押下済みアイコンアイテムＩＤ、失敗ならば null</returns>
	public string GetResultIconItemID() {
		if ((itemInfoes_ != null)
		&&	(resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_)
		) {
			return itemInfoes_[resultItemIndex_].iconItemID;
		}
		return null;
	}

	/// <summary>
	/// 押下済み結果アイテムのグレーアウト状態の取得
	/// </summary>
	/// <returns>グレーアウト状態ならばtrue、非グレーアウト状態ならばfalse</returns>
	public bool IsResultItemGrayOut() {
		if ((itemInfoes_ != null)
		&&	(resultItemIndex_ >= 0 && resultItemIndex_ < itemElemNum_)
		) {
			return itemInfoes_[resultItemIndex_].isGrayOut;
		}
		return false;
	}

	/// <summary>
	/// 指定アイテムの階層の取得
	/// </summary>
	/// <param name="itemIndex">対象のアイテムインデックス</param>
	/// <returns>取得成功ならば指定アイテムの階層、失敗ならば 0 </returns>
	public int GetItemFloor(int itemIndex) {
		if ((itemInfoes_ != null)
		&&	(itemIndex >= 0 && itemIndex < itemElemNum_)
		) {
			// Takes a row index into itemInfoes_, not a pool slot number.
			return itemInfoes_[itemIndex].itemQuantity;
		}
		return 0;
	}

	/// <summary>
	/// 最優先ハイライトアイテムインデックスのセット
	/// （　ハイライトの表示しないなら -1　）
	/// </summary>
	/// <param name="itemIndex">最優先ハイライトアイテムインデックス、または -1 </param>
	public void SetPrimaryHighlightItemIndex(int itemIndex) {
		// Not range-checked; an index that matches no row highlights nothing.
		primaryHighlightItemIndex_ = itemIndex;
	}

	/// <summary>
	/// 最優先ハイライトアイテムインデックスのリセット
	/// （　ハイライトを表示しないようにする　）
	/// </summary>
	public void ResetPrimaryHighlightItemIndex() {
		primaryHighlightItemIndex_ = -1;
	}

	/// <summary>
	/// 次点ハイライトアイテムインデックスのセット
	/// （　ハイライトの表示しないなら -1　）
	/// </summary>
	/// <param name="itemIndex">次点ハイライトアイテムインデックス、または -1 </param>
	public void SetSecondaryHighlightItemIndex(int itemIndex) {
		// When the same row is both primary and secondary, SetupItemDisp shows it with the
		// secondary highlight type 1.
		secondaryHighlightItemIndex_ = itemIndex;
	}

	/// <summary>
	/// 次点ハイライトアイテムインデックスのリセット
	/// （　ハイライトを表示しないようにする　）
	/// </summary>
	public void ResetSecondaryHighlightItemIndex() {
		secondaryHighlightItemIndex_ = -1;
	}

	/// <summary>
	/// ラジオボタンのチェック状態のアイテムインデックスの取得
	/// </summary>
	/// <returns>チェック状態のあるアイテムならば、そのアイテムインデックスを、
	///			 全て非チェック状態ならば -1 を返す 
	/// </returns>
	public int GetRadioButtonCheckedItemIndex() {
		return radioButtonCheckedItemIndex_;
	}

	/// <summary>
	/// ラジオボタンのチェック状態のアイテムインデックスのセット
	/// </summary>
	/// <param name="itemIndex">対象のアイテムインデックス</param>
	public void SetRadioButtonCheckedItemIndex(int itemIndex) {
		// Compared against row indexes in SetupItemDisp; a single stored index means at most one
		// row shows as checked.
		radioButtonCheckedItemIndex_ = itemIndex;
	}

	/// <summary>
	/// ラジオボタンのチェック状態のアイテムインデックスのリセット
	/// </summary>
	public void ResetRadioButtonCheckedItemIndex() {
		radioButtonCheckedItemIndex_ = -1;
	}


	/// <summary>
	/// 初期化
	/// </summary>
	private void Init() {
		// Each instance takes the next value of the static counter, and the base window name gets
		// _0, _1 and so on appended, so several lists can register scroll bars with UIMng under
		// different names.
		int resNum = totalIndex_++;

		// 表示オブジェクトを作成
		dispObj_ = new DispObject();
		solritor.Debug.Assert(dispObj_ != null);
		GameObject gameObj = new GameObject("TownStockList_");
		solritor.Debug.Assert(gameObj != null);
		dispObj_.SetGameObject(gameObj);
		dispObj_.SetTransform(gameObj.transform);

		// スクロールバーを登録
		winModifiedName_ = g_winInfoList[0].name_ + "_" + resNum;
		// The shared template is cloned and renamed so the static entry itself is left as it is.
		UIWindowBuildInfo winModifiedInfo = g_winInfoList[0].Clone();
		winModifiedInfo.name_ = winModifiedName_;
		UIMng.GetInstance().AddWindow(winModifiedInfo);
		// Looked up by the name just registered; if the lookup fails scrCtrl_ stays null and every
		// scroll bar step is skipped.
		scrCtrl_ = UIMng.GetInstance().SearchControlByName(winModifiedName_) as UIWindowCtrl;
		if (scrCtrl_ != null) {
			scrCtrl_.SetParentGameObject(gameObj);
		}

		// タイトルを作成
		titles_ = new ShopStockTitle[TITLE_NUM];
		solritor.Debug.Assert(titles_ != null);
		for (int i = 0; i < TITLE_NUM; ++i) {
			// Slot 0 is built with null and each later slot is given slot 0; titles are put in
			// NoNumber mode and made not foldable, so the fold toggle in SetupTitleDisp does
			// nothing while that stays false.
			titles_[i] = new ShopStockTitle(i, gameObj, (i == 0) ? null : titles_[0]);
			solritor.Debug.Assert(titles_[i] != null);
			titles_[i].SetMode(ShopStockTitle.Mode.NoNumber);
			titles_[i].SetFoldable(false);
		}

		// アイテムを作成
		items_ = new ShopStockItem[ITEM_NUM];
		solritor.Debug.Assert(items_ != null);
		for (int i = 0; i < ITEM_NUM; ++i) {
			// Same pattern as the titles: slot 0 gets null, each later slot gets slot 0.
			items_[i] = new ShopStockItem(i, gameObj, (i == 0) ? null : items_[0]);
			solritor.Debug.Assert(items_[i] != null);
		}

		// パーサーの作成
		CreateTagParser();

		// ダンジョン階層情報のセットアップ
		SetupDungeonFloorInfo(null, false, false);

		// 他のメンバの初期化
		isDisp_ = true;

		// The floor setup above, run with a null dungeon, leaves one title and one row for floor
		// 1, so the list has content before any caller sets it up.
		pos_ = Vector3.zero;
		scrollPos_ = Vector2.zero;
		scrollLimitRect_ = Rect.MinMaxRect(0f, 0f, 0f, 0f);

		titleDispSize_ = Vector2.zero;
		itemDispBasePos_ = Vector3.zero;
		itemDispSize_ = Vector2.zero;
	}


	/// <summary>
	/// 終了
	/// </summary>
	private void Term() {
		// パーサーの破棄
		DestroyTagParser();

		// アイテム情報の解放
		ReleaseItemInfo();

		// アイテムを破棄
		if (items_ != null) {
			// Pool objects get PreDestroy before the GameObject that parents them is destroyed at
			// the end.
			for (int i = 0; i < ITEM_NUM; ++i) {
				if (items_[i] != null) {
					items_[i].PreDestroy();
					items_[i] = null;
				}
			}
			items_ = null;
		}

		// タイトルを破棄
		if (titles_ != null) {
			for (int i = 0; i < TITLE_NUM; ++i) {
				if (titles_[i] != null) {
					titles_[i].PreDestroy();
					titles_[i] = null;
				}
			}
			titles_ = null;
		}

		// スクロールバーを削除
		if (scrCtrl_ != null) {
			// Detached from the list GameObject first, then removed from UIMng; both steps come
			// before that GameObject is destroyed.
			scrCtrl_.SetParentGameObject(null);
		}
		if (scrCtrl_ != null) {
			UIMng.GetInstance().DeleteControl(scrCtrl_);
			scrCtrl_ = null;
		}

		// 表示オブジェクトを削除
		if (dispObj_ != null) {
			GameObject gameObj = dispObj_.GetGameObject();
			if (gameObj != null) {
				// Unity defers the actual destruction to the end of the current frame.
				GameObject.Destroy(gameObj);
				dispObj_.SetGameObject(null);
			}
			dispObj_ = null;
		}
	}

	/// <summary>
	/// ダンジョン階層アイテム情報のセットアップ
	/// </summary>
	/// <param name="dungeonID">対象ダンジョンのID</param>
	/// <param name="isInitializeAll">全ての状態を初期化するなら true、選択状態は保存するなら false</param>
	/// <param name="isForAutoPilot">このウィンドウが自動探索の為を想定した動作を行うなら true、自動探索の為の動作でないなら false</param>
	private void SetupDungeonFloorItemInfo(string dungeonID, bool isInitializeAll, bool isForAutoPilot) {
		// Drops the old lists and counts before the mode and new lists are set.
		ReleaseItemInfo();

		// モードの設定
		mode_ = Mode.DungeonFloor;

		floorDungeonID_ = dungeonID;
		isFloorForAutoPilot_ = isForAutoPilot;

		titleInfoes_ = new List<TitleInfo>();
		itemInfoes_ = new List<ItemInfo>();

		// プレイヤーの到達済み最高階層を取得
		int myHighestFloor = PlayerDataHelper.GetDungeonMyHighestFloor(dungeonID);

		// Defaults used when the dungeon ID is null, empty or unknown: one floor with time 0,
		// giving a single row for floor 1.
		int numFloors = 1;
		float floorTime = 0f;
		titleElemNum_ = 1;	// タイトル項目は１個
		itemElemNum_ = 1;
		if (!string.IsNullOrEmpty(dungeonID)
		&&	TownData.Town.Dungeons.ContainsKey(dungeonID)
		) {
			numFloors = TownData.Town.Dungeons[dungeonID].NumFloors;
			floorTime = TownData.Town.Dungeons[dungeonID].FloorTime;
			itemElemNum_ = numFloors;
		}
		if (isForAutoPilot) {
			// The auto pilot list gets one extra row at index 0 with empty ID, key and icon and
			// quantity 0, shifting each floor row down by one; e.g. 10 floors give 11 rows.
			itemElemNum_ += 1;

			// 「UIにより -1 としている項目の事」
			{
				ItemInfo info = new ItemInfo(string.Empty);
				info.itemKey			= string.Empty;
				info.itemQuantity		= 0;
				info.iconItemID			= string.Empty;
				info.titleIndex			= ((titleElemNum_ > 0) ? 0 : -1);

				itemInfoes_.Add(info);
			}
		}

		// 項目情報を追加
		for (int i = 0; i < numFloors; ++i) {
			// ステートの取得
			string stateID;
			// The same ID goes on each floor row: empty when the event flag is set or no floor has
			// been reached, otherwise the fixed state ID.
			if (EventFlag.Get("DisableAutoBattle")) {
				stateID = string.Empty;
			} else if (myHighestFloor <= 0) {
				stateID = string.Empty;
			} else {
				stateID = "auto";
			}

			ItemInfo info = new ItemInfo(stateID);
			// Only reached floors (index below myHighestFloor) get a key and icon; the key is
			// floorTime times the floor number truncated to int, so floorTime 1.5 gives 1, 3 and 4
			// for floors 1 to 3.
			info.itemKey			= (i < myHighestFloor) ? ((int)(floorTime * (i + 1))).ToString() : string.Empty;
			info.itemQuantity		= (i + 1);
			info.iconItemID			= (i < myHighestFloor) ? "star" : string.Empty;
			if (isForAutoPilot) {
				// In auto pilot mode a floor is grayed out when it is beyond the highest reached
				// floor or beyond the target floor; with highest 5 and target 3, floors 4 and up
				// are gray.
				if ((i >= myHighestFloor)
				||	(i >= DungeonMng.GetInstance().GetTargetFloor())
				) {
					info.isGrayOut	= true;
				}
			}
			// Each row belongs to title 0, the only title.
			info.titleIndex			= ((titleElemNum_ > 0) ? 0 : -1);

			itemInfoes_.Add(info);
		}

		// アイテムに連動したタイトル情報を追加
		for (int i = 0; i < titleElemNum_; ++i) {
			TitleInfo titleInfo;
			titleInfo = new TitleInfo();
			if (isForAutoPilot) {
				titleInfo.itemName	= TextMng.GetTextObj("MES_Dungeon_Menu_AutoPilotFloorSelect").GetDispText(0);
			} else {
				titleInfo.itemName	= TextMng.GetTextObj("MES_Dungeon_Menu_TargetFloorSelect").GetDispText(0);
			}
			// The counts include the extra auto pilot row, so the layout height matches
			// itemInfoes_.
			titleInfo.itemNum		= itemElemNum_;
			titleInfo.itemMax		= itemElemNum_;

			titleInfoes_.Add(titleInfo);
		}
	}

	/// <summary>
	/// クエスト情報アイテム情報のセットアップ
	/// </summary>
	/// <param name="isForCleared">true の場合、クリア済みクエストのセットアップ。false の場合、現在進行中クエストのセットアップ</param>
	private void SetupQuestItemInfo(bool isForCleared) {
		ReleaseItemInfo();

		// モードの設定
		mode_ = Mode.Quest;

		isQuestForCleared_ = isForCleared;

		titleInfoes_ = new List<TitleInfo>();
		itemInfoes_ = new List<ItemInfo>();

		// プレイヤー情報を取得
		PlayerData player = PlayerMng.GetInstance().MyPlayer;

		titleElemNum_ = 1;	// タイトル項目は１個
		itemInfoes_ = new List<ItemInfo>();
		// With no player the row list stays empty and only the title record is built, giving zero
		// rows.
		if (player != null) {
			if (!isForCleared) {
				// 現在進行中クエストの情報を取得
				foreach (var pair in player.CurrentQuests) {
					// Each current quest maps one key to one quest name; the name becomes itemID
					// and is also the lookup name for QuestData.
					string currentQuestKey = pair.Key;
					string currentQuestName = pair.Value;
					ItemInfo info = new ItemInfo(currentQuestName);
					info.itemKey			= currentQuestKey;
					// Icon choice: a completed quest shows the fixed clear icon; otherwise the
					// quest's reward item, or a fixed gold ingredient ID when the reward is empty;
					// no icon when the quest data cannot be loaded.
					if (player.CompletedQuests.Contains(currentQuestName)) {
						info.iconItemID	= "clear";
					} else {
						QuestData questData = DataLoader.GetData<QuestData>(currentQuestName);
						if (questData != null) {
							if (!string.IsNullOrEmpty(questData.RewardItem)) {
								info.iconItemID = questData.RewardItem;
							} else {
								info.iconItemID = "ingredient_Gold";
							}
						} else {
							info.iconItemID = string.Empty;
						}
					}
					info.isIconButtonUse	= true;
					info.titleIndex			= ((titleElemNum_ > 0) ? 0 : -1);

					itemInfoes_.Add(info);
				}
			} else {
				// クリア済みクエストの情報を取得
				foreach (var pairVec in player.ClearedQuests) {
					string clearedQuestKey = pairVec.Key;
					// Cleared quests are grouped by key; each name in a group becomes its own row
					// sharing that key, so repeated names in a group give repeated rows.
					foreach (string clearedQuestData in pairVec.Value) {
						ItemInfo info = new ItemInfo(clearedQuestData);
						info.itemKey			= clearedQuestKey;
						info.iconItemID			= "star";
						info.isIconButtonUse	= true;
						info.titleIndex			= ((titleElemNum_ > 0) ? 0 : -1);

						itemInfoes_.Add(info);
					}
				}
			}
		}

		// アイテム情報を数値に基づいて並び変え
		itemElemNum_ = itemInfoes_.Count;
		// Sorted by key, then by ID, both ordinal and case-insensitive; keys compare character by
		// character, so "10" comes before "9".
		itemInfoes_.Sort(delegate(ItemInfo info1, ItemInfo info2) {
				// 進行中クエスト記録番号または周回数で比較
				if (info1.itemKey != info2.itemKey) {
					return string.Compare(info1.itemKey, info2.itemKey, StringComparison.OrdinalIgnoreCase);
				}
					// クエストデータのＩＤで比較
				if (info1.itemID != info2.itemID) {
					return string.Compare(info1.itemID, info2.itemID, StringComparison.OrdinalIgnoreCase);
				}
				return 0;
			} );

		// アイテムに連動したタイトル情報を追加
		for (int i = 0; i < titleElemNum_; ++i) {
			TitleInfo titleInfo;
			titleInfo = new TitleInfo();
			if (isForCleared) {
				titleInfo.itemName	= TextMng.GetTextObj("MES_Guild_Menu_ClearedQuest").GetDispText(0);
			} else {
				titleInfo.itemName	= TextMng.GetTextObj("MES_Guild_Menu_CurrentQuest").GetDispText(0);
			}
			// Both counts equal the number of rows found, zero when there are none.
			titleInfo.itemNum		= itemElemNum_;
			titleInfo.itemMax		= itemElemNum_;

			titleInfoes_.Add(titleInfo);
		}
	}

	/// <summary>
	/// アイテム情報の解放
	/// </summary>
	private void ReleaseItemInfo() {
		// Nulls the lists and zeroes the counts together; both setups call this first so no count
		// outlives the list it describes.
		titleInfoes_	= null;
		titleElemNum_	= 0;
		itemInfoes_		= null;
		itemElemNum_	= 0;
	}

	/// <summary>
	/// アイテムモードのセットアップ
	/// </summary>
	private void SetupItemMode() {
		if (items_ != null) {
			// Normal is only a fallback; each mode maps to its own row mode. Runs after the
			// records are built, so mode_ already holds the new mode.
			ShopStockItem.Mode mode = ShopStockItem.Mode.Normal;
			switch (mode_) {
			case Mode.DungeonFloor:	mode = ShopStockItem.Mode.Dungeon_FloorSelect;	break;
			case Mode.Quest:		mode = ShopStockItem.Mode.Guild_QuestSelect;	break;
			}
			for (int i = 0; i < ITEM_NUM; ++i) {
				items_[i].SetMode(mode);
			}
		}
	}

	/// <summary>
	/// 表示情報のセットアップ
	/// </summary>
	private void SetupDispInfo() {
		Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
		Vector2 tabSize = HomeTab.GetSuitableDispSize();
		Vector2 floorBannerSize = TownFloorBanner.GetSuitableDispSize();
		titleDispSize_ = ShopStockTitle.GetSuitableDispSize();
		itemDispSize_ = ShopStockItem.GetSuitableDispSize();

		// アイテム表示の起点位置の設定
		itemDispBasePos_ = new Vector3(0f, 400f + -naviBarSize.y, -17f);
		if (mode_ == Mode.DungeonFloor) {
			itemDispBasePos_.y += -floorBannerSize.y;
		}

		// スクロール限界Rectの設定
		Vector2 resolution = GameConst.GetResolution();
		float resolutionRatio = GameConst.GetResolutionRatio();
		// Visible list height: screen height in layout units minus nav bar and tab heights, and
		// minus the banner height in floor mode.
		float scrollLimitRectYMax = (resolution.y / resolutionRatio) - (naviBarSize.y + tabSize.y);
		if (mode_ == Mode.DungeonFloor) {
			scrollLimitRectYMax -= floorBannerSize.y;
		}

		//  スクロールバーする縦コンテンツサイズの計算
		float scrollContentsHeight = 0f;
		// Total content height: each title adds its own height plus, when not folded, itemNum
		// rows; e.g. one title of 50 with 12 rows of 100 gives 1250.
		if ((titles_ != null) && (titleInfoes_ != null)) {
			for (int i = 0; i < titleElemNum_; ++i) {
				scrollContentsHeight += titleDispSize_.y;
				if (titles_[i] != null) {
					if (!titles_[i].IsFold()) {
						scrollContentsHeight += itemDispSize_.y * titleInfoes_[i].itemNum;
					}
				}
			}
		}
		
		// スクロール限界Rectの調整
		scrollLimitRect_ = Rect.MinMaxRect(0f, scrollLimitRectYMax - scrollContentsHeight, 0f, 0f);
		// yMin is visible height minus content height, capped at 0: visible 800 and content 1250
		// give -450, while content shorter than the view gives 0, meaning no scrolling and no
		// scroll bar.
		if (scrollLimitRect_.yMin > 0) {
			scrollLimitRect_.yMin = 0f;
		}
		// The clamp keeps x at 0 and y within yMin to 0, which also pulls the position back when a
		// new setup makes the content shorter.
		if (scrollPos_.x < scrollLimitRect_.xMin) {
			scrollPos_.x = scrollLimitRect_.xMin;
		} else if (scrollPos_.x > scrollLimitRect_.xMax) {
			scrollPos_.x = scrollLimitRect_.xMax;
		}
		if (scrollPos_.y < scrollLimitRect_.yMin) {
			scrollPos_.y = scrollLimitRect_.yMin;
		} else if (scrollPos_.y > scrollLimitRect_.yMax) {
			scrollPos_.y = scrollLimitRect_.yMax;
		}

		// スクロール結果の反映
		itemDispBasePos_.x += -scrollPos_.x;
		itemDispBasePos_.y += -scrollPos_.y;
	}

	/// <summary>
	/// 表示のセットアップ
	/// </summary>
	private void SetupDisp() {
		if (dispObj_ == null) {
			return;
		}
		Transform trans = dispObj_.GetTransform();

		trans.localPosition = pos_;
	}

	/// <summary>
	/// スクロールバー表示のセットアップ
	/// </summary>
	private void SetupScrollBarDisp() {
		UIWindowCtrl ctrl = scrCtrl_;
		if (ctrl == null) {
			return;
		}

		// スクロールバーを表示するかどうかの判定
		bool enableScrollBar = scrollLimitRect_.yMin < 0f;

		// コントロールの操作有効、及び表示
		ctrl.SetEnable(true);
		// Visibility also follows isDisp_, so hiding the list hides the bar.
		ctrl.SetDisp(isDisp_ && enableScrollBar);

		// 表示するならば、スクロールバーのセットアップ
		if (enableScrollBar) {
			Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 tabSize = HomeTab.GetSuitableDispSize();
			Vector2 floorBannerSize = TownFloorBanner.GetSuitableDispSize();

			Vector2 resolution = GameConst.GetResolution();
			float resolutionRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			// Margin around the bar in layout units, scaled by DPI; the track length limitY is the
			// visible height minus this margin at both ends.
			float limitX = 4f / resolutionRatio * dpiRatio;
			float limitY = (resolution.y / resolutionRatio) - (naviBarSize.y + tabSize.y + (limitX * 2f));

			if (mode_ == Mode.DungeonFloor) {
				limitY -= floorBannerSize.y;
			}

			// Bar offset along the track: with range r = -yMin this equals (scrollPos_.y / yMin)
			// times (limitY minus bar height). E.g. limitY 760 and r 450 give a bar of 760 squared
			// over 1210, about 477, a spare track of about 283, and at scrollPos_.y -225 an offset
			// of about 141. The division by yMin is reached only when yMin is below 0.
			float limitYValue = limitY * (scrollPos_.y / scrollLimitRect_.yMin) * (-scrollLimitRect_.yMin / (limitY + -scrollLimitRect_.yMin));

			// Bar height is limitY squared over (limitY + r), the view-to-content share of the
			// track, so a longer list gives a shorter bar.
			Vector2 barSize = new Vector2( (12f / resolutionRatio * dpiRatio) , (limitY * limitY) / (limitY + -scrollLimitRect_.yMin) );
			// x puts the bar at the right edge: half the screen width minus half the bar width and
			// the margin; y hangs the bar's centre below the nav bar, the margin and the current
			// offset.
			Vector3 dispPos = new Vector3( (resolution.x * 0.5f / resolutionRatio - (barSize.x * 0.5f + limitX)) ,
										   400f + -(naviBarSize.y + limitX + limitYValue) - barSize.y * 0.5f ,
										   SCRL_BAR_POS_Z );
			if (mode_ == Mode.DungeonFloor) {
				dispPos.y += -floorBannerSize.y;
			}
			Vector3 dispScale = new Vector3(0.625f, 0.625f, 1f);
			// Sizes are divided by the 0.625 scale set on the control so that the scaled bar keeps
			// the computed size.
			barSize.x /= 0.625f;
			barSize.y /= 0.625f;
			ctrl.SetPos(dispPos);
			ctrl.SetScale(dispScale);
			ctrl.SetSize(barSize);
		}
	}

	/// <summary>
	/// タイトル表示のセットアップ
	/// </summary>
	private void SetupTitleDisp() {
		if (titles_ != null) {
			for (int i = 0; i < TITLE_NUM; ++i) {
				if (titles_[i] != null) {
					int titleIndex = i;
					// A pool slot shows content only when its index is below titleElemNum_; other
					// slots are hidden, made inoperable and filled with empty values.
					bool ableDisp = (titleIndex >= 0 && titleIndex < titleElemNum_);

					float dispOffsetY = -(titleDispSize_.y * 0.5f);
					if (ableDisp) {
						// Each earlier title pushes this one down by its own height and, unless
						// folded, by its rows; title 0 sits half a title height below the anchor.
						for (int j = 0; j < titleIndex; ++j) {
							dispOffsetY += -titleDispSize_.y;
							if (!titles_[j].IsFold()) {
								dispOffsetY += -(itemDispSize_.y * titleInfoes_[j].itemNum);
							}
						}
					}

					// 操作系の有効化、無効化、及び表示の表示、非表示
					titles_[i].SetDisp(isDisp_ && ableDisp);
					titles_[i].SetOperate(isOperate_ && ableDisp);

					// 表示のセットアップ
					if (ableDisp) {
						titles_[i].SetItemName(titleInfoes_[titleIndex].itemName);
						titles_[i].SetItemNum(titleInfoes_[titleIndex].itemNum);
						titles_[i].SetItemMax(titleInfoes_[titleIndex].itemMax);
					} else {
						titles_[i].SetItemName(string.Empty);
						titles_[i].SetItemNum(0);
						titles_[i].SetItemMax(0);
					}
					titles_[i].SetDispPos(itemDispBasePos_ + new Vector3(0f, dispOffsetY, 0f));
					titles_[i].SetDispSize(titleDispSize_);
					titles_[i].SetDispRangeZ(-0.2f);
					titles_[i].Update();

					// 関数実行有無情報の更新とフラグのリセット
					if (titles_[i].IsButtonDecide()) {
						titles_[i].ResetButton();
						if (titles_[i].IsFoldable()) {
							titles_[i].SetFold(!titles_[i].IsFold());
							SoundManager.Play("KET01", null, 0f);
						}
					}

				}
			}
		}
	}

	/// <summary>
	/// アイテム表示のセットアップ
	/// </summary>
	private void SetupItemDisp() {
		if (items_ != null) {
			// 表示の起点を持つアイテムのインデックスを算出
			int dispStartItemIndex = 0;
			// Walks from row 0 using the scrolled distance: each new title met takes off a title
			// height and each whole row takes off a row height. E.g. scrollPos_.y -250, title 50,
			// row 100: 250 becomes 200 after title 0, then 100 and 0 after rows 0 and 1, so the
			// first visible row is 2.
			int titleIndex = -1;
			float offsetY = scrollPos_.y * -1f;
			// Skipped when there are no rows, leaving the start at 0.
			if (itemElemNum_ > 0) {
				while (true) {
					// アイテムに連動したタイトルインデックスの補正
					if (itemInfoes_[dispStartItemIndex].titleIndex != titleIndex) {
						offsetY += -titleDispSize_.y;
						titleIndex = itemInfoes_[dispStartItemIndex].titleIndex;
					}

					if (offsetY <= 0f) {
						// offset.y の値が「０以下」の場合、
						// アイテムインデックスを維持
						break;
					} else {
						if (offsetY >= itemDispSize_.y) {
							// offset.y の値が「アイテム高さ以上」の場合、
							// offset.y の値を「アイテム高さ以下」にし、
							// アイテムインデックスを１足す
							offsetY += -itemDispSize_.y;
							dispStartItemIndex++;
						} else {
							// offset.y の値が「アイテム高さ以下」の場合、
							// アイテムインデックスを維持
							break;
						}
					}
				}
			}

			// アイテムの参照位置ずらしを算出
			int itemShiftNum = 0;
			int itemRotateNum = 0;
			bool enableRotate = false;
			// Below row 4 no rotation happens and slot i shows row i. With a start of 30: shift =
			// 26 / 20 = 1 and rotate = 26 - 20 = 6.
			if (dispStartItemIndex >= ITEM_ROTATE_WITHHOLD_NUM) {
				itemShiftNum = (dispStartItemIndex - ITEM_ROTATE_WITHHOLD_NUM) / ITEM_NUM;
				itemRotateNum = dispStartItemIndex - ITEM_ROTATE_WITHHOLD_NUM - (ITEM_NUM * itemShiftNum);
				enableRotate = true;
			}

			for (int i = 0; i < ITEM_NUM; ++i) {
				if (items_[i] != null) {
					int itemIndex = i;

					// アイテムの参照位置ずらし
					if (enableRotate) {
						// Slots up to rotate move two cycles and the rest move one, so with a
						// start of 30 slots 0 to 6 show rows 40 to 46 and slots 7 to 19 show rows
						// 27 to 39; each slot keeps rows congruent to its number mod 20. An index
						// past the last row drops back one cycle.
						itemIndex += ( (ITEM_NUM) * ( itemShiftNum + ( (i <= itemRotateNum) ? 1 : 0 ) ) );
						if (itemIndex >= itemElemNum_) {
							itemIndex -= ITEM_NUM;
						}
					}

					// アイテム選出
					int selectedItemIndex = -1;
					if (itemIndex >= 0 && itemIndex < itemElemNum_) {
						// itemIndex counts only rows whose title is not folded; this finds the row
						// in itemInfoes_ that is the itemIndex-th such row, or leaves -1 when
						// there is none.
						int itemSelectionCount = 0;
						for (int j = 0; j < itemElemNum_; ++j) {
							if (! titles_[itemInfoes_[j].titleIndex].IsFold()) {
								if (itemSelectionCount == itemIndex) {
									selectedItemIndex = j;
									break;
								} else {
									itemSelectionCount++;
								}
							}
						}
					}

					// タイトルインデックスの有効確認、
					// その情報を元に、表示オフセット値の算出、
					bool ableDisp = (selectedItemIndex >= 0 && selectedItemIndex < itemElemNum_);
					bool isTitleFolding = false;
					if (ableDisp) {
						isTitleFolding = titles_[itemInfoes_[selectedItemIndex].titleIndex].IsFold();
					}

					// 基本的な表示オフセット値の算出、
					float dispOffsetY = 0f;
					if (ableDisp) {
						dispOffsetY = -(itemDispSize_.y * 0.5f);
						// Row centre: half a row, plus title heights up to and including this
						// row's title, plus itemIndex rows; with title 50, row 100, titleIndex 0
						// and itemIndex 3 this gives -50 - (50 + 300) = -400.
						dispOffsetY += -(titleDispSize_.y * (1 + itemInfoes_[selectedItemIndex].titleIndex) + itemDispSize_.y * itemIndex);
					}

					// 操作系の有効化、無効化、及び表示の表示、非表示
					items_[i].SetDisp(isDisp_ && ableDisp && !isTitleFolding);
					items_[i].SetOperate(isOperate_ && ableDisp && !isTitleFolding);
					
					// 表示のセットアップ
					if (ableDisp) {
						items_[i].SetGrayOut(itemInfoes_[selectedItemIndex].isGrayOut);
						// A row matching either highlight index is highlighted; type 1 marks the
						// secondary one, so the secondary wins when both match.
						items_[i].SetHighlight(selectedItemIndex == primaryHighlightItemIndex_
											|| selectedItemIndex == secondaryHighlightItemIndex_);
						items_[i].SetHighlightType((selectedItemIndex == secondaryHighlightItemIndex_) ? 1 : 0);
						items_[i].SetItemID(itemInfoes_[selectedItemIndex].itemID);
						items_[i].SetItemKey(itemInfoes_[selectedItemIndex].itemKey);
						items_[i].SetItemQuantity(itemInfoes_[selectedItemIndex].itemQuantity);
						items_[i].SetIconItemID(itemInfoes_[selectedItemIndex].iconItemID);
						items_[i].SetIconButtonUse(itemInfoes_[selectedItemIndex].isIconButtonUse);
						items_[i].SetButtonUse(itemInfoes_[selectedItemIndex].isButtonUse);
						items_[i].SetButtonPosRatio(itemInfoes_[selectedItemIndex].buttonPosRatio);
						items_[i].SetButtonSizeRatio(itemInfoes_[selectedItemIndex].buttonSizeRatio);
						items_[i].SetButtonType(itemInfoes_[selectedItemIndex].buttonType);
						items_[i].SetButtonText(itemInfoes_[selectedItemIndex].buttonText);
						items_[i].SetRadioButtonUse(itemInfoes_[selectedItemIndex].isRadioButtonUse);
						// Check state comes from the stored row index, not from the slot, so it
						// follows the row when slots are recycled.
						items_[i].SetRadioButtonChecked(selectedItemIndex == radioButtonCheckedItemIndex_);
						items_[i].SetRadioButtonPosRatio(itemInfoes_[selectedItemIndex].radioButtonPosRatio);
						items_[i].SetRadioButtonSizeRatio(itemInfoes_[selectedItemIndex].radioButtonSizeRatio);
					} else {
						items_[i].SetGrayOut(false);
						items_[i].SetHighlight(false);
						items_[i].SetHighlightType(0);
						items_[i].SetItemID(string.Empty);
						items_[i].SetItemKey(string.Empty);
						items_[i].SetItemQuantity(0);
						items_[i].SetIconItemID(string.Empty);
						items_[i].SetIconButtonUse(false);
						items_[i].SetButtonUse(false);
						items_[i].SetButtonPosRatio(Vector2.zero);
						items_[i].SetButtonSizeRatio(Vector2.zero);
						items_[i].SetButtonType(GameConst.CommonButtonType.Affirmative);
						items_[i].SetButtonText(string.Empty);
						items_[i].SetRadioButtonUse(false);
						items_[i].SetRadioButtonChecked(false);
						items_[i].SetRadioButtonPosRatio(Vector2.zero);
						items_[i].SetRadioButtonSizeRatio(Vector2.zero);
					}

					items_[i].SetDispPos(itemDispBasePos_ + new Vector3(0f, dispOffsetY, 0f));
					items_[i].SetDispSize(itemDispSize_);
					items_[i].SetDispRangeZ(-0.2f);
					items_[i].Update();

					// 関数実行有無情報の更新とフラグのリセット
					if (items_[i].IsButtonDecide()) {
						items_[i].ResetButton();
						isDecide_			= true;
						resultItemIndex_	= selectedItemIndex;
					}
					if (items_[i].IsIconButtonDecide()) {
						items_[i].ResetIconButton();
						isIconButtonDecide_	= true;
						resultItemIndex_	= selectedItemIndex;
					}
					if (items_[i].IsAddButtonDecide()) {
						items_[i].ResetAddButton();
						isAddButtonDecide_	= true;
						resultItemIndex_	= selectedItemIndex;
					}
					if (items_[i].IsRadioButtonDecide()) {
						items_[i].ResetRadioButton();
						isRadioButtonDecide_= true;
						resultItemIndex_	= selectedItemIndex;
					}
				}
			}
		}
	}

    /// <summary>
    /// テキストタグ解析クラスの作成
    /// </summary>
    private void CreateTagParser()
    {
        // Made in Init; Term calls DestroyTagParser, which runs PreDestroy on it and drops the
        // reference.
        parser_ = new TextTagParser();
        solritor.Debug.Assert(parser_ != null);
    }
    
    /// <summary>
    /// テキストタグ解析クラスの削除
    /// </summary>
    private void DestroyTagParser()
    {
        // テキストタグ解析クラスを削除
        if (parser_ != null)
        {
            parser_.PreDestroy();
            parser_ = null;
        }
    }
}

} // namespace Pelrania
