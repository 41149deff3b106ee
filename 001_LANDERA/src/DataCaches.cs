/*
 * Keeps process-wide caches of definition arrays loaded from LocalDatabase, one array per
 * definition type. It also holds two hero views derived from those arrays, plus the last chapter
 * and stage result. Get<T> loads a type on first request and serves the stored array afterwards,
 * while Purge<T> drops one type so the next Get reloads it. AllHeroList filters the cached
 * BattleCharacterDefinition array, and CharacterDefByClass groups that filtered list by unit
 * class. PurgeAll clears everything, including both derived views, which are otherwise built only
 * once.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public static class DataCaches
{
    /// <summary>
    /// Maps each definition Type to its T[] array; entries are added only by Cache&lt;T&gt; and
    /// removed by Purge&lt;T&gt; or PurgeAll.
    /// </summary>
    static Hashtable _hash = new Hashtable();        

    public static string LastChapterId = string.Empty;
    public static string LastStageId = string.Empty;
    public static ECHAPTER_TYPE LastChapterType = ECHAPTER_TYPE.NONE;
    public static bool LastSuccess = false;

	public static bool ExistStageReward = false;

    public static void PurgeAll()
    {
        _hash.Clear();

        if(_characterDefByClass != null) _characterDefByClass.Clear();
        _characterDefByClass = null;

        // Nulling the hero list makes AllHeroList rebuild on its next read;
        // Purge<BattleCharacterDefinition> alone leaves it as it was.
        _allHeroList = null;   

        LastChapterId = string.Empty;
        LastStageId = string.Empty;
        LastChapterType = ECHAPTER_TYPE.NONE;
        LastSuccess = false;
    }

    public static void Purge<T>() where T : IKeyDefinitionData
    {
        if(_hash.ContainsKey(typeof(T)) == true)
            _hash.Remove(typeof(T));
    }
    
    static void Cache<T>() where T : IKeyDefinitionData
    {
        // Always queries LocalDatabase, even when the type is already stored, in which case the
        // existing entry is replaced.
        T[] resultContainer = LocalDatabase.Shared.GetDefinitions<T>();

        if(_hash.ContainsKey(typeof(T)) == false)
        {
            _hash.Add(typeof(T), resultContainer);
        }
        else
        {
            _hash[typeof(T)] = resultContainer;
        }
    }

    public static T[] Get<T>() where T : IKeyDefinitionData
    {
        if(_hash.ContainsKey(typeof(T)) == false)
            Cache<T>();

        return _hash[typeof(T)] as T[];
    }

    static BattleCharacterDefinition[] _allHeroList;
    public static BattleCharacterDefinition[] AllHeroList
    {
        get
        {
            if(_allHeroList == null)
            {
                // Two passes: the first counts HERO entries so the array can be sized exactly, and
                // the second copies them in source order; for example, 5 definitions with heroes
                // at indexes 1 and 4 give a 2-element array.
                BattleCharacterDefinition[] tmp = DataCaches.Get<BattleCharacterDefinition>();
                
                int num = tmp.Length;
                int cnt = 0;
                for(int i=0; i<num; ++i)
                {
                    if(tmp[i].Type == BattleUnitType.HERO)
                    {
                        ++cnt;
                    }
                }

                _allHeroList = new BattleCharacterDefinition[cnt];
                int arrCnt = 0;
                for(int i=0; i<num; ++i)
                {
                    if(tmp[i].Type == BattleUnitType.HERO)
                    {
                        _allHeroList[arrCnt++] = tmp[i];
                    }
                }
            }
            
            return _allHeroList;
        }
    }

    static Dictionary<UnitClassType, List<BattleCharacterDefinition>> _characterDefByClass;
    public static Dictionary<UnitClassType, List<BattleCharacterDefinition>> CharacterDefByClass
    {
        get
        {            
            if(_characterDefByClass == null)
                _characterDefByClass = new Dictionary<UnitClassType, List<BattleCharacterDefinition>>();

            // An empty dictionary is treated as not yet built, so with zero heroes it is rescanned
            // on every read.
            if(_characterDefByClass.Count == 0)
            {
                // Reading AllHeroList.Length in the initializer builds _allHeroList before the
                // loop indexes that field directly.
                for(int i=0, cnt=AllHeroList.Length ; i<cnt; ++i)
                {
                    if(_characterDefByClass.ContainsKey(_allHeroList[i].battleClass.unitClassType) == false)
                    {
                        _characterDefByClass.Add(_allHeroList[i].battleClass.unitClassType, new List<BattleCharacterDefinition>());
                    }

                    _characterDefByClass[_allHeroList[i].battleClass.unitClassType].Add(_allHeroList[i]);
                }
            }

            return _characterDefByClass;
        }
    }
}
