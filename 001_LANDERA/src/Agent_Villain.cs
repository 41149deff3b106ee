/*
 * Holds several independent pieces of game code. Three parsers turn key/value Hashtables into
 * definition objects: weapon conversion entries, world rules with their handlers, and character
 * parts. AccountLogRequests sends "update_account_log" requests, either once or with a bounded
 * chain of retries. CameraTouchHelper runs every frame and turns mouse button 0 and screen touches
 * into begin, move, end and tap events, passed around as TouchFinger objects. It also converts
 * screen positions to world positions for those fingers through its shared instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plain data holder filled by Parse; any field whose key is missing keeps its default value.
/// </summary>
public class WeaponContertDefinition {

	/// <summary>
	/// Defaults to ADDSTATE, the first enum member, when "ChangeType" is absent or not a defined
	/// name.
	/// </summary>
	public WeaponContertDefinition.TargetHandler handlerType;

	public string targetId;

	/// <summary>
	/// Defaults to DAMAGEVALUE when "Target.object" is absent or not recognized.
	/// </summary>
	public WeaponContertDefinition.TargetObject targetObject;

	public string label;

	/// <summary>
	/// Stored in the table as a float and truncated toward zero, so 2.9 becomes 2.
	/// </summary>
	public int targetSkillHandler;

	public float changeValue;

	public string exString;

	public string changeString;

	public WeaponContertDefinition()
	{
	}

	/// <summary>
	/// Visits each key once and matches exact, case-sensitive key strings; unknown keys are
	/// skipped. Values are cast directly, so a boxed value of another type (for example a double
	/// where a float is read) throws InvalidCastException instead of being skipped.
	/// </summary>
	public static WeaponContertDefinition Parse(Hashtable h)
	{
		WeaponContertDefinition weaponContertDefinition = new WeaponContertDefinition();
		// The foreach casts each key to string, so a non-string key throws here.
		foreach (string text in h.Keys)
		{
			if (text == null)
			{
				continue;
			}
			// Each negated comparison falls through to the next key name; the innermost continue
			// is what skips keys that match none of them.
			if (!(text == "ChangeType"))
			{
				if (!(text == "Target.object"))
				{
					if (!(text == "Target.skillHandler"))
					{
						if (!(text == "Target.label"))
						{
							if (!(text == "Target.id"))
							{
								if (!(text == "Target.changeValue"))
								{
									if (!(text == "Target.exName"))
									{
										if (!(text == "Target.changeName"))
										{
											continue;
										}
										weaponContertDefinition.changeString = (string)h[text];
									}
									else
									{
										weaponContertDefinition.exString = (string)h[text];
									}
								}
								else
								{
									// Unboxing succeeds only if the stored object is exactly a
									// float.
									weaponContertDefinition.changeValue = (float)h[text];
								}
							}
							else
							{
								weaponContertDefinition.targetId = (string)h[text];
							}
						}
						else
						{
							weaponContertDefinition.label = (string)h[text];
						}
					}
					else
					{
						// Unboxes as float first, then truncates to int.
						weaponContertDefinition.targetSkillHandler = (int)((float)h[text]);
					}
				}
				else
				{
					// Upper-casing lets "onhit" or "OnHit" match ONHIT; a name that is not in the
					// enum leaves the field unchanged.
					string targetObjectName = ((string)h[text]).ToUpper();
					// IsDefined with a string compares member names case-sensitively, hence the
					// ToUpper before it; numeric strings such as "3" fail this check.
					if (Enum.IsDefined(typeof(WeaponContertDefinition.TargetObject), targetObjectName))
					{
						weaponContertDefinition.targetObject = (WeaponContertDefinition.TargetObject)((int)Enum.Parse(typeof(WeaponContertDefinition.TargetObject) , targetObjectName));
					}
				}
			}
			else
			{
				// Same upper-case-then-validate step as for "Target.object", checked against
				// TargetHandler.
				string handlerName = ((string)h[text]).ToUpper();
				if (Enum.IsDefined(typeof(WeaponContertDefinition.TargetHandler), handlerName))
				{
					weaponContertDefinition.handlerType = (WeaponContertDefinition.TargetHandler)((int)Enum.Parse(typeof(WeaponContertDefinition.TargetHandler) , handlerName));
				}
			}
		}
		return weaponContertDefinition;
	}

    /// <summary>
    /// Members take values 0, 1, 2 in declaration order, so ADDSTATE is also the default of
    /// handlerType.
    /// </summary>
    public enum TargetHandler
	{
		ADDSTATE,
		SKILL,
		PROJECTILE
	}

	public enum TargetObject
	{
		DAMAGEVALUE,
		ONHIT,
		ONHITPROB,
		FLY,
		PUSH,
		PULL,
		ADDSTATE,
		MOVESPEED,
		LIFETIME,
		PROJECTILE,
		REPEATCOUNT,
		REPEATINTERVAL,
		PROJTARGET,
		TIMING,
		TICKINTERVAL,
		ID,
		TARGET,
		ADDTARGET,
		SKILLNAME,
		SKILLPOWER,
		STRINGVALUE,
		ELSESTRING,
		VALUE,
		DURATION,
		ACTIVETIME,
		ACTIVEPROB,
		LIMITTIME,
		LIMITCOUNT,
		VALUETARGET,
		VFX
	}
}
/// <summary>
/// Keyed definition holding an ordered list of handlers; the key name comes from the "id" entry.
/// </summary>
public class WorldRuleDefinition : IKeyDefinitionData
{
    public List<WorldRuleDefinition.WorldRuleHandlerDefinition> handlers = new List<WorldRuleDefinition.WorldRuleHandlerDefinition>();

    /// <summary>
    /// Static, so one list is shared by all instances; it starts out null.
    /// </summary>
    public static List<int> wrProbData = null;

    public string keyname;

    public WorldRuleDefinition()
    {
    }

    /// <summary>
    /// Returns null until ParseRemote has read an "id" entry.
    /// </summary>
    public string GetDefinitionKeyName()
    {
        return this.keyname;
    }

    public void DisposeDefinition()
    {
    }

    public void UpdateOutsideLink()
    {
    }

    /// <summary>
    /// "id" becomes the key name and "handler_json" is read as a list of tables, each parsed into a
    /// handler in list order. A "handler_json" value that is not an ArrayList is ignored; an
    /// element that is not a Hashtable makes the inner foreach cast throw.
    /// </summary>
    public static WorldRuleDefinition ParseRemote(Hashtable h)
    {
        WorldRuleDefinition worldRuleDefinition = new WorldRuleDefinition();
        foreach (string key in (IEnumerable)h.Keys)
        {
            if (key != null)
            {
                if (!(key == "id"))
                {
                    if (key == "handler_json" && h[key] is ArrayList)
                    {
                        foreach (Hashtable handlerTable in h[key] as ArrayList)
                            worldRuleDefinition.handlers.Add(WorldRuleDefinition.WorldRuleHandlerDefinition.Parse(handlerTable));
                    }
                }
                else
                    worldRuleDefinition.keyname = (string)h[key];
            }
        }
        return worldRuleDefinition;
    }

    /// <summary>
    /// One rule entry. Several fields have non-zero defaults that remain when their key is missing
    /// from the table.
    /// </summary>
    public class WorldRuleHandlerDefinition
    {

        public WorldRule rule;

        public WorldRuleNullity nullity;

        /// <summary>
        /// Stays 1 when "character.power" is missing.
        /// </summary>
        public int characterPower = 1;

        public WorldRuleCondition condition;

        public float condval;

        public float duration;

        /// <summary>
        /// Parse never sets this, nor isActivated or isAlerted, so they start at zero and false.
        /// </summary>
        public float elapsedTime;

        public string addkey;

        public string desc;

        public string effectkey;

        public string characterName;

        public string successEffect;

        public string successEffectKey;

        public float addRewardValue;

        public float prob;

        public bool isOpponent = false;

        public string opponentImage;

        public float motionValue = 1f;

        public float blockValue = 1.5f;

        public bool isActivated = false;

        public bool isAlerted = false;

        public PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget target;

        public WorldRuleHandlerDefinition()
        {

        }

        /// <summary>
        /// Matches key names exactly, without upper-casing. Unrecognized "id" and "target" values
        /// fall back to NO_RULE and ALL, while unrecognized "nullity" and "condition" values leave
        /// those fields at their defaults.
        /// </summary>
        public static WorldRuleDefinition.WorldRuleHandlerDefinition Parse(Hashtable h)
        {
            WorldRuleDefinition.WorldRuleHandlerDefinition worldRuleHandlerDefinition = new WorldRuleDefinition.WorldRuleHandlerDefinition();
            foreach (string str in (IEnumerable)h.Keys)
            {
                if (str != null)
                {
                    switch (str)
                    {
                        case "id":
                            // The name check is case-sensitive, so "no_rule" would not match a
                            // member named NO_RULE.
                            if (Enum.IsDefined(typeof(WorldRule), (string)h[str]))
                            {
                                worldRuleHandlerDefinition.rule = (WorldRule)Enum.Parse(typeof(WorldRule), (string)h[str]);
                                continue;
                            }
                            else
                            {
                                // The handler is still added to the list, just with NO_RULE.
                                worldRuleHandlerDefinition.rule = WorldRule.NO_RULE;
                                continue;
                            }
                        case "nullity":
                            if (Enum.IsDefined(typeof(WorldRuleNullity), (string)h[str]))
                            {
                                worldRuleHandlerDefinition.nullity = (WorldRuleNullity)Enum.Parse(typeof(WorldRuleNullity), (string)h[str]);
                                continue;
                            }
                            else
                                continue;
                        case "condition":
                            if (Enum.IsDefined(typeof(WorldRuleCondition), (string)h[str]))
                            {
                                worldRuleHandlerDefinition.condition = (WorldRuleCondition)Enum.Parse(typeof(WorldRuleCondition), (string)h[str]);
                                continue;
                            }
                            else
                                continue;
                        case "condition.value":
                            // Each float field unboxes directly, so the stored value must be a
                            // boxed float.
                            worldRuleHandlerDefinition.condval = (float)h[str];
                            continue;
                        case "duration":
                            worldRuleHandlerDefinition.duration = (float)h[str];
                            continue;
                        case "addState.key":
                            worldRuleHandlerDefinition.addkey = (string)h[str];
                            continue;
                        case "text":
                            worldRuleHandlerDefinition.desc = (string)h[str];
                            continue;
                        case "vfx":
                            worldRuleHandlerDefinition.effectkey = (string)h[str];
                            continue;
                        case "character.name":
                            worldRuleHandlerDefinition.characterName = (string)h[str];
                            continue;
                        case "character.power":
                            // Unboxed as float and truncated, so 2.7 gives a power of 2.
                            worldRuleHandlerDefinition.characterPower = (int)((float)h[str]);
                            continue;
                        case "success.effect":
                            worldRuleHandlerDefinition.successEffect = (string)h[str];
                            continue;
                        case "success.effect.key":
                            worldRuleHandlerDefinition.successEffectKey = (string)h[str];
                            continue;
                        case "addReward.value":
                            worldRuleHandlerDefinition.addRewardValue = (float)h[str];
                            continue;
                        case "prob":
                            worldRuleHandlerDefinition.prob = (float)h[str];
                            continue;
                        case "opponent":
                            // Requires a boxed bool; any other type throws.
                            worldRuleHandlerDefinition.isOpponent = (bool)h[str];
                            continue;
                        case "opponent.image":
                            worldRuleHandlerDefinition.opponentImage = (string)h[str];
                            continue;
                        case "motion.value":
                            worldRuleHandlerDefinition.motionValue = (float)h[str];
                            continue;
                        case "block.value":
                            worldRuleHandlerDefinition.blockValue = (float)h[str];
                            continue;
                        case "target":
                            if (Enum.IsDefined(typeof(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget), (string)h[str]))
                            {
                                worldRuleHandlerDefinition.target = (PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget)Enum.Parse(typeof(PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget), (string)h[str]);
                                continue;
                            }
                            else
                            {
                                // An unrecognized target name widens the handler to ALL rather
                                // than leaving the default.
                                worldRuleHandlerDefinition.target = PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ALL;
                                continue;
                            }
                    }
                }
            }
            return worldRuleHandlerDefinition;
        }
    }


}
/// <summary>
/// Static helpers for "update_account_log". Each public method fills account_type, plus an id where
/// needed, into the table from NetHelper.PlayerIdParam and then picks the single-shot or the
/// retrying send.
/// </summary>
public class AccountLogRequests
{

    public AccountLogRequests()
    {
    }

    /// <summary>
    /// Sends once; on the response it calls succ or fail, each only if it is non-null.
    /// </summary>
    private static void acclogRequest(Hashtable h, VoidDelegate succ, VoidDelegate fail)
    {
        NetCommunicator.NewRequest("update_account_log", h, "kupdate_account_log", null, (NetCommunicator.ResponseDelegate)((res) =>
        {
            if (res.IsSucceed)
            {
                if (succ != null)
                    succ();
            }
            else
            {
                if (fail == null)
                    return;
                fail();
            }
        })).Call(true);
    }

    /// <summary>
    /// Each failed response sends the same table again with cnt + 1 until cnt reaches limit.
    /// Starting from cnt 0 with limit 5, attempts run with cnt 0 to 5, six in all, and fail runs
    /// only after the sixth fails. Each retry is issued from the previous response callback, so
    /// attempts never overlap.
    /// </summary>
    private static void acclogInfiRequest(Hashtable h, VoidDelegate succ, VoidDelegate fail, int cnt, int limit)
    {
        // Logs the attempt as cnt/limit, for example "2/5".
        Debug.Log((object)("#harlan infinite request " + (object)cnt + '/' + (object)limit));
        NetCommunicator.NewRequest("update_account_log", h, "kupdate_account_log", null, (NetCommunicator.ResponseDelegate)((res) =>
        {
            if (res.IsSucceed)
            {
                if (succ != null)
                    succ();
            }
            else if (cnt < limit)
                acclogInfiRequest(h, succ, fail, cnt + 1, limit);
            else
            {
                if (fail == null)
                    return;
                fail();
            }
        })).Call(true);
    }

    /// <summary>
    /// account_type is the string form of LSHSPController.Shared.MappingType followed by
    /// "_mapping".
    /// </summary>
    public static void acclogMapping(VoidDelegate succ, VoidDelegate fail, bool infinite = false)
    {
        Hashtable h = NetHelper.PlayerIdParam;
        h["account_type"] = (object)(LSHSPController.Shared.MappingType.ToString() + "_mapping");
        if (infinite)
            AccountLogRequests.acclogInfiRequest(h, succ, fail, 0, 5);
        else
            AccountLogRequests.acclogRequest(h, succ, fail);
    }

    public static void acclogWithdraw(VoidDelegate succ, VoidDelegate fail, string withdrawingID, bool infinite = false)
    {
        Hashtable h = NetHelper.PlayerIdParam;
        // The logged playerid becomes withdrawingID even if the base table already holds a
        // playerid entry.
        h["playerid"] = (object)withdrawingID;
        // Unlike the other three methods, the account type is fixed and has no mapping-type
        // prefix.
        h["account_type"] = (object)"withdraw";
        if (infinite)
            AccountLogRequests.acclogInfiRequest(h, succ, fail, 0, 5);
        else
            AccountLogRequests.acclogRequest(h, succ, fail);
    }

    public static void acclogLoadData(string overwritee, VoidDelegate succ, VoidDelegate fail, bool infinite = false)
    {
        Hashtable h = NetHelper.PlayerIdParam;
        // overwritee is sent as targetid alongside the current player parameters.
        h["targetid"] = (object)overwritee;
        h["account_type"] = (object)(LSHSPController.Shared.MappingType.ToString() + "_loaddata");
        if (infinite)
            AccountLogRequests.acclogInfiRequest(h, succ, fail, 0, 5);
        else
            AccountLogRequests.acclogRequest(h, succ, fail);
    }

    public static void acclogOverwrite(string overwritee, VoidDelegate succ, VoidDelegate fail, bool infinite = false)
    {
        Hashtable h = NetHelper.PlayerIdParam;
        h["targetid"] = (object)overwritee;
        h["account_type"] = (object)(LSHSPController.Shared.MappingType.ToString() + "_overwrite");
        if (infinite)
            AccountLogRequests.acclogInfiRequest(h, succ, fail, 0, 5);
        else
            AccountLogRequests.acclogRequest(h, succ, fail);
    }

}

/// <summary>
/// Lives on a camera object. Each frame it turns mouse and touch input into static events, and it
/// converts screen coordinates to world coordinates for TouchFinger.
/// </summary>
public class CameraTouchHelper : MonoBehaviour, ISceneSharedObject
{

    /// <summary>
    /// A release counts as a tap when the press lasted under 0.2 seconds or the accumulated drag is
    /// under 10 screen pixels.
    /// </summary>
    private const float kTAP_SEC_THRESHOLD = 0.2f;

    private const float kTAP_MOVE_THRESHOLD = 10f;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy and DisposeSharedObject. TouchFinger's world
    /// properties dereference it, so they throw NullReferenceException when no instance exists.
    /// </summary>
    private static CameraTouchHelper _shared = null;

    public static CameraTouchHelper Shared
    {
        get
        {
            return CameraTouchHelper._shared;
        }
    }

    /// <summary>
    /// Computed once in Start from the view's world size and the screen's pixel size, so later
    /// resolution or camera-size changes are not reflected.
    /// </summary>
    private Vector2 screenToWorldScale;

    private bool isMousePressed;

    private float mouseLastTime;

    /// <summary>
    /// A single finger object reused for every mouse press; after Reset its fingerId stays -1.
    /// </summary>
    private TouchFinger mouseFinger = new TouchFinger();

    /// <summary>
    /// Active touch fingers by fingerId; an entry is added on Began and removed on Ended or
    /// Canceled.
    /// </summary>
    private Dictionary<int, TouchFinger> touches = new Dictionary<int, TouchFinger>();

    public CameraTouchHelper()
    {
    }

    public static event TouchFingerDelegate OnTouchBegan;
    public static event TouchFingerDelegate OnTouchMoved;
    public static event TouchFingerTapDelegate OnTouchEnded;
    public static event TouchFingerDelegate OnTap;

    public void RegisterToSceneSharedObjectManager()
    {
        SceneSharedObjectManager.Register(this);
    }

    /// <summary>
    /// Drops every subscriber of all four static events, whoever registered them, and clears the
    /// shared instance.
    /// </summary>
    public void DisposeSharedObject()
    {
        OnTouchBegan = null;
        OnTouchMoved = null;
        OnTouchEnded = null;
        OnTap = null;
        CameraTouchHelper._shared = null;
    }

    private void Awake()
    {
        CameraTouchHelper._shared = this;
    }

    private void OnDestroy()
    {
        CameraTouchHelper._shared = null;
    }

    private void Start()
    {
        RegisterToSceneSharedObjectManager();
        // orthographicSize is half the view height, so doubling (size * aspect, size) gives the
        // full visible width and height. For example, size 5 and aspect 1.6 give 16 by 10 world
        // units.
        Vector2 viewWorldSize = new Vector2(base.camera.orthographicSize * base.camera.aspect, base.camera.orthographicSize) * 2;
        Vector2 screenPixelSize = new Vector2((float)Screen.width, (float)Screen.height);
        screenToWorldScale = KyExtension.DivEach(viewWorldSize, screenPixelSize);
    }

    private void Update()
    {
        // The mouse is handled before touches; where both kinds of input are reported, both raise
        // events.
        DispatchMouse();
        DispatchTouch();
    }

    /// <summary>
    /// Detects edges by comparing the current button state with isMousePressed from the previous
    /// frame. Up to down raises Began, held raises Moved, and down to up raises Ended and possibly
    /// Tap.
    /// </summary>
    private void DispatchMouse()
    {
        bool isButtonPressing = Input.GetMouseButton(0);
        Vector2 pos = KyExtension.GetXY(Input.mousePosition);
        if (isMousePressed)
        {
            // Even on the release frame, position and deltas are refreshed from the current mouse
            // position before Ended is raised.
            Vector2 prevPos = mouseFinger.touch.position;
            mouseFinger.touch.position = pos;
            mouseFinger.touch.deltaPosition = pos - prevPos;
            // Sums the length of each per-frame step, giving the path length rather than the
            // straight-line distance.
            mouseFinger.totalDraggedLength += mouseFinger.touch.deltaPosition.magnitude;
            mouseFinger.touch.deltaTime = Time.time - mouseLastTime;
            mouseFinger.touchElapsedSec = Time.time - mouseFinger.touchedTime;
            mouseLastTime = Time.time;
            if (isButtonPressing)
            {
                mouseFinger.touch.phase = TouchPhase.Moved;
                if (CameraTouchHelper.OnTouchMoved != null) { CameraTouchHelper.OnTouchMoved(this.mouseFinger); }
            }
            else
            {
                mouseFinger.touch.phase = TouchPhase.Ended;
                // Either condition alone makes a tap. A 1-second press that moved 5 pixels is a
                // tap, and so is a 0.1-second swipe of 200 pixels.
                bool isTap = mouseFinger.touchElapsedSec < kTAP_SEC_THRESHOLD || mouseFinger.totalDraggedLength < kTAP_MOVE_THRESHOLD;
                if (CameraTouchHelper.OnTouchEnded != null) { CameraTouchHelper.OnTouchEnded(this.mouseFinger, isTap); }
                if (isTap && CameraTouchHelper.OnTap != null) { CameraTouchHelper.OnTap(this.mouseFinger); }
            }
        }
        else
        {
            if (isButtonPressing)
            {
                // Clears data left from the previous press; this also sets fingerId to -1.
                mouseFinger.touch.Reset();
                mouseFinger.totalDraggedLength = 0;
                mouseFinger.touch.position = pos;
                mouseFinger.touch.deltaPosition = Vector2.zero;
                mouseFinger.touch.deltaTime = 0;
                mouseFinger.touchedTime = Time.time;
                mouseFinger.touchElapsedSec = 0;
                mouseLastTime = Time.time;

                mouseFinger.touch.phase = TouchPhase.Began;
                if (CameraTouchHelper.OnTouchBegan != null) { CameraTouchHelper.OnTouchBegan(this.mouseFinger); }
            }
        }
        // Saved for the next frame's edge detection.
        isMousePressed = isButtonPressing;
    }

    /// <summary>
    /// Matches each Unity touch to a stored finger by fingerId. Began always creates a fresh finger
    /// that replaces any stored one.
    /// </summary>
    private void DispatchTouch()
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);
            TouchFinger finger = null;
            // For a known finger, the touch data is replaced and elapsed time and drag length are
            // updated before the phase switch runs.
            if (touches.ContainsKey(touch.fingerId))
            {
                finger = touches[touch.fingerId];
                finger.touch = new TouchData(touch);
                finger.touchElapsedSec = Time.time - finger.touchedTime;
                finger.totalDraggedLength += touch.deltaPosition.magnitude;
            }

            switch (touch.phase)
            {
                case TouchPhase.Began:
                    finger = new TouchFinger();
                    finger.touch = new TouchData(touch);
                    finger.touchedTime = Time.time;
                    if (!touches.ContainsKey(touch.fingerId))
                        touches.Add(touch.fingerId, finger);
                    else
                        touches[touch.fingerId] = finger;
                    if (OnTouchBegan != null) OnTouchBegan(finger);
                    break;

                case TouchPhase.Stationary:
                case TouchPhase.Moved:
                    // A Moved or Stationary touch with no stored finger, such as one whose Began
                    // was missed, is ignored.
                    if (finger != null && CameraTouchHelper.OnTouchMoved != null)
                        OnTouchMoved(finger);
                    break;

                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    if (finger != null)
                    {
                        // Same tap rule as the mouse path.
                        bool isTap = (finger.touchElapsedSec < kTAP_SEC_THRESHOLD || finger.totalDraggedLength < kTAP_MOVE_THRESHOLD);
                        if (CameraTouchHelper.OnTouchEnded != null) OnTouchEnded(finger, isTap);
                        if (isTap && CameraTouchHelper.OnTap != null) OnTap(finger);

                        // Removed after the events fire, so a later Began with the same fingerId
                        // starts from a new finger.
                        touches.Remove(touch.fingerId);
                    }
                    break;
            }
        }
    }

    public Vector2 ScreenToWorld(Vector2 screen)
    {
        // Converting Vector2 to Vector3 gives z 0; for an orthographic camera z does not affect
        // the resulting x and y.
        return (Vector2)base.camera.ScreenToWorldPoint((Vector3)screen);
    }

    public Vector2 ScreenToWorldScaling(Vector2 screen)
    {
        // Applies only the per-axis factors from Start, with no camera offset, so it suits deltas
        // rather than positions.
        return KyExtension.MulEach(screenToWorldScale, screen);
    }
}
/// <summary>
/// Mutable copy of a Unity Touch's fields, so the mouse path can fill them by hand.
/// </summary>
public struct TouchData
{
    public Touch touchOrigin;

    public int fingerId;

    public Vector2 position;

    public Vector2 deltaPosition;

    public float deltaTime;

    public TouchPhase phase;

    public TouchData(Touch rawtouch)
    {
        this.touchOrigin = rawtouch;
        this.fingerId = rawtouch.fingerId;
        this.position = rawtouch.position;
        this.deltaPosition = rawtouch.deltaPosition;
        this.deltaTime = rawtouch.deltaTime;
        this.phase = rawtouch.phase;
    }

    /// <summary>
    /// touchOrigin is left unchanged.
    /// </summary>
    public void Reset()
    {
        this.fingerId = -1;
        this.position = Vector2.zero;
        this.deltaPosition = Vector2.zero;
        this.deltaTime = 0f;
        this.phase = TouchPhase.Stationary;
    }
}

/// <summary>
/// Per-finger state passed by reference to event handlers. The mouse finger object is reused, so a
/// handler that keeps it sees later presses overwrite it.
/// </summary>
public class TouchFinger
{
    public TouchData touch;

    public float totalDraggedLength;

    public float touchedTime;

    public float touchElapsedSec;

    public TouchFinger()
    {

    }

    public Vector2 ScreenPosition
    {
        get
        {
            return this.touch.position;
        }
    }

    public Vector2 WorldPosition
    {
        get
        {
            return CameraTouchHelper.Shared.ScreenToWorld(this.touch.position);
        }
    }

    public Vector2 WorldPrevPosition
    {
        get
        {
            // The previous screen position is rebuilt as position minus delta before it is
            // converted.
            return CameraTouchHelper.Shared.ScreenToWorld(this.touch.position - this.touch.deltaPosition);
        }
    }

    public Vector2 WorldDelta
    {
        get
        {
            // Uses the scale factors from Start instead of the camera conversion.
            return CameraTouchHelper.Shared.ScreenToWorldScaling(this.touch.deltaPosition);
        }
    }

    public int uniqueID
    {
        get
        {
            return this.touch.fingerId;
        }
    }
}


/// <summary>
/// Describes one character part parsed from a table. Outside code can set only Offset, because the
/// other setters are protected.
/// </summary>
public class CharacterPartsDefinition
{
    private string key;
    /// <summary>
    /// Stays UNKNOWN until a "dependency" entry is parsed.
    /// </summary>
    private CharacterPartsDefinition.PositionType positionMode = CharacterPartsDefinition.PositionType.UNKNOWN;
    private string refNode;
    private Vector3 offset = Vector3.zero;
    private bool isAnimationSync = false;
    private string resourcePrefab;
    private string texture;

    public CharacterPartsDefinition()
    {

    }

    public string Key
    {
        get { return key; }
        protected set { key = value; }
    }
    public CharacterPartsDefinition.PositionType PositionMode
    {
        get { return positionMode; }
        protected set { positionMode = value; }
    }
    public string ReferenceNode
    {
        get { return refNode; }
        protected set { refNode = value; }
    }
    public Vector3 Offset
    {
        get { return offset; }
        set { offset = value; }
    }
    public bool IsAnimationSync
    {
        get { return isAnimationSync; }
        protected set { isAnimationSync = value; }
    }
    public string ResourcePrefab
    {
        get { return resourcePrefab; }
        protected set { resourcePrefab = value; }
    }
    public string Texture
    {
        get { return texture; }
        protected set { texture = value; }
    }

    public override string ToString()
    {
        return string.Format("[CharacterPartsDefinition: Key={0}, PositionMode={1}, ReferenceNode={2}, Offset={3}, IsAnimationSync={4}, ResourcePrefab={5}, Texture={6}]", Key, PositionMode, ReferenceNode, Offset, IsAnimationSync, ResourcePrefab, Texture);
    }

    public CharacterPartsDefinition Clone()
    {
        // Clone copies every field through CopyFrom; all of them are strings, an enum, a bool or a
        // Vector3.
        CharacterPartsDefinition def = new CharacterPartsDefinition();
        def.CopyFrom(this);
        return def;
    }
    public void CopyFrom(CharacterPartsDefinition src)
    {
        Key = src.Key;
        PositionMode = src.PositionMode;
        ReferenceNode = src.ReferenceNode;
        Offset = src.Offset;
        IsAnimationSync = src.IsAnimationSync;
        ResourcePrefab = src.ResourcePrefab;
        Texture = src.Texture;
    }

    /// <summary>
    /// String values are read with "as", so a non-string value gives null instead of throwing. The
    /// bool entries use direct casts and throw on any other type.
    /// </summary>
    public static CharacterPartsDefinition Parse(Hashtable h)
    {
        CharacterPartsDefinition def = new CharacterPartsDefinition();

        foreach (string key in h.Keys)
        {
            switch (key)
            {
                case "id":
                    def.Key = h[key] as string;
                    break;
                case "dependency":
                    // true selects ATTACH and false selects REFERENCE.
                    bool isAttach = (bool)h[key];
                    if (isAttach)
                        def.PositionMode = CharacterPartsDefinition.PositionType.ATTACH;
                    else
                        def.PositionMode = CharacterPartsDefinition.PositionType.REFERENCE;
                    break;
                case "node":
                    def.ReferenceNode = h[key] as string;
                    break;
                case "offset":
                    // A non-ArrayList value leaves Offset at zero. The list needs at least three
                    // elements, or indexing throws; any extra elements are ignored.
                    if (h[key] is ArrayList)
                    {
                        float[] arr = KyUtil.ArrayList2Array<float>(h[key] as ArrayList);
                        def.Offset = new Vector3(arr[0], arr[1], arr[2]);
                    }
                    break;
                case "sync":
                    def.IsAnimationSync = (bool)h[key];
                    break;
                case "prefab":
                    def.ResourcePrefab = h[key] as string;
                    break;
                case "texture":
                    def.Texture = h[key] as string;
                    break;
            }
        }

        return def;
    }

    public enum PositionType
    {
        UNKNOWN,
        ATTACH,
        REFERENCE
    }
}
