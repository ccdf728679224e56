/*
 * Collects keyboard text each frame from Unity's legacy Input into a buffer, and separately keeps
 * the current IME composition string. Enter or keypad Enter sets done. Escape sets both done and
 * wasCanceled. Owners read the results through the text, ime, done and wasCanceled properties.
 */
using System;
using System.Text;
using UnityEngine;

namespace Pelrania {
	public class UIInput : MonoBehaviour {
		private bool done_;
		private bool wasCanceled_;
		private StringBuilder builder_ = new StringBuilder();
		private string ime_ = String.Empty;

		void Awake() {
			done_ = false;
		}

		void Start() {
		}
	
		void Update() {
			// Asks for IME composition on every frame, so it stays on while this component exists.
			Input.imeCompositionMode = IMECompositionMode.On;
			Input.compositionCursorPos = Vector2.zero;

			if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
				done_ = true;
			} else if (Input.GetKeyDown(KeyCode.Escape)) {
				done_ = true;
				wasCanceled_ = true;
			}

			ime_ = Input.compositionString;
			if (!String.IsNullOrEmpty(Input.inputString)) {
				char key;
				// Characters are applied in the order Input reports them for the frame, so a
				// backspace only removes text typed before it.
				foreach (var c in Input.inputString) {
					key = c;
					// Back space = delete
					if (key == 8) {
						if (builder_.Length > 0) {
							builder_.Remove(builder_.Length - 1, 1);
						}
					} else {
						// Ignore control characters and invalid characters
						if (key < 32 || key == 63232 || key == 63233 || key == 63234 || key == 63235) {
							continue;
						}

						// Append the character
						builder_.Append(key);
					}
				}
			}
		}

		public string text {
			get { return builder_.ToString(); }
			// Clears the buffer, then copies the new value in, replacing typed text entirely.
			set {
				builder_.Remove(0, builder_.Length);

				char c;
				foreach (var ch in value) {
					c = ch;
					builder_.Append(c);
				}
			}
		}

		public string ime {
			get { return ime_; }
		}

		public bool done {
			get { return done_; }
		}

		public bool wasCanceled {
			get { return wasCanceled_; }
		}
	}
}
