/*
 * Holds the results of a raid, parsed from Hashtables. ParseRemote builds an instance with the
 * remaining time and the player's own rewards, and Get looks an instance up in LocalDatabase under
 * "raid.result". ParseFriendChest refills a static list of friend rewards that is shared by every
 * instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RaidResult : IKeyDefinitionData
{

	public class RaidReward
	{
		public int goldAmount;
		public string weaponId;
		public string ringId;
		
		public bool HasGold { get { return goldAmount > 0; } }
		public bool HasWeapon { get { return !string.IsNullOrEmpty( weaponId ); } }
		public bool HasRing { get { return !string.IsNullOrEmpty( ringId ); } }

		public static RaidReward Parse( Hashtable h )
		{
			RaidReward result = new RaidReward();
			// Unknown keys are ignored, and a key that is absent leaves its field at the default:
			// 0 or null.
			foreach( string key in h.Keys )
			{
				switch( key )
				{
				case "gold":
					// The boxed value must be a float or the unboxing throws; the cast to int
					// truncates, so 12.7 gives 12.
					result.goldAmount = (int) (float) h[key];
					break;
				case "weapon":
					// A value that is not a string becomes null, so HasWeapon is false for it.
					result.weaponId = h[key] as string;
					break;
				case "ring":
					result.ringId = h[key] as string;
					break;
				}
			}
			return result;
		}
	}

	public const string kRAID_RESULT_KEY = "raid.result";
	
	public float remain_time;
	public List<RaidReward> myReward = new List<RaidReward>();
	/// <summary>
	/// This list is static, so it is shared by all instances and replaced whole on each
	/// ParseFriendChest.
	/// </summary>
	public static List<RaidReward> friendReward = new List<RaidReward>();
	
	
	//--------------------------------
	// IDefinition
	
	
	public string GetDefinitionKeyName()
	{
		return kRAID_RESULT_KEY;
	}
	
	public void DisposeDefinition()
	{
		
	}
	
	public void UpdateOutsideLink()
	{
		
	}
	
	//--------------------------------
	// Public
	
	public static RaidResult ParseRemote( Hashtable h )
	{
		RaidResult raidResult = new RaidResult();
		
		foreach(string key in h.Keys)
		{
			switch( key )
			{
				case "remain_time":
					// The value must be a boxed float, or the unboxing throws
					// InvalidCastException.
					raidResult.remain_time = (float) h[key];
					break;
				case "rewards":
					ArrayList rewards = h[key] as ArrayList;
					if ( rewards != null )
					{
						raidResult.myReward.Clear();
						// An element that is not a Hashtable throws InvalidCastException in the
						// foreach.
						foreach( Hashtable rt in rewards )
						{
							raidResult.myReward.Add( RaidReward.Parse( rt ) );
						}
					}
					break;
				// The heart_max key is recognised but not stored.
				case "heart_max":
				break;
			}
		}
		return raidResult;
	}
	
	public static RaidResult Get()
	{
		return LocalDatabase.Shared.GetDefinition<RaidResult>( kRAID_RESULT_KEY );
	}
	
	// parsing friend chest
	public static void ParseFriendChest( Hashtable h )
	{
		// The list is cleared first, so input without a "rewards" array leaves it empty.
		friendReward.Clear();

		foreach(string key in h.Keys)
		{
			switch( key )
			{
			case "rewards":
				ArrayList rewards = h[key] as ArrayList;
				if ( rewards != null )
				{
					foreach( Hashtable rt in rewards )
					{
						friendReward.Add( RaidReward.Parse( rt ) );
					}
				}
				break;
			}
		}
	}
}
