/*
 * A static front for a single SpotMngImpl. Create builds it, Destroy drops it, and the load, query
 * and unload calls forward to it.
 */
namespace Pelrania
{
    public class SpotMng
    {
        //--- プロパティ宣言 ---

        private static SpotMngImpl impl_;

        public static void Create()
        {
            // A second Create logs an error and keeps the existing instance and its loaded data.
            if (null != impl_)
            {
                solritor.Debug.Error( "シングルトンオブジェクトSpotMngImplを多重生成" );
                return;
            }

            impl_ = new SpotMngImpl();
        }

        //終了
        public static void Destroy()
        {
            if (null == impl_)
            {
                return;
            }

            // Only clears the reference. The spot list and the asset are freed by UnloadData, not
            // here.
            impl_ = null;
        }

        public static SpotMngImpl GetImplement()
        {
            return impl_;
        }

        //--- メソッド定義 ---

        //初期化処理
        private void Init()
        {

        }


        //終了処理
        private void Term()
        {

        }


        // 読込
        public static void LoadData()
        {
            // The forwarders dereference impl_ directly, so Create must have run and Destroy must
            // not have.
            impl_.LoadData();
        }

        // 破棄
        public static void UnloadData()
        {
            impl_.UnloadData();
        }

        // 読込が終了しているか
        public static bool IsDataLoaded()
        {
            return impl_.IsDataLoaded();
        }

        // スポットセットデータの参照
        public static SpotSetData GetSpotSetData(string mapName)
        {
            return impl_.GetSpotSetData(mapName);
        }

    } // class SpotMng
}
