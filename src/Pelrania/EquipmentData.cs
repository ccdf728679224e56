/*
 * Describes a piece of equipment: a wrapped EquipmentItemData record holding the definition and
 * stats, plus per-copy state such as enhancement level, downgrade count and the fields of a market
 * offer. ParseEquipment builds an instance from a key/value dictionary in one of two key
 * vocabularies, writing most values through properties that forward into the wrapped record.
 * Static helpers classify IDs by prefix and derive display and resource names, splitting
 * synthesized IDs into rarity, skill and type parts with regular expressions. After PreDestroy the
 * wrapped record is released, so the forwarding properties can no longer be used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = System.Object;

namespace Pelrania
{
    // 武装データ
    public class EquipmentData
    {
        // 抵抗属性の最大数: one per element other than SkillElement.None
        public const int DATA_MAX_RESISTANCE = 5;

        // フィールド
        private EquipmentItemData       equipmentItemData_;
        /// <summary>
        /// Per-copy key read from "key" or "equipmentKey". Unlike EquipmentID it lives here rather
        /// than in the wrapped record, so clones do not share it.
        /// </summary>
        private string                  equipmentKey_;
        /// <summary>
        /// Enhancement level: IsStrengthenable compares it with MaxLevel, and GetDispName adds it
        /// to the name when it is above zero.
        /// </summary>
        private int                     level_;
        private int                     downgradeCount_;
        private string                  articleKey_;
        /// <summary>
        /// The offer fields from here down are filled only by the offering branch of
        /// ParseEquipment; Init resets them and Clone copies them by value.
        /// </summary>
        private float                   fee_;
        private bool                    forSale_;
        private bool                    expired_;
        private DateTime                offeredDate_;
        private int                     quantity_;
        private string                  sellerID_;
        private string                  comment_;
        /// <summary>
        /// Used only by the instance GetDispName; Clone does not copy it because the clone's
        /// constructor already made its own.
        /// </summary>
        private TextTagParser           parser_;


        // コンストラクタ
        public EquipmentData( string equipmentID = "", string equipmentKey = "" )
        {
            // The defaults give an empty ID and key, which ParseEquipment and Clone use to get a
            // blank instance.
            Init( equipmentID, equipmentKey );
        }

        public static EquipmentData ParseEquipment( IDictionary<string, object> data, bool isForOffering = false )
        {
            // Starts from an empty ID and key so that Init creates the wrapped record the setters
            // below write into.
            EquipmentData       retBox      = new EquipmentData( string.Empty, string.Empty );

            foreach( var entry in data )
            {
                // Null values are skipped and leave the defaults from Init in place.
                if( entry.Value == null ) {
                    continue;
                }

                // Offer data names the ID "itemId" and the key "equipmentKey" and adds market
                // fields; plain equipment data uses "id", "key" and "type". Within each chain only
                // the first matching comparison acts, and each dictionary entry has one key.
                if( isForOffering )
                {
                    if( entry.Key == "itemId"        ) {   retBox.EquipmentID = entry.Value.ToString(); }else
                    if( entry.Key == "equipmentKey"  ) {   retBox.EquipmentKey = entry.Value.ToString(); }else
                    if( entry.Key == "equipmentType" ) {   retBox.Type = (EquipmentItemType)Enum.Parse( typeof(EquipmentItemType), entry.Value.ToString(), true ); }else
                    if( entry.Key == "fee"           ) {   retBox.Fee = float.Parse( entry.Value.ToString() ); }else
                    if( entry.Key == "forSale"       ) {   retBox.ForSale = bool.Parse(  entry.Value.ToString() ); }else
                    if( entry.Key == "expired"       ) {   retBox.Expired = bool.Parse(  entry.Value.ToString() ); }else
                    if( entry.Key == "offeredDate"   ) {   retBox.OfferedDate = TimelineDataHelper.GetDateTimeByNetString( entry.Value.ToString() ); }else
                    if( entry.Key == "quantity"      ) {   retBox.Quantity = int.Parse( entry.Value.ToString() ); }else
                    if( entry.Key == "sellerId"      ) {   retBox.SellerID = entry.Value.ToString(); }else
                    if( entry.Key == "message"       ) {   retBox.Comment = entry.Value.ToString(); }
                } else
                {
                    // 装備
                    if( entry.Key == "id"               ) {   retBox.EquipmentID = entry.Value.ToString();; }else
                    if( entry.Key == "key"              ) {   retBox.EquipmentKey = entry.Value.ToString();; }else
                    if( entry.Key == "type"             ) {   retBox.Type = (EquipmentItemType)Enum.Parse( typeof(EquipmentItemType), entry.Value.ToString(), true );; }
                }

                // These keys are read in both modes. A value that does not parse throws out of the
                // method, so no partial result is returned. "hp" also sets MaxHp to the same
                // value, and "speed" and "speedIncrement" fill Agility in BasePower and
                // GrowthPower.
                if( entry.Key == "level"            ) {   retBox.Level = int.Parse(entry.Value.ToString());; }else
                if( entry.Key == "resourceName"     ) {   retBox.ResourceName = entry.Value.ToString();; }else
                if( entry.Key == "element"          ) {   retBox.Essence = (Essence)Enum.Parse( typeof(Essence), entry.Value.ToString(), true );; }else
                if( entry.Key == "rarity"           ) {   retBox.Rarity = int.Parse(entry.Value.ToString());; }else
                if( entry.Key == "downgradeCount"   ) {   retBox.DowngradeCount = int.Parse(entry.Value.ToString());; }else
                if( entry.Key == "maxLevel"         ) {   retBox.MaxLevel = int.Parse(entry.Value.ToString());; }else
                if( entry.Key == "twoHanded"        ) {   retBox.TwoHanded = bool.Parse(entry.Value.ToString());; }else
                if( entry.Key == "price"            ) {   retBox.Price = int.Parse(entry.Value.ToString());; }else
                if( entry.Key == "hp"               ) {   retBox.BasePower.Hp = int.Parse(entry.Value.ToString()); retBox.BasePower.MaxHp = retBox.BasePower.Hp; }else
                if( entry.Key == "attack"           ) {   retBox.BasePower.Attack = int.Parse(entry.Value.ToString());; }else
                if( entry.Key == "defense"          ) {   retBox.BasePower.Defense = int.Parse(entry.Value.ToString());; }else
                if( entry.Key == "magic"            ) {   retBox.BasePower.Magic = int.Parse(entry.Value.ToString());; }else
                if( entry.Key == "speed"            ) {   retBox.BasePower.Agility = int.Parse(entry.Value.ToString());; }else
                if( entry.Key == "hpIncrement"      ) {   retBox.GrowthPower.Hp = int.Parse(entry.Value.ToString());; }else
                if( entry.Key == "attackIncrement"  ) {   retBox.GrowthPower.Attack = int.Parse(entry.Value.ToString());; }else
                if( entry.Key == "defenseIncrement" ) {   retBox.GrowthPower.Defense = int.Parse(entry.Value.ToString());; }else
                if( entry.Key == "magicIncrement"   ) {   retBox.GrowthPower.Magic = int.Parse(entry.Value.ToString());; }else
                if( entry.Key == "speedIncrement"   ) {   retBox.GrowthPower.Agility = int.Parse(entry.Value.ToString());; }else
                if( entry.Key == "levelReqs"        ) 
                {
                  // The value must be a Dictionary<string, object> mapping job names, matched
                  // ignoring case, to level numbers. Two names that parse to the same job make Add
                  // throw.
                  Dictionary<string, object>    tempJsonData    =   (Dictionary<string, object>)entry.Value;

                  foreach ( KeyValuePair<string, object> JsonRow in tempJsonData)
                  {
                    retBox.LevelReqs.Add((PlayerJob)Enum.Parse(typeof(PlayerJob), JsonRow.Key, true), int.Parse(JsonRow.Value.ToString()));
                  }
              
                }else
                if( entry.Key == "skills"           ) 
                {
                  // The foreach casts every element to string, so a non-string element throws.
                  IList         tempJson   =   (IList)entry.Value;
                  foreach ( string JsonRow in tempJson )
                  {
                    retBox.Skills.Add(JsonRow);
                  }
                }else
                if( entry.Key == "resistances"      ) 
                {
                  // Names are parsed ignoring case and appended, so repeats are kept and entries
                  // already in the list stay.
                  List<System.Object>       tempJsonList    =   (List<System.Object>)entry.Value;

                  foreach ( System.Object JsonRow in tempJsonList )
                  {
                    retBox.Resistances.Add((SkillElement)Enum.Parse(typeof(SkillElement), JsonRow.ToString(), true));
                  }
                }else
                if( entry.Key == "recipe"           ) 
                {
                    // Each recipe element is stored as its ToString text; LevelUpRecipe below is
                    // filled the same way.
                    List<System.Object>     tempJson   =   (List<System.Object>)entry.Value;
                    foreach ( System.Object JsonRow in tempJson )
                    {
                        retBox.Recipe.Add(JsonRow.ToString());
                    }
                }else
                if( entry.Key == "levelUpRecipe"    ) 
                {
                    List<System.Object>     tempJson   =   (List<System.Object>)entry.Value;
                    foreach ( System.Object JsonRow in tempJson )
                    {
                        retBox.LevelUpRecipe.Add(JsonRow.ToString());
                    }
                }
            }

            // Runs after the loop, so for consumable or ingredient IDs the master-data Rarity
            // overrides any parsed "rarity".
            if( isForOffering ) {
                retBox.CompleteProperty();
            }

            return retBox;
        }

        // 廃棄
        public void PreDestroy()
        {
            // Releases the references held by this instance; the wrapped record itself is not
            // destroyed here, and clones sharing it keep using it.
            Term();
        }

        // プロパティ
        public EquipmentItemData EquipmentItemData { get { return equipmentItemData_; } set { equipmentItemData_ = value; } }
        public string EquipmentKey { get { return equipmentKey_; } set { equipmentKey_ = value; } }
        public int Level { get { return level_; } set { level_ = value; } }
        public int DowngradeCount { get { return downgradeCount_; } set { downgradeCount_ = value; } }
        public string ArticleKey { get { return articleKey_; } set { articleKey_ = value; } }
        public float Fee { get { return fee_; } set { fee_ = value; } }
        public bool ForSale { get { return forSale_; } set { forSale_ = value; } }
        public bool Expired { get { return expired_; } set { expired_ = value; } }
        public DateTime OfferedDate { get { return offeredDate_; } set { offeredDate_ = value; } }
        public int Quantity { get { return quantity_; } set { quantity_ = value; } }
        public string SellerID { get { return sellerID_; } set { sellerID_ = value; } }
        public string Comment { get { return comment_; } set { comment_ = value; } }

        /// <summary>
        /// These properties forward to the wrapped record, so they throw after PreDestroy, and
        /// their changes are seen by every clone sharing that record.
        /// </summary>
        public string EquipmentID { get { return equipmentItemData_.ID; } set { equipmentItemData_.ID = value; } }
        public string ResourceName { get { return equipmentItemData_.ResourceName; } set { equipmentItemData_.ResourceName = value; } }
        public Essence Essence { get { return equipmentItemData_.Essence; } set { equipmentItemData_.Essence = value; } }
        public Essence Element { get { return equipmentItemData_.Element; } set { equipmentItemData_.Element = value; } }
        public EquipmentItemType Type { get { return equipmentItemData_.Type; } set { equipmentItemData_.Type = value; } }
        public int Rarity { get { return equipmentItemData_.Rarity; } set { equipmentItemData_.Rarity = value; } }
        public int MaxLevel { get { return equipmentItemData_.MaxLevel; } set { equipmentItemData_.MaxLevel = value; } }
        public bool TwoHanded { get { return equipmentItemData_.TwoHanded; } set { equipmentItemData_.TwoHanded = value; } }
        public int Price { get { return equipmentItemData_.Price; } set { equipmentItemData_.Price = value; } }
        public BattlePower BasePower { get { return equipmentItemData_.BasePower; } set { equipmentItemData_.BasePower = value; } }
        public int HP { get { return equipmentItemData_.HP; } set { equipmentItemData_.HP = value; } }
        public int Attack { get { return equipmentItemData_.Attack; } set { equipmentItemData_.Attack = value; } }
        public int Defense { get { return equipmentItemData_.Defense; } set { equipmentItemData_.Defense = value; } }
        public int Magic { get { return equipmentItemData_.Magic; } set { equipmentItemData_.Magic = value; } }
        public int Speed { get { return equipmentItemData_.Speed; } set { equipmentItemData_.Speed = value; } }
        public BattlePower GrowthPower { get { return equipmentItemData_.GrowthPower; } set { equipmentItemData_.GrowthPower = value; } }
        public int HPIncrement { get { return equipmentItemData_.HPIncrement; } set { equipmentItemData_.HPIncrement = value; } }
        public int AttackIncrement { get { return equipmentItemData_.AttackIncrement; } set { equipmentItemData_.AttackIncrement = value; } }
        public int DefenseIncrement { get { return equipmentItemData_.DefenseIncrement; } set { equipmentItemData_.DefenseIncrement = value; } }
        public int MagicIncrement { get { return equipmentItemData_.MagicIncrement; } set { equipmentItemData_.MagicIncrement = value; } }
        public int SpeedIncrement { get { return equipmentItemData_.SpeedIncrement; } set { equipmentItemData_.SpeedIncrement = value; } }
        /// <summary>
        /// LevelReqs, Skills, Resistances and the recipe lists are the record's own collections.
        /// ParseEquipment appends to them in place, so they must exist in the record before
        /// parsing.
        /// </summary>
        public Dictionary<PlayerJob, int> LevelReqs { get { return equipmentItemData_.LevelReqs; } set { equipmentItemData_.LevelReqs = value; } }
        public List<string> Skills { get { return equipmentItemData_.Skills; } set { equipmentItemData_.Skills = value; } }
        public List<SkillElement> Resistances { get { return equipmentItemData_.Resistances; } set { equipmentItemData_.Resistances = value; } }
        public List<string> Recipe { get { return equipmentItemData_.Recipe; } set { equipmentItemData_.Recipe = value; } }
        public List<string> LevelUpRecipe { get { return equipmentItemData_.LevelUpRecipe; } set { equipmentItemData_.LevelUpRecipe = value; } }
   

        // メソッド
        private void Init( string equipmentID, string equipmentKey )
        {
            // Each instance gets its own fresh record from Unity's
            // ScriptableObject.CreateInstance; Clone later swaps it for the source's record.
            equipmentItemData_ = ScriptableObject.CreateInstance<EquipmentItemData>();
            solritor.Debug.Assert( equipmentItemData_ != null );

            equipmentItemData_.ID = equipmentID;
            // ResourceName starts equal to the ID until a "resourceName" entry overrides it.
            equipmentItemData_.ResourceName = equipmentID;
            equipmentKey_ = equipmentKey;

            // Resets the per-copy and offer fields; offeredDate_ becomes DateTime's default value.
            level_ = 0;
            articleKey_ = null;
            fee_ = 0.0f;
            forSale_ = false;
            expired_ = false;
            offeredDate_ = new DateTime();
            quantity_ = 0;
            sellerID_ = null;
            comment_ = null;

            parser_ = new TextTagParser();
        }

        private void Term()
        {
            // Only these three references are cleared; the other fields keep their values.
            equipmentItemData_ = null;
            equipmentKey_ = null;
            parser_ = null;
        }

        // クローン
        public EquipmentData Clone()
        {
            // The constructor builds a record that is replaced just below.
            EquipmentData    retBox = new EquipmentData( string.Empty, string.Empty );
            solritor.Debug.Assert( !( retBox == null ) );

            // The wrapped record is shared, not duplicated, so stat or ID changes made through the
            // clone also change the original. The value fields below are independent copies.
            retBox.equipmentItemData_ = equipmentItemData_;
            retBox.equipmentKey_ = equipmentKey_;
            retBox.level_ = level_;
            retBox.downgradeCount_ = downgradeCount_;
            retBox.articleKey_ = articleKey_;
            retBox.fee_ = fee_;
            retBox.forSale_ = forSale_;
            retBox.expired_ = expired_;
            retBox.offeredDate_ = offeredDate_;
            retBox.quantity_ = quantity_;
            retBox.sellerID_ = sellerID_;
            retBox.comment_ = comment_;

            return retBox;
        }

        // 武装IDの判定
        public bool IsValidID() { return IsValidID( EquipmentID ); }
        /// <summary>
        /// Each instance check passes the record's ID to the static version of the same name.
        /// </summary>
        public bool IsWeapon() { return IsWeapon( EquipmentID ); }
        public bool IsShield() { return IsShield( EquipmentID ); }
        public bool IsArmor() { return IsArmor( EquipmentID ); }
        public bool IsValidIDAsItem() { return IsValidIDAsItem( EquipmentID ); }

        // 表示名を取得
        public string GetDispName()
        {
            string   retText = GetDispName( EquipmentID );

            // 強化レベルつきなら
            if( Level > 0 )
            {
                // For an enhanced item, the static base name and the level fill the first two
                // slots of the enhanced-name template; for example, Level 3 puts "3" in slot two.
                parser_.SetPresetText( TextTagParser.PresetText.One, retText );
                parser_.SetPresetText( TextTagParser.PresetText.Two, Level.ToString() );
                retText = parser_.ParseText( TextMng.GetTextObj( "MES_Shop_Item_EnhancedEquip" ).GetDispText( 0 ) );
            }

            return retText;
        }

        // 規定リソース名を取得
        public string GetStandardResourceName()
        {
            return GetStandardResourceName( EquipmentID );
        }

        // メソッド
        public bool IsStrengthenable()
        {
            // True while below the cap: Level 4 with MaxLevel 5 allows one more step, and Level 5
            // does not.
            return Level < MaxLevel;
        }

        public bool IsDowngradable()
        {
            // Rarity 1 or lower cannot be downgraded; Rarity 2 can.
            return Rarity > 1;
        }

        public int GetLevelReq( PlayerJob job )
        {
            // Returns 0 when the table is null or the job has no entry, so such jobs have no level
            // requirement.
            if( LevelReqs != null && LevelReqs.ContainsKey( job ) ) {
                return LevelReqs[job];
            }
            return 0;
        }

        // 武装プロパティを補完
        public void CompleteProperty()
        {
            // コンシューマブルアイテム
            if( ConsumableItemData.IsValidID( EquipmentID ) )
            {
                // Only Rarity is taken from the master data; IDs of other kinds keep the Rarity
                // they already have.
                ConsumableItemData    data = DataLoader.GetData<ConsumableItemData>( EquipmentID );
                Rarity = data.Rarity;
            }
            else
            // 素材アイテム
            if( IngredientItemData.IsValidID( EquipmentID ) )
            {
                IngredientItemData     data = DataLoader.GetData<IngredientItemData>( EquipmentID );
                Rarity = data.Rarity;
            }
        }

        // 静的メソッド
        public static bool IsValidID( string id )
        {
            if( string.IsNullOrEmpty( id ) )
            {
                return false;
            }

            // An ID counts as equipment when it has any of the three prefixes checked below.
            return
                IsWeapon( id ) ||
                IsShield( id ) ||
                IsArmor( id );
        }

        public static bool IsWeapon( string id )
        {
            if( string.IsNullOrEmpty( id ) )
            {
                return false;
            }

            // The prefix test ignores case, so "Weapon_..." also counts; the name regexes further
            // down are case-sensitive.
            if( !id.StartsWith( "weapon_", StringComparison.InvariantCultureIgnoreCase ) )
            {
                // 一致せず
                return false;
            }
            return true;
        }

        public static bool IsShield( string id )
        {
            if( string.IsNullOrEmpty( id ) )
            {
                return false;
            }

            if( !id.StartsWith( "shield_", StringComparison.InvariantCultureIgnoreCase ) )
            {
                // 一致せず
                return false;
            }
            return true;
        }

        public static bool IsArmor( string id )
        {
            if( string.IsNullOrEmpty( id ) )
            {
                return false;
            }

            if( !id.StartsWith( "armor_", StringComparison.InvariantCultureIgnoreCase ) )
            {
                // 一致せず
                return false;
            }
            return true;
        }

        // 武装アイテムかの判定
        public static bool IsValidIDAsItem( string id )
        {
            if( string.IsNullOrEmpty( id ) )
            {
                return false;
            }

            if( IsValidID( id ) ) {
                return true;
            }
            if( ConsumableItemData.IsValidID( id ) ) {
                return true;
            }
            // Every ingredient except the exact ID "ingredient_Gold" counts; this comparison is
            // case-sensitive, unlike the prefix tests.
            if( IngredientItemData.IsValidID( id ) && id != "ingredient_Gold" ) {
                return true;
            }
            return false;
        }

        // 表示名を取得
        public static string GetDispName( string id, bool plural = false )
        {
            // Builds the name for any item ID. Synthesized equipment gets three looked-up parts,
            // fixed equipment and other items use a single text key, and anything unrecognized
            // gets the generic no-equipment text.
            StringBuilder   builder = new StringBuilder();
            TextTagParser   parser = new TextTagParser();

            builder.Length = 0;
            if( !string.IsNullOrEmpty( id ) )
            {
              if( IsValidID( id ) )
              {
                    Regex       regex;
                    // The lazy groups split at the first two underscores after the prefix and give
                    // the rest to type: "weapon_3_fire_long_sword" yields rarity "3", skill "fire"
                    // and type "long_sword". IDs with fewer than three underscores, or with a
                    // prefix in another case, do not match and take the fixed-equipment path.
                    regex = new Regex( "^(weapon|shield|armor)_(?<rarity>.*?)_(?<skill>.*?)_(?<type>.*?)$" );

                    Match       match = regex.Match( id );                   
                    if (match.Success)
                    {
                        string  rarity = string.Empty;
                        string  skill = string.Empty;
                        string  type = string.Empty;

                        if( (match.Groups["rarity"] != null) ) {
                            string   rarityStr = match.Groups["rarity"].Value;
                            rarity = TextMng.GetTextObj( "MES_Fusion_Rarity_" + rarityStr ).GetDispText( 0 );
                        }
                        if( (match.Groups["skill"] != null) ) {
                            string   skillStr = match.Groups["skill"].Value;
                            skill = TextMng.GetTextObj( "MES_Fusion_Skill_" + skillStr ).GetDispText( 0 );
                        }
                        if( (match.Groups["type"] != null) ) {
                            string   typeStr = match.Groups["type"].Value;
                            type = TextMng.GetTextObj( "MES_Fusion_Type_" + typeStr ).GetDispText( 0 );
                        }

                        parser.SetPresetText( TextTagParser.PresetText.One, rarity );
                        parser.SetPresetText( TextTagParser.PresetText.Two, skill );
                        parser.SetPresetText( TextTagParser.PresetText.Three, type );
                        // When the looked-up skill text is null or empty, the template without a
                        // skill slot is used instead.
                        if( !string.IsNullOrEmpty( skill ) ) {
                            builder.Append( parser.ParseText( TextMng.GetTextObj( "MES_Shop_Item_SynthesizedEquip" ).GetDispText( 0 ) ) );
                        } else {
                            builder.Append( parser.ParseText( TextMng.GetTextObj( "MES_Shop_Item_SynthesizedEquip_NoSkill" ).GetDispText( 0 ) ) );
                        }
                    }
                    else
                    {
                        // 固定武装
                        builder.Append(
                            TextMng.GetTextObj( "MES_Equip_" + id ).GetDispText( 0 )
                        );
                    }
                }
                else
                // コンシューマブルアイテム
                if( ConsumableItemData.IsValidID( id ) ) {
                    // Consumables and ingredients use "MES_" plus the raw ID.
                    builder.Append( TextMng.GetTextObj( "MES_" + id ).GetDispText( 0 ) );
                }
                else
                // 素材アイテム
                if( IngredientItemData.IsValidID( id ) ) {
                    builder.Append( TextMng.GetTextObj( "MES_" + id ).GetDispText( 0 ) );
                }
                else
                {
                    // システム側で定義されていない武装
                    builder.Append(
                        TextMng.GetTextObj( "MES_Equip_None" ).GetDispText( 0 )
                    );
                }
            }
            else
            {
                    // システム側で定義されていない武装
                    builder.Append(
                        TextMng.GetTextObj( "MES_Equip_None" ).GetDispText( 0 )
                    );
            }

            return builder.ToString();
        }

        // 規定リソース名を取得
        public static string GetStandardResourceName( string id )
        {
            // Maps an ID to the resource name to load. Synthesized equipment drops the skill part,
            // other known items use the ID as is, and anything else gives an empty string.
            StringBuilder               builder = new StringBuilder();
            System.Text.RegularExpressions.Regex       regex;

            builder.Length = 0;

            if( !string.IsNullOrEmpty( id ) ) {
                if( IsValidID( id ) ) 
                {
                    // For "weapon_3_fire_sword" this yields "weapon_3__sword": category, one
                    // underscore, rarity, two underscores, then type.
                    regex = new Regex( "^(?<category>weapon|shield|armor?)_(?<rarity>.*?)_(?<skill>.*?)_(?<type>.*?)$" );
                    Match       match = regex.Match( id );
                    if (match.Success)
                    {
                        if( (match.Groups["category"] != null) ) {
                            builder.Append( match.Groups["category"].Value );
                        }
                        builder.Append( "_" );
                        if( (match.Groups["rarity"] != null) ) {
                            builder.Append( match.Groups["rarity"].Value );
                        }
                        builder.Append( "__" );
                        if( (match.Groups["type"] != null) ) {
                            builder.Append( match.Groups["type"].Value );
                        }
                    } else {
                        // IDs that fail the pattern, such as ones with fewer underscores, are used
                        // unchanged.
                        builder.Append( id );
                    }
                } 
                else
                if( ConsumableItemData.IsValidID( id ) ) {
                    builder.Append( id );
                }
                else
                if( IngredientItemData.IsValidID( id ) ) {
                    builder.Append( id );
                }
            }

            // Empty for null, empty or unrecognized IDs.
            return builder.ToString();
        }
    }
}
