/*
 * Holds one node's animation data: the index of the node it targets, its SpriteAnimAttr entries,
 * and a table from attribute kind to position in that array. PreDestroy releases every attribute
 * and drops the table. Clone deep-copies attrNum_ attributes and the whole table.
 */
using UnityEngine;

namespace solritor
{
	/// <summary>
	/// アニメノード情報
	/// </summary>
	public class SpriteAnimNode
	{
		public int					nodeIndex_;						// ノードインデックス
		public int					attrNum_;						// アトリビュート数
		public SpriteAnimAttr[]		animAttrs_;						// アニメアトリビュート
		/// <summary>
		/// Indexed by (int)SpriteAttributeKind; each slot holds the position in animAttrs_ of that
		/// kind's attribute.
		/// </summary>
		public int[]				attrKindToListIndexes_;			// アトリビュートのインデックス変換テーブル. [アトリビュート種]=インデックス

		//-------------------------------------------
		// コンストラクタ/デストラクタ
		//-------------------------------------------
		public SpriteAnimNode()
		{
			nodeIndex_ = 0;
			attrNum_ = 0;
			animAttrs_ = null;

			attrKindToListIndexes_ = null;
		}

		//-------------------------------------------
		/// <summary>
		/// 前削除
		/// </summary>
		public void	PreDestroy()
		{
			if( animAttrs_ != null ){
				for( int i = animAttrs_.Length - 1; i >= 0; --i ){
					if( animAttrs_[i] != null ){
						animAttrs_[i].PreDestroy();
						animAttrs_[i] = null;
					}
				}
				animAttrs_ = null;
			}

			attrKindToListIndexes_ = null;
		}

		//-------------------------------------------
		/// <summary>
		/// クローンを作成する
		/// </summary>
		public SpriteAnimNode	Clone()
		{
			SpriteAnimNode	dest = new SpriteAnimNode();
			Debug.Assert( dest != null );

			dest.nodeIndex_ = nodeIndex_;
			dest.attrNum_ = attrNum_;
			// Sized by attrNum_. The first attrNum_ source attributes must be non-null, and
			// attrNum_ 0 gives an empty array.
			dest.animAttrs_ = new SpriteAnimAttr[attrNum_];
			Debug.Assert( dest.animAttrs_ != null );
			for( int i = 0; i < attrNum_; ++i ){
				dest.animAttrs_[i] = animAttrs_[i].Clone();
			}
			// Always allocates SpriteAttributeKind.Num entries and reads that many from the
			// source, so the source table must be non-null and at least that long.
			dest.attrKindToListIndexes_ = new int[ ((int)SpriteAttributeKind.Num) ];
			Debug.Assert( dest.attrKindToListIndexes_ != null );
			for( int i = 0; i < ((int)SpriteAttributeKind.Num); ++i ){
				dest.attrKindToListIndexes_[i] = attrKindToListIndexes_[i];
			}

			return dest;
		}

		//-------------------------------------------
		//-------------------------------------------
		/// <summary>
		/// ノードインデックスを取得/設定する
		/// </summary>
		public int NodeIndex
		{
			get{ return nodeIndex_; }
			set{ nodeIndex_ = value; }
		}

		//-------------------------------------------
		/// <summary>
		/// アトリビュート数を取得/設定する
		/// </summary>
		public int AttrNum
		{
			get{ return attrNum_; }
			// Setting the count does not resize animAttrs_.
			set{ attrNum_ = value; }
		}

		//-------------------------------------------
		/// <summary>
		/// アニメアトリビュートを取得/設定する
		/// </summary>
		public SpriteAnimAttr[] AnimAttrs
		{
			get{ return animAttrs_; }
			set{ animAttrs_ = value; }
		}

		//-------------------------------------------
		/// <summary>
		/// アトリビュートのインデックス変換テーブルを取得/設定する
		/// </summary>
		public int[] AttrKindToListIndexes
		{
			get{ return attrKindToListIndexes_; }
			set{ attrKindToListIndexes_ = value; }
		}
	}
}
