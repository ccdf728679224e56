using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// Moves one town character (a player's avatar or the attendant) on the component's game
	/// object. Walk orders a route to a goal over the town grid; AutoWalk wanders inside an area;
	/// AutoAttendant follows my avatar. Each frame the model gets its position, direction and
	/// Wait/Run animation and is updated.
	/// </summary>
	public class AvatarController : MonoBehaviour
	{
		private const float ARRIVE_DIST		= 2.0f;		// 到着とみなす距離
		private const float ATTEND_DIST		= 90.0f;	// 付き人が歩き出す主人との距離
		private const float ATTEND_OFS_X	= 60.0f;	// 付き人の立ち位置（主人の後ろ）
		private const float ATTEND_OFS_Y	= -30.0f;
		private const float ATTEND_CATCH_UP	= 1.5f;		// 離れすぎたときの速度倍率

		private static readonly List<AvatarController> all_ = new List<AvatarController>();
		private static bool isExcluded_ = false;

		public static AvatarController myAvatar { get; private set; }
		public static AvatarController myAttendant { get; private set; }

		public string playerID = string.Empty;
		public bool isMoving = false;
		public float speedMax = 200.0f;

		private AvatarModel avatarModel_ = null;
		private AttendantModel attendantModel_ = null;

		private readonly List<Vector2> route_ = new List<Vector2>();
		private bool isPaused_ = false;
		private bool isRunAnim_ = false;
		private bool isHidden_ = false;

		private bool isAutoWalk_ = false;
		private Rect autoWalkArea_;
		private float waitTime_ = 0.0f;

		private bool isAutoAttendant_ = false;

		//=========================================================
		// static
		//=========================================================
		/// <summary>
		/// While true, every character other than my avatar and my attendant is hidden and stands
		/// still (used while a town scenario runs).
		/// </summary>
		public static void ExcludeFrom(bool isExclude)
		{
			isExcluded_ = isExclude;
		}

		public static AvatarController FindWithPlayerID(string id)
		{
			foreach (AvatarController ac in all_) {
				if (ac && ac.playerID == id) {
					return ac;
				}
			}
			return null;
		}

		//=========================================================
		// setup
		//=========================================================
		public void SetAvatarModel(AvatarModel model)
		{
			avatarModel_ = model;
			attendantModel_ = null;
		}

		public void SetAvatarModel(AttendantModel model)
		{
			attendantModel_ = model;
			avatarModel_ = null;
		}

		public AttendantModel GetAttendantModel()
		{
			return attendantModel_;
		}

		/// <summary>
		/// Tags the object; "MyAvatar" and "MyAttendant" also make this the static myAvatar or
		/// myAttendant.
		/// </summary>
		public void SetTag(string tag)
		{
			gameObject.tag = tag;
			if (tag == "MyAvatar") {
				myAvatar = this;
			} else if (tag == "MyAttendant") {
				myAttendant = this;
			}
		}

		//=========================================================
		// movement
		//=========================================================
		/// <summary>
		/// Orders a walk to goal. False when the goal is blocked or has no route; the current walk
		/// then goes on unchanged.
		/// </summary>
		public bool Walk(Vector3 goal)
		{
			var route = new List<Vector2>();
			TownPathMng pathMng = TownPathMng.GetInstance();
			if (pathMng != null) {
				if (!pathMng.FindPath(GetPos(), goal, route)) {
					return false;
				}
			} else {
				route.Add(goal);
			}
			route_.Clear();
			route_.AddRange(route);
			isMoving = true;
			return true;
		}

		/// <summary>
		/// Wanders: after a short rest, walks to a free AvatarPos spot or a random point of area.
		/// </summary>
		public void AutoWalk(Rect area)
		{
			isAutoWalk_ = true;
			isAutoAttendant_ = false;
			autoWalkArea_ = area;
			waitTime_ = Random.Range(0.0f, 3.0f);
		}

		public void AutoAttendant(bool isAuto = true)
		{
			isAutoAttendant_ = isAuto;
			if (isAuto) {
				isAutoWalk_ = false;
			}
		}

		public void StopWalking()
		{
			route_.Clear();
			isMoving = false;
			waitTime_ = isAutoWalk_ ? Random.Range(1.0f, 4.0f) : 0.0f;
		}

		public void Pause(bool isPause)
		{
			isPaused_ = isPause;
		}

		public Vector3 GetGoalPos()
		{
			return (route_.Count > 0) ? (Vector3)route_[route_.Count - 1] : GetPos();
		}

		public Vector2 GetGoalPos2()
		{
			return GetGoalPos();
		}

		public Vector3 GetPos()
		{
			if (avatarModel_ != null) {
				return avatarModel_.GetPos();
			}
			if (attendantModel_ != null) {
				return attendantModel_.GetPos();
			}
			return transform.localPosition;
		}

		/// <summary>
		/// Puts the character at pos at once, ending any walk (StartPosition).
		/// </summary>
		internal void Warp(Vector3 pos)
		{
			route_.Clear();
			isMoving = false;
			SetModelPos(EventUty.AdjustPosZ(pos));
		}

		//=========================================================
		// MonoBehaviour.
		//=========================================================
		void Awake()
		{
			all_.Add(this);
		}

		void OnDestroy()
		{
			all_.Remove(this);
			if (myAvatar == this) {
				myAvatar = null;
			}
			if (myAttendant == this) {
				myAttendant = null;
			}
		}

		void Update()
		{
			if (avatarModel_ == null && attendantModel_ == null) {
				return;
			}

			bool isHidden = isExcluded_ && this != myAvatar && this != myAttendant;
			if (isHidden != isHidden_) {
				isHidden_ = isHidden;
				if (avatarModel_ != null) {
					avatarModel_.SetDisp(!isHidden);
				} else {
					attendantModel_.SetDisp(!isHidden);
				}
			}

			float dt = Time.deltaTime;
			if (!isPaused_ && !isHidden_) {
				if (isAutoAttendant_) {
					ProcAttend(dt);
				} else if (isAutoWalk_ && !isMoving) {
					ProcAutoWalk(dt);
				}
				if (isMoving) {
					ProcMove(dt);
				}
			}

			bool isRun = isMoving && !isPaused_ && !isHidden_;
			if (isRun != isRunAnim_) {
				isRunAnim_ = isRun;
				if (avatarModel_ != null) {
					avatarModel_.StartAnim(isRun ? AvatarModel.AnimType.Run : AvatarModel.AnimType.Wait, 4);
				} else {
					attendantModel_.StartAnim(isRun ? AttendantModel.AnimType.Run : AttendantModel.AnimType.Wait);
				}
			}

			if (avatarModel_ != null) {
				avatarModel_.Update();
			} else {
				attendantModel_.Update();
			}
		}

		//=========================================================
		// private
		//=========================================================
		// One frame along the route at speedMax (faster for an attendant left far behind).
		private void ProcMove(float dt)
		{
			Vector2 pos = GetPos();
			float step = speedMax * dt;
			if (isAutoAttendant_ && myAvatar && myAvatar != this && ((Vector2)myAvatar.GetPos() - pos).magnitude > ATTEND_DIST * 3.0f) {
				step *= ATTEND_CATCH_UP;
			}
			float dirX = 0.0f;
			while (step > 0.0f && route_.Count > 0) {
				Vector2 to = route_[0];
				Vector2 d = to - pos;
				float len = d.magnitude;
				if (Mathf.Abs(d.x) > 0.01f) {
					dirX = d.x;
				}
				if (len <= step || len < ARRIVE_DIST) {
					pos = to;
					step -= len;
					route_.RemoveAt(0);
				} else {
					pos += d / len * step;
					step = 0.0f;
				}
			}
			if (route_.Count == 0) {
				isMoving = false;
				waitTime_ = isAutoWalk_ ? Random.Range(1.0f, 4.0f) : 0.0f;
			}
			SetModelPos(EventUty.AdjustPosZ(pos));
			if (dirX != 0.0f) {
				Vector3 dir = new Vector3((dirX > 0.0f) ? 1.0f : -1.0f, 0.0f, 0.0f);
				if (avatarModel_ != null) {
					avatarModel_.SetDir(dir);
				} else {
					attendantModel_.SetDir(dir);
				}
			}
		}

		private void ProcAutoWalk(float dt)
		{
			waitTime_ -= dt;
			if (waitTime_ > 0.0f) {
				return;
			}
			Vector3 goal = AvatarPos.GetRandom(this);
			if ((goal - GetPos()).sqrMagnitude < 1.0f) {
				goal = new Vector3(Random.Range(autoWalkArea_.xMin, autoWalkArea_.xMax), Random.Range(autoWalkArea_.yMin, autoWalkArea_.yMax), 0.0f);
			}
			if (!Walk(goal)) {
				// Blocked point: try again a little later.
				waitTime_ = 0.5f;
			}
		}

		// Keeps to a place behind my avatar; a new walk is ordered only when that place has moved
		// away from where this one is heading.
		private void ProcAttend(float dt)
		{
			AvatarController leader = myAvatar;
			waitTime_ -= dt;
			if (!leader || leader == this || waitTime_ > 0.0f) {
				return;
			}
			Vector3 leaderPos = leader.GetPos();
			float side = (leader.avatarModel_ != null && leader.avatarModel_.GetDir().x > 0.0f) ? -1.0f : 1.0f;
			Vector2 place = new Vector2(leaderPos.x + ATTEND_OFS_X * side, leaderPos.y + ATTEND_OFS_Y);
			if ((place - GetGoalPos2()).magnitude < ATTEND_DIST) {
				return;
			}
			if (!Walk(place) && !Walk(leaderPos)) {
				waitTime_ = 0.5f;
			}
		}

		private void SetModelPos(Vector3 pos)
		{
			if (avatarModel_ != null) {
				avatarModel_.SetPos(pos);
			} else if (attendantModel_ != null) {
				attendantModel_.SetPos(pos);
			}
		}
	}
}
