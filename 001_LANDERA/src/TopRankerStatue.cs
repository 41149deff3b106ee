/*
 * Builds a darkened, frozen village unit for a weekly PvP top ranker, or destroys itself when
 * there is none. Ranks 1 to 3 are checked in order, and only the first ranker with a leader is
 * used. Update advances the unit's time, and OnDestroy frees it. Press and release tint the frame
 * and the unit, and a tap opens the ranker popup.
 */
using UnityEngine;

public class TopRankerStatue : MonoBehaviour
{
	[SerializeField] private tk2dSlicedSprite _sprite;
	[SerializeField] private Transform _pivot;
	[SerializeField] private DynamicText _name;

	private VillageUnit _unit;

	void Start()
	{
		Build();
	}

	public void Build()
	{
		// Rank i+1 reads the party entry at the same index i. The method returns after building
		// one statue.
		for (int i = 0; i < 3; ++i)
		{
			if (PvPWeeklyResult.HasRanker(i + 1))
			{
				PvPWeeklyResult ranker = PvPWeeklyResult.GetRanker(i + 1);
				BattleUnitDefinition leader = ranker.GetLeader();
				if (leader != null)
				{
					_name.Text = ranker.NickName;
					BattleCharacterDefinition character = null;
					BattleWeaponDefinition weapon = null;
					CostumeDefinition costume = null;

					OwnedWeaponDefinition ow;
					// The character is taken only when the weapon key resolves to an owned weapon.
					// Otherwise both stay null and the leader definition is used.
					if (string.IsNullOrEmpty(ranker.Party[i].weaponKey) == false)
					{
						if (ranker.OwnWeapons.TryGetValue(ranker.Party[i].weaponKey, out ow))
						{
							weapon = ow.weaponDefinition;
							character = ranker.Party[i].character;
						}
					}

					OwnedCostumeDefinition oc;
					if (string.IsNullOrEmpty(ranker.Party[i].costumeKey) == false)
					{
						if( ranker.OwnCostumes.TryGetValue(ranker.Party[i].costumeKey, out oc))
						{
							costume = oc.Definition;
						}
					}

					
					// A costume is applied only when both the character and the weapon were found.
					if (character != null && weapon != null)
					{
						if (costume != null)
						{
							_unit = VillageUnit.NewWithCostume(character, weapon, costume, _pivot, Vector3.zero);
						}
						else
						{
							_unit = VillageUnit.New(character, weapon, _pivot, Vector3.zero);
						}
					}
					else
					{
						_unit = VillageUnit.New(leader, _pivot, Vector3.zero);
					}						

					_unit.SetColors_Darken();

					_unit.Fbx.Stop();
					_unit.Fbx.Play("statue_mode", null);

					// Scheduled through MuInterval.SetUnique with 0.5f and 1. The callback stops
					// every animation, so the unit holds the statue_mode pose.
					MuInterval.SetUnique((runcount) =>
					{
						_unit.StopAllAnimation();
					},
					0.5f, 1);
					return;
				}
			}
		}

		// Reached when none of ranks 1 to 3 has a ranker with a leader, so no empty statue stays
		// in the scene.
		Destroy(gameObject);
	}

	void Update()
	{
		if (_unit != null)
		{
			_unit.AdvanceTime(Time.deltaTime);
		}
	}

	void OnDestroy()
	{
		if (_unit != null)
		{
			_unit.Free();
			_unit = null;
		}
	}

	void tk2dEvent_OnDown()
	{
		// Pressed state: the frame goes to mid grey and the unit darkens by 0.3. tk2dEvent_OnUp
		// sets both back.
		_sprite.color = new Color(0.5058824f, 0.5058824f, 0.5058824f, 1);

		if (_unit != null)
		{
			_unit.SetColors_Darken(1.0f, 0.3f);
		}
	}

	void tk2dEvent_OnUp()
	{
		_sprite.color = Color.white;
		if (_unit != null)
		{
			_unit.SetColors_Darken(1.0f, 0.0f);
		}
	}

	void tk2dEvent_ShowRanker()
	{
		PopupUIManager.Shared.CreatePopup(PopupType.TopRankerPopup, false);
	}
}
