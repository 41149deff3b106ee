/*
 * Walks a lobby NPC between two horizontal offsets that are kept inside the lobby bounds,
 * alternating move and idle phases of random length. Set starts the path through unit.Move2Point.
 * Update then switches between PauseMove and ResumeMove whenever the elapsed durationTime passes
 * waitTime. MovePauseAndLoopAnimation freezes this cycle in Wait, and Resume restores the state
 * saved at that moment.
 */
using UnityEngine;

public class PointToPointAnimation : NPCAnimation
{
    /// <summary>
    /// Wait is entered only through MovePauseAndLoopAnimation, and Update does nothing in it.
    /// </summary>
    enum NPCState
    {
        Idle,
        Move,
        Wait,
    }

    private NPCState state = NPCState.Idle;
    /// <summary>
    /// Holds the state at the moment of pausing so Resume returns to it.
    /// </summary>
    private NPCState pause_state = NPCState.Idle;

	public void Set(float start, float end, bool is_direction_random = true)
    {
        // start and end are offsets from the parent's x and are shifted so the absolute position
        // lands exactly on the bound; with parent x 100, start -150 and LobbyMin 0, start becomes
        // -100, which is absolute 0.
        if (unit.transform.parent.position.x + start < LobbyUIManager.Shared.LobbyMin)
        {
            start -= (unit.transform.parent.position.x + start - LobbyUIManager.Shared.LobbyMin);
        }
        else if (unit.transform.parent.position.x + start > LobbyUIManager.Shared.LobbyMax)
        {
            start -= (unit.transform.parent.position.x + start - LobbyUIManager.Shared.LobbyMax);
        }

        if (unit.transform.parent.position.x + end < LobbyUIManager.Shared.LobbyMin)
        {
            end -= (unit.transform.parent.position.x + end - LobbyUIManager.Shared.LobbyMin);
        }
        else if (unit.transform.parent.position.x + end > LobbyUIManager.Shared.LobbyMax)
        {
            end -= (unit.transform.parent.position.x + end - LobbyUIManager.Shared.LobbyMax);
        }

        // Both points keep the unit's current y, so the movement is purely horizontal.
        Vector2 start_vec = new Vector2(start, unit.Position.y);
        Vector2 end_vec = new Vector2(end, unit.Position.y);

        unit.MovePerSec = Random.Range(40f, 70f);
        if (is_direction_random)
        {
            // The integer Random.Range(0, 2) returns 0 or 1, so each direction is picked half the
            // time.
            if (Random.Range(0, 2) == 0)
            {
                unit.Move2Point(start_vec, end_vec);
            }
            else
            {
                unit.Move2Point(end_vec, start_vec);
            }
        }
        else
        {
            unit.Move2Point(start_vec, end_vec);
        }
    }

    public override void MovePauseAndLoopAnimation(string ani)
    {
        base.MovePauseAndLoopAnimation(ani);

        // Pause and Resume must alternate: a second pause before Resume saves Wait itself, and
        // Resume would then stay in Wait.
        pause_state = state;
        state = NPCState.Wait;
    }
    public override void Resume()
    {
        base.Resume();

        state = pause_state;
    }

    private void Update()
    {
        switch (state)
        {
            case NPCState.Idle: 
                // The first Move phase begins only once durationTime passes the waitTime inherited
                // from the base class; each later phase lasts 1 to 5 seconds.
                durationTime += Time.deltaTime;
                if (waitTime < durationTime)
                {
                    waitTime = Random.Range(1f, 5f);
                    durationTime = 0f;

                    unit.ResumeMove();
                    state = NPCState.Move;
                }
                break;

            case NPCState.Move:
                durationTime += Time.deltaTime;
                if (waitTime < durationTime)
                {
                    // After 1 to 5 seconds of movement the unit stops and the timer restarts for
                    // the idle phase.
                    unit.PauseMove();
                    waitTime = Random.Range(1f, 5f);
                    durationTime = 0f;

                    state = NPCState.Idle;
                }
                break;

            case NPCState.Wait: break;
        }
    }
}
