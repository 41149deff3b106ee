/*
 * Holds one weapon's parsed stats and metadata, plus static helpers that map enums to localisation
 * text keys and search LocalDatabase for related weapons. Parse fills a definition from a
 * Hashtable and resolves its category through UpdateDataLink. It then stores a CRC32 of
 * attackDamage and attackCountPerSec, which GetResult later recomputes to report whether those two
 * values still match what was parsed. UpdateOutsideLink re-runs the category lookup, so a
 * placeholder category created before categories were stored can be replaced. WeaponNum and
 * GetWeaponName compute lazily and cache their results in private fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class BattleWeaponDefinition : IKeyDefinitionData
{
	/// <summary>
	/// Stats use ObscuredFloat from the CodeStage anti-cheat library, which keeps values encoded in
	/// memory. Each one stays zero when the input lacks its key.
	/// </summary>
	public      ObscuredFloat   criticalRate    = 0f;
	public      ObscuredFloat   vampRate        = 0f;
	public      ObscuredFloat   criticalPower   = 0f;
    public      ObscuredFloat   defense         = 0f;
    public      ObscuredFloat   resist          = 0f;
    public      ObscuredFloat   normalPenetrate = 0f;
	public      ObscuredFloat   magicPenetrate  = 0f;
	
	
	public enum WeaponType
	{
		NONE,
		HERO,
		EXP,
		MONSTER
	}

	public string keyname;
	public string name;
	public string desc;
	public int grade;
	public BattleWeaponCategoryDefinition category;
	public string textureName;
    public SkillInvokeType blockBonusType;
    public float blockBonusValue;
    /// <summary>
    /// Checksum captured at the end of Parse and compared by GetResult.
    /// </summary>
    uint hashcode;
	public ObscuredFloat attackDamage;
	public ObscuredFloat attackCountPerSec;
	public ObscuredFloat hp;
	public float range;
	public WeaponType type;
	public EWEAPON_SLOT_TYPE Slot1Type;
	public EWEAPON_SLOT_TYPE Slot2Type;
	public EWEAPON_SLOT_TYPE Slot3Type;
    public EWEAPON_BAIT_TYPE baitType;

	public HashSet<string> ReqHero = new HashSet<string>();

	public List<string> howToGetList = new List<string>();

    string iconResourceName;

    public string UpgradeTargetWeapon;
    public string LeastReqHeroKey;

    public EWEAPON_RARITY_TYPE Rarity;

	/// <summary>
	/// Cache for the localised name filled by GetWeaponName, separate from the raw text key held in
	/// name.
	/// </summary>
	private string _name;
	
    /// <summary>
    /// -1 means not yet computed or not parseable; see WeaponNum.
    /// </summary>
    int _weaponNum = -1;

	public BattleWeaponDefinition()
	{

	}

    public string GetDefinitionKeyName()
    {
        return this.keyname;
    }

    /// <summary>
    /// Clears only keyname, name and textureName; stats, category and lists stay set.
    /// </summary>
    public void DisposeDefinition()
    {
        this.keyname = null;
        this.name = null;
        this.textureName = null;
    }

    /// <summary>
    /// Passes no key, so UpdateDataLink reuses the current category's keyname.
    /// </summary>
    public void UpdateOutsideLink()
    {
        this.UpdateDataLink();
    }

	/// <summary>
	/// Maps a convert-slot type to its localisation key. Any unlisted value returns an empty string
	/// instead of throwing.
	/// </summary>
	public static string GetTextData(EWEAPON_SLOT_TYPE type)
	{
		switch(type)
		{
		case EWEAPON_SLOT_TYPE.ATTACK:
			return "TEXT_WEAPON_CONVERT_INFO_ATK";
		case EWEAPON_SLOT_TYPE.DEFENSE:
			return "TEXT_WEAPON_CONVERT_INFO_DEF";
		case EWEAPON_SLOT_TYPE.UTILITY:
			return "TEXT_WEAPON_CONVERT_INFO_UTL";
		case EWEAPON_SLOT_TYPE.EXCLUSIVE:
			return "TEXT_WEAPON_CONVERT_INFO_EXC";
		case EWEAPON_SLOT_TYPE.RANDOM:
			return "TEXT_CLT_WEP_CONVERT_RANDOM_OPTION";
		default:
			return string.Empty;
		}
	}

	public static string GetRarityTextData(EWEAPON_RARITY_TYPE type)
	{
		switch(type)
		{
		case EWEAPON_RARITY_TYPE.ANTIQUE:
			return "TEXT_CLT_WEAPON_CAT_OLD";
		case EWEAPON_RARITY_TYPE.BAIT:
			return "TEXT_CLT_WEAPON_CAT_BAIT";
		case EWEAPON_RARITY_TYPE.LEGENDARY:
			return "TEXT_CLT_WEAPON_CAT_ULT";
		case EWEAPON_RARITY_TYPE.NORMAL:
			return "TEXT_CLT_WEAPON_CAT_NORMAL";
		case EWEAPON_RARITY_TYPE.LIMITED:
			return "TEXT_CLT_WEAPON_CAT_LIMITED";
		default:
			return string.Empty;
		}
	}

	/// <summary>
	/// The class and category helpers return the same text key for matching pairs. For example,
	/// CLA_WARRIOR and CAT_SWORD both give TEXT_WEAPON_CATE_SWORD.
	/// </summary>
	public static string GetWeaponClassText(UnitClassType type)
	{
		switch(type)
		{
		case UnitClassType.CLA_WARRIOR:
			return "TEXT_WEAPON_CATE_SWORD";
		case UnitClassType.CLA_PALADIN:
			return "TEXT_WEAPON_CATE_HAMMER";
		case UnitClassType.CLA_ARCHER:
			return "TEXT_WEAPON_CATE_BOW";
		case UnitClassType.CLA_HUNTER:
			return "TEXT_WEAPON_CATE_GUN";
		case UnitClassType.CLA_WIZARD:
			return "TEXT_WEAPON_CATE_STAFF";
		case UnitClassType.CLA_PRIEST:
			return "TEXT_WEAPON_CATE_ORB";
		default:
			return string.Empty;
		}
	}

	public static string GetWeaponCategoryText(UnitWeaponCategory type)
	{
		switch(type)
		{
		case UnitWeaponCategory.CAT_SWORD:
			return "TEXT_WEAPON_CATE_SWORD";
		case UnitWeaponCategory.CAT_HAMMER:
			return "TEXT_WEAPON_CATE_HAMMER";	
		case UnitWeaponCategory.CAT_BOW:
			return "TEXT_WEAPON_CATE_BOW";
		case UnitWeaponCategory.CAT_GUN:
			return "TEXT_WEAPON_CATE_GUN";
		case UnitWeaponCategory.CAT_STAFF:
			return "TEXT_WEAPON_CATE_STAFF";
		case UnitWeaponCategory.CAT_ORB:
			return "TEXT_WEAPON_CATE_ORB";
		default:
			return string.Empty;
		}
	}





    /// <summary>
    /// Returns the first stored weapon of exactly this grade whose ReqHero set contains key, or
    /// null. Grades below 4 return null without scanning, so grade 3 gives null even when a match
    /// exists.
    /// </summary>
    public static BattleWeaponDefinition GetLegendaryWeaponKey(string key, int grade)
    {
        if (grade < 4)
            return null;
        var definitions = LocalDatabase.Shared.GetDefinitions<BattleWeaponDefinition>();
        foreach (var definition in definitions)
        {
            if (definition.ReqHero.Contains(key) && definition.grade == grade)
            {
                return definition;
            }
        }

        return null;
        
    }

    /// <summary>
    /// Finds the weapon that upgrades into a legendary one; any rarity other than LEGENDARY,
    /// including LIMITED, gives null. At grade 4 it takes the first ANTIQUE weapon with the same
    /// category type, so the argument and every ANTIQUE weapon scanned need a non-null category.
    /// Other grades take the first weapon whose UpgradeTargetWeapon equals this key.
    /// </summary>
    public static BattleWeaponDefinition GetLegendarySourceWeapon(BattleWeaponDefinition definition)
    {
        if(definition.Rarity != EWEAPON_RARITY_TYPE.LEGENDARY)
            return null;

        BattleWeaponDefinition sourceWeapon = null;

        var definitions = LocalDatabase.Shared.GetDefinitions<BattleWeaponDefinition>();

        if (definition.grade == 4)
        {
            for (int i = 0; i < definitions.Length; i++)
            {
                if (definitions[i].Rarity == EWEAPON_RARITY_TYPE.ANTIQUE && definitions[i].category.categoryType == definition.category.categoryType)
                {
                    sourceWeapon = definitions[i];
                    break;
                }
            }
        }
        else
        {
            for (int i = 0; i < definitions.Length; i++)
            {
                if (definitions[i].UpgradeTargetWeapon == definition.GetDefinitionKeyName())
                {
                    sourceWeapon = definitions[i];
                    break;
                }
            }
        }

        return sourceWeapon;
    }

	public string IconResourceName
	{
        get
        {
            return iconResourceName;
        }
        set
        {
            iconResourceName = value;
        }
	}

    /// <summary>
    /// LIMITED counts as legendary here, unlike in GetLegendarySourceWeapon, which accepts only
    /// LEGENDARY.
    /// </summary>
    public bool IsLegendary()
    {
        return Rarity == EWEAPON_RARITY_TYPE.LEGENDARY || Rarity == EWEAPON_RARITY_TYPE.LIMITED;

    }

    /// <summary>
    /// ANTIQUE is always upgradable, and LEGENDARY or LIMITED only when UpgradeTargetWeapon names a
    /// target. Every other rarity returns false.
    /// </summary>
    public bool IsUpgradable()
    {
        if (Rarity == EWEAPON_RARITY_TYPE.ANTIQUE)
            return true;

        if (Rarity == EWEAPON_RARITY_TYPE.LEGENDARY || Rarity == EWEAPON_RARITY_TYPE.LIMITED)
        {
            if (!string.IsNullOrEmpty(UpgradeTargetWeapon))
                return true;
        }

        return false;
    }

    public bool IsBait()
    {
        return Rarity == EWEAPON_RARITY_TYPE.BAIT;
    }

	/// <summary>
	/// Looks up the localised text for name once and caches it. If the lookup returns null or
	/// empty, nothing is cached and the next call looks it up again.
	/// </summary>
	public string GetWeaponName()
	{
		if(string.IsNullOrEmpty(_name))
		{
			_name = TextLocaleDefinition.GetCurrentLocaleText(name);
		}

		return _name;
	}

    /// <summary>
    /// Parses the numeric tail of keyname after a prefix whose length depends on rarity: 20 for
    /// LEGENDARY, 23 for LIMITED, 9 otherwise. For a 12-character NORMAL key, the last three
    /// characters are parsed, so a tail of '042' gives 42. A key no longer than the prefix, or a
    /// non-numeric tail, leaves -1. Only success is cached, so failures are recomputed on every
    /// access.
    /// </summary>
    public int WeaponNum
    {
        get
        {
            if (_weaponNum < 0)
            {
                var slotSize = 9;
                switch (Rarity)
                {
                    case EWEAPON_RARITY_TYPE.NORMAL:
                        slotSize = 9;
                        break;

                    case EWEAPON_RARITY_TYPE.LEGENDARY:
                        slotSize = 20;
                        break;

                    case EWEAPON_RARITY_TYPE.LIMITED:
                        slotSize = 23;
                        break;
                }
                
                if (slotSize < this.keyname.Length)    
                {
                    string s = keyname.Remove(0, slotSize);

                    int num = 0;
                    if (int.TryParse(s, out num))
                    {
                        _weaponNum = num;
                    }

                }
            }

            return _weaponNum;
        }
    }



    /// <summary>
    /// With no argument, re-resolves the current category by its keyname; with neither an argument
    /// nor a category, it returns early. A missing database entry becomes a placeholder holding
    /// only the keyname, so a later call can still relink to the real category once it is stored.
    /// </summary>
    public void UpdateDataLink(string category_key = null)
    {
        if (this.category != null && category_key == null)
        {
            category_key = this.category.keyname;
            
        }

        if (category_key == null)
            return;

        this.category = LocalDatabase.Shared.GetDefinition<BattleWeaponCategoryDefinition>(category_key);
        if (this.category == null)
        {
            this.category = new BattleWeaponCategoryDefinition { keyname = category_key };
        }
    
    }

    /// <summary>
    /// Reads the record's 'id' field, the same field Parse uses as keyname.
    /// </summary>
    public static string GetKeynameFromRecord(Toast.Chameleon.Record r)
    {
        return r.GetString("id");
    }
   
    public static BattleWeaponDefinition ParseRemote(Hashtable h)
    {
        return Parse(h);
    }

	public static BattleWeaponDefinition Parse(Hashtable h)
	{
        BattleWeaponDefinition definition = new BattleWeaponDefinition();

        // Paired case labels such as 'id'/'key' fill one field, so when both appear, the one later
        // in the key array wins.
        var keys = DashExtension.GetKeyArray(h);
        foreach (var key in keys)
        {
            switch (key)
            {
                case "id":
                case "key":
                    definition.keyname = (string)h[key];
                    break;
                case "desc":
                    definition.desc = (string)h[key];
                    break;
                case "name":
                    definition.name = (string)h[key];
                    break;
                case "grade":
                    // Numbers arrive boxed as float and must be unboxed as float first; any other
                    // boxed type throws InvalidCastException. Integer fields truncate toward zero,
                    // so 4.9 becomes 4.
                    definition.grade = (int)((float)h[key]);
                    break;
                case "categoryid":
                case "category":
                    // Resolves the category right away; if it is not stored yet, the placeholder
                    // from UpdateDataLink stays until UpdateOutsideLink runs.
                    definition.UpdateDataLink((string)h[key]);
                    break;
                case "skin_tex":
                case "texture":
                    definition.textureName = (string)h[key];
                    break;
                case "blockbonus.type":
                    // Unlike the other enum fields, this has no IsDefined check, so the text must
                    // match a SkillInvokeType member exactly or Enum.Parse throws.
                    definition.blockBonusType = (SkillInvokeType)Enum.Parse(typeof(SkillInvokeType), (string)h[key]);
                    break;
                case "blockbonus.value":
                    definition.blockBonusValue = (float)h[key];
                    break;
                case "attdmg":
                case "attack_damage":
                    // The float is stored through ObscuredFloat's implicit conversion from float.
                    definition.attackDamage = (float)h[key];
                    break;
                case "attspd":
                case "attack_persec":
                    definition.attackCountPerSec = (float)h[key];
                    break;
                case "hp":
                    definition.hp = (float)h[key];
                    break;
                case "critical_rate":
                    definition.criticalRate = (float)h[key];
                    break;
                case "critical_power":
                    definition.criticalPower = (float)h[key];
                    break;
                case "defense":
                    definition.defense = (float)h[key];
                    break;
                case "resist":
                    definition.resist = (float)h[key];
                    break;
                case "vamp_rate":
                    definition.vampRate = (float)h[key];
                    break;
                case "normal_penetrate":
                    definition.normalPenetrate = (float)h[key];
                    break;
                case "magic_penetrate":
                    definition.magicPenetrate = (float)h[key];
                    break;
                case "range":
                    definition.range = (float)h[key];
                    break;
                case "type":
                    // An unknown type name sets NONE explicitly. Unknown slot, rarity and bait
                    // names below leave their fields at the default instead.
                    if (Enum.IsDefined(typeof(WeaponType), (string)h[key]))
                    {
                        definition.type = (WeaponType)Enum.Parse(typeof(WeaponType), (string)h[key]);

                    }
                    else
                        definition.type = WeaponType.NONE;
                    break;
                case "convert_slot_1":
                    if (Enum.IsDefined(typeof(EWEAPON_SLOT_TYPE), (string)h[key]))
                    {
                        definition.Slot1Type = (EWEAPON_SLOT_TYPE)Enum.Parse(typeof(EWEAPON_SLOT_TYPE), (string)h[key]);
                    }
                    break;
                case "convert_slot_2":
                    if (Enum.IsDefined(typeof(EWEAPON_SLOT_TYPE), (string)h[key]))
                    {
                        definition.Slot2Type = (EWEAPON_SLOT_TYPE)Enum.Parse(typeof(EWEAPON_SLOT_TYPE), (string)h[key]);
                    }
                    break;
                case "convert_slot_3":
                    if (Enum.IsDefined(typeof(EWEAPON_SLOT_TYPE), (string)h[key]))
                    {
                        definition.Slot3Type = (EWEAPON_SLOT_TYPE)Enum.Parse(typeof(EWEAPON_SLOT_TYPE), (string)h[key]);
                    }
                    break;
                case "face_tex":
                    definition.iconResourceName = h[key] as string;
                    break;
                case "upgradetargetweapon":
                    definition.UpgradeTargetWeapon = h[key] as string;
                    break;
                case "reqhero":
                    {
                        ArrayList heroList = h[key] as ArrayList;
                        if (heroList != null)
                        {
                            // Every list item must be a string; the HashSet drops duplicates.
                            foreach (string hero in heroList)
                            {
                                definition.ReqHero.Add(hero);
                            }
                        }
                    }
                    break;
                case "rarity":
					// A null rarity is skipped before the string cast.
					if(h[key] == null)
						break;
                    if (Enum.IsDefined(typeof(EWEAPON_RARITY_TYPE), (string)h[key]))
                    {
                        definition.Rarity = (EWEAPON_RARITY_TYPE) Enum.Parse(typeof(EWEAPON_RARITY_TYPE),
                            (string)h[key]);
                    }
                    break;
                case "howtoget":
                    if (h[key] != null)
                    {
                        if (h[key] is ArrayList)
                        {
                            // Replaces the initial empty list; a value that is not an ArrayList
                            // keeps the list empty.
                            definition.howToGetList = new List<string>(
                                KyUtil.ArrayList2Array<string>(h[key] as ArrayList));
                        }
                    }
                    break;
                case "reqhero_ref":
                    definition.LeastReqHeroKey = h[key] as string;
                    break;
                case "bait_type":
                    var bt = h[key];
                    if (bt != null && Enum.IsDefined(typeof(EWEAPON_BAIT_TYPE), (string) bt))
                    {
                        definition.baitType = (EWEAPON_BAIT_TYPE) Enum.Parse(typeof(EWEAPON_BAIT_TYPE),
                            (string) h[key]);
                    }
                    break;
            }
        }

        // Computed after the loop, so it reflects the final attack values whatever the key order.
        definition.hashcode = definition.GetCurrentHashcode();

        return definition;
	}

    /// <summary>
    /// Concatenates the string forms of the two attack values and runs CRC32 over their UTF-8
    /// bytes. For example, damage 12.5 and speed 1 give the input '12.51'.
    /// </summary>
    public uint GetCurrentHashcode()
    {
        string input;
        input = string.Format("{0}{1}",
        this.attackDamage
        , this.attackCountPerSec);


        UZip.CRC32 crc_gen = new UZip.CRC32();
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(input);
        crc_gen.Update(bytes);

        return (uint)crc_gen._crc;
    }

    /// <summary>
    /// True only when the checksum recomputed now equals the one stored by Parse. A definition not
    /// built by Parse still has hashcode 0 to compare against.
    /// </summary>
    public bool GetResult()
    {
        uint newHashCode = this.GetCurrentHashcode();
        if (this.hashcode == newHashCode)
        {
            return true;
        }

        return false;
    }
}
