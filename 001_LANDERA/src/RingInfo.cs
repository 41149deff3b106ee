/*
 * Fills a ring detail panel from an OwnedRingDefinition. Set stores the ring, which also caches
 * its ringDefinition as RingDef, then SetRingVisual sets the grade text, class label and icon, and
 * SetRingData fills the name, the sell cost and, for appraised rings only, the main option, the
 * sub option rows and the owner info. For an unappraised ring, Set then applies
 * SetUnconfirmRingStyle, which hides or replaces what the two earlier steps showed. OnSellLayer
 * and OnDisassembleLayer switch between the sell and dismantle cost layers so that only one is
 * active. Most widget references are null-checked, so prefabs without some widgets can use the
 * same component.
 */
using UnityEngine;

public class RingInfo : MonoBehaviour
{
    [SerializeField] private tk2dSprite         _icon;
    [SerializeField] private tk2dSprite         _sprGrade;
    [SerializeField] private tk2dTextMesh       _grade;
    [SerializeField] private tk2dSprite         _class;
    [SerializeField] private tk2dTextMesh       _level;
    [SerializeField] private tk2dTextMesh       _name;

    [SerializeField] private tk2dTextMesh       _mainOptionRank;
    [SerializeField] private tk2dTextMesh       _mainOptionText;
    [SerializeField] private tk2dTextMesh       _mainOptionValue;

    [SerializeField] private tk2dTextMesh       _sellCost;
    [SerializeField] private tk2dTextMesh       _dismantleCost;

    [SerializeField] private GameObject         _sellLayer;             // 판매 하려는 레이어
    [SerializeField] private GameObject         _dismantleLayer;        // 분해 하려는 레이어
    [SerializeField] private GameObject         _unconfirmed;           // 미확인
    [SerializeField] private ConvertOptionUI[]  _convertOptions;
    [SerializeField] private GameObject         _legendLayer;
    [SerializeField] private GameObject         _normalLayer;
    [SerializeField] private GameObject         _ownerInfoLayer;
    [SerializeField] private GameObject         _ownerInfoLayer_NormalDefault;
    [SerializeField] private GameObject         _ownerInfoLayer_LegendDefault;
    [SerializeField] private tk2dClippedSprite  _ownerIcon;
    [SerializeField] private StarSetting        _ownerGrade;

    private OwnedRingDefinition _ownedRingDef;
    /// <summary>
    /// Write-only setters that push text into their mesh and do nothing when that mesh is not
    /// assigned; Grade and Level are public so callers can overwrite the text after Set.
    /// </summary>
    public string Grade { set { if (_grade != null) { _grade.text = value; } } }
    public string Level { set { if (_level != null) { _level.text = value; } } }
    private string Name { set { if (_name != null) { _name.text = value; } } }
    private string SellCost { set { if (_sellCost != null) { _sellCost.text = value; } } }
    private string DismantleCost { set { if (_dismantleCost != null) { _dismantleCost.text = value; } } }

    /// <summary>
    /// The setter keeps RingDef in step with the stored ring; assigning null also clears RingDef.
    /// </summary>
    private OwnedRingDefinition OwnedRingDef
    {
        get { return _ownedRingDef; }
        set
        {
            _ownedRingDef = value;
            RingDef = (_ownedRingDef == null) ? null : _ownedRingDef.ringDefinition;
        }
    }
    private RingDefinition RingDef  { get; set; }

    [SerializeField] private tk2dTextBoxStyleData _rankNormal;
    [SerializeField] private tk2dTextBoxStyleData _rankBest;

    /// <summary>
    /// A null ring changes nothing unless isInUnitView is true, in which case the panel is hidden.
    /// The unconfirmed style must run after SetRingVisual, because SetRingVisual may have activated
    /// the class label that it hides again.
    /// </summary>
    public void Set(OwnedRingDefinition def, bool isInUnitView = false)
    {
        if (def != null)
        {
            OwnedRingDef = def;
            if(isInUnitView)
                gameObject.SetActive(true);
            SetRingVisual();
            SetRingData();
            if(!def.IsAppraise)
                SetUnconfirmRingStyle();
        }
        else if(isInUnitView)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Both layers are switched explicitly, so calling this after OnDisassembleLayer leaves only
    /// the sell layer active.
    /// </summary>
    public void OnSellLayer()
    {
        if (_dismantleLayer != null)
            _dismantleLayer.SetActive(false);
        if (_sellLayer != null)
            _sellLayer.SetActive(true);
    }

    public void OnDisassembleLayer()
    {
        if (_sellLayer != null)
            _sellLayer.SetActive(false);
        if (_dismantleLayer != null)
            _dismantleLayer.SetActive(true);
    }

    private void SetRingVisual()
    {
        Grade = OwnedRingDef.ringDefinition.grade.ToString();
        if(_class != null)
        {
            // A ring with six or more category entries shows no class label; with fewer, the label
            // uses the first entry.
            if (OwnedRingDef.ringDefinition.categoryType.Count >= 6)
                _class.gameObject.SetActive(false);
            else
            {
                _class.gameObject.SetActive(true);
                _class.ChangeClassLabelByClass(OwnedRingDef.ringDefinition.categoryType[0]);
            }
                
        }
            

        _icon.SetSprite(OwnedRingDef.ringDefinition.textureName);
    }

    private void SetRingData()
    {
        // Without a RingDefinition, SetRingData leaves the name, cost and option widgets
        // unchanged.
        if (RingDef == null)
            return;

        Name = TextLocaleDefinition.GetCurrentLocaleText(RingDef.name);

        //판매가
        if (RingDef.IsBait())
        {
            SellCost = RingSellCostData.GetSellCost(RingDef.grade, RingDef.keyname).ToString();
        }
        else
        {
            SellCost = RingSellCostData.GetSellCost(RingDef.grade).ToString();
        }


        // Unappraised rings stop here, after the name and sell cost have been set;
        // SetUnconfirmRingStyle fills the rest.
        if (OwnedRingDef.IsAppraise == false)
            return;


        // These widgets are re-activated because SetUnconfirmRingStyle hides them when an earlier
        // unappraised ring is shown on this same component.
        if (_sprGrade != null)
            _sprGrade.gameObject.SetActive(true);
        if (_grade != null)
            _grade.gameObject.SetActive(true);

        if (_unconfirmed != null)
            _unconfirmed.SetActive(false);

        //주 옵션
        if (_mainOptionRank != null)
        {
            _mainOptionRank.text = OwnedRingDef.OptionMain.GetOptionGradeText();
            // Only a BEST grade gets the _rankBest text style; every other grade falls back to
            // _rankNormal.
            if(OwnedRingDef.OptionMain.GetOptionGrade() == RING_OPTION_GRADE_TYPE.BEST)
            {
                _mainOptionRank.GetComponent<tk2dTextBoxHelper>().StyleData = _rankBest;
            }
            else
                _mainOptionRank.GetComponent<tk2dTextBoxHelper>().StyleData = _rankNormal;
        }

        // Both stay "-" when there is no option definition or when its localized name does not
        // split into exactly two parts at '+'.
        string text = "-";
        string value = "-";
        var optionDef = OwnedRingDef.OptionMain.GetOptionDefinition();
        if (optionDef != null)
        {
            // Example: a localized name "Attack+{0}%" splits into "Attack" and "{0}%"; if
            // GetValueText returns "12", value becomes "12%" and the value mesh shows "+12%".
            var substring = TextLocaleDefinition.GetCurrentLocaleText(optionDef.name).Split('+');
            if (substring.Length == 2)
            {
                text = substring[0];
                value = string.Format(substring[1], RingOptionDefinition.GetValueText(optionDef.optionType, OwnedRingDef.OptionMain.Value));
            }
        }

        if (_mainOptionText != null)
            _mainOptionText.text = text;
        if (_mainOptionValue != null)
        {
            // The '+' sign is added only when an option value was formatted, so the placeholder
            // shows as a bare "-".
            if (value != "-")
                _mainOptionValue.text = string.Format("+{0}", value);
            else
                _mainOptionValue.text = value;
        }

        //부 옵션
        for (int a = 0; a < _convertOptions.Length; ++a)
        {
            // Every sub option row is shown and is given the ring and its own index, so row a
            // displays the ring's option at position a.
            _convertOptions[a].gameObject.SetActive(true);
            _convertOptions[a].Set(OwnedRingDef, a, false);
        }

        // The first unit whose ringKey matches is shown as owner; the method returns there after
        // applying the legend/normal style.
        foreach(var def in PlayerInfo.Shared.ownUnits)
        {
            if(def.ringKey == OwnedRingDef.keyname)
            {
                if (_ownerIcon != null)
                    _ownerIcon.SetSprite(ResourceManager.Shared.AllFaceCollection, def.GetUnitFaceTexture());
                // An owned ring shows the owner layer and hides both "no owner" placeholder
                // layers.
                if (_ownerInfoLayer != null)
                    _ownerInfoLayer.SetActive(true);
                if (_ownerInfoLayer_NormalDefault != null)
                    _ownerInfoLayer_NormalDefault.SetActive(false);
                if (_ownerInfoLayer_LegendDefault != null)
                    _ownerInfoLayer_LegendDefault.SetActive(false);
                // The star count comes from the owning unit's character grade, not from the ring's
                // grade.
                if (_ownerGrade != null)
                    _ownerGrade.SetStar(def.character.grade, StarSetting.Anchor.Center);
                // Owned rings get the legend or normal layer matching their rarity.
                if (RingDef.IsLegendary())
                    SetLegendWeaponStyle();
                else
                    SetNormalWeaponStyle();
                return;
            }
        }


        // 소유 유닛이 아니다
        if (_ownerInfoLayer != null)
            _ownerInfoLayer.SetActive(false);
        // With no owner, exactly one placeholder is shown, chosen by whether the ring is
        // legendary.
        if (_ownerInfoLayer_NormalDefault != null)
            _ownerInfoLayer_NormalDefault.SetActive(!RingDef.IsLegendary());
        if (_ownerInfoLayer_LegendDefault != null)
            _ownerInfoLayer_LegendDefault.SetActive(RingDef.IsLegendary());

        if(RingDef.IsLegendary())
        {
            SetLegendWeaponStyle();
        }else
        {
            SetNormalWeaponStyle();
        }
    }

    /// <summary>
    /// The two style layers are mutually exclusive, and each is toggled only when its state differs
    /// from the target state.
    /// </summary>
    private void SetNormalWeaponStyle()
    {
        if (_legendLayer != null && _legendLayer.activeSelf)
            _legendLayer.SetActive(false);
        if (_normalLayer != null && !_normalLayer.activeSelf)
            _normalLayer.SetActive(true);
    }
    private void SetLegendWeaponStyle()
    {
        if (_normalLayer != null && _normalLayer.activeSelf)
            _normalLayer.SetActive(false);
        if (_legendLayer != null && !_legendLayer.activeSelf)
            _legendLayer.SetActive(true);
    }

    /// <summary>
    /// Replaces the name and main option with placeholders and hides the grade, class and sub
    /// option rows. The normal owner placeholder is shown whatever the ring's rarity.
    /// </summary>
    private void SetUnconfirmRingStyle()
    {
        if(_unconfirmed != null)
            _unconfirmed.SetActive(true);
        Name = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_UNCONFIRMED");
        if(_sprGrade != null)
            _sprGrade.gameObject.SetActive(false);
        if (_grade != null)
            _grade.gameObject.SetActive(false);
        if (_class != null)
            _class.gameObject.SetActive(false);
        if(_mainOptionRank != null)
        {
            _mainOptionRank.GetComponent<tk2dTextBoxHelper>().StyleData = _rankNormal;
            _mainOptionRank.text = "?";
        }
        if (_mainOptionText != null)
            _mainOptionText.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RING_MAIN_OPTION");
        if(_mainOptionValue != null)
            _mainOptionValue.text = "?";
        // SetRingData re-activates these rows when an appraised ring is set later.
        for (int a = 0; a < _convertOptions.Length; ++a)
        {
            _convertOptions[a].gameObject.SetActive(false);
        }
        if (_ownerInfoLayer != null)
            _ownerInfoLayer.SetActive(false);
        if (_ownerInfoLayer_NormalDefault != null)
            _ownerInfoLayer_NormalDefault.SetActive(true);
        if (_ownerInfoLayer_LegendDefault != null)
            _ownerInfoLayer_LegendDefault.SetActive(false);
    }
}
