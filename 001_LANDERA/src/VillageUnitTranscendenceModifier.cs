/*
 * Gives a unit one accessory per entry in its Parts list. New copies those definitions,
 * ApplyModification wraps each copy in a VillageUnitPartsModifier bound to the same unit,
 * AdvanceTime forwards each tick, and ClearModification clears and disposes them.
 */
using UnityEngine;
using System.Collections.Generic;

public class VillageUnitTranscendenceModifier : VillageUnitModifier
{
    List<CharacterPartsDefinition> parts = new List<CharacterPartsDefinition>();

    protected VillageUnitTranscendenceModifier()
    {
    }

    public static VillageUnitTranscendenceModifier New (VillageUnit u)
    {
        // Returns null rather than an empty modifier when there is no unit or no parts list.
        if (u == null || u.Parts == null) {
            return null;
        }

        VillageUnitTranscendenceModifier ret = new VillageUnitTranscendenceModifier ();
        foreach (CharacterPartsDefinition def in u.Parts) {
            ret.parts.Add (def.Clone ());
        }

        return ret;
    }
        
    public override void Dispose ()
    {
        base.Dispose ();
    }

    public List<VillageUnitPartsModifier> partMods = new List<VillageUnitPartsModifier> ();

    public override void ApplyModification ()
    {
        base.ApplyModification ();
        foreach (CharacterPartsDefinition part in parts) {
            // Each child gets this modifier's unit; its own ApplyModification is not called here.
            VillageUnitPartsModifier mod = new VillageUnitPartsModifier (part);
            mod.Unit = Unit;
            partMods.Add (mod);
        }
    }

    public override void AdvanceTime (float dt_sec)
    {
        base.AdvanceTime (dt_sec);

        foreach (VillageUnitPartsModifier mod in partMods) {
            mod.AdvanceTime (dt_sec);
        }
    }

    public override void ClearModification ()
    {
        foreach (VillageUnitPartsModifier mod in partMods) {
            // Each child is cleared before it is disposed, then the list is emptied so a later
            // ApplyModification starts fresh.
            mod.ClearModification ();
            mod.Dispose ();
        }
        partMods.Clear ();

        base.ClearModification ();
    }


}
