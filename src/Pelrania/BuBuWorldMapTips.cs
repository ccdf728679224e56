/*
 * World-map variant of the tap tips. It rotates through its own key list under a separate save
 * counter. It locks world-map input while a tip shows and moves the map's scroll position toward
 * this attendant.
 */
using UnityEngine;
using solritor;

namespace Pelrania
{
public class BuBuWorldMapTips : BuBuTips
{
	private static string[] worldMapTips_ = new string[] {
		"MES_WorldMapTips_Monster01",
		"MES_WorldMapTips_Monster02",
		"MES_WorldMapTips_Monster03",
		"MES_WorldMapTips_Monster04",
		"MES_WorldMapTips_World01",
		"MES_WorldMapTips_World02",
		"MES_WorldMapTips_World03"
	};

	/// <summary>
	/// Separate from the base class's private index; only the overrides here read or write it.
	/// </summary>
	private int		tipsNo_ = 0;

	//---------------------------------------------------------
	protected override void InitTips()
	{
		tipsNo_ = GameSave.GetCounter( "BuBuWorldMapTipsNo" );
	}

	//---------------------------------------------------------
	protected override string GetTips()
	{
		// An out-of-range stored index, for example 7 after the seventh key, wraps back to the
		// first key.
		if( tipsNo_ < 0 || tipsNo_ >= worldMapTips_.Length ) {
			tipsNo_ = 0;
		}
		string key = worldMapTips_[tipsNo_];
		tipsNo_++;
		GameSave.SetCounter( "BuBuWorldMapTipsNo", tipsNo_ );
		GameSave.Save( false );
		return key;
	}

	//---------------------------------------------------------
	protected override void StartTips()
	{
		EventManager.SetWorldMapOperate( false );
		// The scroll move is skipped when no scroll background exists; otherwise it gets the
		// attendant's local position and 2.0f.
		if((bool)WorldController.GetScrollBg()) {
			WorldController.GetScrollBg().MoveScrollPos( transform.localPosition, 2.0f );
		}
	}

	//---------------------------------------------------------
	protected override void EndTips()
	{
		EventManager.SetWorldMapOperate( true );
	}
}
}
