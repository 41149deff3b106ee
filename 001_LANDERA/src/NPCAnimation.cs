/*
 * Scripted movement component for village NPCs. New attaches an animation to a unit by type
 * string, and subclasses halt the unit's walk to loop a clip, then restart the walk through
 * Resume.
 */
using UnityEngine;

public class NPCAnimation : MonoBehaviour
{
    [SerializeField]
    protected VillageUnit unit;

    [SerializeField]
    protected float durationTime;

    [SerializeField]
    protected float waitTime;

    /// <summary>
    /// Only "CHICKEN" is handled; any other type is logged and null is returned.
    /// </summary>
    public static NPCAnimation New(string type, VillageUnit target)
    {
        NPCAnimation animation = null;
        Debug.Log(type);
        switch (type)
        {
            case "CHICKEN":
                animation = target.gameObject.AddComponent<PointToPointAnimation>();
                animation.unit = target;

                break;
        } // switch

        return animation;
    } // New

    public virtual void MovePauseAndLoopAnimation(string ani)
    {
        unit.PauseMove();
        unit.Fbx.PlayLoop(ani, 0.1f, 9999, 0.7f, 1f);
    } // MovePauseAndLoopAnimation

    public virtual void Resume()
    {
        unit.ResumeMove();
    }
}
