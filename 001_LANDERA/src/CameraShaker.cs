/*
 * Jitters a camera transform for a timed burst: an on-screen button sets shake, Update offsets the
 * local position each frame while shake stays above zero, and the position saved at the start of
 * the burst is restored once it runs out.
 */
using UnityEngine;

// http://forum.unity3d.com/threads/93279-Easy-Camera-Shake-Script-6-lines-469-KB-unitypackage?p=1261155#post1261155
public class CameraShaker : MonoBehaviour {
    public Transform camTransform;
    public float shake = 0;
    public float shakeAmount = 1.0f;   
    public float decreaseFactor = 1.0f;
    private Vector3 originalPos;
    private bool shaking = false;
    void Awake() {
        if (camTransform == null) {
            camTransform = GetComponent(typeof(Transform)) as Transform;
        }
    }
    void OnGUI() {
        if (GUI.Button(new Rect(100, 100, 100, 100), "shake")) {
            shake = 0.5f;
        }
    }
    void Update() {
        if (shake > 0){
            if (!shaking) {
                // Captured only on the first frame of a burst, so every offset is taken from the
                // same rest point.
                originalPos = camTransform.localPosition;
                shaking = true;
            }
            // Each frame adds a fresh random offset of up to shakeAmount to the position held when the shake began.
            camTransform.localPosition = originalPos + Random.insideUnitSphere * shakeAmount;
            // With shake 0.5 and decreaseFactor 1, the burst lasts about half a second.
            shake -= (Time.deltaTime * decreaseFactor);
        } else if (shaking) {
            camTransform.localPosition = originalPos;
            shaking = false;
        }
    }
}
