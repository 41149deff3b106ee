/*
 * Describes one timed spawn: Parse builds it from a Hashtable with an id, x offset, delay, level,
 * optional reward and flags. Repeated AdvanceTime calls then accumulate time and raise OnEvent
 * once it reaches the delay. The subscribers are cleared right after that call, so the event fires
 * at most once per instance.
 */
using UnityEngine;
using System.Collections;

public class BattleSpawnDefinition
{
	public string normalPassiveKey;
	public string statID = null;	// 최초, 또는 리소스 교체시에만 필요. nullable.
	public bool isMoveLock = false;

	#region nested delegate
	
	public delegate void BattleSpawnDefinitionDelegate(BattleSpawnDefinition e);
	
	#endregion

	#region event
	
	public event BattleSpawnDefinitionDelegate OnEvent;
	
	#endregion

	#region constants & variables
	
	/// <summary>
	/// Seconds accumulated by AdvanceTime, compared with spawnDelaySec to decide when to fire.
	/// </summary>
	protected float elapsedSec;
	
	private float spawnDelaySec;
	private string spawnID;
	private float offsetX;
	
	// post setup
	private BattleUnitReward reward;
	private int level;
	
	#endregion

	#region properties
	
	public float SpawnDelaySec { get { return this.spawnDelaySec; } set { this.spawnDelaySec = value; } }
	public string SpawnID { get { return this.spawnID; } set { this.spawnID = value; } }
	public float OffsetX { get { return this.offsetX; } set { this.offsetX = value; } }
	
	public BattleUnitReward Reward	{ get { return reward; } protected set { this.reward = value; } }
	public int  Level	{ get { return level; } set { this.level = value; } }
	#endregion

	public override string ToString()
	{
		return string.Format("[BattleSpawnDefinition] {0} offset:{1} delay:{2} elapsed:{3}",
			this.SpawnID, this.OffsetX, this.SpawnDelaySec, this.elapsedSec);
	}
	
	/// <summary>
	/// Uses a strict comparison while AdvanceTime fires on &gt;=. When the elapsed time lands
	/// exactly on the delay, the event has fired but this is still false; the next call adds time
	/// again and finds no subscribers.
	/// </summary>
	public bool IsFinished
	{
		get
		{
			return elapsedSec > this.spawnDelaySec;
		}		
	}
	
	/// <summary>
	/// Example: a delay of 1.0 with steps of 0.4 reaches 0.4, 0.8 and then 1.2, firing on the third
	/// call; a delay of 0 fires on the first call.
	/// </summary>
	public virtual void AdvanceTime(float dt_sec)
	{
		if (this.IsFinished)
			return ;
		
		this.elapsedSec += dt_sec;
		
		if (this.elapsedSec >= this.SpawnDelaySec)
		{
			if (OnEvent != null)
				OnEvent(this);
			
			this.OnEvent = null;
		}
	}


	public static BattleSpawnDefinition Parse(Hashtable h)
	{
		var spawn_def = new BattleSpawnDefinition();

		foreach (string k in h.Keys)
		{
			switch (k)
			{
				case "id": spawn_def.SpawnID = h[k] as string; break;
				case "offset": spawn_def.OffsetX = (float)h[k]; break;
				case "delay": spawn_def.SpawnDelaySec = (float)h[k]; break;
				// An explicit null sets level 1, but an absent key leaves it at 0.
				case "level":
					if( h[k] == null )
						spawn_def.Level = 1;
					else 
						spawn_def.Level = (int)(float)h[k];
					break;
				case "reward": spawn_def.Reward = BattleUnitReward.Parse(h[k] as Hashtable); break;

				case "move.lock":
					if( h[k] != null )
						spawn_def.isMoveLock = ( (bool) h[k] ) ;
					break;

				case "normal_passive":
					if( h[k] != null )
						spawn_def.normalPassiveKey = ( (string) h[k] ) ;
					break;

				case "stat_id":
					if( h[k] != null ) 
						spawn_def.statID = ( (string) h[k] ) ;
					break;

			}
		}

		return spawn_def;
	}
}
