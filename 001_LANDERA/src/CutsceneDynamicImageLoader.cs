/*
 * Puts a texture loaded at runtime from ResourcePath onto this object's renderer materials. Loaded
 * textures are shared through a static cache keyed by path, each with a use count. Start does the
 * work once per instance. ClearCache unloads every cached texture and empties the cache; nothing
 * in this class lowers the counts.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Cut scene 에서 사용하는 image를 동적으로 로딩해서 쓸 목적이다.
/// </summary>
[RequireComponent(typeof(ShaderSetter))]
public class CutsceneDynamicImageLoader : MonoBehaviour {
	[HideInInspector] public string ResourcePath;
	bool _loaded = false;
	
	#region Member Classes.
	/// <summary>
	/// A struct, so any change to Count must be written back into the dictionary.
	/// </summary>
	struct CountTexturePair {
		public Texture2D Texture;
		public int Count 			{ set; get; }
	}
	#endregion
	
	static Dictionary<string, CountTexturePair> _cache = new Dictionary<string, CountTexturePair>();
	
	public static void ClearCache() {
		foreach(CountTexturePair texturePair in _cache.Values) {
			if(texturePair.Texture != null) {
				Resources.UnloadAsset(texturePair.Texture);
			}
		}
		_cache.Clear();
	}
	
	// 동적으로 컷씬의 이미지를 로딩한다.
	void Start() {
		if(string.IsNullOrEmpty(ResourcePath) == true) {
			return;
		}
		
		if(this.renderer == null) {
			return;
		}
		if(this.renderer.sharedMaterial == null) {
			if(this.renderer.sharedMaterials == null || this.renderer.sharedMaterials.Length == 0) {
				return;
			}
		}
		Texture2D texture = null;
		if(_cache.ContainsKey(ResourcePath) == false) {
			object loaded = LANDERA.Resources.Load(ResourcePath);
			if(loaded != null) {
				texture = (Texture2D)loaded;
				_cache.Add(ResourcePath, new CountTexturePair() { Count = 1, Texture = texture});
			}
			else {
				// Failed loads are not cached, so every instance with this path retries the load.
				LANDERA.Debug.LogError("Can not load. {0}", ResourcePath);
			}
		}
		else {
			CountTexturePair texturePair = _cache[ResourcePath];
			texturePair.Count++;
			// The incremented copy is stored back; without this the count would stay unchanged.
			_cache[ResourcePath] = texturePair;
			texture = _cache[ResourcePath].Texture;
		}
		
		_loaded = texture != null;
		
		if(texture != null && this.renderer.sharedMaterial != null) {
			this.renderer.sharedMaterial.mainTexture = texture;
		}
		// These are shared materials, so the texture also appears on any other renderer using the
		// same material.
		if(texture != null && this.renderer.sharedMaterials != null) {
			int total = this.renderer.sharedMaterials.Length;
			for(int i=0; i<total; i++) {
				this.renderer.sharedMaterials[i].mainTexture = texture;
			}
		}
		
		// Runs even when the texture failed to load; materials named bg_theatre get a cutout
		// shader with cutoff 0.9.
		if(ResourcePath.Contains("bg_theatre") == true && this.renderer.sharedMaterials != null) {
			int total = this.renderer.sharedMaterials.Length;
			for(int i=0; i<total; i++) {
				if(this.renderer.sharedMaterials[i].name == "bg_theatre") {
					this.renderer.sharedMaterials[i].shader = Shader.Find("Transparent/Cutout/Soft Edge Unlit");
					this.renderer.sharedMaterials[i].SetFloat("_Cutoff", 0.9f);
				}
			}
		}
	}
}
