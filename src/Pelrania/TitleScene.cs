/*
 * Runs the title screen as a per-frame state machine: Update first runs the handler for the
 * current state and then refreshes the menu, logo and map parts. The states normally go Start
 * (make sure assets exist through a temporary DataDownloader component), Net (start the Facebook
 * service, check reachability and whether the server allows login), Load (create the menu and
 * queue any server message), Enter (fade in, create the map), LoadData (wait for downloads, load
 * data, bundles and text, log in, load the logo), Main (wait for START or Facebook login), Notice
 * (claim stamina exp), then Leave, PostNet, Unload, End and finally None. Server requests and
 * dialogs finish later in callbacks, which move the state or step forward or set the netDone_,
 * messageDone_ and getPartyDone_ flags. IsNetDone combines those flags, and it holds the logo
 * animation and the START button until the network work is finished. ChangeState resets step_ and
 * stepCount_, so each handler starts at step 0.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Pelrania {
	public class TitleScene {

		// ステート.
		private enum State {
			/// <summary>
			/// None means idle and has no handler in ProcState, so IsBusy returns false only here.
			/// Num has no handler either.
			/// </summary>
			None = 0,
			Start,
			Net,
			LoadData,
			Load,
			Enter,
			Main,
			Notice,
			Leave,
			PostNet,
			Unload,
			End,
			Num
		};

		// 最大再試行回数
		private const int MaxRetries = 3;

		// ロードを行うアセットバンドルの名前
		private static readonly string[] LoadBundleList = new string[] {
			"avatar_prefabs",
			"enemy",
			"armor_icon",
			"consumable_icon",
			"enemy_icon",
			"ing_icon",
			// stamp はドット絵チャットで使います.
			"stamp",
			"result",
		};

		// メニュー.
		private TitleMenu	menu_	= null;
		// ロゴ.
		private TitleLogo	logo_	= null;
		// マップ.
		private TitleMap	map_	= null;
		// ステート.
		private TitleScene.State	state_			= State.None;
		// ステートのステップ.
		private int					step_			= 0;
		// ステートのステップ数をカウントする変数.
		private int					stepCount_		= 0;
		// 表示フラグ.
		private bool		isDisp_		= false;
		// 操作フラグ.
		private bool		isOperate_	= false;

		// 通信を再試行した回数
		private int retryCount_ = 0;

		// 通信が終わったかどうか
		private bool netDone_ = false;
		/// <summary>
		/// Starts true and is cleared only in ParseLoginResponse just before the town and party
		/// requests, so IsNetDone is not blocked on the paths that never fetch a party, such as the
		/// invalid player ID path in Login.
		/// </summary>
		private bool getPartyDone_ = true;
		/// <summary>
		/// Starts true and is cleared only by DisplayServerMessage, so the title is held only when
		/// a server message is actually shown.
		/// </summary>
		private bool messageDone_ = true;
		private bool getTimeDone_ = false;
		private bool getTimelineDone_ = false;

		// サーバメッセージ
		private string message_ = null;

		// 通信中ダイアログ.
		private DialogWindow		dialog_		= null;


		#region 公開メソッド

		// 更新.
		public void Update() {
			// ステート処理.
			ProcState();
			// 表示処理.
			SetupDisp();
		}

		// 初期化
		public void Init() {
			// 各部オブジェクトをクリアして、念の為に破棄しておく.
			menu_	= null;
			logo_	= null;
			map_	= null;
			// 初期化.
			ChangeState(State.None);
			// The parts were just cleared, so SetUIEnable reaches nothing here, while SetDisp and
			// SetOperate still record isDisp_ and isOperate_ for parts created later.
			SetUIEnable(false);
			SetDisp(false);
			SetOperate(false);
			// BGM.
			PlayBGM(true);
		}

		// 終了処理.
		public void Term() {
			// BGM終了.
			PlayBGM(false);
			// 各ステータスの終了が終わっていない可能性があるので、終了処理を強制させる.
			End();
		}

		// UIの有効/無効.
		public void SetUIEnable(bool isUIEnable) {
			// The flag is only forwarded to parts that exist now and is not stored, so a menu,
			// logo or map created after this call does not receive it.
			if (menu_ != null) menu_.SetUIEnable(isUIEnable);
			if (logo_ != null) logo_.SetUIEnable(isUIEnable);
			if (map_  != null) map_.SetUIEnable(isUIEnable);
		}

		// 表示/非表示.
		public void SetDisp(bool isDisp)
		{
			SetDisp(isDisp, false);
		}
		public void SetDisp(bool isDisp, bool isImmediately) {
			// Stored so that SetupMenuDisp, SetupLogoDisp and SetupMapDisp can reapply it every
			// frame. Those calls use the one-argument part overloads, so isImmediately affects
			// only this call.
			isDisp_ = isDisp;
			if (menu_ != null) menu_.SetDisp(isDisp_, isImmediately);
			if (logo_ != null) logo_.SetDisp(isDisp_, isImmediately);
			if (map_  != null) map_.SetDisp(isDisp_, isImmediately);
		}

		// 操作に対する反応を有効/無効.
		public void SetOperate(bool isOperate) {
			// Only the menu takes the operate flag. SetupMenuDisp also reapplies isOperate_ every
			// frame, so a menu created after this call still gets it.
			isOperate_ = isOperate;
			if (menu_ != null) menu_.SetOperate(isOperate_);
		}
		#endregion


		#region 非公開メソッド
		// 表示設定.
		private void SetupDisp() {
			// メニュー.
			SetupMenuDisp();
			// ロゴ.
			SetupLogoDisp();
			// マップ.
			SetupMapDisp();
		}

		// メニュー作成.
		private void CreateMenu() {
			// Any previous menu goes through PreDestroy first, so calling CreateMenu twice does
			// not leave the old menu alive.
			DestroyMenu();
			menu_	= new TitleMenu();
			solritor.Debug.Assert(menu_ != null);
		}

		// メニュー破棄.
		private void DestroyMenu() {
			// Does nothing when no menu exists, which lets CreateMenu and ProcUnload call it
			// without checking first.
			if (menu_ != null) {
				menu_.PreDestroy();
				menu_ = null;
			}
		}

		// メニュー表示設定.
		private void SetupMenuDisp() {
			if (menu_ != null) {
				// ボタンごとの設定.
				menu_.SetButtonDisp(	TitleMenu.BTN_ID.START, IsMenuStartButtonDisp());
				// START is visible once the logo has reached its Wait step, and it can be pressed
				// only in Main while IsNetDone is true.
				menu_.SetButtonOperate(	TitleMenu.BTN_ID.START, IsMenuStartButtonOperate());
				
				// The Facebook button shows only when START shows and either Facebook is not
				// logged in or the saved player ID is invalid. It can be pressed at any point
				// during Main.
				menu_.SetButtonDisp(	TitleMenu.BTN_ID.FACEBOOK_LOGIN, IsMenuFacebookLoginButtonDisp());
				menu_.SetButtonOperate(	TitleMenu.BTN_ID.FACEBOOK_LOGIN, IsMenuFacebookLoginButtonOperate());

				// メニューの表示/操作.
				menu_.SetDisp(isDisp_);
				// These flags are pushed every frame, so changes made through the public SetDisp
				// and SetOperate reach the menu even when it was created afterwards.
				menu_.SetOperate(isOperate_);

				// The menu updates before the logo and map because SetupDisp calls SetupMenuDisp
				// first. The map comment below notes that this order avoids flicker.
				menu_.Update();
			}
		}

		// マップ作成.
		private void CreateMap() {
			DestroyMap();
			map_	= new TitleMap();
			solritor.Debug.Assert(map_ != null);
			// The map begins at Start. SetupMapDisp changes its step only if that step is earlier
			// than Start.
			map_.ChangeStep(TitleMap.Step.Start);
		}

		// ロゴ作成.
		private void CreateLogo() {
			DestroyLogo();
			logo_	= new TitleLogo();
			solritor.Debug.Assert(logo_ != null);
			// Start is below LogoAppear, so the next SetupLogoDisp moves the new logo straight to
			// LogoAppear.
			logo_.ChangeStep(TitleLogo.Step.Start);
		}

		// マップ破棄.
		private void DestroyMap() {
			if (map_ != null) {
				map_.PreDestroy();
				map_ = null;
			}
		}

		// ロゴ破棄.
		private void DestroyLogo() {
			if (logo_ != null) {
				logo_.PreDestroy();
				logo_ = null;
			}
		}

		// ロゴの表示設定.
		private void SetupLogoDisp() {
			if (logo_ != null) {
				// モデルが出ていない場合は表示.
				if (logo_.GetStep() < TitleLogo.Step.LogoAppear) {
					// This runs on the first frame after CreateLogo. Later steps are never moved
					// backwards here.
					logo_.ChangeStep(TitleLogo.Step.LogoAppear);
				}
				// ロゴ表示ステップが終了したら次へ.
				if (logo_.GetStep() == TitleLogo.Step.LogoAppear && logo_.IsLogoAppearStepDone() && IsNetDone()) {
					// The logo waits at LogoAppear until its own animation has finished and
					// IsNetDone is true, meaning downloads, login, party fetch and any server
					// message dialog are all done. This gate is what holds the title screen until
					// the network work is complete.
					logo_.ChangeStep(TitleLogo.Step.AvatarStop);
				}
				// 待機状態のステップが終了したら次へ.
				if (logo_.GetStep() == TitleLogo.Step.AvatarStop && logo_.IsAvatarStopStepDone()) {
					// Reaching Wait makes START visible through IsMenuStartButtonDisp, and the
					// menu's entry animation starts in the same frame.
					logo_.ChangeStep(TitleLogo.Step.Wait);
					if (menu_ != null) { menu_.StartEnter(); }
					// 完全にスリープに落ちないように.
					// セッションの持続時間と関係なくスリープになってしまう問題に対応.
					solritor.Sleep.Enable(20.0F);
				}
				// The display flag is applied after the step changes above, so a step change and
				// visibility take effect in the same Update.
				logo_.SetDisp(isDisp_);
				// 更新.
				logo_.Update();
			}
		}

		// マップの表示設定.
		private void SetupMapDisp() {
			if (map_ != null) {
				// The map's step is moved to Wait only if it is earlier than Start. A map made by
				// CreateMap starts at Start and is not changed here.
				if (map_.GetStep() < TitleMap.Step.Start) {
					map_.ChangeStep(TitleMap.Step.Wait);
				}
				// Like the menu and logo, the map gets the stored display flag every frame instead
				// of only when SetDisp is called.
				map_.SetDisp(isDisp_);
				// 更新; 先にメニューを更新しないとちらつく時があるので注意.
				map_.Update();
			}
		}

		#endregion

		// 処理中か.
		public bool IsBusy() {
			// True from Start() until the state machine returns to None through ProcEnd, End or
			// Init.
			return state_ != State.None;
		}

		// 開始.
		public void Start() {
			// Init leaves the scene at None, so nothing runs in ProcState until this is called.
			ChangeState(State.Start);
		}

		// 終了.
		public void End() {
			// Unload and End run in this call whatever state is current, so Term can tear down the
			// parts even partway through loading. ProcUnload moves the state to End and ProcEnd
			// moves it to None.
			ProcUnload();
			ProcEnd();
			ChangeState(State.None);
		}

		public void PlayBGM(bool isPlay) {
			// With the BGM_OFF option saved, a play request becomes a stop, so Init stops the
			// track instead of starting it.
			isPlay = isPlay && !GameSave.GetOption ("BGM_OFF");
	
			if (isPlay) {
				// The title track loops at half volume until PlayBGM(false) from ProcLeave or
				// Term.
				SoundManager.Play ("SD_BGM03").Loop(true).Volume(0.5f);
			} else {
				SoundManager.Stop ("SD_BGM03", 0.2f);
			}
		}

		// ステートの変更.
		private void ChangeState(State state) {
			// Resetting step_ to 0 means every state handler starts at its first case after a
			// transition, including transitions made from network callbacks.
			state_ = state;
			step_ = 0;
			stepCount_ = 0;
		}
		// ステートのステップの変更.
		private void ChangeStep(int step) {
			// Only the step and its counter change. ProcStart assigns step_ directly, which leaves
			// stepCount_ as it was.
			step_ = step;
			stepCount_ = 0;
		}

		// ステート処理.
		private void ProcState() {
			// None and Num have no case and do nothing. LoadData step 5, ProcNet step 1 and
			// ProcMain step 2 also have no case, so those steps are idle waits for callbacks.
			switch (state_) {
			case State.Start:
				ProcStart();
				break;
			case State.Net:
				ProcNet();
				break;
			case State.Load:
				ProcLoad();
				break;
			case State.Enter:
				ProcEnter();
				break;
			case State.LoadData:
				ProcLoadData();
				break;
			case State.Main:
				ProcMain();
				break;
			case State.Notice:
				ProcNotice();
				break;
			case State.Leave:
				ProcLeave();
				break;
			case State.PostNet:
				ProcPostNet();
				break;
			case State.Unload:
				ProcUnload();
				break;
			case State.End:
				ProcEnd();
				break;
			}
			// Counts ProcState calls since the last ChangeState or ChangeStep, including frames
			// spent in states that do nothing.
			stepCount_++;
		}

		// 開始処理.
		private void ProcStart() {
			// Step 0 runs once. Step 10 polls for the download started there, and step 20 cleans
			// up and moves to Net.
			switch (step_) {
			case 0:
				// DLコンポーネントを追加
				var downloader = WorldController.GetGameObject().AddComponent<DataDownloader>();

				// アセットが揃っていない場合はダウンロードを開始して、完了を待つ.
				if (!downloader.IsAssetsAvailable()) {
					// The download runs in the component, and step 10 checks IsAssetsAvailable on
					// each frame until it is true.
					downloader.DownloadAssets();
					// Assigned directly rather than through ChangeStep, so stepCount_ is not
					// reset.
					step_ = 10;
				} else {
					step_ = 20;
				}

				break;
			case 10:
				// The component is looked up again each frame instead of kept in a field. It
				// exists because step 0 added it.
				if (WorldController.GetGameObject().GetComponent<DataDownloader>().IsAssetsAvailable()) {
					step_ = 20;
				}
				break;
			case 20:
				// 念のため解除.
				solritor.Sleep.Disable(0.0F);
				// Sets the same ratio that ProcLeave fades towards, so the fade to 0 in ProcEnter
				// starts from it.
				FadeMng.GetInstance().SetFadeRatio(-1.0F);

				// DLコンポーネントを削除
				GameObject.Destroy(WorldController.GetGameObject().GetComponent<DataDownloader>());

				// The temporary downloader was destroyed just above, before Net begins.
				ChangeState(State.Net);
				break;
			}
		}

		// 通信確認処理.
		private void ProcNet()
		{
			// Steps run 0, then 10, then 11. Step 11 goes to 1 after sending the connection check,
			// or to 2 when there is no network. Step 1 has no case, so ProcNet idles there until
			// CheckConnection's callback changes the state or a dialog callback resets the step to
			// 0.
			switch (step_)
			{
				case 0:
					// Step 10 polls IsSetupFinished on each frame until this startup has
					// completed.
					FacebookServiceLocator.Startup();
					this.ChangeStep(10);
					break;

				case 10:
					if (FacebookServiceLocator.GetService().IsSetupFinished)
					{
						this.ChangeStep(11);
					}
					break;

				case 11: // Facebookサービスロケーターの初期化が終わったので、通信確認をする
					// Cleared here so that IsNetDone stays false from the connection check until
					// LoadData step 0 finds that downloads are finished.
					netDone_ = false;

					// Any reachability other than NotReachable counts as online. The actual server
					// check happens in CheckConnection.
					if (NetServiceLocator.NetReachability != UnityEngine.NetworkReachability.NotReachable)
					{
						this.CheckConnection();
						this.ChangeStep(1);
					}
					else
					{
						this.ChangeStep(2);
					}
					break;

				case 2: // ネットワークに接続していない場合はメッセージを表示し、再度確認する
					// Input is turned off while the dialog is shown and turned back on in the
					// dialog callback.
					GameMain.SetOperate(false);

					DialogWindow netConnectionDialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, string.Empty);
					// Async dialogs do not block this step. Their result arrives through Callback,
					// so the step moves to 1 right after the dialog is set up.
					netConnectionDialog.Async = true;
					netConnectionDialog.SetFullWidth(false);
					netConnectionDialog.StartDialog(DialogWindow.DlgType.OK, NetErrorMessage.NoNetConnection.TextName, null, null, null, string.Empty, string.Empty, 0, 0, true);
					netConnectionDialog.Callback += (DialogWindow.DlgResult result, DialogWindow window) =>
					{
						DialogWindowMng.GetInstance().DestroyDialogWindow(netConnectionDialog);

						GameMain.SetOperate(true);

						// On Decide, the net service is started again and step 0 reruns Facebook
						// startup and the reachability check. The dialog was already destroyed at
						// the top of the callback.
						if (result == DialogWindow.DlgResult.Decide)
						{
							// もう一度初期化をやり直しすため、再初期化をかけて再度接続チェック処理を行う
							NetServiceLocator.Startup();
							this.ChangeStep(0);
						}
					};

					// Centered, tail hidden, in front and opaque. Every dialog in this class uses
					// the same setup after StartDialog.
					netConnectionDialog.SetPos(new Vector3(0, 0, 0));
					netConnectionDialog.SetTailAlign(DialogWindow.TailAlign.Center);
					netConnectionDialog.SetTailDisp(false);
					netConnectionDialog.SetForefront(true);
					netConnectionDialog.SetTransparent(false);
					netConnectionDialog.SetEnterType(DialogWindow.EnterType.None);

					// Step 1 has no case, so ProcNet waits there until the dialog callback moves
					// the step.
					this.ChangeStep(1);
					break;
			}
		}

		/// <summary>
		/// バージョンと通信確認をする
		/// </summary>
		private void CheckConnection()
		{
			// 接続確認の要求を送信する
			NetRequest request = NetRequestFactory.BuildCheckConnectionRequest();
			// A missing canLogin key, or a value that bool.Parse reads as false, goes to the
			// update dialog below. A value bool.Parse cannot read throws inside the callback.
			request.Callback += (IDictionary<string, object> data) =>
			{
				// ログインが許可されている場合のみ先に進む
				if (data.ContainsKey("canLogin") && bool.Parse(data["canLogin"].ToString()))
				{
					// メンテナンスメッセージを保存する
					this.message_ = (data.ContainsKey("message")) ? data["message"].ToString() : null;

					// サーバーにへの通信が成功した場合は、課金サービスを再接続する
					BillingServiceLocator.Startup();

					// 必要なアセットデータのダウンロードをアクティブにする
					if (data.ContainsKey("assetHashes"))
					{
						// The server sends the hash table as a JSON string inside the response, so
						// it is deserialized a second time with MiniJSON. Checksums are optional
						// and passed as null when absent.
						IDictionary assetHashes = MiniJSON.Json.Deserialize(data["assetHashes"].ToString()) as IDictionary;

						IDictionary assetChecksums = null;
						if (data.ContainsKey("checksums"))
						{
							assetChecksums = MiniJSON.Json.Deserialize(data["checksums"].ToString()) as IDictionary;
						}

						// Starts the asset downloads. ProcLoadData step 0 later polls
						// DataLoader.IsDownloading before it continues.
						DataLoader.DownloadLatestAssetFiles(assetHashes, assetChecksums);
					}

					// TOKENキーがある場合のみ
					if (data.ContainsKey("token") && data["token"] != null)
					{
						// Token handling is the same as in the Facebook login callback in
						// ProcMain: the token string and its expiration are stored on the net
						// service only when present and non-null.
						IDictionary<string, object> tokenData = data["token"] as IDictionary<string, object>;

						// UUIDを受けて保存する
						if (tokenData.ContainsKey("tokenString") && tokenData["tokenString"] != null)
						{
							NetServiceLocator.GetService().Token = tokenData["tokenString"].ToString();
						}

						if (tokenData.ContainsKey("expiration") && tokenData["expiration"] != null)
						{
							NetServiceLocator.GetService().TokenExpiration = TimelineDataHelper.GetDateTimeByNetString(tokenData["expiration"].ToString());
						}
					}

					// 通知サービスを開始する
					NotificationServiceLocator.Startup();

					// 接続チェックが終わったら、次の処理へ
					this.ChangeState(State.Load);
				}
				else
				{
					// Login is not allowed, so the update dialog is shown. ProcNet stays at step 1
					// until the dialog callback resets it.
					GameMain.SetOperate(false);

					DialogWindow updateDialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, string.Empty);
					updateDialog.Async = true;
					updateDialog.SetFullWidth(false);
					updateDialog.StartDialog(DialogWindow.DlgType.OK, NetErrorMessage.UpdateRequired.TextName, null, null, null, string.Empty, string.Empty, 0, 0, true);
					updateDialog.Callback += (DialogWindow.DlgResult result, DialogWindow window) =>
					{
						DialogWindowMng.GetInstance().DestroyDialogWindow(updateDialog);

						GameMain.SetOperate(true);

						// On Decide the review page opens and ProcNet returns to step 0, which
						// repeats Facebook startup, the reachability check and this request.
						if (result == DialogWindow.DlgResult.Decide)
						{
							// レビューページに飛ばす
							EventUty.OpenReviewPage();

							// 初期化をやり直しすため、再初期化をかけて再度接続チェック処理を行う
							this.ChangeStep(0);
						}
					};

					// Same layout as the other dialogs in this class.
					updateDialog.SetPos(new Vector3(0, 0, 0));
					updateDialog.SetTailAlign(DialogWindow.TailAlign.Center);
					updateDialog.SetTailDisp(false);
					updateDialog.SetForefront(true);
					updateDialog.SetTransparent(false);
					updateDialog.SetEnterType(DialogWindow.EnterType.None);
				}
			};
			// The response is handled only in the callback. ProcNet has already moved to step 1
			// and waits there.
			NetServiceLocator.GetService().SendRequest(request);
		}

		/// <summary>
		/// ネットワークサービスのエラーが発生した場合に、ダイアログを出して、アプリを終了する.
		/// </summary>
		private void TerminateDueToError(NetErrorMessage error)
		{
			// Input is turned off and is not turned back on in this method. Decide quits the
			// application, and any other result only destroys the dialog.
			GameMain.SetOperate(false);

			DialogWindow failureDialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
			failureDialog.Async = true;
			failureDialog.SetFullWidth(false);
			failureDialog.StartDialog(DialogWindow.DlgType.OK, error.TextName, null, null, null, string.Empty, string.Empty, 0, 0, true);
			failureDialog.Callback += (DialogWindow.DlgResult result, DialogWindow window) =>
			{
				DialogWindowMng.GetInstance().DestroyDialogWindow(failureDialog);

				// OKの場合はアプリを終了する
				if (result == DialogWindow.DlgResult.Decide)
				{
					// Quits on the OK result; other results leave the app running with input off.
					Application.Quit();
				}
			};

			failureDialog.SetPos(new Vector3(0, 0, 0));
			failureDialog.SetTailAlign(DialogWindow.TailAlign.Center);
			failureDialog.SetTailDisp(false);
			failureDialog.SetForefront(true);
			failureDialog.SetTransparent(false);
			failureDialog.SetEnterType(DialogWindow.EnterType.None);
		}

		// 読込処理.
		private void Login()
		{
			// プレイヤーIDが不正な場合は、通信せずに次の処理へ
			if (!GameSave.IsPlayerIDValid()) 
			{
				// With no valid player ID, no server login happens and the state moves to Main at
				// once. getPartyDone_ stays true, and netDone_ is set here, so START depends only
				// on messageDone_ and the logo.
				this.netDone_ = true;
				this.ChangeState(State.Main);
			}
			else
			{
				// ログインする
				NetRequest request = NetRequestFactory.BuildLoginRequest();
				// On success, ParseLoginResponse fills player data and ends by moving to Main. On
				// failure the state is left at LoadData step 5, which has no case, while the
				// dialog is shown.
				request.Callback += (IDictionary<string, object> response) =>
				{
					// The success key must be present and parse as true. Anything else, including
					// a missing key, takes the different-device dialog path.
					bool success = response.ContainsKey("success") && bool.Parse(response["success"].ToString());
					
					// ログインの応答にエラーが無い場合は、
					// レスポンスのデータをプレイヤーデータに反映させる
					if (success)
					{
						this.ParseLoginResponse(response);
					}
					else
					{
						// ログイン時の再発行用データを受け渡す
						string deviceID = response.ContainsKey("deviceID") ? response["deviceID"].ToString() : string.Empty;

						// エラーがあった場合は、ダイアログを表示させて、
						// 強制ログアウトをユーザーの意思に任せる
						GameMain.SetOperate(false);

						// A Yes/No dialog: Decide sends a forced logout using the deviceID from
						// the failed response, and the other answer shows the WillCloseGame
						// dialog, whose Decide quits the app.
						DialogWindow failureDialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
						failureDialog.Async = true;
						failureDialog.SetFullWidth(false);
						failureDialog.StartDialog(DialogWindow.DlgType.YesNo, NetErrorMessage.LoggedInOnDifferentDevice.TextName, null, null, null, string.Empty, string.Empty, 0, 0, true);
						failureDialog.Callback += (DialogWindow.DlgResult result, DialogWindow window) =>
						{
							DialogWindowMng.GetInstance().DestroyDialogWindow(failureDialog);

							if (result == DialogWindow.DlgResult.Decide)
							{
								// OKの場合は強制ログアウトを行う
								NetRequest request2 = NetRequestFactory.BuildLogoutRequest(deviceID);
								// The logout response is ignored here, and nothing in this path
								// changes the state afterwards.
								request2.Callback += (IDictionary<string, object> logoutResponse) =>
								{
								};
								NetServiceLocator.GetService().SendRequest(request2);
							}
							else
							{
								// NOなのでアプリケーションを終了する
								this.TerminateDueToError(NetErrorMessage.WillCloseGame);
							}
						};

						failureDialog.SetPos(new Vector3(0, 0, 0));
						failureDialog.SetTailAlign(DialogWindow.TailAlign.Center);
						failureDialog.SetTailDisp(false);
						failureDialog.SetForefront(true);
						failureDialog.SetTransparent(false);
						failureDialog.SetEnterType(DialogWindow.EnterType.None);
					}
				};
				// Only errors whose msgID matches PlayerDataNotFound end the app. Other error IDs,
				// and responses without an error key, are not handled here.
				request.ErrorCallback += (IDictionary<string, object> response) =>
				{
					if (response.ContainsKey("error"))
					{
						try
						{
							// The casts throw InvalidCastException when the error entry is not an
							// IDictionary. That case is logged and ends the app with
							// NetworkFailure.
							IDictionary errorInfo = (IDictionary)response["error"];

							// プレイヤーデータが見つからない場合は、アプリケーションを終了する
							if (errorInfo["msgID"].ToString() == (string)NetErrorMessage.PlayerDataNotFound)
							{
								this.TerminateDueToError(NetErrorMessage.PlayerDataNotFound);
							}
						}
						catch (System.InvalidCastException exc)
						{
							Debug.LogException(exc);
							this.TerminateDueToError(NetErrorMessage.NetworkFailure);
						}
					}
				};
				// Sent after both callbacks are attached, so neither outcome is missed.
				NetServiceLocator.GetService().SendRequest(request);
			}
		}

		/// <summary>
		/// The normal login path does not force a save. A save still happens when default equipment
		/// had to be filled in.
		/// </summary>
		private void ParseLoginResponse(IDictionary<string, object> response)
		{
			this.ParseLoginResponse(response, false);
		}	

		/// <summary>
		/// Builds a fresh PlayerData from response["playerData"] and makes it MyPlayer. It then
		/// loads shared tables (town, experience coefficients, stamina table, continue fee),
		/// restores any saved dungeon, starts the time, town and party, and follow requests, and
		/// moves to Main. The keys playerData, avatarParts, name, job, gender, levels, experience,
		/// expToNextLevel, totalExperience and inventory are read without a ContainsKey check,
		/// while the other fields are optional.
		/// </summary>
		private void ParseLoginResponse(IDictionary<string, object> response, bool forceSave)
		{
			// ログイン情報 -----
			IDictionary<string, object> playerDataInfo = response["playerData"] as IDictionary<string, object>;

			// プレイヤーデータを保持する
			PlayerData myPlayerData = new PlayerData();
			// The ID comes from the save, not the response. The Facebook path in ProcMain writes
			// GameSave.PlayerID before calling this.
			myPlayerData.PlayerID = GameSave.PlayerID;

			// パーツをパースする
			PlayerDataHelper.ParseFace(myPlayerData.FaceData, playerDataInfo["avatarParts"] as IDictionary);
			// Marks the face as loaded as soon as it is parsed, before the rest of the profile.
			myPlayerData.FaceDataReceived = true;

			// 名前
			myPlayerData.Name = playerDataInfo["name"] as string;

			// 職業
			myPlayerData.Job = (PlayerJob)System.Enum.Parse(typeof(PlayerJob), playerDataInfo["job"] as string);

			// 性別
			myPlayerData.Gender = (PlayerGender)System.Enum.Parse(typeof(PlayerGender), playerDataInfo["gender"] as string);

			// 各職レベル
			IDictionary<string, object> jobLevels = playerDataInfo["levels"] as IDictionary<string, object>;
			// Each key must be a PlayerJob member name, since Enum.Parse throws on an unknown
			// name. A key naming a job with value "12" sets that job's level to 12, and a null
			// value sets 0.
			foreach (KeyValuePair<string, object> kv in jobLevels)
			{
				PlayerJob job = (PlayerJob)System.Enum.Parse(typeof(PlayerJob), kv.Key);
				myPlayerData.SetLevel(job, kv.Value != null ? int.Parse(kv.Value.ToString()) : 0);
			}

			// 各職経験値
			IDictionary<string, object> jobExps = playerDataInfo["experience"] as IDictionary<string, object>;
			// Same key rules as the levels: an unknown job name throws, and null becomes 0.
			foreach (KeyValuePair<string, object> kv in jobExps)
			{
				PlayerJob job = (PlayerJob)System.Enum.Parse(typeof(PlayerJob), kv.Key);
				myPlayerData.SetExp(job, kv.Value != null ? int.Parse(kv.Value.ToString()) : 0);
			}

			// 各職レベルアップに必要な経験値
			IDictionary<string, object> jobLevelUpExps = playerDataInfo["expToNextLevel"] as IDictionary<string, object>;
			// Experience needed per job, with the same parsing rules as levels and experience.
			foreach (KeyValuePair<string, object> kv in jobLevelUpExps)
			{
				PlayerJob job = (PlayerJob)System.Enum.Parse(typeof(PlayerJob), kv.Key);
				myPlayerData.SetExpToNextLevel(job, kv.Value != null ? int.Parse(kv.Value.ToString()) : 0);
			}
			// Set after the table is filled, so the flag means all jobs in the response were
			// applied.
			myPlayerData.ExpsTNLReceived = true;

			// 各職の累積経験値
			IDictionary<string, object> jobTotalExps = playerDataInfo["totalExperience"] as IDictionary<string, object>;
			// Parsed as long, unlike the other per-job counters, because totals can grow past the
			// int range.
			foreach (KeyValuePair<string, object> kv in jobTotalExps)
			{
				PlayerJob job = (PlayerJob)System.Enum.Parse(typeof(PlayerJob), kv.Key);
				myPlayerData.SetTotalExp(job, kv.Value != null ? long.Parse(kv.Value.ToString()) : 0);
			}

			// イベントのフラグ
			if (playerDataInfo.ContainsKey("eventFlags") && playerDataInfo["eventFlags"] != null)
			{
				IDictionary<string, object> eventFlag = playerDataInfo["eventFlags"] as IDictionary<string, object>;
				foreach (KeyValuePair<string, object> kv in eventFlag)
				{
					// Flag values are passed through as raw response objects without any
					// conversion.
					myPlayerData.eventFlag.SetFlag(kv.Key, kv.Value);
				}
			}

			// 今いる街
			if (playerDataInfo.ContainsKey("currentLocation") && playerDataInfo["currentLocation"] != null)
			{
				// Written to the shared TownData, not to the player object.
				TownData.Town.CurrentLocation = playerDataInfo["currentLocation"] as string;
			}

			// 今いるダンジョン
			if (playerDataInfo.ContainsKey("currentDungeon") && playerDataInfo["currentDungeon"] != null)
			{
				// The server dungeon is set up first, so IsDungeonLoaded below and the later
				// LoadDungeonFromSaveData both see it.
				DungeonMng.GetInstance().SetupBattleData(playerDataInfo["currentDungeon"] as IDictionary);

				// ダンジョン進捗情報を比較して、新しい方を採用する
				if (DungeonMng.GetInstance().IsDungeonLoaded &&
					(playerDataInfo.ContainsKey("dungeonProgress") && playerDataInfo["dungeonProgress"] != null))
				{
					string serverJson = playerDataInfo["dungeonProgress"].ToString();
					if (!string.IsNullOrEmpty(serverJson))
					{
						IDictionary serverDungeonProgress = MiniJSON.Json.Deserialize(serverJson) as IDictionary;

						// When the comparison is below zero, the local progress is cleared and
						// every server key is copied in. Keys that exist only locally are dropped
						// rather than merged.
						if (GameSave.CompareDungeonProgressTo(serverDungeonProgress) < 0) // サーバーの方を採用
						{
							GameSave.DungeonProgress.Clear();
							foreach (object key in serverDungeonProgress.Keys)
							{
								string keyStr = key.ToString();
								GameSave.DungeonProgress.Add(keyStr, serverDungeonProgress[keyStr]);
							}
						}
					}
				}
			}

			// ダンジョンクリア回数
			myPlayerData.ClearDungeonClearTimes();
			// The records were cleared just above, so a response without dungeonClears leaves the
			// player with none, and a null value counts as 0.
			if (playerDataInfo.ContainsKey("dungeonClears") && playerDataInfo["dungeonClears"] != null)
			{
				IDictionary<string, object> dungeonClears = playerDataInfo["dungeonClears"] as IDictionary<string, object>;
				foreach (KeyValuePair<string, object> kv in dungeonClears)
				{
					myPlayerData.SetDungeonClearTimes(kv.Key, kv.Value != null ? int.Parse(kv.Value.ToString()) : 0);
				}
			}

			// ダンジョン最高階層記録.
			myPlayerData.ClearDungeonHighestFloor();
			// Same pattern as clear times: cleared first, then filled, with a null value read as
			// 0.
			if (playerDataInfo.ContainsKey("highestFloors") && playerDataInfo["highestFloors"] != null)
			{
				IDictionary<string, object> dungeonClears = playerDataInfo["highestFloors"] as IDictionary<string, object>;
				foreach (KeyValuePair<string, object> kv in dungeonClears)
				{
					myPlayerData.SetDungeonHighestFloor(kv.Key, kv.Value != null ? int.Parse(kv.Value.ToString()) : 0);
				}
			}

			// フォロー関連
			if (playerDataInfo.ContainsKey("followingListMax"))
			{
				// The following limit goes to the shared FollowData, while exchange slots go on
				// the player.
				FollowData.Follow.MaxFollowingSlots = int.Parse(playerDataInfo["followingListMax"].ToString());
			}
			if (playerDataInfo.ContainsKey("exchangeSlots"))
			{
				myPlayerData.ExchangeSlots = int.Parse(playerDataInfo["exchangeSlots"].ToString());
			}

			// プレゼントの受け取りフラグ
			if (playerDataInfo.ContainsKey("presentFlags") && playerDataInfo["presentFlags"] != null)
			{
				foreach (object flag in playerDataInfo["presentFlags"] as IList)
				{
					// Each flag is stored as its string form.
					myPlayerData.PresentFlags.Add(flag.ToString());
				}
			}

			// 仲の良さ
			if (playerDataInfo.ContainsKey("friendshipLevels") && playerDataInfo["friendshipLevels"] != null)
			{
				IDictionary<string, object> friendshipLevels = playerDataInfo["friendshipLevels"] as IDictionary<string, object>;
				foreach (KeyValuePair<string, object> kv in friendshipLevels)
				{
					// The value is parsed by its string form into FriendshipLevel, so a name or a
					// numeric string is accepted.
					myPlayerData.FriendshipLevels.Add(kv.Key, (FriendshipLevel)System.Enum.Parse(typeof(FriendshipLevel), kv.Value.ToString()));
				}
			}
			
			// マイベストフレンド: 仲の良さより後に設定する
			if (playerDataInfo.ContainsKey("bestFriend") && playerDataInfo["bestFriend"] != null)
			{
				// This must come after the friendship block because it looks up the best friend's
				// level there. An ID with no entry gets FriendshipLevel.None.
				myPlayerData.BestFriendID = playerDataInfo["bestFriend"].ToString();

				// マイベストフレンドの仲の良さのレベルもプロフィールから参照できるように記録しておく
				if (myPlayerData.FriendshipLevels.ContainsKey(myPlayerData.BestFriendID))
				{
					myPlayerData.BestFriendLevel = myPlayerData.FriendshipLevels[myPlayerData.BestFriendID];
				}
				else
				{
					myPlayerData.BestFriendLevel = FriendshipLevel.None;
				}
			}

			// クリア済みのクエスト
			if (playerDataInfo.ContainsKey("clearedQuests") && playerDataInfo["clearedQuests"] != null)
			{
				// Maps a city ID to the list of quest IDs cleared in it. Each ID is stored as its
				// string form.
				myPlayerData.ClearedQuests.Clear();

				IDictionary<string, object> serverClearedQuests = playerDataInfo["clearedQuests"] as IDictionary<string, object>;
				foreach (KeyValuePair<string, object> kv in serverClearedQuests)
				{
					string questCityID = kv.Key;

					List<string> questIDs = new List<string>();
					IList<object> serverQuestIDs = kv.Value as IList<object>;
					foreach (object id in serverQuestIDs)
					{
						questIDs.Add(id.ToString());
					}
					myPlayerData.ClearedQuests.Add(questCityID, questIDs);
				}
			}

			// 現在進行中のクエスト
			if (playerDataInfo.ContainsKey("currentQuests") && playerDataInfo["currentQuests"] != null)
			{
				myPlayerData.CurrentQuests.Clear();

				IDictionary<string, object> serverCurrentQuests = playerDataInfo["currentQuests"] as IDictionary<string, object>;
				foreach (KeyValuePair<string, object> kv in serverCurrentQuests)
				{
					// One current quest per key, stored as a string.
					myPlayerData.CurrentQuests.Add(kv.Key, kv.Value.ToString());
				}
			}

			// 現在完了済みのクエスト
			if (playerDataInfo.ContainsKey("completedQuests") && playerDataInfo["completedQuests"] != null)
			{
				myPlayerData.CompletedQuests.Clear();

				IList<object> serverCompletedQuests = playerDataInfo["completedQuests"] as IList<object>;
				foreach (object obj in serverCompletedQuests)
				{
					// A flat list of completed quest IDs.
					myPlayerData.CompletedQuests.Add(obj.ToString());
				}
			}
			
			// ログイン日数
			if (playerDataInfo.ContainsKey("loginDays") && playerDataInfo["loginDays"] != null)
			{
				// Applied only when present and non-null.
				myPlayerData.LoginDays = int.Parse(playerDataInfo["loginDays"].ToString());
			}

			// 討伐した敵
			if (playerDataInfo.ContainsKey("defeatedEnemies") && playerDataInfo["defeatedEnemies"] != null)
			{
				myPlayerData.DefeatedEnemies.Clear();

				IDictionary<string, object> defeatedEnemies = playerDataInfo["defeatedEnemies"] as IDictionary<string, object>;
				foreach (KeyValuePair<string, object> kv in defeatedEnemies)
				{
					// Enemy key to defeat count. The collection is cleared first, as with the
					// other server-owned records.
					myPlayerData.DefeatedEnemies.Add(kv.Key, int.Parse(kv.Value.ToString()));
				}
			}

			// 討伐した敵編成数
			if (playerDataInfo.ContainsKey("defeatedEnemyPartySizes") && playerDataInfo["defeatedEnemyPartySizes"] != null)
			{
				myPlayerData.DefeatedEnemyPartySizes.Clear();

				IDictionary<string, object> defeatedEnemyPartySizes = playerDataInfo["defeatedEnemyPartySizes"] as IDictionary<string, object>;
				foreach (KeyValuePair<string, object> kv in defeatedEnemyPartySizes)
				{
					// Same shape as the defeat counts, keyed the same way and cleared first.
					myPlayerData.DefeatedEnemyPartySizes.Add(kv.Key, int.Parse(kv.Value.ToString()));
				}
			}

			// 合成回数
			if (playerDataInfo.ContainsKey("synthesisCount") && playerDataInfo["synthesisCount"] != null)
			{
				myPlayerData.SynthesisCount.Clear();

				IDictionary<string, object> synthesisCount = playerDataInfo["synthesisCount"] as IDictionary<string, object>;
				foreach (KeyValuePair<string, object> kv in synthesisCount)
				{
					// Keys must be SynthesisType member names, since Enum.Parse throws on anything
					// else.
					myPlayerData.SynthesisCount.Add((SynthesisType)System.Enum.Parse(typeof(SynthesisType), kv.Key), int.Parse(kv.Value.ToString()));
				}
			}

			// 交換に関する記録
			if (playerDataInfo.ContainsKey("exchangeOffers") && playerDataInfo["exchangeOffers"] != null)
			{
				// Each exchange counter is applied independently. A missing key leaves the fresh
				// PlayerData's value.
				myPlayerData.ExchangeOffers = int.Parse(playerDataInfo["exchangeOffers"].ToString());
			}
			if (playerDataInfo.ContainsKey("exchangePurchases") && playerDataInfo["exchangePurchases"] != null)
			{
				myPlayerData.ExchangePurchases = int.Parse(playerDataInfo["exchangePurchases"].ToString());
			}
			if (playerDataInfo.ContainsKey("goldEarnedAtExchange") && playerDataInfo["goldEarnedAtExchange"] != null)
			{
				myPlayerData.GoldEarnedAtExchange = int.Parse(playerDataInfo["goldEarnedAtExchange"].ToString());
			}
			if (playerDataInfo.ContainsKey("goldSpentAtExchange") && playerDataInfo["goldSpentAtExchange"] != null)
			{
				myPlayerData.GoldSpentAtExchange = int.Parse(playerDataInfo["goldSpentAtExchange"].ToString());
			}

			if (playerDataInfo.ContainsKey("maxStamina") && playerDataInfo["maxStamina"] != null)
			{
				// Stamina fields go to the shared StaminaData, not the player. ProcNotice applies
				// the same keys again from the stamina claim response.
				StaminaData.SetMaxStamina(int.Parse(playerDataInfo["maxStamina"].ToString()));
			}
			if (playerDataInfo.ContainsKey("stamina") && playerDataInfo["stamina"] != null &&
				playerDataInfo.ContainsKey("staminaUseTime") && playerDataInfo["staminaUseTime"] != null)
			{
				// Reference stamina needs both the amount and the time of use. If either is
				// missing, neither is applied.
				StaminaData.SetupReferenceStamina(
					int.Parse(playerDataInfo["stamina"].ToString()),
					TimelineDataHelper.GetDateTimeByNetString(playerDataInfo["staminaUseTime"].ToString()));
			}
			if (playerDataInfo.ContainsKey("staminaExp") && playerDataInfo["staminaExp"] != null)
			{
				StaminaData.SetExp(int.Parse(playerDataInfo["staminaExp"].ToString()));
			}
			if (playerDataInfo.ContainsKey("staminaExpToNextLevel") && playerDataInfo["staminaExpToNextLevel"] != null)
			{
				StaminaData.SetExpToNextLevel(int.Parse(playerDataInfo["staminaExpToNextLevel"].ToString()));
			}
			if (playerDataInfo.ContainsKey("totalStaminaExp") && playerDataInfo["totalStaminaExp"] != null)
			{
				StaminaData.SetTotalExp(int.Parse(playerDataInfo["totalStaminaExp"].ToString()));
			}

			// 手持ちの装備品の情報を受けて保存する
			// プレイヤー情報に再度プレイヤーが持っている装備品を反映させる
			InventoryData.SetupInventory(playerDataInfo["inventory"] as IDictionary<string, object>, false);

			// 装備品をプレイヤーデータに反映する
			InventoryData.Inventory.ApplyEquipmentsToPlayer(myPlayerData);

			// この段階でプレイヤーデータを保存させる
			myPlayerData.SnapshotReceived = true;

			// クリアしたクエストを保存する
			PlayerDataHelper.SetupCompletedQuestsToPlayer(myPlayerData);
			
			// プレイヤーデータをプレイヤー管理情報に登録
			PlayerMng.GetInstance().MyPlayer = myPlayerData;
			// The same PlayerData instance is MyPlayer and is also in the town and timeline lists,
			// so LoadParty reuses it by identity for the player's own party entry.
			PlayerMng.GetInstance().TownPlayers.AddPlayer(myPlayerData);
			PlayerMng.GetInstance().TimelinePlayers.AddPlayer(myPlayerData, true); // We use timeline here instead of just map to get one with name display (to be consistent with what we would see from the perspective of other players)

			// 街の情報を受けて保存する
			if (response.ContainsKey("town") && response["town"] != null)
			{
				// Top-level response keys from here on are shared tables, not part of playerData.
				TownData.Town.SetupTown(response["town"] as IDictionary<string, object>);
			}

			// ExpCoefficient
			if (response.ContainsKey("a") && response["a"] != null &&
				response.ContainsKey("b") && response["b"] != null &&
				response.ContainsKey("c") && response["c"] != null)
			{
				// Applied only when all three coefficients are present and non-null.
				float a = float.Parse(response["a"].ToString());
				float b = float.Parse(response["b"].ToString());
				float c = float.Parse(response["c"].ToString());
				ExperienceData.SetupCoefficient(a, b, c);
			}

			// Stamina
			if (response.ContainsKey("stamina") && response["stamina"] != null)
			{
				// Stamina level table, separate from the player's stamina values set earlier.
				StaminaData.SetupExpToNextLevelTable(response["stamina"] as IDictionary<string, object>);
			}

			// Continue Require Gold
			if (response.ContainsKey("continueFee") && response["continueFee"] != null)
			{
				// Dungeon continue fee from the response, applied when present.
				DungeonMng.GetInstance().SetContinueFee(int.Parse(response["continueFee"].ToString()));
			}

			// ダンジョン情報が残ってたら、その情報を渡してダンジョンを復元させる
			if (GameSave.GetDungeonProgress("dungeon") != null)
			{
				// Runs only when a saved dungeon entry exists. It comes after SetupBattleData so
				// the start time comparison uses the server dungeon.
				this.LoadDungeonFromSaveData();
			}

			// サーバの時刻を取得する
			this.GetTime();

			// パーティ情報を取得する
			this.getPartyDone_ = false;
			// getPartyDone_ was cleared just before this. The town response calls LoadParty, and
			// that callback sets the flag true again, holding IsNetDone until then.
			this.GetPlayersInTown();

			// フォロワー一覧を取得
			this.GetFollowLists();

			// 装備が未設定の職には初期装備を設定する
			bool enableSave = false;
			// Jobs with no equipment in the save get their initial set. One filled job is enough
			// to trigger a save.
			foreach (PlayerJob job in System.Enum.GetValues(typeof(PlayerJob)))
			{
				if (GameSave.GetEquippedEquipments(job) == null)
				{
					GameSave.SetEquippedEquipments(job, PlayerDataHelper.MakeInitialEquippedEquipments(job));
					enableSave = true;
				}
			}

			// forceSave is true on the Facebook login path, which has just changed
			// GameSave.PlayerID.
			if (enableSave || forceSave)
			{
				GameSave.Save();
			}

			// 次の処理へ
			this.ChangeState(State.Main);
		}

		// サーバの最新時刻.
		private void GetTime()
		{
			// Fire and forget: nothing here waits for the time response.
			DateTimeManager.SendGetTimeRequest();
		}

		/// <summary>
		/// タイムラインを登録する開始処理
		/// </summary>
		private void GetTimelines()
		{
			// タイムラインを取得する
			NetRequest getTimelineRequest = NetRequestFactory.BuildGetTimelineRequest(GameSave.PlayerID, 0, 20, true); // Let's just grab the latest 20 timelines
			// Requests entries 0 through 20, and ParseTimeline is given the same range.
			getTimelineRequest.Callback += delegate(IDictionary<string, object> data)
			{
				TimelineDataHelper.ParseTimeline(data, 0, 20);

				// ダンジョンが読み込まれている場合は、
				// 現在の記録をタイムラインに追加する
				if (DungeonMng.GetInstance().IsDungeonLoaded)
				{
					// Current dungeon records are added only when a dungeon is loaded.
					TimelineDataHelper.ParseCurrentRecordsAndAddToReceiveTimelines();
				}
			};
			NetServiceLocator.GetService().SendRequest(getTimelineRequest);
		}

		// フォロワーとフォローの一覧を取得する
		private void GetFollowLists()
		{
			// フォロワー一覧を保持する
			NetRequest getFollowerListRequest = NetRequestFactory.BuildGetFollowerListRequest(GameSave.PlayerID, false);
			// Followers are merged in, and keys already present keep their old value.
			getFollowerListRequest.Callback += delegate(IDictionary<string, object> data)
			{
				IDictionary<string, object> tempData = data["followers"] as IDictionary<string, object>;
				if (tempData != null)
				{
					foreach (KeyValuePair<string, object> kv in tempData)
					{
						if (!FollowData.Follow.MyFollowerData.ContainsKey(kv.Key))
						{
							FollowData.Follow.MyFollowerData.Add(kv.Key, kv.Value);
						}
					}
				}
			};

			// フォロー一覧を保持する
			NetRequest getFollowingListRequest = NetRequestFactory.BuildGetFollowingListRequest(GameSave.PlayerID, false);
			// Same merge rule as followers: existing keys are kept.
			getFollowingListRequest.Callback += delegate(IDictionary<string, object> data)
			{
				IDictionary<string, object> tempData = data["following"] as IDictionary<string, object>;
				if (tempData != null)
				{
					foreach (KeyValuePair<string, object> kv in tempData)
					{
						if (!FollowData.Follow.MyFollowingData.ContainsKey(kv.Key))
						{
							FollowData.Follow.MyFollowingData.Add(kv.Key, kv.Value);
						}
					}
				}
			};

			// The two requests are independent, and nothing depends on which response arrives
			// first.
			NetServiceLocator.GetService().SendRequest(getFollowerListRequest);
			NetServiceLocator.GetService().SendRequest(getFollowingListRequest);
		}

		// 街にいるプレイヤーの情報を取得する
		private void GetPlayersInTown()
		{
			// An empty location string is passed for the player's current location.
			NetRequest request = NetRequestFactory.BuildGetPlayersInLocationRequest(GameSave.PlayerID, string.Empty);
			// The party request is sent only from inside this callback, even when the response has
			// no players, so getPartyDone_ waits for this response first.
			request.Callback += delegate(IDictionary<string, object> data)
			{
				// プレイヤー情報が入れられている場合はマネージャに格納する
				if (data.ContainsKey("players") && data["players"] != null)
				{
					// Collects the distinct best friend IDs of town players. IDs already known to
					// PlayerMng, including the player's own, are removed before requesting them.
					var bestFriendIDs = new List<string>();

					IDictionary<string, object> players = data["players"] as IDictionary<string, object>;
					foreach (KeyValuePair<string, object> kv in players)
					{
						// プレイヤーのデータを作成する
						PlayerData player = new PlayerData();
						solritor.Debug.Assert(player != null);
						// プレイヤーIDを保持する
						player.PlayerID = kv.Key;

						// パーツデータを反映させる
						IDictionary<string, object> data2 = kv.Value as IDictionary<string, object>;
						// Each entry must hold avatar and snapshot. They are parsed the same way
						// as non-self members in LoadParty.
						PlayerDataHelper.ParseFace(player.FaceData, data2["avatar"] as IDictionary);
						player.FaceDataReceived = true;

						// スナップショットの情報を反映させる
						PlayerDataHelper.ParseToPlayer(data2["snapshot"] as IDictionary<string, object>, player);
						player.SnapshotReceived = true;

						PlayerMng.GetInstance().TownPlayers.AddPlayer(player);
						PlayerMng.GetInstance().TimelinePlayers.AddPlayer(player, true); // Timeline players aren't town players

						// The Contains check keeps each best friend ID only once.
						if (!string.IsNullOrEmpty(player.BestFriendID) && !bestFriendIDs.Contains(player.BestFriendID))
						{
							bestFriendIDs.Add(player.BestFriendID);
						}
					}

					// 取得済み、もしくは自分自身は削除する
					bestFriendIDs.RemoveAll(id => (PlayerMng.GetInstance().SearchPlayerByPlayerID(id) != null));

					// まだ取得してないIDのみに対して、各プレイヤーから
					// 最新情報を受け取る
					if (bestFriendIDs.Count > 0)
					{
						// Only IDs not already held by PlayerMng are requested.
						TimelineDataHelper.RegisterAndRequestPlayers(bestFriendIDs);
					}
				}

				// パーティ情報の受け取りへ
				LoadParty();
			};
			NetServiceLocator.GetService().SendRequest(request);
		}

		/// <summary>
		/// A saved dungeon is restored only if the server has a dungeon loaded and the saved
		/// startTime equals that dungeon's start time. Otherwise the stamina recovery deferment is
		/// cleared instead.
		/// </summary>
		private void LoadDungeonFromSaveData()
		{
			// 保存されているスタート日時を探して、エンド日時と同じであるかを比較して
			// 日時が同じであればダンジョンは中断状態にある。
			bool canRestore = false;
			if (DungeonMng.GetInstance().IsDungeonLoaded)
			{
				IDictionary dungeonProgress = GameSave.GetDungeonProgress("dungeon") as IDictionary;
				if (dungeonProgress.Contains("startTime") && dungeonProgress["startTime"] != null)
				{
					// シリアライズされているのでパースして確認する
					System.DateTime startDateTime = TimelineDataHelper.GetDateTimeByNetString(dungeonProgress["startTime"].ToString());

					// 保存されていたスタート時刻は、現在のダンジョンと合致しているのであれば、
					// ダンジョンの再開が可能
					if (startDateTime == DungeonMng.GetInstance().GetStartDateTime())
					{
						// A different start time means the saved progress belongs to another run,
						// so it is not restored.
						canRestore = true;
					}
				}
			}

			// 復元したデータをダンジョンに保持する
			if (canRestore)
			{
				// 取得した報酬経験値の一時データを復元する
				IDictionary acquisitionProgress = GameSave.GetDungeonProgress("acquisition") as IDictionary;
				// Acquisition progress is optional and is restored only when it is saved.
				if (acquisitionProgress != null)
				{
					BattleAcquisitionData.Acquisition.ParseProgressData(acquisitionProgress);
				}

				// 最高到達階層
				object highestFloorObj = GameSave.GetDungeonProgress("highestFloor");

				// ターゲット階層
				object targetFloorObj = GameSave.GetDungeonProgress("targetFloor");

				// オートパイロットの階層
				object autoPilotFloorObj = GameSave.GetDungeonProgress("autoPilotFloor");

				// スタミナ消費値
				object spentStaminaObj = GameSave.GetDungeonProgress("spentStamina");

				// バトルの現在位置
				object battleIndexObj = GameSave.GetDungeonProgress("battleIndex");

				// ターンの現在位置
				object turnIndexObj = GameSave.GetDungeonProgress("turnIndex");

				// オートパイロードかどうか
				object autoObj = GameSave.GetDungeonProgress("auto");
				
				// 終わった判定
				object finishObj = GameSave.GetDungeonProgress("finish");

				// 勝った判定
				object winObj = GameSave.GetDungeonProgress("win");

				// タイムラインキー
				object timelineKeyObj = GameSave.GetDungeonProgress("timelineKey");

				// このダンジョンの記録
				object recordsObj = GameSave.GetDungeonProgress("records");

				// このダンジョンの位置情報
				object localRecordsObj = GameSave.GetDungeonProgress("localRecords");

				// 復元したデータを設定する
				DungeonMng.GetInstance().SetHighestFloor(highestFloorObj != null ? int.Parse(highestFloorObj.ToString()) : 0);
				// Missing values fall back to defaults: target floor 1, and 0 for highest floor,
				// autopilot floor, spent stamina, battle index and turn index.
				DungeonMng.GetInstance().SetTargetFloor(targetFloorObj != null ? int.Parse(targetFloorObj.ToString()) : 1);
				DungeonMng.GetInstance().SetAutoPilotFloor(autoPilotFloorObj != null ? int.Parse(autoPilotFloorObj.ToString()) : 0);
				DungeonMng.GetInstance().SetSpentStamina(spentStaminaObj != null ? int.Parse(spentStaminaObj.ToString()) : 0);
				DungeonMng.GetInstance().SetCurrentBattleIndex(battleIndexObj != null ? int.Parse(battleIndexObj.ToString()) : 0);
				DungeonMng.GetInstance().SetCurrentTurnIndex(turnIndexObj != null ? int.Parse(turnIndexObj.ToString()) : 0);

				bool result;
				// Missing entries, or text that bool.TryParse rejects, become false, while "True"
				// or "true" become true.
				DungeonMng.GetInstance().SetAuto(autoObj != null ? (bool.TryParse(autoObj.ToString(), out result) ? result : false) : false);
				DungeonMng.GetInstance().SetFinish(finishObj != null ? (bool.TryParse(finishObj.ToString(), out result) ? result : false) : false);
				DungeonMng.GetInstance().SetWin(winObj != null ? (bool.TryParse(winObj.ToString(), out result) ? result : false) : false);

				// A missing timeline key becomes an empty string.
				DungeonMng.GetInstance().SetTimelineKey(timelineKeyObj != null ? timelineKeyObj.ToString() : string.Empty);
				DungeonMng.GetInstance().Recorder.ParseRecords(recordsObj as IList);
				// The recorders receive the saved lists cast with as IList.
				DungeonMng.GetInstance().LocalRecorder.ParseRecords(localRecordsObj as IList);

				// 疑似スタミナ回復処理
				// 最後に実行すると実際よりも多く回復してしまうので、その分差し引く必要がある
				StaminaData.SetupRecoverDeferment(DungeonMng.GetInstance().GetEndDateTime());
			}
			else
			{
				// ダンジョン進行を最新のものではないので、
				// 復元せずに先に進める
				StaminaData.ClearRecoverDeferment();
			}
		}

		// パーティ作成.
		private void LoadParty()
		{
			// まずはパーティとして保持しているものを消す
			PlayerMng.GetInstance().PartyPlayers.DeletePlayerAll();
			// Both lists are emptied before the request, so members from an earlier load are not
			// kept.
			PlayerMng.GetInstance().LeavePlayers.DeletePlayerAll();

			NetRequest request = NetRequestFactory.BuildGetPartyRequest(GameSave.PlayerID);
			// Builds a PlayerData for every party member, applies saved dungeon progress to each,
			// and splits them between PartyPlayers and LeavePlayers. Then it puts every party
			// member on the town map, requests unknown best friends, and starts the timeline
			// fetch.
			request.Callback += delegate(IDictionary<string, object> response)
			{
				PlayerData myPlayerData = PlayerMng.GetInstance().MyPlayer;

				// Dungeon progress is preferred, and the replica party list is used only when no
				// dungeon party list is saved.
				IDictionary dungeonPartyProgress = (GameSave.GetDungeonProgress("partyList") as IDictionary);
				IDictionary colosseumPartyProgress = (GameSave.GetReplica("partyList") as IDictionary);

				List<PlayerData> players = new List<PlayerData>();
				List<string> bestFriendIDs = new List<string>();

				
				// partyList is read without a ContainsKey check.
				IDictionary<string, object> partyList = response["partyList"] as IDictionary<string, object>;
				foreach (KeyValuePair<string, object> kv in partyList)
				{
					// プレイヤーに対して処理をする
					PlayerData player = null;

					// 自分の場合は管理情報に登録してあるデータを使う
					// なのでサーバーから来たパーティ情報は飛ばして、進捗情報のみを受けて保存をする
					if (myPlayerData != null && kv.Key == myPlayerData.PlayerID)
					{
						// The player's own entry reuses MyPlayer, so the server's avatar and
						// snapshot for it are skipped.
						player = myPlayerData;
					}
					else
					{
						player = new PlayerData();
						player.PlayerID = kv.Key;

						// パーツデータを反映させる
						IDictionary<string, object> data2 = kv.Value as IDictionary<string, object>;
						PlayerDataHelper.ParseFace(player.FaceData, data2["avatar"] as IDictionary);
						player.FaceDataReceived = true;

						// スナップショットの情報を反映させる
						PlayerDataHelper.ParseToPlayer(data2["snapshot"] as IDictionary<string, object>, player);
						player.SnapshotReceived = true;

						if (!string.IsNullOrEmpty(player.BestFriendID) && !bestFriendIDs.Contains(player.BestFriendID))
						{
							bestFriendIDs.Add(player.BestFriendID);
						}
					}

					// プレイヤーの冒険進捗情報を保持する
					if (dungeonPartyProgress != null && dungeonPartyProgress.Contains(player.PlayerID))
					{
						// Saved dungeon progress is applied to any member listed in it, including
						// the player.
						player.ParseProgressData(dungeonPartyProgress[player.PlayerID] as IDictionary);						
					}					
					players.Add(player);
				}

				// プレイヤーを自分から作成した場合は、ここでパーティに入れておく
				if (myPlayerData != null)
				{
					// The player is always the first party member when MyPlayer exists, even if
					// the server list leaves them out.
					PlayerMng.GetInstance().PartyPlayers.AddPlayer(myPlayerData);
				}

				// プレイヤーのタイプでパーティに入れるか、離脱者に入れるかを分ける
				if (dungeonPartyProgress != null || colosseumPartyProgress != null)
				{
					// The saved list's key order sets the first part of the party order. Members
					// not in it follow in the server's order in the next loop.
					IDictionary partyProgress = (dungeonPartyProgress != null) ? dungeonPartyProgress : colosseumPartyProgress;

					// ダンジョン進捗情報に記録されている場合はパーティリストに入れる
					foreach (object key in partyProgress.Keys)
					{
						string idStr = key.ToString();
						// Skips members already added, such as the player.
						if (PlayerMng.GetInstance().PartyPlayers.ContainsPlayer(idStr))
						{
							continue;
						}

						foreach (PlayerData player in players)
						{
							if (player.PlayerID == idStr)
							{
								// Inside a dungeon the server-built PlayerData is used. Outside,
								// the TownPlayers copy is used, and a member missing from town is
								// not added here.
								if (DungeonMng.GetInstance().IsDungeonLoaded)
								{
									PlayerMng.GetInstance().PartyPlayers.AddPlayer(player);
									PlayerMng.GetInstance().TimelinePlayers.AddPlayer(player, true);
								}
								else
								{
									PlayerData townPlayer = PlayerMng.GetInstance().TownPlayers.SearchPlayerByPlayerID(player.PlayerID);
									if (townPlayer != null)
									{
										PlayerMng.GetInstance().PartyPlayers.AddPlayer(townPlayer);
										PlayerMng.GetInstance().TimelinePlayers.AddPlayer(townPlayer, true);
									}
								}
							}
						}
					}
				}
				// ダンジョン進捗情報に記録されていないプレイヤーも、パーティリストに入れる
				foreach (PlayerData player in players)
				{
					// Same dungeon and town rule as the loop above, for members the saved list did
					// not name.
					if (PlayerMng.GetInstance().PartyPlayers.ContainsPlayer(player.PlayerID))
					{
						continue;
					}

					if (DungeonMng.GetInstance().IsDungeonLoaded)
					{
						PlayerMng.GetInstance().PartyPlayers.AddPlayer(player);
						PlayerMng.GetInstance().TimelinePlayers.AddPlayer(player, true);
					}
					else
					{
						PlayerData townPlayer = PlayerMng.GetInstance().TownPlayers.SearchPlayerByPlayerID(player.PlayerID);
						if (townPlayer != null)
						{
							PlayerMng.GetInstance().PartyPlayers.AddPlayer(townPlayer);
							PlayerMng.GetInstance().TimelinePlayers.AddPlayer(townPlayer, true);
						}
					}
				}

				// パーティに入れられなかったプレイヤーは、
				// ユーザーが知りえないうちに、離脱したものだと考えて、離脱者リストに入れる
				foreach (PlayerData player in players)
				{
					if (PlayerMng.GetInstance().PartyPlayers.ContainsPlayer(player.PlayerID))
					{
						continue;
					}

					// Members left over, for example outside a dungeon with no TownPlayers entry,
					// are treated as having left and go to LeavePlayers.
					PlayerMng.GetInstance().LeavePlayers.AddPlayer(player);
					PlayerMng.GetInstance().TimelinePlayers.AddPlayer(player, true);
				}

				// パーティ一覧にいるプレイヤーはすべて街マップに表示させておく必要があるので、
				// 街マップにいない場合は表示させる
				players = PlayerMng.GetInstance().PartyPlayers.GetPlayerList();
				// Every party member, including dungeon-built copies, is added to TownPlayers if
				// it is not there yet.
				foreach (PlayerData player in players)
				{
					if (!PlayerMng.GetInstance().TownPlayers.ContainsPlayer(player.PlayerID))
					{
						PlayerMng.GetInstance().TownPlayers.AddPlayer(player);
					}
				}

				// まだ取得してないIDのみに対して、各プレイヤーから
				// 最新情報を受け取る
				bestFriendIDs.RemoveAll(id => (PlayerMng.GetInstance().SearchPlayerByPlayerID(id) != null));
				// Only IDs still unknown after the party is registered are requested.
				if (bestFriendIDs.Count > 0)
				{
					TimelineDataHelper.RegisterAndRequestPlayers(bestFriendIDs);
				}

				// タイムラインの情報を取得する
				GetTimelines();

				// Set last, after the timeline request has been sent but before it answers, so
				// IsNetDone does not wait for timelines.
				this.getPartyDone_ = true;
			};
			NetServiceLocator.GetService().SendRequest(request);
		}

		// ローカルに保存されているパーティ情報から、表示用のレプリカプレイヤーを作成する.
		private void LoadReplicaPartyFromSaveData()
		{
			// The save entry must be a Dictionary<string, object>. Otherwise the as cast gives
			// null and ReplicaPlayers stays empty.
			Dictionary<string, object> replicaParty = GameSave.GetReplica("partyList") as Dictionary<string, object>;

			// Cleared whether or not a replica list exists.
			PlayerMng.GetInstance().ReplicaPlayers.DeletePlayerAll();
			if (replicaParty != null)
			{
				foreach (KeyValuePair<string, object> kv in replicaParty)
				{
					// プレイヤーのデータを作成する
					PlayerData player = new PlayerData();
					player.PlayerID = kv.Key;

					// Replica players are rebuilt only from saved data, with no server request.
					player.ParseReplicaData(kv.Value as IDictionary);

					PlayerMng.GetInstance().ReplicaPlayers.AddPlayer(player);
				}
			}
		}

		/// <summary>
		/// サーバーからのメッセージをダイアログに表示する.
		/// </summary>
		private void DisplayServerMessage()
		{
			// Cleared until Decide, which keeps IsNetDone false and holds the logo at LogoAppear
			// while the message is open.
			this.messageDone_ = false;

			// サーバーからのメッセージをダイアログで表示する
			DialogWindow messageDialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
			messageDialog.Async = true;
			messageDialog.SetFullWidth(false);
			// The raw server message is passed as the text argument, with an empty text name.
			messageDialog.StartDialog(DialogWindow.DlgType.OK, string.Empty, null, null, null, string.Empty, this.message_, 0, 0, true);
			messageDialog.Callback += (DialogWindow.DlgResult result, DialogWindow window) =>
			{
				DialogWindowMng.GetInstance().DestroyDialogWindow(messageDialog);

				// サーバーメッセージを見終わったのであれば、次へ進む
				if (result == DialogWindow.DlgResult.Decide)
				{
					// Only Decide releases the hold; other results leave messageDone_ false.
					this.messageDone_ = true;
				}
			};

			messageDialog.SetPos(new Vector3(0, 0, 0));
			messageDialog.SetTailAlign(DialogWindow.TailAlign.Center);
			messageDialog.SetTailDisp(false);
			messageDialog.SetForefront(true);
			messageDialog.SetTransparent(false);
			messageDialog.SetEnterType(DialogWindow.EnterType.None);
		}

		// ロード処理.
		private void ProcLoad()
		{
			// 作成.
			CreateMenu();

			// サーバーからメッセージが入ってきている場合は表示させる
			if (!string.IsNullOrEmpty(this.message_))
			{
				// The dialog is async, so ProcLoad does not wait and moves to Enter in the same
				// frame. The message only holds the logo later, through messageDone_.
				this.DisplayServerMessage();
			}
			
			// 次.
			ChangeState(State.Enter);
		}

		// 開始処理.
		private void ProcEnter() {
			switch (step_) {
			case 0:
				// Fades towards ratio 0, from the ratio that ProcStart set.
				FadeMng.GetInstance().StartFade(0.0F, 16);
				ChangeStep(1);
				break;
			case 1:
				// The map is created only after the fade has finished, and then LoadData begins.
				if (FadeMng.GetInstance().IsFading() == false) {
					CreateMap();
					ChangeState(State.LoadData);
				}
				break;
			}
		}

		// 読込処理.
		private void ProcLoadData()
		{
			// Step 0 waits for downloads, 1 starts data loading, 2 loads bundles once data is
			// loaded, 3 loads messages and sounds, and 4 logs in and loads the logo. Step 5 has no
			// case and is the idle wait while callbacks run.
			switch (step_)
			{
				case 0: // アセットバンドルのダウンロードが終わるのを待つ
					// netDone_ becomes true here, but IsNetDone also needs getPartyDone_ and
					// messageDone_.
					if (!DataLoader.IsDownloading())
					{
						netDone_ = true;
						this.ChangeStep(1);
					}
					else
					{
						// ダウンロード中のメッセージを出す
						bool startFlg = false;
						// The progress dialog is created once and reused on later frames through
						// dialog_.
						if (dialog_ == null)
						{
							dialog_ = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
							if (dialog_ == null)
							{
								// If the dialog could not be created, the step is retried on the
								// next frame.
								break;
							}

							dialog_.SetFullWidth(false);
							dialog_.StartDialog(
								DialogWindow.DlgType.Message,
								"MES_Dialog_Downloading",
								null,
								null,
								null,
								string.Empty,
								string.Empty,
								0,
								0,
								false);

							dialog_.SetPos(new Vector3(0, 0, 0));
							dialog_.SetTailAlign(DialogWindow.TailAlign.Center);
							dialog_.SetTailDisp(false);
							dialog_.SetForefront(true);
							dialog_.SetTransparent(false);
							dialog_.SetEnterType(DialogWindow.EnterType.None);

							startFlg = true;
						}

						// 2フレームごとに進捗を更新する
						// またメッセージを表示させた直後は、必ず反映させる
						if (startFlg || (Time.frameCount % 2 == 0))
						{
							// Progress text is refreshed on even frames, and always on the frame
							// the dialog appears.
							int displayNum;
							int maxNum;							
							DataLoader.GetDownloadProgress(out displayNum, out maxNum);

							// Maps the loader's count to the shown number, capped at maxNum. For
							// example, displayNum 3 with maxNum 10 gives min(8, 10), which is 8,
							// and displayNum 0 gives min(11, 10), which is 10.
							displayNum = Mathf.Min(maxNum - displayNum + 1, maxNum);

							// 進捗率を見せる
							dialog_.SetPresetText(0, displayNum.ToString());
							dialog_.SetPresetText(1, maxNum.ToString());
							dialog_.UpdateText(0, 0);
						}
					}
					break;

				case 1: // ダウンロードが終わりロードへ
					// The progress dialog is closed before data loading starts.
					if (dialog_ != null)
					{
						dialog_.CancelDialog();
						DialogWindowMng.GetInstance().DestroyDialogWindow(dialog_);
						dialog_ = null;
					}

					// Step 2 polls IsLoaded each frame until this finishes.
					DataLoader.LoadData();
					this.ChangeStep(2);
					break;

				case 2: // AIテーブル設定.
					if (DataLoader.IsLoaded())
					{
						// Step 5 is set before the loads start. This stops step 2 from starting
						// them again on the next frame, and it lets the nested callback's
						// ChangeStep(3) win even if the callbacks finish at once.
						this.ChangeStep(5);

						// アセットバンドルを読み込む
						DataLoader.LoadAssetBundlesIntoMemory(LoadBundleList, delegate()
						{
							// The ai bundle loads after the list, is used once by BattleUty.Init,
							// and is unloaded again before step 3.
							DataLoader.LoadAssetBundleIntoMemory("ai", delegate()
							{
								BattleUty.Init();

								DataLoader.UnloadAssetBundleFromMemory("ai");
								this.ChangeStep(3);
							});
						});
					}
					break;

				case 3:
					// メッセージ設定.
					IList<TextAsset> assets = DataLoader.GetAllAssets<TextAsset>("messages");

					// Every text asset in the messages bundle is loaded into TextMng.
					foreach (TextAsset text in assets)
					{
						TextMng.Instance.LoadTextAsset(text, true);
					}

					// Sound files are loaded in the same step as the messages.
					SoundManager.LoadSoundFiles();

					ChangeStep(4);

					break;

				case 4:
					// Step 5 is set before Login because the invalid ID path calls
					// ChangeState(Main) at once, and that change must not be overwritten.
					this.ChangeStep(5);
					
					// プレイヤーログイン
					this.Login();

					// ローカル保持しているデータから、マップ表示用の
					// プレイヤーデータを流し込む
					if (GameSave.IsPlayerIDValid())
					{
						// Replica party members are loaded only when the player ID is valid.
						this.LoadReplicaPartyFromSaveData();
					}

					// ロゴをロードする
					DataLoader.LoadAssetBundleIntoMemory("title", delegate()
					{
						// The logo exists only after the title bundle loads. SetupLogoDisp then
						// animates it and waits for IsNetDone.
						this.CreateLogo();
					});

					break;
				// Step 5 and any other unlisted step are idle.
				default:
					break;
			}
		}

		// 表示.
		private void ProcMain()
		{
			switch (step_)
			{
				// Step 0 polls the buttons, step 1 waits for the Facebook login, and step 2 has no
				// case and idles while the server login is pending.
				case 0:
					if (menu_ != null)
					{
						// Button IDs 0 and 1 are polled, and only the first one decided in a frame
						// is handled.
						for (int btnInd = 0; btnInd < 2; ++btnInd)
						{
							// 決定が入ったら
							if (menu_.IsButtonDecide((TitleMenu.BTN_ID)btnInd))
							{
								// Buttons are reset before the state or step changes, so the press
								// is not seen again on the next frame.
								menu_.ResetAllButton();
								SoundManager.Play("KET02");
								
								if (btnInd == (int)TitleMenu.BTN_ID.START)
								{
									// START leads to Notice, which comes before the fade out in
									// Leave.
									ChangeState(State.Notice);
								}
								else if (btnInd == (int)TitleMenu.BTN_ID.FACEBOOK_LOGIN)
								{
									// ログイン要求開始
									FacebookServiceLocator.GetService().Login();

									// ログインの処理中を通信中とする
									this.netDone_ = false;

									// netDone_ false disables START through IsNetDone until the
									// login attempt resolves.
									this.ChangeStep(1);
								}

								break;
							}
						}
					}
					break;

				case 1: // FacebookのログインとSDKの初期化が終わるのを待つ
					// While the Facebook login is still running, netDone_ is held false on every
					// frame.
					if (!FacebookServiceLocator.GetService().IsLoggingIn)
					{
						// もしもログインが成功してたら、SDKも初期化しなおしてFacebookと接続させた状態で
						// ログイン処理をサーバーにして、ログインさせる.
						if (FacebookServiceLocator.GetService().IsLoggedIn)
						{
							// With a valid ID already saved, no server login is sent and the menu
							// returns to polling.
							if (GameSave.IsPlayerIDValid())
							{
								this.netDone_ = true;
								this.ChangeStep(0);
							}
							else
							{
								// Facebook接続済みでのログインを行う
								NetRequest request = NetRequestFactory.BuildLoginWithFacebookIDRequest();
								// The server may return a token, player data or both. With player
								// data, the saved ID is replaced and ParseLoginResponse runs with
								// forceSave, which also restarts the town, party and follow
								// requests.
								request.Callback += (IDictionary<string, object> response) =>
								{
									// ログイン時に授受を受けたUUIDを保存する
									if (response.ContainsKey("token") && response["token"] != null)
									{
										IDictionary<string, object> tokenData = response["token"] as IDictionary<string, object>;

										// UUIDを受けて保存する
										if (tokenData.ContainsKey("tokenString") && tokenData["tokenString"] != null)
										{
											NetServiceLocator.GetService().Token = tokenData["tokenString"].ToString();
										}

										if (tokenData.ContainsKey("expiration") && tokenData["expiration"] != null)
										{
											NetServiceLocator.GetService().TokenExpiration = TimelineDataHelper.GetDateTimeByNetString(tokenData["expiration"].ToString());
										}
									}

									// プレイヤーデータが入ってたら、それを採用する
									if (response.ContainsKey("playerData") && response["playerData"] != null)
									{
										IDictionary<string, object> data = response["playerData"] as IDictionary<string, object>;
										if (data.ContainsKey("id") && data["id"] != null)
										{
											// Written before ParseLoginResponse because that
											// method reads GameSave.PlayerID for the new
											// PlayerData.
											GameSave.PlayerID = data["id"].ToString();

											this.ParseLoginResponse(response, true);
										}
									}

									// Reached whether or not player data came back, so a login
									// without data still re-enables START.
									this.netDone_ = true;
									this.ChangeStep(0);
								};
								// After sending, ProcMain moves to step 2, which has no case, and
								// idles until this callback returns it to step 0.
								NetServiceLocator.GetService().SendRequest(request);

								// 通信中という表示を続けるので、処理を変えておく
								this.ChangeStep(2);
							}
						}
						else // ログインが失敗してた場合はスルーして、通信完了する
						{
							// A failed or cancelled Facebook login simply re-enables START.
							this.netDone_ = true;
							this.ChangeStep(0);
						}
					}
					else
					{
						// 処理中を通信中とする
						this.netDone_ = false;
					}
					break;

				// Step 2 and any other unlisted step are idle.
				default:
					break;
			}
		}

		// スタミナ経験値の受け取りと、ダンジョン招待のお知らせ.
		private void ProcNotice()
		{
			switch (step_)
			{
			case 0:
				// Without a player ID no claim is sent, and the scene goes straight to Leave.
				if (!GameSave.IsPlayerIDValid())
				{
					// プレイヤーIDを持っていない場合は、
					// そもそも何もしない
					ChangeState(State.Leave);
				}
				else
				{
					// The response applies stamina values and may show an invitation dialog (step
					// 10) before step 20 moves on to Leave.
					NetRequest request =
					NetRequestFactory.BuildClaimStaminaExpRequest(GameSave.PlayerID);

					request.Callback += (IDictionary<string, object> response) =>
					{
						int invitedPlayers = 0;
						int invitedFloors  = 0;
						// Read before the response is applied, so the dialog can tell whether the
						// maximum increased.
						int oldMaxStamina = StaminaData.GetMaxStamina();

						// Invited players count
						if (response.ContainsKey("invitedPlayers") && response["invitedPlayers"] != null)
						{
							// Missing invitation counts stay 0.
							invitedPlayers = int.Parse(response["invitedPlayers"].ToString());
						}
						// Floors count
						if (response.ContainsKey("invitedFloors") && response["invitedFloors"] != null)
						{
							invitedFloors = int.Parse(response["invitedFloors"].ToString());
						}
						// Max Stamina
						if (response.ContainsKey("maxStamina") && response["maxStamina"] != null)
						{
							// The stamina keys here match those in ParseLoginResponse and update
							// the same StaminaData.
							StaminaData.SetMaxStamina(int.Parse(response["maxStamina"].ToString()));
						}
						// Stamina
						if (response.ContainsKey("stamina") && response["stamina"] != null &&
							response.ContainsKey("staminaUseTime") && response["staminaUseTime"] != null)
						{
							StaminaData.SetupReferenceStamina(
								int.Parse(response["stamina"].ToString()),
								TimelineDataHelper.GetDateTimeByNetString(response["staminaUseTime"].ToString()));
						}
						// Stamina Exp
						if (response.ContainsKey("staminaExp") && response["staminaExp"] != null)
						{
							StaminaData.SetExp(int.Parse(response["staminaExp"].ToString()));
						}
						// To Next Stamina Exp
						if (response.ContainsKey("staminaExpToNextLevel") && response["staminaExpToNextLevel"] != null)
						{
							StaminaData.SetExpToNextLevel(int.Parse(response["staminaExpToNextLevel"].ToString()));
						}
						// Total Stamina Exp
						if (response.ContainsKey("totalStaminaExp") && response["totalStaminaExp"] != null)
						{
							StaminaData.SetTotalExp(int.Parse(response["totalStaminaExp"].ToString()));
						}						

						// The dialog appears only when at least one floor was counted. Otherwise
						// the step goes straight to 20.
						if (invitedFloors > 0)
						{
							int currentMaxStamina = StaminaData.GetMaxStamina();
							int expToNext = StaminaData.GetExpToNextLevel();
							int currentExp = StaminaData.GetExp();
							
							if (dialog_ == null)
							{
								dialog_ = DialogWindowMng.GetInstance().CreateDialogWindow(0, string.Empty);
							}
							if (dialog_ != null)
							{
								// The new maximum is passed only if it rose, else 0, and the exp
								// still needed is passed when expToNext is positive. For example,
								// old max 50, new 55, expToNext 100 and exp 30 passes 55 and 70.
								FollowUty.StartInvitedToDungeonNotifyDialog(
									dialog_,
									invitedPlayers,
									invitedFloors,
									currentMaxStamina > oldMaxStamina ? currentMaxStamina : 0,
									expToNext > 0 ? expToNext - currentExp : 0);

								ChangeStep(10);
							}
							else
							{
								// If no dialog could be created, the notice is skipped.
								ChangeStep(20);
							}
						}
						else
						{
							ChangeStep(20);
						}
					};
					NetServiceLocator.GetService().SendRequest(request);

					// Step 1 has no work and waits until the callback chooses step 10 or step 20.
					ChangeStep(1);
				}
				break;

			case 1:
				break;

			case 10:
				// Polled each frame until the dialog reports that it has ended, and then it is
				// destroyed.
				if (dialog_.IsDialogEnd())
				{
					DialogWindowMng.GetInstance().DestroyDialogWindow(dialog_);
					dialog_ = null;
					ChangeStep(20);
				}
				break;

			case 20:
				// Notice work is finished, so the scene fades out.
				ChangeState(State.Leave);
				break;
			}
		}

		// 退場処理.
		private void ProcLeave() 
		{
			switch (step_) 
			{
			case 0:
				// Fades towards ratio -1 and stops the music. Step 1 waits for the fade before
				// PostNet.
				FadeMng.GetInstance ().StartFade (-1.0F, 16);
				this.PlayBGM (false);
				ChangeStep (1);
				break;
			case 1:
				if (FadeMng.GetInstance ().IsFading () == false) {
					// The fade has finished, so the scene moves on to PostNet.
					ChangeState (State.PostNet);
				}
				break;
			}
		}

		// 終了通信処理.
		private void ProcPostNet() {
			switch (step_) {
			case 0:
				// Moves straight to Unload on its first frame.
				ChangeState(State.Unload);
				break;
			}
		}
		
		// アンロード処理.
		private void ProcUnload() {
			solritor.Sleep.Enable(0.0F);
			// Each part goes through PreDestroy. A later Term or End calls these again and finds
			// nothing left to destroy.
			DestroyLogo();
			DestroyMap();
			DestroyMenu();
			// Sets GameMain's request flag for unloading unused assets.
			GameMain.requestUnloadUnusedAssets = true;

			// End returns the scene to None on the next ProcState.
			ChangeState(State.End);
		}

		// 終了処理.
		private void ProcEnd() {
			// Back at None, IsBusy becomes false.
			ChangeState(State.None);
		}
		
		// 通信が終わっているか.
		private bool IsNetDone() {
			// All three must hold. For example, after LoadData step 0 sets netDone_ while the
			// party request is pending, the result is still false.
			return this.netDone_ && messageDone_ && getPartyDone_;
		}
		
		// 終了通信が終わっているか.
		private bool IsPostNetDone() {
			return true;
		}

		#region 表示/操作フラグ取得.
		// スタートメニューの表示フラグ.
		private bool IsMenuStartButtonDisp()
		{
			// START becomes visible only once the logo has reached Wait. With no logo yet it is
			// hidden.
			if (logo_ != null) {
				return logo_.GetStep() >= TitleLogo.Step.Wait;
			}
			else {
				return false;
			}
		}
		
		// スタートメニューの操作フラグ.
		private bool IsMenuStartButtonOperate()
		{
			// START can be pressed only during Main with the network work finished.
			return state_ == State.Main && IsNetDone();
		}
		
		// Facebookログインボタン表示フラグ.
		private bool IsMenuFacebookLoginButtonDisp()
		{
			// Tied to START's visibility, so it also waits for the logo to reach Wait.
			return
			(
				(!FacebookServiceLocator.GetService().IsLoggedIn || !GameSave.IsPlayerIDValid()) &&
				this.IsMenuStartButtonDisp()
			);
		}
		
		// Facebookログインボタン操作フラグ.
		private bool IsMenuFacebookLoginButtonOperate()
		{
			// Unlike START, this button does not depend on IsNetDone.
			return state_ == State.Main;
		}
		#endregion
	}
}
