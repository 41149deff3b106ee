/*
 * Writes the localized text for textID into the first text component found, checking tk2dTextMesh,
 * then TextMesh, then SysFontText, and then removes itself.
 */
using UnityEngine;

public class TextSetting : MonoBehaviour
{
    public string textID;

    void Awake()
    {
        // Nothing happens until the remote data loader is awake; otherwise the component stays and
        // Awake does not run again.
        if (RemoteDataLoader.Shared.IsAwake)
        {
            if (GetComponent<tk2dTextMesh>() != null)
            {
                GetComponent<tk2dTextMesh>().text = TextLocaleDefinition.GetCurrentLocaleText(textID);
            }
            else if (GetComponent<TextMesh>() != null)
            {
                GetComponent<TextMesh>().text = TextLocaleDefinition.GetCurrentLocaleText(textID);
            }
            else if (GetComponent<SysFontText>() != null)
            {
                GetComponent<SysFontText>().Text = TextLocaleDefinition.GetCurrentLocaleText(textID);
            }
            Destroy(this);
        }
    }
}
