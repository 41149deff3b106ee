/*
 * Shows a compact popup with a localised description, a localised name above it and an unlocalised
 * level text, and hides it on the next mouse or touch release while input is enabled. Unlike
 * IconDescription, the layout grows upward from the description's local y, and the background
 * width is fixed.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class IconDescriptionUp : MonoBehaviour
{
	private const float _kSIZE = 98f,
		_kPOS_MARGIN_X = -6f,
		_kDIMENSION_MARGIN_X = 20f,
		_kDIMENSION_MARGIN_Y = 20f;

	[SerializeField()]
	tk2dTextMesh txtName;
	
	[SerializeField()]
	tk2dTextMesh txtDesc;
	
	[SerializeField()]
	tk2dTextMesh txtLevel;
	
	[SerializeField()]
	tk2dSlicedSprite bg;
	
	[SerializeField()]
	Transform fontSet;
	
	[SerializeField()]
	tk2dSlicedSprite spricon;
    [SerializeField()]
    AlphaTextStream _descStream;
	
	
	public tk2dSlicedSprite Spricon { get { return spricon; } }
	
	void Update()
	{
		if (Input.GetMouseButtonUp(0) && tk2dUIManager.Instance.InputEnabled)
		{
			gameObject.SetActive(false);
		}

        _descStream.AdvancedTime(Time.deltaTime);
	}
	
	/// <summary>
	/// level is shown as passed rather than looked up as a key. Empty name or desc keys become
	/// null, so those lines are skipped.
	/// </summary>
	public void SetText(string name, string desc, string level, Transform parent, string num = "04")
	{
		SetText_NoTextID(string.IsNullOrEmpty(name) ? null : TextLocaleDefinition.GetCurrentLocaleText(name),
						 string.IsNullOrEmpty(desc) ? null : TextLocaleDefinition.GetCurrentLocaleText(desc), 
                         string.IsNullOrEmpty(level) ? null : level, 
						 parent);
		
		if(spricon!=null)
		{
			if(string.IsNullOrEmpty(num))
				Spricon.gameObject.SetActive(false);
			else
			{
				Spricon.gameObject.SetActive(true);
				spricon.SetSprite( string.Format("ui_iconframe_01-{0}",num));
			}	
		}
	}
	
	void SetText_NoTextID(string name,  string desc, string level, Transform parent)
	{
		gameObject.SetActive(true);
		
		if (parent != null)
			transform.parent = parent;
		
		transform.Reset();
		transform.SetLocalZ(-200);
		// A fixed width of 98 gives a wrap width of (int)(98 × 2.8) = 274.
		bg.dimensions = new Vector2(_kSIZE, bg.dimensions.y);
		bg.transform.SetLocalX(_kPOS_MARGIN_X);
				
		SetTextWrap((int)(bg.dimensions.x * 2.8f));
		
		// calHeight climbs from the description's y by the description's estimated height, an
		// 18-unit gap when a description exists, and the name's height.
		float calHeight = txtDesc.transform.localPosition.y;
			
		if(!string.IsNullOrEmpty(desc))
		{			
			string text = txtDesc.FormatText( desc );
			txtDesc.text = text;
            txtDesc.renderer.enabled = false;
			_descStream.SetText(text);
			calHeight += txtDesc.GetEstimatedMeshBoundsForString(txtDesc.text).size.y;
		}
		else
		{
			txtDesc.text = string.Empty;
			_descStream.SetText(string.Empty);
		}
		
		if(!string.IsNullOrEmpty(name))
		{
			if(!string.IsNullOrEmpty(txtDesc.text))
			{
				calHeight += 18;
			}
			
			txtName.transform.SetLocalY(calHeight);
			txtName.text = name;
			calHeight += txtName.GetEstimatedMeshBoundsForString(txtName.text).size.y;
		}
		else
		{
			txtName.text = string.Empty;
		}
		
		// With an empty level, txtLevel keeps whatever text it had before.
		if(!string.IsNullOrEmpty(level))
		{
			txtLevel.text = level;
		}
		
		// Background height is the stacked height plus 12, stored at a third of layout units.
		bg.dimensions = new Vector2(bg.dimensions.x, Mathf.Abs(calHeight + 12.0f ) / 3f);
	}
	
	void SetTextWrap( int wordWrap )
	{
		txtName.wordWrapWidth = wordWrap;
		txtDesc.wordWrapWidth = wordWrap;
	}
	
	public static IconDescriptionUp New()
	{
		GameObject gameObject = Instantiate( Resources.Load( "UI/Common/IconDescriptionUp" ) ) as GameObject;
		
		IconDescriptionUp iconDescription = gameObject.GetComponent<IconDescriptionUp>();
		
		return iconDescription;
	}
}
