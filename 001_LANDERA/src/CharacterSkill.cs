/*
 * Skill definitions are parsed from hashtables of decoded data, stored in LocalDatabase by key,
 * and turned into runners that play a skill on a unit. Run picks a handler strength from the skill
 * level, marks TIMING handlers as waiting, starts the animation and adds the runner to a static
 * list. The static AdvanceSkillRunner, called with a time step, advances every live handler and
 * then every runner, and removes dead handlers and finished runners. Handlers start on three
 * triggers: elapsed timing, animation events, or another labelled handler finishing. ClearAll
 * disposes everything in both static lists.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;




public class CharacterSkillDefinition : IKeyDefinitionData
{
	private string keyName;
	private string name;
	/// <summary>
	/// Stays 1 when the source has no "grade" key.
	/// </summary>
	private	int grade = 1;

	private string description;
	private string subDescription;
    protected string actionBlockImage;
	private float cooltimeSec = 1.0f;
	private string[] animations;
	/// <summary>
	/// This large default stands when the source gives no duration limit.
	/// </summary>
	private float animationDurationLimitSec = 999.0f;
    /// <summary>
    /// Null means no override. Stored values are already multiplied by 80 during parsing.
    /// </summary>
    protected float[]   overrideRange;
    public DamageType skillProperty; // type
    private bool passive_type;

    /// <summary>
    /// One handler list per strength. A strength that the source never names has no entry here.
    /// </summary>
    protected Dictionary<SkillHandlerStrengthType, List<SkillHandlerDefinition>> skillHandlersTable = new Dictionary<SkillHandlerStrengthType, List<SkillHandlerDefinition>>();
    static Dictionary<string, int> skillMapping;
    static Dictionary<string, int> passiveMapping;

	public string KeyName { get { return keyName; } }
	public string Name { get { return name; } }
	public int Grade { get { return grade; } }
	public string Description { get { return description; } }
	public string SubDescription { get { return subDescription; } }
	public string ActionBlockImage { get { return actionBlockImage; } protected set { actionBlockImage = value; } }
	public float CooltimeSec { get { return cooltimeSec; } protected set { cooltimeSec = value; } }
	public string[] Animations { get { return animations; } }
	public float AnimationDurationLimitSec { get { return animationDurationLimitSec; } protected set { animationDurationLimitSec = value; } }

	public bool UseRangeOverride { get { return overrideRange != null; } }

    /// <summary>
    /// Returns 0 when there is no override. Otherwise the index is clamped into the array, so with
    /// 3 entries an index of 5 reads entry 2 and an index of -1 reads entry 0.
    /// </summary>
    public float GetOverrideRange(int level_index = 0)
    {
        if (UseRangeOverride == false)
            return 0.0f;
        level_index = Mathf.Clamp(level_index, 0, overrideRange.Length - 1);

        return overrideRange[level_index];
    }

    public bool Passive_Type { get { return passive_type; } protected set { passive_type = value; } }

	/// <summary>
	/// Keys are visited in Hashtable order, which is unspecified, and unknown keys are ignored. A
	/// key value that counts as a null string clears keyName and returns at once. Any later keys
	/// and the trailing handler parse are then skipped.
	/// </summary>
	void ParseDefinitionHash(Hashtable json_obj)
	{
		foreach (var key in json_obj.Keys)
		{
			var key_string = key as string;
			if (key_string == null)
				continue;

			switch (key_string)
			{
			case "id":
			case "key":
				keyName = (string)json_obj[key_string];
				if (keyName.IsNullStr()) { keyName = null; return; }
				break;
			case "name":
				name = (string)json_obj[key_string];
				if (name.IsNullStr()) { name = null; }
				break;
			case "grade":
				// The boxed value must be a float, or the cast throws InvalidCastException. The
				// fraction is truncated, so 2.9 becomes 2.
				grade = (int)(float)json_obj[key_string];
				break;
			case "desc":
				description = (string)json_obj[key_string];
				if (description.IsNullStr()) { description = null; }
				break;
			case "subdesc":
				subDescription = (string)json_obj[key_string];
				if (subDescription.IsNullStr()) { subDescription = null; }
				break;
            case "skillicon":
			case "actionblock.image":
				actionBlockImage = (string)json_obj[key_string];
                if (actionBlockImage.IsNullStr()) { actionBlockImage = null; }
				break;
			case "cooltime.sec":
				// Also needs a boxed float, like grade.
				cooltimeSec = (float)json_obj[key_string];
				break;
			case "ani":
				// Accepts a list or a single string, which is wrapped in a one-element array. Any
				// other shape leaves animations null, and PlayAnimation then falls back to the
				// default attack names.
				if (json_obj[key_string] is ArrayList)
				{
					var array = json_obj[key_string] as ArrayList;
					animations = array.ArrayList2Array<string>();
				}
				else if (json_obj[key_string] is string)
				{
					var string_animation = json_obj[key_string] as string;
					if (string_animation.IsNullStr())
						animations = null;
					else
					{
						animations = new string[1];
						animations[0] = string_animation;
					}
				}
				else
					animations = null;

				break;
            case "anidurationlimitsec":
			case "ani.duration.limit.sec":
				AnimationDurationLimitSec = (float)json_obj[key_string];
				break;

            // A single float or a list is accepted, and each value is multiplied by 80, so 1.5
            // becomes 120. A value of any other type leaves the previous override unchanged.
            case "range":
            case "override.range":
                var array_or_float = json_obj[key_string];
                if (array_or_float is float)
                {
                    overrideRange = new float[] { (float)array_or_float * 80.0f };
                }
                else if (array_or_float is ArrayList)
                {
                    overrideRange = (array_or_float as ArrayList).ArrayList2Array<float>();
                    for (int i = 0; i < overrideRange.Length; ++i)
                        overrideRange[i] *= 80.0f;
                }
                break;
            case "skillhandlerjson":
                // If the value is not a Hashtable, the as-cast passes null and
                // ParseSkillHandlerHash throws when it reads the keys.
                ParseSkillHandlerHash(json_obj[key_string] as Hashtable);
                break;
            case "type":
                var sp_text = (string)json_obj[key_string];

                // Enum.IsDefined with a string is case-sensitive. An unknown or empty name is
                // logged and falls back to NORMAL.
                if(sp_text.IsNullStr() == false && Enum.IsDefined(typeof(DamageType), sp_text) == true)
                {
                    skillProperty = (DamageType)Enum.Parse(typeof(DamageType), sp_text);
                }
                else
                {
                    Debug.LogError(sp_text);
                    skillProperty = DamageType.NORMAL;
                }

                break;
            case "passivetype":
                var passive_text = (string)json_obj[key_string];
                if (string.IsNullOrEmpty(passive_text))
                {
                    passive_type = false;
                }
                else
                {
                    // SUPPORT is tested first, so text containing both words gives false. Text
                    // with neither word keeps the current value.
                    if (passive_text.Contains("SUPPORT"))
                        passive_type = false;
                    else if (passive_text.Contains("LEADER"))
                        passive_type = true;
                }
                break;
			}
		}

        // Handler keys may also sit at the top level. Because this runs after the loop, top-level
        // lists replace nested ones of the same strength.
        ParseSkillHandlerHash(json_obj);
	}

    /// <summary>
    /// Each pair of aliases maps to one strength. When both aliases are present, whichever is
    /// enumerated last wins. A non-string key throws InvalidCastException in the foreach.
    /// </summary>
    protected void ParseSkillHandlerHash(Hashtable h)
    {
        foreach (string key in h.Keys)
        {
            switch (key)
            {
            case "handler.basic":
            case "skillHandlers":
                    skillHandlersTable[SkillHandlerStrengthType.BASIC] = ParseSkillHandler(h[key] as ArrayList);
                    break;
            case "handler.middle":
            case "skillSecondHandlers":
                    skillHandlersTable[SkillHandlerStrengthType.MIDDLE] = ParseSkillHandler(h[key] as ArrayList);
                    break;
            case "handler.max":
            case "skillMaxHandlers":
                    skillHandlersTable[SkillHandlerStrengthType.MAX] = ParseSkillHandler(h[key] as ArrayList);
                    break;

            }
        }
    }

    /// <summary>
    /// Keeps the source order. Every element must be a Hashtable, and a null list throws.
    /// </summary>
    protected static List<SkillHandlerDefinition> ParseSkillHandler(ArrayList handler_jsons)
    {
        var handler = new List<SkillHandlerDefinition>();
        foreach (Hashtable handler_info in handler_jsons)
        {
            var h = SkillHandlerDefinition.ParseFrom(handler_info);
            handler.Add(h);
        }

        return handler;
    }

    /// <summary>
    /// ALL builds a fresh list joined in dictionary order. A single strength returns the stored
    /// list itself, so changes to it change the definition. A missing strength returns null.
    /// </summary>
    public List<SkillHandlerDefinition> GetSkillHandlerDefinitions(SkillHandlerStrengthType stype)
    {
        if (stype == SkillHandlerStrengthType.ALL)
        {
            var l = new List<SkillHandlerDefinition>();
            foreach (var h_list in skillHandlersTable.Values)
            {
                l.AddRange(h_list);
            }

            return l;
        }
        else if (skillHandlersTable.ContainsKey(stype))
            return skillHandlersTable[stype];

        return null;
    }

    /// <summary>
    /// The index is the position inside that strength's own list, so the third MIDDLE handler gives
    /// 2 with MIDDLE. No match gives -1 with UNKNOWN.
    /// </summary>
    public int GetSkillHandlerDefinitionIndex(SkillHandlerDefinition definition, out SkillHandlerStrengthType stype)
    {
        foreach (var pair in skillHandlersTable)
        {
            int index = 0;
            foreach (var h in pair.Value)
            {
                if (h == definition)
                {
                    stype = pair.Key;
                    return index;
                }
                index++;
            }
        }
		stype = SkillHandlerStrengthType.UNKNOWN;
        return -1;
    }

    /// <summary>
    /// Returns the first handler under this strength whose codeHandlerName matches. Returns null if
    /// the strength has no list or nothing matches.
    /// </summary>
    public SkillHandlerDefinition GetSkillHandlerDefinition(SkillHandlerStrengthType stype, string handler_name)
    {
        if (skillHandlersTable.ContainsKey(stype)) {
            List<SkillHandlerDefinition> hs = skillHandlersTable[stype];
            foreach (SkillHandlerDefinition h in hs) {
                if (h.codeHandlerName == handler_name) {
                    return h;
                }
            }

        }

        return null;
    }

    /// <summary>
    /// Same search, but matching on label. Runners use this to resolve handler names passed in by
    /// other handlers.
    /// </summary>
    public SkillHandlerDefinition GetSkillHandlerDefinitionByLabel(SkillHandlerStrengthType stype, string label)
    {
        if (skillHandlersTable.ContainsKey(stype)) {
            List<SkillHandlerDefinition> hs = skillHandlersTable[stype];
            foreach (SkillHandlerDefinition h in hs) {
                if (h.label == label) {
                    return h;
                }
            }
        }
        
        return null;
    }


	//
	// IKeyDefinitionData implement
	//
	public string GetDefinitionKeyName() { return keyName; }
	public void DisposeDefinition() { Dispose(); }
    public void UpdateOutsideLink() { }


    /// <summary>
    /// Disposes every handler definition and drops the table. After this, the handler lookups
    /// dereference a null table, so the definition must not be used again. The null check lets a
    /// second call pass quietly.
    /// </summary>
    public void Dispose()
    {
        keyName = null;
        description = null;
        actionBlockImage = null;
        animations = null;

        if (this.skillHandlersTable != null)
        {
            foreach (var pair in this.skillHandlersTable)
            {
                foreach (var h in pair.Value)
                {
                    h.Dispose();
                }
                pair.Value.Clear();
            }

            this.skillHandlersTable.Clear();
            this.skillHandlersTable = null;
        }
    }






	/// <summary>
	/// Reads only "id", never "key".
	/// </summary>
	public static string GetKeynameFromRecord(Toast.Chameleon.Record r)
	{
		return r.GetString("id");
	}

	public static CharacterSkillDefinition ParseRemote(Hashtable h)
	{
		string key = null;
		if (h.ContainsKey("key")) { key = h["key"] as string; }
		// "id" is checked second, so it wins when both keys exist.
		if (h.ContainsKey("id")) { key = h["id"] as string; }

		// Without a usable key nothing is parsed and null is returned, which GrabSkills skips.
		if (string.IsNullOrEmpty(key) || key.IsNullStr()) return null;

		var c = new CharacterSkillDefinition();

		c.ParseDefinitionHash(h);

		return c;
	}

    /// <summary>
    /// Each call gives a new, unregistered runner. It joins the active list only when Run or
    /// RunWithoutAnimation is called.
    /// </summary>
    public CharacterSkillRunner NewRunner(SkillInvokeType invokeType)
    {
        var r = new CharacterSkillRunner(this, invokeType);

        return r;
    }

	//
	// static shared methods
	//
	public static CharacterSkillDefinition Get(string skill_keyname)
	{
		// An empty name returns null without touching the database.
		if (string.IsNullOrEmpty(skill_keyname)) return null;
		return LocalDatabase.Shared.GetDefinition<CharacterSkillDefinition>(skill_keyname);
	}


	public static void GrabSkills(ArrayList defs)
	{
		// Every entry must be a Hashtable. Entries without a usable key are dropped, and the rest
		// are stored under their key name.
		foreach (Hashtable d in defs)
		{
			var skill = ParseRemote(d);
			if (skill == null)
				continue;

			LocalDatabase.Shared.UpdateDefinition<CharacterSkillDefinition>(skill.GetDefinitionKeyName(), skill);
		}
	}
}



/// <summary>
/// A runner exists from Run until AdvanceSkillRunner finds ShouldFinish true, or until ClearAll or
/// KillSkillRunner disposes it. It owns the handlers it starts, and it also puts each one into the
/// shared static handler list.
/// </summary>
public class CharacterSkillRunner
{
	public delegate void SkillRunnerDelegate(CharacterSkillRunner r);

	// level handler related constants
    public const int kBASIC_LEVEL_COUNT = 2;
    /// <summary>
    /// Levels per strength, used by CurrentMaxSkillLevel and CurrentSkillLevelIndex.
    /// </summary>
    public const int kMIDDLE_LEVEL_COUNT = 2;
    public const int kMAX_LEVEL_COUNT = 1;
	/// <summary>
	/// Writing this public field directly skips the strength mapping in the RawSkillLevelValue
	/// setter.
	/// </summary>
	public int rawSkillLevelValue = 1;

	CharacterSkillDefinition skillDef = null;
	bool isCritical = false;
	BattleUnitStateSnapshot unitSnapshot;

	/// <summary>
	/// Grows only while the runner is disconnected. It uses unscaled time and forces a finish at 10
	/// seconds.
	/// </summary>
	float elapsedSecAfterRequestForceKill = 0.0f;




    // handlers
    enum TimingState
    {
        /// <summary>
        /// WAIT_TIMING is set in Run, RUNNING when the handler starts, and FINISHED when it reports
        /// back.
        /// </summary>
        NONE,
        WAIT_TIMING,
        RUNNING,
        FINISHED
    }

    protected SkillHandlerStrengthType currentSkillStrength;

    UnitActionManager user;
    SkillInvokeType currentInvokeType = SkillInvokeType.AUTO_BA_AND_NORMAL;

    public SkillRunnerDelegate OnSkillRun;

    /// <summary>
    /// Added to or subtracted from the unit's X once per AdvanceTime call, not scaled by the time
    /// step.
    /// </summary>
    public float moveSpeed = 0.0f;
    public List<string> additiveAddStates = new List<string>();

    /// <summary>
    /// Holds only TIMING handlers, keyed by definition, to track whether each has fired.
    /// </summary>
    Dictionary<SkillHandlerDefinition, TimingState> timingHandlers = new Dictionary<SkillHandlerDefinition, TimingState>();
    /// <summary>
    /// This runner's own started handlers. ShouldFinish needs this list to be empty.
    /// </summary>
    List<SkillCodeHandler> runningHandlers = new List<SkillCodeHandler>();

    /// <summary>
    /// Set by PlayVariableSpeedSkill as an out argument. It scales the clock that TIMING handlers
    /// compare against.
    /// </summary>
    float skillTimingMultiplier = 1.0f;
    BattleUnitOutlineModifier outline;

    float atkSpd = 0;

    public delegate void CharacterSkillRunnerDelegate(CharacterSkillRunner r);
    public event CharacterSkillRunnerDelegate OnFinish;
    public event CharacterSkillRunnerDelegate OnDisposed;
    public event CharacterSkillRunnerDelegate OnDisconnected;

	public CharacterSkillRunner(CharacterSkillDefinition sdef, SkillInvokeType invoketype)
	{
		skillDef = sdef;
		currentInvokeType = invoketype;
	}

    //
    // properties
    //
    public CharacterSkillDefinition Definition { get { return skillDef; } }
    public bool IsCritical { get { return isCritical; } }
    public BattleUnitStateSnapshot UnitSnapshot { get { return unitSnapshot; } protected set { unitSnapshot = value; } }
    public float ElapsedSecAfterRequestForceKill
    {
        get
        {
            return elapsedSecAfterRequestForceKill;
        }
        set
        {
            elapsedSecAfterRequestForceKill = value;
        }
    }

    /// <summary>
    /// Call at most once. The handler and timing collections are set to null, so a second call
    /// throws. ClearAnimation runs before user is cleared because it reads User.
    /// </summary>
    public void Dispose()
    {
        ClearAnimation();
        ClearHandlers();

        skillDef = null;
        user = null;

        timingHandlers.Clear();
        timingHandlers = null;

        OnFinish = null;
        OnDisconnected = null;

        // Listeners run after the state is cleared, so they see a null Definition and User.
        if (OnDisposed != null)
            OnDisposed(this);
        OnDisposed = null;
    }

    public SkillHandlerStrengthType CurrentSkillStrength { get { return currentSkillStrength; } }
    public int CurrentMaxSkillLevel
    {
        get
        {
            switch (CurrentSkillStrength)
            {
                case SkillHandlerStrengthType.BASIC:
                    return kBASIC_LEVEL_COUNT;
                case SkillHandlerStrengthType.MIDDLE:
                    return kMIDDLE_LEVEL_COUNT;
                case SkillHandlerStrengthType.MAX:
                    return kMAX_LEVEL_COUNT;
            }
            return 1;
        }
    }
    /// <summary>
    /// The raw level is rebased to the start of its strength and made zero-based. For example, raw
    /// 1 maps to BASIC and gives index 0.
    /// </summary>
    public int CurrentSkillLevelIndex
    {
        get
        {
            int n = RawSkillLevelValue;
            switch (CurrentSkillStrength)
            {
                case SkillHandlerStrengthType.MIDDLE:
                    n -= kBASIC_LEVEL_COUNT;
                    break;
                case SkillHandlerStrengthType.MAX:
                    n -= (kBASIC_LEVEL_COUNT + kMIDDLE_LEVEL_COUNT);
                    break;
            }

            return n - 1;
        }
    }

    public UnitActionManager User { get { return user; } }
    public bool IsDisconnected { get { return User == null; } }
    /// <summary>
    /// ClearAnimation must run before user is nulled, since it does nothing without a user.
    /// OnDisconnected fires only if a user was attached, so repeated calls notify once.
    /// </summary>
    public void Disconnect()
    {
		var has_user = (user != null);

        ClearAnimation();
        user = null;

        if (has_user && OnDisconnected != null)
            OnDisconnected(this);
    }
    public SkillInvokeType CurrentInvokeType { get { return currentInvokeType; } }
    /// <summary>
    /// Raw 1, 2 and 3 map to BASIC, MIDDLE and MAX. Any other value, such as 0 or 7, falls back to
    /// BASIC.
    /// </summary>
    public int RawSkillLevelValue
    {
        get
        {
            return rawSkillLevelValue;
        }
        protected set
        {
            rawSkillLevelValue = value;
            switch (RawSkillLevelValue)
            {
                case 1:
                    currentSkillStrength = SkillHandlerStrengthType.BASIC;
                    break;
                case 2:
                    currentSkillStrength = SkillHandlerStrengthType.MIDDLE;
                    break;
                case 3:
                    currentSkillStrength = SkillHandlerStrengthType.MAX;
                    break;
                default:
                    currentSkillStrength = SkillHandlerStrengthType.BASIC;
                    break;
            }
        }
    }


    /// <summary>
    /// Falls back to BASIC when the current strength has no list. It is still null if BASIC is
    /// missing too, and the foreach in Run would then throw.
    /// </summary>
    public List<SkillHandlerDefinition> CurrentHandlerDefinitions {
        get {
            var l = Definition.GetSkillHandlerDefinitions(CurrentSkillStrength);
            if (l == null)
                l = Definition.GetSkillHandlerDefinitions(SkillHandlerStrengthType.BASIC);

            return l;
        }
    }

    /// <summary>
    /// OnSkillRun fires before user is assigned. The level is set before the handlers are read,
    /// because CurrentHandlerDefinitions depends on the strength. The user must be non-null, since
    /// its unit is read for the snapshot.
    /// </summary>
    public void Run(UnitActionManager user, int skill_level = 1)
    {
        if (OnSkillRun != null)
            OnSkillRun(this);

        this.user = user;
        RawSkillLevelValue = skill_level;
        UnitSnapshot = user.Unit.GetCurrentStateSnapshot();

        timingHandlers.Clear();
        var hs = CurrentHandlerDefinitions;
        foreach (var h in hs)
        {
            if (h.runMethod == SkillHandlerDefinition.RunMethod.TIMING)
            {
                timingHandlers[h] = TimingState.WAIT_TIMING;
            }
        }

        // A zero step fires TIMING handlers whose time is 0 or less before the animation starts.
        AdvanceTime(0.0f);
        AddActiveSkillRunner(this);

        PlayAnimation();
    }

    /// <summary>
    /// Starts every ANI_EVENT and TIMING handler at once. timingHandlers stays empty, so
    /// ShouldFinish has no timing states to wait on. The lambda queued with
    /// MuInterval.NextFrameOnceUnique sets the force flag and raises OnFinish.
    /// </summary>
    public void RunWithoutAnimation(UnitActionManager user, int skill_level = 1)
    {
        if (OnSkillRun != null)
            OnSkillRun(this);

        this.user = user;
        RawSkillLevelValue = skill_level;
        UnitSnapshot = user.Unit.GetCurrentStateSnapshot();

        timingHandlers.Clear();
        var hs = CurrentHandlerDefinitions;
        foreach (var h in hs) {
            if (h.runMethod == SkillHandlerDefinition.RunMethod.ANI_EVENT || h.runMethod == SkillHandlerDefinition.RunMethod.TIMING) {
                RunSkillHandler(h, null);
            }
        }

        AddActiveSkillRunner(this);

        MuInterval.NextFrameOnceUnique(() => {
            shouldForceFinished = true;
            if (OnFinish != null)
                OnFinish(this);
        }, false);
    }

public float SkillTimingMultiplier { get { return skillTimingMultiplier; } set { skillTimingMultiplier = value; } }
    /// <summary>
    /// ShouldFinish needs this to be true. It is set at once when the unit has no FBX character.
    /// </summary>
    public bool IsAnimationFinished { get; set; }

    protected void PlayAnimation()
    {
        // Hero skills on a real, non-ghost unit get an outline coloured by unit ID. The outline is
        // removed only if OnFinish is raised, because Dispose clears OnFinish without raising it.
        if (CurrentInvokeType == SkillInvokeType.AB_HERO_SKILL && User.Unit.UnitID != -1 && !User.Unit.isGhost)
        {
            outline = new BattleUnitOutlineModifier();
            outline.colorNumber = User.Unit.UnitID;
            User.Unit.AddModifier(outline);
            OnFinish += (CharacterSkillRunner r) => {
                outline.ClearModification();
                User.Unit.RemoveModifier(outline);
            };
        }

        var fbx = User.FBXCharacter;
        if (fbx != null)
        {
            IsAnimationFinished = false;
            fbx.OnTimingEvent += HandleAnimationTimingEvent;
            fbx.OnAnimationFinished += HandleAnimationFinished;

            // The first defined animation takes priority, then critattack on a critical hit.
            // Otherwise attack1 or attack2 is chosen with roughly even odds.
            if (CurrentInvokeType.IsPrimaryAction())
            {
                string selectedMtn = null;
                if (Definition.Animations != null)
                    selectedMtn = Definition.Animations[0];
                else if (IsCritical)
                    selectedMtn = "critattack";
                else
                    selectedMtn = UnityEngine.Random.Range(0, 1.0f) <= 0.5f ? "attack1" : "attack2";

                // The prefixed name is used if the character has it, then the bare name, and
                // "idle" as a last resort.
                if (fbx.IsAvailableAni(fbx.aniNamePrefix + selectedMtn))
                {
                    selectedMtn = fbx.aniNamePrefix + selectedMtn;
                }
                else if (!fbx.IsAvailableAni(selectedMtn))
                {
                    selectedMtn = "idle";
                }

                // ANI_CANCEL fits the motion into the definition's duration limit. Other primary
                // actions fit it into the unit's attack cooltime.
                if (CurrentInvokeType == SkillInvokeType.ANI_CANCEL)
                    fbx.PlayVariableSpeedSkill(selectedMtn, Definition.AnimationDurationLimitSec,
                        GetMotionSpeed(), out skillTimingMultiplier);
                else
                    fbx.PlayVariableSpeedSkill(selectedMtn, User.Unit.PrimaryAttackCooltimeSec,
                        GetMotionSpeed(), out skillTimingMultiplier);
            }
            else
            {
                if (Definition.Animations != null)
                {
                    bool playedFirst = false;
                    // The level picks the clip, so raw 2 plays Animations[1]. If that clip is
                    // unavailable, or the list is shorter than the level, the first available clip
                    // plays instead. If none is available, attack1 plays, which leaves
                    // skillTimingMultiplier unchanged.
                    if (Definition.Animations.Length >= RawSkillLevelValue)
                    {
                        if (RawSkillLevelValue > 0 && fbx.IsAvailableAni(Definition.Animations[RawSkillLevelValue-1]))
                        {
                            fbx.PlayVariableSpeedSkill(Definition.Animations[RawSkillLevelValue-1], Definition.AnimationDurationLimitSec,
                                GetMotionSpeed(), out skillTimingMultiplier);
                        }
                        else
                        {
                            foreach (var value in Definition.Animations)
                            {
                                if (fbx.IsAvailableAni(value))
                                {
                                    fbx.PlayVariableSpeedSkill(value, Definition.AnimationDurationLimitSec,
                                        GetMotionSpeed(), out skillTimingMultiplier);

                                    playedFirst = true;

                                    break;
                                }
                            }

                            if (playedFirst == false)
                                fbx.Play("attack1", null, null);
                        }
                    }
                    else
                    {
                        foreach (var value in Definition.Animations)
                        {
                            if (fbx.IsAvailableAni(value))
                            {
                                fbx.PlayVariableSpeedSkill(value, Definition.AnimationDurationLimitSec,
                                    GetMotionSpeed(), out skillTimingMultiplier);

                                playedFirst = true;

                                break;
                            }
                        }

                        if (playedFirst == false)
                            fbx.Play("attack1", null, null);
                    }
                }
            }

        }
        else
            IsAnimationFinished = true;
    }

    /// <summary>
    /// For RANGED_FOE the speed is scaled by the cooltime capped at 1. With speed 1.2 and cooltime
    /// 0.5 this gives 0.6, while a cooltime of 2 keeps 1.2.
    /// </summary>
    float GetMotionSpeed()
    {
        if (CurrentInvokeType == SkillInvokeType.RANGED_FOE)
        {
            atkSpd = User.Unit.PrimaryAttackCooltimeSec;
            return User.Unit.MotionSpeedPerSec * (atkSpd < 1 ? atkSpd : 1);
        }
        return User.Unit.MotionSpeedPerSec;
    }

    /// <summary>
    /// Unsubscribes from the character's events and swallows any exception. It does nothing once
    /// User is null.
    /// </summary>
    void ClearAnimation()
    {
        try
        {
            if (User == null)
                return;

            var fbx = User.FBXCharacter;
            if (fbx != null)
            {
                fbx.OnTimingEvent -= HandleAnimationTimingEvent;
                fbx.OnAnimationFinished -= HandleAnimationFinished;
            }
        }
        catch { }
    }

    /// <summary>
    /// An ANI_EVENT handler whose runMethodValue is null runs on every event. Otherwise it runs
    /// only on the listed counts, so {1,3} runs on events 1 and 3. A handler can therefore start
    /// more than once per animation.
    /// </summary>
    void HandleAnimationTimingEvent(string aniname, int count)
    {
        var hs = CurrentHandlerDefinitions;
        foreach (var h in hs)
        {
            if (h.runMethod == SkillHandlerDefinition.RunMethod.ANI_EVENT)
            {
                int[] counts = (int[])h.runMethodValue;
                if (counts == null || counts.IndexOf(count) != -1)
                {
                    RunSkillHandler(h, null);
                }
            }
        }

    }

    /// <summary>
    /// Marks the animation done and detaches from the character before OnFinish, so a late event
    /// cannot start handlers.
    /// </summary>
    void HandleAnimationFinished(string aniname)
    {
        IsAnimationFinished = true;
        ClearAnimation();
        if (OnFinish != null)
            OnFinish(this);
    }
    public float TimingElapsedSec { get { return timingElapsedSec; } }
    float timingElapsedSec = 0.0f;

    /// <summary>
    /// The timing clock is scaled, so with a multiplier of 2 a step of 0.1 adds 0.2. The force-kill
    /// clock uses the raw step.
    /// </summary>
    public void AdvanceTime(float dt_sec)
    {
        timingElapsedSec += skillTimingMultiplier * dt_sec;

        if (IsDisconnected)
        {
            elapsedSecAfterRequestForceKill += dt_sec;
        }

        // The keys are copied so RunSkillHandler can change states while the loop runs.
        var keys = new List<SkillHandlerDefinition>(timingHandlers.Keys);
        foreach (var h in keys)
        {
            var state = timingHandlers[h];
            switch (state)
            {
                case TimingState.WAIT_TIMING:
                    // runMethodValue must be a VarFloat. Once the handler fires its state becomes
                    // RUNNING, so it fires only once.
                    if (((VarFloat)h.runMethodValue).Value <= TimingElapsedSec)
                    {
                        RunSkillHandler(h, null);
                    }
                    break;
                default:
                    break;

            }
        }

        if(moveSpeed != 0.0f)
        {
            // The live unit is found by the snapshot's unique ID. Movement stops when the unit is
            // missing, move-locked or dead, and happens only while no foes are colliding.
            // Left-side units move toward +X and right-side units toward -X.
            var bunit = BattleWorldManager.Shared.GetUnit(UnitSnapshot.UniqueID);
			if(bunit == null || bunit.IsMoveLock)
				return;

            if (bunit.IsAlive)
            {
                if (bunit.ArmySide == BattleArmySide.LEFT_SIDE)
                {
                    if (bunit.collisionFoes.Count == 0)
                    {
                        bunit.PosX += moveSpeed;
                    }
                }
                else if (bunit.ArmySide == BattleArmySide.RIGHT_SIDE)
                {
                    if (bunit.collisionFoes.Count == 0)
                    {
                        bunit.PosX -= moveSpeed;
                    }
                }
            }
        }


    }

    public bool shouldForceFinished = false;
    /// <summary>
    /// The counter tallies states that are not WAIT_TIMING. For example, one FINISHED and one
    /// waiting handler give 1 of 2, which is false. A forced finish skips every check.
    /// </summary>
    public bool ShouldFinish {
        get {
            if (shouldForceFinished) {
                return true;
            }

            int waitTimingCount = 0;
            foreach (var state in timingHandlers.Values) {
                if (state != TimingState.WAIT_TIMING) {
                    ++waitTimingCount;
                }
            }

            return waitTimingCount == timingHandlers.Count && runningHandlers.Count == 0 && IsAnimationFinished;
        }
    }


    public SkillHandlerDefinition GetDefinition(string handler_name)
    {
        return Definition.GetSkillHandlerDefinition(CurrentSkillStrength, handler_name);
    }

    public SkillHandlerDefinition GetDefinitionByLabel(string label)
    {
        return Definition.GetSkillHandlerDefinitionByLabel(CurrentSkillStrength, label);
    }

    /// <summary>
    /// Unsubscribes before disposing each handler, so nothing calls back into this runner. The
    /// handlers stay in the static list until they report dead or ClearAll runs.
    /// </summary>
    protected void ClearHandlers()
    {
        foreach (var h in runningHandlers)
        {
            h.OnStarted -= HandleSkillCodeHandlerStarted;
            h.OnFinished -= HandlerSkillCodeHandlerFinished;
            h.OnRunSkillHandler -= HandlerSkillCodeHandlerRunOtherHandler;
            h.HandleRunnerDisposed();
            h.Dispose();

        }
        runningHandlers.Clear();
        runningHandlers = null;
    }

    /// <summary>
    /// A null definition, or one without code handler props, is only logged. The state is set to
    /// RUNNING before the handler runs, and events are wired before Run so anything raised during
    /// Run reaches this runner.
    /// </summary>
    protected void RunSkillHandler(SkillHandlerDefinition d, Hashtable param)
    {
        if (d == null || d.codeHandlerProps == null)
        {
            Debug.LogWarning("SkillHandlerDefinition is NULL");
            return;
        }

        if (timingHandlers.ContainsKey(d)) timingHandlers[d] = TimingState.RUNNING;

        var codeHandler = d.New(this);
        codeHandler.level = RawSkillLevelValue;
        codeHandler.skillProp = Definition.skillProperty;
        codeHandler.OnStarted += HandleSkillCodeHandlerStarted;
        codeHandler.OnFinished += HandlerSkillCodeHandlerFinished;
        codeHandler.OnRunSkillHandler += HandlerSkillCodeHandlerRunOtherHandler;
        codeHandler.Run(param);
        runningHandlers.Add(codeHandler);
        // The shared list is what AdvanceSkillRunner ticks each step.
        AddActiveHandler(codeHandler);
    }

    protected void HandleSkillCodeHandlerStarted(SkillCodeHandler chandler)
    {
    }

    /// <summary>
    /// Marks the handler finished and drops it, then chains on its label. Every WAIT_HANDLER_FINISH
    /// handler whose runMethodValue equals the finished label starts, so finishing "hit" starts
    /// handlers waiting on "hit". Unlabelled handlers trigger nothing.
    /// </summary>
    protected void HandlerSkillCodeHandlerFinished(SkillCodeHandler chandler)
    {
        if (timingHandlers.ContainsKey(chandler.Definition)) timingHandlers[chandler.Definition] = TimingState.FINISHED;

        runningHandlers.Remove(chandler);

        if (chandler.Definition.label == null) return;

        var defs = CurrentHandlerDefinitions;
        foreach (var d in defs)
        {
            if (d.runMethod == SkillHandlerDefinition.RunMethod.WAIT_HANDLER_FINISH)
            {
                if (d.runMethodValue as string == chandler.Definition.label)
                {
                    RunSkillHandler(d, null);
                }
            }
        }
    }

    protected void HandlerSkillCodeHandlerRunOtherHandler(SkillCodeHandler caller, object o)
    {
        var h = o as Hashtable;
        // The "handler_name" entry is looked up as a label, not as a code handler name. The whole
        // table becomes the new handler's parameters, and a failed lookup only logs a warning.
        string handlerName = (string)h["handler_name"];

        RunSkillHandler(GetDefinitionByLabel(handlerName), h);
    }

    /// <summary>
    /// Shared across all runners and ticked by AdvanceSkillRunner.
    /// </summary>
    protected static List<CharacterSkillRunner> globalActiveRunners = new List<CharacterSkillRunner>();
    protected static List<SkillCodeHandler> activeHandlers = new List<SkillCodeHandler>();

    public static void ClearAll()
    {
        foreach (var r in globalActiveRunners)
        {
            r.Dispose();
        }
        globalActiveRunners.Clear();

        foreach (var h in activeHandlers)
        {
            h.Dispose();
        }
        activeHandlers.Clear();
    }

    protected static void AddActiveHandler(SkillCodeHandler h)
    {
        activeHandlers.Add(h);
    }

    protected static void AddActiveSkillRunner(CharacterSkillRunner r)
    {
        globalActiveRunners.Add(r);
    }

    /// <summary>
    /// removed holds the next index to inspect, and it stays put after a RemoveAt. For [A(owner),
    /// B, C(owner)] with immediate disposal, A goes at index 0, B is kept at index 0, then C goes
    /// at index 1. Without immediate disposal the runners are only disconnected and stay listed
    /// until AdvanceSkillRunner ends them. Runners that are already disconnected are skipped.
    /// </summary>
    public static CharacterSkillRunner[] KillSkillRunner(BattleUnit owner, bool immediately_dispose)
    {
        var killedRunners = new List<CharacterSkillRunner>();

        int initLen = globalActiveRunners.Count;
        int removed = 0;

        for (int i = 0; i < initLen; ++i)
        {
            var r = globalActiveRunners[removed];

            if (r.IsDisconnected == false && r.User.Unit == owner)
            {
                if (immediately_dispose == true)
                {
                    r.Dispose();
                    globalActiveRunners.RemoveAt(removed);
                }
                else
                    r.Disconnect();

                killedRunners.Add(r);
            }
            else
            {
                removed += 1;
            }
        }

        return killedRunners.ToArray();
    }
    /// <summary>
    /// Handlers are ticked before runners, using the same index scheme. Entries appended during a
    /// pass lie beyond initLen and wait for the next call. A dead handler is removed before it is
    /// disposed.
    /// </summary>
    public static void AdvanceSkillRunner(float dt_sec)
    {
        //update runners
        int initLen = activeHandlers.Count;
        int removed = 0;

        for (int i = 0; i < initLen; ++i)
        {
            var h = activeHandlers[removed];

            h.AdvanceTime(dt_sec);

            if (h.IsDead)
            {
                activeHandlers.RemoveAt(removed);
                h.Dispose();
            }
            else
            {
                removed += 1;
            }
        }




        initLen = globalActiveRunners.Count;
        removed = 0;

        for (int i = 0; i < initLen; ++i)
        {
            var ssr = globalActiveRunners[removed];

            ssr.AdvanceTime(dt_sec);

            // A disconnected runner is forced to finish 10 unscaled seconds after losing its user.
            if (ssr.IsDisconnected && ssr.ElapsedSecAfterRequestForceKill >= 10.0f)
            {
                ssr.shouldForceFinished = true;
            }

            // The runner is removed before Dispose, which also disposes its running handlers.
            if (ssr.ShouldFinish)
            {
                globalActiveRunners.RemoveAt(removed);
                ssr.Dispose();
            }
            else
            {
                removed += 1;
            }
        }
    }
}
