/*
 * Shows a popup with a weapon's name, power, speed and its conversion slots, filled by Set for an
 * owned weapon. It stays visible until the next left-button release while tk2d input is enabled.
 * New instantiates it from a Resources prefab, and SetTop and SetNonWeapon adjust its layout and
 * which layer is shown.
 */
using UnityEngine;

public class WeaponDescription : MonoBehaviour
{
    [SerializeField]
    tk2dTextMesh _weaponName;
    [SerializeField]
    tk2dTextMesh _weaponPower;
    [SerializeField]
    tk2dTextMesh _weaponSpeed;
    [SerializeField]
    WeaponSlot[] _convertSlots;
    [SerializeField]
    tk2dSlicedSprite _sprBg;
    [SerializeField]
    tk2dSprite _sprTail;

    [SerializeField]
    GameObject _weaponLayer;
    [SerializeField]
    GameObject _nonWeaponLayer;
    [SerializeField]
    tk2dSlicedSprite _sprNonWeaponBg;

    /// <summary>
    /// Tracks visibility only for Activate and Toggle; Set and Update show or hide the object
    /// without writing it.
    /// </summary>
    bool isActive = false;

    void Update()
    {
        // Any left-button release closes the popup, wherever it happens on screen.
        if (Input.GetMouseButtonUp(0) && tk2dUIManager.Instance.InputEnabled)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Activating the object and the weapon layer comes first, so a popup previously in non-weapon
    /// mode is reset.
    /// </summary>
    public void Set(OwnedWeaponDefinition definition)
    {
        gameObject.SetActive(true);
        SetNonWeapon(false);

        _weaponName.text    = TextLocaleDefinition.GetCurrentLocaleText(definition.weaponDefinition.name);
        // Power is shown with no decimals and speed with one, so 12.4 shows as 12 and 1.23 as 1.2.
        _weaponPower.text   = string.Format("{0:F0}", definition.weaponDefinition.attackDamage);
        _weaponSpeed.text   = string.Format("{0:F1}", definition.weaponDefinition.attackCountPerSec);

        // Bait weapons use a shorter background (height 56 at y 130) and only the first slot,
        // filled by SetBait; slots 1 and 2 are hidden.
        if (definition.IsBait())
        {            
            _sprBg.transform.SetLocalY(130);
            _sprBg.dimensions = new Vector2(_sprBg.dimensions.x, 56);
            _convertSlots[0].SetBait(definition.weaponDefinition);
            _convertSlots[1].gameObject.SetActive(false);
            _convertSlots[2].gameObject.SetActive(false);
        }
        else
        {
            // Other weapons use height 80 at y 180 and re-enable slots 1 and 2 that a bait display
            // may have hidden; _convertSlots needs at least three entries for either branch.
            _sprBg.transform.SetLocalY(180);
            _sprBg.dimensions = new Vector2(_sprBg.dimensions.x, 80);
            _convertSlots[1].gameObject.SetActive(true);
            _convertSlots[2].gameObject.SetActive(true);
            for (int i = 0; i < _convertSlots.Length; i++)
                _convertSlots[i].Set(definition, i);
        }
    }

    public void Activate(bool activate)
    {
        isActive = activate;
        gameObject.SetActive(isActive);
    }

    public void Toggle()
    {
        Activate(!isActive);
    }

    /// <summary>
    /// Flips the tail vertically by a negative y scale and moves the backgrounds to y 246 and 66 at
    /// the given x.
    /// </summary>
    public void SetTop(float x)
    {
        _sprTail.SetSprite("ui_color_05_00_black_06");
        _sprTail.transform.localScale = new Vector3(1, -1, 1);

        // Set later writes _sprBg's local y again (130 or 180), so SetTop has to follow Set for
        // this position to remain.
        _sprBg.transform.localPosition = new Vector3(x, 246, 0);
        if (_sprNonWeaponBg != null)
        {
            _sprNonWeaponBg.transform.localPosition = new Vector3(x, 66, 0); ;
        }
    }

    /// <summary>
    /// Each layer is optional; a missing one is skipped, and the two are always set to opposite
    /// states.
    /// </summary>
    public void SetNonWeapon(bool nonWeapon)
    {
        if (_weaponLayer != null)
        {
            _weaponLayer.SetActive(!nonWeapon);
        }
        if (_nonWeaponLayer != null)
        {
            _nonWeaponLayer.SetActive(nonWeapon);
        }
    }

    /// <summary>
    /// Loads the prefab at this Resources path, instantiates it and returns its WeaponDescription
    /// component.
    /// </summary>
    public static WeaponDescription New()
    {
        GameObject go = Instantiate(Resources.Load("UI/Common/WeaponDescription")) as GameObject;
        WeaponDescription desc = go.GetComponent<WeaponDescription>();

        return desc;
    }
}
