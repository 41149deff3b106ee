/*
 * A timed buff that, on ending, passes summonUnit to p.HandleResetSummon and then clears p so the
 * buff no longer holds it.
 */
using UnityEngine;

public class SummonBuff : BaseBuff {
	public Passive p = null;
	public BattleUnit summonUnit;
	public SummonBuff() {
		uniqueID = "SUMMON_BUFF";
	}
	public SummonBuff(float ratio, float duration, string id = "") {
		uniqueID = "SUMMON_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.SUMMON;
	}
	
	public override void HandleActiveEnded ()
	{
		base.HandleActiveEnded();
		p.HandleResetSummon(summonUnit);
		p = null;
	}
}
