/*
 * Static front for the player power table: Create makes one PlayerPowerMngImpl, and the data calls
 * forward straight to it. Those forwarding calls dereference the instance directly, so Create must
 * come first. Destroy only clears the reference, letting a later Create build a fresh instance.
 */
namespace Pelrania
{
public class PlayerPowerMng
{
    static private PlayerPowerMngImpl impl_;
    public PlayerPowerMng()
    {
    }

    static public void Create()
    {
        if (impl_ != null)
        {
            // A repeated Create logs an error and keeps the existing instance, along with whatever
            // data it has loaded.
            solritor.Debug.Error("シングルトンオブジェクトPlayerPowerMngImplを多重生成");
            return;
        }
        impl_ = new PlayerPowerMngImpl();
    }
    
    //------------------------------------
    static public void Destroy()
    {
        if (impl_ == null)
        {
            return;
        }
        impl_ = null;
    }

    static public PlayerPowerMngImpl GetImplement()
    {
        return impl_;
    }

    //------------------------------------
    void Init()
    {}

    //------------------------------------
    void Term()
    {}

    // ========================================
    static public void            LoadData()
    {
        impl_.LoadData();
    }

    // ========================================
    static public void            UnloadData()
    {
        impl_.UnloadData();
    }

    // ========================================
    static public bool            IsDataLoaded()
    {
        return impl_.IsDataLoaded();
    }

    // ========================================
    static public PlayerPowerSetData GetPowerSetData( PlayerJob job )
    {
        return impl_.GetPowerSetData( job );
    }

    static public PlayerPowerData GetPowerData( PlayerJob job, int level )
    {
        return impl_.GetPowerData( job, level );
    }

}
}
