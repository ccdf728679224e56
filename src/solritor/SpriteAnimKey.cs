/*
 * Describes one keyframe: the frame it applies at, an interpolation type, and optional curve and
 * value objects. PreDestroy releases the curve and the value, and Clone copies each of them
 * through its own Clone.
 */
using UnityEngine;

namespace solritor
{
	/// <summary>
	/// アニメ鍵データ
	/// </summary>
	public class SpriteAnimKey
	{
		int						time_;						// 実行時のフレーム
		SpriteInterpolationType	interpType_;				// 補間指定
		SpriteCurve				curve_;						// カーブデータ
		SpriteValue				value_;						// 形状依存の値

		//-------------------------------------------
		// コンストラクタ/デストラクタ
		//-------------------------------------------
		public SpriteAnimKey(){
			time_ = 0;
			// A new key stays Invalid until InterpType is set.
			interpType_ = SpriteInterpolationType.Invalid;
			curve_ = null;
			value_ = null;
		}
		//-------------------------------------------
		/// <summary>
		/// 前削除
		/// </summary>
		public void PreDestroy()
		{
			// Each part is checked on its own because a key may hold a curve, a value, both, or
			// neither.
			if( curve_ != null ){
				curve_.PreDestroy();
				curve_ = null;
			}
			if( value_ != null ){
				value_.PreDestroy();
				value_ = null;
			}
		}

		//-------------------------------------------
		/// <summary>
		/// クローンを作成する
		/// </summary>
		public SpriteAnimKey Clone()
		{
			SpriteAnimKey	dest = new SpriteAnimKey();
			Debug.Assert( dest != null );

			dest.time_ = time_;
			dest.interpType_ = interpType_;
			// Null parts stay null in the copy; a present part is replaced by the result of its
			// own Clone rather than shared by reference.
			dest.curve_ = curve_ != null ? curve_.Clone() : null;
			dest.value_ = value_ != null ? value_.Clone() : null;

			return dest;
		}

		//-------------------------------------------
		//-------------------------------------------
		/// <summary>
		/// 実行時のフレームを取得/設定する
		/// </summary>
		public int Time
		{
			get{ return time_; }
			set{ time_ = value; }
		}
		//-------------------------------------------
		/// <summary>
		/// 補間指定を取得/設定する
		/// </summary>
		public SpriteInterpolationType InterpType
		{
			get{ return interpType_; }
			set{ interpType_ = value; }
		}
		//-------------------------------------------
		/// <summary>
		/// カーブデータを取得/設定する
		/// </summary>
		public SpriteCurve Curve
		{
			get{ return curve_; }
			set{ curve_ = value; }
		}
		//-------------------------------------------
		/// <summary>
		/// 形状依存の値を取得/設定する
		/// </summary>
		public SpriteValue Value
		{
			get{ return value_; }
			set{ value_ = value; }
		}
	}
}
