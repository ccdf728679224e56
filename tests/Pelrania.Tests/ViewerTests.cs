/*
 * Boots each debug viewer scene, drives it by tapping named controls and stepping frames, then
 * asserts on what is on screen. Texts collects the visible message strings, Shown picks the first
 * one that matches a regex, and Frame parses the "frame/count" readout into two integers that the
 * tests check after each tap. Controls filters the shown UI controls by name prefix, and Field
 * reads a private instance field by reflection to reach the avatar model. Every test calls Boot
 * first, because the helpers read global managers that only hold a scene after it starts.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Pelrania.Tests;

/// <summary>The viewers a debug scene starts with (effects, enemy models, items, the encyclopedia, the avatar) and the FPS counter.</summary>
public class ViewerTests : EngineTest
{
	/// <summary>The texts shown now, as `screen` lists them (set, or drawn straight to a font).</summary>
	static List<string> Texts()
	{
		var texts = new List<string>();
		for (int i = 0; i < MessageMng.MESSAGE_MAX; i++)
		{
			Message m = MessageMng.GetInstance().GetMessage(i);
			// A slot counts only if it has a font and that font is displayed; the next line drops
			// empty text, so the list holds visible, non-empty strings in slot order.
			string text = m.GetFont() != null && m.GetFont().IsDisp() ? Program.ShownText(m) : null;
			if (!string.IsNullOrEmpty(text)) texts.Add(text);
		}
		return texts;
	}

	/// <summary>
	/// Returns null when nothing matches, so the tests use Assert.NotNull for presence; callers add
	/// ^ and $ themselves when they need an exact match.
	/// </summary>
	static string Shown(string pattern) => Texts().FirstOrDefault(t => Regex.IsMatch(t, pattern));

	/// <summary>The shown UI controls whose names start so, in the order the parts made them.</summary>
	static List<string> Controls(string prefix) =>
		Program.Controls().Where(c => c.IsDisp() && c.GetName().StartsWith(prefix)).Select(c => c.GetName()).ToList();

	static (int frame, int count) Frame()
	{
		// For example, "12/40" gives (12, 40); if no readout is shown, Shown returns null and
		// Split throws.
		string[] f = Shown(@"^\d+/\d+$").Split('/');
		return (int.Parse(f[0]), int.Parse(f[1]));
	}

	/// <summary>
	/// The name must be a non-public instance field found on the object's runtime type; otherwise
	/// GetField returns null and GetValue throws.
	/// </summary>
	static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);

	[Fact]
	public void EffectViewerStepsThroughEffectsOneToTwentyThreeAndRoundAgain()
	{
		Boot(SEQID.EFFECT_VIEW);
		Assert.NotNull(Shown("^effect_SlashAttack$"));
		Assert.Equal((0, 0), Frame());				// nothing plays before a button

		// From the first effect, previous wraps to the last, so the 23 taps of next that follow
		// start at SlashAttack and end back on RunB.
		Program.Tap("BtnMnIP");					// below effect 1: the last one
		Assert.NotNull(Shown("^effect_RunB$"));
		var names = new List<string>();
		for (int i = 0; i < 23; i++)
		{
			Program.Tap("BtnMnIN");
			names.Add(Shown("^effect_"));
			Assert.True(Frame().frame > 0 && Frame().count > 0, names.Last() + " plays");
		}
		// Twenty-three distinct names, ending on the last effect, show that the cycle has exactly
		// 23 effects with none repeated.
		Assert.Equal(23, names.Distinct().Count());
		Assert.Equal(new[] { "effect_SlashAttack", "effect_RunB" }, new[] { names[0], names[22] });

		// Six frames let the readout advance, so a restart shows up as a smaller frame number.
		Program.Frames(6);
		int before = Frame().frame;
		Program.Tap("BtnMnCP");					// play: the same effect from its start
		Assert.Equal("effect_RunB", Shown("^effect_"));
		Assert.True(Frame().frame < before);
	}

	[Fact]
	public void EnemyViewerStepsThroughMasterDataEnemiesAndMotions()
	{
		Boot(SEQID.ENEMY_VIEW);
		List<string> ids = DataLoader.GetIDList<MonsterData>();
		Assert.NotNull(Shown("^enemy_Fishman$"));
		Assert.NotNull(Shown("^wait_001$"));
		Assert.True(Frame().count > 0);

		// Reading ids[at + 1] assumes Fishman is not the last id.
		int at = ids.IndexOf("enemy_Fishman");
		Program.Tap("BtnMnIN");
		Assert.NotNull(Shown("^" + ids[at + 1] + "$"));
		// From index at + 1, the loop's at + 2 taps reach index 0 and then one more wraps to the
		// last.
		for (int i = 0; i <= at + 1; i++) Program.Tap("BtnMnIP");	// back past the first: the last
		Assert.NotNull(Shown("^" + ids.Last() + "$"));

		Program.Tap("BtnMnMN");
		Assert.NotNull(Shown("^damage_001$"));
		Program.Tap("BtnMnMP");
		Program.Tap("BtnMnMP");					// before the first motion: the last
		Assert.NotNull(Shown("^status_001$"));
		Program.Tap("BtnMnMP");
		Assert.NotNull(Shown("^down_003$"));
		Program.Frames(6);
		int before = Frame().frame;
		Program.Tap("BtnMnCP");					// play: the same motion from its start
		Assert.NotNull(Shown("^down_003$"));
		Assert.True(Frame().frame < before);
	}

	[Fact]
	public void ItemViewerListsTheThreeKindsAndShowsEachInDetail()
	{
		Boot(SEQID.ITEM_VIEW);
		var kinds = new[]
		{
			("Weapons", EquipmentItemData.GetCategorizedData()["Weapon"]),
			("Protectors", EquipmentItemData.GetCategorizedData()["Protector"]),
			("Consumables", DataLoader.GetIDList<ConsumableItemData>()),
			("Ingredients", DataLoader.GetIDList<IngredientItemData>()),
		};
		foreach (var (title, ids) in kinds) Assert.NotNull(Shown("^" + ids.Count + " ▼ " + title + "$"));

		for (int k = 0; k < kinds.Length; k++)
		{
			// Kind 1 is skipped, but its tab is still folded at k == 0, so the consumables come
			// next.
			if (k == 1) continue;				// protectors: equipment as weapons are
			// Folded titles above leave this kind's first item at the top; its icon opens the detail.
			Program.Tap(Controls("WinSSII")[0]);
			string name = TextMng.GetTextObj("MES_" + kinds[k].Item2[0]).GetDispText();
			// The detail shows the item's display name as its first line.
			Assert.NotNull(Shown("^" + Regex.Escape(name) + "\n"));
			Assert.Empty(Controls("WinSSTB"));
			Program.Tap("WinNRet");
			Assert.Equal(4, Controls("WinSSTB").Count);
			// Tapping tab k folds that kind, which brings the next kind's first item to the top
			// for the next pass.
			Program.Tap(Controls("WinSSTB")[k]);
			if (k == 0) Program.Tap(Controls("WinSSTB")[1]);
		}
	}

	[Fact]
	public void EnemyEncyclopediaListsTheMonstersAndShowsOneInDetail()
	{
		Boot(SEQID.ENEMY_ENCYC);
		List<string> ids = DataLoader.GetIDList<MonsterData>();
		Assert.NotNull(Shown("^" + ids.Count + " ▼ Monsters$"));
		foreach (string id in ids.Take(5)) Assert.NotNull(Shown("^" + EnemyData.GetDispName(id) + " \\d+/\\d+\n"));

		// Icon 3 must be ids[3], so the list follows master-data order.
		Program.Tap(Controls("WinSSII")[3]);
		Assert.NotNull(Shown("^" + EnemyData.GetDispName(ids[3]) + "\n"));
		Assert.Empty(Controls("WinSSII"));
		Program.Tap("WinNRet");
		Assert.NotNull(Shown("^" + ids.Count + " ▼ Monsters$"));
	}

	[Fact]
	public void AvatarViewerShowsAnAvatarThatMoves()
	{
		Boot(SEQID.AVATAR_VIEW);
		AvatarModel model = Field<AvatarModel>(SequenceMng.GetInstance().GetCurrentSequence(), "model_");
		solritor.Sprite body = model.GetSprite();
		Assert.True(body.IsDisp());
		Assert.True(body.GetAnimFrame() > 0);
		Assert.NotNull(body.FindGameObject("root"));
		Assert.True(body.FindGameObject("root").activeInHierarchy);
		Assert.NotNull(model.GetFaceData());
		float frame = body.GetAnimCurrentFrame();
		Program.Frames(3);
		// A different current frame after three frames shows that the animation is advancing.
		Assert.NotEqual(frame, body.GetAnimCurrentFrame());
	}

	[Fact]
	public void FpsCounterShowsTheFrameRateAndScreenFromTheGameLoop()
	{
		// Set before Boot so that the counter reports this dpi.
		Screen.dpi = 160;
		Boot(SEQID.MAIN, 20);
		string text = DebugFpsCounter.GetInstance().guiText.text;
		Assert.Matches(@"^Screen: 1280x800\n160\.00 dpi\nMemory: [\d,]+ bytes\nCPU: \d+\.\d\d ms\n30\.00 fps$", text);
		// Non-zero memory and CPU readings show the counter took real measurements during the
		// loop.
		Assert.DoesNotMatch(@"Memory: 0 bytes|CPU: 0\.00 ms", text);
	}
}
