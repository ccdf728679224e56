/*
 * Describes one cell of a texture: its start position, size, pivot and a rotated flag. All are
 * value fields that Clone copies directly.
 */
using UnityEngine;

namespace solritor
{
	/// <summary>
	/// スプライトセル
	/// </summary>
	public class SpriteCell
	{
		/// <summary>
		/// In texture pixels, with y measured down from the top edge, as SpriteNode.SetupDisp reads
		/// it when dividing by the texture size.
		/// </summary>
		Vector2		pos_;							// 開始位置
		Vector2		size_;							// サイズ
		/// <summary>
		/// SpriteNode.SetupDisp adds 0.5 to each component, so (0,0) is the cell centre and ±0.5
		/// reaches its edges.
		/// </summary>
		Vector2		pivot_;							// ピボット
		bool		isRotated_;						// テクスチャ内でに左90度回転されているか
		//-------------------------------------------
		// コンストラクタ/デストラクタ
		//-------------------------------------------
		public SpriteCell()
		{
			// Vector3.zero converts implicitly to Vector2, dropping z.
			pos_ = Vector3.zero;
			size_ = Vector3.zero;
			pivot_ = Vector3.zero;
			isRotated_= false;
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
		public SpriteCell	Clone()
		{
			SpriteCell	dest = new SpriteCell();
			Debug.Assert( dest != null );

			dest.pos_ = pos_;
			dest.size_ = size_;
			dest.pivot_ = pivot_;
			dest.isRotated_ = isRotated_;

			return dest;
		}

		//-------------------------------------------
		//-------------------------------------------
		/// <summary>
		/// 開始位置を取得/設定する
		/// </summary>
		public Vector2 Pos
		{
			get{ return pos_; }
			set{ pos_ = value; }
		}
		//-------------------------------------------
		/// <summary>
		/// サイズを取得/設定する
		/// </summary>
		public Vector2 Size
		{
			get{ return size_; }
			set{ size_ = value; }
		}

		//-------------------------------------------
		/// <summary>
		/// ピボットを取得/設定する
		/// </summary>
		public Vector2 Pivot
		{
			get{ return pivot_; }
			set{ pivot_ = value; }
		}

		//-------------------------------------------
		/// <summary>
		/// テクスチャ内でに左90度回転されているか を取得/設定する
		/// </summary>
		public bool IsRotated
		{
			get{ return isRotated_; }
			set{ isRotated_ = value; }
		}
	}
}
