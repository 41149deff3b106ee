/*
 * Plays one cutscene popup from start to finish. Play loads the CutsceneData, can swap in the
 * cutscene's own BGM, and starts Co_Start. Co_Start shows the time and place caption with tk2d
 * input turned off, then runs the USSequencer and fades in the quit, skip and fast-forward boxes.
 * OnDialogue and OnLogin pause the sequencer and resume it when their dialogue or login completes.
 * Skip, quit or the end of a movie all lead to End, which restores the previous BGM and runs
 * Co_End: a fade to black, a server report, then Exit, which resets the time scale, pops the popup
 * and fires OnFinished once.
 */
using UnityEngine;
using System.Collections;
using JaltaVan;
using System.Collections.Generic;

[RequireComponent(typeof(tk2dUIItem))]
[RequireComponent(typeof(BoxCollider))]
[RequireComponent(typeof(USSequencer))]
public class CutsceneFlowController : Popup
{
	/// <summary>
	/// Co_Start adds smoothDeltaTime * 2 per frame against this value, so at timeScale 1 the
	/// control boxes take about 1.5 seconds to fade in.
	/// </summary>
	const float _kSTART_DELAY = 3.0f;
	/// <summary>
	/// Static and shared by every controller: Init and OnReactive set it true, and Exit and
	/// ExitOnCache set it false.
	/// </summary>
	public static bool IsPlaying = false;
	public static bool IsEditMode = false;


	[SerializeField] tk2dSprite _blackCurtain;
	public VoidDelegate OnFinished;
	public VoidDelegate OnSignalEvent;
	private bool _onQuit = false;
	/// <summary>
	/// Every assignment of true builds a new quit box under this transform. Its click reaches
	/// tk2dEvent_OnQuitFlow by method name, so renaming that method silently breaks the button.
	/// </summary>
	public bool OnQuit
	{
		private get { return _onQuit; }
		set
		{
			_onQuit = value;
			if (value)
			{
				QuitBox = CutsceneControlBox.New(CutsceneControlBox.ECONTROL_TYPE.Quit, transform);
				QuitBox.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
				QuitBox.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "tk2dEvent_OnQuitFlow";
			}
		}
	}

	/// <summary>
	/// When true, Exit leaves this popup in the PopupUIManager list instead of calling ListPop.
	/// </summary>
	bool _dontDestroyOnExit;

	string _cutsceneID;
	CutsceneData	_cutsceneData;

	/// <summary>
	/// If these are set in the inspector, Awake builds the boxes. SetFastFoward and SetCanFoward
	/// return early once the flag is true, so they only build a box when the flag was false.
	/// </summary>
	[SerializeField] bool _hasFastFoward;
	[SerializeField] bool _canSkip;

	private Dialogue _dialogue { get; set; }

	/// <summary>
	/// Builds the fast-forward toggle and applies the stored "AUTO_CUTSCENE" speed (default 1) to
	/// Time.timeScale at once. For example, stored 2 gives timeScale 2 with the toggle on, and
	/// stored 1 gives timeScale 1 with it off.
	/// </summary>
	public void SetFastFoward()
	{
		if (_hasFastFoward)
			return;

		_hasFastFoward = true;
		if (FastFowardBox == null)
		{
			FastFowardBox = CutsceneControlBox.New(CutsceneControlBox.ECONTROL_TYPE.FastFoward, transform);
			FastFowardBox.GetComponent<tk2dUIToggleButton>().SendMessageTarget = this.gameObject;
			FastFowardBox.GetComponent<tk2dUIToggleButton>().OnToggle += OnFFToggle;

			var auto = PlayerPrefs.GetFloat("AUTO_CUTSCENE", 1f);
			SetCutsceneSpeed(auto);

			FastFowardBox.GetComponent<tk2dUIToggleButton>().IsOn = auto == 2f ? true : false;
		}
	}

	/// <summary>
	/// The skip box's click sends the message "Skip" to this object, so Skip must keep that exact
	/// name.
	/// </summary>
	public void SetCanFoward()
	{
		if (_canSkip)
			return;

		_canSkip = true;
		if (SkipBox == null)
		{
			SkipBox = CutsceneControlBox.New(CutsceneControlBox.ECONTROL_TYPE.Skip, transform);
			SkipBox.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
			SkipBox.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Skip";
		}
	}

	private USSequencer _sequencer;
	/// <summary>
	/// Cached on first use; RequireComponent guarantees the USSequencer exists on this object.
	/// </summary>
	private USSequencer Sequencer
	{
		get
		{
			if (_sequencer == null)
			{
				_sequencer = GetComponent<USSequencer>();
			}
			return _sequencer;
		}
	}
	CutsceneControlBox QuitBox;
	CutsceneControlBox FastFowardBox;
	CutsceneControlBox SkipBox;

	bool isPop;
	SimpleMessageBoxPopup popup;

	//. Dialogue를 만들어 둠.
	void CreateDialogue()
	{
		_dialogue = Dialogue.Create(transform);
		_dialogue.SetWideMode(true);
		_dialogue.transform.localPosition = new Vector3(0, 0, -1000);
		_dialogue.gameObject.SetActive(false);
	}

	/// <summary>
	/// Stopping Co_Start halts the control-box fade-in, and the movie's completion callback goes
	/// straight to End.
	/// </summary>
	void PlayMovie(string id)
	{
		StopCoroutine("Co_Start");
		Pause();
		MovieManager.Inst.OnFinished = new VoidDelegate(End);
		MovieManager.Inst.Play(PathHelper.GetMoviePath(id));
	}

	int _speed;
	/// <summary>
	/// Truncates the current time scale into _speed, builds any boxes enabled in the inspector, and
	/// grows the collider to 10000 x 10000 centered on the object.
	/// </summary>
	void Awake()
	{
		_speed = (int)Time.timeScale;

		if (_hasFastFoward && FastFowardBox == null)
		{
			FastFowardBox = CutsceneControlBox.New(CutsceneControlBox.ECONTROL_TYPE.FastFoward, transform);
			FastFowardBox.GetComponent<tk2dUIToggleButton>().SendMessageTarget = this.gameObject;
			FastFowardBox.GetComponent<tk2dUIToggleButton>().OnToggle += OnFFToggle;

			var auto = PlayerPrefs.GetFloat("AUTO_CUTSCENE", 1f);
			SetCutsceneSpeed(auto);

			FastFowardBox.GetComponent<tk2dUIToggleButton>().IsOn = auto == 2f ? true : false;
		}

		if (_canSkip && SkipBox == null)
		{
			SkipBox = CutsceneControlBox.New(CutsceneControlBox.ECONTROL_TYPE.Skip, transform);
			SkipBox.GetComponent<tk2dUIItem>().sendMessageTarget = this.gameObject;
			SkipBox.GetComponent<tk2dUIItem>().SendMessageOnClickMethodName = "Skip";
		}

		if (GetComponent<BoxCollider>() != null)
		{
			GetComponent<BoxCollider>().size = new Vector3(10000, 10000, 1);
			GetComponent<BoxCollider>().center = Vector3.zero;
		}
	}

	// Use this for initialization
	void Start()
	{
		CreateDialogue();
	}

	void OnDestroy()
	{
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Runs when the popup becomes active again: it marks a cutscene as playing, disables the exit
	/// button and deactivates the previous popup.
	/// </summary>
	public override void OnReactive()
	{
		base.OnReactive();
		IsPlaying = true;
		PopupUIManager.Shared.ExitButtonEnable = false;

		DeactivePrevPopup();
	}

	//. 대화시작
	void OnDialogue(string key)
	{
		//. 스킵되었다면 볼 필요 없다.
		if (AlreadySkiped)
			return;

		// The sequencer stays paused until the dialogue's completion callback hides the dialogue
		// and calls Play.
		Pause();
		_dialogue.gameObject.SetActive(true);
		_dialogue.Init();
		_dialogue.Play(DialogueData.GetValue(key), () =>
		{
			if (_dialogue != null)
				_dialogue.gameObject.SetActive(false);

			Play();
		});
	}

	//. 로그인
	void OnLogin()
	{
		// Only players without a nickname are stopped here; the sequencer resumes only through the
		// login success delegate. Country groups NHNCN and NHNCN2 get the Login_Single popup
		// instead.
		if (string.IsNullOrEmpty(PlayerInfo.Shared.NickName))
		{
			Pause();

			PopupType type = PopupType.Login;
			if (PlayerInfo.Shared.CountryGroupList.Contains(PlayerInfo.CountryGroupType.NHNCN) || PlayerInfo.Shared.CountryGroupList.Contains(PlayerInfo.CountryGroupType.NHNCN2))
				type = PopupType.Login_Single;

			var login = PopupUIManager.Shared.CreatePopup(type, true).GetComponent<LoginUIManager>();
			login.OnSuccessDelegate = () =>
			{
				Play();
			};
		}
	}

	//. 플레이 배경음
	void PlayBGM(string key)
	{
		if (string.IsNullOrEmpty(key))
			return;

		var sound = LocalDatabase.Shared.GetDefinition<AudioDefinition>(key);
		if (sound == null)
			return;

		// Only the first PlayBGM call saves the track. Later calls in the same cutscene leave the
		// saved one alone, so ResumePrevBGM restores the music from before the cutscene.
		if (!_savedPrevBGM)
			SavePrevBGM();

		AudioManager.Shared.Play(sound, true);
	}

	void PlayFX(string key)
	{
		if (string.IsNullOrEmpty(key))
			return;

		AudioManager.Shared.Play(key, false);
	}

	void OnSignal()
	{
		if (OnSignalEvent != null)
			OnSignalEvent();
	}

	//. 외부 플레이 입력
	public void Play(string cutsceneID, bool dontDestroyOnExit, bool playBGMFromCutsceneBGMData = false)
	{
		// _cutsceneData can be null when no definition matches; Co_Start then passes empty caption
		// strings.
		_cutsceneID = cutsceneID;
		_cutsceneData = LocalDatabase.Shared.GetDefinition<CutsceneData>(cutsceneID);
		_dontDestroyOnExit = dontDestroyOnExit;

		if (!IsEditMode && GetComponent<Cutscene_RuntimeAllocator>() != null)
			GetComponent<Cutscene_RuntimeAllocator>().Alloc();

		if (playBGMFromCutsceneBGMData)
		{
			// 컷씬 BGM 재생
			CutsceneBGMData bgm = LocalDatabase.Shared.GetDefinition<CutsceneBGMData>(cutsceneID);
			if (bgm != null)
			{
				// The intro clip plays once and the loop clip is queued to follow it on the same
				// audio context.
				SavePrevBGM();
				AudioContext context = AudioManager.Shared.Play(bgm.intro, false);
				if (context != null)
					context.AddPostAudio(bgm.loop);
			}
		}

		// Started by name so that End and PlayMovie can stop it with StopCoroutine("Co_Start").
		StartCoroutine("Co_Start");
	}

	bool _savedPrevBGM;
	/// <summary>
	/// Sets _savedPrevBGM even when no BGM was playing, leaving _prevAudioDefinition unchanged.
	/// ResumePrevBGM uses that case to clear music the cutscene started.
	/// </summary>
	void SavePrevBGM()
	{
		//. 이전 bgm을 없앰
		if (AudioManager.Shared.GetBGM() != null)
		{
			_prevAudioDefinition = AudioManager.Shared.GetBGM().Definition;
			_postAudios = KyExtension.Clone<string>(AudioManager.Shared.GetBGM().GetPostAudio());

			AudioManager.Shared.ClearBGM();
		}

		_savedPrevBGM = true;
	}
	public AudioDefinition _prevAudioDefinition;
	public List<string> _postAudios;
	/// <summary>
	/// If nothing was playing before and the cutscene started a track, the track is cleared.
	/// Otherwise the saved track is replayed looped with its queued clips, and the flag is reset.
	/// End and Exit both call this, so the reset keeps the second call from restarting the track.
	/// </summary>
	void ResumePrevBGM()
	{
		//. 이전 리소스가 없으면 이전 BGM을 없애줌
		if (_prevAudioDefinition == null && _savedPrevBGM && AudioManager.Shared.GetBGM() != null)
		{
			AudioManager.Shared.ClearBGM();
			return;
		}


		//. 이전 bgm을 재생
		if (_prevAudioDefinition != null && _savedPrevBGM)
		{
			AudioManager.Shared.ClearBGM();

			//. 이전의 BGM을 플레이함
			var context = AudioManager.Shared.Play(_prevAudioDefinition, true);

			if (_postAudios != null && _postAudios.Count > 0)
			{
				foreach (var key in _postAudios)
				{
					context.AddPostAudio(key);
				}
			}

			_savedPrevBGM = false;
		}
	}

	//. 시네마틱 종료
	void End()
	{
		ResumePrevBGM();
		StopCoroutine("Co_Start");
		StartCoroutine("Co_End");
	}

	/// <summary>
	/// Reached by SendMessage from the quit box. Clearing OnFinished means any chained
	/// continuation, such as the next cutscene in a list, never runs.
	/// </summary>
	void tk2dEvent_OnQuitFlow()
	{
		if (OnQuit && !AlreadySkiped)
		{
			if (onQuitCutsceneManagerDelegate != null)
				onQuitCutsceneManagerDelegate();

			OnFinished = null;
			End();
		}
	}

	/// <summary>
	/// The boxes start fully transparent, and tk2dUIManager stays disabled until the caption's
	/// callback, so no UI input is taken during the caption.
	/// </summary>
	IEnumerator Co_Start()
	{
		_blackCurtain.gameObject.SetActive(false);
		if (FastFowardBox != null)
			FastFowardBox.Color = new Color(0, 0, 0, 0);

		if (SkipBox != null)
			SkipBox.Color = new Color(0, 0, 0, 0);

		if (QuitBox != null)
			QuitBox.Color = new Color(0, 0, 0, 0);

		bool finishChronology = false;
		tk2dUIManager.Instance.enabled = false;
		CutsceneChronology.Create(transform, _cutsceneData == null ? string.Empty : _cutsceneData.TimeTxt, _cutsceneData == null ? string.Empty : _cutsceneData.PlaceTxt, delegate()
			{
				finishChronology = true;

				tk2dUIManager.Instance.enabled = true;
			});

		while (!finishChronology)
			yield return null;

		Play();

		//. 컨트롤박스 인
		float time = 0;
		float delay = _kSTART_DELAY;
		while (time < delay)
		{
			// For example, time 1.5 out of a 3.0 delay gives alpha 0.5.
			float ratio = time / delay;

			if (FastFowardBox != null)
				FastFowardBox.Color = new Color(0, 0, 0, ratio);

			if (SkipBox != null)
				SkipBox.Color = new Color(0, 0, 0, ratio);

			if (QuitBox != null)
				QuitBox.Color = new Color(0, 0, 0, ratio);
			time += Time.smoothDeltaTime * 2.0f;

			yield return null;
		}

		if (FastFowardBox != null)
			FastFowardBox.Color = new Color(0, 0, 0, 1);

		if (SkipBox != null)
			SkipBox.Color = new Color(0, 0, 0, 1);

		if (QuitBox != null)
			QuitBox.Color = new Color(0, 0, 0, 1);

		// The stored speed is applied again after the fade, using the toggle built by Awake or
		// SetFastFoward.
		if (_hasFastFoward)
		{
			var auto = PlayerPrefs.GetFloat("AUTO_CUTSCENE", 1f);
			SetCutsceneSpeed(auto);

			FastFowardBox.GetComponent<tk2dUIToggleButton>().IsOn = auto == 2f ? true : false;
		}
	}

	/// <summary>
	/// AlreadySkiped is set before the fade, so Skip, quit, the FF toggle and OnDialogue ignore
	/// input from then on. The curtain alpha climbs from 0 to 1 while the boxes fade out, taking
	/// about 0.5 seconds at timeScale 1 and less if fast-forward is still on.
	/// </summary>
	IEnumerator Co_End()
	{
		if (_dialogue != null)
		{
			_dialogue.RemoveAllUnits();
			_dialogue.gameObject.SetActive(false);
		}

		if (FastFowardBox != null)
			FastFowardBox.Enable = false;

		if (SkipBox != null)
			SkipBox.Enable = false;

		_blackCurtain.gameObject.SetActive(true);

		AlreadySkiped = true;

		//. 스크린 아웃
		float time = 0;
		while (time < 1)
		{
			_blackCurtain.color = new Color(0, 0, 0, time);

			if (FastFowardBox != null)
				FastFowardBox.Color = new Color(0, 0, 0, (1 - time));

			if (SkipBox != null)
				SkipBox.Color = new Color(0, 0, 0, (1 - time));

			if (QuitBox != null)
				QuitBox.Color = new Color(0, 0, 0, (1 - time));
			time += Time.smoothDeltaTime * 2.0f;

			yield return null;
		}

		_blackCurtain.color = new Color(0, 0, 0, 1);

		if (FastFowardBox != null)
			FastFowardBox.gameObject.SetActive(false);

		if (SkipBox != null)
			SkipBox.gameObject.SetActive(false);

		if (QuitBox != null)
			QuitBox.gameObject.SetActive(false);

		RequestFinished();
	}

	void RequestFinished()
	{
		// The player id parameters get the cutscene id added before the request is sent.
		Hashtable param = NetHelper.PlayerIdParam;
		param["cutscene_id"] = _cutsceneID;
		// A lost answer is retried by the network layer. A refused report is not resent: the
		// cutscene closes as seen here, and the server's list replays it at the next login.
		NetCommunicator.NewRequest("set_playercutscene", param, "set_player_cutscene", null, (NetCommunicator.Response res) =>
		{
			// Recorded locally, so IsDoneOrNone and PlaySequencial skip it next time.
			PlayerCutsceneData.Add(_cutsceneID);
			// Exit runs only from this callback, so the black curtain stays up until a response
			// arrives.
			Exit();
		}).Call(false);
	}

	public override void Init()
	{
		IsPlaying = true;
		PopupUIManager.Shared.ExitButtonEnable = false;
	}

	/// <summary>
	/// Restores 1x speed and the BGM, then pops the popup, then invokes OnFinished. OnFinished is
	/// cleared after the call so it fires only once.
	/// </summary>
	public override void Exit()
	{
		SetCutsceneSpeed(1f);
		IsPlaying = false;
		ResumePrevBGM();
		Pause();	// ** 직접 de-active하면 sequencer 다음 enable 시 tweening이 꼬이는 이슈가 있어서 해당 코드를 씀. **
		if (!Cutscene.Meta.Methods.IsPlayingTutorial)
			PopupUIManager.Shared.ExitButtonEnable = true;

		if (!_dontDestroyOnExit)
			PopupUIManager.Shared.ListPop(this, true);

		if (OnFinished != null)
		{
			OnFinished();
			OnFinished = null;
		}
	}

	/// <summary>
	/// Same as Exit, except that it stops the sequencer instead of pausing it, and it always uses
	/// ListPopOnCache, whatever _dontDestroyOnExit says.
	/// </summary>
	public void ExitOnCache()
	{
		SetCutsceneSpeed(1f);
		IsPlaying = false;
		ResumePrevBGM();
		Stop();	// ** 직접 de-active하면 sequencer 다음 enable 시 tweening이 꼬이는 이슈가 있어서 해당 코드를 씀. **
		if (!Cutscene.Meta.Methods.IsPlayingTutorial)
			PopupUIManager.Shared.ExitButtonEnable = true;

		PopupUIManager.Shared.ListPopOnCache(this);

		if (OnFinished != null)
		{
			OnFinished();
			OnFinished = null;
		}
	}

	public VoidDelegate onQuitCutsceneManagerDelegate;

	void Update()
	{
		if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.TITLE ||
		GlobalSceneManager.Shared.CurrentSceneType == SceneType.FRAME ||
		GlobalSceneManager.Shared.CurrentSceneType == SceneType.Logo)
			return;

		if (!AccountMappingSelectUI.isActive)
			if (!LoginUIManager.isActive)
				if (Input.GetKeyDown(KeyCode.Escape))
					if (LobbyUIManager.inscene == false)
					{
					}
	}

	/// <summary>
	/// Stays false until Co_End begins; it guards Skip, quit, the FF toggle and OnDialogue.
	/// </summary>
	bool AlreadySkiped { get; set; }

	public void Play()
	{
		Sequencer.Play();
	}

	public void Pause()
	{
		Sequencer.Pause();
	}

	void Stop()
	{
		Sequencer.Stop();
	}

	void Skip()
	{
		//. 이미 있다면 리턴
		if (AlreadySkiped)
			return;

		Pause();
		End();
	}

	/// <summary>
	/// This changes the global Time.timeScale. For example, speed 2 gives _speed 2 and OnFastFoward
	/// true, while speed 1.5 truncates to _speed 1, so OnFastFoward is false although timeScale is
	/// 1.5.
	/// </summary>
	void SetCutsceneSpeed(float speed)
	{
		_speed = (int)speed;
		OnFastFoward = _speed != 1;

		Time.timeScale = speed;
	}

	/// <summary>
	/// Stores the choice as 1 or 2 under "AUTO_CUTSCENE" so later cutscenes start at the same
	/// speed.
	/// </summary>
	void OnFFToggle(tk2dUIToggleButton toggle)
	{
		if (AlreadySkiped)
			return;

		PlayerPrefs.SetFloat("AUTO_CUTSCENE", toggle.IsOn ? 2f : 1f);
		SetCutsceneSpeed(toggle.IsOn ? 2f : 1f);
	}

	public static bool OnFastFoward = false;
}
