/*
 * Maps a player rune ID to its rune item key, stored in the LocalDatabase under that ID. The
 * static helpers wrap lookups and clearing of those stored records.
 */
using System.Collections;

public class PlayerRuneData : IKeyDefinitionData {
	/// <summary>ID</summary>
    public string ID { get; set; }
	
	/// <summary>rune Item Key</summary>
    public string RuneKey { get; set; }

    #region IDD member.

    public string GetDefinitionKeyName () {
        return ID;
    }

    public void DisposeDefinition () {
    }

    public void UpdateOutsideLink () {
    }

    #endregion
	
	public static PlayerRuneData GetValue(string key){
        var data = LocalDatabase.Shared.GetDefinition<PlayerRuneData> (key);
        return data;
	}
	public static bool ContainsKey(string key){
        // Presence is tested by comparing the lookup result with null.
        return (LocalDatabase.Shared.GetDefinition<PlayerRuneData> (key) != null);
	}
	
	public static void RemoveAllDefinitions(){
        LocalDatabase.Shared.RemoveDefinitions<PlayerRuneData> ();
	}
	
	public static PlayerRuneData ParseRemote (Hashtable h)
	{
		PlayerRuneData result = new PlayerRuneData ();
		foreach (string key in h.Keys) {
			switch (key) {
			case "id":
				// "as string" gives null for a non-string value instead of throwing.
				result.ID = h [key] as string;
				break;
			case "runekey":
				result.RuneKey = h [key] as string;
				break;
			}
		}

		return result;
	}
}
