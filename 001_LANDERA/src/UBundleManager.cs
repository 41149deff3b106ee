/*
 * Runs a queue of content download jobs one at a time, backed by the UDownload and UDownloadList
 * download helpers, and loads assets from the downloaded bundles. Callers fill the queue with
 * RegisterJob and start it with Download. AdvancedTime must then be called regularly to drive
 * UDownload.Iterate. Each job's completion callback counts the job done and calls NextQueue, so
 * control moves job by job until OnAllBundleDownloaded fires. The CMSData job depends on CheckCDN
 * having already fetched the server hash table into DownloadedHash. That job reuses local
 * encrypted .bf caches whose hash still matches and downloads the rest. Finder, Confirm and Diny
 * share _confirmed, so that downloads over a carrier data network wait for the user's answer.
 */
using UnityEngine;
using Toast;
using Toast.Chameleon;
using Procurios.Public;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using WELROFEN.Security;

/// <summary>
/// A single scene-independent component: every caller goes through Inst, and the counters, queue
/// and flags below are shared by the public API, the coroutines and the download callbacks.
/// </summary>
public class UBundleManager : MonoBehaviour
{
    /// <summary>
    /// Log prefix, used only when a movie file already exists.
    /// </summary>
    const string _kTAG = "[ UBundle ] ";
    /// <summary>
    /// File name of the hash table, fetched from the data sheet server by Co_CheckCDN and loaded
    /// from Resources by CachedJsonHash.
    /// </summary>
    const string _kSHA1_JSON = "sha1.json";
    /// <summary>
    /// These two substrings are looked for in the lower-cased exception message in AdvancedTime, so
    /// they must stay lower case to match anything.
    /// </summary>
    const string _kDISK_FULL_EXCEPTION_MESSAGE = "not enough";
    const string _kDISK_FULL_EXCEPTION_MESSAGE2 = "disk full";

    public enum ESTATE
    {
        None,
        Ready,
        Downloading,
        Done,
    }

    public enum EBUNDLE_TYPE
    {
        Dungeon,
        BGM,
        SFX,
        CutsceneViewer,
        GMFace,
        Tips,
        SPCollection,
        Etc,
        Fonts,
        Cutscene,
        SKIN,

        /// <summary>
        /// The three Japanese voice types map to the VI, VB and VA jobs through GetMappingJob;
        /// every other value maps to Bundle.
        /// </summary>
        VoiceIntro_JA_JP,
        VoiceBasic_JA_JP,
        VoiceAddition_JA_JP,

        MAX,
    }

    /// <summary>
    /// Unit of work for the download queue; Queue picks a URL pattern and GetCompleteCallback picks
    /// a completion handler from this value.
    /// </summary>
    public enum EJOB
    {
        BundleMap,
        Bundle,
        Portrait,

        Fbx,

        SOUL_MOVIE,

        VI,
        VB,
        VA,
        CMSData,

        NONE,
    }

    /// <summary>
    /// Picks which verification flag the Record loader gets when a cached CMS file is checked
    /// against the server hash.
    /// </summary>
    enum EDATA_HASH_ALGORITHM
    {
        SHA1,
        CRC32,
    }

    /// <summary>
    /// Every job except the three voice jobs and NONE.
    /// </summary>
    public static readonly UBundleManager.EJOB[] kBASIC_JOBS = new []
    {
        UBundleManager.EJOB.BundleMap,
        UBundleManager.EJOB.Bundle,
        UBundleManager.EJOB.Portrait,
        UBundleManager.EJOB.Fbx,
        UBundleManager.EJOB.SOUL_MOVIE,
        UBundleManager.EJOB.CMSData,
    };


    /// <summary>
    /// Jobs whose downloaded items Finder registers with BundleWriter by item path.
    /// </summary>
    static readonly HashSet<UBundleManager.EJOB> _kUNPACKGE_SET
        = new HashSet<EJOB>(){EJOB.Bundle, EJOB.VI, EJOB.VB, EJOB.VA};
    static UBundleManager _inst = null;
    /// <summary>
    /// Created on first access on a new GameObject marked DontDestroyOnLoad; OnDestroy clears
    /// _inst, so the next access after destruction builds a fresh instance.
    /// </summary>
    public static UBundleManager Inst
    {
        get
        {
            if (_inst == null)
            {
                var obj = new GameObject("_UBundelManager");
                _inst = obj.AddComponent<UBundleManager>();
                GameObject.DontDestroyOnLoad(obj);
            }

            return _inst;
        }
    }

    /// <summary>
    /// While true, AdvancedTime returns early and UDownload.Iterate is not called; Init resets it.
    /// </summary>
    [SerializeField] bool NotEnoughDiskSpace = false;
    /// <summary>
    /// The job most recently started by Queue; the disk-full popup sizes its message from it, and
    /// Finder checks it against _kUNPACKGE_SET.
    /// </summary>
    UBundleManager.EJOB _currentJob = EJOB.NONE;
    Hashtable _downloadedHash = null;
    /// <summary>
    /// Setting this also picks _hashType from whichever entry the Hashtable enumerates first: a
    /// string value longer than 10 characters selects SHA1, any other value selects CRC32, and the
    /// loop breaks after that one entry. An empty table leaves _hashType unchanged.
    /// </summary>
    Hashtable DownloadedHash
    {
        get { return _downloadedHash; }
        set
        {
            _downloadedHash = value;

            foreach (string key in _downloadedHash.Keys)
            {
                var hash = _downloadedHash[key] as string;
                if (hash != null && hash.Length > 10)
                {
                    _hashType = UBundleManager.EDATA_HASH_ALGORITHM.SHA1;
                    break;
                }
                else
                {
                    _hashType = UBundleManager.EDATA_HASH_ALGORITHM.CRC32;
                    break;
                }
            }
        }
    }
    Hashtable _cachedJsonHash = null;
    /// <summary>
    /// Loaded lazily from the Resources path LocalData/sha1.json; a missing asset, undecodable text
    /// or JSON that is not an object all leave an empty Hashtable, so the getter never returns
    /// null.
    /// </summary>
    Hashtable CachedJsonHash
    {
        get
        {
            if (_cachedJsonHash == null)
            {
                TextAsset text = Resources.Load<TextAsset>(string.Format("LocalData/{0}", _kSHA1_JSON));
                object json_parsed = null;
                if (text != null)
                    json_parsed = Procurios.Public.JSON.JsonDecode(text.text);

                if (json_parsed == null)
                {
                    _cachedJsonHash = new Hashtable();
                }
                else
                {
                    var json_converted_hash = Procurios.Public.JSON.JsonDecode(text.text) as Hashtable;
                    if (json_converted_hash == null)
                        _cachedJsonHash = new Hashtable();
                    else
                        _cachedJsonHash = json_converted_hash;
                }
            }
            return _cachedJsonHash;
        }
    }

    /// <summary>
    /// Default verification mode until DownloadedHash is assigned.
    /// </summary>
    UBundleManager.EDATA_HASH_ALGORITHM _hashType = UBundleManager.EDATA_HASH_ALGORITHM.CRC32;

    /// <summary>
    /// Reads the current Android activity through the UnityPlayer class's currentActivity field and
    /// passes its handle to Skin.SetEnvironment for the Android surface.
    /// </summary>
    void Awake()
    {
        Shell.Java(kineticist =>
        {
            var ctx = (System.IntPtr)kineticist.Class("com.unity3d.player.UnityPlayer").Field("currentActivity").Get();
            Skin.SetEnvironment(Skin.Surface.ANDROID, ctx);
        });
    }

    public int FakeDiskSpace = 1000;//MByte : for check volume lack

    /// <summary>
    /// Returns every counter, flag and the pending queue to the start state before a new round of
    /// RegisterJob and Download. The confirmation answer and the error guard are cleared as well.
    /// </summary>
    public void Init()
    {
        _totalCDNCount = 0;
        _downloadedCDNCount = 0;
        _totalAssetCount = 0;
        _downloadedAssetCount = 0;
        _totalBundleCount = 0;
        _downloadedBundleCount = 0;
        _currentJob = EJOB.NONE;
        _confirmed = null;
        _onError = false;

        OnDownload = false;
        NotEnoughDiskSpace = false;

        _queue.Clear();
        // Reading CachedJsonHash loads it from Resources first if it was never loaded, so this
        // clear always runs on a non-null table.
        if (DownloadedHash != null)
            DownloadedHash.Clear();
        if (CachedJsonHash != null)
            CachedJsonHash.Clear();
    }

    /// <summary>
    /// Per-tick pump for downloads; nothing moves unless this is called while OnDownload is true.
    /// An exception from UDownload.Iterate pauses and cancels all downloads. If the message
    /// mentions a full disk, a popup shows the size of the current job from GetBundleSize, and OK
    /// restarts at the title scene. Any other exception shows the delete-cache error popup with the
    /// shutdown handler.
    /// </summary>
    public void AdvancedTime(float deltaSec)
    {
        if (OnDownload == false)
            return;

        if (NotEnoughDiskSpace == true)
            return;

        try
        {
            UDownload.Iterate();


        }
        catch (Exception ex)
        {
            if (Config.ShouldLogNet)
                Debug.LogError(ex.ToString());

            Pause();
            UDownload.Cancel();

            if (ex.Message.ToLower().Contains(_kDISK_FULL_EXCEPTION_MESSAGE)
                || ex.Message.ToLower().Contains(_kDISK_FULL_EXCEPTION_MESSAGE2))
            {
                // GetBundleSize takes a params array, so the single current job is wrapped; for a
                // VA job the message would read "120MB".
                List<EJOB> current = new List<EJOB>();
                current.Add(_currentJob);
                int size = GetBundleSize(current.ToArray());

                SimpleMessageBoxPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
                popup.TitleStr = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_VOLUME_LACK_TITLE");
                popup.MessageStr = string.Format(DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_VOLUME_LACK_DESC"), size.ToString() + "MB");
                popup.OkStr = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK");
                popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;

                popup.OnClose += delegate(Popup p, PopupResult result)
                {
                    p.Exit();
                    _onError = false;

                    switch (result)
                    {
                        case PopupResult.OK:
                            Restart();
                            break;
                    }
                };
            }
            else
            {
                ServerError.CreateErrorPopup(
                    DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DELETE_CACHE_TITLE"),
                    DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_DELETE_CACHE_DESC"),
                    DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                    DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                    SimpleMessageBoxPopup.Style.ERROR,
                    ServerError.ErrorHandler.ShutDown,
                    ServerError.ErrorHandler.None);
            }
        }


    }

    /// <summary>
    /// Records a refusal in _confirmed before switching to the title scene, so a Finder still
    /// waiting on a carrier network sees an answer.
    /// </summary>
    void Restart()
    {
        this.Diny();

        GlobalSceneManager.Shared.CurrentSceneType = SceneType.TITLE;
    }

    /// <summary>
    /// Clears the static reference so Inst does not hand out a destroyed component.
    /// </summary>
    void OnDestroy()
    {
        _inst = null;
    }

    void OnApplicationQuit()
    {
        UDownload.Cancel();
    }

    /// <summary>
    /// Adds jobs to the end of the queue and adds each job's weight from GetAssetCount to the asset
    /// total used by GetTotalProgress. The bundle total is set to the queue's current length, so
    /// AllDone compares against the count of jobs waiting when the last registration happened.
    /// </summary>
    public void RegisterJob(params UBundleManager.EJOB[] job)
    {
        foreach (var each in job)
        {
            _queue.Enqueue(each);
            _totalAssetCount += GetAssetCount(each);
        }

        _totalBundleCount = _queue.Count;
    }

    Queue<UBundleManager.EJOB> _queue = new Queue<EJOB>();
    /// <summary>
    /// Sets OnDownload so AdvancedTime starts pumping, then starts the first queued job; with an
    /// empty queue this fires OnAllBundleDownloaded at once.
    /// </summary>
    public void Download()
    {
        OnDownload = true;

        NextQueue();
    }

    /// <summary>
    /// Only stops AdvancedTime from iterating; queued and active downloads are left in place.
    /// </summary>
    public void Pause()
    {
        OnDownload = false;
    }

    public void Resume()
    {
        OnDownload = true;
    }

    /// <summary>
    /// Starts one job: it either finds the work already present and moves on through NextQueue, or
    /// hands URLs to UDownload with the job's completion callback and Validator.
    /// </summary>
    private void Queue(UBundleManager.EJOB job)
    {
        _currentJob = job;

        switch (_currentJob)
        {
            // Walks every action name in the server hash table. Dynamic actions and text-locale
            // files for other locales are counted as done without a download. An action whose .bf
            // cache loads with an id equal to the server hash is parsed from the cache. Every
            // other action is queued for download. Each action ends up incrementing
            // DownloadedCDNCount once, and its setter advances the queue when all are counted.
            case UBundleManager.EJOB.CMSData:
                {
                    if (Config.IsCDN)
                    {
                        if (Config.ShouldLogNet)
                        {
                            LANDERA.StopWatch.Inst.Restart();
                        }

                        foreach (string action in DownloadedHash.Keys)
                        {
                            // Any .cdata file for the action is deleted before the cache check,
                            // whatever the outcome.
                            string cached_hash_path = string.Format("{0}/{1}{2}", LCFileManager.GetAssetPath__No__Resource(),
                                action, ".cdata");
                            if (System.IO.File.Exists(cached_hash_path))
                                System.IO.File.Delete(cached_hash_path);

                            /// Except action
                            if (RemoteDataLoader.kDYNAMIC_ACTIONS.Contains(action))
                            {
                                DownloadedCDNCount++;

                                continue;
                            }
                            /// Except other locale files
                            if (action.Contains("get_textlocale") &&
                                action.Contains(TextLocaleDefinition.CurrentType.ToString().ToLower()) == false)
                            {
                                DownloadedCDNCount++;

                                continue;
                            }

                            var cached_path = string.Format("{0}/{1}{2}", LCFileManager.GetAssetPath__No__Resource(), action, ".bf");
                            if (System.IO.File.Exists(cached_path))
                            {
                                if (Config.ShouldLogNet)
                                {
                                    LANDERA.StopWatch.Inst.Start(action);
                                }

                                // The Record is given the cipher key and IV as Base64 strings and
                                // a verification flag matching _hashType, then loads the .bf file.
                                // Its id is Base64-decoded to a string and compared to the server
                                // hash ignoring case.
                                using (var r = new Toast.Chameleon.Record())
                                {
                                    // Cache Check
                                    string key = System.Convert.ToBase64String(Cryptography.Inst.BlowFish.KEY);
                                    string iv = System.Convert.ToBase64String(Cryptography.Inst.BlowFish.IV);
                                    string src = DownloadedHash[action] as string;
                                    
                                    r.AddInt32(Toast.Export.STRING_ARRAY);
                                    r.AddString(key);
                                    r.AddString(iv);
                                    
                                    switch (_hashType)
                                    {
                                        case EDATA_HASH_ALGORITHM.CRC32:
                                            r.AddInt32(Toast.Export.VERIFY_CRC32);
                                            break;

                                        case EDATA_HASH_ALGORITHM.SHA1:
                                            r.AddInt32(Toast.Export.VERIFY_SHA1);
                                            break;
                                    }
                                    
                                    r.AddInt32(Toast.Export.ENCODING_NULL);
                                    r.Load(cached_path, Toast.Export.MIME_BF);
                                    
                                    string id = EtcUtils.BytesToString(System.Convert.FromBase64String(r.GetId()));
                                    bool isCached = id.Equals(src, StringComparison.OrdinalIgnoreCase);
                                    
                                    if (isCached)
                                    {
                                        if (Config.ShouldLogNet)
                                        {
                                            LANDERA.Debug.LogWarning(string.Format("[Cache]{0}", action));
                                        }

                                        CacheData(r, action);
                                    }
                                    else
                                    {
                                        if (Config.ShouldLogNet)
                                        {
                                            LANDERA.Debug.LogWarning(string.Format("[Updateing]{0}", action));
                                        }

                                        // A hash mismatch means the cache is stale; the fresh copy
                                        // is handled by Complete_CMSData.
                                        UDownload.Queue(Config.DataSheetURL + action + ".data", GetCompleteCallback(job), Validator);
                                    }
                                }
                            }
                            else
                                UDownload.Queue(Config.DataSheetURL + action + ".data", GetCompleteCallback(job), Validator);
                        }
                    }
                    else
                    {
                        // Without CDN data the whole job counts as one finished bundle and the
                        // queue moves on.
                        _downloadedBundleCount++;
                        NextQueue();
                    }
                    break;
                }
            // The movie is stored at a fixed path per job name. If it is already there, the job
            // counts one bundle and one asset, matching the weight of 1 that GetAssetCount gives
            // SOUL_MOVIE.
            case UBundleManager.EJOB.SOUL_MOVIE:
                {
                    var str = PathHelper.GetMoviePath(job.ToString());
                    if (File.Exists(str) == false)
                    {
                        // Example: MediaURL plus locale type plus "_SOUL_MOVIE.mp4" gives a URL
                        // ending in "_SOUL_MOVIE.mp4" after the locale name.
                        var url = string.Format("{0}{1}_{2}{3}", Config.MediaURL, TextLocaleDefinition.CurrentType, job, ".mp4");
                        if (Config.ShouldLogNet)
                            Debug.Log(url);

                        UDownload.Queue(url, GetCompleteCallback(job), Validator);
                    }
                    else
                    {
                        if (Config.ShouldLogNet)
                            Debug.Log(string.Format("{0} Already Exist. \n{1}", _kTAG, str));

                        _downloadedBundleCount++;
                        _downloadedAssetCount++;

                        NextQueue();
                    }
                    break;
                }

            // The intro voice pack is picked from the current text locale, while VB and VA below
            // use the saved voice type.
            case UBundleManager.EJOB.VI:
                {
                    var url = string.Format("{0}{1}/{2}_{3}.mul", Config.PatchURL, UDownloadList.targetName, job, VoiceConfig.ConvertToVoiceType(TextLocaleDefinition.CurrentType));
                    if (Config.IsDebug)
                        Debug.Log(url);

                    UDownload.QueueList(url, GetCompleteCallback(job), Validator, Loader);
                    (UDownload._queue[UDownload._queue.Count - 1])._finder = Finder;
                }
                break;

            case UBundleManager.EJOB.VB:
            case UBundleManager.EJOB.VA:
                {
                    var url = string.Format("{0}{1}/{2}_{3}.mul", Config.PatchURL, UDownloadList.targetName, job, VoiceConfig.GetSavedVoiceType());
                    if (Config.IsDebug)
                        Debug.Log(url);

                    UDownload.QueueList(url, GetCompleteCallback(job), Validator, Loader);
                    (UDownload._queue[UDownload._queue.Count - 1])._finder = Finder;
                }
                break;

            default:
                {
                    // Other jobs fetch a .mul list named after the job under the patch URL and
                    // target name, for example ".../Portrait.mul".
                    var url = string.Format("{0}{1}/{2}.mul", Config.PatchURL, UDownloadList.targetName, job);
                    if (Config.IsDebug)
                        Debug.Log(url);

                    UDownload.QueueList(url, GetCompleteCallback(job), Validator, Loader);
                    (UDownload._queue[UDownload._queue.Count - 1])._finder = Finder;
                }
                break;
        }
    }

    /// <summary>
    /// Starts the next queued job, or, when none are left, fires OnAllBundleDownloaded once and
    /// clears it so a later empty NextQueue does not fire it again.
    /// </summary>
    void NextQueue()
    {
        if (_queue.Count > 0)
        {
            this.Queue(_queue.Dequeue());
        }
        else
        {
            if (OnAllBundleDownloaded != null)
            {
                OnAllBundleDownloaded();
                OnAllBundleDownloaded = null;
            }
        }
    }

    public VoidDelegate OnAllBundleDownloaded
    {
        get;
        set;
    }

    /// <summary>
    /// Fired once by Co_CheckCDN after the server hash table is stored, then cleared.
    /// </summary>
    public VoidDelegate OnCompleteCheckCDN
    {
        get;
        set;
    }
    /// <summary>
    /// Fired from Finder before a download needs confirmation, on any network.
    /// </summary>
    public VoidDelegate OnDownloadAlert
    {
        get;
        set;
    }

    /// <summary>
    /// Gate read by AdvancedTime; Download and Resume set it, Pause and the error paths clear it.
    /// </summary>
    bool OnDownload
    {
        get;
        set;
    }

    /// <summary>
    /// Count of actions in the server hash table, set by Co_CheckCDN.
    /// </summary>
    [SerializeField] int _totalCDNCount = 0;
    [SerializeField] int _downloadedCDNCount = 0;
    /// <summary>
    /// Bundle counters count whole jobs; asset counters count GetAssetCount weights and the items
    /// reported through Loader.
    /// </summary>
    [SerializeField] int _totalBundleCount = 0;
    [SerializeField] int _downloadedBundleCount = 0;
    [SerializeField] int _totalAssetCount = 0;
    [SerializeField] int _downloadedAssetCount = 0;
    /// <summary>
    /// Guard so that only one download error popup is open at a time.
    /// </summary>
    bool _onError = false;
    /// <summary>
    /// Tri-state user answer for carrier-network downloads: null means not yet answered, true means
    /// go on (Confirm), false means refused (Diny).
    /// </summary>
    bool? _confirmed = null;

    /// <summary>
    /// Each increment comes from a skipped action or from CacheData. When the count reaches the
    /// total, the StopWatch timing is printed when net logging is on, the CMSData job counts as one
    /// finished bundle, and the queue advances.
    /// </summary>
    int DownloadedCDNCount
    {
        get
        {
            return _downloadedCDNCount;
        }
        set
        {
            _downloadedCDNCount = value;

            if (_totalCDNCount == _downloadedCDNCount)
            {
                if (Config.ShouldLogNet)
                {
                    LANDERA.StopWatch.Inst.Stop();
                    LANDERA.StopWatch.Inst.Print("CDN.Data");
                }
                _downloadedBundleCount++;
                NextQueue();
            }
        }
    }

    /// <summary>
    /// True when the finished-job count equals the registered total; both are zero right after
    /// Init.
    /// </summary>
    public bool AllDone
    {
        get
        {
            if (_downloadedBundleCount == _totalBundleCount)
                return true;
            return false;
        }
    }

    /// <summary>
    /// Fetches the hash table from the data sheet server. On a request error it starts itself again
    /// at once, so it repeats until a request succeeds. On success the decoded table goes through
    /// the DownloadedHash setter, which picks the hash algorithm, and its key count becomes the CDN
    /// total before OnCompleteCheckCDN fires.
    /// </summary>
    private IEnumerator Co_CheckCDN()
    {
        string file_url = Config.DataSheetURL + _kSHA1_JSON;
        if (Config.ShouldLogNet)
        {
            Debug.Log(string.Format("CheckData:{0}", file_url));
        }
        using (WWW www = new WWW(file_url))
        {
            yield return www;

            bool is_failed = false;

            if (string.IsNullOrEmpty(www.error) == false)
            {
                is_failed = true;
                if (Config.ShouldLogNet)
                {
                    Debug.LogError("WWW ERROR:" + www.error + "\n" + file_url);
                }
            }
            else
            {
                if (Config.ShouldLogNet)
                {
                    Debug.Log(www.text);
                }
            }


            if (is_failed)
            {
                StartCoroutine("Co_CheckCDN");
            }
            else
            {
                this.DownloadedHash = Procurios.Public.JSON.JsonDecode(www.text) as Hashtable;
                this._totalCDNCount = this.DownloadedHash.Keys.Count;

                if (OnCompleteCheckCDN != null)
                {
                    OnCompleteCheckCDN();
                    OnCompleteCheckCDN = null;
                }
            }
        }
    }

    public void CheckCDN()
    {
        StartCoroutine("Co_CheckCDN");
    }

    /// <summary>
    /// Loads an asset from a bundle recorded in UDownloadList._history under the path PathHelper
    /// builds for the job. The name is cut at its first dot and then after its last slash. Example:
    /// "ui/icon.png" becomes "ui/icon" and then "icon". Codes and Generated entries, unknown paths
    /// and load failures all return null.
    /// </summary>
    public UnityEngine.Object Load(UBundleManager.EJOB job, string assetName)
    {
        var path = PathHelper.GetAssetPath(job, assetName);

        if (UDownloadList._history.ContainsKey(path) == false)
        {
            Debug.LogError(string.Format("Not contains key:{0}", path));
            return null;
        }

        var each = UDownloadList._history[path];
        UnityEngine.Object obj = null;

        if (assetName.Contains("."))
            assetName = assetName.Substring(0, assetName.IndexOf("."));

        if (assetName.Contains("/"))
            assetName = assetName.Substring(assetName.LastIndexOf("/") + 1);


        switch (each._bundle)
        {
            case UDownloadList.Bundle.Codes:
            case UDownloadList.Bundle.Generated:
                break;

            case UDownloadList.Bundle.Unity:
            case UDownloadList.Bundle.Unity_FBX:
                try
                {
                    var ab = AssetBundle.CreateFromFile(each._cachePath);
                    obj = ab.Load(assetName);
                    // Unload(false) releases the bundle but keeps the object just loaded from it
                    // usable.
                    ab.Unload(false);
                }
                catch (Exception ex)
                {
                    if (Config.IsDebug)
                        Debug.LogError(assetName + "\n" + ex.ToString());
                }
                break;
        }

        return obj;
    }

    /// <summary>
    /// Loads straight from TemporaryCachePath/&lt;type&gt;/&lt;assetName&gt; without the download
    /// history. A missing directory or file logs an error and returns null.
    /// </summary>
    public UnityEngine.Object DirectLoad(EBUNDLE_TYPE type, string assetName)
    {
        var dir_path = System.IO.Path.Combine(UDownload.TemporaryCachePath, type.ToString());
        if (System.IO.Directory.Exists(dir_path) == false)
        {
            Debug.LogError("Not exist:" + dir_path);
            return null;
        }

        var file = new System.IO.FileInfo(System.IO.Path.Combine(dir_path, assetName));
        if (file.Exists == false)
        {
            Debug.LogError("Not exist:" + System.IO.Path.Combine(dir_path, assetName));
            return null;
        }

        UnityEngine.Object obj = null;

        try
        {
            // FullName already holds the extension, so it is used as is.
            var ab = AssetBundle.CreateFromFile(file.FullName);
            // Unlike Load, the asset name is passed with any extension and path left in.
            obj = ab.Load(assetName);
            ab.Unload(false);
        }
        catch (Exception ex)
        {
            if (Config.IsDebug)
                Debug.LogError(assetName + "\n" + ex.ToString());
        }

        if (obj == null)
        {
            Debug.LogError(file.FullName + ":" + assetName);
        }

        return obj;
    }

    /// <summary>
    /// Same as the type-based DirectLoad but takes a full file path; a missing file, a load
    /// exception or a null result each log an error.
    /// </summary>
    public UnityEngine.Object DirectLoad(string cachePath, string assetName)
    {
        var file = new System.IO.FileInfo(cachePath);
        if (file.Exists == false)
        {
            Debug.LogError("Not exist:" + cachePath);
            return null;
        }

        UnityEngine.Object obj = null;

        try
        {
            var ab = AssetBundle.CreateFromFile(file.FullName);
            obj = ab.Load(assetName);
            ab.Unload(false);
        }
        catch (Exception ex)
        {
            if (Config.IsDebug)
                Debug.LogError(cachePath + "\n" + ex.ToString());
        }

        if (obj == null)
        {
            Debug.LogError(file.FullName + ":" + assetName);
        }

        return obj;
    }

    /// <summary>
    /// Answers a pending confirmation with yes; Finder sees the value on its next step.
    /// </summary>
    public void Confirm()
    {
        _confirmed = true;
    }

    /// <summary>
    /// Answers a pending confirmation with no; Restart also calls this.
    /// </summary>
    public void Diny()
    {
        _confirmed = false;
    }

    /// <summary>
    /// Adds the finished share of all weighted units to the share of one unit that the live
    /// downloads are at. Example: 10 asset units and 5 CDN actions, with 3 and 2 of them done and
    /// live downloads averaging 0.6, gives 5/15 + 0.6/15, about 0.373. It returns 0 when nothing is
    /// registered, which avoids division by zero.
    /// </summary>
    public float GetTotalProgress()
    {
        if ((_totalAssetCount + _totalCDNCount) == 0)
            return 0.0f;

        float progress = (_downloadedAssetCount + _downloadedCDNCount) / (float)(_totalAssetCount + _totalCDNCount);
        return progress +
            GetCurrentProgress() / (_totalAssetCount + _totalCDNCount);
    }

    public string LastDownloadedFile = string.Empty;
    /// <summary>
    /// Averages the progress of every job slot with an active request. Example: two live requests
    /// at 0.5 and 1.0 give 0.75; with no live requests it returns 0.
    /// </summary>
    public float GetCurrentProgress()
    {
        if (UDownload._jobs == null)
            return 0.0f;

        int jobsLength = UDownload._jobs.Length;

        float progress = 0.0f;
        float live = 0;

        for (int i = 0; i < jobsLength; ++i)
        {
            if (UDownload._jobs[i]._www != null)
            {
                ++live;
                progress += UDownload._jobs[i]._www.progress;
            }
        }

        if (live == 0)
            return 0.0f;

        return progress / live;
    }

    /// <summary>
    /// One line per active slot that has an item, with path and percent to three decimals (0.25
    /// becomes "25.000%"), upper-cased as a whole.
    /// </summary>
    public string GetEachProgressInfo()
    {
        if (UDownload._jobs == null)
            return string.Empty;

        int jobsLength = UDownload._jobs.Length;

        string info = string.Empty;

        for (int i = 0; i < jobsLength; ++i)
        {
            if (UDownload._jobs[i]._www != null)
            {
                var job = UDownload._jobs[i];
                if (job._item != null)
                    info += string.Format("[{0}] {1:F3}%\n", job._item._path, job._www.progress * 100);
            }
        }

        return info.ToUpper();
    }

    /// <summary>
    /// Given to UDownload as the success test: a request counts as valid only when its error string
    /// is null or empty.
    /// </summary>
    bool Validator(int jobIndex)
    {
        return string.IsNullOrEmpty(UDownload._jobs[jobIndex]._www.error);
    }

    /// <summary>
    /// Step-wise check run for a download item. If an answer is already stored, it registers
    /// unpack-set items and yields that answer. A slot without an item yields true. Off a carrier
    /// data network it stores true, fires the alert and yields true. On a carrier network it fires
    /// the alert, then yields null each step until Confirm or Diny sets _confirmed, and yields that
    /// answer.
    /// </summary>
    System.Collections.Generic.IEnumerator<bool?> Finder(int jobIndex)
    {
        if (_confirmed != null)
        {
            if (UDownload._jobs[jobIndex]._item != null && _kUNPACKGE_SET.Contains(_currentJob))
            {
                BundleWriter.Inst.Regist(UDownload._jobs[jobIndex]._item._path);
            }

            yield return _confirmed;
        }

        if (UDownload._jobs[jobIndex]._item == null)
        {
            yield return true;
        }

        if (UDownload._jobs[jobIndex]._item != null && _kUNPACKGE_SET.Contains(_currentJob))
        {
            BundleWriter.Inst.Regist(UDownload._jobs[jobIndex]._item._path);
        }

        if (Application.internetReachability != NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            _confirmed = true;

            if (OnDownloadAlert != null)
                OnDownloadAlert();

            yield return true;
        }

        if (OnDownloadAlert != null)
            OnDownloadAlert();

        bool? result;
        do
        {
            yield return null;
            result = _confirmed;
        } while (result == null);

        yield return _confirmed;
    }

    /// <summary>
    /// Progress weights per job, added by RegisterJob into the asset total. Jobs not listed,
    /// including CMSData and BundleMap, weigh 0; CMSData progress comes from the CDN counters
    /// instead.
    /// </summary>
    int GetAssetCount(UBundleManager.EJOB job)
    {
        switch (job)
        {
            case UBundleManager.EJOB.Bundle:
                return 10;    
            case UBundleManager.EJOB.Portrait:
                return 40;
            case UBundleManager.EJOB.SOUL_MOVIE:
                return 1;
            case UBundleManager.EJOB.VI:
                return 1;
            case UBundleManager.EJOB.VB:
                return 1;
            case UBundleManager.EJOB.VA:
                return 7;
            case UBundleManager.EJOB.Fbx:
                return 300;      

            default:
                return 0;
        }
    }

    /// <summary>
    /// Per-item callback from UDownload.QueueList. A cancelled or failed slot raises its retry
    /// count, and at 3 the count resets and the error popup opens. A successful item resets the
    /// count, adds one asset and sets LastDownloadedFile to its upper-cased file name. Example:
    /// "a/b/voice.mul" has a slash at 3 and a dot at 9, so Substring(4, 5) gives "VOICE".
    /// </summary>
    private void Loader(string assetPath, int jobIndex)
    {
        if (UDownload._jobs[jobIndex]._state == UDownload.State.Cancelled || UDownload._jobs[jobIndex]._state == UDownload.State.Error)
        {
            if (Config.IsDebug)
            {
                UnityEngine.Debug.Log("Cacelled " + assetPath + " retried:" + UDownload._jobs[jobIndex]._retries);
            }

            ++UDownload._jobs[jobIndex]._retries;
            if (UDownload._jobs[jobIndex]._retries >= 3)
            {
                UDownload._jobs[jobIndex]._retries = 0;

                ErrorPopup();
            }
        }
        else
        {
            UDownload._jobs[jobIndex]._retries = 0;
            ++_downloadedAssetCount;

            {
                var split = assetPath.LastIndexOf("/");
                var ext = assetPath.LastIndexOf(".");

                if (split > 0 && ext > 0)
                {
                    LastDownloadedFile = assetPath.Substring(split+1, ext - split - 1).ToUpper();
                }
                else if (split > 0)
                {
                    LastDownloadedFile = assetPath.Substring(split+1).ToUpper();
                }
                else
                {
                    LastDownloadedFile = assetPath.ToUpper();
                }
            }
        }
    }

    /// <summary>
    /// Pauses and cancels all downloads and shows the CDN failure popup. OK on that popup restarts
    /// at the title scene, and closing it by any result clears _onError so a later failure can show
    /// it again.
    /// </summary>
    private void ErrorPopup()
    {
        if (_onError == false)
        {
            if (Config.ShouldLogNet)
                Debug.LogError("Error");

            _onError = true;

            Pause();
            UDownload.Cancel();

            var popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
            popup.TitleStr = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_CDN_FAIL_TITLE");
            popup.MessageStr = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_CDN_FAIL_DESC");
            popup.OkStr = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK");
            popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;

            popup.OnClose += delegate(Popup p, PopupResult result)
            {
                p.Exit();
                _onError = false;

                switch (result)
                {
                    case PopupResult.OK:
                        Restart();
                        break;
                }
            };
        }
    }

    /// <summary>
    /// Picks a completion handler per job. CMSData and SOUL_MOVIE write their data themselves, the
    /// voice jobs only count the job, and every other job goes to Completer.
    /// </summary>
    private System.Action<int> GetCompleteCallback(UBundleManager.EJOB j)
    {
        switch (j)
        {
            case UBundleManager.EJOB.CMSData:
                return Complete_CMSData;

            case UBundleManager.EJOB.SOUL_MOVIE:
                return Complete_SOUL;

            case UBundleManager.EJOB.VI:
                return Complete_VoiceIntro;
            case UBundleManager.EJOB.VB:
                return Complete_VoiceBasic;
            case UBundleManager.EJOB.VA:
                return Complete_VoiceAddition;

            default:
                return Completer;
        }
    }

    /// <summary>
    /// Shared completion handling for bundle-list jobs. A cancellation only raises the retry count,
    /// and the third one resets it and opens the error popup. An error opens the popup at once. Any
    /// other state resets the count, counts the job and starts the next one.
    /// </summary>
    private void Completer(int jobIndex)
    {
        var job = UDownload._jobs[jobIndex];

        switch (job._state)
        {
            case UDownload.State.Cancelled:
                {
                    if (Config.ShouldLogNet)
                        UnityEngine.Debug.Log(string.Format("Cacelled {0}. Retried:{1}", job, UDownload._jobs[jobIndex]._retries));

                    ++UDownload._jobs[jobIndex]._retries;
                    if (UDownload._jobs[jobIndex]._retries >= 3)
                    {
                        if (Config.ShouldLogNet)
                            UnityEngine.Debug.Log(string.Format("Retrying {0}. Retried:{1}", job, UDownload._jobs[jobIndex]._retries));

                        UDownload._jobs[jobIndex]._retries = 0;

                        this.ErrorPopup();
                    }
                    break;
                }
            case UDownload.State.Error:
                {
                    if (Config.ShouldLogNet)
                        UnityEngine.Debug.Log(string.Format("Failed {0}. Retried:{1}", job, UDownload._jobs[jobIndex]._retries));

                    this.ErrorPopup();
                }
                break;

            default:
                {
                    UDownload._jobs[jobIndex]._retries = 0;
                    

                    if (Config.ShouldLogNet)
                    {
                        LANDERA.StopWatch.Inst.Print(job._www.url, string.Format("Download.{0}", job._www.url));
                        LANDERA.StopWatch.Inst.Clear(job._www.url);
                    }

                    ++_downloadedBundleCount;
                    NextQueue();
                }
                break;
        }
    }

    /// <summary>
    /// Completes one CMS action download, which is a single file within the CMSData job, not the
    /// whole job. The job finishes only when CacheData has counted every action through
    /// DownloadedCDNCount.
    /// </summary>
    private void Complete_CMSData(int jobIndex)
    {
        var job = UDownload._jobs[jobIndex];

        // path
        var action = job._www.url.Replace(Config.DataSheetURL, string.Empty);
        // Example: a URL of DataSheetURL + "get_item.data" gives the action "get_item" and the
        // display category "ITEM".
        action = action.Replace(".data", string.Empty);

        var categoty = action;
        categoty = categoty.Replace("get_", string.Empty).ToUpper();

        switch (job._state)
        {
            case UDownload.State.Cancelled:
                {
                    if (Config.ShouldLogNet)
                        UnityEngine.Debug.Log("Cacelled " + categoty + " retried:" + UDownload._jobs[jobIndex]._retries);

                    ++UDownload._jobs[jobIndex]._retries;
                    if (UDownload._jobs[jobIndex]._retries >= 3)
                    {
                        if (Config.ShouldLogNet)
                            UnityEngine.Debug.Log("Retrying " + categoty + " retried:" + UDownload._jobs[jobIndex]._retries);

                        UDownload._jobs[jobIndex]._retries = 0;

                        ErrorPopup();
                    }
                }
                break;

            case UDownload.State.Error:
                {
                    if (Config.ShouldLogNet)
                        UnityEngine.Debug.Log("Failed " + categoty + " retried:" + UDownload._jobs[jobIndex]._retries);

                    ErrorPopup();
                }
                break;
            default:
                {
                    UDownload._jobs[jobIndex]._retries = 0;
                    
                    if (Config.ShouldLogNet)
                    {
                        LANDERA.StopWatch.Inst.Print(job._www.url, string.Format("Download.{0}", job._www.url));
                        LANDERA.StopWatch.Inst.Clear(job._www.url);
                        LANDERA.StopWatch.Inst.Restart(action);
                    }

                    // encrypting
                    var syncPath = string.Format("{0}/{1}{2}", LCFileManager.GetAssetPath__No__Resource(), action, ".bf");
                    // The raw response is stored Blowfish-encrypted under the action name, so a
                    // later Queue pass can reuse it if the server hash still matches.
                    System.IO.File.WriteAllBytes(syncPath, Cryptography.Inst.Encrypt_BlowFish(job._www.bytes));

                    string id = string.Empty;

                    if (Config.ShouldLogNet)
                    {
                        LANDERA.StopWatch.Inst.Print(action, string.Format("Write&Encrypt.{0}", action));
                        LANDERA.StopWatch.Inst.Restart(action);
                    }

                    this.LastDownloadedFile = categoty;

                    // The file just written is read back through Record with the CRC32
                    // verification flag, whatever _hashType is, and then handed to CacheData under
                    // the action name.
                    using (var r = new Toast.Chameleon.Record())
                    {
                        var key = System.Convert.ToBase64String(WELROFEN.Security.Cryptography.Inst.BlowFish.KEY);
                        var iv = System.Convert.ToBase64String(WELROFEN.Security.Cryptography.Inst.BlowFish.IV);

                        r.AddInt32(Toast.Export.STRING_ARRAY);
                        r.AddString(key);
                        r.AddString(iv);
                        r.AddInt32(Toast.Export.VERIFY_CRC32);
                        r.AddInt32(Toast.Export.ENCODING_NULL);
                        r.Load(syncPath, Toast.Export.MIME_BF);

                        id = action;

                        if (Config.IsDebug)
                            Debug.LogWarning(string.Format("[Cache] {0}", id));

                        CacheData(r, id);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Writes the movie bytes to the same path Queue checks, so the next run skips the download. It
    /// then counts one bundle and one asset and advances the queue.
    /// </summary>
    private void Complete_SOUL(int jobIndex)
    {
        var job = UDownload._jobs[jobIndex];
        var category = UBundleManager.EJOB.SOUL_MOVIE;

        switch (job._state)
        {
            case UDownload.State.Cancelled:
                {
                    if (Config.ShouldLogNet)
                        UnityEngine.Debug.Log(string.Format("Cacelled {0}. Retried:{1}", category, UDownload._jobs[jobIndex]._retries));

                    ++UDownload._jobs[jobIndex]._retries;
                    if (UDownload._jobs[jobIndex]._retries >= 3)
                    {
                        if (Config.ShouldLogNet)
                            UnityEngine.Debug.Log(string.Format("Retrying {0}. Retried:{1}", category, UDownload._jobs[jobIndex]._retries));

                        UDownload._jobs[jobIndex]._retries = 0;

                        ErrorPopup();
                    }
                }
                break;

            case UDownload.State.Error:
                {
                    if (Config.ShouldLogNet)
                        UnityEngine.Debug.Log(string.Format("Failed {0}. Retried:{1}", category, UDownload._jobs[jobIndex]._retries));

                    ErrorPopup();
                }
                break;

            default:
                {
                    UDownload._jobs[jobIndex]._retries = 0;

                    if (Config.ShouldLogNet)
                    {
                        LANDERA.StopWatch.Inst.Print(job._www.url, string.Format("Download.{0}", job._www.url));
                        LANDERA.StopWatch.Inst.Clear(job._www.url);
                    }

                    System.IO.File.WriteAllBytes(PathHelper.GetMoviePath(category.ToString()), UDownload._jobs[jobIndex]._www.bytes);

                    this.LastDownloadedFile = category.ToString();

                    ++_downloadedBundleCount;
                    ++_downloadedAssetCount;

                    NextQueue();
                }
                break;
        }
    }

    /// <summary>
    /// Counts only the finished job; per-item assets for the voice list are counted in Loader.
    /// </summary>
    private void Complete_VoiceIntro(int jobIndex)
    {
        var job = UDownload._jobs[jobIndex];
        var category = UBundleManager.EJOB.VI;

        switch (job._state)
        {
            case UDownload.State.Cancelled:
                {
                    if (Config.ShouldLogNet)
                        UnityEngine.Debug.Log(string.Format("Cacelled {0}. Retried:{1}", category, UDownload._jobs[jobIndex]._retries));

                    ++UDownload._jobs[jobIndex]._retries;
                    if (UDownload._jobs[jobIndex]._retries >= 3)
                    {
                        if (Config.ShouldLogNet)
                            UnityEngine.Debug.Log(string.Format("Retrying {0}. Retried:{1}", category, UDownload._jobs[jobIndex]._retries));

                        UDownload._jobs[jobIndex]._retries = 0;

                        ErrorPopup();
                    }
                }
                break;

            case UDownload.State.Error:
                {
                    if (Config.ShouldLogNet)
                        UnityEngine.Debug.Log(string.Format("Failed {0}. Retried:{1}", category, UDownload._jobs[jobIndex]._retries));

                    ErrorPopup();
                }
                break;

            default:
                {
                    UDownload._jobs[jobIndex]._retries = 0;

                    if (Config.ShouldLogNet)
                    {
                        LANDERA.StopWatch.Inst.Print(job._www.url, string.Format("Download.{0}", job._www.url));
                        LANDERA.StopWatch.Inst.Clear(job._www.url);
                    }

                    ++_downloadedBundleCount;
                    NextQueue();
                }
                break;
        }
    }

    /// <summary>
    /// Same handling as Complete_VoiceIntro, logged under VB.
    /// </summary>
    private void Complete_VoiceBasic(int jobIndex)
    {
        var job = UDownload._jobs[jobIndex];
        var category = UBundleManager.EJOB.VB;

        switch (job._state)
        {
            case UDownload.State.Cancelled:
                {
                    if (Config.ShouldLogNet)
                        UnityEngine.Debug.Log(string.Format("Cacelled {0}. Retried:{1}", category, UDownload._jobs[jobIndex]._retries));

                    ++UDownload._jobs[jobIndex]._retries;
                    if (UDownload._jobs[jobIndex]._retries >= 3)
                    {
                        if (Config.ShouldLogNet)
                            UnityEngine.Debug.Log(string.Format("Retrying {0}. Retried:{1}", category, UDownload._jobs[jobIndex]._retries));

                        UDownload._jobs[jobIndex]._retries = 0;

                        ErrorPopup();
                    }
                }
                break;

            case UDownload.State.Error:
                {
                    if (Config.ShouldLogNet)
                        UnityEngine.Debug.Log(string.Format("Failed {0}. Retried:{1}", category, UDownload._jobs[jobIndex]._retries));

                    ErrorPopup();
                }
                break;

            default:
                {
                    UDownload._jobs[jobIndex]._retries = 0;

                    if (Config.ShouldLogNet)
                    {
                        LANDERA.StopWatch.Inst.Print(job._www.url, string.Format("Download.{0}", job._www.url));
                        LANDERA.StopWatch.Inst.Clear(job._www.url);
                    }

                    ++_downloadedBundleCount;
                    NextQueue();
                }
                break;
        }
    }

    /// <summary>
    /// Same handling as Complete_VoiceIntro, logged under VA.
    /// </summary>
    private void Complete_VoiceAddition(int jobIndex)
    {
        var job = UDownload._jobs[jobIndex];
        var category = UBundleManager.EJOB.VA;

        switch (job._state)
        {
            case UDownload.State.Cancelled:
                {
                    if (Config.ShouldLogNet)
                        UnityEngine.Debug.Log(string.Format("Cacelled {0}. Retried:{1}", category, UDownload._jobs[jobIndex]._retries));

                    ++UDownload._jobs[jobIndex]._retries;
                    if (UDownload._jobs[jobIndex]._retries >= 3)
                    {
                        if (Config.ShouldLogNet)
                            UnityEngine.Debug.Log(string.Format("Retrying {0}. Retried:{1}", category, UDownload._jobs[jobIndex]._retries));

                        UDownload._jobs[jobIndex]._retries = 0;

                        ErrorPopup();
                    }
                }
                break;

            case UDownload.State.Error:
                {
                    if (Config.ShouldLogNet)
                        UnityEngine.Debug.Log(string.Format("Failed {0}. Retried:{1}", category, UDownload._jobs[jobIndex]._retries));

                    ErrorPopup();
                }
                break;

            default:
                {
                    UDownload._jobs[jobIndex]._retries = 0;

                    if (Config.ShouldLogNet)
                    {
                        LANDERA.StopWatch.Inst.Print(job._www.url, string.Format("Download.{0}", job._www.url));
                        LANDERA.StopWatch.Inst.Clear(job._www.url);
                    }

                    ++_downloadedBundleCount;
                    NextQueue();
                }
                break;
        }
    }

    public UBundleManager.EJOB GetMappingJob(UBundleManager.EBUNDLE_TYPE type)
    {
        switch (type)
        {
            case UBundleManager.EBUNDLE_TYPE.VoiceAddition_JA_JP:
                return UBundleManager.EJOB.VA;
            case UBundleManager.EBUNDLE_TYPE.VoiceBasic_JA_JP:
                return UBundleManager.EJOB.VB;
            case UBundleManager.EBUNDLE_TYPE.VoiceIntro_JA_JP:
                return UBundleManager.EJOB.VI;

            default:
                return UBundleManager.EJOB.Bundle;
        }
    }

    /// <summary>
    /// If the action name has a dynamic-load entry, the record cache is built from that entry.
    /// Otherwise the record is turned into a Hashtable and passed to HandleOnResponse as a
    /// response. Either way the action is counted, which may finish the CMSData job and advance the
    /// queue.
    /// </summary>
    void CacheData(Record r, string key)
    {
        if (LocalDatabase.Shared.DynamicLoadDictionary.ContainsKey(key))
        {
            LocalDatabase.Shared.BuildRecordCacheFromRecord(LocalDatabase.Shared.DynamicLoadDictionary[key], r);
        }
        else
        {
            var res = new NetCommunicator.Response(null, true, RecordToHashtable(r));
            LocalDatabase.Shared.HandleOnResponse(res);
        }

        if (Config.ShouldLogNet)
        {
            LANDERA.StopWatch.Inst.Print(key, string.Format("Parse.{0}", key));
            LANDERA.StopWatch.Inst.Clear(key);
        }

        ++DownloadedCDNCount;
    }

    /// <summary>
    /// Splits a string into pieces of at most length characters. Example: "abcdefg" with 3 gives
    /// (7+2)/3 = 3 pieces: "abc", "def" and "g", the last cut by Min(3, 1). An empty string gives
    /// an empty array.
    /// </summary>
    public string[] Chop(string value, int length)
    {
        int remains = value.Length;
        int string_number = (remains + length - 1) / length;
        string[] list = new string[string_number];

        for (int i = 0; i < string_number; i++)
        {
            list[i] = value.Substring(i * length, Mathf.Min(length, remains));
            remains -= length;
        }

        return list;
    }

    /// <summary>
    /// Messages under 5000 characters are logged whole. Messages under 500000 are logged in
    /// 5000-character pieces, so a single log entry is never longer than that. Longer messages are
    /// not logged.
    /// </summary>
    public void LogWarning(string msg)
    {
        if (msg.Length < 5000)
        {
            Debug.LogWarning(msg);
        }
        else if (msg.Length < 500000)
        {
            var list = Chop(msg, 5000);
            foreach (var each in list)
            {
                Debug.LogWarning(each);
            }
        }
    }

    /// <summary>
    /// Recursively converts a Record into plain collections: map records become Hashtables, other
    /// records become ArrayLists, doubles become floats and strings are unescaped. Hashtable.Add
    /// throws if the same field name appears twice.
    /// </summary>
    public static Hashtable RecordToHashtable(Record r)
    {
        Hashtable ht = new Hashtable();
        for (int i = 0, ic = r.Count; i < ic; ++i)
        {
            var key = r.GetName(i);
            var obj = r.GetField(i);
            if (obj is Record)
            {
                if (((Record)obj).IsMap())
                {
                    ht.Add(key, RecordToHashtable((Record)obj));
                }
                else
                {
                    ht.Add(key, RecordToList((Record)obj));
                }
            }
            else if (obj is double)
            {
                ht.Add(key, (float)(double)obj);
            }
            else if (obj is string)
            {
                ht.Add(key, EtcUtils.UnescapeBackslashes((string)obj));
            }
            else
            {
                ht.Add(key, obj);
            }
        }

        return ht;
    }

    /// <summary>
    /// List counterpart of RecordToHashtable, with the same conversions per element and the field
    /// order kept.
    /// </summary>
    public static ArrayList RecordToList(Record r)
    {
        var list = new ArrayList();
        for (int i = 0, ic = r.Count; i < ic; ++i)
        {
            object obj = r.GetField(i);
            if (obj is Record)
            {
                if (((Record)obj).IsMap())
                {
                    list.Add(RecordToHashtable((Record)obj));
                }
                else
                {
                    list.Add(RecordToList((Record)obj));
                }
            }
            else if (obj is double)
            {
                list.Add((float)(double)obj);
            }
            else if (obj is string)
            {
                list.Add(EtcUtils.UnescapeBackslashes((string)obj));
            }
            else
            {
                list.Add(obj);
            }
        }
        return list;
    }


    /// <summary>
    /// Sums fixed sizes in megabytes for the given jobs. Example: Bundle and VA give 40 + 120 =
    /// 160. Jobs not listed add 0.
    /// </summary>
    public int GetBundleSize(params EJOB[] jobs)
    {
        int size = 0; //MByte

        foreach (var job in jobs)
        {
            switch (job)
            {
                case UBundleManager.EJOB.Bundle:
                    size += 40;
                    break;
                case UBundleManager.EJOB.Portrait:
                    size += 50;  
                    break;
                case UBundleManager.EJOB.SOUL_MOVIE:
                    size += 10;
                    break;
                case UBundleManager.EJOB.VI:
                    size += 3;
                    break;
                case UBundleManager.EJOB.VB:
                    size += 5;
                    break;
                case UBundleManager.EJOB.VA:
                    size += 120;
                    break;
                case UBundleManager.EJOB.Fbx:
                    size += 24;
                    break;

                default:
                    break;
            }
        }
        return size;
    }
}
