/*
 * Shows a reward icon for either a weapon or a ring, with grade and class label, and on click
 * opens an item info panel for a weapon.
 */
using UnityEngine;


public class WeaponRewardIcon : MonoBehaviour {
    [SerializeField] private tk2dTextMesh txtGrade;
    [SerializeField] private tk2dSprite classType;
    [SerializeField] private tk2dSprite weaponIcon;

    private BattleWeaponDefinition definition = null;
    private RingDefinition ringDef = null;

    private ItemInfoDescription itemInfo = null;

    public void Set(BattleWeaponDefinition d)
    {
        definition = d;

        txtGrade.text = definition.grade.ToString();
        classType.ChangeClassLabelByWeapon(definition.category.categoryType);
        // The origin passed is the icon's current position at each call.
        weaponIcon.SetWeapon(d, weaponIcon.transform.localPosition);
    }

    public void Set(RingDefinition d)
    {
        ringDef = d;

        txtGrade.text = ringDef.grade.ToString();

		// Rings with six or more categories hide the class label; fewer show only the first
		// category.
		if( ringDef.categoryType.Count >= 6 )
			classType.gameObject.SetActive( false );
		else
		{
			classType.gameObject.SetActive( true );
			classType.ChangeClassLabelByClass( ringDef.categoryType[0] );
		}
    }

    /// <summary>
    /// The info panel is built once on first click and reused; it is shown with the weapon
    /// definition, and not at all if only a ring was set.
    /// </summary>
    void tk2dEvent_Click()
    {
        if (null == definition)
            return;

        if (null == itemInfo)
        {
            // Loaded from Resources and parented under this icon, then reset and offset locally so
            // it sits relative to the icon.
            itemInfo = (Instantiate(Resources.Load("UI/Common/ItemInfoDescription")) as GameObject).GetComponent<ItemInfoDescription>();
            itemInfo.transform.parent = transform;
            itemInfo.transform.Reset();
            itemInfo.transform.localPosition = new Vector3(-1.5f, -1.5f, -100f);
        }
        itemInfo.gameObject.SetActive(true);
        // Each click refreshes the panel with the weapon and the icon's sprite collection.
        itemInfo.SetWeapon(definition, weaponIcon.Collection);
    }
}
