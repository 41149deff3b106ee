/*
 * Shows either the channel or the whisper output layer for the selected chat tab. It does this at
 * Start and on every tab-switch event while enabled. Any other tab type leaves both layers
 * unchanged.
 */
using UnityEngine;

public class ChatOutputController : MonoBehaviour
{
	public GameObject ChannelOutputLayer;
	public GameObject WhisperOutputLayer;
	
	void Start()
	{
		OnSwitchTab();
	}
	
	void OnEnable()
	{
		ChatTabbarController.OnSwitchTab += OnSwitchTab;
	}

	void OnDisable()
	{
		ChatTabbarController.OnSwitchTab -= OnSwitchTab;
	}
	
	void OnSwitchTab()
	{
		switch (ChatTab.SelectedTabType)
		{
		case ChatTab.ETYPE.Channel:
			ChannelOutputLayer.SetActive(true);
			WhisperOutputLayer.SetActive(false);
			break;
		case ChatTab.ETYPE.Whisper:
			ChannelOutputLayer.SetActive(false);
			WhisperOutputLayer.SetActive(true);
			break;
		}
	}
}
