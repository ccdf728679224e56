/*
 * Enumerations for battles: attack elements as combinable bit flags, battle backgrounds, drop
 * types and slots, results and alive states. All but AttackType end with Num as the member count.
 */
using UnityEngine;
using System;


/// <summary>
/// Each element is its own bit, so Fire | Ice is 0x03, and Untype (0) means none.
/// </summary>
[Flags]
public enum AttackType
{
    Untype = 0x00,
    Fire = 0x01,
    Ice = 0x02,
    Thunder = 0x04,
    Poison = 0x08,
    Mind = 0x10,

    
}
public enum BattleBgType
{
    None=0,
    Nappar_SeasideGrotto,
    Nappar_SouthernShoreline,
    Nappar_TreasureIsland,
    Nappar_SeabirdsRoost,
    Nappar_GhostShip,

    Canah_SandDunes,
    Canah_OasissSource,
    Canah_LakesidePalace,
    Canah_ThievesCave,
    Canah_Pyramid,

    Darban_CastleRamparts,
    Darban_BackAlley,
    Darban_RiversideDocks,
    Darban_MerchantsMansion,
    Darban_UndergroundTemple,

    Appeldam_WheatField,
    Appeldam_DesertedChurch,
    Appeldam_AbandonedMine,
    Appeldam_SwampOfNoReturn,
    Appeldam_WindmillTower,

    Nappar_Canah,
    Canah_Nappar,
    Canah_Darban,
    Darban_Canah,
    Num,
    
    /// <summary>
    /// Top and Btm alias the first and last members, 0 and 24, so a Top-to-Btm loop leaves out Num
    /// (25).
    /// </summary>
    Top = None,
    Btm = Darban_Canah
}

public enum BattleDropType
{
    None = 0,
    Normal,
    Rare,

    Num
}

public enum DropSlot
{
    NotOverKill = 0,
    OverKill,

    Num,
}


public enum BattleResult
{
    None = 0,

    Win,
    Lose,

    Num
}

public enum BattleAliveState
{
    Alive = 0,

    Knockout,

    Vanish,

    Flee,

    Num
}
