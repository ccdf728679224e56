/*
 * Holds one sprite animation as plain data: frame count, editor canvas size and pivot, a name, and
 * an array of SpriteAnimNode entries. Each node owns SpriteAnimAttr entries, which in turn own
 * SpriteAnimKey entries. PreDestroy and Clone walk this tree by calling the same-named method on
 * each child, so one call on the animation releases or deep-copies everything below it. The node
 * count is stored apart from the array, and Clone relies on that count.
 */
using UnityEngine;

namespace solritor
{
	/// <summary>
	/// スプライトアニメーション
	/// </summary>
	public class SpriteAnim
	{
		int							frameCount_;					// アニメ総フレーム

		Vector2						canvasSize_;					// 編集画面用のキャンバスサイズ
		Vector2						pivot_;							// 編集画面のピボット

		string						name_;							// アニメ名
		/// <summary>
		/// Number of entries Clone copies; setting it, directly or through NodeNum, never resizes
		/// animNodes_, so callers keep the two in step.
		/// </summary>
		public int					nodeNum_;
		public SpriteAnimNode[]		animNodes_;

		//-------------------------------------------
		// コンストラクタ/デストラクタ
		//-------------------------------------------
		public	SpriteAnim()
		{
			frameCount_ = 0;
			canvasSize_ = Vector2.zero;
			pivot_ = Vector2.zero;
			name_ = null;
			nodeNum_ = 0;
			animNodes_ = null;
		}

		//-------------------------------------------
		/// <summary>
		/// 前削除
		/// </summary>
		public void	PreDestroy()
		{
			name_ = null;

			if( animNodes_ != null ){
				// Walks the full array length rather than nodeNum_, skips empty slots, and nulls
				// each slot after its subtree has been released.
				for( int i = animNodes_.Length - 1; i >= 0; --i ){
					if( animNodes_[i] != null ){
						animNodes_[i].PreDestroy();
						animNodes_[i] = null;
					}
				}
				animNodes_ = null;
			}
		}

		//-------------------------------------------
		/// <summary>
		/// クローンを作成する
		/// </summary>
		public SpriteAnim	Clone()
		{
			SpriteAnim		dest = new SpriteAnim();
			Debug.Assert( dest != null );

			dest.frameCount_ = frameCount_;
			dest.canvasSize_ = canvasSize_;
			dest.pivot_ = pivot_;
			dest.name_ = name_ != null ? string.Copy( name_ ) : null;
			dest.nodeNum_ = nodeNum_;
			// The new array is sized by nodeNum_, not by the source array. With nodeNum_ 0 the
			// clone gets an empty array even when the source has none; above zero, the first
			// nodeNum_ source entries must exist and be non-null.
			dest.animNodes_ = new SpriteAnimNode[nodeNum_];
			Debug.Assert( dest.animNodes_ != null );
			for( int i = 0; i < nodeNum_; ++i ){
				dest.animNodes_[i] = animNodes_[i].Clone();
			}

			return dest;
		}

		//-------------------------------------------
		//-------------------------------------------
		/// <summary>
		/// アニメ総フレームを取得/設定する
		/// </summary>
		public int FrameCount
		{
			get{ return frameCount_; }
			set{ frameCount_ = value; }
		}

		//-------------------------------------------
		/// <summary>
		/// 編集画面用のキャンバスサイズを取得/設定する
		/// </summary>
		public Vector2 CanvasSize
		{
			get{ return canvasSize_; }
			set{ canvasSize_ = value; }
		}

		//-------------------------------------------
		/// <summary>
		/// 編集画面のピボットを取得/設定する
		/// </summary>
		public Vector2 Pivot
		{
			get{ return pivot_; }
			set{ pivot_ = value; }
		}

		//-------------------------------------------
		/// <summary>
		/// アニメ名を取得/設定する
		/// </summary>
		public string Name
		{
			get{ return name_; }
			set{ name_ = value; }
		}

		//-------------------------------------------
		/// <summary>
		/// アニメノード数を取得/設定する
		/// </summary>
		public int NodeNum
		{
			get{ return nodeNum_; }
			set{ nodeNum_ = value; }
		}

		//-------------------------------------------
		/// <summary>
		/// アニメノードリストを取得/設定する
		/// </summary>
		public SpriteAnimNode[] AnimNodes
		{
			get{ return animNodes_; }
			set{ animNodes_ = value; }
		}
	}

}
