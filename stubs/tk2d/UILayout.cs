// Stand-in for 2D Toolkit's UI layouts (tk2dUILayout, the layout items and containers that stack them,
// and the demo controller base): a layout keeps its bounds (bMin/bMax, local) and moves to the bounds
// it is given, raising OnReshape; a container keeps its items, parents them and lays them out
// (the sizer stacks them one after another); innerSize is what the items span.
using System;
using System.Collections.Generic;
using UnityEngine;

public class tk2dUILayout : MonoBehaviour
{
	public Vector3 bMin;
	public Vector3 bMax;

	/// <summary>Raised with the change of the minimum and maximum corners (local) when the layout is reshaped.</summary>
	public event Action<Vector3, Vector3> OnReshape;

	public Vector3 GetMinBounds()
	{
		return transform.TransformPoint(bMin);
	}

	public Vector3 GetMaxBounds()
	{
		return transform.TransformPoint(bMax);
	}

	/// <summary>Moves and resizes the layout so its corners are the given world points.</summary>
	public void SetBounds(Vector3 pMin, Vector3 pMax)
	{
		Vector3 dMin = transform.InverseTransformPoint(pMin) - bMin;
		Vector3 dMax = transform.InverseTransformPoint(pMax) - bMax;
		transform.position = transform.TransformPoint(dMin);
		bMax += dMax - dMin;
		if (OnReshape != null) OnReshape(dMin, dMax);
	}
}

public class tk2dUILayoutItem
{
	public GameObject gameObj;
	public tk2dUILayout layout;
	/// <summary>The item's length along the stack; 0 or less takes the layout's own length.</summary>
	public float itemSize;

	public static tk2dUILayoutItem FixedSizeLayoutItem()
	{
		return new tk2dUILayoutItem();
	}

	public static tk2dUILayoutItem AddPartyItem(float itemSize = 0)
	{
		return new tk2dUILayoutItem { itemSize = itemSize };
	}
}

public class tk2dUILayoutContainer : tk2dUILayout
{
	public List<tk2dUILayoutItem> layoutItems = new List<tk2dUILayoutItem>();
	protected internal Vector2 innerSize;

	public int ItemCount
	{
		get { return layoutItems.Count; }
	}

	/// <summary>Makes the layout a child of the container, adds it last and lays the items out again.</summary>
	public tk2dUILayoutItem AddLayout(tk2dUILayout layout, tk2dUILayoutItem item)
	{
		item.gameObj = layout.gameObject;
		item.layout = layout;
		layout.transform.parent = transform;
		layoutItems.Add(item);
		Refresh();
		return item;
	}

	public void RemoveLayout(tk2dUILayout layout)
	{
		layoutItems.RemoveAll(item => item.layout == layout);
		Refresh();
	}

	public void RemoveAllLayouts()
	{
		layoutItems.Clear();
		Refresh();
	}

	public void Refresh()
	{
		DoChildLayout();
	}

	protected virtual void DoChildLayout()
	{
	}
}

/// <summary>Stacks its items from the top (or from the left when horizontal), spacing apart.</summary>
public class tk2dUILayoutContainerSizer : tk2dUILayoutContainer
{
	[SerializeField] private bool horizontal;
	public float spacing;
	public Action OnRefresh;

	public void LayoutItems()
	{
		DoChildLayout();
	}

	protected override void DoChildLayout()
	{
		float pos = 0;
		foreach (tk2dUILayoutItem item in layoutItems)
		{
			tk2dUILayout l = item.layout;
			if (l == null) continue;
			float size = item.itemSize > 0 ? item.itemSize : horizontal ? l.bMax.x - l.bMin.x : l.bMax.y - l.bMin.y;
			Transform t = l.transform;
			float z = t.localPosition.z;
			t.localPosition = horizontal
				? new Vector3(bMin.x + pos - l.bMin.x, bMax.y - l.bMax.y, z)
				: new Vector3(bMin.x - l.bMin.x, bMax.y - pos - l.bMax.y, z);
			pos += size + spacing;
		}
		if (layoutItems.Count > 0) pos -= spacing;
		innerSize = horizontal ? new Vector2(pos, bMax.y - bMin.y) : new Vector2(bMax.x - bMin.x, pos);
		if (OnRefresh != null) OnRefresh();
	}
}

public class tk2dUIBaseDemoController : MonoBehaviour
{
	protected void DoSetActive(Transform t, bool state)
	{
		t.gameObject.SetActive(state);
	}
}
