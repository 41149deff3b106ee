/*
 * One recycled scroll row: its row index and the weapon item views it shows.
 */
using UnityEngine;

public class WeaponSelectUIContainer : MonoBehaviour
{
  public const float _WEAPON_SELECT_ITEM_HEIGHT = 108f;

  private int _index;
  public int Index
  {
    get { return this._index; }
    set { this._index = value; }
  }

  public WeaponSelectUIItem[] _items;
}
