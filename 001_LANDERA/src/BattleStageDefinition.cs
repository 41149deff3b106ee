/*
 * Describes a battle stage: chapter data, stage attributes, and an ordered list of waves that each
 * hold spawn definitions. ParseRemote builds an instance by delegating to ChapterData.Parse,
 * ParseStage and WaveDefinition.Parse, which itself uses BattleSpawnDefinition.Parse. It then
 * looks up the chapter in LocalDatabase to set the season type. Get and GetActiveBattleStage fetch
 * from LocalDatabase using the same key scheme that GetDefinitionKeyName reports.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleStageDefinition : IKeyDefinitionData
{
	#region Nested class - Chapter data
	
	public class ChapterData
	{
		private string id;
		public string ID { get { return id; } set { this.id = value; } }

		private string name;
		public string Name { get { return name; } set { this.name = value; } }

		public ChapterData()
		{}
		
		public static ChapterData Parse(Hashtable h)
		{
			var data = new ChapterData();

			foreach (string k in h.Keys)
			{
				switch (k)
				{
					case "id": data.ID = h[k] as string; break;
					case "name":   data.Name = h[k] as string; break;
				}
			}

			return data;
		}
	}

	#endregion

	#region Nested class - Wave definition
	
	public class WaveDefinition
	{
		public bool isGoblin = false;


		#region Fields

		/// <summary>
		/// Stays -1 when the wave data has no "no" key.
		/// </summary>
		private int no = -1;
		public int No { get { return this.no; } set { this.no = value; } }
		
		public List<BattleSpawnDefinition> spawnEvents = new List<BattleSpawnDefinition>();

		#endregion

		
		public WaveDefinition()
		{}
		
		
		/// <summary>
		/// Spawns are appended in array order, so spawnEvents keeps the data's order. A "spawns"
		/// value that is not an ArrayList becomes null and the foreach throws
		/// NullReferenceException; an element that is not a Hashtable throws InvalidCastException.
		/// </summary>
		public static WaveDefinition Parse(Hashtable h)
		{
			var wave_def = new WaveDefinition();
			
			foreach (string k in h.Keys)
			{
				switch (k)
				{
					case "no":
						wave_def.No = (int)(float)h[k];
						break;
					case "spawns":
						ArrayList spawns = h[k] as ArrayList;
						foreach (Hashtable spawn in spawns)
						{
							wave_def.spawnEvents.Add( BattleSpawnDefinition.Parse(spawn) );
						}
						break;
					case "is_treasure_goblin":
						wave_def.isGoblin = (bool)h[k];
						break;
				}
			}
			
			return wave_def;
		}
	}

	#endregion

	#region constant, variable

	public const string kACTIVE_BATTLE_STAGE_KEY = "active.battle.stage";
	public static bool gypsiAppearence = false;

	/// <summary>
	/// Defaults to true, so every new definition reports the shared active-stage key until this is
	/// set to false.
	/// </summary>
	private bool isActiveBattleStage = true;
	public bool IsActiveBattleStage { get { return this.isActiveBattleStage; } set { this.isActiveBattleStage = value; } }

	#region serialized fields

	private EpisodeSeasonType seasonType;
	private ChapterData chapter;
	
	private string id;
	private string name;
	private int priority;
	public int power;
	private string weaponChestType;
	private string heroChestType;

	/// <summary>
	/// Fallback resource ids, used when the stage data has no matching chest-type key.
	/// </summary>
	private string runeChestType = "item_wbox_01";
	private string breadChestType = "item_wbox_01";
	/// <summary>
	/// ParseStage has no case for this field, so it keeps this value unless it is set through
	/// eventChestResourceID.
	/// </summary>
	private string eventChestType = "item_hbox_01";
	private string secretChestType = "item_wbox_01";
	private string treasureChestType = "item_wbox_05";
	private string ringChestType = "item_wbox_01";
	
	private string themeResourceId;
	
	#region Client 쪽 던전 예외 처리에 사용된다.
	
	public string rule;
	
	#endregion
	
	#endregion

	public List<WaveDefinition> waves = new List<WaveDefinition>();

	#endregion

	#region properties

	/// <summary>
	/// Joins the two ids with a literal x: ("3", "12") becomes "3x12".
	/// </summary>
	public static string BuildStageKey(string chapter_id, string stage_id)
	{
		return string.Format("{0}x{1}", chapter_id, stage_id);
	}
	
	public static BattleStageDefinition GetActiveBattleStage()
	{
		return LocalDatabase.Shared.GetDefinition<BattleStageDefinition>(kACTIVE_BATTLE_STAGE_KEY);
	}

	public static BattleStageDefinition Get(string chapter_id, string stage_id)
	{
		var key = BattleStageDefinition.BuildStageKey(chapter_id, stage_id);
		var def = LocalDatabase.Shared.GetDefinition<BattleStageDefinition>(key);

		return def;
	}
	
	/// <summary>
	/// Every active stage reports the same fixed key; otherwise the key is built from the chapter
	/// and stage ids, which needs Chapter to be non-null.
	/// </summary>
	public string GetDefinitionKeyName()
	{
		if (this.IsActiveBattleStage)
		{
			return kACTIVE_BATTLE_STAGE_KEY;
		}

		return BattleStageDefinition.BuildStageKey(this.Chapter.ID, this.ID);
	}

	public void DisposeDefinition(){}
	public void UpdateOutsideLink(){}
	
	public EpisodeSeasonType SeasonType{ get { return this.seasonType; } }
	
	public ChapterData Chapter { get { return this.chapter; } set { this.chapter = value; } }

	public string ID { get { return this.id; } set { this.id = value; } }

	public string Name { get { return this.name; } set { this.name = value; } }

	public int Priority { get { return this.priority; } set { this.priority = value; } }

	public string WeaponChestResourceID { get { return this.weaponChestType; } set { this.weaponChestType = value; } }

	public string HeroChestResourceID { get { return this.heroChestType; } set { this.heroChestType = value; } }
	public string runeChestResourceID { get { return this.runeChestType; } set { this.runeChestType = value; } }
	public string breadChestResourceID { get { return this.breadChestType; } set { this.breadChestType = value; } }
	public string eventChestResourceID { get { return this.eventChestType; } set { this.eventChestType = value; } }
	public string secretChestResourceID { get { return this.secretChestType; } set { this.secretChestType = value; } }
	public string treasureChestResourceID { get { return this.treasureChestType; } set { this.treasureChestType = value; } }
	public string ringChestResourceID { get { return this.ringChestType; } set { this.ringChestType = value; } }

	public string ThemeResourceId { get { return this.themeResourceId; } set { this.themeResourceId = value; } }
	
	#endregion
	
	public BattleStageDefinition()
	   {}
	
	
	/// <summary>
	/// Keys are handled in any order, because the season lookup waits until after the loop.
	/// </summary>
	public static BattleStageDefinition ParseRemote(Hashtable h)
	{
		var stage_def = new BattleStageDefinition();
		
		foreach (string k in h.Keys)
		{
			switch (k)
			{
				case "chapter":
					stage_def.Chapter = ChapterData.Parse(h[k] as Hashtable);
					break;
				case "stage":
					ParseStage(stage_def, h[k] as Hashtable);
					break;
				case "waves":
					ArrayList waves = h[k] as ArrayList;
					foreach (Hashtable wave in waves)
					{
						stage_def.waves.Add( WaveDefinition.Parse(wave) );
					}
					break;
			}
		}
		
		// Requires a "chapter" entry: without it Chapter is null and this throws, as it does if
		// the lookup returns null. The definition's EpisodePriority is cast straight to the enum.
		stage_def.seasonType = (EpisodeSeasonType)LocalDatabase.Shared.GetDefinition<ChapterDefinition>(stage_def.Chapter.ID).EpisodePriority;
		
		return stage_def;
	}
	
	/// <summary>
	/// Fills stage attributes in place on d. String values use "as", so a non-string value becomes
	/// null instead of throwing.
	/// </summary>
	protected static void ParseStage(BattleStageDefinition d, Hashtable h)
	{
		foreach (string k in h.Keys)
		{
			switch (k)
			{
			case "id":					d.ID = h[k] as string;	break;
			case "name":				d.Name = h[k] as string;	break;
			// Numeric fields are unboxed as float and truncated, so 4.9 gives 4.
			case "priority":			d.Priority = (int)(float)h[k];	break;
			case "power":				d.power = (int)(float)h[k];	break;
			case "weapon_chest_type":	d.WeaponChestResourceID = h[k] as string;	break;
			case "hero_chest_type":		d.HeroChestResourceID = h[k] as string;	break;
			case "rune_chest_type":		d.runeChestResourceID = h[k] as string;	break;
			case "bread_chest_type":	d.breadChestResourceID = h[k] as string;break;
			case "secret_chest_type":	d.secretChestResourceID = h[k] as string;break;
			case "treasure_chest_type":	d.treasureChestResourceID = h[k] as string;break;
			case "ring_chest_type":		d.ringChestResourceID = h[k] as string;break;
			case "theme":				d.ThemeResourceId = h[k] as string;		break;
			case "rule":				d.rule = h[k] as string;		break;
			}
		}
	}
}
