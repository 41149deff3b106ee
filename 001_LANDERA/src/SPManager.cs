/*
 * Tracks a battle unit's SP gauge. Each passive trigger from the unit's action manager calls
 * PassiveGetSP, which adds kGenSP times the trigger level; the Sp setter spends 100 SP to fire a
 * passive, then refreshes the gauge bar and the OnSpChanged listeners. For units owned by the bot
 * block manager, the first registered passive is queued instead of spawning a block, and
 * AdvanceTime plays queued passives no faster than one per second while it fades the name panel.
 * InitPassive needs the unit cached by Awake. Death or Dispose unhooks the handler, hides the
 * gauge and clears the passives. The static Pooling method pre-builds VFX pools for the scene's
 * party passives.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class SPManager : MonoBehaviour
{
	public const float kGenSP = 20f;
	public const string kPOOL_KEY = "pool.passive.skill";
	
    BattleUnit unit;
	public event VoidDelegate OnSpChanged = null;
	public BattleUnit Unit { get { return unit; } }
	float sp = 0f;
	public float Sp{
		get { return sp; }
		// Writes are ignored while the unit is dead, for bot-owned units during a playing
		// multiplayer raid, and for the player's foe side in RPvP or TW. In those cases the stored
		// SP stays as it was and no event fires.
		set { //조심
			if( !unit.IsAlive )
				return;
			
			if( GlobalSceneManager.Shared.CurrentSceneType == SceneType.RAID &&
				LANDERA.Multi.MultiManager.MultiState == EMULTI_STATE.PLAYING &&
				BotActionBlockManager.Shared.isOwnUnit(unit) )
				{
					return;
				}
			
			if( GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP || GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW)	
			{
				if(unit.ArmySide == BattleWorldManager.Shared.PlayerFoeSide)
					return;
			}
			    
			// Clamping between 0 and value itself only raises negatives to 0 and sets no upper
			// bound.
			sp = Mathf.Clamp (value, 0f, value);
			// Only one 100 is taken per write. From 90, adding 20*6 gives 210, which fires once
			// and leaves 110, so the next write fires again.
			if( sp >= 100f )
			{
				SpawnPassiveBlock(0);
				sp -= 100f;
			}	
			
			// The bar shows SP as a fraction of 100, so 45 SP shows as 0.45.
			if( spbar != null )
				spbar.Value = sp/100f;
				
			if( OnSpChanged != null )
				OnSpChanged();
		}
	}
	
	#region SP Passive
	public List<Passive> passives = new List<Passive>();
	private List<Passive> queuedPassives = new List<Passive>();
	
	tk2dUIProgressBar spbar;
	tk2dSlicedSprite spcolor;
	/// <summary>
	/// Queues the first registered passive every time it is called, so repeated calls queue it
	/// repeatedly. It does nothing when no passive is registered.
	/// </summary>
	public void ActivateSP(int num)
	{
		//객체 체크
		//패시브
		if( passives == null || passives.Count < 1 )
			return;
		queuedPassives.Add(passives[0]);
	}
	
	/// <summary>
	/// Bot-owned units queue the passive locally. Other units spawn a PASSIVE action block keyed
	/// num + 2*UnitID, so num 0 for unit 2 gives key 4.
	/// </summary>
	public void SpawnPassiveBlock(int num)
	{
		if( BotActionBlockManager.Shared != null && BotActionBlockManager.Shared.isOwnUnit(unit) )
		{
			ActivateSP(num);
		}
		else
		{
			int block_key = num + (2 * unit.UnitID);
			ActionBlockManager.Shared.Spawn(ActionBlockType.PASSIVE, block_key );
		}
	}
	/// <summary>
	/// Every other member dereferences unit, so this component must sit on the same GameObject as a
	/// BattleUnit.
	/// </summary>
	void Awake ()
	{
		unit = gameObject.GetComponent<BattleUnit>();
	}
	
	/// <summary>
	/// Unhooks itself after one run so this death subscription fires once.
	/// </summary>
	void HandleOnBeganDead(BattleUnit u)
	{
		Dispose();
		unit.OnBeganDead -=HandleOnBeganDead;
	}
	/// <summary>
	/// The gauge is built only on the first call; later calls reactivate it and register one more
	/// Passive. Each call adds another subscription of PassiveGetSP and of the death handler.
	/// </summary>
	public void  InitPassive(string key,bool normal_ultimate)
	{
		if(string.IsNullOrEmpty(key))
			return;
		
		if(spbar == null)
		{
			GameObject spgauge = Instantiate( ResourceManager.GetPrefab(ResourceManager.PREFAB.SpGauge) ) as GameObject;
			spgauge.transform.parent = unit.go_hpgauge.transform;
			spgauge.transform.localPosition = new Vector3( 0f, -10f );
			//spbar
			spbar = spgauge.GetComponent<tk2dUIProgressBar>();
			spbar.Value = 0f;
			
			//spcolor
			spcolor = spgauge.GetComponentInChildren<tk2dSlicedSprite>();
			
			// Without a sliced sprite the method returns before it activates the bar, subscribes
			// events or registers the passive.
			if(spcolor == null)
				return;
				
			// UnitID 0 gives yellow, 1 green, 2 blue, and any other value yellow.
			switch(unit.UnitID)
			{
			case 0:
				spcolor.color = Color.yellow;
				break;
			case 1:
				spcolor.color = Color.green;
				break;
			case 2:
				spcolor.color = Color.blue;
				break;
			default:
				spcolor.color = Color.yellow;
				break;
			}
		}
		
		spbar.gameObject.SetActive(true);
		
		//event 
		if( BattleWorldManager.CurrentSceneType == SceneType.RPvP || BattleWorldManager.CurrentSceneType == SceneType.TW )
		{
			// In RPvP and TW, only units absent from the other party gain SP from passive
			// triggers.
			if(System.Array.IndexOf(BattleContext.Shared.GetAnotherParty(), unit) == -1)
			unit.ActionManager.OnPassiveInvoke += PassiveGetSP;
		}
		else
		{
			unit.ActionManager.OnPassiveInvoke += PassiveGetSP;
		}
		unit.OnBeganDead +=HandleOnBeganDead;
		
		
		//passive key init
		PassiveSkillDefinition psd = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition> (key);
		Passive input = new Passive(psd, unit);
		
		input.InitSP();
		input.normal_ultimate = normal_ultimate;
		passives.Add(input);
	}
	
	
	
	/// <summary>
	/// The owner calls this each frame. Queued passives run before the name panel is updated.
	/// </summary>
	public void AdvanceTime(float dt_sec)
	{
		AdvanceQueue(dt_sec);
		AdvanceName(dt_sec);
	}
	
	/// <summary>
	/// Returns early when no gauge was ever built, so passives stay registered in that case. Any
	/// exception from unsubscribing is caught and ignored.
	/// </summary>
	public void Dispose()
	{
		if(unit == null || spbar == null)
			return;
	
		try
		{	
			unit.ActionManager.OnPassiveInvoke -= PassiveGetSP;
		}
		catch
		{
			
		}
		
		if(spbar != null)
			spbar.gameObject.SetActive(false);
		Reset();
	}
	
	public void Reset()
	{
		if(passives == null)
			return;
		passives.Clear();
	}
	
	/// <summary>
	/// The level scales the gain, so level 2 adds 40 SP. Bot-owned units gain SP only in a
	/// non-playing raid, in PVP or in Soul.
	/// </summary>
	public void PassiveGetSP(int level)
	{
		if ( BotActionBlockManager.Shared != null && 
			 BotActionBlockManager.Shared.isOwnUnit(unit) )
		{
			if( (GlobalSceneManager.Shared.CurrentSceneType == SceneType.RAID && LANDERA.Multi.MultiManager.MultiState != EMULTI_STATE.PLAYING) 
			 ||
			 GlobalSceneManager.Shared.CurrentSceneType == SceneType.PVP  
			 ||
			 GlobalSceneManager.Shared.CurrentSceneType == SceneType.Soul )
			{
				Sp += kGenSP * level;
			}
		}
		else
		{
			Sp += kGenSP * level;
		}
	}
	#endregion

	#region NamePanel
	public GameObject lastName;
	private float makeTime = 0f;
	private float cooltime = 0f;
	public int nameHeight = 0;
	/// <summary>
	/// Keeps one name panel at a time. A new panel destroys the previous one and restarts the
	/// one-second timer that AdvanceName counts.
	/// </summary>
	public void ShowPassiveName(string nameKey, PassiveSkillDefinition.BuffIcon bufficon)
	{
		GameObject speechPanel = Instantiate( ResourceManager.GetPrefab(ResourceManager.PREFAB.SpeechPanel) ) as GameObject;
		SpeechPanel sp = speechPanel.GetComponent<SpeechPanel>();
		sp.Set(nameKey, bufficon);

		speechPanel.transform.parent = unit.transform;
		speechPanel.transform.Reset();

		speechPanel.transform.localPosition = new Vector3(0f, 120.00001f, -10f);
		
		if(lastName != null)
		{
			Destroy(lastName);
			lastName = speechPanel;
			makeTime = 0f;
		}
		else
		{
			lastName = speechPanel;
			makeTime = 0f;
		}
	}
	
	
	/// <summary>
	/// The cooldown keeps growing while the queue is empty, so a passive queued after a quiet
	/// second fires on the next tick. Consecutive queued passives are then spaced at least one
	/// second apart.
	/// </summary>
	private void AdvanceQueue(float dt_sec)
	{
		cooltime += dt_sec;
		if(queuedPassives.Count != 0)
		{
			if(cooltime >= 1.0f)
			{
				queuedPassives[0].ShowPassiveNameSP();
				queuedPassives[0].RunOnHandle();
				queuedPassives[0].ShowDescription();
				queuedPassives.RemoveAt(0);
				cooltime = 0f;
			}
		}
	}
	
	private void AdvanceName(float dt_sec)
	{
		if(lastName != null)
		{
			// Repositioned every tick, which overrides the spawn position. nameHeight raises the
			// panel 30 units per step, so nameHeight 2 puts it at y 210.
			lastName.transform.localPosition = new Vector3(0f, 150f+30f*nameHeight, -400f);
			makeTime += dt_sec;
			if(makeTime >= 1f)
			{
				Destroy(lastName);
				lastName = null;
			}
		}
	}
	#endregion
	/// <summary>
	/// Uses the same colors as InitPassive, but any index other than 0 to 2 leaves the color
	/// unchanged. spcolor must already be set by InitPassive.
	/// </summary>
	public void ChangeFriendBarSpr(int idx)
	{		
		switch(idx)
		{
			case 0:
				spcolor.color = Color.yellow;
				break;
			case 1:
				spcolor.color = Color.green;
				break;
			case 2:
				spcolor.color = Color.blue;
				break;	
		}	
	}
	
	/// <summary>
	/// Returns at once if a kPOOL_KEY context exists. TW pools both the PvP waves and the TW
	/// parties. Other scenes pool the player party, then add the enemy party in PVP, the raid party
	/// in RAID or the RPvP party in RPvP.
	/// </summary>
	public static void Pooling(GameObjectPoolManager pool_manager)
	{
		if( pool_manager.ExistPoolContext(kPOOL_KEY) )
			return;
		
		if(GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW)
		{
			var waves = PlayerInfo.Shared.partyPvPWaves;	
			foreach(var wave in waves)
				foreach(var member in wave)
				{
					if(!string.IsNullOrEmpty(member.normalPassiveKey))
					{
						PoolPassive(member.normalPassiveKey, pool_manager);
					}
				}
		}
		else
		{
			foreach (BattleUnitDefinition def in PlayerInfo.Shared.party) 
			{
				if( !string.IsNullOrEmpty(def.normalPassiveKey) )
				{
					PoolPassive(def.normalPassiveKey, pool_manager);
				}
			}
		}
		
		if(GlobalSceneManager.Shared.CurrentSceneType == SceneType.PVP )
		{
			foreach (BattleUnitDefinition def in PvPData.Get().EnemyParty) 
			{
				if( !string.IsNullOrEmpty(def.normalPassiveKey) )
				{
					PoolPassive(def.normalPassiveKey, pool_manager);
				}
			}
		}

		if( GlobalSceneManager.Shared.CurrentSceneType == SceneType.RAID ) 
		{
			foreach (BattleUnitDefinition def in RaidData.Get().party) 
			{
				if( !string.IsNullOrEmpty(def.normalPassiveKey) )
				{
					PoolPassive(def.normalPassiveKey, pool_manager);
				}
			}
		}
		
		if( GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP ) 
		{
			foreach (BattleUnitDefinition def in RPvPData.Get().party) 
			{
				if( !string.IsNullOrEmpty(def.normalPassiveKey) )
				{
					PoolPassive(def.normalPassiveKey, pool_manager);
				}
			}
		}
		
		if( GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW )
		{
			foreach(TWData.Party WaveParty in TWData.Get().parties)
			{
				foreach (BattleUnitDefinition def in WaveParty.members) 
				{
					if( !string.IsNullOrEmpty(def.normalPassiveKey) )
					{
						PoolPassive(def.normalPassiveKey, pool_manager);
					}		
				}
			}
		}		
	}

	//노멀 궁 패시브 팔레팅
	static void PoolPassive(string key, GameObjectPoolManager pool_manager){
		// UseSkill functions get their skill pooled. Functions with a Vfx get one pool per VFX
		// prefab name, pre-filled with 3 objects. Each object is a "VFX_" root holding the
		// instantiated prefab as a child plus a VFXObject component.
		PassiveSkillDefinition psd = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(key);
			
		foreach (PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveFunction pfn in psd.Handler.functions)
		{
			if( pfn.Id == PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillID.UseSkill)
			{
				ResourceManager.Shared.PoolOneSkill(pfn.SkillName, pool_manager);
			}

			if( string.IsNullOrEmpty(pfn.Vfx) )
				continue;

			VFXDefinition vfxdef = LocalDatabase.Shared.GetDefinition<VFXDefinition>(pfn.Vfx);
			string pool_name = vfxdef.prefab;
			
			// The prefab name is the pool key, so passives that share a prefab share one pool and
			// its handlers are attached once.
			if(pool_manager.ExistPoolContext(pool_name) )
				continue;
			
			GameObjectPoolManager.PoolContext context = pool_manager.GetOrNewPoolContext(pool_name, null, null);
			context.ResourceKey = pool_name;
			context.UserTag = null;
			context.OnGrabItem += HandlePool_OnGrabItem;
			context.OnReleaseItem += HandlePool_OnReleaseItem;
			context.InstantiateFunc = (GameObjectPoolManager.PoolContext _c) =>{
				GameObject new_go = new GameObject("VFX_"+ vfxdef.prefab);
				
				GameObject prefab_go = Instantiate( Resources.Load(VFXObject.GetPrefabPath(vfxdef)) ) as GameObject;
				prefab_go.transform.parent = new_go.transform;
				prefab_go.transform.Reset();
				VFXObject vfx = new_go.AddComponent<VFXObject>();
				
				return vfx.gameObject;};
			context.Pooling(3);
		}
	}
	
	/// <summary>
	/// Pooled objects are deactivated on release and reactivated on grab.
	/// </summary>
	static void HandlePool_OnReleaseItem(GameObject go)
	{
		go.SetActive(false);
	}
	
	static void HandlePool_OnGrabItem(GameObject go)
	{
		go.SetActive(true);
	}
}
