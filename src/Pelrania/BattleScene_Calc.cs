/*
 * Computes the battle scene's combat numbers and picks automatic actions for allies. Hit chances,
 * damage, healing and success rates are worked out for the current action in actionInfo_, with its
 * actor from GetActor and its target from GetTargetActor. These formulas share helpers for element
 * (essence) matchups, weakness and resistance counts, and buffed stats, which read each actor's
 * battle status. The two AI routines try Setup* calls in a fixed priority order and stop at the
 * first one that returns true. Effect placement helpers read the avatarInfoes_ and enemyInfoes_
 * arrays, which are limited by avatarNum_ and enemyNum_.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Pelrania
{
	public partial class BattleScene
	{
		/// <summary>
		/// Averages the effect positions of every member of one party: party 0 uses the avatar list
		/// and any other index uses the enemy list. For an empty party the sum stays Vector3.zero,
		/// so x and y stay 0 and no division by zero happens. Example: two avatars at x 2 and x 4
		/// give x 3.
		/// </summary>
		private Vector3 GetPartyAverageEffectPos (int partyIndex)
		{
			Vector3	pos = Vector3.zero;

			if (partyIndex == 0) {
				if (avatarNum_ > 0) {
					for (int i = 0; i < avatarNum_; i++) {
						pos += GetEffectPosByIndex (partyIndex, i);
					}
					pos /= avatarNum_;
				}
			} else {
				if (enemyNum_ > 0) {
					for (int i = 0; i < enemyNum_; i++) {
						pos += GetEffectPosByIndex (partyIndex, i);
					}
					pos /= enemyNum_;
				}
			}
			
			// z is always set to a fixed depth after averaging, so the z values of the members are
			// ignored.
			pos.z = -15.5f;		// エフェクトＺ位置
			
			return pos;
		}

		/// <summary>
		/// Returns the world position of a named child node inside one character's effect sprite,
		/// with a fixed z of -16.5. It returns Vector3.zero if the index is out of range, the
		/// effect or its sprite is null, the name is empty, or no node has that name. Callers
		/// cannot tell a node at the origin apart from a failed lookup.
		/// </summary>
		private Vector3 GetEffectNodePosByIndex (int partyIndex, int charaIndex, string nodeName)
		{
			Vector3		pos = Vector3.zero;
			Effect		effect = null;
			
			if (partyIndex == 0) {
				// Bounds are checked against the live count and not the array length, so slots
				// past avatarNum_ are never read.
				if (charaIndex >= 0 && charaIndex < avatarNum_) {
					effect = avatarInfoes_[charaIndex].effect;
				}
			} else {
				if (charaIndex >= 0 && charaIndex < enemyNum_) {
					effect = enemyInfoes_[charaIndex].effect;
				}
			}
			
			// GetSprite is called a second time on the next line, so the check here only guards
			// that call if it returns the same object both times.
			if (effect != null && effect.GetSprite () != null && ! string.IsNullOrEmpty (nodeName)) {
				GameObject	nodeObj = effect.GetSprite ().FindGameObject (nodeName);
				
				if (nodeObj != null) {
					Vector3	nodePos = nodeObj.transform.position;
					
					pos = new Vector3 (nodePos.x, nodePos.y, -16.5f);
				}
			}
			
			return pos;
		}
		
		private Vector3 GetEffectScale ()
		{
			// The scale is 0.5625 times 0.952381, about 0.5357 on x and y. z stays 1 so depth is
			// not scaled.
			float	scaleRatio = 0.952381f;
			float	scale = 0.5625f * scaleRatio;

			return new Vector3 (scale, scale, 1.0f);
		}

		/// <summary>
		/// Maps the acting player's skill index to an equipment slot by integer division by 4, so
		/// indexes 0 to 3 give slot 0 and 4 to 7 give slot 1. The actor is cast to PlayerData, so
		/// this only works when a player is acting, and GetEquip must return an item for that slot.
		/// </summary>
		private EquipmentItemType GetAllyAttackEquipmentItemType ()
		{
			PlayerData		player = (PlayerData)GetActor ();
			PlayerEquipSlot	slot = (PlayerEquipSlot)(actionInfo_.skillIndex / 4);
			
			return player.GetEquip (slot).Type;
		}

		/// <summary>
		/// Physical hit chance from the ratio of the actor's buffed agility to the target's, plus
		/// 0.06, clamped to the range 0.3 to 1.0. A target with zero or negative agility is always
		/// hit. An actor with zero or negative agility gets the floor of 0.3. Example: actor 80
		/// against target 100 gives 0.8 + 0.06 = 0.86.
		/// </summary>
		private float CalcAttackAccuracy ()
		{
			float	accuracy;
			int		actorTotalAgility = GetActorTotalAgility ();
			int		targetTotalAgility = GetTargetTotalAgility ();

			if (targetTotalAgility <= 0) {
				accuracy = 1.0f;
			} else if (actorTotalAgility <= 0) {
				accuracy = 0.3f;
			} else {
				float	ratio = (float)actorTotalAgility / (float)targetTotalAgility + 0.06f;
				
				if (ratio >= 1.0f) {
					accuracy = 1.0f;
				} else if (ratio <= 0.3f) {
					accuracy = 0.3f;
				} else {
					// Inside the range, 0.3 + 0.7 * (ratio - 0.3) / 0.7 works out to the ratio
					// itself, so 0.86 stays 0.86.
					accuracy = 0.3f + 0.7f * (ratio - 0.3f) / 0.7f;
				}
			}

			// This skill ID overrides every earlier case, including the 0.3 floor, and forces a
			// certain hit.
			if (actionInfo_.skillID == "skill_AimedAttack") {
				// ねらい撃ち
				accuracy = 1.0f;
			}

			return accuracy;
		}

		private float CalcCollectAttackAccuracy ()
		{
			float	accuracy = 1.0f;

			return accuracy;
		}

		/// <summary>
		/// Success chance for the skill's attack: the skill's success rate percentage, scaled down
		/// by the target's poison resistance count and clamped to the range 0 to 1. When the skill
		/// has no SuccessRate parameter, STEP_FLEE is used as the base.
		/// </summary>
		private float CalcAssassinateAttackAccuracy ()
		{
			float	accuracy, modRatio;
			int		baseSuccessRate = STEP_FLEE;
			SkillData	skillData = (SkillData)DataLoader.GetData<SkillData> (actionInfo_.skillID);

			if (skillData.HasParameter (SkillParameter.SuccessRate)) {
				// The rate is turned into a string and then parsed with Convert.ToInt32, so it
				// must format as a whole number or this throws.
				baseSuccessRate = Convert.ToInt32 (skillData.GetSuccessRate ().ToString ());
			}
			int	typeResistanceNum = GetAttackTypeResistanceNum (GetTargetActor (), SkillElement.Poison);
			
			// Each resistance point takes off 0.25. Example: 2 points give 0.5, so a base of 60
			// gives 0.6 * 0.5 = 0.3. Four or more points reach 0 through the clamp below.
			modRatio = 1.0f + -0.25f * typeResistanceNum;
			if (modRatio < 0) {
				modRatio = 0;
			}
			accuracy = (baseSuccessRate / 100.0f) * modRatio;
			
			if (accuracy < 0.0f) {
				accuracy = 0.0f;
			} else if (accuracy > 1.0f) {
				accuracy = 1.0f;
			}
			
			return accuracy;
		}

		/// <summary>
		/// Physical damage. Buffed attack is multiplied by the element and weakness factors. It is
		/// then divided by 1 + defense/attack, so defense equal to attack halves it. Finally the
		/// skill's Power percentage is applied. The result is never below 1. When the skill has no
		/// Power parameter, STEP_FLEE is used as the percentage.
		/// </summary>
		private int CalcAttackDamage ()
		{
			int	damage;
			int	basePower = (int)GetActor ().GetBattlePower ().Attack;
			int	baseDefense = (int)GetTargetActor ().GetBattlePower ().Defense;
			int	actorStatusBonus;
			int	targetStatusBonus;
			int	basePowerRatio = (int)STEP_FLEE;
			SkillData	skillData = (SkillData)DataLoader.GetData<SkillData> (actionInfo_.skillID);
			
			if (skillData.HasParameter (SkillParameter.Power)) {
				basePowerRatio = Convert.ToInt32 (skillData.Parameters [SkillParameter.Power]);
			}
			
			// This skill ID sets base defense to 0 before the status bonus is added, so defense
			// buffs on the target still apply.
			if (actionInfo_.skillID == "skill_Pierce") { // 防御貫通
				baseDefense = 0;
			}
			
			float	essenceMagnifyRatio = GetEssenceDamageMagnifyRatio ();
			float	attackTypeMagnifyRatio = GetAttackTypeDamageMagnifyRatio ();
			float	actorMagnifyRatio = GetActorStatusPhysicalAttackMagnifyRatio ();
			actorStatusBonus = GetActorStatusPhysicalAttackBonus ();
			float	targetMagnifyRatio = GetTargetStatusPhysicalDefenseMagnifyRatio ();
			targetStatusBonus = GetTargetStatusPhysicalDefenseBonus ();
			// The status bonus is added before the multipliers, so a flat bonus is scaled by every
			// ratio too.
			float	rawPhysicalAttack = (basePower + actorStatusBonus) * essenceMagnifyRatio * attackTypeMagnifyRatio * actorMagnifyRatio;
			float	rawPhysicalDefense = (baseDefense + targetStatusBonus) * targetMagnifyRatio;
			
			if (rawPhysicalAttack < 0) {
				rawPhysicalAttack = 0;
			}
			if (rawPhysicalDefense < 0) {
				rawPhysicalDefense = 0;
			}
			// With attack at 0, the division below would be by zero, so damage is set to 0 here
			// and then raised to the minimum of 1.
			if (rawPhysicalAttack <= 0) {
				damage = 0;
			} else {
				// Example: attack 100 and defense 50 give 100 / 1.5 = 66 after truncation. A Power
				// of 150 then gives 66 * 1.5 = 99. Each int cast truncates toward zero.
				damage = (int)(rawPhysicalAttack / (1 + rawPhysicalDefense / rawPhysicalAttack));
				damage = (int)((float)damage * (float)basePowerRatio / 100.0f); // 技威力補正
			}
			if (damage < 1) {
				damage = 1;
			}
			
			return damage;
		}

		private float CalcMagicAttackAccuracy ()
		{
			float	accuracy = 1.0f;

			return accuracy;
		}

		/// <summary>
		/// Magic damage uses the same shape as physical damage, but the skill's Power is added to
		/// the caster's Magic stat and not applied as a percentage. Power defaults to 0 when the
		/// parameter is absent. Example: Magic 50 and Power 30 against defense 40 give 80 / (1 +
		/// 0.5) = 53. The minimum is 1.
		/// </summary>
		private int CalcMagicDamage ()
		{
			int		damage;
			int		baseMagic, attackPower, defensePower, actorStatusBonus, targetStatusBonus;
			float	actorMagnifyRatio, targetMagnifyRatio;
			SkillData	skillData = (SkillData)DataLoader.GetData<SkillData> (actionInfo_.skillID);
			
			baseMagic = (int)GetActor ().GetBattlePower ().Magic;
			attackPower = 0;
			if (skillData.HasParameter (SkillParameter.Power)) {
				attackPower = Convert.ToInt32 (skillData.Parameters [SkillParameter.Power]);
			}
			defensePower = (int)GetTargetActor ().GetBattlePower ().Defense;
			// For Lightning skills base defense becomes 0. The target's status defense bonus and
			// ratio are still applied afterwards.
			if (skillData.Element == SkillElement.Lightning) {
				defensePower = 0; // 落雷は防御０
			}
			float	essenceMagnifyRatio = GetEssenceDamageMagnifyRatio ();
			float	attackTypeMagnifyRatio = GetAttackTypeDamageMagnifyRatio ();
			actorMagnifyRatio = GetActorStatusMagicAttackMagnifyRatio ();
			actorStatusBonus = GetActorStatusMagicAttackBonus ();
			targetMagnifyRatio = GetTargetStatusMagicDefenseMagnifyRatio ();
			targetStatusBonus = GetTargetStatusMagicDefenseBonus ();
			// The skill's Power is inside the bracket, so actor multipliers scale it together with
			// the caster's Magic.
			float	rawMagicAttack = (baseMagic + attackPower + actorStatusBonus) * essenceMagnifyRatio * attackTypeMagnifyRatio * actorMagnifyRatio;
			float	rawMagicDefense = (defensePower + targetStatusBonus) * targetMagnifyRatio;
			
			if (rawMagicAttack < 0) {
				rawMagicAttack = 0;
			}
			if (rawMagicDefense < 0) {
				rawMagicDefense = 0;
			}
			if (rawMagicAttack <= 0) {
				damage = 0;
			} else {
				damage = (int)(rawMagicAttack / (1 + rawMagicDefense / rawMagicAttack));
			}
			if (damage < 1) {
				damage = 1;
			}
			
			return damage;
		}

		/// <summary>
		/// Heal amount is the caster's Magic plus the skill's Power (0 if absent). No multipliers
		/// or target stats are used. Any sum of 0 or less becomes 1, so a heal always restores
		/// something.
		/// </summary>
		private int CalcMagicHeal ()
		{
			int		damage;
			int		baseMagic,  attackPower;
			SkillData	skillData = (SkillData)DataLoader.GetData<SkillData> (actionInfo_.skillID);
			
			baseMagic = (int)GetActor ().GetBattlePower ().Magic;
			attackPower = 0;
			if (skillData.HasParameter (SkillParameter.Power)) {
				attackPower = Convert.ToInt32 (skillData.Parameters [SkillParameter.Power]);
			}
			damage = baseMagic + attackPower;
			if (damage <= 0) {
				damage = 1;
			}
			
			return damage;
		}

		/// <summary>
		/// Chance that a status effect lands: the skill's EffectSuccessRate percentage (or
		/// STEP_FLEE when absent), plus the Magic gap divided by 800, times the element factor,
		/// clamped to the range 0 to 1. A target with zero or negative Magic is always affected. A
		/// caster with zero or negative Magic always fails.
		/// </summary>
		private float CalcStatusSuccessRate ()
		{
			float	accuracy;
			int		actorMagic = (int)GetActor ().GetBattlePower ().Magic;
			int		baseSuccessRate = STEP_FLEE;
			SkillData	skillData = (SkillData)DataLoader.GetData<SkillData> (actionInfo_.skillID);

			if (skillData.HasParameter (SkillParameter.EffectSuccessRate)) {
				// As with SuccessRate, the value goes through a string and Convert.ToInt32, so it
				// must format as an integer.
				baseSuccessRate = Convert.ToInt32 (skillData.GetStatusEffectSuccessRate ().ToString ());
			}
			
			int		targetMagic = (int)GetTargetActor ().GetBattlePower ().Magic;
			
			float	typeSuccessRateMagnifyRatio = GetAttackTypeStatusSuccessRateMagnifyRatio ();
			
			if (targetMagic <= 0) {
				accuracy = 1.0f;
			} else if (actorMagic <= 0) {
				accuracy = 0.0f;
			} else {
				// Example: a base of 50, caster Magic 120 and target Magic 40 give 0.5 + 80/800 =
				// 0.6, which is then multiplied by the element factor.
				accuracy = ((baseSuccessRate / 100.0f)
					+ (actorMagic - targetMagic) / 800.0f) * typeSuccessRateMagnifyRatio;
				
				if (accuracy < 0.0f) {
					accuracy = 0.0f;
				} else if (accuracy > 1.0f) {
					accuracy = 1.0f;
				}
			}
			
			return accuracy;
		}

		/// <summary>
		/// The collect rate starts at 1.0 and is clamped to the range 0.8 to 1.0. It is forced to
		/// 1.0 when IsTrainingPeriod returns true.
		/// </summary>
		private float CalcCollectSuccessRate ()
		{
			float	accuracy = 1.0f;
			if (accuracy < 0.8f) {
				accuracy = 0.8f;
			} else if (accuracy > 1.0f) {
				accuracy = 1.0f;
			}

			if (IsTrainingPeriod ()) {
				accuracy = 1.0f;
			}
			
			return accuracy;
		}

		/// <summary>
		/// Steal chance: a quarter of the target's drop rate plus an agility term, clamped to the
		/// range 0.05 to 0.25. isRare is passed straight to GetDropRate to pick which rate is read.
		/// </summary>
		private float CalcMugSuccessRate (bool isRare = false)
		{
			float	accuracy, baseRatio, modRatio, dropRate;
			bool	isPlayer = (actionInfo_.targetPartyIndex == 0);
			// 素早さを取得する
			int		actorTotalAgility = GetActorTotalAgility ();
			int		targetTotalAgility = GetTargetTotalAgility ();

			// A target in party 0 has no drop rate. Any other target is cast to EnemyData, which
			// throws if it is some other actor type.
			if (isPlayer) {
				dropRate = 0.0f;
			} else {
				dropRate = (float)((EnemyData)GetTargetActor ()).GetDropRate (isRare);
			}
			
			baseRatio = dropRate * 0.25f;

			// Each point of agility gap adds 0.004, capped at ±0.4. Example: a drop rate of 0.4
			// gives a base of 0.1, and a gap of 50 adds 0.2, so 0.3 is clamped to 0.25.
			modRatio = (actorTotalAgility - targetTotalAgility) * 0.004f;
			if (modRatio < -0.4f) {
				modRatio = -0.4f;
			} else if (modRatio > 0.4f) {
				modRatio = 0.4f;
			}

			accuracy = baseRatio + modRatio;
			
			if (accuracy < 0.05f) {
				accuracy = 0.05f;
			} else if (accuracy > 0.25f) {
				accuracy = 0.25f;
			}
			
			return accuracy;
		}

		/// <summary>
		/// Escape chance compares the actor's agility with the fastest member of the other party:
		/// 0.45 plus 0.01 for each point of difference, clamped to the range 0.2 to 0.8. Example:
		/// actor 30 against a fastest opponent of 20 gives 0.55.
		/// </summary>
		private float CalcEscapeSuccessRate ()
		{
			float	accuracy;
			int		actorTotalAgility = GetActorTotalAgility ();
			// The maximum starts at 0, so an empty opposing party, or one where every agility is 0
			// or less, counts as 0.
			int		opponentAgilityMax = 0;
			
			int		opponentPartyIndex;
			
			if (actionInfo_.partyIndex == 0) {
				opponentPartyIndex = 1;
			} else {
				opponentPartyIndex = 0;
			}
			
			int		opponentActorNum = GetActorNumByPartyIndex (opponentPartyIndex);
			
			// Every index up to the party count is checked, so knocked-out opponents also count if
			// GetActorByIndex returns them.
			for (int i = 0; i < opponentActorNum; i++) {
				IBattleActor 	opponentActor = GetActorByIndex (opponentPartyIndex, i);
				int				agility = GetActorTotalAgility (opponentActor);
				
				if (agility > opponentAgilityMax) {
					opponentAgilityMax = agility;
				}
			}
			
			accuracy = 0.45f + (actorTotalAgility - opponentAgilityMax) * 0.01f;
			if (accuracy < 0.2f) {
				accuracy = 0.2f;
			} else if (accuracy > 0.8f) {
				accuracy = 0.8f;
			}
			
			return accuracy;
		}

		private float CalcInConfusionActionRate ()
		{
			float	accuracy = 0.7f;
			
			return accuracy;
		}

		// 属性の有利不利を考慮した、ダメージまたはステータス異常の効果量倍率を取得する
		private float GetEssenceDamageMagnifyRatio ()
		{
			Essence actorEssence = GetActor ().GetBattleStatus ().Essence;
			bool actorResonance = GetActor ().GetBattleStatus ().EssenceResonance;
			Essence actorTotalEssence = GetActorTotalEssence ();
			// Resonance is kept only while the status-adjusted essence equals the base essence.
			if (actorTotalEssence != actorEssence) {
				actorEssence = actorTotalEssence;
				actorResonance = false;
			}
			
			Essence targetEssence = GetTargetActor ().GetBattleStatus ().Essence;
			bool targetResonance = GetTargetActor ().GetBattleStatus ().EssenceResonance;
			Essence targetTotalEssence = GetTargetTotalEssence ();
			if (targetTotalEssence != targetEssence) {
				targetEssence = targetTotalEssence;
				targetResonance = false;
			}
			
			bool resonance = actorResonance || targetResonance;
			
			float coefficient;
			
			// 自分が光　対象が光
			if (actorEssence == Essence.Light && targetEssence == Essence.Light) {
				coefficient = 1.0f;
			}
			// 自分が光　対象が闇
			else if (actorEssence == Essence.Light && targetEssence == Essence.Dark) {
				coefficient = resonance ? 1.25f : 1.25f;
			}
			// 自分が光　対象が無
			else if (actorEssence == Essence.Light && targetEssence == Essence.None) {
				coefficient = resonance ? 0.75f : 0.75f;
			}
			// 自分が闇　対象が光
			else if (actorEssence == Essence.Dark && targetEssence == Essence.Light) {
				coefficient = resonance ? 0.75f : 0.75f;
			}
			// 自分が闇　対象が闇
			else if (actorEssence == Essence.Dark && targetEssence == Essence.Dark) {
				coefficient = 1.0f;
			}
			// 自分が闇　対象が無
			else if (actorEssence == Essence.Dark && targetEssence == Essence.None) {
				coefficient = resonance ? 1.25f : 1.25f;
			}
			// 自分が無　対象が光
			else if (actorEssence == Essence.None && targetEssence == Essence.Light) {
				coefficient = resonance ? 1.25f : 1.25f;
			}
			// 自分が無　対象が闇
			else if (actorEssence == Essence.None && targetEssence == Essence.Dark) {
				coefficient = resonance ? 0.75f : 0.75f;
			}
			// 自分が無　対象が無
			else {
				coefficient = 1.0f;
			}
			
			return coefficient;
		}

		// 魔法攻撃の属性に対する相手の耐性・弱点の有無を考慮した、ダメージまたはステータス異常の効果量倍率を取得する
		private float GetAttackTypeDamageMagnifyRatio ()
		{
			IBattleActor actor = GetTargetActor ();
			SkillElement skillElement = DataLoader.GetData<SkillData> (actionInfo_.skillID).Element;
			return GetAttackTypeDamageMagnifyRatio (actor, skillElement);
		}

		/// <summary>
		/// Each weakness point adds half, and each resistance point multiplies by 1 - 0.25 per
		/// point, with a floor of 0. Example: 1 weakness and 2 resistances give 1.5 * 0.5 = 0.75.
		/// Four or more resistances give 0 whatever the weakness count.
		/// </summary>
		private float GetAttackTypeDamageMagnifyRatio (IBattleActor targetActor, SkillElement skillElement)
		{
			float ratio;
			
			int weakPointNum = GetAttackTypeWeakPointNum (targetActor, skillElement);
			int resistanceNum = GetAttackTypeResistanceNum (targetActor, skillElement);
			
			ratio = 1.0f;
			ratio *= (1.0f + 0.5f * weakPointNum);
			ratio *= (1.0f + -0.25f * resistanceNum);
			if (ratio < 0) {
				ratio = 0;
			}
			
			return ratio;
		}

		// 魔法攻撃の属性に対する相手の耐性・弱点の有無を考慮した、ステータス異常の効果発生率を取得する
		private float GetAttackTypeStatusSuccessRateMagnifyRatio ()
		{
			IBattleActor actor = GetTargetActor ();
			SkillElement skillElement = DataLoader.GetData<SkillData> (actionInfo_.skillID).Element;
			return GetAttackTypeStatusSuccessRateMagnifyRatio (actor, skillElement);
		}

		/// <summary>
		/// Fire, Ice and Lightning skills always use 1.0 for status success, so weakness and
		/// resistance only change status chances for the other elements.
		/// </summary>
		private float GetAttackTypeStatusSuccessRateMagnifyRatio (IBattleActor targetActor, SkillElement skillElement)
		{
			switch (skillElement) {
			case SkillElement.Fire:
			case SkillElement.Ice:
			case SkillElement.Lightning:
				return 1.0f;
			default:
				return GetAttackTypeDamageMagnifyRatio (targetActor, skillElement);
			}
		}

		/// <summary>
		/// The weakness count is the actor's base weakness entry for the element, or 0 if there is
		/// none, plus the number of ResistDown statuses for that element.
		/// </summary>
		private int GetAttackTypeWeakPointNum (IBattleActor targetActor, SkillElement skillElement)
		{
			int weakPointNum = 0;
			
			if (targetActor.GetBattleStatus ().Weaknesses.ContainsKey (skillElement)) {
				weakPointNum = targetActor.GetBattleStatus ().Weaknesses [skillElement];
			}
			
			weakPointNum += targetActor.GetBattleStatus ().GetStatusNum (StatusEffect.ResistDown, skillElement);
			
			return weakPointNum;
		}

		/// <summary>
		/// The resistance count is the base resistance entry, or 0 if there is none, plus the
		/// number of ResistUp statuses for that element. The assassinate accuracy above also uses
		/// this count.
		/// </summary>
		private int GetAttackTypeResistanceNum (IBattleActor targetActor, SkillElement skillElement)
		{
			int resistanceNum = 0;
			
			if (targetActor.GetBattleStatus ().Resistances.ContainsKey (skillElement)) {
				resistanceNum = targetActor.GetBattleStatus ().Resistances [skillElement];
			}
			
			resistanceNum += targetActor.GetBattleStatus ().GetStatusNum (StatusEffect.ResistUp, skillElement);
			
			return resistanceNum;
		}

		// 行動主体の物理攻撃力に関するステータス異常等による増減乗数を取得する
		private float GetActorStatusPhysicalAttackMagnifyRatio ()
		{
			return GetActorStatusParameterMagnifyRatio (GetActor (), Parameter.Attack);
		}

		// 行動主体の物理攻撃力に関するステータス異常等による加減値を取得する
		private int GetActorStatusPhysicalAttackBonus ()
		{
			return GetActorStatusParameterBonus (GetActor (), Parameter.Attack);
		}

		// 行動主体の魔法攻撃力に関するステータス異常等による増減乗数を取得する
		private float GetActorStatusMagicAttackMagnifyRatio ()
		{
			return GetActorStatusParameterMagnifyRatio (GetActor (), Parameter.Magic);
		}

		// 行動主体の魔法攻撃力に関するステータス異常等による加減値を取得する
		private int GetActorStatusMagicAttackBonus ()
		{
			return GetActorStatusParameterBonus (GetActor (), Parameter.Magic);
		}

		// 対象者の物理防御力に関するステータス異常等による増減乗数を取得する
		private float GetTargetStatusPhysicalDefenseMagnifyRatio ()
		{
			return GetActorStatusParameterMagnifyRatio (GetTargetActor (), Parameter.Defense);
		}

		// 対象者の物理防御力に関するステータス異常等による加減値を取得する
		private int GetTargetStatusPhysicalDefenseBonus ()
		{
			return GetActorStatusParameterBonus (GetTargetActor (), Parameter.Defense);
		}

		// 対象者の魔法防御力に関するステータス異常等による増減乗数を取得する
		private float GetTargetStatusMagicDefenseMagnifyRatio ()
		{
			// Magic defense shares its multiplier with the physical defense getter, so buffs to
			// Parameter.Defense also change magic damage taken.
			return GetTargetStatusPhysicalDefenseMagnifyRatio ();
		}

		// 対象者の魔法防御力に関するステータス異常等による加減値を取得する
		private int GetTargetStatusMagicDefenseBonus ()
		{
			// Like the multiplier above, the flat magic defense bonus comes from the physical
			// defense bonus.
			return GetTargetStatusPhysicalDefenseBonus ();
		}

		// 行動主体の素早さに関するステータス異常等による増減乗数を取得する
		private float GetActorStatusAgilityMagnifyRatio ()
		{
			return GetActorStatusParameterMagnifyRatio (GetActor (), Parameter.Speed);
		}

		// 行動主体の素早さに関するステータス異常等による加減値を取得する
		private int GetActorStatusAgilityBonus ()
		{
			return GetActorStatusParameterBonus (GetActor (), Parameter.Speed);
		}

		// 行動主体の素早さをバフ・デバフ込みで取得する
		private int GetActorTotalAgility ()
		{
			return GetActorTotalAgility (GetActor ());
		}
		
		// 対象者の素早さに関するステータス異常等による増減乗数を取得する
		private float GetTargetStatusAgilityMagnifyRatio ()
		{
			return GetActorStatusParameterMagnifyRatio (GetTargetActor (), Parameter.Speed);
		}
		
		// 対象者の素早さに関するステータス異常等による加減値を取得する
		private int GetTargetStatusAgilityBonus ()
		{
			return GetActorStatusParameterBonus (GetTargetActor (), Parameter.Speed);
		}
		
		// 対象者の素早さをバフ・デバフ込みで取得する
		private int GetTargetTotalAgility ()
		{
			return GetActorTotalAgility (GetTargetActor ());
		}

		// 行動主体の素早さに関するステータス異常等による増減乗数を取得する
		private float GetActorStatusAgilityMagnifyRatio (IBattleActor actor)
		{
			return GetActorStatusParameterMagnifyRatio (actor, Parameter.Speed);
		}

		// 行動主体の素早さに関するステータス異常等による加減値を取得する
		private int GetActorStatusAgilityBonus (IBattleActor actor)
		{
			return GetActorStatusParameterBonus (actor, Parameter.Speed);
		}

		// 行動主体の素早さをバフ・デバフ込みで取得する
		private int GetActorTotalAgility (IBattleActor actor)
		{
			// The buffed agility comes straight from the actor's GetTotalParameterValue for Speed.
			// Every agility-based rate in this class reads it through here.
			return actor.GetTotalParameterValue (Parameter.Speed);
		}
		
		private float GetActorStatusParameterMagnifyRatio (IBattleActor actor, Parameter parameter)
		{
			return actor.GetStatusParameterMagnifyRatio (parameter);
		}
		
		private int GetActorStatusParameterBonus (IBattleActor actor, Parameter parameter)
		{
			return actor.GetStatusParameterBonus (parameter);
		}
		
		private int GetActorTotalParameterValue (IBattleActor actor, Parameter parameter)
		{
			return actor.GetTotalParameterValue (parameter);
		}

		// 行動主体の属性を状態異常込みで取得する
		private Essence GetActorTotalEssence ()
		{
			return GetActorTotalEssence (GetActor ());
		}
		
		// 対象者の属性を状態異常込みで取得する
		private Essence GetTargetTotalEssence ()
		{
			return GetActorTotalEssence (GetTargetActor ());
		}
		
		// アクターの属性を状態異常込みで取得する
		private Essence GetActorTotalEssence (IBattleActor actor)
		{
			Essence totalEssence = actor.GetBattleStatus ().Essence;
			bool noneEssenceStatus = actor.GetBattleStatus ().HasStatus<Essence> (StatusEffect.Essence, Essence.None);
			bool lightEssenceStatus = actor.GetBattleStatus ().HasStatus<Essence> (StatusEffect.Essence, Essence.Light);
			bool darkEssenceStatus = actor.GetBattleStatus ().HasStatus<Essence> (StatusEffect.Essence, Essence.Dark);
			
			if (lightEssenceStatus || darkEssenceStatus) {
				if (lightEssenceStatus && darkEssenceStatus) {
					totalEssence = Essence.None;
				} else if (lightEssenceStatus && ! darkEssenceStatus) {
					totalEssence = Essence.Light;
				} else if (! lightEssenceStatus && darkEssenceStatus) {
					totalEssence = Essence.Dark;
				}
			} else if (noneEssenceStatus) {
				totalEssence = Essence.None;
			}
			
			return totalEssence;
		}
		
		/// <summary>
		/// Picks an action for an automatic ally. Each Setup* call tries to set up one kind of
		/// action and returns true once it has done so, and the first true ends the method. The
		/// branch is chosen by whether any enemy is knocked out and whether any enemy can still use
		/// a damaging skill. Each branch lists heals, cover, collect, debuffs, attacks, revive and
		/// buffs in its own order. If every call fails, nothing is set up here.
		/// </summary>
		private void SetupAllyActionByAI ()
		{
			if (avatarInfoes_ == null) {
				return;
			}
			
			// 倒されている敵がいて、敵が攻撃行動可能な場合
			if (GetEnemyKnockoutNum () > 0 && GetEnemyExecutableActionNum (g_skillGroupsForDamage) > 0) {
				// 攻撃行動可能な敵が２体以上かつ盾行動が可能な場合
				if (GetEnemyExecutableActionNum (g_skillGroupsForDamage) >= 2
					&& SetupCover (50.0f + 1.0f, 100.0f, g_skillGroupsForCover, g_jobsSuitableForCover)) {
					return;
				}
				// 攻撃行動可能な敵が２体以上かつ盾行動が可能な場合
				if (GetEnemyExecutableActionNum (g_skillGroupsForDamage) >= 2
					&& SetupCover (70.0f, 100.0f, g_skillGroupsForCover, g_jobsSuitableForCover)) {
					return;
				}
				// 体力大回復が可能な場合
				if (SetupHeal (51.0f, 2, g_skillGroupsForHealAoE)) {
					return;
				}
				// 盾行動が可能な場合
				if (SetupCover (45.0f, 50.0f + 1.0f, g_skillGroupsForCover, g_jobsSuitableForCover)) {
					return;
				}
				// 体力回復が可能な場合
				if (SetupHeal (51.0f, 1, g_skillGroupsForHeal)) {
					return;
				}
				// 体力回復が可能な場合
				if (SetupHeal (51.0f, 1, g_skillGroupsForHealAoE)) {
					return;
				}
				// 倒されている敵がいる場合
				if (SetupCollect (g_skillGroupsForCollect)) {
					return;
				}
				// デバフ行動が可能な場合
				if (GetEnemyAliveStateNum (g_cutOffTargetConds) > 0 && SetupCutOff (null)) {
					return;
				}
				// 体力大回復が可能な場合
				if (SetupHeal (67.0f, 2, g_skillGroupsForHealAoE)) {
					return;
				}
				// 強力な物理攻撃行動が可能な場合
				if (SetupAttack (true, g_skillGroupsForAttackStrong)) {
					return;
				}
				// 物理攻撃行動が可能な場合
				if (SetupAttack (true, g_skillGroupsForAttack)) {
					return;
				}
				// 闇属性で攻撃可能な敵がいる場合
				if (GetEnemyBeableTargetNum (g_aliveConds, g_darkEssences) > 0
					&& SetupMagicAttack (g_skillGroupsForMagicAttackCounterDark)) {
					return;
				}
				// 強力な魔法攻撃行動が可能な場合
				if (SetupMagicAttack (g_skillGroupsForMagicAttackStrong)) {
					return;
				}
				// 魔法攻撃行動が可能な場合
				if (SetupMagicAttack (g_skillGroupsForMagicAttack)) {
					return;
				}
				// 盾行動が可能な場合
				if (SetupCover (45.0f, 67.0f, g_skillGroupsForCover, g_jobsSuitableForCover)) {
					return;
				}
				// 体力回復が可能な場合
				if (SetupHeal (67.0f, 1, g_skillGroupsForHeal)) {
					return;
				}
				// 弱い盾行動が可能な場合
				if (SetupCover (85.0f, 51.0f, g_skillGroupsForCoverUncertain, null)) {
					return;
				}
				// 弱い物理攻撃行動が可能な場合
				List<BattleUty.SkillGroup>	skillGroups = g_skillGroupsForAttackStrong;
				if (SetupAttack (false, skillGroups)) {
					return;
				}
				// 弱い物理攻撃行動が可能な場合
				skillGroups = g_skillGroupsForAttack;
				if (SetupAttack (false, skillGroups)) {
					return;
				}
				// 蘇生行動が可能な味方が蘇生対象の味方がいる場合
				if (GetAllyKnockoutNum () > 0 && SetupRevive (null)) {
					return;
				}
				// 体力回復が可能な場合
				if (SetupHeal (80.0f, 1, g_skillGroupsForHeal)) {
					return;
				}
				// 強化行動が可能な場合
				if (SetupEnhance (g_skillGroupsForEnhanceDefensive)) {
					return;
				}
				// 弱体化行動が可能な場合
				if (SetupEnfeeble (null)) {
					return;
				}
				// 強化行動が可能な場合
				if (SetupEnhance (g_skillGroupsForEnhanceOffensive)) {
					return;
				}
			}
			// 倒されている敵がいる場合
			else if (GetEnemyKnockoutNum () > 0) {
				// ボス戦の場合
				if (DungeonMng.GetInstance ().IsCurrentBattleBossBattle ()) {
					// 倒されている敵がいる場合
					if (SetupCollect (g_skillGroupsForCollect)) {
						return;
					}
				}
				// 体力大回復が可能な場合
				if (SetupHeal (33.0f, 2, g_skillGroupsForHealAoE)) {
					return;
				}
				
				// 体力回復が可能な場合
				if (SetupHeal (33.0f, 1, g_skillGroupsForHeal)) {
					return;
				}
				// 倒されている敵がいる場合
				if (SetupCollect (g_skillGroupsForCollect)) {
					return;
				}
				// デバフ行動が可能な場合
				if (GetEnemyAliveStateNum (g_cutOffTargetConds) > 0 && SetupCutOff (null)) {
					return;
				}
				// 蘇生行動が可能な味方が蘇生対象の味方がいる場合
				if (GetAllyKnockoutNum () > 0 && SetupRevive (null)) {
					return;
				}
				// 体力大回復が可能な場合
				if (SetupHeal (33.0f, 1, g_skillGroupsForHealAoE)) {
					return;
				}
				// 敵がいる場合
				if (GetEnemyAliveNum () > 0) {
					// 強力な物理攻撃行動が可能な場合
					if (SetupAttack (true, g_skillGroupsForAttackStrong)) {
						return;
					}
					// 物理攻撃行動が可能な場合
					if (SetupAttack (true, g_skillGroupsForAttack)) {
						return;
					}
				}
				// 闇属性で攻撃可能な敵がいる場合
				if (GetEnemyBeableTargetNum (g_aliveConds, g_darkEssences) > 0
				    && SetupMagicAttack (g_skillGroupsForMagicAttackCounterDark)) {
					return;
				}
				// 敵がいる場合
				if (GetEnemyAliveNum () > 0) {
					// 強力な魔法攻撃行動が可能な場合
					if (SetupMagicAttack (g_skillGroupsForMagicAttackStrong)) {
						return;
					}
					// 魔法攻撃行動が可能な場合
					if (SetupMagicAttack (g_skillGroupsForMagicAttack)) {
						return;
					}
				}
				// 体力大回復が可能な場合
				if (SetupHeal (60.0f, 2, g_skillGroupsForHealAoE)) {
					return;
				}
				// 体力回復が可能な場合
				if (SetupHeal (60.0f, 1, g_skillGroupsForHeal)) {
					return;
				}
				// 強化行動が可能な場合
				if (SetupEnhance (g_skillGroupsForEnhanceOffensive)) {
					return;
				}
				// 敵がいる場合
				if (GetEnemyAliveNum () > 0) {
					// 弱体化行動が可能な場合
					if (SetupEnfeeble (null)) {
						return;
					}
					// 弱い物理攻撃行動が可能な場合
					List<BattleUty.SkillGroup>	skillGroups = g_skillGroupsForAttackStrong;
					if (SetupAttack (false, skillGroups)) {
						return;
					}
					// 弱い物理攻撃行動が可能な場合
					skillGroups = g_skillGroupsForAttack;
					if (SetupAttack (false, skillGroups)) {
						return;
					}
				}
				// 体力回復が可能な場合
				if (SetupHeal (80.0f, 1, g_skillGroupsForHeal)) {
					return;
				}
				// 強化行動が可能な場合
				if (SetupEnhance (g_skillGroupsForEnhanceDefensive)) {
					return;
				}
				// 敵が攻撃行動可能な場合
			} else if (GetEnemyExecutableActionNum (g_skillGroupsForDamage) > 0) {
				// 攻撃行動可能な敵が２体以上かつ盾行動が可能な場合
				if (GetEnemyExecutableActionNum (g_skillGroupsForDamage) >= 2
				    && SetupCover (50.0f + 1.0f, 100.0f, g_skillGroupsForCover, g_jobsSuitableForCover)) {
					return;
				}
				// 攻撃行動可能な敵が２体以上かつ盾行動が可能な場合
				if (GetEnemyExecutableActionNum (g_skillGroupsForDamage) >= 2
				    && SetupCover (70.0f, 100.0f, g_skillGroupsForCover, g_jobsSuitableForCover)) {
					return;
				}
				// 体力大回復が可能な場合
				if (SetupHeal (50.0f, 2, g_skillGroupsForHealAoE)) {
					return;
				}
				// 盾行動が可能な場合
				if (SetupCover (45.0f, 60.0f, g_skillGroupsForCover, g_jobsSuitableForCover)) {
					return;
				}
				// 体力回復が可能な場合
				if (SetupHeal (50.0f, 1, g_skillGroupsForHeal)) {
					return;
				}
				// 体力回復が可能な場合
				if (SetupHeal (50.0f, 1, g_skillGroupsForHealAoE)) {
					return;
				}
				// デバフ行動が可能な場合
				if (GetEnemyAliveStateNum (g_cutOffTargetConds) > 0 && SetupCutOff (null)) {
					return;
				}
				// 盾行動が可能な場合
				if (SetupCover (45.0f, 80.0f, g_skillGroupsForCover, g_jobsSuitableForCover)) {
					return;
				}
				// 体力大回復が可能な場合
				if (SetupHeal (67.0f, 2, g_skillGroupsForHealAoE)) {
					return;
				}
				// 強力な物理攻撃行動が可能な場合
				if (SetupAttack (true, g_skillGroupsForAttackStrong)) {
					return;
				}
				// 物理攻撃行動が可能な場合
				if (SetupAttack (true, g_skillGroupsForAttack)) {
					return;
				}
				// 闇属性で攻撃可能な敵がいる場合
				if (GetEnemyBeableTargetNum (g_aliveConds, g_darkEssences) > 0
				    && SetupMagicAttack (g_skillGroupsForMagicAttackCounterDark)) {
					return;
				}
				// 強力な魔法攻撃行動が可能な場合
				if (SetupMagicAttack (g_skillGroupsForMagicAttackStrong)) {
					return;
				}
				// 魔法攻撃行動が可能な場合
				if (SetupMagicAttack (g_skillGroupsForMagicAttack)) {
					return;
				}
				// 盾行動が可能な場合
				if (SetupCover (70.0f, 100.0f, g_skillGroupsForCover, g_jobsSuitableForCover)) {
					return;
				}
				// 体力回復が可能な場合
				if (SetupHeal (67.0f, 1, g_skillGroupsForHeal)) {
					return;
				}
				// 弱い盾行動が可能な場合
				if (SetupCover (85.0f, 50.0f, g_skillGroupsForCoverUncertain, null)) {
					return;
				}
				// 弱い物理攻撃行動が可能な場合
				List<BattleUty.SkillGroup>	skillGroups = g_skillGroupsForAttackStrong;
				if (SetupAttack (false, skillGroups)) {
					return;
				}
				// 弱い物理攻撃行動が可能な場合
				skillGroups = g_skillGroupsForAttack;
				if (SetupAttack (false, skillGroups)) {
					return;
				}
				// 盾行動が可能な場合
				if (SetupCover (40.0f, 100.0f, g_skillGroupsForCover, g_jobsSuitableForCover)) {
					return;
				}
				// 蘇生行動が可能な味方が蘇生対象の味方がいる場合
				if (GetAllyKnockoutNum () > 0 && SetupRevive (null)) {
					return;
				}
				// 体力回復が可能な場合
				if (SetupHeal (80.0f, 1, g_skillGroupsForHeal)) {
					return;
				}
				// 強化行動が可能な場合
				if (SetupEnhance (g_skillGroupsForEnhanceDefensive)) {
					return;
				}
				// 弱体化行動が可能な場合
				if (SetupEnfeeble (null)) {
					return;
				}
				// 強化行動が可能な場合
				if (SetupEnhance (g_skillGroupsForEnhanceOffensive)) {
					return;
				}
			} else {             // 敵が攻撃行動不可能な場合
				// 体力大回復が可能な場合
				if (SetupHeal (33.0f, 2, g_skillGroupsForHealAoE)) {
					return;
				}
				
				// 蘇生行動が可能な味方が蘇生対象の味方がいる場合
				if (GetAllyKnockoutNum () > 0 && SetupRevive (null)) {
					return;
				}
				// 体力回復が可能な場合
				if (SetupHeal (40.0f, 1, g_skillGroupsForHeal)) {
					return;
				}
				// デバフ行動が可能な場合
				if (GetEnemyAliveStateNum (g_cutOffTargetConds) > 0 && SetupCutOff (null)) {
					return;
				}
				// 体力大回復が可能な場合
				if (SetupHeal (40.0f, 1, g_skillGroupsForHealAoE)) {
					return;
				}
				// 強力な物理攻撃行動が可能な場合
				if (SetupAttack (true, g_skillGroupsForAttackStrong)) {
					return;
				}
				// 物理攻撃行動が可能な場合
				if (SetupAttack (true, g_skillGroupsForAttack)) {
					return;
				}
				// 弱体化行動が可能な場合
				if (SetupEnfeeble (null)) {
					return;
				}
				// 闇属性で攻撃可能な敵がいる場合
				if (GetEnemyBeableTargetNum (g_aliveConds, g_darkEssences) > 0
				    && SetupMagicAttack (g_skillGroupsForMagicAttackCounterDark)) {
					return;
				}
				// 強力な魔法攻撃行動が可能な場合
				if (SetupMagicAttack (g_skillGroupsForMagicAttackStrong)) {
					return;
				}
				// 魔法攻撃行動が可能な場合
				if (SetupMagicAttack (g_skillGroupsForMagicAttack)) {
					return;
				}
				// 体力大回復が可能な場合
				if (SetupHeal (65.0f, 2, g_skillGroupsForHealAoE)) {
					return;
				}
				// 体力回復が可能な場合
				if (SetupHeal (65.0f, 1, g_skillGroupsForHeal)) {
					return;
				}
				// 強化行動が可能な場合
				if (SetupEnhance (g_skillGroupsForEnhanceOffensive)) {
					return;
				}
				// 弱い物理攻撃行動が可能な場合
				List<BattleUty.SkillGroup>	skillGroups = g_skillGroupsForAttackStrong;
				if (SetupAttack (false, skillGroups)) {
					return;
				}
				// 弱い物理攻撃行動が可能な場合
				skillGroups = g_skillGroupsForAttack;
				if (SetupAttack (false, skillGroups)) {
					return;
				}
				// 体力回復が可能な場合
				if (SetupHeal (80.0f, 1, g_skillGroupsForHeal)) {
					return;
				}
				// 強化行動が可能な場合
				if (SetupEnhance (g_skillGroupsForEnhanceDefensive)) {
					return;
				}
			}
		}

		/// <summary>
		/// A shorter version of the ally AI with the same four-way branching, but it only tries
		/// collect, attacks, magic and cut-off. Heal, cover, revive, enhance and enfeeble are never
		/// chosen here, and no boss-battle check is made.
		/// </summary>
		private void SetupAllyActionByAI_ForUI ()
		{
			if (avatarInfoes_ == null) {
				return;
			}
			
			// 倒されている敵がいて、敵が攻撃行動可能な場合
			if (GetEnemyKnockoutNum () > 0 && GetEnemyExecutableActionNum (g_skillGroupsForDamage) > 0) {
				// 倒されている敵がいる場合
				if (SetupCollect (g_skillGroupsForCollect)) {
					return;
				}
				// 強力な物理攻撃行動が可能な場合
				if (SetupAttack (true, g_skillGroupsForAttackStrong)) {
					return;
				}
				// 物理攻撃行動が可能な場合
				if (SetupAttack (true, g_skillGroupsForAttack)) {
					return;
				}
				// 闇属性で攻撃可能な敵がいる場合
				if (GetEnemyBeableTargetNum (g_aliveConds, g_darkEssences) > 0
					&& SetupMagicAttack (g_skillGroupsForMagicAttackCounterDark)) {
					return;
				}
				// 強力な魔法攻撃行動が可能な場合
				if (SetupMagicAttack (g_skillGroupsForMagicAttackStrong)) {
					return;
				}
				// 魔法攻撃行動が可能な場合
				if (SetupMagicAttack (g_skillGroupsForMagicAttack)) {
					return;
				}
				// 弱い物理攻撃行動が可能な場合
				List<BattleUty.SkillGroup>	skillGroups = g_skillGroupsForAttackStrong;
				if (SetupAttack (false, skillGroups)) {
					return;
				}
				// 弱い物理攻撃行動が可能な場合
				skillGroups = g_skillGroupsForAttack;
				if (SetupAttack (false, skillGroups)) {
					return;
				}
				// 倒されている敵がいる場合
				if (SetupCollect (g_skillGroupsForCollect)) {
					return;
				}
				// デバフ行動が可能な場合
				if (GetEnemyAliveStateNum (g_cutOffTargetConds) > 0 && SetupCutOff (null)) {
					return;
				}
				// 倒されている敵がいる場合
			} else if (GetEnemyKnockoutNum () > 0) {
				// 倒されている敵がいる場合
				if (SetupCollect (g_skillGroupsForCollect)) {
					return;
				}
				// 敵がいる場合
				if (GetEnemyAliveNum () > 0) {
					// 強力な物理攻撃行動が可能な場合
					if (SetupAttack (true, g_skillGroupsForAttackStrong)) {
						return;
					}
					// 物理攻撃行動が可能な場合
					if (SetupAttack (true, g_skillGroupsForAttack)) {
						return;
					}
				}
				// 闇属性で攻撃可能な敵がいる場合
				if (GetEnemyBeableTargetNum (g_aliveConds, g_darkEssences) > 0
				    && SetupMagicAttack (g_skillGroupsForMagicAttackCounterDark)) {
					return;
				}
				// 敵がいる場合
				if (GetEnemyAliveNum () > 0) {
					// 強力な魔法攻撃行動が可能な場合
					if (SetupMagicAttack (g_skillGroupsForMagicAttackStrong)) {
						return;
					}
					// 魔法攻撃行動が可能な場合
					if (SetupMagicAttack (g_skillGroupsForMagicAttack)) {
						return;
					}
					// 弱い物理攻撃行動が可能な場合
					List<BattleUty.SkillGroup>	skillGroups = g_skillGroupsForAttackStrong;
					if (SetupAttack (false, skillGroups)) {
						return;
					}
					// 弱い物理攻撃行動が可能な場合
					skillGroups = g_skillGroupsForAttack;
					if (SetupAttack (false, skillGroups)) {
						return;
					}
				}
				// デバフ行動が可能な場合
				if (GetEnemyAliveStateNum (g_cutOffTargetConds) > 0 && SetupCutOff (null)) {
					return;
				}
				// 敵が攻撃行動可能な場合
			} else if (GetEnemyExecutableActionNum (g_skillGroupsForDamage) > 0) {
				// 強力な物理攻撃行動が可能な場合
				if (SetupAttack (true, g_skillGroupsForAttackStrong)) {
					return;
				}
				// 物理攻撃行動が可能な場合
				if (SetupAttack (true, g_skillGroupsForAttack)) {
					return;
				}
				// 闇属性で攻撃可能な敵がいる場合
				if (GetEnemyBeableTargetNum (g_aliveConds, g_darkEssences) > 0
				    && SetupMagicAttack (g_skillGroupsForMagicAttackCounterDark)) {
					return;
				}
				// 強力な魔法攻撃行動が可能な場合
				if (SetupMagicAttack (g_skillGroupsForMagicAttackStrong)) {
					return;
				}
				// 魔法攻撃行動が可能な場合
				if (SetupMagicAttack (g_skillGroupsForMagicAttack)) {
					return;
				}
				// 弱い物理攻撃行動が可能な場合
				List<BattleUty.SkillGroup>	skillGroups = g_skillGroupsForAttackStrong;
				if (SetupAttack (false, skillGroups)) {
					return;
				}
				// 弱い物理攻撃行動が可能な場合
				skillGroups = g_skillGroupsForAttack;
				if (SetupAttack (false, skillGroups)) {
					return;
				}
				// デバフ行動が可能な場合
				if (GetEnemyAliveStateNum (g_cutOffTargetConds) > 0 && SetupCutOff (null)) {
					return;
				}
			} else {             // 敵が攻撃行動不可能な場合
				// 強力な物理攻撃行動が可能な場合
				if (SetupAttack (true, g_skillGroupsForAttackStrong)) {
					return;
				}
				// 物理攻撃行動が可能な場合
				if (SetupAttack (true, g_skillGroupsForAttack)) {
					return;
				}
				// 闇属性で攻撃可能な敵がいる場合
				if (GetEnemyBeableTargetNum (g_aliveConds, g_darkEssences) > 0
				    && SetupMagicAttack (g_skillGroupsForMagicAttackCounterDark)) {
					return;
				}
				// 強力な魔法攻撃行動が可能な場合
				if (SetupMagicAttack (g_skillGroupsForMagicAttackStrong)) {
					return;
				}
				// 魔法攻撃行動が可能な場合
				if (SetupMagicAttack (g_skillGroupsForMagicAttack)) {
					return;
				}
				// 弱い物理攻撃行動が可能な場合
				List<BattleUty.SkillGroup>	skillGroups = g_skillGroupsForAttackStrong;
				if (SetupAttack (false, skillGroups)) {
					return;
				}
				// 弱い物理攻撃行動が可能な場合
				skillGroups = g_skillGroupsForAttack;
				if (SetupAttack (false, skillGroups)) {
					return;
				}
				// デバフ行動が可能な場合
				if (GetEnemyAliveStateNum (g_cutOffTargetConds) > 0 && SetupCutOff (null)) {
					return;
				}
			}
		}

		/// <summary>
		/// The skillGroups argument is never read. The method builds a new StringBuilder with
		/// Length 0 and returns its contents.
		/// </summary>
		private string GetSkillGroupsCommentString (List<BattleUty.SkillGroup> skillGroups = null)
		{
			return new StringBuilder () {Length = 0}.ToString ();
		}
	}
}
