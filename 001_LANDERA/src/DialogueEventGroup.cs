/// <summary>
/// Dialogue event group.
/// </summary>
using System.Collections;
using System.Collections.Generic;
using System;

public class DialogueEventGroup : IKeyDefinitionData
{
	public string Id { get; private set; }
	public string Title { get; private set; }
	public string Timing { get; private set; }

	public List<string> Group { get; private set; }

	public string GetDefinitionKeyName()
	{
		return Id;
	}

	public void DisposeDefinition()
	{
	}

	public void UpdateOutsideLink()
	{
	}
	
	public List<CutsceneViewerInnerDefinition> GetInnerList()
	{
		List<CutsceneViewerInnerDefinition> cutsceneInnerList = new List<CutsceneViewerInnerDefinition>();
		
		foreach (string strKey in Group)
		{
			// Each key is resolved through the local database. Unresolved keys and repeated
			// definitions are skipped, and the first-seen order is kept.
			CutsceneViewerInnerDefinition viewCutsceneDefinition = LocalDatabase.Shared.GetDefinition<CutsceneViewerInnerDefinition>(strKey);
			if (viewCutsceneDefinition != null && !cutsceneInnerList.Contains(viewCutsceneDefinition))
			{
				cutsceneInnerList.Add(viewCutsceneDefinition);
			}
		}		
		return cutsceneInnerList;
	}
	
	/// <summary>
	/// Unknown keys are ignored, and a non-string value for id, title or timing becomes null. Group
	/// stays null unless "group" holds an ArrayList, and every entry in that list must be a string.
	/// GetInnerList needs Group to be set.
	/// </summary>
	public static DialogueEventGroup ParseRemote(Hashtable h)
	{
		DialogueEventGroup g = new DialogueEventGroup();
		
		foreach (string key in h.Keys)
		{
			switch (key)
			{
			case "id":
				g.Id = h[key] as string;
				break;
			case "title":
				g.Title = h[key] as string;
				break;
			case "timing":
				g.Timing = h[key] as string;
				break;
			case "group":
				if (h[key] == null) break;
				
				ArrayList l = h[key] as ArrayList;
				if (l == null) break;
				if (g.Group == null)
					g.Group = new List<string>();
				foreach (string evtKey in l)
					g.Group.Add(evtKey);
				break;
			}
		} 
		
		return g;
	}
}
