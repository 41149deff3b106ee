/*
 * Parses an item that adds stat points from a remote Hashtable. Plain values are copied directly
 * and prices are truncated from floats. The "type" and "category" strings are converted into enum
 * values, and a value that does not match leaves the default in place instead of failing.
 */
using System;
using System.Collections;


public class AddStatItemDefinition : IKeyDefinitionData
{
	/// <summary>
	/// ALL has value 0, so it is also the category of any item whose "category" key is missing or
	/// unrecognised.
	/// </summary>
	public enum AddStatCategory
	{
		ALL = 0,
		ATK,
		DEF,
		UTIL,
		COMM,
	}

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

	private AddStatType _type;
	public AddStatType Type
	{
		get { return _type; }
	}

	private float _addStatPoint;
	public float AddStatPoint
	{
		get { return _addStatPoint; }
	}

	private float _greatProb;
	public float GreatProb
	{
		get { return _greatProb; }
	}

	private string _texture;
	public string Texture
	{
		get { return _texture; }
	}

	private AddStatCategory _category;
	public AddStatCategory Category
	{
		get { return _category; }
	}

	private int _sellPrice;
	public int SellPrice
	{
		get { return _sellPrice; }
	}

	private int _eatPrice;
	public int EatPrice
	{
		get { return _eatPrice; }
	}

	private string _typeName;
	public string TypeName
	{
		get { return _typeName; }
	}

	static public AddStatItemDefinition ParseRemote(Hashtable h)
	{
		AddStatItemDefinition ret = new AddStatItemDefinition();

		foreach (string keyName in h.Keys)
		{
			switch (keyName)
			{
			case "category":
				// Upper-casing lets "atk" match ATK. IsDefined compares names case-sensitively, so
				// any other unknown string skips Enum.Parse rather than letting it throw, and
				// _category stays ALL.
				string categoryStr = ((string)h[keyName]).ToUpper();
				if (Enum.IsDefined(typeof(AddStatCategory), categoryStr))
				{
					ret._category = (AddStatCategory)Enum.Parse(typeof(AddStatCategory), categoryStr);
				}
				break;
			case "eat_price":
				// Prices arrive as boxed floats and are truncated toward zero, so 12.7 becomes 12.
				ret._eatPrice = (int)((float)h[keyName]);
				break;
			case "name":
				ret._name = (string)h[keyName];
				break;
			case "texture":
				ret._texture = (string)h[keyName];
				break;
			case "id":
				ret._id = (string)h[keyName];
				break;
			case "sell_price":
				ret._sellPrice = (int)((float)h[keyName]);
				break;
			case "type":
				string typeStr = ((string)h[keyName]).ToUpper();
				// Checked the same way as the category. An unmatched type string leaves _type at
				// default(AddStatType).
				if (Enum.IsDefined(typeof(AddStatType), typeStr))
				{
					ret._type = (AddStatType)Enum.Parse(typeof(AddStatType), typeStr);
				}
				break;
			case "great_prob":
				// Both of these values must be boxed floats, or the unbox throws.
				ret._greatProb = (float)h[keyName];
				break;
			case "add_stat_point":
				ret._addStatPoint = (float)h[keyName];
				break;
			case "type_name":
				ret._typeName = (string)h[keyName];
				break;
			}
		}

		return ret;
	}
}
