/*
 * Sell price record for rings, stored in the local database under the bait ID when one is set and
 * under the grade as a string otherwise. GetSellCost makes the same key choice when it looks a
 * price up, and returns 0 when no record matches. ParseRemote builds a record from a hashtable
 * whose numbers arrive as floats.
 */
using System.Collections.Generic;
using System.Collections;

public class RingSellCostData : IKeyDefinitionData {
	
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
		// The key matches the one GetSellCost uses: grade 3 with no bait ID is stored as "3".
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
	
	public static RingSellCostData Get(int grade) {
		RingSellCostData data = LocalDatabase.Shared.GetDefinition<RingSellCostData>(grade.ToString());
		return data;
	}
	
	public static int GetSellCost(int grade, string baitID = null) {
		RingSellCostData data = null;
		// A bait ID lookup does not fall back to the grade, so an unknown bait ID gives 0 even if
		// the grade has a price.
		if(!string.IsNullOrEmpty(baitID)) {
			data = LocalDatabase.Shared.GetDefinition<RingSellCostData>(baitID);
		}
		else {
			data = LocalDatabase.Shared.GetDefinition<RingSellCostData>(grade.ToString());
		}
		if(data != null) {
			return data.SellCost;
		}
		return 0;
	}
	
	public static RingSellCostData ParseRemote(Hashtable h) {
		RingSellCostData newData = new RingSellCostData();
		foreach (string key in h.Keys) {
			switch(key) {
			case "id": newData.ID = h[key] as string; break;
			// Numeric fields must be boxed floats; 2.0 becomes 2, and keys not listed below are
			// ignored.
			case "grade": newData.Grade = (int)(float)h[key]; break;
			case "goldcost": newData.SellCost = (int)(float)h[key]; break;
			case "bait_id": newData.BaitID = h[key] as string; break;
			}
		}
		return newData;
	}
}
