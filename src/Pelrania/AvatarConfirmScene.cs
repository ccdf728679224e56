/*
 * Runs the last confirmation step of avatar creation or re-editing. It shows a yes/no dialog,
 * sends either a new-player registration or a face update to the server, then plays a finishing
 * motion, a sound and a fade before ending the avatar edit sequence. Init builds the model and
 * dialog, and StartConfirm arms the Confirm step. Each Update runs one pass of the ProcStep
 * sub-step machine, then SetupDisp positions and updates the model. Network callbacks move the
 * sub-step forward while ProcStep idles in its waiting sub-steps, and Term releases the dialog and
 * model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using solritor;

namespace Pelrania
{

using DlgRetCode = DialogWindow.DlgResult;

public class AvatarConfirmScene
{
	// 定数
	const int PRE_DECIDE_ANIM_TIME = 15;
	/// <summary>
	/// Both timings are counted in ProcStep calls, because subStepCount_ goes up by one per pass.
	/// </summary>
	const int POST_DECIDE_ANIM_TIME = 15;
	
	// ステップ
	enum Step
	{
		None,
		Confirm,
		Num,
	}

	// メンバ
	private PlayerData		player_;		// プレイヤーデータ
	private bool			isReedit_;		// 再編集か
	private AvatarModel 	model_;			// アバターモデル
	private DialogWindow	dlgWin_;		// ダイアログウィンドウ
	/// <summary>
	/// Only Confirm does any work in ProcStep, so the scene stays idle at None until StartConfirm
	/// is called.
	/// </summary>
	private Step			step_;			// ステップ
	private int 			subStep_;		// サブステップ
	/// <summary>
	/// This is reset to 0 by ChangeStep and ChangeSubStep and incremented at the end of each
	/// Confirm pass, so it counts passes since the last sub-step change.
	/// </summary>
	private int 			subStepCount_;	// サブステップカウント
	private bool 			isDisp_;		// 表示状態か
	private bool 			isOperate_;		// 操作状態か

	// コンストラクタ
	public AvatarConfirmScene( PlayerData player )
	{
		this.player_ = player;
		this.isReedit_ = false;
		this.model_ = null;
		this.dlgWin_ = null;
	}
	
	// 更新
	public void Update()
	{
		ProcStep();
		SetupDisp();
	}

	// 初期化
	public void Init( bool isReedit )
	{
		this.isReedit_ = isReedit;
		// The model is always built from player_; the stored face is applied on top only when
		// re-editing, so a new avatar starts from the model's own default face.
		this.model_ = new AvatarModel( this.player_, null );
		solritor.Debug.Assert( this.model_ != null );
		if( this.isReedit_ ){
			this.model_.SetFaceData( this.player_.FaceData );
		}
		this.model_.StartAnim( AvatarModel.AnimType.Wait );
		this.dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow( 0, string.Empty );
		solritor.Debug.Assert( this.dlgWin_ != null );
		// The scene starts hidden, non-operable and idle, so the caller must call SetDisp,
		// SetOperate and StartConfirm itself.
		ChangeStep( Step.None );
		SetDisp( false );
		SetOperate( false );
	}

	// 終了
	public void Term()
	{
		if( this.dlgWin_ != null ){
			DialogWindowMng.GetInstance().DestroyDialogWindow( this.dlgWin_ );
			this.dlgWin_ = null;
		}
		if( this.model_ != null ){
			this.model_.PreDestroy();
			this.model_ = null;
		}
	}
	
	// UI有効状態セット
	public void SetUIEnable( bool isUIEnable )
	{
		if( this.dlgWin_ != null ) this.dlgWin_.SetUIEnable( isUIEnable );
	}

	// 表示状態セット
	public void SetDisp( bool isDisp )
	{
		// Shorthand for a non-immediate change.
		SetDisp( isDisp, false );
	}

	// 表示状態セット
	public void SetDisp( bool isDisp, bool isImmediately )
	{
		this.isDisp_ = isDisp;
		if( this.model_ != null ) this.model_.SetDisp( this.isDisp_, isImmediately );
		if( this.dlgWin_ != null ) this.dlgWin_.SetDisp( this.isDisp_, isImmediately );
	}

	// 操作状態セット
	public void SetOperate( bool isOperate )
	{
		this.isOperate_ = isOperate;
		// Only the dialog takes the operate flag; the model is not affected.
		if( this.dlgWin_ != null ) this.dlgWin_.SetOperate( this.isOperate_ );
	}



	////////////////////////////////////////////////////////////////////////
	// ボタン処理

	// HOMEのナビバーのボタンコマンド実行
	public void DoHomeNaviBarButtonCommand( HomeNaviBar.BTN_ID id )
	{
	   	// The cast requires the current sequence to be an AvatarEditSeqObj.
	   	AvatarEditSeqObj seqObj = (AvatarEditSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
	   	
		// The button id is not read, so every navi-bar button cancels the dialog and returns to
		// editing.
		this.dlgWin_.CancelDialog();
		seqObj.ChangeToEdit();
	}



	////////////////////////////////////////////////////////////////////////
	// UI処理

	// アバターに職業の初期装備を適用
	public void ApplyPlayerJobToAvatarEquipment()
	{
		if( this.player_ != null && this.model_ != null ){
			// This rewrites player_'s own equipment before the model is refreshed from it, so the
			// change outlives this scene.
			PlayerDataHelper.SetupInitialEquipmentByJob( this.player_ );
			this.model_.RefreshEquipment( this.player_ );
		}
	}

	// アバターに顔データを適用
	public void SetAvatarFaceData( AFLFaceData faceData )
	{
		if( this.model_ != null ){
			this.model_.SetFaceData( faceData );
		}
	}

	// 決定
	public void StartConfirm()
	{
		ChangeStep( Step.Confirm );
	}



	////////////////////////////////////////////////////////////////////////
	// 以下プライベート処理

	// ステップ変更
	private void ChangeStep( Step step )
	{
		this.step_ = step;
		// A step change always restarts at sub-step 0 with a zeroed counter.
		this.subStep_ = 0;
		this.subStepCount_ = 0;
	}

	// サブステップ変更
	private void ChangeSubStep( int subStep )
	{
		this.subStep_ = subStep;
		this.subStepCount_ = 0;
	}
	
	// 各ステップ
	private void ProcStep()
	{
		switch( step_ ){
		case Step.Confirm:
			switch( subStep_ ){
			case 0:
				// 画面フェード完了を待つ
				if( !FadeMng.GetInstance().IsFading() ){
					// 所属、性別、職業置き換え
					if( this.player_ != null ){
						// Preset slots 0 to 2 get the name and the localized gender and job texts,
						// whose keys are built by appending the raw Gender and Job values to fixed
						// prefixes.
						this.dlgWin_.SetPresetText( 0, this.player_.Name );
						this.dlgWin_.SetPresetText( 1, TextMng.GetTextObj( "MES_Gender_" + this.player_.Gender ).GetDispText() );
						this.dlgWin_.SetPresetText( 2, TextMng.GetTextObj( "MES_Job_" + this.player_.Job ).GetDispText() );
					}
					// フル表示
					this.dlgWin_.SetFullWidth( true );
					// 決定確認開始
					if( this.isReedit_ ){
						this.dlgWin_.StartDialog( DialogWindow.DlgType.YesNo, "MES_AvatarEdit_Confirm_Reedit", null, null, null );
					}else{
						this.dlgWin_.StartDialog( DialogWindow.DlgType.YesNo, "MES_AvatarEdit_Confirm", null, null, null );
					}
					// Position, tail and enter settings are applied after StartDialog.
					this.dlgWin_.SetPos( new Vector3( 0.0f, -400.0f, 0.0f ) );
					this.dlgWin_.SetTailAlign( DialogWindow.TailAlign.Bottom );
					this.dlgWin_.SetTailDisp( false );
					this.dlgWin_.SetForefront( true );
					this.dlgWin_.SetTransparent( false );
					this.dlgWin_.SetEnterType( DialogWindow.EnterType.Upward );
					ChangeSubStep( 1 );
				}
				break;
			case 1:
				// 決定確認完了を待つ
				if( this.dlgWin_.IsDialogEnd() ){
					AvatarEditSeqObj seqObj = (AvatarEditSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
					// Any result other than Decide sends the player back to the edit sequence.
					if( this.dlgWin_.GetDialogResult() == DlgRetCode.Decide ){
						if( this.isReedit_ ){
							// 新アバター登録
							if( this.player_ != null && this.model_ != null ){
								// サーバーとの通信開始
								IDictionary faceMap = new Dictionary<string, object>();
								PlayerDataHelper.SerializeFace( faceMap, this.model_.GetFaceData() );

								// The fade ratio set here is put back to 0.0 in the request
								// callback.
								FadeMng.GetInstance().SetFadeRatio( -0.5f );
								NetRequest request = NetRequestFactory.BuildSetAvatarRequest( this.player_.PlayerID, faceMap );
								request.Block = true;
								request.Callback += delegate(IDictionary<string,object> response ) {
									// フェードが完全に解除されるまで待つ
									FadeMng.GetInstance().SetFadeRatio( 0.0f );

									// 自パーティの場合は選択プレイヤーデータにも反映
									PlayerData player = PlayerMng.GetInstance().MyPlayer;
									// The face is copied from player_, not from the model, into
									// the party's own player record.
									if( player != null ) player.FaceData.CopyFrom( this.player_.FaceData );
									
									// The callback jumps straight to the finishing animation and
									// skips sub-step 10, which only a new registration goes
									// through.
									ChangeSubStep( 20 );
								};
								NetServiceLocator.GetService().SendRequest( request );
								// Sub-step 2 does nothing, so from here only the callback moves
								// the machine on.
								ChangeSubStep( 2 );
							}
						}else{
							// ローカルセーブをクリア
							GameSave.Clear();
							// 新アバター登録
							if( this.player_ != null && this.model_ != null ){
								// サーバーとの通信開始
								IDictionary faceMap = new Dictionary<string, object>();
								PlayerDataHelper.SerializeFace( faceMap, this.model_.GetFaceData() );
							
								FadeMng.GetInstance().SetFadeRatio( -0.5f );
								NetRequest request = NetRequestFactory.BuildRegisterPlayerRequest( this.player_.Name, this.player_.Job, this.player_.Gender, faceMap );
								request.Block = true;
								request.Callback += delegate(IDictionary<string, object> response) {
									ChangeSubStep( 10 );	// 新規登録後の処理を開始させる
								};
								NetServiceLocator.GetService().SendRequest( request );
								// 待機ステップ
								ChangeSubStep( 2 );
							}else{
								// With no player or model, the registration is skipped and the
								// sequence ends at once, after the local save has already been
								// cleared.
								seqObj.ChangeToEnd();
							}
						}
					}else{
						seqObj.ChangeToEdit();
					}
				}
				break;
			case 2:
				// 通信完了を待つ
				break;
			case 10:
				// プレイヤーを作成したタイミングでユーザーIDが変わるため確認。
				// ※リクエストでは取れない
				if( GameSave.IsPlayerIDValid() ){
					// パーティをリプリカパーティで上書きする
					PlayerMng.GetInstance().PartyPlayers.DeletePlayerAll();
					// The party is filled with only this player so that SaveReplicaParty stores
					// it, then emptied again, so the live party list is empty afterwards.
					PlayerMng.GetInstance().PartyPlayers.AddPlayer( this.player_ );
					PlayerDataHelper.SaveReplicaParty();
					PlayerMng.GetInstance().PartyPlayers.DeletePlayerAll();
					
					// サーバーのプレイヤーのロケーションデータ保存
					TownDataHelper.TownInfo info = TownDataHelper.SearchTownInfoByTownType( TownType.Nappar );
					// The location request uses GameSave.PlayerID, which was confirmed valid
					// above, not the ID on player_.
					NetRequest request = NetRequestFactory.BuildSetLocationRequest( GameSave.PlayerID, info.townID );
					request.Block = true;
					request.Callback += delegate(IDictionary<string, object> response) {
						// フェードが完全に解除されるまで待つ
						FadeMng.GetInstance().SetFadeRatio( 0.0f );

						ChangeSubStep( 20 );
					};
					NetServiceLocator.GetService().SendRequest( request );
					// The local location is set as soon as the request is sent, without waiting
					// for its callback.
					TownData.Town.CurrentLocation = info.townID;
					
					// 通信完了を待つ
					ChangeSubStep( 11 );
				}
				break;
			case 11:
				// Waits here for the location callback to switch to 20.
				break;
			case 20:
				// アバター完了アニメ開始
				if( subStepCount_ >= PRE_DECIDE_ANIM_TIME ){
					// 決定モーション
					if( this.model_ != null ){
						this.model_.StartAnim( AvatarModel.AnimType.Attack );
					}

					// SEを鳴らす
					if( this.player_ != null ){
						EquipmentData rightHand = this.player_.GetEquip( PlayerEquipSlot.RightHand );
						if( rightHand != null ){
							if( rightHand.Type == EquipmentItemType.Knife ){
								// No sound plays when the right hand is empty; a knife plays one
								// sound and every other weapon type plays the other.
								SoundManager.Play( "knife01" );
							}else{
								SoundManager.Play( "ken01" );
							}
						}
					}
					
					ChangeSubStep( 21 );
				}
				break;
			case 21:
				// モーション終了待たないと再生できないモーションが存在するため終了待ち
				if( this.model_ != null && this.model_.IsAnimEnd() ){
					// BattleWait starts only after IsAnimEnd reports the Attack motion finished.
					this.model_.StartAnim( AvatarModel.AnimType.BattleWait );
		
					// ChangeSubStep leaves the counter at 0, and the increment below makes it 1,
					// so the POST_DECIDE_ANIM_TIME check of 15 passes on the fifteenth following
					// pass.
					ChangeSubStep( 22 );
				}
				break;
			case 22:
				// モーションを状態にするまでの時間待ち
				if( subStepCount_ >= POST_DECIDE_ANIM_TIME ){
					// ホワイトアウトフェード開始
					FadeMng.GetInstance().StartFade( -1.0f, 32 );
					ChangeSubStep( 23 );
				}
				break;
			case 23:
				// フェード終了待ち
				if( !FadeMng.GetInstance().IsFading() ){
					AvatarEditSeqObj seqObj = (AvatarEditSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
					// The edit sequence is ended only after the fade started in sub-step 22 has
					// finished.
					seqObj.ChangeToEnd();
				}
				break;
			}
			// This runs after every Confirm sub-step, including one just changed, so the new
			// sub-step's count starts at 1.
			subStepCount_++;
			break;
		}
	}



	////////////////////////////////////////////////////////////////////////
	// 表示系処理

	// 表示処理設定
	private void SetupDisp()
	{
		if( this.model_ != null ){
			// X=0の中央、Y=デバイスごとに違うので自動計算した後にオフセット
			Vector2 resolution = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();
			// X is always 0 because it is multiplied by 0.0; Y is a quarter of the scaled height
			// below centre, for example 1280 / 2 * -0.25 = -160.
			Vector3 modelPos = new Vector3( resolution.x / resRatio * 0.0f, resolution.y / resRatio * -0.25f, -10.0f );
			Vector3 modelScale = new Vector3( 1.25f, 1.25f, 1.0f );
			// The display flag is pushed to the model on every Update, never as an immediate
			// change.
			this.model_.SetDisp( this.isDisp_ );
			this.model_.SetPos( modelPos );
			this.model_.SetScale( modelScale );
			this.model_.Update();
		}
	}
};

}
