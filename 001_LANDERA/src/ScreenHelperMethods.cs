/*
 * Derives world-space screen edges and scale factors from the orthographic camera's view size,
 * with a 960-unit-wide guide area centred inside it.
 */
using UnityEngine;

public partial class ScreenHelper : MonoBehaviour {

    /// <summary>
    /// Measured from the view's left edge, not from its centre as ScreenLeft is; a 1136-wide view
    /// gives 88.
    /// </summary>
    public float LOGICAL_GUIDE_SCREEN_LEFT {
        get {
            return ( CameraViewSize.x - kLOGICAL_GUIDE_SCREEN_WIDTH ) / 2f;
        }
    }

    public float LOGICAL_GUIDE_SCREEN_RIGHT {
        get {
            Vector2 view_size = CameraViewSize;
            return view_size.x - ( view_size.x - kLOGICAL_GUIDE_SCREEN_WIDTH ) / 2f;
        }
    }

    

    public float ScreenLeft {
        get {
            return -CameraViewSize.x / 2f;
        }
    }

    public float ScreenRight {
        get {
            return CameraViewSize.x / 2f;
        }
    }

    public float CameraScreenLeft {
        get {
            return -CameraViewSize.x / 2f + MovingCamera.Shared.Position.x;
        }
    }

    public float CameraScreenRight {
        get {
            return CameraViewSize.x / 2f + MovingCamera.Shared.Position.x;
        }
    }

    /// <summary>
    /// Orthographic size is half the height and width is height times aspect, so 320 at 16:9 gives
    /// about 1137.8 by 640.
    /// </summary>
    public Vector2 CameraViewSize {
        get {
            return ( new Vector2(camera.orthographicSize * camera.aspect, camera.orthographicSize) ) * 2;
        }
    }

    public float ScaleMultiplierForGuide {
        get {
            return CameraViewSize.x / kLOGICAL_GUIDE_SCREEN_WIDTH;
        }
    }

    /// <summary>
    /// True when the 960-unit guide is wider than the view.
    /// </summary>
    public bool IsNarrowThanGuide {
        get {
            return ScaleMultiplierForGuide < 1f;
        }
    }
}
