/*
 * Gives a unit all of its character parts at once by holding one BattleUnitPartsModifier per part
 * definition. The factories clone the definitions, and ApplyModification builds the child
 * modifiers bound to the same unit. AdvanceTime forwards time to each child, and ClearModification
 * clears, disposes and drops them.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleUnitTranscendenceModifier : BattleUnitModifier
{
	private List<CharacterPartsDefinition> parts = new List<CharacterPartsDefinition>();
	
	public List<BattleUnitPartsModifier> partMods = new List<BattleUnitPartsModifier>();
	
	/// <summary>
	/// Protected so that instances come from the New factories.
	/// </summary>
	protected BattleUnitTranscendenceModifier() : base()
	{
	}

	public static BattleUnitTranscendenceModifier New(BattleUnit u)
	{
		if (u == null) return null;
		// A unit definition takes priority. If its part list is null, the result is null with no
		// fallback, because the character definition is used only when the unit definition itself
		// is null.
		if (u.unitDefinition != null) {
			CharacterPartsDefinition[] ps = u.unitDefinition.GetUnitParts();
			if (ps != null) {
				BattleUnitTranscendenceModifier ret = new BattleUnitTranscendenceModifier();
				foreach(CharacterPartsDefinition p in ps) {
					ret.parts.Add(p.Clone());
				}
				return ret;
			}
		} else {
			if (u.CharacterDefinition != null && u.CharacterDefinition.parts != null) {
				BattleUnitTranscendenceModifier ret = new BattleUnitTranscendenceModifier ();
				foreach (CharacterPartsDefinition p in u.CharacterDefinition.parts) {
					ret.parts.Add (p.Clone ());
				}
				return ret;
			}
		}
		return null;
	}
	
	public static BattleUnitTranscendenceModifier New(CharacterPartsDefinition[] parts)
	{
		if (parts == null) return null;
		BattleUnitTranscendenceModifier ret = new BattleUnitTranscendenceModifier();
		foreach(CharacterPartsDefinition p in parts) {
			ret.parts.Add(p.Clone());
		}
		return ret;
	}
	
	public override void Dispose()
	{
		base.Dispose ();
	}
	
	public override void ApplyModification ()
	{
		base.ApplyModification ();
		foreach(CharacterPartsDefinition p in parts) {
			BattleUnitPartsModifier part = new BattleUnitPartsModifier(p);
			part.Unit = Unit;
			partMods.Add(part);
		}
	}

	public override void AdvanceTime (float dt_sec)
	{
		base.AdvanceTime (dt_sec);
		foreach(BattleUnitPartsModifier pm in partMods) {
			pm.AdvanceTime(dt_sec);
		}
	}
	
	public override void ClearModification ()
	{
		foreach(BattleUnitPartsModifier pm in partMods) {
			pm.ClearModification();
			pm.Dispose();
		}
		// Emptying the list lets a later ApplyModification rebuild the children without
		// duplicates.
		partMods.Clear();
		base.ClearModification ();
	}

}
