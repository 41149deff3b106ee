/*
 * Unity component that creates and runs the PvP controller, advances it and the world each frame,
 * and purges the PvP singletons when destroyed; Awake throws if no PvPContext exists.
 */
using System;

using UnityEngine;

public class PvPSceneController : MonoBehaviour {
    void Awake () {
        if (PvPContext.Shared == null) 
        {
            throw new Exception();
        }

        PvPController.Create();
    }
    
    void Start () {
        // Run is deferred to the next frame rather than called in Start.
        MuInterval.NextFrameOnceUnique(
            ()=> {
                PvPController.Shared.Run();
            });
    }

    public static void AllPurge() {
        PvPContext.Purge();
        PvPController.Purge();
        PvPFlowManager.Purge();
    }
    
    void OnDestroy() {
        PvPContext.Purge();
        PvPController.Purge();
        PvPFlowManager.Purge();
    }
    
    void Update () {
        float _time_sec = Time.deltaTime;
        PvPController.Shared.AdvanceTime(_time_sec);
        PvPWorldManager.Shared.AdvanceTime(_time_sec);
    }
}
