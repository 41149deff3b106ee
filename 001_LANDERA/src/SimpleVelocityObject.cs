/*
 * Moves a 2D point one dt at a time, using velocity, linear damping and gravity. It also turns an
 * angle with its own damped angular velocity.
 */
using UnityEngine;

public class SimpleVelocityObject
{
	public Vector2 velocity;
	public Vector2 pos;
	public float degree;
	
	public float angular_velocity;
	
	public float damp_per_sec		= 0.5f;
	public Vector2 gravity_per_sec	= new Vector2(0, -700);

	public SimpleVelocityObject()
	{
		velocity = Vector2.zero;
	}

	public void Reset()
	{
		// Reset leaves degree and gravity_per_sec unchanged.
		pos = velocity				= Vector2.zero;
		angular_velocity			= 0;
		damp_per_sec				= 0.5f;
	}
	
	// ダンプして、単純加速だけする
	public Vector2 AdvanceTimeNoGravityNoDamp(float dt_sec)
	{
		pos				+= velocity * dt_sec;
		// Here angular velocity decays at a fixed rate of 1 per second, not at damp_per_sec.
		angular_velocity		-= angular_velocity * dt_sec;
		degree					+= angular_velocity * dt_sec;
		return pos;
	}
	
	// ダンプして、単純加速だけする
	public Vector2 AdvanceTimeNoAngular(float dt_sec)
	{
		// Damping scales velocity by 1 - damp_per_sec * dt, so 0.5 with dt 0.1 keeps 95%. Velocity
		// is updated before position.
		velocity		-= velocity * (damp_per_sec * dt_sec);
		velocity		+= gravity_per_sec * dt_sec;
		
		pos				+= velocity * dt_sec;
		return pos;
	}

	public Vector2 AdvanceTime(float dt_sec)
	{
		velocity		-= velocity * (damp_per_sec * dt_sec);
		velocity		+= gravity_per_sec * dt_sec;
		
		pos				+= velocity * dt_sec;
		angular_velocity		-= angular_velocity * (damp_per_sec * dt_sec);
		degree					+= angular_velocity * dt_sec;
		return pos;
	}
	
	public void BounceByContactPoint(ContactPoint cp, float velocity_multiplier, float angularvelocity_multiplier)
	{
		// Reflects the direction about the contact normal and keeps the speed, scaled by
		// velocity_multiplier.
		velocity			= Vector3.Reflect(velocity.normalized.ToXY0(), cp.normal).GetXY().normalized * (velocity.magnitude * velocity_multiplier);
		angular_velocity		*= angularvelocity_multiplier;
	
		// 直後に時刻を進めて、Contactがなくなるまで反発を続ける.
		this.AdvanceTime(0.016666668f);
	}
}
