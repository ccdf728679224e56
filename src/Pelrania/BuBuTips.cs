/*
 * Lets the player tap an attendant avatar to get a message window. Update polls the attendant's
 * hit area, and a tap opens either a caller-supplied repeat message or the next rotating tip key.
 * mw_ holds the open window; while it is open, Update only waits for it to end, then destroys it,
 * calls EndTips and clears the tap. startTips_ defers StartTips to the next Update after a window
 * is created. Subclasses override InitTips, GetTips, StartTips and EndTips to change the key list,
 * save counter and which input is locked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using solritor;

namespace Pelrania
{
public class BuBuTips : MonoBehaviour
{
	private static string[] tips_ = new string[] {
		"MES_TipsAutoBattle01",
		"MES_TipsFollow01",
		"MES_TipsFollow02",
		"MES_TipsFollow03",
		"MES_TipsTimeline01",
		"MES_TipsTimeline02"
	};

	/// <summary>
	/// Receives a freshly created, empty window and fills it. While repeatMessage is set, taps
	/// reshow this content instead of advancing the tips.
	/// </summary>
	public delegate void RepeatMessage( MessageWindow mw );

	public RepeatMessage	repeatMessage = null;
	/// <summary>
	/// Set whenever a window is opened; the next Update consumes it to run StartTips exactly once.
	/// </summary>
	private bool			startTips_		= false;
	[SerializeField]
	private int				tipsNo_ = 0;
	[SerializeField]
	private AvatarController	ac_ = null;
	[SerializeField]
	private MessageWindow	mw_ = null;
	[SerializeField]
	private int				touchCount_ = 0;

	//=========================================================
	// public:
	//=========================================================
	public int touchCount			{ get { return touchCount_; } set { touchCount_ = value; } }

	//=========================================================
	// MonoBehaviour.
	//=========================================================
	void Start()
	{
		ac_ = GetComponent<AvatarController>();
		InitTips();
	}

	//---------------------------------------------------------
	void Update()
	{
		// Each guard returns early until the avatar, its attendant model and its hit area all
		// exist.
		if( ac_ == null ) {
			return;
		}
		AttendantModel attendant = ac_.GetAttendantModel();
		if( attendant == null ) {
			return;
		}
		AvatarAtari atari = attendant.GetAtari();
		if( atari == null ) {
			return;
		}

		if( mw_ != null ) {
			if( startTips_ ) {
				StartTips();
				startTips_ = false;
			}
			// While the window is still showing, taps are not polled, so a second window cannot
			// open over it.
			if( mw_.isEnd == false ) {
				return;
			}
			MessageWindow.Destroy( mw_ );
			mw_ = null;
			EndTips();
			// Drops any tap made while the window was up, so closing does not immediately reopen a
			// window.
			atari.ResetButton();
		}

		if( atari.IsButtonDecide() ) {
			atari.ResetButton();
			touchCount_++;
			StartSituationalMessage();
		}
	}

	//---------------------------------------------------------
	// リピートメッセージができるか.
	//---------------------------------------------------------
	public bool IsStartableRepeatMessage()
	{
		if( repeatMessage == null ) {
			return false;
		}
		if( mw_ != null ) {
			return false;
		}
		return true;
	}

	//---------------------------------------------------------
	// シチュエーションメッセージができるか.
	//---------------------------------------------------------
	public bool IsStartableSituationalMessage()
	{
		// Order matters. A busy dialog blocks everything, but an available repeat message is
		// allowed even during a running scenario.
		if( DialogWindowMng.GetInstance().IsBusy() ) {				// 会話中.
			return false;
		}
		if( IsStartableRepeatMessage() ) {							// リピートメッセージができる.
			return true;
		}

		if( EventManager.IsScenarioRunning() ) {					// イベント/シナリオ中.
			return false;
		}

		return true;
	}

	//---------------------------------------------------------
	// メッセージウィンドウ表示.
	//---------------------------------------------------------
	public bool StartSituationalMessage()
	{
		if( !IsStartableSituationalMessage() ) {						// 停止中.
			return false;
		}

		if( DispRepeatMessage() ) {								// 同じメッセージを表示する.
			return true;
		}
		// GetTips advances and saves the counter, so each accepted tap uses up one tip.
		mw_ = MessageWindow.Create( ac_, EventUty.mwOffsetAttendant, GetTips(), null, 13, 3, true, true );
		startTips_ = true;
		return true;
	}

	//---------------------------------------------------------
	// メッセージウィンドウ表示.
	//---------------------------------------------------------
	public void Message( string label, IList<string> presetText = null, int w = 13, int h = 3, bool cursor = true, bool inCamera = true )
	{
		// Reuses an open window by replacing its text instead of stacking a second one.
		if( mw_ == null ) {
			mw_ = MessageWindow.Create( ac_, EventUty.mwOffsetAttendant, label, presetText, w, h, cursor, inCamera );
		}
		else {
			mw_.Message( label, presetText, w, h, cursor, inCamera );
		}
		startTips_ = true;
	}

	//---------------------------------------------------------
	// リピートメッセージ.
	//---------------------------------------------------------
	public bool DispRepeatMessage()
	{
		if( !IsStartableRepeatMessage() ) {							// 停止中.
			return false;
		}
		// Opens with empty text; the repeatMessage callback supplies the content.
		mw_ = MessageWindow.Create( ac_, EventUty.mwOffsetAttendant, string.Empty, null, 13, 3, true, true );
		repeatMessage( mw_ );
		startTips_ = true;
		return true;
	}

	//---------------------------------------------------------
	protected virtual void InitTips()
	{
		tipsNo_ = GameSave.GetCounter( "BuBuTipsNo" );
	}

	//---------------------------------------------------------
	protected virtual string GetTips()
	{
		if( tipsNo_ < 0 || tipsNo_ >= tips_.Length ) {
			tipsNo_ = 0;
		}
		string key = tips_[tipsNo_];
		tipsNo_++;
		GameSave.SetCounter( "BuBuTipsNo", tipsNo_ );
		GameSave.Save( false );
		return key;
	}

	//---------------------------------------------------------
	protected virtual void StartTips()
	{
		EventManager.SetTownOperate( false );
		EventManager.GetTownScene().FollowingCamera( true );
		// Player and attendant are halted so neither walks off while the tip is on screen.
		if( AvatarController.myAvatar ) {
			AvatarController.myAvatar.StopWalking();
		}
		if( AvatarController.myAttendant ) {
			AvatarController.myAttendant.StopWalking();
		}
	}

	//---------------------------------------------------------
	protected virtual void EndTips()
	{
		EventManager.SetTownOperate( true );
	}

	//---------------------------------------------------------
	void OnDestroy()
	{ 
		// Closes a window still open when this component is destroyed, so it does not outlive its
		// owner.
		if(mw_) {
			MessageWindow.Destroy( mw_ );
			mw_ = null;
		}
	}
}
}
