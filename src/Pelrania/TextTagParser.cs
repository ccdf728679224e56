/*
 * Expands tags in message text. "$" plus one digit is replaced by one of ten preset strings set
 * beforehand, "$(" through the next ")" is removed, and any other "$" is kept. Untagged text is
 * copied in runs between tags.
 */
using System.Text;
using solritor;

namespace Pelrania {
	// テキストのタグを解析する君
	public class TextTagParser {
		public TextTagParser () {
			Init();
		}

		public void PreDestroy() {
			Term();
		}

		// 初期化
		private void Init() {
			presetTextList_ = new string[ PRESET_TEXT_MAX];
			Debug.Assert( presetTextList_ != null);
		}

		// 終了
		private void Term(){
			if( presetTextList_ != null){
				for( int i = PRESET_TEXT_MAX - 1; i >= 0; i--){
					presetTextList_[i] = null;
				}
				presetTextList_ = null;
			}
		}

		// メッセージタグを解析して表示テキストを作成する。
		public string ParseText(  string srcText) {
			StringBuilder builder = new StringBuilder();
			ParseImpl( builder, srcText);
			
			return builder.ToString();
		}
		
		// 解析実体
		private void ParseImpl( StringBuilder builder, string srcText) {
			Debug.Assert( builder != null);
			Debug.Assert( srcText != null);

			builder.Length = 0;

			int srcLen = srcText.Length;
			int rdPos = 0;
			// wtPos marks the first character not yet copied, and rdPos scans ahead. The run
			// between them is flushed whenever a tag starts or the input ends.
			int wtPos = 0;
			while( rdPos < srcLen ) {
				char ch = srcText[ rdPos];
				if ( ch == '$') {
					int align4chrPos = rdPos;
					// 追記するテキストが残っていたら
					if ( rdPos - wtPos > 0) {
						for( int i = wtPos; i < rdPos; i++) {
							builder.Append( srcText[ i]);
						}
						wtPos = rdPos;
					}
					char nextCh = ( align4chrPos + 1 < srcLen) ? srcText[align4chrPos+1] : '\0';
					// $のあとに1ケタの数字がある場合は特殊文字
					if ( nextCh >= '0' && nextCh < ':') {
						int no = nextCh - '0';
						// テキストが登録されていたら
						if ( presetTextList_[ no] != null) {
							builder.Append( presetTextList_[ no]);
						}
						rdPos = align4chrPos + 2;
						wtPos = rdPos;
					}
					else if ( nextCh == '(') {
						int cnt = rdPos + 1;
						// If there is no closing ")", everything to the end of the text is
						// dropped.
						for( ; cnt < srcLen; cnt++){
							// ')'が見つかったら終わり
							if ( srcText[ cnt] == ')') {
								cnt++;
								break;
							}					
						}
						rdPos = cnt;
						wtPos = rdPos;
					}
					else {
						// wtPos stays on this "$", so it is copied along with the following run.
						rdPos++;
					}
				}
				else {
					rdPos++;
				}
			}
			if ( rdPos > wtPos) {
				for( int i = wtPos; i < rdPos; i++) {
					builder.Append(srcText[ i]);
				}
			}			
		}

		// プリセットテキストを全てクリアする。
		public void ClearPresetTextAll() {
			for( int i = 0; i < PRESET_TEXT_MAX; i++){
				SetPresetText( i, null);
			} 
		}
		
		// プリセットテキストを設定する。
		public void SetPresetText( int presetNo, string presetText) {
			Debug.Assert( presetNo >= 0 && presetNo < PRESET_TEXT_MAX);
			if ( presetNo >= 0 && presetNo < PRESET_TEXT_MAX ) {
				presetTextList_[ presetNo] = presetText;
			}
		}
	
		// プリセットテキストを取得する。
		public string GetPresetText( int presetNo) {
			Debug.Assert( presetNo >= 0 && presetNo < PRESET_TEXT_MAX);
			if ( presetNo >= 0 && presetNo < PRESET_TEXT_MAX ) {
				return presetTextList_[ presetNo];
			}
			return null;
		}

		// プリセット番号（$0〜$2）
		public static class PresetText { public const int One = 0, Two = 1, Three = 2; }

		/// <summary>
		/// There is one slot per digit after "$", and PresetText names only the first three.
		/// </summary>
		private static readonly int PRESET_TEXT_MAX = 10;
		private string[] presetTextList_;
	}	// class TextTagParser
}	// namespace
