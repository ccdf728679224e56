/*
 * Shows the animated title map: a single sprite from title/title_map.uss under its own root
 * GameObject held in a DispObject. The constructor builds the sprite and enters Start, which marks
 * it visible and restarts its animation, but nothing is drawn until the owner calls SetDisp(true),
 * because drawing needs both isDisp_ and the sprite's own flag. Update must run every frame: it
 * rescales the root to the resolution, ticks and updates the sprite, and counts frames for the
 * step. PreDestroy destroys the sprite and the root; unlike TitleLogo, it unloads no asset bundle.
 */
using UnityEngine;

namespace Pelrania {
	public class TitleMap : CommonPartsBase {
		/// <summary>
		/// Last values written to the root Transform; SetupDisp compares against it to skip
		/// unchanged writes, and its scale starts at zero, so the first call always writes the
		/// scale.
		/// </summary>
		private struct TRSBuf {
			public UnityEngine.Vector3 pos;
			public UnityEngine.Vector3 rot;
			public UnityEngine.Vector3 scale;

			public void Clear() {
				pos = UnityEngine.Vector3.zero;
				rot = UnityEngine.Vector3.zero;
				scale = UnityEngine.Vector3.one;
			}
		}

		/// <summary>
		/// Only Start does work; Wait has no action.
		/// </summary>
		public enum Step {
			Start,
			Wait,
		}

		private const string ResName = "title/title_map.uss";
		private const string AnimName = "anime_1";
		private const float ScaleRatio = 1.0f;
		private const float MAP_POS_Z = -10.00f;
		private const float AVATAR_SCALE_STD = 0.6f;
		private const float INTV_PER_IDX = -0.0001f;
		private const float INTV_PER_PRIO = -0.002f;
		private const int ANIM_INTP_TIME = 18;
		private const int AVATAR_STOP_STEP_TIME = 42;

		private Step step_;
		private int stepCount_;
		private UnityEngine.Vector3 pos_;
		private UnityEngine.Vector3 rot_;
		private UnityEngine.Vector3 scale_;
		private solritor.DispObject dispObj_;
		private TRSBuf trsBuf_;
		private solritor.Sprite spr_;
		private bool sprDisp_;


		/// <summary>
		/// Fixed position for every resolution; only the root's scale reacts to screen shape, with
		/// none of TitleLogo's landscape y correction.
		/// </summary>
		private static UnityEngine.Vector3 Pos = new UnityEngine.Vector3(0.0f, 0.0f, MAP_POS_Z);


		public TitleMap() {
			Init();
		}

		public void PreDestroy() {
			Term();
		}

		public void Update() {
			SetupDisp();
		}

		public void SetUIEnable(bool isUIEnable) {
		}

		public override void SetDisp(bool isDisp) {
			SetDisp(isDisp, false);
		}

		public override void SetDisp(bool isDisp, bool isImmediately) {
			isDisp_ = isDisp;

			if (spr_ != null) {
				spr_.SetDisp(isDisp_ && sprDisp_, isImmediately);
			}
		}

		public void ChangeStep(Step step) {
			step_ = step;
			stepCount_ = 0;

			switch (step) {
			case Step.Start:
				SetSpriteDisp(true);
				// Restarts the animation from the beginning with no interpolation each time Start
				// is entered.
				StartSpriteAnim(AnimName, 0);
				break;

			case Step.Wait:
				break;
			}
		}

		public Step GetStep() {
			return step_;
		}

		// ------------------------------------------------------------
		// inner function

		private void Init() {
			CreateSprite();

			isDisp_ = false;
			// Start runs after CreateSprite because it sets the sprite's flag and animation.
			ChangeStep(Step.Start);

			pos_ = UnityEngine.Vector3.zero;
			rot_ = UnityEngine.Vector3.zero;
			scale_ = UnityEngine.Vector3.one;
		}

		private void Term() {
			DestroySprite();
		}

		private void SetupDisp() {
			UnityEngine.Vector2 resolution = GameConst.GetResolution();
			float scale;
			// Same rule as TitleLogo: 1920x1080 gives 800 / (976 * 0.5625) ≈ 1.457, and other
			// shapes give 800/976 ≈ 0.820.
			if (resolution.x > resolution.y) {
				// 短い方(縦)が既定の大きさに収まるよう調整
				scale = 800.0f / (976.0f * (resolution.y / resolution.x));
			} else {
				scale = 800.0f / 976.0f;
			}
			scale_ = new UnityEngine.Vector3(scale, scale, 1.0f);

			// 必要な時だけ更新する
			UnityEngine.Transform transform = dispObj_.GetTransform();
			if (pos_ != trsBuf_.pos) {
				transform.localPosition = pos_;
				trsBuf_.pos = pos_;
			}
			if (rot_ != trsBuf_.rot) {
				transform.localEulerAngles = rot_;
				trsBuf_.rot = rot_;
			}
			if (scale_ != trsBuf_.scale) {
				transform.localScale = scale_;
				trsBuf_.scale = scale_;
			}

			SetupSpriteDisp();

			++stepCount_;
		}

		// --------------------------------------------------------------------
		// sprite

		// スプライトを作成
		private void CreateSprite() {
			// 表示オブジェクト作成
			dispObj_ = new solritor.DispObject();
			solritor.Debug.Assert(dispObj_ != null);
			UnityEngine.GameObject gameObject = new UnityEngine.GameObject("TitleMap_");
			solritor.Debug.Assert(gameObject != null);
			dispObj_.SetGameObject(gameObject);
			// Unlike TitleLogo, no SetupDisp runs here, so the root keeps Unity's default scale of
			// one until the first Update.
			dispObj_.SetTransform(gameObject.transform);

			// スプライト作成
			spr_ = new solritor.Sprite(0);
			solritor.Debug.Assert(spr_ != null);

			// ロード
			spr_.Load(ResName);
			// アニメを設定
			spr_.SetAnimNo(AnimName);
			spr_.SetPos(Pos);
			// 拡大率を設定
			spr_.SetScale(new UnityEngine.Vector3(ScaleRatio, ScaleRatio, 1.0f));
			// 座標補正値をセット
			spr_.SetPosZIntervalPerIndex(INTV_PER_IDX);
			spr_.SetPosZIntervalPerPriority(INTV_PER_PRIO);
			// 表示フラグFALSEで初期化
			sprDisp_ = false;
			// 親をセット
			spr_.SetParentGameObject(gameObject);
		}

		// スプライトを破棄
		private void DestroySprite() {
			if (spr_ != null) {
				// The sprite is detached before PreDestroy; then the root GameObject is destroyed
				// and both references cleared, so a repeated call does nothing.
				spr_.SetParentGameObject(null);
				spr_.PreDestroy();
				spr_ = null;
			}
			if (dispObj_ != null) {
				UnityEngine.GameObject gameObject = dispObj_.GetGameObject();
				if (gameObject != null) {
					UnityEngine.Object.Destroy(gameObject);
					dispObj_.SetGameObject(null);
				}
				dispObj_ = null;
			}
		}

		// スプライトの表示設定
		private void SetupSpriteDisp() {
			if (spr_ != null) {
				// The animation advances every frame even while hidden, since TickAnim runs
				// whatever the display flag is.
				spr_.SetDisp(isDisp_ && sprDisp_);
				spr_.TickAnim();
				spr_.Update();
			}
		}

		// スプライトを取得
		private solritor.Sprite GetSprite() {
			return spr_;
		}

		// スプライトのアニメ開始
		private void StartSpriteAnim(string animNo, int animIntpTime = 0) {
			spr_.SetAnimNo(animNo, animIntpTime);
			spr_.RestartAnim();
		}

		// スプライトのアニメ進行
		private void TickSpriteAnim(int frame) {
			spr_.TickAnim(frame);
		}

		private void SetSpriteAnimLoop(bool isLoop) {
			spr_.SetAnimLoop(isLoop);
		}

		private bool IsSpriteAnimEnd() {
			return spr_.IsAnimEnd();
		}

		// スプライトの表示設定
		private void SetSpriteDisp(bool isDisp) {
			sprDisp_ = isDisp;
		}

		// スプライトの表示取得
		private bool IsSpriteDisp() {
			return sprDisp_;
		}
	}
}
