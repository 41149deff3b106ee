/*
 * Lays the texts out left to right with a fixed margin and then centers the row on this object
 * when Set is called.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class tk2dTextListForceCenterSetter : MonoBehaviour
{
    [SerializeField]
    private float _margin;

    public List<tk2dTextMesh> textList = new List<tk2dTextMesh>();

    public void Set()
    {
        if(textList.Count > 0)
        {
            float pos = 0f;
            foreach(var text in textList)
            {
                text.transform.SetLocalX(pos);
                var bound = text.GetEstimatedMeshBoundsForString(text.text);
                pos += bound.size.x + _margin;
            }

            foreach(var text in textList)
            {
                // Example: widths 100 and 60 with margin 10 put them at 0 and 110, pos ends at
                // 180, and shifting by -90 gives -90 and 20.
                text.transform.AddLocalX(-pos * 0.5f);
            }
        }
    }
}
