/*
 * Describes one library book with its display order, title, icon and description, read from a
 * remote hashtable by ParseRemote. GetOrderedList puts every LibraryDefinition held by
 * LocalDatabase into an OrderedList keyed by Order.
 */
using UnityEngine;
using System.Collections;

public class LibraryDefinition : IKeyDefinitionData
{
	public string ID;
	public int Order;
	public string Title;
	public string BookIcon;
	public string Desc;
	
	public enum EIDS
	{
		COLLECTION_HERO = 0,
		COLLECTION_WEAPON,
		COLLECTION_HEROSTORY,
		COLLECTION_EPISODE,
		COLLECTION_ILLUST,

		NONE = 9999,
	};

	public LibraryDefinition()
	{
	}

	public string GetDefinitionKeyName()
    {
		return this.ID;
    }

    public void DisposeDefinition()
    {
    }

	public void UpdateOutsideLink()
	{
	}

	public static LibraryDefinition ParseRemote(Hashtable h)
	{
		LibraryDefinition def = new LibraryDefinition();
		
		foreach(string key in h.Keys) 
		{
			switch(key)
			{
			case "id": def.ID = System.Convert.ToString(h[key]); break;
			// Convert.ToInt32 accepts a boxed number or a numeric string and rounds a fraction to
			// the nearest even integer, e.g. 2.5 becomes 2 and 3.5 becomes 4.
			case "order": def.Order = System.Convert.ToInt32(h[key]); break;
			case "title": def.Title = System.Convert.ToString(h[key]); break;
			case "desc": def.Desc = System.Convert.ToString(h[key]); break;
			case "book_icon": def.BookIcon = System.Convert.ToString(h[key]); break;
			}
		}
		
		return def;
	}

	public static OrderedList<LibraryDefinition> GetOrderedList()
	{
		LibraryDefinition[] sources = LocalDatabase.Shared.GetDefinitions<LibraryDefinition>();
		OrderedList<LibraryDefinition> result = new OrderedList<LibraryDefinition>();

		// Each definition goes in under its own Order value.
		foreach (LibraryDefinition source in sources)
		{
			result.Add(source.Order, source);
		}

		return result;
	}
}
