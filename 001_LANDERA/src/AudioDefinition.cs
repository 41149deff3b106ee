/*
 * Describes one audio entry: clip path, type, start delay, play count, interval and volume, stored
 * under a key in LocalDatabase. ParseRemote builds base entries from table records. ParseInline
 * resolves references that appear inside other data, either by looking a key up directly or,
 * through ParseOverride, by cloning the stored entry and overwriting timing and volume on the
 * copy, so the shared entry stays unchanged. GetPoolingPrefabs loads the clip from a folder named
 * after the type and caches it in AudioContext, but only when that path is not cached yet.
 */
using System.Collections;
using System.Collections.Generic;
using Toast.Chameleon;
using UnityEngine;

public class AudioDefinition : IKeyDefinitionData
{
	private string keyName;
	private string comment;
	private AudioType type;
	private string resourcePath;
	private float activationDelaySec;
	private float playDelaySec;
	private int playCount = 1;
	private float volume = 1.0f;
	/// <summary>
	/// Set false by Clone, so false marks a per-use copy made for an override rather than a
	/// database entry.
	/// </summary>
	private bool isOriginal = true;

	public string KeyName { get { return keyName; } set { keyName = value; } }
	public string Comment { get { return comment; } protected set { comment = value; } }
	public AudioType Type { get { return type; } protected set { type = value; } }
	public string ResourcePath { get { return resourcePath; } protected set { resourcePath = value; } }
	public float ActivationDelaySec { get { return activationDelaySec; } protected set { activationDelaySec = value; } }
	public float PlayIntervalSec { get { return playDelaySec; } protected set { playDelaySec = value; } }
	public int PlayCount { get { return playCount; } protected set { playCount = value; } }
	public float Volume { get { return volume; } protected set { volume = value; } }
	// 오리지널 정의인지?
	public bool IsOriginal { get { return isOriginal; } protected set { isOriginal = value; } }

	public string GetDefinitionKeyName()
	{
		return KeyName;
	}

	public void DisposeDefinition()
	{
		keyName = null;
		comment = null;
		resourcePath = null;
	}

	public void UpdateOutsideLink()
	{
	}

	public AudioDefinition Clone()
	{
		AudioDefinition clone = new AudioDefinition();
		clone.CopyFrom(this);
		// CopyFrom does not copy IsOriginal, so without this line the copy would keep the true
		// default.
		clone.IsOriginal = false;
		return clone;
	}

	/// <summary>
	/// Copies every field except IsOriginal; strings are shared references, not new strings.
	/// </summary>
	public void CopyFrom(AudioDefinition other)
	{
		this.KeyName = other.KeyName;
		this.Type = other.Type;
		this.ResourcePath = other.ResourcePath;
		this.Comment = other.Comment;
		this.ActivationDelaySec = other.ActivationDelaySec;
		this.PlayCount = other.PlayCount;
		this.PlayIntervalSec = other.PlayIntervalSec;
		this.Volume = other.Volume;
	}

	/// <summary>
	/// Accepts a key string, an override table, or a list mixing both. Any other type, or a list in
	/// which nothing resolves, returns null rather than an empty array. Entries that do not resolve
	/// are dropped, so a list of two keys where one is unknown gives a one-element array.
	/// </summary>
	public static AudioDefinition[] ParseInline(object o)
	{
		// 문자열로 키값만 넘어옴.
		// 새로운 컨텐츠에 따라 Override도 붙을 수 있기 때문에 인터페이스로 받아줘야 함.
		if (o is string)
		{
			var ret = LocalDatabase.Shared.GetDefinition<AudioDefinition>(o as string);
			if (ret != null)
				return new AudioDefinition[] { ret };
		}
		// 전처리 키 오브젝트가 붙었을 경우.
		// {"key":"key_src", "delay":0.0, "play.count":1, "play.interval":0.0, "volume":1.0}
		// LocalDatabase에 키가 정의되어 있는 AudioDefinition 객체를 Clone하여 ActionData에서 오버라이드된 값을 엎어준다.
		else if (o is Hashtable)
		{
			var ret = ParseOverride(o as Hashtable);
			if (ret != null)
				return new AudioDefinition[] { ret };
		}
		// 배열에 여러가지 종류의 나열은 있어 보이지 않지만, 다양하게 들어올 수 있으니까.
		else if (o is ArrayList)
		{
			List<AudioDefinition> ret = new List<AudioDefinition>();
			foreach (var item in o as ArrayList)
			{
				if (item is string)
				{
					var def = LocalDatabase.Shared.GetDefinition<AudioDefinition>(item as string);
					if (def != null)
					{
						ret.Add(def);
					}
				}
				else if (item is Hashtable)
				{
					var def = ParseOverride(item as Hashtable);
					if (def != null)
					{
						ret.Add(def);
					}
				}
			}

			if (ret.Count > 0)
				return ret.ToArray();
		}
		return null;
	}

	/// <summary>
	/// 데이터 오버라이드 파싱.
	/// </summary>
	public static AudioDefinition ParseOverride(Hashtable h)
	{
		// Without a key there is no base entry to clone, so the whole override is rejected.
		if (!h.Contains("key"))
			return null;

		string keyname = h["key"] as string;
		var def = LocalDatabase.Shared.GetDefinition<AudioDefinition>(keyname);
		if (def == null)
			return null;

		// The stored entry is cloned before any writes so overrides never change the shared
		// definition. The "key" entry itself falls through the switch below unused.
		var newDef = def.Clone();

		foreach (string key in h.Keys)
		{
			switch (key)
			{
				case "delay":
					newDef.ActivationDelaySec = (float)h[key];
					break;
				case "play.count":
					// play.count arrives as a float and is truncated, so 2.0 becomes 2.
					newDef.PlayCount = (int)(float)h[key];
					break;
				case "play.interval":
					newDef.PlayIntervalSec = (float)h[key];
					break;
				case "volume":
					newDef.Volume = (float)h[key];
					break;
			}
		}

		return newDef;

	}

	public static string GetKeynameFromRecord(Record r)
	{
		return r.GetString("id");
	}

	// key의 경우에는 JSON으로부터 파싱한 후에 바로 쓰지 않고 LocalDatabase를 통해서 Definition을 찾아와서 다시 할당해주어야 한다.
	public static AudioDefinition ParseRemote(Hashtable h)
	{
		AudioDefinition def = new AudioDefinition();

		foreach (string key in h.Keys)
		{
			switch (key)
			{
				case "id":
					def.KeyName = h[key] as string;
					break;
				case "comment":
					def.Comment = h[key] as string;
					break;
				case "type":
					// Enum.Parse throws on a name that AudioType does not define. FX is folded
					// into SFX so both names load as one type.
					def.Type = (AudioType)System.Enum.Parse(typeof(AudioType), h[key] as string);
					if (def.Type == AudioType.FX)
						def.Type = AudioType.SFX;
					break;
				case "sourcefile":
					def.ResourcePath = h[key] as string;
					break;
				case "delay":
					def.ActivationDelaySec = (float)h[key];
					break;
				// 테이블에서 loop -> Play Amount로 자동 변환.
				case "loop":
					// The table's loop column becomes PlayCount directly, truncated from float.
					def.PlayCount = (int)(float)h[key];
					break;
				case "loudness":
					def.Volume = (float)h[key];
					break;
			}
		}

		return def;
	}

	public void GetPoolingPrefabs()
	{
		// If the path is already cached, nothing is loaded, so repeated calls cost only a lookup.
		if (!AudioContext.ContainsKey(ResourcePath))
		{
			// The type name acts as the folder, so type SFX with file hit loads SFX/hit.
			object o = LANDERA.Resources.Load(string.Format("{0}/{1}", Type, ResourcePath));
			if (o != null)
			{
				AudioClip clip = (AudioClip)o;
				AudioContext.PoolingToCache(ResourcePath, clip);
			}
			else
			{
				// A missing clip is only logged, and only in debug builds. Nothing is cached, so
				// the next call tries to load it again.
				if (Config.IsDebug)
				{
					Debug.LogError(string.Format("Null:{0}", ResourcePath));
				}
			}
		}
	}
}
