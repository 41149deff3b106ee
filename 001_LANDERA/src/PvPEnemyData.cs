/*
 * Turns the server's list of PvP opponents into the static List and rebuilds it from scratch on
 * each ParseRemote call. Each entry is a Hashtable whose keys fill a new object. The party and
 * weapons go through LocalDatabase's field-value parser and costumes go through
 * OwnedCostumeDefinition, while extra stats are stored in LocalDatabase rather than on the
 * opponent. After all keys of an entry are read, PvPData.ParseWeapon receives the weapons,
 * costumes and party together.
 */
using System.Collections;
using System.Collections.Generic;

public class PvPEnemyData {

	/// <summary>
	/// Shared by all callers and replaced as a whole by ParseRemote.
	/// </summary>
	public static List<PvPEnemyData> List = new List<PvPEnemyData>();
	
	public List<BattleUnitDefinition> Party = new List<BattleUnitDefinition>();
	public string Name;
	public ELEAGUE_TYPE League;
	public int  Win;
	public int VipLevel;
	public Dictionary<string, OwnedWeaponDefinition> Weapons = new Dictionary<string, OwnedWeaponDefinition>();
	public Dictionary<string, OwnedCostumeDefinition> Costumes = new Dictionary<string, OwnedCostumeDefinition>();
	public Hashtable DataHash;
	public string SisterID;
	
	private PvPEnemyData() {}
	
	public static void ParseRemote(object o)
	{
		ArrayList data = o as ArrayList;
		// Cleared before the null check, so input that is not an ArrayList leaves the list empty.
		List.Clear();
		if(data != null)
		{
			for(int i=0; i< data.Count; i++)
			{
				Hashtable t = data[i] as Hashtable;
				PvPEnemyData pvpEnemyData = new PvPEnemyData();
				// The raw Hashtable is kept alongside the parsed fields.
				pvpEnemyData.DataHash = t;
				
				foreach( string key in t.Keys )
				{
					switch(key)
					{
					case "name" : 
						pvpEnemyData.Name = t[key] as string;
						break;
					case "league" :
						{
							string data_str = t[key] as string;
							data_str = data_str.ToUpper();
							// The name is upper-cased first; a league that is not an enum name
							// leaves the default value.
							if(System.Enum.IsDefined(typeof(ELEAGUE_TYPE), data_str))
							{
								pvpEnemyData.League = (ELEAGUE_TYPE)(int)System.Enum.Parse(typeof(ELEAGUE_TYPE),data_str);
							}
						}
						break;
					case "win" : 
						pvpEnemyData.Win = (int)((float)t[key]); 
						break;
					case "vip_level" :
						pvpEnemyData.VipLevel = (int)((float)t[key]);
						break;
					case "party" :
						{
							BattleUnitDefinition[] parties = LocalDatabase.Shared.UpdateDefinitionDataWithFieldValue<BattleUnitDefinition>(t[key]);
							pvpEnemyData.Party = new List<BattleUnitDefinition>(parties);
						}
						break;
					case "sisterid":
						pvpEnemyData.SisterID = t[key] as string;
						break;
					case "weapon" : // for single
					case "weapons" : // for multi
						{
							// The singular and plural keys share this branch; Dictionary.Add with
							// a keyname already present throws ArgumentException.
							pvpEnemyData.Weapons.Clear();
							
							ArrayList arrayWeapon = t[key] as ArrayList;
							OwnedWeaponDefinition[] weapons = LocalDatabase.Shared.UpdateDefinitionDataWithFieldValue<OwnedWeaponDefinition>(t[key]);
							
							foreach( var weapon in weapons )
							{
								pvpEnemyData.Weapons.Add( weapon.keyname, weapon );
							}
						}
						break;
					case "costume" : // for single
					case "costumes" : // for multi
						{
							// As with weapons, a repeated costume ID makes Add throw.
							pvpEnemyData.Costumes.Clear();
							
							ArrayList arrayCostume = t[key] as ArrayList;
							foreach( Hashtable costumeArray in arrayCostume )
							{
								var costume = OwnedCostumeDefinition.ParseRemote( costumeArray );
								pvpEnemyData.Costumes.Add( costume.ID, costume );
							}
						}
						break;
					case "addstat" :  
					case "addstats" :
						{
							ArrayList jsonAddStat = t[key] as ArrayList;
							foreach( Hashtable addStat in jsonAddStat )
							{
								AddStatData addStatData = AddStatData.ParseRemote(addStat);
								//LocalDatabase에 넣어주는것. 
								LocalDatabase.Shared.UpdateDefinition<AddStatData>(addStatData.GetDefinitionKeyName(), addStatData);
							}
						}
						break;
					}
				}
				
				// Runs only after the key loop because Hashtable key order is not fixed, so it
				// sees the final party, weapons and costumes whatever order they arrived in.
				PvPData.ParseWeapon(pvpEnemyData.Weapons, pvpEnemyData.Costumes, pvpEnemyData.Party);
				
				List.Add(pvpEnemyData);
			}
		}
	}
}
