// Stand-in for Stan's Assets' Android Native plugin (not the library, no Android, no GCM): native alerts are logged,
// push registration answers with a registration id made on this device, local notifications are kept in a list,
// and the package info names the running program.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class AndroidMessage
{
	public string title { get; private set; }
	public string message { get; private set; }

	public static AndroidMessage Create(string title, string message)
	{
		Debug.Log("AndroidMessage: " + title + ": " + message);
		return new AndroidMessage { title = title, message = message };
	}
}

public class AndroidNativeSettings
{
	public static readonly AndroidNativeSettings Instance = new AndroidNativeSettings();

	public string GCM_SenderId = string.Empty;
}

public class GoogleCloudMessageService : SA_Singleton<GoogleCloudMessageService>
{
	/// <summary>Null until a registration succeeds.</summary>
	public string registrationId { get; private set; }

	/// <summary>
	/// Fails without a sender id; otherwise the id made here on the first registration is kept.
	/// </summary>
	public void RgisterDevice()
	{
		string sender = AndroidNativeSettings.Instance.GCM_SenderId;
		if (string.IsNullOrEmpty(sender))
		{
			dispatch("cloud_message_service_registration_failed");
			return;
		}
		if (registrationId == null) registrationId = sender + ":" + Guid.NewGuid().ToString("N");
		dispatch("cloud_message_service_registration_recived");
	}

	/// <summary>No message ever arrives here, so the loaded message is empty.</summary>
	public void LoadLastMessage()
	{
		dispatch("cloud_message_loaded");
	}
}

public class AndroidNotificationBuilder
{
	public AndroidNotificationBuilder(int id, string title, string message, int time)
	{
		Id = id;
		Title = title;
		Message = message;
		Time = time;
	}

	public int Id { get; private set; }
	public string Title { get; private set; }
	public string Message { get; private set; }
	/// <summary>Seconds from scheduling to showing.</summary>
	public int Time { get; private set; }
	public bool Vibration { get; private set; }

	public void SetVibration(bool vibration)
	{
		Vibration = vibration;
	}
}

public class AndroidNotificationManager : SA_Singleton<AndroidNotificationManager>
{
	/// <summary>Stand-in only: the notifications scheduled and not cancelled.</summary>
	public readonly List<AndroidNotificationBuilder> scheduled = new List<AndroidNotificationBuilder>();

	public int ScheduleLocalNotification(AndroidNotificationBuilder builder)
	{
		scheduled.Add(builder);
		Debug.Log("AndroidNotification in " + builder.Time + " s: " + builder.Title + ": " + builder.Message);
		return builder.Id;
	}

	public void CancelLocalNotification(int id, bool clearFromPrefs = true)
	{
		scheduled.RemoveAll(b => b.Id == id);
	}

	public void CancelAllLocalNotifications()
	{
		scheduled.Clear();
	}
}

public class AndroidAppInfoLoader : SA_Singleton<AndroidAppInfoLoader>
{
	public readonly PackageAppInfo PacakgeInfo = new PackageAppInfo();
}

public class PackageAppInfo
{
	/// <summary>The name of the running program's entry assembly.</summary>
	public readonly string packageName = (Assembly.GetEntryAssembly() ?? typeof(PackageAppInfo).Assembly).GetName().Name;
}
