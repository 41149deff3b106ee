/*
 * Hides the message on Awake, shows it when tk2dEvent_Click runs, and hides it again 1.5 seconds
 * later via Invoke.
 */
using UnityEngine;

public class StageLockButton : MonoBehaviour {
    [SerializeField]
    GameObject messageObj;

    void Awake()
    {
        messageObj.SetActive(false);
    }

	void tk2dEvent_Click () {
        messageObj.SetActive(true);
        this.Invoke("Interval", 1.5f);
	}

    void Interval()
    {
        messageObj.SetActive(false);
    }
}
