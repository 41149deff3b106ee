/*
 * One selectable unit row in the costume purchase list. Init shows the unit's portrait, stars,
 * class label, level and training step. A click reports the unit key to the owning popup, and
 * Marked swaps between the normal and selected button objects.
 */
using UnityEngine;

class ShopCostumeItem : MonoBehaviour {
	
	public ShopCostumeConfirmUI Owner;
	
	private BattleUnitDefinition _unitDefinition;
	public BattleUnitDefinition UnitDefinition{
		get{ return _unitDefinition; }
		set{ _unitDefinition = value; }
	}
	
	public StarSetting star;
	public tk2dSprite classLabel;
	public tk2dTextMesh txtLevel;
	public tk2dTextMesh txtUnitTrainingStep;
	public tk2dClippedSprite unitPortrait;
	
	[SerializeField]
	private GameObject _btnNormal;
	
	[SerializeField]
	private GameObject _btnSelected;
	
	private bool marked = false;
	public bool Marked{
		get{ return marked; }
		set{
			// The objects are toggled only when the value changes, so the prefab must start with
			// the unmarked look to match the false default.
			if( marked != value ){
				marked = value;
				if( marked ){
					_btnNormal.SetActive(false);
					_btnSelected.SetActive(true);
				}else{
					_btnNormal.SetActive(true);
					_btnSelected.SetActive(false);
				}
			}
		}
	}

	public void Init(ShopCostumeConfirmUI owner, BattleUnitDefinition definition)
	{
		Owner = owner;
		UnitDefinition = definition;
		unitPortrait.SetSprite(definition.GetUnitFaceTexture());
		
		star.SetStar(definition.character.grade, StarSetting.Anchor.Center);
		
		// The glowing class label requires a grade-6 unit holding a grade-6 weapon of legendary or
		// limited rarity. Any other unit gets the plain label.
		if( definition.character.grade == 6 && (definition.Weapon.Rarity == EWEAPON_RARITY_TYPE.LEGENDARY || definition.Weapon.Rarity == EWEAPON_RARITY_TYPE.LIMITED) && definition.Weapon.grade == 6 )
		{
			DashExtension.ChangeClassLabelByClassGlowed(classLabel, definition.character.battleClass.unitClassType);
		}
		else
		{
			DashExtension.ChangeClassLabelByClass(classLabel, definition.character.battleClass.unitClassType);
		}
		
		txtLevel.text = string.Format( "LV{0}", definition.PlayerUnitExData.level );
		// Training step 0 shows nothing, the maximum step shows "MAX", and other steps show "+N",
		// so step 3 gives "+3".
		if (definition.trainingStep == 0)
		{
			txtUnitTrainingStep.text = string.Empty;
		}
		else if (definition.trainingStep == definition.maxTrainingStep)
		{
			txtUnitTrainingStep.text = "MAX";
		}
		else
		{
			txtUnitTrainingStep.text = string.Format( "+{0}", definition.trainingStep );
		}
	}
	
	void OnClick()
	{
		Owner.SetSelectUnit(_unitDefinition.key);
	}

	public void OnDestroy()
	{
		unitPortrait = null;
		Owner = null;
	}
}
