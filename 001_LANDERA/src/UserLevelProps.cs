/*
 * Holds one per-level props row keyed by id, parsed from a Hashtable whose numbers arrive as boxed
 * floats.
 */
using System.Collections;

public class UserLevelProps : IKeyDefinitionData
{
    public string id;
    public int level;
	public int maxMeat;

    public UserLevelProps()
    {

    }

    public string GetDefinitionKeyName()
    {
        return id;
    }

    public void DisposeDefinition()
    {
        id = null;
    }

    public void UpdateOutsideLink()
    {
    }

    public static UserLevelProps ParseRemote(Hashtable h)
    {
        var props = new UserLevelProps();

        foreach (string key in h.Keys)
        {
            switch (key)
            {
                case "id":
                    props.id = (string)h[key];
                    break;
                case "level":
                    // Floats are truncated, so 12.7 becomes 12. The 'heart' key fills maxMeat.
                    props.level = (int)((float)h[key]);
                    break;
                case "heart":
                    props.maxMeat = (int)((float)h[key]);
                    break;
               
            }
        }

        return props;
    }

}
