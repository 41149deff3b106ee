/*
 * Pauses a running battle and offers to continue or quit. Show acts only in the RUNNING state: it
 * switches to PAUSE and freezes audio and camera shake. Continuing, or cancelling the quit dialog,
 * calls Hide and puts the battle back to RUNNING. Quitting opens a confirmation popup whose text
 * depends on the scene type. Confirming it cleans up the party preset, leaves multiplayer rooms
 * where needed and switches the scene to the lobby.
 */
using UnityEngine;

public class BattlePauseUI : MonoBehaviour
{
	public tk2dTextMesh		txtTitle;
	public tk2dTextMesh		txtBtnContinue;
	public tk2dTextMesh		txtBtnQuit;
	public SpriteButtonController	btnContinue;
	public SpriteButtonController	btnQuit;
	
	public SimpleMessageBoxPopup	popup;

	/// <summary>
	/// Set on the first OK, so later OK results do nothing until a CANCEL clears it.
	/// </summary>
	bool isConfirmed;


	// Use this for initialization
	void Start()
	{
		InitButtons();
		
		txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PAUSE_NAME");
		txtTitle.Commit();
		
		txtBtnContinue.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PAUSE_CONTINUE");
		txtBtnContinue.Commit();
		
		txtBtnQuit.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PAUSE_OUT");
		txtBtnQuit.Commit();
	}
	
	void OnDestroy()
	{
		ClearPopup();
		
		// The buttons are disposed and nulled only after any open popup has been cleared.
		btnContinue.Dispose();
		btnQuit.Dispose();
		
		btnContinue = null;
		btnQuit = null;
	}
	
	public void Show()
	{
		// Ignored outside RUNNING, so a paused or finished battle cannot be paused again.
		if( BattleController.Shared.CurrentState != BattleController.State.RUNNING )
		{
			return;
		}
		
		BattleController.Shared.CurrentState = BattleController.State.PAUSE;
		
		gameObject.SetActive(true);
		transform.localPosition = new Vector3(0f,0f,-2500f);
		
		btnContinue.ActiveButton();
		btnQuit.ActiveButton();

		AudioManager.Shared.PauseAll();
		
		MovingCamera.Shared.PauseShake();

		MovingCamera.Shared.IsFixedPosition = true;
	}
	
	/// <summary>
	/// Does not change the battle state; callers set RUNNING themselves after hiding.
	/// </summary>
	public void Hide()
	{
		btnContinue.InactiveButton();
		btnQuit.InactiveButton();
		
		gameObject.SetActive(false);

		AudioManager.Shared.ResumeAll();
		
		MovingCamera.Shared.ResumeShake();

		MovingCamera.Shared.IsFixedPosition = false;
	}
	
	protected void InitButtons()
	{
		btnContinue.OnClick += btnContinue_OnClickHandler;
		btnQuit.OnClick += btnQuit_OnClickHandler;
	}

	void btnQuit_OnClickHandler (ButtonBaseController btn)
	{
		AskQuitConfirm();
		AudioManager.Shared.Play("SND_MESSAGE_CHECK");
	}

	void btnContinue_OnClickHandler (ButtonBaseController btn)
	{
		Hide();
		
		BattleController.Shared.CurrentState = BattleController.State.RUNNING;		
		AudioManager.Shared.Play("SND_MESSAGE_CHECK");		
	}

	protected void AskQuitConfirm()
	{
		// Drops any earlier popup so that only one confirmation is open at a time.
		ClearPopup();

		Popup p = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage,true);

		popup = p.GetComponent<SimpleMessageBoxPopup>();
		if( GlobalSceneManager.Shared.CurrentSceneType == SceneType.PVP ||
		    GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP)
		{
			popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_OUT_TITLE");
			popup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_OUT_DESC");
		}else if( GlobalSceneManager.Shared.CurrentSceneType == SceneType.Practice)
		{
			popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PRACTICE_PAUSE_TITLE");
			popup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PRACTICE_PAUSE_DESC");
		}else if(  GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW)
		{
			popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_OUT_TITLE");
			popup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVP_SMASH_META_ESCAPE_DESC");
		}
		else
		{
			popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PAUSE_OUT");
			popup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PAUSE_OUT_DESC");
		}
		
		popup.CurrentStyle = SimpleMessageBoxPopup.Style.OK_CANCEL;
		popup.OnClose += popup_OnClose;
	}
	
	public void ClearPopup()
	{
		if( popup != null )
		{
			popup.Dispose ();
			popup.Exit();
		}	
		popup = null;
	}
	
	void popup_OnClose (Popup p, PopupResult result)
	{
		// The popup is released before the result is acted on, so the popup field is null in both
		// branches.
		ClearPopup();

		switch( result )
		{
		case PopupResult.OK :
			if( isConfirmed )
			{
				break;
			}
			isConfirmed = true;	
			
			// Outside TW, each slot in the current preset whose ID has no unit definition is
			// emptied, and the preset is applied.
			if(GlobalSceneManager.Shared.CurrentSceneType != SceneType.TW)
			{
				PartyPreset party = PlayerInfo.Shared.partyPreset[PlayerInfo.Shared.PresetIndex];
			
				for(int i=0 ; i < party.PartyIDList.Count ; i++)
				{
					BattleUnitDefinition heroDef = null;
					heroDef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(party.PartyIDList[i]);
				
					if( heroDef == null)
					{
						party.PartyIDList[i] = string.Empty;
						party.Apply();
					}
				}
			}
			
			// Multiplayer scene types leave their room before the scene type changes.
			if ( GlobalSceneManager.Shared.CurrentSceneType == SceneType.RAID
			    || GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP
				 || GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW
			     ) 
			{
				LANDERA.Multi.MultiManager.LeaveRoom();
			}
			
			if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.Practice)
			{
				// Practice reports the best DPS meter reading as an integer score.
				GooglePlayManager.Shared.ReportDPSScore((int)DPSMeters.Shared.best);
			}
			
			GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
			break;
		case PopupResult.CANCEL :
			// Cancel reverses the pause the same way the continue button does, and also resets the
			// guard.
			isConfirmed = false;
			Hide ();
			BattleController.Shared.CurrentState = BattleController.State.RUNNING;
			AudioManager.Shared.Play("SND_MESSAGE_CHECK");
			break;
		}

	}
}
