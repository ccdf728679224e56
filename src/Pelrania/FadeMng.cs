/*
 * Keeps a single fade controller that animates a fade ratio over a number of Update calls and
 * drives one FadeBg with it. Create must run before GetInstance returns anything but null, and
 * Destroy releases the FadeBg. Each Update advances the fade one step, then pushes the ratio and
 * depth to the background.
 */
using UnityEngine;
using solritor;

namespace Pelrania
{
	public class FadeMng
	{
		private static FadeMng instance_ = null;

		private FadeBg			bg_;
		private bool			isFront_;
		private float			fadeRatio_;
		private float			fadeRatioPrev_;
		private float			fadeRatioNext_;
		private int				fadeCount_;
		private int				fadeCountMax_;

		public static FadeMng Create()
		{
			if (instance_ != null) {
				solritor.Debug.Error("シングルトンオブジェクトFadeMngを多重生成");
				return instance_;
			}

			instance_ = new FadeMng();
			instance_.Init();
			return instance_;
		}

		public static void Destroy()
		{
			if (instance_ == null) {
				return;
			}

			instance_.Term();
			instance_ = null;
		}

		public static FadeMng GetInstance()
		{
			return instance_;
		}

		private void Init()
		{
			bg_ = new FadeBg();
			solritor.Debug.Assert(bg_ != null);

			isFront_ = false;
			fadeRatio_ = 0.0f;
			fadeRatioPrev_ = 0.0f;
			fadeRatioNext_ = 0.0f;
			fadeCount_ = 0;
			fadeCountMax_ = 0;
		}

		private void Term()
		{
			if (bg_ != null) {
				bg_.PreDestroy();
				bg_ = null;
			}
		}

		public void Update()
		{
			if (fadeCount_ > 0) {
				--fadeCount_;
				if (fadeCount_ > 0) {
					// The interpolation is linear: StartFade(1, 4) from 0 gives 0.25, 0.5, 0.75
					// and then exactly 1 on the fourth Update. fadeCountMax_ is at least 2
					// whenever this division runs.
					float rate = 1.0f - (float)fadeCount_ / (float)fadeCountMax_;
					fadeRatio_ = fadeRatioPrev_ + (fadeRatioNext_ - fadeRatioPrev_) * rate;
				} else {
					fadeRatio_ = fadeRatioNext_;
				}
			}

			if (bg_ != null) {
				// Front mode moves the quad from depth -18 to -19.
				bg_.SetPosZ((isFront_) ? -19.0f : -18.0f);
				bg_.SetFadeRatio(fadeRatio_);
				bg_.Update();
			}
		}

		public void Reset()
		{
			SetFront(false);
			SetFadeRatio(0.0f);
		}

		public void SetFront(bool isFront)
		{
			isFront_ = isFront;
		}

		public void SetFadeRatio(float fadeRatio)
		{
			StartFade(fadeRatio, 0);
		}

		public void StartFade(float fadeRatio, int fadeTime)
		{
			if (fadeTime < 0) {
				fadeTime = 0;
			}

			// Starting from the current value lets a new fade take over mid-fade without a jump; a
			// time of zero or less applies the ratio at once.
			fadeRatioPrev_ = fadeRatio_;
			fadeRatioNext_ = fadeRatio;
			if (fadeTime <= 0) {
				fadeRatio_ = fadeRatio;
			}
			fadeCount_ = fadeTime;
			fadeCountMax_ = fadeTime;
		}

		public enum FilterType { RGBFilter }

		// The filter fades the colour like the frame-count fade, over the usual 16 frames.
		public void StartFade(float fadeRatio, FilterType filterType)
		{
			StartFade(fadeRatio, 16);
		}

		public bool IsFading()
		{
			return (fadeCount_ > 0);
		}
	}
}
