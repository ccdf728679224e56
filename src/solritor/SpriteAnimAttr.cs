/*
 * Holds one animated attribute of a node: its SpriteAttributeKind and the SpriteAnimKey entries
 * that drive it. PreDestroy releases every key in the array, while Clone deep-copies exactly
 * keyNum_ keys.
 */
using UnityEngine;

namespace solritor
{
	/// <summary>
	/// アニメアトリビュート
	/// </summary>
	public class SpriteAnimAttr
	{
		SpriteAttributeKind	attrKind_;					// アトリビュート種別
		int					keyNum_;					// 鍵数
		SpriteAnimKey[]		animKeys_;					// 鍵情報

		//-------------------------------------------
		// コンストラクタ/デストラクタ
		//-------------------------------------------
		public SpriteAnimAttr()
		{
			// Starts as Invalid until a kind is assigned through AttrKind.
			attrKind_ = SpriteAttributeKind.Invalid;
			keyNum_ = 0;
			animKeys_ = null;
		}
		//-------------------------------------------
		/// <summary>
		/// 前削除
		/// </summary>
		public void	PreDestroy()
		{
			if( animKeys_ != null ){
				for( int i = animKeys_.Length - 1; i >= 0; --i ){
					if( animKeys_[i] != null ){
						animKeys_[i].PreDestroy();
						animKeys_[i] = null;
					}
				}
				animKeys_ = null;
			}
		}

		//-------------------------------------------
		/// <summary>
		/// クローンを作成する
		/// </summary>
		public SpriteAnimAttr	Clone()
		{
			SpriteAnimAttr dest = new SpriteAnimAttr();
			Debug.Assert( dest != null );

			dest.attrKind_ = attrKind_;
			dest.keyNum_ = keyNum_;
			// Allocates keyNum_ slots whatever the source array holds. With keyNum_ 0 the clone
			// gets an empty array; otherwise the first keyNum_ source keys must be non-null.
			dest.animKeys_ = new SpriteAnimKey[keyNum_];
			Debug.Assert( dest.animKeys_ != null );
			for( int i = 0; i < keyNum_; ++i ){
				dest.animKeys_[i] = animKeys_[i].Clone();
			}

			return dest;
		}

		//-------------------------------------------
		//-------------------------------------------
		/// <summary>
		/// アトリビュート種別を取得/設定する
		/// </summary>
		public SpriteAttributeKind AttrKind
		{
			get{ return attrKind_; }
			set{ attrKind_ = value; }
		}
		//-------------------------------------------
		/// <summary>
		/// 鍵数を取得/設定する
		/// </summary>
		public int KeyNum
		{
			get{ return keyNum_; }
			// Changing the count does not resize animKeys_.
			set{ keyNum_ = value; }
		}
		//-------------------------------------------
		/// <summary>
		/// 鍵情報を取得/設定する
		/// </summary>
		public SpriteAnimKey[] AnimKeys
		{
			get{ return animKeys_; }
			set{ animKeys_ = value; }
		}
	}

}
