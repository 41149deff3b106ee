/*
 * Fits a 960x640 logical screen into the device screen in Awake, setting the main camera's
 * orthographic size and the margins and pixel-to-logical ratio that other code reads through
 * Shared.
 */
using UnityEngine;


public class UIScreenHelper : MonoBehaviour
{
    public const float kLOGICAL_GUIDE_SCREEN_WIDTH = 960.0f;
    public const float kLOGICAL_SCREEN_HEIGHT = 640f;

    private UIScreenHelper() { }

    static private UIScreenHelper _share = null;
    static public UIScreenHelper Shared
    {
        get
        {
            return _share;
        }
    }

    [SerializeField]
    float camera_ortho_size;

    [SerializeField]
    float screen_size_margin_x;
    [SerializeField]
    float screen_size_margin_y;
    [SerializeField]
    float screen_size_ratio;

    public float ScreenSizeMarginX { get { return screen_size_margin_x; } }
    public float ScreenSizeMarginY { get { return screen_size_margin_y; } }
    public float ScreenSizeRatio { get { return screen_size_ratio; } }


    void Awake()
    {
        // Only the first instance becomes Shared and loads Config, but every instance still sets
        // the camera.
        if (_share == null)
        {
            _share = this;
            Config.LoadSetting();
        }

        // Example wider than 3:2: 1136x640 gives size 320, margin x (1136 - 960) / 2 = 88 and
        // ratio 1.
        if (((float)Screen.width / (float)Screen.height) > (kLOGICAL_GUIDE_SCREEN_WIDTH / kLOGICAL_SCREEN_HEIGHT))
        {
            camera_ortho_size = 320f;
            // (Width - Height*ratio)/2
            // 화면총크기에서 fix ratio한 사이즈의 (왼쪽)남는 부분
            screen_size_margin_x = ((float)Screen.width - ((float)Screen.height * (kLOGICAL_GUIDE_SCREEN_WIDTH / kLOGICAL_SCREEN_HEIGHT))) / 2f;
            screen_size_margin_y = 0f;

            // Height fills the screen exactly here, so 640 pixels map to 640 logical units.
            screen_size_ratio = kLOGICAL_SCREEN_HEIGHT / (float)Screen.height;
        }
        else
        {// 검은 줄이 상하에 보임.
            // Example 1024x768: size 768 / (1024 / 960) * 0.5 = 360, margin y about 42.67, ratio
            // 640 / 682.67 = 0.9375.
            camera_ortho_size = ((float)Screen.height / ((float)Screen.width / kLOGICAL_GUIDE_SCREEN_WIDTH)) * 0.5f;
            screen_size_margin_x = 0f;
            float WH = (kLOGICAL_SCREEN_HEIGHT / kLOGICAL_GUIDE_SCREEN_WIDTH);
            screen_size_margin_y = ((float)Screen.height - ((float)Screen.width * WH)) / 2f;

            screen_size_ratio = kLOGICAL_SCREEN_HEIGHT / ((float)Screen.height - (screen_size_margin_y * 2));
        }

        Camera.main.orthographicSize = camera_ortho_size;
        tk2dCamera.Instance.forceResolutionInEditor = false;
    }
}
