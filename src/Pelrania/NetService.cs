/*
 * Builds signed HTTP requests for the game server and sends them through one service component
 * chosen by NetServiceLocator. NetRequestBuilder keeps parameters in a SortedDictionary, so query
 * strings come out in key order. It also adds an HMAC-SHA256 "hash" computed over the unencoded
 * full URL and keyed by the service Token. The service classes run GET requests at once but run
 * POST requests one at a time through RequestQueue; FinalizeRequest starts the next queued
 * request. BlockCount keeps a wait dialog open while any blocking request runs. Setting
 * TokenExpiration starts a coroutine that refreshes the token four hours before expiry and then
 * reschedules itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	public class NetRequestBuilder
	{
		public NetRequestBuilder(string url)
		{
			// The endpoint path is stored as the "url" entry; the string builders read it
			// separately and leave it out of the parameter list.
			Params = new SortedDictionary<string, string>();
			Params.Add("url", url);
			ResendPolicy = NetRequestResendPolicy.LAZY;
		}

		public SortedDictionary<string, string> Params { get; private set; }
		public NetRequestType Type { get; set; }
		public NetRequestResendPolicy ResendPolicy { get; set; }

		public NetRequestBuilder AddParam(string name, string value)
		{
			// Dictionary Add throws on a name already present, so each parameter name can be added
			// once per builder.
			Params.Add(name, value);
			return this;
		}

		public NetRequestBuilder AddParam(string name, int value)
		{
			Params.Add(name, value.ToString());
			return this;
		}

		public NetRequestBuilder AddParam(string name, object value)
		{
			// Non-string, non-int values are sent as their JSON text.
			Params.Add(name, MiniJSON.Json.Serialize(value));
			return this;
		}

		private string BuildFullRequestString(bool encode = true)
		{
			// Called with encode false only from GetHMAC, so the signature covers the raw,
			// unescaped text.
			return BuildUrlString() + "?" + BuildParamString(encode);
		}

		private string BuildUrlString()
		{
			return NetServiceLocator.GetService().UrlBase + Params["url"];
		}

		private string BuildParamString(bool encode = true)
		{
			var builder = new System.Text.StringBuilder();

			// Entries come out in key order: {"url":"player/login","b":"2","a":"1"} yields
			// "a=1&b=2".
			foreach (var param in Params) {
				if (param.Key == "url") {
					continue;
				}

				if (builder.Length > 0) {
					builder.Append("&");
				}
				builder.Append(encode ? WWW.EscapeURL(param.Key) : param.Key);
				builder.Append("=");
				builder.Append(encode ? WWW.EscapeURL(param.Value) : param.Value);
			}

			return builder.ToString();
		}

		public string GetHMAC()
		{
			// The UTF-8 bytes of Token are the HMAC key; a null Token is treated as an empty
			// string.
			var key = System.Text.Encoding.UTF8.GetBytes(NetServiceLocator.GetService().Token ?? string.Empty);
			var kha = new System.Security.Cryptography.HMACSHA256(key);
			var bytes = kha.ComputeHash(
				System.Text.Encoding.UTF8.GetBytes(BuildFullRequestString(false)));
			// The Base64 digest is URL-escaped here and stored as the "hash" value.
			return WWW.EscapeURL(System.Convert.ToBase64String(bytes));
		}

		public WWW BuildRequestWWW()
		{
			var headers = new Dictionary<string, string>();
			headers.Add("Accept-Language", Application.systemLanguage.ToString());

			// Clearing earlier hash entries lets a builder be built again: the signature is then
			// computed over the real parameters only, and the later Add calls do not throw on
			// duplicates.
			if (Params.ContainsKey("hash")) {
				Params.Remove("hash");
			}

			if (Params.ContainsKey("useHash")) {
				Params.Remove("useHash");
			}

			// The hash is computed before "hash" or "useHash" is added, so neither is covered by
			// the signature.
			Params.Add("hash", GetHMAC());
			Params.Add("useHash", "true");
		
			switch (Type) {
			case NetRequestType.GET:
				return new WWW(BuildUrlString() + "?" + BuildParamString(), null, headers);
			case NetRequestType.POST:
				// The POST body is the escaped parameter string, which leaves out the "url" entry.
				var data = System.Text.Encoding.ASCII.GetBytes(BuildParamString());
				return new WWW(BuildUrlString(), data, headers);
			}

			// Reached only for a Type other than GET or POST.
			return null;
		}

		public BestHTTP.HTTPRequest BuildRequest()
		{
			if (Params.ContainsKey("hash")) {
				Params.Remove("hash");
			}

			if (Params.ContainsKey("useHash")) {
				Params.Remove("useHash");
			}

			Params.Add("hash", GetHMAC());
			Params.Add("useHash", "true");

			BestHTTP.HTTPRequest request = null;
			switch (Type) {
			case NetRequestType.GET:
				request = new BestHTTP.HTTPRequest(new Uri(BuildUrlString() + "?" + BuildParamString()));
				break;
			case NetRequestType.POST:
				request = new BestHTTP.HTTPRequest(new Uri(BuildUrlString()), BestHTTP.HTTPMethods.Post);
				// Unlike the WWW path, this loop sends every entry as a form field, including
				// "url".
				foreach (var param in Params) {
					request.AddField(param.Key, param.Value);
				}
				request.SetHeader("Content-Type", "application/x-www-form-urlencoded");
				break;
			}

			request.SetHeader("Accept-Language", Application.systemLanguage.ToString());
			return request;
		}
	}

	/// <summary>
	/// Acts as a closed set of endpoint paths: the constructor is private, and no Equals override
	/// is shown, so each static instance is a distinct dictionary key in Callbacks.
	/// </summary>
	public sealed class NetRequestURL
	{
		private readonly string url;

		private NetRequestURL(string url)
		{
			this.url = url;
		}

		public static readonly NetRequestURL CheckConnection = new NetRequestURL("session/checkconnection");
		public static readonly NetRequestURL RefreshToken = new NetRequestURL("session/refreshtoken");
		public static readonly NetRequestURL GetTime = new NetRequestURL("session/gettime");

		public static readonly NetRequestURL Login = new NetRequestURL("player/login");
		public static readonly NetRequestURL Logout = new NetRequestURL("player/logout");
		public static readonly NetRequestURL Checkin = new NetRequestURL("player/checkin");
		public static readonly NetRequestURL GetTimeline = new NetRequestURL("timeline/gettimeline");
		public static readonly NetRequestURL GetSubEvents = new NetRequestURL("timeline/getsubevents");
		public static readonly NetRequestURL RegisterEvent = new NetRequestURL("timeline/registerevent");
		public static readonly NetRequestURL CreatePlayer = new NetRequestURL("player/createplayer");
		public static readonly NetRequestURL GetPlayerData = new NetRequestURL("player/getplayerdata");
		public static readonly NetRequestURL GetAvatar = new NetRequestURL("player/getavatar");
		public static readonly NetRequestURL SetAvatar = new NetRequestURL("player/setavatar");
		public static readonly NetRequestURL GetSnapshot = new NetRequestURL("player/getsnapshot");
		public static readonly NetRequestURL UpdateEventFlags = new NetRequestURL("player/updateeventflags");

		public static readonly NetRequestURL FollowPlayer = new NetRequestURL("player/followplayer");
		public static readonly NetRequestURL UnfollowPlayer = new NetRequestURL("player/unfollowplayer");
		public static readonly NetRequestURL GetFollowingList = new NetRequestURL("player/getfollowinglist");
		public static readonly NetRequestURL GetFollowerList = new NetRequestURL("player/getfollowerlist");
		public static readonly NetRequestURL SetParty = new NetRequestURL("player/setparty");
		public static readonly NetRequestURL GetParty = new NetRequestURL("player/getparty");
		public static readonly NetRequestURL GetPlayerByName = new NetRequestURL("player/getplayerbyname");

		public static readonly NetRequestURL SetSelectedConsumables = new NetRequestURL("player/setselectedconsumables");
		public static readonly NetRequestURL GetSelectedConsumables = new NetRequestURL("player/getselectedconsumables");
		public static readonly NetRequestURL GetInventory = new NetRequestURL("player/getinventory");
		public static readonly NetRequestURL AddItems = new NetRequestURL("player/additems");
		public static readonly NetRequestURL RemoveItems = new NetRequestURL("player/removeitems");
		public static readonly NetRequestURL AddInventorySlots = new NetRequestURL("player/addinventoryslots");
		public static readonly NetRequestURL AddFollowSlots = new NetRequestURL("player/addfollowslots");
		public static readonly NetRequestURL AddGold = new NetRequestURL("player/addgold");
        public static readonly NetRequestURL SynthesizeItems = new NetRequestURL("player/synthesizeitems");
        public static readonly NetRequestURL GetSynthesisResult = new NetRequestURL("player/getsynthesisresult");
        public static readonly NetRequestURL GetFusionPreview = new NetRequestURL("player/getfusionpreview");
        public static readonly NetRequestURL ReduceSynthesisTime = new NetRequestURL("player/reducesynthesistime");

		public static readonly NetRequestURL SetEquippedItems = new NetRequestURL("player/setequippeditems");
		public static readonly NetRequestURL GetCurrentDungeon = new NetRequestURL("player/getcurrentdungeon");
		public static readonly NetRequestURL ExitDungeon = new NetRequestURL("player/exitdungeon");
		public static readonly NetRequestURL ExitFloor = new NetRequestURL("player/exitfloor");
		public static readonly NetRequestURL ExitDungeon2 = new NetRequestURL("player/exitdungeon2");
        public static readonly NetRequestURL SaveDungeonProgress = new NetRequestURL("player/savedungeonprogress");
        public static readonly NetRequestURL SetLocation = new NetRequestURL("player/setlocation");
        public static readonly NetRequestURL ChangeJob = new NetRequestURL("player/changejob");
        public static readonly NetRequestURL ClaimStaminaExp = new NetRequestURL("player/claimstaminaexp");
        public static readonly NetRequestURL RecoverStamina = new NetRequestURL("player/recoverstamina");

		public static readonly NetRequestURL GetDungeonInstance = new NetRequestURL("world/getdungeoninstance");
		public static readonly NetRequestURL GetTownTravelInstance = new NetRequestURL("world/gettowntravelinstance");
		public static readonly NetRequestURL GetShop = new NetRequestURL("world/getshop");
		public static readonly NetRequestURL GetTown = new NetRequestURL("world/gettown");
		public static readonly NetRequestURL GetPlayersInLocation = new NetRequestURL("world/getplayersinlocation");
		public static readonly NetRequestURL SearchExchange = new NetRequestURL("world/searchexchange");
		public static readonly NetRequestURL OfferExchangeItem = new NetRequestURL("world/offerexchangeitem");
		public static readonly NetRequestURL GetExchangeItems = new NetRequestURL("world/getexchangeitems");
		public static readonly NetRequestURL BuyExchangeItem = new NetRequestURL("world/buyexchangeitem");
		public static readonly NetRequestURL ClaimExchangeItem = new NetRequestURL("world/claimexchangeitem");
        public static readonly NetRequestURL ClaimPresent = new NetRequestURL("world/claimpresent");

		public static readonly NetRequestURL CheckDataHash = new NetRequestURL("data/checkdatahash");
		public static readonly NetRequestURL GetTypeData = new NetRequestURL("data/gettypedata");

		public static readonly NetRequestURL GetProductList = new NetRequestURL("billing/getproductlist");
		public static readonly NetRequestURL ProcessPurchase = new NetRequestURL("billing/android/processpurchase");
		public static readonly NetRequestURL ConsumePurchase = new NetRequestURL("billing/android/consumepurchase");

		public static readonly NetRequestURL RegisterPush = new NetRequestURL("notifications/android/registerpush");
		public static readonly NetRequestURL UnregisterPush = new NetRequestURL("notifications/android/unregisterpush");

		public static readonly NetRequestURL GetIDList = new NetRequestURL("debug/getidlist");
		public static readonly NetRequestURL AddExchangeSlots = new NetRequestURL("player/addexchangeslots");

		public static readonly NetRequestURL ClaimQuestReward = new NetRequestURL("player/claimquestreward");
		public static readonly NetRequestURL LoginWithFacebookID = new NetRequestURL("player/loginwithfbid");
		public static readonly NetRequestURL FacebookLogin = new NetRequestURL("player/facebooklogin");
		public static readonly NetRequestURL FacebookLogout = new NetRequestURL("player/facebooklogout");
		public static readonly NetRequestURL GetFacebookFriendData = new NetRequestURL("player/getfbfrienddata");
		public static readonly NetRequestURL SendStamp = new NetRequestURL("player/sendstamp");
		public static readonly NetRequestURL ContinueDungeon = new NetRequestURL("player/continuedungeon");

		/// <summary>
		/// Lets an instance be passed wherever a path string is expected, such as the
		/// NetRequestBuilder constructor.
		/// </summary>
		public static implicit operator string(NetRequestURL url)
		{
			return url.url;
		}
	}

	public class NetServiceLocator
	{
		private static NetService Service;
        /// <summary>
        /// Created on first use of the locator, so GetService returns the null service until
        /// RegisterService runs.
        /// </summary>
        private static GameObject gameObject = new GameObject("NetService");
        private static NetService NullService = gameObject.AddComponent<NullNetService>();

		public static NetworkReachability NetReachability { get; protected set; }

		public static NetService GetService()
		{
			if (Service == null) {
			    return NullService;
			}

			return Service;
		}

		void Start()
		{
			BestHTTP.HTTPManager.Setup();
		}

        public static void Startup()
        {
            NetServiceLocator.UpdateNetReachability();
			// When offline at startup, no service is registered, and requests go to
			// NullNetService, which only logs them.
			if (NetServiceLocator.NetReachability == NetworkReachability.NotReachable) {
				solritor.Debug.Print("Not connected to any network!");
				return;
			}

            RegisterService<ReleaseNetService>();
        }

		public static void RegisterService<T>() where T : NetService
		{
            // Removes the current NetService component, at first the null one, before adding the
            // new type.
            GameObject.Destroy(gameObject.GetComponent<NetService>());

            Service = (NetService)gameObject.AddComponent<T>();
		}

		public static void UnregisterService()
		{
            GameObject.Destroy(Service);
			Service = null;
		}

		public static void UpdateNetReachability()
		{
			NetReachability = Application.internetReachability;
		}
	}

	public abstract class NetService : MonoBehaviour
	{
		public const string DefaultUrlBase = "https://game-api.example/";

		public string UrlBase { get; protected set; }
		public Queue<string> ServerResponses { get; protected set; }
		public string Token { get; set; }

		private DateTime _TokenExpiration;
		/// <summary>
		/// Each assignment asks ScheduleTokenRefresh to plan a refresh; that call returns early
		/// while one is already pending.
		/// </summary>
		public DateTime TokenExpiration {
			get {
				return _TokenExpiration;
			}

			set {
				_TokenExpiration = value;
				ScheduleTokenRefresh();
			}
		}

		public Dictionary<NetRequestURL, NetRequest.NetCallback> Callbacks { get; protected set; }

		protected Queue<NetRequest> RequestQueue;
		protected DialogWindow NetDialog;
		protected bool RefreshScheduled;
		/// <summary>
		/// Counts started blocking requests; the wait dialog is shown while this is above zero.
		/// </summary>
		protected int BlockCount { get; set; }

		protected NetService()
		{
			ServerResponses = new Queue<string>();
			RequestQueue = new Queue<NetRequest>();
			Callbacks = new Dictionary<NetRequestURL, NetRequest.NetCallback>();
		}

		public abstract void SendRequest(NetRequest request);
		public abstract void FinalizeRequest(NetRequest request);

		public virtual void LogNetworkResponse(string url, string response, bool success = true)
		{
		}

		public virtual void HandleNetworkError(NetRequest request)
		{
		}

		protected void StartNetDialog()
		{
			if (NetDialog == null) {
				// The dialog is created once and reused; if creation fails, requests still
				// proceed, just without the dialog.
				NetDialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
				if (NetDialog == null) {
					return;
				}
			}

			NetDialog.SetFullWidth(false);
			NetDialog.StartDialog(DialogWindow.DlgType.Net_WaitResponse, string.Empty);
			NetDialog.SetPos(Vector3.zero);
			NetDialog.SetTailAlign(DialogWindow.TailAlign.Center);
			NetDialog.SetTailDisp(false);
			NetDialog.SetForefront(true);
			NetDialog.SetTransparent(false);
			NetDialog.SetEnterType(DialogWindow.EnterType.None);
		}

		protected void EndNetDialog()
		{
			if (NetDialog != null) {
				NetDialog.CancelDialog();
			}
		}

		protected void ScheduleTokenRefresh()
		{
			// Only one refresh may be pending at a time, and none is planned without a valid
			// player ID.
			if (RefreshScheduled || !GameSave.IsPlayerIDValid()) {
				return;
			}

			// Wait time runs to four hours before expiry: with expiry 10 hours away it is 21600 s;
			// with expiry under four hours away it is negative.
			var seconds = (float)TokenExpiration.AddHours(-4.0).Subtract(DateTime.UtcNow).TotalSeconds;
			StartCoroutine(TokenRefreshCoroutine(seconds));

			RefreshScheduled = true;
		}

		protected IEnumerator TokenRefreshCoroutine(float seconds)
		{
			yield return new WaitForSeconds(seconds);

			var refreshRequest = NetRequestFactory.BuildRefreshTokenRequest();
			// When the response sets TokenExpiration on this instance, its ScheduleTokenRefresh
			// call returns early because the flag is still set; the flag is then cleared and the
			// next refresh scheduled here.
			refreshRequest.Callback += (response) => {
				if (response.ContainsKey("token") && response["token"] != null) {
					var token = response["token"] as IDictionary<string, object>;
					if (token.ContainsKey("tokenString") && token["tokenString"] != null) {
						NetServiceLocator.GetService().Token = token["tokenString"].ToString();
					}

					if (token.ContainsKey("expiration") && token["expiration"] != null) {
						NetServiceLocator.GetService().TokenExpiration = TimelineDataHelper.GetDateTimeByNetString(token["expiration"].ToString());
					}
				}

				// Runs even when the response holds no token, so a refresh is always scheduled
				// again from the current expiration.
				RefreshScheduled = false;
				ScheduleTokenRefresh();
			};
			NetServiceLocator.GetService().SendRequest(refreshRequest);
		}
	}

	public class NullNetService : NetService
	{
		public NullNetService()
		{
			// This callback is process-wide, so whichever service was constructed last sets it; it
			// accepts a server certificate only when the chain reports no SSL policy errors.
			System.Net.ServicePointManager.ServerCertificateValidationCallback =
				new System.Net.Security.RemoteCertificateValidationCallback(
					TrustAllCertificatePolicy.ServerCertificateValidation);

			UrlBase = DefaultUrlBase;
		}

		public override void SendRequest(NetRequest request)
		{
			// The request is dropped with a log line saying no net service is registered, so its
			// callback is not run here.
			solritor.Debug.Print("NETWORK: <color=red>通信しようとしたけど、ネットサービスが登録されていない。</color>");
		}

		public override void FinalizeRequest(NetRequest request)
		{
			solritor.Debug.Print("NETWORK: <color=red>通信しようとしたけど、ネットサービスが登録されていない。</color>");
		}
	}

	public class DebugNetService : NetService
	{
		public const string TestUrlBase = "https://game-api-test.example/";

		public DebugNetService()
		{
			System.Net.ServicePointManager.ServerCertificateValidationCallback =
				new System.Net.Security.RemoteCertificateValidationCallback(
					TrustAllCertificatePolicy.ServerCertificateValidation);

			UrlBase = TestUrlBase;
		}

		public override void SendRequest(NetRequest request)
		{
			// Offline, an OK dialog is shown; choosing Decide calls SendRequest again, which
			// rechecks reachability, so the dialog repeats until a network is found, and any other
			// result drops the request.
			NetServiceLocator.UpdateNetReachability();
			if (NetServiceLocator.NetReachability == NetworkReachability.NotReachable) {
				var messageDialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
				messageDialog.Async = true;
				messageDialog.SetFullWidth(false);
				messageDialog.StartDialog(DialogWindow.DlgType.OK, NetErrorMessage.NoNetConnection);
				messageDialog.Callback += (result, window) => {
					DialogWindowMng.GetInstance().DestroyDialogWindow(messageDialog);
					if (result == DialogWindow.DlgResult.Decide) {
						this.SendRequest(request);
					}
				};
				messageDialog.SetPos(Vector3.zero);
				messageDialog.SetTailAlign(DialogWindow.TailAlign.Center);
				messageDialog.SetTailDisp(false);
				messageDialog.SetForefront(true);
				messageDialog.SetTransparent(false);
				messageDialog.SetEnterType(DialogWindow.EnterType.None);
				return;
			}

			bool headRequest = false;
			// GET requests start at once and may overlap. A POST starts only when the queue is
			// empty and stays at the head while it runs: with POST A then POST B, A starts and B
			// waits until A is finalized.
			if (request.Builder.Type == NetRequestType.GET) {
				this.StartCoroutine(request.Execute());
				headRequest = true;
			} else {
				if (RequestQueue.Count == 0) {
					this.StartCoroutine(request.Execute());
					headRequest = true;
				}
				RequestQueue.Enqueue(request);
			}

			// Only requests started here are counted; a blocking POST left waiting is counted when
			// FinalizeRequest starts it.
			if (headRequest && request.Block) {
				if (BlockCount == 0) {
					StartNetDialog();
				}
				++BlockCount;
			}
		}

		public override void FinalizeRequest(NetRequest request)
		{
			if (request.Builder.Type == NetRequestType.POST) {
				// Assumes the finished POST is the queue head, which holds because only the head
				// is ever started.
				RequestQueue.Dequeue();
				if (RequestQueue.Count > 0) {
					StartCoroutine(RequestQueue.Peek().Execute());
					if (RequestQueue.Peek().Block) {
						if (BlockCount == 0) {
							StartNetDialog();
						}
						++BlockCount;
					}
				}
			}

			// The next request is counted before this one is released, so back-to-back blocking
			// requests keep the dialog open: the count goes 1, 2, 1 instead of reaching zero.
			if (request.Block) {
				--BlockCount;
				if (BlockCount == 0) {
					EndNetDialog();
				}
			}
		}

		public override void LogNetworkResponse(string url, string response, bool success = true)
		{
			var builder = new System.Text.StringBuilder();
			builder.Append("NETWORK (").Append(url).Append("): ").Append(success ? "<color=green>" : "<color=red>");
			// An empty response logs the word for success or failure; one over 140 characters is
			// cut to 137 and given "...", making 140.
			if (response.Length == 0) {
				builder.Append(success ? "成功" : "失敗");
			} else if (response.Length > 140) {
				builder.Append(response.Substring(0, 137).Replace("\n", string.Empty)).Append("...");
			} else {
				builder.Append(response.Replace("\n", string.Empty));
			}
			builder.Append("</color>");
			solritor.Debug.Print(builder.ToString());
		}

		public override void HandleNetworkError(NetRequest request)
		{
			base.HandleNetworkError(request);
		}
	}

	public class ReleaseNetService : NetService
	{
        public ReleaseNetService()
        {
            System.Net.ServicePointManager.ServerCertificateValidationCallback =
                new System.Net.Security.RemoteCertificateValidationCallback(
                    TrustAllCertificatePolicy.ServerCertificateValidation);

            // The dots in the version-like segment become hyphens so it can form part of a host
            // name.
            UrlBase = "https://" + "1.20".Replace(".", "-") + "-dot-game-api.example/";
            // The setting "settings/ServerUrl" points the client at another server.
            TextAsset serverUrl = Resources.Load<TextAsset>("settings/ServerUrl");
            // The trimmed file text replaces the whole base, so it must carry the scheme and
            // trailing slash, since paths are appended directly.
            if (serverUrl != null) UrlBase = serverUrl.text.Trim();
        }

		/// <summary>
		/// Same dispatch and blocking rules as DebugNetService; this class has no logging override,
		/// so responses are not printed.
		/// </summary>
		public override void SendRequest(NetRequest request)
		{
			NetServiceLocator.UpdateNetReachability();
			if (NetServiceLocator.NetReachability == NetworkReachability.NotReachable) {
				var messageDialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
				messageDialog.Async = true;
				messageDialog.SetFullWidth(false);
				messageDialog.StartDialog(DialogWindow.DlgType.OK, NetErrorMessage.NoNetConnection);
				messageDialog.Callback += (result, window) => {
					DialogWindowMng.GetInstance().DestroyDialogWindow(messageDialog);
					if (result == DialogWindow.DlgResult.Decide) {
						this.SendRequest(request);
					}
				};
				messageDialog.SetPos(Vector3.zero);
				messageDialog.SetTailAlign(DialogWindow.TailAlign.Center);
				messageDialog.SetTailDisp(false);
				messageDialog.SetForefront(true);
				messageDialog.SetTransparent(false);
				messageDialog.SetEnterType(DialogWindow.EnterType.None);
				return;
			}

			bool headRequest = false;
			if (request.Builder.Type == NetRequestType.GET) {
				this.StartCoroutine(request.Execute());
				headRequest = true;
			} else {
				if (RequestQueue.Count == 0) {
					this.StartCoroutine(request.Execute());
					headRequest = true;
				}
				RequestQueue.Enqueue(request);
			}

			if (headRequest && request.Block) {
				if (BlockCount == 0) {
					StartNetDialog();
				}
				++BlockCount;
			}
		}

		public override void FinalizeRequest(NetRequest request)
		{
			if (request.Builder.Type == NetRequestType.POST) {
				RequestQueue.Dequeue();
				if (RequestQueue.Count > 0) {
					StartCoroutine(RequestQueue.Peek().Execute());
					if (RequestQueue.Peek().Block) {
						if (BlockCount == 0) {
							StartNetDialog();
						}
						++BlockCount;
					}
				}
			}

			if (request.Block) {
				--BlockCount;
				if (BlockCount == 0) {
					EndNetDialog();
				}
			}
		}
	}

	/// <summary>
	/// Both checks accept only a connection with no reported problem: a zero problem code, or
	/// SslPolicyErrors.None.
	/// </summary>
	public class TrustAllCertificatePolicy
	{
		public bool CheckValidationResult(
			System.Net.ServicePoint sp,
			System.Security.Cryptography.X509Certificates.X509Certificate cert,
			System.Net.WebRequest req,
			int problem)
		{
			return problem == 0;
		}

		public static bool ServerCertificateValidation(
			System.Object sender,
			System.Security.Cryptography.X509Certificates.X509Certificate cert,
			System.Security.Cryptography.X509Certificates.X509Chain chain,
			System.Net.Security.SslPolicyErrors errors)
		{
			return errors == System.Net.Security.SslPolicyErrors.None;
		}
	}
}
