/*
 * Builds and runs a shared shop header with three parts: a banner image, a main bar and a sub bar.
 * Each part is a window button paired with a message control. The constructor registers all six
 * controls with the UIMng singleton from the static build-info tables, then stores the controls it
 * finds in btnInfoes_, indexed by BTN_ID; PreDestroy removes those registrations. Update is meant
 * to run each frame: ProcEnter advances a slide-in animation held in dispOfsRatio_, then
 * SetupButtonDisp reapplies position, size, visibility and text to every part, redrawing a text
 * only when it or its area changes. The static size and position helpers work out the layout from
 * the game resolution, the resolution ratio and the navigation bar and tab sizes, so callers can
 * get the banner's area without an instance.
 */
using System;
using System.Text;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// ショップパーツ バナー
	/// 画面共通ショップUI
	/// </summary>
	public class ShopBanner : ShopPartsBase
	{
		//=============================================================
		// フィールド
		//=============================================================

		/*
		 * 
		 * 制御
		 * 
		 */
		//============================================

		/// <summary>
		/// 表示画面
		/// </summary>
		private SpotType spotType_;

		/// <summary>
		/// バナー表示メッセージモード
		/// </summary>
		private BannerMessageMode bannerMessageMode_;

		/// <summary>
		/// 出現動作ステップ
		/// </summary>
		private int enterStep_;

		/// <summary>
		/// 出現動作カウンタ
		/// </summary>
		private float enterCount_;

		/// <summary>
		/// 表示オフセット比率
		/// </summary>
		private float dispOfsRatio_;

		/// <summary>
		/// テキストタグ解析器
		/// </summary>
		private TextTagParser parser_;


		/*
		 * 
		 * 描画
		 * 
		 */
		//============================================
		
		/// <summary>
		/// ボタン情報リスト
		/// </summary>
		private BtnInfo[] btnInfoes_;
		

		//=============================================================
		// 定数
		//=============================================================

		/*
		 * 
		 * nested types
		 * 
		 */
		//============================================

		/// <summary>
		/// ボタン種別
		/// </summary>
		public enum BTN_ID
		{
			/// <summary>
			/// These values index btnInfoes_, g_infoList and g_msgInfoList, so their order must
			/// match those tables. Init and SetupButtonDisp also branch on the raw indices 0, 1 and
			/// 2, which stand for BANNER, MAIN_BAR and SUB_BAR.
			/// </summary>
			BANNER = 0,
			MAIN_BAR,
			SUB_BAR,

			/// <summary>
			/// Part count; it sizes btnInfoes_ and bounds every loop over the parts. Passed to the
			/// static layout helpers, it falls into their default branch and is treated like
			/// BANNER.
			/// </summary>
			NUM,
		}

		/// <summary>
		/// バナー表示メッセージ モード
		/// </summary>
		public enum BannerMessageMode
		{
			/// <summary>
			/// The member name is appended to "MES_Shop_Banner_" to form the text key drawn in the
			/// banner, e.g. Alchemy_ItemSelect looks up "MES_Shop_Banner_Alchemy_ItemSelect", so
			/// renaming a member changes the key that is looked up.
			/// </summary>
			None                                ,

			//アルケミー
			Alchemy_ItemSelect                  ,
			Alchemy_ItemQuantity                ,
			Alchemy_ItemRecipe                  ,

			//アイテム作成
			Make_ItemSelect                     ,
			Make_ItemRecipe                     ,

			//エンハンス
			Enhance_ItemSelect                  ,
			Enhance_ItemQuantity                ,
			Enhance_ItemRecipe                  ,

			//相場分析
			Decline_ItemSelect                  ,

			//アイテム合成
			Synthesis_ItemSelect                ,
			Synthesis_ItemPreview               ,

			//道具屋
			GoodsShop_ItemBuySelect           ,
			GoodsShop_ItemSellSelect           ,
			GoodsShop_ItemSellQuantity        ,

			//バザー
			Bazaar_ItemBidSelect			,
			Bazaar_ItemBidSortOrder         ,
			Bazaar_ItemBidFilter_TopMenu     ,
			Bazaar_ItemBidFilter            ,
			Bazaar_ItemOfferList			,
			Bazaar_ItemOfferSelect			,
			Bazaar_ItemOfferProperty		,

			//銀行
			Bank_GoldQuantity		        ,

			//ギルド
			Guild_QuestSelect               ,
			Church_JobSelect,
			Num
		}


		/*
		 * 
		 * Position
		 * 
		 */
		//============================================
		//バナー
		private const float BTN_POS_Z       = -10.5f;

		//メインバー
		private const float MAIN_BAR_POS_Z  = -10.52f;

		//サブバー
		private const float SUB_BAR_POS_Z   = -10.54f;

		//バナー・ボタンのメッセージ
		private const float MSG_POS_Z       = -10.56f;
		
		
		/*
		 * 
		 * Size
		 * 
		 */
		//============================================

		//基本解像度サイズ
		const float BNR_RES_SIZE_X      = 1024.0f;
		/// <summary>
		/// The banner art has a 1024:256 (4:1) base, and its display height keeps that ratio: a
		/// width of 720 gives a height of 180.
		/// </summary>
		const float BNR_RES_SIZE_Y      = 256.0f;

		//バナーの縦表示画像サイズ上限比率
		private const float BNR_DISP_RATIO_MAX_Y    = 0.2f;
		//メイン・バーの横表示画像サイズ比率
		const float MAIN_BAR_DISP_SIZE_RATIO_X      = 1.0f;
		//メイン・バーの縦表示画像サイズ
		const float MAIN_BAR_DISP_SIZE_Y            = 48;

		//サブ・バーの横表示画像サイズ比率
		const float SUB_BAR_DISP_SIZE_RATIO_X       = 0.5f;
		//サブ・バーの縦表示画像サイズ
		const float SUB_BAR_DISP_SIZE_Y             = 48;

		//バナーのメッセージの縦表示サイズ比率
		const float BNR_MSG_DISP_SIZE_RATIO_Y       = 0.1875f; //バナー表示サイズの 3/16

		//メイン・バーのメッセージの縦表示サイズ比率
		const float MAIN_BAR_MSG_DISP_SIZE_RATIO_Y  = 0.6f;
		//サブ・バーのメッセージの縦表示サイズ比率
		const float SUB_BAR_MSG_DISP_SIZE_RATIO_Y   = 0.6f;


		/*
		 * 
		 * Margin
		 * 
		 */
		//============================================

		/// <summary>
		/// バナーのメッセージ表示領域 対比マージン比率 左
		/// </summary>
		const float BNR_MSG_DISP_MARGIN_RATIO_LX    = 0.05f;

		/// <summary>
		/// バナーのメッセージ表示領域 対比マージン比率 右
		/// </summary>
		const float BNR_MSG_DISP_MARGIN_RATIO_RX    = 0.05f;

		/// <summary>
		/// バナーのメッセージ表示領域 対比マージン比率 下
		/// </summary>
		const float BNR_MSG_DISP_MARGIN_RATIO_BY    = 0.05f;


		/// <summary>
		/// メインのメッセージ表示領域 対比マージン比率 左
		/// </summary>
		const float MAIN_BAR_MSG_DISP_MARGIN_RATIO_LX   = 0.05f;

		/// <summary>
		/// メインのメッセージ表示領域 対比マージン比率 右
		/// </summary>
		const float MAIN_BAR_MSG_DISP_MARGIN_RATIO_RX   = 0.05f;


		/// <summary>
		/// サブのメッセージ表示領域 対比マージン比率 左
		/// </summary>
		const float SUB_BAR_MSG_DISP_MARGIN_RATIO_LX    = 0.1f;

		/// <summary>
		/// サブのメッセージ表示領域 対比マージン比率 右
		/// </summary>
		const float SUB_BAR_MSG_DISP_MARGIN_RATIO_RX    = 0.1f;

		/// <summary>
		/// サブのメッセージ表示領域 対比マージン比率短 左
		/// </summary>
		const float SUB_BAR_MSG_DISP_MARGIN_RATIO_SHORT_LX    = 0.075f;

		/// <summary>
		/// サブのメッセージ表示領域 対比マージン比率短 右
		/// </summary>
		const float SUB_BAR_MSG_DISP_MARGIN_RATIO_SHORT_RX    = 0.075f;


		/// <summary>
		/// サブのメッセージ表示領域 間隔
		/// </summary>
		const float SUB_BAR_MSG_DISP_PADD               = 16;
		
		
		/// <summary>
		/// メッセージUVのY方向サイズ
		/// </summary>
		private const float MSG_RES_SIZE_Y  = 32;
		
		
		//バー表示動作時間
		const int BAR_ENTER_TIME            = 30;
		
		
		//=============================================================
		// クラス
		//=============================================================		

		/// <summary>
		/// ボタン情報
		/// </summary>
		private struct BtnInfo
		{
			//========================================================
			// フィールド
			//========================================================

			//----------------------------------------------
			// パラメータ

			//表示
			public bool isDisp;
			//操作
			public bool isOperate;
			//ウィンドウボタン制御
			public UIWindowButtonCtrl btnCtrl;
			//表示メッセージ制御
			public UIMessageCtrl msgCtrl;
			//表示メッセージ
			public string msgText;
			//サブ番表示メッセージ
			public string msgSubText;
			//表示メッセージ描画サイズ
			public Vector2 msgDrawSize;


			//========================================================
			// コンストラクタ
			//========================================================

			/// <summary>
			/// BtnInfo
			/// </summary>
			/// <param name="_isDisp">表示状態</param>
			/// <param name="_isOperate">操作状態</param>
			public BtnInfo( bool _isDisp , bool _isOperate )
			{
				//----------------------------------------------
				// パラメータ

				isDisp      = _isDisp;
				// A struct constructor has to assign every field, so the controls and cached texts
				// are set to null and zero explicitly. A null msgText means the first
				// SetupButtonDisp comparison sees any non-null text as changed and draws it.
				isOperate   = _isOperate;

				//ボタン制御
				btnCtrl     = null;
				//表示メッセージ制御
				msgCtrl     = null;
				//表示メッセージ
				msgText     = null;
				//サブ番表示メッセージ
				msgSubText  = null;
				//表示メッセージ描画情報
				msgDrawSize = Vector2.zero;
			}
		}

		//=============================================================
		// 生成メソッド
		//=============================================================
			
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ShopBanner( SpotType spotType )
		{
			//初期化
			Init( spotType );
		}

		//=============================================================
		// メソッド
		//=============================================================

		/// <summary>
		/// 破棄前処理
		/// </summary>
		public void PreDestroy()
		{
			//終了処理
			Term();
		}

		/// <summary>
		/// 更新
		/// </summary>
		public void Update()
		{
			//出現ステップ処理
			ProcEnter();

			//ボタンに表示を当て込む
			SetupButtonDisp();
		}
		
		/// <summary>
		/// メニュー操作可能状況を設定する
		/// </summary>
		/// <param name="isUIEnable">操作状態</param>
		public void SetUIEnable( bool isUIEnable )
		{
			// This only toggles the enable flag. SetupButtonDisp calls SetEnable(true) every frame
			// for each part that has both controls, so a false set here is overwritten at the next
			// Update.
			if( this.btnInfoes_ != null )
			{
				for( int i = 0 ; i < ( int )BTN_ID.NUM ; i++ )
				{
					UIWindowButtonCtrl btnCtrl = this.btnInfoes_[ i ].btnCtrl;
					if( btnCtrl != null )
					{
						btnCtrl.SetEnable( isUIEnable );
					}

					UIMessageCtrl msgCtrl = this.btnInfoes_[ i ].msgCtrl;
					if( msgCtrl != null )
					{
						msgCtrl.SetEnable( isUIEnable );
					}
				}
			}
		}
		
		/// <summary>
		/// 表示設定
		/// </summary>
		/// <param name="isDisp">表示状態</param>
		public override void SetDisp( bool isDisp )
		{
			// Passes false for isImmediately.
			SetDisp( isDisp , false );
		}
		/// <summary>
		/// A part is shown only when both the whole banner (isDisp_) and that part's own isDisp
		/// flag are true. SetupButtonDisp applies the same rule every frame, but without
		/// isImmediately.
		/// </summary>
		public override void SetDisp( bool isDisp , bool isImmediately )
		{
			//表示状態の保存
			this.isDisp_ = isDisp;

			//ボタンに反映
			if( this.btnInfoes_ != null )
			{
				for( int i = 0 ; i < ( int )BTN_ID.NUM ; i++ )
				{
					//ウィンドウボタン制御
					UIWindowButtonCtrl btnCtrl = this.btnInfoes_[ i ].btnCtrl;
					if( btnCtrl != null )
					{
						btnCtrl.SetDisp( this.isDisp_ && this.btnInfoes_[ i ].isDisp , isImmediately );
					}

					//表示メッセージ制御
					UIMessageCtrl msgCtrl = this.btnInfoes_[ i ].msgCtrl;
					if( msgCtrl != null )
					{
						msgCtrl.SetDisp( this.isDisp_ && this.btnInfoes_[ i ].isDisp , isImmediately );
					}
				}
			}
		}
		
		/// <summary>
		/// 操作制御中判定を取得する
		/// </summary>
		/// <returns>操作制御中状態</returns>
		public bool IsOperating()
		{
			//ボタンの判定
			if( this.btnInfoes_ != null )
			{
				// True as soon as any part's button reports operating; message controls are not
				// checked.
				for( int i = 0 ; i < ( int )BTN_ID.NUM ; i++ )
				{
					UIWindowButtonCtrl btnCtrl = this.btnInfoes_[ i ].btnCtrl;
					if( btnCtrl != null && btnCtrl.IsOperating() )
					{
						return true;
					}
				}
			}

			//操作していなかった
			return false;
		}
		
		/// <summary>
		/// ウィンドウリセット
		/// </summary>
		public void ResetAllButton()
		{
			if( this.btnInfoes_ != null )
			{
				// Resets only the button controls; cached texts and the enter animation are left
				// as they are.
				for( int i = 0 ; i < ( int )BTN_ID.NUM ; i++ )
				{
					//ウィンドウボタン制御
					UIWindowButtonCtrl btnCtrl = this.btnInfoes_[ i ].btnCtrl;
					if( btnCtrl != null )
					{
						btnCtrl.Reset();
					}
				}
			}
		}

		/// <summary>
		/// ボタンの表示制御を行う
		/// </summary>
		/// <param name="id">ボタンのID</param>
		/// <param name="isDisp">表示状態</param>
		public void SetButtonDisp( BTN_ID id , bool isDisp )
		{
			//ボタン情報配列生成済み判定
			if( this.btnInfoes_ != null )
			{
				//表示状態の登録
				this.btnInfoes_[ ( int )id ].isDisp = isDisp;
			}
		}

		/// <summary>
		/// ボタンの操作制御を行う
		/// </summary>
		/// <param name="id">ボタンのID</param>
		/// <param name="isOperate">操作状態</param>
		public void SetButtonOperate( BTN_ID id , bool isOperate )
		{
			//ボタン情報配列生成済み判定
			if( this.btnInfoes_ != null )
			{
				//操作状態の登録
				this.btnInfoes_[ ( int )id ].isOperate = isOperate;
			}
		}

		/// <summary>
		/// ボタンの決定状態かを判定する
		/// </summary>
		/// <param name="id">ボタンのID</param>
		/// <returns>判定結果</returns>
		public bool IsButtonDecide( BTN_ID id )
		{
			//ボタン情報配列生成済み判定
			if( this.btnInfoes_ != null )
			{
				//決定状態を調べる
				UIWindowButtonCtrl btnCtrl = this.btnInfoes_[ ( int )id ].btnCtrl;
				// A decided state is cleared by SetupButtonDisp during the next Update, so callers
				// need to poll this before then.
				if( btnCtrl != null )
				{
					return btnCtrl.IsDecide();
				}
			}

			//決定状態にならなかった
			return false;
		}

		/// <summary>
		/// バナー表示メッセージ モードを設定する
		/// </summary>
		/// <param name="mode">モード</param>
		public void SetBannerMessageMode( BannerMessageMode mode )
		{
			// Takes effect at the next Update. The new name produces a different text key, so the
			// banner text differs from the cached msgText and is redrawn.
			bannerMessageMode_ = mode;
		}

		/// <summary>
		/// 出現ステータスを初期値に戻す
		/// </summary>
		public void ResetEnter()
		{
			// Restarts the slide-in: step 0 holds dispOfsRatio_ at 1 (bars fully offset) before
			// step 1 eases them back in.
			ChangeEnterStep( 0 );
			this.dispOfsRatio_ = 1.0f;
		}

		//=============================================================
		// サブメソッド
		//=============================================================

		/// <summary>
		/// 初期化
		/// </summary>
		private void Init( SpotType spotType )
		{
			//初期化
			this.isDisp_        = false;
			this.isOperate_        = true;
			// Kept so SetupButtonDisp can look up the spot's main bar text each frame.
			spotType_               = spotType;

			//バナー表示メッセージモード
			bannerMessageMode_      = BannerMessageMode.None;

			//出現ステータスの初期化
			ChangeEnterStep( 0 );
			dispOfsRatio_           = 1.0f;
			
			//----------------------------------------------
			// ボタン情報配列生成

			//ボタン情報配列生成
			this.btnInfoes_ = new BtnInfo[ ( int )BTN_ID.NUM ];

			//全部表示・操作可能で
			for( int i = 0 ; i < ( int )BTN_ID.NUM ; i++ )
			{
				// By default every part is visible and operable; callers narrow this with
				// SetButtonDisp and SetButtonOperate.
				this.btnInfoes_[ i ] = new BtnInfo( true , true );
			}

			//----------------------------------------------
			// UIパーツ生成

			//スポット定義の取得
			SpotDataHelper.SpotInfo spotInfo = SpotDataHelper.SearchSpotInfoBySpotType( spotType );

			// For each part, the button and the message are registered first and then found again
			// by their build-info name, so the names in the static tables must be unique within
			// UIMng.
			for( int i = 0 ; i < ( int )BTN_ID.NUM ; i++ )
			{
				//登録
				if( i == 0 )
				{
					//リソースパス
					UIWindowButtonBuildInfo newInfo = g_infoList[ i ].Clone();
					// The banner image path comes from the spot's shopBannerName. It is set on a
					// clone, not on the shared static g_infoList[0] entry.
					newInfo.resPath_ = "town_Common/banner/" + spotInfo.shopBannerName;
					UIMng.GetInstance().AddWindowButton( newInfo );
				}
				else
				{
					// The bars use the static build info as it is, with fixed button sprite
					// resources and UVs.
					UIMng.GetInstance().AddWindowButton( g_infoList[ i ] );
				}
				UIMng.GetInstance().AddMessage( g_msgInfoList[ i ] );

				//ボタン情報配列に保存
				UIWindowButtonCtrl btnCtrl = ( UIWindowButtonCtrl )UIMng.GetInstance().SearchControlByName( g_infoList[ i ].name_ );
				// If no control is found the slot stays null, and SetupButtonDisp then skips this
				// part entirely.
				if( btnCtrl != null )
				{
					this.btnInfoes_[ i ].btnCtrl = btnCtrl;
				}

				//表示メッセージのボタン情報配列に保存
				UIMessageCtrl msgCtrl = ( UIMessageCtrl )UIMng.GetInstance().SearchControlByName( g_msgInfoList[ i ].name_ );
				if( msgCtrl != null )
				{
					// Styling is per part: the banner and main bar get white text with a black
					// edge, left and vertically centered. The sub bar only gets a colour, because
					// its two texts are placed explicitly when drawn.
					this.btnInfoes_[ i ].msgCtrl = msgCtrl;

					//位置別の表示メッセージ設定
					if( i == 0 )
					{
						//パラメータ設定
						msgCtrl.SetColor( g_bannerMsgColor );
						msgCtrl.SetEdgeColor( g_bannerMsgEdgeColor );
						msgCtrl.SetEdge( true );

						//アライン
						msgCtrl.SetAlign( Message.AlignH.Left , Message.AlignV.Center );
					}
					else if( i == 1 )
					{
						//パラメータ設定
						msgCtrl.SetColor( g_mainBarMsgColor );
						msgCtrl.SetEdgeColor( g_mainBarMsgEdgeColor );
						msgCtrl.SetEdge( true );

						//アライン
						msgCtrl.SetAlign( Message.AlignH.Left , Message.AlignV.Center );
					}
					else if( i == 2 )
					{
						//パラメータ設定
						msgCtrl.SetColor( g_subBarMsgColor );
					}
				}
			}
			
			//テキストタグ解析器を生成
			CreateTagParser();
		}

		/// <summary>
		/// 終了処理
		/// </summary>
		private void Term()
		{
			//テキストタグ解析器を破棄
			DestroyTagParser();

			//情報リスト登録解除
			UIMng.GetInstance().DeleteMessageList( g_msgInfoList );
			// Removes registrations by the same static tables used in Init.
			UIMng.GetInstance().DeleteWindowButtonList( g_infoList );

			//ボタン情報をクリア
			if( this.btnInfoes_ != null )
			{
				// With btnInfoes_ null, every public method that checks it does nothing after
				// PreDestroy.
				this.btnInfoes_ = null;
			}
		}

		/// <summary>
		/// 出現動作
		/// </summary>
		private void ProcEnter()
		{
			// Step 0 counts Update calls, not time. The count reaches 2 on the second call, which
			// switches to step 1 and resets the counter to 0. The bars stay fully offset until
			// then.
			switch( enterStep_ )
			{
				//最初の1回
				case 0:
					//ちょっと待つ
					if( ++enterCount_ >= 2.0f )
					{
						//次のステップへ
						ChangeEnterStep( 1 );
					}
					dispOfsRatio_ = 1.0f;
					break;
					
				// Step 1 is the final step; once the counter reaches BAR_ENTER_TIME the ratio
				// stays 0 until ResetEnter.
				case 1:
					//表示中
					if( isDisp_ )
					{
						//カウンタを加算
						enterCount_ += 60.0f * Time.deltaTime;
						if( enterCount_ > BAR_ENTER_TIME )
						{
							// The clamp keeps the counter at exactly BAR_ENTER_TIME, so the check
							// below yields a ratio of 0.
							enterCount_ = BAR_ENTER_TIME;
						}
					}
					
					//表示オフセットの比率を求める
					if( enterCount_ >= BAR_ENTER_TIME )
					{
						dispOfsRatio_ = 0.0f;
					}
					else
					{
						// Ease-out curve: ratio = 1 - sin(π/2 · t/30). At t = 15 it is 1 -
						// sin(π/4) ≈ 0.29, so most of the slide happens early.
						dispOfsRatio_ = 1.0f - Mathf.Sin( ( float )Math.PI /2.0f * enterCount_ / BAR_ENTER_TIME );
					}
					break;
			}
		}

		/// <summary>
		/// 出現動作ステップ切り替え
		/// </summary>
		/// <param name="step">ステップ</param>
		private void ChangeEnterStep( int step )
		{
			// Every step change restarts the counter, which both steps rely on.
			enterStep_  = step;
			enterCount_ = 0.0f;
		}

		/// <summary>
		/// ボタンに表示を当て込む
		/// </summary>
		private void SetupButtonDisp()
		{
			if( btnInfoes_ == null )
			{
				return;
			}

			//全ボタン分
			for( int i = 0 ; i < ( int )BTN_ID.NUM ; i++ )
			{
				//制御にアクセスできない
				UIWindowButtonCtrl btnCtrl = btnInfoes_[ i ].btnCtrl;
				UIMessageCtrl msgCtrl      = btnInfoes_[ i ].msgCtrl;
				// A part missing either control is skipped entirely, including enable, visibility
				// and layout.
				if( btnCtrl == null || msgCtrl == null )
				{
					continue;
				}

				//表示状態
				bool isDisp = this.isDisp_ && this.btnInfoes_[ i ].isDisp;

				//-----------------------------------
				//ウィンドウボタン制御

				//有効化
				btnCtrl.SetEnable( true );

				//表示状態
				btnCtrl.SetDisp( isDisp );

				//位置
				Vector3 pos = GetButtonSuitableDispPos( ( BTN_ID )i );
				// The position is the clamped suitable position, but the size is the unclamped
				// original size. For the banner these fit together: the image keeps its full
				// height and is moved up by the overflow, so its bottom edge lands at the clamped
				// height.
				Vector2 size = GetButtonOriginalDispSize( ( BTN_ID )i );
				Vector3 ofsPos = Vector3.zero;

				//メインかサブのバーだったらX位置を表示オフセットで制御するよ
				if( i == (int)BTN_ID.MAIN_BAR )
				{
					// At ratio 1 the main bar moves left by its full width, which puts its right
					// edge at the screen's left edge; at 0 it rests in place. The sub bar mirrors
					// this to the right, and the banner is never offset.
					ofsPos.x = size.x * -dispOfsRatio_;
				}
				else if( i == (int)BTN_ID.SUB_BAR )
				{
					ofsPos.x = size.x *  dispOfsRatio_;
				}

				//位置を当て込むよ
				btnCtrl.SetPos( pos + ofsPos );
				// Set every frame, so resolution changes are picked up without any extra call.
				btnCtrl.SetSize( size );

				//決定状態なら初期化
				if( btnCtrl.IsDecide() == true )
				{
					// Decide states last at most until this point in the next Update.
					btnCtrl.Reset();
				}
				
				//-----------------------------
				//表示メッセージ制御

				//位置
				Vector3 msgPos = GetMessageSuitableDispPos( ( BTN_ID )i );
				Vector2 msgSize = GetMessageSuitableDispSize( ( BTN_ID )i );
				
				//-------------------
				// 横の長さ固定＆縦方向いっぱいになるようにメッセージパーツサイズを設定する
				//描画先UVのY方向サイズからスケールを求める
				float msgScale      = msgSize.y / MSG_RES_SIZE_Y;
				Vector2 msgUvsSize  = msgSize / msgScale;

				//有効化
				msgCtrl.SetEnable( true );
				
				//表示状態を当て込むよ
				msgCtrl.SetDisp( isDisp );
				
				//位置とスケールを当て込む
				msgCtrl.SetPos( msgPos + ofsPos );
				// The message gets the same slide offset as its button, so the text moves with the
				// bar.
				msgCtrl.SetScale( new Vector3( msgScale , msgScale , 1.0f ) );

				//表示時？
				if( isDisp == true )
				{
					//各IDごとに異なる表示メッセージを考える
					StringBuilder builder = new StringBuilder();
					TextObj textObj;
					string dispText       = null;
					string dispSubText    = null;

					// The font holds what was last drawn. Each redraw below starts with ClearDraw
					// and then draws the part's full text again.
					solritor.Font font = msgCtrl.GetMessage().GetFont();

					//バナー
					if( i == 0 )
					{
						//表示文字列書式の作成

						//表示メッセージの決定
						textObj         = TextMng.GetTextObj( "MES_Shop_Banner_" + bannerMessageMode_.ToString() );
						// The banner text is the first display text of the mode's key. It is then
						// passed to GetSizeReducedString with a limit of 90% of the area width.
						dispText        = textObj.GetDispText( 0 );

						//表示領域での見た目文字数のサイズ縮小を行う
						Vector2 drawSize = font.GetStringDrawSize( dispText );

						//ベースサイズ任せでテキスト文字列をすり減らす
						dispText        = TimelineDataHelper.GetSizeReducedString(
											dispText ,
											drawSize.x ,
											msgUvsSize.x * 0.9f );

						//前回と異なれば、新規で描画よ
						if( dispText != btnInfoes_[ i ].msgText ||
							!msgUvsSize.Equals( btnInfoes_[ i ].msgDrawSize ) )
						{
							//クリア
							font.ClearDraw();
							
							//表示メッセージ
							drawSize = font.GetStringDrawSize( dispText );
							// Drawn at x 0 and raised by half its height, so it is vertically
							// centred. The text and area size are cached so later frames skip
							// drawing until one of them changes.
							font.DrawString( dispText , new Vector2( 0 , drawSize.y * -0.5f ) , true );
							btnInfoes_[ i ].msgText = dispText;
							//メッセージサイズ
							btnInfoes_[i].msgDrawSize = msgUvsSize;
						}
					}
					//メイン・バー
					else if( i == 1 )
					{
						//スポット情報の取得
						SpotDataHelper.SpotInfo spotInfo = SpotDataHelper.SearchSpotInfoBySpotType( spotType_ );

						//表示文字列書式の作成

						//表示メッセージの決定
						textObj         = TextMng.GetTextObj( "MES_Spot_" + spotInfo.msgName );
						// The main bar shows the spot's name text, limited to the full area width
						// rather than 90%.
						dispText        = textObj.GetDispText( 0 );

						//表示領域での見た目文字数のサイズ縮小を行う
						Vector2 drawSize = font.GetStringDrawSize( dispText );

						//ベースサイズ任せでテキスト文字列をすり減らす
						dispText        = TimelineDataHelper.GetSizeReducedString(
											dispText ,
											drawSize.x ,
											msgUvsSize.x );

						//前回と異なれば、新規で描画よ
						if( dispText != btnInfoes_[ i ].msgText ||
							!msgUvsSize.Equals( btnInfoes_[ i ].msgDrawSize ) )
						{
							//クリア
							font.ClearDraw();
							
							//表示メッセージ
							drawSize = font.GetStringDrawSize( dispText );
							font.DrawString( dispText , new Vector2( 0 , drawSize.y * -0.5f ) , true );
							btnInfoes_[ i ].msgText = dispText;
							//メッセージサイズ
							btnInfoes_[i].msgDrawSize = msgUvsSize;
						}
					}
					//サブ・バー
					else if( i == 2 )
					{
						//表示文字列書式の作成
						builder.Length  = 0;

						//自分のプレイヤーの判定
						PlayerData data = PlayerMng.GetInstance().MyPlayer;
						// Without a player, the job and level part stays an empty string and only
						// the gold is shown.
						if( data != null )
						{
							//職業とレベル
							textObj         = TextMng.GetTextObj( "MES_Prop_JobAndLevel" );
							// Preset 0 is the localized job name and preset 1 the current job
							// level; both fill the job-and-level template.
							parser_.SetPresetText( 0 , TextMng.GetTextObj( "MES_Job_" + data.Job.ToString() ).GetDispText( 0 ) );
							parser_.SetPresetText( 1 , data.GetCurrentJobLevel().ToString() );
							builder.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );
						}
						
						dispText        = builder.ToString();
						
						//G
						builder.Length  = 0;

						textObj         = TextMng.GetTextObj( "MES_Shop_Item_Price" );
						// Preset 0 is reused for the gold amount in the price template; it is set
						// again before each parse.
						parser_.SetPresetText( 0 , InventoryData.Inventory.Gold.ToString() );
						builder.Append( parser_.ParseText( textObj.GetDispText( 0 ) ) );

						dispSubText     = builder.ToString();

						//長さがあふれているなら、マージンを狭めて、それでもあふれるなら文字サイズ変更
						float maxLength = font.GetStringDrawLength( dispText ) + SUB_BAR_MSG_DISP_PADD + font.GetStringDrawLength( dispSubText );
						float limitLength = msgUvsSize.x * ( 1.0f - SUB_BAR_MSG_DISP_MARGIN_RATIO_LX - SUB_BAR_MSG_DISP_MARGIN_RATIO_RX );
						bool isShortMargin = false;
						if( maxLength > limitLength )
						{
							limitLength = msgUvsSize.x * ( 1.0f - SUB_BAR_MSG_DISP_MARGIN_RATIO_SHORT_LX - SUB_BAR_MSG_DISP_MARGIN_RATIO_SHORT_RX );
							isShortMargin = true;
						}
						
						if( maxLength > limitLength && maxLength > 0 )
						{
							// Shrink percentage, e.g. area 400, short limit 340, needed 400 →
							// subNo 85 → "<size=85,100>". The maxLength > 0 check avoids dividing
							// by zero.
							int subNo = (int)( limitLength * 100f / maxLength );

							builder.Length = 0;
							builder.Append( "<size=" );
							builder.Append( subNo );
							builder.Append( ",100>" );
							builder.Append( dispText );
							builder.Append( "</size>" );
							// Both texts are wrapped the same way, and the wrapped strings are
							// what get cached, so a changed percentage also counts as a change.
							dispText = builder.ToString();

							builder.Length = 0;
							builder.Append( "<size=" );
							builder.Append( subNo );
							builder.Append( ",100>" );
							builder.Append( dispSubText );
							builder.Append( "</size>" );
							dispSubText = builder.ToString();
						}

						//前回と異なれば、新規で描画よ
						if( dispText    != btnInfoes_[ i ].msgText    ||
							dispSubText != btnInfoes_[ i ].msgSubText ||
							!msgUvsSize.Equals( btnInfoes_[ i ].msgDrawSize ) )
						{
							//左右マージン
							float marginLX = isShortMargin ? SUB_BAR_MSG_DISP_MARGIN_RATIO_SHORT_LX : SUB_BAR_MSG_DISP_MARGIN_RATIO_LX;
							float marginRX = isShortMargin ? SUB_BAR_MSG_DISP_MARGIN_RATIO_SHORT_RX : SUB_BAR_MSG_DISP_MARGIN_RATIO_RX;

							//クリア
							font.ClearDraw();

							//表示メッセージ
							Vector2 drawSizeMsg    = font.GetStringDrawSize( dispText );
							// Positions are relative to the area centre. Job/level starts at the
							// left margin, e.g. width 400 with 0.1 margins starts at -160, and
							// gold is right-aligned so it ends at +160.
							font.DrawString( dispText , new Vector2( msgUvsSize.x * ( -0.5f + marginLX ) , drawSizeMsg.y * -0.5f ) , true );

							//ゴールド表示（サイズを取得してや）
							Vector2 drawSizeSub = font.GetStringDrawSize( dispSubText );
							font.DrawString( dispSubText , new Vector2( msgUvsSize.x * ( 0.5f - marginRX ) + drawSizeSub.x * -1.0f , drawSizeSub.y * -0.5f ) , true );

							//情報の保持
							btnInfoes_[ i ].msgText = dispText;
							// isShortMargin is used only when redrawing; the chosen margins stay
							// drawn until the texts or area change.
							btnInfoes_[ i ].msgSubText = dispSubText;
							btnInfoes_[ i ].msgDrawSize = msgUvsSize;
						}
					}
				}
			}
		}

		/// <summary>
		/// 当て込む表示位置を取得する
		/// </summary>
		public static Vector3 GetSuitableDispPos()
		{
			// Exposes the banner's layout statically so other screens can place content next to
			// it.
			return GetButtonSuitableDispPos( BTN_ID.BANNER );
		}

		/// <summary>
		/// 当て込む表示サイズを取得する
		/// </summary>
		public static Vector2 GetSuitableDispSize()
		{
			return GetButtonSuitableDispSize( BTN_ID.BANNER );
		}

		/// <summary>
		/// ボタンの当て込む表示位置を取得する
		/// </summary>
		public static Vector3 GetButtonSuitableDispPos( BTN_ID id )
		{
			//結果
			Vector3 res;

			//ヘッダーの当て込む表示サイズを取得する
			Vector2 navBarSize = HomeNaviBar.GetSuitableDispSize();

			//表示サイズを取得
			Vector2 dispSize = GetButtonSuitableDispSize( id );

			//解像度から、現在画面下までの座標を最上とする（ゲーム解像度系）
			Vector2 reso    = GameConst.GetResolution();

			// Positions are centre-origin in resolution units divided by reRatio, so reso.y · 0.5
			// / reRatio is the top edge. Every part hangs directly below the navigation bar.
			float reRatio   = GameConst.GetResolutionRatio();

			switch( id )
			{
				//バナーの場合
				default:
				// Any id not listed, including NUM, is laid out as the banner.
				case BTN_ID.BANNER:
					//表示サイズ元値を取得する
					Vector2 orgSize = GetButtonOriginalDispSize( id );

					//オリジナルサイズと表示サイズの差を求め、その分位置をシフトしてやる
					float sfyPos = orgSize.y > dispSize.y ? ( orgSize.y - dispSize.y ) : 0.0f;

					//位置を求める
					res.x           = 0;
					// The shift moves the full-height banner up by its overflow. Example: top 640,
					// nav 100, original height 160, clamped 120 → shift 40 → centre 500, so the
					// bottom is at 420 = 640 - 100 - 120.
					res.y           = reso.y * 0.5f /reRatio -
						( navBarSize.y  +
						orgSize.y * 0.5f ) + sfyPos;
					res.z           = BTN_POS_Z;
					break;

				//メイン・バーの場合
				case BTN_ID.MAIN_BAR:

					//位置を求める
					res.x           = reso.x / reRatio * -0.5f + dispSize.x * 0.5f;
					// Left-aligned to the screen's left edge, centred vertically in its own height
					// below the navigation bar.
					res.y           = reso.y * 0.5f / reRatio -
						( navBarSize.y  +
						dispSize.y * 0.5f );
					res.z           = MAIN_BAR_POS_Z;
					break;

				//サブ・バーの場合
				case BTN_ID.SUB_BAR:

					//位置を求める
					res.x           = reso.x / reRatio *  0.5f + dispSize.x * -0.5f;
					// Right-aligned to the screen's right edge at the same height as the main bar,
					// so it covers the right half of the main bar.
					res.y           = reso.y * 0.5f / reRatio -
						( navBarSize.y  +
						dispSize.y * 0.5f );
					res.z           = SUB_BAR_POS_Z;

					break;
			}
			return res;
		}

		/// <summary>
		/// ボタンの当て込む表示サイズを取得する
		/// </summary>
		public static Vector2 GetButtonSuitableDispSize( BTN_ID id )
		{
			//表示サイズ元値を取得する
			Vector2 res = GetButtonOriginalDispSize( id );

			//バナーの高さ制限
			if( id == BTN_ID.BANNER )
			{
				//必要エリアを取得する
				Vector2 navBarSize  = HomeNaviBar.GetSuitableDispSize();
				Vector2 tabSize     = HomeTab.GetSuitableDispSize();

				//解像度から、現在画面下までの座標を最上とする
				Vector2 reso    = GameConst.GetResolution();

				float reRatio   = GameConst.GetResolutionRatio();

				//最大の高さを求める
				float maxSize = ( reso.y / reRatio - ( navBarSize.y + tabSize.y ) ) * BNR_DISP_RATIO_MAX_Y;
				// Banner height is capped at 20% of the height left after the navigation bar and
				// tab, e.g. (1280 - 180) · 0.2 = 220; a 160-high banner is left as is.
				if( res.y > maxSize )
				{
					res.y = maxSize;
				}
			}
			return res;
		}

		/// <summary>
		/// （元の解像度系での）ボタンの表示サイズを取得する
		/// </summary>
		/// <param name="id">ID</param>
		/// <returns>ボタンの表示サイズ</returns>
		private static Vector2 GetButtonOriginalDispSize( BTN_ID id )
		{
			//結果
			Vector2 res;

			//解像度から、現在画面下までの座標を最上とする
			Vector2 reso    = GameConst.GetResolution();

			float reRatio   = GameConst.GetResolutionRatio();
			float dpiRatio  = GameConst.GetDpiRatio();

			switch( id )
			{
				//バナーの場合
				default:
				// Full screen width in UI units, with height kept at the art's 4:1 ratio.
				case BTN_ID.BANNER:

					//横幅サイズ
					res.x = reso.x / reRatio;
					//縦幅サイズ ( ベースUVのサイズに対して )
					res.y = res.x * BNR_RES_SIZE_Y / BNR_RES_SIZE_X;

					break;

				//メイン・バーの場合
				case BTN_ID.MAIN_BAR:

					//横幅サイズ
					res.x = reso.x / reRatio * MAIN_BAR_DISP_SIZE_RATIO_X;
					//縦幅サイズ ( 固定とする )
					res.y = MAIN_BAR_DISP_SIZE_Y / reRatio * dpiRatio;

					// Full width; the height is 48 scaled by dpiRatio and the resolution ratio,
					// not by the screen width.
					break;

				//サブ・バーの場合
				case BTN_ID.SUB_BAR:

					//横幅サイズ
					res.x = reso.x / reRatio * SUB_BAR_DISP_SIZE_RATIO_X;
					//縦幅サイズ ( 固定とする )
					res.y = SUB_BAR_DISP_SIZE_Y / reRatio * dpiRatio;

					//縦幅サイズ ( 画面インチ基準 ）
					res.y *= GameConst.scaleByScreenInch;

					// Half width. The extra screen-inch factor means the two bars' heights match
					// only when that factor is 1.
					break;
			}
			return res;
		}

		/// <summary>
		/// ボタンに対して当て込む表示メッセージ位置を取得する
		/// </summary>
		private Vector3 GetMessageSuitableDispPos( BTN_ID id )
		{
			//ボタンの位置
			Vector3 res = GetButtonSuitableDispPos( id );
			// Margins use the original button size, while the base position is the suitable one;
			// for the banner, centre minus half the original height is the visible bottom edge.
			Vector2 btnSize = GetButtonOriginalDispSize( id );

			//表示サイズを取得
			Vector2 msgSize = GetMessageSuitableDispSize( id );

			switch( id )
			{
				//バナーの場合
				default:
				case BTN_ID.BANNER:

					//位置を求める

					//左下配置とする
					res.x -= btnSize.x * (   0.5f - BNR_MSG_DISP_MARGIN_RATIO_LX   );
					// Moves the anchor to 5% in from the banner's left edge and 5% above its
					// bottom, then up by half the message height so the message sits on that line.
					res.y += btnSize.y * ( -0.5f + BNR_MSG_DISP_MARGIN_RATIO_BY ) + msgSize.y * 0.5f;

					break;


				//メイン・バーの場合
				case BTN_ID.MAIN_BAR:

					//位置を求める

					//左配置とする
					res.x -= btnSize.x * (   0.5f - MAIN_BAR_MSG_DISP_MARGIN_RATIO_LX   );

					// Only x changes: 5% in from the bar's left edge, at the bar's vertical
					// centre.
					break;


				//サブ・バーの場合
				case BTN_ID.SUB_BAR:

					//ボタンと同じ位置
					break;
			}
			// All three messages share one z, set after any part-specific adjustment.
			res.z = MSG_POS_Z;
			return res;
		}

		/// <summary>
		/// ボタンに対して当て込む表示メッセージサイズを取得する
		/// </summary>
		private Vector2 GetMessageSuitableDispSize( BTN_ID id )
		{
			//ボタンの表示サイズを取得する
			Vector2 ret     = GetButtonSuitableDispSize( id );

			//ボタンの表示サイズを基準に表示メッセージサイズを決める
			Vector2 msgSize = ret;

			switch( id )
			{
				//バナーの場合
				default:
				case BTN_ID.BANNER:

					//縦のみ対比サイズに縮小する( 横幅はボタンと同じ長めにする )
					msgSize.y *= BNR_MSG_DISP_SIZE_RATIO_Y;

					// Height is 3/16 of the clamped banner height; the width stays the full banner
					// width.
					break;

				//メイン・バーの場合
				case BTN_ID.MAIN_BAR:

					// Main bar text width is 90% of the bar minus the sub bar width, so the text
					// stays out of the part the sub bar covers. Example: width 720 → 648 - 360 =
					// 288.
					Vector2 subBarSize = GetButtonSuitableDispSize( BTN_ID.SUB_BAR );

					//横幅取得する
					msgSize.x = ret.x * ( 1.0f - MAIN_BAR_MSG_DISP_MARGIN_RATIO_LX - MAIN_BAR_MSG_DISP_MARGIN_RATIO_RX ) - subBarSize.x;

					//縦のみ対比サイズに縮小する
					msgSize.y *= MAIN_BAR_MSG_DISP_SIZE_RATIO_Y;

					break;

				//サブ・バーの場合
				case BTN_ID.SUB_BAR:

					//縦のみ対比サイズに縮小する
					msgSize.y *= SUB_BAR_MSG_DISP_SIZE_RATIO_Y;

					// Full sub bar width; the left and right margins are applied when the two
					// texts are drawn.
					break;
			}
			return msgSize;
		}


		//=============================================================
		// サブメソッド ( テキストタグ解析器の取り扱い )
		//=============================================================

		/// <summary>
		/// テキストタグ解析器を生成する
		/// </summary>
		private void CreateTagParser()
		{
			parser_ = new TextTagParser();
			// One parser per instance, shared by both sub bar texts every frame and released in
			// Term.
			solritor.Debug.Assert( parser_ != null );
		}

		/// <summary>
		/// テキストタグ解析器を破棄する
		/// </summary>
		private void DestroyTagParser()
		{
			if( parser_ != null )
			{
				// Null-checked so a repeated Term does not call PreDestroy on the parser twice.
				parser_.PreDestroy();
				parser_ = null;
			}
		}


		//=============================================================
		// クラスパラメータ
		//=============================================================

		/*
		 * 
		 * GUI描画情報
		 * 
		 */
		//============================================

		//情報リスト
		private static UIWindowButtonBuildInfo[] g_infoList = new UIWindowButtonBuildInfo[] 
		{
			new UIWindowButtonBuildInfo( "WinShBn" , Vector3.zero , Vector2.zero , new float[] { 0.0f , 0.0f , 1.0f , 0.0f , 0.0f , 0.0f , 1.0f , 0.0f } , false , 0 , 0 , 0, "town/banner/banner_itemstore" , string.Empty ) ,		//バナー
			new UIWindowButtonBuildInfo( "WinShMB" , Vector3.zero , Vector2.zero , GameConst.CommonShopMainBarUvs     , true  , 0 , 0 , 0, "common/button_01" , string.Empty ) ,		//メイン・バー
			new UIWindowButtonBuildInfo( "WinShSB" , Vector3.zero , Vector2.zero , GameConst.CommonShopSubBarUvs   , true  , 0 , 0 , 0, "common/button_01" , string.Empty ) ,		//サブ・バー
		};

		//表示メッセージの色
		private static Color g_bannerMsgColor       = Color.white;
		private static Color g_bannerMsgEdgeColor   = Color.black;
		private static Color g_mainBarMsgColor      = Color.white;
		private static Color g_mainBarMsgEdgeColor  = Color.black;
		/// <summary>
		/// The sub bar uses black text, and Init sets no edge for it, unlike the other two parts.
		/// </summary>
		private static Color g_subBarMsgColor       = Color.black;

		//表示メッセージの情報リスト
		private static UIMessageBuildInfo[] g_msgInfoList = new UIMessageBuildInfo[]
		{
			new UIMessageBuildInfo( "MsgShBn" , Vector3.zero , Vector2.zero , string.Empty ) ,			//バナー
			new UIMessageBuildInfo( "MsgShMB" , Vector3.zero , Vector2.zero , string.Empty ) ,			//メイン・バー
			new UIMessageBuildInfo( "MsgShSB" , Vector3.zero , Vector2.zero , string.Empty ) ,			//サブ・バー
		};
	}
}
