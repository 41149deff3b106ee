/*
 * Runs scripted tutorial sequences from the lobby screens: a first gacha purchase, the PvP and
 * dungeon unlocks, friend selection in party select, the hard mode unlock, receiving and
 * remodelling a weapon, the gypsy shop and the bakery. Each sequence is a chain of methods. Each
 * step registers a callback for a dialogue close, a highlighted-target tap, a server reply or a
 * timer, and that callback calls the next step, so a chain moves forward only on user taps,
 * responses or elapsed time. The steps share `_cutsceneID`, `GetEventBox`, `OnDialogueEvent`,
 * `NetRequest_SetPlayerCutscene` and `OnFinished` from the rest of the partial class. Most chains
 * save progress through `NetRequest_SetPlayerCutscene` before they reach `OnFinished`. Global tk2d
 * input is switched off around popup openings and switched back on by a `MuInterval.SetUnique`
 * callback, so each disable must keep its matching enable on the path that follows it.
 */
using UnityEngine;
using System;
using System.Collections;


namespace Cutscene.Meta
{
    public partial class Methods
    {

		/********************************************************/
		/* meta 에서 할 이벤트들 정의.                                          */
		/* methods list 로 지정하여 실행되고, 이벤트가 있을 경우 DialogueUI 닫히는 시점 또는 알아서 lock 걸고 처리해야 함. */
		/********************************************************/
		
        #region Shop
        // 상점 입장
		/********************************************************/
		/* 상점에 진입하여 가챠를 한번 뽑는다.                                             */
		/********************************************************/
        void ShopGacha_01()
        {
            // Switching to the gacha tab first puts the shop in the view where the later
            // "GachaShopItem" target lookup takes place.
            ShopUIManager.Shared.ChangeTab(Category.SHOP_CAT_GACHA);

            // The state stays DOING until ShopGacha_02 sets DONE. That happens only on a
            // successful purchase response, so a failed purchase leaves the state at DOING.
            CutsceneManager.Inst.SetCutsceneState(_cutsceneID, CutsceneManager.ECUTSCENE_STATE.DOING);
            OnDialogueEvent("DIALOGUES_TUTORIAL_SHOP_2", () =>
            {
                // The event box highlights the found renderer with a finger guide. Its click
                // handler, not the real shop button, starts the purchase.
                var eventBox = GetEventBox();
                eventBox.SetEventBox(SimpleTargetFinder.GetTarget("GachaShopItem").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
                eventBox.SetOnClick(() =>
                {
                    AudioManager.Shared.Play("SND_MESSAGE_CHECK", false);
                    // Builds the request parameters from the player id parameters plus the
                    // tutorial gacha key taken from GachaTutoGoods.
                    var param = NetHelper.PlayerIdParam;
                    param.Add("gachaid", GachaTutoGoods.Keyname);
                    // Progress is saved with no completion callback, so the purchase request below
                    // is sent without waiting for this save to be acknowledged.
                    NetRequest_SetPlayerCutscene(_cutsceneID, null);

                    // Only the response handler moves the chain on. Success and failure are both
                    // decided in ShopGacha_02.
                    NetCommunicator.NewRequest("buy_gacha_tutorial", param, "gachatuto", null, (r1) =>
                    {
                        ShopGacha_02(r1);
                    }).Call();
                });
            }, false);
			
			// This tracking event is sent as soon as the shop step is set up. It does not wait for
			// the dialogue or the purchase.
			AdXTracking.SendAdXEvent("ADX_APP_ID_PLACEHOLDER",  "ADX_CLIENT_ID_PLACEHOLDER", "LevelStartMonetize", string.Empty, string.Empty); 
        }

        void ShopGacha_02(NetCommunicator.Response res)
        {
            // A failed response ends the chain here. No state is changed and no later step is
            // scheduled.
            if (res.IsSucceed)
            {
				// The achievement increment runs only on a successful purchase, before the
				// response is parsed.
				GooglePlayManager.Shared.IncrementAchievement("ACHIEVEMENT_ID_PLACEHOLDER");
				
                CutsceneManager.Inst.SetCutsceneState(_cutsceneID, CutsceneManager.ECUTSCENE_STATE.DONE);
                var hash = res.JsonHash;
                // The reply must contain a "buy_gacha" table with a string "item_key". "token" is
                // optional.
                var gacha_json = hash["buy_gacha"] as Hashtable;

                string item_key = (string)gacha_json["item_key"];
                // When "token" is absent, an empty string is passed on to the confirm popup as the
                // buy-again token.
                string buy_again_token = string.Empty;

                if (gacha_json.Contains("token"))
                {
                    buy_again_token = (string)gacha_json["token"];
                }

                ShopGacha_03(item_key, buy_again_token);
            }
        }

        void ShopGacha_03(string key, string buy_again_token)
        {
            // StartGachaEvent starts the gacha presentation for the unit key. The tutorial
            // continues only through the static OnGachaPopupEvent handler assigned next.
            LobbyUIManager.Shared.StartGachaEvent(key);
            // Plain assignment replaces any handler that was already stored. This handler builds
            // the result popup, so the popup only appears when the lobby manager invokes it.
            LobbyUIManager.OnGachaPopupEvent = () =>
            {
                // The gacha result key doubles as the unit definition key, and unitDef.character
                // must exist for the grade check below.
                BattleUnitDefinition unitDef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(key);
                ShopCategoryGoods def = GachaTutoGoods;

                AudioManager.Shared.Play("SND_SHOP_GACHA_GET", false);

                var confirmUI = PopupUIManager.Shared.CreatePopup(PopupType.UnitGachaConfirmUI, true).GetComponent<GachaGetConfirmUI>();
                confirmUI.Set(unitDef, buy_again_token, def);

                // A chat broadcast goes out only when the unit grade reaches the global limit. For
                // example, with a limit of 5, a grade 5 unit is broadcast and a grade 4 unit is
                // not.
                if (unitDef.character.grade >= GlobalSettingData.Shared.BroadCastLimit)
                {
                    ChatCommunicator.Broadcast_LinkedText_Hero(unitDef.character.keyname, def.Name);
                }

                var eventBox = GetEventBox();
                eventBox.SetEventBox(SimpleTargetFinder.GetTarget("Confirm").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
                eventBox.SetOnClick(() =>
                {
                    AudioManager.Shared.Play("SND_MESSAGE_CANCEL", false);
                    // The confirm popup is closed first, then the new-content markers are
                    // refreshed, then the closing dialogue is shown.
                    confirmUI.Exit();

                    LocalNewController.Shared.Refresh();

                    ShopGacha_04();
                });
            };
        }

        void ShopGacha_04()
        {
            OnDialogueEvent("DIALOGUES_TUTORIAL_SHOP_3", () =>
            {
                // Unlock checks run after the last shop dialogue closes and before the cutscene is
                // reported finished.
                LobbyUnlockChecker.Inst.CheckUnlockContents();

                OnFinished();
            }, false);
        }
        #endregion

        #region PVP unlock
        /********************************************************/
        /* PVP 컨텐츠 튜토리얼                                                */
        /********************************************************/
        void StartPvP()
        {
            // The PvP flag is set before the dialogue. Input is then disabled for the battle
            // transition and enabled again in LearnPvP2.
            LobbyUnlockChecker.Inst.OnPvP = true;
            OnDialogueEvent("DIALOGUES_TUTORIAL_PVP_1", () =>
            {
                tk2dUIManager.Instance.InputEnabled = false;
                // GoToBattle receives LearnPvP2 as its callback. That is the only place input is
                // re-enabled after the disable above.
                LobbyUIManager.Shared.GoToBattle(LearnPvP2);
            }, false);
        }

        void LearnPvP2()
        {
            tk2dUIManager.Instance.InputEnabled = true;
            var eventBox = GetEventBox();
            eventBox.SetEventBox(SimpleTargetFinder.GetTarget("PvPStart").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
            eventBox.SetOnClick(() =>
            {
                // The PvP popup opens only when the player info request succeeds. On failure the
                // chain stops, with input still enabled.
                NetCommunicator.NewRequest("get_pvp_playerinfo", NetHelper.PlayerIdParam, "getpvpplayerinfo",
                    null, (res) =>
                {
                    if (res.IsSucceed)
                    {
                        PopupUIManager.Shared.CreatePopup(PopupType.PvPUI);
                        tk2dUIManager.Instance.InputEnabled = false;

                        // 팝업 초기화용으로 1초 지연 후 UI 클릭 가능하게
                        MuInterval.SetUnique((runcount) =>
                        {
                            tk2dUIManager.Instance.InputEnabled = true;
                            LearnPvP3();
                        }, 1f);
                    }
                }).Call();
            });
        }

        void LearnPvP3()
        {
            OnDialogueEvent("DIALOGUES_TUTORIAL_PVP_2", () =>
            {
                var eventBox = GetEventBox();
                eventBox.SetEventBox(SimpleTargetFinder.GetTarget("PvP").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
                eventBox.SetOnClick(() =>
                {
                    AudioManager.Shared.Play("SND_MESSAGE_CANCEL", false);
                    // The PvP popup is closed through its PvPMeta component before progress is
                    // saved.
                    SimpleTargetFinder.GetFinder("PvP").GetComponent<PvPMeta>().Exit();
                    

                    // The unlock check and the unlock popup wait for the server to acknowledge the
                    // cutscene. Closing that popup is what calls OnFinished.
                    NetRequest_SetPlayerCutscene(_cutsceneID, () =>
                    {
                        LobbyUnlockChecker.Inst.CheckUnlockContents();

                        CreatePopup("TEXT_UNLOCK_TITLE", "TEXT_UNLOCK_PVP",
                        () =>
                        {
                            OnFinished();
                        });
                    });
                });
            }, false);
        }
        #endregion

        #region DUNGEON unlock
        /********************************************************/
        /* 위기탈출 컨텐츠 튜토리얼                                                */
        /********************************************************/
        void LearnDungeonStart()
        {
            // Unlike StartPvP, this step leaves input enabled during the battle transition.
            LobbyUnlockChecker.Inst.OnDungeon = true;
            OnDialogueEvent("DIALOGUES_TUTORIAL_DOC_1", () =>
            {
                LobbyUIManager.Shared.GoToBattle(LearnDungeon2);
            }, false);
        }
        void LearnDungeon2()
        {
            var eventBox = GetEventBox();
            eventBox.SetEventBox(SimpleTargetFinder.GetTarget("DungeonStart").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
            eventBox.SetOnClick(() =>
            {
                // The dungeon popup opens only when the "get_dungeon" request succeeds. On
                // failure, nothing further happens in this chain.
                NetCommunicator.NewRequest("get_dungeon", NetHelper.PlayerIdParam, "get_dungeon",
                                                    null,
                                                    (res) =>
                                                    {
                                                        if (res.IsSucceed == true)
                                                        {
                                                            var dungeonUI = PopupUIManager.Shared.CreatePopup(PopupType.DungeonMeta).GetComponent<DungeonMeta>() as DungeonMeta;
                                                            // SetViews(true) is called right after creation,
                                                            // before the one-second input lock starts.
                                                            dungeonUI.SetViews(true);
                                                            tk2dUIManager.Instance.InputEnabled = false;

                                                            // 팝업 초기화용으로 1초 지연 후 UI 클릭 가능하게
                                                            MuInterval.SetUnique((runcount) =>
                                                            {
                                                                tk2dUIManager.Instance.InputEnabled = true;
                                                                LearnDungeon3();
                                                            }, 1f);
                                                        }
                                                    }).Call();
            });
        }

        void LearnDungeon3()
        {
            OnDialogueEvent("DIALOGUES_TUTORIAL_DOC_2", () =>
            {
                var eventBox = GetEventBox();
                eventBox.SetEventBox(SimpleTargetFinder.GetTarget("Dungeon").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
                eventBox.SetOnClick(() =>
                {
                    AudioManager.Shared.Play("SND_MESSAGE_CANCEL", false);
                    // The dungeon popup is closed before one more dialogue runs. Progress is saved
                    // only in LearnDungeon4.
                    SimpleTargetFinder.GetFinder("Dungeon").GetComponent<DungeonMeta>().Exit();
                    LearnDungeon4();
                });
            }, false);
        }

        void LearnDungeon4()
        {
            OnDialogueEvent("DIALOGUES_TUTORIAL_DOC_3", () =>
            {
                // This has the same order as the end of the PvP chain: save, then the unlock
                // check, then the unlock popup whose close finishes the cutscene.
                NetRequest_SetPlayerCutscene(_cutsceneID, () =>
                {
                    LobbyUnlockChecker.Inst.CheckUnlockContents();
                    CreatePopup("TEXT_UNLOCK_TITLE", "TEXT_UNLOCK_DOC",
                    () =>
                    {
                        OnFinished();
                    });
                });
            }, false);
        }
        #endregion

        #region FRIEND MANAGE
        /********************************************************/
        /* 친구 관리				                                                 */
        /********************************************************/
        void StartFriendManage()
        {
            // The field is set before GoToPartySelect, so it already holds FriendManage_03 when
            // party select starts.
            _onEnterStag = FriendManage_03;
            GoToPartySelect();
        }

        void FriendManage_03()
        {
            OnDialogueEvent("DIALOGUES_TUTORIAL_FRIEND_1", () =>
            {
                // When the expected character is not found, the cutscene is saved as seen and
                // finished at once, which skips the rest of the friend steps.
                if (PartySelectUI.Shared.FindCharacter("CHA_AR_1_2") == false)
                {
                    NetRequest_SetPlayerCutscene(_cutsceneID, OnFinished);
                    return;
                }

                var partyItem = SimpleTargetFinder.GetFinder("PartySelectUIUnitInfo").GetComponent<PartySelectUIUnitInfo>() as PartySelectUIUnitInfo;
                // The found unit must currently be selected. FriendManage_05 later needs an
                // unselected unit that is usable as a friend, so the two BtnSelected messages act
                // on opposite selection states.
                if (partyItem != null && partyItem.IsSelected)
                {
                    var eventBox = GetEventBox();
                    eventBox.SetEventBox(SimpleTargetFinder.GetTarget("PartySelectUIUnitInfo").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
                    eventBox.SetOnClick(() =>
                    {
                        partyItem.SendMessage("BtnSelected");
                        tk2dUIManager.Instance.InputEnabled = false;

                        MuInterval.SetUnique((runcount) =>
                        {
                            tk2dUIManager.Instance.InputEnabled = true;
                            FriendManage_04();
                        }, 0.5f);
                    });
                }
                else
                {
                    // A missing unit component, or a unit that is not selected, ends the tutorial
                    // the same way as a missing character.
                    NetRequest_SetPlayerCutscene(_cutsceneID, OnFinished);
                }
            }, false);
        }

        void FriendManage_04()
        {
            var eventBox = GetEventBox();
            eventBox.SetEventBox(SimpleTargetFinder.GetTarget("FriendTab").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
            eventBox.SetOnClick(() =>
            {
                // The friend tab is switched on by setting the toggle directly. The half-second
                // lock gives the list time to change before FriendManage_05 looks up a unit.
                SimpleTargetFinder.GetFinder("FriendTab").GetComponent<tk2dUIToggleButton>().IsOn = true;
                tk2dUIManager.Instance.InputEnabled = false;

                MuInterval.SetUnique((runcount) =>
                {
                    tk2dUIManager.Instance.InputEnabled = true;
                    FriendManage_05();
                }, 0.5f);
            });
        }

        void FriendManage_05()
        {
            // This is the same early exit as in FriendManage_03, applied to the friend character.
            if (PartySelectUI.Shared.FindCharacter("CHA_REDNAS") == false)
            {
                NetRequest_SetPlayerCutscene(_cutsceneID, OnFinished);
                return;
            }

            var partyItem = SimpleTargetFinder.GetFinder("PartySelectUIUnitInfo").GetComponent<PartySelectUIUnitInfo>() as PartySelectUIUnitInfo;
            // All three conditions must hold for the guided tap. The unit info must exist, must
            // not be selected yet, and must be usable as a friend. Otherwise the tutorial is saved
            // and finished.
            if (partyItem != null && partyItem.IsSelected == false && partyItem.IsFriendAndUsable())
            {
                var eventBox = GetEventBox();
                eventBox.SetEventBox(SimpleTargetFinder.GetTarget("PartySelectUIUnitInfo").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
                eventBox.SetOnClick(() =>
                {
                    partyItem.SendMessage("BtnSelected");
                    tk2dUIManager.Instance.InputEnabled = false;

                    MuInterval.SetUnique((runcount) =>
                    {
                        tk2dUIManager.Instance.InputEnabled = true;
                        // Progress is saved without a callback, and the final dialogue starts at
                        // once without waiting for the reply.
                        NetRequest_SetPlayerCutscene(_cutsceneID, null);
                        FriendManage_06();
                    }, 0.5f);
                });
            }
            else
            {
                NetRequest_SetPlayerCutscene(_cutsceneID, OnFinished);
            }
        }

        void FriendManage_06()
        {
            OnDialogueEvent("DIALOGUES_TUTORIAL_FRIEND_2", () =>
            {
                // This chain ends through GameStart_LastStep(true) instead of OnFinished. The
                // analytics step event is sent after it, with the current cutscene id.
                GameStart_LastStep(true);
                EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Tutorial_Step, EventAnalysisManager.EPARAM_TYPE.Tutorial, _cutsceneID);
            }, false);
        }
        #endregion

        #region HARD UNLOCK
        /********************************************************/
        /* 하드 모드 언락                                                           */
        /********************************************************/
        void StartHardUnlock()
        {
            // There is no dialogue. Progress is saved first, and the unlock popup's close callback
            // finishes the cutscene.
            NetRequest_SetPlayerCutscene(_cutsceneID, () =>
            {
                CreatePopup("TEXT_UNLOCK_HARDMODE_TITLE", "TEXT_UNLOCK_HARDMODE", OnFinished);
            });
        }
        #endregion

        #region GET WEAPON DATA
        /********************************************************/
        /* 무기 개조를 위해 기본 무기 데이터 받기                                            */
        /********************************************************/
        void GetWeaponTutoData()
        {
            OnDialogueEvent("DIALOGUES_TUTORIAL_WEAPON_DATA_1", () =>
            {
                // The weapon views are reset inside the response callback so they show the weapon
                // data returned by this request. The save follows.
                NetCommunicator.NewRequest("weapon_convert_tutorial", NetHelper.PlayerIdParam, "weapon_convert_tutorial", null, (r) =>
                {
                    SimpleTargetFinder.GetFinder("WeaponManageUI").GetComponent<WeaponManageUI>().ResetViews();

                    NetRequest_SetPlayerCutscene(_cutsceneID, OnFinished);
                }).Call();
            }, false);
        }
        #endregion

        #region REMODEL TUTO
        /********************************************************/
        /* 무기 개조 하기                                                           */
        /********************************************************/
        void StartWeaponRemodelTuto()
        {
            // The state is set to DONE only in WeaponRemodelTuto_04, after the convert request
            // succeeds.
            CutsceneManager.Inst.SetCutsceneState(_cutsceneID, CutsceneManager.ECUTSCENE_STATE.DOING);

            var weaponUI = SimpleTargetFinder.GetFinder("WeaponManageUI").GetComponent<WeaponManageUI>();
            // A fixed weapon definition key is looked up and passed to FindWeapon before the
            // weapon view target is highlighted.
            var weaponDef = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>("WEP_SW_2_2");
            weaponUI.FindWeapon(weaponDef);

            var eventBox = GetEventBox();
            eventBox.SetEventBox(SimpleTargetFinder.GetTarget("WeaponUI_WeaponView").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
            eventBox.SetOnClick(() =>
            {
                AudioManager.Shared.Play("SND_MESSAGE_CHECK", false);
                var weaponView = SimpleTargetFinder.GetFinder("WeaponUI_WeaponView").GetComponent<WeaponUI_WeaponView>();
                // SendMessage calls OnSelect by name on the view's GameObject, which stands in for
                // the player's tap. Input is then locked for half a second.
                weaponView.SendMessage("OnSelect");

                tk2dUIManager.Instance.InputEnabled = false;

                MuInterval.SetUnique((runcount) =>
                {
                    tk2dUIManager.Instance.InputEnabled = true;
                    WeaponRemodelTuto_01();
                }, 0.5f);
            });
        }

        void WeaponRemodelTuto_01()
        {
            var eventBox = GetEventBox();
            eventBox.SetEventBox(SimpleTargetFinder.GetTarget("WeaponUI_WeaponView_Remodel").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
            eventBox.SetOnClick(() =>
            {
                AudioManager.Shared.Play("SND_MESSAGE_CHECK", false);
                var remodelBtn = SimpleTargetFinder.GetFinder("WeaponUI_WeaponView_Remodel").GetComponent<WeaponUI_WeaponView>();
                // OnRemodel is sent and the next step starts in the same click.
                // WeaponRemodelTuto_02 supplies the input lock while the remodel popup starts up.
                remodelBtn.SendMessage("OnRemodel");
                WeaponRemodelTuto_02();
            });
        }

        void WeaponRemodelTuto_02()
        {
            tk2dUIManager.Instance.InputEnabled = false;

            // 팝업 초기화용으로 1초 지연 후 UI 클릭 가능하게
            MuInterval.SetUnique((runcount) =>
            {
                tk2dUIManager.Instance.InputEnabled = true;

                OnDialogueEvent("DIALOGUES_TUTORIAL_WEAPON_2_1", () =>
                {
                    var eventBox = GetEventBox();
                    // The first remodel slot is highlighted. Tapping it opens the confirmation
                    // message box in WeaponRemodelTuto_03.
                    eventBox.SetEventBox(SimpleTargetFinder.GetTarget("RemodelUI_First").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
                    eventBox.SetOnClick(() =>
                    {
                        AudioManager.Shared.Play("SND_MESSAGE_CHECK", false);
                        WeaponRemodelTuto_03();
                    });
                }, false);
            }, 1f);
        }

        void WeaponRemodelTuto_03()
        {
            var messageBox = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage).GetComponent<SimpleMessageBoxPopup>() as SimpleMessageBoxPopup;
            messageBox.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_CHECK_TITLE");
            messageBox.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_FIRST_CHECK_DESC");
            messageBox.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
            messageBox.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG");
            // OK_CANCEL style gives the popup two results. Only OK continues the chain. CANCEL
            // closes the popup and leaves the tutorial with no next step.
            messageBox.CurrentStyle = SimpleMessageBoxPopup.Style.OK_CANCEL;
            // The handler is added with += and closes the popup itself before it branches on the
            // result.
            messageBox.OnClose += (popup, result) =>
            {
                popup.Exit();

                switch (result)
                {
                    case PopupResult.OK:
                        WeaponRemodelTuto_04();
                        break;

                    case PopupResult.CANCEL:
                        break;
                }
            };

            var eventBox = GetEventBox();
            eventBox.SetEventBox(SimpleTargetFinder.GetTarget("SimpleMessageBoxPopup_OK_Cancel_OK").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
            // The guided tap calls ForceOK on the popup found under the OK button's target,
            // instead of relying on a button press.
            eventBox.SetOnClick(() =>
            {
                var remodelBtn = SimpleTargetFinder.GetFinder("SimpleMessageBoxPopup_OK_Cancel_OK").GetComponent<SimpleMessageBoxPopup>();
                remodelBtn.ForceOK();
            });
        }

        void WeaponRemodelTuto_04()
        {
            if (DM != null)
                DM.Exit();

            // The remodel UI found here supplies both the weapon key for the request and the slot
            // 1 enchant data used after success.
            var remodel = SimpleTargetFinder.GetFinder("RemodelUI_First").GetComponent<RemodelUI>();

            var param = NetHelper.PlayerIdParam;
            param.Add("weaponid", remodel.Def.keyname);
            // The slot is fixed at 1. This matches the Slot1ID and Slot1Value read below for the
            // convert presentation.
            param.Add("slot", 1);

            NetCommunicator.NewRequest("weapon_convert_tutorial_2", param, "weapon_convert_tutorial_2", null, (r1) =>
            {
                if (r1.IsSucceed)
                {
                    remodel.OnReactive();
                    // DONE is set only inside the success branch, so a failed convert request
                    // leaves the state at DOING from StartWeaponRemodelTuto.
                    CutsceneManager.Inst.SetCutsceneState(_cutsceneID, CutsceneManager.ECUTSCENE_STATE.DONE);

                    // Both static handlers are assigned before StartWeaponConvertEvent is called,
                    // so they are in place when the presentation triggers them. Plain assignment
                    // replaces earlier handlers.
                    LobbyUIManager.OnFinishWeaponEnchantConfirm = () =>
                    {
                        // After the enchant confirm, the weapon manage and remodel popups are
                        // created again, and the weapon NPC is stopped and set to idle before the
                        // last dialogue.
                        PopupUIManager.Shared.CreatePopup(PopupType.WeaponManageUI);
                        PopupUIManager.Shared.CreatePopup(PopupType.RemodelUI);


                        NPCManager.Shared.GetNPC(NPCManager.NPC_ID.NPC_WEAPON).StopMove();
                        NPCManager.Shared.GetNPC(NPCManager.NPC_ID.NPC_WEAPON).Fbx.Play("idle");

                        WeaponRemodelTuto_05();
                    };

                    LobbyUIManager.OnFinishWeaponConvertEvent = () =>
                    {
                        var eventBox = GetEventBox();
                        // The convert event handler only highlights the confirm button. Its click
                        // calls the confirm component's handler directly.
                        eventBox.SetEventBox(SimpleTargetFinder.GetTarget("Confirm").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, false, null);
                        eventBox.SetOnClick(() =>
                        {
                            SimpleTargetFinder.GetFinder("Confirm").GetComponent<ConfirmWithPortrait>().tk2dEvent_Confirm();
                        });
                    };

                    // The remodel UI and its owner's owner object are hidden during the convert
                    // presentation. Afterwards the enchant handler creates those popups anew
                    // rather than showing them again.
                    remodel.gameObject.SetActive(false);
                    remodel.Owner.Owner.gameObject.SetActive(false);

                    var enchantDef = LocalDatabase.Shared.GetDefinition<WeaponEnchantDefinition>(remodel.Def.Slot1ID);
                    // The slot value is cast to float because that is the type
                    // StartWeaponConvertEvent takes for the enchant value.
                    float value = (float)remodel.Def.Slot1Value;
                    LobbyUIManager.Shared.StartWeaponConvertEvent(remodel.Def.keyname, enchantDef.keyname, value);
                }
            }).Call();
        }

        void WeaponRemodelTuto_05()
        {
            OnDialogueEvent("DIALOGUES_TUTORIAL_WEAPON_2_2", () =>
            {
                NetRequest_SetPlayerCutscene(_cutsceneID, OnFinished);
            }, false);
        }
        #endregion

        #region GIPSY SHOP TUTO
        void StartGipsyTuto()
        {
            OnDialogueEvent("DIALOGUES_TUTORIAL_GYPSI_1", () =>
            {
                var eventBox = GetEventBox();
                eventBox.SetEventBox(SimpleTargetFinder.GetTarget("GipsyUIManager_Btn").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
                eventBox.SetOnClick(() =>
                {
                    // The gypsy shop's own dialogue is turned off for the tutorial entry and
                    // turned back on in GipsyTuto_02.
                    GipsyUIManager.ShowDialogue = false;
                    // 집시 상점 입장
                    LobbyUIManager.Shared.tk2dEvent_Gipsy_ForTuto(GipsyTuto_01, GipsyTuto_Error);
                });
            }, false);
        }

        void GipsyTuto_01()
        {
            tk2dUIManager.Instance.InputEnabled = false;

            // 팝업 초기화용으로 1초 지연 후 UI 클릭 가능하게
            MuInterval.SetUnique((runcount) =>
            {
                tk2dUIManager.Instance.InputEnabled = true;

                OnDialogueEvent("DIALOGUES_TUTORIAL_GYPSI_2", () =>
                {
                    // Input stays disabled while progress is saved. The save callback GipsyTuto_02
                    // re-enables it after a further second.
                    tk2dUIManager.Instance.InputEnabled = false;
                    NetRequest_SetPlayerCutscene(_cutsceneID, GipsyTuto_02, false);
                }, false);
            }, 1f);
        }

        void GipsyTuto_02()
        {
            // The shop dialogue flag is restored before the final delay, then input is enabled and
            // the cutscene finishes.
            GipsyUIManager.ShowDialogue = true;

            MuInterval.SetUnique((runcount) =>
            {
                tk2dUIManager.Instance.InputEnabled = true;
                OnFinished();
            }, 1f);
        }

        void GipsyTuto_Error()
        {
            tk2dUIManager.Instance.InputEnabled = true;
        }
        #endregion

        #region Bread tuto
        void StartBreadUnlock()
        {
            // The bakery flag is set before the unlock dialogue. After that, three nested
            // callbacks (bakery focus, guided tap, bakery position) must each run before the popup
            // opens.
            LobbyUnlockChecker.Inst.OnBakery = true;
            OnDialogueEvent("DIALOGUES_BREAD_UNLOCK", () =>
            {
                LobbyUIManager.Shared.tk2dEvent_BakeryForTuto(() =>
                {
                    var eventBox = GetEventBox();
                    eventBox.SetEventBox(SimpleTargetFinder.GetTarget("Bakery").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
                    eventBox.SetOnClick(() =>
                    {
                        AudioManager.Shared.Play("SND_MESSAGE_CHECK", false);
                        LobbyUIManager.Shared.tk2dEvent_BakeryPosForTuto(() =>
                        {
                            var bakery = PopupUIManager.Shared.CreatePopup(PopupType.Bakery).GetComponent<BakeryUIManager>() as BakeryUIManager;
                            // Setup is called right after the popup is created. A half-second
                            // input lock comes before TutoBread_01 looks up bakery items.
                            bakery.Setup();

                            tk2dUIManager.Instance.InputEnabled = false;
                            MuInterval.SetUnique((runcount) =>
                            {
                                tk2dUIManager.Instance.InputEnabled = true;
                                TutoBread_01();
                            }, 0.5f);
                        });
                    });
                });
            }, false);
        }

        void TutoBread_01()
        {
            OnDialogueEvent("DIALOGUES_TUTORIAL_BREAD_1", () =>
            {
                var bakery = SimpleTargetFinder.GetFinder("BAKERY_EXIT").GetComponent<BakeryUIManager>() as BakeryUIManager;
                var item = SimpleTargetFinder.GetFinder("BAKERY_SMALL_START").GetComponent<BakeryItem>() as BakeryItem;

                // The small item's state picks the path. READY leads to the guided bake, ING
                // (already baking) skips straight to the immediate-finish step, and any other
                // state fails the tutorial.
                if (item.State == EBAKERY_ITEM_STATE.READY)
                {
                    var eventBox = GetEventBox();
                    eventBox.SetEventBox(SimpleTargetFinder.GetTarget("BAKERY_SMALL_START").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
                    eventBox.SetOnClick(() =>
                    {
                        OnDialogueEvent("DIALOGUES_TUTORIAL_BREAD_2", () =>
                        {
                            // The bake starts after the second dialogue closes. The bakery's
                            // success and failure handlers route the result to TutoBread_02 or
                            // TutoBread_Failed.
                            item.tk2dEvent_OnBake();
                            bakery.OnBakeSucceed = TutoBread_02;
                            bakery.OnBakeFailed = TutoBread_Failed;
                        }, false);
                    });
                }
                else if (item.State == EBAKERY_ITEM_STATE.ING)
                {
                    TutoBread_03();
                }
                else
                {
                    TutoBread_Failed();
                }
            }, false);
        }

        void TutoBread_02()
        {
            tk2dUIManager.Instance.InputEnabled = false;

            // A two-second lock runs before the third dialogue. TutoBread_03 is passed as that
            // dialogue's close callback.
            MuInterval.SetUnique((runcount) =>
            {
                tk2dUIManager.Instance.InputEnabled = true;

                OnDialogueEvent("DIALOGUES_TUTORIAL_BREAD_3", TutoBread_03, false);
            }, 2f);
        }

        void TutoBread_03()
        {
            var item = SimpleTargetFinder.GetFinder("BAKERY_SMALL_IMMEDIATE").GetComponent<BakeryItem>() as BakeryItem;

            // The immediate-finish target needs a bake in progress. In any other state the
            // tutorial goes to TutoBread_Failed.
            if (item.State == EBAKERY_ITEM_STATE.ING)
            {
                var eventBox = GetEventBox();
                eventBox.SetEventBox(SimpleTargetFinder.GetTarget("BAKERY_SMALL_IMMEDIATE").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
                eventBox.SetOnClick(() =>
                {

                    item.tk2dEvent_OnImmadiate();
                    tk2dUIManager.Instance.InputEnabled = false;

                    // A half-second lock lets the immediate-confirm popup appear before
                    // TutoBread_04 looks up its target.
                    MuInterval.SetUnique((runcoun) =>
                    {
                        tk2dUIManager.Instance.InputEnabled = true;

                        TutoBread_04();
                    }, 0.5f);
                });
            }
            else
            {
                TutoBread_Failed();
            }
        }

        void TutoBread_04()
        {
            var eventBox = GetEventBox();
            eventBox.SetEventBox(SimpleTargetFinder.GetTarget("BAKERY_CONFIRM_IMMEDIATE").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
            eventBox.SetOnClick(() =>
            {
                var confirm = SimpleTargetFinder.GetFinder("BAKERY_CONFIRM_IMMEDIATE").GetComponent<BakeryConfirmManager>();
                confirm.BtnImmediate_Tuto();
                // Progress is saved under the fixed BREAD_UNLOCK id, not `_cutsceneID`, and with
                // no callback. The save is therefore sent before the immediate-finish result is
                // known.
                NetRequest_SetPlayerCutscene(CutsceneData.ETUTO_IDS.BREAD_UNLOCK.ToString(), null, false);
                // The confirm popup's success handler continues to the reward step, and its
                // failure handler ends in TutoBread_Failed.
                confirm.OnImmediateSucceed = TutoBread_05;
                confirm.OnImmediateFailed = TutoBread_Failed;
            });
        }

        void TutoBread_05()
        {
            var bakery = SimpleTargetFinder.GetFinder("BAKERY_EXIT").GetComponent<BakeryUIManager>() as BakeryUIManager;

            var eventBox = GetEventBox();
            eventBox.SetEventBox(SimpleTargetFinder.GetTarget("Confirm").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true);
            eventBox.SetOnClick(() =>
            {
                // The reward confirm is closed through its tutorial exit. The chain then goes on
                // to TutoBread_06 within the same click.
                var confirm = SimpleTargetFinder.GetFinder("BAKERY_REWARD_CONFIRM").GetComponent<BakeryRewardConfirmManager>();
                confirm.Exit_Tuto();
                TutoBread_06();
            });
        }
        #endregion
    }
}
