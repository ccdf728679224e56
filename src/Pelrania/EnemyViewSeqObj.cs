/*
 * Runs the enemy viewer as a sequence step. OnInit resets the fade and builds the scene, Update
 * forwards to the scene, and OnTerm tears it down. Update needs OnInit to have run first.
 */
using UnityEngine;

namespace Pelrania {
	public class EnemyViewSeqObj : SequenceObj {
		private EnemyViewScene				scene_;				// シーン.

		// コンストラクタ.
		public EnemyViewSeqObj(SEQID seqID) {
			// 初期化処理.
			Init(seqID);
		}

		// 初期化.
		private void Init(SEQID seqID) {
			seqID_		= seqID;			// シーケンス番号.
			isPause_	= false;			// ポーズフラグ.
		}

		// 後処理.
		private void Term() {
		}

		// 更新.
		public override void Update() {
			// 各シーンを更新.
			scene_.Update();
		}

		// 初期化.
		public override void OnInit(SEQID prevSeqID, int param) {

			// フェードを初期化.
			FadeMng.GetInstance().Reset();

			// シーンを初期化.
			scene_ = new EnemyViewScene();
			// The scene is built fresh on every OnInit, and OnTerm sets it to null.
			scene_.Init();
		}

		// 後始末.
		public override void OnTerm(bool isAbort) {

			// 各シーンの後始末を実行.
			scene_.Term();
			scene_ = null;
		}

		// 戻り時の初期化.
		public override void OnReturn(SEQID retSeqID, int param) {
		}
	};
}
