/*
 * Each frame, editor included, shifts the child text left by its bounds center so it centers on
 * this object; an unset child is looked up first.
 */
using UnityEngine;

[ExecuteInEditMode]
public class tk2dTextForceCenterSetter : MonoBehaviour
{
    public tk2dTextMesh child;

    void Update()
    {
        if(child)
        {
            var size = child.GetEstimatedMeshBoundsForString(child.text);
            child.transform.SetLocalX(-size.center.x);
        }
        else
        {
            child = GetComponentInChildren<tk2dTextMesh>();
        }
    }
}
