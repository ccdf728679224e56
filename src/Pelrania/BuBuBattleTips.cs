/*
 * Battle variant of the tap-for-tips attendant. It cycles through its own list of message keys and
 * stores the next index under its own save counter. While a tip shows, battle input is switched
 * off, and it is switched back on when the window closes.
 */
using UnityEngine;
using solritor;

namespace Pelrania
{
public class BuBuBattleTips : BuBuTips
{
	private static string[] BattleTips_ = new string[] {
		"MES_SecondBattle2_fire",
		"MES_SecondBattle2_slime",
		"MES_SecondBattle2_gobline",
		"MES_SecondBattle2_heal2",
		"MES_SecondBattle2_skip"
	};

	private int		tipsNo_;

	//---------------------------------------------------------
	protected override void InitTips()
	{
		tipsNo_ = GameSave.GetCounter( "BuBuBattleTipsNo" );
	}

	//---------------------------------------------------------
	protected override string GetTips()
	{
		// A stored index outside the list, such as 5 after the last key or a negative value,
		// restarts the rotation at 0.
		if( tipsNo_ < 0 || tipsNo_ >= BattleTips_.Length ) {
			tipsNo_ = 0;
		}
		string key = BattleTips_[tipsNo_];
		tipsNo_++;
		// The advanced index is stored and saved right away, so the next tip follows on even after
		// a reload.
		GameSave.SetCounter( "BuBuBattleTipsNo", tipsNo_ );
		GameSave.Save( false );
		return key;
	}

	//---------------------------------------------------------
	protected override void StartTips()
	{
		EventManager.SetBattleOperate( false );
	}

	//---------------------------------------------------------
	protected override void EndTips()
	{
		EventManager.SetBattleOperate( true );
	}
}
}
