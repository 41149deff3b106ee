/*
 * One reward row for a multi-reward list, with an icon, item name, description and optional "add"
 * tag. The New factories build it from one of four prefabs, and chainable setters fill it in.
 * Awake reads the row's height from the y offset of the child "00_BG". SetDesc places the
 * description after the item name and uniformly shrinks the anchor when both exceed _size. For
 * that reason SetItemName must be called first.
 */
using UnityEngine;

public class MultiRewardView : MonoBehaviour 
{
	#region Member Variablees
	[SerializeField] tk2dSprite _icon;
	[SerializeField] tk2dTextMesh _itemName;
	[SerializeField] tk2dTextMesh _desc;
	[SerializeField] tk2dSlicedSprite _addTag;
	[SerializeField] tk2dTextMesh _addText;
	[SerializeField] Transform _trAnchor;
	[SerializeField] float _size;
	bool _isAddTag = false;
	/// <summary>
	/// Absolute y of 00_BG's local position; stays 0 if that child is missing.
	/// </summary>
	[HideInInspector] public float Height;
	#endregion
	
	#region Member Methods
	public tk2dSprite Icon { get { return _icon; } }
	
	public bool IsAddTag 
	{ 
		get { return _isAddTag; } 
		set 
		{
			_isAddTag = value;
			// The flag is stored first because SetAddTag acts only while IsAddTag is true; setting
			// true shows the tag at full alpha.
			this.SetAddTag(value, 1.0f);
		} 
	}
	
	void Awake() 
	{
		GameObject bg = this.transform.GetChild("00_BG");
		if(bg != null)
		{
			this.Height = Mathf.Abs(bg.transform.localPosition.y);
		}
	}
	
	public static MultiRewardView New() 
	{
		GameObject go = Instantiate(Resources.Load("UI/Common/MultiRewardView")) as GameObject;
		MultiRewardView instance = go.GetComponent<MultiRewardView>();
		return instance;
	}
	
	public static MultiRewardView New_VipBonus()
	{
		GameObject go = Instantiate(Resources.Load("UI/Common/MultiRewardView_VipBonus")) as GameObject;
		MultiRewardView instance = go.GetComponent<MultiRewardView>();
		return instance;
	}
		
	public static MultiRewardView New_VipNone()
	{
		GameObject go = Instantiate(Resources.Load("UI/Common/MultiRewardView_VipNone")) as GameObject;
		MultiRewardView instance = go.GetComponent<MultiRewardView>();
		return instance;
	}
	
	public static MultiRewardView New_WithMessage()
	{
		GameObject go = Instantiate(Resources.Load("UI/Common/MultiRewardWithMessageView")) as GameObject;
		MultiRewardView instance = go.GetComponent<MultiRewardView>();
		return instance;
	}
	
	public MultiRewardView SetIcon(string spName)
	{
		if(string.IsNullOrEmpty(spName))
		{
			// An empty name hides the icon; every setter returns this for chaining.
			_icon.gameObject.SetActive(false);
			return this;
		}
		_icon.gameObject.SetActive(true);
		_icon.SetSprite(spName);
		return this;
	}
	
	public MultiRewardView SetIcon(string spName, tk2dSpriteCollectionData data)
	{
		if(data == null || string.IsNullOrEmpty(spName))
		{
			_icon.gameObject.SetActive(false);
			return this;
		}
		_icon.gameObject.SetActive(true);
		_icon.SetSprite (data, spName);
		return this;
	}
	
	public MultiRewardView SetItemName(string itemName, tk2dTextBoxStyleData style)
	{
		if(style == null || string.IsNullOrEmpty(itemName))
		{
			_itemName.gameObject.SetActive(false);
			return this;
		}
		_itemName.GetComponent<tk2dTextBoxHelper>().StyleData = style;		
		_itemName.text = itemName;
		// Committing rebuilds the text mesh now, so SetDesc's read of _itemName's renderer bounds
		// sees the new width.
		_itemName.Commit();
		return this;
	}
	
	public MultiRewardView SetDesc(string desc, tk2dTextBoxStyleData style)
	{		
		if(style == null || string.IsNullOrEmpty(desc))
		{
			_desc.gameObject.SetActive(false);
			return this;
		}
		_desc.GetComponent<tk2dTextBoxHelper>().StyleData = style;		
		_desc.text = desc;
		_desc.transform.localPosition = new Vector3(
			_itemName.transform.localPosition.x + _itemName.renderer.bounds.size.x + 3,
			_desc.transform.localPosition.y,
			_desc.transform.localPosition.z
		);
		
		// Combined width with a 3-unit gap. E.g. _size 200 with widths 150 and 100 gives 253, so
		// the scale is 200/253, about 0.79. Nothing is scaled up when the row fits.
		float sizex = _itemName.renderer.bounds.size.x + _desc.renderer.bounds.size.x + 3;
		
		if(_size < sizex)
		{
			float scale = _size / sizex;
			_trAnchor.localScale = new Vector3(scale, scale, 1);
		}
		
		return this;
	}
	
	public void SetAddTag(bool active, float alpha)
	{
		// Does nothing unless IsAddTag is set; the text takes the tag's white color at the given
		// alpha.
		if(this.IsAddTag)
		{
			_addTag.gameObject.SetActive(active);
			if(active == true)
			{
				_addTag.color = new Color(1.0f, 1.0f, 1.0f, alpha);
				_addText.color = _addTag.color;
			}
		}
	}
	#endregion
}
