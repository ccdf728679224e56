/*
 * Chooses one ally action for the battle AI. Each Setup method counts the ally skills of one kind
 * that can run now, optionally limited by a skill group list. It then walks those skills in the
 * order the matching index lookup gives. On the first candidate that passes its checks, it passes
 * the party slot and skill slot to SetupAllyActionStatus and returns true. If no candidate passes,
 * it returns false without touching action status, so a caller can try several Setup methods in
 * turn. The file also holds the per-actor, per-action and filter structs, the delegates and the
 * scene state enumeration.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Pelrania
{
	public partial class BattleScene
	{
		//------------------------------------------------------------------------------
		private bool SetupAttack(bool isForTempEnhanced = false, List<BattleUty.SkillGroup> skillGroups = null)
		{
			// Stays false unless a candidate is set up; every early exit jumps to EndSection with
			// this value.
			bool ret = false;

			// Ally attack skills usable now, filtered by skillGroups when it is given; zero or
			// less means there is nothing to pick.
			int execNum = GetAllyExecutableAttackNum(skillGroups);
			if(execNum <= 0)
				goto EndSection;

			int skillIndex, partyIndex;
			// In this mode only an ally with a temporary Attack ParamUp is accepted; if none has
			// one, the method returns false instead of falling back to party order.
			if(isForTempEnhanced == true)
			{
				// ステータス一時向上している人を先に設定
				int tempEnhancedParty = -1;
				skillIndex = 0;
				for(int i=0; i<execNum; i++)
				{
					// skillIndex is overwritten on each pass, so after the break it belongs to the
					// ally that was found.
					partyIndex = GetAllyExecutableAttackIndexByOrderInParty(i, out skillIndex, skillGroups);
					// Party 0 is the ally side; SetupCover reads enemies from party 1.
					IBattleActor attackActor = GetActorByIndex(0, partyIndex);
					if(attackActor.GetBattleStatus().HasTemporaryStatus(StatusEffect.ParamUp, Parameter.Attack) == true)
					{
						tempEnhancedParty = partyIndex;
						break;
					}
				}
				// Still -1 means the loop ended without finding an enhanced ally.
				if(tempEnhancedParty < 0)
					goto EndSection;
				// ステータス一時向上している人のスキルを先に使う
				partyIndex = tempEnhancedParty;
			}
			else
				// パーティの順に設定
				partyIndex = GetAllyExecutableAttackIndexByOrderInParty(0, out skillIndex, skillGroups);
			// In the plain case this is the first executable attack in party order, with no
			// further checks.
			SetupAllyActionStatus(partyIndex, skillIndex);
			ret = true;

		EndSection:
			return ret;
		}

		//------------------------------------------------------------------------------
		private bool SetupMagicAttack(List<BattleUty.SkillGroup> skillGroups = null)
		{
			bool ret = false;
			
			// Magic attacks are accepted only if some enemy can be targeted by the skill's
			// element.
			int execNum = GetAllyExecutableMagicAttackNum(skillGroups);
			if(execNum <= 0)
				goto EndSection;

			// Holds the skill from the last lookup; it is used only once allyPartyIndex is set,
			// and at that point it matches the accepted ally.
			int skillIndex = 0;
			int allyPartyIndex = -1;
			for(int i=0; i<execNum; i++)
			{
				int partyIndex = GetAllyExecutableMagicAttackIndexByOrderInParty(i, out skillIndex, skillGroups);
				// The lookup's skillIndex picks the action slot, whose skill ID loads the skill
				// data that gives the element.
				string skillID = GetActorByIndex(0, partyIndex).GetActionStatus().ActionInfos[skillIndex].SkillID;
				SkillData skillData = DataLoader.GetData<SkillData>(skillID);
				List<ResistCond> preCond = null;
				// Each element picks its own resist condition list; an element not listed here
				// leaves preCond null.
				if(skillData.Element == SkillElement.None) preCond = g_noneTargetConds;
				if(skillData.Element == SkillElement.Fire) preCond = g_fireTargetConds;
				if(skillData.Element == SkillElement.Ice) preCond = g_iceTargetConds;
				if(skillData.Element == SkillElement.Lightning) preCond = g_lightningTargetConds;
				if(skillData.Element == SkillElement.Poison) preCond = g_poisonTargetConds;
				if(skillData.Element == SkillElement.Mental) preCond = g_mentalTargetConds;
				// The candidate counts only if at least one enemy passes g_aliveConds and the
				// element filter. For example, a Fire skill is skipped when no living enemy meets
				// g_fireTargetConds, and the next candidate is tried.
				bool isExec = (GetEnemyBeableTargetNum(g_aliveConds, null, preCond) > 0);
				if(isExec == true)
				{
					allyPartyIndex = partyIndex;
					break;
				}
			}
			if(allyPartyIndex < 0)
				goto EndSection;
			
			SetupAllyActionStatus(allyPartyIndex, skillIndex);
			ret = true;

		EndSection:
			return ret;
		}
		
		//------------------------------------------------------------------------------
		private bool SetupHeal(float hpMax = 100, int candiMin = 1, List<BattleUty.SkillGroup> skillGroups = null)
		{
			// hpMax is compared with GetAllyHPRatioByIndex, so it is on the same ratio scale
			// (default 100); candiMin is how many allies must be at or below it.
			bool ret = false;
			
			int execNum = GetAllyExecutableHealNum(skillGroups);
			if(execNum <= 0)
				goto EndSection;
			
			for(int i=0; i<execNum; i++)
			{
				int skillIndex;
				int partyIndex = GetAllyExecutableHealIndexByOrderInParty(i, out skillIndex, skillGroups);
				// Counts living allies at or below hpMax. For example, with hpMax 50, candiMin 2
				// and allies at 40, 70 and 30, the count is 2 and the heal is set up.
				int candiNum = 0;	// 体力の少なさ基準を満たした数
				// The count depends only on party HP, not on the healer, so every pass gets the
				// same value: either the first candidate is chosen or none is.
				for(int ii=0; ii<avatarNum_; ii++)
				{
					if(IsAllyAlive(ii) == false)
						continue;
					
					if(GetAllyHPRatioByIndex(ii) <= hpMax)
						candiNum++;
				}
				if(candiNum < candiMin)
					continue;
				
				SetupAllyActionStatus(partyIndex, skillIndex);
				ret = true;
				break;
			}
			
		EndSection:
			return ret;
		}
		
		//------------------------------------------------------------------------------
		private bool SetupRevive(List<BattleUty.SkillGroup> skillGroups = null)
		{
			bool ret = false;
			
			// Revive takes the first executable skill in party order with no target checks.
			int execNum = GetAllyExecutableReviveNum(skillGroups);
			if(execNum <= 0)
				goto EndSection;
			
			int skillIndex;
			int partyIndex = GetAllyExecutableReviveIndexByOrderInParty(0, out skillIndex, skillGroups);
			SetupAllyActionStatus(partyIndex, skillIndex);
			ret = true;
			
		EndSection:
			return ret;
		}

		//------------------------------------------------------------------------------
		private bool SetupEnhance(List<BattleUty.SkillGroup> skillGroups = null)
		{
			bool ret = false;
			
			// Enhance takes the first executable skill in party order with no target checks.
			int execNum = GetAllyExecutableEnhanceNum(skillGroups);
			if(execNum <= 0)
				goto EndSection;
			
			int skillIndex;
			int partyIndex = GetAllyExecutableEnhanceIndexByOrderInParty(0, out skillIndex, skillGroups);
			SetupAllyActionStatus(partyIndex, skillIndex);
			ret = true;
			
		EndSection:
			return ret;
		}
		
		//------------------------------------------------------------------------------
		private bool SetupEnfeeble(List<BattleUty.SkillGroup> skillGroups = null)
		{
			bool ret = false;
			
			// Enfeebles use the same element filter as SetupMagicAttack, so an enfeeble no enemy
			// can receive is skipped.
			int execNum = GetAllyExecutableEnfeebleNum(skillGroups);
			if(execNum <= 0)
				goto EndSection;
			
			int skillIndex = 0;
			int allyPartyIndex = -1;
			for(int i=0; i<execNum; i++)
			{
				int partyIndex = GetAllyExecutableEnfeebleIndexByOrderInParty(i, out skillIndex, skillGroups);
				string skillID = GetActorByIndex(0, partyIndex).GetActionStatus().ActionInfos[skillIndex].SkillID;
				SkillData skillData = DataLoader.GetData<SkillData>(skillID);
				List<ResistCond> preCond = null;
				if(skillData.Element == SkillElement.None) preCond = g_noneTargetConds;
				if(skillData.Element == SkillElement.Fire) preCond = g_fireTargetConds;
				if(skillData.Element == SkillElement.Ice) preCond = g_iceTargetConds;
				if(skillData.Element == SkillElement.Lightning) preCond = g_lightningTargetConds;
				if(skillData.Element == SkillElement.Poison) preCond = g_poisonTargetConds;
				if(skillData.Element == SkillElement.Mental) preCond = g_mentalTargetConds;
				bool isExec = (GetEnemyBeableTargetNum(g_aliveConds, null, preCond) > 0);
				if(isExec == true)
				{
					allyPartyIndex = partyIndex;
					break;
				}
			}
			if(allyPartyIndex < 0)
				goto EndSection;
			
			SetupAllyActionStatus(allyPartyIndex, skillIndex);
			ret = true;
			
		EndSection:
			return ret;
		}
		
		//------------------------------------------------------------------------------
		private bool SetupCollect(List<BattleUty.SkillGroup> skillGroups = null)
		{
			bool ret = false;
			
			// Collect takes the first executable skill in party order with no target checks.
			int execNum = GetAllyExecutableCollectNum(skillGroups);
			if(execNum <= 0)
				goto EndSection;
			
			int skillIndex;
			int partyIndex = GetAllyExecutableCollectIndexByOrderInParty(0, out skillIndex, skillGroups);
			SetupAllyActionStatus(partyIndex, skillIndex);
			ret = true;
			
		EndSection:
			return ret;
		}
		
		//------------------------------------------------------------------------------
		private bool SetupCutOff(List<BattleUty.SkillGroup> skillGroups = null)
		{
			bool ret = false;
			
			// Cut-off takes the first executable skill in party order with no target checks.
			int execNum = GetAllyExecutableCutOffNum(skillGroups);
			if(execNum <= 0)
				goto EndSection;
			
			int skillIndex;
			int partyIndex = GetAllyExecutableCutOffIndexByOrderInParty(0, out skillIndex, skillGroups);
			SetupAllyActionStatus(partyIndex, skillIndex);
			ret = true;
			
		EndSection:
			return ret;
		}
		
		//------------------------------------------------------------------------------
		private bool SetupCover(float myHpMin = 0, float otherHpMax = 100, List<BattleUty.SkillGroup> skillGroups = null, List<PlayerJob> myJobs = null)
		{
			bool ret = false;

			// 敵のダメージ攻撃の敏捷を確認
			int enemyAgilityMax = 0;
			// Agility of the first enemy, in party order, that has an executable damage skill;
			// with none it stays 0, so the agility check later passes for any non-negative
			// agility.
			if(GetEnemyExecutableActionNum(g_skillGroupsForDamage) > 0)
			{
				int skillIndex;
				int partyIndex = GetEnemyExecutableActionIndexByOrderInParty(0, out skillIndex, g_skillGroupsForDamage);
				enemyAgilityMax = GetActorByIndex(1, partyIndex).GetBattlePower().Agility;
			}

			int execNum = GetAllyExecutableCoverNum(skillGroups);
			if(execNum <= 0)
				goto EndSection;
			
			for(int i=0; i<execNum; i++)
			{
				int skillIndex;
				// Cover candidates come in effect-success-rate order, not party order.
				int partyIndex = GetAllyExecutableCoverIndexByEffectSuccessRate(i, out skillIndex, skillGroups);

				// カバーする対象の条件確認
				if(myJobs != null)
				{
					// Job is read by casting the ally actor to PlayerData; this check runs only
					// when myJobs is given.
					bool fitJob = myJobs.Contains(((PlayerData)(GetActorByIndex(0, partyIndex))).Job);
					if(fitJob == false)
						continue;
				}
				
				// The coverer's own HP ratio must be at least myHpMin.
				if(GetAllyHPRatioByIndex(partyIndex) < myHpMin)
					continue;
				
				bool isLowHpOtherExist = false;
				// Needs another living ally at or below otherHpMax; the coverer's own slot is
				// skipped.
				for(int ii=0; ii<avatarNum_; ii++)
				{
					if(ii == partyIndex)
						continue;
					
					if(IsAllyAlive(ii) == false)
						continue;
					
					if(GetAllyHPRatioByIndex(ii) <= otherHpMax)
						isLowHpOtherExist = true;
				}
				if(isLowHpOtherExist == false)
					continue;
				
				// 敏捷が低いならカバーに入らない
				if(GetActorByIndex(0, partyIndex).GetBattlePower().Agility < enemyAgilityMax)
					continue;

				// For example, with myHpMin 50 and otherHpMax 30, a coverer at 80% with agility
				// 12, an ally at 25% and an enemy with agility 10 gets cover set up.
				SetupAllyActionStatus(partyIndex, skillIndex);
				ret = true;
				break;
			}
			
		EndSection:
			return ret;
		}

		//==============================================================================
		private struct AvatarInfo
		{
			/// <summary>
			/// Per-ally display and animation state; step and stepCount drive a step machine.
			/// </summary>
			public IBattleActor actor;
			public AvatarModel model;
			public Effect effect;
			public Vector3 pos;
			public Vector3 dir;
			public Vector3 statusPos;
			public Vector3 itemPos;
			public float forwardRatio;
			public float vanishRatio;
			public float fleeRatio;
			public float itemRatio;
			public int step;
			public int stepCount;
			
			//--------------------------------------------------------------------------
			public void ClearStep()
			{
				ChangeStep(0);
			}
			
			//--------------------------------------------------------------------------
			public void ChangeStep(int _step)
			{
				// Changing step always resets stepCount, so the counter measures time within the
				// new step; ClearStep is ChangeStep(0).
				step = _step;
				stepCount = 0;
			}
		}

		//==============================================================================
		private struct EnemyInfo
		{
			/// <summary>
			/// Enemy counterpart of AvatarInfo, with the same step handling.
			/// </summary>
			public IBattleActor actor;
			public EnemyModel model;
			public Effect effect;
			public Vector3 pos;
			public Vector3 dir;
			public Vector3 statusPos;
			public Vector3 itemPos;
			public float forwardRatio;
			public float vanishRatio;
			public float fleeRatio;
			public float itemRatio;
			public int step;
			public int stepCount;
			
			//--------------------------------------------------------------------------
			public void ClearStep()
			{
				ChangeStep(0);
			}
			
			//--------------------------------------------------------------------------
			public void ChangeStep(int _step)
			{
				step = _step;
				stepCount = 0;
			}
		}

		//==============================================================================
		private struct ActionInfo
		{
			/// <summary>
			/// Working state of one action. Since it is a struct holding List references, a copy
			/// shares the same lists.
			/// </summary>
			public int partyIndex;
			public int charaIndex;
			public int skillIndex;
			public string skillID;
			public int targetPartyIndex;
			public int targetCharaIndex;
			public List<int> targetCharaCandidates;
			public List<int> targetCharaDamaged;
			public List<int> targetCharaCollected;
			public int markedPartyIndex;
			public int markedCharaIndex;
			public int lastMarkedPartyIndex;
			public int lastMarkedCharaIndex;
			public int matchedPartyIndex;
			public List<int> matchedCharaCandidates;
			public int lastMatchedPartyIndex;
			public List<int> lastMatchedCharaCandidates;
			public int actionCount;
			
			//--------------------------------------------------------------------------
			public void Init()
			{
				// The lists must be allocated before Clear, which calls Clear on each one and
				// would throw on null.
				targetCharaCandidates = new List<int>();
				targetCharaDamaged = new List<int>();
				targetCharaCollected = new List<int>();
				matchedCharaCandidates = new List<int>();
				lastMatchedCharaCandidates = new List<int>();
				
				Clear();
			}
			
			//--------------------------------------------------------------------------
			public void Term()
			{
				// After Term the lists are null, so Clear throws until Init runs again.
				lastMatchedCharaCandidates = null;
				matchedCharaCandidates = null;
				targetCharaCollected = null;
				targetCharaDamaged = null;
				targetCharaCandidates = null;
			}
			
			//--------------------------------------------------------------------------
			public void Clear()
			{
				partyIndex = 0;
				charaIndex = 0;
				skillIndex = 0;
				skillID = string.Empty;
				targetPartyIndex = 0;
				targetCharaIndex = 0;
				targetCharaCandidates.Clear();
				targetCharaDamaged.Clear();
				targetCharaCollected.Clear();
				markedPartyIndex = 0;
				// The marked chara indexes reset to -1 while the other indexes reset to 0, which
				// keeps them distinct from slot 0.
				markedCharaIndex = -1;
				lastMarkedPartyIndex = 0;
				lastMarkedCharaIndex = -1;
				matchedPartyIndex = 0;
				matchedCharaCandidates.Clear();
				lastMatchedPartyIndex = 0;
				lastMatchedCharaCandidates.Clear();
				actionCount = 0;
			}
		}

		//==============================================================================
		private struct AliveStateCond
		{
			public BattleAliveState aliveState;
			public int aliveStateTurnMin;					// ここで設定した生存ターン数以上ならOK、-1なら考慮なし
			public int aliveStateTurnMax;					// ここで設定した生存ターン数以下ならOK、-1なら考慮なし
			
			//--------------------------------------------------------------------------
			public AliveStateCond(BattleAliveState _aliveState, int _aliveStateTurnMin = -1, int _aliveStateTurnMax = -1)
			{
				aliveState = _aliveState;
				aliveStateTurnMin = _aliveStateTurnMin;
				aliveStateTurnMax = _aliveStateTurnMax;
			}
		}

		//==============================================================================
		private struct ResistCond
		{
			public SkillElement skillElement;
			public int resistMin;							// ここで設定した値以上ならOK、デフォルト値なら未チェック
			public int resistMax;							// ここで設定した値以下ならOK、デフォルト値なら未チェック
			
			//--------------------------------------------------------------------------
			public ResistCond(SkillElement _skillElement, int _resistMin = int.MinValue, int _resistMax = int.MinValue)
			{
				// Both bounds default to int.MinValue, the unchecked marker, so a real bound of
				// int.MinValue cannot be expressed.
				skillElement = _skillElement;
				resistMin = _resistMin;
				resistMax = _resistMax;
			}
		}
		
		public delegate bool DecidingSkill(int allyIndex, string skillID);
		public delegate bool DecidingTarget(int partyIndex, int charaIndex, bool on);
		public delegate void OnResult();
		
		private enum State
		{
			None,

			Start,
			Net,
			Load,
			FinishCheck,
			EyecatchEnter,
			EyecatchMain,
			EyecatchLeave,
			Enter,
			Main,
			Abort,
			Leave,
			Result,
			PartyLeaveCheck,
			InventoryCheck,
			Unload,
			End,
			
			/// <summary>
			/// Values start at 0, so Num equals the count of the 17 states before it and can size
			/// per-state arrays.
			/// </summary>
			Num,
		};
	}
}
