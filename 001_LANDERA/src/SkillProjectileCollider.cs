using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Rigidbody))]
/// <summary>
/// 충돌영역 컨트롤러
/// </summary>
public class SkillProjectileCollider : CollideObject
{
	public event SkillProjectileColliderDelegate OnHitGround;
	public event SkillProjectileHitDelegate OnHitUnit;
	public event SkillProjectileColliderDelegate OnHit;
	
	// 충돌시 발생할 효과(디버프, 버프, 넉백, ...)
	public BattleEffect[] CollisionEffects { get; set; }

	SkillProjectile projectile;
	float elapsedSec;
	float tickElapsedSec;
	int tickCount;
	int hitcount;
	CollisionTimingMethod timingMethod;
	CollisionTargetingMethod targetingMethod;

	// 강제 종료 플래그
	[HideInInspector]
	public bool isForceFinished;

	// 충돌된 유닛 목록(중복방지)
	List<BattleUnit> hitUnits = new List<BattleUnit>();

	public UnitActionManager actionManager;

	/// <summary>
	/// 유니티 초기화 콜백
	/// </summary>
	void Awake()
	{
		// 최초 상태로는 중력의 영향을 받지 않음
		rigidbody.useGravity = false;
		// 최초 상태로는 충돌방지 비활성
		rigidbody.isKinematic = true;
		KyExtension.SetLayerRecursively(gameObject, "PROJECTILE");
		this.collisionType = LcCollisionType.PROJECTILE;
		// 모든 child 요소는 충돌 트리거 발생시킴
		Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();
		foreach (Collider collider in colliders)
		{
			collider.isTrigger = true;
		}
	}

	void Start()
	{
		KyExtension.FixChildrenParticleSystemScaling(this.gameObject, null);
	}

	/// <summary>
	/// 풀링을 위한 초기화
	/// </summary>
	public void Clear()
	{
		OnHit = null;
		OnHitUnit = null;
		OnHitGround = null;
		hitUnits.Clear();
		projectile = null;
		elapsedSec = 0.0f;
		tickElapsedSec = 0.0f;
		tickCount = 0;
		hitcount = 0;
		isForceFinished = false;
		CollisionEffects = null;
		actionManager = null;
	}

	/// <summary>
	/// 해제
	/// </summary>
	public void Dispose()
	{
		if (actionManager != null) {
			actionManager.RemoveProjectile(this);
		}
		// Clear runs after RemoveProjectile, because it nulls actionManager.
		Clear();
		// 풀링 객체인 경우 재사용을 위해 반환
		GameObjectPoolItem poolItem = gameObject.GetPoolItem();
		if (poolItem != null)
		{
			// Detached before release so the pooled object no longer follows the parent it had
			// while in use.
			gameObject.transform.parent = null;
			// 풀링객체 반환
			poolItem.Release();
		}
		else
		{
			hitUnits = null;
			// 풀링 객체가 아니면 메모리 해제
			DestroyImmediate(gameObject);
		}
	}

	/// <summary>
	/// 충돌 콜리더가 활성화된 skill projectile 객체
	/// </summary>
	public SkillProjectile Projectile { get { return projectile; } }

	/// <summary>
	/// 주어진 정의로 콜리더 초기화
	/// </summary>
	public void Setup(SkillProjectile projectile)
	{
		this.projectile = projectile;

		this.timingMethod = this.projectile.Definition.timingMethod;
		this.targetingMethod = this.projectile.Definition.targetingMethod;

		// Under ONE_TIME_ONE_HIT_ALL, or ONE_TIME_ONE_HIT_ENEMY when the caster is on the player's
		// foe side, this collider becomes one-time, first-touch.
		if(BattleWorldManager.Shared.CurrentRule == WorldRule.ONE_TIME_ONE_HIT_ALL || BattleWorldManager.Shared.CurrentRule == WorldRule.ONE_TIME_ONE_HIT_ENEMY && this.projectile.UnitSnapshot.ArmySide == BattleWorldManager.Shared.PlayerFoeSide)
		{
			this.timingMethod = CollisionTimingMethod.ONETIME;
			this.targetingMethod = CollisionTargetingMethod.ONE_FIRST_TOUCH;
		}
	}

	/// <summary>
	/// True when there is no projectile yet or when targeting or timing is disabled, in
	/// which case unit touches are ignored.
	/// </summary>
	public bool IsSkipCollision { get { return Projectile == null || targetingMethod == CollisionTargetingMethod.NONE || timingMethod == CollisionTimingMethod.NONE; } }

	/// <summary>
	/// 해당 유닛이 충돌 유닛으로 판정되는지 확인
	/// </summary>
	public bool IsValidTarget(BattleUnit u)
	{
		// 데미지 무시 상태이거나 죽은 유닛은 처리하지 않음.
		if (u.isUnbeatable || !u.IsAlive) return false;
		// 충돌판정 대상인지 확인
		switch (Projectile.TargetIFF) {
		case IFF.FOE:
			if (Projectile.UnitSnapshot.OppositeArmySide != u.ArmySide) return false;
			break;
		case IFF.FRIEND:
			if (Projectile.UnitSnapshot.ArmySide != u.ArmySide) return false;
			break;
		default:
			// 아군, 적군 모두 처리
			break;
		}
		// 충돌 정의에 따라 체크
		switch (targetingMethod) {
		case CollisionTargetingMethod.ALL_TOUCH:
			// 모두 충돌 처리
			return true;
		case CollisionTargetingMethod.ONE_FIRST_TOUCH:
			// 첫 터치 한개만 처리
			return hitUnits.Count == 0;
		case CollisionTargetingMethod.ONE_TARGET_TOUCH:
			// 타겟 한개만 히트체크
			BattleUnit tar = Projectile.GetSkillTaret();
			return tar == u && hitUnits.Count == 0;
		case CollisionTargetingMethod.ALL_TARGETS_TOUCH:
			// 타겟은 모두 터치 처리
			BattleUnit skillTarget = Projectile.GetSkillTaret();
			return skillTarget == u;
		default:
			return false;
		}
	}

	/// <summary>
	/// 충돌체의 생명주기를 흐르게함.
	/// </summary>
	public void AdvanceTime(float dt_sec)
	{
		// 시간 누적
		elapsedSec += dt_sec;
		tickElapsedSec += dt_sec;

		// 충돌처리가 완료된 경우 처리할 필요 없음.
		if (IsFinished) return;

		// 충돌 객체 목록 검색
		// 충돌 허용 대상 + 터치 충돌(실제 물리 트리거 엔진 이용)
		List<BattleUnit> _hits = hitUnits.Clone();
		// 충돌 허용 대상 추가(타겟팅 항상 더하기)
		switch (targetingMethod) {
		case CollisionTargetingMethod.FORCE_ALL:
			// 모든 유닛 다 더하기
			_hits.AddRangeUnique(BattleWorldManager.Shared.GetAllUnits());
			break;
		case CollisionTargetingMethod.FORCE_TARGETS:
			// 타겟 유닛 만 더하기
			_hits.AddUnique(Projectile.GetSkillTaret());
			break;
		default:
			break;
		}

		// 충돌 객체 대상으로 충돌 타이밍 체크
		switch (timingMethod) {
		case CollisionTimingMethod.ONETIME:
			// 본격적인 충돌처리 발동
			if (_hits.Count > 0)
			{
				// ONETIME dispatches only once at least one unit is collected, then sets
				// isForceFinished so IsFinished stops all later processing.
				DoCollisionDispatch(_hits);
				// 히트 유닛 목록 초기화(충돌 유닛 체크 제한을 위해)
				hitUnits.Clear();
				isForceFinished = true;
			}
			break;
		case CollisionTimingMethod.EVERYTIME:
			// 충돌 즉시 적용
			DoCollisionDispatch(_hits);
			// 히트 유닛 목록 초기화(충돌 유닛 체크 제한을 위해)
			hitUnits.Clear();
			break;
		case CollisionTimingMethod.EVERYFRAME:
			// 충돌 체크 즉시 적용 + Time 처리
			DoCollisionDispatchWithTime(_hits, dt_sec);
			break;
		case CollisionTimingMethod.TICK:
			// 틱단위로 적용
			while (tickElapsedSec >= Projectile.Definition.tickInterval)
			{
				++tickCount;
				tickElapsedSec -= Projectile.Definition.tickInterval;
				DoCollisionDispatch(_hits);
			}
			break;
		}
	}

	/// <summary>
	/// 충돌 이후의 처리
	/// </summary>
	void DoCollisionDispatch(List<BattleUnit> hits)
	{
		int i = 0;
		foreach (BattleUnit bunit in hits)
		{
			// 충돌 유닛들에 충돌 효과(들) 적용
			if (CollisionEffects != null) {
				foreach (BattleEffect effect in CollisionEffects) {
					// hitcount keeps counting across calls until Clear, so the
					// damage variation keeps growing with every unit hit over the collider's
					// lifetime.
					effect.Apply(bunit, i, hitcount * Projectile.Definition.dmgVariation);
				}
			}
			hitcount++;
			// 효과 적용한 히트 콜백
			++i;

			if (OnHit != null)
			{
				OnHit(this);
			}
			if (OnHitUnit != null)
			{
				OnHitUnit(this, bunit);
			}
		}	
	}

	/// <summary>
	/// 충돌 이후의 처리 - EVERYFRAME 처리
	/// </summary>
	void DoCollisionDispatchWithTime(List<BattleUnit> hits, float dt_sec)
	{
		int i = 0;
		foreach (BattleUnit bunit in hits)
		{
			// 충돌 유닛들에 충돌 효과(들) 적용
			if (CollisionEffects != null)
			{
				foreach (BattleEffect effect in CollisionEffects)
				{
					// Unlike DoCollisionDispatch, the index advances once per effect rather than
					// once per unit, and no damage variation is passed.
					effect.Apply(bunit, i++, 0.0f);
				}
			}
			// 효과 적용한 히트 콜백
			if (OnHit != null)
			{
				OnHit(this);
			}
			if (OnHitUnit != null)
			{
				OnHitUnit(this, bunit);
			}
		}
	}

	/// <summary>
	/// 충돌체의 처리가 종료되었는지(무한히 반복할 것인지)
	/// </summary>
	public bool IsFinished { get { if (Projectile == null || isForceFinished || Projectile.CurrentLiveState != SkillProjectile.LiveState.ALIVE) return true; return false; } }

	// 인접 충돌체 체크 이벤트
	void OnTriggerEnter(Collider other)
	{
		// 처리 끝난 콜라이더면 무시
		if (IsFinished) return;
		// 충돌 객체가 콜리전 정보를 갖고 있지 않으면 무시
		CollideObject collideObj = other.gameObject.GetComponent<CollideObject>();
		if (collideObj == null) return;

		switch (collideObj.collisionType)
		{
		case LcCollisionType.BATTLE_UNIT_CHARACTER:
			// Ground hits below are still reported when collision is skipped; only unit collection
			// is gated.
			if (IsSkipCollision) break;

			BattleUnit bunit = other.gameObject.GetComponent<BattleUnit>();
			// 타겟 판정 대상 유닛이면 유닛 목록에 추가
			if (IsValidTarget(bunit))
			{
				// AddUnique keeps each unit listed once while it stays inside the trigger.
				hitUnits.AddUnique(bunit);
			}
			break;
		case LcCollisionType.GROUND:
			if (OnHit != null)
			{
				OnHit(this);
			}
			if (OnHitGround != null)
			{
				OnHitGround(this);
			}
			break;
		}
	}

	// 인접 충돌체 체크 이벤트(마지막에 처리)
	void OnTriggerExit(Collider other)
	{
		// Exit is not gated by IsFinished, so units are still removed from the list after the
		// collider finishes.
		if (IsSkipCollision) return;
		// 충돌 객체가 콜리전 정보를 갖고 있지 않으면 무시
		CollideObject collideObj = other.gameObject.GetComponent<CollideObject>();
		if (collideObj == null) return;

		switch (collideObj.collisionType)
		{
		case LcCollisionType.BATTLE_UNIT_CHARACTER:
			BattleUnit bunit = other.gameObject.GetComponent<BattleUnit>();
			// 대상 유닛에서 히트처리 종료
			hitUnits.Remove(bunit);
			break;
		default:
			break;
		}
	}
	public void SetCollierSpeed(float speed)
	{
		var animations = this.GetComponentsInChildren<Animation>();
		if(animations != null)
		{
			foreach(Animation item in animations)
			{
				foreach(AnimationState state in item)
					state.speed = speed;
			}
		}

		var particles = this.GetComponentsInChildren<ParticleSystem>();
		if(particles != null)
		{
			foreach(ParticleSystem item in particles)
				item.playbackSpeed = speed;
		}

		var sprites = this.GetComponentsInChildren<tk2dSpriteAnimator>();
		if(sprites != null)
		{
			foreach(tk2dSpriteAnimator item in sprites)
			{
				item.MotionSpeed = speed;
			}
		}
	}
	public void OnStun()
	{
		// Requires Setup to have run; Projectile is null before Setup and after Clear.
		Projectile.OnStunHandler();
	}
}
