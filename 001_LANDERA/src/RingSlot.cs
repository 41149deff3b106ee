/*
 * Shows one ring sub-option slot. If the option at its index has no definition, the slot shows a
 * locked message for that index. Otherwise it styles the type and description by option category
 * and writes their localized text. When a MovingText is assigned, it replaces the plain
 * description and scrolls each frame from Update.
 */
using UnityEngine;

public class RingSlot : MonoBehaviour
{
    const int MAX_SUBOPTION = 3;

    [SerializeField] tk2dTextBoxStyleData _atkData              = null;
    [SerializeField] tk2dTextBoxStyleData _defData              = null;
    [SerializeField] tk2dTextBoxStyleData _utlkData             = null;
    [SerializeField] tk2dTextBoxStyleData _excData              = null;
    [SerializeField] tk2dTextBoxStyleData _rndData              = null;
    [SerializeField] tk2dTextBoxStyleData _none                 = null;

    [SerializeField] tk2dTextBoxStyleData _excDescData          = null;
    [SerializeField] tk2dTextBoxStyleData _elseDescData         = null;

    [SerializeField] tk2dTextMesh _Type                         = null;
    [SerializeField] tk2dTextMesh _Description                  = null;
    [SerializeField] tk2dTextMesh _NotAvailable                 = null;

	[SerializeField] MovingText _MovingDescription;

    /// <summary>
    /// Locale keys of the lock messages, one for each slot index 0 to 2.
    /// </summary>
    string[] _rockText = new string[MAX_SUBOPTION];

    /// <summary>
    /// Filled when the object is constructed, so the keys exist before any Set call.
    /// </summary>
    RingSlot()
    {
        _rockText[0] = "TEXT_RING_NEED_GRADE_2";
        _rockText[1] = "TEXT_RING_NEED_GRADE_3";
        _rockText[2] = "TEXT_RING_NEED_GRADE_5";
    }

    void OnDestroy()
    {
        _atkData = null;
        _defData = null;
        _utlkData = null;
        _excData = null;
        _rndData = null;
        _none = null;
        _excDescData = null;
        _elseDescData = null;
    }

	public void Update()
	{
		if(_MovingDescription != null)
			_MovingDescription.AdvanceTime(Time.deltaTime);
	}

    public void Set(OwnedRingDefinition def, int index)
    {
        // index selects both the sub option and the lock text, so it must be 0 to 2 and within
        // OptionSub.
        RingOptionDefinition optionDef = def.OptionSub[index].GetOptionDefinition();

        if (optionDef == null)
        {
            _Type.gameObject.SetActive(false);
            _Description.gameObject.SetActive(false);
            _NotAvailable.gameObject.SetActive(true);

            _NotAvailable.text = TextLocaleDefinition.GetCurrentLocaleText(_rockText[index]);
            return;
        }

        string _keyName = def.OptionSub[index].ID;
        float _value = def.OptionSub[index].Value;

        // Any category not listed here leaves both text boxes with the styles they already had.
        switch (optionDef.optionCategory)
        {
            case RING_OPTION_CATEGORY.ATTACK:
                _Type.GetComponent<tk2dTextBoxHelper>().StyleData = _atkData;
                _Description.GetComponent<tk2dTextBoxHelper>().StyleData = _elseDescData;
                break;
            case RING_OPTION_CATEGORY.DEFENSE:
                _Type.GetComponent<tk2dTextBoxHelper>().StyleData = _defData;
                _Description.GetComponent<tk2dTextBoxHelper>().StyleData = _elseDescData;
                break;
            case RING_OPTION_CATEGORY.UTILITY:
                _Type.GetComponent<tk2dTextBoxHelper>().StyleData = _utlkData;
                _Description.GetComponent<tk2dTextBoxHelper>().StyleData = _elseDescData;
                break;
            case RING_OPTION_CATEGORY.RARE:
                _Type.GetComponent<tk2dTextBoxHelper>().StyleData = _excData;
                _Description.GetComponent<tk2dTextBoxHelper>().StyleData = _excDescData;
                break;
        }

        _Type.gameObject.SetActive(true);
        _Description.gameObject.SetActive(true);
        _NotAvailable.gameObject.SetActive(false);

        _Type.text = TextLocaleDefinition.GetCurrentLocaleText(RingOptionDefinition.GetTextData(optionDef.optionCategory));
        string p_description = string.Format(TextLocaleDefinition.GetCurrentLocaleText(optionDef.name),
            RingOptionDefinition.GetValueText(optionDef.optionType, _value));
        
        // Scrolling is enabled only when the content is longer than the visible length, so content
        // 300 against length 200 scrolls and 150 does not. In this branch the plain _Description
        // text is not written.
        if(_MovingDescription)
        {
            _MovingDescription.Text = p_description;
            _MovingDescription.Enable = (_MovingDescription.ContentSize > _MovingDescription.Length);
        }
        else 
		{
			_Description.text = p_description;
		}
    }
}
