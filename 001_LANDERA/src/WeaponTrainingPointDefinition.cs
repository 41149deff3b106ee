/*
 * Holds training values for one weapon grade: a normal training amount, an experience training
 * amount and a gold cost. Definitions are keyed by grade as text, so Get("5") returns the row for
 * grade 5 regardless of its id.
 */
using System.Collections;

public class WeaponTrainingPointDefinition : IKeyDefinitionData
{
	private string id;

	private int grade;

	private int increaseValue;

	private int increaseEXPValue;

	/// <summary>
	/// ParseRemote reads no column for this field, so it stays 0 after parsing.
	/// </summary>
	private int goldCost;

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

	public int IncreaseValue
	{
		get
		{
			return increaseValue;
		}
		set
		{
			increaseValue = value;
		}
	}

	public int IncreaseEXPValue
	{
		get
		{
			return increaseEXPValue;
		}
		set
		{
			increaseEXPValue = value;
		}
	}

	public int GoldCost
	{
		get
		{
			return goldCost;
		}
		set
		{
			goldCost = value;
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

	/// <summary>
	/// Passes the grade text straight to LocalDatabase.Shared.GetDefinition.
	/// </summary>
	public static WeaponTrainingPointDefinition Get(string grade)
	{
		WeaponTrainingPointDefinition definition = LocalDatabase.Shared.GetDefinition<WeaponTrainingPointDefinition>(grade);
		return definition;
	}

	public static WeaponTrainingPointDefinition ParseRemote(Hashtable h)
	{
		WeaponTrainingPointDefinition weaponTrainingPointDefinition = new WeaponTrainingPointDefinition();
		foreach (string key in h.Keys)
		{
			switch (key)
			{
			case "id":
				weaponTrainingPointDefinition.ID = h[key] as string;
				break;
			case "grade":
				weaponTrainingPointDefinition.Grade = (int)(float)h[key];
				break;
			// The trainingcost_normal column feeds IncreaseValue and trainingcost_exp feeds
			// IncreaseEXPValue; both are truncated from float, so 7.6 becomes 7.
			case "trainingcost_normal":
				weaponTrainingPointDefinition.IncreaseValue = (int)(float)h[key];
				break;
			case "trainingcost_exp":
				weaponTrainingPointDefinition.IncreaseEXPValue = (int)(float)h[key];
				break;
			}
		}
		return weaponTrainingPointDefinition;
	}
}
