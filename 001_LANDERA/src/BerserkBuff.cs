/*
 * Many small buff types share one pattern here. Each default constructor sets only a fixed
 * uniqueID. The (ratio, duration, id) constructor appends id to that key, stores the ratio and the
 * remaining active time, and sets the BuffName tag. Most types add public fields that are filled
 * in when the buff is created. A few override HandleActiveBegan or HandleActiveEnded to change the
 * unit or shared state when the buff starts or stops. The base call comes first in each of those
 * overrides except BerserkBuff's, which removes its modifier before calling the base.
 */
using UnityEngine;

public class BerserkBuff :BaseBuff {
	/// <summary>
	/// Modifier taken off the unit when the buff ends; if it is left null, the end handler removes
	/// nothing.
	/// </summary>
	public BattleUnitVelaModifier mod;
	public BerserkBuff() {
		uniqueID = "BERSERK_BUFF";
	}
	public BerserkBuff(float ratio, float duration, string id = "") {
		uniqueID = "BERSERK_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.BERSERK;
	}
	
	/// <summary>
	/// Removing the modifier before the base handler runs is the reverse of the order every other
	/// override here uses.
	/// </summary>
	public override void HandleActiveEnded ()
	{
		if(mod != null)
		{
			unit.RemoveModifier(mod);
		}
		
		base.HandleActiveEnded();
	}
}

//ENTANGLE_VAMP

public class EntangleVampBuff :BaseBuff {
	public EntangleVampBuff() {
		uniqueID = "ENTANGLE_VAMP_BUFF";
	}
	public EntangleVampBuff(float ratio, float duration, string id = "") {
		uniqueID = "ENTANGLE_VAMP_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.ENTANGLE_VAMP;
	}
	
	/// <summary>
	/// Overrides like this one only call the base, so ending behaves exactly as in BaseBuff.
	/// </summary>
	public override void HandleActiveEnded ()
	{
		base.HandleActiveEnded ();
	}
}

//APPLY
public class ApplyBuff:BaseBuff {
	public int count = 0;
	public BattleUnit target = null;
	public string stringvalue;
	/// <summary>
	/// Starts at 1 here, while the counter buffs below start their activateCount at 0.
	/// </summary>
	public int activateCount = 1;
	public int level = 1;

	public ApplyBuff() {
		uniqueID = "APPLY_BUFF";
	}
	public ApplyBuff(float ratio, float duration, string id = "") {
		uniqueID = "APPLY_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.APPLY;
	}
	
	public override void HandleActiveEnded ()
	{
		base.HandleActiveEnded ();
	}
}

//NEAR_DEATH
public class NearDeathBuff:BaseBuff {
	public string stringvalue;
	public float limitTime = 0.0f;

	public NearDeathBuff() {
		uniqueID = "NEAR_DEATH_BUFF";
	}
	public NearDeathBuff(float ratio, float duration, string id = "") {
		uniqueID = "NEAR_DEATH_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.NEAR_DEATH;
	}
	
	public override void HandleActiveEnded ()
	{
		base.HandleActiveEnded ();
	}
}

//DEATH_CHECK
public class DeathCheckBuff:BaseBuff {
	public string stringvalue;

	public DeathCheckBuff() {
		uniqueID = "DEATH_CHECK_BUFF";
	}
	public DeathCheckBuff(float ratio, float duration, string id = "") {
		uniqueID = "DEATH_CHECK_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.DEATH_CHECK;
	}
	
	public override void HandleActiveEnded ()
	{
		base.HandleActiveEnded ();
	}
}

public class CounterNormalBuff:BaseBuff {
	public int count = 0;
	public int activateCount = 0;
	public string skillName;
	
	public CounterNormalBuff() {
		uniqueID = "COUNTER_NORMAL_BUFF";
	}
	public CounterNormalBuff(float ratio, float duration, string id = "") {
		uniqueID = "COUNTER_NORMAL_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.COUNTER_NORMAL;
	}
	
	public override void HandleActiveEnded ()
	{
		base.HandleActiveEnded ();
	}
}

public class CounterMagicBuff:BaseBuff {
	public int count = 0;
	public int activateCount = 0;
	public string skillName;
	
	public CounterMagicBuff() {
		uniqueID = "COUNTER_MAGIC_BUFF";
	}
	public CounterMagicBuff(float ratio, float duration, string id = "") {
		uniqueID = "COUNTER_MAGIC_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.COUNTER_MAGIC;
	}
	
	public override void HandleActiveEnded ()
	{
		base.HandleActiveEnded ();
	}
}

public class ThornsBuff:BaseBuff {
	public float activeTime = -1;
	
	public ThornsBuff() {
		uniqueID = "THORNS_BUFF";
	}
	public ThornsBuff(float ratio, float duration, string id = "") {
		uniqueID = "THORNS_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.THORNS;
	}
	
	public override void HandleActiveEnded ()
	{
		base.HandleActiveEnded ();
	}
}

//BETRAYAL
public class BetrayalDebuff:BaseBuff {
	/// <summary>
	/// Side the unit held before the betrayal. It is written back to unit.ArmySide when the buff
	/// ends, so it must be set when the buff is applied.
	/// </summary>
	public BattleArmySide baseSide;
	
	public BetrayalDebuff() {
		uniqueID = "BETRAYAL_DEBUFF";
	}
	public BetrayalDebuff(float ratio, float duration, string id = "") {
		uniqueID = "BETRAYAL_DEBUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.BETRAYAL;
	}
	
	public override void HandleActiveEnded ()
	{
		base.HandleActiveEnded ();
		unit.ArmySide = baseSide;
	}
}

public class SoulBoundBarrierBuff:BaseBuff {
	public int grade = 1;
	
	public SoulBoundBarrierBuff() {
		uniqueID = "SOUL_BOUND_BARRIER_BUFF";
	}
	public SoulBoundBarrierBuff(float ratio, float duration, string id = "") {
		uniqueID = "SOUL_BOUND_BARRIER_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.SOUL_BOUND_BARRIER;
	}
}

public class DelayBuff:BaseBuff {
	public string delayAddstate;
	public BattleUnit owner = null;
	public BattleUnit target = null;
	public int level = 0;
	public bool isCritical = false;
	public float criticalPower;
	public float additiveVamp = 0;
	public long userId = -1;
	/// <summary>
	/// The default constructor uses a mixed-case key, which differs from the "DELAY_BUFF" prefix
	/// that the other constructor uses.
	/// </summary>
	public DelayBuff() {
		uniqueID = "DelayBuff";
	}
	public DelayBuff(float ratio, float duration, string id = "") {
		uniqueID = "DELAY_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.DELAY;
		// Unlike the other types here, this constructor marks the buff resistable.
		isResistable = true;
	}
	
	public override void HandleActiveEnded ()
	{
		base.HandleActiveEnded ();
		// When the delay runs out, the stored add-state is invoked with the saved owner, target,
		// level, user id and crit and vamp values. Every field read here must therefore be filled
		// before the buff expires.
		PassiveSkillHandler.InvokeOtherAddstate(delayAddstate, owner, target, level, userId, isCritical, criticalPower, additiveVamp);
	}
}

public class SisExceptDebuff:BaseBuff {
	
	public SisExceptDebuff() {
		uniqueID = "SIS_EXCEPT_DEBUFF";
	}
	public SisExceptDebuff(float ratio, float duration, string id = "") {
		uniqueID = "SIS_EXCEPT_DEBUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.SIS_EXCEPT;
	}
}

public class UnlockGuradianBuff:BaseBuff {
	/// <summary>
	/// X position the unit is put back to if the buff ends while the top timer still has time left.
	/// </summary>
	public float posX;
	
	public UnlockGuradianBuff() {
		uniqueID = "UNLOCK_GUARDIAN_BUFF";
	}
	public UnlockGuradianBuff(float ratio, float duration, string id = "") {
		uniqueID = "UNLOCK_GUARDIAN_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.UNLOCK_GUARDIAN;
	}
	
	public override void HandleActiveBegan ()
	{
		base.HandleActiveBegan ();
		// The shared guardian lock is set only when the buff is on a player-side unit.
		if(unit.ArmySide == BattleWorldManager.Shared.PlayerSide)
		{
			TWContext.Shared.isGuardianLock = true;
		}
	}
	
	public override void HandleActiveEnded ()
	{
		base.HandleActiveEnded ();
		// The lock is cleared whatever the unit's side. Then, if time remains, the unit is
		// move-locked, stopped and placed at posX.
		TWContext.Shared.isGuardianLock = false;
		if(TWTopTimeUIManager.Shared.GetTime() > 0)
		{
			unit.IsMoveLock = true;
			unit.MoveStop();
			unit.PosX = posX;
		}
	}
}

public class NoUnitDropDeBuff:BaseBuff {
	
	public NoUnitDropDeBuff() {
		uniqueID = "NO_UNIT_DROP_DEBUFF";
	}
	public NoUnitDropDeBuff(float ratio, float duration, string id = "") {
		uniqueID = "NO_UNIT_DROP_DEBUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.NO_UNIT_DROP;
	}
}


public class UnknownBuff:BaseBuff {
	
	public UnknownBuff() {
		uniqueID = "UNKNOWN_BUFF";
	}
	public UnknownBuff(float ratio, float duration, string id = "") {
		uniqueID = "UNKNOWN_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.UNKNOWN;
	}
}

public class VFXBuff:BaseBuff {
	public bool isInvisible = false;
	
	public VFXBuff() {
		uniqueID = "VFX_BUFF";
	}
	public VFXBuff(float ratio, float duration, string id = "") {
		uniqueID = "VFX_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.VFX;
	}
	
	public override void HandleActiveEnded ()
	{
		base.HandleActiveEnded ();
		// Only invisible variants touch the model; they put its local Z back to 0 on ending.
		if(isInvisible)
		{
			unit.FBXCharacter.transform.SetLocalZ(0);
		}
	}
}

public class AuraBuff:BaseBuff {
	/// <summary>
	/// Target and value-target settings for the aura. This class only stores them and has no
	/// default constructor.
	/// </summary>
	public PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillTarget target;
	public PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget statTarget;
	public PassiveSkillDefinition.PassiveSkillHandlerDefinition.PassiveSkillValueTarget valueTarget;
	public bool isOwner;
	public string stringValue = string.Empty;

	public AuraBuff(float ratio, float duration, string id = "") {
		uniqueID = "AURA_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.AURA;
	}
}
