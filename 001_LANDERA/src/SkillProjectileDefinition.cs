/*
 * Loads projectile definitions. ParseRemote takes a raw record, unwrapping a projectile_json
 * sub-table when one is present, reads its key and stores the table in LocalDatabase.Shared.
 * SkillProjectileDefinition.Get looks that table up by key and builds a new typed definition on
 * each call by walking its keys. During that walk, the hit and fire VFX and audio definitions are
 * resolved through the same database.
 */
using System.Collections;

public class SkillProjectileDefinitionHash : IKeyDefinitionData {
	/// <summary>
	/// Kept as the raw table; each call to SkillProjectileDefinition.Get re-parses it into a fresh
	/// object.
	/// </summary>
	public Hashtable defHash;
	string key;
	
	public string GetDefinitionKeyName() {
		return key;
	}
	
	public void DisposeDefinition() {
		defHash = null;
	}
	
	public void UpdateOutsideLink() {} //nothing
	
	/// <summary>
	/// Reads the record's "id" field, whereas ParseRemote keys the entry by the table's "key"
	/// field.
	/// </summary>
	public static string GetKeynameFromRecord(Toast.Chameleon.Record r) {
		return r.GetString("id");
	}
	
	public static SkillProjectileDefinitionHash ParseRemote(Hashtable h) {
		SkillProjectileDefinitionHash dh = new SkillProjectileDefinitionHash();
		
		if (h.ContainsKey("projectile_json")) {
			dh.defHash = h["projectile_json"] as Hashtable;
		} else {
			dh.defHash = h;
		}
		
		// If the table has no "key" entry, key stays null and the definition is stored under null.
		if (dh.defHash.ContainsKey("key")) {
			dh.key = dh.defHash["key"] as string;
		}
		
		LocalDatabase.Shared.UpdateDefinition<SkillProjectileDefinitionHash>(dh.key, dh);
		
		return dh;
	}
}

public class SkillProjectileDefinition {
	public Hashtable props = new Hashtable();

	public string keyName;
	public string colliderName;

	public CollisionTargetingMethod targetingMethod;
	public CollisionTimingMethod timingMethod;
	
	public float tickInterval;

	public string aiName;

	public AttachTarget attach;
	public float attachX;
	public float attachY;

	public VFXDefinition hitVfxDefinition;
	public AudioDefinition hitSfxDefinition;

	public AudioDefinition fireSfxDefinition;

	public BodyScalingType scalingProjectile;		//벤 스킬중 시간정지 중지 대응

	public float dmgVariation;

	public SkillProjectileDefinition(SkillProjectileDefinitionHash dh) {
		ParseDefinitionHash(dh.defHash);
	}

	/// <summary>
	/// For example, colliderName "Arrow" gives "SKILL/ProjectileCollider/Arrow".
	/// </summary>
	public string ProjectileColliderPrefabPath {
		get {
			return string.Format("SKILL/ProjectileCollider/{0}", colliderName);
		}
	}

	protected void ParseDefinitionHash(Hashtable props) {
		// Keys are matched in lower case, but values are read back with the original key. The
		// foreach cast requires every key to be a string.
		ArrayList keys = new ArrayList(props.Keys);

		foreach (string key in keys) {
			switch (key.ToLower()) {
				case "key" : {
					this.keyName = (string)props[key];
				} break;

				case "collider" : {
					this.colliderName = (string)props[key];
				} break;

				case "target" : {
					// Enum.Parse is case-sensitive here and throws ArgumentException when the name
					// matches no member; the same holds for "timing" and "attach".
					this.targetingMethod = (CollisionTargetingMethod)System.Enum.Parse(typeof(CollisionTargetingMethod), props[key] as string);
				} break;

				case "timing" : {
					this.timingMethod = (CollisionTimingMethod)System.Enum.Parse(typeof(CollisionTimingMethod), props[key] as string);
				} break;
				
				case "ai" : {
					this.aiName = (string)props[key];
				} break;

				case "attach" : {
					this.attach = (AttachTarget)System.Enum.Parse(typeof(AttachTarget), props[key] as string);
				} break;
				
				case "attach.x" : {
					// A direct unbox requires a boxed float; a boxed double or int throws
					// InvalidCastException. The same applies to attach.y, tick.interval and
					// dmg.variation.
					this.attachX = (float)(props[key]);
				} break;
				
				case "attach.y" : {
					this.attachY = (float)(props[key]);
				} break;
				
				case "hitvfx" : {
					this.hitVfxDefinition = LocalDatabase.Shared.GetDefinition<VFXDefinition>(props[key] as string);
				} break;

				case "hitsfx" : {
                    this.hitSfxDefinition = LocalDatabase.Shared.GetDefinition<AudioDefinition>(props[key] as string);
				} break;

				case "firesfx" : {
					this.fireSfxDefinition = LocalDatabase.Shared.GetDefinition<AudioDefinition>((string)props[key]);
				} break;
				
				case "scaling" : {//벤 스킬중 시간정지 중지 대응
					this.scalingProjectile = SkillCommon.ParseBodyScalingType((bool)props[key]);
				} break;

				case "props" : {
					Hashtable propshash = (Hashtable)props[key];
					// tick.interval is copied into its own field and also stays in the merged
					// props table.
					if(propshash.ContainsKey("tick.interval")){
						this.tickInterval = (float)(propshash["tick.interval"]);
					}

					this.props.CopyMergeFrom(propshash);
				} break;

				case "dmg.variation" : {
					this.dmgVariation = (float)(props[key]);
				} break;
			}
		}
	}

	public static SkillProjectileDefinition Get(string prj_keyname) {
		SkillProjectileDefinitionHash dh = LocalDatabase.Shared.GetDefinition<SkillProjectileDefinitionHash>(prj_keyname);
		if (dh != null) {
			return new SkillProjectileDefinition(dh);
		}
		return null;
	}

	public static void ParseProjectiles(ArrayList defs) {
		// Each element must be a Hashtable, or the foreach cast throws.
		foreach (Hashtable def in defs) {
			SkillProjectileDefinitionHash dh = SkillProjectileDefinitionHash.ParseRemote(def);
			LocalDatabase.Shared.UpdateDefinition<SkillProjectileDefinitionHash>(dh.GetDefinitionKeyName(), dh);
		}
	}
}
