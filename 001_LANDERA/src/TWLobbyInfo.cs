/*
 * Shows a localized text and sets the background height to a third of the text's estimated height
 * plus 6, keeping its width.
 */
using UnityEngine;

public class TWLobbyInfo : MonoBehaviour
{
    [SerializeField]
    private tk2dSlicedSprite _sprBG;
    [SerializeField]
    private tk2dTextMesh _txtDesc;

    public void Set(string key)
    {
        string text = TextLocaleDefinition.GetCurrentLocaleText(key);
        _txtDesc.text = text;
        Bounds bd = _txtDesc.GetEstimatedMeshBoundsForString(text);
        _sprBG.dimensions = new Vector2(_sprBG.dimensions.x, bd.size.y / 3f + 6f);
    }
}
