/*
 * One selectable weapon cell. SetData shows a weapon's icon, class label, stars and legendary
 * frame; IsOn switches between the normal and selected visuals; Btn_Selected reports the cell's
 * weapon to the WeaponSelectUI given in Init.
 */
using UnityEngine;

public class WeaponSelectUIItem : MonoBehaviour
{
  [SerializeField]
  private GameObject _goNormal;
  [SerializeField]
  private GameObject _goSelected;
  [SerializeField]
  private GameObject _goLegendFrame;

  [SerializeField]
  private tk2dSprite _sprWeapon;
  [SerializeField]
  private tk2dSprite _sprClass;
  [SerializeField]
  private StarSetting _star;

  private bool _posSaved;
  private Vector3 _originPos;

  private BattleWeaponDefinition _definition;
  public BattleWeaponDefinition Definition
  {
    get { return this._definition; }
  }

  private bool _isOn;
  /// <summary>
  /// Setting this only swaps the normal and selected objects; it does not tell the owner.
  /// </summary>
  public bool IsOn
  {
    get { return this._isOn; }
    set
    {
      this._isOn = value;
      this._goNormal.SetActive(!value);
      this._goSelected.SetActive(value);
    }
  }

  private WeaponSelectUI _owner;

  /// <summary>
  /// Stores the icon's first position once, so every later SetData places weapon icons relative to
  /// that same position.
  /// </summary>
  private void SaveDefaultWeaponPos()
  {
    if (!this._posSaved)
    {
      this._originPos = this._sprWeapon.transform.localPosition;
      this._posSaved = true;
    }
  }

  public void Init(WeaponSelectUI owner)
  {
    this._owner = owner;
  }

  public void SetData(BattleWeaponDefinition def)
  {
    this._definition = def;

    this.SaveDefaultWeaponPos();
    EtcUtils.SetWeapon(this._sprWeapon, def, this._originPos);
    this._sprClass.ChangeClassLabelByWeapon(def.category.categoryType);
    this._star.SetStar(def.grade);

    this._goLegendFrame.SetActive(def.IsLegendary());
  }

  /// <summary>
  /// Needs Init to have set the owner; the owner then makes this cell's weapon the selection.
  /// </summary>
  private void Btn_Selected()
  {
    this._owner.OnClickWeapon(this._definition);
  }
}
