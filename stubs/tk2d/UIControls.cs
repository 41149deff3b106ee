// Stand-in for 2D Toolkit's UI controls (toggle buttons and groups, up/down button, progress bar,
// scrollbar, scrollable area, text input, mask): each keeps its state (on/off, selected index, value,
// content length, text), follows presses of its tk2dUIItem, and raises its change events and
// messages when the state changes. Nothing is drawn.
using System;
using UnityEngine;

public class tk2dUIToggleButton : tk2dUIBaseItemControl
{
	public GameObject onStateGO;
	public GameObject offStateGO;
	public string SendMessageOnToggleMethodName = "";
	[SerializeField] private bool isOn;

	public event Action<tk2dUIToggleButton> OnToggle;

	internal tk2dUIToggleButtonGroup group;

	public bool IsOn
	{
		get { return isOn; }
		set
		{
			if (isOn == value) return;
			isOn = value;
			SetState();
			if (OnToggle != null) OnToggle(this);
			DoSendMessage(SendMessageOnToggleMethodName, this);
			// A button of a group turned on, by a click or by the code, is the group's selection.
			if (isOn && group != null) group.ButtonClicked(this);
		}
	}

	protected void Awake()
	{
		SetState();
	}

	protected void OnEnable()
	{
		if (uiItem) uiItem.OnClick += ButtonClick;
	}

	protected void OnDisable()
	{
		if (uiItem) uiItem.OnClick -= ButtonClick;
	}

	/// <summary>A click flips the button; in a group it selects the button instead.</summary>
	private void ButtonClick()
	{
		if (group != null) group.ButtonClicked(this);
		else IsOn = !IsOn;
	}

	private void SetState()
	{
		ChangeGameObjectActiveStateWithNullCheck(onStateGO, isOn);
		ChangeGameObjectActiveStateWithNullCheck(offStateGO, !isOn);
	}
}

public class tk2dUIToggleControl : tk2dUIToggleButton
{
}

public class tk2dUIToggleButtonGroup : MonoBehaviour
{
	[SerializeField] private tk2dUIToggleButton[] toggleBtns = new tk2dUIToggleButton[0];
	[SerializeField] private int selectedIndex;
	public GameObject sendMessageTarget;
	public string SendMessageOnChangeMethodName = "";

	public tk2dUIToggleButton[] ToggleBtns
	{
		get { return toggleBtns; }
	}

	public tk2dUIToggleButton SelectedToggleButton
	{
		get { return selectedIndex >= 0 && selectedIndex < toggleBtns.Length ? toggleBtns[selectedIndex] : null; }
	}

	/// <summary>
	/// Selecting a button turns it on and the others off, then sends the change message; choosing the
	/// button already selected and on changes nothing.
	/// </summary>
	public int SelectedIndex
	{
		get { return selectedIndex; }
		set
		{
			if (selectedIndex == value && SelectedToggleButton != null && SelectedToggleButton.IsOn) return;
			selectedIndex = value;
			SetButtons();
			if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnChangeMethodName))
			{
				sendMessageTarget.SendMessage(SendMessageOnChangeMethodName, this, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	protected void Awake()
	{
		Setup();
	}

	/// <summary>
	/// Replaces the group's buttons, all off: the new set's button is chosen (and announced) when
	/// SelectedIndex is next set.
	/// </summary>
	public void AddNewToggleButtons(tk2dUIToggleButton[] newToggleButtons)
	{
		foreach (tk2dUIToggleButton btn in toggleBtns)
		{
			if (btn != null && btn.group == this) btn.group = null;
		}
		toggleBtns = newToggleButtons ?? new tk2dUIToggleButton[0];
		foreach (tk2dUIToggleButton btn in toggleBtns)
		{
			if (btn != null)
			{
				btn.group = this;
				btn.IsOn = false;
			}
		}
	}

	internal void ButtonClicked(tk2dUIToggleButton btn)
	{
		int index = Array.IndexOf(toggleBtns, btn);
		if (index < 0) return;
		if (index == selectedIndex) SetButtons();
		else SelectedIndex = index;
	}

	private void Setup()
	{
		foreach (tk2dUIToggleButton btn in toggleBtns)
		{
			if (btn != null) btn.group = this;
		}
		SetButtons();
	}

	/// <summary>The others off first, then the selected one on, so its toggle message comes last.</summary>
	private void SetButtons()
	{
		for (int i = 0; i < toggleBtns.Length; i++)
		{
			if (toggleBtns[i] != null && i != selectedIndex) toggleBtns[i].IsOn = false;
		}
		if (SelectedToggleButton != null) SelectedToggleButton.IsOn = true;
	}
}

public class tk2dUIUpDownButton : tk2dUIBaseItemControl
{
	public GameObject upStateGO;
	public GameObject downStateGO;

	protected void OnEnable()
	{
		SetState(false);
		if (uiItem)
		{
			uiItem.OnDown += ButtonDown;
			uiItem.OnRelease += ButtonUp;
		}
	}

	protected void OnDisable()
	{
		if (uiItem)
		{
			uiItem.OnDown -= ButtonDown;
			uiItem.OnRelease -= ButtonUp;
		}
	}

	private void ButtonDown()
	{
		SetState(true);
	}

	private void ButtonUp()
	{
		SetState(false);
	}

	private void SetState(bool down)
	{
		ChangeGameObjectActiveStateWithNullCheck(upStateGO, !down);
		ChangeGameObjectActiveStateWithNullCheck(downStateGO, down);
	}
}

public class tk2dUIProgressBar : MonoBehaviour
{
	[SerializeField] private float percent;

	/// <summary>The bar's fill, 0 to 1.</summary>
	public float Value
	{
		get { return percent; }
		set { percent = Mathf.Clamp01(value); }
	}
}

public class tk2dUIScrollbar : MonoBehaviour
{
	public float scrollBarLength;
	public GameObject sendMessageTarget;
	public string SendMessageOnScrollMethodName = "";
	[SerializeField] private float _value;

	internal event Action<tk2dUIScrollbar> OnScroll;
	/// <summary>Raised when the bar's value is moved (not by SetScrollPercentWithoutEvent).</summary>
	public Action OnScrollToPosition;

	/// <summary>The bar's position, 0 to 1; moving it moves its scroll area, raises OnScrollToPosition and sends the scroll message.</summary>
	public float Value
	{
		get { return _value; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == _value) return;
			_value = v;
			if (OnScroll != null) OnScroll(this);
			if (OnScrollToPosition != null) OnScrollToPosition();
			if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnScrollMethodName))
			{
				sendMessageTarget.SendMessage(SendMessageOnScrollMethodName, this, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public float percent
	{
		get { return Value; }
	}

	public void SetScrollPercentWithoutEvent(float newScrollPercent)
	{
		_value = Mathf.Clamp01(newScrollPercent);
	}
}

public class tk2dUIScrollableArea : MonoBehaviour
{
	private enum Axes
	{
		XAxis,
		YAxis,
	}

	public GameObject contentContainer;
	public tk2dUIScrollbar scrollBar;
	[SerializeField] private Axes scrollAxes = Axes.YAxis;
	/// <summary>Kept as set by the game while it pauses its scroll handling.</summary>
	public bool OnPause;
	[SerializeField] private float contentLength;
	[SerializeField] private float visibleAreaLength;
	[SerializeField] private tk2dUILayoutContainer contentLayoutContainer;
	private float _value;

	public event Action<tk2dUIScrollableArea> OnScroll;

	public float ContentLength
	{
		get { return contentLength; }
		set
		{
			contentLength = Math.Max(value, 0);
			SetScrollPercentWithoutEvent(_value);
		}
	}

	public float VisibleAreaLength
	{
		get { return visibleAreaLength; }
		set
		{
			visibleAreaLength = Math.Max(value, 0);
			SetScrollPercentWithoutEvent(_value);
		}
	}

	public tk2dUILayoutContainer ContentLayoutContainer
	{
		get { return contentLayoutContainer; }
		set { contentLayoutContainer = value; }
	}

	public Transform ContentTransform
	{
		get { return contentContainer != null ? contentContainer.transform : null; }
	}

	/// <summary>The scroll position, 0 (start) to 1 (end); moving it moves the content and raises OnScroll.</summary>
	public float Value
	{
		get { return _value; }
		set
		{
			float v = Mathf.Clamp01(value);
			bool changed = v != _value;
			SetScrollPercentWithoutEvent(v);
			if (changed && OnScroll != null) OnScroll(this);
		}
	}

	public void SetScrollPercentWithoutEvent(float newScrollPercent)
	{
		_value = Mathf.Clamp01(newScrollPercent);
		if (contentContainer != null)
		{
			float offset = _value * Math.Max(contentLength - visibleAreaLength, 0);
			Transform t = contentContainer.transform;
			Vector3 p = t.localPosition;
			if (scrollAxes == Axes.XAxis) p.x = -offset;
			else p.y = offset;
			t.localPosition = p;
		}
		if (scrollBar != null) scrollBar.SetScrollPercentWithoutEvent(_value);
	}

	/// <summary>The content's length along the scroll axis: what its layout container spans (no meshes here to measure).</summary>
	public float MeasureContentLength()
	{
		if (contentLayoutContainer == null) return 0;
		Vector2 size = contentLayoutContainer.innerSize;
		return scrollAxes == Axes.XAxis ? size.x : size.y;
	}

	public void UpdateScrollbars()
	{
		if (scrollBar != null) scrollBar.SetScrollPercentWithoutEvent(_value);
	}

	protected void Awake()
	{
		if (scrollBar != null) scrollBar.OnScroll += ScrollBarMoved;
	}

	private void ScrollBarMoved(tk2dUIScrollbar bar)
	{
		Value = bar.Value;
	}
}

public class tk2dUITextInput : MonoBehaviour
{
	/// <summary>The item a tap on the field presses: it opens the on-screen keyboard.</summary>
	public tk2dUIItem selectionBtn;
	public tk2dTextMesh inputLabel;
	public string emptyDisplayText = "";
	public tk2dTextMesh emptyDisplayLabel;
	public GameObject unSelectedStateGO;
	public GameObject selectedStateGO;
	public int maxCharacterLength = 30;
	public bool isPasswordField;
	public string passwordChar = "*";
	public string SendMessageOnTextChangeMethodName = "";
	[SerializeField] private string text = "";

	public event Action<tk2dUITextInput> OnTextChange;

	private TouchScreenKeyboard keyboard;
	private bool isSelected;

	/// <summary>The field's change message goes to its item's target.</summary>
	public GameObject SendMessageTarget
	{
		get { return selectionBtn != null ? selectionBtn.sendMessageTarget : null; }
		set { if (selectionBtn != null) selectionBtn.sendMessageTarget = value; }
	}

	public bool IsFocus { get { return isSelected; } }

	/// <summary>The typed text (cut to maxCharacterLength); the empty label shows only while it is empty.</summary>
	public string Text
	{
		get { return text; }
		set
		{
			text = value ?? "";
			if (text.Length > maxCharacterLength) text = text.Substring(0, maxCharacterLength);
			if (inputLabel != null) inputLabel.text = isPasswordField ? new string(passwordChar.Length > 0 ? passwordChar[0] : '*', text.Length) : text;
			if (emptyDisplayLabel != null) emptyDisplayLabel.gameObject.SetActive(text.Length == 0);
		}
	}

	private void OnEnable()
	{
		if (selectionBtn != null) selectionBtn.OnClick += InputSelected;
	}

	private void OnDisable()
	{
		if (selectionBtn != null) selectionBtn.OnClick -= InputSelected;
		InputDeselected();
	}

	public void SetFocus()
	{
		if (!isSelected) InputSelected();
	}

	/// <summary>A tap on the field: it takes the focus and opens the on-screen keyboard with its text.</summary>
	private void InputSelected()
	{
		isSelected = true;
		SetState();
		keyboard = TouchScreenKeyboard.Open(text, TouchScreenKeyboardType.Default, false, false, isPasswordField);
	}

	private void InputDeselected()
	{
		isSelected = false;
		SetState();
		if (keyboard != null && !keyboard.done) keyboard.active = false;
		keyboard = null;
	}

	/// <summary>Each frame the field takes what the keyboard holds, raising its change event and message; done closes it.</summary>
	private void Update()
	{
		if (keyboard == null) return;
		if (keyboard.text != text)
		{
			Text = keyboard.text;
			if (OnTextChange != null) OnTextChange(this);
			if (SendMessageTarget != null && SendMessageOnTextChangeMethodName.Length > 0)
			{
				SendMessageTarget.SendMessage(SendMessageOnTextChangeMethodName, this, SendMessageOptions.RequireReceiver);
			}
		}
		if (keyboard.done || !keyboard.active) InputDeselected();
	}

	private void SetState()
	{
		tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(unSelectedStateGO, !isSelected);
		tk2dUIBaseItemControl.ChangeGameObjectActiveStateWithNullCheck(selectedStateGO, isSelected);
	}
}

/// <summary>A masking quad of the given size; Build has no mesh to make.</summary>
[RequireComponent(typeof(MeshRenderer))]
public class tk2dUIMask : MonoBehaviour
{
	public Vector2 size;

	public void Build()
	{
	}
}
