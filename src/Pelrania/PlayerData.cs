/*
 * Holds one player's profile, per-job progression, equipment, dungeon and exchange records, and
 * the battle state derived from them. The constructor's Init fills every per-job dictionary with
 * one entry for each PlayerJob value and every equipment slot with an empty EquipmentData, then
 * InitStatus creates the battle objects. After that, any equipment change through SetEquip
 * rebuilds skills, resistances, essence and battle power through UpdateEquipStatus. The Setup
 * methods pair those rebuilds with consumable bonuses and a final HP clamp. Progress and replica
 * data move through plain string-keyed IDictionary trees, and PreDestroy nulls the core references
 * so the object must not be used afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using solritor;
using Debug = solritor.Debug;


namespace Pelrania
{
	/// <summary>
	/// プレイヤーキャラクター自身のデータ(EditorデータはPlayerEditDetaを参照)
	/// </summary>
	public class PlayerData : BattleActor
	{
		/// <summary>
		/// The string fields start as string.Empty in Init, not null, and become null only after
		/// Term.
		/// </summary>
		private string playerID_;	// プレイヤー固有ID
		private AFLFaceData faceData_;	// プレイヤーの顔データ
		private string name_;  // プレイヤー名
		private PlayerJob job_;  // 現在のコマンド職種
		/// <summary>
		/// The four per-job dictionaries below hold a key for every PlayerJob value from Init
		/// onward. Their Get methods therefore find a key for any enum value until Term nulls them.
		/// </summary>
		private Dictionary<PlayerJob, int> levels_;  // 各コマンド職種毎のプレイヤーのレベル
		private Dictionary<PlayerJob, int> exps_;  // 各コマンド職種毎のプレイヤーのEXP
		private Dictionary<PlayerJob, int> expsTNL_;  // 各コマンド職種毎のレベルアップまでの残り必要経験値
		private Dictionary<PlayerJob, long> totalExps_;  // 各コマンド職種毎のプレイヤーのトータルEXP
		private int reliability_;	// プレイヤーの信頼度（つよさ）
		/// <summary>
		/// Every PlayerEquipSlot value maps to an EquipmentData from Init onward. An unequipped
		/// slot holds an item with an empty EquipmentID, and the status loops skip such items.
		/// </summary>
		private Dictionary<PlayerEquipSlot, EquipmentData> equips_;	// プレイヤーが装備している装備
		public int ExchangeSlots { get; set; }	// 交換所の利用可能回数
		public string SnapshotKey { get; set; }	// スナップショットの識別キー
		private Dictionary<string, int> dungeonClears_;	// ダンジョンのクリア回数
		private Dictionary<string, int> highestFloors_;	// ダンジョンの最高到達フロア
		private Dictionary<string, FriendshipLevel> friendshipLevels_;	// フレンドシップのレベル
		private string bestFriendID_;	// もっともなかよしなオトモダチのID
		private FriendshipLevel bestFriendLevel_;	// もっともなかよしなオトモダチのレベル
		private int loginDays_;	// ログイン日数（累積）
		private int exchangeOffers_;	// 交換所への出品数
		private int exchangePurchases_;	// 交換所での商品の購入数
		private int goldEarnedAtExchange_;	// 交換所で得た収入
		private int goldSpentAtExchange_;	// 交換所で使った支出
		/// <summary>
		/// These three flags are only stored and read here. Init clears them, and other code sets
		/// them when the matching data arrives.
		/// </summary>
		private bool faceDataRecv_;	// 顔データを受け取ったら有効になるフラグ
		private bool snapshotRecv_; // スナップショットデータを受け取ったら有効になるフラグ
		private bool expsTNLRecv_; // expTNLデータを受け取ったら有効になるフラグ
		/// <summary>
		/// The status objects below are first created in InitStatus. From then on they are reused
		/// in place: UpdateEquipStatus calls CopyFrom, Clear and Reinitialize on them instead of
		/// replacing them.
		/// </summary>
		private BattleDamage battleDamage_;	// ダメージ計算・保持用
		private BattlePower battlePower_;	// バトルパワー
		/// <summary>
		/// battlePower_ is built as base plus friendship plus equipment. totalBattlePower_ is a
		/// separate copy refreshed only by SetupTotalBattlePower.
		/// </summary>
		private BattlePower baseBattlePower_;	// 素のバトルパワー
		private BattlePower friendshipBattlePower_;		// フレンドシップによるバトルパワーの加算分
		private BattlePower equipBattlePower_;	// 装備による加算値
		private BattlePower totalBattlePower_;	// 装備・フレンドシップ加算後の値
		private CharacterActionStatus actionStatus_;  // バトル時のアクションステータス
		private CharacterBattleStatus battleStatus_;  // バトル時のバトルステータス
		private CharacterStatusDisplay statusDisplay_; // ステータスの表示に使うやつ
		/// <summary>
		/// The collections from here down are created at declaration rather than in Init, and Term
		/// leaves them in place.
		/// </summary>
		private List<string> presentFlags_ = new List<string>();	// プレゼントの受け取り判定(後方互換用)
		private EventFlag eventFlag_ = new EventFlag();	// 各種フラグ
		private Dictionary<string, List<string>> clearedQuests_ = new Dictionary<string, List<string>>();	// クリア済みクエストID
		private Dictionary<string, string> currentQuests_ = new Dictionary<string, string>();	// 現在解放済みクエストID
		private List<string> completedQuests_ = new List<string>();  // コンプリートしているクエストID(後方互換用)
		private Dictionary<string, int> defeatedEnemies_ = new Dictionary<string, int>();  // 撃破したエネミーと撃破数
		private Dictionary<string, int> defeatedEnemyPartySizes_ = new Dictionary<string, int>();  // 撃破したエネミー構成と撃破数(多い順に保持しないと正しく計測できないため)
		private Dictionary<SynthesisType, int> synthesisCount_ = new Dictionary<SynthesisType, int>();	// 特訓回数
		
		/// <summary>
		/// Init must finish before any status method runs, because every battle object is created
		/// at its end.
		/// </summary>
		public PlayerData()
		{
			Init();
		}

		/// <summary>
		/// Term nulls the core fields. After this, most getters, setters and status updates on the
		/// instance throw NullReferenceException.
		/// </summary>
		public void PreDestroy()
		{
			Term();
		}


		#region Serialize Properties

		/// <summary>
		/// プレイヤー固有ID
		/// </summary>
		public string PlayerID
		{
			get { return playerID_; }
			set { playerID_ = value; }
		}

		/// <summary>
		/// プレイヤーの顔データ
		/// </summary>
		public AFLFaceData FaceData
		{
			get { return faceData_; }
			set { faceData_ = value; }
		}

		/// <summary>
		/// プレイヤー名
		/// </summary>
		public string Name
		{
			get { return name_; }
			set { name_ = value; }
		}

		/// <summary>
		///	パーティーでの自分の役職(Warrior, Wizard, Healer, Merchantのいずれか)
		/// </summary>
		public PlayerJob Job
		{
			get { return job_; }
			set { job_ = value; }
		}

		/// <summary>
		/// プレイヤーの性別
		/// </summary>
		public PlayerGender Gender { get; set; }

		/// <summary>
		/// プレイヤーが連携しているFacebookアカウントのID
		/// </summary>
		public string FacebookID { get; set; }

		/// <summary>
		/// 全コマンド職種の現在経験値
		/// </summary>
		public Dictionary<PlayerJob, int> Exps
		{
			// Returns the live dictionary, not a copy, so a caller's edits change this player's
			// data directly. The same holds for the other collection properties below.
			get { return exps_; }
		}

		/// <summary>
		/// 全コマンド職種のレベルアップに必要な残り経験値
		/// </summary>
		public Dictionary<PlayerJob, int> ExpsTNL
		{
			get { return expsTNL_; }
		}
		
		/// <summary>
		/// 全コマンド職種のここまで獲得した累計経験値
		/// </summary>
		public Dictionary<PlayerJob, long> TotalExps
		{
			get { return totalExps_; }
		}

		/// <summary>
		/// 全コマンド職種のレベル
		/// </summary>
		public Dictionary<PlayerJob, int> Levels
		{
			get { return levels_; }
		}

		/// <summary>
		/// プレイヤーの信頼度（つよさ）
		/// </summary>
		public int Reliability
		{
			get { return reliability_; }
			set { reliability_ = value; }
		}

		/// <summary>
		/// プレイヤーが装備している装備
		/// </summary>
		public Dictionary<PlayerEquipSlot, EquipmentData> Equips
		{
			get { return equips_; }
		}

		/// <summary>
		/// ダンジョンのクリア回数
		/// キーがダンジョンID、値がクリア回数
		/// </summary>
		public Dictionary<string, int> DungeonClears
		{
			get { return dungeonClears_; }
		}

		/// <summary>
		/// ダンジョンの最高到達フロア
		/// キーがダンジョンID、値がフロア数
		/// </summary>
		public Dictionary<string, int> HighestFloors
		{
			get { return highestFloors_; }
		}

		/// <summary>
		/// フレンドシップのレベル
		/// </summary>
		public Dictionary<string, FriendshipLevel> FriendshipLevels
		{
			get { return friendshipLevels_; }
		}

		/// <summary>
		/// もっともなかよしなオトモダチのID
		/// </summary>
		public string BestFriendID
		{
			get { return bestFriendID_; }
			set { bestFriendID_ = value; }
		}

		/// <summary>
		/// もっともなかよしなオトモダチのレベル
		/// </summary>
		public FriendshipLevel BestFriendLevel
		{
			get { return bestFriendLevel_; }
			set { bestFriendLevel_ = value; }
		}
		#endregion
		
		#region Deserialize Properties
		/// <summary>
		/// 顔データを受け取ったら有効になるフラグ
		/// </summary>
		public bool FaceDataReceived
		{
			get { return faceDataRecv_; }
			set { faceDataRecv_ = value; }
		}

		/// <summary>
		/// スナップショットデータを受け取ったら有効になるフラグ
		/// </summary>
		public bool SnapshotReceived
		{
			get { return snapshotRecv_; }
			set { snapshotRecv_ = value; }
		}

		/// <summary>
		/// 各種expTNLデータを受け取ったら有効になるフラグ
		/// </summary>
		public bool ExpsTNLReceived
		{
			get { return expsTNLRecv_; }
			set { expsTNLRecv_ = value; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// レベル設定
		/// </summary>
		/// <param name="job">設定するレベルの職種</param>
		/// <param name="level">設定するレベル</param>
		public void SetLevel(PlayerJob job, int level)
		{
			// The indexer adds the key if it is missing, so setting a job never throws while the
			// dictionary exists.
			levels_[job] = level;
		}

		/// <summary>
		/// レベル取得
		/// </summary>
		/// <param name="job">取得するレベルの職種</param>
		/// <returns>レベルを返す</returns>
		public int GetLevel(PlayerJob job)
		{
			// Throws KeyNotFoundException for a job without an entry. Init adds every enum value,
			// so this happens only if a caller removed a key through the Levels property.
			return levels_[job];
		}

		/// <summary>
		/// 経験値設定
		/// </summary>
		/// <param name="job">設定するEXPの職種</param>
		/// <param name="exp">設定するEXP</param>
		public void SetExp(PlayerJob job, int exp)
		{
			exps_[job] = exp;
		}

		/// <summary>
		/// 経験値取得
		/// </summary>
		/// <param name="job">取得するEXPの職種</param>
		/// <returns>EXPを返す</returns>
		public int GetExp(PlayerJob job)
		{
			return exps_[job];
		}

		/// <summary>
		/// NextLevel設定
		/// </summary>
		/// <param name="job">設定するExpToNextの職種</param>
		public void SetExpToNextLevel(PlayerJob job, int expTNL)
		{
			expsTNL_[job] = expTNL;
		}

		/// <summary>
		/// NextLevel取得
		/// </summary>
		/// <param name="job">取得するExpToNextの職種</param>
		/// <returns>ExpToNextを返す</returns>
		public int GetExpToNextLevel(PlayerJob job)
		{
			return expsTNL_[job];
		}

		/// <summary>
		/// TotalExp設定
		/// </summary>
		/// <param name="job">設定するTotalExpの職種</param>
		public void SetTotalExp(PlayerJob job, long totalExp)
		{
			totalExps_[job] = totalExp;
		}

		/// <summary>
		/// TotalExp取得
		/// </summary>
		/// <param name="job">取得するTotalExpの職種</param>
		/// <returns>TotalExpを返す</returns>
		public long GetTotalExp(PlayerJob job)
		{
			return totalExps_[job];
		}

		/// <summary>
		/// 現在ロールしてる職種のレベルを設定
		/// </summary>
		/// <param name="level">設定するレベル</param>
		public void SetCurrentJobLevel(int level)
		{
			// The "current job" helpers all route through job_, which Init sets to Warrior until a
			// caller assigns Job.
			SetLevel(job_, level);
		}

		/// <summary>
		/// 現在ロールしてる職種のレベルを取得
		/// </summary>
		public int GetCurrentJobLevel()
		{
			return GetLevel(job_);
		}

		/// <summary>
		/// 現在ロールしてる職種の経験値を設定
		/// </summary>
		/// <param name="exp">設定するEXP</param>
		public void SetCurrentJobExp(int exp)
		{
			SetExp(job_, exp);
		}

		/// <summary>
		/// 現在ロールしてる職種の経験値を取得
		/// </summary>
		public int GetCurrentJobExp()
		{
			return GetExp(job_);
		}

		/// <summary>
		/// 現在ロールしてる職種のExpToNextを設定
		/// </summary>
		/// <param name="expTNL">設定するExpToNext</param>
		public void SetCurrentJobExpToNextLevel(int expTNL)
		{
			SetExpToNextLevel(job_, expTNL);
		}

		/// <summary>
		/// 現在ロールしてる職種のExpToNextを取得
		/// </summary>
		public int GetCurrentJobExpToNextLevel()
		{
			return GetExpToNextLevel(job_);
		}

		/// <summary>
		/// 現在ロールしてる職種のTotalExpを設定
		/// </summary>
		/// <param name="totalExp">設定するTotalExp</param>
		public void SetCurrentJobTotalExp(long totalExp)
		{
			SetTotalExp(job_, totalExp);
		}

		/// <summary>
		/// 現在ロールしてる職種のTotalExpを取得
		/// </summary>
		public long GetCurrentJobTotalExp()
		{
			return GetTotalExp(job_);
		}

		/// <summary>
		/// プレゼントの受け取り判定(後方互換用)
		/// </summary>
		public List<string> PresentFlags
		{
			get { return presentFlags_; }
			private set { presentFlags_ = value; }
		}

		/// <summary>
		/// クリア済みクエストID
		/// </summary>
		public Dictionary<string, List<string>> ClearedQuests
		{
			get { return clearedQuests_; }
			private set { clearedQuests_ = value; }
		}
		
		/// <summary>
		/// 現在解放済みクエストID
		/// </summary>
		public Dictionary<string, string> CurrentQuests
		{
			get { return currentQuests_; }
			private set { currentQuests_ = value; }
		}
		
		/// <summary>
		/// コンプリートしているクエストID(後方互換用)
		/// </summary>
		public List<string> CompletedQuests
		{
			get { return completedQuests_; }
			private set { completedQuests_ = value; }
		}
		
		/// <summary>
		/// ログイン日数
		/// </summary>
		public int LoginDays
		{
			get { return loginDays_; }
			set { loginDays_ = value; }
		}
		
		/// <summary>
		/// 撃破したエネミーと撃破数
		/// </summary>
		public Dictionary<string, int> DefeatedEnemies
		{
			get { return defeatedEnemies_; }
			private set { defeatedEnemies_ = value; }
		}
		
		/// <summary>
		/// 撃破したエネミー構成と撃破数
		/// </summary>
		public Dictionary<string, int> DefeatedEnemyPartySizes
		{
			get { return defeatedEnemyPartySizes_; }
			private set { defeatedEnemyPartySizes_ = value; }
		}
		
		/// <summary>
		/// 特訓回数
		/// </summary>
		public Dictionary<SynthesisType, int> SynthesisCount
		{
			get { return synthesisCount_; }
			private set { synthesisCount_ = value; }
		}

		/// <summary>
		/// 交換所への出品数
		/// </summary>
		public int ExchangeOffers
		{
			get {return exchangeOffers_;}
			set {exchangeOffers_ = value;}
		}

		/// <summary>
		/// 交換所での購入数
		/// </summary>
		public int ExchangePurchases
		{
			get {return exchangePurchases_;}
			set {exchangePurchases_ = value;}
		}

		/// <summary>
		/// 交換所で得た収入
		/// </summary>
		public int GoldEarnedAtExchange
		{
			get {return goldEarnedAtExchange_;}
			set {goldEarnedAtExchange_ = value;}
		}
		
		/// <summary>
		/// 交換所で使った支出
		/// </summary>
		public int GoldSpentAtExchange
		{
			get {return goldSpentAtExchange_;}
			set {goldSpentAtExchange_ = value;}
		}
		
		/// <summary>
		/// 各種フラグ
		/// </summary>
		public EventFlag eventFlag
		{
			get { return eventFlag_; }
			set { eventFlag_ = value; }
		}

		/// <summary>
		/// 装備の設定
		/// </summary>
		/// <param name="slot">設定する装備欄の場所</param>
		/// <param name="equip">設定する装備</param>
		public void SetEquip(PlayerEquipSlot slot, EquipmentData equip)
		{
			// Storing the item immediately triggers a full status rebuild. That rebuild resets HP
			// to the newly computed value and does not reapply consumables or FixStatus.
			equips_[slot] = equip;
			UpdateEquipStatus(true);
		}

		/// <summary>
		/// 装備の取得
		/// </summary>
		/// <param name="slot">装備欄の場所</param>
		/// <returns>装備を返す</returns>
		public EquipmentData GetEquip(PlayerEquipSlot slot)
		{
			return equips_[slot];
		}

		/// <summary>
		/// ダンジョンのクリア回数をすべてクリアする
		/// </summary>
		public void ClearDungeonClearTimes()
		{
			dungeonClears_.Clear();
		}

		/// <summary>
		/// ダンジョンのクリア回数を設定する
		/// </summary>
		/// <param name="dungeonID">ダンジョンID</param>
		/// <param name="clearTimes">クリア回数</param>
		public void SetDungeonClearTimes(string dungeonID, int clearTimes)
		{
			// A null or empty ID is silently ignored. The ContainsKey/Add branches together behave
			// like the dictionary indexer's add-or-overwrite.
			if (!string.IsNullOrEmpty(dungeonID))
			{
				if (dungeonClears_.ContainsKey(dungeonID))
				{	// 設定済みのものは上書き
					dungeonClears_[dungeonID] = clearTimes;
				}
				else
				{	// 規定外のものは追加
					dungeonClears_.Add(dungeonID, clearTimes);
				}
			}
		}

		/// <summary>
		/// ダンジョンのクリア回数を取得する
		/// </summary>
		/// <param name="dungeonID">ダンジョンID</param>
		/// <returns>クリア回数。データがないダンジョンだった場合は 0</returns>
		public int GetDungeonClearTimes(string dungeonID)
		{
			// Missing or empty IDs both yield 0, so "never cleared" and "unknown dungeon" look the
			// same to callers.
			if (!string.IsNullOrEmpty(dungeonID) && dungeonClears_.ContainsKey(dungeonID))
			{
				return dungeonClears_[dungeonID];
			}
			return 0;
		}

		/// <summary>
		/// ダンジョンの最高到達フロアをすべてクリアする
		/// </summary>
		public void ClearDungeonHighestFloor()
		{
			highestFloors_.Clear();
		}

		/// <summary>
		/// ダンジョンの最高到達フロアを設定する
		/// </summary>
		/// <param name="dungeonID">ダンジョンID</param>
		/// <param name="highestFloor">最高到達フロア</param>
		public void SetDungeonHighestFloor(string dungeonID, int highestFloor)
		{
			// Follows the same rules as SetDungeonClearTimes. The value is stored as given, with
			// no check that it exceeds the previous highest floor.
			if (!string.IsNullOrEmpty(dungeonID))
			{
				if (highestFloors_.ContainsKey(dungeonID))
				{	// 設定済みのものは上書き
					highestFloors_[dungeonID] = highestFloor;
				}
				else
				{	// 規定外のものは追加
					highestFloors_.Add(dungeonID, highestFloor);
				}
			}
		}

		/// <summary>
		/// ダンジョンの最高到達フロアを取得する
		/// </summary>
		/// <param name="dungeonID">ダンジョンID</param>
		/// <returns>最高到達フロア。データがないダンジョンだった場合は 0</returns>
		public int GetDungeonHighestFloor(string dungeonID)
		{
			if (!string.IsNullOrEmpty(dungeonID) && highestFloors_.ContainsKey(dungeonID))
			{
				return highestFloors_[dungeonID];
			}
			return 0;
		}

		/// <summary>
		/// 外部から装備状態を変更・初期化を行うとき用
		/// </summary>
		/// <param name="initializeAll">すべての初期化を行うか。falseのときはバトルパワーの現在値は維持する</param>
		public void SetupEquipStatus(bool initializeAll = true)
		{
			// FixStatus runs last so HP is clamped against the MaxHp the rebuild just produced.
			UpdateEquipStatus(initializeAll);
			FixStatus();
		}

		/// <summary>
		/// 外部から消耗品状態を初期化を行うとき用
		/// </summary>
		/// <param name="initializeAll">すべての初期化を行うか。falseのときはバトルパワーの現在値は維持する</param>
		public void SetupConsumableStatus(bool initializeAll = true)
		{
			UpdateConsumableStatus(initializeAll);
			FixStatus();
		}

		/// <summary>
		/// 外部から装備状態を変更・初期化を行うとき用
		/// </summary>
		/// <param name="initializeAll">すべての初期化を行うか。falseのときはバトルパワーの現在値は維持する</param>
		public void SetupEquipAndConsumableStatus(bool initializeAll = true)
		{
			// The order matters. UpdateEquipStatus overwrites battlePower_ with CopyFrom, so
			// running the consumable step first would have its HP bonus wiped out.
			UpdateEquipStatus(initializeAll);
			UpdateConsumableStatus(initializeAll);
			FixStatus();
		}

		#endregion Public Methods

		#region Implement IBattleActor

		public override string GetActorName()
		{
			return name_;
		}

		public override string GetActorID()
		{
			return playerID_;
		}

		#endregion Implement IBattleActor
		
		/// <summary>
		/// プレイヤーIDとして認められる文字列か
		/// </summary>
		public bool IsValidID()
		{
			// Checks the stored playerID_, using the same rule as the static overload.
			return IsValidID(playerID_);
		}
		
		/// <summary>
		/// プレイヤーIDとして認められる文字列か
		/// </summary>
		/// <param name="id">IDの文字列</param>
		/// <returns></returns>
		public static bool IsValidID(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return false;
			}
			// Requires exactly 16 characters matched by \d. For example, a 15-digit ID or one
			// containing a letter returns false.
			return Regex.IsMatch(id, "^\\d{16}$");
		}
		
		/// <summary>
		/// 進行状態用のデータを取得する
		/// </summary>
		/// <returns></returns>
		public System.Collections.IDictionary GetProgressData()
		{
			// Produces six nested entries, one per status component, each from that component's
			// own GetProgressData. totalBattlePower_ is not included.
			System.Collections.IDictionary data = new Dictionary<string, object>();
			data.Add("actionStatus", GetActionStatus().GetProgressData());
			data.Add("battleStatus", GetBattleStatus().GetProgressData());
			data.Add("battlePower", GetBattlePower().GetProgressData());
			data.Add("baseBattlePower", GetBaseBattlePower().GetProgressData());
			data.Add("friendshipBattlePower", GetFriendshipBattlePower().GetProgressData());
			data.Add("equipBattlePower", GetEquipBattlePower().GetProgressData());
			return data;
		}

		/// <summary>
		/// 進行状態用のデータを展開する
		/// </summary>
		/// <param name="data">進行状態用データ</param>
		public void ParseProgressData(System.Collections.IDictionary data)
		{
			// A null input leaves all state unchanged.
			if (data == null)
			{
				return;
			}

			// Each key is optional, and a missing key leaves that component as it was. A value
			// that is not an IDictionary reaches the component's parser as null through the "as"
			// cast.
			if (data.Contains("actionStatus"))
			{
				GetActionStatus().ParseProgressData(data["actionStatus"] as System.Collections.IDictionary);
			}
			if (data.Contains("battleStatus"))
			{
				GetBattleStatus().ParseProgressData(data["battleStatus"] as System.Collections.IDictionary);
			}
			if (data.Contains("battlePower"))
			{
				GetBattlePower().ParseProgressData(data["battlePower"] as System.Collections.IDictionary);
			}
			if (data.Contains("baseBattlePower"))
			{
				GetBaseBattlePower().ParseProgressData(data["baseBattlePower"] as System.Collections.IDictionary);
			}
			if (data.Contains("friendshipBattlePower"))
			{
				GetFriendshipBattlePower().ParseProgressData(data["friendshipBattlePower"] as System.Collections.IDictionary);
			}
			if (data.Contains("equipBattlePower"))
			{
				GetEquipBattlePower().ParseProgressData(data["equipBattlePower"] as System.Collections.IDictionary);
			}
		}
		
		/// <summary>
		/// 仲間申請用のデータを取得する
		/// </summary>
		/// <returns></returns>
		public System.Collections.IDictionary GetReplicaData()
		{
			System.Collections.IDictionary data = new Dictionary<string, object>();

			// アバターデータ
			System.Collections.IDictionary avatarParts = new Dictionary<string, object>();
			// The helper serializes the face into avatarParts, which is stored under "avatarParts"
			// in the same shape ParseReplicaData reads back.
			PlayerDataHelper.SerializeFace(avatarParts, FaceData);
			data.Add("avatarParts", avatarParts);
			
			// 装備品データ
			System.Collections.IDictionary equipments = new Dictionary<string, object>();
			{
				// Each slot defaults to empty strings and false, so an empty or unequipped slot
				// still writes all nine keys.
				string bodyID = string.Empty;
				string bodyResourceName = string.Empty;
				string leftHandID = string.Empty;
				string leftHandResourceName = string.Empty;
				string rightHandID = string.Empty;
				string rightHandResourceName = string.Empty;
				bool bodyTwoHanded = false;
				bool leftHandTwoHanded = false;
				bool rightHandTwoHanded = false;

				EquipmentData equip = GetEquip(PlayerEquipSlot.Body);
				// A slot counts as equipped only if it holds an item with a non-empty EquipmentID.
				// Otherwise that slot's defaults are kept.
				if (equip != null && !string.IsNullOrEmpty(equip.EquipmentID))
				{
					bodyID = equip.EquipmentID;
					bodyResourceName = equip.ResourceName;
					bodyTwoHanded = equip.TwoHanded;
				}
				
				equip = GetEquip(PlayerEquipSlot.LeftHand);
				if (equip != null && !string.IsNullOrEmpty(equip.EquipmentID))
				{
					leftHandID = equip.EquipmentID;
					leftHandResourceName = equip.ResourceName;
					leftHandTwoHanded = equip.TwoHanded;
				}
				
				equip = GetEquip(PlayerEquipSlot.RightHand);
				if (equip != null && !string.IsNullOrEmpty(equip.EquipmentID))
				{
					rightHandID = equip.EquipmentID;
					rightHandResourceName = equip.ResourceName;
					rightHandTwoHanded = equip.TwoHanded;
				}
				
				// The key names written here must match the ones ParseReplicaData looks up.
				equipments.Add("bodyID", bodyID);
				equipments.Add("bodyResourceName", bodyResourceName);
				equipments.Add("bodyTwoHanded", bodyTwoHanded);
				equipments.Add("leftHandID", leftHandID);
				equipments.Add("leftHandResourceName", leftHandResourceName);
				equipments.Add("leftHandTwoHanded", leftHandTwoHanded);
				equipments.Add("rightHandID", rightHandID);
				equipments.Add("rightHandResourceName", rightHandResourceName);
				equipments.Add("rightHandTwoHanded", rightHandTwoHanded);
			}

			data.Add("equipments", equipments);

			return data;
		}

		/// <summary>
		/// 仲間申請用のデータを展開する
		/// </summary>
		/// <param name="data">仲間申請用データ</param>
		public void ParseReplicaData(System.Collections.IDictionary data)
		{
			// A null input leaves the player unchanged.
			if (data == null)
			{
				return;
			}

			// アバタデータ
			if (data.Contains("avatarParts"))
			{
				// Passes the current FaceData object to the helper along with the avatar
				// dictionary. A non-dictionary value arrives as null.
				PlayerDataHelper.ParseFace(FaceData, data["avatarParts"] as System.Collections.IDictionary);
			}
				
			// 装備データ
			if (data.Contains("equipments"))
			{
				// The "as" cast accepts only a Dictionary<string, object>. Any other IDictionary
				// type gives null, and then all three slots are filled with empty equipment below.
				Dictionary<string, object> dict = data["equipments"] as Dictionary<string, object>;
				string bodyID = string.Empty;
				string bodyResourceName = string.Empty;
				string leftHandID = string.Empty;
				string leftHandResourceName = string.Empty;
				string rightHandID = string.Empty;
				string rightHandResourceName = string.Empty;
				bool bodyTwoHanded = false;
				bool leftHandTwoHanded = false;
				bool rightHandTwoHanded = false;

				if (dict != null)
				{
					if (dict.ContainsKey("bodyID") && dict["bodyID"] != null)
					{
						bodyID = dict["bodyID"].ToString();
					}
					if (dict.ContainsKey("bodyResourceName") && dict["bodyResourceName"] != null)
					{
						bodyResourceName = dict["bodyResourceName"].ToString();
					}
					if (dict.ContainsKey("bodyTwoHanded") && dict["bodyTwoHanded"] != null)
					{
						// bool.Parse accepts "True" or "False" in any letter case. Any other text
						// throws FormatException, so a malformed flag aborts the parse partway
						// through.
						bodyTwoHanded = bool.Parse(dict["bodyTwoHanded"].ToString());
					}

					if (dict.ContainsKey("leftHandID") && dict["leftHandID"] != null)
					{
						leftHandID = dict["leftHandID"].ToString();
					}
					if (dict.ContainsKey("leftHandResourceName") && dict["leftHandResourceName"] != null)
					{
						leftHandResourceName = dict["leftHandResourceName"].ToString();
					}
					if (dict.ContainsKey("leftHandTwoHanded") && dict["leftHandTwoHanded"] != null)
					{
						leftHandTwoHanded = bool.Parse(dict["leftHandTwoHanded"].ToString());
					}

					if (dict.ContainsKey("rightHandID") && dict["rightHandID"] != null)
					{
						rightHandID = dict["rightHandID"].ToString();
					}
					if (dict.ContainsKey("rightHandResourceName") && dict["rightHandResourceName"] != null)
					{
						rightHandResourceName = dict["rightHandResourceName"].ToString();
					}
					if (dict.ContainsKey("rightHandTwoHanded") && dict["rightHandTwoHanded"] != null)
					{
						rightHandTwoHanded = bool.Parse(dict["rightHandTwoHanded"].ToString());
					}
				}

				// Each slot always gets a fresh EquipmentData, even when the incoming ID is empty.
				// Absent data therefore unequips the slot rather than keeping the previous item.
				EquipmentData equip = new EquipmentData(bodyID, string.Empty);
				// The resource name is applied only when non-empty, so an empty value keeps
				// whatever the constructor produced.
				if (!string.IsNullOrEmpty(bodyResourceName))
				{
					equip.ResourceName = bodyResourceName;
				}
				equip.TwoHanded = bodyTwoHanded;
				// Each SetEquip call rebuilds the full status, so this method rebuilds it three
				// times. The state after the right-hand call is the one that remains.
				SetEquip(PlayerEquipSlot.Body, equip);
				
				equip = new EquipmentData(leftHandID, string.Empty);
				if (!string.IsNullOrEmpty(leftHandResourceName))
				{
					equip.ResourceName = leftHandResourceName;
				}
				equip.TwoHanded = leftHandTwoHanded;
				SetEquip(PlayerEquipSlot.LeftHand, equip);
				
				equip = new EquipmentData(rightHandID, string.Empty);
				if (!string.IsNullOrEmpty(rightHandResourceName))
				{
					equip.ResourceName = rightHandResourceName;
				}
				equip.TwoHanded = rightHandTwoHanded;
				SetEquip(PlayerEquipSlot.RightHand, equip);
			}
		}
		#region Implement Lifecycle

		/// <summary>
		/// The order matters: InitStatus at the end reads equips_ and passes this to helpers, so
		/// every field must be set before it.
		/// </summary>
		private void Init()
		{
			playerID_ = string.Empty;
			faceData_ = new AFLFaceData();
			Debug.Assert(faceData_ != null);	
			name_ = string.Empty;
			job_ = PlayerJob.Warrior;
			
			levels_ = new Dictionary<PlayerJob, int>();
			Debug.Assert(levels_ != null);
			// Enumerating the enum gives each PlayerJob a starting entry: level 1, with 0 EXP, 0
			// EXP to next level and 0 total EXP in the loops below.
			foreach (PlayerJob job in Enum.GetValues(typeof(PlayerJob)))
			{
				levels_.Add(job, 1);
			}

			exps_ = new Dictionary<PlayerJob, int>();
			Debug.Assert(exps_ != null);
			foreach (PlayerJob job in Enum.GetValues(typeof(PlayerJob)))
			{
				exps_.Add(job, 0);
			}
			
			expsTNL_ = new Dictionary<PlayerJob, int>();
			Debug.Assert(expsTNL_ != null);
			foreach (PlayerJob job in Enum.GetValues(typeof(PlayerJob)))
			{
				expsTNL_.Add(job, 0);
			}
			
			totalExps_ = new Dictionary<PlayerJob, long>();
			Debug.Assert(totalExps_ != null);
			foreach (PlayerJob job in Enum.GetValues(typeof(PlayerJob)))
			{
				totalExps_.Add(job, 0);
			}
			
			reliability_ = 0;
			equips_ = new Dictionary<PlayerEquipSlot, EquipmentData>();
			Debug.Assert(equips_ != null);
			// Every slot gets an empty item, so right after construction no slot counts as
			// equipped in the status loops.
			foreach (PlayerEquipSlot slot in Enum.GetValues(typeof(PlayerEquipSlot)))
			{
				equips_.Add(slot, new EquipmentData(string.Empty, string.Empty));
			}
			
			dungeonClears_ = new Dictionary<string, int>();
			Debug.Assert(dungeonClears_ != null);
			highestFloors_ = new Dictionary<string, int>();
			Debug.Assert(highestFloors_ != null);
			
			friendshipLevels_ = new Dictionary<string, FriendshipLevel>();
			Debug.Assert(friendshipLevels_ != null);
			bestFriendID_ = string.Empty;
			bestFriendLevel_ = FriendshipLevel.None;
			
			faceDataRecv_ = false;
			snapshotRecv_ = false;
			expsTNLRecv_ = false;
			
			// Runs last because it iterates equips_ and needs the friendship data set above.
			InitStatus();
		}
		
		/// <summary>
		/// Only the fields listed here are nulled. The status objects, quest and enemy collections,
		/// and eventFlag_ keep their references.
		/// </summary>
		private void Term()
		{
			playerID_ = null;
			faceData_ = null;
			name_ = null;
			levels_ = null;
			exps_ = null;
			expsTNL_ = null;
			totalExps_ = null;
			equips_ = null;
			dungeonClears_ = null;
			highestFloors_ = null;
			friendshipLevels_ = null;
		}
		#endregion

		#region Status

		/// <summary>
		/// プレイヤーのバトル行動ステータスを取得する
		/// </summary>
		/// <returns>バトル行動ステータス</returns>
		public override CharacterActionStatus GetActionStatus()
		{
			return actionStatus_;
		}

		/// <summary>
		/// プレイヤーのバトルステータスを取得する
		/// </summary>
		/// <returns>バトルステータス</returns>
		public override CharacterBattleStatus GetBattleStatus()
		{
			return battleStatus_;
		}

		/// <summary>
		/// プレイヤーのバトルダメージステータスを取得する
		/// </summary>
		/// <returns>バトルダメージステータス</returns>
		public override BattleDamage GetBattleDamage()
		{
			return battleDamage_;
		}

		/// <summary>
		/// プレイヤーのバトルパワーを取得する
		/// </summary>
		/// <returns>バトルパワー</returns>
		public override BattlePower GetBattlePower()
		{
			return battlePower_;
		}

		/// <summary>
		/// プレイヤーの素のバトルパワーを取得する
		/// </summary>
		/// <returns>バトルパワー</returns>
		public BattlePower GetBaseBattlePower()
		{
			return baseBattlePower_;
		}

		/// <summary>
		/// フレンドシップによる加算を加えたバトルパワーを取得する
		/// </summary>
		/// <returns>フレンドシップによる加算を加えたバトルパワー</returns>
		public BattlePower GetFriendshipBattlePower()
		{
			return friendshipBattlePower_;
		}

		/// <summary>
		/// 装備による加算を加えたバトルパワーを取得する
		/// </summary>
		/// <returns>装備による加算を加えたバトルパワー</returns>
		public BattlePower GetEquipBattlePower()
		{
			return equipBattlePower_;
		}

		/// <summary>
		/// フレンドシップと装備による加算を加えたバトルパワーを取得する
		/// </summary>
		/// <returns>フレンドシップと装備による加算を加えたバトルパワー</returns>
		public BattlePower GetTotalBattlePower()
		{
			return totalBattlePower_;
		}

		/// <summary>
		/// TotalBattlePowerを更新する
		/// </summary>
		public void SetupTotalBattlePower()
		{
			// Starts from a full copy of battlePower_, then overrides four stats with the base
			// class's totals. Agility is taken from Parameter.Speed.
			totalBattlePower_.CopyFrom(battlePower_);
			totalBattlePower_.Attack = GetTotalParameterValue(Parameter.Attack);
			totalBattlePower_.Defense = GetTotalParameterValue(Parameter.Defense);
			totalBattlePower_.Magic = GetTotalParameterValue(Parameter.Magic);
			totalBattlePower_.Agility = GetTotalParameterValue(Parameter.Speed);
		}

		/// <summary>
		/// プレイヤーのステータス表示に使う、まとまったステータスを取得する
		/// </summary>
		/// <returns></returns>
		public override CharacterStatusDisplay GetStatusDisplay()
		{
			return statusDisplay_;
		}

		/// <summary>
		/// 初回起動のためにバトルステータスを初期化する
		/// </summary>
		private void InitStatus()
		{
			// アクションコマンドを設定
			IList<string> actionSkills = new List<string>();
			// actionOrders runs parallel to actionSkills. Each entry encodes slot index times 4
			// plus skill position, so slot 2's second skill (j = 1) gets order 9.
			IList<int> actionOrders = new List<int>();

			// 抵抗力マップを作成
			IDictionary<SkillElement, int> resMap = new Dictionary<SkillElement, int>();

			// すべての装備のバトルパワーを加算する
			baseBattlePower_ = new BattlePower();
			// At construction the base power stays a fresh BattlePower, unlike UpdateEquipStatus,
			// which fills it from PlayerDataHelper.GetPlayerBasePower.
			friendshipBattlePower_ = new BattlePower();
			friendshipBattlePower_.CopyFrom(PlayerDataHelper.GetPlayerFriendshipPower(this));
			equipBattlePower_ = new BattlePower();
			totalBattlePower_ = new BattlePower();

			// バトルエフェクトの設定
			bool is_found = false;
			// is_same starts true and turns false as soon as an equipped item has no essence or a
			// different one. With nothing equipped, the loop body never reaches this check, so the
			// result is essence None with is_same true.
			bool is_same = true;
			Essence equip_essence = Essence.None;

			// すべての装備を調査する
			for (int i = 0; i < equips_.Count && i < Enum.GetNames(typeof(PlayerEquipSlot)).Length; ++i)
			{
				// Slots are read by casting the loop index to PlayerEquipSlot. This visits each
				// slot only if the enum's values run consecutively from 0, and the loop also stops
				// at the smaller of the dictionary count and the enum's name count.
				EquipmentData equip = GetEquip((PlayerEquipSlot)i);
				if (equip == null)
				{
					continue;
				}
				if (string.IsNullOrEmpty(equip.EquipmentID))
				{
					continue;
				}


				// 抵抗力マップを作る
				for (int j = 0; j < equip.Resistances.Count && j < 4; ++j)
				{
					// At most the first four resistances per item are counted. resMap tallies how
					// many equipped items list each element; for example, body and left hand both
					// listing one element gives that element a count of 2.
					SkillElement skill_element = equip.Resistances[j];
					if (resMap.ContainsKey(skill_element))
					{
						resMap[skill_element]++;
					}
					else
					{
						resMap.Add(skill_element, 1);
					}
				}

				// アクションコマンドを作る
				for (int j = 0; j < equip.Skills.Count && j < 4; ++j)
				{
					// Empty skill IDs are skipped. An ID with no loaded SkillData only logs a
					// warning, so that skill is left out without leaving a gap in the lists.
					if (!string.IsNullOrEmpty(equip.Skills[j]))
					{
						SkillData skill_data = DataLoader.GetData<SkillData>(equip.Skills[j]);
						if (skill_data != null)
						{
							actionSkills.Add(skill_data.ID);
							actionOrders.Add(i * 4 + j);
						}
						else
						{
							Debug.Warning("PlayerData: no data for skill \"" + equip.Skills[j] + "\"");
						}
					}
				}

				// バトルパワーを計算する
				equipBattlePower_.Add(equip.BasePower);

				// バトルエフェクトを判定する
				if (!is_found && equip.Essence != Essence.None)
				{	// 一番最初に見つかったバトルエフェクトを保存
					// Only the first essence found is remembered. A later differing essence only
					// clears is_same and does not replace equip_essence.
					equip_essence = equip.Essence;
					is_found = true;
				}
				// For example, body Fire and left hand Fire keep is_same true. If the right hand
				// is then equipped with no essence, is_same becomes false while equip_essence
				// stays Fire.
				if (equip.Essence == Essence.None || equip.Essence != equip_essence)
				{	// バトルエフェクトが見つからないか、先に見つかったものとは違うとき
					is_same = false;
				}
			}

			// The combined power is base, then friendship, then equipment, added onto a copy so
			// the three part objects stay unchanged.
			battlePower_ = new BattlePower();
			battlePower_.CopyFrom(baseBattlePower_);
			battlePower_.Add(friendshipBattlePower_);
			battlePower_.Add(equipBattlePower_);

			actionStatus_ = new CharacterActionStatus(actionSkills, actionOrders);
			// The last argument is passed as null in both the initial build and the rebuild.
			battleStatus_ = new CharacterBattleStatus(resMap, equip_essence, is_same, null);
			statusDisplay_ = new PlayerStatusDisplay(this);
			battleDamage_ = new BattleDamage();
		}

		/// <summary>
		/// 装備に合わせてバトルステータスを更新する
		/// </summary>
		/// <param name="initializeAll">すべての初期化を行うか。falseのときはバトルパワーの現在値は維持する</param>
		private void UpdateEquipStatus(bool initializeAll)
		{
			// アクションコマンドを設定
			IList<string> action_skills = new List<string>();
			// The body repeats InitStatus's scan, but it updates the existing objects in place
			// instead of creating new ones.
			IList<int> action_orders = new List<int>();

			// 抵抗力マップを作成
			IDictionary<SkillElement, int> resMap = new Dictionary<SkillElement, int>();

			// 現在のヒットポイント
			int hp = battlePower_.Hp;

			// すべての装備のバトルパワーを加算する
			baseBattlePower_.CopyFrom(PlayerDataHelper.GetPlayerBasePower(this));
			// The HP captured just above is read before CopyFrom overwrites battlePower_.
			// Friendship power is recomputed only on a full initialization; otherwise the previous
			// friendship bonus is kept.
			if (initializeAll)
			{
				friendshipBattlePower_.CopyFrom(PlayerDataHelper.GetPlayerFriendshipPower(this));
			}
			// The equipment sum is rebuilt from zero, so removed items stop contributing.
			equipBattlePower_.Clear();

			// バトルエフェクトの設定
			bool is_found = false;
			bool is_same = true;
			Essence equip_essence = Essence.None;

			// すべての装備を調査する
			for (int i = 0; i < equips_.Count && i < Enum.GetNames(typeof(PlayerEquipSlot)).Length; ++i)
			{
				// The slot-index rules are the same as in InitStatus: each index is cast to
				// PlayerEquipSlot, and the result feeds order = slot * 4 + skill position.
				EquipmentData equip = GetEquip((PlayerEquipSlot)i);
				if (equip == null)
				{
					continue;
				}
				if (string.IsNullOrEmpty(equip.EquipmentID))
				{
					continue;
				}

				// 抵抗力マップを作る
				for (int j = 0; j < equip.Resistances.Count && j < 4; ++j)
				{
					SkillElement skill_element = equip.Resistances[j];
					if (resMap.ContainsKey(skill_element))
					{
						resMap[skill_element]++;
					}
					else
					{
						resMap.Add(skill_element, 1);
					}
				}

				// アクションコマンドを作る
				for (int j = 0; j < equip.Skills.Count && j < 4; ++j)
				{
					if (!string.IsNullOrEmpty(equip.Skills[j]))
					{
						SkillData skill_data = DataLoader.GetData<SkillData>(equip.Skills[j]);
						if (skill_data != null)
						{
							action_skills.Add(skill_data.ID);
							action_orders.Add(i * 4 + j);
						}
						else
						{
							Debug.Warning("PlayerData: no data for skill \"" + equip.Skills[j] + "\"");
						}
					}
				}

				// バトルパワーを計算する
				equipBattlePower_.Add(equip.BasePower);

				// バトルエフェクトを判定する
				if (!is_found && equip.Essence != Essence.None)
				{ // 一番最初に見つかったバトルエフェクトを保存
					equip_essence = equip.Essence;
					is_found = true;
				}
				if (equip.Essence == Essence.None || equip.Essence != equip_essence)
				{ // バトルエフェクトが見つからないか、先に見つかったものとは違うとき
					is_same = false;
				}
			}

			// Like InitStatus, the new power is base plus friendship plus equipment. Any earlier
			// consumable HP scaling is discarded here.
			battlePower_.CopyFrom(baseBattlePower_);
			battlePower_.Add(friendshipBattlePower_);
			battlePower_.Add(equipBattlePower_);
			// On a partial update, the previous current HP is restored, while MaxHp keeps the new
			// value. Callers then rely on FixStatus to clamp HP if MaxHp dropped.
			if (!initializeAll)
			{
				battlePower_.Hp = hp;
			}

			// initializeAll is forwarded only to the action status. The battle status, display and
			// damage objects are reinitialized the same way in either mode.
			actionStatus_.Reinitialize(action_skills, action_orders, initializeAll);
			battleStatus_.Reinitialize(resMap, equip_essence, is_same, null);
			statusDisplay_.Reinitialize(this);
			battleDamage_.Reinitialize();
		}

		/// <summary>
		/// 消耗品に合わせてバトルステータスを更新する
		/// </summary>
		/// <param name="initializeAll">すべての初期化を行うか。falseのときはバトルパワーの現在値は維持する</param>
		private void UpdateConsumableStatus(bool initializeAll)
		{
			// 選択中の消耗品
			List<string> consumableItemIDs = InventoryData.Inventory.SelectedConsumableItemList;
			// Reads the global inventory's selected consumables. Each valid item with loaded data
			// adds its StatusInfo to battleStatus_.
			foreach (string consumableItemID in consumableItemIDs)
			{
				// IDs that fail the item type's own IsValidID check are skipped without a warning.
				if (ConsumableItemData.IsValidID(consumableItemID))
				{
					ConsumableItemData consumableItemData = DataLoader.GetData<ConsumableItemData>(consumableItemID);
					// GetData may return null for an ID that passes IsValidID, in which case the
					// item is skipped.
					StatusInfo statusInfo = consumableItemData != null ? consumableItemData.CreateStatusInfo() : null;
					if (statusInfo != null)
					{
						battleStatus_.AddStatus(statusInfo);
					}
				}
			}

			// 消耗品による最大HPの増加量を計算する
			int combinedPercentHp = battleStatus_.GetCombinedPercent(StatusEffect.ParamUp, Parameter.Hp);
			// The HP bonus combines a flat value and a percentage from every ParamUp status on Hp
			// currently in battleStatus_.
			int combinedValueHp = battleStatus_.GetCombinedValue(StatusEffect.ParamUp, Parameter.Hp);
			if (initializeAll)
			{
				// The flat bonus is added first, then the percentage applied, and the cast
				// truncates. For example, Hp 200, value 20, percent 10 gives (200 + 20) * 110 /
				// 100 = 242. On a partial update, current HP is not scaled.
				battlePower_.Hp = (int)((battlePower_.Hp + combinedValueHp) * (100f + combinedPercentHp) / 100f);
			}
			// MaxHp is scaled on every call regardless of initializeAll, so on a partial update HP
			// can sit below the new maximum.
			battlePower_.MaxHp = (int)((battlePower_.MaxHp + combinedValueHp) * (100f + combinedPercentHp) / 100f);
		}

		/// <summary>
		/// バトルステータスの不整合を修正する
		/// </summary>
		private void FixStatus()
		{
			// Clamps HP into the range 0 to MaxHp. For example, Hp 250 with MaxHp 242 becomes 242,
			// and Hp -5 becomes 0.
			if (battlePower_.Hp < 0)
			{
				battlePower_.Hp = 0;
			}
			else if (battlePower_.Hp > battlePower_.MaxHp)
			{
				battlePower_.Hp = battlePower_.MaxHp;
			}
		}
		#endregion Status
	}
}
