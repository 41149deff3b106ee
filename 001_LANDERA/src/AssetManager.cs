/*
 * Keeps one shared, lazily created cache that maps string keys to Unity objects. The first object
 * registered under a key is kept and later ones are ignored. Drop and ClearAllCache remove entries
 * and unload their assets through Resources.UnloadAsset.
 */
using UnityEngine;
using System.Collections.Generic;

public class AssetManager
{
	private static AssetManager _inst;
	
	public static AssetManager Inst
	{
		get
		{
			if (_inst == null)
			{
				_inst = new AssetManager();
			}
			
			return _inst;
		}
	}
	
	private Dictionary<string, Object> _keyAssetPair = new Dictionary<string, Object>();
	
	public void Register(string key, Object obj)
	{
		// A duplicate key is ignored, so the object first registered for a key stays in the cache.
		if (_keyAssetPair.ContainsKey(key) == false)
		{
			_keyAssetPair.Add(key, obj);
		}
	}
	
	public void Drop(string key)
	{
		if (_keyAssetPair.ContainsKey(key))
		{
			var obj = _keyAssetPair[key];
			// The entry is removed before unloading, so a null object still leaves the cache.
			_keyAssetPair.Remove(key);
			
			if (obj != null)
			{
				Resources.UnloadAsset(obj);
			}
		}
	}
	
	public void ClearAllCache()
	{
		foreach (var obj in _keyAssetPair.Values)
		{
			Resources.UnloadAsset(obj);
		}
		
		_keyAssetPair.Clear();
	}
}
