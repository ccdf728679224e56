/*
 * Runs the accessory page of the avatar edit screen. Init adds the edit buttons in BTN_ID order,
 * so each id is also its index into editBtns_, then calls Setup. Setup reads the accessory count,
 * and SetPage clamps the page, numbers the eight select buttons and writes the page label. Each
 * Update hides the select and check-box pairs that lie past the last accessory, then updates all
 * buttons. Callers read decisions through IsButtonDecide and set pressed states with
 * SetButtonPress.
 */
using UnityEngine;

namespace Pelrania
{
	//========================================================================
	// アバター編集画面の「アクセサリー」クラス
	// Eight accessories per page. Each has a select button (S_k) and a check box (PRS_k) that
	// shows whether it is worn; deciding either toggles it.
	//========================================================================
	public class AvatarEditAccessory : AvatarEditPartsBase
	{
		//------------------------------------------------------------------------
		//	定義
		//------------------------------------------------------------------------
		public enum BTN_ID
		{
			/// <summary>
			/// S_0 must be 0 and PRS_k must be PRS_0 + k: AvatarEditScene maps S_k to PRS_k with
			/// i + PRS_0.
			/// </summary>
			S_0 = 0, S_1, S_2, S_3, S_4, S_5, S_6, S_7,
			PRS_0, PRS_1, PRS_2, PRS_3, PRS_4, PRS_5, PRS_6, PRS_7,
			PREV, NEXT,

			NUM,
		};

		const int SELECT_NUM = 8;				// １ページのアクセサリー数
		/// <summary>
		/// The label is added after NEXT, so its index equals NUM (18).
		/// </summary>
		const int LABEL_PAGE = (int)BTN_ID.NUM;	// ページ見出し


		//------------------------------------------------------------------------
		//	フィールド
		//------------------------------------------------------------------------
		private int page_;
		private int partsNum_;


		//========================================================================
		// 初期化と終了
		//========================================================================
		public void Init()
		{
			isDisp_ = false;
			isOperate_ = true;
			page_ = 0;
			for( int i = 0; i < SELECT_NUM; ++i )
			{
				// Rows step down by 0.07 from 0.19, so row 7 sits at -0.30. The empty label is
				// later filled by SetPage with the accessory's number.
				AddEditButton( "AEAcce" + i.ToString( "00" ), GameConst.CommonSelectButtonUvs, string.Empty, 0.30f, 0.19f - 0.07f * i, 0.24f, 0.06f );
			}
			for( int i = 0; i < SELECT_NUM; ++i )
			{
				AddEditButton( "AEAcceP" + i.ToString( "0" ), GameConst.CommonCheckBoxUvs, null, 0.12f, 0.19f - 0.07f * i, 0.05f, 0.05f );
			}
			AddEditButton( "AEAccePP", GameConst.CommonBackwardButtonUvs, null, 0.12f, 0.27f, 0.06f, 0.06f );
			AddEditButton( "AEAccePN", GameConst.CommonForwardButtonUvs, null, 0.42f, 0.27f, 0.06f, 0.06f );
			// This button only shows the page text and takes no taps.
			AddEditButton( "AEAcceLP", GameConst.CommonEmptyUvs, string.Empty, 0.27f, 0.27f, 0.2f, 0.06f ).isOperate = false;
			// Setup must run after the buttons exist, since SetPage writes into their messages.
			Setup();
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
			for( int i = 0; i < SELECT_NUM; ++i )
			{
				// With 10 accessories on page 1, rows 0 and 1 (items 8 and 9) show and rows 2 to 7
				// are hidden, together with their check boxes.
				bool isValid = ( page_ * SELECT_NUM + i < partsNum_ );
				editBtns_[ i ].isDisp = isValid;
				editBtns_[ (int)BTN_ID.PRS_0 + i ].isDisp = isValid;
			}
			UpdateEditButtons();
		}


		//========================================================================
		// セット/ゲット
		//========================================================================
		//------------------------------------------------------------------------
		// 一覧を作り直す
		//------------------------------------------------------------------------
		public void Setup()
		{
			partsNum_ = AvatarFaceParts.GetPartsNum( AvatarFaceParts.PARTS_TYPE.ACCESSORY );
			// Reapplies the current page so that it is clamped to the new page count.
			SetPage( page_ );
		}

		public void SetUIEnable( bool isUIEnable )
		{
			SetEditButtonsEnable( isUIEnable );
		}

		public void SetPage( int page )
		{
			page_ = Mathf.Clamp( page, 0, GetPageNum() - 1 );
			for( int i = 0; i < SELECT_NUM; ++i )
			{
				// Numbers are one-based: on page 1, row 0 shows 9.
				if( editBtns_[ i ].msgCtrl != null ) editBtns_[ i ].msgCtrl.StartMessage( ( page_ * SELECT_NUM + i + 1 ).ToString() );
			}
			if( editBtns_[ LABEL_PAGE ].msgCtrl != null ) editBtns_[ LABEL_PAGE ].msgCtrl.StartMessage( ( page_ + 1 ).ToString() + "/" + GetPageNum().ToString() );
		}
		public int GetPage()
		{
			return page_;
		}
		public int GetPageNum()
		{
			// Ceiling division: 10 accessories give (10 + 7) / 8 = 2 pages.
			return ( partsNum_ + SELECT_NUM - 1 ) / SELECT_NUM;
		}

		//------------------------------------------------------------------------
		// 一覧の位置→アクセサリー番号（一覧は番号順）
		//------------------------------------------------------------------------
		public int GetSelectPartsNo( int selectNo )
		{
			// An index past the end falls to the last accessory, and a negative one to the first.
			return Mathf.Clamp( selectNo, 0, partsNum_ - 1 );
		}

		public void SetButtonPress( BTN_ID id, bool isPress )
		{
			editBtns_[ (int)id ].isPress = isPress;
		}

		public bool IsButtonDecide( BTN_ID id )
		{
			return IsEditButtonDecide( (int)id );
		}

		public void ResetAllButton()
		{
			ResetEditButtons();
		}
	}
}
