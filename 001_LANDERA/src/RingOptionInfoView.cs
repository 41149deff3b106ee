/*
 * Shows one row of ring option help. Main options show the definition's own icon image, while sub
 * options show a shared sub-option icon. The help text is formatted with the option's minimum and
 * maximum through GetDecimal, and the style of the name depends on the sub option type key.
 */
using UnityEngine;

public class RingOptionInfoView : MonoBehaviour
{
	[SerializeField]
	private tk2dSprite			_ringIcon;
	[SerializeField]
	private GameObject			_ringIconSub;

	[SerializeField]
	private tk2dTextMesh		_grade;
	[SerializeField]
	private tk2dTextMesh		_name;

    [SerializeField]
    private tk2dTextBoxHelper   _nameStyle;
	[SerializeField]
	private tk2dTextMesh		_option;

	public void Init(RingOptionHelpDefinition def)
	{
        if(def.optionType == RingOptionHelpDefinition.OPTION_TYPE.MAIN)
        {
            _ringIconSub.SetActive(false);
            _ringIcon.gameObject.SetActive(true);
            _ringIcon.SetSprite(def.image);
        }else
        {
            _ringIconSub.SetActive(true);
            _ringIcon.gameObject.SetActive(false);
        }
        _grade.text = def.grade.ToString();
        _name.text = TextLocaleDefinition.GetCurrentLocaleText(def.text);
		// The localized help string receives the minimum as {0} and the maximum as {1}.
		_option.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText(def.help), GetDecimal(def.optionMin), GetDecimal(def.optionMax));
        // Known sub option type keys each get their own font style, and any other key falls back
        // to a default style.
        switch(def.text)
        {
            case "TEXT_RING_SUB_OPTION_TYPE_ATTACK":
                _nameStyle.StyleData = FontLinker.Get().Font1610;
                break;
            case "TEXT_RING_SUB_OPTION_TYPE_DEFENSE":
                _nameStyle.StyleData = FontLinker.Get().Font1632;
                break;
            case "TEXT_RING_SUB_OPTION_TYPE_UTILITY":
                _nameStyle.StyleData = FontLinker.Get().Font1626;
                break;
            case "TEXT_RING_SUB_OPTION_TYPE_RARE":
                _nameStyle.StyleData = FontLinker.Get().Font1633;
                break;
            default:
                _nameStyle.StyleData = FontLinker.Get().Font1404;
                break;
        }
    }

    /// <summary>
    /// Whole numbers print without decimals and other values print with one decimal place: 3.0
    /// gives "3" and 2.46 gives "2.5".
    /// </summary>
    public string GetDecimal(float f)
    {
        int i = (int)f;
        float decimalValue = f - i;
        if(decimalValue == 0.0f)
        {
            return i.ToString();
        }else
        {
            return f.ToString("0.0");
        }
    }
}
