/*
 * Keeps one shared record of what a battle has yielded: a list of ingredient item keys and an
 * experience total. The single instance is created by the static constructor and reached through
 * Acquisition, because the constructor is private. GetProgressData turns the record into a
 * string-keyed dictionary for saving, and ParseProgressData reads the same keys back in. Clear
 * resets the record.
 */
using solritor;
using System;
using System.Collections.Generic;

public class BattleAcquisitionData {
	/// <summary>
	/// Created once when the type is first used. The constructor is private, so this is the only
	/// instance.
	/// </summary>
	public static BattleAcquisitionData Acquisition;

	public List<string> IngredientItems { get; private set; }
	public int Exp { get; set;}

	static BattleAcquisitionData() {
		Acquisition = new BattleAcquisitionData ();
	}

	BattleAcquisitionData() {
		IngredientItems = new List<string> ();

		Exp = 0;
	}

	#region Clear Data
	
	public void Clear()
	{
		IngredientItems.Clear ();

		Exp = 0;
	}
	
	#endregion
	
	#region Progress Save/Load
	
	/// <summary>
	/// Builds the save form: "ingredientItems" holds the keys as a List&lt;object&gt;, in order and
	/// with duplicates kept, and "experience" holds Exp.
	/// </summary>
	public System.Collections.IDictionary GetProgressData()
	{
		System.Collections.IDictionary data = new Dictionary<string, object>();
		
		//--------------------------------------------------------------------
		// Record collection of drops
		
		System.Collections.IList ingredients = new List<object> ();
		foreach (string itemKey in IngredientItems) {
			ingredients.Add( itemKey );
		}
		data.Add( "ingredientItems", ingredients );

		data.Add ("experience", Exp);
		
		return data;
	}
	
	/// <summary>
	/// Each key is applied only when it is present and not null, so a missing key leaves the
	/// current value as it is.
	/// </summary>
	public void ParseProgressData( System.Collections.IDictionary data )
	{
		if (data == null)
			return;
		
		//--------------------------------------------------------------------
		// Retrieve collection of drops
		
		if (data.Contains("ingredientItems") && data["ingredientItems"] != null)
		{
			System.Collections.IList itemKeys = data["ingredientItems"] as System.Collections.IList;
			// A value that is not an IList is skipped, and the items already held stay in place.
			if (itemKeys != null)
			{
				IngredientItems.Clear();
				
				foreach (var item in itemKeys)
				{
					IngredientItems.Add(item.ToString());
				}
			}
		}

		if (data.Contains("experience") && data["experience"] != null)
		{
			// Any value goes through ToString before parsing, so both a boxed number and a numeric
			// string work; text that is not an integer makes Int32.Parse throw.
			Exp = Int32.Parse (data["experience"].ToString());
		}

	}
	
	#endregion

}
