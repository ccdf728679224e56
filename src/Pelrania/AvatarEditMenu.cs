/*
 * Builds the eight tabs that pick which edit part is active and exposes their decisions to the
 * caller. Decisions must be read before Update, because UpdateEditButtons in the base class resets
 * any decided button. SetButtonOperate(id, false) stops a tab's input and leaves it in the pressed
 * look, which marks it as the current tab.
 */
using UnityEngine;

namespace Pelrania
{
	//========================================================================
	// アバター編集画面の「タブメニュー」クラス
	//========================================================================
	public class AvatarEditMenu : AvatarEditPartsBase
	{
		//------------------------------------------------------------------------
		//	定義
		//------------------------------------------------------------------------
		public enum BTN_ID
		{
			/// <summary>
			/// MODE_FACE..MODE_MOUTH follow AvatarEditFace.MODE (MODE_FACE + mode), then body and
			/// accessory. AvatarEditScene loops over MODE_FACE..MODE_ACCE.
			/// </summary>
			MODE_FACE = 0,
			MODE_HAIR,
			MODE_EYEBROW,
			MODE_EYE,
			MODE_NOSE,
			MODE_MOUTH,
			MODE_BODY,
			MODE_ACCE,

			NUM,
		};

		// タブの見出し（BTN_ID 順）
		static readonly string[] g_msgList = {
			"MES_AvatarEdit_Face", "MES_AvatarEdit_Hair", "MES_AvatarEdit_Eyebrow", "MES_AvatarEdit_Eye",
			"MES_AvatarEdit_Nose", "MES_AvatarEdit_Mouth", "MES_AvatarEdit_Body", "MES_AvatarEdit_Accessory",
		};


		//========================================================================
		// 初期化と終了
		//========================================================================
		public void Init()
		{
			// The tabs stay hidden until SetDisp turns the part on, and they accept input once
			// shown.
			isDisp_ = false;
			isOperate_ = true;
			// Two rows of four tabs along the top of the screen.
			for( int i = 0; i < (int)BTN_ID.NUM; ++i )
			{
				// Tab i takes caption g_msgList[i]. For example, tab 5 sits at x -0.12, y 0.32 in
				// screen ratios.
				AddEditButton( "AEMenu" + i.ToString( "00" ), GameConst.CommonSelectButtonUvs, g_msgList[ i ],
							   -0.36f + 0.24f * ( i % 4 ), 0.42f - 0.10f * ( i / 4 ), 0.22f, 0.09f );
			}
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
			UpdateEditButtons();
		}


		//========================================================================
		// セット/ゲット
		//========================================================================
		public void SetUIEnable( bool isUIEnable )
		{
			SetEditButtonsEnable( isUIEnable );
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
	}
}
