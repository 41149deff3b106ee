using UnityEngine;

//gothique 27 이후 ScalableImage에서 항상 scale linear / scale 곡선 대신 ObscaleAni를 사용하게 됨.
//그에 따른 Interface 작성.
public interface IScaleAniApplier {
    void ApplyScaleAniValue(Vector2 scale);
}

public interface IVFXSpawner {
    Vector2 GetVFXSpawnerPosition(VFXObject vfx);
    Transform GetVFXSpawnerTransform(VFXObject vfx);
    Transform GetVFXSpawnerNodeTransform(string node);
    void HandleVFXDead(VFXObject vfx);

    // VFXSpawner데이터를 가져오고, VFX의 Spawn/Dead를 처리하고, spawncount, delay, multiplier 처리.
    VFXDefinition[] GetVFXDefinitions();
    void HandleVFXSpawn(VFXObject vfx);
    /// <summary>
    /// Spawn count and elapsed seconds are read and written per VFXDefinition. An implementer
    /// therefore keeps separate state for each definition returned by GetVFXDefinitions.
    /// </summary>
    void IncreaseVFXSpawnCount(VFXDefinition d);
    int GetVFXSpawnCount(VFXDefinition d);
    float GetVFXSpawnerElapsedSec(VFXDefinition d);
    void SetVFXSpawnerElapsedSec(VFXDefinition d, float dt_sec);
    float GetVFXSpawnDirectionValue();
    // body scaling을 유닛 크기에 곱할지 결정하는 함수 (180진행 객체 VFX 관련)
    bool GetVFXSpawnUseBodyScaling();
    Vector2 GetVFXSpawnBodyScalingValue();
    /// <summary>
    /// IsUpdatableMotionSpeed and UpdateMotionSpeed are separate members, so a motion speed can be
    /// reported without being refreshed on every query.
    /// </summary>
    float GetMotionSpeed();
    bool IsUpdatableMotionSpeed();
    void UpdateMotionSpeed();
    UnitActionManager GetActionManager();
}

public interface IKeyDefinitionData {
    string GetDefinitionKeyName();
    void DisposeDefinition();
    void UpdateOutsideLink();
}

public interface ISceneSharedObject {
    void RegisterToSceneSharedObjectManager();
    void DisposeSharedObject();
}

/// <summary>
/// Pool code works only through this interface. PoolItemGameObject exposes the scene object without
/// the pool knowing the item's concrete component type.
/// </summary>
public interface IPoolItem {
    GameObject PoolItemGameObject { get; }
    void ResetPoolItem();
    void DiscardPoolItem();
    void Release();
}
