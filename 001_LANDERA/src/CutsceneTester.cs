/*
 * Loads CutsceneFlowController prefabs from Resources "UI/Cutscene" and plays them in sequence,
 * using each cutscene's OnFinished to start the next one. Unlike the test viewer, it stops at the
 * first name that is not a PopupType member, because selectedIndex only advances in the branch
 * that plays.
 */
using UnityEngine;
using System;

public class CutsceneTester : MonoBehaviour
{
    int selectedIndex;

    string[] prefabNames;

    CutsceneFlowController[] prefabs;

    public void StartAutoPlay()
    {
        PrepareCutscene();
        selectedIndex = 0;

        PlayAt();
    }

    void PlayAt()
    {
        // prefabNames is filled by PrepareCutscene, which StartAutoPlay runs first.
        if (prefabNames.Length <= selectedIndex)
        {
            return;
        }

        // When the name is not a PopupType member, the chain ends here and selectedIndex stays
        // unchanged.
        if (Enum.IsDefined(typeof(PopupType), prefabNames[selectedIndex]))
        {
            PopupType type = (PopupType)Enum.Parse(typeof(PopupType), prefabNames[selectedIndex]);
            var popup = PopupUIManager.Shared.CreatePopup(type, false);
            var cutscenePopup = popup.GetComponent<CutsceneFlowController>();
            cutscenePopup.OnFinished = PlayAt;
            cutscenePopup.Play(prefabNames[selectedIndex], false, false);
            selectedIndex++;
        }
    }

    /// <summary>
    /// Prepare this instance.
    /// </summary>
    private void PrepareCutscene()
    {
        CutsceneFlowController.IsEditMode = true;

        // Loads the controller components directly, so every entry is guaranteed to have one.
        prefabs = Resources.LoadAll<CutsceneFlowController>("UI/Cutscene");
        prefabNames = new string[prefabs.Length];

        int i = 0;
        foreach (CutsceneFlowController prefab in prefabs)
        {
            prefabNames[i++] = prefab.name;
        }
    }
}
