/*
 * Lays out a row of sprites and text meshes left to right in list order, then shifts the whole row
 * for center or right alignment. Awake subscribes Align to each sprite's SpriteChanged and each
 * text mesh's OnChangeText, so the row reflows whenever content changes. OnEnable reflows once,
 * and ExecuteInEditMode makes all of this run in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MeshAligner : MonoBehaviour {
	
	[SerializeField] private ObjectInfo[] _orderedObjectInfos;
	
	[SerializeField] private AlignMode _align = AlignMode.Left;

	[SerializeField] private Transform _tmParent;
	[SerializeField] private Vector2 _offsetFromParent;
	
	#region iNeed
	private void Awake()
	{
		if(_tmParent == null)
		{
			// Without an explicit parent, the objects are placed under this transform.
			_tmParent = this.transform;
		}
		
		for(int i = 0; i < _orderedObjectInfos.Length; i++)
		{
			tk2dBaseSprite sprite = _orderedObjectInfos[i]._object.GetComponent<tk2dBaseSprite>();
			
			if(sprite != null)
			{
				sprite.SpriteChanged += Align;
			}

			tk2dTextMesh textMesh = _orderedObjectInfos[i]._object.GetComponent<tk2dTextMesh>();

			if (textMesh != null)
			{
				textMesh.OnChangeText += Align;
			}
		}
	}
	
	private void OnEnable()
	{
		Align();
	}

	private void Align(tk2dBaseSprite baseSprite)
	{
		Align();
	}
	#endregion

	private void Align()
	{
		float totalWidth = 0; // parent pivot 기준 교차되지 않은 폭
		
		for(int i = 0; i < _orderedObjectInfos.Length; i++)
		{
			// Inactive objects are skipped and take no space.
			if(!_orderedObjectInfos[i]._object.activeSelf) continue;

			// No margin is added while the running width is still 0. With widths 10 and 20 and
			// margin 2, the second object sits at offset + 12 and the total becomes 32.
			float marginWidth = (totalWidth == 0) ? 0 : _orderedObjectInfos[i]._margin;
			_orderedObjectInfos[i]._object.transform.parent = _tmParent;
			_orderedObjectInfos[i]._object.SetLocalX(_offsetFromParent.x + totalWidth + marginWidth);
			
			tk2dBaseSprite sprite = _orderedObjectInfos[i]._object.GetComponent<tk2dBaseSprite>();
			if(sprite != null)
			{
				// Sprites add their rendered bounds width, while text meshes add their estimated
				// string width times the local x scale.
				totalWidth += _orderedObjectInfos[i]._object.renderer.bounds.size.x + marginWidth;
			}

			tk2dTextMesh textMesh = _orderedObjectInfos[i]._object.GetComponent<tk2dTextMesh>();
			if(textMesh != null)
			{
				totalWidth += textMesh.GetEstimatedMeshBoundsForString(textMesh.text).size.x * textMesh.transform.localScale.x + marginWidth;
			}
		}
		
		switch(_align)
		{
			case AlignMode.Center:
				for(int i = 0; i < _orderedObjectInfos.Length; i++)
				{
					// Center shifts every listed object, inactive ones included, by half the
					// total; a 32-wide row moves 16 to the left.
					_orderedObjectInfos[i]._object.transform.AddLocalX(-totalWidth * 0.5f);
				}
				break;
				
			case AlignMode.Right:
				for(int i = 0; i < _orderedObjectInfos.Length; i++)
				{
					_orderedObjectInfos[i]._object.transform.AddLocalX(-totalWidth);
				}
				break;

			case AlignMode.Left:
			default:	
				break;
		}
	}
	
	public enum AlignMode
	{
		Left,
		Center,
		Right,
	}
	
	[System.Serializable]
	public class ObjectInfo
	{
		public GameObject _object;	
		public float _margin;
	}
}
