/*
 * Shows a lazily created, prefab-loaded tooltip panel holding a description text and, optionally,
 * a grade star row and class icon. Callers get the panel through Inst, then call SetText or
 * SetTextToMaxDimension. Each one resets the transforms, feeds the text to the streaming text
 * component, sizes the background from the estimated text height, and finally lets SetGradeClass
 * adjust that height. Update advances the text stream every frame and hides the panel on a left
 * mouse release while UI input is enabled.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CommonDescription : MonoBehaviour 
{
	#region ENUM
	public enum EANCHOR
	{
		BOTTOM,
	}
	#endregion // ENUM
	const float _kON_CLASS_LAYER_POS_Y = -50f;
	const float _kOFF_CLASS_LAYER_POS_Y = -20f;
	const float _kSIZE = 434f;
	const float _kX_MARGIN = 30f;
	const float _kDIMENSION_MARGIN_X = 20f;
	const float _kDIMENSION_MARGIN_Y = 15f;
	const float _kMINIMUM_TERM_Y = 20f;
	const float _kGRADE_LAYER_SIZE_Y = 10f;
	private static CommonDescription _inst;

	EANCHOR _anchor;

	[SerializeField] Transform		_trans;
	[SerializeField] tk2dSlicedSprite	_bg;
	[SerializeField] Transform		_textLayer;
	[SerializeField] GameObject		_classLayer;
	[SerializeField] tk2dTextMesh	_textDesc;
	[SerializeField] AlphaTextStream _descStream;
	[SerializeField] tk2dSprite		_sprClass;
	[SerializeField] StarSetting	_grade;

	private CommonDescription()
	{
	}
	
	#region MEMBER_Functions
#region PROPERTY
	public static CommonDescription Inst
	{
		get
		{
			// Unity's overloaded null check also treats a destroyed panel as null, so a destroyed
			// panel is loaded again on next access.
			if( _inst == null )
			{
				_inst = CommonDescription.New();
			}
			return _inst;
		}
	}
#endregion // PROPERTY
	
	private static CommonDescription New()
	{
		// Requires a prefab at this Resources path that carries a CommonDescription component.
		GameObject resource = Instantiate(Resources.Load("UI/Common/CommonDescription")) as GameObject;
		CommonDescription inst = resource.GetComponent<CommonDescription>();
		return inst;
	}
	
	public EANCHOR Anchor
	{
		set
		{
			_anchor = value;
		}
	}
	#endregion // MEMBER_Functions
	
	void Update()
	{
		if( Input.GetMouseButtonUp(0) && tk2dUIManager.Instance.InputEnabled )
		{
			gameObject.SetActive( false );
		}
		
		if( null != _descStream )
		{
			_descStream.AdvancedTime(Time.deltaTime);
		}
	}

	float halfWidth;
	public void SetText( string desc, Transform parent, Vector2 margin, int grade = -1, UnitClassType type = UnitClassType.CLA_WARRIOR  )
	{
		gameObject.SetActive( true );
		
		if( null != parent )
		{
			transform.parent = parent;
		}
		
		_trans.Reset();
		transform.Reset();
		transform.localPosition = new Vector3(margin.x, margin.y, -200);
		float targetY = _textDesc.transform.localPosition.y;
		// Subtracts 9 (20 / 2 - 1) as a base gap before the text height.
		targetY -= _kMINIMUM_TERM_Y / 2.0f - 1.0f;
		if( !string.IsNullOrEmpty( desc ) )
		{
			string convertDesc = _textDesc.FormatText(desc);
			_textDesc.text = convertDesc;
			_textDesc.renderer.enabled = false;
			_descStream.SetText(convertDesc, false, null);
			targetY -= _textDesc.GetEstimatedMeshBoundsForString(_textDesc.text).size.y;
			
		}
		else
		{
			_textDesc.text = string.Empty;
			_descStream.SetText(string.Empty, false, null);
		}
		// Dimensions are in a third of displayed units, since elsewhere they are multiplied by 3.
		// For example, targetY of -60 gives a height of 15 + 20 = 35.
		_bg.dimensions = new Vector2(_bg.dimensions.x, _kDIMENSION_MARGIN_Y + Mathf.Abs(targetY)/3.0f);
		
		// _anchor defaults to BOTTOM, the enum's zero value, so this case runs unless another
		// value is cast in.
		switch( _anchor )
		{
		case EANCHOR.BOTTOM:
			_trans.Rotate( Vector3.forward * 90 );
			// Half of the displayed background width; dimensions.x of 100 gives 150.
			halfWidth = _bg.dimensions.x*3.0f/2.0f;
			float tx = 0;
			if( transform.position.x > 0 )
			{
				// Keeps the panel inside x ±480. For example, x 400 with halfWidth 150 overflows,
				// so tx = 400 - 300 + 30 = 130.
				if(transform.position.x + halfWidth > 480f )
					tx = transform.position.x - halfWidth * 2 + _kX_MARGIN;
				else
					tx = transform.position.x - halfWidth;
			}
			else
			{
				if(transform.position.x - halfWidth < -480f )
					tx = transform.position.x - _kX_MARGIN;
				else
					tx = transform.position.x - halfWidth;
			}
			_bg.transform.position = new Vector3(tx, _bg.transform.position.y, _bg.transform.position.z);
			_bg.transform.SetLocalY(-6.0f);
		break;
			
		}
		
		// Runs last because it changes the background height computed above.
		SetGradeClass( grade, type );
	}

	public void SetTextToMaxDimension( string desc, Transform parent, int grade = -1, UnitClassType type = UnitClassType.CLA_WARRIOR )
	{
		gameObject.SetActive( true );
		
		if( null != parent )
		{
			transform.parent = parent;
		}
		
		_trans.Reset();
		transform.Reset();
		transform.SetLocalZ(-200);
		
		// Fills the space to the left of the panel's position. For example, x of -100 gives (434 -
		// 100) / 3 - 20 ≈ 91.3.
		_bg.dimensions = new Vector2( (_kSIZE + transform.position.x)/3.0f - _kDIMENSION_MARGIN_X, _bg.dimensions.y );
		// Shifts the background left by its displayed width plus the margin, so it ends just left
		// of the origin.
		_bg.transform.SetLocalX( -_kX_MARGIN -_bg.dimensions.x*3.0f);
		
		SetTextWrap( (int)(_bg.dimensions.x*2.8f) );
		
		float targetY = _textDesc.transform.localPosition.y;
		if( !string.IsNullOrEmpty( desc ) )
		{
			// This tests the previous text before it is replaced, adding a 9 unit gap when the
			// panel already held text.
			if( !string.IsNullOrEmpty( _textDesc.text ) )
				targetY -= 9;
			
			string convertDesc = _textDesc.FormatText(desc);
			_textDesc.text = convertDesc;
			_textDesc.renderer.enabled = false;
			_descStream.SetText(convertDesc, false, null);
			targetY -= _textDesc.GetEstimatedMeshBoundsForString(_textDesc.text).size.y;
			
		}
		else
		{
			_textDesc.text = string.Empty;
			_descStream.SetText(string.Empty, false, null);
		}
		_bg.dimensions = new Vector2(_bg.dimensions.x, _kDIMENSION_MARGIN_Y + Mathf.Abs(targetY-11)/3f);
		SetGradeClass( grade, type );
		// Here halfWidth holds half of the displayed height, not the width.
		halfWidth = _bg.dimensions.y*3.0f/2.0f;
		if( halfWidth < Mathf.Abs(transform.position.y) + _kMINIMUM_TERM_Y )
		{
			if( transform.position.y >= 0 )
			{
				_bg.transform.SetLocalY(halfWidth);
			}
			else
			{
				_bg.transform.SetLocalY(halfWidth);
			}
		}
		else
		{
			_bg.transform.position = new Vector3(_bg.transform.position.x, halfWidth, _bg.transform.position.z );
		}
	}
	
	void SetGradeClass( int grade, UnitClassType type )
	{
		// The default grade of -1 hides the class layer and shrinks the background by 10.
		if( grade <= 0 )
		{
			_classLayer.SetActive( false );
			_bg.dimensions = new Vector2(_bg.dimensions.x, _bg.dimensions.y - _kGRADE_LAYER_SIZE_Y );
		}
		else
		{
			_classLayer.SetActive( true );
			
			_grade.SetStar( grade, StarSetting.Anchor.Left );
			DashExtension.ChangeClassLabelByClass( _sprClass, type );
			// Right-aligns the class sprite within the displayed background width.
			_sprClass.transform.SetLocalX(_bg.dimensions.x*3.0f - _sprClass.renderer.bounds.size.x/2.0f - _kGRADE_LAYER_SIZE_Y);
			_grade.transform.SetLocalY(-_bg.dimensions.y*3.0f + 45);
		}
	}
	
	void SetTextWrap( int wordWrap )
	{
		_textDesc.wordWrapWidth = wordWrap;
	}
}
