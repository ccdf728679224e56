/*
 * Holds the serialized price, rarity and stealable flag of one key item, along with its category
 * helpers. GetCategorizedData groups every KeyItemData ID from DataLoader under "KeyItem", and
 * IsValidID accepts only IDs beginning with "key_". Unlike the consumable and ingredient classes,
 * it has no display-name helper.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Pelrania
{	
	/// <summary>
	/// 大事なもののデータクラス
	/// </summary>
	public class KeyItemData : GameData
	{
		//-------------------------------------------
		// 変数
		//-------------------------------------------
		[SerializeField]
		private int _Price = 0;					// 値段
		[SerializeField]
		private int _Rarity = 0;				// 希少度
		[SerializeField]
		private bool _Stealable = false;		// 盗み可能か

		//-------------------------------------------
		// プロパティ
		//-------------------------------------------

		/// <summary>
		/// 値段を取得・設定
		/// </summary>
		public int Price
		{
			get { return _Price; }
			set { _Price = value; }
		}

		/// <summary>
		/// 希少度を取得・設定
		/// </summary>
		public int Rarity
		{
			get { return _Rarity; }
			set { _Rarity = value; }
		}

		/// <summary>
		/// 盗み可能フラグを取得・設定
		/// </summary>
		public bool Stealable
		{
			get { return _Stealable; }
			set { _Stealable = value; }
		}

		//-------------------------------------------
		// メソッド
		//-------------------------------------------

		/// <summary>
		/// カテゴリ名を取得
		/// </summary>
		public static string GetCategoryName()
		{
			return "KeyItem";
		}

		/// <summary>
		/// カテゴライズデータを取得する
		/// </summary>
		public static Dictionary<string, List<string>> GetCategorizedData()
		{
			var categorizedData = new Dictionary<string, List<string>>();
			categorizedData.Add(GetCategoryName(), DataLoader.GetIDList<KeyItemData>());
			return categorizedData;
		}
		
		/// <summary>
		/// 指定したIDが当クラスのIDであるか判定する
		/// </summary>
		/// <returns>The ID.</returns>
		/// <param name="id">判定するID.</param>
		public static bool IsValidID( string id )
		{
			if (string.IsNullOrEmpty(id) == true)
			{
				return false;
			}
			// The prefix test is ordinal, so matching is case-sensitive and "Key_X" fails. Null or
			// empty IDs return false before StartsWith is reached.
			return id.StartsWith("key_", StringComparison.Ordinal);
		}
	}

}
