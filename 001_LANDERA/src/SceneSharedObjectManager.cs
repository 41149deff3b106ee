using UnityEngine;
using System.Collections.Generic;
using System;

// NOTE: include this where Awake() is not virtual to prevent from being ignored.
public class SceneSharedObjectManager : MonoBehaviour {

    // Very initial (since 2012-10-13)
    private List<ISceneSharedObject> sharedObjects = new List<ISceneSharedObject>();

    #region Singleton
    protected static SceneSharedObjectManager _shared = null;
    public  static SceneSharedObjectManager  Shared {
        get {
            return _shared;
        }
    }

    private void Awake() {
        if ( _shared != null ) {
        }
        _shared = this;
    }
    #endregion



    // Not inherit Start() because this MonoBehaviour is ffor pre-loading Mono classes.
    void Start() {
    }



    private void OnDestroy() {
        // Shared is already null while each object's DisposeSharedObject runs.
        _shared = null;

        DisposeSceneSharedObjects();
    }



    /// <summary>
    /// Needs a live manager: Shared is null before its Awake and after OnDestroy.
    /// </summary>
    public static void Register(ISceneSharedObject scene_shared) {
        Shared.sharedObjects.AddUnique(scene_shared);
    }


    
    // Very initial (since 2012-10-13)
    protected void DisposeSceneSharedObjects() {
        // A failing dispose is only logged as a warning, so the remaining objects are still
        // disposed.
        foreach ( ISceneSharedObject scene_shared in sharedObjects ) {
            try {
                scene_shared.DisposeSharedObject();
            }
            catch ( Exception e ) {
                Debug.LogWarning(e);
            }
        }
    }
}
