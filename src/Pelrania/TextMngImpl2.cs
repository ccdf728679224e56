/*
 * Loads message texts from JSON text assets into a table keyed by message ID, each entry a TextObj
 * of pages. Construction at once loads the core file for the current locale. Later assets merge
 * in, and a repeated key replaces the earlier entry.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using solritor;
using UnityEngine;
using MiniJSON;

namespace Pelrania{
	// 文言管理仕様2
	public class TextMngImpl2 : Pelrania.TextMng {
		public TextMngImpl2(){
			Init();
		}
		
		// 解放
		override public void PreDestroy(){
			Term();
		}

		// 初期化
		private void Init(){

			// コアメッセージを読み込み
			var asset = Resources.Load<TextAsset>(CoreMessageFolder + "/" + LocaleManager.GetLocale() + "/" + CoreMessageFileName);
			solritor.Debug.Assert( asset != null);
			LoadTextAsset( asset as TextAsset, false);
		}
		
		// 終了
		private void Term(){	
		}

		override public void LoadTextAsset(TextAsset asset, bool checkLocale = false)
		{
			if ( asset == null) {
				return;
			}
			
			var jsonMessages = Json.Deserialize( asset.text) as IDictionary;
			
			foreach( var k in jsonMessages.Keys){
				TextObj textObj = new TextObj();			
				// Each value must be a JSON array of strings, and each string becomes one page.
				textObj.InitFromList( ((IList)jsonMessages[k]).Cast<string>());
                messages[k.ToString()] = textObj;		
			}
		}

		private static readonly string CoreMessageFolder = "message";
		private static readonly string CoreMessageFileName = "Core"; 

		override public TextObj GetTextObjImpl( string messageID, TextSetID textSetID)
		{
			// An unknown ID gives a fresh empty TextObj, whose GetDispText returns an empty
			// string.
			return (messages.ContainsKey( messageID)) ? messages[messageID] : new TextObj();
		}

		private Dictionary<string, TextObj> messages = new Dictionary<string, TextObj>();


	}	// class TextMngImpl2

}	// namespace
