/*
 * Builds a portrait out of layered sprite parts described by a PortraitDatas.Portrait entry, where
 * each part maps a texture name to a local position. New creates a GameObject named after the
 * entry key, puts it under a parent and fills it through SetParts. Each entry becomes a
 * PortraitPart child. Color and Release fan out to every part currently in the list.
 */
using UnityEngine;
using System.Collections.Generic;
using LANDERA;

public class PortraitMaker : MonoBehaviour
{
    /// <summary>
    /// Owned children: ClearParts destroys their GameObjects before a new set is built.
    /// </summary>
    List<PortraitPart> _parts = new List<PortraitPart>();
    public List<PortraitPart> Parts { get { return _parts; } }

    Color _color = Color.white;

    public void Release()
    {
        foreach(PortraitPart _p in _parts)
        {
            _p.Release();
        }
    }

    public Color Color
    {
        get { return _color; }
        set
        {
            _color = value;
            // Only parts that exist at this moment are tinted, and SetParts does not reapply
            // _color, so parts built afterwards keep their prefab colour until Color is set again.
            foreach (PortraitPart _p in _parts) _p.Color = _color;
        }
    }

    public PortraitDatas.Portrait Data { get; private set; }

    public void SetParts(PortraitDatas.Portrait data)
    {
        // Clearing comes before the null check, so SetParts(null) leaves an empty portrait while
        // Data keeps the previous entry.
        ClearParts();
        if (data == null) return;

        Data = data;

        foreach (KeyValuePair<string, Vector3> part in data.Parts)
        {
            PortraitPart newPart = PortraitPart.New(transform);
            newPart.SetPart(part.Key, part.Value);
            _parts.Add(newPart);
        }

        // Only the z scale is changed, to 0.01; x and y scale stay as they were.
        transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, 0.01f);
    }

    void ClearParts()
    {
        if (_parts == null) _parts = new List<PortraitPart>();
        while (_parts.Count > 0)
        {
            // Destroy only takes effect at the end of the frame, but the list entry is removed at
            // once, so the loop ends with an empty list.
            Destroy(_parts[0].gameObject);
            _parts.RemoveAt(0);
        }
    }

    public static PortraitMaker New(string spName, Transform parent)
    {
        GameObject newMakerObj = new GameObject(spName);
        PortraitMaker newMaker = newMakerObj.AddComponent<PortraitMaker>();
        newMaker.transform.parent = parent;
        newMaker.transform.Reset();
        // Vector3.back puts the portrait one unit along negative z in the parent's local space.
        newMaker.transform.localPosition = Vector3.back;
        // If the lookup yields null, SetParts returns early and the new maker stays empty.
        newMaker.SetParts(PortraitDatas.GetValue(spName));

        return newMaker;
    }
}
