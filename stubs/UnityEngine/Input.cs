// Stand-in for UnityEngine (not the engine): keyboard, mouse and IME input, fed by host hooks and latched per frame by Engine.Step.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276 }
	public enum IMECompositionMode { Auto, On, Off }
	public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

	public static class Input
	{
		private static readonly HashSet<KeyCode> pendingKeys_ = new HashSet<KeyCode>(), keys_ = new HashSet<KeyCode>();
		private static string pendingString_ = "";
		private static float pendingWheel_;
		private static Vector3 pendingMouse_;
		private static bool pendingPressed_, pressed_, down_, up_;

		public static Vector3 mousePosition { get; private set; }
		public static string inputString { get; private set; } = "";
		public static string compositionString { get; private set; } = "";
		public static Vector2 compositionCursorPos { get; set; }
		public static IMECompositionMode imeCompositionMode { get; set; }

		public static bool GetKeyDown(KeyCode key) { return keys_.Contains(key); }
		public static bool GetMouseButton(int button) { return button == 0 && pressed_; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && down_; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && up_; }
		private static float wheel_;
		public static float GetAxis(string axisName) { return axisName == "Mouse ScrollWheel" ? wheel_ : 0f; }

		/// <summary>Stand-in hook: mouse (button 0) position in screen pixels and held state, from the next Step on.</summary>
		public static void SetMouse(Vector3 position, bool pressed) { pendingMouse_ = position; pendingPressed_ = pressed; }
		/// <summary>Stand-in hook: the key is down for the next frame only.</summary>
		public static void PressKey(KeyCode key) { pendingKeys_.Add(key); }
		/// <summary>Stand-in hook: typed text for the next frame only.</summary>
		public static void SetInputString(string s) { pendingString_ = s ?? ""; }
		/// <summary>Stand-in hook: wheel movement for the next frame only.</summary>
		public static void SetScrollWheel(float delta) { pendingWheel_ = delta; }

		internal static void Latch()
		{
			keys_.Clear(); keys_.UnionWith(pendingKeys_); pendingKeys_.Clear();
			inputString = pendingString_; pendingString_ = "";
			wheel_ = pendingWheel_; pendingWheel_ = 0;
			mousePosition = pendingMouse_;
			down_ = pendingPressed_ && !pressed_;
			up_ = !pendingPressed_ && pressed_;
			pressed_ = pendingPressed_;
		}

		internal static void Clear()
		{
			pendingKeys_.Clear(); keys_.Clear();
			pendingString_ = inputString = compositionString = "";
			pendingWheel_ = wheel_ = 0;
			pendingMouse_ = mousePosition = Vector3.zero;
			pendingPressed_ = pressed_ = down_ = up_ = false;
			compositionCursorPos = Vector2.zero;
			imeCompositionMode = IMECompositionMode.Auto;
		}
	}

	/// <summary>The on-screen keyboard; the host types through the current one (TouchScreenKeyboard.current).</summary>
	public class TouchScreenKeyboard
	{
		public string text { get; set; }
		public bool done { get; set; }
		public bool wasCanceled { get; set; }
		public bool active { get; set; } = true;
		public TouchScreenKeyboardType type { get; private set; }
		/// <summary>Stand-in only: the keyboard opened last.</summary>
		public static TouchScreenKeyboard current { get; private set; }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType)
		{
			return current = new TouchScreenKeyboard { text = text ?? "", type = keyboardType };
		}

		/// <summary>Stand-in hook: finishes editing with this text (or cancels it).</summary>
		public void Submit(string value, bool cancel = false) { text = value; wasCanceled = cancel; done = true; active = false; }
	}
}
