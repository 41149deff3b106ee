/*
 * Holds the local player's PvP standing in a lazily created shared instance. ParseRemote writes
 * server values into that same instance and returns it, so fields missing from a reply keep their
 * earlier values. Two keys also reach other objects: the rating is reported to GooglePlayManager
 * and the ticket count goes to PlayerInfo.
 */
using System.Collections;
using UnityEngine;

public class PvPPlayerInfo {

	public ELEAGUE_TYPE League ;
	public int	Rating;
	public int	Win;
	public int	StraightWin;
	public float	RankedTop;	//랭킹 퍼센테이지
	public float	RankedInMaster; //랭크드 매스터만의 퍼센테이지
	public int	Rank;
	private float _remainTimeSec;
	
	/// <summary>
	/// The constructor is public, so other instances can exist beside Shared, but ParseRemote
	/// always fills Shared.
	/// </summary>
	public PvPPlayerInfo() {}
	
	protected static PvPPlayerInfo _shared = null;
	
	public static PvPPlayerInfo Shared
	{
		get
		{
			if( _shared == null )
			{
				_shared = new PvPPlayerInfo();
			}
			
			return _shared;
		}
	}

	public float RemainTimeSec
	{
		get { return _remainTimeSec; }
		set { _remainTimeSec = value; }
	}
	
	public override string ToString ()
	{
		return string.Format ("[PvPPlayerInfo: League={0}, Rating={1}, Win={2}, StraightWin={3}, RankedTop={4}, Rank={5}]", 
			League, Rating, Win, StraightWin, RankedTop, Rank);
	}
	
	public static PvPPlayerInfo ParseRemote(Hashtable h)
	{
		PvPPlayerInfo info = PvPPlayerInfo.Shared;
		foreach( string s in h.Keys )
		{
			switch( s )
			{
			case "league" :
				{
					string data_str = h[s] as string;
					data_str = data_str.ToUpper();
					if(System.Enum.IsDefined(typeof(ELEAGUE_TYPE), data_str))
					{
						info.League = (ELEAGUE_TYPE)(int)System.Enum.Parse(typeof(ELEAGUE_TYPE), data_str);
					}
				}
				break;
			case "rating" : 
				info.Rating = (int)((float)h[s]);
				// Reported every time a reply contains a rating, even when it is unchanged.
				GooglePlayManager.Shared.ReportScore(info.Rating);
				break;
			case "win" : 
				info.Win = (int)((float)h[s]); 
				break;
			case "straightwin" : 
				info.StraightWin = (int)((float)h[s]); 
				break;
			case "ranked_top" : 
				// Kept as a float, unlike the counts, which are truncated to int.
				info.RankedTop = (float)h[s]; 
				break;
			case "ranked_master":
					info.RankedInMaster = (float)h[s]; 
				break;
			case "ranked" :
				info.Rank = (int)((float)h[s]); 
				break;
			case "remaintime":
				info.RemainTimeSec = (float)h[s];
				break;
			case "tickets":
				// Stored on PlayerInfo, not on this object.
				PlayerInfo.Shared.PvPTicketCount = (int)((float)h[s]);
				break;
			}
		}
		return info;
	}
}
