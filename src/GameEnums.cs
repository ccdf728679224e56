// Game enums used from global-namespace files that have no `using Pelrania`.
// Server and data strings are parsed by member name, so names must not change.

// Order as in the PlayerDataHelper/EventUty switches; Warrior (0) is the default job.
public enum PlayerJob
{
	Warrior, Mage, Priest, Thief
}

// IsWeapon/IsArmor/IsShield in EquipmentItemTypeExtensions group these.
public enum EquipmentItemType
{
	Sword, Greatsword, Knife, Rod, Staff, Wand, Mace, Scepter, Spear,
	Armor, Robe, Gown, Cloak,
	Shield, Gauntlets
}

// Read as a raw S32 from the spot binary (SpotMngImpl); order follows SpotDataHelper.g_spotInfoList.
public enum SpotType
{
	None = 0, GoodsShop, Alchemist, HidingShop, Blacksmith, Bazaar, Bank, Guild, Church, BulletinBoard, Dungeon, Town
}

// Indexes TownScene's per-town tables, whose row 0 is None.
public enum TownType
{
	None = 0, Nappar, Canah, Darban
}

// None, then 1..23 in EffectDataHelper.g_effectInfoList order (EffectViewScene wraps at 1 and 23).
public enum EffectID
{
	None = 0,
	effect_SlashAttack, effect_SlashStrongAttack, effect_SlashDoubleAttack,
	effect_CrushAttack, effect_CrushStrongAttack, effect_CrushDoubleAttack,
	effect_FireSingle, effect_FireAll, effect_IceSingle, effect_IceAll,
	effect_ThunderSingle, effect_ThunderAll, effect_PoisonSingle, effect_PoisonAll,
	effect_MindSingle, effect_MindAll,
	effect_HealSingle, effect_CureStatusSingle, effect_BuffSingle,
	effect_Collect, effect_Mug, effect_RunA, effect_RunB
}
