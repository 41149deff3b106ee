/*
 * Holds battle tuning values in one shared instance created on first access, with defaults in
 * field initializers that remote configuration overwrites. ParseRemote walks a top-level Hashtable
 * and sends each recognized key either to a sub-parser (buffs, action-block config, battle info,
 * battle settings, PvP, guardian) or to a reward field. Unknown keys are ignored, and an absent
 * key leaves its previous value, except that guardian settings are rebuilt from scratch each time.
 * After the routing loop it reloads two device preferences from PlayerPrefs, and the matching
 * property setters write any later change back. Numeric values are unboxed as float, and integer
 * settings come from truncating those floats.
 */
using UnityEngine;
using System.Collections;

public class BattleSettingData
{
	#region Nested class

	/// <summary>
	/// Per-index tables of normal-attack and average-skill values plus a low and high bound, filled
	/// by Parse from a flat Hashtable.
	/// </summary>
	public class BattleInfo
	{
		public float lowBound;
		public float highBound;
		
		/// <summary>
		/// Both arrays have a fixed length of six and are indexed 0–5 by the key's numeric suffix
		/// minus one; an entry whose key is absent stays 0.
		/// </summary>
		public float[] normalAttacks = new float[6];
		public float[] avgSkills = new float[6];
		public BattleInfo()
		{
		}

		/// <summary>
		/// Builds a fresh instance on every call and skips unrecognized keys. Each value must be a
		/// boxed float: any other type makes the unboxing cast throw InvalidCastException, and null
		/// throws NullReferenceException.
		/// </summary>
		public static BattleInfo Parse(Hashtable h)
		{
			var battle_info = new BattleInfo();

			foreach (string k in h.Keys)
			{
				switch (k)
				{
					case "Normal_attack_1":
						battle_info.normalAttacks[0] = (float)h[k];
						break;
					case "Normal_attack_2":
						battle_info.normalAttacks[1] = (float)h[k];
						break;
					case "Normal_attack_3":
						battle_info.normalAttacks[2] = (float)h[k];
						break;
					case "Normal_attack_4":
						battle_info.normalAttacks[3] = (float)h[k];
						break;
					case "Normal_attack_5":
						battle_info.normalAttacks[4] = (float)h[k];
						break;
					case "Normal_attack_6":
						battle_info.normalAttacks[5] = (float)h[k];
						break;
					// This key writes only avgSkills[0]; no case in Parse writes indices 1 and 2,
					// so they stay 0.
					case "Avg_skill_1to3":
						battle_info.avgSkills[0] = (float)h[k];
						break;
					case "Avg_skill_4":
						battle_info.avgSkills[3] = (float)h[k];
						break;
					case "Avg_skill_5":
						battle_info.avgSkills[4] = (float)h[k];
						break;
					case "Avg_skill_6":
						battle_info.avgSkills[5] = (float)h[k];
						break;
					case "Diff_low_bound":
						battle_info.lowBound = (float)h[k];
						break;
					case "Diff_high_bound":
						battle_info.highBound = (float)h[k];
						break;
				}
			}

			return battle_info;
		}
	}

	/// <summary>
	/// Guardian-mode parameters, populated only by ParseGuardianSettings. A field without a
	/// matching key stays 0 or null, except respawnAddKey, which keeps its initializer.
	/// </summary>
	public class GuardianSetting
	{
		public int maxLevel;
		/// <summary>
		/// After parsing, this holds the configured value multiplied by GPPerSpace, not the raw
		/// configured number.
		/// </summary>
		public float maxGP;
		public float GPPerSpace;
		public float GPAttackStandard;
		public float gainGPUnderAttack;
		public float gainGPAttack;
		public float gainGPDefeated;
		public float gainGPDefeatEnemy;
		public float moveUnlockTiming;
		public float respawnTimeInit;
		public float respawnTimePlus;
		public float respawnTimeMax;
		public string respawnAddKey = "CONTINUE_BUFF";

		// rush
		public float rp_max;
		public float rp_gainGoddess;
		public float rp_gainGP;
		public string rp_addkey;
		public string rp_addkey_emeny;
		public string rp_blockImg;

		public GuardianSetting()
		{
		}
	}

	#endregion

	#region variables

	/// <summary>
	/// These initializers are the values in effect before ParseRemote runs, or whenever the remote
	/// data omits their keys.
	/// </summary>
	protected float autoCoinGainDelaySec = 4.0f;
	protected float battleFirstWavePosition = 500f;
	protected float battleResultDelaySec = 3.0f;
	protected float heroBeganFollowupDistance = 3.0f;
	protected float heroFollowupSpeedMultiplier = 1.0f;
	protected float battleBgmFadeoutDurationSec = 2.0f;
	protected float defenseBound = 75f;
	protected float defenseRate = 0.01f;
	protected float leaderBlockRatio = 3.0f;
	protected float auto_delay = 6.0f;

	/// <summary>
	/// These have no initializer and stay 0 until they are assigned; the four reward values have
	/// protected setters and are written by ParseRemote.
	/// </summary>
	protected float battleNextWaveDelaySec;
	protected float goldBasicReward;
	protected float goldInflationAmount;
	protected float scoreBasicReward;
	protected float scoreInflationAmount;

	const string kDEVICE_SETTING_ACTION_BLOCK_DIRECTION	= "DeviceSettingActionBlockDirection";
	const string kDEVICE_SETTING_BATTLE_METERS			= "DeviceSettingBattleMeters";
	/// <summary>
	/// In-memory copies of two device preferences; ParseRemote loads them from PlayerPrefs, and the
	/// matching properties persist every change.
	/// </summary>
	bool actionBlockMovingDirectionRight;
	bool battleMeterInformation;

	/// <summary>
	/// Both stay null until ParseRemote sees their keys, and each is replaced with a new object
	/// every time its key is parsed.
	/// </summary>
	public BattleInfo battleInfo;
	public GuardianSetting guardianSetting;

	public float raidTime = 0.5f;
	public float addFly = 1.5f;
	public float capAttackSpeed = 2;
	public float sr_damage_revise = 1.0f;
	public float sr_hp_revise = 1.0f;
	public float sr_def_revise = 1.0f;

	public float cap_crit_prop = 0.75f;
	public float cap_dodge = 0.75f;
	public float cap_hitrate = 0.75f;
	public float cap_atkdmg_lower = 0.25f;
	public float cap_atkspd_lower = 0.25f;

	public int num_leader_block = 6;
	public int num_sub_block = 3;
	/// <summary>
	/// Stays -1 unless the "mirror_max" key supplies a value, which is truncated from float.
	/// </summary>
	public int mirror_max = -1;

	public float damage_reduced = 0.1f;
	public float resist_ratio = 0.5f;

	public float damage_revise = 0.3f;
	public float damage_revise_time = 1.0f;
	public float hp_revise = 1.0f;

	public float tw_damage_revise = 0.3f;
	public float tw_hp_revise = 1.0f;

	#endregion
	
	#region singleton
	
	/// <summary>
	/// Created on the first read of Shared and reused afterwards; the protected constructor stops
	/// other classes from making separate instances.
	/// </summary>
	protected static BattleSettingData _shared = null;
	public static BattleSettingData Shared
	{
		get
		{
			if(_shared == null)
			{
				_shared = new BattleSettingData();
			}
			return _shared;
		}
	}

	protected BattleSettingData()
	   {}
	
	#endregion

	#region properties

	public bool ActionBlockMovingDirectionRight
	{
		get
		{
			return actionBlockMovingDirectionRight;
		}
		set
		{
			actionBlockMovingDirectionRight = value;
			
			// Stored as "True" or "False" via bool.ToString; bool.Parse in ParseRemote reads that
			// back, since it ignores case.
			PlayerPrefs.SetString(kDEVICE_SETTING_ACTION_BLOCK_DIRECTION, value.ToString());
		}
	}

	public bool BattleMeterInformation
	{
		get
		{
			return battleMeterInformation;
		}
		set
		{
			battleMeterInformation = value;
			
			// Persisted the same way as the action-block direction, under its own PlayerPrefs key.
			PlayerPrefs.SetString(kDEVICE_SETTING_BATTLE_METERS, value.ToString());
		}
	}
	
	public float AutoCoinGainDelaySec
	{ get { return this.autoCoinGainDelaySec; } set { this.autoCoinGainDelaySec = value; } }

	public float BattleFirstWavePosition
	{ get { return this.battleFirstWavePosition; } set { this.battleFirstWavePosition = value; } }

	public float BattleNextWaveDelaySec
	{ get { return this.battleNextWaveDelaySec; } set { this.battleNextWaveDelaySec = value; } }
	
	public float BattleResultDelaySec
	{ get { return this.battleResultDelaySec; } set { this.battleResultDelaySec = value; } }

	public float GoldBasicReward
	{ get { return this.goldBasicReward; } protected set { this.goldBasicReward = value; } }
	
	public float GoldInflationAmount
	{ get { return this.goldInflationAmount; } protected set { this.goldInflationAmount = value; } }
	
	public float ScoreBasicReward
	{ get { return this.scoreBasicReward; } protected set { this.scoreBasicReward = value; } }

	public float ScoreInflationAmount
	{ get { return this.scoreInflationAmount; } protected set { this.scoreInflationAmount = value; } }

	/// <summary>
	/// The world-unit variant below multiplies this by 80, so the default 3.0 becomes 240.
	/// </summary>
	public float HeroBeganFollowupDistance
	{ get { return this.heroBeganFollowupDistance; } protected set { this.heroBeganFollowupDistance = value; } }

	// 좌표계의 단위에 맞도록 값이 묻어나온다.
	public float HeroBeganFollowupDistanceWorldUnit { get { return this.HeroBeganFollowupDistance * 80f; } }

	public float HeroFollowupSpeedMultiplier
	{ get { return this.heroFollowupSpeedMultiplier; } protected set { this.heroFollowupSpeedMultiplier = value; } }
	
	public float BattleBgmFadeoutDurationSec
	{ get { return this.battleBgmFadeoutDurationSec; } protected set { this.battleBgmFadeoutDurationSec = value; } }

	public float DefenseBound
	{ get { return defenseBound; } set { this.defenseBound = value; } }
	
	public float DefenseRate
	{ get { return defenseRate; } set { defenseRate = value; } }
	
	public float LeaderBlockRatio
	{ get { return leaderBlockRatio; } set { leaderBlockRatio = value; } }

	public float Auto_delay
	{ get { return auto_delay; } set { auto_delay = value; } }
	
	/// <summary>
	/// Total block slots are the leader blocks plus two sets of sub blocks: with the defaults, 6 +
	/// 2 × 3 = 12.
	/// </summary>
	public int BlockBoxSize
	{ get { return num_leader_block + 2 * num_sub_block; } }

	#endregion

	/// <summary>
	/// Hashtable key order is unspecified, so no handler may depend on another key having been
	/// handled first. The preference reads after the loop run whichever keys were present.
	/// </summary>
	public static void ParseRemote(Hashtable h)
	{
		foreach (string k in h.Keys)
		{
			switch (k)
			{
			case "battlebuffjson":
				// The raw value is passed through unconverted to the database's BuffDefinition
				// update.
				LocalDatabase.Shared.UpdateDefinitionDataWithFieldValue<BuffDefinition>(h[k]);
				break;

			case "battleblockconfigjson":
				DataHelper.ParseActionBlockConfig(h[k] as Hashtable);
				break;

			case "basicgoldreward":
				Shared.GoldBasicReward = (float)h[k];
				break;
				
			case "goldinflationfactor":
				Shared.GoldInflationAmount = (float)h[k];
				break;
				
			case "basicscorereward":
				Shared.ScoreBasicReward = (float)h[k];
				break;
				
			case "scoreinflationfactor":
				Shared.ScoreInflationAmount = (float)h[k];;
				break;

			case "battlesettingsjson":
				// When a value is not a Hashtable, "as" yields null, and each of the shown
				// sub-parsers then throws NullReferenceException on h.Keys.
				ParseBattleSettings(h[k] as Hashtable);
				break;
				
			case "battleinfojson":
				// Replaces battleInfo wholesale, so no value from an earlier call survives.
				Shared.battleInfo = BattleSettingData.BattleInfo.Parse(h[k] as Hashtable);
				break;
				
			case "pvpsettings":
				ParsePvPSettings(h[k] as Hashtable);
				break;

			case "guardiansettings":
				ParseGuardianSettings(h[k] as Hashtable);
				break;
				
			}
		}
		
		// Writes the backing fields rather than the properties, so loading does not immediately
		// write the values back to PlayerPrefs. A missing preference defaults to "true", and
		// bool.Parse throws FormatException for stored text other than true or false.
		Shared.actionBlockMovingDirectionRight =
			bool.Parse( PlayerPrefs.GetString( kDEVICE_SETTING_ACTION_BLOCK_DIRECTION, "true") );

		Shared.battleMeterInformation =
			bool.Parse( PlayerPrefs.GetString( kDEVICE_SETTING_BATTLE_METERS, "true") );
	}

	/// <summary>
	/// Copies each recognized key into the shared instance. An absent key leaves its current value,
	/// so a later call with a partial table overrides only what that table contains.
	/// </summary>
	protected static void ParseBattleSettings(Hashtable h)
	{
		foreach (string k in h.Keys)
		{
			switch (k)
			{
			case "hero_followup_distance":
				BattleSettingData.Shared.HeroBeganFollowupDistance = (float)h[k];
				break;

			case "hero_followup_speed_mult":
				BattleSettingData.Shared.HeroFollowupSpeedMultiplier = (float)h[k];
				break;
				
			case "battle_thema_fadeout_time":
				BattleSettingData.Shared.BattleBgmFadeoutDurationSec = (float)h[k];
				break;
				
			case "DEF_UPPER_BOUND":
				BattleSettingData.Shared.DefenseBound = (float)h[k];
				break;
				
			case "DEF_INCR_RATIO":
				BattleSettingData.Shared.DefenseRate = (float)h[k];
				break;
				
			case "LEADER_BLOCK_RATIO":
				BattleSettingData.Shared.LeaderBlockRatio = (float)h[k];
				break;

			case "DAMAGE_REDUCED":
				BattleSettingData.Shared.damage_reduced = (float)h[k];
				break;

			case "GREY_DAMAGE_FONT":
				BattleSettingData.Shared.resist_ratio = (float)h[k];
				break;

			case "AUTO_DELAY":
				BattleSettingData.Shared.auto_delay = (float)h[k];
				break;

			case "RAID_MESSAGE_TIME":
				BattleSettingData.Shared.raidTime = (float)h[k];
				break;
				
			case "ADD_FLY":
				BattleSettingData.Shared.addFly = (float)h[k];
				break;
				
			case "ATKSPD_CAP":
				BattleSettingData.Shared.capAttackSpeed = (float)h[k];
				break;
				
			case "SR_DMG_REVISE":
				BattleSettingData.Shared.sr_damage_revise = (float)h[k];
				break;
				
			case "SR_HP_REVISE":
				BattleSettingData.Shared.sr_hp_revise = (float)h[k];
				break;
				
			case "SR_DEF_REVISE":
				BattleSettingData.Shared.sr_def_revise = (float)h[k];
				break;

			case "CRIT_PROB_CAP":
				BattleSettingData.Shared.cap_crit_prop = (float)h[k];
				break;
				
			case "DODGE_CAP":
				BattleSettingData.Shared.cap_dodge = (float)h[k];
				break;
				
			case "HITRATE_CAP":
				BattleSettingData.Shared.cap_hitrate = (float)h[k];
				break;
				
			case "ATKDMG_LOWER_CAP":
				BattleSettingData.Shared.cap_atkdmg_lower = (float)h[k];
				break;
				
			case "ATKSPD_LOWER_CAP":
				BattleSettingData.Shared.cap_atkspd_lower = (float)h[k];
				break;

			case "mirror_max":
				// The float is truncated toward zero, so 2.9 becomes 2 and -1.5 becomes -1.
				BattleSettingData.Shared.mirror_max = (int)(float)h[k];
				break;
			}
		}
	}

	/// <summary>
	/// Same pattern for PvP tuning: recognized keys overwrite the shared fields, and other keys are
	/// ignored.
	/// </summary>
	protected static void ParsePvPSettings(Hashtable h)
	{
		foreach (string k in h.Keys)
		{
			switch (k)
			{
			case "Damage_revise":
				Shared.damage_revise = (float)h[k];
				break;

			case "HP_revise":
				Shared.hp_revise = (float)h[k];
				break;

			case "Smash_Damage_revise":
				BattleSettingData.Shared.tw_damage_revise = (float)h[k];
				break;

			case "Smash_HP_revise":
				BattleSettingData.Shared.tw_hp_revise = (float)h[k];
				break;
			}
		}
	}

	protected static void ParseGuardianSettings(Hashtable h)
	{
		// Starts from a new object so that no guardian value carries over from a previous parse.
		Shared.guardianSetting = new GuardianSetting();

		foreach (string k in h.Keys)
		{
			switch (k)
			{
			case "maxLevel":
				Shared.guardianSetting.maxLevel = (int)(float)h[k];
				break;

			case "maxGP":
				Shared.guardianSetting.maxGP = (float)h[k];
				break;

			case "GPperSpace":
				Shared.guardianSetting.GPPerSpace = (float)h[k];
				break;

			case "GPAttackStandard":
				Shared.guardianSetting.GPAttackStandard = (float)h[k];
				break;

			case "gainGPunderAttack":
				Shared.guardianSetting.gainGPUnderAttack = (float)h[k];
				break;

			case "gainGPAttack":
				Shared.guardianSetting.gainGPAttack = (float)h[k];
				break;

			case "gainGPdefeated":
				Shared.guardianSetting.gainGPDefeated = (float)h[k];
				break;

			case "gainGPdefeatEnemy":
				Shared.guardianSetting.gainGPDefeatEnemy = (float)h[k];
				break;

			case "moveUnlockTiming":
				Shared.guardianSetting.moveUnlockTiming = (float)h[k];
				break;

			case "RespawnTimeInit":
				Shared.guardianSetting.respawnTimeInit = (float)h[k];
				break;

			case "RespawnTimePlus":
				Shared.guardianSetting.respawnTimePlus = (float)h[k];
				break;

			case "RespawnTimeMax":
				Shared.guardianSetting.respawnTimeMax = (float)h[k];
				break;

			case "RP_MAX":
				Shared.guardianSetting.rp_max = (float)h[k];
				break;

			case "gainRP_useGoddess":
				Shared.guardianSetting.rp_gainGoddess = (float)h[k];
				break;

			case "gainRP_gainGP":
				Shared.guardianSetting.rp_gainGP = (float)h[k];
				break;

			case "GuardianRush_Addstate":
				Shared.guardianSetting.rp_addkey = (string)h[k];
				break;

			case "GuardianRush_Enemy_Addstate":
				Shared.guardianSetting.rp_addkey_emeny = (string)h[k];
				break;

			case "GuardianRush_BlockImage":
				Shared.guardianSetting.rp_blockImg = (string)h[k];
				break;

			case "Respawn_Addstate":
				Shared.guardianSetting.respawnAddKey = (string)h[k];
				break;
			}
		}

		// Runs after the loop, so the scaling holds whatever order maxGP and GPperSpace are
		// visited in. For example, maxGP 5 with GPperSpace 100 yields 500, while a missing
		// GPperSpace makes maxGP 0.
		Shared.guardianSetting.maxGP *= Shared.guardianSetting.GPPerSpace;
	}
}
