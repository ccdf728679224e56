/*
 * Wraps one sprite that draws a town building. The setters store position, scale and the display
 * flag, and each Update pushes them into the sprite, advances its animation by one step and
 * records in isUpdate whether the animation frame is past 1. SetDisp also applies the display flag
 * to the sprite at once. A building can load its sprite by sharing another building's sprite.
 */
using UnityEngine;

namespace Pelrania
{
	public class TownBuilding
	{
		//-------------------------------------------------------------------------
		private solritor.Sprite					spr_;
		private bool						isDisp_;
		private Vector3						pos_;
		private Vector3						scale_;

		//-------------------------------------------------------------------------
		private bool						isUpdate_		= true;

		//-------------------------------------------------------------------------
		public TownBuilding(string resPath)
		{
			Init(resPath,null,null);
		}
		public TownBuilding(string resPath,string animName)
		{
			Init(resPath,animName,null);
		}
		public TownBuilding(string resPath,string animName,TownBuilding shareBuilding)
		{
			Init(resPath,animName,shareBuilding);
		}

		//-------------------------------------------------------------------------
		public void PreDestroy()
		{
			Term();
		}
		public void Update()
		{
			SetupDisp();
		}

		//-------------------------------------------------------------------------
		public void SetDisp(bool isDisp)
		{
			SetDisp(isDisp,false);
		}
		public void SetDisp(bool isDisp,bool isImmediately)
		{
			isDisp_							= isDisp;
			// Uses spr_ directly, so SetDisp is valid only before PreDestroy, which sets spr_ to
			// null.
			spr_.SetDisp(isDisp_,isImmediately);
			isUpdate_						= true;
		}
		public void SetPos(Vector3 pos)
		{
			pos_							= pos;
		}
		public Vector3 GetPos()
		{
			return pos_;
		}
		public void SetScale(Vector3 scale)
		{
			scale_							= scale;
		}
		public Vector3 GetScale()
		{
			return scale_;
		}
		public solritor.Sprite GetSprite()
		{
			return spr_;
		}
		/// <summary>
		/// Starts true and is forced true by SetDisp, so a caller sees a pending change until the
		/// next Update recomputes it from the animation frame.
		/// </summary>
		public bool isUpdate
		{
			get { return isUpdate_; }
		}

		//-------------------------------------------------------------------------
		//メンバ変数初期化
		private void Init(string resPath,string animName,TownBuilding shareBuilding)
		{
			CreateSprite(resPath,animName,shareBuilding);

			pos_							= Vector3.zero;
			scale_							= Vector3.one;
		}
		//メンバ変数破棄
		private void Term()
		{
			DestroySprite();
		}

		//-------------------------------------------------------------------------
		private void SetupDisp()
		{
			//スプライトの表示
			SetupSpriteDisp();
		}

		//-------------------------------------------------------------------------
		//スプライトオブジェクトの生成と設定
		private void CreateSprite(string resPath,string animName,TownBuilding shareBuilding)
		{
			//スプライトオブジェクトの生成
			spr_							= new solritor.Sprite(8);
			solritor.Debug.Assert(spr_ != null);
			if (shareBuilding != null)
			{
				// The sharing source passes its own sprite, so that building must be created first
				// and not yet destroyed.
				spr_.LoadShare(resPath,shareBuilding.GetSprite(),string.Empty);
			}
			else
			{
				spr_.Load(resPath,string.Empty);
			}
			//アニメ情報の設定
			if (animName != null)
			{
				spr_.SetAnimNo(animName);
			}
			else
			{
				// Without an animation name, animation 0 is used.
				spr_.SetAnimNo(0);
			}
			//デバッグ表示設定
			if (Debug.isDebugBuild)
			{
				spr_.SetCallback(DebugConfigService.SpriteDebugCallback);
			}
		}
		//スプライトオブジェクトの破棄
		private void DestroySprite()
		{
			if (spr_ != null)
			{
				spr_.PreDestroy();
				spr_						= null;
			}
		}
		//スプライトオブジェクトの表示の設定
		private void SetupSpriteDisp()
		{
			// After PreDestroy this turns Update into a no-op.
			if (spr_ == null) return;

			spr_.SetDisp(isDisp_);
			spr_.SetPos(pos_);
			spr_.SetScale(scale_);

			// Advances by a fixed 1.0 per Update call, not by elapsed time.
			spr_.TickAnim(1.0f,false);
			spr_.Update();

			if (spr_.GetAnimFrame() > 1)
			{
				isUpdate_					= true;
			}
			else
			{
				isUpdate_					= false;
			}
		}
	}
}
