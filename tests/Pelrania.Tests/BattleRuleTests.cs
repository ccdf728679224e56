using System.Reflection;
using System.Text.Json;
using Xunit;

namespace Pelrania.Tests;

/// <summary>The manual turn (the chosen skill on the chosen enemy) and the battle rules (hit, damage, status effects, escape, drops and steals) inside floor 1's first battle, reached by taps.</summary>
public class BattleRuleTests : DungeonTest
{
	const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	static IBattleActor Actor(int party, int index) => (IBattleActor)Field(((Array)Field(Battle(), party == 0 ? "avatarInfoes_" : "enemyInfoes_")).GetValue(index), "actor");

	static int EnemyNum() => (int)Field(Battle(), "enemyNum_");

	/// <summary>Calls a rule of the battle (a private Calc*/Proc*/Apply* method) with the action set up by Act.</summary>
	static object Rule(string method, params object[] args) =>
		typeof(BattleScene).GetMethods(Any).First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(Battle(), args);

	static float Rate(string method, params object[] args) => (float)Rule(method, args);

	/// <summary>Sets the action the rules read: who acts with which skill on whom (party 0 the avatars, 1 the enemies).</summary>
	static void Act(int party, int chara, string skill, int targetParty, int targetChara)
	{
		FieldInfo f = typeof(BattleScene).GetField("actionInfo_", Any);
		object info = f.GetValue(Battle());
		void Set(string name, object value) => info.GetType().GetField(name).SetValue(info, value);
		Set("partyIndex", party); Set("charaIndex", chara); Set("skillID", skill); Set("skillIndex", 0);
		Set("targetPartyIndex", targetParty); Set("targetCharaIndex", targetChara);
		foreach (string list in new[] { "targetCharaCandidates", "targetCharaDamaged", "targetCharaCollected" })
			((List<int>)info.GetType().GetField(list).GetValue(info)).Clear();
		((List<int>)info.GetType().GetField("targetCharaCandidates").GetValue(info)).Add(targetChara);
		((List<int>)info.GetType().GetField("targetCharaDamaged").GetValue(info)).Add(targetChara);
		f.SetValue(Battle(), info);
	}

	/// <summary>Runs one step of the action phase's step machine and answers the step it moved on to.</summary>
	static int ActionStep(int step, int seed)
	{
		Call(Battle(), "ChangePhaseStep", step);
		UnityEngine.Random.InitState(seed);
		Call(Battle(), "ProcActionPhase");
		return (int)Field(Battle(), "phaseStep_");
	}

	/// <summary>A seed whose first roll of 0..99 is below (or, when below is false, at least) the threshold.</summary>
	static int Seed(int threshold, bool below) =>
		Enumerable.Range(1, 1000).First(s => { UnityEngine.Random.InitState(s); return UnityEngine.Random.Range(0, 100) < threshold == below; });

	static StatusInfo Status(StatusEffect effect, int turns, params (SkillParameter key, object value)[] ps)
	{
		var info = new StatusInfo { Effect = effect, DurationTurnNum = turns, RestTurnNum = turns };
		foreach (var p in ps) info.Params.Add(p.key, p.value);
		return info;
	}

	static void Powers(IBattleActor a, int attack, int defense, int magic, int agility)
	{
		BattlePower b = a.GetBattlePower();
		b.Attack = attack; b.Defense = defense; b.Magic = magic; b.Agility = agility;
	}

	/// <summary>Taps the avatar, then the skill row that reads so, as a player chooses a skill for the turn.</summary>
	static void ChooseSkill(string skill)
	{
		Assert.True(TapUntilDone(() => CharacterControl(0, 0), () => (bool)Call(Battle(), "IsSkillSelecting")));
		Assert.True(Run(() => Texts("MsgBtSIN_").Contains(skill), 5), string.Join(",", Texts("MsgBtSIN_")));
		string row = ShownNamed("MsgBtSIN_")[Texts("MsgBtSIN_").IndexOf(skill)];
		Assert.True(TapUntilDone("WinBtSI_" + row.Substring("MsgBtSIN_".Length), () => (int)Field(Battle(), "phaseStep_") != 1));
	}

	/// <summary>The party's next choice waits: the turn before it has run through the action and end phases.</summary>
	static bool NextTurn(int turn) => DungeonMng.GetInstance().GetCurrentTurnIndex() > turn
		&& BattleMng.GetInstance()?.GetPhase() == BattleMng.Phase.Select && (int)Field(Battle(), "phaseStep_") == 1;

	[Fact]
	public void HitAndDamageFollowAgilityAttackDefenceSkillPowerElementAndEssence()
	{
		StartManualBattle();
		JsonElement dungeon = Server("player/getcurrentdungeon").GetProperty("dungeon");
		Assert.Equal("dungeon_Nappar_SeasideGrotto", dungeon.GetProperty("id").GetString());
		Assert.Equal(0, dungeon.GetProperty("stamina").GetInt32());
		IBattleActor me = Actor(0, 0), foe = Actor(1, 0);
		Powers(me, 100, 10, 80, 80);
		Powers(foe, 10, 50, 10, 100);
		foe.GetBattleStatus().Weaknesses.Clear();
		foe.GetBattleStatus().Resistances.Clear();
		Act(0, 0, "skill_Slash", 1, 0);
		// Hit: the agility ratio (+0.06) between the 0.3 floor and 1; no agility on the target always hits.
		Assert.Equal(0.86f, Rate("CalcAttackAccuracy"), 3);
		me.GetBattlePower().Agility = 10;
		Assert.Equal(0.3f, Rate("CalcAttackAccuracy"), 3);
		Act(0, 0, "skill_AimedAttack", 1, 0);
		Assert.Equal(1f, Rate("CalcAttackAccuracy"));
		foe.GetBattlePower().Agility = 0;
		Act(0, 0, "skill_Slash", 1, 0);
		Assert.Equal(1f, Rate("CalcAttackAccuracy"));

		// Physical: atk² / (atk + def), then the skill's power in percent; pierce drops the base defence.
		Assert.Equal(66, Rule("CalcAttackDamage"));
		Act(0, 0, "skill_PowerStrike", 1, 0);
		Assert.Equal(105, Rule("CalcAttackDamage"));
		Act(0, 0, "skill_Pierce", 1, 0);
		Assert.Equal(100, Rule("CalcAttackDamage"));
		// The target's defence up (Guard: +50%) and the essences (light on dark: x1.25).
		Act(0, 0, "skill_Slash", 1, 0);
		foe.GetBattleStatus().AddStatus(Status(StatusEffect.ParamUp, 3, (SkillParameter.Stat, Parameter.Defense), (SkillParameter.Percent, 50)));
		Assert.Equal(57, Rule("CalcAttackDamage"));
		foe.GetBattleStatus().ClearStatus(StatusEffect.ParamUp, true);
		me.GetBattleStatus().Essence = Essence.Light;
		foe.GetBattleStatus().Essence = Essence.Dark;
		Assert.Equal(89, Rule("CalcAttackDamage"));
		me.GetBattleStatus().Essence = foe.GetBattleStatus().Essence = Essence.None;
		// No attack left still deals 1.
		me.GetBattleStatus().AddStatus(Status(StatusEffect.ParamDown, 1, (SkillParameter.Stat, Parameter.Attack), (SkillParameter.Percent, 100)));
		Assert.Equal(1, Rule("CalcAttackDamage"));
		me.GetBattleStatus().ClearStatus(StatusEffect.ParamDown, true);

		// Magic: the skill's power adds to magic; weakness x1.5, resistance x0.75 (both: x1.125); lightning ignores the base defence.
		Act(0, 0, "skill_Fire", 1, 0);
		Assert.Equal(66, Rule("CalcMagicDamage"));
		foe.GetBattleStatus().Weaknesses[SkillElement.Fire] = 1;
		Assert.Equal(112, Rule("CalcMagicDamage"));
		foe.GetBattleStatus().AddStatus(Status(StatusEffect.ResistUp, 2, (SkillParameter.Element, SkillElement.Fire)));
		Assert.Equal(77, Rule("CalcMagicDamage"));
		foe.GetBattleStatus().ClearStatus(StatusEffect.ResistUp, true);
		me.GetBattlePower().Magic = 75;
		Act(0, 0, "skill_Thunder", 1, 0);
		Assert.Equal(100, Rule("CalcMagicDamage"));
		Act(0, 0, "skill_Heal", 0, 0);
		Assert.Equal(95, Rule("CalcMagicHeal"));

		// A real turn: the chosen slash lands on the chosen enemy for the damage the rule gives.
		foreach (int i in Enumerable.Range(0, EnemyNum())) Actor(1, i).GetBattlePower().Agility = 0;
		me.GetBattlePower().Agility = 50;
		Act(0, 0, "skill_Slash", 1, 0);
		int expected = (int)Rule("CalcAttackDamage"), hp = foe.GetBattlePower().Hp;
		ChooseSkill("Slash");
		if (EnemyNum() > 1) Assert.True(TapUntilDone(() => CharacterControl(1, 0), () => (int)Field(Battle(), "phaseStep_") != 3));
		Assert.True(Run(() => LocalRecords().Any(r => (string)r["type"] == "EnemyDamage"), 30));
		var used = (Dictionary<string, object>)LocalRecords().First(r => (string)r["type"] == "AllySkillActivate")["parameters"];
		Assert.Equal("skill_Slash", used["SkillName"]);
		Assert.Equal(new[] { foe.GetActorID() }, ((IEnumerable<string>)used["TargetIds"]).ToArray());
		var hit = (Dictionary<string, object>)LocalRecords().First(r => (string)r["type"] == "EnemyDamage")["parameters"];
		Assert.Equal(foe.GetActorID(), hit["ActorId"]);
		Assert.Equal(expected, hit["Damage"]);
		Assert.Equal(hp - expected, foe.GetBattlePower().Hp);
	}

	[Fact]
	public void StatusEffectsLandByRateAreResistedTickAtTheTurnsEndAndExpire()
	{
		StartManualBattle();
		IBattleActor me = Actor(0, 0), foe = Actor(1, 0);
		Powers(me, 20, 20, 200, 50);
		Powers(foe, 10, 10, 120, 0);
		foe.GetBattleStatus().Weaknesses.Clear();
		foe.GetBattleStatus().Resistances.Clear();
		// The success rate: the skill's rate plus the magic difference / 800; no magic on the target always lands, none on the actor never.
		Act(0, 0, "skill_PoisonSting", 1, 0);
		Assert.Equal(0.7f, Rate("CalcStatusSuccessRate"), 3);
		foe.GetBattleStatus().Resistances[SkillElement.Poison] = 1;
		Assert.Equal(0.525f, Rate("CalcStatusSuccessRate"), 3);
		me.GetBattlePower().Magic = 0;
		Assert.Equal(0f, Rate("CalcStatusSuccessRate"));
		foe.GetBattlePower().Magic = 0;
		Assert.Equal(1f, Rate("CalcStatusSuccessRate"));

		// Landing by the skill's effect rate: four resistance levels bring it to nothing, whatever the roll.
		foe.GetBattleStatus().Resistances[SkillElement.Poison] = 4;
		UnityEngine.Random.InitState(Seed(1, true));
		Rule("ApplyStatusEffect", true);
		Assert.False(foe.GetBattleStatus().HasStatus(StatusEffect.Poison));
		foe.GetBattleStatus().Resistances.Remove(SkillElement.Poison);
		UnityEngine.Random.InitState(Seed(60, false));
		Rule("ApplyStatusEffect", true);
		Assert.False(foe.GetBattleStatus().HasStatus(StatusEffect.Poison));
		UnityEngine.Random.InitState(Seed(60, true));
		Rule("ApplyStatusEffect", true);
		Assert.Equal(3, foe.GetBattleStatus().GetRestTurnNum(StatusEffect.Poison, 0));
		Assert.Contains(LocalRecords(), r => (string)r["type"] == "EnemyStatus");

		// A delaying debuff (trip: one action, one turn) pushes back one of the target's actions and drops it if it was chosen.
		CharacterActionStatus foeActs = foe.GetActionStatus();
		int charge = foeActs.ActionInfos.Values.Sum(x => x.RestTurnNum);
		foeActs.ActionSelectIndex = foeActs.ActionInfos.Keys.First();
		Act(0, 0, "skill_Trip", 1, 0);
		UnityEngine.Random.InitState(Seed(100, true));
		Rule("ApplyChargeTurns");
		Assert.Equal(charge + 1, foeActs.ActionInfos.Values.Sum(x => x.RestTurnNum));
		Assert.Equal(foeActs.ActionInfos.Count == 1 || foeActs.ActionInfos.First().Value.RestTurnNum > 0, !foeActs.IsActionSelect());
		Assert.Contains(LocalRecords(), r => (string)r["type"] == "EnemyDelay");

		// Ticks: poison takes its percent of the current HP, burn a flat value scaled by the fire ratio, regen heals; they add up.
		foe.GetBattlePower().Hp = foe.GetBattlePower().MaxHp = 200;
		object[] args = { false, 0, foe, null };
		Assert.True((bool)Rule("ProcessStatusAilments", args));
		Assert.Equal(190, foe.GetBattlePower().Hp);
		foe.GetBattleStatus().Weaknesses[SkillElement.Fire] = 1;
		foe.GetBattleStatus().AddStatus(Status(StatusEffect.Burn, 2, (SkillParameter.Value, 10)));
		foe.GetBattleStatus().AddStatus(Status(StatusEffect.Regen, 2, (SkillParameter.Value, 30)));
		Assert.True((bool)Rule("ProcessStatusAilments", args));
		Assert.True((bool)args[3]);
		Assert.Equal(190 - 9 - 15 + 30, foe.GetBattlePower().Hp);
		// Only the living are touched.
		foe.GetBattleStatus().AliveState = BattleAliveState.Flee;
		Assert.False((bool)Rule("ProcessStatusAilments", args));
		foe.GetBattleStatus().AliveState = BattleAliveState.Alive;

		// Through a real turn: the avatar's one-turn poison bites at the turn's end (on the HP left then), then runs out.
		foreach (int i in Enumerable.Range(0, EnemyNum()))
			foreach (var action in Actor(1, i).GetActionStatus().ActionInfos.Values) action.SkillID = "skill_Bite";
		me.GetBattleStatus().AddStatus(Status(StatusEffect.Poison, 1, (SkillParameter.Percent, 10)));
		me.GetBattleStatus().AddStatus(Status(StatusEffect.ParamUp, 2, (SkillParameter.Stat, Parameter.Defense), (SkillParameter.Percent, 50)));
		int turn = DungeonMng.GetInstance().GetCurrentTurnIndex();
		Assert.True(TapUntilDone("WinBMAI", () => BattleMng.GetInstance().GetPhase() != BattleMng.Phase.Select));
		Assert.True(Run(() => NextTurn(turn), 60), BattleState() + " " + BattleMng.GetInstance()?.GetPhase());
		var bite = (Dictionary<string, object>)LocalRecords().Last(r => (string)r["type"] == "AllyDamage")["parameters"];
		Assert.Equal(((int)bite["CurrentHp"] + (int)bite["Damage"]) / 10, bite["Damage"]);
		Assert.Equal(me.GetBattlePower().Hp, bite["CurrentHp"]);
		Assert.False(me.GetBattleStatus().HasStatus(StatusEffect.Poison));
		Assert.Equal(1, me.GetBattleStatus().GetRestTurnNum<Parameter>(StatusEffect.ParamUp, 0, Parameter.Defense));
	}

	[Fact]
	public void EscapeRateFollowsTheFastestOpponentAndTheRollDecides()
	{
		StartManualBattle();
		Powers(Actor(0, 0), 10, 10, 10, 30);
		foreach (int i in Enumerable.Range(0, EnemyNum())) Powers(Actor(1, i), 10, 10, 10, 10);
		Powers(Actor(1, 0), 10, 10, 10, 20);
		// 0.45 + the agility over the fastest opponent / 100, held between 0.2 and 0.8; an enemy runs from the avatars.
		Act(0, 0, "skill_Run", 0, 0);
		Assert.Equal(0.55f, Rate("CalcEscapeSuccessRate"), 3);
		Actor(0, 0).GetBattlePower().Agility = 100;
		Assert.Equal(0.8f, Rate("CalcEscapeSuccessRate"), 3);
		Actor(0, 0).GetBattlePower().Agility = 0;
		Assert.Equal(0.25f, Rate("CalcEscapeSuccessRate"), 3);
		Actor(1, 0).GetBattlePower().Agility = 90;
		Assert.Equal(0.2f, Rate("CalcEscapeSuccessRate"), 3);
		Actor(0, 0).GetBattlePower().Agility = 30;
		Actor(1, 0).GetBattlePower().Agility = 20;
		Act(1, 0, "skill_Run", 1, 0);
		Assert.Equal(0.35f, Rate("CalcEscapeSuccessRate"), 3);
		// The roll: below the rate the party retreats (step 92), else the try is logged as missed (step 93).
		Act(0, 0, "skill_Run", 0, 0);
		Assert.Equal(92, ActionStep(91, Seed(55, true)));
		Assert.Equal(93, ActionStep(91, Seed(55, false)));
		Call(Battle(), "ChangePhaseStep", 1);

		// The run skill in a real turn: the avatar flees, which ends the battle as won with the flee log.
		Actor(0, 0).GetActionStatus().ActionInfos[0].SkillID = "skill_Run";
		Actor(0, 0).GetBattlePower().Agility = 100;
		ChooseSkill("Run");
		Assert.True(Run(() => Actor(0, 0).GetBattleStatus().AliveState == BattleAliveState.Flee, 30));
		Assert.True(Run(() => LocalRecords().Any(r => (string)r["type"] == "EndBattleWin"), 30));
		Assert.Equal(BattleResult.Win, Call(Battle(), "GetBattleResult"));
		Assert.DoesNotContain(LocalRecords(), r => (string)r["type"] == "EndBattleLose");
	}

	[Fact]
	public void StealsAndCollectsTakeTheRightDropByRateOnce()
	{
		StartManualBattle();
		int k = EnemyNum() - 1;
		IBattleActor me = Actor(0, 0), foe = Actor(1, 0), down = Actor(1, k);
		var monster = DataLoader.GetData<MonsterData>(foe.GetActorID());
		Powers(me, 10, 10, 10, 60);
		Powers(foe, 10, 10, 10, 50);
		// Mug: a quarter of the drop rate plus 0.4% per agility point over the target, held between 5% and 25%.
		Act(0, 0, "skill_Mug", 1, 0);
		Assert.Equal((float)monster.DropRate / 4 + 0.04f, Rate("CalcMugSuccessRate", false), 3);
		Assert.Equal((float)monster.RareDropRate / 4 + 0.04f, Rate("CalcMugSuccessRate", true), 3);
		me.GetBattlePower().Agility = 200;
		Assert.Equal(0.25f, Rate("CalcMugSuccessRate", false), 3);
		me.GetBattlePower().Agility = 0;
		Assert.Equal(0.05f, Rate("CalcMugSuccessRate", false), 3);
		// Avatars have no drop rate: only the agility counts.
		Act(1, 0, "skill_Mug", 0, 0);
		Assert.Equal(0.2f, Rate("CalcMugSuccessRate", false), 3);

		// A mug that fails its roll takes nothing; one that passes takes the regular drop and leaves the enemy standing; there is then nothing left to take.
		var items = BattleAcquisitionData.Acquisition.IngredientItems;
		int before = items.Count;
		foe.StealType = BattleDropType.Normal;
		foe.CanDrop = true;
		Act(0, 0, "skill_Mug", 1, 0);
		Assert.Equal(130, ActionStep(80, Seed(5, false)));
		Assert.Equal(before, items.Count);
		// A mug hits as an attack, then goes on to the theft (the attack steps end at 45).
		Act(0, 0, "skill_Mug", 1, 0);
		Assert.Equal(80, ActionStep(45, 1));
		Assert.Equal(81, ActionStep(80, Seed(5, true)));
		Assert.Equal(monster.RegularCommonDrop, items.Last());
		Assert.False(foe.CanDrop);
		Assert.Equal(BattleAliveState.Alive, foe.GetBattleStatus().AliveState);
		Act(0, 0, "skill_Mug", 1, 0);
		Assert.Equal(130, ActionStep(80, Seed(5, true)));
		Assert.Equal(before + 1, items.Count);
		Assert.Contains(LocalRecords(), r => (string)r["type"] == "EnemyCollectMiss");

		// Collect on a knocked-out enemy: sure to take the drop of its type (overkilled and rare here), finishes it and pays its experience once more.
		var downData = DataLoader.GetData<MonsterData>(down.GetActorID());
		down.GetBattleStatus().ChangeAliveState(BattleAliveState.Knockout);
		down.GetBattlePower().Hp = -down.GetBattlePower().MaxHp;
		down.DropType = BattleDropType.None;
		down.CanDrop = true;
		Act(0, 0, "skill_Collect", 1, k);
		Assert.Equal(130, ActionStep(80, 1));
		Assert.Equal(before + 1, items.Count);
		down.DropType = BattleDropType.Rare;
		down.CanDrop = true;
		int exp = BattleAcquisitionData.Acquisition.Exp;
		Act(0, 0, "skill_Collect", 1, k);
		Assert.Equal(81, ActionStep(80, 1));
		Assert.Equal(downData.OverkillRareDrop, items.Last());
		Assert.True(down.Finished && down.Collected && down.Overkill);
		Assert.Equal(exp + downData.Experience, BattleAcquisitionData.Acquisition.Exp);
	}
	[Fact]
	public void PartyAiTakesTheReadyStrongAttackOnTheFirstStandingEnemyAndEnemiesPickAReadySkill()
	{
		StartManualBattle();
		CharacterActionStatus acts = Actor(0, 0).GetActionStatus();
		int strong = acts.ActionInfos.First(a => a.Value.SkillID == "skill_PowerStrike").Key, slash = acts.ActionInfos.First(a => a.Value.SkillID == "skill_Slash").Key;
		// Alone (no one to cover or heal), the warrior takes the strong attack while it is ready, else the plain one.
		Rule("SetupAllyActionByAI");
		Assert.Equal(strong, acts.ActionSelectIndex);
		Assert.Equal((1, 0), (acts.ActionTargetPartyIndex, acts.ActionTargetCharacterIndex));
		if (EnemyNum() > 1)
		{
			Actor(1, 0).GetBattleStatus().ChangeAliveState(BattleAliveState.Knockout);
			Rule("SetupAllyActionByAI");
			Assert.Equal((strong, 1), (acts.ActionSelectIndex, acts.ActionTargetCharacterIndex));
			Actor(1, 0).GetBattleStatus().ChangeAliveState(BattleAliveState.Alive);
		}
		acts.SetActionCharge(strong, 2);
		Rule("SetupAllyActionByAI");
		Assert.Equal((slash, 0), (acts.ActionSelectIndex, acts.ActionTargetCharacterIndex));

		// The enemies' choice (action phase step 0): each that can act takes one of its ready skills, aimed at an avatar; a bound one does not act.
		for (int i = 0; i < EnemyNum(); i++)
		{
			CharacterActionStatus e = Actor(1, i).GetActionStatus();
			e.ResetActionSelect();
			foreach (int a in e.ActionInfos.Keys) e.SetActionCharge(a, i == 0 ? 0 : a % 2);
		}
		Actor(1, 0).GetBattleStatus().AddStatus(Status(StatusEffect.Bind, 1));
		Assert.Equal(10, ActionStep(0, 1));
		Assert.False(Actor(1, 0).GetActionStatus().IsActionSelect());
		for (int i = 1; i < EnemyNum(); i++)
		{
			CharacterActionStatus e = Actor(1, i).GetActionStatus();
			Assert.True(e.IsActionSelect() && e.IsActionExecutable(e.ActionSelectIndex), "enemy " + i);
			Assert.Equal((0, 0), (e.ActionTargetPartyIndex, e.ActionTargetCharacterIndex));
		}
	}
}
