/*
 * Runs a popup in which a unit is fed up to six owned breads for training points, and in which
 * breads can also be sold. SetUnit rebuilds the scrolling bread list from
 * PlayerInfo.Shared.ownBreads using pooled items, and AddWeapon and RemoveWeapon change the chosen
 * slots, after which SetWeaponSlots recomputes the point, gold and critical previews. Starting
 * training sends a server request while Co_TrainingBefore waits 2.5 seconds. Whichever of the
 * response (isResponse) or the wait (isTiming) finishes second starts Co_Training, which animates
 * the bar across steps, shows a result popup and reloads the unit. Selling collects breads in
 * sellList and rebuilds the whole view in HandleResponse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class UnitTrainUIManager : Popup
{
	public enum OrderType
	{
		DESC,
		ASC
	}

	public enum SortType
	{
		Grade,
		TrainPoint,
		Critical
	}

	public enum TrainState
	{
		TrainWait,
		TrainingNormal,
		TrainingCritical,
		WaitBread,
		TrainFinish
	}

	/// <summary>
	/// Number of bread slots. It sizes weaponSlots and breadSlotButtons and caps
	/// _breadDefinitionSlots in AddWeapon.
	/// </summary>
	private const int kWEAPON_MAX_COUNT = 6;
	/// <summary>
	/// Pool key registered by Pooling and used by SetUnit when the list needs more item objects
	/// than it already holds.
	/// </summary>
	public const string kWEAPON_UNIT_TRAIN_ITEM_POOL_KEY = "weapon.unittrain.pool";
	/// <summary>
	/// Raised when the server accepts a training request. SetUnit adds subscribers and Exit drops
	/// all of them.
	/// </summary>
	public event VoidDelegate OnTrainingSuccess;

	/// <summary>
	/// Set only by GoBake, just before the bakery popup opens. Being static, they keep their values
	/// after this popup exits.
	/// </summary>
	public static bool fromTrain = false;
	public static BattleUnitDefinition fromTrainunit;

	/// <summary>
	/// One-shot callback: it is invoked when the training result popup is confirmed and is then set
	/// to null.
	/// </summary>
	public VoidDelegate OnResultConfirmDelegate;
	/// <summary>
	/// One-shot callback: it is invoked right after the result popup is created and is then set to
	/// null.
	/// </summary>
	public VoidDelegate OnResultDelegate;

	/// <summary>
	/// Written only through SetState. tk2dEvent_Exit refuses to close while it is a Training state,
	/// and SetUnit reads it to decide whether the list is blocked.
	/// </summary>
	private UnitTrainUIManager.TrainState currentState;
	public GameObject inTrainingBlock;
	public GameObject TrainingBtnBlock;
	public GameObject mustEquipWeaponObj;
	public Transform unitParent;
	public Transform unitParent_Dummy;
	/// <summary>
	/// Slot i shows the sprite of _breadDefinitionSlots[i]. Empty slots are hidden by
	/// SetWeaponSlots.
	/// </summary>
	public tk2dSprite[] weaponSlots = new tk2dSprite[UnitTrainUIManager.kWEAPON_MAX_COUNT];
	/// <summary>
	/// Indexed like weaponSlots, so tk2dEvent_SlotBtnClick can map a pressed button back to its
	/// slot.
	/// </summary>
	public tk2dUIItem[] breadSlotButtons = new tk2dUIItem[UnitTrainUIManager.kWEAPON_MAX_COUNT];
	public Transform arrow;
	public Transform criticalPosition;
	public VillageUnit trainUnit;
	public VillageUnit woodenDummyUnit;
	/// <summary>
	/// Breads chosen for the next training, in selection order. It holds at most kWEAPON_MAX_COUNT
	/// entries, loses sold breads in HandleResponse and is cleared at the end of Co_Training.
	/// </summary>
	private List<OwnedBreadDefinition> _breadDefinitionSlots = new List<OwnedBreadDefinition>();
	private BattleUnitDefinition _unitDefinition;

	public tk2dUIScrollableArea weaponListScrollArea;
	/// <summary>
	/// Item components shown in the list, in ownBreads order after SetUnit. They are searched by
	/// slot clicks and by the sell panel.
	/// </summary>
	private List<WeaponItem_UnitTrain> _items = new List<WeaponItem_UnitTrain>();
	public tk2dUILayout prefabItem;

	public tk2dTextMesh txtInTrainingMsg;
	public tk2dTextMesh txtTrainingStep;
	public tk2dTextMesh txtStartTraining;
	public tk2dTextMesh txtExp;
	public tk2dTextMesh txtCrit;
	public tk2dTextMesh txtReinforcePercent;
	public tk2dTextMesh txtNextReinforcePercent;
	public tk2dTextMesh txtLevelMax;
	public tk2dTextMesh txtTrainCost;
	public tk2dTextMesh txtCriticalRatio;

	public tk2dUIProgressBar trainCurrentProgress;
	public tk2dUIProgressBar trainResultProgress;
	public tk2dUIProgressBar trainCriticalResultProgress;
	public tk2dUIProgressBar criticalRatioProgress;

	/// <summary>
	/// Points needed to finish the current step, set by SetUnit from GetTrainingCost and used as
	/// the divisor of every preview bar. SetUnit does not recompute it for a unit already at its
	/// last step.
	/// </summary>
	private float requiredTrainCost;
	/// <summary>
	/// Sum of trainpoint over the chosen breads, written by SetWeaponSlots and passed to
	/// Co_Training when it starts.
	/// </summary>
	private float sumPoint;
	/// <summary>
	/// Running point count that Co_Training advances. It starts from the unit's
	/// currentTrainingPoint in SetWeaponSlots.
	/// </summary>
	private float currentPoint;

	private VFXDefinition breadEffect;
	private VFXDefinition normalEffect;
	private VFXDefinition critEffect;
	public Transform criticalLabel;
	public Transform normalLabel;
	public Transform expLabel;
	public TweenPosition expMover;
	public NumberPrinter expNumber;

	[HideInInspector]
	private UnitTrainUIManager.SortType currentSortType;

	[SerializeField]
	private tk2dTextMesh txtSortType;
	[SerializeField]
	private tk2dTextMesh txtOrderType;
	[SerializeField]
	private tk2dTextMesh txtBreadCount;
	[SerializeField]
	private GameObject SellInterface;
	[SerializeField]
	private GameObject lockInfo;
	[SerializeField]
	private GameObject lockSell;
	[SerializeField]
	private GameObject lockSellConfirm;
	[SerializeField]
	private tk2dTextMesh txtSellCost;
	[SerializeField]
	private GameObject GotoBakery;

	/// <summary>
	/// Breads marked for sale. tk2dEvent_Sell also seeds it with breads already in the training
	/// slots.
	/// </summary>
	private List<OwnedBreadDefinition> sellList = new List<OwnedBreadDefinition>();
	/// <summary>
	/// Created once in SetUnit and placed as the last entry of the list while capacity can still be
	/// bought. Exit destroys it and sets it to null, so the next SetUnit creates it again.
	/// </summary>
	private GameObject _increaseInventoryView;
	private bool _activeIncreaseInventoryView = true;

	[SerializeField]
	private BreadItem_IncreaseInventory _invenExSmall;

	public Animation eatAnimation;
	public tk2dTextMesh txtDesc;

	public float[] trainunitfbx;
	public float[] dummyunitfbx;

	/// <summary>
	/// Refreshes the "have count/capacity" header and the description, which is formatted with the
	/// critical multiplier. It is called from PlayerInfo's change event and from every Sort.
	/// </summary>
	private void SetInfo()
	{
		this.txtBreadCount.text = string.Format("{0} {1}/{2}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_TRAINING_HAVE"), PlayerInfo.Shared.ownBreads.Count, PlayerInfo.Shared.Breadmaxcount);
		this.txtDesc.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_TRAINING_DESC"), GlobalSettingData.Shared.BreadSuccess);

		// While capacity is below the global limit, the small expand button is shown and the count
		// text is moved to a different local X to leave room for it.
		if (PlayerInfo.Shared.Breadmaxcount < GlobalSettingData.Shared.MaxBreadLimit)
		{
			KyExtension.SetLocalX(this.txtBreadCount.transform, 58);
			this._invenExSmall.gameObject.SetActive(true);
		}
		else
		{
			KyExtension.SetLocalX(this.txtBreadCount.transform, 101);
			this._invenExSmall.gameObject.SetActive(false);
		}
	}

	private void Awake()
	{
		// Negated margin times ratio moves the bakery button left. For example, a margin of 20
		// with a ratio of 1.5 shifts it by -30.
		float distance = ((-1 * UIScreenHelper.Shared.ScreenSizeMarginX) * UIScreenHelper.Shared.ScreenSizeRatio);
		this.GotoBakery.transform.AddLocalX(distance);

		// Pooling returns early once the context exists, so repeated Awake calls register the pool
		// only once.
		UnitTrainUIManager.Pooling(ResourceManager.Shared.defaultPoolManager);
	}

	private void OnEnable()
	{
		// Paired with the removal in OnDisable, so a disabled popup stops refreshing its header on
		// player changes.
		PlayerInfo.Shared.OnChangedInfo += SetInfo;
	}

	private void OnDisable()
	{
		PlayerInfo.Shared.OnChangedInfo -= SetInfo;
	}

	private void Update()
	{
		// Both units are advanced by frame time here, once per frame, for as long as they exist.
		if (this.trainUnit != null)
		{
			this.trainUnit.AdvanceTime(Time.deltaTime);
		}

		if(this.woodenDummyUnit != null)
		{
			woodenDummyUnit.AdvanceTime(Time.deltaTime);
		}
	}

	/// <summary>
	/// Clears the sell list, hides the result labels and re-sorts ownBreads in place by
	/// currentSortType. The sort handlers call it before SetUnit so that the rebuilt list follows
	/// the new order.
	/// </summary>
	public override void Init()
	{
		sellList.Clear();

		txtCrit.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BREAD_CRIT");

		this.criticalLabel.gameObject.SetActive(false);
		this.normalLabel.gameObject.SetActive(false);
		this.expLabel.gameObject.SetActive(false);

		this.Sort(this.currentSortType);

		for (int i = 0; i < UnitTrainUIManager.kWEAPON_MAX_COUNT; ++i)
		{
			// The slot sprites get the bread collection only when it has entries. SetWeaponSlots
			// later picks a sprite from it by name.
			if (LobbyUIManager.Shared.allBreadCollection.Count > 0)
			{
				weaponSlots[i].SetSprite(LobbyUIManager.Shared.allBreadCollection, 0);
			}
			weaponSlots[i].gameObject.SetActive(false);
		}

		this.breadEffect = LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_RESULT_REWARD_EFFECT");
		this.normalEffect = LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_REWARD_EXPLOSION_2");
		// The lifetime of 0.7 is written onto the definition object the database returns for the
		// normal and critical result effects.
		if (this.normalEffect != null)
		{
			this.normalEffect.lifetime = 0.7f;
		}
		this.critEffect = LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_REWARD_EXPLOSION_3");
		if (critEffect != null)
		{
			this.critEffect.lifetime = 0.7f;
		}

		// Links the small expand button to this popup so it can call back.
		this._invenExSmall.Init(this);
	}

	public void SetUnit(BattleUnitDefinition definition, VoidDelegate on_success = null)
	{
        // The expand view is created lazily once per popup lifetime and kept hidden until the list
        // rebuild decides to show it.
        if (this._increaseInventoryView == null)
		{
			this._increaseInventoryView = Instantiate(Resources.Load("UI/UnitTraining/BreadItem_IncreaseInventory")) as GameObject;
			this._increaseInventoryView.GetComponent<BreadItem_IncreaseInventory>().Init(this);
			this._increaseInventoryView.SetActive(false);
		}

		// Each non-null on_success is added again on every call. The sort handlers pass nothing,
		// so they never add subscribers.
		if (on_success != null)
		{
			this.OnTrainingSuccess += on_success;
		}

		this._unitDefinition = definition;

		// The dummy is created once. Later calls only return it to its idle pose.
		if(this.woodenDummyUnit == null)
		{
			this.woodenDummyUnit = VillageUnit.New("NPC/NPC@WOODENDUMMY", "NPC/texture_npc_woodendummy", null, null, this.unitParent_Dummy, Vector3.zero, null);
		}
		else
		{
			this.woodenDummyUnit.Fbx.Play("idle", null, null, true);
		}
		

		this.SetWeapon();

		this.txtTrainingStep.text = string.Format("{0} {1}/{2}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_TRAINING_STEP"), definition.trainingStep, definition.maxTrainingStep);

		// Finished units get the finish state, a bar that is full unless maxTrainingStep is 0, and
		// only the current bonus. For example, a ReinforceFactor of 5 at step 3 gives "+15%".
		if (definition.trainingStep >= definition.maxTrainingStep)
		{
			this.SetState(TrainState.TrainFinish);

			float value = (definition.maxTrainingStep == 0) ? 0f : 1f;
			trainCurrentProgress.Value = value;
			trainResultProgress.Value = 0f;
			trainCriticalResultProgress.Value = 0f;
			txtLevelMax.text = "MAX";
			txtNextReinforcePercent.text = "(MAX)";
			txtReinforcePercent.text = string.Format("+{0}%", GlobalSettingData.Shared.ReinforceFactor * definition.trainingStep);

		}
		else
		{
			this.SetState(TrainState.TrainWait);

			// The bar shows progress within the current step. For example, 40 points against a
			// cost of 100 gives 0.4.
			requiredTrainCost = this.GetTrainingCost(definition);
			trainCurrentProgress.Value = this._unitDefinition.currentTrainingPoint / requiredTrainCost;
			if (definition.trainingStep == definition.maxTrainingStep)
			{
				txtExp.text = "MAX";
			}
			else
			{
				txtExp.text = string.Format("{0:0}/{1:0}", this._unitDefinition.currentTrainingPoint, this.requiredTrainCost);
			}

			txtLevelMax.text = string.Empty;
			txtReinforcePercent.text = string.Format("+{0}%", GlobalSettingData.Shared.ReinforceFactor * definition.trainingStep);
			// Shows the bonus after the next step. With factor 5 at step 3 it reads "+20%".
			txtNextReinforcePercent.text = string.Format("+{0}%", GlobalSettingData.Shared.ReinforceFactor * (definition.trainingStep + 1));

		}

		// The arrow sits 15 units left of the next-percent text's left edge (local X plus bounds
		// center minus extents), and the current percent sits 12 units further left. They follow
		// the width of whatever text was set above.
		Bounds bounds = this.txtNextReinforcePercent.GetEstimatedMeshBoundsForString(this.txtNextReinforcePercent.text);
		arrow.transform.SetLocalX(this.txtNextReinforcePercent.transform.localPosition.x - bounds.extents.x + bounds.center.x - 15);
		this.txtReinforcePercent.transform.SetLocalX(this.arrow.transform.localPosition.x - 12);

		var breadCount = PlayerInfo.Shared.ownBreads.Count;
		// With no breads, the list is hidden and selling is locked behind a block that shows the
		// "no bread" message.
		if (breadCount == 0)
		{
			this.inTrainingBlock.SetActive(true);
			this.lockSell.SetActive(true);
			this.txtInTrainingMsg.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_TRAINING_NOWEAPON");
			this.weaponListScrollArea.gameObject.SetActive(false);
		}
		else
		{
			this.weaponListScrollArea.gameObject.SetActive(true);
			this.lockSell.SetActive(false);
			// With breads present, the block covers the list only when the unit has finished
			// training.
			this.inTrainingBlock.SetActive(this.currentState == TrainState.TrainFinish);

			_items.Clear();

			// The expand view is taken out first so that layout index i maps only to bread items
			// during the rebuild. It is added back at the end.
			var temp = _increaseInventoryView.GetComponent<tk2dUILayout>();
			this.weaponListScrollArea.ContentLayoutContainer.RemoveLayout(temp);
			this._increaseInventoryView.SetActive(false);

			for (int i = 0; i < breadCount; ++i)
			{
				// Existing layout items are reused by index, and new ones are grabbed from the
				// pool only when the list is shorter than the bread count.
				if (this.weaponListScrollArea.ContentLayoutContainer.layoutItems.Count <= i)
				{
					temp = ResourceManager.Shared.GrabPoolObject(UnitTrainUIManager.kWEAPON_UNIT_TRAIN_ITEM_POOL_KEY).GetComponent<tk2dUILayout>();
					this.weaponListScrollArea.ContentLayoutContainer.AddLayout(temp, tk2dUILayoutItem.AddPartyItem(99f));

					temp.transform.SetLocalZ(0);
				}
				else
				{
					temp = this.weaponListScrollArea.ContentLayoutContainer.layoutItems[i].layout;
				}

				var item = temp.GetComponent<WeaponItem_UnitTrain>();
				item.Init(this, PlayerInfo.Shared.ownBreads[i]);

				// The selection mark is restored for breads already chosen in the training slots.
				if (this._breadDefinitionSlots.Contains(PlayerInfo.Shared.ownBreads[i]))
				{
					item.IsSelected = true;
				}
				else
				{
					item.IsSelected = false;
				}

				// New and reused items follow whether the sell panel is currently open.
				item.SellingMode = SellInterface.activeSelf;
				this._items.Add(item);
			}

			// Surplus items are removed from the end and returned to the pool. For example, 10
			// items and 7 breads release indices 9, 8 and 7.
			for (int i = this.weaponListScrollArea.ContentLayoutContainer.layoutItems.Count - 1; i >= breadCount; --i)
			{
				temp = this.weaponListScrollArea.ContentLayoutContainer.layoutItems[i].layout;
				this.weaponListScrollArea.ContentLayoutContainer.RemoveLayout(temp);

				temp.gameObject.ReleasePoolItem();
			}

			// The expand entry is appended last, only while bread capacity is below the global
			// limit.
			if (this._activeIncreaseInventoryView && PlayerInfo.Shared.Breadmaxcount < GlobalSettingData.Shared.MaxBreadLimit)
			{
				this.weaponListScrollArea.ContentLayoutContainer.AddLayout(this._increaseInventoryView.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.AddPartyItem(99f));
				this._increaseInventoryView.SetActive(true);
				this._increaseInventoryView.transform.SetLocalZ(0);
			}

			this.weaponListScrollArea.scrollBar.Value = 0f;
		}

		// The slot preview is refreshed after the list so that its totals match the current slots.
		this.SetWeaponSlots();

        // If the sell panel is open, it is re-run so that sellList, item modes and the cost follow
        // the rebuilt items.
        if (this.SellInterface.activeSelf)
            this.tk2dEvent_Sell();
    }

	/// <summary>
	/// Stores the state and sets the blocks, texts and animations for it. The two Training states
	/// start the dot animation, and TrainFinish and TrainWait stop it by name. WaitBread only idles
	/// both units and leaves the blocks and the text coroutine as they are.
	/// </summary>
	public void SetState(TrainState state)
	{
		this.currentState = state;

		switch (state)
		{
			case TrainState.TrainFinish:
				this.inTrainingBlock.SetActive(true);
				this.TrainingBtnBlock.SetActive(true);
				this.mustEquipWeaponObj.SetActive(false);
				this.txtInTrainingMsg.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_TRAINING_FINISH_DESC");
				this.txtStartTraining.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_TRAINING_FINISH");
				// Stopping by name ends every Co_TrainingText started with that string.
				StopCoroutine("Co_TrainingText");
				break;

			case TrainState.TrainingCritical:
				this.inTrainingBlock.SetActive(true);
				this.TrainingBtnBlock.SetActive(true);
				this.lockSell.SetActive(true);
				this.mustEquipWeaponObj.SetActive(false);
				this.txtInTrainingMsg.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_TRAINING_ING");
				this.txtStartTraining.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_TRAINING_ING");
				this.trainUnit.Fbx.PlayLoop("attack1", 0.1f, 9999, 0, 1.5f);
				this.woodenDummyUnit.Fbx.PlayLoop("hit", 0.1f, 9999, 0, 0.2f);
				// It must start after the text above is set, because the coroutine captures the
				// current message as its base.
				StartCoroutine("Co_TrainingText");
				break;

            case TrainState.TrainingNormal:
				this.inTrainingBlock.SetActive(true);
				this.TrainingBtnBlock.SetActive(true);
				this.lockSell.SetActive(true);
				this.mustEquipWeaponObj.SetActive(false);
                this.txtInTrainingMsg.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_TRAINING_ING");
                this.txtStartTraining.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_TRAINING_ING");
                this.trainUnit.Fbx.PlayLoop("attack1", 0.1f, 9999, 0, 1.5f);
                this.woodenDummyUnit.Fbx.PlayLoop("hit", 0.1f, 9999, 0, 0.2f);
                StartCoroutine("Co_TrainingText");
                break;

            case TrainState.WaitBread:
				this.woodenDummyUnit.Fbx.Play("idle", null, null, true);
				this.trainUnit.Fbx.Play("idle", null, null, true);
				break;
				
			case TrainState.TrainWait:
				this.inTrainingBlock.SetActive(false);
				this.TrainingBtnBlock.SetActive(true);
				this.lockSell.SetActive(true);
				this.mustEquipWeaponObj.SetActive(true);
				this.txtInTrainingMsg.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_TRAINING_START");
				this.txtStartTraining.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_TRAINING_START");
				StopCoroutine("Co_TrainingText");
				break;
		}
	}

	/// <summary>
	/// Disposes the training unit, destroys the expand view, returns every list item to the pool,
	/// drops all success subscribers and pops the popup from the popup stack.
	/// </summary>
	public override void Exit()
	{
		if (this.trainUnit != null)
		{
			this.trainUnit.Dispose();
		}

		// The view is removed from the layout before Destroy so that the release loop below does
		// not visit it.
		if (this._increaseInventoryView)
		{
			var temp = _increaseInventoryView.GetComponent<tk2dUILayout>();
			this.weaponListScrollArea.ContentLayoutContainer.RemoveLayout(temp);

			Destroy(this._increaseInventoryView);
			this._increaseInventoryView = null;
		}

		foreach (var item in this.weaponListScrollArea.ContentLayoutContainer.layoutItems)
		{
			item.gameObj.ReleasePoolItem();
		}
		this.OnTrainingSuccess = null;
		PopupUIManager.Shared.ListPop(this);
	}

	/// <summary>
	/// Creates the display unit, or swaps its character. It equips the unit's own weapon, or else
	/// the default weapon found through the character's key.
	/// </summary>
	public void SetWeapon()
	{
		if (this.trainUnit == null)
		{
			this.trainUnit = VillageUnit.New(this._unitDefinition, this.unitParent, Vector3.zero);
		}
		else
		{
			this.trainUnit.CharDefinition = this._unitDefinition.character;
		}

		if (this._unitDefinition.OwnWeapon == null)
		{
			this.trainUnit.WeaponDefinition =
				LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(
					LocalDatabase.Shared.GetDefinition<CharacterDefaultWeaponDefinition>(this._unitDefinition.characterKey).weaponKeyname);
		}
		else
		{
			this.trainUnit.WeaponDefinition = this._unitDefinition.OwnWeapon.weaponDefinition;
		}
	}

	public void AddWeapon(WeaponItem_UnitTrain item, OwnedBreadDefinition definition)
	{
		// Once six breads are chosen, further picks are ignored and the item stays unselected.
		if (this._breadDefinitionSlots.Count < kWEAPON_MAX_COUNT)
		{
			this._breadDefinitionSlots.Add(definition);
			this.SetWeaponSlots();

			item.IsSelected = true;
		}
	}

	public void RemoveWeapon(WeaponItem_UnitTrain item, OwnedBreadDefinition definition)
	{
		if (this._breadDefinitionSlots.Count > 0)
		{
			// Removes the first matching entry and then refreshes the previews.
			this._breadDefinitionSlots.Remove(definition);
			this.SetWeaponSlots();

			item.IsSelected = false;
		}
	}

	public void GoBake()
	{
		// Proceeds only when CutsceneData.CanSkip accepts the bread unlock cutscene at the lobby.
		// Otherwise a lock message is shown.
		if (CutsceneData.CanSkip(CutsceneData.ETUTO_IDS.BREAD_UNLOCK.ToString(), ECUTSCENE_TIMING.AT_LOBBY))
		{
			// The purchase-status request has no handler here. Only the oven request's reply
			// drives the move to the bakery.
			NetCommunicator.NewRequest("get_breadpurchase_status", NetHelper.PlayerIdParam, "get_breadpurchase_status").Call(true);
			NetCommunicator.NewRequest("get_oven_remaintime", NetHelper.PlayerIdParam, "get_oven_remain_time", null, res =>
			{
				if (res.IsSucceed)
				{
					var ovenRemainTime = res.JsonHash["oven_remain_time"] as Hashtable;
					PlayerInfo.Shared.BakingID = (string)ovenRemainTime["oven_id"];
					PlayerInfo.Shared.bakingRemainTime = (float)ovenRemainTime["remain_seconds"];

					// On success the oven id and remaining seconds are stored, this popup exits,
					// the lobby moves to the bakery and the bakery opens with the static flags
					// set.
					this.Exit();
					LobbyUIManager.Shared.MoveGrid(LobbyUIManager.LobbyState.BakeryPos, () =>
					{
						var popup = PopupUIManager.Shared.CreatePopup(PopupType.Bakery, false);
						var bakeryUI = popup.GetComponent<BakeryUIManager>();
						fromTrain = true;
						fromTrainunit = _unitDefinition;
						bakeryUI.Setup();
					});
				}
			}).Call(true);
		}
		else
		{
			this.CreatePopup("TEXT_LOCK_TITLE", "TEXT_NOTYET_BAKERY");
		}	
	}

	/// <summary>
	/// Shows a confirm-style message box whose localized title and message come from the given text
	/// ids.
	/// </summary>
	void CreatePopup(string titleID, string messageID)
	{
		ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText(titleID),
																 TextLocaleDefinition.GetCurrentLocaleText(messageID),
																 TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
																 TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
																 SimpleMessageBoxPopup.Style.CONFIRM);
	}

	/// <summary>
	/// Marks the item and recomputes the full total rather than adding to it. For example, sell
	/// costs of 30 and 50 show "80".
	/// </summary>
	public void AddSellList(WeaponItem_UnitTrain item, OwnedBreadDefinition definition)
	{
		item.IsSelected = true;
		this.sellList.Add(definition);

		int cost = 0;

        foreach (OwnedBreadDefinition breadDefinition in sellList)
        {
            cost += breadDefinition.breadDefinition.sellcost;
        }

		this.lockSellConfirm.SetActive(false);
        this.txtSellCost.text = cost.ToString();
	}

	public void RemoveSellList(WeaponItem_UnitTrain item, OwnedBreadDefinition definition)
	{
		item.IsSelected = false;
		this.sellList.Remove(definition);

		int cost = 0;

		// Once the last bread is unmarked, the confirm button is locked again and the cost shows
		// 0.
		if (this.sellList.Count == 0)
        {
            this.lockSellConfirm.SetActive(true);
        }
        else
        {
            foreach (OwnedBreadDefinition breadDefinition in sellList)
            {
                cost += breadDefinition.breadDefinition.sellcost;
            }
        }

        this.txtSellCost.text = cost.ToString();
	}

	/// <summary>
	/// Recomputes the slot sprites, the summed points, gold and critical chance, and the three
	/// preview bars from _breadDefinitionSlots.
	/// </summary>
	private void SetWeaponSlots()
	{
		float totalpoint = 0f;
		int needGold = 0;
		float total_critprob = 0f;

		// The equip hint, the training button block and the bakery shortcut are all shown only
		// while no bread is chosen.
		this.mustEquipWeaponObj.SetActive(_breadDefinitionSlots.Count == 0);
		this.TrainingBtnBlock.SetActive(_breadDefinitionSlots.Count == 0);
		this.GotoBakery.SetActive(_breadDefinitionSlots.Count == 0);

		for (int i = 0; i < kWEAPON_MAX_COUNT; ++i)
		{
			if (this._breadDefinitionSlots.Count > i)
			{
				// A filled slot that fails any of these checks is left as it was and adds nothing
				// to the totals.
				if (!weaponSlots[i]) continue;
				if (this._unitDefinition == null) continue;
				if (UnitTrainingStepPointDefinition.Get(this._unitDefinition.character.grade.ToString()) == null) continue;
				if (this._breadDefinitionSlots[i] == null) continue;
				if (this._breadDefinitionSlots[i].breadDefinition == null) continue;

				this.weaponSlots[i].SetSprite(this._breadDefinitionSlots[i].breadDefinition.textureName);
				this.weaponSlots[i].renderer.enabled = true;
				this.weaponSlots[i].gameObject.SetActive(true);
				totalpoint += this._breadDefinitionSlots[i].breadDefinition.trainpoint;
				// The gold table is chosen by the unit's character grade and indexed by the bread
				// grade minus one, so a grade-2 bread reads entry 1.
				needGold += UnitTrainingStepPointDefinition.Get(this._unitDefinition.character.grade.ToString()).RequireGoldToGrade[this._breadDefinitionSlots[i].breadDefinition.grade - 1];
				total_critprob += this._breadDefinitionSlots[i].breadDefinition.critprob * 100f;
				// Each chance is turned into a percent and the sum is capped after every add. For
				// example, 0.3, 0.5 and 0.4 give 30, 80 and then 100.
				total_critprob = Mathf.Min(total_critprob, 100f);
			}
			else
			{
				this.weaponSlots[i].renderer.enabled = false;
				this.weaponSlots[i].gameObject.SetActive(false);
			}
		}

		this.sumPoint = totalpoint;
		this.currentPoint = this._unitDefinition.currentTrainingPoint;
		// The normal preview adds the slot points to the current points. For example, (40 + 50) /
		// 100 gives 0.9.
		this.trainResultProgress.Value = (this._unitDefinition.currentTrainingPoint + totalpoint) / this.requiredTrainCost;
		if (total_critprob > 0)
		{
			// The critical preview multiplies the slot points by BreadSuccess and caps the result
			// at 1. With a multiplier of 2, (40 + 2 × 50) / 100 = 1.4 becomes 1.
			float value = (this._unitDefinition.currentTrainingPoint + totalpoint * GlobalSettingData.Shared.BreadSuccess) / this.requiredTrainCost;
			this.trainCriticalResultProgress.Value = value < 1 ? value : 1;
		}
		else
		{
			this.trainCriticalResultProgress.Value = 0f;
		}
		if (this._unitDefinition.trainingStep == this._unitDefinition.maxTrainingStep)
		{
			txtExp.text = "MAX";
		}
		else
		{
			txtExp.text = string.Format("{0:0}/{1:0}", this._unitDefinition.currentTrainingPoint + totalpoint, this.requiredTrainCost);
		}

		this.txtTrainCost.text = needGold.ToString();
		// Shows the capped chance, for example "80/100", and fills the chance bar to 0.8.
		this.txtCriticalRatio.text = string.Format("{0:0}/{1:0}", total_critprob, 100f);
		this.criticalRatioProgress.Value = total_critprob / 100f;
	}

	/// <summary>
	/// Sorts ownBreads in place by three keys. Each pass is a stable bubble sort, so the last pass
	/// is the main key and the earlier passes break ties. For Grade, ties fall back to train points
	/// and then critical chance. All three passes use currentOrderType.
	/// </summary>
	public void Sort(UnitTrainUIManager.SortType type)
	{
		this.currentSortType = type;
		this.SetInfo();
		switch (type)
		{
			case UnitTrainUIManager.SortType.Critical:
				this.txtSortType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SEARCH_BREAD_CRIT");
				this.SortToTP(PlayerInfo.Shared.ownBreads);
				this.SortToGrade(PlayerInfo.Shared.ownBreads);
				this.SortToCritical(PlayerInfo.Shared.ownBreads);
				break;

			case UnitTrainUIManager.SortType.Grade:
				this.txtSortType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SEARCH_GRADE");
				this.SortToCritical(PlayerInfo.Shared.ownBreads);
				this.SortToTP(PlayerInfo.Shared.ownBreads);
				this.SortToGrade(PlayerInfo.Shared.ownBreads);
				break;

			case UnitTrainUIManager.SortType.TrainPoint:
				this.txtSortType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SEARCH_BREAD_TP");
				this.SortToCritical(PlayerInfo.Shared.ownBreads);
				this.SortToGrade(PlayerInfo.Shared.ownBreads);
				this.SortToTP(PlayerInfo.Shared.ownBreads);
				break;
		}

		// Only the label is set here. The direction has already been applied by the passes above.
		switch(this.currentOrderType)
        {
			case UnitTrainUIManager.OrderType.DESC:
				this.txtOrderType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SEARCH_DESCENDING");
				break;

			case UnitTrainUIManager.OrderType.ASC:
				this.txtOrderType.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_SEARCH_ASCENDING");
				break;
        }
	}

	/// <summary>
	/// Bubble sort that swaps neighbours only on a strict difference, so equal chances keep their
	/// earlier order. In DESC higher chances move to the front. It takes about n² comparisons.
	/// </summary>
	private void SortToCritical(List<OwnedBreadDefinition> list)
	{
		switch (this.currentOrderType)
		{
			case UnitTrainUIManager.OrderType.DESC:
				{
					for (int i = list.Count - 1; i >= 0; --i)
					{
						for (int j = list.Count - 1; j > 0; --j)
						{
							if (list[j].breadDefinition.critprob > list[j - 1].breadDefinition.critprob)
							{
								KyUtil.SwapList(list, j, j - 1);
							}
						}
					}
				}
				break;

			case UnitTrainUIManager.OrderType.ASC:
				{
					for (int i = list.Count - 1; i >= 0; --i)
					{
						for (int j = list.Count - 1; j > 0; --j)
						{
							if (list[j].breadDefinition.critprob < list[j - 1].breadDefinition.critprob)
							{
								KyUtil.SwapList(list, j, j - 1);
							}
						}
					}
				}
				break;
		}
	}

	/// <summary>
	/// Same stable bubble sort as SortToCritical, keyed on bread grade.
	/// </summary>
	private void SortToGrade(List<OwnedBreadDefinition> list)
	{
		switch (this.currentOrderType)
		{
			case UnitTrainUIManager.OrderType.DESC:
				{
					for (int i = list.Count - 1; i >= 0; --i)
					{
						for (int j = list.Count - 1; j > 0; --j)
						{
							if (list[j].breadDefinition.grade > list[j - 1].breadDefinition.grade)
							{
								KyUtil.SwapList(list, j, j - 1);
							}
						}
					}
				}
				break;

			case UnitTrainUIManager.OrderType.ASC:
				{
					for (int i = list.Count - 1; i >= 0; --i)
					{
						for (int j = list.Count - 1; j > 0; --j)
						{
							if (list[j].breadDefinition.grade < list[j - 1].breadDefinition.grade)
							{
								KyUtil.SwapList(list, j, j - 1);
							}
						}
					}
				}
				break;
		}
	}

	/// <summary>
	/// Same stable bubble sort as SortToCritical, keyed on train points.
	/// </summary>
	private void SortToTP(List<OwnedBreadDefinition> list)
	{
		switch (this.currentOrderType)
		{
			case UnitTrainUIManager.OrderType.DESC:
				{
					for (int i = list.Count - 1; i >= 0; --i)
					{
						for (int j = list.Count - 1; j > 0; --j)
						{
							if (list[j].breadDefinition.trainpoint > list[j - 1].breadDefinition.trainpoint)
							{
								KyUtil.SwapList(list, j, j - 1);
							}
						}
					}
				}
				break;

			case UnitTrainUIManager.OrderType.ASC:
				{
					for (int i = list.Count - 1; i >= 0; --i)
					{
						for (int j = list.Count - 1; j > 0; --j)
						{
							if (list[j].breadDefinition.trainpoint < list[j - 1].breadDefinition.trainpoint)
							{
								KyUtil.SwapList(list, j, j - 1);
							}
						}
					}
				}
				break;
		}
	}

	/// <summary>
	/// Orders any list with grade as the main key, then train points, then critical chance, in the
	/// current direction.
	/// </summary>
	public void Sort(List<OwnedBreadDefinition> list)
	{
		SortToCritical(list);
		SortToTP(list);
		SortToGrade(list);
	}

	/// <summary>
	/// Cycles the sort from Grade to TrainPoint to Critical and back to Grade.
	/// </summary>
	public void OpenChangeTab()
	{
		switch (currentSortType)
		{
			case UnitTrainUIManager.SortType.Grade:
				this.tk2dEvent_SortTP();
				break;

			case UnitTrainUIManager.SortType.TrainPoint:
				this.tk2dEvent_SortCrit();
				break;

			case UnitTrainUIManager.SortType.Critical:
				this.tk2dEvent_SortGrade();
				break;
		}
	}

	public void tk2dEvent_SortTP()
	{
		// The type is set first, Init re-sorts ownBreads and SetUnit rebuilds the list in that
		// order.
		this.currentSortType = UnitTrainUIManager.SortType.TrainPoint;

		this.Init();
        SetUnit(_unitDefinition);
	}

	public void tk2dEvent_SortCrit()
	{
		this.currentSortType = UnitTrainUIManager.SortType.Critical;

		this.Init();
        SetUnit(_unitDefinition);
	}

	public void tk2dEvent_SortGrade()
	{
		this.currentSortType = UnitTrainUIManager.SortType.Grade;

		this.Init();
        SetUnit(_unitDefinition);
	}

	/// <summary>
	/// Defaults to DESC. tk2dEvent_SortOrder flips it and then reapplies the current sort type.
	/// </summary>
	private OrderType currentOrderType;
	public void tk2dEvent_SortOrder()
	{
		switch(this.currentOrderType)
        {
			case OrderType.DESC:
				this.currentOrderType = OrderType.ASC;
				break;

			case OrderType.ASC:
				this.currentOrderType = OrderType.DESC;
				break;
        }

		switch (this.currentSortType)
		{
			case UnitTrainUIManager.SortType.Grade:
				this.tk2dEvent_SortGrade();
				break;

			case UnitTrainUIManager.SortType.TrainPoint:
				this.tk2dEvent_SortTP();
				break;

			case UnitTrainUIManager.SortType.Critical:
				this.tk2dEvent_SortCrit();
				break;
		}
	}

	/// <summary>
	/// Set when the training response has been handled. Co_Training starts only once both this and
	/// isTiming are true, and both are reset at the end of Co_Training.
	/// </summary>
	private bool isResponse;
	private void Handler_EndTraining(NetCommunicator.Response res)
	{
		if (res.IsSucceed)
		{
			// Subscribers are told before the used breads are removed from ownBreads and from the
			// local database.
			if (this.OnTrainingSuccess != null)
			{
				this.OnTrainingSuccess();
			}
			foreach (var breadDefinition in this._breadDefinitionSlots)
			{
				PlayerInfo.Shared.ownBreads.Remove(breadDefinition);
				LocalDatabase.Shared.RemoveDefinition<OwnedBreadDefinition>(breadDefinition.keyname);
			}

			this.isResponse = true;

			// It must run before Co_Training can start, because Co_Training reads the isCritical
			// flag it sets.
			this.ParseReult(res.JsonHash);

			var characterDefinition = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(this._unitDefinition.characterKey);
			EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Hero_Train, EventAnalysisManager.EPARAM_TYPE.Hero, characterDefinition.keyname);

			// Starts the result only if the 2.5 second wait has already ended. Otherwise
			// Co_TrainingBefore starts it.
			if (this.isResponse && this.isTiming)
			{
				this.StartCoroutine("Co_Training", this.sumPoint);
			}
		}
		else
		{
			// On failure the wait is cancelled so Co_Training cannot start. The view then returns
			// to idle, and SetUnit resets the state to wait or finish, which stops the dot text.
			this.StopCoroutine("Co_TrainingBefore");
			this.isTiming = false;
			AudioManager.Shared.Stop("SND_TRAIN_RISING_FORCE");
			this.SetState(TrainState.WaitBread);
			this.SetUnit(this._unitDefinition);
		}
	}

	private void tk2dEvent_StartTraining()
	{
		// The gold needed is read back from the cost text that SetWeaponSlots writes. If
		// CheckLocalCost rejects it, nothing else happens.
		int needGold = int.Parse(this.txtTrainCost.text);
		if (UserHelper.CheckLocalCost(GoodsType.GOLD, needGold))
		{
			Hashtable param = NetHelper.PlayerIdParam;
			ArrayList arr = new ArrayList();
			foreach (var item in this._breadDefinitionSlots)
			{
				arr.Add(item.keyname);
			}
			param.Add("charid", this._unitDefinition.key);
			param.Add("breadids", arr);

			// The request goes out before the animations start. The sounds, the eating animation
			// and the training state begin at once, without waiting for the reply.
			NetCommunicator.NewRequest("hero_training", param, "StartTraining", null, this.Handler_EndTraining).Call(true);
			PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.QUEST,
																												PlayerTrackingType.HERO_TRAINING,
																												PlayerTrackingType.TRAINING_HERO_MAX,
																												PlayerTrackingType.USE_RESOURCES);

            AudioManager.Shared.Play("SND_TRAIN_BREAD_FLY");
            AudioManager.Shared.Play("SND_TRAIN_RISING_FORCE");
            this.eatAnimation.Play("Anim_Weapon");
			this.SetState(TrainState.TrainingNormal);

			this.StartCoroutine("Co_TrainingBefore");
		}
	}

	/// <summary>
	/// Tutorial variant: there is no gold check, a different endpoint is used and the cutscene is
	/// recorded as seen. Its handler acts on success only and removes the breads before raising
	/// OnTrainingSuccess.
	/// </summary>
	public void tk2dEvent_StartTrainingForTuto(string cutsceneID)
	{
		Hashtable param = NetHelper.PlayerIdParam;
		ArrayList arr = new ArrayList();
		foreach (var item in this._breadDefinitionSlots)
		{
			arr.Add(item.keyname);
		}
		param.Add("charid", this._unitDefinition.key);
		param.Add("breadids", arr);

		NetCommunicator.NewRequest("hero_training_tutorial", param, "StartTraining", null, r =>
		{
			if (r.IsSucceed)
			{
				foreach (var breadDefinition in this._breadDefinitionSlots)
				{
					PlayerInfo.Shared.ownBreads.Remove(breadDefinition);
					LocalDatabase.Shared.RemoveDefinition<OwnedBreadDefinition>(breadDefinition.keyname);
				}

				if (this.OnTrainingSuccess != null)
				{
					this.OnTrainingSuccess();
				}

				this.isResponse = true;

				this.ParseReult(r.JsonHash);

				if (this.isResponse && this.isTiming)
				{
					this.StartCoroutine("Co_Training", this.sumPoint);
				}
			}
		}).Call(true);

		// Records the cutscene id, and adds it to PlayerCutsceneData locally once the server
		// confirms.
		Hashtable cutsceneParam = NetHelper.PlayerIdParam;
		cutsceneParam["cutscene_id"] = cutsceneID;

		NetCommunicator.NewRequest("set_playercutscene", cutsceneParam, "set_player_cutscene", null, r =>
		{
			if (r.IsSucceed)
			{
				PlayerCutsceneData.Add(cutsceneID);
			}
		}).Call(false);

		PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.QUEST,
																											PlayerTrackingType.HERO_TRAINING,
																											PlayerTrackingType.TRAINING_HERO_MAX);

        AudioManager.Shared.Play("SND_TRAIN_BREAD_FLY");
        AudioManager.Shared.Play("SND_TRAIN_RISING_FORCE");
        this.eatAnimation.Play("Anim_Weapon");
		this.SetState(TrainState.TrainingNormal);

		this.StartCoroutine("Co_TrainingBefore");
	}

	private void tk2dEvent_Exit()
	{
		// Closing is refused while the training animation runs. The WaitBread and finished states
		// may close.
		if (this.currentState == TrainState.TrainingNormal || this.currentState == TrainState.TrainingCritical)
			return;

		this.Exit();
	}

	/// <summary>
	/// Finds the slot whose button was pressed, then the list item holding that slot's bread, and
	/// deselects it through RemoveWeapon.
	/// </summary>
	void tk2dEvent_SlotBtnClick(tk2dUIItem sender)
	{
		for (int i = 0; i < kWEAPON_MAX_COUNT; ++i)
		{
			if (this.breadSlotButtons[i] == sender)
			{
				for (int j = 0; j < _items.Count; ++j)
				{
					if (_items[j].breadDefinition != this._breadDefinitionSlots[i])
						continue;

					this.RemoveWeapon(this._items[j], this._items[j].breadDefinition);
					break;
				}
				break;
			}
		}
	}

	/// <summary>
	/// 판매창 열기
	/// </summary>
	void tk2dEvent_Sell()
	{
		// Opens the sell panel with every item in selling mode. Breads already in the training
		// slots are added to sellList, and the confirm button unlocks if anything is marked. For
		// example, two slotted breads worth 30 and 50 show "80".
		this._increaseInventoryView.SetActive(false);

		this.SellInterface.SetActive(true);
		this.lockInfo.SetActive(true);
		this.inTrainingBlock.SetActive(false);
		this.lockSellConfirm.SetActive(true);

		float cost = 0;
		foreach (WeaponItem_UnitTrain item in _items)
		{
			item.SellingMode = true;

			if (this.sellList.Contains(item.breadDefinition))
			{
				cost += item.breadDefinition.breadDefinition.sellcost;
				this.lockSellConfirm.SetActive(false);
			}
			else if (this._breadDefinitionSlots.Contains(item.breadDefinition))
			{
				cost += item.breadDefinition.breadDefinition.sellcost;
				this.sellList.Add(item.breadDefinition);
				this.lockSellConfirm.SetActive(false);
			}
		}

		txtSellCost.text = cost.ToString();
	}

	/// <summary>
	/// 판매창 취소
	/// </summary>
	void tk2dEvent_CencelSell()
	{
		this._increaseInventoryView.SetActive(true);
		
		// The block over the list comes back only for a unit that has finished training.
		if (_unitDefinition.trainingStep >= _unitDefinition.maxTrainingStep)
		{
			this.inTrainingBlock.SetActive(true);
		}
		this.SellInterface.SetActive(false);
		this.lockInfo.SetActive(false);

		// Items leave selling mode and keep a selection mark only if they are in the training
		// slots.
		foreach (WeaponItem_UnitTrain item in _items)
		{
			item.SellingMode = false;
			item.IsSelected = false;

			if (this._breadDefinitionSlots.Contains(item.breadDefinition))
			{
				item.IsSelected = true;
			}
		}

		this.sellList.Clear();
	}

	/// <summary>
	/// 판매하기
	/// </summary>
	void tk2dEvent_ConfirmSell()
	{
		// Sends the marked bread keys to the server. The breads are removed locally only in
		// HandleResponse, so sellList is kept until the reply arrives.
		Hashtable param = NetHelper.PlayerIdParam;
		ArrayList arr = new ArrayList();

		foreach (OwnedBreadDefinition item in sellList)
		{
			arr.Add(item.keyname);
		}
		param.Add("breadids", arr);

		NetCommunicator.NewRequest("sell_playerbread", param, "SellBread", null, HandleResponse).Call(true);

		PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.QUEST, 
																											PlayerTrackingType.USER_ATTAINMENT,
																											PlayerTrackingType.SELL_BREAD
				);

		this.lockSellConfirm.SetActive(true);
		this._items.Clear();
		this.txtTrainCost.text = "0";
	}

	void HandleResponse(NetCommunicator.Response res)
	{
		// Sold breads leave ownBreads, the local database and the training slots only when the
		// reply succeeds and carries the sell_playerbread entry.
		if (res.IsSucceed)
		{
			if (res.JsonHash.ContainsKey("sell_playerbread"))
			{
				foreach (OwnedBreadDefinition item in this.sellList)
				{
					PlayerInfo.Shared.ownBreads.Remove(item);
					LocalDatabase.Shared.RemoveDefinition<OwnedBreadDefinition>(item.keyname);

					if (this._breadDefinitionSlots.Contains(item))
					{
						this._breadDefinitionSlots.Remove(item);
					}
				}

				Hashtable ht = res.JsonHash["sell_playerbread"] as Hashtable;

				int gold = -1;
				if (ht.ContainsKey("gold"))
				{
					// Gold arrives as a Single and is truncated to an int before the reward popup
					// shows it.
					gold = (int)(Single)ht["gold"];

                    string imageName = EtcUtils.GetSingleRewardTextureName(EREWARD_TYPE.GOLD, gold);
                    SingleRewardPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.SingleReward, true).GetComponent<SingleRewardPopup>();
                    popup.SetTitle(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_GOLD_TITLE"))
                    .SetUpperLabel(string.Empty)
                    .SetDesc(string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_REWARD_GOLD_DESC")))
                    .SetImage(imageName, Vector2.one)
                    .SetLowerLabel(gold, EtcUtils.GetRewardTextStyle27(EREWARD_TYPE.GOLD));
                }
			}
		}

		// These steps run on failure as well: the panel closes and the list, slots and unit are
		// rebuilt from a reloaded definition.
		this.sellList.Clear();

		this.SellInterface.SetActive(false);
		this.lockInfo.SetActive(false);
		this.Init();
		this.SetWeaponSlots();
		this.SetUnit(LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(this._unitDefinition.key));
	}

	/// <summary>
	/// Plays the training result. It hides the used slots, shows the gained points and then fills
	/// the bar step by step. If a step was gained, it waits for the result popup to be confirmed,
	/// and it finally reloads the unit and clears the slots.
	/// </summary>
	private IEnumerator Co_Training(float cpoint)
	{
		int start_step = this._unitDefinition.trainingStep;
		int last_step = this._unitDefinition.trainingStep;
		bool wait = false;
		bool result = false;
		float require = 0f;
		trainResultProgress.Value = 0f;
		trainCriticalResultProgress.Value = 0f;
		this.SetState(TrainState.WaitBread);


		float expSum = 0f;

		// Each used slot is hidden with an effect, and its points are summed again here.
		for (int i = 0; i < this._breadDefinitionSlots.Count; i++)
		{
			this.weaponSlots[i].renderer.enabled = false;
			if (this.breadEffect != null)
			{
				VFXObject.NewGlobalPositionVFX(this.breadEffect, 1f, Vector2.zero, this.weaponSlots[i].transform);
			}
			expSum += this._breadDefinitionSlots[i].breadDefinition.trainpoint;
		}

		float mul;
		// A critical result multiplies the points by BreadSuccess. mul sets how long each bar
		// segment takes to fill: 1 second for a critical and 0.7 seconds for a normal result.
		if (isCritical)
		{
			expSum *= GlobalSettingData.Shared.BreadSuccess;
			this.expNumber.SetNumber("ui_ingame_damage01txt", (int)expSum, NumberPrinter.AlignMethod.CENTER, KyUtil.FromRGBA255(255f, 216f, 0f, 255f), 0.7f);
			this.criticalLabel.gameObject.SetActive(true);
			if (this.critEffect != null)
			{
				VFXObject.NewGlobalPositionVFX(this.critEffect, 1f, Vector2.zero, this.criticalPosition);
			}
			mul = 1f;
		}
		else
		{
			this.expNumber.SetNumber("ui_ingame_damage01txt", (int)expSum, NumberPrinter.AlignMethod.CENTER, KyUtil.FromRGBA255(255f, 216f, 0f, 255f), 0.45f);
			this.normalLabel.gameObject.SetActive(true);
			if (this.normalEffect != null)
			{
				VFXObject.NewGlobalPositionVFX(this.normalEffect, 1f, Vector2.zero, this.criticalPosition);
			}
			mul = 0.7f;
		}

		this.expLabel.gameObject.SetActive(true);
		this.expLabel.transform.parent = this.unitParent;
		this.expMover.Reset();
		this.expMover.PlayForward();

        AudioManager.Shared.Stop("SND_TRAIN_RISING_FORCE");
        AudioManager.Shared.Play("SND_SUCCESS");

		// Each pass spends points up to the rest of the current step. For example, with a
		// requirement of 100, 40 points held and 150 to spend, 60 fill the step and 90 carry over.
		// The next step then starts from 0 held points.
		while (last_step < this._unitDefinition.maxTrainingStep && expSum > 0f)
		{
			this.txtTrainingStep.text = string.Format("{0} {1}/{2}", TextLocaleDefinition.GetCurrentLocaleText("TEXT_TRAINING_STEP"), last_step, this._unitDefinition.maxTrainingStep);
			require = this.GetTrainingCost(_unitDefinition.character.grade, last_step);
			float exp = Mathf.Min(expSum, require - this.currentPoint);
			expSum -= exp;
			float txtForCurrentPoint = this.currentPoint;
			this.currentPoint += exp;
			float progress_value = Mathf.Clamp01(this.currentPoint / require);

			// The gap is measured once, so the bar grows by gap × deltaTime / mul each frame and
			// closes the gap in about mul seconds.
			float mi = progress_value - trainCurrentProgress.Value;
			while (trainCurrentProgress.Value < progress_value)
			{
				yield return null;
				trainCurrentProgress.Value += Time.deltaTime * mi / mul;
				txtForCurrentPoint += exp * Time.deltaTime / mul;
				// The counted text is capped at the new point total so it does not overshoot while
				// it rises.
				txtForCurrentPoint = Mathf.Min(currentPoint, txtForCurrentPoint);
				txtExp.text = string.Format("{0:0}/{1:0}", (int)txtForCurrentPoint, require);
			}

			trainCurrentProgress.Value = progress_value;
			wait = trainCurrentProgress.Value >= 1f;
			if (wait)
			{
				last_step++;
				// On the last step neither the points nor the bar are reset, so the bar stays full
				// and the loop ends.
				if (last_step < this._unitDefinition.maxTrainingStep)
				{
					this.currentPoint -= require;
					this.trainCurrentProgress.Value = 0f;
				}

				result = true;
			}
		}

		this.expLabel.gameObject.SetActive(false);
		this.criticalLabel.gameObject.SetActive(false);
		this.normalLabel.gameObject.SetActive(false);

		// The popup's confirm callback clears result, and this loop yields each frame until that
		// happens.
		if (result)
		{
            TrainConfirmUI ui = PopupUIManager.Shared.CreatePopup(PopupType.TrainConfirmUI, false).GetComponent<TrainConfirmUI>();
			ui.SetUnit(this._unitDefinition, start_step, last_step, _unitDefinition.PlayerUnitExData.level, () =>
			{
				result = false;
				if (this.OnResultConfirmDelegate != null)
				{
					this.OnResultConfirmDelegate();
					this.OnResultConfirmDelegate = null;
				}
			});

			if (this.OnResultDelegate != null)
			{
				this.OnResultDelegate();
				this.OnResultDelegate = null;
			}

			while (result)
			{
				yield return null;
			}
		}
		// Reloads the player's units, re-sorts, fetches the updated unit definition, rebuilds the
		// view and resets both start flags.
		PlayerInfo.Shared.UpdateUnit();
		this.Init();
		this._unitDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(this._unitDefinition.key);

		this.SetUnit(_unitDefinition);

		isResponse = false;
		isTiming = false;

		this._breadDefinitionSlots.Clear();

		this.SetWeaponSlots();

		yield return null;
	}

	/// <summary>
	/// Adds one, two and then three dots to the message captured at start, switching every 0.25
	/// seconds. It writes both texts and repeats until it is stopped by name.
	/// </summary>
	private IEnumerator Co_TrainingText()
	{
		var baseMessage = this.txtInTrainingMsg.text;
		var dot = ".";

		while(true)
		{
			for (int i = 1; i < 4; i++)
			{
				string dots = string.Empty;
				for (int k = 0; k < i; k++)
				{
					dots += dot;
				}

				this.txtInTrainingMsg.text = baseMessage + dots;
				this.txtStartTraining.text = baseMessage + dots;
				yield return new WaitForSeconds(0.25f);
			}
		}
	}

	#region Critical 연출을 위한 코루틴 루틴

	//둘중 타이밍이 늦는거를 다시 코루틴 실행 ㄱ
	bool isTiming = false;
	/// <summary>
	/// Written by ParseReult. Co_Training reads it to choose between the critical and the normal
	/// result.
	/// </summary>
	bool isCritical = false;

	/// <summary>
	/// Waits 2.5 seconds, then marks the timing as done and starts the result if the server reply
	/// has already been handled.
	/// </summary>
	private IEnumerator Co_TrainingBefore()
	{
		yield return new WaitForSeconds(2.5f);
		isTiming = true;

		if(isTiming && isResponse)
		{
			this.StartCoroutine("Co_Training", sumPoint);
		}
	}

	#endregion;

	#region Grabpool

	/// <summary>
	/// Registers the list-item pool once, loading items from a resource path and creating 20 of
	/// them up front.
	/// </summary>
	public static void Pooling(GameObjectPoolManager pool_manager)
	{
		if (pool_manager.ExistPoolContext(UnitTrainUIManager.kWEAPON_UNIT_TRAIN_ITEM_POOL_KEY))
			return;

		var context = pool_manager.GetOrNewPoolContext(UnitTrainUIManager.kWEAPON_UNIT_TRAIN_ITEM_POOL_KEY);
		context.ResourceKey = "UI/UnitTraining/WeaponItem_Train";
		context.UserTag = null;
		context.OnGrabItem += HandlePool_OnGrabItem;
		context.OnReleaseItem += HandlePool_OnReleaseItem;
		context.InstantiateFunc = _c =>
		{
			var go = Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
			return go;
		};
		context.Pooling(20);
	}

	private static void HandlePool_OnReleaseItem(GameObject go)
	{
		// Detaching the item on release takes it out of the scroll content before it is hidden.
		go.transform.parent = null;
		go.SetActive(false);
	}

	private static void HandlePool_OnGrabItem(GameObject go)
	{
		go.SetActive(true);
	}

	#endregion

	#region 칸 늘리기

	/// <summary>
	/// Offers more bread capacity for jewels. On OK with enough jewels, it sends the purchase. The
	/// offer popup exits after its result is handled, whatever the choice.
	/// </summary>
	public void HttpRequest_IncreaseInventory ()
	{
		PopIncreaseInventory popup = PopupUIManager.Shared.CreatePopup(PopupType.IncreaseInventory, true).GetComponent<PopIncreaseInventory>();
		popup.txtTitle.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_BREAD_POPUP_TITLE");
		popup.txtDescription.text = string.Format(
																				TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_BREAD_POPUP_DESC"),
																				GlobalSettingData.Shared.BreadLimitIncrease);
		popup.txtPrice.text = GlobalSettingData.Shared.BreadLimitIncreasePrice.ToString();

		popup.OnClose += (p, result) =>
		{
			if (result == PopupResult.OK)
			{
				if (UserHelper.CheckLocalCost(GoodsType.JEWEL, GlobalSettingData.Shared.BreadLimitIncreasePrice))
				{
					Hashtable param = NetHelper.PlayerIdParam;
					param.Add("type", "BREAD");
					NetCommunicator.NewRequest("buy_inventory", param, "increaseSlot", null, res =>
					{
						if (res.IsSucceed)
						{
							// When the purchase reply arrives with the capacity at the global
							// limit, the expand entry and the small button are both removed.
							if (PlayerInfo.Shared.Breadmaxcount == GlobalSettingData.Shared.MaxBreadLimit)
							{
								var temp = this._increaseInventoryView.GetComponent<tk2dUILayout>();
								this.weaponListScrollArea.ContentLayoutContainer.RemoveLayout(temp);
								this._increaseInventoryView.SetActive(false);

								this._invenExSmall.gameObject.SetActive(false);
							}

							SimpleMessageBoxPopup temp2 = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
							temp2.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_BREAD_DONE_TITLE");
							temp2.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_LIMIT_INC_BREAD_DONE_DESC");
							temp2.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;

							temp2.OnClose += (_p, _result) =>
							{
								_p.Exit();
							};
						}
					}).Call(true);

					PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.USE_RESOURCES);
				}
			}

			p.Exit();
		};


	}

	#endregion

	#region Parse

	/// <summary>
	/// Reads the first entry of the training_hero array and takes only its critical flag. Every key
	/// is logged, and the other keys are ignored.
	/// </summary>
	void ParseReult(Hashtable hash)
	{
		ArrayList training_hero = hash["training_hero"] as ArrayList;
		Hashtable trainingResult = training_hero[0] as Hashtable;

		foreach (string key in trainingResult.Keys)
		{
			UnityEngine.Debug.Log("Key : " + key);
			switch (key)
			{
				case "training_hero":
					break;

				case "critical":
					isCritical = (bool)trainingResult[key];
					break;
			}
		}
	}

	#endregion

	#region Tutorial

	/// <summary>
	/// Scrolls to the first item that accepts the tutorial key. For example, item 3 of 12 sets the
	/// scroll bar to 0.25.
	/// </summary>
	public void FindTutorialTarget(string key)
	{
		int itemCount = this.weaponListScrollArea.ContentLayoutContainer.ItemCount;
		for (int i = 0; i < itemCount; i++)
		{
			var tempLayout = this.weaponListScrollArea.ContentLayoutContainer.layoutItems[i].layout;
			var item = tempLayout.GetComponent<WeaponItem_UnitTrain>();
			if (item.FindTutorialTarget(key))
			{
				this.weaponListScrollArea.scrollBar.Value = (float)i / (float)itemCount;
				break;
			}
		}
	}

	#endregion

	#region GetTrainingCost
	/// <summary>
	/// Cost of the unit's current step, from its character grade and training step.
	/// </summary>
	private int GetTrainingCost(BattleUnitDefinition def)
	{
		return GetTrainingCost(def.character.grade, def.trainingStep);
	}

	/// <summary>
	/// Returns 0 for grade 1 or lower, and when the grade equals step + 1. Otherwise it returns the
	/// difference between the cumulative RequirePoint entries keyed by the step + 2 and step + 1
	/// strings, so step 1 gives Get("3") minus Get("2"). Step 0 uses the entry for "2" alone.
	/// </summary>
	private int GetTrainingCost(int grade, int trainingStep)
	{
		if (grade <= 1)
		{
			return 0;
		}
		else if (grade == (trainingStep + 1))
		{
			return 0;
		}
		else
		{
			if (trainingStep == 0)
			{
				return (UnitTrainingStepPointDefinition.Get((trainingStep + 2).ToString()).RequirePoint);
			}
			else
			{
				return (UnitTrainingStepPointDefinition.Get((trainingStep + 2).ToString()).RequirePoint - UnitTrainingStepPointDefinition.Get((trainingStep + 1).ToString()).RequirePoint);
			}
		}
	}


	#endregion
}
