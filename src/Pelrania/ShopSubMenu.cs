/*
 * Runs a shop sub-menu with two entries, a decide button and a banner, each paired with a message
 * control that draws centred text. Each Setup*Info method sets a mode and fills each entry's
 * flags, text and button type in btnInfoes_. Update then calls SetupButtonDisp, which places and
 * sizes the controls from the screen resolution and the mode, and redraws text only when the text
 * or the canvas size has changed. In progress mode Update calls SetupShopInfo again on every call,
 * so the remaining-time text stays current. The constructor registers the controls with UIMng, and
 * PreDestroy releases them.
 */
using System.Text;
using System.Collections.Generic;
using solritor;

namespace Pelrania {
  public class ShopSubMenu : ShopPartsBase {
    /// <summary>
    /// Values index btnInfoes_, g_infoList and g_msgInfoList in parallel, and NUM is the loop bound
    /// everywhere, so both static lists must keep this order.
    /// </summary>
    public enum BTN_ID {
      DECIDE = 0,
      BANNER,

      NUM,
    }

    private const float BTN_POS_Z           = -10.27f;
    private const float MSG_POS_Z           = -10.29f;
    private const float BTN_INSIDE_MARGIN_X = 32;
    private const float BTN_DISP_RATIO_X    = 0.625f;
    /// <summary>
    /// Reference sizes in pixels; the layout code divides them by the resolution ratio and usually
    /// multiplies by the DPI ratio.
    /// </summary>
    private const float BTN_DISP_SIZE_Y     = 64;
    private const float BNR_MSG_DISP_RATIO_X    = 0.7f;
    private const float MSG_DISP_MARGIN_Y       = 28;
    private const float MSG_DISP_LINE_SIZE_Y    = 32;
    private const float MSG_RES_SIZE_Y          = 36;
    private const float BTN_MSG_RES_SIZE_Y      = 64;

    /// <summary>
    /// Per-entry state. text and subText are the strings wanted now, while msgText, msgSubText and
    /// msgCanvasSize record what was last drawn so SetupButtonDisp can skip redrawing unchanged
    /// text. Because this is a struct held in an array, every update is written through
    /// btnInfoes_[i].field rather than a local copy.
    /// </summary>
    private struct BtnInfo
    {
      public bool isDisp;
      public bool isOperate;
      public bool isPress;
      public UIWindowButtonCtrl btnCtrl;
      public UIMessageCtrl msgCtrl;
      public string text;
      public string subText;
      /// <summary>
      /// Line counts from UIMessageCtrl.GetMessageLineNum; they set the banner height and the
      /// vertical offsets of the two text blocks.
      /// </summary>
      public float lineNum;
      public float subLineNum;
      public string msgText;
      public string msgSubText;
      public UnityEngine.Vector2 msgCanvasSize;
      public GameConst.CommonButtonType btnType;
      public BtnInfo(bool _isDisp, bool _isOperate, bool _isPress) {
        isDisp = _isDisp;
        isOperate = _isOperate;
        isPress = _isPress;
        btnCtrl = null;
        msgCtrl = null;
        text = null;
        subText = null;
        lineNum = 0;
        subLineNum = 0;
        msgText = null;
        msgSubText = null;
        msgCanvasSize = UnityEngine.Vector2.zero;
        btnType = GameConst.CommonButtonType.Affirmative;
      }
    }

    /// <summary>
    /// Chosen by the Setup*Info methods. GetButtonSuitableDispPos reads it to choose the card
    /// height and where the decide button goes.
    /// </summary>
    private enum Mode {
      Make_Progress = 0,
      Synthesis_Requirement_Before,
      Synthesis_Requirement_After,
      Bazaar_Offer,
      Num,
    }

    /// <summary>
    /// The arguments of the last SetupShopInfo call are kept so Update can repeat that call every
    /// frame while in Make_Progress.
    /// </summary>
    private Mode mode_;
    private TownType townType_;
    private SpotType spotType_;
    private SynthesisType synthType_;
    private int synthSlotIndex_;
    private SynthesisState synthState_;
    private TextTagParser parser_;

    /// <summary>
    /// The names are how Init finds the created controls through SearchControlByName. Positions and
    /// sizes start at zero because SetupButtonDisp sets them on every pass; only the decide entry
    /// gets the round-button UVs.
    /// </summary>
    private static UIWindowButtonBuildInfo[] g_infoList = new UIWindowButtonBuildInfo[] {
      new UIWindowButtonBuildInfo("WinSSMDec", UnityEngine.Vector3.zero, UnityEngine.Vector2.zero, GameConst.CommonRoundButtonsUvs, true, 0, 1, 2, "common/button_01", string.Empty),
      new UIWindowButtonBuildInfo("WinSSMBnr", UnityEngine.Vector3.zero, UnityEngine.Vector2.zero, GameConst.CommonEmptyUvs, false, 0, 0, 0, "common/button_01", string.Empty),
    };

    private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[] {
      new UIMessageBuildInfo("MsgSSMDec", UnityEngine.Vector3.zero, UnityEngine.Vector2.zero, string.Empty),
      new UIMessageBuildInfo("MsgSSMBnr", UnityEngine.Vector3.zero, UnityEngine.Vector2.zero, string.Empty),
    };

    /// <summary>
    /// Set to null by Term; every public method checks for null before using it.
    /// </summary>
    private BtnInfo[] btnInfoes_;

    public ShopSubMenu() {
      Init();
    }

    public void PreDestroy() {
      Term();
    }

    /// <summary>
    /// In Make_Progress the shop info is rebuilt before layout, so the banner's remaining-time text
    /// follows the clock.
    /// </summary>
    public void Update() {
      if (mode_ == Mode.Make_Progress) {
        SetupShopInfo(townType_, spotType_, synthType_, synthSlotIndex_, synthState_);
      }
      SetupButtonDisp();
    }

    /// <summary>
    /// SetupButtonDisp enables both controls again on every pass, so a false value here lasts only
    /// until the next Update.
    /// </summary>
    public void SetUIEnable(bool isUIEnable) {
      if (btnInfoes_ != null) {
        for (int i = 0 ; i < (int)BTN_ID.NUM ; ++i) {
          UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
          if (btnCtrl != null) {
            btnCtrl.SetEnable(isUIEnable);
          }
          UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
          if (msgCtrl != null) {
            msgCtrl.SetEnable(isUIEnable);
          }
        }
      }
    }

    public override void SetDisp(bool isDisp) {
      SetDisp(isDisp, false);
    }

    /// <summary>
    /// A control is shown only when the whole menu and its own entry are both set to display.
    /// </summary>
    public override void SetDisp(bool isDisp, bool isImmediately) {
      isDisp_ = isDisp;
      if (btnInfoes_ != null) {
        for (int i = 0 ; i < (int)BTN_ID.NUM ; ++i) {
          UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
          if (btnCtrl != null) {
            btnCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
          }
          UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
          if (msgCtrl != null) {
            msgCtrl.SetDisp(isDisp_ && btnInfoes_[i].isDisp, isImmediately);
          }
        }
      }
    }

    /// <summary>
    /// Reports true as soon as any existing button control says it is operating.
    /// </summary>
    public bool IsOperating() {
      if (btnInfoes_ != null) {
        for (int i = 0 ; i < (int)BTN_ID.NUM ; ++i) {
          UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
          if (btnCtrl != null && btnCtrl.IsOperating()) {
            return true;
          }
        }
      }
      return false;
    }

    public void ResetAllButton() {
      if (btnInfoes_ != null) {
        for (int i = 0 ; i < (int)BTN_ID.NUM ; ++i) {
          UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
          if (btnCtrl != null) {
            btnCtrl.Reset();
          }
        }
      }
    }

    /// <summary>
    /// SetupShopInfo, SetupSynthesizeRequirementInfo and SetupBazaarOfferInfo overwrite this flag
    /// for every entry, so call this after them.
    /// </summary>
    public void SetButtonDisp(BTN_ID id, bool isDisp) {
      if (btnInfoes_ != null) {
        btnInfoes_[(int)id].isDisp = isDisp;
      }
    }

    /// <summary>
    /// The Setup*Info methods overwrite this flag as well.
    /// </summary>
    public void SetButtonOperate(BTN_ID id, bool isOperate) {
      if (btnInfoes_ != null) {
        btnInfoes_[(int)id].isOperate = isOperate;
      }
    }

    /// <summary>
    /// Returns false when the entries are gone or the control was not found.
    /// </summary>
    public bool IsButtonDecide(BTN_ID id) {
      if (btnInfoes_ != null) {
        UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
        if (btnCtrl != null) {
          return btnCtrl.IsDecide();
        }
      }
      return false;
    }

    /// <summary>
    /// The type picks the decide button's animation group in SetupButtonDisp; the Setup*Info
    /// methods reset it.
    /// </summary>
    public void SetButtonType(BTN_ID id, GameConst.CommonButtonType btnType) {
      if (btnInfoes_ != null) {
        btnInfoes_[(int)id].btnType = btnType;
      }
    }

    /// <summary>
    /// Parameters are stored before the guard, so even when the menu is hidden or no shop ID is
    /// found, a later Update can rebuild the texts once isDisp_ is true.
    /// </summary>
    public void SetupShopInfo(TownType townType, SpotType spotType, SynthesisType type, int slotIndex, SynthesisState state) {
      mode_ = Mode.Make_Progress;
      townType_ = townType;
      spotType_ = spotType;
      synthType_ = type;
      synthSlotIndex_ = slotIndex;
      synthState_ = state;
      string shopID = ShopDataHelper.GetShopID(townType, spotType);
      if (btnInfoes_ != null && shopID != null && isDisp_) {
        // endTime defaults to now when the process record or its endTime entry is missing, so the
        // time-left text is built from the current time.
        System.DateTime currentTime = DateTimeManager.GetNowDateTime().ToLocalTime();
        System.DateTime endTime = currentTime;
        Dictionary<string, object> param = InventoryData.Inventory.GetSynthesisProcess(shopID, type, slotIndex);
        if (param != null && param.ContainsKey("endTime") && param["endTime"] != null) {
          endTime = TimelineDataHelper.GetDateTimeByNetString((string)param["endTime"]).ToLocalTime();
        }
        for (int id = 0 ; id < (int)BTN_ID.NUM ; ++id) {
          bool isDisp = true;
          bool isOperate = true;
          GameConst.CommonButtonType btnType = GameConst.CommonButtonType.Affirmative;
          string text = string.Empty;
          string subText = string.Empty;
          if (id == (int)BTN_ID.DECIDE) {
            // While processing, the decide text is built from preset slots 0 and 1 and the button
            // uses the Important type; in other states the text stays empty.
            if (state == SynthesisState.Processing) {
              parser_.SetPresetText(0, 1.ToString());
              parser_.SetPresetText(1, 50.ToString());
              text = parser_.ParseText(TextMng.GetTextObj("MES_Blacksmith_Menu_ReduceTime").GetDispText(0));
              btnType = GameConst.CommonButtonType.Important;
            }
            else if (state == SynthesisState.Processed) {
              text = TextMng.GetTextObj("MES_Blacksmith_Menu_Receive").GetDispText(0);
            }
          }
          else if (id == (int)BTN_ID.BANNER) {
            if (state == SynthesisState.Processing) {
              switch (type) {
              // The default label shares the Alchemy branch, so any unlisted synthesis type shows
              // the alchemy text.
              default:
              case SynthesisType.Alchemy:
                text = TextMng.GetTextObj("MES_Blacksmith_Menu_Alchemy_Processing").GetDispText(0);
                break;
              case SynthesisType.Synthesis:
                text = TextMng.GetTextObj("MES_Blacksmith_Menu_Make_Processing").GetDispText(0);
                break;
              case SynthesisType.Strengthen:
                text = TextMng.GetTextObj("MES_Blacksmith_Menu_Enhance_Processing").GetDispText(0);
                break;
              case SynthesisType.Downgrade:
                text = TextMng.GetTextObj("MES_Blacksmith_Menu_Decline_Processing").GetDispText(0);
                break;
              case SynthesisType.Fusion:
                text = TextMng.GetTextObj("MES_Blacksmith_Menu_Synthesize_Processing").GetDispText(0);
                break;
              }
              // Slot 0 holds the time-left string for the progress sub-line under the banner's
              // type-specific title.
              parser_.SetPresetText(0, TimelineDataHelper.GetTimeLeftString(endTime));
              subText = parser_.ParseText(TextMng.GetTextObj("MES_Blacksmith_Progress_Processing").GetDispText(0));
            }
            else if (state == SynthesisState.Processed) {
              text = TextMng.GetTextObj("MES_Blacksmith_Progress_Processed").GetDispText(0);
            }
          }
          btnInfoes_[id].isDisp = isDisp;
          btnInfoes_[id].isOperate = isOperate;
          btnInfoes_[id].btnType = btnType;
          btnInfoes_[id].text = text;
          btnInfoes_[id].subText = subText;
          UIMessageCtrl msgCtrl = btnInfoes_[id].msgCtrl;
          if (msgCtrl != null) {
            // The line counts are measured once here so that layout does not have to measure the
            // strings again.
            btnInfoes_[id].lineNum = msgCtrl.GetMessageLineNum(text);
            btnInfoes_[id].subLineNum = msgCtrl.GetMessageLineNum(subText);
          }
          else {
            btnInfoes_[id].lineNum = 0;
            btnInfoes_[id].subLineNum = 0;
          }
        }
      }
    }

    /// <summary>
    /// Fills both entries for a fusion of two items. isForAfter picks the After mode and text, and
    /// isForConfirm can hide the decide button in that mode.
    /// </summary>
    public void SetupSynthesizeRequirementInfo(string itemID, string itemKey, string itemID2, string itemKey2, bool isForAfter=false, bool isForConfirm=false) {
      mode_ = isForAfter ? Mode.Synthesis_Requirement_After : Mode.Synthesis_Requirement_Before;
      synthType_ = SynthesisType.Fusion;
      synthState_ = SynthesisState.None;
      if (btnInfoes_ == null) {
        return;
      }
      Dictionary<string, int> itemParams = GetSynthesizeRecipeItems(itemID, itemKey, itemID2, itemKey2);
      int fee = GetSynthesizeFee(itemID, itemKey, itemID2, itemKey2);
      int hours = GetSynthesizeHours(itemID, itemKey, itemID2, itemKey2);
      bool hasItem = false;
      bool isLack = false;
      // Example: rarities 3 and 4 give one "ingredient_PhilosStone_7", so isLack becomes true if
      // the player holds none or has less gold than the summed price. When no recipe item is
      // produced, hasItem is set to true instead and no stock or gold check runs.
      if (itemParams.Count > 0) {
        foreach (KeyValuePair<string, int> pair in itemParams) {
          if (InventoryData.Inventory.GetPossessNum(pair.Key) < pair.Value) {
            isLack = true;
            break;
          }
        }
        if (InventoryData.Inventory.Gold < fee) {
          isLack = true;
        }
      }
      else {
        hasItem = true;
      }

      for (int id = 0 ; id < (int)BTN_ID.NUM ; ++id) {
        bool isDisp = true;
        bool isOperate = true;
        GameConst.CommonButtonType btnType = GameConst.CommonButtonType.Affirmative;
        StringBuilder builder = new StringBuilder();
        builder.Length = 0;
        if (id == (int)BTN_ID.DECIDE) {
          if (isForAfter) {
            builder.Append(TextMng.GetTextObj("MES_Blacksmith_Menu_Synthesize_Start").GetDispText(0));
          }
          else {
            builder.Append(TextMng.GetTextObj("MES_Blacksmith_Menu_Synthesize_ToPreview").GetDispText(0));
          }
          // In the After mode the decide button is hidden and disabled when confirming, when no
          // recipe item was produced, or when stock or gold is short.
          if (isForAfter) {
            if (isForConfirm || hasItem || isLack) {
              isDisp = false;
              isOperate = false;
            }
          }
        }
        else if (id == (int)BTN_ID.BANNER) {
          // GetSynthesizeRecipeItems returns at most one entry, so the first key is the only one;
          // with no entry the name stays empty.
          string perchasableID = string.Empty;
          if (itemParams.Count > 0) {
            foreach (string key in itemParams.Keys) {
              perchasableID = TextMng.GetTextObj("MES_" + key).GetDispText(0);
              break;
            }
          }
          string feeText = fee.ToString();
          // Slot 0 is used twice. The hours text must be parsed before slot 0 is changed to the
          // item name, and the three slots must be set before ParseText runs on the banner
          // template.
          parser_.SetPresetText(0, hours.ToString());
          string hourText = parser_.ParseText(TextMng.GetTextObj("MES_Shop_Item_NecessaryTime_Hours").GetDispText(0));
          parser_.SetPresetText(0, perchasableID);
          parser_.SetPresetText(1, feeText);
          parser_.SetPresetText(2, hourText);
          if (isForAfter) {
            builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Blacksmith_Menu_Synthesize_After").GetDispText(0)));
          }
          else {
            if (hasItem) {
              builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Blacksmith_Menu_Synthesize_Before_Unable").GetDispText(0)));
            }
            else {
              builder.Append(parser_.ParseText(TextMng.GetTextObj("MES_Blacksmith_Menu_Synthesize_Before_Able").GetDispText(0)));
            }
          }
        }
        btnInfoes_[id].isDisp = isDisp;
        btnInfoes_[id].isOperate = isOperate;
        btnInfoes_[id].btnType = btnType;
        btnInfoes_[id].text = builder.ToString();
        btnInfoes_[id].subText = string.Empty;
        UIMessageCtrl msgCtrl = btnInfoes_[id].msgCtrl;
        if (msgCtrl != null) {
          btnInfoes_[id].lineNum = msgCtrl.GetMessageLineNum(btnInfoes_[id].text);
          btnInfoes_[id].subLineNum = msgCtrl.GetMessageLineNum(btnInfoes_[id].subText);
        }
        else {
          btnInfoes_[id].lineNum = 0;
          btnInfoes_[id].subLineNum = 0;
        }
      }
    }

    /// <summary>
    /// Maps the sum of both items' rarities to one recipe item. Example: 2 and 5 give
    /// {"ingredient_PhilosStone_7": 1}; a sum below 2 or above 10 gives an empty dictionary.
    /// </summary>
    public Dictionary<string, int> GetSynthesizeRecipeItems(string itemID, string itemKey, string itemID2, string itemKey2) {
      Dictionary<string, int> list = new Dictionary<string, int>();

      int totalRarity = GetItemRarity(itemID, itemKey) + GetItemRarity(itemID2, itemKey2);
      if (totalRarity >= 2 && totalRarity <= 10) {
        string id = "ingredient_PhilosStone_" + totalRarity.ToString();
        list.Add(id, 1);
      }

      return list;
    }

    /// <summary>
    /// Sum of both items' prices; an item that is missing or has empty IDs adds 0.
    /// </summary>
    public int GetSynthesizeFee(string itemID, string itemKey, string itemID2, string itemKey2) {
      int price = GetItemPrice(itemID, itemKey) + GetItemPrice(itemID2, itemKey2);
      return price;
    }

    /// <summary>
    /// The duration in hours equals the same rarity sum used for the recipe, for example 2 + 5
    /// gives 7 hours.
    /// </summary>
    public int GetSynthesizeHours(string itemID, string itemKey, string itemID2, string itemKey2) {
      int hours = GetItemRarity(itemID, itemKey) + GetItemRarity(itemID2, itemKey2);
      return hours;
    }

    /// <summary>
    /// Returns 0 when either string is null or empty, or when the inventory holds no matching
    /// equipment.
    /// </summary>
    private int GetItemRarity(string itemID, string itemKey) {
      if (!string.IsNullOrEmpty(itemID) && !string.IsNullOrEmpty(itemKey)) {
        EquipmentData equipData = InventoryData.Inventory.SearchEquipmentData(itemID, itemKey);
        if (equipData != null) {
          return equipData.Rarity;
        }
      }
      return 0;
    }

    /// <summary>
    /// Same lookup as GetItemRarity, but it returns the price.
    /// </summary>
    private int GetItemPrice(string itemID, string itemKey) {
      if (!string.IsNullOrEmpty(itemID) && !string.IsNullOrEmpty(itemKey)) {
        EquipmentData equipData = InventoryData.Inventory.SearchEquipmentData(itemID, itemKey);
        if (equipData != null) {
          return equipData.Price;
        }
      }
      return 0;
    }

    /// <summary>
    /// Shows only the decide button with the offer text; the banner is hidden and not operable. In
    /// this mode GetButtonSuitableDispPos places the decide button from the top of the card area.
    /// </summary>
    public void SetupBazaarOfferInfo() {
      mode_ = Mode.Bazaar_Offer;
      if (btnInfoes_ == null) {
        return;
      }
      for (int id = 0; id < (int)BTN_ID.NUM; ++id) {
        bool isDisp = true;
        bool isOperate = true;
        GameConst.CommonButtonType btnType = GameConst.CommonButtonType.Affirmative;
        StringBuilder builder = new StringBuilder();
        builder.Length = 0;
        if (id == (int)BTN_ID.DECIDE) {
          builder.Append(TextMng.GetTextObj("MES_Bazaar_Menu_Offer").GetDispText(0));
        }
        else if (id == (int)BTN_ID.BANNER) {
          isDisp = false;
          isOperate = false;
        }
        btnInfoes_[id].isDisp = isDisp;
        btnInfoes_[id].isOperate = isOperate;
        btnInfoes_[id].btnType = btnType;
        btnInfoes_[id].text = builder.ToString();
        btnInfoes_[id].subText = string.Empty;
        UIMessageCtrl msgCtrl = btnInfoes_[id].msgCtrl;
        if (msgCtrl != null) {
          btnInfoes_[id].lineNum = msgCtrl.GetMessageLineNum(btnInfoes_[id].text);
          btnInfoes_[id].subLineNum = msgCtrl.GetMessageLineNum(btnInfoes_[id].subText);
        }
        else {
          btnInfoes_[id].lineNum = 0;
          btnInfoes_[id].subLineNum = 0;
        }
      }
    }

    /// <summary>
    /// Every entry starts with display and operation on. The controls are created through UIMng and
    /// then linked to the entries by index, so an entry whose lookup fails keeps a null control and
    /// is skipped by SetupButtonDisp.
    /// </summary>
    private void Init() {
      isDisp_ = false;
      isOperate_ = true;

      btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
      for (int i = 0 ; i < (int)BTN_ID.NUM ; ++i) {
        btnInfoes_[i] = new BtnInfo(true, true, false);
      }

      // The lists must be added before searching, because SearchControlByName finds the controls
      // by the names in g_infoList.
      UIMng.GetInstance().AddWindowButtonList(g_infoList);
      for (int i = 0 ; i < (int)BTN_ID.NUM ; ++i) {
        UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName(g_infoList[i].name_);
        if (btnCtrl != null) {
          btnInfoes_[i].btnCtrl = btnCtrl;
        }
      }

      UIMng.GetInstance().AddMessageList(g_msgInfoList);
      for (int i = 0 ; i < (int)BTN_ID.NUM ; ++i) {
        UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName(g_msgInfoList[i].name_);
        if (msgCtrl != null) {
          btnInfoes_[i].msgCtrl = msgCtrl;
        }
        // Empty rather than null text; msgText is still null, so the first SetupButtonDisp pass
        // sees a difference and draws.
        btnInfoes_[i].text = string.Empty;
        btnInfoes_[i].subText = string.Empty;
        btnInfoes_[i].lineNum = 0;
      }

      // The parser must exist before any Setup*Info call, since they all use parser_ for preset
      // substitution.
      CreateTagParser();
    }
    /// <summary>
    /// Releases the parser, then removes both control lists from UIMng and clears btnInfoes_, which
    /// turns later public calls into no-ops.
    /// </summary>
    private void Term() {
      DestroyTagParser();
      UIMng.GetInstance().DeleteMessageList(g_msgInfoList);
      UIMng.GetInstance().DeleteWindowButtonList(g_infoList);
      if (btnInfoes_ != null) {
        btnInfoes_ = null;
      }
    }

    /// <summary>
    /// Runs every Update. It lays out each entry that has both a button and a message control,
    /// applies display, selection colour and animation numbers, and redraws text only when it
    /// changed.
    /// </summary>
    private void SetupButtonDisp() {
      if (btnInfoes_ == null) {
        return;
      }

      for (int i = 0 ; i < (int)BTN_ID.NUM ; ++i) {
        UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
        UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
        if (btnCtrl == null || msgCtrl == null) {
          continue;
        }
        bool isDisp = isDisp_ && btnInfoes_[i].isDisp;
        // An entry counts as selected when its button has UI focus or its isPress flag is set.
        bool isSelect = (UIMng.GetInstance().GetFocusControl() == btnCtrl || btnInfoes_[i].isPress);

        btnCtrl.SetEnable(true);
        btnCtrl.SetDisp(isDisp);
        UnityEngine.Vector3 pos = GetButtonSuitableDispPos((BTN_ID)i);
        UnityEngine.Vector2 size = GetButtonSuitableDispSize((BTN_ID)i);
        btnCtrl.SetPos(pos);
        btnCtrl.SetSize(size);
        if (i == (int)BTN_ID.DECIDE) {
          // Each button type uses a block of three animation numbers. For a type whose value is 1,
          // the disabled and idle frames are 3, the on frame is 4, and when selected the off frame
          // also becomes 4.
          int animNoOn  = (3 * (int)btnInfoes_[i].btnType);
          btnCtrl.SetOffAnimNo(isSelect ? animNoOn + 1 : animNoOn);
          btnCtrl.SetOnAnimNo(animNoOn + 1);
          btnCtrl.SetDisableAnimNo(animNoOn);
        }
        if (i == (int)BTN_ID.BANNER) {
          if (btnCtrl.IsDecide()) {
            /// 決定後に状態を戻す
            btnCtrl.Reset();
          }
        }

        UnityEngine.Vector3 msgPos = GetMessageSuitableDispPos((BTN_ID)i);
        UnityEngine.Vector2 msgSize = GetMessageSuitableDispSize((BTN_ID)i);
        // The banner's scale is fixed at 32/36, about 0.889. The decide button scales its height
        // against 64, so with resolution and DPI ratios of 1 its height is 64, the scale is 1 and
        // the canvas equals the message size. msgResSize turns the shown size back into the
        // unscaled canvas used to fit the text.
        float msgSizeRatio;
        if (i == (int)BTN_ID.BANNER) {
          msgSizeRatio = MSG_DISP_LINE_SIZE_Y / MSG_RES_SIZE_Y;
        }
        else {
          msgSizeRatio = msgSize.y / BTN_MSG_RES_SIZE_Y;
        }
        UnityEngine.Vector2 msgResSize = msgSize / msgSizeRatio;

        msgCtrl.SetEnable(true);
        msgCtrl.SetDisp(isDisp);
        msgCtrl.SetPos(msgPos);
        msgCtrl.SetScale(new UnityEngine.Vector3(msgSizeRatio, msgSizeRatio, 1));
        if (i == (int)BTN_ID.BANNER) {
          msgCtrl.SetColor(UnityEngine.Color.black);
        }
        else {
          msgCtrl.SetColor(isSelect ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR);
        }

        // Redrawing clears the font and draws again, so it is done only when the text, subtext or
        // canvas size differs from what was last recorded.
        if (btnInfoes_[i].text != btnInfoes_[i].msgText ||
            btnInfoes_[i].subText != btnInfoes_[i].msgSubText ||
            !msgResSize.Equals(btnInfoes_[i].msgCanvasSize)) {
          solritor.Font drawFont = msgCtrl.GetMessage().GetFont();
          drawFont.ClearDraw();
          UnityEngine.Vector2 size2;
          string text = btnInfoes_[i].text;
          string subText = btnInfoes_[i].subText;
          float lineNum = btnInfoes_[i].lineNum;
          float subLineNum = btnInfoes_[i].subLineNum;
          // The text block is centred vertically across both parts. Example: one text line and one
          // sub line give a fixed count of 2, so the text is drawn at y = -32 and the subtext at y
          // = 32 × (-1 + 1) = 0.
          float fixedLineNum = lineNum + subLineNum;
          if (! string.IsNullOrEmpty(text)) {
            size2 = drawFont.GetStringDrawSize(text);
            // The string is shortened to the canvas width and measured again, so its half-width
            // offset centres it horizontally.
            text = TimelineDataHelper.GetSizeReducedString(text, size2.x, msgResSize.x);
            size2 = drawFont.GetStringDrawSize(text);
            drawFont.DrawString(text, new UnityEngine.Vector2((size2.x * -0.5f), MSG_DISP_LINE_SIZE_Y * fixedLineNum * -0.5f), true);
          }
          if (! string.IsNullOrEmpty(subText)) {
            size2 = drawFont.GetStringDrawSize(subText);
            subText = TimelineDataHelper.GetSizeReducedString(subText, size2.x, msgResSize.x);
            size2 = drawFont.GetStringDrawSize(subText);
            drawFont.DrawString(subText, new UnityEngine.Vector2((size2.x * -0.5f), MSG_DISP_LINE_SIZE_Y * (fixedLineNum * -0.5f + lineNum)), true);
          }
          // Recording what was drawn here is what lets the next pass skip drawing.
          btnInfoes_[i].msgText = btnInfoes_[i].text;
          btnInfoes_[i].msgSubText = btnInfoes_[i].subText;
          btnInfoes_[i].msgCanvasSize = msgResSize;
        }
      }
    }

    /// <summary>
    /// Positions are in unscaled screen units, worked out from the half-height of the screen minus
    /// the nav bar, tab and shop banner heights. The banner sits just past the item card, and the
    /// decide button sits past the banner unless the mode is Bazaar_Offer.
    /// </summary>
    private UnityEngine.Vector3 GetButtonSuitableDispPos(BTN_ID id) {
      UnityEngine.Vector2 navigatorSize = HomeNaviBar.GetSuitableDispSize();
      UnityEngine.Vector2 tabSize = HomeTab.GetSuitableDispSize();
      UnityEngine.Vector2 bannerSize = ShopBanner.GetSuitableDispSize();

      UnityEngine.Vector3 pos;
      UnityEngine.Vector2 btnSize = GetButtonSuitableDispSize(id);
      UnityEngine.Vector2 stockItemSize = ShopStockItem.GetSuitableDispSize();
      UnityEngine.Vector2 resolution = GameConst.GetResolution();
      float resolutionRatio = GameConst.GetResolutionRatio();
      float cardBottomY = resolution.y * 0.5f / resolutionRatio - (navigatorSize.y + bannerSize.y);
      float cardTopY = resolution.y * -0.5f / resolutionRatio + tabSize.y;
      float cardHeight = 0;
      // A fusion that is not yet processed, and the Before requirement view, show two stock-item
      // rows; the other progress states and the After view show one. Bazaar_Offer keeps a height
      // of 0.
      if (mode_ == Mode.Make_Progress) {
        if (synthType_ == SynthesisType.Fusion && synthState_ != SynthesisState.Processed) {
          cardHeight = stockItemSize.y * 2;
        }
        else {
          cardHeight = stockItemSize.y;
        }
      }
      else if (mode_ == Mode.Synthesis_Requirement_Before) {
        cardHeight = stockItemSize.y * 2;
      }
      else if (mode_ == Mode.Synthesis_Requirement_After) {
        cardHeight = stockItemSize.y;
      }
      if (id == BTN_ID.BANNER) {
        pos.x = 0;
        // Example: with cardBottomY 500, card height 200 and a banner height of 120, the banner
        // centre is at 500 − (200 + 60) = 240.
        pos.y = cardBottomY - (cardHeight + btnSize.y * 0.5f);
        pos.z = BTN_POS_Z;
      }
      else {
        if (mode_ == Mode.Bazaar_Offer) {
          pos.x = 0;
          pos.y = cardTopY + stockItemSize.y * 0.5f;
          pos.z = BTN_POS_Z;
        }
        else {
          UnityEngine.Vector2 bannerBtnSize = GetButtonSuitableDispSize(BTN_ID.BANNER);
          pos.x = 0;
          // The decide button is offset past the whole banner height plus half its own height, so
          // the two never overlap.
          pos.y = cardBottomY - (cardHeight + bannerBtnSize.y + btnSize.y * 0.5f);
          pos.z = BTN_POS_Z;
        }
      }
      return pos;
    }

    /// <summary>
    /// The banner spans the full width, and its height grows by 32 for each text line. Example with
    /// ratios of 1 and one line plus one sub line: 56 + 64 = 120. The decide button takes 0.625 of
    /// the width and a height of 64.
    /// </summary>
    private UnityEngine.Vector2 GetButtonSuitableDispSize(BTN_ID id) {
      UnityEngine.Vector2 size;
      UnityEngine.Vector2 resolution  = GameConst.GetResolution();
      float resolutionRatio = GameConst.GetResolutionRatio();
      float dpiRatio = GameConst.GetDpiRatio();
      if (id == BTN_ID.BANNER) {
        size.x = resolution.x / resolutionRatio;
        size.y = (BTN_DISP_SIZE_Y * 0.875f + MSG_DISP_LINE_SIZE_Y * (btnInfoes_[(int)id].lineNum + btnInfoes_[(int)id].subLineNum)) / resolutionRatio * dpiRatio;
      }
      else {
        size.x = resolution.x * BTN_DISP_RATIO_X / resolutionRatio;
        size.y = BTN_DISP_SIZE_Y                 / resolutionRatio * dpiRatio;
      }
      return size;
    }

    /// <summary>
    /// A message shares its button's centre and uses only its own depth.
    /// </summary>
    private UnityEngine.Vector3 GetMessageSuitableDispPos(BTN_ID id) {
      UnityEngine.Vector3 btnPos = GetButtonSuitableDispPos(id);
      return new UnityEngine.Vector3(btnPos.x, btnPos.y, MSG_POS_Z);
    }

    /// <summary>
    /// Banner text uses 70% of the banner width. Decide text is the button width minus one button
    /// height, for example 400 − 64 = 336 with ratios of 1.
    /// </summary>
    private UnityEngine.Vector2 GetMessageSuitableDispSize(BTN_ID id) {
      UnityEngine.Vector2 btnSize = GetButtonSuitableDispSize(id);
      UnityEngine.Vector2 msgSize;
      float resolutionRatio = GameConst.GetResolutionRatio();
      float dpiRatio = GameConst.GetDpiRatio();
      if (id == BTN_ID.BANNER) {
        msgSize.x = btnSize.x * BNR_MSG_DISP_RATIO_X;
        msgSize.y = btnSize.y;
      }
      else {
        msgSize.x = btnSize.x - (BTN_DISP_SIZE_Y / resolutionRatio * dpiRatio);
        msgSize.y = btnSize.y;
      }
      return msgSize;
    }

    /// <summary>
    /// Called only from Init; DestroyTagParser calls PreDestroy on the parser before dropping it.
    /// </summary>
    private void CreateTagParser() {
      parser_ = new TextTagParser();
      Debug.Assert(parser_ != null);
    }
    private void DestroyTagParser() {
      if (parser_ != null) {
        parser_.PreDestroy();
        parser_ = null;
      }
    }
  }
}
