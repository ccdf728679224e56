/*
 * Init builds a banner bar, a player icon and two tab buttons with labels from static build infos.
 * Update then lays them out again every frame from the current screen size, so the only state kept
 * between frames is the counts, the press flags and the last drawn labels. All positions come from
 * GetSuitableDispPos and GetSuitableDispSize: the icon sits at the bar's left end, the tabs are
 * right-aligned, and each label is centred on its tab. The scene passes counts in through the
 * Set*Num methods and reads taps with IsButtonDecide and IsIconButtonDecide. A label is redrawn
 * into its font only when its text or draw area changes.
 */
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// フォローバナー
	/// The band under the navigation bar of the follow screen: a list bar holding the player's
	/// icon (a button that opens the player's snapshot) and two tab buttons, the followed
	/// players with their count (and the slot count when known) and the followers with theirs.
	/// </summary>
	public class FollowBanner : ShopPartsBase
	{
		/// <summary>
		/// The values index btnInfoes_, g_infoList and g_msgInfoList, and NUM is the length of all
		/// three.
		/// </summary>
		public enum BTN_ID
		{
			FOLLOW = 0,
			FOLLOWER,
			NUM,
		}

		/// <summary>
		/// Per-tab state: the controls found by name in Init, the press flag set by the scene, and
		/// the text and draw size last drawn, which SetupButtonDisp compares to skip redrawing.
		/// </summary>
		private struct BtnInfo
		{
			public bool isPress;
			public UIWindowButtonCtrl btnCtrl;
			public UIMessageCtrl msgCtrl;
			public string msgText;
			public Vector2 msgDrawSize;

			public BtnInfo( bool _isPress )
			{
				isPress     = _isPress;
				btnCtrl     = null;
				msgCtrl     = null;
				// A null msgText differs from any non-null label text, so the first
				// SetupButtonDisp always draws the label.
				msgText     = null;
				msgDrawSize = Vector2.zero;
			}
		}

		private const float BNR_POS_Z = -17.14f;
		private const float BTN_POS_Z = -17.16f;
		private const float MSG_POS_Z = -17.18f;
		private const float ICON_POS_Z = -17.17f;
		private const float BASE_DISP_SIZE_Y = 96.0f;
		/// <summary>
		/// These ratios are taken of the bar height, except BTN_DISP_RATIO_X, which is a share of
		/// the bar width. MSG_RES_SIZE_Y is the label height that maps to scale 1.
		/// </summary>
		private const float DISP_RATIO_MAX_X = 0.2f;
		private const float ICON_DISP_OFS_RATIO_X = 0.55f;
		private const float ICON_DISP_SIZE_RATIO = 0.75f;
		private const float BTN_DISP_RATIO_X = 0.36f;
		private const float BTN_DISP_SIZE_RATIO_Y = 0.6f;
		private const float MSG_RES_SIZE_Y = 64.0f;

		/// <summary>
		/// Init registers this and the lists below with UIMng under these fixed names, then finds
		/// the controls again by name.
		/// </summary>
		private static UIWindowButtonBuildInfo g_bnrInfo =
			new UIWindowButtonBuildInfo( "WinFolBBnr", Vector3.zero, Vector2.zero, GameConst.CommonListBarUvs, false, 0, 0, 0, "common/button_01", string.Empty );
		/// <summary>
		/// The tab build infos are in BTN_ID order; SetupButtonDisp takes their animNoOn_ and
		/// animNoOff_ to choose each tab's look.
		/// </summary>
		private static UIWindowButtonBuildInfo[] g_infoList = new UIWindowButtonBuildInfo[ ( int )BTN_ID.NUM ]
		{
			new UIWindowButtonBuildInfo( "WinFolBFol", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", string.Empty ),
			new UIWindowButtonBuildInfo( "WinFolBFlr", Vector3.zero, Vector2.zero, GameConst.CommonAffirmativeButtonUvs, true, 0, 1, 2, "common/button_01", "WinFolBFol" ),
		};
		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[ ( int )BTN_ID.NUM ]
		{
			new UIMessageBuildInfo( "MsgFolBFol", Vector3.zero, Vector2.one, null ),
			new UIMessageBuildInfo( "MsgFolBFlr", Vector3.zero, Vector2.one, null ),
		};

		private int followNum_;
		private int followerNum_;
		/// <summary>
		/// 0 means the slot count is unknown, and the FOLLOW label then omits it.
		/// </summary>
		private int followSlotNum_;
		/// <summary>
		/// Fills the label presets; a single parser is shared by both tabs.
		/// </summary>
		private TextTagParser parser_;
		private UIWindowButtonCtrl bnrCtrl_;
		private ShopStockItemIcon icon_;
		private BtnInfo[] btnInfoes_;

		public FollowBanner( GameObject parentObj )
		{
			Init( parentObj );
		}

		public void PreDestroy()
		{
			Term();
		}

		public void Update()
		{
			SetupBannerDisp();
			SetupIconDisp();
			SetupButtonDisp();
		}

		public void SetUIEnable( bool isUIEnable )
		{
			if( bnrCtrl_ != null ) { bnrCtrl_.SetEnable( isUIEnable ); }
			if( btnInfoes_ != null )
			{
				for( int i = 0 ; i < ( int )BTN_ID.NUM ; i++ )
				{
					if( btnInfoes_[ i ].btnCtrl != null ) { btnInfoes_[ i ].btnCtrl.SetEnable( isUIEnable ); }
					if( btnInfoes_[ i ].msgCtrl != null ) { btnInfoes_[ i ].msgCtrl.SetEnable( isUIEnable ); }
				}
			}
		}

		public override void SetDisp( bool isDisp )
		{
			// The one-argument form changes display gradually rather than at once.
			SetDisp( isDisp, false );
		}

		public override void SetDisp( bool isDisp, bool isImmediately )
		{
			isDisp_ = isDisp;
			if( bnrCtrl_ != null ) { bnrCtrl_.SetDisp( isDisp_, isImmediately ); }
			if( icon_ != null ) { icon_.SetDisp( isDisp_, isImmediately ); }
			if( btnInfoes_ != null )
			{
				for( int i = 0 ; i < ( int )BTN_ID.NUM ; i++ )
				{
					if( btnInfoes_[ i ].btnCtrl != null ) { btnInfoes_[ i ].btnCtrl.SetDisp( isDisp_, isImmediately ); }
					if( btnInfoes_[ i ].msgCtrl != null ) { btnInfoes_[ i ].msgCtrl.SetDisp( isDisp_, isImmediately ); }
				}
			}
		}

		public bool IsOperating()
		{
			// The icon is asked first; either tab reporting IsOperating also makes the banner
			// count as operating.
			if( icon_ != null && icon_.IsButtonOperating() )
			{
				return true;
			}
			if( btnInfoes_ != null )
			{
				for( int i = 0 ; i < ( int )BTN_ID.NUM ; i++ )
				{
					UIWindowButtonCtrl btnCtrl = btnInfoes_[ i ].btnCtrl;
					if( btnCtrl != null && btnCtrl.IsOperating() )
					{
						return true;
					}
				}
			}
			return false;
		}

		public void ResetAllButton()
		{
			if( btnInfoes_ != null )
			{
				for( int i = 0 ; i < ( int )BTN_ID.NUM ; i++ )
				{
					// Only the tabs are reset here; the icon has its own ResetIconButton.
					if( btnInfoes_[ i ].btnCtrl != null ) { btnInfoes_[ i ].btnCtrl.Reset(); }
				}
			}
		}

		/// <summary>
		/// A pressed button keeps the on look; the scene presses the tab of the list on view.
		/// </summary>
		public void SetButtonPress( BTN_ID id, bool isPress )
		{
			if( btnInfoes_ != null )
			{
				// Only the flag is stored here; the next Update turns it into the on look.
				btnInfoes_[ ( int )id ].isPress = isPress;
			}
		}

		public bool IsButtonDecide( BTN_ID id )
		{
			if( btnInfoes_ != null )
			{
				UIWindowButtonCtrl btnCtrl = btnInfoes_[ ( int )id ].btnCtrl;
				if( btnCtrl != null )
				{
					// Returns the control's decide state unchanged; clearing it is left to
					// ResetAllButton.
					return btnCtrl.IsDecide();
				}
			}
			return false;
		}

		public void SetFollowNum( int num ) { followNum_ = num; }

		public void SetFollowerNum( int num ) { followerNum_ = num; }

		/// <summary>
		/// 0 hides the slot count (another player's lists).
		/// </summary>
		public void SetFollowSlotNum( int num ) { followSlotNum_ = num; }

		public void SetPlayerData( PlayerData player )
		{
			if( icon_ != null ) { icon_.SetPlayerData( player ); }
		}

		public PlayerData GetIconButtonPlayerData()
		{
			return ( icon_ != null ) ? icon_.GetPlayerData() : null;
		}

		public bool IsIconButtonDecide()
		{
			return ( icon_ != null ) && icon_.IsButtonDecide();
		}

		public void ResetIconButton()
		{
			if( icon_ != null ) { icon_.ResetButton(); }
		}

		/// <summary>
		/// Directly under the navigation bar, full screen width.
		/// </summary>
		public static Vector3 GetSuitableDispPos()
		{
			Vector2 naviSize = HomeNaviBar.GetSuitableDispSize();
			Vector2 size = GetSuitableDispSize();
			Vector3 pos;
			pos.x = 0.0f;
			// This puts the bar's top edge against the bottom of the navigation bar. For example,
			// a half height of 568 with a navigation bar of 96 and a banner of 96 gives y = 568 -
			// (96 + 48) = 424.
			pos.y = GameConst.GetResolution().y * 0.5f / GameConst.GetResolutionRatio() - ( naviSize.y + size.y * 0.5f );
			pos.z = BNR_POS_Z;
			return pos;
		}

		/// <summary>
		/// A stock row's height (96 scaled by resolution, DPI and screen inches), capped at 20%
		/// of the width so the icon fits.
		/// </summary>
		public static Vector2 GetSuitableDispSize()
		{
			Vector2 size;
			float ratio = GameConst.GetResolutionRatio();
			size.x = GameConst.GetResolution().x / ratio;
			// For example, with ratio 1, width 640 and inch scale 1: a DPI ratio of 1 gives
			// min(96, 128) = 96, while a DPI ratio of 2 gives 192, which is capped to 128.
			size.y = BASE_DISP_SIZE_Y / ratio * GameConst.GetDpiRatio() * GameConst.scaleByScreenInch;
			size.y = Mathf.Min( size.y, size.x * DISP_RATIO_MAX_X );
			return size;
		}

		private void Init( GameObject parentObj )
		{
			// The banner starts hidden. isOperate_ starts true and drives the tab input and the
			// icon's operate state.
			isDisp_ = false;
			isOperate_ = true;
			followNum_ = 0;
			followerNum_ = 0;
			followSlotNum_ = 0;

			// The bar is added on its own and removed in Term with DeleteControl; the tabs and
			// labels are added as lists and removed as lists.
			UIMng.GetInstance().AddWindowButton( g_bnrInfo );
			bnrCtrl_ = ( UIWindowButtonCtrl )UIMng.GetInstance().SearchControlByName( g_bnrInfo.name_ );

			UIMng.GetInstance().AddWindowButtonList( g_infoList );
			UIMng.GetInstance().AddMessageList( g_msgInfoList );
			btnInfoes_ = new BtnInfo[ ( int )BTN_ID.NUM ];
			for( int i = 0 ; i < ( int )BTN_ID.NUM ; i++ )
			{
				btnInfoes_[ i ] = new BtnInfo( false );
				// A control that is not found stays null, and every later step skips it.
				btnInfoes_[ i ].btnCtrl = ( UIWindowButtonCtrl )UIMng.GetInstance().SearchControlByName( g_infoList[ i ].name_ );
				btnInfoes_[ i ].msgCtrl = ( UIMessageCtrl )UIMng.GetInstance().SearchControlByName( g_msgInfoList[ i ].name_ );
				// A parent is optional; without one the controls are left unparented.
				if( parentObj != null )
				{
					if( btnInfoes_[ i ].btnCtrl != null ) { btnInfoes_[ i ].btnCtrl.SetParentGameObject( parentObj ); }
					if( btnInfoes_[ i ].msgCtrl != null ) { btnInfoes_[ i ].msgCtrl.SetParentGameObject( parentObj ); }
				}
			}
			if( parentObj != null && bnrCtrl_ != null )
			{
				bnrCtrl_.SetParentGameObject( parentObj );
			}

			icon_ = new ShopStockItemIcon( parentObj );
			solritor.Debug.Assert( icon_ != null );
			// Makes the icon act as a button; IsIconButtonDecide depends on this.
			icon_.SetButtonUse( true );

			parser_ = new TextTagParser();
			solritor.Debug.Assert( parser_ != null );
		}

		/// <summary>
		/// The parser and icon are released first. The tab controls are then only detached from the
		/// parent; the list deletions at the end remove them.
		/// </summary>
		private void Term()
		{
			if( parser_ != null )
			{
				parser_.PreDestroy();
				parser_ = null;
			}
			if( icon_ != null )
			{
				icon_.PreDestroy();
				icon_ = null;
			}
			if( btnInfoes_ != null )
			{
				for( int i = 0 ; i < ( int )BTN_ID.NUM ; i++ )
				{
					if( btnInfoes_[ i ].msgCtrl != null ) { btnInfoes_[ i ].msgCtrl.SetParentGameObject( null ); }
					if( btnInfoes_[ i ].btnCtrl != null ) { btnInfoes_[ i ].btnCtrl.SetParentGameObject( null ); }
				}
				btnInfoes_ = null;
			}
			if( bnrCtrl_ != null )
			{
				// The bar is detached before it is deleted, just as the tabs are.
				bnrCtrl_.SetParentGameObject( null );
				UIMng.GetInstance().DeleteControl( bnrCtrl_ );
				bnrCtrl_ = null;
			}
			UIMng.GetInstance().DeleteMessageList( g_msgInfoList );
			UIMng.GetInstance().DeleteWindowButtonList( g_infoList );
		}

		private void SetupBannerDisp()
		{
			if( bnrCtrl_ == null )
			{
				return;
			}
			bnrCtrl_.SetEnable( true );
			bnrCtrl_.SetDisp( isDisp_ );
			// The bar takes no input and serves only as the backdrop.
			bnrCtrl_.SetInput( false );
			bnrCtrl_.SetPos( GetSuitableDispPos() );
			bnrCtrl_.SetSize( GetSuitableDispSize() );
		}

		private void SetupIconDisp()
		{
			if( icon_ == null )
			{
				return;
			}
			Vector3 bnrPos = GetSuitableDispPos();
			Vector2 bnrSize = GetSuitableDispSize();
			// For example, a bar 640 by 96 at x 0 has its left edge at -320. That puts the icon
			// centre at -320 + 52.8 = -267.2, with a size of 72 by 72.
			Vector3 pos = new Vector3( bnrPos.x + bnrSize.x * -0.5f + bnrSize.y * ICON_DISP_OFS_RATIO_X, bnrPos.y, ICON_POS_Z );
			Vector2 size = new Vector2( bnrSize.y * ICON_DISP_SIZE_RATIO, bnrSize.y * ICON_DISP_SIZE_RATIO );
			icon_.SetDisp( isDisp_ );
			icon_.SetOperate( isOperate_ );
			icon_.SetPos( pos );
			icon_.SetSize( size );
			// The image, the sub image and the button all share one rect.
			icon_.SetSubPos( pos );
			icon_.SetSubSize( size );
			icon_.SetButtonPos( pos );
			icon_.SetButtonSize( size );
			icon_.Update();
		}

		private Vector3 GetButtonSuitableDispPos( BTN_ID id )
		{
			Vector3 bnrPos = GetSuitableDispPos();
			Vector2 bnrSize = GetSuitableDispSize();
			Vector2 btnSize = GetButtonSuitableDispSize();
			// The two tabs sit right-aligned side by side: FOLLOW, then FOLLOWER at the right edge.
			float rightX = bnrPos.x + bnrSize.x * 0.5f - bnrSize.y * 0.25f;
			int fromRight = ( int )BTN_ID.NUM - 1 - ( int )id;
			// fromRight is 0 for FOLLOWER and 1 for FOLLOW. For example, with a bar 640 by 96,
			// rightX = 320 - 24 = 296 and the tab width is 230.4. FOLLOWER is then centred at
			// 180.8 and FOLLOW at -49.6, which is clear of the icon's right edge at -231.2.
			return new Vector3( rightX - btnSize.x * ( 0.5f + fromRight ), bnrPos.y, BTN_POS_Z );
		}

		private Vector2 GetButtonSuitableDispSize()
		{
			Vector2 bnrSize = GetSuitableDispSize();
			// For example, a bar 640 by 96 gives tabs of 230.4 by 57.6.
			return new Vector2( bnrSize.x * BTN_DISP_RATIO_X, bnrSize.y * BTN_DISP_SIZE_RATIO_Y );
		}

		private void SetupButtonDisp()
		{
			if( btnInfoes_ == null )
			{
				return;
			}
			for( int i = 0 ; i < ( int )BTN_ID.NUM ; i++ )
			{
				UIWindowButtonCtrl btnCtrl = btnInfoes_[ i ].btnCtrl;
				UIMessageCtrl msgCtrl = btnInfoes_[ i ].msgCtrl;
				if( btnCtrl == null || msgCtrl == null )
				{
					continue;
				}
				// A tab looks on while UIMng's focus is on it, or while the scene has flagged it
				// with SetButtonPress.
				bool isPress = ( UIMng.GetInstance().GetFocusControl() == btnCtrl ) || btnInfoes_[ i ].isPress;

				Vector3 pos = GetButtonSuitableDispPos( ( BTN_ID )i );
				Vector2 size = GetButtonSuitableDispSize();
				btnCtrl.SetEnable( true );
				btnCtrl.SetDisp( isDisp_ );
				btnCtrl.SetInput( isOperate_ );
				btnCtrl.SetPos( pos );
				btnCtrl.SetSize( size );
				// The off animation is replaced with the on one, so a flagged tab keeps its on
				// look even when not held.
				btnCtrl.SetOffAnimNo( isPress ? g_infoList[ i ].animNoOn_ : g_infoList[ i ].animNoOff_ );

				float scale = size.y / MSG_RES_SIZE_Y;
				// The label area is the tab minus one tab height of width, expressed at label
				// scale. For example, a 230.4 by 57.6 tab gives scale 0.9 and an area of 192 by
				// 64.
				Vector2 msgDrawSize = new Vector2( Mathf.Max( 0.0f, size.x - size.y ), size.y ) / scale;
				msgCtrl.SetEnable( true );
				msgCtrl.SetDisp( isDisp_ );
				msgCtrl.SetPos( new Vector3( pos.x, pos.y, MSG_POS_Z ) );
				msgCtrl.SetScale( new Vector3( scale, scale, 1.0f ) );
				msgCtrl.SetColor( isPress ? GameConst.HOME_MSG_COLOR_ON : GameConst.HOME_MSG_COLOR );

				// Presets: 0 the count, 1 the slot count. The slot count is shown only when known.
				string text;
				if( i == ( int )BTN_ID.FOLLOW )
				{
					parser_.SetPresetText( 0, followNum_.ToString() );
					parser_.SetPresetText( 1, followSlotNum_.ToString() );
					// For example, followNum_ 12 and followSlotNum_ 30 set the presets "12" and
					// "30" for the FollowSlot text; with a slot count of 0, the Follow text is
					// used instead.
					text = parser_.ParseText( TextMng.GetTextObj( followSlotNum_ > 0 ? "MES_Follow_Banner_FollowSlot" : "MES_Follow_Banner_Follow" ).GetDispText( 0 ) );
				}
				else
				{
					parser_.SetPresetText( 0, followerNum_.ToString() );
					text = parser_.ParseText( TextMng.GetTextObj( "MES_Follow_Banner_Follower" ).GetDispText( 0 ) );
				}

				// What was drawn earlier stays in the font, so drawing happens only when the text
				// or the area has changed.
				if( text != btnInfoes_[ i ].msgText || !msgDrawSize.Equals( btnInfoes_[ i ].msgDrawSize ) )
				{
					solritor.Font font = msgCtrl.GetMessage().GetFont();
					font.ClearDraw();
					if( !string.IsNullOrEmpty( text ) )
					{
						Vector2 strSize = font.GetStringDrawSize( text );
						// Text wider than the area is shortened and then measured again, so the
						// offset of half its size centres what is actually drawn.
						string str = TimelineDataHelper.GetSizeReducedString( text, strSize.x, msgDrawSize.x );
						strSize = font.GetStringDrawSize( str );
						font.DrawString( str, strSize * -0.5f, true );
					}
					// Stored so that later frames with the same text and area skip the redraw.
					btnInfoes_[ i ].msgText = text;
					btnInfoes_[ i ].msgDrawSize = msgDrawSize;
				}
			}
		}
	}
}
