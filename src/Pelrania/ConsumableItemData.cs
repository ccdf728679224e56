/*
 * Holds the serialized definition of one consumable item (price, rarity, recipe and use target)
 * and turns its ID into a battle status. Static helpers work on bare ID strings. IsValidID checks
 * the "consumable_" prefix, and GetDispName builds a text key for TextMng. GetCategorizedData
 * groups every ConsumableItemData ID from DataLoader under the "Consumable" category.
 * CreateStatusInfo reads the instance's ID and returns a configured StatusInfo, or null for IDs it
 * does not list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Pelrania
{	
	/// <summary>
	/// 消費アイテムデータクラス
	/// </summary>
	public class ConsumableItemData : GameData
	{
		//-------------------------------------------
		//変数
		//-------------------------------------------
		[SerializeField]
		private int _Price = 0;				// 値段
		[SerializeField]
		private int _Rarity = 0;			// 希少度
		/// <summary>
		/// Initialized to null, so readers of Recipe should allow for a null list.
		/// </summary>
		[SerializeField]
		private List<string> _Recipe = null;	// 調合レシピ
		/// <summary>
		/// Starts at the SkillTarget member whose value is 0.
		/// </summary>
		[SerializeField]
		private SkillTarget _Target = 0;		// 使用対象

		//-------------------------------------------
		// プロパティ
		//-------------------------------------------

		/// <summary>
		/// バリューを取得・設定
		/// </summary>
		public int Price
		{
			get { return _Price; }
			set { _Price = value; }
		}

		/// <summary>
		/// レアリティを取得・設定
		/// </summary>
		public int Rarity
		{
			get { return _Rarity; }
			set { _Rarity = value; }
		}
		
		/// <summary>
		/// 調合レシピを取得・設定
		/// </summary>
		public List<string> Recipe
		{
			get { return _Recipe; }
			set { _Recipe = value; }
		}

		/// <summary>
		/// 対象者を取得・設定
		/// </summary>
		public SkillTarget Target
		{
			get { return _Target; }
			set { _Target = value; }
		}

		//-------------------------------------------
		// メソッド
		//-------------------------------------------

		/// <summary>
		/// カテゴリ名を取得
		/// </summary>
		public static string GetCategoryName()
		{
			return "Consumable";
		}

		/// <summary>
		/// カテゴライズデータを取得する
		/// </summary>
		public static Dictionary<string, List<string>> GetCategorizedData()
		{
			// Returns a one-entry map whose key is "Consumable" and whose value is every
			// ConsumableItemData ID that DataLoader lists.
			var categorizedData = new Dictionary<string, List<string>>();
			categorizedData.Add(GetCategoryName(), DataLoader.GetIDList<ConsumableItemData>());
			return categorizedData;
		}
		
		/// <summary>
		/// 指定したIDが当クラスのIDであるか判定する
		/// </summary>
		/// <returns>The ID.</returns>
		/// <param name="id">判定するID.</param>
		public static bool IsValidID( string id )
		{
			// Null or empty IDs are rejected before StartsWith, which would throw on null.
			if (string.IsNullOrEmpty(id) == true)
			{
				return false;
			}
			// This is an ordinal, case-sensitive prefix test: "consumable_HolyWater" passes, while
			// "Consumable_HolyWater" and "key_X" fail.
			return id.StartsWith("consumable_", StringComparison.Ordinal);
		}

		/// <summary>
		/// 指定したIDののテキストを表示用に取得する
		/// </summary>
		/// <returns>表示するテキスト。</returns>
		/// <param name="id">テキストを取得するデータID。</param>
		/// <param name="plural">複数形にするか。</param>
		public static string GetDispName(string id, bool plural = false)
		{
			// The text key is "MES_" + id, with "_Plural" appended when plural is true. For
			// example, "consumable_HolyWater" with plural looks up
			// "MES_consumable_HolyWater_Plural" and returns GetDispText(0) of that text object.
			return TextMng.GetTextObj("MES_" + id + (plural ? "_Plural" : string.Empty)).GetDispText(0);
		}

		public StatusInfo CreateStatusInfo()
		{
			// Every result starts as ParamUp, with a duration of int.MaxValue turns and
			// RestTurnNum equal to it. The cases below only change the effect and add parameters.
			StatusInfo result = new StatusInfo();
			result.DurationTurnNum = int.MaxValue;
			result.RestTurnNum = result.DurationTurnNum;
			result.Effect = StatusEffect.ParamUp;

			// Dispatches on the data's ID. Potions and protection talismans keep ParamUp and add a
			// Stat and a Value; for example, "consumable_GreaterStrengthPotion" gives Attack with
			// Value 25. Waters switch to Regen (Value only), Reraise (no parameters) or Essence.
			// Element talismans switch to ResistUp with only an Element.
			switch(ID)
			{
			case "consumable_StaminaPotion":
				result.Params.Add( SkillParameter.Stat, Parameter.Hp );
				result.Params.Add( SkillParameter.Value, 15 );
				break;
			case "consumable_GreaterStaminaPotion":
				result.Params.Add( SkillParameter.Stat, Parameter.Hp );
				result.Params.Add( SkillParameter.Value, 35 );
				break;
			case "consumable_StrengthPotion":
				result.Params.Add( SkillParameter.Stat, Parameter.Attack );
				result.Params.Add( SkillParameter.Value, 10 );
				break;
			case "consumable_GreaterStrengthPotion":
				result.Params.Add( SkillParameter.Stat, Parameter.Attack );
				result.Params.Add( SkillParameter.Value, 25 );
				break;
			case "consumable_ProtectionTalisman":
				result.Params.Add( SkillParameter.Stat, Parameter.Defense );
				result.Params.Add( SkillParameter.Value, 10 );
				break;
			case "consumable_GreaterProtectionTalisman":
				result.Params.Add( SkillParameter.Stat, Parameter.Defense );
				result.Params.Add( SkillParameter.Value, 25 );
				break;
			case "consumable_SpiritPotion":
				result.Params.Add( SkillParameter.Stat, Parameter.Magic );
				result.Params.Add( SkillParameter.Value, 10 );
				break;
			case "consumable_GreaterSpiritPotion":
				result.Params.Add( SkillParameter.Stat, Parameter.Magic );
				result.Params.Add( SkillParameter.Value, 25 );
				break;
			case "consumable_DexterityPotion":
				result.Params.Add( SkillParameter.Stat, Parameter.Speed );
				result.Params.Add( SkillParameter.Value, 10 );
				break;
			case "consumable_GreaterDexterityPotion":
				result.Params.Add( SkillParameter.Stat, Parameter.Speed );
				result.Params.Add( SkillParameter.Value, 25 );
				break;
			case "consumable_HealingWater":
				result.Effect = StatusEffect.Regen;
				result.Params.Add( SkillParameter.Value, 5 );
				break;
			case "consumable_GreaterHealingWater":
				result.Effect = StatusEffect.Regen;
				result.Params.Add( SkillParameter.Value, 8 );
				break;
			case "consumable_WaterOfLife":
				result.Effect = StatusEffect.Reraise;
				break;
			case "consumable_HolyWater":
				result.Effect = StatusEffect.Essence;
				result.Params.Add( SkillParameter.Essence, Essence.Light );
				break;
			case "consumable_TaintedWater":
				result.Effect = StatusEffect.Essence;
				result.Params.Add( SkillParameter.Essence, Essence.Dark );
				break;
			case "consumable_NeutralWater":
				result.Effect = StatusEffect.Essence;
				result.Params.Add( SkillParameter.Essence, Essence.None );
				break;
			case "consumable_FireTalisman":
				result.Effect = StatusEffect.ResistUp;
				result.Params.Add( SkillParameter.Element, SkillElement.Fire );
				break;
			case "consumable_IceTalisman":
				result.Effect = StatusEffect.ResistUp;
				result.Params.Add( SkillParameter.Element, SkillElement.Ice );
				break;
			// The thunder talisman maps to SkillElement.Lightning.
			case "consumable_ThunderTalisman":
				result.Effect = StatusEffect.ResistUp;
				result.Params.Add( SkillParameter.Element, SkillElement.Lightning );
				break;
			case "consumable_PoisonTalisman":
				result.Effect = StatusEffect.ResistUp;
				result.Params.Add( SkillParameter.Element, SkillElement.Poison );
				break;
			case "consumable_MentalTalisman":
				result.Effect = StatusEffect.ResistUp;
				result.Params.Add( SkillParameter.Element, SkillElement.Mental );
				break;
			default:
				// Any ID not listed above, including ingredient or key item IDs, yields null
				// rather than a default status, so callers must check the result.
				result = null;
				break;
			}
			return result;
		}
	}

}
