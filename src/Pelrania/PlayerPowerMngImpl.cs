/*
 * Loads per-job base stat tables from a binary resource and answers stat queries for a job at a
 * given level. LoadData pulls the TextAsset once, and Read checks the header before filling
 * powerSetDataList_ with one set of level entries per job. UnloadData tears the list down through
 * PreDestroy and releases the asset. IsDataLoaded reflects only whether the asset reference is
 * held. GetPowerData returns the stored entry for an exact level, the nearest entry outside the
 * table, or a newly built blend of the two neighbouring levels.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Pelrania
{
public class PlayerPowerMngImpl
{
    const uint FORMAT_VERSION     = 0;
    const uint FORMAT_ID_PWR      = 0x44525750;
    /// <summary>
    /// Non-null means loaded; LoadData does nothing while it is set.
    /// </summary>
    public    TextAsset                  asset_;
    static private string g_dataPath = "database/PlayerPower.bin";
    private List<PlayerPowerSetData> powerSetDataList_;

    public PlayerPowerMngImpl()
    {
        Init();
    }

    //------------------------------------
    private void Init()
    {
        powerSetDataList_ = new List<PlayerPowerSetData>();
        solritor.Debug.Assert(powerSetDataList_ != null);
    }

    //------------------------------------
    private void Term()
    {
        UnloadData();
    }

    // ========================================
    public void LoadData()
    {
        if (asset_ == null)
        {
            string path = GetFilePath();
            if ( path != null )
            {
                // Loaded only when no asset is held, so reloading needs UnloadData first.
                asset_ = Resources.Load( path ) as TextAsset;
                BinaryReader reader = new BinaryReader( asset_.bytes );
                Read ( reader );
            }
        }
    }

    // ========================================
    public void UnloadData()
    {
        // Sets are torn down before the asset is released; with nothing loaded this simply finds
        // an empty list.
        DeletePowerSetDataAll();
        if (asset_ != null)
        {
            // asset_ is reset here, so IsDataLoaded reports false and a later LoadData
            // will reload.
            Resources.UnloadAsset(asset_);
            asset_ = null;
        }
    }

    // ========================================
    public bool IsDataLoaded()
    {
        return asset_ != null;
    }

    // ========================================
    private string GetFilePath()
    {
        return g_dataPath;
    }

    // ========================================
    private bool Read( BinaryReader reader )
    {
        if ( ReadHeader( reader ) == false )
        {
            return false;
        }

        if ( ReadPowerBlock( reader ) == false )
        {
            return false;
        }
        return true;
    }
    //-------------------------------------------
    private bool ReadHeader( BinaryReader reader )
    {
        // The header is four unsigned 32-bit words: tag, total byte size, format version and
        // header size. The tag must equal FORMAT_ID_PWR, the version must be 0, and the total size
        // must equal the asset's byte length, so a truncated or padded file is refused.
        uint block0_fourCC       = reader.ReadU32();
        uint block0_totalSize    = reader.ReadU32();
        uint block0_formatVer    = reader.ReadU32();
        uint block0_headerSize   = reader.ReadU32();

        if ( block0_fourCC != PlayerPowerMngImpl.FORMAT_ID_PWR )
        {
            return false;
        }

        if ( block0_formatVer != PlayerPowerMngImpl.FORMAT_VERSION )
        {
            return false;
        }

        if ( block0_totalSize != asset_.bytes.Length )
        {
            return false;
        }
        return true;
    }

    //-------------------------------------------
    private bool ReadPowerBlock( BinaryReader reader )
    {
        // The power block opens with its own four-byte tag, followed by the count of job sets.
        uint block1_fourCC = reader.ReadU32();

        int powerMax = (int)reader.ReadU32();
        for ( int i = 0 ; i < powerMax ; ++i )
        {
            PlayerPowerSetData powerset = new PlayerPowerSetData();
            solritor.Debug.Assert( powerset != null );
            // The set is listed first; its Job and Powers are assigned only after its entry loop
            // finishes.
            powerSetDataList_.Add( powerset );

            // The job name is matched to PlayerJob ignoring case, so "warrior" and "WARRIOR" both
            // give PlayerJob.Warrior. A name with no matching member makes Enum.Parse throw.
            string data_name = reader.ReadStringData();
            PlayerJob job = (PlayerJob)Enum.Parse(typeof(PlayerJob), data_name, true);

            // The entry count after the name sits on a 4-byte boundary, so the reader is realigned
            // before reading it.
            reader.SeekToAlignment( 4 );
            int powerNum = reader.ReadS32();
            PlayerPowerData[] powers = new PlayerPowerData [ powerNum ];
            solritor.Debug.Assert( powers != null );

            for ( int j = 0 ; j < powerNum ; ++j )
            {
                PlayerPowerData power = new PlayerPowerData();
                solritor.Debug.Assert( power != null );
                powers[ j ] = power;

                // Each entry is six signed 32-bit values: level, HP, attack, defense, magic and
                // agility. MaxHp is not stored and starts equal to HP.
                int level = reader.ReadS32();
                BattlePower basePower = new BattlePower();
                solritor.Debug.Assert( basePower != null );
                basePower.Hp      = reader.ReadS32();
                basePower.MaxHp   = basePower.Hp;
                basePower.Attack  = reader.ReadS32();
                basePower.Defense = reader.ReadS32();
                basePower.Magic   = reader.ReadS32();
                basePower.Agility = reader.ReadS32();
                
                power.Level     = level;
                power.BasePower = basePower;
            }
            powerset.Job    = job;
            powerset.Powers = powers;
        }
        return true;
    }
    // ========================================
    private void DeletePowerSetDataAll()
    {
        // Index 0 is removed each time, after PreDestroy on the set, which in turn releases its
        // level entries and their BattlePower values.
        while ( powerSetDataList_.Count > 0 )
        {
            if ( powerSetDataList_[ 0 ] != null )
            {
                powerSetDataList_[ 0 ].PreDestroy();
                powerSetDataList_[ 0 ] = null;
            }
            powerSetDataList_.RemoveAt( 0 );
        }
        solritor.Debug.Assert( powerSetDataList_.Count <= 0 );
    }

    // ========================================
    public PlayerPowerSetData GetPowerSetData( PlayerJob job )
    {
        // A linear scan: if the file lists a job twice the first set wins, and an unknown job or
        // an empty list gives null.
        for ( int i = 0 ; i < powerSetDataList_.Count ; ++i )
        {
            if ( powerSetDataList_[ i ] != null && powerSetDataList_[ i ].Job == job )
            {
                return powerSetDataList_[ i ];
            }
        }
        return null;
    }

    // ========================================
    public PlayerPowerData GetPowerData( PlayerJob job, int level )
    {
        PlayerPowerSetData data = GetPowerSetData ( job );
        if ( data != null )
        {
            PlayerPowerData powerfind = null;
            // An exact level match returns the stored entry itself, so changes to it alter the
            // table.
            for ( int i = 0 ; i < data.Powers.Length ; ++i )
            {
                if ( data.Powers[ i ].Level == level )
                {
                    powerfind = data.Powers[ i ];
                    break;
                }
            }
            if ( powerfind != null )
            {
                return powerfind;
            }

            // 補完計算.
            PlayerPowerData low = null;
            // low becomes the highest entry at or below level, and high the lowest entry above it.
            // Example: entries at 10 and 20 with level 14 give low 10 and high 20.
            int lowLevel        = int.MinValue;
            for ( int i = 0 ; i < data.Powers.Length ; ++i )
            {
                if ( data.Powers[ i ].Level <= level &&
                     data.Powers[ i ].Level >  lowLevel )
                {
                    low      = data.Powers[ i ];
                    lowLevel = data.Powers[ i ].Level;
                }
            }
            PlayerPowerData high = null;
            int hightLevel       = int.MaxValue;
            for ( int i = 0 ; i < data.Powers.Length ; ++i )
            {
                if ( data.Powers[ i ].Level > level &&
                     data.Powers[ i ].Level <  hightLevel )
                {
                    high      = data.Powers[ i ];
                    hightLevel = data.Powers[ i ].Level;
                }
            }
            // Outside the table the nearest end is returned as stored: with entries 10 and 20,
            // level 5 gives the level-10 entry and level 30 the level-20 entry. An empty Powers
            // array leaves both null and yields null.
            if ( low == null )
            {
                return high;
            }
            else if ( high == null )
            {
                return low;
            }
            else
            {
                powerfind = new PlayerPowerData();
                solritor.Debug.Assert( powerfind != null );
                BattlePower basePower = new BattlePower();
                solritor.Debug.Assert( basePower != null );
                if ( high.Level-low.Level > 0 )
                {
                    // Example: low 10, high 20 and level 14 pass t = 4 and max_t = 10 to
                    // Interpolate. The result is a new object and is not kept in the table.
                    float t = level - low.Level;
                    float max_t = high.Level - low.Level;
                    basePower.Interpolate( low.BasePower, high.BasePower, t, max_t );
                }
                else
                {
                    basePower.CopyFrom( low.BasePower );
                }
                powerfind.BasePower = basePower;
                return powerfind;
            }
        }
        return null;
    }
}
}
