using UnityEngine;
using Sprite = solritor.Sprite;

namespace Pelrania
{
	/// <summary>
	/// One effect: the sprite animation of an EffectID (effect/&lt;animFileName&gt;.uss from the
	/// EffectDataHelper table) played once where it is put. It stays hidden until StartMove and
	/// hides itself again when the animation ends.
	/// </summary>
	public class Effect
	{
		private Sprite	spr_;
		private bool	isPlaying_;		// アニメ再生中

		public Effect(EffectID effectID, int layer)
		{
			spr_ = new Sprite(layer);
			spr_.Load("effect/" + EffectDataHelper.SearchEffectInfoByEffectID(effectID).animFileName + ".uss");
			spr_.SetDisp(false);
		}

		public void PreDestroy()
		{
			if (spr_ != null) {
				spr_.PreDestroy();
				spr_ = null;
			}
			isPlaying_ = false;
		}

		public Sprite GetSprite()
		{
			return spr_;
		}

		public bool IsPlaying()
		{
			return isPlaying_;
		}

		/// <summary>
		/// Plays the named animation of the file from its start, or the first one for null.
		/// </summary>
		public void StartMove(string animName)
		{
			if (spr_ == null) {
				return;
			}
			if (animName != null) {
				spr_.SetAnimNo(animName);
			} else {
				spr_.SetAnimNo(0);
			}
			spr_.SetAnimLoop(false);
			spr_.RestartAnim();
			spr_.ReevalAnim();
			spr_.SetDisp(true);
			isPlaying_ = true;
		}

		public void SetPos(Vector3 pos)
		{
			if (spr_ != null) {
				spr_.SetPos(pos);
			}
		}

		public void SetScale(Vector3 scale)
		{
			if (spr_ != null) {
				spr_.SetScale(scale);
			}
		}

		/// <summary>
		/// Advances the animation by the frames of this update (60 a second) and draws it. An
		/// animation past its end, or none to play (file not loaded, unknown name), stops the move
		/// and hides the effect.
		/// </summary>
		public void Update()
		{
			if (spr_ == null) {
				return;
			}
			if (isPlaying_) {
				spr_.TickAnim(GameConst.FRAME_RATE * Time.deltaTime);
				if (spr_.GetAnimFrame() <= 0 || spr_.IsAnimEnd()) {
					isPlaying_ = false;
					spr_.SetDisp(false);
				}
			}
			spr_.Update();
		}
	}
}
