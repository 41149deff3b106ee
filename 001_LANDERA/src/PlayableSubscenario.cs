/*
 * Keeps a shared table, keyed by each subscenario's "id", of per-chapter stage entries parsed from
 * a server Hashtable; each entry goes into an OrderedList keyed by its float "idx". Parse empties
 * and rebuilds that table. GetValue, TryGetValue and ContainsKey read it, and GetHighestOpenStatus
 * picks one entry of a chapter. Every entry exposes its parsed priority, status, reopen count and
 * event flag read-only.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlayableSubscenario
{
	// OPEN: 정상 열림, REOPEN: 리오픈으로 열림, CLEAR: 클리어, LOCK: 잠김
	public enum StageStatus {OPEN = 0, REOPEN = 1, CLEAR = 2, LOCK = 3}
	
	/// <summary>
	/// One table shared by all callers; each non-null Parse empties it first, so lists from an
	/// earlier Parse are dropped.
	/// </summary>
	private static Dictionary< string, OrderedList< PlayableSubscenario > > _dic = new Dictionary< string, OrderedList< PlayableSubscenario > >();
	/// <summary>
	/// Hands out the live dictionary, so any change made through it is seen by every static lookup
	/// below.
	/// </summary>
	public static Dictionary< string, OrderedList< PlayableSubscenario > > Dic
	{
		get
		{
			return _dic;
		}
	}
	
	private float _priority = 0;
	public float Priority
	{
		get
		{
			return _priority;
		}
	}
	
	private int _reopenCount = 0;
	public int ReopenCount
	{
		get
		{
			return _reopenCount;
		}
	}
	
	private bool _isEvent = false;
	public bool IsEvent
	{
		get
		{
			return _isEvent;
		}
	}

	private StageStatus _status;
	public StageStatus Status
	{
		get
		{
			return _status;
		}
	}
	
	
	/// <summary>
	/// Returns null instead of throwing when the chapter key is absent.
	/// </summary>
	public static OrderedList< PlayableSubscenario > GetValue(string key)
	{
		return _dic.ContainsKey(key) ? _dic[key] : null;
	}
	
	/// <summary>
	/// Scans from the last index down and returns the first OPEN entry met, which is the OPEN entry
	/// nearest the end; with none OPEN it returns the last entry, and an unknown chapter gives
	/// null. Example: statuses [CLEAR, OPEN, OPEN, LOCK] give index 2; [CLEAR, CLEAR] give index 1.
	/// </summary>
	public static PlayableSubscenario GetHighestOpenStatus(string chapterID)
	{
		PlayableSubscenario playableSubscenario = null;
		
		if( _dic.ContainsKey(chapterID) )
		{
			OrderedList< PlayableSubscenario > playables = _dic[chapterID];
			
			for( int i = playables.Count -1; i >= 0; i-- )
			{
				if( playables[i].Status == StageStatus.OPEN )
				{
					playableSubscenario = playables[i];
					break;
				}
			}
			
			if( playableSubscenario == null )
			{
				playableSubscenario = playables[playables.Count - 1];			
			}
		}
		
		return playableSubscenario;
	}
	
	/// <summary>
	/// When this returns false, data is null, because GetValue returns null for a missing key.
	/// </summary>
	public static bool TryGetValue(string key, out OrderedList< PlayableSubscenario > data)
	{
		data = GetValue(key);
		return ContainsKey(key);
	}
	
	public static bool ContainsKey(string key)
	{
		return _dic.ContainsKey(key);
	}
	
	/// <summary>
	/// A null argument returns at once and leaves the current table as it is.
	/// </summary>
	public static void Parse(object o)
	{
		if( o == null )
			return;
		
		_dic.Clear();
		
		Hashtable hash = o as Hashtable;

		// The outer keys are only walked; the table is keyed by each value's "id", and a repeated
		// id makes Dictionary.Add throw ArgumentException.
		foreach(string k in hash.Keys)
		{
			Hashtable subscenario = hash[k] as Hashtable;
			string id = subscenario["id"] as string;
			ArrayList subClasses = subscenario["priority"] as ArrayList;
			
			OrderedList< PlayableSubscenario > playables = new OrderedList< PlayableSubscenario >();
			
			for( int i = 0; i < subClasses.Count; i++ )
			{
				Hashtable status = subClasses[i] as Hashtable;
				
				PlayableSubscenario playableSubscenario = new PlayableSubscenario();
				
				// Unlisted keys are ignored. A missing key leaves the field at its default:
				// priority 0, reopen count 0, not an event, and status OPEN, which is the enum's
				// 0.
				foreach( string key in status.Keys )
				{
					switch(key)
					{
					case "idx":
						playableSubscenario._priority = (float)status[key];
						break;
						
					case "status":
						// Enum.Parse matches member names, so "CLEAR" gives CLEAR; an unknown name
						// throws.
						playableSubscenario._status = (StageStatus)System.Enum.Parse(typeof(StageStatus), status[key] as string);
						break;
						
					case "reopen_count":
						// The count arrives as a boxed float, so it is unboxed as float and then
						// truncated, e.g. 2.0 becomes 2.
						playableSubscenario._reopenCount = (int)((float)status[key]);
						break;
						
					case "event":
						playableSubscenario._isEvent = (bool)status[key];
						break;
					}
				}
				
				// The parsed idx doubles as the key the entry is stored under.
				playables.Add(playableSubscenario._priority, playableSubscenario);
			}
			
			_dic.Add(id, playables);
		}
	}
}
