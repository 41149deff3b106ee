/*
 * Links each sister the player owns (PlayerSisterID) to its master sister (SisterID). The
 * LocalDatabase stores records keyed by SisterID, so GetValue looks up by master ID, while the
 * other helpers scan the whole list to look up by owned ID or to count.
 */
using System.Collections;

public class PlayerSisterData : IKeyDefinitionData
{
    /// <summary>プレイヤーが所持するシスターのID</summary>
	public string PlayerSisterID;
	public string SisterID;

    #region IDD member.

    public string GetDefinitionKeyName () {
        // Records are keyed by master SisterID; a lookup by PlayerSisterID has to use
        // GetValue_PlayerSisterID.
        return SisterID;
    }

    public void DisposeDefinition () {
    }

    public void UpdateOutsideLink () {
    }

    #endregion
    
	/// <summary>確実にあるプレイヤーシスターIDを一つ返す</summary>
	public static string GetAnyPlayerSisterID ()
	{
		PlayerSisterData[] list = LocalDatabase.Shared.GetDefinitions<PlayerSisterData> ();
		if (list.Length == 0) {
			return null;
		}

		PlayerSisterData island = list [0];
		if (island == null) {
			return null;
		}

		return island.PlayerSisterID;
	}
	
	public static PlayerSisterData GetValue (string key)
	{
            return LocalDatabase.Shared.GetDefinition<PlayerSisterData> (key);
	}

	public static PlayerSisterData GetValue_PlayerSisterID (string player_sister_id)
	{
		PlayerSisterData[] list = LocalDatabase.Shared.GetDefinitions<PlayerSisterData>();
		
		foreach(PlayerSisterData t in list)
		{
			// Linear scan that returns the first match, or null when none matches or the ID is
			// null and no record has a null ID.
			if(t.PlayerSisterID == player_sister_id)
			{
				return t;
			}
		}
		return null;
	}

	public static int GetLengthPlayerSister ()
	{
		PlayerSisterData[] list = LocalDatabase.Shared.GetDefinitions<PlayerSisterData>();
		return list.Length;
	}

	public static bool ContainsSisterKey(string key)
	{
		PlayerSisterData[] list = LocalDatabase.Shared.GetDefinitions<PlayerSisterData>();
		for (int i=0;i<list.Length;i++) {
			// Same test as a keyed lookup, done by scanning every record.
			if(list[i].SisterID == key){return true;}
		}
		return false;
	}
	
	public static PlayerSisterData ParseRemote (Hashtable h)
	{
		PlayerSisterData result = new PlayerSisterData ();
		foreach (string key in h.Keys) {
			switch (key) {
			case "id":
				result.PlayerSisterID = h [key] as string;
				break;
			case "sister":
				result.SisterID = h [key] as string;
				break;
			}
		}

		return result;
	}
}
