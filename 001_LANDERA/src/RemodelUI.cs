/*
 * Shows one owned weapon's name, damage and speed with three convert slot rows, and sends convert
 * requests for those slots. Set stores Owner and Def, hands each RemodelUIView child a slot index
 * from 0 to 2, and turns on one of three cost layers: VIP, point or gold. A slot view calls
 * OnRemodel back with its index. On a successful "weapon_convert" reply, OnReactive reloads Def
 * from LocalDatabase by keyname and runs Set again, so Set must run before OnRemodel or OnReset.
 * Exit runs OnClose once, clears it, then removes the popup from the manager's list.
 */
using System.Collections;
using UnityEngine;

public class RemodelUI : Popup
{
	[SerializeField] private WeaponInfo _weaponInfo;

	[SerializeField] private tk2dTextMesh _weaponName;
	[SerializeField] private tk2dTextMesh _weaponPower;
	[SerializeField] private tk2dTextMesh _weaponSpeed;

	[SerializeField] private RemodelUIView _remodelInfo1;
	[SerializeField] private RemodelUIView _remodelInfo2;
	[SerializeField] private RemodelUIView _remodelInfo3;

	[SerializeField] private GameObject _btnOptionReset;

	//포인트 관련 개체
	[SerializeField] private GameObject _nonPointLayer;                 // 포인트 비활성화시
	[SerializeField] private GameObject _pointLayer;                    // 포인트 활성화시
	[SerializeField] private GameObject _vipLayer;
	[SerializeField] private tk2dTextMesh _txtPointVal;
	[SerializeField] private tk2dTextMesh _txtVipDesc;

	/// <summary>
	/// Invoked by Exit at most once per assignment, because Exit clears it right after the call.
	/// </summary>
	public VoidDelegate OnClose;

	///////////////////////////////////////////////////////////////
	// virtual functions
	public override void Init()
	{
		// Guarded because the shared info bar may not exist. OnReactive repeats the same call
		// after each convert.
		if (PlayerInfoBar.Shared != null)
		{
			PlayerInfoBar.Shared.OnWeaponConvert();
		}
	}

	public override void Exit()
	{
		if (OnClose != null)
		{
			OnClose();
		}
		// Clearing after the call means a second Exit does not run the same callback again.
		OnClose = null;
		PopupUIManager.Shared.ListPop(this);
	}
	///////////////////////////////////////////////////////////////


	/////////////////////////////////////////////////////////////
	//// properties
	public OwnedWeaponDefinition Def { get; private set; }
	public WeaponUI_WeaponView Owner { get; private set; }

	//// methods
	public void Set(WeaponUI_WeaponView owner, OwnedWeaponDefinition def)
	{
		Owner = owner;
		Def = def;
              		// The reset button shows only when the weapon is legendary and the global
              		// option-reset flag is on. Both must hold.
              		_btnOptionReset.SetActive(Def.IsLegendary() && GlobalSettingData.Shared.OnWeaponOptionReset);
              		_weaponInfo.Set(Def);

              		_weaponName.text = TextLocaleDefinition.GetCurrentLocaleText(Def.weaponDefinition.name);
              		// F0 rounds damage to a whole number, so 123.6 shows "124". F1 keeps one
              		// decimal, so a speed of 2 shows "2.0".
              		_weaponPower.text = $"{Def.weaponDefinition.attackDamage:F0}";
              		_weaponSpeed.text = $"{Def.weaponDefinition.attackCountPerSec:F1}";

              		// Indices 0, 1 and 2 map to Slot1 through Slot3, the same mapping OnRemodel
              		// uses when it reads the result.
              		_remodelInfo1.Set(this, def, 0);
              		_remodelInfo2.Set(this, def, 1);
              		_remodelInfo3.Set(this, def, 2);

              		// VIP wins over point and point wins over gold. Each branch leaves exactly one
              		// of the three layers active.
              		if(GlobalSettingData.Shared.IsVIPOn)
                  	{
	                    _vipLayer.SetActive(true);
	                    _pointLayer.SetActive(false);
	                    _nonPointLayer.SetActive(false);

	                    var resultRate = 0f;

	                    if(VIPDefinition.CurrentVIP.GetBenefit(VIP_BENEFIT_TYPE.WEAPON_CONVERT_RATE, out var value))
	                    {
		                    // The benefit is scaled by 100 for display, so a value of 0.15 becomes
		                    // 15.
		                    resultRate = (float)value * 100f;
	                    }

	                    // A missing benefit leaves resultRate at 0, which shows the no-VIP text
	                    // instead of a rate.
	                    if(resultRate > 0f)
	                    {
		                    _txtVipDesc.text = 
			                    string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_CONVERT_RATE"), resultRate);
	                    }
	                    else
	                    {
		                    _txtVipDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_VIP_NONE");
	                    }
                  	}
              		else if(GlobalSettingData.Shared.isPointWeaponOpen)
              		{
                  		_vipLayer.SetActive(false);

	                    _pointLayer.SetActive(true);
	                    _nonPointLayer.SetActive(false);

	                    // If the grade is not in the table, the point label keeps whatever text it
	                    // had before.
	                    if(GlobalSettingData.Shared.pointWeaponConvertTable.ContainsKey(def.weaponDefinition.grade))
                  		{
		                    _txtPointVal.text = $"{GlobalSettingData.Shared.pointWeaponConvertTable[def.weaponDefinition.grade]}";
                  		}
              		}
              		else // Gold
              		{
                  		_vipLayer.SetActive(false);

	                    _pointLayer.SetActive(false);
	                    _nonPointLayer.SetActive(true);
              		}
	}

	private void OnRemodelInfo()
	{
		var remodelInfoUi = PopupUIManager.Shared.CreatePopup(PopupType.RemodelInfoUI).GetComponent<RemodelInfoUI>();
	}

	public void OnRemodel(int slotIndex, bool isPoint = false)
	{
		Hashtable hash = NetHelper.PlayerIdParam;
		hash.Add("weaponid", Def.keyname);
		// The server slot number is one-based, so slotIndex 2 is sent as slot 3. The "point" key
		// is added only for point payment.
		hash.Add("slot", slotIndex + 1);
		if(isPoint)
		{
			hash.Add("point", true);
		}
		NetCommunicator.Request net = NetCommunicator.NewRequest("weapon_convert", hash, "EnchantWeapon", null, res =>
		{
			if (res.IsSucceed)
			{
				// OnReactive reloads Def before the slot fields below are read, so enchanntDef and
				// resultValue hold the post-convert values.
				OnReactive();
                              // Stored for LobbyUIManager to run after the enchant confirm. It
                              // stops the weapon NPC and plays its idle animation.
                              LobbyUIManager.OnFinishWeaponEnchantConfirm = () =>
                              {
                                  NPCManager.Shared.GetNPC(NPCManager.NPC_ID.NPC_WEAPON).StopMove();
                                  NPCManager.Shared.GetNPC(NPCManager.NPC_ID.NPC_WEAPON).Fbx.Play("idle");
                              };

				WeaponEnchantDefinition enchanntDef;
				float resultValue;
				if (slotIndex == 0)
				{
					enchanntDef = LocalDatabase.Shared.GetDefinition<WeaponEnchantDefinition>(Def.Slot1ID);
					resultValue = Def.Slot1Value;
				}
				else if (slotIndex == 1)
				{
					enchanntDef = LocalDatabase.Shared.GetDefinition<WeaponEnchantDefinition>(Def.Slot2ID);
					resultValue = Def.Slot2Value;
				}
				else
				{
					enchanntDef = LocalDatabase.Shared.GetDefinition<WeaponEnchantDefinition>(Def.Slot3ID);
					resultValue = Def.Slot3Value;
				}

				LobbyUIManager.Shared.StartWeaponConvertEvent(Def.keyname, enchanntDef.keyname, resultValue);

				EventAnalysisManager.Inst.cgpCheck_weaponConvert(Def.weaponDefinition.grade, EventAnalysisManager.Inst.weaponCategoryToInt(Def.weaponDefinition.category.categoryType));
			}
		});

		net.Call();
		// Runs after net.Call() whatever the response turns out to be.
		PlayerDataTracker.Shared.UpdatePlayerTrackingList(new[] { PlayerTrackingType.QUEST, PlayerTrackingType.WEAPON_ENHANCE, PlayerTrackingType.USE_RESOURCES });
	}

	public void OnReset()
	{
		var resetPopup =
			PopupUIManager.Shared.CreatePopup(PopupType.WeaponOptionReset).GetComponent<WeaponOptionResetUI>();
		resetPopup.Set(Def);
	}

	public override void OnReactive()
	{
		base.OnReactive();

		if(PlayerInfoBar.Shared != null)
		{
			PlayerInfoBar.Shared.OnWeaponConvert();
		}

		// Re-fetching by keyname replaces the stale definition. Set then rebuilds the header, all
		// three slots and the cost layers from it.
		Def = LocalDatabase.Shared.GetDefinition<OwnedWeaponDefinition>(Def.keyname);

		Set(Owner, Def);
	}
}
