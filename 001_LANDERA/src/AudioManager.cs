/*
 * A singleton that owns every live AudioContext. Play looks up a definition, filters out disabled
 * categories and recent repeats, takes a context from the pool and adds it to the live list.
 * Update advances each live context and releases those that report IsFinished. The Kill methods
 * only force contexts to FINISHED, and removal waits for the next advance pass. Category volumes
 * load from PlayerPrefs at startup and are pushed to matching live contexts whenever they are set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour 
{
	protected static AudioManager _shared = null;
	public static AudioManager Shared
	{
		get { 
			// Created on first access when none exists; Awake then keeps it across scene loads.
			if(_shared == null) {
				GameObject go = new GameObject("AudioManager");
				go.transform.Reset();
				_shared = go.AddComponent<AudioManager>();
			}
			return _shared;
		}
	}

	bool isUsingBattleTimer;

	public void DoNothing()
	{
	}
	
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		Init();
	}

	void Start()
	{            
        GlobalSettingData.Shared.OnChangedSoundSetting += Shared_OnChangedSoundSetting;
	}

	public bool EnableBGM { get { return GlobalSettingData.Shared.UseBGM; } }
	public bool EnableSFX { get { return GlobalSettingData.Shared.UseSFX; } }
	public bool EnableVoice { get { return GlobalSettingData.Shared.UseVoice; } }
	
    void Shared_OnChangedSoundSetting ()
    {
        // Turning BGM on restarts the scene's music, and turning a category off kills its live
        // contexts.
        if (EnableBGM) {
			GlobalSceneManager.Shared.PlaySceneBGM();
		} else {
			KillBGM();
		}
		
		if (EnableSFX == false) {
			KillSFX();
		}
		
		if (EnableVoice == false) {
			KillVoice();
		}
    }
	
    void Update()
	{
		AdvanceTime( Time.deltaTime );
	    
	}
	
	void OnDestroy()
	{
		// Clearing the reference lets the next Shared access build a new manager.
		_shared = null;
	}
	
	void AdvanceTime(float dt_sec)
	{
		AdvanceContexts(dt_sec);
	}
	
	public const string kSFX_VOLUME                     = "sfx.volume";
	public const string kBGM_VOLUME                     = "bgm.volume";
	public const string kVOICE_VOLUME					= "voice.volume";

	protected void Init()
	{
		SFXVolume = (float)PlayerPrefs.GetFloat(kSFX_VOLUME, 1.0f);
		BGMVolume = (float)PlayerPrefs.GetFloat(kBGM_VOLUME, 1.0f);
		VoiceVolume = (float)PlayerPrefs.GetFloat(kVOICE_VOLUME, 1.0f);

		// Init Context Pool
		InitContextPool();
	}

	protected void InitContextPool()
	{
		// Each pooled context gets its own child GameObject with an AudioSource that is stopped
		// and does not play on awake; 20 are made up front.
		AudioContext.pool.createHandler = delegate() {
			GameObject go = new GameObject("Audio");

			go.transform.parent = this.transform;
			go.transform.Reset();

			AudioContext c = go.AddComponent<AudioContext>();
			c.audio.playOnAwake = false;
			c.audio.Stop();
			return c;
		};
		
		AudioContext.pool.PreparePool(20);
		AudioContext.pool.maxCount = -1;
	}

	protected void DisposeContextPool()
	{
		AudioContext.pool.PoolClearGameObject();
	}

	//
	public void DisposeMatchedContext(AudioType type)
	{
		int count = liveContexts.Count;
		int loopCount = 0;
		int index = 0;
		// The count is taken once, and the index advances only when nothing was removed, so each
		// entry present at the start is visited once.
		while(loopCount < count) {
			loopCount ++;
			AudioContext c = liveContexts[index];
			if(c.Definition.Type == type) {
				c.Release();
				liveContexts.RemoveAt(index);
			}
			else {
				index ++;
			}
		}
	}

	protected void AddLive(AudioContext c)
	{
		liveContexts.Add(c);
	}

	List<AudioContext> liveContexts = new List<AudioContext>();

	protected void AdvanceContexts(float dt_sec)
	{
		// Same walk as DisposeMatchedContext. Contexts added during the pass, such as follow-up
		// keys played when one finishes, land past the counted range and are first advanced on the
		// next frame.
		int count = liveContexts.Count;
		int loopCount = 0;
		int index = 0;

		while(loopCount < count) {
			loopCount ++;
			AudioContext c = liveContexts[index];
			c.AdvanceTime(dt_sec);

			if(c.IsFinished) {
				c.Release();
				liveContexts.RemoveAt(index);
			}
			else {
				index ++;
			}
		}
	}

	public bool IsEnable(AudioType type)
	{
		// Types not listed here are always enabled.
		switch(type) {
		case AudioType.BGM:
			return EnableBGM;

		case AudioType.SFX:
			return EnableSFX;

		case AudioType.VoiceIntro:
		case AudioType.VoiceBasic:
		case AudioType.VoiceAddition:
			return EnableVoice;
		}
		return true;
	}

	List<string> onetimeplayList = new List<string>();
	public AudioContext Play(string audio_key, bool is_unique = false)
	{
		AudioDefinition audio = LocalDatabase.Shared.GetDefinition<AudioDefinition> (audio_key);
		if(audio == null) {
			if(Config.IsDebug) {
				Debug.LogWarning( "UNDEFIND AudioDefinition key - " + audio_key);
			}
			return null;
		}
		return this.Play(audio, is_unique);
	}

	public AudioContext Play(AudioDefinition d, bool is_unique = false, float pitch = 1)
	{
		if(d == null || IsEnable(d.Type) == false) {
			return null;
		}

		// A key already in the list is refused unless it has an activation delay. The callback
		// registered under "AudioOneTimePlay" empties the list.
		if (onetimeplayList.Contains(d.KeyName)) {
			if (d.ActivationDelaySec == 0)
				return null;
		}
		onetimeplayList.Add(d.KeyName);
		MuInterval.NextFrameOnce("AudioOneTimePlay", ()=> {
			onetimeplayList.Clear();
		}, true);

		// A BGM already playing the same key is returned as it is; any other live BGM is killed
		// first.
		if(d.Type == AudioType.BGM) {
			AudioContext bgm = GetBGM();
			if(bgm != null) {
				if(bgm.Definition.KeyName == d.KeyName) {
					return bgm;
				}

				Kill( bgm );
			}
		}

		// is_unique forces the first live context with the same key to finish.
		if(is_unique == true) {
			AudioContext c = Find(d.KeyName);
			if(c != null) {
				c.ForceFinishPlay();
			}
		}
		
		AudioContext context = AudioContext.pool.New();
		context.Definition = d;
		context.Speed = pitch;
		AddLive( context );
		return context;
	}

	public void Kill(AudioContext c)
	{
		if(c != null) {
			c.ForceFinishPlay();
		}
	}

	public void KillSFX()
	{
		// Works on a copy because ForceFinishPlay can play follow-up keys, which adds to
		// liveContexts while the loop runs.
		AudioContext[] lives = this.liveContexts.ToArray();
		foreach(var live in lives) {
			if(live.Definition.Type == AudioType.SFX) {
				this.Kill(live);
			}
		}
	}

	public void KillVoice()
	{
		AudioContext[] lives = this.liveContexts.ToArray();
		foreach(var live in lives) {
			if(live.Definition.Type == AudioType.VoiceIntro
				|| live.Definition.Type == AudioType.VoiceBasic
				|| live.Definition.Type == AudioType.VoiceAddition) {
				this.Kill(live);
			}
		}
	}

	/////////////////////////////////////////////////////
	//
	// Playing
	//
	public bool IsPlaying(params AudioType[] types)
	{
		// True if any live context of the given types is in PLAYING; waiting contexts do not
		// count.
		var typeHashSet = new HashSet<AudioType>();
		foreach(var type in types) {
			typeHashSet.Add(type);
		}

		foreach(var c in liveContexts) {
			if(typeHashSet.Contains(c.Definition.Type) && c.CurrentState == AudioContext.State.PLAYING) {
				return true;;
			}
		}

		return false;
	}

	public bool IsPlaying(string audioKey)
	{
		foreach(var c in liveContexts) {
			if(c.Definition.GetDefinitionKeyName () == audioKey && c.CurrentState == AudioContext.State.PLAYING) {
				return true;;
			}
		}

		return false;
	}

	//////////////////////////////////////////////////////
	// 
	// Utility
	//
	
	public void ClearBGM()
	{
		// Walks backwards so removals do not shift entries still to be visited. Unlike the Kill
		// methods, this drops the contexts from the list at once.
		for(int i = liveContexts.Count - 1; i >= 0; i--) {
			if(liveContexts[i] != null && liveContexts[i].Definition.Type == AudioType.BGM) {
				liveContexts[i].ForceFinishPlay();
				liveContexts.RemoveAt(i);
			}
		}
	}

	public AudioContext KillBGM()
	{
		AudioContext c = GetBGM ();

		// Only the first live BGM is killed.
		if(c != null && c.Definition.Type == AudioType.BGM) {
			c.ForceFinishPlay();
		}

		return c;
	}

	public AudioContext GetBGM()
	{
		foreach(var c in liveContexts) {
			if(c.Definition.Type == AudioType.BGM) {
				return c;
			}
		}
		return null;
	}

	public AudioContext Stop(string audio_key)
	{
		AudioContext c = Find (audio_key);
		if(c != null) {
			c.Stop();
			return c;
		}

		return null;
	}

	public AudioContext Find(string audio_key)
	{
		// Returns the first live context with the key, including one already finished but not yet
		// removed.
		foreach(AudioContext c in liveContexts) {
			if(c.Definition.KeyName == audio_key) {
				return c;
			}
		}

		return null;
	}
	public void PauseAll()
	{
		foreach(AudioContext c in liveContexts) {
			c.Pause();
		}
	}
	
	public void ResumeAll()
	{
		foreach(AudioContext c in liveContexts) {
			c.Resume();
		}
	}

	////////////////////////////////////////////////////
	// 
	// Mixer
	//

	protected void UpdateVolume()
	{
		foreach(AudioContext c in liveContexts) {
			c.UpdateVolume();
		}
	}

	float bgmVolume = 1.0f;
	public float BGMVolume
	{
		// Setting a category volume updates the live contexts of that type; Init sets all three
		// before any context exists.
		set {
			bgmVolume = value;
			UpdateBGMVolume();
		}
		get {
			return bgmVolume;
		}
	}

	protected void UpdateBGMVolume()
	{
		foreach(AudioContext c in liveContexts) {
			if(c.Definition.Type == AudioType.BGM) {
				c.UpdateVolume( bgmVolume );
			}
		}
	}

	float sfxVolume	 = 1.0f;
	public float SFXVolume
	{
		set {
			sfxVolume = value;
			UpdateSFXVolume();
		}
		get {
			return sfxVolume;
		}
	}
	
	protected void UpdateSFXVolume()
	{
		foreach(AudioContext c in liveContexts) {
			if(c.Definition.Type == AudioType.SFX) {
				c.UpdateVolume( sfxVolume );
			}
		}
	}
	
	float _voiceVolume = 1.0f;
	public float VoiceVolume
	{
		set {
			_voiceVolume = value;
			UpdateVoiceVolume();
		}
		get {
			return _voiceVolume;
		}
	}

	protected void UpdateVoiceVolume()
	{
		foreach(AudioContext c in liveContexts) {
			if(c.Definition.Type == AudioType.VoiceIntro || c.Definition.Type == AudioType.VoiceBasic || c.Definition.Type == AudioType.VoiceAddition) {
				c.UpdateVolume( _voiceVolume );
			}
		}
	}
}
