/*
 * Maps a tip id to the id of its text. ParseRemote copies only the "id" and "text_tip" columns and
 * ignores the rest, and LocalDatabase keys the definition by Id.
 */
using System.Collections;

public class TipDefinition : IKeyDefinitionData
{
	private string id;

	private string tipTextId;

	public string Id
	{
		get
		{
			return id;
		}
		protected set
		{
			id = value;
		}
	}

	public string TipTextId
	{
		get
		{
			return tipTextId;
		}
		protected set
		{
			tipTextId = value;
		}
	}

	public string GetDefinitionKeyName()
	{
		return Id;
	}

	public void DisposeDefinition()
	{
	}

	public void UpdateOutsideLink()
	{
	}

	public static TipDefinition ParseRemote(Hashtable h)
	{
		TipDefinition tipDefinition = new TipDefinition();
		foreach (string key in h.Keys)
		{
			switch (key)
			{
			case "id":
				tipDefinition.id = h[key] as string;
				break;
			case "text_tip":
				tipDefinition.tipTextId = h[key] as string;
				break;
			}
		}
		return tipDefinition;
	}
}
