/*
 * Holds one sister skill's display data and its list of effect handlers, built from a decoded
 * Hashtable record rather than set piece by piece. ParseRemote walks the top-level keys and copies
 * each known one into a new instance. It passes every entry under
 * skillhandler_json.sisSkillHandlers to SisterSkillHandlerDefinition.ParseSisterSkillHandlerHash
 * and appends the results to handlers in array order. Keys that no case matches are ignored, and
 * absent keys leave field defaults in place. No state is shared between calls, so each parse
 * yields an independent object.
 */
using UnityEngine;
using System.Collections;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Reflection;

[System.Serializable]
public class SisterSkillDefinition : IKeyDefinitionData
{
	string id;
    public enum Category
    {
        NONE,
        COMMON,
		UNCOMMON,
        SIS_DOG,
        SIS_DESERT,
        SIS_FOREST,
        SIS_SEA,
        SIS_VOLCANO,
        SIS_WINTER
    };
    string initVFX;
    string ceremonyVFX;
    float bgDuration;
    string skillName;
    string sisterName;
    string skillDesc;
    string bgEffect;
    string fbxTexture;
    string dspTexture;
    int priority;
    string fBLikeTextureID;
    string fBLikeTextID;
    /// <summary>
    /// Initialised at declaration so ParseRemote can Add to it directly; it stays empty when the
    /// record has no sisSkillHandlers entry.
    /// </summary>
    public List<SisterSkillHandlerDefinition> handlers = new List<SisterSkillHandlerDefinition>();
    public string Id
    {
        get
        {
            return id;
        }
        set
        {
			id = value;
        }
    }

    public string InitVFX
    {
        get
        {
            return initVFX;
        }
        set
        {
            initVFX = value;
        }
    }

    public string CeremonyVFX
    {
        get
        {
            return ceremonyVFX;
        }
        set
        {
            ceremonyVFX = value;
        }
    }

    public float BgDuration
    {
        get
        {
            return bgDuration;
        }
        set
        {
            bgDuration = value;
        }
    }

    public string SkillName
    {
        get
        {
            return skillName;
        }
        set
        {
            skillName = value;
        }
    }

    public string SisterName
    {
        get
        {
            return sisterName;
        }
        set
        {
            sisterName = value;
        }
    }

    public string SkillDesc
    {
        get
        {
            return skillDesc;
        }
        set
        {
            skillDesc = value;
        }
    }

    public string BgEffect
    {
        get
        {
            return bgEffect;
        }
        set
        {
            bgEffect = value;
        }
    }
    public string FbxTexture
    {
        get
        {
            return fbxTexture;
        }
        set
        {
            fbxTexture = value;
        }
    }
    public string DspTexture
    {
        get
        {
            return dspTexture;
        }
        set
        {
            dspTexture = value;
        }
    }
    public int Priority
    {
        get
        {
            return priority;
        }
        set
        {
            priority = value;
        }
    }

    /// <summary>
    /// Read-only from outside. Only ParseRemote writes the backing field, from fb_like_texture_id,
    /// so it stays null on instances built any other way; FBLikeTextID below works the same with
    /// fb_like_text_id.
    /// </summary>
    public string FBLikeTextureID
    {
        get
        {
            return fBLikeTextureID;
        }
    }

    public string FBLikeTextID
    {
        get
        {
            return fBLikeTextID;
        }
    }

    #region iDefinitionKey implementation

    /// <summary>
    /// Returns Id, so an instance parsed from a record without an id key reports a null key name.
    /// </summary>
    public string GetDefinitionKeyName()
    {
		return this.Id;
    }

    #endregion

    #region IDefinition implementation

    public void DisposeDefinition()
    {
    }

    #endregion

    #region IDefinition implementation

    public void UpdateOutsideLink()
    {
    }

    #endregion

	#region Parser

    /// <summary>
    /// Each value is unboxed with a direct cast, so it must already have the exact boxed type. A
    /// number boxed as double or int makes (float)h[k] throw InvalidCastException, and a non-string
    /// in a text field does the same. A non-string key fails the same way in the foreach. Keys are
    /// visited in Hashtable order, which does not matter because each case writes a separate field.
    /// </summary>
    public static SisterSkillDefinition ParseRemote(Hashtable h)
	{
        SisterSkillDefinition instance = new SisterSkillDefinition();
        foreach (string k in h.Keys)
        {
            switch (k)
            {
                case "id":
                    instance.Id = (string)h[k];
                    break;
                case "init_vfx":
                    instance.InitVFX = (string)h[k];
                    break;
                case "ceremony_vfx":
                    instance.CeremonyVFX = (string)h[k];
                    break;
                case "skillname":
                    instance.SkillName = (string)h[k];
                    break;
                // The name key fills SisterName, not SkillName; the skill's own title comes from
                // skillname.
                case "name":
                    instance.SisterName = (string)h[k];
                    break;
                case "skilldesc":
                    instance.SkillDesc = (string)h[k];
                    break;
                case "bgduration":
                    instance.BgDuration = (float)h[k];
                    break;
                case "bgeffect":
                    instance.BgEffect = (string)h[k];
                    break;
                case "skillhandler_json":
                    // The handler block is a nested table. as yields null when the value is not a
                    // Hashtable, and the foreach below then throws NullReferenceException. Only
                    // the sisSkillHandlers key inside it is read.
                    Hashtable skillHandlerJson = h[k] as Hashtable;
                    foreach (string sk in skillHandlerJson.Keys)
                    {
                        switch (sk)
                        {
                            case "sisSkillHandlers":
                                // Same pattern: a non-ArrayList value gives null and the loop
                                // throws.
                                ArrayList sisterSkillHandler = skillHandlerJson[sk] as ArrayList;
                                // The foreach casts each element to Hashtable. Handlers keep the
                                // array's order, so three entries become handlers[0], [1] and [2]
                                // in that order.
                                foreach (Hashtable sishh in sisterSkillHandler)
                                {
                                    instance.handlers.Add(SisterSkillHandlerDefinition.ParseSisterSkillHandlerHash(sishh));
                                }
                                break;
                        }
                    }
                    break;
                case "skin_tex":
                    instance.FbxTexture = (string)h[k];
                    break;
                case "dsp_tex":
                    instance.DspTexture = (string)h[k];
                    break;
                case "priority":
                    // Priority arrives as a boxed float and is truncated toward zero: 3.9 becomes
                    // 3 and -1.5 becomes -1.
                    instance.Priority = (int)((float)h[k]);
                    break;
                case "fb_like_texture_id":
                    // Written through the field because the property has no setter.
                    instance.fBLikeTextureID = (string)h[k];
                    break;
                case "fb_like_text_id":
                    instance.fBLikeTextID = (string)h[k];
                    break;
            }
        }
        return instance;
	}
	#endregion
    
    /// <summary>
    /// One effect of the skill: whom it targets, which stat it changes, by how much, for how long
    /// and under what condition, plus visual-effect and buff data.
    /// </summary>
    public class SisterSkillHandlerDefinition
    {
        public enum SisterSkillConditions
        {
            UNKNOWN,
            Finish,
            Coincide,
            HPLower,
            Stun
        }
        public enum SisterSkillStats
        {
            UNKNOWN,
            HP,
            DmgReduce,
            AttDmg,
            AttSpd,
            Stun,
            Entangle,
            Purify,
            Purge,
            BuffEnhance,
            OnlyOneTouch,
            Berserk,
            BloodVine,
            Adrenalin,
            Tolerance,
            Blind,
            Airborne,
            ResistDebuff,
            AddState,
            StackSkill
        }
        public enum SisterSkillTargets
        {
            UNKNOWN,
            ALLY,
            ENEMY
        }

        public enum SisterSkillVFXTarget
        {
            TARGET,
            CAMERA
        }
        private SisterSkillTargets target;

        private float skillvalue;
        /// <summary>
        /// Keeps its enum default unless value.target names a defined member.
        /// </summary>
        public PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget valueTarget;
        /// <summary>
        /// Stays OTHERS unless buff.type names a defined BaseBuff.BuffType member.
        /// </summary>
        public BaseBuff.BuffType bufftype = BaseBuff.BuffType.OTHERS;

        /// <summary>
        /// -1 is what remains when the record has no value.greater key; the private setter means
        /// only the parser can change it.
        /// </summary>
        private float _valueGreater = -1f;
        public float valueGreater
        {
            get { return _valueGreater; }
            private set { _valueGreater = value; }
        }

        private float duration;
        private SisterSkillStats stat;
        private bool stun;
        private string vfx;
        private SisterSkillVFXTarget vfxTarget;
        private SisterSkillConditions condition;
        private float conditionValue;
        public bool isResistable;   // 서브스킬의 지속시간동안의 Buff/Debuff map에 등록한다. excute cleanse 정화 스킬 사용시 효과를 무시한다.
        public bool isIgnoreTimeScale;
        public string stringValue;
        public SisterSkillHandlerDefinition()
        {
        }

        public SisterSkillTargets Target
        {
            get
            {
                return target;
            }
            set
            {
                target = value;
            }
        }

        public float SkillValue
        {
            get
            {
                return skillvalue;
            }
            set
            {
                skillvalue = value;
            }
        }

        public float Duration
        {
            get
            {
                return duration;
            }
            set
            {
                duration = value;
            }
        }

        public SisterSkillStats Stat
        {
            get
            {
                return stat;
            }
            set
            {
                stat = value;
            }
        }

        public bool Stun
        {
            get
            {
                return stun;
            }
            set
            {
                stun = value;
            }
        }

        public string Vfx
        {
            get
            {
                return vfx;
            }
            set
            {
                vfx = value;
            }
        }

        public SisterSkillVFXTarget VfxTarget
        {
            get
            {
                return vfxTarget;
            }
            set
            {
                vfxTarget = value;
            }
        }

        public SisterSkillConditions Condition
        {
            get
            {
                return condition;
            }
            set
            {
                condition = value;
            }
        }

        public float ConditionValue
        {
            get
            {
                return conditionValue;
            }
            set
            {
                conditionValue = value;
            }
        }

        /// <summary>
        /// Follows the same pattern as ParseRemote for one handler record. Enum fields other than
        /// target are checked with Enum.IsDefined first, so an unknown name leaves the default
        /// instead of throwing. The defaults are UNKNOWN for Stat and Condition and TARGET for
        /// VfxTarget.
        /// </summary>
        public static SisterSkillHandlerDefinition ParseSisterSkillHandlerHash(Hashtable h)
        {
            SisterSkillHandlerDefinition instance = new SisterSkillHandlerDefinition();
            foreach (string k in h.Keys)
            {
                switch (k)
                {
                    case "target":
                        // target is parsed without an IsDefined check. A name other than UNKNOWN,
                        // ALLY or ENEMY makes Enum.Parse throw ArgumentException, which ends this
                        // parse and ParseRemote with it. A numeric string such as "2" is also
                        // accepted and gives ENEMY.
                        instance.Target = (SisterSkillTargets)((int)System.Enum.Parse(typeof(SisterSkillTargets), (string) h[k]));
                        break;
                    case "value":
                        instance.SkillValue = ((float)h[k]);
                        break;
                    case "value.target":
                        if (System.Enum.IsDefined(typeof(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget), (string)h[k]))
                        {
                            instance.valueTarget = (PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget)((int)System.Enum.Parse(typeof(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget), (string)h[k]));
                        }

                        break;
                    case "value.greater":
                        instance.valueGreater = (float)h[k];
                        break;
                    case "duration":
                        instance.Duration = ((float)h[k]);
                        break;
                    case "stat":
                        // IsDefined with a string compares against member names, case included.
                        // "AttDmg" sets Stat, while "attdmg" or "3" is skipped and Stat stays
                        // UNKNOWN.
                        if (System.Enum.IsDefined(typeof(SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillStats), (string)h[k]))
                        {
                            instance.Stat = (SisterSkillStats)((int)System.Enum.Parse(typeof(SisterSkillStats), (string)h[k]));
                        }
                        break;
                    case "stun":
                        // Must be a boxed bool. A 0/1 number or a "true" string throws
                        // InvalidCastException, and the same holds for ResistCleanse and
                        // Ignore_Time_Scale.
                        instance.Stun = ((bool)h[k]);
                        break;
                    case "vfx":
                        instance.Vfx = ((string)h[k]);
                        break;
                    case "vfx.target":
                        if (System.Enum.IsDefined(typeof(SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillVFXTarget), (string)h[k]))
                        {
                            instance.VfxTarget = (SisterSkillVFXTarget)((int)System.Enum.Parse(typeof(SisterSkillVFXTarget), (string)h[k]));
                        }
                        break;
                    case "condition":
                        if (System.Enum.IsDefined(typeof(SisterSkillDefinition.SisterSkillHandlerDefinition.SisterSkillConditions), (string)h[k]))
                        {
                            instance.Condition = (SisterSkillConditions)((int)System.Enum.Parse(typeof(SisterSkillConditions), (string)h[k]));
                        }
                        break;
                    case "condition.value":
                        instance.ConditionValue = ((float)h[k]);
                        break;
                    // The key name differs from the field: ResistCleanse fills isResistable.
                    case "ResistCleanse":
                        instance.isResistable = ((bool)h[k]);
                        break;
                    case "buff.type":
                        if (System.Enum.IsDefined(typeof(BaseBuff.BuffType), (string)h[k]))
                        {
                            instance.bufftype = (BaseBuff.BuffType)((int)System.Enum.Parse(typeof(BaseBuff.BuffType), (string)h[k]));
                        }
                        break;
                    case "string.value":
                        instance.stringValue = (string)h[k];
                        break;
                    // switch matches keys exactly and case-sensitively, so this key must keep its
                    // underscores and capitals, unlike the dotted lowercase keys above.
                    case "Ignore_Time_Scale":
                        instance.isIgnoreTimeScale = (bool)h[k];
                        break;
                }
            }
            // Fields whose keys were absent keep their defaults: 0 for numbers, false for flags,
            // null for strings, -1 for valueGreater and OTHERS for bufftype.
            return instance;
        }
    }
}
