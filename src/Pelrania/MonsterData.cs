/*
 * Holds the master data for one enemy as a Unity-serialized record: drop rates and the four drop
 * IDs, essence, skills, element lists, base battle power and experience. The stat properties read
 * and write straight through to the BasePower object instead of keeping values of their own.
 * OnEnable replaces any null power object or list with an empty one, so code such as
 * EnemyData.InitStatus can read them without null checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = System.Object;

namespace Pelrania
{
    public class MonsterData : GameData
    {
        // フィールド
        [SerializeField]
        private double                      _DropRate;
        /// <summary>
        /// This rare rate and the ordinary _DropRate above are the two chances
        /// EnemyData.GetDropRate returns, chosen by the rare flag alone.
        /// </summary>
        [SerializeField]
        private double                      _RareDropRate;
        [SerializeField]
        private Essence                     _Nature;
        [SerializeField]
        private List<String>                _Skills;
        /// <summary>
        /// Four drop IDs, one for each combination of overkill and rare, selected by
        /// EnemyData.GetDropID.
        /// </summary>
        [SerializeField]
        private string                      _RegularCommonDrop;
        [SerializeField]
        private string                      _RegularRareDrop;
        [SerializeField]
        private string                      _OverkillCommonDrop;
        [SerializeField]
        private string                      _OverkillRareDrop;
        /// <summary>
        /// The element lists may repeat an element; EnemyData counts the repeats as that element's
        /// strength.
        /// </summary>
        [SerializeField]
        private List<SkillElement>          _Resistances;
        [SerializeField]
        private List<SkillElement>          _Weaknesses;
        [SerializeField]
        private BattlePower                 _BasePower;
        [SerializeField]
        private int                         _Experience;

        // プロパティ
        public double DropRate
        {
            get { return _DropRate; }
            set { _DropRate = value; }
        }
        public double RareDropRate
        {
            get { return _RareDropRate; }
            set { _RareDropRate = value; }
        }
        public Essence Nature
        {
            get { return _Nature; }
            set { _Nature = value; }
        }
        // Natureの3D用別名
        public Essence Essence
        {
            // Both names read and write the single _Nature field, so setting either one changes
            // the other.
            get { return Nature; }
            set { Nature = value; }
        }
        public List<string> Skills
        {
            get { return _Skills; }
            set { _Skills = value; }
        }
        public string RegularCommonDrop
        {
            get { return _RegularCommonDrop; }
            set { _RegularCommonDrop = value; }
        }
        public string RegularRareDrop
        {
            get { return _RegularRareDrop; }
            set { _RegularRareDrop = value; }
        }
        public string OverkillCommonDrop
        {
            get { return _OverkillCommonDrop; }
            set { _OverkillCommonDrop = value; }
        }
        public string OverkillRareDrop
        {
            get { return _OverkillRareDrop; }
            set { _OverkillRareDrop = value; }
        }
        public List<SkillElement> Resistances
        {
            get { return _Resistances; }
            set { _Resistances = value; }
        }
        public List<SkillElement> Weaknesses
        {
            get { return _Weaknesses; }
            set { _Weaknesses = value; }
        }
        [HideInInspector]
        public BattlePower BasePower
        {
            get { return _BasePower; }
            set { _BasePower = value; }
        }
        public int HP
        {
            get
            {
                return BasePower.Hp;
            }
            set
            {
                // Setting HP also resets MaxHp to the same value, so HP = 120 leaves both at 120;
                // set MaxHP afterwards if the maximum must differ.
                BasePower.Hp = value;
                BasePower.MaxHp = value;
            }
        }
        public int MaxHP
        {
            get { return BasePower.MaxHp; }
            set { BasePower.MaxHp = value; }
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
            // Speed is stored as the Agility field of BasePower.
            get { return BasePower.Agility; }
            set { BasePower.Agility = value; }
        }
        public int Experience
        {
            get { return _Experience; }
            set { _Experience = value; }
        }
           
        // メソッド (Public)        
        public bool IsValidID() { return IsValidID(ID); }

        // 静的メソッド
        public static bool IsValidID(string id)
        {
            // An ID counts only when it is non-empty and starts with "enemy_", ignoring case;
            // EnemyData.IsValidID uses the same test.
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            if (!id.StartsWith("enemy_", StringComparison.InvariantCultureIgnoreCase))
            {
                // 一致せず
                return false;
            }
            return true;
        }

        /// <summary>
        /// 有効化時の初期化処理
        /// </summary>
        protected override void OnEnable()
        {
            // 初期化が必要な変数を初期化
            if (_BasePower == null)
            {
                // Only null members are replaced, so values loaded from serialization are kept;
                // the stat properties rely on BasePower existing.
                _BasePower = new BattlePower();
            }
            if (_Resistances == null)
            {
                _Resistances = new List<SkillElement>();
            }
            if (_Weaknesses == null)
            {
                _Weaknesses = new List<SkillElement>();
            }
            if (_Skills == null)
            {
                _Skills = new List<String>();
            }
        }

        private void OnDisable()
        {
        }
    }
}
