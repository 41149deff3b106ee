/*
 * Parses a battle result hashtable into the static RPvPResult.data, replacing the previous result
 * on every call. Keys other than remain_time and weapon_chest are ignored.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RPvPResult {

	public static RPvPResult data;

	public float remain_time;

	public List<BattleResultData.WeaponChestResult> weaponchests;

	public RPvPResult()
	{

	}

	public static void Parse(Hashtable h) {
		data = new RPvPResult();

		foreach(string key in h.Keys) {
			switch(key) {
			case "remain_time": {
				// Unboxing needs the stored value to be a boxed float; any other boxed numeric
				// type throws.
				data.remain_time = (float)h[key];
			} break;
			case "weapon_chest": // 무기 상자
				ArrayList h_weapons = h[key] as ArrayList;
				// weaponchests stays null when the key is absent or is not an ArrayList.
				if(h_weapons != null) {
					data.weaponchests = new List<BattleResultData.WeaponChestResult>();
					
					foreach (Hashtable chestTable in h_weapons) {
						data.weaponchests.Add(BattleResultData.WeaponChestResult.Parse(chestTable));
					}
				}
				break;
			}
		}
	}
}
