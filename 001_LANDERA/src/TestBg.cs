/*
 * Test driver that widens the camera's x range and, each frame, advances the camera before the
 * background so the background reads this frame's camera movement.
 */
using UnityEngine;

public class TestBg : MonoBehaviour {
    public ParallaxBgManager bgmanager;
    // Use this for initialization
    void Start()
    {
        MovingCamera.Shared.MinCameraPosX = -2000f;
        MovingCamera.Shared.MaxCameraPosX = 100000f;
    }

    void Update() {
        float dt = Time.deltaTime;
        MovingCamera.Shared.AdvanceTime(dt);
        bgmanager.AdvanceTime(dt);
    }
}
