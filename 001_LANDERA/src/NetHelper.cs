/*
 * Builds the standard parameter tables sent with requests and holds the battle token that
 * NetCommunicator stores from replies. BattleResultParam sends that token back.
 */
using System;
using System.Collections;
using UnityEngine;

public static class NetHelper {
	/// <summary>
	/// Builds a new table on each read. "os" is "aos" on Android, "ios" on iPhone, and "unity"
	/// elsewhere, the editor included.
	/// </summary>
	public static Hashtable		PlayerIdParam
	{
		get
		{
			Hashtable		paramHash			= new Hashtable();
			paramHash["playerid"]				= LocalDatabase.UUID;

			if( Application.platform == RuntimePlatform.Android )
				paramHash[ "os"	]				= "aos";
			else if ( Application.platform == RuntimePlatform.IPhonePlayer )
				paramHash[ "os"	]				= "ios";
			else 
				paramHash["os"]					= "unity";
			
			return paramHash;
		}
	}
	
	/// <summary>
	/// Reads BattleContext and the result scene at the moment of access, so read it only after the
	/// battle's counters are final.
	/// </summary>
	public static Hashtable		BattleResultParam
	{
		get
		{
			Hashtable normal_stage_hash				= new Hashtable();

			normal_stage_hash["playerid"]			= LocalDatabase.UUID;
			normal_stage_hash["gold"]				= BattleContext.Shared.CurrentGold;
			normal_stage_hash["exp"]				= BattleContext.Shared.CurrentGainExp;
			normal_stage_hash["weapon_chest"]		= BattleContext.Shared.CurrentWeaponChestCount;
			normal_stage_hash["hero_chest"]			= BattleContext.Shared.CurrentHeroChestCount;
			normal_stage_hash["event_item_chest"]	= BattleContext.Shared.CurrentEventChestCount;
			normal_stage_hash["is_clear"]			= !BattleResultReadyScene.isFailed;
			normal_stage_hash["bread_chest"]		= BattleContext.Shared.CurrentBreadChestCount;
			normal_stage_hash["treasure_chest"]		= BattleContext.Shared.CurrentTreasureChestCount;
			normal_stage_hash["secret_chest"]		= BattleContext.Shared.CurrentSecretChestCount;
			normal_stage_hash["ring_chest"]			= BattleContext.Shared.CurrentRingChestCount;
			normal_stage_hash["gypsi_appearance"]	= BattleContext.Shared.gypsiAppearence;
			normal_stage_hash["submission_success"]	= BattleContext.Shared.IsSuccessEscort;
			normal_stage_hash["token"]				= BattleToken;

			return normal_stage_hash;
		}
	}

	/// <summary>
	/// Empty until a reply that carries a token sets it; ClearBattleToken resets it.
	/// </summary>
	private static string		_battleToken		= string.Empty;
	public static string		BattleToken			{ get { return _battleToken; } private set { _battleToken = value; } }

	public static void	SetBattleToken(string token)
	{
	    BattleToken     = token;
	}
	
	public static void	ClearBattleToken()
	{
		BattleToken		= String.Empty;
	}
	
	public static void	DebugHandlerResponse(NetCommunicator.Response res)
	{
		Debug.Log("[RESPONSE] " + res.Context.Action + " id:" + res.Context.TagID +" succeed:" + res.IsSucceed);

		
		
		// Skips action, id and status because the header line already reports them.
		foreach (string key in res.JsonHash.Keys)
		{
			switch (key)
			{
			case "action":
			case "id":
			case "status":
				break;
				
			default:
				Debug.Log("\t" + key + " = " + res.JsonHash[key]);
				break;
			}
		}
	}
}
