/*
 * Minimal keyed definition: ParseRemote keeps only the "id" value from a remote Hashtable and
 * ignores every other key. GetDefinitionKeyName returns that id, or null when the table had none.
 */
using System.Collections;

public class Definition : IKeyDefinitionData
{
    private string _id = null;
    public string GetDefinitionKeyName()
    {
        return _id;
    }

    public void DisposeDefinition()
    {
    }

    public void UpdateOutsideLink()
    {
    }


    static public Definition ParseRemote(Hashtable h)
    {
        Definition ret = new Definition();
 
        foreach (string keyName in h.Keys)
        {
            switch (keyName)
            {
                case "id":
                    ret._id = (string)h[keyName];
                    break;
            }
        }

        return ret;
    }
}
