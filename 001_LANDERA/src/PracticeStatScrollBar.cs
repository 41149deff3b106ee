/*
 * A slider row for one scarecrow stat. SetScrollBar stores the stat, its range and ratio flag,
 * then shows its name, number and bar position. Dragging the bar writes the new value into
 * PracticeStatUI.InitPropValues.
 */
using UnityEngine;

public class PracticeStatScrollBar : tk2dUIItem {
	public PracticeStatUI.eCrowProps prop;
	
	public float value;
	public float maxValue;
	public bool isRatio;
	
	public tk2dTextMesh textProp;
	public tk2dTextMesh textValue;
	public tk2dUIScrollbar scrollBar;
	
	public void SetScrollBar(PracticeStatUI.eCrowProps prop, float value, float maxValue, bool isRatio)
	{
		this.prop = prop;
		this.isRatio = isRatio;
		this.maxValue = maxValue;
		this.value = value;
		
		UpdateUI();
	}
	void UpdateUI()
	{
		textProp.text = prop.ToString();
		// Ratio stats are shown as whole percentages; 0.257 shows "25".
		textValue.text = ((int)(this.isRatio ? value * 100 : value)).ToString();
		
		// The bar position is normalized; value 300 with a maximum of 1000 puts it at 0.3.
		scrollBar.Value = value / maxValue;
		
	}
	
	public void OnScrollChange(tk2dUIScrollbar scrollBar)
	{
		// A bar at 0.5 with a maximum of 2000 gives the value 1000.
		value = scrollBar.Value * maxValue;
		textValue.text = ((int)(this.isRatio ? value * 100 : value)).ToString();
		if(PracticeStatUI.InitPropValues[prop] != value)
		{
			PracticeStatUI.InitPropValues[prop] = value;
		}
		
	}
	
	void Start () {
	
	}
	
	void Update () {
	
	}
}
