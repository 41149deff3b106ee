/*
 * Unity scene entry point for RPvP. Awake requires an RPvPContext and creates the controller,
 * Start defers Run to the next frame, Update advances the controller and then the world each
 * frame, and OnDestroy purges the shared singletons.
 */
using UnityEngine;
 
public class RPvPSceneController : MonoBehaviour {
	public static int uniqueNum;

	protected void Awake () {
		// Throws if no context exists.
		if(RPvPContext.Shared == null) {
			throw new System.Exception();
		}

		RPvPController.Create();
	}

	protected void Start() {
		MuInterval.NextFrameOnceUnique(()=>RPvPController.Shared.Run());
		// This runs in the current Start call, before the deferred Run on the next frame.
		BattleUnit.ResetUniqueID();
	}

	public static void AllPurge() {
		RPvPContext.Purge();
		RPvPController.Purge();
		RPvPFlowManager.Purge();
	}

	void OnDestroy() {
		RPvPContext.Purge();
		RPvPController.Purge();
		RPvPFlowManager.Purge();
	}

	void Update() {
		float dt_sec = Time.deltaTime;

		RPvPController.Shared.AdvanceTime(dt_sec);
		RPvPWorldManager.Shared.AdvanceTime(dt_sec);
	}
}
