// Stand-in for NGUI's input field, label and helper functions (UIInput, UILabel, NGUITools): the field
// and label keep their text and whether the field is selected. Nothing is drawn.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public string value = "";
	public bool isSelected;
}

public class UILabel : MonoBehaviour
{
	public string text = "";
}

public static class NGUITools
{
	/// <summary>The camera drawing the given layer; cameras keep no layer masks here, so it is the main camera.</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		return Camera.main;
	}
}
