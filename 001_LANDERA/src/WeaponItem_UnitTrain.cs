/*
 * A list row for one owned bread item on the unit-training screen. Init fills the texts and icon
 * from the item's definition. Clicks toggle the item in or out of the manager's training list, or
 * its sell list when SellingMode is on. The row's look depends on both the selected flag and the
 * selling flag, and each property setter redraws from the pair.
 */
using UnityEngine;

public class WeaponItem_UnitTrain : MonoBehaviour 
{
    public UnitTrainUIManager uiManager;
    public tk2dSlicedSprite bgPanel;
    public tk2dSlicedSprite weaponbg;
    public tk2dSprite weaponIcon;
    public tk2dTextMesh txtExp;
    public tk2dTextMesh txtExpValue;
    public tk2dTextMesh txtCrit;
    public tk2dTextMesh txtCritValue;
    public tk2dTextMesh txtWeaponName;
    public tk2dTextMesh txtWeaponGrade;
    
    [SerializeField] private GameObject go_Cost;    //!< 판매 비용 텍스트
    [SerializeField] private tk2dTextMesh txtCost;  //!< 판매 가격 텍스트

    public OwnedBreadDefinition breadDefinition;

    private bool isSelected = false;
    private bool sellingMode;

    /// <summary>
    /// Setting this changes only the visuals and the stored flag; it does not call uiManager.
    /// Selected rows use a clicked background, whose sprite differs between normal and selling
    /// mode, over a dark panel at alpha 0.4. Unselected rows look the same in both modes.
    /// </summary>
    public bool IsSelected      //!< 아이템이 선택된 상태인지 프로퍼티
    {
        set
        {
            if (value)
            {
                if (sellingMode == false)
                {
                    bgPanel.SetSprite("ui_btn_C_brown_01_click(forest)");
                    weaponbg.SetSprite("ui_color_02_00_black");
                    weaponbg.color = new Color(0.88235295f, 0.88235295f, 0.88235295f, 0.4f);
                }
                else
                {
                    bgPanel.SetSprite("ui_btn_C_brown_01_click(blue)");
                    weaponbg.SetSprite("ui_color_02_00_black");
                    weaponbg.color = new Color(0.88235295f, 0.88235295f, 0.88235295f, 0.4f);
                }
            }
            else
            {
                if (sellingMode == false)
                {
                    bgPanel.SetSprite("ui_btn_C_brown_01_unclick");
                    weaponbg.SetSprite("ui_color_02_02");
                    weaponbg.color = new Color(0.88235295f, 0.88235295f, 0.88235295f, 1f);
                }
                else
                {
                    bgPanel.SetSprite("ui_btn_C_brown_01_unclick");
                    weaponbg.SetSprite("ui_color_02_02");
                    weaponbg.color = new Color(0.88235295f, 0.88235295f, 0.88235295f, 1f);
                }
            }
            isSelected = value;
        }
        get { return isSelected; }
    }

    /// <summary>
    /// Entering selling mode moves the name up by 18, shows the cost box and fills it with the
    /// definition's sell cost, so Init must have run first. Leaving selling mode moves the name
    /// back to 0 and hides the cost.
    /// </summary>
    public bool SellingMode     //!< 판매 모드 상태인지 프로퍼티
    {
        set
        {
            sellingMode = value;

            if (sellingMode)
            {
                if (isSelected == false)
                {
                    bgPanel.SetSprite("ui_btn_C_brown_01_unclick");
                    weaponbg.SetSprite("ui_color_02_02");
                    weaponbg.color = new Color(0.88235295f, 0.88235295f, 0.88235295f, 1f);
                }
                else
                {
                    bgPanel.SetSprite("ui_btn_C_brown_01_click(blue)");
                    weaponbg.SetSprite("ui_color_02_00_black");
                    weaponbg.color = new Color(0.88235295f, 0.88235295f, 0.88235295f, 0.4f);
                }

                txtWeaponName.transform.SetLocalY(18.0f);
                
                go_Cost.SetActive(true);
                txtCost.text = breadDefinition.breadDefinition.sellcost.ToString();
            }
            else
            {
                if (isSelected == false)
                {
                    bgPanel.SetSprite("ui_btn_C_brown_01_unclick");
                    weaponbg.SetSprite("ui_color_02_02");
                    weaponbg.color = new Color(0.88235295f, 0.88235295f, 0.88235295f, 1f);
                }
                else
                {
                    bgPanel.SetSprite("ui_btn_C_brown_01_click(forest)");
                    weaponbg.SetSprite("ui_color_02_00_black");
                    weaponbg.color = new Color(0.88235295f, 0.88235295f, 0.88235295f, 0.4f);
                }

                txtWeaponName.transform.SetLocalY(0.0f);
                
                go_Cost.SetActive(false);
            }
        }
        get { return sellingMode; }
    }

    /// <summary>
    /// 초기화
    /// </summary>
    public void Init(UnitTrainUIManager ui_manager, OwnedBreadDefinition d)
    {
        // When bread sprite collections exist, the icon is switched to the first one, so the later
        // SetSprite by textureName looks up the name there.
        if (LobbyUIManager.Shared.allBreadCollection.Count > 0)
        {
            weaponIcon.SetSprite(LobbyUIManager.Shared.allBreadCollection, 0);
        }

        this.uiManager = ui_manager;
        this.breadDefinition = d;

        var def = d.breadDefinition;

        txtWeaponName.text = TextLocaleDefinition.GetCurrentLocaleText(def.name);
        txtWeaponGrade.text = def.grade.ToString();
        txtExp.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BREAD_TRAIN_POINT");
        txtExpValue.text = def.trainpoint.ToString();
        txtCrit.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BREAD_CRIT_RATE");
        // The crit probability is shown as a percentage; for example, 0.25 becomes "25%".
        txtCritValue.text = string.Format("{0}%", (def.critprob * 100.0f));
        weaponIcon.SetSprite(def.textureName);

        // Ends unselected, which also resets the background sprites and colour.
        IsSelected = false;
    }

    /// <summary>
    /// Clicking the row toggles it: a selected row asks the manager to remove it, and an unselected
    /// row asks the manager to add it.
    /// </summary>
    private void tk2dEvent_BGBtn()
    {
        if (IsSelected)             // 해당 무기 선택 해제
        {
            tk2dEvent_UnSelect();
        }
        else                        // 해당 무기 선택
        {
            tk2dEvent_Select();
        }
    }

    /// <summary>
    /// 선택
    /// </summary>
    public void tk2dEvent_Select()
    {
        // The add goes to the training list in normal mode and to the sell list in selling mode.
        if (sellingMode == false)
        {
            uiManager.AddWeapon(this, breadDefinition);
        }
        else
        {
            uiManager.AddSellList(this, breadDefinition);
        }
    }


    /// <summary>
    /// 선택 해제
    /// </summary>
    private void tk2dEvent_UnSelect()
    {
        // Removes the item from whichever list matches the current mode, mirroring
        // tk2dEvent_Select.
        if (sellingMode == false)
        {
            uiManager.RemoveWeapon(this, breadDefinition);
        }
        else
        {
            uiManager.RemoveSellList(this, breadDefinition);
        }
    }

    [SerializeField] private SimpleTargetFinder _stf;

    public bool FindTutorialTarget(string key)
    {
        // Matches the item's key name, registers the row with the target finder and returns true;
        // a row with no definition never matches.
        if (breadDefinition != null && breadDefinition.breadDefinition.keyname == key)
        {
            _stf.Add();
            return true;
        }
        return false;
    }

    public void OnDestroy()
    {
        // Drops the manager and finder references when the row is destroyed.
        uiManager = null;
        _stf = null;
    }
}
