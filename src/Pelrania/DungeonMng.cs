/*
 * Keeps the state of the current dungeon run in one static instance. Create builds it and its two
 * recorders, SetupBattleData turns the server's dungeon dictionary into an ordered list of battles
 * tagged with floor numbers, and the getters derive floor counts, per-floor indices and predicted
 * end times from that list, the current battle index and the start time. Destroy runs Term, which
 * unloads the battle data. UpdateExitFloor sends a floor-exit request once a floor beyond the last
 * exited one has been cleared, and records it as exited when the response arrives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using solritor;
using Debug = solritor.Debug;

namespace Pelrania
{
	/// <summary>
	/// ダンジョン管理クラス.
	/// </summary>
	public class DungeonMng
	{
		#region Public Methods

		public DungeonMng()
		{
		}

		public static DungeonMng Create( )
		{
			// A duplicate Create logs an error and returns the existing instance, so callers still
			// get a usable object.
			if( instance_ != null )
			{
				Debug.Error( "シングルトンオブジェクトDungeonMngを多重生成" );
				return instance_;
			}
			
			instance_ = new DungeonMng();
			instance_.Init();
			
			return instance_;
		}
		
		public static void Destroy()
		{
			if( instance_ == null ) return;
			
			instance_.Term();
			instance_ = null;
		}
		
		public static DungeonMng GetInstance()
		{
			return instance_;
		}

		private void Init()
		{
			battleNum_      = 0;
			battleIndex_    = 0;
			turnIndex_      = 0;
			highestFloor_   = 0;
			targetFloor_    = 0;
			autoPilotFloor_ = 0;
			exitedFloor_    = 0;
			exitingFloor_   = 0;
			spentStamina_   = 0;
			continueFee_    = 0;
			isAuto_         = false;
			isFinish_       = false;
			isWin_          = false;
			timelineKey_    = null;
			dungeonID_      = null;
			battleDataList_ = null;
			dungeon_        = null;

			// Recorder has skipping on and full status off, LocalRecorder the opposite. Both are
			// replaced only here; SetupBattleData and UnloadBattleData just clear them.
			Recorder = new DungeonRecorder();
			Recorder.SetSkipRecord( true );
			Recorder.SetFullStatus( false );

			LocalRecorder = new DungeonRecorder();
			LocalRecorder.SetSkipRecord( false );
			LocalRecorder.SetFullStatus( true );
		}

		private void Term()
		{
			UnloadBattleData();
		}
		
		public void SetBattleNum( int battleNum )
		{
			this.battleNum_ = battleNum;
		}
		
		public int GetBattleNum()
		{
			return battleNum_;
		}
		
		public void SetCurrentBattleIndex( int battleIndex )
		{
			this.battleIndex_ = battleIndex;
		}
		
		public int GetCurrentBattleIndex()
		{
			return battleIndex_;
		}

		public void SetCurrentTurnIndex( int turnIndex )
		{
			this.turnIndex_ = turnIndex;
		}

		public int GetCurrentTurnIndex()
		{
			return turnIndex_;
		}
		
		/// <summary>
		/// Counts the earlier battles that share this battle's floor. With floors [1,1,2,2,2] and
		/// index 3, the floor is 2, only index 2 matches before the loop breaks, and the result is
		/// 1. An out-of-range index gets floor 0, which no parsed battle has, so it yields 0.
		/// </summary>
		public int GetBattleIndexInFloor( int battleIndex )
		{
			int floor = GetBattleFloor( battleIndex );
			int index = 0;
			
			if( battleDataList_ != null )
			{
				for( int i = 0; i < battleNum_; ++i )
				{
					if( i == battleIndex )
					{
						break;
					}
					
					if( battleDataList_[i].Floor == floor )
					{
						++index;
					}
				}
			}
			
			return index;
		}
		
		public int GetCurrentBattleIndexInFloor()
		{
			return GetBattleIndexInFloor( GetCurrentBattleIndex() );
		}
		
		/// <summary>
		/// Scans the first battleNum_ entries and counts those on the given floor; 0 when no battle
		/// list exists.
		/// </summary>
		public int GetBattleNumInFloor( int floor )
		{
			int battleNum = 0;
			
			if( battleDataList_ != null )
			{
				for( int i = 0; i < battleNum_; ++i )
				{
					if( battleDataList_[i].Floor == floor )
					{
						++battleNum;
					}
				}		
			}
			
			return battleNum;
		}
		
		public int GetBattleNumInCurrentFloor()
		{
			return GetBattleNumInFloor( GetCurrentFloor() );
		}
		
		/// <summary>
		/// Returns 0 when the index is out of range or no battle data is set up.
		/// </summary>
		public int GetBattleFloor( int battleIndex )
		{
			DungeonBattleData battleData = GetBattleData( battleIndex );
			if( battleData != null )
			{
				return battleData.Floor;
			}
			
			return 0;
		}
		
		public int GetCurrentFloor()
		{
			return GetBattleFloor( GetCurrentBattleIndex() );
		}
		
		/// <summary>
		/// Takes the largest Floor among the battles, so a floor that has no battles still counts
		/// if a later floor does; 0 with no battle list.
		/// </summary>
		public int GetFloorNum()
		{
			int floorNum = 0;
			
			if( battleDataList_ != null )
			{
				for( int i = 0; i < battleNum_; ++i )
				{
					int floor = battleDataList_[i].Floor;
					if( floor > floorNum ) floorNum = floor;
				}
			}
			
			return floorNum;
		}
		
		public void SetHighestFloor( int highestFloor )
		{
			highestFloor_ = highestFloor;
		}
		
		public int GetHighestFloor()
		{
			return highestFloor_ ;
		}
		
		public void SetTargetFloor( int targetFloor )
		{
			targetFloor_ = targetFloor;
		}
		
		public int GetTargetFloor()
		{
			return targetFloor_;
		}
		
		public void SetAutoPilotFloor( int autoPilotFloor )
		{
			autoPilotFloor_ = autoPilotFloor;
		}
		
		public int GetAutoPilotFloor()
		{
			return autoPilotFloor_;
		}
		
		public void SetExitedFloor( int exitedFloor )
		{
			exitedFloor_ = exitedFloor;
		}

		public int GetExitedFloor()
		{
			return exitedFloor_;
		}
		
		public void SetSpentStamina( int spentStamina )
		{
			spentStamina_ = spentStamina;
		}
		
		public int GetSpentStamina()
		{
			return spentStamina_;
		}
		
		public void SetContinueFee( int continueFee )
		{
			continueFee_ = continueFee;
		}
		
		public int GetContinueFee()
		{
			return continueFee_;
		}
		
		public void SetAuto( bool isAuto )
		{
			this.isAuto_ = isAuto;
		}
			
		public bool IsAuto()
		{
			return isAuto_;
		}
		
		public void SetFinish( bool isFinish )
		{
			this.isFinish_ = isFinish;
		}
		
		public bool IsFinish()
		{
			return isFinish_;
		}

		public void SetWin( bool isWin )
		{
			this.isWin_ = isWin;
		}

		public bool IsWin()
		{
			return isWin_;
		}

		public void SetTimelineKey( string timelineKey )
		{
			timelineKey_ = timelineKey;
		}

		public string GetTimelineKey()
		{
			return timelineKey_;
		}
		
		public string GetDungeonID()
		{
			return dungeonID_;
		}
		
		public float GetTravelTime()
		{
			return travelTime_;
		}
		
		public float GetFloorTime()
		{
			return floorTime_;
		}
		
		public DateTime GetStartDateTime()
		{
			return startDateTime_;
		}
		
		/// <summary>
		/// End time is the start plus floorTime minutes per floor, up to the target floor or the
		/// autopilot floor, minus spent stamina counted as one minute each. With floorTime 5, floor
		/// 3 and stamina 4 the result is start plus 11 minutes; a remainder of 2.5 becomes 2
		/// minutes 30 seconds. A result of zero or less keeps the start time.
		/// </summary>
		public DateTime GetEndDateTime( bool isWithinAutoPilot = false )
		{
			DateTime startTime = GetStartDateTime();
			float floorTime = GetFloorTime();
			int floor       = isWithinAutoPilot ? GetAutoPilotFloor() : GetTargetFloor();
			float spentTimeMin = GetSpentStamina() / 1.0f;
			DateTime endTime;
			
			float diffEndMin = ( floorTime * floor ) - ( float )spentTimeMin;
			if( diffEndMin > 0 )
			{
				TimeSpan diffEndTime = new TimeSpan( 0, ( int )diffEndMin, ( int )( 60 * ( diffEndMin - ( int )diffEndMin ) ) );
				endTime = startTime.Add( diffEndTime );
			}
			else
			{
				endTime = startTime;
			}
			
			return endTime;
		}
		
		public DungeonBattleData GetBattleData( int battleIndex )
		{
			if( battleDataList_ != null )
			{
				// Bounds are checked against battleNum_, the count kept by SetupBattleData.
				if( battleIndex >= 0 && battleIndex < battleNum_ )
				{
					return battleDataList_[battleIndex];
				}
			}
			
			return null;
		}
		
		public DungeonBattleData GetCurrentBattleData()
		{
			return GetBattleData( GetCurrentBattleIndex() );
		}

		public bool IsCurrentBattleLastBattle()
		{
			if( battleDataList_ == null )
			{
				return false;
			}

			int curIndex = GetCurrentBattleIndex();
			int battleNum = GetBattleNum();
			int target = GetTargetFloor();
			
			// The short-circuit means the next battle is looked up only when curIndex is below the
			// final index. The battle is last when it is the final one or the next battle lies on
			// a floor beyond the target.
			return curIndex >= battleNum - 1 || GetBattleData( curIndex + 1 ).Floor > target;
		}
		
		public bool IsCurrentBattleBossBattle()
		{
			if( battleDataList_ == null )
			{
				return false;
			}
			
			int curIndex = GetCurrentBattleIndex();
			int battleNum = GetBattleNum();
			int target = GetTargetFloor();
			int floor = GetFloorNum();
			
			// True only on the final battle and when the target floor reaches the highest floor in
			// the list. With floors up to 5, target 5 gives true and target 4 gives false.
			return curIndex >= battleNum - 1 && !( target < floor );
		}
		
		public IDictionary GetDungeonData()
		{
			return dungeon_;
		}
		
		/// <summary>
		/// 指定したバトルの終了予測日時を取得.
		/// </summary>
		public DateTime GetBattleEndDateTime( int battleIndex )
		{
			// Returns DateTime(0) when no data is set up, the dungeon is finished, or the index is
			// out of range.
			if( battleDataList_ == null )
			{
				return new DateTime( 0 );
			}
			
			if( IsFinish() )
			{
				return new DateTime( 0 );
			}
			
			if( battleIndex < 0 || battleIndex >= GetBattleNum() )
			{
				return new DateTime( 0 );
			}
			
			// Unlike GetEndDateTime, the start time is converted to UTC first.
			DateTime startTime    = GetStartDateTime().ToUniversalTime();
			int floor             = GetBattleFloor( battleIndex );
			int indexInFloor      = GetBattleIndexInFloor( battleIndex );
			int battleNumInFloor  = GetBattleNumInFloor( floor );
			// A floor with no battles would give a zero divisor, so the count is held at 1 or
			// more.
			if( battleNumInFloor < 1 )
			{
				battleNumInFloor = 1;
			}
			float floorTime = GetFloorTime();
			float spentTimeMin = GetSpentStamina() / 1.0f;
			DateTime endTime;
			
			// Each battle ends at its share of its floor's time. With floorTime 10, floor 2, four
			// battles on that floor and indexInFloor 1, the end is 10 × (1 + 2/4) = 15 minutes,
			// less spent stamina in minutes.
			float diffEndMin = ( floorTime * ( floor - 1 + ( float )( indexInFloor + 1 ) / battleNumInFloor ) ) - ( float )spentTimeMin;
			if( diffEndMin > 0 )
			{
				TimeSpan diffEndTime = new TimeSpan( 0, ( int )diffEndMin, ( int )( 60 * ( diffEndMin - ( int )diffEndMin ) ) );
				endTime = startTime.Add( diffEndTime );
			}
			else
			{
				endTime = startTime;
			}
			
			return endTime;
		}
		
		/// <summary>
		/// 現在のバトルの終了予測日時を取得.
		/// </summary>
		public DateTime GetCurrentBattleEndDateTime()
		{
			return GetBattleEndDateTime( GetCurrentBattleIndex() );
		}
		
		/// <summary>
		/// 指定したバトルが終了予測日時を過ぎているかチェック.
		/// </summary>
		public bool IsBattleOverdue( int battleIndex )
		{
			if( battleDataList_ == null )
			{
				return false;
			}
			
			if( IsFinish() )
			{
				return false;
			}
			
			if( battleIndex < 0 || battleIndex >= GetBattleNum() )
			{
				return false;
			}
			
			// Both times are compared in local time; the early returns above give false in the
			// cases where GetBattleEndDateTime would return DateTime(0).
			DateTime now = DateTimeManager.GetNowDateTime().ToLocalTime();
			DateTime end = GetBattleEndDateTime( battleIndex ).ToLocalTime();

			return now >= end;
		}
		
		/// <summary>
		/// 現在のバトルが終了予測日時を過ぎているかチェック.
		/// </summary>
		public bool IsCurrentBattleOverdue()
		{
			return IsBattleOverdue( GetCurrentBattleIndex() );
		}
		
		/// <summary>
		/// 指定したバトルがオートパイロットの範囲内かチェック.
		/// </summary>
		public bool IsBattleWithinAutoPilot( int battleIndex )
		{
			if( battleDataList_ == null )
			{
				return false;
			}
			
			if( IsFinish() )
			{
				return false;
			}
			
			if( battleIndex < 0 || battleIndex >= GetBattleNum() )
			{
				return false;
			}
			
			// A battle is inside the autopilot range when its floor is at or below the autopilot
			// floor.
			return GetBattleFloor( battleIndex ) <= GetAutoPilotFloor();
		}
		
		/// <summary>
		/// 現在のバトルがオートパイロットの範囲内かチェック.
		/// </summary>
		public bool IsCurrentBattleWithinAutoPilot()
		{
			return IsBattleWithinAutoPilot( GetCurrentBattleIndex() );
		}
		
		/// <summary>
		/// バトルデータ作成.
		/// </summary>
		public void SetupBattleData( IDictionary dungeon )
		{	
			// battleData_を初期化
			battleNum_	  = 0;
			battleIndex_  = 0;
			turnIndex_	  = 0;
			exitedFloor_  = 0;
			exitingFloor_ = 0;
			isFinish_	  = false;
			isWin_		  = false;
			battleDataList_ = new System.Collections.Generic.List<DungeonBattleData>();
			Debug.Assert( battleDataList_ != null );

			dungeon_         = dungeon;
			dungeonID_       = dungeon["id"].ToString();
			travelTime_      = float.Parse( dungeon["travelTime"].ToString() );
			floorTime_       = float.Parse( dungeon["floorTime"].ToString() );
			startDateTime_   = TimelineDataHelper.GetDateTimeByNetString( dungeon["startTime"].ToString() );
			exitedFloor_     = int.Parse( dungeon["currentFloor"].ToString() ) - 1; // -1はサーバー側のFloorが1から始まるところに-1して合わせているため
			// A currentFloor of 0 or less would make this negative, so it is held at 0;
			// currentFloor 3 gives 2.
			if( exitedFloor_ < 0 )
			{
				exitedFloor_ = 0;
			}

			IList dungeonList = dungeon["battles"] as IList;

			// Floor numbers start at 1 and rise once per outer entry, so an empty floor still uses
			// up a number.
			int floor = 1;
			foreach( IList battleList in dungeonList )
			{
				foreach( IList opponentList in battleList )
				{
					DungeonBattleData battleData = new DungeonBattleData();
					Debug.Assert( battleData != null );
					battleDataList_.Add( battleData );

					List<DungeonOpponentData> opponents = new List<DungeonOpponentData>();
					Debug.Assert( opponents != null );

					battleData.Floor       = floor;
					// Every battle gets a fixed limit of 100 turns.
					battleData.TurnLimit   = 100;
					battleData.Opponents   = opponents;

					foreach( IDictionary opponentData in opponentList )
					{
						string id      = opponentData["id"].ToString();
						string drop    = opponentData["drop"].ToString();
						string steal   = opponentData["steal"].ToString();
						
						EnemyData edef = new EnemyData( id );
						Debug.Assert( edef != null );

						DungeonOpponentData battler = new DungeonOpponentData( edef );
						Debug.Assert( battler != null );
						opponents.Add( battler );

						// Drop and steal names are parsed case-insensitively into BattleDropType;
						// an unknown name throws.
						battler.DropType         = ( BattleDropType )Enum.Parse( typeof( BattleDropType ), drop, true );
						battler.StealType        = ( BattleDropType )Enum.Parse( typeof( BattleDropType ), steal, true );
						
						battler.IsBoss				= opponentData.Contains( "boss" ) ? bool.Parse( opponentData["boss"].ToString() ) : false;
					}

					// battleNum_ counts the battles added, matching the list length that
					// GetBattleData bounds against.
					++battleNum_;
				}

				++floor;
			}

			// レコーダーをクリア
			Recorder.Clear();
			LocalRecorder.Clear();

			// Set only after every battle has parsed, so a throw earlier leaves the flag as it
			// was.
			IsDungeonLoaded = true;
		}

		/// <summary>
		/// バトルデータの解放.
		/// </summary>
		public void UnloadBattleData()
		{
			// Needs the recorders built by Init, so it must run on an instance made through
			// Create.
			if( battleDataList_ != null )
			{
				while( battleDataList_.Count > 0 )
				{
					if( battleDataList_[0] != null )
					{
						battleDataList_[0].PreDestroy();
						battleDataList_[0] = null;
					}

					battleDataList_.RemoveAt( 0 );
				}

				battleDataList_ = null;
			}

			dungeon_ = null;

			// レコーダーをクリア
			Recorder.Clear();
			LocalRecorder.Clear();

			IsDungeonLoaded = false;
		}

		public void UpdateExitFloor()
		{
			// A nonzero exitingFloor_ marks a request in flight, so no second request is sent
			// until the callback clears it.
			if( IsExitableFloor() && exitingFloor_ <= 0 )
			{
				// The request names the floor right after the last exited one, not necessarily the
				// highest exitable floor.
				exitingFloor_ = exitedFloor_ + 1;
				Sleep.Disable();	// スリープ禁止
				NetRequest req = NetRequestFactory.BuildExitFloorRequest( GameSave.PlayerID, exitingFloor_ );
				req.Block = true;
				req.Callback += delegate( IDictionary<string,object> response )
				{
					if( response.ContainsKey( "event" ) && response["event"] != null )
					{
						TimelineDataHelper.AddTimelineToReceiveTimelines( response["event"] as IDictionary, true );
					}
					
					// The response records the requested floor as exited, clears the in-flight
					// marker and lifts the sleep lock taken before sending.
					exitedFloor_  = exitingFloor_;
					exitingFloor_ = 0;
					Sleep.Enable( 5 );	// スリープ禁止解除
				};

				NetServiceLocator.GetService().SendRequest( req );
			}
		}
		
		/// <summary>
		/// 階層エグジット可能チェック.
		/// </summary>
		public bool IsExitableFloor()
		{
			if( battleDataList_ == null )
			{
				return false;
			}

			int exitableFloor = GetExitableFloor();

			// Exit is possible once a floor above 0 is cleared that is higher than the last floor
			// exited.
			return exitableFloor > 0 && exitableFloor > exitedFloor_;
		}

		struct BattleInfo
		{
			public int         floor;       // 階数.
			public string[]    enemyIDs;    // 敵IDリスト.

			public BattleInfo( int _floor, string[] _enemyIDs )
			{
				floor		= _floor;
				enemyIDs	= _enemyIDs;
			}
		}

		/// <summary>
		/// エグジット可能フロアを取得.
		/// </summary>
		private int GetExitableFloor()
		{
			if( battleDataList_ == null )
			{
				return 0;
			}

			int exitableFloor = 0;

			int curIndex = GetCurrentBattleIndex();
			if( IsFinish() )
			{
				// After the dungeon ends, the current battle's floor counts as cleared.
				exitableFloor = GetBattleData( curIndex ).Floor;
			}
			else
			{
				if( curIndex > 0 )  // 全滅していない場合
				{
					// During play only the floor below the current battle's floor counts; a
					// current battle on floor 3 gives 2.
					exitableFloor = GetBattleData( curIndex ).Floor - 1;
				}
			}

			return exitableFloor;
		}

		#endregion

		#region Properties

		public DungeonRecorder Recorder { get; private set; }
		public DungeonRecorder LocalRecorder { get; private set; }

		/// <summary>
		/// True from a completed SetupBattleData until UnloadBattleData.
		/// </summary>
		public bool IsDungeonLoaded { get; private set; }
		#endregion

		#region Local Variables

		private static DungeonMng instance_;

		private int battleNum_;     // 総バトル数
		private int battleIndex_;   // 現在対戦中の対戦インデックス
		private int turnIndex_;     // 現在ターンのインデックス

		private int highestFloor_;  // 最深到達階
		private int targetFloor_;   // 目標階
		private int autoPilotFloor_; // オートパイロットで行く階
		private int exitedFloor_;   // エグジット済みの階
		private int exitingFloor_;  // エグジット中の階

		private int spentStamina_;  // 消費スタミナ
		private int continueFee_;   // リトライに必要な料金

		private bool isAuto_;       // オートバトルか
		private bool isFinish_;     // ダンジョン終了か
		private bool isWin_;        // バトルに勝利したか

		private String timelineKey_;// 取得したタイムラインのキー

		private String dungeonID_;       // ダンジョンID
		private float  travelTime_;      // 到着時間(1階到達にかかる時間)
		private float  floorTime_;       // 1フロアの移動時間
		private DateTime startDateTime_; // 開始時刻

		// ダンジョンバトルデータリスト
		private List<DungeonBattleData> battleDataList_;

		// ダンジョンに関する情報を保持しておく辞書
		private IDictionary dungeon_;
		#endregion
	}
}
