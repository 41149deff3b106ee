/*
 * Tints a VillageUnit's model material with a down colour while the attached UI item is pressed
 * and an up colour otherwise. OnDown sets isDown, and OnUp or OnRelease clears it, chosen by the
 * serialized flag. SetState writes the chosen colour into both the _TintColor and _Color
 * properties. Start applies the up colour first.
 */
using UnityEngine;

[AddComponentMenu("2D Toolkit/UI/tk2dUIButton_UnitColor")]
public class tk2dUIButton_UnitColor : tk2dUIBaseItemControl
{
    public VillageUnit unit;

    public Color upStateColor = Color.white;
    public Color downStateColor = Color.white;

    [SerializeField]
    private bool useOnReleaseInsteadOfOnUp;

    private bool isDown;

    public bool UseOnReleaseInsteadOfOnUp
    {
        get
        {
            return useOnReleaseInsteadOfOnUp;
        }
    }

    void Start()
    {
        SetState();
    }

    void OnEnable() {
        if (uiItem)
        {
            uiItem.OnDown += ButtonDown;
            if (useOnReleaseInsteadOfOnUp)
            {
            uiItem.OnRelease += ButtonUp;
            }
            else
            {
            uiItem.OnUp += ButtonUp;
            }
        }
    }

    void OnDisable() {
        if (uiItem)
        {
            uiItem.OnDown -= ButtonDown;
            if (useOnReleaseInsteadOfOnUp)
            {
                uiItem.OnRelease -= ButtonUp;
            }
            else
            {
                uiItem.OnUp -= ButtonUp;
            }
        }
    }

    void ButtonUp()
    { 
        isDown = false;
        SetState();
    }

    void ButtonDown()
    { 
        isDown = true;
        SetState();
    }

    void SetState()
    {
        // With no unit assigned, presses are still tracked but nothing is tinted.
        if (unit != null)
        {
            // sharedMaterial is the material asset itself, so the colour also shows on every other
            // renderer that uses this same material.
            unit.Fbx.sharedMaterial.SetColor("_TintColor", isDown ? downStateColor : upStateColor);
            // Both properties get the same colour, so the tint appears whichever of the two names
            // the material's shader reads.
            unit.Fbx.sharedMaterial.SetColor("_Color", isDown ? downStateColor : upStateColor);
        }
    }

    public void InternalSetUseOnReleaseInsteadOfOnUp(bool state)
    {
        useOnReleaseInsteadOfOnUp = state;
    }
}
