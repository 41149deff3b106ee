/*
 * Holds the point cost and a gold list for one unit training step, read from a remote row.
 * Definitions are keyed by the training step number as text, not by the id column, so Get expects
 * the step, for example "3".
 */
using System.Collections;
using System.Collections.Generic;

public class UnitTrainingStepPointDefinition : IKeyDefinitionData
{
	private string id;

	private int trainingStep;

	private int requirePoint;

	private List<int> requireGoldToGrade = new List<int>();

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

	public int TrainingStep
	{
		get
		{
			return trainingStep;
		}
		set
		{
			trainingStep = value;
		}
	}

	public int RequirePoint
	{
		get
		{
			return requirePoint;
		}
		set
		{
			requirePoint = value;
		}
	}

	public List<int> RequireGoldToGrade
	{
		get
		{
			return requireGoldToGrade;
		}
	}

	public string GetDefinitionKeyName()
	{
		return trainingStep.ToString();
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
	/// Passes the step text straight to LocalDatabase.Shared.GetDefinition.
	/// </summary>
	public static UnitTrainingStepPointDefinition Get(string training_step)
	{
		UnitTrainingStepPointDefinition definition = LocalDatabase.Shared.GetDefinition<UnitTrainingStepPointDefinition>(training_step);
		return definition;
	}

	public static UnitTrainingStepPointDefinition ParseRemote(Hashtable h)
	{
		UnitTrainingStepPointDefinition unitTrainingStepPointDefinition = new UnitTrainingStepPointDefinition();
		foreach (string key in h.Keys)
		{
			switch (key)
			{
			case "id":
				unitTrainingStepPointDefinition.ID = h[key] as string;
				break;
			case "trainingstep":
				// The boxed float is truncated, so 4.0 gives step 4 and the key "4".
				unitTrainingStepPointDefinition.TrainingStep = (int)(float)h[key];
				break;
			case "requirecost":
				unitTrainingStepPointDefinition.RequirePoint = (int)(float)h[key];
				break;
			case "requiregold":
			{
				// A missing or non-list value leaves RequireGoldToGrade empty. Otherwise each
				// entry is truncated to int and appended in source order.
				if (h[key] == null || !(h[key] is ArrayList))
				{
					break;
				}
				foreach (float gold in h[key] as ArrayList)
				{
					unitTrainingStepPointDefinition.requireGoldToGrade.Add((int)gold);
				}
				break;
			}
			}
		}
		return unitTrainingStepPointDefinition;
	}
}
