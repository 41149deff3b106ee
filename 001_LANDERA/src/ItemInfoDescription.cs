/*
 * Shows a weapon's or bread's icon, name and stat rows, and hides itself on the next mouse or
 * touch release. Rows are pooled in dataList: index counts rows in use, and AddItem reuses the
 * next pooled row or instantiates a new one. Apply lays out the active rows and sizes the
 * background, and ClearItem resets the pool. Without ClearItem between calls, a second SetWeapon
 * or SetBread appends its rows after the first's.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode()]
public class ItemInfoDescription : MonoBehaviour
{
    [SerializeField]
    List<ItemInfoDescription_Data> dataList;

    [SerializeField]
    tk2dTextMesh itemName;

    [SerializeField]
    tk2dSlicedSprite bg;

    [SerializeField]
    WeaponIcon weapon;

    [SerializeField]
    BreadIcon bread;

    readonly float startPos = -54f, 
                   itemSize = 27f, 
                   margin = 3f;

    int index;

    
    private void Update()
    {
        // Unlike the icon popups, this closes whether or not tk2d UI input is enabled.
        if (Input.GetMouseButtonUp(0))
        {
            gameObject.SetActive(false);
            ClearItem();
        }
    }

    public void SetWeapon(BattleWeaponDefinition definition, tk2dSpriteCollectionData weapon_collection)
    {
        // Creates the weapon icon on first use at a fixed local position and hides any bread icon,
        // so only one icon shows.
        if (weapon == null)
        {
            weapon = ((GameObject)Instantiate(Resources.Load("UI/Common/WeaponIcon"))).
                                    GetComponent<WeaponIcon>();
            weapon.transform.parent = transform;
            weapon.transform.localPosition = new Vector3(-258f, -9f, -11);
        }

        if (bread != null)
            bread.gameObject.SetActive(false);
        
        weapon.gameObject.SetActive(true);
        weapon.SetWeapon(definition);
        itemName.text = TextLocaleDefinition.GetCurrentLocaleText(definition.name);
        AddItem(TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHA_ATK"), definition.attackDamage.ToString());
        AddItem(TextLocaleDefinition.GetCurrentLocaleText("TEXT_WEAPON_EQUIP_ATKSPD"), definition.attackCountPerSec.ToString());
    }

    public void SetBread(BreadDefinition definition, tk2dSpriteCollectionData collection)
    {
        if (bread == null)
        {
            bread = ((GameObject)Instantiate(Resources.Load("UI/Common/BreadIcon"))).
                                    GetComponent<BreadIcon>();
            bread.transform.parent = transform;
            bread.transform.localPosition = new Vector3(-258f, -9f, -11);
        }


        if (weapon != null)
            weapon.gameObject.SetActive(false);
    
        bread.gameObject.SetActive(true);
        bread.SetBread(definition, collection);

        itemName.text = TextLocaleDefinition.GetCurrentLocaleText(definition.name);
        AddItem(TextLocaleDefinition.GetCurrentLocaleText("TEXT_BREAD_TRAIN_POINT"), definition.trainpoint.ToString());
        // Crit probability is held as a fraction, so 0.25 shows as 25%.
        AddItem(TextLocaleDefinition.GetCurrentLocaleText("TEXT_BREAD_CRIT_RATE"), string.Format("{0}%", (definition.critprob*100.0f).ToString()));
    }

    public void AddItem(string name, string value)
    {
        ItemInfoDescription_Data data;
        if (index < dataList.Count)
        {
            data = dataList[index];
            data.gameObject.SetActive(true);
        }
        else
        {
            data = ((GameObject)Instantiate(Resources.Load("UI/Common/ItemInfoDescription_Data")))
                                .GetComponent<ItemInfoDescription_Data>();
            dataList.Add(data);
        }
        data.Set(name, value);
        // Reparented on every call, which includes newly instantiated rows.
        data.transform.parent = this.transform;
        index++;

        Apply();
    }

    public void Apply()
    {
        int count = 0;
        float position = 0;
        foreach (var i in dataList)
        {
            if (i.gameObject.activeSelf)
            {
                // Active rows step down by 30 units (27 + 3) from -54: -54, -84, -114.
                position = startPos - (count * (itemSize + margin));
                i.transform.localPosition = new Vector3(-180, position, -11);
                count++;
            }
        }
        // Height grows by 10 per row; two rows give 82 × 52.
        bg.dimensions = new Vector2(82, (32f) + (10 * count) );
    }

    public void ClearItem()
    {
        // Rows are only deactivated, not destroyed, so later AddItem calls reuse them in order.
        index = 0;
        foreach( var i in dataList)
        {
            i.gameObject.SetActive(false);
        }
    }
}
