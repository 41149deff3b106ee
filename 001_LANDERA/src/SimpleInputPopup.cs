/*
 * Popup that, on a left mouse press, removes itself from the popup list and then calls
 * inputDownEvent; presses are ignored while inputDownEvent is null.
 */
using UnityEngine;

public class SimpleInputPopup : Popup
{
    public VoidDelegate       inputDownEvent;
    public VoidDelegate       inputUpEvent;

    private void Update()
    {
        if(Input.GetMouseButtonDown(0))
        {
            if (inputDownEvent != null)
            {
                Exit();
                inputDownEvent();
            }
        }
    }

    public override void Init()
    {

    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this);
    }
}
