/*
 * One row of unit slots in the PvP waves party select. Init hides every slot, and Set fills slot
 * idx with a unit and passes on the shared manager. The lock methods mark slots that hold the same
 * character under a different definition.
 */
using UnityEngine;
using System.Collections.Generic;

public class PvPWavesUIItem : MonoBehaviour {

	private int _index;
	public int Index
	{
		get {
			return _index;
		}
		set {
			_index = value;
		}
	}
	[System.NonSerialized]
	public PvPWavesPartySelect _manager;
	public List<PvPWavesUIItemUnitInfo> _infos;

	public void Init()
	{
		foreach( PvPWavesUIItemUnitInfo info in _infos )
		{
			info.gameObject.SetActive(false);
		}
	}

	public PvPWavesUIItemUnitInfo Set(int idx, BattleUnitDefinition definition, bool isLock = false)
	{
		// idx must be a valid index into _infos.
		PvPWavesUIItemUnitInfo info = _infos[idx];
		info.gameObject.SetActive(true);

		info._manager = _manager;
		info.Set(definition);
		info.IsLock = isLock;

		return info;
	}

    public void ClearLock()
    {
        foreach (PvPWavesUIItemUnitInfo info in _infos)
        {
            info.IsLock = false;
        }
    }

    public void CheckDuplicateLock(BattleUnitDefinition unit)
    {
        foreach (PvPWavesUIItemUnitInfo info in _infos)
        {
            // Locks slots with the same characterKey but a different key. The given unit's own
            // slot and slots with no definition are left unchanged.
            if (info._unitDefinition != null &&  unit.key != info._unitDefinition.key &&
                unit.characterKey == info._unitDefinition.characterKey)
            {
                info.IsLock = true;
            }
        }
    }
}
