/*
 * One slot of the weapon collection grid. Init stores a weapon definition and draws its stars,
 * portrait and class label, and Lock, Unlock and SetNew toggle overlay sprites. A tap forwards the
 * definition to the owning WeaponCollectionUIManager, so an owner must be set through SetOwner or
 * Init before the tap handler runs.
 */
using UnityEngine;

public class WeaponCollectionButton : MonoBehaviour
{
    #region [:: Member Variable ::]
    [SerializeField]
    private StarSetting star;
    [SerializeField]
    private tk2dSprite classLabel;
    [SerializeField]
    private tk2dSprite sprNew;
    [SerializeField]
    private tk2dSprite sprLock;
    [SerializeField]
    private tk2dSprite weaponPortrait;
    private BattleWeaponDefinition _definition;
    private WeaponCollectionUIManager _owner;
    #endregion

    #region [:: Property ::]
    public BattleWeaponDefinition Definition
    {
        get
        {
            return _definition;
        }
    }
    #endregion

    #region [:: Init ::]
    public void SetOwner(WeaponCollectionUIManager owner)
    {
        _owner = owner;
    }

    public void Init(BattleWeaponDefinition definition, WeaponCollectionUIManager owner = null)
    {        
        _definition = definition;

        // A null owner keeps the one given earlier through SetOwner, which is what callers that
        // pass no owner depend on.
        if (owner != null)
            _owner = owner;

        this.star.SetStar(this.Definition.grade);
        EtcUtils.SetWeapon(this.weaponPortrait, this.Definition, new Vector3(0f, 18f, -1f));
        this.classLabel.ChangeClassLabelByWeapon(this.Definition.category.categoryType);
    }

    public void Unlock()
    {
        this.sprLock.gameObject.SetActive(false);
    }

    public void Lock()
    {
        this.sprLock.gameObject.SetActive(true);
    }

    public void SetNew(bool enable)
    {
        if (this.sprNew)
            this.sprNew.gameObject.SetActive(enable);
    }

    public bool isNew()
    {
        // A slot with no badge sprite assigned counts as not new.
        if (this.sprNew)
            return this.sprNew.gameObject.activeSelf;

        return false;
    }
    #endregion
    #region [:: Callback - from tk2d ::]
    public void tk2dEvent_OpenDetail()
    {
        // Uses whichever owner was set last, by SetOwner or by Init.
        _owner.OnDetailBtnClick(this.Definition);
        
    }
    #endregion

    #region [:: Monobehavior Callback ::]
    void OnDestroy()
    {
        // Destroys only the portrait sprite component, immediately, and drops the reference to it.
        GameObject.DestroyImmediate(this.weaponPortrait);
        this.weaponPortrait = null;
    }
    #endregion
}
