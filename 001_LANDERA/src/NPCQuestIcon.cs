/*
 * Mirrors the lobby quest markers on an NPC. SetState chooses one of ready, wait or clear from the
 * quest data, with clear taking precedence over accepted. SyncIcon copies the visibility of a
 * LobbyQuestIcon's markers. Clicks are ignored while the lobby is moving; otherwise they clear or
 * view the quest according to the visible marker.
 */
using UnityEngine;

public class NPCQuestIcon : MonoBehaviour {

	QuestEventData questData = null;
	[SerializeField]
	UITweener readyIcon;
	[SerializeField]
	UITweener waitIcon;
	[SerializeField]
	UITweener clearIcon;
	
	public void SetState( QuestEventData data )
	{
		questData = data;
		bool clear = QuestEventManager.Inst.IsClear( data.ID );
		bool active = data.isAccepted;
		if( clear )
		{
			readyIcon.gameObject.SetActive( false );
			waitIcon.gameObject.SetActive( false );
			clearIcon.gameObject.SetActive( true );
		}
		else if( active )
		{
			
			readyIcon.gameObject.SetActive( false );
			waitIcon.gameObject.SetActive( true );
			clearIcon.gameObject.SetActive( false );
		}
		else
		{
			readyIcon.gameObject.SetActive( true );
			waitIcon.gameObject.SetActive( false );
			clearIcon.gameObject.SetActive( false );
		}
	}
	
	public void SyncIcon( LobbyQuestIcon icon )
	{
		// Only the markers are copied. questData is not updated, so clicks still use the data from
		// the last SetState.
		readyIcon.gameObject.SetActive( icon.ReadyIcon.gameObject.activeSelf );
		waitIcon.gameObject.SetActive( icon.WaitIcon.gameObject.activeSelf );
		clearIcon.gameObject.SetActive( icon.ClearIcon.gameObject.activeSelf );
	}
	
	public void tk2dEvent_Click()
	{
		if( LobbyUIManager.Shared.IsMove ) 
		{
				return;
		}
		if(clearIcon.gameObject.activeSelf)
		{
			QuestUIController.Shared.ClearQuest( questData );
		}
		else
		{
			QuestUIController.Shared.ViewQuest( questData );		
		}
	}
}
