/*
 * Battle world for soul-mode fights. A single instance is set in Awake and cleared on dispose; it
 * owns the unit list and steps every battle system each frame while RUNNING. World rules run only
 * when both the stage and the battle controller are running, and the damage multiplier ramps up
 * after a minute. Units enter through SpawnUnitOnSide/AddUnit, which hook their death events, and
 * leave through the death handlers, AdvanceUnit, ClearDeads or Reset, going back to their pool or
 * being disposed.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoulWorldManager : BattleWorldManager
{
	private float battletime;

	/// <summary>
	/// Starts at 10, so the first ramp happens on the first tick after battletime reaches 60
	/// seconds.
	/// </summary>
	private float increaseTime = 10.0f;

	private static SoulWorldManager _shared = null;
	public static SoulWorldManager Shared { get { return _shared; } }

	public override Transform WorldRootLayer { get { return tmLayerBattleUnit.parent; } }

	public override RunState CurrentRunState
	{
		get
		{
			return currentRunState;
		}
		set
		{
			currentRunState = value;
		}
	}

	void Awake()
	{
		// A second live instance throws; Dispose and DisposeSharedObject clear _shared so a later
		// scene can create a new one.
		if (_shared != null)
			throw new System.Exception();
		_shared = this;

		PlayerSide = BattleArmySide.LEFT_SIDE;

		tmLayerBattleUnit.SetLocalZ(0.0f);
		tmLayerVfx.SetLocalZ(-150.0f);
		tmLayerProjectile.SetLocalZ(0.0f);
		tmLayerBg.SetLocalZ(1000.0f);
	}

	void Start()
	{
		RegisterToSceneSharedObjectManager();

		SkillProjectile.tmProjectileGroup = tmLayerProjectile;	// .Clear() is called at OnDestroy()
		VFXObject.tmVFXGroup = tmLayerVfx;
		slideEffectManager = new SlideEffectManager();

		InitPool();

		// The damage multiplier restarts at 1 when the world starts, and AdvanceTime grows it.
		BattleSettingData.Shared.damage_revise_time = 1.0f;
		foreach(var character in PlayerInfo.Shared.party)
		{
			character.GetResult(false);
		}
	}


	public override void RunOnAdvanceTime(float e)
	{
		base.RunOnAdvanceTime(e);
	}

	public override void AdvanceTime(float dt_sec)
	{
		if (CurrentRunState != RunState.RUNNING)
			return;

		System.Collections.Generic.List<BattleEffectNumericPrinter> printers = BattleEffectNumericPrinter.pool.ActiveList.Clone();
		foreach (BattleEffectNumericPrinter printer in printers)
		{
			printer.AdvanceTime(dt_sec);
		}

		VFXObject.AdvanceVFXs(dt_sec);
		SkillProjectile.AdvanceSkillProjectiles(dt_sec);
		CharacterSkillRunner.AdvanceSkillRunner(dt_sec);
		BattleDropItem.AdvanceActiveItems(dt_sec);
		AdvanceUnit(dt_sec);
		if (BattleController.Shared != null && BattleFlowManager.Shared.StageManager.CurrentRunState == BattleStageManager.RunState.RUNNING
			&& BattleController.Shared.CurrentState == BattleController.State.RUNNING)
		{
			AdvanceWorldRule(dt_sec);
		}
		if (ParallaxBgManager.Shared != null)
			ParallaxBgManager.Shared.AdvanceTime(dt_sec);
		if (BattleUiManager.Shared != null)
			BattleUiManager.Shared.AdvanceTime(dt_sec);

		battletime += dt_sec;
		// battletime only accumulates while RUNNING. Once it passes 60 s, the multiplier is
		// multiplied by 1.25 right away and then every further 10 s: 1.25, 1.5625, about 1.95.
		if (battletime >= 60f)
		{
			increaseTime += dt_sec;
			if (increaseTime >= 10f)
			{
				increaseTime = 0;
				BattleSettingData.Shared.damage_revise_time *= 1.25f;
			}
		}

		RunOnAdvanceTime(dt_sec);

		if (slideEffectManager != null)
		{
			slideEffectManager.AdvanceTime(dt_sec);
		}
	}

	void OnDestroy()
	{
		CharacterSkillRunner.ClearAll();
		SkillProjectile.ClearAll();
		VFXObject.ClearAll();
		BattleDropItem.ClearActiveItems();

		Dispose();
		DisposePool();
	}

	protected override void Dispose()
	{
		base.Dispose();
		_shared = null;
	}

	public override void Run()
	{
		CurrentRunState = RunState.RUNNING;
	}

	/// <summary>
	/// 처음 상태로 되돌린다.
	/// </summary>
	public override void Reset()
	{
		// Destroys all units and returns to RUNNING; battletime and the multiplier are left as
		// they are.
		CurrentRunState = RunState.UNKNOWN;
		ClearAllUnits();
		Run();
	}

	public override BattleArmySide PlayerFoeSide
	{
		get
		{
			if (PlayerSide == BattleArmySide.LEFT_SIDE)
				return BattleArmySide.RIGHT_SIDE;
			else
				return BattleArmySide.LEFT_SIDE;
		}
	}

	public override List<BattleUnit> Units
	{
		get { return units; }
	}

	public override BattleUnit Friend
	{
		get { return friend; }
		set { friend = value;  }
	}

	public override bool IsPlayerSide(BattleUnit u)
	{
		return u.ArmySide == PlayerSide;
	}

	public override void ClearDeads()
	{
		// i counts the original entries while k is the current slot. k advances only when a unit
		// is kept, because RemoveAt shifts later units down. For [alive, deadMonster, alive], the
		// third unit is checked at index 1. Dead non-monster units stay.
		int referenceCount = this.units.Count;
		int i = 0, k = 0;
		while (i < referenceCount)
		{
			++i;
			BattleUnit unit = this.units[k];
			if (unit.IsAlive == false && unit.IsMonster)
			{
				this.units.RemoveAt(k);
				DestroyUnit(unit);
			}
			else
				++k;
		}
	}

	public override void RunOnAddedUnit(BattleUnit e)
	{
		base.RunOnAddedUnit(e);
	}

	public override void RunOnRemovedUnit(BattleUnit e)
	{
		base.RunOnRemovedUnit(e);
	}

	public override void AddUnit(BattleUnit u)
	{
		if (units.Contains(u))
			return;

		try
		{
			// Unsubscribing first keeps each handler attached only once if the unit was hooked
			// before; any exception from the removal is ignored.
			u.OnBeganDead -= HandleUnitBeganDead;
		}
		catch
		{
		}
		try
		{
			u.OnEndedDead -= HandleUnitEndedDead;
		}
		catch
		{
		}
		u.OnBeganDead += HandleUnitBeganDead;
		u.OnEndedDead += HandleUnitEndedDead;
		// The unit is reparented to the unit layer with its transform reset, and Z is then
		// restacked for every unit.
		u.transform.parent = tmLayerBattleUnit;
		u.transform.Reset();
		units.Add(u);
		UpdateUnitZ();

		RunOnAddedUnit(u);
	}

	public override void RemoveUnit(BattleUnit u)
	{
		units.Remove(u);
		UpdateUnitZ();
		RunOnRemovedUnit(u);
	}

	public override void UpdateUnitZ()
	{
		// Z is assigned in list order per side: living left units get -150, -50, 50…, living right
		// units -100, 0, 100…, dead left units 250, 300… and dead right units 200, 250….
		float livingLeftZ = -150.0f;
		float livingRightZ = -100.0f;
		float deadLeftZ = 400.0f + livingLeftZ;
		float deadRightZ = 300.0f + livingRightZ;

		foreach (BattleUnit u in units)
		{
			switch (u.ArmySide)
			{
			case BattleArmySide.LEFT_SIDE:
				if (u.IsDead)
				{
					u.Z = deadLeftZ;
					deadLeftZ += 50.0f;
				}
				else
				{
					u.Z = livingLeftZ;
					livingLeftZ += 100.0f;
				}
				break;
			case BattleArmySide.RIGHT_SIDE:
				if (u.IsDead)
				{
					u.Z = deadRightZ;
					deadRightZ += 50.0f;
				}
				else
				{
					u.Z = livingRightZ;
					livingRightZ += 100.0f;
				}
				break;
			default:
				break;
			}
		}
	}

	public override BattleUnit SpawnUnitOnSide(BattleUnit u, BattleArmySide side, string party_id)
	{
		// A missing unit is created with an UNKNOWN side and then given the requested side; any
		// other side leaves posX at 0 instead of a screen edge.
		if (u == null)
			u = BattleUnit.New(BattleArmySide.UNKNOWN);
		u.ArmySide = side;
		u.PartyID = party_id;

		float posX = 0.0f;
		switch (side)
		{
		case BattleArmySide.LEFT_SIDE:
			posX = ScreenHelper.Shared.CameraScreenLeft;
			break;
		case BattleArmySide.RIGHT_SIDE:
			posX = ScreenHelper.Shared.CameraScreenRight;
			break;
		}
		u.Position = new UnityEngine.Vector2(posX, -152.0f);
		AddUnit(u);
		return u;
	}

	public override void RunOnAllPlayerDead()
	{
		base.RunOnAllPlayerDead();
	}

	public override void RunOnAllPlayerFoeDead()
	{
		base.RunOnAllPlayerFoeDead();
	}

	public override void RunOnDeadPlayerUnit(BattleUnit e)
	{
		base.RunOnDeadPlayerUnit(e);
	}

	public override void RunOnDeadPlayerFoeUnit(BattleUnit e)
	{
		base.RunOnDeadPlayerFoeUnit(e);
	}

	private void AdvanceUnit(float dt_sec)
	{
		// The loop runs over an array taken beforehand, because units are removed from the list
		// inside it.
		var u_array = units.ToArray();

		foreach (BattleUnit u in u_array)
		{
			if (u.IsDead == false)
			{
				u.AdvanceTime(dt_sec);
			}

			// Units flagged for destruction are removed and destroyed, except player-side units
			// whose ownerUniqueID is -1, which stay in the list.
			if (u.ShouldDestroy)
			{
				if (IsPlayerSide(u))
				{
					if (u.ownerUniqueID != -1) // summon
					{
						units.Remove(u);
						DestroyUnit(u);	
					}
				}
				else
				{
					units.Remove(u);
					DestroyUnit(u);
					continue;
				}

			}
			
		}

		CalculateHeightOfHPGuage();
	}

	/// <summary>
	/// Pooled objects are released back to their pool; all others are disposed.
	/// </summary>
	private void DestroyUnit(BattleUnit u)
	{
		GameObjectPoolItem poolItem = u.gameObject.GetPoolItem();
		if (poolItem != null)
		{
			poolItem.Release();
		}
		else
		{
			u.Dispose();
		}
	}

	private void ClearAllUnits()
	{
		// Every unit is destroyed first and the list is cleared once afterwards, so no element is
		// removed while indexing.
		int n = units.Count;
		for (int i = 0; i < n; ++i)
		{
			var u = units[i];
			DestroyUnit(u);
		}
		units.Clear();
	}

	public override void RunOnBeganUnitDead(BattleUnit e)
	{
		base.RunOnBeganUnitDead(e);
	}

	void HandleUnitBeganDead(BattleUnit u)
	{
		if (u.CharacterDefinition.deadSfxKey != null)
			AudioManager.Shared.Play(u.CharacterDefinition.deadSfxKey);
		RunOnBeganUnitDead(u);
	}

	void HandleUnitEndedDead(BattleUnit u)
	{
		UpdateUnitZ();

		if (IsPlayerSide(u))
		{
			// Living, non-enemy heroes are counted over the list before u is removed from it.
			int playerLeftUnits = 0;
			foreach (var player in units)
			{
				if (!player.IsDead && player.IsHero && !player.isEnemy)
					playerLeftUnits++;
			}

			units.Remove(u);

			RunOnDeadPlayerUnit(u);
			// When none are left and CheckContinuable for the current chapter is false, the BGM
			// fades out and the all-player-dead event fires.
			if (playerLeftUnits == 0)
			{
				if (CheckContinuable(SoulSelectUI.chapterID) == false)
				{
					AudioContext bgm = AudioManager.Shared.GetBGM();
					if (bgm != null)
					{
						bgm.FadeOut(BattleSettingData.Shared.BattleBgmFadeoutDurationSec);
					}
					RunOnAllPlayerDead();
				}
			}
		}
		else
		{
			// Foe units are not removed here; AdvanceUnit drops them once ShouldDestroy is set,
			// and ClearDeads drops dead monsters.
			RunOnDeadPlayerFoeUnit(u);
			int n = GetUnits(PlayerFoeSide, true).Count;
			if (n == 0)
			{
				RunOnAllPlayerFoeDead();
			}
		}
	}

	public override void RegisterToSceneSharedObjectManager()
	{
		SceneSharedObjectManager.Register(this);
	}

	public override void DisposeSharedObject()
	{
		_shared = null;
	}
}
