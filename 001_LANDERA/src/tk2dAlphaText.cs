/*
 * Implements AlphaText on top of tk2d. Text, anchor, line spacing and font go to the tk2dTextMesh,
 * while alpha and style go to the tk2dTextBoxHelper; both components are required on the same
 * GameObject and are fetched on first use.
 */
using UnityEngine;

// This component can be used to fade tk2dTextMesh characters in and out
[RequireComponent(typeof(tk2dTextMesh))]
[RequireComponent(typeof(tk2dTextBoxHelper))]
public class tk2dAlphaText : AlphaText
{
    private tk2dTextMesh _alphaText;
    private tk2dTextBoxHelper _alphaTextBoxHelper;

    public override string Text
    {
        get
        {
            return AlphaTextMesh.text;
        }

        set
        {
            AlphaTextMesh.text = value;
        }
    }

    protected override float Alpha
    {
        get
        {
            return AlphaTextBoxHelper.Alpha;
        }

        set
        {
            // Values above 1 are clamped to 1; negative values pass through unchanged.
            AlphaTextBoxHelper.Alpha = value > 1f ? 1f : value;
        }
    }

    public override float LineSpacing
    {
        set {
            AlphaTextMesh.LineSpacing = value;
        }
    }

    public override TextAnchor Anchor
    {
        get
        {
            return AlphaTextMesh.anchor;
        }
        set
        {
            AlphaTextMesh.anchor = value;
        }
    }

    private tk2dTextMesh AlphaTextMesh
    {
        get
        {
            // Unity's null check also treats a destroyed component as null, so in that case the
            // lookup runs again on the next access.
            if (_alphaText == null)
            {
                _alphaText = GetComponent<tk2dTextMesh>();
            }
            return _alphaText;
        }
    }

    private tk2dTextBoxHelper AlphaTextBoxHelper
    {
        get
        {
            if ( _alphaTextBoxHelper == null )
            {
                _alphaTextBoxHelper = GetComponent<tk2dTextBoxHelper>();
            }
            return _alphaTextBoxHelper;
        }
    }
	
	public override float GetWidth()
	{
		// Width and height come from the estimated mesh bounds of the current text, not from the
		// rendered mesh.
		return AlphaTextMesh.GetEstimatedMeshBoundsForString( AlphaTextMesh.text ).size.x;
	}
	
	public override float GetHeight()
	{
		return AlphaTextMesh.GetEstimatedMeshBoundsForString( AlphaTextMesh.text ).size.y;
	}
	
    public override void SetFont(object font)
    {
        // Anything that is not a tk2dFontData, including null, is ignored and the current font is
        // kept.
        var newFont = font as tk2dFontData;
        
        if ( newFont != null )
        {
            AlphaTextMesh.font = newFont;
        }
    }
    
    public override void SetFontStyle(object fontStyle)
    {
        var newFontStyle = fontStyle as tk2dTextBoxStyleData;
        if ( newFontStyle != null )
        {
            AlphaTextBoxHelper.StyleData = newFontStyle;
        }
    }
}
