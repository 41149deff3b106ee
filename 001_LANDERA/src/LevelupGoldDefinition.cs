/*
 * Holds the gold needed to upgrade at one level, read from a remote hashtable and looked up by
 * level. GetDefinitionKeyName and LevelToKey both format the level with int.ToString, so Get(3)
 * asks LocalDatabase for key "3" and finds the definition parsed with level 3.
 */
using UnityEngine;
using System.Collections;

public class LevelupGoldDefinition : IKeyDefinitionData 
{
	private int requireGold = 0;				// 강화에 필요한 골드 
	private int level = 0;						// 강화 단계
	/// <summary>
	/// The lookup key comes from Level; this ID plays no part in it.
	/// </summary>
	private string serverId = null;	
	
	
	public int RequireGold
	{
		get { return this.requireGold; }
		protected set { this.requireGold = value; }
	}

	public int Level
	{
		get { return this.level; }
		protected set { this.level = value; }
	}

	public string ServerId
	{
		get { return this.serverId; }
		protected set { this.serverId = value; }
	}
	
	public LevelupGoldDefinition()
	{
	}

    public string GetDefinitionKeyName()
    {
		return this.Level.ToString();
    }

    public void DisposeDefinition()
    {
		this.serverId = null;
    }

	public void UpdateOutsideLink()
	{
	}
	
	public static string LevelToKey(int level)
	{
		return level.ToString();
	}
	public static LevelupGoldDefinition Get(int level)
	{
		LevelupGoldDefinition def = LocalDatabase.Shared.GetDefinition<LevelupGoldDefinition>( LevelToKey(level) );

		return def;
	}
	
	public static LevelupGoldDefinition ParseRemote(Hashtable h)
	{
		LevelupGoldDefinition def = new LevelupGoldDefinition();
		
		foreach(string key in h.Keys) 
		{
			switch(key)
			{
			case "id": def.serverId = h[key] as string;	break;
			// The value is unboxed as a float and truncated toward zero, e.g. 2.9 becomes 2.
			case "requiregold": def.requireGold = (int)((float)h[key]); break;
			case "level": def.level = (int)((float)h[key]); break;
			}
		}
		
		return def;
	}
}
