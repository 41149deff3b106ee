/*
 * Keeps this object's x and y locked to the moving camera's position while leaving its own z
 * untouched, by subscribing to the camera's position-change event and unsubscribing on destroy.
 */
using UnityEngine;

public class FollowCamera : MonoBehaviour 
{	
	// Use this for initialization
	void Start () {
        if (MovingCamera.Shared == null)
        {
            // Without a shared camera the object never follows.
            return;
        }
        MovingCamera.Shared.OnChangedPosition += HandleCameraPositionChanged;
        MovingCamera.Shared.Position = MovingCamera.Shared.Position;    // 최초 1번 실행
	}
    void OnDestroy()
    {
        if (MovingCamera.Shared != null)
        {
            MovingCamera.Shared.OnChangedPosition -= HandleCameraPositionChanged;
        }
    }
    void HandleCameraPositionChanged(Vector2 newpos)
    {
        transform.position = KyExtension.ToXYN(newpos, transform.position.z);
    }
}
