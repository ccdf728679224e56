using UnityEngine;

namespace Pelrania
{
	/// <summary>
	/// Runs the event data of the current scene. Each scene registers itself when it starts
	/// (StartTownScene ...), and Start*Event puts that scene's event object (a prefab under
	/// Resources "event/", holding EventTown-like components) into the world until EndEvent.
	/// Scenarios run their coroutines on the EventScenario behaviour and may take the player's
	/// control away through Set*Operate.
	/// </summary>
	public static class EventManager
	{
		private const string EVENT_DIR = "event/";

		/// <summary>While true, the town's menu does not offer the world map.</summary>
		public static bool disableWorldMap = false;

		private static TownScene townScene_ = null;
		private static BattleScene battleScene_ = null;
		private static WorldMapScene worldMapScene_ = null;
		private static GameObject eventObj_ = null;
		private static bool isScenarioRunning_ = false;

		/// <summary>
		/// The behaviour that runs scenario coroutines; made on first use when the scene has none.
		/// </summary>
		public static EventScenario scenario {
			get {
				if (!EventScenario.inst) {
					new GameObject("EventScenario").AddComponent<EventScenario>();
				}
				return EventScenario.inst;
			}
		}

		//--- scenes ---
		public static void StartBattleScene(BattleScene scene)		{ battleScene_ = scene; }
		public static void StartTownScene(TownScene scene)			{ townScene_ = scene; }
		public static void StartWorldMapScene(WorldMapScene scene)	{ worldMapScene_ = scene; }
		public static TownScene GetTownScene()						{ return townScene_; }

		//--- events ---
		public static void StartBattleEvent()						{ StartEvent("battle"); }
		public static void StartTownEvent(TownType townType)		{ StartEvent("town_" + townType.ToString()); }
		public static void StartWorldMapEvent()						{ StartEvent("worldmap"); }

		/// <summary>
		/// Ends the running event: its object is turned off first, so EventTown components end
		/// their scenarios in OnDisable, and then destroyed.
		/// </summary>
		public static void EndEvent()
		{
			if (eventObj_) {
				eventObj_.SetActive(false);
				Object.Destroy(eventObj_);
			}
			eventObj_ = null;
			isScenarioRunning_ = false;
		}

		private static void StartEvent(string name)
		{
			EndEvent();
			GameObject prefab = Resources.Load<GameObject>(EVENT_DIR + name);
			if (prefab == null) {
				return;
			}
			eventObj_ = (GameObject)Object.Instantiate(prefab);
			GameObject world = WorldController.GetGameObject();
			if (world) {
				eventObj_.transform.parent = world.transform;
			}
		}

		//--- scenario ---
		public static bool IsScenarioRunning()						{ return isScenarioRunning_; }
		public static void ScenarioRunning(bool isRunning)			{ isScenarioRunning_ = isRunning; }

		//--- player control ---
		public static void SetTownOperate(bool isOperate)
		{
			if (townScene_ != null) {
				townScene_.SetForbidOperate(!isOperate);
			}
		}

		public static void SetBattleOperate(bool isOperate)
		{
			if (battleScene_ != null) {
				battleScene_.SetForbidOperate(!isOperate);
			}
		}

		public static void SetWorldMapOperate(bool isOperate)
		{
			if (worldMapScene_ != null) {
				worldMapScene_.SetForbidOperate(!isOperate);
			}
		}
	}
}
