/*
 * Describes a ring type from the data table: key, name, grade, the unit classes that may use it,
 * image, main option, sub option pool, rarity, bait type and ways to obtain it. Parse maps table
 * keys onto these fields. It converts class, rarity and bait names to enums and skips names the
 * enums do not define. IsLegendary and IsBait classify by rarity, and GetRingName caches the
 * localized name on first use.
 */
using System.Collections;
using System.Collections.Generic;
using Toast.Chameleon;

public class RingDefinition : IKeyDefinitionData
{
	public string keyname;
	public string name;
	public int grade;

	public List<UnitClassType> categoryType = new List<UnitClassType>();
	public string textureName;
	public string OptionMain;
	public int OptionSub_Count;
	public List<string> OptionSub_List = new List<string>();

	/// <summary>
	/// 고대 반지 타입
	/// </summary>
	public EWEAPON_RARITY_TYPE Rarity;

	// 유물 파편 타입.
	public EWEAPON_BAIT_TYPE baitType;

	private string _name;
    public List<string> howToGetList = new List<string>();

	public string GetDefinitionKeyName()
	{
		return keyname;
	}

	public void DisposeDefinition()
	{
		keyname = null;
		name = null;
		textureName = null;
	}

	public void UpdateOutsideLink()
	{
	}

	/// <summary>
	/// 레전드리 이상의 고대반지 여부
	/// </summary>
	/// <returns></returns>
	public bool IsLegendary()
	{
		// LIMITED counts as legendary as well.
		return Rarity == EWEAPON_RARITY_TYPE.LEGENDARY || Rarity == EWEAPON_RARITY_TYPE.LIMITED;
	}

	// 바이트 타입 여부.
	public bool IsBait()
	{
		return Rarity == EWEAPON_RARITY_TYPE.BAIT;
	}

	// 로컬라이징된 반지명.
	public string GetRingName()
	{
		// Caches the first lookup. An empty result is looked up again on the next call.
		if (string.IsNullOrEmpty(_name))
		{
			_name = TextLocaleDefinition.GetCurrentLocaleText(name);
		}
		return _name;
	}


	public static string GetKeynameFromRecord(Record r)
	{
		return r.GetString("id");
	}

	public static RingDefinition ParseRemote(Hashtable h)
	{
		return Parse(h);
	}

	public static RingDefinition Parse(Hashtable h)
	{
		RingDefinition def = new RingDefinition();

		string[] list = h.GetKeyArray();
		int cnt = list.Length;
		for (int j = 0; j < cnt; ++j)
		{
			switch (list[j])
			{
				case "id":
					def.keyname = (string)h[list[j]];
					break;
				case "name":
					def.name = (string)h[list[j]];
					break;
				case "grade":
					def.grade = (int)(float)h[list[j]];
					break;
				case "class":
					// Cleared before filling, so parsing into the same object twice does not
					// double the classes.
					def.categoryType.Clear();
					ArrayList arrayList = h[list[j]] as ArrayList;
					foreach (string unit in arrayList)
					{
						// An "all" entry, matched case-insensitively, adds the six player classes
						// and ends the loop, so later names are ignored. For example, CLA_ARCHER
						// followed by all gives archer first, then all six, so archer appears
						// twice.
						if (unit.ToLower() == "all")
						{
							def.categoryType.Add(UnitClassType.CLA_WARRIOR);
							def.categoryType.Add(UnitClassType.CLA_PALADIN);
							def.categoryType.Add(UnitClassType.CLA_ARCHER);
							def.categoryType.Add(UnitClassType.CLA_HUNTER);
							def.categoryType.Add(UnitClassType.CLA_WIZARD);
							def.categoryType.Add(UnitClassType.CLA_PRIEST);
							break;
						}
						else
						{
							// Names that UnitClassType does not define are skipped instead of
							// throwing; the match is case-sensitive.
							if (System.Enum.IsDefined(typeof(UnitClassType), unit))
							{
								UnitClassType ty = (UnitClassType)System.Enum.Parse(typeof(UnitClassType), unit);
								def.categoryType.Add(ty);
							}
						}
					}
					break;
				case "image":
					def.textureName = (string)h[list[j]];
					break;
				case "mainoption":
					def.OptionMain = (string)h[list[j]];
					break;
				case "suboptioncount":
					def.OptionSub_Count = (int)(float)h[list[j]];
					break;
				case "suboptions":
					def.OptionSub_List.Clear();
					ArrayList arrSubOption = h[list[j]] as ArrayList;
					foreach (string s in arrSubOption)
					{
						def.OptionSub_List.Add(s);
					}
					break;
				case "rarity":
					// A null or unknown rarity leaves the enum default in place.
					if (h[list[j]] != null)
					{
						if (System.Enum.IsDefined(typeof(EWEAPON_RARITY_TYPE), (string)h[list[j]]))
						{
							def.Rarity = (EWEAPON_RARITY_TYPE)System.Enum.Parse(typeof(EWEAPON_RARITY_TYPE), (string)h[list[j]]);
						}
					}
					break;
				case "howtoget":
					if(h[list[j]] != null && h[list[j]] is ArrayList)
					{
						// Replaced as a whole rather than cleared, and only when the value is a
						// list.
						def.howToGetList = new List<string>(KyUtil.ArrayList2Array<string>(h[list[j]] as ArrayList));
					}
					break;
				case "bait_type":
					{
						object o = h[list[j]];
						if (o != null)
						{
							// Same guard as rarity: a null or unknown bait name leaves the
							// default.
							if (System.Enum.IsDefined(typeof(EWEAPON_BAIT_TYPE), (string)o))
							{
								def.baitType = (EWEAPON_BAIT_TYPE)System.Enum.Parse(typeof(EWEAPON_BAIT_TYPE), (string)h[list[j]]);
							}
						}
					}
					break;
			}
		}
		return def;

	}
}
