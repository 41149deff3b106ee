/*
 * Keeps a help button placed just past the right edge of a tk2d text label, and on click opens a
 * localized URL in an HSP webview with its navigation bar hidden.
 */
using UnityEngine;

public class HelpButton : MonoBehaviour
{
    [SerializeField]
    private tk2dTextMesh parent;

    public string txtUrl;

    private float posX;

    void Awake()
    {
        // The starting x is stored once, so repeated UpdatePosition calls work from the same base
        // and do not drift.
        posX = transform.localPosition.x;
    }

    void Start()
    {
        UpdatePosition();
    }

    public void UpdatePosition()
    {
        if (parent != null)
        {
            // Holds the full text width, halved for center anchors and zeroed for right anchors;
            // for example a width of 100 with MiddleCenter gives posX + 50 + 31.5.
            float parentHalfWidth = parent.GetEstimatedMeshBoundsForString(parent.text).size.x;

            if (parent.anchor == TextAnchor.UpperCenter
                || parent.anchor == TextAnchor.MiddleCenter
                || parent.anchor == TextAnchor.LowerCenter)
            {
                parentHalfWidth = parentHalfWidth / 2;
            }
            else if (parent.anchor == TextAnchor.UpperRight
                    || parent.anchor == TextAnchor.MiddleRight
                    || parent.anchor == TextAnchor.LowerRight)
            {
                parentHalfWidth = 0;
            }

            transform.SetLocalX(posX + parentHalfWidth + 16.5f + 15f);
        }
    }

    void tk2dEvent_HelpClick()
    {
        string url = DynamicTextLocaleDefinition.GetCurrentLocaleText(txtUrl);

        // When the locale lookup returns null, the click does nothing.
        if (url != null)
        {
            HSPUiUri uri = HSPUiFactory.GetUiUri("webview");
            uri.SetParameter("weburl", url);
            uri.SetParameter("_gnbShow", "false");

            HSPUiLauncher.GetInstance().Launch(uri);
        }
    }
}
