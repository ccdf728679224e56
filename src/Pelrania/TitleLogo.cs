/*
 * Builds and drives the title screen's logo layer: one root GameObject wrapped in a DispObject,
 * with the logo sprite and up to four avatar models, one per replica player, parented under it.
 * The owner moves it through Start, LogoAppear, AvatarStop and Wait by calling ChangeStep, and
 * polls IsLogoAppearStepDone and IsAvatarStopStepDone to know when to advance. Update must run
 * once per frame: it rescales the root to the current resolution, ticks the sprite and models, and
 * counts frames for the current step. Each element is drawn only while both the shared isDisp_
 * flag and its own per-element flag are true. PreDestroy tears everything down and unloads the
 * "title" asset bundle.
 */
using UnityEngine;

namespace Pelrania {
	public class TitleLogo : CommonPartsBase {
		/// <summary>
		/// Static setup for one sprite: the resource to load, the animation to select, a layout
		/// position whose y CreateSprite replaces in landscape, and a uniform XY scale.
		/// </summary>
		private struct ObjInfo {
			public string resName;
			public string animName;
			public UnityEngine.Vector3 pos;
			public float scaleRatio;

			public ObjInfo(string _resName, string _animName, UnityEngine.Vector3 _pos, float _scaleRatio) {
				resName = _resName;
				animName = _animName;
				pos = _pos;
				scaleRatio = _scaleRatio;
			}
		}

		/// <summary>
		/// Last transform values pushed to the root Transform, so SetupDisp writes a component only
		/// when it has changed; as a default struct it starts all zero, so the first SetupDisp
		/// writes the scale but skips a zero position and rotation.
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
		/// Indexes sprs_ and sprDisps_; NUM is the array length, so a new sprite needs an entry
		/// before NUM and a matching row in g_objInfoes.
		/// </summary>
		private enum OBJ_ID {
			LOGO,
			NUM,
		}

		/// <summary>
		/// Phases are entered only through ChangeStep; the class never advances them itself, and
		/// the owner polls the completion checks.
		/// </summary>
		public enum Step {
			Start,
			LogoAppear,
			AvatarStop,
			Wait,
		}

		private const float LOGO_POS_Z = -10.14f;
		private const float AVATAR1_POS_Z = -10.06f;
		private const float AVATAR2_POS_Z = -10.1f;
		private const float AVATAR3_POS_Z = -10.06f;
		private const float AVATAR4_POS_Z = -10.1f;
		private const float AVATAR_SCALE_STD = 0.6f;
		private const float INTV_PER_IDX = -0.0001f;
		private const float INTV_PER_PRIO = -0.002f;
		private const int ANIM_INTP_TIME = 18;
		private const int AVATAR_STOP_STEP_TIME = 42;

		private Step step_;
		/// <summary>
		/// Number of SetupDisp calls since the last ChangeStep, which resets it, so
		/// IsAvatarStopStepDone measures frames spent in AvatarStop.
		/// </summary>
		private int stepCount_;
		private UnityEngine.Vector3 pos_;
		private UnityEngine.Vector3 rot_;
		private UnityEngine.Vector3 scale_;
		private solritor.DispObject dispObj_;
		private TRSBuf trsBuf_;
		private solritor.Sprite[] sprs_;
		private bool[] sprDisps_;
		/// <summary>
		/// Count of avatars actually built, 0 to 4; it sizes models_ and modelDisps_ and selects
		/// the g_modelPoses row.
		/// </summary>
		private int modelNum_;
		private AvatarModel[] models_;
		private bool[] modelDisps_;


		private static ObjInfo[] g_objInfoes = new ObjInfo[1] {
			new ObjInfo("title/title_logo.uss", "title_anm", new UnityEngine.Vector3(-13.0f, 200.0f, -10.14f), 1.0f),
		};
		/// <summary>
		/// Avatar layouts by count: row n-1 holds n positions spaced 120 apart and centred on x 0,
		/// all at y -420; in landscape CreateModel replaces the y.
		/// </summary>
		private static UnityEngine.Vector3[][] g_modelPoses = {
			new UnityEngine.Vector3[1] {
				new UnityEngine.Vector3(0.0f, -420.0f, AVATAR1_POS_Z),
			},
			new UnityEngine.Vector3[2] {
				new UnityEngine.Vector3(-60.000004f, -420.0f, AVATAR1_POS_Z),
				new UnityEngine.Vector3( 60.000004f, -420.0f, AVATAR1_POS_Z),
			},
			new UnityEngine.Vector3[3] {
				new UnityEngine.Vector3(-120.00001f, -420.0f, AVATAR3_POS_Z),
				new UnityEngine.Vector3(  0.0f, -420.0f, AVATAR3_POS_Z),
				new UnityEngine.Vector3( 120.00001f, -420.0f, AVATAR3_POS_Z),
			},
			new UnityEngine.Vector3[4] {
				new UnityEngine.Vector3(-180.0f, -420.0f, AVATAR1_POS_Z),
				new UnityEngine.Vector3(-60.000004f, -420.0f, AVATAR1_POS_Z),
				new UnityEngine.Vector3(60.000004f, -420.0f, AVATAR1_POS_Z),
				new UnityEngine.Vector3(180.0f, -420.0f, AVATAR1_POS_Z),
			},
		};


		public TitleLogo() {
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

		/// <summary>
		/// Stores the shared flag and pushes it at once so isImmediately reaches the sprite and
		/// models; every later SetupDisp reapplies the same AND of flags without it.
		/// </summary>
		public override void SetDisp(bool isDisp, bool isImmediately) {
			isDisp_ = isDisp;

			if (sprs_ != null && sprDisps_ != null) {
				for (int i = 0; i < (int)OBJ_ID.NUM; ++i) {
					if (sprs_[i] != null) {
						sprs_[i].SetDisp(isDisp_ && sprDisps_[i], isImmediately);
					}
				}
			}
			if (models_ != null && modelDisps_ != null) {
				for (int i = 0; i < modelNum_; ++i) {
					if (models_[i] != null) {
						models_[i].SetDisp(isDisp_ && modelDisps_[i], isImmediately);
					}
				}
			}
		}

		/// <summary>
		/// stepCount_ is reset before the switch, so completion checks for the new step count from
		/// zero.
		/// </summary>
		public void ChangeStep(Step step) {
			step_ = step;
			stepCount_ = 0;

			switch (step) {
			case Step.Start:
				SetSpriteDisp(OBJ_ID.LOGO, false);

				for (int i = 0; i < modelNum_; ++i) {
					SetModelDisp(i, true);
				}
				for (int i = 0; i < modelNum_; ++i) {
					StartModelAnim(i, AvatarModel.AnimType.Run, 0);
					// Run is restarted at frame 0 and then advanced by a random 0 to 59 frames
					// (the int Range excludes the max), so the avatars do not move in lockstep.
					TickModelAnim(i, UnityEngine.Random.Range(0, 60), false);
				}
				break;

			case Step.LogoAppear:
				SetSpriteDisp(OBJ_ID.LOGO, true);
				StartSpriteAnim(OBJ_ID.LOGO, g_objInfoes[(int)OBJ_ID.LOGO].animName);
				// Non-looping, so IsAnimEnd can become true and IsLogoAppearStepDone can report
				// completion.
				SetSpriteAnimLoop(OBJ_ID.LOGO, false);
				break;

			case Step.AvatarStop:
				for (int i = 0; i < modelNum_; ++i) {
					// Blends into BattleWait over ANIM_INTP_TIME (18) frames, then jumps to a
					// random phase with isWithoutIntp passed as true.
					StartModelAnim(i, AvatarModel.AnimType.BattleWait, ANIM_INTP_TIME);
					TickModelAnim(i, UnityEngine.Random.Range(0, 60), true);
				}
				break;

			case Step.Wait:
				break;
			}
		}

		public Step GetStep() {
			return step_;
		}

		public bool IsLogoAppearStepDone() {
			if (step_ == Step.LogoAppear && IsSpriteAnimEnd(OBJ_ID.LOGO)) {
				return true;
			}
			return false;
		}

		public bool IsAvatarStopStepDone() {
			// Reached after 42 Update calls in AvatarStop, because each SetupDisp increments
			// stepCount_.
			if (step_ == Step.AvatarStop && stepCount_ >= AVATAR_STOP_STEP_TIME) {
				return true;
			}
			return false;
		}

		// ------------------------------------------------------------
		// inner function

		private void Init() {
			// CreateSprite must come first: it builds dispObj_ and, through its SetupDisp call,
			// sets scale_; CreateModel reads both.
			CreateSprite();
			CreateModel();

			isDisp_ = false;
			// Runs after creation so the Start case finds the logo and models; it also clears the
			// stepCount_ that the earlier SetupDisp raised to 1.
			ChangeStep(Step.Start);

			// Only a baseline: SetupDisp overwrites scale_ from the resolution on every call,
			// while pos_ and rot_ stay zero.
			pos_ = UnityEngine.Vector3.zero;
			rot_ = UnityEngine.Vector3.zero;
			scale_ = UnityEngine.Vector3.one;
		}

		private void Term() {
			// Models go first while the root GameObject still exists; DestroySprite then destroys
			// that root, which the models were parented to.
			DestroyModel();
			DestroySprite();
			DataLoader.UnloadAssetBundleFromMemory("title");
		}

		private void SetupDisp() {
			UnityEngine.Vector2 resolution = GameConst.GetResolution();
			float scale;
			// Example: 1920x1080 gives 800 / (976 * 0.5625) = 800 / 549 ≈ 1.457; a portrait or
			// square resolution uses the fixed 800/976 ≈ 0.820.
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
			SetupModelDisp();

			// Counted after the display work, so the first Update after ChangeStep leaves
			// stepCount_ at 1.
			++stepCount_;
		}

		// --------------------------------------------------------------------
		// sprite

		// スプライトを作成
		private void CreateSprite() {
			// 表示オブジェクト作成
			dispObj_ = new solritor.DispObject();
			solritor.Debug.Assert(dispObj_ != null);
			UnityEngine.GameObject gameObject = new UnityEngine.GameObject("TitleLogo_");
			solritor.Debug.Assert(gameObject != null);
			dispObj_.SetGameObject(gameObject);
			dispObj_.SetTransform(gameObject.transform);
			// Runs here, before sprs_ exists, to fill scale_ for the landscape logo position
			// below; the sprite and model setup steps skip null arrays.
			SetupDisp();

			// スプライトの配列作成
			sprs_ = new solritor.Sprite[(int)OBJ_ID.NUM];
			solritor.Debug.Assert(sprs_ != null);

			// スプライト表示リストの配列作成
			sprDisps_ = new bool[(int)OBJ_ID.NUM];
			solritor.Debug.Assert(sprDisps_ != null);

			UnityEngine.Vector2 resolution = GameConst.GetResolution();

			for (int i = 0; i < (int)OBJ_ID.NUM; ++i) {
				ObjInfo info = g_objInfoes[i];

				// スプライト作成
				sprs_[i] = new solritor.Sprite(0);
				solritor.Debug.Assert(sprs_[i] != null);

				// ロード
				sprs_[i].Load(info.resName);
				// アニメを設定
				sprs_[i].SetAnimNo(info.animName);
				// スクリーンに合わせて座標補正
				if (resolution.y < resolution.x) {
					// Landscape keeps x and z from the table; y is half of mainCameraSize divided
					// by scale_.y, to offset the root's scaling.
					sprs_[i].SetPos(new UnityEngine.Vector3(info.pos.x, GameConst.mainCameraSize * 0.5f / scale_.y, info.pos.z));
				} else {
					sprs_[i].SetPos(info.pos);
				}
				// 拡大率を設定
				sprs_[i].SetScale(new UnityEngine.Vector3(info.scaleRatio, info.scaleRatio, 1.0f));
				// 座標補正値をセット
				sprs_[i].SetPosZIntervalPerIndex(INTV_PER_IDX);
				sprs_[i].SetPosZIntervalPerPriority(INTV_PER_PRIO);
				// 表示フラグFALSEで初期化
				sprDisps_[i] = false;
				// 親をセット
				sprs_[i].SetParentGameObject(gameObject);
			}
		}

		// スプライトを破棄
		private void DestroySprite() {
			if (sprs_ != null) {
				// Walks backwards, detaching each sprite from the root before its PreDestroy and
				// clearing the slot, so a second call finds nulls and does nothing.
				for (int i = (int)OBJ_ID.NUM - 1; i >= 0; --i) {
					if (sprs_[i] != null) {
						sprs_[i].SetParentGameObject(null);
						sprs_[i].PreDestroy();
						sprs_[i] = null;
					}
				}
				sprs_ = null;
			}
			sprDisps_ = null;
			if (dispObj_ != null) {
				UnityEngine.GameObject gameObject = dispObj_.GetGameObject();
				if (gameObject != null) {
					// Unity destroys children together with the root, including anything still
					// parented to it.
					UnityEngine.Object.Destroy(gameObject);
					dispObj_.SetGameObject(null);
				}
				dispObj_ = null;
			}
		}

		// スプライトの表示設定
		private void SetupSpriteDisp() {
			if (sprs_ != null && sprDisps_ != null) {
				for (int i = 0; i < (int)OBJ_ID.NUM; ++i) {
					if (sprs_[i] != null) {
						sprs_[i].SetDisp(isDisp_ && sprDisps_[i]);
						// The display flag is set before ticking, so a sprite hidden by either
						// flag still advances its animation.
						sprs_[i].TickAnim();
						sprs_[i].Update();
					}
				}
			}
		}

		// スプライトを取得
		private solritor.Sprite GetSprite(OBJ_ID objID) {
			// No bounds check here or in the other sprite helpers: only OBJ_ID values below NUM
			// are valid.
			return sprs_[(int)objID];
		}

		// スプライトのアニメ開始
		private void StartSpriteAnim(OBJ_ID objID, string animNo, int animIntpTime = 0) {
			sprs_[(int)objID].SetAnimNo(animNo, animIntpTime);
			sprs_[(int)objID].RestartAnim();
		}

		// スプライトのアニメ進行
		private void TickSpriteAnim(OBJ_ID objID, int frame) {
			sprs_[(int)objID].TickAnim(frame);
		}

		private void SetSpriteAnimLoop(OBJ_ID objID, bool isLoop) {
			sprs_[(int)objID].SetAnimLoop(isLoop);
		}

		private bool IsSpriteAnimEnd(OBJ_ID objID) {
			return sprs_[(int)objID].IsAnimEnd();
		}

		// スプライトの表示設定
		private void SetSpriteDisp(OBJ_ID objID, bool isDisp) {
			sprDisps_[(int)objID] = isDisp;
		}

		// スプライトの表示取得
		private bool IsSpriteDisp(OBJ_ID objID) {
			return sprDisps_[(int)objID];
		}


		// --------------------------------------------------------------------
		// model

		// モデルを作成
		private void CreateModel() {
			// Capped at 4 because g_modelPoses only has layouts for 1 to 4 avatars; any further
			// players get no model.
			modelNum_ = Mathf.Min(PlayerMng.GetInstance().ReplicaPlayers.GetPlayerNum(), 4);
			models_ = null;
			modelDisps_ = null;

			UnityEngine.GameObject parent = dispObj_.GetGameObject();

			UnityEngine.Vector2 resolution = GameConst.GetResolution();
			// Shared landscape y for all avatars; e.g. if mainCameraSize were 400 and scale_.y
			// 1.457, this gives -(376) / 1.457 ≈ -258.
			float firstY = -(GameConst.mainCameraSize - 24.0f) / scale_.y;

			// With zero players models_ and modelDisps_ stay null and modelNum_ is 0, so every
			// model loop and index-checked helper does nothing.
			if (modelNum_ > 0) {
				models_ = new AvatarModel[modelNum_];
				solritor.Debug.Assert(models_ != null);
				modelDisps_ = new bool[modelNum_];
				solritor.Debug.Assert(modelDisps_ != null);

				for (int i = 0; i < modelNum_; ++i) {
					PlayerData playerData = PlayerMng.GetInstance().ReplicaPlayers.GetPlayerByIndex(i);
					// models_[0] must exist before the later models are built, which the ascending
					// loop ensures.
					models_[i] = new AvatarModel(playerData, (i > 0) ? models_[0] : null);
					models_[i].SetFaceData(playerData.FaceData);
					models_[i].StartAnim(AvatarModel.AnimType.Wait);

					// スクリーンに合わせて座標補正
					if (resolution.y < resolution.x) {
						// Row modelNum_-1 picks the layout for this count; e.g. 3 avatars put
						// index 1 at x 0 and the others at ±120.
						Vector3 pos = g_modelPoses[modelNum_ - 1][i];
						pos.y = firstY;
						models_[i].SetPos(pos);
					} else {
						models_[i].SetPos(g_modelPoses[modelNum_ - 1][i]);
					}

					models_[i].SetScale(new UnityEngine.Vector3(AVATAR_SCALE_STD, AVATAR_SCALE_STD, 1.0f));
					// Hidden until ChangeStep(Step.Start), called during Init, sets every model
					// flag true.
					modelDisps_[i] = false;

					UnityEngine.GameObject gameObject = models_[i].GetGameObject();
					// Parents the model under the root so the root's resolution scale also applies
					// to it.
					if (gameObject != null && parent != null) {
						gameObject.transform.parent = parent.transform;
					}
				}
			}
		}

		// モデルを破棄
		private void DestroyModel() {
			if (models_ != null) {
				// Reverse order, calling PreDestroy and clearing each slot.
				for (int i = modelNum_ - 1; i >= 0; --i) {
					if (models_[i] != null) {
						models_[i].PreDestroy();
						models_[i] = null;
					}
				}
				models_ = null;
			}
			modelDisps_ = null;
		}

		// モデルの表示設定
		private void SetupModelDisp() {
			if (models_ != null && modelDisps_ != null) {
				for (int i = 0; i < modelNum_; ++i) {
					if (models_[i] != null) {
						models_[i].SetDisp(isDisp_ && modelDisps_[i]);
						models_[i].Update();
					}
				}
			}
		}

		// モデルのアニメ開始
		private void StartModelAnim(int index, AvatarModel.AnimType animType, int animIntpTime = 0) {
			// Out-of-range indexes are ignored instead of throwing, unlike the sprite helpers.
			if (index >= 0 && index < modelNum_) {
				models_[index].StartAnim(animType, animIntpTime);
			}
		}

		// モデルのアニメ進行
		private void TickModelAnim(int index, int frame, bool isWithoutIntp = false) {
			if (index >= 0 && index < modelNum_) {
				models_[index].TickAnim(frame, isWithoutIntp);
			}
		}

		// モデルの表示設定
		private void SetModelDisp(int index, bool isDisp) {
			if (index >= 0 && index < modelNum_) {
				modelDisps_[index] = isDisp;
			}
		}

		// モデルの表示取得
		private bool IsModelDisp(int index) {
			// Returns false for any index outside 0..modelNum_-1.
			if (index >= 0 && index < modelNum_) {
				return modelDisps_[index];
			}
			return false;
		}

	}
}
