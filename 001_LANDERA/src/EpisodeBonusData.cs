/*
 * Lists the bonus rewards tied to a stage, along with the popup name and text shown for them.
 * ParseRemote reads the row and decodes its reward field, itself a JSON string, into
 * EpisodeBonusItem entries. Items with an unrecognised reward type are dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Toast.Chameleon;



public class EpisodeBonusData : IKeyDefinitionData {

	public enum EITEM_TYPE
	{
		ITEM_JEWEL,
		ITEM_HONOR,
		ITEM_GOLD,
		ITEM_HEART,
		ITEM_GACHA_HERO,
		ITEM_GACHA_WEAPON,
		ITEM_HERO,
		ITEM_WEAPON,
		ITEM_DUNGEONKEY,
		ITEM_BREAD,
		ITEM_TICKET,
		ITEM_RANDOMBOX,
		ITEM_EXP_BUFF,
        ITEM_IRON,
        ITEM_POWDER,
        ITEM_PIECE,
        ITEM_CRYSTAL,
        ITEM_POINT_BUFF,
        ITEM_MAP_PIECE
	}

	public string ID;


	public string StageID;
	public string PopupName;
	public string PopupDesc;

	public List<EpisodeBonusItem> RewardList = new List<EpisodeBonusItem>();

	#region initialize methods

	/// <summary>
	/// Keyed by StageID rather than ID, so lookups go by stage and two rows for one stage share a
	/// key.
	/// </summary>
	public string GetDefinitionKeyName()
	{
		return StageID;
	}
	public void DisposeDefinition()
	{
	}
	public void UpdateOutsideLink()
	{
	}
	#endregion

	public static EpisodeBonusData ParseRemote(Hashtable h)
	{
		var data = new EpisodeBonusData();
		

		
		foreach(string key in h.Keys)
		{
			switch(key)
			{
				// Both spellings feed ID, and both reward spellings below feed the same list.
				case "id":
				case "key":
					data.ID = (string)h[key];
					break;
				case "stage_id":
					data.StageID = (string)h[key];
					break;
			case "name":
				    data.PopupName = (string)h[key];
				break;
			case "desc":
				    data.PopupDesc = (string)h[key];
				    break;
				case "rewardjson":
				case "reward_json":
			    // The value is JSON text that must decode to an array of objects, and each object
			    // becomes one item.
			    ArrayList jsonAry = Procurios.Public.JSON.JsonDecode((string)h[key]) as ArrayList;
			    foreach (Hashtable rewardHs in jsonAry)
			    {
			        EpisodeBonusItem bonusItem = EpisodeBonusItem.ParseRemote(rewardHs);

					// Null marks an item whose rewardType was not a defined EITEM_TYPE name.
					if( bonusItem != null )
						data.RewardList.Add(bonusItem);
			    }
			    break;
			}
		}

		

		return data;
	}


	public class EpisodeBonusItem
	{
		public EITEM_TYPE itemType;
		/// <summary>
		/// Kept as the raw decoded value, so readers must cast it themselves.
		/// </summary>
		public object itemValue;

		public EpisodeBonusItem()
		{

		}

		public EpisodeBonusItem(EITEM_TYPE _itemType, object _itemValue)
		{
			itemType  = _itemType;
			itemValue = _itemValue;
		}
		
		public static EpisodeBonusItem ParseRemote(Hashtable h)
		{
			var data = new EpisodeBonusItem();

            foreach (object key in h.Keys)
            {
                switch (key as string)
                {
                    case "rewardType":
                        // A string naming an EITEM_TYPE member, such as ITEM_GOLD, sets itemType.
                        // When the defined check fails, the whole item comes back as null.
                        if (Enum.IsDefined(typeof(EITEM_TYPE), h[key]))
                        {
                            if (h[key] is string)
                            {
                                data.itemType = (EITEM_TYPE)Enum.Parse(typeof(EITEM_TYPE), h[key] as string);
                            }
                        }
                        else
                        {
                            return null;
                        }
                        break;
                    case "rewardCount":
                        data.itemValue = h[key];
                        break;
                }
            }

			return data;
		}
	}
}
