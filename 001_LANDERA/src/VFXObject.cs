/*
 * Runs spawned visual effects: it takes each from the pool or builds it from the prefab, parents
 * and flips it by its definition and spawner, moves it through ALIVE, DIEING and DEAD as time
 * advances, then releases or destroys it. The static activeVFXs list is shared: Run adds to it,
 * AdvanceVFXs ticks and disposes the dead, and ClearAll disposes every entry. An IVFXSpawner
 * supplies position, parent transforms, direction, body scale, speed and spawn counters. New must
 * come before Run, because Run reads the Definition and Spawner that New sets.
 */
using UnityEngine;
using System.Collections.Generic;

// Visual Effect 객체(안정적, 라이브)
public class VFXObject : MonoBehaviour, IScaleAniApplier
{
	/// <summary>
	/// Used as the lifetime when a definition's lifetime is negative.
	/// </summary>
	public const float kMAX_LIFETIME_SEC = 20.0f;
	public delegate void VFXObjectDelegate(VFXObject vfx);

	public event VFXObjectDelegate OnFinished;

	// 전역 VFX 컨테이너
	public static Transform tmVFXGroup;

	// 강제 정리용 정적 리스트
	protected static List<VFXObject> activeVFXs = new List<VFXObject>();

	/// <summary>
	/// Iterates a clone, because destroying an object runs OnDestroy, which removes it from
	/// activeVFXs.
	/// </summary>
	public static void ClearAll()
	{
		List<VFXObject> vfxs = activeVFXs.Clone();
		foreach (VFXObject vfx in vfxs)
		{
			vfx.Dispose();
		}
		activeVFXs.Clear();
	}

	protected static void AddActive(VFXObject vfx)
	{
		activeVFXs.Add(vfx);
	}

	public static void RemoveActive(VFXObject vfx)
	{
		activeVFXs.Remove(vfx);
	}

	/// <summary>
	/// Each effect advances by dt_sec. An effect that reached DEAD is removed explicitly, because a
	/// pooled object is released rather than destroyed, so its OnDestroy does not run.
	/// </summary>
	public static void AdvanceVFXs(float dt_sec)
	{
		List<VFXObject> actor = activeVFXs.Clone();
		foreach (VFXObject vfx in actor)
		{
			vfx.AdvanceTime(dt_sec);
			if (vfx.CurrentState == VFXObject.VFXState.DEAD)
			{
				activeVFXs.Remove(vfx);
				vfx.Dispose();
			}
		}
	}

	bool isForceNoAttach = false;
	public bool IsForceNoAttach
	{
		get
		{
			return isForceNoAttach;
		}
		protected set
		{
			isForceNoAttach = value;
		}
	}

	// 이펙트 정의 내역
	VFXDefinition definition = null;

	public VFXDefinition Definition
	{
		get
		{
			return definition;
		}
	}

	// VFX 객체 생성 소스
	IVFXSpawner spawner = null;

	// Spawner Used ScaleAni
	Vector2 bodyScalingValue = Vector2.one;
	public Vector2 BodyScalingValue
	{
		get
		{
			return bodyScalingValue;
		}
		protected set
		{
			bodyScalingValue = value;
		}
	}

	// VFX 객체 생성 소스
	public IVFXSpawner Spawner
	{
		get
		{
			return spawner;
		}
	}

	UnitActionManager actionManager = null;

	public UnitActionManager ActionManager
	{
		get
		{
			return actionManager;
		}
		set
		{
			actionManager = value;
		}
	}

	/// <summary>
	/// For each definition still under its spawnCount, this adds dt_sec to the spawner's elapsed
	/// time and spawns one effect per full interval. Example: interval 0.5, count 3, elapsed 0, dt
	/// 1.2 gives two spawns, at 1.2 and then 0.7, and keeps 0.2 for the next call. The loop breaks
	/// as soon as the count is reached.
	/// </summary>
	public static void AdvanceVFXSpawn(IVFXSpawner spawner, float dt_sec)
	{
		// 생성용 정의 정보 체크
		VFXDefinition[] defs = spawner.GetVFXDefinitions();
		if (defs == null) return;
		foreach (VFXDefinition vfx in defs)
		{
			if (vfx == null) continue;
			// 갯수 이내인 경우만 처리
			if (spawner.GetVFXSpawnCount(vfx) >= vfx.spawnCount) continue;

			// spawn interval 연산
			float vfxElapsedSec = spawner.GetVFXSpawnerElapsedSec(vfx) + dt_sec;
			spawner.SetVFXSpawnerElapsedSec(vfx, vfxElapsedSec);
			// 갯수별로 spawn
			while (vfxElapsedSec >= vfx.spawnIntevalSec)
			{
				vfxElapsedSec -= vfx.spawnIntevalSec;
				// 생성
				VFXObject spawned = VFXObject.New(vfx, spawner);
				spawned.Run();
				// 스폰 핸들러
				spawner.HandleVFXSpawn(spawned);
				// 갯수 증가
				spawner.IncreaseVFXSpawnCount(vfx);
				if (spawner.GetActionManager() != null)
				{
					spawner.GetActionManager().AddVFX(spawned);
				}
				// 갯수 이내에서만 분출
				if (spawner.GetVFXSpawnCount(vfx) >= vfx.spawnCount) break;
				// Only spawns that did not hit the count limit reach this point. One left without
				// a parent is flagged for forced destruction and deactivated.
				if (spawned.transform.parent == null)
				{
					spawned.shouldForceDestory = true;
					KyUtil.SetDeactive(spawned.gameObject, -3f);
				}
			}
			// spawn interval 업데이트
			spawner.SetVFXSpawnerElapsedSec(vfx, vfxElapsedSec);
		}
	}

	// 그냥 특정 월드 영역에 호출
	public static VFXObject NewGlobalPositionVFX(VFXDefinition def, float direction, Vector2 pos, Transform parent = null)
	{
		// 최초 나타나는 VFX는 VFXObject의 전역 컨테이너 하위
		var previousGroup = VFXObject.tmVFXGroup;
		// Swaps tmVFXGroup and the shared dummy spawner's direction only while New and Run use
		// them, then restores both. The dummy returns the group for every parent request, so the
		// effect ends up under the given parent, and localPosition is then overwritten with pos
		// and zPosition.
		if (parent != null) {
			tmVFXGroup = parent;
		}
		GlobalPositionDummySpawner.Shared.direction = direction;
		VFXObject vfx = VFXObject.New(def, GlobalPositionDummySpawner.Shared);
		vfx.IsForceNoAttach = true; // 글로벌은 무조건 붙이지 않음
		vfx.Run();
		GlobalPositionDummySpawner.Shared.direction = 1;
		VFXObject.tmVFXGroup = previousGroup;
		vfx.transform.localPosition = pos.ToXYN (def.zPosition);
		return vfx;
	}

	public static VFXObject NewGlobalPositionVFXScale(VFXDefinition def, float scale, float direction, Vector2 pos, Transform parent = null)
	{
		VFXObject basic = NewGlobalPositionVFX(def, direction, pos, parent);
		// Replaces the whole localScale, so body scaling and the direction sign held in z are
		// dropped.
		basic.transform.localScale = new Vector3 (scale, scale, 1f);
		return basic;
	}

	// VFX가 사용하는 prefab path 정보(조합)
	public static string GetPrefabPath(VFXDefinition def)
	{
		// E.g. prefab "Fire" gives "VFX/Fire".
		return string.Format ("VFX/{0}", def.prefab);
	}

	// 사전 호출 : 특정 VFX 프리팹을 게임에 필요하다는 것을 생성전 미리 알려서 그에 대한 전처리를 함(캐시, VFXDefinition.Cache() 함수 참고)
	public static VFXObject LoadPrefab(VFXDefinition def)
	{		
		// A pooled object is returned as it is. Otherwise a wrapper is built in the same shape as
		// the pool creator in VFXDefinition.
		GameObject pooled = ResourceManager.Shared.GrabPoolObject (GetPrefabPath (def));

		if (pooled != null) {
			return pooled.GetComponent<VFXObject> ();
		}

		var pgo = new GameObject (string.Format ("VFX_{0}", def.prefab));
		// 생성할 패브릭 정보
		GameObject prefab = ResourceManager.GetPrefabByPath(GetPrefabPath(def)) as GameObject;

		GameObject go = GameObject.Instantiate(prefab) as GameObject;
		go.transform.parent = pgo.transform;
		go.transform.Reset(); // transform 매트릭스 초기화
		VFXObject vfx = pgo.AddComponent<VFXObject>();
		if (vfx == null)
		{
			Debug.LogWarning(string.Format("[NULL VFX] {0}", def.prefab));
		}
		vfx.gameObject.FixChildrenParticleSystemScaling();
		return vfx;
	}

	// 사전 호출해서 생성된 VFXObject 사용자 정의 프리팹 오브젝트를 제공함.
	protected static VFXObject New(VFXDefinition def, IVFXSpawner spawner)
	{
		VFXObject vfx = VFXObject.LoadPrefab(def);
		if (vfx == null)
		{
			Debug.LogWarning(string.Format("\t[NULL VFX] {0}", def.prefab));
		}
		vfx.definition = def;
		vfx.spawner = spawner;
		// The action manager is taken only when the spawner reports an updatable motion speed.
		if (spawner.IsUpdatableMotionSpeed()) {
			vfx.actionManager = spawner.GetActionManager();
		}
		// 생성대상 부모 GameObject에 따름
		if (vfx.definition.attachNode != null)
		{
			// Parent priority: the named node first, then the spawner's transform when attach is
			// set, otherwise the global group.
			vfx.transform.parent = vfx.spawner.GetVFXSpawnerNodeTransform(vfx.definition.attachNode);
		}
		else if (vfx.definition.attach)
		{	// 부착타입 생성객체(유닛본체)에 부착
			vfx.transform.parent = vfx.Spawner.GetVFXSpawnerTransform(vfx);
		}
		else
		{	// self
			vfx.transform.parent = VFXObject.tmVFXGroup;
		}
		// 내부 표현방식 반전 구현
		if (vfx.Spawner.GetVFXSpawnDirectionValue() == -1)
		{
			// With direction -1 the effect turns 180 degrees about Y with the definition's Z
			// rotation, and its scale z becomes -1. With direction 1 no rotation is set here.
			vfx.transform.localRotation = Quaternion.Euler(0, 180, def.rotationZ);
			vfx.transform.localScale = new Vector3(vfx.transform.localScale.z, vfx.transform.localScale.y, -1);
		}
		// Zeroed here, because Run sets the final position.
		vfx.transform.localPosition = Vector3.zero;
		vfx.SetSpeed(vfx.Spawner.GetMotionSpeed());
		return vfx;
	}
	/// <summary>
	/// Resets for pool reuse. Setting ALIVE runs no side effects.
	/// </summary>
	public void Clear()
	{
		elapsedSec = 0.0f;
		definition = null;
		spawner = null;
		actionManager = null;
		scaleAni = null;
		if (deadFadeAni != null)
			deadFadeAni.Dispose();
		deadFadeAni = null;
		OnFinished = null;
		CurrentState = VFXState.ALIVE;
	}
	/// <summary>
	/// Notifies the spawner and the action manager, clears, then releases to the pool or destroys.
	/// OnDestroy passes false, so nothing is destroyed twice. If _go is null, Awake never ran and
	/// nothing is released.
	/// </summary>
	public void Dispose(bool is_destroy = true)
	{
		// Handler
		if (Spawner != null)
		{
			Spawner.HandleVFXDead(this);
		}
		if (actionManager != null)
		{
			actionManager.RemoveVFX(this);
		}
		// Reset
		Clear();
		// Destroy
		if (is_destroy)
		{
			if (_go == null) return;
			// 풀링 객체인 경우 재사용을 위해 반환
			GameObjectPoolItem poolItem = gameObject.GetPoolItem();
			if (poolItem != null)
			{
				poolItem.Release();
			}
			else
			{
				// 풀링 객체가 아니면 메모리 해제
				DestroyImmediate(gameObject);
			}
		}
	}
	/// <summary>
	/// After the first Clear the spawner and action manager are null, so the Dispose(false) here
	/// sends no second notice.
	/// </summary>
	void OnDestroy()
	{
		RemoveActive(this);
		Dispose(false);
	}

	/// <summary>
	/// Setting DEAD fires the DEAD callbacks at once and skips any fade. AdvanceVFXs disposes the
	/// effect on its next pass.
	/// </summary>
	public void Kill()
	{
		CurrentState = VFXState.DEAD;
	}

	/// <summary>
	/// Lifetime 0 makes ShouldDead true on the first tick.
	/// </summary>
	public void Run()
	{
		lifeTimeSec = Definition.lifetime;
		if (lifeTimeSec < 0.0f)
		{
			lifeTimeSec = kMAX_LIFETIME_SEC;
		}
		Vector2 offset = new Vector2(Definition.offsetX.Value, Definition.offsetY.Value);
		// Example: offsetX 0.5, offsetY 0.2 and direction -1 give (-40, 20).
		offset.x *= 80;
		offset.y *= 100;
		offset.x *= Spawner.GetVFXSpawnDirectionValue();
		// attach 체크는 부모 노드에 부착만 제약. 포지션 정보는 그래도 존재
		if (IsForceNoAttach == false && Definition.attachNode != null)
		{
			transform.localPosition = offset.ToXY0();
			transform.localRotation = Quaternion.Euler(0, 180, 0);
		}
		else
		{
			transform.position = (Spawner.GetVFXSpawnerPosition(this) + offset).ToXY0();
		}

		transform.SetLocalZ (Definition.zPosition);

		bool bodyScaling = true;
		if (Definition.scalingVfx == BodyScalingType.USE_PARENT_SETTING)
		{
			// 스포너 설정치 대로
			bodyScaling = Spawner.GetVFXSpawnUseBodyScaling();
		}
		else
		{
			// A definition setting other than USE_PARENT_SETTING overrides the spawner.
			bodyScaling = Definition.scalingVfx == BodyScalingType.TRUE;
		}
		if (bodyScaling)
		{
			BodyScalingValue = Spawner.GetVFXSpawnBodyScalingValue();
		}
		else
		{
			// No Scaling
			BodyScalingValue = Vector2.one;
		}

		// 애니메이션 설정
		ApplyBodyScaling();

		if (Definition.scaleAni != null)
		{
			// Cloned, so each instance keeps its own animation state.
			scaleAni = Definition.scaleAni.Clone();
			scaleAni.SetupAnimation(this);
		}

		// clip함수로 play중이어도 SFX가 재생 가능하도록.
		if (Definition.sfxInline != null)
		{
			// sfx attach on projectile and the sfx context adds to the action manager says fire time is started.
			var audios = AudioDefinition.ParseInline(Definition.sfxInline);
			foreach( var sfx in audios )
			{
				// Sound plays at this effect's speed and is handed to the action manager, if there
				// is one.
				AudioContext sfxAudio = AudioManager.Shared.Play(sfx, false, Speed);
				if( actionManager != null ) {
					actionManager.AddSFX( sfxAudio );
				}
			}			
		}
		// Registered last, so AdvanceVFXs ticks only effects that have been run.
		AddActive(this);
	}

	float elapsedSec;
	public float ElapsedSec
	{
		get
		{
			return elapsedSec;
		}
	}

	ScaleAniValue scaleAni;
	FadeAni deadFadeAni;

	VFXState currentState;

	public VFXState CurrentState
	{
		get
		{
			return currentState;
		}
		// Side effects run only when the value changes. DEAD notifies the spawner and the action
		// manager, then raises OnFinished.
		set
		{
			VFXState prev = currentState;
			currentState = value;
			if (prev != CurrentState)
			{
				switch (CurrentState)
				{
				case VFXState.ALIVE:
					break;
				case VFXState.DIEING:
					break;
				case VFXState.DEAD:
					Spawner.HandleVFXDead(this);
					if (actionManager != null)
					{
						actionManager.RemoveVFX(this);
					}
					if (OnFinished != null)
					{
						OnFinished(this);
					}
					break;
				}
			}
		}
	}

	// 강제 폐기
	public bool shouldForceDestory = false;

	// 제거 판정
	float lifeTimeSec;

	public bool ShouldDead
	{
		get
		{
			if (shouldForceDestory) return true;
			return ElapsedSec >= lifeTimeSec;
		}
	}

	public enum VFXState : int
	{
		ALIVE, DIEING, DEAD
	}

	private GameObject _go;

	/// <summary>
	/// dt_sec is scaled by _speed first, e.g. speed 0.5 and dt 0.1 add 0.05. ALIVE becomes DIEING
	/// on one call, and DIEING becomes DEAD on a later call, either right away when there is no
	/// fade or when the cloned fade finishes. After Clear, with a null definition, only time
	/// accumulates.
	/// </summary>
	public void AdvanceTime(float dt_sec)
	{
		dt_sec *= _speed;
		elapsedSec += dt_sec;

		if (definition == null)
		{
			return;
		}
		switch (CurrentState)
		{
		case VFXState.ALIVE:
			// scale
			if (scaleAni != null && scaleAni.delaySec <= ElapsedSec)
			{
				scaleAni.AdvanceTime(dt_sec);
				// 트윈 유효 + 오토데드 -> 타입별 파괴처리
				if (scaleAni.isAutodead && scaleAni.ip.IsFinished)
				{
					shouldForceDestory = true;
				}
			}
			if (ShouldDead)
			{
				CurrentState = VFXState.DIEING;
			}
			break;
		case VFXState.DIEING:
			// 임계 과정 처리를 해당 스테이트가 끝나기 전까지 지속시킴.
			if (Definition.deadFadeAni != null)
			{
				if (deadFadeAni == null)
				{
					deadFadeAni = Definition.deadFadeAni.Clone();
					deadFadeAni.SetupAnimation(gameObject, Interpolate.EaseType.EaseOutCubic);
					deadFadeAni.OnFinished = delegate()
					{
						CurrentState = VFXState.DEAD;
					};
				}
				deadFadeAni.AdvanceTime(dt_sec);
			}
			else
			{
				CurrentState = VFXState.DEAD;
			}
			break;
		case VFXState.DEAD:
			break;
		}
	}

	[SerializeField]
	float _speed = 1;
	/// <summary>
	/// Setting Speed also marks the effect as speed-updatable.
	/// </summary>
	private float Speed {
		set { _speed = value;
			  updatableSpeed = true; }
		get { return _speed; }
	}

	public bool updatableSpeed = false;

	/// <summary>
	/// Pushes the speed to every child Animation state, ParticleSystem and tk2dSpriteAnimator.
	/// </summary>
	public void SetSpeed(float speed) 
	{
		Speed = speed;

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

	void Awake()
	{
		// Cached so Dispose can tell whether Awake ran.
		_go = gameObject;
	}

	/// <summary>
	/// Example: body (1.2, 1.2), scale (2, 1) and direction -1 give a localScale of (2.4, 1.2, -1).
	/// </summary>
	public void ApplyScaleAniValue(Vector2 scale)
	{
		gameObject.transform.localScale = (BodyScalingValue.MulEach(scale)).ToXYN(Spawner.GetVFXSpawnDirectionValue());
	}
	void ApplyBodyScaling()
	{
		ApplyScaleAniValue(Vector2.one);
		
	}
}
