/*
 * At Start, shrinks this object's x and y scale by the view-to-guide width ratio, only when the
 * view is narrower than the guide.
 */
using UnityEngine;

public class ScreenScaler : MonoBehaviour {

	// Use this for initialization
	void Awake () {
	}
	
	void Start() {
        if ( ScreenHelper.Shared.IsNarrowThanGuide ) {
            float scale_multiplier = ScreenHelper.Shared.ScaleMultiplierForGuide;
            transform.localScale = new Vector3( scale_multiplier, scale_multiplier, 1f );
        }
	}

    public void Dispose() {
    }

    void AdvanceTime(float dt_sec) {
    }
}
