/*
 * Keeps a static list of cutscene IDs the player has seen, without duplicates. ParseRemote
 * replaces it from a server list of strings, and ContainsOrCurrent also counts the cutscene that
 * is currently playing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerCutsceneData
{
	private static List<string> _IDs = new List<string>();

	public static bool Contains(string key)
	{
		return _IDs.Contains(key);
	}

	public static bool Contains(ECUTSCENE_ON_TRIGGER_IDS id)
	{
		return _IDs.Contains(id.ToString());
	}

	public static bool ContainsOrCurrent(string key)
	{
		if (!string.IsNullOrEmpty(Cutscene.Meta.Methods.CurrentCutSceneID) && Cutscene.Meta.Methods.CurrentCutSceneID == key)
		{
			return true;
		}
		return _IDs.Contains(key);
	}

	public static void Add(string key)
	{
		if (!Contains(key))
		{
			_IDs.Add(key);
		}
	}

	/// <summary>
	/// A null or non-list argument makes the loop throw after the list has already been cleared.
	/// </summary>
	public static void ParseRemote(object o)
	{
		_IDs.Clear();
		ArrayList arrayList = o as ArrayList;
		foreach (string item in arrayList)
		{
			if (!_IDs.Contains(item))
			{
				_IDs.Add(item);
			}
		}
	}
}
