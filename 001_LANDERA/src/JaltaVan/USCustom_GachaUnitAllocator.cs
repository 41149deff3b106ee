/*
 * A sequencer event that spawns either a plain prefab copy or a VillageUnit at SpawnTransform. It
 * then points each timeline container at a transform inside the spawned object, chosen by that
 * container's TargetType. Def must be set before FireEvent for the unit path to be taken. Update
 * advances the spawned unit's time every frame. The silhouette colour applies only to spawned
 * units.
 */
using UnityEngine;

namespace JaltaVan
{
    [USequencerFriendlyName("Dynamic Object Allocation")]
    [USequencerEvent("Custom/Gacha Unit Allocator")]
    public class USCustom_GachaUnitAllocator : USEventBase
    {
        public enum ETARGET_TYPE
        {
            Transform,
            Animation,
        }
        public GameObject SpawnPrefab;
        public Transform SpawnTransform;
        /// <summary>
        /// A parallel array to TargetContainer: entry i chooses the target for container i. Both
        /// arrays must be the same length and non-empty, or FireEvent stops.
        /// </summary>
        public ETARGET_TYPE[] TargetType;
        public USTimelineContainer[] TargetContainer;
        public bool isSilhouette;
        public Color32 silhouetteColor=Color.white;
        private VillageUnit _unit;
        private BattleUnitDefinition _def;

        public override void FireEvent()
        {
            // SpawnPrefab is required even when a definition is set, although the unit path never
            // uses it.
            if (!SpawnPrefab || !SpawnTransform)
            {
                Debug.Log("Attempting to spawn a prefab pr SpawnTransform, but you haven't given a prefab or SpawnTransform to the event from USCustom_ObjectAllocator::FireEvent");
                return;
            }

            if (TargetType.Length != TargetContainer.Length || TargetType.Length == 0)
            {
                Debug.Log("Size of TargetType and TargetContainer is not same. || size is zero.");
                return;
            }

            if (_def == null)
            {
                GameObject spawnedObject = Instantiate(SpawnPrefab) as GameObject;
                // Activated regardless of the prefab's saved active state.
                spawnedObject.SetActive(true);
                spawnedObject.transform.parent = SpawnTransform;
                spawnedObject.transform.position = SpawnTransform.position;
                spawnedObject.transform.rotation = SpawnTransform.rotation;
                spawnedObject.transform.localScale = SpawnTransform.localScale;
                AllocationTarget(spawnedObject);

            }
            else
            {
                // The unit's position and rotation are set again after New to match
                // SpawnTransform.
                _unit = VillageUnit.New(_def, SpawnTransform, SpawnTransform.position, null);
                _unit.transform.position = SpawnTransform.position;
                _unit.transform.rotation = SpawnTransform.rotation;
                if (isSilhouette)
                {
                    // Silhouette colouring exists only in the unit path; prefab copies never
                    // receive it.
                    _unit.SetSilhouetteColors(silhouetteColor);
                }
                AllocationTarget(_unit.gameObject);
            }
        }

        public override void ProcessEvent(float deltaTime)
        {

        }

        /// <summary>
        /// Write-only. A non-null value chooses the VillageUnit path; null chooses the prefab path.
        /// </summary>
        public BattleUnitDefinition Def
        {
            set
            {
                _def = value;
            }
        }

        /// <summary>
        /// Searches depth-first and returns the transform of the first object that has T. With T =
        /// Transform, every GameObject has one, so the call always returns the object it was given.
        /// </summary>
        Transform FindComponent<T>(Transform t) where T : Component
        {
            if (t.GetComponent<T>() != null)
            {
                return t;
            }

            foreach (Transform c in t)
            {
                Transform ret = FindComponent<T>(c);
                if (ret != null)
                {
                    return ret;
                }
            }

            return null;
        }

        /// <summary>
        /// Example: TargetType [Transform, Animation]. Container 0 gets the spawned root. Container
        /// 1 gets the first child Animation whose object also has an FBXCharacterController, or
        /// null if there is none.
        /// </summary>
        void AllocationTarget(GameObject go)
        {
            int length = TargetContainer.Length;

            for (int i = 0; i < length; i++)
            {
                Transform target = null;

                switch (TargetType[i])
                {
                    case ETARGET_TYPE.Animation:
                        foreach (Animation animation in go.GetComponentsInChildren<Animation>())
                        {
                            if (animation.GetComponent<FBXCharacterController>() != null)
                            {
                                target = animation.transform;
                                // This break leaves only the foreach; the break after the loop
                                // leaves the switch.
                                break;
                            }
                        }
                        break;
                    default:
                        target = FindComponent<Transform>(go.transform);
                        break;

                }

                TargetContainer[i].AffectedObject = target;
            }
        }

        void Update()
        {
            // Only a spawned unit is ticked here; prefab copies are not advanced.
            if (_unit != null)
            {
                _unit.AdvanceTime(Time.deltaTime);
            }
        }
    }
}
