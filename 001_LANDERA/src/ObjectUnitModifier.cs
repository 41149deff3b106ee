/*
 * Base lifecycle for unit modifiers: apply, advance time and clear, each empty by default.
 */
using UnityEngine;

public class ObjectUnitModifier
{
    public ObjectUnitModifier()
    {
    }
    public virtual void ApplyModification()
    {
    }
    public virtual void AdvanceTime(float dt_sec)
    {

    }
    public virtual void ClearModification()
    {
    }
}
