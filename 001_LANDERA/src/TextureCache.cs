/*
 * Keeps remote images on local storage as PNG files and loads them into memory on demand. The
 * download checks collect image URLs from notices and shop data and download each one missing from
 * disk. LoadFromDisk then reads a saved file into _cache, where GetTexture finds it.
 * GetImageFileName reduces keys to a file name wherever they touch a file or the dictionary. Saves
 * and loads stamp keys with UTC ticks in a PlayerPrefs JSON map, which DeleteOldData uses to
 * remove files older than 15 days.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Procurios.Public;
using UnityEngine;
using Hashtable = System.Collections.Hashtable;
using Toast;

public class TextureCache : MonoBehaviour
{
    public enum ECACHE_TYPE
    {
		Notice,
		PromotionShop,
		EventShop,
		ShopEvent,
		ShopCategorySpecial,
		CustomPackage,
    }

    private static TextureCache _inst;
    /// <summary>
    /// Created on first access on a new GameObject, which Awake keeps alive across scene loads.
    /// </summary>
    public static TextureCache Inst
    {
        get
        {
            if (_inst == null)
            {
                GameObject go = new GameObject("__TextureCache");
                _inst = go.AddComponent<TextureCache>();
            }
            return _inst;
        }
    }

    private TextureCache()
    {
    }


	/// <summary>
	/// Textures keyed by bare file name; only Co_LoadTexture adds to it and DropFromDisk removes
	/// from it.
	/// </summary>
	public Dictionary<string, Texture2D> _cache = new Dictionary<string, Texture2D>();
	/// <summary>
	/// Downloads in flight; CacheItems is called when it falls back to zero.
	/// </summary>
	private int _count;
	/// <summary>
	/// A key with a slash keeps the text after the last slash, cut at the first dot: a/b/banner.png
	/// gives banner and a/b/icon.v2.png gives icon. A key without a slash is returned unchanged,
	/// dot included.
	/// </summary>
	private string GetImageFileName(string key) {
		if (key.Contains("/")) {
			var lastIdx = key.LastIndexOf("/");
			key = key.Substring(lastIdx + 1, key.Length - lastIdx - 1);
			
			if (key.Contains(".")) {
				lastIdx = key.IndexOf(".");
				key = key.Substring(0, lastIdx);
			}
		}
		return key;
	}
    /// <summary>
    /// PlayerPrefs entry holding a JSON object that maps each key to its last-use UTC ticks as
    /// text.
    /// </summary>
    private const String kSAVE_DATA_LIST = "image_meta_data";


    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }


	/// <summary>
	/// Runs the one check matching type; LoadAllData runs all six in enum order.
	/// </summary>
	public void LoadData(ECACHE_TYPE type){
		switch(type){
		case ECACHE_TYPE.Notice:
			ExistCheck_Notice();
			break;
		case ECACHE_TYPE.PromotionShop:
			ExistCheck_PromotionShopItemImages();
			break;
		case ECACHE_TYPE.EventShop:
			ExistCheck_EventItemShopImages();
			break;
		case ECACHE_TYPE.ShopEvent:
			ExistCheck_ShopEvent();
			break;
		case ECACHE_TYPE.ShopCategorySpecial:
			ExistCheck_ShopCategorySpecial();
			break;
		case ECACHE_TYPE.CustomPackage:
			ExistCheck_CustomPackage();
			break;
		}
	}

	public void LoadAllData(){
		ExistCheck_Notice();
		ExistCheck_PromotionShopItemImages();
		ExistCheck_EventItemShopImages();
		ExistCheck_ShopEvent();
		ExistCheck_ShopCategorySpecial();
		ExistCheck_CustomPackage();
    }
    
    /// <summary>
    /// Keys are collected first and removed after the loop because the Hashtable can't change while
    /// it is enumerated. A missing entry or JSON that isn't an object changes nothing.
    /// </summary>
    public void DeleteOldData() {
        string strList = PlayerPrefs.GetString(kSAVE_DATA_LIST, null);
        if (!string.IsNullOrEmpty(strList)) {
            var dicList = JSON.JsonDecode(strList) as Hashtable;
            if (null == dicList) return;

            var deleteList = new List<string>();
            foreach (string key in dicList.Keys) {
                if (IsOldData((string)dicList[key])) {
                    // Stamped keys may be full URLs or bare names, so the name is reduced again
                    // before the file is deleted.
                    LocalDataSaveManager.Shared.FileDelete(GetImageFileName(key), true, LocalDataSaveManager.EFILE_EXTENSION.png);
                    deleteList.Add(key);
                }
            }
            foreach (var key in deleteList) {
                if (dicList.ContainsKey(key))
                    dicList.Remove(key);
            }
            PlayerPrefs.SetString(kSAVE_DATA_LIST, JSON.JsonEncode(dicList));
        }
    }
    /// <summary>
    /// Returns null until Co_LoadTexture finishes for this key; LoadFromDisk is asynchronous, so a
    /// call right after it still gets null.
    /// </summary>
    public Texture2D GetTexture(string key) {
        key = GetImageFileName(key);
        if (_cache.ContainsKey(key))
            return _cache[key];
        else
            return null;
    }
    public bool Exist(string key) {
        key = GetImageFileName(key);
        return LocalDataSaveManager.Shared.FileExists(key, true, LocalDataSaveManager.EFILE_EXTENSION.png);
    }
    public bool OnLoaded(string key) {
        key = GetImageFileName(key);
        return _cache.ContainsKey(key);
    }
	
	/// <summary>
	/// Starts a load only when the key is not in memory yet, so a second call during a running load
	/// of the same key starts another one.
	/// </summary>
	public void LoadFromDisk(string key){
		key = GetImageFileName(key);
		if(!OnLoaded(key))
			StartCoroutine(Co_LoadTexture(key));
	}
	/// <summary>
	/// Removes the texture from memory only; the PNG file stays on disk.
	/// </summary>
	public void DropFromDisk(string key){
		key = GetImageFileName(key);
		if(_cache.ContainsKey(key))
			_cache.Remove(key);
	}

    /// <summary>
    /// A stamp counts as old 15 days after it was written. Empty or unparsable text returns false,
    /// so such files are kept.
    /// </summary>
    bool IsOldData(string ticks) {
        long ticksValue;
        if (!string.IsNullOrEmpty(ticks) && long.TryParse(ticks, out ticksValue)) {
            var lastDate = new DateTime(ticksValue);
            return lastDate.AddDays(15) < DateTime.UtcNow;
        }
        return false;
    }
    /// <summary>
    /// Writes the PNG only when no file with that name exists, and stamps the key as passed, here
    /// the full URL. The downloaded texture is destroyed at once, so LoadFromDisk is needed to get
    /// it into memory. Failures are only logged in debug builds.
    /// </summary>
    IEnumerator Co_DownloadURL(string key, string url) {
        _count++;
        using (WWW www = new WWW(url)) {
            yield return www;
            if (www.isDone) {
                if (Config.IsDebug) Debug.LogWarning(string.Format("WWW.Done:{0}", key));
                Texture2D downloaded = string.IsNullOrEmpty(www.error) ? www.texture : null;
                if (null != downloaded) {
                    if (!Exist(GetImageFileName(key)))
                    {
                        LocalDataSaveManager.Shared.FileWrite(GetImageFileName(key), downloaded.EncodeToPNG(), true, LocalDataSaveManager.EFILE_EXTENSION.png);
                        SaveLastTime(key);
                    }
                    Destroy(downloaded);
                } else {
                    if (Config.IsDebug) Debug.LogError(string.Format("No texture file :{0}\n{1}", url, www.error));
                }
            } else {
                if (Config.IsDebug) Debug.LogError(string.Format("Fail texture loading :{0}", url));
            }
        }

        // The count drops after both finished and failed downloads, so the batch ends when it
        // reaches zero.
        _count--;
        if (_count == 0)
            CacheItems();
    }
    public void CacheItems() {
    }

    IEnumerator Co_LoadTexture(string key) {
        key = GetImageFileName(key);
        string path = "file://" + LocalDataSaveManager.Shared.GetPath(key, true, LocalDataSaveManager.EFILE_EXTENSION.png);
        using (WWW www = new WWW(path)) {
            yield return www;
            if (www.isDone) {
                if (string.IsNullOrEmpty(www.error)) {
                    if (Config.IsDebug) Debug.Log(string.Format("Load done. {0}", path));
                    // Overlapping loads of one key both reach this point, and the check keeps Add
                    // from throwing on the second; the first texture stays.
                    if (!_cache.ContainsKey(key))
                        _cache.Add(key, www.texture);
                    SaveLastTime(key);
                } else {
                    if (Config.IsDebug) Debug.LogError(string.Format("No texture file :{0}\n{1}", path, www.error));
                }
            } else {
                if (Config.IsDebug) Debug.LogError(string.Format("Fail texture loading :{0}", path));
            }
        }
    }


    /// <summary>
    /// Stamps each key with the current UTC ticks, adding new keys, then writes the whole map back;
    /// an empty or non-object stored value starts a fresh map.
    /// </summary>
    public void SaveLastTime(params string[] keys) {
        Hashtable dicList;
        string strList = PlayerPrefs.GetString(kSAVE_DATA_LIST, null);
        if (!string.IsNullOrEmpty(strList))
            dicList = JSON.JsonDecode(strList) as Hashtable;
        else
            dicList = new Hashtable();
        if (null == dicList) dicList = new Hashtable();

        foreach (var key in keys) {
            if (dicList.ContainsKey(key))
                dicList[key] = DateTime.UtcNow.Ticks.ToString();
            else
                dicList.Add(key, DateTime.UtcNow.Ticks.ToString());
        }

        PlayerPrefs.SetString(kSAVE_DATA_LIST, JSON.JsonEncode(dicList));
    }




    /// <summary>
    /// 파일 확인
    /// </summary>
    private void ExistCheck_Notice()
    {
        NoticeDefinition[] currentDef = LocalDatabase.Shared.GetDefinitions<NoticeDefinition>();

        // Entries whose ImageUrl is the literal dont are skipped, as are empty ones; any other URL
        // missing on disk is downloaded with the URL as both key and address.
        for (int index = 0; index < currentDef.Length; index++)
        {
            string noticeImageFile = currentDef[index].ImageUrl;
            if (noticeImageFile == "dont")
                continue;

            if (!string.IsNullOrEmpty(noticeImageFile))
            {
                if (!Exist(noticeImageFile))
                {
                    StartCoroutine(Co_DownloadURL(noticeImageFile, noticeImageFile));
                }
            }
        }
    }
    
    private void ExistCheck_PromotionShopItemImages()
    {
        var reorderdShopData = PromotionShopData.OrderedPackageCashItemList;
        for (int index = 0; index < reorderdShopData.Count; index++)
        {
            string productImageFile = reorderdShopData[index].ImageFileURL;
            if (!string.IsNullOrEmpty(productImageFile))
            {
                if (!Exist(productImageFile))
                {
                    StartCoroutine(Co_DownloadURL(productImageFile, productImageFile));
                }
            }
        }
    }

    /// <summary>
    /// Covers the ordered event shop list plus the current event's description, lobby icon and item
    /// images, each resolved from a text ID to a URL first.
    /// </summary>
    private void ExistCheck_EventItemShopImages()
    {
        string url = null;
        
        var reorderdShopData = EventItemDefinition.OrderedEventItemShopList;
        for (int index = 0; index < reorderdShopData.Count; index++)
        {
            url = reorderdShopData[index].ImgURL;

            if (!string.IsNullOrEmpty(url))
            {
                if (!Exist(url))
                {
                    StartCoroutine(Co_DownloadURL(url, url));
                }
            }            
        }


        EventItemInfo currentEvetnItemInfo = EventItemShopManager.Shared.CurrEventItemInfo;

        if (null != currentEvetnItemInfo)
        {
            url = DynamicTextLocaleDefinition.GetCurrentLocaleText(currentEvetnItemInfo.DescImgURLDynamicTextID);
            if (!string.IsNullOrEmpty(url))
            {
                if (!Exist(url))
                {
                    StartCoroutine(Co_DownloadURL(url, url));
                }
            }

            url = DynamicTextLocaleDefinition.GetCurrentLocaleText(currentEvetnItemInfo.LobbyIconURLDynamicTextID);
            if (!string.IsNullOrEmpty(url))
            {
                if (!Exist(url))
                {
                    StartCoroutine(Co_DownloadURL(url, url));
                }
            }

            url = DynamicTextLocaleDefinition.GetCurrentLocaleText(currentEvetnItemInfo.EventItemURLDynamicTextID);
            if (!string.IsNullOrEmpty(url))
            {
                if (!Exist(url))
                {
                    StartCoroutine(Co_DownloadURL(url, url));
                }
            }
        }       
        
    }

    private void ExistCheck_ShopEvent()
    {
        ShopCategoryEventDefinition[] currentDef = LocalDatabase.Shared.GetDefinitions<ShopCategoryEventDefinition>();

        for (int index = 0; index < currentDef.Length; index++)
        {
            // A null text ID is skipped before lookup; the localized text is the URL to check.
            if (null == currentDef[index].ImageURL)
                continue;

            string noticeImageFile = DynamicTextLocaleDefinition.GetCurrentLocaleText(currentDef[index].ImageURL);
            if (!string.IsNullOrEmpty(noticeImageFile))
            {
                if (!Exist(noticeImageFile))
                {
                    StartCoroutine(Co_DownloadURL(noticeImageFile, noticeImageFile));
                }
            }
        }
    }

    private void ExistCheck_ShopCategorySpecial()
    {
        // Walks every goods entry of every category; a null table skips the check.
        Dictionary<Category, List<ShopCategoryGoods>> shopCategoryGoodsDict = ShopCategoryDefinition.CategoryGoodsTable;

        if (null != shopCategoryGoodsDict)
        {
            foreach (KeyValuePair<Category, List<ShopCategoryGoods>> item in shopCategoryGoodsDict)
            {
                List<ShopCategoryGoods> shopList = item.Value;
                foreach (ShopCategoryGoods instance in shopList)
                {
                    if (null == instance.ImageURL)
                        continue;

                    string eventItemImageFile = DynamicTextLocaleDefinition.GetCurrentLocaleText(instance.ImageURL);
                    if (!string.IsNullOrEmpty(eventItemImageFile))
                    {
                        if (!Exist(eventItemImageFile))
                        {
                            StartCoroutine(Co_DownloadURL(eventItemImageFile, eventItemImageFile));
                        }
                    }
                }
            }
        }
    }

    private void ExistCheck_CustomPackage()
    {
        var cashItems = CustomPackageCashItemData.CostumePacakgeTable.Values;
		foreach (PackageCashItemData packageCashItemData in cashItems)
        {
            // Empty IDs are skipped here as well as null ones, before lookup.
            if (string.IsNullOrEmpty(packageCashItemData.ImageURL))
                continue;
            string packageCashItemImageFile = DynamicTextLocaleDefinition.GetCurrentLocaleText(packageCashItemData.ImageURL);
            if (!string.IsNullOrEmpty(packageCashItemImageFile))
            {
                if (!Exist(packageCashItemImageFile))
                {
                    StartCoroutine(Co_DownloadURL(packageCashItemImageFile, packageCashItemImageFile));
                }
            }
        }
    }
}
