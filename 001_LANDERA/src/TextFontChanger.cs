/*
 * Swaps the text box helper's style for the entry at a given index, doing nothing when the index
 * is past the array end or either reference is null.
 */
using UnityEngine;

public class TextFontChanger : MonoBehaviour
{
    [SerializeField]
    private tk2dTextBoxStyleData[] styledatas;

    [SerializeField]
    private tk2dTextBoxHelper helper;

	public void Change (int num)
    {
        if (styledatas == null || styledatas.Length <= num)
        {
            return;
        }

        if (helper == null || styledatas[num] == null)
        {
            return;
        }

        helper.StyleData = styledatas[num];
    }
}
