/*
 * Popup that offers the basic voice pack alone or together with the additional pack. Each offer
 * first shows a confirm dialog with the saved voice language, pack type and bundle size. OK starts
 * a coroutine that marks the packs confirmed in VoiceConfig, downloads through UBundleManager and
 * unpacks through BundleWriter, advancing both one frame at a time while a DownloadPopup shows
 * progress. At the end the VoiceSettingUI is refreshed and a completion message is shown whose
 * close runs OnComplete.
 */
using UnityEngine;
using System.Collections;

public class VoiceDownload : Popup
{
    [SerializeField] VoiceSettingUI _voice;

    public VoidDelegate OnComplete { get; set; }
    public VoidDelegate OnExit { get; set; }

    public override void Init()
    {
        SetVoiceSettings();
    }

    public override void Exit()
    {
        PopupUIManager.Shared.ListPop(this, true);
    }

    /// <summary>
    /// OnExit fires only on this button path, not when Exit is called directly.
    /// </summary>
    void tk2dEvent_Exit()
    {
        Exit();

        if(OnExit != null)
            OnExit();
    }

    void SetVoiceSettings()
    {
        _voice.Init();
    }

    /// <summary>
    /// The size shown is reported by UBundleManager for the VB job only, with "MB" appended to the
    /// number.
    /// </summary>
    void OnBasicVoiceDownload()
    {
        int size = UBundleManager.Inst.GetBundleSize(new UBundleManager.EJOB[] { UBundleManager.EJOB.VB });

        string lang = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN_LANGUAGE"), VoiceConfig.ConvertToVoiceText(VoiceConfig.GetSavedVoiceType()));
        string type = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN_TYPE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_VOICE_TYPE_NORMAL"));
        string volume = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN_VOLUME"), (size.ToString() + "MB"));

        SimpleMessageBoxPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage).GetComponent<SimpleMessageBoxPopup>();
        popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN");
        popup.MessageStr = string.Format("{0}\n\n{1}\n{2}", lang, type, volume);
        popup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK");
        popup.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL");
        popup.CurrentStyle = SimpleMessageBoxPopup.Style.OK_CANCEL;
        popup.OnClose += (p, result) => {
            p.Exit();
            // The dialog is already closed above; Cancel just returns, and only OK starts the
            // download.
            switch(result)
            {
                case PopupResult.OK :
                    StartCoroutine(Co_BasicVoiceDownload());
                    break;
                case PopupResult.CANCEL :
                    return;
            }
        };
    }

    IEnumerator Co_BasicVoiceDownload()
    {
        // The download popup is created before any work, so the bar starts at 0.
        DownloadPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.DownloadPopup).GetComponent<DownloadPopup>();
        popup.ProgressValue = 0f;
        popup.SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CDN_VOICE_DOWNLOADING"));

        // Confirmed before any bundle work, which also saves the voice language on first use.
        VoiceConfig.ConfirmBasic();

        // The bundle manager is initialized and confirmed anew before the VB job is registered and
        // downloaded.
        UBundleManager.Inst.Init();
        UBundleManager.Inst.Confirm();
        UBundleManager.Inst.RegisterJob(new UBundleManager.EJOB[] { UBundleManager.EJOB.VB});
        UBundleManager.Inst.Download();

        // Stays disabled until unpacking ends, so the exit button cannot close things
        // mid-download.
        PopupUIManager.Shared.ExitButtonEnable = false;
        // UBundleManager is driven by AdvancedTime with each frame's delta; one bar shows total
        // progress and the other the current item.
        while(!UBundleManager.Inst.AllDone)
        {
            UBundleManager.Inst.AdvancedTime(Time.deltaTime);
            
            popup.ProgressValue = UBundleManager.Inst.GetTotalProgress();
            popup.EachProgressValue = UBundleManager.Inst.GetCurrentProgress();

            yield return null;
        }
        
        // Unpacking starts only after every download is done, and the bar keeps its last download
        // value as the starting point.
        BundleWriter.Inst.Init();
        popup.SetDesc("UNZIP");
        
        while(BundleWriter.Inst.State != BundleWriter.ESTATE.Done)
        {
            BundleWriter.Inst.Iterate();

            // Progress is held inside the band of the file being unpacked. Example with TotalCount
            // 4 and UnzippedCount 1: the band is 0.25 to 0.5, a value of 0.1 jumps to 0.25, and
            // 0.3 creeps up by smoothDeltaTime × 0.05, about 0.0008 per frame at 60 fps, capped at
            // 0.5.
            float prog_min = (float)BundleWriter.Inst.UnzippedCount / (float)BundleWriter.Inst.TotalCount;
            float prog_max = (float)(BundleWriter.Inst.UnzippedCount + 1) / (float)BundleWriter.Inst.TotalCount;

            float final_prog = popup.ProgressValue;

            if(final_prog < prog_min)
                final_prog = prog_min;
            else if(final_prog >= prog_max)
                final_prog = prog_max;
            else if (final_prog < prog_max)
            {
                final_prog += (Time.smoothDeltaTime * 0.05f);
                if(final_prog > prog_max)
                    final_prog = prog_max;
            }

            // Both bars show the same smoothed value during unpacking.
            popup.ProgressValue = popup.EachProgressValue = final_prog;

            yield return null;
        }
        popup.Exit();

        PopupUIManager.Shared.ExitButtonEnable = true;
        SetVoiceSettings();

        // The completion message uses the CONFIRM style with a single OK label.
        SimpleMessageBoxPopup errorPopup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage).GetComponent<SimpleMessageBoxPopup>();
        errorPopup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CDN_VOICE_DOWN_COMPLETE_TITLE");
        errorPopup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CDN_VOICE_DOWN_COMPLETE_DESC");
        errorPopup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK");
        errorPopup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
        // Closing the completion message, not the end of unpacking, is what triggers OnComplete.
        errorPopup.OnClose += (p, result) => { 
            p.Exit();
            if(OnComplete != null)
                OnComplete();
        };
    }

    
    /// <summary>
    /// Offers basic plus additional voice; the dialog text uses the all-type label.
    /// </summary>
    void OnAllVoiceDownload()
    {
        // The size covers both the VB and VA jobs.
        int size = UBundleManager.Inst.GetBundleSize(new UBundleManager.EJOB[] { UBundleManager.EJOB.VB, UBundleManager.EJOB.VA});

        string lang = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN_LANGUAGE"), VoiceConfig.ConvertToVoiceText(VoiceConfig.GetSavedVoiceType()));
        string type = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN_TYPE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_VOICE_TYPE_ALL"));
        string volume = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN_VOLUME"), (size.ToString() + "MB"));

        SimpleMessageBoxPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage).GetComponent<SimpleMessageBoxPopup>();
        popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN");
        popup.MessageStr = string.Format("{0}\n\n{1}\n{2}", lang, type, volume);
        popup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK");
        popup.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL");
        popup.CurrentStyle = SimpleMessageBoxPopup.Style.OK_CANCEL;
        popup.OnClose += (p, result) => {
            p.Exit();
            switch(result)
            {
                case PopupResult.OK :
                    StartCoroutine(Co_AllVoiceDownload());
                    break;
                case PopupResult.CANCEL :
                    return;
            }
        };
    }

    /// <summary>
    /// Same flow as the basic coroutine, but it registers both the VB and VA jobs.
    /// </summary>
    IEnumerator Co_AllVoiceDownload()
    {
        DownloadPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.DownloadPopup).GetComponent<DownloadPopup>();
        popup.ProgressValue = 0f;
        popup.SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CDN_VOICE_DOWNLOADING"));

        // Both packs are confirmed, so each setting part shows as done afterwards.
        VoiceConfig.ConfirmBasic();
        VoiceConfig.ConfirmAddition();

        UBundleManager.Inst.Init();
        UBundleManager.Inst.Confirm();
        UBundleManager.Inst.RegisterJob(new UBundleManager.EJOB[] { UBundleManager.EJOB.VB, UBundleManager.EJOB.VA });
        UBundleManager.Inst.Download();

        PopupUIManager.Shared.ExitButtonEnable = false;
        while(!UBundleManager.Inst.AllDone)
        {
            UBundleManager.Inst.AdvancedTime(Time.deltaTime);
            
            popup.ProgressValue = UBundleManager.Inst.GetTotalProgress();
            popup.EachProgressValue = UBundleManager.Inst.GetCurrentProgress();;

            yield return null;
        }
        
        BundleWriter.Inst.Init();
        popup.SetDesc("UNZIP");

        while(BundleWriter.Inst.State != BundleWriter.ESTATE.Done)
        {
            BundleWriter.Inst.Iterate();

            float prog_min = (float)BundleWriter.Inst.UnzippedCount / (float)BundleWriter.Inst.TotalCount;
            float prog_max = (float)(BundleWriter.Inst.UnzippedCount + 1) / (float)BundleWriter.Inst.TotalCount;

            float final_prog = popup.ProgressValue;

            if(final_prog < prog_min)
                final_prog = prog_min;
            else if(final_prog >= prog_max)
                final_prog = prog_max;
            else if (final_prog < prog_max)
            {
                // Same banding as the basic download, but the creep step is five times smaller.
                final_prog += (Time.smoothDeltaTime * 0.01f);
                if(final_prog > prog_max)
                    final_prog = prog_max;
            }

            popup.ProgressValue = popup.EachProgressValue = final_prog;
            yield return null;
        }
        popup.Exit();

        // Refreshes the arrows and buttons from the new confirmed flags.
        SetVoiceSettings();
        PopupUIManager.Shared.ExitButtonEnable = true;

        SimpleMessageBoxPopup errorPopup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage).GetComponent<SimpleMessageBoxPopup>();
        errorPopup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CDN_VOICE_DOWN_COMPLETE_TITLE");
        errorPopup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CDN_VOICE_DOWN_COMPLETE_DESC");
        errorPopup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK");
        errorPopup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
        errorPopup.OnClose += (p, result) => {
            p.Exit();
            if(OnComplete != null)
                OnComplete();
        };
    }
}
