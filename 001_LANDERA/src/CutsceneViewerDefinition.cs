using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// An episode of the cutscene viewer ("cutscene_viewer_main"): its title, its background, its
/// place in the list and the viewer entries (CutsceneViewerInnerDefinition) it holds.
/// </summary>
public class CutsceneViewerDefinition : IKeyDefinitionData
{
	public string ID;
	public string Title;
	public string TextureName;
	public float Order;
	public List<string> InnerList = new List<string>();

	public string GetDefinitionKeyName()
	{
		return ID;
	}

	public void DisposeDefinition()
	{
	}

	public void UpdateOutsideLink()
	{
	}

	/// <summary>
	/// Every episode, by Order.
	/// </summary>
	public static OrderedList<CutsceneViewerDefinition> GetOrderedList()
	{
		OrderedList<CutsceneViewerDefinition> result = new OrderedList<CutsceneViewerDefinition>();
		CutsceneViewerDefinition[] defs = LocalDatabase.Shared.GetDefinitions<CutsceneViewerDefinition>();
		if (defs != null)
		{
			foreach (CutsceneViewerDefinition def in defs)
			{
				result.Add(def.Order, def);
			}
		}
		return result;
	}

	/// <summary>
	/// Entry ids with no definition are skipped, so the result can be shorter than InnerList.
	/// </summary>
	public List<CutsceneViewerInnerDefinition> GetInnerList()
	{
		List<CutsceneViewerInnerDefinition> result = new List<CutsceneViewerInnerDefinition>();
		foreach (string key in InnerList)
		{
			CutsceneViewerInnerDefinition def = LocalDatabase.Shared.GetDefinition<CutsceneViewerInnerDefinition>(key);
			if (def != null)
			{
				result.Add(def);
			}
		}
		return result;
	}

	/// <summary>
	/// True when one of its entries is marked new in the viewer.
	/// </summary>
	public bool HasNew()
	{
		foreach (CutsceneViewerInnerDefinition def in GetInnerList())
		{
			if (LocalNewController.Shared.IsNew(LocalNewController.NewType.CutsceneViewer, def.GetDefinitionKeyName()))
				return true;
		}
		return false;
	}

	public static CutsceneViewerDefinition ParseRemote(Hashtable h)
	{
		CutsceneViewerDefinition def = new CutsceneViewerDefinition();

		foreach (string key in h.Keys)
		{
			switch (key)
			{
			case "id": def.ID = System.Convert.ToString(h[key]); break;
			case "title": def.Title = System.Convert.ToString(h[key]); break;
			case "texture": def.TextureName = System.Convert.ToString(h[key]); break;
			case "order": def.Order = System.Convert.ToSingle(h[key]); break;
			// A non-list value leaves InnerList empty.
			case "list":
				ArrayList list = h[key] as ArrayList;
				if (null != list)
				{
					foreach (object item in list)
					{
						def.InnerList.Add(System.Convert.ToString(item));
					}
				}
				break;
			}
		}

		return def;
	}
}
