/*
 * Builds one avatar from a body sprite plus face, equipment, drop-shadow and optional hit-area
 * parts, all created on that body sprite. Each part can share resources with another avatar or,
 * under the AvatarAtlas debug setting, with the body sprite itself. Callers set position,
 * direction, scale, offsets and flags through setters that mostly just store values. Update runs
 * SetupDisp, which pushes that state to the body sprite and every part, and only afterwards lets
 * each part run its own Update. Body proportions come from the face data's height and build
 * values. PreDestroy tears down the parts before the body sprite and the root game object.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;

using solritor;

using Sprite = solritor.Sprite;
using Debug = solritor.Debug;

namespace Pelrania {
// アバターモデル
public class AvatarModel {

	// アニメ種別
	public enum AnimType {
		Wait,			// 立ち
		Run,			// 走り
		BattleWait,		// バトル立ち
		Attack,			// 攻撃
		ChantBegin,		// 詠唱開始モーション
		ChantMain,		// 詠唱中
		ChantEnd,		// 詠唱終了モーション

		Damage,			// ダメージ
		Down,			// 死亡

		Wait_BH,
		Run_BH,
		BattleWait_BH,
		Attack_BH,
		Damage_BH,
		Down_BH,
		/// <summary>
		/// Num counts the entries and is not itself an animation.
		/// </summary>
		Num,
	}

	// 当たり判定作成種別
	public enum AtariSetType {
		Normal,		// 通常
		Battle,		// 通常＋攻撃判定
		Num,
	}

	// アタリ種別
	public enum AtariType {
		Body,			// ボディ
		Head,			// ヘッド
		Num,
	}



	// フレームスケール範囲
	private const float g_heightScaleRange = 0.6f;
	/// <summary>
	/// This is the widest deviation from 1.0 for the build scale, reached 64 steps above the
	/// neutral value 63 over a divisor of 127. The height range above plays the same role in
	/// GetHeightScale.
	/// </summary>
	private const float g_buildScaleRange = 0.4f;



	// 奥行補正係数
	private const float INTV_PER_IDX = -0.0001f;	// パーツ種類：この値以下で間隔を詰めると前後関係のプライオリティが狂ってくる（Z値がズレる）。間隔を狭めると徐々に表示が乱れる。
	/// <summary>
	/// Both intervals are also reused as part Z offsets, computed as INTV_PER_PRIO times a
	/// priority: -0.002 × -10 = 0.02 for the shadow and -0.002 × 10 = -0.02 for hit areas.
	/// </summary>
	private const float INTV_PER_PRIO = -0.002f;	// プライオリティ：この値以下で間隔を詰めると前後関係のプライオリティが狂ってくる（Z値がズレる）。間隔を狭めると徐々に表示が乱れる。

	// 影
	private const float SHADOW_SCALE_RATIO_X = 2.5f;
	/// <summary>
	/// The shadow is stretched to 2.5 wide and 0.625 tall. SetupSpriteDisp multiplies the Y ratio
	/// by the inverse body height scale, so a height scale of 1.25 gives 0.625 × 0.8 = 0.5.
	/// </summary>
	private const float SHADOW_SCALE_RATIO_Y = 0.625f;


	// プライオリティ
	private const float FACE_PRIO = 0.0f;		// 顔
	private const float EQUIP_PRIO = 0.0f;		// 装備
	private const float SHADOW_PRIO = -10.0f;	// 影
	private const float ATARI_PRIO = 10.0f;		// 当たり判定



	// 変数

	// ゲームオブジェクト
	private GameObject rootGameObject_ = null;

	// 顔データ
	private AFLFaceData faceData_ = null;

	// スプライト
	private Sprite spr_ = null;

	// 顔
	private AvatarFacePrefab face_ = null;

	// 装備
	private AvatarEquipmentPrefab equip_ = null;

	// ドロップシャドウ
	private AvatarShadow shadow_ = null;

	// アタリ
	private AvatarAtari atari_ = null;
	/// <summary>
	/// The head hit area exists only after AddAtari with AtariSetType.Battle, and both hit areas
	/// stay null until AddAtari is called.
	/// </summary>
	private AvatarAtari atariHead_ = null;

	// 表示フラグ
	private bool isDisp_;

	// 操作フラグ
	private bool isOperate_ = false;

	// 影表示フラグ
	private bool isShadowDisp_;

	// 装備２手持ちフラグ
	private bool isTwoHanded_ = false;

	// 装備２手持ちのアニメ入れ替え
	private bool isTwoHandedAnimSubst_;

	// 現在のアニメタイプ
	private AnimType curAnimType_ = AnimType.Wait;

	// アニメレート
	private float fps_ = 60.0f;

	// アニメ速度係数
	private float animSpeedRatio_ = 1.0f;

	// 位置
	private Vector3 pos_;

	// 向き
	private Vector3 dir_;

	// 大きさ
	private Vector3 scale_;

	// 頭部位置
	private Vector3 headPos_;

	// 胴体位置
	private Vector3 bodyPos_;

	// 顔オフセット
	private Vector3 faceOfs_;

	// 装備オフセット
	private Vector3 equipOfs_;

	// 影オフセット
	private Vector3 shadowOfs_;

	// 当たり判定オフセット
	private Vector3 atariOfs_;

	// 体スケール
	private Vector2 bodyScale_;
	/// <summary>
	/// Holds the last inverse body scale pushed to face and shadow. It starts at zero, so the first
	/// SetupSpriteDisp always pushes.
	/// </summary>
	private Vector2 bodyInvScaleBuf_;

	// スプライトの頭部描画プライオリティ
	private float sprHeadPrio_ = 0.0f;

	// レイヤー
	private int layer_ = 0;



	// メソッド

	// コンストラクタ
	public AvatarModel(PlayerData player, AvatarModel shareAvatar = null, int layer = 0) {
		// A non-null shareAvatar must already have its body sprite, face, equipment and shadow,
		// because construction reads all of them.
		Init(player, shareAvatar, layer);
	}

	// 破棄前処理
	public void PreDestroy() {
		Term();
	}

	// 更新
	public void Update() {
		// State is pushed to every part before the parts update, so each part's Update sees this
		// frame's offsets and flags.
		SetupDisp();

		// パーツコンポーネント
		if (face_ != null) { face_.Update(); }
		if (equip_ != null) { equip_.Update(); }
		if (shadow_ != null) { shadow_.Update(); }
		if (atari_ != null) { atari_.Update(); }
		if (atariHead_ != null) { atariHead_.Update(); }
	}

	// 顔データ設定
	public void SetFaceData(AFLFaceData faceData) {
		faceData_ = faceData;

		// Body scale is derived from face data only here. With the default value 63 for both
		// height and build, the result is (1, 1).
		bodyScale_.x = GetBuildScale();
		bodyScale_.y = GetHeightScale();

		if (face_ != null) {
			face_.SetFaceData(faceData);
		}
	}

	// 顔データ取得
	public AFLFaceData GetFaceData() {
		return faceData_;
	}

	// 装備設定
	private void SetEquipment(PlayerData player) {
		DestroyEquipment();
		CreateEquipment(player, null, null);
	}
	private void SetEquipment(PlayerData player, AvatarModel shareAvatar) {
		DestroyEquipment();
		CreateEquipment(player, shareAvatar, null);
	}
	private void SetEquipment(PlayerData player, Sprite shareSpr) {
		DestroyEquipment();
		CreateEquipment(player, null, shareSpr);
	}

	// 装備再設定
	public void RefreshEquipment(PlayerData player) {
		RefreshEquipment(player, null);
	}
	/// <summary>
	/// Under the AvatarAtlas debug setting, the new equipment shares this avatar's own body sprite
	/// and shareAvatar is ignored. The display flag is reapplied immediately because the old
	/// equipment was destroyed and a new one created.
	/// </summary>
	public void RefreshEquipment(PlayerData player, AvatarModel shareAvatar) {
		// デバッグ設定配慮
		if (DebugConfigService.GetConfig().AvatarAtlas) {
			SetEquipment(player, spr_);
		} else {
			SetEquipment(player, shareAvatar);
		}

		// 現在の表示状態を反映
		if (equip_ != null) {
			equip_.SetDisp(isDisp_, true);
		}
	}

	// 表示設定
	public void SetDisp(bool isDisp) {
		SetDisp(isDisp, false);
	}
	/// <summary>
	/// Pushes the flag to the body sprite and every existing part at once. Shadow and hit areas get
	/// it again on each Update.
	/// </summary>
	public void SetDisp(bool isDisp, bool isImmediately) {
		isDisp_ = isDisp;

		if (spr_ != null) {
			spr_.SetDisp(isDisp_, isImmediately);
		}

		if (face_ != null) {
			face_.SetDisp(isDisp_, isImmediately);
		}
		if (equip_ != null) {
			equip_.SetDisp(isDisp_, isImmediately);
		}
		if (shadow_ != null) {
			// The shadow is shown only when both the avatar flag and the shadow flag are on.
			shadow_.SetDisp(isDisp_ && isShadowDisp_, isImmediately);
		}
		if (atari_ != null) {
			atari_.SetDisp(isDisp_, isImmediately);
		}
		if (atariHead_ != null) {
			atariHead_.SetDisp(isDisp_, isImmediately);
		}
	}

	// 操作設定
	public void SetOperate(bool isOperate) {
		// Only hit areas receive the operate flag, and SetupAtariDisp reapplies it every frame.
		isOperate_ = isOperate;

		// パーツに伝達
		if (atari_ != null) {
			atari_.SetOperate(isOperate_);
		}
		if (atariHead_ != null) {
			atariHead_.SetOperate(isOperate_);
		}
	}

	// 影表示設定
	public void SetShadowDisp(bool isShadowDisp) {
		// Only stored here: the shadow's visibility changes at the next Update, unlike SetDisp,
		// which pushes at once.
		isShadowDisp_ = isShadowDisp;
	}
	public bool IsShadowDisp() {
		return isShadowDisp_;
	}

	// 装備２手持ちのアニメ入れ替え設定
	public void SetTwoHandedAnimSubst(bool isAnimSubst) {
		isTwoHandedAnimSubst_ = isAnimSubst;
	}
	public bool IsTwoHandedAnimSubst() {
		return isTwoHandedAnimSubst_;
	}

	// 位置設定
	public void SetPos(Vector3 pos) {
		pos_ = pos;
	}
	public Vector3 GetPos() {
		return pos_;
	}

	// 向き設定
	public void SetDir(Vector3 dir) {
		dir_ = dir;
	}
	public Vector3 GetDir() {
		return dir_;
	}

	// 大きさ設定
	public void SetScale(Vector3 scale) {
		// This is the root scale. Its X sign is flipped in SetupSpriteDisp when dir_.x > 0, and
		// the part offsets are divided by it without that flip.
		scale_ = scale;
	}
	public Vector3 GetScale() {
		return scale_;
	}

	// 頭部位置設定
	public void SetHeadPos(Vector3 headPos) {
		headPos_ = headPos;
	}
	public Vector3 GetHeadPos() {
		return headPos_;
	}

	// 胴体位置設定
	public void SetBodyPos(Vector3 bodyPos) {
		bodyPos_ = bodyPos;
	}
	public Vector3 GetBodyPos() {
		return bodyPos_;
	}

	// 顔オフセット設定
	public void SetFaceOffset(Vector3 faceOfs) {
		// Given in unscaled units: SetupFaceDisp divides by the avatar scale, so (10, 20) at scale
		// (2, 2) becomes (5, 10).
		faceOfs_ = faceOfs;
	}

	// 装備オフセット設定
	public void SetEquipmentOffset(Vector3 equipOfs) {
		equipOfs_ = equipOfs;
	}

	// 影オフセット設定
	public void SetShadowOffset(Vector3 shadowOfs) {
		shadowOfs_ = shadowOfs;
	}

	// 当たり判定オフセット設定
	public void SetAtariOffset(Vector3 atariOfs) {
		atariOfs_ = atariOfs;
	}

	// 体スケール取得
	public Vector2 GetBodyScale() {
		return bodyScale_;
	}

	// アニメ開始
	public void StartAnim(AnimType type, int intpTime = 0) {
		// 装備アニメ対応
		StartSpriteAnim(type, intpTime);
	}

	// アニメフレーム更新
	public void TickAnim(float frame, bool isWithoutIntp = false) {
		// 装備アニメ対応
		TickSpriteAnim(frame, isWithoutIntp);
	}

	// ループアニメか？
	public bool IsAnimLoop() {
		// 装備アニメ対応
		return IsSpriteAnimLoop();
	}

	// アニメ終了した？
	public bool IsAnimEnd() {
		// 装備アニメ対応
		return IsSpriteAnimEnd();
	}

	// スプライト参照
	public Sprite GetSprite() {
		return spr_;
	}

	// ゲームオブジェクト参照
	public GameObject GetGameObject() {
		return rootGameObject_;
	}

	// 顔参照
	public AvatarFacePrefab GetFace() {
		return face_;
	}

	// 装備参照
	public AvatarEquipmentPrefab GetEquipment() {
		return equip_;
	}

	// 影参照
	public AvatarShadow GetShadow() {
		return shadow_;
	}

	// アタリ参照
	public AvatarAtari GetAtari(AtariType atariType = AtariType.Body) {
		// Num gives null. Head stays null unless AddAtari was called with Battle.
		switch (atariType) {
		case AtariType.Body:
			return atari_;
		case AtariType.Head:
			return atariHead_;
		default:
			return null;
		}
	}

	// アタリ追加
	public void AddAtari(AvatarModel shareAvatar, AtariSetType atariSetType = AtariSetType.Normal) {
		// Replaces any existing hit areas and uses the layer given at construction.
		CreateAtari(shareAvatar, atariSetType, layer_);
	}
	public void DeleteAtari() {
		DestroyAtari();
	}

	// アニメ速度係数プロパティ
	public float animSpeedRatio { get { return animSpeedRatio_; } set { animSpeedRatio_ = value; } }



	// 初期化、終了
	private void Init(PlayerData player, AvatarModel shareAvatar, int layer) {
		layer_ = layer;

		// 変数初期化
		isDisp_             = true;
		isOperate_          = false;
		isShadowDisp_       = true;
		isTwoHanded_        = false;
		// Substitution starts on, so if the player already holds a two-handed weapon,
		// CreateEquipment below restarts Wait in its two-handed form.
		isTwoHandedAnimSubst_ = true;
		curAnimType_        = AnimType.Wait;

		// 顔データ生成
		CreateFaceData();

		// スプライト生成
		CreateSprite(shareAvatar, layer);

		// 顔生成
		// デバッグ設定配慮
		if (DebugConfigService.GetConfig().AvatarAtlas) {
			// Under the AvatarAtlas debug setting, every part shares this avatar's own body sprite
			// instead of shareAvatar.
			CreateFace(null, spr_);
		} else {
			CreateFace(shareAvatar, null);
		}

		// 装備生成
		// デバッグ設定配慮
		if (DebugConfigService.GetConfig().AvatarAtlas) {
			CreateEquipment(player, null, spr_);
		} else {
			CreateEquipment(player, shareAvatar, null);
		}

		// シャドウ生成
		// デバッグ設定配慮
		if (DebugConfigService.GetConfig().AvatarAtlas) {
			CreateShadow(null, spr_);
		} else {
			CreateShadow(shareAvatar, null);
		}

		// アタリ初期化
		atari_     = null;
		atariHead_ = null;

		// 顔データ反映
		if (face_ != null) {
			// Face data was generated before the face existed, so it is handed over only after the
			// face is built.
			face_.SetFaceData(GetFaceData());
		}

		// プロパティ初期化
		pos_           = Vector3.zero;
		dir_           = Vector3.zero;
		scale_         = Vector3.one;
		headPos_       = Vector3.zero;
		bodyPos_       = Vector3.zero;
		faceOfs_       = Vector3.zero;
		equipOfs_      = Vector3.zero;
		shadowOfs_     = Vector3.zero;
		atariOfs_      = Vector3.zero;
		// Reset after the parts are built. SetFaceData is the only place that derives this value
		// from face data.
		bodyScale_     = Vector2.one;
		bodyInvScaleBuf_ = Vector2.zero;
		sprHeadPrio_   = 0.0f;
	}
	private void Term() {
		// Face data is detached first. Every part built on spr_ is then destroyed before spr_
		// itself, and the root game object goes last.
		if (face_ != null) {
			face_.SetFaceData(null);
		}

		// パーツ破棄
		DestroyAtari();
		DestroyShadow();
		DestroyEquipment();
		DestroyFace();

		// スプライト破棄
		DestroySprite();
		
		// 顔データ破棄
		DestroyFaceData();

		// ゲームオブジェクト破棄
		if (rootGameObject_) {
			// Unity defers Object.Destroy until after the current update loop.
			UnityEngine.Object.Destroy(rootGameObject_);
			rootGameObject_ = null;
		}
	}



	// 更新


	// 表示更新
	private void SetupDisp() {
		// スプライト更新
		SetupSpriteDisp();

		// 顔更新
		SetupFaceDisp();

		// 装備更新
		SetupEquipmentDisp();

		// 影更新
		SetupShadowDisp();

		// アタリ更新
		SetupAtariDisp();
	}



	// 顔データ


	// 生成、破棄
	private void CreateFaceData() {
		faceData_ = new AFLFaceData();
		Debug.Assert(faceData_ != null);

		// 確定
		faceData_.FacelineType = UnityEngine.Random.Range(0, 6);
		faceData_.HairType     = UnityEngine.Random.Range(0, 32);
		faceData_.EyebrowType  = UnityEngine.Random.Range(0, 12);
		faceData_.EyeType      = UnityEngine.Random.Range(0, 20);
		faceData_.NoseType     = UnityEngine.Random.Range(0, 14);
		faceData_.MouthType    = UnityEngine.Random.Range(0, 20);

		// 色抽選
		faceData_.FacelineColor = UnityEngine.Random.Range(0, 8);
		faceData_.HairColor     = UnityEngine.Random.Range(0, 8);

		// 標準値
		faceData_.EyebrowX     = 5;
		faceData_.EyebrowY     = 5;
		faceData_.EyebrowRotate= 5;
		faceData_.EyebrowScale = 5;
		faceData_.EyeX         = 5;
		faceData_.EyeY         = 5;
		faceData_.EyeRotate    = 5;
		faceData_.EyeScale     = 5;
		faceData_.NoseY        = 5;
		faceData_.NoseScale    = 5;
		faceData_.MouthY       = 5;
		faceData_.MouthScale   = 5;
		// 63 is the neutral point of GetHeightScale and GetBuildScale and gives a body scale of
		// exactly 1.0.
		faceData_.BodyHeight   = 63;
		faceData_.BodyBuild    = 63;
	}
	private void DestroyFaceData() {
		if (faceData_ != null) {
			faceData_ = null;
		}
	}





	// スプライト


	// 生成、破棄
	private void CreateSprite(AvatarModel shareAvatar, int layer) {
		// With shareAvatar, its body sprite is cloned, so that avatar must already have one.
		// Otherwise the shared body texture is loaded and the Z intervals are set here.
		string path;

		// リソースパス
		// デバッグ設定配慮
		if (DebugConfigService.GetConfig().AvatarAtlas) {
			path = "avatar_prefabs/";
		} else {
			path = "avatar/body/";
		}

		// スプライト生成
		if (shareAvatar != null) {
			// 共有

			spr_ = shareAvatar.GetSprite().Clone();
			Debug.Assert(spr_ != null);
		} else {
			// 新規

			spr_ = new Sprite(layer);
			Debug.Assert(spr_ != null);

			// 共有テクスチャロード
			spr_.LoadShare(path + "body_01.uss", null, path + "Avatar");

			// プライオリティ設定
			spr_.SetPosZIntervalPerIndex(INTV_PER_IDX);			// パーツ種類
			spr_.SetPosZIntervalPerPriority(INTV_PER_PRIO);		// プライオリティ
		}

		// とりあえず何かアニメ再生／停止させる
		// するとフレームが作られる、しないと作られなくて問題を後から知る（アニメ連動プレハブのNodeが拾えなかったりで）
		spr_.SetAnimNo(0);
		spr_.Update();

		// ゲームオブジェクト取得
		rootGameObject_ = new GameObject("Avatar:");
		// The sprite's "root" is moved under a new "Avatar:" object, which receives position,
		// direction flip and scale every frame. If "root" is missing, nothing is parented and the
		// layer is not set.
		GameObject rootObj = spr_.FindGameObject("root");
		if (rootGameObject_ && rootObj) {
			// 階層化
			rootObj.transform.parent = rootGameObject_.transform;

			// レイヤー設定
			rootGameObject_.layer = layer;
		}
	}
	private void DestroySprite() {
		if (spr_ != null) {
			spr_.PreDestroy();
			spr_ = null;
		}
	}



	// 表示更新
	private void SetupSpriteDisp() {
		// Runs every Update. The animation advances by fps_ × animSpeedRatio_ × deltaTime frames,
		// for example 60 × 1.0 × 1/30 s = 2 frames, on top of any TickAnim calls. Transform values
		// are written only when they changed.
		if (spr_ == null) {
			return;
		}

		// 表示設定
		spr_.SetDisp(isDisp_);

		// スケール
		spr_.SetScale(new Vector3(bodyScale_.x, bodyScale_.y, 1.0f));

		// 肌色
		if (face_ != null) {
			spr_.SetVertexColor(face_.GetFacelineColor());
		}

		// アニメ更新
		spr_.TickAnim((fps_ * animSpeedRatio_) * Time.deltaTime, false);

		// スプライト更新
		spr_.Update();

		// ゲームオブジェクト更新
		if (rootGameObject_.transform.localPosition != pos_) {
			rootGameObject_.transform.localPosition = pos_;
		}

		// 向きによってＸを反転
		Vector3 scale = scale_;
		// dir_.x > 0 mirrors the avatar, so scale (1, 1, 1) becomes (-1, 1, 1). Zero or negative X
		// keeps the scale as it is.
		if (dir_.x > 0.0f) {
			scale.x *= -1.0f;
		}
		if (rootGameObject_.transform.localScale != scale) {
			rootGameObject_.transform.localScale = scale;
		}

		// パーツスケール設定
		Vector2 bodyInvScale = new Vector2(1.0f / bodyScale_.x, 1.0f / bodyScale_.y);
		if (bodyInvScale != bodyInvScaleBuf_) {
			if (face_ != null) {
				face_.SetScaleRatio(new Vector3(bodyInvScale.x, bodyInvScale.y, 1.0f));
			}
			if (shadow_ != null) {
				shadow_.SetScaleRatio(new Vector3(SHADOW_SCALE_RATIO_X, SHADOW_SCALE_RATIO_Y * bodyInvScale.y, 1.0f));
			}
			bodyInvScaleBuf_ = bodyInvScale;
		}

		// スプライトの頭部描画プライオリティリセット
		sprHeadPrio_ = 0.0f;
	}



	// アニメ


	// アニメ開始
	private void StartSpriteAnim(AnimType type, int intpTime) {
		// curAnimType_ is recorded so SetupTwoHandedProperty can restart the same animation when
		// the two-handed state changes.
		if (spr_ == null) {
			return;
		}

		// モデルアニメ情報検索
		PlayerDataHelper.ModelAnimInfo modelAnimInfo = PlayerDataHelper.SearchModelAnimInfoByAnimType(type);

		// アニメ名設定
		spr_.SetAnimNo((isTwoHanded_ && isTwoHandedAnimSubst_) ? modelAnimInfo.twoHandedAnimName : modelAnimInfo.animName, intpTime);
		
		// アニメループフラグ設定
		spr_.SetAnimLoop(modelAnimInfo.isLoop);
		
		// アニメをリスタート
		spr_.RestartAnim();

		// アニメ再生中タイプ更新
		curAnimType_ = type;
	}

	// アニメフレーム更新
	private void TickSpriteAnim(float frame, bool isWithoutIntp) {
		if (spr_ == null) {
			return;
		}

		// アニメフレーム更新
		spr_.TickAnim(frame, isWithoutIntp);
	}

	// ループアニメか？
	private bool IsSpriteAnimLoop() {
		if (spr_ == null) {
			return false;
		}

		// アニメループフラグ取得
		return spr_.IsAnimLoop();
	}

	// アニメ終了した？
	private bool IsSpriteAnimEnd() {
		if (spr_ == null) {
			return false;
		}

		// アニメ終了フラグ取得
		return spr_.IsAnimEnd();
	}



	// 顔パーツ


	// 生成、破棄
	private void CreateFace(AvatarModel shareAvatar, Sprite shareSpr) {
		// The face is built on this avatar's body sprite and, when sharing, reuses the other
		// avatar's face. shareSpr is passed through for the AvatarAtlas case.
		face_ = new AvatarFacePrefab(spr_, null, (shareAvatar != null) ? shareAvatar.face_ : null, shareSpr);
		Debug.Assert(face_ != null);
	}
	private void DestroyFace() {
		if (face_ != null) {
			face_.PreDestroy();
			face_ = null;
		}
	}



	// 表示更新
	private void SetupFaceDisp() {
		if (face_ != null) {
			Vector3 scale = GetScale();
			// The Z offset uses sprHeadPrio_, which SetupSpriteDisp resets to 0 earlier in the
			// same SetupDisp whenever the body sprite exists.
			face_.SetDispOffset(new Vector3(faceOfs_.x / scale.x, faceOfs_.y / scale.y, INTV_PER_PRIO * sprHeadPrio_));
		}
	}



	// 装備パーツ


	// 生成、破棄
	private void CreateEquipment(PlayerData player, AvatarModel shareAvatar, Sprite shareSpr) {
		// Sharing is tried in this order: another avatar's equipment, then an explicit sprite,
		// otherwise a standalone part. Afterwards the two-handed flag is refreshed from the
		// player's hands.
		if (shareAvatar != null) {
			// 共有指定

			equip_ = new AvatarEquipmentPrefab(player, spr_, shareAvatar.equip_);
		} else {
			if (shareSpr != null) {
				// 外部用共有スプライト

				equip_ = new AvatarEquipmentPrefab(player, spr_, shareSpr);
			} else {
				// 通常

				equip_ = new AvatarEquipmentPrefab(player, spr_);
			}
		}
		Debug.Assert(equip_ != null);

		// ２手持ち設定
		SetupTwoHandedProperty(player);
	}
	private void DestroyEquipment() {
		if (equip_ != null) {
			equip_.PreDestroy();
			equip_ = null;
		}
	}



	// 表示更新
	private void SetupEquipmentDisp() {
		if (equip_ != null) {
			Vector3 scale = GetScale();
			equip_.SetDispOffset(new Vector3(equipOfs_.x / scale.x, equipOfs_.y / scale.y, 0.0f));
			// The weapon base is the raw avatar position, not divided by scale like the offset
			// above.
			equip_.SetWeaponBasePos(pos_);
		}
	}



	// アタリ以外のプロパティ関連


	// ２手持ち設定
	private void SetupTwoHandedProperty(PlayerData player) {
		// A null player counts as not two-handed, and a two-handed item in either hand sets the
		// flag. When the flag flips and substitution is on, the current animation restarts, so
		// equipping a two-handed weapon during Run restarts Run in its two-handed form.
		bool prevFlag = isTwoHanded_;
		bool newFlag  = false;

		if (player != null) {
			// 装備取得
			EquipmentData lhEquip = player.GetEquip(PlayerEquipSlot.LeftHand);		// 左手
			EquipmentData rhEquip = player.GetEquip(PlayerEquipSlot.RightHand);		// 右手

			// どちらかの手に２手持ちの武器があった
			if (lhEquip != null && lhEquip.TwoHanded) {
				newFlag = true;
			}
			if (rhEquip != null && rhEquip.TwoHanded) {
				newFlag = true;
			}
		}

		isTwoHanded_ = newFlag;

		// 変化時に再生中アニメを切り替え
		if (isTwoHandedAnimSubst_ && newFlag != prevFlag) {
			StartAnim(curAnimType_);
		}
	}



	// 影


	// 生成、破棄
	private void CreateShadow(AvatarModel shareAvatar, Sprite shareSpr) {
		if (shareAvatar != null) {
			// 共有指定

			shadow_ = new AvatarShadow(spr_, shareAvatar.shadow_);
		} else {
			if (shareSpr != null) {
				// 外部用共有スプライト

				shadow_ = new AvatarShadow(spr_, shareSpr);
			} else {
				// 通常

				shadow_ = new AvatarShadow(spr_);
			}
		}
		// This default ratio has no body-height correction. SetupSpriteDisp replaces it on its
		// first run because the cached inverse scale starts at zero.
		Debug.Assert(shadow_ != null);

		// スケール比率設定
		shadow_.SetScaleRatio(new Vector3(SHADOW_SCALE_RATIO_X, SHADOW_SCALE_RATIO_Y, 1.0f));
	}
	private void DestroyShadow() {
		if (shadow_ != null) {
			shadow_.PreDestroy();
			shadow_ = null;
		}
	}



	// 表示更新
	private void SetupShadowDisp() {
		if (shadow_ != null) {
			Vector3 scale = GetScale();
			shadow_.SetDisp(isDisp_ && isShadowDisp_);
			// The Z offset is -0.002 × -10 = 0.02, opposite in sign to the -0.02 used for hit
			// areas.
			shadow_.SetDispOffset(new Vector3(shadowOfs_.x / scale.x, shadowOfs_.y / scale.y, INTV_PER_PRIO * SHADOW_PRIO));
		}
	}



	// アタリ


	// 生成、破棄
	private void CreateAtari(AvatarModel shareAvatar, AtariSetType atariSetType, int layer) {
		// Earlier hit areas are removed first, so repeated AddAtari calls never leave two sets
		// behind.
		DestroyAtari();

		// 種類1：基本の当たり判定
		atari_ = new AvatarAtari(spr_, (shareAvatar != null) ? shareAvatar.GetAtari(AtariType.Body) : null, layer);
		Debug.Assert(atari_ != null);

		// 種類2：バトル用
		if (atariSetType == AtariSetType.Battle) {
			atariHead_ = new AvatarAtari(spr_, (shareAvatar != null) ? shareAvatar.GetAtari(AtariType.Body) : null, layer);
			Debug.Assert(atariHead_ != null);
			
		}

		// 大きさ設定
		switch (atariSetType) {
			case AtariSetType.Normal:
			case AtariSetType.Battle:
				// Both set types give the body hit area the same position and size. The head hit
				// area receives neither here.
				atari_.SetPos(new Vector3(0, 144, 0));
				atari_.SetSize(new Vector2(128, 288));
				break;
		}
	}
	private void DestroyAtari() {
		// Head goes before body, each only if present, so this does nothing when no hit areas
		// exist.
		if (atariHead_ != null) {
			atariHead_.PreDestroy();
			atariHead_ = null;
		}
		if (atari_ != null) {
			atari_.PreDestroy();
			atari_ = null;
		}
	}



	// 表示更新
	private void SetupAtariDisp() {
		// Flags and offsets are pushed again every frame, so values set directly on the hit areas
		// are overwritten at the next Update.
		Vector3 scale = GetScale();

		if (atari_ != null) {
			atari_.SetDisp(isDisp_);
			atari_.SetOperate(isOperate_);
			atari_.SetDispOffset(new Vector3(atariOfs_.x / scale.x, atariOfs_.y / scale.y, INTV_PER_PRIO * ATARI_PRIO));
		}
		if (atariHead_ != null) {
			atariHead_.SetDisp(isDisp_);
			atariHead_.SetOperate(isOperate_);
			atariHead_.SetDispOffset(new Vector3(atariOfs_.x / scale.x, atariOfs_.y / scale.y, INTV_PER_PRIO * ATARI_PRIO));
		}
	}



	// 高さスケール取得
	private float GetHeightScale() {
		// 63 maps to 1.0 and each step adds 0.6/127, so 127 gives about 1.302 and 0 gives about
		// 0.702.
		return 1.0f + g_heightScaleRange * ((float)faceData_.BodyHeight - 63.0f) / 127.0f;
	}

	// 体格スケール取得
	private float GetBuildScale() {
		// Same mapping with a range of 0.4: 127 gives about 1.202 and 0 gives about 0.802.
		return 1.0f + g_buildScaleRange * ((float)faceData_.BodyBuild - 63.0f) / 127.0f;
	}
}
}
