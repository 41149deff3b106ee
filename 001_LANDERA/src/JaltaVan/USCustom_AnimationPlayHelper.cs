/*
 * A sequencer event that holds a linked CustomUSPlayAdvancedAnimEvent still for the length of this
 * event. Firing sets its playback speed to 0 and pauses it. Ending sets the speed back to 1 and
 * resumes it, whatever the speed was before the pause.
 */
using UnityEngine;
using JaltaVan;

namespace JaltaVan
{
    [USequencerFriendlyName("Animation Play Helper")]
    [USequencerEvent("Custom/Animation Play Helper")] 
    public class USCustom_AnimationPlayHelper : USEventBase
    {
        public enum ETARGET_TYPE
        {
            Animation,
        }

        public CustomUSPlayAdvancedAnimEvent ani;
        public void Update()
        {
            // Outside play mode it rewrites the animation event's helper reference on every
            // Update, so the link follows changes made in the editor.
            if (Application.isPlaying == false)
            {
                ani.helper = this;
            }
        }

        public override void FireEvent ()
        {
            if (ani)
            {
                ani.playbackSpeed = 0f;
                ani.PauseEvent();
            }
        }

        public override void ProcessEvent (float deltaTime)
        {
        }

        public override void EndEvent ()
        {
            if (ani)
            {
                ani.playbackSpeed = 1f;
                ani.ResumeEvent();
            }
        }
    }
}
