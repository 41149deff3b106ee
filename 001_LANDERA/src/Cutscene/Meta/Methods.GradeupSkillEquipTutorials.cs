/*
 * Scripted tutorial sequences for training, selling a unit, grade-up, skill equip, party set-up
 * and weapon remodel, each built as a chain of step methods. A typical step places a highlight box
 * from GetEventBox over a UI target found by key through SimpleTargetFinder, and the box's click
 * handler performs the real UI action itself and then calls the next step. Dialogue steps continue
 * through OnDialogueEvent callbacks, and other steps wait on callbacks set on UI managers or on
 * MuInterval timers. The input flag on tk2dUIManager.Instance is global: a step that turns it off
 * relies on a later callback or timer to turn it back on. Progress is recorded with
 * NetRequest_SetPlayerCutscene(_cutsceneID), and most chains end with OnFinished.
 */
using UnityEngine;

namespace Cutscene.Meta {
	public partial class Methods
	{
		/// <summary>
		/// Runs after the first training dialogue. FindTutorialTarget("BREAD_EXP_03") is called on
		/// the train UI before the box is placed on the WeaponItem_Train target, so that lookup
		/// happens only after the train UI has acted on that key. Clicking the box selects the item
		/// and hands control to TutoTrain01_03.
		/// </summary>
		void TutoTrain01_02()
		{
			this.OnDialogueEvent("DIALOGUES_TUTO_TRAIN_1_2", delegate {
				UnitTrainUIManager trainUI = SimpleTargetFinder.GetFinder("UnitTrainUIManager_Train").GetComponent<UnitTrainUIManager>();
				trainUI.FindTutorialTarget("BREAD_EXP_03");
				MetaTutorialEventBox eventBox = GetEventBox();
				eventBox.SetEventBox(SimpleTargetFinder.GetTarget("WeaponItem_Train").renderer);
				eventBox.SetOnClick(delegate {
					AudioManager.Shared.Play("SND_MESSAGE_CHECK");
					WeaponItem_UnitTrain weaponItem = SimpleTargetFinder.GetFinder("WeaponItem_Train").GetComponent<WeaponItem_UnitTrain>();
					weaponItem.tk2dEvent_Select();
					TutoTrain01_03();
				});
			}, false);
			DM.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_4"));
		}

		/// <summary>
		/// Clicking the box starts training for this cutscene and switches input off. Input stays
		/// off until TutoTrain01_04 runs, which happens 0.5f after the train UI calls
		/// OnResultDelegate.
		/// </summary>
		void TutoTrain01_03()
		{
			MetaTutorialEventBox eventBox = GetEventBox();
			eventBox.SetEventBox(SimpleTargetFinder.GetTarget("UnitTrainUIManager_Train").renderer);
			eventBox.SetOnClick(delegate {
				AudioManager.Shared.Play("SND_MESSAGE_CHECK");
				UnitTrainUIManager trainUI = SimpleTargetFinder.GetFinder("UnitTrainUIManager_Train").GetComponent<UnitTrainUIManager>();
				trainUI.tk2dEvent_StartTrainingForTuto(_cutsceneID);
				tk2dUIManager.Instance.InputEnabled = false;

				// The result callback is set on the train UI instance, so it stays attached to
				// that instance after this step returns.
				trainUI.OnResultDelegate = delegate {
					MuInterval.SetUnique(delegate(int runcount) {
						TutoTrain01_04();
					}, 0.5f);
				};
			});
		}

		/// <summary>
		/// This turns input back on after it was switched off when training started in
		/// TutoTrain01_03; without this line the closing dialogue would open with input still
		/// disabled.
		/// </summary>
		void TutoTrain01_04()
		{
			tk2dUIManager.Instance.InputEnabled = true;

			this.OnDialogueEvent("DIALOGUES_TUTO_TRAIN_1_3", delegate {
				this.OnFinished();
			 }, false);
			DM.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_4"));
		}

		/// <summary>
		/// Starts the sell tutorial: a dialogue, then TutoReturn01_01.
		/// </summary>
		void Start_TutoReturn01()
		{
			this.OnDialogueEvent("DIALOGUES_TUTO_RETURN_1_1", delegate {
				TutoReturn01_01();
			 }, false);
			DM.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_5"));
		}

		void TutoReturn01_01()
		{
			// The callback runs once the unit-manage screen has opened. Input is switched off for
			// the 0.5f interval, and only after that is the sell button highlighted.
			LobbyUIManager.Shared.tk2dEvent_UnitManage(delegate {
				tk2dUIManager.Instance.InputEnabled = false;
				MuInterval.SetUnique(delegate(int runcount) {
					tk2dUIManager.Instance.InputEnabled = true;
					MetaTutorialEventBox eventBox = GetEventBox();
					eventBox.SetEventBox(SimpleTargetFinder.GetTarget("Party_UnitSell").renderer);
					eventBox.SetOnClick(delegate {
						// The party manager is switched into sell mode by SendMessage, before the
						// next step looks up the unit to sell.
						PartyManageUIManager.Shared.SendMessage("OnSellMode");
						AudioManager.Shared.Play("SND_MESSAGE_CHECK");

						TutoReturn01_02();
					});

				}, 0.5f);
			});
		}

		/// <summary>
		/// Finds "CHA_AR_2_1" first so that the "PartyUnit" target refers to that unit's item.
		/// Clicking turns the item's sell toggle on, then a second box covers the confirm button.
		/// </summary>
		void TutoReturn01_02()
		{
			PartyManageUIManager.Shared.FindTutorialCharacter("CHA_AR_2_1");
			MetaTutorialEventBox eventBox = GetEventBox();
			eventBox.SetEventBox(SimpleTargetFinder.GetTarget("PartyUnit").renderer);

			eventBox.SetOnClick(delegate {
				SimpleTargetFinder.GetFinder("PartyUnit").GetComponent<PartyLayoutItem>().sellToggle.IsOn = true;

				GameObject confirmBtn = SimpleTargetFinder.GetTarget("Party_UnitSellConfirm");
				MetaTutorialEventBox eventBox2 = GetEventBox();
				// The box is placed on the button's upStateGO renderer, not on the button object
				// itself.
				eventBox2.SetEventBox(confirmBtn.GetComponent<tk2dUIUpDownButton>().upStateGO.renderer);

				eventBox2.SetOnClick(delegate {
					PartyManageUIManager.Shared.SendMessage("OnSellConfirm");
					NetRequest_SetPlayerCutscene(_cutsceneID);
					// Progress is requested before the sell reward is confirmed. The tutorial
					// finishes only when the party manager calls OnSellRewardConfirm.
					PartyManageUIManager.Shared.OnSellRewardConfirm = delegate {
						this.OnFinished();
					};
				});
			});
		}

		void Start_TutoGradeup01()
		{
			this.OnDialogueEvent("DIALOGUES_TUTO_GRADEUP_1_1", delegate {
				TutoGradeup01_01();
			 }, false);
			DM.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_5"));
		}

		/// <summary>
		/// The honor bar is highlighted with LOOK_FINGER_UP and no click handler, and input is off.
		/// The only way forward is the 2f timer, which turns input back on, closes the box with
		/// Exit and moves to TutoGradeup01_02.
		/// </summary>
		void TutoGradeup01_01()
		{
			LobbyUIManager.Shared.tk2dEvent_UnitManage(delegate {
				MetaTutorialEventBox eventBox = GetEventBox();
				eventBox.SetEventBox(SimpleTargetFinder.GetTarget("PlayerInfoBar_Honor").renderer, TutorialTouchGuide.ETYPE.LOOK_FINGER_UP);
				tk2dUIManager.Instance.InputEnabled = false;

				MuInterval.SetUnique(delegate(int runcount) {
					tk2dUIManager.Instance.InputEnabled = true;
					MetaTutorialEventBox eventBox2 = GetEventBox();
					eventBox2.Exit();

					TutoGradeup01_02();
				}, 2f);
			});
		}

		/// <summary>
		/// Finds "CHA_WA_2_6" so that "PartyUnit" resolves to that unit. Sending OnClick to its
		/// PartyLayoutItem is what the next step depends on, because that step targets
		/// "UnitInfo_Upgrade".
		/// </summary>
		void TutoGradeup01_02()
		{
			this.OnDialogueEvent("DIALOGUES_TUTO_GRADEUP_1_2", delegate {
				PartyManageUIManager.Shared.FindTutorialCharacter("CHA_WA_2_6");
				MetaTutorialEventBox eventBox = GetEventBox();
				eventBox.SetEventBox(SimpleTargetFinder.GetTarget("PartyUnit").renderer);

				eventBox.SetOnClick(delegate {
					SimpleTargetFinder.GetFinder("PartyUnit").GetComponent<PartyLayoutItem>().SendMessage("OnClick");
					TutoGradeup01_03();
				});
			 }, false);
			DM.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_5"));
		}

		/// <summary>
		/// After the dialogue, the upgrade button is highlighted. Clicking it calls the unit info's
		/// tutorial upgrade entry and goes straight to TutoGradeup01_04.
		/// </summary>
		void TutoGradeup01_03()
		{
			this.OnDialogueEvent("DIALOGUES_TUTO_GRADEUP_1_3", delegate {
				MetaTutorialEventBox eventBox = GetEventBox();
				eventBox.SetEventBox(SimpleTargetFinder.GetTarget("UnitInfo_Upgrade").renderer);
				eventBox.SetOnClick(delegate {
					AudioManager.Shared.Play("SND_MESSAGE_CHECK");
					SimpleTargetFinder.GetFinder("UnitInfo").GetComponent<UnitInfo>().tk2dEvent_UpgradeForTuto();

					TutoGradeup01_04();
				});
			}, false);
			DM.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_5"));
		}

		/// <summary>
		/// The confirm button is highlighted together with a separate background renderer. On
		/// click, input is switched off and both result callbacks are set before
		/// tk2dEvent_ConfirmForTuto is called, so neither callback can be missed. Either
		/// TutoGradeup01_05 or TutoGradeup01_06 turns input back on.
		/// </summary>
		void TutoGradeup01_04()
		{
			MetaTutorialEventBox eventBox = GetEventBox();
			eventBox.SetEventBox(SimpleTargetFinder.GetTarget("UnitUpgradeUI_Confirm").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN,
				true, SimpleTargetFinder.GetTarget("UnitUpgradeUI_Confirm_BG").renderer);

			eventBox.SetOnClick(delegate {
				AudioManager.Shared.Play("SND_MESSAGE_CHECK");
				tk2dUIManager.Instance.InputEnabled = false;
				UnitUpgradeUI confirm = SimpleTargetFinder.GetFinder("UnitUpgradeUI_Confirm").GetComponent<UnitUpgradeUI>();
				confirm.OnUpgradeFinishedDelegate = TutoGradeup01_05;
				confirm.OnPopupExitDelegate = TutoGradeup01_06;
				confirm.tk2dEvent_ConfirmForTuto();

				// Progress is sent right after the upgrade request, before either callback has
				// fired, without a loading overlay of its own: both go in one batch, and an
				// overlay still counted for this one when the upgrade's answer opens the
				// promotion scene keeps the hero detail from being put aside under it.
				NetRequest_SetPlayerCutscene(_cutsceneID, null, false);
			});
		}

		/// <summary>
		/// Runs as the upgrade-finished callback and receives a string key. It turns input back on
		/// and walks the player through the confirm UI, a dialogue and then the reward-skill UI. No
		/// next step is called here: the chain goes on through TutoGradeup01_06, which is set as
		/// the popup-exit callback.
		/// </summary>
		void TutoGradeup01_05(string key)
		{
			tk2dUIManager.Instance.InputEnabled = true;

			MetaTutorialEventBox eventBox = GetEventBox();
			eventBox.SetEventBox(SimpleTargetFinder.GetTarget("UnitUpgradeConfirmUI_Confirm").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN,
				true, SimpleTargetFinder.GetTarget("UnitUpgradeConfirmUI_Confirm_BG").renderer);

			eventBox.SetOnClick(delegate {
				AudioManager.Shared.Play("SND_MESSAGE_CHECK");
				SimpleTargetFinder.GetFinder("UnitUpgradeConfirmUI_Confirm").GetComponent<UnitUpgradeConfirmUI>().Exit();

				this.OnDialogueEvent("DIALOGUES_TUTO_GRADEUP_1_4", delegate {
					tk2dUIManager.Instance.InputEnabled = false;

					// Input stays off for the 0.5f interval after the dialogue. Only then is the
					// reward-skill confirm button highlighted, and clicking it closes that UI.
					MuInterval.SetUnique(delegate(int runcount) {
						tk2dUIManager.Instance.InputEnabled = true;
						MetaTutorialEventBox rewardEventBox = GetEventBox();
						rewardEventBox.SetEventBox(SimpleTargetFinder.GetTarget("UnitUpgradeRewardSkillUI_Confirm").renderer);

						rewardEventBox.SetOnClick(delegate {
							AudioManager.Shared.Play("SND_MESSAGE_CANCEL");
							SimpleTargetFinder.GetFinder("UnitUpgradeRewardSkillUI_Confirm").GetComponent<UnitUpgradeRewardSkillUI>().Exit();
						});

					}, 0.5f);

				 }, false);

				DM.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_5"));
			});
		}

		/// <summary>
		/// Runs as the popup-exit callback set in TutoGradeup01_04. It turns input back on, then
		/// makes the player close the unit info screen before the party exit step.
		/// </summary>
		void TutoGradeup01_06()
		{
			tk2dUIManager.Instance.InputEnabled = true;

			MetaTutorialEventBox eventBox = GetEventBox();
			eventBox.SetEventBox(SimpleTargetFinder.GetTarget("UnitInfo").renderer);

			eventBox.SetOnClick(delegate {
				AudioManager.Shared.Play("SND_MESSAGE_CANCEL");
				SimpleTargetFinder.GetFinder("UnitInfo").GetComponent<UnitInfo>().Exit();

				TutoGradeup01_07();
			});
		}

		/// <summary>
		/// The last grade-up step. Clicking the exit target closes party management and then calls
		/// OnFinished.
		/// </summary>
		void TutoGradeup01_07()
		{
			tk2dUIManager.Instance.InputEnabled = true;

			MetaTutorialEventBox eventBox = GetEventBox();
			eventBox.SetEventBox(SimpleTargetFinder.GetTarget("Party_Exit").renderer);

			eventBox.SetOnClick(delegate {
				AudioManager.Shared.Play("SND_MESSAGE_CANCEL");
				PartyManageUIManager.Shared.tk2dEvent_Exit();

				this.OnFinished();
			});
		}

		/// <summary>
		/// OnRune is set on the unlock checker before anything else, so it is already on when the
		/// rune screen opens. After the dialogue, input is off until the tk2dEvent_Rune_ForTuto
		/// callback runs; that callback turns it back on and highlights the "Rune" target.
		/// </summary>
		void Start_TutoSkillEquip()
		{
			LobbyUnlockChecker.Inst.OnRune = true;
			this.OnDialogueEvent("DIALOGUES_TUTORIAL_SKILL_EQUIP_1", delegate {
				tk2dUIManager.Instance.InputEnabled = false;
				LobbyUIManager.Shared.tk2dEvent_Rune_ForTuto(delegate {
					tk2dUIManager.Instance.InputEnabled = true;
					MetaTutorialEventBox runeEventBox = GetEventBox();
					runeEventBox.SetEventBox(SimpleTargetFinder.GetTarget("Rune").renderer);

					runeEventBox.SetOnClick(delegate {
						AudioManager.Shared.Play("SND_MESSAGE_CHECK");
						// The passive skill collection is refreshed before the Rune popup is
						// created, so the popup is built after the refresh.
						PassiveSkillDefinition.RefreshCollectionData();
						PopupUIManager.Shared.CreatePopup(PopupType.Rune);

						TutoSkillEquip_01_new();
					});
				});
			 }, false);
			DM.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_5"));
		}

		/// <summary>
		/// Input is off for 0.5f so the newly created Rune popup can settle before the dialogue.
		/// The warrior tab is then highlighted. Clicking it sets the class toggle index to 1 and
		/// finds the first rune, waits another 0.5f with input off, and then opens dialogue 3,
		/// whose callback is TutoSkillEquip_02_new.
		/// </summary>
		void TutoSkillEquip_01_new()
		{
			tk2dUIManager.Instance.InputEnabled = false;

			MuInterval.SetUnique(delegate(int runcount) {
				tk2dUIManager.Instance.InputEnabled = true;
				this.OnDialogueEvent("DIALOGUES_TUTORIAL_SKILL_EQUIP_2", delegate {
					MetaTutorialEventBox eventBoxWarrior = GetEventBox();
					eventBoxWarrior.SetEventBox(SimpleTargetFinder.GetTarget("Rune_WarriorTab").renderer);

					eventBoxWarrior.SetOnClick(delegate {
						AudioManager.Shared.Play("SND_MESSAGE_CHECK");
						RuneUIController.Inst.ClassToggleGroup.SelectedIndex = 1;
						RuneUIController.Inst.FindTutorialRune_FirstRune();
						tk2dUIManager.Instance.InputEnabled = false;

						MuInterval.SetUnique(delegate(int runcount2) {
							tk2dUIManager.Instance.InputEnabled = true;
							this.OnDialogueEvent("DIALOGUES_TUTORIAL_SKILL_EQUIP_3", TutoSkillEquip_02_new, true);
							DM.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_5"));

						}, 0.5f);
					});

				}, false);
				DM.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_5"));

			}, 0.5f);
		}

		/// <summary>
		/// Clicking the highlighted rune item toggles it and then reads its SkillState. If the
		/// state is Upgradable, the upgrade button is highlighted. Its click sends OnUnlock and
		/// subscribes this same method to the static OnSkillUnlockPopupEvent, so the step runs
		/// again when that event fires. Any pass where the state is not Upgradable moves on to
		/// TutoSkillEquip_03_new. For example, a pass that finds Upgradable waits for the event,
		/// and a second pass that finds another state goes on to the next step.
		/// </summary>
		void TutoSkillEquip_02_new()
		{
			MetaTutorialEventBox eventBox = GetEventBox();
			eventBox.SetEventBox(SimpleTargetFinder.GetTarget("Rune_ItemView").renderer);

			eventBox.SetOnClick(delegate {
				Rune_ItemView itemScript = SimpleTargetFinder.GetFinder("Rune_ItemView").GetComponent<Rune_ItemView>();
				itemScript.SendMessage("OnToggle");
				AudioManager.Shared.Play("SND_MESSAGE_SWITCH");

				if (itemScript.SkillState == SimpleSkillInfo.ESKILL_STATE.Upgradable)
				{
					MetaTutorialEventBox eventBox2 = GetEventBox();
					eventBox2.SetEventBox(SimpleTargetFinder.GetTarget("Rune_ItemView_Upgrade").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN,
						true, SimpleTargetFinder.GetTarget("Rune_ItemView_Equip_BG").renderer);

					eventBox2.SetOnClick(delegate {
						itemScript.SendMessage("OnUnlock");
						LobbyUIManager.OnSkillUnlockPopupEvent += TutoSkillEquip_02_new;
					});
				}
				else
				{
					TutoSkillEquip_03_new();
				}
			});
		}

		/// <summary>
		/// Finds "CHA_WA_3_9" in the rune screen. The unit view is highlighted only while its
		/// toggle is off; if the toggle is already on, the step goes straight to
		/// TutoSkillEquip_04_new with no click.
		/// </summary>
		void TutoSkillEquip_03_new()
		{
			RuneUIController.Inst.FindTutorialUnit_Key("CHA_WA_3_9");
			tk2dUIToggleButton tk2dToggle = SimpleTargetFinder.GetFinder("Rune_UnitView").GetComponent<tk2dUIToggleButton>();
			if (!tk2dToggle.IsOn)
			{
				MetaTutorialEventBox eventBox = GetEventBox();
				eventBox.SetEventBox(SimpleTargetFinder.GetTarget("Rune_UnitView").renderer);

				eventBox.SetOnClick(delegate {
					AudioManager.Shared.Play("SND_MESSAGE_SWITCH");
					tk2dToggle.IsOn = true;

					TutoSkillEquip_04_new();
				});
			}
			else
			{
				TutoSkillEquip_04_new();
			}
		}

		/// <summary>
		/// On click, OnRequestSetRune is set before OnLearn_ForTuto so that progress is sent when
		/// the rune request is made. OnRuneEffectFinished is set to TutoSkillEquip_04 so the flow
		/// goes on after the rune effect. TutoSkillEquip_03 is then called to handle a confirm
		/// popup if one has appeared.
		/// </summary>
		void TutoSkillEquip_04_new()
		{
			MetaTutorialEventBox eventBox = GetEventBox();
			eventBox.SetEventBox(SimpleTargetFinder.GetTarget("Rune_ItemView_Equip").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN,
				true, SimpleTargetFinder.GetTarget("Rune_ItemView_Equip_BG").renderer);

			eventBox.SetOnClick(delegate {
				RuneUIController.Inst.OnRequestSetRune = delegate {
					NetRequest_SetPlayerCutscene(_cutsceneID);
				};
				RuneUIController.Inst.OnLearn_ForTuto();
				LobbyUIManager.Shared.OnRuneEffectFinished = TutoSkillEquip_04;

				TutoSkillEquip_03();
			});
		}

		void TutoSkillEquip_03()
		{
			// This acts only when an OK/Cancel message box is present; then its OK button is
			// highlighted and forced through ForceOK. If there is no such box, it does nothing,
			// and the flow waits for OnRuneEffectFinished.
			if (SimpleTargetFinder.GetTarget("SimpleMessageBoxPopup_OK_Cancel_OK") != null)
			{
				MetaTutorialEventBox eventBox = GetEventBox();
				eventBox.SetEventBox(SimpleTargetFinder.GetTarget("SimpleMessageBoxPopup_OK_Cancel_OK").renderer);

				eventBox.SetOnClick(delegate {
					SimpleMessageBoxPopup simpleConfirm = SimpleTargetFinder.GetFinder("SimpleMessageBoxPopup_OK_Cancel_OK").GetComponent<SimpleMessageBoxPopup>();

					simpleConfirm.ForceOK();
				});
			}
		}

		/// <summary>
		/// The box is placed on the "Confirm" target and passed false, with no background renderer,
		/// unlike the other TOUCH_FINGER_DOWN boxes. Clicking it closes the LearnRuneConfirmUI and
		/// opens dialogue 4, whose callback is TutoSkillEquip_05.
		/// </summary>
		void TutoSkillEquip_04()
		{
			MetaTutorialEventBox eventBox = GetEventBox();
			eventBox.SetEventBox(SimpleTargetFinder.GetTarget("Confirm").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN,
				false);

			eventBox.SetOnClick(delegate {
				SimpleTargetFinder.GetFinder("LearnRuneConfirmUI_Confirm").GetComponent<LearnRuneConfirmUI>().Exit();


				this.OnDialogueEvent("DIALOGUES_TUTORIAL_SKILL_EQUIP_4", TutoSkillEquip_05, false);
			});
		}

		/// <summary>
		/// Clicking the rune controller target closes the rune UI. After dialogue 5, an unlock
		/// popup is created with OnFinished as its callback, and unlock contents are checked right
		/// after the popup is created.
		/// </summary>
		void TutoSkillEquip_05()
		{
			MetaTutorialEventBox eventBox = GetEventBox();
			eventBox.SetEventBox(SimpleTargetFinder.GetTarget("RuneUIController").renderer);

			eventBox.SetOnClick(delegate {
				AudioManager.Shared.Play("SND_MESSAGE_CANCEL");
				RuneUIController.Inst.Exit();

				this.OnDialogueEvent("DIALOGUES_TUTORIAL_SKILL_EQUIP_5", delegate {

					CreatePopup("TEXT_UNLOCK_TITLE", "TEXT_UNLOCK_RUNE", this.OnFinished);
					LobbyUnlockChecker.Inst.CheckUnlockContents();

				}, false);
			});
		}

		void Start_TutoLeonSet()
		{
			TutoLeonSet_01();
		}

		/// <summary>
		/// Opens the first party dialogue, which continues in TutoLeonSet_02.
		/// </summary>
		void TutoLeonSet_01()
		{
			this.OnDialogueEvent("DIALOGUES_TUTO_LEON_SET_1", TutoLeonSet_02, false);
			DM.SetBookMark(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TUTORIAL_6"));
		}

		/// <summary>
		/// Finds "CHA_WA_3_9" each time it runs and checks whether that unit's item is selected.
		/// When IsPlayable is true, FindMeleeSelectedItem runs and item is fetched again, so the
		/// highlighted item is whichever item that search leaves as the target. Clicking it sends
		/// BtnSelected, and after 0.5f this method runs again to re-check "CHA_WA_3_9". When
		/// IsPlayable is false, the click selects the item but the timer only turns input back on.
		/// </summary>
		void TutoLeonSet_02()
		{
			PartySelectUI.Shared.FindCharacter("CHA_WA_3_9");
			PartySelectUIUnitInfo item = SimpleTargetFinder.GetFinder("PartySelectUIUnitInfo").GetComponent<PartySelectUIUnitInfo>();
			// Once the unit is in the party, the tutorial is recorded and finished.
			if (!item.IsSelected)
			{
				if (PartySelectUI.Shared.IsPlayable)
				{
					PartySelectUI.Shared.FindMeleeSelectedItem();
					item = SimpleTargetFinder.GetFinder("PartySelectUIUnitInfo").GetComponent<PartySelectUIUnitInfo>();
					MetaTutorialEventBox eventBox = GetEventBox();
					eventBox.SetEventBox(SimpleTargetFinder.GetTarget("PartySelectUIUnitInfo").renderer);

					eventBox.SetOnClick(delegate {
						item.SendMessage("BtnSelected");

						tk2dUIManager.Instance.InputEnabled = false;
						MuInterval.SetUnique(delegate(int runcount) {
							tk2dUIManager.Instance.InputEnabled = true;
							TutoLeonSet_02();

						}, 0.5f);
					});
				}
				else
				{
					MetaTutorialEventBox eventBox = GetEventBox();
					eventBox.SetEventBox(SimpleTargetFinder.GetTarget("PartySelectUIUnitInfo").renderer);

					eventBox.SetOnClick(delegate {
						item.SendMessage("BtnSelected");

						tk2dUIManager.Instance.InputEnabled = false;
						MuInterval.SetUnique(delegate(int runcount) {
							tk2dUIManager.Instance.InputEnabled = true;

						}, 0.5f);
					});
				}
			}
			else
			{
				// OnFinished is passed as the request's callback, so the tutorial finishes from
				// the network request's completion and not directly here.
				this.NetRequest_SetPlayerCutscene(_cutsceneID, this.OnFinished, true);
			}
		}

		/// <summary>
		/// This only creates the tutorial-complete popup.
		/// </summary>
		void Start_TutoComplete()
		{
			PopupUIManager.Shared.CreatePopup(PopupType.TutorialCompleteMessage);
		}

		/// <summary>
		/// OnForge is set before the dialogue. After the dialogue, input is off until the
		/// tk2dEvent_WeaponManage_ForTuto callback turns it back on and highlights "Forge".
		/// Clicking it creates the weapon manage popup, selects tab index 1, waits 0.5f with input
		/// off and then moves to TutoWeapon_01.
		/// </summary>
		void Start_TutoWeapon()
		{
			LobbyUnlockChecker.Inst.OnForge = true;
			this.OnDialogueEvent("DIALOGUES_TUTO_WEAPON_1", delegate {
				tk2dUIManager.Instance.InputEnabled = false;
				LobbyUIManager.Shared.tk2dEvent_WeaponManage_ForTuto(delegate {
					tk2dUIManager.Instance.InputEnabled = true;
					MetaTutorialEventBox eventBox = GetEventBox();
					eventBox.SetEventBox(SimpleTargetFinder.GetTarget("Forge").renderer);

					eventBox.SetOnClick(delegate {
						AudioManager.Shared.Play("SND_MESSAGE_CHECK");
						WeaponManageUI weaponManageUI = PopupUIManager.Shared.CreatePopup(PopupType.WeaponManageUI).GetComponent<WeaponManageUI>();
						weaponManageUI.ClassTabbarToggleGroup.SelectedIndex = 1;
						tk2dUIManager.Instance.InputEnabled = false;

						MuInterval.SetUnique(delegate(int runcount) {
							tk2dUIManager.Instance.InputEnabled = true;
							TutoWeapon_01();

						}, 0.5f);
					});
				});

			}, false);
		}

		/// <summary>
		/// The cutscene is marked DOING before anything else. The step then scrolls the weapon list
		/// to the "WEP_SW_2_2" definition so that the "WeaponUI_WeaponView" target resolves to that
		/// weapon's view. Clicking sends OnSelect and waits 0.5f before the remodel step.
		/// </summary>
		void TutoWeapon_01()
		{
			CutsceneManager.Inst.SetCutsceneState(_cutsceneID, CutsceneManager.ECUTSCENE_STATE.DOING);
			WeaponManageUI weaponManageUI = SimpleTargetFinder.GetFinder("WeaponManageUI").GetComponent<WeaponManageUI>();
			BattleWeaponDefinition def = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>("WEP_SW_2_2");
			weaponManageUI.FindWeapon(def);

			MetaTutorialEventBox eventBox = GetEventBox();
			eventBox.SetEventBox(SimpleTargetFinder.GetTarget("WeaponUI_WeaponView").renderer, TutorialTouchGuide.ETYPE.TOUCH_FINGER_DOWN);

			eventBox.SetOnClick(delegate {
				AudioManager.Shared.Play("SND_MESSAGE_CHECK");
				WeaponUI_WeaponView weaponItemView = SimpleTargetFinder.GetFinder("WeaponUI_WeaponView").GetComponent<WeaponUI_WeaponView>();
				weaponItemView.SendMessage("OnSelect");
				tk2dUIManager.Instance.InputEnabled = false;

				MuInterval.SetUnique(delegate(int runcount) {
					tk2dUIManager.Instance.InputEnabled = true;
					TutoWeapon_02();

				}, 0.5f);
			});
		}

		/// <summary>
		/// Clicking the remodel view sends it OnRemodel and goes straight to TutoWeapon_03.
		/// </summary>
		void TutoWeapon_02()
		{
			MetaTutorialEventBox eventBox = GetEventBox();
			eventBox.SetEventBox(SimpleTargetFinder.GetTarget("WeaponUI_WeaponView_Remodel").renderer);

			eventBox.SetOnClick(delegate {
				AudioManager.Shared.Play("SND_MESSAGE_CHECK");
				WeaponUI_WeaponView remodelItemView = SimpleTargetFinder.GetFinder("WeaponUI_WeaponView_Remodel").GetComponent<WeaponUI_WeaponView>();
				remodelItemView.SendMessage("OnRemodel");

				TutoWeapon_03();
			});
		}

		/// <summary>
		/// This wait is 1f, longer than the 0.5f used elsewhere, and input is off for it. Then the
		/// dialogue opens, and "RemodelUI_First" is highlighted; clicking it goes to TutoWeapon_04.
		/// </summary>
		void TutoWeapon_03()
		{
			tk2dUIManager.Instance.InputEnabled = false;

			MuInterval.SetUnique(delegate(int runcount) {
				tk2dUIManager.Instance.InputEnabled = true;
				this.OnDialogueEvent("DIALOGUES_TUTORIAL_WEAPON_2_1", delegate {
					MetaTutorialEventBox eventBox = GetEventBox();
					eventBox.SetEventBox(SimpleTargetFinder.GetTarget("RemodelUI_First").renderer);

					eventBox.SetOnClick(delegate {
						AudioManager.Shared.Play("SND_MESSAGE_CHECK");
						TutoWeapon_04();
					});
				}, false);
			}, 1f);
		}

		void TutoWeapon_04()
		{
			// Builds the OK/Cancel popup from locale text. Its close handler exits the popup
			// first. OK continues with TutoWeapon_05, and CANCEL does nothing more.
			SimpleMessageBoxPopup simpleConfirm = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage).GetComponent<SimpleMessageBoxPopup>();
			simpleConfirm.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_CHECK_TITLE");
			simpleConfirm.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_FIRST_CHECK_DESC");
			simpleConfirm.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
			simpleConfirm.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG");
			simpleConfirm.CurrentStyle = SimpleMessageBoxPopup.Style.OK_CANCEL;

			simpleConfirm.OnClose += (p, result) => {
				p.Exit();
				switch (result)
				{
					case PopupResult.OK:
					{
						TutoWeapon_05();
					}
					break;

					case PopupResult.CANCEL:
					{
					}
					break;
				}
			};

			// OnClose is subscribed before the highlight box goes up, so it is already in place
			// when the box's click calls ForceOK on the popup.
			MetaTutorialEventBox eventBox = GetEventBox();
			eventBox.SetEventBox(SimpleTargetFinder.GetTarget("SimpleMessageBoxPopup_OK_Cancel_OK").renderer);

			eventBox.SetOnClick(delegate {
				SimpleMessageBoxPopup convertConfirm = SimpleTargetFinder.GetFinder("SimpleMessageBoxPopup_OK_Cancel_OK").GetComponent<SimpleMessageBoxPopup>();
				convertConfirm.ForceOK();
			});
		}
	}
}
