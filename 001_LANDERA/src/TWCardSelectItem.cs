/*
 * Displays one purchasable upgrade card: icon, cost, optional level, a lock overlay and a
 * selection frame. Init fills the card from a definition. SetSelected switches between the
 * sprite's original material and a gray copy, and shows the badge only when the player holds
 * enough GP.
 */
using UnityEngine;

public class TWCardSelectItem : MonoBehaviour {

    [SerializeField] private tk2dSprite _sprBlock;
    [SerializeField] private tk2dTextMesh _txtGP;
    [SerializeField] private tk2dTextMesh _txtLevel;
    [SerializeField] private GameObject _goLockLayer;
    [SerializeField] private tk2dSprite _sprSelected;
    [SerializeField] private UnitUpgradeBadge _badge;

    public GuardianUpgradeDefinition definition;

    private Material grayMaterial;
    private Material normalMaterial;

	public void Init (GuardianUpgradeDefinition def, bool isLock) {
        // A null definition only shows the lock layer and leaves the previous definition, texts
        // and materials as they were.
        if ( def == null)
        {
            _goLockLayer.SetActive(true);
            return;
        }
        _sprBlock.SetSprite(def.icon);
        _txtGP.text = string.Format("X{0}", def.cost);
        if( _txtLevel != null )
            _txtLevel.text = string.Format("{0}", def.level);

        this.definition = def;

        _sprSelected.renderer.enabled = false;
        _goLockLayer.SetActive(isLock);

        // The gray material is built once, on the first Init that has a definition, from the
        // sprite's texture at that time. Later Inits reuse it.
        if (grayMaterial == null)
        {
            grayMaterial = new Material(Shader.Find("FenvoRa/BlendVertexColor_Darken"));
            grayMaterial.mainTexture = _sprBlock.renderer.material.mainTexture;
            grayMaterial.SetFloat("_Grey", 1f);

            normalMaterial = _sprBlock.renderer.sharedMaterial;
        }
	}

    public void SetSelected(bool isTrue)
    {
        _sprSelected.renderer.enabled = isTrue;
        if (isTrue)
        {
            _sprBlock.renderer.sharedMaterial = normalMaterial;
            if (_badge != null)
            {
                // Cost is counted in spaces, so the GP needed is cost times GPPerSpace. For
                // example, cost 2 at 50 per space needs 100 GP.
                if (this.definition != null && TWContext.Shared.OwnGP >= this.definition.cost * BattleSettingData.Shared.guardianSetting.GPPerSpace )
                {
                    _badge.gameObject.SetActive(true);
                    _badge.StartTweener();
                }
                else
                {
                    _badge.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            _sprBlock.renderer.sharedMaterial = grayMaterial;
            if (_badge != null)
            {
                _badge.gameObject.SetActive(false);
            }
        }
    }
}
