/// <summary>
/// スクロール制御
/// </summary>
using UnityEngine;

namespace Pelrania {
	/// <summary>
	/// A touch-drag scroller with inertia, meant to be stepped once per frame by Update. State 0 is
	/// idle: stored velocity decays and the wheel can scroll. State 1 is while the touch is held.
	/// Velocity is the mean of the last few per-frame position deltas.
	/// </summary>
	public class ScrollInfo {
		private const int DIFF_HISTORY_MAX = 8;   // 最大記録数
		private const float DUMP_CO = 0.9f; // 慣性係数
		private const float ZERO_THRES = 0.01f;	// ゼロとみなす値
		private const float MOVE_THRES = 8.0f; // スクロールとみなす録移動数
		private int touchState_;
		private Vector2 scrollOnPos_;   // スクロール軸位置
		private Vector2 touchOnPos_;    // タッチが押された位置
		private bool isScrollDone_;
		/// <summary>
		/// Update and wheel input never clamp this value. Callers must run ApplyScrollLimit
		/// themselves.
		/// </summary>
		private Vector2 pos_; // 論理スクロール値
		private Vector2 velo_;   // 慣性移動値
		private Rect limit_; // 制限
		private Vector2[] diffHistory_;    // 移動差分の履歴
		private int diffHistoryCount_;

		// コンストラクタ
		public ScrollInfo() {
			Init();
		}

		// 破棄前処理
		public void PreDestroy() {
			Term();
		}

		// 更新
		public void Update() {
			float resolutionRatio = GameConst.GetResolutionRatio();

			switch (touchState_) {
			case 0:
				{
					if (velo_.x != 0.0f || velo_.y != 0.0f) {
						// Decay runs before the step is added. A velocity of 1.0 moves 0.9, then
						// 0.81, and so on, and that axis snaps to zero after 44 frames, once it
						// drops below 0.01.
						velo_ *= DUMP_CO;

						if (Mathf.Abs(velo_.x) < ZERO_THRES) {
							velo_.x = 0.0f;
						}

						if (Mathf.Abs(velo_.y) < ZERO_THRES) {
							velo_.y = 0.0f;
						}

						pos_ += velo_;
					}

					// A new touch cancels any running inertia and empties the history, so the
					// drag's velocity comes only from its own frames. scrollOnPos_ anchors where
					// the drag started.
					if (solritor.Pad.IsTouchOn()) {
						// スクロール開始
						touchOnPos_ = solritor.Pad.GetTouchOnPoint();
						scrollOnPos_ = pos_;
						isScrollDone_ = false;

						velo_ = Vector2.zero;
						diffHistoryCount_ = 0;

						touchState_ = 1;
					}

					// Wheel movement is recorded through ScrollInertia like a drag step. After the
					// wheel stops, the stored velocity keeps the view gliding. Since touchState_
					// stays 0, IsScrolling still reports false.
					float wheel = Input.GetAxis("Mouse ScrollWheel");
					if (Mathf.Abs(wheel) > 0.001f) {
velo_ = Vector2.zero;
						diffHistoryCount_ = 0;
						Vector2 prevScrollPos = pos_;

						pos_.y += GameConst.wheelScrollRadius * wheel;
						ScrollInertia(prevScrollPos);
						isScrollDone_ = true;
					}
				}
				break;
			case 1:
				{
					if (solritor.Pad.IsTouchOff()) {
						// A touch that never moved past the threshold counts as a tap. Its
						// velocity is dropped, so releasing it does not fling the view.
						if (isScrollDone_ == false) {
							velo_ = Vector2.zero;
						}

						touchState_ = 0;
					} else {
						// コントロール更新(注:押しっぱなしはスクロールしない)
						Vector2 touchPos = solritor.Pad.GetTouchPoint();
						Vector2 prevScrollPos = pos_;
						Vector2 subPos = (touchPos - touchOnPos_);
						// Position is recomputed from the drag start each frame, not accumulated,
						// so rounding does not drift. With ratio 2, moving the finger 20 units up
						// in y lowers pos_.y by 10.
						pos_ = scrollOnPos_ - (subPos / resolutionRatio);

						ScrollInertia(prevScrollPos);

						if (isScrollDone_ == false) {
							// The threshold scales with resolution: at ratio 2 the touch must move
							// 16 units on one axis. Once set true, it stays true for the rest of
							// the drag.
							float thres = MOVE_THRES * resolutionRatio;
							if ((Mathf.Abs(subPos.x) >= thres) || (Mathf.Abs(subPos.y) >= thres)) {
								isScrollDone_ = true;
							}
						}
					}
				}
				break;
			}

		}

		// スクロール慣性計算(velo_)
		void ScrollInertia(Vector2 prevScrollPos) {
			// Keeps at most the last 8 deltas by shifting out the oldest. Velocity is their
			// average: deltas of 4 and 6 give 5.
			if (diffHistoryCount_ >= DIFF_HISTORY_MAX) {
				// 前に詰める
				for (int i = 0; i < (DIFF_HISTORY_MAX - 1); i++) {
					diffHistory_[i] = diffHistory_[i+1];
				}
				diffHistory_[DIFF_HISTORY_MAX-1] = pos_ - prevScrollPos;
			} else {
				diffHistory_[diffHistoryCount_] = pos_ - prevScrollPos;
				diffHistoryCount_ += 1;
			}

			velo_ = Vector2.zero;
			if (diffHistoryCount_ > 0) {
				for (int i = 0; i < diffHistoryCount_; ++i) {
					velo_ += diffHistory_[i];
				}
				velo_ /= diffHistoryCount_;
			}
		}

		private void Init() {
			CreateDiffHistory();

			// ゼロクリア
			touchState_ = 0;
			scrollOnPos_ = Vector2.zero;
			touchOnPos_ = Vector2.zero;
			isScrollDone_ = false;
			pos_ = Vector2.zero;
			velo_ = Vector2.zero;
			// The zero rect means ApplyScrollLimit before any SetScrollLimit clamps the position
			// to the origin.
			limit_ = Rect.MinMaxRect(0.0f, 0.0f, 0.0f, 0.0f);
		}

		private void Term() {
			DestroyDiffHistory();
		}

		// スクロール情報クリア
		public void Clear() {
			touchState_ = 0;
			scrollOnPos_ = Vector2.zero;
			touchOnPos_ = Vector2.zero;
			isScrollDone_ = false;
			pos_ = Vector2.zero;
			velo_ = Vector2.zero;
			if (diffHistory_ != null) {
				for (int i = 0; i < DIFF_HISTORY_MAX; ++i) {
					diffHistory_[i] = Vector2.zero;
				}
			}
			diffHistoryCount_ = 0;
		}

		// 慣性移動を反映させない
		public void ResetTouchState() {
			// Returning to state 0 mid-drag means no release is handled for this touch, so no
			// velocity carries on.
			touchState_ = 0;
			velo_ = Vector2.zero;
		}

		// スクロール位置設定
		public void SetScrollPos(Vector2 pos) {
			pos_ = pos;
		}

		// スクロール位置取得
		public Vector2 GetScrollPos() {
			return pos_;
		}

		// 制限値設定
		public void SetScrollLimit(Rect limit) {
			limit_ = limit;
		}

		// 制限値取得
		public Rect GetScrollLimit() {
			return limit_;
		}

		// 制限値反映実行
		public void ApplyScrollLimit() {
			// Each axis is clamped on its own. velo_ is left unchanged, so inertia can keep
			// pushing against an edge until it decays.
			if (pos_.x < limit_.xMin) {
				pos_.x = limit_.xMin;
			} else if (pos_.x > limit_.xMax) {
				pos_.x = limit_.xMax;
			}

			if (pos_.y < limit_.yMin) {
				pos_.y = limit_.yMin;
			} else if (pos_.y > limit_.yMax) {
				pos_.y = limit_.yMax;
			}
		}

		// 履歴配列生成
		public void CreateDiffHistory() {
			diffHistory_ = new Vector2[DIFF_HISTORY_MAX];
			solritor.Debug.Assert(diffHistory_ != null);
			diffHistoryCount_ = 0;
		}

		// 履歴配列破棄
		public void DestroyDiffHistory() {
			diffHistory_ = null;
		}

		// タッチ状態
		public bool IsTouching() {
			return (touchState_ != 0);
		}

		// 移動完了設定
		public void SetScrollDone (bool isScrollDone) {
			isScrollDone_ = isScrollDone;
		}

		// 移動完了状態の取得
		public bool IsScrollDone() {
			return isScrollDone_;
		}
		// スクロール動きあり
		public bool IsScrolling() {
			// True only while a touch is held and has passed the move threshold.
			return ((touchState_ != 0) && isScrollDone_);
		}
	}
}
