// Stand-in for UnityEngine (not the engine): the uGUI text entry pieces and UnityEvent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent<T0>
	{
		private readonly List<UnityAction<T0>> listeners_ = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { listeners_.Add(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> l in listeners_.ToArray()) l(arg0); }
	}
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text { get; set; } = "";
	}

	public class InputField : Behaviour
	{
		public class SubmitEvent : Events.UnityEvent<string> { }

		private string text_ = "";
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public bool wasCanceled { get; private set; }
		public bool isFocused { get; private set; }
		public Text textComponent { get; set; }

		/// <summary>The typed text, mirrored into textComponent (by default the first Text below this object).</summary>
		public string text
		{
			get { return text_; }
			set
			{
				text_ = value ?? "";
				Text t = textComponent ? textComponent : gameObject.transform.Cast<Transform>().Select(c => c.GetComponent<Text>()).FirstOrDefault(c => c);
				if (t) t.text = text_;
			}
		}

		public void ActivateInputField() { isFocused = true; wasCanceled = false; }
		public void MoveTextEnd(bool shift) { }

		/// <summary>Stand-in hook: the user types text and ends editing (Return, or Escape when cancel is true).</summary>
		public void Submit(string value, bool cancel = false)
		{
			if (!cancel) text = value;
			wasCanceled = cancel;
			isFocused = false;
			onEndEdit.Invoke(text_);
		}
	}
}
