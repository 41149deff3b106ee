/*
 * Resizes a tk2dUIItem's BoxCollider to fit the meshes under it. It measures the mesh bounds of
 * the item's own hierarchy and of each editorExtraBounds transform, all in the item's local space
 * and skipping editorIgnoreBounds entries, and merges them. The collider takes the merged x and y
 * while keeping its own z.
 */
using UnityEngine;
using System.Collections.Generic;

public static class tk2dCustom_FixColliderBounds
{
    /// <summary>
    /// Signs for the eight corners of a box. Scaling a mesh's extents by each one gives a corner's
    /// offset from the center.
    /// </summary>
    static readonly Vector3[] boxExtents = new Vector3[]{
        new Vector3(-1,-1,-1),
        new Vector3( 1,-1,-1),
        new Vector3(-1, 1,-1),
        new Vector3( 1, 1,-1),
        new Vector3(-1,-1, 1),
        new Vector3( 1,-1, 1),
        new Vector3(-1, 1, 1),
        new Vector3( 1, 1, 1)
    };

    public static void FixColliderBounds(tk2dUIItem item)
    {
        var ignoreItems = new HashSet<Transform>(item.editorIgnoreBounds);

        Transform rootTransform = item.transform;
        Collider col = item.collider;

        Bounds b = GetRendererBoundsInChildren(rootTransform, ignoreItems, rootTransform, false);

        foreach (Transform x in item.editorExtraBounds)
        {
            if (x != null)
            {
                Bounds sb = GetRendererBoundsInChildren(rootTransform, ignoreItems, x, false);

                // An extra transform with no mesh yields a zero-size Bounds, which is skipped so
                // the box isn't stretched to the origin.
                if (sb.size != Vector3.zero)
                {
                    b.Encapsulate(sb);
                }
            }
        }

        // Colliders other than BoxCollider are left unchanged.
        BoxCollider bc = col as BoxCollider;

        if (bc != null)
        {
            b.size = new Vector3(b.size.x, b.size.y, bc.size.z);
            b.center = new Vector3(b.center.x, b.center.y, bc.center.z);

            bc.size = b.size;
            bc.center = b.center;
        }
    }

    /// <summary>
    /// Grows minMax with every mesh corner mapped into the root's local space. An ignored transform
    /// is skipped with its whole subtree, and unless includeAllChildren is set, children with their
    /// own collider aren't entered.
    /// </summary>
    private static void GetRendererBoundsInChildren(Matrix4x4 rootWorldToLocal, Vector3[] minMax, HashSet<Transform> ignoreItems, Transform t, bool includeAllChildren)
    {
        if (!ignoreItems.Contains(t))
        {
            MeshFilter meshFilter = t.GetComponent<MeshFilter>();

            if (meshFilter != null && meshFilter.sharedMesh != null)
            {
                Bounds meshBounds = meshFilter.sharedMesh.bounds;
                Matrix4x4 toMyRoot = rootWorldToLocal * t.localToWorldMatrix;
                for (int i = 0; i < 8; i++)
                {
                    var v = meshBounds.center + Vector3.Scale(meshBounds.extents, boxExtents[i]);
                    var w = toMyRoot.MultiplyPoint(v);
                    minMax[0] = Vector3.Min(minMax[0], w);
                    minMax[1] = Vector3.Max(minMax[1], w);
                }

            }

            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                if (!includeAllChildren && child.collider != null)
                {
                    continue;
                }
                GetRendererBoundsInChildren(rootWorldToLocal, minMax, ignoreItems, child, includeAllChildren );
            }
        }
    }

    private static Bounds GetRendererBoundsInChildren(Transform root, HashSet<Transform> ignoreItems, Transform transform, bool includeAllChildren)
    {
        // The min starts at float.MaxValue and the max at float.MinValue, so the first corner
        // replaces both. If either is unchanged, no mesh was found and a default zero-size Bounds
        // is returned.
        Vector3 nv = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        Vector3 pv = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3[] minMax = new Vector3[]{pv, nv}; // min, max
        GetRendererBoundsInChildren(root.worldToLocalMatrix, minMax, ignoreItems, transform, includeAllChildren);

        Bounds b = new Bounds();
        if (minMax[0] != pv && minMax[1] != nv)
        {
            b.SetMinMax(minMax[0], minMax[1]);
        }
        return b;
    }

    
}
