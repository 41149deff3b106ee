/*
 * One selectable sister entry in the guardian select list. Init stores the definition, the
 * managing UI and its index, sets the face sprite and localized name, and starts unchecked.
 * SetChecked shows or hides the check mark and its frame together.
 */
using UnityEngine;

public class TWGuardianSelectSister : MonoBehaviour
{
    [SerializeField] private tk2dClippedSprite _sprFace;
    [SerializeField] private tk2dTextMesh _txtName;
    [SerializeField] private tk2dSprite _sprChecked;
    [SerializeField] private tk2dSlicedSprite _sprCheckedFrame;
    [SerializeField] public tk2dUIToggleButton _toggle;

    [HideInInspector] public SisterSkillDefinition _sisterDef;

    private TWGuardianSelectUIManager _manager;
    private int _index;

    public void Init(SisterSkillDefinition def, TWGuardianSelectUIManager manager, int idx){
        _manager = manager;
        _sisterDef = def;
        _index = idx;

        _sprFace.SetSprite(def.DspTexture);
        _txtName.text = TextLocaleDefinition.GetCurrentLocaleText(def.SisterName);
        SetChecked(false);
        
    }

    public void SetChecked(bool isTrue){
        _sprChecked.renderer.enabled = isTrue;
        _sprCheckedFrame.renderer.enabled = isTrue;
    }
}
