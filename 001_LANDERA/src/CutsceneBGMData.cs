using System.Collections;

/// <summary>
/// The music of a cutscene replayed in the viewer ("cutscene_bgm"), under the cutscene's id: the
/// intro plays once, then the loop.
/// </summary>
public class CutsceneBGMData : IKeyDefinitionData
{
	public string id;
	public string intro;
	public string loop;

	public string GetDefinitionKeyName()
	{
		return id;
	}

	public void DisposeDefinition()
	{
	}

	public void UpdateOutsideLink()
	{
	}

	public static CutsceneBGMData ParseRemote(Hashtable h)
	{
		CutsceneBGMData data = new CutsceneBGMData();

		foreach (string key in h.Keys)
		{
			switch (key)
			{
			case "id": data.id = System.Convert.ToString(h[key]); break;
			case "intro": data.intro = System.Convert.ToString(h[key]); break;
			case "loop": data.loop = System.Convert.ToString(h[key]); break;
			}
		}

		return data;
	}
}
