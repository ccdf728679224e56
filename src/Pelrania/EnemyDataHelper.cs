/*
 * Maps each enemy model animation type to its clip name and whether that clip loops, using one
 * fixed static table searched in order.
 */
using System;
using Object = System.Object;

namespace Pelrania
{
    /// <summary>
    /// 敵データのヘルパークラス
    /// </summary>
    public class EnemyDataHelper
    {
        /// <summary>
        /// モデルアニメ情報
        /// </summary>
        public struct ModelAnimInfo
        {
            /// <summary>
            /// Plain value type, so an entry returned by the search is a copy and changing it does
            /// not alter the table.
            /// </summary>
            public EnemyModel.AnimType  animType;
            public string               animName;
            public bool                 isLoop;

            public ModelAnimInfo( EnemyModel.AnimType _animType, string _animName, bool _isLoop ) {
                animType    = _animType;
                animName    = _animName;
                isLoop      = _isLoop;
            }
        }

        /// <summary>
        /// モデルアニメ情報一覧
        /// </summary>
        static private ModelAnimInfo[] g_modelAnimInfoList = new ModelAnimInfo[] {
            new ModelAnimInfo(  EnemyModel.AnimType.Wait        ,   "wait_001"      , true ),
            new ModelAnimInfo(  EnemyModel.AnimType.Damage      ,   "damage_001"    , false ),
            new ModelAnimInfo(  EnemyModel.AnimType.Down        ,   "down_002"      , false ),
            new ModelAnimInfo(  EnemyModel.AnimType.DownDamage  ,   "down_003"      , false ),
            new ModelAnimInfo(  EnemyModel.AnimType.Status      ,   "status_001"    , true ),
        };

        /// <summary>
        /// モデルアニメの検索
        /// </summary>
        static public ModelAnimInfo SearchModelAnimInfoByAnimType( EnemyModel.AnimType animType )
        {
            // A linear scan returns the first entry whose type matches; each listed type appears
            // once, so order matters only if a type is added twice.
            for( int i = 0; i < g_modelAnimInfoList.Length; i++ )
            {
                if( g_modelAnimInfoList[i].animType == animType ) {
                    return g_modelAnimInfoList[i];
                }
            }
            // Any type not in the table falls back to the first entry, the looping "wait_001"
            // clip.
            return g_modelAnimInfoList[0];
        }
    }
}
