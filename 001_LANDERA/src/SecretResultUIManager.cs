/*
 * Shows the battle result screen for secret dungeon runs. When the battle controller enters
 * RESULT, it attaches itself to the main camera and fills the hero result slots, including a
 * helper slot. It then runs the shared Init and ResultEffect and asks the server to refresh party
 * presets. Init shows a large basket chest for the fruit result plus up to two small chests. Each
 * opened chest advances a per-type counter in OpenFixedRewardChest, and once every result list is
 * used up, UnlockBtn removes lock icons from the exit buttons according to cutscene and clear
 * state. The button handlers switch to the lobby and queue work on LobbyUIManager.OnStart that
 * reopens the secret dungeon popups once the lobby starts.
 */
using UnityEngine;
using System.Collections.Generic;

public class SecretResultUIManager : BattleResultUIManager
{
    /// <summary>
    /// Parent for the reward VFX spawned each time a chest is opened.
    /// </summary>
    public Transform bigChestParent;
    /// <summary>
    /// Large chest that stands for the fruit result; it joins resultChests only when a fruit exists
    /// and is hidden otherwise.
    /// </summary>
    public ResultChest bigResultChest;
    public tk2dSprite bigResultReward;
    public tk2dTextMesh bigResultText;
    /// <summary>
    /// Animated text that shows the fruit name; Update advances it every frame.
    /// </summary>
    public MovingText bigResultText_MovingText;
    /// <summary>
    /// Shown in place of the large chest when the dungeon result has no fruit.
    /// </summary>
    public tk2dTextMesh noRewardText;

    /// <summary>
    /// Counts successful replies to the two requests sent by tk2dEvent_SecretSelect; the popups
    /// open only when it reaches 2.
    /// </summary>
    int resCount_Secret;

    /// <summary>
    /// Hides the reward sprite, its texts and the no-reward message so that they appear only when a
    /// secret chest is opened or no fruit was earned.
    /// </summary>
    protected override void Awake()
    {
        ((tk2dSprite)bigResultReward).gameObject.SetActive(false);
        ((tk2dTextMesh)bigResultText).gameObject.SetActive(false);
        ((MovingText)bigResultText_MovingText).gameObject.SetActive(false);
        ((tk2dTextMesh)noRewardText).gameObject.SetActive(false);
    }

    /// <summary>
    /// Subscribes one handler to BattleController.Shared.OnChangedState that reacts only to RESULT;
    /// other states fall through the switch untouched.
    /// </summary>
    protected override void OnChangedState()
    {
        BattleController.Shared.OnChangedState += (BattleController.BattleControllerStateDelegate)
            ((con, newstate, oldstate) =>
            {
                switch (newstate)
                {
                    case BattleController.State.RESULT:
                        // The activeSelf check makes the result setup run once, even if RESULT is
                        // reported again while the screen is already shown.
                        if (!gameObject.activeSelf)
                        {
                            gameObject.SetActive(true);

                            // Resets the transform under the main camera and then moves it along
                            // local Z by nearClipPlane + 5000; with a near plane of 0.3, the
                            // screen sits at local Z 5000.3.
                            transform.parent = Camera.main.transform;
                            KyExtension.Reset(transform);
                            KyExtension.AddLocalZ(transform, Camera.main.nearClipPlane + 5000);
                            data = BattleResultData.Get();
                            // Puts time scale back to 1 so that result animations and coroutines
                            // run at normal speed whatever the battle left it at.
                            Time.timeScale = 1;

                            bool existHelper = false;
                            // The helper slot is filled only when there are exactly two hero
                            // results, so the helper always goes in slot 2, right after those two
                            // heroes.
                            if (data.HeroLevelupResults.Count == 2)
                            {
                                if (BattleContext.Shared.HelperUnit != null)
                                {
                                    BattleUnitDefinition unitDef = BattleContext.Shared.HelperUnit.unitDefinition;
                                    resultUnits[2].Init(unitDef);
                                    existHelper = true;
                                    // Searches the recommended in-game friends for one whose
                                    // leader unit matches the helper. On the first match it shows
                                    // the friend request button, but only while the count of
                                    // non-NPC friends is below the friend limit.
                                    foreach (FriendData data_recommend in PlayerInfo.Shared.recommendIngamefriendList)
                                    {
                                        if (data_recommend.LeaderUnit.key == unitDef.key)
                                        {
                                            if (PlayerInfo.Shared.NotNPCFriendCount < GlobalSettingData.Shared.FriendLimit)
                                            {
                                                resultUnits[2].SetBtnRequestFriendActive(true);
                                            }
                                            break;
                                        }
                                    }
                                }
                            }

                            // The exp buff counts as active while the current UTC time is before
                            // ExpBuffDateTime.
                            bool isExpPeriod = System.DateTime.UtcNow < PlayerInfo.Shared.ExpBuffDateTime;
                            // Slots 0 to Count-1 get the hero results; existHelper tells each slot
                            // whether a helper occupies slot 2.
                            for (int i = 0; i < data.HeroLevelupResults.Count; i++)
                            {
                                resultUnits[i].Init(data.HeroLevelupResults[i], isExpPeriod, existHelper);
                            }
                            IsSkip = false;

                            // isLevelup changes only when player level-up data exists; otherwise
                            // it keeps its previous value.
                            if (data.PlayerLevelupResultData != null)
                            {
                                isLevelup = data.PlayerLevelupResultData.levelupCount>0;
                            }

                            //결과창 공통 부분
                            Init();

                            //결과창 별 연출 연결부
                            ResultEffect();

                            // The response callback runs no matter whether res succeeded, and
                            // reapplies preset 5 as the current preset.
                            NetCommunicator.NewRequest("get_playerpreset", NetHelper.PlayerIdParam, "refreshPreset", null,
                                (NetCommunicator.Response res) =>
                                {
                                    //사용중인 프리셋은 5번이며 만약 5번 프리셋이 기본 프리셋의 상황이 바뀌었다면  변경해 준다
                                    PlayerInfo.Shared.partyPreset[5].Apply();
                                    PlayerInfo.Shared.PresetIndex = 5;
                                }
                            ).Call(false);

                            // Asks for the named presets with no response handler, so nothing here
                            // waits on the result.
                            NetCommunicator.NewRequest("get_player_namedpresets", NetHelper.PlayerIdParam, "refreshNamedPreset"
                                , null, null
                            ).Call(false);
                        }
                        break;
                }
            });
    }

    /// <summary>
    /// Drives the fruit name animation with smoothDeltaTime, so it advances only while this
    /// component is enabled.
    /// </summary>
    void Update()
    {
        if (bigResultText_MovingText != null)
        {
            bigResultText_MovingText.AdvanceTime(Time.smoothDeltaTime);
        }
    }

    /// <summary>
    /// Sets up the result screen in this order: skip-click mode, localized labels, chests, player
    /// level bar, quests and finally button layout.
    /// </summary>
    public override void Init()
    {
        clickEventState = BGClickEventState.Skip;

        txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_NAME");
        txtEarnGold.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_GETGOLD");
        txtGetReward.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RESULT_GETREWARD");
        txtStageName.text = string.Empty;
        txtStageState.text = string.Empty;

        // Chest removal below acts on the list returned by KyExtension.Clone, not on
        // BattleContext.Shared.ScoredChests directly.
        List<BattleContext.ScoredChestData> chests = KyExtension.Clone(BattleContext.Shared.ScoredChests);

        string fruit = DungeonResultData.Get().Fruit;
        // With a fruit, the first scored chest becomes the large basket chest, which needs at
        // least one entry in chests. Without a fruit, the large chest is hidden and the no-reward
        // text is shown.
        if (!string.IsNullOrEmpty(fruit))
        {
            BattleContext.ScoredChestData sdata = chests[0];
            chests.RemoveAt(0);
            bigResultChest.Init(this, sdata.chestType, "ui_item_common_fruitbasket_01");
            resultChests.Add(bigResultChest);
        }
        else
        {
            ((Component)bigResultChest).gameObject.SetActive(false);
            ((Component)noRewardText).gameObject.SetActive(true);
        }

        // Creates at most two small chests under chestParent, stacked 96 units apart. The first
        // sits at (0, 0, -10) and the second at (0, -96, -10); any further scored chests are not
        // shown.
        if (chests.Count > 0)
        {
            Object chestPrefab = Resources.Load("UI/BattleResultUI/Chest");
            int count = 0;
            foreach (BattleContext.ScoredChestData sdata in chests)
            {
                GameObject instanceChest = (GameObject)Instantiate(chestPrefab);
                instanceChest.transform.parent = chestParent;
                instanceChest.transform.localPosition = new Vector3(0, -96 * count, -10);
                instanceChest.GetComponent<ResultChest>().Init(this, sdata.chestType, sdata.resourceID);
                resultChests.Add(instanceChest.GetComponent<ResultChest>());
                ++count;
                if (count >= 2) break;
            }
        }

        //일반 던전과 이벤트의 결과는 동일한 포멧을 사용하나 이벤트는 플레이어 레벨업 결과가 없기 때문에 구분해 줌
        if (data.PlayerLevelupResultData != null)
        {
            // Starts the bar from the level and exp percent before the level-up, using the first
            // entry of maxExpList as the maximum.
            SetLevel(data.PlayerLevelupResultData.prevLevel, data.PlayerLevelupResultData.prevExpPercent, data.PlayerLevelupResultData.maxExpList[0]);
        }
        else
        {
            // Event results have no level-up data, so the bar shows the player's current level and
            // exp instead.
            SetLevel(PlayerInfo.Shared.Level, PlayerInfo.Shared.currentExp, PlayerInfo.Shared.maxExp);
        }

        CheckQuest();
        BtnSetting();
    }

    /// <summary>
    /// Called when a chest is opened. It plays the reward effect at the chest's local position
    /// under bigChestParent and then advances the counter for that chest type. A null chest returns
    /// before any effect or counting.
    /// </summary>
    public override void OpenFixedRewardChest(ResultChest chest)
    {
        if (chest == null)
            return;
        VFXObject.NewGlobalPositionVFX(LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_RESULT_REWARD_EFFECT"), 1.0f, chest.transform.localPosition.GetXY(), bigChestParent);
        switch (chest.chestType)
        {
            case BattleChestType.HERO:
                heroChestIndex++;
                break;
            case BattleChestType.WEAPON:
                weaponChestIndex++;
                break;
            case BattleChestType.BREAD:
                breadChestIndex++;
                break;
			case BattleChestType.EVENT:
				eventChestIndex++;
				break;
            // A secret chest replaces the large chest with the fruit sprite. The fruit comes from
            // the SecretChestResults entry at the current secretChestIndex, so chests of this type
            // must be opened in the same order as that list.
            case BattleChestType.SECRET:
                if (bigResultChest != null)
                    ((Component)bigResultChest).gameObject.SetActive(false);
                ((Component)bigResultReward).gameObject.SetActive(true);
					AddStatItemDefinition fruitDef = LocalDatabase.Shared.GetDefinition<AddStatItemDefinition>(data.SecretChestResults[secretChestIndex].fruitId);
					if (fruitDef != null)
					{
						bigResultReward.SetSprite(fruitDef.Texture);
						((Component)bigResultText_MovingText).gameObject.SetActive(true);
						bigResultText_MovingText.Text = TextLocaleDefinition.GetCurrentLocaleText(fruitDef.Name);
					}

                // The index advances even when no fruit definition was found, so the next secret
                // chest reads the next result.
                secretChestIndex++;
                break;
            case BattleChestType.TRESURE:
                treasureChestIndex++;
                break;
			case BattleChestType.RING:
				ringChestIndex++;
				break;
        }

        // Unlocks only when every counter has reached its result list's size. For example, with
        // two hero results, one secret result and all other lists empty, this needs two hero
        // openings and one secret opening.
        if (heroChestIndex >= data.HeroChestResults.Count && weaponChestIndex >= data.WeaponChestResults.Count && breadChestIndex >= data.BreadChestResults.Count && eventChestIndex >= data.EventChestResults.Count && secretChestIndex >= data.SecretChestResults.Count && treasureChestIndex >= data.TreasureChestResults.Count && ringChestIndex >= data.RingChestResults.Count)
        {
            UnlockBtn();
        }
    }

    /// <summary>
    /// Returns true when the SQ_GUARDIAN_4 cutscene is available and the player's cutscene record
    /// does not yet contain it. Parsing the enum's own name gives back the same enum value.
    /// </summary>
    private bool CheckSecretCutscene()
    {
        if(CutsceneData.IsAvailable(ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_4.ToString()) //시컨스가 준비 되어 있는가?
            && !PlayerCutsceneData.Contains((ECUTSCENE_ON_TRIGGER_IDS)System.Enum.Parse(typeof(ECUTSCENE_ON_TRIGGER_IDS),ECUTSCENE_ON_TRIGGER_IDS.SQ_GUARDIAN_4.ToString())) //시퀀스가 진행하지 않았는가?
        )
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Starts the level-up coroutine before touching the buttons, then fades out the battle music.
    /// It then removes lock icons in the first matching case: pending guardian cutscene, pending
    /// lobby cutscene for the next stage, failed battle, last stage, or the default case.
    /// </summary>
    protected override void UnlockBtn()
    {
        // UI 기다리지 않고 레벨업 요청
        StartCoroutine("Co_CheckUserLevelUp");
        
        AudioContext currentBgm = AudioManager.Shared.GetBGM();
        if (currentBgm != null)
        {
            currentBgm.FadeOut(BattleSettingData.Shared.BattleBgmFadeoutDurationSec);
        }

        var nextStageID = StageDefinition.GetNextStageID(DataCaches.LastStageId);
        var isLast = StageDefinition.isLastStage(DataCaches.LastStageId);
        //---
        // 봉인석은 무조건 연출 체크 후 처리
        //---
        if(CheckSecretCutscene())
        {
            GameObject l_child = null;

            l_child = KyExtension.GetChild(btnLobby, "Lock");
            if (l_child != null) l_child.SetActive(false);   //잠금 아이콘 제거

            if (!data.isSucceed)
            {
                l_child = KyExtension.GetChild(btnRestart, "Lock");
                if (l_child != null) l_child.SetActive(false); //잠금 아이콘 제거
            }
        }
        else if (!string.IsNullOrEmpty(nextStageID)
            && (!CutsceneManager.Inst.IsDoneOrNone(nextStageID, ECUTSCENE_TIMING.RETURN_LOBBY_BEFORE)
                || !CutsceneManager.Inst.IsDoneOrNone(nextStageID, ECUTSCENE_TIMING.AT_LOBBY))
        )
        {
            // Same unlocking as the guardian case, used when the next stage still has a cutscene
            // to play before or in the lobby.
            GameObject l_child = null;

            l_child = KyExtension.GetChild(btnLobby, "Lock");
            if (l_child != null) l_child.SetActive(false);   //잠금 아이콘 제거

            if (!data.isSucceed)
            {
                l_child = KyExtension.GetChild(btnRestart, "Lock");
                if (l_child != null) l_child.SetActive(false); //잠금 아이콘 제거
            }
        }
        else if (!data.isSucceed)
        {
            // A failed battle with no pending cutscene unlocks Lobby and Restart but never Next
            // Stage.
            GameObject l_child = KyExtension.GetChild(btnLobby, "Lock");
            if (l_child != null) l_child.SetActive(false);   //잠금 아이콘 제거
            l_child = KyExtension.GetChild(btnRestart, "Lock");
            if (l_child != null) l_child.SetActive(false); //잠금 아이콘 제거
        }
        else if(isLast)
        {
            // On the last stage with an ending cutscene still pending, only Lobby is unlocked;
            // otherwise Lobby and Restart are.
            if(!CutsceneManager.Inst.IsDoneOrNone(DataCaches.LastStageId, ECUTSCENE_TIMING.ENDING_BEFORE)
                || !CutsceneManager.Inst.IsDoneOrNone(DataCaches.LastStageId, ECUTSCENE_TIMING.ENDING)
            )
            {
                GameObject l_child = KyExtension.GetChild(btnLobby, "Lock");
                if (l_child != null) l_child.SetActive(false);   //잠금 아이콘 제거
            }
            else
            {
                GameObject l_child = KyExtension.GetChild(btnLobby, "Lock");
                if (l_child != null) l_child.SetActive(false);   //잠금 아이콘 제거
                l_child = KyExtension.GetChild(btnRestart, "Lock");
                if (l_child != null) l_child.SetActive(false); //잠금 아이콘 제거
            }
        }
        else
        {
            // Default case after a success on a stage that is not the last: all three buttons are
            // unlocked.
            GameObject l_child = KyExtension.GetChild(btnLobby, "Lock");
            if (l_child != null) l_child.SetActive(false);   //잠금 아이콘 제거

            l_child = KyExtension.GetChild(btnNextStage, "Lock");
            if (l_child != null) l_child.SetActive(false);   //잠금 아이콘 제거

            l_child = KyExtension.GetChild(btnRestart, "Lock");
            if (l_child != null) l_child.SetActive(false); //잠금 아이콘 제거
        }
    }

    /// <summary>
    /// Chooses which buttons are shown and where, based on BattleResultReadyScene.isFailed, whether
    /// the current stage is the last in its chapter, and whether the chapter is replayable.
    /// stageDefs must be non-empty and the chapter definition must exist.
    /// </summary>
    public override void BtnSetting()
    {
        List<StageDefinition> stageDefs = StageDefinition.GetStageList(SecretDungeonSelectUI.chapterID);

        // On failure, Restart and Lobby sit side by side at -97.5 and 97.5 and Next Stage is
        // hidden.
        if (BattleResultReadyScene.isFailed)
        {
            btnNextStage.SetActive(false);
            btnLobby.SetActive(true);
            btnRestart.SetActive(true);
            btnLobby.transform.SetLocalX(97.5f);
            btnRestart.transform.SetLocalX(-97.5f);
        }
        else if(stageDefs[stageDefs.Count - 1].ID != SecretDungeonSelectUI.stageID)
        {
            btnNextStage.SetActive(true);
            btnLobby.SetActive(true);
            ChapterDefinition curChapDef = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(SecretDungeonSelectUI.chapterID);
            // Replayable: three buttons at -249, 0 and 249. Not replayable: Restart is hidden,
            // Next Stage goes to -100 and Lobby to 149.
            if (curChapDef.IsReplayable)
            {
                btnRestart.SetActive(true);
                btnRestart.transform.SetLocalX(-249f);
                btnNextStage.transform.SetLocalX(0);
                btnLobby.transform.SetLocalX(249f);
            }
            else
            {
                btnRestart.SetActive(false);
                btnNextStage.transform.SetLocalX(-100);
                btnLobby.transform.SetLocalX(149f);
            }
        }
        else
        {
            // On the chapter's last stage Next Stage is hidden, and Lobby sits beside Restart or
            // alone.
            btnNextStage.SetActive(false);
            btnLobby.SetActive(true);
            ChapterDefinition curChapDef = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(SecretDungeonSelectUI.chapterID);
            if (curChapDef.IsReplayable)
            {
                btnRestart.SetActive(true);
                btnRestart.transform.SetLocalX(-97.5f);
                btnLobby.transform.SetLocalX(97.5f);
            }
            else
            {
                btnRestart.SetActive(false);
                // When Lobby is the only button, it is centered and its up, down and lock sprites
                // are resized to 99 by 26.
                KyExtension.GetChild(btnLobby, "ButtonGraphicDown").GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(99, 26);
                KyExtension.GetChild(btnLobby, "ButtonGraphicUp").GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(99, 26);
                KyExtension.GetChild(btnLobby, "Lock").GetComponent<tk2dSlicedSprite>().dimensions = new Vector2(99, 26);

                btnLobby.transform.SetLocalX(0);
            }
        }
    }

    /// <summary>
    /// On success, first tries the next stage's RETURN_LOBBY_BEFORE cutscene, whose callback
    /// switches to the lobby. When that cutscene plays, this method does nothing more and the scene
    /// change is left to the callback.
    /// </summary>
    protected override void tk2dEvent_GoToLobby()
    {
        var nextStageID = StageDefinition.GetNextStageID(DataCaches.LastStageId);
        var isLast = StageDefinition.isLastStage(DataCaches.LastStageId);

            if( this.data.isSucceed && CutsceneManager.Inst.TryPlay(
                nextStageID
                , ECUTSCENE_TIMING.RETURN_LOBBY_BEFORE
                , ()=>
                {
                    GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
                }
                , false, true
            ))
            {
                //정상 클리어의 경우 클리어연출을 끝낸 후 로비에서 다음 스테이지 연출을 식별 후 구동 가능 해야 하기에 미리 한번 끊는다.
            }
            else
            {
                // Logs the stage id, next stage, last-stage flag and clear state only in debug
                // builds.
                if(Config.IsDebug)
                {
                    Debug.Log(string.Format("[{0}] Next:{1}, IsLast:{2}, IsCleartedAt:{3}", DataCaches.LastStageId, nextStageID, isLast, PlayerInfo.Shared.IsClearedAt(DataCaches.LastStageId)));
                }
                //엔딩 연출
                if (this.data.isSucceed && isLast && PlayerInfo.Shared.IsClearedAt(DataCaches.LastStageId))
                {
                    //엔딩 전 연출이 있냐?
                    if(!CutsceneManager.Inst.TryPlay(DataCaches.LastStageId, ECUTSCENE_TIMING.ENDING_BEFORE, null, false, false))
                    {
                        //엔딩 연출
                        GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
                    }
                }
                //일반
                else
                {
                    GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
                }
            }
    }

    /// <summary>
    /// Moves SecretDungeonSelectUI.stageID to the stage after the current one in the chapter list.
    /// It then registers a lobby start handler before switching scenes, so the handler runs once
    /// the lobby starts.
    /// </summary>
    protected override void tk2dEvent_NextStage()
    {
        var stageDefs = StageDefinition.GetStageList(SecretDungeonSelectUI.chapterID);
		if (stageDefs[stageDefs.Count - 1].ID != DungeonSelectUI.stageID)
		{
            // The loop stops at Count - 1 so that i + 1 always stays inside the list. For example,
            // with stages A, B, C and current B, the id becomes C.
            for (int i = 0; i < stageDefs.Count - 1; i++)
            {
                if (stageDefs[i].ID == SecretDungeonSelectUI.stageID)
                {
                    SecretDungeonSelectUI.stageID = stageDefs[i + 1].ID;
                    break;
                }
            }
		}
        // Once the lobby starts, it moves to stage select and reopens the secret dungeon popups
        // through two server requests.
        LobbyUIManager.OnStart += () =>
                {
                    LobbyUIManager.Shared.ForceMoveGrid(LobbyUIManager.LobbyState.StageSelect);
                    tk2dEvent_SecretSelect();
                };

        GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;//전투를 클리어했다면 로비에서 다음 스테이지를 선택할 수 있음.
    }

    /// <summary>
    /// Resets the reply counter before sending both requests. If either request fails, the counter
    /// never reaches 2 and the popups never open.
    /// </summary>
    private void tk2dEvent_SecretSelect()
    {
        resCount_Secret = 0;
        NetCommunicator.NewRequest("get_guardian", NetHelper.PlayerIdParam, "get_secret",
                                   null, (NetCommunicator.Response res) =>
                                   {
                                       if (res.IsSucceed)
                                           HandleResponseSecretDungeon();
                                   }).Call(true);
        NetCommunicator.NewRequest("get_playable_dungeon", NetHelper.PlayerIdParam, "get_playable_secret",
                                   null, (NetCommunicator.Response res) =>
                                   {
                                       if (res.IsSucceed)
                                           HandleResponseSecretDungeon();
                                   }).Call(true);
    }

    /// <summary>
    /// The first successful reply only counts. The second one opens the secret dungeon popup and
    /// the select popup for the current chapter.
    /// </summary>
    private void HandleResponseSecretDungeon()
    {
        resCount_Secret++;
        if (resCount_Secret == 2)
        {
            SecretDungeonUI secretDungeonUI = ((Component)PopupUIManager.Shared.CreatePopup(PopupType.SecretDungeonUI, false)).GetComponent<SecretDungeonUI>();
            secretDungeonUI.SetViews();
            SecretDungeonSelectUI SecretSelect = ((Component)PopupUIManager.Shared.CreatePopup(PopupType.SecretDungeonSelectUI, false)).GetComponent<SecretDungeonSelectUI>();
            SecretSelect.Set(LocalDatabase.Shared.GetDefinition<ChapterDefinition>(SecretDungeonSelectUI.chapterID));
        }
    }
    /// <summary>
    /// The lobby start handler reads the chapter and stage ids when it runs, not when Restart is
    /// pressed. It reopens the popups with that stage selected and switches the info bar to secret
    /// dungeon mode.
    /// </summary>
    protected override void tk2dEvent_Restart()
    {
        LobbyUIManager.OnStart += () =>
                {
                    LobbyUIManager.Shared.ForceMoveGrid(LobbyUIManager.LobbyState.StageSelect);
                    SecretDungeonUI secret = ((Component)PopupUIManager.Shared.CreatePopup(PopupType.SecretDungeonUI, false)).GetComponent<SecretDungeonUI>();
                    secret.SetViews();
                    string secretChapter = SecretDungeonSelectUI.chapterID;
                    string secretStage = SecretDungeonSelectUI.stageID;
                    SecretDungeonSelectUI SecretSelect = ((Component)PopupUIManager.Shared.CreatePopup(PopupType.SecretDungeonSelectUI, false)).GetComponent<SecretDungeonSelectUI>();
                    SecretSelect.Set(LocalDatabase.Shared.GetDefinition<ChapterDefinition>(secretChapter));
                    SecretSelect.SetSelectedStage(LocalDatabase.Shared.GetDefinition<StageDefinition>(secretStage));
                    PlayerInfoBar.Shared.OnSecretDungeon();
                };
        GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
    }
}
