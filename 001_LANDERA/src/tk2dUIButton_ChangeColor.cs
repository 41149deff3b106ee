/*
 * Tints a list of tk2d sprites with one colour while the UI item is pressed and another when it is
 * up. OnDown sets isDown, and either OnUp or OnRelease clears it, chosen by the serialized flag.
 * Each change recolours every sprite in spriteList. Start applies the up colour once, so the
 * sprites begin in the up state before any input.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("2D Toolkit/UI/tk2dUIButton_ChangeColor")]
public class tk2dUIButton_ChangeColor : tk2dUIBaseItemControl
{
    public Color upStateColor = Color.white;
    public Color downStateColor = Color.white;
    public List<tk2dBaseSprite> spriteList = new List<tk2dBaseSprite>();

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
            // The flag picks which handler to remove here as it did when adding in OnEnable.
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
        foreach (tk2dBaseSprite sprite in spriteList)
            sprite.color = isDown ? downStateColor : upStateColor;
    }

    /// <summary>
    /// This only stores the flag, so a change takes effect at the next OnEnable.
    /// </summary>
    public void InternalSetUseOnReleaseInsteadOfOnUp(bool state)
    {
        useOnReleaseInsteadOfOnUp = state;
    }
}
