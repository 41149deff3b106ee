/*
 * Describes a PvP shop item, keyed in LocalDatabase by ID, and builds one from a server Hashtable.
 * Keys that are absent or unknown leave the fields at their defaults.
 */
using System.Collections;

public class PvPItemData : IKeyDefinitionData
{
	public enum ECOST_TYPE
	{
		GOLD = 0,
		JEWEL,
		MAX
	}
	
	public string	ID;
	public string	OnImage;
	public string	OffImage;
	public ECOST_TYPE	CostType;
	public int	CostValue;
	public string	Name;
	public string	Desc;
	
	
	public static PvPItemData GetValue(string key)
	{
		return LocalDatabase.Shared.GetDefinition<PvPItemData>(key);
	}
	
	public string GetDefinitionKeyName()
	{
		return ID;
	}
	
	public void DisposeDefinition(){}
	
	public void  UpdateOutsideLink(){}
	
	public static PvPItemData ParseRemote(System.Collections.Hashtable h)
	{
		PvPItemData data = new PvPItemData();
		foreach( string key in h.Keys )
		{
			switch( key )
			{
			case "id" :
				data.ID = h[key] as string;
				break;
				
			case "image_on" :
				data.OnImage = h[key] as string;
				break;
				
			case "image_off" :
				data.OffImage = h[key] as string;
				break;
				
			case "cost_type" :
				{
					string tmp = h[key] as string;
					
					// Unlike the league parsers, this text is not upper-cased, so it must match an
					// enum name exactly, such as GOLD or JEWEL; otherwise CostType stays GOLD, the
					// zero value.
					if(System.Enum.IsDefined(typeof(ECOST_TYPE), tmp))
					{
						data.CostType = (ECOST_TYPE)(int)System.Enum.Parse(typeof(ECOST_TYPE), tmp);
					}
				}
				break;
				
			case "cost_value" :
				// Unboxed as float, then truncated: 150.0 gives 150.
				data.CostValue = (int)((float)h[key]);
			break;
				
			case "name" :
				data.Name = h[key] as string;
				break;
				
			case "desc" :
				data.Desc = h[key] as string;
				break;
			}
		}
		
		return data;
	}
}
