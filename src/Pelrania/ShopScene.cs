/*
 * Runs one shop screen from a town: each frame Update calls ProcState, which drives the state and
 * step machine, then pushes the visibility and input flags out to every UI part, then points the
 * home scene's manual popup at whatever equipment detail is on screen. Init resets every
 * selection, saved scroll position and history stack, and Term stops the town music and tears the
 * parts down. SetDisp and SetOperate store master flags, and each part's own flag is the master
 * flag ANDed with a predicate on step_, so changing step_ alone decides which parts show and take
 * input. DoHomeNaviBarButtonCommand turns navigation bar presses into step changes, restoring
 * saved scroll positions and popping history stacks on the way back.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Pelrania
{
//------------------------------------------------------------------------
// ショップシーン
//------------------------------------------------------------------------
    public partial class ShopScene
	{
	    //------------------------------
        // 定数
        //------------------------------

        // サブステップ
        // ※値は各ステップで個別であり、意味を持たない
        private enum SubStep
        {
            /// <summary>
            /// Members take C# default values counting up from zero; subStep_ is kept as a plain
            /// int, so any conversion between it and these members depends on that numbering.
            /// </summary>
            Start,
            Running,
            Display,
            End,
            Error,
        };

        //------------------------------
        // インスタンス変数
        //------------------------------
        private ShopBanner                  banner_;
        /// <summary>
        /// Each UI part below stays null until its Create method runs and is set back to null by
        /// its Destroy method; SetUIEnable, SetDisp, SetOperate and the per-frame SetupXxxDisp
        /// helpers all skip null parts, so a part that a step never builds is simply passed over.
        /// </summary>
        private InventoryBanner             invBanner_;
        private ShopMenu                    menu_;
        private ShopStockList               stockList_;
        private ShopSubMenu                 subMenu_;
        private ShopBidRange                bidRange_;
        private ShopOfferProperty           offerProp_;
        private TimelineSnapshotDisplay     snapshot_;
        private TimelineItemDisplay          itemDisp_;
        private TimelineQuestDisplay        questDisp_;
        private ActionLog                   log_;               // プリントログ
        private CommonBg                    bg_;
        private DialogWindow                dlgWin_;
        private TextTagParser               parser_;
        private UIKeyboard                  keyboard_;
        
        /// <summary>
        /// One scroll tracker shared by whichever list is currently shown; back navigation clears
        /// it and reapplies a position saved in one of the Vector2 fields below, so each list
        /// reopens where the player left it.
        /// </summary>
        private ScrollInfo                  scrollInfo_;

        /// <summary>
        /// step_ is what every IsXxxUse predicate switches on, so it alone decides which parts are
        /// visible and operable; prevStep_ is the step that the Common_AddInventorySlot family
        /// returns to on back.
        /// </summary>
        private State                       state_; 
		private Step                        step_;
		private Step                        prevStep_; 
        /// <summary>
        /// History for the three detail views, which can be reached from several steps: a step is
        /// pushed on entry and popped by the back button; if a stack is empty the back button
        /// leaves the step unchanged.
        /// </summary>
        private Stack<Step>                 prevStepsForSnapshot_;
        private Stack<Step>                 prevStepsForItemDetail_;
        private Stack<Step>                 prevStepsForQuestDetail_;
		/// <summary>
		/// Held as a raw int; the back-button checks for the Common_AddInventorySlot steps compare
		/// it against literal numbers, so those numbers must match the values that step's
		/// processing assigns.
		/// </summary>
		private int                         subStep_;
		private int                         subStepCount_;
        /// <summary>
        /// Master flags; every part's display and input state is derived from these each frame, so
        /// setting a part's flag directly would be overwritten on the next SetupDisp.
        /// </summary>
        private bool                        isDisp_             = false;
        private bool                        isOperate_          = false;

        private int				            procCount_          = 0;

        /// <summary>
        /// spotType_ is passed to the ShopBanner constructor, and townType_ with spotType_ goes
        /// into menu setup and stock list modes, so both must be set before those parts are
        /// created.
        /// </summary>
        private TownType			        townType_;
        private SpotType                    spotType_;
        private string                      shopID_;
        
        /// <summary>
        /// On back from Make_ItemRecipe, Drop and Strengthen return to the quantity step and every
        /// other synthesis type returns to item selection.
        /// </summary>
        private SynthesisType               selectSynthType_;
        private GoodsShopActionType         selectGoodsShopActionType_;
        private BazaarActionType            selectBazaarActionType_;
        /// <summary>
        /// Sort key and job are written into BazaarData's sort setting when the player backs out of
        /// the sort screens; selectBazaarSortJob_ is also the job used when committing the
        /// equipment-level filter range.
        /// </summary>
        private BazaarSortKeyType           selectBazaarSortKeyType_;
        private BazaarSortKeyType           selectBazaarFilterKeyType_;
        private PlayerJob                   selectBazaarSortJob_;
        /// <summary>
        /// Updated only by the ASCENDING and DESCENDING buttons, which copy it straight into the
        /// shared sort setting.
        /// </summary>
        private BazaarSortOrderType         selectBazaarSortOrderType_;
        private int                         selectSlotIndex_                = 0;
        private int                         selectItemIndex_                = 0;
        /// <summary>
        /// The sell-confirm back path uses selectItemID_ to choose between the quantity step and
        /// the selection list.
        /// </summary>
        private string                      selectItemID_                   = null;
        private string                      selectItemID2_                  = null;
        private string                      selectItemKey_                  = null;
        private string                      selectItemKey2_                 = null;
        private EquipmentData               selectItemEquip_                = null;
        private EquipmentData               selectItemEquip2_               = null;
        private EquipmentData               selectItemEquipForSynthResult_  = null;
        /// <summary>
        /// These two stacks are pushed and popped together with prevStepsForItemDetail_, one entry
        /// per nested item detail, so the top entries always describe the detail being shown;
        /// selectItemQuestsForDetail_ pairs the same way with prevStepsForQuestDetail_.
        /// </summary>
        private Stack<EquipmentData>	    selectItemEquipsForDetail_      = null;
        private Stack<bool>	                isSelectItemIconConcealsForDetail_ = null;
        private Stack<QuestData>	        selectItemQuestsForDetail_      = null;
        private int                         selectItemQuantity_             = 0;
        private int                         selectItemPrice_                = 0;
        private string                      selectItemComment_              = null;
        private PlayerJob                   selectJob_;
        private int                         selectPropertyIndex_            = 0;
        private PlayerData                  selectPlayerForDetail_          = null;
        private string                      productID_                      = null;
        /// <summary>
        /// When set, the goods shop was opened for selling only, so back from the sell list leaves
        /// the shop instead of returning to the top menu.
        /// </summary>
        private bool                        isGoodsShopOnlyForSell_         = false;
        /// <summary>
        /// Set by the FILTER button and cleared on back from the filter top menu; it decides
        /// whether back from the bid list goes to the filter list or to the top menu.
        /// </summary>
        private bool                        isBazaarFiltered_               = false;
        /// <summary>
        /// Chosen by the current and cleared quest tabs, which rebuild the stock list in the
        /// matching guild mode.
        /// </summary>
        private bool                        isGuildCleared_                 = false;

        /// <summary>
        /// Saved scroll positions: listScrollPos_ for the first-level lists (offer list, filter
        /// list), listScrollPos2_ for the nested filter lists such as equip level and resist,
        /// selectScrollPos_ for selection lists, quantityScrollPos_ for quantity steps.
        /// </summary>
        private Vector2                     listScrollPos_                  = Vector2.zero;
        private Vector2                     listScrollPos2_                 = Vector2.zero;
        private Vector2                     selectScrollPos_                = Vector2.zero;
        private Vector2                     quantityScrollPos_              = Vector2.zero;
    
	    //------------------------------
	    // メソッド
	    //------------------------------
	    
	    // 更新
  	    public void Update()
  	    {
            // ProcState runs first so any step change made this frame is already reflected when
            // SetupDisp recomputes each part's flags, and the manual popup is set last from the
            // parts as they now stand.
            ProcState();
            SetupDisp();
            SetupManualPopup();
		}

        public void Init()
        {
            // ヌル
            banner_         = null;
            invBanner_      = null;
            menu_           = null;

            stockList_      = null;
            subMenu_        = null;
            bidRange_       = null;
            offerProp_      = null;
            bg_             = null;

            log_            = null;
            dlgWin_         = null;
            keyboard_       = null;

            // スクロール情報クリエイト
            scrollInfo_     = new ScrollInfo();        
            // Everything after this relies on the shared scroll tracker, including
            // SetupStockListDisp, which calls it without a null check.
            solritor.Debug.Assert( scrollInfo_ != null );

            // 初期化
            ChangeState( State.None );
            ChangeStep( Step.TopMenu );

            prevStepsForSnapshot_           = new Stack<Step>();
            prevStepsForItemDetail_         = new Stack<Step>();
            prevStepsForQuestDetail_        = new Stack<Step>();

            // These store the master flags as false and forward them to whichever parts are
            // non-null, so the screen starts hidden and ignores input until a later call enables
            // it.
            SetUIEnable( false );
            SetDisp( false );
            SetOperate( false );
    
            procCount_                      = 0;
    
            // Town and spot are cleared here; they have to be set again before the banner, menu or
            // stock list are built, because those parts read them.
            SetTownType( TownType.None );
            SetSpotType( SpotType.None );
            shopID_                         = null;
            
            selectItemID_                   = null;
            selectItemID2_                  = null;
            selectItemKey_                  = null;
            selectItemKey2_                 = null;
            selectItemEquip_                = null;
            selectItemEquip2_               = null;
            selectItemEquipForSynthResult_  = null;
            // Fresh stacks mean a new visit starts with no detail history, so back in a detail
            // view cannot return to a step from an earlier visit.
            selectItemEquipsForDetail_      = new Stack<EquipmentData>();
            isSelectItemIconConcealsForDetail_ = new Stack<bool>();
            selectItemQuestsForDetail_      = new Stack<QuestData>();
            selectItemQuantity_             = 0;
            selectItemPrice_                = 0;
            selectItemComment_              = null;
            // Default job selection is Warrior until the church step picks another.
            selectJob_                      = PlayerJob.Warrior;
            selectPropertyIndex_            = 0;
            selectPlayerForDetail_          = null;
            productID_                      = null;
            isGoodsShopOnlyForSell_         = false;
            isBazaarFiltered_               = false;
            isGuildCleared_                 = false;
            listScrollPos_                  = Vector2.zero;
            listScrollPos2_                 = Vector2.zero;
            selectScrollPos_                = Vector2.zero;
            quantityScrollPos_              = Vector2.zero;

            // 表示更新
            SetupDisp();
        }

        public void Term()
        {
            // 曲を止める
            TownSeqObj townSeqObj = (TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence();
            townSeqObj.PlayBGM( false );
            
            // The keyboard is terminated before its reference is dropped, so the on-screen
            // keyboard does not outlive the shop.
            if( keyboard_ != null )
            {
                keyboard_.Terminate();
                keyboard_ = null;
            }

            // Every Destroy helper checks for null, so parts that were never created are skipped
            // and Term can follow any step.
            DestroyTagParser();
            DestroyDialogWindow();
            DestroyBg();
			
            DestroyQuestDisplay();
            DestroyItemDisplay();
            DestroySnapshotDisplay();
            DestroyOfferProperty();
            DestroyBidRange();
            DestroySubMenu();
	        DestroyStockList();
            DestroyMenu();
            DestroyInventoryBanner();
	        DestroyBanner();
            DestroyLog();
            
            // After these are nulled, any back-button path that touches the history stacks or
            // scrollInfo_ would throw NullReferenceException, so Init must run again before the
            // scene is used.
            selectItemQuestsForDetail_              = null;
            isSelectItemIconConcealsForDetail_      = null;
            selectItemEquipsForDetail_              = null;
            prevStepsForQuestDetail_                = null;
            prevStepsForItemDetail_                 = null;
            prevStepsForSnapshot_                   = null;
            scrollInfo_     = null;
        }

        /// <summary>
        /// UIの有効状態設定
        /// </summary>
        public void SetUIEnable( bool isUIEnable )
        {
            // Unlike SetDisp and SetOperate, the enable flag is forwarded to each existing part as
            // given, without the step-based use predicates.
            if( banner_ != null )
            {
               banner_.SetUIEnable( isUIEnable );
            }

            if( invBanner_ != null )
            {
               invBanner_.SetUIEnable( isUIEnable );
            }

            if( menu_ != null )
            {
               menu_.SetUIEnable( isUIEnable );
            }
    
            if( stockList_ != null )
            {
               stockList_.SetUIEnable( isUIEnable );
            }
			
            if( subMenu_ != null )
            {
               subMenu_.SetUIEnable( isUIEnable );
            }

            if( bidRange_ != null )
            {
               bidRange_.SetUIEnable( isUIEnable );
            }

            if( offerProp_ != null )
            {
               offerProp_.SetUIEnable( isUIEnable );
            }

            if( snapshot_ != null )
            {
               snapshot_.SetUIEnable( isUIEnable );
            }

            if( itemDisp_ != null )
            {
               itemDisp_.SetUIEnable( isUIEnable );
            }

            if( questDisp_ != null )
            {
               questDisp_.SetUIEnable( isUIEnable );
            }

            if( bg_ != null )
            {
               bg_.SetUIEnable( isUIEnable );
            }

            if( log_ != null )
            {
               log_.SetUIEnable( isUIEnable );
            }

            if( dlgWin_ != null )
            {
               dlgWin_.SetUIEnable( isUIEnable );
            }
        }

        /// <summary>
        /// 表示状態設定
        /// </summary>
        public void SetDisp( bool isDisp )
        {
            // Defaults to a non-immediate change, leaving each part to do its own transition.
            SetDisp( isDisp, false /* isImmediately */ );
        }

        /// <summary>
        /// 表示状態設定
        /// </summary>
        public void SetDisp( bool isDisp, bool isImmediately )
        {
            // Stored so the per-frame SetupXxxDisp helpers keep applying the same master flag
            // after this call returns.
            isDisp_ = isDisp;
    
            if( banner_ != null )
            {
               // A part is shown only if the master flag is on and its predicate accepts step_;
               // for example at Step.TopMenu the menu is shown but the inventory banner, which
               // only GoodsShop_ItemSellSelect, Bazaar_ItemOfferSelect and
               // Common_AddInventorySlotByButton accept, stays hidden.
               banner_.SetDisp( isDisp_ && IsBannerUse(), isImmediately );
            }

            if( invBanner_ != null )
            {
               invBanner_.SetDisp( isDisp_ && IsInventoryBannerUse(), isImmediately );
            }

            if( menu_ != null )
            {
               menu_.SetDisp( isDisp_ && IsMenuUse(), isImmediately );
            }
    
            if( stockList_ != null )
            {
               stockList_.SetDisp( isDisp_ && IsStockListUse(), isImmediately );
            }

            if( subMenu_ != null )
            {
               subMenu_.SetDisp( isDisp_ && IsSubMenuUse(), isImmediately );
            }

            if( bidRange_ != null )
            {
               bidRange_.SetDisp( isDisp_ && IsBidRangeUse(), isImmediately );
            }

            if( offerProp_ != null )
            {
               offerProp_.SetDisp( isDisp_ && IsOfferPropertyUse(), isImmediately );
            }

            if( snapshot_ != null )
            {
               snapshot_.SetDisp( isDisp_ && IsSnapshotDisplayUse(), isImmediately );
            }

            if( itemDisp_ != null )
            {
               itemDisp_.SetDisp( isDisp_ && IsItemDisplayUse(), isImmediately );
            }

            if( questDisp_ != null )
            {
               questDisp_.SetDisp( isDisp_ && IsQuestDisplayUse(), isImmediately );
            }

            if( bg_ != null )
            {
               bg_.SetDisp( isDisp_ && IsBgUse(), isImmediately );
            }

            if( log_ != null )
            {
               // The log has no use predicate and follows the master flag alone.
               log_.SetDisp( isDisp_, isImmediately );
            }

            if( dlgWin_ != null )
            {
               dlgWin_.SetDisp( isDisp_ && IsDialogWindowUse(), isImmediately );
            }
        }

        /// <summary>
        /// 入力処理状態設定
        /// </summary>
        public void SetOperate( bool isOperate )
        {
            // Stored for the per-frame update, which reapplies the same gating every frame.
            isOperate_ = isOperate;
    
            if( banner_ != null )
            {
               banner_.SetOperate( isOperate_ && IsBannerUse() );
            }

            if( invBanner_ != null )
            {
               invBanner_.SetOperate( isOperate_ && IsInventoryBannerUse() );
            }

            if( menu_ != null )
            {
               menu_.SetOperate( isOperate_ && IsMenuUse() );
            }
    
            if( stockList_ != null )
            {
               stockList_.SetOperate( isOperate_ && IsStockListUse() );
            }

            if( subMenu_ != null )
            {
               subMenu_.SetOperate( isOperate_ && IsSubMenuUse() );
            }

            if( bidRange_ != null )
            {
               bidRange_.SetOperate( isOperate_ && IsBidRangeUse() );
            }

            if( offerProp_ != null )
            {
               offerProp_.SetOperate( isOperate_ && IsOfferPropertyUse() );
            }

            if( snapshot_ != null )
            {
               snapshot_.SetOperate( isOperate_ && IsSnapshotDisplayUse() );
            }

            if( itemDisp_ != null )
            {
               itemDisp_.SetOperate( isOperate_ && IsItemDisplayUse() );
            }

            if( questDisp_ != null )
            {
               questDisp_.SetOperate( isOperate_ && IsQuestDisplayUse() );
            }

            if( bg_ != null )
            {
               bg_.SetOperate( isOperate_ && IsBgUse() );
            }

            // ログは常時入力受付
            if( log_ != null )
            {
               log_.SetOperate( isOperate_ );
            }

            if( dlgWin_ != null )
            {
               dlgWin_.SetOperate( isOperate_ && IsDialogWindowUse() );
            }
        }

        /// <summary>
        /// ボタン押下操作
        /// </summary>
        public void DoHomeNaviBarButtonCommand( HomeNaviBar.BTN_ID id )
        {
            // 戻るボタン
            if( id == HomeNaviBar.BTN_ID.RETURN )
            {
                // Each case sets up the step the back button leads to; steps not listed fall to
                // default and the press does nothing.
                switch( step_ )
                {
                    // From these entry-level steps the back button leaves the shop through
                    // State.Leave rather than changing step.
                    case Step.TopMenu:
                    case Step.Bank_GoldQuantity:
                    case Step.Guild_QuestSelect:
                    case Step.Church_JobSelect:
                    {
                        // まち画面に戻る
                        ChangeState( State.Leave );
                        break;
                    }
                    
                    case Step.Make_ItemSelect:
                    case Step.Make_Processing:      // 色味を変えて戻るボタンだけ有効化したものなのでメニューに戻る
                    case Step.Make_Processed:       // 色味を変えて戻るボタンだけ有効化したものなのでメニューに戻る
                    case Step.Synthesis_ItemRecipe:
                    case Step.GoodsShop_ItemBuySelect:
                    case Step.GoodsShop_ItemSellSelect:
                    case Step.Bazaar_ItemOfferList:
                    {
                        // ショップメニューに戻る
                        if( step_ == Step.GoodsShop_ItemSellSelect && isGoodsShopOnlyForSell_ )
                        {
                            // 一応確認（一応）
                            if( IsCommandViewing() )
                            {
                                // まち画面に戻る
                                ChangeState( State.Leave );
                            }
                        }
                        else
                        {
                            SetupStep( Step.TopMenu );
                        }
                        
                        break;
                    }
                 
                    // Returning to the offer list restores listScrollPos_ after clearing the
                    // tracker, so the list reopens at the saved position instead of the current
                    // one.
                    case Step.Bazaar_ItemOfferSelect:
                    {
                        // リストに戻る
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos( listScrollPos_ );
                        SetupStep( Step.Bazaar_ItemOfferList );
                        break;
                    }
                    
                    case Step.Make_ItemQuantity:
                    {
                        // 作製アイテム選択
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos( selectScrollPos_ );
                        SetupStep( Step.Make_ItemSelect );
                        break;
                    }
                    
                    // Drop and Strengthen go back to the quantity step with quantityScrollPos_;
                    // every other synthesis type goes back to item selection with
                    // selectScrollPos_. CancelDialog closes the open recipe dialog before the step
                    // changes.
                    case Step.Make_ItemRecipe:
                    {
                        switch( selectSynthType_ )
                        {
                            case SynthesisType.Drop:
                            {
                                scrollInfo_.Clear();
                                scrollInfo_.SetScrollPos( quantityScrollPos_ );

                                dlgWin_.CancelDialog();

                                SetupStep( Step.Make_ItemQuantity );
                                break;
                            }
                            case SynthesisType.Strengthen:
                            {
                                scrollInfo_.Clear();
                                scrollInfo_.SetScrollPos( quantityScrollPos_ );

                                dlgWin_.CancelDialog();

                                SetupStep( Step.Make_ItemQuantity );
                                break;
                            }
                            default:
                            {
                                scrollInfo_.Clear();
                                scrollInfo_.SetScrollPos( selectScrollPos_ );

                                dlgWin_.CancelDialog();

                                SetupStep( Step.Make_ItemSelect );
                                break;
                            }
                        }
                        break;
                    }

                    case Step.Make_ItemConfirm:
                    {
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos( selectScrollPos_ );

                        dlgWin_.CancelDialog();

                        SetupStep( Step.Make_ItemSelect  );
                        break;
                    }

                    // Both steps return to the recipe view with a cleared tracker, so the recipe
                    // list starts at its top.
                    case Step.Synthesis_ItemSelect:
                    case Step.Synthesis_ItemPreview:
                    {
                        // 合成レシピ確認へ戻る
                        scrollInfo_.Clear();
                        SetupStep( Step.Synthesis_ItemRecipe );
                        break;
                    }

                    // The confirm dialog is cancelled and the preview shown again, keeping the
                    // chosen synthesis inputs.
                    case Step.Synthesis_ItemConfirm:
                    {
                        dlgWin_.CancelDialog();
                        SetupStep( Step.Synthesis_ItemPreview );
                        break;
                    }

                    case Step.GoodsShop_ItemBuyConfirm:
                    {
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos( selectScrollPos_ );

                        dlgWin_.CancelDialog();
                        SetupStep( Step.GoodsShop_ItemBuySelect );
                        break;
                    }
                    
                    case Step.GoodsShop_ItemSellQuantity:
                    {
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos( selectScrollPos_ );

                        SetupStep( Step.GoodsShop_ItemSellSelect );
                        break;
                    }

                    // Equipment, or an item held once or not at all, had no quantity step, so back
                    // returns to the sell list; for example a consumable held 3 times returns to
                    // the quantity step with quantityScrollPos_ instead.
                    case Step.GoodsShop_ItemSellConfirm:
                    {
                        if( EquipmentData.IsValidID( selectItemID_ ) ||
                            InventoryData.Inventory.GetPossessNum( selectItemID_ ) <= 1 )
                        {
                            scrollInfo_.Clear();
                            scrollInfo_.SetScrollPos( selectScrollPos_ );

                            dlgWin_.CancelDialog();
                            SetupStep( Step.GoodsShop_ItemSellSelect );
                        }
                        else
                        {
                            scrollInfo_.Clear();
                            scrollInfo_.SetScrollPos( quantityScrollPos_ );

                            dlgWin_.CancelDialog();
                            SetupStep( Step.GoodsShop_ItemSellQuantity );
                        }
                        break;
                    }
                    
                    // With a filter active, back leads to the filter list at listScrollPos_;
                    // without one it goes straight to the top menu.
                    case Step.Bazaar_ItemBidSelect:
                    {
                        if( isBazaarFiltered_ )
                        {
                            scrollInfo_.Clear();
                            scrollInfo_.SetScrollPos( listScrollPos_ );
                            SetupStep( Step.Bazaar_ItemBidFilter );
                        }
                        else
                        {
                            SetupStep( Step.TopMenu );
                        }
                        break;
                    }
                    
                    case Step.Bazaar_ItemBidSortOrder:
                    case Step.Bazaar_ItemBidFilter_TopMenu:
                    case Step.Bazaar_ItemBidConfirm:
                    {
                        // Backing out of the sort screen commits selectBazaarSortKeyType_ into the
                        // shared sort setting; backing out of the filter top menu drops the
                        // filtered flag. All three cases then reopen the bid list at
                        // selectScrollPos_.
                        if( step_ == Step.Bazaar_ItemBidSortOrder )
                        {
                            BazaarData.Bazaar.SortSetting.SortKeyType = selectBazaarSortKeyType_;
                        }
                        else if( step_ == Step.Bazaar_ItemBidFilter_TopMenu )
                        {
                            isBazaarFiltered_ = false;
                        }
                        
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos( selectScrollPos_ );
                        
                        dlgWin_.CancelDialog();
                        SetupStep( Step.Bazaar_ItemBidSelect );
                        break;
                    }
                    
                    case Step.Bazaar_ItemBidSortOrder_EquipLevel:
                    {
                        // Commits the chosen job into the sort setting and returns to the sort
                        // order list at listScrollPos_.
                        BazaarData.Bazaar.SortSetting.SortJob = selectBazaarSortJob_;
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos( listScrollPos_ );
                        SetupStep( Step.Bazaar_ItemBidSortOrder );
                        break;
                    }
                    
                    case Step.Bazaar_ItemBidFilter:
                    {
                        // The filter list goes back to the filter top menu without committing
                        // anything.
                        SetupStep( Step.Bazaar_ItemBidFilter_TopMenu );
                        break;
                    }
                    
                    case Step.Bazaar_ItemBidFilter_Range:
                    case Step.Bazaar_ItemBidFilter_EquipItemType:
                    case Step.Bazaar_ItemBidFilter_Essence:
                    case Step.Bazaar_ItemBidFilter_Skill:
                    case Step.Bazaar_ItemBidFilter_EquipLevel:
                    case Step.Bazaar_ItemBidFilter_Resist:
                    {
                        // Each filter sub-list commits its edits into the shared filter setting
                        // when the player backs out; EquipLevel and Resist commit nothing here,
                        // since their values are committed from their own nested steps.
                        if( step_ == Step.Bazaar_ItemBidFilter_Range )
                        {
                            BazaarData.Bazaar.FilterSetting.SetRange( selectBazaarFilterKeyType_, bidRange_.GetMinimum(), bidRange_.GetMaximum() );
                        }
                        else if( step_ == Step.Bazaar_ItemBidFilter_EquipItemType )
                        {
                            var equipItemTypeStrings = stockList_.GetCheckedItemIDList();
                            // Checked IDs are parsed by name with Enum.Parse, so each must be an
                            // exact EquipmentItemType member name; any other string throws
                            // ArgumentException.
                            BazaarData.Bazaar.FilterSetting.SetEquipItemTypes( equipItemTypeStrings.Select( x => (EquipmentItemType) Enum.Parse( typeof(EquipmentItemType), x ) ).ToList() );
                        }
                        else if( step_ == Step.Bazaar_ItemBidFilter_Essence )
                        {
                            var essenceTypeStrings = stockList_.GetCheckedItemIDList();
                            BazaarData.Bazaar.FilterSetting.SetEssences( essenceTypeStrings.Select( x => (Essence) Enum.Parse( typeof(Essence), x ) ).ToList() );
                        }
                        else if( step_ == Step.Bazaar_ItemBidFilter_Skill )
                        {
                            var skillIDs = stockList_.GetCheckedItemIDList();
                            // Skill IDs are passed through as strings without parsing.
                            BazaarData.Bazaar.FilterSetting.SetSkills( skillIDs );
                        }
                        
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos( listScrollPos_ );
                        SetupStep( Step.Bazaar_ItemBidFilter );
                        break;
                    }

                    case Step.Bazaar_ItemBidFilter_EquipLevel_Range:
                    {
                        // Commits the slider range as the equipment-level filter for
                        // selectBazaarSortJob_, then returns to the equip level list at
                        // listScrollPos2_.
                        BazaarData.Bazaar.FilterSetting.SetEquipLevels( selectBazaarSortJob_, bidRange_.GetMinimum(), bidRange_.GetMaximum() );
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos( listScrollPos2_ );
                        SetupStep( Step.Bazaar_ItemBidFilter_EquipLevel );
                        break;
                    }
                    
                    case Step.Bazaar_ItemBidFilter_Resist_SkillElement:
                    {
                        // Goes back to the resist list at its saved nested position, committing
                        // nothing.
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos( listScrollPos2_ );
                        SetupStep( Step.Bazaar_ItemBidFilter_Resist );
                        break;
                    }
       
                    case Step.Bazaar_ItemOfferProperty:
                    {
                        scrollInfo_.Clear();
                        scrollInfo_.SetScrollPos( selectScrollPos_ );
                        SetupStep( Step.Bazaar_ItemOfferSelect );
                        break;
                    }
                   
                    case Step.Bazaar_ItemOfferConfirm:
                    {
                        // Clears the confirm flag on the property view before returning to it, so
                        // it can be edited again.
                        offerProp_.SetConfirm( false );
                        
                        dlgWin_.CancelDialog();
                        SetupStep( Step.Bazaar_ItemOfferProperty );
                        break;
                    }
                   
                    case Step.Bank_GoldBuyConfirm:
                    {
                        dlgWin_.CancelDialog();
                        SetupStep( Step.Bank_GoldQuantity );
                        break;
                    }
                    
                    case Step.Church_JobChangeConfirm:
                    {
                        dlgWin_.CancelDialog();
                        SetupStep( Step.Church_JobSelect );
                        break;
                    }
                    
                    case Step.Common_AddInventorySlot:
                    {
                        // 確認＆完了表示時のみ戻れるようにする
                        if( subStep_ == 0 || subStep_ == 1   // Start || Running
                        ||  subStep_ == 10 || subStep_ == 11 // Confirm || PostConfirm
                        )
                        {
                            // In any other sub-step the press is ignored; on the allowed ones
                            // decided marks in the stock list are cleared before returning to
                            // prevStep_.
                            stockList_.ResetAllDecide();
                            
                            dlgWin_.CancelDialog();
                            SetupStep( prevStep_ );
                        }
                        
                        break;
                    }
                    
                    case Step.Common_AddInventorySlotByButton:
                    case Step.Common_AddOfferSlotByButton:
                    case Step.Common_ReduceTimeByButton:
                    {
                        // 確認＆完了表示時のみ戻れるようにする
                        if( subStep_ == 10 || subStep_ == 11   // Confirm || PostConfirm
                        ||  subStep_ == 30 || subStep_ == 31   // Select || Result
                        )
                        {
                            // Same return as above, but allowed on a different set of raw sub-step
                            // values for the button-started variants.
                            stockList_.ResetAllDecide();
                            
                            dlgWin_.CancelDialog();
                            SetupStep( prevStep_ );
                        }
                        
                        break;
                    }
                    
                    case Step.Common_Snapshot:
                    {
                        // Returns to the step recorded when the snapshot was opened; with no
                        // recorded step the snapshot stays shown.
                        if( prevStepsForSnapshot_.Count > 0 )
                        {
                            SetupStep( prevStepsForSnapshot_.Pop() );
                        }
                        break;
                    }
                    
                    case Step.Common_ItemDetail:
                    {
                        // The equipment and conceal entries for the detail being closed are popped
                        // first, so the detail below, if any, shows its own data when its step is
                        // set up again.
                        if( selectItemEquipsForDetail_.Count > 0 )
                        {
                            selectItemEquipsForDetail_.Pop();
                        }
                        
                        if( isSelectItemIconConcealsForDetail_.Count > 0 )
                        {
                            isSelectItemIconConcealsForDetail_.Pop();
                        }
                        
                        if( prevStepsForItemDetail_.Count > 0 )
                        {
                            SetupStep( prevStepsForItemDetail_.Pop() );
                        }
                        break;
                    }
                    
                    case Step.Common_QuestDetail:
                    {
                        // Drops the quest for the closing detail, then returns to the step that
                        // opened it.
                        if( selectItemQuestsForDetail_.Count > 0 )
                        {
                            selectItemQuestsForDetail_.Pop();
                        }
                        
                        if( prevStepsForQuestDetail_.Count > 0 )
                        {
                            SetupStep( prevStepsForQuestDetail_.Pop() );
                        }
                        break;
                    }
                    
                    default:
                    {
                        break;
                    }
                }
            }
            // エンハンススゥピリオの解説ページに飛ぶ
            else if( id == HomeNaviBar.BTN_ID.ENHANCE_GUIDE )
            {
                // Opens the guide address held in GameConst in an external browser through
                // Application.OpenURL; the shop step does not change.
                Application.OpenURL( GameConst.ENHANCE_GUIDE_URL );
            }
            // 逓減の解説ページに飛ぶ
            else if( id == HomeNaviBar.BTN_ID.DECLINE_GUIDE )
            {
                Application.OpenURL( GameConst.DECLINE_GUIDE_URL );
            }
            // 合成の解説ページに飛ぶ
            else if( id == HomeNaviBar.BTN_ID.SYNTHESIZE_GUIDE )
            {
                Application.OpenURL( GameConst.SYNTHESIZE_GUIDE_URL );
            }
            // 出品者情報
            else if( id == HomeNaviBar.BTN_ID.SELLER )
            {
                // The seller button only acts while an item detail is shown, switching to the
                // seller's snapshot through SetupAndChangeStepToSnapshot.
                switch( step_ )
                {
                    // アイテム詳細
                    case Step.Common_ItemDetail:
                    {
                        SetupAndChangeStepToSnapshot();
                        break;
                    }
                }
            }
            // SORT
            else if( id == HomeNaviBar.BTN_ID.SORT )
            {
                switch( step_ )
                {
                    case Step.Bazaar_ItemBidSelect:
                    {
                        // The bid list position is saved before the tracker is cleared, so back
                        // from the sort screen can restore it.
                        selectScrollPos_ = scrollInfo_.GetScrollPos();
                        scrollInfo_.Clear();
                        SetupStep( Step.Bazaar_ItemBidSortOrder );
                        break;
                    }
                }
            }
            // FILTER
            else if( id == HomeNaviBar.BTN_ID.FILTER )
            {
                switch( step_ )
                {
                    case Step.Bazaar_ItemBidSelect:
                    {
                        // Marks the list as filtered before opening the filter top menu, so later
                        // backs route through the filter list.
                        isBazaarFiltered_ = true;
                        
                        selectScrollPos_ = scrollInfo_.GetScrollPos();
                        SetupStep( Step.Bazaar_ItemBidFilter_TopMenu );
                        break;
                    }
                }
            }
            // SEARCH
            else if( id == HomeNaviBar.BTN_ID.SEARCH )
            {
                switch( step_ )
                {
                    // Search is only reachable from the filter list.
                    case Step.Bazaar_ItemBidFilter:
                    {
                        SetupStep( Step.Bazaar_ItemBidSearch );
                        break;
                    }
                }
            }
            // 昇順 or 降順
            else if( id == HomeNaviBar.BTN_ID.ASCENDING || id == HomeNaviBar.BTN_ID.DESCENDING )
            {
                switch( step_ )
                {
                    case Step.Bazaar_ItemBidSortOrder:
                    {
                        // The order takes effect immediately in the shared sort setting rather
                        // than on back, unlike the sort key.
                        if( id == HomeNaviBar.BTN_ID.ASCENDING )
                        {
                            selectBazaarSortOrderType_ = BazaarSortOrderType.Ascending;
                        }
                        else if( id == HomeNaviBar.BTN_ID.DESCENDING )
                        {
                            selectBazaarSortOrderType_ = BazaarSortOrderType.Descending;
                        }
                        
                        BazaarData.Bazaar.SortSetting.SortOrderType = selectBazaarSortOrderType_;
                        break;
                    }
                }
            }
            // 現クエ・ク終
            else if( id == HomeNaviBar.BTN_ID.CURRENT_QUEST || id == HomeNaviBar.BTN_ID.CLEARED_QUEST )
            {
                switch( step_ )
                {
                    case Step.Guild_QuestSelect:
                    {
                        // Either tab rebuilds the stock list in place in the matching guild mode,
                        // with the same town and spot and a minimum index of 1.
                        isGuildCleared_ = ( id == HomeNaviBar.BTN_ID.CLEARED_QUEST );
                        if( isGuildCleared_ )
                        {
                            // クリア済みクエストのとき
                            stockList_.SetupMode( ShopStockList.Mode.Guild_QuestSelect_Cleared,
                                                    townType_,
                                                    spotType_,
                                                    null,
                                                    null,
                                                    null,
                                                    null,           // subItemTypes
                                                    null,
                                                    null,
                                                    1,              // minIndex
                                                    0               // selectItemCategory
                            );
                        }
                        else
                        {
                            // 進行中クエストのとき
                            stockList_.SetupMode( ShopStockList.Mode.Guild_QuestSelect_Current,
                                                    townType_,
                                                    spotType_,
                                                    null,
                                                    null,
                                                    null,
                                                    null,           // subItemTypes
                                                    null,
                                                    null,
                                                    1,              // minIndex
                                                    0               // selectItemCategory
                            );
                        }
                        break;
                    }
                }
            }
        }

  	    private void SetupDisp()
  	    {
            // Runs every frame from Update; each helper reapplies the master flags through its
            // predicate and then runs that part's own Update.
            SetupLogDisp();
            SetupBannerDisp();
            SetupInventoryBannerDisp();
            SetupMenuDisp();
            SetupStockListDisp();
            SetupSubMenuDisp();
            SetupBidRangeDisp();
            SetupOfferPropertyDisp();
            SetupSnapshotDisplayDisp();
            SetupItemDisplayDisp();
            SetupQuestDisplayDisp();
            SetupBgDisp();
            SetupDialogWindowDisp();
		}
		
        /// <summary>
        /// 手動ポップアップ更新
        /// </summary>
  	    private void SetupManualPopup()
  	    {
            // Defaults to no item and the zero position, so the popup is cleared whenever no
            // detail view is shown or the screen is hidden.
            string          itemID      = null;
            Vector3         pos         = Vector3.zero;
            
            // 装備の詳細が表示されているときは、そのIDをセットしておく
            if( isDisp_ )
            {
                if( snapshot_ != null && IsSnapshotDisplayUse() )
                {
                    itemID  = snapshot_.GetManualItemID();
                    pos     = snapshot_.GetManualPos();
                }

                // If both detail views are in use, the item display's values override the
                // snapshot's because it is read second.
                if( itemDisp_ != null && IsItemDisplayUse() )
                {
                    itemID  = itemDisp_.GetManualItemID();
                    pos     = itemDisp_.GetManualPos();
                }
            }
        
            // Same cast as in Term, so this also throws if the current sequence is not a
            // TownSeqObj.
            TownSeqObj      townSeqObj  = (TownSeqObj) SequenceMng.GetInstance().GetCurrentSequence();
            
            townSeqObj.GetHomeScene().GetManualPopup().SetItemID( itemID );
            townSeqObj.GetHomeScene().GetManualPopup().SetPos( pos );
        }       

        // ショップバナークリエイト
        private void CreateBanner()
        {
            // Any existing banner is destroyed first, so repeated calls leave only one live
            // instance.
            DestroyBanner();

            banner_ = new ShopBanner( spotType_ );
            solritor.Debug.Assert( banner_ != null );
        }
        private void DestroyBanner()
        {
            if( banner_ != null )
            {
                banner_.PreDestroy();
                banner_ = null;
            }
        }
        
        // ショップバナー表示更新
        private void SetupBannerDisp()
        {
            if( banner_ != null )
            {
                // Reapplied every frame, so the banner follows master flag changes without a
                // direct SetDisp call.
                banner_.SetDisp( isDisp_ && IsBannerUse() );
                banner_.SetOperate( isOperate_ && IsBannerUse() );
                banner_.Update();
            }
        }

        private bool IsBannerUse()
        {
            // The banner is in use on every step.
            return true;
        }

        // 所持品バナークリエイト
        private void CreateInventoryBanner()
        {
            DestroyInventoryBanner();

            invBanner_ = new InventoryBanner();
            solritor.Debug.Assert( invBanner_ != null );
            
            invBanner_.SetBannerMessageMode( InventoryBanner.BannerMessageMode.InventoryShop );
        }
        private void DestroyInventoryBanner()
        {
            if( invBanner_ != null )
            {
                invBanner_.PreDestroy();
                invBanner_ = null;
            }
        }
        
        // 所持品バナー表示更新
        private void SetupInventoryBannerDisp()
        {
            if( invBanner_ != null )
            {
                invBanner_.SetDisp( isDisp_ && IsInventoryBannerUse() );
                invBanner_.SetOperate( isOperate_ && IsInventoryBannerUse() );
                invBanner_.Update();
            }
        }

        private bool IsInventoryBannerUse()
        {
            // Only the steps that show the player's own items use the inventory banner;
            // SetupStockListDisp also uses this to switch the stock list into inventory mode.
            switch( step_ )
            {
                case Step.GoodsShop_ItemSellSelect:
                case Step.Bazaar_ItemOfferSelect:
                case Step.Common_AddInventorySlotByButton:
                {
                    return true;
                }
                default:
                {
                    break;
                }
            }
            
            return false;
        }

        // ショップメニュークリエイト
        private void CreateMenu()
        {
            DestroyMenu();

            menu_ = new ShopMenu();
            solritor.Debug.Assert( menu_ != null );
            menu_.SetupShopInfo( townType_, spotType_ );
        }
        private void DestroyMenu()
        {
            if( menu_ != null )
            {
                menu_.PreDestroy();
                menu_ = null;
            }
        }
        
        // ショップメニュー表示更新
        private void SetupMenuDisp()
        {
            if( menu_ != null )
            {
                menu_.SetDisp( isDisp_ && IsMenuUse() );
                menu_.SetOperate( isOperate_ && IsMenuUse() );
                menu_.Update();
            }
        }

        private bool IsMenuUse()
        {
            // The menu is shared by the top menu and the bazaar filter top menu, and no other step
            // uses it.
            switch( step_ )
            {
                case Step.TopMenu:
                case Step.Bazaar_ItemBidFilter_TopMenu:
                {
                    return true;
                }
                default:
                {
                    break;
                }
            }
            
            return false;
        }

        // 商品リストクリエイト
        private void CreateStockList()
        {
            DestroyStockList();

            // Created with a null argument.
            stockList_ = new ShopStockList( null );
            solritor.Debug.Assert( stockList_ != null );
        }
        private void DestroyStockList()
        {
            if( stockList_ != null )
            {
                stockList_.PreDestroy();
                stockList_ = null;
            }
        }
        
        // 商品リスト表示更新
        private void SetupStockListDisp()
        {
            // Scroll input is read only while input is on and nothing covers the list; otherwise
            // the touch state is reset, so a touch held while covered is not carried into later
            // frames.
            if( isOperate_ && !IsStockListCovererOperating() )
            {
                scrollInfo_.Update();
            }
            else
            {
                scrollInfo_.ResetTouchState();
            }

            if( stockList_ != null )
            {
                // When scrollInfo_ reports a scroll as done, the list's button states are reset.
                if( scrollInfo_.IsScrollDone() )
                {
                    stockList_.ResetAllButton();
                }
                
                stockList_.SetDisp( isDisp_ && IsStockListUse() );
                stockList_.SetOperate( isOperate_ && IsStockListUse() );

                // The position goes in before the list updates, and the limit is taken from the
                // list afterwards, so the clamp uses the content size the list has just computed.
                stockList_.SetScrollPos( scrollInfo_.GetScrollPos() );
                stockList_.SetInventory( IsInventoryBannerUse() );
                // Read every frame, so turning the "CannotBuyUpperEquip" event flag on or off
                // changes the list's equippable-only mode on the next frame without rebuilding it.
                stockList_.SetEquippableOnly( EventFlag.Get( "CannotBuyUpperEquip" ) );
                stockList_.Update();
                
                // ApplyScrollLimit clamps the tracker to the rectangle just taken from the list,
                // so a list that has shrunk cannot stay scrolled past its end.
                scrollInfo_.SetScrollLimit( stockList_.GetScrollLimitRect() );
                scrollInfo_.ApplyScrollLimit();
            }
        }
    }
}
