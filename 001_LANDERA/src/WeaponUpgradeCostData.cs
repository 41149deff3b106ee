/*
 * Upgrade cost record for weapons, stored in the local database under its ID. It holds the grade,
 * the rarity, and the gold and material amounts needed. ParseRemote fills it from a hashtable,
 * reading numbers as floats truncated to int and rarity as an enum name.
 */
using System.Collections.Generic;
using System.Collections;

public class WeaponUpgradeCostData : IKeyDefinitionData {
	public string ID;
	public int Grade;
	public int ReqGold;
	
	public EWEAPON_RARITY_TYPE Rarity;
	public int ReqIron;
	public int ReqPowder;
	public int ReqPiece;
	public int ReqCrystal;

	public string GetDefinitionKeyName() {
		return this.ID;
	}
	
	public void DisposeDefinition() {
	}

	public void UpdateOutsideLink() {
		//empty
	}

	static Dictionary<string, int> keyIndexCache;

	public static WeaponUpgradeCostData ParseRemote(Hashtable h) {
		
		WeaponUpgradeCostData newData = new WeaponUpgradeCostData();
		foreach (object key in h.Keys) {
			string skey = key as string;
			switch(skey) {
				// Both id and key fill ID; if both are present, the one read last from the
				// hashtable wins.
				case "id":
				case "key":
					newData.ID = (string)h[skey];
					break;
				case "grade":
					newData.Grade = (int)(float)h[skey];
					break;
				case "rarity":
					// A rarity string that is not an exact enum name is ignored, so Rarity keeps
					// its default value.
					if(System.Enum.IsDefined(typeof(EWEAPON_RARITY_TYPE), (string)h[skey]))
						newData.Rarity = (EWEAPON_RARITY_TYPE)System.Enum.Parse(typeof(EWEAPON_RARITY_TYPE), (string)h[skey]);
					break;
				case "reqgold":
					// Amounts must be boxed floats: 150.0 becomes 150, and keys not listed here
					// are skipped.
					newData.ReqGold = (int)(float)h[skey];
					break;
				case "reqiron":
					newData.ReqIron = (int)(float)h[skey];
					break;
				case "reqpowder":
					newData.ReqPowder = (int)(float)h[skey];
					break;
				case "reqpiece":
					newData.ReqPiece = (int)(float)h[skey];
					break;
				case "reqcrystal":
					newData.ReqCrystal = (int)(float)h[skey];
					break;
			}
		}
		return newData;
	}

}
