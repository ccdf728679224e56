/*
 * Sends one HTTP request built by a NetRequestBuilder and handles the JSON reply as a Unity
 * coroutine. Execute moves any callback the net service registered for the request's URL onto this
 * request. HandleResponse then waits for the WWW, copies every reply field into Data, and invokes
 * Callback on status 200 or 202, or ErrorCallback otherwise. Failures open a modal dialog whose
 * callback retries, aborts or returns to the title. The static ShowingErrorMessage flag is shared
 * by all requests, so every waiting coroutine stays suspended until that dialog closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace Pelrania {
	public class NetRequest {
		private static readonly int MaxRetries = 3;
		/// <summary>
		/// While this is false, Retry never reaches the NetworkFailure branch, so retries of
		/// status-500 errors are unlimited and MaxRetries is not applied.
		/// </summary>
		private static readonly bool LimitRetries = false;
		
		public NetRequestBuilder Builder { get; set; }
		public event NetCallback Callback = null;
		public event NetCallback ErrorCallback = null;
		/// <summary>
		/// Set by CreateErrorDialog and cleared only by the three dialog callbacks.
		/// </summary>
		private static bool ShowingErrorMessage = false;
		
		public NetRequestURL Url { get; set; }
		public NetRequestResendPolicy ResendPolicy {
			get {
				return Builder.ResendPolicy;
			}
			private set {
				Builder.ResendPolicy = value;
			}
		}
		public IDictionary<string, object> Data { get; private set; }
		public bool Block { get; set; }
		
		/// <summary>
		/// Counts Retry calls over the life of this instance. RetryCallback resends the same
		/// object, so the count carries over.
		/// </summary>
		private int retryCount;
		
		public string Response { get; private set; }
		
		public NetRequest() {
			Builder = null;
			Callback = null;
			Data = new Dictionary<string, object>();
			Block = false;
		}
		
		private DialogWindow.DlgCallback AbortCallback() {
			return delegate(DialogWindow.DlgResult result, DialogWindow window) {
				DialogWindowMng.GetInstance().DestroyDialogWindow(window);
				GameMain.SetOperate(true);
				ShowingErrorMessage = false;
			};
		}
		
		private DialogWindow.DlgCallback RetryCallback() {
			return delegate(DialogWindow.DlgResult result, DialogWindow window) {
				DialogWindowMng.GetInstance().DestroyDialogWindow(window);
				GameMain.SetOperate(true);
				if(result == DialogWindow.DlgResult.Decide) {
					// Resends this same object, so Data keeps the failed reply's fields until the
					// new reply overwrites them.
					NetServiceLocator.GetService().SendRequest(this);
				}
				ShowingErrorMessage = false;
			};
		}
		
		private DialogWindow.DlgCallback FailCallback() {
			return delegate(DialogWindow.DlgResult result, DialogWindow window) {
				DialogWindowMng.GetInstance().DestroyDialogWindow(window);
				// After a failure the only way forward is back to the title; input and
				// ShowingErrorMessage are reset here.
				GameMain.SetOperate(true);
				ShowingErrorMessage = false;
				if(result == DialogWindow.DlgResult.Decide) {
					// Any other button result only closes the dialog.
					SequenceMng.GetInstance().JumpSequence(SequenceMng.GetInstance().GetCurrentSequence(), SEQID.TITLE, 0);
				}
			};
		}
		
		/**
		 * Executes the request and invokes the registered callback when complete.
		 */
		public IEnumerator Execute() {
			solritor.Debug.Assert(Builder != null);
			// The callback registered for this URL is moved onto Callback and removed from the
			// service, so it fires for this request and not for a later one to the same URL.
			if(NetServiceLocator.GetService().Callbacks.ContainsKey(Url)) {
				Callback += NetServiceLocator.GetService().Callbacks[Url];
				NetServiceLocator.GetService().Callbacks.Remove(Url);
			}
			return HandleResponse(Builder.BuildRequestWWW());
		}
		
		private IEnumerator HandleResponse(WWW request) {
			yield return request;
			NetServiceLocator.GetService().FinalizeRequest(this);
			
			if(string.IsNullOrEmpty(request.error)) {
				Dictionary<string, object> response = (Dictionary<string, object>) Json.Deserialize(request.text);
				// Every top-level reply field, including status and error, lands in Data and
				// overwrites same-named keys from earlier replies.
				foreach(KeyValuePair<string, object> pair in response) {
					AddData(pair.Key, pair.Value);
				}
				// Throws if the reply has no status field. The value is parsed through its string
				// form, so a JSON number such as 200 works.
				int status = int.Parse(response["status"].ToString());
				if(status == 200 || status == 202) {
					NetServiceLocator.GetService().LogNetworkResponse(Builder.Params["url"], request.text, true);
					if(Callback != null) Callback.Invoke(Data);
				}
				else {
					NetServiceLocator.GetService().LogNetworkResponse(Builder.Params["url"], request.text, false);
					NetServiceLocator.GetService().HandleNetworkError(this);
					if(ErrorCallback != null) ErrorCallback.Invoke(Data);
					
					// Handle invalid session ID.
					if(status == 401) {
						// A 401 is handled before the resend policy: the logged-in-elsewhere
						// dialog goes straight to FailCallback, and the coroutine ends here.
						DialogWindow failureDialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
						failureDialog.Async = true;
						failureDialog.SetFullWidth(false);
						failureDialog.StartDialog(
							DialogWindow.DlgType.OK,
							NetErrorMessage.LoggedInOnDifferentDevice.TextName,
							null, null, null, "", "", 0, 0, true
						);
						failureDialog.Callback += FailCallback();
						failureDialog.SetPos(Vector3.zero);
						failureDialog.SetTailAlign(DialogWindow.TailAlign.Center);
						failureDialog.SetTailDisp(false);
						failureDialog.SetForefront(true);
						failureDialog.SetTransparent(false);
						failureDialog.SetEnterType(DialogWindow.EnterType.None);
						yield break;
					}
					
					if(ResendPolicy != NetRequestResendPolicy.NONE) {
						// A 500 goes to Retry. Any other status shows the server's error, looked
						// up by its msgID.
						if(status == 500) {
							Retry();
						}
						else {
							try {
								Dictionary<string, object> error = (Dictionary<string, object>) response["error"];
								// The whole error object is passed as parameters, so its numbered
								// keys ("0", "1", ...) fill the dialog text and msgID is not read.
								Abort(NetErrorMessage.GetError(error["msgID"].ToString()), error);
							}
							catch(Exception e) {
								Debug.LogWarning(e.Message);
								// A missing error object or msgID, or a value of the wrong type,
								// ends up here and shows the generic failure dialog.
								Fail();
							}
						}
						// Block until dialog dismissed.
						while(ShowingErrorMessage) {
							yield return null;
						}
					}
				}
			}
			else {
				NetServiceLocator.GetService().LogNetworkResponse(Builder.Params["url"], request.error, false);
				NetServiceLocator.GetService().HandleNetworkError(this);
				if(ErrorCallback != null) ErrorCallback.Invoke(Data);
				if(ResendPolicy != NetRequestResendPolicy.NONE) {
					// For a transport error, the status is searched for in two response headers
					// and in the error text. Only a 500 leads to a retry; any other transport
					// error ends after the callbacks.
					if((request.responseHeaders.ContainsKey("STATUS") && request.responseHeaders["STATUS"].Contains("500"))
						|| (request.responseHeaders.ContainsKey("NULL") && request.responseHeaders["NULL"].Contains("500"))
						|| request.error.Contains("500")) {
						// Block until dialog dismissed.
						while(ShowingErrorMessage) {
							yield return null;
						}
						// Because of the wait above, this retry dialog opens only after any other
						// request's dialog has closed.
						Retry();
					}
				}
			}
			request.Dispose();
		}
		
		/**
		 * Retry the request if there are still remaining.
		 * Otherwise show a failure dialog.
		 * @param parameters	Optional parameters to pass along to the creation of a dialog (i.e. none or error codes).
		 */
		private void Retry(Dictionary<string, object> parameters = null) {
			if(!LimitRetries || retryCount < MaxRetries) {
				retryCount++;
				CreateErrorDialog(NetErrorMessage.NetworkError, parameters, RetryCallback());
			}
			else if(LimitRetries && retryCount >= MaxRetries) {
				CreateErrorDialog(NetErrorMessage.NetworkFailure, parameters, FailCallback());
			}
		}
		
		/**
		 * Abort the current chain of requests.
		 * @param error			The specific error.
		 * @param parameters	Optional parameters to pass along to the creation of a dialog (i.e. none or error codes).
		 */
		private void Abort(NetErrorMessage error, Dictionary<string, object> parameters = null) {
			CreateErrorDialog(error, parameters, AbortCallback());
		}
		
		private void Fail(Dictionary<string, object> parameters = null) {
			CreateErrorDialog(NetErrorMessage.NetworkFailure, parameters, FailCallback());
		}
		
		private void CreateErrorDialog(NetErrorMessage error, Dictionary<string, object> parameters, DialogWindow.DlgCallback callback) {
			// Input stays disabled until a dialog callback calls SetOperate(true).
			GameMain.SetOperate(false);
			ShowingErrorMessage = true;
			
			// Replace all parameter keys with message text.
			List<string> parameterText = new List<string>();
			if(parameters != null && parameters.Count > 0) {
				// Reads keys "0", "1", ... in order and stops at the first missing or null one.
				// For example, {"0":"a","2":"b"} gives only a. Non-numeric keys such as msgID are
				// never read.
				for(int i = 0; i < parameters.Count && parameters.ContainsKey(i.ToString()); i++) {
					if(parameters[i.ToString()] == null) {
						break;
					}
					string key = parameters[i.ToString()].ToString();
					// Each value is tried as a consumable, equipment and ingredient ID, in that
					// order. Failing those, it is looked up as the text entry MES_<value>, and if
					// that has no pages the raw string is kept.
					if(ConsumableItemData.IsValidID(key)) {
						parameterText.Add(ConsumableItemData.GetDispName(key));
					}
					else if(EquipmentData.IsValidID(key)) {
						parameterText.Add(EquipmentData.GetDispName(key));
					}
					else if (IngredientItemData.IsValidID(key)) {
						parameterText.Add(IngredientItemData.GetDispName(key));
					}
					else {
						TextObj txt = TextMng.GetTextObj("MES_" + key);
						if (txt.GetPageNum() > 0) {
							parameterText.Add(txt.GetDispText(0));
						}
						else {
							parameterText.Add(key);
						}
					}
				}
			}
			
			DialogWindow failureDialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
			failureDialog.Async = true;
			failureDialog.SetFullWidth(false);
			failureDialog.StartDialog(
				DialogWindow.DlgType.OK,
				error.TextName,
				null, null, parameterText, "", "", 0, 0, true
			);
			failureDialog.Callback += callback;
			failureDialog.SetPos(Vector3.zero);
			failureDialog.SetTailAlign(DialogWindow.TailAlign.Center);
			failureDialog.SetTailDisp(false);
			failureDialog.SetForefront(true);
			failureDialog.SetTransparent(false);
			failureDialog.SetEnterType(DialogWindow.EnterType.None);
		}
		
		public void AddData(string key, object value) {
			if(Data.ContainsKey(key)) {
				// Overwrites an existing key instead of throwing as Add would.
				Data[key] = value;
			}
			else {
				Data.Add(key, value);
			}
		}
		
		public delegate void NetCallback(IDictionary<string, object> obj);
	}
}
