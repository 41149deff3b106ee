/*
 * When this buff ends while its unit is alive, it runs the named skill with skillpower through the
 * unit's ActionManager; with no skill name, it calls ActivateStack on passive instead.
 */
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

public class StackSkillBuff : BaseBuff
{
	public int skillpower = 1;

	public string ignoreskillname;

	public string skillname;

	public Passive passive;

	public StackSkillBuff(float ratio, float duration, string id = "")
	{
		uniqueID = "STACK_SKILL_BUFF" + id;

		effectRatio = ratio;
		leftActiveDurationSec = duration;

		BuffName = BaseBuff.BuffNameType.STACK_SKILL;
	}

	public override void HandleActiveEnded ()
	{
		base.HandleActiveEnded ();

		if (unit.IsAlive) {
			if (!string.IsNullOrEmpty (skillname)) {
				unit.ActionManager.RunSkill (skillname, skillpower, true, false);
			} else if (passive != null) {
				passive.ActivateStack();
			}
		}
	}
}
