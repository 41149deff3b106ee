/*
 * Shows or hides one child object based on global setting flags. Each time the component wakes or
 * is enabled, it hides the child first. It then shows the child as soon as one inspector toggle
 * and the matching GlobalSettingData.Shared flag are both true.
 */
using UnityEngine;

public class GlobalSettingChecker : MonoBehaviour 
{
    [SerializeField]
    private GameObject child;

    [SerializeField]
    private bool isPointWeaponOpen;
    [SerializeField]
    private bool isPointShopOpen;
    [SerializeField]
    private bool isPointSkillOpen;

    void Awake()
    {
        Check();
    }

    void OnEnable()
    {
        Check();
    }

    private void Check()
    {
        child.SetActive(false);

        if (isPointWeaponOpen && GlobalSettingData.Shared.isPointWeaponOpen)
        {
            child.SetActive(true);
            return;
        }
        if (isPointShopOpen && GlobalSettingData.Shared.isPointShopOpen)
        {
            child.SetActive(true);
            return;
        }
        if (isPointSkillOpen && GlobalSettingData.Shared.isPointSkillOpen)
        {
            child.SetActive(true);
            return;
        }
    }
}
