/*
 * Fills one ranker panel from a weekly PvP result: a rank label and wing sprites for places 1 to
 * 3, up to three animated unit models with grade stars, and an optional VIP level. Set creates the
 * VillageUnit instances and stores them in _units. Update advances their animation each frame, and
 * OnDestroy frees them. Units added by Set stay in the list until OnDestroy clears it.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Component that serves as the top 3 PvP ranker's view.
/// </summary>
public class TopRankerView : MonoBehaviour
{
	#region Constants

	/// <summary>
	/// The number of player characters displayed.
	/// </summary>
	private const int kNUM_OF_UNITS = 3;

	#endregion

	#region Exposed member variables
	
	/// <summary>
	/// The rank label.
	/// </summary>
	[SerializeField] private tk2dTextMesh _rank = null;
	
	/// <summary>
	/// The nick name label.
	/// </summary>
	[SerializeField] private DynamicText _nickName = null;

	/// <summary>
	/// The wing icons.
	/// </summary>
	[SerializeField] private tk2dSprite[] _wings = null;
	
	/// <summary>
	/// The unit pivots.
	/// </summary>
	[SerializeField] private Transform[] _unitPivots = new Transform[kNUM_OF_UNITS];
	
	/// <summary>
	/// The unit grade settings.
	/// </summary>
	[SerializeField] private StarSetting[] _unitGrades = new StarSetting[kNUM_OF_UNITS];
	
	[SerializeField] private GameObject goVip = null;
	
	[SerializeField] private tk2dTextMesh txtVipLevel = null;
	
	#endregion

	#region Private member variables
	
	/// <summary>
	/// The displayed village units.
	/// </summary>
	private List<VillageUnit> _units = new List<VillageUnit>();
	
	#endregion
	
	#region Public methods
	
	
	public void Set(PvPWeeklyResult r)
	{	
		// The rank is looked up by nickname rather than read from the result. Only ranks 1 to 3
		// set the label and wings; any other value leaves the label empty and the wing sprites
		// unchanged.
		var rank = PvPWeeklyResult.GetRank( r.NickName );
		
		_rank.text = string.Empty;
		_nickName.Text = r.NickName;
		if ( rank > 0 && rank < 4 )
		{
			if (rank == 1)
			{
				_rank.text = string.Format( TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPREWARD_1ST") );
			}
			else if (rank == 2)
			{
				_rank.text = string.Format( TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPREWARD_2ND") );
			}
			else
			{
				_rank.text = string.Format( TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPREWARD_3RD") );
			}
			
			foreach ( var wing in _wings )
			{
				// For rank 2 this builds "ui_icon_pvp_wing_02". The literal 0 gives two digits
				// only because rank is below 4 here.
				wing.SetSprite( wing.Collection, string.Format("ui_icon_pvp_wing_0{0}", rank ) );
			}
		}
		
		for ( int i = 0; i < kNUM_OF_UNITS; ++i )
		{
			if ( i < r.Party.Count )
			{
				BattleCharacterDefinition equipChar = null;
				BattleWeaponDefinition equipWeapon = null;
				CostumeDefinition equipCostume = null;
				
				// A weapon key turns off the default weapon. The character is used only when the
				// key is found in OwnWeapons, so an unknown key falls through to the party-based
				// constructor.
				if (!string.IsNullOrEmpty(r.Party[i].weaponKey))
				{
					r.Party[i].useDefaultWeapon = false;
					OwnedWeaponDefinition equipItem;
					if (r.OwnWeapons.TryGetValue(r.Party[i].weaponKey, out equipItem))
					{
						equipWeapon = equipItem.weaponDefinition;
						equipChar = r.Party[i].character;
					}
				}
				
				OwnedCostumeDefinition costumeOwn;
				if (!string.IsNullOrEmpty(r.Party[i].costumeKey) && r.OwnCostumes.TryGetValue(r.Party[i].costumeKey, out costumeOwn))
				{
					equipCostume = costumeOwn.Definition;
				}
				
				VillageUnit newUnit;
				// A costume is applied only when both the character and the weapon were resolved;
				// otherwise it is ignored.
				if (equipChar != null && equipWeapon != null)
				{
					if (equipCostume != null)
					{
						newUnit = VillageUnit.NewWithCostume(
							equipChar,
							equipWeapon,
							equipCostume,
							_unitPivots[i],
							Vector3.zero,
							null);
						
					}
					else
					{
						newUnit = VillageUnit.New(
							equipChar, 
							equipWeapon, 
							_unitPivots[i], 
							Vector3.zero,
							(string)null);
					}
				}
				else
				{
					newUnit = VillageUnit.New(
						r.Party[i],
						_unitPivots[i], 
						Vector3.zero,
						(string)null);
				}
				_units.Add(newUnit);
			
				if (_unitGrades[i] != null)
				{
					// The stars show the party member's character grade, centred.
					_unitGrades[i].SetStar(r.Party[i].character.grade, StarSetting.Anchor.Center);
				}
			}
			else
			{
				// Slots past the party size hide their pivot and stars, so empty places show
				// nothing.
				if (_unitPivots[i] != null)
				{
					_unitPivots[i].gameObject.SetActive(false);
				}
				if (_unitGrades[i] != null)
				{
					_unitGrades[i].gameObject.SetActive(false);
				}
			}
		}
		
		// The VIP badge depends on the global setting, not on the result.
		if (GlobalSettingData.Shared.IsVIPOn)
		{
			goVip.SetActive(true);
			txtVipLevel.text = r.VipLevel.ToString();
		}
		else
		{
			goVip.SetActive(false);	
		}
	}
	
	#endregion
	
	#region Private methods
	
	/// <summary>
	/// Update the component.
	/// </summary>
	private void Update()
	{
		foreach( var unit in _units )
		{
			unit.AdvanceTime( Time.deltaTime );
		}
	}
	
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	private void OnDestroy()
	{
		// Units created by Set are owned here and released only on destroy.
		foreach (var unit in _units)
		{
			unit.Free();
		}
		_units.Clear();
	}
	#endregion
}
