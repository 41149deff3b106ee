/*
 * Holds the three cells of one grid row, fills or hides each cell by slot, and highlights the cell
 * whose index matches the selection.
 */
using UnityEngine;

public class HeroSelectUIItemContainer : MonoBehaviour
{
    [SerializeField] private HeroSelectUIItem[] _items;

    private HeroSelectUI _manager;
    
    public void Init(HeroSelectUI manager)
    {
        _manager = manager;
    }

    public void Set(BattleCharacterDefinition def, int i, int idx) 
    {
        if (i < _items.Length)
        {
            _items[i].gameObject.SetActive(true);
            _items[i].Set(_manager, def, idx);
        }
    }

    public void SetEmpty(int idx)
    {
        if (idx < _items.Length)
        {
            _items[idx].gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Compares each cell's stored list index with the selected one, clearing every other
    /// highlight.
    /// </summary>
    public void SetSelected(int selectedIdx)
    {
        for (var i = 0; i < _items.Length; i++)
            if (_items[i].index == selectedIdx) _items[i].SetSelected(true);
            else _items[i].SetSelected(false);
    }
}
