/*
 * Holds per-dungeon progress (priority, maximum priority and points) in a static dictionary keyed
 * by dungeon ID. Parse rebuilds the whole dictionary from a server hashtable of per-dungeon
 * tables, and the static accessors read or remove entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class PlayerDungeonData
{
	private static Dictionary<string, PlayerDungeonData> _dic = new Dictionary<string, PlayerDungeonData>();

	public int Priority;

	public int MaxPriority;

	public int point;

	public static Dictionary<string, PlayerDungeonData> Dic
	{
		get
		{
			return _dic;
		}
	}

	public static PlayerDungeonData GetValue(string key)
	{
		return _dic.ContainsKey(key) ? _dic[key] : null;
	}

	/// <summary>
	/// Returns true only when the key exists, and sets data to null otherwise.
	/// </summary>
	public static bool TryGetValue(string key, out PlayerDungeonData data)
	{
		data = GetValue(key);
		return ContainsKey(key);
	}

	public static bool ContainsKey(string key)
	{
		return _dic.ContainsKey(key);
	}

	public static void RemoveKey(string key)
	{
		_dic.Remove(key);
	}

	public static void Parse(object o)
	{
		// A null argument leaves the existing entries untouched; any other call clears them first.
		if (o != null)
		{
			_dic.Clear();
			Hashtable hashtable = o as Hashtable;
			IEnumerator enumerator = hashtable.Keys.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					string dungeonKey = (string)enumerator.Current;
					PlayerDungeonData playerDungeonData = new PlayerDungeonData();
					// Each value must itself be a hashtable; otherwise dungeonTable is null and
					// reading its keys throws.
					Hashtable dungeonTable = hashtable[dungeonKey] as Hashtable;
					IEnumerator fieldEnumerator = dungeonTable.Keys.GetEnumerator();
					try
					{
						while (fieldEnumerator.MoveNext())
						{
							string fieldKey = (string)fieldEnumerator.Current;
							switch (fieldKey)
							{
							case "priority":
								// Values arrive boxed as floats and are truncated, so 3.7 becomes
								// 3; missing fields stay 0.
								playerDungeonData.Priority = (int)(float)dungeonTable[fieldKey];
								break;
							case "max_priority":
								playerDungeonData.MaxPriority = (int)(float)dungeonTable[fieldKey];
								break;
							case "point":
								playerDungeonData.point = (int)(float)dungeonTable[fieldKey];
								break;
							}
						}
					}
					finally
					{
						IDisposable disposable;
						if ((disposable = (fieldEnumerator as IDisposable)) != null)
						{
							disposable.Dispose();
						}
					}
					if (!_dic.ContainsKey(dungeonKey))
					{
						_dic.Add(dungeonKey, playerDungeonData);
					}
				}
			}
			finally
			{
				IDisposable disposable;
				if ((disposable = (enumerator as IDisposable)) != null)
				{
					disposable.Dispose();
				}
			}
		}
	}
}
