/*
 * Groups the buildings placed on one map under that map's name. PreDestroy calls PreDestroy on
 * each non-null building and clears its slot, then drops the array and the name.
 */
using UnityEngine;
using solritor;

/// <summary>
/// ダンジョンの建物群データを保持するクラス.
/// </summary>
public class BuildingSetData
{
	#region Public Methods

	public BuildingSetData()
	{
		Init();
	}

	public void PreDestroy()
	{
		Term();
	}

	#endregion

	#region Properties

	/// <summary>マップ名.</summary>
	public string MapName { get ; set; }

	/// <summary>建物データ.</summary>
	public BuildingData[] Buildings { get ; set; }

	#endregion

	#region Methods

	private void Init()
	{
		MapName		= null;
		Buildings	= null;
	}

	private void Term()
	{
		MapName = null;

		if( Buildings != null )
		{
			for( int i = 0; i < Buildings.Length; i++ )
			{
				if( Buildings[i] != null )
				{
					Buildings[i].PreDestroy();
					Buildings[i] = null;
				}
			}

			Buildings = null;
		}
	}

	#endregion
}
