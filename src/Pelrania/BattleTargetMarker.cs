/*
 * Draws a battle target marker as one sprite that the constructor loads hidden, with zero position
 * and rotation and unit scale. SetPos, SetRot and SetScale only store values, and Update pushes
 * them into the sprite each call, replacing Z with a fixed depth and advancing the animation by
 * one step. SetDisp differs in that it reaches the sprite at once, with an optional immediate
 * switch. PreDestroy releases the sprite, after which every method that touches it does nothing
 * because each checks for null first.
 */
using UnityEngine;
using solritor;

namespace Pelrania {
/*****************************************************************
 * @brief  対象マーカークラス.
 *****************************************************************/
public class BattleTargetMarker : BattlePartsBase {
#region PUBLIC_ENUM
    public enum AnimType {
        Left  = 0,  // 左側.
        Right,      // 右側.
        Num,
    }
#endregion
#region PUBLIC_METHOD
    /// コンストラクタ.
    public BattleTargetMarker() {
        Init();
    }

    /// 事前破棄.
    public void PreDestroy() {
        Term();
    }

    /// 更新.
    public void Update() {
        SetupDisp();
    }

    /// UI操作開始終了設定.
    public void SetUIEnable(bool isUIEnable) {
    }

    /// 表示設定.
    public override void SetDisp(bool  isDisp){
        SetDisp(isDisp, false);
    }

    /// 表示設定.
    public override void SetDisp(
            bool  isDisp,
            bool  isImmediately) {
        isDisp_ = isDisp;
        if (spr_ != null) {
            // Forwarding here lets the immediate flag take effect now; Update later re-applies
            // isDisp_ without it.
            spr_.SetDisp(isDisp_, isImmediately);
        }
    }

    /// 座標設定.
    public void SetPos(Vector3 pos) {
        pos_ = pos;
    }

    /// 回転設定.
    public void SetRot(Vector3 rot) {
        rot_ = rot;
    }

    /// スケール設定.
    public void SetScale(Vector3 scale) {
        scale_ = scale;
    }

    /// アニメ開始.
    public void StartAnim(AnimType type) {
        if (spr_ != null) {
            // Left selects the left animation; any other value, including Num, selects the right
            // one. The restart makes a repeated call replay from the start.
            spr_.SetAnimNo(type == AnimType.Left ? "target_icon_left":"target_icon_right");
            spr_.RestartAnim();
        }
    }
#endregion
#region PRIVATE_CONST_VALUE
    // スプライト表示座標Z値.
    private const float  SPR_POS_Z = -15.75f;
#endregion
#region PRIVATE_MEMBER_VALUE
    // スプライト.
    private solritor.Sprite  spr_;
    // 座標.
    private Vector3 pos_;
    // 回転.
    private Vector3 rot_;
    // スケール.
    private Vector3 scale_;
#endregion
#region PRIVATE_METHOD
    /// 初期化.
    private void Init() {
        // The marker starts hidden until a caller enables it.
        isDisp_ = false;

        // スプライト.
        spr_ = new solritor.Sprite(0);
        solritor.Debug.Assert(spr_ != null);
        spr_.Load("battle/target_icon/target_icon.uss", string.Empty);

        // 表示値.
        pos_   = Vector3.zero;
        rot_   = Vector3.zero;
        scale_ = Vector3.one;
    }

    // 終了.
    private void Term() {
        // スプライト.
        if (spr_ != null) {
            spr_.PreDestroy();
            // Clearing the reference makes later Update, SetDisp and StartAnim calls skip the
            // sprite.
            spr_ = null;
        }
    }

    /// 表示設定.
    private void SetupDisp() {
        if (spr_ != null) {
            spr_.SetDisp(isDisp_);
            // Only X and Y come from the caller; Z is always SPR_POS_Z, so a caller's Z value is
            // ignored.
            spr_.SetPos(new Vector3(pos_.x, pos_.y, SPR_POS_Z));
            spr_.SetRot(rot_);
            spr_.SetScale(scale_);

            // The animation advances by a fixed 1.0 per Update call, so its speed follows how
            // often Update is called rather than elapsed time.
            spr_.TickAnim(1.0f, false);
            spr_.Update();
        }
    }
#endregion
}
}
