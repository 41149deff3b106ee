/*
 * Holds a battle unit's stat set in ObscuredFloat fields from the CodeStage anti-cheat library. It
 * also provides a derived attack delay, two text summaries, and a field-by-field copy that Clone
 * uses to build an independent instance.
 */
using System;

using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class BattleUnitProps
{
	public ObscuredFloat movePerSec;
	public ObscuredFloat primaryAttackPerSec;
	public ObscuredFloat attackDamage;
	public ObscuredFloat pureAtkDmg;
	public ObscuredFloat normalPenetrate;
	public ObscuredFloat magicPenetrate;
	public ObscuredFloat criticalRate;
	public ObscuredFloat vampRate;
	public ObscuredFloat criticalPower;
	public ObscuredFloat damageManipulateRatio;
	public ObscuredFloat defense;
	public ObscuredFloat pureDefense;
	public ObscuredFloat resist;
	public ObscuredFloat pureResist;
	public ObscuredFloat maxHp;
	public ObscuredFloat pureMaxHP;
	public ObscuredFloat resistDamage;
	public ObscuredFloat resistKnockback;
	public ObscuredFloat resistDebuff;
	public ObscuredFloat resistStun;
	public ObscuredFloat interruptBuff;
	public ObscuredFloat healAmount;
	public ObscuredFloat resilience;
	public ObscuredFloat dodge;
	public ObscuredFloat hitRate;

	/// <summary>
	/// This is the only field with an explicit initial value, 1.0.
	/// </summary>
	public ObscuredFloat motionSpeed = 1.0f;

	public BattleUnitProps() {}
	/// <summary>
	/// Stored as a rate and exposed as its reciprocal. A rate of 2 per second reads as a 0.5 second
	/// delay, and setting a delay of 0.25 stores a rate of 4. A zero on either side divides by zero
	/// under float rules.
	/// </summary>
	public ObscuredFloat PrimaryAttackDelaySec
	{
		get
		{
			return 1.0f / this.primaryAttackPerSec;
		}
		set
		{
			this.primaryAttackPerSec = 1.0f / value;
		}
	}
	public override string ToString()
	{
		return string.Format("atk:{0} aps:{1} move:{2} max.hp:{3} def:{4} rst:{5}", this.attackDamage, this.primaryAttackPerSec, this.movePerSec, this.maxHp, this.defense, this.resist);
	}
	/// <summary>
	/// Lists only the four pure values (attack, max HP, defense, resist), separated by spaces,
	/// unlike ToString's labelled effective values.
	/// </summary>
	public string GetSnapshot()
	{
		return string.Format("{0} {1} {2} {3}", this.pureAtkDmg, this.pureMaxHP, this.pureDefense, this.pureResist);
	}
	/// <summary>
	/// Copies every field one by one. A new field must be added here, or Clone will leave it at its
	/// default. A null argument throws.
	/// </summary>
	public void CopyFrom(BattleUnitProps other)
	{
		this.movePerSec = other.movePerSec;
		this.primaryAttackPerSec = other.primaryAttackPerSec;
		this.attackDamage = other.attackDamage;
		this.pureAtkDmg = other.pureAtkDmg;
		this.normalPenetrate = other.normalPenetrate;
		this.magicPenetrate = other.magicPenetrate;
		this.criticalRate = other.criticalRate;
		this.criticalPower = other.criticalPower;
		this.damageManipulateRatio = other.damageManipulateRatio;
		this.defense = other.defense;
		this.pureDefense = other.pureDefense;
		this.resist = other.resist;
		this.pureResist = other.pureResist;
		this.vampRate = other.vampRate;
		this.maxHp = other.maxHp;
		this.pureMaxHP = other.pureMaxHP;
		this.resistDamage = other.resistDamage;
		this.resistKnockback = other.resistKnockback;
		this.resistDebuff = other.resistDebuff;
		this.resistStun = other.resistStun;
		this.interruptBuff = other.interruptBuff;
		this.healAmount = other.healAmount;
		this.resilience = other.resilience;
		this.dodge = other.dodge;
		this.hitRate = other.hitRate;
		this.motionSpeed = other.motionSpeed;
	}
	public BattleUnitProps Clone()
	{
		BattleUnitProps ret = new BattleUnitProps();
		ret.CopyFrom(this);
		return ret;
	}
}
