/*
 * Describes a quest NPC's placement: which character it is, where it spawns, its offset, facing,
 * pattern and animation. ParseRemote fills it from a hashtable, and SetTest writes a fixed sample.
 */
using System;
using System.Collections;

public class QuestNPCData
{
    public string pattern = string.Empty;
    public string npcType, npcID;
    public VillageFacedSide facedSide = VillageFacedSide.FACED_RIGHT;
    public string positionType = string.Empty;
    public float offset;
    public string animation;

    public void SetTest()
	{
		npcType = "SISTER";
		npcID = "SIS_DOG";
		offset = 155f;
		pattern = "CHICKEN";
		animation = "idle_home";
		positionType = "Quest";
	}

	public static QuestNPCData ParseRemote(Hashtable h)
	{
		var data = new QuestNPCData();
		foreach(string key in h.Keys)
		{
			switch(key)
			{
			case "type":
				data.npcType = h[key] as string;
				break;
			case "character":
				data.npcID = h[key] as string;
				break;
			case "gen_position":
				data.positionType = h[key] as string;
				break;
			case "gen_offset":
				// Unboxed directly to float, so the value must arrive as a float.
				data.offset = (float)h[key];
				break;
			case "pattern":
				data.pattern = h[key] as string;
				break;
			case "animation":
				data.animation = h[key] as string;
				break;
			case "direction":
				// An undefined direction name leaves facedSide at FACED_RIGHT.
				if ( Enum.IsDefined(typeof(VillageFacedSide), h[key] as string) )
					data.facedSide = (VillageFacedSide)Enum.Parse(typeof(VillageFacedSide), h[key] as string);
				break;
			}
		}
		return data;
	}
}
