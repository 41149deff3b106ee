/*
 * Runs the soul scene for as long as it lasts. Awake creates SoulController and Start runs it a
 * frame later. Update advances it and the world manager by the frame time unless isPause is set,
 * and OnDestroy or AllPurge purges the shared soul objects.
 */
using UnityEngine;
using System;

// SoulScene에서 사용할 컨트롤러.
// 게임 씬의 시작 부터 끝까지 유지되는 컨트롤러.
public class SoulSceneController : MonoBehaviour {

    #region Private Methods.

    private void Awake() {
		// SoulContext must already exist when the scene loads, or Awake throws.
		if (SoulContext.Shared == null)
			throw new Exception();

		SoulController.Create();
    }

    private void Start() {
		MuInterval.NextFrameOnceUnique(() => {
			SoulController.Shared.Run();
		});
    }

    #endregion

    #region Public Methods

    public static void AllPurge() {
		SoulContext.Purge();
		SoulController.Purge();
		SoulFlowManager.Purge();
    }

    #endregion

    #region MonoBehaviour Methods
    private void OnDestroy() {
		SoulContext.Purge();
		SoulController.Purge();
		SoulFlowManager.Purge();
    }

	public static bool isPause = false;
    private void Update() {
		if (isPause) {
			return;
		}
        float time = Time.deltaTime;
		SoulController.Shared.AdvanceTime(time);
		SoulWorldManager.Shared.AdvanceTime(time);
    }

    #endregion
}
