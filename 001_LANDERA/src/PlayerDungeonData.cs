using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Static per-dungeon progress, keyed by the server's dungeon key.
/// </summary>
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
	/// Two lookups. data is null exactly when the result is false.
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
		// A null argument keeps the previous data. Anything else replaces all of it.
		if (o != null)
		{
			_dic.Clear();
			// Each value must be an object; a non-object value throws when its keys are read.
			Hashtable hashtable = o as Hashtable;
			IEnumerator enumerator = hashtable.Keys.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					string text = (string)enumerator.Current;
					PlayerDungeonData playerDungeonData = new PlayerDungeonData();
					Hashtable hashtable2 = hashtable[text] as Hashtable;
					IEnumerator enumerator2 = hashtable2.Keys.GetEnumerator();
					try
					{
						while (enumerator2.MoveNext())
						{
							string text2 = (string)enumerator2.Current;
							switch (text2)
							{
							case "priority":
								// Numbers are unboxed as float and truncated toward zero.
								playerDungeonData.Priority = (int)(float)hashtable2[text2];
								break;
							case "max_priority":
								playerDungeonData.MaxPriority = (int)(float)hashtable2[text2];
								break;
							case "point":
								playerDungeonData.point = (int)(float)hashtable2[text2];
								break;
							}
						}
					}
					finally
					{
						IDisposable disposable;
						if ((disposable = (enumerator2 as IDisposable)) != null)
						{
							disposable.Dispose();
						}
					}
					if (!_dic.ContainsKey(text))
					{
						_dic.Add(text, playerDungeonData);
					}
				}
			}
			finally
			{
				IDisposable disposable2;
				if ((disposable2 = (enumerator as IDisposable)) != null)
				{
					disposable2.Dispose();
				}
			}
		}
	}
}
