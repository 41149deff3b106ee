/*
 * While active, this buff raises the unit's HPExtend and current HP by effectRatio × baseStat;
 * ratio 0.2 with baseStat 1000 adds 200 to both. When it ends, it takes the extension back and
 * clamps current HP to MaxHP instead of subtracting.
 */
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

public class HPExtnedBuff : BaseBuff
{
	public float baseStat;

	public HPExtnedBuff(float ratio, float duration, string id = "")
	{
		uniqueID = "HP_EXTEND_BUFF" + id;

		effectRatio = ratio;
		leftActiveDurationSec = duration;

		BuffName = BaseBuff.BuffNameType.HP_EXTEND;
	}

	public override void HandleActiveBegan () {
		base.HandleActiveBegan ();

		unit.HPExtend += (float)effectRatio * baseStat;
		unit.CurrentHp += (float)effectRatio * baseStat;
	}

	public override void HandleActiveEnded()
	{
		base.HandleActiveEnded ();

		unit.HPExtend -= (float)effectRatio * baseStat;

		if (unit.CurrentHp > unit.MaxHP) {
			unit.CurrentHp = unit.MaxHP;
		}
	}
}
