using UnityEngine;

namespace solritor
{
	/// <summary>
	/// スプライトカーブ
	/// </summary>
	public class SpriteCurve
	{
		/// <summary>
		/// StartTime and EndTime carry the curve's time axis; StartKeyTime and EndKeyTime keep the
		/// frame numbers before interpolation. They are floats, so fractional frames can be held.
		/// </summary>
		float	startTime_;							// 開始時点での時間  ex) 0.0sec
		float	startValue_;						// 開始時点での値    ex) 0deg
		float	endTime_;							// 終了時点での時間  ex) 1.0sec
		float	endValue_;							// 終了時点での値    ex) 360deg
		float	startKeyTime_;						// 開始時点でのフレーム＝補間前のキーフレームデータ
		float	endKeyTime_;						// 終了時点でのフレーム＝補間前のキーフレームデータ

		//-------------------------------------------
		// コンストラクタ/デストラクタ
		//-------------------------------------------
		public SpriteCurve()
		{
			// All six fields default to zero, which gives a curve whose start and end coincide.
			startTime_ = 0f;
			startValue_ = 0f;
			endTime_ = 0f;
			endValue_ = 0f;
			startKeyTime_ = 0f;
			endKeyTime_ = 0f;
		}

		//-------------------------------------------
		/// <summary>
		/// 前削除
		/// </summary>
		public void PreDestroy()
		{
		}

		//-------------------------------------------
		/// <summary>
		/// クローンを作成する
		/// </summary>
		public SpriteCurve Clone()
		{
			// The curve holds only floats, so the clone shares nothing with the source and
			// PreDestroy has nothing to release.
			SpriteCurve	dest = new SpriteCurve();
			Debug.Assert( dest != null );

			dest.startTime_ = startTime_;
			dest.startValue_ = startValue_;
			dest.endTime_ = endTime_;
			dest.endValue_ = endValue_;
			dest.startKeyTime_ = startKeyTime_;
			dest.endKeyTime_ = endKeyTime_;

			return dest;
		}

		//-------------------------------------------
		//-------------------------------------------
		/// <summary>
		/// 開始時点での時間 を取得/設定する
		/// </summary>
		public float StartTime
		{
			get{ return startTime_; }
			set{ startTime_ = value; }
		}
		//-------------------------------------------
		/// <summary>
		/// 開始時点での値 を取得/設定する
		/// </summary>
		public float StartValue
		{
			get{ return startValue_; }
			set{ startValue_ = value; }
		}
		//-------------------------------------------
		/// <summary>
		/// 終了時点での時間 を取得/設定する
		/// </summary>
		public float EndTime
		{
			get{ return endTime_; }
			set{ endTime_ = value; }
		}
		//-------------------------------------------
		/// <summary>
		/// 終了時点での値 を取得/設定する
		/// </summary>
		public float EndValue
		{
			get{ return endValue_; }
			set{ endValue_ = value; }
		}
		//-------------------------------------------
		/// <summary>
		/// 開始時点でのフレーム＝補間前のキーフレームデータ を取得/設定する
		/// </summary>
		public float StartKeyTime
		{
			get{ return startKeyTime_; }
			set{ startKeyTime_ = value; }
		}
		//-------------------------------------------
		/// <summary>
		/// 終了時点でのフレーム＝補間前のキーフレームデータ を取得/設定する
		/// </summary>
		public float EndKeyTime
		{
			get{ return endKeyTime_; }
			set{ endKeyTime_ = value; }
		}
	}
}
