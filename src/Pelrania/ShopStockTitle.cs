namespace Pelrania
{
	using UnityEngine;


	/// <summary>
	/// The title row of a stock list: a list bar as a button that folds or unfolds the rows under
	/// it, with the title text on the left and, by mode, a count on the right. Like ShopStockItem,
	/// the text is redrawn only when what the mode prints or the canvas has changed.
	/// </summary>
	public class ShopStockTitle : ShopPartsBase
	{
		public enum Mode : int
		{
			Normal,			// 名前と個数.
			Item,			// アイテム分類と個数.
			NoNumber,		// 名前のみ.
			Limited,		// 名前と個数/上限.
		}

		private const float BASE_DISP_SIZE_Y = 40.0f;
		private const float MSG_RES_SIZE_Y = 32.0f;
		private const float MSG_DISP_SIZE_RATIO_Y = 0.6f;
		private const float MSG_DISP_MARGIN_RATIO_X = 0.05f;
		// Frames (at 60 per second) the text takes to slide in after StartMessageEnter.
		private const float MSG_ENTER_TIME = 30.0f;

		private static UIWindowButtonBuildInfo[] g_winInfoList = new UIWindowButtonBuildInfo[]
		{
			new UIWindowButtonBuildInfo( "WinSSTB", Vector3.zero, Vector2.zero, GameConst.CommonListBarUvs, false, 0, 0, 0, "common/button_01", string.Empty )
		};

		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
		{
			new UIMessageBuildInfo( "MsgSSTB", Vector3.zero, Vector2.one, null )
		};

		private bool isRefresh_;
		private Mode mode_;
		private string itemName_;
		private string itemCateg_;
		private string itemSubCateg_;
		private int itemNum_;
		private int itemMax_;
		private bool isFold_;
		private bool isFoldable_;
		private float enterCount_;

		private string msgText_;
		private string msgSubText_;
		private Vector2 msgCanvasSize_;

		private string winModifiedName_;
		private UIWindowButtonCtrl winCtrl_;
		private UIMessageCtrl msgCtrl_;

		private Vector3 baseDispPos_;
		private Vector2 baseDispSize_;
		private float dispRangeZ_;

		private static int totalIndex_ = 0;

		/// <summary>
		/// index is the title's place in its list; the controls are named by a static counter, so
		/// several lists can exist at once. A share title lends its bar as the share source.
		/// </summary>
		public ShopStockTitle( int index, GameObject parentObj, ShopStockTitle shareTitle )
		{
			Init( parentObj, shareTitle );
		}

		public void PreDestroy()
		{
			Term();
		}

		public void Update()
		{
			ProcEnter();
			SetupBaseDisp();
			SetupMessageDisp();
		}

		public void SetUIEnable( bool isUIEnable )
		{
			if( winCtrl_ != null ) { winCtrl_.SetEnable( isUIEnable ); }
			if( msgCtrl_ != null ) { msgCtrl_.SetEnable( isUIEnable ); }
		}

		public override void SetDisp( bool isDisp )
		{
			SetDisp( isDisp, false );
		}

		public override void SetDisp( bool isDisp, bool isImmediately )
		{
			isDisp_ = isDisp;
			if( winCtrl_ != null ) { winCtrl_.SetDisp( isDisp_, isImmediately ); }
			if( msgCtrl_ != null ) { msgCtrl_.SetDisp( isDisp_, isImmediately ); }
		}

		public void SetRefresh( bool isRefresh ) { isRefresh_ = isRefresh; }

		public void SetMode( Mode mode ) { mode_ = mode; }

		public void SetItemName( string itemName ) { itemName_ = itemName; }

		public void SetItemCategory( string itemCateg ) { itemCateg_ = itemCateg; }

		public void SetItemSubCategory( string itemSubCateg ) { itemSubCateg_ = itemSubCateg; }

		public void SetItemNum( int itemNum ) { itemNum_ = itemNum; }

		public void SetItemMax( int itemMax ) { itemMax_ = itemMax; }

		public bool IsFold() { return isFold_; }

		public void SetFold( bool isFold ) { isFold_ = isFold; }

		public bool IsFoldable() { return isFoldable_; }

		/// <summary>
		/// A title that cannot fold also opens again, so its rows never stay hidden.
		/// </summary>
		public void SetFoldable( bool isFoldable )
		{
			isFoldable_ = isFoldable;
			if( !isFoldable_ ) { isFold_ = false; }
		}

		public void SetDispPos( Vector3 dispPos ) { baseDispPos_ = dispPos; }

		public void SetDispSize( Vector2 dispSize ) { baseDispSize_ = dispSize; }

		public void SetDispRangeZ( float dispRangeZ ) { dispRangeZ_ = dispRangeZ; }

		public void ResetButton()
		{
			if( winCtrl_ != null ) { winCtrl_.Reset(); }
		}

		public bool IsButtonOperating()
		{
			return ( winCtrl_ != null ) && winCtrl_.IsOperating();
		}

		public bool IsButtonDecide()
		{
			return ( winCtrl_ != null ) && winCtrl_.IsDecide();
		}

		/// <summary>
		/// Restarts the text's slide-in from the left edge; it advances only while shown.
		/// </summary>
		public void StartMessageEnter()
		{
			enterCount_ = 0.0f;
		}

		/// <summary>
		/// Full screen width by a 40-unit bar scaled for resolution, DPI and screen inches.
		/// </summary>
		public static Vector2 GetSuitableDispSize()
		{
			Vector2 dispSize;
			float resRatio = GameConst.GetResolutionRatio();
			dispSize.x = GameConst.GetResolution().x / resRatio;
			dispSize.y = BASE_DISP_SIZE_Y / resRatio * GameConst.GetDpiRatio() * GameConst.scaleByScreenInch;
			return dispSize;
		}

		private void Init( GameObject parentObj, ShopStockTitle shareTitle )
		{
			int totalIndex = totalIndex_++;

			isDisp_ = false;
			isRefresh_ = false;
			mode_ = Mode.Normal;
			itemName_ = string.Empty;
			itemCateg_ = string.Empty;
			itemSubCateg_ = string.Empty;
			itemNum_ = 0;
			itemMax_ = 0;
			isFold_ = false;
			isFoldable_ = true;
			enterCount_ = MSG_ENTER_TIME;
			msgText_ = null;
			msgSubText_ = null;
			msgCanvasSize_ = Vector2.zero;
			baseDispPos_ = Vector3.zero;
			baseDispSize_ = Vector2.zero;
			dispRangeZ_ = 0;

			UIWindowButtonBuildInfo winInfo = g_winInfoList[ 0 ].Clone();
			winModifiedName_ = winInfo.name_ + "_" + totalIndex;
			winInfo.name_ = winModifiedName_;
			if( shareTitle != null )
			{
				winInfo.shareName_ = shareTitle.winModifiedName_;
			}
			UIMng.GetInstance().AddWindowButton( winInfo );
			winCtrl_ = (UIWindowButtonCtrl)UIMng.GetInstance().SearchControlByName( winInfo.name_ );

			UIMessageBuildInfo msgInfo = g_msgInfoList[ 0 ].Clone();
			msgInfo.name_ = msgInfo.name_ + "_" + totalIndex;
			UIMng.GetInstance().AddMessage( msgInfo );
			msgCtrl_ = (UIMessageCtrl)UIMng.GetInstance().SearchControlByName( msgInfo.name_ );
			if( msgCtrl_ != null )
			{
				msgCtrl_.SetColor( GameConst.HOME_MSG_COLOR );
			}

			if( parentObj != null )
			{
				if( winCtrl_ != null ) { winCtrl_.SetParentGameObject( parentObj ); }
				if( msgCtrl_ != null ) { msgCtrl_.SetParentGameObject( parentObj ); }
			}
		}

		private void Term()
		{
			if( msgCtrl_ != null )
			{
				msgCtrl_.SetParentGameObject( null );
				UIMng.GetInstance().DeleteControl( msgCtrl_ );
				msgCtrl_ = null;
			}
			if( winCtrl_ != null )
			{
				winCtrl_.SetParentGameObject( null );
				UIMng.GetInstance().DeleteControl( winCtrl_ );
				winCtrl_ = null;
			}
		}

		private void ProcEnter()
		{
			if( isDisp_ && enterCount_ < MSG_ENTER_TIME )
			{
				enterCount_ = Mathf.Min( enterCount_ + 60.0f * Time.deltaTime, MSG_ENTER_TIME );
			}
		}

		private void SetupBaseDisp()
		{
			if( winCtrl_ == null )
			{
				return;
			}
			winCtrl_.SetEnable( true );
			winCtrl_.SetDisp( isDisp_ );
			winCtrl_.SetInput( isOperate_ );
			winCtrl_.SetPos( baseDispPos_ );
			winCtrl_.SetSize( baseDispSize_ );
			winCtrl_.SetColor( GetBaseColor() );
		}

		/// <summary>
		/// The title text: a fold mark when foldable, then the name (Item mode: the category
		/// text, or the subcategory text when it differs from the category). The count: Normal
		/// and Item the number, Limited "number/maximum", NoNumber none.
		/// </summary>
		private void SetupMessageDisp()
		{
			if( msgCtrl_ == null )
			{
				return;
			}

			float msgScale = baseDispSize_.y * MSG_DISP_SIZE_RATIO_Y / MSG_RES_SIZE_Y;
			if( msgScale <= 0.0f )
			{
				msgScale = 1.0f;
			}
			Vector2 canvasSize = new Vector2( baseDispSize_.x * ( 1.0f - MSG_DISP_MARGIN_RATIO_X * 2.0f ) / msgScale, MSG_RES_SIZE_Y );

			string name = itemName_;
			if( mode_ == Mode.Item )
			{
				name = ( string.IsNullOrEmpty( itemSubCateg_ ) || itemSubCateg_ == itemCateg_ ) ?
					TextMng.GetTextObj( "MES_ItemCategory_" + itemCateg_ ).GetDispText( 0 ) :
					TextMng.GetTextObj( "MES_ItemSubCategory_" + itemSubCateg_ ).GetDispText( 0 );
			}
			string text = ( isFoldable_ ? ( isFold_ ? "▲ " : "▼ " ) : string.Empty ) + name;
			string subText = string.Empty;
			if( mode_ == Mode.Normal || mode_ == Mode.Item )
			{
				subText = itemNum_.ToString();
			}
			else if( mode_ == Mode.Limited )
			{
				subText = itemNum_ + "/" + itemMax_;
			}

			if( isRefresh_ || text != msgText_ || subText != msgSubText_ || !canvasSize.Equals( msgCanvasSize_ ) )
			{
				solritor.Font font = msgCtrl_.GetMessage().GetFont();
				font.ClearDraw();
				float subWidth = 0.0f;
				if( !string.IsNullOrEmpty( subText ) )
				{
					Vector2 size = font.GetStringDrawSize( subText );
					subWidth = size.x;
					// The count is right-aligned at the canvas's right edge.
					font.DrawString( subText, new Vector2( canvasSize.x * 0.5f - size.x, size.y * -0.5f ), true );
				}
				if( !string.IsNullOrEmpty( text ) )
				{
					// The text is left-aligned and shortened to leave room for the count.
					float limit = canvasSize.x - ( subWidth > 0.0f ? subWidth + MSG_RES_SIZE_Y : 0.0f );
					Vector2 size = font.GetStringDrawSize( text );
					string str = TimelineDataHelper.GetSizeReducedString( text, size.x, limit );
					size = font.GetStringDrawSize( str );
					font.DrawString( str, new Vector2( canvasSize.x * -0.5f, size.y * -0.5f ), true );
				}
				msgText_ = text;
				msgSubText_ = subText;
				msgCanvasSize_ = canvasSize;
			}
			isRefresh_ = false;

			// While entering, the text starts one bar width to the left and eases in along a
			// quarter sine.
			float enterOfs = 1.0f - Mathf.Sin( Mathf.PI * 0.5f * enterCount_ / MSG_ENTER_TIME );
			msgCtrl_.SetEnable( true );
			msgCtrl_.SetDisp( isDisp_ );
			msgCtrl_.SetPos( new Vector3( baseDispPos_.x - baseDispSize_.x * enterOfs, baseDispPos_.y, baseDispPos_.z + dispRangeZ_ * 0.6f ) );
			msgCtrl_.SetScale( new Vector3( msgScale, msgScale, 1.0f ) );
			msgCtrl_.SetVertexColor( GetBaseColor() );
		}
	}
}
