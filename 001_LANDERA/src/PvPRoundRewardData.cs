/*
 * Describes the reward for one league and win streak, keyed in LocalDatabase by ID, and parses it
 * from a server Hashtable. PvPResultData builds keys such as BR_3 from the league and streak and
 * fetches entries through GetValue.
 */
using System.Collections;

public class PvPRoundRewardData : IKeyDefinitionData
{
	public string	ID;
	public ELEAGUE_TYPE	League;
	public int	Streak;
	public int	RatingVariation;
	public int	Honor;
	/// <summary>
	/// Filled from the heartreward key.
	/// </summary>
	public int	Item;	// 2.0 : gold -> heart
	public int	RatingDecrease;
	
	public PvPRoundRewardData() {}
	
	public static PvPRoundRewardData GetValue(string key)
	{
		return LocalDatabase.Shared.GetDefinition<PvPRoundRewardData>(key);
	}
	
	public static bool ContainsKey(string key)
	{
		return (LocalDatabase.Shared.GetDefinition<PvPRoundRewardData>(key) == null) ? false : true;
	}
	
	public string GetDefinitionKeyName()
	{
		return ID;
	}
	
	public void DisposeDefinition(){}
	
	public void  UpdateOutsideLink(){}
	
	public static PvPRoundRewardData ParseRemote(System.Collections.Hashtable h)
	{
		PvPRoundRewardData data = new PvPRoundRewardData();
		
		foreach( string key in h.Keys )
		{
			switch(key)
			{
			case "id" :
				data.ID = h[key] as string;
				break;
				
			case "leagueid" :
				{
					string data_str = h[key] as string;
					
					// Upper-cased before the case-sensitive enum check, so gold matches GOLD; an
					// unknown name keeps the default league.
					data_str = data_str.ToUpper();
					if(System.Enum.IsDefined(typeof(ELEAGUE_TYPE), data_str))
					{
						data.League = (ELEAGUE_TYPE)(int)System.Enum.Parse(typeof(ELEAGUE_TYPE), data_str);
					}
				}
				break;
				
			case "streak" :
				// Numbers are unboxed as float and truncated toward zero, e.g. 3.0 becomes 3.
				data.Streak = (int)((float)h[key]);
				break;
				
			case "ratingvariation" :
				data.RatingVariation = (int)((float)h[key]);
				break;
				
			case "honorreward" :
				data.Honor = (int)((float)h[key]);
				break;
				
			case "heartreward" :
				data.Item = (int)((float)h[key]);
				break;
								
			case "ratingdecrease" :
				data.RatingDecrease = (int)((float)h[key]);
				break;
			}
		}
		
		return data;
	}
}
