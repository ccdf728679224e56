/*
 * Drives dialogs and fades after booting the main sequence, stepping frames by hand: a yes/no
 * dialog is answered by tapping its first item button, and a four-frame fade is checked halfway
 * and at its end through the vertex alpha of the fade mesh.
 */
using UnityEngine;
using Xunit;

namespace Pelrania.Tests;

/// <summary>Dialogs through DialogWindowMng, answered by taps through UIMng; fades through FadeMng.</summary>
public class DialogTests : EngineTest
{
	[Fact]
	public void YesNoDialogIsAnsweredByATapOnItsButton()
	{
		Boot(SEQID.MAIN);
		DialogWindow dlg = DialogWindowMng.GetInstance().CreateDialogWindow();
		dlg.StartDialog(DialogWindow.DlgType.YesNo, "MES_Title");
		Program.Frames(20);
		Assert.Contains("Hello, world!", TextTests.Shown());

		// The dialog's item buttons (WinDlIt_<n>), yes then no: yes decides.
		List<string> items = Program.Controls().Where(c => c.IsDisp() && c.GetName().StartsWith("WinDlIt_")).Select(c => c.GetName()).ToList();
		Assert.Equal(2, items.Count);
		Program.Tap(items[0]);
		Program.Frames(20);
		Assert.True(dlg.IsDialogEnd());
		Assert.Equal(DialogWindow.DlgResult.Decide, dlg.GetDialogResult());
	}

	[Fact]
	public void FadeRunsToItsEnd()
	{
		Boot(SEQID.MAIN);
		Mesh screen = GameObject.Find("FadeBg_").GetComponent<MeshFilter>().mesh;
		FadeMng.GetInstance().StartFade(1f, 4);
		Program.Frames(2);
		Assert.True(FadeMng.GetInstance().IsFading());
		// Two of the four frames gives half of the target alpha 1.
		Assert.Equal(0.5f, screen.colors[0].a, 3);
		Program.Frames(2);
		Assert.False(FadeMng.GetInstance().IsFading());
		Assert.Equal(1f, screen.colors[0].a, 3);
	}
}
