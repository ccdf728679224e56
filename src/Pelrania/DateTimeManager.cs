/*
 * Keeps a clock synchronised with the server and a daily check-in schedule, as a single-instance
 * MonoBehaviour reached through static methods. Regaining focus sends a time request. Its reply
 * stores the server time and the local time at arrival, and GetNowDateTime adds the local time
 * elapsed since then. The reply also schedules a check-in coroutine for after the next midnight. A
 * separate stamp records a send time and blocks the next send for one minute.
 */
using UnityEngine;
using solritor;

using System;
using System.Collections;

namespace Pelrania {
	public class DateTimeManager : MonoBehaviour {
		private DateTime timestamp;
		private DateTime timestampNow;

		/// <summary>
		/// MinValue marks that no stamp has been recorded.
		/// </summary>
		private DateTime sendStampDate_ = DateTime.MinValue;

		// チェックイン用のバッファ
		private bool checkinScheduled = false; // スケジュール登録中かどうか
		private bool checkinDone = false; // checkin完了かどうか

		// インスタンス
		private static DateTimeManager instance_ = null;

		// MonoBehaviourイベント
		private void Start () {
		}
		
		private void Update () {
	    }
		
		private void Awake() {

			// インスタンス格納
			instance_ = this;

			// 初期化
			Init();
		}

		private void OnDestroy() {

			// 終了
			Term();

			// インスタンス解放
			instance_ = null;
		}

		private void OnApplicationFocus(bool focusStatus) {
			if(focusStatus == true) {
				SendGetTimeRequest();
			}
		}

		// 初期化
		private void Init() {
			timestamp  = DateTime.MinValue;
			sendStampDate_ = DateTime.MinValue;
		}

		private void Term() {
		}

		// 取得
		public static bool IsValid() {
			if(instance_ == null) {
				return false;
			}

			// 時刻データ無効はサーバーとの時刻取得通信を完遂していないとき
			return (instance_.timestamp.CompareTo(DateTime.MinValue) != 0);
		}

		public static DateTime GetNowDateTime() {
			if(instance_ == null) {
				// 時刻管理が無い場合は端末の時刻を返す
				return DateTime.Now;
			}

			if(IsValid() == true) {
				// Server time plus the local time elapsed since the reply, converted to local
				// time: a reply of 12:00:00 received 90 seconds ago yields 12:01:30.
				return instance_.timestamp.Add(DateTime.Now.Subtract(instance_.timestampNow)).ToLocalTime();
			}

			// それでも取れないときは端末の時刻を返す
			solritor.Debug.Warning("TimeManager: no valid data");
			return DateTime.Now;
		}
		
		// 時刻の取得
		public static void SendGetTimeRequest() {
			if(instance_ == null) {
				return;
			}

			// サーバーへリクエスト
			NetRequest request = NetRequestFactory.BuildGetTimeRequest();
			request.Callback += delegate (System.Collections.Generic.IDictionary<string,object> response) {
				if(response.ContainsKey("time") && response["time"] != null) {
					instance_.timestamp = TimelineDataHelper.GetDateTimeByNetString(response["time"].ToString());
					instance_.timestampNow = DateTime.Now;
					instance_.ScheduleCheckin();
				}
			};
			
			NetService service = NetServiceLocator.GetService();
			service.SendRequest(request);
		}

		// タッチタイミング（棒）
		public static void SetupSendStamp() {
			if(instance_ == null) {
				return;
			}

			instance_.sendStampDate_ = GetNowDateTime();
		}

		public static bool IsSendStampValid() {
			if(instance_ == null) {
				return false;
			}

			return (instance_.sendStampDate_.CompareTo(DateTime.MinValue) != 0);
		}

		public static bool IsSendableStamp() {
			if(instance_ == null) {
				return false;
			}

			if(IsSendStampValid() == false) {
				return true;
			}

			// With no stamp, sending is always allowed; otherwise it is allowed only once one
			// minute has passed since the stamp.
			return (GetNowDateTime().CompareTo(GetSendStampForbidEndDateTime()) >= 0);
		}

		public static DateTime GetSendStampForbidEndDateTime() {
			if(instance_ == null) {
				return DateTime.MinValue;
			}

			if(IsSendStampValid() == false) {
				return DateTime.MinValue;
			}

			return instance_.sendStampDate_.Add(new TimeSpan(0, 0, 1 * 60));
		}
		
		public static void ResetCheckinDone() {
			if(instance_ == null) {
				return;
			}

			instance_.checkinDone = false;
		}

		public static bool IsCheckinDone() {
			if(instance_ == null) {
				return false;
			}

			return instance_.checkinDone;
		}

		// 以下、チェックイン
		// ゲーム起動中なら、つぎの0時にチェックインを実行する
		private void ScheduleCheckin() {
			// Returning while a check-in is pending keeps repeated time replies from starting more
			// coroutines.
			if(instance_.checkinScheduled || !GameSave.IsPlayerIDValid()) {
				return;
			}

			// プレイヤーIDの末尾2桁整数を[0-60)にしたものを分単位のオフセットにする
			int offsetSeconds = 0;
			// The last two characters are read as a number, and TryParse leaves 0 if they do not
			// parse. For example, 75 becomes 15 after the modulo, which adds a 900-second delay.
			int.TryParse(GameSave.PlayerID.Substring(GameSave.PlayerID.Length - 2, 2), out offsetSeconds);
			offsetSeconds %= 60;

			float calledSeconds = (float)(offsetSeconds * 60);

			// 次のチェックインが実行できるまでのタイマー
			calledSeconds += (float)TimeZoneInfo.ConvertTimeToUtc(DateTime.Today).AddDays(1).Subtract(timestamp.Add(DateTime.Now.Subtract(timestampNow))).TotalSeconds;
			
			// スケジュールへ
			StartCoroutine(CheckinCoroutine(calledSeconds));
			checkinScheduled = true;
		}

		// スケジュール登録
		private IEnumerator CheckinCoroutine(float seconds) {
			yield return new WaitForSeconds(seconds);

			NetRequest checkinRequest = NetRequestFactory.BuildCheckinRequest();

			// クエスト情報の取得
			checkinRequest.Callback += delegate (System.Collections.Generic.IDictionary<string,object> response) {
				if(response.ContainsKey("completedQuests") && response["completedQuests"] != null) {
					PlayerDataHelper.ParseCompletedQuestsToMyPlayer(response["completedQuests"] as System.Collections.IList);
				}

				checkinDone = true;
			};
			
			NetService service = NetServiceLocator.GetService();
			service.SendRequest(checkinRequest);
			
			// 予約フラグの解除、次の予約をする
			checkinScheduled = false;
			ScheduleCheckin();
		}
	}
}
