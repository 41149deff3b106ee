/*
 * Base action runner attached to a unit's GameObject. It holds a battle action definition and
 * gives subclasses a hook each time it is set. A factory adds the runner subclass that matches the
 * definition's pattern type.
 */
using UnityEngine;

public class BattleActionPatternRunner : UnitActionManager
{
	BattleActionDefinition definition;
	public BattleActionDefinition Definition {
		get { return definition; }
		set {
			definition = value;
			// Every assignment triggers the hook, including the null set in Dispose.
			HandleDefinitionUpdated();
		}
	}

	protected virtual void HandleDefinitionUpdated()
	{
	}

	public override void Dispose()
	{
		Definition = null;
		base.Dispose();
	}

	public override void AdvanceTime(float dt_sec)
	{
		base.AdvanceTime(dt_sec);
	}

	public static BattleActionPatternRunner AddComponent(GameObject go, BattleActionDefinition definition)
	{
		// A null definition yields a plain runner with no definition assigned.
		if (definition == null)
			return go.AddComponent<BattleActionPatternRunner>();

		BattleActionPatternRunner ret = null;
		
		switch (definition.PatternType) {
		case BattleActionPatternType.BASIC:
			ret = go.AddComponent<BattleActionPatternRunner>();
			break;
		case BattleActionPatternType.SEQUENCIAL:
			ret = go.AddComponent<BattleActionSequentialPatternRunner>();
			break;
		}
		ret.Definition = definition;
		return ret;
	}
}
