/*
 * Implements a touch button drawn by a solritor.Obj with a mesh collider, showing off, on or
 * disabled animation numbers. UpdateInput runs a small state machine. A touch that starts over the
 * collider and wins focus moves Idle to Touch; releasing over the collider moves to Decide, and
 * releasing elsewhere resets to Idle. Decide then holds until Reset, so callers poll IsDecide.
 * Update picks the animation from the input flag and the state, and ticks it one step per call.
 */
using solritor;
using UnityEngine;

namespace Pelrania
{
public class UIObjButtonCtrl : UICtrl
{
	//! 状態
	private enum State
	{
		/// <summary>
		/// Update treats the span from Touch to Decide as pressed, so this declared order matters.
		/// </summary>
		Idle = 0,
		Touch,
		Decide,
	}

	//! メンバ変数
	private int				animNoOff_ = 0;			//!< OFFアニメ番号
	private int				animNoOn_ = 0;			//!< ONアニメ番号
	private int				animNoDisable_ = 0;		//!< DISABLEアニメ番号
	private State				state_ = State.Idle;	//!< 状態
	private solritor.Obj			obj_ = null;			//!< オブジェクト

	//! コンストラクタ
	public UIObjButtonCtrl(UIObjButtonBuildInfo buildInfo)
	{
		Init(buildInfo);
	}

	//! 破棄前処理
	public override void PreDestroy()
	{
		Term();
	}

	//! 初期化
	private void Init( UIObjButtonBuildInfo buildInfo )
	{
		ctrlType_ = UICtrlType.ObjButton;

		isEnable_ = true;
		isDisp_ = true;
		isInput_ = true;
		name_ = buildInfo.name_;
		nameHash_ = solritor.Util.GetStrHash( buildInfo.name_ );
		pos_ = buildInfo.pos_;
		scale_ = buildInfo.scale_;
		animNoOff_ = buildInfo.animNoOff_;
		animNoOn_ = buildInfo.animNoOn_;
		animNoDisable_ = buildInfo.animNoDisable_;

		// 共有名(オブジェクト)検索
		UICtrl share_ctrl = null;
		solritor.Obj share_obj = null;
		if(buildInfo.shareName_ != null )
		{
			// The share source must already be registered with the manager, so it has to be added
			// before this button. A name that is missing or belongs to another control type falls
			// back to a normal load.
			share_ctrl = UIMng.GetInstance().SearchControlByName( buildInfo.shareName_ );
			if(share_ctrl != null &&
			   share_ctrl.GetControlType() == UICtrlType.ObjButton )
		    {
				share_obj = ((UIObjButtonCtrl)share_ctrl).GetObj();
		    }
		}

		// オブジェクト読み込み
		obj_ = null;
		// With no resource path, obj_ stays null, and Update, UpdateInput and the setters below
		// then do nothing.
		if(buildInfo.resPath_ != null )
		{
			obj_ = new solritor.Obj();
			if(share_obj != null )
			{
				obj_.LoadShare( buildInfo.resPath_, share_obj );
			}
			else
			{
				obj_.Load( buildInfo.resPath_ );
			}
			obj_.SetPos( pos_ );
			obj_.SetScale (scale_);
			obj_.AddCollider();
		}

		// 状態の初期化
		SetState(State.Idle);
	}

	//! 終了
	private void Term()
	{
		// フォーカスがあるならフォーカス解除
		SetFocus(false);

		// オブジェクト削除
		if(obj_ != null )
		{
			obj_.DeleteCollider();
			obj_.PreDestroy();
			obj_ = null;
		}
	}

	//! 更新
	public override void Update()
	{
		// 表示物更新
		if(obj_ != null )
		{
			// 現在のアニメ番号取得
			int prevAnimNo = obj_.GetAnimNo();

			// 新しいアニメ番号決定
			int nextAnimNo = -1;
			UIObjButtonCtrl.State state = GetState();
			// A negative disable number means there is no disable animation, so a button with
			// input off falls through to the on or off choice.
			if(IsInput() == false && animNoDisable_ >= 0 )
			{
				// 入力不能中
				nextAnimNo = animNoDisable_;
			}
			else if(state >= State.Touch &&
				state <= State.Decide )
			{
				nextAnimNo = animNoOn_;
			}
			else
			{
				nextAnimNo = animNoOff_;
			}

			// アニメ設定
			if(nextAnimNo >= 0 && nextAnimNo != prevAnimNo )
			{
				// The cell animation restarts only when the number changes, so a held state keeps
				// playing instead of restarting each frame; a negative number leaves the animation
				// neither set nor ticked.
				obj_.SetAnimNo( nextAnimNo );
				obj_.RestartCellAnim();
			}

			// 更新
			if(nextAnimNo >= 0 )
			{
				obj_.TickCellAnim( 1 );
			}
			obj_.SetDisp( IsDisp() );
			obj_.Update();
		}
	}

	//! 入力更新
	public override void UpdateInput()
	{
		// 他のボタンにフォーカスがあったらウチは処理しない
		if(IsFocusOnOther() == true )
		{
			return;
		}

		// オブジェクト
		if(obj_ == null )
		{
			return;
		}
		MeshCollider collider = obj_.GetCollider();
		if(collider == null )
		{
			return;
		}

	    // 状態別アップデート
	    switch(GetState())
	    {
	    case State.Idle :
	        // タッチが始まったらTouchへ
	        if(solritor.Pad.IsTouchOn() == true )
	        {
	            // レイを飛ばして当たり判定があるなら
	            Vector2 pos = solritor.Pad.GetTouchOnPoint();
	            Vector3 pos3 = new Vector3( pos.x, pos.y, 0.0f );
	            // The ray comes from the camera chosen by the object's layer through
	            // GameConst.GetCamera, and a hit counts only within 100 units.
	            Ray ray = GameConst.GetCamera( obj_.GetGameObject().layer ).ScreenPointToRay( pos3 );
	            RaycastHit hit;
	            if (collider.Raycast (ray, out hit, 100.0f) == true )
				{
	                // OnTouch moves to Touch only if IsFocus reports true after SetFocus(true);
	                // otherwise the button stays Idle.
	                OnTouch();
	            }
	        }
	        break;
	                    
	    case State.Touch :
	        // タッチが終わったらDecideへ
	        if(solritor.Pad.IsTouchOff() == true )
	        {
	            // レイを飛ばして当たり判定があれば決定、なければリセット
	            Vector2 pos = solritor.Pad.GetTouchOffPoint();
	            Vector3 pos3 = new Vector3( pos.x, pos.y, 0.0f );
	            Ray ray = GameConst.GetCamera( obj_.GetGameObject().layer ).ScreenPointToRay( pos3 );
	            RaycastHit hit;
	            if (collider.Raycast (ray, out hit, 100.0f) == true )
				{
	                OnDecide();
	            }
	            else
	            {
	                // Releasing outside the collider clears focus and returns to Idle without
	                // deciding.
	                Reset();
	            }
	        }
	        break;
	                    
	    case State.Decide :
	        // なんもしない
	        break;
	    }
	}

	//! リセット
	public override void Reset()
	{
		// フォーカス解除
		SetFocus(false);

		// 状態を初期化
		SetState(State.Idle);
	}

	//! 表示設定
	public override void SetDisp(bool isDisp)
	{
		// Defaults to a display change that is not immediate.
		SetDisp(isDisp, false);
	}

	//! 表示設定(即時指定付き)
	public override void SetDisp(bool isDisp, bool isImmediately)
	{
		isDisp_ = isDisp;
		if(obj_ != null )
		{
			obj_.SetDisp(IsDisp(), isImmediately);
		}
	}

	//! 親ゲームオブジェクト設定
	public override void SetParentGameObject(GameObject parentObj)
	{
		if(obj_ != null )
		{
			obj_.SetParentGameObject(parentObj);
		}
	}

	//! 位置設定
	public override void SetPos(Vector3 pos)
	{
		// Forwards to the object only; pos_ keeps the value from the build info.
		if(obj_ != null )
		{
			obj_.SetPos(pos);
		}
	}

	//! スケール設定
	public override void SetScale(Vector3 scale)
	{
		if(obj_ != null )
		{
			obj_.SetScale(scale);
		}
	}

	//! OFFアニメ番号変更
	public void SetOffAnimNo(int animNo)
	{
		animNoOff_ = animNo;
	}

	//! ONアニメ番号変更
	public void SetOnAnimNo(int animNo)
	{
		animNoOn_ = animNo;
	}

	//! DISABLEアニメ番号変更
	public void SetDisableAnimNo(int animNo)
	{
		animNoDisable_ = animNo;
	}

	//! 決定したか
	public bool IsDecide()
	{
		// Stays true from release until Reset, so the button must be reset before it can take
		// another press.
		return (GetState() == State.Decide);
	}

	//! オブジェクト取得
	public solritor.Obj GetObj()
	{
		// Exposed so another button can load with this one's object through its shareName_.
		return obj_;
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
		// フォーカス
		SetFocus(true);

		if(IsFocus() == true )
		{
			SetState(State.Touch);
		}
	}

	//! 決定
	private void OnDecide()
	{
		// フォーカス解除
		SetFocus(false);

		// 状態設定
		SetState(State.Decide);
	}
}
}
