/*
 * Shows a detail popup for one battle character definition and lets the player step through a list
 * of them. SetPopup fills every label, star row, portrait, badge and the upgrade preview for the
 * chosen definition, and swaps that definition into a single VillageUnit that Update keeps
 * animating. The training step in currentStep is shared by the Increase and Reset handlers, which
 * re-run SetLevel at the stored max level so that UpdateReinforeces recomputes the shown stats.
 * The navigator arrows and the upgrade-target handler both reset the step and re-enter SetPopup
 * with another definition. The share buttons built in InitShareToggleButton route to per-service
 * posting methods that all use GetShareText. Exit fires and clears OnExit, destroys both portrait
 * components and pops the popup from PopupUIManager.
 */
using WELROFEN;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CollectionDetailUI : Popup
{
	public GameObject btnUnitDiscussion;
    /// <summary>
    /// Handlers are added by SetPopup and called once by Exit, which then clears the event.
    /// </summary>
    public event VoidDelegate OnExit;

    /// <summary>
    /// 前後のキャラのナビゲーション用
    /// </summary>
    public CharacterNavigator navigator;

    /// <summary>
    /// Definition currently shown. Every handler and both share-text builders read it, so SetPopup
    /// has to set it before any of them runs.
    /// </summary>
    private BattleCharacterDefinition charDefinition;

    public tk2dUIScrollableArea scrollArea;

    /// <summary>
    /// 現在のユニット
    /// </summary>
    public VillageUnit unit;
    /// <summary>
    /// ユニットを配置するノード
    /// </summary>
	public Transform unitParent;

    public tk2dTextMesh currentName;
    public tk2dTextMesh upgradeName;
    public tk2dTextMesh unitName;
    public tk2dTextMesh unitClass;
    public tk2dTextMesh unitClassValue;
    public tk2dTextMesh unitAttack;
    public tk2dTextMesh unitAttackValue;
    public tk2dTextMesh unitHP;
    public tk2dTextMesh unitHPValue;
    public tk2dTextMesh unitCrit;
    public tk2dTextMesh unitCritValue;
    public tk2dTextMesh unitDef;
    public tk2dTextMesh unitDefValue;
    public tk2dTextMesh unitResist;
    public tk2dTextMesh unitResistValue;
    public tk2dTextMesh unitDesc;

    public tk2dTextMesh txtUnitTrainingStep;
    public tk2dTextMesh txtLevel;
    public tk2dTextMesh txtSkill;
    public tk2dTextMesh txtAdvanceSkillLevel;
    public tk2dTextMesh txtUpgrade;
    public tk2dTextMesh txtResetUpgrade;

    [SerializeField]
    private GameObject medal;
    #region Game Object Reference
    public tk2dSprite unitClassLabel;
    public tk2dSprite unitActionSkill;
    public tk2dSprite sprGacha;
    public tk2dClippedSprite currentUnitPortrait;
    public tk2dClippedSprite upgradeUnitPortrait;
    #endregion

    #region Game Object Reference
    public GameObject unitTrainigStep;
    public GameObject btnBlock_Increase;
    public GameObject btnBlock_Reset;
    public GameObject skillSlot;
    public GameObject btnSlot1;
    public GameObject upgradeUnit;
    public GameObject maxGrade;
    public GameObject passiveLock;
    #endregion

    #region Prefab Reference
    public UnitLevelSetting unitLevel;
    public StarSetting unitStar;
    public StarSetting currentStar;
    public StarSetting upgradeStar;
    #endregion

    [SerializeField]
    private Transform leftArrow;
    [SerializeField]
    private Transform rightArrow;
    #region
    public tk2dSpriteCollectionData collectionData;
    #endregion

    /// <summary>
    /// Backing field for the tooltip that the skill and passive-slot handlers share. It is created
    /// on first use through the property below.
    /// </summary>
    private IconDescription _iconDesc;
    private IconDescription iconDesc
    {
        get { if (_iconDesc == null) _iconDesc = IconDescription.New(); return _iconDesc; }
    }

    /// <summary>
    /// List given to the navigator by the first SetPopup call that passes one. Later calls without
    /// a list only move navigator.CurrIdx to the new definition's position; IndexOf gives -1 if the
    /// definition is not in the list.
    /// </summary>
    private List<BattleCharacterDefinition> navigateBattleCharDefList;

    /// <summary>
    /// Hides the navigator until SetPopup gets a list, resets the training step and fills the
    /// static labels from locale keys.
    /// </summary>
    public override void Init()
    {
        navigator.gameObject.SetActive(false);
        currentStep = 0;
        txtLevel.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_LEVEL");
        unitClass.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_CLASS");
        unitAttack.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_ATK");
        unitHP.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_HP");
        unitCrit.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_CRIT");
        unitDef.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_DEF");
        unitResist.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_RST");
        txtSkill.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_DET_SKILL");
        txtUpgrade.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_DET_UP_BOTTON");
        txtResetUpgrade.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_DET_RESET_BOTTON");

        // The small name labels over the current and upgrade portraits are shown only for the
        // KO_KR locale.
        if (TextLocaleDefinition.CurrentType != TextLocalType.KO_KR)
        {
            currentName.gameObject.SetActive(false);
            upgradeName.gameObject.SetActive(false);
        }

        //	Fit screen
        var appear = UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio;
        // Moves the discussion button along local X by the horizontal screen margin times the
        // screen size ratio. For example, a margin of 20 and a ratio of 1.5 pass 30 to AddLocalX.
        this.btnUnitDiscussion.transform.AddLocalX(appear);

        InitShareToggleButton();
    }

    /// <summary>
    /// OnExit is invoked and then nulled, so handlers added by an earlier SetPopup do not fire on a
    /// later exit. DestroyImmediate removes the two portrait components, not their game objects.
    /// </summary>
    public override void Exit()
    {
        if (OnExit != null)
        {
            OnExit();
        }
        OnExit = null;
        collectionData = null;
        Object.DestroyImmediate(currentUnitPortrait);
        currentUnitPortrait = null;
        Object.DestroyImmediate(upgradeUnitPortrait);
        upgradeUnitPortrait = null;
        PopupUIManager.Shared.ListPop(this, true);
    }

    /// <summary>
    /// Advances the unit's animation each frame. Nothing happens until SetPopup has created the
    /// unit.
    /// </summary>
    void Update(){
        if(unit != null) {
            unit.AdvanceTime(Time.deltaTime);
        }
    }

    /// <summary>
    /// Loads a definition into the popup. charDefList and currIdx are used only to set up the
    /// navigator; the training step is not reset here, so OnBtnClick and tk2dEvent_DirectInfo zero
    /// currentStep before calling.
    /// </summary>
    public void SetPopup(BattleCharacterDefinition definition, VoidDelegate on_exit, List<BattleCharacterDefinition> charDefList = null, int currIdx = -1)
    {
        // Handlers are added with +=, so repeated calls with non-null handlers stack. The
        // navigation paths pass null to avoid this.
        if (on_exit != null) OnExit += on_exit;
        charDefinition = definition;
        if (charDefList != null)
        {
            navigator.gameObject.SetActive(true);
            navigateBattleCharDefList = charDefList;
            navigator.Init(charDefList, currIdx);
            navigator.OnLeftBtnClick = OnBtnClick;
            navigator.OnRightBtnClick = OnBtnClick;
        }
        else if (navigateBattleCharDefList != null)
        {
            // Navigation after the first call keeps the navigator's index in step with the
            // definition now shown.
            navigator.CurrIdx = navigateBattleCharDefList.IndexOf(definition);
        }

        // Both reset fields hold the definition's max level, so the Increase and Reset handlers
        // always show stats at max level.
        RESET_LEVEL = RESET_MAX_LEVEL = charDefinition.GetMaxLevel();

        // The unit is created once under unitParent at the local origin. Later calls reuse it and
        // only swap its definition.
        if (unit == null)
        {
            unit = VillageUnit.New(definition, null, unitParent, Vector3.zero);
           
        }
        else
        {
            unit.CharDefinition = definition;

        }
        unit.HasWeapon = false;

        unitName.text = TextLocaleDefinition.GetCurrentLocaleText(charDefinition.name);
        Bounds az = unitName.GetEstimatedMeshBoundsForString(unitName.text);
        // Puts the left arrow 15 units outside the measured name text. For example, with extents.x
        // 40 and center.x 0 it lands at -55.
        leftArrow.SetLocalX(-(az.extents.x + az.center.x) - 15);

        // The right arrow mirrors the left one; in the example above it lands at 55.
        rightArrow.SetLocalX(-leftArrow.localPosition.x);

        currentName.text = TextLocaleDefinition.GetCurrentLocaleText(charDefinition.name);
        if (unit != null) unit.AttackAnimationType = charDefinition.attackAnimationType;

        unitDesc.text = TextLocaleDefinition.GetCurrentLocaleText(charDefinition.desc);



        unitClassValue.text = TextLocaleDefinition.GetCurrentLocaleText(charDefinition.battleClass.name);
        az = unitClassValue.GetEstimatedMeshBoundsForString(unitClassValue.text);
        // Puts the class icon 15 units left of the class text's left edge, which is the value's x
        // plus center minus extents. For example, a value at x 100 with extents 30 and center 0
        // puts the icon at 55.
        unitClassLabel.transform.SetLocalX(unitClassValue.transform.localPosition.x - az.extents.x + az.center.x - 15);

        az = unitDesc.GetEstimatedMeshBoundsForString(unitDesc.text);
        // Stretching the bounds to include the origin makes the height run from the text anchor to
        // the far edge of the text.
        az.Encapsulate(Vector3.zero);
        // Adds 2% slack to the measured height, so a description 200 units tall gives a content
        // length of 204. Setting Value to 0 scrolls back to the start for each new definition.
        scrollArea.ContentLength = az.size.y * 1.02f;
        scrollArea.Value = 0;

        this.unitStar.SetStar(charDefinition.grade, StarSetting.Anchor.Center);
        this.currentStar.SetStar(charDefinition.grade, StarSetting.Anchor.Center);

        currentUnitPortrait.SetSprite((ResourceManager.Shared.AllFaceCollection),
                                        charDefinition.FaceImageResourceName);

        DashExtension.ChangeClassLabelByClass(unitClassLabel, definition.battleClass.unitClassType);

        // The grade preview comes first, then the level and stats at max level with the current
        // training step.
        this.SetGrade(charDefinition);
        this.SetLevel(charDefinition.GetMaxLevel(), charDefinition.GetMaxLevel());

        this.unitActionSkill.SetSprite(charDefinition.GetAnyAdvanceSkillDefinition().ActionBlockImage);

        // The passive lock overlay is shown for grades 1 and 2 and hidden from grade 3 up.
        if (definition.grade < 3)
        {
            passiveLock.SetActive(true);
        }
        else
        {
            passiveLock.SetActive(false);
        }

        // The medal appears only when the GROWTH_HERO tracking entry exists and contains this
        // definition's keyname.
        if (PlayerTrackingData.Get().PlayerTrackingList.ContainsKey(PlayerTrackingType.GROWTH_HERO) &&
            PlayerTrackingData.Get().PlayerTrackingList[PlayerTrackingType.GROWTH_HERO].ContainsKey(definition.keyname))
        {
            medal.SetActive(true);
        }
        else
        {
            medal.SetActive(false);
        }
        bool containsGacha = false;
        // Only entries that exactly match a ListItemType name are parsed, because Enum.IsDefined
        // with a string is case-sensitive. The loop stops at the first GachFriend entry.
        foreach (var howtogetKeyname in charDefinition.howToGetList)
        {
            if (System.Enum.IsDefined(typeof(CharacterEarnHelpUI.ListItemType), howtogetKeyname))
            {
                CharacterEarnHelpUI.ListItemType type = (CharacterEarnHelpUI.ListItemType)System.Enum.Parse(typeof(CharacterEarnHelpUI.ListItemType), howtogetKeyname);
                if (type == CharacterEarnHelpUI.ListItemType.GachFriend)
                {
                    containsGacha = true;
                    break;
                }
            }
        }

        if (containsGacha == true)
        {
            sprGacha.gameObject.SetActive(true);
        }
        else
        {
            sprGacha.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Chooses between three upgrade previews. A NORMAL or LIMITED unit below grade 4 gets a
    /// generic icon at scale 1, and isDirect turns false. Any unit not in that case and below grade
    /// 6 gets the target's face at scale 3. Grade 6 and above shows the max-grade marker. For
    /// example, a NORMAL grade 2 unit shows the generic icon with 3 stars.
    /// </summary>
    public void SetGrade(BattleCharacterDefinition definition)
    {
        var UgradeType = definition.unitRarityType;
        var currentGrade = definition.grade;
        if (currentGrade < 4 && (UgradeType == UnitRarityType.NORMAL || definition.unitRarityType == UnitRarityType.LIMITED))
        {
            upgradeUnit.SetActive(true);
            maxGrade.SetActive(false);
            isDirect = false;

            upgradeUnitPortrait.SetSprite(collectionData, "ui_collection_icon_03");
            upgradeUnitPortrait.scale = new Vector3(1, 1, 1);

            upgradeName.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CLT_DET_ADV_INFO_1"), TextLocaleDefinition.GetCurrentLocaleText(charDefinition.battleClass.name));
            upgradeStar.SetStar(currentGrade + 1, StarSetting.Anchor.Center);

        }
        else
        {
            // This branch also covers units below grade 4 whose rarity is neither NORMAL nor
            // LIMITED.
            if (currentGrade < 6)
            {
                upgradeUnit.SetActive(true);
                maxGrade.SetActive(false);
                BattleCharacterDefinition targetDef = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(charDefinition.upgradeTargetCharacterID);
                if (targetDef != null)
                {
                    upgradeUnitPortrait.SetSprite((ResourceManager.Shared.AllFaceCollection),
                                                targetDef.FaceImageResourceName);
                    upgradeUnitPortrait.scale = new Vector3(3, 3, 1);
                    upgradeName.text = TextLocaleDefinition.GetCurrentLocaleText(targetDef.name);

                    // The jump to the target is allowed when the target is already in the player's
                    // collection, or when there is no collection data at all.
                    if (CollectionData.Get() != null && CollectionData.Get().UnitIDList.Contains(targetDef.keyname) == false)
                    {
                        isDirect = false;
                    }
                    else
                    {
                        isDirect = true;
                    }
                }
                upgradeStar.SetStar(currentGrade + 1, StarSetting.Anchor.Center);
            }
            else
            {
                upgradeUnit.SetActive(false);
                maxGrade.SetActive(true);
            }
        }

        // Maps the grade to the advance skill level shown: grade 6 and up gives LV3, grades 4 and
        // 5 give LV2, and lower grades give LV1.
        if (currentGrade > 5)
        {
            txtAdvanceSkillLevel.text = string.Format("LV{0}", 3);
        }
        else if (currentGrade > 3)
        {
            txtAdvanceSkillLevel.text = string.Format("LV{0}", 2);
        }
        else
        {
            txtAdvanceSkillLevel.text = string.Format("LV{0}", 1);
        }
    }

    /// <summary>
    /// Shows the level bar, recomputes the stats and updates the training-step controls. The
    /// highest step is grade - 1. For example, a grade 4 unit runs through steps 0 to 3: step 1
    /// shows "+1" and step 3 shows "+MAX". At step 3 the Increase blocker is active.
    /// </summary>
    public void SetLevel(int level, int max_level)
    {
        unitLevel.SetLevel(level, max_level, true, string.Empty);
        this.UpdateReinforeces(currentStep, level);

        if (currentStep >= charDefinition.grade - 1)
        {
            btnBlock_Increase.SetActive(true);
        }
        else
        {
            btnBlock_Increase.SetActive(false);
        }

        // At step 0 the Reset button is blocked, because there is nothing to reset.
        if (currentStep == 0)
        {
            btnBlock_Reset.SetActive(true);
        }
        else
        {
            btnBlock_Reset.SetActive(false);
        }

        // Step 0 is checked first, so a grade 1 unit, whose max step is 0, shows no label instead
        // of "+MAX".
        if (currentStep == 0)
        {
            unitTrainigStep.SetActive(false);
            txtUnitTrainingStep.text = string.Empty;
        }
        else if (currentStep == charDefinition.grade - 1)
        {
            unitTrainigStep.SetActive(true);
            txtUnitTrainingStep.text = "+MAX";
        }
        else
        {
            unitTrainigStep.SetActive(true);
            txtUnitTrainingStep.text = string.Format("+{0}", currentStep);
        }
    }

    /// <summary>
    /// Stats grow linearly from level 1 and then rise by ReinforceFactor percent per training step.
    /// For example, an initial attack of 100 with growth 10 at level 30 gives 390. With a factor of
    /// 5 at step 2 that rises by 10% to 429, which is then rounded for display.
    /// </summary>
    protected void UpdateReinforeces(int trainingLevel, int level)
    {
        float attack = charDefinition.initialAttackDamage +
            charDefinition.growthAttackDamage * (level - 1);

        float hp = charDefinition.initialHp +
            charDefinition.growthHp * (level - 1);

        float defense = charDefinition.defense +
            charDefinition.growthDefense * (level - 1);

        float resistance = charDefinition.resist +
            charDefinition.growthResist * (level - 1);

        attack += attack * GlobalSettingData.Shared.ReinforceFactor * trainingLevel * 0.01f;
        hp += hp * GlobalSettingData.Shared.ReinforceFactor * trainingLevel * 0.01f;
        defense += defense * GlobalSettingData.Shared.ReinforceFactor * trainingLevel * 0.01f;
        resistance += resistance * GlobalSettingData.Shared.ReinforceFactor * trainingLevel * 0.01f;

		unitAttackValue.text = Mathf.RoundToInt(attack).ToString();
		unitHPValue.text = Mathf.RoundToInt(hp).ToString();
		// Crit is shown as the rate times 100 with no rounding and no training bonus.
		unitCritValue.text = (charDefinition.criticalRate * 100).ToString();
        unitDefValue.text = Mathf.RoundToInt(defense).ToString();
        unitResistValue.text = Mathf.RoundToInt(resistance).ToString();

    }

    #region TK2D EVENT
    void tk2dEvent_Exit()
    {
        Exit();
    }

    void tk2dEvent_Discussion()
    {
        // Opens the discussion popup for the definition currently shown.
        UnitDiscussionUI ui = PopupUIManager.Shared.CreatePopup(PopupType.UnitDiscussionUI, true) as UnitDiscussionUI;
        ui.Set(charDefinition);
    }

    /// <summary>
    /// The code sets no upper bound here. The limit comes from btnBlock_Increase, which SetLevel
    /// activates once the step reaches grade - 1.
    /// </summary>
    void tk2dEvent_Increase()
    {
        currentStep++;
        this.SetLevel(RESET_LEVEL, RESET_MAX_LEVEL);
    }

    void tk2dEvent_Reset()
    {
        currentStep = 0;
        this.SetLevel(RESET_LEVEL, RESET_MAX_LEVEL);
    }

    /// <summary>
    /// Shows the advance skill's name and descriptions in the shared tooltip, anchored on
    /// skillSlot.
    /// </summary>
    void tk2dEvent_Skill()
    {
        CharacterSkillDefinition definition = charDefinition.GetAnyAdvanceSkillDefinition();
        iconDesc.SetText(definition.Name, definition.Description, definition.SubDescription, skillSlot.transform, "02");
    }

    /// <summary>
    /// Training step shown, from 0 to grade - 1. It is read by SetLevel and changed by the
    /// Increase, Reset, navigation and upgrade-target handlers.
    /// </summary>
    public int currentStep;

    /// <summary>
    /// Picks the passive-slot text key by whether the definition has any passive slots.
    /// </summary>
    void tk2dEvent_Slot1()
    {
        if (charDefinition.passiveSlotCount <= 0)
        {
            this.iconDesc.SetText(null, "TEXT_CLT_DET_P_SKILL_DESC_1", null, btnSlot1.transform, "04");
        }
        else
        {
            this.iconDesc.SetText(null, "TEXT_CLT_DET_P_SKILL_DESC_3", null, btnSlot1.transform, "04");
        }
    }
    /// <summary>
    /// Set by SetGrade. Only when it is true does tk2dEvent_DirectInfo jump to the upgrade target.
    /// </summary>
    private bool isDirect = true;
    /// <summary>
    /// Reloads the popup with the upgrade target at step 0. It passes a null exit handler so no
    /// handler is added twice. If the target is in the collection, its keyname is added to
    /// LocalNewController's Collection old list.
    /// </summary>
    void tk2dEvent_DirectInfo()
    {
        if (isDirect == true)
        {
            BattleCharacterDefinition targetDef = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(charDefinition.upgradeTargetCharacterID);
            if (targetDef != null)
            {
                currentStep = 0;
                SetPopup(targetDef, null);
                if (CollectionData.Get().UnitIDList.Contains(targetDef.keyname) == true)
                {
                    LocalNewController.Shared.AddOldList(LocalNewController.NewType.Collection, targetDef.keyname);
                }
            }
        }
    }

    void tk2dEvent_EarnHelp()
    {
        // Opens the how-to-get popup for the current definition.
        CharacterEarnHelpUI earnHelpUI = PopupUIManager.Shared.CreatePopup(PopupType.CharacterEarnHelpUI, true).GetComponent<CharacterEarnHelpUI>();
        earnHelpUI.Set(charDefinition);
    }
    #endregion

    /// <summary>
    /// Placeholders until SetPopup overwrites both with the definition's max level.
    /// </summary>
    private int RESET_LEVEL = 10;
    private int RESET_MAX_LEVEL = 10;

    /// <summary>
    /// Called by both navigator arrows. It loads the definition at navigator.CurrIdx, and SetPopup
    /// then sets CurrIdx back to that same index through IndexOf.
    /// </summary>
    public void OnBtnClick()
    {
        currentStep = 0;
        this.SetPopup(navigateBattleCharDefList[navigator.CurrIdx], null);
        if (CollectionData.Get().UnitIDList.Contains(navigateBattleCharDefList[navigator.CurrIdx].keyname) == true)
        {
            LocalNewController.Shared.AddOldList(LocalNewController.NewType.Collection, navigateBattleCharDefList[navigator.CurrIdx].keyname);
        }
    }


    #region ShareSNS
    /// <summary>
    /// Waits for the end of the frame so ReadPixels copies the fully rendered screen into an RGB24
    /// texture without mipmaps. Text longer than 115 characters is cut to 112 and given "..."; a
    /// 130-character text thus becomes 115. The texture is destroyed right after it is passed to
    /// Post.
    /// </summary>
    IEnumerator PostTWScreenshot()
    {
        yield return new WaitForEndOfFrame();
        int width = Screen.width;
        int height = Screen.height;
        var tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        string txt = GetShareText();
        if (txt.Length > 115)
        {
            txt = txt.Remove(112);
            txt += "...";
        }

        TwitterManager.Shared.Post(txt, tex);
        Destroy(tex);
    }
    void tkd2Event_Twitter()
    {
        StartCoroutine(PostTWScreenshot());
    }

    void tk2dEvent_FBFeed()
    {
        // When the player is not logged in, an OK/Cancel popup is shown whose OK handler is Lgin.
        if (LCFacebook.isLogin)
        {
            LCFacebook.Post(
  null,
  null,
  null,
  TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"),
  TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ_SUB"),
  GetShareText(),
  GetShareImgURL(),
  null
  );
        }
        else
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOGIN_FACEBOOK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LOGIN_NOLINK_DESC"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.OK_CANCEL, Lgin, null);
        }
    }

    void Lgin()
    {
        WELROFEN.LCFacebook.Login();
    }


    #endregion

    void OnDestroy()
    {
        // Drops the sprite collection reference when the object is destroyed.
        this.collectionData = null;
    }

    #region Share Toggle Button
    [SerializeField]
    private tk2dUIToggleButton _shareToggleBtn;

    /// <summary>
    /// Hides the share button on the China open market. Otherwise it instantiates the share group
    /// as a child of the button's on-state object. The group sits at 1.5 times the sliced sprite's
    /// height, at z -1, and offers only the Twitter and Facebook buttons, each 56 by 17.
    /// </summary>
    private void InitShareToggleButton()
    {
        if( PELNOLIOCustom.IsChinaOpenMarket() )
        {
            _shareToggleBtn.gameObject.SetActive(false);
            return;
        }

        var go = Object.Instantiate(Resources.Load("UI/ShareToggleGroup_BtnB")) as GameObject;
        go.transform.parent = _shareToggleBtn.onStateGO.transform;
        go.transform.localPosition = new Vector3(0, (_shareToggleBtn.onStateGO.GetComponent<tk2dSlicedSprite>().dimensions.y / 2) * 3.0f, -1);
        var control = go.GetComponent<ShareToggleGroupControl>();
        control.BodyBorderSize = new Vector2(3, 4);
        control.ButtonMargin = 3;
        control.OnButtonClick = OnShareButtonClick;

        var types = new ShareToggleGroupControl.ShareType[] {
            ShareToggleGroupControl.ShareType.Twitter,
            ShareToggleGroupControl.ShareType.Facebook
        };
        control.InitButtons(types, new Vector2(56, 17));
    }

    /// <summary>
    /// Sends the clicked share type to its method. The Line, QQ and WeChat branches run only if the
    /// control reports those types.
    /// </summary>
    private void OnShareButtonClick(ShareToggleGroupControl.ShareType clickedType)
    {
        if (clickedType == ShareToggleGroupControl.ShareType.Twitter)
        {
            this.tkd2Event_Twitter();
        }
        else if (clickedType == ShareToggleGroupControl.ShareType.Facebook)
        {
            this.tk2dEvent_FBFeed();
        }
        else if (clickedType == ShareToggleGroupControl.ShareType.Line)
        {
            this.ShareToLine();
        }
        else if (clickedType == ShareToggleGroupControl.ShareType.QQ)
        {
            this.ShareToQQ();
        }
        else if (clickedType == ShareToggleGroupControl.ShareType.Wechat)
        {
            this.ShareToWeChat();
        }
        else if (clickedType == ShareToggleGroupControl.ShareType.WechatMoment)
        {
            this.ShareToWeChatMoment();
        }
    }

    private void ShareToLine()
    {
        // The share text is URL-escaped and added as the query of LINE's message URL, then opened
        // with Application.OpenURL.
        string txt = WWW.EscapeURL(GetShareText());
        Application.OpenURL("http://line.me/R/msg/text/?" + txt);
    }

    private void ShareToQQ()
    {
        NativeShareMethods.Shared.ShareToQQ(
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ")
                , this.GetShareText()
                , this.GetShareImgURL()
                , null);
    }

    private void ShareToWeChat()
    {
        NativeShareMethods.Shared.ShareToWeChat(
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ")
            , GetShareText(), GetShareImgURL(), null, false);
    }

    private void ShareToWeChatMoment()
    {
        // Differs from ShareToWeChat only in its final argument, true, which the WeChat Moment
        // path passes.
        NativeShareMethods.Shared.ShareToWeChat(
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ")
            , GetShareText(), GetShareImgURL(), null, true);
    }
    #endregion

    private string GetShareText()
    {
        // Fills the template with the grade as {0}, the localized name as {1} and the localized
        // description as {2}.
        string txt = string.Format(
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_TWITTER_LIKE_BOOK_DESC")
                , charDefinition.grade.ToString()
                , TextLocaleDefinition.GetCurrentLocaleText(charDefinition.name)
                , TextLocaleDefinition.GetCurrentLocaleText(charDefinition.desc)
                );
        return txt;
    }

    private string GetShareImgURL()
    {
        // Lowercases the keyname and replaces every "cha" with "like" before adding ".png" to
        // Config.LikeimgLink. For example, "cha_knight_01" becomes "like_knight_01.png".
        var imgName = charDefinition.keyname.ToLower();
        imgName = imgName.Replace("cha", "like");
        var imgURI = Config.LikeimgLink + imgName + @".png";
        return imgURI;
    }
}
