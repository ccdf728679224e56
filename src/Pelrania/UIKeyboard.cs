/*
 * Offers one text-entry interface over two backends. On iOS and Android it opens the system
 * on-screen keyboard, optionally calling SetFixScreenInfo(true) while it is open. Elsewhere it
 * adds a UIInput component to the GameMain object. Every property forwards to whichever backend
 * exists. Terminate reverses SetFixScreenInfo and removes the component.
 */
using UnityEngine;
namespace Pelrania {
	public class UIKeyboard {
		private TouchScreenKeyboard keyboard_;
		private UIInput input_;
		private bool fixScreen_ = true;

		public UIKeyboard(string text = "", TouchScreenKeyboardType type = TouchScreenKeyboardType.Default, bool fixScreen = true) {
			if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) {
				fixScreen_ = fixScreen;
				if (fixScreen_) {
					GameMain.GetInstance().SetFixScreenInfo(true);
				}
				keyboard_ = TouchScreenKeyboard.Open(text, type);
			}

			// Also taken on mobile if TouchScreenKeyboard.Open gave no keyboard.
			if (keyboard_ == null) {
				input_ = GameMain.inst.gameObject.AddComponent<UIInput>();
				input_.text = text;
			}
		}

		public void Terminate() {
			// SetFixScreenInfo(false) is called only when a system keyboard was opened with
			// fixScreen set.
			if ((keyboard_ != null) && fixScreen_) {
				GameMain.GetInstance().SetFixScreenInfo(false);
			}
			if (input_ != null) {
				Object.Destroy(input_);
				input_ = null;
			}
		}

		public string text {
			get {
				if (keyboard_ != null) {
					return keyboard_.text;
				}
				if (input_ != null) {
					return input_.text;
				}
				return string.Empty;
			}
			set {
				if (keyboard_ != null) {
					keyboard_.text = value;
				} else if (input_ != null) {
					input_.text = value;
				}
			}
		}

		/// <summary>
		/// Composition text exists only with the UIInput backend. The system keyboard yields an
		/// empty string.
		/// </summary>
		public string ime {
			get {
				if (input_ != null) {
					return input_.ime;
				}
				return string.Empty;
			}
		}

		public bool done {
			get {
				if (keyboard_ != null) {
					return keyboard_.done;
				}
				if (input_ != null) {
					return input_.done;
				}
				// With no backend, both done and wasCanceled report true, so callers waiting for
				// input do not wait forever.
				return true;
			}
		}

		public bool wasCanceled
		{
			get {
				if (keyboard_ != null) {
					return keyboard_.wasCanceled;
				}
				if (input_ != null) {
					return input_.wasCanceled;
				}
				return true;
			}
		}
	}
}
