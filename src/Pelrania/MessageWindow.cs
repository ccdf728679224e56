/*
 * Wraps a pooled DialogWindow in its own GameObject so a message or choice box can follow an
 * avatar in the scrolling world. Create builds the object on layer 8 and calls Init, which parents
 * it under the object named "World", takes a window from DialogWindowMng at layer 8 in the given
 * group and parents the window to this object. Each Update places the object at the reference
 * avatar's local position plus an offset, finds the avatar again by tag or player ID after it is
 * destroyed, scales the window by the screen and pinch factors and clamps it to the shown or full
 * background area. Only the static Destroy calls Term, which returns the window to the pool;
 * OnDestroy does nothing.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Pelrania
{
	public class MessageWindow : MonoBehaviour
	{
		private DialogWindow		window_					= null;		// メッセージウィンドウ

		/// <summary>
		/// Offset added to the avatar's local position, or the position itself when there is no
		/// avatar; z is never used.
		/// </summary>
		private Vector3				pos_					= Vector3.zero;	// 表示座標

		private Transform			worldTransform_			= null;
		private Transform			refTransform_			= null;		// 基準座標
		/// <summary>
		/// Stays true after the avatar is destroyed, which is what lets Update look for a
		/// replacement.
		/// </summary>
		private bool				isRefAC_				= false;	// 参照座標がアバター
		private AvatarController	refAC_					= null;
		/// <summary>
		/// Tag and player ID are kept so Update can find the same player's avatar again.
		/// </summary>
		private string				refTag_					= string.Empty;
		private string				refPlayerID_			= string.Empty;

		private Transform			transform_				= null;		// トランスフォーム

		private bool				inCamera_				= true;

		private int					w_						= 0;
		private int					h_						= 0;
		[SerializeField]
		private float				scale_					= 0.8f;
		[SerializeField]
		private string				label_					= string.Empty;

		public MessageWindow()
		{
		}

		public static MessageWindow Create(AvatarController refAC, Vector3 pos, string label, IList<string> presetText = null, int w = 13, int h = 3, bool cursor = true, bool inCamera = true, string group = "")
		{
			GameObject go = new GameObject("MessageWindow");
			if (go) {
				go.layer = 8; // Layer8:UI
				MessageWindow mesWin = go.AddComponent<MessageWindow>();
				if (mesWin) {
					mesWin.Init(refAC, pos, label, presetText, w, h, cursor, inCamera, group);
					return mesWin;
				}
				UnityEngine.Object.Destroy(go);
			}
			return null;
		}

		public void SetReference(AvatarController refAC, Vector3 pos)
		{
			pos_ = pos;
			if (refAC) {
				isRefAC_ = true;
				refAC_ = refAC;
				refTransform_ = refAC.transform;
				refTag_ = refAC.gameObject.tag;
				refPlayerID_ = refAC.playerID;
			}
			else {
				isRefAC_ = false;
				refAC_ = null;
				refTransform_ = null;
				refTag_ = string.Empty;
				refPlayerID_ = string.Empty;
				// Needs transform_, which Init assigns before its first call. With an avatar, Init
				// and Update do the placement instead.
				transform_.localPosition = new Vector3(pos_.x, pos_.y, 0.0f);
			}
		}

		public void SetLayer(int layer)
		{
			solritor.Util.SetLayer(gameObject, layer);
		}

		void Init(AvatarController refAC, Vector3 pos, string label, IList<string> presetText, int w, int h, bool cursor, bool inCamera, string group)
		{
			w_ = w;
			h_ = h;

			transform_ = transform;
			inCamera_ = inCamera;
			label_ = label;

			SetReference(refAC, pos);

			// ワールドを設定しておく
			GameObject goWorld = GameObject.Find("World");
			if (goWorld) {
				worldTransform_ = goWorld.transform;
				// Under World, the localPosition values set here are in World's space.
				transform_.parent = worldTransform_;
			}

			// With a group name, this window hides the earlier head of that group. Null when the
			// pool is full, and the methods below then do nothing.
			window_ = DialogWindowMng.GetInstance().CreateDialogWindow(8, group); // レイヤ設定
			if (window_ != null) {
				// An empty label starts no dialog; Message or Selector can start one later.
				if (label_ != string.Empty) {
					// メッセージの表示
					window_.StartDialog(DialogWindow.DlgType.Message, label_, null, null, presetText, string.Empty, string.Empty, w, h, cursor);
				}
				window_.SetPos(Vector3.zero);
				window_.Update();
				// Term undoes this parenting before giving the window back to the pool.
				window_.SetParentGameObject(gameObject);
			}

			if (refTransform_) {
				Vector3 refPos = refTransform_.localPosition;
				transform_.localPosition = new Vector3(refPos.x + pos_.x, refPos.y + pos_.y, 0.0f);
			}
			else {
				transform_.localPosition = new Vector3(pos_.x, pos_.y, 0.0f);
			}

			scale_ = GameConst.scaleByScreenInch;

			// One Update right away places, scales and clamps the window in the frame it is
			// created.
			Update();
		}

		public static void Destroy(MessageWindow mesWin)
		{
			if (mesWin) {
				mesWin.Term();
				GameObject.Destroy(mesWin.gameObject);
			}
		}

		void OnDestroy()
		{
		}

		void Term()
		{
			if (window_ != null) {
				window_.SetParentGameObject(null);
				if (DialogWindowMng.GetInstance() != null) {
					DialogWindowMng.GetInstance().DestroyDialogWindow(window_);
				}
				window_ = null;
			}
		}

		public void Update () {
			// Unity's destroyed-object test makes this run once the avatar is gone. With a tag,
			// the first object with that tag is accepted only if its player ID matches; without
			// one, lookup is by player ID. Until a match turns up, the object keeps its last
			// position.
			if (isRefAC_ && !refAC_)
			{
				if (refTag_ != string.Empty) {
					GameObject goRef = GameObject.FindGameObjectWithTag(refTag_);
					if (goRef) {
						AvatarController findAC = goRef.GetComponent<AvatarController>();
						if (findAC && findAC.playerID == refPlayerID_) {
							refAC_ = findAC;
							refTransform_ = findAC.transform;
						}
					}
				}
				else {
					AvatarController findAC = AvatarController.FindWithPlayerID(refPlayerID_);
					if (findAC && findAC.playerID == refPlayerID_) {
						refAC_ = findAC;
						refTransform_ = findAC.transform;
					}
				}
			}
			if (refTransform_) {
				Vector3 refPos = refTransform_.localPosition;
				transform_.localPosition = new Vector3(refPos.x + pos_.x, refPos.y + pos_.y, 0.0f);
			}

			float scale = scale_;
			// Final scale is scale_ times the pinch ratio, for example 0.8 * 1.5 = 1.2.
			if (WorldController.GetScrollBg()) {
				scale *= WorldController.GetScrollBg().GetPinchRatio();
			}

			if (window_ != null) {
				window_.SetPos(Vector3.zero);
				window_.SetScale(new Vector3(scale, scale, 1.0f));
				if (WorldController.GetScrollBg()) {
					Rect dispArea;
					// The rectangle is shifted by minus this object's position so FixPos sees it
					// relative to the window at local zero. For example, a full background of 2000
					// x 1000 with the object at (300, 100) gives a rectangle centred on (-300,
					// -100).
					if (inCamera_) {
						dispArea = WorldController.GetScrollBg().dispArea;
						dispArea.center -= new Vector2(transform_.localPosition.x, transform_.localPosition.y);
					}
					else {
						dispArea = new Rect();
						dispArea.size = WorldController.GetScrollBg().GetBgSize();
						dispArea.center = new Vector2(-transform_.localPosition.x, -transform_.localPosition.y);
					}
					// The window is updated a second time only when FixPos returns true.
					if (window_.FixPos(dispArea)) {
						window_.Update();
					}
				}
			}
		}

		public void Message(string label, IList<string> presetText = null, int w = -1, int h = -1, bool cursor = true, bool inCamera = true, bool isTailDisp = true)
		{
			if (window_ != null) {
				// Negative width or height fall back to the sizes given at Create.
				if (w < 0) {
					w = w_;
				}
				if (h < 0) {
					h = h_;
				}
				label_ = label;
				window_.StartDialog(DialogWindow.DlgType.Message, label_, null, null, presetText, string.Empty, string.Empty, w, h, cursor);
				window_.SetTailDisp(isTailDisp);
				window_.Update();
			}
			// Stored even when there is no window.
			inCamera_ = inCamera;
		}

		public bool inCamera {
			get {
				return inCamera_;
			}
			set {
				inCamera_ = value;
			}
		}

		public string GetMessage()
		{
			if (window_ == null) {
				return null;
			}
			// Returns the message ID the window was started with, not its text.
			return window_.GetDialogMessageID();
		}

		public void Selector(
			string label,
			IList<string> presetText = null,
			string choices = "",
			bool inCamera = true,
			bool isTailDisp = true)
		{
			if (window_ != null) {
				label_ = label;
				// Choices go as a string, with width and height 0.
				window_.StartDialog(DialogWindow.DlgType.Selector, label_, null, null, presetText, choices, string.Empty, 0, 0, true);
				window_.SetTailDisp(isTailDisp);
				window_.Update();
			}
			inCamera_ = inCamera;
		}

		public DialogWindow dialogWindow {
			get{
				return window_;
			}
		}

		public DialogWindow dw {
			get{
				return window_;
			}
		}

		/// <summary>
		/// No window counts as ended, so code waiting on isEnd does not stall when the pool was
		/// full.
		/// </summary>
		public bool isEnd {
			get {
				if (window_ == null) {
					return true;
				}
				return window_.IsDialogEnd();
			}
		}

		public DialogWindow.DlgResult dlgResult {
			get {
				if (window_ == null) {
					return DialogWindow.DlgResult.None;
				}
				return window_.GetDialogResult();
			}
		}

		public void SetDisp(bool isDisp)
		{
			if (window_ == null) {
				return;
			}
			window_.SetDisp(isDisp);
		}

		public bool isDisp {
			get {
				if (window_ == null) {
					return false;
				}
				return window_.IsDisp();
			}
		}

		public void SetOperate(bool isOperate)
		{
			if (window_ == null) {
				return;
			}
			window_.SetOperate(isOperate);
		}

		public bool isOperate {
			get {
				if (window_ == null) {
					return false;
				}
				return window_.IsOperate();
			}
		}

		public void SetInputPriority(int inputPrio)
		{
			if (window_ == null) {
				return;
			}
			window_.SetInputPriority(inputPrio);
		}

		public void Cancel()
		{
			if (window_ == null) {
				return;
			}
			window_.CancelDialog();
		}
	}
}
