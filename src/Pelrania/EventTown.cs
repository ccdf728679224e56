/*
 * Base behaviour for a town event. Each frame it waits until the avatar, attendant, scrolling
 * background, town scene and player data are all available, then hands control to a subclass's
 * LaunchScenario. Subclasses override InitSituation, SetSpotCallback and the two launch methods.
 * They run scenarios through InitScenario and TermScenario, with Scenario_Message as a ready-made
 * one-message scenario. scenarioStart_ gates Update while a scenario runs. Disabling the parent
 * object stops the running coroutines, tears the scenario down and clears the spot callback, so
 * the event initialises again when shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FullInspector;

namespace Pelrania
{
    public class EventTown : BaseBehavior
    {
        // デリゲートタイプ
        public delegate void DelegateTermScenario();
        // デリゲートイベント
        public event EventTown.DelegateTermScenario onTermScenario;
	protected AvatarController myAvatar_ = null;
	protected AvatarController myAttendant_ = null;
	protected ScrollBg scrollBg_ = null;
	
	[ShowInInspector] [SerializeField]
	protected bool scenarioStart_ = false;
	
	protected bool isEnterMyAvatar_ = false;
	
	protected bool haveDisable_ = false;
	protected bool isInitialized_ = false;
	protected bool isSetup_ = false;

	protected bool requestTermScenario_ = false;

	protected TownSeqObj townSeqObj_ = null;
	protected TownScene townScene_ = null;

	protected MessageWindow mw_ = null;
	protected DialogWindow dlg_ = null;
	
	public string scenarioState_ = string.Empty;

	protected PlayerData myPlayerData_ = null;

	protected bool isGreeted_ = false;
	
	public EventTown ()
	{
	}

	private void OnTriggerEnter2D (Collider2D c)
	{
		if (c.tag == "MyAvatar")
		{
			isEnterMyAvatar_ = true;
		}
	}

	private void OnTriggerExit2D (Collider2D c)
	{
	}

	/// <summary>
	/// Reacts only when the parent itself is inactive. It resets isInitialized_ so InitSituation
	/// runs again on the next Update, and clears the attendant's repeat message.
	/// </summary>
	void OnDisable ()
	{
		if (transform.parent.gameObject.activeSelf == false)
		{
			haveDisable_ = true;
			isInitialized_ = false;
			if (scenarioStart_ == true)
			{
				// 実行中のイベントを停止する
				EventManager.scenario.StopAllCoroutines();
				// 終了時の後始末
				TermScenario();
				scenarioStart_ = false;
			}
			if (myAttendant_ != null)
			{
				BuBuTips bubuTips = myAttendant_.GetComponent<BuBuTips>();
				if(bubuTips != null)
				{
					bubuTips.repeatMessage = null;
				}
			}
			ResetSpotCallback();
		}
	}

	void Start ()
	{
	}
	
	void Update ()
	{
		// requestTermScenario_ lets other code ask for a teardown, which then happens at the start
		// of the next frame.
		if (requestTermScenario_ == true)
		{
			TermScenario();
			requestTermScenario_ = false;
		}
		if (scenarioStart_ == true)
		{
			return;
		}
		if (isInitialized_ == false)
		{
			InitSituation();
			isInitialized_ = true;
		}
		// Setup is retried every frame until it succeeds. When the main avatar is absent but the
		// other parts are found, the attendant-only launch runs instead. Both launch methods keep
		// being called each frame until InitScenario sets scenarioStart_.
		if (Setup() == true)
		{
			LaunchScenario();
		}
		else if(IsAttendantOnly() == true)
		{
			LaunchScenario_AttendantOnly();
		}
		// The greeting waits until Setup has found the attendant.
		if (myAttendant_ == null)
		{
			return;
		}
		// シナリオが始まっていなかったら、繰り返しのメッセージを開始
		if(isGreeted_ == false && scenarioStart_ == false)
		{
			// myAttendant_ is set here, since Update returns above while it is null.
			BuBuTips bubuTips = myAttendant_.GetComponent<BuBuTips>();
			if(bubuTips != null)
			{
				bubuTips.DispRepeatMessage();
			}
		}
		// Set after the first frame in which the attendant exists, so the repeat message is
		// started at most once for this component.
		isGreeted_ = true;
	}
	
	/// <summary>
	/// Fetches missing references on each call. The town sequence and scene are re-read every time,
	/// and SetSpotCallback runs again on each call while the scene exists. Returns true only when
	/// every reference is set and no scenario is running.
	/// </summary>
	private bool Setup ()
	{
		if (myAvatar_ == null)
		{
			myAvatar_ = AvatarController.myAvatar;
		}
		if (myAttendant_ == null)
		{
			myAttendant_ = AvatarController.myAttendant;
		}
		if (scrollBg_ == null)
		{
			GameObject go = GameObject.Find ("ScrollBg_");
			if (go != null) {
				scrollBg_ = go.GetComponent <ScrollBg> ();
			}
		}
		townSeqObj_ = SequenceMng.GetTownSeqObj();
		if (townSeqObj_ != null)
		{
			townScene_ = townSeqObj_.GetTownScene();
		}
		if (townScene_ != null)
		{
			SetSpotCallback();
		}
		if (PlayerMng.GetInstance() != null)
		{
			myPlayerData_ = PlayerMng.GetInstance().MyPlayer;
		}
		if (scrollBg_ != null && myAvatar_ != null && myPlayerData_ != null && myAttendant_ != null && 
            townSeqObj_ != null && townScene_ != null && scenarioStart_ == false)
		{
			isSetup_ = true;
			return true;
		}
		isSetup_ = false;
		return false;
	}

	/// <summary>
	/// Same check as Setup, but it requires the main avatar to be absent and ignores the town
	/// scene.
	/// </summary>
	private bool IsAttendantOnly()
	{
		// メインアバターのセットアップは参照しない（消したから）
		if (scrollBg_ != null && myAvatar_ == null && myPlayerData_ != null && myAttendant_ != null && townSeqObj_ != null)
		{
			return true;
		}
		return false;
	}

	virtual protected void InitSituation ()
	{
	}

	private void ResetSpotCallback()
	{
		if (townScene_ != null)
		{
			townScene_.decidingSpot = null;
		}
	}

	virtual protected void SetSpotCallback ()
	{
	}

	protected void BuBuTipsMessage (string label, IList<string> presetText = null, int w = 13, int h = 3, bool cursor = true, bool inCamera = true)
	{
		if(myAttendant_ != null)
		{	
			BuBuTips bubuTips = myAttendant_.GetComponent<BuBuTips>();
			if(bubuTips != null)
			{
				bubuTips.Message(label, presetText, w, h, cursor, inCamera);
			}
		}
	}

	virtual protected void LaunchScenario ()
	{
	}

	virtual protected void LaunchScenario_AttendantOnly ()
	{
	}
	
	/// <summary>
	/// Marks the scenario as running, replaces any previous message window with a fresh one on the
	/// attendant, and raises the attendant's speedMax to 250.
	/// </summary>
	protected void InitScenario ()
	{
		EventManager.ScenarioRunning(true);
		scenarioStart_ = true;
		if(mw_ != null)
		{
			MessageWindow.Destroy(mw_);
			mw_ = null;
		}
		mw_ = MessageWindow.Create(myAttendant_, EventUty.mwOffsetAttendant, string.Empty);
		myAttendant_.speedMax = 250f;
	}

	/// <summary>
	/// Undoes the scenario state. It notifies onTermScenario subscribers first, destroys the dialog
	/// and message windows, re-enables touch, town operation, scrolling and auto-follow, resets the
	/// townsmen and clears the running flags. It uses townScene_, scrollBg_ and myAttendant_
	/// directly, so Setup must have set them.
	/// </summary>
	protected void TermScenario ()
	{
		// デリゲートタイプを実行
		if(onTermScenario != null)
		{
			onTermScenario();
		}
		if(dlg_ != null)
		{
			DialogWindowMng.GetInstance().DestroyDialogWindow(dlg_);
			dlg_ = null;
		}
		MessageWindow.Destroy(mw_);
		mw_ = null;
		townScene_.SetForbidTouchObject(false);
		EventManager.SetTownOperate(true);
		scrollBg_.MoveScrollPos(false);
		myAttendant_.AutoAttendant(true);
		AvatarController.ExcludeFrom(false);
		Townsman.ResetAll();
		scenarioStart_ = false;
		EventManager.ScenarioRunning(false);
		Debug.Log ("Scenario is finished.");
	}

	/// <summary>
	/// Coroutine that shows one message and waits until the window reports isEnd. If flag is
	/// non-empty, it sets and uploads that flag before the teardown.
	/// </summary>
	protected IEnumerator Scenario_Message(string mes, List<string> presetText = null, string flag = "")
	{
		InitScenario();
		EventManager.SetTownOperate(false);
		mw_.Message(mes, presetText);
		while(mw_.isEnd == false)
		{
			yield return null;
		}
		if(flag != string.Empty)
		{
			EventFlag.Set(flag, true);
			EventFlag.Upload(flag);
		}
		TermScenario();
	}
    }
}
