/*
 * Unpacks registered asset bundles into per-type cache directories, one small step per call so the
 * caller can spread the work over frames. Init resets counters, loads the bundle map and sets
 * Ready. Each Iterate call then moves a state machine forward. Ready counts the pending bundles
 * and picks the first one. Initial loads its bytes and starts an in-memory bundle load. Processing
 * waits for the load and collects entry names from the bundle map. Writing saves one entry per
 * call, then moves to the next job. Pending names persist in PlayerPrefs as JSON, so an
 * interrupted run can resume.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using Procurios.Public;
using LANDERA;
using Debug = UnityEngine.Debug;

public class BundleWriter
{
	/// <summary>
	/// Ready waits for the first Iterate. Initial means a bundle is chosen but not loaded.
	/// Processing waits for the asynchronous load. Writing saves entries. Done and Pause make
	/// Iterate do nothing. Failed makes Iterate return false.
	/// </summary>
	public enum ESTATE
    {
        Ready,
        Initial,
        Writing,
        Done,
        Failed,
		Processing,
		Pause,
    }
	
	public const string kBUNDLE_MAP = "BundleMap";

	public const string kASSET_EXTENTION = ".txt";
	
	/// <summary>
	/// Every bundle entry in the bundle map carries this key next to its asset names, and it is
	/// skipped when those names are collected.
	/// </summary>
	public const string kBUNDLE_SIZE_KEY = "bundle.size";

	/// <summary>
	/// PlayerPrefs key for a JSON object that maps each bundle type name to the list of bundle
	/// names still to be unpacked.
	/// </summary>
	public const string kREGISTER_KEY = "bundle.register";
	
	private const string _kTAG = "[BUNDLE WRITER] ";
    
	/// <summary>
	/// Both phrases are matched against the lowercased exception message to tell a full disk from
	/// other write failures.
	/// </summary>
	private const string _kDISK_FULL_EXCEPTION_MESSAGE = "not enough";
	private const string _kDISK_FULL_EXCEPTION_MESSAGE2 = "disk full";

	private static BundleWriter _inst;
	
	public static BundleWriter Inst
	{
		get
		{
			if (_inst == null)
			{
				_inst = new BundleWriter();
			}
			
			return _inst;
		}
	}
	
	/// <summary>
	/// Called at most once per run: the State setter on Done, or the next Init, invokes it and then
	/// clears it.
	/// </summary>
	public VoidDelegate OnComplete;
	
	private BundleWriter()
	{
	}
	
	private ESTATE _state;
	
	public ESTATE State
	{
		get
		{
			return _state;
		}
		// Entering Done fires and clears OnComplete and drops both maps, so another run needs Init
		// to reload the bundle map.
		set
		{
			_state = value;
			
			switch (_state)
			{
			case ESTATE.Done:
				if (this.OnComplete != null)
				{
					this.OnComplete();
					this.OnComplete = null;
				}
				
				if (this._bundleMap != null)
				{
					this._bundleMap.Clear();
					this._bundleMap = null;
				}
				
				if (this._registerHash != null)
				{
					this._registerHash.Clear();
					this._registerHash = null;
				}
				
				if (this._currentValues != null)
				{
					this._currentValues.Clear();
				}
				
				break;
			}
		}
	}
	
	private List<string> _currentValues = new List<string>();
	
	private UBundleManager.EBUNDLE_TYPE? _bundleType;
	
	public UBundleManager.EBUNDLE_TYPE? BundleType
	{
		get
		{
			return _bundleType;
		}
	}
	
	private string _currentBundleName;
	
	public string CurrentBundleName
	{
		get
		{
			return _currentBundleName;
		}
	}
	
	/// <summary>
	/// Decoded bundle map: type name → bundle name → table whose keys are the asset names in that
	/// bundle, plus kBUNDLE_SIZE_KEY.
	/// </summary>
	private Hashtable _bundleMap;
	
	private Hashtable _registerHash;
	
	/// <summary>
	/// Loads lazily from PlayerPrefs on first use. It starts empty when nothing is stored, so a
	/// cleared field is rebuilt from the saved JSON on next access.
	/// </summary>
	private Hashtable RegisterHash
	{
		get
		{
			if (this._registerHash == null)
			{
				var json = PlayerPrefs.GetString(kREGISTER_KEY, string.Empty);
				if (string.IsNullOrEmpty(json))
				{
					this._registerHash = new Hashtable();
				}
				else
				{
					this._registerHash = JSON.JsonDecode(json) as Hashtable;
				}
			}
			
			return this._registerHash;
		}
		set
		{
			this._registerHash = value;
		}
	}

	private AssetBundleCreateRequest _currentRequest;

	/// <summary>
	/// Position in _currentValues of the next asset to write during Writing.
	/// </summary>
	private int _valueIndex;
	
	/// <summary>
	/// Must run before Iterate. It resets the counters and forgets the previous bundle type. A
	/// pending OnComplete fires here, before it is cleared.
	/// </summary>
	public void Init()
	{
		this._totalCount = 0;
		
		this._unzippedCount = 0;
		
		this._bundleType = null;
		
		if (this.OnComplete != null)
		{
			this.OnComplete();
			this.OnComplete = null;
		}
		
		if (this._bundleMap != null)
		{
			this._bundleMap.Clear();
			this._bundleMap = null;
		}
		
		if (this._registerHash != null)
		{
			this._registerHash.Clear();
			this._registerHash = null;
		}
		
		if (this._currentValues != null)
		{
			this._currentValues.Clear();
		}
		
		this.LoadBundleMap();
		
		this.State = ESTATE.Ready;
	}

	/// <summary>
	/// Derives a bundle name from a path and queues it under the first type whose name it contains.
	/// Example: "dir/Name.txt" gives dot 3 and ext_dot 8, so Substring(4, 4) is "Name".
	/// </summary>
	public void Regist(string path)
	{
		var dot = path.LastIndexOf('/');
		if (dot < 0)
		{
			dot = 0;
		}
		
		var ext_dot = path.IndexOf(kASSET_EXTENTION);
		if (ext_dot < 0)
		{
			ext_dot = path.Length;
		}
		

		var file = path.Substring(dot + 1, ext_dot - dot - 1);

		var dirName = string.Empty;
		// Types are tried in enum order up to MAX, and the first name found inside the file name
		// decides the group.
		for (int i = 0, count = (int)UBundleManager.EBUNDLE_TYPE.MAX; i < count; i++)
		{
			var type = (UBundleManager.EBUNDLE_TYPE)i;

			if (file.Contains(type.ToString()) == true)
			{
				dirName = type.ToString();
				break;
			}
		}
		
		//for debug
		if (string.IsNullOrEmpty(dirName))
		{
			// A name that matches no type is logged and not registered.
			Debug.LogError(string.Format("{0}Not contained asset type:{1}",_kTAG, path));
			return;
		}
		
		if (this.RegisterHash.ContainsKey(dirName) == false)
		{
			this.RegisterHash.Add(dirName, new ArrayList());
		}
		
		var list = this.RegisterHash[dirName] as ArrayList;
		if (list.Contains(file) == false)
		{
			if (Config.ShouldLogNet == true)
			{
				Debug.LogWarning(string.Format("{0}Regist\n{1}\n{2}\n{3}",_kTAG, dirName, file, path));
			}
			list.Add(file);
			
			// The whole table is re-saved after each new name, so registrations survive a restart.
			PlayerPrefs.SetString(kREGISTER_KEY, JSON.JsonEncode(this.RegisterHash, false));
		}
		else if (Config.ShouldLogNet == true)
		{
			Debug.LogWarning(string.Format("{0}Regist\nAlready Contains {1}",_kTAG, file));
		}
	}
	
	private int _totalCount;
	
	public int TotalCount
	{
		get
		{
			return this._totalCount;
		}
	}
	
	private int _unzippedCount;
	
	public int UnzippedCount
	{
		get
		{
			return this._unzippedCount;
		}
	}

	/// <summary>
	/// Adds the number of queued names for every type to _totalCount. Init resets it, so the total
	/// covers one run.
	/// </summary>
	private void Listing()
	{
		var count = (int)UBundleManager.EBUNDLE_TYPE.MAX;
		for (int i = 0; i < count; i++)
		{
			var type = (UBundleManager.EBUNDLE_TYPE)i;
			var key = type.ToString();
			
			if (this.RegisterHash.ContainsKey(key))
			{
				var list = this.RegisterHash[key] as ArrayList;
				this._totalCount += list.Count;
			}
		}
	}

	/// <summary>
	/// Advances by at most one step per call. It returns false only when the run enters Failed, and
	/// true otherwise, including while paused or done.
	/// </summary>
	public bool Iterate()
	{
		switch (this.State)
		{
		case ESTATE.Ready:
			StopWatch.Inst.Start(_kTAG);
			
			this.Listing();
			
			this.NextJob();
			break;
		case ESTATE.Initial:
			// Failing here means NextJob chose nothing usable, or Init did not load a bundle map.
			if (this.BundleType.HasValue == false || this._bundleMap == null || string.IsNullOrEmpty(this.CurrentBundleName) == true)
            {
                this.State = ESTATE.Failed;
                return false;
            }

			var task = (UBundleManager.EBUNDLE_TYPE)this.BundleType;

			StopWatch.Inst.Start(task.ToString());

			var key = task.ToString();

			// The bundle must appear in the map under its type. If the type or the bundle is
			// missing, the run fails.
			if (this._bundleMap.ContainsKey(key))
			{
				var subMap = this._bundleMap[key] as Hashtable;
				if (subMap.ContainsKey(this.CurrentBundleName))
				{
					var asset = LANDERA.Resources.Load<TextAsset>(string.Format("{0}/{1}", UBundleManager.Inst.GetMappingJob(task), this.CurrentBundleName));
					if (asset == null)
					{
						var msg = string.Format("Can not load bundle at path({0}/{1})", UBundleManager.Inst.GetMappingJob(task), this.CurrentBundleName);
						lcLogNCrash.sendInfo(msg);
						
						this.State = ESTATE.Failed;

						return false;
					}
					
					// The load is asynchronous. The source TextAsset is unloaded right away
					// because the bundle is now created from its bytes.
					this._currentRequest = AssetBundle.CreateFromMemory(asset.bytes);
					UnityEngine.Resources.UnloadAsset(asset);
					UnityEngine.Resources.UnloadUnusedAssets();

					this.State = ESTATE.Processing;
				}
				else
				{
					this.State = ESTATE.Failed;

					return false;
				}
			}
			else
			{
				this.State = ESTATE.Failed;

				return false;
			}
			break;
		case ESTATE.Processing:
			// Nothing happens until the request finishes, so Iterate keeps returning true while it
			// waits.
			if (this._currentRequest.isDone)
			{
				if (this._currentRequest.assetBundle == null)
				{
					var msg = string.Format("Can not load bundle at ({0})", this.CurrentBundleName);
					lcLogNCrash.sendInfo(msg);

					this.State = ESTATE.Failed;

					return false;
				}
				
				var t = (UBundleManager.EBUNDLE_TYPE)this.BundleType;
				var k = t.ToString();

				Hashtable hash = this._bundleMap[k] as Hashtable;
                Hashtable subHash = hash[this.CurrentBundleName] as Hashtable;

				this._currentValues.Clear();
                this._valueIndex = 0;

                // Only real asset names are kept, so the size entry is never written as a file.
                foreach (string value in subHash.Keys)
                {
                    if (value == kBUNDLE_SIZE_KEY)
                        continue;
					
                    this._currentValues.Add(value);
                }

                if (Config.ShouldLogNet == true)
                {
                    Debug.LogWarning(string.Format("{0}{1}\n{2}-{3}, {4}/{5}", _kTAG, this.State, k, this.CurrentBundleName, this._currentValues.Count, subHash.Keys.Count));
                }

				this.State = ESTATE.Writing;
			}
			break;
		case ESTATE.Writing:
			if (this._currentValues == null)
			{
				this.State = ESTATE.Failed;

				return false;
			}
			
			// One asset is written per call. When the index passes the end of the list, the bundle
			// is finished.
			if (this._currentValues.Count > this._valueIndex)
			{
				var name = this._currentValues[this._valueIndex++];
				
				var asset = this._currentRequest.assetBundle.Load(name) as TextAsset;

				var dir = PathHelper.GetCacheDirectory(this.BundleType.Value);
				// The type's cache directory is created before each write.
				Directory.CreateDirectory(dir);

				var path = System.IO.Path.Combine(dir, name);
				
				if (Config.ShouldLogNet == true)
				{
					Debug.LogWarning(string.Format("{0}{1}\nName:{3}\nCachePath:{4}\nDir:{2}", _kTAG, this.State, dir, name, path));
				}
				try
				{
					File.WriteAllBytes(path, asset.bytes);
				}
				catch (System.Exception e)
				{

					if (Config.ShouldLogNet == true)
					{
						Debug.LogError(e.ToString());
					}

					// Messages containing "not enough" or "disk full" show a storage popup. Other
					// failures show an error popup whose confirm handler is ShutDown.
					if (e.Message.ToLower().Contains(_kDISK_FULL_EXCEPTION_MESSAGE) == true ||
					    e.Message.ToLower().Contains(_kDISK_FULL_EXCEPTION_MESSAGE2) == true)
					{
						var popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage).GetComponent<SimpleMessageBoxPopup>();
						popup.TitleStr = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_VOLUME_LACK_TITLE");
						popup.MessageStr = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_VOLUME_LACK_TITLE");
						popup.OkStr = DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK");
						popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
						popup.OnClose += delegate(Popup p, PopupResult result)
						{
							p.Exit();
							switch (result)
							{
								case PopupResult.OK:
									// The index was already advanced, so stepping back and
									// returning to Writing retries the same asset after the user
									// confirms.
									this._valueIndex--;
									this.State = ESTATE.Writing;
									break;
								default:
									break;
							}
						};

					}
					else
					{
						ServerError.CreateErrorPopup
						(
							"ERROR",
							"UNZIP FAILED",
							DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
							DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
							SimpleMessageBoxPopup.Style.ERROR,
							ServerError.ErrorHandler.ShutDown,
							ServerError.ErrorHandler.None
						);
					}
					// Pause stops all progress, because Iterate ignores this state. Only the
					// disk-full popup's OK can restart writing.
					this.State = ESTATE.Pause;
				}

				UnityEngine.Resources.UnloadAsset(asset);
				UnityEngine.Resources.UnloadUnusedAssets();
			}
			else
			{
                // Unload(true) also frees the objects loaded from the bundle, and the request is
                // dropped before the next job.
                if (this._currentRequest.assetBundle != null)
                {
                    this._currentRequest.assetBundle.Unload(true);
                    UnityEngine.Resources.UnloadAsset(this._currentRequest.assetBundle);
                    this._currentRequest = null;

                    UnityEngine.Resources.UnloadUnusedAssets();
                }
                
                StopWatch.Inst.Print(this.BundleType.ToString(), this.BundleType.ToString());
                

                
                StopWatch.Inst.Clear(this.BundleType.ToString());

                this.NextJob();
			}
			break;
		case ESTATE.Done:
			break;
		case ESTATE.Pause:
			break;
		}
		
		return true;
	}
	
	/// <summary>
	/// Finishes the previous job and selects the next one. Selection pops the first name of one
	/// type and sets Initial. When nothing is queued, it sets Done.
	/// </summary>
	private void NextJob()
	{
		// BundleType is null only before the first job, so the count and save happen once per
		// finished bundle. The popped name stays in the saved JSON until this save, so a bundle
		// interrupted mid-write is retried next run.
		if (this.BundleType != null)
		{
			this._unzippedCount++;
			
			PlayerPrefs.SetString(kREGISTER_KEY, JSON.JsonEncode(this.RegisterHash, false));
		}
		
		if (this.RegisterHash == null || this.RegisterHash.Count == 0)
		{
			this.State = ESTATE.Done;
	        StopWatch.Inst.Print(_kTAG, _kTAG);
            StopWatch.Inst.Clear(_kTAG);
			return;
		}
		
		// Only the first key the Hashtable enumerates is used. Hashtable gives no fixed order, so
		// the type order is not predictable.
		foreach (string key in this.RegisterHash.Keys)
		{
			this._bundleType = (UBundleManager.EBUNDLE_TYPE)System.Enum.Parse(typeof(UBundleManager.EBUNDLE_TYPE), key);

			break;
		}

        var taskName = this.BundleType.ToString();

		var list = this.RegisterHash[taskName] as ArrayList;
		if (list.Count > 0)
		{
			this._currentBundleName = list[0] as string;
			list.RemoveAt(0);
			
			// A type whose list becomes empty is removed, and the queue shrinks until the Done
			// check above ends the run.
			if (list.Count == 0)
			{
				this.RegisterHash.Remove(taskName);
			}

            if (Config.ShouldLogNet == true)
            {
                Debug.LogWarning(_kTAG + this.BundleType + ":" + this.CurrentBundleName);
            }
			
			this.State = ESTATE.Initial;
		}
		else
		{
			// An empty list is dropped and selection runs again.
			this.RegisterHash.Remove(taskName);
			this.NextJob();
		}
	}
	
	/// <summary>
	/// Reads the bundle map from its TextAsset. If the asset is missing, _bundleMap stays null and
	/// the first Initial step fails.
	/// </summary>
	private void LoadBundleMap()
	{
		var mapAsset = LANDERA.Resources.Load<TextAsset>(string.Format("{0}/{1}", UBundleManager.EJOB.BundleMap, kBUNDLE_MAP));
		if (mapAsset != null)
		{
			if (Config.ShouldLogNet == true)
			{
				// With net logging on, the raw map is also written to the temporary cache path and
				// sent to the network log.
				File.WriteAllText(UDownload.TemporaryCachePath + "/bundlemap.txt", mapAsset.text);
				NetCommunicator.Shared.Log(mapAsset.text);
			}
			
			this._bundleMap = JSON.JsonDecode(mapAsset.text) as Hashtable;
			
			UnityEngine.Resources.UnloadAsset(mapAsset);
		}
	}
}
