/*
 * Runs the face page of the avatar editor for one mode at a time, which sets the part list being
 * browsed, how many transform rows show and whether colour swatches show. The caller reads
 * decisions through IsButtonDecide and moves the cursor and page, then calls Update. Update
 * recomputes visibility and highlight from mode_, page_ and cursor_. It refreshes the number
 * captions only when the mode or page changed, and hands layout to the base class, which also
 * clears decisions. cursor_ and the captions count parts across all pages, while page_ picks which
 * eight are on screen.
 */
using UnityEngine;

namespace Pelrania
{
	//========================================================================
	// アバター編集画面の「顔パーツ」クラス
	// Eight part buttons per page, eight colour swatches (face line and hair) and the
	// position/shape steppers (eyebrow and eye: all four rows, nose and mouth: Y and scale).
	//========================================================================
	public class AvatarEditFace : AvatarEditPartsBase
	{
		//------------------------------------------------------------------------
		//	定義
		//------------------------------------------------------------------------
		public enum MODE
		{
			FACE = 0,
			HAIR,
			EYEBROW,
			EYE,
			NOSE,
			MOUTH,
		};

		public enum BTN_ID
		{
			/// <summary>
			/// SELECT_0 must be 0: AvatarEditScene uses the raw id as the slot on the page.
			/// </summary>
			SELECT_0 = 0, SELECT_1, SELECT_2, SELECT_3, SELECT_4, SELECT_5, SELECT_6, SELECT_7,
			/// <summary>
			/// Init adds the buttons in this order, adding each prev/next pair together, so these
			/// values index editBtns_ directly. The four transform labels and the page label come
			/// after NUM.
			/// </summary>
			COLOR_0, COLOR_1, COLOR_2, COLOR_3, COLOR_4, COLOR_5, COLOR_6, COLOR_7,
			TRS_Y_PREV, TRS_Y_NEXT,
			TRS_SCALE_PREV, TRS_SCALE_NEXT,
			TRS_ROTATE_PREV, TRS_ROTATE_NEXT,
			TRS_WIDTH_PREV, TRS_WIDTH_NEXT,
			PAGE_PREV, PAGE_NEXT,

			NUM,
		};

		const int SELECT_NUM = 8;					// １ページのパーツ数
		const int LABEL_TRS = (int)BTN_ID.NUM;		// 見出し（ボタンの後ろに並ぶ）
		/// <summary>
		/// The four transform labels take LABEL_TRS to LABEL_TRS+3, so the page label is the fifth
		/// entry after NUM. If the label count changes, this offset must change too.
		/// </summary>
		const int LABEL_PAGE = LABEL_TRS + 4;

		// 各モードのパーツ種別
		static readonly AvatarFaceParts.PARTS_TYPE[] g_partsTypes = {
			AvatarFaceParts.PARTS_TYPE.FACELINE, AvatarFaceParts.PARTS_TYPE.HAIR_F, AvatarFaceParts.PARTS_TYPE.EYEBROW_L,
			AvatarFaceParts.PARTS_TYPE.EYE_L, AvatarFaceParts.PARTS_TYPE.NOSE, AvatarFaceParts.PARTS_TYPE.MOUTH,
		};
		// 各モードで使える変形の行数（Y, SCALE, ROTATE, WIDTH の順）
		static readonly int[] g_trsRowNum = { 0, 0, 4, 4, 2, 2 };
		/// <summary>
		/// Label text in the same Y, SCALE, ROTATE, WIDTH order as the prev/next pairs.
		/// </summary>
		static readonly string[] g_trsMsgList = { "MES_AvatarEdit_PosY", "MES_AvatarEdit_Scale", "MES_AvatarEdit_Rotate", "MES_AvatarEdit_Width" };


		//------------------------------------------------------------------------
		//	フィールド
		//------------------------------------------------------------------------
		private MODE mode_;
		private int page_;
		/// <summary>
		/// An index over the whole part list, not the slot on the page. For example, page 1 slot 2
		/// is cursor 10.
		/// </summary>
		private int cursor_;
		private int dispMode_ = -1;		// 見出しを作ったモードとページ
		private int dispPage_ = -1;


		//========================================================================
		// 初期化と終了
		//========================================================================
		public void Init()
		{
			isDisp_ = false;
			isOperate_ = true;
			mode_ = MODE.FACE;
			page_ = 0;
			cursor_ = 0;
			for( int i = 0; i < SELECT_NUM; ++i )
			{
				// Two columns by four rows. For example, slot 5 sits at x 0.37, y 0.03. The empty
				// label gives each slot a caption for its part number.
				AddEditButton( "AEFace" + i.ToString( "00" ), GameConst.CommonSelectButtonUvs, string.Empty,
							   0.17f + 0.20f * ( i % 2 ), 0.19f - 0.08f * ( i / 2 ), 0.18f, 0.07f );
			}
			for( int i = 0; i < 8; ++i )
			{
				// Swatches use four columns by two rows in the same area as the transform rows.
				// The two modes that show swatches have zero transform rows, so the two never
				// appear together.
				EditBtn b = AddEditButton( "AEFaceC" + i.ToString( "0" ), GameConst.CommonSelectButtonUvs, null,
										   0.12f + 0.10f * ( i % 4 ), -0.14f - 0.07f * ( i / 4 ), 0.07f, 0.06f );
				b.color = AvatarFaceParts.g_facelineColors[ i ];
			}
			for( int i = 0; i < 4; ++i )
			{
				AddEditButton( "AEFaceT" + i.ToString( "0" ) + "P", GameConst.CommonBackwardButtonUvs, null, 0.12f, -0.13f - 0.07f * i, 0.06f, 0.06f );
				AddEditButton( "AEFaceT" + i.ToString( "0" ) + "N", GameConst.CommonForwardButtonUvs, null, 0.42f, -0.13f - 0.07f * i, 0.06f, 0.06f );
			}
			AddEditButton( "AEFacePP", GameConst.CommonBackwardButtonUvs, null, 0.12f, 0.27f, 0.06f, 0.06f );
			AddEditButton( "AEFacePN", GameConst.CommonForwardButtonUvs, null, 0.42f, 0.27f, 0.06f, 0.06f );
			for( int i = 0; i < 4; ++i )
			{
				AddEditButton( "AEFaceL" + i.ToString( "0" ), GameConst.CommonEmptyUvs, g_trsMsgList[ i ], 0.27f, -0.13f - 0.07f * i, 0.2f, 0.06f ).isOperate = false;
			}
			AddEditButton( "AEFaceLP", GameConst.CommonEmptyUvs, string.Empty, 0.27f, 0.27f, 0.2f, 0.06f ).isOperate = false;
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
			int partsNum = GetPartsNum();
			int trsRowNum = g_trsRowNum[ (int)mode_ ];
			bool isColor = ( mode_ == MODE.FACE || mode_ == MODE.HAIR );
			for( int i = 0; i < SELECT_NUM; ++i )
			{
				// Slots past the end of the list are hidden. With 20 parts, page 2 shows only
				// slots 0 to 3, which are parts 16 to 19.
				editBtns_[ i ].isDisp = ( page_ * SELECT_NUM + i < partsNum );
				editBtns_[ i ].isPress = ( page_ * SELECT_NUM + i == cursor_ );
			}
			for( int i = 0; i < 8; ++i )
			{
				EditBtn b = editBtns_[ (int)BTN_ID.COLOR_0 + i ];
				b.isDisp = isColor;
				// The same eight buttons switch palette with the mode every frame.
				b.color = ( mode_ == MODE.HAIR )? AvatarFaceParts.g_hairColors[ i ] : AvatarFaceParts.g_facelineColors[ i ];
			}
			for( int i = 0; i < 4; ++i )
			{
				// Row i uses buttons TRS_Y_PREV+2i and TRS_Y_PREV+2i+1 and label LABEL_TRS+i. Nose
				// and mouth keep only the first two rows.
				editBtns_[ (int)BTN_ID.TRS_Y_PREV + i * 2 ].isDisp = ( i < trsRowNum );
				editBtns_[ (int)BTN_ID.TRS_Y_NEXT + i * 2 ].isDisp = ( i < trsRowNum );
				editBtns_[ LABEL_TRS + i ].isDisp = ( i < trsRowNum );
			}
			SetupMessage();
			UpdateEditButtons();
		}


		//========================================================================
		// セット/ゲット
		//========================================================================
		public void SetUIEnable( bool isUIEnable )
		{
			SetEditButtonsEnable( isUIEnable );
		}

		public void ChangeMode( MODE mode )
		{
			mode_ = mode;
			page_ = 0;
			cursor_ = 0;
		}
		public MODE GetMode()
		{
			return mode_;
		}

		public void SetPage( int page )
		{
			// Valid pages run from 0 to GetPageNum()-1. For example, 30 on a 3-page list becomes
			// 2.
			page_ = Mathf.Clamp( page, 0, GetPageNum() - 1 );
		}
		public int GetPage()
		{
			return page_;
		}
		public int GetPageNum()
		{
			// Rounds up, so 20 parts give (20+7)/8 = 3 pages.
			return ( GetPartsNum() + SELECT_NUM - 1 ) / SELECT_NUM;
		}

		//------------------------------------------------------------------------
		// 一覧の位置→パーツ番号（一覧はパーツ番号順）
		//------------------------------------------------------------------------
		public int GetSelectPartsNo( int selectNo )
		{
			// Returns the input clamped, since the list is in part-number order. For example, 25
			// on a 20-part list gives 19.
			return Mathf.Clamp( selectNo, 0, GetPartsNum() - 1 );
		}
		//------------------------------------------------------------------------
		// パーツ番号→一覧の位置
		//------------------------------------------------------------------------
		public int GetPartsSelectNo( int partsNo )
		{
			return Mathf.Clamp( partsNo, 0, GetPartsNum() - 1 );
		}

		public void SetSelectToCursor( int selectNo )
		{
			// Stored as given, without clamping.
			cursor_ = selectNo;
		}

		public void SetButtonOperate( BTN_ID id, bool isOperate )
		{
			editBtns_[ (int)id ].isOperate = isOperate;
		}

		public bool IsButtonDecide( BTN_ID id )
		{
			return IsEditButtonDecide( (int)id );
		}

		public void ResetAllButton()
		{
			ResetEditButtons();
		}


		//========================================================================
		// 内部メソッド
		//========================================================================
		private int GetPartsNum()
		{
			return AvatarFaceParts.GetPartsNum( g_partsTypes[ (int)mode_ ] );
		}

		//------------------------------------------------------------------------
		// パーツ番号とページの見出し（モードかページが変わった時だけ作り直す）
		//------------------------------------------------------------------------
		private void SetupMessage()
		{
			// dispMode_ and dispPage_ start at -1, so the first Update always writes the captions.
			if( dispMode_ == (int)mode_ && dispPage_ == page_ ) return;
			dispMode_ = (int)mode_;
			dispPage_ = page_;
			for( int i = 0; i < SELECT_NUM; ++i )
			{
				// Captions are 1-based: page 1 slot 3 shows 12, and the page label reads like 2/3.
				if( editBtns_[ i ].msgCtrl != null ) editBtns_[ i ].msgCtrl.StartMessage( ( page_ * SELECT_NUM + i + 1 ).ToString() );
			}
			if( editBtns_[ LABEL_PAGE ].msgCtrl != null ) editBtns_[ LABEL_PAGE ].msgCtrl.StartMessage( ( page_ + 1 ).ToString() + "/" + GetPageNum().ToString() );
		}
	}
}
