/*
 * Drives one rune entry in a rune list. From a passive skill definition it decides whether the
 * entry is locked, disabled, equipable or upgradable, and shows the matching layers, badges and
 * button text. Init resolves which level of a skill chain to display and keeps the pending locked
 * level in LockingDef for the unlock button. OnUnlock records an unlock; UpgradeEffect then
 * re-resolves the display once the lobby's unlock popup callback fires. Setting IsOn starts a mask
 * animation that later AdvanceTime calls play out, while IsOnDirect snaps straight to the end
 * state.
 */
#region

using UnityEngine;

#endregion

public class Rune_ItemView : MonoBehaviour
{
	[SerializeField] private SimpleSkillInfo _offSkillInfo;
	[SerializeField] private SimpleSkillInfo _onSkillInfo;
	[SerializeField] private GameObject _new;
	[SerializeField] private GameObject _levelUp;
	[SerializeField] private GameObject _diableLayer;
	[SerializeField] private GameObject _diableLayer2;
	[SerializeField] private GameObject _onLayer;
	[SerializeField] private GameObject _offLayer;
	[SerializeField] private GameObject _onMask;
	
	[SerializeField] private GameObject _onUpgradeLayer;
	[SerializeField] private GameObject _offUpgradeLayer;
	[SerializeField] private GameObject _onEquipLayer;
	[SerializeField] private GameObject _offEquipLayer;

	[SerializeField] private tk2dTextMesh _unlockText = null;
	[SerializeField] private tk2dTextMesh _lockText = null;

	/// <summary>
	/// Level that the unlock/level-up button acts on; OnUpgrade reads it to pick its text, so it
	/// has to be set before State changes to Locked or Upgradable.
	/// </summary>
	public PassiveSkillDefinition LockingDef;

	private SimpleSkillInfo.ESKILL_STATE _state;
	private bool _isOn;
	private float _time;
	/// <summary>
	/// Y scale the mask settles at when the entry is off; the on state drives it to 0.
	/// </summary>
	private readonly float _kDetailSize = 198f;

	public RuneUIController Owner { get; set; }
	public PassiveSkillDefinition Def { get; private set; }

	public bool IsAvailable { get; private set; }

	/// <summary>
	/// Each state shows one pair of button layers and hides the other: Locked and Upgradable use
	/// the upgrade pair, Disable and Equipable the equip pair.
	/// </summary>
	private SimpleSkillInfo.ESKILL_STATE State
	{
		get
		{
			return _state;
		}
		set
		{
			_state = value;

			switch (_state)
			{
				case SimpleSkillInfo.ESKILL_STATE.Locked:
					_onEquipLayer.SetActive(false);
					_offEquipLayer.SetActive(false);

					OnUpgrade = false;
					break;
				case SimpleSkillInfo.ESKILL_STATE.Disable:
					_onUpgradeLayer.SetActive(false);
					_offUpgradeLayer.SetActive(false);
		
					Equipable = false;
					break;
				case SimpleSkillInfo.ESKILL_STATE.Equipable:
					_onUpgradeLayer.SetActive(false);
					_offUpgradeLayer.SetActive(false);
		
					Equipable = true;
					break;
				case SimpleSkillInfo.ESKILL_STATE.Upgradable:
					_onEquipLayer.SetActive(false);
					_offEquipLayer.SetActive(false);

					OnUpgrade = true;
					break;
			}
		}
	}

	public SimpleSkillInfo.ESKILL_STATE SkillState
	{ 
		get
		{
			return _state;
		}
	}

	public bool LevelUp
	{
		get
		{
			return _levelUp.activeSelf;
		}
		set
		{
			_levelUp.SetActive(value);
		}
	}

	/// <summary>
	/// Labels the button UNLOCK when LockingDef is a first locked skill, otherwise LEVELUP, so
	/// LockingDef must be non-null whenever this runs with text assigned.
	/// </summary>
	private bool OnUpgrade
	{
		set
		{
			_onUpgradeLayer.SetActive(value);
			_offUpgradeLayer.SetActive(!value);

			if(_unlockText != null)
			{
				if(IsFirstLockedSkill(LockingDef))
				{
					_unlockText.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_BUTTON_UNLOCK");
					_lockText.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_BUTTON_UNLOCK");
				}
				else
				{
					_unlockText.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_BUTTON_LEVELUP");
					_lockText.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_RUNE_BUTTON_LEVELUP");
				}
			}
		}
	}

	public bool Equipable
	{
		set
		{
			_onEquipLayer.SetActive(value);
			_offEquipLayer.SetActive(!value);
		}
	}

	/// <summary>
	/// True only for level 1 of a skill whose unlock condition has an UnlockType other than 0.
	/// </summary>
	private bool IsFirstLockedSkill(PassiveSkillDefinition psd)
	{
		return psd.Condition.UnlockType != 0 && psd.Level == 1;
	}

	/// <summary>
	/// Restarts the animation timer; turning on shows the on layer at once, while turning off keeps
	/// the layers until AdvanceTime finishes moving the mask.
	/// </summary>
	public bool IsOn
	{ 
		get
		{ 
			return _isOn;
		}
		set
		{
			IsFinishedMaskMove = false;
			_time = 0;
			_isOn = value;

			if(_isOn)
			{
				_offLayer.SetActive(!_isOn);
				_onLayer.SetActive(_isOn);
			}
		}
	}

	public bool IsOnDirect
	{ 
		set
		{
			_isOn = value;

			_offLayer.SetActive(!_isOn);
			_onLayer.SetActive(_isOn);

			IsFinishedMaskMove = true;

			if(_isOn)
			{
				_onMask.transform.SetScaleY(0f);
			}
			else
			{
				_onMask.transform.SetScaleY(_kDetailSize);
			}
		}
	}

	public void Init(RuneUIController owner, PassiveSkillDefinition psd, bool isAvailable)
	{
		LockingDef = null;
		Def = null;
		Init2(owner, psd, isAvailable);
	}

	/// <summary>
	/// Unavailable skills are Locked. An unlocked level is Upgradable if its next level exists, is
	/// available and still locked, else Equipable. A locked level that is not a first locked skill
	/// recurses with its previous level: with levels 1 and 2 unlocked and level 3 passed in, the
	/// entry ends showing level 2 with LockingDef at level 3.
	/// </summary>
	private void Init2(RuneUIController owner, PassiveSkillDefinition psd, bool isAvailable)
	{
		LockingDef = psd;
		SetNew(psd, isAvailable);

		if(isAvailable == false)
		{
			State = SimpleSkillInfo.ESKILL_STATE.Locked;
			LevelUp = false;
		}
		else if(PassiveSkillDefinition.PassiveUnlockData.Inst.IsUnlocked(psd.Id)) //unlocked already
		{
			if(PassiveSkillDefinition.TryGetNextPassive(psd, out LockingDef))
			{
				if(LockingDef != null && PassiveSkillDefinition.IsAvailable(LockingDef) == true && PassiveSkillDefinition.PassiveUnlockData.Inst.IsUnlocked(LockingDef.Id) == false)
				{
					// The level-up badge shows only when the pending level is above 1; a pending
					// level 1 is a first unlock.
					LevelUp = LockingDef.Level == 1 ? false : true;
					State = SimpleSkillInfo.ESKILL_STATE.Upgradable;
				}
				else
				{
					State = SimpleSkillInfo.ESKILL_STATE.Equipable;
					LevelUp = false;
				}
				
			}
			else
			{
				State = SimpleSkillInfo.ESKILL_STATE.Equipable;
				LevelUp = false;
			}
			
		}
		else // notUnlock
		{
			LevelUp = psd.Level == 1 ? false : true;

			if(IsFirstLockedSkill(psd) == false)
			{
				PassiveSkillDefinition temp = null;
				
				if(PassiveSkillDefinition.TryGetPreviousPassive(psd, out temp))
				{
					// The recursive call has done all remaining setup, so this call must stop.
					Init2(owner, temp, isAvailable);
					return;
				}

				State = SimpleSkillInfo.ESKILL_STATE.Upgradable;
			}
			else
			{
				State = SimpleSkillInfo.ESKILL_STATE.Upgradable;
			}

		}

		Owner = owner;
		Def = psd;
		IsAvailable = isAvailable;

		_offSkillInfo.Init(Def, IsAvailable, SimpleSkillInfo.ETYPE.SkillInfo);
		_onSkillInfo.Init(Def, IsAvailable, SimpleSkillInfo.ETYPE.SkillInfo);

		// Resets to the off state; the mask is shown and IsOnDirect then snaps its scale to
		// _kDetailSize.
		_onLayer.SetActive(false);
		_onMask.SetActive(true);
		_diableLayer.SetActive(!IsAvailable);
		_diableLayer2.SetActive(!IsAvailable);

		IsOnDirect = false;

		// Without a selected unit, ForceDisable turns every state except Upgradable into Disable,
		// so unlocking stays possible.
		if(Owner.HasSelectedUnitView() == false)
		{
			ForceDisable();
		}
	}

	/// <summary>
	/// Re-evaluates the entry after an unlock, with Def already moved on by OnUnlock. It follows
	/// Init2's state rules but refreshes the on-side info with UpgradeTo, and clears the new badge
	/// first.
	/// </summary>
	private void UpgradeEffect()
	{
		CheckNew(Def, IsAvailable);
		SetNew(Def, IsAvailable);

		if(IsAvailable == false)
		{
			State = SimpleSkillInfo.ESKILL_STATE.Locked;
			LevelUp = false;
		}
		else if(PassiveSkillDefinition.PassiveUnlockData.Inst.IsUnlocked(Def.Id)) //unlocked already
		{
			if(PassiveSkillDefinition.TryGetNextPassive(Def, out LockingDef))
			{
				if(LockingDef != null && PassiveSkillDefinition.IsAvailable(LockingDef) == true && PassiveSkillDefinition.PassiveUnlockData.Inst.IsUnlocked(LockingDef.Id) == false)
				{
					State = SimpleSkillInfo.ESKILL_STATE.Upgradable;
					LevelUp = LockingDef.Level == 1 ? false : true;
				}
				else
				{
					State = SimpleSkillInfo.ESKILL_STATE.Equipable;
					LevelUp = false;
				}
			}
			else
			{
				State = SimpleSkillInfo.ESKILL_STATE.Equipable;
				LevelUp = false;
			}
				
		}
		else // notUnlock
		{
			State = SimpleSkillInfo.ESKILL_STATE.Upgradable;
			LevelUp = Def.Level == 1 ? false : true;

			// Here only a still-locked first locked level steps back to its previous level; the
			// recursive call finishes the refresh.
			if(IsFirstLockedSkill(Def))
			{
				PassiveSkillDefinition temp = null;
				
				if(PassiveSkillDefinition.TryGetPreviousPassive(Def, out temp))
				{
					Def = temp;
					UpgradeEffect();
					return;
				}
			}
		}

		_offSkillInfo.Init(Def, IsAvailable, SimpleSkillInfo.ETYPE.SkillInfo);
		_onSkillInfo.UpgradeTo(Def);

		_diableLayer.SetActive(!IsAvailable);
		_diableLayer2.SetActive(!IsAvailable);

		Owner.UpdateNew();
		if(Owner.HasSelectedUnitView() == false)
		{
			ForceDisable();
		}
	}

	private void ForceDisable()
	{
		if(State != SimpleSkillInfo.ESKILL_STATE.Upgradable)
		{
			State = SimpleSkillInfo.ESKILL_STATE.Disable;
		}
	}

	/// <summary>
	/// Selects this entry through the owner, then marks an unlocked level-1 skill as seen and
	/// refreshes the badges.
	/// </summary>
	private void OnToggle()
	{
		Owner.OnSelectedRune(this);

		CheckNew(Def, IsAvailable);
		SetNew(Def, IsAvailable);
		Owner.UpdateNew();
	}

	private void OnEquip()
	{
		Owner.OnLearnSkill();
	}

	/// <summary>
	/// When Def and LockingDef are both level 1, Def's id is unlocked, otherwise LockingDef's; Def
	/// then becomes LockingDef.
	/// </summary>
	private void OnUnlock()
	{
		if (Def.Level == 1 && LockingDef.Level == 1)
		{
			PassiveSkillDefinition.PassiveUnlockData.Inst.SetUnlock(Def.Id);		//set unlock
		}
		else
		{
			PassiveSkillDefinition.PassiveUnlockData.Inst.SetUnlock(LockingDef.Id); //set unlock
		}
		Def = LockingDef;

		PassiveSkillDefinition.PassiveUnlockData.Inst.SetUnlock(LockingDef.Id); //set unlock

		PopupUIManager.Shared.DeactivePopup();
		LobbyUIManager.Shared.StartSkillUnlockEvent(Def);
		// Assignment replaces any callback stored there before; the entry refreshes only when the
		// lobby invokes it.
		LobbyUIManager.OnSkillUnlockPopupEvent = delegate()
		{
			LocalNewController.Shared.Refresh();
			UpgradeEffect();
		};

		// Reports the id of the level just unlocked, since Def was moved to LockingDef above.
		EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Skill_Unlock, EventAnalysisManager.EPARAM_TYPE.Skill, Def.Id);
	}

	private void CheckNew(PassiveSkillDefinition psd, bool isAvailable)
	{
		if(isAvailable == true && psd.Level == 1 && PassiveSkillDefinition.PassiveUnlockData.Inst.IsUnlocked(psd.Id) == true)
		{
			LocalNewController.Shared.AddOldList(LocalNewController.NewType.Rune, psd.Id);
		}
	}

	/// <summary>
	/// The new badge appears only for an available level-1 skill the tracker still lists as new.
	/// </summary>
	private void SetNew(PassiveSkillDefinition psd, bool isAvailable)
	{
		if(isAvailable == true)
		{
			if(psd.Level == 1)
			{
				_new.SetActive(LocalNewController.Shared.IsNew(LocalNewController.NewType.Rune, psd.Id));
			}
			else
			{
				_new.SetActive(false);
			}
		}
		else
		{
			_new.SetActive(false);
		}
	}

	public bool IsFinishedMaskMove { get; set; }

	/// <summary>
	/// _time grows by twice the delta and snaps to 1 at 0.6, e.g. deltas of 0.1 give 0.2, 0.4, then
	/// 1. Each step lerps from the current scale toward the target, so the move eases out and lands
	/// exactly on it at 1.
	/// </summary>
	public void AdvanceTime(float delta)
	{
		if(IsFinishedMaskMove)
		{
			return;
		}

		_time += delta * 2f;
		_time = _time >= 0.6f ? 1f : _time;

		if(_time >= 1f)
		{
			IsFinishedMaskMove = true;
		}

		if(IsOn)
		{
			_onMask.transform.SetScaleY(Mathf.Lerp(_onMask.transform.localScale.y, 0f, _time));
		}
		else
		{
			_onMask.transform.SetScaleY(Mathf.Lerp(_onMask.transform.localScale.y, _kDetailSize, _time));

			// The on layer is hidden only after the mask has fully moved, so its content stays
			// visible during the animation.
			if(IsFinishedMaskMove)
			{
				_offLayer.SetActive(!_isOn);
				_onLayer.SetActive(_isOn);
			}
		}
	}

	/// <summary>
	/// Registers every SimpleTargetFinder on this object for tutorial targeting.
	/// </summary>
	public void OnTutorialRune()
	{
		foreach(var target in GetComponents<SimpleTargetFinder>())
		{
			target.Add();
		}
	}

	private void OnDestroy()
	{
		Owner = null;
	}
}
