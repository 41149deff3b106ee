/*
 * Declares delegate types that set the parameter list a handler must accept; the
 * System.Collections.Generic import is needed only for the Dictionary parameter of
 * ActionBlocRateDelegate. Most return void, while BaseBuffSortDelegate has the shape of an
 * int-returning two-item comparison and GameObjectCheckDelegate returns a bool test result.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A handler receives the whole rate table, keyed by SkillInvokeType, in one call.
/// </summary>
public delegate void ActionBlocRateDelegate(Dictionary<SkillInvokeType, float> rate_table);

public delegate void ActionBlockDelegate(ActionBlock block);

public delegate void ActionBlockInvokeDelegate(ActionBlockType type, int subtype, int level);

public delegate int BaseBuffSortDelegate(BaseBuff a, BaseBuff b);

public delegate void BattleStageManagerDelegate(BattleStageManager stage_manager);

public delegate void BattleUnitDelegate(BattleUnit u);

public delegate void BattleWorldManagerDelegate(BattleWorldManager bworld);

public delegate void BoolDelegate(bool b);

public delegate void ButtonBaseDelegate(ButtonBaseController btn);

public delegate void CollideObjectDelegate(CollideObject cobj);

public delegate void DialogueUnitDelegate();

public delegate void FeverStateDelegate(BattleContext.FeverState state);

public delegate void FloatDelegate(float n);

public delegate void FxImageControllerDelegate(FxImageController f);

public delegate bool GameObjectCheckDelegate(GameObject go);

public delegate void GameObjectDelegate(GameObject go);
