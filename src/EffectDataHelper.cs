/*
 * Maps each EffectID to the animation file name used for it, through a fixed static table and a
 * linear lookup. SearchEffectInfoByEffectID scans the table in order and returns the first entry
 * whose ID matches. When no entry matches, it returns the first table entry instead of failing.
 */
using UnityEngine;

/// <summary>
/// エフェクトデータヘルパー
/// </summary>
public class EffectDataHelper
{
    /// <summary>
    /// エフェクト情報構造体
    /// </summary>
    public struct EffectInfo
    {
        public EffectID effectID; // エフェクトID
        public string animFileName; // アニメーションファイル名

        /// <summary>
        /// 初期化
        /// </summary>
        public EffectInfo(EffectID _effectID, string _animFileName)
        {
            effectID = _effectID;
            animFileName = _animFileName;
        }
    }

	/// <summary>
	/// The entries are grouped by kind, and order matters for lookup: the first match wins, and
	/// index 0 is the fallback. File names usually equal the ID name, but not always, since the
	/// collect and mug entries use other names.
	/// </summary>
	private static EffectInfo[] g_effectInfoList =
	{ 
        //==== 攻撃系(物理)
        new EffectInfo(EffectID.effect_SlashAttack, "effect_SlashAttack")
        , new EffectInfo(EffectID.effect_SlashStrongAttack, "effect_SlashStrongAttack")
        , new EffectInfo(EffectID.effect_SlashDoubleAttack, "effect_SlashDoubleAttack")
        , new EffectInfo(EffectID.effect_CrushAttack, "effect_CrushAttack")
        , new EffectInfo(EffectID.effect_CrushStrongAttack, "effect_CrushStrongAttack")
        , new EffectInfo(EffectID.effect_CrushDoubleAttack, "effect_CrushDoubleAttack")
        //==== 攻撃系(魔法)
        , new EffectInfo(EffectID.effect_FireSingle, "effect_FireSingle")
        , new EffectInfo(EffectID.effect_FireAll, "effect_FireAll")
        , new EffectInfo(EffectID.effect_IceSingle, "effect_IceSingle")
        , new EffectInfo(EffectID.effect_IceAll, "effect_IceAll")
        , new EffectInfo(EffectID.effect_ThunderSingle, "effect_ThunderSingle")
        , new EffectInfo(EffectID.effect_ThunderAll, "effect_ThunderAll")
        , new EffectInfo(EffectID.effect_PoisonSingle, "effect_PoisonSingle")
        , new EffectInfo(EffectID.effect_PoisonAll, "effect_PoisonAll")
        , new EffectInfo(EffectID.effect_MindSingle, "effect_MindSingle")
        , new EffectInfo(EffectID.effect_MindAll, "effect_MindAll")
        //==== 回復系
        , new EffectInfo(EffectID.effect_HealSingle, "effect_HealSingle")
        , new EffectInfo(EffectID.effect_CureStatusSingle, "effect_CureStatusSingle")
        //==== 支援系
        , new EffectInfo(EffectID.effect_BuffSingle, "effect_BuffSingle")
        //==== 戦闘終了系
        , new EffectInfo(EffectID.effect_Collect, "effect_get_01")
        , new EffectInfo(EffectID.effect_Mug, "effect_get_02")
        , new EffectInfo(EffectID.effect_RunA, "effect_RunA")
        , new EffectInfo(EffectID.effect_RunB, "effect_RunB")
    };

    /// <summary>
    /// エフェクト情報を検索する
    /// </summary>
    public static EffectInfo SearchEffectInfoByEffectID(EffectID effectID)
    {
		// This is a linear scan over the 23 entries. If an ID appeared twice, the earlier entry
		// would be returned.
		for (int i=0; i<g_effectInfoList.Length; i++) {
			if (g_effectInfoList [i].effectID == effectID) {
				return g_effectInfoList [i];
			}
		}

        // An ID missing from the table gets the effect_SlashAttack entry rather than an error, so
        // callers always receive usable data.
        return g_effectInfoList[0];
    }

}
