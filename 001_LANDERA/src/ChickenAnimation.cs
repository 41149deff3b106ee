/*
 * Spawns a hen and two chicks under this object at a random point on a fixed horizontal line, then
 * drives them with a small timer-based state machine. All three are sent to move between the two
 * end points. Each cycle they walk for a random time and pause for one second. Then the hen alone
 * plays its "action" clip twice, idles for one more second, and walking resumes. Start creates the
 * units and so must run before Update does any work. Update gives all three units frame time in
 * every state, and OnDestroy frees them.
 */
using UnityEngine;

public class ChickenAnimation : MonoBehaviour
{
    /// <summary>
    /// Both ends share y = -194, so the path is horizontal and Start picks the spawn x between -930
    /// and 187.
    /// </summary>
    readonly Vector2 kCHICKEN_POSITION_START = new Vector2(-930, -194);
    readonly Vector2 kCHICKEN_POSITION_END = new Vector2(187, -194);

    VillageUnit chickenUnit;
    VillageUnit littleChickenUnit_1;
    VillageUnit littleChickenUnit_2;

    float durationTime;
    float waitTime;
    /// <summary>
    /// The cycle is Move, then Idle, then Action, then ActionIdle, then Move again. durationTime
    /// counts seconds spent in the current state, and waitTime is that state's limit.
    /// </summary>
    ChickenState state;
    private enum ChickenState
    {
        Idle,
        ActionIdle,
        Move,
        Action,
    }

    void Start()
    {
        state = ChickenState.Move;
        // The first walk lasts a random 1 to 5 seconds before the first pause.
        waitTime = Random.Range(1.0f, 5.0f);
        durationTime = 0;

        if (chickenUnit == null)
        {
            // Random.Range(0, 1.0f) uses the float overload, so the hen can start anywhere on the
            // path; a draw of 0.5 gives x = -371.5.
            chickenUnit = VillageUnit.New("NPC/NPC@CHICKEN", "NPC/texture_npc_chicken", null, null, this.transform, Vector2.Lerp(kCHICKEN_POSITION_START, kCHICKEN_POSITION_END, Random.Range(0, 1.0f)).ToXYN(-40), "Chicken");
            // The chicks sit 50 and 110 units to the right of the hen. With the hen at x = -371.5,
            // they are at -321.5 and -261.5.
            Vector2 littleChickenUnit_1_Pos = new Vector2(chickenUnit.Position.x + 50, chickenUnit.Position.y);
            Vector2 littleChickenUnit_2_Pos = new Vector2(chickenUnit.Position.x + 110, chickenUnit.Position.y);
            littleChickenUnit_1 = VillageUnit.New("NPC/NPC@LITTLE_CHICKEN", "NPC/texture_npc_chicken", null, null, this.transform, littleChickenUnit_1_Pos.ToXYN(-50), "little Chicken");
            littleChickenUnit_2 = VillageUnit.New("NPC/NPC@LITTLE_CHICKEN", "NPC/texture_npc_chicken", null, null, this.transform, littleChickenUnit_2_Pos.ToXYN(-50), "little Chicken");
        }
        this.chickenUnit.HasWeapon = true;
        this.littleChickenUnit_1.HasWeapon = true;
        this.littleChickenUnit_2.HasWeapon = true;
        this.chickenUnit.MovePerSec = 50;
        this.littleChickenUnit_1.MovePerSec = 50;
        this.littleChickenUnit_2.MovePerSec = 50;
        this.chickenUnit.Move2Point(kCHICKEN_POSITION_START, kCHICKEN_POSITION_END, true, 99999);
        this.littleChickenUnit_1.Move2Point(kCHICKEN_POSITION_START, kCHICKEN_POSITION_END, true, 99999);
        this.littleChickenUnit_2.Move2Point(kCHICKEN_POSITION_START, kCHICKEN_POSITION_END, true, 99999);
    }

    void Update()
    {
        if (chickenUnit == null)
            return;

        switch (state)
        {
            case ChickenState.Idle:
                {
                    durationTime += Time.deltaTime;
                    // After the one-second pause, the hen plays "action" twice through nested
                    // completion callbacks. The innermost callback switches it to "idle" and
                    // starts a one-second ActionIdle.
                    if (waitTime < durationTime)
                    {
                        chickenUnit.Fbx.Play("action", delegate(object o)
                        {
                            chickenUnit.Fbx.Play("action", delegate(object o2)
                            {
                                chickenUnit.Fbx.Play("idle", null, null, true);
                                waitTime = 1.0f;
                                durationTime = 0;
                                state = ChickenState.ActionIdle;
                            }, null, true);
                        }, null, true);
                        // Action has no timer, so the machine waits here until the second clip's
                        // callback changes the state.
                        state = ChickenState.Action;
                    }
                }
                break;
            case ChickenState.ActionIdle:
                {
                    durationTime += Time.deltaTime;
                    if (waitTime < durationTime)
                    {
                        // A fresh walk length is drawn each time walking resumes; a draw of 2.7
                        // means the next pause comes after about 2.7 seconds.
                        waitTime = Random.Range(1.0f, 5.0f);
                        durationTime = 0;
                        chickenUnit.ResumeMove();
                        littleChickenUnit_1.ResumeMove();
                        littleChickenUnit_2.ResumeMove();
                        state = ChickenState.Move;
                    }
                }
                break;
            case ChickenState.Move:
                {
                    durationTime += Time.deltaTime;
                    if (waitTime < durationTime)
                    {
                        // All three units pause here and resume together in ActionIdle.
                        chickenUnit.PauseMove();
                        littleChickenUnit_1.PauseMove();
                        littleChickenUnit_2.PauseMove();
                        waitTime = 1.0f;
                        durationTime = 0;
                        state = ChickenState.Idle;
                    }
                }
                break;
            case ChickenState.Action:
                break;
        }

        // This runs after the switch in every state, including Action, so each unit receives frame
        // time even while paused.
        chickenUnit.AdvanceTime(Time.deltaTime);
        littleChickenUnit_1.AdvanceTime(Time.deltaTime);
        littleChickenUnit_2.AdvanceTime(Time.deltaTime);
    }

    Vector2 CalcLittleChickenMovePos(Vector2 pos, float gap)
    {
        pos.x += Vector2.Distance(pos, chickenUnit.Position);
        if (gap == 30)
            Debug.Log(pos);
        return pos;
    }

    void OnDestroy()
    {
        // This relies on Start having created all three units.
        chickenUnit.Free();
        littleChickenUnit_1.Free();
        littleChickenUnit_2.Free();
    }
}
