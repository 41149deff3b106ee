/*
 * Runs one battle projectile: a collider prefab, taken from the pool or instantiated, is placed
 * under a new root GameObject, which is moved each tick, spawns VFX and sounds, records hit data
 * and is disposed once it reaches DEAD. New picks a subclass by lowercased name. Cache or
 * GetPoolingPrefabs preload assets, Setup copies state from a SkillCodeHandler and builds the
 * objects, and Run starts the lifetime and registers the projectile in the static live list.
 * AdvanceSkillProjectiles then calls AdvanceTime on each registered projectile and disposes and
 * removes those that reach DEAD. Run reads the definition and props that Setup parsed, so Setup
 * must come first.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using Hashtable = System.Collections.Hashtable;

public class SkillProjectile : IScaleAniApplier, IVFXSpawner
{
	/// <summary>
	/// Static parent shared by every projectile whose definition has no USER, BODY or WEAPON attach
	/// target.
	/// </summary>
	public static Transform tmProjectileGroup;
	protected GameObject goProjectile;

	/// <summary>
	/// Filled by Run through AddLive, stepped and pruned by AdvanceSkillProjectiles, and emptied by
	/// ClearAll after it disposes each entry.
	/// </summary>
	protected static List<SkillProjectile> liveProjectiles 		= new List<SkillProjectile>();

	BattleUnitStateSnapshot unitSnapshot;

	public BattleUnitStateSnapshot UnitSnapshot {
		get { return unitSnapshot; }
		protected set { unitSnapshot = value; }
	}

	float skillActionRange;

	public float SkillActionRange
	{
		get { return skillActionRange; }
		protected set { skillActionRange = value; }
	}

	SkillProjectileDefinition definition;

	public SkillProjectileDefinition Definition {
		get { 
			return definition; 
		}
		// Setup assigns UnitSnapshot before this property, so the weapon options of the current
		// unit are applied; Cache and GetPoolingPrefabs write the field directly and apply none.
		protected set 
		{ 
			definition = value;

			if (UnitSnapshot != null && UnitSnapshot.Unit != null && UnitSnapshot.Unit.unitDefinition != null)
			{
				if (!string.IsNullOrEmpty (UnitSnapshot.Unit.unitDefinition.weaponExclusiveKey)) {
					UpdateWeaponExclusive (UnitSnapshot.Unit.unitDefinition.weaponExclusiveKey);
				}
			}
		}
	}

	/// <summary>
	/// Keys are lowercase and the table is filled on the first call to New.
	/// </summary>
	private static Dictionary<string, Type> factoryTable = new Dictionary<string, Type>();
	
	List<VFXObject> vfxs = new List<VFXObject>();

	/// <summary>
	/// When non-empty, a hit on a live unit counts only if one of that unit's TIMER buffs has a
	/// uniqueID containing this text.
	/// </summary>
	public string onHitTarget = string.Empty;

	SkillProjectileCollider pcollider;
	public SkillProjectileCollider ProjectileCollider {
		get { return pcollider; }
	}
	
	protected float lifetimeSec;

	List<VFXDefinition> vfxDefinitions = new List<VFXDefinition>();

	public float moveSpeed;

	public SkillProjectileZ zPositionType;

	BodyScalingType scalingType;
	protected BodyScalingType ScalingType {
		get { return scalingType; }
		set { scalingType = value; }
	}
	/// <summary>
	/// Setup uses this for the root's x and y scale; any scaling type other than TRUE yields (1,1).
	/// </summary>
	public Vector2 ScalingValue {
		get {
			if (ScalingType == BodyScalingType.TRUE) {
				return UnitSnapshot.BodyScale;
			}
			
			return Vector2.one;
		}
	}
	
	protected ScaleAniValue scaleAni;
	
	AudioDefinition[] sfxDefinitions;

	public IFF TargetIFF { get; set; }

	public SkillTargetingMethod TargetingMethod { get; set; }	
	public SkillPosType PosType;
	
	/// <summary>
	/// Preloads only: it parses props, takes one collider from the pool or instantiates it,
	/// disposes it at once, and caches each VFX definition. It then drops all OnDestory
	/// subscribers.
	/// </summary>
	public virtual void Cache(SkillProjectileDefinition def)
	{
		definition = def;
		ParseProps(def.props);
		SkillProjectileCollider spc = LoadPrefab(def);
		spc.Dispose();
		spc = null;

		if(vfxDefinitions != null){
			foreach(VFXDefinition d in vfxDefinitions){
				d.Cache();
			}
		}

		OnDestory = null;
	}
	/// <summary>
	/// Registers a pool entry whose creator instantiates the collider prefab. VFX, sounds, hit VFX,
	/// hit sound and fire sound each then register their own assets.
	/// </summary>
	public virtual void GetPoolingPrefabs(SkillProjectileDefinition def, List<ResourceManager.PoolItemParam> prefab_params)
	{
		definition = def;
		ParseProps(def.props);

		prefab_params.Add(
			new ResourceManager.PoolItemParam()
			{
			 	resourcePath = Definition.ProjectileColliderPrefabPath
				, creator = () => {
					// The closure captures def, so the path comes from the definition passed here
					// even if the field changes later.
					string rsrc = def.ProjectileColliderPrefabPath;

					GameObject go = UnityEngine.Object.Instantiate(ResourceManager.GetPrefabByPath(rsrc)) as GameObject;
					return go;
				}
			}
		);

		if(vfxDefinitions != null){
			foreach(VFXDefinition d in vfxDefinitions){
				d.GetPoolingPrefabs(prefab_params);
			}
		}

		if(sfxDefinitions != null){
			foreach(AudioDefinition d in sfxDefinitions){
				d.GetPoolingPrefabs();
			}
		}

		if (Definition.hitVfxDefinition != null) {
			Definition.hitVfxDefinition.GetPoolingPrefabs(prefab_params);
		}
		if (Definition.hitSfxDefinition != null) {
			Definition.hitSfxDefinition.GetPoolingPrefabs();
		}
		if (Definition.fireSfxDefinition != null) {
			Definition.fireSfxDefinition.GetPoolingPrefabs();
		}
		
		OnDestory = null;
	}

	/// <summary>
	/// Changes this projectile's definition in place. Setup is given a new definition from
	/// SkillProjectileDefinition.Get for every shot, so tickInterval is added once per projectile.
	/// Enum.Parse throws if changeString is not a member name.
	/// </summary>
	void UpdateWeaponExclusive(string key)
	{
		var weaponActiveOption = LocalDatabase.Shared.GetDefinition<WeaponOptionDefinition> (key);

		if (weaponActiveOption == null)
			return;

		if (weaponActiveOption.projHooker.Count == 0)
			return;

		foreach (var option in weaponActiveOption.projHooker) {															
			// Every matching option applies in list order. A later enum option overrides an
			// earlier one, while TICKINTERVAL values add up: options of 0.1 and 0.2 on an interval
			// of 1.0 give 1.3.
			if(Definition.keyName != option.targetId) continue;
			switch(option.targetObject)
			{
				case WeaponContertDefinition.TargetObject.PROJTARGET:
					Definition.targetingMethod = (CollisionTargetingMethod)Enum.Parse(typeof(CollisionTargetingMethod), option.changeString);
					break;
				case WeaponContertDefinition.TargetObject.TIMING:
					Definition.timingMethod = (CollisionTimingMethod)Enum.Parse(typeof(CollisionTimingMethod), option.changeString);
					break;
				case WeaponContertDefinition.TargetObject.TICKINTERVAL:
					Definition.tickInterval+= option.changeValue;
					break;				
			}			
		}		
	}

	/// <summary>
	/// Copies handler state first, because the Definition setter and the attach code read
	/// UnitSnapshot. If the collider fails to load, the method returns after logging, and the root
	/// GameObject stays in place without a collider.
	/// </summary>
	public virtual void Setup(SkillCodeHandler code_handler, SkillProjectileDefinition definition)
	{
		UnitSnapshot = code_handler.UnitSnapshot.TryGetCurrentSnapshot();
		SkillActionRange = code_handler.SkillActionRange;
		TargetIFF = code_handler.TargetIFF;
		TargetingMethod = code_handler.TargetMethod;
		PosType = code_handler.firePosType;
		moveSpeed = code_handler.moveSpeedProjLifeTime;
		onHitTarget = code_handler.onHitTarget;
		this.Definition = definition;
		ParseProps(definition.props);
		
		_moveDistance = 0f;

		// Only USE_PARENT_SETTING takes its scaling from the handler: a
		// SkillCodeHandler_defaultProjectileFire gives its own ScalingProjectile, and any other
		// handler gives its definition's ScalingHandler.
		if(this.Definition.scalingProjectile == BodyScalingType.USE_PARENT_SETTING)
		{
			if (code_handler is SkillCodeHandler_defaultProjectileFire) {
				ScalingType = (code_handler as SkillCodeHandler_defaultProjectileFire).ScalingProjectile;
			} else {
				ScalingType = code_handler.Definition.ScalingHandler;
			}
		}

		goProjectile = new GameObject("projectile");

		if(definition.attach == AttachTarget.USER){
			goProjectile.transform.parent = BattleWorldManager.Shared.GetUnit(unitSnapshot.UniqueID).transform;
			// Both offsets are multiplied by the side direction value, so with a value of -1,
			// attachX 20 and attachY 5 become local (-20, -5).
			goProjectile.transform.localPosition = new Vector3(
				definition.attachX * UnitSnapshot.ArmySideDirectionValue, 
				definition.attachY * UnitSnapshot.ArmySideDirectionValue);
		}else if(definition.attach == AttachTarget.BODY){
			// BODY parents to the character node named "body", and WEAPON parents to
			// "weapon_L_temp". Both use the same mirrored offsets.
			goProjectile.transform.parent = BattleWorldManager.Shared.GetUnit(unitSnapshot.UniqueID).FBXCharacter.GetNode("body");
			goProjectile.transform.localPosition = new Vector3(
				definition.attachX * UnitSnapshot.ArmySideDirectionValue, 
				definition.attachY * UnitSnapshot.ArmySideDirectionValue);
		}else if(definition.attach == AttachTarget.WEAPON) {
			goProjectile.transform.parent = BattleWorldManager.Shared.GetUnit(unitSnapshot.UniqueID).FBXCharacter.GetNode("weapon_L_temp");

			goProjectile.transform.localPosition = new Vector3(
				definition.attachX * UnitSnapshot.ArmySideDirectionValue, 
				definition.attachY * UnitSnapshot.ArmySideDirectionValue);
		}else{
			// LAYER and any other attach value land here. Run places only LAYER projectiles at the
			// position it is given.
			goProjectile.transform.parent = tmProjectileGroup;
		}

		// The root has no children yet, so this sets only its own layer, before the collider is
		// parented.
		goProjectile.SetLayerRecursively("PROJECTILE");

		// With no collider name the projectile still moves and spawns VFX, but it never hits
		// anything.
		if(definition.colliderName != null)
		{
			pcollider = LoadPrefab(definition);

			if (pcollider == null) { Debug.LogError("[ERROR! PRJC is NULL" + definition.ProjectileColliderPrefabPath); return;}

			pcollider.transform.parent = goProjectile.transform;
			pcollider.transform.Reset();
			pcollider.OnHitUnit += HandleOnColliderHit;
			pcollider.OnHitGround += HandleOnCollideGroundCollision;
			pcollider.CollisionEffects = code_handler.GetTargetHitEffects();
			pcollider.Setup(this);			
			// The z scale starts at 1. The side checks below then set it to 1 with no rotation on
			// the left side, or to -1 with a 180° turn about y on the right, so a body scale of
			// (1.2,1.2) on the right side gives (1.2,1.2,-1).
			goProjectile.transform.localScale = Vector3.one.MulEach(ScalingValue.ToXYN(1f));
			if (UnitSnapshot.ArmySide == BattleArmySide.LEFT_SIDE)
			{
				goProjectile.transform.localRotation = Quaternion.Euler(0,0,0);
				goProjectile.transform.localScale = new Vector3 (goProjectile.transform.localScale.x,goProjectile.transform.localScale.y,1);
			}
			
			if (UnitSnapshot.ArmySide == BattleArmySide.RIGHT_SIDE)
			{
				goProjectile.transform.localRotation = Quaternion.Euler(0,180,0);
				goProjectile.transform.localScale = new Vector3 (goProjectile.transform.localScale.x,goProjectile.transform.localScale.y,-1);
			}
			// When this is false, GetMotionSpeed returns 1 and the collider is never handed to the
			// unit's action manager.
			isUpdatableSpeed = code_handler.IsUpdatableMotionSpeed();
			
			if(isUpdatableSpeed) {
				pcollider.SetCollierSpeed(GetMotionSpeed());
				pcollider.actionManager = GetActionManager();
				if(pcollider.actionManager!=null) pcollider.actionManager.AddProjectile(pcollider);
			}
		}
	}

	/// <summary>
	/// Tries the pool before instantiating a new copy. The result is null if the prefab lacks a
	/// SkillProjectileCollider, which Setup checks.
	/// </summary>
	protected static SkillProjectileCollider LoadPrefab(SkillProjectileDefinition def)
	{
		string rsrc = def.ProjectileColliderPrefabPath;

		GameObject go = ResourceManager.Shared.GrabPoolObject(rsrc);

		if (go == null) {
		 	go = UnityEngine.Object.Instantiate(ResourceManager.GetPrefabByPath(rsrc)) as GameObject;
		}

		SkillProjectileCollider spc = go.GetComponent<SkillProjectileCollider>();
		return spc;
	}
	
	public event SkillProjectileDelegate OnSpawned;
	public event SkillProjectileDelegate OnStayAlive;
	public event SkillProjectileHitDelegate OnHit;
	public event SkillProjectileDelegate OnScaleAniFin;
	public event SkillProjectileDelegate OnDieing;
	public event SkillProjectileDelegate OnDestory;
	public event SkillProjectileDelegate OnStun;
	public event PassiveSkillHandleDelegate OnAddState;

	bool isDisposed;
	
	public bool IsDisposed {
		get { return isDisposed; }
	}

	/// <summary>
	/// Raises OnDestory first, so listeners still see a live projectile. It then clears the VFX
	/// bookkeeping, flags VFX attached to this projectile for forced destroy, disposes the
	/// collider, drops the handlers and destroys the root. It must run only once, because
	/// afterwards the lists and dictionaries are null.
	/// </summary>
	public virtual void Dispose()
	{
		if (OnDestory != null) 
			OnDestory(this);
		vfxElapsedSec.Clear();
		vfxElapsedSec = null;
		
		vfxSpawnedCount.Clear();
		vfxSpawnedCount = null;
		
		vfxDefinitions.Clear();
		vfxDefinitions = null;
		
		foreach(VFXObject vfx in vfxs){
			if(vfx == null){
				continue;
			}

			// VFX that are not attached, or that are forced to stay unattached, are left to finish
			// on their own.
			if(vfx.Definition.attach == true)
			{
				if(vfx.IsForceNoAttach == false)
				{
					vfx.shouldForceDestory = true;
				}
			}
		}
		
		vfxs.Clear();
		vfxs = null;
		
		sfxDefinitions = null;
		
		UnitSnapshot = null;

		DisposeCollider();

        OnHit               = null;
        OnSpawned           = null;
        OnStayAlive         = null;
        OnScaleAniFin       = null;
        OnDieing            = null;
        OnDestory           = null;
        OnStun              = null;

		definition = null;
		
		isDisposed = true;

		GameObject.DestroyImmediate(goProjectile);
		goProjectile = null;
	}

    protected void DisposeCollider()
    {
		if (ProjectileCollider != null)
        {
            ProjectileCollider.Dispose();
            pcollider = null;
        }
    }
    public enum LiveState
    {
		ALIVE, DIEING, DEAD
	}
	protected LiveState currentLiveState;

	/// <summary>
	/// OnDieing fires only on a change into DIEING. Setting the current value again does nothing.
	/// </summary>
	public LiveState CurrentLiveState {
		get { return currentLiveState; }
		set {	
			var old = currentLiveState;
			
			currentLiveState = value;
			
			if (old != CurrentLiveState) {
				switch (CurrentLiveState) {
				case LiveState.ALIVE:
					break;
				
				case LiveState.DIEING:
					if (OnDieing != null) OnDieing(this);
					break;
					
				case LiveState.DEAD:
					break;
				}
			}
		}		
	}

	/// <summary>
	/// Set by lifetime expiry, by a scale animation marked autodead and by a ground hit.
	/// AdvanceTime turns it into DIEING.
	/// </summary>
	public bool shouldForceDead;
	
	public bool ShouldDead {
		get { return shouldForceDead; }
	}

	float elapsedSec;
	
	public float ElapsedSec {
		get { return elapsedSec; }
	}

	protected void AdvanceElapsedTime(float dt_sec) {
		elapsedSec += dt_sec;
	}
	
	/// <summary>
	/// dt is scaled by motion speed before anything else, so elapsed time, movement, the collider
	/// and VFX spawning all see scaled time: at speed 0.5, a 0.02 s tick advances 0.01 s. A
	/// projectile reaches DIEING on the tick ShouldDead is seen and DEAD on the next tick, so it
	/// moves and collides once more before disposal.
	/// </summary>
	public virtual void AdvanceTime(float dt_sec) {
		dt_sec *= GetMotionSpeed();

		AdvanceElapsedTime(dt_sec);

		AdvanceMove(dt_sec);
		AdvanceCollider(dt_sec);
		VFXObject.AdvanceVFXSpawn(this, dt_sec);
		
		switch (CurrentLiveState) {
		case LiveState.ALIVE:
			// Once the lifetime has passed, the scale animation and OnStayAlive stop.
			// shouldForceDead is set in the same call, so the check below moves the projectile to
			// DIEING right away.
			if (!CheckLifetimeOver()) {
				AdvanceScaleAni(dt_sec);
				if (OnStayAlive != null) 
					OnStayAlive(this);
			}
			
			if (ShouldDead) {
				CurrentLiveState = LiveState.DIEING;
			}
			break;
			
		case LiveState.DIEING:
			CurrentLiveState = LiveState.DEAD;
			break;
		}
	}
	/// <summary>
	/// The comparison is strict, so elapsed time equal to the lifetime still counts as alive; a
	/// lifetime of 0 ends on the first tick with positive dt.
	/// </summary>
	protected bool CheckLifetimeOver(){
		if(ElapsedSec > lifetimeSec){
			shouldForceDead = true;
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Waits until delaySec has elapsed. When the animation finishes, it may mark the projectile
	/// dead, fires OnScaleAniFin and drops scaleAni, so the finish is handled once.
	/// </summary>
	protected void AdvanceScaleAni(float dt_sec) {
		if(scaleAni != null)
		{
			if(scaleAni.delaySec <= ElapsedSec){
				scaleAni.AdvanceTime(dt_sec);
				
				if(scaleAni.ip.IsFinished) {
					if(scaleAni.isAutodead) {
						shouldForceDead = true;
					}
					
					DispatchScaleAniFin();
					scaleAni = null;
				}
			}
		}
	}

	protected void DispatchScaleAniFin() {
        if(OnScaleAniFin != null) OnScaleAniFin(this);
	}

	public virtual void Run(float lifetime, Vector2 pos) 
	{
		if (lifetime < 0f)
		{
			// A negative lifetime becomes 9999 seconds.
			lifetime = 9999f;
		}

		this.lifetimeSec = lifetime;

		if(definition.attach == AttachTarget.LAYER){
			this.Position = pos;
		}

		this.Position += Vector2.zero;

		// Comes from the "z" prop. FRONT and BACK set a fixed local z, and any other value keeps
		// the current z.
		switch(zPositionType)
		{
			case SkillProjectileZ.FRONT:
				ZPosition = -200f;
				break;
			case SkillProjectileZ.BACK:
				ZPosition = 450f;
				break;
			default:
				break;
		}

		// These entries must exist before VFXObject.AdvanceVFXSpawn runs, because the spawn-count
		// and elapsed accessors index the dictionaries directly and throw on a missing key. A
		// definition listed twice in "vfx" starts again from zero.
		foreach(VFXDefinition d in vfxDefinitions) {
			vfxElapsedSec[d] = 0f;
			vfxSpawnedCount[d] = 0;
		}
		
		if(sfxDefinitions != null)
			{
			foreach(AudioDefinition d in sfxDefinitions){
				// Each sound plays at the current motion speed and is registered with the unit's
				// action manager when the unit is not dead.
				AudioContext ac = AudioManager.Shared.Play(d, false, GetMotionSpeed());

				if(GetActionManager()!=null) GetActionManager().AddSFX(ac);
			}
		}
		
		if(scaleAni != null){
			scaleAni.SetupAnimation(this);
		}

		// OnSpawned runs before the projectile joins the live list.
		if(OnSpawned != null) OnSpawned.Invoke(this);
	
		AddLive(this);
	}

	public void OnStunHandler()
	{
		if(OnStun != null) OnStun.Invoke(this);
	}
	/// <summary>
	/// Only string keys "vfx", "sfx", "scale" and "z" are read, and the rest are ignored. "vfx"
	/// accepts a table, a name, or a list of either, and appends to the existing list. "sfx" and
	/// "scale" replace their previous values. Enum.Parse throws on an unknown "z" name.
	/// </summary>
	protected virtual void ParseProps(Hashtable props)
	{
		foreach (object o in props.Keys) {
			string k = o as string;
			
			switch (k) {
                case "vfx":
					object x = props[k];
					
					if (x is Hashtable)
					{
						this.vfxDefinitions.Add(VFXDefinition.Parse(x as Hashtable));
					}
					else if (x is ArrayList)
					{
						ArrayList xx = x as ArrayList;
						
						foreach (object cx in xx)
						{
							if (cx is Hashtable)
							{
								this.vfxDefinitions.Add(VFXDefinition.Parse(cx as Hashtable));
							}
							else if (cx is string)
							{
								this.vfxDefinitions.Add(LocalDatabase.Shared.GetDefinition<VFXDefinition>(cx as string));
							}
						}
					}
					else if (x is string)
					{
						this.vfxDefinitions.Add(LocalDatabase.Shared.GetDefinition<VFXDefinition>(x as string));
					}
					
					break;
					
				case "sfx":
					sfxDefinitions = AudioDefinition.ParseInline(props[k]);
					break;
					
				case "scale":
					this.scaleAni = ScaleAniValue.Parse(props[k] as Hashtable);
					break;
                case "z":
					this.zPositionType = (SkillProjectileZ)Enum.Parse(typeof(SkillProjectileZ), props[k] as string);
					break;
			}
		}
	}

	/// <summary>
	/// SELF returns the firing unit directly. FOE searches the opposite side and FRIEND the own
	/// side, while any other IFF passes UNKNOWN. Candidates are the units within SkillActionRange
	/// of the snapshot's PosX and BodyWidth.
	/// </summary>
	public BattleUnit GetSkillTaret() {
		BattleArmySide enemy_side = BattleArmySide.UNKNOWN;
		
		switch (TargetIFF) {
		case IFF.FOE:
			enemy_side = UnitSnapshot.OppositeArmySide;
			break;
			
		case IFF.FRIEND:
			enemy_side = UnitSnapshot.ArmySide;
			break;
			
		case IFF.SELF:
			return BattleWorldManager.Shared.GetUnit(unitSnapshot.UniqueID);
			
		default:
			break;
		}
		
		BattleUnit selectedTarget = BattleWorldManager.Shared.GetTargetUnit(enemy_side, 
																            this.TargetingMethod, 
															    BattleWorldManager.Shared.GetActionRangedUnits(UnitSnapshot.PosX, 
																										       UnitSnapshot.BodyWidth, 
																										       SkillActionRange),
																string.Empty);

        		return selectedTarget;
	}
	
	/// <summary>
	/// Direction and power are stored together here. With (1,0), setting VelocityPower to 300 gives
	/// (300,0), and then setting MoveDirection to (0,2) gives (0,300). A zero velocity stays zero
	/// under VelocityPower, because its normalized value is zero.
	/// </summary>
	protected Vector2 velocity 	= new Vector2(1f, 0f);
	
	public Vector2 MoveDirection {
		get { return velocity.normalized; }
		set {
			velocity = value.normalized * velocity.magnitude;
		}
	}
	
	public float VelocityPower {
		get { return velocity.magnitude; }
		set {
			velocity = velocity.normalized * value ;
		}
	}

	/// <summary>
	/// Works on local x and y and keeps local z. Without a root it reads zero and ignores writes.
	/// ZPosition has no such guard.
	/// </summary>
	public Vector2 Position {
		get {
			if(goProjectile == null)
				return Vector2.zero;
				
			return goProjectile.LocalXY();
		}
		set {
			if(goProjectile == null)
				return;
				
			goProjectile.transform.localPosition = value.ToXYN(goProjectile.LocalZ());
		}
	}
	
	public float ZPosition {
		get {
			return goProjectile.LocalZ();
		}
		set {
			goProjectile.transform.localPosition = Position.ToXYN(value);
		}
	}

	float _moveDistance;
	
	public float MoveDistance {
		get { return _moveDistance; }
	}
			
	/// <summary>
	/// Adds velocity times dt to the position and the travelled length to _moveDistance. At
	/// velocity (300,0), a 0.1 s tick moves 30 units.
	/// </summary>
	public virtual void AdvanceMove(float dt_sec) {
		Vector2 moveDistance = velocity * dt_sec;
		_moveDistance += moveDistance.magnitude;
		Position += moveDistance;
	}
	
	public List<HitData> HitDatas {
		get { return hitDatas; }
	}
	
	protected List<HitData> hitDatas = new List<HitData>();
	
	public Vector2 spawnedPos = Vector2.zero;
	
	/// <summary>
	/// Returns spawnedPos, which stays at zero unless something outside this class assigns it.
	/// </summary>
	public HitData GetSpawnedPos(HitType type)
	{
		return new HitData(){ hitType = type, position = spawnedPos };
	}
	
	/// <summary>
	/// Searches from the newest hit and returns a default HitData (UNKNOWN at zero) when no hit of
	/// that type exists.
	/// </summary>
	public HitData GetLastHitData(HitType type) {
		for (int i = hitDatas.Count - 1; i >= 0; i--)
		{
			var hitData = hitDatas[i];
			
			if (hitData.hitType == type)
				return hitData;
		}
		
		return new HitData();
	}
	
	public HitData GetDeadPos(HitType type) {
		return new HitData() { 
			hitType = type,
			position = this.Position
		};
	}

	public enum HitType
	{
		UNKNOWN,
		BATTLE_UNIT,
		GROUND
	}
	
	public struct HitData
	{
		public HitType hitType;
		public Vector2 position;
	}
	
	/// <summary>
	/// The hit VFX is placed at the projectile's position, not the unit's, and the hit sound plays
	/// at speed 1.
	/// </summary>
	protected virtual void HandleHitVFX(SkillProjectileCollider c, BattleUnit u) {		
        if(this.Definition.hitVfxDefinition != null) {
			VFXObject.NewGlobalPositionVFX(this.Definition.hitVfxDefinition,
				                          UnitSnapshot.ArmySideDirectionValue,
					                      this.Position,
					                      null);
        }
        if (this.Definition.hitSfxDefinition != null) {
			AudioManager.Shared.Play(this.Definition.hitSfxDefinition, false, 1f);
        }
    }
	
	/// <summary>
	/// OnAddState receives a null unit when this is called from a ground hit.
	/// </summary>
	protected void DispatchOnHit(SkillProjectileCollider c, BattleUnit u) {
		if (OnHit != null)
			OnHit(c, u);

		if (OnAddState != null)
			OnAddState(u, 1);
	}

	/// <summary>
	/// A hit with a null unit, a dead unit or an empty onHitTarget always emits. Otherwise a TIMER
	/// buff whose uniqueID contains onHitTarget is required, so a filter "abc" matches the ID
	/// "xabcx".
	/// </summary>
	protected virtual void HandleOnColliderHit(SkillProjectileCollider c, BattleUnit u) {
		bool emit = false;
		
		//check OnHit Target
		if (u != null && u.IsAlive && !string.IsNullOrEmpty(onHitTarget)){
			var buffList = u.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.TIMER);
			if (buffList.Count > 0){
				foreach(var data in buffList){
					if(data.uniqueID.Contains(onHitTarget)){
						emit = true;
					}
				}
			}
		}
		else{
			emit = true;
		}

		if (emit) {
			HandleHitVFX(c, u);
			
			// Both cases are recorded as BATTLE_UNIT. With no unit the position is the
			// projectile's own, and with a unit it is the unit's front x at the projectile's y.
			if (u == null) {
				var hitData = new HitData() {
					hitType = HitType.BATTLE_UNIT,
					position = this.Position
				};
				
				hitDatas.Add(hitData);			
			}
			else {
				var hitData = new HitData() {
					hitType = HitType.BATTLE_UNIT,
					position = new Vector2(u.FrontPosX, Position.y)
				};
				
				hitDatas.Add(hitData);
			}
			DispatchOnHit(c, u);
		}

	}

	/// <summary>
	/// Records a GROUND hit at the projectile's x and a fixed y, finishes the collider, marks the
	/// projectile dead and dispatches the hit with no unit.
	/// </summary>
	protected virtual void HandleOnCollideGroundCollision(SkillProjectileCollider c) {
		var _pos = new Vector2(Position.x, -152f);

		var hitData = new HitData() { 
			hitType = HitType.GROUND,
			position = _pos
		};
		
		hitDatas.Add(hitData);

		c.isForceFinished = true;
		
		shouldForceDead = true;
		DispatchOnHit(ProjectileCollider, null);
	}

	public virtual void AdvanceCollider(float dt_sec) {
		
		if (ProjectileCollider != null) {
			ProjectileCollider.AdvanceTime(dt_sec);
		}
	}
	private static void InitFactory()
    {
		factoryTable["flyObject".ToLower()] = typeof(SkillProjectile_flyObject);
		factoryTable["arrow"]				= typeof(SkillProjectile_arrow);
	}

	/// <summary>
	/// Lookup ignores case, so "Arrow" and "flyObject" both resolve. An unknown name throws.
	/// </summary>
	public static SkillProjectile New(string projectile_ai_name)
	{
		if(factoryTable.Count == 0)
        {
			InitFactory();
		}
		
		projectile_ai_name = projectile_ai_name.ToLower();
		
		if(factoryTable.ContainsKey(projectile_ai_name))
        {
			return (SkillProjectile)Activator.CreateInstance(factoryTable[projectile_ai_name]);
		}
		
		throw new Exception("CAN'T FIND SkillProjcetile AI");
	}

	// IVFXSpawner implements
	public Vector2 GetVFXSpawnerPosition(VFXObject vfx) {
		return Position;
	}

	public Transform GetVFXSpawnerTransform(VFXObject vfx) {
		return this.goProjectile.transform;
	}

	/// <summary>
	/// GetComponentsInChildren includes the root itself and active descendants only. The first
	/// match by name wins, and null means there was none.
	/// </summary>
	public Transform GetVFXSpawnerNodeTransform(string node) {
		var _found = goProjectile.GetComponentsInChildren<Transform>();
		
		foreach (Transform t in _found) {
			if (t.name == node) return t;
		}

		return null;
	}

	/// <summary>
	/// After Dispose the list is null, so late VFX death reports are ignored.
	/// </summary>
	public void HandleVFXDead(VFXObject vfx) {
		if (IsDisposed) {
			return;
		}
		
		vfxs.Remove(vfx);
	}

	public VFXDefinition[] GetVFXDefinitions() {
		return vfxDefinitions.ToArray();
	}

	public void HandleVFXSpawn(VFXObject vfx) {
		vfxs.Add(vfx);
	}

	Dictionary<VFXDefinition, int> vfxSpawnedCount = new Dictionary<VFXDefinition, int>();
	Dictionary<VFXDefinition, float> vfxElapsedSec = new Dictionary<VFXDefinition, float>();
	
	public void IncreaseVFXSpawnCount(VFXDefinition d) {
		vfxSpawnedCount[d]++;
	}

	public int GetVFXSpawnCount(VFXDefinition d) {
		return vfxSpawnedCount[d];
	}
	
	public float GetVFXSpawnerElapsedSec(VFXDefinition d) {
		return vfxElapsedSec[d];
	}

	public void SetVFXSpawnerElapsedSec(VFXDefinition d, float dt_sec) {
		vfxElapsedSec[d] = dt_sec;
	}
	
	public float GetVFXSpawnDirectionValue() {
		return UnitSnapshot.ArmySideDirectionValue;
	}
	
	public bool GetVFXSpawnBodyScaling() {
		return ScalingType == BodyScalingType.TRUE;
	}
	public bool GetVFXSpawnUseBodyScaling() {
		return ScalingType == BodyScalingType.TRUE;
	}

	public Vector2 GetVFXSpawnBodyScalingValue() {
		return ScalingValue;
		
	}

	/// <summary>
	/// Returns 1 when speed updates are disabled or the snapshot or unit is missing. Otherwise it
	/// returns the unit's current MotionSpeed.
	/// </summary>
	public float GetMotionSpeed()
	{
		if(!IsUpdatableMotionSpeed() || UnitSnapshot == null || UnitSnapshot.Unit == null)
			return 1.0f;

		return UnitSnapshot.Unit.MotionSpeed;
	}	
	
	private bool isUpdatableSpeed = true;
	
	public bool IsUpdatableMotionSpeed() 
	{
		return isUpdatableSpeed;
	}	
	
	/// <summary>
	/// Refreshes the snapshot so that GetMotionSpeed and GetActionManager read the unit's latest
	/// state.
	/// </summary>
	public void UpdateMotionSpeed()
	{
		UnitSnapshot = UnitSnapshot.TryGetCurrentSnapshot();
	}
	
	/// <summary>
	/// Needs a non-null UnitSnapshot, so it can't be used after Dispose.
	/// </summary>
	public UnitActionManager GetActionManager()
	{
		if (!UnitSnapshot.IsDead)
			return UnitSnapshot.Unit.ActionManager;
		else
			return null;
	}

	/// <summary>
	/// Scales the collider, not the root, so the side-dependent z scale set in Setup stays in
	/// place. It requires a collider.
	/// </summary>
	public virtual void ApplyScaleAniValue(Vector2 scale) {
		this.ProjectileCollider.gameObject.transform.localScale = scale.ToXYN(1f);
	}
	
	public static void AddLive(SkillProjectile p)
	{
		liveProjectiles.Add(p);
	}
	
	public static void ClearAll()
	{
		foreach (var p in liveProjectiles)
		{
			p.Dispose();
		}
		
		liveProjectiles.Clear();
	}
	
	/// <summary>
	/// The count is taken once and j advances only for survivors, so each removal leaves j on the
	/// next entry. For [A,B,C] with B dying, the loop visits A (j=1), removes B (j stays 1), then
	/// visits C at index 1. Projectiles added during the loop are first stepped on the next call.
	/// </summary>
	public static void AdvanceSkillProjectiles(float dt_sec)
	{
		int c = liveProjectiles.Count;
		
		for (int i = 0, j = 0; i < c; i++)
		{
			var p = liveProjectiles[j];
			
			p.AdvanceTime(dt_sec);
			
			if (p.CurrentLiveState == SkillProjectile.LiveState.DEAD) {
				p.Dispose();
				liveProjectiles.RemoveAt(j);
			}
			else
			{
				j++;
			}
		}
	}	
}
