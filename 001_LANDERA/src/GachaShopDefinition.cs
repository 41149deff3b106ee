/*
 * Describes one gacha shop tab: its texts, images, cost and listing priority. ParseRemote builds a
 * definition from a server Hashtable and also adds it to the static items list under its priority.
 * Parsing is therefore what fills GetItemList, until ClearDefinition empties the list. GetItem
 * reads from LocalDatabase instead of that list.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 장비 뽑기
/// </summary>

//가챠탭 테이블
public class GachaShopDefinition : IKeyDefinitionData
{
	/// <summary>
	/// Filled by ParseRemote, which passes each definition's ListingPriority, and emptied by
	/// ClearDefinition.
	/// </summary>
	protected static OrderedList<GachaShopDefinition> items = new OrderedList<GachaShopDefinition>();
		
	string keyname;
	string name;
	string description;
	string image;
	string effectTexture;
	
	GoodsType costType;
	int costAmount;
	float listingPriority;
	float backLightOpacity;
	
	public string Keyname
	{
		get{ return keyname; }
		protected set{ keyname = value; }
	}
		
	public string Name
	{
		get{ return name; }
		protected set{ name = value; }
	}
 
	public string Description
	{
		get{ return description; }
		protected set{ description = value; }
	}
 
	public string Image
	{
		get{ return image; }
		protected set{ image = value; }
	}
	
	public string EffectTexture
	{
		get{ return effectTexture; }
		protected set{ effectTexture = value; }
	}
 
	public GoodsType CostType
	{
		get{ return costType; }
		protected set{ costType = value; }
	}
 
	public int CostAmount
	{
		get{ return costAmount; }
		protected set{ costAmount = value; }
	}
 
	public float ListingPriority
	{
		get{ return listingPriority; }
		protected set{ listingPriority = value; }
	}

	public float BackLightOpacity
	{
		get{ return backLightOpacity; }
		protected set{ backLightOpacity = value; }
	}
   
    public string GetDefinitionKeyName()
    {
        // Throws NullReferenceException when the record had no id, because Keyname is then null.
        return Keyname.ToString();
    }

    public void DisposeDefinition()
    {
    }

    public void UpdateOutsideLink()
    {
    }

    public override string ToString()
    {
        return string.Format("[GachaShopDefinition: Keyname={0}, Name={1}, Description={2}, Image={3}, EffectTexture={4}, CostType={5}, CostAmount={6}, ListingPriority={7}, BackLightOpacity={8}]", Keyname, Name, Description, Image, EffectTexture, CostType, CostAmount, ListingPriority, BackLightOpacity);
    }


    public static GachaShopDefinition[] GetItemList()
    {
        // Returns the items as an array, in whatever order OrderedList keeps them.
        return items.ToArray();
    }
	
	public static GachaShopDefinition GetItem(string key)
	{
        GachaShopDefinition data = LocalDatabase.Shared.GetDefinition<GachaShopDefinition>(key);
        // A null result is passed through unchanged, so callers still need their own null check.
        if (data == null)
        {
            return null;
        }

        return data;
	}
	
	public static void ClearDefinition()
	{
		items.ClearAll();
	}
	
	public static GachaShopDefinition ParseRemote(Hashtable h)
	{
		GachaShopDefinition info = new GachaShopDefinition();

        foreach (string key in h.Keys)
		{
			switch(key)
			{
				case "id":
					info.Keyname = h[key] as string;
					break;
				case "name":
					info.Name = h[key] as string;
					break;
				case "desc":
					info.Description = h[key] as string;
					break;
				case "cost_type":
					// No IsDefined guard is used here. A missing or unknown cost type name
					// therefore throws from Enum.Parse, and the match is case-sensitive.
					info.CostType = (GoodsType)(int)Enum.Parse(typeof(GoodsType), h[key] as string);
					break;
				case "cost_value":
					// The value arrives as a boxed float and is truncated, so 150.0 gives 150.
					info.CostAmount = (int)((float)h[key]);
					break;
				case "priority":
					info.ListingPriority = (float)h[key];
					break;
				case "image":
					info.Image = h[key] as string;
					break;
				case "backlight_opacity":
					info.BackLightOpacity = (float)h[key];
					break;
				case "texture":
					info.EffectTexture = (string)h[key];
					break;
			}
}
		
		// Registration happens after every key is read. The priority used is the parsed one, or 0
		// when the record had none.
		items.Add(info.ListingPriority, info);
		return info;
	}
}
