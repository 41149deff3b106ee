using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// An entry of the cutscene viewer ("cutscene_viewer_sub"): its title and the cutscenes it
/// replays, in order.
/// </summary>
public class CutsceneViewerInnerDefinition : IKeyDefinitionData
{
	public string ID;
	public string Title;
	public List<string> CutsceneList = new List<string>();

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
	/// Cutscene ids with no definition are skipped.
	/// </summary>
	public List<CutsceneData> GetCutsceneList()
	{
		List<CutsceneData> result = new List<CutsceneData>();
		foreach (string key in CutsceneList)
		{
			CutsceneData data = CutsceneData.GetValue(key);
			if (data != null)
			{
				result.Add(data);
			}
		}
		return result;
	}

	public static CutsceneViewerInnerDefinition ParseRemote(Hashtable h)
	{
		CutsceneViewerInnerDefinition def = new CutsceneViewerInnerDefinition();

		foreach (string key in h.Keys)
		{
			switch (key)
			{
			case "id": def.ID = System.Convert.ToString(h[key]); break;
			case "title": def.Title = System.Convert.ToString(h[key]); break;
			case "cutscenes":
				ArrayList list = h[key] as ArrayList;
				if (null != list)
				{
					foreach (object item in list)
					{
						def.CutsceneList.Add(System.Convert.ToString(item));
					}
				}
				break;
			}
		}

		return def;
	}
}
