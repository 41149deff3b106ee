/*
 * Sell price record for weapons, stored in the local database under the bait ID when one is set
 * and under the grade as a string otherwise. GetSellCost tries the bait ID first and falls back to
 * the grade price. ParseRemote builds a record from a hashtable whose numbers arrive as floats.
 */
using System.Collections.Generic;
using System.Collections;

public class WeaponSellCostData : IKeyDefinitionData {

	string id;
	int grade;
	int sellCost;
	string baitID;

	public string ID {
		set { id = value; }
		get { return id; }
	}
	
	public int Grade {
		set { grade = value; }
		get { return grade; }
	}
	
	public int SellCost {
		set { sellCost = value; }
		get { return sellCost; }
	}

	public string BaitID {
		set { baitID = value; }
		get { return baitID; }
	}

	public string GetDefinitionKeyName() {
		// The key choice matches the lookups: grade 2 with no bait ID is stored as "2".
		if(string.IsNullOrEmpty(BaitID)) return this.grade.ToString();
		else return BaitID;
	}
	
	public void DisposeDefinition() {
	}

	public void UpdateOutsideLink() {
		//empty
	}

	static Dictionary<string, int> keyIndexCache;

	public static void ClearDefinition() {
	}

	public static WeaponSellCostData Get(int grade) {
		WeaponSellCostData data = LocalDatabase.Shared.GetDefinition<WeaponSellCostData>(grade.ToString());
		return data;
	}

	public static int GetSellCost(int grade, string baitID = null) {
		// If the bait ID has no record, the price falls through to the grade lookup below.
		if (!string.IsNullOrEmpty(baitID)) {
			WeaponSellCostData data = LocalDatabase.Shared.GetDefinition<WeaponSellCostData>(baitID);
			if(data != null) {
				return data.SellCost;
			}
		}

		// The grade lookup is not null-checked, so the grade must have a record.
		return LocalDatabase.Shared.GetDefinition<WeaponSellCostData>(grade.ToString()).SellCost;
	}

	public static WeaponSellCostData ParseRemote(Hashtable h) {
		WeaponSellCostData newData = new WeaponSellCostData();
		foreach (string key in h.Keys) {
			switch(key) {
				case "id": newData.ID = h[key] as string; break;
				// Numeric fields must be boxed floats, truncated to int; unknown keys are ignored.
				case "grade": newData.Grade = (int)(float)h[key]; break;
				case "goldcost": newData.SellCost = (int)(float)h[key]; break;
				case "bait_id": newData.BaitID = h[key] as string; break;
			}
		}
		return newData;
	}
}
