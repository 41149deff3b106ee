/*
 * Gold cost record for weapon enchanting, stored in the local database under the grade as a
 * string. Get returns the record and GetCost reads its gold cost. ParseRemote and Parse build a
 * record from a hashtable whose numbers arrive as floats, which are truncated to int.
 */
using System.Collections.Generic;

public class WeaponEnchantCostData : IKeyDefinitionData {
	public string keyname;
	public int grade;
	public int goldCost;
	public int requiredGoldInit;
	public int requiredGoldIncr;
	public int requiredGoldMax;

	public string GetDefinitionKeyName() {
		// Grade 4 is stored and looked up as "4", the same string that Get and GetCost build.
		return this.grade.ToString();
	}
	
	public void DisposeDefinition() {
		this.keyname = null;
	}

	public void UpdateOutsideLink() {
		//empty
	}

	static Dictionary<string, int> keyIndexCache;

	public static WeaponEnchantCostData Get(int grade) {
		WeaponEnchantCostData value = LocalDatabase.Shared.GetDefinition<WeaponEnchantCostData>(grade.ToString());
		return value;
	}

	public static int GetCost(int grade) {
		WeaponEnchantCostData value = LocalDatabase.Shared.GetDefinition<WeaponEnchantCostData>(grade.ToString());
		// The lookup result is used without a null check, so the grade must have a record.
		return value.goldCost;
	}

	public static WeaponEnchantCostData ParseRemote(System.Collections.Hashtable h) {
		return WeaponEnchantCostData.Parse(h);
	}

	public static WeaponEnchantCostData Parse(System.Collections.Hashtable h) {
		WeaponEnchantCostData newData = new WeaponEnchantCostData();
		foreach (object key in h.Keys) {
			string skey = key as string;
			switch(skey) {
				// Both id and key fill keyname; if both are present, the one read last from the
				// hashtable wins.
				case "id":
				case "key":
					newData.keyname = (string)h[skey];
					break;
				case "grade":
					// Numeric values must be boxed floats: 5.0 becomes 5, and unknown keys are
					// skipped.
					newData.grade = (int)(float)h[skey];
					break;
				case "goldcost":
					newData.goldCost = (int)(float)h[skey];
					break;
				case "required_gold_init":
					newData.requiredGoldInit = (int)(float)h[skey];
					break;
				case "required_gold_incr":
					newData.requiredGoldIncr = (int)(float)h[skey];
					break;
				case "required_gold_max":
					newData.requiredGoldMax = (int)(float)h[skey];
					break;
			}
		}
		return newData;
	}


}
