/*
 * Runs the title screen's startup chain: it waits for the service list, logs in and loads dynamic
 * data, then downloads, checks and unzips resource bundles, loads the remaining definitions, and
 * plays the title animation before the lobby. The private loading-state enum tracks progress.
 * Callbacks from RemoteDataLoader, UBundleManager and BundleWriter advance it, and Update reads it
 * each frame to drive the loading bar and status text. Any assignment to the state resets the bar,
 * and reaching AllDone spawns the parading unit that Co_TitleAnim waits for.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System;

public class TitleSceneController : MonoBehaviour
{
	/// <summary>
	/// This PlayerPrefs key holds "true" or "false" as strings. A missing key counts as a first run
	/// both in TapToStart and in the cutscene callback.
	/// </summary>
	private const string _kFIRST_EXECUTION = "first.excution";
	private const string _kTRUE = "true";
	private const string _kFALSE = "false";
	
	/// <summary>
	/// This is the dot ceiling and also the dot rate, since AddDot advances its timer by this many
	/// units per second.
	/// </summary>
	private const int kMAX_DOT = 3;
	/// <summary>
	/// Loading bar fill rates per second: 0.2 fills an empty bar in five seconds, 0.05 takes
	/// twenty.
	/// </summary>
	private const float kPROGRESS_NORMAL_SPEED = 0.2f;
	private const float kPROGRESS_SLOW_SPEED = 0.05f;
	
	private const string kINITIALIZE = "INITIALIZING";
	private const string kNOW_LOADING = "NOW LOADING";
	
	private const string kCDN_LOAD = "CHECKING FILES";
	private const string kCDN_DOWNLOADING = "DOWNLOADING";
	private const string kUNZIP = "UNZIP";
	private const string kLOAD_COMPLETE = "LOAD COMPLETE";

	public Transform[] tms;
	public Transform tmCopyright;
	public Transform tmLoadingBar;
	public Transform layerUnit;
	public Transform tmUnitStart;
	public Transform tmUnitEnd;
	public Transform tmTitle;
	public Transform tmBG;
	
	public GameObject tapToStart;
	
	public tk2dUIProgressBar loadingBar;
	public tk2dTextMesh txtLoading;
	[SerializeField]
	private tk2dTextMesh _debugInfo = null;
	[SerializeField]
	private tk2dTextMesh _helpText = null;
	[SerializeField]
	private Transform _rightTextGroup	= null;
	[SerializeField]
	private Transform _leftTextGroup	= null;
	[SerializeField]
	private Transform _debugTextGroup	= null;
	[SerializeField]
	private tk2dTextMesh _textUUID = null;
	[SerializeField]
	private tk2dTextMesh _textSysLang = null;
	[SerializeField]
	private ChangeLogo _logo = null;
	[SerializeField]
	private tk2dTextMesh _txtServer = null;	
	
	private float dotTimer = 0f;

	private ELOADING_STATE _loadingState;

    /// <summary>
    /// While true, Update stops after advancing the unit and bundle manager, so the bar and status
    /// text freeze.
    /// </summary>
    public static bool IsStartLogo = false;
    /// <summary>
    /// Every assignment, even of the current value, zeroes the bar. Entering AllDone also spawns a
    /// unit if none is walking.
    /// </summary>
    private ELOADING_STATE LoadingState
    {
        get
        {
            return _loadingState;
        }

        set
        {
            _loadingState = value;

            loadingBar.Value = 0f;
            switch (value)
            {
                case ELOADING_STATE.AllDone:
					if( _unit == null ) SpawnRandomOwnUnit();
                    break;
            }
        }
    }

	/// <summary>
	/// The shown flow sets None, Dynamic, CdnLoad, then CdnDownload only when a download alert
	/// fires, then BundleUnzip, Concrete and AllDone.
	/// </summary>
	private enum ELOADING_STATE
	{
		None,
		Dynamic,
		CdnLoad,
		CdnDownload,
		Concrete,
		BundleUnzip,
		AllDone,
		Error,
	}
	
	/// <summary>
	/// When true, Escape on this screen never opens the quit prompt.
	/// </summary>
	public static bool ignorebackkey = false;
	
	// Use this for initialization
	void Awake()
	{
	    if (Application.platform == RuntimePlatform.WindowsEditor)
	    {
	        // Editor only: appends the project's Assets/Plugins folder to this process's PATH,
	        // which Windows searches for native libraries. The Contains check keeps a repeated
	        // Awake from appending it twice.
	        var path = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Process);

	        var serverLibraryPath = Environment.CurrentDirectory + Path.DirectorySeparatorChar + "Assets" + Path.DirectorySeparatorChar + "Plugins";
	        
	        if (!path.Contains(serverLibraryPath))
	        	Environment.SetEnvironmentVariable("PATH", path + Path.PathSeparator + serverLibraryPath, EnvironmentVariableTarget.Process);
	    }
	    
		SpriteCollectionCacheManager.Inst.Init();
		RemoteDataLoader.Shared.Init();
		PlayerInfoBar.isupdateable = true;
		
		// Scale grows with the screen margin relative to a 960x640 layout. For example, ratio 1
		// and a vertical margin of 32 give 32*2/640 = 0.1, so scaled items become 1.1x. The
		// horizontal margin is used only when there is no vertical margin.
		float _yoffset = 0f;
		if (UIScreenHelper.Shared.ScreenSizeMarginY > 0f)
		{
			_yoffset = (float)UIScreenHelper.Shared.ScreenSizeRatio * UIScreenHelper.Shared.ScreenSizeMarginY * 2.0f / 640.0f;
		}
		else
		{
			_yoffset = (float)UIScreenHelper.Shared.ScreenSizeRatio * UIScreenHelper.Shared.ScreenSizeMarginX * 2.0f / 960.0f;
		}
			
		
		
		// These margins in scene units shift bottom items down and the side and debug groups
		// outward.
		float _xOffset = UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio;
		float _yRestoringOffset = UIScreenHelper.Shared.ScreenSizeMarginY * UIScreenHelper.Shared.ScreenSizeRatio;
		for( int i=0; i< tms.Length; ++i )
		{
			tms[i].localScale = new Vector3(1f + _yoffset,1f + _yoffset,1f + _yoffset);
		}
		tmTitle.localScale = new Vector3(1f + _yoffset,1f + _yoffset,1f + _yoffset);
		tmBG.localScale = new Vector3(1f + _yoffset,1f + _yoffset,1f + _yoffset);
		tmLoadingBar.localScale = new Vector3(1f + _yoffset,1f + _yoffset,1f + _yoffset);
		tmLoadingBar.AddLocalY(-_yRestoringOffset);
		layerUnit.AddLocalY(-_yRestoringOffset);
		tmUnitStart.AddLocalX(_xOffset);
		tmUnitEnd.AddLocalX(-_xOffset);
		tmCopyright.AddLocalY(-_yRestoringOffset);
		_rightTextGroup.AddLocalX(_xOffset);
		_leftTextGroup.AddLocalX(-_xOffset);
		_debugTextGroup.AddLocalX(_xOffset);
		_debugTextGroup.AddLocalY(_yRestoringOffset);
	}
	
	private IEnumerator Start()
	{
		// UUID and system language are shown only in debug builds; otherwise both labels are
		// cleared.
		_textUUID.text = Config.IsDebug ? LocalDatabase.UUID : string.Empty;
		_textSysLang.text = Config.IsDebug ? Application.systemLanguage.ToString() : string.Empty;
		
		EventAnalysisManager.Inst.quitter_checkpoint(EventAnalysisManager.eQuitterCheckpoint.init);
		
		LoadingState = ELOADING_STATE.None;

		wifiPopup = false;

		// Assigned with '=' so only this scene gets the callback; OnDestroy clears it. The
		// remove-then-add keeps this controller from subscribing twice; OnDestroy removes it.
		RemoteDataLoader.Shared.OnFinishedDynamicLoad = DownloadBundles;
		RemoteDataLoader.Shared.OnFinishedRemoteDataLoad -= Shared_OnFinishedRemoteDataLoad;
		RemoteDataLoader.Shared.OnFinishedRemoteDataLoad += Shared_OnFinishedRemoteDataLoad;

		// The old temporary cache directory is fully moved into the current one before any network
		// step starts, and the stopwatch logs how long the move took.
		LANDERA.StopWatch.Inst.Start("File Move");			
		yield return StartCoroutine(FileUtils.Co_MoveDirectory(UDownload.TemporaryCachePath_Old, UDownload.TemporaryCachePath));
		LANDERA.StopWatch.Inst.Print("File Move");
		LANDERA.StopWatch.Inst.Stop("File Move");			
		
		// The service JSON is requested only if not already fetched, and the loop polls each frame
		// until it is.
		if (!LSHSPController.Shared.IsServerFetched)
		{
			StartCoroutine(LSHSPController.Shared.GetServiceJson(Config.ServiceJsonURL));
		}

		while (!LSHSPController.Shared.IsServerFetched)
		{
			yield return null;
		}

		// After a short pause, DataDownload starts login and enters Dynamic, and the loader's
		// callbacks carry the chain on from there.
		yield return new WaitForSeconds(0.1f);
		DataDownload();
	}

	private void OnDestroy()
	{
		RemoteDataLoader.Shared.OnFinishedDynamicLoad = null;
		RemoteDataLoader.Shared.OnFinishedRemoteDataLoad -= Shared_OnFinishedRemoteDataLoad;
	}

	/// <summary>
	/// The loader calls this once dynamic data is in. The VI job is queued when intro voice is
	/// confirmed or the current locale supports voice, and ConfirmIntro runs either way. VB and VA
	/// are queued only when confirmed, and the basic jobs are always registered.
	/// </summary>
	private void DownloadBundles()
	{
		EventAnalysisManager.Inst.quitter_checkpoint(EventAnalysisManager.eQuitterCheckpoint.checkfile);
		LoadingState = ELOADING_STATE.CdnLoad;

		UBundleManager.Inst.Init();
		UBundleManager.Inst.OnDownloadAlert = CheckWifi;

		if (VoiceConfig.IsConfirmedIntro || VoiceConfig.EnableType(TextLocaleDefinition.CurrentType))
		{
			VoiceConfig.ConfirmIntro();
			UBundleManager.Inst.RegisterJob(UBundleManager.EJOB.VI);
		}

		if (VoiceConfig.IsConfirmedBasic)
		{
			UBundleManager.Inst.RegisterJob(UBundleManager.EJOB.VB);
		}

		if (VoiceConfig.IsConfirmedAddition)
		{
			UBundleManager.Inst.RegisterJob(UBundleManager.EJOB.VA);
		}

		UBundleManager.Inst.RegisterJob(UBundleManager.kBASIC_JOBS);
		UBundleManager.Inst.OnAllBundleDownloaded = AllBundleDownloaded;
		// Without CDN the download starts at once. With CDN, StartBundleDownload runs from the CDN
		// check's completion callback.
		if (!Config.IsCDN)
		{
			StartBundleDownload();
		}
		else
		{	
			UBundleManager.Inst.CheckCDN();
			UBundleManager.Inst.OnCompleteCheckCDN = StartBundleDownload;
		}
	}

	/// <summary>
	/// Runs when every bundle has downloaded: BundleWriter is reset and the state becomes
	/// BundleUnzip, where Update calls Iterate each frame. BundleUnzipComplete runs when the writer
	/// reports completion.
	/// </summary>
	private void AllBundleDownloaded()
	{
		BundleWriter.Inst.Init();
		BundleWriter.Inst.OnComplete = BundleUnzipComplete;

		EventAnalysisManager.Inst.quitter_checkpoint(EventAnalysisManager.eQuitterCheckpoint.unzip);
		LoadingState = ELOADING_STATE.BundleUnzip;
	}
	/// <summary>
	/// Calls tk2dTextMesh.LoadFont. Then, in CDN mode only, it either shows the login popup to a
	/// guest whose FirstLogin pref is still 0, or fetches notices and player data.
	/// </summary>
	private void BundleUnzipComplete()
	{
		tk2dTextMesh.LoadFont();
		
		if (Config.IsCDN)
		{
			int firstLogin = PlayerPrefs.GetInt("FirstLogin", 0);
			if (firstLogin == 0 && HSPCore.GetInstance().GetLoginType() == HSPCore.HSPLoginType.GUEST)
			{
				var loginUI = PopupUIManager.Shared.CreatePopup(PopupType.LoginUI_New).GetComponent<LoginUI_New>();
			}
			else
			{
				RemoteDataLoader.Shared.GetNotice(); 
				RemoteDataLoader.Shared.LoadPlayerData();
			}
		}
	}

	/// <summary>
	/// Co_CdnResource starts alongside the download and waits on both the bundle manager and
	/// BundleWriter.
	/// </summary>
	private void StartBundleDownload()
	{
		UBundleManager.Inst.Download();
		StartCoroutine(Co_CdnResource());
	}

	/// <summary>
	/// This is the bundle manager's download alert. Once the mobile-data warning has been shown,
	/// later alerts return at once. With no connection or only carrier data, the download pauses:
	/// OK confirms and resumes it, and Cancel restarts the title scene. On a local network it only
	/// switches to CdnDownload.
	/// </summary>
	private void CheckWifi()
	{
		if (wifiPopup)
			return;

		EventAnalysisManager.Inst.quitter_checkpoint(EventAnalysisManager.eQuitterCheckpoint.download);
		LoadingState = ELOADING_STATE.CdnDownload;
		switch (Application.internetReachability)
		{
			case NetworkReachability.NotReachable:
			case NetworkReachability.ReachableViaCarrierDataNetwork:
				wifiPopup = true;
				UBundleManager.Inst.Pause();
				var popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
				popup.TitleStr = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_CDN_WARNING_TITLE");
				popup.MessageStr = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_CDN_WARNING_DESC");
				popup.OkStr = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK");
				popup.CancelStr = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL");
				popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
				popup.OnClose += (p, result) =>
				{
					p.Exit();
					switch (result)
					{
						case PopupResult.OK:
							UBundleManager.Inst.Confirm();
							UBundleManager.Inst.Resume();
							break;
						case PopupResult.CANCEL:
							Restart();
							break;
					}
				};
				break;
			case NetworkReachability.ReachableViaLocalAreaNetwork:
				break;
		}
	}

	/// <summary>
	/// Shows a restarting label, calls Diny on the bundle manager, and reloads the title scene by
	/// making it current.
	/// </summary>
	private void Restart()
	{
		txtLoading.text = "RESTARTING";
		UBundleManager.Inst.Diny();
		GlobalSceneManager.Shared.CurrentSceneType = SceneType.TITLE;
	}

	/// <summary>
	/// Polls each frame until downloads and unpacking are both finished, then enters Concrete.
	/// Outside CDN mode it also requests the concrete definitions.
	/// </summary>
	private IEnumerator Co_CdnResource()
	{
		while (!UBundleManager.Inst.AllDone)
		{
			yield return null;
		}

		while (BundleWriter.Inst.State != BundleWriter.ESTATE.Done)
		{
			yield return null;
		}

		if (Config.ShouldLogNet)
		{
			Debug.LogWarning("[ UBundleManager.Inst.AllDone ]");
		}

		EventAnalysisManager.Inst.quitter_checkpoint(EventAnalysisManager.eQuitterCheckpoint.loading);
		LoadingState = ELOADING_STATE.Concrete;

		if (!Config.IsCDN)
		{
			RemoteDataLoader.Shared.LoadConcreteDefinitions();
		}
	}
	
	/// <summary>
	/// Starts login and data loading; the loader then calls DownloadBundles through
	/// OnFinishedDynamicLoad.
	/// </summary>
	private void DataDownload()
	{
		RemoteDataLoader.Shared.LoginAndLoad(false);
		LoadingState = ELOADING_STATE.Dynamic;
	}

	// Update is called once per frame
	void Update()
	{
		if( Input.GetKeyDown(KeyCode.Escape) )
		{
			// Escape first tries to close a popup. The quit prompt appears only when nothing
			// closed, no popup is active and ignorebackkey is off.
			if( !ignorebackkey && !PopupUIManager.Shared.ExitPopup() && !PopupUIManager.Shared.HasActivePopup)
			{
				LSAndroidPlugin.ToggleQuitPop();
			}
		}
		// The unit and bundle manager advance every frame, even while IsStartLogo holds the rest
		// back.
		if( _unit != null ) _unit.AdvanceTime(Time.deltaTime);

		UBundleManager.Inst.AdvancedTime(Time.deltaTime);

		if (Config.ShouldLogNet)
		{
			_txtServer.text = Config.ServerUrl;
		}
		
		if (IsStartLogo == true)
		{
			return;
		}
		// SetText resets the label to the bare state name each frame, so the percentage and dots
		// below append to a fresh string instead of growing it.
		SetText();
		switch (LoadingState)
		{
			case ELOADING_STATE.None:
				AddDot();
				break;
			case ELOADING_STATE.Dynamic:
				// Dynamic has no real progress value, so the bar fills at 0.2 per second until it
				// reaches 1.
				if (loadingBar.Value < 1f)
				{
					loadingBar.Value += Time.deltaTime * kPROGRESS_NORMAL_SPEED;
				}
				AddDot();
				break;

			case ELOADING_STATE.CdnLoad:
				loadingBar.Value = UBundleManager.Inst.GetTotalProgress();
				// The shown percentage is capped at 100; progress 0.4567 shows " (45.670%) ".
				txtLoading.text += string.Format(" ({0:00.000}%) ", Mathf.Min(100.0f, UBundleManager.Inst.GetTotalProgress() * 100.0f));

				if (!string.IsNullOrEmpty(UBundleManager.Inst.LastDownloadedFile))
				{
					_helpText.text = string.Format("[{0}]", UBundleManager.Inst.LastDownloadedFile);
				}
				
				if (Config.IsDebug)
				{
					_debugInfo.text = UBundleManager.Inst.GetEachProgressInfo();
				}
				AddDot();
				break;
			case ELOADING_STATE.CdnDownload:
				loadingBar.Value = UBundleManager.Inst.GetTotalProgress();
				txtLoading.text += string.Format(" ({0:00.000}%) ", Mathf.Min(100.0f, UBundleManager.Inst.GetTotalProgress() * 100.0f));

				if (!string.IsNullOrEmpty(UBundleManager.Inst.LastDownloadedFile))
				{
					_helpText.text = string.Format("[{0}]", UBundleManager.Inst.LastDownloadedFile);
				}				
				
				if (Config.IsDebug)
				{
					_debugInfo.text = UBundleManager.Inst.GetEachProgressInfo();
				}
				AddDot();
				break;
			case ELOADING_STATE.BundleUnzip:
				BundleWriter.Inst.Iterate();
				// Each bundle owns a slice of the bar. With 2 of 5 unzipped, the bar is clamped
				// into 0.4 to 0.6 and creeps at 0.05 per second inside that slice.
				float min = (float)BundleWriter.Inst.UnzippedCount  / (float)BundleWriter.Inst.TotalCount;
				float max = (float)(BundleWriter.Inst.UnzippedCount + 1) / (float)BundleWriter.Inst.TotalCount;
				if (loadingBar.Value < min)
				{
					loadingBar.Value = min;
				}
				else if (loadingBar.Value > max)
				{
					loadingBar.Value = max;
				}
				else if (loadingBar.Value < max)
				{
					loadingBar.Value += Time.smoothDeltaTime * kPROGRESS_SLOW_SPEED;
					if (loadingBar.Value > max)
					{
						loadingBar.Value = max;
					}
				}
				
				// The help text shows the current bundle type in upper case, or nothing when the
				// writer has none.
				_helpText.text = BundleWriter.Inst.BundleType.HasValue ? BundleWriter.Inst.BundleType.ToString().ToUpper() : string.Empty;
				if (Config.IsDebug)
				{
					_debugInfo.text = !string.IsNullOrEmpty(BundleWriter.Inst.CurrentBundleName) ? BundleWriter.Inst.CurrentBundleName.ToUpper() : string.Empty;
				}
				AddDot();
				break;
			case ELOADING_STATE.Concrete:
				
				_helpText.text = _debugInfo.text = string.Empty;
				
				// Concrete stops the fill at 0.9. Entering AllDone zeroes the bar through the
				// setter, and it then refills at the slow rate.
				if (loadingBar.Value < 0.9f)
				{
					loadingBar.Value += Time.deltaTime * kPROGRESS_NORMAL_SPEED;
				}
				AddDot();
				break;
			
			case ELOADING_STATE.AllDone:
				_helpText.text = _debugInfo.text = string.Empty;
				
				if (loadingBar.Value < 1f)
				{
					loadingBar.Value += Time.deltaTime * kPROGRESS_SLOW_SPEED;
				}
				break;
		}
	}
	
	private void OnProgressBarComplete()
	{
		StartCoroutine(Co_TitleAnim());
	}
	
	private void SetText()
	{
		switch (LoadingState)
		{
			case ELOADING_STATE.None:
				txtLoading.text = kINITIALIZE;
				break;
			case ELOADING_STATE.Dynamic:
				txtLoading.text = kINITIALIZE;
				break;
			case ELOADING_STATE.CdnLoad:
				txtLoading.text = kCDN_LOAD;
				break;
			case ELOADING_STATE.CdnDownload:
				txtLoading.text = kCDN_DOWNLOADING;
				break;
			case ELOADING_STATE.BundleUnzip:
				txtLoading.text = kUNZIP;
				break;
			case ELOADING_STATE.Concrete:
				txtLoading.text = kNOW_LOADING;
				break;
			case ELOADING_STATE.AllDone:
				txtLoading.text = kLOAD_COMPLETE;
				break;
		}
	}
	
	/// <summary>
	/// The timer gains 3 per second and wraps once past 3. At 0 it gives one dot, at 1.5 two dots,
	/// and at 2.2 three. The dots are appended to whatever SetText and the state case wrote.
	/// </summary>
	private void AddDot()
	{
		dotTimer += Time.deltaTime * kMAX_DOT;
		if (dotTimer > kMAX_DOT)
		{
			dotTimer = 0f;
		}
		string dot = string.Empty;
		for (int i = 0; i < kMAX_DOT; i++)
		{
			if (dotTimer >= (float)i)
			{
				dot += (".");
			}
		}
		txtLoading.text += string.Format("{0}", dot);
	}
	
	
	[SerializeField]
	private UnityEngine.Animation ani_title;
	/// <summary>
	/// Hides the loader, and a second later swaps the background for the title animation, with
	/// intro music chained into the loop. It waits until the AllDone setter has spawned a unit and
	/// starts its parade. It then plays cutscene SQ_00 if it is not yet recorded, after notices
	/// close and a two-second pause; otherwise it schedules tap-to-start.
	/// </summary>
	private IEnumerator Co_TitleAnim()
	{
		_logo.Load();
		tmLoadingBar.gameObject.SetActive(false);
		txtLoading.gameObject.SetActive(false);
		yield return new WaitForSeconds(1f);

		tmBG.gameObject.renderer.enabled = false;

		ani_title.Play("Take 001");

		var intro = AudioManager.Shared.Play("SND_TITLE_INTRO", false);

		if (intro != null)
		{
			intro.AddPostAudio("SND_TITLE_LOOP");
		}

		while (_unit == null)
		{
			yield return null;
		}
		
		MoveUnit();

		if (PlayerCutsceneData.Contains("SQ_00") == false)
		{
			while (RemoteDataLoader.Shared.HasNotice)
			{
				yield return null;
			}
			

			yield return new WaitForSeconds(2f);
			// The callback runs when the forced cutscene ends and repeats TapToStart's first-run
			// check. If TryPlay_Force returns false, the lobby loads directly.
			if (CutsceneManager.Inst.TryPlay_Force("SQ_00", () => {
				string isFirst = PlayerPrefs.GetString(_kFIRST_EXECUTION, _kTRUE);
				if (isFirst == _kTRUE)
				{
					PlayerPrefs.SetString(_kFIRST_EXECUTION, _kFALSE);
				}

				if (VoiceConfig.EnableType(TextLocaleDefinition.CurrentType) && isFirst == _kTRUE)
				{
					CheckVoiceDownload();
				}
				else
				{
					GoToLobby();
				}
			}
			, false, true) == false)
			{
				GoToLobby();
			}
		}
		else
		{
            MuInterval.SetUnique((runcount) => {
                ShotLoading.Shared.Enabled = true;
                tapToStart.SetActive(true);
                tapToStart.GetComponent<UITweener>().PlayForward();
            }, 1f, 1, false);
		}
	}
	
	/// <summary>
	/// This is the final loader callback. It marks AllDone, resets dialogue unlocks and refreshes
	/// cutscene and local-new data. When PELNOLIOCustom.IsChinaOpenMarket() is false, it
	/// re-subscribes the achievement updater, with remove-then-add avoiding a double subscription.
	/// It then starts the title animation and initialises analytics with the UUID.
	/// </summary>
	void Shared_OnFinishedRemoteDataLoad()
	{
		EventAnalysisManager.Inst.quitter_checkpoint(EventAnalysisManager.eQuitterCheckpoint.taptostart);
		
		LoadingState = ELOADING_STATE.AllDone;
		
		DialogueEventController.Shared.Clear();
		DialogueEventController.Shared.CheckUnlock();

		if (!PELNOLIOCustom.IsChinaOpenMarket())
		{
			PlayerDataTracker.Shared.OnUpdateFromServer -= LCAchivementHelper.Shared.UpdateCharacterAchivement;
			PlayerDataTracker.Shared.OnUpdateFromServer += LCAchivementHelper.Shared.UpdateCharacterAchivement;
		}
		CutsceneData.UpdateData();

		LocalNewDefault.Shared.CheckAllTypeOfLocalNewControllerFileType();
		
		OnProgressBarComplete();
		
		var pi = PlayerInfo.Shared;
		talkingData.talkingDataBinding.init(pi.CountryGroupList.Contains(PlayerInfo.CountryGroupType.NHNCN) || pi.CountryGroupList.Contains(PlayerInfo.CountryGroupType.NHNCN2));
		talkingData.talkingDataBinding.login(LocalDatabase.UUID);
		TalkingDataGA.OnLogin(LocalDatabase.UUID);
	}
	
	/// <summary>
	/// The pref is flipped to false before branching. As a result, the voice download offer appears
	/// only while it still held its default and the locale supports voice; otherwise the lobby
	/// loads.
	/// </summary>
	private void TapToStart()
	{
		string isFirst = PlayerPrefs.GetString(_kFIRST_EXECUTION, _kTRUE);
		if (isFirst == _kTRUE)
		{
			PlayerPrefs.SetString(_kFIRST_EXECUTION, _kFALSE);
		}

		if (VoiceConfig.EnableType(TextLocaleDefinition.CurrentType) && isFirst == _kTRUE)
		{
			CheckVoiceDownload();
		}
		else
		{
			GoToLobby();
		}
	}
	
	/// <summary>
	/// Disables the tap target and unsubscribes from the loader before switching scenes, so neither
	/// a repeat tap nor a late load callback re-runs title logic.
	/// </summary>
	private void GoToLobby()
	{
		ShotLoading.Shared.Enabled = true;
		tapToStart.collider.enabled = false;
		
		RemoteDataLoader.Shared.OnFinishedRemoteDataLoad -= Shared_OnFinishedRemoteDataLoad;
		
		GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
	}
	
	private VillageUnit _unit = null;
	
	/// <summary>
	/// Integer Random.Range excludes the max, so any owned unit can be picked, but this needs at
	/// least one owned unit. The new unit appears at the start marker.
	/// </summary>
	private void SpawnRandomOwnUnit()
	{
		int _index = UnityEngine.Random.Range(0,PlayerInfo.Shared.ownUnits.Count);		
		_unit = VillageUnit.New(PlayerInfo.Shared.ownUnits[_index],layerUnit,tmUnitStart.localPosition);
	}

	/// <summary>
	/// The parade never ends: the unit walks to the origin, plays "ceremony", walks to the end
	/// marker, is disposed, and a new random unit repeats the cycle. The one destination array is
	/// reused by overwriting its element inside the callbacks.
	/// </summary>
	private void MoveUnit()
	{
		
		Vector2[] _ar_dest = new Vector2[1];
		_ar_dest[0] = Vector2.zero;
		_unit.MoveTo(_ar_dest,true,1,delegate(VillageUnit _u1 )
		{
			_u1.Fbx.Play("ceremony",delegate(object param)
							{
								_ar_dest[0] = tmUnitEnd.transform.localPosition.GetXY();
								_unit.MoveTo(_ar_dest,true,1,delegate(VillageUnit _u2 )
												{
													_unit.Dispose();
													_unit = null;
													SpawnRandomOwnUnit();
													MoveUnit();									                    		
												});
							}
							,null
							,true);
		});
	}
	/// <summary>
	/// Set once the mobile-data warning has been shown; Start clears it.
	/// </summary>
	private bool wifiPopup;

	/// <summary>
	/// OK opens the voice download popup, and Cancel goes to VoiceHelper.
	/// </summary>
	private void CheckVoiceDownload()
	{
		var popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
		popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_VOICE_DOWN");
		popup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN_DESC_4");
		popup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK");
		popup.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL");
		popup.CurrentStyle = SimpleMessageBoxPopup.Style.OK_CANCEL;
		popup.OnClose += (p, result) =>
		{
			p.Exit();
			switch (result)
			{
				case PopupResult.OK:
					ShowVoiceDownload();
					break;
				case PopupResult.CANCEL:
					VoiceHelper();
					break;
			}
		};
	}

	private void ShowVoiceDownload()
	{
		// A finished download closes the popup and enters the lobby, while OnExit routes to
		// VoiceHelper.
		var popup = PopupUIManager.Shared.CreatePopup(PopupType.VoiceDownload).GetComponent<VoiceDownload>();
		popup.OnComplete = () => {
			if (popup != null)
			{
				popup.Exit();
			}
			GoToLobby();
		};
		popup.OnExit = () => 
		{
			VoiceHelper();		
		};
	}

	private void VoiceHelper()
	{
		// OK enters the lobby. Cancel only closes the popup, leaving the player on the title
		// screen.
		var popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
		popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_VOICE_DOWN_FAIL");
		popup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN_DESC_5");
		popup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK");
		popup.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL");
		popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
		popup.OnClose += (p, result) =>
		{
			p.Exit();
			switch (result)
			{
				case PopupResult.OK:
					GoToLobby();
					break;
			}
		};
	}
}
