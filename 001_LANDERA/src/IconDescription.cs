/*
 * Shows a popup panel with a localised name, description and sub-description, and hides it on the
 * next mouse or touch release while tk2d UI input is enabled. SetText localises the keys and picks
 * the frame sprite. SetText_NoTextID then attaches the panel to its parent, stacks the texts
 * downward from the name's position and sizes the background to fit them. The description texts
 * are handed to AlphaTextStream components, which Update advances by the frame time, while their
 * own mesh renderers stay disabled. The background's dimensions are kept at a third of layout
 * distances: they are divided by 3 when set and multiplied by 3 when read back.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class IconDescription : MonoBehaviour
{
	private const float _kSIZE = 434f,
		_kPOS_MARGIN_X = -6f,
		_kDIMENSION_MARGIN_X = 20f,
		_kDIMENSION_MARGIN_Y = 20f;

	[SerializeField()]
	tk2dTextMesh txtName;
	
	[SerializeField()]
	tk2dTextMesh txtDesc;
	
	[SerializeField()]
	tk2dTextMesh txtSubDesc;
	
	[SerializeField()]
	tk2dSlicedSprite bg;
	
	[SerializeField()]
	Transform fontSet;
	
	[SerializeField()]
	tk2dSlicedSprite spricon;
	[SerializeField()]
	AlphaTextStream _descStream;
	[SerializeField()]
	AlphaTextStream _subDescStream;
	
	[SerializeField()]
	float pivot;
    
    

	public tk2dSlicedSprite Spricon { get { return spricon; } }
	
	void Update()
	{
		if (Input.GetMouseButtonUp(0) && tk2dUIManager.Instance.InputEnabled)
		{
			gameObject.SetActive(false);
		}

		_descStream.AdvancedTime(Time.deltaTime);
		_subDescStream.AdvancedTime(Time.deltaTime);
	}
	

	/// <summary>
	/// Empty keys become null, so the layout skips those lines. An empty num hides the frame
	/// sprite; otherwise num is appended to the frame sprite name.
	/// </summary>
	public void SetText(string name,  string desc, string sub_desc, Transform parent, string num = "04" )
	{
		SetText_NoTextID(string.IsNullOrEmpty(name) ? null : TextLocaleDefinition.GetCurrentLocaleText(name),
						 string.IsNullOrEmpty(desc) ? null : TextLocaleDefinition.GetCurrentLocaleText(desc), 
						 string.IsNullOrEmpty(sub_desc) ? null : TextLocaleDefinition.GetCurrentLocaleText(sub_desc), 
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
	
	void SetText_NoTextID(string name,  string desc, string sub_desc, Transform parent)
	{
        gameObject.SetActive(true);
		
		if (parent != null)
            transform.parent = parent;
		
        transform.Reset();
        transform.SetLocalZ(-200);
		// Width depends on the panel's world x under its new parent. Example: at world x 0 the
		// width is 434/3 - 20 ≈ 124.7, the background moves to x -6 - 374 = -380, and text wraps
		// at (int)(124.7 × 2.8) = 349.
		bg.dimensions = new Vector2((_kSIZE + transform.position.x) / 3f - _kDIMENSION_MARGIN_X, bg.dimensions.y);
		bg.transform.SetLocalX(_kPOS_MARGIN_X - bg.dimensions.x*3);
		
		SetTextWrap((int)(bg.dimensions.x * 2.8f));
		
		// calHeight runs downward from the name's local y, subtracting each shown text's estimated
		// height. A 9-unit gap is added before a line only when the line directly above it has
		// text.
		float calHeight = txtName.transform.localPosition.y;
		
		if(!string.IsNullOrEmpty(name))
		{
			txtName.text = name;
			calHeight -= txtName.GetEstimatedMeshBoundsForString(txtName.text).size.y;
		}
		else
		{
			txtName.text = string.Empty;
		}
		
		if(!string.IsNullOrEmpty(desc))
		{
			if(!string.IsNullOrEmpty(txtName.text))
			{
				calHeight -= 9;
			}
			
			txtDesc.transform.SetLocalY(calHeight);
			string text = txtDesc.FormatText( desc );
			txtDesc.text = text;
            txtDesc.renderer.enabled = false;
			_descStream.SetText(text);
			calHeight -= txtDesc.GetEstimatedMeshBoundsForString(txtDesc.text).size.y;
		}
		else
		{
			txtDesc.text = string.Empty;
			_descStream.SetText(string.Empty);
		}
		
		if(!string.IsNullOrEmpty(sub_desc))
		{
			if(!string.IsNullOrEmpty(txtDesc.text))
			{
				calHeight -= 9;			
			}
			
			txtSubDesc.transform.SetLocalY(calHeight);
			string text = txtSubDesc.FormatText( sub_desc );
			txtSubDesc.text = text;
            txtSubDesc.renderer.enabled = false;
			_subDescStream.SetText(text);
			calHeight -= txtSubDesc.GetEstimatedMeshBoundsForString(txtSubDesc.text).size.y;
		}
		else
		{
			txtSubDesc.text = string.Empty;
			_subDescStream.SetText(string.Empty);
		}
		
		// The background height spans the stacked texts plus 11 units, stored at a third; pivot is
		// half that height in layout units.
		bg.dimensions = new Vector2(bg.dimensions.x, Mathf.Abs(calHeight-11) / 3f);
		pivot = (bg.dimensions.y * 3) / 2f;
		
		// A pivot smaller than the panel's distance from world y 0 plus 20 places the background
		// locally; otherwise the background's world y is set to the pivot.
		if(pivot < (Mathf.Abs(transform.position.y) + _kDIMENSION_MARGIN_Y))
		{
            if (transform.position.y >= 0)
                bg.transform.SetLocalY(pivot);
            else
                bg.transform.SetLocalY(pivot);
		}
        else
        {
            bg.transform.position = new Vector3(bg.transform.position.x, pivot, bg.transform.position.z);
        }

	}

	/// <summary>
	/// Places the background at its full layout height (dimensions.y × 3) plus margin, so it
	/// depends on SetText having sized the background first.
	/// </summary>
	public void SetPivot(float margin)
	{
		float bgy = (bg.dimensions.y*3) + margin;
        bg.transform.SetLocalY(bgy);
	}
	
	void SetTextWrap( int wordWrap )
	{
		txtName.wordWrapWidth = wordWrap;
		txtDesc.wordWrapWidth = wordWrap;
		txtSubDesc.wordWrapWidth = wordWrap;
	}
	
	public static IconDescription New()
	{
		GameObject gameObject = Instantiate( Resources.Load( "UI/Common/IconDescription" ) ) as GameObject;
		
		IconDescription iconDescription = gameObject.GetComponent<IconDescription>();
		
		return iconDescription;
	}
	
}
