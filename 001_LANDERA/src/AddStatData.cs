/*
 * Reads an id and eight float stat values from a remote Hashtable into a record whose values are
 * read-only once ParseRemote returns. The id serves as the definition key.
 */
using System.Collections;


public class AddStatData : IKeyDefinitionData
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



	private float _attackPower;
	public float AttackPower
	{
		get { return _attackPower; }
	}

	private float _hp;
	public float Hp
	{
		get { return _hp; }
	}

	private float _criticalChance;
	public float CriticalChance
	{
		get { return _criticalChance; }
	}

	private float _armor;
	public float Armor
	{
		get { return _armor; }
	}

	private float _resistance;
	public float Resistance
	{
		get { return _resistance; }
	}

	private float _criticalDamage;
	public float CriticalDamage
	{
		get { return _criticalDamage; }
	}

	private float _accuracy;
	public float Accuracy
	{
		get { return _accuracy; }
	}

	private float _dodge;
	public float Dodge
	{
		get { return _dodge; }
	}

	static public AddStatData ParseRemote(Hashtable h)
	{
		AddStatData ret = new AddStatData();

		// Each key sets only its own field. Absent stats stay 0, unknown keys are skipped, and a
		// missing "id" leaves the key null.
		foreach (string keyName in h.Keys)
		{
			switch (keyName)
			{
			case "dodge":
				// Every stat value must be boxed as a float. A boxed int or double would make this
				// unbox throw InvalidCastException.
				ret._dodge = (float)h[keyName];
				break;
			case "critical_damage":
				ret._criticalDamage = (float)h[keyName];
				break;
			case "armor":
				ret._armor = (float)h[keyName];
				break;
            case "hp":
                ret._hp = (float)h[keyName];
				break;
			case "attack_power":
				ret._attackPower = (float)h[keyName];
				break;
			case "resistance":
				ret._resistance = (float)h[keyName];
				break;
			case "critical_chance":
				ret._criticalChance = (float)h[keyName];
				break;
			case "id":
				ret._id = (string)h[keyName];
				break;
			case "accuracy":
				ret._accuracy = (float)h[keyName];
				break;
			}
		}

		return ret;
	}
}
