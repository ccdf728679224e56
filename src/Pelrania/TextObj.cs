/*
 * Holds one message as an ordered list of page strings, and reads any out-of-range page number as
 * an empty string instead of failing.
 */
using System;
using System.Collections.Generic;

namespace Pelrania{

	// テキストオブジェクト
	public class TextObj {
		public TextObj(){
			textList_ = new List<string>();
		}
		
		// リストから初期化
		public void InitFromList( IEnumerable<string> messages){
			// This appends, so a second call adds pages after the existing ones.
			textList_.AddRange( messages);
		}

		// ページの数を取得
		public int GetPageNum(){	
			return textList_.Count;
		}
		
		// 文字列を取得
		public string GetDispText( int pageNo = 0)
		{
			if ( pageNo >= 0 && pageNo < textList_.Count) {
				return textList_[pageNo];
			}
			return string.Empty;
		}

		// メンバ変数
		private List<string> textList_;
	}	// class TextObj

}	// namespace
