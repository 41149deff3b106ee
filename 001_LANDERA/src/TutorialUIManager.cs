/*
 * Popup stepping through tutorial textures on one sprite's material, starting from the first in
 * Init and closing after the last.
 */
using UnityEngine;

public class TutorialUIManager : Popup
{
    public tk2dBaseSprite sprite;
    public Texture[] tutorialTextures;
    public int index;

    public event VoidDelegate tutorialEndEvent;

    public override void Init()
    {
        index = 0;
        sprite.renderer.material.mainTexture = tutorialTextures[index];
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);

        if (tutorialEndEvent != null)
        {
            tutorialEndEvent();
            // Cleared after firing so listeners run once per subscription even if Exit is called
            // again.
            tutorialEndEvent = null;
        }
    }

    private void Next()
    {
        index++;
        if (index >= tutorialTextures.Length)
        {
            Exit();
        }
        else
        {
            sprite.renderer.material.mainTexture = tutorialTextures[index];
        }
    }
}
