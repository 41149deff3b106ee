/*
 * Abstract contract for extra battle-unit data that subclasses parse from a Hashtable, clone,
 * copy, relink and dispose.
 */
using System.Collections;


public abstract class BattleUnitExData
{
	public abstract void Dispose();
	public abstract void UpdateDataLink();
	public abstract void Parse(Hashtable h);

	public abstract BattleUnitExData Clone();
	public abstract void CopyFrom(BattleUnitExData src);
}
