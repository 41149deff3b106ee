/*
 * Shows or hides a set of "new" marker renderers for one weapon class, based on whether any weapon
 * in that class's list is still flagged new in LocalNewController. It subscribes to the
 * controller's change event in Awake and rechecks on each change.
 */
using UnityEngine;

public class WeaponCollectionNewCheckerByClass : MonoBehaviour
{
    [SerializeField]
    WeaponCollectionUIManager _owner;
    [SerializeField]
    Renderer[] newIcons;

    [SerializeField]
    UnitWeaponCategory _classType;

    void Awake()
    {
        // The immediate call sets the icons before the first change event; _owner must already be
        // able to return the list at Awake time.
        LocalNewController.Shared.OnChange += CheckNew;
        CheckNew();
    }

    void OnDestroy()
    {
        // Unsubscribing keeps the shared controller from invoking CheckNew on a destroyed object.
        LocalNewController.Shared.OnChange -= CheckNew;
    }

    public void CheckNew()
    {
        // Stops at the first new item; an empty list leaves isNew false and hides every icon.
        bool isNew = false;
        var list = _owner.GetListByClassType(_classType);
        foreach (var item in list)
        {
            if (LocalNewController.Shared.IsNew(LocalNewController.NewType.WeaponCollection, item))
            {
                isNew = true;
                break;
            }             
        }
        SetNewEnable(isNew);
    }

    void SetNewEnable(bool enable)
    {
        foreach (var item in newIcons)
        {
            item.enabled = enable;    
        }
    }
}
