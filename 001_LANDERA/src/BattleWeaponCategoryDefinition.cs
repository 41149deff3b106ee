/*
 * Builds a weapon category record from a Hashtable and exposes it to the shared definition store
 * through the IKeyDefinitionData members. Parse visits every key once, so the order of fields in
 * the input does not matter. ParseRemote just forwards to Parse.
 */
using System;
using System.Collections;

public class BattleWeaponCategoryDefinition : IKeyDefinitionData
{
    string _resourceKeyname;
	
	public string keyname;

	public UnitWeaponCategory categoryType;

	public string name;

	public string desc;

	public string presentImageName;

	public string fbxName;

	public string[] skillAniNames;

    public override string ToString()
    {
        return string.Format("key:{0} name:{1} fbx:{2}", keyname, name, fbxName);
    }
	
	public string ResourceKeyname
	{
		get { return _resourceKeyname; }
	}
	


    public string GetDefinitionKeyName()
    {
        return keyname;
    }

    /// <summary>
    /// Nulls only the string fields; categoryType and _resourceKeyname keep their values.
    /// </summary>
    public void DisposeDefinition()
    {
        this.keyname = null;
        this.name = null;
        this.desc = null;
        this.presentImageName = null;
        this.fbxName = null;
        this.skillAniNames = null;
    }

    public void UpdateOutsideLink()
    {
    }

	public static BattleWeaponCategoryDefinition ParseRemote(Hashtable h)
	{
		return Parse(h);
	}

	public static BattleWeaponCategoryDefinition Parse(Hashtable h)
	{
		var definition = new BattleWeaponCategoryDefinition();
		
		foreach (var key in h.Keys)
		{
			var k = key as string;

			switch (k)
			{
				case "id":
			case "key":
					definition.keyname = h[k] as string;
					// The key must contain an underscore. The second '_'-separated segment,
					// uppercased, becomes ResourceKeyname, so 'cat_sword_x' yields 'SWORD'.
					definition._resourceKeyname = definition.keyname.Split('_')[1].ToUpper();
					// The whole key is compared against the UnitWeaponCategory member names. Any
					// key that is not an exact member name falls back to CAT_MONSTER_WEAPON.
					if(Enum.IsDefined(typeof(UnitWeaponCategory),(string)h[k]))
					{
						definition.categoryType = (UnitWeaponCategory)Enum.Parse(typeof(UnitWeaponCategory),(string)h[k]);
					}
					else
					{
						definition.categoryType = UnitWeaponCategory.CAT_MONSTER_WEAPON;
					}
					break;
				case "name":
					definition.name = h[k] as string;
					break;
				case "desc":
					definition.desc = h[k] as string;
					break;
				case "presentflagimg":
            case "present_image":
					definition.presentImageName = h[k] as string;
					break;
				case "fbx":
					definition.fbxName = h[k] as string;
					break;
				case "skillmotionlist":
			case "ani":
					// A value that is not an ArrayList leaves skillAniNames null rather than
					// empty.
					ArrayList skillNameArr = h[k] as ArrayList;
					if(skillNameArr != null)
					{
						definition.skillAniNames = KyUtil.ArrayList2Array<string>(skillNameArr);
					}
					break;
			}
		}



		return definition;
	}
}
