/*
 * Represents one ring the player holds: its instance key, the RingDefinition it refers to, lock
 * and appraisal flags, and a main option plus up to three sub options. Parse fills these from a
 * server table and resolves ringkey through LocalDatabase. The rarity checks delegate to
 * RingDefinition, and the grade checks delegate to RingOption. The static helpers scan
 * PlayerInfo.Shared.ownRings for rings of a given unit class that LocalNewController still flags
 * as new.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 가지고 있는 반지
/// </summary>
public class OwnedRingDefinition : IKeyDefinitionData
{
	public string keyname;
	public RingDefinition ringDefinition;
	public bool SellLock;		// 잠금여부

	public bool IsAppraise;		// 감정여부

	public RingOption OptionMain;	// 메인 옵션

	public const int MAX_SUBOPTION_COUNT = 3;
	/// <summary>
	/// RingOption is a struct, so the slots start zeroed with null IDs; Parse resets them to
	/// RingOption.Default only when sub_options is present.
	/// </summary>
	public RingOption[] OptionSub = new RingOption[MAX_SUBOPTION_COUNT]; // 서브 옵션

	/// <summary>
	/// 고대 반지 여부.
	/// </summary>
	public bool IsLegendary()
	{
		return ringDefinition.IsLegendary();
	}

	/// <summary>
	/// 복주머니 바이트 여부.
	/// </summary>
	public bool IsBait()
	{
		return ringDefinition.IsBait();
	}

	/// <summary>
	/// 메인옵션 또는 서브옵션에 최고 퀄리티의 옵션이 들어있는지 체크. 
	/// </summary>
	/// <returns></returns>
	public bool HasBestOption()
	{
		// OptionMain is a field of this class, so GetOptionGrade caches the computed grade on the
		// stored option itself.
		if (OptionMain.GetOptionGrade() == RING_OPTION_GRADE_TYPE.BEST)
		{
			return true;
		}

		for (int i = 0; i < MAX_SUBOPTION_COUNT; ++i)
		{
			// Empty slots are skipped by ID, so unused sub options never count toward the check.
			if (!string.IsNullOrEmpty(OptionSub[i].ID))
			{
				if (OptionSub[i].GetOptionGrade() == RING_OPTION_GRADE_TYPE.BEST)
				{
					return true;
				}
			}
		}

		return false;
	}

	public string GetDefinitionKeyName()
	{
		return keyname;
	}

	public void DisposeDefinition()
	{
		keyname = null;
	}

	public void UpdateOutsideLink()
	{
	}

	public static OwnedRingDefinition ParseRemote(Hashtable h)
	{
		return Parse(h);
	}

	public static OwnedRingDefinition Parse(Hashtable h)
	{
		OwnedRingDefinition def = new OwnedRingDefinition();
		foreach (var jsKey in h.Keys)
		{
			string jsonKey = jsKey as string;
			switch (jsonKey)
			{
				case "id":
				case "key":
					// Either id or key names the instance; if both are present, the last one
					// enumerated wins.
					def.keyname = (string)h[jsonKey];
					break;
				case "ringkey":
					def.ringDefinition = LocalDatabase.Shared.GetDefinition<RingDefinition>((string)h[jsonKey]);
					break;
				case "is_appraise":
					def.IsAppraise = (bool)h[jsonKey];
					break;
				case "sell_lock":
					// Formatting first and then parsing accepts both a JSON boolean and the text
					// true or false. Anything else, including null, leaves the ring unlocked.
					if (!bool.TryParse(string.Format("{0}", h[jsonKey]), out def.SellLock))
					{
						def.SellLock = false;
					}
					break;
				case "main_option":
					// Written into the struct field in place, so an ID and a value that come from
					// separate keys end up on the same option.
					def.OptionMain.ID = (string)h[jsonKey];
					break;
				case "main_option_value":
					def.OptionMain.Value = (float)h[jsonKey];
					break;
				case "sub_options":
					for (int i = 0; i < MAX_SUBOPTION_COUNT; ++i)
					{
						// All three slots are reset before filling, so slots the data does not
						// reach stay empty.
						def.OptionSub[i] = RingOption.Default;
					}

					if (h[jsonKey] != null)
					{
						ArrayList arrOption = h[jsonKey] as ArrayList;
						int iSubOption = 0;
						foreach (Hashtable subOption in arrOption)
						{
							// Each sub option is a one-pair table from option ID to value; if a
							// table had several pairs, the last one enumerated would win.
							foreach (var keyObject in subOption.Keys)
							{
								string key = (string)keyObject;
								def.OptionSub[iSubOption].ID = key;
								def.OptionSub[iSubOption].Value = (float)subOption[key];
							}

							++iSubOption;
							// Stops after three entries, so any extra sub options are dropped.
							if (iSubOption >= MAX_SUBOPTION_COUNT)
							{
								break;
							}
						}
					}
					break;
			}
		}

		return def;
	}

	/// <summary>
	/// 해당 유닛타입에 새로운 반지가 있는지
	/// </summary>
	/// <param name="categoryType"></param>
	/// <returns></returns>
	public static bool HasNewRing(UnitClassType categoryType)
	{
		// These unit classes are excluded, so they never report new rings.
		if (categoryType == UnitClassType.CLA_MONSTER || categoryType == UnitClassType.CLA_BABYDRAGON || categoryType == UnitClassType.CLA_TURRET)
			return false;

		foreach (OwnedRingDefinition ownedRing in PlayerInfo.Shared.ownRings)
		{
			if (ownedRing.ringDefinition.categoryType.Contains(categoryType) && LocalNewController.Shared.IsNew(LocalNewController.NewType.Ring, ownedRing.keyname))
				return true;
		}

		return false;
	}

	/// <summary>
	/// 해당 유닛의 New 반지 목록 반환
	/// </summary>
	/// <param name="categoryType"></param>
	/// <returns></returns>
	public static RingDefinition[] GetNewRingList(UnitClassType categoryType)
	{
		List<RingDefinition> newList = new List<RingDefinition>();
		foreach (OwnedRingDefinition ownedRing in PlayerInfo.Shared.ownRings)
		{
			if (ownedRing.ringDefinition.categoryType.Contains(categoryType) && LocalNewController.Shared.IsNew(LocalNewController.NewType.Ring, ownedRing.keyname))
			{
				newList.Add(ownedRing.ringDefinition);
			}
		}

		return newList.ToArray();
	}
}
