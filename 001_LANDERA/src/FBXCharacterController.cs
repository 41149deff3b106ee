/*
 * Drives a legacy Animation component on an FBX character by hand. Awake indexes every
 * AnimationState by clip name and turns the per-clip event times in seconds into normalized times.
 * Play, PlayLoop and PlayVariableSpeedSkill pick a state and restart tracking through the
 * CurrentAnimationState setter. AdvanceTime, which this class never calls itself, then fires
 * timing events, mid-clip mirror flips, finish callbacks and delayed loop replays. A controller
 * not in accessory mode forwards each play, stop, sample and speed call to child controllers
 * flagged as accessories. The face helpers swap expressions by moving head children along local Z.
 */
using UnityEngine;
using System.Collections.Generic;


public class FBXCharacterController : MonoBehaviour {
	
	/// <summary>
	/// Name GetNode searches first, case-insensitively, when New picks the body root.
	/// </summary>
	public const string kBODY_ROOT_NODE_NAME = "root";
	
	/// <summary>
	/// Base clip names; Play and PlayLoop first try each with aniNamePrefix prepended.
	/// </summary>
	public const string kANI_IDLE_HOME = "idle_home";
	public const string kANI_MOVE_HOME = "move_home";
	public const string kANI_IDLE = "idle";
	public const string kANI_MOVE = "move";
	public const string kANI_GROGGY = "groggy";
	public const string kANI_TADA = "tada";
	public const string kANI_CEREMONY = "ceremony";
	public const string kANI_DEATH = "death";
	public const string kANI_ATTACK1 = "attack1";
	public const string kANI_ATTACK2 = "attack2";
	public const string kANI_CRITICAL_ATTACK = "critattack";
	public const string kANI_PRECHARGE = "precharge";
	public const string kANI_CHARGE = "charge";
	public const string kANI_ACTION = "action";
	public const string kANI_WOODENDUMMY_HIT = "hit";

	/// <summary>
	/// Each non-idle value's ToString() is looked up as a node name by SetFace; idle instead clears
	/// the face tracking.
	/// </summary>
	public enum FaceName
	{
		idle,
		angry,
		cry,
		groggy,
		shout,
		sleepy,
		smile
	};

	
	/// <summary>
	/// Receives the started clip name and the state's speed once play setup is done.
	/// </summary>
	public delegate void StringFloatDelegate( string aniname,float speed );
	

	public event StringFloatDelegate	OnAnimationBegan;
	
	/// <summary>
	/// Raised from AdvanceTime with the clip name and the 1-based count of timing marks passed so
	/// far, one call per mark.
	/// </summary>
	public event StringIntDelegate		OnTimingEvent;

	/// <summary>
	/// Raised from AdvanceTime once per play when the run duration elapses, before the per-play
	/// callback.
	/// </summary>
	public event StringDelegate			OnAnimationFinished;
	
	
	/// <summary>
	/// When prefix plus name exists in the table it wins over the bare name, e.g. prefix "x_" with
	/// "idle" plays "x_idle" if that clip exists.
	/// </summary>
	public string						aniNamePrefix = string.Empty;

	/// <summary>
	/// Taken from the static counter in New; used only to build LoopIntervalKey, so each
	/// controller's loop timer has its own key.
	/// </summary>
	protected long						sid;

	/// <summary>
	/// Event times in seconds per clip; Awake fills timingsNormalized for entries whose aniName
	/// matches a clip. The setter and the table builders iterate it without a null check.
	/// </summary>
	public AniTimingData[]				timings;
	
	/// <summary>
	/// Same format as timings, but each passed mark mirrors the object's X scale instead of raising
	/// an event.
	/// </summary>
	public AniTimingData[]				flips;
	
	/// <summary>
	/// Set by FbxUnitHelper.SetSkin to the skin material it assigns.
	/// </summary>
	public Material						sharedMaterial;
	
	/// <summary>
	/// True marks a follower: it is driven by a non-accessory parent's calls and does not forward
	/// calls to its own children.
	/// </summary>
	private bool						isAccesoryMode; public bool IsAccesoryMode{ get{ return isAccesoryMode; } set{ isAccesoryMode = value;} }
	
	public void UpdateSide( BattleArmySide aside )
	{
		UpdateSide(aside.ToVillageFacedSide());
	}
	
	/// <summary>
	/// Mirrors the model by the sign of local X scale, -1 for left and +1 for right, and resets Y
	/// and Z scale to 1; any other side leaves the scale alone.
	/// </summary>
	public void UpdateSide( VillageFacedSide vside )
	{
		const float z_scale = 1f;

		switch( vside )
		{
		case VillageFacedSide.FACED_LEFT:
			transform.localScale = new Vector3( -1f , 1f , z_scale );
			break;
		case VillageFacedSide.FACED_RIGHT:
			transform.localScale = new Vector3(  1f , 1f , z_scale );
			break;
		}
	}
	
	/// <summary>
	/// Clip name to state, rebuilt in Awake; every play call looks the clip up here.
	/// </summary>
	[SerializeField]
	private Dictionary<string,AnimationState>	anistateTable = new Dictionary<string,AnimationState>();

	[SerializeField]
	private Dictionary<string,AnimationState>	flipTable = new Dictionary<string,AnimationState>();


	private Transform						tmBodyRoot; public Transform TmBodyRoot{ get{ return tmBodyRoot;} protected set{ tmBodyRoot = value; } }

	/// <summary>
	/// Takes the FBX object from ResourceManager, assigns a fresh sid, parents it with zero offset
	/// and a 180° Y turn, and lets it animate off-screen. It then picks the body root and applies
	/// the facing. The body root falls back from "root" to "body" to the object's own transform, so
	/// TmBodyRoot is never null afterwards.
	/// </summary>
	public static FBXCharacterController New( string ani_prefab_name , Transform tm_parent , VillageFacedSide vside )
	{
		GameObject load = ResourceManager.Shared.GetFBX(ani_prefab_name);

		FBXCharacterController character = load.GetComponent<FBXCharacterController>();

		if( character == null )
		{
			Debug.LogError(" Reimport Asset ( " + ani_prefab_name + " ) ");
		}
 
		// Pre-increment, so the first controller gets sid 1.
		character.sid = ++_sid;
		
		character.transform.parent = tm_parent;
		character.transform.localPosition = Vector3.zero;
		character.transform.localRotation = Quaternion.Euler( 0 , 180 , 0 );
		
		// AlwaysAnimate keeps the clip advancing off-screen, so normalizedTime keeps moving for
		// AdvanceTime's mark checks.
		character.FBXAnimation.cullingType = AnimationCullingType.AlwaysAnimate;
		
		//body root 노드 가져오기.
		Transform body_root = character.GetNode( kBODY_ROOT_NODE_NAME );

		if( body_root == null )
		{
			body_root = character.GetNode( "body" );

			if( body_root == null )
			{
				body_root = character.GetNode( kBODY_ROOT_NODE_NAME );
			}

			if( body_root == null )
			{
				body_root = character.transform;
			}
		}
	
		character.TmBodyRoot = body_root;
		
		character.UpdateSide(vside);


		return character;
	}
	
	#region ## INITIALIZE
	
	/// <summary>
	/// goFbx must be set before the tables are built, since FBXAnimation reads goFbx.animation.
	/// </summary>
	void Awake(){
		goFbx = this.gameObject;
		
		BuildAniStateTable();
		BuildFlipTable();
	}

	void Start(){
	}

	/// <summary>
	/// Clears all listeners, stops the clip and clears the state, which also resets counters
	/// through the setter. It also clears the finish callback and loop counters and cancels any
	/// pending loop replay.
	/// </summary>
	public void Reset()
	{
		OnTimingEvent = null;
		OnAnimationBegan = null;
		OnAnimationFinished = null;
		
		// goFbx is still null before Awake, so Stop is skipped then.
		if( goFbx != null && FBXAnimation != null )
		{
			FBXAnimation.Stop();
		}
		
		CurrentAnimationState = null;

		cbAnimationFinished = null;
		paramAnimationFinished = null;

		maxLoopCount = 0;
		currentLoopCount = 0;
		
		MuInterval.Del( LoopIntervalKey );
	}
	
	/// <summary>
	/// Reset runs first so no callback or loop timer outlives the destroyed object.
	/// </summary>
	public void Dispose()
	{
		Reset();
		
		timings = null;

		flips = null;

		DestroyImmediate( this.gameObject );
	}
	
	#endregion
	#region ## PROPERTIES
	/// <summary>
	/// Assigning a state, even null, restarts tracking: counters, elapsed time, the play-speed
	/// divisor, the finish flag and LastSkillAnimationState all reset. For a non-null state its
	/// speed is forced to 1 and the first timing and flip entries with its name are cached. Callers
	/// that want another speed or a skill state must set them after assigning, as PlayLoop and
	/// PlayVariableSpeedSkill do.
	/// </summary>
	public AnimationState 					CurrentAnimationState{ get{ return currentAnimationState; } set{ currentAnimationState = value; LastSkillAnimationState = null; isAniFinishDispatched = false; aniElapsedSec = 0f; timingCount = 0; flipCount = 0; currentTimingData = null; currentFlipData = null; aniPlaySpeed = 1f; if( CurrentAnimationState != null ){ currentAnimationState.speed = 1f;foreach( AniTimingData td in this.timings ){ if( td.aniName == CurrentAnimationState.name ){ currentTimingData = td;break; }}foreach( AniTimingData fd in this.flips ){ if( fd.aniName == currentAnimationState.name ){ currentFlipData = fd;break; }}} } }
	public AnimationState					LastSkillAnimationState{ get{ return lastSkillAnimationState; } set{ lastSkillAnimationState = value; } }
	public float							AniElapsedSec{ get{ return aniElapsedSec; } }
	#endregion
	#region ## COMMON METHODS
	
	/// <summary>
	/// Advances the per-play clock and fires everything due. Timing and flip marks are compared
	/// with the state's normalizedTime, while the finish test compares aniElapsedSec with
	/// runAniDuration. Several marks passed in one step all fire, in order.
	/// </summary>
	public void AdvanceTime( float dt_sec ){
		
		if( CurrentAnimationState != null )
		{
			bool request_dispatch_callback = false;
			
			// Example for a skill: a 1.0 s clip with limit 1.0 and attackPerSec 2 gets
			// runAniDuration 0.8 and speed 0.625. The clip then takes 1.6 s, and this clock,
			// growing by dt/2, reaches 0.8 at that same moment.
			aniElapsedSec += dt_sec / aniPlaySpeed;
			
			// timingCount indexes the next unfired mark; the loop stops at the first mark still
			// ahead, so a mark listed after a later one waits for it.
			while( currentTimingData != null && currentTimingData.timingsNormalized.Length > timingCount )
			{
				if( currentTimingData.timingsNormalized[ timingCount ] <= CurrentAnimationState.normalizedTime )
				{
					timingCount++;
					
					if( OnTimingEvent != null )
					{
						OnTimingEvent( CurrentAnimationState.name , timingCount );
					}
				}
				else
				{
					break;
				}
			}
			
			while( currentFlipData != null && currentFlipData.timingsNormalized.Length > flipCount )
			{
				if( currentFlipData.timingsNormalized[ flipCount ] <= CurrentAnimationState.normalizedTime )
				{
					flipCount++;

					// Each passed flip mark toggles the X sign, so an even number of marks ends
					// with the facing it started with.
					goFbx.transform.SetScaleX( goFbx.transform.localScale.x * -1f );
				}
				else
				{
					break;
				}
			}
			
			// A looping clip with no per-play callback never finishes here; a looping clip with a
			// callback still finishes once after runAniDuration.
			if( ( CurrentAnimationState.wrapMode != WrapMode.Loop || cbAnimationFinished != null ) )
			{
				if( !isAniFinishDispatched && aniElapsedSec >= runAniDuration )
				{
					request_dispatch_callback = true;
				}
			}

			if( request_dispatch_callback )
			{
				WrapMode wrap_mode = CurrentAnimationState.wrapMode;
			
				string aniname = CurrentAnimationState.name;
				
				// The setter resets this flag again, but with the state cleared AdvanceTime does
				// nothing until the next play.
				isAniFinishDispatched = true;
				
				CurrentAnimationState = null;
				
				if( OnAnimationFinished != null )
				{
					OnAnimationFinished( aniname );
				}
				
				// Callback and parameter are copied and cleared before the call, so a callback
				// that calls Play keeps the callback it installs.
				ObjectDelegate cb = cbAnimationFinished;
 
				object cb_param = paramAnimationFinished;
				
				cbAnimationFinished = null;

				paramAnimationFinished = null;
				
				if( cb != null )
				{
					cb( cb_param );
				}
				
				// Replays are scheduled only for non-looping clips started by PlayLoop. Example:
				// loop_count 3 counts 0→1→2→3, giving the first play plus three replays, each
				// scheduled through MuInterval under LoopIntervalKey.
				if( wrap_mode != WrapMode.Loop && maxLoopCount > 0 && currentLoopCount < maxLoopCount )
				{
					currentLoopCount++;
					
					MuInterval.Set( LoopIntervalKey , (runcount)=>{ try{ ReplayForLoop(aniname); }catch{}} , loopDelaySec , 1 );
				}
			}
		}
	}
	#endregion
	#region ## PRIVATE MEMBERS
	
	/// <summary>
	/// Reads goFbx's animation component, so it needs Awake to have run.
	/// </summary>
	public Animation FBXAnimation
	{
		get
		{
			return goFbx.animation;
		}
	}
	
	/// <summary>
	/// Returns the first case-insensitive name match in GetComponentsInChildren order, which
	/// includes goFbx itself and skips inactive objects. Returns null when nothing matches or
	/// before Awake.
	/// </summary>
	public Transform GetNode( string node_name )
	{
		if( goFbx == null ){ return null; }
		
		Transform[] ts = goFbx.GetComponentsInChildren<Transform>();
		
		foreach( Transform t in ts )
		{
			if( t.gameObject.name.ToLower() == node_name.ToLower() )
			{
				return t;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Checks the exact name only; unlike Play it does not try aniNamePrefix.
	/// </summary>
	public bool IsAvailableAni( string action_name )
	{
		if( string.IsNullOrEmpty( action_name ) )
		{
			return false;
		}

		return anistateTable.ContainsKey( action_name );
	}

	/// <summary>
	/// Example: sid 7 gives "fbxchar.con7". Play, PlayLoop, PlayVariableSpeedSkill and Reset cancel
	/// the timer under this key before doing anything else.
	/// </summary>
	public string LoopIntervalKey
	{
		get
		{
			return  string.Format("fbxchar.con{0}" , sid );
		}
	}

	/// <summary>
	/// Starts a clip that AdvanceTime replays after it ends, up to loop_count times, with
	/// play_speed for the first run. Returns false, changing nothing, if neither the prefixed nor
	/// the bare name is known. A fade of 0 or less cuts straight to the clip.
	/// </summary>
	public bool PlayLoop( string action_name , float fade_sec=0.1f , int loop_count=9999 , float loop_delay_sec=0.7f , float play_speed=1f )
	{
		string prefix_action_name = aniNamePrefix + action_name;
		
		if( anistateTable.ContainsKey( prefix_action_name ) ){ action_name = prefix_action_name; }
		
		if( !anistateTable.ContainsKey( action_name ) )
		{
			return false;
		}

		MuInterval.Del( LoopIntervalKey );

		cbAnimationFinished = null;
		paramAnimationFinished = null;
		aniTimeMultiplier = 1f;

		// Negative counts become 0, so the clip plays once with no replays.
		maxLoopCount = Mathf.Clamp( loop_count , 0 , int.MaxValue );
		currentLoopCount = 0;
		loopDelaySec = loop_delay_sec;
		
		CurrentAnimationState = anistateTable[ action_name ];
		// Set after the assignment, because the setter resets speed to 1.
		CurrentAnimationState.speed = play_speed;
		
		FBXAnimation.clip = CurrentAnimationState.clip;
		
		// Example: a 2 s clip at play_speed 2 gives runAniDuration 1, and with aniPlaySpeed 1 the
		// elapsed clock reaches it after 1 real second.
		runAniDuration = CurrentAnimationState.length / play_speed;
		
		// A clip already playing is restarted with Stop and Play rather than cross-faded into
		// itself.
		if( FBXAnimation.IsPlaying(action_name) )
		{
			FBXAnimation.Stop();
			FBXAnimation.Play( action_name );
		}
		else
		{
			if( fade_sec <= 0f )
			{
				FBXAnimation.Stop();
				FBXAnimation.Play( action_name );
			}
			else
			{
				// The fade is capped at 80% of the clip length, e.g. a 0.1 s fade on a 0.1 s clip
				// becomes 0.08 s.
				FBXAnimation.CrossFade( action_name , Mathf.Min( fade_sec , CurrentAnimationState.length*0.8f ) );
			}
		}


		if( !IsAccesoryMode )
		{
			
			// GetComponentsInChildren also returns this controller, hence the ch == this skip;
			// non-accessory children are skipped, and accessories do not forward further.
			FBXCharacterController[] chars = gameObject.GetComponentsInChildren<FBXCharacterController>();
			
			foreach( FBXCharacterController ch in chars )
			{
				if( ch == this || !ch.IsAccesoryMode ){ continue; }

				 // Followers get the resolved name, so they need a clip under exactly that name or
				 // their own prefix form; their first run uses speed 1.
				 ch.PlayLoop( action_name , fade_sec , loop_count , loop_delay_sec , 1f );
			}
		}

		if( OnAnimationBegan != null )
		{
			OnAnimationBegan( action_name , CurrentAnimationState.speed );
		}
		
		return true;
	}
	
	/// <summary>
	/// Restarts the clip for the next loop pass and leaves the loop counters and finish callback
	/// untouched. The setter puts speed back to 1 and runAniDuration is the raw clip length.
	/// </summary>
	protected void ReplayForLoop( string action_name )
	{
		CurrentAnimationState = anistateTable[ action_name ];
		
		FBXAnimation.clip = CurrentAnimationState.clip;
		
		runAniDuration = CurrentAnimationState.length;
		
		FBXAnimation.Stop();
		FBXAnimation.Play( action_name );
		
		if( !IsAccesoryMode )
		{
			FBXCharacterController[] chars = gameObject.GetComponentsInChildren<FBXCharacterController>();
			
			foreach( FBXCharacterController ch in chars )
			{
				if( ch == this || !ch.IsAccesoryMode ){ continue; }
				
				ch.ReplayForLoop( action_name );
			}
		}

		
		if( OnAnimationBegan != null )
		{
			OnAnimationBegan( action_name , CurrentAnimationState.speed );
		}
	}

	/// <summary>
	/// Plays a clip once and passes finish_callback_param to finish_callback when AdvanceTime sees
	/// the end; for a looping clip the callback still fires once after one clip length. The earlier
	/// callback is dropped even when the name is unknown and false is returned.
	/// </summary>
	public bool Play( string action_name , ObjectDelegate finish_callback=null , object finish_callback_param=null , bool use_fade=true )
	{
		cbAnimationFinished = null;
		paramAnimationFinished = null;

		string prefix_action_name = aniNamePrefix + action_name;
		
		if( anistateTable.ContainsKey( prefix_action_name ) ){ action_name = prefix_action_name; }
		
		if( !anistateTable.ContainsKey( action_name ) ){ return false; }
		
		MuInterval.Del( LoopIntervalKey );
		
		aniTimeMultiplier = 1f;

		maxLoopCount = currentLoopCount = 0;
		loopDelaySec = 0f;
		
		CurrentAnimationState = anistateTable[ action_name ];
		
		FBXAnimation.clip = CurrentAnimationState.clip;

		runAniDuration = CurrentAnimationState.length;
		
		if( FBXAnimation.IsPlaying(action_name) || !use_fade  )
		{
			// Play does not rewind a clip already playing, so it is rewound to match the counters.
			CurrentAnimationState.time = 0f;
			FBXAnimation.Play( action_name );
		}
		else
		{
			FBXAnimation.CrossFade( action_name , Mathf.Min( 0.1f , CurrentAnimationState.length*0.8f ) );
		}
		
		// Children receive the same callback and parameter, so it runs once for each controller
		// whose AdvanceTime reaches the end.
		cbAnimationFinished = finish_callback;
		paramAnimationFinished = finish_callback_param;

		if( !IsAccesoryMode )
		{
			FBXCharacterController[] chars = gameObject.GetComponentsInChildren<FBXCharacterController>();
			
			foreach( FBXCharacterController ch in chars )
			{
				if( ch == this || !ch.IsAccesoryMode ){ continue; }
				
				ch.Play( action_name , finish_callback , finish_callback_param , false );
			}
		}
		
		if( OnAnimationBegan != null )
		{
			OnAnimationBegan( action_name , CurrentAnimationState.speed );
		}
		
		return true;
	}
	
	/// <summary>
	/// Stops only the clip: CurrentAnimationState and the callbacks stay, so AdvanceTime can still
	/// report the finish by elapsed time.
	/// </summary>
	public void Stop()
	{
		animation.Stop();
		
		if( !IsAccesoryMode )
		{
			
			FBXCharacterController[] chars = gameObject.GetComponentsInChildren<FBXCharacterController>();
			
			foreach( FBXCharacterController ch in chars )
			{
				if( ch == this || !ch.IsAccesoryMode ){ continue; }
				
				ch.Stop();
			}
		}
	}
	
	/// <summary>
	/// Poses the model at time seconds into the clip without playing it. Followers first copy the
	/// parent state's weight, blend mode, layer and speed, then sample with the same name and time.
	/// </summary>
	public void Sample( string action_name , float time )
	{
		AnimationState astate = animation[action_name];
				
		astate.time = time;
		
		animation.Sample();

		if( !IsAccesoryMode )
		{
			FBXCharacterController[] chars = gameObject.GetComponentsInChildren<FBXCharacterController>();
			
			foreach( FBXCharacterController ch in chars )
			{
				if( ch == this || !ch.IsAccesoryMode ){ continue; }

				AnimationState ch_astate = ch.FBXAnimation[action_name];
				if( ch_astate == null ){ return; }
				
				ch_astate.weight    = astate.weight;
				ch_astate.blendMode = astate.blendMode;
				ch_astate.layer     = astate.layer;
				ch_astate.speed     = astate.speed;
				ch_astate.time      = time;
				ch_astate.enabled   = true;

				ch.Sample( action_name , time );
			}
		}
	}

	
	/// <summary>
	/// Indexes states by clip name, so a later state with the same clip name replaces the earlier
	/// one. For every timings entry with that name it stores the times as fractions of the clip
	/// length, e.g. 0.3 s in a 1.2 s clip gives 0.25.
	/// </summary>
	protected void BuildAniStateTable()
	{
		anistateTable.Clear();
		
		foreach( AnimationState astate in FBXAnimation )
		{
			anistateTable[ astate.clip.name ] = astate;

			foreach( AniTimingData td in this.timings )
			{
				if( td.aniName == astate.clip.name )
				{
					td.timingsNormalized = new float[ td.timesSec.Length ];
					
					for( int i=0 ; i<td.timesSec.Length ; ++i )
					{
						td.timingsNormalized[i] = td.timesSec[i] / astate.length;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Same normalization for flips; flipTable ends up holding the same states as anistateTable.
	/// </summary>
	protected void BuildFlipTable()
	{
		flipTable.Clear();
		
		foreach( AnimationState astate in FBXAnimation )
		{
			flipTable[ astate.clip.name ] = astate;
			
			foreach( AniTimingData td in this.flips )
			{
				if( td.aniName == astate.clip.name )
				{
					td.timingsNormalized = new float[ td.timesSec.Length ];
					
					for( int i=0 ; i<td.timesSec.Length ; ++i )
					{
						td.timingsNormalized[i] = td.timesSec[i] / astate.length;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the clip speed that stretches the clip over runAniDuration scaled by attackPerSec,
	/// and stores both durations for UpdateAniSpeed. An unknown name falls back to the idle clip
	/// and also rewrites aname. Example: 1.0 s clip, limit 1.0, attackPerSec 2 gives run = min(0.8,
	/// 1.0) = 0.8 and a result of 1 / (0.8 × 2) = 0.625.
	/// </summary>
	public float GetSkillAnimationMultiplier( string animation_name , float aniDurationLimit , float attackPerSec )
	{
		float aniDuration;
		try {
			aniDuration = anistateTable[ animation_name ].length;
		} catch {
			animation_name = kANI_IDLE;
			aname = kANI_IDLE;
			aniDuration = anistateTable[ animation_name ].length;
		}
		
		// The run is at most 80% of the limit and never longer than the clip; the INVERT_SPEED
		// rule drops the clip-length cap.
		float runAniDuration = Mathf.Min( aniDurationLimit * kMAX_SKILL_DURATION_IN_COOLTIME , aniDuration );

		if (BattleWorldManager.Shared.CurrentRule == WorldRule.INVERT_SPEED) {
			runAniDuration = aniDurationLimit * kMAX_SKILL_DURATION_IN_COOLTIME;
		}
		
		
		this.aniDuration = aniDuration;
		
		this.runAniDuration = runAniDuration;
		
		return aniDuration / ( runAniDuration * attackPerSec );
	}
	
	/// <summary>
	/// Starts a skill clip with its speed set to the computed multiplier and aniPlaySpeed set to
	/// attackPerSec, so the elapsed clock meets runAniDuration when the clip ends. The name is used
	/// without aniNamePrefix, and any finish callback already set stays in place.
	/// </summary>
	public void PlayVariableSpeedSkill( string aniname , float aniDurationLimit , float attackPerSec , out float time_multiplier )
	{
		aname = aniname;
		
		MuInterval.Del( LoopIntervalKey );
		
		maxLoopCount = currentLoopCount = 0;
		
		// Must run before the table lookup, since it may switch aname to idle.
		time_multiplier = GetSkillAnimationMultiplier( aname , aniDurationLimit , attackPerSec );

		CurrentAnimationState = anistateTable[ aname ];

		// Assigned after the setter, which clears it; UpdateAniSpeed only acts while it is set.
		LastSkillAnimationState = CurrentAnimationState;
		
		aniTimeMultiplier = time_multiplier;

		aniPlaySpeed = attackPerSec;
		
		CurrentAnimationState.speed = aniTimeMultiplier;

		if( FBXAnimation.IsPlaying( aname ) )
		{
			FBXAnimation.Stop();
			FBXAnimation.Play( aname );
		}
		else
		{
			// The fade is capped by the clip's real length, e.g. 0.8 / 0.625 = 1.28 s, so 0.1 is
			// used.
			float fade = Mathf.Min( 0.1f , runAniDuration / aniTimeMultiplier );
			FBXAnimation.CrossFade( aname , fade );
		}
		
		if( !IsAccesoryMode )
		{
			FBXCharacterController[] chars = gameObject.GetComponentsInChildren<FBXCharacterController>();
			
			foreach( FBXCharacterController ch in chars )
			{
				if( ch == this || !ch.IsAccesoryMode ){ continue; }
				
				float ignore;
				
				ch.PlayVariableSpeedSkill( aname , aniDurationLimit , attackPerSec , out ignore );
			}
		}
	
		if( OnAnimationBegan != null )
		{
			OnAnimationBegan( aname , CurrentAnimationState.speed );
		}
	}
	
	/// <summary>
	/// Recomputes the skill speed for a new attack rate from the durations stored by the last
	/// GetSkillAnimationMultiplier. This only happens while the skill state is still current,
	/// because any state change clears LastSkillAnimationState. Example: run 0.8 on a 1.0 s clip at
	/// rate 4 gives 1 / 3.2 = 0.3125. With no skill running it reports 1/attackPerSec and changes
	/// nothing.
	/// </summary>
	public void UpdateAniSpeed( float attackPerSec , out float skillTimeMultiplier )
	{
		if( LastSkillAnimationState != null )
		{
			aniPlaySpeed = attackPerSec;

			aniTimeMultiplier = aniDuration / ( runAniDuration * attackPerSec );

			skillTimeMultiplier = aniTimeMultiplier;

			LastSkillAnimationState.speed = aniTimeMultiplier;
		
			if( !IsAccesoryMode )
			{
				FBXCharacterController[] chars = gameObject.GetComponentsInChildren<FBXCharacterController>();
				
				foreach( FBXCharacterController ch in chars )
				{
					if( ch == this || !ch.IsAccesoryMode ){ continue; }
					
					float ignore;
					ch.UpdateAniSpeed( attackPerSec , out ignore );
				}
			}
		}
		else
		{
			skillTimeMultiplier = 1f / attackPerSec;
		}
	}
	
	/// <summary>
	/// First timings entry with exactly this name, or null; no prefix handling.
	/// </summary>
	public AniTimingData GetTimingData( string aniname )
	{
		foreach( AniTimingData td in this.timings )
		{
			if( td.aniName == aniname ){ return td; }
		}

		return null;
	}
	
	/// <summary>
	/// First flips entry with exactly this name, or null.
	/// </summary>
	public AniTimingData GetFlipData( string aniname )
	{
		foreach( AniTimingData fd in this.flips )
		{
			if( fd.aniName == aniname ){ return fd; }
		}
		
		return null;
	}
	
	
	#endregion
	#region ## PRIVATE MEMBERS
	/// <summary>
	/// Fraction of the duration limit a skill clip may take.
	/// </summary>
	private float						kMAX_SKILL_DURATION_IN_COOLTIME = 0.8f;
	
	/// <summary>
	/// Clip length stored by the last GetSkillAnimationMultiplier; it is read back by
	/// UpdateAniSpeed.
	/// </summary>
	private float						aniDuration = 0.1f;
	
	/// <summary>
	/// Finish threshold for AdvanceTime's elapsed clock, set by every play method.
	/// </summary>
	private float						runAniDuration = 0.1f;

	/// <summary>
	/// Divisor for AdvanceTime's elapsed clock; it is 1 except during a variable-speed skill.
	/// </summary>
	private float						aniPlaySpeed = 1f;
	
	private AnimationState				currentAnimationState; 
	private AnimationState				lastSkillAnimationState; 
	
	private AniTimingData				currentTimingData;
	private AniTimingData				currentFlipData;
	
	/// <summary>
	/// Number of marks already passed in the current play; reset by the state setter.
	/// </summary>
	private int							timingCount;
	private int							flipCount;

	public float						aniElapsedSec;
	
	/// <summary>
	/// Keeps the finish from being raised twice for one play.
	/// </summary>
	private bool						isAniFinishDispatched;
	/// <summary>
	/// Current skill clip speed; set to 1 by Play and PlayLoop.
	/// </summary>
	private float						aniTimeMultiplier;

	public GameObject					goFbx; // FBX애니메이션파일.

	protected ObjectDelegate			cbAnimationFinished;
	protected object					paramAnimationFinished;

	/// <summary>
	/// Replays allowed and replays done for PlayLoop; a maximum of 0 disables replays.
	/// </summary>
	private int							maxLoopCount;
	private int							currentLoopCount;
	private float						loopDelaySec;
	/// <summary>
	/// Last skill clip requested; it becomes idle on fallback.
	/// </summary>
	public string						aname;


	#endregion
	#region ########################### FACE #################################
	/// <summary>
	/// prevFace is the head child SaveFace found with the highest local Z; currentFace is the node
	/// the last SetFace lifted.
	/// </summary>
	private GameObject prevFace;
	private GameObject currentFace;
	/// <summary>
	/// Records the raised face, flattens the head and all its descendants to local Z 0, then lifts
	/// the chosen node to Z 27 so SaveFace later finds it as the highest. For idle, everything
	/// stays flattened and both faces are forgotten. Any other value needs a node with that name.
	/// </summary>
	public void SetFace(FaceName name)
	{
		SaveFace ();
		Transform head = GetNode ("head");
		if (head == null) {
			return;
		}
		
		head.transform.localPosition = new Vector3( head.localPosition.x, head.localPosition.y, 0f);
		
		Transform[] trans = head.GetComponentsInChildren<Transform>();
		foreach(Transform t in trans)
		{
			t.transform.localPosition = new Vector3( t.transform.localPosition.x, t.transform.localPosition.y, 0f);
		}

		if (name == FaceName.idle) {
			prevFace = null;
			currentFace = null;
			return;
		}
		currentFace = GetNode (name.ToString ()).gameObject;
		currentFace.transform.SetLocalZ (27f);
	}

	/// <summary>
	/// Flattens like SetFace but keeps prevFace and currentFace, so ResetFace can still restore
	/// them.
	/// </summary>
	public void SetIdleFace ()
	{
		Transform head = GetNode ("head");
		if (head == null) {
			return;
		}

		head.transform.localPosition = new Vector3( head.localPosition.x, head.localPosition.y, 0f);
		
		Transform[] trans = head.GetComponentsInChildren<Transform>();
		foreach(Transform t in trans)
		{
			t.transform.localPosition = new Vector3( t.transform.localPosition.x, t.transform.localPosition.y, 0f);
		}
	}

	/// <summary>
	/// Undoes the last SetFace: the earlier face returns to Z 27 and the current one to 0.
	/// </summary>
	public void ResetFace()
	{
		if (prevFace != null) {
			prevFace.transform.SetLocalZ (27f);
		}
		if (currentFace != null) {
			currentFace.transform.SetLocalZ (0f);
		}

	}

	/// <summary>
	/// Only children with Z strictly above 0 count, so when everything is flat prevFace stays null;
	/// on a tie the first child found is kept.
	/// </summary>
	public void SaveFace()
	{
		//find highest child
		Transform head = GetNode ("head");
		if (head == null) {
			return;
		}
		
		Transform[] trans = head.GetComponentsInChildren<Transform>();
		float max = 0f;
		prevFace = null;
		foreach(Transform t in trans)
		{
			if(t.localPosition.z > max)
			{
				prevFace = t.gameObject;
				max = t.localPosition.z;
			}
		}
	}


	#endregion
	#region ########################### FINISH REPLAY DELEGATE #################################
	/// <summary>
	/// Clears the per-play callback and all OnAnimationFinished listeners, but not the callback
	/// parameter or the other events.
	/// </summary>
	public void ResetFinishDelegate()
	{
		cbAnimationFinished = null;
		
		OnAnimationFinished = null;
	}
	

	#endregion

	/// <summary>
	/// Shared counter behind sid; only New increments it.
	/// </summary>
	protected static long					_sid = 0L;
}


#region === AniTimingData ===

/// <summary>
/// timesSec is authored in seconds; Awake fills timingsNormalized with fractions of the clip
/// length, which AdvanceTime compares with normalizedTime.
/// </summary>
[System.Serializable]
public class AniTimingData
{
	public string					aniName;
	
	public float[]					timesSec;

	public float[]					timingsNormalized;
}
	
#endregion
