/*
 * Exposes the text, font size, wrap width and pivot of the SysFontText component on the same
 * GameObject through properties, caching the component reference on first access.
 */
using UnityEngine;

/// <summary>
/// This text renderer wraps the SysFontText component, which is added automatically
/// together with SysFont
/// </summary>
[RequireComponent (typeof (SysFontText))]
[RequireComponent (typeof (SysFont))]
public class DynamicText : MonoBehaviour 
{
  /// <summary>
  /// Only the WordWrapWidth setter pushes this value to SysFontText.MaxWidthPixels; assigning the
  /// field directly, as the Inspector does, leaves the component unchanged.
  /// </summary>
  public int _wordWrapWidth = 0;
  private int _kORIGIN_CHARACTER_SIZE = 0;
  private SysFontText _sysFontText;

  public int WordWrapWidth
  {
    get { return _wordWrapWidth; }
    set
    {
      SysFontText.MaxWidthPixels = value;
      _wordWrapWidth = value;
    }
  }
  
  public SysFontText SysFontText
  {
    get
    {
      if (_sysFontText == null)
      {
        _sysFontText = GetComponent<SysFontText>();
      }
      return _sysFontText;
    }
  }
  
  public string Text
  {
    get 
    { 
      return SysFontText.Text; 
    } 
    set 
    { 
      SysFontText.Text = value; 
      // DontRequireReceiver lets this immediate Update call pass silently when no component on the
      // object defines Update.
      SysFontText.gameObject.SendMessage("Update", SendMessageOptions.DontRequireReceiver);
    }
  }
  
  public SysFontText.PivotAlignment Anchor
  {
    get
    {
      return SysFontText.Pivot;
    }
  }
  
  private int CharacterSize
  {
    get 
    { 
      return SysFontText.FontSize; 
    } 
    set 
    { 
      SysFontText.FontSize = value; 
    }
  }
}
