/*
 * Publishes this camera's ScreenHelper as a static instance in Awake, registers it with
 * SceneSharedObjectManager in Start, and clears that instance when the manager disposes its
 * registered objects.
 */
using UnityEngine;

public partial class ScreenHelper : MonoBehaviour, ISceneSharedObject {

    public const float kLOGICAL_GUIDE_SCREEN_WIDTH = 960f;
    public const float kLOGICAL_SCREEN_HEIGHT = 640f;

    ScreenHelper() {
    }



    #region Singleton
    static ScreenHelper _shared = null;
    public static ScreenHelper Shared { get{ return _shared ; } }
    #endregion



    public void RegisterToSceneSharedObjectManager() {
        SceneSharedObjectManager.Register(this);
    }



    #region ISceneSharedObject implementations
    public void DisposeSharedObject() {
        _shared = null;
    }
    #endregion



    // Use this for initialization
    void Awake() {
        _shared = this;

        // A size of 320 gives a view 640 units tall, matching kLOGICAL_SCREEN_HEIGHT.
        camera.orthographicSize = 320;
    }

    void Start() {
        RegisterToSceneSharedObjectManager();
    }
}
