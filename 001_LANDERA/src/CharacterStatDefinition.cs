/* CharacterStatDefinition.cs
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Character stat definition.
/// </summary>
public class CharacterStatDefinition : IKeyDefinitionData
{
	// ------------------------------------------------------
	public string keyname;
	/// <summary>
	/// CRC32 of the combat values, taken when ParseRemote finishes; GetResult compares it with a
	/// freshly computed hash.
	/// </summary>
	private uint hashcode;

	public int grade = 1;

	public BattleClassDefinition battleClass;
	public float resistKnockback;

	public ObscuredFloat initialAttackDamage	= 3;
	public ObscuredFloat initialHp				= 10;
	public ObscuredFloat growthAttackDamage		= 1;
	public ObscuredFloat growthHp				= 2;
	public ObscuredFloat criticalRate			= 0;
	public ObscuredFloat defense				= 0;
	public ObscuredFloat growthDefense			= 0;
	public ObscuredFloat resist					= 0;
	public ObscuredFloat growthResist			= 0;
	public ObscuredFloat criticalPower			= 0;
	public ObscuredFloat vampRate				= 0;
	public ObscuredFloat normalPenetrate		= 0;
	public ObscuredFloat magicPenetrate			= 0;

	public int passiveSlotCount = 0;

	public List<BattleCharacterDefinition.SkillSlotDefinition> skills = new List<BattleCharacterDefinition.SkillSlotDefinition>();
	public string pattern;
	public string AddStatMaxId;
	// ------------------------------------------------------
	
	public CharacterStatDefinition() {}
	
	public string GetDefinitionKeyName() { return keyname; }
	public void DisposeDefinition()
	{
	}
	public void UpdateOutsideLink() {
	}

	/// <summary>
	/// Each Hashtable maps SkillInvokeType names to skill keynames, and each entry appends one
	/// slot. Enum.Parse throws on an unknown name, and repeated calls keep appending.
	/// </summary>
	public void ParseSkills(ArrayList ar)
	{
		foreach(Hashtable ht in ar) 
		{
			foreach (string key in ht.Keys)
			{
				BattleCharacterDefinition.SkillSlotDefinition ssd = new BattleCharacterDefinition.SkillSlotDefinition();
				ssd.type    = (SkillInvokeType)(int)Enum.Parse(typeof(SkillInvokeType), key);
				ssd.keyname = ht[key] as string;
				skills.Add(ssd);
			}
		}
	}

	/// <summary>
	/// Resolves battleClass by keyname. When no keyname is given, it reuses the current class's
	/// keyname; when LocalDatabase has no match, it stores a keyname-only placeholder.
	/// </summary>
	public void UpdateDataLink(string battleclass_keyname = null)
	{
		if (battleClass != null && battleclass_keyname == null)
			battleclass_keyname = battleClass.keyname;

		if (battleclass_keyname == null)
			return;

		battleClass = LocalDatabase.Shared.GetDefinition<BattleClassDefinition>(battleclass_keyname);
		if (battleClass == null) {
			battleClass = new BattleClassDefinition() { keyname = battleclass_keyname };
		}
	}
	
	// Static methods
	public static string GetKeynameFromRecord(Toast.Chameleon.Record r) { return r.GetString("id"); }
	public static CharacterStatDefinition ParseRemote(Hashtable h)
	{
		CharacterStatDefinition ddat = new CharacterStatDefinition();
		
		// Unlisted keys are ignored. Numbers arrive boxed as float, so integer fields go through
		// (int)(float); e.g. a grade of 3.0 becomes 3, with any fraction truncated.
		foreach (object rawKey in h.Keys)
		{
			string key = rawKey as string;
			switch (key) {
			case "statid" :
			case "id" :
			case "key" :
				ddat.keyname = (string)h[key];
				break;
			case "classid" :
			case "class" : ddat.UpdateDataLink((string)h[key]); break;
			case "grade" : ddat.grade = (int)(float)h[key]; break;

			case "skillconditionjson" : // remote_source
			case "skills" : // outdated
				// Both keys expect an ArrayList of Hashtables and append to skills.
				ddat.ParseSkills((ArrayList)h[key]);
				break;
				
			case "knockback_resistancerate" : // remote_source
			case "resist.knockback" : // local_source
				// Stored as a percentage and converted to a fraction: 25 becomes 0.25.
				ddat.resistKnockback = (float)h[key] * 0.01f;
				break;
				
			case "initialattdmg" : ddat.initialAttackDamage   = (float)h[key]; break;
			case "initialhp" :     ddat.initialHp             = (float)h[key]; break;
			case "growthattdmg" :  ddat.growthAttackDamage    = (float)h[key]; break;
			case "growthhp" :      ddat.growthHp              = (float)h[key]; break;
			case "passiveslot":
				ddat.passiveSlotCount = (int)(float)h[key];
				break;
			case "critprob" :      ddat.criticalRate          = (float)h[key]; break;
			case "defense" :       ddat.defense               = (float)h[key]; break;
			case "growthdefense" : ddat.growthDefense         = (float)h[key]; break;
			case "resist" :        ddat.resist                = (float)h[key]; break;
			case "growthresist" :  ddat.growthResist          = (float)h[key]; break;
			case "critpower" :     ddat.criticalPower         = (float)h[key]; break;
			case "vamp" :          ddat.vampRate              = (float)h[key]; break;
			case "normal_penetrate" : ddat.normalPenetrate    = (float)h[key]; break;
			case "magic_penetrate"  : ddat.magicPenetrate     = (float)h[key]; break;
			case "pattern": ddat.pattern = (string) h[key]; break;
			case "addstatmaxid":
			case "addstat_max_id" :
				ddat.AddStatMaxId = (string) h[key];
				break;
			}
		}

		// Taken after all fields are set, so GetResult reports true until a hashed value changes.
		ddat.hashcode = ddat.GetCurrentHashcode();
		return ddat;
	}
	
	public uint GetCurrentHashcode()
	{
		// Concatenates the twelve attack, HP, defense, resist, critical and penetration values in
		// their default string form and takes the CRC32 of the UTF-8 bytes. Grade,
		// resistKnockback, vampRate, passiveSlotCount, skills and pattern are not included, so
		// changes to them are not detected.
		string source = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}{9}{10}{11}",
		                              initialAttackDamage,growthAttackDamage,initialHp,growthHp,defense,growthDefense,resist,
		                              growthResist,criticalRate,criticalPower,normalPenetrate, magicPenetrate
		                              );
		UZip.CRC32 crc = new UZip.CRC32();
		byte[] buf = Encoding.UTF8.GetBytes(source);
		crc.Update(buf);
		
		return crc._crc;
	}

	public bool GetResult()
	{
		// Recomputes the hash on every call; any difference from the stored value returns false.
		uint current = GetCurrentHashcode();

		if (hashcode == current) // 동일
			return true;
		
		return false;
	}
}
