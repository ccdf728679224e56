/*
 * Shows a uGUI InputField built from the common/EventSystem and common/Canvas resource prefabs.
 * The constructor instantiates both, clears and focuses the field, and sets the canvas layer and
 * camera. The field's onEndEdit callback flips done. Terminate destroys both objects. If a prefab
 * fails to load, the constructor returns early: done stays true and inputField_ stays null.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pelrania {
	public class UIInputField {
		private GameObject canvas_ = null;
		private InputField inputField_ = null;
		private Text dispText_ = null;
		private bool done_ = true;
		private GameObject eventSystem_ = null;

		public UIInputField() {
			// In a new instance both fields are still null, so these checks always pass and each
			// prefab is instantiated once per object.
			if (!eventSystem_) {
				Object prefabObj = (Object)Resources.Load("common/EventSystem");
				if (prefabObj == null) {
					Debug.Log("<color=red>InputField: No Prefab common/Canvas</color>");
					return;
				}
				eventSystem_ = Object.Instantiate(prefabObj) as GameObject;
			}

			if (!canvas_) {
				Object prefabObj = (Object)Resources.Load("common/Canvas");
				if (prefabObj == null) {
					Debug.Log("<color=red>InputField: No Prefab common/Canvas</color>");
					return;
				}
				canvas_ = Object.Instantiate(prefabObj) as GameObject;
			}

			if (eventSystem_) {
				eventSystem_.SetActive(true);
			}
			if (canvas_) {
				canvas_.SetActive(true);
				inputField_ = (InputField)canvas_.transform.Find("InputField").GetComponent<InputField>();
				inputField_.text = string.Empty;
				done_ = false;

				// End of editing, whether by submit or by losing focus, sets done. Use wasCanceled
				// to tell a cancel apart.
				inputField_.onEndEdit.AddListener(
					value => {
						done_ = true;
					}
				);
				inputField_.ActivateInputField();

				dispText_ = (Text)canvas_.transform.Find("InputField/Text").GetComponent<Text>();
			}

			// Layer 10 takes the default branch in SetLayer, so the canvas renders with
			// GameConst.mainCamera.
			SetLayer(10);
		}

		public void Terminate() {
			if (canvas_) {
				Object.Destroy(canvas_);
				canvas_ = null;
			}
			if (eventSystem_) {
				Object.Destroy(eventSystem_);
				eventSystem_ = null;
			}
		}

		public void SetLayer(int layer = 0) {
			// Does nothing when construction failed to build the canvas or find the field.
			if (!canvas_ || !inputField_) {
				return;
			}

			solritor.Util.SetLayer(canvas_, layer);

			Canvas canvas = canvas_.GetComponent<Canvas>();
			if (canvas) {
				// Only layer 8 uses GameConst.worldCamera. Every other layer uses
				// GameConst.mainCamera.
				switch (layer) {
				case 8:
					canvas.worldCamera = GameConst.worldCamera;
					break;

				default:
					canvas.worldCamera = GameConst.mainCamera;
					break;
				}
			}
		}

		public string text {
			// Reads inputField_.text rather than the visible Text child, which can differ, for example
			// when the field masks its content.
			get { return inputField_.text; }
			set
			{
				inputField_.text = value;
			}
		}

		public bool done {
			get { return done_; }
		}

		public bool wasCanceled {
			get { return inputField_.wasCanceled; }
		}

		/// <summary>
		/// With shift true, the default, the selection is extended to the end rather than only
		/// moving the caret.
		/// </summary>
		public void MoveTextEnd(bool shift = true) {
			inputField_.MoveTextEnd(shift);
		}
	}
}
