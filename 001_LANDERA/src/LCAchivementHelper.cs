/*
 * Reports hero-collection progress to Google Play achievements from the locally tracked GET_HERO
 * counts. UpdateCharacterAchivement reads the PlayerTrackingData entry for GET_HERO, which maps
 * hero keynames to counts, and does nothing when that entry is absent. It reports three kinds of
 * progress: single heroes owned at all, single heroes scaled by their count, and totals gathered
 * by scanning every BattleCharacterDefinition. Access goes through the lazily created Shared
 * instance.
 */
using UnityEngine;

public class LCAchivementHelper
{
	/// <summary>
	/// Built on the first read of Shared and reused for every later call.
	/// </summary>
	static LCAchivementHelper _shared = null;
	
	public static LCAchivementHelper Shared {
		get {
			if(_shared == null) 
			{
				_shared = new LCAchivementHelper();
			}
			return _shared;
		}
	}	

	/// <summary>
	/// Keeps no state between calls, so each call reports again from the current tracking data
	/// rather than only what changed.
	/// </summary>
	public void UpdateCharacterAchivement()
	{
		var trackingType = PlayerTrackingType.GET_HERO;
		var playerTrackingData = PlayerTrackingData.Get();
		// Reused as the out value of every TryGetValue below. Each lookup overwrites it, so it
		// holds only the count for the key just tested.
		int nTemp = -1;
		if (playerTrackingData.PlayerTrackingList.ContainsKey(trackingType))
		{
			// Each check reports only when the keyname exists with a count above zero; a missing
			// key or a count of 0 skips that achievement.
			if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue("CHA_WA_6_1" , out nTemp) && nTemp>0 )
			{
                GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQPw");
			}
			
			if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue("CHA_AR_6_3" , out nTemp ) && nTemp>0 )
			{
                GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQQQ");
			}
			
			if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue("CHA_HU_6_1" , out nTemp ) && nTemp>0 )
			{
                GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQQg");
			}
			
			if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue("CHA_PA_6_5" , out nTemp ) && nTemp>0 )
			{
                GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQQA");
			}
			
			if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue("CHA_PR_6_2" , out nTemp ) && nTemp>0 )
			{
                GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQRA");
			}
			
			if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue("CHA_WI_6_3" , out nTemp ) && nTemp>0 )
			{
                GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQQw");
			}
			
			if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue("CHA_WA_6_11" , out nTemp ) && nTemp>0 )
			{
                GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQTg");
			}
			
			if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue("CHA_PA_6_11" , out nTemp ) && nTemp>0 )
			{
                GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQTw");
			}
			
			if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue("CHA_AR_6_11" , out nTemp ) && nTemp>0 )
			{
                GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQUA");
			}

			if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue("CHA_HU_6_11" , out nTemp ) && nTemp>0 )
			{
                GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQUQ");
			}
			
			if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue("CHA_WI_6_11" , out nTemp ) && nTemp>0 )
			{
                GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQUw");
			}
			
			if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue("CHA_PR_6_11" , out nTemp ) && nTemp>0 )
			{
                GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQUg");
			}

			if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue("CHA_WA_4_12" , out nTemp ) && nTemp>0 )
			{
                // These six pass the count scaled by 5. For example, a count of 3 gives 0.6 and a
                // count of 5 gives 1.0.
                GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQYA", nTemp/5f);
			}
			
			if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue("CHA_PA_4_6" , out nTemp ) && nTemp>0 )
			{
                GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQYQ", nTemp/5f);
			}
			if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue("CHA_AR_4_6" , out nTemp) && nTemp>0  )
			{
                GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQYg", nTemp/5f);
			}
			if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue("CHA_HU_4_10" , out nTemp ) && nTemp>0 )
			{
                GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQYw", nTemp/5f);
			}
			if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue("CHA_WI_4_2" , out nTemp ) && nTemp>0 )
			{
                GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQZA", nTemp/5f);
			}
			if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue("CHA_PR_4_9" , out nTemp ) && nTemp>0 )
			{
                GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQZQ", nTemp/5f);
			}

			// EACH UNION ACUIEVEMENT
			float unionEp1Count =0;  //240
			float animalCount = 0;//6

			float warrior = 0;//50
			float palandin = 0 ;//50
			float archer= 0 ;//50
			float hunter= 0 ; //50
			float wizard= 0 ; //50
			float priest= 0 ; //50
			
			// Scans all character definitions but counts only those whose Type is HERO. A hero is
			// counted once when its keyname has a tracked count above zero, whatever that count
			// is.
			BattleCharacterDefinition[] allCharacters =  LocalDatabase.Shared.GetDefinitions<BattleCharacterDefinition>();
			foreach (var cData in allCharacters)
			{
				if (cData.Type == BattleUnitType.HERO)
				{
					// Season and class tallies are independent. An EPISODE_1_4 hero of a listed
					// class adds to unionEp1Count and to its class counter, and an EPISODE_1_4
					// animal also adds to animalCount.
					if (cData.CreatedSeason == EpisodeSeasonType.EPISODE_1_4)
					{
						if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue(cData.keyname , out nTemp ) && nTemp>0 )
						{
							unionEp1Count++;
						}
						if (cData.Species == UnitSpecies.ANIMAL)
						{
							if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue(cData.keyname , out nTemp ) && nTemp>0 )
							{
								animalCount++;
							}
						}
					}

					// The else-if chain puts each hero in at most one class counter, and classes
					// outside the six listed are not tallied.
					if (cData.battleClass.unitClassType == UnitClassType.CLA_WARRIOR )
					{
						
						if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue(cData.keyname , out nTemp ) && nTemp>0 )
						{
							warrior++;
						}
					}
					
					else if (cData.battleClass.unitClassType == UnitClassType.CLA_PALADIN )
					{
						
						if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue(cData.keyname , out nTemp ) && nTemp>0 )
						{
							palandin++;
						}
					}
					
					else if (cData.battleClass.unitClassType == UnitClassType.CLA_ARCHER )
					{
						
						if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue(cData.keyname , out nTemp ) && nTemp>0 )
						{
							archer++;
						}
					}
					
					else if (cData.battleClass.unitClassType == UnitClassType.CLA_HUNTER )
					{
						
						if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue(cData.keyname , out nTemp ) && nTemp>0 )
						{
							hunter++;
						}
					}
					
					else if (cData.battleClass.unitClassType == UnitClassType.CLA_WIZARD )
					{
						
						if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue(cData.keyname , out nTemp ) && nTemp>0 )
						{
							wizard++;
						}
					}

					else if (cData.battleClass.unitClassType == UnitClassType.CLA_PRIEST )
					{
						
						if (playerTrackingData.PlayerTrackingList[trackingType].TryGetValue(cData.keyname , out nTemp ) && nTemp>0 )
						{
							priest++;
						}
					}
				}

			} // foreach


			// All eight totals are sent on every call, zeros included, each as a float counter
			// divided by a fixed total. Because the counters are floats the division keeps
			// fractions: 25 warriors give 25/50f = 0.5, and 3 animals give 3/6f = 0.5.
			GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQRQ" , unionEp1Count/240f);
			GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQRg" , animalCount/6f);
			GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQWg" , warrior/50f);
			GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQWw" , palandin/50f);
			GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQXA" , archer/50f);
			GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQXQ" , hunter/50f);
			GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQXg" , wizard/50f);
			GooglePlayManager.Shared.IncrementAchievement("CgkI1OWU560UEAIQXw" , priest/50f);
		}



	}
	

}
