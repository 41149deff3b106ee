/*
 * Lists the stages where power-stone points can drop, each with a maximum point value, parsed from
 * server data and keyed by ID.
 */
using System.Collections;

public class PointDropData : IKeyDefinitionData
{
    #region IKeyDefinitionData Members

    public string ID;
    public string chapterID;
    public string stageID;
	public int maxPoint;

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
    #endregion

    public static PointDropData ParseRemote(Hashtable h)
    {
        PointDropData result = new PointDropData();
        foreach (string item in h.Keys)
        {
            switch (item)
            {
                case "id":
					result.ID = (string)h[item];
                    break;
				case "chapter_id":
					result.chapterID = (string)h[item];
					break;
				case "stage_id":
					result.stageID = (string)h[item];
					break;
				case "point_max":
					// Must be a boxed float; it is truncated to int.
					result.maxPoint = (int)(float)h[item];
					break;
			}
        }
        return result;
    }

	// パワーストーン値のドロップポイント判定
	public static bool GetIsPointDropable(string chapterid, string stageid)
	{
		foreach(PointDropData p in LocalDatabase.Shared.GetDefinitions<PointDropData> ()){
            if (p.chapterID == chapterid && p.stageID == stageid)
            {
				return true;
            }
		}
		return false;
	}
}
