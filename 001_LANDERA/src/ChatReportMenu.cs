/*
 * One row of the report popup: Set shows the row's localized title, and a click hands the row back
 * to its owning popup.
 */
using UnityEngine;

public class ChatReportMenu : MonoBehaviour
{
	public ChatReportData Data { get; private set; }
	[SerializeField]
	private tk2dTextMesh _title;

	private ChatReportPopup _owner;

	public void Set(ChatReportPopup owner, ChatReportData data)
	{
		_owner = owner;
		Data = data;

		_title.text = TextLocaleDefinition.GetCurrentLocaleText(Data.Title);
	}

	/// <summary>
	/// Relies on Set having stored the owner before the row is clicked.
	/// </summary>
	void tk2dEvent_OnClick()
	{
		_owner.OnClickMenu(this);	
	}
}
