/*
 * Holds a row of unit items: Init gives each item the editor manager, and SetItem fills slot i,
 * ignoring any slot past the array's end.
 */
using UnityEngine;

/**
 * 유닛 아이템 하나의 컨테이너
 * **/

public class PresetEditorUnitItemContainer : MonoBehaviour {

	public PresetEditorUnitItem[] _items;

	public void Init(PresetEditorUI manager)
	{
		foreach(var item in _items)
		{
			item.SetManager(manager);
		}
	}

	public void SetItem( BattleUnitDefinition def, int i, int idx )
	{
		if( i < _items.Length )
			_items[i].Init(def, idx);
	}
}
