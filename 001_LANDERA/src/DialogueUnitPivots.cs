/*
 * Returns the local positions of three editor-placed transforms for the left, center and right
 * dialogue slots. Any other side, including MAX, yields zero.
 */
using UnityEngine;

public class DialogueUnitPivots : MonoBehaviour 
{
	[SerializeField] Transform _left = null;
	[SerializeField] Transform _center = null;
	[SerializeField] Transform _right = null;

	public Vector2 GetLocalPos(DialogueUnit.EUNIT_SIDE type)
	{
		switch(type)
		{
		case DialogueUnit.EUNIT_SIDE.LEFT:
			return _left.localPosition;
		case DialogueUnit.EUNIT_SIDE.CENTER:
			return _center.localPosition;
		case DialogueUnit.EUNIT_SIDE.RIGHT:
			return _right.localPosition;
		}		
		return Vector2.zero;
	}
}
