/// <summary>
/// A static lookup table from SpotType to naming strings: a message name, the fragment that
/// ShopDataHelper.GetShopID puts after "shop_", and a banner name. Empty strings appear where a
/// spot has no shop fragment or no banner. SearchSpotInfoBySpotType scans the table in order and
/// returns the first row with the matching type. A type not listed falls back to row 0, the None
/// row, so callers get empty names rather than an exception. For example, Alchemist yields the shop
/// fragment "Alchemist" and the banner "town_Common_banner_alchemist", while Bazaar has a banner
/// but no shop fragment.
/// </summary>
public class SpotDataHelper
{
    public SpotDataHelper(){
    }

    public struct SpotInfo
    {
        public SpotType spotType;
        public string msgName; // スポットテキスト
        public string shopNetName; // ショップ名に使われる文字列
        public string shopBannerName; // ショップのバナーに使われる名前

        public SpotInfo(SpotType _spotType, string _msgName, string _shopNetName, string _shopBannerName)
        {
            spotType = _spotType;
            msgName = _msgName;
            shopNetName = _shopNetName;
            shopBannerName = _shopBannerName;
        }

    }  // SpotInfo

    private static SpotInfo[] g_spotInfoList = {
        new SpotInfo(SpotType.None         , "None", string.Empty, string.Empty),
        new SpotInfo(SpotType.GoodsShop    , "GoodsShop", "ItemShop", "town_Common_banner_itemstore"),
        new SpotInfo(SpotType.Alchemist    , "Alchemist", "Alchemist", "town_Common_banner_alchemist"),
        new SpotInfo(SpotType.HidingShop   , "HidingShop", string.Empty, string.Empty),
        new SpotInfo(SpotType.Blacksmith   , "Blacksmith", "WorkShop", "town_Common_banner_workshop"),
        new SpotInfo(SpotType.Bazaar       , "Bazaar", string.Empty, "town_Common_banner_itemexchange"),
        new SpotInfo(SpotType.Bank         , "Bank", string.Empty, "town_Common_banner_bank"),
        new SpotInfo(SpotType.Guild        , "Guild", string.Empty, "town_Common_banner_guild"),
        new SpotInfo(SpotType.Church       , "Church", string.Empty, "town_Common_banner_church"),
        new SpotInfo(SpotType.BulletinBoard, "BulletinBoard", string.Empty, string.Empty),
        new SpotInfo(SpotType.Dungeon      , "Dungeon", string.Empty, string.Empty),
        new SpotInfo(SpotType.Town         , "Town", string.Empty, string.Empty),

    }; // g_spotInfoList

    //--- メソッド定義 ---

    public static SpotInfo SearchSpotInfoBySpotType( SpotType spotType )
    {
        for (int i = 0; i < g_spotInfoList.Length; i++)
        {
            if (g_spotInfoList[i].spotType == spotType)
            {
                return g_spotInfoList[i];
            }
        }
        return g_spotInfoList[0];

    }
} // class SpotDataHelper
