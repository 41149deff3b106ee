/*
 * Holds the honor cost required for one unit grade. ParseRemote reads id, grade and
 * requirehonorcost. The definition is keyed by grade as text, so Get("4") returns the row whose
 * grade is 4, whatever its id.
 */
using System.Collections;

public class UnitUpgradeCostData : IKeyDefinitionData
{
	private string id;

	private int grade;

	private int requireHonorCost;

	public string ID
	{
		get
		{
			return id;
		}
		set
		{
			id = value;
		}
	}

	public int Grade
	{
		get
		{
			return grade;
		}
		set
		{
			grade = value;
		}
	}

	public int RequireHonorCost
	{
		get
		{
			return requireHonorCost;
		}
		set
		{
			requireHonorCost = value;
		}
	}

	public string GetDefinitionKeyName()
	{
		return grade.ToString();
	}

	public void DisposeDefinition()
	{
	}

	public void UpdateOutsideLink()
	{
	}

	public static void ClearDefinition()
	{
	}

	public static UnitUpgradeCostData Get(string grade)
	{
		UnitUpgradeCostData definition = LocalDatabase.Shared.GetDefinition<UnitUpgradeCostData>(grade);
		return definition;
	}

	public static UnitUpgradeCostData ParseRemote(Hashtable h)
	{
		UnitUpgradeCostData unitUpgradeCostData = new UnitUpgradeCostData();
		foreach (string key in h.Keys)
		{
			switch (key)
			{
			case "id":
				unitUpgradeCostData.ID = h[key] as string;
				break;
			case "grade":
				// Values arrive as boxed floats and are truncated to int, so 4.9 becomes 4.
				unitUpgradeCostData.Grade = (int)(float)h[key];
				break;
			case "requirehonorcost":
				unitUpgradeCostData.RequireHonorCost = (int)(float)h[key];
				break;
			}
		}
		return unitUpgradeCostData;
	}
}
