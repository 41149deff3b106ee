/*
 * Holds one party formation (member unit IDs, leader, sister and either a slot index or a name)
 * and moves it between the server, the local game state and JSON. ParseRemoteFromArray builds
 * presets from a server array and fills gaps in the indexed slots. Apply pushes a preset into
 * PlayerInfo.Shared. SaveInServer and SaveNamedPreset send GetJSONData to the server, and
 * HandleResponse then clears the change flag and fires OnCompleteSave. GetPartyList resolves IDs
 * to unit definitions, falling back to friend leaders for units that are not in the local
 * database.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>編成データ</summary>
public class PartyPreset
{
	/// <summary>
	/// Ordered member slots, where an empty or null string is an empty slot; new presets start with
	/// three.
	/// </summary>
	private List<string> partyIDList = new List<string>();
	private string leaderUnitID;
	private string sisterID;
	private bool isChangePreset = false;
	private string name; // ユーザ着せ替えプリセットでのみ利用
	/// <summary>
	/// Stays -1 for named presets and for any preset parsed without a "num" key, so those sort
	/// ahead of the indexed slots.
	/// </summary>
	private int index = -1; // 通常プリセットでのみ利用
	
	/// <summary>
	/// Called at most once, after the next successful save, and then cleared.
	/// </summary>
	public VoidDelegate OnCompleteSave;

	public List <string> PartyIDList {
		get { return partyIDList; }
		set { partyIDList = value; }
	}

	public string LeaderUnitID {
		get { return leaderUnitID; }
		set {
				// Only stores the value, unlike LeaderWithoutServer, which also applies the preset
				// to the player state.
				leaderUnitID = value;
			}
	}

	public string LeaderWithoutServer {
		get { return leaderUnitID; }
		set {
			// Applies the change to PlayerInfo at once without any server request.
			leaderUnitID = value;
			Apply();
		}
	}

	public string SisterID {
		get { return sisterID; }
		set { sisterID = value; }
	}

	public bool IsChangePreset {
		get { return isChangePreset; }
		set { isChangePreset = value; }
	}

	public string Name {
		get {
			return name;
		}
		set {
			name = value;
			// Renaming marks the preset as changed; only a successful save resets the flag.
			isChangePreset = true;
		}
	}

	public void Apply ()
	{
		// Slot positions are kept: an empty ID becomes a null entry in the unit list.
		PlayerInfo.Shared.party = GetPartyList ();
		PlayerInfo.Shared.LeaderUnitID = leaderUnitID;
		if (string.IsNullOrEmpty (sisterID)) {
			PlayerInfo.Shared.SelectedSister = null;
		}
		else {
			// sisterID holds a player-owned sister ID, so it is mapped here to the master
			// SisterID; if no owned sister matches, the selection becomes null.
			var sister = PlayerSisterData.GetValue_PlayerSisterID (sisterID);
			PlayerInfo.Shared.SelectedSister = sister != null ? sister.SisterID : null;
		}
		// Runs after party, leader and sister are all set, so handlers see the complete new
		// formation.
		PlayerInfo.Shared.RunOnChangedPartyIndexes();
	}

	public Hashtable GetJSONData ()
	{
		Hashtable result = new Hashtable ();
		ArrayList party = new ArrayList ();
		foreach (string u in partyIDList) {
			// Empty slots are sent as null so the array keeps its positions, e.g. ["u1", "", "u3"]
			// becomes ["u1", null, "u3"].
			if (!string.IsNullOrEmpty (u))
				party.Add (u);
			else
				party.Add (null);
		}

		result.Add ("sister", sisterID);
		// Only a null leader falls back to the player's current leader; an empty string is sent as
		// is.
		result.Add ("leader", leaderUnitID == null ? PlayerInfo.Shared.LeaderUnitID : leaderUnitID);
		result.Add ("party", party);
		result.Add("name", name);
		return result;
	}

	/// <summary> 通常編成のプリセットを情報をサーバーに送る </summary>
	public void SaveInServer()
	{
		Hashtable param = NetHelper.PlayerIdParam;
		// For a preset that never received an index this sends -1.
		param.Add ("num" , index);
		param.Add ("preset", GetJSONData ());
		NetCommunicator.NewRequest("set_playerpreset", param, "SetPlayerPreset", null, HandleResponse).Call(true);
	}

	/// <summary> ユーザ用着せ替え編成プリセット情報をサーバーに送る </summary>
	public void SaveNamedPreset()
	{
		Hashtable param = NetHelper.PlayerIdParam;
		param.Add ("name", name );
		param.Add ("preset", GetJSONData ());
		NetCommunicator.NewRequest("set_player_namedpreset", param, "SaveNamedPreset", null, HandleResponse).Call(true);
	}

	void HandleResponse (NetCommunicator.Response res)
	{
		// On failure nothing changes, so the change flag stays set and the callback waits for a
		// later successful save.
		if(res.IsSucceed)
		{
			IsChangePreset = false;

			if(OnCompleteSave!=null)
			{
				OnCompleteSave();
				OnCompleteSave = null;
			}
		}
	}


	/// <summary> 編成データを指定分取得 </summary>
	public List <BattleUnitDefinition> GetPartyList ()
	{
		List <BattleUnitDefinition> list = new List <BattleUnitDefinition> ();
		foreach (string u in partyIDList) {
			if (!string.IsNullOrEmpty (u)) {
				BattleUnitDefinition unit = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition> (u);
				// A unit that is not in the local database is looked up among friend leaders, so
				// borrowed leaders can still be resolved.
				if(unit == null)
				{
					foreach(FriendData f in PlayerInfo.Shared.friendList)
					{
						if(f.LeaderUnit.key == u)
							unit = f.LeaderUnit;
					}
					// This loop runs after the friend list and overwrites any earlier match, so a
					// match in the recommended list wins; if neither list matches, a null is
					// added.
					foreach(FriendData f in PlayerInfo.Shared.recommendIngamefriendList)
					{
						if(f.LeaderUnit.key == u)
							unit = f.LeaderUnit;
					}
				}
				list.Add(unit);
			}
			else {
				list.Add (null);
			}
		}
		return list;
	}

	public static List <PartyPreset> ParseRemoteFromArray (ArrayList ar, bool useSort = true)
	{
		int maxIndex = 0;
		List <int> remotePresetIndexList = new List<int>();
		List <PartyPreset> presetList = new List <PartyPreset>();
		int cnt = 0;
		foreach (Hashtable item in ar) {
			PartyPreset preset = new PartyPreset ();

			string[] keys = item.GetKeyArray ();
			for (int i = 0, max = keys.Length; i < max; i++) {
				switch (keys [i]) {
				case "leader":
					preset.leaderUnitID = (string)item [keys [i]];
					break;

				case "party":
					ArrayList party = item [keys [i]] as ArrayList;
					foreach (string s in party) {
						preset.partyIDList.Add (s);
					}
					break;

				case "sister":
					preset.sisterID = (string)item [keys [i]];
					break;
				
				case "num":
					// Numbers arrive as boxed floats, so the value must be unboxed as float before
					// it is converted to int.
					preset.index = (int)(float)item [keys [i]];
					// もらったプリセットのインデックスをメモ
					remotePresetIndexList.Add(preset.index);
					maxIndex = Math.Max(preset.index, maxIndex);
					break;
				
				case "name":
					preset.name = (string)item [keys [i]];
					break;
				}
			}

			presetList.Add (preset);
			cnt++;
		}
		
		// もらっていないインデックスのプリセットを空で作っておく
		if(0 < maxIndex)
		{
			for(int i=0; i <= maxIndex; ++i)
			{
				if(remotePresetIndexList.Contains(i))
					continue;
				
				presetList.Add(NewIndexPreset(i));
			}
		}
		if (useSort) {
			// List.Sort is not stable, so presets with equal index (such as several at -1) may
			// come out in any order.
			presetList.Sort (PresetSort);
		}
		return presetList;
	}

	// インデックス順に並べ替える
	static int PresetSort (PartyPreset a, PartyPreset b)
	{
		return a.index.CompareTo (b.index);
	}

	/// <summary> 着せ替え編成プリセットを作る </summary>
	public static PartyPreset NewNamedPreset (string name)
	{
		PartyPreset result = new PartyPreset ();
		result.leaderUnitID = string.Empty;
		result.name = name;
		for (int i = 0; i < 3; i++) {
			result.partyIDList.Add (string.Empty);
		}
		// Can be null when the player owns no sister.
		result.sisterID = PlayerSisterData.GetAnyPlayerSisterID ();
		return result;
	}

	/// <summary> インデックス編成プリセットを作る </summary>
		public static PartyPreset NewIndexPreset(int index)
	{
			PartyPreset result = new PartyPreset();
			result.leaderUnitID = string.Empty;
			result.sisterID = string.Empty;
			result.index = index;
			for (int i = 0; i < 3; i++)
			{
				result.partyIDList.Add(string.Empty);
			}
			// Replaces the empty sister set above with any owned sister, or null if none exists.
			result.sisterID = PlayerSisterData.GetAnyPlayerSisterID();
			return result;
	}
}
