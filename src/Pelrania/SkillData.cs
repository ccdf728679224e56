/*
 * Describes one skill as serialized fields plus a map of SkillParameter entries that are stored as
 * strings and converted on every read. The generic GetParameter parses an entry into the requested
 * enum or primitive type. It returns the type's default when the map or the entry is missing, and
 * the typed getters go through it. CreateStatusInfo copies effect-related entries into a new
 * StatusInfo. The extension classes at the end classify targets and status effects by fixed lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Pelrania
{
    public class SkillData : GameData
    {
        [SerializeField]
        int _ChargeTurns;
        [SerializeField]
        SkillElement _Element;
        [SerializeField]
        SkillTarget _Target;
        [SerializeField]
        Dictionary<SkillParameter, string> _Parameters;
        [SerializeField]
        SkillType _Type;
        [SerializeField]
        SkillCategory _Category;

        public SkillData()
        {
        }

        public int ChargeTurns { get { return _ChargeTurns; } set { _ChargeTurns = value; } }
        public SkillElement Element { get { return _Element; } set { _Element = value; } }
        public SkillTarget Target { get { return _Target; } set { _Target = value; } }
        /// <summary>
        /// Values are raw text, such as "3" for EffectTurns or an enum member name for Effect.
        /// Nothing is parsed until a getter asks.
        /// </summary>
        public Dictionary<SkillParameter, string> Parameters { get { return _Parameters; } set { _Parameters = value; } }
        public SkillType Type { get { return _Type; } set { _Type = value; } }
        public SkillCategory Category { get { return _Category; } set { _Category = value; } }

        public bool IsValidID()
        {
            return IsValidID(ID);
        }

        /// <summary>
        /// A case-insensitive prefix test. Null or empty IDs are rejected before StartsWith is
        /// called on them.
        /// </summary>
        public static bool IsValidID(string id)
        {
            if (string.IsNullOrEmpty(id))
                return false;
            else
                return id.StartsWith("skill_", StringComparison.OrdinalIgnoreCase);
        }

        public string GetDispName()
        {
            return GetDispName(ID);
        }

        /// <summary>
        /// Looks up the text object under "MES_" plus the ID, so "skill_x" reads "MES_skill_x", and
        /// takes its display text with argument 0.
        /// </summary>
        public static string GetDispName(string id)
        {
            return TextMng.GetTextObj("MES_" + id).GetDispText(0);
        }

        public static List<SkillElement> GetSkillElementList()
        {
            return Enum.GetValues(typeof(SkillElement)).Cast<SkillElement>().ToList();
        }

        public int GetSuccessRate()
        {
            return GetParameter<int>(SkillParameter.SuccessRate);
        }

        /// <summary>
        /// Rest turns start equal to the duration. Only entries present in Parameters are copied.
        /// Each is converted to its type, except EffectSuccessRate, which is copied as its stored
        /// string.
        /// </summary>
        public StatusInfo CreateStatusInfo()
        {
            StatusInfo info = new StatusInfo();
            info.Effect = GetStatusEffect();
            info.DurationTurnNum = GetEffectTurns();
            info.RestTurnNum = info.DurationTurnNum;
            if (_Parameters.ContainsKey(SkillParameter.EffectSuccessRate))
                info.Params.Add(SkillParameter.EffectSuccessRate, _Parameters[SkillParameter.EffectSuccessRate]);
            if (_Parameters.ContainsKey(SkillParameter.Stat))
                info.Params.Add(SkillParameter.Stat, GetParameter<Parameter>(SkillParameter.Stat));
            if (_Parameters.ContainsKey(SkillParameter.Element))
                info.Params.Add(SkillParameter.Element, GetParameter<SkillElement>(SkillParameter.Element));
            if (_Parameters.ContainsKey(SkillParameter.Essence))
                info.Params.Add(SkillParameter.Essence, GetParameter<Essence>(SkillParameter.Essence));
            if (_Parameters.ContainsKey(SkillParameter.Percent))
                info.Params.Add(SkillParameter.Percent, GetParameter<int>(SkillParameter.Percent));
            if (_Parameters.ContainsKey(SkillParameter.Value))
                info.Params.Add(SkillParameter.Value, GetParameter<int>(SkillParameter.Value));

            return info;
        }

        public StatusEffect GetStatusEffect()
        {
            return GetParameter<StatusEffect>(SkillParameter.Effect);
        }

        /// <summary>
        /// Checks presence first, because a missing Effect entry reads as default(StatusEffect),
        /// which would otherwise match the zero-valued effect.
        /// </summary>
        public bool HasStatusEffect(StatusEffect effect)
        {
            return HasStatusEffect() && GetStatusEffect() == effect;
        }

        public bool HasStatusEffect()
        {
            return HasParameter(SkillParameter.Effect);
        }

        public int GetEffectTurns()
        {
            return GetParameter<int>(SkillParameter.EffectTurns);
        }

        /// <summary>
        /// Returns SkillElement.None, rather than default(SkillElement), when no element entry is
        /// set.
        /// </summary>
        public SkillElement GetEffectElement()
        {
            if (_Parameters.ContainsKey(SkillParameter.Element))
                return GetParameter<SkillElement>(SkillParameter.Element);
            else
                return SkillElement.None;
        }

        /// <summary>
        /// Element wins over Stat when both are present. With Effect "ResistUp" and an element
        /// entry, the name is "status_icon_ResistUp_" plus the element's member name. With neither
        /// entry it stays "status_icon_ResistUp".
        /// </summary>
        public string GetEffectIconName()
        {
            string name = "status_icon_" + GetStatusEffect();
            if (Parameters.ContainsKey(SkillParameter.Element))
                name = name + "_" + GetParameter<SkillElement>(SkillParameter.Element);
            else if (Parameters.ContainsKey(SkillParameter.Stat))
                name = name + "_" + GetParameter<Parameter>(SkillParameter.Stat);
            return name;
        }

        public bool IsForParameter(Parameter param)
        {
            return GetParameter() == param;
        }

        public Parameter GetParameter()
        {
            return GetParameter<Parameter>(SkillParameter.Stat);
        }

        public Essence GetEssence()
        {
            return GetParameter<Essence>(SkillParameter.Essence);
        }

        public int GetNumAttacks()
        {
            return GetParameter<int>(SkillParameter.NumAttacks);
        }

        public int GetPercent()
        {
            return GetParameter<int>(SkillParameter.Percent);
        }

        public int GetValue()
        {
            return GetParameter<int>(SkillParameter.Value);
        }

        public int GetStatusEffectSuccessRate()
        {
            return GetParameter<int>(SkillParameter.EffectSuccessRate);
        }

        public int GetStartTurns()
        {
            return GetParameter<int>(SkillParameter.StartTurns);
        }

        public bool IsFixedStartTurns()
        {
            return GetParameter<bool>(SkillParameter.FixedStartTurns);
        }

        /// <summary>
        /// Reads the ChargeTurns parameter entry, which is separate from the _ChargeTurns field
        /// behind the ChargeTurns property.
        /// </summary>
        public int GetChargeTurns()
        {
            return GetParameter<int>(SkillParameter.ChargeTurns);
        }

        // スキルのPower(スキルが発火してHPに影響を及ぼす)
        public int Magic { get; set; }

        // スキルの命中(行動に対する命中率)
        public int Accuracy { get; set; }

        // スキルの発火率(スキルそのものの発火率に影響)
        public int MagicAccuracy { get; set; }

        public bool HasParameter(SkillParameter param)
        {
            return _Parameters != null && _Parameters.ContainsKey(param);
        }

        /// <summary>
        /// Enums go through Enum.Parse, ignoring case. Other types go through Convert.ChangeType,
        /// which uses the current culture. A missing map or key gives default(T): 0, false, or the
        /// enum's zero value. Text that does not parse throws instead.
        /// </summary>
        private T GetParameter<T>(SkillParameter param)
        {
            if (_Parameters != null && _Parameters.ContainsKey(param))
            {
                string str = _Parameters[param];
                Type typeOfT = typeof(T);
                if (typeOfT.IsEnum)
                    return (T)Enum.Parse(typeof(T), str, true);
                else
                    return (T)Convert.ChangeType(str, typeOfT);
            }
            return default(T);
        }

        /// <summary>
        /// Adds nothing beyond the base class's OnEnable.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
        }
    }

    static class SkillTargetExtensions
    {
        /// <summary>
        /// True only for the five listed target kinds; any other value gives false.
        /// </summary>
        public static bool IsForAll(this SkillTarget target)
        {
            switch (target)
            {
                case SkillTarget.AllEnemies:
                case SkillTarget.LightEnemies:
                case SkillTarget.DarkEnemies:
                case SkillTarget.AllDeadEnemies:
                case SkillTarget.AllAllies:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// IsGood is true for six listed effects. IsPerElement covers the two Resist effects, IsPerStat
    /// the two Param effects, and IsPerEssence only Essence. Any effect not listed gives false in
    /// each method.
    /// </summary>
    static class StatusEffectExtensions
    {
        public static bool IsGood(this StatusEffect effect)
        {
            switch (effect)
            {
                case StatusEffect.ParamUp:
                case StatusEffect.ResistUp:
                case StatusEffect.Regen:
                case StatusEffect.Reraise:
                case StatusEffect.Essence:
                case StatusEffect.Cover:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsPerElement(this StatusEffect effect)
        {
            switch (effect)
            {
                case StatusEffect.ResistUp:
                case StatusEffect.ResistDown:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsPerStat(this StatusEffect effect)
        {
            switch (effect)
            {
                case StatusEffect.ParamUp:
                case StatusEffect.ParamDown:
                    return true;
                default:
                    return false;
            }
        }
        public static bool IsPerEssence(this StatusEffect effect)
        {
            switch (effect)
            {
                case StatusEffect.Essence:
                    return true;
                default:
                    return false;
            }
        }
    }
}
