/*
 * Lists report reasons as a group of toggle buttons and reports a friend for the chosen reason.
 * Init builds or reuses one menu row per reason and selects the first. Set must supply the friend
 * before confirm sends anything. The response either shows a completion message that closes this
 * popup once dismissed, or closes the popup at once.
 */
using UnityEngine;
using System.Collections;

public class ChatReportPopup : Popup
{
	[SerializeField]
	private tk2dUIScrollableArea _scollArea;
	
	[SerializeField]
	private tk2dUIToggleButtonGroup _toggleGroup;

	private FriendData _data;

	public override void Init()
	{
		// The Id goes to the server as spam_id, and the Title is a locale key that each row looks
		// up for display.
		ChatReportData[] reportDatas = 
		{
			new ChatReportData{ Id="REPORT_REASON_1", Title="TEXT_REPORT_REASON_1" },
			new ChatReportData{ Id="REPORT_REASON_2", Title="TEXT_REPORT_REASON_2" },
			new ChatReportData{ Id="REPORT_REASON_3", Title="TEXT_REPORT_REASON_3" },
			new ChatReportData{ Id="REPORT_REASON_4", Title="TEXT_REPORT_REASON_4" },					
		};

		int reportDataCount = reportDatas.Length;
		if (reportDataCount == 0)
		{
			_scollArea.gameObject.SetActive(false);
		}
		else
		{
			_scollArea.gameObject.SetActive(true);

			tk2dUIToggleButton[] toggleBtns = new tk2dUIToggleButton[reportDataCount];
			for (int i = 0; i < reportDataCount; ++i )
			{
				tk2dUILayout menuLayout;
				// Rows left in the container by an earlier Init are reused by index, and only
				// missing rows are created. With 4 reasons and 2 existing rows, rows 0 and 1 are
				// reused and rows 2 and 3 are instantiated.
				if (_scollArea.ContentLayoutContainer.layoutItems.Count <= i)			// 메뉴 리스트 초기 생성
				{
					GameObject menuObject = Instantiate(Resources.Load("UI/Chat/ChatReportMenu")) as GameObject;
					menuLayout = menuObject.GetComponent<tk2dUILayout>();

					_scollArea.ContentLayoutContainer.AddLayout(menuLayout, tk2dUILayoutItem.AddPartyItem());
					menuLayout.transform.SetLocalZ(0f);
				}
				else	// 메뉴 리스트 기존 컨텐츠 다시 사용
				{
					menuLayout = _scollArea.ContentLayoutContainer.layoutItems[i].layout;
				}

				ChatReportMenu reportMenu = menuLayout.GetComponent<ChatReportMenu>();
				reportMenu.Set(this, reportDatas[i]);

				// Each row's toggle sits at the same index as its reason, so SelectedIndex maps
				// straight back to a reason.
				toggleBtns[i] = reportMenu.GetComponent<tk2dUIToggleButton>();
			}

			_toggleGroup.AddNewToggleButtons(toggleBtns);
			// Starting on the first reason gives confirm a selection to read.
			_toggleGroup.SelectedIndex = 0;
		}
	}

	public override void Exit()
	{
		PopupUIManager.Shared.ListPop(this);
	}

	public void Set(FriendData data)
	{
		_data = data;
	}

	void tk2dEvent_OnConfirm()
	{
		// Sends nothing until Set has given a friend and Init has registered at least one toggle.
		if (_data != null && _toggleGroup.ToggleBtns != null && _toggleGroup.ToggleBtns.Length > 0)
		{
			// The selected toggle's own ChatReportMenu supplies the reason Id to send.
			ChatReportMenu reportMenu = _toggleGroup.ToggleBtns[_toggleGroup.SelectedIndex].GetComponent<ChatReportMenu>();

			System.Collections.Hashtable requestBody = NetHelper.PlayerIdParam;
			requestBody.Add("target_name", _data.ID);
			requestBody.Add("spam_id", reportMenu.Data.Id);

			NetCommunicator.NewRequest("report_spam", requestBody, "report_spam", null, OnResponseSend).Call();
		}
	}

	void OnResponseSend(NetCommunicator.Response res)
	{
		if (res.IsSucceed)
		{
			SimpleMessageBoxPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage).GetComponent<SimpleMessageBoxPopup>();
			popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REPORT_COMPLETE_TITLE");
			popup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REPORT_COMPLETE_DESC");
			popup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
			popup.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
			popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;

			// The popup closes only after the message box closes, whatever result it returns.
			popup.OnClose += (Popup p, PopupResult result) => { tk2dEvent_OnExit(); };
		}
		else
		{
			// On a failed request the popup closes without showing a message.
			tk2dEvent_OnExit();
		}
	}

	void tk2dEvent_OnExit()
	{
		this.Exit();
	}

	public void OnClickMenu(ChatReportMenu menu)
	{
	}
}
