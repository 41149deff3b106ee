/*
 * Keeps the player's battle tracking counters as one record under a fixed key: for each
 * PlayerTrackingType, a map from name to count. ParseRemote merges server data into the stored
 * record, ResetTrackingData stores the merged result, and GetJSONData turns the maps back into
 * nested Hashtables keyed by enum name.
 */
using System.Collections;
using System.Collections.Generic;
using System;

public class PlayerTrackingData : IKeyDefinitionData
{
    /// <summary>トラッキング保存時のデフォルトキー</summary>
    public const string kRESULT_DATA_KEY = "playertrackinglist";

    private Dictionary<PlayerTrackingType, Dictionary<string, int>> playerTrackingList = new Dictionary<PlayerTrackingType, Dictionary<string, int>>();

    public string GetDefinitionKeyName ()
    {
        // Every instance shares this key, so the database holds one tracking record at most.
        return kRESULT_DATA_KEY;
    }

    public void DisposeDefinition ()
    {
    }

    public void UpdateOutsideLink ()
    {
    }

	/// <summary>戦闘のトラッキング情報を保存する扱い</summary>
    public Dictionary<PlayerTrackingType, Dictionary<string, int>> PlayerTrackingList {
        get {
            return playerTrackingList;
        } 
        set {
            playerTrackingList = value;
        }
    }

	/// <summary>サーバーに送りたい形式を返す</summary>
	public Hashtable GetJSONData()
	{
		Hashtable result = new Hashtable();
		foreach(PlayerTrackingType key in PlayerTrackingList.Keys)
		{
			Hashtable h = new Hashtable();
			foreach(string item in PlayerTrackingList[key].Keys)
			{
				h.Add(item, PlayerTrackingList[key][item]);
			}
			// Keys are the enum member names, e.g. {"KILL": {"slime": 3}} for a type named KILL.
			result.Add(key.ToString(), h);
		}
		return result;
	}

	/// <summary>既に取得しているプレイヤートラッキングデータを返す</summary>
	public static PlayerTrackingData Get()
	{
		return LocalDatabase.Shared.GetDefinition<PlayerTrackingData> (kRESULT_DATA_KEY);
	}

	/// <summary> プレイヤートラッキング情報をハッシュテーブルでリセット </summary>
	public static void ResetTrackingData (Hashtable h)
	{
		// A null table leaves the stored record unchanged.
		if(h == null) return;
		LocalDatabase.Shared.UpdateDefinition<PlayerTrackingData>(kRESULT_DATA_KEY, ParseRemote(h));
	}

	/// <summary>プレイヤートラッキングデータのハッシュを取得</summary>
	public static PlayerTrackingData ParseRemote (Hashtable h)
	{
		// Starts from the stored record, so types missing from h keep their earlier counts.
		PlayerTrackingData result = Get();
        if (result == null || result==null){
			result = new PlayerTrackingData ();
		}

		string[] keys = h.GetKeyArray ();
		for (int i=0, max=keys.Length; i<max; i++) {

				PlayerTrackingType type;
				// Server keys are uppercased to match enum names; keys that name no member are
				// skipped.
				if(Enum.IsDefined(typeof(PlayerTrackingType), keys[i].ToUpper())){
					type = (PlayerTrackingType)Enum.Parse(typeof(PlayerTrackingType), keys[i].ToUpper());
				}else{
					continue;
				}

				if(result.PlayerTrackingList.ContainsKey(type)){
					// A type present in h replaces all of its earlier counters; counters are never
					// merged within one type.
					result.PlayerTrackingList.Remove(type);
				}
				result.PlayerTrackingList.Add(type, new Dictionary<string, int>());

			var dict = h [keys [i]] as Hashtable;
			string[] subkeys = dict.GetKeyArray ();
			for (int j=0, max2=subkeys.Length; j<max2; j++) {

                // Each count must arrive as a boxed float.
                result.PlayerTrackingList[type][subkeys[j]] = (int)(float)dict[subkeys[j]];
			}
		}

		return result;
	}
}
