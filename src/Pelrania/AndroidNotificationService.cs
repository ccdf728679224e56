/*
 * Schedules Android local notifications for in-game timers and registers the device for remote
 * push, reporting the resulting registration ID to the game server. NotificationServiceLocator
 * owns one GameObject that first holds a NullNotificationService component. Startup replaces that
 * component with AndroidNotificationService and then calls Init, which reads the enabled flag and
 * may start push registration. Each event method builds localized title and text and passes them
 * to CreateNotification. CreateNotification schedules the notification under a string key and
 * records the integer id in the shared Notifications dictionary, so a key already present is
 * skipped, or for synthesis is cancelled and replaced.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Pelrania
{
    public class AndroidNotificationService : NotificationService
    {
		public const string SenderID = "YOUR_GCM_SENDER_ID";
		public const string APIKey = "YOUR_GCM_API_KEY";
		private const string RegistrationIDKey = "pushRegistrationID";
		private const int PollInterval = 60;

		private string registrationID;

		void Awake()
		{
			// Handlers are bound by event-name strings; OnRegistered is the one that acts,
			// forwarding the new registration ID to the server.
			GoogleCloudMessageService.instance.addEventListener("cloud_message_service_registration_failed", OnRegFailed);
			GoogleCloudMessageService.instance.addEventListener("cloud_message_service_registration_recived", OnRegistered);
			GoogleCloudMessageService.instance.addEventListener("cloud_message_loaded", OnMessageLoaded);
		}

		public override void Init()
		{
			// The base call reads the enabled flag and may call RegisterPush, which runs before
			// the next line reads the saved ID, so registrationID is still null during that call.
			base.Init();
			this.registrationID = PlayerPrefs.GetString(RegistrationIDKey, string.Empty);
		}

		protected override void RegisterPush()
		{
			// Registration starts only while no ID is held and the player ID is valid; the sender
			// ID must be set on the native settings before RgisterDevice is called.
			if (string.IsNullOrEmpty(this.registrationID) && GameSave.IsPlayerIDValid()) {
				AndroidNativeSettings.Instance.GCM_SenderId = SenderID;
				GoogleCloudMessageService.instance.RgisterDevice();
			}
		}

		protected override void UnregisterPush()
		{
			NetServiceLocator.GetService().SendRequest(NetRequestFactory.BuildUnregisterPushRequest());
		}

		void Toast()
		{

		}

		void Update()
		{

		}

		void LoadLastMessage()
		{
			GoogleCloudMessageService.instance.LoadLastMessage();
		}

		protected override void CreateNotification(string key, string title, string text, int seconds)
		{
			// A key that is already scheduled is left as it is, so a second call with new timing
			// does nothing until CancelAllNotifications clears the dictionary.
			if (Notifications.ContainsKey(key)) {
				return;
			}
			var id = GenerateIndex();
			var builder = new AndroidNotificationBuilder(id, title, text, seconds);
			builder.SetVibration(true);
			AndroidNotificationManager.instance.ScheduleLocalNotification(builder);
			Notifications.Add(key, id);
		}

        public override void DungeonAutoFinish(string dungeonId)
        {
            if (!IsEnabled) {
                return;
            }

            // A 60-second margin is added to the dungeon end time; if even that moment has passed,
            // nothing is scheduled.
            var dungeonEnd = DungeonMng.GetInstance().GetEndDateTime().AddSeconds(60.0);
			if (dungeonEnd < DateTime.UtcNow) {
				return;
			}

			// The delay is clamped to at least 10 seconds: an end time 30 s away gives 90 s, and
			// one whose margin leaves 4 s gives 10 s.
			var seconds = (int)Mathf.Max((float)dungeonEnd.Subtract(DateTime.Now.ToUniversalTime()).TotalSeconds, 10);
			var dungeonName = TextMng.GetTextObj("MES_" + dungeonId).GetDispText();
			var title = new StringBuilder().Append(TextMng.GetTextObj("MES_Notification_DungeonAutoFinish_Title").GetDispText()).Replace("{DungeonName}", dungeonName).ToString();
			var text = new StringBuilder().Append(TextMng.GetTextObj("MES_Notification_DungeonAutoFinish_Text").GetDispText()).Replace("{DungeonName}", dungeonName).ToString();

            CreateNotification("dungeonAutoFinish", title, text, seconds);
        }

        public override void ReachTown(string townId)
        {
			if (!IsEnabled) {
				return;
			}

			// Uses the same DungeonMng end time and 60-second margin as DungeonAutoFinish, not a
			// town-specific time.
			var dungeonEnd = DungeonMng.GetInstance().GetEndDateTime().AddSeconds(60.0);
			if (dungeonEnd < DateTime.UtcNow) {
				return;
			}

			var seconds = (int)Mathf.Max((float)dungeonEnd.Subtract(DateTime.Now.ToUniversalTime()).TotalSeconds, 10);
			var townName = TextMng.GetTextObj("MES_" + townId + "_S").GetDispText();
			var title = new StringBuilder().Append(TextMng.GetTextObj("MES_Notification_ReachTown_Title").GetDispText()).Replace("{TownName}", townName).ToString();
			var text = new StringBuilder().Append(TextMng.GetTextObj("MES_Notification_ReachTown_Text").GetDispText()).Replace("{TownName}", townName).ToString();

			CreateNotification("reachTown", title, text, seconds);
        }

        public override void SynthesisComplete(string townId, SynthesisType synthType, string resultId, DateTime endTime)
        {
			if (!IsEnabled) {
				return;
			}

            // One key per town and synthesis type, e.g. town "A" with a type named "B" gives
            // "synthesisComplete_A_B", so each pair holds at most one pending notification.
            var key = new StringBuilder().Append("synthesisComplete_").Append(townId).Append("_").Append(synthType.ToString()).ToString();
			if (Notifications.ContainsKey(key)) {
				// The old notification is cancelled before the end-time check, so a call with a
				// past endTime still removes any earlier one for this key.
				AndroidNotificationManager.instance.CancelLocalNotification(Notifications[key], true);
				Notifications.Remove(key);
			}

			if (endTime < DateTime.UtcNow) {
				return;
			}

			// Unlike the dungeon methods, no 60-second margin is added here; only the 10-second
			// minimum applies.
			var seconds = (int)Mathf.Max((float)endTime.Subtract(DateTime.Now.ToUniversalTime()).TotalSeconds, 10);
            var townName = TextMng.GetTextObj("MES_" + townId + "_S").GetDispText();
            var synthTypeName = TextMng.GetTextObj("MES_SynthesisType_" + synthType).GetDispText();
			var resultName = EquipmentData.GetDispName(resultId);
			var title = new StringBuilder().Append(TextMng.GetTextObj("MES_Notification_SynthesisComplete_Title").GetDispText()).Replace("{SynthesisType}", synthTypeName).ToString();
            var text = new StringBuilder().Append(TextMng.GetTextObj("MES_Notification_SynthesisComplete_Text").GetDispText()).Replace("{TownName}", townName).Replace("{ItemName}", resultName).Replace("{SynthesisType}", synthTypeName).ToString();

			CreateNotification(key, title, text, seconds);
        }

        public override void CancelAllNotifications()
        {
			// The base clears the key-to-id bookkeeping; this line cancels what was scheduled on
			// the device.
			base.CancelAllNotifications();
			AndroidNotificationManager.instance.CancelAllLocalNotifications();
        }

        void OnRegFailed()
        {
			
        }

        void OnRegistered()
        {
			NetServiceLocator.GetService().SendRequest(NetRequestFactory.BuildRegisterPushRequest(GoogleCloudMessageService.instance.registrationId));
        }

        void OnMessageLoaded()
        {
			
        }
    }

	public class NotificationServiceLocator
	{
		private static NotificationService Service;
        /// <summary>
        /// Static initializers create the GameObject and its null component on first use of the
        /// locator, so GetService never returns null.
        /// </summary>
        private static GameObject gameObject = new GameObject("NotificationService");
        private static NotificationService NullService = gameObject.AddComponent<NullNotificationService>();

		public static NotificationService GetService()
		{
			if (Service == null) {
				return NullService;
			}

			return Service;
		}

        public static void Startup()
        {
            RegisterService<AndroidNotificationService>();
			// Init must follow registration because it runs on the component just added.
			Service.Init();
        }

		private static void RegisterService<T>() where T : NotificationService
		{
            // Removes whichever NotificationService component is on the object, at first the null
            // one, so only the new component remains.
            GameObject.Destroy(gameObject.GetComponent<NotificationService>());

            Service = (NotificationService)gameObject.AddComponent<T>();
		}

		private static void UnregisterService()
		{
            GameObject.Destroy(Service);
			Service = null;
		}
	}
}
