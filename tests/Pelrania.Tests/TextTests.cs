using Xunit;

namespace Pelrania.Tests;

/// <summary>Text from the table, shown through MessageMng and solritor.Font.</summary>
public class TextTests : EngineTest
{
	/// <summary>The messages shown on screen now, with their text.</summary>
	public static List<string> Shown()
	{
		var texts = new List<string>();
		for (int i = 0; i < MessageMng.MESSAGE_MAX; i++)
		{
			Message m = MessageMng.GetInstance().GetMessage(i);
			if (m.GetFont().IsDisp() && !string.IsNullOrEmpty(m.GetText())) texts.Add(m.GetText());
		}
		return texts;
	}

	[Fact]
	public void MainSequenceShowsTheWelcomeTextFromTheTable()
	{
		Boot(SEQID.MAIN);
		Assert.Equal("Hello, world!", TextMng.GetTextObj("MES_Title").GetDispText());
		Assert.Equal(new[] { "Hello, world!" }, Shown());
	}
}
