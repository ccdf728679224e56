/*
 * Keeps the screen awake using a reference count. Disable increments the count and Enable
 * decrements it, each optionally delaying the change. Update on the single registered instance
 * switches Screen.sleepTimeout between NeverSleep and the system setting once the count and the
 * delays allow it. Static calls do nothing when no instance exists.
 */
using UnityEngine;

namespace solritor {
	public class Sleep : MonoBehaviour {
		private static Sleep inst_ = null;

		[SerializeField]
		private bool disable_;
		[SerializeField]
		private float disableTimer_;
		[SerializeField]
		private int disableCount_;
		[SerializeField]
		private float disableDelaySec_;
		[SerializeField]
		private float enableDelaySec_;

		public static void Enable(float delaySec = 0f) {
			if (!inst_) {
				return;
			}

			// The count never goes below zero, so extra Enable calls do not cancel later Disable
			// calls.
			inst_.disableCount_--;
			if (inst_.disableCount_ < 0) {
				inst_.disableCount_ = 0;
			}

			// Only the largest pending delay is kept. Update counts it down every frame, so it may
			// go negative.
			if (inst_.enableDelaySec_ < delaySec) {
				inst_.enableDelaySec_ = delaySec;
			}
		}

		public static void Disable(float delaySec = 0f) {
			if (!inst_) {
				return;
			}

			inst_.disableCount_++;

			if (inst_.disableDelaySec_ < delaySec) {
				inst_.disableDelaySec_ = delaySec;
			}
		}

		void Awake() {
			// The first instance to wake becomes the shared one. Later instances run Update but do
			// not receive Enable or Disable calls.
			if(!inst_) {
				inst_ = this;
			}
		}

		void Start() {
		}

		void Update() {
			float time = Time.deltaTime;
			enableDelaySec_ -= time;
			disableDelaySec_ -= time;

			if (disable_) {
				if (disableCount_ <= 0 && enableDelaySec_ <= 0f) {
					Screen.sleepTimeout = SleepTimeout.SystemSetting;
					disable_ = false;
				}
				disableTimer_ += time;
				// After 600 seconds of keeping the screen awake, the system setting returns but
				// disable_ stays true. NeverSleep is not set again until the count reaches zero
				// and then rises.
				if (disableTimer_ > 600f) {
					Screen.sleepTimeout = SleepTimeout.SystemSetting;
				}
			} else {
				if (disableCount_ > 0 && disableDelaySec_ <= 0f) {
					Screen.sleepTimeout = SleepTimeout.NeverSleep;
					disable_ = true;
				}
				disableTimer_ = 0f;
			}
		}

		void OnDestroy () {
			if (inst_ == this) {
				inst_ = null;
			}
		}
	}
}
