/*
 * Owns a drop-shadow sprite that is loaded from a shared shadow texture and attached under a
 * parent game object, either passed in directly or found as the given sprite's "root". The setters
 * only store display state. Update then pushes visibility, offset, scale and a quarter-strength
 * alpha to the sprite, so most changes appear only after the next Update. PreDestroy releases the
 * sprite, and after that Update and SetDisp leave it alone.
 */
using UnityEngine;

using solritor;

using Sprite = solritor.Sprite;
using Debug = solritor.Debug;

// アバター影
public class AvatarShadow {

	// 変数

	// スプライト
	private Sprite spr_ = null;

	// 表示フラグ
	private bool isDisp_;

	// 表示位置オフセット
	private Vector3 dispOfs_;

	// スケール比率
	private Vector3 scaleRatio_;

	// アルファ
	private float alpha_;



	// メソッド

	// コンストラクタ
	public AvatarShadow(Sprite parentSpr) {
		Init(parentSpr, null, null, null);
	}
	public AvatarShadow(Sprite parentSpr, AvatarShadow shareShadow) {
		Init(parentSpr, null, shareShadow, null);
	}
	public AvatarShadow(Sprite parentSpr, Sprite shareSpr) {
		Init(parentSpr, null, null, shareSpr);
	}

	public AvatarShadow(GameObject parentObj) {
		Init(null, parentObj, null, null);
	}
	public AvatarShadow(GameObject parentObj, AvatarShadow shareShadow) {
		Init(null, parentObj, shareShadow, null);
	}
	public AvatarShadow(GameObject parentObj, Sprite shareSpr) {
		Init(null, parentObj, null, shareSpr);
	}

	// 破棄前処理
	public void PreDestroy() {
		Term();
	}

	// 更新
	public void Update() {
		// 表示更新
		SetupDisp();
	}

	// 表示設定
	public void SetDisp(bool isDisp) {
		SetDisp(isDisp, false);
	}
	/// <summary>
	/// Stores the flag for the following Updates and also pushes it to the sprite at once, passing
	/// isImmediately through.
	/// </summary>
	public void SetDisp(bool isDisp, bool isImmediately) {
		isDisp_ = isDisp;

		if (spr_ != null) {
			spr_.SetDisp(isDisp, isImmediately);
		}
	}

	// 表示位置オフセット設定
	public void SetDispOffset(Vector3 dispOfs) {
		dispOfs_ = dispOfs;
	}

	// スケール比率設定
	public void SetScaleRatio(Vector3 scaleRatio) {
		scaleRatio_ = scaleRatio;
	}
	public Vector3 GetScaleRatio() {
		return scaleRatio_;
	}

	// アルファ設定
	public void SetAlpha(float alpha) {
		alpha_ = alpha;
	}
	public float GetAlpha() {
		return alpha_;
	}



	// 初期化、終了
	private void Init(Sprite parentSpr, GameObject parentObj, AvatarShadow shareShadow, Sprite shareSpr) {
		// 変数初期化
		isDisp_        = true;
		dispOfs_       = Vector3.zero;
		scaleRatio_    = Vector3.one;
		alpha_         = 1.0f;

		// 親情報補完
		if (parentObj == null && parentSpr != null) {
			// A sprite parent given without an object falls back to its "root" game object, which
			// then supplies both the layer and the attach point.
			parentObj = parentSpr.FindGameObject("root");
		}

		// スプライト生成
		CreateSprite(parentSpr, parentObj, shareShadow, shareSpr);
	}
	private void Term() {
		// スプライト破棄
		DestroySprite();
	}



	// 更新


	// 表示更新
	private void SetupDisp() {
		// スプライト更新
		SetupSpriteDisp();
	}



	// スプライト


	// 生成、破棄
	private void CreateSprite(Sprite parentSpr, GameObject parentObj, AvatarShadow shareShadow, Sprite shareSpr) {
		// Layer stays 0 when no parent object could be found, and in that case the shadow root is
		// left unparented.
		int layer = 0;
		if (parentObj != null) {
			layer = parentObj.layer;
		}

		// リソースパス
		string path;
		// デバッグ設定配慮
		if (DebugConfigService.GetConfig().AvatarAtlas) {
			path = "avatar_prefabs/";
		} else {
			path = "avatar/shadow/";
		}

		spr_ = new Sprite(layer);
		Debug.Assert(spr_ != null);

		// テクスチャロード
		spr_.LoadShare(path + "shadow_01.uss", null, path + "shadow");

		// ゲームオブジェクト取得
		GameObject rootObj = spr_.FindGameObject("root");
		// The renamed root is hung under the parent's transform, so the shadow moves with the
		// parent object.
		if (rootObj != null) {
			// ゲームオブジェクト名
			rootObj.name = "root_shadow";

			// 階層化
			if (parentObj != null) {
				rootObj.transform.parent = parentObj.transform;
			}
		}

		// 評価属性をクリア
		spr_.SetEvalAttributeFlags(Sprite.AttrFlag.None);
	}
	private void DestroySprite() {
		if (spr_ != null) {
			spr_.PreDestroy();
			spr_ = null;
		}
	}



	// 表示更新
	private void SetupSpriteDisp() {
		// The setters have already stored their values, and this replays all of them onto the
		// sprite on every Update. Alpha is scaled by 0.25, so the default alpha_ of 1.0 draws at
		// 0.25 and an alpha_ of 0.5 draws at 0.125.
		if (spr_ == null) {
			return;
		}

		// 表示設定
		spr_.SetDisp(isDisp_);

		// 表示位置
		spr_.SetPos(dispOfs_);

		// スケール
		spr_.SetScale(new Vector3(scaleRatio_.x, scaleRatio_.y, 1.0f));

		// アルファ
		spr_.SetVertexAlpha(0.25f * alpha_);

		// 更新
		spr_.Update();
	}
}
