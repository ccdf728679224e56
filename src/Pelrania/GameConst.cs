/*
 * Holds the game's shared tuning values, draw-depth Z values, UI texture coordinate tables and web
 * addresses, plus a static cache of cameras and screen metrics. SetupCameras caches the two
 * cameras, SetupResolution caches the screen size and aspect, SetupDpi caches a clamped DPI, and
 * SetupScreenInch derives physical size from the last two. The camera-size members need
 * SetupCameras first. The screen conversions need both SetupCameras and SetupResolution, and
 * SetupScreenInch needs SetupResolution and SetupDpi before it. All of this state is static and
 * seen by every caller.
 */
using UnityEngine;

namespace Pelrania {
	//==============================================================================
	// ゲーム全体で使用する定数一式
	//==============================================================================
	public class GameConst {
		//============================================================================
		// バンドルバージョン定義
		//============================================================================
		public const string BundleVersion = "1.20";
		
		//============================================================================
		// 署名検証用パブリックキー定義
		//============================================================================
		public const string PublicKey = "YOUR_STORE_PUBLIC_KEY";

		//============================================================================
		// フレームレート定義
		//============================================================================
		public const int FRAME_RATE = 60;

		//============================================================================
		// カメラ定義
		//============================================================================
		// basis
		public const float CAM_SIZE_STD = 400.0f;

		//============================================================================
		// 画面解像度定義
		//============================================================================
		// basis
		public const float DPI_STD      = 200.0f;
		/// <summary>
		/// Floor applied by SetupDpi. DPI_STD is the divisor in GetDpiRatio, so a device clamped to
		/// this floor gets a ratio of 160 / 200 = 0.8.
		/// </summary>
		public const float DPI_MIN      = 160.0f;

		//============================================================================
		// レイヤー定義
		//============================================================================
		public const int LAYER_WORLD    = 8; // worldレイヤーに配置したUI系オブジェクトは最前面に描画できないので込み入った表示に使われる
		public const int LAYER_PRERENDER = 9; // prerenderレイヤーに配置したオブジェクトはmainカメラでは描画されず専用カメラで描かれる
		public const int LAYER_NODISP = 10; // nodispレイヤーに配置したオブジェクトは非描画

		//============================================================================
		// 描画系Z定義
		//============================================================================
		// basis
		public const float P3D_BG_POS_Z                    =    0.0f;
		/// <summary>
		/// Every Z value in this block lies between the background plane at 0 and CAM_POS_Z (-20).
		/// Most scene UI bases sit at -10 or beyond.
		/// </summary>
		public const float P3D_BASE_POS_Z                  =  -10.0f;
		public const float P3D_Y_TO_Z_CO                   =    0.005f;
		public const float BACKDROP_BG_POS_Z               =    0.0f;

		// 副作用が広範囲な大域的な参照値
		public const float COMMON_DIALOG_WIN_NORMAL_BASE_POS_Z     =  -16.5f; // CommonDialogManager
		/// <summary>
		/// The three dialog tiers sit at -16.5, -18.25 and -19.25, each with a -0.2 range. Even
		/// after adding its range, no tier reaches the next tier's base.
		/// </summary>
		public const float COMMON_DIALOG_WIN_NORMAL_RANGE_Z        =   -0.2f;
		public const float COMMON_DIALOG_WIN_FRONT_BASE_POS_Z      =  -18.25f;
		public const float COMMON_DIALOG_WIN_FRONT_RANGE_Z         =   -0.2f;
		public const float COMMON_DIALOG_WIN_FOREFRONT_BASE_POS_Z  =  -19.25f;
		public const float COMMON_DIALOG_WIN_FOREFRONT_RANGE_Z     =   -0.2f;

		// secene
		public const float TITLE_LOGO_BASE_POS_Z           =  -10.0f; // TitleScene
		/// <summary>
		/// The logo base plus its range ends at -10.2, which is still short of the menu base at
		/// -10.25.
		/// </summary>
		public const float TITLE_LOGO_RANGE_Z              =   -0.2f;
		public const float TITLE_MENU_BASE_POS_Z           =  -10.25f;
		public const float TITLE_MENU_RANGE_Z              =   -0.2f;
		public const float PROLOGUE_MES_Z                  =  -10.0f; // PrologueScene
		public const float AVATAR_EDIT_UI_BASE_POS_Z       =  -16.0f; // AvatarEdit
		public const float AVATAR_EDIT_UI_RANGE_Z          =   -0.2f;
		public const float WORLDMAP_TRACK_BASE_POS_Z       =   -0.25f; // WorldMapScene
		public const float WORLDMAP_TRACK_RANGE_Z          =   -0.2f;
		public const float WORLDMAP_EYECATCH_BASE_POS_Z    =  -16.25f;
		public const float WORLDMAP_EYECATCH_RANGE_Z       =   -0.2f;
		/// <summary>
		/// The menu, item, submenu and offer bases all share -10.25. The banner at -10.5 and the
		/// scroll bar at -10.75 sit further from 0.
		/// </summary>
		public const float SHOP_BANNER_BASE_POS_Z          =  -10.5f; // ShopScene
		public const float SHOP_BANNER_RANGE_Z             =   -0.2f;
		public const float SHOP_MENU_BASE_POS_Z            =  -10.25f;
		public const float SHOP_MENU_RANGE_Z               =   -0.2f;
		public const float SHOP_ITEM_BASE_POS_Z            =  -10.25f;
		public const float SHOP_ITEM_RANGE_Z               =   -0.2f;
		public const float SHOP_SUBMENU_BASE_POS_Z         =  -10.25f;
		public const float SHOP_SUBMENU_RANGE_Z            =   -0.2f;
		public const float SHOP_OFFER_PROP_BASE_POS_Z      =  -10.25f;
		public const float SHOP_OFFER_PROP_RANGE_Z         =   -0.2f;
		public const float SHOP_SCRL_BAR_BASE_POS_Z        =  -10.75f;

		// BattleScene
		public const float BATTLE_BG_PSEUDO_SCALE          =    1.05f;
		public const float BATTLE_BG_INIT_PINCH_RATIO_CO   =    1.0f;
		public const float BATTLE_EFFECT_BASE_POS_Z        =  -15.5f;
		public const float BATTLE_EFFECT_RANGE_Z           =   -0.2f;
		public const float BATTLE_TARGET_MARKER_BASE_POS_Z =  -15.75f;
		public const float BATTLE_TARGET_MARKER_RANGE_Z    =   -0.2f;
		public const float BATTLE_STATUS_BASE_POS_Z        =  -16.0f;
		public const float BATTLE_STATUS_RANGE_Z           =   -0.2f;
		/// <summary>
		/// Status and damage share the base -16.0, while skill window, item icon, eyecatch and
		/// result share -16.5.
		/// </summary>
		public const float BATTLE_DAMAGE_BASE_POS_Z        =  -16.0f;
		public const float BATTLE_DAMAGE_RANGE_Z           =   -0.2f;
		public const float BATTLE_MENU_BASE_POS_Z          =  -16.25f;
		public const float BATTLE_MENU_RANGE_Z             =   -0.2f;
		public const float BATTLE_SKILL_WIN_BASE_POS_Z     =  -16.5f;
		public const float BATTLE_SKILL_WIN_RANGE_Z        =   -0.2f;
		public const float BATTLE_ITEM_ICON_BASE_POS_Z     =  -16.5f;
		public const float BATTLE_ITEM_ICON_RANGE_Z        =   -0.2f;
		public const float BATTLE_EYECATCH_BASE_POS_Z      =  -16.5f;
		public const float BATTLE_EYECATCH_RANGE_Z         =   -0.2f;
		public const float BATTLE_RESULT_BASE_POS_Z        =  -16.5f;
		public const float BATTLE_RESULT_RANGE_Z           =   -0.2f;
		public const float ACTION_LOG_NORMAL_BASE_POS_Z    =  -16.75f;
		public const float ACTION_LOG_NORMAL_RANGE_Z       =   -0.2f;
		/// <summary>
		/// Each action log tier is exactly 0.25 further from 0 than the matching common dialog tier
		/// (-16.5, -18.25, -19.25).
		/// </summary>
		public const float ACTION_LOG_FRONT_BASE_POS_Z     =  -18.5f;
		public const float ACTION_LOG_FRONT_RANGE_Z        =   -0.2f;
		public const float ACTION_LOG_FOREFRONT_BASE_POS_Z =  -19.5f;
		public const float ACTION_LOG_FOREFRONT_RANGE_Z    =   -0.2f;

		// TownScene
		public const float TOWN_EYECATCH_BASE_POS_Z        =  -16.25f;
		public const float TOWN_EYECATCH_RANGE_Z           =   -0.2f;
		public const float TOWN_MENU_BASE_POS_Z            =  -16.5f;
		public const float TOWN_MENU_RANGE_Z               =   -0.2f;
		/// <summary>
		/// The town scroll bar base (-17.225) falls between the item base (-17.0) and the banner
		/// base (-17.25).
		/// </summary>
		public const float TOWN_BANNER_BASE_POS_Z          =  -17.25f;
		public const float TOWN_BANNER_RANGE_Z             =   -0.2f;
		public const float TOWN_ITEM_BASE_POS_Z            =  -17.0f;
		public const float TOWN_ITEM_RANGE_Z               =   -0.2f;
		public const float TOWN_SCRL_BAR_BASE_POS_Z        =  -17.225f;

		// MainViewScene
		public const float SNAPSHOT_BASE_POS_Z             =  -17.0f;
		public const float SNAPSHOT_RANGE_Z                =   -0.2f;
		public const float PARTYLIST_ITEM_BASE_POS_Z       =  -17.0f;
		public const float PARTYLIST_ITEM_RANGE_Z          =   -0.2f;
		/// <summary>
		/// Each scroll bar base in this scene is 0.225 beyond its list's base: -17.0 goes to
		/// -17.225, and stamps go from -17.25 to -17.475.
		/// </summary>
		public const float PARTYLIST_SCRL_BAR_BASE_POS_Z   =  -17.225f;
		public const float TIMELINE_ITEM_BASE_POS_Z        =  -10.0f;
		/// <summary>
		/// This range is four times the -0.2 used elsewhere. The timeline scroll bar at -10.9 still
		/// lies beyond -10.0 - 0.8 = -10.8.
		/// </summary>
		public const float TIMELINE_ITEM_RANGE_Z           =   -0.8f;
		public const float TIMELINE_SCRL_BAR_BASE_POS_Z    =  -10.9f;
		public const float FOLLOW_ITEM_BASE_POS_Z          =  -17.0f;
		public const float FOLLOW_ITEM_RANGE_Z             =   -0.2f;
		public const float FOLLOW_SCRL_BAR_BASE_POS_Z      =  -17.225f;
		public const float STAMPLIST_BASE_POS_Z            =  -17.25f;
		public const float STAMPLIST_RANGE_Z               =   -0.2f;
		public const float STAMPLIST_SCRL_BAR_BASE_POS_Z   =  -17.475f;

		// guild
		public const float INVENTORY_BANNER_BASE_POS_Z     =  -17.25f;
		public const float INVENTORY_BANNER_RANGE_Z        =   -0.2f;
		public const float INVENTORY_ITEM_BASE_POS_Z       =  -17.0f;
		public const float INVENTORY_ITEM_RANGE_Z          =   -0.2f;
		public const float INVENTORY_SCRL_BAR_BASE_POS_Z   =  -17.5f;
		public const float MISC_ITEM_BASE_POS_Z            =  -17.0f;
		public const float MISC_ITEM_RANGE_Z               =   -0.2f;
		public const float MISC_SCRL_BAR_BASE_POS_Z        =  -17.25f;

		// misc
		public const float TELOP_POS_Z                     =  -17.75f; // Telop
		public const float TELOP_FRONT_POS_Z               =  -19.25f;
		public const float FADE_BG_NORMAL_POS_Z            =  -18.0f; // FadeBackground
		public const float FADE_BG_FRONT_POS_Z             =  -19.0f;
		public const float HOME_BASE_POS_Z                 =  -18.75f; // HomeButton
		public const float HOME_RANGE_Z                    =   -0.2f;
		public const float HOME_STAMINA_BASE_POS_Z         =  -17.75f; // HomeButton
		public const float HOME_STAMINA_RANGE_Z            =   -0.2f;

		// カメラ依存
		public const float CAM_POS_Z                       =  -20.0f;

		public const float INTV_PER_PRIO                   =   -0.002f;
		public const float SCRL_BAR_MARGIN                 =    4.0f;
		public const float SCRL_BAR_SIZE_X                 =   12.0f;
		public const float SCRL_BAR_SCALE_X                =    0.625f;
		public const float SCRL_BAR_SCALE_Y                =    0.625f;

		//============================================================================
		// UI入力検出プライオリティー設定
		//============================================================================
		public const int TOWNSMAN_MSGWIN_UI_INPUT_PRIO     = 1;
		public const int SCENE_BG_SPOT_UI_INPUT_PRIO       = 2;
		public const int AVATAR_ATARI_UI_INPUT_PRIO        = 3;
		public const float AVATAR_ATARI_UI_INPUT_PRIO_ZRESO= 0.01f;

		//============================================================================
		// フェード時間設定
		//============================================================================
		public const int FADE_TIME = 16;
		/// <summary>
		/// FADE_TIME_QUICK is half of FADE_TIME and FADE_TIME_SLOW is double it.
		/// </summary>
		public const int FADE_TIME_QUICK = 8;
		public const int FADE_TIME_SLOW = 32;

		//============================================================================
		// ゲームプレイにおける人数上限値定義
		//============================================================================
		// party
		public const int TOWN_PLAYER_MAX   = 4;
		/// <summary>
		/// These three limits are separate constants with equal values, so each one can change
		/// without moving the others.
		/// </summary>
		public const int PARTY_PLAYER_MAX  = 4;
		public const int ENEMY_MAX         = 4;

		// convention
		public const int PARTY_CONS_MAX    = 2;

		//============================================================================
		// ゲームプレイにおける文字列長さ上限値定義
		//============================================================================
		public const int PLAYER_NAME_LEN_MAX  = 20;
		public const int FOLLOW_SEARCH_NAME_LEN_MAX = 20;
		public const int ITEM_OFFER_COMMENT_LEN_MAX = 32;

		//============================================================================
		// ゲームプレイにおけるその他の上限値定義
		//============================================================================
		public const float ITEM_BUY_PRICE_RATIO_CO     = 2.0f;
		/// <summary>
		/// The buy coefficient 2.0 and the sell coefficient 0.5 are reciprocals of each other.
		/// </summary>
		public const float ITEM_SELL_PRICE_RATIO_CO    = 0.5f;
		/// <summary>
		/// The offer price bounds are inclusive-looking integers from 10 to 10000. Only their
		/// values are fixed here.
		/// </summary>
		public const int ITEM_OFFER_PRICE_MIN          =   10;
		public const int ITEM_OFFER_PRICE_MAX          = 10000;
		public const int ITEM_OFFER_DURATION_DAYS      =    7;
		public const int TIMELINE_QUERY_NUM            =   20;
		public const int TIMELINE_NEXT_QUERY_THRES     =    5;
		public const int STAMP_NUM                     =   37;
		public const int STAMP_FORBID_SECONDS          =   60;
		public const int MAX_STAMINA_INC               =   10;
		public const int DUNGEON_TIMELINE_SAVE_MAX     =   10;
		public const int DUNGEON_AUTOPILOT_REDUCE_STAMINA = 1;
		public const int BATTLE_TURN_LIMIT             =  100;
		/// <summary>
		/// The viewable rarity-sum range (2 to 4) lies entirely inside the suitable range (2 to
		/// 10).
		/// </summary>
		public const int SYNTHESIZE_SUITABLE_RARITY_SUM_MIN = 2;
		public const int SYNTHESIZE_SUITABLE_RARITY_SUM_MAX = 10;
		public const int SYNTHESIZE_VIEWABLE_RARITY_SUM_MIN = 2;
		public const int SYNTHESIZE_VIEWABLE_RARITY_SUM_MAX = 4;
		public const int SYNTHESIZE_REDUCE_HOURS            = 1;
		public const int OFFER_ADD_SLOT_NUM            =    1;
		public const int FOLLOW_ADD_SLOT_NUM           =    5;
		public const int INVENTORY_ADD_SLOT_NUM        =    5;
		public const int SYNTHESIZE_REDUCE_PRICE       =   50;
		public const int OFFER_SLOT_PRICE              =   50;
		public const int FOLLOW_SLOT_PRICE             =   20;
		public const int INVENTORY_SLOT_PRICE          =   20;
		public const int STAMINA_RECOVERY_PRICE        =   50;
		public const float AVATAR_SCALE_STD            =    0.375f;
		public const float ATTENDANT_SCALE_STD         =    0.375f;
		/// <summary>
		/// The standard avatar height is twice its width (120 to 60). Avatar and attendant share
		/// the same 0.375 scale.
		/// </summary>
		public const float AVATAR_HEIGHT_STD           =  120.0f;
		public const float AVATAR_WIDTH_STD            =   60.0f;
		public const float LONG_TOUCH_TIME             =   0.2f;
		public const float LISTITEM_SCALE              =   1.1f;

		//============================================================================
		// 画面配置アライン時際して定義
		//============================================================================
		public enum AlignH {
			/// <summary>
			/// The members take the implicit values 0, 1 and 2 in declaration order. The same holds
			/// for AlignV.
			/// </summary>
			Left,
			Center,
			Right,
		};
		public enum AlignV {
			Top,
			Center,
			Bottom,
		};

		//============================================================================
		// 共通ボタンタイプ定義
		//============================================================================
		public enum CommonButtonType {
			/// <summary>
			/// The declared order Affirmative, Negative, Important, Select matches the order of the
			/// four button tables concatenated inside CommonRoundButtonsUvs.
			/// </summary>
			Affirmative,
			Negative,
			Important,
			Select,
		}

		// color
		public static Color BLACK_COLOR              = new Color(0.0f, 0.0f, 0.0f);
		/// <summary>
		/// Color is a struct and cannot be a C# const, so these are static fields. They are
		/// writable, so an assignment changes the color for every later reader.
		/// </summary>
		public static Color GRAY_OUT_COLOR           = new Color(0.5f, 0.5f, 0.5f);
		public static Color HIGHLIGHT0_COLOR         = new Color(1.0f, 0.75f, 0.75f);
		public static Color HIGHLIGHT1_COLOR         = new Color(0.75f, 1.0f, 1.0f);
		/// <summary>
		/// Both gray-out highlights are the matching highlight scaled by 0.5 per channel. For
		/// example, 0.75 becomes 0.375, the same halving that GRAY_OUT_COLOR shows on white.
		/// </summary>
		public static Color GRAY_OUT_HIGHLIGHT0_COLOR= new Color(0.5f, 0.375f, 0.375f);
		public static Color GRAY_OUT_HIGHLIGHT1_COLOR= new Color(0.375f, 0.5f, 0.5f);
		public static Color HOME_MSG_COLOR           = new Color(1.0f, 1.0f, 0.843f);
		public static Color HOME_MSG_COLOR_ON        = new Color(1.0f, 0.863f, 0.706f);

		//============================================================================
		// URL定義
		//============================================================================
		public static readonly string URL_BASE_JP           = "http://game-jp.example/";
		public static readonly string URL_BASE_EN           = "http://game-en.example/";
		public static readonly string CO_URL_BASE_JP        = "http://www.company.example/";
		public static readonly string CO_URL_BASE_EN        = "http://www.company.example/en/";

		/// <summary>
		/// Evaluated on every access, so a locale change takes effect at once. Only an exact match
		/// with "JP_Japanese" picks the Japanese base; any other locale string gets the English
		/// base.
		/// </summary>
		public static string URL_BASE {
			get {
				if (LocaleManager.GetLocale() == "JP_Japanese") {
					return URL_BASE_JP;
				} else {
					return URL_BASE_EN;
				}
			}
		}

		public static string CO_URL_BASE {
			get {
				if (LocaleManager.GetLocale() == "JP_Japanese") {
					return CO_URL_BASE_JP;
				} else {
					return CO_URL_BASE_EN;
				}
			}
		}

		/// <summary>
		/// Each URL is rebuilt on access by plain concatenation onto a base that ends in a slash,
		/// while the suffixes have no leading slash. Removing that trailing slash would join the
		/// path segments directly.
		/// </summary>
		public static string OFFICIAL_PAGE_URL     { get { return URL_BASE; } }
		public static string PLAYING_GUIDE_URL     { get { return URL_BASE + "guide/"; } }
		public static string ENHANCE_GUIDE_URL     { get { return URL_BASE + "guide/weapon/index.php#weapon02"; } }
		public static string DECLINE_GUIDE_URL     { get { return URL_BASE + "guide/weapon/index.php#weapon03"; } }
		public static string SYNTHESIZE_GUIDE_URL  { get { return URL_BASE + "guide/weapon/index.php#weapon04"; } }
		public static string FRIENDSHIP_GUIDE_URL  { get { return URL_BASE + "guide/party/index.php#friendrank"; } }
		public static string ESSENCE_GUIDE_URL     { get { return URL_BASE + "guide/battle/index.php#elements"; } }
		public static string USER_POLICY_URL       { get { return CO_URL_BASE + "conditions/"; } }
		public static string PRIVACY_POLICY_URL    { get { return CO_URL_BASE + "privacypolicy/app.html"; } }
		/// <summary>
		/// FUND_URL and TRADING_URL read CO_URL_BASE_JP directly, so unlike the others they do not
		/// follow the locale switch.
		/// </summary>
		public static string FUND_URL              { get { return CO_URL_BASE_JP + "fund/pelrania.html"; } }
		public static string TRADING_URL           { get { return CO_URL_BASE_JP + "trading/"; } }

		//============================================================================
		// 共通UV定義
		//============================================================================
		// util
		public static float[] CommonEmptyUvs = {
			0.0f, 0.0f,
			0.0f, 0.0f,
			0.0f, 0.0f,
			0.0f, 0.0f,
		};
		public static float[] CommonFullUvs = {
			0.0f, 0.0f,
			1.0f, 0.0f,
			0.0f, 0.0f,
			1.0f, 0.0f,
		};
		// button
		public static float[] CommonAffirmativeButtonUvs = {
			0.00390625f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.000f, 0.0f, // array
			0.125f, 0.0f,
			0.00390625f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.125f, 0.0f, // array
			0.125f, 0.0f,
			0.00390625f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.6250f, 0.0f, // array
			0.125f, 0.0f,
		};
		/// <summary>
		/// Like CommonAffirmativeButtonUvs, this table holds three 8-float blocks (24 floats), each
		/// made of a size part and an array part. Across its blocks, only the first size value and
		/// the first array value change.
		/// </summary>
		public static float[] CommonNegativeButtonUvs = {
			0.10546875f, 0.03125f, // size
			0.03125f, 0.03125f,
			0.000f, 0.0f, // array
			0.125f, 0.0f,
			0.10546875f, 0.03125f, // size
			0.03125f, 0.03125f,
			0.125f, 0.0f, // array
			0.125f, 0.0f,
			0.47265625f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.18750f, 0.0f, // array
			0.125f, 0.0f,
		};
		public static float[] CommonImportantButtonUvs = {
			0.20703125f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.000f, 0.0f, // array
			0.125f, 0.0f,
			0.20703125f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.125f, 0.0f, // array
			0.125f, 0.0f,
			0.47265625f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.31250f, 0.0f, // array
			0.125f, 0.0f,
		};
		public static float[] CommonSelectButtonUvs = {
			0.30859375f, 0.03125f, // size
			0.03125f, 0.03125f,
			0.000f, 0.0f, // array
			0.125f, 0.0f,
			0.30859375f, 0.03125f, // size
			0.03125f, 0.03125f,
			0.125f, 0.0f, // array
			0.125f, 0.0f,
			0.30859375f, 0.03125f, // size
			0.03125f, 0.03125f,
			0.125f, 0.0f, // array
			0.125f, 0.0f,
		}; // size=024
		/// <summary>
		/// Twelve 8-float blocks that repeat CommonAffirmativeButtonUvs, CommonNegativeButtonUvs,
		/// CommonImportantButtonUvs and CommonSelectButtonUvs value for value, in that order. A
		/// change to any of those four tables needs the same change here.
		/// </summary>
		public static float[] CommonRoundButtonsUvs = {
			0.00390625f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.000f, 0.0f, // array
			0.125f, 0.0f,
			0.00390625f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.125f, 0.0f, // array
			0.125f, 0.0f,
			0.00390625f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.625f, 0.0f, // array
			0.125f, 0.0f,
			0.10546875f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.000f, 0.0f, // array
			0.125f, 0.0f,
			0.10546875f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.125f, 0.0f, // array
			0.125f, 0.0f,
			0.47265625f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.18750f, 0.0f, // array
			0.125f, 0.0f,
			0.20703125f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.000f, 0.0f, // array
			0.125f, 0.0f,
			0.20703125f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.125f, 0.0f, // array
			0.125f, 0.0f,
			0.47265625f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.31250f, 0.0f, // array
			0.125f, 0.0f,
			0.30859375f, 0.03125f, // size
			0.03125f, 0.03125f,
			0.000f, 0.0f, // array
			0.125f, 0.0f,
			0.30859375f, 0.03125f, // size
			0.03125f, 0.03125f,
			0.125f, 0.0f, // array
			0.125f, 0.0f,
			0.30859375f, 0.03125f, // size
			0.03125f, 0.03125f,
			0.125f, 0.0f, // array
			0.125f, 0.0f,
		};
		/// <summary>
		/// The L and R connective tables each hold two blocks with array starts of 0.25 and 0.375,
		/// and they differ only in the first size value. The C table keeps one array start and
		/// changes the first size value between its blocks.
		/// </summary>
		public static float[] CommonConnectiveLButtonUvs = {
			0.20703125f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.250f, 0.0f, // array
			0.125f, 0.0f,
			0.20703125f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.375f, 0.0f, // array
			0.125f, 0.0f,
		};
		public static float[] CommonConnectiveCButtonUvs = {
			0.265625f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.843750f, 0.0f, // array
			0.125f, 0.0f,
			0.375f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.843750f, 0.0f, // array
			0.125f, 0.0f,
		};
		public static float[] CommonConnectiveRButtonUvs = {
			0.30859375f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.250f, 0.0f, // array
			0.125f, 0.0f,
			0.30859375f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.375f, 0.0f, // array
			0.125f, 0.0f,
		};
		/// <summary>
		/// Backward's first size values match those of the Affirmative and Negative tables, and
		/// Forward's match Important and Select. All four blocks share the array start 0.5.
		/// </summary>
		public static float[] CommonBackwardButtonUvs = {
			0.00390625f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.500f, 0.0f, // array
			0.125f, 0.0f,
			0.10546875f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.500f, 0.0f, // array
			0.125f, 0.0f,
		};
		public static float[] CommonForwardButtonUvs = {
			0.20703125f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.500f, 0.0f, // array
			0.125f, 0.0f,
			0.30859375f, 0.03125f,  // size
			0.03125f, 0.03125f,
			0.500f, 0.0f, // array
			0.125f, 0.0f,
		};
		/// <summary>
		/// Go and Stop each keep one size across both blocks and change the array start, whereas
		/// Step keeps the array start and changes the size.
		/// </summary>
		public static float[] CommonGoButtonUvs = {
			0.40234375f, 0.0f,  // size
			0.0625f, 0.0f,
			0.0f, 0.0f, // array
			0.125f, 0.0f,
			0.40234375f, 0.0f,  // size
			0.0625f, 0.0f,
			0.125f, 0.0f, // array
			0.125f, 0.0f,
		};
		public static float[] CommonStopButtonUvs = {
			0.40625f, 0.0f,  // size
			0.0625f, 0.0f,
			0.25f, 0.0f, // array
			0.125f, 0.0f,
			0.40625f, 0.0f,  // size
			0.0625f, 0.0f,
			0.3750f, 0.0f, // array
			0.125f, 0.0f,
		};
		public static float[] CommonStepButtonUvs = {
			0.109375f, 0.0f,  // size
			0.0625f, 0.0f,
			0.625f, 0.0f, // array
			0.125f, 0.0f,
			0.171875f, 0.0f,  // size
			0.0625f, 0.0f,
			0.625f, 0.0f, // array
			0.125f, 0.0f,
		};
		/// <summary>
		/// Radio and check box tables share the array start 0.8828125. Their array step 0.1171875
		/// is exactly twice the 0.05859375 size value.
		/// </summary>
		public static float[] CommonRadioButtonUvs = {
			0.02734375f, 0.0f,  // size
			0.05859375f, 0.0f,
			0.8828125f, 0.0f, // array
			0.1171875f, 0.0f,
			0.08593750f, 0.0f,  // size
			0.05859375f, 0.0f,
			0.8828125f, 0.0f, // array
			0.1171875f, 0.0f,
		};
		public static float[] CommonCheckBoxUvs = {
			0.14453125f, 0.0f,  // size
			0.05859375f, 0.0f,
			0.8828125f, 0.0f, // array
			0.1171875f, 0.0f,
			0.203125f, 0.0f,  // size
			0.05859375f, 0.0f,
			0.8828125f, 0.0f, // array
			0.1171875f, 0.0f,
		};
		// textinput
		public static float[] CommonTextInputUvs = {
			0.46875f, 0.0234375f, // size
			0.046875f, 0.0234375f,
			0.000f, 0.046875f, // array
			0.093750f, 0.046875f,
			0.46875f, 0.0234375f, // size
			0.046875f, 0.0234375f,
			0.000f, 0.046875f, // array
			0.093750f, 0.046875f,
		};
		// list
		public static float[] CommonListUvs = {
			0.00390625f, 0,  // body size
			0.2500f, 0.0f,
			0.75585938f, 0.0078125f, // body array
			0.1093750f, 0.0078125f,
		};
		/// <summary>
		/// A single 8-float block holding one size part and one array part. Integer literals such
		/// as 0 convert implicitly to float in this initializer.
		/// </summary>
		public static float[] CommonListBarUvs = {
			0.00390625f, 0, // bar size
			0.01953125f, 0,
			0.8984375f, 0, // bar array
			0.0390625f, 0,
		};
		// navigation
		public static float[] CommonNaviBarUvs = {
			0.41015625f, 0, // bar size
			0.03125f, 0,
			0.5078125f, 0, // bar array
			0.0625f, 0,
		};
		// dialog
		public static float[] CommonDialogWinUvs = {
			0.265625f, 0.03125f,
			0.03125f, 0.03125f,
			0.625f, 0.0625f,
			0.0625f, 0.0625f
		};
		/// <summary>
		/// The sum 0.625f + 0.03125f is a constant expression folded at compile time to 0.65625.
		/// </summary>
		public static float[] CommonDialogTailLLUvs = {
			0.421875f, 0f,
			0.03125f, 0f,
			0.625f + 0.03125f, 0f,
			0.0625f, 0f
		};
		public static float[] CommonDialogTailRUvs = {
			0.46484375f, 0f,
			0.03125f, 0f,
			0.6875f + 0.03125f, 0f,
			0.0625f, 0f
		};
		/// <summary>
		/// Four blocks tagged L, C, R and COM. The L block repeats CommonDialogTailLLUvs exactly,
		/// while the R block differs from CommonDialogTailRUvs in its first value.
		/// </summary>
		public static float[] CommonDialogTailUvs = {
			// L
			0.421875f, 0f,
			0.03125f, 0f,
			0.625f + 0.03125f, 0f,
			0.0625f, 0f,
			// C
			0.375f, 0f,
			0.03125f, 0f,
			0.625f + 0.03125f, 0f,
			0.0625f, 0f,
			// R
			0.421875f, 0f,
			0.03125f, 0f,
			0.6875f + 0.03125f, 0f,
			0.0625f, 0f,
			// COM
			0.375f, 0f,
			0.03125f, 0f,
			0.6875f + 0.03125f, 0f,
			0.0625f, 0f
		};
		// shop
		public static float[] CommonShopMainBarUvs = {
			0.5761719f, 0.029296875f, // bar size
			0.03125f, 0.029296875f,
			0.1953125f, 0, // bar array
			0.109375f, 0,
		};
		/// <summary>
		/// Shares the main bar's first size pair and differs from it in the second size pair and in
		/// the array part.
		/// </summary>
		public static float[] CommonShopSubBarUvs = {
			0.5761719f, 0.029296875f, // bar size
			0.03125f, 0.02734375f,
			0.31640625f, 0, // bar array
			0.1171875f, 0,
		};
		/// <summary>
		/// Identical to CommonListBarUvs except for the first array value (0.953125 instead of
		/// 0.8984375).
		/// </summary>
		public static float[] CommonInventoryBarUvs = {
			0.00390625f, 0, // bar size
			0.01953125f, 0,
			0.953125f, 0, // bar array
			0.0390625f, 0,
		};
		// scroll
		public static float[] CommonScrollBarUvs = {
			0.21875f, 0.15625f,
			0.25f, 0.15625f,
			0.21875f, 0.15625f,
			0.25f, 0.15625f,
		};
		// battle
		public static float[] CommonBattleButtonsUvs = {
			0.203125f, 0.0546875f,  // size
			0.078125f, 0.0546875f,
			0.000f, 0.0f, // array
			0.1171875f, 0.0f,
			0.203125f, 0.0546875f,  // size
			0.078125f, 0.0546875f,
			0.125f, 0.0f, // array
			0.1171875f, 0.0f,
			0.203125f, 0.0546875f,  // size
			0.078125f, 0.0546875f,
			0.359375f, 0.0f, // array
			0.1171875f, 0.0f,
			0.203125f, 0.0546875f,  // size
			0.078125f, 0.0546875f,
			0.000f, 0.0f, // array
			0.1171875f, 0.0f,
			0.203125f, 0.0546875f,  // size
			0.078125f, 0.0546875f,
			0.125f, 0.0f, // array
			0.1171875f, 0.0f,
			0.203125f, 0.0546875f,  // size
			0.078125f, 0.0546875f,
			0.359375f, 0.0f, // array
			0.1171875f, 0.0f,
			0.406250f, 0.0546875f,  // size
			0.078125f, 0.0546875f,
			0.000f, 0.0f, // array
			0.1171875f, 0.0f,
			0.406250f, 0.0546875f,  // size
			0.078125f, 0.0546875f,
			0.125f, 0.0f, // array
			0.1171875f, 0.0f,
			0.406250f, 0.0546875f,  // size
			0.078125f, 0.0546875f,
			0.359375f, 0.0f, // array
			0.1171875f, 0.0f,
			0.609375f, 0.0546875f,  // size
			0.078125f, 0.0546875f,
			0.000f, 0.0f, // array
			0.1171875f, 0.0f,
			0.609375f, 0.0546875f,  // size
			0.078125f, 0.0546875f,
			0.125f, 0.0f, // array
			0.1171875f, 0.0f,
			0.609375f, 0.0546875f,  // size
			0.078125f, 0.0546875f,
			0.359375f, 0.0f, // array
			0.1171875f, 0.0f,
			0.812500f, 0.0546875f,  // size
			0.078125f, 0.0546875f,
			0.000f, 0.0f, // array
			0.1171875f, 0.0f,
			0.812500f, 0.0546875f,  // size
			0.078125f, 0.0546875f,
			0.125f, 0.0f, // array
			0.1171875f, 0.0f,
			0.812500f, 0.0546875f,  // size
			0.078125f, 0.0546875f,
			0.359375f, 0.0f, // array
			0.1171875f, 0.0f,
			0.000f, 0.0546875f,  // size
			0.078125f, 0.0546875f,
			0.000f, 0.0f, // array
			0.1171875f, 0.0f,
			0.000f, 0.0546875f,  // size
			0.078125f, 0.0546875f,
			0.125f, 0.0f, // array
			0.1171875f, 0.0f,
			0.000f, 0.0546875f,  // size
			0.078125f, 0.0546875f,
			0.359375f, 0.0f, // array
			0.1171875f, 0.0f,
		};
		public static float[] CommonBattleBarUvs = {
			0.5859375f, 0.0390625f, // bar size
			0.0625f, 0.03125f,
			0.515625f, 0, // bar array
			0.078125f, 0,
		};

		//============================================================================
		// その他定数定義
		//============================================================================
		private static Camera mainCamera_, worldCamera_;
		/// <summary>
		/// Starts as (0, 0), so the first SetupResolution call on any non-zero screen sees a change
		/// and sets changeReso_.
		/// </summary>
		private static Vector2 reso_;
		/// <summary>
		/// Holds width divided by height as cached by SetupResolution. Both camera-screen getters
		/// multiply by it.
		/// </summary>
		private static float aspectX_;
		/// <summary>
		/// Stays 0 until SetupDpi runs. After that it is never below DPI_MIN.
		/// </summary>
		private static float dpi_;
		private static Vector2 inch_;
		private static float diagonalInch_;
		private static float scaleByScreenInch_;
		private static bool changeReso_ = false;
		/// <summary>
		/// Defaults to 300 and is only read or written through the wheelScrollRadius property.
		/// </summary>
		private static float wheelScrollRadius_ = 300.0f;

		//============================================================================
		// カメラセットアップ
		//============================================================================
		public static void SetupCameras() {
			// Camera.main is the first enabled camera tagged MainCamera. It is resolved once here
			// and cached, so a camera created or retagged later is only picked up if this runs
			// again.
			mainCamera_ = Camera.main;

			// GameObject.Find matches by exact name among active objects only. The world camera
			// object must therefore be active and named exactly "World Camera" when this is
			// called.
			GameObject go = GameObject.Find("World Camera");
			solritor.Debug.Assert(go);
			worldCamera_ = go.GetComponent<Camera>();
		}

		public static Camera mainCamera {
			get { return mainCamera_; }
		}

		public static Camera worldCamera {
			get { return worldCamera_; }
		}

		/// <summary>
		/// Only LAYER_WORLD (8) selects the world camera. Every other value, including the default
		/// 0 and the prerender or nodisp layers, returns the main camera.
		/// </summary>
		public static Camera GetCamera(int layer = 0) {
			if (layer == LAYER_WORLD) {
				return worldCamera_;
			} else {
				return mainCamera_;
			}
		}

		/// <summary>
		/// Reads and writes the cached camera directly, so SetupCameras must have run first.
		/// Writing this value changes GetResolutionRatio and every conversion built on it.
		/// </summary>
		public static float mainCameraSize {
			get { return mainCamera_.orthographicSize; }
			set { mainCamera_.orthographicSize = value; }
		}

		public static float worldCameraSize {
			get { return worldCamera_.orthographicSize; }
			set { worldCamera_.orthographicSize = value; }
		}

		public static Vector2 mainCameraScreen {
			get {
				// The orthographic size is half the visible height, so it is doubled here. For
				// example, a size of 400 on a 1920x1080 screen gives a visible area of 1422.2 by
				// 800 world units.
				float sz = mainCameraSize * 2.0f;

				return new Vector2(sz * aspectX_, sz);
			}
		}

		public static Vector2 worldCameraScreen {
			get {
				// Shares aspectX_ with mainCameraScreen, so this width also comes from the screen
				// aspect cached by SetupResolution rather than from the camera's own aspect.
				float sz = worldCameraSize * 2.0f;

				return new Vector2(sz * aspectX_, sz);
			}
		}

		//============================================================================
		// データセットアップ
		//============================================================================
		// basis
		public static void SetupResolution() {
			Vector2 reso = new Vector2(Screen.width, Screen.height);

			// Recomputes only when the screen size differs from the cached one, so calling this
			// every frame is cheap. The flag records whether this particular call saw a change.
			if (reso_ != reso) {
				reso_ = reso;
				// For a 1920x1080 screen this gives 1920 / 1080 ≈ 1.778.
				aspectX_ = reso_.x / reso_.y;
				changeReso_ = true;
			} else {
				// The flag is cleared on each unchanged call, so changeResolution reports true
				// only until the next SetupResolution call.
				changeReso_ = false;
			}
		}

		public static bool changeResolution {
			get { return changeReso_; }
		}

		public static Vector2 GetResolution() {
			return reso_;
		}

		public static float GetResolutionRatio() {
			// Gives pixels per world unit along y. With a 1080-pixel height and a camera size of
			// 400, the ratio is 1080 / 800 = 1.35.
			return reso_.y / (mainCameraSize * 2.0f);
		}

		public static Rect GetScreenRangeRect() {
			Vector2 reso = GetResolution();
			float ratio = GetResolutionRatio();

			// Returns the screen in world units, centred on the origin. For 1920x1080 at ratio
			// 1.35, the width is 1422.2 and the height 800, giving the corners (-711.1, -400) and
			// (711.1, 400).
			return Rect.MinMaxRect(reso.x / ratio * -0.5f, reso.y / ratio * -0.5f, reso.x / ratio * 0.5f, reso.y / ratio * 0.5f);
		}

		public static Vector2 GetWorldPosByScreenPos(Vector2 screenPos) {
			float ratio = GetResolutionRatio();
			// Moves the origin from the (0, 0) screen corner to the screen centre, then scales
			// pixels to world units. For example, (1920, 1080) becomes (960, 540) and then (711.1,
			// 400) at ratio 1.35.
			Vector2 vec = screenPos - reso_ * 0.5f;

			return vec / ratio;
		}

		public static Vector2 GetScreenPosByWorldPos(Vector2 worldPos) {
			float ratio = GetResolutionRatio();
			Vector2 screenPos;
			Vector2 vec = worldPos * ratio;

			// This is the exact inverse of GetWorldPosByScreenPos: (711.1, 400) times 1.35 gives
			// (960, 540), and adding half of 1920x1080 returns (1920, 1080).
			screenPos = reso_ * 0.5f + vec;
			return screenPos;
		}

		// other
		public static void SetupDpi() {
			// Unity reports 0 here when the DPI is unknown. The clamp turns that, and any low
			// reading, into 160 so that later divisions by dpi_ stay finite.
			dpi_ = Screen.dpi;
			if (dpi_ < DPI_MIN) {
				dpi_ = DPI_MIN;
			}
		}

		public static float GetDpi() {
			return dpi_;
		}

		public static float GetDpiRatio() {
			return dpi_ / DPI_STD;
		}

		public static void SetupScreenInch() {
			// Uses reso_ and dpi_, so SetupResolution and SetupDpi must run first, and this must
			// run again after either value changes. For example, 1920x1080 at 400 DPI gives 4.8 by
			// 2.7 inches and a diagonal of about 5.507.
			inch_ = reso_ / dpi_;
			diagonalInch_ = inch_.magnitude;
			// A linear scale with 0.5 at zero inches that grows by 0.07 per diagonal inch. The
			// 5.507-inch example above gives 0.5 + 0.3855 ≈ 0.886.
			scaleByScreenInch_ = 0.5f + diagonalInch_ * 0.07f;
		}

		public static Vector2 GetScreenInch() {
			return inch_;
		}

		public static float GetScreenDiagonalInch() {
			return diagonalInch_;
		}

		public static float scaleByScreenInch {
			get { return scaleByScreenInch_; }
		}

		public static float wheelScrollRadius {
			get { return wheelScrollRadius_; }
			// Stores the value as given, with no clamping. The 300 default applies until a caller
			// sets it.
			set { wheelScrollRadius_ = value; }
		}
	}
}
