/*
 * Runs avatar creation and re-editing as a three-step state machine over profile, edit and confirm
 * screens. A shared home scene supplies the navigation bar, background and manual popup. OnInit
 * builds one PlayerData for the edit and confirm scenes, creates all four scenes hidden and
 * inactive, then enters EDIT when re-editing and PROFILE otherwise. The ChangeTo methods copy data
 * between scenes, start a fade and only record nextMode_. Update applies that request by switching
 * the old scene off and the new one on before updating it, routes navigation bar presses to the
 * current scene, and ChangeToEnd leaves for TOWN or TITLE depending on the entry mode.
 */
using UnityEngine;
using System.Diagnostics;

namespace Pelrania
{
	//========================================================================
	// 「シーケンス」クラス
	//========================================================================
	public class AvatarEditSeqObj : SequenceObj
	{
		//------------------------------------------------------------------------
		//	定義
		//------------------------------------------------------------------------
		public enum MODE
		{
			PROFILE = 0,
			EDIT,
			CONFIRM,
			NUM,
		};


		//------------------------------------------------------------------------
		//	フィールド
		//------------------------------------------------------------------------
		private MODE mode_;
		/// <summary>
		/// Mode requested by the ChangeTo methods. Update compares it with mode_ and performs the
		/// actual switch, so a request made during a scene's update takes effect on the next Update
		/// call.
		/// </summary>
		private MODE nextMode_;
		/// <summary>
		/// True when OnInit received a nonzero param. It makes the flow start in EDIT with a copy
		/// of the current player, skips copying profile input and job equipment, and sends
		/// ChangeToEnd to TOWN instead of TITLE.
		/// </summary>
		private bool isReedit_;
		/// <summary>
		/// Working player data, created in OnInit and passed to both the edit and the confirm scene
		/// constructors; ChangeToEdit writes profile choices into it.
		/// </summary>
		private PlayerData player_;
		private AvatarHomeScene homeScene_;
		private AvatarProfileScene profScene_;
		private AvatarEditScene editScene_;
		private AvatarConfirmScene confScene_;


		//========================================================================
		// コンストラクタ
		//========================================================================
		public AvatarEditSeqObj( SEQID seqID )
		{
			Init( seqID );
		}


		//========================================================================
		// 初期化と終了
		//========================================================================
		//------------------------------------------------------------------------
		// 初期化
		//------------------------------------------------------------------------
		private void Init( SEQID seqID )
		{
			// 「シーケンス」クラスの初期化
			seqID_ = seqID;
			// Base sequence flags: not paused, shown and accepting input; Update forwards isDisp_
			// and isOperate_ to the home scene and the current scene.
			isPause_ = false;
			isDisp_ = true;
			isOperate_ = true;

			// このクラスの初期化
			mode_ = MODE.PROFILE;
			// nextMode_ starts equal to mode_ so the first Update does not see a pending mode
			// switch.
			nextMode_ = mode_;
			isReedit_ = false;
			// Scenes stay null until OnInit creates them; the helper methods below skip null
			// scenes, but Update and OnTerm use homeScene_ directly.
			homeScene_ = null;
			profScene_ = null;
			editScene_ = null;
			confScene_ = null;
		}


		//------------------------------------------------------------------------
		// 終了
		//------------------------------------------------------------------------
		private void Term()
		{
		}


		//========================================================================
		// 更新
		//========================================================================
		public override void Update()
		{
			// The home scene runs first each frame: the bar mode is set for mode_, the bar
			// updates, and a decided button is then sent to the current scene, which may call a
			// ChangeTo method and so change nextMode_.
			SetupHomeNaviBarMode();
			homeScene_.SetDisp( isDisp_ );
			homeScene_.SetOperate( isOperate_ );
			homeScene_.Update();
			DispatchHomeNaviBarResult();

			// Mode switch: the old scene loses its UI, is hidden immediately (third argument true)
			// and stops taking input, and the new scene's UI is enabled before mode_ advances.
			if( nextMode_ != mode_ )
			{
				SetSceneUIEnable( mode_, false );
				SetSceneDisp( mode_, false, true );
				SetSceneOperate( mode_, false );
				SetSceneUIEnable( nextMode_, true );
				mode_ = nextMode_;
			}
			// The current scene's display and input follow the sequence's own flags every frame,
			// so hiding or disabling the sequence reaches the active scene too.
			SetSceneDisp( nextMode_, isDisp_ );
			SetSceneOperate( nextMode_, isOperate_ );

			// Only the scene for the current mode is updated; the other two stay idle.
			UpdateScene( mode_ );
		}


		//========================================================================
		// 通知
		//========================================================================
		//------------------------------------------------------------------------
		// 初期化通知
		//------------------------------------------------------------------------
		public override void OnInit( SEQID prevSeqID, int param )
		{
			// The fade manager is reset before any scene starts; the ChangeTo call below then
			// starts a new fade.
			FadeMng.GetInstance().Reset();

			// Any nonzero param means re-edit; zero means a new avatar.
			isReedit_ = ( param != 0 );

			// PlayerData を作成する。
			player_ = new PlayerData();
			solritor.Debug.Assert( player_ != null );
			// In re-edit mode the working copy is filled from the current player: face data is
			// cloned, ID, name, job and gender are copied, and equipment is copied for slot values
			// 0 through 2. With no current player the blank PlayerData is kept.
			if( isReedit_ == true )
			{ 
				PlayerData mine = PlayerMng.GetInstance().MyPlayer;
				if( mine != null )
				{
					player_.FaceData = mine.FaceData.Clone();
					player_.PlayerID = mine.PlayerID;
					player_.Name = mine.Name;
					player_.Job = mine.Job;
					player_.Gender = mine.Gender;
					for( int i = 0; i < 3; ++i )
					{
						player_.SetEquip( (PlayerEquipSlot)i, mine.GetEquip( (PlayerEquipSlot)i ) );
					}
				}
			}

			// HomeScene を作成する。
			homeScene_ = new AvatarHomeScene();
			solritor.Debug.Assert( homeScene_ != null );
			// The home scene starts hidden and inactive; Update sets its flags from the sequence
			// each frame.
			homeScene_.Init();
			homeScene_.SetDisp( false );
			homeScene_.SetOperate( false );

			// ProfileScene を作成する。
			profScene_ = new AvatarProfileScene();
			solritor.Debug.Assert( profScene_ != null );
			profScene_.Init();
			// Each mode scene starts with UI disabled and is hidden immediately, so only the scene
			// chosen below becomes visible.
			profScene_.SetUIEnable( false );
			profScene_.SetDisp( false, true );
			profScene_.SetOperate( false );

			// EditScene を作成する。
			editScene_ = new AvatarEditScene( player_ );
			solritor.Debug.Assert( editScene_ != null );
			// The edit and confirm scenes receive the same isReedit_ flag in Init.
			editScene_.Init( isReedit_ );
			editScene_.SetUIEnable( false );
			editScene_.SetDisp( false, true );
			editScene_.SetOperate( false );

			// ConfirmScene を作成する。
			confScene_ = new AvatarConfirmScene( player_ );
			solritor.Debug.Assert( confScene_ != null );
			confScene_.Init( isReedit_ );
			confScene_.SetUIEnable( false );
			confScene_.SetDisp( false, true );
			confScene_.SetOperate( false );

			// 作成したシーンを初期化する
			if( isReedit_ == true )
			{
				mode_ = MODE.EDIT;
				nextMode_ = mode_;
				ChangeToEdit();
			}
			else
			{
				mode_ = MODE.PROFILE;
				nextMode_ = mode_;
				ChangeToProfile();
			}
			SetSceneUIEnable( mode_, true );
			SetSceneDisp( mode_, true );
			SetSceneOperate( mode_, true );
		}


		//------------------------------------------------------------------------
		// 終了通知
		//------------------------------------------------------------------------
		public override void OnTerm( bool isAbort )
		{
			// シーンを解放する
			confScene_.Term();
			confScene_ = null;
			editScene_.Term();
			editScene_ = null;
			profScene_.Term();
			profScene_ = null;
			homeScene_.Term();
			homeScene_ = null;
		}


		//------------------------------------------------------------------------
		// 復帰通知
		//------------------------------------------------------------------------
		public override void OnReturn( SEQID retSeqID, int param )
		{
		}


		//========================================================================
		// メソッド
		//========================================================================
		//------------------------------------------------------------------------
		// プロフィールシーンへ
		//------------------------------------------------------------------------
		public void ChangeToProfile()
		{
			// The profile scene is restarted if it exists, then a fade starts and PROFILE is
			// requested; the visible switch happens in the next Update.
			if( profScene_ != null )
			{
				profScene_.StartProfile();
			}
			// The fade ratio is set to -1.0 and a fade toward 0.0 is started with the argument 16,
			// the same pair of calls used by every ChangeTo method.
			FadeMng.GetInstance().SetFadeRatio( -1.0f );
			FadeMng.GetInstance().StartFade( 0.0f, 16 );
			nextMode_ = MODE.PROFILE;
		}


		//------------------------------------------------------------------------
		// エディットシーンへ
		//------------------------------------------------------------------------
		public void ChangeToEdit()
		{
			// For a new avatar, the name, job and gender chosen on the profile screen are copied
			// into player_; re-editing skips this and keeps the copied player's values.
			if( isReedit_ == false )
			{
				// 性別が変更されているときは顔データをデフォルトに戻す。
				bool isChangeDefaultFace = false;
				if( profScene_ != null )
				{
					player_.Name = profScene_.GetPlayerName();
					player_.Job = profScene_.GetPlayerJob();
					// The face is reset to the default only when the gender really changed. Going
					// from profile to edit and back with the same gender keeps face edits;
					// switching gender resets them.
					if( player_.Gender != profScene_.GetPlayerGender() )
					{
						player_.Gender = profScene_.GetPlayerGender();
						isChangeDefaultFace = true;
					}
				}

				// EditScene プレイヤのジョブに合った装備とデフォルト顔データに変更
				if( editScene_ != null )
				{
					// Job equipment is applied on each entry from the profile screen, even when
					// only the name changed.
					editScene_.ApplyPlayerJobToAvatarEquipment();
					if( isChangeDefaultFace == true )
					{ 
						editScene_.SetDefaultFaceData();
					}
				}
			}
			FadeMng.GetInstance().SetFadeRatio( -1.0f );
			FadeMng.GetInstance().StartFade( 0.0f, 16 );
			nextMode_ = MODE.EDIT;
		}


		//------------------------------------------------------------------------
		// コンファームシーンへ
		//------------------------------------------------------------------------
		public void ChangeToConfirm()
		{
			// The confirm scene takes the face data from the edit scene; for a new avatar it first
			// applies the job's equipment to its own avatar.
			if( editScene_ != null && confScene_ != null )
			{
				if( isReedit_ == false )
				{ 
					// ConfScene プレイヤのジョブに合った装備をアバターに装備させておく（編集外のプレイヤなので）
					confScene_.ApplyPlayerJobToAvatarEquipment();
				}
				// ConfScene 顔データをセット
				confScene_.SetAvatarFaceData( editScene_.GetAvatarFaceData() );
			}
			if( confScene_ != null )
			{ 
				// StartConfirm runs after the face data is set, and runs even when the edit scene
				// is missing.
				confScene_.StartConfirm();
			}
			FadeMng.GetInstance().SetFadeRatio( -1.0f );
			FadeMng.GetInstance().StartFade( 0.0f, 16 );
			nextMode_ = MODE.CONFIRM;
		}


		//------------------------------------------------------------------------
		// 終了
		//------------------------------------------------------------------------
		public void ChangeToEnd()
		{
			// Re-editing returns to TOWN and new creation to TITLE; the current sequence is passed
			// as the first argument and param 0 in both cases.
			if( isReedit_ == true )
			{
				SequenceMng.GetInstance().JumpSequence( SequenceMng.GetInstance().GetCurrentSequence(), SEQID.TOWN, 0 );
			}
			else
			{
				SequenceMng.GetInstance().JumpSequence( SequenceMng.GetInstance().GetCurrentSequence(), SEQID.TITLE, 0 );
			}
		}


		//------------------------------------------------------------------------
		// エディットシーン参照
		//------------------------------------------------------------------------
		public AvatarEditScene GetAvatarEditScene()
		{
			// Null before OnInit and after OnTerm.
			return editScene_;
		}


		//========================================================================
		// 内部メソッド
		//========================================================================
		//------------------------------------------------------------------------
		// シーンの UI を有効にする
		//------------------------------------------------------------------------
		void SetSceneUIEnable( MODE mode, bool isEnable )
		{
			// Each of these helpers maps a MODE to its scene and skips null scenes; NUM or any
			// other value does nothing.
			switch ( mode )
			{
			case MODE.PROFILE:
				if( profScene_ != null ) profScene_.SetUIEnable( isEnable );
				break;
			case MODE.EDIT:
				if( editScene_ != null ) editScene_.SetUIEnable( isEnable );
				break;
			case MODE.CONFIRM:
				if( confScene_ != null ) confScene_.SetUIEnable( isEnable );
				break;
			}
		}


		//------------------------------------------------------------------------
		// シーンの表示をセットする
		//------------------------------------------------------------------------
		void SetSceneDisp( MODE mode, bool isDisp )
		{
			// The two-argument form passes isImmediately false; only the mode switch in Update and
			// OnInit's setup pass true.
			SetSceneDisp( mode, isDisp, false );
		}
		void SetSceneDisp( MODE mode, bool isDisp, bool isImmediately )
		{
			switch ( mode )
			{
			case MODE.PROFILE:
				if( profScene_ != null ) profScene_.SetDisp( isDisp, isImmediately );
				break;
			case MODE.EDIT:
				if( editScene_ != null ) editScene_.SetDisp( isDisp, isImmediately );
				break;
			case MODE.CONFIRM:
				if( confScene_ != null ) confScene_.SetDisp( isDisp, isImmediately );
				break;
			}
		}


		//------------------------------------------------------------------------
		// シーンの操作をセットする
		//------------------------------------------------------------------------
		void SetSceneOperate( MODE mode, bool isOperate )
		{
			switch ( mode )
			{
			case MODE.PROFILE:
				if( profScene_ != null ) profScene_.SetOperate( isOperate );
				break;
			case MODE.EDIT:
				if( editScene_ != null ) editScene_.SetOperate( isOperate );
				break;
			case MODE.CONFIRM:
				if( confScene_ != null ) confScene_.SetOperate( isOperate );
				break;
			}
		}


		//------------------------------------------------------------------------
		// ホームナビゲーションバーのモードを準備する
		//------------------------------------------------------------------------
		void SetupHomeNaviBarMode()
		{
			// Bar mode per screen: AvatarProfile on the profile screen unless its confirm view is
			// open, AvatarEdit while editing, None on the confirm screen. A null profile scene in
			// PROFILE mode also leaves None.
			HomeNaviBar.Mode homeNaviBarMode = HomeNaviBar.Mode.None;
			switch ( mode_ )
			{
			case MODE.PROFILE:
				if( profScene_ != null )
				{
					if( profScene_.IsConfirmViewing() == true )
					{
						homeNaviBarMode = HomeNaviBar.Mode.None;
					}
					else
					{ 
						homeNaviBarMode = HomeNaviBar.Mode.AvatarProfile;
					}
				}
				break;
			case MODE.EDIT:
				homeNaviBarMode = HomeNaviBar.Mode.AvatarEdit;
				break;
			case MODE.CONFIRM:
				homeNaviBarMode = HomeNaviBar.Mode.None;
				break;
			}
			// Set every frame before the home scene updates, so the bar follows mode_ changes made
			// in the previous Update.
			homeScene_.GetHomeNaviBar().SetMode( homeNaviBarMode );
		}


		//------------------------------------------------------------------------
		// ホームナビゲーションバーの結果を配信する
		//------------------------------------------------------------------------
		void DispatchHomeNaviBarResult()
		{
			bool isBackKey = false;
			// On Android the Escape key, which Unity reports for the back button, counts as a
			// press of button ID 0.
			if( UnityEngine.Application.platform == RuntimePlatform.Android )
			{
				if( UnityEngine.Input.GetKeyDown( KeyCode.Escape ) == true )
				{
					isBackKey = true;
				}
			}
			// Button IDs 0 through 27 are checked in order. The first decided one resets all bar
			// buttons and is sent to the current scene, so at most one command is dispatched per
			// frame.
			for( int i = 0; i < 28; ++i )
			{
				bool isDecide = homeScene_.GetHomeNaviBar().IsButtonDecide( (HomeNaviBar.BTN_ID)( i ) );
				if( i == 0 )
				{
					isDecide |= isBackKey;
				}
				if( isDecide == true )
				{
					homeScene_.GetHomeNaviBar().ResetAllButton();
					DispatchHomeNaviBarButtonCommandToScene( mode_, (HomeNaviBar.BTN_ID)( i ) );
					break;
				}
			}
		}


		//------------------------------------------------------------------------
		// ホームナビゲーションバーボタンコマンドをシーンに渡す
		//------------------------------------------------------------------------
		void DispatchHomeNaviBarButtonCommandToScene( MODE mode, HomeNaviBar.BTN_ID id )
		{
			switch( mode )
			{
			case MODE.PROFILE:
				if( profScene_ != null ) profScene_.DoHomeNaviBarButtonCommand( id );
				break;
			case MODE.EDIT:
				if( editScene_ != null ) editScene_.DoHomeNaviBarButtonCommand( id );
				break;
			case MODE.CONFIRM:
				if( confScene_ != null ) confScene_.DoHomeNaviBarButtonCommand( id );
				break;
			}
		}


		//------------------------------------------------------------------------
		// シーンを更新
		//------------------------------------------------------------------------
		void UpdateScene( MODE mode )
		{
			switch( mode )
			{
			case MODE.PROFILE:
				if( profScene_ != null ) profScene_.Update();
				break;
			case MODE.EDIT:
				if( editScene_ != null ) editScene_.Update();
				break;
			case MODE.CONFIRM:
				if( confScene_ != null ) confScene_.Update();
				break;
			}
		}
	}
}
