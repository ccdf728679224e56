/*
 * Holds the exchange filter choices. There are multi-select lists for item types, essences, skills
 * and resistances, per-job equip-level bounds, and min/max bounds for numeric stats keyed by
 * string. The list setters replace the contents. Range setters store a fresh {"min","max"}
 * dictionary. A range spanning the whole int range, int.MinValue to int.MaxValue, counts as no
 * filter and removes the entry. The getters report that full range when nothing is stored, so
 * callers get a usable pair either way. GetFilterKey maps only the numeric sort keys to strings.
 * Every range method ignores Category, SubCategory, EquipItemType, Essence and EquipLevel.
 */
namespace Pelrania {
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	
	public class BazaarFilterSetting {
		public List<EquipmentItemType> EquipItemTypes { get; private set; }
		public List<Essence> Essences { get; private set; }
		public List<string> Skills { get; private set; }
		public List<SkillElement> Resistances { get; private set; }
		public List<string> ResistanceStrings { get; private set; }
		/// <summary>
		/// Per-job level bounds, each an inner dictionary with "min" and "max".
		/// </summary>
		public Dictionary<PlayerJob, IDictionary<string, int>> EquipLevels { get; private set; }
		/// <summary>
		/// Stat bounds keyed by the strings from GetFilterKey, each an inner dictionary with "min"
		/// and "max".
		/// </summary>
		public Dictionary<string, IDictionary<string, int>> Parameters { get; private set; } // ﹝蕼??頨思??
		
		public BazaarFilterSetting() {
			EquipItemTypes = new List<EquipmentItemType>();
			Essences = new List<Essence>();
			Skills = new List<string>();
			Resistances = new List<SkillElement>();
			ResistanceStrings = new List<string>();
			EquipLevels = new Dictionary<PlayerJob, IDictionary<string, int>>();
			Parameters = new Dictionary<string, IDictionary<string, int>>();
		}

		// 瘝撘瑕輯
		public bool IsEquipItemTypesExist() {
			// Each Is...Exist check tells whether that filter holds at least one entry; an empty
			// collection means the filter is unset.
			return EquipItemTypes.Count > 0;
		}
		public bool IsEssencesExist() {
			return Essences.Count > 0;
		}
		public bool IsSkillsExist() {
			return Skills.Count > 0;
		}
		public bool IsResistancesExist() {
			return Resistances.Count > 0;
		}
		public bool IsResistanceStringsExist() {
			return ResistanceStrings.Count > 0;
		}
		public bool IsEquipLevelsExist() {
			return EquipLevels.Count > 0;
		}
		public bool IsParametersExist() {
			return Parameters.Count > 0;
		}
		public bool IsRangeExist( BazaarSortKeyType filterKeyType ) {
			// False for keys with no string mapping, such as Category, as well as for unset
			// ranges.
			string filterKey = GetFilterKey( filterKeyType );
			return !string.IsNullOrEmpty( filterKey ) && Parameters.ContainsKey( filterKey );
		}

		// 敺嚙賡蕭
		public void ResetAll() {
			// Clears every list and both range dictionaries. The same object stays referenced, so
			// holders of BazaarData.FilterSetting see the reset.
			ResetEquipItemTypes();
			ResetEssences();
			ResetSkills();
			ResetResistances();
			ResetResistanceStrings();
			ResetEquipLevels();
			ResetParameters();
		}

		// 閰輯 / 敺嚙賡蕭
		public void SetEquipItemTypes( List<EquipmentItemType> equipItemTypes ) {
			// Clearing first makes this a replacement, not a merge. A null argument just empties
			// the filter. AddRange copies the elements, so later edits to the caller's list do not
			// leak in.
			EquipItemTypes.Clear();
			if ( equipItemTypes != null )
				EquipItemTypes.AddRange( equipItemTypes );
		}
		public void ResetEquipItemTypes() {
			EquipItemTypes.Clear();
		}

		// 閰輯 / 敺嚙賡蕭
		public void SetEssences( List<Essence> essences ) {
			Essences.Clear();
			if ( essences != null )
				Essences.AddRange( essences );
		}
		public void ResetEssences() {
			Essences.Clear();
		}

		// 閰輯 / 敺嚙賡蕭
		public void SetSkills( List<string> skills ) {
			Skills.Clear();
			if ( skills != null )
				Skills.AddRange( skills );
		}
		public void ResetSkills() {
			Skills.Clear();
		}

		// 閰輯 / 敺嚙賡蕭
		public void SetResistances( List<SkillElement> resistances ) {
			Resistances.Clear();
			if ( resistances != null )
				Resistances.AddRange( resistances );
		}
		public void ResetResistances() {
			Resistances.Clear();
		}

		// 閰輯 / 敺嚙賡蕭
		public void SetResistanceStrings( List<string> resistanceStrings ) {
			ResistanceStrings.Clear();
			if ( resistanceStrings != null )
				ResistanceStrings.AddRange( resistanceStrings );
		}
		public void ResetResistanceStrings() {
			ResistanceStrings.Clear();
		}

		// 閰輯 / 敺嚙賡蕭
		public void SetEquipLevels( PlayerJob job, int minValue, int maxValue ) {
			// Both bounds at the int extremes means no limit, so the job's entry is dropped
			// instead of stored.
			if ( minValue <= int.MinValue && maxValue >= int.MaxValue ) {
				if ( EquipLevels.ContainsKey( job ) )
					EquipLevels.Remove( job );
				return;
			}
			
			// A new inner dictionary is built each time, and the one stored for the job is
			// replaced rather than edited.
			IDictionary<string, int> levelDic = new Dictionary<string, int>();
			levelDic.Add( "min", minValue );
			levelDic.Add( "max", maxValue );
			
			if ( EquipLevels.ContainsKey( job ) ) {
				EquipLevels[job] = levelDic;
			} else {
				EquipLevels.Add( job, levelDic );
			}
		}
		public void ResetEquipLevels() {
			EquipLevels.Clear();
		}
		public void GetEquipLevels( PlayerJob job, out int minValue, out int maxValue ) {
			// With no entry for the job, the caller gets int.MinValue and int.MaxValue, the same
			// pair that SetEquipLevels treats as no limit.
			int min = int.MinValue;
			int max = int.MaxValue;
			
			if ( EquipLevels.ContainsKey( job ) ) {
				IDictionary<string, int> levelDic = EquipLevels[job];
				
				if ( levelDic.ContainsKey( "min" ) ) {
					min = levelDic["min"];
				}
				
				if ( levelDic.ContainsKey( "max" ) ) {
					max = levelDic["max"];
				}
			}
			
			minValue = min;
			maxValue = max;
		}

		// 敺頨思??
		public void ResetParameters() {
			Parameters.Clear();
		}

		// 閰輯 / 敺嚙賡蕭
		public void SetRange( BazaarSortKeyType filterKeyType, int minValue, int maxValue ) {
			// Unmapped keys give a null filterKey, and AddToParamaters then does nothing.
			AddToParamaters( GetFilterKey( filterKeyType ), minValue, maxValue );
		}
		public void ResetRange( BazaarSortKeyType filterKeyType ) {
			DeleteFromParameters( GetFilterKey( filterKeyType ) );
		}
		public void GetRange( BazaarSortKeyType filterKeyType, out int minValue, out int maxValue ) {
			// For an unmapped key this still returns the full int range.
			GetFromParameters( GetFilterKey( filterKeyType ), out minValue, out maxValue );
		}

		// 閰輯?活/敺嚙賡蕭?活???
		public void SetRarityRange( int minValue, int maxValue ) {
			// The per-stat Set/Reset/Get trios below forward to SetRange, ResetRange and GetRange
			// with a fixed key.
			SetRange( BazaarSortKeyType.Rarity, minValue, maxValue );
		}
		public void ResetRarityRange() {
			ResetRange( BazaarSortKeyType.Rarity );
		}
		public void GetRarityRange( out int minValue, out int maxValue ) {
			GetRange( BazaarSortKeyType.Rarity, out minValue, out maxValue );
		}
		
		// 閰輯?剁?/敺嚙賡蕭?剁?潛?
		public void SetHPRange( int minValue, int maxValue ) {
			SetRange( BazaarSortKeyType.HP, minValue, maxValue );
		}
		public void ResetHPRange() {
			ResetRange( BazaarSortKeyType.HP );
		}
		public void GetHPRange( out int minValue, out int maxValue ) {
			GetRange( BazaarSortKeyType.HP, out minValue, out maxValue );
		}
		
		// 閰輯?剁?/敺嚙賡蕭?剁?潛?
		public void SetAttackRange( int minValue, int maxValue ) {
			SetRange( BazaarSortKeyType.Attack, minValue, maxValue );
		}
		public void ResetAttackRange() {
			ResetRange( BazaarSortKeyType.Attack );
		}
		public void GetAttackRange( out int minValue, out int maxValue ) {
			GetRange( BazaarSortKeyType.Attack, out minValue, out maxValue );
		}
		
		// 閰輯?剁?/敺嚙賡蕭?剁?潛?
		public void SetDefenseRange( int minValue, int maxValue ) {
			SetRange( BazaarSortKeyType.Defense, minValue, maxValue );
		}
		public void ResetDefenseRange() {
			ResetRange( BazaarSortKeyType.Defense );
		}
		public void GetDefenseRange( out int minValue, out int maxValue ) {
			GetRange( BazaarSortKeyType.Defense, out minValue, out maxValue );
		}
		
		// 閰輯?剁?/敺嚙賡蕭?剁?潛?
		public void SetMagicRange( int minValue, int maxValue ) {
			SetRange( BazaarSortKeyType.Magic, minValue, maxValue );
		}
		public void ResetMagicRange() {
			ResetRange( BazaarSortKeyType.Magic );
		}
		public void GetMagicRange( out int minValue, out int maxValue ) {
			GetRange( BazaarSortKeyType.Magic, out minValue, out maxValue );
		}
		
		// 閰輯?函?/敺嚙賡蕭?函?潛?
		public void SetAgilityRange( int minValue, int maxValue ) {
			// Agility is stored under "speed", matching EquipmentData.Speed used when sorting.
			SetRange( BazaarSortKeyType.Agility, minValue, maxValue );
		}
		public void ResetAgilityRange() {
			ResetRange( BazaarSortKeyType.Agility );
		}
		public void GetAgilityRange( out int minValue, out int maxValue ) {
			GetRange( BazaarSortKeyType.Agility, out minValue, out maxValue );
		}
		
		// 閰輯?葫?啣漲/敺嚙賡蕭?葫?啣漲?活???
		public void SetEnhanceLevelRange( int minValue, int maxValue ) {
			// EnhanceLevel is stored under "level", matching EquipmentData.Level.
			SetRange( BazaarSortKeyType.EnhanceLevel, minValue, maxValue );
		}
		public void ResetEnhanceLevelRange() {
			ResetRange( BazaarSortKeyType.EnhanceLevel );
		}
		public void GetEnhanceLevelRange( out int minValue, out int maxValue ) {
			GetRange( BazaarSortKeyType.EnhanceLevel, out minValue, out maxValue );
		}

		// 閰輯??嚙賡蕭??????
		public void SetQuantityRange( int minValue, int maxValue ) {
			SetRange( BazaarSortKeyType.Quantity, minValue, maxValue );
		}
		public void ResetQuantityRange() {
			ResetRange( BazaarSortKeyType.Quantity );
		}
		public void GetQuantityRange( out int minValue, out int maxValue ) {
			GetRange( BazaarSortKeyType.Quantity, out minValue, out maxValue );
		}

		// 閰輯?寡圈?/敺嚙賡蕭?寡圈?潛?
		public void SetPriceRange( int minValue, int maxValue ) {
			SetRange( BazaarSortKeyType.Price, minValue, maxValue );
		}
		public void ResetPriceRange() {
			ResetRange( BazaarSortKeyType.Price );
		}
		public void GetPriceRange( out int minValue, out int maxValue ) {
			GetRange( BazaarSortKeyType.Price, out minValue, out maxValue );
		}
		
		// 閰輯??鞈此摨?/敺嚙賡蕭??鞈此摨行?潛?
		public void SetDaysLeftRange( int minValue, int maxValue ) {
			// Stored under "daysLeft"; the sort for this key compares OfferedDate.
			SetRange( BazaarSortKeyType.DaysLeft, minValue, maxValue );
		}
		public void ResetDaysLeftRange() {
			ResetRange( BazaarSortKeyType.DaysLeft );
		}
		public void GetDaysLeftRange( out int minValue, out int maxValue ) {
			GetRange( BazaarSortKeyType.DaysLeft, out minValue, out maxValue );
		}

		
		private void AddToParamaters( string filterKey, int minValue, int maxValue ) {
			// A null or empty key means the sort key has no filter mapping.
			if ( string.IsNullOrEmpty( filterKey ) )
				return;
			
			// For example, SetHPRange(int.MinValue, int.MaxValue) removes the "hp" entry, so
			// IsRangeExist(HP) becomes false.
			if ( minValue <= int.MinValue && maxValue >= int.MaxValue ) {
				DeleteFromParameters( filterKey );
				return;
			}
			
			IDictionary<string, int> parameter = new Dictionary<string, int>();
			parameter.Add( "min", minValue );
			parameter.Add( "max", maxValue );
			
			// Overwrites any earlier bounds for the key, so each stat holds at most one range.
			if ( Parameters.ContainsKey( filterKey ) ) {
				Parameters[filterKey] = parameter;
			} else {
				Parameters.Add( filterKey, parameter );
			}
		}
		private void DeleteFromParameters( string filterKey ) {
			if ( string.IsNullOrEmpty( filterKey ) )
				return;
			
			// Removing a key that is not present is a no-op.
			if ( Parameters.ContainsKey( filterKey ) )
				Parameters.Remove( filterKey );
		}
		private void GetFromParameters( string filterKey, out int minValue, out int maxValue ) {
			// These defaults are returned for unmapped keys, missing entries, and inner
			// dictionaries that lack "min" or "max".
			int min = int.MinValue;
			int max = int.MaxValue;
			
			if ( !string.IsNullOrEmpty(filterKey) && Parameters.ContainsKey(filterKey) ) {
				IDictionary<string, int> parameter = Parameters[filterKey];
				
				if ( parameter.ContainsKey( "min" ) ) {
					min = parameter["min"];
				}
				
				if ( parameter.ContainsKey( "max" ) ) {
					max = parameter["max"];
				}
			}
			
			minValue = min;
			maxValue = max;
		}
		private string GetFilterKey( BazaarSortKeyType filterKeyType ) {
			string filterKey = null;
			
			// Keys without a case here stay null, so range filtering never applies to them.
			switch( filterKeyType ) {
			case BazaarSortKeyType.Rarity:
				filterKey = "rarity";
				break;
			case BazaarSortKeyType.HP:
				filterKey = "hp";
				break;
			case BazaarSortKeyType.Attack:
				filterKey = "attack";
				break;
			case BazaarSortKeyType.Defense:
				filterKey = "defense";
				break;
			case BazaarSortKeyType.Magic:
				filterKey = "magic";
				break;
			case BazaarSortKeyType.Agility:
				filterKey = "speed";
				break;
			case BazaarSortKeyType.EnhanceLevel:
				filterKey = "level";
				break;
			case BazaarSortKeyType.Quantity:
				filterKey = "quantity";
				break;
			case BazaarSortKeyType.Price:
				filterKey = "price";
				break;
			case BazaarSortKeyType.DaysLeft:
				filterKey = "daysLeft";
				break;
			}
			
			return filterKey;
		}
	}
}
