/*
 * Declares the callback signatures that systems pass to each other: plain value callbacks, touch,
 * skill, projectile, VFX, popup, passive and pattern-action handlers, all in the global namespace.
 * Delegates with the same signature, such as ObjectDelegate and SimpleDelegate, are still distinct
 * types. An instance of one cannot be assigned to the other, though the same method group converts
 * to either.
 */
using System.Collections.Generic;
using UnityEngine;

public delegate void VoidDelegate();
public delegate void IntDelegate(int n);
public delegate void IntArrayDelegate(int[] nar);
public delegate void LongDelegate(long n);
public delegate void ObjectDelegate(object o);
public delegate void StringDelegate(string s);
public delegate void StringIntDelegate(string s, int n);
public delegate void ListDelegate<T>(List<T> list);
/// <summary>
/// Being generic, it gives a separate delegate type for each T; the HSPResult comes first and the
/// list second.
/// </summary>
public delegate void HSPListDelegate<T>(HSPResult result, List<T> list);
public delegate void SimpleDelegate(object p);
public delegate void TouchFingerDelegate(TouchFinger finger);
public delegate void TouchFingerTapDelegate(TouchFinger finger, bool is_tap);

public delegate void SkillCodeHandlerDelegate(SkillCodeHandler codehandler);
/// <summary>
/// This takes subtype before level, the reverse of PassiveInvokeDelegate's (level, subtype) order,
/// so a handler written for one does not match the other.
/// </summary>
public delegate void SkillActionInvokeDelegate(SkillInvokeType type, int subtype, int level);
public delegate void SkillProjectileDelegate(SkillProjectile p);
public delegate void SkillProjectileColliderDelegate(SkillProjectileCollider c);
public delegate void SkillCodehandlerObjectDelegate(SkillCodeHandler h, object o);
public delegate void SkillProjectileHitDelegate(SkillProjectileCollider c, BattleUnit u);
public delegate void SkillVFXDelegate(VFXObject vfx);

public delegate void OnMuIntervalDelegate(int runcount);
/// <summary>
/// The popup itself is passed alongside the PopupResult, so a single handler can tell which popup
/// closed.
/// </summary>
public delegate void PopupResultDelegate(Popup p, PopupResult result);
public delegate void PassiveBuffInvokeDelegate(BaseBuff newBuff);

public delegate void SisterUnitDelegate(SisterUnit vu);
public delegate void TimingFuncActorDelegate(TimingFuncActor fact);

/// <summary>
/// The optional onHitTarget is null when the delegate is invoked without it; the bool is whatever
/// the handler returns.
/// </summary>
public delegate bool PassiveHandleDelegate(BattleUnit passiveOwner, BattleUnit onHitTarget=null);

//PassiveSystem
public delegate void PassiveInvokeDelegate(int level, int subtype);
public delegate bool PassiveSkillHandleDelegate(BattleUnit owner, int level);

//PatternAction
public delegate void PatternActionManagerDelegate(PatternActionManager am);
public delegate void PatternActionMoveSequenceDelegate(PatternActionMoveSequence a);
