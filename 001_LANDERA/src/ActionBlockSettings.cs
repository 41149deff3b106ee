/*
 * Holds tuning values for action blocks in one shared instance, plus two lists of buff
 * definitions, all filled from parsed JSON tables. Parse writes into the shared instance key by
 * key, so any key missing from the JSON keeps its field default. GetCooltime and GetFeverGain read
 * the arrays that Parse fills, so Parse must have seen the cooltime and fever_gain keys first.
 * Each buff Parse builds one definition, appends it to its class's static datas list and returns
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ActionBlockSettings
{
	public const int kMAX_GROUPING_NUMBER = 3;
	protected float[] cooltimes;
	protected float[] feverGains;

	public int initialSpawnNum = 5;
	public float spawnDelaySec = 1.0f;
	public float woundDamageHpMultiplier = 0.05f;
	public float abilityBuffDelayRatio = 1.0f;


	#region singleton

	/// <summary>
	/// Created on the first read of Shared and reused after that, so Parse and every reader work on
	/// the same instance.
	/// </summary>
	protected static ActionBlockSettings _shared = null;
	public static ActionBlockSettings Shared
	{
		get
		{
			if (_shared == null)
			{
				_shared = new ActionBlockSettings();
			}
			return _shared;
		}
	}

	
	#endregion

	public ActionBlockSettings()
	{

	}

	/// <summary>
	/// 카운트에 해당하는 쿨타임 반환.
	/// </summary>
	/// <param name="block_count">1부터 시작한다.</param>
	/// <returns></returns>
	public float GetCooltime(int block_count)
	{
		int idx = block_count - 1;
		// Turns the 1-based count into an index and clamps it. With three cooltimes, a count of 5
		// gives index 4, clamped to 2, the last entry. A count of 0 or less reads entry 0.
		idx = Mathf.Clamp(idx, 0, cooltimes.Length - 1);

		return cooltimes[idx];
	}

	/// <summary>
	/// 카운트에 해당하는 피버 게이지 반환.
	/// </summary>
	/// <param name="block_count">1부터 시작한다.</param>
	/// <returns></returns>
	public float GetFeverGain(int block_count)
	{
		int idx = block_count - 1;
		// Clamped the same way as GetCooltime, so counts past the end reuse the last gain.
		idx = Mathf.Clamp(idx, 0, feverGains.Length - 1);

		return feverGains[idx];
	}

	/// <summary>
	/// json 파싱.
	/// </summary>
	/// <param name="json"></param>
	public static void Parse(Hashtable json)
	{
		foreach (string key in json.Keys)
		{
			switch (key)
			{
				case "initial_spawn_num":
					// JSON numbers arrive boxed as float, so they are unboxed to float before
					// truncating to int; 5.9 becomes 5.
					ActionBlockSettings.Shared.initialSpawnNum = (int)(float)json[key];
					break;
				case "spawn_delay_sec":
					ActionBlockSettings.Shared.spawnDelaySec = (float)json[key];
					break;
				case "wound_block_damage_multiplier":
					// The JSON holds a percentage and the field stores a fraction, so 5 becomes
					// 0.05, which matches the field default.
					ActionBlockSettings.Shared.woundDamageHpMultiplier = (float)json[key] * 0.01f;
					break;
				case "cooltime":
					ActionBlockSettings.Shared.cooltimes = KyUtil.ArrayList2Array<float>(json[key] as ArrayList);
					break;
				case "fever_gain":
					ActionBlockSettings.Shared.feverGains = KyUtil.ArrayList2Array<float>(json[key] as ArrayList);
					break;
				case "ability_buff_delay_ratio":
					ActionBlockSettings.Shared.abilityBuffDelayRatio = (float)json[key];
					break;
			}
		}

	}
}

public class ActionBlockAggresiveBuffDefinition
{
	public static List<ActionBlockAggresiveBuffDefinition> datas = new List<ActionBlockAggresiveBuffDefinition>();

	public float damageMultiplier;
	public float attackSpeedMultiplier;
	public float moveSpeedMultiplier;

	/// <summary>
	/// json 파싱.
	/// </summary>
	/// <param name="h"></param>
	public static ActionBlockAggresiveBuffDefinition Parse(Hashtable h)
	{
		var ret = new ActionBlockAggresiveBuffDefinition();

		foreach (string key in h.Keys)
		{
			switch (key)
			{
				case "damage.multiplier":
					ret.damageMultiplier = (float)h[key];
					break;
				case "atk.speed.multiplier":
					ret.attackSpeedMultiplier = (float)h[key];
					break;
				case "move.speed.multiplier":
					ret.moveSpeedMultiplier = (float)h[key];
					break;
			}
		}

		// Appends on every call, so parsing the same data twice adds two entries.
		datas.Add(ret);
		return ret;
	}
}

public class ActionBlockDefensiveBuffDefinition
{
	public static List<ActionBlockDefensiveBuffDefinition> datas = new List<ActionBlockDefensiveBuffDefinition>();

	/// <summary>
	/// 데미지가 감소할 퍼센테이지 배율.
	/// </summary>
	public float damageReduceDamageMultiplier;

	/// <summary>
	/// json 파싱.
	/// </summary>
	/// <param name="h"></param>
	public static ActionBlockDefensiveBuffDefinition Parse(Hashtable h)
	{
		var ret = new ActionBlockDefensiveBuffDefinition();

		foreach (string key in h.Keys)
		{
			switch (key)
			{
				case "damage.reduce":
					// Stored as a fraction of the JSON percentage, so 20 becomes 0.2.
					ret.damageReduceDamageMultiplier = (float)h[key] * 0.01f;
					break;
			}
		}

		datas.Add(ret);
		return ret;
	}
}
