/*
 * Parses promotion packages for the shop from server data. Each parsed package is keyed in the
 * LocalDatabase by its platform item ID, registered with CashItemManager as a Promotion item, and
 * added to a static list ordered by priority. ClearDefinition empties that static list before
 * fresh data is loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PromotionShopData : IKeyDefinitionData
{
    #region IKeyDefinitionData Members

    public string GetDefinitionKeyName()
    {
        // Keyed by the platform item ID, not by _id.
        return _platform_item_id;
    }

    public void DisposeDefinition()
    {
    }

    public void UpdateOutsideLink()
    {
    }
    #endregion

    /// <summary>データ除去</summary>
    public static void ClearDefinition()
    {
        // Only empties the static ordered list; the CashItemManager entries are not touched here.
        _orderedPackageCashItemList.ClearAll();
    }

	/// <summary>
	/// Shared by every instance and filled as a side effect of ParseRemote.
	/// </summary>
	private static OrderedList<PromotionShopData> _orderedPackageCashItemList = new OrderedList<PromotionShopData>();

	/// <summary>重要度で処理出来るデータリストを取得</summary>
	public static OrderedList<PromotionShopData> OrderedPackageCashItemList { get { return _orderedPackageCashItemList; } }

	private string _id;														// id
	private float _priority;												// 優先
	private string _name;													// 名称
	private string _imageFileURL;                                           // 画像
	private string _platform_item_id;                                       // プラットフォーム連携ローカルID
	/// <summary>
	/// Its meaning depends on the item type.
	/// </summary>
	private int _costAmount;												// 価格(アイテム種類毎の意味がある値)
	private int _point;														// 獲得ポイント
	private List<ItemInfo> _packageList = new List<ItemInfo>();				// パッケージに含まれるアイテム

	/// <summary>
    /// 重要度
    /// </summary>
	public float Priority { get { return _priority; } }
	/// <summary>
    /// 名称
    /// </summary>
    public string Name { get { return _name; } }
	/// <summary>
    /// 画像
    /// </summary>
    public string ImageFileURL { get { return _imageFileURL; } }
	/// <summary>
	/// プラットフォーム連携ローカルID
	/// </summary>
	public string Platform_item_id { get { return _platform_item_id; } }
	/// <summary>
	/// 価格(アイテム種類毎の意味がある値)
	/// </summary>
	public int CostAmount { get { return _costAmount; } }
	/// <summary>
	/// 獲得ポイント
	/// </summary>
	public int Point { get { return _point; } }
	/// <summary>
    /// パッケージに含まれるアイテム
    /// </summary>
    public List<ItemInfo> PackageList { get { return _packageList; } }

	/// <summary>
    /// パッケージ リモート情報から作る
    /// </summary>
	public static PromotionShopData ParseRemote ( Hashtable h )
	{
		PromotionShopData ins = new PromotionShopData();
		foreach ( string key in h.Keys )
        {
			switch(key)
			{
			case "platform_item_id":	ins._platform_item_id = (string)h[key];						break;
			case "name":				ins._name = (string)h[key];									break;
			case "reward":
				// Every reward entry is converted to an ItemInfo and kept in server order.
				ArrayList item_list = h[key] as ArrayList;
				for ( int i=0; i<item_list.Count; ++i )
				{
					ins._packageList.Add( ParseItemJSON(item_list[i] as Hashtable) );
				}
				break;
			// Priority must arrive as a boxed float.
			case "priority":			ins._priority = (float)h[key];								break;
			case "image":				ins._imageFileURL = (string)h[key];							break;
			case "id":					ins._id = (string)h[key];									break;
			case "cost_param":			ins._costAmount = (int)(float)h[key];						break;
			case "reward_point":		ins._point = (int)(float)h[key];							break;
			}
        }
		// Runs after all keys are read, so the registration uses the final platform ID and
		// priority; without a "platform_item_id" key, null is registered.
		CashItemManager.AddItem(ins._platform_item_id, CashItemManager.CashItemType.Promotion);
		// Each call adds another entry, so parsing the same data again without ClearDefinition
		// adds it a second time.
		_orderedPackageCashItemList.Add(ins._priority, ins);
		
		return ins;
    }

	/// <summary>
	/// JSONデータからIteminfoへ変換する
	/// </summary>
	/// <param name="h"></param>
	/// <returns></returns>
	private static ItemInfo ParseItemJSON(Hashtable h)
	{
		ItemInfo info;
		info = new ItemInfo();
		foreach( string key in h.Keys )
		{
			switch(key)
			{
			case "rewardType":
				// The enum name check is case-sensitive; an unknown name leaves type at the enum's
				// default value.
				if (System.Enum.IsDefined(typeof(MailData.EITEM_TYPE), (string)h[key])) {
					info.type = (MailData.EITEM_TYPE)System.Enum.Parse(typeof(MailData.EITEM_TYPE), (string)h[key]);
				}
				break;
			case "rewardFormat":
				info.format =(string)h[key];
				break;
			case "rewardName":
				info.name =(string)h[key];
				break;
			case "rewardCount_Display":
				// The count is kept as the display string, not as a number.
				info.count =(string)h[key];
				break;
			case "rewardIcon":
				info.icon =(string)h[key];
				break;
			}
		}

		return info;
	}

    /// <summary>
    /// 報酬アイテム情報
    /// </summary>
    public struct ItemInfo
    {
        public MailData.EITEM_TYPE type;
        public string format;
        public string name;
        public string count;
        public string icon;
    }
}
