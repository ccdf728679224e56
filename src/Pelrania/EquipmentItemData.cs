/*
 * Holds one equipment item's master data and classifies items by their EquipmentItemType. Stat
 * properties such as Attack and AttackIncrement read and write straight through the BasePower and
 * GrowthPower objects. Static helpers fetch items or IDs from DataLoader, either to group them
 * into Weapon and Protector lists or to test one ID's type. OnEnable fills in any null power
 * object or collection, so the wrappers and GetLevelReq can dereference them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Pelrania
{
	//===============================================
	// アイテムデータ
	//===============================================
	public class EquipmentItemData : GameData {
		[SerializeField] private BattlePower _BasePower;
		[SerializeField] private BattlePower _GrowthPower;		// BasePowerへの加算分

		[SerializeField] private Essence _Essence;

		[SerializeField] private int _Rarity;		// レアリティ (★の個数)
		[SerializeField] private int _MaxLevel;

		[SerializeField] private bool _TwoHanded;
		[SerializeField] private int _Price;

		[SerializeField] private string _ResourceName;
		
		[SerializeField] private Dictionary<PlayerJob, int> _LevelReqs;				// 装備に必要な経験レベル
		[SerializeField] private List<string> _Skills;
		[SerializeField] private List<string> _Recipe;
		[SerializeField] private List<string> _LevelUpRecipe;

		[SerializeField] private List<SkillElement> _Resistances;

		[SerializeField] private EquipmentItemType _Type;
		
		[HideInInspector]
		public BattlePower BasePower { get { return _BasePower;}  set { _BasePower=value;} }
		public int HP { 
			get { return BasePower.Hp; }
			// Setting HP here writes both Hp and MaxHp, so the two stay equal; HPIncrement does
			// the same on GrowthPower.
			set { BasePower.Hp=value; BasePower.MaxHp=value; }
		}
		public int Attack
		{
			get { return BasePower.Attack; }
			set { BasePower.Attack = value; }
		}
		public int Defense
		{
			get { return BasePower.Defense; }
			set { BasePower.Defense = value; }
		}
		public int Magic
		{
			get { return BasePower.Magic; }
			set { BasePower.Magic = value; }
		}
		public int Speed
		{
			// Speed is stored as Agility in BattlePower, and SpeedIncrement maps the same way.
			get { return BasePower.Agility; }
			set { BasePower.Agility = value; }
		}
		
		[HideInInspector]
		public BattlePower GrowthPower { get { return _GrowthPower;}  set { _GrowthPower=value;} }
		public int HPIncrement { 
			get { return GrowthPower.Hp; }
			set { GrowthPower.Hp=value; GrowthPower.MaxHp=value; }
		}
		public int AttackIncrement
		{
			get { return GrowthPower.Attack; }
			set { GrowthPower.Attack = value; }
		}
		public int DefenseIncrement
		{
			get { return GrowthPower.Defense; }
			set { GrowthPower.Defense = value; }
		}
		public int MagicIncrement
		{
			get { return GrowthPower.Magic; }
			set { GrowthPower.Magic = value; }
		}
		public int SpeedIncrement
		{
			get { return GrowthPower.Agility; }
			set { GrowthPower.Agility = value; }
		}

		public Essence Essence { get { return _Essence;}  set { _Essence=value;} }
		/// <summary>
		/// Element is a second name for Essence; both read and write the same _Essence field.
		/// </summary>
		public Essence Element { get { return Essence; }  set { Essence = value; } }
		
		public int Rarity { get { return _Rarity;}  set { _Rarity=value;} }
		public int MaxLevel { get { return _MaxLevel;}  set { _MaxLevel=value;} }

		public bool TwoHanded { get { return _TwoHanded;}  set { _TwoHanded=value;} }
		public int Price { get { return _Price; } set { _Price = value; } }

		public string ResourceName { 
			// A null or empty resource name falls back to the ID. For example, an item whose
			// _ResourceName was never set returns its own ID.
			get { return (string.IsNullOrEmpty ( _ResourceName ) ? ID : _ResourceName ) ; }
			set { _ResourceName = value; } 
		}

		public Dictionary<PlayerJob, int> LevelReqs { get { return _LevelReqs; } set { _LevelReqs = value; } }
		public List<string> Skills { get { return _Skills; } set { _Skills = value; } }
		public List<string> Recipe { get { return _Recipe; } set { _Recipe = value; } }
		public List<string> LevelUpRecipe { get { return _LevelUpRecipe; } set { _LevelUpRecipe = value; } }
		public List<SkillElement> Resistances { get { return _Resistances; } set { _Resistances = value; } }

		public EquipmentItemType Type { get { return _Type; } set { _Type = value; } }

		public static string GetCategoryName()
		{
			return "Equipment";
		}

		public static Dictionary<string, List<string>> GetCategorizedData()
		{
			var dict = new Dictionary<string, List<string>>();
			var list = DataLoader.GetDataAll<EquipmentItemData> ();

			// Entries with a null or empty ID are left out. Armor and shield items share the
			// Protector list, and a type in none of the three groups appears in neither list.
			dict.Add("Weapon", list.Where(x => !string.IsNullOrEmpty(x.ID) && x.Type.IsWeapon()).Select(x => x.ID).ToList());
			dict.Add("Protector", list.Where(x => !string.IsNullOrEmpty(x.ID) && (x.Type.IsArmor() || x.Type.IsShield())).Select(x => x.ID).ToList());

			return dict;
		}

		public static List<EquipmentItemType> GetArmorTypeList()
		{
			// Enum.GetValues orders values by their underlying number, so this list follows that
			// order rather than the order of the switch cases.
			return Enum.GetValues(typeof(EquipmentItemType)).Cast<EquipmentItemType>().Where(x => x.IsArmor()).ToList();
		}

		public static List<EquipmentItemType> GetWeaponTypeList()
		{
			return Enum.GetValues(typeof(EquipmentItemType)).Cast<EquipmentItemType>().Where(x => x.IsWeapon()).ToList();
		}

		public static List<EquipmentItemType> GetShieldTypeList()
		{
			return Enum.GetValues(typeof(EquipmentItemType)).Cast<EquipmentItemType>().Where(x => x.IsShield()).ToList();
		}

		public static bool IsValidID(string id)
		{
			return DataLoader.GetIDList<EquipmentItemData>().Contains(id);
		}

		public static bool IsArmor(string id)
		{
			// Looks the item up by ID and classifies its Type. IsValidID is the check for whether
			// DataLoader lists that ID at all.
			return DataLoader.GetData<EquipmentItemData>(id).Type.IsArmor();
		}

		public static bool IsWeapon(string id)
		{
			return DataLoader.GetData<EquipmentItemData>(id).Type.IsWeapon();
		}

		public static bool IsShield(string id)
		{
			return DataLoader.GetData<EquipmentItemData>(id).Type.IsShield();
		}

		public int GetLevelReq(PlayerJob job)
		{
			// A job with no entry gets 0. With one entry mapping some job to 5, that job gives 5
			// and every other job gives 0.
			return (_LevelReqs.ContainsKey(job) ? _LevelReqs[job] : 0);
		}

		public bool IsArmor()
		{
			return Type.IsArmor();
		}

		public bool IsWeapon()
		{
			return Type.IsWeapon();
		}

		public bool IsShield()
		{
			return Type.IsShield();
		}

		protected override void OnEnable()
		{
			// The base class runs first. Then each reference field still null, as on a freshly
			// created asset, gets an empty object, so later calls to the wrappers and GetLevelReq
			// find an object instead of null.
			base.OnEnable();
			if ( _BasePower == null ) _BasePower = new BattlePower ();
			if ( _GrowthPower == null ) _GrowthPower = new BattlePower ();
			if (_Skills == null) _Skills = new List<string>();
			if (_Resistances == null) _Resistances = new List<SkillElement>();
			if (_Recipe == null) _Recipe = new List<string>();
			if (_LevelUpRecipe == null) _LevelUpRecipe = new List<string>();
			if (_LevelReqs == null) _LevelReqs = new Dictionary<PlayerJob, int>();
		}
	}
}
