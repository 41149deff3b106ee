/*
 * Plays a named sound through AudioManager.Shared when the attached UI item fires its down, up,
 * click or release events. OnEnable subscribes a handler only for events whose sound name is
 * non-empty, and OnDisable removes handlers under the same checks, so an empty name leaves that
 * event silent. Each handler passes its own field to PlaySound, which sends it on with false as
 * the second argument.
 */
using UnityEngine;

[AddComponentMenu("2D Toolkit/UI/tk2dUIAudioDefinitionItem")]
public class tk2dUIAudioDefinitionItem : tk2dUIBaseItemControl
{
    public string downButtonSound;
    public string upButtonSound;
    public string clickButtonSound;
    public string releaseButtonSound;

    void OnEnable() {
        // With no uiItem, nothing is subscribed and the component plays no sound.
        if (uiItem)
        {
            if (!string.IsNullOrEmpty(downButtonSound)) uiItem.OnDown += PlayDownSound;
            if (!string.IsNullOrEmpty(upButtonSound)) uiItem.OnUp += PlayUpSound;
            if (!string.IsNullOrEmpty(clickButtonSound)) uiItem.OnClick += PlayClickSound;
            if (!string.IsNullOrEmpty(releaseButtonSound)) uiItem.OnRelease += PlayReleaseSound;
        }
    }

    void OnDisable() {
        if (uiItem)
        {
            if (!string.IsNullOrEmpty(downButtonSound)) uiItem.OnDown -= PlayDownSound;
            if (!string.IsNullOrEmpty(upButtonSound)) uiItem.OnUp -= PlayUpSound;
            if (!string.IsNullOrEmpty(clickButtonSound)) uiItem.OnClick -= PlayClickSound;
            if (!string.IsNullOrEmpty(releaseButtonSound)) uiItem.OnRelease -= PlayReleaseSound;
        }
    }

    void PlayDownSound() { 
        PlaySound(downButtonSound);
    }

    void PlayUpSound() { 
        PlaySound(upButtonSound);
    }

    void PlayClickSound() { 
        PlaySound(clickButtonSound);
    }

    void PlayReleaseSound() { 
        PlaySound(releaseButtonSound);
    }

    void PlaySound(string source)
    {
        AudioManager.Shared.Play(source, false);
    }
}
