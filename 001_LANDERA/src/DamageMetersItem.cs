/*
 * One row of the battle meter: Init binds it to a unit, shows the localized name and zero totals,
 * and subscribes UpdateMeters to the unit's OnMeterChanged so the damage and heal texts refresh
 * whenever the unit's meters change.
 */
using UnityEngine;

public class DamageMetersItem: MonoBehaviour
{
    const int _kTHOUSAND = 1000;
    const int _kMILLION = _kTHOUSAND * _kTHOUSAND;

    public tk2dTextMesh txt_Name;
    public tk2dTextMesh txt_Damage;
    public tk2dTextMesh txt_Heal;

    BattleUnit unit;

	void Start () 
    {
	}
	
	void Update () 
    {
	}

    public void Init(BattleUnit u)
    {
        unit = u;
        unit.OnMeterChanged += UpdateMeters;

        // name
        string name = TextLocaleDefinition.GetCurrentLocaleText(unit.CharacterDefinition.name);
        KyUtil.tk2dTextDetruncationByPixelWidth(name, txt_Name, 115f);

        // meters text
        txt_Damage.text = "0";
        txt_Heal.text = "0";
    }   // Init()

    public void UpdateMeters()
    {
        // 수치가 너무 크면 'K'
        int million = (int)unit.DamageMeters / _kMILLION;
        // Totals of a million or more are shown in thousands with a K suffix, e.g. 2,500,000
        // becomes "2,500K"; smaller totals print with group separators, e.g. "12,345".
        txt_Damage.text = million > 0 
                           ? string.Format("{0:N0}K", ((int)unit.DamageMeters / _kTHOUSAND))
                           : string.Format("{0:N0}", unit.DamageMeters);

        million = (int)unit.HealMeters / _kMILLION;
        txt_Heal.text = million > 0 
                           ? string.Format("{0:N0}K", ((int)unit.HealMeters / _kTHOUSAND))
                           : string.Format("{0:N0}", unit.HealMeters);
    }   // UpdateMeters()

}   // DamageMetersItem
