/* BattleCharacterDefinition.cs
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;


/// <summary>
/// Describes one battle character. Parse fills the display, body-size and classification fields
/// from a Hashtable, while every numeric stat and the skill list are read through a linked
/// CharacterStatDefinition, with fixed fallback values when none is found. That stat is looked up
/// in LocalDatabase by defaultStatId the first time Stat is read, unless StatId was assigned first.
/// UpdateDataLink resolves the battle class by keyname. The static Build methods then register one
/// BattleUnitDefinition for each character key not already stored, with player extra data for
/// heroes or monster extra data built from the stat's pattern.
/// </summary>
public class BattleCharacterDefinition : IKeyDefinitionData
{
	// ------------------------------------------------------
	public string keyname;
	/// <summary>
	/// Read lazily by the Stat getter, and only while no stat has been set; assigning StatId takes
	/// precedence over it.
	/// </summary>
	public string defaultStatId;

	// battle.character table
	public string name;
	public BattleClassDefinition battleClass;
	public string portraitImageName;
	public string skinTextureName;
	public string desc;
	public string shortDesc;
	public string deadSfxKey;
	public float uiOverhead = 0.1f;
	public float move = 1f;
	public float bodyWidth = 1f;
	public float bodyHeight = 1f;
	public float uiHpOffsetY;
	public BattleUnitModifierType modifierType = BattleUnitModifierType.NONE;
	public List<string> howToGetList = new List<string>();
	public CharacterPartsDefinition[] parts;

	public string upgradeTargetCharacterID;

	public UnitJobType jobType;
	public UnitGender gender;
	public string portrait;
	public string aniPrefix;
	public string attackAnimationType;
	public string fixedWeaponID;

	// protected properties
	private UnitSpecies _species;
	private EpisodeSeasonType _createdSeason;
	private BattleUnitType type;
	private string statId;
	private CharacterStatDefinition stat;
	public UnitRarityType unitRarityType;
    private string faceImageResourceName;
    /// <summary>
    /// Cache for HeroNum; -1 means not yet parsed from keyname. It stays -1 when the parse fails,
    /// so parsing is retried on every read.
    /// </summary>
    private int _heroNum = -1;
	// ------------------------------------------------------

	public BattleCharacterDefinition() 
	{
	}

	public string GetDefinitionKeyName() { return keyname; }
	/// <summary>
	/// Because skills forwards to Stat.skills, this clears the list held by the linked
	/// CharacterStatDefinition and then sets it to null there, which also affects every other
	/// character sharing that stat.
	/// </summary>
	public void DisposeDefinition()
	{
		keyname = null;
		name = null;
		portraitImageName = null;
		skinTextureName = null;
		desc = null;
		if (skills != null) {
			skills.Clear();
			skills = null;
		}
		portrait = null;
	}
	public void UpdateOutsideLink() { UpdateDataLink(null); }

	public BattleCharacterDefinition Clone()
	{
		// MemberwiseClone is shallow: the copy shares the same stat object, battle class, parts
		// array and howToGetList with the original, so changes to those objects show on both.
		BattleCharacterDefinition ddat = (BattleCharacterDefinition)this.MemberwiseClone();
		return ddat;
	}

	public override string ToString()
	{
		return string.Format("[B.Char]key:{0} name:{1}, p.image:{3}, skin:{4} <class:{2}>",
			keyname, name, battleClass.ToString(), portraitImageName, skinTextureName);
	}

	public UnitSpecies Species {
		get { return _species; }
	}
	
	public EpisodeSeasonType CreatedSeason {
		get { return _createdSeason; }
	}
	
	public BattleUnitType Type {
		get { return type; }
		protected set { type = value; }
	}
	
	/// <summary>
	/// Null or empty values are ignored. A non-empty id is always stored, but stat is replaced only
	/// when LocalDatabase returns a definition, so an unknown id leaves the previous stat in place
	/// while StatId reports the new id.
	/// </summary>
	public string StatId 
	{
		get { return statId; }
		set {
			if (string.IsNullOrEmpty(value))
				return;
			statId = value;
			CharacterStatDefinition newStat = LocalDatabase.Shared.GetDefinition<CharacterStatDefinition>(statId);
			if (newStat != null)
				stat = newStat;
		}
	}
	
	public CharacterStatDefinition Stat
	{
		get { 
			// With no stat and an empty defaultStatId it returns null without logging. With a
			// defaultStatId that is not found, it logs an error, returns null and retries the
			// lookup on the next read.
			if (stat == null) {
				if (string.IsNullOrEmpty(defaultStatId))
					return null;
				stat = LocalDatabase.Shared.GetDefinition<CharacterStatDefinition>(defaultStatId);
			}
			
			if (stat == null)
				Debug.LogError("Default Stat is NULL : " + keyname + "   ,defaultStatId : " + defaultStatId);
			
			return stat;
		}

		set { stat = value; }
	}

	public int GetMaxLevel()
	{
		// Scales with grade, which falls back to 1 without a stat; e.g. grade 3 with a
		// UnitMaxLevelExtension of 20 gives 60.
		return this.grade * GlobalSettingData.Shared.UnitMaxLevelExtension;
	}

	public string FaceImageResourceName {
		get { return faceImageResourceName; }
		set { faceImageResourceName = value; }
	}

	public string BlockSkillKeyname {
		get {
			foreach (SkillSlotDefinition SS in skills) {
				if (SS.type == SkillInvokeType.AB_HERO_SKILL)
					return SS.keyname;
			}
			return null;
		}
	}
	// stat definition --------------------------------------------
#region STAT
	public List<SkillSlotDefinition> skills {
		get { 
			if (Stat == null)
				return null;

			return Stat.skills; 
		}

		set {
			if (Stat == null)
				return;

			Stat.skills = value; 
		}
	}
	/// <summary>
	/// Each getter in this group returns a fixed default when Stat is null, e.g. grade 1,
	/// criticalRate 0.1 and criticalPower 0.5; the ObscuredFloat values are cast to float.
	/// </summary>
	public int grade { get { return Stat == null ? 1 : Stat.grade; }}
	public float resistKnockback { get { return Stat == null ? 0 : Stat.resistKnockback; }}

	public float initialHp { get { return Stat == null ? 1 : (float)Stat.initialHp; }}
	public float initialAttackDamage { get { return Stat == null ? 1 : (float)Stat.initialAttackDamage; }}
	public float growthHp { get { return Stat == null ? 1 : (float)Stat.growthHp; }}
	public float growthAttackDamage { get { return Stat == null ? 1 : (float)Stat.growthAttackDamage; }}
	public float criticalRate { get { return Stat == null ? 0.1f : (float)Stat.criticalRate; }}
	public float defense { get { return Stat == null ? 1 : (float)Stat.defense; }}
	public float resist { get { return Stat == null ? 1 : (float)Stat.resist; }}
	public float criticalPower { get { return Stat == null ? 0.5f : (float)Stat.criticalPower; }}
	public float vampRate { get { return Stat == null ? 0 : (float)Stat.vampRate; }}
	public float growthDefense { get { return Stat == null ? 1 : (float)Stat.growthDefense; }}
	public float growthResist { get { return Stat == null ? 1 : (float)Stat.growthResist; }}
	public float normalPenetrate { get { return Stat == null ? 0 : (float)Stat.normalPenetrate; }}
	public float magicPenetrate { get { return Stat == null ? 0 : (float)Stat.magicPenetrate; }}
	public int passiveSlotCount { get { return Stat == null ? 1 : Stat.passiveSlotCount; }}

	public string GetAnyAdvanceSkillKeyname()
	{
		// Returns the keyname of the first slot, in list order, that SkillCommon.IsPrimaryAction
		// rejects, or null when every slot is a primary action.
		foreach (SkillSlotDefinition SS in skills) {
			if (SkillCommon.IsPrimaryAction(SS.type) == false)
				return SS.keyname;
		}

		return null;
	}

	public CharacterSkillDefinition GetAnyAdvanceSkillDefinition()
	{
		return CharacterSkillDefinition.Get(GetAnyAdvanceSkillKeyname());
	}
#endregion

	private string _name;
	/// <summary>
	/// Localizes name on first use and caches the result; an empty result is not cached, so the
	/// lookup repeats until it yields text.
	/// </summary>
	public string GetUnitName() {
		if (string.IsNullOrEmpty(_name))
			_name = TextLocaleDefinition.GetCurrentLocaleText(name);
		return _name;
	}

	public int HeroNum {
		get
		{
			if (_heroNum < 0) {
				// LIMITED strips a 17-character prefix and every other rarity strips 9. An
				// ADVENTURER keyname of 12 characters keeps its last 3; if they are "042", the
				// result is 42. A keyname no longer than the offset, or a remainder that is not an
				// integer, leaves -1.
				int offset = 9;

				switch(unitRarityType)
				{
					case UnitRarityType.ADVENTURER:
					case UnitRarityType.LEGENDARY:
					case UnitRarityType.DESTINY:
						offset = 9;
						break;

					case UnitRarityType.LIMITED:
						offset = 17;
						break;
				}

				if(offset < keyname.Length)
				{
					string heroNumString = keyname.Remove(0, offset);
					int tempHeroNum = 0;
					if(int.TryParse(heroNumString, out tempHeroNum))
						_heroNum = tempHeroNum;
				}
			}

			return _heroNum;
		}
	}
	
	public bool GetResult()
	{
		// True when no stat is loaded or the stat's current values still match the hash taken when
		// it was parsed. Only the cached field is checked, so the lazy load in Stat is not
		// triggered.
		if (stat != null) {
			if (stat.GetResult() == false)
				return false;
		}

		return true;
	}

	public void UpdateDataLink(string battleclass_keyname = null)
	{
		// With no keyname given, the current class's own keyname is reused; with neither, the link
		// is left unchanged.
		if (battleClass != null && battleclass_keyname == null)
			battleclass_keyname = battleClass.keyname;

		if (battleclass_keyname == null)
			return;

		battleClass = LocalDatabase.Shared.GetDefinition<BattleClassDefinition>(battleclass_keyname);
		// An unknown keyname yields a placeholder holding only the keyname, so a later call with
		// null (as UpdateOutsideLink makes) can look it up again once the class is loaded.
		if (battleClass == null) {
			battleClass = new BattleClassDefinition() { keyname = battleclass_keyname };
		}
	}

	public struct SkillSlotDefinition
	{
		public SkillInvokeType	type;
		public string 			keyname;
	}

	// Parse : from toast db
	public void ParseSkills(ArrayList ar)
	{
		// Each Hashtable maps invoke-type names to skill keynames, and every key becomes one slot
		// appended to the stat's list. Enum.Parse throws on a name not in SkillInvokeType, and
		// skills is null unless a stat is linked.
		foreach(Hashtable ht in ar) 
		{
			foreach (string key in ht.Keys)
			{
				SkillSlotDefinition ssd = new SkillSlotDefinition();
				ssd.type    = (SkillInvokeType)(int)Enum.Parse(typeof(SkillInvokeType), key);
				ssd.keyname = ht[key] as string;
				skills.Add(ssd);
			}
		}
	}

	// Static methods
	public static string GetKeynameFromRecord(Toast.Chameleon.Record r) { return r.GetString("id"); }

	public static BattleCharacterDefinition ParseRemote(Hashtable h)
	{
		BattleCharacterDefinition ddat = BattleCharacterDefinition.Parse(h);
		return ddat;
	}

	/// <summary>
	/// Iterates every stored character, heroes included. A key that already has a
	/// BattleUnitDefinition is kept, so whichever Build method runs first for a key decides its
	/// extra data. Characters without a Stat get no unit registered.
	/// </summary>
	public static void BuildMonsterUnitDefinition()
	{
		BattleCharacterDefinition[] defs = LocalDatabase.Shared.GetDefinitions<BattleCharacterDefinition>();
		for (int i = 0, imax = defs.Length; i < imax; ++i) {
			BattleCharacterDefinition c = defs[i];
			
			// skip exist object
			BattleUnitDefinition u = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(c.keyname);
			if (u != null)
				continue;
			
			// build battle unit
			u = new BattleUnitDefinition();
			u.key = c.keyname;
			u.characterKey = c.keyname;
			
			CharacterDefaultWeaponDefinition dw = LocalDatabase.Shared.GetDefinition<CharacterDefaultWeaponDefinition>(u.characterKey);
			if (dw != null) u.weaponKey = dw.weaponKeyname;
			
			if (c.Stat == null) {
				continue;
			}
			
			// monster extra data
			MonsterUnitExData ex = new MonsterUnitExData();
			ex.ActionKey = c.Stat.pattern;
			ex.UpdateDataLink();
			u.exData = ex;
			LocalDatabase.Shared.UpdateDefinition<BattleUnitDefinition>(u.GetDefinitionKeyName(), u);
		}
	}

	/// <summary>
	/// Works like the parameterless version but for one character. The stat-dependent part and the
	/// registration run inside the callback given to MuInterval.NextFrameOnceUnique, so the unit is
	/// not in LocalDatabase until that callback runs.
	/// </summary>
	protected static void BuildMonsterUnitDefinition(BattleCharacterDefinition d)
	{
		// skip exist object
		BattleUnitDefinition u = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(d.keyname);
		if (u != null)
			return;

		// build battle unit
		u = new BattleUnitDefinition();
		u.key = d.keyname;
		u.characterKey = d.keyname;

		CharacterDefaultWeaponDefinition dw = LocalDatabase.Shared.GetDefinition<CharacterDefaultWeaponDefinition>(u.characterKey);
		if (dw != null)
			u.weaponKey = dw.weaponKeyname;

		MuInterval.NextFrameOnceUnique(()=> {
			if (d.Stat == null) {
				return;
			}
			
			// monster extra data
			MonsterUnitExData ex = new MonsterUnitExData();
			ex.ActionKey = d.Stat.pattern;
			ex.UpdateDataLink();

			u.exData = ex;
			LocalDatabase.Shared.UpdateDefinition<BattleUnitDefinition>(u.GetDefinitionKeyName(), u);
		}, false);
	}

	protected static BattleCharacterDefinition Parse(Hashtable h)
	{
		BattleCharacterDefinition	ddat = new BattleCharacterDefinition();

		// Keys are handled in array order. Aliases share a field, so if both spellings are
		// present, the later one wins. Numeric values are unboxed with (float) and must be stored
		// as floats.
		string[] akeys = DashExtension.GetKeyArray(h);
		for (int i = 0, imax = akeys.Length; i < imax; ++i) {
			switch (akeys[i]) {
			case "id" :
			case "key" :
				ddat.keyname = (string)h[akeys[i]];
				break;
			case "name" :
				ddat.name = (string)h[akeys[i]];
				break;
			case "classid" :
			case "class" :
				// Resolves the class immediately, so BattleClassDefinition entries must already be
				// in LocalDatabase; otherwise a placeholder is kept until the next UpdateDataLink.
				ddat.UpdateDataLink((string)h[akeys[i]]);
				break;
			case "battleportraitimage" :
			case "portrait_image" :
				ddat.portraitImageName = (string)h[akeys[i]];
				break;
			case "skin_tex" :
				ddat.skinTextureName = (string)h[akeys[i]];
				break;
			case "desc" :
				ddat.desc = (string)h[akeys[i]];
				break;
			case "simpledesc" :
				ddat.shortDesc = (string)h[akeys[i]];
				break;
			case "move" :
				ddat.move = (float)h[akeys[i]];
				break;
			case "ui_hp_offset_y" :
			case "ui.hp.offset.y" :
				ddat.uiHpOffsetY = (float)h[akeys[i]];
				break;
			case "overhead" :
				ddat.uiOverhead = (float)h[akeys[i]];
				break;
			case "bodywidth" :
			case "body.width" :
				ddat.bodyWidth = (float)h[akeys[i]];
				break;
			case "bodyheight" :
			case "body.height" :
				ddat.bodyHeight = (float)h[akeys[i]];
				break;
			case "deadsound" :
				ddat.deadSfxKey = h[akeys[i]] as string;
				break;
			case "drawmode" :
				string drawmode = h[akeys[i]] as string;
				if (string.IsNullOrEmpty(drawmode))
					break;

				// Upper-cased before matching; an unknown name leaves modifierType at NONE.
				drawmode = drawmode.ToUpper();
				if (Enum.IsDefined(typeof(BattleUnitModifierType), drawmode))
					ddat.modifierType = (BattleUnitModifierType)Enum.Parse(typeof(BattleUnitModifierType), drawmode);
				break;
			case "parts" :
				if (h[akeys[i]] != null &&
					h[akeys[i]] is ArrayList) {
					List<CharacterPartsDefinition> list = new List<CharacterPartsDefinition>();
					foreach (Hashtable objectParts in h[akeys[i]] as ArrayList) {
						list.Add(CharacterPartsDefinition.Parse(objectParts));
					}
					if (list.Count > 0)
						ddat.parts = list.ToArray();
				}
				break;
			case  "upgradetargethero" :
				ddat.upgradeTargetCharacterID = h[akeys[i]] as string;
				break;
			case "howtoget":
				if(h[akeys[i]] != null &&
				   h[akeys[i]] is ArrayList) {
					ddat.howToGetList = new List<string>(KyUtil.ArrayList2Array<string>(h[akeys[i]] as ArrayList));
				}
				break;
			case "job" :
				// Missing or unknown values fall back to Monster; gender and rarity below likewise
				// fall back to NONE and ADVENTURER.
				if (h[akeys[i]] != null && Enum.IsDefined(typeof(UnitJobType), (string)h[akeys[i]]))
					ddat.jobType = (UnitJobType)Enum.Parse(typeof(UnitJobType), (string)h[akeys[i]]);
				else
					ddat.jobType = UnitJobType.Monster;
				break;
			case "face_tex":
				ddat.faceImageResourceName = h[akeys[i]] as string;
				break;
			case "gender" :
				if (h[akeys[i]] != null && Enum.IsDefined(typeof(UnitGender), (string)h[akeys[i]]))
					ddat.gender = (UnitGender)Enum.Parse(typeof(UnitGender), (string)h[akeys[i]]);
				else
					ddat.gender = UnitGender.NONE;
				break;
			case "rarity" :
                string typeString = (string)h[akeys[i]];
				if(h[akeys[i]] != null && Enum.IsDefined(typeof(UnitRarityType), typeString))
                    ddat.unitRarityType = (UnitRarityType) Enum.Parse(typeof(UnitRarityType), typeString);
                else
                    ddat.unitRarityType = UnitRarityType.ADVENTURER;
				break;
			case "portrait" :
                ddat.portrait = (string)h[akeys[i]];
				break;
			case "species":
				if (h[akeys[i]] != null)
				{
					string species = (h[akeys[i]] as string).ToUpper();
					if (Enum.IsDefined(typeof(UnitSpecies), species))
						ddat._species = (UnitSpecies)Enum.Parse(typeof(UnitSpecies), species);
				}
				break;
			case "season":
				if (h[akeys[i]] != null) {
					string season = h[akeys[i]] as string;
					if (string.IsNullOrEmpty(season)) {
						ddat._createdSeason = EpisodeSeasonType.NOTDEFINED;
					} else {
						// A non-empty value must be an integer string, since int.Parse throws
						// otherwise; the number is cast straight to EpisodeSeasonType.
						int id = int.Parse(season);
						ddat._createdSeason = (EpisodeSeasonType)id;
					}
				}
				break;
			case "default_stat_id": // remote
				ddat.defaultStatId = (string)h[akeys[i]];
				break;
			case "type" :
				string catype = ((string)h[akeys[i]]).ToUpper();
				// Upper-cased first; unknown names give UNKNOWN, which BuildAllHeroUnitDefinitions
				// skips.
				ddat.type = BattleUnitType.UNKNOWN;
				if (Enum.IsDefined(typeof(BattleUnitType), catype))
					ddat.type = (BattleUnitType)Enum.Parse(typeof(BattleUnitType), catype);
				break;
			case "animationclipprefix":
				if (h[akeys[i]] != null)
					ddat.aniPrefix = ((string)h[akeys[i]]).ToLower();
				break;
			case "fixed_weapon_id":
				if (h[akeys[i]] != null)
				{
					ddat.fixedWeaponID = (string)h[akeys[i]];
				}
				break;
			}
		}
		return ddat;
	}

	#region CONVERT DEFINITION
	/// <summary>
	/// Registers units only for HERO characters, then calls UpdateDefinitionDataLink on the whole
	/// database once all are added.
	/// </summary>
	public static void BuildAllHeroUnitDefinitions()
	{
		BattleCharacterDefinition[] defs = LocalDatabase.Shared.GetDefinitions<BattleCharacterDefinition>();
		foreach (BattleCharacterDefinition c in defs) {
			if (c.Type != BattleUnitType.HERO)
				continue;
			
			BattleCharacterDefinition.BuildPlayerUnitDefinition(c);
		}
		LocalDatabase.Shared.UpdateDefinitionDataLink();
	}
	
	/// <summary>
	/// Skips keys that already have a unit. Unlike the monster path, it needs no stat and does no
	/// default-weapon lookup.
	/// </summary>
	public static void BuildPlayerUnitDefinition(BattleCharacterDefinition c)
	{
		// skip exist object
		BattleUnitDefinition u = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(c.keyname);
		if (u != null)
			return;
		
		// build battle unit
		u = new BattleUnitDefinition();
		u.key = c.keyname;
		u.characterKey = c.keyname;
		
		PlayerUnitExData ex = new PlayerUnitExData();
		u.exData = ex;
		LocalDatabase.Shared.UpdateDefinition<BattleUnitDefinition>(u.GetDefinitionKeyName(), u);
	}

    #endregion
}
