/*
 * Holds the serialized price, rarity and recipe of one ingredient item and provides ID-based
 * helpers for the ingredient category. GetCategorizedData groups every IngredientItemData ID from
 * DataLoader under "Ingredient". IsValidID accepts only IDs with the ordinal "ingredient_" prefix,
 * and GetDispName looks up the "MES_" text for an ID. Unlike the consumable class, it has no use
 * target and builds no status.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Pelrania
{
	/// <summary>
	/// 素材アイテムデータクラス
	/// </summary>
	public class IngredientItemData : GameData
	{
		#region 変数

		//値段
		[SerializeField]
		private int _Price = 0;
		//希少度
		[SerializeField]
		private int _Rarity = 0;
		// 調合レシピ
		[SerializeField]
		private List<string> _Recipe = null;
				
		#endregion

		#region プロパティ
		/// <summary>
		/// 値段設定
		/// </summary>
		public int Price
		{
			get { return _Price; }
			set { _Price = value; }
		}
		/// <summary>
		/// 希少度
		/// </summary>
		public int Rarity
		{
			get { return _Rarity; }
			set { _Rarity = value; }
		}
		/// <summary>
		/// 調合レシピ
		/// </summary>
		public List<string> Recipe
		{
			get { return _Recipe; }
			set { _Recipe = value; }
		}

        #endregion

        #region メソッド

        /// <summary>
        /// カテゴリ名を取得
        /// </summary>
        public static string GetCategoryName()
        {
            return "Ingredient";
        }

        /// <summary>
        /// カテゴライズデータを取得する
        /// </summary>
        public static Dictionary<string, List<string>> GetCategorizedData()
        {
            var categorizedData = new Dictionary<string, List<string>>();
            categorizedData.Add(GetCategoryName(), DataLoader.GetIDList<IngredientItemData>());
            return categorizedData;
        }

        /// <summary>
        /// 指定したIDが当クラスのIDであるか判定する
        /// </summary>
        /// <returns>The ID.</returns>
        /// <param name="id">判定するID.</param>
        public static bool IsValidID(string id)
        {
            if (string.IsNullOrEmpty(id) == true) { return false; }
            // Null or empty IDs are rejected first. The prefix test is ordinal and case-sensitive,
            // so "ingredient_X" passes and "Ingredient_X" fails.
            return id.StartsWith("ingredient_", StringComparison.Ordinal);
        }

        /// <summary>
        /// 指定したIDののテキストを表示用に取得する
        /// </summary>
        /// <returns>表示するテキスト。</returns>
        /// <param name="id">テキストを取得するデータID。</param>
        /// <param name="plural">複数形にするか。</param>
        public static string GetDispName(string id, bool plural = false)
        {
            // For id "ingredient_X" with plural set, the key is "MES_ingredient_X_Plural", and the
            // result is GetDispText(0) of that text object.
            return TextMng.GetTextObj("MES_" + id + (plural ? "_Plural" : string.Empty)).GetDispText(0);
        }
        
        #endregion
    }

}
