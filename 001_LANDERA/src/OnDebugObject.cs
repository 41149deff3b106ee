/*
 * Keeps this object active only while Config.IsDebug is set, deciding once in Awake.
 */
using UnityEngine;

public class OnDebugObject : MonoBehaviour {
    void Start() {

    }

    // Update is called once per frame
    void Update ()
    {
	
	}

    void Awake()
    {
        if (!Config.IsDebug) {
            base.gameObject.SetActive(false);
        }
        else {
            base.gameObject.SetActive(true);
        }
    }
}
