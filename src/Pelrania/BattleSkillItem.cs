/*
 * Builds and lays out one battle skill slot from five UI controls: a button window, an icon
 * sprite, a bar window, a name message and a turn-count message. Each control is registered with
 * UIMng under a template name plus a per-instance number. The setters only store mode, position,
 * size, colour, skill ID and remaining turns. Update then re-derives every control's animation,
 * geometry, colour and text from those fields, taking all sizes from the item height. Text glyphs
 * are redrawn only when the canvas size or the shown skill or turn count changes. PreDestroy
 * deletes the controls and the parser.
 */
using UnityEngine;

using System;
using System.Text;


namespace Pelrania {
	public class BattleSkillItem : BattlePartsBase {
		#region const
		// icon
		private const float ICON_OFS_Z = -0.02f;
		/// <summary>
		/// Pixel size of the icon sprite source. GetIconSuitableDispScale divides the wanted icon
		/// size by these, so a 56-high item gives scale 1 and a 112-high item gives scale 2.
		/// </summary>
		private const float ICON_RES_SIZE_X = 56f;
		private const float ICON_RES_SIZE_Y = 56f;

		// bar
		private const float BAR_OFS_Z = -0.04f;
		/// <summary>
		/// The bar keeps the full width it is given (ratio 1) and is 75% of the item height, e.g.
		/// 45 for a 60-high item.
		/// </summary>
		private const float BAR_DISP_RATIO_X = 1f;
		private const float BAR_DISP_RATIO_Y = 0.75f;

		// name message
		private const float MSG_OFS_Z = -0.06f;
		/// <summary>
		/// Font-unit height of the name canvas. magRate = display height / 64, so a 32-high item
		/// draws the name at scale 0.5 on a canvas 64 units tall.
		/// </summary>
		private const float MSG_NAME_RES_SIZE_Y = 64;
		private const float NAME_MSG_DISP_MARGIN_RATIO_LX = 0.05f;
		private const float NAME_MSG_DISP_MARGIN_RATIO_RX = 0.05f;
		/// <summary>
		/// In Normal mode the name gets 62.5% of the width left after the icon and right margin,
		/// and the turn text gets the other 37.5% (NORMAL_TURN_MSG_DISP_RATIO_X). In Simple mode
		/// the name gets all of it.
		/// </summary>
		private const float NORMAL_NAME_MSG_DISP_RATIO_X = 0.625f;
		private const float SIMPLE_NAME_MSG_DISP_RATIO_X = 1f;

		// turn message
		private const float MSG_TURN_RES_SIZE_Y = 72f;
		private const float TURN_MSG_DISP_MARGIN_RATIO_LX = 0.025f;
		private const float TURN_MSG_DISP_MARGIN_RATIO_RX = 0.025f;
		private const float NORMAL_TURN_MSG_DISP_RATIO_X = 0.375f;
		#endregion // const


		#region enum
		/// <summary>
		/// Only Simple changes the layout: a wider right margin, full width for the name, and a
		/// zero-size turn message. Every other value, Num included, takes the Normal branches.
		/// </summary>
		public enum Mode {
			Normal,
			Simple,

			Num
		}
		#endregion // enum


		private int index_;
		/// <summary>
		/// Each name is template name + "_" + instance number, e.g. "WinBtSI_3". It is used for the
		/// UIMng lookup in Init and as shareName_ when another item is built from this one.
		/// </summary>
		private string winModifiedName_;
		private string icoModifiedName_;
		private string barModifiedName_;
		private string msgNameModifiedName_;
		private string msgTurnModifiedName_;
		/// <summary>
		/// Any of these may be null if the lookup or cast in Init fails, so every method checks
		/// before use, and Term sets them back to null.
		/// </summary>
		private UIWindowButtonCtrl winCtrl_;
		private UISpriteCtrl icoCtrl_;
		private UIWindowCtrl barCtrl_;
		private UIMessageCtrl msgNameCtrl_;
		private UIMessageCtrl msgTurnCtrl_;
		/// <summary>
		/// Fills preset slot 0 with the remaining turn count when the not-ready turn text is built.
		/// </summary>
		private TextTagParser parser_;
		private Mode mode_;
		/// <summary>
		/// Centre of the whole item. The layout helpers offset from it by half of baseDispSize_.x
		/// to reach the left and right edges.
		/// </summary>
		private Vector3 baseDispPos_;
		private Vector2 baseDispSize_;
		/// <summary>
		/// Applied in full to the button and icon. The bar and both texts take only its alpha,
		/// multiplied into their own colours.
		/// </summary>
		private Color dispColor_;
		private string skillID_;
		/// <summary>
		/// A value of zero or below means the skill is ready. It picks the animations, whether
		/// decide is allowed, the text colour, and the ready or not-ready turn text.
		/// </summary>
		private int restTurnNum_;
		#region cache
		/// <summary>
		/// Values the name and turn glyphs were last drawn for. The Setup message methods compare
		/// against them to skip a redraw.
		/// </summary>
		private Vector2 msgNameCanvasSize_;
		private Vector2 msgTurnCanvasSize_;
		private string msgSkillID_;
		private int msgRestTurnNum_;
		#endregion // cache

		#region const table
		// button
		private static UIWindowButtonBuildInfo[] g_winInfoList = new UIWindowButtonBuildInfo[] {
			new UIWindowButtonBuildInfo(
				// name
				"WinBtSI",
				// disp_pos
				Vector3.zero,
				// disp_size
				Vector2.zero,
				GameConst.CommonBattleButtonsUvs,
				true,
				0,
				1,
				2,
				// path
				"common_battle/common_battle",
				// anim_path
				string.Empty
			)
		};

		// icon
		// @params name, disp_pos, disp_size, uv_name, res_path, anim_path
		private static UISpriteBuildInfo[] g_iconInfoList = new UISpriteBuildInfo[] {
			new UISpriteBuildInfo(
				// name
				"IcoBtSI",
				// disp_pos
				Vector3.zero,
				// disp_size
				Vector2.zero,
				// uv
				"",
				// path
				"common_battle/common_battle.uss",
				""
			)
		};

		// animation_name_data_list([category][no])
		private static string[][] g_iconAnimNameList = new string[][] {
			new string[] {
				"attack_icon",
				"attack_icon_on",
				"attack_icon_off"
			},
			new string[] {
				"attack_icon",
				"attack_icon_on",
				"attack_icon_off"
			},
			new string[] {
				"magic_icon",
				"magic_icon_on",
				"magic_icon_off"
			},
			new string[] {
				"cure_icon",
				"cure_icon_on",
				"cure_icon_off"
			},
			new string[] {
				"steal_icon",
				"steal_icon_on",
				"steal_icon_off"
			},
			new string[] {
				"shield_icon",
				"shield_icon_on",
				"shield_icon_off"
			}
		};

		// bar
		private static readonly Color g_barColor = new Color( 1f, 1f, 1f, 0.75f );
		/// <summary>
		/// Bar template, cloned per instance in Init. Position and size stay zero until
		/// SetupBarDisp sets them.
		/// </summary>
		private static UIWindowBuildInfo[] g_barInfoList = new UIWindowBuildInfo[] {
			new UIWindowBuildInfo(
				// name
				"BarBtSI",
				// disp_pos
				Vector3.zero,
				// disp_size
				Vector2.zero,
				GameConst.CommonBattleBarUvs,
				true,
				// path
				"common_battle/common_battle",
				// anim_path
				""
			)
		};

		// name message
		// @params name, disp_pos, disp_size, set_name
		private static readonly Color g_msgNameColor = Color.white;
		/// <summary>
		/// The name turns gray while the skill is not ready. The turn text uses white in both
		/// states (g_msgTurnDisableColor).
		/// </summary>
		private static readonly Color g_msgNameDisableColor = Color.gray;
		private static readonly Color g_msgNameEdgeColor = Color.black;
		/// <summary>
		/// Index 0 is the name message template and index 1 the turn message template. Init clones
		/// and renames each one.
		/// </summary>
		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[2] {
			new UIMessageBuildInfo(
				// name
				"MsgBtSIN",
				// disp_pos
				Vector3.zero,
				// disp_size
				Vector2.one,
				// set_name
				null
			),

			// turn message
			// @params name, disp_pos, disp_size, set_name
			new UIMessageBuildInfo(
				// name
				"MsgBtSIT",
				// disp_pos
				Vector3.zero,
				// disp_size
				Vector2.one,
				// set_name
				null
			)
		};
		private static readonly Color g_msgTurnColor = Color.white;
		private static readonly Color g_msgTurnDisableColor = Color.white;
		private static readonly Color g_msgTurnEdgeColor = Color.black;
		#endregion // const table

		#region table
		/// <summary>
		/// Shared by all instances and incremented once per construction, so each item's control
		/// names get a distinct suffix.
		/// </summary>
		private static int totalIndex_ = 0;
		#endregion // table

		#region constructor
		/// <summary>
		/// shareItem may be null. When it is given, its button, icon and bar names are passed as
		/// shareName_ to the new controls. Its messages are not shared.
		/// </summary>
		public BattleSkillItem( BattleSkillItem shareItem ) {
			Init( shareItem );
		}
		#endregion // constructor

		#region destructor
		/// <summary>
		/// Must be called before the item is dropped, or its five controls stay registered in
		/// UIMng.
		/// </summary>
		public void PreDestroy() {
			Term();
		}
		#endregion // destructor

		#region set
		// update
		public void Update() {
			// Reapplies every stored field to the five controls, so a setter's change shows only
			// after the next call. The focus state is read afresh each time, which lets the focus
			// nudge and the focused icon follow the current focus.
			SetupBaseDisp();
			SetupIconDisp();
			SetupBarDisp();
			SetupNameMessageDisp();
			SetupTurnMessageDisp();
		}

		// gui enable
		public void SetUIEnable( bool isUIEnable ) {
			// Update forces SetEnable(true) on every control, so a false set here lasts only until
			// the next Update.
			if ( winCtrl_ != null ) {
				winCtrl_.SetEnable( isUIEnable );
			}
			if ( icoCtrl_ != null ) {
				icoCtrl_.SetEnable( isUIEnable );
			}
			if ( barCtrl_ != null ) {
				barCtrl_.SetEnable( isUIEnable );
			}
			if ( msgNameCtrl_ != null ) {
				msgNameCtrl_.SetEnable( isUIEnable );
			}
			if ( msgTurnCtrl_ != null ) {
				msgTurnCtrl_.SetEnable( isUIEnable );
			}
		}

		// disp
		public override void SetDisp( bool isDisp ) {
			SetDisp( isDisp, false );
		}
		/// <summary>
		/// The stored isDisp_ is what Update reapplies later, and it passes it without
		/// isImmediately.
		/// </summary>
		public override void SetDisp( bool isDisp, bool isImmediately ) {
			// flag
			isDisp_ = isDisp;

			if ( winCtrl_ != null ) {
				winCtrl_.SetDisp( isDisp_, isImmediately );
			}
			if ( icoCtrl_ != null ) {
				icoCtrl_.SetDisp( isDisp_, isImmediately );
			}
			if ( barCtrl_ != null ) {
				barCtrl_.SetDisp( isDisp_, isImmediately );
			}
			if ( msgNameCtrl_ != null ) {
				msgNameCtrl_.SetDisp( isDisp_, isImmediately );
			}
			if ( msgTurnCtrl_ != null ) {
				msgTurnCtrl_.SetDisp( isDisp_, isImmediately );
			}
		}

		public void SetParentGameObject( GameObject parentObj ) {
			if ( winCtrl_ != null ) {
				winCtrl_.SetParentGameObject( parentObj );
			}
			if ( icoCtrl_ != null ) {
				icoCtrl_.SetParentGameObject( parentObj );
			}
			if ( barCtrl_ != null ) {
				barCtrl_.SetParentGameObject( parentObj );
			}
			if ( msgNameCtrl_ != null ) {
				msgNameCtrl_.SetParentGameObject( parentObj );
			}
			if ( msgTurnCtrl_ != null ) {
				msgTurnCtrl_.SetParentGameObject( parentObj );
			}
		}

		/// <summary>
		/// Re-parents only the inner message objects of the two text controls. This lets the text
		/// sit under a different parent than the controls set by SetParentGameObject.
		/// </summary>
		public void SetMessageParentGameObject( GameObject parentObj ) {
			if ( msgNameCtrl_ != null && msgNameCtrl_.GetMessage() != null ) {
				msgNameCtrl_.GetMessage().SetParentGameObject( parentObj );
			}
			if ( msgTurnCtrl_ != null && msgTurnCtrl_.GetMessage() != null ) {
				msgTurnCtrl_.GetMessage().SetParentGameObject( parentObj );
			}
		}
		#endregion // set


		#region UI
		/// <summary>
		/// For each control it clones the template, renames it with this instance's number,
		/// registers it with UIMng, then fetches it back by name. For example, the third item built
		/// gets no = 2 and names such as "IcoBtSI_2".
		/// </summary>
		private void Init( BattleSkillItem shareItem ) {
			// cache
			int no = totalIndex_++;

			// flag
			isDisp_ = false;

			// button
			{
				// name
				winModifiedName_ = g_winInfoList[0].name_ + "_" + no;

				// prepair
				UIWindowButtonBuildInfo info = g_winInfoList[0].Clone();
				info.name_ = winModifiedName_;
				if ( shareItem != null ) {
					// Reads the private name of the other instance, which is allowed because both
					// are the same class.
					info.shareName_ = shareItem.winModifiedName_;
				}

				// create
				UIMng.GetInstance().AddWindowButton( info );

				// control
				winCtrl_ = UIMng.GetInstance().SearchControlByName( winModifiedName_ ) as UIWindowButtonCtrl;
			}

			// icon
			{
				// name
				icoModifiedName_ = g_iconInfoList[0].name_ + "_" + no;

				// prepair
				UISpriteBuildInfo info = g_iconInfoList[0].Clone();
				info.name_ = icoModifiedName_;
				if ( shareItem != null ) {
					info.shareName_ = shareItem.icoModifiedName_;
				}

				// create
				UIMng.GetInstance().AddSprite( info );

				// control
				icoCtrl_ = UIMng.GetInstance().SearchControlByName( icoModifiedName_ ) as UISpriteCtrl;
			}

			// bar
			{
				// name
				barModifiedName_ = g_barInfoList[0].name_ + "_" + no;

				// prepair
				UIWindowBuildInfo info = g_barInfoList[0].Clone();
				info.name_ = barModifiedName_;
				if ( shareItem != null ) {
					info.shareName_ = shareItem.barModifiedName_;
				}

				// create
				UIMng.GetInstance().AddWindow( info );

				// control
				barCtrl_ = UIMng.GetInstance().SearchControlByName( barModifiedName_ ) as UIWindowCtrl;
			}

			// message
			{
				// name
				msgNameModifiedName_ = g_msgInfoList[0].name_ + "_" + no;
				// Both message names are fixed before either message is created.
				msgTurnModifiedName_ = g_msgInfoList[1].name_ + "_" + no;

				// prepair
				UIMessageBuildInfo info = g_msgInfoList[0].Clone();
				info.name_ = msgNameModifiedName_;

				// create
				UIMng.GetInstance().AddMessage( info );

				// control
				msgNameCtrl_ = UIMng.GetInstance().SearchControlByName( msgNameModifiedName_ ) as UIMessageCtrl;

				// prepair
				info = g_msgInfoList[1].Clone();
				info.name_ = msgTurnModifiedName_;

				// create
				UIMng.GetInstance().AddMessage( info );

				// control
				msgTurnCtrl_ = UIMng.GetInstance().SearchControlByName( msgTurnModifiedName_ ) as UIMessageCtrl;

				// Sets the initial colours and turns the edge on. SetupNameMessageDisp and
				// SetupTurnMessageDisp overwrite the colours on every Update, but the edge flag is
				// set only here.
				if ( msgNameCtrl_ != null ) {
					msgNameCtrl_.SetColor( g_msgNameColor );
					msgNameCtrl_.SetEdgeColor( g_msgNameEdgeColor );
					msgNameCtrl_.SetEdge( true );
				}
				if ( msgTurnCtrl_ != null ) {
					msgTurnCtrl_.SetColor( g_msgTurnColor );
					msgTurnCtrl_.SetEdgeColor( g_msgTurnEdgeColor );
					msgTurnCtrl_.SetEdge( true );
				}
			}

			// tag parser
			CreateTagParser();

			// const
			mode_ = Mode.Normal;
			// With the zero size set here, every layout helper yields zero extents until
			// SetDispSize is called.
			baseDispPos_ = Vector3.zero;
			baseDispSize_ = Vector2.zero;
			dispColor_ = Color.white;
			skillID_ = string.Empty;
			restTurnNum_ = 0;

			// cache
			msgSkillID_ = string.Empty;
			msgRestTurnNum_ = 0;
			msgNameCanvasSize_ = Vector2.zero;
			msgTurnCanvasSize_ = Vector2.zero;
		}

		/// <summary>
		/// Releases in reverse creation order: parser, turn message, name message, bar, icon, then
		/// button. Each field is nulled, so a repeated call skips what is already gone.
		/// </summary>
		private void Term() {
			// tag parser
			DestroyTagParser();

			// message
			if ( msgTurnCtrl_ != null ) {
				UIMng.GetInstance().DeleteControl( msgTurnCtrl_ );
				msgTurnCtrl_ = null;	
			}
			if ( msgNameCtrl_ != null ) {
				UIMng.GetInstance().DeleteControl( msgNameCtrl_ );
				msgNameCtrl_ = null;	
			}

			// bar
			if ( barCtrl_ != null ) {
				UIMng.GetInstance().DeleteControl( barCtrl_ );
				barCtrl_ = null;
			}

			// icon
			if ( icoCtrl_ != null ) {
				UIMng.GetInstance().DeleteControl( icoCtrl_ );
				icoCtrl_ = null;
			}

			// button
			if ( winCtrl_ != null ) {
				UIMng.GetInstance().DeleteControl( winCtrl_ );
				winCtrl_ = null;
			}
		}


		// button
		public void ResetButton() {
			if ( winCtrl_ != null ) {
				winCtrl_.Reset();
			}
		}

		/// <summary>
		/// These queries return false when the button control is missing.
		/// </summary>
		public bool IsButtonOperating() {
			if ( winCtrl_ != null ) {
				return winCtrl_.IsOperating();
			}
			return false;
		}

		/// <summary>
		/// While turns remain, SetupBaseDisp calls ForbidDecide(true) on the button.
		/// </summary>
		public bool IsButtonDecide() {
			if ( winCtrl_ != null ) {
				return winCtrl_.IsDecide();
			}
			return false;
		}

		public bool IsButtonLongTouch() {
			if ( winCtrl_ != null ) {
				return winCtrl_.isLongTouch;
			}
			return false;
		}
		#endregion // UI


		#region property
		/// <summary>
		/// Like the other setters here, this only stores the value, and Update applies it.
		/// </summary>
		public void SetMode( Mode mode ) {
			mode_ = mode;
		}
		public Mode GetMode() {
			return mode_;
		}

		public void SetDispPos( Vector3 dispPos ) {
			baseDispPos_ = dispPos;
		}
		public void SetDispSize( Vector2 dispSize ) {
			baseDispSize_ = dispSize;
		}
		public void SetDispColor( Color dispColor ) {
			dispColor_ = dispColor;
		}

		public void SetSkillID( string skillID ) {
			skillID_ = skillID;
		}
		public string GetSkillID() {
			return skillID_;
		}

		public void SetRestTurnNum( int restTurnNum ) {
			restTurnNum_ = restTurnNum;
		}
		public int GetRestTurnNum() {
			return restTurnNum_;
		}
		#endregion // property


		#region private method
		// base
		private void SetupBaseDisp() {
			// button
			UIWindowButtonCtrl winCtrl = winCtrl_;
			if ( winCtrl == null ) {
				return;
			}

			// enable
			winCtrl.SetEnable( true );

			// disp
			winCtrl.SetDisp( isDisp_ );

			// input
			winCtrl.SetInput( isOperate_ );

			// attribute
			int categoryNo = 0;
			// An empty ID leaves category 0. Otherwise the loaded SkillData is used without a null
			// check, so the ID must resolve.
			if ( ! string.IsNullOrEmpty( skillID_ ) ) {
				// skill_data
				SkillData skillData = DataLoader.GetData<SkillData>( skillID_ );
				categoryNo = ( int )skillData.Category;
			}
			// animation
			int animNoColumnSize = 3;
			// Each category owns three consecutive animation numbers. For example, category 2
			// starts at 6: when ready, off and disable use 6 and on uses 7; when not ready, all
			// three use 8.
			int animNoStartAddNo = animNoColumnSize * categoryNo;
			// ready
			if ( restTurnNum_ <= 0 ) {
				winCtrl.ForbidDecide( false );
				winCtrl.SetOffAnimNo( animNoStartAddNo + 0 );
				winCtrl.SetOnAnimNo( animNoStartAddNo + 1 );
				winCtrl.SetDisableAnimNo( animNoStartAddNo + 0 );
			}
			// not_ready
			else {
				winCtrl.ForbidDecide( true );
				winCtrl.SetOffAnimNo( animNoStartAddNo + 2 );
				winCtrl.SetOnAnimNo( animNoStartAddNo + 2 );
				winCtrl.SetDisableAnimNo( animNoStartAddNo + 2 );
			}

			// position
			winCtrl.SetPos( baseDispPos_ );

			// size
			winCtrl.SetSize( baseDispSize_ );

			// color
			winCtrl.SetColor( dispColor_ );
		}


		// icon
		private void SetupIconDisp() {
			// sprite
			UISpriteCtrl icoCtrl = icoCtrl_;
			if ( icoCtrl == null ) {
				return;
			}

			// enable
			icoCtrl.SetEnable( true );

			// disp
			icoCtrl.SetDisp( isDisp_ );

			// attribute
			int categoryNo = 0;
			if ( ! string.IsNullOrEmpty( skillID_ ) ) {
				// skill_data
				SkillData skillData = DataLoader.GetData<SkillData>( skillID_ );
				categoryNo = ( int )skillData.Category;
			}
			// animation
			if ( restTurnNum_ <= 0 ) {
				// Picks column 1 of the icon name table when the button has focus, column 0
				// otherwise, and column 2 while turns remain. Each row matches one category and
				// must exist for categoryNo. Rows 0 and 1 both hold the attack icon set.
				if ( winCtrl_ != null && UIMng.GetInstance().GetFocusControl() == ( UICtrl )winCtrl_ ) {
					icoCtrl.SetAnimNo( g_iconAnimNameList[categoryNo][1] );
				}
				else {
					icoCtrl.SetAnimNo( g_iconAnimNameList[categoryNo][0] );
				}
			}
			else {
				icoCtrl.SetAnimNo( g_iconAnimNameList[categoryNo][2] );
			}

			// disp
			Vector3 iconDispPos = GetIconSuitableDispPos();
			Vector3 iconDispScale = GetIconSuitableDispScale();
			icoCtrl.SetPos( iconDispPos );
			icoCtrl.SetScale( iconDispScale );

			// color
			icoCtrl.SetColor( dispColor_ );
		}

		/// <summary>
		/// Left-aligns the icon. For an item at x = 0 sized (300, 60), the icon is 60 wide and
		/// centred at -150 + 30 = -120, set 0.02 in front on z.
		/// </summary>
		private Vector3 GetIconSuitableDispPos() {
			Vector2 iconDispSize = GetIconSuitableDispSize();
			return new Vector3(
				baseDispPos_.x + baseDispSize_.x * -0.5f + iconDispSize.x * 0.5f,
				baseDispPos_.y,
				baseDispPos_.z + ICON_OFS_Z
			);
		}
		/// <summary>
		/// The icon is square, with its side equal to the item height.
		/// </summary>
		private Vector2 GetIconSuitableDispSize() {
			return new Vector2( baseDispSize_.y, baseDispSize_.y );
		}
		private Vector3 GetIconSuitableDispScale(){
			Vector2 size = GetIconSuitableDispSize();
			return new Vector3( size.x / ICON_RES_SIZE_X, size.y / ICON_RES_SIZE_Y, 1f ); 
		}


		// bar
		private void SetupBarDisp() {
			// window
			UIWindowCtrl barCtrl = barCtrl_;
			if ( barCtrl == null ) {
				return;
			}

			// prepair
			Vector3 barDispPos = GetBarSuitableDispPos();
			Vector2 barDispSize = GetBarSuitableDispSize();
			// Only the alpha changes: 0.75 times the display alpha.
			Color barColor = new Color(
				g_barColor.r, g_barColor.g, g_barColor.b, g_barColor.a * dispColor_.a
			);

			// ready / focus
			if ( restTurnNum_ <= 0 && winCtrl_ != null && UIMng.GetInstance().GetFocusControl() == ( UICtrl )winCtrl_ ) {
				Vector2 iconDispSize = GetIconSuitableDispSize();
				barDispPos.x += 2f * iconDispSize.x / ICON_RES_SIZE_X;
				barDispPos.y += -2f * iconDispSize.y / ICON_RES_SIZE_Y;
			}

			// enable
			barCtrl.SetEnable( true );

			// disp
			barCtrl.SetDisp( isDisp_ );

			// transform
			barCtrl.SetPos( barDispPos );
			barCtrl.SetSize( barDispSize );

			// color
			barCtrl.SetColor( barColor );
		}

		private Vector3 GetBarSuitableDispPos() {
			Vector2 barDispSize = GetBarSuitableDispSize();
			Vector2 iconDispSize = GetIconSuitableDispSize();

			Vector3 pos;
			// Starts the bar at 0.833 of the icon width, so it tucks under the icon. For (300, 60)
			// in Normal mode: the left edge is -150 + 49.98 = -100.02, the width is 150.645, and
			// the centre is at about -24.70.
			pos.x = baseDispPos_.x + baseDispSize_.x * -0.5f + iconDispSize.x * 0.833f + barDispSize.x * 0.5f;
			pos.y = baseDispPos_.y;
			pos.z = baseDispPos_.z + BAR_OFS_Z;

			return pos;
		}

		private Vector2 GetBarSuitableDispSize() {
			Vector2 iconDispSize = GetIconSuitableDispSize();
			// The right margin is a quarter of the item height in Normal mode and half of it in
			// Simple mode. For (300, 60) in Normal mode, width = 300 - (60 + 15) = 225.
			float arrange = baseDispSize_.y * ( mode_ == Mode.Simple ? 0.5f : 0.25f );
			float width = baseDispSize_.x - ( iconDispSize.x + arrange );

			Vector2 size;
			switch ( mode_ ) {
				case Mode.Normal:
				default:
					// The extra 0.167 icon width covers the part under the icon, so the bar's
					// right edge meets the name area's right edge. For (300, 60): 10.02 + 140.625
					// = 150.645, which ends at 50.625.
					size.x = iconDispSize.x * 0.167f + width * NORMAL_NAME_MSG_DISP_RATIO_X * BAR_DISP_RATIO_X;
					break;
				case Mode.Simple:
					size.x = iconDispSize.x * 0.167f + width * SIMPLE_NAME_MSG_DISP_RATIO_X * BAR_DISP_RATIO_X;
					break;
			}
			size.y = baseDispSize_.y * BAR_DISP_RATIO_Y;
			return size;
		}


		// name message
		private void SetupNameMessageDisp() {
			// message
			UIMessageCtrl msgNameCtrl = msgNameCtrl_;
			if ( msgNameCtrl == null ) {
				return;
			}

			// prepair
			Vector3 msgDispPos = GetNameMessageSuitableDispPos();
			Vector2 msgDispSize = GetNameMessageSuitableDispSize();
			// For a 60-high item, magRate = 60 / 64 = 0.9375.
			float magRate = msgDispSize.y / MSG_NAME_RES_SIZE_Y;
			Vector3 msgDispScale = new Vector3( magRate, magRate, 1f );
			Color msgColor;
			Color msgEdgeColor = new Color(
				g_msgNameEdgeColor.r, g_msgNameEdgeColor.g, g_msgNameEdgeColor.b, g_msgNameEdgeColor.a * dispColor_.a
			);

			// ready
			if ( restTurnNum_ <= 0 ) {
				// focus
				if ( winCtrl_ != null && UIMng.GetInstance().GetFocusControl() == ( UICtrl )winCtrl_ ) {
					Vector2 iconDispSize = GetIconSuitableDispSize();
					msgDispPos.x += 2f * iconDispSize.x / ICON_RES_SIZE_X;
					msgDispPos.y += -2f * iconDispSize.y / ICON_RES_SIZE_Y;
				}

				// normal color
				msgColor = new Color(
					g_msgNameColor.r, g_msgNameColor.g, g_msgNameColor.b, g_msgNameColor.a * dispColor_.a
				);
			}
			// not_ready
			else {
				// forbid color
				msgColor = new Color(
					g_msgNameDisableColor.r, g_msgNameDisableColor.g, g_msgNameDisableColor.b, g_msgNameDisableColor.a * dispColor_.a
				);
			}

			// enable
			msgNameCtrl.SetEnable( true );

			// disp
			msgNameCtrl.SetDisp( isDisp_ );

			// transform
			msgNameCtrl.SetPos( msgDispPos );
			msgNameCtrl.SetScale( msgDispScale );

			// color
			msgNameCtrl.SetColor( msgColor );
			msgNameCtrl.SetEdgeColor( msgEdgeColor );

			// cache
			Vector2 msgCanvasSize = msgDispSize / magRate;
			// dirty_check
			if (
				! msgCanvasSize.Equals( msgNameCanvasSize_ ) ||
				skillID_ != msgSkillID_
			) {
				// string
				string str = null;

				// font
				solritor.Font font = msgNameCtrl.GetMessage().GetFont();

				// text
				// skill
				str = SkillData.GetDispName( skillID_ );
				// resize
				Vector2 expSkillSize;
				float skillLen = font.GetStringDrawLength( str );
				// The name may use 90% of the canvas width (135 of 150 in the example). Longer
				// names are shortened, and the length > 0 test keeps an empty string unchanged.
				float skillMaxLen = msgCanvasSize.x * 0.9f;
				if ( skillLen > skillMaxLen && skillLen > 0f ) {
					str = TimelineDataHelper.GetSizeReducedString( str, skillLen, skillMaxLen );
				}
				// ready
				font.ClearDraw();
				// center
				expSkillSize = font.GetStringDrawSize( str );
				font.DrawString( str, new Vector2( expSkillSize.x * -0.5f , expSkillSize.y * -0.5f ), true );

				// cache
				msgNameCanvasSize_ = msgCanvasSize;
				msgSkillID_ = skillID_;
			}
		}

		private Vector3 GetNameMessageSuitableDispPos() {
			Vector2 iconDispSize = GetIconSuitableDispSize();
			float arrange = baseDispSize_.y * ( mode_ == Mode.Simple ? 0.5f : 0.25f );
			float width = baseDispSize_.x - ( iconDispSize.x + arrange );

			Vector3 pos;
			switch ( mode_ ) {
				case Mode.Normal:
				default:
					// Centres the name in the area that starts at the icon's right edge. For (300,
					// 60): -150 + 60 + 225 × 0.625 × 0.5 = -19.6875, covering -90 to 50.625.
					pos.x = baseDispPos_.x + baseDispSize_.x * -0.5f + iconDispSize.x + width * NORMAL_NAME_MSG_DISP_RATIO_X * 0.5f;
					break;
				case Mode.Simple:
					pos.x = baseDispPos_.x + baseDispSize_.x * -0.5f + iconDispSize.x + width * SIMPLE_NAME_MSG_DISP_RATIO_X * 0.5f;
					break;
			}
			pos.y = baseDispPos_.y;
			pos.z = baseDispPos_.z + MSG_OFS_Z;

			return pos;
		}

		/// <summary>
		/// The name height equals the item height, so the name canvas scale comes straight from it.
		/// </summary>
		private Vector2 GetNameMessageSuitableDispSize() {
			Vector2 iconDispSize = GetIconSuitableDispSize();
			float arrange = baseDispSize_.y * ( mode_ == Mode.Simple ? 0.5f : 0.25f );
			float width = baseDispSize_.x - ( iconDispSize.x + arrange );

			Vector2 size;
			switch ( mode_ ) {
				case Mode.Normal:
				default:
					size.x = width * NORMAL_NAME_MSG_DISP_RATIO_X;
					break;
				case Mode.Simple:
					size.x = width * SIMPLE_NAME_MSG_DISP_RATIO_X;
					break;
			}
			size.y = baseDispSize_.y;
			return size;
		}


		// turn message
		private void SetupTurnMessageDisp() {
			// message
			UIMessageCtrl msgTurnCtrl = msgTurnCtrl_;
			if ( msgTurnCtrl == null ) {
				return;
			}

			// prepair
			Vector3 msgDispPos = GetTurnMessageSuitableDispPos();
			Vector2 msgDispSize = GetTurnMessageSuitableDispSize();
			float magRate = msgDispSize.y / MSG_TURN_RES_SIZE_Y;
			Vector3 msgDispScale = new Vector3( magRate, magRate, 1f );
			Color msgColor;
			Color msgEdgeColor = new Color(
				g_msgTurnEdgeColor.r, g_msgTurnEdgeColor.g, g_msgTurnEdgeColor.b, g_msgTurnEdgeColor.a * dispColor_.a
			);

			// ready
			if ( restTurnNum_ <= 0 ) {
				// focus
				if ( winCtrl_ != null && UIMng.GetInstance().GetFocusControl() == ( UICtrl )winCtrl_ ) {
					Vector2 iconDispSize = GetIconSuitableDispSize();
					msgDispPos.x += 2f * iconDispSize.x / ICON_RES_SIZE_X;
					msgDispPos.y += -2f * iconDispSize.y / ICON_RES_SIZE_Y;
				}

				// normal color
				msgColor = new Color(
					g_msgTurnColor.r, g_msgTurnColor.g, g_msgTurnColor.b, g_msgTurnColor.a * dispColor_.a
				);
			}
			// not_ready
			else {
				// forbid color
				msgColor = new Color(
					g_msgTurnDisableColor.r, g_msgTurnDisableColor.g, g_msgTurnDisableColor.b, g_msgTurnDisableColor.a * dispColor_.a
				);
			}

			// enable
			msgTurnCtrl.SetEnable( true );

			// disp
			msgTurnCtrl.SetDisp( isDisp_ );

			// transform
			msgTurnCtrl.SetPos( msgDispPos );
			msgTurnCtrl.SetScale( msgDispScale );

			// color
			msgTurnCtrl.SetColor( msgColor );
			msgTurnCtrl.SetEdgeColor( msgEdgeColor );

			// cache
			Vector2 msgCanvasSize = msgDispSize / magRate;
			// dirty_check
			if (
				! msgCanvasSize.Equals( msgTurnCanvasSize_ ) ||
				restTurnNum_ != msgRestTurnNum_
			) {
				// string
				StringBuilder strBuilder = new StringBuilder();

				// font
				solritor.Font font = msgTurnCtrl.GetMessage().GetFont();

				// ready
				strBuilder.Length = 0;

				// text
				if ( restTurnNum_ <= 0 ) {
					TextObj textObj = TextMng.GetTextObj( "MES_Battle_SkillWin_Turn_Ready" );
					strBuilder.Append( textObj.GetDispText() );
				}
				else {
					TextObj textObj = TextMng.GetTextObj( "MES_Battle_SkillWin_Turn_NotReady" );
					parser_.SetPresetText( 0, restTurnNum_.ToString() );
					strBuilder.Append( parser_.ParseText( textObj.GetDispText() ) );
				}

				// resize
				string str = strBuilder.ToString();
				Vector2 expStrSize;
				float strLen = font.GetStringDrawLength( str );
				// The turn text may use 95% of its canvas width before it is shortened.
				float strMaxLen = msgCanvasSize.x * 0.95f;
				if ( strLen > strMaxLen && strLen > 0f ) {
					str = TimelineDataHelper.GetSizeReducedString( str, strLen, strMaxLen );
				}
				// clear
				font.ClearDraw();
				// center
				expStrSize = font.GetStringDrawSize( str );
				font.DrawString( str, new Vector2( expStrSize.x * -0.5f , expStrSize.y * -0.5f ), true );

				// cache
				msgTurnCanvasSize_ = msgCanvasSize;
				msgRestTurnNum_ = restTurnNum_;
			}
		}

		private Vector3 GetTurnMessageSuitableDispPos() {
			Vector3 pos;
			switch ( mode_ ) {
				case Mode.Normal:
				default:
					Vector2 iconDispSize = GetIconSuitableDispSize();
					float barArrange = baseDispSize_.y * ( mode_ == Mode.Simple ? 0.5f : 0.25f );
					float barWidth = baseDispSize_.x - ( iconDispSize.x + barArrange );

					// Right-aligns the turn text against the margin. For (300, 60): 150 - 15 - 225
					// × 0.375 × 0.5 = 92.8125, covering 50.625 to 135, which starts exactly where
					// the name area ends.
					pos.x = baseDispPos_.x + baseDispSize_.x * 0.5f + barArrange * -1f + barWidth * NORMAL_TURN_MSG_DISP_RATIO_X * -0.5f;
					pos.y = baseDispPos_.y;
					pos.z = baseDispPos_.z + MSG_OFS_Z;
					break;
				case Mode.Simple:
					// In Simple mode the turn message is collapsed to the origin, with the zero
					// size from GetTurnMessageSuitableDispSize.
					pos = Vector3.zero;
					break;
			}
			return pos;
		}

		private Vector2 GetTurnMessageSuitableDispSize() {
			Vector2 size;
			switch ( mode_ ) {
				case Mode.Normal:
				default:
					Vector2 iconDispSize = GetIconSuitableDispSize();
					float barArrange = baseDispSize_.y * ( mode_ == Mode.Simple ? 0.5f : 0.25f );
					float barWidth = baseDispSize_.x - ( iconDispSize.x + barArrange );

					// For (300, 60): 225 × 0.375 = 84.375 wide and 60 high.
					size.x = barWidth * NORMAL_TURN_MSG_DISP_RATIO_X;
					size.y = baseDispSize_.y;
					break;
				case Mode.Simple:
					size = Vector2.zero;
					break;
			}
			return size;
		}


		// etc
		private void CreateTagParser() {
			// Created once per item in Init and used only to build the not-ready turn text.
			parser_ = new TextTagParser();
			solritor.Debug.Assert( parser_ != null );
		}

		private void DestroyTagParser() {
			// The parser is cleared after PreDestroy, so a second Term does nothing here.
			if( parser_ != null ){
				parser_.PreDestroy();
				parser_ = null;
			}
		}
		#endregion // private method
	}
}
