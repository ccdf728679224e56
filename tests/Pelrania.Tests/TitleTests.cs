using Xunit;

namespace Pelrania.Tests;

/// <summary>The title: connection, data loading, log-in and where Start leads.</summary>
public class TitleTests : ServerTest
{
	[Fact]
	public void SavedPlayerLogsInAndGoesToTown()
	{
		string id = RegisterPlayer("Mage");
		Assert.True(StartFromTitle(SEQID.TOWN));
		Assert.Equal(id, PlayerMng.GetInstance().MyPlayer.PlayerID);
		Assert.Equal(PlayerJob.Mage, PlayerMng.GetInstance().MyPlayer.Job);
	}

	[Fact]
	public void NewDeviceGoesToAvatarCreation()
	{
		GameSave.Clear();
		Assert.True(StartFromTitle(SEQID.AVATAR_EDIT));
	}
}
