namespace Pelrania
{
	/// <summary>
	/// A fighter as the battle sees it: players, enemies and timeline actors alike (BattleActor
	/// and its subclasses).
	/// </summary>
	public interface IBattleActor
	{
		CharacterActionStatus GetActionStatus();
		CharacterBattleStatus GetBattleStatus();
		BattleDamage GetBattleDamage();
		BattlePower GetBattlePower();
		CharacterStatusDisplay GetStatusDisplay();

		float GetStatusParameterMagnifyRatio(Parameter parameter);
		int GetStatusParameterBonus(Parameter parameter);
		int GetTotalParameterValue(Parameter parameter);

		string GetActorName();
		string GetActorID();
		string GetDropID(bool overkill, bool rare);

		BattleDropType DropType { get; set; }
		BattleDropType StealType { get; set; }
		bool Boss { get; set; }
		bool CanDrop { get; set; }
		bool Collected { get; set; }
		bool Overkill { get; set; }
		bool Finished { get; set; }
	}
}
