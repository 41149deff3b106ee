/*
 * Shows one past upgrade as an icon with its level. Tapping it asks the manager to show that
 * upgrade's description, then highlights this entry.
 */
using UnityEngine;

public class TWCardSelectHistoryItem : MonoBehaviour {

    [SerializeField] private tk2dSprite _sprBlock;
    [SerializeField] private tk2dSprite _sprSelected;
    [SerializeField] private tk2dTextMesh _txtLevel;

    [HideInInspector] public TWCardSelectHistoryManager manager;
    [HideInInspector] public GuardianUpgradeDefinition guardianDefinition;
    public void Set(TWCardSelectHistoryManager mng, GuardianUpgradeDefinition def)
    {
        manager = mng;
        guardianDefinition = def;
        _sprBlock.SetSprite(def.icon);
        _txtLevel.text = string.Format("{0}",def.level);
    }

    public void SetSelected(bool isSelected)
    {
        _sprSelected.renderer.enabled = isSelected;
    }

    /// <summary>
    /// The manager clears every highlight before showing the text, so this entry's highlight must
    /// be turned on after that call.
    /// </summary>
    void BtnInfo()
    {
        manager.SetHistoryDesc(guardianDefinition);
        _sprSelected.renderer.enabled = true;
    }

	void Start () {
        _sprSelected.renderer.enabled = false;
	}
}
