/*
 * Owns the parts shared by every avatar screen: a home navigation bar, a background and a manual
 * popup. Init creates all three, hidden and inactive. The owner sets display and operation with
 * SetDisp and SetOperate, and Update pushes those flags into each part before updating it, in the
 * order bar, background, popup. Term destroys them in reverse order of creation.
 */
using UnityEngine;
using System.Diagnostics;

namespace Pelrania
{
	//========================================================================
	// 「ホームシーン」クラス
	//========================================================================
	public class AvatarHomeScene
	{
		//------------------------------------------------------------------------
		//	フィールド
		//------------------------------------------------------------------------
		private bool isDisp_;
		private bool isOperate_;

		// ホームナビゲーションバー
		private HomeNaviBar homeNaviBar_;

		// 背景
		private AvatarEditBg bg_;

		// マニュアルポップアップ
		private ManualPopup manualPopup_;


		//========================================================================
		// コンストラクタ
		//========================================================================
		public AvatarHomeScene()
		{
		}


		//========================================================================
		// 更新
		//========================================================================
		public void Update()
		{
			// Flags stored by SetDisp and SetOperate take effect only here, so a change shows on
			// the next Update.
			UpdateHomeNaviBar();
			UpdateBg();
			UpdateManualPopup();
		}


		//========================================================================
		// 初期化と終了
		//========================================================================
		public void Init()
		{
			// ホームナビゲーションバーを作成する
			homeNaviBar_ = new HomeNaviBar();
			solritor.Debug.Assert( homeNaviBar_ != null );
			homeNaviBar_.SetMode( HomeNaviBar.Mode.AvatarEdit );	// 初期モードはアバター編集

			// 背景を作成する
			bg_ = new AvatarEditBg();
			solritor.Debug.Assert( bg_ != null );

			// マニュアルポップアップを作成する
			manualPopup_ = new ManualPopup();
			solritor.Debug.Assert( manualPopup_ != null );

			// 初期状態は見えていない、操作できない
			isDisp_ = false;
			isOperate_ = false;
		}

		/// <summary>
		/// Each part is destroyed through PreDestroy and its field cleared; the null checks make a
		/// second Term call, or a call before Init, do nothing.
		/// </summary>
		public void Term()
		{
			if( manualPopup_ != null )
			{
				manualPopup_.PreDestroy();
				manualPopup_ = null;
			}
			if( bg_ != null )
			{
				bg_.PreDestroy();
				bg_ = null;
			}
			if( homeNaviBar_ != null )
			{
				homeNaviBar_.PreDestroy();
				homeNaviBar_ = null;
			}
		}

		public void SetDisp( bool isDisp )
		{
			isDisp_ = isDisp;
		}

		public void SetOperate( bool isOperate )
		{
			isOperate_ = isOperate;
		}


		//========================================================================
		// メソッド
		//========================================================================
		//------------------------------------------------------------------------
		// ホームナビゲーションバーを参照
		//------------------------------------------------------------------------
		public HomeNaviBar GetHomeNaviBar()
		{
			// Null before Init and after Term, so callers must use it only between the two.
			return homeNaviBar_;
		}


		//------------------------------------------------------------------------
		// マニュアルポップアップを参照
		//------------------------------------------------------------------------
		public ManualPopup GetManualPopup()
		{
			return manualPopup_;
		}


		//------------------------------------------------------------------------
		// ボタン操作中か調べる
		//------------------------------------------------------------------------
		public bool IsOperating()
		{
			// ホームナビゲーションバーのボタン操作中は操作中とみなす
			if( homeNaviBar_ != null )
			{
				// Only the navigation bar is checked; the background and popup never count as
				// operating.
				if( homeNaviBar_.IsOperating() == true )
				{
					return true;
				}
			}
			return false;
		}


		//========================================================================
		// 内部メソッド
		//========================================================================
		//------------------------------------------------------------------------
		// ホームナビゲーションバーを更新する
		//------------------------------------------------------------------------
		void UpdateHomeNaviBar()
		{
			if( homeNaviBar_ != null )
			{
				homeNaviBar_.SetDisp( isDisp_ );
				homeNaviBar_.SetOperate( isOperate_ );
				homeNaviBar_.Update();
			}
		}


		//------------------------------------------------------------------------
		// 背景を更新する
		//------------------------------------------------------------------------
		void UpdateBg()
		{
			if( bg_ != null )
			{
				bg_.SetDisp( isDisp_ );
				// The background follows display but never takes input, whatever isOperate_ holds.
				bg_.SetOperate( false );
				bg_.Update();
			}
		}


		//------------------------------------------------------------------------
		// マニュアルポップアップを更新する
		//------------------------------------------------------------------------
		void UpdateManualPopup()
		{
			if( manualPopup_ != null )
			{
				manualPopup_.SetDisp( isDisp_ );
				manualPopup_.SetOperate( isOperate_ );
				manualPopup_.Update();
			}
		}
	}
}
