using UnityEngine;

namespace Pelrania {
	// アバタービューワー用シーケンス.
	// Shows the player's avatar (PlayerMng's own player, or a default warrior) on the avatar home
	// scene, like EnemyViewSeqObj does for enemies.
	public class AvatarViewSeqObj : SequenceObj {
		private AvatarHomeScene				homeScene_;			// ホームシーン.
		private AvatarModel					model_;				// アバターモデル.

		// コンストラクタ.
		public AvatarViewSeqObj(SEQID seqID) {
			// 初期化処理.
			Init(seqID);
		}

		// 初期化.
		private void Init(SEQID seqID) {
			// homeScene_ stays null until OnInit, so Update and OnTerm must not run before it.
			seqID_		= seqID;			// シーケンス番号.
			isPause_	= false;			// ポーズフラグ.
		}

		// 更新.
		public override void Update() {
			homeScene_.GetHomeNaviBar().SetMode(HomeNaviBar.Mode.None);
			homeScene_.Update();

			// モデル位置・大きさの設定.
			Vector2 resolution = GameConst.GetResolution();
			float resRatio = GameConst.GetResolutionRatio();
			model_.SetPos(new Vector3(0.0f, resolution.y / resRatio * -0.25f, -10.0f));
			model_.SetScale(new Vector3(1.5f, 1.5f, 1.0f));
			model_.Update();
		}

		// 初期化.
		public override void OnInit(SEQID prevSeqID, int param) {

			// フェードを初期化.
			FadeMng.GetInstance().Reset();

			// シーンを初期化.
			homeScene_ = new AvatarHomeScene();
			homeScene_.Init();
			homeScene_.SetDisp(true);
			homeScene_.SetOperate(true);

			// 表示するプレイヤー.
			PlayerData player = PlayerMng.GetInstance().MyPlayer;
			if (player == null) {
				player = new PlayerData();
				PlayerDataHelper.SetupInitialEquipmentByJob(player);
			}
			model_ = new AvatarModel(player, null, 0);
			if (PlayerMng.GetInstance().MyPlayer != null) {
				model_.SetFaceData(player.FaceData);
			}
			model_.StartAnim(AvatarModel.AnimType.Wait);
		}

		// 後始末.
		public override void OnTerm(bool isAbort) {
			model_.PreDestroy();
			model_ = null;
			homeScene_.Term();
			homeScene_ = null;
		}

		// 戻り時の初期化.
		public override void OnReturn(SEQID retSeqID, int param) {
		}
	};
}
