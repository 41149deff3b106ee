/*
 * Picks a text box style, and optionally formatting, spacing and position, according to how many
 * lines a tk2d text mesh wraps to, indexing both arrays by LineCount. Each text change schedules
 * the check through MuInterval for the next frame, so it runs a frame after the change rather than
 * inside the event. Awake falls back to components on the same object and subscribes only when a
 * mesh exists.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class TextStyleChanger : MonoBehaviour
{
    [SerializeField]
    private tk2dTextBoxStyleData[] styleDatas;

    [SerializeField]
    private tk2dTextMesh textMesh;

    [SerializeField]
    private tk2dTextBoxHelper textBoxHelper;

    [Serializable]
    private struct AfterAction
    {
        public bool setFormatting;
        public int spacing;
        public Vector3 localPosition;
    }

    [SerializeField]
    private AfterAction[] afterActions;

    /// <summary>
    /// Last text a style was applied for; a repeat of the same text skips restyling even if the
    /// style name differs.
    /// </summary>
    private string temporayText = string.Empty;


    void Awake ()
    {
        if (textMesh == null)
        {
            textMesh = gameObject.GetComponent<tk2dTextMesh>();
        }

        if (textBoxHelper == null)
        {
            textBoxHelper = gameObject.GetComponent<tk2dTextBoxHelper>();
        }

        if (textMesh != null)
        {
            textMesh.OnChangeText += OnChange;
        }
    }

    void OnDestroy()
    {
        if(textMesh != null)
        {
            textMesh.OnChangeText -= OnChange;
        }
    }

    void OnChange()
    {
        MuInterval.NextFrameOnceUnique(() => 
        {
            if (textMesh != null)
            {
                // Example: a text wrapping to 2 lines uses styleDatas[2]; when LineCount reaches
                // the array length nothing changes.
                if (styleDatas.Length > textMesh.LineCount)
                {
                    if (textBoxHelper.StyleData == null || textBoxHelper.StyleData.name != styleDatas[textMesh.LineCount].name)
                    {
                        if (temporayText != textMesh.text)
                        {
                            textBoxHelper.StyleData = styleDatas[textMesh.LineCount];
                            
                            temporayText = textMesh.text;
                            
                            if (afterActions.Length > textMesh.LineCount)
                            {
                                var afterAction = afterActions[textMesh.LineCount];
                                textMesh.formatting = afterAction.setFormatting;
                                textMesh.Spacing = afterAction.spacing;
                                textMesh.transform.localPosition = afterAction.localPosition;
                            }

                            // Reformats after the new style and settings so the mesh reflects
                            // them.
                            textMesh.FormatText();
                        }
                    }
                }
            }
        }, false);
    }
}
