/*
 * Shows one quest as a lobby icon. Set picks the frame by quest grade, loads the NPC face and
 * calls SetState, which shows exactly one of the ready, wait or clear markers. Turning QuestEnable
 * off swaps the active layer for a cooldown timer and runs Co_Timer. Co_Timer redraws the
 * countdown every frame from QuestData.remainTime and asks QuestUIController to refresh the quests
 * once the time runs out. Clicks go to QuestUIController as clear or view, depending on which
 * marker is showing.
 */
using UnityEngine;
using System.Collections;

public class LobbyQuestIcon : MonoBehaviour 
{
	#region serilaizefield
	[SerializeField]
	GameObject _activeLayer = null; 
	[SerializeField]
	tk2dSlicedSprite frame = null;
	[SerializeField]
	tk2dClippedSprite face = null;
	[SerializeField]
	CooldownTimer _cooldownTimer=null;

	[SerializeField]
	UITweener readyIcon;
	[SerializeField]
	UITweener waitIcon;
	[SerializeField]
	UITweener clearIcon;
	#endregion
	private QuestEventData questData;
	public QuestEventData QuestData
	{
		get{
			return questData;
		}
	}

	public UITweener ReadyIcon{
		get{
			return readyIcon;
		}
	}
	
	public UITweener WaitIcon{
		get{
			return waitIcon;
		}
	}
	
	public UITweener ClearIcon{
		get{
			return clearIcon;
		}
	}

    private bool questEnable = true;
    /// <summary>
    /// The getter reads the GameObject's own active flag, not questEnable. The setter toggles the
    /// layer and timer only when the value changes, but restarts the countdown on every false.
    /// </summary>
    public bool QuestEnable
    {
        get
        {
            return this.gameObject.activeSelf;
        }
        set
        {
            if (questEnable != value)
            {
                questEnable = value;
                _activeLayer.SetActive(value);             
                _cooldownTimer.Enable = !value;
            }

            if( !value )
            {		
                // Stopping first keeps a single countdown running when false is set repeatedly.
                // The string form is needed because the coroutine is started by name.
                StopCoroutine( "Co_Timer" );
                StartCoroutine( "Co_Timer" );
            }
        }
    }

	private IEnumerator Co_Timer()
	{
		// While counting, the frame is reset to the base sprite, replacing the grade frame chosen
		// in Set.
		frame.SetSprite( "ui_iconframe_quest_00" );
		// The loop yields before reading, so the first update lands one frame after the start. The
		// loop also ends if QuestData becomes null.
		while( QuestData != null && QuestData.remainTime >= 0f )
		{
			yield return null;
			int hour,min,sec;
			EtcUtils.ParseToHMS( QuestData.remainTime, out hour, out min, out sec );
			_cooldownTimer.SetRemainTime( hour , min , sec );
			// This is the fraction of time elapsed: with a total of 3600 s and 900 s left, 1 -
			// 900/3600 = 0.75.
			_cooldownTimer.Value = 1f - QuestData.remainTime / GlobalSettingData.Shared.QuestRemainTime;
		}			
		_cooldownTimer.Value = 1f;
		_cooldownTimer.SetRemainTime( 0 , 0 , 0 );
		if(QuestUIController.Shared != null){
			QuestUIController.Shared.SetQuest();
		}
	}
		
	public void Set(QuestEventData data)
	{
		this.questData = data;

		switch( data.Grade )
		{
		case EQUEST_GRADE.EPIC:
			frame.SetSprite( "ui_iconframe_quest_03" );
			break;
		case EQUEST_GRADE.STORY:
			frame.SetSprite( "ui_iconframe_quest_01" );
			break;
		case EQUEST_GRADE.REPEAT:
			frame.SetSprite( "ui_iconframe_quest_02" );
			break;		
		case EQUEST_GRADE.HIDDEN:
			frame.SetSprite( "ui_quest_iconframe_04" );
			break;
        case EQUEST_GRADE.URGENT:
            frame.SetSprite("ui_iconframe_quest_05");
            break;
		default :
			frame.SetSprite( "ui_iconframe_quest_00" );
			break;

		}
		face.SetSprite( ResourceManager.Shared.AllFaceCollection , data.npcTexture );
		SetState();
	}

	private void SetState()
	{
		if(questData == null){
			return;
		}
		// Clear wins over accepted, so a cleared quest shows only the clear marker even if it is
		// still accepted.
		bool clear = QuestEventManager.Inst.IsClear( questData.ID );
		bool active = questData.isAccepted;
		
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

	public void tk2dEvent_Click()
	{
		// The visible marker stands in for the quest state, so this follows the last SetState.
		if( clearIcon.gameObject.activeSelf )
		{
			QuestUIController.Shared.ClearQuest( questData );
		}
		else
		{
			QuestUIController.Shared.ViewQuest( questData );
		}
	}
}
