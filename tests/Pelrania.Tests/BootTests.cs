/*
 * Boots the title sequence with Unity debug output captured from stderr, then requires the title
 * menu to show and no exception text in the log.
 */
using Xunit;

namespace Pelrania.Tests;

/// <summary>GameMain's boot through the frame loop, as the host runs it.</summary>
public class BootTests : ServerTest
{
	[Fact]
	public void TitleBootsWithoutAnExceptionAndShowsItsMenu()
	{
		var log = new StringWriter();
		TextWriter stderr = Console.Error;
		Console.SetError(log);
		UnityEngine.Debug.enabled = true;
		try
		{
			Boot(SEQID.TITLE);
			Assert.Equal(SEQID.TITLE, Current());
			Assert.True(RunUntil(() => Shown("WinTMSta")));
		}
		finally
		{
			// Restored in finally so a failed assertion leaves no later test with logging on or
			// stderr redirected.
			UnityEngine.Debug.enabled = false;
			Console.SetError(stderr);
		}
		Assert.DoesNotContain("Exception", log.ToString());
	}
}
