/*
 * Fills every text mesh in textArray with the localized string for one text ID, once at Awake or
 * later through SetText.
 */
using UnityEngine;

public class TextSettingArray : MonoBehaviour
{
    public string textID;
    
    public tk2dTextMesh[] textArray;

    void Awake()
    {
        // A blank ID or an unready loader leaves the component in place, so SetText can still be
        // called later.
        if (string.IsNullOrEmpty(textID) == false && RemoteDataLoader.Shared.IsAwake)
        {
            SetText(textID);
            Destroy(this);
        }
    }

    public void SetText(string textID)
    {
        if (textArray != null)
        {
            foreach (var text in textArray)
            {
                text.text = TextLocaleDefinition.GetCurrentLocaleText(textID);
            }
        }
    }
}
