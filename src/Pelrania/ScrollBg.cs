using UnityEngine;

using solritor;

namespace Pelrania
{
	/// <summary>
	/// Scrolling world background: one textured quad on the world layer and the world camera
	/// looking at it. The scroll position is the world point at the centre of the screen; the
	/// pinch ratio is world units per screen unit (above 1 shows more of the world, which is why
	/// world-layer windows are scaled by it). A drag scrolls (through ScrollInfo, unless
	/// ForbidTouchScroll), the mouse wheel pinches, and a touch on the background that no
	/// control took counts as touching; its release, and the end of a pinch, set decide.
	/// </summary>
	public class ScrollBg : MonoBehaviour
	{
		private const float PINCH_MIN		= 0.5f;		// 最小ピンチ率
		private const float PINCH_SPEED		= 0.3f;		// 目標ピンチ率への追従率（毎フレーム）
		private const float PINCH_END_TIME	= 0.2f;		// ホイールが止まってからピンチ完了までの時間

		public Rect dispArea;					// 画面に見えているワールド範囲
		public bool isMovingPinchRatio = false;	// ピンチ率が目標へ移動中
		public bool isMovingScrollPos = false;	// MoveScrollPosで移動中

		private ScrollInfo scroll_ = null;		// 画面単位（ワールド÷ピンチ率）のスクロール
		private Vector2 scrollPos_ = Vector2.zero;
		private float pinchRatio_ = 1.0f;
		private float pinchTarget_ = 1.0f;
		private float pinchIdleTime_ = 0.0f;
		private bool isPinching_ = false;
		private bool isPinchDone_ = false;
		private bool isTouching_ = false;
		private bool isDecide_ = false;
		private bool isForbidTouchScroll_ = false;
		private bool isDisp_ = true;
		private bool isOperate_ = true;

		private Vector2 bgSize_ = Vector2.zero;
		private Vector2 moveFrom_, moveTo_;
		private float moveTime_ = 0.0f, moveCount_ = 0.0f;
		private MeshRenderer renderer_ = null;

		//=========================================================
		// create / destroy
		//=========================================================
		/// <summary>
		/// Makes the background "ScrollBg_" under the "World" object from the texture resName;
		/// its size in world units is the texture's size in pixels.
		/// </summary>
		public static ScrollBg CreateScrollBg(string resName)
		{
			GameObject go = new GameObject("ScrollBg_");
			go.layer = GameConst.LAYER_WORLD;
			GameObject world = WorldController.GetGameObject();
			if (world) {
				go.transform.parent = world.transform;
			}
			ScrollBg bg = go.AddComponent<ScrollBg>();
			bg.Init(resName);
			return bg;
		}

		public static void DestroyScrollBg(ScrollBg bg)
		{
			if (!bg) {
				return;
			}
			if (WorldController.GetScrollBg() == bg) {
				WorldController.SetScrollBg(null);
			}
			bg.scroll_.PreDestroy();
			if (bg.renderer_ != null && bg.renderer_.sharedMaterial != null) {
				Object.Destroy(bg.renderer_.sharedMaterial);
			}
			Object.Destroy(bg.gameObject);
		}

		private void Init(string resName)
		{
			scroll_ = new ScrollInfo();
			Texture2D tex = DataLoader.GetAsset<Texture2D>(resName);
			if (tex != null) {
				bgSize_ = new Vector2(tex.width, tex.height);
			}

			float w = bgSize_.x * 0.5f, h = bgSize_.y * 0.5f;
			Mesh mesh = new Mesh();
			mesh.vertices = new Vector3[] { new Vector3(-w, -h, 0), new Vector3(-w, h, 0), new Vector3(w, h, 0), new Vector3(w, -h, 0) };
			mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0) };
			mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
			gameObject.AddComponent<MeshFilter>().mesh = mesh;
			renderer_ = gameObject.AddComponent<MeshRenderer>();
			renderer_.sharedMaterial = new Material(Shader.Find("Custom/TransTex_VtxColor"));
			renderer_.sharedMaterial.mainTexture = tex;
			renderer_.sharedMaterial.color = Color.white;

			UpdateScrollBg();
		}

		//=========================================================
		// queries
		//=========================================================
		public Vector2 GetScrollPos()		{ return scrollPos_; }
		public float GetPinchRatio()		{ return pinchRatio_; }
		public Vector2 GetBgSize()			{ return bgSize_; }
		public bool IsTouching()			{ return isTouching_; }
		public bool IsScrolling()			{ return !isForbidTouchScroll_ && scroll_.IsScrolling(); }
		public bool IsPinching()			{ return isPinching_; }
		public bool IsScrollDone()			{ return scroll_.IsScrollDone(); }
		public bool IsPinchDone()			{ return isPinchDone_; }
		public bool IsDecide()				{ return isDecide_; }

		/// <summary>
		/// The world point under the finger (the current touch, or the last one).
		/// </summary>
		public Vector2 GetTouchWorldPos()
		{
			return scrollPos_ + GameConst.GetWorldPosByScreenPos(Pad.GetTouchPoint()) * pinchRatio_;
		}

		//=========================================================
		// setters
		//=========================================================
		public void SetScrollPos(Vector2 pos)
		{
			scrollPos_ = pos;
			ApplyLimit();
		}

		public void SetPinchRatio(float ratio)
		{
			pinchRatio_ = pinchTarget_ = Mathf.Clamp(ratio, PINCH_MIN, GetPinchMax());
			isMovingPinchRatio = false;
			ApplyLimit();
		}

		/// <summary>
		/// false stops a move started by MoveScrollPos(pos, time); true lets an unfinished one go on.
		/// </summary>
		public void MoveScrollPos(bool isMove)
		{
			isMovingScrollPos = isMove && moveCount_ < moveTime_;
		}

		/// <summary>
		/// Scrolls smoothly so that pos comes to the centre within time seconds.
		/// </summary>
		public void MoveScrollPos(Vector3 pos, float time)
		{
			moveFrom_ = scrollPos_;
			moveTo_ = pos;
			moveTime_ = Mathf.Max(time, 0.001f);
			moveCount_ = 0.0f;
			isMovingScrollPos = true;
		}

		public void SetScrollDone(bool isDone)		{ scroll_.SetScrollDone(isDone); }
		public void SetPinchDone(bool isDone)		{ isPinchDone_ = isDone; }
		public void SetDecide(bool isDecide)		{ isDecide_ = isDecide; }
		public void ForbidTouchScroll(bool isForbid)	{ isForbidTouchScroll_ = isForbid; }

		public void SetPos(Vector3 pos)		{ transform.localPosition = pos; }
		public void SetRot(Vector3 rot)		{ transform.localEulerAngles = rot; }
		public void SetScale(Vector3 scale)	{ transform.localScale = scale; }

		public void SetDisp(bool isDisp, bool isImmediately)
		{
			isDisp_ = isDisp;
			if (renderer_ != null) {
				renderer_.enabled = isDisp;
			}
		}

		public void SetOperate(bool isOperate)
		{
			isOperate_ = isOperate;
		}

		//=========================================================
		// update (called by the scene's background every frame)
		//=========================================================
		public void UpdateScrollBg()
		{
			float dt = Time.deltaTime;
			bool isInput = isOperate_ && isDisp_;
			UIMng uiMng = UIMng.GetInstance();
			bool isFree = isInput && (uiMng == null || uiMng.GetFocusControl() == null);

			// Touch on the background; a control that takes the touch ends it.
			if (!isTouching_) {
				isTouching_ = isFree && Pad.IsTouchOn();
			} else if (Pad.IsTouchOff() || !Pad.IsTouched()) {
				isTouching_ = false;
				isDecide_ = true;
			} else if (!isFree) {
				isTouching_ = false;
			}

			// Wheel = pinch.
			float wheel = Input.GetAxis("Mouse ScrollWheel");
			if (isInput && Mathf.Abs(wheel) > 0.001f) {
				pinchTarget_ = Mathf.Clamp(pinchTarget_ * (1.0f - wheel), PINCH_MIN, GetPinchMax());
				isPinching_ = true;
				pinchIdleTime_ = 0.0f;
			}
			if (Mathf.Abs(pinchTarget_ - pinchRatio_) > 0.001f) {
				pinchRatio_ += (pinchTarget_ - pinchRatio_) * PINCH_SPEED;
				isMovingPinchRatio = true;
			} else {
				pinchRatio_ = pinchTarget_;
				isMovingPinchRatio = false;
			}
			if (isPinching_ && !isMovingPinchRatio && (pinchIdleTime_ += dt) > PINCH_END_TIME) {
				isPinching_ = false;
				isPinchDone_ = true;
				isDecide_ = true;
			}

			// Drag = scroll; ScrollInfo works in screen units, so world = its value * pinch ratio.
			if (!isInput || isForbidTouchScroll_) {
				scroll_.ResetTouchState();
			} else if (Mathf.Abs(wheel) <= 0.001f && (isTouching_ || !Pad.IsTouched())) {
				scroll_.SetScrollPos(scrollPos_ / pinchRatio_);
				scroll_.Update();
				Vector2 pos = scroll_.GetScrollPos() * pinchRatio_;
				if (pos != scrollPos_) {
					scrollPos_ = pos;
					isMovingScrollPos = false;
				}
			}

			// MoveScrollPos: eased move.
			if (isMovingScrollPos) {
				moveCount_ += dt;
				float t = Mathf.Clamp01(moveCount_ / moveTime_);
				scrollPos_ = moveFrom_ + (moveTo_ - moveFrom_) * Mathf.Sin(t * Mathf.PI * 0.5f);
				isMovingScrollPos = t < 1.0f;
			}

			ApplyLimit();

			// View: the world camera looks at the scroll position with the pinch ratio as zoom.
			Vector2 screen = GetScreenSize() * pinchRatio_;
			dispArea = new Rect(scrollPos_.x - screen.x * 0.5f, scrollPos_.y - screen.y * 0.5f, screen.x, screen.y);
			Camera cam = GameConst.worldCamera;
			if (cam && GameConst.mainCamera) {
				cam.transform.localPosition = new Vector3(scrollPos_.x, scrollPos_.y, cam.transform.localPosition.z);
				cam.orthographicSize = GameConst.mainCameraSize * pinchRatio_;
			}
		}

		//=========================================================
		// private
		//=========================================================
		// Screen size in main-camera units (the world units at pinch ratio 1).
		private static Vector2 GetScreenSize()
		{
			float ratio = GameConst.GetResolutionRatio();
			return (ratio > 0.0f && !float.IsInfinity(ratio)) ? GameConst.GetResolution() / ratio : Vector2.zero;
		}

		// The view may not grow past the background.
		private float GetPinchMax()
		{
			Vector2 screen = GetScreenSize();
			if (bgSize_.x <= 0.0f || bgSize_.y <= 0.0f || screen.x <= 0.0f || screen.y <= 0.0f) {
				return PINCH_MIN * 8.0f;
			}
			return Mathf.Max(PINCH_MIN, Mathf.Min(bgSize_.x / screen.x, bgSize_.y / screen.y));
		}

		// Keeps the view inside the background (centred when the view is larger); a background
		// of unknown size sets no limit.
		private void ApplyLimit()
		{
			Vector2 half = (bgSize_ - GetScreenSize() * pinchRatio_) * 0.5f;
			Vector2 c = transform.localPosition;
			if (bgSize_.x > 0.0f) {
				scrollPos_.x = (half.x > 0.0f) ? Mathf.Clamp(scrollPos_.x, c.x - half.x, c.x + half.x) : c.x;
			}
			if (bgSize_.y > 0.0f) {
				scrollPos_.y = (half.y > 0.0f) ? Mathf.Clamp(scrollPos_.y, c.y - half.y, c.y + half.y) : c.y;
			}
		}
	}
}
