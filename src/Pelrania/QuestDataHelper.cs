/*
 * Marks the local player's quests completed when a trigger is seen, and computes quest progress.
 * Each SetupCompletedQuests method acts only on a quest that is current and not yet completed. It
 * records the quest as completed and uploads its event flag through UploadQuestEventFlag. Then it
 * logs and asks the current town sequence to refresh quests. The timeline variant checks a table
 * of event conditions. GetQuestProgressValue turns a quest's condition into a count, and
 * GetQuestChainIDByQuestID finds the chain that lists a quest.
 */
namespace Pelrania {
	using UnityEngine;
	using System.Collections.Generic;

	public class QuestDataHelper {
		/// <summary>
		/// One timeline condition. The quest completes when an entry has eventType and, unless
		/// paramType is None, a parameter of paramType whose value equals paramValue.
		/// </summary>
		public struct TimelineCondInfo {
			public string questID;
			public TimelineEventType eventType;
			public TimelineParamType paramType;
			public string paramValue;
			public TimelineCondInfo( string _questID, TimelineEventType _eventType, TimelineParamType _paramType, string _paramValue ) {
				questID = _questID;
				eventType = _eventType;
				paramType = _paramType;
				paramValue = _paramValue;
			}
		}
		/// <summary>
		/// Several rows can share a quest ID, as quest_TimeLine_07 does three times, so any one of
		/// those rows can complete it.
		/// </summary>
		private static TimelineCondInfo[] g_timelineCondInfoList = new TimelineCondInfo[] {
			new TimelineCondInfo( "quest_TimeLine_02", TimelineEventType.GoToDungeon, TimelineParamType.DungeonName, "dungeon_Nappar_GhostShip" ),
			new TimelineCondInfo( "quest_TimeLine_03", TimelineEventType.EnemyDefeat, TimelineParamType.ActorId, "enemy_Sandworm" ),
			new TimelineCondInfo( "quest_TimeLine_04", TimelineEventType.LevelUp, TimelineParamType.None, string.Empty ),
			new TimelineCondInfo( "quest_TimeLine_05", TimelineEventType.SynthesizeItem, TimelineParamType.ItemName, "shield_BoneShield" ),
			new TimelineCondInfo( "quest_TimeLine_06", TimelineEventType.ChangeJob, TimelineParamType.None, string.Empty ),
			new TimelineCondInfo( "quest_TimeLine_07", TimelineEventType.EnemyDefeat,TimelineParamType.ActorId, "enemy_MimicNappar" ),
			new TimelineCondInfo( "quest_TimeLine_07", TimelineEventType.EnemyDefeat, TimelineParamType.ActorId, "enemy_MimicCanah" ),
			new TimelineCondInfo( "quest_TimeLine_07", TimelineEventType.EnemyDefeat, TimelineParamType.ActorId, "enemy_MimicDarban" ),
			new TimelineCondInfo( "quest_TimeLine_08", TimelineEventType.OfferItem, TimelineParamType.ItemName, "ingredient_RedCoal" ),
		};

		public static void SetupCompletedQuestsForItemDetail( TimelineItemDisplay itemDisp ) {
			if ( itemDisp == null )
				return;
			// The item and enemy triggers count only while their display is shown.
			if ( itemDisp.IsDisp() == false )
				return;
            EquipmentData equipData = itemDisp.GetEquipmentData();
			if ( equipData == null )
				return;
			PlayerData player = PlayerMng.GetInstance().MyPlayer;
			if ( player == null )
				return;

			string questID = "quest_Acquisition_01";
			// Completes when the displayed item's ID is a valid ingredient ID.
			if ( PlayerDataHelper.IsContainedInMyCurrentQuests( questID ) &&
			     PlayerDataHelper.IsContainedInMyCompletedQuests( questID ) == false &&
			     IngredientItemData.IsValidID( equipData.EquipmentID ) ) {
				// The quest is recorded locally first, then its flag is uploaded, and only then
				// does the town sequence refresh.
				PlayerDataHelper.AddCompletedQuestToMyPlayer( questID );
				UploadQuestEventFlag( questID );
				solritor.Debug.Print( "<color=yellow>Quest ID:" + questID + " completed</color>" );
				TownSeqObj curTownSeq = SequenceMng.GetInstance().GetCurrentSequence() as TownSeqObj;
				curTownSeq.NotifyRefreshQuest();
			}
		}

		public static void SetupCompletedQuestsForEnemyDetail( TimelineEnemyDisplay enemyDisp ) {
			if ( enemyDisp == null )
				return;
			if ( enemyDisp.IsDisp() == false )
				return;
            EnemyData enemyData = enemyDisp.GetEnemyData();
			if ( enemyData == null )
				return;
			PlayerData player = PlayerMng.GetInstance().MyPlayer;
			if ( player == null )
				return;

			string questID = "quest_Defeat_01";
			// Completes only on the detail view of the enemy with this exact ID.
			if ( PlayerDataHelper.IsContainedInMyCurrentQuests( questID ) &&
			     PlayerDataHelper.IsContainedInMyCompletedQuests( questID ) == false &&
			     enemyData.EnemyID == "enemy_Fishman" ) {
				PlayerDataHelper.AddCompletedQuestToMyPlayer( questID );
				UploadQuestEventFlag( questID );
				solritor.Debug.Print( "<color=yellow>Quest ID:" + questID + " completed</color>" );
				TownSeqObj curTownSeq = SequenceMng.GetInstance().GetCurrentSequence() as TownSeqObj;
				curTownSeq.NotifyRefreshQuest();
			}
		}

		public static void SetupCompletedQuestsForTimeline( TimelineData tl ) {
			if ( tl == null )
				return;
			PlayerData player = PlayerMng.GetInstance().MyPlayer;
			if ( player == null )
				return;
			// Timeline entries posted by the player themselves never count; only other players'
			// events do.
			if ( tl.PlayerID == player.PlayerID )
				return;

			foreach( TimelineCondInfo info in g_timelineCondInfoList ) {
				string questID = info.questID;
				if ( PlayerDataHelper.IsContainedInMyCurrentQuests( questID ) && PlayerDataHelper.IsContainedInMyCompletedQuests( questID ) == false ) {
					bool questCompleted = false;

					if ( tl.EventType == info.eventType ) {
						// Only the first ParamNum entries of Params are searched, and one match of
						// type and value is enough.
						if ( info.paramType != TimelineParamType.None ) {
							for ( int i = 0; i < tl.ParamNum; ++i ) {
								if ( tl.Params[i].ParamType == info.paramType && tl.Params[i].Value == info.paramValue ) {
									questCompleted = true;
									break;
								}
							}
						} else {
							// With paramType None, a matching event type alone completes the
							// quest.
							questCompleted = true;
						}
					}

					if ( questCompleted ) {
						PlayerDataHelper.AddCompletedQuestToMyPlayer( questID );
						UploadQuestEventFlag( questID );
						solritor.Debug.Print( "<color=yellow>Quest ID:" + questID + " completed</color>" );
						TownSeqObj curTownSeq = SequenceMng.GetInstance().GetCurrentSequence() as TownSeqObj;
						curTownSeq.NotifyRefreshQuest();
					}
				}
			}
		}

		public static void SetupCompletedQuestsForFollowList( FollowStockList followList, string playerID ) {
			if ( followList == null )
				return;
			if ( followList.IsDisp() == false )
				return;
			if ( string.IsNullOrEmpty( playerID ) )
				return;
			PlayerData player = PlayerMng.GetInstance().MyPlayer;
			if ( player == null )
				return;

			string questID = "quest_TimeLine_01";
			if ( PlayerDataHelper.IsContainedInMyCurrentQuests( questID ) &&
				PlayerDataHelper.IsContainedInMyCompletedQuests( questID ) == false &&
				playerID != player.PlayerID ) {
				PlayerDataHelper.AddCompletedQuestToMyPlayer( questID );
				UploadQuestEventFlag( questID );
				solritor.Debug.Print( "<color=yellow>Quest ID:" + questID + " completed</color>" );
				TownSeqObj curTownSeq = SequenceMng.GetInstance().GetCurrentSequence() as TownSeqObj;
				curTownSeq.NotifyRefreshQuest();
			}
		}

		private static void UploadQuestEventFlag( string questID ) {
			QuestData data = DataLoader.GetData<QuestData>( questID );
			if ( data == null )
				return;

			// Only quests whose condition is EventFlag and that name a flag get one. The flag is
			// set locally before being uploaded.
			if ( data.Condition == QuestCondition.EventFlag && string.IsNullOrEmpty( data.ConditionId ) == false ) {
				EventFlag.Set( data.ConditionId, true );
				EventFlag.Upload();
			}
		}

		public static int GetQuestProgressValue( PlayerData player, QuestData quest ) {
			if ( quest == null )
				return 0;
			// A null player falls back to the local player; a null quest or player gives 0.
			if ( player == null )
				player = PlayerMng.GetInstance().MyPlayer;
			if ( player == null )
				return 0;

			int progressValue = 0;
			switch (quest.Condition) {
			default:
				break;
			case QuestCondition.LoginDays:
				progressValue = player.LoginDays;
				break;
			case QuestCondition.ReachLevel:
				// Uses the highest level over all jobs; levels of 12 and 30 give 30.
				foreach( KeyValuePair<PlayerJob, int> level in player.Levels ) {
					int levelValue = level.Value;
					if ( levelValue > progressValue )
						progressValue = levelValue;
				}
				break;
			case QuestCondition.KillMonster:
				if ( player.DefeatedEnemies.ContainsKey( quest.ConditionId ) )
					progressValue = player.DefeatedEnemies[quest.ConditionId];
				break;
			case QuestCondition.Synthesize:
				// ConditionId must name a SynthesisType member; case is ignored.
				SynthesisType synthesisType = (SynthesisType)System.Enum.Parse( typeof(SynthesisType), quest.ConditionId, true );
				if ( player.SynthesisCount.ContainsKey( synthesisType ) )
					progressValue = player.SynthesisCount[synthesisType];
				break;
			case QuestCondition.GetItem:
				progressValue = InventoryData.Inventory.GetPossessNum( quest.ConditionId );
				break;
			case QuestCondition.FollowCount:
				progressValue = FollowData.Follow.GetMyFollowingNum();
				break;
			case QuestCondition.FriendshipLevel:
				// Counts players whose friendship is at least the named level. With three players
				// at levels below, equal and above the named level, the result is 2.
				FriendshipLevel friendshipLevel = (FriendshipLevel)System.Enum.Parse( typeof( FriendshipLevel ), quest.ConditionId, true );
				foreach( KeyValuePair<string,FriendshipLevel> level in player.FriendshipLevels ) {
					if ( level.Value >= friendshipLevel )
						++progressValue;
				}
				break;
			case QuestCondition.EventFlag:
				progressValue = player.eventFlag.GetFlag( quest.ConditionId ) ? 1 : 0;
				break;
			case QuestCondition.OfferExchangeItem:
				progressValue = player.ExchangeOffers;
				break;
			case QuestCondition.BuyExchangeItem:
				progressValue = player.ExchangePurchases;
				break;
			case QuestCondition.EarnExchangeGold:
				progressValue = player.GoldEarnedAtExchange;
				break;
			case QuestCondition.SpendExchangeGold:
				progressValue = player.GoldSpentAtExchange;
				break;
			// The two arena conditions always report 0.
			case QuestCondition.ParticipateArenaBattle:
				break;
			case QuestCondition.WinArenaBattle:
				break;
			case QuestCondition.LimitedPartyChallenge:
				// Gives 1 when the recorded party size for ConditionId is at most
				// ConditionQuantity. With a quantity of 2, a recorded size of 3 gives 0, and the
				// loop stops at the first matching key.
				foreach ( KeyValuePair<string, int> partySizeInfo in player.DefeatedEnemyPartySizes ) {
					if ( partySizeInfo.Key == quest.ConditionId ) {
						// ?代?隤支摰儔????蝡舀?抵????
						if ( partySizeInfo.Value <= quest.ConditionQuantity )
							progressValue = 1;
						break;
					}
				}
				break;
			}

			return progressValue;
		}

		public static int GetQuestProgressValue( PlayerData player, string questID ) {
			// If the lookup yields null, the other overload returns 0.
			return GetQuestProgressValue( player, DataLoader.GetData<QuestData>( questID ) );
		}

		/// <summary>
		/// Returns the first chain in the ID list whose Quests contains the ID, or null when none
		/// does or when the ID is empty.
		/// </summary>
		public static string GetQuestChainIDByQuestID( string questID ) {
			if ( string.IsNullOrEmpty( questID ) )
				return null;

			string chainID = null;
			List<string> questChainIDList = DataLoader.GetIDList<QuestChainData>();
			if ( questChainIDList != null ) {
				foreach( string curQuestChainID in questChainIDList ) {
					QuestChainData curQuestChain = DataLoader.GetData<QuestChainData>( curQuestChainID );
					if ( curQuestChain != null && curQuestChain.Quests != null ) {
						foreach( string curQuestID in curQuestChain.Quests ) {
							if ( curQuestID == questID )
								return curQuestChainID;
						}
					}
				}
			}

			return chainID;
		}
	}
}
