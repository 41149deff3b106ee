using System;
using UnityEngine;
using JaltaVan;

namespace JaltaVan
{	
	/// <summary>
	/// Same slide as USObjectMove, plus scrubbing a move clip on the character's Animation and
	/// playing an idle clip when the event ends.
	/// </summary>
	[USequencerEvent("Custom/Move Object")]
	[USequencerFriendlyName("Move Object")]
    public class USObjectMove2 : USEventBase
	{		
		public float moveDis = 0f;
		public bool isFirst = true;
		public float playbackSpeed = 1.0f;
		public MOVE_DIR dir;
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

        public _Move_Anim MoveAnim;
        public Animation FBX;
        public AnimationClip Clip;

		
        public enum _Move_Anim
        {
            None = 0,
            Move = 1,
            MoveHome = 2,
        };

        public _End_Anim EndAnim;
        public enum _End_Anim
        {
            None = 0,
            Idle_Home = 1,
            Idle = 2,
        };
		
		Vector3 StartPos = Vector3.zero;
        Transform obj_trans;

        private FBXCharacterController fbx_controller;
		
		public override void FireEvent ()
		{
            // Takes the first child Animation that also has an FBXCharacterController; if there is
            // none, FBX keeps whatever it held before.
            Animation[] ani = base.AffectedObject.GetComponentsInChildren<Animation>();
            foreach ( Animation an in ani)
            {
                if (an.GetComponent<FBXCharacterController>() != null)
                {
                    FBX = an;
                    this.fbx_controller = FBX.GetComponent<FBXCharacterController>();
                    break;
                }
            }

            // GetClip returns null when the Animation has no clip by that name, and ProcessEvent
            // then skips sampling.
            switch (MoveAnim)
            {
                case _Move_Anim.None:
                    Clip = null;
                    break;

                case _Move_Anim.Move:
                    Clip = FBX.animation.GetClip("move");
                    break;

                case _Move_Anim.MoveHome:
                    Clip = FBX.animation.GetClip("move_home");
                    break;
                 
            }

    	    USTimelineEvent timeEvent = transform.parent.GetComponent<USTimelineEvent>();
      
          this.isFirst = true;
          for (int i = 0; i < timeEvent.Events.Length; i++)
          {
            USEventBase _Event = timeEvent.Event(i);
            if( _Event != null )
            {
              // Only USObjectMove and USObjectMove_Curve events count as earlier moves here.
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
                // Duration 2, moveDis 4 and runningTime 1 give pos 2; after Duration it holds at
                // moveDis.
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

            // The non-short-circuit & evaluates both sides, and Clip.name is read only inside,
            // once both Clip and FBX are set.
            if (Clip != null & FBX != null)
            {
                FBX.animation.Play(Clip.name);
                // The pose follows the timeline rather than the Animation's own clock:
                // playbackSpeed 2 at runningTime 1.5 shows clip time 3.
                fbx_controller.Sample(Clip.name, runningTime * playbackSpeed);
                FBX.Sample();
            }
        }

        public override void StopEvent()
        {
            if (this.obj_trans != null)
            {
                if (this.isFirst)
                {
                    this.obj_trans.localPosition = this.StartPos;
                }

                this.StartPos = Vector3.zero;
            }
        }

        /// <summary>
        /// On end the object stays where the slide left it and the chosen idle clip starts playing
        /// on its own, without sampling.
        /// </summary>
        public override void EndEvent()
        {
            switch (EndAnim)
            {
                case _End_Anim.None:
                    Clip = null;
                    break;

                case _End_Anim.Idle_Home:
                    Clip = FBX.animation.GetClip("idle_home");
                    break;

                case _End_Anim.Idle:
                    Clip = FBX.animation.GetClip("idle");
                    break;
            }

            if (Clip != null & FBX != null)
            {
                FBX.animation.Play(Clip.name);
            }
        }
	}
}
