/*
 * Describes one shop event, keyed by the name of the shop category it applies to, so each category
 * holds at most one entry in its definition table. Refresh empties that table. ParseRemote reads
 * the fields from a server Hashtable, and Enum.Parse throws on an unknown event type or category.
 */
using System;
using System.Collections;

public class ShopCategoryEventDefinition : IKeyDefinitionData
{
	ShopEventType eventType;
	public	ShopEventType	EventType {
		get { return eventType; }
		set { eventType = value; }
	}
	
	Category shopCategory;
	public	Category	ShopCategory {
		get { return shopCategory; }
		set { shopCategory = value; }
	}
	
	string imageURL;
	public	string	ImageURL {
		get { return imageURL; }
		set { imageURL = value; }
	}
	
	public	string	GetDefinitionKeyName()
	{
		return ShopCategory.ToString();
	}
	public	void	DisposeDefinition() {
	}
	
	/// <summary>
	/// Runs TextureCache's ShopEvent loading each time this hook is called.
	/// </summary>
	public	void	UpdateOutsideLink() {
		TextureCache.Inst.LoadData( TextureCache.ECACHE_TYPE.ShopEvent );
	}

	public static ShopCategoryEventDefinition ParseRemote(Hashtable h)
	{
		ShopCategoryEventDefinition eventDef = new ShopCategoryEventDefinition();

		foreach (string s in h.Keys)
		{
			switch (s)
			{
				case "event_type":
					eventDef.EventType = (ShopEventType)Enum.Parse(typeof(ShopEventType), h[s] as string);
					break;

				case "shop_category":
					eventDef.ShopCategory = (Category)Enum.Parse(typeof(Category), h[s] as string);
					break;

				case "image_url":
					eventDef.ImageURL = h[s] as string;
					break;
				
				default:
					break;
			}
		}
		
		return eventDef;
	}


}
