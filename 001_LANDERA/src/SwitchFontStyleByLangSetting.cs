/*
 * Once on Start, swaps the tk2dTextBoxHelper's StyleData for the style that matches the current
 * locale, then removes itself. Portuguese, Spanish and German share PT_BR, and both Chinese
 * locales share ZH_CN. Any other locale, or a null field, leaves the style as it is.
 */
using UnityEngine;

public class SwitchFontStyleByLangSetting : MonoBehaviour {
    #region Field
    [SerializeField] public tk2dTextBoxStyleData KOR;
    [SerializeField] public tk2dTextBoxStyleData ENG;
    [SerializeField] public tk2dTextBoxStyleData JAP;
    [SerializeField] public tk2dTextBoxStyleData ZH_CN;   //!< 중국어 지원 추가
    [SerializeField] public tk2dTextBoxStyleData TH_TH;   //!< 태국어 지원 추가
    [SerializeField] public tk2dTextBoxStyleData PT_BR;   //!< 포루투칼어 + 스페인어 지원 추가
    #endregion

    #region System Method
    private void Start()
    {
        tk2dTextBoxHelper textStyle = GetComponent<tk2dTextBoxHelper>();

        if (textStyle == null)
        {
            // When there is no tk2dTextBoxHelper this returns before DestroyImmediate, so the
            // component stays attached.
            return;
        }

        tk2dTextBoxStyleData data = textStyle.StyleData;
        tk2dTextBoxStyleData nextFont = null;

        switch (TextLocaleDefinition.CurrentType)
        {
            case TextLocalType.KO_KR:
                nextFont = KOR;
                break;
            case TextLocalType.EN_US:
                nextFont = ENG;
                break;
            case TextLocalType.JA_JP:
                nextFont = JAP;
                break;
            case TextLocalType.PT_BR:
            case TextLocalType.ES_ES:
            case TextLocalType.DE_DE:
                nextFont = PT_BR;
                break;
            case TextLocalType.ZH_CN:
            case TextLocalType.ZH_TW:
                nextFont = ZH_CN;
                break;
        }
        
        // The assignment is skipped when the chosen style is already the current one.
        if (nextFont != null && nextFont != data)
        {
            textStyle.StyleData = nextFont;
        }

        DestroyImmediate(this);
    }
    #endregion
}
