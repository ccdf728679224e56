// Game enums of namespace Pelrania. Server, data and text-key strings are built from and parsed
// by member name, so names must not change; numbers matter only where a comment says so.

namespace Pelrania
{
	// NONE means "no sequence"; the rest follow the SequenceFactory switch.
	public enum SEQID
	{
		NONE, MAIN, TITLE, PROLOGUE, TOWN, AVATAR_EDIT, AVATAR_VIEW, ENEMY_ENCYC, ENEMY_VIEW, EFFECT_VIEW, ITEM_VIEW
	}

	// Select button 0 is Male, 1 is Female (AvatarProfileGender).
	public enum PlayerGender
	{
		Male, Female
	}

	// Numeric: loops cast 0..NUM-1, and skill/action index / 4 gives the slot.
	public enum PlayerEquipSlot
	{
		Body = 0, LeftHand = 1, RightHand = 2, NUM = 3
	}

	// None (0) is the default; sorts compare the numbers.
	public enum Essence
	{
		None = 0, Light, Dark
	}

	public enum StatusEffect
	{
		ParamUp, ParamDown, ResistUp, ResistDown, Regen, Reraise, Essence, Cover, Burn, Poison, Confusion, Bind
	}

	public enum SkillElement
	{
		None = 0, Fire, Ice, Lightning, Poison, Mental
	}

	public enum SkillParameter
	{
		Stat, Value, Element, Percent, Essence, EffectSuccessRate, Power, EffectTurns, ChargeTurns,
		NumAttacks, SuccessRate, StartTurns, FixedStartTurns, Effect
	}

	public enum SkillType
	{
		Attack, Magic, Heal, Buff, Debuff, Status, Collect, Defend, Special
	}

	public enum SkillTarget
	{
		Self, OneAlly, AllAllies, OneEnemy, AllEnemies, LightEnemies, DarkEnemies, OneDeadEnemy, AllDeadEnemies, FledEnemy
	}

	// Only a SkillData field type; no member is named anywhere.
	public enum SkillCategory
	{
	}

	// None must be 0: a skill without a Stat parameter reads as default(Parameter).
	// DefenseSpell (spell defense) has no BattlePower stat; a ParamDown on it changes no value.
	public enum Parameter
	{
		None = 0, Hp, Attack, Defense, Magic, Speed, DefenseSpell
	}

	// Ordered: quests count levels with >=.
	public enum FriendshipLevel
	{
		None = 0, Bronze, Silver, Gold, Platinum
	}

	// QuestData starts at 0 (EventFlag).
	public enum QuestCondition
	{
		EventFlag = 0, Synthesize, LimitedPartyChallenge, LoginDays, ReachLevel, FollowCount,
		OfferExchangeItem, BuyExchangeItem, SpendExchangeGold, EarnExchangeGold,
		ParticipateArenaBattle, WinArenaBattle, KillMonster, GetItem, FriendshipLevel
	}

	public enum SynthesisType
	{
		Alchemy, Synthesis, Strengthen, Downgrade, Fusion, Drop
	}

	public enum SynthesisState
	{
		None = 0, Processing, Processed
	}

	// Declaration order is the order of the bazaar sort and filter lists (ShopDataHelper).
	public enum BazaarSortKeyType
	{
		Category, SubCategory, EquipItemType, Essence, Skill, Resist,
		Rarity, HP, Attack, Defense, Magic, Agility, EnhanceLevel, EquipLevel,
		Quantity, Price, DaysLeft
	}

	public enum BazaarSortOrderType
	{
		Ascending, Descending
	}

	// None (0) is a fresh TimelineData: the send-stamp row and the placeholder sub-event.
	public enum TimelineEventType
	{
		None = 0,
		Continue, ReturnTown, ArriveTown, GoToDungeon, GoToDungeonGroup, InvitedToDungeon, InvitedToDungeonGroup,
		NextFloor, DungeonResult, MeetEnemy, MeetEnemyMulti, EncounterEnemy, EncounterMultiEnemy,

		StartBattle, BeginCombat, StartTurn, BattleStartStatus, ExceedTurnLimit, WinBattle, LoseBattle,
		EndBattleWin, EndBattleLose, FleeBattle, Steal, GetItem, GetExp, LevelUp, ChangeJob,

		PartyMemberJoin, PartyMemberLeave, Followed, FriendshipLevelUp, FriendshipLevelUpPassive, StampReceived,

		UseConsumableItem, UseShop, BuyItem, SellItem, OfferItem, ClaimItem, ItemPurchased,

		Alchemy, AlchemyItem, Alchemy_Claim, StartAlchemyItem,
		Synthesis, SynthesizeItem, Synthesis_Claim, StartSynthesizeItem,
		Strengthen, StrengthenItem, Strengthen_Claim, StartStrengthenItem,
		Fusion, FuseItem, FusionIngredient, Fusion_Claim, StartFuseItem,
		Downgrade, DowngradeItem, Downgrade_Claim, StartDowngradeItem,

		AllyUseSkill, AllyInvalidSkill, AllySkillActivate, AllySkillNotActivate, AllyDamage, AllyAttack, AllyMiss,
		AllyHeal, AllyLifeRecover, AllyStatus, AllyStatusRecover, AllyRecover, AllyRevive, AllyEnhance, AllyHaste,
		AllyDelay, AllyCollect, AllyCollectMiss, AllyCollectNone, AllyCollectExp, AllyCollectAddExp,
		AllyCollectExperience, AllyCollectExperienceAdditinal, AllyCollectMissDropNone, AllyAdditionalCollectExp,
		AllyAdditionalCollectMiss, AllyFlee, AllyFleeMiss, AllyCutOff, AllyDefeat, AllyItemActivate,

		EnemyUseSkill, EnemyInvalidSkill, EnemySkillActivate, EnemySkillNotActivate, EnemyDamage, EnemyAttack, EnemyMiss,
		EnemyHeal, EnemyLifeRecover, EnemyStatus, EnemyStatusRecover, EnemyRecover, EnemyRevive, EnemyEnhance, EnemyHaste,
		EnemyDelay, EnemyCollect, EnemyCollectMiss, EnemyCollectNone, EnemyCollectExp, EnemyCollectAddExp,
		EnemyCollectExperience, EnemyCollectExperienceAdditinal, EnemyCollectMissDropNone, EnemyAdditionalCollectExp,
		EnemyAdditionalCollectMiss, EnemyFlee, EnemyFleeMiss, EnemyCutOff, EnemyDefeat
	}

	// Names are the parameter keys and the {ParamType} text placeholders.
	public enum TimelineParamType
	{
		None = 0, Num, ActorId, PlayerId, PlayerName, EnemyName, EnemyIndex, CurrentHp, MaxHp, Life, Damage,
		ItemName, SkillName, ResourceName, StatusName, StatusParameter, StatusElement, StatusList,
		TargetId, TargetIds, TownName, DungeonName, JobName, ShopName, FriendshipLevel,
		Collected, Overkill, Finished, String, StampId
	}

	public enum NetRequestType
	{
		GET, POST
	}

	// NONE: no retry dialog on failure. LAZY is the builder default; IGNORE is set for one request.
	public enum NetRequestResendPolicy
	{
		NONE, IGNORE, LAZY
	}

	public enum UICtrlType
	{
		None = 0, Window, WindowButton, Message, EmptyButton, ObjButton, Sprite, SpriteButton
	}

	// Button animation numbers: off 0, on 1, disabled 2 (as DialogItem's offset + 0/1/2).
	public enum ANIM_STTS
	{
		STTS_NNRMAL = 0, STTS_FOCUS = 1, STTS_OFF = 2
	}
}
