/*
 * Fills one package row: sets the icon, applies a text style chosen by item type, and writes the
 * localized, formatted description.
 */
using UnityEngine;

public class PromotionShopItemInfo : MonoBehaviour 
{
	[SerializeField] tk2dSprite _sprIcon				= null;
	[SerializeField] tk2dTextMesh _txtDescription		= null;

    [SerializeField] tk2dTextBoxStyleData[] _stylesByMailDataItemType = null;

    public void Set(PromotionShopData.ItemInfo itemInfo)
	{
        _sprIcon.SetSprite(itemInfo.icon);
        // A type whose numeric value is past the end of the style array keeps the current style.
        if (_stylesByMailDataItemType.Length > (int)itemInfo.type)
            _txtDescription.GetComponent<tk2dTextBoxHelper>().StyleData = _stylesByMailDataItemType[(int)itemInfo.type];
        // Hero entries pass only the name to the format. Other types also pass count as argument
        // one.
        if (itemInfo.type == MailData.EITEM_TYPE.ITEM_HERO)
            _txtDescription.text = string.Format(DynamicTextLocaleDefinition.GetCurrentLocaleText(itemInfo.format), 
				DynamicTextLocaleDefinition.GetCurrentLocaleText(itemInfo.name));
        else
            _txtDescription.text = string.Format(DynamicTextLocaleDefinition.GetCurrentLocaleText(itemInfo.format), 
				DynamicTextLocaleDefinition.GetCurrentLocaleText(itemInfo.name), itemInfo.count);
	}
}
