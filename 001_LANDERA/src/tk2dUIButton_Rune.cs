/*
 * Switches the BaseColor of one FbxFxController between an up colour and a down colour as the
 * attached UI item is pressed and let go. OnDown marks the item as down. The handler that clears
 * it is attached to OnRelease or OnUp, depending on the serialized flag. Start sets the up colour
 * once before any input.
 */
using UnityEngine;

public class tk2dUIButton_Rune : tk2dUIBaseItemControl
{
    public Color upStateColor = Color.white;
    public Color downStateColor = Color.white;
    public FbxFxController fbx;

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
            // Only one of the two "up" events is used, so a press is undone by exactly one kind of
            // event.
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
        // With no fbx assigned, isDown still changes but no colour is applied.
        if(fbx != null)
            fbx.BaseColor = isDown ? downStateColor : upStateColor;
    }

    public void InternalSetUseOnReleaseInsteadOfOnUp(bool state)
    {
        useOnReleaseInsteadOfOnUp = state;
    }
}
