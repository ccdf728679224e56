/*
 * Builds, animates and lays out a battle result screen made of a window, an OK button, two
 * three-line stat panels, four telop sprites, title and item rows, party avatars and ingredient
 * icons, all positioned relative to one shared display rectangle. The constructor registers every
 * control with UIMng, and a caller is expected to call SetMode, SetupIngredientItems and
 * SetShopID, then InitMove, then StartMove, and to poll IsButtonDecide, IsIconButtonDecide and
 * GetResultItemID while calling Update every frame. InitMove fills the per-mode data, and each
 * Update recomputes baseDispPos_ and baseDispSize_, advances the ProcMove timeline, runs the
 * one-shot makable-equipment search, and then pushes visibility, position and size to every
 * control. mode_ and moveStep_ together decide what each part shows, and PreDestroy releases
 * everything.
 */
namespace Pelrania
{
	using UnityEngine;
	using solritor;
	using System;
	using System.Text;
	using System.Collections.Generic;
	
	/// <summary>
	/// Each instance owns a window whose name carries a per-instance number, while the button,
	/// button-text, message and telop control lists are registered and looked up under their fixed
	/// names.
	/// </summary>
	public class BattleResultDisplay : BattlePartsBase
	//####################################################################################
	//##
	//##    バトルパーツ：リザルト表示クラス
	//##
	//####################################################################################
	{
		//========================================================================
		//;	定数
		//========================================================================
		private const float					WIN_POS_Z				= -16.50f;		//	表示位置(Z)

		/// <summary>
		/// These Z values form a fixed ladder: window -16.50, titles and items -16.52, avatars and
		/// icons -16.54, messages -16.56, button -16.58, button text -16.60 and telops -16.68.
		/// Changing one can reorder how the parts stack.
		/// </summary>
		private const float					BTN_POS_Z				= -16.58f;		//	表示位置(Z)
		private const float					BTN_MSG_POS_Z			= -16.60f;		//	表示位置(Z)
		/// <summary>
		/// The button width is this fraction of the resolution width divided by the resolution
		/// ratio; for example 1280 * 0.375 / 1.0 = 480.
		/// </summary>
		private const float					BTN_DISP_RATIO_X		= 0.375f;		//	表示サイズ(横比率)

		/// <summary>
		/// Also serves as the divisor for the button-text scale, so a button drawn 96 high gives
		/// its text a scale of 96 / 64 = 1.5.
		/// </summary>
		private const float					BTN_DISP_SIZE_Y			= 64.0f;		//	表示サイズ(縦)
		private const float					BTN_MSG_RES_SIZE_Y		= 64.0f;		//	リソースサイズ(縦)

		private const float					MSG_POS_Z				= -16.56f;		//	表示位置(Z)

		/// <summary>
		/// The message scale is the panel height divided by 144, and the canvas width is then
		/// enlarged by the inverse of that scale so the text is laid out in resource units.
		/// </summary>
		private const float					MSG_RES_SIZE_Y			= 144.0f;		//	リソースサイズ(縦)
		private const float					MSG_DISP_SIZE_Y			= 112.0f;		//	表示サイズ(縦)

		/// <summary>
		/// Number of frames a changed number keeps its pop counter after it changes in the stat
		/// panels.
		/// </summary>
		private const int					MSG_UP_TIME				= 16;			//	アップ時間
		/// <summary>
		/// With this at 0.0 every pop scale works out to 1.0, so the size tags stay at their base
		/// values of 125 and 100.
		/// </summary>
		private const float					MSG_UP_ADD_SCALE		= 0.0f;			//	アップ時加算スケール

		private const float					TELOP_POS_Z				= -16.68f;		//	表示位置(Z)

		private const float					TELOP_DISP_SIZE_X		= 128.0f;		//	表示サイズ(横)
		private const float					TELOP_DISP_SIZE_Y		= 128.0f;		//	表示サイズ(縦)
		private const float					TELOP_RES_SIZE_X		= 128.0f;		//	リソースサイズ(横)
		private const float					TELOP_RES_SIZE_Y		= 128.0f;		//	リソースサイズ(縦)

		private const float					TITLE_POS_Z				= -16.52f;		//	表示位置(Z)
		/// <summary>
		/// Passed to each title's SetDispRangeZ as the Z spread given to its own sub-objects.
		/// </summary>
		private const float					TITLE_RANGE_Z			= -0.20f;		//	オブジェクト間のZレンジ

		private const float					ITEM_POS_Z				= -16.52f;		//	表示位置(Z)
		private const float					ITEM_RANGE_Z			= -0.20f;		//	オブジェクト間のZレンジ

		private const float					AVATAR_POS_Z			= -16.54f;		//	表示位置(Z)
		private const float					AVATAR_SCALE_STD		= 0.5f;			//	基準スケール

		private const float					ING_ICON_POS_Z			= -16.54f;		//	表示位置(Z)
		/// <summary>
		/// Caps how many ingredient icons CreateIngredientIcon makes, and also serves as the upper
		/// bound of the random start offset for avatar animations.
		/// </summary>
		private const int					ING_ICON_DISP_MAX		= 60;			//	ディスプレイが収めるアイテムの個数
		/// <summary>
		/// Icon width and height are both taken from the item row height, not its width, so the
		/// icons are square.
		/// </summary>
		private const float					ING_ICON_DISP_SIZE_RATIO_X = 0.75f;		//	アイテムの横サイズ(基準縦比率)
		private const float					ING_ICON_DISP_SIZE_RATIO_Y = 0.75f;		//	アイテムの縦サイズ(基準縦比率)
		/// <summary>
		/// Scales both the icon grid spacing and the icon size; at 15 icons or fewer the size is
		/// 0.75 * 0.8125 = 0.609375 of an item row height.
		/// </summary>
		private const float					ING_ICON_LIMIT_SIZE_RATIO = 0.8125f;	//	アイテムの最大サイズ比率
		/// <summary>
		/// Frames an icon stays enlarged after it appears; the first visible frame already
		/// decrements it to 15, giving a scale of 1 + 0.75 * 15 / 16 = 1.703125.
		/// </summary>
		private const int					ING_ICON_UP_TIME		= 16;			//	アップ時間
		/// <summary>
		/// Frames between successive icon reveals in the Win_Ing timeline, so icon i appears when
		/// the sub-step counter reaches 10 * i.
		/// </summary>
		private const int					ING_ICON_UP_INTERVAL	= 10;			//	アップインターバル
		private const float					ING_ICON_UP_ADD_SCALE	= 0.75f;		//	アップ時加算スケール


		//========================================================================
		//;	データ構造
		//========================================================================
		private struct BtnInfo
		{
			/// <summary>
			/// Combined with isDisp_ and IsButtonValid every frame; setting it false hides the
			/// button even in WaitInput.
			/// </summary>
			public bool						isDisp;							//	表示フラグ
			public bool						isOperate;						//	操作フラグ
			public bool						isPress;						//	押下フラグ

			public UIWindowButtonCtrl		btnCtrl;						//	ウィンドウボタン
			public UIMessageCtrl			msgCtrl;						//	メッセージ
			public string					msgText;						//	メッセージテキスト
			public Vector2					msgCanvasSize;					//	メッセージ窓サイズ

			public BtnInfo( bool _isDisp, bool _isOperate, bool _isPress )
			{
				this.isDisp				= _isDisp;
				this.isOperate			= _isOperate;
				this.isPress			= _isPress;

				this.btnCtrl			= null;
				this.msgCtrl			= null;
				this.msgText			= null;
				this.msgCanvasSize		= Vector2.zero;
			}
		}

		private struct MsgInfo
		{
			/// <summary>
			/// Per-panel switch, ANDed with isDisp_ and IsMessageValid; Init sets it true for both
			/// panels.
			/// </summary>
			public bool						isDisp;							//	表示フラグ

			public UIMessageCtrl			msgCtrl;						//	メッセージ

			/// <summary>
			/// Current values shown in the panel. SetupMessageDisp overwrites them every visible
			/// frame by interpolating between the src and dst values with moveRatio.
			/// </summary>
			public int						level;
			public int						valueToNextLevel;
			public int						acquiredValue;
			public long						totalValue;

			/// <summary>
			/// Values from the last redraw. Setting any of them to -1 forces a redraw on the next
			/// frame and skips the pop effect for that change, because pops only start when the old
			/// value is 0 or more.
			/// </summary>
			public int						msgLevel;						//	メッセージ：レベル
			public int						msgValueToNextLevel;			//	メッセージ：レベルアップまで
			public int						msgAcquiredValue;				//	メッセージ：獲得値
			public Vector2					msgCanvasSize;					//	メッセージ：窓サイズ

			/// <summary>
			/// Frames left on each number's pop effect, each reloaded with MSG_UP_TIME when the
			/// number changes and counted down once per visible frame.
			/// </summary>
			public int						levelUpCount;					//	メッセージ：レベル値更新時の上昇カウント
			public int						valueToNextLevelUpCount;		//	メッセージ：値更新時の上昇カウント
			public int						acquiredValueUpCount;			//	メッセージ：値更新時の上昇カウント

			/// <summary>
			/// Interpolation endpoints: at moveRatio 0 the panel shows src, at 1 it shows dst. The
			/// dst level always equals src here, so the level number never animates and only jumps
			/// when ProcMove increments it.
			/// </summary>
			public int						srcLevel;
			public int						dstLevel;
			public int						srcValueToNextLevel;
			public int						dstValueToNextLevel;
			public int						srcAcquiredValue;
			public int						dstAcquiredValue;
			public long						srcTotalValue;
			public long						dstTotalValue;
			/// <summary>
			/// Set when the gained amount covers the remaining requirement; ProcMove reads it at
			/// the end of a ramp to choose between the level-up branch and the finish branch.
			/// </summary>
			public bool						isLevelUp;

			/// <summary>
			/// Fraction of the ramp completed, from 0 to 1, set only by ProcMove.
			/// </summary>
			public float					moveRatio;

			public MsgInfo( bool _isDisp )
			{
				this.isDisp					= _isDisp;

				this.msgCtrl				= null;

				this.level					= 0;
				this.valueToNextLevel		= 0;
				this.acquiredValue			= 0;
				this.totalValue				= 0;

				this.msgLevel				= 0;
				this.msgValueToNextLevel	= 0;
				this.msgAcquiredValue		= 0;
				this.msgCanvasSize			= Vector2.zero;

				this.levelUpCount			= 0;
				this.valueToNextLevelUpCount = 0;
				this.acquiredValueUpCount	= 0;

				this.srcLevel				= 0;
				this.dstLevel				= 0;
				this.srcValueToNextLevel	= 0;
				this.dstValueToNextLevel	= 0;
				this.srcAcquiredValue		= 0;
				this.dstAcquiredValue		= 0;
				this.srcTotalValue			= 0;
				this.dstTotalValue			= 0;
				this.isLevelUp				= false;

				this.moveRatio				= 0.0f;
			}
		}

		private struct SprInfo
		{
			public bool						isDisp;							//	表示フラグ

			public UISpriteCtrl				sprCtrl;						//	スプライト

			public SprInfo( bool _isDisp )
			{
				this.isDisp = _isDisp;

				this.sprCtrl = null;
			}
		}

		/// <summary>
		/// Because AvatarInfo is a class, list elements can be modified in place; MsgInfo, BtnInfo
		/// and SprInfo are structs, so their fields are always written through the array element
		/// and never through a local copy.
		/// </summary>
		private class AvatarInfo
		{
			public bool						isDisp;							//	表示フラグ

			public AvatarModel				model;							//	アバター

			public AvatarInfo( bool _isDisp )
			{
				this.isDisp = _isDisp;

				this.model = null;
			}
		}

		private class IconInfo
		{
			public bool						isDisp;							//	表示フラグ

			public ShopStockItemIcon		icon;							//	アイテム

			/// <summary>
			/// Set to ING_ICON_UP_TIME when ProcMove first reveals the icon, then decremented in
			/// SetupIngredientIconDisp while the icon is visible.
			/// </summary>
			public int						upCount;						//	上昇カウント

			public IconInfo( bool _isDisp )
			{
				this.isDisp = _isDisp;

				this.icon = null;

				this.upCount = 0;
			}
		}


		//========================================================================
		//;	定型定義
		//========================================================================
		//-----------------------------------------------
		//	共通定型
		//-----------------------------------------------
		//	ウィンドウ初期化情報
		static private UIWindowBuildInfo[] g_winInfoList =
		{
			new UIWindowBuildInfo( "WinBRD",
				Vector3.zero, Vector2.zero,
				GameConst.CommonListUvs, false,
				"common/button_01", string.Empty ),
		};

		//	ボタン初期化情報
		static private UIWindowButtonBuildInfo[] g_btnInfoList =
		{
			//	押下時に表示フラグを無効にし、操作フラグは思考ルーチン側で無効にする
			new UIWindowButtonBuildInfo( "BtnBRDDec",
				Vector3.zero, Vector2.zero,
				GameConst.CommonAffirmativeButtonUvs, true,
				0, 1, 0,
				"common/button_01", string.Empty ),
		};
		//ボタンテキスト初期化情報
		static private UIMessageBuildInfo[] g_btnMsgInfoList =
		{
			new UIMessageBuildInfo( "MsgBRDDec",
				Vector3.zero, Vector2.one, null ),
		};
		//	ボタンメッセージ情報
		static private Color				g_msgColor				= Color.black;

		//	メッセージ初期化情報
		static private Vector2				g_msgPitch				= new Vector2( 0.0f, 40.0f );
		/// <summary>
		/// Entries must stay in MSG_ID order, because Init matches list index i with msgInfoes_[i].
		/// </summary>
		static private UIMessageBuildInfo[]	g_msgInfoList =
		{
			new UIMessageBuildInfo( "MsgBRDLev",
				Vector3.zero, Vector2.one, null ),
			new UIMessageBuildInfo( "MsgBRDSta",
				Vector3.zero, Vector2.one, null ),
		};

		//	テロップ
		static private UISpriteBuildInfo[]	g_telopInfoList =
		{
			new UISpriteBuildInfo( "TelBRDCle",
				Vector3.zero, Vector2.zero,
				"clear_01", "result/result_clear.uss", string.Empty ),
			new UISpriteBuildInfo( "TelBRDDef",
				Vector3.zero, Vector2.zero,
				"clear_01", "result/result_clear02.uss", string.Empty ),
			new UISpriteBuildInfo( "TelBRDLUp",
				Vector3.zero, Vector2.zero,
				"anime_1", "result/result_lvup.uss", string.Empty ),
			new UISpriteBuildInfo( "TelBRDSUp",
				Vector3.zero, Vector2.zero,
				"anime_1", "result/result_stup.uss", string.Empty ),
		};

		//ボタンID
		public enum BTN_ID
		{
			/// <summary>
			/// BTN_ID.NUM sizes btnInfoes_ and the loops over g_btnInfoList and g_btnMsgInfoList,
			/// so those lists need at least that many entries.
			/// </summary>
			DECIDE,

			NUM,
		};

		//	メッセージID
		private enum MSG_ID
		{
			/// <summary>
			/// LEVEL and STAMINA are hard-wired into the ProcMove timeline: the level panel ramps
			/// first, then the stamina panel.
			/// </summary>
			LEVEL,
			STAMINA,

			NUM,
		}

		//	テロップID
		private enum TELOP_ID
		{
			/// <summary>
			/// Order must match g_telopInfoList, since Init binds the sprite at list index i to
			/// telopInfoes_[i].
			/// </summary>
			CLEAR,
			DEFEATED,
			LEVEL_UP,
			MAX_STAMINA_UP,

			NUM,
		}

		//	タイトルID
		private enum TITLE_ID
		{
			/// <summary>
			/// ACQUIRED_EXP is built but IsTitleValid never shows it. The title value is also cast
			/// to ITEM_ID when sizing titles.
			/// </summary>
			ACQUIRED_EXP,
			ACQUIRED_ING,
			MAKABLE_EQUIP,

			NUM,
		}

		//	アイテムID
		private enum ITEM_ID
		{
			/// <summary>
			/// Init and SetupItemDisp use the literal indexes 2 (ING) and 3 (EQUIP), so reordering
			/// this enum breaks those branches.
			/// </summary>
			LEVEL,
			STAMINA,
			ING,
			EQUIP,

			NUM,
		}

		//	モードの種類
		public enum Mode
		{
			/// <summary>
			/// Win_Exp plays the stat-panel and avatar timeline, Win_Ing reveals ingredient icons
			/// one by one, and Lose shows the defeat telop with all icons visible at once.
			/// </summary>
			Win_Exp,		//	勝利：貢献ばかりを強調
			Win_Ing,		//	勝利：作成ばかり強調
			Lose,			//	敗北

			Num,
		}

		//	動作ステップ
		private enum MoveStep
		{
			/// <summary>
			/// The declaration order matters: IsTelopValid, IsTitleValid and IsItemValid compare
			/// steps with &gt;=, treating Play and WaitInput as later than Idle.
			/// </summary>
			Idle,			//	アイドル
			Play,			//	再生中
			WaitInput,		//	入力待ち

			Num,
		}

		//-----------------------------------------------
		//	静的グローバル変数
		//-----------------------------------------------
		//--------------------------------------------------------
		//!	@brief              固有値の取得
		//--------------------------------------------------------
		static private int totalIndex_ = 0;

		//：パーサー
		private TextTagParser						parser_;
		/// <summary>
		/// Chooses the ProcMove branch, every Is*Valid check, the window texture and the layout;
		/// set it before InitMove, which reads it to decide what to create.
		/// </summary>
		private Mode								mode_;					//	モード
		/// <summary>
		/// Created in Init under a name suffixed with totalIndex_, so each instance finds its own
		/// window; for example the first instance gets "WinBRD_0".
		/// </summary>
		private UIWindowCtrl						winCtrl_;				//	窓

		private BtnInfo[]							btnInfoes_;				//	ボタンの情報

		private MsgInfo[]							msgInfoes_;				//	メッセージの情報

		private SprInfo[]							telopInfoes_;			//	テロップの情報

		private ShopStockTitle[]					titles_;				//	タイトル

		private ShopStockItem[]						items_;					//	アイテム

		private List<AvatarInfo>					avatarInfoes_;			//	アバターの情報

		private List<IconInfo>						ingIconInfoes_;			//	素材アイコンの情報

		/// <summary>
		/// Recomputed at the start of every Update and read by every position getter, so positions
		/// computed outside Update use the previous frame's values.
		/// </summary>
		private Vector3								baseDispPos_;			//	基準表示位置
		private Vector2								baseDispSize_;			//	基準表示サイズ
		/// <summary>
		/// moveStep_ and moveCount_ are the main state; moveSubStep_ and moveSubCount_ hold the
		/// position within the current mode's timeline and are reset by either Change method.
		/// </summary>
		private MoveStep							moveStep_;				//	動作ステップ
		private int									moveCount_;				//	動作カウント

		private int									moveSubStep_;			//	動作ステップ(予備)
		private int									moveSubCount_;			//	動作カウント(予備)

		/// <summary>
		/// Copy of the inventory ingredient counts taken by SetupIngredientItems, used only by the
		/// makable-equipment check.
		/// </summary>
		private Dictionary<string, int>				invIngItems_;			//	所持素材アイテム一覧
		/// <summary>
		/// Count per acquired ingredient ID, so two drops of the same ID give a value of 2. An
		/// empty dictionary also decides whether the "none" ingredient row is shown.
		/// </summary>
		private Dictionary<string, int>				acqIngItems_;			//	獲得素材アイテム一覧
		private string								shopID_;				//	工房ID

		/// <summary>
		/// 0 means idle, 1 means a search is pending and 2 means the search is done. InitMove sets
		/// it to 1 so the next Update runs the search.
		/// </summary>
		private int									makableEquipCheckStep_;	//	作成可能な装備のチェック：ステップ
		/// <summary>
		/// First equipment ID that passed every check, or empty. It controls both the MAKABLE_EQUIP
		/// title and the EQUIP item row.
		/// </summary>
		private string								makableEquipID_;		//	作成可能な装備のチェック：装備ID

		/// <summary>
		/// Stays true once an icon button is pressed until the caller calls ResetIconButtonDecide;
		/// resultItemID_ holds the ID of the most recent press.
		/// </summary>
		private bool								isIconButtonDecide_;	//	アイコンボタン決定
		private string								resultItemID_;			//	リザルトで選択されたアイテム


		//--------------------------------------------------------
		//!	@brief              構築
		//--------------------------------------------------------
		public BattleResultDisplay()
		: base()
		{
			// Init registers every UI control, so constructing an instance has side effects on
			// UIMng that only PreDestroy undoes.
			this.Init();
		}

		//--------------------------------------------------------
		//!	@brief              廃棄
		//--------------------------------------------------------
		public void PreDestroy()
		{
			//	終了化
			this.Term();
		}

		//--------------------------------------------------------
		//!	@brief              構築
		//--------------------------------------------------------
		private void Init()
		{
			// Post-increment, so instances are numbered 0, 1, 2 and so on for as long as the
			// process runs.
			int						totalIndex						= totalIndex_++;

			mode_							= Mode.Win_Exp;
			baseDispPos_					= Vector3.zero;
			baseDispSize_					= Vector2.zero;
			// Sets the step to Idle and zeroes all counters before any control exists, so an
			// Update before InitMove does nothing in ProcMove.
			this.ChangeMoveStep( MoveStep.Idle );

			invIngItems_					= new Dictionary<string, int>();
			acqIngItems_					= new Dictionary<string, int>();
			shopID_							= string.Empty;

			makableEquipCheckStep_			= 0;
			makableEquipID_					= string.Empty;

			isIconButtonDecide_				= false;
			resultItemID_					= string.Empty;

			//	窓
			string					winName							=
				g_winInfoList[0].name_ + "_" + totalIndex;
			// Buttons and messages start visible and operable in their own flags, while telops
			// start hidden until ProcMove reveals them.
			int						btnNum							= (int) BTN_ID.NUM;
			btnInfoes_						= new BtnInfo[btnNum];
			for( int i = 0; i < btnNum; i++ )
			{
				btnInfoes_[i]				= new BtnInfo( true, true, false );
			}
			int						msgNum							= (int) MSG_ID.NUM;
			msgInfoes_						= new MsgInfo[msgNum];
			for( int i = 0; i < msgNum; i++ )
			{
				msgInfoes_[i]				= new MsgInfo( true );
			}
			int						telopNum						= (int) TELOP_ID.NUM;
			telopInfoes_					= new SprInfo[telopNum];
			for( int i = 0; i < telopNum; i++ )
			{
				// Telops stay hidden until the timeline sets isDisp, even though IsTelopValid may
				// already allow them.
				telopInfoes_[i]				= new SprInfo( false );
			}

			avatarInfoes_ = new List<BattleResultDisplay.AvatarInfo>();

			ingIconInfoes_ = new List<BattleResultDisplay.IconInfo>();

			// The shared template is cloned and renamed before registration, so the static list is
			// never modified and the lookup by winName finds this instance's window.
			UIWindowBuildInfo		windowInfo						= g_winInfoList[0].Clone();
			windowInfo.name_ = winName;
			UIMng.GetInstance().AddWindow( windowInfo );
			winCtrl_						= (UIWindowCtrl) UIMng.GetInstance().SearchControlByName( winName );

			//	ボタン
			UIMng.GetInstance().AddWindowButtonList( g_btnInfoList );
			// Controls are looked up by their fixed build names, and the index i pairs
			// g_btnInfoList[i] with btnInfoes_[i]. A lookup that returns null leaves the slot
			// empty, and SetupButtonDisp then skips it.
			for( int i = 0; i < btnNum; i++ )
			{
				UIWindowButtonCtrl	ctrl								= (UIWindowButtonCtrl) UIMng.GetInstance().SearchControlByName( g_btnInfoList[i].name_ );
				if( ctrl != null )
				{
					btnInfoes_[i].btnCtrl							= ctrl;
				}
			}
			UIMng.GetInstance().AddMessageList( g_btnMsgInfoList );
			for( int i = 0; i < btnNum; i++ )
			{
				UIMessageCtrl	ctrl								= (UIMessageCtrl) UIMng.GetInstance().SearchControlByName( g_btnMsgInfoList[i].name_ );
				if( ctrl != null )
				{
					btnInfoes_[i].msgCtrl							= ctrl;
					// Only DECIDE exists; its text is set once here from the OK dialog string and
					// never redrawn.
					switch( (BTN_ID)i )
					{
						case	BTN_ID.DECIDE:
						//--------------------------------------------
						ctrl.StartMessage( TextMng.GetTextObj( "MES_Dialog_OK" ).GetDispText( 0 ) );
						break;
					}
				}
			}
			// The message controls get a fixed text colour here; their text is drawn directly
			// through the font in SetupMessageDisp.
			UIMng.GetInstance().AddMessageList( g_msgInfoList );
			for( int i = 0; i < msgNum; i++ )
			{
				UIMessageCtrl	ctrl								= (UIMessageCtrl) UIMng.GetInstance().SearchControlByName( g_msgInfoList[i].name_ );
				if( ctrl != null )
				{
					msgInfoes_[i].msgCtrl							= ctrl;
					ctrl.SetColor( g_msgColor );
				}
			}
			UIMng.GetInstance().AddSpriteList( g_telopInfoList );
			for( int i = 0; i < telopNum; i++ )
			{
				UISpriteCtrl	ctrl								= (UISpriteCtrl) UIMng.GetInstance().SearchControlByName( g_telopInfoList[i].name_ );
				if( ctrl != null )
				{
					telopInfoes_[i].sprCtrl							= ctrl; 
					if( ctrl.GetSprite() != null )
					{
						// Telop animations play once with no looping, and each sprite index is
						// pushed 0.002 further along Z.
						ctrl.GetSprite().SetAnimLoop( false );
						ctrl.GetSprite().SetPosZIntervalPerIndex( -0.002f );
					}
					// Automatic ticking is turned off because SetupTelopDisp advances each telop
					// one tick per frame, and only while it is visible.
					ctrl.SetAutoTickAnim( false );
				}
			}

			//	タイトル
			int titleNum = (int) TITLE_ID.NUM;
			titles_							= new ShopStockTitle[titleNum];
			for( int i = 0; i < titleNum; i++ )
			{
				string					name							= string.Empty;
				switch( (TITLE_ID) i )
				{
					case	TITLE_ID.ACQUIRED_EXP:
					//----------------------------------------
					name											= TextMng.GetTextObj( "MES_Battle_Result_Title_AcquiredExp" ).GetDispText( 0 );
					break;
					case	TITLE_ID.ACQUIRED_ING:
					//----------------------------------------
					name											= TextMng.GetTextObj( "MES_Battle_Result_Title_AcquiredIng" ).GetDispText( 0 );
					break;
					case	TITLE_ID.MAKABLE_EQUIP:
					//----------------------------------------
					name											= TextMng.GetTextObj( "MES_Battle_Result_Title_MakableEquip" ).GetDispText( 0 );
					break;
				}
				// Titles show no number and cannot be folded; only their name text differs per
				// TITLE_ID.
				titles_[i]										= new ShopStockTitle( i, null, null );
				titles_[i].SetMode( ShopStockTitle.Mode.NoNumber );
				titles_[i].SetItemName( name );
				titles_[i].SetFoldable( false );
			}

			//	アイテム
			int itemNum = (int) ITEM_ID.NUM;
			items_							= new ShopStockItem[itemNum];
			for( int i = 0; i < itemNum; i++ )
			{
				items_[i]										= new ShopStockItem( i, null, null );
				// Every item except index 3 (EQUIP) uses the SmallBasePrice and QuestReward modes;
				// EQUIP gets the default mode and, further down, an icon button.
				items_[i].SetMode( ( i != 3 ) ? ShopStockItem.Mode.SmallBasePrice | ShopStockItem.Mode.QuestReward : default( ShopStockItem.Mode ) );
				items_[i].SetItemID( string.Empty );
				if( i == 2 )
				{
					// Index 2 (ING) permanently shows the "none" text at size 125; IsItemValid
					// shows this row only when nothing was acquired.
					items_[i].SetItemKey( "<size=125>" + TextMng.GetTextObj( "MES_Equip_None" ).GetDispText( 0 ) + "</size>" );
				}
				if( i == 3 )
				{
					// Only the EQUIP row has an icon button, so it is the only item whose press
					// SetupItemDisp can report.
					items_[i].SetIconButtonUse(true);
				}
			}

			//	テキストパーサーの作成
			this.CreateTagParser();
		}

		//--------------------------------------------------------
		//!	@brief              終了化
		//--------------------------------------------------------
		private void Term()
		{
			//	テキストパーサーの破棄
			this.DestroyTagParser();
			//	アイテム
			this.DestroyIngredientIcon();
			//	アバター
			this.DestroyAvatar();

			// Teardown runs in reverse dependency order: parser, icons, avatars, items and titles
			// first, then the UIMng lists and the window.
			if( items_ != null )
			{
				for( int i = 0; i < (int)ITEM_ID.NUM; i++ )
				{
					if( items_[i] != null )
					{
						items_[i].PreDestroy();
						items_[i] = null;
					}
				}
				items_							= null;
			}

			if( titles_ != null )
			{
				for( int i = 0; i < (int) TITLE_ID.NUM; i++ )
				{
					if( titles_[i] != null )
					{
						titles_[i].PreDestroy();
						titles_[i] = null;
					}
				}
				titles_ = null;
			}

			// These deletions go by the same fixed-name lists used for registration in Init.
			UIMng.GetInstance().DeleteSpriteList( g_telopInfoList );
			UIMng.GetInstance().DeleteMessageList( g_msgInfoList );
			UIMng.GetInstance().DeleteMessageList( g_btnMsgInfoList );
			UIMng.GetInstance().DeleteWindowButtonList( g_btnInfoList );
			if( winCtrl_ != null )
			{
				UIMng.GetInstance().DeleteControl( winCtrl_ );
				winCtrl_ = null;
			}

			// Nulling the collections makes SetUIEnable, SetDisp and most Setup methods return
			// early through their null checks after teardown.
			ingIconInfoes_	= null;
			avatarInfoes_	= null;
			telopInfoes_	= null;
			msgInfoes_		= null;
			btnInfoes_		= null;

			acqIngItems_	= null;
			invIngItems_	= null;
		}

		//--------------------------------------------------------
		//!	@brief              更新
		//--------------------------------------------------------
		public void Update()
		{
			//	共通値を取得
			baseDispPos_	= this.GetSuitableDispPos();
			// Both base values are read from the bar sizes and resolution every frame, so a
			// resolution change is picked up on the next Update.
			baseDispSize_	= this.GetSuitableDispSize();
			//	動作処理
			this.ProcMove();
			//	作成可能か判定
			this.ProcMakableEquipCheck();
			//	各種コントロールの値設定
			this.SetupBaseDisp();
			// Runs after ProcMove and the equipment check, so any flag or step they change is
			// reflected on screen in the same frame. Avatars and icons are laid out last.
			this.SetupButtonDisp();
			this.SetupMessageDisp();
			this.SetupTelopDisp();
			this.SetupTitleDisp();
			this.SetupItemDisp();
			this.SetupAvatarDisp();
			this.SetupIngredientIconDisp();
		}

		//--------------------------------------------------------
		//!	@brief              UI 操作の有効化をセット
		//!								有効／無効		：表示・非表示に関わらず操作できる
		//--------------------------------------------------------
		new public void SetUIEnable( bool isUIEnable )
		{
			//	：窓
			if( winCtrl_ != null )
			{
				// Avatars and ingredient icons are not touched here; only the window, button,
				// messages, telops, titles and items are enabled or disabled.
				winCtrl_.SetEnable( isUIEnable );
			}
			//	：ボタン
			if( btnInfoes_ != null )
			{
				for( int i = 0; i < (int) BTN_ID.NUM; i++ )
				{
					if( btnInfoes_[i].btnCtrl != null )
					{
						btnInfoes_[i].btnCtrl.SetEnable( isUIEnable );
					}
					if( btnInfoes_[i].msgCtrl != null )
					{
						btnInfoes_[i].msgCtrl.SetEnable( isUIEnable );
					}
				}
			}

			//	：メッセージ
			if( msgInfoes_ != null )
			{
				for( int i = 0; i < (int) MSG_ID.NUM; i++ )
				{
					if( msgInfoes_[i].msgCtrl != null )
					{
						msgInfoes_[i].msgCtrl.SetEnable( isUIEnable );
					}
				}
			}

			//	：テロップ
			if( telopInfoes_ != null )
			{
				for( int i = 0; i < (int) TELOP_ID.NUM; i++ )
				{
					if( telopInfoes_[i].sprCtrl != null )
					{
						telopInfoes_[i].sprCtrl.SetEnable( isUIEnable );
					}
				}
			}

			//	：タイトル
			if( titles_ != null )
			{
				for( int i = 0; i < (int) TITLE_ID.NUM; i++ )
				{
					if( titles_[i] != null )
					{
						titles_[i].SetUIEnable( isUIEnable );
					}
				}
			}

			//	：アイテム
			if( items_ != null )
			{
				for( int i = 0; i < (int) ITEM_ID.NUM; i++ )
				{
					if( items_[i] != null )
					{
						items_[i].SetUIEnable( isUIEnable );
					}
				}
			}
		}

		//--------------------------------------------------------
		//!	@brief              見た目の表示・非表示
		//!								表示中で操作できる	：表示・非表示に関わらず操作できる
		//!								表示中で操作不可能	：メッセージだけになる
		//!								非表示中			：非表示・操作不可能
		//--------------------------------------------------------
		public override void SetDisp( bool isDisp )
		{
			// Defaults to animated, non-immediate visibility changes.
			this.SetDisp( isDisp, false );
		}
		public override void SetDisp( bool isDisp, bool isImmediately )
		{
			// isDisp_ is stored first because every Setup*Disp method ANDs it into its own
			// visibility each frame.
			isDisp_			= isDisp;
			//	：窓
			if( winCtrl_ != null )
			{
				winCtrl_.SetDisp( isDisp_, isImmediately );
			}
			//	：ボタン
			if( btnInfoes_ != null )
			{
				for( int i = 0; i < (int) BTN_ID.NUM; i++ )
				{
					if( btnInfoes_[i].btnCtrl != null )
					{
						// Applies the same condition that SetupButtonDisp reapplies every frame,
						// but passes isImmediately, which the per-frame path never does.
						btnInfoes_[i].btnCtrl.SetDisp(
							isDisp_ && btnInfoes_[i].isDisp && this.IsButtonValid( (BTN_ID) i ), isImmediately );
					}
					if( btnInfoes_[i].msgCtrl != null )
					{
						btnInfoes_[i].msgCtrl.SetDisp(
							isDisp_ && btnInfoes_[i].isDisp && this.IsButtonValid( (BTN_ID) i ), isImmediately );
					}
				}
			}

			//	：メッセージ
			if( msgInfoes_ != null )
			{
				for( int i = 0; i < (int) MSG_ID.NUM; i++ )
				{
					if( msgInfoes_[i].msgCtrl != null )
					{
						msgInfoes_[i].msgCtrl.SetDisp(
							isDisp_ && msgInfoes_[i].isDisp && this.IsMessageValid( (MSG_ID) i ), isImmediately );
					}
				}
			}
			//	：テロップ
			if( telopInfoes_ != null )
			{
				for( int i = 0; i < (int) TELOP_ID.NUM; i++ )
				{
					if( telopInfoes_[i].sprCtrl != null )
					{
						telopInfoes_[i].sprCtrl.SetDisp(
							isDisp_ && telopInfoes_[i].isDisp && this.IsTelopValid( (TELOP_ID) i ), isImmediately );
					}
				}
			}

			//	：タイトル
			if( titles_ != null )
			{
				for( int i = 0; i < (int) TITLE_ID.NUM; i++ )
				{
					if( titles_[i] != null )
					{
						titles_[i].SetDisp( isDisp_ && this.IsTitleValid( (TITLE_ID) i ), isImmediately );
					}
				}
			}
			//	：アイテム
			if( items_ != null )
			{
				for( int i = 0; i < (int) ITEM_ID.NUM; i++ )
				{
					if( items_[i] != null )
					{
						items_[i].SetDisp( isDisp_ && this.IsItemValid( (ITEM_ID) i ), isImmediately );
					}
				}
			}
			//	：アバター
			if( avatarInfoes_ != null )
			{
				int num = avatarInfoes_.Count;
				for( int i = 0; i < num; i++ )
				{
					if( avatarInfoes_[i] != null && avatarInfoes_[i].model != null )
					{
						avatarInfoes_[i].model.SetDisp( isDisp_ && avatarInfoes_[i].isDisp && this.IsAvatarValid( i ), isImmediately );
					}
				}
			}
			//	：素材
			if( ingIconInfoes_ != null )
			{
				int num = ingIconInfoes_.Count;
				for( int i = 0; i < num; i++ )
				{
					if( ingIconInfoes_[i] != null && ingIconInfoes_[i].icon != null )
					{
						ingIconInfoes_[i].icon.SetDisp( isDisp_ && ingIconInfoes_[i].isDisp && this.IsIngredientIconValid( i ), isImmediately );
					}
				}
			}
		}

		//--------------------------------------------------------
		//!	@brief              見た目の表示状態を取得
		//--------------------------------------------------------
		new public bool IsDisp()
		{
			return isDisp_;
		}

		//--------------------------------------------------------
		//!	@brief              モードをセット
		//--------------------------------------------------------
		public void SetMode( Mode mode )
		{
			mode_	= mode;
		}

		//--------------------------------------------------------
		//!	@brief              モードを取得
		//--------------------------------------------------------
		public Mode GetMode()
		{
			return mode_;
		}

		//--------------------------------------------------------
		//!	@brief              動作の初期化
		//--------------------------------------------------------
		public void InitMove()
		{
			// Only Win_Exp prepares stat panels and avatars; Win_Ing and Lose build the ingredient
			// icons instead. Neither branch clears what the other built earlier.
			switch( mode_ )
			{
			case Mode.Win_Exp:
				{
					if( msgInfoes_ != null )
					{
						// A null player makes every level value 0, and then any acquired
						// experience counts as a level-up because 0 is required.
						PlayerData			player = PlayerMng.GetInstance().MyPlayer;
						for( int i = 0; i < (int) MSG_ID.NUM; i++ )
						{
							int				level								= 0;
							int				valueToNextLevel					= 0;
							int				acquiredValue						= 0;
							long			totalValue							= 0;
							switch( (MSG_ID) i )
							{
							case	MSG_ID.LEVEL:
								//--------------------------------
								level											= ( player != null ) ? player.GetCurrentJobLevel() : 0;
								valueToNextLevel								= ( player != null ) ? player.GetCurrentJobExpToNextLevel() : 0;
								acquiredValue									= BattleAcquisitionData.Acquisition.Exp;
								totalValue										= ( player != null ) ? player.GetCurrentJobTotalExp() : 0;
								break;
							case	MSG_ID.STAMINA:
								//--------------------------------
								level											= StaminaData.GetMaxStamina();
								valueToNextLevel								= StaminaData.GetExpToNextLevel() - StaminaData.GetExp();
								acquiredValue									= DungeonMng.GetInstance().GetCurrentFloor();
								totalValue										= StaminaData.GetTotalExp();
								break;
							}
							// Whatever the panel showed before, its current values now start at
							// the freshly read state.
							msgInfoes_[i].level									= level;
							msgInfoes_[i].valueToNextLevel						= valueToNextLevel;
							msgInfoes_[i].acquiredValue							= acquiredValue;
							msgInfoes_[i].totalValue							= totalValue;

							// Setting these to -1 forces a full redraw on the first visible frame
							// without triggering the pop effect.
							msgInfoes_[i].msgLevel								= -1;
							msgInfoes_[i].msgValueToNextLevel					= -1;
							msgInfoes_[i].msgAcquiredValue						= -1;

							msgInfoes_[i].levelUpCount							= 0;
							msgInfoes_[i].valueToNextLevelUpCount				= 0;
							msgInfoes_[i].acquiredValueUpCount					= 0;

							// Worked example: 30 remaining and 50 gained takes the level-up branch
							// with 0 remaining, 20 carried over and the total raised by 30; 10
							// gained instead leaves 20 remaining, 0 carried and the total raised
							// by 10.
							msgInfoes_[i].srcLevel								= level;
							msgInfoes_[i].srcValueToNextLevel					= valueToNextLevel;
							msgInfoes_[i].srcAcquiredValue						= acquiredValue;
							msgInfoes_[i].srcTotalValue							= totalValue;
							if( acquiredValue >= valueToNextLevel )
							{
								msgInfoes_[i].dstLevel							= level;
								msgInfoes_[i].dstValueToNextLevel				= 0;
								msgInfoes_[i].dstAcquiredValue					= acquiredValue - valueToNextLevel;
								msgInfoes_[i].dstTotalValue						= totalValue +valueToNextLevel;
								msgInfoes_[i].isLevelUp							= true;
							}
							else
							{
								msgInfoes_[i].dstLevel							= level;
								msgInfoes_[i].dstValueToNextLevel				= valueToNextLevel - acquiredValue;
								msgInfoes_[i].dstAcquiredValue					= 0;
								msgInfoes_[i].dstTotalValue						= totalValue +acquiredValue;
								msgInfoes_[i].isLevelUp							= false;
							}

							msgInfoes_[i].moveRatio								= 0;
						}
					}
					// Rebuilds the avatars from the current party every time InitMove runs in this
					// mode.
					this.CreateAvatar();
				}
				break;
			case Mode.Win_Ing:
			case Mode.Lose:
				{
					// Icons are rebuilt from BattleAcquisitionData; in Lose they start visible,
					// and in Win_Ing they start hidden for the timeline to reveal.
					this.CreateIngredientIcon();
				}
				break;
			}
			if( winCtrl_ != null )
			{
				// The window switches to full UVs and picks its wall texture by mode; the template
				// is cloned so the static entry stays unchanged.
				UIWindowBuildInfo winInfo = g_winInfoList[0].Clone();
				winInfo.uvs_ = GameConst.CommonFullUvs;
				winInfo.resPath_ = ( mode_ == Mode.Win_Exp ) ? "common/result_wall" : "common/common_wall";
				winCtrl_.Reload( winInfo );
			}
			// Arms the one-shot equipment search, which runs on the next Update, and clears any
			// result and icon press left from a previous run.
			makableEquipCheckStep_				= 1;
			makableEquipID_						= string.Empty;
			isIconButtonDecide_					= false;
			resultItemID_						= string.Empty;

			// Returns to Idle so nothing animates until StartMove.
			this.ChangeMoveStep( MoveStep.Idle );
		}

		//--------------------------------------------------------
		//!	@brief              動作の開始
		//--------------------------------------------------------
		public void StartMove()
		{
			// Every telop is rewound, including ones that may never be shown in the current mode,
			// so each plays from its first frame when revealed.
			for( int i = 0; i < (int) TELOP_ID.NUM; i++ )
			{
				this.RestartTelopAnim( ( TELOP_ID )i );
			}
			// Entering Play resets the sub-step to 0, which starts the mode's timeline from the
			// beginning.
			this.ChangeMoveStep( MoveStep.Play );
		}

		//--------------------------------------------------------
		//!	@brief              読み込み素材一覧のセット
		//--------------------------------------------------------
		public void SetupIngredientItems()
		{
			// Must run before the equipment search runs (the first Update after InitMove), because
			// the search reads both dictionaries only once.
			invIngItems_.Clear();
			foreach( KeyValuePair<string, int> pair in InventoryData.Inventory.IngredientItems )
			{
				invIngItems_.Add( pair.Key, pair.Value );
			}
			acqIngItems_.Clear();
			foreach( string itemID in BattleAcquisitionData.Acquisition.IngredientItems )
			{
				// Duplicate IDs in the acquisition list increase the count; for example [A, B, A]
				// gives A = 2, B = 1.
				if( acqIngItems_.ContainsKey( itemID ) )
				{
					acqIngItems_[itemID]++;
				}
				else
				{
					acqIngItems_.Add( itemID, 1 );
				}
			}
		}

		//--------------------------------------------------------
		//!	@brief              工房IDの設定
		//--------------------------------------------------------
		public void SetShopID( string shopID )
		{
			// The equipment search stays pending until this holds an ID present in
			// ShopData.ShopList.
			shopID_ = shopID;
		}

		//--------------------------------------------------------
		//!	@brief              動作処理
		//--------------------------------------------------------
		private void ProcMove()
		{
			// Timing note: the counters are bumped at the end of every call, including the call
			// that changed sub-step. The first frame of a new sub-step therefore sees a count of
			// 1, and a wait of ">= N" lasts N - 1 further frames.
			switch( moveStep_ )
			{
			//------------------------------------------------
			case	MoveStep.Idle:
			//------------------------------------------------
			break;
			//------------------------------------------------
			case	MoveStep.Play:
			//------------------------------------------------
				switch( mode_ )
				{
				//----------------------------
				case	Mode.Win_Exp:
				//----------------------------
					switch( moveSubStep_ )
					{
					//----------------------------
					case	0:
					//----------------------------
						if( moveSubCount_ >= 10 )
						{
							// Sub-step 0 waits about 10 frames, then plays the clear sound and
							// reveals the CLEAR telop; sub-step 1 holds for about 60 frames.
							SoundManager.Play( "SD_CLEAR01" );
							telopInfoes_[(int) TELOP_ID.CLEAR].isDisp = true;
							this.ChangeMoveSubStep( 1 );
						}
					break;
					//----------------------------
					case	1:
					//----------------------------
						if( moveSubCount_ >= 60 )
						{
							this.ChangeMoveSubStep( 10 );
						}
					break;
					//----------------------------
					case	10:
					//----------------------------
						msgInfoes_[(int) MSG_ID.LEVEL].moveRatio = moveSubCount_ *1.0f /60.0f;
						// The level panel ramps over 60 frames: the first frame in this sub-step
						// gives a ratio of 1/60, and the ratio is clamped to 1 at the end.
						if( moveSubCount_ >= 60 )
						{
							msgInfoes_[(int) MSG_ID.LEVEL].moveRatio = 1.0f;
							if( msgInfoes_[(int) MSG_ID.LEVEL].isLevelUp )
							{
								SoundManager.Play( "SD_LVUP01" );
								// On a level-up the level is bumped, and src and dst are both set
								// to it so the interpolation in SetupMessageDisp keeps the new
								// level. msgLevel = -1 redraws it without a pop.
								int level = ++msgInfoes_[(int) MSG_ID.LEVEL].level;
								msgInfoes_[(int) MSG_ID.LEVEL].msgLevel			= -1;
								msgInfoes_[(int) MSG_ID.LEVEL].srcLevel			= level;
								msgInfoes_[(int) MSG_ID.LEVEL].dstLevel			= level;
								telopInfoes_[(int) TELOP_ID.LEVEL_UP].isDisp = true;
								this.RestartTelopAnim( TELOP_ID.LEVEL_UP );
								this.ChangeMoveSubStep( 11 );
							}
							else
							{
								// With no level-up, the timeline skips to the 30-frame pause
								// before the stamina panel.
								this.ChangeMoveSubStep( 13 );
							}
						}
					break;
					//----------------------------
					case	11:
					//----------------------------
						if( moveSubCount_ >= 30 )
						{
							// After a 30-frame pause, the next segment starts from the values
							// SetupMessageDisp wrote at ratio 1, so acquiredValue is the
							// carried-over amount and totalValue is the raised total.
							int level = msgInfoes_[(int) MSG_ID.LEVEL].level;
							// The requirement for the next segment is taken for level + 1.
							// Example: 20 carried over against 40 required gives 20 remaining, no
							// further level-up and a total raised by 20.
							int valueToNextLevel = ExperienceData.GetRequiredExperience( level +1 );
							int acquiredValue = msgInfoes_[(int) MSG_ID.LEVEL].acquiredValue;
							long totalValue = msgInfoes_[(int) MSG_ID.LEVEL].totalValue;
							msgInfoes_[(int) MSG_ID.LEVEL].level			= level;
							msgInfoes_[(int) MSG_ID.LEVEL].valueToNextLevel	= valueToNextLevel;
							msgInfoes_[(int) MSG_ID.LEVEL].acquiredValue	= acquiredValue;
							msgInfoes_[(int) MSG_ID.LEVEL].totalValue		= totalValue;

							msgInfoes_[(int) MSG_ID.LEVEL].msgLevel			= -1;
							msgInfoes_[(int) MSG_ID.LEVEL].msgValueToNextLevel = -1;
							msgInfoes_[(int) MSG_ID.LEVEL].msgAcquiredValue	= -1;
							msgInfoes_[(int) MSG_ID.LEVEL].srcLevel			= level;
							msgInfoes_[(int) MSG_ID.LEVEL].srcValueToNextLevel = valueToNextLevel;
							msgInfoes_[(int) MSG_ID.LEVEL].srcAcquiredValue	= acquiredValue;
							msgInfoes_[(int) MSG_ID.LEVEL].srcTotalValue	= totalValue;
							// Same split as in InitMove, so a large gain can loop through 10, 11
							// and 12 for several level-ups in a row.
							if( acquiredValue >= valueToNextLevel )
							{
								msgInfoes_[(int) MSG_ID.LEVEL].dstLevel		= level;
								msgInfoes_[(int) MSG_ID.LEVEL].dstValueToNextLevel = 0;
								msgInfoes_[(int) MSG_ID.LEVEL].dstAcquiredValue= acquiredValue -valueToNextLevel;
								msgInfoes_[(int) MSG_ID.LEVEL].dstTotalValue = totalValue + valueToNextLevel;
								msgInfoes_[(int) MSG_ID.LEVEL].isLevelUp		= true;
							}
							else
							{
								msgInfoes_[(int) MSG_ID.LEVEL].dstLevel		= level;
								msgInfoes_[(int) MSG_ID.LEVEL].dstValueToNextLevel = valueToNextLevel -acquiredValue;
								msgInfoes_[(int) MSG_ID.LEVEL].dstAcquiredValue	= 0;
								msgInfoes_[(int) MSG_ID.LEVEL].dstTotalValue = totalValue +acquiredValue;
								msgInfoes_[(int) MSG_ID.LEVEL].isLevelUp		= false;
							}

							msgInfoes_[(int) MSG_ID.LEVEL].moveRatio			= 0;

							// When nothing is left to add, or the requirement is 0 or less, the
							// level panel stops here instead of starting another ramp.
							if( acquiredValue <= 0 )
							{
								this.ChangeMoveSubStep( 13 );
							}
							else if( valueToNextLevel <= 0 )
							{
								this.ChangeMoveSubStep( 13 );
							}
							else
							{
								this.ChangeMoveSubStep( 12 );
							}
						}
					break;
					//----------------------------
					case	12:
					//----------------------------
						if( moveSubCount_ >= 30 )
						{
							// Sub-step 12 pauses 30 frames, then ramps the level panel again with
							// the new endpoints.
							this.ChangeMoveSubStep( 10 );
						}
					break;
					//----------------------------
					case	13:
					//----------------------------
						if( moveSubCount_ >= 30 )
						{
							// Sub-step 13 pauses 30 frames, then moves on to the stamina panel.
							this.ChangeMoveSubStep( 20 );
						}
					break;
					//----------------------------
					case	20:
					//----------------------------
						msgInfoes_[(int) MSG_ID.STAMINA].moveRatio = moveSubCount_ *1.0f /30.0f;
						// The stamina ramp lasts 30 frames, half as long as the level ramp.
						if( moveSubCount_ >= 30 )
						{
							msgInfoes_[(int) MSG_ID.STAMINA].moveRatio = 1.0f;
							if( msgInfoes_[(int) MSG_ID.STAMINA].isLevelUp )
							{
								SoundManager.Play( "SD_STMNUP01" );
								// A stamina level-up adds 10 to the displayed maximum stamina
								// rather than 1, then reveals the MAX_STAMINA_UP telop.
								int level = ( msgInfoes_[(int) MSG_ID.STAMINA].level += 10 );
								msgInfoes_[(int) MSG_ID.STAMINA].msgLevel			= -1;
								msgInfoes_[(int) MSG_ID.STAMINA].srcLevel			= level;
								msgInfoes_[(int) MSG_ID.STAMINA].dstLevel			= level;
								telopInfoes_[(int) TELOP_ID.MAX_STAMINA_UP].isDisp = true;
								this.RestartTelopAnim( TELOP_ID.MAX_STAMINA_UP );
								this.ChangeMoveSubStep( 21 );
							}
							else
							{
								this.ChangeMoveSubStep( 23 );
							}
						}
					break;
					//----------------------------
					case	21:
					//----------------------------
						if( moveSubCount_ >= 30 )
						{
							int level = msgInfoes_[(int) MSG_ID.STAMINA].level;
							// Unlike the level branch, the next stamina requirement is looked up
							// from totalValue + 1, the total after the previous segment, not from
							// the level.
							int valueToNextLevel = StaminaData.GetRequiredExperience( msgInfoes_[(int) MSG_ID.STAMINA].totalValue +1 );
							int acquiredValue = msgInfoes_[(int) MSG_ID.STAMINA].acquiredValue;
							long totalValue = msgInfoes_[(int) MSG_ID.STAMINA].totalValue;
							msgInfoes_[(int) MSG_ID.STAMINA].level				= level;
							msgInfoes_[(int) MSG_ID.STAMINA].valueToNextLevel	= valueToNextLevel;
							msgInfoes_[(int) MSG_ID.STAMINA].acquiredValue		= acquiredValue;
							msgInfoes_[(int) MSG_ID.STAMINA].totalValue			= totalValue;

							msgInfoes_[(int) MSG_ID.STAMINA].msgLevel			= -1;
							msgInfoes_[(int) MSG_ID.STAMINA].msgValueToNextLevel = -1;
							msgInfoes_[(int) MSG_ID.STAMINA].msgAcquiredValue	= -1;
							msgInfoes_[(int) MSG_ID.STAMINA].srcLevel			= level;
							msgInfoes_[(int) MSG_ID.STAMINA].srcValueToNextLevel = valueToNextLevel;
							msgInfoes_[(int) MSG_ID.STAMINA].srcAcquiredValue	= acquiredValue;
							msgInfoes_[(int) MSG_ID.STAMINA].srcTotalValue		= totalValue;
							if( acquiredValue >= valueToNextLevel )
							{
								msgInfoes_[(int) MSG_ID.STAMINA].dstLevel		= level;
								msgInfoes_[(int) MSG_ID.STAMINA].dstValueToNextLevel = 0;
								msgInfoes_[(int) MSG_ID.STAMINA].dstAcquiredValue= acquiredValue -valueToNextLevel;
								msgInfoes_[(int) MSG_ID.STAMINA].dstTotalValue = totalValue + valueToNextLevel;
								msgInfoes_[(int) MSG_ID.STAMINA].isLevelUp		= true;
							}
							else
							{
								msgInfoes_[(int) MSG_ID.STAMINA].dstLevel		= level;
								msgInfoes_[(int) MSG_ID.STAMINA].dstValueToNextLevel = valueToNextLevel -acquiredValue;
								msgInfoes_[(int) MSG_ID.STAMINA].dstAcquiredValue = 0;
								msgInfoes_[(int) MSG_ID.STAMINA].dstTotalValue = totalValue +acquiredValue;
								msgInfoes_[(int) MSG_ID.STAMINA].isLevelUp		= false;
							}

							msgInfoes_[(int) MSG_ID.STAMINA].moveRatio			= 0;

							// The same stop rule as the level panel: nothing left or a requirement
							// of 0 or less ends the stamina animation.
							if( acquiredValue <= 0 )
							{
								this.ChangeMoveSubStep( 23 );
							}
							else if( valueToNextLevel <= 0 )
							{
								this.ChangeMoveSubStep( 23 );
							}
							else
							{
								this.ChangeMoveSubStep( 22 );
							}
						}
					break;
					//----------------------------
					case	22:
					//----------------------------
						if( moveSubCount_ >= 30 )
						{
							this.ChangeMoveSubStep( 20 );
						}
					break;
					//----------------------------
					case	23:
					//----------------------------
						if( moveSubCount_ >= 30 )
						{
							// After a final 30-frame pause the screen waits for input, and
							// IsButtonValid now shows the OK button.
							this.ChangeMoveStep( MoveStep.WaitInput );
						}
					break;
					}
				break;
				//----------------------------
				case	Mode.Win_Ing:
				//----------------------------
					switch( moveSubStep_ )
					{
					//----------------------------
					case	0:
					//----------------------------
						if( moveSubCount_ >= 15 )
						{
							// Win_Ing waits about 15 frames before revealing icons.
							this.ChangeMoveSubStep( 1 );
						}
					break;
					//----------------------------
					case	1:
					//----------------------------
						{
							// The icon count is read each frame, and an empty list passes the end
							// test on the first frame of this sub-step.
							int num = ingIconInfoes_.Count;
							for( int i = 0; i < num; i++ )
							{
								bool lastIsDisp = ingIconInfoes_[i].isDisp;
								// Visibility is recomputed from the counter every frame. Example
								// with 3 icons: icon 0 shows on the first frame, icon 1 at count
								// 10, icon 2 at count 20, and the sub-step ends at count 30.
								ingIconInfoes_[i].isDisp = ( moveSubCount_ >= ING_ICON_UP_INTERVAL *i );
								// Only the false-to-true edge plays the pickup sound and starts
								// the pop, so each icon triggers them once.
								if( ingIconInfoes_[i].isDisp && !lastIsDisp )
								{
									SoundManager.Play( "SD_ITEM01" );
									ingIconInfoes_[i].upCount = ING_ICON_UP_TIME;
								}
							}
							if( moveSubCount_ >= ING_ICON_UP_INTERVAL *num )
							{
								this.ChangeMoveSubStep( 2 );
							}
						}
					break;
					//----------------------------
					case	2:
					//----------------------------
						if( moveSubCount_ >= 15 )
						{
							// Holds about 15 more frames after the last reveal before waiting for
							// input.
							this.ChangeMoveStep( MoveStep.WaitInput );
						}
					break;
				}
				break;
				//------------------------------------------------
				case	Mode.Lose:
				//------------------------------------------------
					switch( moveSubStep_ )
					{
					//----------------------------
					case	0:
					//----------------------------
						if( moveSubCount_ >= 10 )
						{
							// Lose shows the DEFEATED telop after about 10 frames with no sound,
							// then waits about 60 frames. Its OK button never appears, because
							// IsButtonValid excludes Lose.
							telopInfoes_[(int) TELOP_ID.DEFEATED].isDisp = true;
							this.ChangeMoveSubStep( 1 );
						}
						break;
					//----------------------------
					case	1:
					//----------------------------
						if( moveSubCount_ >= 60 )
						{
							this.ChangeMoveStep( MoveStep.WaitInput );
						}
						break;
					}
				break;
			}
			break;
			//------------------------------------------------
			case	MoveStep.WaitInput:
			//------------------------------------------------
			break;
			}
			// Counters advance in every step, including Idle and WaitInput; only the sub-step
			// counter drives timing.
			moveCount_++;
			moveSubCount_++;
		}

		//--------------------------------------------------------
		//!	@brief              動作ステップの変更
		//--------------------------------------------------------
		private void ChangeMoveStep( MoveStep moveStep )
		{
			// A step change also resets the sub-step, so each step's timeline starts at sub-step
			// 0.
			moveStep_			= moveStep;
			moveCount_			= 0;

			moveSubStep_		= 0;
			moveSubCount_		= 0;
		}

		//--------------------------------------------------------
		//!	@brief              動作ステップ(予備)の変更
		//--------------------------------------------------------
		private void ChangeMoveSubStep( int moveSubStep )
		{
			// Keeps the main step and its counter; only the position within the timeline and its
			// frame count restart.
			moveSubStep_		= moveSubStep;
			moveSubCount_		= 0;
		}

		//--------------------------------------------------------
		//!	@brief              作成可能な装備のチェック
		//--------------------------------------------------------
		private void ProcMakableEquipCheck()
		{
			// Runs once per Update but does real work only in step 1; the step moves to 2 after
			// one full pass over the shop, whether or not an item was found.
			switch( makableEquipCheckStep_ )
			{
			//------------------------------------------------
			case	0:
			//------------------------------------------------
				break;
			//------------------------------------------------
			case	1:
			//------------------------------------------------
				if( !string.IsNullOrEmpty( shopID_ ) )
				{
					// If the shop ID is empty, unknown or maps to null, the step stays at 1 and
					// the search retries on every frame until a usable ID is set.
					if( ShopData.ShopList.ContainsKey( shopID_ ) )
					{
						if( ShopData.ShopList[shopID_] != null )
						{
							ShopData					shop					= ShopData.ShopList[shopID_];
							PlayerData					player					= PlayerMng.GetInstance().MyPlayer;
							Dictionary<string, int>		tempRecipe				= new Dictionary<string, int>();
							// Candidates are checked in the shop's own order, and the first item
							// that passes all three checks wins.
							foreach( string itemID in shop.EquipmentItems )
							{
								if( !EquipmentData.IsValidID( itemID ) )
								{
									continue;
								}
								EquipmentItemData		itemData				= DataLoader.GetData<EquipmentItemData>( itemID );
								if( itemData == null )
								{
									continue;
								}
								{
									// レベル必要条件を満たしているか
									bool				isSatisfiedPlayer		= false;
									// The player qualifies if any single job meets that job's
									// positive requirement. Jobs with a requirement of 0 or less
									// are ignored, so an item with no positive requirement for any
									// job never qualifies.
									foreach( PlayerJob job in Enum.GetValues( typeof( PlayerJob ) ) )
									{
										int				playerRqLevel			= itemData.GetLevelReq( job );
										if( playerRqLevel <= 0)
										{
											continue;
										}
										int				playerLevel				= (player != null) ? player.GetLevel( job ) : 0;
										if( playerLevel >=  playerRqLevel )
										{
											isSatisfiedPlayer = true;
											break;
										}
									}
									if( !isSatisfiedPlayer )
									{
										continue;
									}
								}
								{
									// 素材の内容を作り直す
									tempRecipe.Clear();
									// Recipe entries are counted per ingredient, so a recipe
									// listing A, A, B becomes A = 2, B = 1.
									foreach( string recipe in itemData.Recipe )
									{
										if( tempRecipe.ContainsKey( recipe ) )
										{
											tempRecipe[recipe]++;
										}
										else
										{
											tempRecipe.Add( recipe, 1 );
										}
									}
									// 獲得した素材が１つ以上含まれているかチェック
									bool			isContainsDiffItem			= false;
									// The item must use at least one ingredient acquired in this
									// battle; with no acquisitions at all, every item is rejected
									// here.
									if( acqIngItems_.Count > 0 )
									{
										foreach( KeyValuePair<string, int> recipePair in tempRecipe )
										{
											if( acqIngItems_.ContainsKey( recipePair.Key ) )
											{
												isContainsDiffItem = true;
												break;
											}
										}
									}
									if( !isContainsDiffItem )
									{
										continue;
									}
								}
								{
									// 素材を満たしているか
									bool			isSatisfiedItem					= true;
									// Each ingredient's inventory count plus acquired count must
									// reach the recipe count. Example: needing A = 2 with 1 in
									// inventory and 1 acquired passes, while needing B = 1 with
									// none of either fails.
									foreach( KeyValuePair<string, int> recipePair in tempRecipe )
									{
										int			requiredNum				= recipePair.Value;
										string		ingredID				= recipePair.Key;
										int			invItemNum				= invIngItems_.ContainsKey( ingredID ) ? invIngItems_[ingredID] : 0;
										int			acquiredItemNum				= acqIngItems_.ContainsKey( ingredID ) ? acqIngItems_[ingredID] : 0;
										if( invItemNum + acquiredItemNum < requiredNum )
										{
											isSatisfiedItem						= false;
											break;
										}
									}
									if( !isSatisfiedItem )
									{
										continue;
									}
								}
								// The first passing item is stored and the search loop ends.
								makableEquipID_		= itemID;
								break;
							}
							makableEquipCheckStep_				= 2;
						}
					}
				}
				break;
			//------------------------------------------------
			case	2:
			//------------------------------------------------
				break;
			}
		}

		//--------------------------------------------------------
		//!	@brief              共通の適切な表示位置の取得
		//--------------------------------------------------------
		private Vector3 GetSuitableDispPos()
		{
			Vector2		naviBarSize	= HomeNaviBar.GetSuitableDispSize();
			Vector2		tabSize		= HomeTab.GetSuitableDispSize();
			Vector3		dispPos;
			dispPos.x				= 0;
			// The display centre is offset vertically by half the difference between the tab and
			// nav bar heights; for example heights of 100 and 60 give y = 20.
			dispPos.y				= ( tabSize.y -naviBarSize.y ) *0.5f;
			dispPos.z				= WIN_POS_Z;
			return dispPos;
		}

		//--------------------------------------------------------
		//!	@brief              共通の適切な表示サイズの取得
		//--------------------------------------------------------
		private Vector2 GetSuitableDispSize()
		{
			Vector2		naviBarSize	= HomeNaviBar.GetSuitableDispSize();
			Vector2		tabSize		= HomeTab.GetSuitableDispSize();
			Vector2		resolution	= GameConst.GetResolution();
			float		scale		= GameConst.GetResolutionRatio();
			Vector2		dispSize;
			// Width is the full screen in UI units and height is the screen minus both bars;
			// 1280x720 at ratio 1 with bars of 60 and 100 gives 1280x560.
			dispSize.x				= resolution.x / scale;
			dispSize.y				= resolution.y / scale -( naviBarSize.y +tabSize.y );
			return dispSize;
		}

		//--------------------------------------------------------
		//!	@brief              基礎の見た目の適切な値設定
		//--------------------------------------------------------
		private void SetupBaseDisp()
		{
			UIWindowCtrl		winCtrl			= winCtrl_;
			if( winCtrl == null )
			{
				return;
			}

			winCtrl.SetEnable( true );
			winCtrl.SetDisp( isDisp_ );
			// Position and size are only pushed while the screen is displayed; when hidden, the
			// last values remain.
			if( isDisp_ )
			{
				winCtrl.SetPos( baseDispPos_ );
				winCtrl.SetSize( baseDispSize_ );
			}
		}

		//--------------------------------------------------------
		//!	@brief              ボタンの見た目の適切な値設定
		//--------------------------------------------------------
		private void SetupButtonDisp()
		{
			if( btnInfoes_ == null )
			{
				return;
			}
			for( int i = 0; i < (int) BTN_ID.NUM; i++ )
			{
				//	基礎分類
				UIWindowButtonCtrl	btnCtrl		= btnInfoes_[i].btnCtrl;
				UIMessageCtrl		msgCtrl		= btnInfoes_[i].msgCtrl;
				// A button is handled only if both its window control and its text control were
				// found.
				if( btnCtrl == null || msgCtrl == null )
				{
					continue;
				}

				//	判定分類
				bool				isDisp		=
					isDisp_ && btnInfoes_[i].isDisp && this.IsButtonValid( (BTN_ID) i );
				// Operability uses isOperate_ instead of isDisp_, so a button can be hidden yet
				// still take input if its flags and IsButtonValid allow it.
				bool				isOperate	=
					isOperate_ && btnInfoes_[i].isOperate && this.IsButtonValid( (BTN_ID) i );
				// The text is drawn in the highlight colour while UIMng focus is on this button or
				// while its press flag is set.
				bool				isFocus		=
					UIMng.GetInstance().GetFocusControl() == btnCtrl ||
					btnInfoes_[i].isPress;

				btnCtrl.SetEnable( true );
				btnCtrl.SetDisp( isDisp );
				btnCtrl.SetInput( isOperate );

				msgCtrl.SetEnable( true );
				msgCtrl.SetDisp( isDisp );

				if( isDisp )
				{
					Vector3			ofsPos		= this.GetButtonSuitableDispPos( (BTN_ID) i );
					Vector2			winSize		= this.GetButtonSuitableDispSize( (BTN_ID) i );

					btnCtrl.SetPos( ofsPos );
					btnCtrl.SetSize( winSize );

					// The text scale follows the button height; at ratio 1 with a DPI ratio of 1.5
					// the button is 96 high and its text scale is 1.5.
					float			ratio		= winSize.y / BTN_DISP_SIZE_Y;

					Vector3			msgOfsPos	= this.GetButtonMessageSuitableDispPos( (BTN_ID) i );
					Vector3			msgScale	= new Vector3( ratio, ratio, 1.0f );

					msgCtrl.SetPos( msgOfsPos );
					msgCtrl.SetScale( msgScale );
					msgCtrl.SetColor( ( isFocus ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR ) );
				}
			}
		}

		//--------------------------------------------------------
		//!	@brief              ボタンの適切な表示位置の取得
		//--------------------------------------------------------
		private Vector3 GetButtonSuitableDispPos( BTN_ID id )
		{
			// The variable is named for titles but holds the item row size, so the button is
			// placed using an item row height.
			Vector2		titleSize	= ShopStockItem.GetSuitableDispSize();
			Vector3		dispPos;
			dispPos.x				= baseDispPos_.x;
			dispPos.y				= baseDispPos_.y;
			dispPos.z				= BTN_POS_Z;
			switch( id )
			{
			// DECIDE centres the button half an item row in from base y minus half the display
			// height.
			case	BTN_ID.DECIDE:
			//----------------------------------------
			dispPos.y				= baseDispPos_.y +baseDispSize_.y *-0.5f +titleSize.y *0.5f;
			break;
			}
			return dispPos;
		}

		//--------------------------------------------------------
		//!	@brief              ボタンの適切な表示サイズの取得
		//--------------------------------------------------------
		private Vector2 GetButtonSuitableDispSize( BTN_ID id )
		{
			Vector2		resolution	= GameConst.GetResolution();
			float		scale		= GameConst.GetResolutionRatio();
			float		dpiRatio	= GameConst.GetDpiRatio();
			Vector2		dispSize;
			// The id is ignored, so every button has the same size, and only the height is scaled
			// by the DPI ratio.
			dispSize.x				= resolution.x *BTN_DISP_RATIO_X /scale;
			dispSize.y				= ( BTN_DISP_SIZE_Y / scale ) *dpiRatio;
			return dispSize;
		}

		//--------------------------------------------------------
		//!	@brief              ボタンメッセージの適切な表示位置の取得
		//--------------------------------------------------------
		private Vector3 GetButtonMessageSuitableDispPos( BTN_ID id ) 
		{
			// Text shares the button's position and changes only Z, so it sits one step further
			// along the Z ladder.
			Vector3		dispPos		= this.GetButtonSuitableDispPos( id );
			dispPos.z				= BTN_MSG_POS_Z;
			return dispPos;
		}

		//--------------------------------------------------------
		//!	@brief              ボタンが有効かを取得
		//--------------------------------------------------------
		private bool IsButtonValid( BTN_ID id )
		{
			// The id is ignored: every button is valid only while waiting for input and never in
			// Lose.
			return mode_ != Mode.Lose && moveStep_ == MoveStep.WaitInput;
		}

		//--------------------------------------------------------
		//!	@brief              全ボタンのリセットを実行
		//--------------------------------------------------------
		public void ResetAllButton()
		{
			if( btnInfoes_ == null )
			{
				return;
			}
			for( int i = 0; i < (int) BTN_ID.NUM; i++ )
			{
				//	基礎分類
				UIWindowButtonCtrl	btnCtrl		= btnInfoes_[i].btnCtrl;
				if( btnCtrl != null )
				{
					// Only the window-button controls are reset; btnInfoes_ flags such as isPress
					// keep their values.
					btnCtrl.Reset();
				}
			}
		}

		//--------------------------------------------------------
		//!	@brief              ボタンの決定判定
		//--------------------------------------------------------
		public bool IsButtonDecide( BTN_ID id )
		{
			if( btnInfoes_ == null )
			{
				return false;
			}
			// id must be below BTN_ID.NUM because it indexes btnInfoes_ directly.
			UIWindowButtonCtrl	btnCtrl		= btnInfoes_[(int) id].btnCtrl;
			if( btnCtrl != null )
			{
				return btnCtrl.IsDecide();
			}
			return false;
		}

		//--------------------------------------------------------
		//!	@brief              アイコンボタンの決定判定
		//--------------------------------------------------------
		public bool IsIconButtonDecide()
		{
			// Set by a press on the EQUIP row's icon button or on any ingredient icon; it stays
			// true until ResetIconButtonDecide is called.
			return isIconButtonDecide_;
		}

		//--------------------------------------------------------
		//!	@brief              アイコンボタンの決定判定をリセット
		//--------------------------------------------------------
		public void ResetIconButtonDecide()
		{
			// Clears only the flag; resultItemID_ keeps the last selected ID.
			isIconButtonDecide_ = false;
		}

		//--------------------------------------------------------
		//!	@brief              リザルトで選択されたアイテムIDを取得
		//--------------------------------------------------------
		public string GetResultItemID()
		{
			return resultItemID_;
		}

		//--------------------------------------------------------
		//!	@brief              メッセージの見た目の適切な値設定
		//--------------------------------------------------------
		private void SetupMessageDisp()
		{
			if( msgInfoes_ == null )
			{
				return;
			}

			// Set when any panel's gained amount changes this frame, which plays the counting
			// sound once per frame no matter how many panels changed.
			bool isLevelUp = false;

			for( int i = 0; i < (int)MSG_ID.NUM; i++ )
			{
				//	基礎分類
				UIMessageCtrl		msgCtrl		= msgInfoes_[i].msgCtrl;
				if( msgCtrl == null )
				{
					continue;
				}

				//	判定分類
				bool				isDisp		= isDisp_ && msgInfoes_[i].isDisp && this.IsMessageValid( (MSG_ID) i );

				msgCtrl.SetEnable( true );
				msgCtrl.SetDisp( isDisp );
				if( isDisp )
				{
					Vector3 ofsPos = this.GetMessageSuitableDispPos( (MSG_ID) i );
					Vector2 winSize = this.GetMessageSuitableDispSize( (MSG_ID) i );

					// Example with a 1280x560 display: the panel is 896x84, the scale is 84 / 144
					// = 0.5833, the canvas width becomes 896 / 0.5833 = 1536 and the height is
					// forced to 112.
					float ratio = winSize.y / MSG_RES_SIZE_Y;
					Vector3 scale = new Vector3( ratio, ratio, 1.0f );

					msgCtrl.SetPos( ofsPos );
					msgCtrl.SetScale( scale );

					solritor.Font font = msgCtrl.GetMessage().GetFont();
					Vector2 canvasSize = winSize / ratio;
					canvasSize.y = MSG_DISP_SIZE_Y;

					Vector2 msgPitch = g_msgPitch;

					// Deltas are truncated toward zero by the int cast, so a falling value lags
					// its exact value; for example 30 to 0 at ratio 1/60 gives (int)(-0.5) = 0 and
					// still shows 30.
					msgInfoes_[i].level										= msgInfoes_[i].srcLevel +(int) ( ( msgInfoes_[i].dstLevel -msgInfoes_[i].srcLevel ) *msgInfoes_[i].moveRatio );
					msgInfoes_[i].valueToNextLevel							= msgInfoes_[i].srcValueToNextLevel +(int) ( ( msgInfoes_[i].dstValueToNextLevel -msgInfoes_[i].srcValueToNextLevel ) *msgInfoes_[i].moveRatio );
					msgInfoes_[i].acquiredValue								= msgInfoes_[i].srcAcquiredValue +(int) ( ( msgInfoes_[i].dstAcquiredValue -msgInfoes_[i].srcAcquiredValue ) *msgInfoes_[i].moveRatio );
					msgInfoes_[i].totalValue								= msgInfoes_[i].srcTotalValue +(long) ( ( msgInfoes_[i].dstTotalValue -msgInfoes_[i].srcTotalValue ) *msgInfoes_[i].moveRatio );
					// A pop starts only when the previous drawn value is 0 or more, so redraws
					// forced by -1 never pop.
					if( msgInfoes_[i].level != msgInfoes_[i].msgLevel && msgInfoes_[i].msgLevel >= 0 )
					{
						msgInfoes_[i].levelUpCount							= MSG_UP_TIME;
					}
					if( msgInfoes_[i].valueToNextLevel != msgInfoes_[i].msgValueToNextLevel && msgInfoes_[i].msgValueToNextLevel >= 0 )
					{
						msgInfoes_[i].valueToNextLevelUpCount				= MSG_UP_TIME;
					}
					// Only a change in the gained amount flags the counting sound; changes in
					// level or remaining amount do not.
					if( msgInfoes_[i].acquiredValue != msgInfoes_[i].msgAcquiredValue && msgInfoes_[i].msgAcquiredValue >= 0 )
					{
						msgInfoes_[i].acquiredValueUpCount					= MSG_UP_TIME;
						isLevelUp = true;
					}

					// Counters are decremented before the scale is computed, so a freshly set 16
					// is applied as 15. isMsgUpCount keeps redrawing every frame while any counter
					// is running.
					bool isMsgUpCount = false;
					if( msgInfoes_[i].levelUpCount > 0 )
					{
						msgInfoes_[i].levelUpCount--;
						isMsgUpCount = true;
					}
					if( msgInfoes_[i].valueToNextLevelUpCount > 0 )
					{
						msgInfoes_[i].valueToNextLevelUpCount--;
						isMsgUpCount = true;
					}
					if( msgInfoes_[i].acquiredValueUpCount > 0 )
					{
						msgInfoes_[i].acquiredValueUpCount--;
						isMsgUpCount = true;
					}
					float levelScale = 1.0f;
					float valueToNextLevelScale = 1.0f;
					float acquiredValueScale = 1.0f;
					// For the first half of the count the full add scale applies, then it fades
					// linearly; with MSG_UP_ADD_SCALE at 0.0 every scale stays 1.0.
					if( msgInfoes_[i].levelUpCount > 0 )
					{
						if( msgInfoes_[i].levelUpCount >= MSG_UP_TIME /2 )
						{
							levelScale						= levelScale +MSG_UP_ADD_SCALE;
						}
						else
						{
							levelScale						= levelScale +MSG_UP_ADD_SCALE *msgInfoes_[i].levelUpCount *2 /MSG_UP_TIME;
						}
					}
					if( msgInfoes_[i].valueToNextLevelUpCount > 0 )
					{
						if( msgInfoes_[i].valueToNextLevelUpCount >= MSG_UP_TIME /2 )
						{
							valueToNextLevelScale			= valueToNextLevelScale +MSG_UP_ADD_SCALE;
						}
						else
						{
							valueToNextLevelScale			= valueToNextLevelScale +MSG_UP_ADD_SCALE *msgInfoes_[i].valueToNextLevelUpCount *2 /MSG_UP_TIME;
						}
					}
					if( msgInfoes_[i].acquiredValueUpCount > 0 )
					{
						if( msgInfoes_[i].acquiredValueUpCount >= MSG_UP_TIME /2 )
						{
							acquiredValueScale				= acquiredValueScale +MSG_UP_ADD_SCALE;
						}
						else
						{
							acquiredValueScale				= acquiredValueScale +MSG_UP_ADD_SCALE *msgInfoes_[i].acquiredValueUpCount *2 /MSG_UP_TIME;
						}
					}
					// The font is redrawn only when a value, a pop counter or the canvas size
					// changed, so an unchanged panel keeps its previous drawing.
					if( msgInfoes_[i].level != msgInfoes_[i].msgLevel || msgInfoes_[i].valueToNextLevel != msgInfoes_[i].msgValueToNextLevel || msgInfoes_[i].acquiredValue != msgInfoes_[i].msgAcquiredValue || isMsgUpCount || !canvasSize.Equals( msgInfoes_[i].msgCanvasSize ) )
					{
						// The redraw clears the font and draws three rows, 40 units apart starting
						// at -half the canvas height. Labels are shrunk to fit 45% of the width
						// and end at -5% of it; numbers are shrunk to 35% and end at +35%.
						StringBuilder msgText				= new StringBuilder();

						//----------------------------------------
						//	作図
						//----------------------------------------
						font.ClearDraw();

						//----------------------------------------
						//	キー
						//----------------------------------------
						msgText.Length						= 0;
						switch( (MSG_ID) i )
						{
						case	MSG_ID.LEVEL:
							//----------------------------------------
							{
								PlayerData			player	= PlayerMng.GetInstance().MyPlayer;
								// Preset slot 0 receives the job's display name, which the
								// job-and-level template consumes when parsed. A null player gives
								// an empty name.
								parser_.SetPresetText( 0, ( player != null ) ? TextMng.GetTextObj( "MES_Job_" + player.Job ).GetDispText( 0 ) : string.Empty );
								msgText.Append( parser_.ParseText( TextMng.GetTextObj( "MES_Battle_Result_Item_JobAndLevel" ).GetDispText( 0 ) ) );
							}
							break;
						case	MSG_ID.STAMINA:
							//----------------------------------------
							msgText.Append( TextMng.GetTextObj( "MES_Battle_Result_Item_MaxStamina" ).GetDispText( 0 ) );
							break;
						}
						if( msgText.Length > 0 )
						{
							string			drawMsg				= msgText.ToString();
							Vector2 drawMsg2 = font.GetStringDrawSize( drawMsg );
							// The string is measured, shrunk by GetSizeReducedString if it is
							// wider than the limit, and measured again so the right-aligned x uses
							// its final width.
							drawMsg						= TimelineDataHelper.GetSizeReducedString( drawMsg, drawMsg2.x, canvasSize.x *0.45f );
							drawMsg2 = font.GetStringDrawSize( drawMsg );
							// Subtracting the measured width makes the label end at -5% of the
							// canvas width; with a 1536 canvas that is x = -76.8.
							font.DrawString( drawMsg, new Vector2( canvasSize.x *-0.05f +drawMsg2.x *-1.0f, canvasSize.y *-0.5f ), true );
						}
						//----------------------------------------
						//	リソース
						//----------------------------------------
						msgText.Length						= 0;
						msgText.Append( "<size=" );
						// The size tag is 125 scaled by the pop; the two lower numbers use a base
						// of 100.
						msgText.Append( ( (int)( 125.0f *levelScale ) ).ToString() );
						msgText.Append( ">" );
						msgText.Append( msgInfoes_[i].level.ToString() );
						msgText.Append( "</size>" );
						if( msgText.Length > 0 )
						{
							string			drawMsg				= msgText.ToString();
							Vector2 drawMsg2 = font.GetStringDrawSize( drawMsg );
							drawMsg						= TimelineDataHelper.GetSizeReducedString( drawMsg, drawMsg2.x, canvasSize.x *0.35f );
							drawMsg2 = font.GetStringDrawSize( drawMsg );
							// Numbers end at +35% of the canvas width; with a 1536 canvas that is
							// x = 537.6.
							font.DrawString( drawMsg, new Vector2( canvasSize.x *0.35f +drawMsg2.x *-1.0f, canvasSize.y *-0.5f ), true );
						}
						//----------------------------------------
						//	キー
						//----------------------------------------
						msgText.Length						= 0;
						msgText.Append( "<size=75>" );
						switch( (MSG_ID) i )
						{
						case	MSG_ID.LEVEL:
							//----------------------------------------
							msgText.Append( TextMng.GetTextObj( "MES_Battle_Result_Item_ExpToNextLevel" ).GetDispText( 0 ) );
							break;
						case	MSG_ID.STAMINA:
							//----------------------------------------
							msgText.Append( TextMng.GetTextObj( "MES_Battle_Result_Item_FloorToNextLevel" ).GetDispText( 0 ) );
							break;
						}
						msgText.Append( "</size>" );
						if( msgText.Length > 0 )
						{
							string			drawMsg				= msgText.ToString();
							Vector2 drawMsg2 = font.GetStringDrawSize( drawMsg );
							drawMsg						= TimelineDataHelper.GetSizeReducedString( drawMsg, drawMsg2.x, canvasSize.x *0.45f );
							drawMsg2 = font.GetStringDrawSize( drawMsg );
							// msgPitch.y * 1 moves this row one pitch (40 units) from the first
							// row, and the third row uses * 2.
							font.DrawString( drawMsg, new Vector2( canvasSize.x *-0.05f +drawMsg2.x *-1.0f, canvasSize.y *-0.5f +msgPitch.y *1 ), true );
						}
						//----------------------------------------
						//	リソース
						//----------------------------------------
						msgText.Length						= 0;
						msgText.Append( "<size=" );
						msgText.Append( ( (int)( 100.0f *valueToNextLevelScale ) ).ToString() );
						msgText.Append( ">" );
						msgText.Append( msgInfoes_[i].valueToNextLevel.ToString() );
						msgText.Append( "</size>" );
						if( msgText.Length > 0 )
						{
							string			drawMsg				= msgText.ToString();
							Vector2 drawMsg2 = font.GetStringDrawSize( drawMsg );
							drawMsg						= TimelineDataHelper.GetSizeReducedString( drawMsg, drawMsg2.x, canvasSize.x *0.35f );
							drawMsg2 = font.GetStringDrawSize( drawMsg );
							font.DrawString( drawMsg, new Vector2( canvasSize.x *0.35f +drawMsg2.x *-1.0f, canvasSize.y *-0.5f +msgPitch.y *1 ), true );
						}
						//----------------------------------------
						//	キー
						//----------------------------------------
						msgText.Length						= 0;
						switch( (MSG_ID) i )
						{
						case	MSG_ID.LEVEL:
							//----------------------------------------
							msgText.Append( TextMng.GetTextObj( "MES_Battle_Result_Item_AcquiredExp" ).GetDispText( 0 ) );
							break;
						case	MSG_ID.STAMINA:
							//----------------------------------------
							msgText.Append( TextMng.GetTextObj( "MES_Battle_Result_Item_AcquiredFloor" ).GetDispText( 0 ) );
							break;
						}
						if( msgText.Length > 0 )
						{
							string			drawMsg				= msgText.ToString();
							Vector2 drawMsg2 = font.GetStringDrawSize( drawMsg );
							drawMsg						= TimelineDataHelper.GetSizeReducedString( drawMsg, drawMsg2.x, canvasSize.x *0.45f );
							drawMsg2 = font.GetStringDrawSize( drawMsg );
							font.DrawString( drawMsg, new Vector2( canvasSize.x *-0.05f +drawMsg2.x *-1.0f, canvasSize.y *-0.5f +msgPitch.y *2 ), true );
						}
						//----------------------------------------
						//	リソース
						//----------------------------------------
						msgText.Length						= 0;
						msgText.Append( "<size=" );
						msgText.Append( ( (int)( 100.0f *acquiredValueScale ) ).ToString() );
						msgText.Append( ">" );
						msgText.Append( msgInfoes_[i].acquiredValue.ToString() );
						msgText.Append( "</size>" );
						if( msgText.Length > 0 )
						{
							string			drawMsg				= msgText.ToString();
							Vector2 drawMsg2 = font.GetStringDrawSize( drawMsg );
							drawMsg						= TimelineDataHelper.GetSizeReducedString( drawMsg, drawMsg2.x, canvasSize.x *0.35f );
							drawMsg2 = font.GetStringDrawSize( drawMsg );
							font.DrawString( drawMsg, new Vector2( canvasSize.x *0.35f +drawMsg2.x *-1.0f, canvasSize.y *-0.5f +msgPitch.y *2 ), true );
						}
						// The drawn values and canvas are remembered so the next frame can detect
						// changes and pops against them.
						msgInfoes_[i].msgLevel						= msgInfoes_[i].level;
						msgInfoes_[i].msgValueToNextLevel			= msgInfoes_[i].valueToNextLevel;
						msgInfoes_[i].msgAcquiredValue				= msgInfoes_[i].acquiredValue;
						msgInfoes_[i].msgCanvasSize					= canvasSize;
					}
				}
			}
			// PlaySolo is called at most once per frame, however many panels changed their gained
			// amount.
			if( isLevelUp )
			{
				SoundManager.PlaySolo( "count01" );
			}
		}

		//--------------------------------------------------------
		//!	@brief              メッセージの適切な表示位置の取得
		//--------------------------------------------------------
		private Vector3 GetMessageSuitableDispPos( MSG_ID id )
		{
			Vector3				dispPos;
			dispPos.x			= baseDispPos_.x;
			dispPos.y			= baseDispPos_.y;
			dispPos.z			= MSG_POS_Z;
			// The level panel is centred 23.5% of the display height from base y and the stamina
			// panel 6.5%.
			switch( id )
			{
			case	MSG_ID.LEVEL:
				//----------------------------------------
				dispPos.y		= baseDispPos_.y +baseDispSize_.y *0.235f;
				break;
			case	MSG_ID.STAMINA:
				//----------------------------------------
				dispPos.y		= baseDispPos_.y +baseDispSize_.y *0.065f;
				break;
			}
			return dispPos;
		}

		//--------------------------------------------------------
		//!	@brief              メッセージの適切な表示サイズの取得
		//--------------------------------------------------------
		private Vector2 GetMessageSuitableDispSize( MSG_ID id )
		{
			// Recomputes the shared display size instead of reading baseDispSize_; the panel is
			// 70% of its width and 15% of its height for both ids.
			Vector2				suitableSize = GetSuitableDispSize();
			Vector2				dispSize;
			dispSize.x			= suitableSize.x *0.7f;
			dispSize.y			= suitableSize.y *0.15f;
			return dispSize;
		}

		//--------------------------------------------------------
		//!	@brief              メッセージが有効かを取得
		//--------------------------------------------------------
		private bool IsMessageValid( MSG_ID id )
		{
			// Both stat panels appear only in Win_Ex mode, whatever the step.
			switch( id )
			{
			case	MSG_ID.LEVEL:
			case	MSG_ID.STAMINA:
			//------------------------------------------------
				return mode_ == Mode.Win_Exp;
			default:
			//------------------------------------------------
				return false;
			}
		}

		//--------------------------------------------------------
		//!	@brief              テロップの見た目の適切な値設定
		//--------------------------------------------------------
		private void SetupTelopDisp()
		{
			if( telopInfoes_ == null )
			{
				return;
			}
			for( int i = 0; i < (int) TELOP_ID.NUM; i++ )
			{
				//	基礎分類
				UISpriteCtrl		sprCtrl		= telopInfoes_[i].sprCtrl;
				if( sprCtrl == null )
				{
					continue;
				}

				//	判定分類
				bool				isDisp		= isDisp_ && telopInfoes_[i].isDisp && this.IsTelopValid( ( TELOP_ID )i );

				sprCtrl.SetEnable( true );
				sprCtrl.SetDisp( isDisp );
				if( isDisp )
				{
					Vector3			ofsPos		= this.GetTelopSuitableDispPos( (TELOP_ID) i );
					Vector3			scale		= this.GetTelopSuitableDispScale( (TELOP_ID) i );

					sprCtrl.SetPos( ofsPos );
					sprCtrl.SetScale( scale );

					if( sprCtrl.GetSprite() != null )
					{
						// Because auto ticking is off, a telop's animation advances exactly one
						// tick per visible frame and freezes while it is hidden.
						sprCtrl.GetSprite().TickAnim( 1, false );
					}
				}
			}
		}

		//--------------------------------------------------------
		//!	@brief              テロップの適切な表示位置の取得
		//--------------------------------------------------------
		private Vector3 GetTelopSuitableDispPos( TELOP_ID id )
		{
			Vector2		titleSize	= ShopStockTitle.GetSuitableDispSize();
			Vector2		itemSize	= ShopStockItem.GetSuitableDispSize();
			Vector3		dispPos;
			dispPos.x				= baseDispPos_.x;
			dispPos.y				= baseDispPos_.y;
			dispPos.z				= TELOP_POS_Z;
			switch( id )
			{
			case	TELOP_ID.CLEAR:
			case	TELOP_ID.DEFEATED:
			//----------------------------------------
				{
					// CLEAR and DEFEATED sit half an item row in from base y plus half the display
					// height.
					dispPos.y		= baseDispPos_.y +baseDispSize_.y *0.5f +itemSize.y *-0.5f;
				}
				break;
			case	TELOP_ID.LEVEL_UP:
			//----------------------------------------
				{
					// LEVEL_UP is shifted right by 23.5% of the display width, to the same
					// fraction as the level panel's vertical offset, and sits one title plus 1.4
					// item rows in; MAX_STAMINA_UP goes one item row further.
					dispPos.x		= baseDispPos_.x +baseDispSize_.x *0.235f;
					dispPos.y		= baseDispPos_.y +baseDispSize_.y *0.5f +titleSize.y *-1.0f +itemSize.y *-1.4f;
				}
				break;
			case	TELOP_ID.MAX_STAMINA_UP:
			//----------------------------------------
				{
					dispPos.x		= baseDispPos_.x +baseDispSize_.x *0.235f;
					dispPos.y		= baseDispPos_.y +baseDispSize_.y *0.5f +titleSize.y *-1.0f +itemSize.y *-2.4f;
				}
				break;
			}
			return dispPos;
		}

		//--------------------------------------------------------
		//!	@brief              テロップの適切な表示サイズの取得
		//--------------------------------------------------------
		private Vector2 GetTelopSuitableDispSize( TELOP_ID id )
		{
			float		scale		= GameConst.GetResolutionRatio();
			float		dpiRatio	= GameConst.GetDpiRatio();
			Vector2		dispSize;
			// The size is 128 units divided by the resolution ratio and scaled by DPI and
			// screen-inch factors; at ratio 1, DPI ratio 2 and inch scale 1 it is 256.
			dispSize.x				= ( TELOP_DISP_SIZE_X / scale ) *dpiRatio;
			dispSize.y				= ( TELOP_DISP_SIZE_Y / scale ) *dpiRatio;
			dispSize				*= GameConst.scaleByScreenInch;
			return dispSize;
		}

		//--------------------------------------------------------
		//!	@brief              テロップの適切な表示スケールの取得
		//--------------------------------------------------------
		private Vector3 GetTelopSuitableDispScale( TELOP_ID id )
		{
			Vector2		dispSize	= this.GetTelopSuitableDispSize( id );
			Vector3		dispScale;
			// The scale converts the display size back to the 128-unit resource, so 256 gives a
			// scale of 2.
			dispScale.x				= dispSize.x / TELOP_RES_SIZE_X;
			dispScale.y				= dispSize.y / TELOP_RES_SIZE_Y;
			dispScale.z				= 1.0f;
			return dispScale;
		}

		//--------------------------------------------------------
		//!	@brief              テロップが有効かを取得
		//--------------------------------------------------------
		private bool IsTelopValid( TELOP_ID id )
		{
			// Telops need both the right mode and a step of at least Play, so none shows while
			// Idle even if its isDisp is set.
			switch( id )
			{
			case	TELOP_ID.CLEAR:
			case	TELOP_ID.LEVEL_UP:
			case	TELOP_ID.MAX_STAMINA_UP:
			//------------------------------------------------
				return mode_ == Mode.Win_Exp && moveStep_ >= MoveStep.Play;
			case	TELOP_ID.DEFEATED:
			//------------------------------------------------
				return mode_ == Mode.Lose && moveStep_ >= MoveStep.Play;
			default:
			//------------------------------------------------
				return false;
			}
		}

		//--------------------------------------------------------
		//!	@brief              テロップのアニメの再実行
		//--------------------------------------------------------
		private void RestartTelopAnim( TELOP_ID id )
		{
			if( telopInfoes_ == null )
			{
				return;
			}
			// Rewinds the sprite's animation; visibility is not changed, so callers set isDisp
			// separately.
			if( telopInfoes_[(int) id].sprCtrl != null && telopInfoes_[(int) id].sprCtrl.GetSprite() != null )
			{
				telopInfoes_[(int) id].sprCtrl.GetSprite().RestartAnim();
			}
		}

		//--------------------------------------------------------
		//!	@brief              タイトルの見た目の適切な値設定
		//--------------------------------------------------------
		private void SetupTitleDisp()
		{
			if( titles_ == null )
			{
				return;
			}
			for( int i = 0; i < (int) TITLE_ID.NUM; i++ )
			{
				//	基礎分類
				ShopStockTitle		title		= titles_[i];
				if( title == null )
				{
					continue;
				}

				//	判定分類
				bool				isDisp		= isDisp_ && this.IsTitleValid( (TITLE_ID) i );
				// Titles have no per-title flag, so validity alone decides both visibility and
				// operability.
				bool				isOperate	= isOperate_ && this.IsTitleValid( (TITLE_ID) i );

				title.SetDisp( isDisp );
				title.SetOperate( isOperate );
				if( isDisp )
				{
					Vector3			ofsPos		= this.GetTitleSuitableDispPos( (TITLE_ID) i );
					Vector2			winSize		= this.GetTitleSuitableDispSize( (TITLE_ID) i );

					title.SetDispPos( ofsPos );
					title.SetDispSize( winSize );
					title.SetDispRangeZ( TITLE_RANGE_Z );
				}
				// Update runs even while the title is hidden, so it can process its own hide
				// transition.
				title.Update();
			}
		}

		//--------------------------------------------------------
		//!	@brief              タイトルの適切な表示位置の取得
		//--------------------------------------------------------
		private Vector3 GetTitleSuitableDispPos( TITLE_ID id )
		{
			Vector2		titleSize	= ShopStockTitle.GetSuitableDispSize();
			// The title id is cast to ITEM_ID only to pass it along; GetItemSuitableDispSize
			// ignores it and returns the shared item row size.
			Vector2		itemSize	= this.GetItemSuitableDispSize( (ITEM_ID) id );
			Vector3		dispPos;
			dispPos.x				= baseDispPos_.x;
			dispPos.y				= baseDispPos_.y;
			dispPos.z				= TITLE_POS_Z;
			switch( id )
			{
			case	TITLE_ID.ACQUIRED_EXP:
			//----------------------------------------
				dispPos.y			= baseDispPos_.y +baseDispSize_.y *0.5f +titleSize.y *-0.5f +itemSize.y *-1;
				break;
			// The ingredient title sits at the top in Win_Ing but one item row lower in Lose,
			// which shifts the whole ingredient area down by one row.
			case	TITLE_ID.ACQUIRED_ING:
			//----------------------------------------
				if( mode_ == Mode.Lose )
				{
					dispPos.y		= baseDispPos_.y +baseDispSize_.y *0.5f +titleSize.y *-0.5f +itemSize.y *-1;
				}
				else
				{
					dispPos.y		= baseDispPos_.y +baseDispSize_.y *0.5f +titleSize.y *-0.5f;
				}
				break;
			// The makable-equipment title is centred 1.5 title heights and 3 item rows in from the
			// top.
			case	TITLE_ID.MAKABLE_EQUIP:
			//----------------------------------------
				dispPos.y			= baseDispPos_.y +baseDispSize_.y *0.5f +titleSize.y *-1.5f +itemSize.y *-3;
				break;
			}
			return dispPos;
		}

		//--------------------------------------------------------
		//!	@brief              タイトルの適切な表示サイズの取得
		//--------------------------------------------------------
		private Vector2 GetTitleSuitableDispSize( TITLE_ID id )
		{
			return ShopStockTitle.GetSuitableDispSize();
		}

		//--------------------------------------------------------
		//!	@brief              タイトルが有効かを取得
		//--------------------------------------------------------
		private bool IsTitleValid( TITLE_ID id )
		{
			// ACQUIRED_EXP is never shown. The ingredient title shows in Win_Ing and Lose, and the
			// equipment title only after the Win_Ing timeline ends with a match found.
			switch( id )
			{
			case	TITLE_ID.ACQUIRED_EXP:
			//------------------------------------------------
				return false;
			case	TITLE_ID.ACQUIRED_ING:
			//------------------------------------------------
				return mode_ == Mode.Win_Ing || mode_ == Mode.Lose;
			case	TITLE_ID.MAKABLE_EQUIP:
			//------------------------------------------------
				return mode_ == Mode.Win_Ing && moveStep_ >= MoveStep.WaitInput && !string.IsNullOrEmpty( makableEquipID_ );
			default:
			//------------------------------------------------
				return false;
			}
		}

		//--------------------------------------------------------
		//!	@brief              アイテムの見た目の適切な値設定
		//--------------------------------------------------------
		private void SetupItemDisp()
		{
			if( items_ == null )
			{
				return;
			}
			for( int i = 0; i < (int) ITEM_ID.NUM; i++ )
			{
				//	基礎分類
				ShopStockItem		item		= items_[i];
				if( item == null )
				{
					continue;
				}

				//	判定分類
				bool				isDisp		= isDisp_ && this.IsItemValid( (ITEM_ID) i );
				bool				isOperate	= isOperate_ && this.IsItemValid( (ITEM_ID) i );

				item.SetDisp( isDisp );
				item.SetOperate( isOperate );
				if( isDisp )
				{
					Vector3			ofsPos		= this.GetItemSuitableDispPos( (ITEM_ID) i );
					Vector2			winSize		= this.GetItemSuitableDispSize( (ITEM_ID) i );

					item.SetDispPos( ofsPos );
					item.SetDispSize( winSize );
					item.SetDispRangeZ( ITEM_RANGE_Z );

					// Only the EQUIP row (index 3) takes its ID from the search result, and it is
					// set every visible frame.
					if( i == 3 )
					{
						item.SetItemID( makableEquipID_ );
					}
				}
				// Update runs before the press check so a press from this frame is seen; the
				// item's button is reset, and the press is latched in isIconButtonDecide_ for the
				// caller.
				item.Update();
				if( item.IsIconButtonDecide() )
				{
					item.ResetIconButton();

					isIconButtonDecide_ = true;
					resultItemID_ = item.GetItemID();
				}
			}
		}

		//--------------------------------------------------------
		//!	@brief              アイテムの適切な表示位置の取得
		//--------------------------------------------------------
		private Vector3 GetItemSuitableDispPos( ITEM_ID id )
		{
			Vector2		titleSize	= ShopStockTitle.GetSuitableDispSize();
			Vector2		itemSize	= ShopStockItem.GetSuitableDispSize();
			Vector3		dispPos;
			dispPos.x				= baseDispPos_.x;
			dispPos.y				= baseDispPos_.y;
			dispPos.z				= ITEM_POS_Z;
			switch( id )
			{
			case	ITEM_ID.LEVEL:
			//----------------------------------------
				dispPos.y			= baseDispPos_.y +baseDispSize_.y *0.5f +titleSize.y *-1.0f +itemSize.y *-1.5f;
				break;
			case	ITEM_ID.STAMINA:
			//----------------------------------------
				dispPos.y			= baseDispPos_.y +baseDispSize_.y *0.5f +titleSize.y *-1.0f +itemSize.y *-2.5f;
				break;
			// In Win_Ing the "none" row sits half an item row below the title area; in Lose it
			// sits 1.5 rows below, matching the lowered title.
			case	ITEM_ID.ING:
			//----------------------------------------
				if( mode_ == Mode.Lose )
				{
					dispPos.y		= baseDispPos_.y +baseDispSize_.y *0.5f +titleSize.y *-1.0f +itemSize.y *-1.5f;
				}
				else
				{
					dispPos.y		= baseDispPos_.y +baseDispSize_.y *0.5f +titleSize.y *-1.0f +itemSize.y *-0.5f;
				}
				break;
			// EQUIP is two title heights plus 3.5 item rows in, which puts it one half row below
			// the bottom of the MAKABLE_EQUIP title (1.5 + 0.5 titles, 3 + 0.5 rows).
			case	ITEM_ID.EQUIP:
			//----------------------------------------
				dispPos.y			= baseDispPos_.y +baseDispSize_.y *0.5f +titleSize.y *-2.0f +itemSize.y *-3.5f;
				break;
			}
			return dispPos;
		}

		//--------------------------------------------------------
		//!	@brief              アイテムの適切な表示サイズの取得
		//--------------------------------------------------------
		private Vector2 GetItemSuitableDispSize( ITEM_ID id )
		{
			return ShopStockItem.GetSuitableDispSize();
		}

		//--------------------------------------------------------
		//!	@brief              アイテムが有効かを取得
		//--------------------------------------------------------
		private bool IsItemValid( ITEM_ID id )
		{
			switch( id )
			{
			case	ITEM_ID.LEVEL:
			case	ITEM_ID.STAMINA:
			//------------------------------------------------
				return false;
			// The "none" row appears only when no ingredient was acquired, and the EQUIP row
			// follows the same conditions as its title.
			case	ITEM_ID.ING:
			//------------------------------------------------
				return ( mode_ == Mode.Win_Ing || mode_ == Mode.Lose ) && acqIngItems_.Count <= 0;
			case	ITEM_ID.EQUIP:
			//------------------------------------------------
				return mode_ == Mode.Win_Ing && moveStep_ >= MoveStep.WaitInput && !string.IsNullOrEmpty( makableEquipID_ );
			default:
			//------------------------------------------------
				return false;
			}
		}

		//--------------------------------------------------------
		//!	@brief              アバターの見た目の適切な値設定
		//--------------------------------------------------------
		private void SetupAvatarDisp()
		{
			if( avatarInfoes_ == null )
			{
				return;
			}
			int				num			= avatarInfoes_.Count;
			for( int i = 0; i < num; i++ )
			{
				AvatarModel	model		= avatarInfoes_[i].model;
				if( model == null )
				{
					continue;
				}

				bool		isDisp		= isDisp_ && avatarInfoes_[i].isDisp && this.IsAvatarValid( i );
				model.SetDisp( isDisp );
				if( isDisp )
				{
					Vector3	pos			= this.GetAvatarSuitableDispPos( i );
					model.SetPos( pos );
					// Avatars are turned to face the negative X direction and drawn at half scale
					// every visible frame.
					model.SetDir( new Vector2( -1.0f, 0.0f ) );
					model.SetScale( new Vector3( AVATAR_SCALE_STD, AVATAR_SCALE_STD, 1.0f ) );

				}
				// Update runs for every avatar with a model, visible or not.
				model.Update();
			}
		}

		//--------------------------------------------------------
		//!	@brief              アバターの生成
		//--------------------------------------------------------
		private void CreateAvatar()
		{
			if( avatarInfoes_ == null  )
			{
				return;
			}
			// Old avatars are destroyed first, so calling InitMove again in Win_Exp does not
			// duplicate them.
			this.DestroyAvatar();

			int				partyNum	= PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
			for( int i = 0; i < partyNum; i++ )
			{
				AvatarInfo	info		= new AvatarInfo( true );
				PlayerData	player		= PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex( i );
				AvatarModel model		= new AvatarModel( player, null, 0 );
				solritor.Debug.Assert( model != null );
				model.SetFaceData( player.FaceData );
				model.StartAnim( AvatarModel.AnimType.BattleWait, 0 );
				// Random.Range with int bounds excludes the upper bound, so each avatar's idle
				// animation starts 0 to 59 ticks in, and party members are not in step.
				model.GetSprite().TickAnim( UnityEngine.Random.Range( 0, ING_ICON_DISP_MAX ), false );
				info.model = model;
				avatarInfoes_.Add( info );
			}
		}

		//--------------------------------------------------------
		//!	@brief              アバターの破棄
		//--------------------------------------------------------
		private void DestroyAvatar()
		{
			if( avatarInfoes_ == null )
			{
				return;
			}
			// Removes from the front until the list is empty, calling PreDestroy on each model.
			while( avatarInfoes_.Count > 0 )
			{
				if( avatarInfoes_[0].model != null )
				{
					avatarInfoes_[0].model.PreDestroy();
					avatarInfoes_[0].model = null;
				}
				avatarInfoes_.RemoveAt( 0 );
			}
			solritor.Debug.Assert( avatarInfoes_.Count <= 0 );
		}

		//--------------------------------------------------------
		//!	@brief              アバターの適切な表示位置の取得
		//--------------------------------------------------------
		private Vector3 GetAvatarSuitableDispPos( int index )
		{
			// Horizontal offsets are fractions of the item row width, and the vertical base is
			// base y minus half the display height.
			Vector2		titleSize	= ShopStockItem.GetSuitableDispSize();
			float		ratioX, ratioY;
			this.GetAvatarOffsetRatio( index, ( avatarInfoes_ != null ) ? avatarInfoes_.Count : 0, out ratioX, out ratioY );
			Vector3		dispPos;
			dispPos.x				= baseDispPos_.x +titleSize.x *ratioX;
			// Avatars stand (1 + 0.0625) item rows in from base y minus half the display height,
			// since ratioY is always 0.5 * 0.125.
			dispPos.y				= baseDispPos_.y +baseDispSize_.y *-0.5f +titleSize.y *( 1 +ratioY );
			dispPos.z				= AVATAR_POS_Z;
			return dispPos;
		}

		//--------------------------------------------------------
		//!	@brief              アバターが有効かを取得
		//--------------------------------------------------------
		private bool IsAvatarValid( int index )
		{
			if( avatarInfoes_ == null )
			{
				return false;
			}
			if( index < 0 || index >= avatarInfoes_.Count )
			{
				return false;
			}
			// Avatars show only in Win_Exp and only for an index inside the current list.
			return mode_ == Mode.Win_Exp;
		}

		//--------------------------------------------------------
		//!	@brief              アバターのオフセット比率を取得
		//--------------------------------------------------------
		private bool GetAvatarOffsetRatio( int index, int totalNum, out float ofsRatioX, out float ofsRatioY )
		{
			// One avatar is centred; 2 sit at -0.1 and +0.1; 3 at -0.2, 0, +0.2; 4 or more at
			// -0.3, -0.1, +0.1, +0.3 and onward in steps of 0.2, all as fractions of the item
			// width.
			if( totalNum <= 1 )
			{
				ofsRatioX		= 0;
			}
			else if( totalNum <= 2 )
			{
				ofsRatioX		= +0.2f *( index -0.5f );
			}
			else if( totalNum <= 3 )
			{
				ofsRatioX		= 0.2f *( index -1 );
			}
			else
			{
				ofsRatioX		= 0.2f *( index -1.5f );
			}
			// The vertical ratio is the same for every avatar, so they stand in one row.
			ofsRatioY			= +0.5f *0.125f;
			return true;
		}

		//--------------------------------------------------------
		//!	@brief              素材アイコンの見た目の適切な値設定
		//--------------------------------------------------------
		private void SetupIngredientIconDisp()
		{
			if( ingIconInfoes_ == null )
			{
				return;
			}
			int num = ingIconInfoes_.Count;
			for( int i = 0; i < num; i++ )
			{
				ShopStockItemIcon		icon = ingIconInfoes_[i].icon;
				if( icon == null )
				{
					continue;
				}

				bool isDisp = isDisp_ && ingIconInfoes_[i].isDisp && this.IsIngredientIconValid( i );
				// Operability does not include the per-icon isDisp, only isOperate_ and mode
				// validity.
				bool isOperate = isOperate_ && this.IsIngredientIconValid( i );

				icon.SetDisp( isDisp );
				icon.SetOperate( isOperate );
				if( isDisp )
				{
					// The pop counter runs only while the icon is visible, so a hidden icon keeps
					// its count until it appears.
					if( ingIconInfoes_[i].upCount > 0 )
					{
						ingIconInfoes_[i].upCount--;
					}
					float			upScale	= 1;
					if( ingIconInfoes_[i].upCount > 0 )
					{
						// The pop shrinks linearly to the base size as the count reaches 0.
						upScale			= upScale +ING_ICON_UP_ADD_SCALE *ingIconInfoes_[i].upCount /ING_ICON_UP_TIME;
					}

					Vector3	ofsPos	= this.GetIngredientIconSuitableDispPos( i );
					Vector2	winSize	= this.GetIngredientIconSuitableDispSize( i ) *upScale;
					icon.SetPos( ofsPos );
					icon.SetSize( winSize );
					// The button area gets the same position and popped size as the icon, so its
					// hit area grows and shrinks along with the icon.
					icon.SetButtonPos( ofsPos );
					icon.SetButtonSize( winSize );
				}
				icon.Update();
				// A press is latched into isIconButtonDecide_ with this icon's ID, and the icon's
				// own button is reset.
				if( icon.IsButtonDecide() )
				{
					icon.ResetButton();

					isIconButtonDecide_ = true;
					resultItemID_ = icon.GetItemID();
				}
			}
		}

		//--------------------------------------------------------
		//!	@brief              素材アイコンの生成
		//--------------------------------------------------------
		private void CreateIngredientIcon()
		{
			if( ingIconInfoes_ == null )
			{
				return;
			}
			this.DestroyIngredientIcon();

			// Each non-empty acquired ID gets its own icon, so duplicate drops show as separate
			// icons even though acqIngItems_ counts them together.
			foreach( string itemID in BattleAcquisitionData.Acquisition.IngredientItems )
			{
				if( !string.IsNullOrEmpty( itemID ) )
				{
					IconInfo info = new IconInfo( false );
					ShopStockItemIcon icon = new ShopStockItemIcon( null );
					solritor.Debug.Assert( icon != null );

					icon.SetItemID( itemID );
					icon.SetButtonUse( true );

					// In Lose the icons are visible from the start; in Win_Ing they stay hidden
					// until the ProcMove timeline reveals them.
					info.isDisp = ( mode_ == Mode.Lose );
					info.icon = icon;
					ingIconInfoes_.Add( info );
				}
				// The cap is checked after each entry, so at most 60 icons are created, and empty
				// IDs are skipped without counting.
				if( ingIconInfoes_.Count >= ING_ICON_DISP_MAX )
				{
					break;
				}
			}
		}

		//--------------------------------------------------------
		//!	@brief              素材アイコンの破棄
		//--------------------------------------------------------
		private void DestroyIngredientIcon()
		{
			if( ingIconInfoes_ == null )
			{
				return;
			}
			while( ingIconInfoes_.Count > 0 )
			{
				if( ingIconInfoes_[0].icon != null )
				{
					ingIconInfoes_[0].icon.PreDestroy();
					ingIconInfoes_[0].icon = null;
				}
				ingIconInfoes_.RemoveAt( 0 );
			}
			solritor.Debug.Assert( ingIconInfoes_.Count <= 0 );
		}

		//--------------------------------------------------------
		//!	@brief              素材アイコンの適切な表示位置の取得
		//--------------------------------------------------------
		private Vector3 GetIngredientIconSuitableDispPos( int index )
		{
			Vector2		titleSize	= ShopStockTitle.GetSuitableDispSize();
			Vector2		itemSize	= ShopStockItem.GetSuitableDispSize();
			float		ratioX, ratioY;
			this.GetIngredientIconOffsetRatio( index, ( ingIconInfoes_ != null ) ? ingIconInfoes_.Count : 0, out ratioX, out ratioY );
			Vector3		dispPos;
			dispPos.x				= baseDispPos_.x +itemSize.x *ratioX;
			// In Lose the grid is lowered by one more item row to sit under the lowered ingredient
			// title.
			if (mode_ == Mode.Lose)
			{
				dispPos.y				= baseDispPos_.y + baseDispSize_.y * 0.5f + titleSize.y * -1.0f + itemSize.y * -( 1.0f + ratioY );
			}
			else
			{
				// Rows start one title height in from the top, then ratioY item rows further.
				dispPos.y				= baseDispPos_.y +baseDispSize_.y *0.5f +titleSize.y *-1.0f +itemSize.y *-ratioY;
			}
			dispPos.z				= ING_ICON_POS_Z;
			return dispPos;
		}

		//--------------------------------------------------------
		//!	@brief              素材アイコンの適切な表示サイズの取得
		//--------------------------------------------------------
		private Vector2 GetIngredientIconSuitableDispSize( int index )
		{
			Vector2		itemSize	= ShopStockItem.GetSuitableDispSize();
			float		ratioX, ratioY;
			this.GetIngredientIconSizeRatio( index, ( ingIconInfoes_ != null ) ? ingIconInfoes_.Count : 0, out ratioX, out ratioY );
			Vector2		dispSize;
			// Both dimensions come from the item row height, so each icon is square.
			dispSize.x				= itemSize.y *ratioX;
			dispSize.y				= itemSize.y *ratioY;
			return dispSize;
		}

		//--------------------------------------------------------
		//!	@brief              素材アイコンが有効かを取得
		//--------------------------------------------------------
		private bool IsIngredientIconValid( int index )
		{
			if( ingIconInfoes_ == null )
			{
				return false;
			}
			if( index < 0 || index >= ingIconInfoes_.Count )
			{
				return false;
			}
			// Icons are valid in Win_Ing and Lose for any index inside the list.
			return mode_ == Mode.Win_Ing || mode_ == Mode.Lose;
		}

		//--------------------------------------------------------
		//!	@brief              素材アイコンのオフセット比率を取得
		//--------------------------------------------------------
		private bool GetIngredientIconOffsetRatio( int index, int totalNum, out float ofsRatioX, out float ofsRatioY )
		{
			// Up to 15 icons form a 5-column grid with a row pitch of one item row; for example
			// index 7 is column 2 and row 1, giving x 0 and y 1.5.
			if( totalNum <= 15 )
			{
				ofsRatioX		= 0.2f *( index %5 -2 );
				ofsRatioY		= 0.5f +1.0f *( index /5 );
			}
			else if( totalNum <= 24 )
			{
				// Larger counts use more columns and a smaller pitch: 6 columns for up to 24, 8
				// for up to 40, and 10 beyond that, so the 60-icon cap fills 6 rows.
				ofsRatioX		= 0.166f *( index %6 -2.5f );
				ofsRatioY		= 0.375f +0.75f *( index /6 );
			}
			else if( totalNum <= 40 )
			{
				ofsRatioX		= 0.125f *( index %8 -3.5f );
				ofsRatioY		= 0.3f +0.6f *( index /8 );
			}
			else
			{
				// Example with 30 icons, index 9 falls in the 8-column tier: column 1 gives 0.125
				// * (1 - 3.5) = -0.3125, and row 1 gives 0.3 + 0.6 = 0.9.
				ofsRatioX		= 0.1f *( index %10 -4.5f );
				ofsRatioY		= 0.25f +0.5f *( index /10 );
			}
			// Only the horizontal offset is scaled by 0.8125, so -0.3125 becomes -0.25390625 of
			// the item width.
			ofsRatioX			= ofsRatioX *ING_ICON_LIMIT_SIZE_RATIO;
			return true;
		}

		//--------------------------------------------------------
		//!	@brief              素材アイコンのサイズ比率を取得
		//--------------------------------------------------------
		private bool GetIngredientIconSizeRatio( int index, int totalNum, out float sizeRatioX, out float sizeRatioY )
		{
			// Sizes shrink in the same tiers as the grid: 0.609375, 0.45703125, 0.365625 and
			// 0.3046875 of the item row height after the 0.8125 factor.
			if( totalNum <= 15 )
			{
				sizeRatioX		= ING_ICON_DISP_SIZE_RATIO_X;
				sizeRatioY		= ING_ICON_DISP_SIZE_RATIO_Y;
			}
			else if( totalNum <= 24 )
			{
				sizeRatioX		= ING_ICON_DISP_SIZE_RATIO_X *0.75f;
				sizeRatioY		= ING_ICON_DISP_SIZE_RATIO_Y *0.75f;
			}
			else if( totalNum <= 40 )
			{
				sizeRatioX		= ING_ICON_DISP_SIZE_RATIO_X *0.6f;
				sizeRatioY		= ING_ICON_DISP_SIZE_RATIO_Y *0.6f;
			}
			else
			{
				sizeRatioX		= 0.375f;
				sizeRatioY		= 0.375f;
			}
			// The tier size is multiplied by 0.8125 in both directions; both ratio methods always
			// return true, and callers ignore the result.
			sizeRatioX			= sizeRatioX *ING_ICON_LIMIT_SIZE_RATIO;
			sizeRatioY			= sizeRatioY *ING_ICON_LIMIT_SIZE_RATIO;
			return true;
		}

		//--------------------------------------------------------
		//!	@brief              テキストパーサーの生成
		//--------------------------------------------------------
		private void CreateTagParser()
		{
			// The parser lives for the whole object and is used only to insert the job name into
			// the level panel's label.
			parser_	= new TextTagParser();
			solritor.Debug.Assert( parser_ != null );
		}

		//--------------------------------------------------------
		//!	@brief              テキストパーサーの破棄
		//--------------------------------------------------------
		private void DestroyTagParser()
		{
			// Safe to call when the parser is already released, because it is nulled after
			// PreDestroy.
			if( parser_ != null )
			{
				parser_.PreDestroy();
				parser_	= null;
			}
		}
	};
}
