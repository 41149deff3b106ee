/*
 * Holds the player's state for one period quest (clear flag, count and difficulty grade), built
 * from server data and stored in the LocalDatabase under its id. GetQuestsByType filters the
 * stored records by grade.
 */
using System.Collections;

public class PlayerPeriodQuestData : IKeyDefinitionData
{
	/// <summary>id</summary>
	public string Id { get; private set; }

	/// <summary>クエストクリアフラグ. false：未クリア、true：クリア済</summary>
	public bool IsCleared { get; set; }

    /// <summary>カウント</summary>
    public int Count { get; private set; }

    /// <summary>難易度</summary>
    public EQUEST_GRADE Type { get; private set; }
	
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
	
	public static PlayerPeriodQuestData ParseRemote(Hashtable h)
	{
		if (h == null)
		{
			return null;
		}

		var result = new PlayerPeriodQuestData();
		
		foreach(string key in h.Keys)
		{
			// Each matching key reads its value straight from h, so the outer loop only repeats
			// the same assignments.
			foreach(string subkey in h.Keys)
			{
                switch (subkey)
				{
					case "cleared":
						result.IsCleared = (bool) h["cleared"];
						break;
                    case "count":
                        // Requires a boxed float; other numeric types fail the unboxing cast.
                        result.Count = (int)(float)h["count"];
                        break;
                    case "id":
                        result.Id = (string)h["id"];
                        break;
                    case "type":
                        string typeString = (string)h["type"];
                        // Enum.IsDefined on a string is case-sensitive; an unknown name leaves
                        // Type at the enum's default value.
                        if (System.Enum.IsDefined(typeof(EQUEST_GRADE), typeString))
                        {
                            result.Type = (EQUEST_GRADE)System.Enum.Parse(typeof(EQUEST_GRADE), typeString);
                        }
                        break;
				}
			}
		}

		return result;
	}

    public static PlayerPeriodQuestData[] GetQuestsByType(EQUEST_GRADE type)
    {
        var result = new System.Collections.Generic.List<PlayerPeriodQuestData>();
        var quests = LocalDatabase.Shared.GetDefinitions<PlayerPeriodQuestData>();
        foreach (var q in quests){
            // The Contains check skips a record that was already added.
            if(q.Type == type && !result.Contains(q)){
                result.Add(q);
            }
        }
        return result.ToArray();
    }
}
