using UnityEngine;

namespace Pelrania
{
/// <summary>
/// A solritor sprite (.uss) used as a button. A press on one of its node colliders enters Touch,
/// and a release over one enters Decide. Decide persists until Reset. The animation follows the
/// state: disable (when input is off and a disable name is set), on (Touch or Decide), else off.
/// </summary>
public class UISpriteButtonCtrl : UICtrl
{
	//! 状態
	private enum State
	{
		Idle = 0,
		Touch,
		Decide,
	}

	//! メンバ変数
	private string				animNameOff_ = null;		//!< OFFアニメ名
	private string				animNameOn_ = null;			//!< ONアニメ名
	private string				animNameDisable_ = null;	//!< DISABLEアニメ名
	private string				animName_ = null;			//!< 現在のアニメ名
	private bool				isAutoTickAnim_ = true;		//!< アニメを自動で進めるか
	private Color				color_ = Color.white;		//!< 頂点カラー
	private State				state_ = State.Idle;		//!< 状態
	private solritor.Sprite		spr_ = null;				//!< スプライト

	//! コンストラクタ
	public UISpriteButtonCtrl(UISpriteButtonBuildInfo buildInfo)
	{
		Init(buildInfo);
	}

	//! 破棄前処理
	public override void PreDestroy()
	{
		Term();
	}

	//! 初期化
	private void Init(UISpriteButtonBuildInfo buildInfo)
	{
		ctrlType_ = UICtrlType.SpriteButton;

		isEnable_ = true;
		isDisp_ = true;
		isInput_ = true;
		name_ = buildInfo.name_;
		nameHash_ = solritor.Util.GetStrHash(buildInfo.name_);
		pos_ = buildInfo.pos_;
		scale_ = buildInfo.scale_;
		animNameOff_ = buildInfo.animNameOff_;
		animNameOn_ = buildInfo.animNameOn_;
		animNameDisable_ = buildInfo.animNameDisable_;

		spr_ = UISpriteCtrl.LoadSprite(buildInfo.resPath_, buildInfo.shareName_);
		animName_ = UISpriteCtrl.ChangeAnim(spr_, animName_, animNameOff_);

		// 当たり判定: 基点ノード(とその子)、見つからなければ全ノード
		if(!string.IsNullOrEmpty(buildInfo.baseNodeName_))
		{
			spr_.AddNodeCollider(buildInfo.baseNodeName_, true);
		}
		if(spr_.GetColliderList() == null)
		{
			spr_.AddCollider();
		}

		SetState(State.Idle);
	}

	//! 終了
	private void Term()
	{
		// フォーカスがあるならフォーカス解除
		SetFocus(false);

		if(spr_ != null)
		{
			spr_.DeleteCollider();
			spr_.PreDestroy();
			spr_ = null;
		}
	}

	//! 更新
	public override void Update()
	{
		if(spr_ == null)
		{
			return;
		}

		// 新しいアニメ名決定
		string nextAnimName;
		State state = GetState();
		if(IsInput() == false && !string.IsNullOrEmpty(animNameDisable_))
		{
			nextAnimName = animNameDisable_;
		}
		else if(state == State.Touch || state == State.Decide)
		{
			nextAnimName = animNameOn_;
		}
		else
		{
			nextAnimName = animNameOff_;
		}
		animName_ = UISpriteCtrl.ChangeAnim(spr_, animName_, nextAnimName);

		if(isAutoTickAnim_)
		{
			spr_.TickAnim(1.0f, false);
		}
		UISpriteCtrl.UpdateSprite(spr_, this);
	}

	//! 入力更新
	public override void UpdateInput()
	{
		// 他のボタンにフォーカスがあったらウチは処理しない
		if(IsFocusOnOther() == true || spr_ == null)
		{
			return;
		}

		switch(GetState())
		{
		case State.Idle :
			// タッチした位置が当たり判定内ならTouchへ
			if(solritor.Pad.IsTouchOn() == true && IsHit(solritor.Pad.GetTouchOnPoint()))
			{
				OnTouch();
			}
			break;

		case State.Touch :
			// 離した位置が当たり判定内なら決定、外ならリセット
			if(solritor.Pad.IsTouchOff() == true)
			{
				if(IsHit(solritor.Pad.GetTouchOffPoint()))
				{
					OnDecide();
				}
				else
				{
					Reset();
				}
			}
			break;

		case State.Decide :
			break;
		}
	}

	//! リセット
	public override void Reset()
	{
		SetFocus(false);
		SetState(State.Idle);
	}

	//! 表示設定
	public override void SetDisp(bool isDisp)
	{
		SetDisp(isDisp, false);
	}

	//! 表示設定(即時指定付き)
	public override void SetDisp(bool isDisp, bool isImmediately)
	{
		isDisp_ = isDisp;
		if(spr_ != null)
		{
			spr_.SetDisp(IsDisp(), isImmediately);
		}
	}

	//! 親ゲームオブジェクト設定
	public override void SetParentGameObject(GameObject parentObj)
	{
		if(spr_ != null)
		{
			spr_.SetParentGameObject(parentObj);
		}
	}

	//! アニメ名変更
	public void SetOffAnimNo(string animName)
	{
		animNameOff_ = animName;
	}
	public void SetOnAnimNo(string animName)
	{
		animNameOn_ = animName;
	}
	public void SetDisableAnimNo(string animName)
	{
		animNameDisable_ = animName;
	}

	//! アニメを自動で進めるか
	public void SetAutoTickAnim(bool isAutoTick)
	{
		isAutoTickAnim_ = isAutoTick;
	}

	//! 頂点カラー設定
	public void SetColor(Color color)
	{
		color_ = UISpriteCtrl.ChangeColor(spr_, color_, color);
	}

	//! 決定したか
	public bool IsDecide()
	{
		return (GetState() == State.Decide);
	}

	//! スプライト取得
	public solritor.Sprite GetSprite()
	{
		return spr_;
	}

	//! 画面上の点がいずれかの当たり判定に当たるか(レイの長さ100まで)
	private bool IsHit(Vector2 point)
	{
		MeshCollider[] colliders = spr_.GetColliderList();
		if(colliders == null)
		{
			return false;
		}
		Vector3 pos3 = new Vector3(point.x, point.y, 0.0f);
		for(int i = 0; i < colliders.Length; i++)
		{
			Ray ray = GameConst.GetCamera(colliders[i].gameObject.layer).ScreenPointToRay(pos3);
			RaycastHit hit;
			if(colliders[i].Raycast(ray, out hit, 100.0f) == true)
			{
				return true;
			}
		}
		return false;
	}

	//! 状態設定
	private void SetState(State state)
	{
		state_ = state;
	}

	//! 状態取得
	private State GetState()
	{
		return state_;
	}

	//! タッチ
	private void OnTouch()
	{
		SetFocus(true);

		// Touch only begins when focus was actually acquired.
		if(IsFocus() == true)
		{
			SetState(State.Touch);
		}
	}

	//! 決定
	private void OnDecide()
	{
		// Focus is released on decide so other controls can take input while this stays Decide.
		SetFocus(false);
		SetState(State.Decide);
	}
}
}
