/*
 * Links an id to an AddStatItemDefinition key and resolves that definition lazily from
 * LocalDatabase the first time Definition is read, caching the result.
 */
using System.Collections;


public class AddStatItemData : IKeyDefinitionData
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

	private string _addStatItemKey;
	public string AddStatItemKey
	{
		get { return _addStatItemKey; }
	}

	private AddStatItemDefinition _definition = null;
	public AddStatItemDefinition Definition
	{
		get
		{
			// Only a non-null lookup result is cached. If the database returns null, the lookup is
			// repeated on every later access.
			if (_definition == null)
			{
				_definition = LocalDatabase.Shared.GetDefinition<AddStatItemDefinition>(_addStatItemKey);
			}

			return _definition;
		}
	}

	static public AddStatItemData ParseRemote(Hashtable h)
	{
		AddStatItemData ret = new AddStatItemData();

		foreach (string keyName in h.Keys)
		{
			switch (keyName)
			{
			case "addstat_item_key":
				ret._addStatItemKey = (string)h[keyName];
				break;
			case "id":
				ret._id = (string)h[keyName];
				break;
			}
		}

		return ret;
	}
}
