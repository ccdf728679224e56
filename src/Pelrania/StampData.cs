/*
 * Recognises stamp IDs: IsValidID accepts only non-empty strings that start with "stamp_",
 * ignoring case.
 */
using System;

namespace Pelrania
{
    public class StampData
    {
        //--- プロパティ宣言 ---

        // コンストラクタ
        public StampData()
        {

        }

        public static bool IsValidID( string id )
        {
            if (string.IsNullOrEmpty(id))
                return false;
            else
                return id.StartsWith("stamp_", StringComparison.OrdinalIgnoreCase);
        }

        //--- メソッド定義 ---
    }
}
