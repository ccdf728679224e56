/*
 * Queues copies of a reusable master TimelineData and plays them one at a time through a single
 * ActionLogItem. Callers fill the master from GetLogTimelineData, then call RegisterLogTimeline to
 * append a copy. Each Update runs a two-step loop: it hands the oldest copy to the item and starts
 * its slide, waits until the item stops moving, then destroys that copy. The constructor builds
 * the item, the master and the queue, and PreDestroy tears all three down.
 */
using solritor;

using System.Collections.Generic;

namespace Pelrania {
	public class ActionLog : CommonPartsBase {
		/// <summary>
		/// Number of TimelineParam slots in the master; CreateLog gives each slot its own
		/// TimelineParam.
		/// </summary>
		private const int LOG_TIMELINE_PARAM_MAX = 8;

		// パーツ
		private ActionLogItem logItem_;

		// ログのマスターになるデータ
		private TimelineData logTlData_;
		
		// ログのクローンを貯めておくリスト
		private List<TimelineData> logTlDataList_;
		
		// 自動送りバッファ
		private int logAutoMoveStep_;
		/// <summary>
		/// Step 0 means idle and waiting for a queued entry; step 1 means the head of the queue is
		/// on screen. When isLogAutoMove_ is false, no new entry starts, but one already shown
		/// still finishes.
		/// </summary>
		private bool isLogAutoMove_;

		// ライフタイム制御
		public ActionLog() {
			Init();
		}
		
		public void PreDestroy() {
			Term();
		}
		
		// 更新処理
		public void Update() {
			// ログ表示更新
			SetupLogDisp();
		}

		// 操作制御
		public void SetUIEnable(bool isUIEnable) {
			if(logItem_ != null) {
				logItem_.SetUIEnable(isUIEnable);
			}
		}

		// 表示設定
		public override void SetDisp(bool isDisp) {
			SetDisp(isDisp, false);
		}

		public override void SetDisp(bool isDisp, bool isImmediately) {
			isDisp_ = isDisp;

			if(logItem_ != null) {
				logItem_.SetDisp(isDisp_, isImmediately);
			}
		}

		// 取得
		public bool IsOperating() {
			if(logItem_ != null) {
				return logItem_.IsOperating();
			}

			return false;
		}

		public TimelineData GetLogTimelineData() {
			return logTlData_;
		}

		// 設定
		public void SetFront(bool isFront) {
			if(logItem_ != null) {
				logItem_.SetFront(isFront);
			}
		}

		public void SetForefront(bool isForefront) {
			if(logItem_ != null) {
				logItem_.SetForefront(isForefront);
			}
		}

		// 初期化・開放処理
		private void Init() {
			logItem_ = null;

			logTlData_ = null;
			logTlDataList_ = null;

			logAutoMoveStep_ = 0;
			isLogAutoMove_ = true;

			// ログ
			CreateLog();
		}
		
		private void Term() {
			// ログ
			DestroyLog();
		}

		// ログ
		private void CreateLog() {
			// Releasing any earlier build first means a repeated call does not leave the old item,
			// master or queued copies behind.
			DestroyLog();

			logItem_ = new ActionLogItem();
			Debug.Assert(logItem_ != null);

			logTlData_ = new TimelineData();
			Debug.Assert(logTlData_ != null);

			var tlParams = new TimelineParam[LOG_TIMELINE_PARAM_MAX];
			Debug.Assert(tlParams != null);

			logTlData_.ParamNum = LOG_TIMELINE_PARAM_MAX;
			logTlData_.Params = tlParams;

			for(int i = 0; i < LOG_TIMELINE_PARAM_MAX; i++) {
				var tlParam = new TimelineParam();
				Debug.Assert(tlParam != null);

				tlParams[i] = tlParam;
			}

			logTlDataList_ = new List<TimelineData>();
			Debug.Assert(logTlDataList_ != null);
		}

		private void DestroyLog() {
			// クローンバッファを一括削除する
			DeleteLogTimelineAll();
			logTlDataList_ = null;
			if(logTlData_ != null) {
				logTlData_.PreDestroy();
				logTlData_ = null;
			}
			if(logItem_ != null) {
				logItem_.PreDestroy();
				logItem_ = null;
			}
		}

		private void DeleteLogTimelineAll() {
			if(logTlDataList_ == null) {
				return;
			}

			// Removing index 0 each time lets DeleteLogTimelineAt call PreDestroy on every entry
			// while the list shrinks.
			while(logTlDataList_.Count > 0) {
				DeleteLogTimelineAt(0);
			}

			Debug.Assert(logTlDataList_.Count <= 0);
		}

		private void DeleteLogTimelineAt(int index) {
			if(logTlDataList_ == null) {
				return;
			}

			if(index >= 0 && index < logTlDataList_.Count) {
				if(logTlDataList_[index] != null) {
					logTlDataList_[index].PreDestroy();
					logTlDataList_[index] = null;
				}

				logTlDataList_.RemoveAt(index);
			}
		}

		public void RegisterLogTimeline() {
			TimelineData logTlDataClone = new TimelineData();
			Debug.Assert(logTlDataClone != null);

			// The queued entry is a separate object, so callers can keep rewriting the master for
			// the next entry. The queue list only exists after CreateLog has run.
			logTlDataClone.CopyFrom(logTlData_);

			logTlDataList_.Add(logTlDataClone);
		}
		
		public bool IsLogTimelineExist() {
			if(logTlDataList_ != null) {
				return (logTlDataList_.Count > 0);
			}

			return false;
		}
		
		public void SetLogAutoMove(bool isLogAutoMove) {
			isLogAutoMove_ = isLogAutoMove;
		}
		
		public bool IsLogAutoMove() {
			return isLogAutoMove_;
		}
		
		private void SetupLogDisp() {
			if(logItem_ != null) {
				switch(logAutoMoveStep_) {
				case 0:
					// StartMove also clears the item's decide and speedy flags, so input from the
					// previous entry does not carry over.
					if(IsLogAutoMove() == true && logTlDataList_.Count > 0) {
						logItem_.SetTimelineData(logTlDataList_[0]);
						logItem_.SetTimelineRedraw(true);

						logItem_.StartMove();

						logAutoMoveStep_ = 1;
					}
					break;

				case 1:
					if(logItem_.IsMoving() == false) {
						// The shown copy is destroyed only once the item has finished leaving;
						// only then does step 0 pick the next entry.
						DeleteLogTimelineAt(0);
						logAutoMoveStep_ = 0;
					}
					break;
				}

				// 表示更新
				logItem_.SetDisp(isDisp_ && (logAutoMoveStep_ != 0));
				logItem_.SetOperate(isOperate_ && (logAutoMoveStep_ != 0));

				logItem_.Update();

				// A decide on the item or any touch sets speedy, and the item then cuts its hold
				// phase short and starts leaving.
				if(logItem_.IsDecide() == true || Pad.IsTouchOn() == true) {
					logItem_.ResetDecide();

					logItem_.SetSpeedy(true);
				}
			}
		}
	}
}
