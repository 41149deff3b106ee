/*
 * Account-transfer settings panel: it finds its buttons and texts by child name in Awake, then
 * sets them up in Start by login type. Guests and unknown logins get both actions locked and an
 * empty description; other logins get them unlocked. setUI_ShowCode_CountDown shows a received
 * code and locks generation while Update counts remainTime down on the watch text, restoring the
 * description and generate button when it reaches zero.
 */
using System;
using UnityEngine;


public class TransferSettingUI : MonoBehaviour
{

    private GameObject codeGenerateBtn, codeGenerateLockBtn;
    private tk2dTextMesh watch;

    private GameObject transferBtn, transferLockBtn;

    private tk2dTextMesh desc;
    private tk2dTextMesh code;



    /// <summary>
    /// Set only when every lookup in Awake succeeded; Start does nothing otherwise.
    /// </summary>
    private bool initSuccess = false;
    /// <summary>
    /// Zero means no countdown, so Update is idle until a code is shown.
    /// </summary>
    private float remainTime;

    /// <summary>
    /// Called with a received code; it leaves the transfer buttons as Start set them.
    /// </summary>
    public void setUI_ShowCode_CountDown(string gotCode)
    {
        code.text = gotCode; 
        desc.gameObject.SetActive(false);
        code.gameObject.SetActive(true); 
        codeGenerateBtn.SetActive(false);
        codeGenerateLockBtn.SetActive(true);

        remainTime = 601; // because margin 1 updatedeltatime may be same in 601
    }

    private void setUI_ShowDesc_TimeOver()
    {
        desc.gameObject.SetActive(true); 
        code.gameObject.SetActive(false);
        codeGenerateBtn.SetActive(true);
        codeGenerateLockBtn.SetActive(false);
    }

    void Awake()
    {
        // Children are found by exact name, and the watch text lives under the generate lock
        // object.
        codeGenerateBtn = KyExtension.GetChild(this.transform, "Btn_GenerateCode");
        codeGenerateLockBtn = KyExtension.GetChild(this.transform, "Lock_GenerateCode");
        if( codeGenerateLockBtn != null  )
        {
            GameObject watchObj = KyExtension.GetChild( codeGenerateLockBtn.transform, "txt");
            if( watchObj != null )
                watch = watchObj.GetComponent<tk2dTextMesh>();
        }

        transferBtn = KyExtension.GetChild(this.transform, "Btn_TransferAccountDataFromCode");
        transferLockBtn = KyExtension.GetChild(this.transform, "Lock_TransferAccountDataFromCode");

        desc = null; code = null;

        var codeBox = KyExtension.GetChild(this.transform, "CodeInputBox");
        if( codeBox != null )
        {
            GameObject infoText = KyExtension.GetChild(  codeBox.transform, "infoTxt");
            if( infoText != null )
                desc = infoText.GetComponent<tk2dTextMesh>();

            GameObject codeText = KyExtension.GetChild( codeBox.transform, "codeTxt"); 
            if( codeText != null )
                code = codeText.GetComponent<tk2dTextMesh>();
        }

        // Any missing piece deactivates the object and leaves initSuccess false.
        if (codeGenerateLockBtn == null || codeGenerateBtn == null || transferBtn == null
            || desc == null
            || code == null
            || watch == null
            || transferLockBtn == null)
        {
            Debug.LogError("transfer ui button error "+(codeGenerateLockBtn==null) +( codeGenerateBtn == null )+ ( transferBtn == null )+ ( desc == null )
                + ( code == null ) + ( watch == null ) );  
            this.gameObject.SetActive(false);
        }
        else
        {
            initSuccess = true;
        }
    }


    void Start()
    {
        if (!initSuccess)
            return;

        desc.gameObject.SetActive(true);
        code.gameObject.SetActive(false);

        // Login type decides whether code generation and transfer are offered at all.
        switch (HSPCore.GetInstance().GetLoginType())
        { 
            case HSPCore.HSPLoginType.UNKNOWN:
            case HSPCore.HSPLoginType.GUEST:
                codeGenerateBtn.SetActive(false);
                codeGenerateLockBtn.SetActive(true);
                transferLockBtn.SetActive(true);
                transferBtn.SetActive(false);

                desc.text = "";
                break;
            default:
                codeGenerateBtn.SetActive(true);
                codeGenerateLockBtn.SetActive(false);
                transferLockBtn.SetActive(false);
                transferBtn.SetActive(true);

                desc.text = TextLocaleDefinition.GetCurrentLocaleText( "TEXT_DATA_OUTPUT_DESC_1" );  		
                break;
        }
    }

    void Update()
    {
        if (remainTime <= 0)
            return;

        remainTime -= Time.deltaTime;
        int remainTimeInt = (int)remainTime;

        // Minutes are total minutes, not wrapped at 60, which suffices for countdowns under an
        // hour: 600 seconds shows 00:10:00 and 59 shows 00:00:59.
        watch.text = String.Format("{0:00}:{1:00}:{2:00}", remainTimeInt / 3600, remainTimeInt / 60, remainTimeInt % 60);
        // Clamped to zero so the guard at the top keeps Update idle until the next code.
        if (remainTime <= 0)
        {
            remainTime = 0;
            setUI_ShowDesc_TimeOver();
        }
    }



}
