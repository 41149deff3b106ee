/*
 * Holds one buff record read from a remote Hashtable: ParseRemote builds an empty instance, then
 * fills its private fields by matching each key. The fields are then exposed through read-only
 * properties, so a parsed record cannot be changed afterwards. The "id" value doubles as the
 * definition key returned by GetDefinitionKeyName. DisposeDefinition and UpdateOutsideLink do
 * nothing here.
 */
using System.Collections;
using UnityEngine;

public class AbilityBuffDefinition : IKeyDefinitionData
{
    /// <summary>
    /// Stays null until an "id" key is parsed, so a record without one reports a null key.
    /// </summary>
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



    private string _name;
    public string Name
    {
        get { return _name; }
    }

    private string _description;
    public string Description
    {
        get { return _description; }
    }

    private string _addStateID;
    public string AddStateID
    {
        get { return _addStateID; }
    }

    private int _count;
    public int Count
    {
        get { return _count; }
    }

    private string _buffImage;
    public string BuffImage
    {
        get { return _buffImage; }
    }

    private string _mailSendImage;
    public string MailSendImage
    {
        get { return _mailSendImage; }
    }

    private string _dungeonImageS;
    public string DungeonImageS
    {
        get { return _dungeonImageS; }
    }

    private string _dungeonImageB;
    public string DungeonImageB
    {
        get { return _dungeonImageB; }
    }

    private string _dungeonImageFail;
    public string DungeonImageFail
    {
        get { return _dungeonImageFail; }
    }

	static public AbilityBuffDefinition ParseRemote(Hashtable h)
	{
		AbilityBuffDefinition ret = new AbilityBuffDefinition();

		// Keys are matched exactly and their order does not matter. Unknown keys are ignored, and
		// missing keys leave their field at null or 0.
		foreach (string keyName in h.Keys)
		{
			switch (keyName)
			{
			case "id":
				// The explicit string cast throws InvalidCastException if the value is boxed as
				// another type.
				ret._id = (string)h[keyName];
				break;
			case "name":
				ret._name = (string)h[keyName];
				break;
			case "desc":
				ret._description = (string)h[keyName];
				break;
			case "addstate_id":
				ret._addStateID = (string)h[keyName];
				break;
			case "count":
				// The count arrives boxed as a float, so it is unboxed as float before truncating
				// to int. Unboxing straight to int would throw. For example, 3.9 becomes 3.
				ret._count = (int)((float)h[keyName]);
				break;
			case "buffimage":
				ret._buffImage = (string)h[keyName];
				break;
			case "mailsendimage":
				ret._mailSendImage = (string)h[keyName];
				break;
			case "dungeonimage_s":
				ret._dungeonImageS = (string)h[keyName];
				break;
			case "dungeonimage_b":
				ret._dungeonImageB = (string)h[keyName];
				break;
			case "dungeonimage_fail":
				ret._dungeonImageFail = (string)h[keyName];
				break;
			}
		}

		return ret;
	}
}
