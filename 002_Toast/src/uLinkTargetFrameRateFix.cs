using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("")]
public class uLinkTargetFrameRateFix : MonoBehaviour
{
    /// <summary>
    /// Silently drops the requested rate while vSyncCount is nonzero. It is not stored, so a later
    /// switch to vSync off keeps whatever rate was in force before.
    /// </summary>
    public static void SetTargetFrameRate(int frameRate)
    {
        if (QualitySettings.vSyncCount != 0) // don't allow developer to set framerate if vSync is enabled
            return;

        Application.targetFrameRate = frameRate;
    }
}
