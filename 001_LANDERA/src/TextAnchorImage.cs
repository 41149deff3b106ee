/*
 * Keeps this object beside a tk2d text, repositioning it in Awake and again on every OnChangeText
 * event until OnDestroy unsubscribes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TextAnchorImage : MonoBehaviour
{
    [SerializeField]
    private tk2dTextMesh text;

    [SerializeField]
    private float offset;

    [SerializeField]
    private TextAnchorImageType anchor;

    private enum TextAnchorImageType
    {
        Right,
        Left
    }

    private void Awake()
    {
        if (text == null)
        {
            // Without an assigned text, the parent's tk2dTextMesh is used.
            text = transform.parent.GetComponent<tk2dTextMesh>();
        }
        Set();
        text.OnChangeText += Set;
    }
    private void OnDestroy()
    {
        text.OnChangeText -= Set;
    }

    public void Set()
    {
        Bounds b = text.GetEstimatedMeshBoundsForString(text.text);
        float x = 0f;
        switch (anchor)
        {
            case TextAnchorImageType.Left:
                // Both cases use center plus extents, the bounds' right edge: with center 10 and
                // extents 40, Right gives 50 - offset and Left gives -50 - offset.
                x = -(b.extents.x + b.center.x) - offset;
                break;
            case TextAnchorImageType.Right:
                x = (b.extents.x + b.center.x) - offset;
                break;
        }
        transform.SetLocalX(x);
    }
}
