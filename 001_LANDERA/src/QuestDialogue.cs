/*
 * A popup that shows one quest's details and runs its accept, cancel, shortcut and completion
 * flows. Set fills the reward, grade label, goal and progress from a QuestEventData, then calls
 * SetState to pick buttons by accepted state. ViewContent and EndViewContent bring the quest's NPC
 * in front of the popup by setting its Z to the popup's Z plus _kUNIT_OFFSET, scroll the lobby to
 * it, play a dialogue, then reparent the NPC under the popup. OffViewContent undoes that move, and
 * originPosZ and originParent carry the saved values between these calls. Accept and cancel
 * requests change local data only when the server reports success.
 */
using UnityEngine;
using System.Collections;

public class QuestDialogue : Popup
{
	#region Inspector Fields
	public QuestEventData eventData;
	public Dialogue dialogue;
	public GameObject questPanel;

	public StarSetting gradeStar;
	public tk2dTextMesh txtProgress;
	public tk2dTextMesh txtReward;
	public tk2dTextMesh txtQuestType;
	public tk2dTextMesh txtQuestName;
	public tk2dTextMesh txtQuestGoalType;

	public tk2dUIProgressBar questProgress;
	public tk2dSprite rewardType;

	public tk2dTextBoxStyleData goldStyle;
	public tk2dTextBoxStyleData crystalStyle;
	public tk2dTextBoxStyleData heartStyle;
	public tk2dTextBoxStyleData honorStyle;
	public tk2dTextBoxStyleData storyStyle;
	public tk2dTextBoxStyleData hiddenStyle;
	public tk2dTextBoxStyleData epicStyle;
	public tk2dTextBoxStyleData repeatStyle;
	public tk2dTextBoxStyleData urgentStyle;
	#endregion
	#region Serialized Fields
	[SerializeField]
	private Transform leftArrow;
	[SerializeField]
	private Transform rightArrow;
	[SerializeField]
	private GameObject acceptBtn;
	[SerializeField]
	private GameObject shotcutBtn;
	[SerializeField]
	private GameObject cancelBtn;
	[SerializeField]
	private Transform trAccepted;
	[SerializeField]
	private Transform trBeforeAccept;
	#endregion
	/// <summary>
	/// Z offset from this popup's Z, used for the dialogue created in Awake and for the NPC being
	/// shown; OffViewContent tests for exactly popup Z plus this value to tell that the NPC is
	/// still moved.
	/// </summary>
	private const float _kUNIT_OFFSET = -100.0f;

	/// <summary>
	/// Saved by ViewContent or EndViewContent and read back by OffViewContent to return the NPC to
	/// its Z and parent.
	/// </summary>
	private float originPosZ;
	private Transform originParent;
	
	public override void Init() {
		AudioManager.Shared.Play("SND_MENU_QUEST", false);
		PlayerInfoBar.Shared.EnableDirectBtnGroup = PlayerInfoBar.BtnGroupStatus.Popup;
		ShowDialogue();
	}
	
	/// <summary>
	/// The NPC is restored first, while eventData still identifies it, before fast forward is
	/// turned off, the info bar goes back to the Town group and the popup leaves the list.
	/// </summary>
	public override void Exit() {
		OffViewContent();
		CutsceneFlowController.OnFastFoward = false;
		PlayerInfoBar.Shared.EnableDirectBtnGroup = PlayerInfoBar.BtnGroupStatus.Town;
		PopupUIManager.Shared.ListPop(this, true);
	}

	private void ShowDialogue() {
		dialogue.gameObject.SetActive(true);
		dialogue.Init();
	}

	/// <summary>
	/// A dialogue is created under this transform only when none was assigned in the inspector, and
	/// it is pushed forward by the same offset used for NPCs.
	/// </summary>
	void Awake() {
		if(dialogue == null) {
			dialogue = Dialogue.Create(transform);
			dialogue.transform.SetLocalZ(_kUNIT_OFFSET);
		}
	}
	public void Set(QuestEventData data) {
		this.eventData = data;

		// HERO, WEAPON and BREAD pass reward_target because SetRewardType parses it as a star
		// count; every other type passes reward_value, which is shown as text.
		switch(data.RewardType) {
		case EREWARD_TYPE.HERO:
		case EREWARD_TYPE.WEAPON:
		case EREWARD_TYPE.BREAD:
			SetRewardType(data.RewardType, data.reward_target);
			break;
		default:
			SetRewardType(data.RewardType, data.reward_value);
			break;
		}
		
		// Each listed grade sets both the label style and its localized name; any other grade only
		// clears the text and keeps whatever style was set before.
		switch(data.Grade) {
		case EQUEST_GRADE.EPIC:
			txtQuestType.GetComponent<tk2dTextBoxHelper>().StyleData = epicStyle;
			txtQuestType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_INFO_EPIC");
			break;
		case EQUEST_GRADE.STORY:
			txtQuestType.GetComponent<tk2dTextBoxHelper>().StyleData = storyStyle;
			txtQuestType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_INFO_STORY");
			break;
		case EQUEST_GRADE.REPEAT:
			txtQuestType.GetComponent<tk2dTextBoxHelper>().StyleData = repeatStyle;
			txtQuestType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_INFO_REPEAT");
			break;
		case EQUEST_GRADE.HIDDEN:
			txtQuestType.GetComponent<tk2dTextBoxHelper>().StyleData = hiddenStyle;
			txtQuestType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_INFO_HIDDEN");
			break;
		case EQUEST_GRADE.URGENT:
			txtQuestType.GetComponent<tk2dTextBoxHelper>().StyleData = urgentStyle;
			txtQuestType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_INFO_URGENT");
			break;
		default:
			txtQuestType.text = string.Empty;
			break;
		}

		txtQuestGoalType.text = TextLocaleDefinition.GetCurrentLocaleText(data.goalType_TextID);
		// The arrows sit symmetrically around the grade label: with extents.x 60 and center.x 0
		// the left arrow goes to -81 and the right arrow to 81.
		Bounds textBounds = this.txtQuestType.GetEstimatedMeshBoundsForString (this.txtQuestType.text);
		this.leftArrow.SetLocalX(-(textBounds.extents.x + textBounds.center.x) - 21);
		this.rightArrow.SetLocalX(-this.leftArrow.localPosition.x);
		txtQuestName.text = TextLocaleDefinition.GetCurrentLocaleText(data.Title);
		int val = QuestEventManager.Inst.GetProgressValue(data.ID);
		txtProgress.text = string.Format("{0}/{1}", val, data.GoalValue);
		// The cast forces float division, so 3 of 10 shows "3/10" and a bar value of 0.3 instead
		// of integer 0.
		questProgress.Value = ((float)val) / data.GoalValue;
		SetState();
	}

	/// <summary>
	/// Currency types show the amount as text and put the icon left of it; HERO, WEAPON and BREAD
	/// clear the text, show num as stars anchored right and put the icon left of the stars, so num
	/// must parse as an int there or int.Parse throws. The default case only sets the sprite and
	/// leaves X at 0.
	/// </summary>
	public void SetRewardType(EREWARD_TYPE type, string num) {
		string typeStr = string.Empty;
		float textPositionX = 0f;
		switch(type) {
		case EREWARD_TYPE.JEWEL:
			typeStr = "ui_icon_crystal_01";
			txtReward.GetComponent<tk2dTextBoxHelper>().StyleData = crystalStyle;
			txtReward.text = num;
			gradeStar.SetStar(0, StarSetting.Anchor.Center);
			Bounds textBounds = txtReward.GetEstimatedMeshBoundsForString(txtReward.text);
			// Icon X is the text X minus half the text width plus its center minus a 25 gap: text
			// at 100 with extents 40 and center 0 puts the icon at 35.
			textPositionX = txtReward.transform.localPosition.x - textBounds.extents.x + textBounds.center.x - 25.0f;
			break;
		case EREWARD_TYPE.GOLD:
			typeStr = "ui_icon_coin_01";
			txtReward.GetComponent<tk2dTextBoxHelper>().StyleData = goldStyle;
			txtReward.text = num;
			gradeStar.SetStar(0, StarSetting.Anchor.Center);
			textBounds = txtReward.GetEstimatedMeshBoundsForString(txtReward.text);
			textPositionX = txtReward.transform.localPosition.x - textBounds.extents.x + textBounds.center.x - 25.0f;
			break;
		case EREWARD_TYPE.HONOR:
			typeStr = "ui_icon_fame_01";
			txtReward.GetComponent<tk2dTextBoxHelper>().StyleData = goldStyle;
			txtReward.text = num;
			gradeStar.SetStar(0, StarSetting.Anchor.Center);
			textBounds = txtReward.GetEstimatedMeshBoundsForString(txtReward.text);
			textPositionX = txtReward.transform.localPosition.x - textBounds.extents.x + textBounds.center.x - 25.0f;
			break;
		case EREWARD_TYPE.HEART:
			typeStr = "ui_icon_heart_01";
			txtReward.GetComponent<tk2dTextBoxHelper>().StyleData = heartStyle;
			txtReward.text = num;
			textBounds = txtReward.GetEstimatedMeshBoundsForString(txtReward.text);
			textPositionX = txtReward.transform.localPosition.x - textBounds.extents.x + textBounds.center.x - 25.0f;
			break;
		case EREWARD_TYPE.HERO:
			typeStr = "ui_icon_soldier_01";
			txtReward.text = string.Empty;
			gradeStar.SetStar(int.Parse(num), StarSetting.Anchor.Right);
			// Icon X is left of the star row by its size plus 25: text at 100 with a star size of
			// 60 gives 15.
			textPositionX = txtReward.transform.localPosition.x - (gradeStar.Size) - 25.0f;
			break;
		case EREWARD_TYPE.WEAPON:
			typeStr = "ui_icon_weapon_01";
			txtReward.text = string.Empty;
			gradeStar.SetStar(int.Parse(num), StarSetting.Anchor.Right);
			textPositionX = txtReward.transform.localPosition.x - (gradeStar.Size) - 25.0f;
			break;
		case EREWARD_TYPE.BREAD:
			typeStr = "ui_icon_bread_01";
			txtReward.text = string.Empty;
			gradeStar.SetStar(int.Parse(num), StarSetting.Anchor.Right);
			textPositionX = txtReward.transform.localPosition.x - (gradeStar.Size) - 25.0f;
			break;
		default:
			typeStr = "ui_icon_weapon_01";
			break;
		}
		rewardType.SetSprite(typeStr);
		rewardType.transform.SetLocalX(textPositionX);
	}

	/// <summary>
	/// Accept shows only before acceptance and shortcut only after; the cancel button is moved
	/// under the anchor for that state and zeroed so it lands exactly on the anchor.
	/// </summary>
	public void SetState() {
		acceptBtn.SetActive(!eventData.isAccepted);
		shotcutBtn.SetActive(eventData.isAccepted);
		if(eventData.isAccepted) {
			cancelBtn.transform.parent = trAccepted;
		} else {
			cancelBtn.transform.parent = trBeforeAccept;
		}
		cancelBtn.transform.localPosition = Vector3.zero;
	}

	#region Inspector Events
	private void tk2dEvent_Exit() {
		Exit();
	}
	
	/// <summary>
	/// Sends quest_accept with the player id and quest id. On success the stored definition is
	/// marked accepted and re-read into eventData before the quest list and the buttons refresh; on
	/// failure nothing changes.
	/// </summary>
	private void tk2dEvent_Accept() {
		Hashtable hash = NetHelper.PlayerIdParam;
		hash.Add("questid", eventData.ID);
		
		NetCommunicator.NewRequest("quest_accept", hash, "quest_accept", null, r => {
			if (r.IsSucceed) {
				var data = LocalDatabase.Shared.GetDefinition<QuestEventData>(eventData.ID);
				data.isAccepted = true;
				this.eventData = LocalDatabase.Shared.GetDefinition<QuestEventData>(eventData.ID);

				QuestUIController.Shared.SetQuest();
				SetState();
			}
		}).Call(true);
	}
	
	private void tk2dEvent_ShotCut() {
		Exit();
		EtcUtils.ShortCut(eventData.shortcut);
	}
	
	/// <summary>
	/// Asks for confirmation first; the message box closes itself before handling the result, and
	/// only OK sends quest_cancel.
	/// </summary>
	private void tk2dEvent_QuestDelete() {
		var popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
		popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_CANCEL_TITLE");
		popup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_CANCEL_DESC");
		popup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
		popup.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG");
		popup.CurrentStyle = SimpleMessageBoxPopup.Style.OK_CANCEL;

		popup.OnClose += delegate(Popup p, PopupResult result) {
			p.Exit();
			
			switch(result) {
			case PopupResult.OK:
				QuestEventData temp = new QuestEventData();
				// temp keeps the quest reference taken at confirmation time, and the success
				// callback clears that quest.
				temp = eventData;
				Hashtable hash = NetHelper.PlayerIdParam;
				hash.Add("questid", eventData.ID);
				NetCommunicator.NewRequest("quest_cancel", hash, "quest_cancel", null, r => {
					if (r.IsSucceed) {
						// The NPC is cleared before Exit so the quest's NPCs are handled before
						// the popup leaves and the list is rebuilt.
						ClearQuest(temp);
						Exit();
						QuestUIController.Shared.SetQuest();
					}
				}).Call(true);
				break;
			case PopupResult.CANCEL:
				break;
			}
		};
	}
	
	/// <summary>
	/// An "NPC" type unit stays in the village: it is restored through OffViewContent and loses its
	/// quest flag. Any other type is removed outright. Then every end NPC is removed and the quest
	/// leaves the clear list.
	/// </summary>
	public void ClearQuest(QuestEventData data) {
		if(data.npcData.npcType == "NPC") {
			OffViewContent(data);
			VillageUnit npc = NPCManager.Shared.GetNPC(data.npcData.npcID);
			npc.IsQuestNPC = false;
		} else {
			NPCManager.Shared.RemoveNPC(data.npcData.npcID);
		}

		foreach(var npcData in data.endNpcDataList) {
			NPCManager.Shared.RemoveNPC(npcData.npcID);
		}
		QuestEventManager.Inst.RemoveFromClearList(data.ID);
	}
	
	/// <summary>
	/// The dialogue is hidden while the lobby scrolls. The NPC's Z is saved, and the unit is moved
	/// in front of the popup. Its quest icon collider is turned off, and the unit is held on a
	/// looping animation, through PointToPointAnimation for the "CHICKEN" pattern.
	/// </summary>
	public void ViewContent() {
		VillageUnit unit = NPCManager.Shared.GetNPC(eventData.npcData.npcID);
		dialogue.gameObject.SetActive(false);

		originPosZ = unit.transform.position.z;
		unit.transform.SetZ(transform.position.z + _kUNIT_OFFSET);

		if(unit.QuestIcon != null) {
			unit.QuestIcon.collider.enabled = false;
		}
		switch(eventData.npcData.pattern) {
		case "CHICKEN":
			unit.GetComponent<PointToPointAnimation>().MovePauseAndLoopAnimation(eventData.npcData.animation);
			break;
		default:
			unit.PauseMove();
			unit.Fbx.PlayLoop(eventData.npcData.animation, 0.1f, 9999, 0.7f, 1f);
			break;
		}
		
		Transform positionTransform = null;
		// The position name comes from the quest data for non-"NPC" types and from the
		// NpcDefinition for "NPC". Only a name that is a LobbyState member selects an entry of
		// Positions, indexed by the member's integer value; otherwise no extra offset is added.
		string positionString = 
			eventData.npcData.npcType != "NPC" ?
				eventData.npcData.positionType :
				LocalDatabase.Shared.GetDefinition<NpcDefinition>(eventData.npcData.npcID).PositionType;
		if(System.Enum.IsDefined(typeof(LobbyUIManager.LobbyState), positionString)) {
			positionTransform = LobbyUIManager.Shared.Positions[(int)System.Enum.Parse(typeof(LobbyUIManager.LobbyState), positionString)];
		}
		
		// Scroll target is the NPC's local X plus 305 plus half the scaled screen margin, plus the
		// position offset: X 200, margin 100 and ratio 1 give 200 + 305 + 50 = 555.
		float xPos = unit.transform.localPosition.x + 305 + (UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio * 0.5f);
		xPos += positionTransform == null ? 0f : positionTransform.localPosition.x;
		// Runs after the scroll: it plays the quest dialogue, or hides it when the data is missing
		// and logs that only in debug. It then enables fast forward and reparents the NPC under
		// this popup.
		LobbyUIManager.Shared.MoveGrid(xPos, delegate() {
			DialogueData data = DialogueData.GetValue(eventData.dialogueID);
			if(data != null) {
				dialogue.gameObject.SetActive(true);
				dialogue.Clear();
				dialogue.Play(data);
			} else {
				if(Config.IsDebug == true) {
					Debug.LogError(string.Format("Dialogue data is null({0})", eventData.dialogueID));
				}
				dialogue.gameObject.SetActive(false);
			}
			
			CutsceneFlowController.OnFastFoward = true;

			originParent = unit.transform.parent;
			unit.transform.parent = transform;
		});
	}

	/// <summary>
	/// With no argument it acts on eventData, and it returns quietly when there is no data or no
	/// matching NPC. Z and parent are restored only when the NPC still sits exactly at popup Z plus
	/// the offset. Only the "CHICKEN" pattern is resumed here.
	/// </summary>
	public void OffViewContent(QuestEventData data = null) {
		if(data == null) {
			data = eventData;
		}
		if(data == null) {
			return;
		}
		VillageUnit unit = NPCManager.Shared.GetNPC(data.npcData.npcID);
		if(unit == null) {
			return;
		}
		if(unit.QuestIcon != null) {
			unit.QuestIcon.collider.enabled = true;
		}
		// z값을 변경한 상태에서 clear quest를 실행하면 원래 값으로 롤백 할 수 없음
		// z값이 아직 들어 있다면 원래의 z값을 복구시켜준다.
		if(transform.position.z + _kUNIT_OFFSET == unit.transform.position.z) {
			unit.transform.SetZ(originPosZ);
			unit.transform.parent = originParent;
		}
		switch(data.npcData.pattern) {
		case "CHICKEN":
			unit.GetComponent<PointToPointAnimation>().Resume();
			break;
		}
	}

	/// <summary>
	/// Completion path: hides the quest panel and dialogue and moves the NPC forward. Each end NPC
	/// is spawned at the NPC's position, shifted by its own offset and looping its animation,
	/// unflagged as a quest NPC. The lobby then scrolls to the NPC's X plus the position offset,
	/// without the 305 and margin terms used in ViewContent.
	/// </summary>
	public void EndViewContent(Hashtable return_hash) {
		VillageUnit npc = NPCManager.Shared.GetNPC(eventData.npcData.npcID);
		questPanel.gameObject.SetActive(false);
		dialogue.gameObject.SetActive(false);

		originPosZ = npc.transform.position.z;
		npc.transform.SetZ(transform.position.z + _kUNIT_OFFSET);

		if(npc.QuestIcon != null) {
			npc.QuestIcon.collider.enabled = false;
		}
        foreach(var questnpc in eventData.endNpcDataList) {
            var unit = NPCManager.Shared.CreateQuestNPC(eventData, questnpc);
            unit.IsQuestNPC = false;
            unit.transform.position = npc.transform.position;
            unit.transform.AddLocalX(questnpc.offset);
			unit.Fbx.PlayLoop(questnpc.animation, 0.1f, 9999, 0.7f, 1f);
		}
        switch(eventData.npcData.pattern) {
        case "CHICKEN":
			npc.GetComponent<PointToPointAnimation>().MovePauseAndLoopAnimation(eventData.npcData.animation);
            break;
        default:
			npc.PauseMove();
			npc.Fbx.PlayLoop(eventData.npcData.animation, 0.1f, 9999, 0.7f, 1f);
			break;
		}
		
		Transform positionTransform = null;
		string positionString = 
			eventData.npcData.npcType != "NPC" ?
				eventData.npcData.positionType :
					LocalDatabase.Shared.GetDefinition<NpcDefinition>(eventData.npcData.npcID).PositionType;
		if(System.Enum.IsDefined(typeof(LobbyUIManager.LobbyState), positionString)) {
			positionTransform = LobbyUIManager.Shared.Positions[(int)System.Enum.Parse(typeof(LobbyUIManager.LobbyState), positionString)];
		}
		
		float xPos = npc.transform.localPosition.x;
		xPos += positionTransform == null ? 0f : positionTransform.localPosition.x;
		// The exit button stays disabled until OnFinish runs from a reward popup. When the response
		// has no reward, OnFinish runs right after the completion dialogue.
		PopupUIManager.Shared.ExitButtonEnable = false;
		LobbyUIManager.Shared.MoveGrid(xPos, delegate() {
			DialogueData data = LocalDatabase.Shared.GetDefinition<DialogueData>(eventData.completeDialogueID);
			
			dialogue.gameObject.SetActive(true);
			// When the completion dialogue ends, the quest is cleared and the popup exits before
			// any reward popup is created, so the reward appears over the refreshed quest UI.
			dialogue.Play(data, delegate() {
				// 완료됨. 클리어 처리
				ClearQuest(eventData);
				Exit();
				QuestUIController.Shared.SetQuest();
				
				// Both keys are needed to build a reward popup; without either, OnFinish runs at
				// once.
				if(!return_hash.ContainsKey("reward_type") || !return_hash.ContainsKey("reward_value")) {
					OnFinish();
					return;
				}
				
				// Enum.Parse throws if reward_type is not an EREWARD_TYPE member name.
				EREWARD_TYPE REWARD_TYPE = (EREWARD_TYPE)System.Enum.Parse(typeof(EREWARD_TYPE), return_hash["reward_type"] as string);
				string REWARD_VALUE = return_hash["reward_value"] as string;
				switch(REWARD_TYPE) {
				case EREWARD_TYPE.HERO:
					BattleUnitDefinition unit = null;
					// The hero reward is found by matching reward_value to an owned unit's key;
					// only a match adds the character to the collection and opens the popup.
					foreach(BattleUnitDefinition sin in PlayerInfo.Shared.ownUnits) {
						if(sin.key == REWARD_VALUE) {
							unit = sin;
							break;
						}
					}
					if(unit != null) {
						CollectionData.AddToCollection(unit.character);
						var popup = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false).GetComponent<SingleRewardPopup>();
						popup.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_TITLE"))
							.SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText(unit.character.name))
								.SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_DESC"))
									.SetUnit(unit)
										.SetOnExit(OnFinish);
					} else {
						// Something is wrong!!
					}
					break;
				case EREWARD_TYPE.WEAPON:
					// The weapon reward is looked up as an OwnedWeaponDefinition keyed by
					// reward_value, and its weapon is added to the weapon collection.
					OwnedWeaponDefinition ownWeapon = 
						LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(REWARD_VALUE);
					if(ownWeapon != null) {
						WeaponCollectionData.AddToCollection(ownWeapon.weaponDefinition);
						var popup = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false).GetComponent<SingleRewardPopup>();
						popup.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_TITLE"))
							.SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText(ownWeapon.weaponDefinition.name))
								.SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_DESC"))
									.SetWeapon(ownWeapon.weaponDefinition)
										.SetOnExit(OnFinish);
					} else {
						// Something is wrong!!
					}
					break;
				case EREWARD_TYPE.BREAD:
					OwnedBreadDefinition ownBread = null;
					// The bread reward is matched by keyname among owned breads; it shows the
					// bread texture at 3x scale with grade stars and adds nothing to a collection.
					foreach(OwnedBreadDefinition bread in PlayerInfo.Shared.ownBreads) {
						if(bread.keyname == REWARD_VALUE) {
							ownBread = bread;
							break;
						}
					}
					if(ownBread != null) {
						var popup = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false).GetComponent<SingleRewardPopup>();
						popup.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_TITLE"))
							.SetUpperLabel(TextLocaleDefinition.GetCurrentLocaleText(ownBread.breadDefinition.name))
								.SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_DESC"))
									.SetImage(ownBread.breadDefinition.textureName, LobbyUIManager.Shared.allBreadCollection, new Vector2(3f, 3f))
										.SetStar(ownBread.breadDefinition.grade)
											.SetOnExit(OnFinish);
					} else {
						// Something is wrong!!
					}
					break;
				default:
					// Other types get a texture from EtcUtils and show reward_value as the lower
					// label, in the style for that type.
					string textureName = EtcUtils.GetSingleRewardTextureName(REWARD_TYPE, REWARD_VALUE);
					var rewardPopup = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, false).GetComponent<SingleRewardPopup>();
					rewardPopup.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_TITLE"))
						.SetDesc(TextLocaleDefinition.GetCurrentLocaleText("TEXT_QUEST_COMPLETE_DESC"))
							.SetUpperLabel(string.Empty)
								.SetImage(textureName, new Vector2(1f, 1f))
									.SetLowerLabel(REWARD_VALUE, EtcUtils.GetRewardTextStyle27(REWARD_TYPE))
										.SetOnExit(OnFinish);
					break;
				}
			});
			// This reparenting runs as soon as Play starts, not when the completion dialogue ends.
			originParent = npc.transform.parent;
			npc.transform.parent = transform;
		});
	}
	
	/// <summary>
	/// Passed to every reward popup as its exit callback: re-enables the popup exit button and
	/// rebuilds all quest NPCs.
	/// </summary>
	private void OnFinish() {
		PopupUIManager.Shared.ExitButtonEnable = true;
		NPCManager.Shared.CreateAllQuestNPC();
	}
	#endregion
}
