/*
 * Keeps tk2d sprite collection data in memory while ReferenceCounter reports the key as allocated.
 * It is a lazily created singleton that only handles keys in SpriteData.kCOLLECTION_ID_SET. Init
 * hooks Allocate and Deallocate to ReferenceCounter's allocate and release events, so nothing is
 * cached until Init runs. Allocate loads and caches a collection, Get returns it or null, and
 * Deallocate removes the entry and unloads its textures.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteCollectionCacheManager
{
	private const string _kTAG = "[Sprite Collection Manager]";

	private static SpriteCollectionCacheManager _inst;
	private Dictionary<string, tk2dSpriteCollectionData> _cache = new Dictionary<string, tk2dSpriteCollectionData>();

	private SpriteCollectionCacheManager()
	{
	}

    public static SpriteCollectionCacheManager Inst
	{
		get
		{
			if(_inst == null)
			{
				_inst = new SpriteCollectionCacheManager();
			}
			
			return _inst;
		}
	}

	public void Init()
	{
		// Removing before adding keeps repeated Init calls from subscribing twice; delegates with
		// the same target and method compare equal.
		ReferenceCounter.OnAllocateEvent -= new StringDelegate(Allocate);
		ReferenceCounter.OnAllocateEvent += new StringDelegate(Allocate);
		
		ReferenceCounter.OnReleaseEvent -= new StringDelegate(Deallocate);
		ReferenceCounter.OnReleaseEvent += new StringDelegate(Deallocate);
	}
	
	public tk2dSpriteCollectionData Get(string key)
	{	
		if(_cache.ContainsKey(key))
		{
			return _cache[key];
		}
		
		return null;
	}

	private void Allocate(string key)
	{	
		if(!SpriteData.kCOLLECTION_ID_SET.Contains(key))
		{
			return;
		}
		
		// There is no per-key count, so repeated allocations load once and a single release drops
		// the entry.
		if(!_cache.ContainsKey(key))
		{
            // For key "AllFaceCollection" this asks for
            // "SPCollection/AllFaceCollection/AllFaceCollection". LANDERA.Resources turns that
            // into "SPCollection/AllFaceCollection_AllFaceCollection" under the temporary cache,
            // with file name "AllFaceCollection".
            UnityEngine.Object res = LANDERA.Resources.Load(string.Format("SPCollection/{0}/{1}", key, key));

			if(res != null)
			{
				GameObject obj = res as GameObject;	
				if(obj != null)
				{
					tk2dSpriteCollectionData spCollectionData = obj.GetComponent<tk2dSpriteCollectionData>();
					if(spCollectionData != null)
					{
						_cache.Add(key, spCollectionData);
					}
					else
					{
						LANDERA.Debug.LogError("{0}{1} not contains components 'SpriteCollectionData'", _kTAG, key);
					}
				}
				else
				{
					LANDERA.Debug.LogError("{0}{1} is not GameObject", _kTAG, key);
				}
			}
			else
			{
				LANDERA.Debug.LogError("{0}{1} is not found", _kTAG, key);
			}
		}
	}
	
	private void Deallocate(string key)
	{
		if(!SpriteData.kCOLLECTION_ID_SET.Contains(key))
		{
			return;
		}
		
		if(_cache.ContainsKey(key))
		{
			tk2dSpriteCollectionData col = _cache[key];
			_cache.Remove(key);
			
			// Unloads each material's main texture and then the texture array, clearing the
			// references so the collection no longer points at them.
			if(col.materials != null)
			{
				int length = col.materials.Length;
				for (int i = 0; i < length; ++i)
				{
					if(col.materials[i] != null)
					{
						if(col.materials[i].HasProperty("_MainTex") && col.materials[i].mainTexture != null)
						{
							Resources.UnloadAsset(col.materials[i].mainTexture);
							col.materials[i].mainTexture = null;
						}
					}
				}
			}
						
			if(col.textures != null)
			{
				int length = col.textures.Length;
				for (int i = 0; i < length; ++i)
				{
					if(col.textures[i] != null)
					{
						Resources.UnloadAsset(col.textures[i]);
						col.textures[i] = null;
					}
				}
			}
		}
	}
}
