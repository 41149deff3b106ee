using UnityEngine;
using System;


/// <summary>
/// Fills one reward row with a bread's name, grade, count, train points and critical chance.
/// </summary>
public class BakeryRewardItem : MonoBehaviour
{
    #region fields...
    [SerializeField] tk2dTextMesh _fontName = null;
	[SerializeField] tk2dTextMesh _fontStar = null;
	[SerializeField] tk2dTextMesh _fontNum;
    [SerializeField] tk2dTextMesh _fontExpValue = null;
    [SerializeField] tk2dTextMesh _fontCritValue = null;
    [SerializeField] tk2dSprite _sprIcon = null;
	[SerializeField] Transform _trNum = null;

    #endregion
    #region method...
    public void Init(BreadDefinition def, int num)
    {

		// Switches the icon to the lobby's bread collection first; the later SetSprite picks the
		// bread's texture by name within it.
		if(LobbyUIManager.Shared.allBreadCollection.Count > 0){
			_sprIcon.SetSprite(LobbyUIManager.Shared.allBreadCollection,0);
		}
		
        _fontName.text = TextLocaleDefinition.GetCurrentLocaleText(def.name);
		_fontStar.text = string.Format("{0}", def.grade);
		_fontNum.text = string.Format("X{0}", num);
		
		Bounds bd = _fontName.GetEstimatedMeshBoundsForString(_fontName.text);
		
		// Puts the count 9 units right of the name's measured end: name at x 10, width 100, scale
		// 1 gives x 119.
		_trNum.SetLocalX(_fontName.transform.localPosition.x + bd.size.x*_fontName.transform.lossyScale.x + 9f);

		_fontExpValue.text = def.trainpoint.ToString();
        // critprob 0.25 shows as "25%"; the format rounds to a whole number.
        _fontCritValue.text = String.Format("{0:0}%", def.critprob * 100.0f);

        _sprIcon.SetSprite(def.textureName);
    }

    #endregion
}
