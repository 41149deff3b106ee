/*
 * Defines ring option types from table data: a base value, a variation, and the min and max range
 * that RingOption uses to grade rolls. Static helpers map categories to text keys and format
 * values by option type. RingOptionHelpDefinition holds help entries for options. It reads no id
 * column, so its key is built from its type and priority after parsing.
 */
using System.Collections;
using Toast.Chameleon;

public class RingOptionDefinition : IKeyDefinitionData
{
	public string keyname;
	public string name;
	public RING_OPTION_TYPE optionType;
	public float originalValue;
	public float variagionValue;
	public float valueMin;
	public float valueMax;

	public RING_OPTION_CATEGORY optionCategory = RING_OPTION_CATEGORY.NONE;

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

	public static string GetTextData(RING_OPTION_CATEGORY type)
	{
		switch (type)
		{
			case RING_OPTION_CATEGORY.ATTACK:
				return "TEXT_RING_SUB_OPTION_TYPE_ATTACK";
			case RING_OPTION_CATEGORY.DEFENSE:
				return "TEXT_RING_SUB_OPTION_TYPE_DEFENSE";
			case RING_OPTION_CATEGORY.UTILITY:
				return "TEXT_RING_SUB_OPTION_TYPE_UTILITY";
			case RING_OPTION_CATEGORY.RARE:
				return "TEXT_RING_SUB_OPTION_TYPE_RARE";
			default:
				{
					return string.Empty;
				}
		}
	}

	public static string GetValueText(RING_OPTION_TYPE optionType, float value)
	{
		switch (optionType)
		{
			case RING_OPTION_TYPE.DMG_DECR:				// 피해량 감소
			case RING_OPTION_TYPE.ATK_SPD:				// 공격 속도
			case RING_OPTION_TYPE.VAMP:					// 흡혈 확률
			case RING_OPTION_TYPE.DODGE:					// 회피 확률
			case RING_OPTION_TYPE.CRIT_PROB:				// 크리티컬 확률
				// These types show one decimal place, so 3 becomes 3.0; other types use default
				// float formatting.
				return value.ToString("0.0");
			default:
				return value.ToString();
		}
	}

	public static string GetKeynameFromRecord(Record r)
	{
		return r.GetString("id");
	}

	public static RingOptionDefinition ParseRemote(Hashtable h)
	{
		RingOptionDefinition def = new RingOptionDefinition();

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
				case "category":
					// An unknown category name leaves NONE in place; an unknown type name leaves
					// the enum default.
					if (System.Enum.IsDefined(typeof(RING_OPTION_CATEGORY), (string)h[list[j]]))
					{
						def.optionCategory = (RING_OPTION_CATEGORY)System.Enum.Parse(typeof(RING_OPTION_CATEGORY), (string)h[list[j]]);
					}
					break;
				case "type":
					if (System.Enum.IsDefined(typeof(RING_OPTION_TYPE), (string)h[list[j]]))
					{
						def.optionType = (RING_OPTION_TYPE)System.Enum.Parse(typeof(RING_OPTION_TYPE), (string)h[list[j]]);
					}
					break;
				case "value":
					def.originalValue = (float)h[list[j]];
					break;
				case "variation":
					def.variagionValue = (float)h[list[j]];
					break;
				case "variation_max":
					// variation_max and variation_min set the bounds that
					// RingOption.GetOptionGrade reads; a missing key leaves 0.
					def.valueMax = (float)h[list[j]];
					break;
				case "variation_min":
					def.valueMin = (float)h[list[j]];
					break;
			}
		}
		return def;
	}
}

public class RingOptionHelpDefinition : IKeyDefinitionData
{
	public string keyname;
	public int priority;
	public int grade;
	public string image;
	public string text;
	public string help;
	public float optionMin;
	public float optionMax;

	public enum OPTION_TYPE
	{
		MAIN,
		SUB,
		NONE,
	}

	public enum OPTION_CATEGORY
	{
		NONE,
		ATTACK,
		DEFENSE,
		UTILITY,
	}

	/// <summary>
	/// Starts at NONE, so an entry with a missing or unknown type still gets a key.
	/// </summary>
	public OPTION_TYPE optionType = OPTION_TYPE.NONE;
	public OPTION_CATEGORY optionCategory;
	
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

	public static RingOptionHelpDefinition ParseRemote(Hashtable h)
	{
		RingOptionHelpDefinition def = new RingOptionHelpDefinition();

		string[] list = h.GetKeyArray();
		int cnt = list.Length;
		for (int j = 0; j < cnt; ++j)
		{
			switch (list[j])
			{
				case "priority":
					def.priority = (int)(float)h[list[j]];
					break;
				case "grade":
					def.grade = (int)(float)h[list[j]];
					break;
				case "image":
					def.image = (string)h[list[j]];
					break;
				case "text":
					def.text = (string)h[list[j]];
					break;
				case "help":
					def.help = (string)h[list[j]];
					break;
				case "optionmax":
					def.optionMax = (float)h[list[j]];
					break;
				case "optionmin":
					def.optionMin = (float)h[list[j]];
					break;
				case "type":
					// Uses the nested OPTION_TYPE and OPTION_CATEGORY, not the RING_OPTION enums.
					// Unknown names keep the defaults, which for category is NONE, its first
					// member.
					if (System.Enum.IsDefined(typeof(OPTION_TYPE), (string)h[list[j]]))
					{
						def.optionType = (OPTION_TYPE)System.Enum.Parse(typeof(OPTION_TYPE), (string)h[list[j]]);
					}
					break;
				case "category":
					if (System.Enum.IsDefined(typeof(OPTION_CATEGORY), (string)h[list[j]]))
					{
						def.optionCategory = (OPTION_CATEGORY)System.Enum.Parse(typeof(OPTION_CATEGORY), (string)h[list[j]]);
					}
					break;
			}
		}

		// The key is the type name followed by the priority, so type SUB with priority 3 gives
		// SUB3. Entries with the same type and priority share a key.
		def.keyname = string.Format("{0}{1}", def.optionType, def.priority);

		return def;
	}
}
