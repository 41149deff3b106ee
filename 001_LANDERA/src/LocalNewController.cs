/*
 * Tracks which IDs the player has already seen in each content category; any ID missing from its
 * category's set counts as new. Each set is saved in PlayerPrefs as a JSON array under a fixed
 * key, read once when the singleton is built, and written again by the methods that change a set.
 * SaveData raises OnChange so listeners can refresh their new-item markers. IsNew(NewType)
 * combines these sets with live player, database and tracking state into one flag per category.
 * Friend, Oven and Message have no set and no key: they are checked only from live state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Procurios.Public;

public class LocalNewController
{
    /// <summary>
    /// Each constant is a PlayerPrefs key, chosen through GetFileName; renaming one makes the saved
    /// set under the old key unreachable.
    /// </summary>
    const string _kDIALOGUE_FILE = "newdialogue";
    const string _kUNIT_FILE = "newunit";
    const string _kWEAPON_FILE = "newweapon";
    const string _kRING_FILE = "newring";
    const string _kQUEST_FILE = "newquest";
    const string _kRUNE_FILE = "newrune";
    const string _kCOLLECTION_FILE = "newCollection";
    const string _kWEAPON_COLLECTION_FILE = "newWeaponCollection";
    const string _kILLUST_COLLECTION_FILE = "newIllustCollection";
    const string _kHERO_STORY_FILE = "newHeroStory";
    const string _kCUTSCENE_VIEWER_FILE = "newCutsceneViewer";
    const string _kCOSTUME_FILE = "newcostume";

    static LocalNewController _shared;

    /// <summary>
    /// These start empty, then the constructor replaces each with the set loaded from PlayerPrefs.
    /// </summary>
    HashSet<string> _oldDialogueSet = new HashSet<string>();
    HashSet<string> _oldUnitSet = new HashSet<string>();
    HashSet<string> _oldWeaponSet = new HashSet<string>();
    HashSet<string> _oldRingSet = new HashSet<string>();
    HashSet<string> _oldQuestSet = new HashSet<string>();
    HashSet<string> _oldRuneSet = new HashSet<string>();
    HashSet<string> _oldCollectionSet = new HashSet<string>();
    HashSet<string> _oldWeaponCollectionSet = new HashSet<string>();
    HashSet<string> _oldIllustCollectionSet = new HashSet<string>();
    HashSet<string> _oldHeroStorySet = new HashSet<string>();
    HashSet<string> _oldCutsceneViewerSet = new HashSet<string>();
    HashSet<string> _oldCostumeSet = new HashSet<string>();

    /// <summary>
    /// Friend, Oven and Message have no set or key, so GetSet and GetFileName return null for them,
    /// and only IsNew(NewType) handles them.
    /// </summary>
    public enum NewType
    {
        Unit,
        Weapon,
        Quest,
        Dialogue,
        Rune,
        Friend,
        Oven,
        Message,
        Collection,
        WeaponCollection,
        IllustCollection,
        HeroStory,
        CutsceneViewer,
        Costume,
        Ring,
    }

    /// <summary>
    /// Raised by SaveData and Refresh; AddOldListNoAlert writes to PlayerPrefs without raising it.
    /// </summary>
    public event VoidDelegate OnChange;

    public static LocalNewController Shared
    {
        get
        {
            if (_shared == null)
                _shared = new LocalNewController();
            return _shared;
        }
    }

    /// <summary>
    /// Loads each category's saved set once; later changes are kept in these fields and written
    /// back by the methods below.
    /// </summary>
    LocalNewController()
    {
        _oldDialogueSet = LoadData(NewType.Dialogue);
        _oldQuestSet = LoadData(NewType.Quest);
        _oldUnitSet = LoadData(NewType.Unit);
        _oldWeaponSet = LoadData(NewType.Weapon);
        _oldRingSet = LoadData(NewType.Ring);
        _oldRuneSet = LoadData(NewType.Rune);
        _oldCollectionSet = LoadData(NewType.Collection);
        _oldWeaponCollectionSet = LoadData(NewType.WeaponCollection);
        _oldIllustCollectionSet = LoadData(NewType.IllustCollection);
        _oldHeroStorySet = LoadData(NewType.HeroStory);
        _oldCutsceneViewerSet = LoadData(NewType.CutsceneViewer);
        _oldCostumeSet = LoadData(NewType.Costume);
    }

    /// <summary>
    /// Empties and saves every category one at a time, so OnChange fires once for each of the
    /// twelve saved categories.
    /// </summary>
    public void PurgeAll()
    {
        _oldDialogueSet.Clear();
        SaveData(NewType.Dialogue, _oldDialogueSet);

        _oldQuestSet.Clear();
        SaveData(NewType.Quest, _oldQuestSet);

        _oldUnitSet.Clear();
        SaveData(NewType.Unit, _oldUnitSet);

        _oldWeaponSet.Clear();
        SaveData(NewType.Weapon, _oldWeaponSet);

        _oldRingSet.Clear();
        SaveData(NewType.Ring, _oldRingSet);

        _oldRuneSet.Clear();
        SaveData(NewType.Rune, _oldRuneSet);

        _oldCollectionSet.Clear();
        SaveData(NewType.Collection, _oldCollectionSet);

        _oldWeaponCollectionSet.Clear();
        SaveData(NewType.WeaponCollection, _oldWeaponCollectionSet);

        _oldIllustCollectionSet.Clear();
        SaveData(NewType.IllustCollection, _oldIllustCollectionSet);

        _oldHeroStorySet.Clear();
        SaveData(NewType.HeroStory, _oldHeroStorySet);

        _oldCutsceneViewerSet.Clear();
        SaveData(NewType.CutsceneViewer, _oldCutsceneViewerSet);

        _oldCostumeSet.Clear();
        SaveData(NewType.Costume, _oldCostumeSet);
    }

    /// <summary>
    /// Returns the live field and not a copy, so a caller that adds to it changes the state
    /// directly, without saving it.
    /// </summary>
    public HashSet<string> GetSet(NewType type)
    {
        switch (type)
        {
            case NewType.Dialogue:
                return _oldDialogueSet;
            case NewType.Weapon:
                return _oldWeaponSet;
            case NewType.Ring:
                return _oldRingSet;
            case NewType.Quest:
                return _oldQuestSet;
            case NewType.Unit:
                return _oldUnitSet;
            case NewType.Rune:
                return _oldRuneSet;
            case NewType.Collection:
                return _oldCollectionSet;
            case NewType.WeaponCollection:
                return _oldWeaponCollectionSet;
            case NewType.IllustCollection:
                return _oldIllustCollectionSet;
            case NewType.HeroStory:
                return _oldHeroStorySet;
            case NewType.CutsceneViewer:
                return _oldCutsceneViewerSet;
            case NewType.Costume:
                return _oldCostumeSet;
            default:
                return null;
        }
    }

    /// <summary>
    /// Maps each category to its PlayerPrefs key, and returns null for the three categories that
    /// are not saved.
    /// </summary>
    public string GetFileName(NewType type)
    {
        switch (type)
        {
            case NewType.Dialogue:
                return _kDIALOGUE_FILE;
            case NewType.Weapon:
                return _kWEAPON_FILE;
            case NewType.Ring:
                return _kRING_FILE;
            case NewType.Quest:
                return _kQUEST_FILE;
            case NewType.Unit:
                return _kUNIT_FILE;
            case NewType.Rune:
                return _kRUNE_FILE;
            case NewType.Collection:
                return _kCOLLECTION_FILE;
            case NewType.WeaponCollection:
                return _kWEAPON_COLLECTION_FILE;
            case NewType.IllustCollection:
                return _kILLUST_COLLECTION_FILE;
            case NewType.HeroStory:
                return _kHERO_STORY_FILE;
            case NewType.CutsceneViewer:
                return _kCUTSCENE_VIEWER_FILE;
            case NewType.Costume:
                return _kCOSTUME_FILE;
            default:
                return null;
        }
    }

    //아이템 정렬할 때 오래된 리스트를 초기화한다.
    public void SetOldList(NewType type, params string[] ids)
    {
        // Replaces the whole set with ids and always saves, even when nothing changed; type must
        // be one whose GetSet result is not null.
        HashSet<string> list = GetSet(type);
        list.Clear();
        foreach (string id in ids)
            list.Add(id);
        SaveData(type, list);
    }

    //아이템 정렬할 때 lv 변경 등에 따라 오래된 리스트를 추가한다.
    public void AddOldList(NewType type, params string[] ids)
    {
        HashSet<string> list = GetSet(type);
        // Saves, and so raises OnChange, only when at least one ID was not in the set already.
        bool needSave = false;
        foreach (string id in ids)
        {
            if (!list.Contains(id))
            {
                needSave = true;
                list.Add(id);
            }
        }

        if (needSave)
            SaveData(type, list);
    }

    /// <summary>
    /// Adds any missing IDs and writes the same JSON that SaveData writes, but always writes and
    /// never raises OnChange, so listeners are not told.
    /// </summary>
    public void AddOldListNoAlert(NewType type, params string[] ids)
    {
        HashSet<string> list = GetSet(type);
        foreach (string id in ids)
            if (!list.Contains(id))
                list.Add(id);

        string[] temp = new string[list.Count];
        list.CopyTo(temp);
        ArrayList tempArr = new ArrayList(temp);
        PlayerPrefs.SetString(GetFileName(type), Procurios.Public.JSON.JsonEncode(tempArr, false));
    }

    //아이템 정렬할 때 lv 변경 등에 따라 오래된 리스트를 삭제한다.
    public void RemoveOldList(NewType type, params string[] ids)
    {
        // IDs that are not in the set are ignored; the set is saved and OnChange raised even if
        // nothing was removed.
        HashSet<string> list = GetSet(type);
        foreach (string id in ids)
        {
            if (list.Contains(id))
                list.Remove(id);
        }

        SaveData(type, list);
    }

    /// <summary>
    /// Unseen means new: an ID becomes not new only once one of the methods above adds it.
    /// </summary>
    public bool IsNew(NewType type, string id)
    {
        HashSet<string> list = GetSet(type);
        return !list.Contains(id);
    }

    /// <summary>
    /// Copies the set into an array so it can be JSON-encoded as an ArrayList, then raises OnChange
    /// after the write.
    /// </summary>
    void SaveData(NewType type, HashSet<string> list)
    {
        string[] temp = new string[list.Count];
        list.CopyTo(temp);
        ArrayList tempArr = new ArrayList(temp);
        PlayerPrefs.SetString(GetFileName(type), Procurios.Public.JSON.JsonEncode(tempArr, false));
        if (OnChange != null)
            OnChange();
    }

    public void Refresh()
    {
        if (OnChange != null)
            OnChange();
    }

    /// <summary>
    /// A missing or empty key gives an empty set, so on first run everything counts as new.
    /// </summary>
    public HashSet<string> LoadData(NewType type)
    {
        HashSet<string> list = new HashSet<string>();
        string value = PlayerPrefs.GetString(GetFileName(type), null);
        if (string.IsNullOrEmpty(value))
            return list;
        // Each decoded element is read as a string; the JSON is the array of strings that SaveData
        // writes.
        ArrayList tempArr = Procurios.Public.JSON.JsonDecode(value) as ArrayList;
        foreach (string oldData in tempArr)
            list.Add(oldData);
        return list;
    }

    /// <summary>
    /// Looks at the unlocked dialogues whose category equals sister_id, and returns true at the
    /// first one that has not been seen.
    /// </summary>
    public bool IsNew_Sister(string sister_id)
    {
        for (int i = 0; i < DialogueEventController.Shared.UnlockDialogueList.Count; ++i)
        {
            DialogueCategoryData data = DialogueCategoryData.GetValueByDialogueId(DialogueEventController.Shared.UnlockDialogueList[i]);
            if (null != data && data.Category == sister_id)
            {
                bool isNew = IsNew(NewType.Dialogue, DialogueEventController.Shared.UnlockDialogueList[i]);
                if (isNew) return true;
            }
        }

        return false;
    }

    ///<summary>
    /// 정해진 타입별로 체크
    ///</summary>
    public bool IsNew(NewType type)
    {
        switch (type)
        {
            // New when there are pending friend requests or the new-request flag is set.
            case NewType.Friend:
                {
                    if (PlayerInfo.Shared == null)
                        return false;
                    if (PlayerInfo.Shared.requestDataList.Count > 0 || PlayerInfo.Shared.HasNewRequest)
                        return true;
                }
                break;
            // Dialogues whose ID contains SISDOG are skipped unless the player has the SIS_DOG
            // sister, so they cannot raise the flag early.
            case NewType.Dialogue:
                {
                    foreach (var dialogue in DialogueEventController.Shared.UnlockDialogueList)
                    {
                        if (!PlayerSisterData.ContainsSisterKey("SIS_DOG"))
                        {
                            if (dialogue.Contains("SISDOG"))
                            {
                                continue;
                            }
                        }
                        bool isNew = IsNew(type, dialogue);
                        if (isNew)
                            return true;
                    }
                }
                return false;
            // New when an owned weapon has not been seen, or when an enchant definition is
            // unlocked at the player's level, for example unlockCondition 10 at Level 12, and has
            // not been seen.
            case NewType.Weapon:
                {
                    if (PlayerInfo.Shared == null)
                        return false;
                    foreach (var weapon in PlayerInfo.Shared.ownWeapons)
                    {
                        bool isNew = IsNew(type, weapon.keyname);
                        if (isNew)
                            return true;
                    }
                    foreach (var definition in LocalDatabase.Shared.GetDefinitions<WeaponEnchantDefinition>())
                    {
                        if (definition.unlockCondition <= PlayerInfo.Shared.Level)
                        {
                            bool isNew = IsNew(type, definition.keyname);
                            if (isNew)
                                return true;
                        }
                    }
                }
                break;
            case NewType.Ring:
                {
                    if (PlayerInfo.Shared == null)
                        return false;
                    foreach (var ring in PlayerInfo.Shared.ownRings)
                    {
                        bool isNew = IsNew(type, ring.keyname);
                        if (isNew)
                            return true;
                    }
                }
                break;
            // Quests that are still waiting on a timer are skipped; any other quest counts if it
            // is unseen or can be cleared.
            case NewType.Quest:
                {
                    if (PlayerInfo.Shared == null) return false;
                    foreach (var quest in PlayerInfo.Shared.quest)
                    {
                        if (quest == null) continue; // 몇몇 상황에서 널이 넘어오는 경우 발생.
                        if (quest.remainTime > 0f) continue; // 시간을 기다려야하는 퀘스트는 무시

                        bool isNew = IsNew(type, quest.ID);
                        if (isNew || QuestEventManager.Inst.IsClear(quest.ID))
                            return true;
                    }
                }
                break;
            case NewType.Unit:
                {
                    if (PlayerInfo.Shared == null)
                        return false;
                    foreach (var hero in PlayerInfo.Shared.ownUnits)
                    {
                        bool isNew = IsNew(type, hero.key);
                        if (isNew)
                            return true;
                    }
                }
                break;
            // New when something is baking and its remaining time has dropped below zero.
            case NewType.Oven:
                {
                    if (PlayerInfo.Shared == null)
                        return false;
                    if (!string.IsNullOrEmpty(PlayerInfo.Shared.BakingID) && PlayerInfo.Shared.bakingRemainTime < 0.0f)
                        return true;
                }
                break;
            // New when any mail definitions are loaded or the new-mail flag is set.
            case NewType.Message:
                {
                    if (LocalDatabase.Shared.GetDefinitions<MailData>().Length > 0 || PlayerInfo.Shared.HasNewMail)
                        return true;
                }
                break;
            // Compares counts only: 8 seen IDs against 10 unit IDs gives true, whichever IDs they
            // are.
            case NewType.Collection:
                {
                    if (GetSet(NewType.Collection).Count < CollectionData.Get().UnitIDList.Count)
                        return true;
                }
                break;
            case NewType.WeaponCollection:
                {
                    if (GetSet(NewType.WeaponCollection).Count < WeaponCollectionData.Get().WeaponIDList.Count)
                        return true;
                }
                break;
            case NewType.IllustCollection:
                {
                    if (GetSet(NewType.IllustCollection).Count < CollectionData.Get().IllustIDList.Count)
                        return true;
                }
                break;
            // New when any hero story category has a reward to claim.
            case NewType.HeroStory:
                foreach (var definition in DataCaches.Get<HeroStoryCategoryDefinition>()) // DB HeroStoryCategory
                    if (definition.HasReward())
                        return true;
                break;
            // New when any cutscene in the ordered list is still unwatched.
            case NewType.CutsceneViewer:
                var orderedSceneList = CutsceneViewerDefinition.GetOrderedList();

                foreach (var item in orderedSceneList) // DB CutsceneViewer
                    if (item.HasNew()) // 미시청 리스트에 존재
                        return true;

                break;
            // Rune check in two passes over the passive definitions: the first over Passives for
            // NORMAL passives, the second over all database definitions for ULTIMATE passives. The
            // searching data is initialised again before each pass.
            case NewType.Rune:
                PassiveSkillDefinition.InitSearchingData();
                PassiveSkillDefinition.RefreshCollectionData();
                for (int i = 0, end = PassiveSkillDefinition.Passives.Length; i < end; ++i)
                {
                    PassiveSkillDefinition rType = PassiveSkillDefinition.Passives[i];

                    if (PassiveSkillDefinition.AlreadyChecked(rType.Id) == true)
                        continue;

                    PassiveSkillDefinition passiveToCheck = null;
                    bool valid = false;
                    PassiveSkillDefinition.FindValidPassive(rType, ref passiveToCheck, ref valid);

                    if (null == passiveToCheck)
                        continue;
                    if (valid == false || passiveToCheck.Type != PassiveSkillDefinition.ETYPE.NORMAL)
                        continue;
                    // A passive that is already unlocked is marked seen in memory only, without a
                    // save, and counts as new only when its next level exists, is available and is
                    // still locked.
                    if (PassiveSkillDefinition.PassiveUnlockData.Inst.IsUnlocked(passiveToCheck.Id))
                    {
                        HashSet<string> collectedList = GetSet(type);
                        if (false == collectedList.Contains(passiveToCheck.Id))
                            collectedList.Add(passiveToCheck.Id);

                        PassiveSkillDefinition pNextType;
                        if (false == PassiveSkillDefinition.TryGetNextPassive(passiveToCheck, out pNextType))
                            continue;
                        if (pNextType == null || PassiveSkillDefinition.IsAvailable(pNextType) == false)
                            continue;

                        if (false == PassiveSkillDefinition.PassiveUnlockData.Inst.IsUnlocked(pNextType.Id))
                            return true;
                        continue;
                    }

                    // A locked passive above level 1 counts as new at once; at level 1 it counts
                    // only if it has not been seen.
                    if (passiveToCheck.Level != 1)
                        return true;
                    if (true == IsNew(type, passiveToCheck.Id))
                        return true;
                }
                // The second pass applies the same rules as the first, but only to ULTIMATE
                // passives.
                PassiveSkillDefinition.InitSearchingData();
                foreach (PassiveSkillDefinition rType in LocalDatabase.Shared.GetDefinitions<PassiveSkillDefinition>())
                {
                    if (PassiveSkillDefinition.AlreadyChecked(rType.Id) == true)
                        continue;

                    PassiveSkillDefinition passiveToCheck = null;
                    bool valid = false;
                    PassiveSkillDefinition.FindValidPassive(rType, ref passiveToCheck, ref valid);

                    if (null == passiveToCheck)
                        continue;
                    if (valid == false || passiveToCheck.Type != PassiveSkillDefinition.ETYPE.ULTIMATE)
                        continue;
                    // As in the first pass, the ID is added to the live Rune set without SaveData,
                    // so it is lost unless something later saves the set.
                    if (PassiveSkillDefinition.PassiveUnlockData.Inst.IsUnlocked(passiveToCheck.Id))
                    {
                        HashSet<string> collectedList = GetSet(type);
                        if (false == collectedList.Contains(passiveToCheck.Id))
                            collectedList.Add(passiveToCheck.Id);

                        PassiveSkillDefinition pNextType;
                        if (false == PassiveSkillDefinition.TryGetNextPassive(passiveToCheck, out pNextType))
                            continue; // Level.MAX일 때 false
                        if (pNextType == null || PassiveSkillDefinition.IsAvailable(pNextType) == false )
                            continue;

                        if (false == PassiveSkillDefinition.PassiveUnlockData.Inst.IsUnlocked(pNextType.Id))
                            return true;
                        continue;
                    }


                    // Same rule as the first pass: a locked passive above level 1 is always new,
                    // and a level 1 one is new only if it is unseen.
                    if (passiveToCheck.Level != 1)
                        return true;
                    if (true == IsNew(type, passiveToCheck.Id))
                        return true;
                }
                return false;
            // New when any owned costume has not been seen.
            case NewType.Costume:
                if (PlayerInfo.Shared == null)
                    return false;

                foreach (var costume in PlayerInfo.Shared.ownCostumes)
                {
                    bool isNew = IsNew(type, costume.ID);
                    if (isNew)
                        return true;
                }
               
                break;
            default:
                break;
        }
        return false;
    }

    /// <summary>
    /// Checks the GET_HERO tracking count for key against value: value 3 with count 5 gives true,
    /// and a missing key gives false.
    /// </summary>
    bool CheckCondition(string key, int value)
    {
        PlayerTrackingType type = PlayerTrackingType.GET_HERO;
        PlayerTrackingData playerTracker = PlayerTrackingData.Get();

        int num = -1;

        if (
            playerTracker.PlayerTrackingList.ContainsKey(type)
            && playerTracker.PlayerTrackingList[type].TryGetValue(key, out num)
            && value <= num // 추적하는 숫자가 컨디션보다 크거나 같으면
            )
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the tracked GET_HERO count for classKey, or 0 when nothing is tracked.
    /// </summary>
    int GetAllHeroes(string classKey)
    {
        PlayerTrackingType type = PlayerTrackingType.GET_HERO;
        PlayerTrackingData playerTracker = PlayerTrackingData.Get();

        int num = -1;
        if (
            playerTracker.PlayerTrackingList.ContainsKey(type)
            && playerTracker.PlayerTrackingList[type].TryGetValue(classKey, out num)
            )
        {
            return num;
        }
        return 0;
    }
}
