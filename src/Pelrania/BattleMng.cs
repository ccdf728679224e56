/*
 * Singleton holding one battle's turn counter, phase and the two sides' actor lists. Create builds
 * it from the current dungeon battle data and the player party, so DungeonMng and PlayerMng must
 * already have instances with a current battle; Destroy ends it. Turn and phase are plain values
 * set by callers without checks.
 */
using UnityEngine;
using System.Collections.Generic;

using System;

namespace Pelrania
{
	public class BattleMng
	{
		//
		// 列挙
		//

		// 状態
		public enum Phase : int
		{
			Start = 0,		// 戦闘開始
			Select,			// 行動選択
			Action,			// 行動実行
			End,			// 戦闘終了

			Num		// 数
		}

		// 行動選択フェーズのステップ: BattleScene's phase step while in Select (ProcSelectPhase)
		public enum PhaseActiveStep : int
		{
			Start = 0,		// AI行動の設定、または選択の準備
			Init,			// 選択待ち (SKIP/AIボタンはここでだけ表示)
		}

		private static BattleMng instance_;
		
		private int turn_;
		private Phase phase_;
		private List<IBattleActor> allyPartyActors_;	// 味方パーティー
		private List<IBattleActor> enemyPartyActors_;	// 敵パーティー
		/// <summary>
		/// Fixed at Init as the party player count plus the opponent count.
		/// </summary>
		private int characterNum_;
		
		//
		// 関数
		//

		// コンストラクタ
		public BattleMng()
		{
		}

		// 生成
		public static BattleMng Create()
		{
			// A second Create logs an error and returns the existing instance without rebuilding,
			// so the actor lists still describe the earlier battle until Destroy runs.
			if (instance_ != null)
			{
				solritor.Debug.Error("シングルトンオブジェクトBattleMngを多重生成");
				return instance_;
			}
			
			instance_ = new BattleMng();
			instance_.Init();
			return instance_;
		}
		
		// 消去
		public static void Destroy()
		{
			if (instance_ == null)
				return;
			
			instance_.Term();
			instance_ = null;
		}

		// インスタンス取得
		public static BattleMng GetInstance()
		{
			return instance_;
		}

		private void Init()
		{
			turn_ = 0;
			phase_ = Phase.Start;

			DungeonBattleData currentBattleData = DungeonMng.GetInstance().GetCurrentBattleData();
			solritor.Debug.Assert(currentBattleData != null);

			int playerNum = PlayerMng.GetInstance().PartyPlayers.GetPlayerNum();
			int opponentNum = currentBattleData.GetOpponentNum();			
			// Indices 0 to playerNum-1 fill the ally list from the party; the remaining indices
			// map to Opponents[i - playerNum]. Example: 3 players and 2 opponents give
			// characterNum_ 5, and i = 3 and 4 read Opponents[0] and [1].
			characterNum_ = playerNum + opponentNum;
			
			allyPartyActors_ = new List<IBattleActor>(playerNum);
			enemyPartyActors_ = new List<IBattleActor>(opponentNum);
			
			for (int i = 0 ; i < characterNum_ ; ++i)
			{
				if (i < playerNum)
				{
					PlayerData player = PlayerMng.GetInstance().PartyPlayers.GetPlayerByIndex(i);
					allyPartyActors_.Add((IBattleActor)player);
				}
				else
				{
					int index = i - playerNum;
					if (currentBattleData.Opponents[index].IsPlayer())
					{
						// Player opponents are added as they are; only non-player enemies receive
						// drop, steal and boss data from the battle entry.
						enemyPartyActors_.Add((IBattleActor)currentBattleData.Opponents[index].Player);
					}
					else
					{
						enemyPartyActors_.Add((IBattleActor)currentBattleData.Opponents[index].Enemy);
						enemyPartyActors_[enemyPartyActors_.Count - 1].DropType = currentBattleData.Opponents[index].DropType;
						enemyPartyActors_[enemyPartyActors_.Count - 1].StealType = currentBattleData.Opponents[index].StealType;
						enemyPartyActors_[enemyPartyActors_.Count - 1].Boss = currentBattleData.Opponents[index].IsBoss;
					}
					// Every opponent, player or enemy, gets a random action charge at setup;
					// allies are not touched here.
					enemyPartyActors_[enemyPartyActors_.Count - 1].GetActionStatus().SetActionChargeByRandomAll();
				}
			}
		}
		
		private void Term()
		{
		}

		// ターン数を設定
		public void SetTurn(int turn)
		{
			turn_ = turn;
		}

		// ターン数を取得
		public int GetTurn()
		{
			return turn_;
		}
			
		// 現在フェーズを設定
		public void SetPhase(Phase phase)
		{
			phase_ = phase;
		}

		// 現在フェーズを取得
		public Phase GetPhase()
		{
			return phase_;
		}

		// キャラクター数を取得
		public int GetCharacterNum()
		{
			return characterNum_;
		}

		public int GetAllyPartyCharacterNum()
		{
			return allyPartyActors_.Count;
		}

		public IBattleActor GetAllyPartyActor(int index)
		{
			// An index at or past Count returns null; a negative index is not checked, and the
			// List indexer throws ArgumentOutOfRangeException.
			if (index < allyPartyActors_.Count)
				return allyPartyActors_[index];
			else
				return null;
		}

		public int GetEnemyPartyCharacterNum()
		{
			return enemyPartyActors_.Count;
		}

		public IBattleActor GetEnemyPartyActor(int index)
		{
			if (index < enemyPartyActors_.Count)
				return enemyPartyActors_[index];
			else
				return null;
		}
    }
}
