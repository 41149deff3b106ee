/*
 * The same wrapper over PvPRankData as the friend ranking type, but for the general ranking list
 * held in LocalDatabase and keyed by name. GetMyRank scans that list for the local player's
 * nickname. The other static members count, index, look up and clear entries.
 */
using System.Collections;

public class PvPRankingData : IKeyDefinitionData
{
	public static float SettleRemainTime = 0;
	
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
			// Read again on each access while a costume key exists; with no key it returns null.
			if (!string.IsNullOrEmpty(Data.LeaderUnitCostumeKey))
			{
				_leaderUnitCostume = LocalDatabase.Shared.GetDefinition<CostumeDefinition>(Data.LeaderUnitCostumeKey);
			}
			
			return _leaderUnitCostume;
		}
	}
	
	public static PvPRankingData GetMyRank()
	{
		// A null array from the database is treated as empty, like the null check in
		// Count.
		PvPRankingData[] datas = LocalDatabase.Shared.GetDefinitions<PvPRankingData>();
		
		// Returns the first entry whose name equals PlayerInfo.Shared.NickName by ordinal string
		// equality, or null when none matches.
		for( int i=0, iend = datas == null ? 0 : datas.Length; i<iend; i++ )
		{
			if( datas[i].Name == PlayerInfo.Shared.NickName )
				return datas[i];
		}
		
		return null;
	}	
	
	public static int IndexOf( PvPRankingData v )
	{
		return KyExtension.IndexOf<PvPRankingData>(LocalDatabase.Shared.GetDefinitions<PvPRankingData>(), v);
	}

	public static int Count
	{
		get { return LocalDatabase.Shared.GetDefinitions<PvPRankingData>() == null ? 0 : LocalDatabase.Shared.GetDefinitions<PvPRankingData>().Length; }
	}
	
	public static void RemoveAll()
	{
		LocalDatabase.Shared.RemoveDefinitions<PvPRankingData>();
	}
	
	public static PvPRankingData GetValue(string key)
	{
		return LocalDatabase.Shared.GetDefinition<PvPRankingData>(key);
	}
	
	public static bool ContainsKey(string key)
	{
		// True when a lookup by name finds an entry.
		return (LocalDatabase.Shared.GetDefinition<PvPRankingData>(key) == null) ? false : true;
	}

	public static PvPRankingData ParseRemote(Hashtable h)
	{
		return new PvPRankingData()
		{
			Data = PvPRankData.Parse(h),
		};
	}

	//추가
	public int VipLevel
	{
		get { return Data.vipLevel; }
	}
	
	public string GetDefinitionKeyName()
	{
		// The name is the key that GetValue and ContainsKey look up.
		return Name;
	}
	
	public void DisposeDefinition(){}
	public void  UpdateOutsideLink(){}
}
