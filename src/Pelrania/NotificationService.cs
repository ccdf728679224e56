/*
 * Base for platform notification services. It stores the user's on/off choice in PlayerPrefs, maps
 * notification keys to scheduled ids, and exposes empty hooks for subclasses to override. Enable
 * saves the choice, then either registers push or unregisters it and cancels everything.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Pelrania
{
    public abstract class NotificationService : UnityEngine.MonoBehaviour 
    {
    	
    	private const string EnabledSettingKey = "notificationsEnabled";
        /// <summary>
        /// Starts at 0, so the first id GenerateIndex hands out is 1.
        /// </summary>
        private int NotificationIndex = 0;
    	
    	protected Dictionary<string, int> Notifications = new Dictionary<string,int>();
    	
    	public bool IsEnabled
    	{
    		get;protected set;
    	}

        public virtual void Init()
        {
            // The stored text comes from bool.ToString, "True" or "False"; bool.Parse accepts
            // these case-insensitively, as well as the default "true".
            this.IsEnabled = bool.Parse(PlayerPrefs.GetString(EnabledSettingKey, "true"));
            if (this.IsEnabled) this.RegisterPush();
        }
    	
    	public void Enable(bool enable)
    	{
    		this.IsEnabled = enable;
    		PlayerPrefs.SetString(EnabledSettingKey, enable.ToString());
    		PlayerPrefs.Save();
    		
    		if (this.IsEnabled)
    		{
    			this.RegisterPush();
    		} 
    		else
    		{
    			this.UnregisterPush();
    			this.CancelAllNotifications();
    		}
    		
    	}
    	
    	public virtual void DungeonAutoFinish(string dungeonId)
    	{
    	}

        public virtual void ReachTown(string townId)
        {
        }
        
        public virtual void SynthesisComplete(string townId, Pelrania.SynthesisType synthType, string resultId, DateTime endTime)
        {
        }
    	
    	protected virtual void RegisterPush()
    	{
    	}
    	
    	protected virtual void UnregisterPush()
    	{
    	}
    	
    	protected virtual void CreateNotification(string key, string title, string text, int seconds)
    	{
        }

        public virtual void CancelAllNotifications()
        {
            // Clears only the key-to-id bookkeeping; subclasses also cancel the notifications
            // scheduled on the device.
            Notifications.Clear();
        }

        protected int GenerateIndex()
        {
            // The old value is compared before the increment: 0 returns 1, and a counter at
            // int.MaxValue wraps to 1, so ids stay positive.
            if (NotificationIndex++ == int.MaxValue) NotificationIndex = 1;

            return NotificationIndex;
        }
        
        void OnApplicationFocus(bool focusStatus)
        {
            // Cancels every tracked notification each time focus returns, so timers must be
            // scheduled again afterward.
            if (focusStatus)
            {
                // バックグランドプッシュ通知から起動時にプッシュ通知をキャンセルする。
                CancelAllNotifications();
            }
        }
        
    }

}
