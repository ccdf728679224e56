/*
 * Tweens a 2D position from a start point to an end point over a number of Update calls. It allows
 * an optional wait before and after, and a spring, bound or recoil effect along the travel
 * direction. StartMove sets the path and timing, then each Update advances one step through Pre,
 * Move, Post and Stop back to Idle, and GetMovePos reads the result. All timing is counted in
 * Update calls, not seconds.
 */
using UnityEngine;
using System;

public class UIMoveCtrl
{
	//! 移動モード
	public enum MoveMode
	{
		None = 0,
		Linear,				//!< 線形
		Sine,				//!< サインカーブ
		Linear_Spring,		//!< 線形・バネ
		Spring_Linear,		//!< バネ・線形
		Linear_Bound,		//!< 線形・反発
		Decel_Spring,		//!< 減速・バネ
		Spring_Accel,		//!< バネ・加速
		Num,
	}

	//! 状態
	private enum State
	{
		Idle = 0,
		Pre,
		Move,
		Post,
		/// <summary>
		/// Lasts exactly one Update before Idle, so IsMoving stays true for one call after the
		/// final position is set.
		/// </summary>
		Stop,
		Num,
	}

	//! メンバ変数
	private State				state_;			//!< 状態
	private Vector2				posStart_;		//!< 開始位置
	private Vector2				posEnd_;		//!< 終了位置
	private Vector2				posCurrent_;	//!< 現在位置
	/// <summary>
	/// Points from the start toward the end with length effectLength; it is the amplitude of the
	/// spring and bound effects.
	/// </summary>
	private Vector2				vecEffect_;		//!< 演出ベクトル
	private MoveMode			moveMode_;		//!< 移動モード
	private int					timeMove_;		//!< 移動時間
	private int					timeEffect_;	//!< 演出時間
	private int					timePre_;		//!< 移動前のムダ時間
	private int					timePost_;		//!< 移動後のムダ時間
	private int					moveCount_;		//!< 移動カウンタ

	//! コンストラクタ
	public UIMoveCtrl()
	{
		Init();
	}

	//! 初期化
	private void Init()
	{
		state_ = State.Idle;
		posStart_ = Vector2.zero;
		posEnd_ = Vector2.zero;
		posCurrent_ = Vector2.zero;
		vecEffect_ = Vector2.zero;
		moveMode_ = MoveMode.None;
		timeMove_ = 0;
		timeEffect_ = 0;
		timePre_ = 0;
		timePost_ = 0;
		moveCount_ = 0;
	}

	//! 終了
	private void Term()
	{
	}

	//! 更新
	public void Update()
	{
		switch( state_ )
		{
			case State.Idle:
				break;

			case State.Pre:
				{
					// The count is incremented before the check, so a timePre_ of 3 reaches Move
					// on the third Update.
					moveCount_++;
					if(moveCount_ >= timePre_ )
					{
						state_ = State.Move;
						moveCount_ = 0;
					}
				}
				break;

			case State.Move:
				{
					// The counter increments first, so the first Move step already uses count 1;
					// with timeMove_ 4, Linear is at 25 percent after the first call.
					moveCount_++;
					// MoveMode.None and Num match no case, so the position holds at the start
					// until the end check below snaps it to posEnd_.
					switch(moveMode_ )
					{
						case MoveMode.Linear:
							{
								float rate = ((float)moveCount_/timeMove_);
								posCurrent_ = posStart_+(posEnd_-posStart_)*rate;
							}
							break;
	
						case MoveMode.Sine:
							{
								int sin_count = moveCount_;
								// A quarter sine wave eases out: with timeMove_ 4 and count 2, rad
								// is pi/4 and the point is about 70.7 percent of the way along.
								float rad = ((float)Math.PI/2f)*sin_count/timeMove_;
								float sin = Mathf.Sin(rad);
								posCurrent_ = posStart_+(posEnd_-posStart_)*sin;
							}
							break;

						case MoveMode.Linear_Spring:
							if(moveCount_ < timeMove_ )
							{
								// 線形移動
								float rate = ((float)moveCount_/timeMove_);
								posCurrent_ = posStart_+(posEnd_-posStart_)*rate;
							}
							else if(moveCount_ < timeMove_+timeEffect_ )
							{
								// バネ演出
								int spring_count = moveCount_ - timeMove_;
								// One full sine period around posEnd_ whose amplitude falls
								// linearly to zero; with timeEffect_ 4 and spring_count 1, the
								// offset is 0.75 times vecEffect_, past the end.
								float rad = ((float)Math.PI*2f)*spring_count/timeEffect_;
								float sin = Mathf.Sin(rad);
								Vector2 vec = vecEffect_;
								vec = vec*(timeEffect_-spring_count)/timeEffect_;
								posCurrent_ = posEnd_+vec*sin;
							}
							break;

						case MoveMode.Spring_Linear :
							if(moveCount_ < timeEffect_ )
							{
								// バネ演出
								int spring_count = moveCount_;
								// Half a sine wave backwards against the travel direction,
								// returning to posStart_ before the linear leg begins.
								float rad = ((float)Math.PI)*spring_count/timeEffect_;
								float sin = Mathf.Sin(rad);
								posCurrent_ = posStart_+-vecEffect_*sin;
							}
							else if(moveCount_ < timeEffect_+timeMove_ )
							{
								// 線形移動
								float rate = ((float)(moveCount_-timeEffect_)/timeMove_);
								posCurrent_ = posStart_+(posEnd_-posStart_)*rate;
							}
							break;

						case MoveMode.Linear_Bound:
							if(moveCount_ < timeMove_ )
							{
								// 線形移動
								float rate = ((float)moveCount_/timeMove_);
								posCurrent_ = posStart_+(posEnd_-posStart_)*rate;
							}
							else if(moveCount_ < timeMove_+timeEffect_ )
							{
								// バネ演出
								int spring_count = moveCount_ - timeMove_;
								float rad = ((float)Math.PI)*spring_count/timeEffect_;
								float sin = Mathf.Sin(rad);
								// Half a sine wave backwards from posEnd_ without decay, giving a
								// single recoil.
								posCurrent_ = posEnd_+-vecEffect_*sin;
							}
							break;

						case MoveMode.Decel_Spring:
							if( moveCount_ < timeMove_ )
							{
								// 減速移動
								int sin_count = moveCount_;
								float rad = ((float)Math.PI/3f)*sin_count/timeMove_;
								float sin = Mathf.Sin(rad);
								// Dividing by sin(pi/3) makes the curve reach exactly 1 at count
								// timeMove_. At the midpoint, rad is pi/6 and the point is
								// 0.5/0.866, about 57.7 percent along.
								float max = Mathf.Sqrt(3f)/2f;
								float rate = 1f/max;
								posCurrent_ = posStart_+(posEnd_-posStart_)*sin*rate;
							}
							else if(moveCount_ < timeMove_+timeEffect_ )
							{
								// バネ演出
								int spring_count = moveCount_ - timeMove_;
								float rad = ((float)Math.PI*2f)*spring_count/timeEffect_;
								float sin = Mathf.Sin(rad);
								Vector2 vec = vecEffect_;
								vec = vec*(timeEffect_-spring_count)/timeEffect_;
								posCurrent_ = posEnd_+vec*sin;
							}
							break;

						case MoveMode.Spring_Accel:
							if( moveCount_ < timeEffect_ )
							{
								// バネ演出
								int spring_count = moveCount_;
								float rad = ((float)Math.PI)*spring_count/timeEffect_;
								float sin = Mathf.Sin(rad);
								posCurrent_ = posStart_+-vecEffect_*sin;
							}
							else if(moveCount_ < timeEffect_+timeMove_ )
							{
								// 加速移動
								int sin_count = moveCount_ - timeEffect_;
								float rad = ((float)Math.PI/3f)-((float)Math.PI/3f)*sin_count/timeMove_;
								float sin = Mathf.Sin(rad);
								float max = Mathf.Sqrt(3f)/2f;
								float rate = 1f/max;
								// This mirrors the decelerating curve: (max - sin)/max rises from
								// 0 to 1, slowly at first. At the midpoint it is about 42.3
								// percent.
								posCurrent_ = posStart_+(posEnd_-posStart_)*(max-sin)*rate;
							}
							break;
					}
					// The move always lasts timeMove_ + timeEffect_ counts, whatever the mode, and
					// ends by snapping exactly to posEnd_.
					if(moveCount_ >= timeMove_+timeEffect_ )
					{
						// 最終位置へ
						posCurrent_ = posEnd_;

						if(timePost_ > 0 )
						{
							state_ = State.Post;
						}
						else
						{
							state_ = State.Stop;
						}
						moveCount_ = 0;
					}
				}
				break;

			case State.Post:
				{
					moveCount_++;
					if(moveCount_ >= timePost_ )
					{
						state_ = State.Stop;
						moveCount_ = 0;
					}
				}
				break;

			case State.Stop:
				{
					state_ = State.Idle;
				}
				break;
		}
	}

	//! 移動位置取得
	public Vector2 GetMovePos()
	{
		return posCurrent_;
	}

	//! 移動開始
	public void StartMove( Vector2 posStart, Vector2 posEnd, float effectLength, MoveMode moveMode, int timeMove, int timeEffect, int timePre, int timePost )
	{
		posStart_ = posStart;
		posEnd_ = posEnd;
		posCurrent_ = posStart;

		// 演出ベクトルは正規化してやる
		vecEffect_ = posEnd-posStart;
		// A zero-length path leaves vecEffect_ at zero, so the effect modes then add no offset.
		if(vecEffect_.x != 0 || vecEffect_.y != 0)
		{
			float length = Mathf.Sqrt(vecEffect_.x*vecEffect_.x+vecEffect_.y*vecEffect_.y);
			vecEffect_ = vecEffect_*effectLength/length;
		}

		moveMode_ = moveMode;
		timeMove_ = timeMove;
		// Negative times clamp to zero; a zero timePre_ skips Pre and starts directly in Move.
		if(timeMove_ < 0)	timeMove_ = 0;

		timeEffect_ = timeEffect;
		if(timeEffect_ < 0)	timeEffect_ = 0;

		timePre_ = timePre;
		if(timePre_ < 0)	timePre_ = 0;

		timePost_ = timePost;
		if(timePost_ < 0)	timePost_ = 0;

		moveCount_ = 0;

		if(timePre_ > 0 )
		{
			state_ = State.Pre;
		}
		else
		{
			state_ = State.Move;
		}
	}

	//! 移動停止
	public void StopMove()
	{
		// Leaves posCurrent_ wherever it was instead of snapping it to the end.
		state_ = State.Idle;
	}

	//! 再生中かどうか
	public bool IsMoving()
	{
		return (state_ != State.Idle);
	}

	//! 開始位置かどうか
	public bool IsStartPos()
	{
		// Uses Unity's Vector2 equality, which treats nearly equal vectors as equal.
		return (posCurrent_ == posStart_);
	}

	//! 終了位置かどうか
	public bool IsEndPos()
	{
		return (posCurrent_ == posEnd_);
	}
}
