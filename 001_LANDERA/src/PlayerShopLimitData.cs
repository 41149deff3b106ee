/*
 * Tracks how many times the player has bought a shop item within its sale period, parsed from
 * server data and keyed in the LocalDatabase by the shop item ID.
 */
using System.Collections;

public class PlayerShopLimitData : IKeyDefinitionData {
    // 操作対象のKeyに設定
    public string itemId;
    
    // 売買期間区分
    public ShopSaleType periodType;
    
    // 巡回数(0:初日, 1:2日目, 2:3日目などと増加)
    public int pointer;

    // 特定区分における購入数
    public int buyCount;

    public string GetDefinitionKeyName() {
        return itemId;
    }

    public void DisposeDefinition() {
    }

    public void UpdateOutsideLink() {
    }

    public static PlayerShopLimitData ParseRemote (Hashtable h)
    {
        PlayerShopLimitData playerShopLimit = new PlayerShopLimitData ();
        foreach (string key in h.Keys) {
            switch (key) {
                case "period":
                    // Only "MONTH", "WEEK" and "DAY" (case-sensitive) are recognised; any other
                    // value becomes NONE. If the key is missing, periodType keeps the enum's
                    // default value.
                    string tagetKey = (string)h[key];

                    switch (tagetKey) {
                        case "MONTH":
                            playerShopLimit.periodType = ShopSaleType.MONTH;
                            break;
                        case "WEEK":
                            playerShopLimit.periodType = ShopSaleType.WEEK;
                            break;
                        case "DAY":
                            playerShopLimit.periodType = ShopSaleType.DAY;
                            break;
                        default:
                            playerShopLimit.periodType = ShopSaleType.NONE;
                            break;
                    }
                    break;
                case "pointer":
                    // pointer comes as a string and goes through int.Parse, which throws on text
                    // that is not a whole number.
                    playerShopLimit.pointer = int.Parse ((string)h[key]);
                    break;
                case "shop_item":
                    playerShopLimit.itemId = (string)h[key];
                    break;
                case "buy_count":
                    // buy_count, unlike pointer, must arrive as a boxed float.
                    playerShopLimit.buyCount = (int)(float)h[key];
                    break;
            }
        }
        
        return playerShopLimit;
    }
}
