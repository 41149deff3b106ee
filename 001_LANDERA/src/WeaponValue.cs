/*
 * Shows a weapon bonus as "(+value)" in the value style, or as "( - )" in the zero style when the
 * value is zero or negative.
 */
using UnityEngine;

public class WeaponValue : MonoBehaviour
{
	[SerializeField]	private tk2dTextMesh txtValue;
	[SerializeField]	private tk2dTextBoxStyleData zeroStyle;
	[SerializeField]	private tk2dTextBoxStyleData valueStyle;
	
	private tk2dTextBoxHelper rightStyleHelper = null;
	
	void Awake()
	{
		// Caches the style helper found on the text mesh's GameObject, so SetValue depends on
		// Awake having run first.
		if(rightStyleHelper == null)
			rightStyleHelper = txtValue.GetComponent<tk2dTextBoxHelper>();
	}
	
	public void SetValue(double value)
	{
		if(value > 0)
		{
			txtValue.text = string.Format ("(+{0})", KyUtil.DecimalToString (value, 1, false));
			rightStyleHelper.StyleData = valueStyle;
		}
		else
		{
			txtValue.text = "( - )";
			rightStyleHelper.StyleData = zeroStyle;
		}
	}
}
