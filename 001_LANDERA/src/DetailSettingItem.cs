/*
 * Row in a settings list that appears as a section title, a language entry or a toggle option,
 * depending on which setter runs. A toggle row keeps IsSelected and the toggle button in step. It
 * reports each tap to the handler given to SetDetail.
 */
using UnityEngine;

public class DetailSettingItem : MonoBehaviour
{
    [SerializeField]
    private GameObject go_Title;
    [SerializeField]
    private tk2dTextMesh txt_title;

    [SerializeField]
    private GameObject go_Item;
    [SerializeField]
    private tk2dUIToggleButton btn_toggle;

    [SerializeField]
    private GameObject go_Language;
    [SerializeField]
    private GameObject go_DetailOption;
    [SerializeField]
    private tk2dTextMesh txt_Language;
    [SerializeField]
    private tk2dSprite spr_Nation;
    [SerializeField]
    public tk2dUIToggleButton tb_Language;

    [SerializeField]
    private tk2dTextMesh txt_Detail;    
   
    
    private bool isSelected = false;
    public bool IsSelected 
    {
        get {return isSelected;}
        // Setting also updates the button's on state, but does not fire OnBtn.
        set 
        { 
            isSelected = value;
            btn_toggle.IsOn = isSelected;
        }
    }

    private event BoolDelegate OnBtn;

    public void SetTitle(string key)
    {
        go_Title.SetActive(true);
        go_Item.SetActive(false);
        txt_title.text = TextLocaleDefinition.GetCurrentLocaleText(key);
    }

    public void SetLanguage(TextLocalType type)
    {
        go_Title.SetActive(false);
        go_Item.SetActive(true);

        go_DetailOption.SetActive(false);
        go_Language.SetActive(true);

        // A language disabled in Config hides the whole row.
        if (Config.EnableLanguage(type))
        {
            txt_Language.text = EtcUtils.GetCountryString(type);
            EtcUtils.SetNation(spr_Nation, type);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void SetDetail(string key, bool selected, BoolDelegate onBtn)
    {
        go_Title.SetActive(false);
        go_Item.SetActive(true);

        go_DetailOption.SetActive(true);
        go_Language.SetActive(false);
        // Option rows remove the language toggle component.
        Destroy(tb_Language);

        // Handlers are added, not replaced, so calling SetDetail twice on one row makes each tap
        // call both.
        OnBtn += onBtn;
        txt_Detail.text = TextLocaleDefinition.GetCurrentLocaleText(key);

        IsSelected = selected;
    }

    private void BtnItem()
    {
        // Flips the state and passes the new value, e.g. a row that was on reports false.
        IsSelected = !IsSelected;
        if (OnBtn != null)
        {
            OnBtn(IsSelected);
        }
    }

}
