using UnityEngine;

using solritor;

using Sprite = solritor.Sprite;
using Debug = solritor.Debug;

namespace Pelrania {
// 付き人モデル
// One sprite plus an optional tap area; the sibling of AvatarModel and EnemyModel. The sprite's
// "root" object carries the position, so controllers and tips attach to it.
public class AttendantModel {

	// アニメ種別
	public enum AnimType {
		Wait,			// 立ち
		Run,			// 走り
	}

	// Sprite sheet used when no id is given. No caller names one, so the path is this class's
	// own choice.
	private const string RES_DIR     = "attendant/";
	private const string DEFAULT_ID  = "attendant_01";

	// 奥行補正係数 (as AvatarModel)
	private const float INTV_PER_PRIO = -0.002f;
	private const float ATARI_PRIO    = 10.0f;

	private Sprite spr_ = null;
	private AvatarAtari atari_ = null;

	private bool isDisp_ = true;
	private bool isOperate_ = false;
	private float fps_ = 60.0f;

	private Vector3 pos_ = Vector3.zero;
	private Vector3 dir_ = Vector3.zero;
	private Vector3 scale_ = Vector3.one;

	private int layer_ = 0;

	// コンストラクタ
	public AttendantModel(string id, AttendantModel shareAttendant, int layer = 0) {
		layer_ = layer;

		spr_ = new Sprite(layer);
		Debug.Assert(spr_ != null);
		spr_.LoadShare(RES_DIR + (string.IsNullOrEmpty(id) ? DEFAULT_ID : id) + ".uss", (shareAttendant != null) ? shareAttendant.spr_ : null);
		spr_.SetAnimNo(0);
		spr_.Update();

		GameObject rootObj = spr_.FindGameObject("root");
		if (rootObj) {
			rootObj.layer = layer;
		}
	}

	// 破棄前処理
	public void PreDestroy() {
		DestroyAtari();
		if (spr_ != null) {
			spr_.PreDestroy();
			spr_ = null;
		}
	}

	// 更新
	public void Update() {
		if (spr_ != null) {
			spr_.SetDisp(isDisp_);
			spr_.SetPos(pos_);
			spr_.SetScale(scale_);
			// The sheet faces left; a rightward direction mirrors it, as AvatarModel does.
			spr_.SetFlipH(dir_.x > 0.0f);
			spr_.TickAnim(fps_ * Time.deltaTime, false);
			spr_.Update();
		}

		if (atari_ != null) {
			atari_.SetDisp(isDisp_);
			atari_.SetOperate(isOperate_);
			atari_.SetDispOffset(new Vector3(0.0f, 0.0f, INTV_PER_PRIO * ATARI_PRIO));
			atari_.Update();
		}
	}

	// アニメ開始
	public void StartAnim(AnimType type) {
		if (spr_ == null) {
			return;
		}

		AttendantDataHelper.ModelAnimInfo info = AttendantDataHelper.SearchModelAnimInfoByAnimType(type);
		spr_.SetAnimNo(info.animName);
		spr_.SetAnimLoop(info.isLoop);
		spr_.RestartAnim();

	}

	// スプライト参照
	public Sprite GetSprite() {
		return spr_;
	}

	// 位置・向き・大きさ
	public void SetPos(Vector3 pos) {
		pos_ = pos;
	}
	public Vector3 GetPos() {
		return pos_;
	}

	public void SetDir(Vector3 dir) {
		dir_ = dir;
	}

	public void SetScale(Vector3 scale) {
		scale_ = scale;
	}

	// 表示設定
	public void SetDisp(bool isDisp) {
		SetDisp(isDisp, false);
	}
	public void SetDisp(bool isDisp, bool isImmediately) {
		isDisp_ = isDisp;

		if (spr_ != null) {
			spr_.SetDisp(isDisp_, isImmediately);
		}
		if (atari_ != null) {
			atari_.SetDisp(isDisp_, isImmediately);
		}
	}

	// 操作設定
	public void SetOperate(bool isOperate) {
		isOperate_ = isOperate;

		if (atari_ != null) {
			atari_.SetOperate(isOperate_);
		}
	}

	// アタリ
	// The area has AvatarModel's body size, in sprite units before scaling.
	public void AddAtari(AttendantModel shareAttendant = null) {
		DestroyAtari();

		atari_ = new AvatarAtari(spr_, (shareAttendant != null) ? shareAttendant.atari_ : null, layer_);
		atari_.SetPos(new Vector3(0, 144, 0));
		atari_.SetSize(new Vector2(128, 288));
	}

	public AvatarAtari GetAtari() {
		return atari_;
	}

	private void DestroyAtari() {
		if (atari_ != null) {
			atari_.PreDestroy();
			atari_ = null;
		}
	}
}
}
