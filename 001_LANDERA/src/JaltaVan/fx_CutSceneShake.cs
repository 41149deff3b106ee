using System;
using UnityEngine;
using JaltaVan;

namespace JaltaVan
{	
    /// <summary>
    /// Jerks the object along world X every m_Shake_interval seconds, alternating sides, by a
    /// random amount between min and max power.
    /// </summary>
    [USequencerFriendlyName("Shake Object")]
	[USequencerEvent("Custom/Shake Object")]
    public class fx_CutSceneShake : USEventBase
	{
        Vector3 obj_pos;
        Transform obj_trans;

        public float m_Shake_min_power;
        public float m_Shake_max_power;
	
        public float m_Shake_interval;
        float time;

        bool shake_right = false;

		public override void FireEvent ()
		{				
		}

        public override void ProcessEvent(float runningTime)
        {
            // FireEvent does nothing, so the resting position is captured on the first
            // ProcessEvent; a null obj_trans means "not captured yet".
            if (obj_trans == null)
            {
                this.obj_trans = this.AffectedObject.transform;
                this.obj_pos = obj_trans.position;

                this.time = runningTime;
            }

            if (runningTime - this.time > m_Shake_interval)
            {
                this.time = runningTime;

                // Resets to the resting position before each offset so the offsets do not add up.
                obj_trans.position = obj_pos;

                if(shake_right)
                {
                    obj_trans.position = new Vector3 ( obj_pos.x + UnityEngine.Random.Range(m_Shake_min_power, m_Shake_max_power),
                                                        obj_pos.y,
                                                            obj_pos.z);
                    shake_right = false;
                }
                else
                {
                    // shake_right starts false, so the first jump goes to the left.
                    obj_trans.position = new Vector3 ( obj_pos.x - UnityEngine.Random.Range(m_Shake_min_power, m_Shake_max_power),
                                                        obj_pos.y,
                                                            obj_pos.z);
                    shake_right = true;
                }
            }
        }

        /// <summary>
        /// End, Stop and Pause all restore the resting position and clear obj_trans, so the next
        /// ProcessEvent captures it again.
        /// </summary>
        public override void EndEvent()
        {
            if (obj_trans != null)
            {
                obj_trans.position = obj_pos;
            }
            obj_trans = null;
        }

        public override void StopEvent()
        {
            if(obj_trans != null)
            {
                obj_trans.position = obj_pos;
            }
            obj_trans = null;
        }

        public override void PauseEvent()
        {
            if (obj_trans != null)
            {
                obj_trans.position = obj_pos;
            }
            obj_trans = null;
        }
	}
}
