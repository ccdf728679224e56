using UnityEngine;
using System;
using System.Collections.Generic;

namespace Pelrania
{
	/// <summary>
	/// バトルのシーンクラステンプレート
	/// </summary>
	public partial class BattleScene
	{
		/// <summary>
		/// パーティにおける指定された順位の蘇生可能な味方キャラクターのキャラクター配列上のインデックスを取得
		/// </summary>
		/// <returns>The ally executable revive index by order in party.</returns>
		/// <param name="index">Index.</param>
		/// <param name="_skillIndex">_skill index.</param>
		/// <param name="skillGroups">Skill groups.</param>
		private int GetAllyExecutableReviveIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
		{
			// dataIndex counts only the actors that qualify. The result is the array index of the
			// index-th qualifying actor, or -1 with a skill index of 0 if there are fewer than
			// index+1 of them. The same pattern is used by the other ByOrderInParty methods.
			int dataIndex = 0;

			for(int i = 0; i < avatarNum_; ++i)
			{
				if(!IsAllyDoableAction(i))
				{
					continue;
				}

				if(IsActorExecutableReviveAction(avatarInfoes_[i].actor, out _skillIndex, skillGroups))
				{
					if(dataIndex == index)
					{
						return i;
					}

					++dataIndex;
				}
			}

			_skillIndex = 0;
			return -1;
		}

		/// <summary>
		/// パーティにおける指定された順位の蘇生可能な敵キャラクターのキャラクター配列上のインデックスを取得
		/// </summary>
		/// <returns>The enemy executable revive index by order in party.</returns>
		/// <param name="index">Index.</param>
		/// <param name="_skillIndex">_skill index.</param>
		/// <param name="skillGroups">Skill groups.</param>
		private int GetEnemyExecutableReviveIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
		{
			int dataIndex = 0;

			for(int i = 0; i < enemyNum_; ++i)
			{
				if(!IsEnemyDoableAction(i))
				{
					continue;
				}

				if(IsActorExecutableReviveAction(enemyInfoes_[i].actor, out _skillIndex, skillGroups))
				{
					if(dataIndex == index)
					{
						return i;
					}

					++dataIndex;
				}
			}

			_skillIndex = 0;
			return -1;
		}

		/// <summary>
		/// パーティにおける行動する味方キャラクターの重複防止数を取得
		/// </summary>
		/// <returns>The ally executable cut off number.</returns>
		/// <param name="skillGroups">Skill groups.</param>
		private int GetAllyExecutableCutOffNum(List<BattleUty.SkillGroup> skillGroups = null)
		{
			int num = 0;

			for(int i = 0; i < avatarNum_; ++i)
			{
				if(!IsAllyDoableAction(i))
				{
					continue;
				}

				int actionIndex;
				if(IsActorExecutableCutOffAction(avatarInfoes_[i].actor, out actionIndex, skillGroups))
				{
					++num;
				}
			}

			return num;
		}

		/// <summary>
		/// パーティにおける行動する敵キャラクターの重複防止数を取得
		/// </summary>
		/// <returns>The enemy executable cut off number.</returns>
		/// <param name="skillGroups">Skill groups.</param>
		private int GetEnemyExecutableCutOffNum(List<BattleUty.SkillGroup> skillGroups = null)
		{
			int num = 0;

			for(int i = 0; i < enemyNum_; ++i)
			{
				if(!IsEnemyDoableAction(i))
				{
					continue;
				}

				int actionIndex;
				if(IsActorExecutableCutOffAction(enemyInfoes_[i].actor, out actionIndex, skillGroups))
				{
					++num;
				}
			}

			return num;
		}

		/// <summary>
		/// パーティにおける指定された順位の重複防止可能な味方キャラクターのキャラクター配列上のインデックスを取得
		/// </summary>
		/// <returns>The ally executable cut off index by order in party.</returns>
		/// <param name="index">Index.</param>
		/// <param name="_skillIndex">_skill index.</param>
		/// <param name="skillGroups">Skill groups.</param>
		private int GetAllyExecutableCutOffIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
		{
			int dataIndex = 0;

			for(int i = 0; i < avatarNum_; ++i)
			{
				if(!IsAllyDoableAction(i))
				{
					continue;
				}

				if(IsActorExecutableCutOffAction(avatarInfoes_[i].actor, out _skillIndex, skillGroups))
				{
					if(dataIndex == index)
					{
						return i;
					}

					++dataIndex;
				}
			}

			_skillIndex = 0;
			return -1;
		}

		/// <summary>
		/// パーティにおける指定された順位の重複防止可能な敵キャラクターのキャラクター配列上のインデックスを取得
		/// </summary>
		/// <returns>The enemy executable cut off index by order in party.</returns>
		/// <param name="index">Index.</param>
		/// <param name="_skillIndex">_skill index.</param>
		/// <param name="skillGroups">Skill groups.</param>
		private int GetEnemyExecutableCutOffIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
		{
			int dataIndex = 0;

			for(int i = 0; i < enemyNum_; ++i)
			{
				if(!IsEnemyDoableAction(i))
				{
					continue;
				}

				if(IsActorExecutableCutOffAction(enemyInfoes_[i].actor, out _skillIndex, skillGroups))
				{
					if(dataIndex == index)
					{
						return i;
					}

					++dataIndex;
				}
			}

			_skillIndex = 0;
			return -1;
		}

		/// <summary>
		/// パーティにおける行動する味方キャラクターの詭弁可能数を取得
		/// </summary>
		/// <returns>The ally executable cover number.</returns>
		/// <param name="skillGroups">Skill groups.</param>
		private int GetAllyExecutableCoverNum(List<BattleUty.SkillGroup> skillGroups = null)
		{
			int num = 0;

			for(int i = 0; i < avatarNum_; ++i)
			{
				if(!IsAllyDoableAction(i))
				{
					continue;
				}

				int actionIndex;
				if(IsActorExecutableCoverAction(avatarInfoes_[i].actor, out actionIndex, skillGroups))
				{
					++num;
				}
			}

			return num;
		}

		/// <summary>
		/// パーティにおける行動する敵キャラクターの詭弁可能数を取得
		/// </summary>
		/// <returns>The enemy executable cover number.</returns>
		/// <param name="skillGroups">Skill groups.</param>
		private int GetEnemyExecutableCoverNum(List<BattleUty.SkillGroup> skillGroups = null)
		{
			int num = 0;

			for(int i = 0; i < enemyNum_; ++i)
			{
				if(!IsEnemyDoableAction(i))
				{
					continue;
				}

				int actionIndex;
				if(IsActorExecutableCoverAction(enemyInfoes_[i].actor, out actionIndex, skillGroups))
				{
					++num;
				}
			}

			return num;
		}

		/// <summary>
		/// パーティにおける指定された順位の詭弁可能な味方キャラクターのキャラクター配列上のインデックスを取得
		/// </summary>
		/// <returns>The ally executable cover index by order in party.</returns>
		/// <param name="index">Index.</param>
		/// <param name="_skillIndex">_skill index.</param>
		/// <param name="skillGroups">Skill groups.</param>
		private int GetAllyExecutableCoverIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
		{
			int dataIndex = 0;

			for(int i = 0; i < avatarNum_; ++i)
			{
				if(!IsAllyDoableAction(i))
				{
					continue;
				}

				if(IsActorExecutableCoverAction(avatarInfoes_[i].actor, out _skillIndex, skillGroups))
				{
					if(dataIndex == index)
					{
						return i;
					}

					++dataIndex;
				}
			}

			_skillIndex = 0;
			return -1;
		}

		/// <summary>
		/// パーティにおける指定された順位の詭弁可能な敵キャラクターのキャラクター配列上のインデックスを取得
		/// </summary>
		/// <returns>The enemy executable cover index by order in party.</returns>
		/// <param name="index">Index.</param>
		/// <param name="_skillIndex">_skill index.</param>
		/// <param name="skillGroups">Skill groups.</param>
		private int GetEnemyExecutableCoverIndexByOrderInParty(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
		{
			int dataIndex = 0;

			for(int i = 0; i < enemyNum_; ++i)
			{
				if(!IsEnemyDoableAction(i))
				{
					continue;
				}

				if(IsActorExecutableCoverAction(enemyInfoes_[i].actor, out _skillIndex, skillGroups))
				{
					if(dataIndex == index)
					{
						return i;
					}

					++dataIndex;
				}
			}

			_skillIndex = 0;
			return -1;
		}

		/// <summary>
		/// パーティにおける指定された順位の詭弁可能な味方キャラクターのキャラクター配列上のインデックスを
		/// 詭弁の有効度で降順ソートして取得
		/// </summary>
		/// <returns>The ally executable cover index by effect success rate.</returns>
		/// <param name="index">Index.</param>
		/// <param name="_skillIndex">_skill index.</param>
		/// <param name="skillGroups">Skill groups.</param>
		private int GetAllyExecutableCoverIndexByEffectSuccessRate(int index, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
		{
			List<int> indexList = new List<int>();
			{
				int actionIndex = 0;
				for(int i = 0; i < avatarNum_; ++i)
				{
					if(!IsAllyDoableAction(i))
					{
						continue;
					}

					if(IsActorExecutableCoverAction(avatarInfoes_[i].actor, out actionIndex, skillGroups))
					{
						string skillID = avatarInfoes_[i].actor.GetActionStatus().ActionInfos[actionIndex].SkillID;
						SkillData skillData = DataLoader.GetData<SkillData>(skillID);
						int effectSuccessRate = skillData.GetStatusEffectSuccessRate();
						// Packs three fields into one int so the list sorts on them: success rate
						// in bits 16 and up, character index in bits 8-15, action index in bits
						// 0-7. Example: rate 75, chara 2, action 3 gives (75<<16)|(2<<8)|3 =
						// 4915715. Character and action indices above 255 are truncated by the
						// byte casts.
						indexList.Add(((short)effectSuccessRate << 16) | (((byte)i) << 8) | ((byte)actionIndex));
					}
				}
			}

			indexList.Sort((int value1, int value2) => 
			{
				// Reads back the success rate from the top 16 bits; masking with 0xFFFF drops any
				// sign extension from the arithmetic shift.
				int effectSuccessRate1 = (value1 >> 16) & 0xFFFF;
				int effectSuccessRate2 = (value2 >> 16) & 0xFFFF;
				if(effectSuccessRate1 != effectSuccessRate2)
				{
					// Higher success rate sorts first (descending order).
					return effectSuccessRate2 - effectSuccessRate1;
				}

				// Ties are ordered by the packed character and action bytes together, so the lower
				// character index comes first, then the lower action index.
				int index1 = value1 & 0xFFFF;
				int index2 = value2 & 0xFFFF;
				return index1 - index2;
			});

			if(index >= 0 && index < indexList.Count)
			{
				// The low byte is the action index packed above; the next byte is the character
				// index returned.
				_skillIndex = indexList[index] & 0xFF;
				return (indexList[index] >> 8) & 0xFF;
			}

			_skillIndex = 0;
			return -1;
		}

		/// <summary>
		/// 行動可能な物理攻撃の定義済みスキルIDを所有するアクターを判定
		/// </summary>
		/// <returns><c>true</c>, if actor executable attack action was ised, <c>false</c> otherwise.</returns>
		/// <param name="actor">Actor.</param>
		/// <param name="_skillIndex">_skill index.</param>
		/// <param name="skillGroups">Skill groups.</param>
		private bool IsActorExecutableAttackAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
		{
			return IsActorExecutableTypeAction(actor, SkillType.Attack, out _skillIndex, skillGroups);
		}

		/// <summary>
		/// 行動可能な魔法攻撃の定義済みスキルIDを所有するアクターを判定
		/// </summary>
		/// <returns><c>true</c>, if actor executable magic attack action was ised, <c>false</c> otherwise.</returns>
		/// <param name="actor">Actor.</param>
		/// <param name="_skillIndex">_skill index.</param>
		/// <param name="skillGroups">Skill groups.</param>
		private bool IsActorExecutableMagicAttackAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
		{
			return IsActorExecutableTypeAction(actor, SkillType.Magic, out _skillIndex, skillGroups);
		}

		/// <summary>
		/// 行動可能な回復の定義済みスキルIDを所有するアクターを判定
		/// </summary>
		/// <returns><c>true</c>, if actor executable heal action was ised, <c>false</c> otherwise.</returns>
		/// <param name="actor">Actor.</param>
		/// <param name="_skillIndex">_skill index.</param>
		/// <param name="skillGroups">Skill groups.</param>
		private bool IsActorExecutableHealAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
		{
			return IsActorExecutableTypeAction(actor, SkillType.Heal, out _skillIndex, skillGroups);
		}

		/// <summary>
		/// 行動可能な付加(強化)の定義済みスキルIDを所有するアクターを判定
		/// </summary>
		/// <returns><c>true</c>, if actor executable enhance action was ised, <c>false</c> otherwise.</returns>
		/// <param name="actor">Actor.</param>
		/// <param name="_skillIndex">_skill index.</param>
		/// <param name="skillGroups">Skill groups.</param>
		private bool IsActorExecutableEnhanceAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
		{
			return IsActorExecutableTypeAction(actor, SkillType.Buff, out _skillIndex, skillGroups);
		}

		/// <summary>
		/// 行動可能な弱体(妨害)の定義済みスキルIDを所有するアクターを判定
		/// </summary>
		/// <returns><c>true</c>, if actor executable enfeeble action was ised, <c>false</c> otherwise.</returns>
		/// <param name="actor">Actor.</param>
		/// <param name="_skillIndex">_skill index.</param>
		/// <param name="skillGroups">Skill groups.</param>
		private bool IsActorExecutableEnfeebleAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
		{
			return IsActorExecutableTypeAction(actor, SkillType.Status, out _skillIndex, skillGroups);
		}

		/// <summary>
		/// 行動可能な収集の定義済みスキルIDを所有するアクターを判定
		/// </summary>
		/// <returns><c>true</c>, if actor executable collect action was ised, <c>false</c> otherwise.</returns>
		/// <param name="actor">Actor.</param>
		/// <param name="_skillIndex">_skill index.</param>
		/// <param name="skillGroups">Skill groups.</param>
		private bool IsActorExecutableCollectAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
		{
			return IsActorExecutableTypeAction(actor, SkillType.Collect, out _skillIndex, skillGroups);
		}

		/// <summary>
		/// 行動可能指定種類の定義済みスキルIDを所有するアクターを判定
		/// </summary>
		/// <returns><c>true</c>, if actor executable type action was ised, <c>false</c> otherwise.</returns>
		/// <param name="actor">Actor.</param>
		/// <param name="skillType">Skill type.</param>
		/// <param name="_skillIndex">_skill index.</param>
		/// <param name="skillGroups">Skill groups.</param>
		private bool IsActorExecutableTypeAction(IBattleActor actor, SkillType skillType, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
		{
			// Returns the first executable action, in dictionary key order, whose skill matches
			// the type and passes the group filter. A null skillGroups disables the group filter.
			foreach(int actionIndex in actor.GetActionStatus().ActionInfos.Keys)
			{
				if(actor.GetActionStatus().IsActionExecutable(actionIndex))
				{
					string skillID = actor.GetActionStatus().ActionInfos[actionIndex].SkillID;

					if(skillGroups != null)
					{
						if(!skillGroups.Contains(BattleUty.GetSkillGroup(skillID)))
						{
							continue;
						}
					}

					SkillData skillData = DataLoader.GetData<SkillData>(skillID);
					if(skillData.Type == skillType)
					{
						_skillIndex = actionIndex;
						return true;
					}
				}
			}
			
			_skillIndex = 0;
			return false;
		}

		/// <summary>
		/// 行動可能な蘇生の定義済みスキルIDを所有するアクターを判定
		/// </summary>
		/// <returns><c>true</c>, if actor executable revive action was ised, <c>false</c> otherwise.</returns>
		/// <param name="actor">Actor.</param>
		/// <param name="_skillIndex">_skill index.</param>
		/// <param name="skillGroups">Skill groups.</param>
		private bool IsActorExecutableReviveAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
		{
			bool isRevive = false;
			int reviveActionIndex = 0;
			// Stops at the first executable revive skill in key order. If none is found, the out
			// index is 0, which does not point to a real skill, so callers must check the bool.
			foreach(int actionIndex in actor.GetActionStatus().ActionInfos.Keys)
			{
				if(actor.GetActionStatus().IsActionExecutable(actionIndex))
				{
					string skillID = actor.GetActionStatus().ActionInfos[actionIndex].SkillID;

					if(skillGroups != null)
					{
						if(!skillGroups.Contains(BattleUty.GetSkillGroup(skillID)))
						{
							continue;
						}
					}

					if(BattleUty.IsReviveSkillID(skillID))
					{
						reviveActionIndex = actionIndex;
						isRevive = true;
						break;
					}
				}
			}

			if(isRevive)
			{
				_skillIndex = reviveActionIndex;
				return true;
			}

			_skillIndex = 0;
			return false;
		}

		/// <summary>
		/// 行動可能な重複防止の定義済みスキルIDを所有するアクターを判定
		/// </summary>
		/// <returns><c>true</c>, if actor executable cut off action was ised, <c>false</c> otherwise.</returns>
		/// <param name="actor">Actor.</param>
		/// <param name="_skillIndex">_skill index.</param>
		/// <param name="skillGroups">Skill groups.</param>
		private bool IsActorExecutableCutOffAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
		{
			bool isCutOff= false ;
			int cutOffActionIndex = 0;

			// Same first-match rule as revive, applied to cut-off skill IDs.
			foreach(int actionIndex in actor.GetActionStatus().ActionInfos.Keys)
			{
				if(actor.GetActionStatus().IsActionExecutable(actionIndex))
				{
					string skillID = actor.GetActionStatus().ActionInfos[actionIndex].SkillID;

					if(skillGroups != null)
					{
						if(!skillGroups.Contains(BattleUty.GetSkillGroup(skillID)))
						{
							continue;
						}
					}

					if(BattleUty.IsCutOffSkillID(skillID))
					{
						cutOffActionIndex = actionIndex;
						isCutOff = true;
						break;
					}
				}
			}
			
			if(isCutOff)
			{
				_skillIndex = cutOffActionIndex;
				return true;
			}
			
			_skillIndex = 0;
			return false;
		}

		/// <summary>
		/// 行動可能な詭弁の定義済みスキルIDを所有するアクターを判定
		/// </summary>
		/// <returns><c>true</c>, if actor executable cover action was ised, <c>false</c> otherwise.</returns>
		/// <param name="actor">Actor.</param>
		/// <param name="_skillIndex">_skill index.</param>
		/// <param name="skillGroups">Skill groups.</param>
		private bool IsActorExecutableCoverAction(IBattleActor actor, out int _skillIndex, List<BattleUty.SkillGroup> skillGroups = null)
		{
			// int.MinValue marks that no Cover skill has been found yet. Among the executable
			// Cover skills, the one with the highest success rate is chosen; on equal rates the
			// first one in key order is kept.
			int maxEffectRate = int.MinValue;
			int coverActionIndex = 0;

			foreach(int actionIndex in actor.GetActionStatus().ActionInfos.Keys)
			{
				if(actor.GetActionStatus().IsActionExecutable(actionIndex))
				{
					string skillID = actor.GetActionStatus().ActionInfos[actionIndex].SkillID;

					if(skillGroups != null)
					{
						if(!skillGroups.Contains(BattleUty.GetSkillGroup(skillID)))
						{
							continue;
						}
					}

					SkillData skillData = DataLoader.GetData<SkillData>(skillID);
					if(skillData.HasStatusEffect(StatusEffect.Cover))
					{
						int effectRate = skillData.GetStatusEffectSuccessRate();
						if(effectRate > maxEffectRate)
						{
							maxEffectRate = effectRate;
							coverActionIndex = actionIndex;
						}
					}
				}
			}

			if(maxEffectRate > int.MinValue)
			{
				_skillIndex = coverActionIndex;
				return true;
			}

			_skillIndex = 0;
			return false;
		}

		/// <summary>
		/// 動作可能な味方キャラクター数を取得
		/// </summary>
		/// <returns>The ally beable target number.</returns>
		/// <param name="aliveStateConds">Alive state conds.</param>
		/// <param name="essences">Essences.</param>
		/// <param name="resistConds">Resist conds.</param>
		private int GetAllyBeableTargetNum(List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null, List<ResistCond> resistConds = null)
		{
			int num = 0;

			for(int i = 0; i < avatarNum_; ++i)
			{
				if(IsAllyBeableTarget(i, aliveStateConds, essences, resistConds))
				{
					++num;
				}
			}

			return num;
		}

		/// <summary>
		/// 動作可能な敵キャラクター数を取得
		/// </summary>
		/// <returns>The enemy beable target number.</returns>
		/// <param name="aliveStateConds">Alive state conds.</param>
		/// <param name="essences">Essences.</param>
		/// <param name="resistConds">Resist conds.</param>
		private int GetEnemyBeableTargetNum(List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null, List<ResistCond> resistConds = null)
		{
			int num = 0;

			for(int i = 0; i < enemyNum_; ++i)
			{
				if(IsEnemyBeableTarget(i, aliveStateConds, essences, resistConds))
				{
					++num;
				}
			}

			return num;
		}

		/// <summary>
		/// 与えられた条件をパスした味方キャラクター達のリストを取得
		/// </summary>
		/// <returns>The ally target candidates.</returns>
		/// <param name="aliveStateConds">Alive state conds.</param>
		/// <param name="essences">Essences.</param>
		private List<int> GetAllyTargetCandidates(List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null)
		{
			List<int> candidates = new List<int>();

			for(int i = 0; i < avatarNum_; ++i)
			{
				if(IsAllyBeableTarget(i, aliveStateConds, essences))
				{
					candidates.Add(i);
				}
			}

			return candidates;
		}

		/// <summary>
		/// 与えられた条件をパスした敵キャラクター達のリストを取得
		/// </summary>
		/// <returns>The enemy target candidates.</returns>
		/// <param name="aliveStateConds">Alive state conds.</param>
		/// <param name="essences">Essences.</param>
		private List<int> GetEnemyTargetCandidates(List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null)
		{
			List<int> candidates = new List<int>();

			for(int i = 0; i < enemyNum_; ++i)
			{
				if(IsEnemyBeableTarget(i, aliveStateConds, essences))
				{
					candidates.Add(i);
				}
			}

			return candidates;
		}

		/// <summary>
		/// 与えられた条件をパスした味方キャラクター達のパーティ順位から指定された順位のインデックスを取得
		/// </summary>
		/// <returns>The ally target index by order in party.</returns>
		/// <param name="index">Index.</param>
		/// <param name="aliveStateConds">Alive state conds.</param>
		/// <param name="essences">Essences.</param>
		private int GetAllyTargetIndexByOrderInParty(int index, List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null)
		{
			int dataIndex = 0;

			for(int i = 0; i < avatarNum_; ++i)
			{
				if(IsAllyBeableTarget(i, aliveStateConds, essences))
				{
					if(dataIndex == index)
					{
						return i;
					}
					++dataIndex;
				}
			}

			return -1;
		}

		/// <summary>
		/// 与えられた条件をパスした敵キャラクター達のパーティ順位から指定された順位のインデックスを取得
		/// </summary>
		/// <returns>The enemy target index by order in party.</returns>
		/// <param name="index">Index.</param>
		/// <param name="aliveStateConds">Alive state conds.</param>
		/// <param name="essences">Essences.</param>
		private int GetEnemyTargetIndexByOrderInParty(int index, List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null)
		{
			int dataIndex = 0;

			for(int i = 0; i < enemyNum_; ++i)
			{
				if(IsEnemyBeableTarget(i, aliveStateConds, essences))
				{
					if(dataIndex == index)
					{
						return i;
					}
					++dataIndex;
				}
			}

			return -1;
		}

		/// <summary>
		/// ターゲットパーティのキャラクター配列上における弱体(の対象)が最も打ちやすいキャラクターのインデックスを取得
		/// </summary>
		/// <returns>The target index by weakened.</returns>
		/// <param name="aliveStateConds">Alive state conds.</param>
		/// <param name="essences">Essences.</param>
		private int GetTargetIndexByWeakened(List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null)
		{
			if(actionInfo_.targetPartyIndex == 0)
			{
				return GetAllyTargetIndexByWeakened(aliveStateConds, essences);
			}

			return GetEnemyTargetIndexByWeakened(aliveStateConds, essences);
		}

		/// <summary>
		/// 味方キャラクター群のキャラクター配列上における弱体(の対象)が最も打ちやすいキャラクターのインデックスを取得
		/// </summary>
		/// <returns>The ally target index by weakened.</returns>
		/// <param name="aliveStateConds">Alive state conds.</param>
		/// <param name="essences">Essences.</param>
		private int GetAllyTargetIndexByWeakened(List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null)
		{
			int targetCharaIndex = -1;
			float targetHPRatio = float.MaxValue;

			for(int i = 0; i < avatarNum_; ++i)
			{
				if(IsAllyBeableTarget(i, aliveStateConds, essences))
				{
					float hpRatio = GetAllyHPRatioByIndex(i);
					// The lowest HP ratio wins; on a tie the lower index is kept. Returns -1 when
					// no character qualifies.
					if(targetCharaIndex < 0 || hpRatio < targetHPRatio)
					{
						targetCharaIndex = i;
						targetHPRatio = hpRatio;
					}
				}
			}

			return targetCharaIndex;
		}

		/// <summary>
		/// 敵キャラクター群のキャラクター配列上における弱体(の対象)が最も打ちやすいキャラクターのインデックスを取得
		/// </summary>
		/// <returns>The enemy target index by weakened.</returns>
		/// <param name="aliveStateConds">Alive state conds.</param>
		/// <param name="essences">Essences.</param>
		private int GetEnemyTargetIndexByWeakened(List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null)
		{
			int targetCharaIndex = -1;
			float targetHPRatio = float.MaxValue;

			for(int i = 0; i < enemyNum_; ++i)
			{
				if(IsEnemyBeableTarget(i, aliveStateConds, essences))
				{
					float hpRatio = GetEnemyHPRatioByIndex(i);
					if(targetCharaIndex < 0 || hpRatio < targetHPRatio)
					{
						targetCharaIndex = i;
						targetHPRatio = hpRatio;
					}
				}
			}

			return targetCharaIndex;
		}

		/// <summary>
		/// ターゲットパーティのキャラクター配列上にて、指定属性に対する睡眠などの状態異常成功倍率が最も高いキャラクターのインデックスを取得
		/// </summary>
		/// <returns>The target index by weak in attack type.</returns>
		/// <param name="skillElement">Skill element.</param>
		/// <param name="aliveStateConds">Alive state conds.</param>
		/// <param name="essences">Essences.</param>
		/// <param name="isRandom">If set to <c>true</c> is random.</param>
		private int GetTargetIndexByWeakInAttackType(SkillElement skillElement, List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null, bool isRandom = false)
		{
			if(actionInfo_.targetPartyIndex == 0)
			{
				return GetAllyTargetIndexByWeakInAttackType(skillElement, aliveStateConds, essences, isRandom);
			}

			return GetEnemyTargetIndexByWeakInAttackType(skillElement, aliveStateConds, essences, isRandom);
		}

		/// <summary>
		/// 味方キャラクター群のキャラクター配列上にて、指定属性に対する睡眠などの状態異常成功倍率が最も高いキャラクターのインデックスを取得
		/// </summary>
		/// <returns>The ally target index by weak in attack type.</returns>
		/// <param name="skillElement">Skill element.</param>
		/// <param name="aliveStateConds">Alive state conds.</param>
		/// <param name="essences">Essences.</param>
		/// <param name="isRandom">If set to <c>true</c> is random.</param>
		private int GetAllyTargetIndexByWeakInAttackType(SkillElement skillElement, List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null, bool isRandom = false)
		{
			List<int> minCandidates = new List<int>();
			int minIndex = -1;
			float minSuccessRate = float.MinValue;
			for(int i = 0; i < avatarNum_; ++i)
			{
				if(IsAllyBeableTarget(i, aliveStateConds, essences))
				{
					float successRate = GetAttackTypeStatusSuccessRateMagnifyRatio(GetActorByIndex(0, i), skillElement);
					// Despite the "min" names, this keeps the highest success-rate multiplier. A
					// new maximum clears the tie list, so minCandidates ends up holding every
					// index that shares the top value.
					if(minIndex < 0 || successRate > minSuccessRate)
					{
						minCandidates.Clear();
						minIndex = i;
						minSuccessRate = successRate;
					}

					if(successRate == minSuccessRate)
					{
						minCandidates.Add(i);
					}
				}
			}

			// Without isRandom, the first index with the top value is returned. With isRandom, one
			// of the tied indices is picked uniformly.
			if(isRandom)
			{
				int count = minCandidates.Count;
				if(count > 0)
				{
					int at = UnityEngine.Random.Range(0, count);
					minIndex = minCandidates[at];
				}
			}

			return minIndex;
		}

		/// <summary>
		/// 敵キャラクター群のキャラクター配列上にて、指定属性に対する睡眠などの状態異常成功倍率が最も高いキャラクターのインデックスを取得
		/// </summary>
		/// <returns>The enemy target index by weak in attack type.</returns>
		/// <param name="skillElement">Skill element.</param>
		/// <param name="aliveStateConds">Alive state conds.</param>
		/// <param name="essences">Essences.</param>
		/// <param name="isRandom">If set to <c>true</c> is random.</param>
		private int GetEnemyTargetIndexByWeakInAttackType(SkillElement skillElement, List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null, bool isRandom = false)
		{
			List<int> minCandidates = new List<int>();
			int minIndex = -1;
			float minSuccessRate = float.MinValue;
			for(int i = 0; i < enemyNum_; ++i)
			{
				if(IsEnemyBeableTarget(i, aliveStateConds, essences))
				{
					float successRate = GetAttackTypeStatusSuccessRateMagnifyRatio(GetActorByIndex(1, i), skillElement);
					if(minIndex < 0 || successRate > minSuccessRate)
					{
						minCandidates.Clear();
						minIndex = i;
						minSuccessRate = successRate;
					}

					if(successRate == minSuccessRate)
					{
						minCandidates.Add(i);
					}
				}
			}

			if(isRandom)
			{
				int count = minCandidates.Count;
				if(count > 0)
				{
					int at = UnityEngine.Random.Range(0, count);
					minIndex = minCandidates[at];
				}
			}

			return minIndex;
		}

		/// <summary>
		/// ターゲットパーティのキャラクター配列上において優先度が高いキャラクターのインデックスを取得
		/// </summary>
		/// <returns>The target index by priority.</returns>
		/// <param name="aliveStateConds">Alive state conds.</param>
		/// <param name="essences">Essences.</param>
		private int GetTargetIndexByPriority(List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null)
		{
			if(actionInfo_.targetPartyIndex == 0)
			{
				return GetAllyTargetIndexByPriority(aliveStateConds, essences);
			}

			return GetEnemyTargetIndexByPriority(aliveStateConds, essences);
		}

		/// <summary>
		/// 味方キャラクター群のキャラクター配列上において優先度が高いキャラクターのインデックスを取得
		/// </summary>
		/// <returns>The target index by priority.</returns>
		/// <param name="aliveStateConds">Alive state conds.</param>
		/// <param name="essences">Essences.</param>
		private int GetAllyTargetIndexByPriority(List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null)
		{
			int targetCharaIndex = -1;

			// For allies, "priority" simply means the first qualifying character in party order.
			for(int i = 0; i < avatarNum_; ++i)
			{
				if(IsAllyBeableTarget(i, aliveStateConds, essences))
				{
					targetCharaIndex = i;
					break;
				}
			}

			return targetCharaIndex;
		}

		/// <summary>
		/// 敵キャラクター群のキャラクター配列上において優先度が高いキャラクターのインデックスを取得
		/// </summary>
		/// <returns>The target index by priority.</returns>
		/// <param name="aliveStateConds">Alive state conds.</param>
		/// <param name="essences">Essences.</param>
		private int GetEnemyTargetIndexByPriority(List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null)
		{
			int targetCharaIndex = -1;
			int priority = int.MaxValue;

			for(int i = 0; i < enemyNum_; ++i)
			{
				if(IsEnemyBeableTarget(i, aliveStateConds, essences))
				{
					int enemyPriority = BattleUty.GetEnemyPriority(GetActorByIndex(1, i).GetActorID());
					// A lower enemy priority value ranks higher; on equal values the lower index
					// is kept.
					if((targetCharaIndex < 0) || (enemyPriority < priority))
					{
						targetCharaIndex = i;
						priority = enemyPriority;
					}
				}
			}

			return targetCharaIndex;
		}

		/// <summary>
		/// ターゲットパーティのキャラクター配列上にてランダムなキャラクターのインデックスを取得
		/// </summary>
		/// <returns>The target index by random.</returns>
		/// <param name="aliveStateConds">Alive state conds.</param>
		/// <param name="essences">Essences.</param>
		private int GetTargetIndexByRandom(List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null)
		{
			if(actionInfo_.targetPartyIndex == 0)
			{
				return GetAllyTargetIndexByRandom(aliveStateConds, essences);
			}

			return GetEnemyTargetIndexByRandom(aliveStateConds, essences);
		}

		/// <summary>
		/// 味方キャラクター群のキャラクター配列上にてランダムなキャラクターのインデックスを取得
		/// </summary>
		/// <returns>The ally target index by random.</returns>
		/// <param name="aliveStateConds">Alive state conds.</param>
		/// <param name="essences">Essences.</param>
		private int GetAllyTargetIndexByRandom(List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null)
		{
			// Picks the rand-th qualifying character. The count and the scan must use the same
			// conditions, or the loop can fall through and return -1.
			int beable = GetAllyBeableTargetNum(aliveStateConds, essences);

			if(beable > 0)
			{
				int rand = UnityEngine.Random.Range(0, beable);
				int index = 0;
				for(int i = 0; i < avatarNum_; ++i)
				{
					if(IsAllyBeableTarget(i, aliveStateConds, essences))
					{
						if(index == rand)
						{
							return i;
						}
						++index;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// 敵キャラクター群のキャラクター配列上にてランダムなキャラクターのインデックスを取得
		/// </summary>
		/// <returns>The enemy target index by random.</returns>
		/// <param name="aliveStateConds">Alive state conds.</param>
		/// <param name="essences">Essences.</param>
		private int GetEnemyTargetIndexByRandom(List<AliveStateCond> aliveStateConds = null, List<Essence> essences = null)
		{
			int beable = GetEnemyBeableTargetNum(aliveStateConds, essences);

			if(beable > 0)
			{
				int rand = UnityEngine.Random.Range(0, beable);
				int index = 0;
				for(int i = 0; i < enemyNum_; ++i)
				{
					if(IsEnemyBeableTarget(i, aliveStateConds, essences))
					{
						if(index == rand)
						{
							return i;
						}
						++index;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// すばやさに基づいた行動キャラクターのパーティインデックスとキャラクターインデックスを取得
		/// </summary>
		/// <returns><c>true</c>, if an action character was found, <c>false</c> otherwise.</returns>
		/// <param name="partyIndex">Party index.</param>
		/// <param name="charaIndex">Character index.</param>
		private bool GetActionCharacterIndexByAgility(out int partyIndex, out int charaIndex)
		{
			bool ok = false;

			int actorNum = avatarNum_ + enemyNum_;
			int actionPartyIndex = 0;
			int actionCharaIndex = 0;
			int maxAgility = int.MinValue;
			for(int i = 0; i < actorNum; ++i)
			{
				IBattleActor actor;
				int pIndex;
				int cIndex;
				if(i < avatarNum_)
				{
					pIndex = 0;
					cIndex = i;
					if(!IsAllyDoableAction(cIndex))
					{
						continue;
					}
					actor = avatarInfoes_[cIndex].actor;
				}
				else
				{		
					pIndex = 1;
					cIndex = i - avatarNum_;
					if(!IsEnemyDoableAction(cIndex))
					{
						continue;
					}
					actor = enemyInfoes_[cIndex].actor;
				}

				// Actors with no selected action, or whose action is already done this turn, are
				// never chosen.
				if(!actor.GetActionStatus().IsActionSelect())
				{
					continue;
				}

				if(actor.GetActionStatus().ActionDone)
				{
					continue;
				}

				int actionIndex = actor.GetActionStatus().ActionSelectIndex;
				string skillID = actor.GetActionStatus().ActionInfos[actionIndex].SkillID;
				SkillData skillData = DataLoader.GetData<SkillData>(skillID);
				// A selected Buff or Defend skill without Cover acts ahead of everyone: the loop
				// stops at the first such actor in scan order (allies before enemies) and skips
				// the agility comparison.
				if((skillData.Type == SkillType.Buff) || (skillData.Type == SkillType.Defend))
				{
					if(!skillData.HasStatusEffect(StatusEffect.Cover))
					{
						actionCharaIndex = cIndex;
						actionPartyIndex = pIndex;
						ok = true;
						maxAgility = GetActorTotalAgility(actor);
						break;
					}
				}

				// Otherwise the highest total agility wins. The strict comparison means that on a
				// tie the earlier actor in scan order (allies first, lower index first) keeps the
				// turn.
				if(GetActorTotalAgility(actor) > maxAgility)
				{
					maxAgility = GetActorTotalAgility(actor);
					actionCharaIndex = cIndex;
					actionPartyIndex = pIndex;
					ok = true;
				}
			}

			partyIndex = actionPartyIndex;
			charaIndex = actionCharaIndex;
			return ok;
		}

		/// <summary>
		/// 味方キャラクター群における状態異常:詭弁の対象数を取得
		/// </summary>
		/// <returns>The ally cover number.</returns>
		private int GetAllyCoverNum()
		{
			int num = 0;

			for(int i = 0; i < avatarNum_; ++i)
			{
				if(avatarInfoes_[i].actor.GetBattleStatus().HasStatus(StatusEffect.Cover))
				{
					++num;
				}
			}

			return num;
		}

		/// <summary>
		/// 敵キャラクター群における状態異常:詭弁の対象数を取得
		/// </summary>
		/// <returns>The enemy cover number.</returns>
		private int GetEnemyCoverNum()
		{
			int num = 0;

			for(int i = 0; i < enemyNum_; ++i)
			{
				if(enemyInfoes_[i].actor.GetBattleStatus().HasStatus(StatusEffect.Cover))
				{
					++num;
				}
			}

			return num;
		}

		/// <summary>
		/// 指定された味方キャラクター配列上における順位の状態異常:詭弁の対象のキャラクター配列上のインデックスを取得
		/// </summary>
		/// <returns>The ally cover index by order in party.</returns>
		/// <param name="index">Index.</param>
		private int GetAllyCoverIndexByOrderInParty(int index)
		{
			int clearIndex = 0;

			for(int i = 0; i < avatarNum_; ++i)
			{
				if(avatarInfoes_[i].actor.GetBattleStatus().HasStatus(StatusEffect.Cover))
				{
					if(clearIndex == index)
					{
						return i;
					}
					++clearIndex;
				}
			}

			return -1;
		}

		/// <summary>
		/// 指定された敵キャラクター配列上における順位の状態異常:詭弁の対象のキャラクター配列上のインデックスを取得
		/// </summary>
		/// <returns>The enemy cover index by order in party.</returns>
		/// <param name="index">Index.</param>
		private int GetEnemyCoverIndexByOrderInParty(int index)
		{
			int clearIndex = 0;

			for(int i = 0; i < enemyNum_; ++i)
			{
				if(enemyInfoes_[i].actor.GetBattleStatus().HasStatus(StatusEffect.Cover))
				{
					if(clearIndex == index)
					{
						return i;
					}
					++clearIndex;
				}
			}

			return -1;
		}

		/// <summary>
		/// 指定された味方キャラクター配列上における経過ターン順位の状態異常:詭弁の対象のキャラクター配列上のインデックスを取得
		/// </summary>
		/// <returns>The ally cover index by action turn.</returns>
		/// <param name="index">Index.</param>
		private int GetAllyCoverIndexByActionTurn(int index)
		{
			List<int> coverList = new List<int>();

			for(int i = 0; i < avatarNum_; ++i)
			{
				if(avatarInfoes_[i].actor.GetBattleStatus().HasStatus(StatusEffect.Cover))
				{
					int passedTurnNum = int.MaxValue;
					// Uses the smallest passed-turn count across this character's Cover entries.
					for(int j = 0, count = avatarInfoes_[i].actor.GetBattleStatus().GetStatusNum(StatusEffect.Cover); j < count; ++j)
					{
						int num = avatarInfoes_[i].actor.GetBattleStatus().GetPassedTurnNum(StatusEffect.Cover, j);
						if(num < passedTurnNum)
						{
							passedTurnNum = num;
						}
					}

					if(passedTurnNum < int.MaxValue)
					{
						// Packs the smallest passed-turn count into the high 16 bits and the
						// character index into the low bits, so sorting the whole int orders by
						// turn count and then by index. Example: 3 turns for character 1 gives
						// (3<<16)|1 = 196609.
						coverList.Add(((short)passedTurnNum << 16) | i);
					}
				}
			}

			// Ascending subtraction order: the cover holder with the fewest passed turns comes
			// first.
			coverList.Sort((int value1, int value2) => { return (value1 - value2); } );

			if(index >= 0 && index < coverList.Count)
			{
				// Keeps only the low 16 bits, which hold the character index.
				return coverList[index] & 0xFFFF;
			}

			return -1;
		}

		/// <summary>
		/// 指定された敵キャラクター配列上における経過ターン順位の状態異常:詭弁の対象のキャラクター配列上のインデックスを取得
		/// </summary>
		/// <returns>The enemy cover index by action turn.</returns>
		/// <param name="index">Index.</param>
		private int GetEnemyCoverIndexByActionTurn(int index)
		{
			List<int> coverList = new List<int>();

			for(int i = 0; i < enemyNum_; ++i)
			{
				if(enemyInfoes_[i].actor.GetBattleStatus().HasStatus(StatusEffect.Cover))
				{
					int passedTurnNum = int.MaxValue;
					for(int j = 0, count = enemyInfoes_[i].actor.GetBattleStatus().GetStatusNum(StatusEffect.Cover); j < count; ++j)
					{
						int num = enemyInfoes_[i].actor.GetBattleStatus().GetPassedTurnNum(StatusEffect.Cover, j);
						if(num < passedTurnNum)
						{
							passedTurnNum = num;
						}
					}

					if(passedTurnNum < int.MaxValue)
					{
						coverList.Add(((short)passedTurnNum << 16) | i);
					}
				}
			}
			
			coverList.Sort((int value1, int value2) => { return (value1 - value2); } );

			if(index >= 0 && index < coverList.Count)
			{
				return coverList[index] & 0xFFFF;
			}
			
			return -1;
		}

		/// <summary>
		/// ターゲット順位に含まれるキャラクターの状態異常:詭弁による入れ替えを試みる
		/// </summary>
		/// <returns><c>true</c>, if change target by cover was tryed, <c>false</c> otherwise.</returns>
		private bool TryChangeTargetByCover()
		{
			bool change = false;

			SkillData skillData = DataLoader.GetData<SkillData>(actionInfo_.skillID);
			// Attacks that hit the whole party are never redirected.
			if(skillData.Target.IsForAll())
			{
				return change;
			}

			int coverNum = 0;
			if(actionInfo_.targetPartyIndex == 0)
			{
				coverNum = GetAllyCoverNum();
			}
			else
			{
				coverNum = GetEnemyCoverNum();
			}

			if(coverNum <= 0)
			{
				return change;
			}
			else
			{
				// Cover holders are tried in order of fewest passed turns first, so the most
				// recently applied cover gets the first chance to take the hit.
				for(int i = 0; i < coverNum; ++i)
				{
					int coverIndex = 0;
					if(actionInfo_.targetPartyIndex == 0)
					{
						coverIndex = GetAllyCoverIndexByActionTurn(i);
					}
					else
					{
						coverIndex = GetEnemyCoverIndexByActionTurn(i);
					}

					if(coverIndex >= 0)
					{
						IBattleActor coverActor = GetActorByIndex(actionInfo_.targetPartyIndex, coverIndex);
						for(int j = 0, count = coverActor.GetBattleStatus().GetStatusNum(StatusEffect.Cover); j < count; ++j)
						{
							int success = coverActor.GetBattleStatus().GetEffectSuccessRate(StatusEffect.Cover, j);
							// Each Cover entry rolls independently against its success rate on a
							// 0..STEP_FLEE scale. The first success redirects the single target to
							// the cover holder and stops all further rolls.
							if(UnityEngine.Random.Range(0, BattleScene.STEP_FLEE) < success)
							{
								actionInfo_.targetCharaIndex = coverIndex;
								// Candidates are replaced so that later steps see only the cover
								// holder as the target.
								actionInfo_.targetCharaCandidates.Clear();
								actionInfo_.targetCharaCandidates.Add(coverIndex);
								change = true;
								break;
							}
						}

						if(change)
						{
							break;
						}
					}
				}
			}

			return change;
		}

		/// <summary>
		/// 行動キャラクターに関する情報は正常か
		/// </summary>
		/// <returns><c>true</c> if this instance is actor info legal; otherwise, <c>false</c>.</returns>
		private bool IsActorInfoLegal()
		{
			// Any party index other than 0 is treated as the enemy party, here and throughout this
			// class.
			if(actionInfo_.partyIndex == 0)
			{
				return actionInfo_.charaIndex >= 0 && actionInfo_.charaIndex < avatarNum_;
			}

			return actionInfo_.charaIndex >= 0 && actionInfo_.charaIndex < enemyNum_;
		}

		/// <summary>
		/// ターゲットに関する情報は正常か
		/// </summary>
		/// <returns><c>true</c> if this instance is target info legal; otherwise, <c>false</c>.</returns>
		private bool IsTargetInfoLegal()
		{
			SkillData skillData = DataLoader.GetData<SkillData>(actionInfo_.skillID);
			if(skillData.Target.IsForAll())
			{
				// Whole-party skills are valid once they have at least one candidate;
				// single-target skills need an index within the target party's range.
				return actionInfo_.targetCharaCandidates.Count > 0;
			}

			if(actionInfo_.targetPartyIndex == 0)
			{
				return actionInfo_.targetCharaIndex >= 0 && actionInfo_.targetCharaIndex < avatarNum_;
			}

			return actionInfo_.targetCharaIndex >= 0 && actionInfo_.targetCharaIndex < enemyNum_;
		}

		/// <summary>
		/// 行動キャラクターのパーティのインデックスを取得
		/// </summary>
		/// <returns>The actor party index.</returns>
		private int GetActorPartyIndex()
		{
			return actionInfo_.partyIndex;
		}

		/// <summary>
		/// 行動キャラクターのキャラクターのインデックスを取得
		/// </summary>
		/// <returns>The actor character index.</returns>
		private int GetActorCharacterIndex()
		{
			return actionInfo_.charaIndex;
		}

		/// <summary>
		/// 行動キャラクターを取得
		/// </summary>
		/// <returns>The actor.</returns>
		private IBattleActor GetActor()
		{
			if(IsActorInfoLegal())
			{
				if(actionInfo_.partyIndex == 0)
				{
					return avatarInfoes_[actionInfo_.charaIndex].actor;
				}

				return enemyInfoes_[actionInfo_.charaIndex].actor;
			}

			return null;
		}

		/// <summary>
		/// ターゲットキャラクターのパーティのインデックスを取得
		/// </summary>
		/// <returns>The target party index.</returns>
		private int GetTargetPartyIndex()
		{
			return actionInfo_.targetPartyIndex;
		}

		/// <summary>
		/// ターゲットキャラクターのキャラクターのインデックスを取得
		/// </summary>
		/// <returns>The target character index.</returns>
		private int GetTargetCharacterIndex()
		{
			return actionInfo_.targetCharaIndex;
		}

		/// <summary>
		/// ターゲットキャラクターを取得
		/// </summary>
		/// <returns>The target actor.</returns>
		private IBattleActor GetTargetActor()
		{
			// There is no bounds check here, unlike GetActorByIndex, so the caller must hold a
			// valid target index.
			if(actionInfo_.targetPartyIndex == 0)
			{
				return avatarInfoes_[actionInfo_.targetCharaIndex].actor;
			}

			return enemyInfoes_[actionInfo_.targetCharaIndex].actor;
		}

		/// <summary>
		/// ターゲットキャラクターのエフェクトを起動する位置を取得
		/// </summary>
		/// <returns>The target effect position.</returns>
		private Vector3 GetTargetEffectPos()
		{
			return GetEffectPosByIndex(actionInfo_.targetPartyIndex, actionInfo_.targetCharaIndex);
		}

		/// <summary>
		/// ターゲットパーティキャラクター群全体のエフェクトを起動する平均位置を取得
		/// </summary>
		/// <returns>The target party average effect position.</returns>
		private Vector3 GetTargetPartyAverageEffectPos()
		{
			return GetPartyAverageEffectPos(actionInfo_.targetPartyIndex);
		}

		/// <summary>
		/// パーティ別キャラクター数を取得
		/// </summary>
		/// <returns>The actor number by party index.</returns>
		/// <param name="partyIndex">Party index.</param>
		private int GetActorNumByPartyIndex(int partyIndex)
		{
			if(partyIndex == 0)
			{
				return avatarNum_;
			}

			return enemyNum_;
		}

		/// <summary>
		/// 指定インデックスのキャラクターを取得
		/// </summary>
		/// <returns>The actor by index.</returns>
		/// <param name="partyIndex">Party index.</param>
		/// <param name="charaIndex">Character index.</param>
		private IBattleActor GetActorByIndex(int partyIndex, int charaIndex)
		{
			if(partyIndex == 0)
			{
				if(charaIndex >= 0 && charaIndex < avatarNum_)
				{
					return avatarInfoes_[charaIndex].actor;
				}
			}
			else
			{
				if(charaIndex >= 0 && charaIndex < enemyNum_)
				{
					return enemyInfoes_[charaIndex].actor;
				}
			}

			return null;
		}
		
		/// <summary>
		/// Gets the ally HP ratio.
		/// </summary>
		/// <returns>The ally HP ratio by index.</returns>
		/// <param name="charaIndex">Chara index.</param>
		private float GetAllyHPRatioByIndex(int charaIndex)
		{
			return GetHPRatioByIndex(0, charaIndex);
		}

		/// <summary>
		/// Gets the HP ratio.
		/// </summary>
		/// <returns>The enemy HP ratio by index.</returns>
		/// <param name="charaIndex">Chara index.</param>
		private float GetEnemyHPRatioByIndex(int charaIndex)
		{
			return GetHPRatioByIndex(1, charaIndex);
		}

		/// <summary>
		/// Gets the HP ratio.
		/// </summary>
		/// <returns>The HP ratio by index.</returns>
		/// <param name="partyIndex">Party index.</param>
		/// <param name="charaIndex">Chara index.</param>
		private float GetHPRatioByIndex(int partyIndex, int charaIndex)
		{
			IBattleActor actor = GetActorByIndex(partyIndex, charaIndex);
			if(actor != null)
			{
				if(actor.GetBattlePower().MaxHp > 0)
				{
					// Returns a percentage, 0 to 100: 30 HP out of 120 gives 25.0. An actor with
					// MaxHp of 0 or a missing actor gives 0.
					return 100.0f * actor.GetBattlePower().Hp / actor.GetBattlePower().MaxHp;
				}
			}

			return 0.0f;
		}

		/// <summary>
		/// Gets the effect position by index.
		/// </summary>
		/// <returns>The effect position by index.</returns>
		/// <param name="partyIndex">Party index.</param>
		/// <param name="charaIndex">Chara index.</param>
		private Vector3 GetEffectPosByIndex(int partyIndex, int charaIndex)
		{
			Vector3 effectPos = Vector3.zero;

			if(partyIndex == 0)
			{
				if(charaIndex >= 0 && charaIndex < avatarNum_)
				{
					if(avatarInfoes_[charaIndex].model != null)
					{
						effectPos = avatarInfoes_[charaIndex].model.GetPos();

						// The avatar effect point is raised by 60 units times this scale factor,
						// about 57.14 in total.
						float scale = 0.952381f;
						effectPos.y += 60.0f * scale;
					}
				}
			}
			else
			{		
				if(charaIndex >= 0 && charaIndex < enemyNum_)
				{
					if(enemyInfoes_[charaIndex].model != null)
					{
						GameObject atariAttachGameObject = enemyInfoes_[charaIndex].model.GetAtariAttachGameObject();
						if(atariAttachGameObject != null)
						{
							effectPos = atariAttachGameObject.transform.position;
						}
					}
				}
			}

			// The depth is fixed for every effect. When there is no model or no attach object, the
			// position stays at x=0, y=0 with this depth.
			effectPos.z = -15.5f;

			return effectPos;
		}
	}
}
