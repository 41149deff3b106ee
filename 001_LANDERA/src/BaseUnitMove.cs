/*
 * Moves one BattleUnit on the field each tick; outside code drives it through AdvanceTime after
 * Awake has cached the unit. The current logic type sets the horizontal motion: BATTLE advances
 * toward the opposing front line, DEST walks to a set x and fires a callback on arrival, and
 * CUSTOM leaves x to other code. In BATTLE mode the same tick also applies a gravity-driven
 * launch, eased pushes and pulls, and a landing check in one trial dungeon. Finally, x is kept
 * behind the opposing front, rounded, and clamped into the locked battlefield.
 */
using UnityEngine;

/// <summary>
/// 유닛의 이동을 담당하는 기본 컴퍼넌트
/// </summary>
public class BaseUnitMove : MonoBehaviour
{
	public const float kDIR_RIGHT = 1.0f;
    public const float kDIR_LEFT = -1.0f;
    /// <summary>
    /// Time a launched unit must stay within kGROUNDED_TOLERANCE of the floor before it counts as
    /// landed.
    /// </summary>
    public const float kMIN_GROUNDING_SEC = 0.1f;
    /// <summary>
    /// Grace period after a launch during which grounding is not checked, so a unit that starts on
    /// the floor is not landed at once.
    /// </summary>
    public const float kGROUND_CHECK_SKIP_SEC = 0.3f;
    public const float kGROUNDED_TOLERANCE = 2f;
    
    public const float kPUSHED_DRATION_SEC_MAX = 1.5f;
    /// <summary>
    /// Push and pull durations grow by 0.25 s per unit of power and are capped at 1.5 s, which is
    /// reached at power 6.
    /// </summary>
    public const float kPUSHED_DURATION_SEC_PER_UNIT = 0.25f;
    public const float kPULLED_DRATION_SEC_MAX = 1.5f;
    public const float kPULLED_DURATION_SEC_PER_UNIT = 0.25f;
    
    
    private BattleUnit unit = null;
    private MoveLogicType currentLogicType = MoveLogicType.BATTLE;
    private MoveState currentState = MoveState.STOP;
    private BattleFieldPositionState currentBattlefieldPosState = BattleFieldPositionState.OUT_BATTLE_FIELD;
    private float destPositionX = 0f;
    /// <summary>
    /// Callback for a DEST move; it is cleared before it runs.
    /// </summary>
    private VoidDelegate destMoveFinishCallback = null;
    private float combatDistance = 0f;
    
    private SimpleVelocityObject velocity = new SimpleVelocityObject();
    
    /// <summary>
    /// Landing state for the trial dungeon. shouldDamage is set once the unit rises 75 above the
    /// floor, critical is set at 150, and airHeight tracks the peak height; all three reset on
    /// landing.
    /// </summary>
    private bool shouldDamage = false;

    private bool critical = false;
    
    /// <summary>
    /// When set, BATTLE movement heads for this unit's x instead of stopping at combat distance
    /// from the opposing front line.
    /// </summary>
    public BattleUnit targetUnit;
    
    private bool isFlying = false;
    
    
    /// <summary>
    /// Countdown started by HandleFlying; UpdateIsGround ignores the floor until it reaches zero.
    /// </summary>
    private float leftGroundCheckSkipSec = 0f;
    
    
    /// <summary>
    /// Continuous time spent near the floor while flying; it resets whenever the unit leaves the
    /// tolerance band.
    /// </summary>
    private float groundElapsedSec = 0f;
    
    private bool isPushing = false;
   
   
    
    /// <summary>
    /// Interpolates from the push start x to its end x; isPushing says whether AdvancePushed
    /// applies it, and the pull pair below works the same way.
    /// </summary>
    private InterpolateFloatE ipPush = default(InterpolateFloatE);
    
    private bool isPulling = false;
    private InterpolateFloatE ipPull = default(InterpolateFloatE);
    
    
    private float airHeight = GameValue.kLOBBY_FIXING_POS_Y;
    
    
    
    
    public BattleUnit Unit { get { return unit; } }
   
   
    #region PROC_MONOBEHAVIOUR
    
    
	/// <summary>
	/// Caches the BattleUnit on the same GameObject and starts with no gravity, so vertical motion
	/// begins only when HandleFlying sets a velocity and gravity.
	/// </summary>
	void Awake ()
    {
        unit = gameObject.GetComponent<BattleUnit>();
        
        velocity.damp_per_sec = 0.5f;
        velocity.gravity_per_sec = Vector2.zero;
    }
	
	
	void Start ()
    {
	}
    
    #endregion
    
    #region METHOD_MAIN
    
    /// <summary>
    /// 특정 유닛의 이동과 관련 된 정보를 처리한다.
    /// </summary>
    /// <param name="dt_sec">경과 시간이다.</param>
    public void AdvanceTime (float dt_sec)
    {
        AdvanceMove(dt_sec);
    }
    
    
    /// <summary>
    /// 풀을 포함한 자원 정리를 한다.
    /// 정리 후 본인을 삭제한다.
    /// </summary>
    public void Dispose()
    {
        unit = null;
        
        // Destroys the component at once after dropping the unit reference; after this, Unit
        // returns null.
        DestroyImmediate(this);
    }
    
    
    public MoveLogicType CurrentLogicType
    {
        get { return currentLogicType; }
        protected set { currentLogicType = value; }
    }
    
    
    public float DestPositionX
    {
        get { return destPositionX; }
        protected set { destPositionX = value; }
    }
   
    
    /// <summary>
    /// 인자로 들어온 dest 포지션으로 이동하며, 도착했을 경우 callback함수를 호출한다.
    /// </summary>
    public void MoveToDest(float dest, VoidDelegate fin_callback)
    {
        // While in DEST mode, AdvanceMove runs only the walk, so pushes, pulls and launches are
        // not advanced until the callback switches modes. A previous callback, if any, is replaced
        // without being called.
        this.DestPositionX = dest;
        this.destMoveFinishCallback = fin_callback;
        this.CurrentLogicType = MoveLogicType.DEST;
        this.CurrentState = MoveState.MOVE;
    }
    
    
    public MoveState CurrentState
    {
        get { return currentState; }
        set 
        { 
            currentState = value;
        }
    }
    
    
    public BattleFieldPositionState CurrentBattlefieldPosState
    {
        get { return currentBattlefieldPosState; }
        protected set { currentBattlefieldPosState = value; }
    }
    
    
    public void UpdateBattleFieldPositionState()
    {
        // A unit can be inside only while the battlefield is locked and x lies within the inset
        // bounds; an unlocked field always gives OUT_BATTLE_FIELD.
        if (BattleController.Shared.IsBattleFieldLocked == true)
        {
            if (Unit.PosX >= MoveLockedMinX && Unit.PosX <= MoveLockedMaxX)
            {
                CurrentBattlefieldPosState = BattleFieldPositionState.IN_BATTLE_FIELD;
            }
            else
            {
                CurrentBattlefieldPosState = BattleFieldPositionState.OUT_BATTLE_FIELD;
            }
        }
        else
        {
            CurrentBattlefieldPosState = BattleFieldPositionState.OUT_BATTLE_FIELD;
        }
    }
    
    
    /// <summary>
    /// The bounds are inset by the full collider width, not half. With a lock range of 0 to 1000
    /// and a width of 60, the unit may stand from 60 to 940.
    /// </summary>
    public float MoveLockedMinX
    {
        get
        {
            return BattleController.Shared.MoveLockMinX + Unit.BodyCollider.size.x;
        }
    }
    
    public float MoveLockedMaxX
    {
        get
        {
            return BattleController.Shared.MoveLockMaxX - Unit.BodyCollider.size.x;
        }
    }
    
    
    /// <summary>
    /// 적과 전투 시 거리를 의미한다.
    /// 주로 다른 스크립트에서 전투력(최종 스탯)을 이용하여 계산된 것을 할당한다.
    /// </summary>
    public virtual float CombatDistance
    {
        get { return combatDistance; }
        set { combatDistance = value; }
    }
    
    
    /// <summary>
    /// Left-side units get +1 and right-side units get -1. Any other side gives 0, which also
    /// zeroes DirectionToFriend and the push and pull offsets.
    /// </summary>
    public float DirectionToFOE
    {
        get
        {
            switch (Unit.ArmySide)
            {
                case BattleArmySide.LEFT_SIDE:
                    return kDIR_RIGHT;
                    
                case BattleArmySide.RIGHT_SIDE:
                    return kDIR_LEFT;
            }
            
            return 0f;
        }
    }
    
    public float DirectionToFriend
    {
        get
        {
            return (DirectionToFOE * -1f);
        }
    }
    
    /// <summary>
    /// Blocks only the horizontal step of BATTLE movement; launches, pushes and pulls still run
    /// while the unit is busy.
    /// </summary>
    public virtual bool IsUnitBusy
    {
        get
        {
            bool result = false;
            
            result = Unit.IsMoveLock || Unit.ActionManager.IsBusy || Unit.IsDead;
            
            return result;
        }
    }
    
    /// <summary>
    /// CUSTOM mode makes AdvanceMove do nothing, so no movement, launch, push or pull is advanced
    /// here. EndCustomMove returns to BATTLE, not to DEST.
    /// </summary>
    public void BeginCustomMove()
    {
        CurrentLogicType = MoveLogicType.CUSTOM;
    }
    
    public void EndCustomMove()
    {
        CurrentLogicType = MoveLogicType.BATTLE;   
    }
    
    
    #endregion
    
    
    #region PROC_ADVANCETIME
    
    
    protected virtual void AdvanceMove (float dt_sec)
    {
        switch (CurrentLogicType)
        {
        case MoveLogicType.BATTLE:
            AdvanceBattleMove(dt_sec);
            break;
            
        case MoveLogicType.DEST:
            AdvanceDestMove(dt_sec);
            break;
            
		case MoveLogicType.CUSTOM:
			break;
        }
    }
    
    
    protected void AdvanceDestMove (float dt_sec)
    {
        // dirVal is ±1, the sign of the remaining offset. When dist is zero the division gives
        // NaN, but the arrival branch below runs first and never uses it.
        float dist = Mathf.Abs(DestPositionX - Unit.PosX);
        
        float dirVal = (DestPositionX - Unit.PosX) / dist;
        
        // Example: at MovePerSec 120 and dt 0.1 the step is 12, so a unit at 40 heading for 100
        // reaches 52 this tick. It snaps to 100 once less than 12, or at most 1, remains.
        float delta_dist = Unit.MovePerSec * dt_sec;
        
        // 오차 범위 시 마지막에 도착으로 판단(오차 1보다 작을 경우엔 오작동한다.)
        if (dist <= 1f || dist < delta_dist)
        {
            Unit.PosX = DestPositionX;
            
            CurrentState = MoveState.STOP;
            
            VoidDelegate finCallback = destMoveFinishCallback;
            
            // Cleared before the call, so a callback that starts a new MoveToDest keeps its own
            // callback.
            destMoveFinishCallback = null;
            
            if (finCallback != null)
            {
                finCallback();
            }
        }
        else
        {
            Unit.PosX += dirVal * delta_dist;
            
            // Facing follows the direction of the step.
            if (dirVal > 0f)
            {
                Unit.FBXCharacter.UpdateSide (VillageFacedSide.FACED_RIGHT);
            }
            else
            {
                Unit.FBXCharacter.UpdateSide (VillageFacedSide.FACED_LEFT);
            }
        }
    }
    
    
    protected void AdvanceBattleMove (float dt_sec)
    {
        // The opposing side's front-line unit, used both for the stop point and for the no-passing
        // clamp near the end.
        BattleUnit target = BattleWorldManager.Shared.GetFrontLineUnit(this.Unit.OppositeArmySide, null);
        
        float delta_dist = Unit.MovePerSec;
        
        // Looked up on the unit's own side (Unit.ArmySide); when another unit leads this side,
        // this unit speeds up to follow it.
        BattleUnit FrontLineEnemy = BattleWorldManager.Shared.GetFrontLineUnit(Unit.ArmySide, null);

        if (FrontLineEnemy != null && FrontLineEnemy != Unit)
        {
            float distance = Mathf.Abs(FrontLineEnemy.PosX - Unit.PosX);
            
            // Extra speed grows with the distance beyond the follow-up distance F: speed = (max(F,
            // d) − F) × multiplier / F. With F 100, multiplier 1 and d 300, speed is 2 and the
            // step becomes three times MovePerSec; at d ≤ F there is no boost.
            float speed = (Mathf.Max(BattleSettingData.Shared.HeroBeganFollowupDistanceWorldUnit, distance) - BattleSettingData.Shared.HeroBeganFollowupDistanceWorldUnit) * BattleSettingData.Shared.HeroFollowupSpeedMultiplier / BattleSettingData.Shared.HeroBeganFollowupDistanceWorldUnit;
            
            delta_dist = Unit.MovePerSec + Unit.MovePerSec * speed;
        }
        
        if (this.IsUnitBusy == false)
        {
            if (CurrentState == MoveState.MOVE)
            {
                float destPositionX = 0f;
                
                // Destination order: an explicit targetUnit's x first. Otherwise the unit stops
                // combat distance plus half its body width in front of the opposing front. If
                // neither exists, it heads for a point 1000 ahead so it keeps walking.
                if (targetUnit != null)
                {
                    switch (Unit.ArmySide)
                    {
                        case BattleArmySide.LEFT_SIDE:
                            destPositionX = targetUnit.PosX;
                            break;
                            
                        case BattleArmySide.RIGHT_SIDE:
                            destPositionX = targetUnit.PosX;
                            break;
                    }
                }
                else if (target != null)
                {
                    switch (Unit.ArmySide)
                    {
                        case BattleArmySide.LEFT_SIDE:
                            // For example, a left-side unit facing a target whose FrontPosX is
                            // 500, with CombatDistance 50 and a width of 40, stops at 430.
                            destPositionX = target.FrontPosX - (CombatDistance + Unit.BodyCollider.size.x * 0.5f);
                            break;
                            
                        case BattleArmySide.RIGHT_SIDE:
                            destPositionX = target.FrontPosX + (CombatDistance + Unit.BodyCollider.size.x * 0.5f);
                            break;
                    }
                }
                else
                {
                    switch (Unit.ArmySide)
                    {
                        case BattleArmySide.LEFT_SIDE:
                            destPositionX = Unit.PosX + 1000f;
                            break;
                            
                        case BattleArmySide.RIGHT_SIDE:
                            destPositionX = Unit.PosX + -1000f;
                            break;
                    }
                }
                
                float speedMul = 1f;
                float dirVal = (destPositionX - Unit.PosX) > 0 ? 1f : -1f;
                bool isKnockBack = false;
                
                // Moving toward the foe is a normal advance, stopped entirely while the unit is
                // colliding with a foe. Moving away counts as knockback and runs at half speed.
                if (dirVal == DirectionToFOE)
                {
                    isKnockBack = false;
                    // 충돌처리 중일때는 예외
                    if (Unit.IsCollisionFOE)
                    {
                        speedMul = 0f;
                    }
                }
                else
                {
                    isKnockBack = true;
                }
                
                float tempDist = delta_dist * dt_sec * speedMul * (isKnockBack ? 0.5f : 1f);
                
                // The step snaps onto the destination instead of overshooting it.
                if (tempDist >= Mathf.Abs(destPositionX - Unit.PosX))
                {
                    Unit.PosX = destPositionX;
                }
                else
                {
                    Unit.PosX += tempDist * dirVal;
                }
            }
        }
       
        // A launch integrates from the current position, so the x computed above feeds the
        // velocity object. Without flying, y is pinned to the floor.
        Vector2 newPos = Unit.Position;
        
        // 점프 진입 이후
        if (isFlying == true)
        {
            velocity.pos = Unit.Position;
            newPos = velocity.AdvanceTimeNoAngular(dt_sec);
            
            UpdateIsGround(dt_sec);
        }

        if (isFlying == true)
        {
            newPos.y = Mathf.Max(GameValue.kLOBBY_FIXING_POS_Y, newPos.y);
        }
        else
        {
            newPos.y = GameValue.kLOBBY_FIXING_POS_Y;
        }
        
    
        // A running push overrides x with its interpolated value and keeps only the new y;
        // otherwise the computed position is written back. The pull repeats this after the push,
        // so the pull's x wins when both run.
        AdvancePushed(dt_sec);
        
        if (isPushing == true)
        {
            Unit.Position = new Vector2(Unit.PosX, newPos.y);
            newPos = Unit.Position;
        }
        else
        {
            Unit.Position = newPos;
        }

        AdvancePulled(dt_sec);

        if (isPulling == true)
        {
            Unit.Position = new Vector2(Unit.PosX, newPos.y);
            newPos = Unit.Position;
        }
        else
        {
            Unit.Position = newPos;
        }
        
		// The landing test below needs y exactly on the floor, which the pinning above provides
		// once the unit stops flying.
		if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.Dungeon)
		{
			if (DungeonSelectUI.chapterID == "DUNGEON_TRIAL_PAAR")
			{
				// 만약 일정 높이보다 높아지면 유닛의 현재높이를 저장을 합니다.
				if (Unit.Position.y >= GameValue.kLOBBY_FIXING_POS_Y + 75f)
				{
					// 플래그 활성화
					shouldDamage = true;	

					// 만약 저장된 높이보다 높을 경우엔 최대값으로 저장을 합니다.
					if (airHeight < unit.Position.y)
						airHeight = unit.Position.y;					
				}

				if (Unit.Position.y >= GameValue.kLOBBY_FIXING_POS_Y + 150f)
				{
					critical = true;
				}

				// 만약 플래그가 활성화 된 상태에서,
				if (shouldDamage == true)
				{
					// 유닛이 바닥에 착지했을 경우 효과를 줍니다.
					if (Unit.Position.y == GameValue.kLOBBY_FIXING_POS_Y)
					{
						if (critical == true)
						{
							Unit.BuffManager.ClearBuffs();
							
							if (unit.ArmySide == BattleArmySide.LEFT_SIDE)
							{
								BattleWorldManager.Shared.ShowDescription(PassiveSkillDefinition.BuffIcon.ATK, "TEXT_PATTERN_GRAVITY_DMG_HUGE_NAME", "TEXT_PATTERN_GRAVITY_DMG_HUGE_SPDESC", SlideEffectSide.LEFT);
							}
							else
							{
								BattleWorldManager.Shared.ShowDescription(PassiveSkillDefinition.BuffIcon.ATK, "TEXT_PATTERN_GRAVITY_DMG_HUGE_NAME", "TEXT_PATTERN_GRAVITY_DMG_HUGE_SPDESC", SlideEffectSide.RIGHT);
							}
						}
						else
						{
							if (unit.ArmySide == BattleArmySide.LEFT_SIDE)
							{
								BattleWorldManager.Shared.ShowDescription(PassiveSkillDefinition.BuffIcon.ATK, "TEXT_PATTERN_GRAVITY_DMG_NAME", "TEXT_PATTERN_GRAVITY_DMG_SPDESC", SlideEffectSide.LEFT);
							}
							else
							{
								BattleWorldManager.Shared.ShowDescription(PassiveSkillDefinition.BuffIcon.ATK, "TEXT_PATTERN_GRAVITY_DMG_NAME", "TEXT_PATTERN_GRAVITY_DMG_SPDESC", SlideEffectSide.RIGHT);
							}
						}
						
						// The stun lasts 0.5 s per full 75 of peak height above the floor. A peak
						// 160 above the floor gives 2, so 1.0 s; since 160 ≥ 150, this is also the
						// critical case that clears buffs first.
						int cnt = (int)((airHeight - (GameValue.kLOBBY_FIXING_POS_Y)) / 75);
						Unit.BuffManager.ApplyNewBuff(new StunDebuff() {stunDurationSec = 0.5f * cnt}, false);
						
						shouldDamage = false;
						critical = false;
						airHeight = GameValue.kLOBBY_FIXING_POS_Y;
					}
				}
			}
		}
        
        // While alive, the unit may not pass the opposing front unit's front x: left-side units
        // take the minimum and right-side units the maximum. With no target, dist is the unit's
        // own x, so the clamp has no effect.
        float dist = Unit.PosX;
        if (target != null && Unit.IsAlive)
        {
            dist = target.FrontPosX;
        }
        
        if (DirectionToFOE > 0f)
        {
            Unit.PosX = Mathf.Min (Unit.PosX, dist);
        }
        if (DirectionToFOE < 0f)
        {
            Unit.PosX = Mathf.Max (Unit.PosX, dist);
        }
        
        // Rounding keeps x on whole units every tick.
        Unit.PosX = Mathf.Round(Unit.PosX);
        
        if (BattleController.Shared != null && BattleController.Shared.CurrentState == BattleController.State.RUNNING)
        {
            // Once the state is IN_BATTLE_FIELD it is not re-evaluated here, so the unit stays
            // clamped. From OUT or UNKNOWN it is rechecked on each running tick, and the clamp
            // starts on a later tick.
            switch (CurrentBattlefieldPosState)
            {
                case BattleFieldPositionState.IN_BATTLE_FIELD:
                    Unit.PosX = Mathf.Clamp (Unit.PosX, MoveLockedMinX, MoveLockedMaxX);
                    break;
                    
                case BattleFieldPositionState.UNKNOWN:
                case BattleFieldPositionState.OUT_BATTLE_FIELD:
                    UpdateBattleFieldPositionState();
                    break;
            }
        }
    }
    
	/// <summary>
	/// Reflects only a falling velocity, keeping 40 percent of its speed: −200 becomes 80 upward.
	/// </summary>
	public void HandleBounceGround()
    {
        if(velocity.velocity.y < 0f)
        {
            velocity.velocity.y *= -0.4f;
        }
    }
    
    void UpdateIsGround(float dt_sec)
    {
        

        leftGroundCheckSkipSec -= dt_sec;

        if (leftGroundCheckSkipSec > 0f)
        {
            return;
        }

        
        // Landing needs at least 0.1 s within 2 units of the floor. Vertical velocity and gravity
        // are then cleared, so the unit stays down.
        if (Mathf.Abs(Unit.PosY - GameValue.kLOBBY_FIXING_POS_Y) <= kGROUNDED_TOLERANCE)
        {
            groundElapsedSec += dt_sec;

            if (groundElapsedSec >= kMIN_GROUNDING_SEC)
            {
                isFlying = false;
                groundElapsedSec = 0f;
                velocity.velocity.y = 0;
                velocity.gravity_per_sec = Vector2.zero;
            }

        }
        else
        {
            groundElapsedSec = 0f;
        }
    }
    
    public void HandlePushed(float power, bool isResist = true)
    {
        if (Unit == null)
        {
            return;
        }


        // ResistKnockback removes a fraction of the power: power 2 with resistance 0.25 leaves
        // 1.5, and a resistance of 1 or more cancels the push.
        if (isResist)
        {
            power -= power*Unit.ResistKnockback;
        }


        if (power <= 0f)
        {
            return;
        }


        isPushing = true;
        
        ipPush.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCubic);
        
        ipPush.begin = Unit.PosX;
        // Each unit of power moves the unit 80 toward its own side. Power 1.5 moves it 120 over
        // min(1.5, 0.375) = 0.375 s on an ease-out curve, and a new push restarts from the current
        // x.
        ipPush.end = Unit.PosX + (power * 80f) * DirectionToFriend;
        
        float dur = Mathf.Min(kPUSHED_DRATION_SEC_MAX, kPUSHED_DURATION_SEC_PER_UNIT * power);
        
        
        ipPush.ResetTime(dur);
    }
    
    
    void AdvancePushed(float dt_sec)
    {
        if (isPushing)
        {
            ipPush.AdvanceTime(dt_sec);
            
            Unit.PosX = ipPush.value;
            
            if (ipPush.IsFinished)
            {
                isPushing = false;
            }
            
        }
    }
    
    public void HandlePulled(float power, bool isResist = true)
    {
        if (Unit == null)
        {
            return;
        }
        
        
        if (isResist)
        {
            power -= power*Unit.ResistKnockback;
        }

        
        if (power <= 0f)
        {
            return;
        }
    
    
        isPulling = true;
	    
        ipPull.easingFunc = Interpolate.Ease(Interpolate.EaseType.EaseOutCubic);
        
        ipPull.begin = Unit.PosX;
        // The pull's end lies toward the foe, by the same 80 per unit of power.
        ipPull.end = Unit.PosX + (power * 80f) * DirectionToFOE;
        
        float dur = Mathf.Min(kPULLED_DRATION_SEC_MAX, kPULLED_DURATION_SEC_PER_UNIT * power);
        
        ipPull.ResetTime(dur);
    }
    
    void AdvancePulled(float dt_sec)
    {
        if (isPulling)
        {
            ipPull.AdvanceTime(dt_sec);
            
            // The interpolation always advances, so the pull ends on time. x follows it only on
            // ticks when the unit's front has not yet passed the opposing front line.
            switch (Unit.ArmySide)
            {
                case BattleArmySide.LEFT_SIDE:
                    float rightSideWinLine = BattleWorldManager.Shared.GetFrontLineX (BattleArmySide.RIGHT_SIDE, null);
                    
                    if (unit.FrontPosX <= rightSideWinLine)
                        Unit.PosX = ipPull.value;
                    break;
                    
                case BattleArmySide.RIGHT_SIDE:
                    float leftSideWinLine = BattleWorldManager.Shared.GetFrontLineX (BattleArmySide.LEFT_SIDE, null);
                    
                    if (unit.FrontPosX >= leftSideWinLine)
                        Unit.PosX = ipPull.value;
                    break;
            }
            
            if (ipPull.IsFinished)
            {
                isPulling = false;
            }
           
        }
    }
    
    public void HandleFlying(float power, bool isResist = true)
    {
        if (isResist)
        {
            power -= power*Unit.ResistKnockback;
        }
        
        
        if (power <= 0f)
        {
            return;
        }
        

        // Upward velocity is 200 per unit of remaining power, against gravity of 700 per second,
        // so power 1 launches the unit at 200.
        Vector2 tempJump = new Vector2(0f, power*100f*2f);
        velocity.velocity = tempJump;
        velocity.gravity_per_sec = new Vector2(0f, -700f);
        
        isFlying = true;
        
        leftGroundCheckSkipSec = kGROUND_CHECK_SKIP_SEC;
    }
    
    /// <summary>
    /// Clears the push, pull and launch flags without resetting velocity. With isFlying off, the
    /// next BATTLE tick pins y to the floor.
    /// </summary>
    public void RemoveCC()
    {
        isPushing = false;
        isPulling = false;
        isFlying = false;
    }
    
    #endregion
}
