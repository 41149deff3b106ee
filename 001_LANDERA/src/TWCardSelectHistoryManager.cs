/*
 * Fills a fixed set of history entries from a definitions array and runs one shared description
 * panel that hides itself after two seconds. Entries call SetHistoryDesc when tapped, and Update
 * counts time only while the panel is active.
 */
using UnityEngine;

public class TWCardSelectHistoryManager : MonoBehaviour {

    [SerializeField] private TWCardSelectHistoryItem[] _items;
    [SerializeField] private GameObject _goDesc;
    [SerializeField] private tk2dTextMesh _txtDesc;

    private float _elapsedTime;
    private float _descTime = 2f;
    /// <summary>
    /// Entries beyond the end of defs are deactivated. With more defs than entries, the extra defs
    /// are not shown.
    /// </summary>
    public void Set(GuardianUpgradeDefinition[] defs)
    {
        for (int i = 0; i < _items.Length; i++)
        {
            if ( i < defs.Length )
            {
                _items[i].gameObject.SetActive(true);
                _items[i].Set(this, defs[i]);
            }
            else
            {
                _items[i].gameObject.SetActive(false);
            }
        }
    }
	void Start () {
        _goDesc.SetActive(false);
	}

    void Update()
    {
        if ( _goDesc.activeSelf )
        {
            _elapsedTime += Time.deltaTime;
            if (_elapsedTime >= _descTime)
                BtnDescHide();
        }
    }

    public void SetHistoryDesc(GuardianUpgradeDefinition def)
    {
        foreach(TWCardSelectHistoryItem item in _items)
        {
            item.SetSelected(false);
        }
        _goDesc.SetActive(true);
        // Resetting the timer on every tap restarts the countdown, so a tap at 1.5 seconds keeps
        // the panel open for two more seconds.
        _elapsedTime = 0;
        _txtDesc.text = TextLocaleDefinition.GetCurrentLocaleText(def.desc);
    }

    void BtnDescHide()
    {
        foreach (TWCardSelectHistoryItem item in _items)
        {
            item.SetSelected(false);
        }
        _goDesc.SetActive(false);
    }
}
