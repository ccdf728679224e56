/*
 * Holds two clamped levels, height at index 0 and build at index 1, and turns presses of the step
 * buttons into changes of plus or minus LEVEL_STEP. Update runs once per frame. It reads the step
 * buttons and rewrites a value caption only when that level differs from the one last shown. Then
 * the base class lays out every button and clears decisions. The Set and Get methods let the
 * caller load and save the levels, and the captions catch up on the next Update.
 */
using UnityEngine;

namespace Pelrania
{
	//========================================================================
	// アバター編集画面の「体型」クラス
	// Height and build levels (0..127, middle 63), each changed with a pair of step buttons and
	// shown as a number between them.
	//========================================================================
	public class AvatarEditBody : AvatarEditPartsBase
	{
		//------------------------------------------------------------------------
		//	定義
		//------------------------------------------------------------------------
		enum BTN_ID
		{
			/// <summary>
			/// Init adds the buttons in exactly this order, so each value is also that button's
			/// index in editBtns_. The prev and next buttons of one row sit two apart.
			/// </summary>
			HEIGHT_PREV = 0, HEIGHT_NEXT,
			BUILD_PREV, BUILD_NEXT,
			LABEL_HEIGHT, LABEL_BUILD,		// 見出し
			VALUE_HEIGHT, VALUE_BUILD,		// 値

			NUM,
		};

		const int LEVEL_MAX = (int)AFLDef.BodyHeight_Max;
		const int LEVEL_STEP = 8;


		//------------------------------------------------------------------------
		//	フィールド
		//------------------------------------------------------------------------
		private int[] levels_ = new int[ 2 ];		// 0: 身長, 1: 体格
		/// <summary>
		/// -1 never equals a clamped level, so the first Update always writes both captions.
		/// </summary>
		private int[] dispLevels_ = { -1, -1 };


		//========================================================================
		// 初期化と終了
		//========================================================================
		public void Init()
		{
			isDisp_ = false;
			isOperate_ = true;
			levels_[ 0 ] = levels_[ 1 ] = (int)AFLDef.BodyHeight_Med;
			for( int i = 0; i < 2; ++i )
			{
				float y = 0.15f - 0.16f * i;
				AddEditButton( "AEBody" + i.ToString( "0" ) + "P", GameConst.CommonBackwardButtonUvs, null, 0.12f, y, 0.07f, 0.07f );
				AddEditButton( "AEBody" + i.ToString( "0" ) + "N", GameConst.CommonForwardButtonUvs, null, 0.42f, y, 0.07f, 0.07f );
			}
			AddEditButton( "AEBodyL0", GameConst.CommonEmptyUvs, "MES_AvatarEdit_Height", 0.27f, 0.22f, 0.2f, 0.06f ).isOperate = false;
			AddEditButton( "AEBodyL1", GameConst.CommonEmptyUvs, "MES_AvatarEdit_Build", 0.27f, 0.06f, 0.2f, 0.06f ).isOperate = false;
			// The empty label still creates a message control, which Update later fills with the
			// number. Being inoperable, the value and label buttons get the pressed look in
			// UpdateEditButtons.
			AddEditButton( "AEBodyV0", GameConst.CommonEmptyUvs, string.Empty, 0.27f, 0.15f, 0.2f, 0.06f ).isOperate = false;
			AddEditButton( "AEBodyV1", GameConst.CommonEmptyUvs, string.Empty, 0.27f, -0.01f, 0.2f, 0.06f ).isOperate = false;
		}

		public void Term()
		{
			DeleteEditButtons();
		}


		//========================================================================
		// 更新
		//========================================================================
		public void Update()
		{
			// The step buttons are handled here, before UpdateEditButtons clears the decision.
			for( int i = 0; i < 2; ++i )
			{
				// Row i uses buttons 2i and 2i+1. Prev is tested first, so it wins if both fire in
				// one frame. Example: a level of 5 after prev would be -3 and is clamped to 0.
				int diff = IsEditButtonDecide( (int)BTN_ID.HEIGHT_PREV + i * 2 )? -LEVEL_STEP :
						   IsEditButtonDecide( (int)BTN_ID.HEIGHT_NEXT + i * 2 )? LEVEL_STEP : 0;
				if( diff != 0 )
				{
					// Clearing every decision means no later check in the same frame sees this
					// press again.
					ResetEditButtons();
					SoundManager.Play( "KET01" );
					levels_[ i ] = Mathf.Clamp( levels_[ i ] + diff, 0, LEVEL_MAX );
				}
				if( dispLevels_[ i ] != levels_[ i ] )
				{
					dispLevels_[ i ] = levels_[ i ];
					UIMessageCtrl msg = editBtns_[ (int)BTN_ID.VALUE_HEIGHT + i ].msgCtrl;
					if( msg != null ) msg.StartMessage( levels_[ i ].ToString() );
				}
			}
			UpdateEditButtons();
		}


		//========================================================================
		// セット/ゲット
		//========================================================================
		public void SetUIEnable( bool isUIEnable )
		{
			SetEditButtonsEnable( isUIEnable );
		}

		public void SetHeightLevel( int level )
		{
			levels_[ 0 ] = Mathf.Clamp( level, 0, LEVEL_MAX );
		}
		public int GetHeightLevel()
		{
			return levels_[ 0 ];
		}

		public void SetBuildLevel( int level )
		{
			levels_[ 1 ] = Mathf.Clamp( level, 0, LEVEL_MAX );
		}
		public int GetBuildLevel()
		{
			return levels_[ 1 ];
		}
	}
}
