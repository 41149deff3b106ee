/*
 * At Start, applies a one-time local offset chosen by the current text locale type, then removes
 * the component. The first matching entry in _cases wins, and no match leaves the position
 * unchanged.
 */
using UnityEngine;
// 단지 TextLocalType에 따라서 Vector를 조절하는 기능을 한다.
public class OffsetByTextLocalType : MonoBehaviour
{
	[System.Serializable]
	public class OffsetInfo
	{
		public TextLocalType _type;
		public Vector3 _offset;
	}
	
	[SerializeField]
	private OffsetInfo[] _cases;
	
	void Start()
	{
		OffsetInfo info = GetInfoByTextLocalType(TextLocaleDefinition.CurrentType);
		
		if(info != null)
		{
			transform.AddLocalX(info._offset.x);
			transform.AddLocalY(info._offset.y);	
			transform.AddLocalZ(info._offset.z);	
		}
		
		DestroyImmediate(this);
	}
	
	private OffsetInfo GetInfoByTextLocalType(TextLocalType type)
	{
		for(int i = 0; i < _cases.Length; i++)
		{
			if(_cases[i]._type == type)
			{
				return _cases[i];
			}
		}
		
		return null;
	}
}
