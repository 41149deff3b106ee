/*
 * Builds a static grade-then-level table of honor rewards as a side effect of parsing rows. Each
 * ParseRemote call writes its row into unitSellCosts, and GetReward reads that table instead of
 * LocalDatabase. The table is kept across loads until ClearDefinition empties it, so without that
 * call, rows from an earlier load remain.
 */
using System.Collections;
using System.Collections.Generic;

public class UnitSellCostData : IKeyDefinitionData
{
	/// <summary>
	/// Outer key is grade, inner key is level, and the value is the honor reward.
	/// </summary>
	public static Dictionary<int, Dictionary<int, int>> unitSellCosts = new Dictionary<int, Dictionary<int, int>>();

	private string id;

	private int level;

	private int grade;

	private int honorReward;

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

	public int Level
	{
		get
		{
			return level;
		}
		set
		{
			level = value;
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

	public int HonorReward
	{
		get
		{
			return honorReward;
		}
		set
		{
			honorReward = value;
		}
	}

	public string GetDefinitionKeyName()
	{
		return id;
	}

	public void DisposeDefinition()
	{
	}

	public void UpdateOutsideLink()
	{
	}

	public static void ClearDefinition()
	{
		unitSellCosts.Clear();
	}

	/// <summary>
	/// The arguments come as level then grade, the reverse of the table's nesting. Returns -1 when
	/// the grade is absent. A known grade with an unknown level yields 0, because TryGetValue
	/// writes the default into cost.
	/// </summary>
	public static int GetReward(int level, int grade)
	{
		Dictionary<int, int> costByLevel = new Dictionary<int, int>();
		int cost = -1;
		if (unitSellCosts.TryGetValue(grade, out costByLevel))
		{
			costByLevel.TryGetValue(level, out cost);
		}
		return cost;
	}

	public static UnitSellCostData ParseRemote(Hashtable h)
	{
		UnitSellCostData unitSellCostData = new UnitSellCostData();
		foreach (string key in h.Keys)
		{
			switch (key)
			{
			case "id":
				unitSellCostData.ID = h[key] as string;
				break;
			case "grade":
				unitSellCostData.Grade = (int)(float)h[key];
				break;
			case "level":
				unitSellCostData.Level = (int)(float)h[key];
				break;
			case "honorcost":
				unitSellCostData.HonorReward = (int)(float)h[key];
				break;
			}
		}
		// A later row with the same grade and level overwrites the earlier reward. For example,
		// grade 3, level 10, honorcost 50 sets unitSellCosts[3][10] to 50.
		if (unitSellCosts.ContainsKey(unitSellCostData.Grade))
		{
			if (unitSellCosts[unitSellCostData.Grade].ContainsKey(unitSellCostData.Level))
			{
				unitSellCosts[unitSellCostData.Grade][unitSellCostData.Level] = unitSellCostData.HonorReward;
			}
			else
			{
				unitSellCosts[unitSellCostData.Grade].Add(unitSellCostData.Level, unitSellCostData.HonorReward);
			}
		}
		else
		{
			unitSellCosts.Add(unitSellCostData.Grade, new Dictionary<int, int>());
			unitSellCosts[unitSellCostData.Grade].Add(unitSellCostData.Level, unitSellCostData.HonorReward);
		}
		return unitSellCostData;
	}
}
