/*
 * Base for skill code handlers. New creates a subclass from a case-insensitive name, SetupProps
 * fills targeting, VFX, SFX and per-event command lists from parsed props, and Setup binds the
 * handler to a skill runner's current unit snapshot and level. Run merges the caller's parameters
 * into runParam, zeroes the per-definition VFX counters and starts the sound effects. AdvanceTime
 * then accumulates time scaled by motion speed and drives VFX spawning through this object's
 * IVFXSpawner members. Subclasses call DoProjectileHandling on projectile events, which turns each
 * command into an OnRunSkillHandler request or a KillProjectile call.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


/// <summary>
/// parse any code handler from json object.
/// and generate object-runnable by character skill runner
/// </summary>
public abstract class SkillCodeHandler : IVFXSpawner
{
	/// <summary>
	/// Keys of the table passed to OnRunSkillHandler; Run also reads the handler type key back.
	/// </summary>
	public const string kPARAM_HANDLER_LABEL = "handler_name";
	public const string kPARAM_HANDLER_TYPE = "handler_type";

	/// <summary>
	/// Projectile positions copied into that table when a command asks for another handler to run.
	/// </summary>
	public const string kPARAM_PRJ_HIT_POS = "PROJECTILE_HIT_UNIT_POS";
	public const string kPARAM_PRJ_HIT_GROUND_POS = "PROJECTILE_HIT_GROUND_POS";
	public const string kPARAM_PRJ_DEAD_POS = "PROJECTILE_DEAD_POS";
	public const string kPARAM_PRJ_SPAWN_POS = "PROJECTILE_SPAWN_POS";

	public int level = 1;
	public DamageType skillProp;

	public bool IsCritical
	{
		get
		{
			return isCritical;
		}
		protected set
		{
			isCritical = value;
		}
	}
	private bool isCritical;

	public SkillHandlerDefinition Definition
	{
		get {
			return handlerDefinition;
		}
	}
	protected SkillHandlerDefinition handlerDefinition;

	public event SkillCodeHandlerDelegate OnStarted;
	public event SkillCodeHandlerDelegate OnFinished;
	public event SkillCodehandlerObjectDelegate OnRunSkillHandler;

	public BattleUnitStateSnapshot UnitSnapshot
	{
		get
		{
			return unitSnapshot;
		}
		protected set
		{
			// Setting the snapshot also refreshes the VFX spawn direction; assigning null keeps
			// the previous direction.
			unitSnapshot = value;
			if(UnitSnapshot != null)
			{
				_VFXSpawnDirectionValue = UnitSnapshot.ArmySideDirectionValue;
			}
		}
	}
	private BattleUnitStateSnapshot unitSnapshot;

	public Vector2 HandlerScalingValue
	{
		get
		{
			// Needs a non-null UnitSnapshot when handler body scaling is on; otherwise yields
			// Vector2.one.
			if(this.Definition.ScalingHandler == BodyScalingType.TRUE)
			{
				return UnitSnapshot.BodyScale;
			}
			else 
			{
				return Vector2.one;
			}
		}
	}
	public Vector2 VFXScalingValue
	{
		get
		{
			if(this.Definition.ScalingVfx == BodyScalingType.TRUE)
			{
				return UnitSnapshot.BodyScale;
			}
			else 
			{
				return Vector2.one;
			}
		}
	}
	public float SkillActionRange
	{
		get
		{
			return skillActionRange;
		}
		protected set 
		{
			skillActionRange = value;
		}
	}
	private float skillActionRange;

	public void Setup(CharacterSkillRunner runner, SkillHandlerDefinition handler_def)
	{
		// With a null runner only the level index and snapshot are cleared; csrunner and the range
		// keep their earlier values, and the definition is still stored.
		if(runner == null)
		{
			SkillLevelIndex = 0;
			UnitSnapshot = null;
		}
		else 
		{
			csrunner = runner;
			SkillLevelIndex = runner.CurrentSkillLevelIndex;
			IsCritical = runner.IsCritical;

			// The snapshot must be set first, because the action range below is read from it.
			UnitSnapshot = runner.UnitSnapshot.TryGetCurrentSnapshot();
			SkillActionRange = UnitSnapshot.ActionRange;

			// A range override from the skill definition replaces the unit's own range for the
			// current level.
			if(runner.Definition.UseRangeOverride == true)
			{
				SkillActionRange = runner.Definition.GetOverrideRange(SkillLevelIndex);
			}

			// Also fills handlerStype through the out argument.
			handlerIndex = runner.Definition.GetSkillHandlerDefinitionIndex(handler_def, out handlerStype);

			skillName = runner.Definition.KeyName;
		}

		handlerDefinition = handler_def;
	}

	public virtual void Cache()
	{
		if(vfxDefinitions != null)
		{
			foreach(VFXDefinition d in vfxDefinitions)
			{
				d.Cache();
			}
		}
	}
	public virtual void GetPoolingPrefabs(List<ResourceManager.PoolItemParam> prefab_params)
	{
		if(vfxDefinitions != null)
		{
			foreach(VFXDefinition d in vfxDefinitions)
			{
				d.GetPoolingPrefabs(prefab_params);
			}
		}

		if(sfxDefinitions != null)
		{
			foreach(AudioDefinition d in sfxDefinitions)
			{
				d.GetPoolingPrefabs();
			}
		}
	}

	public virtual void PoolingAddstate() 
	{
	}
	public virtual void HandleRunnerDisposed()
	{}

	//### interface

	private static Dictionary<string, System.Type> factoryTable = new Dictionary<string, System.Type>();
	//reserved keys
	//"on.spawned", "on.stayAlive", "on.dieing" , "on.hit" / "on.destroy"

	public IFF TargetIFF
	{
		get {
			return targetIff;
		}
	}

	public List<string> additiveAddstates = new List<string>();
	public string onHitTarget = string.Empty;

	public SkillTargetingMethod TargetMethod
	{
		get {
			return targetMethod;
		}
	}
	public BattleArmySide TargetArmySide
	{
		get{
			// FRIEND targets the unit's own side and FOE the opposite side; any other IFF falls
			// back to the own side.
			switch(TargetIFF)
			{
			case IFF.FRIEND:
				return UnitSnapshot.ArmySide;
			case IFF.FOE:
				return UnitSnapshot.OppositeArmySide;
			}
			return UnitSnapshot.ArmySide;
		}
	}

	public virtual void Dispose()
	{
		// Repeat calls return here, so disposal runs once; afterwards AdvanceTime does nothing.
		if(isDisposed == true)
		{
			return;
		}

		OnStarted = null;
		OnFinished = null;
		OnRunSkillHandler = null;

		UnitSnapshot = null;
		handlerDefinition = null;

		vfxElapsedSec.Clear();
		vfxElapsedSec = null;

		vfxSpawnedCount.Clear();
		vfxSpawnedCount = null;

		vfxDefinitions.Clear();
		vfxDefinitions = null;

		// Attached VFX objects are flagged for forced destruction before the list is dropped;
		// unattached ones are only removed from it.
		foreach(VFXObject p in vfxs)
		{
			if(p.Definition.attach == true)
			{
				p.shouldForceDestory = true;
			}
		}
		vfxs.Clear();
		vfxs = null;

		sfxDefinitions = null;

		isDisposed = true;
	}
	protected bool isDisposed = false;

	/// <param name="param">
	/// Key values
	/// "handler_name" = the corresponding label name in skillhandler json
	/// "handler" = the corresponding hanlder with label name in skillhandler json
	/// 
	/// other packing values are from outer caller
	/// </param>
	public virtual void Run(Hashtable param)
	{
		//make local-copy
		//because, during running code-handler, the param values could changed by outer event-handlers
		if(param != null)
		{
			// The table is created on the first Run with parameters and reused by later calls.
			if(runParam == null)
			{
				runParam = new Hashtable();
			}

			runParam.CopyMergeFrom(param);

			if(runParam.ContainsKey(kPARAM_HANDLER_TYPE) == true)
			{
				// The stored value must be a boxed ProjectileHandlerValue.Type;
				// DoProjectileHandling stores one under this key, and an OnHit type pins motion
				// speed to 1.
				handlerType = (ProjectileHandlerValue.Type)runParam[kPARAM_HANDLER_TYPE];
			}
		}

		// The counters are reset for each definition, so a second Run on the same instance, or a
		// definition listed twice in "vfx", starts again from zero.
		foreach(VFXDefinition d in vfxDefinitions)
		{
			vfxElapsedSec[d] = 0f;
			vfxSpawnedCount[d] = 0;
		}

		if(sfxDefinitions != null)
		{
			foreach(AudioDefinition d in sfxDefinitions)
			{
				// Each effect plays at the current motion speed and is registered with the action
				// manager when GetActionManager returns one.
				AudioContext c = AudioManager.Shared.Play(d, false, GetMotionSpeed());
				if(GetActionManager() != null)
				{
					GetActionManager().AddSFX(c);
				}
			}
		}
	}

	protected float onHitProb;
	protected Hashtable runParam;
	protected ProjectileHandlerValue.Type handlerType;

	//
	public float ElapsedSec
	{
		get
		{
			return elapseSec;
		}
	}
	public bool IsDead
	{
		get
		{
			return isDead;
		}
		protected set
		{
			// OnFinished fires only on a false-to-true change, so setting true twice fires once
			// and setting false never fires.
			bool prev_val = isDead;
			isDead = value;
			if(prev_val != isDead)
			{
				if(isDead == true && OnFinished != null)
				{
					OnFinished(this);
				} 
			}
		}
	}
	protected float elapseSec = 0f; //sec

	private bool isDead = false;

	public virtual void AdvanceTime(float dt_sec)
	{
		if(IsDead == true || isDisposed == true)
		{
			return;
		}

		// Fires while no time has accumulated; a zero step or a motion speed of 0 leaves elapsed
		// at 0, so it fires again on the next call.
		if(ElapsedSec == 0f && OnStarted != null)
		{
			OnStarted(this);
		}

		// Time is scaled before it accumulates: a 0.02 s frame at motion speed 1.5 adds 0.03 s,
		// and the VFX spawner receives the same scaled step.
		dt_sec = dt_sec * GetMotionSpeed();

		elapseSec += dt_sec;

		VFXObject.AdvanceVFXSpawn(this, dt_sec);
	}

	private static void InitFactory()
	{
		// Keys are stored lower-case to match the lookup in New.
		factoryTable["defaultProjectileFire".ToLower()] 			= typeof(SkillCodeHandler_defaultProjectileFire);
	}

	public static SkillCodeHandler New(string codehandler_name)
	{
		// The table is static and shared by all handlers, and is filled on the first call.
		if(factoryTable.Count == 0)
		{
			InitFactory();
		}

		// Lower-casing here and in InitFactory makes "DefaultProjectileFire" and
		// "defaultprojectilefire" resolve to the same type; an unregistered name throws.
		codehandler_name = codehandler_name.ToLower();

		if(factoryTable.ContainsKey(codehandler_name) == true)
		{
			return (SkillCodeHandler)Activator.CreateInstance(factoryTable[codehandler_name]); 
		}
		else 
		{
			//handled exception
			throw new Exception("CAN'T FIND CODE-HANDLER");
		}
	}
	public float ArmySideDirectionMultiplier {
		get {
			return UnitSnapshot.ArmySideDirectionValue;
		}
	}
	public int SkillLevelIndex
	{
		get {
			return skillLevelIndex;
		}
		set {
			skillLevelIndex = value;
		}
	}
	protected int skillLevelIndex = 0;

	public SkillPosType firePosType;
	public float moveSpeed = 0f;
	public float moveSpeedProjLifeTime = 0f;
	protected SkillTargetingMethod targetMethod;
	protected IFF targetIff = IFF.FOE;
	public string targetMethodKey = null;
	public SkillHandlerStrengthType handlerStype;
	public int handlerIndex = -9999;
	public string skillName = "undefined";

	protected ProjectileHandlerValue[] onSpawnedCommands;
	protected ProjectileHandlerValue[] onStayAliveCommands;
	protected ProjectileHandlerValue[] onHitCommands;
	protected ProjectileHandlerValue[] onScaleAniFinCommands;
	protected ProjectileHandlerValue[] onDieingCommands;
	protected ProjectileHandlerValue[] onDestroyCommands;
	protected ProjectileHandlerValue[] onStunCommands;

	protected AudioDefinition[] sfxDefinitions;

	protected CharacterSkillRunner csrunner;

	public virtual void SetupProps(Hashtable props, CharacterSkillRunner runner, bool forEditor = false)
	{
		// Keys not listed here are ignored. Scalar values must have the type they are cast to, and
		// enum names must parse, or the call throws.
		foreach(object raw in props.Keys)
		{
			string key = raw as string;

			switch(key)
			{
			case "target.iff":
				{
					targetIff =  (IFF)Enum.Parse(typeof(IFF), props[key] as string);
				}
				break;
			case "target.method":
				{
					targetMethod =  (SkillTargetingMethod)Enum.Parse(typeof(SkillTargetingMethod), props[key] as string);
				}
				break;
			case "target.method.key":
				{
					targetMethodKey = (string)props[key];
				}
				break;
			case "vfx":
				{
					// Definitions are appended, not replaced. The value may be an inline table, a
					// name looked up in LocalDatabase, or a list mixing both; list items of any
					// other type are skipped.
					object raw_v = props[key];

					if(raw_v is Hashtable)
					{
						vfxDefinitions.Add(VFXDefinition.Parse(raw_v as Hashtable));
					}
					else if(raw_v is ArrayList)
					{
						ArrayList a = raw_v as ArrayList;
						foreach(object a_ in a)
						{
							if(a_ is Hashtable)
							{
								vfxDefinitions.Add(VFXDefinition.Parse(a_ as Hashtable));
							}
							else if(a_ is string)
							{
								vfxDefinitions.Add(LocalDatabase.Shared.GetDefinition<VFXDefinition>(a_ as string));
							}
						}
					}
					else if(raw_v is string)
					{
						vfxDefinitions.Add(LocalDatabase.Shared.GetDefinition<VFXDefinition>(raw_v as string));
					}
				}
				break;

			case "sfx":
				{
					sfxDefinitions = AudioDefinition.ParseInline(props[key]);
				}
				break;

			case "on.spawned":
				{
					object raw_v = props[key];
					// A single string becomes a one-command array and a list becomes one command
					// per item; any other value keeps the previous array. The on.* cases below
					// follow the same pattern.
					if(raw_v is string)
					{
						onSpawnedCommands = new ProjectileHandlerValue[1];
						onSpawnedCommands[0] = ProjectileHandlerValue.Parse(raw_v);
					}
					else if(raw_v is ArrayList)
					{
						ArrayList commandList = (ArrayList)props[key];
						onSpawnedCommands = new ProjectileHandlerValue[commandList.Count];
						for(int i = 0; i < commandList.Count; i++)
						{
							onSpawnedCommands[i] = ProjectileHandlerValue.Parse(commandList[i]);
						}
					}
				}
				break;
			case "on.stayAlive":
				{
					object raw_v = props[key];
					if(raw_v is string)
					{
						onStayAliveCommands = new ProjectileHandlerValue[1];
						onStayAliveCommands[0] = ProjectileHandlerValue.Parse(raw_v);
					}
					else if(raw_v is ArrayList)
					{
						ArrayList commandList = (ArrayList)props[key];
						onStayAliveCommands = new ProjectileHandlerValue[commandList.Count];
						for(int i = 0; i < commandList.Count; i++)
						{
							onStayAliveCommands[i] = ProjectileHandlerValue.Parse(commandList[i]);
						}
					}
				}
				break;
			case "on.hit":
				{
					object raw_v = props[key];
					if(raw_v is string)
					{
						onHitCommands = new ProjectileHandlerValue[1];
						onHitCommands[0] = ProjectileHandlerValue.Parse(raw_v);
					}
					else if(raw_v is ArrayList)
					{
						ArrayList commandList = (ArrayList)props[key];
						onHitCommands = new ProjectileHandlerValue[commandList.Count];
						for(int i = 0; i < commandList.Count; i++)
						{
							onHitCommands[i] = ProjectileHandlerValue.Parse(commandList[i]);
						}
					}
				}
				break;
			case "on.hit.prob":
				{
					// Must be a boxed float; DoProjectileHandling reads 0 as unset.
					onHitProb = (float)props[key];
				}
				break;
			case "on.scaleAni.fin":
				{
					object raw_v = props[key];
					if(raw_v is string)
					{
						onScaleAniFinCommands = new ProjectileHandlerValue[1];
						onScaleAniFinCommands[0] = ProjectileHandlerValue.Parse(raw_v);
					}
					else if(raw_v is ArrayList)
					{
						ArrayList commandList = (ArrayList)props[key];
						onScaleAniFinCommands = new ProjectileHandlerValue[commandList.Count];
						for(int i = 0; i < commandList.Count; i++)
						{
							onScaleAniFinCommands[i] = ProjectileHandlerValue.Parse(commandList[i]);
						}
					}
				}
				break;
			case "on.dieing":
				{
					object raw_v = props[key];
					if(raw_v is string)
					{
						onDieingCommands = new ProjectileHandlerValue[1];
						onDieingCommands[0] = ProjectileHandlerValue.Parse(raw_v);
					}
					else if(raw_v is ArrayList)
					{
						ArrayList commandList = (ArrayList)props[key];
						onDieingCommands = new ProjectileHandlerValue[commandList.Count];
						for(int i = 0; i < commandList.Count; i++)
						{
							onDieingCommands[i] = ProjectileHandlerValue.Parse(commandList[i]);
						}
					}
				}
				break;
			case "on.destroy":
				{
					object raw_v = props[key];
					if(raw_v is string)
					{
						onDestroyCommands = new ProjectileHandlerValue[1];
						onDestroyCommands[0] = ProjectileHandlerValue.Parse(raw_v);
					}
					else if(raw_v is ArrayList)
					{
						ArrayList commandList = (ArrayList)props[key];
						onDestroyCommands = new ProjectileHandlerValue[commandList.Count];
						for(int i = 0; i < commandList.Count; i++)
						{
							onDestroyCommands[i] = ProjectileHandlerValue.Parse(commandList[i]);
						}
					}
				}
				break;
			case "on.stun":
				{
					object raw_v = props[key];
					if(raw_v is string)
					{
						onStunCommands = new ProjectileHandlerValue[1];
						onStunCommands[0] = ProjectileHandlerValue.Parse(raw_v);
					}
					else if(raw_v is ArrayList)
					{
						ArrayList commandList = (ArrayList)props[key];
						onStunCommands = new ProjectileHandlerValue[commandList.Count];
						for(int i = 0; i < commandList.Count; i++)
						{
							onStunCommands[i] = ProjectileHandlerValue.Parse(commandList[i]);
						}
					}
				}
				break;
			case "move.speed":
				{
					moveSpeed =  (float)props[key];
				}
				break;
			case "move.speed.prjc":
				{
					moveSpeedProjLifeTime =  (float)props[key];
				}
				break;
			case "on.hit.target":
				{
					onHitTarget =  (string)props[key];
				}
				break;
			}
		}
	}

	protected virtual void DoProjectileHandling(ProjectileHandlerValue[] values, SkillProjectile p, ProjectileHandlerValue.Type t)
	{
		// Events with no configured commands do nothing.
		if(values == null)
		{
			return;
		}

		// Commands run in array order, so a RUN_SKILLHANDLER listed after KILL_PROJECTILE still
		// runs after the kill.
		foreach(ProjectileHandlerValue c in values)
		{
			switch(c.command)
			{
			case ProjectileHandlerValue.Command.RUN_SKILLHANDLER:
				{
					if(OnRunSkillHandler != null)
					{
						// Zero means "not set", so commands always run. Otherwise a roll above the
						// chance, for example 0.7 against 0.5, skips only this handler call; the
						// remaining commands in this array, including KILL_PROJECTILE, still run.
						if(onHitProb != 0f) /* 0f is no value. 0f != 0% */
						{
							// Unity's float Random.Range includes both ends, so a chance of 1
							// never skips.
							float p_ = UnityEngine.Random.Range(0f, 1f);

							if(p_ > onHitProb)
							{
								//skip calling skill code-handler
								continue;
							}
						}

						// A fresh table for each command, carrying its label, the event type and
						// the projectile's hit, ground, death and spawn positions.
						Hashtable param = new Hashtable();
						param[kPARAM_HANDLER_LABEL] = c.val;
						param[kPARAM_HANDLER_TYPE] = t;

						param[kPARAM_PRJ_HIT_POS] = p.GetLastHitData(SkillProjectile.HitType.BATTLE_UNIT);
						param[kPARAM_PRJ_HIT_GROUND_POS] = p.GetLastHitData(SkillProjectile.HitType.GROUND);
						param[kPARAM_PRJ_DEAD_POS] = p.GetDeadPos(SkillProjectile.HitType.UNKNOWN);
						param[kPARAM_PRJ_SPAWN_POS] = p.GetSpawnedPos(SkillProjectile.HitType.UNKNOWN);

						OnRunSkillHandler(this, param);
					}
				}
				break;
			case ProjectileHandlerValue.Command.KILL_PROJECTILE:
				{
					KillProjectile(p);
				}
				break;
			}
		}
	}

	/// <summary>
	/// Subclass-specific removal of the projectile for the KILL_PROJECTILE command.
	/// </summary>
	protected abstract void KillProjectile(SkillProjectile p);

	public abstract BattleEffect[] GetTargetHitEffects();

	// IVFXSpawner
	protected List<VFXDefinition> vfxDefinitions = new List<VFXDefinition>();
	protected List<VFXObject> vfxs = new List<VFXObject>();
	/// <summary>
	/// Per-definition counters whose entries exist only after Run has set them, so the accessors
	/// below throw KeyNotFoundException for a definition that has not been through Run.
	/// </summary>
	private Dictionary<VFXDefinition, int> vfxSpawnedCount = new Dictionary<VFXDefinition, int>();
	private Dictionary<VFXDefinition, float> vfxElapsedSec = new Dictionary<VFXDefinition, float>();
	public List<VFXObject> VfxList
	{
		get {
			return vfxs;
		}
	}
	protected float _VFXSpawnDirectionValue = 1f;

	public Vector2 GetVFXSpawnerPosition(VFXObject vfx)
	{
		// Falls back to the origin when no snapshot is bound; the transform getters below have no
		// such guard.
		if(UnitSnapshot == null)
		{
			return Vector2.zero;
		}

		return UnitSnapshot.Position;
	}
	public Transform GetVFXSpawnerTransform(VFXObject vfx)
	{
		return UnitSnapshot.Transform;
	}
	public Transform GetVFXSpawnerNodeTransform(string node)
	{
		return UnitSnapshot.GetNode(node);
	}
	public void HandleVFXDead(VFXObject vfx)
	{
		// Calls after Dispose are ignored because the list is null.
		if(vfxs != null)
		{
			vfxs.Remove(vfx);
		}
	}
	public VFXDefinition[] GetVFXDefinitions()
	{
		// Returns a new array; on failure it logs the skill name, handler index, strength type and
		// list state, then rethrows.
		try
		{
			return vfxDefinitions.ToArray();
		}
		catch(System.Exception x)
		{
			Debug.LogWarning("\tError : " + skillName + " / " + handlerIndex + " " + handlerStype);

			if(vfxDefinitions == null)
			{
				Debug.LogWarning("\tvfxDefinitions: null");
			}
			else 
			{
				Debug.LogWarning("\tvfxDefinitions: " + vfxDefinitions.Count);	
			}
			Debug.LogError(x);

			throw x;
		}
	}
	public void HandleVFXSpawn(VFXObject vfx)
	{
		vfxs.Add(vfx);
	}

	public void IncreaseVFXSpawnCount(VFXDefinition d)
	{
		// Reads and then writes the entry, so Run must already have keyed the definition.
		vfxSpawnedCount[d]++;
	}
	public int GetVFXSpawnCount(VFXDefinition d)
	{
		return vfxSpawnedCount[d];
	}
	public float GetVFXSpawnerElapsedSec(VFXDefinition d)
	{
		return vfxElapsedSec[d];
	}
	public void SetVFXSpawnerElapsedSec(VFXDefinition d, float dt_sec)
	{
		// Adds the step to the stored time instead of replacing it: 0.2 s stored plus a 0.05 s
		// step leaves 0.25 s.
		vfxElapsedSec[d] += dt_sec;
	}

	public float GetVFXSpawnDirectionValue()
	{
		return _VFXSpawnDirectionValue;
	}
	public bool GetVFXSpawnUseBodyScaling()
	{
		return (Definition.ScalingVfx == BodyScalingType.TRUE);
	}
	public Vector2 GetVFXSpawnBodyScalingValue()
	{
		return VFXScalingValue;
	}

	public float GetMotionSpeed()
	{
		// Returns 1 for OnHit-type runs or when there is no unit; otherwise returns the unit's
		// current MotionSpeed, which scales both elapsed time and sound playback.
		if(IsUpdatableMotionSpeed() == false)
		{
			return 1f;
		}

		if(UnitSnapshot == null || UnitSnapshot.Unit == null)
		{
			return 1f;
		}

		return UnitSnapshot.Unit.MotionSpeed;
	}

	public bool IsUpdatableMotionSpeed()
	{
		// Before any Run with parameters, handlerType is not consulted and the speed always
		// updates.
		if(runParam != null)
		{
			//callHandler by target-given-event will not update motion speed.
			//callHandler by target-given-event will have handler_type OnHit ..
			if(handlerType == ProjectileHandlerValue.Type.OnHit)
			{
				return false;
			}
		}

		return true;
	}
	public virtual void UpdateMotionSpeed()
	{
		// Re-reads the snapshot, and the setter then refreshes the spawn direction as well.
		UnitSnapshot = UnitSnapshot.TryGetCurrentSnapshot();
	}

	public UnitActionManager GetActionManager()
	{
		return csrunner.User;
	}
}
