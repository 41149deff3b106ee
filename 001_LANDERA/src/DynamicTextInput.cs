using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// DynamicTextInput to allow user text entry
/// Recreated from tk2dUITextInput
/// </summary>
[ExecuteInEditMode]
public class DynamicTextInput : MonoBehaviour
{
	/// Item to capture input focus
	public tk2dUIItem selectionBtn;
	
	/// Label to display entered text
	public DynamicText inputLabel;
	
	/// Shows when the field is empty and has no input focus
	public DynamicText emptyDisplayLabel;
	
	/// GameObject visible when not selected
	public GameObject unSelectedStateGO;
	
	/// GameObject visible when selected
	public GameObject selectedStateGO;
    
    /// GameObject cursor
    public GameObject cursor;
	
	/// <summary>
	/// Kept serialized but hidden so assignment goes through LayoutItem, which moves the OnReshape
	/// subscription with it.
	/// </summary>
	[SerializeField][HideInInspector] private tk2dUILayout layoutItem;
	
	/// Width of visible text
	public float fieldLength = 1.0f;
	
	/// Maximum number of characters allowed
	public int maxCharacterLength = 30;
	
	/// Text to display when no text has been input
	public string emptyDisplayText;
	
	/// Whether or not this field is to display input as password
	public bool isPasswordField;
	
	/// Character to display for each character if this is a password field
	public string passwordChar = "*";
    
    /// Keyboard type
    public TouchScreenKeyboardType keyboardtype;
	
	/// Name of method to send event through selectionBtn sendMessageTarget
	public string SendMessageOnTextChangeMethodName = string.Empty;
	
	/// Callback action to fire when text changes
	public Action<DynamicTextInput> OnTextChange = null;
	
	public tk2dUILayout LayoutItem
	{
		get
		{
			return layoutItem;
		}
		set
		{
			// The equality check prevents the same handler from being attached twice to one
			// layout.
			if (layoutItem != value)
			{
				// detach previous, if any
				if (layoutItem != null)
				{
					layoutItem.OnReshape -= LayoutReshaped;
				}
				
				layoutItem = value;
				
				// attach new, if any
				if (layoutItem != null)
				{
					layoutItem.OnReshape += LayoutReshaped;
				}
			}
		}
	}
	
	public GameObject SendMessageTarget
	{
		get
		{
			return (selectionBtn != null) ? selectionBtn.sendMessageTarget : null;
		}
		set
		{
			if (selectionBtn != null && selectionBtn.sendMessageTarget != value)
			{
				selectionBtn.sendMessageTarget = value;
			}
		}
	}
	
	public bool IsFocus
	{
		get
		{
			return isSelected;
		}
	}
	
	private string text = string.Empty;
	public string Text
	{
		get
		{
			return text;
		}
		set
		{
			// Assigning the current value does nothing. LayoutReshaped clears the field first to
			// force a redraw.
			if (text != value)
			{
				text = value;
				// Null becomes empty so the length checks below never see null.
				if (text == null) text = string.Empty;
				
				// trim text to max allowed
				if (text.Length > maxCharacterLength)
				{
					// Longer input is cut to its start. With a limit of 30, a 35-character paste
					// keeps the first 30.
					text = text.Substring(0, maxCharacterLength);
				}
				
				FormatTextForDisplay(text);
				
				if (isSelected)
					SetCursorPosition();
			}
		}
	}
	
    private void Awake() {
        // IME composition is switched on so composed characters arrive through Input.inputString.
        Input.imeCompositionMode = IMECompositionMode.On;
        
        SetState();
		ShowDisplayText();
	}
	private bool wasStartedCalled = false;
	private bool wasOnAnyPressEventAttached = false;
    /// <summary>
    /// The first OnEnable runs before Start, so only Start attaches AnyPress the first time. Later
    /// enables reattach it in OnEnable.
    /// </summary>
    private void Start() {
		wasStartedCalled = true;
		
        if(tk2dUIManager.Instance__NoCreate != null) {
			tk2dUIManager.Instance.OnAnyPress += AnyPress;
		}
        wasOnAnyPressEventAttached = true;
	}
	private void OnEnable() {
		if (wasStartedCalled && !wasOnAnyPressEventAttached) {
			if (tk2dUIManager.Instance__NoCreate != null) {
				tk2dUIManager.Instance.OnAnyPress += AnyPress;
			}
		}
		
		if (layoutItem != null) {
			layoutItem.OnReshape += LayoutReshaped;
		}
		
		// OnDisable removes this handler, so each enable and disable pair stays balanced.
		selectionBtn.OnClick += InputSelected;
	}
	private void OnDisable() {
		if (tk2dUIManager.Instance__NoCreate != null) {
			tk2dUIManager.Instance.OnAnyPress -= AnyPress;
			if (listenForKeyboardText) {
				tk2dUIManager.Instance.OnInputUpdate -= ListenForKeyboardTextUpdate;
			}
		}
		wasOnAnyPressEventAttached = false;
		
		selectionBtn.OnClick -= InputSelected;
		
		listenForKeyboardText = false;
		
		if (layoutItem != null) {
			layoutItem.OnReshape -= LayoutReshaped;
		}
	}
	
	/// <summary>
	/// Set focus to this text input
	/// </summary>
	public void SetFocus()
	{
		if (!IsFocus)
		{
			InputSelected();
		}
	}
	
	/// <summary>
	/// Determine how much of the input text can be visibly displayed
	/// </summary>
	private void FormatTextForDisplay(string modifiedText)
	{
		// pw fields
		if (isPasswordField) {
			int length = modifiedText.Length;
			// Only the first character of passwordChar is used. If it is empty, '*' is used. For
			// example, "abc" becomes "***".
			char mask = (passwordChar.Length > 0) ? passwordChar[0] : '*';
			modifiedText = string.Empty;
			modifiedText = modifiedText.PadRight(length, mask);
		}
		
		inputLabel.Text = modifiedText;
		
		// trim text to fit in designed width; don't rely on max char length
		while (inputLabel.renderer.bounds.extents.x * 2.0f > fieldLength)
		{
			modifiedText = modifiedText.Substring(1, modifiedText.Length - 1);
			inputLabel.Text = modifiedText;
		}
		
		// hide/show the default text
		if (modifiedText.Length == 0 && !listenForKeyboardText)
		{
			ShowDisplayText();
		}
		else
		{
			HideDisplayText();
		}
	}
	
	private void ListenForKeyboardTextUpdate()
	{
        var isChanged = false;
        var tmpText = text;
        string inputstring = Input.inputString;
        if (!string.IsNullOrEmpty(inputstring) && !isPasswordField) {
            Debug.Log(inputstring);
        }
        foreach (char c in inputstring) {
            if (c == "\b"[0]) {
                if (tmpText.Length != 0) {
                    tmpText = tmpText.Substring(0, tmpText.Length - 1);
                    isChanged = true;
                }
            }
            else {
                // The field is single-line. Newlines, tab and escape (27) are dropped.
                if (c == "\n"[0] || c == "\r"[0]) {  // "\n" for Mac, "\r" for windows.
                    continue;
                }
                else if (c == '\t' || c == 27) {
                    continue;
                }
                else {
                    tmpText += c;
                    isChanged = true;
                }
            }
        }
        if (isChanged) {
            // Going through Text applies the length cap and redraw before listeners see the
            // change. RequireReceiver makes Unity log an error if the target has no such method.
            Text = tmpText;
            if (OnTextChange != null) OnTextChange(this);
            if (SendMessageTarget != null && SendMessageOnTextChangeMethodName.Length > 0)
            {
                SendMessageTarget.SendMessage(SendMessageOnTextChangeMethodName, this, SendMessageOptions.RequireReceiver);
            }
        }
	}
	
	private void InputSelected()
	{
        if (text.Length == 0)
        {
            HideDisplayText();            
        }

		isSelected = true;
        // The guard stops a second click on a focused field from subscribing the update handler
        // again.
        if ( !listenForKeyboardText )
        {
		tk2dUIManager.Instance.OnInputUpdate += ListenForKeyboardTextUpdate;
        }
        listenForKeyboardText = true;
		SetState();
		SetCursorPosition();
		
        // In the editor, input comes only from Input.inputString. On other platforms the on-screen
        // keyboard is also opened and mirrored.
        if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor) {
            TouchScreenKeyboard.hideInput = false;
            keyboard = TouchScreenKeyboard.Open(text, keyboardtype, false, false, isPasswordField, false);
            StartCoroutine(TouchScreenKeyboardLoop());
        }
	}
    /// <summary>
    /// Copies the keyboard text every frame while it is open, takes its final text, then drops
    /// focus if still focused.
    /// </summary>
    private IEnumerator TouchScreenKeyboardLoop() {
        while (keyboard != null && !keyboard.done && keyboard.active) {
            Text = keyboard.text;
            yield return null;
        }
        if (keyboard != null) {
            Text = keyboard.text;
        }
        if (isSelected) {
            InputDeselected();
        }
    }
	private void InputDeselected()
	{
		if (text.Length == 0)
		{
			ShowDisplayText();
		}

		isSelected = false;
        if (listenForKeyboardText)
        {
		    tk2dUIManager.Instance.OnInputUpdate -= ListenForKeyboardTextUpdate;
        }
        listenForKeyboardText = false;
        
		SetState();
        
        // Only a keyboard that is still open is closed. Clearing the reference also ends
        // TouchScreenKeyboardLoop.
        if (keyboard != null && !keyboard.done) {
            keyboard.active = false;
        }
        keyboard = null;
	}
	
	private void AnyPress()
	{
		// A press on any other UI item takes focus away from this field.
		if (isSelected && tk2dUIManager.Instance.PressedUIItem != selectionBtn)
		{
			InputDeselected();
		}
	}
	
    private TouchScreenKeyboard keyboard;
	private bool listenForKeyboardText = false;
	
	private bool isSelected = false;
	private bool isDisplayTextShown = false;

	private void SetState()
	{
		tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(unSelectedStateGO, !isSelected);
		tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(selectedStateGO, isSelected);
        tk2dUIBaseItemControl.ChangeGameObjectActiveState(cursor, isSelected);
	}
    
    /// <summary>
	/// Ugly way of moving the cursor according to the alignment and padding of the text
	/// </summary>
    private void SetCursorPosition() {
        // Left anchors place the cursor at twice the width to the right, right anchors at twice
        // the width to the left, and other anchors at one width. For example, a left-anchored
        // label with width 0.3 puts the cursor at x + (0.3 + 0.002) * 2 = x + 0.604.
        var multiplierx = 1.0f;
        var offsetx = 0.002f;
        if (inputLabel.Anchor == SysFontText.PivotAlignment.MiddleLeft || 
            inputLabel.Anchor == SysFontText.PivotAlignment.UpperLeft ||
            inputLabel.Anchor == SysFontText.PivotAlignment.LowerLeft) {
            multiplierx = 2.0f;
        }
        else if (inputLabel.Anchor == SysFontText.PivotAlignment.LowerRight ||
                inputLabel.Anchor == SysFontText.PivotAlignment.MiddleRight ||
                inputLabel.Anchor == SysFontText.PivotAlignment.UpperRight) {
            multiplierx = -2.0f;
            offsetx = 0.012f;
        }
        
        cursor.transform.localPosition = new Vector3(inputLabel.transform.localPosition.x +
            (inputLabel.SysFontText.TextWidthPixels + offsetx) * multiplierx, cursor.transform.localPosition.y, cursor.transform.localPosition.z);
    }
	
	private void ShowDisplayText()
	{
		// The flag makes repeated show and hide calls no-ops.
		if (!isDisplayTextShown)
		{
			isDisplayTextShown = true;
			if (emptyDisplayLabel != null)
			{
				emptyDisplayLabel.Text = emptyDisplayText;
				tk2dUIBaseItemControl.ChangeGameObjectActiveState(emptyDisplayLabel.gameObject, true);
			}
			tk2dUIBaseItemControl.ChangeGameObjectActiveState(inputLabel.gameObject, false);
		}
	}
	
	private void HideDisplayText() {
		if (isDisplayTextShown)
		{
			isDisplayTextShown = false;
			if (emptyDisplayLabel != null)
			{
				tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(emptyDisplayLabel.gameObject, false);
			}
			tk2dUIBaseItemControl.ChangeGameObjectActiveState(inputLabel.gameObject, true);
		}
	}
	
	private void LayoutReshaped( Vector3 dMin, Vector3 dMax )
	{
		// apply offset to input field width
		fieldLength += (dMax.x - dMin.x);
		
		// update text to render correctly
		var t = text;
		// Clearing first gets past the setter's equality check, so the text is re-trimmed to the
		// new width.
		text = string.Empty;
		Text = t;
	}
}
