/*
 * Each Update runs four steps in a fixed order. First it copies the open keyboard into the name
 * field and closes the keyboard when input is done or the user touches elsewhere. Then it reads
 * the gender, job and name-field buttons, handles the end of the confirmation dialog, and pushes
 * the selection, display and operate state into the parts. Gender and job are kept here as enum
 * values whose integers are the button indices; the name is kept only by the name field. Init must
 * run before Update, because ProcOperate and SetupDisp use the parts without null checks.
 */
using UnityEngine;

namespace Pelrania
{

using DlgRetCode = DialogWindow.DlgResult;

/// <summary>
/// First step of avatar creation: name, gender and job on one screen. The bar's NEXT opens a
/// yes/no confirmation and Yes moves on to the edit scene; RETURN leaves avatar creation.
/// </summary>
public class AvatarProfileScene
{
	// メンバ
	private AvatarProfileName	name_;			// 名前入力欄
	private AvatarProfileGender	genderParts_;	// 性別ボタン
	private AvatarProfileJob	jobParts_;		// 職業ボタン
	private DialogWindow		dlgWin_;		// 確認ダイアログ
	private UIKeyboard			keyboard_;		// 名前入力キーボード
	private string				keepName_;		// キーボードを開く前の名前
	private PlayerGender		gender_;		// 選択中の性別
	private PlayerJob			job_;			// 選択中の職業
	private bool				isConfirm_;		// 確認ダイアログ表示中か
	private bool				isDisp_;		// 表示状態か
	private bool				isOperate_;		// 操作状態か

	// 更新
	public void Update()
	{
		// ProcOperate and ProcConfirm read keyboard_ and isConfirm_ as the steps before them left
		// them. SetupDisp comes last so the parts show this frame's selection and operate state.
		ProcKeyboard();
		ProcOperate();
		ProcConfirm();
		SetupDisp();
	}

	// 初期化
	public void Init()
	{
		this.name_ = AvatarProfileName.Create();
		solritor.Debug.Assert( this.name_ != null );
		this.genderParts_ = new AvatarProfileGender();
		this.jobParts_ = new AvatarProfileJob();
		// One dialog is made here with empty text and reused for every confirmation;
		// DoHomeNaviBarButtonCommand fills in its presets each time.
		this.dlgWin_ = DialogWindowMng.GetInstance().CreateDialogWindow( 0, string.Empty );
		solritor.Debug.Assert( this.dlgWin_ != null );
		this.keyboard_ = null;
		// StartProfile does not reset these, so a return to the profile keeps whatever was last
		// chosen.
		this.gender_ = PlayerGender.Male;
		this.job_ = PlayerJob.Warrior;
		this.isConfirm_ = false;
		// Starts hidden at once and not operable; the owner turns display and operation on.
		SetDisp( false, true );
		SetOperate( false );
	}

	// 終了
	public void Term()
	{
		// Passing false restores the name kept before the keyboard opened, so an unfinished edit
		// is dropped.
		CloseKeyboard( false );
		if( this.dlgWin_ != null ){
			DialogWindowMng.GetInstance().DestroyDialogWindow( this.dlgWin_ );
			this.dlgWin_ = null;
		}
		if( this.jobParts_ != null ){
			this.jobParts_.PreDestroy();
			this.jobParts_ = null;
		}
		if( this.genderParts_ != null ){
			this.genderParts_.PreDestroy();
			this.genderParts_ = null;
		}
		AvatarProfileName.Destroy( this.name_ );
		this.name_ = null;
	}

	// UI有効状態セット
	public void SetUIEnable( bool isUIEnable )
	{
		if( this.name_ != null ) this.name_.SetUIEnable( isUIEnable );
		if( this.genderParts_ != null ) this.genderParts_.SetUIEnable( isUIEnable );
		if( this.jobParts_ != null ) this.jobParts_.SetUIEnable( isUIEnable );
		if( this.dlgWin_ != null ) this.dlgWin_.SetUIEnable( isUIEnable );
	}

	// 表示状態セット
	public void SetDisp( bool isDisp, bool isImmediately )
	{
		// isDisp_ is kept because SetupDisp applies it to the three parts again every frame; the
		// dialog gets it only here.
		this.isDisp_ = isDisp;
		if( this.name_ != null ) this.name_.SetDisp( isDisp, isImmediately );
		if( this.genderParts_ != null ) this.genderParts_.SetDisp( isDisp, isImmediately );
		if( this.jobParts_ != null ) this.jobParts_.SetDisp( isDisp, isImmediately );
		if( this.dlgWin_ != null ) this.dlgWin_.SetDisp( isDisp, isImmediately );
	}

	// 操作状態セット
	public void SetOperate( bool isOperate )
	{
		// isOperate_ reaches the parts only through SetupDisp, where it is combined with
		// isConfirm_.
		this.isOperate_ = isOperate;
		if( this.dlgWin_ != null ) this.dlgWin_.SetOperate( isOperate );
	}

	// プロフィール入力開始（選択中の内容は残す）
	public void StartProfile()
	{
		// Drops an open keyboard edit and cancels a pending confirmation. Because isConfirm_ is
		// cleared, ProcConfirm never acts on that dialog's result.
		CloseKeyboard( false );
		if( this.isConfirm_ ){
			this.dlgWin_.CancelDialog();
			this.isConfirm_ = false;
		}
	}

	// 確認ダイアログ表示中か
	public bool IsConfirmViewing()
	{
		return this.isConfirm_;
	}

	// 入力内容
	public string GetPlayerName()
	{
		return ( this.name_ != null )? this.name_.GetPlayerName() : string.Empty;
	}
	public PlayerJob GetPlayerJob()
	{
		return this.job_;
	}
	public PlayerGender GetPlayerGender()
	{
		return this.gender_;
	}

	// HOMEのナビバーのボタンコマンド実行
	public void DoHomeNaviBarButtonCommand( HomeNaviBar.BTN_ID id )
	{
		AvatarEditSeqObj seqObj = (AvatarEditSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
		// While the keyboard is open either button only closes it.
		if( this.keyboard_ != null ){
			// NEXT keeps the typed name; RETURN restores the name from before the keyboard opened.
			CloseKeyboard( id != HomeNaviBar.BTN_ID.RETURN );
			return;
		}
		if( id == HomeNaviBar.BTN_ID.RETURN ){
			SoundManager.Play( "CANCEL01" );
			seqObj.ChangeToEnd();
		}else if( id == HomeNaviBar.BTN_ID.NEXT ){
			// A name is required before moving on.
			if( string.IsNullOrEmpty( GetPlayerName() ) ){
				SoundManager.Play( "CANCEL01" );
				return;
			}
			SoundManager.Play( "KET02" );
			// Presets 0 to 2 fill the confirmation text: the name, then the gender and job display
			// texts looked up by enum name. For example, gender Male gives the key
			// "MES_Gender_Male".
			this.dlgWin_.SetPresetText( 0, GetPlayerName() );
			this.dlgWin_.SetPresetText( 1, TextMng.GetTextObj( "MES_Gender_" + this.gender_ ).GetDispText() );
			this.dlgWin_.SetPresetText( 2, TextMng.GetTextObj( "MES_Job_" + this.job_ ).GetDispText() );
			this.dlgWin_.SetFullWidth( true );
			this.dlgWin_.StartDialog( DialogWindow.DlgType.YesNo, "MES_AvatarProfile_Confirm", null, null, null );
			this.dlgWin_.SetPos( new Vector3( 0.0f, -400.0f, 0.0f ) );
			this.dlgWin_.SetTailAlign( DialogWindow.TailAlign.Bottom );
			this.dlgWin_.SetTailDisp( false );
			this.dlgWin_.SetForefront( true );
			this.dlgWin_.SetTransparent( false );
			// From here on, ProcOperate ignores the buttons and SetupDisp keeps the parts
			// inoperable. This lasts until ProcConfirm sees the dialog end or StartProfile cancels
			// it.
			this.isConfirm_ = true;
		}
	}



	////////////////////////////////////////////////////////////////////////
	// 以下プライベート処理

	// 名前入力
	private void ProcKeyboard()
	{
		if( this.keyboard_ == null || this.name_ == null ) return;
		// The field follows the keyboard text every frame, with the uncommitted IME text shown
		// separately.
		this.name_.SetPlayerName( this.keyboard_.text );
		this.name_.inputtingText = this.keyboard_.ime;
		// A touch outside the keyboard ends input like done.
		if( this.keyboard_.done || solritor.Pad.IsTouchOn() ){
			// Only a cancelled keyboard restores the old name; done, or a touch without cancel,
			// keeps the typed text.
			CloseKeyboard( !this.keyboard_.wasCanceled );
		}
	}

	// キーボードを閉じる（isDecide でなければ元の名前に戻す）
	private void CloseKeyboard( bool isDecide )
	{
		// Doing nothing when no keyboard is open lets Term and StartProfile call this
		// unconditionally.
		if( this.keyboard_ == null ) return;
		if( isDecide ){
			SoundManager.Play( "KET02" );
		}else{
			SoundManager.Play( "CANCEL01" );
			this.name_.SetPlayerName( this.keepName_ );
		}
		this.keyboard_.Terminate();
		this.keyboard_ = null;
		this.name_.inputting = false;
		this.name_.inputtingText = string.Empty;
	}

	// ボタン処理
	private void ProcOperate()
	{
		// No buttons are read while the confirmation or the keyboard is open.
		if( this.isConfirm_ || this.keyboard_ != null ) return;
		for( int i = 0; i < (int)AvatarProfileGender.BTN_ID.NUM; ++i ){
			if( this.genderParts_.IsButtonDecide( (AvatarProfileGender.BTN_ID)i ) ){
				// The reset clears the decide state so each press is handled once. The loop index
				// becomes the gender value, so AvatarProfileGender.BTN_ID must list buttons in
				// PlayerGender order; the same holds for jobs below.
				this.genderParts_.ResetAllButton();
				SoundManager.Play( "KET01" );
				this.gender_ = (PlayerGender)i;
			}
		}
		for( int i = 0; i < (int)AvatarProfileJob.BTN_ID.NUM; ++i ){
			if( this.jobParts_.IsButtonDecide( (AvatarProfileJob.BTN_ID)i ) ){
				this.jobParts_.ResetAllButton();
				SoundManager.Play( "KET01" );
				this.job_ = (PlayerJob)i;
			}
		}
		if( this.name_.IsButtonDecide( AvatarProfileName.BTN_ID.FORM ) ){
			this.name_.ResetAllButton();
			SoundManager.Play( "KET02" );
			// The current name seeds the keyboard and is kept so a cancel can put it back.
			this.keepName_ = this.name_.GetPlayerName();
			this.keyboard_ = new UIKeyboard( this.keepName_, TouchScreenKeyboardType.Default, true );
			this.name_.inputting = true;
			this.name_.inputtingText = string.Empty;
		}
	}

	// 確認ダイアログの結果
	private void ProcConfirm()
	{
		// Clearing the flag before reading the result makes sure each dialog is acted on once.
		if( !this.isConfirm_ || !this.dlgWin_.IsDialogEnd() ) return;
		this.isConfirm_ = false;
		// Only Decide moves on to the edit scene; any other result leaves the profile open with
		// its choices kept.
		if( this.dlgWin_.GetDialogResult() == DlgRetCode.Decide ){
			AvatarEditSeqObj seqObj = (AvatarEditSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
			seqObj.ChangeToEdit();
		}
	}

	// 表示処理設定
	private void SetupDisp()
	{
		// The keyboard does not switch the parts off here; ProcOperate just skips them while it is
		// open.
		bool isPartsOperate = this.isOperate_ && !this.isConfirm_;
		for( int i = 0; i < (int)AvatarProfileGender.BTN_ID.NUM; ++i ){
			// Exactly one button per group shows pressed: the one whose index equals the selected
			// enum value.
			this.genderParts_.SetButtonPress( (AvatarProfileGender.BTN_ID)i, i == (int)this.gender_ );
		}
		for( int i = 0; i < (int)AvatarProfileJob.BTN_ID.NUM; ++i ){
			this.jobParts_.SetButtonPress( (AvatarProfileJob.BTN_ID)i, i == (int)this.job_ );
		}
		this.name_.SetDisp( this.isDisp_ );
		this.name_.SetOperate( isPartsOperate );
		this.name_.ManualUpdate();
		this.genderParts_.SetDisp( this.isDisp_ );
		this.genderParts_.SetOperate( isPartsOperate );
		this.genderParts_.Update();
		this.jobParts_.SetDisp( this.isDisp_ );
		this.jobParts_.SetOperate( isPartsOperate );
		this.jobParts_.Update();
	}
};

}
