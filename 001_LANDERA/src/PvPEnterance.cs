/*
 * Runs the PvP entry popup. Init loads three banner textures from the Dungeon bundle and shows or
 * locks the real-time PvP and TW buttons according to the IsMCDF_ON setting and cutscene progress.
 * The button handlers close this popup with Exit and open the next screen. Btn_PvP and
 * Btn_RPvPWaves first send a get_pvp_playerinfo request and move on only when the response
 * succeeds. Btn_RPvP opens party selection directly and opens RPvPUI from that popup's start
 * callback.
 */
using UnityEngine;

public class PvPEnterance : Popup {

	[SerializeField]
	tk2dSpriteFromTexture pvpImage;
    [SerializeField]
    tk2dSpriteFromTexture rpvpImage;
    [SerializeField]
    tk2dSpriteFromTexture pvpWavesImage;

	// reference
	[SerializeField] GameObject _btnRPVP;
	[SerializeField] GameObject _lockRPVP;
	[SerializeField] GameObject _btnTW;
	[SerializeField] GameObject _lockTW;

	
	public override void Init()
	{
        // The images are set before the buttons are toggled. Each loader hides its sprite until a
        // texture is actually found.
        SetImagePvP();
        SetImageRPvP();
        SetImageTW();

		// to hide pvp
		if (_btnRPVP != null)
        {
            // Only the button is null-checked here, so _lockRPVP must be assigned whenever
            // _btnRPVP is. The button and its lock are always set to opposite states.
            if (GlobalSettingData.Shared.IsMCDF_ON)
            {
                _btnRPVP.SetActive(true);
                _lockRPVP.SetActive(false);
            }
            else
            {
                _btnRPVP.SetActive(false);
                _lockRPVP.SetActive(true);
            }
        }

		// to hide tw
		if (_btnTW != null)
		{
            // TW needs both conditions: the RAID_UNLOCK cutscene must be skippable at the lobby
            // and IsMCDF_ON must be set. If either fails, the lock is shown instead.
            if (CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.RAID_UNLOCK.ToString(), ECUTSCENE_TIMING.AT_LOBBY) && GlobalSettingData.Shared.IsMCDF_ON)
            {
				_btnTW.SetActive(true);
				_lockTW.SetActive(false);
			}
			else
			{
				_btnTW.SetActive(false);
				_lockTW.SetActive(true);
			}
		}
	}

	public override void Exit()
	{
		// Hands this popup back to PopupUIManager. Every button handler calls this before it
		// creates the next popup.
		PopupUIManager.Shared.ListPop( this, true );
	}


	
	void SetImagePvP()
	{
		// Unlike SetImageTW, there is no null guard here, so pvpImage must be assigned in the
		// inspector.
		pvpImage.GetComponent<Renderer>().enabled = false;
		// The enum formats as its member name, so the resource path has the form "<Dungeon type
		// name>/vsai".
		var prev = LANDERA.Resources.Load( string.Format("{0}/{1}", UBundleManager.EBUNDLE_TYPE.Dungeon, "vsai") );
		if( prev != null )
		{
			pvpImage.GetComponent<Renderer>().enabled = true;
			pvpImage.texture = (Texture2D)prev;
			// The texture is assigned and pixelsPerMeter set to 1 before ForceBuild, so the
			// rebuilt sprite uses the new texture at that scale.
			pvpImage.spriteCollectionSize.pixelsPerMeter = 1;
			pvpImage.ForceBuild();
		}
	}
	void SetImageRPvP()
	{
		rpvpImage.GetComponent<Renderer>().enabled = false;
		// Works the same way as SetImagePvP but loads "vsplayer". rpvpImage has no null guard.
		var prev = LANDERA.Resources.Load( string.Format("{0}/{1}", UBundleManager.EBUNDLE_TYPE.Dungeon, "vsplayer") );
		if( prev != null )
		{
            rpvpImage.GetComponent<Renderer>().enabled = true;
            rpvpImage.texture = (Texture2D)prev;
            rpvpImage.spriteCollectionSize.pixelsPerMeter = 1;
            rpvpImage.ForceBuild();
		}
	}

	void SetImageTW()
	{
		// This is the only image loader that tolerates an unassigned sprite field.
		if( pvpWavesImage == null ) return;

		pvpWavesImage.GetComponent<Renderer>().enabled = false;		// 이미지 파일이 없을 경우도 있음.
		var prev = LANDERA.Resources.Load( string.Format("{0}/{1}", UBundleManager.EBUNDLE_TYPE.Dungeon, "smash") );
		if( prev != null )
		{
			pvpWavesImage.GetComponent<Renderer>().enabled = true;
			pvpWavesImage.texture = (Texture2D)prev;
			pvpWavesImage.spriteCollectionSize.pixelsPerMeter = 1;
			pvpWavesImage.ForceBuild();
		}
	}

	void Btn_PvP()
	{
		// On a successful response the popup closes and PvPUI opens. On failure nothing changes
		// and this popup stays open.
		NetCommunicator.NewRequest( "get_pvp_playerinfo", NetHelper.PlayerIdParam, "getpvpplayerinfo",
		    null, delegate(NetCommunicator.Response res) {

            if (res.IsSucceed)
            {
                Exit();
                PopupUIManager.Shared.CreatePopup(PopupType.PvPUI, false);
            }
		    
		} ).Call(true);

        // This is called whether or not the request above succeeds.
        PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.WEEKLY_RANK);
    }

    void Btn_RPvP()
    {
        // With IsMCDF_ON off, a confirm-style error popup is shown and this popup stays open. Init
        // also keeps the button hidden in that case.
        if (!GlobalSettingData.Shared.IsMCDF_ON)
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_BUTTON_NOADMITTED"),
                     TextLocaleDefinition.GetCurrentLocaleText("TEXT_MCDF_OFF_DESC"),
                     TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                     TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.CONFIRM,
                     ServerError.ErrorHandler.None, ServerError.ErrorHandler.None, null);
            
            return;            
        }
        
        // This popup is closed before party selection is created, so PartySelectUI is the open
        // popup while the player chooses a party.
        Exit();

        PartySelectUI ui = PopupUIManager.Shared.CreatePopup(PopupType.PartySelectUI, true).GetComponent<PartySelectUI>();
        ui.Set(PartySelectUI.UIType.RPVP);
        ui.SetRPvP();
        // The handler runs when the party popup's start button fires. It stores the new RPvPUI's
        // PvPUI component in PvPUI.Shared and sets it to NORMAL.
        ui.OnStartBtn += delegate()
        {
            if (CheckServiceLoggedIn())
            {
                PvPUI.Shared = PopupUIManager.Shared.CreatePopup(PopupType.RPvPUI, true).GetComponent<PvPUI>();
                PvPUI.Shared.Set(PvPUI.RPvPType.NORMAL);
            }
        };
    }

    public void Btn_RPvPWaves()
    {
        if (!GlobalSettingData.Shared.IsMCDF_ON)
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPINFO_BUTTON_NOADMITTED"),
                     TextLocaleDefinition.GetCurrentLocaleText("TEXT_MCDF_OFF_DESC"),
                     TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                     TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.CONFIRM,
                     ServerError.ErrorHandler.None, ServerError.ErrorHandler.None, null);
            return;
        }

        // This handler checks the GUARDIAN_UNLOCK cutscene, whereas Init decides the TW button's
        // visibility from RAID_UNLOCK.
        if (!CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.GUARDIAN_UNLOCK.ToString(), ECUTSCENE_TIMING.AT_LOBBY))
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOCK_TITLE"), 
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOTYET_GUARDIAN"), 
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"), 
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), 
                SimpleMessageBoxPopup.Style.CONFIRM, 
                ServerError.ErrorHandler.None, ServerError.ErrorHandler.None, null);
            return;
        }

        if (!CheckServiceLoggedIn()) return;
			
		// The server request goes out only after all three checks pass. On success this popup
		// closes and PvPWavesPartySelect opens, and its start button creates TWLobbyUI.
		NetCommunicator.NewRequest( "get_pvp_playerinfo", NetHelper.PlayerIdParam, "getpvpplayerinfo",
			null, delegate(NetCommunicator.Response res) {
				
				if (res.IsSucceed)
				{
					Exit();
					PvPWavesPartySelect ui = PopupUIManager.Shared.CreatePopup(PopupType.PvPWavesPartySelect, true).GetComponent<PvPWavesPartySelect>();
					ui.OnStartBtn += delegate()
                    {
                        var lobbyUI = PopupUIManager.Shared.CreatePopup(PopupType.TWLobbyUI, true).GetComponent<TWLobbyUIManager>();
					};
				}
				
			} ).Call(true);
    }

	bool GoogleAuthenticated { get { return UnityEngine.Social.Active.localUser.authenticated; } }

	private bool CheckServiceLoggedIn()
	{
        bool isLoggedIn = false;

		isLoggedIn = true;
		
		return isLoggedIn;

	}
}
