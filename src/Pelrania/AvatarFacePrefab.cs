/*
 * Owns one sprite per slot and attaches each to the parent's head node. Slots 0 to 8 follow
 * PARTS_TYPE order, and the accessory slots come after them. SetFaceData maps the stored part
 * numbers to names and reloads only the slots whose name changed. Update then places, turns,
 * scales and tints each loaded sprite from the same face data and from the offset, scale ratio and
 * alpha set by the caller. A shared face lends materials to slots showing the same part, and
 * PreDestroy releases every slot.
 */
using UnityEngine;

using solritor;

using Sprite = solritor.Sprite;
using Debug = solritor.Debug;

namespace Pelrania {
// アバター顔
// One sprite per face part (avatar/face/<net name>.uss), built from AFLFaceData and laid out on
// the parent's head node. The sliders (0..10, middle 5) move, turn and scale the parts.
public class AvatarFacePrefab {

	// スロット（パーツ種別＋アクセサリー）
	private const int SLOT_ACCE = (int)AvatarFaceParts.PARTS_TYPE.ACCESSORY;
	/// <summary>
	/// Nine fixed slots plus Accessory_Max accessory slots. Each slot i below SLOT_ACCE holds
	/// PARTS_TYPE i.
	/// </summary>
	private const int SLOT_NUM = SLOT_ACCE + (int)AFLDef.Accessory_Max;

	// 配置（頭ノード基準のピクセル数）
	private const float HEAD_OFS_Y = 232.0f;		// 頭ノードが無い時の頭位置
	private const float EYEBROW_X = 22.0f, EYEBROW_Y = 26.0f;
	private const float EYE_X = 20.0f, EYE_Y = 8.0f;
	private const float NOSE_Y = -8.0f, MOUTH_Y = -26.0f;
	private const float STEP_POS = 2.0f;			// スライダー１段の移動量
	private const float STEP_ROT = 4.0f;			// スライダー１段の回転量（度）
	private const float STEP_SCALE = 0.06f;			// スライダー１段の拡縮率
	/// <summary>
	/// Multiplied by a slot's priority, so hair front (priority 9) gets z -0.0045 and hair back
	/// (priority 0) stays at dispOfs_.z.
	/// </summary>
	private const float INTV_PER_SLOT = -0.0005f;	// 奥行

	// 奥行順（大きいほど手前）
	private static readonly float[] g_slotPrio = { 1, 9, 0, 4, 4, 3, 3, 5, 5 };

	// 変数
	private Sprite[] sprs_ = new Sprite[SLOT_NUM];
	private string[] names_ = new string[SLOT_NUM];
	private GameObject parentObj_;
	private AvatarFacePrefab shareFace_;
	private AFLFaceData faceData_;
	private bool isDisp_;
	private Vector3 dispOfs_;
	private Vector3 headOfs_;
	private Vector3 scaleRatio_;
	private float alpha_;
	private int layer_;


	// メソッド

	// コンストラクタ
	public AvatarFacePrefab(Sprite parentSpr, GameObject parentObj, AvatarFacePrefab shareFace, Sprite shareSpr) {
		Init(parentSpr, parentObj, shareFace, shareSpr);
	}

	// 破棄前処理
	public void PreDestroy() {
		for (int i = 0; i < SLOT_NUM; ++i) {
			// Emptying a slot destroys its sprite and stores an empty name, so a later SetFaceData
			// reloads everything.
			SetSlot(i, string.Empty);
		}
		faceData_ = null;
	}

	// 更新
	public void Update() {
		SetupDisp();
	}

	// 顔データ設定（パーツが変わったスロットだけ読み直す）
	public void SetFaceData(AFLFaceData faceData) {
		faceData_ = faceData;
		// With null data the current sprites stay loaded, but SetupDisp skips them until data is
		// set again.
		if (faceData == null) {
			return;
		}
		// Both sides of a pair and both hair layers read the same type field.
		SetSlot(0, AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.FACELINE, faceData.FacelineType));
		SetSlot(1, AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.HAIR_F, faceData.HairType));
		SetSlot(2, AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.HAIR_B, faceData.HairType));
		SetSlot(3, AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.EYEBROW_L, faceData.EyebrowType));
		SetSlot(4, AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.EYEBROW_R, faceData.EyebrowType));
		SetSlot(5, AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.EYE_L, faceData.EyeType));
		SetSlot(6, AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.EYE_R, faceData.EyeType));
		SetSlot(7, AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.NOSE, faceData.NoseType));
		SetSlot(8, AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.MOUTH, faceData.MouthType));
		for (int i = 0; i < (int)AFLDef.Accessory_Max; ++i) {
			// Slots beyond the list's count are emptied, so dropping an accessory from the list
			// removes its sprite.
			SetSlot(SLOT_ACCE + i, (i < faceData.AccessoryTypes.Count) ? AvatarFaceParts.GetNetNameByPartsNo(AvatarFaceParts.PARTS_TYPE.ACCESSORY, faceData.AccessoryTypes[i]) : string.Empty);
		}
	}

	// 肌色取得（体の頂点カラーにも使われる）
	public Color GetFacelineColor() {
		if (faceData_ == null) {
			return Color.white;
		}
		// An out-of-range colour is clamped, so 12 uses the last entry.
		return AvatarFaceParts.g_facelineColors[Mathf.Clamp(faceData_.FacelineColor, 0, AvatarFaceParts.g_facelineColors.Length - 1)];
	}

	// 表示設定
	public void SetDisp(bool isDisp) {
		SetDisp(isDisp, false);
	}
	public void SetDisp(bool isDisp, bool isImmediately) {
		isDisp_ = isDisp;
		foreach (Sprite spr in sprs_) {
			if (spr != null) {
				spr.SetDisp(isDisp_, isImmediately);
			}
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

	// アルファ設定
	public void SetAlpha(float alpha) {
		alpha_ = alpha;
	}



	// 初期化
	private void Init(Sprite parentSpr, GameObject parentObj, AvatarFacePrefab shareFace, Sprite shareSpr) {
		isDisp_     = true;
		dispOfs_    = Vector3.zero;
		headOfs_    = Vector3.zero;
		scaleRatio_ = Vector3.one;
		alpha_      = 1.0f;
		shareFace_  = shareFace;

		// 親情報補完：頭ノード、無ければスプライトのルート（その場合は頭の高さへずらす）
		if (parentObj == null && parentSpr != null) {
			// A parent object passed in is kept as it is. If there is neither a parent object nor
			// a parent sprite, parentObj_ is null and the part sprites are left unparented.
			parentObj = parentSpr.FindGameObject("head");
			if (parentObj == null) {
				parentObj = parentSpr.FindGameObject("root");
				headOfs_.y = HEAD_OFS_Y;
			}
		}
		parentObj_ = parentObj;
		// New sprites take this layer, or layer 0 when there is no parent.
		layer_ = (parentObj != null) ? parentObj.layer : 0;
	}

	// スロットのパーツを差し替える（空文字で破棄）
	private void SetSlot(int slot, string name) {
		// An unchanged name returns early, so repeated SetFaceData calls reload nothing.
		if (names_[slot] == name) {
			return;
		}
		// The old sprite is released before a new one is loaded. An empty name stops after this
		// and leaves the slot empty.
		if (sprs_[slot] != null) {
			sprs_[slot].PreDestroy();
			sprs_[slot] = null;
		}
		names_[slot] = name;
		if (string.IsNullOrEmpty(name)) {
			return;
		}

		// デバッグ設定配慮
		string path = DebugConfigService.GetConfig().AvatarAtlas ? "avatar_prefabs/" : "avatar/face/";
		// Materials are borrowed only from a shared face showing the same part, so the cell
		// layouts always match.
		Sprite share = (shareFace_ != null && shareFace_.names_[slot] == name) ? shareFace_.sprs_[slot] : null;
		Sprite spr = new Sprite(layer_);
		Debug.Assert(spr != null);
		spr.LoadShare(path + name + ".uss", share);
		GameObject rootObj = spr.FindGameObject("root");
		if (rootObj != null) {
			rootObj.name = "root_face";
			if (parentObj_ != null) {
				rootObj.transform.parent = parentObj_.transform;
			}
		}
		spr.SetEvalAttributeFlags(Sprite.AttrFlag.None);
		spr.SetDisp(isDisp_, true);
		sprs_[slot] = spr;
	}

	// 表示更新
	private void SetupDisp() {
		AFLFaceData d = faceData_;
		for (int i = 0; i < SLOT_NUM; ++i) {
			Sprite spr = sprs_[i];
			if (spr == null || d == null) {
				continue;
			}
			// 左右のパーツは右側を反転して対称に置く
			float side = (i == 4 || i == 6) ? -1.0f : 1.0f;
			Vector2 pos = Vector2.zero;
			float rot = 0.0f;
			float scale = 1.0f;
			Color color = Color.white;
			// Accessories keep position zero, no turn, scale 1 and white.
			switch (i) {
			case 0: color = GetFacelineColor(); break;
			case 1:
			case 2: color = AvatarFaceParts.g_hairColors[Mathf.Clamp(d.HairColor, 0, AvatarFaceParts.g_hairColors.Length - 1)]; break;
			case 3:
			case 4:
				// Example: EyebrowX 7 puts the left brow at x 26 and the right at -26.
				// EyebrowRotate 3 turns them -8 and +8 degrees, and EyebrowScale 8 gives a scale
				// of 1.18.
				pos = new Vector2(side * (EYEBROW_X + (d.EyebrowX - 5) * STEP_POS), EYEBROW_Y + (d.EyebrowY - 5) * STEP_POS);
				rot = side * (d.EyebrowRotate - 5) * STEP_ROT;
				scale = 1.0f + (d.EyebrowScale - 5) * STEP_SCALE;
				break;
			case 5:
			case 6:
				pos = new Vector2(side * (EYE_X + (d.EyeX - 5) * STEP_POS), EYE_Y + (d.EyeY - 5) * STEP_POS);
				rot = side * (d.EyeRotate - 5) * STEP_ROT;
				scale = 1.0f + (d.EyeScale - 5) * STEP_SCALE;
				break;
			case 7:
				pos = new Vector2(0.0f, NOSE_Y + (d.NoseY - 5) * STEP_POS);
				scale = 1.0f + (d.NoseScale - 5) * STEP_SCALE;
				break;
			case 8:
				pos = new Vector2(0.0f, MOUTH_Y + (d.MouthY - 5) * STEP_POS);
				scale = 1.0f + (d.MouthScale - 5) * STEP_SCALE;
				break;
			}
			// Accessories sit between nose and mouth (priority 5) and hair front (priority 9). For
			// example, accessory 1 gets 6.1.
			float prio = (i < SLOT_ACCE) ? g_slotPrio[i] : 6 + (i - SLOT_ACCE) * 0.1f;
			spr.SetDisp(isDisp_);
			// Only the part's own offset is multiplied by scaleRatio_, not the head offset or
			// dispOfs_. With no head node, EyeY 5 and a ratio of 1, the eyes sit at y 240 plus
			// dispOfs_.y.
			spr.SetPos(new Vector3(dispOfs_.x + headOfs_.x + pos.x * scaleRatio_.x, dispOfs_.y + headOfs_.y + pos.y * scaleRatio_.y, dispOfs_.z + INTV_PER_SLOT * prio));
			spr.SetRot(new Vector3(0.0f, 0.0f, rot));
			// The negative x scale on slots 4 and 6 mirrors the shared art for the right side.
			spr.SetScale(new Vector3(side * scale * scaleRatio_.x, scale * scaleRatio_.y, 1.0f));
			spr.SetVertexColor(color);
			spr.SetVertexAlpha(alpha_);
			spr.Update();
		}
	}
}
}
