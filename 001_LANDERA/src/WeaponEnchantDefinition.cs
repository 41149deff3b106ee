/*
 * Describes one weapon enchant option: its display formats, unlock condition, allowed weapon grade
 * range, the slot type and stat it converts, and its minimum and maximum conversion values.
 * ParseRemote forwards to Parse, which copies the columns it knows and leaves the other fields at
 * their defaults.
 */
using System.Collections;

public class WeaponEnchantDefinition : IKeyDefinitionData
{
	/// <summary>
	/// The stats an enchant can affect, matched by exact name from the convert_target column.
	/// </summary>
	public enum ConvertTarget
	{
		ATK_DMG_VALUE,
		PENETRATE_DEF_VALUE,
		PENETRATE_RST_VALUE,
		HP_VALUE,
		DEF_VALUE,
		RST_VALUE,
		ATK_DMG_RATIO,
		ATK_SPD_RATIO,
		HP_RATIO,
		DMG_DECR_RATIO,
		CRIT_PROB_RATIO,
		VAMP_RATIO,
		CRIT_POWER_RATIO,
		DEF_RATIO,
		RST_RATIO,
		DODGE_RATIO,
		HITRATE_RATIO
	}

	public const float kCriticalRatio = 1f;

	public string keyname;

	public string listFormat;

	public string dspFormat;

	public int unlockCondition;

	public int gradeMin;

	public int gradeMax;

	public EWEAPON_SLOT_TYPE convertType;

	public ConvertTarget convertTarget;

	public string exclusiveKey;

	public float convertValueMin;

	public float convertValueMax;

	public string GetDefinitionKeyName()
	{
		return keyname;
	}

	public void DisposeDefinition()
	{
		keyname = null;
	}

	public void UpdateOutsideLink()
	{
	}

	public static WeaponEnchantDefinition ParseRemote(Hashtable h)
	{
		return Parse(h);
	}

	public static WeaponEnchantDefinition Parse(Hashtable h)
	{
		WeaponEnchantDefinition weaponEnchantDefinition = new WeaponEnchantDefinition();
		foreach (object item in h.Keys)
		{
			string key = item as string;
			switch (key)
			{
			// Both "id" and "key" set keyname; if a row has both, the one enumerated last wins.
			case "id":
			case "key":
				weaponEnchantDefinition.keyname = (string)h[key];
				break;
			case "list_format":
				weaponEnchantDefinition.listFormat = (string)h[key];
				break;
			case "dsp_format":
				weaponEnchantDefinition.dspFormat = (string)h[key];
				break;
			case "unlock_cond":
				// Integer columns arrive as boxed floats and are truncated, so 3.0 becomes 3.
				weaponEnchantDefinition.unlockCondition = (int)(float)h[key];
				break;
			case "weapongradecond_min":
				weaponEnchantDefinition.gradeMin = (int)(float)h[key];
				break;
			case "weapongradecond_max":
				weaponEnchantDefinition.gradeMax = (int)(float)h[key];
				break;
			case "convert_type":
				// An unknown slot name leaves convertType at its default.
				if (System.Enum.IsDefined(typeof(EWEAPON_SLOT_TYPE), (string)h[key]))
				{
					weaponEnchantDefinition.convertType = (EWEAPON_SLOT_TYPE)System.Enum.Parse(typeof(EWEAPON_SLOT_TYPE), (string)h[key]);
				}
				break;
			case "convert_target":
				// There is no name check here, so an unknown target name makes Enum.Parse throw
				// and ends the parse.
				weaponEnchantDefinition.convertTarget = (ConvertTarget)System.Enum.Parse(typeof(ConvertTarget), (string)h[key]);
				break;
			case "convert_value_min":
				// Kept as float, so fractional value ranges are preserved.
				weaponEnchantDefinition.convertValueMin = (float)h[key];
				break;
			case "convert_value_max":
				weaponEnchantDefinition.convertValueMax = (float)h[key];
				break;
			}
		}
		return weaponEnchantDefinition;
	}
}
