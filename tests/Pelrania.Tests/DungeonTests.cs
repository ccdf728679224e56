using System.Reflection;
using System.Text.Json;
using UnityEngine;
using Xunit;

namespace Pelrania.Tests;

/// <summary>Set-up for the dungeon and battle tests: from the town to a running battle, through taps.</summary>
public abstract class DungeonTest : ServerTest
{
	const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	protected static object Field(object o, string name)
	{
		for (Type t = o.GetType(); t != null; t = t.BaseType)
			if (t.GetField(name, Any) is FieldInfo f) return f.GetValue(o);
		throw new MissingFieldException(o.GetType().Name, name);
	}

	protected static object Call(object o, string method, params object[] args) => o.GetType().GetMethod(method, Any).Invoke(o, args);

	/// <summary>The shown controls with that name prefix, in the order they were made (the counter suffix; the control list reuses free places).</summary>
	protected static List<string> ShownNamed(string prefix) =>
		Program.Controls().Where(c => c.IsDisp() && c.GetName().StartsWith(prefix)).Select(c => c.GetName())
			.OrderBy(n => int.TryParse(n.Substring(n.LastIndexOf('_') + 1), out int k) ? k : -1).ToList();

	protected static bool Operable(string control) => Program.Controls().Any(c => c.GetName() == control && c.IsDisp() && c.IsInput());

	protected static TownScene Town() => ((TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence()).GetTownScene();
	protected static BattleScene Battle() => (BattleScene)Field(SequenceMng.GetInstance().GetCurrentSequence(), "battleScene_");
	protected static string BattleState() => Field(Battle(), "state_").ToString();
	protected static string TownState() => Field(Town(), "state_").ToString();

	/// <summary>Frames as fast as they run (a battle's animations take thousands), with the server answering in between.</summary>
	protected static bool Run(Func<bool> done, double seconds = 30)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		for (int i = 0; !done(); i++)
		{
			if (clock.Elapsed.TotalSeconds > seconds) return false;
			Program.Frames(1);
			if (i % 20 == 0) Thread.Sleep(1);
		}
		return true;
	}

	/// <summary>Taps the first shown control with that prefix once it takes input.</summary>
	protected static void TapFirst(string prefix, int index = 0)
	{
		Assert.True(Run(() => ShownNamed(prefix).Count > index && Operable(ShownNamed(prefix)[index]), 10), "no " + prefix);
		Program.Tap(ShownNamed(prefix)[index]);
	}

	/// <summary>Taps a control with that prefix whenever it takes input (dialogs and lists take taps once they have slid in), then gives the tap a second to take effect, until the condition holds.</summary>
	protected static bool TapUntilDone(string prefix, Func<bool> done, int index = 0, double seconds = 15) =>
		TapUntilDone(() => ShownNamed(prefix).Skip(index).FirstOrDefault(), done, seconds);

	protected static bool TapUntilDone(Func<string> control, Func<bool> done, double seconds = 15) =>
		Run(() =>
		{
			if (done()) return true;
			string c = control();
			if (c != null && Operable(c)) { Program.Tap(c); Run(done, 1); }
			return false;
		}, seconds);

	/// <summary>The tap area of a battle character's body (party 0 the avatars, 1 the enemies).</summary>
	protected static string CharacterControl(int party, int index)
	{
		var infos = (Array)Field(Battle(), party == 0 ? "avatarInfoes_" : "enemyInfoes_");
		object model = Field(infos.GetValue(index), "model");
		object atari = model is AvatarModel a ? a.GetAtari(AvatarModel.AtariType.Body) : ((EnemyModel)model).GetAtari();
		return ((UICtrl)Field(atari, "winCtrl_")).GetName();
	}

	/// <summary>The texts shown in controls of that name prefix (e.g. MsgDlTI_ a dialog's title, MsgDlIt_ its items).</summary>
	protected static List<string> Texts(string prefix) =>
		ShownNamed(prefix).Select(n => Program.Controls().First(c => c.GetName() == n)).OfType<UIMessageCtrl>().Select(c => Program.ShownText((Message)Field(c, "msg_"))).ToList();

	static Rect? ScreenRect(string control) =>
		(Rect?)typeof(Program).GetMethod("ScreenRect", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { Program.Controls().First(c => c.GetName() == control) });

	/// <summary>A point ("X Y") of a control that no shown character's tap area covers, or null.</summary>
	protected static string FreePoint(string control)
	{
		Rect r = ScreenRect(control).Value;
		var others = ShownNamed("WinAvAt_").Select(ScreenRect).Where(x => x != null).Select(x => x.Value).ToList();
		for (int i = 1; i < 8; i++)
			for (int j = 1; j < 8; j++)
			{
				var p = new Vector2(r.xMin + r.width * i / 8, r.yMin + r.height * j / 8);
				if (!others.Any(o => o.Contains(p))) return p.x + " " + p.y;
			}
		return null;
	}

	/// <summary>Set-up on the in-process server: the player's job at the top level, so its party wins its battles.</summary>
	protected static void ToTopLevel(string me)
	{
		object player = ServerPlayer(me);
		player.GetType().GetMethod("AddExp").Invoke(player, new object[] { "Warrior", TopLevelExp });
	}
	protected const int TopLevelExp = 1000000;

	/// <summary>A player who has reached floor 1 of the first town's dungeon on a run that spent the given stamina, in town.</summary>
	protected static string Veteran(int stamina = 0, bool topLevel = false)
	{
		string id = RegisterPlayer();
		if (topLevel) ToTopLevel(id);
		Post("world/getdungeoninstance", new() { ["id"] = id, ["dungeonid"] = "dungeon_Nappar_SeasideGrotto", ["stamina"] = stamina.ToString() });
		Post("player/exitfloor", new() { ["id"] = id, ["floorNum"] = "1" });
		Post("player/exitdungeon", new() { ["id"] = id });
		Assert.True(StartFromTitle(SEQID.TOWN), Current().ToString());
		return id;
	}

	/// <summary>The server stand-in's record of a player (it runs in this process): set-up of what no route sets.</summary>
	protected static object ServerPlayer(string id) =>
		typeof(GameServer.Program).Assembly.GetType("GameServer.Store").GetMethod("Find").Invoke(null, new object[] { id });

	/// <summary>The tap area of the town's spot of that type.</summary>
	protected static string SpotButton(SpotType type)
	{
		var spot = ((AtariButton[])Field(Field(Town(), "bg_"), "ataris_")).First(a => a != null && a.GetSpotType() == type);
		return ((UICtrl)Field(spot, "winCtrl_")).GetName();
	}

	/// <summary>Taps the town's spot of that type until its enter dialog shows.</summary>
	protected static void OpenSpotDialog(SpotType type)
	{
		Assert.True(Run(() => TownState() == "Main" && Operable(SpotButton(type)), 20), "town " + TownState());
		// Players of the town walk about and may stand on the spot: tap a part of it no one covers.
		Assert.True(Run(() =>
		{
			if (((DialogWindow)Field(Town(), "dlgWin_")).GetDialogType() == DialogWindow.DlgType.Town_EnterSpot && ShownNamed("WinDlIt_").Count > 0) return true;
			if (FreePoint(SpotButton(type)) is string p && Operable(SpotButton(type))) { Program.Tap(p); Run(() => ShownNamed("WinDlIt_").Count > 0, 1); }
			return false;
		}, 15));
	}

	/// <summary>Taps the Seaside Grotto spot of the first town and the floor row, and waits for the confirmation.</summary>
	protected static void OpenDungeonConfig(int floorRow = 0)
	{
		OpenSpotDialog(SpotType.Dungeon);
		Assert.True(TapUntilDone("WinDlIt_", () => TownState() == "DungeonConfig"), TownState() + " " + Field(Town(), "step_") + " " + string.Join(",", ShownNamed("Win")) + " " + DungeonMng.GetInstance().IsDungeonLoaded);
		// The rows take taps once the list has slid in.
		Assert.True(TapUntilDone("WinSSIB_", () => (int)Field(Town(), "step_") > 1, floorRow));
		Assert.True(Run(() => ShownNamed("WinDlIt_").Count == 2, 10));
	}

	/// <summary>A new warrior in town (with a followed player of the mate's job in the party) who heads for floor 1 by hand; true once the first turn waits for a choice.</summary>
	protected static void StartManualBattle(string mate = null, bool topLevel = false)
	{
		string friend = mate == null ? null : RegisterPlayer(mate);
		string me = RegisterPlayer();
		if (topLevel) ToTopLevel(me);
		// The client keeps a party member only if the town lists it; the town lists the followed first.
		if (friend != null)
		{
			Post("player/followplayer", new() { ["id"] = me, ["followid"] = friend });
			Post("player/setparty", new() { ["id"] = me, ["party"] = "[\"" + friend + "\"]" });
		}
		Assert.True(StartFromTitle(SEQID.TOWN));
		OpenDungeonConfig();
		Assert.True(TapUntilDone("WinDlIt_", () => TownState() != "DungeonConfig"));
		Assert.True(Run(() => BattleMng.GetInstance()?.GetPhase() == BattleMng.Phase.Select && (int)Field(Battle(), "phaseStep_") == 1, 30),
			TownState() + " " + Field(Town(), "step_") + " " + BattleState() + " " + BattleMng.GetInstance()?.GetPhase() + " " + Field(Battle(), "phaseStep_"));
	}

	/// <summary>The battle manager is a static the engine reset does not reach; a battle left running would block the next one.</summary>
	public override void Dispose()
	{
		base.Dispose();
		BattleMng.Destroy();
	}

	protected static JsonElement Server(string route) => Post(route, new() { ["id"] = GameSave.PlayerID });

	protected static List<Dictionary<string, object>> LocalRecords() =>
		DungeonMng.GetInstance().LocalRecorder.Records.SelectMany(f => f).SelectMany(b => b).SelectMany(t => t).ToList();
}

/// <summary>Dungeon set-up in town, the manual battle, results, stamina, resuming.</summary>
public class DungeonTests : DungeonTest
{
	[Fact]
	public void SkippingTheChoiceRunsTheTurnWithoutTheParty()
	{
		StartManualBattle();
		int turn = BattleMng.GetInstance().GetTurn();
		Assert.True(TapUntilDone("WinBMSk", () => BattleMng.GetInstance().GetPhase() != BattleMng.Phase.Select));
		// The turn plays out with no action of the party (the enemies act when their skills are ready); then the next turn waits for a choice.
		Assert.True(Run(() => BattleMng.GetInstance().GetTurn() > turn && BattleMng.GetInstance().GetPhase() == BattleMng.Phase.Select && (int)Field(Battle(), "phaseStep_") == 1, 30),
			BattleMng.GetInstance().GetTurn() + " " + BattleMng.GetInstance().GetPhase());
		Assert.DoesNotContain(LocalRecords(), r => (string)r["type"] == "AllySkillActivate");
	}

	[Fact]
	public void GivingUpLosesTheBattleAndLeavesTheDungeon()
	{
		StartManualBattle();
		Assert.True(TapUntilDone("WinNGiv", () => ShownNamed("WinDlIt_").Count == 2));
		Assert.True(TapUntilDone("WinDlIt_", () => (bool)Field(Battle(), "isGiveUp_")));
		// The loss is recorded at once; the result then sends the records to the server, which ends the run.
		Assert.Contains(DungeonMng.GetInstance().Recorder.Records[0][0].SelectMany(t => t), r => (string)r["type"] == "EndBattleLose");
		Assert.True(Run(() => BattleState() == "Result", 30));
		Assert.True(Run(() => Server("player/getcurrentdungeon").GetProperty("status").GetInt32() != 200, 10));
	}

	[Fact]
	public void WinningTheTargetFloorReportsItAndShowsTheServersExperienceAndDrops()
	{
		// A thief in the party brings Collect, which takes a downed enemy's drop.
		StartManualBattle("Thief", topLevel: true);
		Assert.Equal(2, (int)Field(Battle(), "avatarNum_"));
		// The AI button plays each turn for the party; floor 1's battles run to its end. Set-up: every enemy has a drop
		// (the server rolls none for some); a collect then always takes it.
		Assert.True(Run(() =>
		{
			if (BattleState() == "Result") return true;
			if (BattleMng.GetInstance()?.GetPhase() == BattleMng.Phase.Select && (int)Field(Battle(), "phaseStep_") == 1 && Operable("WinBMAI"))
			{
				foreach (object info in (Array)Field(Battle(), "enemyInfoes_"))
					if (Field(info, "actor") is IBattleActor foe && foe.DropType == BattleDropType.None) foe.DropType = BattleDropType.Normal;
				Program.Tap("WinBMAI");
			}
			return false;
		}, 60), BattleState());
		Assert.Equal(BattleResult.Win, Call(Battle(), "GetBattleResult"));
		int exp = BattleAcquisitionData.Acquisition.Exp;
		var drops = BattleAcquisitionData.Acquisition.IngredientItems.ToList();
		Assert.True(exp > 0);
		Assert.NotEmpty(drops);
		// The result screen: past the experience page, the drops found; tapping the last one names it.
		Assert.True(TapUntilDone("BtnBRDDec", () => (int)Field(Battle(), "terStep_") >= 21, 0, 30));
		Assert.True(TapUntilDone(() => ShownNamed("WinSSII_").LastOrDefault(), () => (bool)Field(Battle(), "isItemDisplayUse_")));
		Assert.True(Run(() => Texts("MsgTID_").Any(t => t.StartsWith(IngredientItemData.GetDispName(drops.Last()) + "\n")), 5), string.Join(",", Texts("MsgTID_")));
		// The floor's end goes to the server (player/exitfloor), then the run's end (player/exitdungeon).
		Assert.True(Run(() => Server("player/getcurrentdungeon").GetProperty("status").GetInt32() != 200, 10));
		JsonElement timeline = Post("timeline/gettimeline", new() { ["id"] = GameSave.PlayerID }).GetProperty("timeline");
		Assert.Contains(timeline.EnumerateArray(), e => e.GetProperty("type").GetString() == "NextFloor");
		// The server adds the experience the client counted (its answer sets the player's level and experience) and the drops taken.
		PlayerData me = PlayerMng.GetInstance().MyPlayer;
		Assert.True(Run(() => me.GetCurrentJobTotalExp() == TopLevelExp + exp, 10), me.GetCurrentJobTotalExp() + " " + exp);
		JsonElement inv = Post("player/getinventory", new() { ["id"] = GameSave.PlayerID }).GetProperty("inventory");
		var held = inv.GetProperty("consumables").EnumerateObject().Concat(inv.GetProperty("ingredients").EnumerateObject()).ToDictionary(x => x.Name, x => x.Value.GetInt32());
		Assert.Equal(drops.GroupBy(d => d).ToDictionary(g => g.Key, g => g.Count()), held);
	}

	/// <summary>A player who has reached floor 1 and spent all stamina on a run.</summary>
	static void TiredVeteran()
	{
		Veteran(60);
		Assert.True(StaminaData.GetCurrentStamina() < 60, "stamina " + StaminaData.GetCurrentStamina());
		// Auto battle up to floor 1, then the stamina shortage dialog.
		OpenDungeonConfig();
		Assert.True(TapUntilDone("WinDlIt_", () => (int)Field(Town(), "step_") == 7));
		Assert.True(Run(() => (int)Field(Town(), "step_") == 7 && ShownNamed("WinDlIt_").Count == 2, 10));
	}

	[Fact]
	public void DecliningTheAutoBattlesStaminaGoesBackToItsFloorList()
	{
		Veteran();
		int stamina = StaminaData.GetCurrentStamina();
		OpenDungeonConfig();
		// No to the auto battle picks the floors it runs again; a floor, then No to what it costs.
		Assert.True(TapUntilDone("WinDlIt_", () => (int)Field(Town(), "step_") == 4, 1));
		Assert.True(TapUntilDone("WinSSIB_", () => (int)Field(Town(), "step_") == 6 && ShownNamed("WinDlIt_").Count == 2, 1));
		Assert.True(TapUntilDone("WinDlIt_", () => (int)Field(Town(), "step_") != 6, 1));
		Assert.False(Run(() => DungeonMng.GetInstance().IsDungeonLoaded || (int)Field(Town(), "step_") != 4, 3), TownState());
		Assert.Equal(stamina, StaminaData.GetCurrentStamina());
	}

	[Fact]
	public void StaminaIsRecoveredWithGold()
	{
		TiredVeteran();
		int gold = InventoryData.Inventory.Gold;
		Assert.True(TapUntilDone("WinDlIt_", () => StaminaData.GetCurrentStamina() == StaminaData.GetMaxStamina(), 1));
		Assert.Equal(gold - 50, InventoryData.Inventory.Gold);
	}

	[Fact]
	public void StaminaRecoveryWithoutEnoughGoldOffersGoldInstead()
	{
		TiredVeteran();
		InventoryData.Inventory.Gold = 49;
		Assert.True(TapUntilDone("WinDlIt_", () => (int)Field(Town(), "subStep_") != 1, 1));
		Assert.True(Run(() => (int)Field(Town(), "subStep_") == 11, 10));
		Assert.Equal(0, StaminaData.GetCurrentStamina());
	}

	[Fact]
	public void InterruptedDungeonResumesAfterARestart()
	{
		StartManualBattle();
		Restart();
		Assert.True(StartFromTitle(SEQID.TOWN));
		Assert.True(Run(() => BattleMng.GetInstance()?.GetPhase() == BattleMng.Phase.Select, 30), TownState() + " " + BattleMng.GetInstance()?.GetPhase());
		Assert.True(DungeonMng.GetInstance().IsDungeonLoaded);
		Assert.Equal("dungeon_Nappar_SeasideGrotto", DungeonMng.GetInstance().GetDungeonData()["id"]);
	}
}
