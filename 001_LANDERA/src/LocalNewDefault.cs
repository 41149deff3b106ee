/*
 * Records in PlayerPrefs which LocalNewController types have already been seeded with a default
 * "old" list, so items the player already had are not flagged as new.
 * CheckAllTypeOfLocalNewControllerFileType walks every NewType. For each unseeded type it builds
 * the current owned or unlocked keys with GetDefaultArray, passes them to LocalNewController as
 * the old list and records the type name. The names are saved as JSON only when something changed.
 * The lazily created singleton loads the saved names once, in its constructor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Procurios.Public;

public class LocalNewDefault 
{
	private static LocalNewDefault _shared;
	
	/// <summary>
	/// PlayerPrefs key holding the JSON array of seeded type names.
	/// </summary>
	private const string kNEWLIST_DEFAULT = "newlist_default";
	
	/// <summary>
	/// Holds type names as produced by NewType.ToString(), which IsSaved matches against.
	/// </summary>
	private List<string> savedDefaultNewList;
	
	private LocalNewDefault()
	{
		savedDefaultNewList = LoadData();
	}
	
	public static LocalNewDefault Shared
	{
		get
		{
			if (_shared == null)
			{
				_shared = new LocalNewDefault();
			}
				
			return _shared;
		}
	}
	
	private List<string> LoadData()
	{
		List<string> localDefaultSavedList = new List<string>();
		
		string listString = PlayerPrefs.GetString(kNEWLIST_DEFAULT, null);
		if(string.IsNullOrEmpty(listString)) 
		{
			return localDefaultSavedList;
		}
		
		// The stored value must decode to an array; each element is cast to string by the foreach.
		foreach(string savedType in JSON.JsonDecode(listString) as System.Collections.ArrayList)
		{
			localDefaultSavedList.Add(savedType);
		}

		return localDefaultSavedList;
	}
	
	public void DeleteAllSaveFiles()
	{
		// Clearing and saving makes every type look unseeded, so the next check re-seeds all of
		// them from current data.
		savedDefaultNewList.Clear();
		
		SaveData();
	}
	
	private void SaveData()
	{
		// JsonEncode takes an ArrayList, hence the copy. An empty list is written as an empty
		// array rather than deleting the key.
		ArrayList arrayList = new ArrayList(savedDefaultNewList);
		
		string encodedEmptyJSON = JSON.JsonEncode( arrayList, false );
		
		PlayerPrefs.SetString(kNEWLIST_DEFAULT, encodedEmptyJSON);
	}
	
	public void CheckAllTypeOfLocalNewControllerFileType()
	{
		if(Config.IsDebug)
		{
			Debug.Log("CheckAllTypeOfLocalNewControllerFileType() Called");
		}
		
		bool isChanged = false;
		
		foreach (var newType in System.Enum.GetValues(typeof(LocalNewController.NewType)))
		{
			LocalNewController.NewType type = (LocalNewController.NewType)newType;
			
			// Rune and types without a file name are skipped before seeding, so they are never
			// recorded.
			if(type == LocalNewController.NewType.Rune) continue;
			
			if(LocalNewController.Shared.GetFileName(type) == null) continue;
			
			if(!IsSaved(type))
			{
				LocalNewController.Shared.SetOldList(type, GetDefaultArray(type));
				savedDefaultNewList.Add(type.ToString());
				
				isChanged = true;
			}
		}
		
		if(isChanged)
		{
			SaveData();
		}
	}
	
	private bool IsSaved(LocalNewController.NewType type)
	{
		return savedDefaultNewList.Contains(type.ToString());
	}
	
	private string[] GetDefaultArray(LocalNewController.NewType type)
	{
		List<string> returnList = new List<string>();
		
		switch(type)
		{
			case LocalNewController.NewType.Dialogue:
				// Dialogue, Collection and WeaponCollection take the source list itself rather
				// than filling a new one. ToArray at the end still returns a separate array.
				returnList = DialogueEventController.Shared.UnlockDialogueList;								
				break;
			
			case LocalNewController.NewType.Weapon:
				foreach(OwnedWeaponDefinition def in PlayerInfo.Shared.ownWeapons)
				{
					returnList.Add(def.keyname);
				}
				
				foreach(WeaponEnchantDefinition def in LocalDatabase.Shared.GetDefinitions<WeaponEnchantDefinition>())
				{
					// An enchant counts as already known once its unlock level is at or below the
					// player's level.
					if(def.unlockCondition <= PlayerInfo.Shared.Level)
					{
						returnList.Add(def.keyname);
					}
				}
				
				break;
				
			case LocalNewController.NewType.Ring:
				foreach(OwnedRingDefinition def in PlayerInfo.Shared.ownRings)
				{
					returnList.Add(def.keyname);
				}
				break;
					
			case LocalNewController.NewType.Quest:
				foreach(QuestEventData def in PlayerInfo.Shared.quest)
				{
					if(def == null) continue;
					if(def.remainTime > 0) continue; // 아직 new 처리를 하지 않는 퀘스트
					
					returnList.Add(def.ID);
				}
				
				break;
			
			case LocalNewController.NewType.Unit:
				foreach(BattleUnitDefinition def in PlayerInfo.Shared.ownUnits)
				{
					returnList.Add(def.key);
				}
				break;
			
			// 현재 new를 쓰지 않습니다
			case LocalNewController.NewType.Rune:
				break;
			
			case LocalNewController.NewType.Collection:
				returnList = CollectionData.Get().UnitIDList;
				break;
			
			case LocalNewController.NewType.WeaponCollection:
				returnList = WeaponCollectionData.Get().WeaponIDList;
				break;
			
			case LocalNewController.NewType.IllustCollection:
				returnList = new List<string>();
				break;
			
			case LocalNewController.NewType.CutsceneViewer:				
				returnList = new List<string>();
				CutsceneViewerInnerDefinition[] defs = LocalDatabase.Shared.GetDefinitions<CutsceneViewerInnerDefinition>();
				
				// A viewer entry is seeded as old only when every cutscene in its list is already
				// in PlayerCutsceneData. One unseen cutscene leaves it out, and a key already
				// added is not added twice.
				for(int i = 0, iend = defs.Length; i < iend; i++)
				{
					bool shouldListAdd = false;
					
					foreach(string cutsceneKeyname in defs[i].CutsceneList)
					{
						if(!PlayerCutsceneData.Contains(cutsceneKeyname))
						{
							shouldListAdd = true;
							break;
						}
					}
					
					if(!shouldListAdd && !returnList.Contains(defs[i].GetDefinitionKeyName()))
					{
						returnList.Add(defs[i].GetDefinitionKeyName());
					}
				}
				break;
			
			case LocalNewController.NewType.Costume:
				foreach(OwnedCostumeDefinition def in PlayerInfo.Shared.ownCostumes)
				{
					returnList.Add(def.ID);
				}
				break;
			
		}
		
		return returnList.ToArray();
	}
}
