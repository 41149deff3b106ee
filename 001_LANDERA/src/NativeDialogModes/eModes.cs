/*
 * Two native dialog modes, with zero and one set explicitly.
 */
namespace NativeDialogModes
{
    public enum eModes
    {
        WEBVIEW_DIALOG_MODE = 0,
        FAST_APP_SWITCH_SHARE_DIALOG = 1
    }
}
