/*
 * Drives a legacy Animation component on the sequencer's affected object across the event
 * lifecycle. FireEvent sets the wrap mode and starts the clip by name. ProcessEvent and
 * ResumeEvent set the clip's speed to playbackSpeed, PauseEvent sets it to 0, and StopEvent stops
 * the whole component.
 */
using UnityEngine;

namespace JaltaVan
{
    /// <summary>
    /// Plays an animation clip on the affected object from the event's fire time, at playbackSpeed.
    /// Pausing holds the clip where it is; an Animation Play Helper may pause it for a while.
    /// </summary>
    [USequencerFriendlyName("Custom Play Advanced Animation")]
    [USequencerEvent("Custom/Play Advanced Animation")]
    public class CustomUSPlayAdvancedAnimEvent : USEventBase
    {
        public AnimationClip animationClip;
        public WrapMode wrapMode = WrapMode.Once;
        public float playbackSpeed = 1f;
        public USCustom_AnimationPlayHelper helper;

        /// <summary>
        /// The component is fetched again on every call, so each handler works on whatever
        /// Animation the affected object has at that moment.
        /// </summary>
        private Animation Anim
        {
            get { return AffectedObject == null ? null : AffectedObject.GetComponent<Animation>(); }
        }

        public override void FireEvent ()
        {
            Animation anim = Anim;
            if (anim == null || animationClip == null)
                return;

            anim.wrapMode = wrapMode;
            anim.Play(animationClip.name);
            // Play and the indexer both look the clip up by its name, so the clip must be added to
            // the Animation under that name.
            anim[animationClip.name].speed = playbackSpeed;
        }

        public override void ProcessEvent (float runningTime)
        {
            Animation anim = Anim;
            if (anim == null || animationClip == null)
                return;

            anim[animationClip.name].speed = playbackSpeed;
        }

        public override void PauseEvent ()
        {
            Animation anim = Anim;
            if (anim != null && animationClip != null)
                anim[animationClip.name].speed = 0f;
        }

        public override void ResumeEvent ()
        {
            Animation anim = Anim;
            if (anim != null && animationClip != null)
                anim[animationClip.name].speed = playbackSpeed;
        }

        public override void StopEvent ()
        {
            Animation anim = Anim;
            // Stop halts every state on the component, and it runs even when no clip is set.
            if (anim != null)
                anim.Stop();
        }
    }
}
