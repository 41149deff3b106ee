/*
 * Fills a description with the localized text and the costume limit increase from global settings.
 * On press, it asks the owning CostumeManageUI to send the inventory-increase request.
 */
using UnityEngine;

public class CostumeIncreaseInventory : MonoBehaviour
{
    private CostumeManageUI _owner;
    [SerializeField] private tk2dTextMesh _txtDescription;

    public void Init(CostumeManageUI owner)
    {
        _owner = owner;
        if(_txtDescription != null)
        {
            _txtDescription.text = string.Format( TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_WEAPON_ITEM_DESC"), GlobalSettingData.Shared.CostumeLimitIncrease);
        }
    }
    
    public void OnIncreaseInventory()
    {
        // Needs Init to have set the owner first.
        _owner.HttpRequest_IncreaseInventory();
    }
}
