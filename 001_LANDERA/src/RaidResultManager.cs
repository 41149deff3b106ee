/*
 * Shows the two-player raid result screen. It stays hidden until the battle controller enters its
 * RESULT state, then attaches itself to the main camera and fills in both players' parties, sister
 * units, and damage and heal totals. A coroutine then types out the stage name and the result
 * title and opens up to two reward chests per player. The Confirm button stays locked until that
 * coroutine finishes; pressing it leaves the multiplayer room and goes to a cutscene or the lobby.
 * The detail toggle, the friend request and the sharing handlers all live on this same screen, and
 * the share text reads the names and totals that UpdateInfo has already written into the labels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LANDERA;
using Debug = UnityEngine.Debug;
using Resources = LANDERA.Resources;
using Multi = LANDERA.Multi;
using JsonFx.Json;
using UnityEngine;

public class RaidResultManager : Popup
{
    [SerializeField] private GameObject _mySiststerParent;
    [SerializeField] private SysFontText _myName;
    [SerializeField] private GameObject _friendSiststerParent;
    [SerializeField] private SysFontText _friendName;
    [SerializeField] private tk2dTextMesh _txtStageName;
    [SerializeField] private GameObject _bglineLeft;
    [SerializeField] private GameObject _bglineRight;
    [SerializeField] private tk2dTextMesh _txtStageClear;
    [SerializeField] private TextFontChanger _fontStageClear;
    [SerializeField] private GameObject _btnConfirm;
    [SerializeField] private GameObject _lockConfirm;
    [SerializeField] private GameObject _btnDetail;
    [SerializeField] private GameObject _lockDetail;
    [SerializeField] private tk2dTextMesh _txtDetail;
    [SerializeField] private GameObject _goDetail;
    /// <summary>
    /// UpdateInfo indexes this by party position, so it needs at least as many entries as the
    /// player's party has units.
    /// </summary>
    [SerializeField] private GameObject[] _myUnitsParent = new GameObject[3];
    [SerializeField] private tk2dTextMesh _myDamageValue;
    [SerializeField] private tk2dTextMesh _myHealValue;
    [SerializeField] private GameObject _myCrown;
    [SerializeField] private tk2dSlicedSprite _mySprMVP;
    [SerializeField] private tk2dSpriteFromTexture _myItem;
    /// <summary>
    /// Second reward slot, filled only when the player's reward list has exactly two entries.
    /// </summary>
    [SerializeField] private tk2dSpriteFromTexture _myMVPItem;
    /// <summary>
    /// Indexed by party position in the same way as _myUnitsParent.
    /// </summary>
    [SerializeField] private StarSetting[] _myStarts = new StarSetting[3];
    /// <summary>
    /// Shown only when the opened chest holds a weapon, with myStarGrade showing that weapon's
    /// grade.
    /// </summary>
    [SerializeField] private GameObject myStar;
    [SerializeField] private GameObject myStar_MVP;
    [SerializeField] private tk2dTextMesh myStarGrade;
    [SerializeField] private tk2dTextMesh myStarGrade_MVP;
    [SerializeField] private GameObject _myMVPFont;

    /// <summary>
    /// Indexed by the friend's party position, so it needs as many entries as the friend's party
    /// has units.
    /// </summary>
    [SerializeField] private GameObject[] _friendUnitsParent = new GameObject[3];
    [SerializeField] private tk2dTextMesh _friendDamageValue;
    [SerializeField] private tk2dTextMesh _friendHealValue;
    [SerializeField] private GameObject _friendCrown;
    [SerializeField] private tk2dSlicedSprite _friendSprMVP;
    [SerializeField] private tk2dSpriteFromTexture _friendItem;
    [SerializeField] private tk2dSpriteFromTexture _friendMVPItem;
    [SerializeField] private StarSetting[] _friendStarts = new StarSetting[3];
    [SerializeField] private GameObject friendStar;
    [SerializeField] private GameObject friendStar_MVP;
    [SerializeField] private tk2dTextMesh friendStarGrade;
    [SerializeField] private tk2dTextMesh friendStarGrade_MVP;
    [SerializeField] private GameObject _friendMVPFont;

    [SerializeField] private GameObject _btnRequestFriend;
    /// <summary>
    /// Template that is cloned onto a reward slot for each ring reward.
    /// </summary>
    [SerializeField] private GameObject _goRingReward;

    // 상세정보 버튼 활성화여부
    private bool isDetailActivated;

    //트위터, 페이스북 공유하기 버튼
    [SerializeField]
    private tk2dUIToggleButton _shareToggleBtn;

    // 결과창 타이틀
    private string stageclear = "STAGE CLEAR";
    private string gameover = "GAME OVER";

    /// <summary>
    /// Both Popup hooks are empty; setup happens in Start and Set instead.
    /// </summary>
    public override void Init()
    {
    }

    public override void Exit()
    {
    }

    /// <summary>
    /// Decides whether the friend-request button shows, subscribes to battle state changes, then
    /// hides the object; Unity runs Start only on an active object, and the RESULT handler is what
    /// shows the screen again.
    /// </summary>
    private void Start()
    {
        InitShareToggleButton();

        // The friend button is hidden for bot partners, when the player's non-NPC friend count has
        // reached the limit, or when the partner's nickname is already in the friend list.
        if (RaidUI.IsBotPlay || PlayerInfo.Shared.NotNPCFriendCount >= GlobalSettingData.Shared.FriendLimit ||
            PlayerInfo.Shared.isExistFriendList(RaidData.Get().nickname))
        {
            _btnRequestFriend.SetActive(false);
        }
        else
        {
            _btnRequestFriend.SetActive(true);
        }

        BattleController.Shared.OnChangedState
            += delegate(BattleController con, BattleController.State newstate, BattleController.State oldstate)
            {
                // Only a switch to RESULT is handled; any other new state has no effect here.
                switch (newstate)
                {
                    case BattleController.State.RESULT:
                        this.gameObject.SetActive(true);
                        // Parenting to the main camera and resetting the transform puts the popup
                        // at the camera's origin; the Z offset of near clip plus 5000 then moves
                        // it forward along the camera's local Z.
                        this.transform.parent = Camera.main.transform;
                        this.transform.Reset();
                        this.transform.AddLocalZ(Camera.main.nearClipPlane + 5000.0f);
                        // Time scale is forced back to 1 so the scaled WaitForSeconds delays in
                        // Co_RaidResult run at normal speed even if the battle had slowed time
                        // down.
                        Time.timeScale = 1.0f;
                        Set();
                        break;
                }
            };

        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resets the screen to its locked starting state and picks the title font and the visible
    /// reward slots from isFailed and the friend's reward count. It then fills in the party info
    /// and starts the reveal coroutine by name; Confirm unlocks only at the end of that coroutine.
    /// </summary>
    void Set()
    {
        _goDetail.SetActive(false);
        _txtDetail.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_DETAIL_TITLE");
        _btnConfirm.SetActive(false);
        _lockConfirm.SetActive(true);
        _txtStageClear.text = string.Empty;
        _txtStageName.text = string.Empty;

        if (BattleResultReadyScene.isFailed)
        {
            // On failure the player's normal slot still shows but both MVP slots are hidden; the
            // friend's normal slot shows only if the friend has a reward. Crowns are hidden in
            // both branches.
            _fontStageClear.Change(1);
            _myItem.renderer.enabled = true;
            if (RaidResult.friendReward.Count == 0)
            {
                _friendItem.renderer.enabled = false;
            }else
            {
                _friendItem.renderer.enabled = true;
            }
           
            _myCrown.renderer.enabled = false;
            _friendCrown.renderer.enabled = false;
            _myMVPItem.gameObject.SetActive(false);
            _friendMVPItem.gameObject.SetActive(false);
        }
        else
        {
            _fontStageClear.Change(0);
            // On success both MVP slots are activated; if the friend has no reward, both friend
            // slot renderers are turned off while their objects stay active.
            if(RaidResult.friendReward.Count==0)
            {
                _friendItem.renderer.enabled = false;
                _friendMVPItem.renderer.enabled = false;
            }

            _myCrown.renderer.enabled = false;
            _friendCrown.renderer.enabled = false;
            _myMVPItem.gameObject.SetActive(true);
            _friendMVPItem.gameObject.SetActive(true);
        }

        if (BattleResultReadyScene.isFailed)
        {
            // Sharing is hidden after a failure; on a clear it stays as InitShareToggleButton left
            // it.
            _shareToggleBtn.gameObject.SetActive(false);
        }

        UpdateInfo();
        StartCoroutine("Co_RaidResult");
    }

    /// <summary>
    /// Builds both sides of the panel: party units with star grades, the chosen sister model, the
    /// nickname, and the damage and heal totals from MultiManager.Datas. The totals use N0
    /// formatting, so 1234567 shows as 1,234,567 under an English culture.
    /// </summary>
    private void UpdateInfo()
    {
        List<BattleUnitDefinition> party = PlayerInfo.Shared.party;
        // List.Reverse works in place on the list taken from PlayerInfo.Shared.party, so slot 0
        // gets the last party member.
        party.Reverse();

        for (int i = 0; i < party.Count; ++i)
        {
            var unit = VillageUnit.New(party[i], _myUnitsParent[i].transform, Vector3.zero);
            _myStarts[i].SetStar(party[i].character.grade, StarSetting.Anchor.Center);
            unit.Fbx.Play("idle", use_fade: true);
        }

        // 자매 스킬 보여주기
        var sisterSkillDefinition =
            LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(PlayerInfo.Shared.SelectedSister);

        // The sister uses the shared sister body with the NPC texture named by the skill
        // definition; its parts come from the NpcDefinition that has the same Id as the skill.
        var sisterUnit = VillageUnit.New("PC/PC@SISTER", "NPC/" + sisterSkillDefinition.FbxTexture, null, null,
            _mySiststerParent.transform, Vector3.zero);
        var npcDef = LocalDatabase.Shared.GetDefinition<NpcDefinition>(sisterSkillDefinition.Id);
        sisterUnit.Parts = npcDef.parts;
        sisterUnit.Fbx.Play("fly_idle", use_fade: false);

        _myName.Text = PlayerInfo.Shared.NickName;
        _myDamageValue.text = string.Format("{0:N0}", Multi.MultiManager.Datas.myDealAmount);
        _myHealValue.text = string.Format("{0:N0}", Multi.MultiManager.Datas.myHealAmount);


        // --------------------------------------------
        List<BattleUnitDefinition> friendParty = RaidData.Get().party;
        // The friend's party list from RaidData is reversed in place the same way, so both sides
        // use the same slot order.
        friendParty.Reverse();

        for (int i = 0; i < friendParty.Count; ++i)
        {
            var friendUnit = VillageUnit.New(friendParty[i], _friendUnitsParent[i].transform, Vector3.zero);
            _friendStarts[i].SetStar(friendParty[i].character.grade, StarSetting.Anchor.Center);
            friendUnit.Fbx.Play("idle", use_fade: true);
        }

        // 자매 스킬 보여주기
        var friendsisterSkillDefinition =
            LocalDatabase.Shared.GetDefinition<SisterSkillDefinition>(RaidData.Get().sister);

        var friendsisterUnit = VillageUnit.New("PC/PC@SISTER", "NPC/" + friendsisterSkillDefinition.FbxTexture, null,
            null,
            _friendSiststerParent.transform, Vector3.zero);
        var friendsisterNpcDef = LocalDatabase.Shared.GetDefinition<NpcDefinition>(friendsisterSkillDefinition.Id);
        friendsisterUnit.Parts = friendsisterNpcDef.parts;
        friendsisterUnit.Fbx.Play("fly_idle", use_fade: false);

        _friendName.Text = RaidData.Get().nickname;

        // The friend's totals come from anotherDealAmount and anotherHealAmount.
        _friendDamageValue.text = string.Format("{0:N0}", Multi.MultiManager.Datas.anotherDealAmount);
        _friendHealValue.text = string.Format("{0:N0}", Multi.MultiManager.Datas.anotherHealAmount);
    }

    /// <summary>
    /// Reveals the result step by step: the stage name one character every 0.05 s, then the title,
    /// then the chests with 0.5 s gaps, and finally it unlocks Confirm. On a clear it also advances
    /// the local dungeon progress for the selected stage.
    /// </summary>
    IEnumerator Co_RaidResult()
    {
        string tmp = TextLocaleDefinition.GetCurrentLocaleText(RaidData.Get().stage.Name);

        if (!string.IsNullOrEmpty(tmp))
        {
            foreach (char c in tmp)
            {
                _txtStageName.text += c;
                // The side lines are re-centred after each character so they stay 25 units outside
                // the growing text; for a name 200 units wide they sit at -125 and +125.
                _bglineLeft.SetLocalX((_txtStageName.renderer.bounds.size.x/-2f) -25f);
                _bglineRight.SetLocalX(_txtStageName.renderer.bounds.size.x/2f +25f);
                yield return new WaitForSeconds(0.05f);
            }
        }

        if (BattleResultReadyScene.isFailed)
        {
            tmp = gameover;
        }
        else
        {
            tmp = stageclear;

            // The progress update uses DungeonSelectUI.stageID, not the raid stage shown above,
            // and is skipped when no definition is found.
            var def = LocalDatabase.Shared.GetDefinition<StageDefinition>(DungeonSelectUI.stageID);

            if (def != null)
            {
                // Priority becomes one past the cleared stage unless it is already beyond it:
                // clearing priority 3 with a stored Priority of 3 gives 4, while a stored 5 stays
                // 5.
                if (PlayerDungeonData.GetValue(def.ChapterID).Priority <= def.Priority)
                {
                    PlayerDungeonData.GetValue(def.ChapterID).Priority = def.Priority + 1;
                }

                // MaxPriority goes up by one only when it equals the cleared stage's priority, so
                // it becomes 4 after clearing priority 3.
                if (PlayerDungeonData.GetValue(def.ChapterID).MaxPriority == def.Priority)
                {
                    PlayerDungeonData.GetValue(def.ChapterID).MaxPriority++;
                }
            }
        }

        _txtStageClear.text = string.Empty;

        foreach (char c in tmp)
        {
            _txtStageClear.text += c;
            yield return new WaitForSeconds(0.05f);
        }

        //체스트 오픈

        if (RaidResult.Get().myReward.Count>0)
        {
            yield return new WaitForSeconds(0.5f);
            // Index 0 is the normal chest; it opens into the regular item slot after a 0.5 s
            // pause.
            RaidResult.RaidReward weaponResult = RaidResult.Get().myReward[0];
            OpenChest(weaponResult, _myItem, myStar, myStarGrade);
        }

        // The friend's rewards come from the static RaidResult.friendReward rather than through
        // RaidResult.Get().
        if (RaidResult.friendReward.Count>0)
        {
            yield return new WaitForSeconds(0.5f);
            RaidResult.RaidReward weaponResult = RaidResult.friendReward[0];
            OpenChest(weaponResult, _friendItem, friendStar, friendStarGrade);
        }


        // This 0.5 s pause runs even when neither player has an MVP chest.
        yield return new WaitForSeconds(0.5f);
        // A second reward entry is the MVP chest and goes to the MVP slot; any count other than
        // exactly 2 opens no MVP chest.
        if (RaidResult.Get().myReward.Count == 2)
        {
            RaidResult.RaidReward weaponResult = RaidResult.Get().myReward[1];
            OpenChest(weaponResult, _myMVPItem, myStar_MVP, myStarGrade_MVP);
        }


        if (RaidResult.friendReward.Count == 2)
        {
            RaidResult.RaidReward weaponResult = RaidResult.friendReward[1];
            OpenChest(weaponResult, _friendMVPItem, friendStar_MVP, friendStarGrade_MVP);
        }


        // Confirm unlocks only here, so the player cannot leave until every reveal step has run.
        _btnConfirm.SetActive(true);
        _lockConfirm.SetActive(false);
    }

    /// <summary>
    /// Plays the reward effect on the slot and then changes its contents by the chest flags. The
    /// flag checks are independent, so a single chest can apply gold, a weapon and a ring in turn.
    /// The star and grade pair is hidden first and shown again only for a weapon.
    /// </summary>
    void OpenChest(RaidResult.RaidReward chest,tk2dSpriteFromTexture spr, GameObject star, tk2dTextMesh grade)
    {
        var stageResultVfxDef = LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_RESULT_REWARD_EFFECT");
        VFXObject.NewGlobalPositionVFX(stageResultVfxDef, 1.0f, Vector2.zero, spr.transform);
        star.SetActive(false);
        var slot = spr.gameObject;

        if (chest.HasGold)
        {
            // Gold swaps the slot's texture for Texture/gold at 1 pixel per metre, centred;
            // ForceBuild applies the change at once.
            spr.Create(tk2dSpriteCollectionSize.PixelsPerMeter(1.0f), (Texture)Resources.Load("Texture/gold"),
                tk2dBaseSprite.Anchor.MiddleCenter);
            spr.ForceBuild();
        }

        if (chest.HasWeapon)
        {
            var weapon = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(chest.weaponId);
            // The weapon path switches to the tk2dSprite on the same object: it halves that
            // sprite's scale, destroys the tk2dSpriteFromTexture component, and has
            // EtcUtils.SetWeapon show the weapon at the sprite's current position.
            var atlasSprite = spr.gameObject.GetComponent<tk2dSprite>();
            atlasSprite.scale = atlasSprite.scale * 0.5f;
            UnityEngine.Object.DestroyImmediate(spr);
            EtcUtils.SetWeapon(atlasSprite, weapon, atlasSprite.transform.localPosition);
            star.SetActive(true);
            grade.text = weapon.grade.ToString();
        }

        // If a chest has both a weapon and a ring, spr was already destroyed in the weapon branch,
        // so this ring branch reads the slot object instead.
        if (chest.HasRing)
        {
            var ring = LocalDatabase.Shared.GetDefinition<RingDefinition>(chest.ringId);
            // A ring clones _goRingReward under the slot at local (1.5, 1.5), shows the ring's
            // sprite on it, and hides the slot's own renderer so only the ring image remains.
            var itemSprite = GameObject.Instantiate(_goRingReward) as GameObject;
            itemSprite.SetActive(true);
            itemSprite.transform.parent = slot.transform;
            itemSprite.transform.Reset();
            itemSprite.transform.localPosition = new Vector3(1.5f, 1.5f, 0.0f);
            var itemAtlasSprite = itemSprite.GetComponent<tk2dSprite>();
            itemAtlasSprite.SetSprite(ring.textureName);

            slot.renderer.enabled = false;
        }
    }

    public void ButtonConfirm()
    {
        // Leaves the multiplayer room before any routing, so every exit path below starts outside
        // the room.
        Multi.MultiManager.LeaveRoom();

        if (BattleResultReadyScene.isFailed)
        {
            GoToLobby();
        }
        else
        {
            string nextStageId = StageDefinition.GetNextStageID(DataCaches.LastStageId);

            bool isLastStageInChapter = StageDefinition.isLastStage(DataCaches.LastStageId);

            // If the lobby-return cutscene for the next stage plays, its callback calls GoToLobby,
            // so the method returns here.
            if (
                CutsceneManager.Inst.TryPlay(nextStageId, ECUTSCENE_TIMING.RETURN_LOBBY_BEFORE,
                    delegate { GoToLobby(); }, false, true)
                )
            {
                return;
            }

            if (Config.IsDebug)
            {
                Debug.Log(string.Format("[{0}] Next:{1}, IsLast:{2}, IsCleartedAt:{3}", DataCaches.LastStageId,
                    nextStageId, isLastStageInChapter, PlayerInfo.Shared.IsClearedAt(DataCaches.LastStageId)));
            }

            // The ending cutscene is tried only when the last stage closes its chapter and is
            // marked cleared; if it does not play, CheckOntriggerCutscene runs, and every other
            // case goes straight to the lobby.
            if (isLastStageInChapter && PlayerInfo.Shared.IsClearedAt(DataCaches.LastStageId))
            {
                if (!CutsceneManager.Inst.TryPlay(DataCaches.LastStageId, ECUTSCENE_TIMING.ENDING_BEFORE,
                        delegate { GoToLobby(); }, false, false))
                {
                    CheckOntriggerCutscene();
                }
            }
            else
            {
                GoToLobby();
            }
        }
    }

    /// <summary>
    /// Sends a request to refresh the player's basic info, tagged RefreshInfo, and then sets the
    /// scene type to LOBBY.
    /// </summary>
    void GoToLobby()
    {
        NetCommunicator.NewRequest("get_simpleplayerinfo", NetHelper.PlayerIdParam, "RefreshInfo").Call();

        GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
    }

    /// <summary>
    /// Only forwards to GoToLobby.
    /// </summary>
    void CheckOntriggerCutscene()
    {
        GoToLobby();
    }

    /// <summary>
    /// Toggles the detail panel; while the panel is open the label shows the close text, and
    /// isDetailActivated flips after each press.
    /// </summary>
    public void ButtonDetail()
    {
        if (!isDetailActivated)
        {
            _goDetail.SetActive(true);
            _txtDetail.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_DUNGEON_BUTTON_DETAIL_OFF");
        }
        else
        {
            _goDetail.SetActive(false);
            _txtDetail.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_DETAIL_TITLE");
        }

        isDetailActivated = !isDetailActivated;
    }

    #region 스크린 캡쳐후 공유(트위터, 페이스북)

    //트위터 공유하기
    private IEnumerator PostTWScreenshot()
    {
        // Waiting for the end of the frame lets ReadPixels copy the fully rendered screen into an
        // RGB24 texture without mipmaps; the texture is posted with the share text and then
        // destroyed.
        yield return new WaitForEndOfFrame();

        int width = Screen.width, height = Screen.height;

        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        TwitterManager.Shared.Post(GetShareText(), tex);
        Destroy(tex);
    }

    //친구 요청 하기
    private void tk2dEvent_RequestFriend()
    {
        // Asks for confirmation first; the popup is closed on any result, and the request with the
        // partner's nickname is sent only on OK, with OnResponse handling the reply.
        SimpleMessageBoxPopup popup;

        popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
        popup.ForceToDynamic = true;

        popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_REQUEST_TITLE");
        popup.MessageStr =
            string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FRIENDS_REQUEST_DESC"),
                RaidData.Get().nickname);
        popup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"); ;
        popup.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG");
        popup.CurrentStyle = SimpleMessageBoxPopup.Style.OK_CANCEL;

        popup.OnClose += delegate(Popup p, PopupResult result)
        {
            p.Exit();

            switch (result)
            {
                case PopupResult.OK:

                    Hashtable param = NetHelper.PlayerIdParam;
                    // The partner's nickname is added to the player-ID parameters under
                    // requestedname.
                    param.Add("requestedname", RaidData.Get().nickname);

                    NetCommunicator.NewRequest("send_friendrequest", param, "friendRequest",
                        null, OnResponse).Call();
                    break;
            }
        };
    }

    /// <summary>
    /// On success the request button is hidden so the partner cannot be asked again from this
    /// screen; a failed response leaves the button visible.
    /// </summary>
    void OnResponse(NetCommunicator.Response res)
    {
        if (res.IsSucceed)
        {
            _btnRequestFriend.SetActive(false);
            // 친구요청 완료
        }
    }

    //트위터
    private void tkd2Event_Twitter()
    {
        StartCoroutine(PostTWScreenshot());
    }

    //페이스북
    private void tk2dEvent_FBFeed()
    {
        // Posts only when logged in to Facebook; otherwise an error popup offers to log in, with
        // Lgin passed as its handler.
        if (WELROFEN.LCFacebook.isLogin)
        {
            WELROFEN.LCFacebook.Post(null, null, null,
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ_SUB"),
                GetShareText(true), GetShareImgURL(), null);
        }
        else
        {
            // 페이스북이 연동되어 있지 않음. 로그인 유도.
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOGIN_FACEBOOK"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LOGIN_NOLINK_DESC"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
                TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                SimpleMessageBoxPopup.Style.OK_CANCEL, Lgin, null);
        }
    }

    private void Lgin()
    {
        WELROFEN.LCFacebook.Login();
    }

    #endregion

    #region 라인, QQ공유

    /// <summary>
    /// Hides sharing for the China open market. Elsewhere it builds the share button group from
    /// UI/ShareToggleGroup_BtnA under the toggle's on-state object and sends its clicks to
    /// OnShareButtonClick.
    /// </summary>
    void InitShareToggleButton()
    {
        if (PELNOLIOCustom.IsChinaOpenMarket())
        {
            _shareToggleBtn.gameObject.SetActive(false);
        }
        else
        {
            var go = GameObject.Instantiate(Resources.Load("UI/ShareToggleGroup_BtnA")) as GameObject;
            go.transform.parent = _shareToggleBtn.onStateGO.transform;
            // The group sits 1.5 times the on-state sprite's height above its pivot (dimensions.y
            // × 0.5 × 3), one unit forward in Z; a height of 40 gives y = 60.
            go.transform.localPosition = new Vector3(0, _shareToggleBtn.onStateGO.GetComponent<tk2dSlicedSprite>().dimensions.y * 0.5f * 3, -1);
            ShareToggleGroupControl control = go.GetComponent<ShareToggleGroupControl>();
            control.BodyBorderSize = new Vector2(2.5f, 4);
            control.ButtonMargin = 2;
            control.OnButtonClick = OnShareButtonClick;


            ShareToggleGroupControl.ShareType[] types =
            {
                ShareToggleGroupControl.ShareType.Twitter, ShareToggleGroupControl.ShareType.Facebook
            };
            // Only the Twitter and Facebook buttons are created here, each 55 × 20.
            control.InitButtons(types, (new Vector2(55, 20)));
        }
    }

    /// <summary>
    /// Sends a clicked share type to its handler; a type with no branch does nothing.
    /// </summary>
    void OnShareButtonClick(ShareToggleGroupControl.ShareType clickedType)
    {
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

    //라인 공유하기
    void ShareToLine()
    {
        // The share text is URL-escaped before it is added as the Line message query.
        string uriString = WWW.EscapeURL(GetShareText());
        Application.OpenURL("http://line.me/R/msg/text/?" + uriString);
    }

    //QQ 공유하기
    void ShareToQQ()
    {
        NativeShareMethods.Shared.ShareToQQ(
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"), GetShareText(), GetShareImgURL());
    }

    //Wechat 공유하기
    void ShareToWeChat()
    {
        // The last argument picks the WeChat target: false here, true in ShareToWeChatMoment.
        NativeShareMethods.Shared.ShareToWeChat(
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"), GetShareText(), GetShareImgURL(), null, false);
    }

    //Wechat 친구에게 공유하기
    void ShareToWeChatMoment()
    {
        NativeShareMethods.Shared.ShareToWeChat(
            TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"), GetShareText(), GetShareImgURL(), null, true);
    }

    #endregion

    /// <summary>
    /// Fills the chosen locale template with the first boss's name, both names and the damage and
    /// heal strings already on the labels, plus the MVP's name. The MVP is the player when their
    /// reward list has two entries and the friend otherwise. Because the values come from the
    /// labels, they match the screen only after UpdateInfo has run.
    /// </summary>
    string GetShareText(bool isFacebook = false)
    {
        BattleCharacterDefinition boss =
            LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(RaidData.Get().stage.Bosses[0].Id);

        string temp = string.Format(TextLocaleDefinition.GetCurrentLocaleText((isFacebook) ? "TEXT_FACEBOOK_LIKE_WORLD_BOSS_DESC" : "TEXT_QQ_SHARE_WORLD_BOSS_DESC")
            , TextLocaleDefinition.GetCurrentLocaleText(boss.name), _myName.Text, _myDamageValue.text, _myHealValue.text
            , _friendName.Text, _friendDamageValue.text, _friendHealValue.text, (RaidResult.Get().myReward.Count==2) ? _myName.Text : _friendName.Text);

        return temp;
    }

    /// <summary>
    /// Builds the boss image URL from the first boss's ID: "MON" becomes "Like_bs", the text is
    /// lower-cased and ".png" is added after Config.LikeimgLink, so an ID of MON_01 gives
    /// like_bs_01.png.
    /// </summary>
    string GetShareImgURL()
    {
        string b = RaidData.Get().stage.Bosses[0].Id.ToString();
        b = b.Replace("MON", "Like_bs");
        b = b.ToLower();
        string link = Config.LikeimgLink + b + ".png";
        return link;
    }
}
