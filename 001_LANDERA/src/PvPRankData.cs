/*
 * Plain record of one ranking row, built by Parse from a server Hashtable and wrapped by
 * PvPRankingData and PvPFriendRankingData.
 */
using System.Collections;

public class PvPRankData
{
	public int Win;
	public int Rating;
	public string Name;
	public ELEAGUE_TYPE League;
	public string LeaderUnitID;
	public string LeaderUnitCostumeKey;
	public int vipLevel;
	
	/*
	"league":"bronze"
	"name":"아무개"
	"rating":1011
	"win":0
	"leaderchar":"Min00"
	"leadercostume":""
	*/
	public static PvPRankData Parse( Hashtable h )
	{
		PvPRankData data = new PvPRankData();
		
		foreach( string key in h.Keys )
		{
			switch( key )
			{
			case "league" :
				{
					// Direct casts throw InvalidCastException on a value that is not a string,
					// unlike the as casts elsewhere. The league is upper-cased before matching, so
					// bronze becomes BRONZE.
					string data_str = (string)h[key];
					data_str = data_str.ToUpper();
					if(System.Enum.IsDefined(typeof(ELEAGUE_TYPE), data_str))
					{
						data.League = (ELEAGUE_TYPE)(int)System.Enum.Parse(typeof(ELEAGUE_TYPE), data_str);
					}
				}
				break;
			case "name" : 
				data.Name = (string)h[key];
				break;
			case "rating" :
				// Numbers come boxed as float; 1011.0 becomes 1011.
				data.Rating = (int)((float)h[key]);
				break;
			case "win" : 
				data.Win = (int)((float)h[key]);
				break;
			case "leaderchar":
				data.LeaderUnitID = (string)h[key];
				break;
			case "leadercostume":
				data.LeaderUnitCostumeKey = (string)h[key];
				break;
			case "vip_level":
				data.vipLevel = (int)((float)h[key]);
				break;
			}
		}
		
		return data;
	}
}
