/*
 * Fills a localized format string with a benefit value for display.
 */
using UnityEngine;

public class VIPBenefitDescItem : MonoBehaviour {

	public tk2dTextMesh txtDesc;
	
	public void SetBenefitDesc(string descKey, float descValue)
	{
		int integralPart = (int)descValue;
		float decimalPart = descValue - integralPart;
		// Whole values drop their decimals: 3 prints as 3, and 2.5 prints as 2.50.
		txtDesc.text = string.Format(TextLocaleDefinition.GetCurrentLocaleText(descKey), descValue.ToString( decimalPart == 0 ? "0" : "0.00" ));
	}
}
