/*
 * Fills a small unit card with a portrait, grade, class label, level, party label and
 * reinforcement text. Set with a BattleUnitDefinition shows a real unit, Set with strings shows
 * dummy data, SetSimple shows a preview, and SetDummy blanks the card. The grade goes to a text
 * mesh when there is one, or else to a star display. The class label glows only for grade 6
 * characters whose legendary or limited weapon is also grade 6.
 */
using UnityEngine;

public class SimpleUnitinfo : MonoBehaviour
{	
    [SerializeField]
	private tk2dClippedSprite   _heroPortrait;
	
	[SerializeField]
	private tk2dTextMesh        _grade;
	[SerializeField]
	private tk2dSprite          _class;
	[SerializeField]
	private tk2dTextMesh        _level;
    [SerializeField]
    private GameObject          _joinLayer;
    [SerializeField]
    private tk2dSprite          _joinLabel;
    [SerializeField]
    private tk2dTextMesh        _joinLabelText;
    [SerializeField]
    private StarSetting         _star;
    [SerializeField]
    private tk2dTextMesh        _txtReinforce;

    /// <summary>
    /// When there is no grade mesh, the string must parse as an integer for the stars: "5" shows
    /// five stars.
    /// </summary>
    private string Grade { set { if (_grade != null) { _grade.text = value; } else if (_star != null) { _star.SetStar(int.Parse(value), StarSetting.Anchor.Center); } } }
    private string Level { set { if (_level != null) { _level.text = value; } } }
    /// <summary>
    /// Preset indices 0 to 2 choose the team frame and text. Any other index leaves the previous
    /// label content while the layer is still shown.
    /// </summary>
    private bool JoinLabel
    {
        set
        {
            if(_joinLayer != null)
            {
                _joinLayer.SetActive(value);
                if(value && _joinLabel != null && _joinLabelText != null)
                {
                    switch (PlayerInfo.Shared.PresetIndex)
                    {
                        case 0:
                            _joinLabel.SetSprite("ui_iconframe_02-02");
                            _joinLabelText.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PRESET_TEAM1");
                            break;
                        case 1:
                            _joinLabel.SetSprite("ui_iconframe_03-02");
                            _joinLabelText.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PRESET_TEAM2");
                            break;
                        case 2:
                            _joinLabel.SetSprite("ui_iconframe_04-02");
                            _joinLabelText.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_PRESET_TEAM3");
                            break;
                    }       
                }
            }
        }
    }

    #region SET INFO
    // set : 실제 유닛.
    public void Set(BattleUnitDefinition def, string face = null)
	{
		if (def != null)
		{
            gameObject.SetActive(true);
			// The party label is shown only when the current party contains this unit.
			JoinLabel = PlayerInfo.Shared.party.Contains(def);

			Grade = def.character.grade.ToString();
			Level = string.Format("LV{0}", def.PlayerUnitExData.level);
			if(def.character.grade == 6) {
				if (def.Weapon.Rarity == EWEAPON_RARITY_TYPE.LEGENDARY || def.Weapon.Rarity == EWEAPON_RARITY_TYPE.LIMITED) {
					if (def.Weapon.grade == 6) { 
						_class.ChangeClassLabelByClassGlowed(def.character.battleClass.unitClassType);
					} else {
						_class.ChangeClassLabelByClass(def.character.battleClass.unitClassType);
					}
				} else {
					_class.ChangeClassLabelByClass(def.character.battleClass.unitClassType);
				}
			} else {
				_class.ChangeClassLabelByClass(def.character.battleClass.unitClassType);
			}
			// A face name passed by the caller replaces the unit's own face texture.
			_heroPortrait.SetSprite(ResourceManager.Shared.AllFaceCollection, face != null ? face : def.GetUnitFaceTexture());

            if (_txtReinforce != null)
            {
                // A training step of 0 shows nothing, the maximum step shows "+MAX", and step 3 of
                // 5 shows "+3". Because 0 is checked first, a unit whose maximum is 0 shows
                // nothing.
                if (def.trainingStep == 0)
                    _txtReinforce.text = string.Empty;
                else if (def.trainingStep == def.maxTrainingStep)
                    _txtReinforce.text = "+MAX";
                else
                    _txtReinforce.text = string.Format("+{0}", def.trainingStep);
            }
        }
		else
		{
            gameObject.SetActive(false);
		}
	}


	// set : 더미(데이블 퀘스트 인벤 등.)
	public void Set(	string		face,
						string		grade,
						string		level,
						UnitClassType	unit_class)
	{
		// Unlike the other Set, this does not change the active state, the party label or the
		// reinforcement text, so these keep their earlier values.
		Grade = grade;
		Level = string.Format("LV{0}", level);
		_class.ChangeClassLabelByClass(unit_class);
		_heroPortrait.SetSprite(ResourceManager.Shared.AllFaceCollection, face);
	}

	// set : 미리보기 유닛 (퀘스트 참여자 보여줄때)
	public void SetSimple(	BattleUnitDefinition	def)
	{
		// This re-activates the grade and class objects that SetDummy hides. The portrait is set
		// by name only, without the face collection that Set uses.
		_grade.gameObject.SetActive(true);
		_class.gameObject.SetActive(true);
		Grade = def.character.grade.ToString();
		_class.renderer.enabled = true;
		if(def.character.grade == 6) {
			if (def.Weapon.Rarity == EWEAPON_RARITY_TYPE.LEGENDARY || def.Weapon.Rarity == EWEAPON_RARITY_TYPE.LIMITED) {
				if (def.Weapon.grade == 6) { 
					_class.ChangeClassLabelByClassGlowed(def.character.battleClass.unitClassType);
				} else {
					_class.ChangeClassLabelByClass(def.character.battleClass.unitClassType);
				}
			} else {
				_class.ChangeClassLabelByClass(def.character.battleClass.unitClassType);
			}
		} else {
			_class.ChangeClassLabelByClass(def.character.battleClass.unitClassType);
		}
		_heroPortrait.SetSprite(def.GetUnitFaceTexture());
    }

	/// <summary>
	/// Hides the grade and class and shows a fixed placeholder portrait; SetSimple undoes this.
	/// </summary>
	public void SetDummy()
	{
		_grade.gameObject.SetActive(false);
		_class.gameObject.SetActive(false);
		_heroPortrait.SetSprite("ui_collection_icon_03");
    }
    #endregion


    public void OnDestroy()
    {
        // Destroys the portrait component immediately when this card is destroyed.
        Object.DestroyImmediate(_heroPortrait);
        _heroPortrait = null;
    }
}
