/*
 * Flies an arrow in an arc. Run fixes a horizontal distance, then X moves linearly over
 * flyingDurationSec while Y eases up by FlyHeight in the first half. AdvanceMove then switches Y
 * to an ease-in drop toward -152 for the remaining time. The arrow's rotation follows its
 * frame-to-frame movement. Setup can preset the distance from a SELF reach position, and Run keeps
 * a preset value. Ground contact snaps y to -130.
 */
using System.Collections;
using UnityEngine;

public class SkillProjectile_arrow : SkillProjectile_flyObject
{
	private enum FlyState
	{
		UP	,
		DOWN	,
	}

	public float flyingDurationSec = 1f;
	public float flyingHeightUnit = 1f;

	/// <summary>
	/// Zero means the distance is not chosen yet, and Run then picks it.
	/// </summary>
	private float targetDistance;
	private InterpolateFloatE ipX = new InterpolateFloatE();
	private InterpolateFloatE ipY = new InterpolateFloatE();
	private Vector2 prevPosition;

	private FlyState currentFlyState;

	public override void AdvanceCollider(float dt_sec)
	{
		base.AdvanceCollider(dt_sec);
	}

	/// <summary>
	/// flying.height is in hundreds, so 1.5 gives 150 units of rise.
	/// </summary>
	public float FlyHeight { get { return flyingHeightUnit * 100f; } }

	public override void AdvanceMove(float dt_sec)
	{
		// Replaces the parent's velocity-based movement entirely; the base is not called.
		if (ShouldDead || CurrentLiveState != LiveState.ALIVE)
			return;

		prevPosition = Position;

		ipX.AdvanceTime(dt_sec);
		ipY.AdvanceTime(dt_sec);

		switch(currentFlyState)
		{
		case FlyState.UP:
			if (ipY.IsFinished){
				currentFlyState = FlyState.DOWN;
				ipY.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseInCirc);
				ipY.begin = Position.y;
				ipY.end = -152f;
				// The descent lasts whatever time is left, so a duration of 1 with 0.52 elapsed
				// gives 0.48 seconds. Advancing by 0 makes the value reflect the new begin in this
				// frame.
				ipY.ResetTime(flyingDurationSec - ElapsedSec);
				ipY.AdvanceTime(0);
			}

			Position = new Vector2(ipX.value, ipY.value);
			break;
		
		case FlyState.DOWN:
			Position = new Vector2(ipX.value, ipY.value);
			break;

		default:
			break;
		}

		// Rotates only on real movement, since a zero delta has no direction.
		if ( ShouldDead == false && Position != prevPosition){
		 	Vector2 move_dir = (Position-prevPosition).normalized;
			UpdateProjectileRotation(move_dir);
		}
	}
	
	public override void AdvanceTime (float dt_sec)
	{
		base.AdvanceTime(dt_sec);
	}
	
	public override void ApplyScaleAniValue (Vector2 scale)
	{
		base.ApplyScaleAniValue (scale);
	}
	
	public override void Dispose()
	{
		base.Dispose();
	}
	
	protected override void HandleOnCollideGroundCollision (SkillProjectileCollider c)
	{
		base.HandleOnCollideGroundCollision (c);
		Position = new Vector2(Position.x, -130f);
	}
	
	protected override void HandleOnColliderHit (SkillProjectileCollider c, BattleUnit u)
	{
		base.HandleOnColliderHit (c, u);
	}
	
	public override void Run (float lifetime, Vector2 pos)
	{
		base.Run (lifetime, pos);

		//타겟 결정.
		BattleUnit target = GetSkillTaret ();
		// With no target, the arrow flies 240 units in the army side's direction. Otherwise it
		// covers the gap to the target's PosX.
		if (targetDistance == 0f)
		{
			if (target == null)
			{
				targetDistance = 240f*UnitSnapshot.ArmySideDirectionValue;
			}
			else
			{
				targetDistance = target.PosX - pos.x;
			}
		}
		
		ipX.easingFunc = Interpolate.Ease(Interpolate.EaseType.Linear);
		ipX.begin = Position.x;
		ipX.end = ipX.begin + targetDistance;
		ipX.ResetTime(flyingDurationSec);
		
		ipY.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCirc);
		ipY.begin = Position.y;
		ipY.end = Position.y + FlyHeight;
		ipY.ResetTime(flyingDurationSec/2);
		
		currentFlyState = FlyState.UP;
	}

	public override void Setup (SkillCodeHandler code_handler, SkillProjectileDefinition definition)
	{
		base.Setup (code_handler, definition);
		
		SkillCodeHandler_defaultProjectileFire ch_df = code_handler as SkillCodeHandler_defaultProjectileFire;
		// A nonzero reach x set here makes Run skip the target lookup.
		if(ch_df.reachPosType == SkillReachPosType.SELF)
		{
			targetDistance = ch_df.ReachPosition.x;
		}
	}


	/// <summary>
	/// Values must be boxed floats, because they are cast directly.
	/// </summary>
	protected override void ParseProps (Hashtable props)
	{
		base.ParseProps (props); 
		foreach (object key in props.Keys)
		{
			string key_string = key as string;
			switch(key_string)
			{
			case "flying.duration" :
				flyingDurationSec = (float) props[key_string];
				break;
			case "flying.height" :
				flyingHeightUnit = (float) props[key_string];
				break;
			}
		}
	}
}
