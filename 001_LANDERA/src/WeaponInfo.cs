/*
 * Fills a weapon detail panel from one OwnedWeaponDefinition. Set stores the definition, and the
 * OwnedWeaponDef setter caches its weaponDefinition as BattleWeaponDef. Set then fills the grade,
 * class, icon and level, then the name, costs, stats and owner section, and finally picks the
 * normal or legend layout and the convert option slots. Each text property writes only when its
 * mesh is assigned, so a prefab may leave any of them out. OnSellLayer and OnDisassembleLayer
 * switch which cost layer is visible, and Update scrolls the legendary owner text.
 */
using UnityEngine;

public class WeaponInfo : MonoBehaviour
{
	//무기 아이콘 리스트
	#region Members
	[SerializeField] tk2dSprite _icon;
	[SerializeField] tk2dTextMesh _grade;
	[SerializeField] tk2dSprite _class;
	[SerializeField] tk2dTextMesh _level;
	[SerializeField] tk2dTextMesh _name;
	[SerializeField] tk2dTextMesh _speed;
	[SerializeField] tk2dTextMesh _attack;
	[SerializeField] tk2dTextMesh _sellCost;
	[SerializeField] tk2dTextMesh _dismantleCost;
	[SerializeField] GameObject _sellLayer;
	[SerializeField] GameObject _dismantleLayer;
	[SerializeField] GameObject _goDescriptionAntiqueBG;
	[SerializeField] ConvertOptionUI[] _convertOptions;
	[SerializeField] GameObject _legendLayer;
	[SerializeField] GameObject _normalLayer;
	[SerializeField] GameObject _ownerInfoLayer;
	[SerializeField] GameObject _ownerInfoLayer_NormalDefault;
	[SerializeField] GameObject _ownerInfoLayer_LegendDefault;
	[SerializeField] tk2dTextMesh _textLegendaryOwner;
	[SerializeField] MovingText _legendaryOwner;
	[SerializeField] tk2dClippedSprite _ownerIcon;
	[SerializeField] StarSetting _ownerGrade;

	OwnedWeaponDefinition _ownedWeaponDef = null;
	#endregion

	#region Properties
	public string Grade
	{
		set
		{
			if (_grade != null)
				_grade.text = value;
		}
	}

	//강화단계
	public string Level
	{
		set
		{
			if(_level != null)
				_level.text = value;
		}
	}

	string Name
	{
		set
		{
			if(_name != null)
				_name.text = value;
		}
	}

	string Speed
	{
		set
		{
			if(_speed != null)
				_speed.text = value;
		}
	}

	string Attack
	{
		set
		{
			if(_attack != null)
				_attack.text = value;
		}
	}

	string SellCost
	{
		set
		{
			if (_sellCost != null)
				_sellCost.text = value;
		}
	}

	string DismantleCost
	{
		set
		{
			if (_dismantleCost != null)
				_dismantleCost.text = value;
		}
	}

	string TextLegendaryOwner
	{
		set
		{
			if (_legendaryOwner != null)
				_legendaryOwner.Text = value;
		}
	}

	/// <summary>
	/// Assign through this property rather than the field, so BattleWeaponDef stays in step with it
	/// and becomes null when the value is null.
	/// </summary>
	OwnedWeaponDefinition OwnedWeaponDef
	{
		get { return _ownedWeaponDef; }
		set
		{
			_ownedWeaponDef = value;
			BattleWeaponDef = (null == _ownedWeaponDef) ? null : _ownedWeaponDef.weaponDefinition;
		}
	}

	Vector3 _originPos;
	bool _posSaved = false;

	/// <summary>
	/// Records the icon's local position only on the first call, so every later Set passes that
	/// first position to EtcUtils.SetWeapon instead of the icon's current one.
	/// </summary>
	void SaveDefaultWeaponPos()
	{
		if (!_posSaved)
		{
			_originPos = _icon.transform.localPosition;
			_posSaved = true;
		}
	}
	#endregion

	void Update()
	{
		if(_legendaryOwner != null)
			_legendaryOwner.AdvanceTime(Time.deltaTime);
	}

	BattleWeaponDefinition BattleWeaponDef { get; set; }
	public void Set(OwnedWeaponDefinition def)
	{
		// A null definition leaves the panel showing whatever it had before.
		if (def != null)
		{
			OwnedWeaponDef = def;

			SetWeaopnVisual();
			SetWeaponData();
			if (_legendaryOwner != null)
				_legendaryOwner.Enable = BattleWeaponDef.IsLegendary();
			// Upgradable weapons share the legend layout with legendary ones.
			if (BattleWeaponDef.IsUpgradable() || BattleWeaponDef.IsLegendary())
				SetLegendWeaponStyle();
			else
				SetNormalWeaponStyle();

			// Antique weapons hide every convert slot. Any other weapon shows all of them and
			// gives slot i the option index i.
			for (int i = 0; i < _convertOptions.Length; i++)
			{
				if (def.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.ANTIQUE)
					_convertOptions[i].gameObject.SetActive(false);
				else
				{
					_convertOptions[i].gameObject.SetActive(true);
					_convertOptions[i].Set(OwnedWeaponDef, i, false);
				}
			}

			if (_goDescriptionAntiqueBG != null)
				_goDescriptionAntiqueBG.SetActive(def.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.ANTIQUE);
		}
	}

	/// <summary>
	/// The two layer switches are exclusive; each one hides the other layer before showing its own.
	/// </summary>
	public void OnSellLayer()
	{
		if(_dismantleLayer != null)
			_dismantleLayer.SetActive(false);

		if(_sellLayer != null)
			_sellLayer.SetActive(true);
	}

	public void OnDisassembleLayer()
	{
		if (_sellLayer != null)
			_sellLayer.SetActive(false);

		if (_dismantleLayer != null)
			_dismantleLayer.SetActive(true);
	}

	// 무기 등급 및 클래스 셋팅
	void SetWeaopnVisual()
	{
		Grade = OwnedWeaponDef.weaponDefinition.grade.ToString();

		if(_class != null)
			DashExtension.ChangeClassLabelByWeapon(_class, OwnedWeaponDef.weaponDefinition.category.categoryType);

		SaveDefaultWeaponPos();
		EtcUtils.SetWeapon(_icon, OwnedWeaponDef.weaponDefinition, _originPos);

		// Antique and bait weapons show an empty level instead of the level string.
		if (OwnedWeaponDef.weaponDefinition.Rarity == EWEAPON_RARITY_TYPE.ANTIQUE
		    || OwnedWeaponDef.IsBait())
		{
			Level = string.Empty;
			return;
		}
		
		Level = OwnedWeaponDef.GetWeaponLevelString();
	}

	//무기의 스펙 셋팅
	void SetWeaponData()
	{
		if (BattleWeaponDef == null)
			return;

		Name = TextLocaleDefinition.GetCurrentLocaleText(BattleWeaponDef.name);
		// For bait weapons the sell cost is looked up by grade and key name, for others by grade
		// alone. The dismantle iron uses the same call in both cases.
		if (BattleWeaponDef.IsBait())
		{
			SellCost = WeaponSellCostData.GetSellCost(BattleWeaponDef.grade, BattleWeaponDef.keyname).ToString();
			DismantleCost = WeaponDismantlePropsData.GetRewardIron(BattleWeaponDef).ToString();
		}
		else
		{
			SellCost = WeaponSellCostData.GetSellCost(BattleWeaponDef.grade).ToString();
			DismantleCost = WeaponDismantlePropsData.GetRewardIron(BattleWeaponDef).ToString();
		}
			
		Attack = BattleWeaponDef.attackDamage.ToString();
		Speed = BattleWeaponDef.attackCountPerSec.ToString();

		//무기 장착 주인 찾기
		foreach (var item in PlayerInfo.Shared.ownUnits)
		{
			if (item.weaponKey == OwnedWeaponDef.keyname)
			{
				if (_ownerIcon != null)
					_ownerIcon.SetSprite(ResourceManager.Shared.AllFaceCollection, item.GetUnitFaceTexture());
				if(_ownerInfoLayer != null)
					_ownerInfoLayer.SetActive(true);
				if(_ownerInfoLayer_NormalDefault != null)
					_ownerInfoLayer_NormalDefault.SetActive(false);
				if (_ownerInfoLayer_LegendDefault != null)
					_ownerInfoLayer_LegendDefault.SetActive(false);
				if (_ownerGrade != null)
					_ownerGrade.SetStar(item.character.grade, StarSetting.Anchor.Center);
				return;
			}
		}
		// With no owner, the default layer follows the same legendary-or-upgradable test that
		// picks the weapon style.
		if(_ownerInfoLayer != null)
			_ownerInfoLayer.SetActive(false);
		if(_ownerInfoLayer_NormalDefault != null)
			_ownerInfoLayer_NormalDefault.SetActive(!(BattleWeaponDef.IsLegendary() || BattleWeaponDef.IsUpgradable()));
		if (_ownerInfoLayer_LegendDefault != null)
			_ownerInfoLayer_LegendDefault.SetActive(BattleWeaponDef.IsLegendary() || BattleWeaponDef.IsUpgradable());
		// 전설무기일때 귀속 캐릭터 이름 표시
		if (BattleWeaponDef.IsLegendary())
			TextLegendaryOwner = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_EXCLUSIVE"), TextLocaleDefinition.GetCurrentLocaleText(WeaponOptionDefinition.GetFromWeaponKey(OwnedWeaponDef.weaponDefinition.keyname).ReqHeroName));
		else
			TextLegendaryOwner = string.Empty;
	}

	/// <summary>
	/// Each layer is toggled only when its state differs from the target, so repeated calls leave
	/// active layers untouched.
	/// </summary>
	void SetNormalWeaponStyle()
	{
		if (_legendLayer != null && _legendLayer.activeSelf)
			_legendLayer.SetActive(false);
		if (_normalLayer != null && !_normalLayer.activeSelf)
			_normalLayer.SetActive(true);
	}
	void SetLegendWeaponStyle()
	{
		if (_normalLayer != null && _normalLayer.activeSelf)
			_normalLayer.SetActive(false);
		if (_legendLayer != null && !_legendLayer.activeSelf)
			_legendLayer.SetActive(true);
	}
}
