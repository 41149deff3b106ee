/*
 * Drives a message box popup in three styles: ERROR and CONFIRM show a single OK button, and
 * OK_CANCEL shows OK and Cancel. Every text exists twice, as a tk2dTextMesh and as a DynamicText.
 * Awake activates one set based on tk2dTextMesh.WasLoaded, ForceToDynamic can switch sets later,
 * and the string setters write to whichever set is active. Init wires the buttons to handlers that
 * report OK or CANCEL through OnClose.
 */
using UnityEngine;

public class SimpleMessageBoxPopup : global::Popup
{
	public enum Style {
		ERROR,
		CONFIRM,
		OK_CANCEL,
	}

	public PopupResultDelegate OnClose;
	
	[SerializeField] private Transform tmError;
	[SerializeField] private Transform tmBtnCancel;
	[SerializeField] private Transform tmBtnOk;
	[SerializeField] private Transform tmBtnSingleOk;
	[SerializeField] private tk2dTextMesh _txtCancel;
	[SerializeField] private tk2dTextMesh _txtOk;
	[SerializeField] private tk2dTextMesh _txtSingleOk;
	[SerializeField] private tk2dTextMesh _txtTitle;
	[SerializeField] private tk2dTextMesh _txtMessage;

	[SerializeField] private DynamicText _dTxtCancel;
	[SerializeField] private DynamicText _dTxtOk;
	[SerializeField] private DynamicText _dTxtSingleOk;
	[SerializeField] private DynamicText _dTxtTitle;
	[SerializeField] private DynamicText _dTxtMessage;
	
	protected Vector3 posDefaultOk;

	public SpriteButtonController BtnOk {
		// Each button property is null when its transform is unassigned, and Init skips null
		// buttons.
		get { return tmBtnOk == null ? null : tmBtnOk.GetComponent<SpriteButtonController>(); }
	}

	public SpriteButtonController BtnCancel {
		get { return tmBtnCancel == null ? null : tmBtnCancel.GetComponent<SpriteButtonController>(); }
	}

	public SpriteButtonController BtnSingleOk {
		get { return tmBtnSingleOk == null ? null : tmBtnSingleOk.GetComponent<SpriteButtonController>(); }
	}

	public override void Init ()
	{
		if (BtnOk != null) {
			BtnOk.OnClick += new ButtonBaseDelegate(btn_ok_OnClickHandler);
			BtnOk.ActiveButton(null);
		}
		
		if (BtnSingleOk != null) {
			BtnSingleOk.OnClick += new ButtonBaseDelegate(btn_ok_OnClickHandler);
			BtnSingleOk.ActiveButton(null);
		}
		
		if (BtnCancel != null) {
			BtnCancel.OnClick += new ButtonBaseDelegate(btn_cancel_OnClickHandler);
			BtnCancel.ActiveButton(null);
		}
	}

	/// <summary>
	/// Shared by both OK buttons.
	/// </summary>
	private void btn_ok_OnClickHandler(ButtonBaseController btn) {
		AudioManager.Shared.Play("SND_MESSAGE_CHECK");

		if (OnClose != null) {
			// OnClose is cleared before the call, so an Exit made from inside the callback takes
			// the ListPop branch instead of reporting again.
			var callback = OnClose;
			OnClose = null;
			callback(this, PopupResult.OK);
		}
	}
	
	private void btn_cancel_OnClickHandler(ButtonBaseController btn) {
		AudioManager.Shared.Play("SND_MESSAGE_CANCEL");

		if (OnClose != null) {
			var callback = OnClose;
			OnClose = null;
			callback(this, PopupResult.CANCEL);
		}
	}

	/// <summary>
	/// Reports the OK result from code, with the same sound, as if OK were clicked.
	/// </summary>
	public void ForceOK() {
		AudioManager.Shared.Play("SND_MESSAGE_CHECK");

		if (OnClose != null) {
			var callback = OnClose;
			OnClose = null;
			callback(this, PopupResult.OK);
		}
	}

	public override void Exit ()
	{
		// With a pending callback, Exit reports CANCEL for OK_CANCEL and OK otherwise, and does
		// not pop the popup itself; it removes itself only when there is no callback.
		if (OnClose != null) {
			var callback = OnClose;
			OnClose = null;
			if (currentStyle == Style.OK_CANCEL)
				callback(this, PopupResult.CANCEL);
			else
				callback(this, PopupResult.OK);
		} else {
			PopupUIManager.Shared.ListPop(this, true);
		}
	}
	
	public string OkStr {
		set {
			// Whichever of the plain or dynamic label is active receives the text, for both the
			// paired and the single OK button.
			if (_txtOk.gameObject.activeSelf)
				_txtOk.text = value;
			else
				_dTxtOk.Text = value;

			if (_txtSingleOk.gameObject.activeSelf)
				_txtSingleOk.text = value;
			else
				_dTxtSingleOk.Text = value;
		}
	}

	public string CancelStr {
		set {
			if (_txtCancel.gameObject.activeSelf)
				_txtCancel.text = value;
			else
				_dTxtCancel.Text = value;
		}
	}

	private string titleStr;
	public string TitleStr {
		get { return titleStr; }
		set {
			titleStr = value;
			// Commit pushes the new text to the tk2d mesh right away.
			if (_txtTitle.gameObject.activeSelf) {
				_txtTitle.text = titleStr;
				_txtTitle.Commit();
			} else {
				_dTxtTitle.Text = titleStr;
			}
		}
	}

	private string messageStr;
	public string MessageStr {
		get { return messageStr; }
		set {
			messageStr = value;
			if (_txtMessage.gameObject.activeSelf) {
				_txtMessage.text = messageStr;
				_txtMessage.Commit();
			} else {
				_dTxtMessage.Text = messageStr;
			}
		}
	}

	/// <summary>
	/// True switches every text to the dynamic set and false switches back to the tk2d set,
	/// overriding the choice made in Awake.
	/// </summary>
	private bool _forceToDynamic = false;
	public bool ForceToDynamic {
		get { return _forceToDynamic; }
		set {
			_forceToDynamic = value;
			_txtCancel.gameObject.SetActive(!value);
			_txtOk.gameObject.SetActive(!value);
			_txtSingleOk.gameObject.SetActive(!value);
			_txtTitle.gameObject.SetActive(!value);
			_txtMessage.gameObject.SetActive(!value);

			_dTxtCancel.gameObject.SetActive(value);
			_dTxtOk.gameObject.SetActive(value);
			_dTxtSingleOk.gameObject.SetActive(value);
			_dTxtTitle.gameObject.SetActive(value);
			_dTxtMessage.gameObject.SetActive(value);
		}
	}

	void Awake()
	{
		posDefaultOk = tmBtnOk.localPosition;

		// The long labels replace the prefab text only when the lookup returns something other
		// than UNDEFINED.
		string okForceStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
		string cancelForceStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG");

		if (okForceStr != "UNDEFINED") {
			_txtOk.text = okForceStr;
			_txtSingleOk.text = okForceStr;
		}

		if (cancelForceStr != "UNDEFINED") {
			_txtCancel.text = cancelForceStr;
		}

		// When tk2d fonts are loaded the tk2d labels are shown; otherwise the DynamicText set is
		// shown.
		_txtCancel.gameObject.SetActive(tk2dTextMesh.WasLoaded);
		_txtOk.gameObject.SetActive(tk2dTextMesh.WasLoaded);
		_txtSingleOk.gameObject.SetActive(tk2dTextMesh.WasLoaded);
		_txtTitle.gameObject.SetActive(tk2dTextMesh.WasLoaded);
		_txtMessage.gameObject.SetActive(tk2dTextMesh.WasLoaded);

		_dTxtCancel.gameObject.SetActive(!tk2dTextMesh.WasLoaded);
		_dTxtOk.gameObject.SetActive(!tk2dTextMesh.WasLoaded);
		_dTxtSingleOk.gameObject.SetActive(!tk2dTextMesh.WasLoaded);
		_dTxtTitle.gameObject.SetActive(!tk2dTextMesh.WasLoaded);
		_dTxtMessage.gameObject.SetActive(!tk2dTextMesh.WasLoaded);
	}
	
	public override void Dispose ()
	{
		base.Dispose ();

		if (BtnOk != null)
			BtnOk.Dispose();
		
		if (BtnCancel != null)
			BtnCancel.Dispose();

		OnClose = null;
	}

	/// <summary>
	/// Defaults to OK_CANCEL, but the buttons are rearranged only when CurrentStyle is assigned, so
	/// until then the prefab's own layout stays.
	/// </summary>
	private Style currentStyle = Style.OK_CANCEL;
	public Style CurrentStyle {
		get { return currentStyle; }
		set { currentStyle = value; UpdateStyle(); }
	}

	protected void UpdateStyle()
	{
		switch (CurrentStyle)
		{
			// ERROR and CONFIRM share the single OK button and differ only in the error graphic
			// and the message height.
			case Style.ERROR:
			case Style.CONFIRM:
				tmBtnCancel.gameObject.SetActive(false);
				tmBtnOk.gameObject.SetActive(false);
				tmBtnSingleOk.gameObject.SetActive(true);

				switch (CurrentStyle)
				{
				case Style.ERROR:
					tmError.gameObject.SetActive(true);
					_txtMessage.transform.SetLocalY(-3);
					break;

				case Style.CONFIRM:
					tmError.gameObject.SetActive(false);
					_txtMessage.transform.SetLocalY(22);
					break;
				}
				break;
			case Style.OK_CANCEL:
				// OK_CANCEL puts the message at the same height as CONFIRM.
				_txtMessage.transform.SetLocalY(22);
				tmBtnSingleOk.gameObject.SetActive(false);
				tmError.gameObject.SetActive(false);
				tmBtnOk.gameObject.SetActive(true);
				tmBtnCancel.gameObject.SetActive(true);
				break;
		}
	}
}
