/*
 * Groups a fixed set of unit cards into one row. Init styles and hides every card, Set fills and
 * shows one card by slot index, and ReloadUnitInfo refreshes only the cards that are currently
 * shown.
 */
using UnityEngine;
using System.Collections.Generic;

public class PartySelectUIItem : MonoBehaviour
{
    private int _index;

    public int Index
    {
        get { return _index; }
        set { _index = value; }
    }

    public List<PartySelectUIUnitInfo> _infos;

    [System.NonSerialized]
    public PartySelectUI _manager;


    public void Init(PartySelectUIUnitInfo.ELAYER_TYPE type)
    {
        foreach (var item in _infos)
        {
            item.SetLayer(type);
            item.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// idx is not range-checked, so it must be below _infos.Count. The manager is copied onto the
    /// card before its Set runs, because the card's Set reads _manager.
    /// </summary>
    public PartySelectUIUnitInfo Set(int idx, BattleUnitDefinition definition)
    {
        PartySelectUIUnitInfo unitInfo = _infos[idx];
        unitInfo.gameObject.SetActive(true);
        unitInfo._manager = _manager;
        unitInfo.Set(definition);

        return unitInfo;
    }

    public void Dispose()
    {
        DestroyImmediate(this.gameObject);
    }

    void OnDestroy()
    {
        _infos.Clear();
        _manager = null;
    }

    public void ReloadUnitInfo()
    {
        int count = _infos.Count;
        for (int i = 0; i < count; ++i)
        {
            // Hidden cards may never have been given a definition, and Reload dereferences it.
            if (_infos[i].gameObject.activeSelf == true)
                _infos[i].Reload();
        }
    }
}
