using System.Collections;
using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// Nappar's town event (prefab Resources/event/town_Nappar): on the first visit after the prologue the
	/// attendant says one welcome message, and closing it sets and uploads the flag "Opening1", so later
	/// starts go from the title to the town instead of the prologue. Entering the guild the first time sets and
	/// uploads the flag "VisitedGuild", which shows the town's quest button and starts the guild's quest chains.
	/// </summary>
	public class EventTownNappar : EventTown
	{
		override protected void SetSpotCallback ()
		{
			townScene_.decidingSpot = (spotType, spotID) =>
			{
				if (spotType == SpotType.Guild && !EventFlag.Get("VisitedGuild"))
				{
					EventFlag.Set("VisitedGuild", true);
					EventFlag.Upload("VisitedGuild");
				}
				return true;
			};
		}

		override protected void LaunchScenario ()
		{
			if (!EventFlag.Get("Opening1"))
			{
				InitScenario();
				// Scenario_Message ends the scenario itself once the message is closed.
				EventManager.scenario.StartCoroutine(Scenario_Message("MES_Event_Opening1", null, "Opening1"));
			}
		}
	}
}
