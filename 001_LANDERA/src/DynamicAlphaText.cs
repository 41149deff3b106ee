/*
 * Adapts the AlphaText interface to a SysFontText component on the same GameObject, so code
 * written against AlphaText can drive it unchanged. Each override reads or writes that component
 * through the lazily cached AlphaTextMesh property. The two ConvertAnchor overloads translate
 * between Unity's TextAnchor and the SysFontText pivot enum. Font, line spacing and alpha have no
 * SysFontText counterpart here: they are accepted, but the only effect is that alpha is kept at
 * full.
 */
using UnityEngine;
using System;

/// <summary>
/// A text object designed to be a drop-in replacement for AlphaText that utilizes SysFontText.
/// </summary>
[RequireComponent(typeof(SysFontText))]
public class DynamicAlphaText : AlphaText
{
  /// <summary>
  /// Filled on first use by AlphaTextMesh; RequireComponent guarantees the component exists to be
  /// found.
  /// </summary>
  private SysFontText _alphaText;  
  
  public DynamicAlphaText()
  {
  }
  
  protected override void Awake()
  {
    base.Awake();
  }
  
  public override string Text
  {
    get { return AlphaTextMesh.Text; }
    set
    {      
      AlphaTextMesh.Text = value;
      // SendMessage runs Update on the components of this GameObject immediately, so that logic
      // sees the new text in this call rather than on the next frame; with default options at
      // least one receiver is expected.
      gameObject.SendMessage("Update");
    }
  }
  
  protected override float Alpha
  {
    get { return 1.0f; }
    // The requested value is ignored: the current RGB is kept and alpha is pinned at 1, matching
    // the getter.
    set { AlphaTextMesh.FontColor = new Color(AlphaTextMesh.FontColor.r, AlphaTextMesh.FontColor.g, AlphaTextMesh.FontColor.b, 1.0f); }
  }
  
  public override float LineSpacing
  {
    set { }
  }
  
  public override TextAnchor Anchor
  {
    get { return ConvertAnchor(AlphaTextMesh.Pivot); }
    set { AlphaTextMesh.Pivot = ConvertAnchor(value); }
  }
  
  public override float GetWidth()
  {
    return AlphaTextMesh.TextWidthPixels;
  }
  
  public override float GetHeight()
  {  
    return AlphaTextMesh.TextHeightPixels;
  }
  
  public override void SetFont(object font)
  {
    // do nothing; not supported
  }
  
  public override void SetFontStyle(object fontStyle)
  {
    // The style object is converted to an integer and used as the font size, so a boxed 14 gives
    // size 14 and a null argument converts to 0.
    AlphaTextMesh.FontSize = Convert.ToInt32(fontStyle);
  }

   
  private SysFontText AlphaTextMesh
  {
    get
    { 
      if (_alphaText == null)
      {
        _alphaText = GetComponent<SysFontText>();
      }
      return _alphaText; 
    }
  }
  
  /// <summary>
  /// Any anchor outside the nine listed falls back to MiddleCenter. The reverse overload below
  /// mirrors this table, so UpperLeft maps to TopLeft and back to UpperLeft.
  /// </summary>
  private SysFontText.PivotAlignment ConvertAnchor(TextAnchor anchor)
  {
    switch (anchor)
    {
      case TextAnchor.LowerCenter:
        return SysFontText.PivotAlignment.BottomCenter;
      case TextAnchor.LowerLeft:
        return SysFontText.PivotAlignment.BottomLeft;
      case TextAnchor.LowerRight:
        return SysFontText.PivotAlignment.BottomRight;
      case TextAnchor.MiddleCenter:
        return SysFontText.PivotAlignment.MiddleCenter;
      case TextAnchor.MiddleLeft:
        return SysFontText.PivotAlignment.MiddleLeft;
      case TextAnchor.MiddleRight:
        return SysFontText.PivotAlignment.MiddleRight;
      case TextAnchor.UpperCenter:
        return SysFontText.PivotAlignment.TopCenter;
      case TextAnchor.UpperLeft:
        return SysFontText.PivotAlignment.TopLeft;
      case TextAnchor.UpperRight:
        return SysFontText.PivotAlignment.TopRight;
    }
    
    return SysFontText.PivotAlignment.MiddleCenter;
  }
  
  private TextAnchor ConvertAnchor(SysFontText.PivotAlignment anchor)
  {
    switch (anchor)
    {
      case SysFontText.PivotAlignment.BottomCenter:
        return TextAnchor.LowerCenter;
      case SysFontText.PivotAlignment.BottomLeft:
        return TextAnchor.LowerLeft;
      case SysFontText.PivotAlignment.BottomRight:
        return TextAnchor.LowerRight;
      case SysFontText.PivotAlignment.MiddleCenter:
        return TextAnchor.MiddleCenter;
      case SysFontText.PivotAlignment.MiddleLeft:
        return TextAnchor.MiddleLeft;
      case SysFontText.PivotAlignment.MiddleRight:
        return TextAnchor.MiddleRight;
      case SysFontText.PivotAlignment.TopCenter:
        return TextAnchor.UpperCenter;
      case SysFontText.PivotAlignment.TopLeft:
        return TextAnchor.UpperLeft;
      case SysFontText.PivotAlignment.TopRight:
        return TextAnchor.UpperRight;
    }
    return TextAnchor.MiddleCenter;
  }
}
