/*
 * Animates one timeline entry through an owned TimelineItem as a banner that slides in, holds,
 * then slides out. StartMove switches from None to Enter. On each Update, UpdateMove advances the
 * state and sets a position offset, and SetupDisp then pushes position, size, visibility and data
 * to the TimelineItem. The item is shown and operable only while the state is not None. Button
 * presses are latched in isDecide_ until the owner calls ResetDecide.
 */
using solritor;
using UnityEngine;

namespace Pelrania {
	public class ActionLogItem : CommonPartsBase {
		private enum MoveState {
			None,
			Enter,
			Main,
			Leave,
			Num,
		}
		
		/// <summary>
		/// Counts are in 1/60 second, because UpdateMove adds 60 * deltaTime per frame: entering
		/// takes 0.4 s, holding takes 1 s and leaving takes 0.2 s.
		/// </summary>
		private const int MOVE_ENTER_TIME = 24;
		private const int MOVE_MAIN_TIME  = 60;
		private const int MOVE_LEAVE_TIME = 12;

		// 受け渡し
		private TimelineData tlData_;

		// 親子
		private TimelineItem tlItem_;
		
		// 移動関係
		private MoveState moveState_;
		private float moveCount_;
		private Vector3 moveOfs_;
		
		// 表示制御
		private bool isFront_;		// 一つ前のログよりも前面で表示する
		private bool isForefront_;	// 全てのログよりも前面で表示する

		// 制御結果
		private bool isDecide_;		// このログをスピーディるか
		private bool isSpeedy_;		// 勝手にスピーディっていいか


		// ライフタイム制御
		public ActionLogItem() {
			Init();
		}

		public void PreDestroy() {
			Term();
		}

		// 更新処理
		public void Update() {
			// 移動制御
			UpdateMove();

			// 表示更新
			SetupDisp();
		}

		// 操作制御
		public void SetUIEnable(bool isUIEnable) {
			if(tlItem_ != null) {
				tlItem_.SetUIEnable(isUIEnable);
			}
		}

		// 表示設定
		public override void SetDisp(bool isDisp) {
			SetDisp(isDisp, false);
		}

		public override void SetDisp(bool isDisp, bool isImmediately) {
			isDisp_ = isDisp;

			if(tlItem_ != null) {
				tlItem_.SetDisp(isDisp_ && IsMoving(), isImmediately);
			}
		}

		// 取得
		public bool IsOperating() {
			if(tlItem_ != null) {
				return tlItem_.IsOperating();
			}

			return false;
		}

		// 設定
		public void SetTimelineRedraw(bool isRedraw) {
			if(tlItem_ != null) {
				tlItem_.SetRedraw(isRedraw);
			}
		}
		
		public bool IsTimelineRedraw() {
			if(tlItem_ != null) {
				return tlItem_.IsRedraw();
			}

			return false;
		}

		public void SetTimelineData(TimelineData tlData) {
			tlData_ = tlData;
		}

		public TimelineData GetTimelineData() {
			return tlData_;
		}
		
		public void SetFront(bool isFront) {
			isFront_ = isFront;
		}

		public bool IsFront() {
			return isFront_;
		}

		public void SetForefront(bool isForefront) {
			isForefront_ = isForefront;
		}

		public bool IsForefront() {
			return isForefront_;
		}
		
		public void ResetDecide() {
			isDecide_ = false;
		}

		public bool IsDecide() {
			return isDecide_;
		}

		public void SetSpeedy(bool isSpeedy) {
			isSpeedy_ = isSpeedy;
		}

		public bool IsSpeedy() {
			return isSpeedy_;
		}

		// ムーブ制御
		public void StartMove() {
			// Clearing both flags here keeps a tap made during the previous entry from cutting
			// this one short.
			ChangeMoveState(MoveState.Enter);

			isDecide_ = false;
			isSpeedy_ = false;
		}

		public bool IsMoving() {
			return (moveState_ != MoveState.None);
		}

		// 初期化・開放処理
		private void Init() {
			isDisp_ = false;
			isOperate_ = false;

			tlData_ = null;

			tlItem_ = new TimelineItem(0, 100, null, null);
			solritor.Debug.Assert(tlItem_ != null);

			tlItem_.SetMode(TimelineItem.Mode.Battle);

			ChangeMoveState(MoveState.None);
			moveOfs_ = Vector3.zero;

			isFront_ = false;
			isForefront_ = false;

			isDecide_ = false;
			isSpeedy_ = false;
		}

		private void Term() {
			if(tlItem_ != null) {
				tlItem_.PreDestroy();
				tlItem_ = null;
			}
		}
		
		// 表示
		private void SetupDisp() {
			if(tlItem_ != null) {
				// The offset from UpdateMove is added to the resting slot position, so the banner
				// slides relative to its slot.
				Vector3 dispPos = GetSuitableDispPos() + moveOfs_;
				Vector2 dispSize = GetSuitableDispSize();

				tlItem_.SetDisp(isDisp_ && IsMoving());
				tlItem_.SetOperate(isOperate_ && IsMoving());
				tlItem_.SetDispPos(dispPos);
				tlItem_.SetDispSize(dispSize);

				// 表示グループの制御
				if(isForefront_ == true) {
					tlItem_.SetDispRangeZ(-0.2f);
				} else if(isFront_ == true) {
					tlItem_.SetDispRangeZ(-0.2f);
				} else {
					tlItem_.SetDispRangeZ(-0.2f);
				}

				tlItem_.SetTimelineData(tlData_);

				tlItem_.Update();

				// やや強引
				if(tlItem_.IsButtonDecide() == true
					|| tlItem_.IsIconButtonDecide() == true) {

					tlItem_.ResetAllButton();

					isDecide_ = true;
				}
			}
		}
		
		private Vector3 GetSuitableDispPos() {
			Vector2 uiTabDispSize = HomeTab.GetSuitableDispSize();

			Vector2 dispSize = GetSuitableDispSize();
			
			Vector3 dispPos;
			Vector2 resol = GameConst.GetResolution();
			float resolRatio = GameConst.GetResolutionRatio();
			dispPos.x = 0f;
			
			if(isForefront_ == true) {
				// The base y is the bottom edge of the screen in scaled units; forefront sits half
				// the item height above it, and the other cases also clear the tab height. With
				// height 1136, ratio 1, tab 100 and item 80, the non-forefront y is -568 + 100 +
				// 40 = -428.
				dispPos.y = (resol.y * -0.5f / resolRatio) + (dispSize.y * 0.5f);
				dispPos.z = -19.5f;
			} else if(isFront_ == true) {
				dispPos.y = (resol.y * -0.5f / resolRatio) + (uiTabDispSize.y + dispSize.y * 0.5f);
				dispPos.z = -18.5f;
			} else {
				dispPos.y = (resol.y * -0.5f / resolRatio) + (uiTabDispSize.y + dispSize.y * 0.5f);
				dispPos.z = -16.75f;
			}

			return dispPos;
		}
		
		private Vector2 GetSuitableDispSize() {
			return TimelineItem.GetSuitableDispSize();
		}

		// ムーブ制御
		private void UpdateMove() {
			Vector2 dispSize = GetSuitableDispSize();

			moveOfs_ = Vector3.zero;

			switch(moveState_) {
			case MoveState.Enter:
				// A sine quarter-wave eases the entry: the offset starts a full item height below
				// the slot and reaches zero. At a count of 12, ratio 0.5 gives sin(π/4) ≈ 0.707,
				// so the offset is about -0.29 of the height.
				float ratio = moveCount_ / (float)MOVE_ENTER_TIME;
				ratio = Mathf.Sin(Mathf.PI * 0.5f * ratio);

				moveOfs_.y = dispSize.y * -(1f - ratio);

				if(moveCount_ >= MOVE_ENTER_TIME) {
					ChangeMoveState(MoveState.Main);
				}
				break;

			case MoveState.Main:
				// 表示時間経過での自動スピーディ
				if(moveCount_ >= MOVE_MAIN_TIME || isSpeedy_ == true) {
					ChangeMoveState(MoveState.Leave);
				}
				break;

			case MoveState.Leave:
				ratio = moveCount_ / (float)MOVE_LEAVE_TIME;
				ratio = Mathf.Sin(Mathf.PI * 0.5f * ratio);

				// Slides right by up to the full item width; at a count of 6 the offset is about
				// 0.71 of the width.
				moveOfs_.x = dispSize.x * ratio;
				
				if(moveCount_ >= MOVE_LEAVE_TIME) {
					ChangeMoveState(MoveState.None);
				}
				break;
			}

			// The count is advanced after the switch, so a state entered this frame already holds
			// one frame's increment on the next Update.
			moveCount_ += MOVE_MAIN_TIME * Time.deltaTime;	// 相当（秒時計）
		}

		private void ChangeMoveState(MoveState moveState) {
			moveState_ = moveState;
			moveCount_ = 0f;
		}
	}
}
