/*
 * Runs the PvP battle world as a scene-wide singleton. Awake claims the shared instance and sets
 * layer depths, Start wires effect groups and pools, and OnDestroy tears everything down and frees
 * the slot. Each AdvanceTime step updates printers, effects, projectiles, skills, drops and units,
 * then the background and UI. It also raises a damage multiplier as the battle runs on and, in a
 * live match, periodically sends accumulated battle effects over RPC. Units join through AddUnit
 * or SpawnUnitOnSide, which hook their death events; a finished death recalculates depths and
 * fires the side-wide defeat callbacks when a side is empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using LANDERA;
using Debug = UnityEngine.Debug;

public class RPvPWorldManager : BattleWorldManager 
{
	private static RPvPWorldManager _shared = null;

	public static RPvPWorldManager Shared
	{
		get { return _shared;}
	}
	public override Transform WorldRootLayer
	{
		get { return tmLayerBattleUnit.parent; }
	}





	public override RunState CurrentRunState
	{
		get { return currentRunState; }
		set
		{
			currentRunState = value;
		}
	} 





	void Awake()
	{
		// A second instance throws; Dispose and DisposeSharedObject clear _shared so a later
		// instance can register.
		if (_shared != null)
			throw new Exception();

		_shared = this;


		PlayerSide = BattleArmySide.LEFT_SIDE;

		// Each layer gets its own depth, with the background at 1000, well apart from the others.
		tmLayerBattleUnit.SetLocalZ(0f);
		tmLayerVfx.SetLocalZ(-150f);
		tmLayerProjectile.SetLocalZ(0f);
		tmLayerBg.SetLocalZ(1000f);





	}
	float battletime = 0f;
	float messageTime = 0;
	public Dictionary<long, float[]> battleeffects = new Dictionary<long, float[]>();
	float increaseTime = 10.0f;

	void Start()
	{
		RegisterToSceneSharedObjectManager();

		SkillProjectile.tmProjectileGroup = tmLayerProjectile;
		VFXObject.tmVFXGroup = tmLayerVfx;



		slideEffectManager = new SlideEffectManager();

		InitPool();

		// Resets the damage multiplier that AdvanceTime raises over the course of a battle.
		BattleSettingData.Shared.damage_revise_time = 1f;
		foreach (var elem in PlayerInfo.Shared.party)
		{
			elem.GetResult(false);
		}
	}
	public override void RunOnAdvanceTime(float e)
	{
		base.RunOnAdvanceTime(e);
	}
	public override void AdvanceTime(float dt_sec)
	{
		// UNKNOWN pauses the whole world; Reset passes through it before calling Run.
		if (CurrentRunState == RunState.UNKNOWN)
			return;





		// Iterates a copy so printers that leave the active list during their update do not
		// disturb the loop.
		var items = BattleEffectNumericPrinter.pool.ActiveList.Clone();
		foreach(var elem in items) 
			elem.AdvanceTime(dt_sec);

		VFXObject.AdvanceVFXs(dt_sec);
		SkillProjectile.AdvanceSkillProjectiles(dt_sec);
		CharacterSkillRunner.AdvanceSkillRunner(dt_sec);
		BattleDropItem.AdvanceActiveItems(dt_sec);



		AdvanceUnit(dt_sec);



		if (ParallaxBgManager.Shared != null) 
			ParallaxBgManager.Shared.AdvanceTime(dt_sec);

		if (BattleUiManager.Shared != null)
			BattleUiManager.Shared.AdvanceTime(dt_sec);
		
		// After 60 s of battle the multiplier grows 1.25 times every 10 s. Because increaseTime
		// starts at 10, the first boost comes on the first step past 60 s: 1.25, then 1.5625 near
		// 70 s, about 1.95 near 80 s.
		battletime += dt_sec;
		if(battletime >= 60)
		{
			increaseTime += dt_sec;
			if(increaseTime >= 10)
			{
				increaseTime = 0f;
				BattleSettingData.Shared.damage_revise_time *= 1.25f;
			}
		}

		RunOnAdvanceTime(dt_sec);

		if (slideEffectManager != null)
			slideEffectManager.AdvanceTime(dt_sec);

		// Messages are only exchanged while the controller is running or paused.
		if (RPvPController.Shared.CurrentState == BattleController.State.RUNNING 
			|| RPvPController.Shared.CurrentState == BattleController.State.PAUSE)
			AdvanceMessages(dt_sec);


	}

	void OnDestroy()
	{
        // Static skill, projectile, effect and drop lists are cleared before this manager and its
        // pool are disposed.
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
	public override void Reset()
	{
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
		set { friend = value; }
	}
	public override bool IsPlayerSide(BattleUnit u){ return u.ArmySide == PlayerSide; }

	public override void ClearDeads()
	{
		// Removes dead monsters in place: i counts the original number of entries while c advances
		// only past kept ones. E.g. [alive, dead monster, alive] keeps index 0, removes at 1, then
		// checks the shifted unit at 1.
		var c = 0;
		var i = 0;
		var e = units.Count;
		while (i < e)
		{
			i++;

			var unit = units[c];
			if (!unit.IsAlive && unit.IsMonster)
			{
				units.RemoveAt(c);
				DestroyUnit(unit);
			}
			else
			{
				c++;
			}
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
		// A repeated add returns early, so the death handlers are not subscribed again.
		if (units.Contains(u))
			return;

		u.OnBeganDead += HandleUnitBeganDead;
		u.OnEndedDead += HandleUnitEndedDead;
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
		// Living units on each side are stacked 100 apart in list order and corpses 50 apart: left
		// living at −150, −50, 50…, left corpses from 250, right living from −100, right corpses
		// from 200.
		var left_z = (-150f);
		var right_z = (-100f);
		var left_dz = (100f);
		var right_dz = (100f);
		var left_corpse_z = 400f + left_z;
		var right_couprse_z = 300f + right_z;
		var corpse_dz = (50f);

		foreach (var elem in units)
		{
			switch (elem.ArmySide)
			{
				case BattleArmySide.LEFT_SIDE:
				if (elem.IsDead)
				{
					elem.Z = left_corpse_z;
					left_corpse_z += corpse_dz;
				}
				else
				{
					elem.Z = left_z;
					left_z += left_dz;
				}
				break;
				case BattleArmySide.RIGHT_SIDE:
				if (elem.IsDead)
				{
					elem.Z = right_couprse_z;
					right_couprse_z += corpse_dz;
				}
				else
				{
					elem.Z = right_z;
					right_z += right_dz;
				}
				break;
			}
		}
	}
	public override BattleUnit SpawnUnitOnSide(BattleUnit u, BattleArmySide side, string party_id)
	{
		// A null unit is replaced with a new one, so a unit is always added and returned.
		if (u == null)
			u = BattleUnit.New(BattleArmySide.UNKNOWN);

		u.ArmySide = side;
		u.PartyID = party_id;



		var pos_x = 0f;
		// The unit spawns at the camera's screen edge for its side; an UNKNOWN side leaves x at 0.
		switch (side)
		{
			case BattleArmySide.LEFT_SIDE:
			pos_x = ScreenHelper.Shared.CameraScreenLeft;
			break;
			case BattleArmySide.RIGHT_SIDE:
			pos_x = ScreenHelper.Shared.CameraScreenRight;
			break;
		}

		u.Position = new Vector2(pos_x, -152f);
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

	void AdvanceUnit(float dt_sec)
	{
		// Iterates a copy because destroyed units are removed from units during the loop.
		var items = units.ToArray();
		foreach (var elem in items)
		{
			// Dead units are not advanced but are still checked for destruction.
			if (!elem.IsDead)
				elem.AdvanceTime(dt_sec);

			if (elem.ShouldDestroy)
			{
				if (IsPlayerSide(elem))
				{
					// Player-side units are removed only when ownerUniqueID is not -1; others stay
					// in the list.
					if(elem.ownerUniqueID != -1)
					{
						units.Remove(elem);
						DestroyUnit(elem);
					}

				}
				else
				{
					units.Remove(elem);
					DestroyUnit(elem);
					continue;
				}
			}
		}

		CalculateHeightOfHPGuage();
	}
	void DestroyUnit(BattleUnit u)
	{
		// Pooled units go back to their pool; others are disposed.
		var pool_item = u.gameObject.GetPoolItem();
		if (pool_item != null)
		{
			pool_item.Release();
		}
		else
		{
			u.Dispose();
		}
	}
	void ClearAllUnits()
	{
		for (int i = 0, c = units.Count ; i < c ; i++)
		{
			var item = units[i];
			DestroyUnit(item);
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
			AudioManager.Shared.Play(u.CharacterDefinition.deadSfxKey, false);

		RunOnBeganUnitDead(u);
	}
	void HandleUnitEndedDead(BattleUnit u)
	{
		UpdateUnitZ();




		if (IsPlayerSide(u))
		{
			// Counts living heroes not flagged isEnemy. The unit is then removed, and when that
			// count is zero the BGM fades and the all-dead callback runs.
			var non_dead_units = 0;
			foreach (var elem in units)
			{
				if (elem.IsDead == false && elem.IsHero && !elem.isEnemy)
					non_dead_units++;
			}

			units.Remove(u);
			RunOnDeadPlayerUnit(u);

			Debug.Log("non_dead_units : " + non_dead_units);
			if (non_dead_units == 0)
			{
				var bgm = AudioManager.Shared.GetBGM();
				if (bgm != null)
				{
					bgm.FadeOut(BattleSettingData.Shared.BattleBgmFadeoutDurationSec);
				}
				RunOnAllPlayerDead();
			}
		}
		else
		{
			RunOnDeadPlayerFoeUnit(u);
			// The foe side ends once GetUnits for that side returns none.
			int player_foe_left = GetUnits(PlayerFoeSide, true).Count;
			if (player_foe_left == 0)
				RunOnAllPlayerFoeDead();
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

	void AdvanceMessages(float dt_sec)
	{

		if (LANDERA.Multi.MultiManager.MultiState != EMULTI_STATE.PLAYING)
			return;

		// Every raidTime seconds, one RPC per tracked unit sends its three accumulated values and
		// current HP, then all three are zeroed for the next period.
		messageTime += dt_sec;
		if(messageTime >= BattleSettingData.Shared.raidTime)
		{
			messageTime = 0f;

			foreach(var elem in battleeffects.Keys)
			{
				var unit = BattleWorldManager.Shared.GetUnit(elem);

				// A unit no longer in the world sends 999999 as its first value and 0 as HP.
				if(unit == null)
				{
					// Writing into the float arrays does not modify the dictionary, so enumerating
					// Keys stays valid; each array needs at least three entries.
					battleeffects[elem][0] = 999999;
					LANDERA.Multi.MultiManager.SendRPC(LANDERA.Multi.RPCMessage.Build("RPC_Handle_BattleEffect", elem, battleeffects[elem][0], battleeffects[elem][1], battleeffects[elem][2], 0f), false);
					continue;
				}

				if(!unit.IsAlive)
					battleeffects[elem][0] = 999999;

				LANDERA.Multi.MultiManager.SendRPC(LANDERA.Multi.RPCMessage.Build("RPC_Handle_BattleEffect", elem, battleeffects[elem][0], battleeffects[elem][1], battleeffects[elem][2], unit.CurrentHp), false);
			}

			foreach(var elem in battleeffects.Keys)
			{
				battleeffects[elem][0] = 0f;
				battleeffects[elem][1] = 0f;
				battleeffects[elem][2] = 0f;
			}
		}
	}
}
