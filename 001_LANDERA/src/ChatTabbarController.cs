/*
 * Keeps the tab bar in step with the shared selection: SetTab switches on the tab matching
 * SelectedTabType, switches the others off and raises OnSwitchTab.
 */
using UnityEngine;

public class ChatTabbarController : MonoBehaviour {
	public ChatTab[] TabList = new ChatTab[2];

	public static event System.Action OnSwitchTab;

	void Start()
	{
		SetTab();
		SetChannel();
	}

	void OnEnable()		{	ChatCommunicator.OnSwitchChannel += SetChannel;	}
	void OnDisable()	{	ChatCommunicator.OnSwitchChannel -= SetChannel;	}

	void SetChannel()
	{
		// The first tab shows the channel name and keeps its label when the name is empty.
		if( !string.IsNullOrEmpty( ChatCommunicator.Channel ) )
			TabList[0].Text = ChatCommunicator.Channel;
	}
	public void SetTab()
	{	
		foreach( ChatTab c in TabList )
		{
			if( c.TabType == ChatTab.SelectedTabType )
				c.OnTab();
			else
				c.OffTab();
		}

		if( OnSwitchTab != null ) OnSwitchTab();
	}
}
