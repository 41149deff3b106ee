/*
 * A timed buff that, while active, makes mirrorUnit run the same skill whenever a skill-invoke
 * event carries this unit's ID. It subscribes when it begins and unsubscribes when it ends. It
 * uses the bot manager when one exists and owns the unit, and ActionBlockManager otherwise. On
 * ending it also calls p.HandleResetMirror.
 */
using UnityEngine;

public class MirrorBuff : BaseBuff {
	public Passive p;
	public BattleUnit mirrorUnit;
	public MirrorBuff() {
		uniqueID = "MIRROR_BUFF";
	}
	public MirrorBuff(float ratio, float duration, string id = "") {
		uniqueID = "MIRROR_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.MIRROR;
	}
	
	public override void HandleActiveBegan ()
	{
		base.HandleActiveBegan ();
		if(BotActionBlockManager.Shared != null && BotActionBlockManager.Shared.isOwnUnit(unit))
		{
			BotActionBlockManager.Shared.OnSkillActionInvokeBot += Shared_OnSkillActionInvoke;
		}
		else
		{
			ActionBlockManager.Shared.OnSkillActionInvoke += Shared_OnSkillActionInvoke;
		}
	}
	
	public override void HandleActiveEnded ()
	{
		base.HandleActiveEnded();

		// Errors while unsubscribing are swallowed so that p.HandleResetMirror still runs.
		try
		{
			if(BotActionBlockManager.Shared != null && BotActionBlockManager.Shared.isOwnUnit(unit))
			{
				BotActionBlockManager.Shared.OnSkillActionInvokeBot -= Shared_OnSkillActionInvoke;
			}
			else
			{
				ActionBlockManager.Shared.OnSkillActionInvoke -= Shared_OnSkillActionInvoke;
			}
		}
		catch{
		}
		p.HandleResetMirror(mirrorUnit);
	}
	
	private void Shared_OnSkillActionInvoke (SkillInvokeType type, int subtype, int level)
	{
		// Events for other units are ignored, as are events that arrive when the mirror is missing
		// or dead.
		if(subtype == unit.UnitID && mirrorUnit != null && mirrorUnit.IsAlive)
		{
			mirrorUnit.ActionManager.RunSkill (type, level, false, false);
		}
	}
}
