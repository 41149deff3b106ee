/*
 * Shows or hides one quit-confirmation popup. The first call builds an OK/Cancel popup with
 * localized texts and marks it open. A later call while it is open closes it instead. Confirming
 * quits the app, and either button clears the open flag.
 */
using UnityEngine;

public class LSAndroidPlugin
{
    static bool onQuitPopup = false;

    public static bool OnQuitPopup { get { return onQuitPopup; } }
    static public void ToggleQuitPop()
    {
        // 팝업창이 켜져있으면 끈다.
        if (onQuitPopup)
        {
            // Closes the popup kept from the previous call.
            exitPop.Exit();
        }
        else
        {
            exitPop = ServerError.CreateQuitPopup(
            DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_EXIT_GAME_TITLE")
            , DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_EXIT_GAME_DESC")
            , DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG")
            , DynamicTextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG")
            , SimpleMessageBoxPopup.Style.OK_CANCEL
            , () =>
            {
                onQuitPopup = false;
                Application.Quit();
            }
            , () =>
            {
                onQuitPopup = false;
            }
            );
            exitPop.transform.SetLocalZ(Camera.main.transform.position.z + Camera.main.nearClipPlane + 100f);
            onQuitPopup = true;
        }
    }

    static VoidDelegate ccx;
    static VoidDelegate ccy;
    /// <summary>
    /// Holds the popup from the last show so the next toggle can close it.
    /// </summary>
    static SimpleMessageBoxPopup exitPop = null;
}
