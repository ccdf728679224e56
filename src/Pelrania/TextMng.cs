using UnityEngine;

namespace Pelrania{
	// 文言管理
	public abstract class TextMng {
		// 文言セット
		public enum TextSetID {
			Game,
		}

		// GameMain sets it at start-up.
		public static TextMng Instance { get; set; }

		// 文言を取得
		public static TextObj GetTextObj(string id, TextSetID textSetID = TextSetID.Game){
			return Instance.GetTextObjImpl(id, textSetID);
		}

		// 解放
		public virtual void PreDestroy(){
		}

		// 文言アセットを追加読み込み
		public virtual void LoadTextAsset(TextAsset asset, bool checkLocale = false){
		}

		public abstract TextObj GetTextObjImpl(string id, TextSetID textSetID);
	}	// class TextMng

}	// namespace
