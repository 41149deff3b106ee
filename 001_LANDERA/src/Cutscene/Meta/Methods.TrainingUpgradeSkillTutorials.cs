/*
 * Runs the lobby tutorials for weapon equip, sister room, party setting, unit training and
 * upgrade, content start and end, forge, rune skill equip and shop gacha as chains of callbacks. A
 * typical step shows a dialogue through OnDialogueEvent and passes the next step as its callback.
 * It then takes a MetaTutorialEventBox from GetEventBox, points it at a target found by name
 * through SimpleTargetFinder, and in the click handler drives the real UI and calls the next step.
 * Where a popup needs time to appear, tk2dUIManager input is switched off and MuInterval.SetUnique
 * runs the rest after a delay, switching input back on. Most chains record progress with
 * NetRequest_SetPlayerCutscene for _cutsceneID and end in OnFinished, often after an unlock popup.
 */
using UnityEngine;

namespace Cutscene.Meta {
    public partial class Methods {

        #region WeaponEquip
        /// <summary>
        /// The weapon equip tutorial ends with one dialogue. Only after it does it record the
        /// cutscene and show the party unlock popup, whose close runs OnFinished.
        /// </summary>
        void WeaponEquip_07(){
            OnDialogueEvent( "DIALOGUES_TUTORIAL_WEAPON_1_3", ()=>{
                NetRequest_SetPlayerCutscene( _cutsceneID, ()=>{
                    CreatePopup( "TEXT_UNLOCK_TITLE", "TEXT_UNLOCK_PARTY", OnFinished );
                } );
            });
        }
        #endregion

        #region LearnSistroom1
        /// <summary>
        /// Sets the sister room unlock flag before opening the room, then locks input for the lobby
        /// transition. Input stays off until the 1.0 interval after the popup is created.
        /// </summary>
        void LearnSistroom1_1(){
            LobbyUnlockChecker.Inst.OnSisterRoom = true;

            tk2dUIManager.Instance.InputEnabled = false;
            LobbyUIManager.Shared.tk2dEvent_Sistroom_ForTuto(()=>{
                // Opens the sister room popup without the default option, using the false
                // argument, and puts its controller into village mode before the dialogue starts.
                PopupUIManager.Shared.CreatePopup( PopupType.SisterRoom, false )
                              .GetComponent<SisterRoomController>()
                              .OnVillageMode();

                MuInterval.SetUnique( (runcount)=>{
                    tk2dUIManager.Instance.InputEnabled = true;
                    OnDialogueEvent( "DIALOGUES_TUTORIAL_SIS_ROOM_1", LearnSistroom1_2 );
                }, 1.0f );
            });
        }

        void LearnSistroom1_2(){
            // The controller is looked up again through the finder rather than kept from
            // LearnSistroom1_1. When it is not found, the method sets no event box, so no click
            // can advance the chain.
            SisterRoomController S = SimpleTargetFinder.GetFinder("SisterRoomController").GetComponent<SisterRoomController>();
            if( S != null ){

                MetaTutorialEventBox E = GetEventBox();

                // The talk target is switched on only while SetEventBox reads its renderer, then
                // switched off again. It is left inactive while the event box stays pointed at it.
                SimpleTargetFinder.GetTarget("SisterRoomController_Talk").SetActive(true);
                E.SetEventBox( SimpleTargetFinder.GetTarget("SisterRoomController_Talk").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN );
                SimpleTargetFinder.GetTarget("SisterRoomController_Talk").SetActive(false);
                E.SetOnClick( ()=>{
                    AudioManager.Shared.Play("SND_MESSAGE_CHECK");
                    LearnSistroom1_3();
                });
            }
        }

        /// <summary>
        /// The same switch-on, read, switch-off pattern as LearnSistroom1_2, but here it is used on
        /// the room's exit target once the second dialogue has closed.
        /// </summary>
        void LearnSistroom1_3(){
            OnDialogueEvent( "DIALOGUES_TUTORIAL_SIS_ROOM_2", ()=>{
                MetaTutorialEventBox E = GetEventBox();

                SimpleTargetFinder.GetTarget("SisterRoomController").SetActive(true);
                E.SetEventBox( SimpleTargetFinder.GetTarget("SisterRoomController").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN );
                SimpleTargetFinder.GetTarget("SisterRoomController").SetActive(false);
                E.SetOnClick( ()=>{
                    AudioManager.Shared.Play("SND_MESSAGE_CANCEL");
                    // The room is closed before the network call. The unlock check and the sister
                    // room unlock popup wait for the NetRequest_SetPlayerCutscene callback, so
                    // contents are rechecked only after progress has been sent.
                    SimpleTargetFinder.GetFinder("SisterRoomController").GetComponent<SisterRoomController>().Exit();
                    NetRequest_SetPlayerCutscene( _cutsceneID, ()=>{
                        LobbyUnlockChecker.Inst.CheckUnlockContents();
                        CreatePopup( "TEXT_UNLOCK_TITLE", "TEXT_UNLOCK_SISROOM", ()=>{
                            OnFinished();
                        } );
                    } );
                });
            });
        }
        #endregion

        #region StartSetting2
        void StartSetting2(){
            // The next step is stored in _onEnterStag before GoToPartySelect is called, so the
            // field is already set when party selection begins.
            _onEnterStag = this.StartSetting2_01;
            GoToPartySelect();
        }
        void StartSetting2_01(){
            OnDialogueEvent( "DIALOGUES_TUTO_SETTING_2_1", this.Setting2_02 );
        }
        /// <summary>
        /// Re-entrant step that Setting2_02 calls on itself. If CHA_AR_2_1 is missing from the
        /// party selection, or the unit info is already selected, it records the cutscene and
        /// finishes. Otherwise it guides one selection touch.
        /// </summary>
        void Setting2_02(){
            if( PartySelectUI.Shared.FindCharacter("CHA_AR_2_1") == false ){
                NetRequest_SetPlayerCutscene( _cutsceneID, ()=>{
                    OnFinished();
                });
                return;
            }
			
            // U is fetched before the branch so that IsSelected can be tested. The playable branch
            // fetches it again after FindLongRangeSelectedItem.
            var U = SimpleTargetFinder.GetFinder("PartySelectUIUnitInfo").GetComponent<PartySelectUIUnitInfo>();
			if( U.IsSelected == false ){
                // When the party is playable, the click selects the unit and then, after 0.5,
                // calls Setting2_02 again. That second pass normally sees IsSelected true and
                // takes the finishing branch.
                if( PartySelectUI.Shared.IsPlayable ){
                    // FindLongRangeSelectedItem can change which object the
                    // "PartySelectUIUnitInfo" finder returns, so U is reassigned before the click
                    // lambda captures it.
                    PartySelectUI.Shared.FindLongRangeSelectedItem();
                    U = SimpleTargetFinder.GetFinder("PartySelectUIUnitInfo").GetComponent<PartySelectUIUnitInfo>();

                    MetaTutorialEventBox E = GetEventBox();
                    E.SetEventBox( SimpleTargetFinder.GetTarget("PartySelectUIUnitInfo").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN );
                    E.SetOnClick( ()=>{
                        U.SendMessage("BtnSelected");
                        tk2dUIManager.Instance.InputEnabled = false;
                        MuInterval.SetUnique( (runcount)=>{
                            tk2dUIManager.Instance.InputEnabled = true;
                            Setting2_02();
                        }, 0.5f );
                    });
                }else{
                    // When the party is not playable, selecting the unit leads straight to
                    // GameStart_LastStep(true) after 0.5, with no recheck and no cutscene request
                    // in this method.
                    MetaTutorialEventBox E = GetEventBox();
                    E.SetEventBox( SimpleTargetFinder.GetTarget("PartySelectUIUnitInfo").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN );
                    E.SetOnClick( ()=>{
                        U.SendMessage("BtnSelected");
                        tk2dUIManager.Instance.InputEnabled = false;
                        MuInterval.SetUnique( (runcount)=>{
                            tk2dUIManager.Instance.InputEnabled = true;
                            this.GameStart_LastStep(true);
                        }, 0.5f );
                    });
                }
            }else{
                NetRequest_SetPlayerCutscene( _cutsceneID, ()=>{
                    OnFinished();
                });
            }
        }
        #endregion

        #region StartUnitTraining
        /// <summary>
        /// The unit training tutorial starts with the first grade-up dialogue and then moves to the
        /// unit management screen.
        /// </summary>
        void StartUnitTraining(){
            OnDialogueEvent( "DIALOGUES_TUTORIAL_GRADEUP_1_1", ()=>{
                this.UnitTraining_00();
            });
        }
        void UnitTraining_00(){
            // The callback runs once the lobby has switched to unit management. It focuses the
            // list on CHA_AR_2_1 and locks input for 0.5 while the list settles.
            LobbyUIManager.Shared.tk2dEvent_UnitManage( ()=>{
                PartyManageUIManager.Shared.FindTutorialCharacter( "CHA_AR_2_1" );
                tk2dUIManager.Instance.InputEnabled = false;
                MuInterval.SetUnique( (runcount)=>{
                    PartyLayoutItem UNIT = SimpleTargetFinder.GetFinder("PartyUnit").GetComponent<PartyLayoutItem>();
                    // The unit's key is added to the old list and its new label is hidden, so the
                    // unit no longer shows as new after the tutorial has opened it.
                    LocalNewController.Shared.AddOldList( LocalNewController.NewType.Unit, new string[]{ UNIT.UnitDefinition.key } );
                    UNIT.goNewLabel.gameObject.SetActive(false);
                    // The definition is reloaded from LocalDatabase by the same key before it is
                    // handed to the UnitInfo popup. The popup therefore gets the database's copy
                    // rather than the list item's.
                    UNIT.UnitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(UNIT.UnitDefinition.key);
                    var UNIT_INFO = PopupUIManager.Shared.CreatePopup( PopupType.UnitInfo, false ).GetComponent<UnitInfo>();
                    UNIT_INFO.SetInfo( UNIT.UnitDefinition );
                    tk2dUIManager.Instance.InputEnabled = true;
                    OnDialogueEvent( "DIALOGUES_TUTORIAL_GRADEUP_2_1", ()=>{
                        MetaTutorialEventBox E = GetEventBox();
                        E.SetEventBox( SimpleTargetFinder.GetTarget("UnitInfo_Training").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN );
                        E.SetOnClick( ()=>{
                            AudioManager.Shared.Play("SND_MESSAGE_CHECK");
                            // Opens the training screen on the popup before UnitTraining_01 starts
                            // the next dialogue. The two calls must stay in this order.
                            UNIT_INFO.tk2dEvent_Trainning();
                            this.UnitTraining_01();
                        });
                    });
                }, 0.5f );
            });
        }
        void UnitTraining_01(){
            OnDialogueEvent( "DIALOGUES_TUTORIAL_GRADEUP_2_2", ()=>{
                var POPUP = SimpleTargetFinder.GetFinder("UnitTrainUIManager_Train").GetComponent<UnitTrainUIManager>();
                // Moves the training list to the BREAD_EXP_03 item, so the "WeaponItem_Train"
                // target highlighted next is that item.
                POPUP.FindTutorialTarget( "BREAD_EXP_03" );
                MetaTutorialEventBox E = GetEventBox();
                E.SetEventBox( SimpleTargetFinder.GetTarget("WeaponItem_Train").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN );
                E.SetOnClick( ()=>{
                    AudioManager.Shared.Play("SND_MESSAGE_CHECK");
                    var WEAPON = SimpleTargetFinder.GetFinder("WeaponItem_Train").GetComponent<WeaponItem_UnitTrain>();
                    WEAPON.tk2dEvent_Select();
                    this.UnitTraining_02();
                });
            });
        }
        /// <summary>
        /// Waits for a touch on the training start button. The training request itself takes
        /// _cutsceneID, so this chain records progress through the popup and does not call
        /// NetRequest_SetPlayerCutscene.
        /// </summary>
        void UnitTraining_02(){
            MetaTutorialEventBox E = GetEventBox();
            E.SetEventBox( SimpleTargetFinder.GetTarget("UnitTrainUIManager_Train").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN );
            E.SetOnClick( ()=>{
                AudioManager.Shared.Play("SND_MESSAGE_CHECK");
                var POPUP = SimpleTargetFinder.GetFinder("UnitTrainUIManager_Train").GetComponent<UnitTrainUIManager>();
                POPUP.tk2dEvent_StartTrainingForTuto( _cutsceneID );
                // There are two exits. Confirming the result continues straight into the upgrade
                // tutorial through UnitUpgrade_01. The plain result delegate re-enables input and
                // finishes. Input stays locked until one of them fires.
                POPUP.OnResultConfirmDelegate = this.UnitUpgrade_01;
                tk2dUIManager.Instance.InputEnabled = false;
                POPUP.OnResultDelegate = ()=>{
                    tk2dUIManager.Instance.InputEnabled = true;
                    OnFinished();
                };
            });
        }
        #endregion

        #region StartUnitUpgrade
        /// <summary>
        /// Entry point for the upgrade tutorial, with two cases. If the training confirm popup and
        /// its manager still exist, the guide points at the confirm button. Otherwise the unit info
        /// popup is rebuilt from the lobby and the chain jumps to UnitUpgrade_02.
        /// </summary>
        void StartUnitUpgrade(){
            if( SimpleTargetFinder.GetTarget("TrainConfirmUI") != null &&
                SimpleTargetFinder.GetFinder( "UnitTrainUIManager" ) != null ){
                MetaTutorialEventBox E = GetEventBox();
                // This overload adds a flag and a second renderer, taken from the _BG target, next
                // to the confirm button. Every confirm-style step in this file uses it, except
                // SkillEquip_04.
                E.SetEventBox( SimpleTargetFinder.GetTarget( "TrainConfirmUI").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, SimpleTargetFinder.GetTarget("TrainConfirmUI_BG").renderer );
                E.SetOnClick( ()=>{
                    AudioManager.Shared.Play("SND_MESSAGE_CANCEL");
                    var POPUP = SimpleTargetFinder.GetFinder("TrainConfirmUI").GetComponent<TrainConfirmUI>();
                    // The click only confirms the training popup, and no next step is called here.
                    POPUP.tk2dEvent_Confirm();
                });
            }else{
                tk2dUIManager.Instance.InputEnabled = false;
                // Rebuilds the same state as UnitTraining_00: focus on CHA_AR_2_1, mark the unit
                // as old, reload its definition and open UnitInfo. Unlike UnitTraining_00 there is
                // no 0.5 delay before the popup.
                LobbyUIManager.Shared.tk2dEvent_UnitManage( ()=>{
                    tk2dUIManager.Instance.InputEnabled = true;
                    PartyManageUIManager.Shared.FindTutorialCharacter( "CHA_AR_2_1" );
                    PartyLayoutItem UNIT = SimpleTargetFinder.GetFinder("PartyUnit").GetComponent<PartyLayoutItem>();
                    UNIT.goNewLabel.gameObject.SetActive(false);
                    UNIT.UnitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(UNIT.UnitDefinition.key);
                    var UNIT_INFO = PopupUIManager.Shared.CreatePopup( PopupType.UnitInfo, false ).GetComponent<UnitInfo>();

                    LocalNewController.Shared.AddOldList( LocalNewController.NewType.Unit, new string[]{ UNIT.UnitDefinition.key } );
                    UNIT_INFO.SetInfo( UNIT.UnitDefinition );
                    UnitUpgrade_02();
                });
            }
        }
        /// <summary>
        /// Reached through OnResultConfirmDelegate from UnitTraining_02. It re-enables the input
        /// that UnitTraining_02 locked before the dialogue runs.
        /// </summary>
        void UnitUpgrade_01(){
            tk2dUIManager.Instance.InputEnabled = true;
            OnDialogueEvent( "DIALOGUES_TUTORIAL_GRADEUP_2_3", ()=>{
                var POPUP = SimpleTargetFinder.GetFinder("UnitTrainUIManager").GetComponent<UnitTrainUIManager>();
                MetaTutorialEventBox E = GetEventBox();
                E.SetEventBox( SimpleTargetFinder.GetTarget("UnitTrainUIManager").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN );
                E.SetOnClick( ()=>{
                    // The training manager is closed before UnitUpgrade_02, so the honor bar
                    // highlighted there is not behind the training popup.
                    POPUP.Exit();
                    AudioManager.Shared.Play("SND_MESSAGE_CANCEL");
                    UnitUpgrade_02();
                });
            });
        }
        void UnitUpgrade_02(){
            OnDialogueEvent( "DIALOGUES_TUTORIAL_GRADEUP_2_4", ()=>{
                MetaTutorialEventBox E = GetEventBox();
                // This is the only step in the file that uses TOUCH_FINGER_UP for the guide on the
                // player bar's honor entry.
                E.SetEventBox( SimpleTargetFinder.GetTarget("PlayerInfoBar_Honor").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_UP );
                E.SetOnClick( ()=>{
                    AudioManager.Shared.Play("SND_MESSAGE_CHECK");
                    PlayerInfoBar.Shared.OpenHonor();
                    tk2dUIManager.Instance.InputEnabled = false;
                    // The 1.5 delay gives the honor panel time to open before the next dialogue.
                    // UnitUpgrade_03 then targets "HonorEarnHelpUI", which must exist by then.
                    MuInterval.SetUnique( (runcount)=>{
                        tk2dUIManager.Instance.InputEnabled = true;
                        OnDialogueEvent( "DIALOGUES_TUTORIAL_GRADEUP_2_5", this.UnitUpgrade_03 );
                    }, 1.5f );
                });
            });
        }
        void UnitUpgrade_03(){
            MetaTutorialEventBox E = GetEventBox();
            E.SetEventBox( SimpleTargetFinder.GetTarget("HonorEarnHelpUI").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN );
            E.SetOnClick( ()=>{
                AudioManager.Shared.Play("SND_MESSAGE_CANCEL");
                SimpleTargetFinder.GetFinder("HonorEarnHelpUI").GetComponent<HonorEarnHelpUI>().Exit();
                OnDialogueEvent( "DIALOGUES_TUTORIAL_GRADEUP_2_6", ()=>{
                    MetaTutorialEventBox E2 = GetEventBox();
                    E2.SetEventBox( SimpleTargetFinder.GetTarget("UnitInfo_Upgrade").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN );
                    E2.SetOnClick( ()=>{
                        AudioManager.Shared.Play("SND_MESSAGE_CHECK");
                        // Opens the upgrade screen on the UnitInfo popup before UnitUpgrade_04
                        // looks for "UnitUpgradeUI_Confirm".
                        SimpleTargetFinder.GetFinder("UnitInfo").GetComponent<UnitInfo>().tk2dEvent_UpgradeForTuto();
                        this.UnitUpgrade_04();
                    });
                }, true );
            });
        }
        void UnitUpgrade_04(){
            MetaTutorialEventBox E = GetEventBox();
            E.SetEventBox( SimpleTargetFinder.GetTarget("UnitUpgradeUI_Confirm").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, SimpleTargetFinder.GetTarget("UnitUpgradeUI_Confirm_BG").renderer );
            E.SetOnClick( ()=>{
                AudioManager.Shared.Play("SND_MESSAGE_CHECK");
                tk2dUIManager.Instance.InputEnabled = false;
                var POPUP = SimpleTargetFinder.GetFinder("UnitUpgradeUI_Confirm").GetComponent<UnitUpgradeUI>();
                // Both delegates are set before tk2dEvent_ConfirmForTuto runs, so either outcome
                // can reach its step. UnitUpgrade_05 handles the finished upgrade and
                // UnitUpgrade_06 handles the popup exiting.
                POPUP.OnUpgradeFinishedDelegate = this.UnitUpgrade_05;
                POPUP.OnPopupExitDelegate = this.UnitUpgrade_06;
                POPUP.tk2dEvent_ConfirmForTuto();
                // Records the cutscene with no callback. The chain goes on through the delegates
                // above and not through this request.
                NetRequest_SetPlayerCutscene( _cutsceneID, null, true );
            });
        }
        void UnitUpgrade_05(string key){
            // Re-enables the input that UnitUpgrade_04 locked, then guides the touches on the
            // upgrade result confirm and on the skill reward popup.
            tk2dUIManager.Instance.InputEnabled = true;
            MetaTutorialEventBox E = GetEventBox();
            E.SetEventBox( SimpleTargetFinder.GetTarget("UnitUpgradeConfirmUI_Confirm").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, SimpleTargetFinder.GetTarget("UnitUpgradeConfirmUI_Confirm_BG").renderer );
            E.SetOnClick( ()=>{
                AudioManager.Shared.Play("SND_MESSAGE_CHECK");
                SimpleTargetFinder.GetFinder("UnitUpgradeConfirmUI_Confirm").GetComponent<UnitUpgradeConfirmUI>().Exit();
                OnDialogueEvent( "DIALOGUES_TUTORIAL_GRADEUP_2_7", ()=>{
                    tk2dUIManager.Instance.InputEnabled = false;
                    // The 0.5 delay is for the skill reward popup to appear. Its click only closes
                    // it, and this method starts no further step itself.
                    MuInterval.SetUnique( (runcount)=>{
                        tk2dUIManager.Instance.InputEnabled = true;
                        MetaTutorialEventBox E2 = GetEventBox();
                        E2.SetEventBox( SimpleTargetFinder.GetTarget("UnitUpgradeRewardSkillUI_Confirm").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN );
                        E2.SetOnClick( ()=>{
                            AudioManager.Shared.Play("SND_MESSAGE_CANCEL");
                            SimpleTargetFinder.GetFinder("UnitUpgradeRewardSkillUI_Confirm").GetComponent<UnitUpgradeRewardSkillUI>().Exit();
                        });
                    }, 0.5f );
                });
            });
        }
        /// <summary>
        /// Called through OnPopupExitDelegate. It also re-enables input before pointing the guide
        /// at the UnitInfo popup.
        /// </summary>
        void UnitUpgrade_06(){
            tk2dUIManager.Instance.InputEnabled = true;
            MetaTutorialEventBox E = GetEventBox();
            E.SetEventBox( SimpleTargetFinder.GetTarget("UnitInfo").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN );
            E.SetOnClick( ()=>{
                AudioManager.Shared.Play("SND_MESSAGE_CANCEL");
                SimpleTargetFinder.GetFinder("UnitInfo").GetComponent<UnitInfo>().Exit();
                UnitUpgrade_07();
            });
        }
        /// <summary>
        /// Last step of the upgrade chain. It leaves party management and finishes, and it does not
        /// call NetRequest_SetPlayerCutscene because UnitUpgrade_04 already did.
        /// </summary>
        void UnitUpgrade_07(){
            tk2dUIManager.Instance.InputEnabled = true;
            MetaTutorialEventBox E = GetEventBox();
            E.SetEventBox( SimpleTargetFinder.GetTarget("Party_Exit").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN );
            E.SetOnClick( ()=>{
                AudioManager.Shared.Play("SND_MESSAGE_CANCEL");
                PartyManageUIManager.Shared.tk2dEvent_Exit();
                OnFinished();
            });
        }
        #endregion

        #region ContentStart
        /// <summary>
        /// Records the cutscene, then shows the shop unlock popup and then the weapon unlock popup,
        /// one after the other.
        /// </summary>
        void ContentStart(){
            OnDialogueEvent( "DIALOGUES_TUTORIAL_CONTENTST_1", ()=>{
                NetRequest_SetPlayerCutscene( _cutsceneID, ()=>{
                    CreatePopup( "TEXT_UNLOCK_TITLE", "TEXT_UNLOCK_SHOP", ()=>{
                        CreatePopup( "TEXT_UNLOCK_TITLE", "TEXT_UNLOCK_WEAPON", ()=>{
                            OnFinished();
                            // OnFinished runs first. The lobby is told the tutorial has ended only
                            // when a LobbyUIManager instance exists, so this step also works
                            // outside the lobby.
                            if( LobbyUIManager.Shared != null ){
                                LobbyUIManager.Shared.OnTutoFinished();
                            }
                        } );
                    } );
                } );
            });
        }
        #endregion

        #region ContentEnd
        /// <summary>
        /// The closing content tutorial is one dialogue followed by the cutscene record and
        /// OnFinished, with no unlock popup.
        /// </summary>
        void ContentEnd(){
            OnDialogueEvent( "DIALOGUES_TUTORIAL_CONTENTST_END_1", ()=>{
                NetRequest_SetPlayerCutscene( _cutsceneID, ()=>{
                    OnFinished();
                } );
            });
        }
        #endregion

        #region LearnWeapon
        void LearnWeaponStart(){
            // Sets the forge unlock flag before the lobby moves to weapon management. Input stays
            // off until that transition's callback runs.
            LobbyUnlockChecker.Inst.OnForge = true;

            tk2dUIManager.Instance.InputEnabled = false;
            LobbyUIManager.Shared.tk2dEvent_WeaponManage_ForTuto(()=>{
                tk2dUIManager.Instance.InputEnabled = true;

                MetaTutorialEventBox E = GetEventBox();
                E.SetEventBox( SimpleTargetFinder.GetTarget("Forge").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN );
                E.SetOnClick( ()=>{
                    AudioManager.Shared.Play("SND_MESSAGE_CHECK");
                    // The popup is created on click, and the 1.0 delay lets it appear before the
                    // dialogue. LearnWeapon1 then targets "WeaponManageUI".
                    PopupUIManager.Shared.CreatePopup( PopupType.WeaponManageUI, false );

                    tk2dUIManager.Instance.InputEnabled = false;
                    MuInterval.SetUnique( (runcount)=>{
                        tk2dUIManager.Instance.InputEnabled = true;
                        OnDialogueEvent( "DIALOGUES_TUTORIAL_WEAPON_1", this.LearnWeapon1 );
                    }, 1.0f );
                });
            });
        }

        void LearnWeapon1(){
            MetaTutorialEventBox E = GetEventBox();
            E.SetEventBox( SimpleTargetFinder.GetTarget("WeaponManageUI").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN );
            E.SetOnClick( ()=>{
                AudioManager.Shared.Play("SND_MESSAGE_CANCEL");
                // Closes weapon management before the cutscene record is sent.
                SimpleTargetFinder.GetFinder("WeaponManageUI").GetComponent<WeaponManageUI>().Exit();

                NetRequest_SetPlayerCutscene( _cutsceneID, ()=>{
                    CreatePopup( "TEXT_UNLOCK_TITLE", "TEXT_UNLOCK_WEAPON", ()=>{
                        OnFinished();
                    } );
                    // Runs right after CreatePopup is called, inside the network callback, so
                    // contents are rechecked without waiting for the unlock popup to close.
                    LobbyUnlockChecker.Inst.CheckUnlockContents();
                } );
            });
        }
        #endregion

        #region StartSkillEquip
        void StartSkillEquip(){
            // Sets the rune unlock flag before the first dialogue, so the rune lobby entry the
            // next step opens is already flagged.
            LobbyUnlockChecker.Inst.OnRune = true;
            
            OnDialogueEvent( "DIALOGUES_TUTORIAL_SKILL_EQUIP_1", ()=>{
                tk2dUIManager.Instance.InputEnabled = false;
                LobbyUIManager.Shared.tk2dEvent_Rune_ForTuto(()=>{
                    tk2dUIManager.Instance.InputEnabled = true;
                    MetaTutorialEventBox E = GetEventBox();
                    E.SetEventBox( SimpleTargetFinder.GetTarget("Rune").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN );
                    E.SetOnClick( ()=>{
                        AudioManager.Shared.Play("SND_MESSAGE_CHECK");
                        // The passive skill collection data is refreshed before the rune popup is
                        // created, so the popup is built from the refreshed data.
                        PassiveSkillDefinition.RefreshCollectionData();
                        var RUNE = PopupUIManager.Shared.CreatePopup( PopupType.Rune, false ).GetComponent<RuneUIController>();

                        tk2dUIManager.Instance.InputEnabled = false;
                        MuInterval.SetUnique( (runcount)=>{
                            // After 1.0 the rune screen picks a grade 3 unit, and the unit view
                            // gets an OnClick message as if the player had tapped it.
                            RUNE.FindTutorialUnit_Grade(3);
                            SimpleTargetFinder.GetFinder("Rune_UnitView").SendMessage("OnClick");
							
                            tk2dUIManager.Instance.InputEnabled = true;
                            OnDialogueEvent( "DIALOGUES_TUTORIAL_SKILL_EQUIP_2", SkillEquip_01 );
                        }, 1.0f );
                    });
                });
            });
        }

        void SkillEquip_01(){
            // Moves the rune list so that its first rune is the "Rune_ItemView" target highlighted
            // below.
            RuneUIController.Inst.FindTutorialRune_FirstRune();
            MetaTutorialEventBox E = GetEventBox();
            E.SetEventBox( SimpleTargetFinder.GetTarget("Rune_ItemView").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN );
            E.SetOnClick( ()=>{
				var R = SimpleTargetFinder.GetFinder("Rune_ItemView").GetComponent<Rune_ItemView>();
                // SendMessage calls OnToggle on the item view at once. The 0.5 delay that follows
                // is for the equip option to appear before SkillEquip_02 looks for
                // "Rune_ItemView_Equip".
                R.SendMessage("OnToggle");
                AudioManager.Shared.Play("SND_MESSAGE_SWITCH");

                tk2dUIManager.Instance.InputEnabled = false;
                MuInterval.SetUnique( (runcount)=>{
                    tk2dUIManager.Instance.InputEnabled = true;
                    OnDialogueEvent( "DIALOGUES_TUTORIAL_SKILL_EQUIP_3", SkillEquip_02, true );
                }, 0.5f );
            });
        }

        void SkillEquip_02(){
            MetaTutorialEventBox E = GetEventBox();
            E.SetEventBox( SimpleTargetFinder.GetTarget("Rune_ItemView_Equip").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, true, SimpleTargetFinder.GetTarget("Rune_ItemView_Equip_BG").renderer );
            E.SetOnClick( ()=>{
                // OnRequestSetRune is assigned before OnEquip is sent, so the cutscene is recorded
                // when the rune controller calls it. The request passes no callback and false.
                RuneUIController.Inst.OnRequestSetRune = ()=>{
                    NetRequest_SetPlayerCutscene( _cutsceneID, null, false );
                };
                var R = SimpleTargetFinder.GetFinder("Rune_ItemView_Equip").GetComponent<Rune_ItemView>();
                R.SendMessage("OnEquip");
                // OnRuneEffectFinished is set before SkillEquip_03, so the chain moves to
                // SkillEquip_04 when the lobby calls it, whether or not a confirm box appeared.
                LobbyUIManager.Shared.OnRuneEffectFinished = SkillEquip_04;
                // OnEquip has already run through SendMessage at this point, so any OK/Cancel box
                // it opened exists when SkillEquip_03 checks for it.
                this.SkillEquip_03();
            });
        }

        void SkillEquip_03(){
            // When no OK/Cancel box is present, this step sets no event box and the chain waits
            // for OnRuneEffectFinished. When the box is present, the click forces OK.
            if( SimpleTargetFinder.GetTarget("SimpleMessageBoxPopup_OK_Cancel_OK") != null ){
                MetaTutorialEventBox E = GetEventBox();
                E.SetEventBox( SimpleTargetFinder.GetTarget("SimpleMessageBoxPopup_OK_Cancel_OK").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN );
                E.SetOnClick( ()=>{
                    var C = SimpleTargetFinder.GetFinder("SimpleMessageBoxPopup_OK_Cancel_OK").GetComponent<SimpleMessageBoxPopup>();
                    C.ForceOK();
                });
            }
        }

        void SkillEquip_04(){
            MetaTutorialEventBox E = GetEventBox();
            // This call alone passes false as the third argument and no _BG renderer. The guide
            // points at the "Confirm" target, while the click closes the
            // "LearnRuneConfirmUI_Confirm" component.
            E.SetEventBox( SimpleTargetFinder.GetTarget("Confirm").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN, false );
            E.SetOnClick( ()=>{
				var C = SimpleTargetFinder.GetFinder("LearnRuneConfirmUI_Confirm").GetComponent<LearnRuneConfirmUI>();
                C.Exit();
                OnDialogueEvent( "DIALOGUES_TUTORIAL_SKILL_EQUIP_4", SkillEquip_05 );
            });
        }

        void SkillEquip_05(){
            MetaTutorialEventBox E = GetEventBox();
            E.SetEventBox( SimpleTargetFinder.GetTarget("RuneUIController").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN );
            E.SetOnClick( ()=>{
                AudioManager.Shared.Play("SND_MESSAGE_CANCEL");
                // The rune screen is closed before the last dialogue. The unlock popup's close
                // then runs OnFinished, and CheckUnlockContents runs right after the popup is
                // created.
                RuneUIController.Inst.Exit();
                OnDialogueEvent( "DIALOGUES_TUTORIAL_SKILL_EQUIP_5", ()=>{
                    CreatePopup( "TEXT_UNLOCK_TITLE", "TEXT_UNLOCK_RUNE", OnFinished );
                    LobbyUnlockChecker.Inst.CheckUnlockContents();
                });
            });
        }
        #endregion

        #region StartShopGacha
        /// <summary>
        /// The shop gacha tutorial goes straight to ShopGacha_01, with no dialogue, input lock or
        /// flag set here.
        /// </summary>
        void StartShopGacha(){
            this.ShopGacha_01();
        }
        #endregion
    }
}
