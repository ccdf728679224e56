/*
 * Drives one row of a shop-style list. Each row has a window button as its background, a message
 * control whose text is drawn per mode, an item or player icon, an optional extra button and an
 * optional radio button, all placed inside one rectangle. The owner configures the row through
 * setters for mode, item id, counts, prices, equipment, player, timeline, button options and
 * geometry, then calls Update, which pushes those values to each part in a fixed order. Text
 * drawing is the costly part, so the values last drawn are kept in the msg* fields, and the font
 * is cleared and redrawn only when the inputs a mode reads, the canvas size or the refresh flag
 * change. Each instance registers its own uniquely named controls with UIMng in the constructor,
 * and PreDestroy removes them.
 */
namespace Pelrania
{
	using UnityEngine;


	public class ShopStockItem : ShopPartsBase
	{
		/// <summary>
		/// Selects the screen a row belongs to. SetupMessageDisp switches on it to decide which
		/// inputs trigger a redraw and how the text is laid out, and SetupIconDisp treats
		/// Party_Player and Timeline as player rows. SmallBasePrice, QuestReward and Num have no
		/// case in that switch, so a row in those modes keeps whatever text was last drawn. Num
		/// sits last and equals the count of the values before it.
		/// </summary>
		public enum Mode : int
		{
			Normal,

			Make_ItemSelect,
			Make_ItemQuantity,
			Make_ItemRecipe,
			Make_Progress,

			Enhance_ItemSelect,
			Enhance_ItemQuantity,

			Decline_ItemSelect,
			Decline_ItemConfirm,

			Synthesis_ItemRecipe,
			Synthesis_ItemSelect,

			GoodsShop_ItemBuy,
			GoodsShop_ItemSell,
			GoodsShop_ItemQuantity,
			GoodsShop_ItemConfirm,

			Bazaar_ItemOffer,
			Bazaar_ItemSortOrder,
			Bazaar_ItemSortOrder_EquipLevel,
			Bazaar_ItemFilter,
			Bazaar_ItemFilter_EquipItemType,
			Bazaar_ItemFilter_Essence,
			Bazaar_ItemFilter_Skill,
			Bazaar_ItemFilter_EquipLevel,
			Bazaar_ItemFilter_Resist,
			Bazaar_ItemFilter_SkillElement,

			Bank_GoldQuantity,

			Guild_QuestSelect,

			Church_JobSelect,

			Dungeon_FloorSelect,

			Party_Player,
			Party_Consumable,
			Party_ConsumableSelect,

			Player_EquipChange,

			Enemy_Encyclopedia,

			Inventory,

			Timeline,
			Note,
			SmallBasePrice,
			QuestReward,

			Num
		}

		/// <summary>
		/// Base row size used in the window build info below. GetSuitableDispSize takes only the Y
		/// value as its starting height; its width comes from the screen resolution instead.
		/// </summary>
		private const float BASE_DISP_SIZE_X = 256.0f;
		private const float BASE_DISP_SIZE_Y = 96.0f;

		/// <summary>
		/// Icon geometry in multiples of the row height: the icon is 0.75 × height square and its
		/// centre sits 0.55 × height in from the row's left edge. ITEM_ICON_DISP_RATIO_MAX_X has
		/// two uses. GetSuitableDispSize caps the row height at 0.2 × row width with it, and
		/// SetupIconDisp uses it as the fraction of dispRangeZ_ added to the icon's z.
		/// </summary>
		private const float ITEM_ICON_DISP_RATIO_MAX_X = 0.2f;
		private const float ITEM_ICON_DISP_OFS_RATIO_X = 0.55f;
		private const float ITEM_ICON_DISP_OFS_RATIO_Y = 0.0f;
		private const float ITEM_ICON_DISP_SIZE_RATIO_X = 0.75f;
		private const float ITEM_ICON_DISP_SIZE_RATIO_Y = 0.75f;

		/// <summary>
		/// Divisors that turn the on-screen row height into the message scale: a 144-high row draws
		/// text at scale 1, as does a 160-high row in the four-row Bazaar_ItemOffer layout.
		/// </summary>
		private const float MSG_RES_SIZE_Y = 144.0f;
		private const float MSG_RES_SIZE_Y_FOUR = 160.0f;

		private const float MSG_DISP_SIZE_X = 512.0f;
		/// <summary>
		/// Canvas heights in message units for the three-row and four-row layouts. Unlike the
		/// canvas width, they do not change with the row size.
		/// </summary>
		private const float MSG_DISP_SIZE_Y = 112.0f;
		private const float MSG_DISP_SIZE_Y_FOUR = 140.0f;
		/// <summary>
		/// The canvas width loses 1.7 × height and the message centre moves 0.45 × height to the
		/// right. As a result the text spans from 1.3 × height after the row's left edge to 0.4 ×
		/// height before its right edge, clear of the icon, which ends at 0.925 × height. Modes
		/// that draw full-width text skip both adjustments.
		/// </summary>
		private const float MSG_DISP_MARGIN_RATIO_X = 1.7f;
		private const float MSG_DISP_OFS_RATIO_X = 0.45f;

		/// <summary>
		/// Gap in message units kept between the item name and the right-aligned text on the same
		/// row when the name's width limit is computed.
		/// </summary>
		private const float MSG_DISP_PADD = 16.0f;

		/// <summary>
		/// Values written into &lt;size=…&gt; tags. L is used for item names and 2L for quest
		/// titles. M covers rarity, time, price and similar right-side values, and S covers
		/// secondary lines such as requirements, essence, quantities and dates.
		/// </summary>
		private const float MSG_SIZE_L = 100.0f;
		private const float MSG_SIZE_2L = 112.5f;
		private const float MSG_SIZE_M = 93.75f;
		private const float MSG_SIZE_S = 87.5f;

		/// <summary>
		/// Template for the row background. Init clones it and renames each clone, so only the
		/// clones are registered with UIMng.
		/// </summary>
		private static UIWindowButtonBuildInfo[] g_winInfoList = new UIWindowButtonBuildInfo[]
		{
			new UIWindowButtonBuildInfo(
				"WinSSIB",
				Vector3.zero,
				new Vector2( BASE_DISP_SIZE_X, BASE_DISP_SIZE_Y ),
				GameConst.CommonListUvs,
				false,
				0, 0, 0,
				"common/button_01",
				string.Empty
			)
		};

		/// <summary>
		/// Template for the text control, cloned and renamed per instance in the same way. Its
		/// position and scale are overwritten on every Update.
		/// </summary>
		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
		{
			new UIMessageBuildInfo(
				"MsgSSIB",
				Vector3.zero,
				Vector2.one,
				null
			)
		};
		/// <summary>
		/// Distance in message units between text rows. Row k is drawn at canvas y = -height/2 + k
		/// × pitch.y, so on the 112-high canvas rows 0, 1 and 2 start at -56, -16 and 24.
		/// </summary>
		private static Vector2 g_msgPitch = new Vector2(
			0.0f,
			40.0f
		);
		/// <summary>
		/// Tighter row spacing for the four-row layout: on the 140-high canvas, rows 0 to 3 start
		/// at -70, -34, 2 and 38.
		/// </summary>
		private static Vector2 g_msgPitch_Four = new Vector2(
			0.0f,
			36.0f
		);
		private static Color g_msgColor = Color.black;

		/// <summary>
		/// Fills numbered placeholders in localized texts. Each use sets slot 0, plus slot 1 for
		/// the job-and-level text, with SetPresetText right before calling ParseText. Created in
		/// Init and released in Term.
		/// </summary>
		private TextTagParser parser_;

		/// <summary>
		/// One-shot request to redraw the message even if no compared input changed.
		/// SetupMessageDisp clears it at the end of every call, whatever the mode.
		/// </summary>
		private bool isRefresh_;

		private int index_;
		private ShopStockItem.Mode mode_;

		/// <summary>
		/// Generic row inputs whose meaning depends on mode_. itemID_ is an item id in shop modes,
		/// but in other modes it is a sort or filter key, a billing product id, a quest id or an
		/// enemy id. itemQuantity_ doubles as a level in Church_JobSelect and a floor in
		/// Dungeon_FloorSelect.
		/// </summary>
		private string itemID_;
		private string itemKey_;
		private int itemNecessaryNum_;
		private int itemPossessNum_;
		private int itemQuantity_;
		private int itemPrice_;
		private float itemMarkup_;

		/// <summary>
		/// Optional override for the icon. When non-empty, SetupIconDisp shows this id instead of
		/// itemID_, while the message still describes itemID_.
		/// </summary>
		private string iconItemID_;
		private bool isIconButtonUse_;

		private EquipmentData equip_;
		private bool isEquipped_;
		private PlayerEquipSlot equipSlot_;

		private PlayerJob job_;

		private PlayerData player_;
		private TimelineData timeline_;

		/// <summary>
		/// Copies of the inputs as they were when the message was last drawn. Each mode compares
		/// only its own subset against these and writes back only that subset after drawing, so
		/// fields outside a mode's subset may be stale and that mode ignores them.
		/// </summary>
		private ShopStockItem.Mode msgMode_;
		private string msgItemID_;
		private string msgItemKey_;
		private int msgItemNecessaryNum_;
		private int msgItemPossessNum_;
		private int msgItemQuantity_;
		private int msgItemPrice_;
		private float msgItemMarkup_;

		private EquipmentData msgEquip_;
		private bool msgIsEquipped_;
		private PlayerEquipSlot msgEquipSlot_;

		private PlayerJob msgJob_;

		private PlayerData msgPlayer_;
		private PlayerData msgConcernedPlayer_;
		private TimelineData msgTimeline_;
		/// <summary>
		/// Battle power last shown in Party_Player mode. It is allocated in Init, filled by
		/// CopyFrom instead of keeping a reference to the player's object, and set to null in Term.
		/// </summary>
		private BattlePower msgPower_;

		private bool msgIsButtonUse_;
		/// <summary>
		/// Canvas size used for the last draw. Comparing it makes a resize, or a switch between the
		/// full-width and icon-side layouts, redraw the text.
		/// </summary>
		private Vector2 msgCanvasSize_;

		private bool isButtonUse_;
		private Vector2 buttonPosRatio_;
		private Vector2 buttonSizeRatio_;
		private GameConst.CommonButtonType buttonType_;
		private string buttonText_;

		private bool isRadioButtonUse_;
		private bool isRadioButtonChecked_;
		private Vector2 radioButtonPosRatio_;
		private Vector2 radioButtonSizeRatio_;

		private bool isCheckBoxUse_;
		private bool isCheckBoxChecked_;

		/// <summary>
		/// Control names registered with UIMng, built from the template name and the global
		/// instance counter. SearchControlByName in Init, and a later item's shareName_, depend on
		/// them being unique.
		/// </summary>
		private string winModifiedName_;
		private string msgModifiedName_;

		private UIWindowButtonCtrl winCtrl_;
		private UIMessageCtrl msgCtrl_;

		private ShopStockItemIcon icon_;
		private ShopStockItemButton button_;
		private ShopStockItemRadioButton radioButton_;

		/// <summary>
		/// Row rectangle and depth set by the owner. Every Setup… method derives its positions from
		/// these; until they are set they are zero, so all parts sit at the origin with zero size.
		/// </summary>
		private Vector3 baseDispPos_;
		private Vector2 baseDispSize_;
		private float dispRangeZ_;

		/// <summary>
		/// Counts every instance created so far. The code only increments it, so names stay unique
		/// even after earlier items are destroyed.
		/// </summary>
		private static int totalIndex_ = 0;

		/// <summary>
		/// Creates and registers all parts and controls at once. shareItem, when given, lends its
		/// window control name as the new window's shareName_.
		/// </summary>
		public ShopStockItem(
			int index,
			GameObject parentObj,
			ShopStockItem shareItem
		)
		{
			Init(
				index,
				parentObj,
				shareItem
			);
		}

		/// <summary>
		/// Releases the parser, the child parts and both UIMng controls. Afterwards every part
		/// reference is null, so Update, SetUIEnable and SetDisp do nothing, and the Is… queries
		/// return false.
		/// </summary>
		public void PreDestroy()
		{
			Term();
		}

		/// <summary>
		/// Applies the current settings to the parts in this order on each call. Setters only store
		/// values, so nothing on screen changes until the next Update.
		/// </summary>
		public void Update()
		{
			SetupBaseDisp();
			SetupMessageDisp();
			SetupIconDisp();
			SetupButtonDisp();
			SetupRadioButtonDisp();
		}

		/// <summary>
		/// Enables or disables the window, message, extra button and radio button; the icon is not
		/// touched here. SetupBaseDisp and SetupMessageDisp re-enable the window and message on the
		/// next Update.
		/// </summary>
		public void SetUIEnable( bool isUIEnable )
		{
			if( winCtrl_ != null )
			{
				winCtrl_.SetEnable( isUIEnable );
			}

			if( msgCtrl_ != null )
			{
				msgCtrl_.SetEnable( isUIEnable );
			}

			if( button_ != null )
			{
				button_.SetUIEnable( isUIEnable );
			}

			if( radioButton_ != null )
			{
				radioButton_.SetUIEnable( isUIEnable );
			}
		}

		public override void SetDisp( bool isDisp )
		{
			SetDisp(
				isDisp,
				false
			);
		}

		/// <summary>
		/// Stores the visibility and forwards it at once, optionally without a transition. The
		/// extra and radio buttons appear only when their Use flag is also set, and Update applies
		/// isDisp_ again on every call.
		/// </summary>
		public override void SetDisp(
			bool isDisp,
			bool isImmediately
		)
		{
			isDisp_ = isDisp;

			if( winCtrl_ != null )
			{
				winCtrl_.SetDisp(
					isDisp_,
					isImmediately
				);
			}

			if( msgCtrl_ != null )
			{
				msgCtrl_.SetDisp(
					isDisp_,
					isImmediately
				);
			}

			if( icon_ != null )
			{
				icon_.SetDisp(
					isDisp_,
					isImmediately
				);
			}

			if( button_ != null )
			{
				button_.SetDisp(
					isDisp_ && isButtonUse_,
					isImmediately
				);
			}

			if( radioButton_ != null )
			{
				radioButton_.SetDisp(
					isDisp_ && isRadioButtonUse_,
					isImmediately
				);
			}
		}

		/// <summary>
		/// Set true to force the next SetupMessageDisp to redraw even when no compared input
		/// differs; the flag resets itself after that call.
		/// </summary>
		public void SetRefresh( bool isRefresh )
		{
			isRefresh_ = isRefresh;
		}

		/// <summary>
		/// A mode change redraws the message on the next Update, because every case compares mode_
		/// with msgMode_.
		/// </summary>
		public void SetMode( ShopStockItem.Mode mode )
		{
			mode_ = mode;
		}

		public ShopStockItem.Mode GetMode()
		{
			return mode_;
		}

		public void SetItemID( string itemID )
		{
			itemID_ = itemID;
		}

		public string GetItemID()
		{
			return itemID_;
		}

		/// <summary>
		/// Matches the two fixed ids handled separately in SetupMessageDisp. For them it draws a
		/// single centred text, and in Synthesis_ItemRecipe the row uses the full width.
		/// </summary>
		private bool IsItemIDSpecial()
		{
			return (
				itemID_ == "item_Unspecified_1" ||
				itemID_ == "item_Unspecified_2"
			);
		}

		public void SetItemKey( string itemKey )
		{
			itemKey_ = itemKey;
		}

		public string GetItemKey()
		{
			return itemKey_;
		}

		public void SetItemNecessaryNum( int itemNecessaryNum )
		{
			itemNecessaryNum_ = itemNecessaryNum;
		}

		public int GetItemNecessaryNum()
		{
			return itemNecessaryNum_;
		}

		public void SetItemPossessNum( int itemPossessNum )
		{
			itemPossessNum_ = itemPossessNum;
		}

		public int GetItemPossessNum()
		{
			return itemPossessNum_;
		}

		/// <summary>
		/// Besides a count, this is the level shown in Church_JobSelect and the floor shown in
		/// Dungeon_FloorSelect, where 0 or less selects the no-autopilot text.
		/// </summary>
		public void SetItemQuantity( int itemQuantity )
		{
			itemQuantity_ = itemQuantity;
		}

		public int GetItemQuantity()
		{
			return itemQuantity_;
		}

		public void SetItemPrice( int itemPrice )
		{
			itemPrice_ = itemPrice;
		}

		public int GetItemPrice()
		{
			return itemPrice_;
		}

		/// <summary>
		/// Multiplier applied only to the GoodsShop_ItemBuy price. Init sets it to 1, and the
		/// product is truncated to an int and raised to at least 1.
		/// </summary>
		public void SetItemMarkup( float itemMarkup )
		{
			itemMarkup_ = itemMarkup;
		}

		public float GetItemMarkup()
		{
			return itemMarkup_;
		}

		public void SetIconItemID( string iconItemID )
		{
			iconItemID_ = iconItemID;
		}

		public string GetIconItemID()
		{
			return iconItemID_;
		}

		public void SetIconButtonUse( bool isIconButtonUse )
		{
			isIconButtonUse_ = isIconButtonUse;
		}

		public bool IsIconButtonUse()
		{
			return isIconButtonUse_;
		}

		/// <summary>
		/// When set, the equipment layout reads name, level, stats, essence and price from this
		/// object in preference to the static item data. Enhance_ItemQuantity raises the level only
		/// on the value returned by Clone.
		/// </summary>
		public void SetEquipmentData( EquipmentData equip )
		{
			equip_ = equip;
		}

		public EquipmentData GetEquipmentData()
		{
			return equip_;
		}

		public void SetEquipped( bool isEquipped )
		{
			isEquipped_ = isEquipped;
		}

		public bool IsEquipped()
		{
			return isEquipped_;
		}

		public void SetEquipSlot( PlayerEquipSlot equipSlot )
		{
			equipSlot_ = equipSlot;
		}

		public PlayerEquipSlot GetEquipSlot()
		{
			return equipSlot_;
		}

		public void SetJob( PlayerJob job )
		{
			job_ = job;
		}

		public PlayerJob GetJob()
		{
			return job_;
		}

		public void SetPlayerData( PlayerData player )
		{
			player_ = player;
		}

		public PlayerData GetPlayerData()
		{
			return player_;
		}

		public void SetTimelineData( TimelineData timeline )
		{
			timeline_ = timeline;
		}

		public TimelineData GetTimelineData()
		{
			return timeline_;
		}

		/// <summary>
		/// This flag also changes the message. In Bazaar_ItemOffer and Timeline, an empty row hides
		/// its prompt while the button is in use, and an offer hides its comment and duration.
		/// </summary>
		public void SetButtonUse( bool isUse )
		{
			isButtonUse_ = isUse;
		}

		public bool IsButtonUse()
		{
			return isButtonUse_;
		}

		public void SetButtonPosRatio( Vector2 posRatio )
		{
			buttonPosRatio_ = posRatio;
		}

		public Vector2 GetButtonPosRatio()
		{
			return buttonPosRatio_;
		}

		public void SetButtonSizeRatio( Vector2 sizeRatio )
		{
			buttonSizeRatio_ = sizeRatio;
		}

		public Vector2 GetButtonSizeRatio()
		{
			return buttonSizeRatio_;
		}

		public void SetButtonType( GameConst.CommonButtonType btnType )
		{
			buttonType_ = btnType;
		}

		public GameConst.CommonButtonType GetButtonType()
		{
			return buttonType_;
		}

		public void SetButtonText( string text )
		{
			buttonText_ = text;
		}

		public string GetButtonText()
		{
			return buttonText_;
		}

		public void SetRadioButtonUse( bool isUse )
		{
			isRadioButtonUse_ = isUse;
		}

		public bool IsRadioButtonUse()
		{
			return isRadioButtonUse_;
		}

		public void SetRadioButtonChecked( bool isChecked )
		{
			isRadioButtonChecked_ = isChecked;
		}

		public bool IsRadioButtonChecked()
		{
			return isRadioButtonChecked_;
		}

		public void SetRadioButtonPosRatio( Vector2 posRatio )
		{
			radioButtonPosRatio_ = posRatio;
		}

		public Vector2 GetRadioButtonPosRatio()
		{
			return radioButtonPosRatio_;
		}

		public void SetRadioButtonSizeRatio( Vector2 sizeRatio )
		{
			radioButtonSizeRatio_ = sizeRatio;
		}

		public Vector2 GetRadioButtonSizeRatio()
		{
			return radioButtonSizeRatio_;
		}

		public void SetCheckBoxUse( bool isUse )
		{
			isCheckBoxUse_ = isUse;
		}

		public bool IsCheckBoxUse()
		{
			return isCheckBoxUse_;
		}

		public void SetCheckBoxChecked( bool isChecked )
		{
			isCheckBoxChecked_ = isChecked;
		}

		public bool IsCheckBoxChecked()
		{
			return isCheckBoxChecked_;
		}

		/// <summary>
		/// True while any of the four parts reports an operation in progress. A part that was never
		/// created or is already destroyed counts as idle.
		/// </summary>
		public bool IsOperating()
		{
			return (
				IsButtonOperating() ||
				IsIconButtonOperating() ||
				IsAddButtonOperating() ||
				IsRadioButtonOperating()
			);
		}

		/// <summary>
		/// Clears the state of all four parts so the Decide queries start fresh.
		/// </summary>
		public void ResetAllButton()
		{
			ResetButton();
			ResetIconButton();
			ResetAddButton();
			ResetRadioButton();
		}

		public void ResetButton()
		{
			if( winCtrl_ != null )
			{
				winCtrl_.Reset();
			}
		}

		public bool IsButtonOperating()
		{
			if( winCtrl_ != null )
			{
				return winCtrl_.IsOperating();
			}

			return false;
		}

		public bool IsButtonDecide()
		{
			if( winCtrl_ != null )
			{
				return winCtrl_.IsDecide();
			}

			return false;
		}

		public void ResetIconButton()
		{
			if( icon_ != null )
			{
				icon_.ResetButton();
			}
		}

		public bool IsIconButtonOperating()
		{
			if( icon_ != null )
			{
				return icon_.IsButtonOperating();
			}

			return false;
		}

		public bool IsIconButtonDecide()
		{
			if( icon_ != null ) {
				return icon_.IsButtonDecide();
			}

			return false;
		}

		public void ResetAddButton()
		{
			if( button_ != null )
			{
				button_.ResetAllButton();
			}
		}

		public bool IsAddButtonOperating()
		{
			if( button_ != null )
			{
				return button_.IsOperating();
			}

			return false;
		}

		/// <summary>
		/// Reports a decision only for the DECIDE button of the extra button part.
		/// </summary>
		public bool IsAddButtonDecide()
		{
			if( button_ != null )
			{
				return button_.IsButtonDecide( ShopStockItemButton.BTN_ID.DECIDE );
			}

			return false;
		}

		public void ResetRadioButton()
		{
			if( radioButton_ != null )
			{
				radioButton_.ResetAllButton();
			}
		}

		public bool IsRadioButtonOperating()
		{
			if( radioButton_ != null )
			{
				return radioButton_.IsOperating();
			}

			return false;
		}

		public bool IsRadioButtonDecide()
		{
			if( radioButton_ != null )
			{
				return radioButton_.IsButtonDecide( ShopStockItemRadioButton.BTN_ID.DECIDE );
			}

			return false;
		}

		/// <summary>
		/// Resets every setting to a neutral default, then builds the child parts, registers the
		/// window and message controls with UIMng and attaches them under parentObj. The controls
		/// are fetched by name right after being added, so the names built here must be unique.
		/// </summary>
		private void Init(
			int index,
			GameObject parentObj,
			ShopStockItem shareItem
		)
		{
			// Post-increment means the first instance gets 0 and the second gets 1, so the third
			// item's controls are named WinSSIB_2 and MsgSSIB_2.
			int totalIndex = totalIndex_++;

			isDisp_ = false;

			isRefresh_ = false;

			mode_ = ShopStockItem.Mode.Normal;

			itemID_ = string.Empty;
			itemKey_ = string.Empty;
			itemNecessaryNum_ = 0;
			itemPossessNum_ = 0;
			itemQuantity_ = 0;
			itemPrice_ = 0;
			// Neutral markup, so a buy price equals the base price until SetItemMarkup is called.
			itemMarkup_ = 1;

			iconItemID_ = string.Empty;
			isIconButtonUse_ = true;

			equip_ = null;
			isEquipped_ = false;
			equipSlot_ = PlayerEquipSlot.Body;

			job_ = PlayerJob.Warrior;

			player_ = null;
			timeline_ = null;

			msgMode_ = ShopStockItem.Mode.Normal;
			msgItemID_ = string.Empty;
			msgItemKey_ = string.Empty;
			msgItemNecessaryNum_ = 0;
			msgItemPossessNum_ = 0;
			msgItemQuantity_ = 0;
			msgItemPrice_ = 0;
			msgItemMarkup_ = 1;

			msgEquip_ = null;
			msgIsEquipped_ = false;
			msgEquipSlot_ = PlayerEquipSlot.Body;

			msgJob_ = PlayerJob.Warrior;

			msgPlayer_ = null;
			msgConcernedPlayer_ = null;
			msgTimeline_ = null;
			// Allocated here rather than left null, so Party_Player mode can CopyFrom into it on
			// its first draw.
			msgPower_ = new BattlePower();

			msgIsButtonUse_ = false;
			msgCanvasSize_ = Vector2.zero;

			isButtonUse_ = false;
			buttonPosRatio_ = Vector2.zero;
			buttonSizeRatio_ = Vector2.zero;
			buttonType_ = GameConst.CommonButtonType.Affirmative;
			buttonText_ = string.Empty;

			isRadioButtonUse_ = false;
			isRadioButtonChecked_ = false;
			radioButtonPosRatio_ = Vector2.zero;
			radioButtonSizeRatio_ = Vector2.zero;

			isCheckBoxUse_ = false;
			isCheckBoxChecked_ = false;

			winModifiedName_ = g_winInfoList[ 0 ].name_ + "_" + totalIndex;
			msgModifiedName_ = g_msgInfoList[ 0 ].name_ + "_" + totalIndex;

			baseDispPos_ = Vector3.zero;
			baseDispSize_ = Vector2.zero;
			dispRangeZ_ = 0;

			// The child parts are built before the UIMng controls and are handed the same parent
			// object directly.
			icon_ = new ShopStockItemIcon( parentObj );
			solritor.Debug.Assert( icon_ != null );

			button_ = new ShopStockItemButton( parentObj );
			solritor.Debug.Assert( button_ != null );

			radioButton_ = new ShopStockItemRadioButton( parentObj );
			solritor.Debug.Assert( radioButton_ != null );

			// Cloning keeps the shared template unchanged; only the name and the optional
			// shareName_ differ per instance.
			UIWindowButtonBuildInfo winInfo = g_winInfoList[ 0 ].Clone();
			winInfo.name_ = winModifiedName_;
			if( shareItem != null )
			{
				winInfo.shareName_ = shareItem.winModifiedName_;
			}

			UIMng.GetInstance().AddWindowButton( winInfo );
			winCtrl_ = (UIWindowButtonCtrl)(
				UIMng.GetInstance().SearchControlByName( winModifiedName_ )
			);

			UIMessageBuildInfo msgInfo = g_msgInfoList[ 0 ].Clone();
			msgInfo.name_ = msgModifiedName_;

			UIMng.GetInstance().AddMessage( msgInfo );
			msgCtrl_ = (UIMessageCtrl)(
				UIMng.GetInstance().SearchControlByName( msgModifiedName_ )
			);
			// Pitch and colour are set on the control once. SetupMessageDisp uses its per-mode
			// pitch only to compute drawing positions and does not pass it to the control.
			if( msgCtrl_ != null )
			{
				msgCtrl_.SetPitch( g_msgPitch );
				msgCtrl_.SetColor( g_msgColor );
			}

			if( parentObj != null )
			{
				if( winCtrl_ != null )
				{
					winCtrl_.SetParentGameObject( parentObj );
				}

				if( msgCtrl_ != null )
				{
					msgCtrl_.SetParentGameObject( parentObj );
				}
			}

			// The parser is created last, and Term releases it first.
			CreateTagParser();
		}

		/// <summary>
		/// Tears down in roughly reverse order: parser, detach from the parent, child parts, then
		/// the UIMng controls. Each reference is nulled, so a second call finds nothing to release.
		/// </summary>
		private void Term()
		{
			DestroyTagParser();

			if( winCtrl_ != null )
			{
				winCtrl_.SetParentGameObject( null );
			}

			if( msgCtrl_ != null )
			{
				msgCtrl_.SetParentGameObject( null );
			}

			if( radioButton_ != null )
			{
				radioButton_.PreDestroy();
				radioButton_ = null;
			}

			if( button_ != null )
			{
				button_.PreDestroy();
				button_ = null;
			}

			if( icon_ != null )
			{
				icon_.PreDestroy();
				icon_ = null;
			}

			if( msgCtrl_ != null )
			{
				UIMng.GetInstance().DeleteControl( msgCtrl_ );
				msgCtrl_ = null;
			}

			if( winCtrl_ != null )
			{
				UIMng.GetInstance().DeleteControl( winCtrl_ );
				winCtrl_ = null;
			}

			msgPower_ = null;
		}

		/// <summary>
		/// Static helper for owners laying out rows. Width is the resolution width divided by the
		/// resolution ratio. Height is 96 / resolution ratio × dpi ratio × 1.1 × scaleByScreenInch,
		/// capped at 20% of the width. With a resolution width of 1080 and all factors 1, this
		/// gives 1080 × 105.6; with a width of 400, the 105.6 is capped to 80.
		/// </summary>
		public static Vector2 GetSuitableDispSize()
		{
			Vector2 dispSize;

			float resRatio = GameConst.GetResolutionRatio();
			float dpiRatio = GameConst.GetDpiRatio();

			dispSize.x = GameConst.GetResolution().x / resRatio;
			dispSize.y = BASE_DISP_SIZE_Y / resRatio * dpiRatio;
			dispSize.y *= 1.1f * GameConst.scaleByScreenInch;


			float iconSizeMaxX = dispSize.x * ITEM_ICON_DISP_RATIO_MAX_X;
			if( dispSize.y > iconSizeMaxX )
			{
				dispSize.y = iconSizeMaxX;
			}

			return dispSize;
		}

		public void SetDispPos( Vector3 dispPos )
		{
			baseDispPos_ = dispPos;
		}

		public void SetDispSize( Vector2 dispSize )
		{
			baseDispSize_ = dispSize;
		}

		public void SetDispRangeZ( float dispRangeZ )
		{
			dispRangeZ_ = dispRangeZ;
		}

		/// <summary>
		/// Re-applies enable, visibility, input, rectangle and colour to the window on every call,
		/// overwriting any values set on the control between updates.
		/// </summary>
		private void SetupBaseDisp()
		{
			UIWindowButtonCtrl winCtrl = winCtrl_;
			if( winCtrl == null )
			{
				return;
			}

			// Enabled unconditionally, so a SetUIEnable(false) on the window lasts only until the
			// next Update.
			winCtrl.SetEnable( true );
			winCtrl.SetDisp( isDisp_ );
			winCtrl.SetInput( isOperate_ );
			winCtrl.SetPos( baseDispPos_ );
			winCtrl.SetSize( baseDispSize_ );
			winCtrl.SetColor( GetBaseColor() );
		}

		/// <summary>
		/// Computes the message placement from the row rectangle, then redraws the font for the
		/// current mode only when that mode's inputs differ from the cached msg* copies. Finally it
		/// pushes position, scale and colour to the control. Drawing uses canvas units centred on
		/// the message, with x running from -width/2 to width/2. Right-aligned text starts at
		/// width/2 minus its measured width, and centred text at minus half its measured size.
		/// </summary>
		private void SetupMessageDisp()
		{
			UIMessageCtrl msgCtrl = msgCtrl_;
			if( msgCtrl == null )
			{
				return;
			}

			bool isFourRow = ( mode_ == ShopStockItem.Mode.Bazaar_ItemOffer );
			// Scale from the row height. For example, a 105.6-high row gives 105.6 / 144 ≈ 0.733,
			// or 105.6 / 160 = 0.66 in Bazaar_ItemOffer.
			float msgResSizeY = baseDispSize_.y / ( isFourRow ? MSG_RES_SIZE_Y_FOUR : MSG_RES_SIZE_Y );

			// The message z is base z + 0.6 × dispRangeZ_. The icon uses 0.2 and the icon's sub
			// position 0.4 of the same range.
			Vector3 curMsgDispPos = new Vector3(
				baseDispPos_.x + baseDispSize_.y * MSG_DISP_OFS_RATIO_X,
				baseDispPos_.y,
				baseDispPos_.z + dispRangeZ_ * 0.6f
			);
			Vector3 curMsgDispScale = new Vector3(
				msgResSizeY,
				msgResSizeY,
				1
			);
			Vector2 curMsgCanvasSize;
			// Canvas width in message units after reserving the icon space: for a 1080 × 105.6
			// row, (1080 - 1.7 × 105.6) / 0.733 ≈ 1228.
			curMsgCanvasSize.x = ( baseDispSize_.x - baseDispSize_.y * MSG_DISP_MARGIN_RATIO_X ) / msgResSizeY;
			Vector2 curMsgPitch;
			if( isFourRow )
			{
				curMsgCanvasSize.y = MSG_DISP_SIZE_Y_FOUR;
				curMsgPitch = g_msgPitch_Four;
			}
			else
			{
				curMsgCanvasSize.y = MSG_DISP_SIZE_Y;
				curMsgPitch = g_msgPitch;
			}

			// These modes and empty states draw without the icon margin. The message is centred on
			// the row and the canvas gets the full width, about 1080 / 0.733 ≈ 1473 units in the
			// example above.
			if(
				( mode_ == ShopStockItem.Mode.Synthesis_ItemRecipe && IsItemIDSpecial() ) ||
				( mode_ == ShopStockItem.Mode.Synthesis_ItemSelect && string.IsNullOrEmpty( itemID_ ) ) ||
				( mode_ == ShopStockItem.Mode.Bazaar_ItemSortOrder ) ||
				( mode_ == ShopStockItem.Mode.Bazaar_ItemSortOrder_EquipLevel ) ||
				( mode_ == ShopStockItem.Mode.Bazaar_ItemFilter ) ||
				( mode_ == ShopStockItem.Mode.Bazaar_ItemFilter_EquipItemType ) ||
				( mode_ == ShopStockItem.Mode.Bazaar_ItemFilter_Essence ) ||
				( mode_ == ShopStockItem.Mode.Bazaar_ItemFilter_Skill ) ||
				( mode_ == ShopStockItem.Mode.Bazaar_ItemFilter_EquipLevel ) ||
				( mode_ == ShopStockItem.Mode.Bazaar_ItemFilter_Resist ) ||
				( mode_ == ShopStockItem.Mode.Bazaar_ItemFilter_SkillElement ) ||
				( mode_ == ShopStockItem.Mode.Bazaar_ItemOffer && string.IsNullOrEmpty( itemID_ ) ) ||
				( mode_ == ShopStockItem.Mode.Church_JobSelect ) ||
				( mode_ == ShopStockItem.Mode.Party_Consumable && string.IsNullOrEmpty( itemID_ ) ) ||
				( mode_ == ShopStockItem.Mode.Party_ConsumableSelect && string.IsNullOrEmpty( itemID_ ) ) ||
				( mode_ == ShopStockItem.Mode.Player_EquipChange && string.IsNullOrEmpty( itemID_ ) ) ||
				( mode_ == ShopStockItem.Mode.Timeline && player_ == null ) ||
				( mode_ == ShopStockItem.Mode.Dungeon_FloorSelect ) ||
				( mode_ == ShopStockItem.Mode.Note )
			)
			{
				curMsgDispPos = new Vector3(
					baseDispPos_.x,
					baseDispPos_.y,
					baseDispPos_.z + dispRangeZ_ * 0.6f
				);
				curMsgCanvasSize.x = baseDispSize_.x / msgResSizeY;
			}

			PlayerData concernedPlayer = null;

			// Only offer rows with a seller id look up the seller. The result is compared with
			// msgConcernedPlayer_, so a seller that PlayerMng finds only on a later call still
			// causes a redraw.
			if(
				( mode_ == ShopStockItem.Mode.Bazaar_ItemOffer ) &&
				( equip_ != null ) &&
				( !string.IsNullOrEmpty( equip_.SellerID ) )
			)
			{
				concernedPlayer = PlayerMng.GetInstance().SearchPlayerByPlayerID( equip_.SellerID, string.Empty );
			}

			// Each case group has its own change test and cache write-back. Modes with no case
			// leave the font and the cache untouched.
			switch( mode_ )
			{
				case ShopStockItem.Mode.Normal:
				case ShopStockItem.Mode.Make_ItemSelect:
				case ShopStockItem.Mode.Make_ItemQuantity:
				case ShopStockItem.Mode.Make_ItemRecipe:
				case ShopStockItem.Mode.Make_Progress:
				case ShopStockItem.Mode.Enhance_ItemSelect:
				case ShopStockItem.Mode.Enhance_ItemQuantity:
				case ShopStockItem.Mode.Decline_ItemSelect:
				case ShopStockItem.Mode.Decline_ItemConfirm:
				case ShopStockItem.Mode.Synthesis_ItemRecipe:
				case ShopStockItem.Mode.Synthesis_ItemSelect:
				case ShopStockItem.Mode.GoodsShop_ItemBuy:
				case ShopStockItem.Mode.GoodsShop_ItemSell:
				case ShopStockItem.Mode.GoodsShop_ItemQuantity:
				case ShopStockItem.Mode.GoodsShop_ItemConfirm:
				case ShopStockItem.Mode.Bazaar_ItemOffer:
				case ShopStockItem.Mode.Party_Consumable:
				case ShopStockItem.Mode.Party_ConsumableSelect:
				case ShopStockItem.Mode.Player_EquipChange:
				case ShopStockItem.Mode.Inventory:
				{
					// A difference in any of these inputs from its msg* copy, or a pending
					// refresh, redraws the whole description. Inputs this group does not read,
					// such as itemKey_ or timeline_, are not compared.
					if(
						( isRefresh_ ) ||
						( mode_ != msgMode_ ) ||
						( itemID_ != msgItemID_ ) ||
						( itemNecessaryNum_ != msgItemNecessaryNum_ ) ||
						( itemPossessNum_ != msgItemPossessNum_ ) ||
						( itemQuantity_ != msgItemQuantity_ ) ||
						( itemPrice_ != msgItemPrice_ ) ||
						( itemMarkup_ != msgItemMarkup_ ) ||
						( equip_ != msgEquip_ ) ||
						( isEquipped_ != msgIsEquipped_ ) ||
						( equipSlot_ != msgEquipSlot_ ) ||
						( concernedPlayer != msgConcernedPlayer_ ) ||
						( isButtonUse_ != msgIsButtonUse_ ) ||
						( !curMsgCanvasSize.Equals( msgCanvasSize_ ) )
					)
					{
						System.Text.StringBuilder buf = new System.Text.StringBuilder();
						TextObj textObj;

						// ClearDraw drops the previous text, then every line is drawn again from
						// scratch. The StringBuilder is reused by resetting Length before each
						// piece.
						solritor.Font font = msgCtrl.GetMessage().GetFont();
						font.ClearDraw();

						// The id's family decides the layout: equipment, consumable, ingredient or
						// one of the two fixed ids, checked in that order. An empty id draws a
						// mode-specific prompt instead.
						if( !string.IsNullOrEmpty( itemID_ ) )
						{
							if( EquipmentData.IsValidID( itemID_ ) )
							{
								EquipmentItemData equipItemData = null;
								// Static item data is loaded only when no EquipmentData instance
								// is set. Each value below prefers equip_, then the static data,
								// then a zero or None default.
								if( equip_ == null )
								{
									equipItemData = DataLoader.GetData< EquipmentItemData >( itemID_ );
								}

								int maxLevel = ( equip_ != null ) ? equip_.MaxLevel :
								               ( equipItemData != null ) ? equipItemData.MaxLevel : 0;
								// A positive MaxLevel makes the item enhanceable, which
								// Enhance_ItemSelect reports together with that level.
								bool isEnhancable = ( maxLevel > 0 );

								int rarity = ( equip_ != null ) ? equip_.Rarity :
								             ( equipItemData != null ) ? equipItemData.Rarity : 0;
								// Rarity 2 or higher sets isDelinable, which enables the time and
								// price lines in the decline modes; lower rarity shows the
								// undeclineable text instead.
								bool isDelinable = ( rarity > 1 );

								Vector2 rarityStrStartPos;

								// レアリティ
								float rarityStrStartOfsX = 0.0f;

								// One rarity glyph is appended per rarity point, so rarity 3
								// repeats it three times. The result is drawn right-aligned on row
								// 0, and its measured width limits the name on the same row.
								buf.Length = 0;

								textObj = TextMng.GetTextObj( "MES_Shop_Item_Rarity" );

								buf.Append( "<size=" );
								buf.Append( MSG_SIZE_M );
								buf.Append( ">" );

								for( int l = 0; l < rarity; ++l )
								{
									buf.Append( textObj.GetDispText( 0 ) );
								}

								buf.Append( "</size>" );

								if( buf.Length > 0 )
								{
									string str = buf.ToString();

									rarityStrStartPos = font.GetStringDrawSize( str );

									font.DrawString(
										str,
										new Vector2(
											curMsgCanvasSize.x * 0.5f - rarityStrStartPos.x,
											curMsgCanvasSize.y * -0.5f
										),
										true
									);

									rarityStrStartOfsX = rarityStrStartPos.x;
								}


								// アイテム名
								buf.Length = 0;

								// In Enhance_ItemQuantity the name line previews the result: the
								// level text, an arrow, then the name of the item with
								// itemQuantity_ levels added. When only an id is known, the level
								// is set to itemQuantity_ instead of added.
								if( mode_ == ShopStockItem.Mode.Enhance_ItemQuantity )
								{
									textObj = TextMng.GetTextObj( "MES_Shop_Item_EnhanceLevel" );
									parser_.SetPresetText( 0, itemQuantity_.ToString() );
									buf.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );

									textObj = TextMng.GetTextObj( "MES_Shop_Item_Arrow" );
									buf.Append( textObj.GetDispText( 0 ) );

									if( equip_ != null )
									{
										// The level is raised on the clone, so a level 2 item with
										// quantity 3 is named at level 5.
										var plusEquip = equip_.Clone();
										plusEquip.Level += itemQuantity_;

										buf.Append( plusEquip.GetDispName() );
									}
									else
									{
										EquipmentData plusEquip = new EquipmentData( itemID_, string.Empty );
										plusEquip.Level = itemQuantity_;

										buf.Append( plusEquip.GetDispName() );
									}
								}
								else
								{
									// Equipped items get a prefix naming their slot, whose text
									// key is built from the slot's msgName.
									if( isEquipped_ )
									{
										PlayerDataHelper.EquipSlotInfo equipSlotInfo = PlayerDataHelper.SearchEquipSlotInfoByEquipSlot( equipSlot_ );

										textObj = TextMng.GetTextObj( "MES_Shop_Item_Equipped" );
										TextObj equipSlotNameObj = TextMng.GetTextObj( "MES_EquipSlot_" + equipSlotInfo.msgName );

										parser_.SetPresetText( 0, equipSlotNameObj.GetDispText( 0 ) );
										buf.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );
									}

									if( equip_ != null )
									{
										buf.Append( equip_.GetDispName() );
									}
									else
									{
										EquipmentData plusEquip = new EquipmentData( itemID_, string.Empty );

										buf.Append( plusEquip.GetDispName() );
									}
								}

								if( buf.Length > 0 )
								{
									string str = buf.ToString();

									buf.Length = 0;
									buf.Append( "<size=" );
									buf.Append( MSG_SIZE_L );
									buf.Append( ">" );
									buf.Append( str );
									buf.Append( "</size>" );
									str = buf.ToString();

									Vector2 strStartPos = font.GetStringDrawSize( str );
									float strStartPosX = strStartPos.x;
									// The name may use the width left after the rarity text and
									// padding. With a 1228-wide canvas and 120-wide rarity text,
									// maxX = 1228 - (16 + 120) = 1092. GetSizeReducedString
									// receives the measured and allowed widths, and its result is
									// drawn from the row-0 left corner.
									float maxX = curMsgCanvasSize.x - ( rarityStrStartOfsX > 0.0f ? MSG_DISP_PADD + rarityStrStartOfsX : 0.0f );
									str = TimelineDataHelper.GetSizeReducedString( str, strStartPosX, maxX );

									font.DrawString(
										str,
										curMsgCanvasSize * -0.5f,
										true
									);
								}


								// 属性
								float essenceStrStartOfsX = 0.0f;

								buf.Length = 0;

								// Essence and the two-handed mark are skipped in
								// Enhance_ItemQuantity, whose second row shows stats instead. A
								// space separates the two marks when both appear.
								if( mode_ != ShopStockItem.Mode.Enhance_ItemQuantity )
								{
									Essence essence = ( equip_ != null ) ? equip_.Essence :
									                  ( equipItemData != null ) ? equipItemData.Essence : Essence.None;

									bool twoHanded = ( equip_ != null ) ? equip_.TwoHanded :
									                 ( equipItemData != null ) ? equipItemData.TwoHanded : false;

									if( essence != Essence.None )
									{
										textObj = TextMng.GetTextObj( "MES_Essence_" + essence.ToString() + "_S" );

										buf.Append( "<size=" );
										buf.Append( MSG_SIZE_S );
										buf.Append( ">" );
										buf.Append( textObj.GetDispText( 0 ) );
										buf.Append( "</size>" );
									}

									if( twoHanded )
									{
										if( buf.Length > 0 )
										{
											buf.Append( " " );
										}

										textObj = TextMng.GetTextObj( "MES_Shop_Item_TwoHanded" );

										buf.Append( "<size=" );
										buf.Append( MSG_SIZE_S );
										buf.Append( ">" );
										buf.Append( textObj.GetDispText( 0 ) );
										buf.Append( "</size>" );
									}
								}

								if( buf.Length > 0 )
								{
									string str = buf.ToString();

									rarityStrStartPos = font.GetStringDrawSize( str );

									// Drawn right-aligned on row 1; its measured width then limits
									// the requirement line to its left.
									font.DrawString(
										str,
										new Vector2(
											curMsgCanvasSize.x * 0.5f - rarityStrStartPos.x,
											curMsgCanvasSize.y * -0.5f + curMsgPitch.y
										),
										true
									);

									essenceStrStartOfsX = rarityStrStartPos.x;
								}


								// 装備可能
								buf.Length = 0;
								buf.Append( "<size=" );
								buf.Append( MSG_SIZE_S );
								buf.Append( ">" );

								// Enhance_ItemQuantity shows five stats after enhancement, each
								// being the base value plus its increment times itemQuantity_:
								// Attack 40 with increment 5 and quantity 3 shows 55. With no
								// equip_, only the size tags are built.
								if( mode_ == ShopStockItem.Mode.Enhance_ItemQuantity )
								{
									if( equip_ != null )
									{
										textObj = TextMng.GetTextObj( "MES_Prop_HP" );
										buf.Append( textObj.GetDispText( 0 ) );
										buf.Append( ":" );
										buf.Append( equip_.HP + equip_.HPIncrement * itemQuantity_ );
										buf.Append( " " );

										textObj = TextMng.GetTextObj( "MES_Prop_Attack_S" );
										buf.Append( textObj.GetDispText( 0 ) );
										buf.Append( ":" );
										buf.Append( equip_.Attack + equip_.AttackIncrement * itemQuantity_ );
										buf.Append( " " );

										textObj = TextMng.GetTextObj( "MES_Prop_Defense_S" );
										buf.Append( textObj.GetDispText( 0 ) );
										buf.Append( ":" );
										buf.Append( equip_.Defense + equip_.DefenseIncrement * itemQuantity_ );
										buf.Append( " " );

										textObj = TextMng.GetTextObj( "MES_Prop_Magic_S" );
										buf.Append( textObj.GetDispText( 0 ) );
										buf.Append( ":" );
										buf.Append( equip_.Magic + equip_.MagicIncrement * itemQuantity_ );
										buf.Append( " " );

										textObj = TextMng.GetTextObj( "MES_Prop_Agility_S" );
										buf.Append( textObj.GetDispText( 0 ) );
										buf.Append( ":" );
										buf.Append( equip_.Speed + equip_.SpeedIncrement * itemQuantity_ );
									}
								}
								else
								{
									// Other modes list every PlayerJob in enum order, each with
									// its required level.
									PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;

									foreach( PlayerJob job in System.Enum.GetValues( typeof( PlayerJob ) ) )
									{
										// Only the local player's current job is coloured. It is
										// green when that job's level meets the requirement, and
										// red when the level is below it or the requirement is 0.
										// Other jobs stay uncoloured, and with no local player
										// nothing is coloured.
										bool isUseMyLevel = ( myPlayer != null ) ? ( job == myPlayer.Job ) : false;

										int levelReq = ( equip_ != null ) ? equip_.GetLevelReq( job ) :
										               ( equipItemData != null ) ? equipItemData.GetLevelReq( job ) : 0;

										// A requirement of 0 or less shows the EquipLevel_None
										// text instead of a number. With requirement 10 and level
										// 8 on the current job, the entry is red.
										if( levelReq > 0 )
										{
											int lv = ( myPlayer != null ) ? myPlayer.GetLevel( job ) : 0;

											if( isUseMyLevel )
											{
												if( lv < levelReq )
												{
													buf.Append( "<color=red>" );
												}
												else
												{
													buf.Append( "<color=green>" );
												}
											}

											buf.Append( TextMng.GetTextObj( "MES_Job_" + job + "_S" ).GetDispText( 0 ) );
											buf.Append( levelReq );

											if( isUseMyLevel )
											{
												buf.Append( "</color>" );
											}
										}
										else
										{
											if( isUseMyLevel )
											{
												buf.Append( "<color=red>" );
											}

											buf.Append( TextMng.GetTextObj( "MES_Job_" + job + "_S" ).GetDispText( 0 ) );
											buf.Append( TextMng.GetTextObj( "MES_Shop_Item_EquipLevel_None" ).GetDispText( 0 ) );

											if( isUseMyLevel )
											{
												buf.Append( "</color>" );
											}
										}

										// A small-size space separates the job entries.
										buf.Append( "<size=75> </size>" );
									}
								}

								buf.Append( "</size>" );

								if( buf.Length > 0 )
								{
									string str = buf.ToString();

									Vector2 strStartPos = font.GetStringDrawSize( str );
									float strStartPosX = strStartPos.x;
									// Truncation limit computed as for the name, but measured
									// against the essence text on the same row.
									float maxX = curMsgCanvasSize.x - ( essenceStrStartOfsX > 0.0f ? MSG_DISP_PADD + essenceStrStartOfsX : 0.0f );
									str = TimelineDataHelper.GetSizeReducedString( str, strStartPosX, maxX );

									font.DrawString(
										str,
										new Vector2(
											curMsgCanvasSize.x * -0.5f,
											curMsgCanvasSize.y * -0.5f + curMsgPitch.y
										),
										true
									);
								}


								// 必要時間
								int shopQuantityOrg = itemQuantity_;
								// Crafting time in hours is rarity × quantity, so rarity 3 and
								// quantity 2 gives 6. Enhance_ItemQuantity uses the quantity
								// alone, and the decline modes use a fixed 1.
								int quantity = rarity * shopQuantityOrg;

								buf.Length = 0;

								if(
									( mode_ == ShopStockItem.Mode.Make_ItemSelect ) ||
									( mode_ == ShopStockItem.Mode.Enhance_ItemQuantity ) ||
									( mode_ == ShopStockItem.Mode.Decline_ItemSelect && isDelinable ) ||
									( mode_ == ShopStockItem.Mode.Decline_ItemConfirm && isDelinable )
								)
								{
									if( mode_ == ShopStockItem.Mode.Enhance_ItemQuantity )
									{
										quantity = shopQuantityOrg;
									}
									else if( mode_ == ShopStockItem.Mode.Decline_ItemSelect ||
									         mode_ == ShopStockItem.Mode.Decline_ItemConfirm )
									{
										quantity = 1;
									}

									textObj = TextMng.GetTextObj( "MES_Shop_Item_NecessaryTime_Hours" );
									parser_.SetPresetText( 0, quantity.ToString() );

									buf.Append( "<size=" );
									buf.Append( MSG_SIZE_M );
									buf.Append( ">" );
									buf.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );
									buf.Append( "</size>" );
								}

								if( buf.Length > 0 )
								{
									string str = buf.ToString();

									Vector2 strStartPos = font.GetStringDrawSize( str );

									// Right-aligned at a quarter of the canvas width on row 2,
									// which leaves the right end of that row for the price.
									font.DrawString(
										str,
										new Vector2(
											curMsgCanvasSize.x * 0.25f - strStartPos.x,
											curMsgCanvasSize.y * -0.5f + curMsgPitch.y * 2.0f
										),
										true
									);
								}


								// 価格
								buf.Length = 0;

								// Price lines start from the unit price times itemQuantity_, then
								// apply the mode's rule. Enhance multiplies by 0.1; decline and
								// the GoodsShop sell-side modes multiply by 0.5; GoodsShop_ItemBuy
								// multiplies by the markup. Each result is truncated and raised to
								// at least 1. Bazaar_ItemOffer replaces the value with itemPrice_,
								// and Make_ItemSelect keeps it as is. Unit price 250 and quantity
								// 3 give 750, which becomes 75 when enhancing, 375 when selling
								// and 1125 at markup 1.5.
								if(
									( mode_ == ShopStockItem.Mode.Make_ItemSelect ) ||
									( mode_ == ShopStockItem.Mode.Enhance_ItemQuantity ) ||
									( mode_ == ShopStockItem.Mode.Decline_ItemSelect && isDelinable ) ||
									( mode_ == ShopStockItem.Mode.Decline_ItemConfirm && isDelinable ) ||
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemBuy ) ||
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemSell ) ||
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemQuantity ) ||
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemConfirm ) ||
									( mode_ == ShopStockItem.Mode.Bazaar_ItemOffer )
								)
								{
									int price = ( equip_ != null ) ? equip_.Price :
									            ( equipItemData != null ) ? equipItemData.Price : 0;
									price *= shopQuantityOrg;

									if( mode_ == ShopStockItem.Mode.Enhance_ItemQuantity )
									{
										price = (int)( price * 0.1f );
										if( price < 1 )
										{
											price = 1;
										}
									}
									else if( mode_ == ShopStockItem.Mode.Decline_ItemSelect ||
									         mode_ == ShopStockItem.Mode.Decline_ItemConfirm )
									{
										price = (int)( price * 0.5f );
										if( price < 1 )
										{
											price = 1;
										}
									}
									else if( mode_ == ShopStockItem.Mode.GoodsShop_ItemBuy )
									{
										price = (int)( price * itemMarkup_ );
										if( price < 1 )
										{
											price = 1;
										}
									}
									else if( mode_ == ShopStockItem.Mode.GoodsShop_ItemSell ||
									         mode_ == ShopStockItem.Mode.GoodsShop_ItemQuantity ||
									         mode_ == ShopStockItem.Mode.GoodsShop_ItemConfirm )
									{
										price = (int)( price * 0.5f );
										if( price < 1 )
										{
											price = 1;
										}
									}
									else if( mode_ == ShopStockItem.Mode.Bazaar_ItemOffer )
									{
										price = itemPrice_;
									}

									textObj = TextMng.GetTextObj( "MES_Shop_Item_Price" );
									parser_.SetPresetText( 0, price.ToString() );

									buf.Append( "<size=" );
									buf.Append( MSG_SIZE_M );
									buf.Append( ">" );
									buf.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );
									buf.Append( "</size>" );
								}

								if( buf.Length > 0 )
								{
									string str = buf.ToString();

									Vector2 strStartPos = font.GetStringDrawSize( str );

									// Drawn on row 2 at the right, or on row 3 in the four-row
									// offer layout, where row 2 holds the seller comment.
									font.DrawString(
										str,
										new Vector2(
											curMsgCanvasSize.x * 0.5f - strStartPos.x,
											curMsgCanvasSize.y * -0.5f + curMsgPitch.y * ( isFourRow ? 3.0f : 2.0f )
										),
										true
									);
								}


								// 限界突破可能
								buf.Length = 0;

								// Enhance_ItemSelect shows the max level on row 2 at the right,
								// the spot the price uses in other modes.
								if(
									( mode_ == ShopStockItem.Mode.Enhance_ItemSelect ) &&
									( isEnhancable )
								)
								{
									textObj = TextMng.GetTextObj( "MES_Shop_Item_Enhancable" );
									parser_.SetPresetText( 0, maxLevel.ToString() );

									buf.Append( "<size=" );
									buf.Append( MSG_SIZE_M );
									buf.Append( ">" );
									buf.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );
									buf.Append( "</size>" );
								}

								if( buf.Length > 0 )
								{
									string str = buf.ToString();

									Vector2 strStartPos = font.GetStringDrawSize( str );

									font.DrawString(
										str,
										new Vector2(
											curMsgCanvasSize.x * 0.5f - strStartPos.x,
											curMsgCanvasSize.y * -0.5f + curMsgPitch.y * 2.0f
										),
										true
									);
								}



								// 分解不可
								buf.Length = 0;

								// Decline rows with rarity below 2 show the undeclineable text
								// where the time and price would otherwise be.
								if(
									( mode_ == ShopStockItem.Mode.Decline_ItemSelect ||
									  mode_ == ShopStockItem.Mode.Decline_ItemConfirm )
								)
								{
									if( !isDelinable )
									{
										textObj = TextMng.GetTextObj( "MES_Shop_Item_Undeclineable" );

										buf.Append( "<size=" );
										buf.Append( MSG_SIZE_M );
										buf.Append( ">" );
										buf.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );
										buf.Append( "</size>" );
									}
								}

								if( buf.Length > 0 )
								{
									string str = buf.ToString();

									Vector2 strStartPos = font.GetStringDrawSize( str );

									font.DrawString(
										str,
										new Vector2(
											curMsgCanvasSize.x * 0.5f - strStartPos.x,
											curMsgCanvasSize.y * -0.5f + curMsgPitch.y * 2.0f
										),
										true
									);
								}

								// Offers add the seller comment and the offer duration on rows 2
								// and 3.
								if( mode_ == ShopStockItem.Mode.Bazaar_ItemOffer )
								{
									SetupMessageDisp_OfferProperty(
										font,
										curMsgCanvasSize,
										curMsgPitch,
										concernedPlayer
									);
								}
							}
							else if( ConsumableItemData.IsValidID( itemID_ ) )
							{
								// Consumables are looked up in static data only. A missing entry
								// gives rarity and price 0, while the name still comes from the
								// MES_ text for the id.
								ConsumableItemData consumableItemData = DataLoader.GetData< ConsumableItemData >( itemID_ );

								// アイテム名
								buf.Length = 0;

								textObj = TextMng.GetTextObj( "MES_" + itemID_ );

								buf.Append( "<size=" );
								buf.Append( MSG_SIZE_L );
								buf.Append( ">" );
								buf.Append( textObj.GetDispText( 0 ) );
								buf.Append( "</size>" );

								if( buf.Length > 0 )
								{
									// The name is drawn at the row-0 left corner without width
									// reduction.
									font.DrawString(
										buf.ToString(),
										curMsgCanvasSize * -0.5f,
										true
									);
								}


								// レアリティ
								int rarity = ( consumableItemData != null ) ? consumableItemData.Rarity : 0;

								buf.Length = 0;

								textObj = TextMng.GetTextObj( "MES_Shop_Item_Rarity" );

								buf.Append( "<size=" );
								buf.Append( MSG_SIZE_M );
								buf.Append( ">" );

								for( int l = 0; l < rarity; ++l )
								{
									buf.Append( textObj.GetDispText( 0 ) );
								}

								buf.Append( "</size>" );

								if( buf.Length > 0 )
								{
									string str = buf.ToString();

									Vector2 strStartPos = font.GetStringDrawSize( str );

									font.DrawString(
										str,
										new Vector2(
											curMsgCanvasSize.x * 0.5f - strStartPos.x,
											curMsgCanvasSize.y * -0.5f
										),
										true
									);
								}


								// 個数
								int shopQuantityOrg = itemQuantity_;
								// The quantity appears on row 1 at the left in the crafting,
								// goods-shop quantity and offer modes.
								int quantity = shopQuantityOrg;

								buf.Length = 0;

								if(
									( mode_ == ShopStockItem.Mode.Make_ItemQuantity ) ||
									( mode_ == ShopStockItem.Mode.Make_Progress ) ||
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemQuantity ) ||
									( mode_ == ShopStockItem.Mode.Bazaar_ItemOffer )
								)
								{
									textObj = TextMng.GetTextObj( "MES_Shop_Item_Quantity" );
									parser_.SetPresetText( 0, quantity.ToString() );

									buf.Append( "<size=" );
									buf.Append( MSG_SIZE_S );
									buf.Append( ">" );
									buf.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );
									buf.Append( "</size>" );
								}

								if( buf.Length > 0 )
								{
									font.DrawString(
										buf.ToString(),
										new Vector2(
											curMsgCanvasSize.x * -0.5f,
											curMsgCanvasSize.y * -0.5f + curMsgPitch.y
										),
										true
									);
								}


								// 必要時間
								quantity = rarity * 10 * shopQuantityOrg;

								// Consumable crafting time is in minutes: rarity × 10 × quantity,
								// so rarity 2 and quantity 3 gives 60.
								buf.Length = 0;

								if(
									( mode_ == ShopStockItem.Mode.Make_ItemSelect ) ||
									( mode_ == ShopStockItem.Mode.Make_ItemQuantity ) ||
									( mode_ == ShopStockItem.Mode.Enhance_ItemQuantity )
								)
								{
									textObj = TextMng.GetTextObj( "MES_Shop_Item_NecessaryTime_Minutes" );
									parser_.SetPresetText( 0, quantity.ToString() );

									buf.Append( "<size=" );
									buf.Append( MSG_SIZE_M );
									buf.Append( ">" );
									buf.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );
									buf.Append( "</size>" );
								}

								if( buf.Length > 0 )
								{
									string str = buf.ToString();

									Vector2 strStartPos = font.GetStringDrawSize( str );

									font.DrawString(
										str,
										new Vector2(
											curMsgCanvasSize.x * 0.25f - strStartPos.x,
											curMsgCanvasSize.y * -0.5f + curMsgPitch.y * 2.0f
										),
										true
									);
								}


								// 価格
								buf.Length = 0;

								if(
									( mode_ == ShopStockItem.Mode.Make_ItemSelect ) ||
									( mode_ == ShopStockItem.Mode.Make_ItemQuantity ) ||
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemBuy ) ||
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemSell ) ||
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemQuantity ) ||
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemConfirm ) ||
									( mode_ == ShopStockItem.Mode.Bazaar_ItemOffer )
								)
								{
									// Same pricing rules as for equipment, minus the enhance and
									// decline cases. With missing data the base is 0, which the
									// buy and sell modes raise to 1 and the other modes show as 0.
									int price = ( consumableItemData != null ) ? consumableItemData.Price * shopQuantityOrg : 0;

									if( mode_ == ShopStockItem.Mode.GoodsShop_ItemBuy )
									{
										price = (int)( price * itemMarkup_ );
										if( price < 1 )
										{
											price = 1;
										}
									}
									else if( mode_ == ShopStockItem.Mode.GoodsShop_ItemSell ||
									         mode_ == ShopStockItem.Mode.GoodsShop_ItemQuantity ||
									         mode_ == ShopStockItem.Mode.GoodsShop_ItemConfirm )
									{
										price = (int)( price * 0.5f );
										if( price < 1 )
										{
											price = 1;
										}
									}
									else if( mode_ == ShopStockItem.Mode.Bazaar_ItemOffer )
									{
										price = itemPrice_;
									}

									textObj = TextMng.GetTextObj( "MES_Shop_Item_Price" );
									parser_.SetPresetText( 0, price.ToString() );

									buf.Append( "<size=" );
									buf.Append( MSG_SIZE_M );
									buf.Append( ">" );
									buf.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );
									buf.Append( "</size>" );
								}

								if( buf.Length > 0 )
								{
									string str = buf.ToString();

									Vector2 strStartPos = font.GetStringDrawSize( str );

									font.DrawString(
										str,
										new Vector2(
											curMsgCanvasSize.x * 0.5f - strStartPos.x,
											curMsgCanvasSize.y * -0.5f + curMsgPitch.y * ( isFourRow ? 3.0f : 2.0f )
										),
										true
									);
								}


								// 所持数
								buf.Length = 0;

								if(
									( mode_ == ShopStockItem.Mode.Make_ItemRecipe ) ||
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemSell ) ||
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemQuantity ) ||
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemConfirm ) ||
									( mode_ == ShopStockItem.Mode.Party_ConsumableSelect ) ||
									( mode_ == ShopStockItem.Mode.Inventory )
								)
								{
									int possessNum = itemPossessNum_;

									textObj = TextMng.GetTextObj( "MES_Shop_Item_PossessNum" );
									parser_.SetPresetText( 0, possessNum.ToString() );

									buf.Append( "<size=" );
									buf.Append( MSG_SIZE_M );
									buf.Append( ">" );
									buf.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );
									buf.Append( "</size>" );
								}

								if( buf.Length > 0 )
								{
									string str = buf.ToString();

									Vector2 strStartPos = font.GetStringDrawSize( str );

									// In the sell-side goods modes the possessed count sits at the
									// quarter mark, so the price keeps the right end of row 2. In
									// the other modes it is right-aligned on row 2, where no price
									// is drawn.
									if(
										( mode_ == ShopStockItem.Mode.GoodsShop_ItemSell ) ||
										( mode_ == ShopStockItem.Mode.GoodsShop_ItemQuantity ) ||
										( mode_ == ShopStockItem.Mode.GoodsShop_ItemConfirm )
									)
									{
										font.DrawString(
											str,
											new Vector2(
												curMsgCanvasSize.x * 0.25f - strStartPos.x,
												curMsgCanvasSize.y * -0.5f + curMsgPitch.y * 2.0f
											),
											true
										);
									}
									else
									{
										font.DrawString(
											str,
											new Vector2(
												curMsgCanvasSize.x * 0.5f - strStartPos.x,
												curMsgCanvasSize.y * -0.5f + curMsgPitch.y * 2.0f
											),
											true
										);
									}
								}

								if( mode_ == ShopStockItem.Mode.Bazaar_ItemOffer )
								{
									SetupMessageDisp_OfferProperty(
										font,
										curMsgCanvasSize,
										curMsgPitch,
										concernedPlayer
									);
								}
							}
							else if( IngredientItemData.IsValidID( itemID_ ) )
							{
								// Ingredients follow the consumable layout without a crafting
								// time. In Make_ItemRecipe, row 1 shows the amount required
								// instead of a quantity.
								IngredientItemData ingredientItemData = DataLoader.GetData< IngredientItemData >( itemID_ );

								// アイテム名
								buf.Length = 0;

								textObj = TextMng.GetTextObj( "MES_" + itemID_ );

								buf.Append( "<size=" );
								buf.Append( MSG_SIZE_L );
								buf.Append( ">" );
								buf.Append( textObj.GetDispText( 0 ) );
								buf.Append( "</size>" );

								if( buf.Length > 0 )
								{
									font.DrawString(
										buf.ToString(),
										curMsgCanvasSize * -0.5f,
										true
									);
								}


								// レアリティ
								int rarity = ( ingredientItemData != null ) ? ingredientItemData.Rarity : 0;

								buf.Length = 0;

								textObj = TextMng.GetTextObj( "MES_Shop_Item_Rarity" );

								buf.Append( "<size=" );
								buf.Append( MSG_SIZE_M );
								buf.Append( ">" );

								for( int l = 0; l < rarity; ++l )
								{
									buf.Append( textObj.GetDispText( 0 ) );
								}

								buf.Append( "</size>" );

								if( buf.Length > 0 )
								{
									string str = buf.ToString();

									Vector2 strStartPos = font.GetStringDrawSize( str );

									font.DrawString(
										str,
										new Vector2(
											curMsgCanvasSize.x * 0.5f - strStartPos.x,
											curMsgCanvasSize.y * -0.5f
										),
										true
									);
								}


								// 個数
								int quantity = itemQuantity_;

								buf.Length = 0;

								if(
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemQuantity ) ||
									( mode_ == ShopStockItem.Mode.Bazaar_ItemOffer )
								)
								{
									textObj = TextMng.GetTextObj( "MES_Shop_Item_Quantity" );
									parser_.SetPresetText( 0, quantity.ToString() );

									buf.Append( "<size=" );
									buf.Append( MSG_SIZE_S );
									buf.Append( ">" );
									buf.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );
									buf.Append( "</size>" );
								}

								if( buf.Length > 0 )
								{
									font.DrawString(
										buf.ToString(),
										new Vector2(
											curMsgCanvasSize.x * -0.5f,
											curMsgCanvasSize.y * -0.5f + curMsgPitch.y
										),
										true
									);
								}


								// 必要数
								buf.Length = 0;

								// The required amount is the per-unit need times the quantity: 4
								// per unit for 3 units shows 12. It shares row 1 left with the
								// quantity text, which only other modes draw.
								if( mode_ == ShopStockItem.Mode.Make_ItemRecipe )
								{
									int necessaryNum = itemNecessaryNum_ * quantity;

									textObj = TextMng.GetTextObj( "MES_Shop_Item_NecessaryNum" );
									parser_.SetPresetText( 0, necessaryNum.ToString() );

									buf.Append( "<size=" );
									buf.Append( MSG_SIZE_S );
									buf.Append( ">" );
									buf.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );
									buf.Append( "</size>" );
								}

								if( buf.Length > 0 )
								{
									font.DrawString(
										buf.ToString(),
										new Vector2(
											curMsgCanvasSize.x * -0.5f,
											curMsgCanvasSize.y * -0.5f + curMsgPitch.y
										),
										true
									);
								}


								// 価格
								buf.Length = 0;

								if(
									( mode_ == ShopStockItem.Mode.Make_ItemSelect ) ||
									( mode_ == ShopStockItem.Mode.Make_ItemQuantity ) ||
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemBuy ) ||
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemSell ) ||
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemQuantity ) ||
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemConfirm ) ||
									( mode_ == ShopStockItem.Mode.Bazaar_ItemOffer )
								)
								{
									// The base is the unit price times the quantity, with the same
									// mode rules as for consumables.
									int price = ( ingredientItemData != null ) ? ingredientItemData.Price * quantity : 0;

									if( mode_ == ShopStockItem.Mode.GoodsShop_ItemBuy )
									{
										price = (int)( price * itemMarkup_ );
										if( price < 1 )
										{
											price = 1;
										}
									}
									else if( mode_ == ShopStockItem.Mode.GoodsShop_ItemSell ||
									         mode_ == ShopStockItem.Mode.GoodsShop_ItemQuantity ||
									         mode_ == ShopStockItem.Mode.GoodsShop_ItemConfirm )
									{
										price = (int)( price * 0.5f );
										if( price < 1 )
										{
											price = 1;
										}
									}
									else if( mode_ == ShopStockItem.Mode.Bazaar_ItemOffer )
									{
										price = itemPrice_;
									}

									textObj = TextMng.GetTextObj( "MES_Shop_Item_Price" );
									parser_.SetPresetText( 0, price.ToString() );

									buf.Append( "<size=" );
									buf.Append( MSG_SIZE_M );
									buf.Append( ">" );
									buf.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );
									buf.Append( "</size>" );
								}

								if( buf.Length > 0 )
								{
									string str = buf.ToString();

									Vector2 strStartPos = font.GetStringDrawSize( str );

									font.DrawString(
										str,
										new Vector2(
											curMsgCanvasSize.x * 0.5f - strStartPos.x,
											curMsgCanvasSize.y * -0.5f + curMsgPitch.y * ( isFourRow ? 3.0f : 2.0f )
										),
										true
									);
								}


								// 所持数
								buf.Length = 0;

								if(
									( mode_ == ShopStockItem.Mode.Make_ItemRecipe ) ||
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemSell ) ||
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemQuantity ) ||
									( mode_ == ShopStockItem.Mode.GoodsShop_ItemConfirm ) ||
									( mode_ == ShopStockItem.Mode.Inventory )
								)
								{
									int possessNum = itemPossessNum_;

									textObj = TextMng.GetTextObj( "MES_Shop_Item_PossessNum" );
									parser_.SetPresetText( 0, possessNum.ToString() );

									buf.Append( "<size=" );
									buf.Append( MSG_SIZE_M );
									buf.Append( ">" );
									buf.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );
									buf.Append( "</size>" );
								}

								if( buf.Length > 0 )
								{
									string str = buf.ToString();

									Vector2 strStartPos = font.GetStringDrawSize( str );

									if(
										( mode_ == ShopStockItem.Mode.GoodsShop_ItemSell ) ||
										( mode_ == ShopStockItem.Mode.GoodsShop_ItemQuantity ) ||
										( mode_ == ShopStockItem.Mode.GoodsShop_ItemConfirm )
									)
									{
										font.DrawString(
											str,
											new Vector2(
												curMsgCanvasSize.x * 0.25f - strStartPos.x,
												curMsgCanvasSize.y * -0.5f + curMsgPitch.y * 2.0f
											),
											true
										);
									}
									else
									{
										font.DrawString(
											str,
											new Vector2(
												curMsgCanvasSize.x * 0.5f - strStartPos.x,
												curMsgCanvasSize.y * -0.5f + curMsgPitch.y * 2.0f
											),
											true
										);
									}
								}

								if( mode_ == ShopStockItem.Mode.Bazaar_ItemOffer )
								{
									SetupMessageDisp_OfferProperty(
										font,
										curMsgCanvasSize,
										curMsgPitch,
										concernedPlayer
									);
								}
							}
							else if( IsItemIDSpecial() )
							{
								// Each of the two fixed ids maps to its own text, centred on the
								// full-width canvas.
								if( itemID_ == "item_Unspecified_1" )
								{
									textObj = TextMng.GetTextObj( "MES_Shop_Item_Synthesis_Unspecified_1" );
									buf.Append( textObj.GetDispText( 0 ) );
								}
								else if( itemID_ == "item_Unspecified_2" )
								{
									textObj = TextMng.GetTextObj( "MES_Shop_Item_Synthesis_Unspecified_2" );
									buf.Append( textObj.GetDispText( 0 ) );
								}

								if( buf.Length > 0 )
								{
									string str = buf.ToString();

									Vector2 strStartPos = font.GetStringDrawSize( str );

									font.DrawString(
										str,
										strStartPos * -0.5f,
										true
									);
								}
							}
						}
						else
						{
							// Empty slots show a prompt centred on the canvas. Bazaar_ItemOffer
							// shows its add prompt only while the extra button is not in use, and
							// other modes draw nothing.
							buf.Length = 0;

							if(
								( mode_ == ShopStockItem.Mode.Synthesis_ItemSelect ) ||
								( mode_ == ShopStockItem.Mode.Party_ConsumableSelect )
							)
							{
								textObj = TextMng.GetTextObj( "MES_Shop_Item_Deselect" );
								buf.Append( textObj.GetDispText( 0 ) );
							}
							else if( mode_ == ShopStockItem.Mode.Bazaar_ItemOffer )
							{
								if( !isButtonUse_ )
								{
									textObj = TextMng.GetTextObj( "MES_Shop_Item_AddOffer" );
									buf.Append( textObj.GetDispText( 0 ) );
								}
							}
							else if( mode_ == ShopStockItem.Mode.Party_Consumable )
							{
								textObj = TextMng.GetTextObj( "MES_Shop_Item_AddConsumable" );
								buf.Append( textObj.GetDispText( 0 ) );
							}
							else if( mode_ == ShopStockItem.Mode.Player_EquipChange )
							{
								textObj = TextMng.GetTextObj( "MES_Shop_Item_Disarm" );
								buf.Append( textObj.GetDispText( 0 ) );
							}

							if( buf.Length > 0 )
							{
								string str = buf.ToString();

								Vector2 strStartPos = font.GetStringDrawSize( str );

								font.DrawString(
									str,
									strStartPos * -0.5f,
									true
								);
							}
						}

						// Records exactly the inputs compared above, so the next Update can skip
						// drawing when none of them changed.
						msgMode_ = mode_;
						msgItemID_ = itemID_;
						msgItemNecessaryNum_ = itemNecessaryNum_;
						msgItemPossessNum_ = itemPossessNum_;
						msgItemQuantity_ = itemQuantity_;
						msgItemPrice_ = itemPrice_;
						msgItemMarkup_ = itemMarkup_;
						msgEquip_ = equip_;
						msgIsEquipped_ = isEquipped_;
						msgEquipSlot_ = equipSlot_;
						msgConcernedPlayer_ = concernedPlayer;
						msgIsButtonUse_ = isButtonUse_;
						msgCanvasSize_ = curMsgCanvasSize;
					}
				}
				break;

				// Picker and filter rows: itemID_ selects a localized label, and itemKey_
				// optionally adds a value on the right. They redraw only on a change of mode, id,
				// key or canvas size, or on a refresh.
				case ShopStockItem.Mode.Bazaar_ItemSortOrder:
				case ShopStockItem.Mode.Bazaar_ItemSortOrder_EquipLevel:
				case ShopStockItem.Mode.Bazaar_ItemFilter:
				case ShopStockItem.Mode.Bazaar_ItemFilter_EquipItemType:
				case ShopStockItem.Mode.Bazaar_ItemFilter_Essence:
				case ShopStockItem.Mode.Bazaar_ItemFilter_Skill:
				case ShopStockItem.Mode.Bazaar_ItemFilter_EquipLevel:
				case ShopStockItem.Mode.Bazaar_ItemFilter_Resist:
				case ShopStockItem.Mode.Bazaar_ItemFilter_SkillElement:
				{
					if(
						( isRefresh_ ) ||
						( mode_ != msgMode_ ) ||
						( itemID_ != msgItemID_ ) ||
						( itemKey_ != msgItemKey_ ) ||
						( !curMsgCanvasSize.Equals( msgCanvasSize_ ) )
					)
					{
						System.Text.StringBuilder buf = new System.Text.StringBuilder();
						TextObj textObj;

						solritor.Font font = msgCtrl.GetMessage().GetFont();
						font.ClearDraw();

						if( !string.IsNullOrEmpty( itemID_ ) )
						{
							buf.Length = 0;

							// The text key prefix depends on the mode. Bazaar_ItemFilter has no
							// case of its own and goes through default, using the sort-key prefix
							// like Bazaar_ItemSortOrder; the default case also keeps textObj
							// definitely assigned.
							switch( mode_ )
							{
								case ShopStockItem.Mode.Bazaar_ItemSortOrder:
								default:
								{
									textObj = TextMng.GetTextObj( "MES_Bazaar_SortKey_" + itemID_ );
								}
								break;

								case ShopStockItem.Mode.Bazaar_ItemSortOrder_EquipLevel:
								case ShopStockItem.Mode.Bazaar_ItemFilter_EquipLevel:
								{
									textObj = TextMng.GetTextObj( "MES_Job_" + itemID_ );
								}
								break;

								case ShopStockItem.Mode.Bazaar_ItemFilter_EquipItemType:
								{
									textObj = TextMng.GetTextObj( "MES_EquipItemType_" + itemID_ );
								}
								break;

								case ShopStockItem.Mode.Bazaar_ItemFilter_Essence:
								{
									textObj = TextMng.GetTextObj( "MES_Essence_" + itemID_ );
								}
								break;

								case ShopStockItem.Mode.Bazaar_ItemFilter_Skill:
								{
									textObj = TextMng.GetTextObj( "MES_" + itemID_ );
								}
								break;

								case ShopStockItem.Mode.Bazaar_ItemFilter_Resist:
								{
									textObj = TextMng.GetTextObj( "MES_Shop_Item_Filter_" + itemID_ );
								}
								break;

								case ShopStockItem.Mode.Bazaar_ItemFilter_SkillElement:
								{
									textObj = TextMng.GetTextObj( "MES_Resist_" + itemID_ );
								}
								break;
							}

							buf.Append( textObj.GetDispText( 0 ) );

							if( buf.Length > 0 )
							{
								string str = buf.ToString();

								Vector2 strStartPos = font.GetStringDrawSize( str );

								font.DrawString(
									str,
									strStartPos * -0.5f,
									true
								);
							}


							buf.Length = 0;

							// Only the plain filter, the equip-level filter and the resist filter
							// show itemKey_, as given, right-aligned at 0.4 of the canvas width
							// and vertically centred.
							if(
								( mode_ == ShopStockItem.Mode.Bazaar_ItemFilter ) ||
								( mode_ == ShopStockItem.Mode.Bazaar_ItemFilter_EquipLevel ) ||
								( mode_ == ShopStockItem.Mode.Bazaar_ItemFilter_Resist )
							)
							{
								if( !string.IsNullOrEmpty( itemKey_ ) )
								{
									buf.Append( itemKey_ );
								}
							}

							if( buf.Length > 0 )
							{
								string str = buf.ToString();

								Vector2 strStartPos = font.GetStringDrawSize( str );

								font.DrawString(
									str,
									new Vector2(
										curMsgCanvasSize.x * 0.4f - strStartPos.x,
										strStartPos.y * -0.5f
									),
									true
								);
							}
						}
						else
						{
							buf.Length = 0;

							// With no id, only the skill-element filter shows a deselect entry.
							if( mode_ == ShopStockItem.Mode.Bazaar_ItemFilter_SkillElement )
							{
								textObj = TextMng.GetTextObj( "MES_Shop_Item_Filter_Deselect" );
								buf.Append( textObj.GetDispText( 0 ) );
							}

							if( buf.Length > 0 )
							{
								string str = buf.ToString();

								Vector2 strStartPos = font.GetStringDrawSize( str );

								font.DrawString(
									str,
									strStartPos * -0.5f,
									true
								);
							}
						}

						msgMode_ = mode_;
						msgItemID_ = itemID_;
						msgItemKey_ = itemKey_;
						msgCanvasSize_ = curMsgCanvasSize;
					}
				}
				break;


				case ShopStockItem.Mode.Bank_GoldQuantity:
				{
					// Bank rows draw the product name and price strings that the billing service
					// returns for itemID_, appended exactly as returned.
					if(
						( isRefresh_ ) ||
						( mode_ != msgMode_ ) ||
						( itemID_ != msgItemID_ ) ||
						( !curMsgCanvasSize.Equals( msgCanvasSize_ ) )
					)
					{
						System.Text.StringBuilder buf = new System.Text.StringBuilder();

						solritor.Font font = msgCtrl.GetMessage().GetFont();
						font.ClearDraw();

						if( !string.IsNullOrEmpty( itemID_ ) )
						{
							buf.Length = 0;



							buf.Append( BillingServiceLocator.GetService().GetProductName( itemID_ ) );

							if( buf.Length > 0 )
							{
								font.DrawString(
									buf.ToString(),
									curMsgCanvasSize * -0.5f,
									true
								);
							}

							buf.Length = 0;



							buf.Append( BillingServiceLocator.GetService().GetProductPrice( itemID_ ) );

							if( buf.Length > 0 )
							{
								string str = buf.ToString();

								Vector2 strStartPos = font.GetStringDrawSize( str );

								font.DrawString(
									str,
									new Vector2(
										curMsgCanvasSize.x * 0.5f - strStartPos.x,
										curMsgCanvasSize.y * -0.5f + curMsgPitch.y * 2.0f
									),
									true
								);
							}
						}

						msgMode_ = mode_;
						msgItemID_ = itemID_;
						msgCanvasSize_ = curMsgCanvasSize;
					}
				}
				break;


				// Quest rows load the quest by itemID_. When GetData returns null, nothing is
				// drawn after ClearDraw.
				case ShopStockItem.Mode.Guild_QuestSelect:
				{
					if(
						( isRefresh_ ) ||
						( mode_ != msgMode_ ) ||
						( itemID_ != msgItemID_ ) ||
						( !curMsgCanvasSize.Equals( msgCanvasSize_ ) )
					)
					{
						System.Text.StringBuilder buf = new System.Text.StringBuilder();

						solritor.Font font = msgCtrl.GetMessage().GetFont();
						font.ClearDraw();

						if( !string.IsNullOrEmpty( itemID_ ) )
						{
							Vector2 strStartPos;

							QuestData quest = DataLoader.GetData< QuestData >( itemID_ );
							if( quest != null )
							{
								buf.Length = 0;

								buf.Append( "<size=" );
								buf.Append( MSG_SIZE_2L );
								buf.Append( ">" );
								buf.Append( quest.GetTitleDispString() );
								buf.Append( "</size>" );

								if( buf.Length > 0 )
								{
									string str = buf.ToString();

									strStartPos = font.GetStringDrawSize( str );
									str = TimelineDataHelper.GetSizeReducedString( str, strStartPos.x, curMsgCanvasSize.x );

									// The title and reward lines sit at 0.1875 and 1.8125 pitches
									// from -height/2, which is 7.5 and 72.5 units with the 40-unit
									// pitch.
									font.DrawString(
										str,
										new Vector2(
											curMsgCanvasSize.x * -0.5f,
											curMsgCanvasSize.y * -0.5f + curMsgPitch.y * 0.1875f
										),
										true
									);
								}

								buf.Length = 0;

								buf.Append( "<size=" );
								buf.Append( MSG_SIZE_M );
								buf.Append( ">" );

								buf.Append( TextMng.GetTextObj( "MES_Shop_Item_Quest_Reward" ).GetDispText( 0 ) );

								// A reward item is named, with a count only when the count is more
								// than 1. Without a reward item, RewardQuantity is shown through
								// the price text.
								if( !string.IsNullOrEmpty( quest.RewardItem ) )
								{
									buf.Append( EquipmentData.GetDispName( quest.RewardItem, false ) );

									if( quest.RewardQuantity > 1 )
									{
										buf.Append( " " );

										parser_.SetPresetText( 0, quest.RewardQuantity.ToString() );
										buf.Append( parser_.ParseText( TextMng.GetTextObj( "MES_Shop_Item_RewardNum" ).GetDispText( 0 ) ) );
									}
								}
								else
								{
									parser_.SetPresetText( 0, quest.RewardQuantity.ToString() );
									buf.Append( parser_.ParseText( TextMng.GetTextObj( "MES_Shop_Item_Price" ).GetDispText( 0 ) ) );
								}

								buf.Append( "</size>" );

								if( buf.Length > 0 )
								{
									font.DrawString(
										buf.ToString(),
										new Vector2(
											curMsgCanvasSize.x * -0.5f,
											curMsgCanvasSize.y * -0.5f + curMsgPitch.y * 1.8125f
										),
										true
									);
								}
							}
						}

						msgMode_ = mode_;
						msgItemID_ = itemID_;
						msgCanvasSize_ = curMsgCanvasSize;
					}
				}
				break;


				case ShopStockItem.Mode.Church_JobSelect:
				{
					// Job selection shows the job name with itemQuantity_ as its level through the
					// job-and-level text, centred. Only job, level, mode and canvas size are
					// compared.
					if(
						( isRefresh_ ) ||
						( mode_ != msgMode_ ) ||
						( job_ != msgJob_ ) ||
						( itemQuantity_ != msgItemQuantity_ ) ||
						( !curMsgCanvasSize.Equals( msgCanvasSize_ ) )
					)
					{
						System.Text.StringBuilder buf = new System.Text.StringBuilder();
						TextObj textObj;

						solritor.Font font = msgCtrl.GetMessage().GetFont();
						font.ClearDraw();

						textObj = TextMng.GetTextObj( "MES_Prop_JobAndLevel" );
						parser_.SetPresetText( 0, TextMng.GetTextObj( "MES_Job_" + job_.ToString() ).GetDispText( 0 ) );
						parser_.SetPresetText( 1, itemQuantity_.ToString() );
						buf.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );

						if( buf.Length > 0 )
						{
							string str = buf.ToString();

							Vector2 strStartPos = font.GetStringDrawSize( str );

							font.DrawString(
								str,
								strStartPos * -0.5f,
								true
							);
						}

						msgMode_ = mode_;
						msgJob_ = job_;
						msgItemQuantity_ = itemQuantity_;
						msgCanvasSize_ = curMsgCanvasSize;
					}
				}
				break;


				case ShopStockItem.Mode.Dungeon_FloorSelect:
				{
					if(
						( isRefresh_ ) ||
						( mode_ != msgMode_ ) ||
						( itemID_ != msgItemID_ ) ||
						( itemKey_ != msgItemKey_ ) ||
						( itemQuantity_ != msgItemQuantity_ ) ||
						( !curMsgCanvasSize.Equals( msgCanvasSize_ ) )
					)
					{
						System.Text.StringBuilder buf = new System.Text.StringBuilder();

						solritor.Font font = msgCtrl.GetMessage().GetFont();
						font.ClearDraw();

						buf.Length = 0;

						// An itemQuantity_ of 0 or less shows the no-autopilot text; otherwise the
						// floor text shows the number.
						if( itemQuantity_ <= 0 )
						{
							buf.Append( TextMng.GetTextObj( "MES_Shop_Item_Floor_NoAutoPilot" ).GetDispText( 0 ) );
						}
						else
						{
							parser_.SetPresetText( 0, itemQuantity_.ToString() );
							buf.Append( parser_.ParseText( TextMng.GetTextObj( "MES_Shop_Item_Floor" ).GetDispText( 0 ) ) );
						}

						if( buf.Length > 0 )
						{
							string str = buf.ToString();

							Vector2 strStartPos = font.GetStringDrawSize( str );

							// With an itemID_, the floor text is limited to a quarter of the width
							// and starts at -0.25 × width, leaving room on the right for the time
							// text. Without one, it may use half the width and is centred. Both
							// versions are vertically centred by their own height.
							if( !string.IsNullOrEmpty( itemID_ ) )
							{
								str = TimelineDataHelper.GetSizeReducedString(
									str,
									strStartPos.x,
									curMsgCanvasSize.x * 0.25f
								);

								strStartPos = font.GetStringDrawSize( str );

								font.DrawString(
									str,
									new Vector2(
										curMsgCanvasSize.x * -0.25f,
										strStartPos.y * -0.5f
									),
									true
								);
							}
							else
							{
								str = TimelineDataHelper.GetSizeReducedString(
									str,
									strStartPos.x,
									curMsgCanvasSize.x * 0.5f
								);

								strStartPos = font.GetStringDrawSize( str );

								font.DrawString(
									str,
									new Vector2(
										strStartPos.x * -0.5f,
										strStartPos.y * -0.5f
									),
									true
								);
							}
						}


						// The auto-battle time needs both itemID_ and itemKey_. itemKey_ fills its
						// placeholder as given, and the text ends at 0.275 × width.
						if( !string.IsNullOrEmpty( itemID_ ) &&
						    !string.IsNullOrEmpty( itemKey_ ) )
						{
							buf.Length = 0;

							parser_.SetPresetText( 0, itemKey_ );

							buf.Append( parser_.ParseText( TextMng.GetTextObj( "MES_Shop_Item_NecessaryTime_AutoBattle_Minutes" ).GetDispText( 0 ) ) );

							if( buf.Length > 0 )
							{
								string str = buf.ToString();

								Vector2 strStartPos = font.GetStringDrawSize( str );

								str = TimelineDataHelper.GetSizeReducedString(
									str,
									strStartPos.x,
									curMsgCanvasSize.x * 0.275f
								);

								strStartPos = font.GetStringDrawSize( str );

								font.DrawString(
									str,
									new Vector2(
										curMsgCanvasSize.x * 0.275f + strStartPos.x * -1.0f,
										strStartPos.y * -0.5f
									),
									true
								);
							}
						}

						msgMode_ = mode_;
						msgItemID_ = itemID_;
						msgItemKey_ = itemKey_;
						msgItemQuantity_ = itemQuantity_;
						msgCanvasSize_ = curMsgCanvasSize;
					}
				}
				break;


				case ShopStockItem.Mode.Party_Player:
				{
					// Recomputes the player's total battle power before the comparison, so stat
					// changes cause a redraw even when the same PlayerData is shown.
					if( player_ != null )
					{
						player_.SetupTotalBattlePower();
					}

					if(
						( isRefresh_ ) ||
						( mode_ != msgMode_ ) ||
						( player_ != msgPlayer_ ) ||
						( player_ != null && !player_.GetTotalBattlePower().IsEqual( msgPower_ ) ) ||
						( !curMsgCanvasSize.Equals( msgCanvasSize_ ) )
					)
					{
						System.Text.StringBuilder buf = new System.Text.StringBuilder();
						TextObj textObj;

						solritor.Font font = msgCtrl.GetMessage().GetFont();
						font.ClearDraw();

						Vector2 strStartPos;
						BattlePower curPower = new BattlePower();

						if( player_ != null )
						{
							// copyPower sums base, friendship and equipment power. Each shown stat
							// is the total, marked up in green or down in red when it differs from
							// that sum; total Attack 130 against a sum of 120 shows 130 with the
							// up mark.
							BattlePower copyPower = new BattlePower();
							copyPower.CopyFrom( player_.GetBaseBattlePower() );
							copyPower.Add( player_.GetFriendshipBattlePower() );
							copyPower.Add( player_.GetEquipBattlePower() );

							curPower.CopyFrom( player_.GetTotalBattlePower() );

							font.DrawString(
								player_.Name,
								curMsgCanvasSize * -0.5f,
								true
							);


							buf.Length = 0;

							// Current HP is clamped at 0 and shown over max HP, right-aligned on
							// row 0 opposite the name.
							buf.Append( Mathf.Max( player_.GetTotalBattlePower().Hp, 0 ) );
							buf.Append( "/" );
							buf.Append( GetParamWithUpDownString( curPower.MaxHp, copyPower.MaxHp ) );

							if( buf.Length > 0 )
							{
								string str = buf.ToString();

								strStartPos = font.GetStringDrawSize( str );

								font.DrawString(
									str,
									new Vector2(
										curMsgCanvasSize.x * 0.5f - strStartPos.x,
										curMsgCanvasSize.y * -0.5f
									),
									true
								);
							}


							buf.Length = 0;

							textObj = TextMng.GetTextObj( "MES_Prop_JobAndLevel" );
							parser_.SetPresetText( 0, TextMng.GetTextObj( "MES_Job_" + player_.Job.ToString() ).GetDispText( 0 ) );
							parser_.SetPresetText( 1, player_.GetCurrentJobLevel().ToString() );
							buf.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );

							if( buf.Length > 0 )
							{
								string str = buf.ToString();

								strStartPos = font.GetStringDrawSize( str );

								font.DrawString(
									str,
									new Vector2(
										curMsgCanvasSize.x * -0.5f,
										curMsgCanvasSize.y * -0.5f + curMsgPitch.y
									),
									true
								);
							}


							buf.Length = 0;

							textObj = TextMng.GetTextObj( "MES_Prop_Attack_S" );
							buf.Append( textObj.GetDispText( 0 ) );
							buf.Append( ":" );
							buf.Append( GetParamWithUpDownString( curPower.Attack, copyPower.Attack ) );
							buf.Append( " " );

							textObj = TextMng.GetTextObj( "MES_Prop_Defense_S" );
							buf.Append( textObj.GetDispText( 0 ) );
							buf.Append( ":" );
							buf.Append( GetParamWithUpDownString( curPower.Defense, copyPower.Defense ) );
							buf.Append( " " );

							textObj = TextMng.GetTextObj( "MES_Prop_Magic_S" );
							buf.Append( textObj.GetDispText( 0 ) );
							buf.Append( ":" );
							buf.Append( GetParamWithUpDownString( curPower.Magic, copyPower.Magic ) );
							buf.Append( " " );

							textObj = TextMng.GetTextObj( "MES_Prop_Agility_S" );
							buf.Append( textObj.GetDispText( 0 ) );
							buf.Append( ":" );
							buf.Append( GetParamWithUpDownString( curPower.Agility, copyPower.Agility ) );

							if( buf.Length > 0 )
							{
								font.DrawString(
									buf.ToString(),
									new Vector2(
										curMsgCanvasSize.x * -0.5f,
										curMsgCanvasSize.y * -0.5f + curMsgPitch.y * 2.0f
									),
									true
								);
							}
						}

						// msgPower_ keeps a copy of the drawn power and is left unchanged when no
						// player is set.
						msgMode_ = mode_;
						msgPlayer_ = player_;
						if( player_ != null )
						{
							msgPower_.CopyFrom( curPower );
						}
						msgCanvasSize_ = curMsgCanvasSize;
					}
				}
				break;


				case ShopStockItem.Mode.Enemy_Encyclopedia:
				{
					if(
						( isRefresh_ ) ||
						( mode_ != msgMode_ ) ||
						( itemID_ != msgItemID_ ) ||
						( !curMsgCanvasSize.Equals( msgCanvasSize_ ) )
					)
					{
						System.Text.StringBuilder buf = new System.Text.StringBuilder();
						TextObj textObj;

						solritor.Font font = msgCtrl.GetMessage().GetFont();
						font.ClearDraw();

						Vector2 strStartPos;
						// Enemy rows take the name from EnemyData by id, and HP and stats from
						// MonsterData. Without monster data, only the name is drawn.
						MonsterData monsterData = DataLoader.GetData< MonsterData >( itemID_ );

						if( !string.IsNullOrEmpty( itemID_ ) )
						{
							buf.Length = 0;

							buf.Append( EnemyData.GetDispName( itemID_, false ) );

							if( buf.Length > 0 )
							{
								string str = buf.ToString();

								font.DrawString(
									str,
									curMsgCanvasSize * -0.5f,
									true
								);
							}
						}

						if( monsterData != null )
						{
							buf.Length = 0;

							buf.Append( monsterData.HP );
							buf.Append( "/" );
							buf.Append( monsterData.MaxHP );

							if( buf.Length > 0 )
							{
								string str = buf.ToString();

								strStartPos = font.GetStringDrawSize( str );

								font.DrawString(
									str,
									new Vector2(
										curMsgCanvasSize.x * 0.5f - strStartPos.x,
										curMsgCanvasSize.y * -0.5f
									),
									true
								);
							}


							buf.Length = 0;

							textObj = TextMng.GetTextObj( "MES_Prop_Attack_S" );
							buf.Append( textObj.GetDispText( 0 ) );
							buf.Append( ":" );
							buf.Append( monsterData.Attack );
							buf.Append( " " );

							textObj = TextMng.GetTextObj( "MES_Prop_Defense_S" );
							buf.Append( textObj.GetDispText( 0 ) );
							buf.Append( ":" );
							buf.Append( monsterData.Defense );
							buf.Append( " " );

							textObj = TextMng.GetTextObj( "MES_Prop_Magic_S" );
							buf.Append( textObj.GetDispText( 0 ) );
							buf.Append( ":" );
							buf.Append( monsterData.Magic );
							buf.Append( " " );

							textObj = TextMng.GetTextObj( "MES_Prop_Agility_S" );
							buf.Append( textObj.GetDispText( 0 ) );
							buf.Append( ":" );
							buf.Append( monsterData.Speed );

							if( buf.Length > 0 )
							{
								font.DrawString(
									buf.ToString(),
									new Vector2(
										curMsgCanvasSize.x * -0.5f,
										curMsgCanvasSize.y * -0.5f + curMsgPitch.y * 1.0f
									),
									true
								);
							}
						}

						msgMode_ = mode_;
						msgItemID_ = itemID_;
						msgCanvasSize_ = curMsgCanvasSize;
					}
				}
				break;


				case ShopStockItem.Mode.Timeline:
				{
					if(
						( isRefresh_ ) ||
						( mode_ != msgMode_ ) ||
						( player_ != msgPlayer_ ) ||
						( timeline_ != msgTimeline_ ) ||
						( isButtonUse_ != msgIsButtonUse_ ) ||
						( !curMsgCanvasSize.Equals( msgCanvasSize_ ) )
					)
					{
						System.Text.StringBuilder buf = new System.Text.StringBuilder();
						TextObj textObj;

						solritor.Font font = msgCtrl.GetMessage().GetFont();
						font.ClearDraw();

						Vector2 strStartPos;

						// Timeline rows with both a player and an entry show three things: the
						// name, at most 70% of the width; the small-size date, right-aligned and
						// at most 28%; and the event text on row 1 at full width. Otherwise the
						// follow prompt is shown centred, unless the extra button is in use.
						if( ( player_ != null ) &&
						    ( timeline_ != null ) )
						{
							if( !string.IsNullOrEmpty( player_.Name ) )
							{
								strStartPos = font.GetStringDrawSize( player_.Name );

								string name = TimelineDataHelper.GetSizeReducedString(
									player_.Name,
									strStartPos.x,
									curMsgCanvasSize.x * 0.7f
								);

								strStartPos = font.GetStringDrawSize( name );

								font.DrawString(
									name,
									curMsgCanvasSize * -0.5f,
									true
								);
							}


							buf.Length = 0;

							buf.Append( "<size=" );
							buf.Append( MSG_SIZE_S );
							buf.Append( ">" );
							buf.Append( TimelineDataHelper.GetDateTimeDispString( timeline_.Date ) );
							buf.Append( "</size>" );

							if( buf.Length > 0 )
							{
								string str = buf.ToString();

								strStartPos = font.GetStringDrawSize( str );

								str = TimelineDataHelper.GetSizeReducedString(
									str,
									strStartPos.x,
									curMsgCanvasSize.x * 0.28f
								);

								strStartPos = font.GetStringDrawSize( str );

								// The date is right-aligned and offset by -0.2 × its own height
								// from -height/2.
								font.DrawString(
									str,
									new Vector2(
										curMsgCanvasSize.x * 0.5f - strStartPos.x,
										curMsgCanvasSize.y * -0.5f + strStartPos.y * -0.2f
									),
									true
								);
							}


							buf.Length = 0;

							buf.Append( TimelineDataHelper.GetEventDispString( timeline_ ) );

							if( buf.Length > 0 )
							{
								string str = buf.ToString();

								strStartPos = font.GetStringDrawSize( str );

								str = TimelineDataHelper.GetSizeReducedString(
									str,
									strStartPos.x,
									curMsgCanvasSize.x * 1.0f
								);

								strStartPos = font.GetStringDrawSize( str );

								font.DrawString(
									str,
									curMsgCanvasSize * -0.5f + new Vector2( 0.0f, curMsgPitch.y ),
									true
								);
							}
						}
						else
						{
							buf.Length = 0;

							if( !isButtonUse_ )
							{
								textObj = TextMng.GetTextObj( "MES_Shop_Item_AddFollow" );
								buf.Append( textObj.GetDispText( 0 ) );
							}

							if( buf.Length > 0 )
							{
								string str = buf.ToString();

								strStartPos = font.GetStringDrawSize( str );

								font.DrawString(
									str,
									strStartPos * -0.5f,
									true
								);
							}
						}

						msgMode_ = mode_;
						msgPlayer_ = player_;
						msgTimeline_ = timeline_;
						msgIsButtonUse_ = isButtonUse_;
						msgCanvasSize_ = curMsgCanvasSize;
					}
				}
				break;


				// Note rows draw itemKey_ centred and reduced to the canvas width; itemID_ is
				// ignored.
				case ShopStockItem.Mode.Note:
				{
					if(
						( isRefresh_ ) ||
						( mode_ != msgMode_ ) ||
						( itemKey_ != msgItemKey_ ) ||
						( !curMsgCanvasSize.Equals( msgCanvasSize_ ) )
					)
					{
						System.Text.StringBuilder buf = new System.Text.StringBuilder();

						solritor.Font font = msgCtrl.GetMessage().GetFont();
						font.ClearDraw();

						buf.Length = 0;

						if( !string.IsNullOrEmpty( itemKey_ ) )
						{
							buf.Append( itemKey_ );
						}

						if( buf.Length > 0 )
						{
							Vector2 strStartPos;

							string str = buf.ToString();

							strStartPos = font.GetStringDrawSize( str );
							str = TimelineDataHelper.GetSizeReducedString( str, strStartPos.x, curMsgCanvasSize.x );

							strStartPos = font.GetStringDrawSize( str );

							font.DrawString(
								str,
								strStartPos * -0.5f,
								true
							);
						}

						msgMode_ = mode_;
						msgItemKey_ = itemKey_;
						msgCanvasSize_ = curMsgCanvasSize;
					}
				}
				break;
			}

			// The refresh request is consumed here for every mode, including modes without a case.
			isRefresh_ = false;

			// The message control state is re-applied on every call. Scale comes from the row
			// height, and the vertex colour comes from GetBaseColor, as for the window.
			msgCtrl.SetEnable( true );
			msgCtrl.SetDisp( isDisp_ );
			msgCtrl.SetPos( curMsgDispPos );
			msgCtrl.SetScale( curMsgDispScale );
			msgCtrl.SetVertexColor( GetBaseColor() );
		}

		/// <summary>
		/// Draws the two extra offer lines: the seller comment on row 2, right-aligned and reduced
		/// only when wider than the canvas, and on row 3 at the left the duration text built from
		/// OfferedDate. Both lines need equip_ and are hidden while the extra button is in use.
		/// </summary>
		private void SetupMessageDisp_OfferProperty(
			solritor.Font font,
			Vector2 canvasSize,
			Vector2 msgPitch,
			PlayerData concernedPlayer
		)
		{
			System.Text.StringBuilder buf = new System.Text.StringBuilder();

			if(
				( equip_ != null ) &&
				( !string.IsNullOrEmpty( equip_.Comment ) ) &&
				( !isButtonUse_ )
			)
			{
				buf.Length = 0;

				buf.Append( "<size=" );
				buf.Append( MSG_SIZE_S );
				buf.Append( ">" );
				buf.Append( equip_.Comment );
				buf.Append( "</size>" );

				string str = buf.ToString();
				Vector2 strStartPos = font.GetStringDrawSize( str );

				float strStartPosX = strStartPos.x;
				float maxX = canvasSize.x;
				if( strStartPosX > maxX )
				{
					str = TimelineDataHelper.GetSizeReducedString( str, strStartPosX, maxX );
				}

				strStartPos = font.GetStringDrawSize( str );

				font.DrawString(
					str,
					new Vector2(
						canvasSize.x * 0.5f - strStartPos.x,
						canvasSize.y * -0.5f + msgPitch.y * 2.0f
					),
					true
				);
			}

			buf.Length = 0;

			if(
				( equip_ != null ) &&
				( !isButtonUse_ )
			)
			{
				buf.Append( "<size=" );
				buf.Append( MSG_SIZE_M );
				buf.Append( ">" );
				buf.Append( TimelineDataHelper.GetOfferDurationString( equip_.OfferedDate ) );
				buf.Append( "</size>" );
			}

			if( buf.Length > 0 )
			{
				font.DrawString(
					buf.ToString(),
					new Vector2(
						canvasSize.x * -0.5f,
						canvasSize.y * -0.5f + msgPitch.y * 3.0f
					),
					true
				);
			}
		}

		/// <summary>
		/// Formats a stat against a reference value. A higher value shows green with the up mark, a
		/// lower one red with the down mark, each mark in a size-80 tag aligned top or bottom; an
		/// equal value shows the plain number. For example, 120 against 100 gives a green 120 with
		/// the up mark.
		/// </summary>
		private string GetParamWithUpDownString( int paramValue, int orgValue )
		{
			System.Text.StringBuilder buf = new System.Text.StringBuilder();

			if( paramValue > orgValue )
			{
				buf.Append( "<color=green>" );
				buf.Append( paramValue );
				buf.Append( "<size=80><alignv=top>" );
				buf.Append( TextMng.GetTextObj( "MES_Prop_ParamUp" ).GetDispText( 0 ) );
				buf.Append( "</alignv></size>" );
				buf.Append( "</color>" );
			}
			else if( paramValue < orgValue )
			{
				buf.Append( "<color=red>" );
				buf.Append( paramValue );
				buf.Append( "<size=80><alignv=bottom>" );
				buf.Append( TextMng.GetTextObj( "MES_Prop_ParamDown" ).GetDispText( 0 ) );
				buf.Append( "</alignv></size>" );
				buf.Append( "</color>" );
			}
			else
			{
				buf.Append( paramValue );
			}

			return buf.ToString();
		}

		/// <summary>
		/// Places the icon left of the text, centred 0.55 × height from the row's left edge. For a
		/// 1080 × 105.6 row at x 0, that is x = -540 + 58.08 = -481.92, with a 79.2-unit square
		/// icon.
		/// </summary>
		private void SetupIconDisp()
		{
			if( icon_ != null )
			{
				Vector3 pos = new Vector3(
					baseDispPos_.x + baseDispSize_.x * -0.5f + baseDispSize_.y * ITEM_ICON_DISP_OFS_RATIO_X,
					baseDispPos_.y + baseDispSize_.y * ITEM_ICON_DISP_OFS_RATIO_Y,
					baseDispPos_.z + dispRangeZ_ * ITEM_ICON_DISP_RATIO_MAX_X
				);
				Vector2 size = new Vector2(
					baseDispSize_.y * ITEM_ICON_DISP_SIZE_RATIO_X,
					baseDispSize_.y * ITEM_ICON_DISP_SIZE_RATIO_Y
				);
				// The sub position uses the same x and y at 0.4 of the depth range and shares the
				// icon size.
				Vector3 subPos = new Vector3(
					baseDispPos_.x + baseDispSize_.x * -0.5f + baseDispSize_.y * ITEM_ICON_DISP_OFS_RATIO_X,
					baseDispPos_.y + baseDispSize_.y * ITEM_ICON_DISP_OFS_RATIO_Y,
					baseDispPos_.z + dispRangeZ_ * 0.4f
				);
				// The button rectangle is copied before the weapon shift below, so the touch area
				// stays on the unshifted square.
				Vector3 buttonPos = pos;
				Vector2 buttonSize = size;

				// iconItemID_ overrides itemID_ for the icon when it is non-empty.
				string targetItemID = !string.IsNullOrEmpty( iconItemID_ ) ? iconItemID_ : itemID_;

				// 武器の表裏アイコンを扱うため、ここで補正する
				if( EquipmentData.IsWeapon( targetItemID ) )
				{
					// For a 79.2-unit icon the shift is -39.6 in x and -23.76 in y.
					pos.x += size.x * -0.5f;
					pos.y += size.y * -0.3f;
				}

				icon_.SetDisp( isDisp_ );
				icon_.SetOperate( isOperate_ );
				icon_.SetGrayOut( isGrayOut_ );
				icon_.SetHighlight( isHighlight_ );
				icon_.SetHighlightType( highlightType_ );
				if(
					( mode_ == ShopStockItem.Mode.Party_Player ) ||
					( mode_ == ShopStockItem.Mode.Timeline )
				)
				{
					// Player rows show a medal only for other players for whom the local player
					// has a friendship entry. The local player and players without an entry get
					// FriendshipLevel.None.
					FriendshipLevel relation = FriendshipLevel.None;
					PlayerData myPlayer = PlayerMng.GetInstance().MyPlayer;
					if(
						( player_ != null ) &&
						( myPlayer != null ) &&
						( player_.PlayerID != myPlayer.PlayerID ) &&
						( myPlayer.FriendshipLevels.ContainsKey( player_.PlayerID ) )
					)
					{
						relation = myPlayer.FriendshipLevels[ player_.PlayerID ];
					}

					string questionIconID = null;
					// A question icon replaces the face while the player's face data has not been
					// received. On Timeline rows this happens only when the entry's event type is
					// other than None.
					if(
						( player_ != null ) &&
						( !player_.FaceDataReceived )
					)
					{
						if(
							( mode_ != ShopStockItem.Mode.Timeline ) ||
							(
								( timeline_ != null ) &&
								( timeline_.EventType != TimelineEventType.None )
							)
						)
						{
							questionIconID = "question";
						}
					}
					icon_.SetItemID( questionIconID );

					icon_.SetEquipmentData( null );

					if( string.IsNullOrEmpty( questionIconID ) )
					{
						icon_.SetPlayerData( player_ );
						icon_.SetPlayerMedalUse( relation != FriendshipLevel.None );
						icon_.SetPlayerFriendshipLevel( relation );
					}
					else
					{
						icon_.SetPlayerData( null );
						icon_.SetPlayerMedalUse( false );
						icon_.SetPlayerFriendshipLevel( FriendshipLevel.None );
					}

					icon_.SetCheckBoxUse( false );
					icon_.SetCheckBoxChecked( false );
				}
				else
				{
					// Item rows pass the item id and equipment, and clear any player data left
					// over from a player mode.
					icon_.SetItemID( targetItemID );

					icon_.SetEquipmentData( equip_ );

					icon_.SetPlayerData( null );
					icon_.SetPlayerMedalUse( false );
					icon_.SetPlayerFriendshipLevel( FriendshipLevel.None );

					icon_.SetCheckBoxUse( isCheckBoxUse_ );
					icon_.SetCheckBoxChecked( isCheckBoxChecked_ );
				}
				// Main and sub positions get the same size, and the icon button uses the unshifted
				// rectangle.
				icon_.SetPos( pos );
				icon_.SetSize( size );
				icon_.SetSubPos( subPos );
				icon_.SetSubSize( size );

				icon_.SetButtonUse( isIconButtonUse_ );
				icon_.SetButtonPos( buttonPos );
				icon_.SetButtonSize( buttonSize );

				icon_.Update();
			}
		}

		/// <summary>
		/// Forwards the DECIDE button's ratios, type and text along with the row rectangle. The
		/// button is shown and operable only while both the row flag and isButtonUse_ are set.
		/// </summary>
		private void SetupButtonDisp()
		{
			if( button_ != null )
			{
				button_.SetDisp( isDisp_ && isButtonUse_ );
				button_.SetOperate( isOperate_ && isButtonUse_ );
				button_.SetButtonPosRatio( ShopStockItemButton.BTN_ID.DECIDE, buttonPosRatio_ );
				button_.SetButtonSizeRatio( ShopStockItemButton.BTN_ID.DECIDE, buttonSizeRatio_ );
				button_.SetButtonType( ShopStockItemButton.BTN_ID.DECIDE, buttonType_ );
				button_.SetButtonText( ShopStockItemButton.BTN_ID.DECIDE, buttonText_ );
				button_.SetDispPos( baseDispPos_ );
				button_.SetDispSize( baseDispSize_ );
				button_.SetDispRangeZ( dispRangeZ_ );

				button_.Update();
			}
		}

		/// <summary>
		/// Same pattern as the extra button, plus the checked state. The radio button is active
		/// only while isRadioButtonUse_ is set.
		/// </summary>
		private void SetupRadioButtonDisp()
		{
			if( radioButton_ != null )
			{
				radioButton_.SetDisp( isDisp_ && isRadioButtonUse_ );
				radioButton_.SetOperate( isOperate_ && isRadioButtonUse_ );
				radioButton_.SetButtonChecked( ShopStockItemRadioButton.BTN_ID.DECIDE, isRadioButtonChecked_ );
				radioButton_.SetButtonPosRatio( ShopStockItemRadioButton.BTN_ID.DECIDE, radioButtonPosRatio_ );
				radioButton_.SetButtonSizeRatio( ShopStockItemRadioButton.BTN_ID.DECIDE, radioButtonSizeRatio_ );
				radioButton_.SetDispPos( baseDispPos_ );
				radioButton_.SetDispSize( baseDispSize_ );
				radioButton_.SetDispRangeZ( dispRangeZ_ );

				radioButton_.Update();
			}
		}

		private void CreateTagParser()
		{
			parser_ = new TextTagParser();
			solritor.Debug.Assert( parser_ != null );
		}

		/// <summary>
		/// Null-checked, so Term can run more than once.
		/// </summary>
		private void DestroyTagParser()
		{
			if( parser_ != null )
			{
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
