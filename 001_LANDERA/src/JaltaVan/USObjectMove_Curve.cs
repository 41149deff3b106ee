using System;
using UnityEngine;
using JaltaVan;

namespace JaltaVan
{	
	/// <summary>
	/// Offsets the object along one local axis by the clamped curve value times moveDis, with the
	/// curve sampled at running time over Duration.
	/// </summary>
	[USequencerFriendlyName("Move Object_Curve")]
	[USequencerEvent("Custom/Move Object_Curve")]	
	public class USObjectMove_Curve : USEventBase
	{		
		public float moveDis = 0f;
		public bool isFirst = true;
		public MOVE_DIR dir;
    /// <summary>
    /// The default curve is flat at 1, so an unedited event jumps straight to the full moveDis and
    /// holds there.
    /// </summary>
    public AnimationCurve Curve = new AnimationCurve(new Keyframe(-1f, 1f), new Keyframe(1f, 1f));
		public enum MOVE_DIR
		{
			Horizontal = 0,
			Vertical = 1,
		};
		
		
		Vector3 StartPos = Vector3.zero;
    Transform obj_trans;
		
		public override void FireEvent ()
		{				      
    	USTimelineEvent timeEvent = transform.parent.GetComponent<USTimelineEvent>();
      this.isFirst = true;
      for (int i = 0; i < timeEvent.Events.Length; i++)
      {
        USEventBase _Event = timeEvent.Event(i);
      
        if( _Event != null && (_Event.GetComponent<USObjectMove>() || _Event.GetComponent<USObjectMove_Curve>()))
        {
            if (_Event.FireTime < this.FireTime && _Event.Equals(this) == false)
            {
                this.isFirst = false;
                break;
            }
        }
      }
      
			if( StartPos.Equals(Vector3.zero) )
			{
        this.obj_trans = this.AffectedObject.transform;
        this.StartPos = this.obj_trans.localPosition;
			}

      this.obj_trans.localPosition = this.StartPos;			
		}

		public override void ProcessEvent (float runningTime)
		{
      // The value is clamped to -1..1: a curve value of 1.4 gives moveDis, and -0.5 gives half of
      // moveDis in the opposite direction.
      float pos = Mathf.Clamp(Curve.Evaluate(runningTime / this.Duration ), -1f, 1f) * this.moveDis;

      if( this.obj_trans != null )
      {
        if( this.dir == MOVE_DIR.Horizontal )
        {
          this.obj_trans.localPosition = new Vector3(this.StartPos.x + pos, this.StartPos.y, this.StartPos.z);
        }
        else if( this.dir == MOVE_DIR.Vertical )
        {
          this.obj_trans.localPosition = new Vector3(this.StartPos.x, this.StartPos.y + pos, this.StartPos.z);
        }
      }
    }

    public override void StopEvent()
    {
      if( this.obj_trans != null )
      {
        if (this.isFirst)
        {
          this.obj_trans.localPosition = this.StartPos;  
        }

        this.StartPos = Vector3.zero;  
      }
    }
	}
}
