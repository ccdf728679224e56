/*
 * Builds and drives one player status panel placed between HomeNaviBar and HomeTab: a backing
 * window, a tag-formatted text canvas, three equipment-slot buttons with captions, an avatar
 * model, and essence, friendship and resistance sprites, all registered with UIMng under names
 * suffixed with a per-instance counter. The constructor creates every part, Update is called once
 * per frame, and PreDestroy tears everything down. Update recomputes the panel rectangle, tests
 * any touch against the hit list from the last text rebuild, and then lays out each part in a
 * fixed order. The text is redrawn only when a cached snapshot of player, friendship, best friend,
 * battle power or canvas size changes; while redrawing, it records the anchor positions and hit
 * rectangles that the later icon and button steps read. A touch on an essence, ability or
 * resistance is reported through GetManualItemID and GetManualPos.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// One instance owns its own UI controls, sprites and model. The isDisp_ and isOperate_ flags
	/// it reads are not declared in this class, so they come from TimelinePartsBase.
	/// </summary>
	public class TimelineSnapshotDisplay : TimelinePartsBase
	{
		// ===========================================================

		// ウィンドウ情報リスト
		private static UIWindowBuildInfo[] g_winInfoList =
		{
			new UIWindowBuildInfo(
				"WinTSS",								// ウィンドウ名
				Vector3.zero,							// 位置
				Vector2.zero,							// サイズ
				GameConst.CommonFullUvs,				// UV
				false,									// 白黒フラグ
				"common/player_status_01",				// 素材名
				string.Empty							// テキスト
				),
		};
		// Z 位置
		private const float WIN_POS_Z = -17;

		// メッセージ表示の解像度サイズ Y
		private const float MSG_RES_SIZE_Y = 768;
		// メッセージ表示左側マージン割合
		private const float MSG_DISP_MARGIN_RATIO_LX = 0.15f;
		// メッセージ表示右側マージン割合
		private const float MSG_DISP_MARGIN_RATIO_RX = 0.15f;
		// メッセージ表示右側マージン割合（狭い場合）
		private const float MSG_DISP_MARGIN_RATIO_NARROW_RX = 0.42f;
		// メッセージ表示 X オフセット割合
		private const float MSG_DISP_OFS_RATIO_X = 0;
		// メッセージ表示パディング Y
		private const float MSG_DISP_PADD = 16;
		// メッセージ表示ピッチ
		private static Vector2 g_msgPitch =
			new Vector2( 0, 40.0f );
			
		// メッセージ表示色
		private static Color g_msgColor =				Color.black;
		
		// メッセージリスト
		private static UIMessageBuildInfo[] g_msgInfoList =
		{
			new UIMessageBuildInfo(
				"MsgTSS",								// メッセージ名
				Vector3.zero,							// 位置
				Vector2.one,							// サイズ
				null									// テキスト
				),
		};

		// 装備ボタンのメッセージ表示の解像度サイズ Y
		private const float BTN_MSG_RES_SIZE_Y = 40;
		// 装備ボタンメッセージ表示左側マージン割合
		private const float BTN_MSG_DISP_MARGIN_RATIO_LX = 0.05f;
		// 装備ボタンメッセージ表示右側マージン割合
		private const float BTN_MSG_DISP_MARGIN_RATIO_RX = 0.05f;

		// モデル表示 X オフセット割合
		private const float MODEL_DISP_OFS_RATIO_X = 0.25f;
		// モデル表示 Y オフセット割合
		private const float MODEL_DISP_OFS_RATIO_Y = 0.08f;
		// モデルのスケール
		private const float MODEL_DISP_SCALE = 0.6875f;

		// フレンド度アイコンの表示サイズ X
		private const float FRIEND_ICON_DISP_SIZE_X = 24;
		// フレンド度アイコンの表示サイズ Y
		private const float FRIEND_ICON_DISP_SIZE_Y = 24;
		// フレンド度アイコンの表示マージン X
		private const float FRIEND_ICON_DISP_MARGIN_X = 2;
		// フレンド度アイコンの解像度サイズ X
		private const float FRIEND_ICON_RES_SIZE_X = 32;
		// フレンド度アイコンの解像度サイズ Y
		private const float FRIEND_ICON_RES_SIZE_Y = 32;
		// エッセンスアイコンの表示サイズ X
		private const float ESSENCE_ICON_DISP_SIZE_X = 32;
		// エッセンスアイコンの表示サイズ Y
		private const float ESSENCE_ICON_DISP_SIZE_Y = 32;
		// エッセンスアイコンの解像度サイズ X
		private const float ESSENCE_ICON_RES_SIZE_X = 64;
		// エッセンスアイコンの解像度サイズ Y
		private const float ESSENCE_ICON_RES_SIZE_Y = 64;

		// 装備エッセンスアイコンの表示サイズ X
		private const float EQUIP_ESSENCE_ICON_DISP_SIZE_X = 32;
		// 装備エッセンスアイコンの表示サイズ Y
		private const float EQUIP_ESSENCE_ICON_DISP_SIZE_Y = 32;
		// 装備エッセンスアイコンの解像度サイズ X
		private const float EQUIP_ESSENCE_ICON_RES_SIZE_X = 64;
		// 装備エッセンスアイコンの解像度サイズ Y
		private const float EQUIP_ESSENCE_ICON_RES_SIZE_Y = 64;
		// 装備抵抗アイコンの表示サイズ X
		private const float EQUIP_RESIST_ICON_DISP_SIZE_X = 32;
		// 装備抵抗アイコンの表示サイズ Y
		private const float EQUIP_RESIST_ICON_DISP_SIZE_Y = 32;
		// 装備抵抗アイコンの解像度サイズ X
		private const float EQUIP_RESIST_ICON_RES_SIZE_X = 64;
		// 装備抵抗アイコンの解像度サイズ Y
		private const float EQUIP_RESIST_ICON_RES_SIZE_Y = 64;

		// 手動表示 X オフセット割合
		private const float MANUAL_DISP_OFS_RATIO_X = 0;
		// 手動表示 Y オフセット割合
		private const float MANUAL_DISP_OFS_RATIO_Y = 0.05f;

		// 装備ボタン列情報
		private struct BtnInfo
		{
			/// <summary>
			/// Per-button flags set by the caller through SetButtonDisp, SetButtonOperate and
			/// SetButtonPress; SetupEquipButtonDisp ANDs the first two with the panel-wide isDisp_
			/// and isOperate_, and ORs isPress with the button having UI focus.
			/// </summary>
			public bool							isDisp;
			public bool							isOperate;
			public bool							isPress;
			/// <summary>
			/// Found by name in Init and left null if the lookup fails; every reader checks for
			/// null before use.
			/// </summary>
			public UIWindowButtonCtrl			btnCtrl;
			public UIMessageCtrl				msgCtrl;
			/// <summary>
			/// Last caption passed to StartMessage, so the caption is restarted only when the
			/// equipment name text changes.
			/// </summary>
			public string						msgEquipName;

			/// <summary>
			/// A struct constructor must assign every field; the controls stay null here and Init
			/// fills them right after constructing the entry.
			/// </summary>
			public BtnInfo( bool _isDisp, bool _isOperate, bool _isPress )
			{
				isDisp				= _isDisp;
				isOperate			= _isOperate;
				isPress				= _isPress;
				btnCtrl				= null;
				msgCtrl				= null;
				msgEquipName		= null;
			}
		};
		
		// ボタン番号
		public enum BTN_ID
		{
			/// <summary>
			/// These values index btnInfoes_, g_equipBtnInfoList and g_equipMsgInfoList, which are
			/// all built in this order, and GetButtonEquipSlot maps them to equipment slots. NUM is
			/// the count (3) used as a loop bound, not a usable button.
			/// </summary>
			RIGHT_HAND		= 0,
			LEFT_HAND		= 1,
			BODY			= 2,
			NUM
		};
		
		// ウィンドウ情報リスト
		private static UIWindowButtonBuildInfo[] g_equipBtnInfoList =
		{
			new UIWindowButtonBuildInfo(
				"WinTSSRH",								// ウィンドウ名
				Vector3.zero,							// 位置
				Vector2.zero,							// サイズ
				GameConst.CommonAffirmativeButtonUvs,									// UV
				true,									// 白黒フラグ
				(int)ANIM_STTS.STTS_NNRMAL,				// オフ時アニム
				(int)ANIM_STTS.STTS_FOCUS,				// オン時アニム
				(int)ANIM_STTS.STTS_NNRMAL,				// 操作無効アニム(使わない)
				"common/button_01",						// 素材名
				string.Empty							// テキスト
				),
			new UIWindowButtonBuildInfo(
				"WinTSSLH",								// ウィンドウ名
				Vector3.zero,							// 位置
				Vector2.zero,							// サイズ
				GameConst.CommonAffirmativeButtonUvs,									// UV
				true,									// 白黒フラグ
				(int)ANIM_STTS.STTS_NNRMAL,				// オフ時アニム
				(int)ANIM_STTS.STTS_FOCUS,				// オン時アニム
				(int)ANIM_STTS.STTS_NNRMAL,				// 操作無効アニム(使わない)
				"common/button_01",						// 素材名
				string.Empty							// テキスト
				),
			new UIWindowButtonBuildInfo(
				"WinTSSB",								// ウィンドウ名
				Vector3.zero,							// 位置
				Vector2.zero,							// サイズ
				GameConst.CommonAffirmativeButtonUvs,									// UV
				true,									// 白黒フラグ
				(int)ANIM_STTS.STTS_NNRMAL,				// オフ時アニム
				(int)ANIM_STTS.STTS_FOCUS,				// オン時アニム
				(int)ANIM_STTS.STTS_NNRMAL,				// 操作無効アニム(使わない)
				"common/button_01",						// 素材名
				string.Empty							// テキスト
				),
		};

		// メッセージリスト
		private static UIMessageBuildInfo[] g_equipMsgInfoList =
		{
			new UIMessageBuildInfo(
				"MsgTSSRH",								// メッセージ名
				Vector3.zero,							// 位置
				Vector2.one,							// サイズ
				null									// テキスト
				),
			new UIMessageBuildInfo(
				"MsgTSSLH",							// メッセージ名
				Vector3.zero,							// 位置
				Vector2.one,							// サイズ
				null									// テキスト
				),
			new UIMessageBuildInfo(
				"MsgTSSB",							// メッセージ名
				Vector3.zero,							// 位置
				Vector2.one,							// サイズ
				null									// テキスト
				),
		};

		// 装備スロット表示順
		private static PlayerEquipSlot[]	g_equipSlotOrderList =
			new PlayerEquipSlot[]
			{
				PlayerEquipSlot.RightHand,
				PlayerEquipSlot.LeftHand,
				PlayerEquipSlot.Body
			};

		// 全インデックス
		private static int					totalIndex_ = 0;
		
		// ===========================================================

		// 現在の表示プレイヤー
		private PlayerData					player_;
		
		// 非表示部分を含めた表示プレイヤー
		private PlayerData					msgPlayer_;			// 現在のメッセージの表示に含まれるプレイヤー
		/// <summary>
		/// Compared by reference in SetupModelDisp; the model is rebuilt only when player_ points
		/// to a different PlayerData object.
		/// </summary>
		private PlayerData					modelPlayer_;		// 現在のモデルの表示に含まれるプレイヤー

		// 非表示部分を含めた表示フレンド度
		private FriendshipLevel				msgFriendshipLevel_;

		// 相棒の名前
		private string						msgBestFriendName_;

		// 非表示部分を含めた戦闘力
		private BattlePower					msgBattlePower_;
		/// <summary>
		/// Together with msgBattlePower_, a copy of the values last drawn, so SetupMessageDisp can
		/// detect stat changes even when player_ is the same object.
		/// </summary>
		private BattlePower					msgFriendshipBattlePower_;
		
		// 非表示部分を含めたキャンバスサイズ
		private Vector2						msgCanvasSize_;
		
		// テキスト補助情報
		private TextTagParser				parser_;

		// 装備変更可能フラグ
		private bool						isEquipChangable_;
		
		// 装備ボタン列情報リスト
		private BtnInfo[]					btnInfoes_;

		// 改変済みの UI 名
		private string						winModifiedName_;
		/// <summary>
		/// Base names from the static build lists plus "_" and this instance's index, so that UIMng
		/// name lookups return this instance's controls.
		/// </summary>
		private string						msgModifiedName_;

		// UIウィンドウコントローラ
		private UIWindowCtrl					winCtrl_;
		
		// UIメッセージコントローラ
		private UIMessageCtrl					msgCtrl_;

		// リフレッシュフラグ
		private bool							isMsgRefresh_;

		// プレイヤーモデル
		private AvatarModel						model_;

		// フレンド度アイコン
		private solritor.Sprite						friendshipIcon_;
		/// <summary>
		/// World position of the left start of the drawn player name, written during a text rebuild
		/// and read by SetupFriendshipIconDisp.
		/// </summary>
		private Vector3							friendshipIconHeadPos_;

		// エッセンスアイコン
		private solritor.Sprite						essenceIcon_;
		/// <summary>
		/// World anchor for the essence icon, written during a text rebuild from the essence row
		/// origin plus MSG_DISP_PADD.
		/// </summary>
		private Vector3							essenceIconHeadPos_;
		private Vector2							essenceIconRegionSize_;

		// 装備エッセンスアイコン
		private solritor.Sprite[]					equipEssenceIcons_;
		/// <summary>
		/// Indexed by (int)PlayerEquipSlot, not by display order; written per slot during a text
		/// rebuild.
		/// </summary>
		private Vector3[]						equipEssenceIconHeadPoses_;
		private Vector2[]						equipEssenceIconRegionSizes_;

		// 装備抵抗アイコン
		private solritor.Sprite[][]					equipResistIcons_;
		/// <summary>
		/// Indexed by (int)PlayerEquipSlot: the top-left corner of each slot's resistance icon grid
		/// in world units.
		/// </summary>
		private Vector3[]						equipResistIconHeadPoses_;
		/// <summary>
		/// Only x is used: the width of the slot-name column, which caps the total width of a row
		/// of resistance icons before they are scaled down.
		/// </summary>
		private Vector2[]						equipResistIconRegionSizes_;

		// 基礎表示位置
		private Vector3							baseDispPos_;
		
		// 基礎表示サイズ
		private Vector2							baseDispSize_;

		// 表示範囲 Z
		private float							dispRangeZ_;

		// 装備部位ヘッドの表示サイズ
		private Vector2							equipSectionHeadSize_ = new Vector2();
		
		// アタリ判定用のチェック用リスト
		private List<AtariInfo>					atariInfoes_;

		// アタリ判定情報
		private struct AtariInfo
		{
			/// <summary>
			/// Centre of the touch rectangle in world coordinates; size is its full width and
			/// height, so the test in ProcOperate extends half of size on each side.
			/// </summary>
			public Vector2						pos;
			public Vector2						size;
			/// <summary>
			/// Identifier reported through GetManualItemID on a hit: a skill ID, or a
			/// "Status_Essence_..." or "Status_ResistUp_..." string.
			/// </summary>
			public string						itemID;
		};
		/// <summary>
		/// Set when SetupMessageDisp has just rebuilt the hit list and cleared by Update at the end
		/// of the same frame, so each icon adds its rectangle exactly once per rebuild.
		/// </summary>
		private bool							isIconAtariRefresh_;
		/// <summary>
		/// Non-null only during the Update in which a touch fell inside a hit rectangle; Update
		/// clears it at the start of every frame.
		/// </summary>
		private string							manualItemID_;
		/// <summary>
		/// Touch position shifted by the manual offset ratios; meaningful only while manualItemID_
		/// is non-null.
		/// </summary>
		private Vector3							manualPos_;

		// ===========================================================

		// コンストラクタ
		public TimelineSnapshotDisplay()
		{
			// 初期化
			Init();
		}

		// 解放前処理
		public void PreDestroy()
		{
			// Releases every control, sprite, the model and the parser through Term; call it once,
			// as the last call on the instance.
			Term();
		}


		/// <summary>
		/// Per-frame driver. The order matters: the base rectangle must exist before any layout,
		/// the touch test runs on last frame's hit list, and SetupMessageDisp must run before the
		/// button and icon steps because it sets equipSectionHeadSize_, the icon anchors and
		/// isIconAtariRefresh_.
		/// </summary>
		public void Update()
		{
			// Recomputed each frame so the panel follows any change in resolution or in the
			// navigation bar and tab heights.
			baseDispPos_ = GetSuitableDispPos();
			baseDispSize_ = GetSuitableDispSize();

			// Depth spread for the parts: each part adds dispRangeZ_ times its own factor to
			// baseDispPos_.z. With z -17 this gives model -17.04, friendship icon -17.08, other
			// icons -17.1, buttons -17.12 and text -17.14.
			dispRangeZ_ = -0.2f;

			// Cleared before the touch test so a hit is reported for one frame only.
			manualItemID_ = null;

			// isOperate_ is inherited. ProcOperate reads atariInfoes_, which still holds the
			// rectangles from the last rebuild because the rebuild happens later in this method.
			if ( isOperate_ )
			{
				ProcOperate();
			}
			
			// The steps below each check their own controls for null, so a part whose creation
			// failed is skipped without stopping the others.
			SetupBaseDisp();
			SetupMessageDisp();
			SetupEquipButtonDisp();
			SetupModelDisp();
			SetupFriendshipIconDisp();
			SetupEssenceIconDisp();
			SetupEquipEssenceIconDisp();
			SetupResistanceIconDisp();

			// Icon setup steps above have now added their rectangles for this rebuild; clearing
			// the flag stops them from appending duplicates next frame.
			isIconAtariRefresh_ = false;
		}

		// UI 有効設定
		public void SetUIEnable( bool isUIEnable )
		{
			// Toggles enable on the window, text and button controls only; the model and sprites
			// have no enable state here.
			if ( winCtrl_ != null )
			{
				winCtrl_.SetEnable( isUIEnable );
			}
			
			if ( msgCtrl_ != null )
			{
				msgCtrl_.SetEnable( isUIEnable );
			}

			if ( btnInfoes_ != null )
			{
				for ( int i = 0; i < (int)BTN_ID.NUM; ++i )
				{
					if ( btnInfoes_[i].btnCtrl != null )
					{
						btnInfoes_[i].btnCtrl.SetEnable( isUIEnable );
					}
					if ( btnInfoes_[i].msgCtrl != null )
					{
						btnInfoes_[i].msgCtrl.SetEnable( isUIEnable );
					}
				}
			}
		}

		// 表示設定
		public override void SetDisp( bool isDisp )
		{
			// Forwards with isImmediately false to the two-argument overload.
			SetDisp( isDisp, false );
		}

		// 表示設定（即時）
		public override void SetDisp( bool isDisp, bool isImmediately )
		{
			// Stored first, because the per-frame setup steps reapply isDisp_ to the controls on
			// every Update.
			isDisp_ = isDisp;
			
			if ( winCtrl_ != null )
			{
				winCtrl_.SetDisp( isDisp_, isImmediately );
			}
			if ( msgCtrl_ != null )
			{
				msgCtrl_.SetDisp( isDisp_, isImmediately );
			}

			if ( btnInfoes_ != null )
			{
				for ( int i = 0; i < (int)BTN_ID.NUM; ++i )
				{
					if ( btnInfoes_[i].btnCtrl != null )
					{
						btnInfoes_[i].btnCtrl.SetDisp( isDisp_, isImmediately );
					}
					if ( btnInfoes_[i].msgCtrl != null )
					{
						btnInfoes_[i].msgCtrl.SetDisp( isDisp_, isImmediately );
					}
				}
			}
			
			if ( model_ != null )
			{
				model_.SetDisp( isDisp_, isImmediately );
			}

			if ( friendshipIcon_ != null )
			{
				friendshipIcon_.SetDisp( isDisp_, isImmediately );
			}
			if ( essenceIcon_ != null )
			{
				// Icons stay hidden even while the panel is shown when there is nothing to show:
				// no player for the essence icon, no valid equipment for an equipment essence, or
				// an index beyond the resistance count.
				essenceIcon_.SetDisp( isDisp_ && IsEssenceIconValid(), isImmediately );
			}
			if ( equipEssenceIcons_ != null )
			{
				for ( int i = 0; i < (int)PlayerEquipSlot.NUM; ++i )
				{
					if ( equipEssenceIcons_[i] != null )
					{
						equipEssenceIcons_[i].SetDisp( isDisp_ && IsEquipEssenceIconValid((PlayerEquipSlot)i), isImmediately );
					}
				}
			}
			if ( equipResistIcons_ != null )
			{
				for ( int i = 0; i < (int)PlayerEquipSlot.NUM; ++i )
				{
					if ( equipResistIcons_[i] != null )
					{
						// Walks every allocated sprite up to DATA_MAX_RESISTANCE;
						// IsEquipResistanceIconValid hides those past the slot's actual resistance
						// count.
						for ( int j = 0; j < EquipmentData.DATA_MAX_RESISTANCE; ++j )
						{
							if ( equipResistIcons_[i][j] != null )
							{
								equipResistIcons_[i][j].SetDisp( isDisp_ && IsEquipResistanceIconValid((PlayerEquipSlot)i, j), isImmediately );
							}
						}
					}
				}
			}
		}

		// 表示しているか
		public bool IsDisp()
		{
			return isDisp_;
		}

		// 操作中か
		public bool IsOperating()
		{
			// True as soon as any one button reports it is being operated; false after Term, when
			// btnInfoes_ is null.
			if ( btnInfoes_ != null )
			{
				for ( int i = 0; i < (int)BTN_ID.NUM; ++i )
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if ( btnCtrl != null && btnCtrl.IsOperating() )
					{
						return true;
					}
				}
			}
			
			return false;
		}

		// ボタン全リセット
		public void ResetAllButton()
		{
			if ( btnInfoes_ != null )
			{
				for ( int i = 0; i < (int)BTN_ID.NUM; ++i )
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
					if ( btnCtrl != null )
					{
						// Resets every button control; the caller-set isDisp, isOperate and
						// isPress flags are not touched.
						btnCtrl.Reset();
					}
				}
			}
		}

		// ボタン表示設定
		public void SetButtonDisp( BTN_ID id, bool isDisp )
		{
			if ( btnInfoes_ != null )
			{
				// BtnInfo is a struct, so it is written through the array element; assigning to a
				// local copy would not change the stored entry. The id must be RIGHT_HAND,
				// LEFT_HAND or BODY, since NUM is outside the array.
				btnInfoes_[(int)id].isDisp = isDisp;
			}
		}

		// ボタン操作有効設定
		public void SetButtonOperate( BTN_ID id, bool isOperate )
		{
			if ( btnInfoes_ != null )
			{
				btnInfoes_[(int)id].isOperate = isOperate;
			}
		}

		// ボタン押下設定
		public void SetButtonPress( BTN_ID id, bool isPress )
		{
			if ( btnInfoes_ != null )
			{
				btnInfoes_[(int)id].isPress = isPress;
			}
		}

		// 決定ボタンか
		public bool IsButtonDecide( BTN_ID id )
		{
			if ( btnInfoes_ != null )
			{
				// Reads the decide state of the button control itself; it does not consult the
				// isOperate flag.
				UIWindowButtonCtrl btnCtrl = btnInfoes_[(int)id].btnCtrl;
				if ( btnCtrl != null && btnCtrl.IsDecide() )
				{
					return true;
				}
			}

			return false;
		}

		// ボタンの装備スロットの取得
		public PlayerEquipSlot GetButtonEquipSlot( BTN_ID id )
		{
			// Body is the fallback, so BTN_ID.NUM or any other unmatched value maps to the body
			// slot.
			PlayerEquipSlot eqpSlot = PlayerEquipSlot.Body;
			switch ( id )
			{
			case BTN_ID.RIGHT_HAND:		eqpSlot = PlayerEquipSlot.RightHand;		break;
			case BTN_ID.LEFT_HAND:		eqpSlot = PlayerEquipSlot.LeftHand;			break;
			case BTN_ID.BODY:			eqpSlot = PlayerEquipSlot.Body;				break;
			}

			return eqpSlot;
		}

		// プレイヤーデータの設定
		public void SetPlayerData( PlayerData player )
		{
			// Takes effect at the next Update: the text rebuild and the model rebuild both notice
			// the new reference there.
			player_ = player;
		}

		// プレイヤーデータの取得
		public PlayerData GetPlayerData()
		{
			return player_;
		}

		// 装備変更可能フラグ設定
		public void SetEquipChangable( bool isEquipChangable )
		{
			isEquipChangable_ = isEquipChangable;
		}
		
		// 装備変更可能フラグ取得
		public bool IsEquipChangable()
		{
			return isEquipChangable_;
		}

		// リフレッシュ
		public void Refresh()
		{
			if ( player_ != null )
			{
				if ( model_ != null )
				{
					// Updates the equipment on the existing model at once; the text is rebuilt on
					// the next Update through isMsgRefresh_. This covers changes inside the same
					// PlayerData object that the reference comparisons cannot see.
					model_.RefreshEquipment( player_, null );
				}
			}
			
			isMsgRefresh_ = true;
		}
		
		// 手動アイテムID取得
		public string GetManualItemID()
		{
			// Meaningful only right after Update; see manualItemID_.
			return manualItemID_;
		}
		
		// 手動位置取得
		public Vector3 GetManualPos()
		{
			return manualPos_;
		}

		// ============================================================

		// 初期化
		private void Init()
		{
			// The shared static counter makes each instance's UI names unique. For example, the
			// second instance created gets "WinTSS_1" and "MsgTSS_1".
			int index = totalIndex_++;
			
			player_						= null;
			msgPlayer_					= null;
			modelPlayer_				= null;
			msgFriendshipLevel_			= FriendshipLevel.None;
			msgBestFriendName_			= null;
			msgBattlePower_				= new BattlePower();
			msgFriendshipBattlePower_	= new BattlePower();
			msgCanvasSize_				= Vector2.zero;
			
			// Both names take the same index, so the window and text belong to the same instance
			// in UIMng.
			winModifiedName_ = g_winInfoList[0].name_ + "_" + index;
			msgModifiedName_ = g_msgInfoList[0].name_ + "_" + index;
			isEquipChangable_ = false;
			isMsgRefresh_ = false;
			isIconAtariRefresh_ = false;
			manualItemID_ = null;
			manualPos_ = Vector3.zero;
			model_ = null;
			baseDispPos_ = Vector3.zero;
			baseDispSize_ = Vector2.zero;
			dispRangeZ_ = 0.0f;

			// ウィンドウ作成
			UIWindowBuildInfo winBuildInfo = g_winInfoList[0].Clone();
			// Cloned first so that renaming does not change the shared static template used by
			// other instances.
			winBuildInfo.name_	= winModifiedName_;
			UIMng.GetInstance().AddWindow( winBuildInfo );
			// Controls are found by the unique name just registered; the cast and lookup rely on
			// AddWindow having registered a control of this type under that name.
			winCtrl_ = (UIWindowCtrl)UIMng.GetInstance().SearchControlByName( winModifiedName_ );
			
			// メッセージ作成
			UIMessageBuildInfo msgBuildInfo = g_msgInfoList[0].Clone();
			msgBuildInfo.name_ = msgModifiedName_;
			UIMng.GetInstance().AddMessage( msgBuildInfo );
			msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( msgModifiedName_ );
			if ( msgCtrl_ != null )
			{
				// A 40-unit row pitch; SetupMessageDisp positions every text row in multiples of
				// this pitch.
				msgCtrl_.SetPitch( g_msgPitch );
				msgCtrl_.SetColor( g_msgColor );
			}
			
			// 装備ボタン列情報リスト作成
			btnInfoes_ = new BtnInfo[(int)BTN_ID.NUM];
			for ( int i = 0; i < (int)BTN_ID.NUM; ++i )
			{
				// Same suffix scheme as the window, so the three button windows and their captions
				// are unique per instance.
				string btnModifiedName = g_equipBtnInfoList[i].name_ + "_" + index;
				string msgModifiedName = g_equipMsgInfoList[i].name_ + "_" + index;
				
				// 装備スロットボタンウィンドウ作成
				UIWindowButtonBuildInfo equipBtnBuildInfo = g_equipBtnInfoList[i].Clone();
				equipBtnBuildInfo.name_ = btnModifiedName;
				UIMng.GetInstance().AddWindowButton( equipBtnBuildInfo );

				// 装備スロットボタンメッセージ作成
				UIMessageBuildInfo equipMsgBuildInfo = g_equipMsgInfoList[i].Clone();
				equipMsgBuildInfo.name_ = msgModifiedName;
				UIMng.GetInstance().AddMessage( equipMsgBuildInfo );

				// 情報リストに格納
				btnInfoes_[i] = new BtnInfo( true, true, false );
				// The entry is created with visible, operable and not-pressed defaults before its
				// controls are attached.
				UIWindowButtonCtrl btnCtrl = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName( btnModifiedName );
				UIMessageCtrl msgCtrl = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( msgModifiedName );
				btnInfoes_[i].btnCtrl = btnCtrl;
				btnInfoes_[i].msgCtrl = msgCtrl;
				if ( msgCtrl != null )
				{
					// Left alignment lets SetupEquipButtonDisp place the caption by its left end
					// near the button's left edge.
					msgCtrl.GetMessage().SetAlign( Message.AlignH.Left, Message.AlignV.Center );
				}
			}

			// フレンドアイコン
			friendshipIcon_ = new solritor.Sprite( 0 );
			solritor.Debug.Assert( friendshipIcon_ != null );
			// The friendship sprite loads its own file; SetupFriendshipIconDisp selects the frame
			// by FriendshipLevel name.
			friendshipIcon_.Load( "friend_icon/friend_icon.uss", string.Empty );
			friendshipIconHeadPos_ = Vector3.zero;

			// エッセンスアイコン
			essenceIcon_ = new solritor.Sprite( 0 );
			solritor.Debug.Assert( essenceIcon_ != null );
			essenceIcon_.Load( "status_icon/status_icon.uss", string.Empty );
			essenceIconHeadPos_ = Vector3.zero;
			essenceIconRegionSize_ = Vector2.zero;

			// 装備エッセンスアイコン
			equipEssenceIcons_ = new solritor.Sprite[(int)PlayerEquipSlot.NUM];
			solritor.Debug.Assert( equipEssenceIcons_ != null );
			for ( int i = 0; i < (int)PlayerEquipSlot.NUM; ++i )
			{
				equipEssenceIcons_[i] = new solritor.Sprite( 0 );
				solritor.Debug.Assert( equipEssenceIcons_[i] != null );
				// Each equipment essence sprite is loaded with LoadShare against essenceIcon_, so
				// essenceIcon_ must be created and loaded first, and Term destroys these before
				// it.
				equipEssenceIcons_[i].LoadShare( "status_icon/status_icon.uss", essenceIcon_, string.Empty );
			}
			equipEssenceIconHeadPoses_ = new Vector3[(int)PlayerEquipSlot.NUM];
			solritor.Debug.Assert( equipEssenceIconHeadPoses_ != null );
			for ( int i = 0; i < (int)PlayerEquipSlot.NUM; ++i )
			{
				equipEssenceIconHeadPoses_[i] = Vector3.zero;
			}
			equipEssenceIconRegionSizes_ = new Vector2[(int)PlayerEquipSlot.NUM];
			solritor.Debug.Assert( equipEssenceIconRegionSizes_ != null );
			for ( int i = 0; i < (int)PlayerEquipSlot.NUM; ++i )
			{
				equipEssenceIconRegionSizes_[i] = Vector2.zero;
			}
			
			// 装備抵抗アイコン
			equipResistIcons_ = new solritor.Sprite[(int)PlayerEquipSlot.NUM][];
			solritor.Debug.Assert( equipResistIcons_ != null );
			for ( int i = 0; i < (int)PlayerEquipSlot.NUM; ++i )
			{
				equipResistIcons_[i] = new solritor.Sprite[EquipmentData.DATA_MAX_RESISTANCE];
				solritor.Debug.Assert( equipResistIcons_[i] != null );
				for ( int j = 0; j < EquipmentData.DATA_MAX_RESISTANCE; ++j )
				{
					equipResistIcons_[i][j] = new solritor.Sprite( 0 );
					solritor.Debug.Assert( equipResistIcons_[i][j] != null );
					// Resistance sprites also share essenceIcon_; one sprite per possible
					// resistance is allocated up front, shown or hidden per frame.
					equipResistIcons_[i][j].LoadShare( "status_icon/status_icon.uss", essenceIcon_, string.Empty );
				}
			}
			equipResistIconHeadPoses_ = new Vector3[(int)PlayerEquipSlot.NUM];
			solritor.Debug.Assert( equipResistIconHeadPoses_ != null );
			for ( int i = 0; i < (int)PlayerEquipSlot.NUM; ++i )
			{
				equipResistIconHeadPoses_[i] = Vector3.zero;
			}
			equipResistIconRegionSizes_ = new Vector2[(int)PlayerEquipSlot.NUM];
			solritor.Debug.Assert( equipResistIconRegionSizes_ != null );
			for ( int i = 0; i < (int)PlayerEquipSlot.NUM; ++i )
			{
				equipResistIconRegionSizes_[i] = Vector2.zero;
			}
			
			// アタリ判定用のチェック用リスト作成
			atariInfoes_ = new List<AtariInfo>();

			// テキスト補助情報の作成
			CreateTagParser();
		}

		// 終了
		private void Term()
		{
			// テキスト補助情報の破棄
			DestroyTagParser();

			// Teardown runs roughly in reverse of creation: the model, then the sprites that share
			// essenceIcon_, then essenceIcon_ itself, then the UI controls.
			atariInfoes_ = null;

			if ( model_ != null )
			{
				// The model is created lazily in SetupModelDisp, so it may still be null here.
				model_.PreDestroy();
				model_ = null;
			}
			
			// 装備抵抗アイコンの破棄
			if ( equipResistIcons_ != null )
			{
				// Destroys the inner sprites before dropping the arrays, so no sprite is left
				// without PreDestroy.
				for ( int i = (int)PlayerEquipSlot.NUM - 1; i >= 0; --i )
				{
					if ( equipResistIcons_[i] != null )
					{
						for ( int j = EquipmentData.DATA_MAX_RESISTANCE - 1; j >= 0; --j )
						{
							if ( equipResistIcons_[i][j] != null )
							{
								equipResistIcons_[i][j].PreDestroy();
								equipResistIcons_[i][j] = null;
							}
						}
						equipResistIcons_[i] = null;
					}
				}
				equipResistIcons_ = null;
			}
			equipResistIconHeadPoses_ = null;
			equipResistIconRegionSizes_ = null;
			
			// 装備エッセンスアイコンの破棄
			if ( equipEssenceIcons_ != null )
			{
				for ( int i = (int)PlayerEquipSlot.NUM - 1; i >= 0; --i )
				{
					if ( equipEssenceIcons_[i] != null )
					{
						equipEssenceIcons_[i].PreDestroy();
						equipEssenceIcons_[i] = null;
					}
				}
				equipEssenceIcons_ = null;
			}
			equipEssenceIconHeadPoses_ = null;
			equipEssenceIconRegionSizes_ = null;
			
			// エッセンスアイコンの破棄
			if ( essenceIcon_ != null )
			{
				// Destroyed only after every sprite loaded with LoadShare against it has been
				// destroyed.
				essenceIcon_.PreDestroy();
				essenceIcon_ = null;
			}

			// フレンドアイコンの破棄
			if ( friendshipIcon_ != null )
			{
				friendshipIcon_.PreDestroy();
				friendshipIcon_ = null;
			}

			// 装備ボタン列情報リストの破棄
			if ( btnInfoes_ != null )
			{
				for ( int i = 0; i < (int)BTN_ID.NUM; ++i )
				{
					if ( btnInfoes_[i].msgCtrl != null )
					{
						// Each caption is removed before its button window, mirroring the order in
						// which they were looked up.
						UIMng.GetInstance().DeleteControl( btnInfoes_[i].msgCtrl );
						btnInfoes_[i].msgCtrl = null;
					}
					if ( btnInfoes_[i].btnCtrl != null )
					{
						UIMng.GetInstance().DeleteControl( btnInfoes_[i].btnCtrl );
						btnInfoes_[i].btnCtrl = null;
					}
				}
				btnInfoes_ = null;
			}
			
			// UIメッセージコントローラの破棄
			if ( msgCtrl_ != null )
			{
				// The text control goes before the window that was created before it.
				UIMng.GetInstance().DeleteControl( msgCtrl_ );
				msgCtrl_ = null;
			}
			
			// UIウィンドウコントローラの破棄
			if ( winCtrl_ != null )
			{
				UIMng.GetInstance().DeleteControl( winCtrl_ );
				winCtrl_ = null;
			}

			// These snapshot objects were created in Init; nulling them ends the instance's use of
			// them.
			msgFriendshipBattlePower_ = null;		
			msgBattlePower_ = null;
		}
		
		// 操作処理
		private void ProcOperate()
		{
			// Runs only while the panel is operable. The touch point is converted to world
			// coordinates so it can be compared with the hit rectangles, which are stored in world
			// units.
			if ( solritor.Pad.IsTouched() )
			{
				Vector2 touchPos = GameConst.GetWorldPosByScreenPos( solritor.Pad.GetTouchPoint() );

				for ( int i = 0; i < atariInfoes_.Count; ++i )
				{
					// Half-open test centred on pos. For example, pos (10, 20) with size (40, 16)
					// accepts x in [-10, 30) and y in [12, 28).
					if	(
							atariInfoes_[i].pos.x + atariInfoes_[i].size.x * -0.5f <= touchPos.x &&
							touchPos.x < atariInfoes_[i].pos.x + atariInfoes_[i].size.x * 0.5f &&
							atariInfoes_[i].pos.y + atariInfoes_[i].size.y * -0.5f <= touchPos.y &&
							touchPos.y < atariInfoes_[i].pos.y + atariInfoes_[i].size.y * 0.5f
						)
					{
						// The first match wins. Entries are in insertion order: the essence text,
						// then the ability names, then the essence icon, equipment essence icons
						// and resistance icons.
						manualItemID_ = atariInfoes_[i].itemID;
						// The x ratio is 0 and the y ratio is 0.05, so with a panel height of 1040
						// the reported position is 52 above the touch.
						manualPos_.x = touchPos.x + baseDispSize_.x * MANUAL_DISP_OFS_RATIO_X;
						manualPos_.y = touchPos.y + baseDispSize_.y * MANUAL_DISP_OFS_RATIO_Y;
						manualPos_.z = 0.0f;
						break;
					}
				}
			}
		}
		
		// 表示に適した位置の取得
		private Vector3 GetSuitableDispPos()
		{
			// Centres the panel vertically between the tab and the navigation bar. For example, a
			// tab height of 100 and a bar height of 140 give y = (100 - 140) * 0.5 = -20.
			Vector2 navibarSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 tabSize = HomeTab.GetSuitableDispSize();
			
			Vector3 pos = new Vector3();
			pos.x = 0 + 0;
			pos.y = ( tabSize.y - navibarSize.y ) * 0.5f;
			pos.z = WIN_POS_Z;
			
			return pos;
		}
		
		// 表示に適したサイズの取得
		private Vector2 GetSuitableDispSize()
		{
			// ナビバー
			Vector2 navibarSize = HomeNaviBar.GetSuitableDispSize();
			// タブ
			Vector2 tabSize = HomeTab.GetSuitableDispSize();
			
			// シミュレーション結果
			Vector2 size = new Vector2();
			Vector2 res = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();
			// Full logical width, and logical height minus both bars. For example, resolution
			// 1080x1920 with ratio 1.5 gives 720 wide and 1280 - (140 + 100) = 1040 high.
			size.x = (float)res.x / resRatio;
			size.y = (float)res.y / resRatio - ( navibarSize.y + tabSize.y );

			return size;
		}
		
		// 装備ボタンの表示に適した位置の取得
		private Vector3 GetEquipButtonSuitableDispPos( BTN_ID id )
		{
			Vector2 tabSize = HomeTab.GetSuitableDispSize();
			Vector2 btnDispSize = GetEquipButtonSuitableDispSize( id );
			
			Vector3 pos = new Vector3();
			Vector2 res = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();

			// The button spans from head.x past the left end of a 0.7-wide band to the band's
			// right end. With logical width 720 and head width 126: size 378, centre x = -252 +
			// 126 + 189 = 63, spanning -126 to 252.
			pos.x = -((float)res.x * 0.35f / resRatio - 0) + equipSectionHeadSize_.x + btnDispSize.x * 0.5f;
			// Rows are spaced 2.625 button heights apart, the same multiple of the pitch that the
			// text uses between equipment sections. With a button height of 54.17, each following
			// id sits about 142.2 lower.
			pos.y = -400 +  (tabSize.y + btnDispSize.y * (7.8f - (float)id * 2.625f));
			// The 0.6 factor puts buttons between the icons at 0.5 and the text at 0.7.
			pos.z = baseDispPos_.z + dispRangeZ_ * 0.6f;
			
			return pos;
		}
		
		// 装備ボタンの表示に適したサイズの取得
		private Vector2 GetEquipButtonSuitableDispSize( BTN_ID id )
		{
			// シミュレーション結果
			Vector2 size = new Vector2();
			Vector2 res = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();
			// equipSectionHeadSize_ is set by the previous text rebuild; until a rebuild with a
			// player it is zero and the button spans the whole 0.7 band.
			size.x = ((float)res.x * 0.7f / resRatio) - equipSectionHeadSize_.x;
			// One text row height scaled to the panel. For example, a height of 1040 gives 1040 *
			// 40 / 768 = 54.17.
			size.y = baseDispSize_.y * g_msgPitch.y / MSG_RES_SIZE_Y;

			return size;
		}

		// 基礎表示設定
		private void SetupBaseDisp()
		{
			// ウィンドウ
			UIWindowCtrl winCtrl = this.winCtrl_;
			if ( winCtrl == null )
			{
				return;
			}
			// Re-enabled and repositioned every frame so the window follows the size changes
			// computed in Update.
			winCtrl.SetEnable( true );
			winCtrl.SetDisp( isDisp_ );

			// サイズ
			winCtrl.SetPos( baseDispPos_ );
			winCtrl.SetSize( baseDispSize_ );
		}
		
		// メッセージ表示設定
		private void SetupMessageDisp()
		{
			// メッセージ
			UIMessageCtrl msgCtrl = this.msgCtrl_;
			if ( msgCtrl == null )
			{
				return;
			}
			
			// ベース情報
			float unitScale = baseDispSize_.y / MSG_RES_SIZE_Y;
			// unitScale maps the fixed 768-unit canvas height onto the panel: a height of 1040
			// gives 1.354. Text is laid out in canvas units and scaled by this factor on the
			// control.
			Vector3 dispPos = new Vector3
			(
				baseDispPos_.x + baseDispSize_.x * MSG_DISP_OFS_RATIO_X,
				baseDispPos_.y,
				baseDispPos_.z + dispRangeZ_ * 0.7f
			);
			Vector3 dispScale = new Vector3( unitScale, unitScale, 1.0f );
			// Canvas width minus the left and right margins (0.15 each), in canvas units; the
			// height is always 768. For 720x1040 the width is 504 / 1.354 = 372.2.
			Vector2 rezoSize = new Vector2
			(
				( baseDispSize_.x - baseDispSize_.x * ( MSG_DISP_MARGIN_RATIO_LX + MSG_DISP_MARGIN_RATIO_RX ) ) / unitScale,
				baseDispSize_.y / unitScale
			);
			
			// フレンド度
			FriendshipLevel friendshipLevel = FriendshipLevel.None;
			PlayerData mine = PlayerMng.GetInstance().MyPlayer;
			// The friendship level comes from the local player's table, keyed by the shown
			// player's ID; None when either player is missing or there is no entry.
			if ( player_ != null && mine != null && mine.FriendshipLevels.ContainsKey( player_.PlayerID ) )
			{
				friendshipLevel = mine.FriendshipLevels[player_.PlayerID];
			}
			
			// 相棒情報
			string bestFriendName = null;
			if ( player_ != null && !string.IsNullOrEmpty( player_.BestFriendID ) )
			{
				// A best friend ID that cannot be resolved leaves the name null, and the text then
				// shows the "none" label.
				PlayerData bestFriend = PlayerMng.GetInstance().SearchPlayerByPlayerID( player_.BestFriendID, string.Empty );
				if ( bestFriend != null )
				{
					bestFriendName = bestFriend.Name;
				}
			}
			
			// 総戦闘力更新
			if ( player_ != null )
			{
				// Totals are recomputed before the change check so stat changes trigger a redraw.
				// The check that follows redraws when the player reference, friendship level, best
				// friend name, total or friendship power, the Refresh flag or the canvas size
				// differs from the snapshot; && binds tighter than ||, so each player-dependent
				// clause applies only when player_ is non-null.
				player_.SetupTotalBattlePower();
			}
			
			// リフレッシュチェック
			if	(
					player_ != null && player_ != msgPlayer_ ||
					friendshipLevel != msgFriendshipLevel_ ||
					bestFriendName != msgBestFriendName_ ||
					player_ != null && ( !player_.GetTotalBattlePower().IsEqual( msgBattlePower_ ) || !player_.GetFriendshipBattlePower().IsEqual( msgFriendshipBattlePower_ ) ) ||
					isMsgRefresh_ ||
					!rezoSize.Equals( msgCanvasSize_ )
				)
			{
				// テキスト
				StringBuilder str = new StringBuilder();
				
				// フォント
				solritor.Font font = msgCtrl.GetMessage().GetFont();
				
				// 描画リストクリア
				font.ClearDraw();
				
				// アタリ判定用のチェック用リストのクリア
				atariInfoes_.Clear();
				
				// 装備部位ヘッド表示サイズ設定
				equipSectionHeadSize_ = Vector2.zero;
				
				// サイズ差分
				Vector2 sizeDiff;
				
				// 総戦闘力
				BattlePower		totalBattlePower = new BattlePower();
				
				// 総戦闘力表示
				if ( player_ != null )
				{
					// The font draw list and the hit list were cleared just above, so everything
					// drawn and recorded below replaces the previous rebuild. With a pitch of 40
					// and 32-unit icons, marginHeight is 4.
					float marginHeight = ( g_msgPitch.y - 32 ) * 0.5f;	// アイコンの高さ

					// 基礎戦闘力
					BattlePower baseBattlePower = new BattlePower();
					// The reference value for the up/down markers: base plus friendship plus
					// equipment power, so a marker appears only when the total differs from the
					// sum of these three.
					baseBattlePower.CopyFrom( player_.GetBaseBattlePower() );
					baseBattlePower.Add( player_.GetFriendshipBattlePower() );
					baseBattlePower.Add( player_.GetEquipBattlePower() );
					
					// 総戦闘力
					totalBattlePower.CopyFrom( player_.GetTotalBattlePower() );

					// With an empty name nothing is drawn and friendshipIconHeadPos_ keeps its
					// previous value.
					if ( !string.IsNullOrEmpty( player_.Name ) )
					{
						// 名前
						str.Length = 0;
						str.Append( "<size=120>" );
						str.Append( player_.Name );
						str.Append( "</size>" );
						string str1 = str.ToString();
						
						sizeDiff = font.GetStringDrawSize( str1 );
						// Shrinks the name to fit the full canvas width, then measures it again so
						// centring uses the reduced width.
						str1 = TimelineDataHelper.GetSizeReducedString( str1, sizeDiff.x, rezoSize.x );
						sizeDiff = font.GetStringDrawSize( str1 );
						
						// The canvas origin is its centre and y grows downward, so -rezoSize.y *
						// 0.5 is the top edge; x = -width/2 centres the name.
						Vector2 posOrg = new Vector2
						(
							sizeDiff.x * -0.5f,
							rezoSize.y * -0.5f + g_msgPitch.y * 0.2f + marginHeight
						);

						// 描画
						font.DrawString( str1, posOrg, true );
						
						// Canvas-to-world conversion used throughout: world = base + canvas *
						// unitScale, with y negated. The canvas top (-384) maps to base.y + 520 at
						// unitScale 1.354, which is the panel's top edge.
						friendshipIconHeadPos_.x = baseDispPos_.x + posOrg.x * unitScale;
						friendshipIconHeadPos_.y = baseDispPos_.y + -posOrg.y * unitScale;
						friendshipIconHeadPos_.z = 0.0f;
					}

					// 職業
					str.Length = 0;
					// Preset slots 0 and 1 hold the job name and level; ParseText substitutes them
					// into the template text.
					parser_.SetPresetText( 0, TextMng.GetTextObj( "MES_Job_" + player_.Job.ToString() ).GetDispText( 0 ) );
					parser_.SetPresetText( 1, player_.GetCurrentJobLevel().ToString() );
					str.Append( parser_.ParseText( TextMng.GetTextObj( "MES_Prop_JobAndLevel" ).GetDispText( 0 ) ) );

					// 描画
					if ( str.Length > 0 )
					{
						string str1 = str.ToString();
						sizeDiff = font.GetStringDrawSize( str1 );
						// Left-column rows are limited to 0.58 of the canvas width, the part left
						// of the narrow right margin of 0.42.
						str1 = TimelineDataHelper.GetSizeReducedString( str1, sizeDiff.x, rezoSize.x * ( 1.0f - MSG_DISP_MARGIN_RATIO_NARROW_RX ) );
						font.DrawString( str1,
							new Vector2(
								rezoSize.x * -0.5f,
								rezoSize.y * -0.5f + g_msgPitch.y * 1.5f + marginHeight
							),
							true
						);
					}

					// 次のレベルまでの経験値
					if ( player_.ExpsTNLReceived )
					{
						// Drawn only while the player's ExpsTNLReceived flag is set.
						str.Length = 0;
						str.Append( "<size=75>" );
						parser_.SetPresetText( 0, player_.GetCurrentJobExpToNextLevel().ToString() );
						str.Append( parser_.ParseText( TextMng.GetTextObj( "MES_Prop_ExpToNextLevel" ).GetDispText( 0 ) ) );
						str.Append( "</size>" );

						// 描画
						if ( str.Length > 0 )
						{
							string str1 = str.ToString();
							sizeDiff = font.GetStringDrawSize( str1 );
							str1 = TimelineDataHelper.GetSizeReducedString( str1, sizeDiff.x, rezoSize.x * ( 1.0f - MSG_DISP_MARGIN_RATIO_NARROW_RX ) );
							sizeDiff = font.GetStringDrawSize( str1 );
							// Right-aligned so the text ends at x = rezoSize.x * 0.08, the right
							// edge of the 0.58-wide column that starts at -0.5.
							font.DrawString( str1,
								new Vector2(
									rezoSize.x * ( 0.5f - MSG_DISP_MARGIN_RATIO_NARROW_RX ) - sizeDiff.x,
									rezoSize.y * -0.5f + g_msgPitch.y * 2.25f + marginHeight
								),
								true
							);
						}
					}
					
					// HP
					float wHp;
					float wHpScale = 1.0f;
					str.Length = 0;
					str.Append( "<size=80>" );
					str.Append( TextMng.GetTextObj( "MES_Prop_HP" ).GetDispText( 0 ) );
					str.Append( ":<size=25> </size>" );
					// A negative current HP is shown as 0.
					str.Append( Mathf.Max( totalBattlePower.Hp, 0 ) );
					str.Append( "/" );
					// The maximum HP carries the green or red marker from
					// GetParamWithUpDownString.
					str.Append( GetParamWithUpDownString( totalBattlePower.MaxHp, baseBattlePower.MaxHp ) );
					str.Append( "</size>" );
					// ズレ補正用
					wHp = font.GetStringDrawSize( str.ToString() ).x;

					// 描画
					if ( str.Length > 0 )
					{
						string str1 = str.ToString();
						sizeDiff = font.GetStringDrawSize( str1 );
						str1 = TimelineDataHelper.GetSizeReducedString( str1, sizeDiff.x, rezoSize.x * ( 1.0f - MSG_DISP_MARGIN_RATIO_NARROW_RX ) );
						// Width is measured before reduction, and wHpScale records the reduction
						// factor, so wHp * wHpScale is the width actually drawn.
						wHpScale = TimelineDataHelper.GetSizeReduceRatio( str1, sizeDiff.x, rezoSize.x * ( 1.0f - MSG_DISP_MARGIN_RATIO_NARROW_RX ) ).x;
						font.DrawString( str1,
							new Vector2(
								rezoSize.x * -0.5f,
								rezoSize.y * -0.5f + g_msgPitch.y * 3.1f + marginHeight
							),
							true
						);
					}
					
					// フレンド度による増加HP
					str.Length = 0;
					// The friendship bonus is shown only when it is positive.
					if ( player_.GetFriendshipBattlePower().MaxHp > 0 )
					{
						str.Append( "<color=green><size=50>" );
						str.Append( "(+" );
						str.Append( player_.GetFriendshipBattlePower().MaxHp );
						str.Append( ")" );
						str.Append( "</size></color>" );
					}

					// 描画
					if ( str.Length > 0 )
					{
						string str1 = str.ToString();
						sizeDiff = font.GetStringDrawSize( str1 );
						// Right-aligned to the drawn end of the HP text and drawn 0.4 pitch lower
						// than it.
						font.DrawString( str1,
							new Vector2(
								rezoSize.x * -0.5f + wHp * wHpScale - sizeDiff.x,
								rezoSize.y * -0.5f + g_msgPitch.y * 3.5f + marginHeight
							),
							true
						);
					}

					// 物攻
					float wAttack, wDefense, wMagic, wAgility;
					float wAttackScale = 1.0f;
					float wDefenseScale = 1.0f;
					float wMagicScale = 1.0f;
					float wAgilityScale = 1.0f;
					str.Length = 0;
					str.Append( "<size=80>" );
					str.Append( TextMng.GetTextObj( "MES_Prop_Attack_S" ).GetDispText( 0 ) );
					str.Append( ":<size=25> </size>" );
					str.Append( GetParamWithUpDownString( totalBattlePower.Attack, baseBattlePower.Attack ) );
					str.Append( "</size>" );
					// ズレ補正用
					wAttack = font.GetStringDrawSize( str.ToString() ).x;

					// 描画
					if ( str.Length > 0 )
					{
						string str1 = str.ToString();
						sizeDiff = font.GetStringDrawSize( str1 );
						// The four stat rows (4.2 to 7.2 pitch) share a column at -0.48 width,
						// each limited to 0.22 of the canvas width.
						str1 = TimelineDataHelper.GetSizeReducedString( str1, sizeDiff.x, rezoSize.x * 0.22f );
						wAttackScale = TimelineDataHelper.GetSizeReduceRatio( str1, sizeDiff.x, rezoSize.x * 0.22f ).x;
						font.DrawString( str1,
							new Vector2(
								rezoSize.x * -0.48f,
								rezoSize.y * -0.5f + g_msgPitch.y * 4.2f + marginHeight
							),
							true
						);
					}

					// 防御
					str.Length = 0;
					str.Append( "<size=80>" );
					str.Append( TextMng.GetTextObj( "MES_Prop_Defense_S" ).GetDispText( 0 ) );
					str.Append( ":<size=25> </size>" );
					str.Append( GetParamWithUpDownString( totalBattlePower.Defense, baseBattlePower.Defense ) );
					str.Append( "</size>" );
					// ズレ補正用
					wDefense = font.GetStringDrawSize( str.ToString() ).x;

					// 描画
					if ( str.Length > 0 )
					{
						string str1 = str.ToString();
						sizeDiff = font.GetStringDrawSize( str1 );
						str1 = TimelineDataHelper.GetSizeReducedString( str1, sizeDiff.x, rezoSize.x * 0.22f );
						wDefenseScale = TimelineDataHelper.GetSizeReduceRatio( str1, sizeDiff.x, rezoSize.x * 0.22f ).x;
						font.DrawString( str1,
							new Vector2(
								rezoSize.x * -0.48f,
								rezoSize.y * -0.5f + g_msgPitch.y * 5.2f + marginHeight
							),
							true
						);
					}

					// 魔力
					str.Length = 0;
					str.Append( "<size=80>" );
					str.Append( TextMng.GetTextObj( "MES_Prop_Magic_S" ).GetDispText( 0 ) );
					str.Append( ":<size=25> </size>" );
					str.Append( GetParamWithUpDownString( totalBattlePower.Magic, baseBattlePower.Magic ) );
					str.Append( "</size>" );
					// ズレ補正用
					wMagic = font.GetStringDrawSize( str.ToString() ).x;

					// 描画
					if ( str.Length > 0 )
					{
						string str1 = str.ToString();
						sizeDiff = font.GetStringDrawSize( str1 );
						str1 = TimelineDataHelper.GetSizeReducedString( str1, sizeDiff.x, rezoSize.x * 0.22f );
						wMagicScale = TimelineDataHelper.GetSizeReduceRatio( str1, sizeDiff.x, rezoSize.x * 0.22f ).x;
						font.DrawString( str1,
							new Vector2(
								rezoSize.x * -0.48f,
								rezoSize.y * -0.5f + g_msgPitch.y * 6.2f + marginHeight
							),
							true
						);
					}

					// 素早さ
					str.Length = 0;
					str.Append( "<size=80>" );
					str.Append( TextMng.GetTextObj( "MES_Prop_Agility_S" ).GetDispText( 0 ) );
					str.Append( ":<size=25> </size>" );
					str.Append( GetParamWithUpDownString( totalBattlePower.Agility, baseBattlePower.Agility ) );
					str.Append( "</size>" );
					// ズレ補正用
					wAgility = font.GetStringDrawSize( str.ToString() ).x;

					// 描画
					if ( str.Length > 0 )
					{
						string str1 = str.ToString();
						sizeDiff = font.GetStringDrawSize( str1 );
						str1 = TimelineDataHelper.GetSizeReducedString( str1, sizeDiff.x, rezoSize.x * 0.22f );
						wAgilityScale = TimelineDataHelper.GetSizeReduceRatio( str1, sizeDiff.x, rezoSize.x * 0.22f ).x;
						font.DrawString( str1,
							new Vector2(
								rezoSize.x * -0.48f,
								rezoSize.y * -0.5f + g_msgPitch.y * 7.2f + marginHeight
							),
							true
						);
					}

					// フレンド度による増加攻撃力
					str.Length = 0;
					if ( player_.GetFriendshipBattlePower().Attack > 0 )
					{
						str.Append( "<color=green><size=50>" );
						str.Append( "(+" );
						str.Append( player_.GetFriendshipBattlePower().Attack );
						str.Append( ")" );
						str.Append( "</size></color>" );
					}

					// 描画
					if ( str.Length > 0 )
					{
						string str1 = str.ToString();
						sizeDiff = font.GetStringDrawSize( str1 );
						// Each stat's friendship bonus is right-aligned to that stat's drawn
						// width, 0.4 pitch below its row.
						font.DrawString( str1,
							new Vector2(
								rezoSize.x * -0.48f + wAttack * wAttackScale - sizeDiff.x,
								rezoSize.y * -0.5f + g_msgPitch.y * 4.6f + marginHeight
							),
							true
						);
					}

					// フレンド度による増加防御力
					str.Length = 0;
					if ( player_.GetFriendshipBattlePower().Defense > 0 )
					{
						str.Append( "<color=green><size=50>" );
						str.Append( "(+" );
						str.Append( player_.GetFriendshipBattlePower().Defense );
						str.Append( ")" );
						str.Append( "</size></color>" );
					}

					// 描画
					if ( str.Length > 0 )
					{
						string str1 = str.ToString();
						sizeDiff = font.GetStringDrawSize( str1 );
						font.DrawString( str1,
							new Vector2(
								rezoSize.x * -0.48f + wDefense * wDefenseScale - sizeDiff.x,
								rezoSize.y * -0.5f + g_msgPitch.y * 5.6f + marginHeight
							),
							true
						);
					}

					// フレンド度による増加魔力
					str.Length = 0;
					if ( player_.GetFriendshipBattlePower().Magic > 0 )
					{
						str.Append( "<color=green><size=50>" );
						str.Append( "(+" );
						str.Append( player_.GetFriendshipBattlePower().Magic );
						str.Append( ")" );
						str.Append( "</size></color>" );
					}

					// 描画
					if ( str.Length > 0 )
					{
						string str1 = str.ToString();
						sizeDiff = font.GetStringDrawSize( str1 );
						font.DrawString( str1,
							new Vector2(
								rezoSize.x * -0.48f + wMagic * wMagicScale - sizeDiff.x,
								rezoSize.y * -0.5f + g_msgPitch.y * 6.6f + marginHeight
							),
							true
						);
					}

					// フレンド度による増加素早さ
					str.Length = 0;
					if ( player_.GetFriendshipBattlePower().Agility > 0 )
					{
						str.Append( "<color=green><size=50>" );
						str.Append( "(+" );
						str.Append( player_.GetFriendshipBattlePower().Agility );
						str.Append( ")" );
						str.Append( "</size></color>" );
					}

					// 描画
					if ( str.Length > 0 )
					{
						string str1 = str.ToString();
						sizeDiff = font.GetStringDrawSize( str1 );
						font.DrawString( str1,
							new Vector2(
								rezoSize.x * -0.48f + wAgility * wAgilityScale - sizeDiff.x,
								rezoSize.y * -0.5f + g_msgPitch.y * 7.6f + marginHeight
							),
							true
						);
					}
					
					// 性別
					str.Length = 0;
					str.Append( "<size=80>" );
					str.Append( TextMng.GetTextObj( "MES_Prop_Gender" ).GetDispText( 0 ) );
					str.Append( ":<size=25> </size>" );
					str.Append( TextMng.GetTextObj( "MES_Gender_" + player_.Gender.ToString() ).GetDispText( 0 ) );
					str.Append( "</size>" );
					// 描画
					if ( str.Length > 0 )
					{
						string str1 = str.ToString();
						sizeDiff = font.GetStringDrawSize( str1 );
						// Gender, best friend and essence form a second column starting at -0.2 of
						// the canvas width.
						str1 = TimelineDataHelper.GetSizeReducedString( str1, sizeDiff.x, rezoSize.x * 0.27f );
						
						font.DrawString( str1,
							new Vector2(
								rezoSize.x * -0.19999999f,
								rezoSize.y * -0.5f + g_msgPitch.y * 4.2f + marginHeight
							),
							true
						);
					}
					
					// 相棒
					str.Length = 0;
					str.Append( "<size=80>" );
					str.Append( TextMng.GetTextObj( "MES_Prop_BestFriend" ).GetDispText( 0 ) );
					str.Append( ":" );
					str.Append( "</size>" );
					// 描画
					if ( str.Length > 0 )
					{
						string str1 = str.ToString();
						sizeDiff = font.GetStringDrawSize( str1 );
						str1 = TimelineDataHelper.GetSizeReducedString( str1, sizeDiff.x, rezoSize.x * 0.24f );
						
						font.DrawString( str1,
							new Vector2(
								rezoSize.x * -0.19999999f,
								rezoSize.y * -0.5f + g_msgPitch.y * 5.2f + marginHeight
							),
							true
						);
					}

					// 相棒名前
					str.Length = 0;
					str.Append( "<size=80>" );
					if ( !string.IsNullOrEmpty( bestFriendName ) )
					{
						// 相棒あり
						str.Append( bestFriendName );
					}
					else
					{
						// 相棒なし
						str.Append( TextMng.GetTextObj( "MES_Shop_Item_BestFriend_None" ).GetDispText( 0 ) );
					}
					str.Append( "</size>" );
					// 描画
					if ( str.Length > 0 )
					{
						string str1 = str.ToString();
						sizeDiff = font.GetStringDrawSize( str1 );
						str1 = TimelineDataHelper.GetSizeReducedString( str1, sizeDiff.x, rezoSize.x * 0.24f );
						sizeDiff = font.GetStringDrawSize( str1 );
						// The best friend name is right-aligned to x = 0.07 of the canvas width,
						// on a row between the label and the essence row.
						font.DrawString( str1,
							new Vector2(
								rezoSize.x * 0.06999999f + sizeDiff.x * -1.0f,
								rezoSize.y * -0.5f + g_msgPitch.y * 5.95f + marginHeight
							),
							true
						);
					}
					
					// エッセンス
					str.Length = 0;
					str.Append( "<size=80>" );
					str.Append( TextMng.GetTextObj( "MES_Essence_" + player_.GetBattleStatus().Essence.ToString() ).GetDispText( 0 ) );
					str.Append( "</size>" );
					// 描画
					if ( str.Length > 0 )
					{
						string str1 = str.ToString();
						
						Vector2 posOrg = new Vector2
						(
							rezoSize.x * -0.19999999f,
							rezoSize.y * -0.5f + g_msgPitch.y * 7.2f + marginHeight
						);

						// 32 world units converted to canvas units, leaving room for the essence
						// icon ahead of the text.
						Vector2 esssenceOfs = new Vector2( 32.0f / unitScale, 0.0f );
						
						sizeDiff = font.GetStringDrawSize( str1 );
						str1 = TimelineDataHelper.GetSizeReducedString( str1, sizeDiff.x, rezoSize.x * 0.27f - esssenceOfs.x );
						sizeDiff = font.GetStringDrawSize( str1 );
						font.DrawString( str1,
							posOrg + esssenceOfs,
							true
						);
						
						// The y anchor is moved 16 canvas units down, and SetupEssenceIconDisp
						// adds 16 world units to x, which centres the icon in the gap left by
						// esssenceOfs.
						essenceIconHeadPos_.x = baseDispPos_.x + posOrg.x * unitScale;
						essenceIconHeadPos_.y = baseDispPos_.y + -(posOrg.y + MSG_DISP_PADD) * unitScale;
						essenceIconHeadPos_.z = 0.0f;
						essenceIconRegionSize_.x = 32;
						essenceIconRegionSize_.y = 32;
						
						// アタリ判定用の情報セット
						AtariInfo atariInfo = new AtariInfo();
						// The essence text gets its own hit rectangle, centred on the drawn text
						// and converted to world units the same way as the anchors.
						atariInfo.pos.x = baseDispPos_.x + (posOrg.x + esssenceOfs.x + sizeDiff.x * 0.5f) * unitScale;
						atariInfo.pos.y = baseDispPos_.y - (posOrg.y + esssenceOfs.y + sizeDiff.y * 0.5f) * unitScale;
						atariInfo.size = sizeDiff * unitScale;
						atariInfo.itemID = "Status_Essence_" + player_.GetBattleStatus().Essence.ToString();
						// リストに格納
						atariInfoes_.Add( atariInfo );
					}
					
					// 装備見出し
					str.Length = 0;
					str.Append( TextMng.GetTextObj( "MES_Prop_Equip" ).GetDispText( 0 ) );
					
					// 描画
					if ( str.Length > 0 )
					{
						string str1 = str.ToString();
						sizeDiff = font.GetStringDrawSize( str1 );
						str1 = TimelineDataHelper.GetSizeReducedString( str1, sizeDiff.x, rezoSize.x );
						sizeDiff = font.GetStringDrawSize( str1 );
						// Measured from the bottom edge: 0.5 * 768 - 9.8 * 40 = -8 canvas units,
						// just above the centre line.
						font.DrawString( str1,
							new Vector2(
								sizeDiff.x * -0.5f,
								rezoSize.y * 0.5f + g_msgPitch.y * -9.8f
							),
							true
						);
					}
					
					// 装備部位ヘッド表示サイズ設定
					equipSectionHeadSize_.x = rezoSize.x * MODEL_DISP_OFS_RATIO_X * unitScale;
					// The head width is in world units: 372.2 * 0.25 * 1.354 = 126 for a 720x1040
					// panel, which is 0.7 * 0.25 of the panel width.
					equipSectionHeadSize_.y = 0;
					
					// 装備順
					int eqpIdx = 0;
					// Display order follows g_equipSlotOrderList, while the anchor arrays are
					// indexed by the slot value itself.
					foreach ( PlayerEquipSlot eqpSlot in g_equipSlotOrderList )
					{
						// 装備部位の名前
						str.Length = 0;
						str.Append( "<size=85>" );
						str.Append( TextMng.GetTextObj( "MES_EquipSlot_" + eqpSlot.ToString() ).GetDispText( 0 ) );
						str.Append( "</size>" );
						// 描画
						if ( str.Length > 0 )
						{
							string str1 = str.ToString();
							
							// Each slot's section starts 2.625 pitch (105 canvas units) below the
							// previous one.
							Vector2 posOrg = new Vector2
							(
								rezoSize.x * -0.5f,
								rezoSize.y * 0.5f + g_msgPitch.y * (-8.3f + 2.625f * eqpIdx + 0.1f)
							);

							sizeDiff = font.GetStringDrawSize( str1 );
							// The slot name is limited to 0.24 of the width minus 32 world units.
							str1 = TimelineDataHelper.GetSizeReducedString( str1, sizeDiff.x, rezoSize.x * 0.24f - 32.0f / unitScale );
							font.DrawString( str1,
								posOrg,
								true
							);
							
							// The icon anchor sits at -0.25 of the canvas width in world units;
							// SetupEquipEssenceIconDisp subtracts a further 16, giving base.x -
							// 142 for the example panel.
							equipEssenceIconHeadPoses_[(int)eqpSlot].x = baseDispPos_.x + rezoSize.x * -0.25f * unitScale;
							equipEssenceIconHeadPoses_[(int)eqpSlot].y = baseDispPos_.y + -(posOrg.y + MSG_DISP_PADD) * unitScale;
							equipEssenceIconHeadPoses_[(int)eqpSlot].z = 0.0f;
							equipEssenceIconRegionSizes_[(int)eqpSlot].x = 32;
							equipEssenceIconRegionSizes_[(int)eqpSlot].y = 32;
						}
						eqpIdx++;
					}

					// 装備順
					eqpIdx = 0;
					foreach ( PlayerEquipSlot eqpSlot in g_equipSlotOrderList )
					{
						// アビリティ
						int index = 0;
						// Action keys are grouped four per slot: a key k belongs to the slot whose
						// numeric value is k / 4, so keys 4 to 7 belong to slot value 1.
						foreach ( KeyValuePair<int, ActionInfo> pair in player_.GetActionStatus().ActionInfos )
						{
							int actionIndex = pair.Key;
							if ( (PlayerEquipSlot)(actionIndex / 4) != eqpSlot )
							{
								continue;
							}
							ActionInfo actionInfo = pair.Value;

							string skillID = actionInfo.SkillID;
							if ( !string.IsNullOrEmpty( skillID ) )
							{
								// アビリティの名前
								str.Length = 0;
								str.Append( "<size=75>" );
								str.Append( SkillData.GetDispName( skillID ) );
								str.Append( "</size>" );
								string str1 = str.ToString();
								sizeDiff = font.GetStringDrawSize( str1 );
								float sizeX = sizeDiff.x;
								// Half of 95% of the space right of the head column. For the
								// example, (372.2 - 93.05) * 0.95 * 0.5 = 132.6 canvas units.
								float maxSizeX = ( rezoSize.x - equipSectionHeadSize_.x / unitScale ) * 0.95f * 0.5f;
								str.Length = 0;
								if ( sizeX > maxSizeX )
								{
									str1 = TimelineDataHelper.GetSizeReducedString( str1, sizeX, maxSizeX );
								}
								str.Append( str1 );
								if ( str.Length > 0 )
								{
									// 表示位置補正
									int offPosXIdx = index % 2;
									int offPosYIdx = index / 2;
									string str2 = str.ToString();
									// Two columns per slot, with rows 0.7 pitch apart: index 3
									// gives column 1, row 1. For the example, column 0 starts at x
									// = -86.1 and column 1 at x = 53.5.
									Vector2 posOrg = new Vector2
									(
										rezoSize.x * -0.5f + equipSectionHeadSize_.x / unitScale + (rezoSize.x - equipSectionHeadSize_.x / unitScale) * (0.025f + 0.5f * offPosXIdx),
										rezoSize.y * 0.5f + g_msgPitch.y * (-7.4f + 2.625f * eqpIdx + 0.7f * offPosYIdx) + marginHeight
									);

									sizeDiff = font.GetStringDrawSize( str2 );
									font.DrawString( str2,
										posOrg,
										true
									);
									
									// アタリ判定用の情報セット
									AtariInfo atariInfo;
									atariInfo = new AtariInfo();
									// Each drawn ability name gets a hit rectangle that reports
									// its skill ID.
									atariInfo.pos.x = baseDispPos_.x + (posOrg.x + sizeDiff.x * 0.5f) * unitScale;
									atariInfo.pos.y = baseDispPos_.y - (posOrg.y + sizeDiff.y * 0.5f) * unitScale;
									atariInfo.size = sizeDiff * unitScale;
									atariInfo.itemID = skillID;
									// リストに格納
									atariInfoes_.Add( atariInfo );
								}
							}

							// The index also advances for entries with an empty skill ID, so an
							// empty action leaves a gap in the grid.
							index++;
						}
						
						// The resistance grid starts at the canvas left edge, on the slot's first
						// ability row, below the slot name.
						equipResistIconHeadPoses_[(int)eqpSlot].x = baseDispPos_.x + rezoSize.x * -0.5f * unitScale;
						equipResistIconHeadPoses_[(int)eqpSlot].y = baseDispPos_.y + -(rezoSize.y * 0.5f + g_msgPitch.y * (-7.4f + 2.625f * eqpIdx) + marginHeight) * unitScale;
						equipResistIconHeadPoses_[(int)eqpSlot].z = 0.0f;
						// The grid may use the head column's width; SetupResistanceIconDisp
						// shrinks the icons when more would not fit.
						equipResistIconRegionSizes_[(int)eqpSlot].x = rezoSize.x * MODEL_DISP_OFS_RATIO_X * unitScale;
						equipResistIconRegionSizes_[(int)eqpSlot].y = 0;

						eqpIdx++;
					}
				}
				
				// メッセージセット
				msgPlayer_ = player_;
				// The snapshot taken here is what the next frame's change check compares against;
				// the battle powers are copied, not referenced.
				msgFriendshipLevel_ = friendshipLevel;
				msgBestFriendName_ = bestFriendName;
				if ( player_ != null )
				{
					msgBattlePower_.CopyFrom( totalBattlePower );
					msgFriendshipBattlePower_.CopyFrom( player_.GetFriendshipBattlePower() );
				}
				msgCanvasSize_ = rezoSize;
				isMsgRefresh_ = false;
				// Lets the icon steps later in this Update append their rectangles to the freshly
				// cleared list.
				isIconAtariRefresh_ = true;
			}

			// メッセージ
			msgCtrl.SetEnable( true );
			// Applied every frame, whether or not a rebuild happened.
			msgCtrl.SetDisp( isDisp_ );
			msgCtrl.SetPos( dispPos );
			msgCtrl.SetScale( dispScale );
		}
		
		/// <summary>
		/// Formats a value against its reference. For example, (120, 100) gives green "120"
		/// followed by the up text in smaller, top-aligned type; (80, 100) gives red with the down
		/// text bottom-aligned; equal values give the plain number.
		/// </summary>
		private string GetParamWithUpDownString( int paramValue, int orgValue )
		{
			StringBuilder builder = new StringBuilder();
			
			if ( paramValue > orgValue )
			{
				builder.Append( "<color=green>" );
				builder.Append( paramValue );
				builder.Append( "<size=80><alignv=top>" );
				builder.Append( TextMng.GetTextObj( "MES_Prop_ParamUp" ).GetDispText( 0 ) );
				builder.Append( "</alignv></size></color>" );
			}
			else if ( paramValue < orgValue )
			{
				builder.Append( "<color=red>" );
				builder.Append( paramValue );
				builder.Append( "<size=80><alignv=bottom>" );
				builder.Append( TextMng.GetTextObj( "MES_Prop_ParamDown" ).GetDispText( 0 ) );
				builder.Append( "</alignv></size></color>" );
			}
			else
			{
				builder.Append( paramValue );
			}
			
			return builder.ToString();
		}
		
		// 装備ボタン表示設定
		private void SetupEquipButtonDisp()
		{
			// 壊れていたら何もしない
			if ( btnInfoes_ == null )
			{
				return;
			}

			// プレイヤーが存在しない場合
			if ( player_ == null )
			{
				// With no player the buttons are left exactly as the previous frame set them.
				return;
			}
			
			// テキスト
			StringBuilder str = new StringBuilder();
			
			for ( int i = 0; i < (int)BTN_ID.NUM; ++i )
			{
				// 壊れていたら何もしない
				UIWindowButtonCtrl btnCtrl = btnInfoes_[i].btnCtrl;
				UIMessageCtrl msgCtrl = btnInfoes_[i].msgCtrl;
				if ( btnCtrl == null || msgCtrl == null )
				{
					continue;
				}
				
				// 表示フラグ・操作フラグを考慮
				bool isDispCtrl = isDisp_ && btnInfoes_[i].isDisp;
				// The caption is highlighted while the button has UI focus or the caller forces
				// the pressed state.
				bool isOpeCtrl = isOperate_ && btnInfoes_[i].isOperate;

				// 押下状態の更新
				bool isPress = ( UIMng.GetInstance().GetFocusControl() == btnCtrl || btnInfoes_[i].isPress );
				
				// ボタン
				btnCtrl.SetEnable( true );
				btnCtrl.SetDisp( isDispCtrl );
				btnCtrl.SetInput( isOpeCtrl );
				if ( isEquipChangable_ )
				{
					// A pressed button uses its on-animation even in the off state; when equipment
					// cannot be changed, all three states use STTS_OFF.
					btnCtrl.SetOffAnimNo( isPress ? g_equipBtnInfoList[i].animNoOn_ : g_equipBtnInfoList[i].animNoOff_ );
					btnCtrl.SetOnAnimNo( g_equipBtnInfoList[i].animNoOn_ );
					btnCtrl.SetDisableAnimNo( g_equipBtnInfoList[i].animNoDisable_ );
				}
				else
				{
					btnCtrl.SetOffAnimNo( (int)ANIM_STTS.STTS_OFF );
					btnCtrl.SetOnAnimNo( (int)ANIM_STTS.STTS_OFF );
					btnCtrl.SetDisableAnimNo( (int)ANIM_STTS.STTS_OFF );
				}
				Vector3 btnPos = GetEquipButtonSuitableDispPos( (BTN_ID)i );
				Vector2 btnSize = GetEquipButtonSuitableDispSize( (BTN_ID)i );
				btnCtrl.SetPos( btnPos );
				btnCtrl.SetSize( btnSize );

				// メッセージ
				float msgUnitScale = btnSize.y / BTN_MSG_RES_SIZE_Y;
				// The caption uses a 40-unit canvas height, so a 54.17-high button gives a scale
				// of 1.354.
				msgCtrl.SetEnable( true );
				msgCtrl.SetDisp( isDispCtrl );
				// Starts 0.45 of the width left of centre, which with left alignment keeps the
				// caption inside the button; the depth matches the main text.
				msgCtrl.SetPos(
					new Vector3
					(
						btnPos.x + btnSize.x * -0.45f,
						btnPos.y,
						baseDispPos_.z + dispRangeZ_ * 0.7f
					)
				);
				msgCtrl.SetScale( new Vector3( msgUnitScale, msgUnitScale, 1.0f ) );
				msgCtrl.SetColor( isPress ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR );

				// 装備名
				EquipmentData eqpData = player_.GetEquip( GetButtonEquipSlot( (BTN_ID)i ) );
				if ( eqpData != null )
				{
					// フォント
					solritor.Font font = msgCtrl.GetMessage().GetFont();
					
					Vector2 sizeDiff;
					string str1 = eqpData.GetDispName();

					sizeDiff = font.GetStringDrawSize( str1 );
					float sizeX = sizeDiff.x;
					// 90% of the button width in caption units; longer names are reduced.
					float maxSizeX = (btnSize.x / msgUnitScale) * 0.9f;

					str.Length = 0;
					// サイズの縮小
					if ( sizeX > maxSizeX )
					{
						str1 = TimelineDataHelper.GetSizeReducedString( str1, sizeX, maxSizeX );
					}
					
					str.Append( str1 );
					if ( str.Length > 0 )
					{
						string w = str.ToString();
						// メッセージが同じ場合は、更新しない
						if ( w != btnInfoes_[i].msgEquipName )
						{
							// StartMessage is called only for new text, not on every frame.
							msgCtrl.StartMessage( w );
							btnInfoes_[i].msgEquipName = w;
						}
					}
				}
			}
		}

		// モデルの表示設定
		private void SetupModelDisp()
		{
			// A new PlayerData reference replaces the model; a null player keeps the last model.
			if ( player_ != null && player_ != modelPlayer_ )
			{
				if ( model_ != null )
				{
					model_.PreDestroy();
					model_ = null;
				}

				// The new model starts the Wait animation with the player's face data.
				model_ = new AvatarModel( player_, null, 0 );
				solritor.Debug.Assert( model_ != null );
				model_.SetFaceData( player_.FaceData );
				model_.StartAnim( AvatarModel.AnimType.Wait, 0 );
				
				modelPlayer_ = player_;
			}

			if ( model_ != null )
			{
				// モデルの表示位置
				Vector3 dispPos = new Vector3
				(
					baseDispPos_.x + baseDispSize_.x * MODEL_DISP_OFS_RATIO_X,
					baseDispPos_.y + baseDispSize_.y * MODEL_DISP_OFS_RATIO_Y,
					baseDispPos_.z + dispRangeZ_ * 0.2f
				);
				
				// モデルのスケール
				Vector3 dispScale = new Vector3( MODEL_DISP_SCALE, MODEL_DISP_SCALE, 1.0f );
				
				// Placed right of centre by 0.25 of the width and up by 0.08 of the height, at a
				// fixed 0.6875 scale, and updated every frame.
				model_.SetDisp( isDisp_ );
				model_.SetPos( dispPos );
				model_.SetScale( dispScale );
				
				model_.Update();
			}
		}

		// フレンド度アイコンの表示設定
		private void SetupFriendshipIconDisp()
		{
			// The friendship level is looked up again from the local player's table on every
			// frame, as in the text rebuild.
			if ( friendshipIcon_ != null )
			{
				// フレンド度
				FriendshipLevel friendshipLevel = FriendshipLevel.None;
				PlayerData mine = PlayerMng.GetInstance().MyPlayer;
				if ( player_ != null && mine != null && mine.FriendshipLevels.ContainsKey( player_.PlayerID ) )
				{
					friendshipLevel = mine.FriendshipLevels[player_.PlayerID];
				}
				
				// スプライトの設定
				friendshipIcon_.SetPos(
					new Vector3
					(
						friendshipIconHeadPos_.x + FRIEND_ICON_DISP_SIZE_X * -0.5f - FRIEND_ICON_DISP_MARGIN_X,
						friendshipIconHeadPos_.y + FRIEND_ICON_DISP_SIZE_Y * -0.5f,
						baseDispPos_.z + dispRangeZ_ * 0.4f
					)
				);
				// Placed left of the name start: a head x of 100 gives a centre at 100 - 12 - 2 =
				// 86, leaving a 2-unit gap. The 0.75 scale equals 24 / 32, the display size over
				// the resolution size.
				friendshipIcon_.SetScale( new Vector3( 0.75f, 0.75f, 1.0f ) );
				// Frame names are the FriendshipLevel names.
				friendshipIcon_.SetAnimNo( friendshipLevel.ToString() );
				friendshipIcon_.Update();
			}
		}

		// フレンド度アイコンの表示に適したスケールの取得
		private Vector3 GetFriendshipIconSuitableDispScale()
		{
			return Vector3.one;
		}
		
		// エッセンスアイコンの表示設定
		private void SetupEssenceIconDisp()
		{
			if ( essenceIcon_ != null )
			{
				// Hidden while there is no player; the sprite is updated even when hidden.
				bool isDrawCtrl = isDisp_ && IsEssenceIconValid();

				// スプライトの設定
				Vector3 iconPos = new Vector3
				(
					essenceIconHeadPos_.x + MSG_DISP_PADD,
					essenceIconHeadPos_.y,
					baseDispPos_.z + dispRangeZ_ * 0.5f
				);
				essenceIcon_.SetDisp( isDrawCtrl );
				if ( isDrawCtrl )
				{
					essenceIcon_.SetPos( iconPos );
					essenceIcon_.SetScale( new Vector3( 0.5f, 0.5f ) );
					essenceIcon_.SetAnimNo( "Essence_" + GetEssence().ToString() );
				}
				essenceIcon_.Update();
				
				// アタリ判定用の情報セット
				if ( isIconAtariRefresh_ && IsEssenceIconValid() )
				{
					// The icon's own 32x32 hit rectangle; appended only in the frame of a rebuild.
					AtariInfo atariInfo = new AtariInfo();
					atariInfo.pos.x = iconPos.x;
					atariInfo.pos.y = iconPos.y;
					atariInfo.size.x = 32;
					atariInfo.size.y = 32;
					atariInfo.itemID = "Status_Essence_" + GetEssence().ToString();
					// リストに格納
					atariInfoes_.Add( atariInfo );
				}
			}
		}
		
		// エッセンスアイコンが有効か
		private bool IsEssenceIconValid()
		{
			// The essence icon depends only on a player being set.
			if ( player_ == null )
			{
				return false;
			}
			
			return true;
		}
		
		// エッセンスの取得
		private Essence GetEssence()
		{
			if ( player_ != null )
			{
				return player_.GetBattleStatus().Essence;
			}
			
			return Essence.None;
		}

		// 装備エッセンスアイコンの表示設定
		private void SetupEquipEssenceIconDisp()
		{
			if ( equipEssenceIcons_ != null )
			{
				for ( int i = 0; i < (int)PlayerEquipSlot.NUM; ++i )
				{
					PlayerEquipSlot slot = (PlayerEquipSlot)i;
					
					if ( equipEssenceIcons_[i] != null )
					{
						// Shown only for equipment whose ID is valid.
						bool isDrawCtrl = isDisp_ && IsEquipEssenceIconValid( slot );
						
						// Centred 16 world units left of the anchor written in the text rebuild.
						Vector3 iconPos = new Vector3
						(
							equipEssenceIconHeadPoses_[i].x + EQUIP_ESSENCE_ICON_DISP_SIZE_X * -0.5f,
							equipEssenceIconHeadPoses_[i].y,
							baseDispPos_.z + dispRangeZ_ * 0.5f
						);
						
						equipEssenceIcons_[i].SetDisp( isDrawCtrl );
						
						// スプライトの設定
						if ( isDrawCtrl )
						{
							equipEssenceIcons_[i].SetPos( iconPos );
							equipEssenceIcons_[i].SetScale( new Vector3( 0.5f, 0.5f, 1.0f ) );
							equipEssenceIcons_[i].SetAnimNo( "Essence_" + GetEquipEssence( slot ).ToString() );
						}
						equipEssenceIcons_[i].Update();
						
						// アタリ判定用の情報セット
						if ( isIconAtariRefresh_ && IsEquipEssenceIconValid( slot ) )
						{
							// Reports the same item ID format as the player's essence, but with
							// the equipment's essence.
							AtariInfo atariInfo = new AtariInfo();
							atariInfo.pos.x = iconPos.x;
							atariInfo.pos.y = iconPos.y;
							atariInfo.size.x = 32;
							atariInfo.size.y = 32;
							atariInfo.itemID = "Status_Essence_" + GetEquipEssence( slot ).ToString();
							// リストに格納
							atariInfoes_.Add( atariInfo );
						}
					}
				}
			}
		}
		
		// 装備エッセンスアイコンが有効か
		private bool IsEquipEssenceIconValid( PlayerEquipSlot slot )
		{
			// プレイヤーが存在しない場合
			if ( player_ != null )
			{
				EquipmentData eqpData = player_.GetEquip( slot );
				// Requires both equipment in the slot and a valid ID.
				if ( eqpData != null && eqpData.IsValidID() )
				{
					return true;
				}
			}

			return false;
		}

		// 装備エッセンスの取得
		private Essence GetEquipEssence( PlayerEquipSlot slot )
		{
			// プレイヤーが存在しない場合
			if ( player_ != null )
			{
				// Returns None when there is no player or no equipment in the slot.
				EquipmentData eqpData = player_.GetEquip( slot );
				if ( eqpData != null )
				{
					return eqpData.Essence;
				}
			}
			
			return Essence.None;
		}

		// 装備抵抗アイコンの表示設定
		private void SetupResistanceIconDisp()
		{
			if ( equipResistIcons_ != null )
			{
				for ( int i = 0; i < (int)PlayerEquipSlot.NUM; ++i )
				{
					PlayerEquipSlot slot = (PlayerEquipSlot)i;
					
					if ( equipResistIcons_[i] != null )
					{
						// Sprites beyond the resistance count stay allocated but hidden.
						int num = GetEquipResistanceNum( slot );
						float unitScale = 1.0f;
						if	(
								num > 0 &&
								equipResistIconRegionSizes_[i].x > 0.0f &&
								EQUIP_RESIST_ICON_DISP_SIZE_X * (float)num > equipResistIconRegionSizes_[i].x
							)
						{
							// Shrinks the icons to fit the head width when needed. With a width of
							// 126 and 5 resistances, 160 > 126 gives a scale of 0.7875, making
							// each icon 25.2 wide.
							unitScale = equipResistIconRegionSizes_[i].x / (EQUIP_RESIST_ICON_DISP_SIZE_X * (float)num);
						}
						
						for ( int j = 0; j < EquipmentData.DATA_MAX_RESISTANCE; ++j )
						{
							if ( equipResistIcons_[i][j] != null )
							{
								bool isDrawCtrl = isDisp_ && IsEquipResistanceIconValid( slot, j );
								
								// Four icons per row: j = 5 goes to column 1 of row 1.
								int posOffX = j % 4;
								int posOffY = j / 4;
								
								Vector3 iconPos = new Vector3
								(
									equipResistIconHeadPoses_[i].x + EQUIP_RESIST_ICON_DISP_SIZE_X * (0.5f + 1.0f * posOffX) * unitScale,
									equipResistIconHeadPoses_[i].y + EQUIP_RESIST_ICON_DISP_SIZE_X * (-0.5f + -1.0f * posOffY) * unitScale,
									baseDispPos_.z + dispRangeZ_ * 0.5f
								);
								
								equipResistIcons_[i][j].SetDisp( isDrawCtrl );
								
								// スプライトの設定
								if ( isDrawCtrl )
								{
									equipResistIcons_[i][j].SetPos( iconPos );
									equipResistIcons_[i][j].SetScale( new Vector3( 0.5f * unitScale, 0.5f * unitScale, 1.0f ) );
									equipResistIcons_[i][j].SetAnimNo( "ResistUp_" + GetEquipResistanceElement( slot, j ).ToString() );
								}
								equipResistIcons_[i][j].Update();
								
								// アタリ判定用の情報セット
								if ( isIconAtariRefresh_ && IsEquipResistanceIconValid( slot, j ) )
								{
									AtariInfo atariInfo = new AtariInfo();
									atariInfo.pos.x = iconPos.x;
									atariInfo.pos.y = iconPos.y;
									atariInfo.size.x = EQUIP_RESIST_ICON_DISP_SIZE_X * unitScale;
									atariInfo.size.y = EQUIP_RESIST_ICON_DISP_SIZE_Y * unitScale;
									atariInfo.itemID = "Status_ResistUp_" + GetEquipResistanceElement( slot, j ).ToString();
									// リストに格納
									atariInfoes_.Add( atariInfo );
								}
							}
						}
					}
				}
			}
		}
		
		// 装備抵抗アイコンが有効か
		private bool IsEquipResistanceIconValid( PlayerEquipSlot slot, int index )
		{
			// Valid only below the equipment's resistance count, which is 0 without a player or
			// equipment.
			return index >= 0 && index < GetEquipResistanceNum( slot );
		}
		
		// 装備抵抗属性の取得
		private SkillElement GetEquipResistanceElement( PlayerEquipSlot slot, int index )
		{
			// プレイヤーが存在しない場合
			if ( player_ != null )
			{
				EquipmentData eqpData = player_.GetEquip( slot );
				// Returns None for out-of-range indices as well as for a missing player or
				// equipment.
				if ( eqpData != null && index >= 0 && index < eqpData.Resistances.Count )
				{
					return eqpData.Resistances[index];
				}
			}
			
			return SkillElement.None;
		}

		// 装備抵抗の数の取得
		private int GetEquipResistanceNum( PlayerEquipSlot slot )
		{
			// プレイヤーが存在しない場合
			if ( player_ != null )
			{
				EquipmentData eqpData = player_.GetEquip( slot );
				if ( eqpData != null )
				{
					// The count of the equipment's Resistances list; the display is further
					// limited to DATA_MAX_RESISTANCE sprites.
					return eqpData.Resistances.Count;
				}
			}
			
			return 0;
		}
		
		// テキスト補助情報の作成
		private void CreateTagParser()
		{
			// One parser per instance, used during text rebuilds for the job and experience
			// templates.
			parser_ = new TextTagParser();
			solritor.Debug.Assert( parser_ != null );
		}
		
		// テキスト補助情報の破棄
		private void DestroyTagParser()
		{
			if ( parser_ != null )
			{
				// PreDestroy is called on the parser before the reference is dropped.
				parser_.PreDestroy();
				parser_ = null;
			}
		}
	}
}
