/*
 * Carries an animation result of position, rotation and scale as three Vector3 values. Clone makes
 * a new instance and fills it through CopyFrom.
 */
using UnityEngine;

namespace solritor
{
	/// <summary>
	/// スプライトアニメ適用値
	/// </summary>
	public class SpriteAnimValue
	{
		public Vector3	pos_;									// 座標
		public Vector3	rot_;									// 回転
		public Vector3	scale_;									// スケール

		//-------------------------------------------
		// コンストラクタ/デストラクタ
		//-------------------------------------------
		public	SpriteAnimValue()
		{
			pos_ = Vector3.zero;
			rot_ = Vector3.zero;
			// Scale starts at one, so a fresh value leaves an object at its normal size instead of
			// collapsing it.
			scale_ = Vector3.one;
		}
		//-------------------------------------------
		/// <summary>
		/// 前削除
		/// </summary>
		public void	PreDestroy()
		{
		}

		//-------------------------------------------
		/// <summary>
		/// クローンを作成する
		/// </summary>
		public SpriteAnimValue	Clone()
		{
			SpriteAnimValue	dest = new SpriteAnimValue();
			Debug.Assert( dest != null );

			// Clone relies on CopyFrom, so both always copy the same fields.
			dest.CopyFrom( this );

			return dest;
		}

		//-------------------------------------------
		/// <summary>
		/// 内容を指定インスタンスからコピーする
		/// </summary>
		public void CopyFrom( SpriteAnimValue src )
		{
			// src must be non-null. Vector3 is a struct, so the copy shares nothing with src.
			pos_ = src.pos_;
			rot_ = src.rot_;
			scale_ = src.scale_;
		}

		//-------------------------------------------
		//-------------------------------------------
		/// <summary>
		/// 座標を取得/設定する
		/// </summary>
		public Vector3 Pos
		{
			get{ return pos_; }
			set{ pos_ = value; }
		}

		//-------------------------------------------
		/// <summary>
		/// 回転を取得/設定する
		/// </summary>
		public Vector3 Rot
		{
			get{ return rot_; }
			set{ rot_ = value; }
		}

		//-------------------------------------------
		/// <summary>
		/// スケールを取得/設定する
		/// </summary>
		public Vector3 Scale
		{
			get{ return scale_; }
			set{ scale_ = value; }
		}

	}
}
