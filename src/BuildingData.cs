/*
 * Holds one building's sprite name, animation name and position; the constructor clears all three,
 * while PreDestroy clears only the two names and leaves Pos as it was.
 */
using UnityEngine;
using solritor;

/// <summary>
/// ダンジョンの建物データを保持するクラス.
/// </summary>
public class BuildingData
{
	#region Public Methods

	public BuildingData()
	{
		Init();
	}

	public void PreDestroy()
	{
		Term();
	}

	#endregion

	#region Properties

	/// <summary>スプライト名.</summary>
	public string SpriteName { get; set; }

	/// <summary>アニメ名.</summary>
	public string AnimName { get; set; }

	/// <summary>座標.</summary>
	public Vector2 Pos { get; set; }

	#endregion

	#region Methods

	private void Init()
	{
		SpriteName	= null;
		AnimName	= null;
		Pos			= Vector2.zero;
	}

	private void Term()
	{
		SpriteName	= null;
		AnimName	= null;
	}

	#endregion
}
