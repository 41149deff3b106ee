/*
 * Holds what a battle unit rewards: gold and experience amounts, weapon and hero chest counts, and
 * drop counts for gold and several chest kinds. Parse fills it from a Hashtable, and the setters
 * are protected, so other classes only read the values. Absent keys leave their field at 0, and
 * unknown keys are ignored.
 */
using UnityEngine;
using System.Collections;

public class BattleUnitReward
{
	#region constants & variables
	
	private int goldAmount;
	private int expAmount;
	
	private int weaponChestAmount;
	private int heroAmount;

	#region DropItem Data
	//Gold
	private int goldDropNum;
	/// <summary>
	/// Read from "gold_split_time"; it is kept as a float, unlike every other reward value.
	/// </summary>
	private float goldDropDurationSec;

	//Event Items
	//각인석부터 반지상자까지는 type만 다르다.
	private int runeChestDropNum;
	private int breadChestDropNum;
	private int eventChestDropNum;
	private int secretChestDropNum;
	private int treasureChestDropNum;
	private int ringChestDropNum;

	#endregion

	#endregion

	#region properties
	public int GoldAmount { get { return this.goldAmount; } protected set { this.goldAmount = value; } }
	public int ExpAmount { get { return this.expAmount; } protected set { this.expAmount = value; } }

	public int WeaponChestAmount { get { return this.weaponChestAmount; } protected set { this.weaponChestAmount = value; } }
	/// <summary>
	/// Backed by heroAmount and read from the "hero_chest" key.
	/// </summary>
	public int HeroChestAmount { get { return this.heroAmount; } protected set { this.heroAmount = value; } }

	#region Drop item properties
	public int GoldDropNum
	{
		get
		{
			return this.goldDropNum;
		}
		protected set
		{
			this.goldDropNum = value;
		}
	}

	public float GoldDropDurationSec
	{
		get
		{
			return this.goldDropDurationSec;
		}
		protected set
		{
			this.goldDropDurationSec = value;
		}
	}

	public int RuneChestDropNum
	{
		get
		{
			return this.runeChestDropNum;
		}
		protected set
		{
			this.runeChestDropNum = value;
		}
	}

	public int BreadChestDropNum
	{
		get
		{
			return this.breadChestDropNum;
		}
		protected set
		{
			this.breadChestDropNum = value;
		}
	}

	public int EventChestDropNum
	{
		get
		{
			return this.eventChestDropNum;
		}
		protected set
		{
			this.eventChestDropNum = value;
		}
	}

	public int SecretChestDropNum
	{
		get
		{
			return this.secretChestDropNum;
		}
		protected set
		{
			this.secretChestDropNum = value;
		}
	}

	public int TreasureChestDropNum
	{
		get
		{
			return this.treasureChestDropNum;
		}
		protected set
		{
			this.treasureChestDropNum = value;
		}
	}

	public int RingChestDropNum
	{
		get
		{
			return this.ringChestDropNum;
		}
		protected set
		{
			this.ringChestDropNum = value;
		}
	}
	#endregion
	#endregion
	
	public BattleUnitReward()
	{}
	
	/// <summary>
	/// Lists only the four main amounts and leaves out the drop counts.
	/// </summary>
	public override string ToString()
	{
		return string.Format("[BattleUnitReward] gold:{0} exp:{1} w.chest:{2} h.chest:{3}",
			this.GoldAmount, this.ExpAmount, this.WeaponChestAmount, this.HeroChestAmount);
	}
	
	/// <summary>
	/// Each integer is unboxed as float and truncated toward zero, so 12.7 becomes 12. A value that
	/// is not a boxed float throws InvalidCastException, and a null value throws
	/// NullReferenceException.
	/// </summary>
	public static BattleUnitReward Parse(Hashtable h)
	{
		var batle_unit_reward = new BattleUnitReward();

		// A null table throws NullReferenceException here; BattleSpawnDefinition.Parse passes one
		// when its "reward" value is not a Hashtable.
		foreach (string k in h.Keys)
		{
			switch (k)
			{
				case "gold": batle_unit_reward.GoldAmount = (int)(float)h[k]; break;
				case "exp": batle_unit_reward.ExpAmount = (int)(float)h[k]; break;
					
				case "weapon_chest": batle_unit_reward.WeaponChestAmount = (int)(float)h[k]; break;
				case "hero_chest": batle_unit_reward.HeroChestAmount = (int)(float)h[k]; break;

					#region drop item parse
				case "rune_chest": batle_unit_reward.RuneChestDropNum = (int)(float)h[k]; break;
				case "bread_chest": batle_unit_reward.BreadChestDropNum = (int)(float)h[k]; break;

					//Gold
				case "gold_split_count" : batle_unit_reward.GoldDropNum = (int)(float)h[k]; break;
				case "gold_split_time" : batle_unit_reward.GoldDropDurationSec = (float)h[k]; break;

				case "event_item_chest": batle_unit_reward.EventChestDropNum = (int)(float)h[k]; break;

				case "secret_chest" : batle_unit_reward.SecretChestDropNum = (int)(float)h[k]; break;
				case "treasure_chest" : batle_unit_reward.TreasureChestDropNum = (int)(float)h[k]; break;
				case "ring_chest" : batle_unit_reward.RingChestDropNum = (int)(float)h[k]; break;
					#endregion
			}
		}

		return batle_unit_reward;
	}
}
