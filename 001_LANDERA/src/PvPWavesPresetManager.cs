/*
 * Holds the PvP wave formation: three teams of up to three unit IDs, each team with its own
 * leader, plus one shared sister. ParseRemote and GetJSONData convert it from and to the server
 * format, and Apply writes every team, all leaders and the sister into PlayerInfo.Shared. Inside
 * this class, PartyPreset means the nested type below, not the top-level PartyPreset.
 */
using System.Collections;
using System.Collections.Generic;

public class PvPWavesPresetManager
{
    public const int kPvPWavesTotalTeamCount = 3;
    public const int kPvPWavesUnitCountPerTeam = 3;
    
    private List<PartyPreset> _presetList = new List<PartyPreset>();
    private string sisterID;
    
    /// <summary>
    /// A plain team record with slots and a leader; it has no save or apply logic of its own.
    /// </summary>
    public class PartyPreset {
        public List<string> PartyIDList = new List<string>();
        public string LeaderUnitID;
    }
    
    public List<PartyPreset> PresetList { get { return _presetList; } }
    
    /// <summary>
    /// Counts only filled slots across all teams, e.g. teams ["a","",null], ["b","c",""] and []
    /// give 3.
    /// </summary>
    public int GetPartyIDListTotalCount() {
        int result = 0;
        for (int i=0; i<_presetList.Count; ++i) {
            result += GetPartyIDListCountByTeamIdx(i);
        }
        return result;
    }
    
    public int GetPartyIDListCountByTeamIdx(int teamIdx) {
        int count = 0;
        // teamIdx must be a valid index into _presetList.
        foreach (string s in _presetList[teamIdx].PartyIDList) {
            if (!string.IsNullOrEmpty(s))
                count++;
        }
        return count;
    }
    
	public string SisterID
    {
		get { return sisterID;}
		set {
            if (sisterID == value)
                return;
			sisterID = value; 
		}
	}

	public void Apply ()
	{
        // The leader list is cleared first so that it ends up with exactly one entry per team, in
        // team order.
        PlayerInfo.Shared.LeaderUnitIDList.Clear();
        // Reads teams 0 to 2, so _presetList must hold at least three teams.
        for (int i=0; i<kPvPWavesTotalTeamCount; ++i) {
            PlayerInfo.Shared.partyPvPWaves[i] = GetPartyList(i);
            PlayerInfo.Shared.LeaderUnitIDList.Add(_presetList[i].LeaderUnitID);
        }
        
        if (string.IsNullOrEmpty (sisterID)){
            PlayerInfo.Shared.SelectedSister = null;
        }
        else{
            // Maps the owned sister ID to its master SisterID.
            PlayerInfo.Shared.SelectedSister = PlayerSisterData.GetValue_PlayerSisterID (sisterID).SisterID;
        }
	}

	public Hashtable GetJSONData ()
	{
		Hashtable result = new Hashtable ();
        
        ArrayList parties = new ArrayList();
        for (int i=0; i<_presetList.Count; ++i) {
            PartyPreset pp = _presetList[i];
            
            Hashtable party = new Hashtable();
            ArrayList arr = new ArrayList();
            for (int j=0; j<pp.PartyIDList.Count; ++j) {
                // Empty IDs are sent unchanged, unlike PartyPreset.GetJSONData, which turns them
                // into null.
                arr.Add( pp.PartyIDList[j] );
            }
            party.Add("party", arr);
            // Gives the shape {"sister": id, "parties": [{"party": [...], "leader": id}, ...]},
            // which ParseRemote reads back.
            party.Add("leader", pp.LeaderUnitID);
            
            parties.Add(party);
        }
        
        result.Add ("sister", sisterID);
		result.Add ("parties", parties);
		return result;
	}

	/// <summary> 編成データを指定分取得 </summary>
    public List <BattleUnitDefinition> GetPartyList (int teamIdx)
    {
        List <BattleUnitDefinition> list = new List <BattleUnitDefinition> ();
        foreach (string u in _presetList[teamIdx].PartyIDList) {
            if (!string.IsNullOrEmpty (u)) {
                // There is no friend-leader fallback here, so a unit that is not in the local
                // database shows up as a null entry.
                list.Add (LocalDatabase.Shared.GetDefinition<BattleUnitDefinition> (u));
            }
            else {
                list.Add (null);
            }
        }
        return list;
    }
    
	public static PvPWavesPresetManager ParseRemote (Hashtable ht)
	{
        PvPWavesPresetManager result = new PvPWavesPresetManager();
        
        // Requires a "parties" array, and each entry in it must have a "party" array.
        ArrayList parties = ht["parties"] as ArrayList;
        for (int i=0; i<parties.Count; ++i) {
            Hashtable hp = parties[i] as Hashtable;
            ArrayList ar = hp["party"] as ArrayList;
            
            PartyPreset pp = new PartyPreset();
            for (int j=0; j<ar.Count; ++j) {
                // Non-string entries become null, which later count as empty slots.
                pp.PartyIDList.Add( ar[j] as string );
            }
            pp.LeaderUnitID = hp["leader"] as string;
            
            result.PresetList.Add(pp);
        }

        result.SisterID = ht["sister"] as string; 

		return result;
	}
}
