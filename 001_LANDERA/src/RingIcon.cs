/*
 * Shows a ring definition's grade text and icon sprite. The category icon is hidden when the ring
 * has six or more categories; otherwise it shows the first category's class label.
 */
using UnityEngine;

public class RingIcon : MonoBehaviour
{
	public tk2dSprite spriteRingIcon;
	public tk2dSprite spriteRingCategoryIcon;
	public tk2dTextMesh txtGrade;

	private Vector3 _ringOrigin;

	void Awake () {
		_ringOrigin = spriteRingIcon.transform.localPosition;
	}

	public void SetRing (RingDefinition definition)
	{
		txtGrade.text = definition.grade.ToString();

		if (definition.categoryType.Count >= 6)
			spriteRingCategoryIcon.gameObject.SetActive(false);
		else {
			spriteRingCategoryIcon.gameObject.SetActive(true);
			DashExtension.ChangeClassLabelByClass(spriteRingCategoryIcon, definition.categoryType[0]);
		}

		spriteRingIcon.SetSprite (definition.textureName);
	}
}
