using UnityEngine;

/// <summary>
/// IVFXSpawner의 기본 정의 구현.
/// VFX가 기본 구현 코드로 GlobalPosition 타입 이펙트 작업 만들도록.
/// 참고로 IVFXSpawner는 제대로된 BattleUnit 이펙트 충족을 위한 인터페이스이며, 간단히 바로 VFX만 디스플레이
/// 하기 위해서 임시로 만든구현임.
/// </summary>
public class GlobalPositionDummySpawner : IVFXSpawner
{
	public GlobalPositionDummySpawner() { }

	protected static GlobalPositionDummySpawner _shared = null;

	public static GlobalPositionDummySpawner Shared
	{
		get
		{
			// Lazily created single instance, shared by every global-position VFX.
			if (_shared == null)
				_shared = new GlobalPositionDummySpawner();
			return _shared;
		}
	}

	// 이펙트 스케일링 전략
	public float direction = 1;

	// InterfaceIVFXSpawner ==============================================================
	public Vector2 GetVFXSpawnerPosition(VFXObject vfx)
	{
		// Global effects get their position from the caller after Run, so the spawner position is
		// just the origin.
		return Vector2.zero;
	}
	public Transform GetVFXSpawnerTransform(VFXObject vfx)
	{
		// Both transforms return the group, so attached or node effects go under whichever group
		// is current at spawn time.
		return VFXObject.tmVFXGroup;
	}
	public Transform GetVFXSpawnerNodeTransform(string node)
	{
		return VFXObject.tmVFXGroup;
	}
	public void HandleVFXDead(VFXObject vfx)
	{
	}
	public VFXDefinition[] GetVFXDefinitions()
	{
		return null;
	}
	public void HandleVFXSpawn(VFXObject vfx)
	{
	}
	public void IncreaseVFXSpawnCount(VFXDefinition d)
	{
	}
	public int GetVFXSpawnCount(VFXDefinition d)
	{
		// Always 0 with no definitions, so periodic spawning never runs for this spawner.
		return 0;
	}
	public float GetVFXSpawnerElapsedSec(VFXDefinition d)
	{
		return 0;
	}
	public void SetVFXSpawnerElapsedSec(VFXDefinition d, float dt_sec)
	{
	}
	public float GetVFXSpawnDirectionValue()
	{
		return direction;
	}
	public bool GetVFXSpawnUseBodyScaling()
	{
		// 애니메이션에 스케일값 반영해서 생성해줌
		return true;
	}
	public Vector2 GetVFXSpawnBodyScalingValue()
	{
		// 몸체 스케일링 없음
		return Vector2.one;
	}
	public float GetMotionSpeed()
	{
		return 1.0f;
	}
	public bool IsUpdatableMotionSpeed()
	{
		return false;
	}
	public void UpdateMotionSpeed()
	{
	}
	public UnitActionManager GetActionManager()
	{
		return null;
	}
}
