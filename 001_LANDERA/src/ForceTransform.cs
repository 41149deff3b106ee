/*
 * On Start, sets the object's local z position to a fixed value chosen by its serialized type. Any
 * unlisted type keeps its current z.
 */
using UnityEngine;

public class ForceTransform : MonoBehaviour
{
    public enum ETYPE
    {
        SQ_10_MONSTER,
		SQ_10_BG_MOVE,
		SQ_8_MONSTER,
	}
	
	[SerializeField]
	private ETYPE _type;
	
	private float frontPos
	{
		get
		{
			switch (_type)
			{
			case ETYPE.SQ_10_BG_MOVE:
				return -1706;
				
			case ETYPE.SQ_10_MONSTER:
				return -2098.529f;
				
			case ETYPE.SQ_8_MONSTER:
				return -3529.703f;
				
			default:
				// Returning the current z makes Start leave the position unchanged.
				return transform.localPosition.z;
			}
		}
	}
	
	private void Start()
	{
		this.transform.SetLocalZ(this.frontPos);
    }
}
