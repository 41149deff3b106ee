/*
 * Draws one hero cell in the selection grid: face, class label, stars, a frame for DESTINY rarity
 * and an icon when the hero can be obtained by contract. Its index is the hero's position in
 * HeroSelectUI's list, used both for highlighting and, when the cell is clicked, to call
 * SelectItem.
 */
using System;
using UnityEngine;

public class HeroSelectUIItem : MonoBehaviour
{
    [SerializeField] private tk2dClippedSprite  _sprFace;
    [SerializeField] private tk2dSprite         _sprClass;
    [SerializeField] private StarSetting        _star;
    [SerializeField] private GameObject         _goLegendFrame;
    [SerializeField] private GameObject         _goContractIcon;
    [SerializeField] private GameObject         _goSelectBg;
    
    /// <summary>
    /// Position of this hero in the manager's list; the container compares it with the selected
    /// index to set the highlight.
    /// </summary>
    public int index;
    private HeroSelectUI _manager;
    private BattleCharacterDefinition _definition;

    public void Set(HeroSelectUI manager, BattleCharacterDefinition def, int idx)
    {
        _manager        = manager;
        _definition     = def;
        index           = idx;
        
        this.SetInfo();
    }
    
    private void SetInfo()
    {
        if (_definition != null)
        {
            _sprFace.SetSprite(_definition.FaceImageResourceName);
            DashExtension.ChangeClassLabelByClass(_sprClass, _definition.battleClass.unitClassType);
            _star.SetStar(_definition.grade, StarSetting.Anchor.Center);
            if (_definition.unitRarityType == UnitRarityType.DESTINY)
            {
                _goLegendFrame.SetActive(true);
            }
            else
            {
                _goLegendFrame.SetActive(false);
            }

            // Entries in howToGetList that are not names of ListItemType are skipped before
            // Enum.Parse; only a CONTRACT entry turns on the icon.
            var isCharacter = false;
            foreach (var key in _definition.howToGetList)
            {
                if (Enum.IsDefined(typeof(CharacterEarnHelpUI.ListItemType), key))
                    if ((CharacterEarnHelpUI.ListItemType) Enum.Parse(typeof(CharacterEarnHelpUI.ListItemType), key) ==
                        CharacterEarnHelpUI.ListItemType.CONTRACT)
                        isCharacter = true;
            }

            _goContractIcon.gameObject.SetActive(isCharacter);
        }
    }
    
    public void SetSelected(bool isSelected)
    {
        _goSelectBg.SetActive(isSelected);
    }

    private void Btn_Selected()
    {
        _manager.SelectItem(index);
    }
}
