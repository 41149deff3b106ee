/*
 * A debug screen for the audio system. After remote data loads, it lists every audio definition
 * key and offers GUI buttons to play them in turn, pause and resume everything, play a typed key
 * and test a queued follow-up. Events of each context started by "PLAY NEXT" are logged.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioTestSceneController : MonoBehaviour 
{
	public tk2dTextMesh txtAudio;
	
	AudioContext currentPlaying;
	List<string> defKeys = new List<string>(); 
	int keyIndex = -1;
	string str = string.Empty;

	void Awake ()
	{
	}
	
	// Use this for initialization
	void Start ()
	{
		Debug.Log ("AUDIOTESTSCNE LAL");
		// The handler is attached before loading starts, so the key list fills when the load
		// finishes.
		RemoteDataLoader.Shared.OnFinishedRemoteDataLoad += Shared_OnFinishedRemoteDataLoad;
		RemoteDataLoader.Shared.LoginAndLoad (false);
		Debug.Log ("AUDIOTESTSCNE LAL2");
	}

	void Shared_OnFinishedRemoteDataLoad ()
	{
		AudioDefinition[] definitions = LocalDatabase.Shared.GetDefinitions<AudioDefinition> ();
		foreach(AudioDefinition def in definitions) {
			defKeys.Add (def.KeyName);
		}
	}

	public void Dispose()
	{

	}

	void AdvanceTime(float dt_sec)
	{
		
	}

	void OnGUI ()
	{
		bool clicked;
		Rect r = new Rect(10, 10, 100, 100);

		// Controls sit in one row, each 120 px to the right of the last.
		clicked = GUI.Button(r, "PLAY NEXT");
		if(clicked && defKeys.Count > 0) {
			// keyIndex starts at -1, so the first press plays key 0 and later presses wrap after
			// the last key.
			keyIndex ++;
			if(keyIndex >= defKeys.Count) {
				keyIndex = 0;
			}

			string key = defKeys[keyIndex];

			AudioContext c = AudioManager.Shared.Play(key);

			if(c != null) {
				txtAudio.text = string.Format("{0} {1} {2}sec {3}count {4}", c.Definition.Type, c.Definition.KeyName, c.LengthSec, c.Definition.PlayCount, c.Definition.ResourcePath); 
				c.OnChangedActivity += c_OnChangedActivity;
				c.OnFinished += c_OnFinished;

				currentPlaying = c;
			}
		}

		r.x += 120;
		clicked = GUI.Button(r, "PAUSE");
		if(clicked) {
			AudioManager.Shared.PauseAll();
		}

		r.x += 120;
		clicked = GUI.Button(r, "RESUME");
		if(clicked) {
			AudioManager.Shared.ResumeAll();
		}

		r.x += 120;
		clicked = GUI.Button (r, "AddPostAudio");
		if (clicked) {
			AudioContext c = AudioManager.Shared.Play("SND_BATTLE_THEMA_INTRO");
			if(c != null) {
				// Queues the theme to be played when the intro finishes.
				c.AddPostAudio("SND_BATTLE_THEMA_01");	
			}
		}



		r.x += 120;
		str = GUI.TextArea (r, str);

		r.x += 120;
		clicked = GUI.Button (r, "Play");
		if (clicked) {
			AudioManager.Shared.Play(str);
		}

		r.x = 10;
		r.y += 120;

		if(currentPlaying != null) {
			r.y += 200;
			// The slider is for display only; its returned value is ignored.
			GUI.HorizontalSlider(r, currentPlaying.audio.time, 0, currentPlaying.LengthSec);
		}
	}

	void c_OnFinished (AudioContext c)
	{
		Debug.Log("on.Finished:" + c.Definition.KeyName);
	}

	void c_OnChangedActivity (AudioContext c, AudioContext.AudioActivityType a)
	{
		Debug.Log("on.changed:" + a );
	}
}
