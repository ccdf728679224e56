/*
 * Stores a player's event flags as a string-keyed map of loosely typed values and sends them to
 * the server. The static methods fetch the current player from PlayerMng and forward to that
 * player's EventFlag instance, so they act on whichever player is current at call time. Reads
 * convert stored values through their string form, so a value stored as one type can be read as
 * another compatible type. Upload methods build an update request, attach HandleUploadFlagResponse
 * as its callback and hand it to the network service. The server reply then refreshes the player's
 * completed and current quests.
 */
using System.Collections;
using System.Collections.Generic;

namespace Pelrania
{
	/// <summary>
	/// イベントフラグクラス
	/// </summary>
	public class EventFlag
	{
		//-------------------------------------------
		// 変数
		//-------------------------------------------
		private Dictionary<string, object> eventFlags_	= new Dictionary<string, object>();								//!< イベントフラグ


		//-------------------------------------------
		// クラスメソッド
		//-------------------------------------------

		
		/// <summary>
		/// イベントフラグセット
		/// </summary>
		/// <param name="flagKey">フラグキー。</param>
		/// <param name="flagValue">フラグ値。</param>
		public static void Set(string flagKey, object flagValue)
		{
			var player = PlayerMng.GetInstance().MyPlayer;
			var tmpEventFlag = player.eventFlag;
			tmpEventFlag.SetFlag(flagKey, flagValue);
		}
		
		/// <summary>
		/// イベントフラグ取得(bool)
		/// </summary>
		/// <returns>フラグ取得結果。</returns>
		/// <param name="flagKey">フラグキー。</param>
		public static bool Get(string flagKey)
		{
			var player = PlayerMng.GetInstance().MyPlayer;
			var tmpEventFlag = player.eventFlag;
			return tmpEventFlag.GetFlag(flagKey);
		}

		/// <summary>
		/// イベントフラグ取得(object)
		/// </summary>
		/// <returns>フラグ取得結果。</returns>
		/// <param name="flagKey">フラグキー。</param>
		public static T Get<T>(string flagKey)
		{
			var player = PlayerMng.GetInstance().MyPlayer;
			var tmpEventFlag = player.eventFlag;
			
			return tmpEventFlag.GetFlag<T>(flagKey);
		}
		
		/// <summary>
		/// イベントフラグ値取得取得
		/// </summary>
		/// <returns>フラグ取得結果。</returns>
		/// <param name="flagKey">フラグキー。</param>
		/// <param name="value">対応するフラグ値。</param>
		public static bool GetValue(string flagKey, out object value)
		{
			var player = PlayerMng.GetInstance().MyPlayer;
			var tmpEventFlag = player.eventFlag;
			return tmpEventFlag.GetFlagValue(flagKey, out value);
		}

		/// <summary>
		/// イベントフラグ削除
		/// </summary>
		/// <param name="flagKey">フラグキー。</param>
		public static void Delete(string flagKey)
		{
			var player = PlayerMng.GetInstance().MyPlayer;
			var tmpEventFlag = player.eventFlag;
			tmpEventFlag.DeleteFlag(flagKey);
		}

		/// <summary>
		/// 非同期パーティーイベント用のイベントフラグをリセットする
		/// </summary>
		public static void ResetAll()
		{
			// Runs the reset on the current player's flags, which also sets the two training flags
			// back to true.
			var player = PlayerMng.GetInstance().MyPlayer;
			var tmpEventFlag = player.eventFlag;
			tmpEventFlag.ResetAllFlags();
		}
		
		
		/// <summary>
		/// Unlike ResetAll, this removes every key, so afterwards bool reads return false and typed
		/// reads return default(T).
		/// </summary>
		public static void Clear()
		{
			var player = PlayerMng.GetInstance().MyPlayer;
			var tmpEventFlag = player.eventFlag;
			tmpEventFlag.ClearFlags();
		}
		
		/// <summary>
		/// Sends every flag in a single request.
		/// </summary>
		public static bool Upload()
		{
			var player = PlayerMng.GetInstance().MyPlayer;
			var tmpEventFlag = player.eventFlag;
			return tmpEventFlag.UploadFlags();
		}
		
		public static bool Upload(string flagKey)
		{
			var player = PlayerMng.GetInstance().MyPlayer;
			var tmpEventFlag = player.eventFlag;
			return tmpEventFlag.UploadFlag(flagKey);
		}

		public static bool Upload(List<string> flagKeys)
		{
			var player = PlayerMng.GetInstance().MyPlayer;
			var tmpEventFlag = player.eventFlag;
			return tmpEventFlag.UploadFlag(flagKeys);
		}
		
		//-------------------------------------------
		// メソッド
		//-------------------------------------------
		
		/// <summary>
		/// イベントフラグセット
		/// </summary>
		/// <param name="flagKey">イベントフラグのキー。</param>
		/// <param name="flagValue">セットする値。</param>
		public void SetFlag(string flagKey, object flagValue)
		{
			// Null or empty keys are ignored without any error.
			if (string.IsNullOrEmpty(flagKey))
			{
				return;
			}
			
			if (eventFlags_ != null)
			{
				// Overwrites the value of an existing key, or adds the key if it is new.
				if (eventFlags_.ContainsKey(flagKey) == true)
				{
					eventFlags_[flagKey] = flagValue;
				}
				else
				{
					eventFlags_.Add(flagKey, flagValue);
				}
			}
		}
		
		/// <summary>
		/// イベントフラグ取得(bool)
		/// </summary>
		/// <returns>イベントフラグがオンかオフか。</returns>
		/// <param name="flagKey">取得するイベントフラグのキー。</param>
		public bool GetFlag(string flagKey)
		{
			object value;
			if (GetFlagValue(flagKey, out value) == true)
			{
				// Parses the value's string form, so a stored true or "True" reads as true, and a
				// missing key reads as false. A value whose text is not a bool, such as 1, makes
				// bool.Parse throw FormatException.
				return bool.Parse(value.ToString());
			}
			return false;
		}

		/// <summary>
		/// イベントフラグ取得(object)
		/// </summary>
		/// <returns>イベントフラグがオンかオフか。</returns>
		/// <param name="flagKey">取得するイベントフラグのキー。</param>
		public T GetFlag<T>(string flagKey)
		{
			object value;
			if (GetFlagValue(flagKey, out value) == true)
			{
				System.Type type = typeof(T);
				// Integer targets go through double first, so text such as "3.0" or "3.7" converts
				// where a direct string-to-int conversion would throw. The double-to-int step
				// rounds, so "3.7" gives 4.
				if( (typeof(T) == typeof(System.Int32)) || (typeof(T) == typeof(System.Int64))){
					return (T)System.Convert.ChangeType( System.Convert.ChangeType( value.ToString(), typeof(double) ), type);
				}
				else{
					// Other types convert straight from the string, for example "1.5" to float or
					// "True" to bool.
					return (T)System.Convert.ChangeType( value.ToString(), type);
				}
			}
			// A missing key gives default(T), which is 0, false or null.
			return default(T);
		}

		/// <summary>
		/// Shared lookup behind both GetFlag overloads. It returns true with the stored value;
		/// otherwise it returns false and sets value to string.Empty rather than null.
		/// </summary>
		public bool GetFlagValue(string flagKey, out object value)
		{
			if (string.IsNullOrEmpty(flagKey) || eventFlags_ == null)
			{
				value = string.Empty;
				return false;
			}
			
			if (eventFlags_.ContainsKey(flagKey) == true)
			{
				value = eventFlags_[flagKey];
				return true;
			}
			else
			{
				value = string.Empty;
				return false;
			}
		}
		
		/// <summary>
		/// イベントフラグ削除
		/// </summary>
		/// <param name="flagKey">削除するイベントフラグのキー。</param>
		public void DeleteFlag(string flagKey)
		{
			if (string.IsNullOrEmpty(flagKey))
			{
				return;
			}
			
			if (eventFlags_ != null)
			{
				if (eventFlags_.ContainsKey(flagKey) == true)
				{
					eventFlags_.Remove(flagKey);
				}
			}
		}

		/// <summary>
		/// 非同期パーティーイベント用のフラグをリセットする
		/// </summary>
		public void ResetAllFlags()
		{
			if (eventFlags_ == null )
			{
				return;
			}
			// Keys are copied first because assigning through the indexer while enumerating the
			// Keys collection would invalidate the enumerator.
			List<string> keyCopyList = new List<string>(eventFlags_.Keys);
			foreach(var key in keyCopyList)
			{
				object originValue = eventFlags_[key];
				bool boolValue;
				// Each value is reset according to what its text parses as: true or "False"
				// becomes false, 12 or "0.5" becomes int 0, and anything else such as "abc"
				// becomes an empty string. Keys are kept; only values change.
				if (bool.TryParse(originValue.ToString(), out boolValue) == true)
				{
					eventFlags_[key] = false;
				}
				else
				{
					double doubleValue;
					if (double.TryParse(originValue.ToString(), out doubleValue) == true)
					{
						eventFlags_[key] = (int)0;
					}
					else
					{
						eventFlags_[key] = string.Empty;
					}
					
				}
			}
			
			// These are set after the loop so the two flags end as true instead of being reset
			// with the rest.
			SetFlag("TrainingPeriod", true);
			SetFlag("TrainingPeriodDrop", true);
		}

		/// <summary>
		/// イベントフラグをクリアする
		/// </summary>
		public void ClearFlags()
		{
			eventFlags_.Clear();
		}
		
		public bool UploadFlags()
		{
			// Returns true as soon as the request is handed over; the result does not wait for or
			// reflect the server reply.
			NetRequest request = NetRequestFactory.BuildUpdateEventFlagsRequest(PlayerMng.GetInstance().MyPlayer.PlayerID, eventFlags_, null);
			request.Callback += (response) => 
			{
				HandleUploadFlagResponse(response);
			};
			NetServiceLocator.GetService().SendRequest(request);
			
			solritor.Debug.Print("EventFlag Upload : <color=green>evnetFlags</color>");
			return true;
		}
		
		public bool UploadFlag(string flagKey)
		{
			// If the key is absent, nothing is sent and false is returned.
			if (eventFlags_.ContainsKey(flagKey))
			{
				// Only this key's current value goes into the request.
				Dictionary<string,object> singleFlag = new Dictionary<string, object>();
				singleFlag.Add(flagKey, eventFlags_[flagKey]);
				
				NetRequest request = NetRequestFactory.BuildUpdateEventFlagsRequest(PlayerMng.GetInstance().MyPlayer.PlayerID, singleFlag, null);
				request.Callback += (response) => 
				{
					HandleUploadFlagResponse(response);
				};
				NetServiceLocator.GetService().SendRequest(request);
				
				solritor.Debug.Print("EventFlag Upload : <color=green>" + flagKey + ":" + eventFlags_[flagKey].ToString() + "</color>");
				return true;
			}
			return false;
		}

		public bool UploadFlag(List<string> flagKeys)
		{
			Dictionary<string,object> uploadFlags = new Dictionary<string, object>();
			// Keys that are not present are skipped without error, and each included key is
			// logged.
			foreach( var flagKey in flagKeys)
			{
				if (eventFlags_.ContainsKey(flagKey))
				{
					uploadFlags.Add(flagKey, eventFlags_[flagKey]);
					solritor.Debug.Print("EventFlag Upload : <color=green>" + flagKey + ":" + eventFlags_[flagKey].ToString() + "</color>");
				}
			}
			
			// No request is made when none of the given keys exist, and false is returned.
			if (uploadFlags.Count > 0)
			{
				NetRequest request = NetRequestFactory.BuildUpdateEventFlagsRequest(PlayerMng.GetInstance().MyPlayer.PlayerID, uploadFlags, null);
				request.Callback += (response) => 
				{
					HandleUploadFlagResponse(response);
				};
				NetServiceLocator.GetService().SendRequest(request);
				return true;
			}
			return false;
		}

		private void HandleUploadFlagResponse(IDictionary<string, object> response)
		{
			// A null reply is ignored.
			if(response == null)
				return;

			if(response.ContainsKey("completedQuests")&&(response["completedQuests"]!=null))
			{
				// Completed quests are read as an IList and handed to PlayerDataHelper.
				PlayerDataHelper.ParseCompletedQuestsToMyPlayer (response["completedQuests"] as System.Collections.IList);
			}

			if(response.ContainsKey("currentQuests")&&(response["currentQuests"]!=null))
			{
				PlayerData player = PlayerMng.GetInstance().MyPlayer;
				if (player != null) 
				{
					// CurrentQuests is replaced, not merged: it is cleared and refilled from the
					// reply, with each value stored through ToString.
					player.CurrentQuests.Clear ();
					var currentQuestsDictionary = response ["currentQuests"] as IDictionary<string, object>;
					foreach (var quest in currentQuestsDictionary) 
					{
						player.CurrentQuests.Add (quest.Key, quest.Value.ToString());
					}
				}
			}
		}


		//-------------------------------------------
		// プロパティ
		//-------------------------------------------
		public Dictionary<string, object> eventFlags
		{
			// Exposes the live dictionary for reading; only this class can replace it.
			get { return eventFlags_; }
			private set { eventFlags_ = value; }
		}
	}
}
