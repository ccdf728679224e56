/*
 * Builds and drives a vertical column of up to five labelled buttons for a shop screen, each
 * paired with a message control that draws its text. The constructor registers the button and
 * message controls with UIMng and stores them slot by slot in btnInfoes_. SetupShopInfo or
 * SetupBazaarFilterInfo then sets how many slots are live and what each one says. Update, called
 * each frame, lays out, shows and colours every slot, and restarts the message text only when its
 * text or canvas has changed. Callers poll IsButtonDecide and the per-button getters to learn the
 * choice; after PreDestroy the array is null and these calls fall back to their defaults.
 */
using solritor;
using UnityEngine;
using System.Collections.Generic;

namespace Pelrania
{
    //----------------------------------------------------------------------
    // 店内メニュークラス.
    //----------------------------------------------------------------------
    public class ShopMenu : ShopPartsBase
    {
        // ボタン位置のZ.
        private const float BTN_POS_Z = -10.27f;
        // メッセージ位置のZ.
        private const float MSG_POS_Z = -10.29f;
        // ボタンの横幅の、画面横幅に対する比.
        private const float BTN_DISP_RATIO_X = 0.7f;
        // ボタンの左右マージン.
        private const float BTN_INSIDE_MARGIN_X = 32.0f;
        // ボタンの縦幅.
        private const float BTN_DISP_SIZE_Y = 64.0f;
        // メッセージの高さ.
        private const float MSG_RES_SIZE_Y = 64.0f;

        //------------------------------------------------------------
        // ボタンID定義.
        public enum BTN_ID
        {
            /// <summary>
            /// Each value is an index shared by btnInfoes_, g_infoList and g_msgInfoList, so all
            /// three must stay the same length and order.
            /// </summary>
            SELECT_00 = 0,
            SELECT_01,
            SELECT_02,
            SELECT_03,
            SELECT_04,

            /// <summary>
            /// Count of slots (5); it sizes btnInfoes_ and caps buttonNum_ in SetupShopInfo.
            /// </summary>
            NUM,
        }

        //------------------------------------------------------------
        // ボタンに関する構造体.
        private struct BtnInfo
        {
            /// <summary>
            /// Per-button request, combined with the menu-wide isDisp_ and with buttonNum_ before
            /// anything is shown.
            /// </summary>
            public bool isDisp;                 // 表示しているかどうか.
            public bool isOperate;              // 操作できるかどうか.
            /// <summary>
            /// When set, SetupButtonDisp draws the label in the highlight colour even without
            /// focus.
            /// </summary>
            public bool isPress;                // 強制的に押されているかどうか.

            public UIWindowButtonCtrl btnCtrl;  // ボタンコントロールクラス.
            public UIMessageCtrl msgCtrl;       // ボタンメッセージコントロールクラス.

            /// <summary>
            /// These three fields double as the cache key in SetupShopInfo: the label is rebuilt
            /// only when one of them differs from the freshly computed value.
            /// </summary>
            public SynthesisType synthType;     // 店の合成種別.
            public int synthSlotIndex;          // 店の合成スロット位置.
            public SynthesisState synthState;   // 店の合成状態.

            /// <summary>
            /// Category string, set only by SetupBazaarFilterInfo and read back through
            /// GetButtonItemID.
            /// </summary>
            public string itemID;               // アイテムID.

            /// <summary>
            /// text is the wanted label; msgText and msgCanvasSize record what was last sent to the
            /// message control, so SetupButtonDisp restarts the message only on a change.
            /// </summary>
            public string text;                 // テキスト.
            public string msgText;              // メッセージテキスト.
            public Vector2 msgCanvasSize;       // メッセージキャンバスサイズ.

            // コンストラクタ.
            public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress)
            {
                isDisp = _isDisp;
                isOperate = _isOperate;
                isPress = _isPress;

                btnCtrl = null;
                msgCtrl = null;

                synthType = SynthesisType.Alchemy;   // とりあえずのデフォ値.
                // SetupShopInfo only ever produces slot numbers of 1 or more, so this 0 guarantees
                // the first call sees a change and builds the label.
                synthSlotIndex = 0;                  // とりあえずのデフォ値.
                synthState = SynthesisState.None;    // とりあえずのデフォ値.

                itemID = null;  // デフォルトは無し.

                text = null;
                msgText = null;
                msgCanvasSize = Vector2.zero;
            }
        }

        // メンバ変数.
        //----------------------------------------------------------------------

        // ボタン数.
        private int buttonNum_;

        // ボタン情報.
        private BtnInfo[] btnInfoes_;

		// ボタン情報配列.
		private static UIWindowButtonBuildInfo[] g_infoList = new UIWindowButtonBuildInfo[]
		{
			new UIWindowButtonBuildInfo( "WinSMSel00", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true ,0, 1, 2,  "common/button_01","" ),
			new UIWindowButtonBuildInfo( "WinSMSel01", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true ,0, 1, 2,  "common/button_01","WinSMSel00"  ),
			new UIWindowButtonBuildInfo( "WinSMSel02", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true ,0, 1, 2,  "common/button_01","WinSMSel00"  ),
			new UIWindowButtonBuildInfo( "WinSMSel03", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true ,0, 1, 2,  "common/button_01","WinSMSel00"  ),
			new UIWindowButtonBuildInfo( "WinSMSel04", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true ,0, 1, 2,  "common/button_01","WinSMSel00"  ),
		};

		// ボタンメッセージ情報配列.
		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
		{
			new UIMessageBuildInfo("MsgSMSel00", Vector3.zero, Vector2.zero,"" ),
			new UIMessageBuildInfo("MsgSMSel01", Vector3.zero, Vector2.zero,"" ),
			new UIMessageBuildInfo("MsgSMSel02", Vector3.zero, Vector2.zero,"" ),
			new UIMessageBuildInfo("MsgSMSel03", Vector3.zero, Vector2.zero,"" ),
			new UIMessageBuildInfo("MsgSMSel04", Vector3.zero, Vector2.zero,"" ),
		};

        //----------------------------------------------------------------------
        // コンストラクタ.
        public ShopMenu()
        {
            // Allocates the slot array and creates the UI controls, so every other member assumes
            // this has already run.
            Init();
            return;
        }

        //----------------------------------------------------------------------
        // デストラクタ.
        public void PreDestroy()
        {
            // Removes the controls from UIMng and drops btnInfoes_; after this, every public
            // method takes its null branch.
            Term();
            return;
        }

        //----------------------------------------------------------------------
        // 更新.
        public void Update()
        {
            // All layout, visibility and text refresh happens here, so changes made through the
            // setters appear only after the next Update.
            SetupButtonDisp();

            return;
        }

        // UI入力が効くかどうかの設定.
        public void SetUIEnable(bool isUIEnable)
        {
            if (btnInfoes_ != null)
            {
                for (int i = 0; i < (int)BTN_ID.NUM; ++i)
                {
                    var btn = btnInfoes_[i].btnCtrl;
                    if (btn != null)
                    {
                        // SetupButtonDisp calls SetEnable(true) on each slot that has both
                        // controls every frame, so a false set here lasts only until the next
                        // Update for those slots.
                        btn.SetEnable(isUIEnable);
                    }
                    var msg = btnInfoes_[i].msgCtrl;
                    if (msg != null)
                    {
                        msg.SetEnable(isUIEnable);
                    }
                }
            }
        }

        //----------------------------------------------------------------------
        // 表示を行うかどうかの設定.
        public override void SetDisp(bool isDisp)
        {
            // Defaults to the animated, non-immediate transition.
            SetDisp(isDisp, false);
            return;
        }

        // 表示を行うかどうかの設定.
        public override void SetDisp(bool isDisp, bool isImmediately)
        {
            // Stored so that SetupButtonDisp and SetupShopInfo can read it later.
            isDisp_ = isDisp;

            // ボタンの表示設定.
            if (btnInfoes_ != null)
            {
                for (int i = 0; i < (int)BTN_ID.NUM; ++i)
                {
                    var btn = btnInfoes_[i].btnCtrl;
                    if (btn != null)
                    {
                        // Only the menu-wide and per-button flags are applied here; slots at or
                        // beyond buttonNum_ are hidden by the next Update.
                        btn.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
                    }
                    var msg = btnInfoes_[i].msgCtrl;
                    if (msg != null)
                    {
                        msg.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
                    }
                }
            }

            return;
        }

        //----------------------------------------------------------------------
        // 操作中かどうかの取得.
        public bool IsOperating()
        {
            // それぞれのボタンが操作中かどうか.
            if (btnInfoes_ != null)
            {
                // Returns true as soon as any one button reports that it is being operated.
                for (int i = 0; i < (int)BTN_ID.NUM; ++i)
                {
                    var btn = btnInfoes_[i].btnCtrl;
                    if (btn != null && btn.IsOperating())
                    {
                        return true;
                    }
                }
            }

            // ここに来た場合は、それぞれのボタンが操作中で無い.
            return false;
        }

        //----------------------------------------------------------------------
        // 全てのボタンのリセット.
        public void ResetAllButton()
        {
            if (btnInfoes_ != null)
            {
                for (int i = 0; i < (int)BTN_ID.NUM; ++i)
                {
                    var btn = btnInfoes_[i].btnCtrl;
                    if (btn != null)
                    {
                        btn.Reset();
                    }
                }
            }

            return;
        }

        //----------------------------------------------------------------------
        // ボタンの表示設定.
        public void SetButtonDisp(BTN_ID id, bool isDisp)
        {
            if (btnInfoes_ != null)
            {
                // Only stores the flag; it takes effect on the next Update.
                btnInfoes_[(int)id].isDisp = isDisp;
            }

            return;
        }

        // ボタンの操作設定.
        public void SetButtonOperate(BTN_ID id, bool isOperate)
        {
            if (btnInfoes_ != null)
            {
                // Stored but not read anywhere in this class.
                btnInfoes_[(int)id].isOperate = isOperate;
            }

            return;
        }

        //----------------------------------------------------------------------
        // 決定されたかどうかの取得.
        public bool IsButtonDecide(BTN_ID id)
        {
            if (btnInfoes_ != null)
            {
                var btn = btnInfoes_[(int)id].btnCtrl;
                if (btn != null)
                {
                    // SetupButtonDisp resets any button that reports a decide, so the order of
                    // this poll relative to Update matters.
                    return btn.IsDecide();
                }
            }

            return false;
        }

        // ボタンの店の合成種別の取得.
        public SynthesisType GetButtonSynthesisType(BTN_ID id)
        {
            if (btnInfoes_ != null)
            {
                return btnInfoes_[(int)id].synthType;
            }

            return SynthesisType.Alchemy;    // とりあえずのデフォ値.
        }

        // ボタンの店の合成スロット位置の取得.
        public int GetButtonSynthesisSlotIndex(BTN_ID id)
        {
            if (btnInfoes_ != null)
            {
                return btnInfoes_[(int)id].synthSlotIndex;
            }

            // The fallback is slot 1, the first slot number that SetupShopInfo assigns.
            return 1;   // とりあえずのデフォ値です.
        }

        // ボタンの店の合成状態の取得.
        public SynthesisState GetButtonSynthesisState(BTN_ID id)
        {
            if (btnInfoes_ != null)
            {
                return btnInfoes_[(int)id].synthState;
            }

            return SynthesisState.None; // とりあえずのデフォ値.
        }

        // ボタンのアイテムIDの取得.
        public string GetButtonItemID(BTN_ID id)
        {
            if (btnInfoes_ != null)
            {
                return btnInfoes_[(int)id].itemID;
            }

            return null;    // 持ってない.
        }

        //----------------------------------------------------------------------
        // 店情報の設定.
        public void SetupShopInfo(TownType townType, SpotType spotType)
        {
            // Goods shops and bazaars have fixed two-button menus that carry no synthesis state,
            // so they leave before the slot list is built.
            if (spotType == SpotType.GoodsShop)
            {
                // うふほ.
                SetupGoodsShopInfo(townType, spotType);
                return;
            }
            if (spotType == SpotType.Bazaar)
            {
                // おくらま.
                SetupBazaarInfo(townType, spotType);
                return;
            }

            List<KeyValuePair<SynthesisType, int>> shopSlots = new List<KeyValuePair<SynthesisType, int>>();

            solritor.Debug.Assert(shopSlots != null);

            // The town data supplies how many alchemy slots this town has.
            var townInfo = TownDataHelper.SearchTownInfoByTownType(townType);

            // 店の情報を元にボタンを用意します.
            switch (spotType)
            {
                case SpotType.Alchemist:
                    // Alchemy slots are numbered from 1, for example a town with 3 slots yields
                    // (Alchemy,1), (Alchemy,2) and (Alchemy,3).
                    for (int i = 0; i < townInfo.alchemySlotNum; ++i)
                    {
                        shopSlots.Add(new KeyValuePair<SynthesisType, int>(
                                SynthesisType.Alchemy,
                                1 + i));
                    }
                    break;

                case SpotType.Blacksmith:
                    // The blacksmith always offers four fixed operations, each on slot 1.
                    shopSlots.Add(new KeyValuePair<SynthesisType, int>(SynthesisType.Synthesis, 1));
                    shopSlots.Add(new KeyValuePair<SynthesisType, int>(SynthesisType.Strengthen, 1));
                    shopSlots.Add(new KeyValuePair<SynthesisType, int>(SynthesisType.Downgrade, 1));
                    shopSlots.Add(new KeyValuePair<SynthesisType, int>(SynthesisType.Fusion, 1));
                    break;

                default:
                    // それ以外が来ることはありえない.
                    break;
            }

            // ボタンの数を設定.
            buttonNum_ = Mathf.Min(shopSlots.Count, (int)BTN_ID.NUM);

            // ボタンの表示テキストを設定.
            string shopID = ShopDataHelper.GetShopID(townType, spotType);
            // Labels are built only while the menu is shown and the shop has an ID; otherwise the
            // slots keep their previous text and synthesis fields.
            if (btnInfoes_ != null && shopID != null && isDisp_)
            {
                for (int i = 0; i < buttonNum_; ++i)
                {
                    SynthesisType synthType = shopSlots[i].Key;
                    int synthSlotIndex = shopSlots[i].Value;
                    // The current state picks between the idle, processing and processed wording
                    // for the label.
                    SynthesisState synthState = ShopDataHelper.GetShopSlotSynthesisState(townType, spotType, synthType, synthSlotIndex);

                    // ボタンの情報を更新.
                    if (synthType != btnInfoes_[i].synthType ||
                        synthSlotIndex != btnInfoes_[i].synthSlotIndex ||
                        synthState != btnInfoes_[i].synthState)
                    {
                        string textID = null;
                        string str = string.Empty;

                        switch (synthType)
                        {
                            case SynthesisType.Alchemy:
                                if (synthState == SynthesisState.Processing)
                                {
                                    textID = "MES_Blacksmith_Menu_Alchemy_Processing";
                                }
                                else if (synthState == SynthesisState.Processed)
                                {
                                    textID = "MES_Blacksmith_Menu_Alchemy_Processed";
                                }
                                else
                                {
                                    textID = "MES_Blacksmith_Menu_Alchemy";
                                }
                                break;

                            case SynthesisType.Synthesis:
                                if (synthState == SynthesisState.Processing)
                                {
                                    textID = "MES_Blacksmith_Menu_Make_Processing";
                                }
                                else if (synthState == SynthesisState.Processed)
                                {
                                    textID = "MES_Blacksmith_Menu_Make_Processed";
                                }
                                else
                                {
                                    textID = "MES_Blacksmith_Menu_Make";
                                }
                                break;

                            case SynthesisType.Strengthen:
                                if (synthState == SynthesisState.Processing)
                                {
                                    textID = "MES_Blacksmith_Menu_Enhance_Processing";
                                }
                                else if (synthState == SynthesisState.Processed)
                                {
                                    textID = "MES_Blacksmith_Menu_Enhance_Processed";
                                }
                                else
                                {
                                    textID = "MES_Blacksmith_Menu_Enhance";
                                }
                                break;

                            case SynthesisType.Downgrade:
                                if (synthState == SynthesisState.Processing)
                                {
                                    textID = "MES_Blacksmith_Menu_Decline_Processing";
                                }
                                else if (synthState == SynthesisState.Processed)
                                {
                                    textID = "MES_Blacksmith_Menu_Decline_Processed";
                                }
                                else
                                {
                                    textID = "MES_Blacksmith_Menu_Decline";
                                }
                                break;

                            case SynthesisType.Fusion:
                                if (synthState == SynthesisState.Processing)
                                {
                                    textID = "MES_Blacksmith_Menu_Synthesize_Processing";
                                }
                                else if (synthState == SynthesisState.Processed)
                                {
                                    textID = "MES_Blacksmith_Menu_Synthesize_Processed";
                                }
                                else
                                {
                                    textID = "MES_Blacksmith_Menu_Synthesize";
                                }
                                break;
                        }

                        // A synthesis type outside the five cases leaves textID null, so the label
                        // becomes the empty string.
                        if (textID != null)
                        {
                            // Looks up the localised string and takes display text index 0.
                            str = TextMng.GetTextObj(textID).GetDispText(0);
                        }

                        // Stores the new key so later calls with an unchanged type, slot and state
                        // skip the text lookup.
                        btnInfoes_[i].synthType = synthType;
                        btnInfoes_[i].synthSlotIndex = synthSlotIndex;
                        btnInfoes_[i].synthState = synthState;
                        btnInfoes_[i].text = str;
                    }
                }
            }
        }

        // うふほの設定.
        private void SetupGoodsShopInfo(TownType townType, SpotType spotType)
        {
            if (btnInfoes_ == null) { return; }

            // Goods shops always show two buttons, buy at index 0 and sell at index 1.
            buttonNum_ = 2;

            for (int i = 0; i < buttonNum_; ++i)
            {
                string textID = null;
                string str = string.Empty;

                if (i == 0)
                {
                    // Index 0 is buy; every other index in the loop is sell.
                    textID = "MES_GoodsShop_Menu_Buy";
                }
                else
                {
                    textID = "MES_GoodsShop_Menu_Sell";
                }

                if (textID != null)
                {
                    str = TextMng.GetTextObj(textID).GetDispText(0);
                }

                // ボタンの情報を更新.
                btnInfoes_[i].synthSlotIndex = 0;
                btnInfoes_[i].text = str;
            }
        }

        // おくらまの設定.
        private void SetupBazaarInfo(TownType townType, SpotType spotType)
        {
            if (btnInfoes_ == null) { return; }

            // Bazaars show two buttons, bid at index 0 and offer at index 1.
            buttonNum_ = 2;

            for (int i = 0; i < buttonNum_; ++i)
            {
                string textID = null;
                string str = string.Empty;

                if (i == 0)
                {
                    textID = "MES_Bazaar_Menu_Bid";
                }
                else
                {
                    textID = "MES_Bazaar_Menu_Offer";
                }

                if (textID != null)
                {
                    str = TextMng.GetTextObj(textID).GetDispText(0);
                }

                // ボタンの情報を更新.
                btnInfoes_[i].synthSlotIndex = 0;
                btnInfoes_[i].text = str;
            }
        }

        // おくらまのフィルタの設定.
        public void SetupBazaarFilterInfo(TownType townType, SpotType spotType)
        {
            if (btnInfoes_ == null) { return; }

            // All five slots are used, one per item category.
            buttonNum_ = 5;

            for (int i = 0; i < buttonNum_; ++i)
            {
                string textID = null;
                string itemID = null;
                string str = string.Empty;

                if (i == 0)
                {
                    textID = "MES_ItemSubCategory_Weapon";
                    itemID = "Weapon";
                }
                else if (i == 1)
                {
                    textID = "MES_ItemSubCategory_Shield";
                    itemID = "Shield";
                }
                else if (i == 2)
                {
                    textID = "MES_ItemSubCategory_Armor";
                    itemID = "Armor";
                }
                else if (i == 3)
                {
                    textID = "MES_ItemCategory_Consumable";
                    itemID = "Consumable";
                }
                else
                {
                    // The final else handles index 4, the ingredient category.
                    textID = "MES_ItemCategory_Ingredient";
                    itemID = "Ingredient";
                }

                if (textID != null)
                {
                    str = TextMng.GetTextObj(textID).GetDispText(0);
                }

                // ボタンの情報を更新.
                btnInfoes_[i].itemID = itemID;
                btnInfoes_[i].synthSlotIndex = 0;
                btnInfoes_[i].text = str;
            }
        }

        //----------------------------------------------------------------------
        // 初期化.
        private void Init()
        {
            // The menu starts hidden until SetDisp(true) is called.
            isDisp_ = false;
            isOperate_ = true;

            // 最大数分用意しておく.
            buttonNum_ = (int)BTN_ID.NUM;
            btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
            for (int i = 0; i < (int)BTN_ID.NUM; ++i)
            {
                // Every slot starts requested visible and operable, and not forced to look
                // pressed.
                btnInfoes_[i] = new BtnInfo(true, true, false);
            }

			// UI追加.
			UIMng.GetInstance().AddWindowButtonList(g_infoList);
			// The controls are looked up by name after being added, and a slot gets a reference
			// only if the found control is of the expected type; otherwise it stays null and
			// SetupButtonDisp skips that slot.
			for (int i = 0; i < (int)g_infoList.Length; ++i)
			{
				var window = UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);
				if (window as UIWindowButtonCtrl != null)
				{
					btnInfoes_[i].btnCtrl = (UIWindowButtonCtrl)window;
				}
			}

			// UI追加.
			UIMng.GetInstance().AddMessageList(g_msgInfoList);
			for (int i = 0; i < (int)g_msgInfoList.Length; ++i)
			{
				var msg = UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_);
				if (msg as UIMessageCtrl != null)
				{
					btnInfoes_[i].msgCtrl = (UIMessageCtrl)msg;
				}

				// Text and msgText start equal, so the first Update restarts a message only
				// because msgCanvasSize is still zero.
				btnInfoes_[i].text = string.Empty;
				btnInfoes_[i].msgText = string.Empty;
			}
		}

		//----------------------------------------------------------------------
		// 終了処理.
		private void Term()
        {
			// UI削除.
			UIMng.GetInstance().DeleteMessageList(g_msgInfoList);
			// UI削除.
			UIMng.GetInstance().DeleteWindowButtonList(g_infoList);

			// 情報を破棄.
			if (btnInfoes_ != null)
            {
                // Dropping the array makes every query return its fallback and every setter do
                // nothing.
                btnInfoes_ = null;
            }

            return;
        }

        //----------------------------------------------------------------------
        // ボタンの表示確認.
        private void SetupButtonDisp()
        {
            if (btnInfoes_ == null) { return; }

            for (int i = 0; i < (int)BTN_ID.NUM; ++i)
            {
                var btn = btnInfoes_[i].btnCtrl;
                var msg = btnInfoes_[i].msgCtrl;
                // A slot missing either control is left untouched.
                if (btn == null || msg == null)
                {
                    continue;
                }

                // ボタンの表示確認.
                bool isDispBefore = (isDisp_ && btnInfoes_[i].isDisp && i >= 0 && i < buttonNum_);
                // The label is highlighted while the button holds UI focus or is forced pressed.
                bool isDispAfter = ((UIMng.GetInstance().GetFocusControl() == btn) || btnInfoes_[i].isPress);

                // ボタンの更新.
                btn.SetEnable(true);
                btn.SetDisp(isDispBefore);
                // Position and size are recomputed every frame, so a change in resolution or
                // buttonNum_ moves the buttons straight away.
                Vector3 posBtn = GetButtonSuitableDispPos((BTN_ID)i);
                Vector2 sizeBtn = GetButtonSuitableDispSize((BTN_ID)i);
                btn.SetPos(posBtn);
                btn.SetSize(sizeBtn);
                if (btn.IsDecide())
                {
                    // Clears a decide from the previous frame so a single tap is reported once.
                    btn.Reset();
                }

                // メッセージの更新.
                Vector3 posMsg = GetMessageSuitableDispPos((BTN_ID)i);
                Vector2 sizeMsg = GetMessageSuitableDispSize((BTN_ID)i);
                // The message is drawn at a fixed resolution height of 64 and scaled to fit. For
                // example, a 128-unit-high button gives a scale of 2, and a 600-unit-wide message
                // area becomes a 300-wide canvas.
                float scaleMsg = sizeMsg.y / MSG_RES_SIZE_Y;
                // Dividing by the scale maps the on-screen size back to unscaled canvas units; the
                // y component always comes out as MSG_RES_SIZE_Y.
                Vector2 canvasSize = sizeMsg / scaleMsg;

                msg.SetEnable(true);
                msg.SetDisp(isDispBefore);
                msg.SetPos(posMsg);
                msg.SetScale(new Vector3(scaleMsg, scaleMsg, 1.0f));
                msg.SetColor(isDispAfter ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);

                // Restarting a message on every frame would replay it, so this runs only when the
                // label text or the canvas width has changed.
                if (btnInfoes_[i].text != btnInfoes_[i].msgText ||
                    !canvasSize.Equals(btnInfoes_[i].msgCanvasSize))
                {
                    solritor.Font font = msg.GetMessage().GetFont();
                    string text = btnInfoes_[i].text;
                    Vector2 strSize = font.GetStringDrawSize(text);
                    // Shortens the text when its measured width is greater than the canvas width,
                    // so it fits one button.
                    text = TimelineDataHelper.GetSizeReducedString(text, strSize.x, canvasSize.x);
                    msg.StartMessage(text);
                    // Records what was sent so the next frame finds no change.
                    btnInfoes_[i].msgText = btnInfoes_[i].text;
                    btnInfoes_[i].msgCanvasSize = canvasSize;
                }
            }

            return;
        }

        //----------------------------------------------------------------------
        // ボタンが表示する適切な位置の取得.
        private Vector3 GetButtonSuitableDispPos(BTN_ID id)
        {
            Vector3 pos;

            // ナビゲーションバーのサイズ.
            Vector2 naviBarSize = HomeNaviBar.GetSuitableDispSize();
            // こちらはバーの下側.
            Vector2 tabSize = HomeTab.GetSuitableDispSize();
            // バナーのサイズ.
            Vector2 bannerSize = ShopBanner.GetSuitableDispSize();

            // バナーとタブの間の領域に、ボタンを等間隔で並べる.
            Vector2 resolution = GameConst.GetResolution();
            float dispRatio = GameConst.GetResolutionRatio();
            // The top edge is the screen's top half-height in scaled units, less the navigation
            // bar and banner heights. The bottom edge is the bottom half-height plus the tab
            // height.
            float btnKeepAreaTop = (resolution.y * 0.5f / dispRatio) - (naviBarSize.y + bannerSize.y);
            float btnKeepAreaBtm = (resolution.y * -0.5f / dispRatio) + (tabSize.y);
            pos.x = 0.0f;
            // Divides the area into buttonNum_+1 equal gaps. For example, top 400, bottom -400 and
            // 4 buttons give y = 400 - 800*(id+1)/5, so 240, 80, -80 and -240. Float arithmetic
            // throughout avoids integer truncation.
            pos.y = btnKeepAreaTop + (btnKeepAreaBtm - btnKeepAreaTop) * (1 + (int)id)/ (1 + buttonNum_);
            pos.z = BTN_POS_Z;

            return pos;
        }

        // ボタンの表示の適切なサイズの取得.
        private Vector2 GetButtonSuitableDispSize(BTN_ID id)
        {
            Vector2 size;

            Vector2 resolution = GameConst.GetResolution();
            float dispRatio = GameConst.GetResolutionRatio();
            float dpiRatio = GameConst.GetDpiRatio();
            // The width follows screen width only, while the height below also scales by DPI.
            size.x = resolution.x * BTN_DISP_RATIO_X / dispRatio;
            size.y = BTN_DISP_SIZE_Y / dispRatio * dpiRatio;

            return size;
        }

        // メッセージの表示する適切な位置の取得.
        private Vector3 GetMessageSuitableDispPos(BTN_ID id)
        {
            Vector3 pos = GetButtonSuitableDispPos(id);
            // Uses the button's centre with the message's Z, so the label sits just in front of
            // the button.
            return new Vector3(pos.x, pos.y, MSG_POS_Z);
        }

        // メッセージの表示の適切なサイズの取得.
        private Vector2 GetMessageSuitableDispSize(BTN_ID id)
        {
            Vector2 size;

            float dispRatio = GameConst.GetResolutionRatio();
            float dpiRatio = GameConst.GetDpiRatio();
            Vector2 btnSize = GetButtonSuitableDispSize(id);
            // The message width is the button width less one button height. For example, with a
            // ratio of 1 and a DPI ratio of 2, that is resolution.x*0.7 - 128.
            size.x = btnSize.x - (BTN_DISP_SIZE_Y / dispRatio * dpiRatio);
            size.y = btnSize.y;

            return size;
        }
    }
}
