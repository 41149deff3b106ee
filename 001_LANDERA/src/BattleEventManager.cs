using UnityEngine;

public class BattleEventManager
{
    /// <summary>
    /// The protected constructor allows only subclasses to create instances.
    /// </summary>
    protected BattleEventManager()
    {

    }

    /// <summary>
    /// Advances the time.
    /// </summary>
    /// <param name="dt_sec">Dt sec.</param>
    public void AdvanceTime(float dt_sec)
    {

    }
}
