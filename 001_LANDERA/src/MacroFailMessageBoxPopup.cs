/*
 * Shows a message with a countdown of the macro penalty, appending the remaining minutes and
 * seconds every frame and closing itself once the penalty has run out.
 */
using UnityEngine;

public class MacroFailMessageBoxPopup : SimpleMessageBoxPopup
{
    public string _originMessage;

    public string OriginMessage
    {
        get { return _originMessage; }
        set { _originMessage = value; }
    }

    void Update()
    {
        int diff = (int)PlayerInfo.Shared.MacroPenaltyRemainTime().TotalSeconds;

        if (diff <= 0)
        {
            diff = 0;
            Exit();
            return;
        }

        this.MessageStr = _originMessage + string.Format(" {0:00}:{1:00}", diff / 60, diff % 60);
    }
}
