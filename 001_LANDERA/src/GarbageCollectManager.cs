using UnityEngine;

public class GarbageCollectManager : MonoBehaviour {
    public int forceFrameFreq = 30;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        // Collects once every forceFrameFreq frames, so zero would divide by zero.
        if (Time.frameCount % forceFrameFreq == 0)
        {
            System.GC.Collect();
        }
	}
}
