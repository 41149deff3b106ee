/*
 * Runs the sister unit in battle, which switches between ground and air. The Variation setter
 * picks the ground run animation. Jump and Down swap the move, idle and cheer animations between
 * the ground and air sets and play a transition clip, with CurrentState at Moving until the clip's
 * finish callback sets Air or Ground and asks BattleContext to move the sister again. AdvanceTime
 * sets speed from the distance to the front line, then advances movement, the model, modifiers and
 * the floating name. MoveTo builds the path that movement follows.
 */
using System.Collections.Generic;
using UnityEngine;

public class SisterUnit : VillageUnit
{
	public enum SisterState
	{
		Air,
		Ground,
		Moving,
		Skill
	}

	public enum SisterVariation
	{
		SIS_DOG,
		SIS_FOREST,
		SIS_DESERT,
		SIS_SEA,
		SIS_VOLCANO,
		SIS_WINTER,
		SIS_CHRONOS
	}

	public SisterSkillDefinition sisDefinition;

	/// <summary>
	/// Starts on the ground; Moving marks a jump or landing clip that is still playing.
	/// </summary>
	private SisterState currentState = SisterState.Ground;

    public string idleAnimation = "idle";
    public string moveAnimation = "s00_run";
    public string cheerAnimation = "cheer";
	public string unitIdleAnim = "idle";
	public string unitMoveAnim = "s00_run";
	public string unitCheerAnim = "cheer";
	public string unitIdleAnimAir = "fly_idle";
	public string unitMoveForwardAnimAir = "fastfly";
	public string unitMoveBackwardAnimAir = "backfly";
	public string unitCheerAnimAir = "fly_idle";

	private SisterVariation variation;

	public GameObject lastName;

	/// <summary>
	/// Seconds since lastName appeared; the name object is destroyed at 2.
	/// </summary>
	private float makeTime;

	private VFXObject aura;

	public bool ismoving;

	public bool isEnemy;

	public SisterState CurrentState
	{
		get
		{
			return currentState;
		}
		set
		{
			currentState = value;
		}
	}

	public SisterVariation Variation
	{
		get
		{
			return variation;
		}
		set
		{
			variation = value;
			// SIS_CHRONOS has no case and takes the default s00_run.
			switch (variation)
			{
			case SisterVariation.SIS_DOG:
				unitMoveAnim = "s00_run";
				break;
			case SisterVariation.SIS_FOREST:
				unitMoveAnim = "s01_run";
				break;
			case SisterVariation.SIS_DESERT:
				unitMoveAnim = "s02_run";
				break;
			case SisterVariation.SIS_SEA:
				unitMoveAnim = "s03_run";
				break;
			case SisterVariation.SIS_VOLCANO:
				unitMoveAnim = "s04_run";
				break;
			case SisterVariation.SIS_WINTER:
				unitMoveAnim = "s05_run";
				break;
			default:
				unitMoveAnim = "s00_run";
				break;
			}
			// Written straight into moveAnimation, even when the air set is active.
			moveAnimation = unitMoveAnim;
		}
	}

	private static SisterUnit NewBaseGameObject(Transform parent, Vector3 position, string go_name)
	{
		GameObject go = new GameObject(go_name ?? "VallageUnit");
		go.transform.parent = parent;
		go.transform.localPosition = position;
		return go.AddComponent<SisterUnit>();
	}

	public static SisterUnit NewSister(string ani_prefab_name, string skin_texture_name, string weapon_category_name, string weapon_texture_name, Transform parent, Vector3 position, string go_name = null)
	{
		SisterUnit sisterUnit = NewBaseGameObject(parent, position, go_name);
		sisterUnit.SetVisual(ani_prefab_name, skin_texture_name, VillageFacedSide.UNKNOWN);
		sisterUnit.SetWeapon(weapon_category_name, weapon_texture_name);
		return sisterUnit;
	}

	/// <summary>
	/// Looks up the NPC definition by key, loads the texture at NPC/SC@ plus its TextureName with
	/// no weapon, and returns null when the key is unknown.
	/// </summary>
	public static SisterUnit NewSister(string keyname, Transform parent, Vector3 position)
	{
		SisterUnit result = null;
		NpcDefinition definition = LocalDatabase.Shared.GetDefinition<NpcDefinition>(keyname);
		if (definition != null)
		{
			result = NewSister(definition.Fbx, string.Format("NPC/SC@{0}", definition.TextureName), null, null, parent, position);
			result.Parts = definition.parts;
			result.transform.parent = parent;
			result.transform.localPosition = position;
		}
		return result;
	}

	private void Awake()
	{
		collisionType = LcCollisionType.VILLAGE_UNIT_CHARACTER;
	}

	private void Start()
	{
		UpdateBodyScale();
	}

	public override void AdvanceTime(float dt_sec)
	{
		// Enemy sisters measure to the foe side's front line, others to the player side's.
		float frontLineDistance = ((!isEnemy) ? (Mathf.Abs(base.transform.localPosition.x - BattleWorldManager.Shared.GetFrontLineX(BattleWorldManager.Shared.PlayerSide))) : (Mathf.Abs(base.transform.localPosition.x - BattleWorldManager.Shared.GetFrontLineX(BattleWorldManager.Shared.PlayerFoeSide))));
		// Within 500 units of the front line the speed is 192 per second, otherwise 960: a
		// distance of 300 gives 192 and 800 gives 960.
		MovePerSec = ((frontLineDistance < 500f) ? 192f : 960f);
		AdvanceMove(dt_sec);
		if (Fbx != null)
		{
			Fbx.AdvanceTime(dt_sec);
		}
		AdvanceModifiers(dt_sec);
		AdvanceName(dt_sec);
	}

	private void OnDestroy()
	{
		Free();
	}

	/// <summary>
	/// Replaces any current move sequence with a new one over dest_positions, repeated run_count
	/// times at the MovePerSec of this moment; a null array changes nothing.
	/// </summary>
	public void MoveTo(Vector2[] dest_positions, bool auto_direction = true, int run_count = 1, SisterUnitDelegate finish_handler = null)
	{
		if (dest_positions == null)
		{
			return;
		}
		base.MoveActor = new PatternActionManager();
		// When all moves finish, idle plays and finish_handler receives this unit.
		base.MoveActor.OnCompleteAllActions += delegate
		{
			Fbx.Play(idleAnimation);
            if (finish_handler != null)
            {
                finish_handler(this);
            }
		};
		PatternActionMoveSequence patternActionMoveSequence = new PatternActionMoveSequence(base.gameObject);
		patternActionMoveSequence.movePerSec = MovePerSec;
		patternActionMoveSequence.repeatMax = run_count;
		patternActionMoveSequence.positions = new List<Vector2>(dest_positions);
		if (auto_direction)
		{
			patternActionMoveSequence.OnBeforeAdvanceTime += delegate
			{
				// A positive x direction faces right; zero or negative faces left.
				if (patternActionMoveSequence.lastMoveDirection.x > 0f)
				{
					Fbx.UpdateSide(VillageFacedSide.FACED_RIGHT);
				}
				else
				{
					Fbx.UpdateSide(VillageFacedSide.FACED_LEFT);
				}
			};
		}
		base.MoveActor.Add(patternActionMoveSequence);
		base.MoveActor.ResetSequence();
		Fbx.Play(moveAnimation);
	}

	public override void PauseMove()
	{
		IsMoveActorPause = true;
		Fbx.Play(idleAnimation);
	}

	public override void ResumeMove()
	{
		IsMoveActorPause = false;
		// The move animation resumes only if a sequence exists and is not finished.
		if (base.MoveActor != null && !base.MoveActor.IsComplete)
		{
			Fbx.Play(moveAnimation);
		}
	}

	private void AdvanceName(float dt_sec)
	{
		if (lastName != null)
		{
			makeTime += dt_sec;
			if (makeTime >= 2f)
			{
				UnityEngine.Object.Destroy(lastName);
				lastName = null;
			}
		}
	}

	public void Jump()
	{
		// Already in the air, so only a new random move is requested.
		if (CurrentState == SisterState.Air)
		{
			BattleContext.Shared.MoveSisterInRandom(BattleContext.Shared.sister);
			return;
		}
		VFXDefinition definition = LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_SIS_COMMON_READY");
		if (definition != null)
		{
			// The aura sits on the body node; Down disposes it when landing.
			aura = VFXObject.NewGlobalPositionVFX(definition, 1f, Vector2.zero, Fbx.GetNode("body"));
			aura.transform.SetLocalZ(50f);
		}
		CurrentState = SisterState.Moving;
		// Clears the finish callbacks of the model and move sequence so an earlier completion
		// handler cannot fire during the jump.
		ResetFinishDelegate();
		HandleAfterJump();
		fbx.Play("jump", delegate
		{
			CurrentState = SisterState.Air;
			// After the jump clip, no new move is requested once the battle is ready for results.
			if (BattleController.Shared.CurrentState != BattleController.State.RESULT_READY)
			{
				BattleContext.Shared.MoveSisterInRandom(BattleContext.Shared.sister);
			}
		}, null, false);
	}

	public void Down()
	{
		// Already grounded, so only a new random move is requested.
		if (CurrentState == SisterState.Ground)
		{
			BattleContext.Shared.MoveSisterInRandom(BattleContext.Shared.sister);
			return;
		}
		aura.Dispose(true);
		CurrentState = SisterState.Moving;
		ResetFinishDelegate();
		HandleAfterDown();
		// After the landing clip the sister is grounded and always gets a new random move.
		fbx.Play("fly_down", delegate
		{
			CurrentState = SisterState.Ground;
			BattleContext.Shared.MoveSisterInRandom(BattleContext.Shared.sister);
		}, null, false);
	}

	public void HandleAfterJump()
	{
		moveAnimation = unitMoveForwardAnimAir;
		idleAnimation = unitIdleAnimAir;
		cheerAnimation = unitCheerAnimAir;
	}

	public void HandleAfterDown()
	{
		moveAnimation = unitMoveAnim;
		idleAnimation = unitIdleAnim;
		cheerAnimation = unitCheerAnim;
	}

	public void ResetFinishDelegate()
	{
		Fbx.ResetFinishDelegate();
		if (base.MoveActor != null)
		{
			base.MoveActor.ResetFinishDelegate();
		}
	}
}
