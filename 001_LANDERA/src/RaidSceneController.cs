/*
 * Runs the raid scene's lifetime. Awake requires a RaidContext and creates the RaidController,
 * which starts on the next frame. Each Update advances the controller and then the world by the
 * same delta, and the raid singletons are purged when the object is destroyed.
 */
using UnityEngine;

public class RaidSceneController : MonoBehaviour
{
    public static int uniqueNum = 0;

    private void Awake()
    {
        // Entering the scene without a RaidContext throws.
        if (RaidContext.Shared == null)
            throw new System.Exception();

        RaidController.Create();
    }

    private void Start()
    {
        MuInterval.NextFrameOnceUnique(() => RaidController.Shared.Run());
        BattleUnit.ResetUniqueID();
    }

    public static void AllPurge()
    {
        RaidContext.Purge();
        RaidController.Purge();
        RaidFlowManager.Purge();
    }

    private void OnDestroy()
    {
        RaidContext.Purge();
        RaidController.Purge();
        RaidFlowManager.Purge();
    }

    private void Update()
    {
        var deltaTime = Time.deltaTime;

        RaidController.Shared.AdvanceTime(deltaTime);
        RaidWorldManager.Shared.AdvanceTime(deltaTime);
    }

}
