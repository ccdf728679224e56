/// <summary>
/// Holds one level's base stats for a job. A new instance starts at level 0 with no BattlePower,
/// and PreDestroy calls PreDestroy on the held BattlePower, if any, and then clears it.
/// </summary>
public class PlayerPowerData
{
    public PlayerPowerData()
    {
        Init();
    }
    public void PreDestroy()
    {
        Term();
    }

    // ========================================
    public int Level { get; set; }
    public BattlePower BasePower { get; set; }

    // ========================================
    private void Init()
    {
        Level     = 0;
        BasePower = null;
    }

    private void Term()
    {
        if (BasePower != null)
        {
            BasePower.PreDestroy();
            BasePower = null;
        }
    }
}
