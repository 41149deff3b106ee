/*
 * Shows the result popup after a hero's grade upgrade: the new unit model, name, level, stars and
 * class label, plus retry-upgrade and social-share controls. Callers create it and then call
 * SetPopup, which stores the pre-upgrade character and assigns Definition; the Definition setter
 * rebuilds the display through UpdateUnitInfo. Exit may first open a follow-up reward popup for
 * some grades and runs ExitProcess only once that popup confirms. A paid retry sends a server
 * request whose reply, in Handler_Upgrade, replaces Definition and so redraws the same popup in
 * place. GetShareText and GetShareImgURL feed every share route.
 */
using UnityEngine;
using System;
using System.Collections;

public class UnitUpgradeConfirmUI : Popup
{
    /// <summary>
    /// X position the exit button moves to when the retry button is shown beside it; otherwise the
    /// exit button sits at 0.
    /// </summary>
    private const float _kXPOS_EXIT_BTN = 136f;

    /// <summary>
    /// Fired once from ExitProcess and then cleared, so handlers added before closing run a single
    /// time.
    /// </summary>
    public event VoidDelegate OnConfirm;

    public tk2dTextMesh unitName;
    public tk2dTextMesh desc;
    public UnitLevelSetting unitLevel;
    public tk2dSprite unitClassLabel;
	public StarSetting star;

    public Transform unitParent;
    public VillageUnit unit;
    [SerializeField] private GameObject _goDesc2BG;
    [SerializeField] private tk2dTextMesh _txtDesc2;
    [SerializeField] private AlphaTextStream _alphaTxtDesc2;
    [SerializeField] private tk2dTextMesh _txtPrice;
    [SerializeField] private GameObject _btnRetry;
    [SerializeField] private GameObject _btnExit;

    /// <summary>
    /// Character as it was before the upgrade. Only the share text and the analytics and
    /// upgrade-event calls in Handler_Upgrade read it, so it must be set before either of those
    /// runs.
    /// </summary>
    private BattleCharacterDefinition _orgCharDefinition = null;
    private BattleUnitDefinition _definition;
    public BattleUnitDefinition Definition
    {
        get { return _definition; }
        set
        {
            // The display is rebuilt only when the assigned definition differs from the current
            // one, so assigning the same definition again leaves the view as it is.
            if (_definition != value)
            {
                _definition = value;

                UpdateUnitInfo();
            }
        }
    }

    /// <summary>
    /// Receives the upgraded definition's key name when the popup closes through ExitProcess.
    /// </summary>
    public StringDelegate OnUpgradeSuccess;

    [SerializeField] private tk2dUIToggleButton _shareToggleBtn;

    public override void Init()
    {
        // Moves the share toggle down by the screen's vertical margin scaled by the screen ratio,
        // so it keeps its place on screens taller than the layout.
        float offset_y = UIScreenHelper.Shared.ScreenSizeMarginY * UIScreenHelper.Shared.ScreenSizeRatio;
        _shareToggleBtn.transform.AddLocalY(-offset_y);

        InitShareToggleButton();

        AudioManager.Shared.Play("SND_SUCCESS");
        // The second description is shown by the alpha text stream instead of the static mesh. The
        // stream is moved left by half the text's estimated width, measured with '#' removed,
        // which centres it. The static renderer is then hidden so the text is not drawn twice.
        _alphaTxtDesc2.SetText(_txtDesc2.FormatText(_txtDesc2.text));
        _alphaTxtDesc2.transform.SetLocalX(-_txtDesc2.GetEstimatedMeshBoundsForString(_txtDesc2.text.Replace("#", string.Empty)).extents.x);
        _txtDesc2.renderer.enabled = false;

        // Jewel cost of a retry; tkd2Event_Retry checks the player's jewels against the same
        // setting.
        _txtPrice.text = GlobalSettingData.Shared.RetryGradeUp.ToString();
    }

    public override void Exit()
    {
        // SSS grades show the reward-skill popup and EX grades show the passive popup. In both
        // cases ExitProcess is deferred until that popup confirms, and every other grade closes at
        // once.
        switch (_definition.character.grade)
        {
            case WeaponTypeAndGrade.HeroSSS:
            case WeaponTypeAndGrade.DestinySSS:
                {
                    var script = PopupUIManager.Shared.CreatePopup(PopupType.UnitUpgradeRewardSkillUI, IsFront).
                                GetComponent<UnitUpgradeRewardSkillUI>();
                    script.SetPopup(_definition);
                    script.OnConfirm += () => { ExitProcess(); };
                }
                break;

            case WeaponTypeAndGrade.HeroEX:
            case WeaponTypeAndGrade.DestinyEX:
                {
                    var popup = PopupUIManager.Shared.CreatePopup(PopupType.HeroGetPassive, IsFront).
                                GetComponent<HeroGetPassivePopup>();
                    popup.SetData_ForUpgrade(_definition);
                    popup.OnConfirm += () => ExitProcess();
                }
                break;

            default: ExitProcess(); break;
        }

    }

    /// <summary>
    /// The original character is stored before Definition is assigned, so both are set by the time
    /// the display is rebuilt.
    /// </summary>
    public void SetPopup(BattleUnitDefinition definition, BattleCharacterDefinition orgCharDefinition, StringDelegate on_upgrade)
    {
        _orgCharDefinition = orgCharDefinition;
        Definition = definition;
        OnUpgradeSuccess = on_upgrade;
    }
    
	private void UpdateUnitInfo()
    {
        // The unit model is created once under unitParent at its local origin with the
        // definition's costume; later calls reuse it, swapping the character and clearing its
        // weapon.
        if (unit == null)
        {
            unit = VillageUnit.NewWithCostume(_definition.character, null,
                _definition.Costume, unitParent, Vector3.zero);
        }
        else
        {
            unit.CharDefinition = _definition.character;
            unit.WeaponDefinition = null;
        }

        unitName.text = TextLocaleDefinition.GetCurrentLocaleText(_definition.character.name);
        unitLevel.SetLevel(_definition.PlayerUnitExData.level, _definition.PlayerUnitExData.maxLevel, false);
        desc.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_UPGRADE_SUCCESS_DESC"), unitName.text);

        unitClassLabel.ChangeClassLabelByClass(_definition.character.battleClass.unitClassType);
        star.SetStar(_definition.character.grade, StarSetting.Anchor.Center);

        // Retry is offered only for HeroEX units that are not DESTINY rarity. In that case the
        // second description background is shown and the exit button moves aside; in every other
        // case both are hidden and the exit button is centred.
        if (_definition.character.grade == WeaponTypeAndGrade.HeroEX
        &&  _definition.character.unitRarityType != UnitRarityType.DESTINY)
        {
            _btnRetry.SetActive(true);
            _goDesc2BG.SetActive(true);
            _btnExit.transform.SetLocalX(_kXPOS_EXIT_BTN);
        }
        else
        {
            _btnRetry.SetActive(false);
            _goDesc2BG.SetActive(false);
            _btnExit.transform.SetLocalX(0f);
        }
    }

    /// <summary>
    /// The unit is added to the collection and the player bar and chat are shown again before the
    /// callbacks run. The popup is popped from the list only after OnUpgradeSuccess and OnConfirm,
    /// and the hero-passive check comes last.
    /// </summary>
    private void ExitProcess()
    {
        CollectionData.AddToCollection(_definition.character);

        LocalNewController.Shared.Refresh();

		PlayerInfoBar.Shared.gameObject.SetActive(true);
        LobbyUIManager.Shared.ChatManager.gameObject.SetActive(true);

        if (OnUpgradeSuccess != null)
            OnUpgradeSuccess(_definition.GetDefinitionKeyName());

        if (OnConfirm != null)
            OnConfirm();

        OnConfirm = null;

        PopupUIManager.Shared.ListPop(this, true);

        CheckHeroPassive();
    }

    public void CheckHeroPassive()
    {
        // A cut-scene is sent only when CheckHeroPassive finds a hero.
        BattleCharacterDefinition passiveHero = HeroGetPassivePopup.CheckHeroPassive(null);
        if (passiveHero != null)
        {
            HeroGetPassivePopup.SendGetPassivePopupCutScene();
        }
    }

    public void Update()
    {
        // Drives the streaming animation of the second description each frame.
        _alphaTxtDesc2.AdvancedTime(Time.deltaTime);
    }

    void tkd2Event_Retry()
    {
        // With too few jewels an OK/Cancel message is shown, and OK opens the shop limited to the
        // jewel category. No request is sent in that case.
        if (PlayerInfo.Shared.Jewels < GlobalSettingData.Shared.RetryGradeUp)
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOJEWEL_NAME"),
                                                                TextLocaleDefinition.GetCurrentLocaleText("TEXT_NOJEWEL_DESC"),
                                                                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
                                                                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                                                SimpleMessageBoxPopup.Style.OK_CANCEL,
                                                                new VoidDelegate(()
                                                                    => {
                                                                        ShopUIManager script = PopupUIManager.Shared.CreatePopup(PopupType.Shop, IsFront).GetComponent<ShopUIManager>();
                                                                        script.SetCategories(new Category[] { Category.SHOP_CAT_JEWEL });
                                                                        script.ChangeTab(Category.SHOP_CAT_JEWEL);
                                                                    }), null);
            return;
        }

        Hashtable param = NetHelper.PlayerIdParam;
        param.Add("charid", _definition.key);

        // Only the hero_refresh request has a reply handler (Handler_Upgrade), and it alone is
        // called with true. The preset and named-preset refreshes are sent after it without
        // handlers.
        NetCommunicator.NewRequest("hero_refresh", param, "retryupgrade", null, Handler_Upgrade).Call(true);
        NetCommunicator.NewRequest("get_playerpreset", param, "refreshPreset").Call(false);
        NetCommunicator.NewRequest("get_player_namedpresets", NetHelper.PlayerIdParam, "refreshNamedPreset").Call(false);
		//이벤트 추적 리스트 업데이트
        PlayerDataTracker.Shared.UpdatePlayerTrackingList(new PlayerTrackingType[]
        {
            PlayerTrackingType.GET_HERO,
            PlayerTrackingType.HERO_GRADE_UP,
            PlayerTrackingType.USE_RESOURCES
        });
    }

    private IEnumerator PostTWScreenshot()
    {
        // Waiting for the end of the frame lets the whole frame finish rendering before ReadPixels
        // copies the screen into the texture.
        yield return new WaitForEndOfFrame();
        int width = Screen.width;
        int height = Screen.height;
        // A texture at full screen size in RGB24 with no mipmaps; Apply uploads the read pixels
        // before the texture is handed to the post call, and it is destroyed right after that
        // call.
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        TwitterManager.Shared.Post(GetShareText(), tex);

        Destroy(tex);

    }

    void tkd2Event_Twitter()
    {
        StartCoroutine(PostTWScreenshot());
    }

    void tk2dEvent_FBFeed()
    {
        // When the player is logged in the feed is posted at once. Otherwise an OK/Cancel message
        // appears, and its OK button calls Lgin.
        if (WELROFEN.LCFacebook.isLogin == true)
        {
            WELROFEN.LCFacebook.Post(null, null, null, TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ_SUB"), GetShareText(), GetShareImgURL());
        }
        else
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOGIN_FACEBOOK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LOGIN_NOLINK_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.OK_CANCEL, new VoidDelegate(Lgin));
        }
    }

    void Lgin()
    {
        WELROFEN.LCFacebook.Login();
    }

	public void Handler_Upgrade(NetCommunicator.Response res)
	{
		string refreshHero = string.Empty;
		// The reply is used only if it succeeded and has a refresh_hero entry inside hero_refresh;
		// any other reply leaves the popup unchanged.
		if (res.IsSucceed && res.JsonHash.ContainsKey("hero_refresh")
		    && (res.JsonHash["hero_refresh"] as System.Collections.Hashtable).ContainsKey("refresh_hero"))
		{
			refreshHero = (res.JsonHash["hero_refresh"] as System.Collections.Hashtable)["refresh_hero"] as string;
			// Assigning Definition redraws the popup for the refreshed hero. _orgCharDefinition is
			// not changed, so the analytics and event calls below pair the original character with
			// the new one.
			Definition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(refreshHero);

            EventAnalysisManager.Inst.SendEvent(
                EventAnalysisManager.EEVENT_ID.Hero_Upgrade,
                EventAnalysisManager.EPARAM_TYPE.Hero,
                _orgCharDefinition.keyname, _definition.character.keyname);

            LobbyUIManager.Shared.StartUnitUpgradeEvent(
                _orgCharDefinition.keyname,
                _definition.character.keyname,
                _definition.Weapon,
                _definition.Costume);

            // This is stored on the static LobbyUIManager hook rather than called here. It
            // broadcasts the promotion when the new grade is at or above the broadcast limit, then
            // refreshes the leader on the player bar.
            LobbyUIManager.OnUnitUpgradePopupEvent = () =>
            {
                if (_definition.character.grade >= GlobalSettingData.Shared.BroadCastLimitForPromotion)
                {
                    ChatCommunicator.Broadcast_LinkedText_Hero(_definition.character.keyname,
                        "TEXT_BROADCAST_BY_PROMOTION", false);
                }

                PlayerInfoBar.Shared.SetLeader();
            };
		}
	}

    #region Share toggle Button
    private void InitShareToggleButton()
    {
        //중국 빌드의 경우 공유 버튼을 없앤다.
        if (PELNOLIOCustom.IsChinaOpenMarket())
        {
            // Hidden and returned early, so no share group is created.
            _shareToggleBtn.gameObject.SetActive(false);
            return;
        }

        //공유 토글 그룹 버튼
        GameObject prefeb = Instantiate(Resources.Load("UI/ShareToggleGroup_BtnA")) as GameObject;
        prefeb.transform.parent = _shareToggleBtn.onStateGO.transform;
        // The share group is parented under the toggle's on-state object and placed 1.5 times that
        // sprite's height above it, at z -1 so it draws in front.
        prefeb.transform.localPosition = new Vector3(0, _shareToggleBtn.onStateGO.GetComponent<tk2dSlicedSprite>().dimensions.y * 0.5f * 3, -1);

        ShareToggleGroupControl toggleGroupControl = prefeb.GetComponent<ShareToggleGroupControl>();
        toggleGroupControl.BodyBorderSize = new Vector2(3f, 5f);
        toggleGroupControl.ButtonMargin = 4f;
        toggleGroupControl.OnButtonClick = OnShareButtonClick;

        ShareToggleGroupControl.ShareType[] buttons = new ShareToggleGroupControl.ShareType[]
        {
            ShareToggleGroupControl.ShareType.Twitter,
            ShareToggleGroupControl.ShareType.Facebook,
        };
        
        // Only Twitter and Facebook buttons are created here, each sized 83 by 22.
        toggleGroupControl.InitButtons(buttons, new Vector2(83f, 22f));
    }

    void OnShareButtonClick(ShareToggleGroupControl.ShareType clickedType)
    {
        // One branch per share type. Only Twitter and Facebook are offered by
        // InitShareToggleButton, so the other branches run only if the group reports those types.
        if (clickedType == ShareToggleGroupControl.ShareType.Twitter)
        {
            tkd2Event_Twitter();
        }
        else if (clickedType == ShareToggleGroupControl.ShareType.Facebook)
        {
            tk2dEvent_FBFeed();

        }
        else if (clickedType == ShareToggleGroupControl.ShareType.Line)
        {
            ShareToLine();

        }
        else if (clickedType == ShareToggleGroupControl.ShareType.QQ)
        {
            ShareToQQ();

        }
        else if (clickedType == ShareToggleGroupControl.ShareType.Wechat)
        {
            ShareToWeChat();

        }
        else if (clickedType == ShareToggleGroupControl.ShareType.WechatMoment)
        {
            ShareToWeChatMoment();
        }
    }

    void ShareToLine()
    {
        // The share text is URL-escaped before it is appended as the message parameter of the Line
        // URL.
        string str = WWW.EscapeURL(GetShareText());
        Application.OpenURL("http://line.me/R/msg/text/?" + str);
    }

    private void ShareToQQ()
    {
        NativeShareMethods.Shared.ShareToQQ(
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"),
            GetShareText(),
            GetShareImgURL());
    }

    private void ShareToWeChat()
    {
        NativeShareMethods.Shared.ShareToWeChat(
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"),
            GetShareText(),
            GetShareImgURL(), 
            null, 
            false);
    }

    private void ShareToWeChatMoment()
    {
        // The same call as ShareToWeChat except that the last argument is true.
        NativeShareMethods.Shared.ShareToWeChat(
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"),
            GetShareText(),
            GetShareImgURL(),
            null,
            true);
    }

    string GetShareText()
    {
        // Format arguments: {0} is the grade one below the current one, {1} is the original
        // character's localised name, {2} is the current grade and {3} is the new character's
        // localised name.
        string str = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_UPGRADE_DESC2"),
            (_definition.character.grade - 1).ToString(),
            TextLocaleDefinition.GetCurrentLocaleText(_orgCharDefinition.name),
            _definition.character.grade.ToString(),
            TextLocaleDefinition.GetCurrentLocaleText(_definition.character.name)
            );

        return str;
    }

    string GetShareImgURL()
    {
        // The character key is lower-cased and every "cha" is replaced with "like". For example,
        // "CHA_A01" becomes "like_a01", and "like_a01.png" is appended to Config.LikeimgLink.
        string tmpFileName = _definition.characterKey.ToLower();
        tmpFileName = tmpFileName.Replace("cha", "like");

        string url = Config.LikeimgLink + tmpFileName + ".png";

        return url;
    }
    #endregion
}
