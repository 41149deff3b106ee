/*
 * Builds the unit shown in a promotion cutscene and rebinds sequencer timelines to it. FireEvent
 * checks SpawnPrefab, SpawnTransform and the two target arrays. It then either clones the prefab
 * or creates a VillageUnit from the definitions set beforehand, and passes the new object to
 * AllocationTarget. AllocationTarget reads TargetType and TargetContainer as parallel arrays.
 * Update feeds the frame time to a created VillageUnit through AdvanceTime.
 */
using UnityEngine;

namespace JaltaVan
{
    /// <summary>
    /// Spawns the unit of a promotion cutscene from the given character, with its weapon and
    /// costume, or the placeholder prefab when no character is set, then points each target
    /// timeline at the spawned object.
    /// </summary>
    [USequencerFriendlyName("Upgrade Unit Allocation")]
    [USequencerEvent("Custom/Upgrade Unit Allocator")]
    public class USCustom_UpgradeUnitAllocator : USEventBase
    {
        public enum ETARGET_TYPE
        {
            Transform,
            Animation,
        }
        public GameObject SpawnPrefab;
        public Transform SpawnTransform;
        public ETARGET_TYPE[] TargetType;
        public USTimelineContainer[] TargetContainer;
        /// <summary>
        /// Set only on the VillageUnit path. Update reads it every frame, and the prefab path
        /// leaves it as it was.
        /// </summary>
        private VillageUnit _unit;

        /// <summary>
        /// Set before FireEvent to take effect.
        /// </summary>
        public BattleCharacterDefinition CharacterDef { get; set; }
        public BattleWeaponDefinition WeaponDef { get; set; }
        public CostumeDefinition CostumeDef { get; set; }

        public override void FireEvent()
        {
            if (!SpawnPrefab || !SpawnTransform)
            {
                Debug.Log("Attempting to spawn a prefab or SpawnTransform, but you haven't given a prefab or SpawnTransform to the event from USCustom_UpgradeUnitAllocator::FireEvent");
                return;
            }

            // Index i of TargetType goes with TargetContainer[i], so the two lengths must match.
            // An empty pair also stops the event, because there would be nothing to bind.
            if (TargetType.Length != TargetContainer.Length || TargetType.Length == 0)
            {
                Debug.Log("Size of TargetType and TargetContainer is not same. || size is zero.");
                return;
            }

            // Without CharacterDef, WeaponDef and CostumeDef are not read and the placeholder
            // prefab is spawned.
            if (CharacterDef == null)
            {
                GameObject spawnedObject = Instantiate(SpawnPrefab) as GameObject;
                spawnedObject.SetActive(true);
                // Parenting comes first. Then the world position and rotation are copied from
                // SpawnTransform, and localScale copies SpawnTransform's own local scale value.
                spawnedObject.transform.parent = SpawnTransform;
                spawnedObject.transform.position = SpawnTransform.position;
                spawnedObject.transform.rotation = SpawnTransform.rotation;
                spawnedObject.transform.localScale = SpawnTransform.localScale;
                AllocationTarget(spawnedObject);
            }
            else
            {
                if (CostumeDef != null)
                    _unit = VillageUnit.NewWithCostume(CharacterDef, WeaponDef, CostumeDef, SpawnTransform, SpawnTransform.position);
                else
                    _unit = VillageUnit.New(CharacterDef, WeaponDef, SpawnTransform, SpawnTransform.position);
                // Position and rotation are set again after the factory call, so the unit ends
                // exactly on SpawnTransform whatever the factory did with the position it was
                // given.
                _unit.transform.position = SpawnTransform.position;
                _unit.transform.rotation = SpawnTransform.rotation;
                AllocationTarget(_unit.gameObject);
            }
        }

        public override void ProcessEvent(float deltaTime)
        {
        }

        void AllocationTarget(GameObject go)
        {
            for (int i = 0; i < TargetContainer.Length; i++)
            {
                // Transform targets always get the spawned root. Only Animation targets search the
                // children.
                Transform target = go.transform;

                // The animation target is the first Animation that shares its object with an
                // FBXCharacterController; with none, the target becomes null.
                if (TargetType[i] == ETARGET_TYPE.Animation)
                {
                    target = null;
                    foreach (Animation animation in go.GetComponentsInChildren<Animation>())
                    {
                        if (animation.GetComponent<FBXCharacterController>() != null)
                        {
                            target = animation.transform;
                            break;
                        }
                    }
                }

                TargetContainer[i].AffectedObject = target;
            }
        }

        void Update()
        {
            // Update runs each frame while the component is active, before FireEvent as well as
            // after it. Until a VillageUnit exists it does nothing.
            if (_unit != null)
            {
                _unit.AdvanceTime(Time.deltaTime);
            }
        }
    }
}
