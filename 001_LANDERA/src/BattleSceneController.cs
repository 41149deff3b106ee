/*
 * Unity entry point for the battle scene. Awake requires BattleContext to exist and creates the
 * controller, Start runs it on the next frame, and Update advances the tutorial, controller and
 * world each frame unless paused. OnDestroy purges the shared managers.
 */
using System;
using UnityEngine;

public class BattleSceneController : MonoBehaviour
{
    /// <summary>
    /// A static flag, so pausing stops all per-frame advancing from Update.
    /// </summary>
    public static bool isPause = false;

    void Awake()
    {
        if (BattleContext.Shared == null)
        {
            throw new Exception();
        }
        
        BattleController.Create();
    }
    
    void Start()
    {
        MuInterval.NextFrameOnceUnique(delegate
        {
            BattleController.Shared.Run();
            
		}, false);
    }

    public static void AllPurge()
    {
        BattleContext.Purge();

        BattleController.Purge();

        TutorialManager.Purge();

        // The flow manager is purged last, after the context, controller and tutorial.
        BattleFlowManager.Purge();
    }
    
    void OnDestroy()
    {
        BattleContext.Purge();

        BattleController.Purge();

        TutorialManager.Purge();

        BattleFlowManager.Purge();
    }

    void Update()
    {
        if (isPause)
            return;

        float dt_sec = Time.deltaTime;
        
        TutorialManager.Shared.AdvanceTime(dt_sec);
        
        BattleController.Shared.AdvanceTime(dt_sec);
        BattleWorldManager.Shared.AdvanceTime(dt_sec);
    }
}
