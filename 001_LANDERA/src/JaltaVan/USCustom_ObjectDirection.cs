/*
 * A sequencer event that turns the affected object to face left or right. In edit mode, and in
 * play mode when the parent has no VillageUnit, it sets the sign of localScale.x: negative for
 * left, positive for right. When the parent is a VillageUnit, it instead gives the unit an
 * endlessly looping move sequence that reapplies the facing side before each time step.
 */
using UnityEngine;

using JaltaVan;

namespace JaltaVan
{
    [USequencerEvent("Custom/Character Direction")]
    [USequencerFriendlyName("Character Direction")]
    public class USCustom_ObjectDirection : USEventBase
    {
        public enum EDIRECTION
        {
            ToLeft,
            ToRight,
        }

        [SerializeField]
        private EDIRECTION _direction;

        public override void FireEvent()
        {
            if (CutsceneFlowController.IsEditMode == true)
            {
                // Example: a scale x of 1.5 becomes -1.5 for ToLeft and 1.5 for ToRight. Because
                // Abs is applied first, firing again gives the same result.
                AffectedObject.transform.localScale = new Vector3(Mathf.Abs(AffectedObject.transform.localScale.x) * (_direction == EDIRECTION.ToLeft ? -1 : 1), AffectedObject.transform.localScale.y, AffectedObject.transform.localScale.z);
            }
            else
            {
                // Only the direct parent is checked, so AffectedObject must have a parent.
                VillageUnit vu = AffectedObject.transform.parent.GetComponent<VillageUnit>();
                if (vu != null)
                {
                    // The new manager replaces any move sequence the unit already had.
                    vu.MoveActor = new PatternActionManager();
                    PatternActionMoveSequence pams = new PatternActionMoveSequence(vu.gameObject);
                    pams.movePerSec = 192;
                    pams.IsInfiniteLoop = true;
                    // Because the side is reapplied before every time advance, the facing holds
                    // for as long as the sequence runs.
                    pams.OnBeforeAdvanceTime += (dt_sec) =>
                    {
                        vu.Fbx.UpdateSide(_direction == EDIRECTION.ToLeft ? VillageFacedSide.FACED_LEFT : VillageFacedSide.FACED_RIGHT);
                    };
                    vu.MoveActor.ResetSequence();
                    vu.MoveActor.Add(pams);


                }
                else
                {
                    AffectedObject.transform.localScale = new Vector3(Mathf.Abs(AffectedObject.transform.localScale.x) * (_direction == EDIRECTION.ToLeft ? -1 : 1), AffectedObject.transform.localScale.y, AffectedObject.transform.localScale.z);

                }
            }
        }

        public override void ProcessEvent(float deltaTime)
        {

        }
    }
}
