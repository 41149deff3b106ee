/*
 * A skill icon in the guardian select UI showing an upgrade definition's icon and level. When
 * selected it uses the sprite's original material and a glow; when not selected it uses a grey
 * material built on the same texture. Init must run before SetSelected because both materials are
 * created there.
 */
using UnityEngine;

public class TWGuardianSelectSkill : MonoBehaviour
{
    [SerializeField] private tk2dSprite _sprSkill;
    [SerializeField] private tk2dSlicedSprite _sprGlow;
    [SerializeField] private tk2dTextMesh _txtLevel;

    private TWGuardianSelectUIManager _manager;
    private GuardianUpgradeDefinition _def;

    Material grayMaterial;
    Material normalMaterial;

    public GuardianUpgradeDefinition Def {
        get {
            return _def;
        }
    }

    public void Init(TWGuardianSelectUIManager manager, GuardianUpgradeDefinition def){
        _manager = manager;
        _def = def;

        _sprSkill.SetSprite(_def.icon);
        _sprGlow.renderer.enabled = false;
        if(_txtLevel != null) _txtLevel.text = string.Format("{0}", _def.level);

        // Materials are created only on the first Init, so later Inits reuse them, along with the
        // texture taken from the first icon's material.
        if(grayMaterial == null)
        {
            grayMaterial = new Material(Shader.Find("FenvoRa/BlendVertexColor_Darken"));
            grayMaterial.mainTexture = _sprSkill.renderer.material.mainTexture;
            grayMaterial.SetFloat("_Grey", 1f);

            // The shared material is captured before any swap, so SetSelected(true) can restore
            // it.
            normalMaterial = _sprSkill.renderer.sharedMaterial;
        }
    }

    public void SetSelected(bool isTrue){
        _sprGlow.renderer.enabled = isTrue;

        if(isTrue) 
            _sprSkill.renderer.sharedMaterial = normalMaterial;
        else
            _sprSkill.renderer.sharedMaterial = grayMaterial;
    }
}
