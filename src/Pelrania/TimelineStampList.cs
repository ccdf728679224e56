/*
 * Shows a scrollable grid of stamp buttons under one title row, over a background window, with a
 * scroll bar at the right edge. All these controls are registered with UIMng. The constructor
 * creates every control once. Each Update first recomputes layout and scroll limits in
 * SetupDispInfo, then applies them to the title, buttons, background and scroll bar. The later
 * steps read the positions SetupDispInfo stores, so it must run first. A tapped stamp sets a
 * sticky decided flag and its index, which callers read through IsDecide and GetResultItemIndex or
 * GetResultItemID and clear with ResetDecide. PreDestroy deletes every registered control.
 */
using solritor;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	public class TimelineStampList : TimelinePartsBase
	{
		// UI構築情報.
		private const float TITLE_POS_Z = -17.29f;
		/// <summary>
		/// Each part gets its own depth so the title, buttons, background and scroll bar sit on
		/// separate layers.
		/// </summary>
		private const float BTN_POS_Z = -17.27f;
		private const float WIN_POS_Z = -17.25f;
		private const float SCRL_BAR_POS_Z = -17.475f;

		// 画面制御情報.
		private const int TITLE_NUM = 1;
		/// <summary>
		/// On-screen button size before resolution, DPI and screen-inch scaling; see
		/// GetButtonSuitableDispSize.
		/// </summary>
		private const float BTN_DISP_SIZE_X = 144f;
		private const float BTN_DISP_SIZE_Y = 72f;
		/// <summary>
		/// Pixel size of the stamp image; dividing the display size by it gives the sprite scale.
		/// 144/128 and 72/64 are both 1.125, so X and Y scale stay equal.
		/// </summary>
		private const float BTN_RES_SIZE_X = 128f;
		private const float BTN_RES_SIZE_Y = 64f;
		/// <summary>
		/// Grid pitch as a multiple of the button size: columns sit 1.2 widths apart and rows 1.25
		/// heights apart.
		/// </summary>
		private const float BTN_INTV_RATIO_X = 1.2f;
		private const float BTN_INTV_RATIO_Y = 1.25f;

		// 表示ボタン種類.
		private struct BtnInfo
		{
			/// <summary>
			/// The flags are combined with the list-wide isDisp_/isOperate_ in SetDisp and
			/// SetupButtonDisp. Init sets them to visible, operable and not pressed.
			/// </summary>
			public bool isDisp;					// ボタン表示中か.
			public bool isOperate;				// ボタン操作中か.
			public bool isPress;				// ボタン押し中か.
			/// <summary>
			/// Stays null if the UIMng lookup failed, and every loop skips a null entry.
			/// </summary>
			public UISpriteButtonCtrl btnCtrl;	// コントローラー.

			/// <summary>
			/// 各フラグのみを初期化するコンストラクタ.
			/// </summary>
			/// <param name="_isDisp">表示するか.</param>
			/// <param name="_isOperate">操作可能か.</param>
			/// <param name="_isPress">押し中か.</param>
			public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress) 
			{
				isDisp      = _isDisp;
				isOperate   = _isOperate;
				isPress     = _isPress;
				btnCtrl     = null;
			}
		}

		// タイトル情報.
		private struct TitleInfo
		{
			public string itemName;		// 名前.
			public int itemNum;			// 数.
			public int itemMax;			// 最大数.
		}

		// スタンプボタンインスタンス.
		private static UISpriteButtonBuildInfo[] g_btnInfoList = {
			new UISpriteButtonBuildInfo("BtnTSL",
										Vector3.zero,			// 位置.
										Vector2.zero,			// サイズ.
										"stamp",					// アトラス名.
										"stamp_01",				// アニメデフォルトキー名.
										"stamp_01",				// アニメON時キー名.
										"stamp_01",				// アニメOFF時キー名.
										"stamp/anim_stamp.uss",// アニメ情報読み込みパス.
										String.Empty)			// モデル読み込みパス.
		};

		// 背景ウインドウインスタンス.
		private static UIWindowButtonBuildInfo[] g_winInfoList = { 
			new UIWindowButtonBuildInfo("WinTSL",
										Vector3.zero,			// 位置.
										Vector2.zero,			// サイズ.
										GameConst.CommonFullUvs,	// UV情報.
										false,					// ループ情報.
										0,						// アニメ開始番号.
										0,						// ループ開始番号.
										0,						// ループ終了番号.
										"common/common_wall",	// アトラス名.
										String.Empty)			// アニメ情報読み込みパス.
		};

		// スクロールバーウインドウインスタンス.
		static UIWindowBuildInfo[] g_scrInfoList = {
			new UIWindowBuildInfo("WinTSLSB",
									Vector3.zero,				// 位置.
									Vector2.zero,				// サイズ.
									GameConst.CommonScrollBarUvs,	// UV情報.
									false,						// ループ情報.
									"common/scroll_bar_01",		// アトラス名.
									String.Empty)				// アニメ情報読み込みパス.
		};

		// フィールド.
		private ShopStockTitle[] titles_;         	// タイトルインスタンス.
		/// <summary>
		/// Holds one entry per title, or is null after ReleaseItemInfo. SetupTitleDisp returns
		/// early when it is null.
		/// </summary>
		private List<TitleInfo> titleInfoes_;       // タイトル情報.
		/// <summary>
		/// Holds one entry per stamp, so after Init its count equals stampNum_. The loops index it
		/// up to stampNum_, not Count.
		/// </summary>
		private List<BtnInfo> btnInfoes_;           // ボタン表示情報.
		private UIWindowButtonCtrl winCtrl_;        // 背景ウインドウインスタンス.
		private UIWindowCtrl scrCtrl_;				// スクロールバーインスタンス.
		/// <summary>
		/// Set from outside by SetScrollPos and clamped into scrollLimitRect_ on the next Update.
		/// </summary>
		private Vector2 scrollPos_;					// スクロール位置.
		/// <summary>
		/// X range is always 0..0. Y range is yMin..0, with yMin zero or negative; a negative yMin
		/// means the content is taller than the visible area.
		/// </summary>
		private Rect scrollLimitRect_;				// スクロール可能範囲.
		/// <summary>
		/// Equals the title entry count, or 0 after ReleaseItemInfo. It shifts the stamp grid down
		/// by that many title heights.
		/// </summary>
		private int titleElemNum_;					// 表示タイトル要素数.
		private int stampNum_;						// スタンプ数.
		private Vector3 baseDispPos_;               // 背景表示位置.
		private Vector2 baseDispSize_;				// 背景表示サイズ.
		private Vector3 titleDispBasePos_;			// リストタイトル表示位置.
		private Vector2 titleDispSize_;				// リストタイトル表示サイズ.
		private Vector3 stampDispBasePos_;			// スタンプ表示位置.
		private Vector2 stampDispSize_;				// スタンプ表示サイズ.
		/// <summary>
		/// Stays true from a stamp tap until ResetDecide, even across frames.
		/// </summary>
		private bool isDecide_;						// 決定済みか.
		private int resultItemIndex_;				// タップしたアイテムインデックス.
		/// <summary>
		/// -1 matches no button index, so no stamp is highlighted.
		/// </summary>
		private int highlightItemIndex_;			// ハイライトするアイテムインデックス.

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		public TimelineStampList()
        {
            // All controls are created here, so every instance registers new controls with UIMng.
            Init();
        }
		
        /// <summary>
        /// 終了通知.
        /// </summary>
		public void PreDestroy()
		{
			// Controls are deleted in reverse order of creation, and the fields are nulled so
			// later calls skip them.
			Term();
		}
		
        /// <summary>
        /// 更新.
        /// </summary>
		public void Update()
		{
			// Must run first: the later steps read the positions, sizes and clamped scroll that
			// this computes.
			SetupDispInfo();
			SetupTitleDisp();
			SetupButtonDisp();
			SetupBaseDisp();
			SetupScrollBarDisp();
		}

		/// <summary>
		/// UIの有効設定.
		/// </summary>
		/// <param name="isUIEnable">操作可能か.</param>
		public void SetUIEnable(bool isUIEnable)
		{
			if(titles_ != null)
			{
				for(int i = 0; i < TITLE_NUM; ++i)
				{
					if(titles_[i] != null) { titles_[i].SetUIEnable(isUIEnable); }
				}
			}
			if(btnInfoes_ != null)
			{
				// Bounded by stampNum_, which matches btnInfoes_.Count after Init.
				for(int i = 0; i < stampNum_; ++i)
				{
					UISpriteButtonCtrl ctrl = btnInfoes_[i].btnCtrl;
					if(ctrl != null) { ctrl.SetEnable(isUIEnable); }
				}
			}
			if(winCtrl_ != null) { winCtrl_.SetEnable(isUIEnable); }
			if(scrCtrl_ != null) { scrCtrl_.SetEnable(isUIEnable); }
		}
		
        /// <summary>
        /// 表示設定.
        /// </summary>
        /// <param name="isDisp">表示のオンオフ.</param>
		public override void SetDisp(bool isDisp)
		{
			// Forwards with isImmediately false.
			SetDisp(isDisp, false);
		}

		/// <summary>
		/// 表示設定.
		/// </summary>
		/// <param name="isDisp">表示のオンオフ.</param>
		/// <param name="isImmediately">即時反映するか.</param>
		public override void SetDisp(bool isDisp, bool isImmediately)
		{
			// Kept so the next Update applies the same visibility through the Setup methods.
			isDisp_ = isDisp;
			if(titles_ != null)
			{
				for(int i = 0; i < TITLE_NUM; ++i)
				{
					if(titles_[i] != null) { titles_[i].SetDisp(isDisp_, isImmediately); }
				}
			}
			if(btnInfoes_ != null)
			{
				for(int i = 0; i < stampNum_; ++i)
				{
					UISpriteButtonCtrl ctrl = btnInfoes_[i].btnCtrl;
					// A button is shown only when both the list and its own isDisp flag are on.
					if(ctrl != null) { ctrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately); }
				}
			}
			if(winCtrl_ != null) { winCtrl_.SetDisp(isDisp_, isImmediately); }
			if(scrCtrl_ != null) { scrCtrl_.SetDisp(isDisp_, isImmediately); }
		}

		/// <summary>
		/// 操作中か.
		/// </summary>
		/// <returns></returns>
		public bool IsOperating()
		{
			if(titles_ != null)
			{
				for(int i = 0; i < TITLE_NUM; ++i)
				{
					// The scroll bar is not checked, so only the title, stamps and background
					// count as operating.
					if(titles_[i] != null && titles_[i].IsButtonOperating()) { return true; }
				}
			}
			if(btnInfoes_ != null)
			{
				for(int i = 0; i < stampNum_; ++i)
				{
					UISpriteButtonCtrl ctrl = btnInfoes_[i].btnCtrl;
					if(ctrl != null && ctrl.IsOperating()) { return true; }
				}
			}
			if(winCtrl_ != null && winCtrl_.IsOperating()) { return true; }
			return false;
		}
		
        /// <summary>
        /// ボタンリセット.
        /// </summary>
		public void ResetAllButton()
		{
			if(titles_ != null)
			{
				for(int i = 0; i < TITLE_NUM; ++i)
				{
					if(titles_[i] != null) { titles_[i].ResetButton(); }
				}
			}
			if(btnInfoes_ != null)
			{
				for(int i = 0; i < stampNum_; ++i)
				{
					UISpriteButtonCtrl ctrl = btnInfoes_[i].btnCtrl;
					if(ctrl != null) { ctrl.Reset(); }
				}
			}
			if(winCtrl_ != null) { winCtrl_.Reset(); }
		}

		/// <summary>
		/// 項目が決定されたかを判定.
		/// </summary>
		/// <returns>判定結果.</returns>
		public bool IsDecide()
		{
			// Stays true until ResetDecide. Further taps in the meantime only overwrite
			// resultItemIndex_.
			return isDecide_;
		}
		
		/// <summary>
		/// 決定判定をリセット.
		/// </summary>
		public void ResetDecide()
		{
			isDecide_ = false;
		}

		/// <summary>
		/// 選択したアイテムインデックスを取得.
		/// </summary>
		/// <returns>選択したアイテムID.</returns>
		public int GetResultItemIndex()
		{
			// Starts at 0, so before any tap this returns 0 and GetResultItemID returns
			// "stamp_01".
			return resultItemIndex_;
		}

		/// <summary>
		/// 選択したアイテムIDを取得.
		/// </summary>
		/// <returns>選択したアイテムID.</returns>
		public string GetResultItemID()
		{
			return GetItemIDByIndex(resultItemIndex_);
		}

		/// <summary>
		/// アイテムインデックスからIDを算出.
		/// </summary>
		/// <returns>アイテムID.</returns>
		private string GetItemIDByIndex(int index)
		{
			// Turns a zero-based index into a one-based, zero-padded ID: 0 gives "stamp_01" and 36
			// gives "stamp_37". D2 is only a minimum width, so 99 gives "stamp_100".
			return "stamp_" + (1 + index).ToString("D2");
		}

		/// <summary>
		/// ハイライトするアイテムインデックスを設定.
		/// </summary>
		/// <param name="itemIndex">アイテムインデックス.</param>
		public void SetHighlightItemIndex(int itemIndex)
		{
			// Any value is accepted. A value outside 0..stampNum_-1 matches no button, so nothing
			// is highlighted.
			highlightItemIndex_ = itemIndex;
		}

		/// <summary>
		/// ハイライトするアイテムインデックスをリセット.
		/// </summary>
		public void ResetHighlightItemIndex()
		{
			highlightItemIndex_ = -1;
		}

		/// <summary>
		/// スクロール位置を指定.
		/// </summary>
		/// <param name="scrollPos">スクロール位置.</param>
		public void SetScrollPos(Vector2 scrollPos)
		{
			// Not clamped here; SetupDispInfo clamps it on the next Update.
			scrollPos_ = scrollPos;
		}

		/// <summary>
		/// スクロール可能範囲を取得.
		/// </summary>
		/// <returns>スクロール可能範囲.</returns>
		public Rect GetScrollLimitRect()
		{
			// Returns the rect from the last Update, which is all zero before the first Update.
			return scrollLimitRect_;
		}

        /// <summary>
        /// 初期化.
        /// </summary>
		private void Init()
		{
			// 仮登録数.
			stampNum_ = 37;

			// アイテム情報を用意する.
			SetupItemInfo();
			
			// タイトルインスタンスを作成する.
			titles_ = new ShopStockTitle[TITLE_NUM];
			// The assert only checks that each instance was created, after the title count is
			// known.
			solritor.Debug.Assert(titles_ != null);
			for(int i = 0; i < TITLE_NUM; ++i)
			{
				// Each title gets its index. The two other arguments are passed as null.
				titles_[i] = new ShopStockTitle(i, null, null);
				solritor.Debug.Assert(titles_[i] != null);
				titles_[i].SetMode(ShopStockTitle.Mode.NoNumber);
				titles_[i].SetFoldable(false);
			}

			// ボタン表示情報を作成する.
			btnInfoes_ = new List<TimelineStampList.BtnInfo>();
			// stampNum_ was set above and also feeds SetupItemInfo's counts, so it must be set
			// before both.
			for(int i = 0; i < stampNum_; ++i)
			{
				// ボタン情報.
				BtnInfo info = new BtnInfo(true, true, false);

				// ボタンインスタンスを作成する.
				string ctrlName = g_btnInfoList[0].name_ + "_" + i;
				// Each button is a clone of the template renamed "BtnTSL_<i>", so
				// SearchControlByName finds that button and not another one.
				UISpriteButtonBuildInfo buildInfo = g_btnInfoList[0].Clone();
				buildInfo.name_ = ctrlName;
				UIMng.GetInstance().AddSpriteButton(buildInfo);
				UISpriteButtonCtrl ctrl = (UISpriteButtonCtrl)UIMng.GetInstance().SearchControlByName(ctrlName);
				if(ctrl != null)
				{
					// Cell evaluation is turned on for the button's sprite before its animation
					// numbers are set.
					ctrl.GetSprite().SetEvalAttributeFlags(solritor.Sprite.AttrFlag.Cell);

					// アニメ番号.
					string animNo = GetItemIDByIndex(i);
					// All three states use the same stamp ID, so the stamp image stays the same
					// whether on, off or disabled.
					ctrl.SetOffAnimNo(animNo);
					ctrl.SetOnAnimNo(animNo);
					ctrl.SetDisableAnimNo(animNo);
				}
				// A failed lookup still adds an entry, with a null controller, which keeps the
				// list indices in step with the stamp indices.
				info.btnCtrl = ctrl;
				btnInfoes_.Add(info);
			}
			
			// 背景ウインドウインスタンスを作成する.
			UIMng.GetInstance().AddWindowButton(g_winInfoList[0]);
			// Looked up by the fixed template name, unlike the buttons, which get numbered names.
			winCtrl_ = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_winInfoList[0].name_);
			
			// スクロールバーインスタンスを作成する.
			UIMng.GetInstance().AddWindow(g_scrInfoList[0]);
			scrCtrl_ = (UIWindowCtrl)UIMng.GetInstance().SearchControlByName(g_scrInfoList[0].name_);
			
			// 初期化.
			isDisp_ = false;
			// Unlike isDisp_, this starts true, so controls accept input as soon as they are
			// shown.
			isOperate_ = true;
			scrollPos_ = Vector2.zero;
			// All-zero limits until the first Update computes real ones.
			scrollLimitRect_ = Rect.MinMaxRect(0f, 0f, 0f, 0f);
			baseDispPos_ = Vector3.zero;
			baseDispSize_ = Vector2.zero;
			titleDispBasePos_ = Vector3.zero;
			titleDispSize_ = Vector2.zero;
			stampDispBasePos_ = Vector3.zero;
			stampDispSize_ = Vector2.zero;
			isDecide_ = false;
			resultItemIndex_ = 0;
			// -1 means no stamp is highlighted.
			highlightItemIndex_ = -1;
		}
		
        /// <summary>
        /// 終了.
        /// </summary>
		private void Term()
		{
			// スクロールバーインスタンスを破棄する.
			if(scrCtrl_ != null)
			{
				// Deletion runs in reverse of Init's creation order: scroll bar, background, stamp
				// buttons, then titles.
				UIMng.GetInstance().DeleteControl(scrCtrl_);
				scrCtrl_ = null;
			}
			
			// 背景ウインドウインスタンスを破棄する.
			if(winCtrl_ != null)
			{
				UIMng.GetInstance().DeleteControl(winCtrl_);
				winCtrl_ = null;
			}
			
			// ボタン表示情報を破棄する.
			if(btnInfoes_ != null)
			{
				// Entries are removed from the front one by one, deleting each registered control
				// first. The list is then nulled, so SetupButtonDisp and the other loops skip it.
				while(0 < btnInfoes_.Count)
				{
					if(btnInfoes_[0].btnCtrl != null)
					{
						UIMng.GetInstance().DeleteControl(btnInfoes_[0].btnCtrl);
					}
					btnInfoes_.RemoveAt(0);
				}
				solritor.Debug.Assert(btnInfoes_.Count <= 0);
				btnInfoes_ = null;
			}

			// タイトルインスタンスを破棄する.
			if(titles_ != null)
			{
				for(int i = 0; i < TITLE_NUM; ++i)
				{
					if(titles_[i] != null)
					{
						// The title's own PreDestroy runs before its reference is dropped.
						titles_[i].PreDestroy();
						titles_[i] = null;
					}
				}
				titles_ = null;
			}
			
			// アイテム情報を破棄する.
			ReleaseItemInfo();
		}
		
		/// <summary>
		/// 表示アイテム情報を用意する.
		/// </summary>
		private void SetupItemInfo()
		{
			// 一旦破棄する.
			ReleaseItemInfo();
			
			// アイテム情報.
			titleInfoes_ = new List<TitleInfo>();
			
			// All title entries share the stamp count for both their number and their maximum.
			// Init sets the title mode to NoNumber.
			for(int i = 0; i < TITLE_NUM; ++i)
			{
				// タイトル情報.
				TitleInfo titleInfo;
                titleInfo = new TitleInfo();
                // Reads the localized title text and takes its display text at index 0.
                titleInfo.itemName = TextMng.GetTextObj("MES_Follow_Title_SelectStamp").GetDispText(0);
                titleInfo.itemNum = stampNum_;
                titleInfo.itemMax = stampNum_;
                titleInfoes_.Add(titleInfo);
			}
			
			// 表示要素数.
			titleElemNum_ = titleInfoes_.Count;
		}
		
		/// <summary>
		/// 表示アイテム情報を破棄する.
		/// </summary>
		private void ReleaseItemInfo()
		{
			// 項目情報を破棄する.
			titleInfoes_ = null;

			// 表示要素数.
			titleElemNum_ = 0;
		}

		/// <summary>
		/// 表示情報を更新する.
		/// </summary>
		private void SetupDispInfo()
		{
			// ネイビゲーションバーサイズ.
			Vector2 navSize = HomeNaviBar.GetSuitableDispSize();
			
			// フッダータブサイズ.
			Vector2 tabSize = HomeTab.GetSuitableDispSize();

			// 基本情報.
			baseDispPos_ = GetSuitableDispPos();
			// Both come from the screen size minus the navigation bar and footer tab; see
			// GetSuitableDispPos and GetSuitableDispSize.
			baseDispSize_ = GetSuitableDispSize();

			// タイトルの情報を準備する.
			titleDispSize_ = ShopStockTitle.GetSuitableDispSize();
			// The title row starts the fixed 400 value minus the navigation bar height. It is
			// offset later by the scroll.
			titleDispBasePos_ = new Vector3(0f, 400f + -navSize.y, TITLE_POS_Z);

			// ボタンの情報を準備する.
			stampDispSize_ = GetButtonSuitableDispSize(0);
			// The grid starts directly below all title rows: one title of height h moves it down
			// by h.
			stampDispBasePos_ = new Vector3(0f, 400f + -(navSize.y + titleDispSize_.y * titleElemNum_), BTN_POS_Z);
			
			// 配置情報を取得する.
			int columns, rows;
			GetButtonArrange(out columns, out rows);

			// スクロール可能範囲を生成する.
			Vector2 resolution = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();
			// Visible height between the navigation bar and the footer tab.
			float limitY = resolution.y / resRatio - (navSize.y + tabSize.y);
			// Content height is the titles plus the rows at a pitch of 1.25 button heights. For
			// example, 13 rows of 80-high buttons plus one 60-high title gives 60 + 1300 = 1360.
			float scrLimitY = titleDispSize_.y * titleElemNum_ + stampDispSize_.y * BTN_INTV_RATIO_Y * rows;
			// yMin is visible height minus content height. With 1000 visible and 1360 content it
			// is -360, so scrolling covers -360..0.
			scrollLimitRect_ = Rect.MinMaxRect(0f, limitY - scrLimitY, 0f, 0f);
			// If the content fits on screen, yMin is clamped to 0, which disables scrolling and
			// hides the bar.
			if(scrollLimitRect_.yMin > 0f) { scrollLimitRect_.yMin = 0f; }

			// スクロール位置を制限値内に補正する.
			if(scrollPos_.x < scrollLimitRect_.xMin) { scrollPos_.x = scrollLimitRect_.xMin; }
			else if(scrollPos_.x > scrollLimitRect_.xMax) { scrollPos_.x = scrollLimitRect_.xMax; }
			// Clamping here keeps the layout below and the scroll bar ratio within range, even
			// after an out-of-range SetScrollPos.
			if(scrollPos_.y < scrollLimitRect_.yMin) { scrollPos_.y = scrollLimitRect_.yMin; }
			else if(scrollPos_.y > scrollLimitRect_.yMax) { scrollPos_.y = scrollLimitRect_.yMax; }

			// スクロール情報を反映する.
			titleDispBasePos_.x += -scrollPos_.x;
			// Subtracting the scroll moves title and grid together; at scrollPos_.y = -360 both
			// bases rise by 360.
			titleDispBasePos_.y += -scrollPos_.y;
			stampDispBasePos_.x += -scrollPos_.x;
			stampDispBasePos_.y += -scrollPos_.y;
		}

		/// <summary>
		/// タイトルを表示する.
		/// </summary>
		private void SetupTitleDisp()
		{
			if(titleInfoes_ == null) { return; }
			for(int i = 0; i < TITLE_NUM; ++i)
			{
				if(titles_[i] != null)
				{
					// 無効判定.
					int infoIndex = i;
					// With one title and one title entry this is valid; it turns invalid only if
					// the entry count drops below the title index.
					bool isInvalid = !(0 <= infoIndex && infoIndex < titleElemNum_);

					// 無効の場合は非表示にして次へ.
					titles_[i].SetDisp(isDisp_ && !isInvalid);
					titles_[i].SetOperate(isOperate_ && !isInvalid);
					if(!isInvalid)
					{
						titles_[i].SetItemName(titleInfoes_[infoIndex].itemName);
						titles_[i].SetItemNum(titleInfoes_[infoIndex].itemNum);
						titles_[i].SetItemMax(titleInfoes_[infoIndex].itemMax);
					}
					else
					{
						titles_[i].SetItemName(String.Empty);
						titles_[i].SetItemNum(0);
						titles_[i].SetItemMax(0);
					}
					// The title is placed by its centre, so it is moved down half its height to
					// keep its top edge on the base line.
					titles_[i].SetDispPos(titleDispBasePos_ + new Vector3(0f, titleDispSize_.y * -0.5f, 0f));
					titles_[i].SetDispSize(titleDispSize_);
					titles_[i].SetDispRangeZ(-0.2f);
					titles_[i].Update();

					// クリックしたか.
					if(titles_[i].IsButtonDecide())
					{
						// The tap is consumed, and the fold state changes only when the title is
						// foldable.
						titles_[i].ResetButton();
						if(titles_[i].IsFoldable())
						{
							titles_[i].SetFold(!titles_[i].IsFold());
							SoundManager.Play("KET01", null, 0f);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// ボタンを表示する.
		/// </summary>
		private void SetupButtonDisp()
		{
			if(btnInfoes_ == null) { return; }
			for(int i = 0; i < stampNum_; ++i)
			{
				UISpriteButtonCtrl ctrl = btnInfoes_[i].btnCtrl;
				// Controls that failed to register are skipped, and their flags are left
				// untouched.
				if(ctrl == null) { continue; }

				// 表示情報.
				bool isDisp = isDisp_ && btnInfoes_[i].isDisp;
				bool isOperate = isOperate_ && btnInfoes_[i].isOperate;
				// Re-enabled every frame, so a SetUIEnable(false) lasts only until the next
				// Update.
				ctrl.SetEnable(true);
				ctrl.SetDisp(isDisp);
				ctrl.SetInput(isOperate);
				Vector3 dispPos = GetButtonSuitableDispPos(i);
				Vector3 dispScale = GetButtonSuitableDispScale(i);
				ctrl.SetPos(dispPos);
				ctrl.SetScale(dispScale);
				// Only the button whose index equals highlightItemIndex_ is tinted; the others are
				// reset to white each frame.
				ctrl.SetColor(i == highlightItemIndex_ ? GameConst.HIGHLIGHT0_COLOR : Color.white);

				// クリックしたか.
				if(ctrl.IsDecide())
				{
					// The tap is consumed and recorded. If several buttons report a tap in one
					// frame, the highest index wins, since it is written last.
					ctrl.Reset();
					isDecide_ = true;
					resultItemIndex_ = i;
				}
			}
		}
		
		/// <summary>
		/// ベースを表示する.
		/// </summary>
		private void SetupBaseDisp()
		{
			UIWindowButtonCtrl ctrl = winCtrl_;
			// The extra braces below only group the statements; they do not change control flow.
			if(ctrl == null) { return; }
			{
				// 表示情報.
				ctrl.SetEnable(true);
				ctrl.SetDisp(isDisp_);
				ctrl.SetInput(isOperate_);
				ctrl.SetPos(baseDispPos_);
				ctrl.SetSize(baseDispSize_);
				// A tap on the background is cleared here, and nothing else reacts to it.
				if(ctrl.IsDecide())
				{
					ctrl.Reset();
				}
			}
		}

		/// <summary>
		/// スクロールバーを表示する.
		/// </summary>
		private void SetupScrollBarDisp()
		{
			UIWindowCtrl ctrl = scrCtrl_;
			if(ctrl == null) { return; }

			// スクロール可能判定.
			bool isScrollable = scrollLimitRect_.yMin < 0f;

			ctrl.SetEnable(true);
			// The bar is hidden whenever the content fits (yMin is 0). The branch below only runs
			// when yMin is negative, so the division by yMin is never by zero.
			ctrl.SetDisp(isDisp_ && isScrollable);
			if(isScrollable)
			{
				// ネイビゲーションバーサイズ.
				Vector2 navSize = HomeNaviBar.GetSuitableDispSize();
				
				// フッダータブサイズ.
				Vector2 tabSize = HomeTab.GetSuitableDispSize();

				// バーイン座標を算出する.
				Vector3 dispPos;
				Vector2 dispSize;
				Vector3 dispScale;
				Vector2 resolution = GameConst.GetResolution();
				float resRatio = GameConst.GetResolutionRatio();
				float dpiRatio = GameConst.GetDpiRatio();
				// Margin around the bar, scaled the same way as the buttons.
				float ofs = 4f / resRatio * dpiRatio;
				float limitY = resolution.y / resRatio - (navSize.y + tabSize.y + ofs * 2f);
				// Goes from 0 at the top (scroll 0) to 1 at the bottom (scroll yMin).
				float barOutYRatio = (scrollPos_.y / scrollLimitRect_.yMin);
				// Equals ratio × (track − bar length). With a 1000 track and a 200 range, the bar
				// is 833.3 long and at the bottom moves down 166.7.
				float barOutY = limitY * barOutYRatio * (-scrollLimitRect_.yMin / (limitY + -scrollLimitRect_.yMin));
				dispSize.x = 12f / resRatio * dpiRatio;
				// The bar length is the visible fraction of the track: 1000 × 1000 / 1200 gives
				// 833.3.
				dispSize.y = limitY * limitY / (limitY + -scrollLimitRect_.yMin);
				// Pins the bar to the right screen edge, inset by half its width plus the margin.
				dispPos.x =  resolution.x * 0.5f / resRatio - (dispSize.x * 0.5f + ofs);
				dispPos.y = 400f + -(navSize.y + ofs + barOutY) - dispSize.y * 0.5f;
				dispPos.z = SCRL_BAR_POS_Z;
				dispScale = new Vector3(0.625f, 0.625f, 1f);
				// The size is divided by the 0.625 scale so the drawn size after scaling matches
				// the computed size.
				dispSize.x /= dispScale.x;
				dispSize.y /= dispScale.y;
				ctrl.SetPos(dispPos);
				ctrl.SetScale(dispScale);
				ctrl.SetSize(dispSize);
			}
		}
		
		/// <summary>
		/// 背景の表示位置を取得する.
		/// </summary>
		/// <returns></returns>
		private Vector3 GetSuitableDispPos()
		{
			// ネイビゲーションバーサイズ.
			Vector2 navSize = HomeNaviBar.GetSuitableDispSize();
			
			// フッダータブサイズ.
			Vector2 tabSize = HomeTab.GetSuitableDispSize();
			
			// 背景位置.
			Vector3 dispPos;
			dispPos.x = 0f;
			// Centres the background between the bars; with a 100 nav bar and a 60 tab it gives
			// -20.
			dispPos.y = (navSize.y - tabSize.y) * -0.5f;
			dispPos.z = WIN_POS_Z;
			
			return dispPos;
		}
		
		/// <summary>
		/// 背景のサイズを取得する.
		/// </summary>
		/// <returns></returns>
		private Vector2 GetSuitableDispSize()
		{
			// ネイビゲーションバーサイズ.
			Vector2 navSize = HomeNaviBar.GetSuitableDispSize();
			
			// フッダータブサイズ.
			Vector2 tabSize = HomeTab.GetSuitableDispSize();

			// 解像度を取得する.
			Vector2 resolution = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();
			
			// 背景サイズ.
			Vector2 dispSize;
			dispSize.x = resolution.x / resRatio;
			// Full width, and the height left between the navigation bar and the footer tab.
			dispSize.y = resolution.y / resRatio - (navSize.y + tabSize.y);

			return dispSize;
		}
		
		/// <summary>
		/// ボタンの表示位置を取得する.
		/// </summary>
		/// <returns>表示位置.</returns>
		/// <param name="index">ボタンのインデックス.</param>
		private Vector3 GetButtonSuitableDispPos(int index)
		{
			// 配置情報を取得する.
			int columns, rows;
			GetButtonArrange(out columns, out rows);
			float ofsRatioX, ofsRatioY;
			// The result is always true and is ignored.
			GetButtonOffsetRatio(index, stampNum_, columns, out ofsRatioX, out ofsRatioY);

			// 表示位置.
			Vector3 dispPos = stampDispBasePos_;
			// The grid is centred on the base X and grows downward from the base Y, one ratio unit
			// per button size.
			dispPos.x += stampDispSize_.x * ofsRatioX;
			dispPos.y += stampDispSize_.y * -ofsRatioY;

			return dispPos;
		}
		
		/// <summary>
		/// ボタンの表示サイズを取得する.
		/// </summary>
		/// <returns>表示サイズ.</returns>
		/// <param name="index">ボタンのインデックス.</param>
		private Vector2 GetButtonSuitableDispSize(int index)
		{
			// 解像度に合わせて大きさを用意する.
			Vector2 dispSize;
			float resRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();
			// The index is not used, so every button gets the same size. With all ratios 1 it is
			// 144 × 1.1 = 158.4 by 79.2.
			dispSize.x = BTN_DISP_SIZE_X / resRatio * dpiRatio;
			dispSize.y = BTN_DISP_SIZE_Y / resRatio * dpiRatio;
			dispSize *= 1.1f * GameConst.scaleByScreenInch;

			return dispSize;
		}
		
		/// <summary>
		/// ボタンの表示スケールを取得する.
		/// </summary>
		/// <returns>表示スケール.</returns>
		/// <param name="index">ボタンのインデックス.</param>
		private Vector3 GetButtonSuitableDispScale(int index)
		{
			// 画像のサイズから計算する.
			Vector3 dispScale;
			Vector2 dispSize = GetButtonSuitableDispSize(index);
			// Scale is display size over image size: 158.4 / 128 = 1.2375, and the same for Y.
			dispScale.x = dispSize.x / BTN_RES_SIZE_X;
			dispScale.y = dispSize.y / BTN_RES_SIZE_Y;
			dispScale.z = 1f;
			
			return dispScale;
		}

		/// <summary>
		/// ボタンの配置したいオフセットの比率を取得する.
		/// </summary>
		/// <returns>取得結果.</returns>
		/// <param name="index">番号.</param>
		/// <param name="totalNum">総数.</param>
		/// <param name="columns">列数.</param>
		/// <param name="ofsRatioX">X座標オフセット比率.</param>
		/// <param name="ofsRatioY">Y座標オフセット比率.</param>
		private bool GetButtonOffsetRatio(int index, int totalNum, int columns, out float ofsRatioX, out float ofsRatioY)
		{
			// 基本座標はセンター重揃え.
			ofsRatioX = BTN_INTV_RATIO_X * (index % columns - 0.5f * (columns - 1));
			// Integer division gives the row, and the +0.5 puts the button's centre half a pitch
			// down. Index 5 with 4 columns gives 1.25 × 1.5 = 1.875.
			ofsRatioY = BTN_INTV_RATIO_Y * (0.5f + index / columns);
			
			return true;
		}
		
		/// <summary>
		/// ボタンの配置情報を取得する.
		/// </summary>
		/// <returns>取得結果.</returns>
		/// <param name="columns">列数.</param>
		/// <param name="rows">行数.</param>
		private bool GetButtonArrange(out int columns, out int rows)
		{
			// 画面幅/ボタン幅で列数を計算する.
			Vector2 resolution = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();
			Vector2 dispSize = GetButtonSuitableDispSize (0);
			// Columns are the screen width over the button pitch, truncated: 720 / (158.4 × 1.2) =
			// 3.79, which gives 3.
			columns = (int)((resolution.x / resRatio) / (dispSize.x * BTN_INTV_RATIO_X));
			// At least one column, so the divisions by columns never divide by zero.
			if(columns < 1) { columns = 1; }
			// Rounds up so a partly filled last row counts: (37 + 2) / 3 = 13 rows.
			rows = (stampNum_ + (columns - 1)) / columns;
			
			return true;
		}
	}
}
