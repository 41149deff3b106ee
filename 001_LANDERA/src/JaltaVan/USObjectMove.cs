using System;
using UnityEngine;
using JaltaVan;

namespace JaltaVan
{	
	/// <summary>
	/// Slides the affected object moveDis along one of eight directions over Duration, starting
	/// from its local position at the first fire.
	/// </summary>
	[USequencerFriendlyName("Move Object")]
	public class USObjectMove : USEventBase
	{		
		public float moveDis = 0f;
		public bool isFirst = true;
		public MOVE_DIR dir;
		/// <summary>
		/// Unity saves enum fields as their integer values, so renumbering these changes what
		/// existing timelines move toward.
		/// </summary>
		public enum MOVE_DIR
		{
			right = 0,
			left = 1,
			up = 2,
			down = 3,
			upRight = 4,
			upLeft = 5,
			downRight = 6,
			downLeft = 7,
		};
		
		
		Vector3 StartPos = Vector3.zero;
    Transform obj_trans;
		
		public override void FireEvent ()
		{				      
    	// isFirst goes false when another move event on the same timeline fires earlier; only the
    	// first one puts the object back on stop.
    	USTimelineEvent timeEvent = transform.parent.GetComponent<USTimelineEvent>();
      this.isFirst = true;
      for (int i = 0; i < timeEvent.Events.Length; i++)
      {
        USEventBase _Event = timeEvent.Event(i);
        if( _Event != null )
        {
          if (_Event.GetComponent<USObjectMove>() || _Event.GetComponent<USObjectMove_Curve>())
          {
            if (_Event.FireTime < this.FireTime && _Event.Equals(this) == false)
            {
                this.isFirst = false;
                break;
            }    
          }
        }
      }
      
			// Vector3.zero means "not captured yet", so an object that really sits at local zero
			// is captured again on every fire.
			if( StartPos.Equals(Vector3.zero) )
			{
        this.obj_trans = this.AffectedObject.transform;
        this.StartPos = this.obj_trans.localPosition;
			}

      this.obj_trans.localPosition = this.StartPos;			
		}

		public override void ProcessEvent (float runningTime)
		{
      if( this.obj_trans != null )
      {
        float pos;

        if (runningTime <= this.Duration)
				{
          // A linear ramp: Duration 2, moveDis 4 and runningTime 0.5 give pos 1; after Duration it
          // holds at moveDis.
          pos = runningTime / this.Duration * this.moveDis;
				}
        else
        {
          pos = this.moveDis;
        }

        if( this.dir == MOVE_DIR.right )
        {
          this.obj_trans.localPosition = new Vector3(this.StartPos.x + pos, this.StartPos.y, this.StartPos.z);
        }
        else if( this.dir == MOVE_DIR.left )
        {
          this.obj_trans.localPosition = new Vector3(this.StartPos.x - pos, this.StartPos.y, this.StartPos.z);
        }        
        else if( this.dir == MOVE_DIR.up )
        {
          this.obj_trans.localPosition = new Vector3(this.StartPos.x, this.StartPos.y + pos, this.StartPos.z);
        }  
        else if( this.dir == MOVE_DIR.down )
        {
          this.obj_trans.localPosition = new Vector3(this.StartPos.x, this.StartPos.y - pos, this.StartPos.z);
        }  
        else if( this.dir == MOVE_DIR.downLeft )
        {
          // Diagonals add pos on both axes, so the distance covered is moveDis times about 1.41.
          this.obj_trans.localPosition = new Vector3(this.StartPos.x - pos, this.StartPos.y - pos, this.StartPos.z);
        }       
        else if( this.dir == MOVE_DIR.downRight )
        {
          this.obj_trans.localPosition = new Vector3(this.StartPos.x + pos, this.StartPos.y - pos, this.StartPos.z);
        }     
        else if( this.dir == MOVE_DIR.upLeft )
        {
          this.obj_trans.localPosition = new Vector3(this.StartPos.x - pos, this.StartPos.y + pos, this.StartPos.z);
        }      
        else if( this.dir == MOVE_DIR.upRight )
        {
          this.obj_trans.localPosition = new Vector3(this.StartPos.x + pos, this.StartPos.y + pos, this.StartPos.z);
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

        // Clearing StartPos makes the next FireEvent read the position again.
        this.StartPos = Vector3.zero;  
      }
    }
	}
}
