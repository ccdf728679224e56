// Stand-in for UnionAssets.FLE (not the library): the event object and the dispatcher base the Stan's Assets
// managers inherit, with the listener calls the game makes (handlers with or without the event argument).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnionAssets.FLE
{
	public class CEvent
	{
		public CEvent(string name, object data)
		{
			this.name = name;
			this.data = data;
		}

		public string name { get; private set; }
		public object data { get; private set; }
	}

	public class EventDispatcher : MonoBehaviour
	{
		private readonly Dictionary<string, List<Delegate>> listeners_ = new Dictionary<string, List<Delegate>>();

		public void addEventListener(string eventName, Action handler) { Add(eventName, handler); }
		public void addEventListener(string eventName, Action<CEvent> handler) { Add(eventName, handler); }

		public void removeEventListener(string eventName, Action<CEvent> handler)
		{
			List<Delegate> list;
			if (listeners_.TryGetValue(eventName, out list)) list.Remove(handler);
		}

		/// <summary>
		/// Calls the listeners of eventName in the order they were added. A handler may add or remove listeners
		/// while it runs; that takes effect from the next dispatch.
		/// </summary>
		public void dispatch(string eventName, object data = null)
		{
			List<Delegate> list;
			if (!listeners_.TryGetValue(eventName, out list)) return;
			CEvent e = new CEvent(eventName, data);
			foreach (Delegate d in list.ToArray())
			{
				if (d is Action) ((Action)d)();
				else ((Action<CEvent>)d)(e);
			}
		}

		private void Add(string eventName, Delegate handler)
		{
			List<Delegate> list;
			if (!listeners_.TryGetValue(eventName, out list)) listeners_[eventName] = list = new List<Delegate>();
			list.Add(handler);
		}
	}
}
