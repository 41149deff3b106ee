/*
 * Shows the popup that announces a reward (hero, weapon or bread) after a dungeon run or quest.
 * SetPopup fills the title, name, level, class label and stars for that reward type, and
 * SetQuestReward replaces the text afterwards. For heroes, SetPopup also shows a share button
 * whose Twitter, Facebook and other actions build their text and image link from the shown hero.
 * On confirm, OnFinish fires first, then Exit queues follow-up skill popups by the hero's grade
 * and removes this popup.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class DungeonResultConfirmUI : Popup
{
    [SerializeField] tk2dTextMesh	_title;
	[SerializeField] tk2dTextMesh	_name;
	[SerializeField] tk2dTextMesh	_desc;
    [SerializeField] UnitLevelSetting _unitLevel;
    [SerializeField] tk2dSprite     _unitClassLabel;
    [SerializeField] StarSetting    _star;
    [SerializeField] Transform      _unitParent;

    [SerializeField] VillageUnit _unit;

    /// <summary>
    /// Set by SetPopup and read by Exit to decide whether skill popups follow.
    /// </summary>
    DungeonResultData.EREWARD_TYPE _type;

    /// <summary>
    /// Filled by Exit and walked in order by ViewSkillReward.
    /// </summary>
    List<UnitUpgradeRewardSkillUI> skillRewardList = new List<UnitUpgradeRewardSkillUI>();

    /// <summary>
    /// Assigned only in the Hero case of SetPopup, and read by Exit only when _type is Hero.
    /// </summary>
    private BattleUnitDefinition UnitDefinition
    {
        get;
        set;
    }

    [SerializeField] tk2dUIToggleButton _shareToggleBtn;

    public event VoidDelegate OnFinish;

    /// <summary>
    /// In the lobby scene the share button is moved down by the screen's Y margin times the screen
    /// ratio. It then starts hidden, and only the Hero case of SetPopup shows it again.
    /// </summary>
    public override void Init ()
    {
        var globalSceneMgr = GlobalSceneManager.Shared;

        if (globalSceneMgr.CurrentSceneType == SceneType.LOBBY) {
            var signSideUIMargin = UIScreenHelper.Shared.ScreenSizeMarginY * UIScreenHelper.Shared.ScreenSizeRatio;
            _shareToggleBtn.transform.AddLocalY (-signSideUIMargin);	
        }

        _shareToggleBtn.gameObject.SetActive (false);

    }

	/// <summary>
	/// Follow-up popups are created hidden and queued by grade. Grade 3 queues only the normal
	/// skill popup. Grade 4 or higher queues the normal one, then the advance one. Grade 2 or lower
	/// queues none.
	/// </summary>
	public override void Exit()
	{
        if (_type == DungeonResultData.EREWARD_TYPE.Hero) {
            
            if (UnitDefinition.character.grade > 2) {
                UnitUpgradeRewardSkillUI normalSkillReward = PopupUIManager.Shared.CreatePopup(PopupType.UnitUpgradeRewardSkillUI, true).GetComponent<UnitUpgradeRewardSkillUI>();
                normalSkillReward.SetPopup_Normal(UnitDefinition);
                normalSkillReward.gameObject.SetActive(false);
                skillRewardList.Add(normalSkillReward);
            }
            if (UnitDefinition.character.grade > 3) {
                UnitUpgradeRewardSkillUI advanceSkillReward = PopupUIManager.Shared.CreatePopup(PopupType.UnitUpgradeRewardSkillUI_AdvanceSkill, true).GetComponent<UnitUpgradeRewardSkillUI>();
                advanceSkillReward.SetPopup_AdvanceSkill(UnitDefinition);
                advanceSkillReward.gameObject.SetActive(false);
                skillRewardList.Add(advanceSkillReward);
            }
        }

        // Starts the chain with no final callback, and the next line removes this popup right away
        // without waiting for the chain to end.
        ViewSkillReward (0, null);
        PopupUIManager.Shared.ListPop (this, true);
	}

    /// <summary>
    /// Shows the popup at index and hooks its OnClose so that an OK or CANCEL result shows index +
    /// 1. When index passes the end, on_close (if given) gets OK. Any other close result stops the
    /// chain. With two queued popups the order is 0, then 1, then the end check at 2.
    /// </summary>
    private void ViewSkillReward(int index , PopupResultDelegate on_close)
    {
        if(index >= skillRewardList.Count)
        {
            if (on_close != null)
                on_close(this, PopupResult.OK);
            return;
        }
        skillRewardList[index].gameObject.SetActive(true);
        skillRewardList[index].OnClose += (Popup p, PopupResult result) =>  {
            switch (result)
            {
                case PopupResult.OK :
                    ViewSkillReward(index + 1, on_close);
                    break;
                case PopupResult.CANCEL :
                    ViewSkillReward(index + 1, on_close);
                    break;
            }
        };
    }

    /// <summary>
    /// _type is stored first because Exit reads it later. Only the Hero case shows the share
    /// button, so the share methods that read _unit only run for heroes.
    /// </summary>
    public void SetPopup(string rewardKey, DungeonResultData.EREWARD_TYPE type)
    {
        _type = type;
        switch(type)
        {
        case DungeonResultData.EREWARD_TYPE.Hero :
                {
                    _shareToggleBtn.gameObject.SetActive(true);
                    InitShareToggleButton ();

                    var reward_character = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(rewardKey);

                    UnitDefinition = reward_character;
                    SetHero(reward_character);
                }
            break;
        case DungeonResultData.EREWARD_TYPE.Weapon:
                {
                    var reward_weapon = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(rewardKey);
                    SetWeapon(reward_weapon);
                }
            break;
        // An owned bread with a matching keyname is preferred, and the first match wins. If none
        // matches, the base definition is loaded from the database.
        case DungeonResultData.EREWARD_TYPE.Bread:
            {
                OwnedBreadDefinition ownBread = null;

                // have at already
                foreach (OwnedBreadDefinition bread in PlayerInfo.Shared.ownBreads)
                {
                    if (bread.keyname == rewardKey)
                    {
                        ownBread = bread;
                        break;
                    }
                }
                if (ownBread != null)
                {
                    SetBread(ownBread);
                }
                else
                {
                    // do not have at already
                    var breadDef = LocalDatabase.Shared.GetDefinition<BreadDefinition>(rewardKey);
                    SetBread(breadDef);
                }
            }
            break;
        }
    }

	/// <summary>
	/// This must run after SetPopup, because the Set* methods it reaches write the title and
	/// description that these two lines then overwrite with quest text.
	/// </summary>
	public void SetQuestReward(string rewardKey, DungeonResultData.EREWARD_TYPE type)
	{
        SetPopup(rewardKey, type);
        _title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_TITLE");
        _desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_DESC");
    }

    /// <summary>
    /// An existing _unit is reused by swapping its character definition. Otherwise a new one is
    /// created under _unitParent at its origin. The character is also added to the collection.
    /// </summary>
    void SetHero(BattleUnitDefinition definition)
	{
        _title.text	= TextLocaleDefinition.GetCurrentLocaleText("TEXT_HERO_GET_TITLE");
		_desc.text	= TextLocaleDefinition.GetCurrentLocaleText("TEXT_HERO_GET_DESC");

        if (_unit == null)
            _unit = VillageUnit.New(definition.character, null, _unitParent, Vector3.zero, null);
        else
            _unit.CharDefinition = definition.character;

        _name.text = TextLocaleDefinition.GetCurrentLocaleText(definition.character.name);
        _unitLevel.SetLevel(definition.PlayerUnitExData.level, definition.character.GetMaxLevel());

        DashExtension.ChangeClassLabelByClass(_unitClassLabel, definition.character.battleClass.unitClassType);
        _star.SetStar(definition.character.grade, StarSetting.Anchor.Center);

        CollectionData.AddToCollection(definition.character);
    }
    /// <summary>
    /// Instantiates the reward box under _unitParent, 30 units above its origin, at 1.5x scale,
    /// then applies the weapon's sprite. Level and class label are hidden because they do not apply
    /// to weapons.
    /// </summary>
    void SetWeapon(OwnedWeaponDefinition definition)
    {
        _title.text	= TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_GET_TITLE");

		_desc.text	= TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_GET_DESC");


        GameObject weaponObj = (GameObject)Instantiate(Resources.Load("UI/BattleResultUI/WeaponBoxReward"));
        weaponObj.transform.parent = _unitParent;
        weaponObj.transform.localPosition = Vector3.zero;
        weaponObj.transform.AddLocalY(30f);

        tk2dSprite weaponSprite = weaponObj.GetComponent<tk2dSprite>();
        weaponSprite.scale = new Vector3(1.5f, 1.5f, 1.5f);
        EtcUtils.SetWeapon(weaponSprite, definition.weaponDefinition, weaponSprite.transform.localPosition);

        _name.text = TextLocaleDefinition.GetCurrentLocaleText(definition.weaponDefinition.name);

        _unitLevel.gameObject.SetActive (false);
        _unitClassLabel.gameObject.SetActive(false);
        _star.SetStar(definition.weaponDefinition.grade, StarSetting.Anchor.Center);
    }
    /// <summary>
    /// Uses the same reward box, shifted 30 up and 1.5 left and scaled 5x in X and Y. Its sprite is
    /// rebuilt from the bread texture found at Texture/Bread/&lt;textureName&gt;. ForceBuild makes
    /// the new sprite take effect.
    /// </summary>
    void SetBread(OwnedBreadDefinition definition)
    {
        _title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_GET_TITLE");

        _desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_GET_DESC");


        GameObject weaponObj = (GameObject)Instantiate(Resources.Load("UI/BattleResultUI/WeaponBoxReward"));
        weaponObj.transform.parent = _unitParent;
        weaponObj.transform.localPosition = Vector3.zero;
        weaponObj.transform.AddLocalY(30f);
        weaponObj.transform.AddLocalX(-1.5f);

        weaponObj.GetComponent<tk2dSprite>().scale = new Vector3(5f, 5f, 1f);
        tk2dSpriteFromTexture weaponSprite = weaponObj.AddComponent<tk2dSpriteFromTexture>();
        weaponSprite.Create(tk2dSpriteCollectionSize.PixelsPerMeter(1), Resources.Load(string.Format("Texture/Bread/{0}", definition.breadDefinition.textureName)) as Texture, tk2dBaseSprite.Anchor.MiddleCenter);
        weaponSprite.ForceBuild();

        _name.text = TextLocaleDefinition.GetCurrentLocaleText(definition.breadDefinition.name);

        _unitLevel.gameObject.SetActive(false);
        _unitClassLabel.gameObject.SetActive(false);
        _star.SetStar(definition.breadDefinition.grade, StarSetting.Anchor.Center);
    }
    /// <summary>
    /// Does the same as the owned-bread overload, but reads textureName, name and grade straight
    /// from the base definition.
    /// </summary>
    void SetBread(BreadDefinition definition)
    {
        _title.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_GET_TITLE");

        _desc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_GET_DESC");


        GameObject weaponObj = (GameObject)Instantiate(Resources.Load("UI/BattleResultUI/WeaponBoxReward"));
        weaponObj.transform.parent = _unitParent;
        weaponObj.transform.localPosition = Vector3.zero;
        weaponObj.transform.AddLocalY(30f);
        weaponObj.transform.AddLocalX(-1.5f);

        weaponObj.GetComponent<tk2dSprite>().scale = new Vector3(5f, 5f, 1f);
        tk2dSpriteFromTexture weaponSprite = weaponObj.AddComponent<tk2dSpriteFromTexture>();
        weaponSprite.Create(tk2dSpriteCollectionSize.PixelsPerMeter(1), Resources.Load(string.Format("Texture/Bread/{0}", definition.textureName)) as Texture, tk2dBaseSprite.Anchor.MiddleCenter);
        weaponSprite.ForceBuild();

        _name.text = TextLocaleDefinition.GetCurrentLocaleText(definition.name);

        _unitLevel.gameObject.SetActive(false);
        _unitClassLabel.gameObject.SetActive(false);
        _star.SetStar(definition.grade, StarSetting.Anchor.Center);
    }


    /// <summary>
    /// OnFinish listeners run before Exit starts the skill popups and removes this popup.
    /// </summary>
    void tk2dEvent_Confirm()
	{
        if (OnFinish != null)
        {
            OnFinish();
        }

        Exit();
    }

    /// <summary>
    /// Waiting for the end of the frame lets the whole screen render before ReadPixels copies it
    /// into an RGB24 texture without mipmaps. Apply commits the pixels before the texture goes to
    /// Post, and the texture is destroyed after Post returns.
    /// </summary>
    IEnumerator PostTWScreenshot()
    {
        yield return new WaitForEndOfFrame();

        int width = Screen.width;
        int height = Screen.height;
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        // Read screen contents into the texture
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        TwitterManager.Shared.Post(GetShareText(), tex);

        Destroy(tex);
    }

    void tkd2Event_Twitter()
    {
        StartCoroutine(PostTWScreenshot());
    }

    /// <summary>
    /// Posts only when logged in. Otherwise it opens an OK/cancel popup whose confirm action is
    /// Lgin, which starts the login.
    /// </summary>
    void tk2dEvent_FBFeed()
    {
        if(WELROFEN.LCFacebook.isLogin)
        {
            WELROFEN.LCFacebook.Post(null, null, null, TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ_SUB"), GetShareText(), GetShareImgURL(), null);
        }
        else
        {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOGIN_FACEBOOK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LOGIN_NOLINK_DESC"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.OK_CANCEL, Lgin, null);
        }
    }

    void Lgin()
    {
        WELROFEN.LCFacebook.Login();
    }

    /// <summary>
    /// When IsChinaOpenMarket returns true, the button is hidden and no group is built. Otherwise
    /// the group sits above the button's on-state sprite at 1.5 times that sprite's height (a
    /// 40-high sprite gives y = 60), at z = -1, with only Twitter and Facebook buttons.
    /// </summary>
    void InitShareToggleButton()
    {
        if (PELNOLIOCustom.IsChinaOpenMarket())
        {
            _shareToggleBtn.gameObject.SetActive(false);
            return;
        }

        // Share Toggle Group
        GameObject shareToggleObj = (GameObject)Instantiate(Resources.Load("UI/ShareToggleGroup_BtnA"));
        shareToggleObj.transform.parent = _shareToggleBtn.onStateGO.transform;
        shareToggleObj.transform.localPosition = new Vector3(0, _shareToggleBtn.onStateGO.GetComponent<tk2dSlicedSprite>().dimensions.y * 0.5f * 3, -1f);

        var shareGroup = shareToggleObj.GetComponent<ShareToggleGroupControl>();
        shareGroup.BodyBorderSize = new Vector2(3, 5);
        shareGroup.ButtonMargin = 4;
        shareGroup.OnButtonClick = OnShareButtonClick;

        ShareToggleGroupControl.ShareType[] buttonTypes = {
            ShareToggleGroupControl.ShareType.Twitter,
            ShareToggleGroupControl.ShareType.Facebook
        };
        shareGroup.InitButtons(buttonTypes, new Vector2(83, 22));
    }

    /// <summary>
    /// Sends the clicked share type to its handler. Types that match no branch are ignored.
    /// </summary>
    void OnShareButtonClick(ShareToggleGroupControl.ShareType clickedType)
    {
        if (clickedType == ShareToggleGroupControl.ShareType.Twitter) {
            tkd2Event_Twitter ();
        } else if (clickedType == ShareToggleGroupControl.ShareType.Facebook) {
            tk2dEvent_FBFeed ();
        } else if (clickedType == ShareToggleGroupControl.ShareType.Line) {
            ShareToLine ();
        } else if (clickedType == ShareToggleGroupControl.ShareType.QQ) {
            ShareToQQ ();
        } else if (clickedType == ShareToggleGroupControl.ShareType.Wechat) {
            ShareToWeChat ();
        } else if (clickedType == ShareToggleGroupControl.ShareType.WechatMoment) {
            ShareToWeChatMoment ();
        }
    }

    /// <summary>
    /// The share text is URL-escaped so it can be appended as a query string.
    /// </summary>
    void ShareToLine ()
    {
        var escapedShareText = WWW.EscapeURL (GetShareText ());
        Application.OpenURL ("http://line.me/R/msg/text/?" + escapedShareText);
    }

    void ShareToQQ ()
    {
        NativeShareMethods.Shared.ShareToQQ (TextLocaleDefinition.GetCurrentLocaleText ("TEXT_FACEBOOK_LIKE_CQ"), GetShareText (), GetShareImgURL (), null);
    }

    void ShareToWeChat ()
    {
        NativeShareMethods.Shared.ShareToWeChat (TextLocaleDefinition.GetCurrentLocaleText ("TEXT_FACEBOOK_LIKE_CQ"), GetShareText (), GetShareImgURL (), null, false);
    }

    void ShareToWeChatMoment ()
    {
        NativeShareMethods.Shared.ShareToWeChat (TextLocaleDefinition.GetCurrentLocaleText ("TEXT_FACEBOOK_LIKE_CQ"), GetShareText (), GetShareImgURL (), null, true);
    }

    /// <summary>
    /// Fills the localized template with the grade of _unit's character and its localized name, so
    /// _unit must already be set, as SetHero does.
    /// </summary>
    private string GetShareText()
    {
        var shareStr = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_UPGRADE_DESC"),
        _unit.CharDefinition.grade.ToString(), TextLocaleDefinition.GetCurrentLocaleText(_unit.CharDefinition.name));

        return shareStr;
    }

    /// <summary>
    /// Lowercases the keyname and replaces every "cha" with "like", then appends ".png" to the
    /// configured base link. For example, "CHA_KNIGHT" becomes "like_knight.png". Every occurrence
    /// is replaced, so "cha_chaos" becomes "like_likeos".
    /// </summary>
    private string GetShareImgURL()
    {
        string keyName = _unit.CharDefinition.keyname.ToLower();
        keyName = keyName.Replace("cha", "like");
        string likeUrl = Config.LikeimgLink + keyName + ".png";
        return likeUrl;
    }
}
