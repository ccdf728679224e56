/*
 * Loads the spot table from a binary resource and keeps it as a list of SpotSetData, one per map,
 * each holding that map's SpotData entries. LoadData reads the asset once, then parses a fixed
 * header followed by a spot block. UnloadData empties the list and releases the asset so a later
 * load starts over. GetSpotSetData looks up sets by map name in whatever the list holds.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pelrania
{
    public class SpotMngImpl
    {
        //---定数宣言---
        private const uint FORMAT_VERSION = 0;
        /// <summary>
        /// Packs four characters, one per byte, with the first in the lowest byte. ReadHeader
        /// compares the file's first word against it.
        /// </summary>
        private const uint FORMAT_ID_SPT = 'S' + ((uint)'P' << 8) + ((uint)'T' << 16) + ((uint)'D' << 24);

        //---プロパティ宣言---
        public TextAsset asset_;
        private List<SpotSetData> spotSetDataList_;


        //--- メソッド宣言 ---
        public SpotMngImpl()
        {
            Init();
        }

        //--- メソッド定義 ---

        //初期化処理
        private static string g_dataPath = "database/Spot.bin";

        private void Init()
        {
            spotSetDataList_ = new List<SpotSetData>();
            solritor.Debug.Assert(null != spotSetDataList_);

        }


        //終了処理
        private void Term()
        {
            UnloadData();
        }


        //一覧テーブルの読み込み.
        public void LoadData()
        {
            // Does nothing when an asset is already held, so repeated calls do not append a second
            // copy of the sets.
            if (asset_ == null)
            {
                string path = GetFilePath();
                if (path != null)
                {
                    asset_ = Resources.Load(path) as TextAsset;
                    BinaryReader reader = new BinaryReader(asset_.bytes);
                    // Read's result is not checked. If the header does not match, the list stays
                    // empty while asset_ is still set, so IsDataLoaded reports true.
                    Read(reader);
                }
            }
        }


        //データ.
        public void UnloadData()
        {
            DeleteSpotSetDataAll();

            if (asset_ != null)
            {
                // asset_ is cleared after unloading, so IsDataLoaded reports false and a
                // later LoadData reloads.
                Resources.UnloadAsset(asset_);
                asset_ = null;
            }
        }


        //データの読み込みが終了しているかどうかを返す.
        public bool IsDataLoaded()
        {
            if (asset_ == null)
                return false;
            else
                return true;
        }


        //ファイルへのパスを得る
        string GetFilePath()
        {
            return g_dataPath;
        }


        // バイナリの読込
        private bool Read(BinaryReader reader)
        {
            if (ReadHeader(reader) == false) return false;

            if (ReadSpotBlock(reader) == false) return false;

            return true;
        }

        // ヘッダブロック
        private bool ReadHeader(BinaryReader reader)
        {
            // The header is four 32-bit words: ID, total size, version and a reserved word. The
            // size must equal the whole asset's byte count, so a file of any other length fails.
            uint id = reader.ReadU32();
            uint size = reader.ReadU32();
            uint version = reader.ReadU32();
            uint reserve = reader.ReadU32();

            // ヘッダチェック
            if (id != FORMAT_ID_SPT) return false;

            // バージョンチェック
            if (version != FORMAT_VERSION) return false;

            // サイズチェック
            if (size != asset_.bytes.Length) return false;

            return true;
        }

        // スポットブロック
        private bool ReadSpotBlock(BinaryReader reader)
        {
            // 予約領域
            uint reserve = reader.ReadU32();


            // スポットセットデータの個数
            int num_spot_set = (int)reader.ReadU32();
            // Each set holds a map name, padding to a 4-byte boundary, a spot count, then that
            // many spot records. The set is added to the list before its fields are filled. It
            // gets MapName and Spots only after all its spots are read.
            for (int set_count = 0; set_count < num_spot_set; set_count++)
            {
                // スポットセットデータ
                SpotSetData spotSetData = new SpotSetData();
                solritor.Debug.Assert(null != spotSetData);
                spotSetDataList_.Add(spotSetData);

                // スポットセットデータのマップ名
                string mapName = reader.ReadStringData();
                reader.SeekToAlignment(4);

                // スポットの個数
                int num_spot = reader.ReadS32();

                // スポットデータバッファ
                SpotData[] spots = new SpotData[num_spot];
                solritor.Debug.Assert(null != spots);

                for (int spot_count = 0; spot_count < num_spot; spot_count++)
                {
                    SpotData spotData = new SpotData();
                    solritor.Debug.Assert(null != spotData);
                    spots[spot_count] = spotData;

                    // Each spot record opens with a 32-bit word that is read and discarded, which
                    // keeps the reader in step.
                    reader.ReadU32();

                    bool is_context = false;

                    // コンテキストID
                    uint context_id = reader.ReadU32();
                    // A non-zero context ID is the only sign that a name string follows the
                    // rectangle. With zero, no string is read and SpotName stays null.
                    if (context_id != 0)
                    {
                        is_context = true;
                    }

                    // 拠点タイプ
                    SpotType spot_type = (SpotType)reader.ReadS32();

                    // シーン矩形
                    Rect rect = Rect.MinMaxRect(0f, 0f, 0f, 0f);
                    // Starting from a zero rectangle and setting the fields in this order, each
                    // min and max lands where read. Setting xMin first keeps xMax at 0, and
                    // setting xMax afterwards fixes the width.
                    rect.xMin = (float)reader.ReadS32();
                    rect.yMin = (float)reader.ReadS32();
                    rect.xMax = (float)reader.ReadS32();
                    rect.yMax = (float)reader.ReadS32();

                    // 拠点名
                    string spot_name = null;
                    if (is_context == true)
                    {
                        spot_name = reader.ReadStringData();
                    }
                    // Padding is skipped whether or not a name was read.
                    reader.SeekToAlignment(4);

                    spotData.SpotType = spot_type;
                    spotData.SpotName = spot_name;
                    spotData.Rect = rect;

                } // for (int spot_count = 0; spot_count < num_spot; spot_count++)

                spotSetData.MapName = mapName;
                spotSetData.Spots = spots;

            } // for( int set_count = 0; set_count < num_spot_set; set_count++)

            return true;
        }


        // スポットセットデータの解放
        private void DeleteSpotSetDataAll()
        {
            // Empties the list from the front, letting each set release its spots through
            // PreDestroy before it is removed.
            while (spotSetDataList_.Count > 0)
            {
                if (null != spotSetDataList_[0])
                {
                    spotSetDataList_[0].PreDestroy();
                    spotSetDataList_[0] = null;
                }

                spotSetDataList_.RemoveAt(0);
            }

            solritor.Debug.Assert(spotSetDataList_.Count <= 0);
        }


        // スポットセットデータの参照
        public SpotSetData GetSpotSetData(string mapName)
        {
            // A linear search that returns the first set with that map name. It returns null when
            // none match, including before any load.
            for (int i = 0; i < spotSetDataList_.Count; i++)
            {
                if ((null != spotSetDataList_[i])
                  && (spotSetDataList_[i].MapName == mapName))
                {
                    return spotSetDataList_[i];
                }
            }

            return null;

        }
    } // class SpotMngImpl
}
