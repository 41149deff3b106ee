/*
 * Runs the battle world for one scene. It keeps the registry of battle units and steps every
 * battle subsystem on each tick while running. It also raises events as units are added, removed
 * or finish dying. Awake claims the static instance and sets layer depths. Start registers the
 * object, points the projectile and VFX groups at this instance's layers and prepares the
 * damage-text pool. OnDestroy clears the static lists, drops handlers and releases the pool. A
 * unit's end of death flows into HandleUnitEndedDead, which can open a continue popup whose server
 * response revives the heroes. The remaining members pick targets, rebuild auras and swap world
 * rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BattleWorldManager : MonoBehaviour, ISceneSharedObject
{
    /// <summary>
    /// Depth of the first living left-side unit. UpdateUnitZ starts left units here and steps by
    /// kZ_STEP, and Awake puts the VFX layer at this same depth.
    /// </summary>
    public const float kLEFT_Z_BEGIN = -150f;
    /// <summary>
    /// Right-side living units start here and step by half of kZ_STEP, so they interleave with the
    /// left side rather than sharing its slots.
    /// </summary>
    public const float kRIGHT_Z_BEGIN = -100f;
    /// <summary>
    /// Besides spacing left units, this also scales the Y offset of a world-rule effect in the
    /// CurrentRule setter.
    /// </summary>
    public const float kZ_STEP = 100f;
    /// <summary>
    /// Ground height that SpawnUnitOnSide gives every spawned unit.
    /// </summary>
    public const float kUNIT_GROUND_Y = -152;

    public const string kDEFAULT_PLAYER_FRIEND_PARTY_ID = "def.p_friend.party";
    public const string kDEFAULT_PLAYER_FOE_PARTY_ID    = "def.p_foe.party";

    public const string kDEFAULT_FRIEND_HELPER_ID = "def.friend.helper";

	/// <summary>
	/// AdvanceTime does work only in RUNNING. Reset passes through UNKNOWN and then Run sets
	/// RUNNING again.
	/// </summary>
	public enum RunState
	{
		UNKNOWN,
		RUNNING,
		PAUSE,
		STOP,
	}
	/// <summary>
	/// Raised last in each running tick, after all subsystems, units and auras have advanced, with
	/// the same delta in seconds.
	/// </summary>
	public event FloatDelegate OnAdvanceTime;

    public event BattleUnitDelegate OnAddedUnit;
    public event BattleUnitDelegate OnRemovedUnit;

    /// <summary>
    /// Raised when a foe finishes dying and no living unit is left on PlayerFoeSide.
    /// </summary>
    public event VoidDelegate OnAllPlayerFoeDead;
    /// <summary>
    /// Raised when the last hero dies and no continue popup is shown, or after that popup is
    /// cancelled.
    /// </summary>
    public event VoidDelegate OnAllPlayerDead;

    public event BattleUnitDelegate OnDeadPlayerUnit;
    public event BattleUnitDelegate OnDeadPlayerFoeUnit;

    /// <summary>
    /// Raised when a unit starts dying, after its death sound has been requested.
    /// </summary>
    public event BattleUnitDelegate OnBeganUnitDead;

    /// <summary>
    /// Parent of every unit passed to AddUnit. Its own parent is what WorldRootLayer returns.
    /// </summary>
    public Transform tmLayerBattleUnit;

    public Transform tmLayerProjectile;
	public Transform tmLayerUiVfx;
	public Transform tmLayerVfx;

    public Transform tmLayerBg;

	public Transform tmLayerUI;
    public Transform tmLayerUIdropItem;

    public Transform tmStageTransition;

    /*****************
     * SHARED
     *****************/
    private static BattleWorldManager _shared = null;
    /// <summary>
    /// Chooses the manager by CurrentSceneType. BATTLE, Dungeon and Secret return the instance
    /// stored in Awake. The other listed types return their own manager's Shared, and any other
    /// type returns null. CurrentSceneType must therefore be set before this is read.
    /// </summary>
    public static BattleWorldManager Shared {
        get {
            if (CurrentSceneType == SceneType.BATTLE ||
                   CurrentSceneType == SceneType.Dungeon ||
                   CurrentSceneType == SceneType.Secret) {
                return _shared;
            } else if (CurrentSceneType == SceneType.PVP) {
                return PvPWorldManager.Shared;
            } else if (CurrentSceneType == SceneType.RPvP) {
                return RPvPWorldManager.Shared;
            } else if (CurrentSceneType == SceneType.RAID) {
                return RaidWorldManager.Shared;
            } else if (CurrentSceneType == SceneType.Practice) {
                return PracticeWorldManager.Shared;
            } else if (CurrentSceneType == SceneType.Soul) {
                return SoulWorldManager.Shared;
            } else if (CurrentSceneType == SceneType.TW)
               return TWWorldManager.Shared;
            return null;
        }
    }

    /// <summary>
    /// Read only by Shared. It is separate from GlobalSceneManager.Shared.CurrentSceneType, which
    /// the death and continue code in this class consults instead.
    /// </summary>
    public static SceneType CurrentSceneType;

    public virtual Transform WorldRootLayer {
        get {
            return tmLayerBattleUnit.parent;
        }
    }

    protected RunState currentRunState;
    public virtual RunState CurrentRunState {
        get {
            return currentRunState;
        }
        set {
            currentRunState = value;
        }
    }

    /*****************
     * BEHAVIOURS
     *****************/
    void Awake()
    {
        // Only one instance may hold the static slot. A second Awake throws before overwriting it,
        // so the previous instance must have been cleared by Dispose or DisposeSharedObject.
        if (_shared != null) {
            throw new Exception();
        }

        _shared = this;
        // The player always begins on the left, and PlayerFoeSide is derived from this value.
        PlayerSide = BattleArmySide.LEFT_SIDE;

        // Fixed layer depths: units and projectiles at 0, VFX at kLEFT_Z_BEGIN (-150) and the
        // background at 1000.
        tmLayerBattleUnit.SetLocalZ(0f);
        tmLayerVfx.SetLocalZ(kLEFT_Z_BEGIN);

        tmLayerProjectile.SetLocalZ(0f);
        tmLayerBg.SetLocalZ(1000f);
    }

    void Start()
    {
        // Registration lets SceneSharedObjectManager later call DisposeSharedObject on this
        // instance.
        RegisterToSceneSharedObjectManager();

        // These static group transforms point at this instance's layers, so projectiles and VFX
        // created after this are grouped under them.
        SkillProjectile.tmProjectileGroup = tmLayerProjectile;
        VFXObject.tmVFXGroup = tmLayerVfx;
        slideEffectManager = new SlideEffectManager();

        // Must run before the first AdvanceTime, which reads the printer pool's active list.
        InitPool();

        // Reads the conditions of the last stage. NO_SISTER sets isNoSister and NO_SKILL sets
        // isNoSPBlock, while other types are ignored. A missing definition leaves both flags
        // false.
        StageDefinition stage = LocalDatabase.Shared.GetDefinition<StageDefinition>(DataCaches.LastStageId);
        if (stage != null) {
            for (int i = 0; i < stage.stageConditionTypes.Count; ++i) {
                StageConditionType type = stage.stageConditionTypes[i];
                switch (type) {
                    case StageConditionType.NO_SISTER: {
                        this.isNoSister = true;
                        break;
                    }
                    case StageConditionType.NO_SKILL: {
                        this.isNoSPBlock = true;
                        break;
                    }
                }
            }
        }

        foreach (var unit in PlayerInfo.Shared.party)
        {
            unit.GetResult(false);
        }
    }

	/// <summary>
	/// The null check skips the call when nothing is subscribed. The method is virtual so
	/// subclasses can change how the tick event is raised.
	/// </summary>
	public virtual void RunOnAdvanceTime(float e)
	{
		if (OnAdvanceTime != null)
			OnAdvanceTime(e);
	}
	public virtual void AdvanceTime(float dt_sec)
	{
        // When paused, stopped or unknown, the whole tick is skipped, including the background and
        // UI updates.
        if (CurrentRunState != RunState.RUNNING)
            return;
        // Walks a copy, so changes to the active printer list made while printers advance do not
        // disturb this loop.
        var effects = BattleEffectNumericPrinter.pool.ActiveList.Clone();
        foreach (var effect in effects)
        {
            effect.AdvanceTime(dt_sec);
        }
        
		VFXObject.AdvanceVFXs(dt_sec);

        SkillProjectile.AdvanceSkillProjectiles(dt_sec);
        CharacterSkillRunner.AdvanceSkillRunner(dt_sec);

        BattleDropItem.AdvanceActiveItems(dt_sec);

        // Units advance and may be destroyed before RenewAura runs, so auras are rebuilt only from
        // the units that remain this tick.
        AdvanceUnit(dt_sec);
        RenewAura();

        // The world-rule timer counts down only while a BattleController exists and both the stage
        // manager and the controller report RUNNING.
        if (BattleController.Shared != null && BattleFlowManager.Shared.StageManager.CurrentRunState == BattleStageManager.RunState.RUNNING && BattleController.Shared.CurrentState == BattleController.State.RUNNING)
            AdvanceWorldRule(dt_sec);
        if (ParallaxBgManager.Shared != null) {
            ParallaxBgManager.Shared.AdvanceTime(dt_sec);
        }
        if (BattleUiManager.Shared != null) {
            BattleUiManager.Shared.AdvanceTime(dt_sec);
        }

        if (slideEffectManager != null) {
            slideEffectManager.AdvanceTime(dt_sec);
        }

        RunOnAdvanceTime(dt_sec);
	}
    
    /// <summary>
    /// The static skill-runner, projectile, VFX and drop lists are emptied first. Dispose then
    /// drops handlers, layers and the static slot, and DisposePool releases the damage-text objects
    /// last.
    /// </summary>
    void OnDestroy()
    {
        CharacterSkillRunner.ClearAll();
        SkillProjectile.ClearAll();
		VFXObject.ClearAll();
        BattleDropItem.ClearActiveItems();

        Dispose();
        DisposePool();
    }

    /// <summary>
    /// Dropping every handler releases the subscribers of this battle. Clearing _shared lets the
    /// next scene's Awake pass its single-instance check.
    /// </summary>
    protected virtual void Dispose()
    {
        OnAddedUnit = null;
        OnRemovedUnit = null;
        OnAdvanceTime = null;

        OnAllPlayerDead = null;
        OnAllPlayerFoeDead = null;

        OnDeadPlayerUnit = null;
        OnDeadPlayerFoeUnit = null;
        OnBeganUnitDead = null;

        tmStageTransition = null;
        tmLayerVfx = null;
        tmLayerUiVfx = null;
        tmLayerUIdropItem = null;
        tmLayerUI = null;
        tmLayerProjectile = null;
        tmLayerBg = null;
        tmLayerBattleUnit = null;

        _shared = null;

    }

    /// <summary>
    /// Creates the pool only if none exists but always replaces createHandler, so new printers are
    /// parented under this instance's tmLayerUiVfx. PreparePool(100) then creates entries ahead of
    /// use.
    /// </summary>
    public void InitPool() {
        // effect text pool
        if (BattleEffectNumericPrinter.pool == null) {
            BattleEffectNumericPrinter.pool = new SimplePool<BattleEffectNumericPrinter>();
        }
        
        BattleEffectNumericPrinter.pool.createHandler = () => {
            var el = Instantiate(ResourceManager.GetPrefab(ResourceManager.PREFAB.BattleEffectText)) as GameObject;
            el.transform.parent = this.tmLayerUiVfx;
            el.SetDeactive(-3f);
            var em = el.GetComponent<BattleEffectNumericPrinter>();
            return em;
        };
        
        BattleEffectNumericPrinter.pool.PreparePool(100);
    }
    /// <summary>
    /// Leaves the static pool null, so InitPool must run again before another AdvanceTime reads it.
    /// </summary>
    public void DisposePool() {
        BattleEffectNumericPrinter.pool.PoolClearGameObject();
        BattleEffectNumericPrinter.pool = null;
    }

	public virtual void Run()
	{
		CurrentRunState = RunState.RUNNING;
	}
	/// <summary>
	/// Destroys all units without raising OnRemovedUnit. It then restarts through Run, leaving the
	/// state UNKNOWN only in between.
	/// </summary>
	public virtual void Reset()
	{
		CurrentRunState = RunState.UNKNOWN;

		ClearAllUnits();

		Run();
	}


    public BattleArmySide PlayerSide { get; set; }

    /// <summary>
    /// LEFT_SIDE maps to RIGHT_SIDE. Any other value, including RIGHT_SIDE and UNKNOWN, maps to
    /// LEFT_SIDE.
    /// </summary>
    public virtual BattleArmySide PlayerFoeSide {
        get {
            if (PlayerSide == BattleArmySide.LEFT_SIDE)
                return BattleArmySide.RIGHT_SIDE;
            return BattleArmySide.LEFT_SIDE;
        }
    }
	#region UNIT GROUP

	/// <summary>
	/// The single unit registry. Its order decides Z slots in UpdateUnitZ and which unit wins ties
	/// in the target searches.
	/// </summary>
	protected List<BattleUnit> units = new List<BattleUnit>();

	public virtual List<BattleUnit> Units
	{
		get
		{
			return units;
		}
	}
    protected BattleUnit friend = null;
    public virtual BattleUnit Friend
    {
        get
        {
            return friend;
        }
        set {
            this.friend = value;
        }
    }
    /// <summary>
    /// Compares the unit's ArmySide with PlayerSide. Enemies of either side count as player side
    /// when they stand on PlayerSide.
    /// </summary>
    public virtual bool IsPlayerSide(BattleUnit u) 
    {
        return u.ArmySide == PlayerSide;
    }

    /// <summary>
    /// i only counts n passes, while j indexes the list and advances only when an item is kept,
    /// because RemoveAt shifts the next item into j. Example: [deadMonster, hero, deadMonster]
    /// removes index 0, keeps the hero (j becomes 1), then removes index 1, leaving [hero]. Only
    /// dead monsters are removed, and no OnRemovedUnit is raised.
    /// </summary>
    public virtual void ClearDeads()
    {
        int n = units.Count;
        for (int i = 0, j = 0; i < n; ++i)
        {
            var item = units[j];

            if (!item.IsAlive && item.IsMonster)
            {
                // remove
                units.RemoveAt(j);

                // destroy
                DestroyUnit(item);
            }
            else
            {
                ++j;
            }
        }
    }

    public virtual void RunOnAddedUnit(BattleUnit e)
    {
        if (OnAddedUnit != null)
            OnAddedUnit(e);
    }
    public virtual void RunOnRemovedUnit(BattleUnit e)
    {
        if (OnRemovedUnit != null)
            OnRemovedUnit(e);
    }

	/// <summary>
	/// A unit already in the list is ignored entirely, with no reparenting, Z update or event. For
	/// a unit added again, removing the handlers first keeps them from being attached twice.
	/// Removing a handler that is not attached has no effect, and any exception from it is
	/// swallowed.
	/// </summary>
	public virtual void AddUnit(BattleUnit u)
	{
        if (units.Contains(u))
            return;

	    // @NOTE
	    // unsubscribe from DEAD
	    try
	    {
	        u.OnBeganDead -= HandleUnitBeganDead;
	    }
	    catch (Exception exception)
	    {
	    }


	    try
	    {
	        u.OnEndedDead -= HandleUnitEndedDead;
        }
        catch (Exception exception)
	    {
	    }

        u.OnBeganDead += HandleUnitBeganDead;
        u.OnEndedDead += HandleUnitEndedDead;

        u.transform.parent = tmLayerBattleUnit;
        u.transform.Reset();

        units.Add(u);

        // Z slots are recomputed with the new unit included, and listeners are notified only after
        // the list and depths are final.
        UpdateUnitZ();

        RunOnAddedUnit(u);
    }
    /// <summary>
    /// Does not detach the death handlers or destroy the unit; the caller keeps ownership.
    /// </summary>
    public virtual void RemoveUnit(BattleUnit u)
    {
        units.Remove(u);

        UpdateUnitZ();
        
        RunOnRemovedUnit(u);
    }

    /// <summary>
    /// Living units take slots in list order per side; dying ones are moved to a separate, farther
    /// range. Example: left living at -150, -50, 50; left dead at 250, 300; right living at -100,
    /// -50, 0; right dead at 200, 210. A unit with another side keeps its Z but still gets its
    /// collider centre refreshed.
    /// </summary>
    public virtual void UpdateUnitZ()
    {
		float lz = kLEFT_Z_BEGIN;
		float rz = kRIGHT_Z_BEGIN;

		float ldmz = kLEFT_Z_BEGIN + 400f;
		float rdmz = kRIGHT_Z_BEGIN + 300f;

        foreach (var item in units) {
            switch (item.ArmySide)
            {
	            case BattleArmySide.LEFT_SIDE:
	                if (item.IsDead) {
	                    item.Z = ldmz;
						ldmz += 50f;
	                } else {
	                    item.Z = lz;
	                    lz += kZ_STEP;
	                }
	                break;
	            case BattleArmySide.RIGHT_SIDE:
	                if (item.IsDead) {
	                    item.Z = rdmz;
	                    rdmz += 10;
                    } else {
	                    item.Z = rz;
	                    rz += kZ_STEP / 2;
	                }
	                break;
            }

            // update Z of unit collider center
	        item.UpdateBodyColliderCenter();
        }
    }

    /// <summary>
    /// A null unit is replaced with a new one. Side and party are set even when AddUnit later finds
    /// the unit already registered. X is the camera edge of the given side, and an UNKNOWN side
    /// leaves X at 0.
    /// </summary>
    public virtual BattleUnit SpawnUnitOnSide(BattleUnit u, BattleArmySide side, string party_id)
    {
        if (u == null)
            u = BattleUnit.New(BattleArmySide.UNKNOWN);

        u.ArmySide = side;
        u.PartyID = party_id;

        float x = 0f;
        switch (side)
        {
            case BattleArmySide.LEFT_SIDE:
                x = ScreenHelper.Shared.CameraScreenLeft;
                break;
            case BattleArmySide.RIGHT_SIDE:
                x = ScreenHelper.Shared.CameraScreenRight;
                break;
        }
        u.Position = new Vector2(x, kUNIT_GROUND_Y);
        AddUnit(u);

        return u;
    }
	
	#endregion UNIT GROUP

    public virtual void RunOnAllPlayerFoeDead()
    {
        if (OnAllPlayerFoeDead != null)
            OnAllPlayerFoeDead();
    }
    public virtual void RunOnAllPlayerDead()
    {
        if (OnAllPlayerDead != null)
            OnAllPlayerDead();
    }
    public virtual void RunOnDeadPlayerUnit(BattleUnit e)
    {
        if (OnDeadPlayerUnit != null)
            OnDeadPlayerUnit(e);
    }
    public virtual void RunOnDeadPlayerFoeUnit(BattleUnit e)
    {
        if (OnDeadPlayerFoeUnit != null)
            OnDeadPlayerFoeUnit(e);
    }

    /// <summary>
    /// Iterates an array copy so removals from units do not break the loop. Dying units are not
    /// advanced but are still checked for ShouldDestroy.
    /// </summary>
    void AdvanceUnit(float dt_sec)
    {
        var units_array = units.ToArray();
        foreach (var unit in units_array)
        {
                if (!unit.IsDead)
                {
                    unit.AdvanceTime(dt_sec);
                }

            if (unit.ShouldDestroy)
            {
                // Player-side units are removed only when ownerUniqueID is not -1. Foe units are
                // removed unless their keyname contains "DRK", in which case they too need an
                // ownerUniqueID other than -1. Units that fail these checks stay registered.
                if (IsPlayerSide(unit))
                    {
                        if (unit.ownerUniqueID != -1)
                        {
                            units.Remove(unit);
                            DestroyUnit(unit);
                        }
                    }
                    else
                {
                    if (!unit.CharacterDefinition.keyname.Contains("DRK"))
                    {
                        units.Remove(unit);
                        DestroyUnit(unit);
                    }
                    else
                    {
                        if (unit.ownerUniqueID != -1)
                        {
                            units.Remove(unit);
                            DestroyUnit(unit);
                        }
                    }
                }
                    continue;
                }
        }

            // Runs after removals so gauge stacking considers only units still in the list.
            CalculateHeightOfHPGuage();
    }

    /// <summary>
    /// Gives each group of nearby gauges a stacking index in heightHP. Units without a gauge are
    /// skipped. doneList keeps a unit already placed through an earlier group from being
    /// renumbered. A group of one gets 0, and a group [A, B, C] gets 0, 1, 2 in that order. An
    /// empty group leaves heightHP unchanged.
    /// </summary>
    protected void CalculateHeightOfHPGuage()
    {
        List<BattleUnit> units = this.units;
        List<BattleUnit> doneList = new List<BattleUnit>();
        foreach (var unit in units)
        {
            if (unit.HpGuage == null)
                continue;
            bool skip = false;
            foreach (var done in doneList)
            {
                if (unit == done)
                {
                    skip = true;
                    break;
                }
            }
            if (skip)
            {
                continue;
            }
            var arroundUnits = unit.NumberOfArroundFriendsHPGuage;
            if (arroundUnits.Count == 1)
            {
                unit.heightHP = 0;
                doneList.Add(unit);
            }
            else if (arroundUnits.Count > 1)
            {
                int count = 0;
                foreach (var target in arroundUnits)
                {
                    target.heightHP = count;
                    doneList.Add(target);
                    count++;
                }
            }
        }
    }

    /// <summary>
    /// Pooled units go back to their pool and others are disposed. The caller must remove the unit
    /// from units itself.
    /// </summary>
    void DestroyUnit(BattleUnit u)
    {
        var poolItem = u.gameObject.GetPoolItem();
        if (poolItem != null)
        {
            poolItem.Release();
        }
        else
        {
            u.Dispose();
        }
    }
    
    /// <summary>
    /// Destroys every unit and then empties the list. No OnRemovedUnit is raised, and the death
    /// handlers stay attached to the destroyed units.
    /// </summary>
    void ClearAllUnits()
    {
        for (int i = 0, n = units.Count; i < n; ++i)
        {
            var unit = units[i];
            DestroyUnit(unit);
        }

        units.Clear();
    }

    public virtual void RunOnBeganUnitDead(BattleUnit e)
    {
        if (OnBeganUnitDead != null)
            OnBeganUnitDead(e);
    }
    /// <summary>
    /// Plays the death sound whenever the key is not null, then raises OnBeganUnitDead.
    /// </summary>
    void HandleUnitBeganDead(BattleUnit u)
    {
        if (u.CharacterDefinition.deadSfxKey != null) {
            AudioManager.Shared.Play(u.CharacterDefinition.deadSfxKey);
        }
        RunOnBeganUnitDead(u);
    }
    /// <summary>
    /// Z slots are recomputed first, so the dying unit is placed in its side's dead range.
    /// </summary>
    void HandleUnitEndedDead(BattleUnit u)
    {
        UpdateUnitZ();

        if (IsPlayerSide(u))
        {
            // Counts units that are not dead, are heroes and are not enemies. This count decides
            // whether the player has lost.
            var n = 0;
            foreach (var item in units)
            {
                if (item.IsDead)
                {
                    continue;
                }

                if (item.IsHero && !item.isEnemy)
                {
                    ++n;
                }
            }

            // remove from units
            units.Remove(u);

            RunOnDeadPlayerUnit(u);

            // Defeat needs no living hero, no friend unit in BattleContext, and the dying unit to
            // be one of BattleContext's heroes. Scene types outside the four listed leave the
            // chapter id empty, so CheckContinuable returns false and OnAllPlayerDead is raised at
            // once. A continuable chapter defers that event to the popup's cancel path.
            if (n == 0 && BattleContext.Shared.friendUnit == null && BattleContext.Shared.GetHeroes().IndexOf(u) != -1) {
                string chapid = string.Empty;
                switch (GlobalSceneManager.Shared.CurrentSceneType) {
                    case SceneType.BATTLE:
                        chapid = StageSelectUIManager.chapterID;
                        break;
                    case SceneType.Dungeon:
                        chapid = DungeonSelectUI.chapterID;
                        break;
                    case SceneType.Soul:
                        chapid = SoulSelectUI.chapterID;
                        break;
                    case SceneType.Secret:
                        chapid = SecretDungeonSelectUI.chapterID;
                        break;
                }
                if (!this.CheckContinuable(chapid)) {
                    
                    var bgm = AudioManager.Shared.GetBGM();
                    if (bgm != null) {
                        bgm.FadeOut(BattleSettingData.Shared.BattleBgmFadeoutDurationSec);
                    }

                    RunOnAllPlayerDead();
                }
            }
        }
        else
        {
            // A foe is not removed from units here. GetUnits counts only living units, so np
            // reaches 0 once no living foe remains.
            RunOnDeadPlayerFoeUnit(u);
        
            var np = GetUnits(PlayerFoeSide).Count;
            if (np == 0)
            {
                RunOnAllPlayerFoeDead();
            }
        }
    }

    /// <summary>
    /// The popup exits before either callback runs. OK calls on_confirm and CANCEL calls on_cancel
    /// when it is given. Any other result only closes the popup.
    /// </summary>
    public static ContinueUI CreateContinue(ChapterDefinition def, VoidDelegate on_confirm, VoidDelegate on_cancel = null) {
        var popup = ((Component)PopupUIManager.Shared.CreatePopup(PopupType.ContinueUI, true)).GetComponent<ContinueUI>();
        popup.Set(def);

        popup.OnClose += (p, result) => {
            p.Exit();
            switch (result) {
                case PopupResult.OK: {
                        if (on_confirm != null) {
                            on_confirm();
                        }
                        break;
                    }
                case PopupResult.CANCEL: {
                        if (on_cancel != null) {
                            on_cancel();
                        }
                        break;
                    }
            }
        };

        return popup;
    }

    /// <summary>
    /// Returns false for a null or empty id, a missing chapter or a chapter that cannot continue,
    /// without changing any state. Otherwise it sets the scene's pause flag, opens the popup and
    /// returns true.
    /// </summary>
    protected bool CheckContinuable(string chapid) {

        if (string.IsNullOrEmpty(chapid))
           return false;

        var chapdef = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(chapid);
        if (chapdef == null)
            return false;
        if (chapdef.IsContinuable) {

            // 팝업 출력하는 순간에 battle 관련 State 들을 stop 시켜버림.

            // 컨티뉴 다이얼로그를 호출하기 전에 BattleSceneController.isPause flag가 켜지면서 
            // 만약 컨티뉴를 생략하고 팝업을 사라지게 할 경우 popup.Exit() 쪽에서 Pop동작에서
            // current state를 파악할 수 없게 되므로 y, n 의 응답의 경우 두가지 다 flag의 공통 동작을 넣어줌
            // popup.Exit()에서 BattleSceneController.isPause flag를 reset 시켜줄 수 있으면 if문 없이 되겠지만
            // 파라미터 전달자체가 event Hanlder deligate로 전달이 되다보니 현구조로는 복잡해짐

            if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.BATTLE ||
                   GlobalSceneManager.Shared.CurrentSceneType == SceneType.Dungeon ||
                   GlobalSceneManager.Shared.CurrentSceneType == SceneType.Secret) {
                        BattleSceneController.isPause = true;
                   }
            else if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.Soul) {
                        SoulSceneController.isPause = true;
                   }

            CreateContinue(chapdef, () => {
				/*
                 * request to server here.
                 */
				var param = NetHelper.PlayerIdParam;
				// On confirm the pause flag stays set. Only a successful response in
				// ResponsePlayerId clears it and revives the heroes.
				NetCommunicator.NewRequest("buy_continue", param, "continue",null, this.ResponsePlayerId).Call(true);



				// Tracking is updated as soon as the request is sent, without waiting for its
				// response.
				PlayerDataTracker.Shared.UpdatePlayerTrackingList (
					PlayerTrackingType.USE_RESOURCES
					);


            }, () => {

                if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.BATTLE ||
                       GlobalSceneManager.Shared.CurrentSceneType == SceneType.Dungeon ||
                       GlobalSceneManager.Shared.CurrentSceneType == SceneType.Secret) {
                            BattleSceneController.isPause = false;
                       }
                else if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.Soul) {
                            SoulSceneController.isPause = false;
                       }

                var bgm = AudioManager.Shared.GetBGM();
                if (bgm != null) {
                    bgm.FadeOut(BattleSettingData.Shared.BattleBgmFadeoutDurationSec);
                }
                RunOnAllPlayerDead();
            });
        } else {
            return false;
        }

        return true;

    }
    /*****************
     * UTIL
     *****************/
    public BattleUnit GetNearestOtherSideUnit(BattleUnit self)
    {
        BattleUnit u = null;
        float nearestDistance = float.PositiveInfinity;
        foreach (var item in units)
        {
            if (!item.IsAlive)
                continue;

            if (item.ArmySide == self.ArmySide)
                continue;

            float distance = (item.Position - self.Position).magnitude;

            if (nearestDistance >= distance)
            {
                u = item;
                nearestDistance = distance;
            }
        }

        return u;
    }

    /// <summary>
    /// Widens the span by half the body width plus the range on each side. Example: pos 100, width
    /// 40, range 50 gives [30, 170].
    /// </summary>
    public List<BattleUnit> GetActionRangedUnits(float pos_x, float body_width, float range)
    {
        float begin_x;
        float end_x;

        begin_x = pos_x - body_width * 0.5f - range;
        end_x = pos_x + body_width * 0.5f + range;

        return GetRangedUnits(begin_x, end_x);
    }
    public List<BattleUnit> GetActionRangedUnits(BattleUnit action_unit, CharacterSkillDefinition action_def)
    {
        return GetActionRangedUnits(action_unit.PosX, action_unit.BodyCollider.size.x, BattleLogic.GetActionRange(action_unit, action_def));
    }
    /// <summary>
    /// Swapping guarantees begin_x &lt;= end_x. Bounds are inclusive and tested on FrontPosX, and
    /// units of both sides, dead ones included, are returned.
    /// </summary>
    public List<BattleUnit> GetRangedUnits(float begin_x, float end_x)
    {
        if (begin_x > end_x)
            KyUtil.Swap(ref begin_x, ref end_x);

        List<BattleUnit> u = new List<BattleUnit>();
        foreach (var item in units)
        {
            if (item.FrontPosX >= begin_x && item.FrontPosX <= end_x)
                u.Add(item);
        }

        return u;
    }
    
    public BattleUnit GetTargetUnit(BattleArmySide target_side, SkillTargetingMethod method)
    {
        return GetTargetUnit(target_side, method, units);
    }
    /// <summary>
    /// A null list gives null. RANDOM, STRONGEST and WEAKEST fall through to the front-line unit,
    /// as does any unlisted value through default. FIXBALL always compares HP ratios. addkey is
    /// used only for ADDSTATE_TARGET.
    /// </summary>
    public BattleUnit GetTargetUnit(BattleArmySide target_side, SkillTargetingMethod method, List<BattleUnit> targets,string addkey = "")
    {
        if (targets == null) return null;
        switch (method)
        {
            default:
            case SkillTargetingMethod.FRONT:
                return GetFrontLineUnit(target_side, targets);
            case SkillTargetingMethod.BACK:
                return GetBackLineUnit(target_side, targets);
            case SkillTargetingMethod.RANDOM:
                break;
            case SkillTargetingMethod.STRONGEST:
                break;
            case SkillTargetingMethod.WEAKEST:
                break;
            case SkillTargetingMethod.MAX_HP:
                return GetMaxHpUnit(target_side, false, targets);
            case SkillTargetingMethod.MAX_HP_RATIO:
                return GetMaxHpUnit(target_side, true, targets);
            case SkillTargetingMethod.MIN_HP: 
                return GetMinHpUnit(target_side, false, targets);
            case SkillTargetingMethod.MIN_HP_RATIO:
                return GetMinHpUnit(target_side, true, targets);
            case SkillTargetingMethod.FIXBALL:
                return GetFixBallTarget(target_side, true, targets);
            case SkillTargetingMethod.ADDSTATE_TARGET:
                return GetAddstateUnit(target_side, targets,addkey);
        }

        return GetFrontLineUnit(target_side, targets);
    }
    /// <summary>
    /// Returns the living units of the side, front first. Left is ordered by descending PosX and
    /// right by ascending PosX. Other sides stay unsorted. List.Sort is not stable, so equal PosX
    /// values may come out in any order.
    /// </summary>
    public List<BattleUnit> GetSortFrontLine(BattleArmySide side, List<BattleUnit> targets = null) {
        if (targets == null)
            targets = units;
        List<BattleUnit> temp = new List<BattleUnit>();
        foreach (var item in targets) {
            if (item.ArmySide == side && item.IsAlive)
                temp.Add(item);
        }
        switch (side) {
            case BattleArmySide.LEFT_SIDE:
                temp.Sort((a, b) => {
                    if (a.PosX > b.PosX)
                        return -1;
                    else if (a.PosX < b.PosX)
                        return 1;
                    return 0;
                });
                break;

            case BattleArmySide.RIGHT_SIDE:
                temp.Sort((a, b) => {
                    if (a.PosX < b.PosX)
                        return -1;
                    else if (a.PosX > b.PosX)
                        return 1;
                    return 0;
                });
                break;
        }
        return temp;
    }
    /// <summary>
    /// Front means the largest x for the left side and the smallest x for the right side. The
    /// strict comparison keeps the first unit in list order on ties. Returns null when no living
    /// unit is on the side.
    /// </summary>
    public BattleUnit GetFrontLineUnit(BattleArmySide side, List<BattleUnit> targets = null)
    {
        if (targets == null)
            targets = units;
        BattleUnit target = null;
        float target_x = 0f;

        foreach (var item in targets)
        {
            if (!item.IsAlive)
                continue;

            if (item.ArmySide == side)
            {
                switch (side)
                {
                    case BattleArmySide.LEFT_SIDE:
                        if (target == null || item.Position.x > target_x )
                        {
                            target = item;
                            target_x = item.Position.x;
                        }
                        break;

                    case BattleArmySide.RIGHT_SIDE:
                        if (target == null || item.Position.x < target_x)
                        {
                            target = item;
                            target_x = item.Position.x;
                        }
                        break;
                }
            }
        }

        return target;
    }
    /// <summary>
    /// Mirror of GetFrontLineUnit: the smallest x for the left side and the largest for the right,
    /// with the first unit kept on ties.
    /// </summary>
    public BattleUnit GetBackLineUnit(BattleArmySide side, List<BattleUnit> targets = null)
    {
        if (targets == null)
            targets = units;
        BattleUnit target = null;
        float target_x = 0;

        foreach (var item in targets)
        {
            if (!item.IsAlive)
                continue;

            if (item.ArmySide == side)
            {
                switch (side)
                {
                    case BattleArmySide.LEFT_SIDE:
                        if (target == null || item.Position.x < target_x)
                        {
                            target = item;
                            target_x = item.Position.x;
                        }
                        break;

                    case BattleArmySide.RIGHT_SIDE:
                        if (target == null || item.Position.x > target_x)
                        {
                            target = item;
                            target_x = item.Position.x;
                        }
                        break;
                }
            }
        }

        return target;
    }
    /// <summary>
    /// Takes the living BattleContext hero with the smallest PosX, regardless of its side. The
    /// first hero is kept on ties, and null is returned when none is alive.
    /// </summary>
    public BattleUnit GetBackLineHero()
    {
        BattleUnit target = null;
        float target_x = 0;
        var heroes = BattleContext.Shared.GetHeroes();
        foreach (var item in heroes)
        {
            if (!item.IsAlive)
                continue;

            if (target == null || target_x > item.PosX)
            {
                target = item;
                target_x = item.PosX;
            }
        }

        return target;
    }

    /// <summary>
    /// With is_ratio, units are compared by CurrentHp / MaxHP. Example: 300/1000 = 0.3 beats
    /// 500/2000 = 0.25. Without it, raw CurrentHp is compared. Ties keep the first unit.
    /// </summary>
    public BattleUnit GetMaxHpUnit(BattleArmySide side, bool is_ratio, List<BattleUnit> targets = null)
    {
        if (targets == null)
            targets = units;
        BattleUnit target = null;
        float current_hp = 0f;
        foreach (var item in targets)
        {
            if (!item.IsAlive) continue;
            if (item.ArmySide == side)
            {
                float compare_hp = is_ratio ? item.CurrentHp / item.MaxHP : item.CurrentHp;
                if (target == null || compare_hp > current_hp)
                {
                    current_hp = compare_hp;
                    target = item;
                }
            }
        }
        return target;
    }

    /// <summary>
    /// Same selection as GetMaxHpUnit but picks the lowest value, again keeping the first unit on
    /// ties.
    /// </summary>
    public BattleUnit GetMinHpUnit(BattleArmySide side, bool is_ratio, List<BattleUnit> targets = null)
    {
        if (targets == null)
            targets = units;
        BattleUnit target = null;
        float current_hp = 0f;
        foreach (var item in targets)
        {
            if (!item.IsAlive) continue;
            if (item.ArmySide == side)
            {
                float compare_hp = is_ratio ? item.CurrentHp / item.MaxHP : item.CurrentHp;
                if (target == null || compare_hp < current_hp)
                {
                    current_hp = compare_hp;
                    target = item;
                }
            }
        }
        return target;
    }
    /// <summary>
    /// Returns the first living unit of the side, in list order, whose BuffManager finds a buff
    /// with the given subname. Returns null when no unit matches.
    /// </summary>
    public BattleUnit GetAddstateUnit(BattleArmySide side, List<BattleUnit> targets = null, string addkey = "") {
        if (targets == null)
            targets = units;
        BattleUnit target = null;

        foreach (var item in targets) {
            if (!item.IsAlive) continue;

            if (item.ArmySide == side && item.BuffManager.FindBuffWithSubname(addkey)) {

                target = item;
                break;

            }
        }
        return target;
    }
    /// <summary>
    /// Lowest HP on the side, skipping units whose keyname contains "FIXBALL". Called from
    /// GetTargetUnit, is_ratio is always true.
    /// </summary>
    public BattleUnit GetFixBallTarget(BattleArmySide side, bool is_ratio, List<BattleUnit> targets = null) {
        if (targets == null)
            targets = units;
        BattleUnit target = null;
        float current_hp = 0f;
        foreach (var item in targets) {
            if (!item.IsAlive) continue;
            if (item.CharacterDefinition.keyname.Contains("FIXBALL")) continue;
            if (item.ArmySide == side) {
                float compare_hp = is_ratio ? item.CurrentHp / item.MaxHP : item.CurrentHp;
                if (target == null || compare_hp < current_hp) {
                    current_hp = compare_hp;
                    target = item;
                }
            }

        }
        return target;
    }

    /// <summary>
    /// When the side has no living unit, the camera edge of that side stands in for the front.
    /// Otherwise the front unit's FrontPosX is returned.
    /// </summary>
    public float GetFrontLineX(BattleArmySide side, List<BattleUnit> targets = null)
    {
        if (targets == null)
            targets = units;
        var u = GetFrontLineUnit(side, targets);
        if (u == null)
        {
            switch (side)
            {
                case BattleArmySide.LEFT_SIDE:
                    return ScreenHelper.Shared.CameraScreenLeft;
                case BattleArmySide.RIGHT_SIDE:
                    return ScreenHelper.Shared.CameraScreenRight;
            }
        }

        return u.FrontPosX;
    }
    /// <summary>
    /// Returns the registry itself rather than a copy, so changes made through it skip the add and
    /// remove events and the Z updates.
    /// </summary>
    public List<BattleUnit> GetAllUnits()
    {
        return units;
    }
    public List<BattleUnit> GetAllAliveUnits() {
         List<BattleUnit> u = new List<BattleUnit>();

        foreach (var item in units)
        {
            if (item.IsAlive)
                u.Add(item);
        }

        return u;
    }
    /// <summary>
    /// Builds a new list on each call, and by default only living units are included.
    /// </summary>
    public List<BattleUnit> GetUnits(BattleArmySide side, bool only_alive = true)
    {
        List<BattleUnit> u = new List<BattleUnit>();
 
        foreach (var item in units)
        {
            if (only_alive && !item.IsAlive)
                continue;

            if (item.ArmySide == side)
                u.Add(item);
        }

        return u;
    }
    /// <summary>
    /// Matches party ids by string equality and includes dead units.
    /// </summary>
    public List<BattleUnit> GetUnitByParty(string party_id) {
        List<BattleUnit> u = new List<BattleUnit>();

        foreach (var item in units) {
            if (item.PartyID == party_id)
                u.Add(item);
        }

        return u;
    }
    public List<BattleUnit> GetPlayerSideUnits(bool only_alive = true)
    {
        return GetUnits(PlayerSide, only_alive);
    }
    
    /// <summary>
    /// Linear scan that returns the first unit with the id, or null.
    /// </summary>
    public BattleUnit GetUnit(long uid) {
        foreach (var item in units) {
            if (item.UniqueID == uid)
                return item;
        }
        return null;
    }
    public bool ExistUnit(long uid) {
        return this.GetUnit(uid) != null;
    }

    /// <summary>
    /// Returns -1 for the right side, and +1 for left and UNKNOWN.
    /// </summary>
    public float GetDirectionValue(BattleArmySide side) {
        if (side == BattleArmySide.RIGHT_SIDE)
            return -1f;
        return 1f;
    }

    public virtual void RegisterToSceneSharedObjectManager()
    {
        SceneSharedObjectManager.Register(this);
    }
    /// <summary>
    /// Clears only the static slot; events, layers and the pool stay as they are.
    /// </summary>
    public virtual void DisposeSharedObject()
    {
        _shared = null;
    }

    /// <summary>
    /// Set by ChangeWorldRule just before the rule changes, because the CurrentRule setter reads it
    /// both to apply the rule and to pick the effect.
    /// </summary>
    public WorldRuleDefinition.WorldRuleHandlerDefinition wrHandlerDefinition;
    public VFXObject ruleEffect;
    protected WorldRule currentRule = WorldRule.NO_RULE;
    /// <summary>
    /// -1 means the current rule has no expiry.
    /// </summary>
    private float ruleTime = -1f;
    /// <summary>
    /// Setting the rule first tears down the old one: it flags the old effect for destruction,
    /// removes ADDSTATE buffs and schedules the kill of the DESTROY or ESCORT unit. It then applies
    /// the new rule, stores it and spawns the new effect. Setting the same rule again repeats the
    /// teardown and the apply.
    /// </summary>
    public virtual WorldRule CurrentRule {
        get {
            return currentRule;
        }
        protected set {
            if (this.ruleEffect != null) {
                this.ruleEffect.shouldForceDestory = true;
            }

            // Buffs are removed only from living units that still have a BuffManager. Null entries
            // are skipped, and the list is emptied either way.
            if (this.currentRule == WorldRule.ADDSTATE && addbuffs.Count>0) {
                for (int i = addbuffs.Count,j=0; j < i; ++j) {
					if (addbuffs [j] == null)
						continue;
					if (addbuffs [j].unit != null && addbuffs [j].unit.IsAlive&&addbuffs [j].unit.BuffManager!=null) {
					    addbuffs[j].unit.BuffManager.RemoveBuff(addbuffs[j].uniqueID);
					}
				}
                addbuffs.Clear();
            }

            // CurrentRule still returns the old rule here, because currentRule is assigned only
            // further down.
            if (CurrentRule == WorldRule.DESTROY || CurrentRule == WorldRule.ESCORT) {
                MuInterval.NextFrameOnceUnique(() => {
                    if (BattleFlowManager.Shared.StageManager.wrUnit != null && BattleFlowManager.Shared.StageManager.wrUnit.IsAlive) {
                        BattleFlowManager.Shared.StageManager.wrUnit.ForceKill();
                        BattleFlowManager.Shared.StageManager.wrUnit = null;
                    }
                },false);
            }
            switch (value) {
                // Each handler function is fired on the first living left-side unit found through
                // Shared. The loop stops as soon as no living left unit remains.
                case WorldRule.ADDSTATE: {
                        if (wrHandlerDefinition != null && !string.IsNullOrEmpty(wrHandlerDefinition.addkey)) {
                            var def = LocalDatabase.Shared.GetDefinition<AddStateDefinition>(wrHandlerDefinition.addkey);
                            if (def != null) {
                                foreach (var func in def.Handler.functions) {
                                    if (Shared.GetUnits(BattleArmySide.LEFT_SIDE).Count == 0)
                                        break;
                                    PassiveSkillHandler.HandleOnFirePassive(func, Shared.GetUnits(BattleArmySide.LEFT_SIDE)[0], 1, true);
                                }

                            }
                        }
                        break;
                    }
                case WorldRule.ESCORT:
                // Both rules hand spawning of the rule unit to the stage manager.
                case WorldRule.DESTROY: {
                        BattleFlowManager.Shared.StageManager.HandleWorldRuleSpawn(value, wrHandlerDefinition);
                        break;
                    }
                case WorldRule.NO_RULE: {
                        break;
                    }
            }
            currentRule = value;

 
            //chage effect when change worldrule
            if (wrHandlerDefinition != null && !string.IsNullOrEmpty(wrHandlerDefinition.effectkey)) {
                var def = LocalDatabase.Shared.GetDefinition<VFXDefinition>(wrHandlerDefinition.effectkey);
                if (def != null) {
                    Vector2 pos = new Vector2(def.offsetX.Value * 80f, def.offsetY.Value * kZ_STEP);
                    ruleEffect = VFXObject.NewGlobalPositionVFX(def, 1f, pos, MovingCamera.Shared.transform);    
                }
            }
        }
    }
    /// <summary>
    /// The time and definition are stored before the setter runs, because the setter reads the
    /// definition. A time of -1 means the rule never expires.
    /// </summary>
    public void ChangeWorldRule(WorldRule rule, float time = -1f, WorldRuleDefinition.WorldRuleHandlerDefinition def = null)
    {
        ruleTime = time;
        wrHandlerDefinition = def;
        CurrentRule = rule;
    }
    /// <summary>
    /// Example: time 2.0 with 0.5-second ticks reaches exactly 0 after four ticks, which is not
    /// below 0. The fifth tick drops it to -0.5 and resets the rule to NO_RULE.
    /// </summary>
    protected void AdvanceWorldRule(float dt_sec)
    {
        if (ruleTime == -1f) return;
        ruleTime -= dt_sec;
        if (ruleTime < 0f) {
            ruleTime = -1f;
            CurrentRule = WorldRule.NO_RULE;
        }

    }
    /// <summary>
    /// Shows a sliding description panel. The name child is chosen by icon, with ATK used for
    /// unknown icons, and every other child except the description is hidden.
    /// </summary>
    public void ShowDescription(PassiveSkillDefinition.BuffIcon icon,string keyName, string keyDesc, SlideEffectSide side) {
        var obj = (GameObject)Instantiate(ResourceManager.GetPrefab(ResourceManager.PREFAB.PassiveDescription));
        var desc = obj.GetChild("Description");
       
        GameObject name;
        switch (icon) {
            case PassiveSkillDefinition.BuffIcon.ATK:
            name = obj.GetChild("NameATK21");
            break;
            case PassiveSkillDefinition.BuffIcon.DEF:
                name = obj.GetChild("NameDEF21");
                break;
            case PassiveSkillDefinition.BuffIcon.SPD:
                name = obj.GetChild("NameSPD21");
                break;
            default:
                name = obj.GetChild("NameATK21");
                break;
        }
        for (int i = 0; i< obj.transform.childCount; i++) {
            var target = obj.transform.GetChild(i).gameObject;
            if (target == desc || target == name)
                continue;
            target.SetActive(false);
        }
        var text = desc.GetComponent<tk2dTextMesh>();
        var nameText = name.GetComponent<tk2dTextMesh>();
        nameText.text = TextLocaleDefinition.GetCurrentLocaleText(keyName);
        
        string textString = TextLocaleDefinition.GetCurrentLocaleText(keyDesc);
        // The text is cut to 32 characters and split after the first 16. Example: 20 characters
        // become 16, a newline, then 4.
        if (textString.Length > 32)
        {
            textString = textString.Substring(0, 32);
        }

        if (textString.Length > 16) {
            textString = string.Format("{0}\n{1}", textString.Substring(0, 16), textString.Substring(16, textString.Length - 16));
        }
        text.text = textString;
        name.transform.localPosition = name.transform.localPosition.AddXY(new Vector2(-75, 0));
        desc.transform.localPosition = desc.transform.localPosition.AddXY(new Vector2(-75, 0));
        
        slideEffectManager.newSlideEffectUnique(obj, side, 2.0f, new Vector2(0f, 75f), new Vector2(545f, 60f), 400f);
        // For the right side the sprite's Y scale is made negative, which flips the panel
        // vertically.
        if (side == SlideEffectSide.RIGHT) {
            var sprite = obj.GetComponent<tk2dSlicedSprite>();
            if(sprite != null)
                sprite.scale = new Vector3(3f, -3f, 3f);
        }
    }

    /// <summary>
    /// Created in Start. AdvanceTime checks it for null, but ShowDescription uses it without a
    /// check.
    /// </summary>
    public SlideEffectManager slideEffectManager;
    public bool isNoSister = false;
    public bool isNoSPBlock = false;
    public float AllHP;
    public float SisterDamageMeters;
    protected string _siskey;
    /// <summary>
    /// While unset or empty, this falls back to the player's selected sister; assigning an empty
    /// string restores the fallback.
    /// </summary>
    public string Siskey {
        get {
            if (string.IsNullOrEmpty(this._siskey))
            {
                return PlayerInfo.Shared.SelectedSister;
            }

            return this._siskey;
        }
        set {
            this._siskey = value;
        }
    }
    protected string _e_siskey;
    /// <summary>
    /// While unset or empty, this falls back to the sister in TWData.
    /// </summary>
    public string E_Siskey {
        get {
            if (string.IsNullOrEmpty(this._e_siskey)) {
                return TWData.Get().sister;
            }
            return this._e_siskey;
        }
        set {
            this._e_siskey = value;
        }
    }

    public VFXDefinition normalResistEffectLeft;
    public VFXDefinition magicResistEffectLeft;
    public VFXDefinition normalResistEffectRight;
    public VFXDefinition magicResistEffectRight;

    /// <summary>
    /// Rebuilds all aura bonuses in three passes: it resets every living unit, adds each owner's
    /// aura contributions, and then refreshes max HP from the totals.
    /// </summary>
    public void RenewAura() {

        foreach (var unit in GetAllAliveUnits()) {
            unit.ResetAura();
        }

        foreach (var owner in GetAllAliveUnits()) {
            var buffs = owner.BuffManager.GetBuffwithName(BaseBuff.BuffNameType.AURA);
            // Auras are applied only when an owner holds at least one AURA buff; an owner with
            // none is skipped by this check.
            if (buffs.Count > 0) {
                // The foreach casts every returned buff to AuraBuff, so any other buff type under
                // the AURA name would throw here.
                foreach (AuraBuff buff in buffs) {
                    List<BattleUnit> targets;
                    if (buff.target == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ALLY) {
                        targets = GetUnits(owner.ArmySide);
                    }
                    else if (buff.target == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget.ENEMY) {
                        targets = GetUnits(owner.OppositeArmySide);
                    }
                    else {
                        targets = new List<BattleUnit>();
                    }
                    foreach (var target in targets) {
                        float value = 0f;
                        // The base stat excludes what auras have already added. Example: ratio 0.1
                        // with AttackDamage 550 and auraAtkDmg 50 gives 0.1 × 500 = 50. With
                        // isOwner the owner's stat is the base instead of the target's. UNKNOWN
                        // adds the flat ratio, and unlisted value targets add 0.
                        switch (buff.valueTarget) {

                            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.UNKNOWN:
                                value = (float)buff.effectRatio;
                                break;
                            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.AtkDmg:
                                if (buff.isOwner) {
                                    value = (float)buff.effectRatio * (owner.AttackDamage - owner.auraAtkDmg);
                                }
                                else {
                                    value = (float)buff.effectRatio * (target.AttackDamage - target.auraAtkDmg);
                                }
                                break;
                            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.MAXHP:
                                if (buff.isOwner) {
                                    value = (float)buff.effectRatio * (owner.MaxHP - owner.auraMaxHP);
                                }
                                else {
                                    value = (float)buff.effectRatio * (target.MaxHP - target.auraMaxHP);
                                }
                                break;
                            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Def:
                                if (buff.isOwner) {
                                    value = (float)buff.effectRatio * (owner.Defense - owner.auraDef);
                                }
                                else {
                                    value = (float)buff.effectRatio * (target.Defense - target.auraDef);
                                }
                                break;
                            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Rst:
                                if (buff.isOwner) {
                                    value = (float)buff.effectRatio * (owner.Resist - owner.auraRst);
                                }
                                else {
                                    value = (float)buff.effectRatio * (target.Resist - target.auraRst);
                                }
                                break;

                        }


                        // The value accumulates into the target's aura field for statTarget. Stat
                        // targets not listed here are ignored.
                        switch (buff.statTarget) {
                            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.AtkDmg:
                                target.auraAtkDmg += value;
                                break;
                            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.MAXHP:
                                target.auraMaxHP += value;
                                break;
                            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Def:
                                target.auraDef += value;
                                break;
                            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.Rst:
                                target.auraRst += value;
                                break;
                            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.PENETRATE_DEF:
                                target.auraPenentrateDef += value;
                                break;
                            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.PENETRATE_RST:
                                target.auraPenentrateRst += value;
                                break;
                            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.CRIT_PROB:
                                target.auraCritProb += value;
                                break;
                            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.CRIT_DMG:
                                target.auraCritDmg += value;
                                break;
                            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.DODGE:
                                target.auraDodge += value;
                                break;
                            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.HITRATE:
                                target.auraHitRate += value;
                                break;
                            case PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget.VAMP:
                                target.auraVamp += value;
                                break;
                        }
                    }
                }
            }
        }
        // Runs only after every aura has been added, so the max HP refresh sees the full totals.
        foreach (var unit in GetAllAliveUnits()) {
            unit.UpdateMaxHPAura();
        }
    }
    /// <summary>
    /// Buffs tracked under the ADDSTATE rule. The CurrentRule setter removes them from living units
    /// and empties the list when the rule changes.
    /// </summary>
    public List<BaseBuff> addbuffs = new List<BaseBuff>();
    /// <summary>
    /// Handles the continue purchase response. A failed response changes nothing, so the pause flag
    /// set by CheckContinuable stays on.
    /// </summary>
    void ResponsePlayerId(NetCommunicator.Response res)
    {
        if (res.IsSucceed)
        {
            if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.BATTLE ||
                  GlobalSceneManager.Shared.CurrentSceneType == SceneType.Dungeon ||
                  GlobalSceneManager.Shared.CurrentSceneType == SceneType.Secret) {
                BattleSceneController.isPause = false;
            }
            else if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.Soul) {
                SoulSceneController.isPause = false;
            }

            //활성화된 유닛쪽으로 파티클 효과 호출
            VFXDefinition unitVfxDef = LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_CONTINUE_UNIT");
            VFXDefinition bgVfxDef = LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_CONTINUE_BG");
            var bgVfx = VFXObject.NewGlobalPositionVFX(bgVfxDef, 1f, Vector2.zero, MovingCamera.Shared.transform);
            bgVfx.transform.SetLocalZ(500);

            int memberNumber = 0;
            int numberOfMember = 0;
            foreach (var hero in BattleContext.Shared.GetHeroes()) {
                hero.Resurrection();

                // Full HP is restored from the base max HP only when BaseProps exists.
                if (hero.BaseProps != null)
                    hero.CurrentHp = (float)hero.BaseProps.maxHp;

                PassiveSkillHandler.InvokeOtherAddstate(GlobalSettingData.Shared.ContinueBuffKey, hero, null, 1);
                // Heroes are lined up from the camera's left edge by index: index 0 at +240, 1 at
                // +160, 2 at +80 and 3 at +0.
                hero.PosX = MovingCamera.Shared.CameraScreen.LB().x + 80f * (3-memberNumber);

                var vfx = VFXObject.NewGlobalPositionVFX(unitVfxDef, 1f, Vector2.zero, hero.transform);
                vfx.transform.SetLocalZ(-50);

                // The leader's index goes to leaderNum, and the other heroes' indices fill
                // memberNum in order. Example: heroes [A, Leader, B] give leaderNum 1,
                // memberNum[0] = 0 and memberNum[1] = 2.
                if (hero.unitDefinition.key == PlayerInfo.Shared.LeaderUnitID) {
                    ActionBlockManager.Shared.leaderNum = memberNumber;
                    hero.battleUnitInfoUI.SetLeader(true);
                    hero.isLeader = true;
                }
                else {
                    ActionBlockManager.Shared.memberNum[numberOfMember++] = memberNumber;
                    hero.battleUnitInfoUI.SetLeader(false);
                    hero.isLeader = false;
                }

                memberNumber++;
            }

            // Living right-side units are pushed 1500 to the right unless move-locked, and all of
            // them lose their buffs and invulnerability.
            foreach (var enemy in GetUnits(BattleArmySide.RIGHT_SIDE)) {
                if (!enemy.IsMoveLock)
                    enemy.PosX += 1500f;
                enemy.BuffManager.ClearBuffs();
                enemy.isUnbeatable = false;
            }
            // Depths are recomputed on the next frame through Shared, after the revived heroes
            // have settled.
            MuInterval.NextFrameOnceUnique(() => {
                Shared.UpdateUnitZ();
            },false);
        }
    }
}
