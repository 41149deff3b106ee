/*
 * Keeps one long-lived controller that wraps the HSP SDK for start-up, login, terms consent,
 * ad-push settings, account mapping and transfer, withdrawal and in-app purchase. Start retries
 * SDK creation once per frame, then either shows the terms dialog or calls Login; when
 * SuccessLogin runs it starts the cheat detectors and analytics and launches GetServiceJson, which
 * fills the static Config from the service JSON. The mapping entry points store the chosen type in
 * mappingType, and the later login methods read that field to pick Facebook or Google. The retry
 * counters and isserverfetched are instance fields shared by every restarted GetServiceJson
 * coroutine, so retries count across restarts and a fetch stops once one has parsed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NE.Hsp;

// HSP SDK Interfaces
public class LSHSPController : MonoBehaviour {
	#region Control Variables
	/// <summary>
	/// Set in Awake, never by Shared directly, so the newest component to wake becomes the shared
	/// instance.
	/// </summary>
	private static LSHSPController _shared = null;
	private bool initialized = false;
	public bool Initialized { get { return initialized; } }

	private bool isLogin = false;
	public bool IsLogin { get { return isLogin; } set { isLogin = value; } }

	/// <summary>
	/// Seconds MuInterval waits before re-running GetServiceJson after a failed download.
	/// </summary>
	private const float _kRETRY_DELAY = 2.0f;
	/// <summary>
	/// Limit for offline attempts; the check uses a post-increment and '&gt;', so the quit popup
	/// only appears on the fifth offline attempt in a row.
	/// </summary>
	private const int _kINTERNET_REACHABILITY_MAX = 3;
	/// <summary>
	/// Limit for failed downloads; with a post-increment and '&lt;', three failures get
	/// toast-and-retry and the fourth gets a popup.
	/// </summary>
	private const int _kGET_SERVICEJSON_MAX = 3;

	/// <summary>
	/// Reset to 0 whenever the network is reachable, so only back-to-back offline attempts count
	/// toward the limit.
	/// </summary>
	private int _internetReachabilityCount = 0;
	/// <summary>
	/// Reset only after a download succeeds; a retry chosen from the popup starts at 3, so its next
	/// failure goes straight back to the popup.
	/// </summary>
	private int _getServiceJsonCount = 0;
	#endregion

	#region Information
	/// <summary>
	/// PlayerPrefs key holding the terms choice as "True" or "False"; Start reads it with
	/// Boolean.Parse, which ignores case, and defaults to "false".
	/// </summary>
	public const string kLOCAL_TERM_KEY = "hsp.terms";
	/// <summary>
	/// SuccessLogin stores the HSP login type's ToString() under this key after every successful
	/// login.
	/// </summary>
	public const string kLOCAL_LOGIN_TYPE_KEY = "hsp.login.type";

	/// <summary>
	/// Once true, GetServiceJson returns at once; freshStart sets it back to false so the next
	/// login fetches again.
	/// </summary>
	private bool isserverfetched = false;
	public bool IsServerFetched { 
		get { return isserverfetched; }
		set { isserverfetched = value; }
	}

	// chk service properties
	private bool isServiceProperties = false;
	public bool IsServiceProperties { get { return isServiceProperties; } }
	#endregion

	public GameObject ToastLogoObject;
	public GameObject BiliBiliLogoObject;
	public GameObject OtakuLogoObject;
	
	#region Init
	/// <summary>
	/// Creates the controller on first access; Unity runs Awake while AddComponent is running, so
	/// _shared is set by the time ForceAwake returns.
	/// </summary>
	public static LSHSPController Shared
	{
		get
		{
			if (_shared == null) {
				ForceAwake();
			}
			return _shared;
		}
	}
	
	/// <summary>
	/// The new GameObject is not kept here; Awake registers the component in _shared and marks it
	/// DontDestroyOnLoad.
	/// </summary>
	public static void ForceAwake() 
	{
		new GameObject("LSHSPController", typeof(LSHSPController));
	}
	#endregion

	/// <summary>
	/// Read live from HSP each time, so it reflects whichever member is logged in when it is read.
	/// </summary>
	public long SNO {
		get { return HSPCore.GetInstance().GetMemberNo(); }
	}

	public bool isFaceBookAccount { get { return HSPCore.GetInstance().GetLoginType() == HSPCore.HSPLoginType.FACEBOOK; } }
	public bool isGoogleAccount { get { return HSPCore.GetInstance().GetLoginType() == HSPCore.HSPLoginType.GOOGLE; } }
	/// <summary>
	/// Always false here; only Facebook and Google logins are checked against HSP.
	/// </summary>
	public bool isGameCenterAccount { get { return false; } }

	/// <summary>
	/// A second controller destroys the first one's GameObject and takes over, so scene copies and
	/// ForceAwake copies never both stay alive.
	/// </summary>
	void Awake () {
		if (_shared != null && _shared != this) {
			Destroy(_shared.gameObject);
		}
		
		_shared = this;
		DontDestroyOnLoad(_shared.gameObject);
	}


	/// <summary>
	/// Logs HSP state when net logging is on, then on resume refreshes the HSP session, and for
	/// MIUI tries a Xiaomi login from the logo scene.
	/// </summary>
	void OnApplicationPause(bool isPaused)
	{
		if(Config.ShouldLogNet && HSPCore.GetInstance () != null){
			Debug.LogError(string.Format("LSHSPController.OnApplicationPause({0}) Called", isPaused));
			Debug.LogError("HSPCore.IsLoggedIn : " + HSPCore.IsLoggedIn);
			Debug.LogError("Current HSPState : " + HSPCore.GetInstance().GetState());
		}

		// Only on resume and only while HSP reports a login; every market except China's HM2 gets
		// an AutoLogin.
		if(isPaused == false && HSPCore.GetInstance () != null && HSPCore.IsLoggedIn){
			if (PELNOLIOCustom.IsChinaOpenMarket() ==false){
				AutoLogin();
			}else{
				if (PELNOLIOCustom.GetChinaOpenMarket() != LHSPChinaOpenMarkets.HM2){
					AutoLogin();
				}
			}
		}

		// Runs after the block above and whatever the login state: a MIUI user who resumes on the
		// Logo scene while logged out is sent straight into a Xiaomi OAuth login.
		if(PELNOLIOCustom.GetChinaOpenMarket () == LHSPChinaOpenMarkets.MIUI){
			if(isPaused == false){
				if(HSPCore.IsLoggedIn == false && GlobalSceneManager.Shared.CurrentSceneType == SceneType.Logo){
					HSPCore.GetInstance().Login(HSPCore.HSPOAuthProviderType.XIAOMI, new LSHSPCallbackManager.LoginCB(HSPCore.HSPOAuthProviderType.XIAOMI));
				}
			}
		}
	}

	/// <summary>
	/// True only when HSP reports a login but its state is not HSP_STATE_ONLINE; Purchase uses it
	/// to run AutoLogin before paying.
	/// </summary>
	public bool NeedReLoginHSP{
		get{
			if(Config.ShouldLogNet && HSPCore.GetInstance() != null){
				Debug.LogError("Current HSPState : " + HSPCore.GetInstance().GetState().ToString());
			}

			// IsLoggedIn is static and is checked before the instance, so a missing HSP instance
			// makes this false.
			if(HSPCore.IsLoggedIn && HSPCore.GetInstance() != null && HSPCore.GetInstance().GetState() != HSPCore.HSPState.HSP_STATE_ONLINE) {
				return true;
			}

			return false;
		}
	}

	/// <summary>
	/// Starts an HSP login with false as the first argument and hands OnLoginCB to the AutoLoginCB
	/// callback, which holds it in _onLogin.
	/// </summary>
	public void AutoLogin(VoidDelegate OnLoginCB = null)
	{
		if(Config.ShouldLogNet){
			Debug.LogError("LSHSPController.AutoLogin() Called");
		}
		// Raises the ShotLoading counter before the asynchronous login; this method never lowers
		// it itself.
		ShotLoading.Shared.Increase();
		var cb = new LSHSPCallbackManager.AutoLoginCB();
		cb._onLogin = OnLoginCB;
		HSPCore.GetInstance().Login(false, cb);
	}

	/// <summary>
	/// Coroutine that shows market-specific logos, then tries HSP creation once per frame until it
	/// succeeds or fails three times.
	/// </summary>
	IEnumerator Start()
	{
		// The Xiaomi market hides the Toast logo; the UC, M37WAN and GZSUPERNOVA markets show
		// their own logo objects when those are assigned.
		if(PELNOLIOCustom.GetChinaOpenMarket () == LHSPChinaOpenMarkets.XIAOMI){
			ToastLogoObject.SetActive(false);
		}

		if(PELNOLIOCustom.GetChinaOpenMarket () == LHSPChinaOpenMarkets.UC){
			// FOR CHINA
			if (BiliBiliLogoObject != null){
				BiliBiliLogoObject.SetActive(true);
			}
		} else if(PELNOLIOCustom.GetChinaOpenMarket () == LHSPChinaOpenMarkets.M37WAN || PELNOLIOCustom.GetChinaOpenMarket () == LHSPChinaOpenMarkets.GZSUPERNOVA){
			if (OtakuLogoObject != null){
				OtakuLogoObject.SetActive(true);
			}
		}

			// Counts failed CreateInstance calls; it is local, so each run of Start starts from
			// zero.
			int retCount = 0;
			while(!initialized) {
				// The loop ends by the while test, after the yield, once this returns true.
				initialized = HSPCore.CreateInstance(HSPUnityPlugin.GameNo, HSPUnityPlugin.GameId, HSPUnityPlugin.GameVersion);
				if(initialized == false) {
					retCount ++;
					
					Type type = typeof(HSPCore);
					// After a failed create, the private static field "instance" of HSPCore is set
					// to null through reflection before the next attempt, and an error is logged
					// if that field can't be found.
					var pi = type.GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
					if(pi != null) {
						pi.SetValue(null, null);
					} else {
						Debug.LogError("not found 'instance'!!");
					}
					
					// After the third failure (retCount 1, 2, 3) an error popup offers ShutDown
					// and the coroutine stops, leaving initialized false.
					if(retCount >= 3) {
						ServerError.CreateErrorPopup("ERROR", "INITIALIZING FAILED", 
						                             "CONFIRM", "CANCEL", SimpleMessageBoxPopup.Style.ERROR, 
						                             ServerError.ErrorHandler.ShutDown, ServerError.ErrorHandler.None);
						yield break;
					}
					
				} else {
					// On success the UI event listener is registered first, then either terms or
					// login starts, then push notifications are turned on.
					HSPUiLauncher uiLauncher = HSPUiLauncher.GetInstance();
					if(uiLauncher != null){
						uiLauncher.AddUiEventListener(new LSHSPCallbackManager.UiEventListener());
					}
					
					if(HSPCore.GetInstance() != null){
						// Unless terms were accepted, users outside the JA_JP locale see the terms
						// dialog and AlertViewWithToastTermsCB later calls Login; JA_JP users go
						// straight to Login.
						bool isTerm = Boolean.Parse(PlayerPrefs.GetString(kLOCAL_TERM_KEY, "false"));
						if(isTerm == false && TextLocaleDefinition.CurrentType != TextLocalType.JA_JP){
							HSPUtil.AlertViewWithToastTerms(new LSHSPCallbackManager.AlertViewWithToastTermsCB());
						}else{
							Login();
						}
					}
					
					// Runs on every successful create, whether the terms dialog or Login was
					// chosen.
					HSPMessage.SetPushNotification(true, new LSHSPCallbackManager.SetPushNotificationCB());
				}
				
				// Waits one frame between attempts; after a success the loop test fails at once
				// and the coroutine ends.
				yield return null;
			}
	}

	/// <summary>
	/// Logs in with the market's OAuth provider, then sets up MAT measurement and, outside China
	/// markets, Facebook.
	/// </summary>
	public void Login () {
		
		HSPCore.HSPOAuthProviderType auth = PELNOLIOCustom.GetAuthProviderType();
		Debug.Log("#jdoe logging in... .. .. ");
		HSPCore.GetInstance().Login(auth, new LSHSPCallbackManager.LoginCB(auth));

		MATSDK.MATBinding.Init("YOUR_MAT_ADVERTISER_ID", "YOUR_MAT_CONVERSION_KEY");
		// Any provider other than GUEST marks the MAT user as existing before the session and
		// "Open" event are measured.
		if (auth != HSPCore.HSPOAuthProviderType.GUEST)
		{
			MATSDK.MATBinding.SetExistingUser(true);
		}
		MATSDK.MATBinding.MeasureSession();
		MATSDK.MATBinding.MeasureEvent("Open");
		
		// Facebook  INit
		if(PELNOLIOCustom.IsChinaOpenMarket () == false)
		{
			// Facebook is only initialised when the China open market check is false.
			WELROFEN.LCFacebook.Init();
		}
	}

	/// <summary>
	/// Players whose country groups include NHNUSA get a web view with a fixed URL; everyone else
	/// gets the HSP customer-service screen.
	/// </summary>
	public void SupportCenter () {
		HSPUiUri uri;
		if (PlayerInfo.Shared.CountryGroupList.Contains(PlayerInfo.CountryGroupType.NHNUSA))
		{
			uri = HSPUiFactory.GetUiUri("webview");
			uri.SetParameter("weburl", "https://support.example");
		}
		else
		{
			uri = HSPUiFactory.GetUiUri("supports.cscenter");
		}
		
		bool bTemp = HSPUiLauncher.GetInstance().Launch(uri);
	}

	
	/// <summary>
	/// Handler passed to ObscuredCheatingDetector in SuccessLogin; reports the HSP member number to
	/// lcLogNCrash.
	/// </summary>
	void OnObscuredTypeCheatingDetected()
	{
		lcLogNCrash.sendInfo("MEM HACK DETECTED USER ID : " + HSPCore.GetInstance().GetMemberNo().ToString());
	}

	/// <summary>
	/// Handler passed to SpeedHackDetector in SuccessLogin; sends the same member-number report
	/// with a different tag.
	/// </summary>
	void OnSpeedHackDetected()
	{
		lcLogNCrash.sendInfo("SPEEDHACK USER ID : " + HSPCore.GetInstance().GetMemberNo().ToString());
	}

	/// <summary>
	/// Cached ad-push settings; they change only when an HSP get, set or alert call succeeds, so
	/// after a failed set they keep the previous values.
	/// </summary>
	bool adAgree = false;
	public bool AdAgree { get { return adAgree; } }
	bool adNight = false;
	public bool AdNight { get { return adNight; } }
	/// <summary>
	/// Shared callback for query and set requests; a failed result leaves the cached values
	/// unchanged.
	/// </summary>
	public void adPushQuerryCB(bool agree, bool night, HSPResult res) {
		if (res.IsSuccess()) {
			adAgree = agree;
			adNight = night;
		}
	}

	/// <summary>
	/// Callback for the consent alert; on failure it queries the current server value instead of
	/// leaving the cache stale.
	/// </summary>
	public void adPushAlertCB(bool agree, bool night, HSPResult res) {
		if (res.IsSuccess()) {
			adAgree = agree;
			adNight = night;
		} else {
			querryAdPushAgreement();
		}
	}

	/// <summary>
	/// Sends the new agree flag with the cached night flag; the two setters each resend the other
	/// value from the cache.
	/// </summary>
	public void setAdPushAgree(bool agree) {
		HSPMessage.SetAdPushAgreement(agree, adNight, false, adPushQuerryCB);
	}

	public void setAdPushNight(bool night) {
		HSPMessage.SetAdPushAgreement(adAgree, night, false, adPushQuerryCB);
	}

	public void querryAdPushAgreement() {
		HSPMessage.GetAdPushAgreement (adPushQuerryCB);
	}

	public void alertAdPushAgreement() {
		HSPMessage.AlertAdPushAgreement (adPushAlertCB);
	}

	/// <summary>
	/// Wipes local progress: prefs, passive-skill unlock data, save files, scheduled notifications
	/// and the local database, then returns to the Logo scene logged out.
	/// </summary>
	public void freshStart() {
		LCInitializer.Inst.PlayerPrefsInit();
		PassiveSkillDefinition.PassiveUnlockData.DeleteUnlockSkillData();
		LocalNewDefault.Shared.DeleteAllSaveFiles();
		LocalNotificationManager.CancelAll();
		// The locale is written after PlayerPrefsInit, keeping the current language stored
		// whatever that call leaves in prefs.
		PlayerPrefs.SetInt("text.locale.key", (int)TextLocaleDefinition.CurrentType);
		LSHSPController.Shared.IsLogin = false;
		LSHSPController.Shared.IsServerFetched = false;
		LocalDatabase.Shared.PurgeAllData();
		GlobalSceneManager.Shared.CurrentSceneType = SceneType.Logo;
	}

	/// <summary>
	/// Post-login setup; tryAdPushAgreement true shows the consent alert, false only reads the
	/// stored consent.
	/// </summary>
	public void SuccessLogin(bool tryAdPushAgreement = false) {
		if (tryAdPushAgreement) {
			alertAdPushAgreement();
		} else {
			querryAdPushAgreement();
		}

		CodeStage.AntiCheat.Detectors.ObscuredCheatingDetector.StartDetection(OnObscuredTypeCheatingDetected);
		CodeStage.AntiCheat.Detectors.SpeedHackDetector.StartDetection(OnSpeedHackDetected);
		
		ToastAnalyticsManager.Shared.onLogin ();
		lcLogNCrash.setUserId ();

		// Saved here so the last login type survives app restarts under kLOCAL_LOGIN_TYPE_KEY.
		PlayerPrefs.SetString(kLOCAL_LOGIN_TYPE_KEY, HSPCore.GetInstance().GetLoginType().ToString());

		GooglePlayManager googleManager = GooglePlayManager.Shared;

		// 퍼프테스트 서버에 로그인 시도.		
		if(PELNOLIOCustom.IsChinaOpenMarket()){
			// 중국인 경우
			PerftestManager.J("YOUR_PERFTEST_APP_KEY_CN", LocalDatabase.UUID, HSPUnityPlugin.GameId, HSPUnityPlugin.GameVersion);
		}else{
			// 비 중국 계정
			PerftestManager.J("YOUR_PERFTEST_APP_KEY", LocalDatabase.UUID, HSPUnityPlugin.GameId, HSPUnityPlugin.GameVersion);										
		}

		// 해외 서버건 중국 서버건 다 받는다.
		PerftestManager.J("YOUR_PERFTEST_APP_KEY", LocalDatabase.UUID, HSPUnityPlugin.GameId, HSPUnityPlugin.GameVersion);

		// isLogin becomes true before the service JSON fetch starts, so it doesn't mean Config has
		// been filled.
		isLogin = true;

		MATSDK.MATBinding.SetUserId(HSPCore.GetInstance().GetMemberNo().ToString());

		// With Config.IsHSPServer the service JSON URL is the HSP game-server address; when HSP
		// has no service properties no fetch starts and IsServiceProperties stays false.
		if(Config.IsHSPServer)
		{
			HSPServiceProperties serviceProperties = HSPCore.GetInstance().GetServiceProperties();
			if(serviceProperties != null){
				
				// 초기화가 정상적으로 이루어 졌을 때, chk is service properties
				isServiceProperties = true;
				
				string server = serviceProperties.GetServerAddress(HSPServiceProperties.HSPServerName.HSP_SERVERNAME_GAMESVR);

				StartCoroutine(GetServiceJson(server));
			}else{
				isServiceProperties = false;
			}
		}
		else
		{
			// Without the HSP server option the URL comes straight from Config.ServiceJsonURL.
			StartCoroutine(GetServiceJson(Config.ServiceJsonURL));
		}
	}
	
	/// <summary>
	/// Downloads the service JSON and copies known keys into static Config; each retry starts a new
	/// run of this coroutine with the same URL.
	/// </summary>
	public IEnumerator GetServiceJson(string url) {
		
		// Prevents a second parse when a restart or retry runs after a fetch has already
		// succeeded.
		if(isserverfetched) {
			yield break;
		}
		
		if(Config.ShouldLogNet) {
			Debug.Log(string.Format("CheckData:{0}", url));
		}
		
		// Offline: the first four attempts show a retry popup, the fifth shows an exit popup whose
		// confirm button quits the app.
		if(Application.internetReachability == NetworkReachability.NotReachable) {
			
			// Example: counter values 0, 1, 2 and 3 each fail '> 3' and only increment; the fifth
			// attempt reads 4 and takes this branch.
			if(_internetReachabilityCount++ > _kINTERNET_REACHABILITY_MAX) {
				ServerError.CreateErrorPopup(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE"),
				                             DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_CONNECT"),
				                             DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_EXIT_GAME_TITLE"), 
				                             DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"), 
				                             SimpleMessageBoxPopup.Style.CONFIRM, 
				                             delegate () {Application.Quit();});

				yield break;
			}
			
			SimpleMessageBoxPopup script = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage).GetComponent<SimpleMessageBoxPopup>();
			script.TitleStr = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_TITLE");
			script.MessageStr = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_DESC");
			script.OkStr = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_BUTTON");
			script.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
			// Only OK restarts the fetch; any other result just closes the popup and no further
			// attempt is made.
			script.OnClose += delegate(Popup p, PopupResult result) {
				p.Exit();
				switch(result) {
				case PopupResult.OK:
					StartCoroutine(GetServiceJson(url));
					break;
			 	}
			};
		} else {
			// Being online clears the offline streak before the download starts.
			_internetReachabilityCount = 0;
			// The using block disposes the WWW after the coroutine leaves it, on success, retry or
			// error.
			using(WWW www = new WWW(url)) {
				yield return www;
				
				bool is_failed = false;
				if(!string.IsNullOrEmpty(www.error)) {
					is_failed = true;
					
					if(Config.ShouldLogNet) {
					    Debug.LogError("LSHSPController.GetServiceJson() WWW ERROR : " + www.error + "\nURL : " + url);
					}
				} else {
					if(Config.ShouldLogNet) {
						Debug.Log(www.text);
					}
				}
				
				if(is_failed) {
					// Example: failures read 0, 1, 2 and show toasts "(1 / 3)", "(2 / 3)", "(3 /
					// 3)", each with a retry after _kRETRY_DELAY; the fourth reads 3 and falls
					// through to the popup.
					if(_getServiceJsonCount++ < _kGET_SERVICEJSON_MAX) {

						NativeHelper.Inst.Toast(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_TITLE") + 
						                           " ( " + _getServiceJsonCount + " / " + _kGET_SERVICEJSON_MAX + " )");
						
						// SetUnique schedules the restart after _kRETRY_DELAY seconds; this run
						// then ends without touching Config.
						MuInterval.SetUnique(delegate(int runcount) {
							StartCoroutine(GetServiceJson(url));
						}, _kRETRY_DELAY);
						
						
						yield break;
					}
					
					ServerError.CreateErrorPopup(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE"), www.error,
					                             DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_BUTTON"),
					                             DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_EXIT_GAME_TITLE"),
					                             SimpleMessageBoxPopup.Style.OK_CANCEL,
					                             delegate () {StartCoroutine(GetServiceJson(url));},
					                             delegate () {Application.Quit();});
				} else {
					 // A successful download resets the failure count, even if the JSON below then
					 // fails to parse.
					 _getServiceJsonCount = 0;
					
					// Anything that isn't a JSON object, including invalid text, decodes to null
					// here and gets the retry or quit popup.
					Hashtable hash = Procurios.Public.JSON.JsonDecode(www.text) as Hashtable;
					if(hash == null) {
						ServerError.CreateErrorPopup(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE"),
						                             DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_CONNECT"),
						                             DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DISCONNECT_BUTTON"),
						                             DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_EXIT_GAME_TITLE"),
						                             SimpleMessageBoxPopup.Style.OK_CANCEL,
						                             delegate () {StartCoroutine(GetServiceJson(url));},
						                             delegate () {Application.Quit();});
						yield break;
					}
					// Keys not listed below are ignored; each listed key overwrites its Config
					// value, so missing keys keep earlier values.
					foreach(string k in hash.Keys) {
						switch(k) {
						case "IsReviewZone":
							Config.isReview = Convert.ToBoolean(hash[k]);
							break;
						case "GameServer":
							Config.ServerUrl = string.Format("https://{0}/game/action/", hash[k]);
							break;
						case "RedirectURI":
							Config.RedirectURI = (string)hash[k];
							break;
						case "ChatServer":
							string chatting = hash[k] as string;
							// Expects "host:port"; "chat.host:9000" gives ChatUrl "chat.host" and
							// ChatPort 9000, and MULTI below is split the same way.
							string[] chat_url_list = chatting.Split(':');
							Config.ChatUrl = chat_url_list[0];
							Config.ChatPort = Int32.Parse(chat_url_list[1]);
							break;
						case "MULTI":
							string mcdf = hash[k] as string;
							string[] mcdfList = mcdf.Split(':');
							Config.McdfUrl = mcdfList[0];
							Config.McdfPort = Int32.Parse(mcdfList[1]);
							break;
						case "Patch_URL":
							Config.PatchURL = hash[k] as string;
							break;
						case "Patch_DataSheet":
							Config.DataSheetURL = hash[k] as string;
							// The literal string "false" turns CDN off; any other value, including
							// an empty one, turns it on.
							Config.IsCDN = Config.DataSheetURL == "false" ? false : true;
							break;
						case "Patch_Media":
							Config.MediaURL = hash[k] as string;
							break;
						case "Patch_LikeImage":
							Config.LikeimgLink = hash[k] as string;
							break;
						case "forumlinks":
							Config.ForumLinkHash = hash[k] as Hashtable;
							break;
						case "Banner_Recommender":
							// Picks the banner by current locale: KO_KR uses "kr", EN_US "en",
							// TH_TH "th", ZH_TW "tw", JA_JP "jp", ZH_CN "cn", any other "other".
							Hashtable json = hash[k] as Hashtable;
							if(TextLocaleDefinition.CurrentType == TextLocalType.KO_KR)
							{
								Config.Banner_Recommender = json["kr"] as string;
							}
							else if(TextLocaleDefinition.CurrentType == TextLocalType.EN_US)
							{
								Config.Banner_Recommender = json["en"] as string;
							}
							else if(TextLocaleDefinition.CurrentType == TextLocalType.TH_TH)
							{
								Config.Banner_Recommender = json["th"] as string;
							}
							else if(TextLocaleDefinition.CurrentType == TextLocalType.ZH_TW)
							{
								Config.Banner_Recommender = json["tw"] as string;
							}
							else if(TextLocaleDefinition.CurrentType == TextLocalType.JA_JP)
							{
								Config.Banner_Recommender = json["jp"] as string;
							}
							else if(TextLocaleDefinition.CurrentType == TextLocalType.ZH_CN)
							{
								Config.Banner_Recommender = json["cn"] as string;
							}
							else
							{
								Config.Banner_Recommender = json["other"] as string;
							}
							break;
						case "isReviewPopup":
							Config.IsReviewAOS = Convert.ToBoolean(hash[k]);
							break;
						case "aosForumButton":
							Config.AOSForum = Convert.ToBoolean(hash[k]);
							break;
							
						case "isReviewPopup_ios":
							Config.IsReview_ios = Convert.ToBoolean(hash[k]);
							break;
						case "iosCouponButton":
							Config.IOSCoupon = Convert.ToBoolean(hash[k]);
							break;
						case "iosForumButton":
							Config.IOSForum = Convert.ToBoolean(hash[k]);
							break;
						case "iosDailyBonus":
							Config.DailyIOS = Convert.ToBoolean(hash[k]);
							break;
						case "iosAccountBonus":
							Config.IsAccountBonus = Convert.ToBoolean(hash[k]);
							break;
						case "iosRecommendFriend":
							Config.IsRecommendFriend = Convert.ToBoolean(hash[k]);
							break;
						case "isInAppEventButton":
							Config.IsInAppEventButtonAOS = Convert.ToBoolean(hash[k]);
							break;
						case "isInAppEventButton_ios":
							Config.IsInAppEventButtonIOS = Convert.ToBoolean(hash[k]);
							break;
						}
					}
					
					// Set only after every key is applied, so a parse that stops partway can be
					// fetched again.
					isserverfetched = true;
				}
			}
		}
	}
	
	
	/// <summary>
	/// The choice is saved in both cases; declining shows the terms dialog again, so Login only
	/// runs after agreement.
	/// </summary>
	public void AlertViewWithToastTermsCB(bool agree) {
		if(agree) {
			PlayerPrefs.SetString(kLOCAL_TERM_KEY, agree.ToString());
			Login();
		} else {
			PlayerPrefs.SetString(kLOCAL_TERM_KEY, agree.ToString());
			HSPUtil.AlertViewWithToastTerms(new LSHSPCallbackManager.AlertViewWithToastTermsCB());
		}
	}

	/// <summary>
	/// Runs after the withdraw account log; the game-server player for the local UUID is deleted
	/// first, and HSP withdrawal is requested only if that deletion succeeds.
	/// </summary>
	void onDropIdLogDone() {
		Shared.DeleteAccount(LocalDatabase.UUID, delegate () {
			Debug.Log("#jdoe acclog dropid success");
			HSPCore.GetInstance().WithdrawAccount(new LSHSPCallbackManager.WithdrawAccountCB());
		});
	}

	/// <summary>
	/// Entry point of the withdrawal chain: account log, then onDropIdLogDone, then DeleteAccount,
	/// then HSP WithdrawAccount.
	/// </summary>
	public void Withdraw() {
		Debug.Log("#jdoe acclog dropid try");
		AccountLogRequests.acclogWithdraw(onDropIdLogDone, null, LocalDatabase.UUID, true);
	}

	/// <summary>
	/// Set by AccountMapping, FirstLogin, TransferLogin and CreateNickNameAccountMapping; the later
	/// login methods read it, and types other than FACEBOOK and GOOGLE start no login there.
	/// </summary>
	private HSPCore.HSPMappingType mappingType;
	public HSPCore.HSPMappingType MappingType { get { return mappingType; } }

	/// <summary>
	/// Raises the loading counter and asks HSP to map without overwrite; the mapping type is stored
	/// for the later login step.
	/// </summary>
	public void AccountMapping (HSPCore.HSPMappingType type) {
		
		ShotLoading.Shared.Increase ();
		
		mappingType = type;
		RequestMappingWithServerLog(type, false/*overwrite*/, new LSHSPCallbackManager.ReMappingAndMemberNoCB());
	}

	/// <summary>
	/// Lowers the loading counter that AccountMapping and CreateNickNameAccountMapping raise, then
	/// loads the previous player's info and opens the select popup if that works.
	/// </summary>
	public void AccountMappingCB(long prev_sno) {
		ShotLoading.Shared.Decrease ();

		Hashtable ht = new Hashtable();
		ht["playerid"] = prev_sno.ToString();
		
		NetCommunicator.NewRequest("get_playerinfo_dagger", ht, "getprevplayerinfo", null, delegate(NetCommunicator.Response res) {
				if(res.IsSucceed){
					// The previous and current ids are set on AccountMappingConfirmUI's statics
					// before the popup is created, so they are already in place when it opens.
					AccountMappingConfirmUI.prevId = "" + prev_sno;
					AccountMappingConfirmUI.currentId = LocalDatabase.UUID;
					AccountMappingSelectUI script = PopupUIManager.Shared.CreatePopup(PopupType.AccountMappingSelectUI).GetComponent<AccountMappingSelectUI>();
				}
			}).Call(true);
	}
	/// <summary>
	/// Like AccountMappingCB but opens the confirm popup; LoginUI_New's block is hidden on success
	/// and on failure.
	/// </summary>
	public void FirstAccountMappingCB (long prev_sno) {
		Hashtable ht = new Hashtable();
		ht["playerid"] = prev_sno.ToString();
		
		NetCommunicator.NewRequest("get_playerinfo_dagger", ht, "getprevplayerinfo", null, delegate(NetCommunicator.Response res) {
				
				if(res.IsSucceed){
					AccountMappingConfirmUI.prevId = "" + prev_sno; 
					AccountMappingConfirmUI.currentId = LocalDatabase.UUID; 
					
					AccountMappingConfirmUI script = PopupUIManager.Shared.CreatePopup(PopupType.AccountMappingConfirmUI, false).GetComponent<AccountMappingConfirmUI>();
					LoginUI_New.Shared.Block.SetActive(false);
				}else{
					ServerError.CreateErrorPopup("mapping error.....", string.Empty, string.Empty, string.Empty, SimpleMessageBoxPopup.Style.CONFIRM);
					LoginUI_New.Shared.Block.SetActive(false);
				}
			}).Call(true);		
	}
	
	/// <summary>
	/// Transfer version: fills AccountTransferConfirmUI's statics and opens its popup, or shows a
	/// try-again error when the previous player's info can't be read.
	/// </summary>
	public void TransferAccountMappingCB (long prev_sno) {
		Hashtable ht = new Hashtable();
		ht["playerid"] = prev_sno.ToString();
		
		NetCommunicator.NewRequest("get_playerinfo_dagger", ht, "getprevplayerinfo", null, delegate(NetCommunicator.Response res) {
				
				if(res.IsSucceed){
					AccountTransferConfirmUI.prevId = "" + prev_sno; 
					AccountTransferConfirmUI.currentId = LocalDatabase.UUID; 
					
					AccountTransferConfirmUI script = PopupUIManager.Shared.CreatePopup(PopupType.AccountTransferConfirmUI, false).GetComponent<AccountTransferConfirmUI>();
				}else{
					Debug.Log("[GameServer] retriving prev player info fail. " + prev_sno.ToString());
					
					ServerError.CreateErrorPopup(string.Empty, TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATA_TRANSFER_TRY_AGAIN"),
					                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
					                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
					                             SimpleMessageBoxPopup.Style.ERROR);
				}
			}).Call(true);
	}
	
	/// <summary>
	/// Logs in with the stored mapping provider and MappingFirstLoginCB; other mapping types do
	/// nothing.
	/// </summary>
	public void FirstPrevMappingLogin () {
		if (mappingType == HSPCore.HSPMappingType.FACEBOOK) {
			HSPCore.GetInstance().Login(
				HSPCore.HSPOAuthProviderType.FACEBOOK, new LSHSPCallbackManager.MappingFirstLoginCB());
		} else if (mappingType == HSPCore.HSPMappingType.GOOGLE) {
			HSPCore.GetInstance().Login(
				HSPCore.HSPOAuthProviderType.GOOGLE, new LSHSPCallbackManager.MappingFirstLoginCB());
		}
	}

	public void FirstTransferLogin () {
		if (mappingType == HSPCore.HSPMappingType.FACEBOOK) {
			HSPCore.GetInstance().Login(HSPCore.HSPOAuthProviderType.FACEBOOK, new LSHSPCallbackManager.TransferFirstLoginCB());
		} else if (mappingType == HSPCore.HSPMappingType.GOOGLE) {
			HSPCore.GetInstance().Login(HSPCore.HSPOAuthProviderType.GOOGLE, new LSHSPCallbackManager.TransferFirstLoginCB());
		} else {
			// Any mapping type other than FACEBOOK or GOOGLE ends here; both popup buttons quit
			// the app.
			Debug.Log("[HSP] FirstTransferLogin() Failed : ");

			ServerError.CreateErrorPopup(string.Empty, TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATA_TRANSFER_FAIL_LOGIN_AGAIN"),
			                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
			                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
			                             SimpleMessageBoxPopup.Style.ERROR,
			                             delegate() {Application.Quit();},
			                             delegate() {Application.Quit();});
		}
	}

	public void TransferPrevMappingLogin () {
		
		if (mappingType == HSPCore.HSPMappingType.FACEBOOK) {
			HSPCore.GetInstance().Login(HSPCore.HSPOAuthProviderType.FACEBOOK, new LSHSPCallbackManager.MappingTransferLoginCB());
		} else if (mappingType == HSPCore.HSPMappingType.GOOGLE) {
			HSPCore.GetInstance().Login(HSPCore.HSPOAuthProviderType.GOOGLE, new LSHSPCallbackManager.MappingTransferLoginCB());
		}
	}
	
	public void PrevMappingLogin () {
		if (mappingType == HSPCore.HSPMappingType.FACEBOOK) {
			HSPCore.GetInstance().Login(
				HSPCore.HSPOAuthProviderType.FACEBOOK, new LSHSPCallbackManager.MappingLoginCB());
		} else if (mappingType == HSPCore.HSPMappingType.GOOGLE) {
			HSPCore.GetInstance().Login(
				HSPCore.HSPOAuthProviderType.GOOGLE, new LSHSPCallbackManager.MappingLoginCB());
		}
	}

	/// <summary>
	/// Repeats the mapping with overwrite true, using the DeleteUser callback variant.
	/// </summary>
	public void CurrentsMappingLogin () {
		if (mappingType == HSPCore.HSPMappingType.FACEBOOK) {
			RequestMappingWithServerLog(HSPCore.HSPMappingType.FACEBOOK, true/*overwrite*/, new LSHSPCallbackManager.ReMappingAndMemberNoCB_DeleteUser());
		} else if (mappingType == HSPCore.HSPMappingType.GOOGLE) {
			RequestMappingWithServerLog(HSPCore.HSPMappingType.GOOGLE, true/*overwrite*/, new LSHSPCallbackManager.ReMappingAndMemberNoCB_DeleteUser());
		}
	}

	/// <summary>
	/// Deletes the game-server player with the given id; on_success runs only on success and only
	/// when it isn't null.
	/// </summary>
	public void DeleteAccount (string id, VoidDelegate on_success) {
		Hashtable ht = new Hashtable();
		ht["playerid"] = id;
		
		NetCommunicator.NewRequest("delete_player", ht, "deleteplayer", null, delegate(NetCommunicator.Response res) {
				if(res.IsSucceed && on_success != null) {
					on_success();
				}
			}).Call(true);
	}
	
	/// <summary>
	/// Set by ConnectPrevAccount to the UUID in use before logout; DeleteUser deletes this id, so
	/// without that step it is still "".
	/// </summary>
	public string deletePlayerID = "";
	/// <summary>
	/// Sends "init" with the player id, HSP ticket, country code and login type, and only after it
	/// succeeds deletes deletePlayerID.
	/// </summary>
	public void DeleteUser (VoidDelegate on_success){
		Hashtable ht = NetHelper.PlayerIdParam;
		ht["auth_ticket"] = HSPCore.GetInstance().GetTicket ();
		ht["country"] = HSPUtil.GetCountryCode();
		
		ht["account_type"] = HSPCore.GetInstance().GetLoginType().ToString();

		NetCommunicator.NewRequest("init", ht, "initinit", null, delegate(NetCommunicator.Response res) {

				if(res.IsSucceed){
					Hashtable deleteParam = new Hashtable();
					deleteParam["playerid"] = deletePlayerID;
					NetCommunicator.NewRequest("delete_player", deleteParam, "deleteplayer", null, delegate(NetCommunicator.Response deleteRes) {
							if(deleteRes.IsSucceed && on_success != null) {
								on_success();
							}				
				}).Call(true);
			}
				
		}).Call(true);
	}		
	
		// 계정관리에서 삭제 후에 사용한다.
	public void FirstLogin(HSPCore.HSPMappingType type) {
		// Same mapping request as AccountMapping but without the loading counter and with the
		// first-time callback.
		mappingType = type;
		RequestMappingWithServerLog(type, false/*overwrite*/, new LSHSPCallbackManager.Mapping_FirstTime());
	}

	public void TransferLogin(HSPCore.HSPMappingType type) {
		mappingType = type;
		RequestMappingWithServerLog(type, false/*overwrite*/, new LSHSPCallbackManager.Mapping_Transfer());
	}

	public void CreateNickNameAccountMapping (HSPCore.HSPMappingType type) {
		
		ShotLoading.Shared.Increase ();

		mappingType = type;
		RequestMappingWithServerLog(type, false/*overwrite*/, new LSHSPCallbackManager.ReMappingAndMemberNoCB_CreateNickName());
	}

	/// <summary>
	/// Saves the current UUID for DeleteUser before logging out, because the next login can switch
	/// LocalDatabase.UUID.
	/// </summary>
	public void ConnectPrevAccount () {

		deletePlayerID = LocalDatabase.UUID;
		HSPCore.GetInstance().Logout(new LSHSPCallbackManager.LogoutAndLoginCB_CreateNickName());
	}

	public void PrevMappingLogin_CreateNickName () {
		
		Debug.Log("PrevMappingLogin_CreateNickName : " + mappingType);
		
		if (mappingType == HSPCore.HSPMappingType.FACEBOOK) {
			HSPCore.GetInstance().Login(
				HSPCore.HSPOAuthProviderType.FACEBOOK, new LSHSPCallbackManager.MappingLoginCB_CreateNickName());
			
		} else if (mappingType == HSPCore.HSPMappingType.GOOGLE) {
			HSPCore.GetInstance().Login(
				HSPCore.HSPOAuthProviderType.GOOGLE, new LSHSPCallbackManager.MappingLoginCB_CreateNickName());
		}
	}
	
	/// <summary>
	/// Blocks purchases of locked products and offers a delivery restore instead; otherwise
	/// refreshes the HSP session if needed and starts a market-specific purchase.
	/// </summary>
	public void Purchase (string productId) {

		// For a locked product the confirm button asks HSP for pending deliveries; an empty or
		// null list shows the restore-failed popup, and the method returns without buying.
		if(CashItemManager.IsLocked(productId))
		{
				ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUY_ITEM_LOCK_TITLE"),
				                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUY_ITEM_LOCK_DESC"),
				                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), 
				                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
				                             SimpleMessageBoxPopup.Style.CONFIRM,
											 delegate() 
											{
												LSHSPCallbackManager.CallbackReqItemDelivery callback = new LSHSPCallbackManager.CallbackReqItemDelivery();
												// Lowers the loading counter on every outcome,
												// pairing with the Increase made just before the
												// request.
												callback.onFinished = delegate (HSPResult result, List<HSPItemDelivery.HSPItemInfo> list) {

												if(Config.ShouldLogNet)
												{
													if(list == null) {
														Debug.LogError("list is null");	
													}else{
														Debug.LogError("list count : " + list.Count);
													}				
												}			
												if(list == null || list.Count == 0) {
													ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUY_ITEM_RESTORE_FAIL_TITLE"),
													                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUY_ITEM_RESTORE_FAIL_DESC"),
													                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), 
													                             TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
													                             SimpleMessageBoxPopup.Style.CONFIRM);
												}

												ShotLoading.Shared.Decrease ();
											};

												// Raised only after the callback is assigned, so the
												// Decrease above always has a matching Increase.
												ShotLoading.Shared.Increase ();
												HSPItemDelivery.RequestItemDelivery(callback);
											},
											null);
			return;
		}
			
		LANDERA.Debug.Log("LSHSPController.Purchase:" + productId);

		// When HSP is logged in but not online, the purchase waits for AutoLogin to call back;
		// otherwise it starts at once.
		if(Shared.NeedReLoginHSP)
		{
			Shared.AutoLogin(delegate() {
				tk2dUIManager.Instance.InputEnabled = false;

				// Market codes CX, CU, CI and CA send extra JSON built from player data; every
				// other market buys with the product id alone, and tk2d input is turned off first
				// in every case.
				if (HSPConfiguration.MarketCode == "CX") 
				{
					HSPPayment.Purchase (productId, GetXiaomiDummyPurchaseData (), new LSHSPCallbackManager.PurchaseCB (productId));
				} 
				else if (HSPConfiguration.MarketCode == "CU") 
				{
					HSPPayment.Purchase (productId, GetUCDummyPurhcaseData(), new LSHSPCallbackManager.PurchaseCB (productId));
				}
				else  if (HSPConfiguration.MarketCode == "CI") 
				{
					HSPPayment.Purchase (productId, GetBiliBiliDummyPurhcaseData (), new LSHSPCallbackManager.PurchaseCB (productId));
				} 
				else  if (HSPConfiguration.MarketCode == "CA") 
				{
					HSPPayment.Purchase (productId, Get37WanDummyPurhcaseData (), new LSHSPCallbackManager.PurchaseCB (productId));
				} 
				else 
				{
					HSPPayment.Purchase (productId, new LSHSPCallbackManager.PurchaseCB (productId));
				}
			});
		}
		else
		{
			tk2dUIManager.Instance.InputEnabled = false;
			
			if (HSPConfiguration.MarketCode == "CX") 
			{
				HSPPayment.Purchase (productId, GetXiaomiDummyPurchaseData (), new LSHSPCallbackManager.PurchaseCB (productId));
			} 
			else if (HSPConfiguration.MarketCode == "CU") 
			{
				HSPPayment.Purchase (productId, GetUCDummyPurhcaseData(), new LSHSPCallbackManager.PurchaseCB (productId));
			}
			else  if (HSPConfiguration.MarketCode == "CI") 
			{
				HSPPayment.Purchase (productId, GetBiliBiliDummyPurhcaseData (), new LSHSPCallbackManager.PurchaseCB (productId));
			} 
			else  if (HSPConfiguration.MarketCode == "CA") 
			{
				HSPPayment.Purchase (productId, Get37WanDummyPurhcaseData (), new LSHSPCallbackManager.PurchaseCB (productId));
			} 
			else 
			{
				HSPPayment.Purchase (productId, new LSHSPCallbackManager.PurchaseCB (productId));
			}
		}
	}

	/// <summary>
	/// Passes the delivery transaction and item sequence numbers straight to HSP.
	/// </summary>
	public void FinishItemDelivery (long deliveryTxID, List<long> itemSeqList) {
		HSPItemDelivery.FinishItemDelivery(deliveryTxID, itemSeqList);
	}

	/// <summary>
	/// Asks HSP for the member numbers of the given Facebook user ids; the result goes to
	/// FacebookQueryHSPMemberNosCB.
	/// </summary>
	public void HSPQueryFacebook(List<string> userids) {
		HSPFacebook.QueryHSPMemberNos (userids, new LSHSPCallbackManager.FacebookQueryHSPMemberNosCB());
	}
	
	/// <summary>
	/// The mapping request is sent whether the account log succeeds or fails; the log call only
	/// makes the server log come first.
	/// </summary>
	void RequestMappingWithServerLog(HSPCore.HSPMappingType mt, bool overwrite, HSPCore.HSPReMappingAndMemberNoCB cb) {
		Debug.Log("#jdoe acclog mapping try");
		AccountLogRequests.acclogMapping(delegate() {
			Debug.Log("#jdoe acclog mapping success");
			HSPCore.GetInstance().RequestMappingToAccount(mt, overwrite, cb);
		}, delegate(){
			Debug.Log("#jdoe acclog mapping fail");
			HSPCore.GetInstance().RequestMappingToAccount(mt, overwrite, cb);
		}, true);
	}
	
	/// <summary>
	/// JSON for the CX market: player level, nickname and member number, with fixed balance, vip,
	/// guild and server values.
	/// </summary>
	private string GetXiaomiDummyPurchaseData()
	{
		string balance = "1000";
		string vip = "vip0";
		string lv = PlayerInfo.Shared.Level.ToString();
		string guildName = "NoGuild";
		string roleName = PlayerInfo.Shared.NickName;
		string roleId = SNO.ToString();
		string serverName = "serverName";
		

		Hashtable ht = new Hashtable();

		ht.Add("balance", balance);
		ht.Add("vip", vip);
		ht.Add("lv", lv);
		ht.Add("guildName", guildName);
		ht.Add("roleName", roleName);
		ht.Add("roleId", roleId);
		ht.Add("serverName", serverName);
		
		return Procurios.Public.JSON.JsonEncode(ht);
	}
	
	/// <summary>
	/// JSON for the CU market with only the role name and the member number as role id.
	/// </summary>
	private string GetUCDummyPurhcaseData()
	{
        string roleId = SNO.ToString();
        string roleName = PlayerInfo.Shared.NickName;
		
		Hashtable ht = new Hashtable();
		ht.Add("roleName", roleName);
		ht.Add("roleId", roleId);
		return Procurios.Public.JSON.JsonEncode(ht);
	}
	
	/// <summary>
	/// JSON for the CI market; it has the same two fields as the CU data.
	/// </summary>
	private string GetBiliBiliDummyPurhcaseData()
	{
		string roleId = SNO.ToString();
		string roleName = PlayerInfo.Shared.NickName;
		
		Hashtable ht = new Hashtable();
		
		ht.Add("roleName", roleName);
		ht.Add("roleId", roleId);
		
		return Procurios.Public.JSON.JsonEncode(ht);
	}
	
	/// <summary>
	/// JSON for the CA market: fixed server id and name, plus nickname, member number and level
	/// under their own keys.
	/// </summary>
	private string Get37WanDummyPurhcaseData()
	{
		string serverId = "1";
		string serverName = "CQCN";
		
		string roleId = SNO.ToString();
		
		string roleName = PlayerInfo.Shared.NickName;
		string roleLevel = PlayerInfo.Shared.Level.ToString();
		
		Hashtable ht = new Hashtable();
		
		ht.Add("server_id", serverId);
		ht.Add("server_name", serverName);
		ht.Add("rle_name", roleName);
		ht.Add("role_id", roleId);
		ht.Add("role_level", roleLevel);
		
		return Procurios.Public.JSON.JsonEncode(ht);
	}
	
	private void  SendLoginDataToChina_UC_Server () {
		string roleLevel = PlayerInfo.Shared.Level.ToString();
		string roleId = SNO.ToString();
		string roleName = PlayerInfo.Shared.NickName;
		string zoneId = "0";
		string zoneName = "UC";
		
		Hashtable ht = new Hashtable();
		ht.Add("roleLevel", roleLevel);
		ht.Add("roleId", roleId);
		ht.Add("roleName", roleName);
		ht.Add("zoneId", zoneId);
		ht.Add("zoneName", zoneName);
		
		string json = Procurios.Public.JSON.JsonEncode(ht);
	}
}
