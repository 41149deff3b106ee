/*
 * Drives one battle unit's skill use as a state machine. Start binds to the BattleUnit on the same
 * GameObject and to its stun, death and animation events. AdvanceTime is then called each tick to
 * count the primary-attack cooldown, try primary actions while IDLE, and move ACTION_FINISHED back
 * to IDLE. Every RunSkill overload ends in the protected slot-based RunSkill, which queues
 * non-primary skills during ACTION or STUNNING, creates a runner, applies buffs and sets ACTION.
 * Runner finish events set ACTION_FINISHED, and the CurrentActionState setter replays queued
 * skills on entering IDLE.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UnitActionManager : MonoBehaviour 
{
	/// <summary>
	/// Action State를 정의.
	/// </summary>
	public enum ActionState
	{
		/// <summary>
		/// Default value of currentActionState, so the IDLE assignment in Start counts as a change
		/// and runs the IDLE branch of the setter.
		/// </summary>
		UNKNOWN = 0,
		IDLE,					// 놀기 상태. 이 때 스킬이 실행되면 액션 상태로 바뀜
		ACTION,					// 액션 실행 상태. 스킬 실행 상태를 의미한다.
		ACTION_FINISHED,		// 액션 종료. 다음 프레임에는 IDLE 상태로 돌아간다.
		CUSTOM,					// 사용자 정의 액션. 스킬은 다른 Controller에서 관리하는 경우에 쓴다.
		STUNNING,				// 스턴 상태. Action 관련 처리는 하지 않는다.
		DIEING,					// AP Call용 상태
		DEAD,					// 사망 상태
	}
	
	/// <summary>
	/// One skill slot; when definitionChanged is set, RunSkill builds the runner from it instead of
	/// definition, while lookups by key name still compare definition.KeyName.
	/// </summary>
	public class SkillSlotData
	{
		public SkillInvokeType invoketype;
		public CharacterSkillDefinition definition;
		public CharacterSkillDefinition definitionChanged;
		public SkillSetupType setupTpye;
	}

	/// <summary>
	/// Captures every argument of a deferred RunSkill call so the IDLE branch of the
	/// CurrentActionState setter can replay it unchanged.
	/// </summary>
	protected class SkillRunContext
	{
		public SkillSlotData slotData;
		public int skillLevel;
		public bool isPassive;					// 패시브에서 발동된건가요?
		public bool isWithoutAni;
		public ObjectDelegate callback;
		public object callbackParam;
		public VoidDelegate startCallback;
	}
	
	public List<SkillSlotData> skillSlots = new List<SkillSlotData>();

	/// <summary>
	/// Non-primary skills requested during ACTION or STUNNING; one is replayed each time the state
	/// changes to IDLE, and all are dropped on entering DIEING.
	/// </summary>
	protected List<SkillRunContext> quedSkills = new List<SkillRunContext>();
	/// <summary>
	/// Runners started here that have not yet finished, been disposed or been disconnected;
	/// UpdateSkillState pushes the motion speed into each.
	/// </summary>
	protected List<CharacterSkillRunner> runSkills = new List<CharacterSkillRunner>();
	
	protected BattleUnit unit;

	/// <summary>
	/// Seconds since the last started skill; RunSkill resets it to zero, and AdvanceTime compares
	/// it against PrimaryAttackCooltimeSec times MotionSpeedPerSec.
	/// </summary>
	protected float elapsedPrimaryAttackCooltimeSec;//공격 쿨타임처리
	/// <summary>
	/// Result of the latest TryPrimaryActions call, true when a primary action used up the attack
	/// delay.
	/// </summary>
	public bool isAttack=false;

	protected float currentFeverSkillCooltimeSec;
	protected float elapsedFeverCooltimeSec;

	protected ObjectDelegate cbSkillFinished;
	protected object paramSkillFinished;

	/// <summary>
	/// Per-runner finish callbacks; each entry is removed before it runs or when its runner is
	/// disposed or disconnected, so it fires at most once.
	/// </summary>
	protected Dictionary<CharacterSkillRunner, VoidDelegate> finishCallbacks = new Dictionary<CharacterSkillRunner, VoidDelegate>();

	public event ObjectDelegate OnFinished;
	public object OnFinishedObject;
	
	protected ActionState currentActionState;
	/// <summary>
	/// Side effects run only when the value actually changes, but leaving DEAD logs a warning even
	/// when the same state is assigned again.
	/// </summary>
	public ActionState CurrentActionState {
		get { return currentActionState; } 
		set {
			ActionState oldstate = currentActionState;
			currentActionState = value;

			if(oldstate == ActionState.DEAD)
			{
				Debug.LogWarning("[DEAD] state changed => " + CurrentActionState);
			}

			if(oldstate != CurrentActionState) {
				switch(CurrentActionState)
				{
				case ActionState.IDLE:
					// Replays one queued request. Because the state is now IDLE it is not queued
					// again, and on success RunSkill sets ACTION from inside this setter. A null
					// result, such as a stopped stage or a dead unit, falls back to the idle or
					// move loop.
					if (quedSkills.Count > 0)
					{
						SkillRunContext context = quedSkills.Dequeue();

						if (RunSkill(context.slotData, context.skillLevel, context.isPassive, context.isWithoutAni, context.callback, context.callbackParam, context.startCallback) == null)
						{
							UpdateIdleMove();
						}
				
					}
					else
					{
						UpdateIdleMove();
					}
					break;
					
				case ActionState.ACTION:
					break;
					
				case ActionState.ACTION_FINISHED:
					break;
					
				case ActionState.CUSTOM:
					// Entering CUSTOM kills the running skill without immediate disposal;
					// ForceCustom can then dispose it at once.
					KillSkillRunner();
					break;
					
				case ActionState.STUNNING:
					break;
					
				case ActionState.DIEING:
					// Once dying, no deferred skill may start, so pending requests are discarded.
					quedSkills.Clear();
					break;
					
				case ActionState.DEAD:
					// DEAD is reached from HandleAnimationFinished after a death animation ends.
					if (Unit != null)
					   	Unit.HandleEndedDead();
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// True in every state except IDLE, including ACTION_FINISHED for the one tick before
	/// AdvanceTime returns to IDLE.
	/// </summary>
	public virtual bool IsBusy {
		get {
			return CurrentActionState != ActionState.IDLE;
		}
	}
	
	/// <summary>
	/// Loops the move or idle animation to match the movement state, but only while IDLE; other
	/// move states leave the current animation playing.
	/// </summary>
	public void UpdateIdleMove() {
		if (CurrentActionState == ActionState.IDLE)
		{
			switch(Unit.MoveManager.CurrentState)
 			{
 			case MoveState.MOVE:			FBXCharacter.Play("move", null, null, true);		break;
 			case MoveState.STOP:			FBXCharacter.Play("idle", null, null, true);		break;
 			}
		}
	}
	
	public BattleUnit Unit {
		get { return unit; }
	}
	
	/// <summary>
	/// Resolved through Unit each time, so it cannot be used once Dispose has cleared unit.
	/// </summary>
	public FBXCharacterController FBXCharacter {
		get { return Unit.FBXCharacter; }
	}

	/// <summary>
	/// Runs the first non-passive slot whose definition key matches, at level 1. Without a match it
	/// builds a temporary MANUAL slot from the definition table, which is not added to skillSlots.
	/// Returns null if the key is unknown or the skill did not start.
	/// </summary>
	public CharacterSkillRunner RunSkill(string skill_keyname, ObjectDelegate finish_callback = null, object finish_callback_param = null, VoidDelegate start_callback = null)
	{
		foreach(SkillSlotData sd in skillSlots)
		{
			if (sd.invoketype == SkillInvokeType.PASSIVE)
				continue;

			if (sd.definition.KeyName == skill_keyname)
			{
				return RunSkill(sd, 1, false, false, finish_callback, finish_callback_param, start_callback);
			}
		}

		SkillSlotData newSD = new SkillSlotData();
		newSD.invoketype = SkillInvokeType.MANUAL;
		newSD.definition = CharacterSkillDefinition.Get(skill_keyname);

		if(newSD.definition != null)
		{
			return RunSkill(newSD, 1, false, false, finish_callback, finish_callback_param, start_callback);
		}

		return null;
	}

	/// <summary>
	/// Same lookup as the overload above, but forwards the caller's level and the passive and
	/// no-animation flags.
	/// </summary>
	public CharacterSkillRunner RunSkill(string skill_keyname, int level, bool isPassive = false, bool isWithoutAni = false, ObjectDelegate finish_callback = null, object finish_callback_param = null, VoidDelegate start_callback = null)
	{
		foreach(SkillSlotData sd in skillSlots)
		{
			if (sd.invoketype == SkillInvokeType.PASSIVE)
				continue;

			if (sd.definition.KeyName == skill_keyname)
			{
				return RunSkill(sd, level, isPassive, isWithoutAni, finish_callback, finish_callback_param, start_callback);
			}
		}

		SkillSlotData newSD = new SkillSlotData();
		newSD.invoketype = SkillInvokeType.MANUAL;
		newSD.definition = CharacterSkillDefinition.Get(skill_keyname);

		if(newSD.definition != null)
		{
			return RunSkill(newSD, level, isPassive, isWithoutAni, finish_callback, finish_callback_param, start_callback);
		}

		return null;
	}

	/// <summary>
	/// Skips the slot lookup and always uses a temporary ANI_CANCEL slot, which makes RunSkill kill
	/// the current runner immediately before starting this one.
	/// </summary>
	public CharacterSkillRunner RunSkillAniCancel(string skill_keyname, int level, bool isPassive = false, bool isWithoutAni = false, ObjectDelegate finish_callback = null, object finish_callback_param = null, VoidDelegate start_callback = null)
	{
		SkillSlotData newSD = new SkillSlotData();
		newSD.invoketype = SkillInvokeType.ANI_CANCEL;
		newSD.definition = CharacterSkillDefinition.Get(skill_keyname);

		if(newSD.definition != null)
		{
			return RunSkill(newSD, level, isPassive, isWithoutAni, finish_callback, finish_callback_param, start_callback);
		}

		return null;
	}
	
	/// <summary>
	/// Runs the first slot whose invoke type equals type, in list order; PASSIVE slots are not
	/// skipped here.
	/// </summary>
	public CharacterSkillRunner RunSkill(SkillInvokeType type, int skill_level, bool isPassive = false, bool isWithoutAni = false, ObjectDelegate finish_callback = null, object finish_callback_param = null, VoidDelegate start_callback = null)
	{
		foreach(SkillSlotData sd in skillSlots)
		{
			if (sd.invoketype == type)
			{
				return RunSkill(sd, skill_level, isPassive, isWithoutAni, finish_callback, finish_callback_param, start_callback);
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// When no advanced slot exists, GetAnyAdvancedSkill returns null and RunSkill rejects the null
	/// slot, returning null.
	/// </summary>
	public CharacterSkillRunner RunAnyAdvanceSkill(int skill_level, bool isPassive = false, bool isWithoutAni = false, ObjectDelegate finish_callback = null, object finish_callback_param = null, VoidDelegate start_callback = null)
	{
		return RunSkill(GetAnyAdvancedSkill(), skill_level, isPassive, isWithoutAni, finish_callback, finish_callback_param, start_callback);
	}
	
	/// <summary>
	/// Central entry point. It returns null when the stage is not RUNNING, the unit is missing or
	/// dead, the slot is null, or the request was queued. Otherwise it returns the started runner,
	/// which is also tracked in runSkills.
	/// </summary>
	protected CharacterSkillRunner RunSkill(SkillSlotData sd, int skill_level, bool isPassive = false, bool isWithoutAni = false, ObjectDelegate finish_callback = null, object finish_callback_param = null, VoidDelegate start_callback = null)
	{
		if (BattleFlowManager.Shared.StageManager.CurrentRunState != BattleStageManager.RunState.RUNNING)
			return null;

		if(unit == null || !Unit.IsAlive || sd == null)
			return null;

		// Primary actions are never queued and can start even during ACTION. Non-primary ones wait
		// while a skill runs or the unit is stunned, and in other states such as CUSTOM they start
		// at once.
		if (SkillCommon.IsPrimaryAction(sd.invoketype) == false)
		{
			if (CurrentActionState == ActionState.STUNNING || CurrentActionState == ActionState.ACTION)
			{
				quedSkills.Add(new SkillRunContext { slotData = sd, skillLevel = skill_level, isPassive = isPassive, isWithoutAni = isWithoutAni, callback = finish_callback, callbackParam = finish_callback_param, startCallback = start_callback });

				return null;
			}
		}

		if (sd.invoketype == SkillInvokeType.ANI_CANCEL)
		{
			// ANI_CANCEL interrupts whatever runs now, disposing it immediately.
			KillSkillRunner(true);
		}

		// Invoked only after all gating checks pass, so it never fires for a rejected or queued
		// request.
		if (start_callback != null)
			start_callback();
		
		CharacterSkillRunner run;

		// A changed definition overrides the base one when the runner is created.
		if (sd.definitionChanged != null )
		{
			run = sd.definitionChanged.NewRunner(sd.invoketype);
		}
		else
		{
			run = sd.definition.NewRunner(sd.invoketype);
		}

		// For non-RANGED_FOE skills, each APPLY buff adds its stringvalue to the runner's additive
		// states and counts one use. The buff is removed on the use that reaches activateCount;
		// for example, activateCount 3 removes it on the third skill.
		if(sd.invoketype != SkillInvokeType.RANGED_FOE)
		{
			List<BaseBuff> ApplyBuffs = unit.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.APPLY);
			if (ApplyBuffs.Count > 0)
			{
				foreach (ApplyBuff buff in ApplyBuffs)
				{
					buff.count++;

					run.additiveAddStates.Add(buff.stringvalue);

					if (buff.count == buff.activateCount)
					{
						unit.BuffManager.RemoveBuff(buff.uniqueID);
					}
				}
			}
		}

		// HandleSkillFinished and HandleSkillDisposed keep these subscriptions; only
		// HandleSkillDisconnected removes all three.
		run.OnFinish += HandleSkillFinished;
		run.OnDisposed += HandleSkillDisposed;
		run.OnDisconnected += HandleSkillDisconnected;
		
		// The callback is kept per runner, so it fires only when this skill finishes.
		// OnFinishedObject keeps only the latest parameter.
		if (finish_callback != null)
			finishCallbacks[run] = delegate { finish_callback(finish_callback_param); };
		OnFinishedObject = finish_callback_param;
		
		// Starting any skill restarts the primary-attack cooldown count.
		elapsedPrimaryAttackCooltimeSec = 0.0f;

		if (isWithoutAni)
		{
			run.RunWithoutAnimation(this, skill_level);
		}
		else
		{
			run.Run(this, skill_level);
		}

		// Set even for primary actions started while already in ACTION, where the unchanged value
		// causes no setter effects.
		CurrentActionState = ActionState.ACTION;

		// Raised only for AB_HERO_SKILL runs with isPassive false, so runs flagged as passive do
		// not raise it again.
		if (OnPassiveInvoke != null && !isPassive && sd.invoketype == SkillInvokeType.AB_HERO_SKILL)
		{
			OnPassiveInvoke(skill_level);
		}

		// Tracks usage under a key built from the level; for example, level 2 gives "BLOCK_2".
		// Skipped for RANGED_FOE, in the Practice scene and when no tracker exists.
		if(sd.invoketype != SkillInvokeType.RANGED_FOE)
		{
			if (GlobalSceneManager.Shared.CurrentSceneType != SceneType.Practice)
			{
				if (PlayerDataTracker.Shared != null)
				{
					PlayerDataTracker.Shared.UpdateData(PlayerTrackingType.USE_SKILL, string.Format("BLOCK_{0}", skill_level), 1);
				}
			}
		}

		// Each STACK_SKILL buff records this skill's key and level and clears its passive field,
		// unless its ignoreskillname names this very skill.
		if(sd.invoketype != SkillInvokeType.RANGED_FOE)
		{
			List<BaseBuff> StackSkillBuffs = unit.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.STACK_SKILL);
			if (StackSkillBuffs.Count > 0)
			{
				foreach (StackSkillBuff buff in StackSkillBuffs)
				{
					if(!string.IsNullOrEmpty(buff.ignoreskillname) && buff.ignoreskillname == sd.definition.KeyName)
						continue;

					buff.skillname = sd.definition.KeyName;
					buff.skillpower = skill_level;
					buff.passive = null;
				}
			}
		}

		// Tracked so UpdateSkillState can scale its timing; the finish, dispose and disconnect
		// handlers remove it again.
		runSkills.Add(run);

		return run;
	}
	
	/// <summary>
	/// Raised by TryActionRangeFoe after each in-range primary attack attempt.
	/// </summary>
	public event VoidDelegate PassiveStackedNomalAttack;
	public event IntDelegate OnPassiveInvoke;

	/// <summary>
	/// A disconnected runner is detached entirely, so its later events no longer reach this
	/// manager's handlers or its finish callback.
	/// </summary>
	private void HandleSkillDisconnected(CharacterSkillRunner r)
	{
		runSkills.Remove(r);

		r.OnFinish -= HandleSkillFinished;
		r.OnDisposed -= HandleSkillDisposed;
		r.OnDisconnected -= HandleSkillDisconnected;
		finishCallbacks.Remove(r);
	}

	/// <summary>
	/// Stays subscribed to the other events; only the tracking entries are dropped.
	/// </summary>
	protected void HandleSkillDisposed(CharacterSkillRunner r)
	{
		runSkills.Remove(r);
		finishCallbacks.Remove(r);
	}

	/// <summary>
	/// ACTION_FINISHED is set only when the runner is still connected and the unit alive, so
	/// AdvanceTime returns to IDLE on its next tick. OnFinished gets the latest OnFinishedObject,
	/// and then the runner's own callback runs after its entry is removed.
	/// </summary>
	protected void HandleSkillFinished(CharacterSkillRunner r)
	{
		runSkills.Remove(r);

		if (!r.IsDisconnected && Unit.IsAlive)
		{
			CurrentActionState = ActionState.ACTION_FINISHED;
		}

		if (OnFinished != null)
			OnFinished(OnFinishedObject);

		VoidDelegate cb;
		if (finishCallbacks.TryGetValue(r, out cb))
		{
			finishCallbacks.Remove(r);
			cb();
		}
	}
	
	public Transform GetNode(string node_name)
	{
		// Returns null when there is no character model.
		return FBXCharacter != null ? FBXCharacter.GetNode(node_name) : null;
	}
	
	public Vector2 GetNodeWorldPosition(string node_name)
	{
		Transform node = GetNode(node_name);
		
		// A missing node yields Vector2.zero, the same value as a node at the origin.
		if (node == null)
			return Vector2.zero;
		
		return node.position.GetXY();
	}
	
	protected void KillSkillRunner(bool immediately_dispose = false)
	{
		CharacterSkillRunner.KillSkillRunner(Unit, immediately_dispose);
	}
	
	/// <summary>
	/// Setting CUSTOM already kills the runner without immediate disposal on a state change;
	/// skill_cancel then forces immediate disposal.
	/// </summary>
	public virtual void ForceCustom(bool skill_cancel = true)
	{
		CurrentActionState = ActionState.CUSTOM;
		
		if (skill_cancel)
			KillSkillRunner(true);
	}

	public void UpdateSkillState()
	{
		float speeed;
		// Animation speed comes from MotionSpeedPerSec, while runners, effects, sounds,
		// projectiles and buffs all get MotionSpeed.
		FBXCharacter.UpdateAniSpeed(Unit.MotionSpeedPerSec, out speeed);

		foreach (var skill in runSkills)
		{
			if(skill != null)
				skill.SkillTimingMultiplier = Unit.MotionSpeed;
		}

		// VFX are scaled only when marked updatableSpeed; null entries are skipped in every list.
		foreach (var fx in vfxList)
		{
			if(fx != null && fx.updatableSpeed)
				fx.SetSpeed(Unit.MotionSpeed);
		}

		foreach (var sfx in sfxList)
		{
			if(sfx != null)
				sfx.Speed = Unit.MotionSpeed;
		}

		foreach (var projectile in projectileList)
		{
			if(projectile != null)
				projectile.SetCollierSpeed(Unit.MotionSpeed);
		}

		Unit.BuffManager.UpdateMotionSpeed(Unit.MotionSpeed);
	}

	public void AddVFX(VFXObject vfx)
	{
		vfxList.Add(vfx);
	}

	public void RemoveVFX(VFXObject vfx)
	{
		vfxList.Remove(vfx);
	}

	/// <summary>
	/// Filled and emptied only through AddVFX and RemoveVFX.
	/// </summary>
	List<VFXObject> vfxList = new List<VFXObject>();

	public void AddSFX(AudioContext sfx)
	{
		sfxList.Add(sfx);
	}

	public void RemoveSFX(AudioContext sfx)
	{
		sfxList.Remove(sfx);
	}

	/// <summary>
	/// Finished or null sounds are pruned at the end of each AdvanceTime call.
	/// </summary>
	List<AudioContext> sfxList = new List<AudioContext>();

	public void AddProjectile(SkillProjectileCollider projectile)
	{
		projectileList.Add(projectile);
	}

	public void RemoveProjectile(SkillProjectileCollider projectile)
	{
		projectileList.Remove(projectile);
	}

	/// <summary>
	/// Notified of stuns and given the motion speed; entries leave only through RemoveProjectile.
	/// </summary>
	List<SkillProjectileCollider> projectileList = new List<SkillProjectileCollider>();

	/// <summary>
	/// Kills the runner and enters DIEING, which clears queued skills, then picks the death clip.
	/// In the TW scene ghosts play "move_flip" and units whose UnitID is not -1 play
	/// "death_inRush". Each of these names leads to DEAD in HandleAnimationFinished.
	/// </summary>
	public virtual void PlayDead()
	{
		KillSkillRunner();
		CurrentActionState = ActionState.DIEING;

		if(GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW)
		{
			if(unit.isGhost)
				FBXCharacter.Play("move_flip", null, null, false);
			else if (Unit.UnitID != -1)
				FBXCharacter.Play("death_inRush", null, null, false);
			else
				FBXCharacter.Play("death", null, null, false);
		}
		else
			FBXCharacter.Play("death", null, null, false);
	}

	protected void HandleStunBegan(BattleUnit u)
	{
		// A stun on a dead unit changes nothing.
		if (!Unit.IsAlive) return;

		foreach (var p in projectileList)
		{
			if (p != null)
				p.OnStun();
		}

		// Disposes immediately and then enters STUNNING, so queued skills are kept and further
		// non-primary requests queue until HandleStunEnded sets IDLE.
		KillSkillRunner(true);
		
		CurrentActionState = ActionState.STUNNING;
		
		FBXCharacter.Play("groggy", null, null, false);
		
		// Also resets the move target and invulnerability that TryActionFixBall sets.
		Unit.MoveManager.targetUnit = null;
		Unit.isUnbeatable = false;

		// Flips the model so the sign of its x scale matches ArmySideDirectionValue: -1 needs a
		// negative scale and 1 a positive one, while other values leave it as is.
		if(unit.ArmySideDirectionValue == -1 && FBXCharacter.goFbx.transform.localScale.x > 0 )
		{
			FBXCharacter.goFbx.transform.SetScaleX(FBXCharacter.goFbx.transform.localScale.x* -1);
		}
		else if (unit.ArmySideDirectionValue == 1 && FBXCharacter.goFbx.transform.localScale.x < 0)
		{
			FBXCharacter.goFbx.transform.SetScaleX(FBXCharacter.goFbx.transform.localScale.x * -1);
		}
	}

	protected void HandleStunEnded(BattleUnit u)
	{
		if (unit == null || !unit.IsAlive) return;

		// Entering IDLE replays a queued skill if there is one, or else resumes the idle or move
		// loop.
		CurrentActionState = ActionState.IDLE;
	}

	protected void HandleAnimationFinished(string aniname)
	{
		// Restores facing after every finished animation, in the same way as HandleStunBegan.
		if(unit.ArmySideDirectionValue == -1 && FBXCharacter.goFbx.transform.localScale.x > 0 )
		{
			FBXCharacter.goFbx.transform.SetScaleX(FBXCharacter.goFbx.transform.localScale.x* -1);
		}
		else if (unit.ArmySideDirectionValue == 1 && FBXCharacter.goFbx.transform.localScale.x < 0)
		{
			FBXCharacter.goFbx.transform.SetScaleX(FBXCharacter.goFbx.transform.localScale.x * -1);
		}

		// The prefixed death clip name is accepted as well as the plain names, and any of them
		// moves the unit to DEAD.
		string deathname = unit.FBXCharacter.aniNamePrefix + "death";

        if (aniname == "death" || aniname == "move_flip" || aniname == "death_inRush" || aniname == deathname)
			CurrentActionState = ActionState.DEAD;
	}

	public virtual void Awake ()
	{
	}
	
	public virtual void Start ()
	{
		// Must run before anything uses Unit, and the BattleUnit has to sit on the same
		// GameObject.
		unit = gameObject.GetComponent<BattleUnit>();
		
		CurrentActionState = ActionState.IDLE;
		
		Unit.OnStunBegan += HandleStunBegan;
		Unit.OnStunEnded += HandleStunEnded;
		
		Unit.OnBeganDead += delegate(BattleUnit u) {
			PlayDead();
		};
		
		FBXCharacter.OnAnimationFinished += HandleAnimationFinished;

		// Starts the count at the full threshold so the first IDLE tick may attack at once; for
		// example, cooltime 2 and MotionSpeedPerSec 0.5 give a threshold of 1.
		elapsedPrimaryAttackCooltimeSec = Unit.PrimaryAttackCooltimeSec * Unit.MotionSpeedPerSec;
	}
	
	public virtual void AdvanceTime(float dt_sec)
	{
		// Counts in every state, so time spent in ACTION also shortens the wait after a skill; the
		// count restarts from zero whenever a skill starts.
		elapsedPrimaryAttackCooltimeSec += dt_sec;
		
		switch (CurrentActionState)
		{
		case ActionState.IDLE:
			// For example, cooltime 1.5 and MotionSpeedPerSec 1 mean primary actions are tried
			// once 1.5 s have passed since the last skill start. A failed try does not reset the
			// count, so it is retried every IDLE tick.
			if (elapsedPrimaryAttackCooltimeSec >= Unit.PrimaryAttackCooltimeSec * Unit.MotionSpeedPerSec)
			{
				isAttack = TryPrimaryActions(dt_sec);
			}
			break;
			
		case ActionState.ACTION:
			break;
			
		case ActionState.ACTION_FINISHED:
			// This one-tick pause makes the return to IDLE a real state change, so the setter's
			// queued-skill replay runs.
			CurrentActionState = ActionState.IDLE;
			break;
			
		case ActionState.CUSTOM:
			break;
			
		case ActionState.DIEING:
			// In the TW scene, dying units other than the two guardians slide back at 500 per
			// second until the death clip has played 0.65 s, then at 1350. For example, direction
			// 1 and dt 0.02 move PosX by -10 and then by -27 per tick.
			if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW)
			{
				if (unit.UniqueID != TWContext.Shared.ownGuardian.UniqueID && unit.UniqueID != TWContext.Shared.enemyGuardian.UniqueID)
				{
					if (unit.FBXCharacter.AniElapsedSec >= 0.65f)
					{
						Unit.PosX -= 1350 *unit.ArmySideDirectionValue* dt_sec;
					}

					else
					{
						Unit.PosX -= 500 *unit.ArmySideDirectionValue* dt_sec;
					}
				}

			}
			else if (Unit.CharacterDefinition.Type == BattleUnitType.HERO ||
				(Unit.CharacterDefinition.Type == BattleUnitType.BOSS && Unit.CharacterDefinition.keyname.Contains("DRK")))
			{
				// Outside TW, heroes and bosses whose key name contains "DRK" drift back at 200
				// per second.
				Unit.PosX -= 200 *unit.ArmySideDirectionValue* dt_sec;
			}
			break;
			
		case ActionState.DEAD:
			// 죽은 상태입니다.
			break;
		}

		// Decrementing i after RemoveAt re-checks the element that shifted into slot i, so
		// adjacent finished sounds are all removed.
		for (int i = 0; i < sfxList.Count; i++)
		{
			if (sfxList[i] == null || sfxList[i].CurrentState == AudioContext.State.FINISHED)
			{
				sfxList.RemoveAt(i);
				i--;
			}
		}
	}
	
	/// <summary>
	/// Destroys only this component, immediately; Unit and FBXCharacter cannot be used afterwards.
	/// </summary>
	public virtual void Dispose()
	{
		KillSkillRunner();
		
		unit = null;
		DestroyImmediate(this);
	}
	
	protected void HandleFeverStateChanged(BattleContext.FeverState state)
	{
		// States other than FEVER and NONE are ignored.
		switch(state)
		{
		case BattleContext.FeverState.FEVER:
			HandleFeverBegan();
			break;
			
		case BattleContext.FeverState.NONE:
			HandleFeverEnded();
			break;
		}
	}
	
	protected void HandleFeverBegan()
	{
	}
	
	/// <summary>
	/// Both fever fields start at zero, so the first call tries a skill at once. The timer restarts
	/// only when a runner starts; for example, with CooltimeSec 5 the next try comes after 5
	/// accumulated seconds, while a queued or rejected request is retried on the next call.
	/// </summary>
	protected void AdvanceFever(float dt_sec)
	{
		elapsedFeverCooltimeSec += dt_sec;
		
		if (elapsedFeverCooltimeSec >= currentFeverSkillCooltimeSec)
		{
			SkillSlotData sd = GetAnyAdvancedSkill();
			
			if (sd != null)
			{
				CharacterSkillRunner skill = RunSkill(sd, 1);
				
				if (skill != null)
				{
					elapsedFeverCooltimeSec = 0.0f;
					currentFeverSkillCooltimeSec = skill.Definition.CooltimeSec;
				}
			}
		}
	}

	/// <summary>
	/// Returns the first slot that is neither PASSIVE nor a primary action, in list order, or null.
	/// </summary>
	public SkillSlotData GetAnyAdvancedSkill()
	{
		foreach (SkillSlotData sd in skillSlots)
		{
			if (sd.invoketype == SkillInvokeType.PASSIVE)
			{
				continue;
			}
			else if (SkillCommon.IsPrimaryAction(sd.invoketype) == false)
			{
				return sd;
			}
		}

		return null;
	}

	protected void HandleFeverEnded()
	{
	}
	
	/// <summary>
	/// Tries primary slots in list order and stops at the first one that uses the attack delay;
	/// ALWAYS counts as used even when RunSkill returned null.
	/// </summary>
	protected bool TryPrimaryActions(float dt_sec)
	{
		foreach (SkillSlotData sd in skillSlots)
		{
			if (SkillCommon.IsPrimaryAction(sd.invoketype) == false)		continue;
			
			bool spended_attack_delay = false;
			
			switch(sd.invoketype)
			{
			case SkillInvokeType.ALWAYS:
				RunSkill(sd, 1);
				spended_attack_delay = true;
				break;

				
			case SkillInvokeType.DAMAGED_FRIEND:
				spended_attack_delay = TryActionDamagedFriend(sd, dt_sec);
				break;
				
			case SkillInvokeType.RANGED_FOE:
				spended_attack_delay = TryActionRangeFoe(sd, dt_sec);
				break;

			case SkillInvokeType.FIX_BALL:
				spended_attack_delay = TryActionFixBall(sd, dt_sec);
				break;
				
			}
			
			if (spended_attack_delay)
				return true;
		}
		
		return false;
	}
	
	protected bool TryActionDamagedFriend(SkillSlotData sd, float dt_sec)
	{
		// Targets the ally with the lowest HP ratio and does nothing when that ally is at full HP.
		BattleUnit target_unit = BattleWorldManager.Shared.GetTargetUnit(Unit.ArmySide, SkillTargetingMethod.MIN_HP_RATIO);
		
		if (target_unit == null)
			return false;
		
		if (target_unit.CurrentHp == target_unit.MaxHP)
			return false;
		
		RunSkill(sd, 1);
		
		return true;
	}
	
	protected bool TryActionRangeFoe(SkillSlotData sd, float dt_sec)
	{
		// Returns before the range search while the stage is not running.
		if (BattleFlowManager.Shared.StageManager.CurrentRunState != BattleStageManager.RunState.RUNNING)
			return false;

		BattleUnit target_unit = BattleWorldManager.Shared.GetFrontLineUnit(Unit.OppositeArmySide, BattleWorldManager.Shared.GetActionRangedUnits(Unit, sd.definition));
		
		//CT 상태이고 meleeskill(invoketype=rangedfoe)일 때  shortskill(invoketype=roust)를 실행
		if (target_unit == null)
		{
			// There is no break, so with several ROUST slots the last one becomes the skill and
			// its target is used.
			foreach (SkillSlotData skillslot in skillSlots)
			{
				if (skillslot.invoketype == SkillInvokeType.ROUST)
				{
					sd = skillslot;
					target_unit = BattleWorldManager.Shared.GetFrontLineUnit(Unit.OppositeArmySide, BattleWorldManager.Shared.GetActionRangedUnits(Unit, sd.definition));
				}
			}
		}

		if (target_unit == null)
			return false;

		if (target_unit.isUnbeatable)
			return false;
		
		// Distance is measured between front positions; for example, 300 and 180 with range 150
		// give 120, which is in range.
		float attack_range = BattleLogic.GetActionRange(Unit, sd.definition);

		if (Mathf.Abs(target_unit.FrontPosX - Unit.FrontPosX) <= attack_range)
		{
			int skilllevel = 1;
			// Only the first SKILL_CHANGE buff counts. limit_count -1 gives unlimited use of its
			// level, a positive count is spent one per attack, and 0 removes the buff and leaves
			// level 1. For example, count 2 gives two attacks at its level, and the third attack
			// removes it.
			List<BaseBuff> SkillChangeBuffs = unit.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.SKILL_CHANGE);
			if (SkillChangeBuffs.Count > 0)
			{
				SkillChangeBuff buff = SkillChangeBuffs[0] as SkillChangeBuff;

				if (buff.limit_count == 0)
				{
					unit.BuffManager.RemoveBuff(buff.uniqueID);
					buff.HandleActiveEnded();
				}
				else if (buff.limit_count != -1)
				{
					buff.limit_count--;
					skilllevel = buff.level;
				}
				else
				{
					skilllevel = buff.level;
				}
				
			}

			RunSkill(sd, skilllevel);

			// Raised for every in-range attack, whether or not RunSkill started a runner.
			if (PassiveStackedNomalAttack != null)
				PassiveStackedNomalAttack();
			
			return true;
		}
		
		return false;
	}

	protected bool TryActionFixBall(SkillSlotData sd, float dt_sec)
	{
		// Targets a FIXBALL ally below full HP, keeping the current move target while it is alive
		// and replacing it otherwise.
		BattleUnit target_unit = BattleWorldManager.Shared.GetTargetUnit(Unit.ArmySide, SkillTargetingMethod.FIXBALL);
		
		if (target_unit == null)
			return false;
		
		if (target_unit.CurrentHp == target_unit.MaxHP)
			return false;

		if (Unit.MoveManager.targetUnit == null)
		{
			Unit.MoveManager.targetUnit = target_unit;
		}

		if (!Unit.MoveManager.targetUnit.IsAlive)
		{
			Unit.MoveManager.targetUnit = target_unit;
		}

		// Within 40 units on PosX the unit becomes invulnerable for the skill, and the finish
		// callback clears the target and the invulnerability again.
		if (Mathf.Abs(unit.PosX - unit.MoveManager.targetUnit.PosX) <= 40.0f)
		{
			Unit.isUnbeatable = true;
			RunSkill(sd, 1, false, false, delegate(object o) {
				Unit.MoveManager.targetUnit = null;
				Unit.isUnbeatable = false;
			});

			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Returns the first non-passive slot whose base definition key matches, or null.
	/// </summary>
	public SkillSlotData GetSkillSlot(string key)
	{
		foreach (SkillSlotData sd in skillSlots)
		{
			if (sd.invoketype == SkillInvokeType.PASSIVE)
				continue;
			
			if (sd.definition.KeyName == key)
				return sd;
		}
		
		return null;
	}
	
	/// <summary>
	/// Appends a CHARACTER slot without checking for an existing slot with that key.
	/// </summary>
	public void AddSkillSlot(string key, SkillInvokeType type)
	{
		SkillSlotData sd = new SkillSlotData() {
			invoketype = type,
			definition = CharacterSkillDefinition.Get(key),
			setupTpye = SkillSetupType.CHARACTER
		};

		skillSlots.Add(sd);
	}
	
	/// <summary>
	/// Appends one CHARACTER slot per skill in cdata, keeping their order, which sets priority in
	/// TryPrimaryActions and in the lookups; skillSlots is not cleared first.
	/// </summary>
	public virtual void Setup(BattleCharacterDefinition cdata)
	{
		foreach (BattleCharacterDefinition.SkillSlotDefinition cs in cdata.skills)
		{
			SkillSlotData sd = new SkillSlotData() {
				invoketype = cs.type,
				definition = CharacterSkillDefinition.Get(cs.keyname),
				setupTpye = SkillSetupType.CHARACTER
			};

			skillSlots.Add(sd);
		}
	}
}
