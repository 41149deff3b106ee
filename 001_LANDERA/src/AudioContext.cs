/*
 * Plays one audio definition on its own AudioSource as a small state machine. Setting Definition
 * loads the clip and enters WAIT_ACTIVATION. AdvanceTime then moves it to PLAYING, back through
 * WAIT_PLAY for repeats, and finally to FINISHED. All timing is AudioSettings.dspTime since the
 * last state change, and a resume shifts that start point. Clips can be shared through a static
 * cache keyed by resource path, and instances come from a static pool.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[RequireComponent ( typeof(AudioSource) )]
public class AudioContext : MonoBehaviour, IPoolItem
{
	private AudioDefinition		definition;
	private AudioClip			clip;
	private int					playCount;
	private AudioSource			_audioSource;
	private float				volume = 1.0f;
	private float				speed = 1.0f; 
	
	public delegate void AudioContextActivityDelegate ( AudioContext c, AudioActivityType a );
	public delegate void AudioContextDelegate ( AudioContext c );

	public event AudioContextActivityDelegate OnChangedActivity;
	public event AudioContextDelegate OnFinished;

	/////////////////////////////////////////////////////////////////////////////////////////////
	//
	// Cache / static
	//
	private static bool									_onCache = false;
	private static Dictionary<string, AudioClip> 		_cache = new Dictionary<string, AudioClip>();

	public static bool OnCache {
		set { _onCache = value;}
		get { return _onCache;}
	}

	/// <summary>
	/// Keeps the first clip stored under a key; a later call with the same key is ignored.
	/// </summary>
	public static void PoolingToCache( string key, AudioClip ac )
	{
		if( _cache.ContainsKey(key) == false ) {
			_cache.Add(key, ac);
		}
	}

	public static bool ContainsKey( string key )
	{
		return _cache.ContainsKey(key);
	}

	/// <summary>
	/// Unlike PoolingToCache, this replaces an existing entry and unloads the old clip first when
	/// it is not null.
	/// </summary>
	static void AddToCache( string key, AudioClip ac )
	{
		if ( _cache.ContainsKey(key) ) {
			if (_cache[key] != null) {
				Resources.UnloadAsset( _cache[key] );
			}

			_cache.Remove(key);
		}

		_cache.Add (key, ac);
	}

	static bool TryGetValue(string key, out AudioClip ac)
	{
		if(_cache.ContainsKey(key) && _cache[key] != null) {
			ac = _cache[key];
			return true;
		}

		ac = null;
		return false;
	}

	public static void ClearCache()
	{
		foreach(AudioClip clip in _cache.Values) {
			Resources.UnloadAsset(clip);
		}
		_cache.Clear();
	}

	static public SimplePool<AudioContext> pool = new SimplePool<AudioContext>();

	/////////////////////////////////////////////////////////////////////////////////////////////
	//
	// 
	//

	public AudioDefinition Definition
	{
		// A non-null definition loads its clip, copies its volume and restarts the state timer in
		// WAIT_ACTIVATION; null only drops the clip and leaves the state as it is.
		set {
			this.definition = value;
			if(this.definition != null) {
				this.Clip 	= GetAudioClip(this.definition);
				this.Volume	= this.Definition.Volume;
				this.CurrentState = State.WAIT_ACTIVATION;
			}
			else {
				this.Clip 	= null;
			}
		}
		get { return this.definition; }
	}

	// This Function change to LANDERA.Resources.Load
	AudioClip GetAudioClip(AudioDefinition def)
	{
		AudioClip ac = null;

		// The load path is "Type/ResourcePath", but the cache key is ResourcePath alone. A failed
		// load returns null and is logged only when Config.IsDebug is set.
		if (OnCache) {
			if (TryGetValue (def.ResourcePath, out ac) == false) {
				object o = LANDERA.Resources.Load(string.Format ("{0}/{1}", def.Type, def.ResourcePath));

				if (o != null) {
					ac = (AudioClip)o;
					AddToCache (def.ResourcePath, ac);
				} else if(Config.IsDebug) {
					Debug.LogError( string.Format("Null:{0}", def.ResourcePath));
				}
			}
		} else {
			object o = LANDERA.Resources.Load(string.Format ("{0}/{1}", def.Type, def.ResourcePath));
			if(o != null) {
				ac = (AudioClip)o;
			} else if(Config.IsDebug) {
				Debug.LogError( string.Format("Null:{0}", def.ResourcePath));
			}
		}

		return ac;
	}

	public AudioClip Clip 
	{
		protected set {
			if(this.clip != null ){

			}

			this.clip = value;
		}
		get {
			return this.clip;
		}
	}

	public float CurrentTimeSec
	{
		get {
			if(CurrentState == State.PLAYING) {
				return AudioSource.time;
			}
			return 0.0f;
		}
	}

	public float LengthSec {
		get {
			// Returns -1 with no clip. With follow-up keys queued, PLAYING ends 0.08 s early, so a
			// 3.0 s intro finishes at 2.92 s and its follow-up is requested just before the clip
			// runs out.
			if(Clip == null) {
				return -1f;
			}
			return Clip.length - (postAudios.Count > 0 ? 0.08f : 0f);
		}
	}

	public bool IsFinished
	{
		get {
			// True when the state is FINISHED and the clip has been dropped, as both FinishPlay
			// and ForceFinishPlay do; AudioManager releases the context on this check.
			return (Clip == null && CurrentState == State.FINISHED);
		}
	}

	public enum State
	{
		UNKNOWN = 0,
		WAIT_ACTIVATION = 1,
		PLAYING = 2,
		WAIT_PLAY = 3,
		FINISHED = 4
	}


	public float Volume
	{
		set {
			volume = value;
			UpdateVolume();
		}
		get {
			return volume;
		}
	}

	public int PlayCount {
		protected set {
			this.playCount = value;
		}
		get {
			return playCount;
		}
	}
	
	public AudioSource AudioSource {
		get {
			if(_audioSource == null) {
				_audioSource = audio;
			}
			return _audioSource; 
		}
	}

	public float Speed
	{
		set { 
			speed = value;
			AudioSource.pitch = speed;
		}
		get { return speed;}
	}

	/////////////////////////////////////////////////////////////////////////////////////////////
	//
	// Update
	//

	public void AdvanceTime(float dt_sec)
	{
		// Fading runs first, so a fade-out that completes this frame sets FINISHED, which
		// AdvancePlay then ignores.
		AdvanceFade( dt_sec );
		AdvancePlay( dt_sec );
	}

	protected void AdvancePlay(float dt_sec)
	{
		dt_sec += Speed;

		switch(CurrentState) {
		case State.WAIT_ACTIVATION:
			// Delays are compared against DSP time, so they keep running while paused;
			// PlayClip returns early when paused, leaving the state as it is.
			if(StateElapsedSec >= Definition.ActivationDelaySec) {
				PlayClip();
			}
			break;
		case State.PLAYING:
			// PLAYING ends on elapsed DSP time against LengthSec, not on the AudioSource stopping,
			// and never while paused.
			if(IsPause == false && StateElapsedSec >= this.LengthSec) {
				FinishPlay();
			}
			break;
		case State.WAIT_PLAY:
			if(StateElapsedSec >= Definition.PlayIntervalSec) {
				PlayClip();
			}
			break;
		}
	}

	public State CurrentState {
		protected set {
			// The start time moves only on a real change, so setting the same state again does not
			// restart its timer. Entering FINISHED plays each queued follow-up key, empties the
			// queue and raises OnFinished. ForceFinishPlay also passes through here, so a killed
			// clip still triggers its follow-ups.
			State old = this.currentState;
			this.currentState = value;
			if(old != this.currentState) {
				this.stateBeginTime = AudioSettings.dspTime;

				if (CurrentState == State.FINISHED) {
					foreach (string postaudio in postAudios) {
						AudioManager.Shared.Play (postaudio);
					}

					postAudios.Clear ();

					if (OnFinished != null) {
						OnFinished (this);
					}
				}
			}
		}
		get {
			return this.currentState;
		}
	}
	State currentState = State.UNKNOWN;
	protected double stateBeginTime = 0;
	protected double StateElapsedSec {
		get {
			return (AudioSettings.dspTime - stateBeginTime);
		}
	}

	protected void PlayClip()
	{
		if(IsPause) {
			return;
		}

		switch(Definition.Type) {
		// BGM and SFX replace the source's clip and start from 0 s, while voices use PlayOneShot
		// and leave the clip in place. A type not listed here plays nothing but still counts as a
		// play and enters PLAYING.
		case AudioType.BGM:
			AudioSource.clip = Clip;
			AudioSource.time = 0;
			AudioSource.Play();
			break;
		case AudioType.SFX:
			AudioSource.clip = Clip;
			AudioSource.time = 0;
			AudioSource.Play();
			break;

		case AudioType.VoiceIntro:
		case AudioType.VoiceBasic:
		case AudioType.VoiceAddition:
			AudioSource.PlayOneShot(Clip);
			break;
		}
		
		PlayCount ++;
		CurrentState = State.PLAYING;

		// Volume is applied only after the state becomes PLAYING, because UpdateVolume does
		// nothing in any other state.
		UpdateVolume();

		if(OnChangedActivity != null) {
			OnChangedActivity(this, AudioActivityType.PLAY);
		}
	}

	/// <summary>
	/// Updates the volume.
	/// </summary>
	public void UpdateVolume()
	{
		if(CurrentState == State.PLAYING) {
			if(definition.Type == AudioType.BGM) {
				UpdateVolume ( AudioManager.Shared.BGMVolume );
			}
			else if(definition.Type == AudioType.FX || definition.Type == AudioType.SFX) {
				UpdateVolume ( AudioManager.Shared.SFXVolume );
			}
			else if(definition.Type == AudioType.VoiceIntro || definition.Type == AudioType.VoiceBasic || definition.Type == AudioType.VoiceAddition) {
				UpdateVolume ( AudioManager.Shared.VoiceVolume );
			}
		}
	}

	public void UpdateVolume(float volume)
	{
		if(CurrentState == State.PLAYING) {
			// The source volume is the context volume times the category volume; for example, 0.5
			// × 0.8 gives 0.4.
			AudioSource.volume = this.Volume * volume;
		}
	}

	void FinishPlay()
	{
		if(OnChangedActivity != null) {
			OnChangedActivity(this, AudioActivityType.STOP);
		}
		AudioSource.Stop();
		Speed = 1.0f;
		// A zero-length clip is treated as fully played, so it finishes instead of cycling through
		// WAIT_PLAY.
		if(LengthSec == 0 ){
			PlayCount = Definition.PlayCount;
		}

		// With a definition PlayCount of 3, the cycle is play, wait, play, wait, play, then
		// FINISHED.
		if(PlayCount >= Definition.PlayCount) {
			CurrentState = State.FINISHED;
			Clip = null;
		}
		else {
			CurrentState = State.WAIT_PLAY;
		}
	}
	
	public enum AudioActivityType
	{
		UNKNOWN = 0,
		PLAY,
		PAUSE,
		RESUME,
		STOP,
	}
	
	public void Stop()
	{
		// Stops only the source and leaves the state unchanged, so a PLAYING context still
		// finishes once its elapsed time reaches LengthSec. STOP is raised only if the source was
		// actually playing.
		bool wasPlaying = AudioSource.isPlaying;
		
		AudioSource.Stop();
		
		if(wasPlaying != AudioSource.isPlaying) {
			if(OnChangedActivity != null) {
				OnChangedActivity(this, AudioActivityType.STOP);
			}
		}
	}

	public bool IsPause {
		protected set {
			bool old = this.isPause;
			this.isPause = value;

			if(old != this.isPause) {

				if(OnChangedActivity != null) {
					OnChangedActivity(this, IsPause ? AudioActivityType.PAUSE : AudioActivityType.RESUME);
				}
			}
		}
		get {
			return this.isPause;
		}
	}
	bool isPause = false;
	double pauseBeginTime = 0;

	public void Pause()
	{
		// Repeated Pause calls keep the first start time, so the paused span is measured from the
		// first call.
		if(IsPause == false) {
			pauseBeginTime = AudioSettings.dspTime;
		}
		IsPause = true;
		AudioSource.Pause();
	}
	
	public void Resume()
	{
		if(IsPause == false) {
			return;
		}

		IsPause = false;
		
		if(CurrentState == State.PLAYING) {
			// Only PLAYING shifts its start time. If it started at 10 s, was paused at 12 s and
			// resumed at 15 s, the new start is 13 s, giving 2 s elapsed.
			stateBeginTime += AudioSettings.dspTime - pauseBeginTime;
			AudioSource.Play();
		}
	}
	
	public void ForceFinishPlay()
	{
		// Ends the context at once whatever its play count; AudioManager removes it on its next
		// advance pass.
		Stop();
		CurrentState = State.FINISHED;
		Clip = null;
	}
	
	//////////////////////////////////////////////////////////////////////////////////////////////
	//
	// Fade
	//
	public enum FadeState
	{
		UNKNOWN = 0,
		FADE_OUT = 1,
		FADE_IN = 2
	}

	public FadeState CurrentFadeState {
		set {
			this.currentFadeState = value;
		}
		get {
			return this.currentFadeState;
		}
	}
	FadeState currentFadeState = FadeState.UNKNOWN;

	InterpolateFloatE ipFade;

	// duration = 0.0f:Instant
	public void FadeIn( float volume, float duration_sec )
	{
		// The fade rises from silence to the given volume. Advancing by zero applies the start
		// value at once.
		ipFade.easingFunc = Interpolate.Ease(Interpolate.EaseType.Linear);

		ipFade.begin = 0.0f;
		ipFade.end = volume;
		ipFade.ResetTime( duration_sec );

		CurrentFadeState = FadeState.FADE_IN;
		AdvanceFade(0.0f);
	}

	public void FadeOut( float duration_sec )
	{
		ipFade.easingFunc = Interpolate.Ease(Interpolate.EaseType.Linear);

		ipFade.begin = Volume;
		ipFade.end = 0.0f;
		ipFade.ResetTime( duration_sec );
		
		CurrentFadeState = FadeState.FADE_OUT;
		AdvanceFade(0.0f);
	}

	protected void AdvanceFade(float dt_sec)
	{
		// Each step writes into Volume, which pushes the value to a playing source. A finished
		// fade-out ends the context, while a fade-in simply stops driving the volume.
		if(CurrentFadeState == FadeState.UNKNOWN) {
			return;
		}

		ipFade.AdvanceTime( dt_sec );
		Volume = ipFade.value;
		
		if(ipFade.IsFinished) {
			switch(CurrentFadeState) {
			case FadeState.FADE_IN:
				break;
			case FadeState.FADE_OUT:
				ForceFinishPlay();
				break;
			}

			CurrentFadeState = FadeState.UNKNOWN;
		}
	}
	/// <summary>
	/// Keys played through AudioManager when this context reaches FINISHED.
	/// </summary>
	List<String> postAudios = new List<String>();
	public void AddPostAudio(string audio_key)
	{
		postAudios.Add (audio_key);
	}
	public void ClearPostAudio() {
		postAudios.Clear();
	}
	public List<String> GetPostAudio() {
		return postAudios;
	}

	public bool IsDiscarded
	{
		protected set {
			this.isDiscarded = value;
		}
		get {
			return this.isDiscarded;
		}
	}
	bool isDiscarded = true;

	public GameObject PoolItemGameObject {
		get {
			return this.gameObject;
		}
	}

	public void ResetPoolItem()
	{
		// The IsPause change may raise RESUME to a subscriber still attached. Dropping the
		// definition and setting UNKNOWN blanks the context before its next definition.
		IsDiscarded = false;
		
		IsPause = false;

		this.Definition = null;
		
		CurrentState = State.UNKNOWN;

		Clip = null;
		Speed = 1.0f;
	}
	
	public void DiscardPoolItem()
	{
		IsDiscarded = true;
		stateBeginTime = AudioSettings.dspTime;
		
		this.Definition = null;	

		Clip = null;
		// Clearing both events keeps a reused context from calling handlers from its previous use.
		OnChangedActivity = null;
		OnFinished = null;

		AudioSource.clip = null;
		Speed = 1.0f;
	}

	public void Release()
	{
		AudioContext.pool.Release(this);
	}
}
