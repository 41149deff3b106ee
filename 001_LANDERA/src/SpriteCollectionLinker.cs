/*
 * Links downloaded textures into serialized tk2d sprite collection data, with one slot for each
 * entry of SpriteData.kCOLLECTION_ID_SET. Inst instantiates the "Common/_Sprite Collection Linker"
 * prefab from Unity Resources on first use and keeps it across scene loads. Link loads
 * "SPCollection/key" as a Texture and assigns it to every material and texture slot of that
 * collection. Drop clears those slots and unloads the cached texture.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class SpriteCollectionLinker : MonoBehaviour
{
	private static SpriteCollectionLinker _inst;
	
	/// <summary>
	/// The slot for a key is found with IndexOf on the id list, so the inspector order must follow
	/// the list order.
	/// </summary>
	[SerializeField] private tk2dSpriteCollectionData[] _spDatas = new tk2dSpriteCollectionData[SpriteData.kCOLLECTION_ID_SET.Count];
	
	private Dictionary<string,Texture> _cache = new Dictionary<string,Texture>();

	public static SpriteCollectionLinker Inst
	{
		get
		{
			if(_inst == null)
			{
				GameObject obj = Instantiate(Resources.Load("Common/_Sprite Collection Linker")) as GameObject;
				_inst = obj.GetComponent<SpriteCollectionLinker>();
				
				DontDestroyOnLoad(obj);
			}
			return _inst;
		}
	}

	public void Link(string key)
	{
		if(SpriteData.kCOLLECTION_ID_SET.Contains(key))
		{
			// With a single slash, LANDERA.Resources loads file "key" from "SPCollection/key"
			// under the temporary cache.
			object obj = LANDERA.Resources.Load(string.Format("{0}/{1}", UBundleManager.EBUNDLE_TYPE.SPCollection, key));

			if (obj != null)
			{
				int spDataIndex = SpriteData.kCOLLECTION_ID_SET.IndexOf(key);
				
                // The explicit cast throws if the loaded object is not a Texture.
                Texture tex = (Texture) obj;

                // Relinking replaces the cached texture, so each key holds one texture.
                if(!_cache.ContainsKey(key))
				{
					_cache.Add(key, tex);
				}
				else
				{
					_cache[key] = tex;
				}
				
				int matLength = this._spDatas[spDataIndex].materials.Length;
				for(int i = 0; i < matLength; ++i)
				{
					if(this._spDatas[spDataIndex].materials[i] != null)
					{
						this._spDatas[spDataIndex].materials[i].mainTexture = tex;
					}
				}

				int texLength = this._spDatas[spDataIndex].textures.Length;
				for(int i = 0 ; i < texLength; ++i)
				{
					this._spDatas[spDataIndex].textures[i] = tex;
				}
			}
        }
	}

	public void Drop(string key)
	{
		if(SpriteData.kCOLLECTION_ID_SET.Contains(key))
		{
			int spDataIndex = SpriteData.kCOLLECTION_ID_SET.IndexOf(key);

			int matLength = this._spDatas[spDataIndex].materials.Length;
			for(int i = 0; i < matLength; ++i)
			{
				if(this._spDatas[spDataIndex].materials[i] != null)
				{
					this._spDatas[spDataIndex].materials[i].mainTexture = null;
				}
			}
			
			int texLength = this._spDatas[spDataIndex].textures.Length;
			for(int i = 0 ; i < texLength; ++i)
			{
				this._spDatas[spDataIndex].textures[i] = null;
			}
			
			Texture tex = null;
			if(_cache.ContainsKey(key))
			{
				tex = _cache[key];
				_cache.Remove(key);
			}
			
			// The texture is unloaded only after every slot has dropped its reference.
			if(tex != null)
			{
				Resources.UnloadAsset(tex);
			}
        }
	}	
}
