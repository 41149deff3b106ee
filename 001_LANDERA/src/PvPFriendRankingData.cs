/*
 * Wraps one parsed PvPRankData as a friend ranking entry stored in LocalDatabase under the
 * player's name and exposes its fields read-only. The static members count, look up, index and
 * clear all such entries in LocalDatabase.
 */
using System.Collections;

public class PvPFriendRankingData : IKeyDefinitionData
{
	
	private CostumeDefinition _leaderUnitCostume;
	
	private PvPRankData Data
	{
		get;
		set;
	}
	
	public int Win
	{
		get { return Data.Win; }
	}
	
	public int Rating
	{
		get { return Data.Rating; }
	}
	
	public string Name
	{
		get { return Data.Name; }
	}
	
	public ELEAGUE_TYPE League
	{
		get { return Data.League; }
	}
	
	public string LeaderUnitID
	{
		get { return Data.LeaderUnitID; }
	}
	
	public CostumeDefinition LeaderUnitCostume
	{
		get
		{
			// Looked up again on every read while a costume key exists; with an empty or null key
			// the backing field, which is set nowhere else, stays null.
			if (!string.IsNullOrEmpty(Data.LeaderUnitCostumeKey))
			{
				_leaderUnitCostume = LocalDatabase.Shared.GetDefinition<CostumeDefinition>(Data.LeaderUnitCostumeKey);
			}
			
			return _leaderUnitCostume;
		}
	}

	//추가
	public int VipLevel
	{
		get { return Data.vipLevel; }
	}
	
	public string GetDefinitionKeyName()
	{
		// Entries are keyed by display name, which GetValue relies on.
		return Name;
	}
	
	public void DisposeDefinition(){}
	public void  UpdateOutsideLink(){}

	public static int IndexOf( PvPFriendRankingData v )
	{
		return KyExtension.IndexOf<PvPFriendRankingData>(LocalDatabase.Shared.GetDefinitions<PvPFriendRankingData>(), v);
	}

	public static int Count
	{
		// A missing array counts as zero entries.
		get { return LocalDatabase.Shared.GetDefinitions<PvPFriendRankingData>() == null ? 0 : LocalDatabase.Shared.GetDefinitions<PvPFriendRankingData>().Length; }
	}
	
	public static void RemoveAll()
	{
		LocalDatabase.Shared.RemoveDefinitions<PvPFriendRankingData>();
	}
	
	public static PvPFriendRankingData GetValue(string key)
	{
		return LocalDatabase.Shared.GetDefinition<PvPFriendRankingData>(key);
	}
	
	public static PvPFriendRankingData ParseRemote(Hashtable h)
	{
		return new PvPFriendRankingData()
		{
			Data = PvPRankData.Parse(h),
		};
	}

	public static void Resort(){}
}
