/*
 * Keeps the player's save state in static fields and writes it to two files under Unity's
 * persistent data path: a main JSON file and a file of recent dungeon events. Callers fill the
 * state through the Set methods and AddDungeonEvent, then call Save. Load reads both files back
 * into the same fields, and Clear or Delete empties them. Dungeon progress and the event file are
 * stored as UTF-8 JSON compressed with GZip and then Base64-encoded, while the other sections are
 * plain nested JSON. The two event lists hold the same events, one as objects for lookup and one
 * as JSON strings for saving.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using solritor;
using Pelrania;
using MiniJSON;
using ICSharpCode.SharpZipLib.GZip;

namespace Pelrania {
/// <summary>
/// ゲームのセーブとロード
/// </summary>
public class GameSave
{
	/// <summary>
	/// Empty string, not null, means no player; SaveMain writes it under "id" and Clear resets it
	/// to empty.
	/// </summary>
	static string playerID_                                     = string.Empty;
	/// <summary>
	/// Saved compressed under "dungeonProgress"; CompareDungeonProgressTo reads its "dungeon",
	/// "battleIndex" and "turnIndex" entries.
	/// </summary>
	static Dictionary<string, object>   dungeonProgress_        = new Dictionary<string, object>();
    /// <summary>
    /// Holds at most 10 events, oldest first, as filled by AddDungeonEvent or LoadEvent;
    /// SearchDungeonEventByKey looks through it.
    /// </summary>
    static List<object> dungeonEvents_                          = new List<object>();
    /// <summary>
    /// Same events as dungeonEvents_, in the same order, already serialized to JSON so SaveEvent
    /// can join them without serializing them again.
    /// </summary>
    static List<string> dungeonEventStrings_                    = new List<string>();

	static Dictionary<string, object>   equippedEquipments_     = new Dictionary<string, object>();
	
	static Dictionary<string, object>   replicas_               = new Dictionary<string, object>();
	
	static Dictionary<string, object>   options_                = new Dictionary<string, object>();
	/// <summary>
	/// Typed int, unlike the other maps, so LoadMain converts each stored number through int.Parse.
	/// </summary>
	static Dictionary<string, int>      counters_				= new Dictionary<string, int>();

    /// <summary>
    ///  プレイヤーID
    /// </summary>
	public static string PlayerID
	{
		get{ return playerID_;}
		set{ playerID_ = value;}
	}

    public static bool IsPlayerIDValid()
    {
        // Null and empty both count as no ID.
        return !string.IsNullOrEmpty(playerID_);
    }

    /// <summary>
    /// ダンジョン進行度を表す文字列
    /// </summary>
    public static Dictionary<string, object> DungeonProgress
    {
        get { return dungeonProgress_;}
        private set { dungeonProgress_ = value; }
    }

    /// <summary>
    /// 直近で受け取った優先タイムライン10個
    /// </summary>
    private static List<object> DungeonEvents
    {
        get { return dungeonEvents_; }
        set { dungeonEvents_ = value; }
    }

    /// <summary>
    /// 直近で受け取った優先タイムライン10個
    /// </summary>
    private static List<string> DungeonEventStrings
    {
        get { return dungeonEventStrings_; }
        set { dungeonEventStrings_ = value; }
    }

    /// <summary>
    /// 装備キャラクタのリスト
    /// </summary>
	public static Dictionary<string, object> EquippedEquipments
	{
		get{ return equippedEquipments_;}
        private set { equippedEquipments_ = value; }
	}

    /// <summary>
    /// 履歴クエリパラメータ
    /// </summary>
	public static Dictionary<string, object> Replicas
	{
		get{ return replicas_;}
        private set { replicas_ = value; }
	}

    /// <summary>
    /// オプション
    /// </summary>
    public static Dictionary<string, object> Options
	{
		get{ return options_;}
        private set { options_ = value; }
	}

    /// <summary>
    /// ダンジョン進行度を表す文字列を追加
    /// </summary>
    /// <param name="key">キー</param>
    /// <param name="value">値</param>
	public static void SetDungeonProgress( string key, object value )
	{
		// Null or empty keys are ignored. An existing key is overwritten instead of added again,
		// so Dictionary.Add never meets a duplicate here.
		if( string.IsNullOrEmpty(key) ) return;
		
		if ( dungeonProgress_ != null ) {
			// データチェック
			if ( dungeonProgress_.ContainsKey(key) ) {
				dungeonProgress_[key] = value;
			} else {
				dungeonProgress_.Add(key, value);
			}
		}
	}

    /// <summary>
    /// ダンジョン進行度を表す文字列を取得
    /// </summary>
    /// <param name="key">キー</param>
    /// <returns>値</returns>
	public static object GetDungeonProgress( string key )
	{
		// Null comes back for a null or empty key, for a missing key and for a key stored with a
		// null value, so callers cannot tell these apart.
		if( string.IsNullOrEmpty(key) ) return null;
		
		if ( dungeonProgress_ != null && dungeonProgress_.ContainsKey(key) ) {
			return dungeonProgress_[key];
		}
		
		return null;
	}

    /// <summary>
    /// ダンジョン進行度を表す文字列を直近で受け取った①つと比較
    /// </summary>
    /// <param name="dic">データ</param>
    /// <returns>比較結果</returns>
    public static int CompareDungeonProgressTo(IDictionary dic)
    {
        // The result works like a comparer: positive when the stored progress is ahead of dic,
        // negative when behind, and zero when they are equal or both empty. A non-empty side
        // always ranks above an empty one (1 or -1).
        if (dungeonProgress_ != null && dungeonProgress_.Count > 0) {
            if (dic != null && dic.Count > 0) {
                // ダンジョン: 開始時刻,戦闘回数,そのターン数
                IDictionary dungeonSrc = GetDungeonProgress("dungeon") as IDictionary;
                IDictionary dungeonDst = (dic.Contains("dungeon")) ? dic["dungeon"] as IDictionary : null;

                // A side without a start time keeps DateTime(0), so it sorts before any real start
                // time.
                DateTime timeSrc = new DateTime(0);
                DateTime timeDst = new DateTime(0);

                if (dungeonSrc != null && dungeonSrc.Contains("startTime")) {
                    timeSrc = TimelineDataHelper.GetDateTimeByNetString(dungeonSrc["startTime"].ToString()).ToLocalTime();
                }
                if (dungeonDst != null && dungeonDst.Contains("startTime")) {
                    timeDst = TimelineDataHelper.GetDateTimeByNetString(dungeonDst["startTime"].ToString()).ToLocalTime();
                }
                // Start time decides first; only equal times fall through to the battle index and
                // then to the turn index.
                if (timeSrc != timeDst) {
                    return DateTime.Compare(timeSrc, timeDst);
                }

                object valueSrc = GetDungeonProgress("battleIndex");
                object valueDst = (dic.Contains("battleIndex")) ? dic["battleIndex"] : null;
                // Missing values count as 0, and values are parsed from their text, so a number or
                // a string such as "3" both work. Example: same start time, battleIndex 3 here and
                // 5 in dic gives 3 - 5 = -2.
                int numSrc = (valueSrc != null) ? int.Parse(valueSrc.ToString()) : 0;
                int numDst = (valueDst != null) ? int.Parse(valueDst.ToString()) : 0;
                if (numSrc != numDst) {
                    return numSrc - numDst;
                }

                valueSrc = GetDungeonProgress("turnIndex");
                valueDst = (dic.Contains("turnIndex")) ? dic["turnIndex"] : null;
                numSrc = (valueSrc != null) ? int.Parse(valueSrc.ToString()) : 0;
                numDst = (valueDst != null) ? int.Parse(valueDst.ToString()) : 0;
                // Equal turn indexes leave the branch and end in the final return of 0.
                if (numSrc != numDst) {
                    return numSrc - numDst;
                }
            } else {
                return 1;
            }
        }
        else if (dic != null && dic.Count > 0) {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// イベント追加
    /// </summary>
    public static void AddDungeonEvent(IDictionary timelineEvent)
    {
        if (dungeonEvents_ != null) {
            dungeonEvents_.Add(timelineEvent);
            // Trims from the front to keep the newest 10. After an 11th add, Count - 10 = 1, so
            // only the oldest entry is dropped.
            if (dungeonEvents_.Count > 10) {
                dungeonEvents_.RemoveRange(0, dungeonEvents_.Count - 10);
            }
        }
        if (dungeonEventStrings_ != null) {
            // for save
            dungeonEventStrings_.Add(Json.Serialize(timelineEvent));
            if (dungeonEventStrings_.Count > 10) {
                dungeonEventStrings_.RemoveRange(0, dungeonEventStrings_.Count - 10);
            }
        }
        if (dungeonEvents_ != null && dungeonEventStrings_ != null) {
            Debug.Assert(dungeonEvents_.Count == dungeonEventStrings_.Count);
        }
    }

    /// <summary>
    /// イベント取得
    /// </summary>
    public static IDictionary SearchDungeonEventByKey(string timelineKey)
    {
        if (dungeonEvents_ != null) {
            foreach (var evt in dungeonEvents_) {
                // Only entries that are exactly Dictionary<string, object> can match; other
                // IDictionary types added through AddDungeonEvent are skipped. The "key" value is
                // compared by its ToString text, and the oldest match wins.
                Dictionary<string, object> dictionary = evt as Dictionary<string, object>;
                if (dictionary != null && dictionary.ContainsKey("key")) {
                    if (dictionary["key"].ToString() == timelineKey) {
                        return dictionary;
                    }
                }
            }
        }
        return null;
    }

	/// <summary>
	/// 装備キャラクタのリストを追加
	/// </summary>
	/// <param name="job">職業</param>
	/// <param name="value">値</param>
	public static void SetEquippedEquipments( PlayerJob job, object value )
	{
		if ( equippedEquipments_ != null ) {
			// The enum member name is the key, so saved entries stay under whatever name the
			// PlayerJob member had when they were written.
			string key = job.ToString();
			
			// データチェック
			if ( equippedEquipments_.ContainsKey(key) ) {
				equippedEquipments_[key] = value;
			} else {
				equippedEquipments_.Add(key, value);
			}
		}
	}

	/// <summary>
	/// 装備キャラクタのリストを取得
	/// </summary>
	/// <param name="job">職業</param>
	/// <returns>値</returns>
	public static object GetEquippedEquipments( PlayerJob job )
	{
		if ( equippedEquipments_ != null ) {
			string key = job.ToString();
			
			if ( equippedEquipments_.ContainsKey(key) ) {
				return equippedEquipments_[key];
			}
		}
		
		return null;
	}

	/// <summary>
	/// 履歴クエリパラメータを追加
	/// </summary>
	/// <param name="key">キー</param>
	/// <param name="value">値</param>
	public static void SetReplica( string key, object value )
	{
		// Same overwrite-or-add rule as SetDungeonProgress, applied to the map that SaveMain
		// writes as a plain nested object.
		if( string.IsNullOrEmpty(key) ) return;
		
		if ( replicas_ != null ) {
			// データチェック
			if ( replicas_.ContainsKey(key) ) {
				replicas_[key] = value;
			} else {
				replicas_.Add(key, value);
			}
		}
	}

	/// <summary>
	/// 履歴クエリパラメータを取得
	/// </summary>
	/// <param name="key">キー</param>
	/// <returns>値</returns>
	public static object GetReplica( string key )
	{
		if( string.IsNullOrEmpty(key) ) return null;
		
		if ( replicas_ != null && replicas_.ContainsKey(key) ) {
			return replicas_[key];
		}
		
		return null;
	}

    /// <summary>
    /// オプションを追加
    /// </summary>
    /// <param name="flagKey">キー</param>
    /// <param name="flagValue">値</param>
	public static void SetOption( string flagKey, bool flagValue )
    {
		if( string.IsNullOrEmpty(flagKey) ) return;
		
		if ( options_ != null ) {
			// データチェック
			if ( options_.ContainsKey(flagKey) ) {
				options_[flagKey] = flagValue;
			} else {
				options_.Add(flagKey, flagValue);
			}
		}
	}

    /// <summary>
    /// オプションを取得
    /// </summary>
    /// <param name="flagKey">キー</param>
	public static bool GetOption( string flagKey )
    {
		if( string.IsNullOrEmpty(flagKey) ) return false;
		
		if ( options_ != null && options_.ContainsKey(flagKey) ) {
			// The direct cast needs the stored value to be a bool. A missing key or an empty key
			// reads as false.
			return (bool)options_[flagKey];
		}
		
		return false;
	}

    /// <summary>
    /// カウンタを追加
    /// </summary>
    /// <param name="flagKey">キー</param>
    /// <param name="num">値</param>
    public static void SetCounter(string flagKey, int num)
    {
		// データチェック
		if ( counters_.ContainsKey(flagKey) ) {
			// The key is not checked here as it is in the other setters; a null key reaches the
			// dictionary, which throws ArgumentNullException.
			counters_[flagKey] = num;
		} else {
			counters_.Add(flagKey, num);
		}
	}
	
    /// <summary>
    /// カウンタを取得
    /// </summary>
    /// <param name="flagKey">キー</param>
	public static int GetCounter( string flagKey )
    {
		// A missing key reads as 0, the same as a counter set to 0.
		if ( counters_.ContainsKey(flagKey) ) {
			return counters_[flagKey];
		}

		return 0;
	}
	
	
	public static void Clear()
    {
        // The collections are emptied in place rather than replaced, so references already
        // returned by the public properties stay live and become empty.
        playerID_ = string.Empty;
        dungeonProgress_.Clear();
        dungeonEvents_.Clear();
        dungeonEventStrings_.Clear();
		equippedEquipments_.Clear();
		replicas_.Clear();
		options_.Clear();
		counters_.Clear();
	}
	
	/// <summary>
	/// ローカルデータ削除
	/// </summary>
	/// <returns>true 削除成功 / false 削除失敗</returns>
	public static bool Delete()
	{
		// メインファイルの削除
		if ( File.Exists(GetDataFilePath()) ) {
			// Each file is deleted only if it exists, and the in-memory state is cleared
			// afterwards. Every path that returns reports true.
			File.Delete( GetDataFilePath() );
			Debug.Print( "Delete OK" );
		}

        // イベントファイルを削除
        if (File.Exists(GetEventDataFilePath())) {
            File.Delete(GetEventDataFilePath());
            Debug.Print("Delete Event OK");
        }

		Clear();
		return true;
	}

	/// <summary>
	/// ローカルデータ保存
	/// </summary>
	/// <returns>true 保存成功 / false 保存失敗</returns>
    public static bool Save(bool isSaveEvent = false)
    {
        // The main file is always written, the event file only when isSaveEvent is true. The &=
        // keeps false if either write fails, but both writes are still attempted.
        bool retSave = true;

        // メイン保存
        retSave &= SaveMain();
        // イベント保存
        if (isSaveEvent) {
            retSave &= SaveEvent();
        }
        return retSave;
    }

    static bool SaveMain()
	{
		try
		{
			IDictionary saveData = new Dictionary<string, object>();

			saveData.Add( "id", playerID_ != null ? playerID_ : string.Empty );

			// Dungeon progress is embedded as a Base64 GZip string inside the main JSON, and
			// LoadMain reverses this through DecompressObject.
			string strDungeonProgress = CompressObject(dungeonProgress_);
			saveData.Add( "dungeonProgress", strDungeonProgress );
            
			saveData.Add( "equippedEquipments", equippedEquipments_ != null ? equippedEquipments_ : null );

			saveData.Add( "replicas", replicas_ != null ? replicas_ : null );

			saveData.Add( "options", options_ != null ? options_ : null );

			saveData.Add( "counters", counters_ != null ? counters_ : null );

			string strRawData = Json.Serialize( saveData );
			// The file gets the full JSON; only the console copy below is cut to 123 characters
			// plus "...". Only IOException is caught, so other exceptions reach the caller.
			File.WriteAllText( GetDataFilePath(), strRawData );

			// コンソールに文字列を出力
			if ( strRawData.Length > 123 ) strRawData = strRawData.Substring( 0, 123 ) + "...";
			Debug.Print( "Save OK : <color=green>" + strRawData + "</color>" );

			return true;
		}
		catch ( IOException e )
		{
			Debug.Print( "Save NG : <color=red>" + e.Message + "</color>" );
			return false;
		}
	}

    static bool SaveEvent()
	{
        try
        {
            StringBuilder sb = new StringBuilder();
            // Builds the {"events":[...]} document by joining the pre-serialized strings with
            // commas, so no serializer runs over the event objects here.
            sb.Append("{\"events\":[");
            if (dungeonEventStrings_ != null) {
                int count = dungeonEventStrings_.Count;
                for (int i = 0; i < count; ++i) {
                    sb.Append(dungeonEventStrings_[i]);
                    if (i < count - 1) {
                        sb.Append(",");
                    }
                }
            }
            sb.Append("]}");

            // A string passed to CompressObject is serialized as a JSON string literal before
            // compression. LoadEvent therefore decompresses back to that string and then
            // deserializes it a second time.
            string strRawData = CompressObject(sb.ToString());
            File.WriteAllText(GetEventDataFilePath(), strRawData);

            // コンソールに文字列を出力
            if (strRawData.Length > 123) strRawData = strRawData.Substring(0, 123) + "...";
            Debug.Print("Save Event OK : <color=green>" + strRawData + "</color>");

            return true;
        }
        catch (IOException e)
        {
            Debug.Print("Save Event NG : <color=red>" + e.Message + "</color>");
            return false;
        }
    }

    /// <summary>
    /// ローカルデータ読み込み
    /// </summary>
    /// <returns>true 読込成功 / false 読込失敗</returns>
    public static bool Load()
    {
        // Both loads run even when the first fails. A missing file, as on first launch, makes the
        // result false while the other part may still have loaded.
        bool retLoad = true;

        // メイン読み込み
        retLoad &= LoadMain();
        // イベント読み込み
        retLoad &= LoadEvent();

        return retLoad;
    }

    static bool LoadMain()
    {
		try
        {
            // Without a file nothing is read, and the fields keep their current contents.
            if (!File.Exists(GetDataFilePath())) {
                // 初回
                return false;
            }

            string strRawData = File.ReadAllText(GetDataFilePath());

            // The file must hold a JSON object, or the cast throws; only IOException is caught
            // below.
            IDictionary saveData = (IDictionary)Json.Deserialize(strRawData);

			if ( saveData.Contains("id") ) {
				string tmp = saveData["id"].ToString();
				playerID_ = (tmp != null) ? tmp : string.Empty;
			}
			else {
				playerID_ = string.Empty;
			}

			// Each section is cleared before it is refilled, so a section missing from the file
			// ends up empty instead of keeping old values.
			dungeonProgress_.Clear();
			if ( saveData.Contains("dungeonProgress") ) {
                Dictionary<string, object> dic = null;
                try {
                    // When the stored value is a nested object rather than Base64 text, its
                    // ToString is a type name that is not valid Base64. FromBase64String then
                    // throws FormatException, and the catch reads the object directly.
                    object decomp = DecompressObject(saveData["dungeonProgress"].ToString());
                    dic = decomp as Dictionary<string, object>;
                }
                catch (FormatException) {
                    // Magic Nummerが使われてたら解凍済みJson
                    // 二度目は通らない
                    dic = saveData["dungeonProgress"] as Dictionary<string, object>;
                }
                if (dic != null) {
                    foreach (var data in dic) {
                        dungeonProgress_.Add(data.Key, data.Value);
                    }
                }
			}
            
			equippedEquipments_.Clear();
			if ( saveData.Contains("equippedEquipments") ) {
				Dictionary<string, object> dic = saveData["equippedEquipments"] as Dictionary<string, object>;
				foreach ( KeyValuePair<string, object> data in dic ) {
					equippedEquipments_.Add(data.Key, data.Value);
				}
			}
			
			replicas_.Clear();
			if ( saveData.Contains("replicas") ) {
				Dictionary<string, object> dic = saveData["replicas"] as Dictionary<string, object>;
				foreach ( KeyValuePair<string, object> data in dic ) {
					replicas_.Add(data.Key, data.Value);
				}
			}
			
			options_.Clear();
			if ( saveData.Contains("options") ) {
				Dictionary<string, object> dic = saveData["options"] as Dictionary<string, object>;
				foreach ( KeyValuePair<string, object> data in dic ) {
					options_.Add(data.Key, data.Value);
				}
			}
			
			counters_.Clear();
			if ( saveData.Contains("counters") ) {
				Dictionary<string, object> dic = saveData["counters"] as Dictionary<string, object>;
				foreach ( KeyValuePair<string, object> data in dic ) {
					// Parsing through the text accepts whatever numeric type the JSON reader
					// produced.
					counters_.Add(data.Key, int.Parse(data.Value.ToString()));
				}
			}

            // コンソールに文字列を出力
            if (strRawData.Length > 123) strRawData = strRawData.Substring(0, 123) + "...";
            Debug.Print("Load OK : <color=green>" + strRawData + "</color>");

			return true;
		}
        catch (IOException e)
        {
			Debug.Print( "Load NG : <color=red>" + e.Message + "</color>" );
			return false;
		}
	}

    static bool LoadEvent()
    {
        try {
            if (!File.Exists(GetEventDataFilePath())) {
                // 初回
                return false;
            }

            string strRawData = File.ReadAllText(GetEventDataFilePath());
            try {
                // The file normally holds Base64 GZip text that decompresses to a JSON string.
                // Text that is not Base64, such as plain JSON, makes FromBase64String throw
                // FormatException and is parsed as it stands.
                strRawData = (string)DecompressObject(strRawData);
            }
            catch (FormatException) {
                // Magic Nummerが使われてたら解凍済みJson
                // 二度目は通らない
            }
            IDictionary saveData = (IDictionary)Json.Deserialize(strRawData);

            // Both lists are rebuilt together from the same array, keeping the same length and
            // order. The 10-entry limit of AddDungeonEvent is not applied here.
            dungeonEvents_.Clear();
            dungeonEventStrings_.Clear();
            if (saveData.Contains("events")) {
                List<object> dic = saveData["events"] as List<object>;
                dungeonEvents_.AddRange(dic);
                foreach (var data in dic) {
                    dungeonEventStrings_.Add(Json.Serialize(data));
                }
            }

            // コンソールに文字列を出力
            if (strRawData.Length > 123) strRawData = strRawData.Substring(0, 123) + "...";
            Debug.Print("Load Event OK : <color=green>" + strRawData + "</color>");

            return true;
        }
        catch (IOException e) {
            Debug.Print("Load Event NG : <color=red>" + e.Message + "</color>");
            return false;
        }
    }

    static string GetDataFilePath()
	{
		// persistentDataPath is Unity's per-application writable folder, and both save files sit
		// side by side in it.
		return UnityEngine.Application.persistentDataPath + "/PelraniaPrefs.bin";
	}

    static string GetEventDataFilePath()
	{
		return UnityEngine.Application.persistentDataPath + "/PelraniaPrefs_Event.bin";
	}

    static string CompressObject(object obj)
    {
        // Steps are JSON text, UTF-8 bytes, GZip, then a Base64 string; DecompressObject runs the
        // same steps backwards.
        string serializedText = Json.Serialize(obj);
        UnityEngine.Debug.Log("Unzipped length: " + serializedText.Length);

        MemoryStream ms = new MemoryStream();
        GZipOutputStream zipStream = new GZipOutputStream(ms);

        byte[] buffer = Encoding.UTF8.GetBytes(serializedText);
        zipStream.Write(buffer, 0, buffer.Length);
        // Finish writes the GZip trailer without closing the MemoryStream. The position reset lets
        // Read copy the whole buffer from its start.
        zipStream.Finish();
        ms.Position = 0;

        byte[] compressed = new byte[ms.Length];
        ms.Read(compressed, 0, compressed.Length);

        serializedText = Convert.ToBase64String(compressed);
        UnityEngine.Debug.Log("Zipped length: " + serializedText.Length);

        zipStream.Close();
        zipStream.Dispose();
        ms.Close();
        ms.Dispose();

        return serializedText;
    }

    static object DecompressObject(string base64String)
    {
        // Null or empty input yields null without going through Base64 or GZip.
        if (string.IsNullOrEmpty(base64String)) {
            return null;
        }
        UnityEngine.Debug.Log("Zipped length: " + base64String.Length);


        byte[] bin = Convert.FromBase64String(base64String);
        MemoryStream ms = new MemoryStream(bin);
        GZipInputStream zipStream = new GZipInputStream(ms);

        StringBuilder sb = new StringBuilder();
        Decoder decoder = Encoding.UTF8.GetDecoder();
        int cnt = 0;
        // Reads until Read returns 0; each 4096-byte chunk goes through one stateful decoder, so a
        // multi-byte UTF-8 character split across chunks is kept whole.
        do {
            byte[] buffer = new byte[4096];
            cnt = zipStream.Read(buffer, 0, buffer.Length);
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(cnt)];
            int charCount = decoder.GetChars(buffer, 0, cnt, chars, 0);
            sb.Append(chars, 0, charCount);
        }
        while (cnt > 0);
        string serializedText = sb.ToString();
        zipStream.Close();
        zipStream.Dispose();
        ms.Close();
        ms.Dispose();

        UnityEngine.Debug.Log("Unzipped length: " + serializedText.Length);
        // The result is whatever MiniJSON builds: a dictionary for a JSON object, or a plain
        // string when a string was compressed, as SaveEvent does.
        return Json.Deserialize(serializedText);
    }
}
}
