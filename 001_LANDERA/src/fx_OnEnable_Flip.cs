using UnityEngine;
using System.Collections;

public class fx_OnEnable_Flip : MonoBehaviour
{
	public float flipSpeed;

	void OnEnable()
	{
		StartCoroutine(Co_Flip());
	}

	IEnumerator Co_Flip()
	{
		while (true)
		{
			// Alternates the sign of the X scale for as long as the object stays enabled.
			transform.SetScaleX(-1);	yield return new WaitForSeconds(flipSpeed);
			transform.SetScaleX(1);		yield return new WaitForSeconds(flipSpeed);
		}
	}
}
