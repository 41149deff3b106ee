/*
 * Moves a single BattleUnit to tapped positions in a test scene. Run hooks the tap event, and an
 * accepted tap calls MoveTo, which stores a destination and sets the move method. The host's
 * per-frame AdvanceTime call then steps the walk or the jump state machine until the unit arrives
 * and plays idle. All speeds scale with the unit's collider size times its final body scale. The
 * instance comes from Shared, and Unit must be set before taps or AdvanceTime have any effect.
 */
using UnityEngine;

public class TestUnitMoveController {

	public enum JumpState
	{
		UNKNOWN = 0,
		READY,
		UPWARD,
		DOWNWARD
	}
	
	public enum MoveMethod
	{
		UNKNOWN = 0,
		WALK,
		JUMP
	}
	
	
	private BattleUnit unit;
	public BattleUnit Unit
	{
		get { return unit; }
		// Assigning a non-null unit also calls BeginCustomMove on its move manager; assigning null
		// only clears the field.
		set 
		{ 
			unit = value;
			if (unit != null)
			{
				unit.MoveManager.BeginCustomMove();
			}
		}
	}

	public float GroundY
	{
		get { return -152f; }
	}
	
	private MoveMethod currentMoveMethod;
	public MoveMethod CurrentMoveMethod
	{
		get { return currentMoveMethod; }
		set { currentMoveMethod = value; }
	}
	
	private Vector2 walkDestPosition;
	
	private JumpState currentJumpState;
	public JumpState CurrentJumpState
	{
		get { return currentJumpState; }
		protected set { currentJumpState = value; }
	}
	
	private Vector2 jumpDestPosition;
	private InterpolateFloatE ipJumpY;
	private SimpleVelocityObject vel = new SimpleVelocityObject();
	
	protected TestUnitMoveController() {}
	protected static TestUnitMoveController _shared = null;
	public static TestUnitMoveController Shared
	{
		get 
		{ 
			if (_shared == null)
			{
				_shared = new TestUnitMoveController();
			}
			return _shared;
		}
	}

	public void Dispose()
	{
	}
	
	/// <summary>
	/// Each call adds another handler, so calling Run twice would call MoveTo twice per tap.
	/// </summary>
	public void Run()
	{
		CameraTouchHelper.OnTap += CameraTouchHelper_OnTap;
	}

	void CameraTouchHelper_OnTap (TouchFinger finger)
	{
		// Only taps strictly between the ground line at -152 and zero are accepted.
		if (finger.WorldPosition.y <= -152f || finger.WorldPosition.y >= 0f) return;
		if (this.Unit != null)
		{
			MoveTo(finger.WorldPosition);
		}
	}
	
	public void AdvanceTime(float dt_sec)
	{
		if (this.Unit == null) return;
		switch (this.CurrentMoveMethod)
		{
		case MoveMethod.WALK:
			AdvanceWalk(dt_sec);
			break;
		case MoveMethod.JUMP:
			AdvanceJump(dt_sec);
			break;
		}
	}
	
	
	public void MoveTo(Vector2 target_pos)
	{
		MoveMethod method = MoveMethod.UNKNOWN;
		method = MoveMethod.WALK;
		this.CurrentMoveMethod = method;
		this.Unit.ActionManager.CurrentActionState = UnitActionManager.ActionState.CUSTOM;
		
		switch (CurrentMoveMethod)
		{
		case MoveMethod.WALK:
			MoveWalkTo(target_pos);
			break;
		case MoveMethod.JUMP:
			MoveJumpTo(target_pos);
			break;
		}
	}
	
	protected void MoveWalkTo(Vector2 target_pos)
	{
		walkDestPosition = target_pos;
		Unit.FBXCharacter.Play("move", null, null, true);
	}
	
	protected void AdvanceWalk(float dt_sec)
	{
		// This is the horizontal speed in units per second. A collider 40 wide at scale 1 gives
		// 100, so a 0.02 s frame moves 2 units.
		float unit_move_speed = Unit.BodyCollider.size.x * Unit.BodyFinalScale.x * 2.5f;
		float x = walkDestPosition.x - Unit.PosX;
		

		float distance_moved = unit_move_speed * dt_sec;
		
		float direction = x < 0f ? -1.0f : 1.0f;
		// Once the remaining gap fits within this frame's step, the unit snaps to the target x and
		// plays idle. The target's y plays no part in walking.
		if (Mathf.Abs(x) <= distance_moved)
		{
			Unit.PosX = walkDestPosition.x;
			CurrentMoveMethod = MoveMethod.UNKNOWN;
			Unit.FBXCharacter.Play("idle", null, null, true);
		}
		else
		{
			Unit.PosX += distance_moved * direction;
		}
	}
	
	protected void MoveJumpTo(Vector2 target_pos)
	{
		Unit.FBXCharacter.Play("move", null, null, true);
		
		float jump_height = Unit.BodyCollider.size.y * Unit.BodyFinalScale.y * 3.0f;
		// Caps the jump apex at three body heights above the current y. A height of 50 at scale 1
		// from y -152 caps the target at -2.
		if (jump_height + Unit.PosY < target_pos.y)
		{
			target_pos.y = jump_height + Unit.PosY;
		}
		jumpDestPosition = target_pos;
		CurrentJumpState = JumpState.READY;
	}
	
	protected void AdvanceJump(float dt_sec)
	{
		float unit_move_speed_x = Unit.BodyCollider.size.x * Unit.BodyFinalScale.x * 2.7f;
		float unit_move_speed_y = Unit.BodyCollider.size.y * Unit.BodyFinalScale.y * 6.0f;
		
		// The rise time is the vertical gap divided by the vertical speed. It is only used when
		// READY builds the interpolator.
		float duration = Mathf.Abs(jumpDestPosition.y - Unit.PosY) / unit_move_speed_y;
		
		switch (CurrentJumpState)
		{
		case JumpState.READY:
			// READY lasts one frame: it sets up an ease-out rise from the current y to the target
			// y and switches to UPWARD. Because of that switch, the horizontal step below already
			// runs in this frame.
			CurrentJumpState = JumpState.UPWARD;
			
			ipJumpY = new InterpolateFloatE();
			ipJumpY.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCirc);
			ipJumpY.begin = Unit.PosY;
			ipJumpY.end = this.jumpDestPosition.y;
			ipJumpY.ResetTime(duration);
			break;
		case JumpState.UPWARD:
			ipJumpY.AdvanceTime(dt_sec);
			Unit.PosY = ipJumpY.value;
			if ( ipJumpY.IsFinished )
			{
				CurrentJumpState = JumpState.DOWNWARD;
				
				// When the rise ends, a fresh velocity object takes over for the fall. Its gravity
				// is scaled by 1.2 before Reset, its damping is 0.9, and it starts from the unit's
				// position.
				vel = new SimpleVelocityObject();
				
				vel.gravity_per_sec  *= 1.2f;
				vel.Reset();
				vel.damp_per_sec = 0.9f;
				vel.pos = Unit.Position;
			}			
			break;
		case JumpState.DOWNWARD:
			// The fall runs 1.55 times faster than real time. Reaching GroundY or below snaps the
			// unit to it and ends both the jump and the move.
			vel.AdvanceTimeNoAngular(dt_sec * 1.55f);
			Unit.PosY = vel.pos.y;
			if (Unit.PosY <= GroundY)
			{
				Unit.PosY = GroundY;
				CurrentJumpState = JumpState.UNKNOWN;
				CurrentMoveMethod = MoveMethod.UNKNOWN;
				Unit.FBXCharacter.Play("idle", null, null, true);
			}
			break;
		}
		
		switch (CurrentJumpState)
		{
		case JumpState.UPWARD:
		case JumpState.DOWNWARD:
		
			// Horizontal motion runs only while rising or falling, at 2.7 body widths per second.
			// It snaps to the target x once the gap is within one step.
			float x =  jumpDestPosition.x - Unit.PosX;
		
			float distance_moved = unit_move_speed_x * dt_sec;
			
			float direction =  x < 0f ? -1.0f : 1.0f;
			if (Mathf.Abs(x) <= distance_moved)
			{
				Unit.PosX = jumpDestPosition.x;
			}
			else
			{
				Unit.PosX += distance_moved * direction;
			}
			break;
		}
	}

}
