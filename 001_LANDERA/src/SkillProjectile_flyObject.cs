/*
 * A projectile base class that adds frame physics and a death sequence. AdvanceTime scales dt by
 * motion speed and pushes the caster by moveSpeed while it touches no foes. It then advances
 * elapsed time, movement, collider and VFX in that order. Once ShouldDead is set, the state goes
 * ALIVE, DIEING, DEAD, playing a fade or wait animation if one was defined. AdvanceMove adds
 * accel, sideways foe gravity and downward ground gravity to velocity, applies brake as a
 * fractional slowdown, then lets the base move.
 */
using System.Collections;
using UnityEngine;

public class SkillProjectile_flyObject : SkillProjectile
{
	private float gravityGround;
	private float gravityFoe;
	private FadeAni deadFadeAni;
	/// <summary>
	/// When false, y is floored at -153 and ground contact force-kills the projectile.
	/// </summary>
	private bool isGroundOk=true;
	private float accel;
	private float brake;
	private bool isAutorotation;

	public SkillProjectile_flyObject() {}
	
	public override void Dispose ()
	{
		if(deadFadeAni!=null) {
			deadFadeAni.Dispose();
		}
		deadFadeAni = null;
		base.Dispose();
	}

	public override void Setup (SkillCodeHandler code_handler, SkillProjectileDefinition definition)
	{
		base.Setup (code_handler, definition);
	}
	
	public override void AdvanceTime (float dt_sec)
	{
		// Scaled first, so motion speed affects movement, lifetime and the fade alike.
		dt_sec *= GetMotionSpeed();
		
		//유닛 아동
		if( moveSpeed != 0f && UnitSnapshot.Unit != null && UnitSnapshot.Unit.IsAlive && !UnitSnapshot.Unit.IsMoveLock )
		{
			if( UnitSnapshot.Unit.ArmySide == BattleArmySide.LEFT_SIDE ) 
			{
				if ( UnitSnapshot.Unit.collisionFoes.Count == 0 )
				{
					// moveSpeed is applied per frame without dt. Left-side units move +x and
					// right-side units move -x.
					UnitSnapshot.Unit.PosX += moveSpeed;
				}
			}
			else if ( UnitSnapshot.Unit.ArmySide == BattleArmySide.RIGHT_SIDE ) 
			{
				if(UnitSnapshot.Unit.collisionFoes.Count == 0 )
				{
					UnitSnapshot.Unit.PosX -= moveSpeed;
				}
			}
		}

		AdvanceElapsedTime(dt_sec);
		AdvanceMove(dt_sec);
		AdvanceCollider(dt_sec);
		VFXObject.AdvanceVFXSpawn(this, dt_sec);
		
		switch( CurrentLiveState )
		{
		case LiveState.ALIVE:
			if(CheckLifetimeOver() == false)
			{
				AdvanceScaleAni(dt_sec);
				DispatchScaleAniFin();
			}
			
			if(ShouldDead)
			{
				CurrentLiveState = LiveState.DIEING;
				
				// Without dead.fade or dead.wait, the next DIEING tick goes straight to DEAD.
				if(deadFadeAni != null){
					deadFadeAni.SetupAnimation(ProjectileCollider.gameObject, Interpolate.EaseType.EaseOutCubic);
					deadFadeAni.OnFinished = ()=>
					{
						deadFadeAni.Dispose();
						deadFadeAni = null;
						
						CurrentLiveState = LiveState.DEAD;
					};
				}
			}
			break;
			
		case LiveState.DIEING:
			if(deadFadeAni != null)
			{
				deadFadeAni.AdvanceTime(dt_sec);
			}
			else
			{
				CurrentLiveState = LiveState.DEAD;
			}
			break;
			
		default:
			break;
		}
	}
	
	protected override void ParseProps (Hashtable props)
	{
		base.ParseProps (props);
		foreach (object key in props.Keys)
		{
			string key_string = key as string;
			switch(key_string)
			{
			case "g.ground" :
				gravityGround = (float) props[key_string];
				break;
				
			// g.foe and accel get the army direction applied only if UnitSnapshot exists when
			// props are parsed.
			case "g.foe" :
				gravityFoe = (float) props[key_string];
				if(UnitSnapshot != null){
					gravityFoe *= UnitSnapshot.ArmySideDirectionValue;
				}
				break;
				
			case "dead.fade":
				deadFadeAni = new FadeAni();
				deadFadeAni.fadingDurationSec = (float) props[key_string];
				break;
				
			// dead.fade and dead.wait share one field, so whichever key is enumerated last wins.
			case "dead.wait":
				deadFadeAni = new FadeAni();
				deadFadeAni.actType = FadeAni.ActType.WAIT;
				deadFadeAni.fadingDurationSec = (float) props[key_string];
				break;
				
			case "accel":
				accel = (float) props[key_string];
				if(UnitSnapshot != null){
					accel *= UnitSnapshot.ArmySideDirectionValue;
				}
				break;
			
			case "brake":
				brake = (float) props[key_string];
				break;
				
			case "ground.ok":
				isGroundOk = (bool) props[key_string];
				break;

			case "autorotation":
				isAutorotation = (bool) props[key_string];
				break;
			}
		}
	}
	
	public override void AdvanceMove (float dt_sec)
	{
		if(CurrentLiveState != LiveState.ALIVE) {
			return;
		}
		
		velocity +=  MoveDirection * (accel * dt_sec);
		velocity +=  new Vector2(gravityFoe * dt_sec, 0f);
		velocity +=  new Vector2(0, -1f * (gravityGround * dt_sec));
		
		// Brake 2 at dt 0.1 gives a rate of 0.2, which keeps 80% of the power. Rates of 1 or more
		// stop the projectile at 0, and negative brake is skipped.
		float brakeRate = brake * dt_sec;
		if(brakeRate >= 0f)
			VelocityPower = Mathf.Max(0f, VelocityPower - (VelocityPower * brakeRate));
		
		base.AdvanceMove(dt_sec);		
		if(isGroundOk == false)
		{
			Position = new Vector2(Position.x, Mathf.Max(Position.y, -153f));
		}
		
		if( isAutorotation && ProjectileCollider != null ) {
			UpdateProjectileRotation(MoveDirection);
		}
	}
	
	protected void UpdateProjectileRotation(Vector2 move_dir)
	{
		ProjectileCollider.transform.rotation = Quaternion.Euler(0f, 0f, KyExtension.ToDegree(move_dir));
	}
	
	protected override void HandleOnCollideGroundCollision (SkillProjectileCollider c)
	{
		// The ground hit is recorded at y -152 whatever the actual height is.
		Vector2 ground_position = new Vector2(Position.x, -152f);
		hitDatas.Add(new HitData(){ hitType = HitType.GROUND, position = ground_position});
		if(isGroundOk == false)
		{
			ProjectileCollider.isForceFinished = true;
			shouldForceDead = true;
			DispatchOnHit(ProjectileCollider, null);
		}
	}
	
}
