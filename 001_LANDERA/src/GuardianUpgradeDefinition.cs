/*
 * Builds one guardian upgrade step from a remote Hashtable. Each known key is copied into its
 * public field and other keys are ignored, and GetDefinitionKeyName exposes the id as the lookup
 * key.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 수호정령 강화할때 필요한 데이터
/// </summary>
public class GuardianUpgradeDefinition : IKeyDefinitionData 
{
	public enum Category
	{
		NONE = 0,
		COMMON,
		ARM,
		BODY,
		HEAD
	}
	
	public string id;
	/// <summary>
	/// Both categories default to COMMON. That value remains when the key is absent or its text is
	/// not an exact enum name.
	/// </summary>
	public SisterSkillDefinition.Category sisCategory = SisterSkillDefinition.Category.COMMON;
	public GuardianUpgradeDefinition.Category upgradeCategory = GuardianUpgradeDefinition.Category.COMMON;
	public int level;
	public int optionNum;
	public string name;
	public string desc;
	public string addKey;
	public string parts;
	public int cost;
	public string prevTarget;
	public string nextTarget;
	public string icon;
	
	public string GetDefinitionKeyName ()
	{ return id; }
	
	public void DisposeDefinition ()
	{ }
	
	public void UpdateOutsideLink ()
	{ }
	
	
	public static GuardianUpgradeDefinition ParseRemote( Hashtable h )
	{
		GuardianUpgradeDefinition res = new GuardianUpgradeDefinition( );
		
		foreach( string key in h.Keys )
		{
			switch( key )
			{
			case "id":
				res.id = (string)h[ key ];
				break;
			case "sis_category":
				// Enum.IsDefined checks the text against the enum names before Parse runs. An
				// unknown name such as "LEG" therefore keeps the default instead of throwing.
				if( System.Enum.IsDefined(
					typeof(SisterSkillDefinition.Category),(string)h[ key ] ) )
					res.sisCategory =
						(SisterSkillDefinition.Category)
							System.Enum.Parse( typeof(SisterSkillDefinition.Category), (string)h[ key ] );
				break;
			case "upgrade_category":
				if ( System.Enum.IsDefined(
					typeof(GuardianUpgradeDefinition.Category),(string)h[ key ] ) )
					res.upgradeCategory =
						(GuardianUpgradeDefinition.Category)
							System.Enum.Parse( typeof(GuardianUpgradeDefinition.Category), (string)h[ key ] );
				break;
			case "level":
				// Numbers must arrive as boxed floats and are truncated toward zero, so 120.7
				// gives 120. The same holds for cost and option_num.
				res.level = (int)(float)h[ key ];
				break;
			case "name":
				res.name = (string)h[ key ];
				break;
			case "desc":
				res.desc = (string)h[ key ];
				break;
			case "add_state_key":
				res.addKey = (string)h[ key ];
				break;
			case "parts":
				res.parts = (string)h[ key ];
				break;
			case "cost":
				res.cost = (int)(float)h[ key ];
				break;
			case "prev_target":
				res.prevTarget = (string)h[ key ];
				break;
			case "next_target":
				res.nextTarget = (string)h[ key ];
				break;
			case "icon":
				res.icon = (string)h[ key ];
				break;
			case "option_num":
				res.optionNum = (int)(float)h[ key ];
				break;
			}
		}
		
		return res;
	}
}
