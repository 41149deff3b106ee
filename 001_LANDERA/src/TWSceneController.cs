/*
 * Drives the TW scene. Awake requires an existing TWContext and creates the controller, and Start
 * schedules the controller's Run for the next frame and resets unit ids. Update passes each
 * frame's delta to the controller and the world manager, and destruction purges the three shared
 * managers.
 */
using UnityEngine;
using System;

public class TWSceneController : MonoBehaviour {
    public static int uniqueNum = 0;
    private void Awake() {
        if(TWContext.Shared == null) {
            throw new Exception();
        }
        
        TWController.Create();
    }
    
    private void Start() {
        MuInterval.NextFrameOnceUnique(() => {
            TWController.Shared.Run();
        }, false);
        
        BattleUnit.ResetUniqueID();
    }
    
    public static void AllPurge() {
        TWContext.Purge ();
        TWController.Purge ();
        TWFlowManager.Purge ();
    }
    
    private void OnDestroy() {
        TWContext.Purge();
        TWController.Purge();
        TWFlowManager.Purge();
    }
    
    private void Update() {
        float dt_sec = Time.deltaTime;
        TWController.Shared.AdvanceTime(dt_sec);
        TWWorldManager.Shared.AdvanceTime(dt_sec);
    }
}
