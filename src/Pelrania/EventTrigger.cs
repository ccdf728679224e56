/*
 * Trigger that runs when a collider with the configured tag enters and no scenario is running.
 * Until an event flag becomes set, it sends a named message to a target object. After sending, it
 * deactivates itself if onceEveryBoot_ is on. Once the flag is set, it deactivates on the next
 * entry without sending anything.
 */
using UnityEngine;
using Pelrania;
using FullInspector;

namespace Pelrania
{
    public class EventTrigger : MonoBehaviour
    {
	[SerializeField]
	private GameObject sendTo_ = null;

	[SerializeField]
	private string tag_ = "MyAvatar";

	[SerializeField]
	private string untilEventFlag_ = string.Empty;

	[SerializeField]
	private string sendMessage_ = string.Empty;

	[SerializeField]
	private bool onceEveryBoot_ = true;

	public EventTrigger ()
	{
	}
	
	private void OnTriggerEnter2D (Collider2D c)
	{
		if (tag_ != string.Empty)
		{
			if (c.tag != tag_)
			{
				return;
			}
		}
		if (EventManager.IsScenarioRunning() == true)
		{
			return;
		}
		if (untilEventFlag_ == string.Empty || EventFlag.Get(untilEventFlag_) == false)
		{
			if (sendTo_ != null && sendMessage_ != string.Empty)
			{
				sendTo_.SendMessage (sendMessage_);
				if (onceEveryBoot_ == true)
				{
					gameObject.SetActive(false);
				}
			}
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
    }
}
