/// <summary>
/// Groups a job's level entries. A new instance defaults to PlayerJob.Warrior with no array.
/// PreDestroy calls PreDestroy on each non-null entry before clearing the array, so tearing down a
/// set also releases its entries' stats.
/// </summary>
public class PlayerPowerSetData
{
    public PlayerPowerSetData()
    {
        Init();
    }
    public void PreDestroy()
    {
        Term();
    }

    // ========================================
    public PlayerJob Job{ get; set; }
    public PlayerPowerData[] Powers{ get; set; }

    // ========================================
    private void Init()
    {
        Job    = PlayerJob.Warrior;
        Powers = null;
    }

    private void Term()
    {
        if (Powers != null)
        {
            for (int i = 0; i < Powers.Length; ++i)
            {
                if (Powers[i] != null)
                {
                    Powers[i].PreDestroy();
                    Powers[i] = null;
                }
            }
            Powers = null;
        }
    }
}
